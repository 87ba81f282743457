using System;
using System.Security.Cryptography;
using System.Text;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// The cipher work of the transaction macros {{encrypt(cipher, key, data[, iv])}} and
    /// {{decrypt(...)}}. The cipher is named as "ALGORITHM/MODE/PADDING" ("AES/CBC/PKCS7Padding",
    /// "DESede/ECB/PKCS5Padding"); key and iv are Base64 (or plain text when not Base64). Encryption
    /// takes text and gives Base64; decryption takes Base64 and gives text.
    /// </summary>
    public static class AgentEncryptionUtility
    {
        public static string DoEncryptionDecryptionWithBouncyCastle(bool isEncryption, string cipher, string secret, string data, string iv)
        {
            string[] parts = cipher.ToUpperInvariant().Split('/', '-');
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(parts[0]))
            {
                algorithm.Key = GetBytes(secret);
                algorithm.Mode = parts.Length > 1 && parts[1] == "ECB" ? CipherMode.ECB : CipherMode.CBC;
                algorithm.Padding = parts.Length > 2 && parts[2].StartsWith("NO", StringComparison.Ordinal) ? PaddingMode.None : PaddingMode.PKCS7;
                // Without an iv a CBC cipher starts from a zero block.
                algorithm.IV = string.IsNullOrEmpty(iv) ? new byte[algorithm.BlockSize / 8] : GetBytes(iv);

                if (isEncryption)
                {
                    using (ICryptoTransform transform = algorithm.CreateEncryptor())
                    {
                        byte[] input = Encoding.UTF8.GetBytes(data);
                        return Convert.ToBase64String(transform.TransformFinalBlock(input, 0, input.Length));
                    }
                }

                using (ICryptoTransform transform = algorithm.CreateDecryptor())
                {
                    byte[] input = Convert.FromBase64String(data);
                    return Encoding.UTF8.GetString(transform.TransformFinalBlock(input, 0, input.Length));
                }
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm(string name)
        {
            switch (name)
            {
                case "AES":
                case "RIJNDAEL":
                    return Aes.Create();
                case "DESEDE":
                case "TRIPLEDES":
                case "3DES":
                    return TripleDES.Create();
                case "DES":
                    return DES.Create();
                default:
                    throw new NotSupportedException("The cipher '" + name + "' is not supported.");
            }
        }

        private static byte[] GetBytes(string value)
        {
            var buffer = new byte[value.Length];
            return Convert.TryFromBase64String(value, buffer, out int length) ? buffer.AsSpan(0, length).ToArray() : Encoding.UTF8.GetBytes(value);
        }
    }
}
