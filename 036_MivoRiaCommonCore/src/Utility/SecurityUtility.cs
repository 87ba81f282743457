using System;
using System.Globalization;
using System.IO;
using System.Text;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;

using Microsoft.Win32;

namespace MivoRia.Common.Core.Utility
    {
    /// <summary>
    /// Utility class owning security related functions.
    /// </summary>
    public static class SecurityUtility
        {
        /// <summary>
        /// Get username and password from secured credentials
        /// </summary>
        /// <param name="store">store in which the credentials are in</param>
        /// <param name="username">return value for 'username' in credential store</param>
        /// <param name="password">return value for 'password' in credential store</param>
        public static void GetSecuredCredentials(string store, out string username, out string password)
            {
            // The stored text is expected as "username password", where the username may be
            // wrapped in quotes if it contains the delimiter; see MakeCredentialsString.
            string credentials = GetSecuredCredentials(store);

            // Splitting on the last delimiter lets a quoted username keep its own spaces; the
            // writers refuse a password containing a space, which would be cut at that space.
            int credentialsSplitIndex = !string.IsNullOrEmpty(credentials) ?
                credentials.LastIndexOf(DefaultCredentialsDelimiterChar) :
                -1;

            // Index 0 means an empty username and an index at the end means an empty password;
            // both are rejected, as is a string with no delimiter at all.
            if (credentialsSplitIndex <= 0 || credentialsSplitIndex == credentials.Length - 1)
                throw new FormatException("encrypted string is empty or not in proper credentials format");

            // Removes the quotes added when the username contains a space, e.g. "\"john smith\"
            // pw" gives john smith.
            username = StringUtility.TrimQuotes(credentials.Substring(0, credentialsSplitIndex));
            password = credentials.Substring(credentialsSplitIndex + 1).Trim();
            }

        /// <summary>
        /// Get securely stored credentials
        /// </summary>
        /// <param name="store">store in which the credentials are in</param>
        /// <returns>returns decrypted credentials string</returns>
        public static string GetSecuredCredentials(string store)
            {
            // The registry store is tried first and the file store only when the registry yields
            // nothing; errors from both are kept for the final message.
            VerifyNotNullOrEmptyArg(store, "store");

            /* check registry store first then file store if registry not found */
            EncryptUtility encryptUtil = null;
            string credentials = null;
            string registryErrors = null;
            string fileErrors = null;

            try
                {
                // The EncryptUtility is passed by ref so whichever loader runs first creates it
                // and a later loader can reuse it.
                credentials = LoadCredentialsFromRegistryStore(ref encryptUtil, store);
                }
            catch (Exception e)
                {
                // Registry failures are swallowed here so the file store still gets a chance.
                registryErrors = e.ToString();
                }

            try
                {
                // The file store is skipped once the registry has produced credentials, so a
                // registry entry takes priority over a file with the same store name.
                if (credentials == null)
                    credentials = LoadCredentialsFromFileStore(ref encryptUtil, store);
                }
            catch (Exception e)
                {
                fileErrors = e.ToString();
                }

            if (credentials == null)
                {
                // Both error texts are included, each on its own line, so one message explains why
                // each store failed.
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "credentials for security store not found in registry or file system{0}{1}{0}{2}",
                                  Environment.NewLine,
                                  registryErrors ?? string.Empty,
                                  fileErrors ?? string.Empty));
                }

            return credentials;
            }

        /// <summary>
        /// Writes formatted credentials to a file store.
        /// </summary>
        /// <param name="store">name for the file based store (see DefaultSecurityFileStoreDirectoryPath)</param>
        /// <param name="username">username to store</param>
        /// <param name="password">password to store</param>
        public static void WriteCredentialsToFileStore(string store, string username, string password)
            {
            // Empty strings are rejected as well as null, so neither part of "username password"
            // can be blank.
            VerifyNotNullOrEmptyArg(store, "store");
            VerifyNotNullOrEmptyArg(username, "username");
            VerifyNotNullOrEmptyArg(password, "password");

            // A password containing the delimiter would be cut when read back, so it is refused.
            if (password.Contains(DefaultCredentialsDelimiterChar))
                throw new ArgumentOutOfRangeException("password", "may not contain space");

            // create final string and write to file store
            string credentials = MakeCredentialsString(username, password);
            // Stores the combined string in the layout that GetSecuredCredentials(store, out, out)
            // splits again.
            WriteCredentialsToFileStore(store, credentials);
            }

        /// <summary>
        /// Writes unstructured string to a file store.
        /// </summary>
        /// <param name="store">name for the file based store (see DefaultSecurityFileStoreDirectoryPath)</param>
        /// <param name="credentials">credentials to store</param>
        public static void WriteCredentialsToFileStore(string store, string credentials)
            {
            VerifyNotNullOrEmptyArg(store, "store");
            VerifyNotNullOrEmptyArg(credentials, "credentials");

            // encrypt the data and put in the file system store
            string keyFile;
            string datFile;
            // Both paths are built from the same mapped store name, so a "Installer" store is
            // written under the "InstallerAccount" file names.
            MakeSecurityStoreFileNames(store, out keyFile, out datFile);

            // ensure the directory exists
            Directory.CreateDirectory(DefaultSecurityFileStoreDirectoryPath);

            // rijndael symmetric encryption
            EncryptUtility encryptUtil = CreateEncryptUtility();
            // Setting KeyFilePrivate tells the encryptor where the key lives; the reader sets the
            // same path before decrypting.
            encryptUtil.KeyFilePrivate = keyFile;

            // encrypt and write file
            byte[] encryptedData = encryptUtil.Encrypt(credentials);
            // Overwrites any existing data file for this store.
            File.WriteAllBytes(datFile, encryptedData);
            }

        /// <summary>
        /// Writes formatted credentials into a registry store.
        /// </summary>
        /// <param name="store">name for the registry key relative to DefaultSecurityStoreRegistryPath</param>
        /// <param name="username">username to store</param>
        /// <param name="password">password to store</param>
        public static void WriteCredentialsToRegistryStore(string store, string username, string password)
            {
            VerifyNotNullOrEmptyArg(store, "store");
            VerifyNotNullOrEmptyArg(username, "username");
            VerifyNotNullOrEmptyArg(password, "password");

            // A password containing the delimiter would be cut when read back, so it is refused.
            if (password.Contains(DefaultCredentialsDelimiterChar))
                throw new ArgumentOutOfRangeException("password", "may not contain space");

            // create final string and write to registry store
            string credentials = MakeCredentialsString(username, password);
            WriteCredentialsToRegistryStore(store, credentials);
            }

        /// <summary>
        /// Writes unstructured string into a registry store.
        /// </summary>
        /// <param name="store">name for the registry key relative to DefaultSecurityStoreRegistryPath</param>
        /// <param name="credentials">credentials to store</param>
        public static void WriteCredentialsToRegistryStore(string store, string credentials)
            {
            // Credentials written here are read back first by GetSecuredCredentials, ahead of any
            // file store.
            VerifyNotNullOrEmptyArg(store, "store");
            VerifyNotNullOrEmptyArg(credentials, "credentials");

            // key and encrypted data are put into the registry
            string registryKeyName = GetRegistrySubKeyFromSecurityStore(store);

            EncryptUtility encryptUtil = CreateEncryptUtility();
            // Key files are turned off because the key is saved as a registry value next to the
            // data.
            encryptUtil.OutputKeyFiles = false;

            // encrypt the data and put in the registry store
            byte[] key;
            // Both the key and the data are written below, and the reader needs both values.
            byte[] data = encryptUtil.Encrypt(credentials, out key);

            // The final argument is passed as true both here and when reading.
            RegistryUtility regUtil = new RegistryUtility(DefaultRegistryStoreHive, registryKeyName, true);
            regUtil.SetValue(DefaultRegistryStoreKeyValueName, key);
            regUtil.SetValue(DefaultRegistryStoreDataValueName, data);
            }

        private static EncryptUtility CreateEncryptUtility()
            {
            // The writers and the loaders all build the encryptor here, so they share the same
            // algorithm and settings.
            EncryptUtility encryptUtil = new EncryptUtility(EncryptUtility.Choice.SymmetricRijndael, true);
            return encryptUtil;
            }

        private static string GetBaseFilePathFromSecurityStore(string store)
            {
            // Legacy store names are mapped before the file name is derived; registry key names
            // are not mapped.
            string fileStoreName = MapFileStoreName(store);

            // convert Pascal case to lower case with underscore separators
            StringBuilder fileStoreNameSb = new StringBuilder(fileStoreName.Length);
            foreach (char c in fileStoreName)
                {
                // Every uppercase letter after the first character gets an underscore in front,
                // e.g. "InstallerAccount" becomes "installer_account".
                if (char.IsUpper(c))
                    fileStoreNameSb.AppendFormat(CultureInfo.InvariantCulture,
                                                 "{0}{1}",
                                                 (fileStoreNameSb.Length > 0 ? "_" : string.Empty),
                                                 char.ToLowerInvariant(c));
                else
                    fileStoreNameSb.Append(c);
                }

            return Path.Combine(DefaultSecurityFileStoreDirectoryPath, fileStoreNameSb.ToString());
            }

        private static string GetRegistrySubKeyFromSecurityStore(string store)
            {
            // The store name is used as given, so a backslash in it would create nested registry
            // keys.
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0}\\{1}",
                                 DefaultSecurityStoreRegistryPath,
                                 store);
            }

        private static string LoadCredentialsFromFileStore(ref EncryptUtility encryptUtil, string store)
            {
            string keyFile;
            string datFile;
            MakeSecurityStoreFileNames(store, out keyFile, out datFile);

            // find the missing file(s)
            StringBuilder sb = new StringBuilder();

            // Both files are checked before throwing, so the message lists every missing file, one
            // per line.
            if (!File.Exists(keyFile))
                sb.AppendFormat(CultureInfo.InvariantCulture, "file store key file '{0}' missing", keyFile);

            if (!File.Exists(datFile))
                {
                sb.AppendFormat(CultureInfo.InvariantCulture,
                                "{0}file store data file '{1}' missing",
                                (sb.Length > 0 ? Environment.NewLine : string.Empty), datFile);
                }

            if (sb.Length > 0)
                {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "credentials not found in secured file store{0}{1}",
                                  Environment.NewLine,
                                  sb));
                }

            // open file and decrypt
            if (encryptUtil == null)
                encryptUtil = CreateEncryptUtility();

            // Sets the key path on an encryptor that may be shared from the registry attempt.
            encryptUtil.KeyFilePrivate = keyFile;
            string rawCredentials = encryptUtil.DecryptFileString(datFile);
            return rawCredentials;
            }

        /// <summary>
        /// Only a username containing the delimiter is quoted. The password is never quoted, so a
        /// space in it breaks the read-back split.
        /// </summary>
        private static string MakeCredentialsString(string username, string password)
            {
            // "username password"
            // "user name" password
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0}{1}{0} {2}",
                                 (username.Contains(DefaultCredentialsDelimiterChar) ? "\"" : string.Empty),
                                 username,
                                 password);
            }

        private static void MakeSecurityStoreFileNames(string store, out string keyFile, out string datFile)
            {
            string fileBase = GetBaseFilePathFromSecurityStore(store);

            // Key and data files share one base path and differ only by extension.
            keyFile = fileBase + DefaultSecurityKeyFileExtension;
            datFile = fileBase + DefaultSecurityDatFileExtension;
            }

        private static string MapFileStoreName(string store)
            {
            // old store aliases
            return (string.Equals(store, LegacyInstallerStore, StringComparison.OrdinalIgnoreCase) ?
                   InstallerAccountStore :
                   store);
            }

        private static string LoadCredentialsFromRegistryStore(ref EncryptUtility encryptUtil, string store)
            {
            // key and encrypted data are in the registry
            string registryKeyName = GetRegistrySubKeyFromSecurityStore(store);

            RegistryUtility regUtil = new RegistryUtility(DefaultRegistryStoreHive, registryKeyName, true);
            StringBuilder sb = new StringBuilder();

            // Both values are read before checking, so the error can name every missing value.
            object registryKey = regUtil.GetValueSafe(DefaultRegistryStoreKeyValueName);
            object registryData = regUtil.GetValueSafe(DefaultRegistryStoreDataValueName);

            if (registryKey == null)
                sb.AppendFormat(CultureInfo.InvariantCulture, "registry store '{0}' value missing", DefaultRegistryStoreKeyValueName);

            if (registryData == null)
                {
                sb.AppendFormat(CultureInfo.InvariantCulture,
                                "{0}registry store '{1}' value missing",
                                (sb.Length > 0 ? Environment.NewLine : string.Empty), DefaultRegistryStoreDataValueName);
                }

            if (sb.Length > 0)
                {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "credentials not found in secured registry store{0}{1}",
                                  Environment.NewLine,
                                  sb));
                }

            // rijndael symmetric encryption
            if (encryptUtil == null)
                encryptUtil = CreateEncryptUtility();

            // decrypt the unsafe string
            byte[] key = (byte[])registryKey;
            // These casts assume the values were stored as binary, as the registry writer does;
            // other value types throw here.
            byte[] data = (byte[])registryData;

            string rawCredentials = encryptUtil.DecryptString(data, key);
            return rawCredentials;
            }

        private static void VerifyNotNullOrEmptyArg(string arg, string argName)
            {
            // argName is checked first so that a bad call to this helper is reported as such, not
            // as a bad user argument.
            if (argName == null)
                throw new ArgumentNullException("argName");

            if (argName == string.Empty)
                throw new ArgumentException("CODING ERROR - 'argName' cannot be an empty string", "argName");

            if (arg == null)
                throw new ArgumentNullException(argName);

            if (arg == string.Empty)
                throw new ArgumentException("parameter cannot be empty string", argName);
            }

        // constants and variables
        public static readonly string DefaultSecurityFileStoreDirectoryPath = Path.Combine(FileUtility.RootDrive, Path.Combine("meldalor", "security"));

        public readonly static RegistryKey DefaultRegistryStoreHive = Registry.LocalMachine;
        public const string DefaultSecurityStoreRegistryPath = @"SOFTWARE\meldaLor\Security";

        // the credential delimiter is a space character with quotes used to protect a username with spaces
        private const char DefaultCredentialsDelimiterChar = ' ';
        private const string DefaultRegistryStoreDataValueName = "Data";
        private const string DefaultRegistryStoreKeyValueName = "Key";
        private const string DefaultSecurityDatFileExtension = ".dat";
        private const string DefaultSecurityKeyFileExtension = ".key";
        private const string InstallerAccountStore = "InstallerAccount";
        private const string LegacyInstallerStore = "Installer";
        }
    }
