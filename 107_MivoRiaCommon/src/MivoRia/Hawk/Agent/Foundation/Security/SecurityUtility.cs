/*
 * Stores and loads a username/password pair in encrypted form, either as two registry values under
 * a per-store subkey or as a .key/.dat file pair under a temp directory. Write methods join the
 * pair with MakeCredentialsString before handing it to the encryption provider. Reads try the
 * registry first and fall back to the file store, and GetSecuredCredentialsTuple splits the loaded
 * text back into its two parts. Registry and encryption work is delegated to the two providers
 * supplied to the constructor, and both are required.
 */
using System;
using System.Text;

namespace MivoRia.Hawk.Agent.Foundation.Security
{
    public class SecurityUtility
    {
        private IRegistryProvider _registryProvider = null;
        private IEncryptionProvider _encryptionProvider = null;

        public const string DefaultSecurityStoreRegistryPath = "SOFTWARE\\meldaLor\\Security";
        /// <summary>
        /// Built from the current temp path plus meldalor/security; every file-store write creates
        /// it on demand before encrypting.
        /// </summary>
        public static readonly string DefaultSecurityFileStoreDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.Combine("meldalor", "security"));

        /// <summary>
        /// Besides separating the pair, this character decides whether MakeCredentialsString wraps
        /// the username in quotes.
        /// </summary>
        private const char DefaultCredentialsDelimiterChar = ' ';
        private const string DefaultRegistryStoreDataValueName = "Data";
        private const string DefaultRegistryStoreKeyValueName = "Key";

        private const string DefaultSecurityDatFileExtension = ".dat";
        private const string DefaultSecurityKeyFileExtension = ".key";

        private const string InstallerAccountStore = "InstallerAccount";
        /// <summary>
        /// MapFileStoreName maps this name, in any case, to InstallerAccountStore for file paths
        /// only; the registry subkey still uses the store name as given.
        /// </summary>
        private const string LegacyInstallerStore = "Installer";

        /// <summary>
        /// Throws ArgumentNullException if either provider is null, so later methods can use both
        /// fields without checks.
        /// </summary>
        public SecurityUtility(IRegistryProvider registryProvider, IEncryptionProvider encryptionProvider)
        {
            _registryProvider = VerifyNotNull(registryProvider, nameof(registryProvider));
            _encryptionProvider = VerifyNotNull(encryptionProvider, nameof(encryptionProvider));
        }

        /// <summary>
        /// Also passes on the InvalidOperationException from GetSecuredCredentials when neither
        /// store has credentials.
        /// </summary>
        public (string username, string password) GetSecuredCredentialsTuple(string store)
        {
            string password = null;

            string credentials = GetSecuredCredentials(store);

            // LastIndexOf is used because a password written through the file-store or registry
            // path never contains a space, while a username may. Everything after the last space is the
            // password.
            int credentialsDelimiterPos = string.IsNullOrEmpty(credentials) ? -1 : credentials.LastIndexOf(DefaultCredentialsDelimiterChar);
            // Rejects no space (-1), a leading space (empty username) and a trailing space (empty
            // password). Example: "a b" pw in quotes has length 8 and its last space at 5, giving
            // the quoted "a b" and pw.
            if (credentialsDelimiterPos <= 0 || credentialsDelimiterPos == credentials.Length - 1)
            {
                throw new FormatException("encrypted string is empty or not in proper credentials format");
            }

            // Trimming every leading and trailing quote undoes the quoting that
            // MakeCredentialsString adds to usernames containing spaces.
            string username = credentials.Substring(0, credentialsDelimiterPos).TrimStart('\"').TrimEnd('\"');
            password = credentials.Substring(credentialsDelimiterPos + 1).Trim();

            return (username, password);
        }

        /// <summary>
        /// Any exception from either store is kept as text rather than thrown, so when both fail,
        /// the single InvalidOperationException reports both causes.
        /// </summary>
        public string GetSecuredCredentials(string store)
        {
            VerifyNotNullOrEmptyArg(store, nameof(store));

            string credentials = null;

            string registryAccessExcSummary = null;

            try
            {
                credentials = LoadCredentialsFromRegistryStore(store);
            }
            catch (Exception exc)
            {
                registryAccessExcSummary = exc.ToString();
            }

            string filesystemAccessExcSummary = null;

            try
            {
                // The file store is read only when the registry read threw or returned null, so
                // registry values take precedence when both exist.
                if (credentials == null)
                {
                    credentials = LoadCredentialsFromFileStore(store);
                }
            }
            catch (Exception exc)
            {
                filesystemAccessExcSummary = exc.ToString();
            }

            if (credentials == null)
            {
                throw new InvalidOperationException(
                    "credentials for security store not found in registry or file system" + Environment.NewLine
                    + (registryAccessExcSummary ?? string.Empty) + Environment.NewLine
                    + (filesystemAccessExcSummary ?? string.Empty));
            }

            return credentials;
        }

