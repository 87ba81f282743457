using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Text;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.Web
{
    /// <summary>
    ///     Common methods for managing HTTP headers.
    /// </summary>
    public static class HttpHeaderUtility
    {
        /// <summary>
        /// One shared instance serves every header this class builds. The header text calls the
        /// result encrypted, but its construction names the SHA1 hash choice.
        /// </summary>
        private static EncryptUtility _encryptHashSHA1 = new EncryptUtility(EncryptUtility.Choice.HashSHA1);
        public const string HeaderKeyIdentifierMACAddress = "CPM";
        public const string HeaderKeyIdentifierMachineName = "CPID";

        /// <summary>
        /// The plain text is placed between a fixed prefix and suffix before hashing. Changing
        /// either format changes every hash, so the receiving side must use the same format.
        /// </summary>
        private const string DefaultSaltFormatMACAddress = "<MAC_SALT_PREFIX>{0}<MAC_SALT_SUFFIX>";
        private const string DefaultSaltFormatMachineName = "<MACHINE_SALT_PREFIX>{0}<MACHINE_SALT_SUFFIX>";

        private const string IdentifierTypeMACAddress = "c";
        private const string IdentifierTypeMachineName = "m";

        /// <summary>
        /// Optional hooks let the host persist the MAC-derived machine id. When they are unset, the
        /// lookup runs on every MAC header request.
        /// </summary>
        public static Func<string> RetrieveMachineIdFromCacheFn { get; set; }

        public static Action<string> StoreMachineIdToCacheFn { get; set; }

        private static string RetrieveMachineIdFromCache()
        {
            // A missing hook or a null result both become empty, which InternalGetMachineId treats
            // as a cache miss.
            return RetrieveMachineIdFromCacheFn?.Invoke() ?? string.Empty;
        }

        private static void StoreMachineIdToCache(string machineId)
        {
            StoreMachineIdToCacheFn?.Invoke(machineId);
        }

        /// <summary>
        ///     Create simple encrypted header machine identifier, using given
        ///     <see paramref="machineNameOverride" /> or <see cref="Environment.MachineName" />, using
        ///     <see cref="DateTime.UtcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.FullDateTimeMilliseconds,
            string machineNameOverride = null)
        {
            // The machine name is upper-cased here, so the hash does not depend on case. The
            // overloads that take machineUpper expect the caller to have upper-cased it already.
            var machineUpper = (machineNameOverride ?? Environment.MachineName).ToUpperInvariant();
            return CreateSimpleEncryptedHeaderMachineNameIdentifier(
                HeaderKeyIdentifierMachineName,
                IdentifierTypeMachineName,
                machineUpper,
                DefaultSaltifyMachineName,
                _encryptHashSHA1,
                DateTime.UtcNow,
                dateTimeFormat
            );
        }

        /// <summary>
        ///     Create simple encrypted header machine identifier, using given
        ///     <see paramref="machineUpper" />, using <see cref="DateTime.UtcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMachineIdentifier(string machineUpper, DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.FullDateTimeMilliseconds)
        {
            return CreateSimpleEncryptedHeaderMachineNameIdentifier(
                HeaderKeyIdentifierMachineName,
                IdentifierTypeMachineName,
                machineUpper,
                DefaultSaltifyMachineName,
                _encryptHashSHA1,
                DateTime.UtcNow,
                dateTimeFormat
            );
        }

        /// <summary>
        ///     Create simple encrypted header machine identifier, using given
        ///     <see paramref="machineUpper" />, using given <see paramref="utcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMachineIdentifier(string machineUpper, DateTime utcNow, DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.FullDateTimeMilliseconds)
        {
            return CreateSimpleEncryptedHeaderMachineNameIdentifier(
                HeaderKeyIdentifierMachineName,
                IdentifierTypeMachineName,
                machineUpper,
                DefaultSaltifyMachineName,
                _encryptHashSHA1,
                utcNow,
                dateTimeFormat
            );
        }

        /// <summary>
        ///     Create simple encrypted header using the machine Id (MAC address), an empty token and
        ///     <see cref="DateTime.UtcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.CompressedFullDateTimeSeconds)
        {
            // An empty token still leaves its field in the header. For example, MAC AABB gives
            // CPM: c;AABB;;<hash>.
            return CreateSimpleEncryptedHeaderMACAddressIdentifier(string.Empty, dateTimeFormat);
        }

        /// <summary>
        ///     Create simple encrypted header using the machine Id (MAC address), given <see paramref="token" /> and
        ///     <see cref="DateTime.UtcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string token, DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.CompressedFullDateTimeSeconds)
        {
            return CreateSimpleEncryptedHeaderMACAddressIdentifier(GetMachineId(), token, dateTimeFormat);
        }

        /// <summary>
        ///     Create simple encrypted header using given <see paramref="macAddress" /> and
        ///     <see cref="DateTime.UtcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string macAddress, string token, DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.CompressedFullDateTimeSeconds)
        {
            return CreateSimpleEncryptedHeaderMACAddressIdentifier(
                HeaderKeyIdentifierMACAddress,
                IdentifierTypeMACAddress,
                macAddress,
                token ?? string.Empty,
                DefaultSaltifyMACAddress,
                _encryptHashSHA1,
                DateTime.UtcNow,
                dateTimeFormat
            );
        }

        /// <summary>
        ///     Create simple encrypted header using given <see paramref="macAddress" /> and given
        ///     <see paramref="utcNow" />.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string macAddress, string token, DateTime utcNow, DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.CompressedFullDateTimeSeconds)
        {
            return CreateSimpleEncryptedHeaderMACAddressIdentifier(
                HeaderKeyIdentifierMACAddress,
                IdentifierTypeMACAddress,
                macAddress,
                token ?? string.Empty,
                DefaultSaltifyMACAddress,
                _encryptHashSHA1,
                utcNow,
                dateTimeFormat
            );
        }

        /// <summary>
        ///     Create simple encrypted header identifier headers for machine name and MAC address, using given
        ///     <see paramref="activationToken" />, and the result has 2 headers CPID and CPM, each with suffix of
        ///     CR LF.
        /// </summary>
        public static string CreateSimpleEncryptedHeadersMachineAndMACAddressIdentifiers(string activationToken = "")
        {
            // Each part ends with CR LF, so the two headers can be concatenated directly. Either
            // part is empty when its identifier is unavailable, for instance when no MAC address
            // is found.
            return CreateSimpleEncryptedHeaderMachineIdentifier() + CreateSimpleEncryptedHeaderMACAddressIdentifier(activationToken ?? string.Empty);
        }

        /// <summary>
        ///     Try retrieve machine Id (MAC address) from cache via <see cref="RetrieveMachineIdFromCache"/> to avoid
        ///     calling <see cref="NetworkUtility.GetMacFromNic(NetworkInterface)"/> unnecessarily; else
        ///     discovery the hard way via <see cref="NetworkUtility.GetMacFromNic(NetworkInterface)"/>.
        /// </summary>
        private static void InternalGetMachineId(ref string machineId)
        {
            var machineIdFromCache = RetrieveMachineIdFromCache();
            // A whitespace-only cached value counts as a miss, so the NIC lookup runs again.
            if (string.IsNullOrWhiteSpace(machineIdFromCache))
            {
                // When no MAC address is found, an empty string is stored in the cache. Because
                // empty counts as a miss, the next call repeats the NIC lookup.
                machineId = NetworkUtility.GetMacFromNic(null) ?? string.Empty;

                // Save retrieved to cache
                StoreMachineIdToCache(machineId);
            }
            else
            {
                machineId = machineIdFromCache;
            }
        }

        #region internal methods

        /// <summary>
        ///     Low level method that create simple encrypted header using given <see paramref="macAddress" />,
        ///     <see paramref="token" />, <see paramref="saltify" />, <see paramref="encrypt" />, and
        ///     based on given <see paramref="utcNow" />.
        /// </summary>
        /// <param name="macAddress">Raw MAC address</param>
        /// <param name="token">Authorization token</param>
        /// <returns>
        ///     <see cref="string.Empty" /> if <see paramref="macAddress" /> is null or empty; otherwise full header suffixed with CR LF.
        /// </returns>
        internal static string CreateSimpleEncryptedHeaderMACAddressIdentifier(
            string headerKey,
            string identifierType,
            string macAddress,
            string token,
            SaltifyDelegate saltify,
            EncryptUtility encrypt,
            DateTime utcNow,
            DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.CompressedFullDateTimeSeconds)
        {
            // Returning empty rather than throwing lets callers concatenate headers without
            // checking for a missing MAC address.
            if (string.IsNullOrEmpty(macAddress))
            {
                return string.Empty;
            }

            var result = new StringBuilder(128);
            var plain = new StringBuilder(64);

            // Both the MAC address and the token are upper-cased, so the hash does not depend on
            // case. The token must not be null, and the public overloads replace null with empty.
            string combined = string.Format(CultureInfo.InvariantCulture, "{0};{1}", macAddress.ToUpperInvariant(), token.ToUpperInvariant());

            // The visible prefix repeats the plain identifier and token. For example, it produces
            // CPM: c;AABB;TOK; followed by the Base64 hash.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1};{2};", headerKey, identifierType, combined);

            // Only the hashed part includes the timestamp. The receiver must rebuild the plain
            // text with the same date-time format to compare hashes.
            plain.AppendFormat(CultureInfo.InvariantCulture, "{0};{1}", combined, DateTimeUtility.GetString(utcNow, dateTimeFormat));

            var salted = (string)saltify(plain.ToString());
            var encrypted = Convert.ToBase64String(encrypt.Encrypt(salted));
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}\r\n", encrypted);

            return result.ToString();
        }

        internal static string CreateSimpleEncryptedHeaderMachineNameIdentifier(
            string headerKey,
            string identifierType,
            string identifier,
            SaltifyDelegate saltify,
            EncryptUtility encrypt,
            DateTime utcNow,
            DateTimeUtility.Format dateTimeFormat = DateTimeUtility.Format.FullDateTimeMilliseconds)
        {
            // With no identifier, no header is produced and an empty string is returned.
            if (string.IsNullOrEmpty(identifier))
            {
                return string.Empty;
            }

            var result = new StringBuilder(128);
            var plain = new StringBuilder(64);

            // For example, machine HOST gives CPID: m;HOST; followed by the Base64 hash of the
            // salted "HOST;<timestamp>" and then CR LF.
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1};{2};", headerKey, identifierType, identifier);

            // The machine name is not upper-cased here. The public overloads are responsible for
            // the case.
            plain.AppendFormat(CultureInfo.InvariantCulture, "{0};{1}", identifier, DateTimeUtility.GetString(utcNow, dateTimeFormat));

            var salted = (string)saltify(plain.ToString());
            var encrypted = Convert.ToBase64String(encrypt.Encrypt(salted));
            result.AppendFormat(CultureInfo.InvariantCulture, "{0}\r\n", encrypted);

            return result.ToString();
        }

        internal delegate string SaltifyDelegate(string input);

        private static string DefaultSaltifyMACAddress(string input)
        {
            return string.Format(CultureInfo.InvariantCulture, DefaultSaltFormatMACAddress, input);
        }

        private static string DefaultSaltifyMachineName(string input)
        {
            return string.Format(CultureInfo.InvariantCulture, DefaultSaltFormatMachineName, input);
        }
        #endregion // internal methods

        /// <summary>
        ///     We sometimes need to use the machine Id multiple times (For instance when sending events) and it is expensive to compute.
        ///     This will make sure we don't compute it multiple times unnecessarily.
        ///
        ///     However, please note that even though this method is cheap after even invocation, the first one can be very expensive on
        ///     deployments where there are a lot of NIC adapters already set.
        /// </summary>
        private static string GetMachineId()
        {
            string lastMachineId = string.Empty;
            // The cache is consulted on every call. Only the NIC lookup is skipped on a hit.
            InternalGetMachineId(ref lastMachineId);

            return lastMachineId;
        }
    }
}
