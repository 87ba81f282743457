using System;

namespace MivoRia.Agent.Foundation.Security
{
    /// <summary>
    /// Encrypts and decrypts the secrets (credentials, tokens) that arrive in test definitions.
    /// The agent's twin of MivoRia.Hawk.Agent.Foundation.Security.IEncryptionProvider; the
    /// micro-service host registers its implementation (LegacyEncryptionProvider).
    /// </summary>
    public interface IEncryptionProvider
    {
        ValueTuple<byte[], byte[]> Encrypt(string plainText);

        void Encrypt(string plainText, string outputDatFile, string keyFile);

        string Decrypt(byte[] encryptedData, byte[] key);

        string Decrypt(string inputDatFile, string keyFile);
    }
}