        public void WriteCredentialsToFileStore(string store, string username, string password)
        {
            VerifyNotNullOrEmptyArg(store, nameof(store));
            VerifyNotNullOrEmptyArg(username, nameof(username));
            VerifyNotNullOrEmptyArg(password, nameof(password));

            // Rejecting spaces here keeps the last-space split in GetSecuredCredentialsTuple
            // correct for anything written through this overload.
            if (password.Contains(DefaultCredentialsDelimiterChar))
            {
                throw new ArgumentOutOfRangeException(nameof(password), password, "may not contain space");
            }

            string credentials = MakeCredentialsString(username, password);
            WriteCredentialsToFileStore(store, credentials);
        }

        /// <summary>
        /// Skips the space check and formatting; the caller must pass text in the
        /// username-space-password form if GetSecuredCredentialsTuple is to parse it later.
        /// </summary>
        public void WriteCredentialsToFileStore(string store, string credentials)
        {
            VerifyNotNullOrEmptyArg(store, nameof(store));
            VerifyNotNullOrEmptyArg(credentials, nameof(credentials));

            string keyFilePath;
            string dataFilePath;

            MakeSecurityStoreFileNames(store, out keyFilePath, out dataFilePath);

            // Must run before the provider writes, since the provider gets full file paths inside
            // this directory; it has no effect if the directory already exists.
            System.IO.Directory.CreateDirectory(DefaultSecurityFileStoreDirectoryPath);

            // The provider gets the data path first and the key path second, the same order
            // LoadCredentialsFromFileStore passes to Decrypt.
            _encryptionProvider.Encrypt(credentials, dataFilePath, keyFilePath);
        }

        public void WriteCredentialsToRegistryStore(string store, string username, string password)
        {
            VerifyNotNullOrEmptyArg(store, nameof(store));
            VerifyNotNullOrEmptyArg(username, nameof(username));
            VerifyNotNullOrEmptyArg(password, nameof(password));

            if (password.Contains(DefaultCredentialsDelimiterChar))
            {
                throw new ArgumentOutOfRangeException(nameof(password), "may not contain space");
            }

            string credentials = MakeCredentialsString(username, password);
            WriteCredentialsToRegistryStore(store, credentials);
        }

        public void WriteCredentialsToRegistryStore(string store, string credentials)
        {
            VerifyNotNullOrEmptyArg(store, nameof(store));
            VerifyNotNullOrEmptyArg(credentials, nameof(credentials));

            // Always SOFTWARE\meldaLor\Security followed by the raw store name; unlike file paths,
            // no mapping or case conversion is applied.
            string subKey = GetRegistrySubKeyFromSecurityStore(store);

            var encryptedDataPair = _encryptionProvider.Encrypt(credentials);

            byte[] encryptedData = encryptedDataPair.Item1;

            byte[] vectorKey = encryptedDataPair.Item2;

            // Item2 goes under "Key" and Item1 under "Data"; LoadCredentialsFromRegistryStore
            // reads them back under these same names and passes them to Decrypt in data-then-key
            // order.
            _registryProvider.SetValue(subKey, DefaultRegistryStoreKeyValueName, vectorKey);

            _registryProvider.SetValue(subKey, DefaultRegistryStoreDataValueName, encryptedData);
        }

        /// <summary>
        /// Turns each uppercase letter into its lowercase form, preceded by an underscore unless it
        /// is the first character. Example: "InstallerAccount" becomes installer_account, and "ABC"
        /// becomes a_b_c; all other characters are copied unchanged.
        /// </summary>
        private string GetBaseFilePathFromSecurityStore(string store)
        {
            var mappedStoreName = MapFileStoreName(store);
            var newStore = new StringBuilder(mappedStoreName.Length);
            foreach (char c in mappedStoreName)
            {
                if (Char.IsUpper(c))
                {
                    newStore.Append(string.Format("{0}{1}", newStore.Length > 0 ? "_" : string.Empty, Char.ToLowerInvariant(c)));
                }
                else
                {
                    newStore.Append(c);
                }
            }

            return System.IO.Path.Combine(DefaultSecurityFileStoreDirectoryPath, newStore.ToString());
        }

        private string GetRegistrySubKeyFromSecurityStore(string store)
        {
            return DefaultSecurityStoreRegistryPath + "\\" + store;
        }

