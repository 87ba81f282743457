using System;

namespace MivoRia.Hawk.Agent.Foundation.Security
{
    /// <summary>
    /// Encryption Provider
    /// </summary>
    public interface IEncryptionProvider
    {
        /// <summary>
        /// Encrypt
        /// </summary>
        ValueTuple<byte[], byte[]> Encrypt(string plainText);

        /// <summary>
        /// Encrypt
        /// </summary>
        void Encrypt(string plainText, string outputDatFile, string keyFile);

        /// <summary>
        /// Decrypt
        /// </summary>
        string Decrypt(byte[] encryptedData, byte[] key);

        /// <summary>
        /// Decrypt
        /// </summary>
        string Decrypt(string inputDatFile, string keyFile);
    }
}
