/*
 * Declares one Read that takes key and credentials file paths, an EncryptUtility.Choice and a
 * delimiter.
 */
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Security
{
    public interface IEncryptedCredentials
    {
        void Read(string keyFilePath, string credentialsFilePath, EncryptUtility.Choice encryptionChoice, char delimiter);
    }
}