        /// <summary>
        /// Checks both files before decrypting, so a single exception lists every missing file, one
        /// per line.
        /// </summary>
        private string LoadCredentialsFromFileStore(string store)
        {
            string keyFilePath;
            string dataFilePath;

            MakeSecurityStoreFileNames(store, out keyFilePath, out dataFilePath);

            StringBuilder errors = new StringBuilder();
            if (!System.IO.File.Exists(keyFilePath))
            {
                errors.Append("file store key file '" + keyFilePath + "' missing");
            }
            if (!System.IO.File.Exists(dataFilePath))
            {
                errors.Append(((errors.Length > 0 ? Environment.NewLine : string.Empty) + ("file store data file '" + dataFilePath + "' missing")));
            }
            if (errors.Length > 0)
            {
                throw new InvalidOperationException(string.Format("credentials not found in secured file store{0}{1}", Environment.NewLine, errors));
            }

            string credentials = _encryptionProvider.Decrypt(dataFilePath, keyFilePath);

            return credentials;
        }

        /// <summary>
        /// Example: ("a b", "pw") gives a quoted "a b" followed by a space and pw, while ("ab",
        /// "pw") gives ab pw.
        /// </summary>
        private string MakeCredentialsString(string username, string password)
        {
            string usernameEnquot = username.Contains(DefaultCredentialsDelimiterChar) ? "\"" : string.Empty;
            return usernameEnquot + username + usernameEnquot + DefaultCredentialsDelimiterChar + password;
        }

        private void MakeSecurityStoreFileNames(string store, out string keyFile, out string datFile)
        {
            var baseFilePath = GetBaseFilePathFromSecurityStore(store);
            keyFile = baseFilePath + DefaultSecurityKeyFileExtension;
            datFile = baseFilePath + DefaultSecurityDatFileExtension;
        }

        /// <summary>
        /// The comparison is ordinal and ignores case, so "installer" and "INSTALLER" both map to
        /// InstallerAccountStore; any other name is returned as is.
        /// </summary>
        private string MapFileStoreName(string store)
        {
            if (string.Compare(store, LegacyInstallerStore, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return store;
            }
            return InstallerAccountStore;
        }

        /// <summary>
        /// Throws InvalidOperationException naming each missing value. The casts assume both values
        /// are byte arrays and throw InvalidCastException otherwise; GetSecuredCredentials catches
        /// that and tries the file store next.
        /// </summary>
        private string LoadCredentialsFromRegistryStore(string store)
        {
            string subKey = GetRegistrySubKeyFromSecurityStore(store);

            StringBuilder errors = new StringBuilder();

            var vectorKey = _registryProvider.GetValueSafe(subKey, DefaultRegistryStoreKeyValueName);
            var encryptedData = _registryProvider.GetValueSafe(subKey, DefaultRegistryStoreDataValueName);
            if (vectorKey == null)
            {
                errors.Append("registry store 'Key' value missing");
            }
            if (encryptedData == null)
            {
                errors.Append(((errors.Length > 0 ? Environment.NewLine : string.Empty) + ("registry store 'Data' value missing")));
            }
            if (errors.Length > 0)
            {
                throw new InvalidOperationException(string.Format("credentials not found in secured registry store{0}{1}", Environment.NewLine, errors));
            }

            var vectorKeyBytes = (byte[])vectorKey;
            var encryptedDataBytes = (byte[])encryptedData;

            var credentials = _encryptionProvider.Decrypt(encryptedDataBytes, vectorKeyBytes);

            return credentials;
        }

        /// <summary>
        /// Null throws ArgumentNullException and an empty string throws ArgumentException;
        /// whitespace-only strings are accepted.
        /// </summary>
        private void VerifyNotNullOrEmptyArg(string arg, string argName)
        {
            VerifyNotNull(arg, argName);

            if (arg == string.Empty)
            {
                throw new ArgumentException("parameter cannot be empty string", argName);
            }
        }

        /// <summary>
        /// Checks argName before arg, so a bad argument name fails first. The argument is returned
        /// so the constructor can validate and assign in one expression; for non-nullable value
        /// types the null check never throws.
        /// </summary>
        private T VerifyNotNull<T>(T arg, string argName)
        {
            if (argName == null)
            {
                throw new ArgumentNullException(nameof(argName));
            }

            if (argName == string.Empty)
            {
                throw new ArgumentException("CODING ERROR - 'argName' cannot be an empty string", nameof(argName));
            }

            if (arg == null)
            {
                throw new ArgumentNullException(argName);
            }

            return arg;
        }
    }
}
