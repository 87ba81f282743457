using System;
using System.Security.Cryptography;

namespace MivoRia.Agent.Foundation.Security
{
    /// <summary>
    /// Hashes data with the chosen algorithm (the SMTP client builds its CRAM-MD5 digest from it).
    /// </summary>
    internal class EncryptUtility
    {
        public enum Choice
        {
            MD5
        }

        private readonly Choice _choice;

        public EncryptUtility(Choice choice)
        {
            _choice = choice;
        }

        public byte[] Encrypt(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            return _choice switch
            {
                Choice.MD5 => MD5.HashData(data),
                _ => throw new NotSupportedException(_choice.ToString())
            };
        }
    }
}
