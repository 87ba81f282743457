/*
 * Holds the whole decrypted credentials file as one string; Read decrypts it with the given key
 * file and does not use the delimiter.
 */
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Security
{
    public class FlatCredentialsWrapper : IEncryptedCredentials
    {
        public string Credentials { get; set; }

        public void Read(string keyFilePath, string credentialsFilePath, EncryptUtility.Choice encryptionChoice, char delimiter)
        {
            var encrypt = new EncryptUtility(encryptionChoice);
            encrypt.KeyFilePrivate = keyFilePath;
            Credentials = encrypt.DecryptFileString(credentialsFilePath);
        }
    }
}
