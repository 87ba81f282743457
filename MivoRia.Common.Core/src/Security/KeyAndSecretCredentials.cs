/*
 * Decrypts a credentials file with a private key file and returns the key and secret stored inside
 * it. The string overload maps an encryption type name to an EncryptUtility.Choice, and the enum
 * overload then calls Read on a new instance. Read checks that the decrypted text splits into
 * exactly two non-blank parts. FlatCredentialsWrapper decrypts the same way but keeps the whole
 * text.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Security
{
    public class KeyAndSecretCredentials : IEncryptedCredentials
    {
        private const char DefaultDelimiter = ' ';
        private const string SymmetricRijndael = "SymmetricRijndael";
        private const string Rijndael = "rijndael";

        public string Key { get; private set; }

        public string Secret { get; private set; }

        /// <summary>
        /// A null or empty encryptType, "rijndael" or "SymmetricRijndael" selects
        /// SymmetricRijndael. Any other value must parse as a Choice member name, and the match is
        /// case-sensitive. Otherwise an ArgumentException is thrown.
        /// </summary>
        public static (string key, string secret) GetUsernameAndPassword(string keyFilePath, string credentialsFilePath, string encryptType, char delimiter = DefaultDelimiter)
        {
            if (string.IsNullOrEmpty(encryptType) || encryptType == Rijndael || encryptType == SymmetricRijndael)
            {
                // Return a tuple using the default EncryptionChoice: SymmetricRijndael.
                return GetUsernameAndPassword(keyFilePath, credentialsFilePath, EncryptUtility.Choice.SymmetricRijndael, delimiter);
            } 

            if (Enum.TryParse(encryptType, out EncryptUtility.Choice encryptionChoice))
            {
                // Return a tuple using the encryption type provided.
                return GetUsernameAndPassword(keyFilePath, credentialsFilePath, encryptionChoice, delimiter);
            } 

            throw new ArgumentException($"Invalid encryption choice: {encryptType}");
        }

        public static (string key, string secret) GetUsernameAndPassword(string keyFilePath, string credentialsFilePath,
                                                                         EncryptUtility.Choice encryptionChoice = EncryptUtility.Choice.SymmetricRijndael, char delimiter = DefaultDelimiter)
        {
            var keyAndSecret = new KeyAndSecretCredentials();
            keyAndSecret.Read(keyFilePath, credentialsFilePath, encryptionChoice, delimiter);

            return (keyAndSecret.Key, keyAndSecret.Secret);
        }

        public void Read(string keyFilePath, string credentialsFilePath, 
                         EncryptUtility.Choice encryptionChoice = EncryptUtility.Choice.SymmetricRijndael, 
                         char delimiter = DefaultDelimiter)
        {
            // The EncryptUtility is disposed when this block exits, even when a FormatException is
            // thrown. Key and Secret are set only after every check passes, so a failed Read
            // leaves their earlier values in place.
            using (var encryptibleUtil = new EncryptUtility { EncryptionChoice = encryptionChoice, KeyFilePrivate = keyFilePath })
            {
                var usernamePwInfo = encryptibleUtil.DecryptFileString(credentialsFilePath);

                if (string.IsNullOrWhiteSpace(usernamePwInfo))
                {
                    throw new FormatException($"No credential information found after decrypting {credentialsFilePath}.");
                }

                var usernamePwInfoTrimmed = usernamePwInfo.Trim();
                // Splitting on a char keeps empty entries. With the default space delimiter, "abc
                // xyz" gives three items and fails the count check. The outer Trim above stops
                // edge whitespace from adding items.
                var items = usernamePwInfoTrimmed.Split(delimiter);

                if (!(items?.SafeCount() == 2))
                {
                    throw new FormatException($"The decrypted credential information stored in {credentialsFilePath} are not in a valid format.");
                }

                var keyString = items[0];

                if (string.IsNullOrWhiteSpace(keyString))
                {
                    throw new FormatException($"No key found after decrypting {credentialsFilePath}.");
                }

                var secretString = items[1];

                if (string.IsNullOrWhiteSpace(secretString))
                {
                    throw new FormatException($"No secret found after decrypting {credentialsFilePath}.");
                }

                // Each part is trimmed again. With a tab delimiter, "key \tsecret" stores Key as
                // "key".
                Key = keyString.Trim();
                Secret = secretString.Trim();
            }
        }
    }

    public class FlatCredentialsWrapper : IEncryptedCredentials
    {
        public string Credentials { get; set; }

        /// <summary>
        /// The delimiter is not used. The decrypted text is stored as it is, without the blank
        /// check that Read in KeyAndSecretCredentials makes.
        /// </summary>
        public void Read(string keyFilePath, string credentialsFilePath, EncryptUtility.Choice encryptionChoice, char delimiter)
        {
            var encryptUtil = new EncryptUtility(encryptionChoice) { KeyFilePrivate = keyFilePath };
            Credentials = encryptUtil.DecryptFileString(credentialsFilePath);
        }
    }
}
