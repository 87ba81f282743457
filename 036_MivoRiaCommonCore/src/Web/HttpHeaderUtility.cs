/*
 * Builds and checks small signed identifier headers that let a client present its machine name,
 * MAC address or a numeric sender id to a server, and offers plain string helpers for raw header
 * blocks split on line feeds. Each create method writes "type;id;" (for a MAC, "type;mac;token;"),
 * salts "id;date-string" with a per-kind wrapper, passes it through the shared _encryptHashSHA1
 * instance and appends the Base64 of the result. Each validate method takes the bare value, splits
 * it on ';', recomputes the same result for the current, previous and next day, and compares
 * ordinally. A create method and its validator must use the same salt method and DateTimeFormat,
 * or no header validates.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

using DateTimeFormat = MivoRia.Common.Core.Utility.DateTimeUtility.Format;

namespace MivoRia.Common.Core.Web
{
    using Environment = System.Environment;
    using StringComparison = System.StringComparison;
    /// <summary>
    /// All members are static; the shared state is _encryptHashSHA1, used on every create and
    /// validate path, and the machine id that InternalGetMachineId may store in the Windows
    /// registry.
    /// </summary>
    public static class HttpHeaderUtility
    {

        #region 
        /// <summary>
        /// Registry location and value name under which InternalGetMachineId caches the MAC address
        /// used as this machine's id.
        /// </summary>
        private const string MachineIdRegistryPath = "Software\\meldaLor\\Hawk\\SyntheticNode\\Service";
        private const string MachineIdRegistryKey = "MachineId";

        /// <summary>
        /// Header keys written before ": " by the create methods; the HttpHeaderId names are
        /// aliases with the same values.
        /// </summary>
        public const string HeaderKeyIdentifierMACAddress = "CPM";
        public const string HeaderKeyIdentifierMachineName = "CPID";
        public const string HttpHeaderIdMACAddress = HeaderKeyIdentifierMACAddress;
        public const string HttpHeaderIdMachineName = HeaderKeyIdentifierMachineName;
        /// <summary>Response headers of the schedule server: status code, session token, hash of the body.</summary>
        public const string HttpHeaderSchedulerStatusCode = "CPS";
        public const string HttpHeaderSchedulerToken = "CPT";
        public const string HttpHeaderSchedulerHash = "CPH";


        /// <summary>
        /// Salt wrappers for WPT and geo-location sender ids; the input goes where {0} sits, and
        /// the creating and validating sides must wrap with the same format.
        /// </summary>
        private const string DefaultSaltFormatWptSenderId = "{0}WPT_SENDER_SALT_PLACEHOLDER";
        private const string DefaultSaltFormatGeoLocationSenderId = "{0}GEO_LOCATION_SALT_PLACEHOLDER";
        #endregion

        #region Public Types
        /// <summary>
        /// The validators OR bits into a caller-supplied value and never clear it, so several
        /// failures, or bits the caller set earlier, can be present at once. In this class they set
        /// only the three machine-header reasons (missing, format, encryption) and the three
        /// MAC-header ones.
        /// </summary>
        [Flags]
        public enum InvalidMachineReason
        {
            /// <summary>
            /// Success, Invalid and InvalidIPAddress at the end share values with None,
            /// MachineNameInvalid and IPAddressInvalid, so each pair compares equal.
            /// </summary>
            None = 0,
            //machine header
            NoMachineNameHeader = 0x0001,
            MachineHeaderInvalidFormat = 0x0002,
            MachineHeaderInvalidEncryption = 0x0004,
            MachineNameInvalid = 0x0008,

            //mac address header
            NoMacAddressHeader = 0x0010,
            MacAddressHeaderInvalidFormat = 0x0020,
            MacAddressHeaderInvalidEncryption = 0x0040,
            MacAddressInvalid = 0x0080,

            IPAddressInvalid = 0x0100,
            MissingMACAddress = 0x0200, // no MAC header and no machine entry without MAC
            MachineIdentifierDidNotMatchMacAddress = 0x0400,
            // names used by the back-end data objects
            Success = None, Invalid = MachineNameInvalid, InvalidIPAddress = IPAddressInvalid,
        }
        #endregion

        #region WPT 
        /// <summary>
        /// Uses the local machine name uppercased, because ValidateWptSenderIdentifier uppercases
        /// the received id before recomputing; the stamp uses the YYYYMM format.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderWptIdentifier()
        {
            var machineName = Environment.MachineName.ToUpperInvariant();
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderWptIdentifier(machineName, DateTime.UtcNow, DateTimeFormat.YYYYMM);
        }

        /// <summary>
        /// Shape of the salt methods; they are passed as method groups to the internal create
        /// methods, while the validators take the same methods as Func&lt;string, string&gt;.
        /// </summary>
        internal delegate string SaltifyDelegate(string input);

        /// <summary>
        /// machineUpper is hashed as given: a value with lowercase letters yields a header that
        /// ValidateWptSenderIdentifier rejects, since it uppercases the id it receives. Produces
        /// "CPID: m;ID;Base64\r\n" using the WPT salt.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderWptIdentifier(string machineUpper, DateTime utcNow, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineNameIdentifier(
                HttpHeaderUtility.HeaderKeyIdentifierMachineName,
                HttpHeaderUtility.IdentifierTypeMachineName,
                machineUpper,
                DefaultSaltifyWptSenderId,
                _encryptHashSHA1,
                utcNow,
                dateTimeFormat);
        }


        //for IP Geo location
        public static string CreateSimpleEncryptedHeaderGeoLocationIdentifier(int siteId, DateTime utcNow,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD,
            bool createNameAndValue = true)
        {
            // The site id's decimal text is the identifier. With createNameAndValue false only
            // "m;siteId;Base64" comes back, without key or trailing CRLF, which is the bare form
            // ValidateIdentifier parses. The YYYYMMDD default matches
            // ValidateGeoLocationIdentifier.
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineNameIdentifier(
                 HttpHeaderUtility.HeaderKeyIdentifierMachineName,
                 HttpHeaderUtility.IdentifierTypeMachineName,
                 siteId.ToString(),
                 DefaultSaltifyGeoLocationSenderId,
                 _encryptHashSHA1,
                 utcNow,
                 dateTimeFormat,
                 createNameAndValue);
        }


        /// <summary>
        /// Discards the failure reasons by starting from None in a local; use the ref overload to
        /// learn why validation failed.
        /// </summary>
        public static bool ValidateMachineIdentifier(DateTime utcNow, string headerIdentifier, out string machineName,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            var invalidReason = InvalidMachineReason.None;
            return HttpHeaderUtility.ValidateMachineIdentifier(utcNow, headerIdentifier, out machineName, ref invalidReason, dateTimeFormat);
        }

        /// <summary>
        /// Checks a header made by CreateSimpleEncryptedHeaderMachineIdentifier with the
        /// machine-name salt; machineName gets the uppercased name on success and null on failure.
        /// </summary>
        public static bool ValidateMachineIdentifier(DateTime utcNow, string headerIdentifier, out string machineName, ref InvalidMachineReason invalidReason,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            return ValidateIdentifier(utcNow, headerIdentifier, out machineName, ref invalidReason, DefaultSaltifyMachineName, dateTimeFormat);
        }


        public static bool ValidateMACAddressIdentifier(DateTime utcNow, string headerIdentifier,
            out string macAddress, out string token,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            var invalidReason = InvalidMachineReason.None;
            return HttpHeaderUtility.ValidateMACAddressIdentifier(utcNow, headerIdentifier, out macAddress, out token, ref invalidReason, dateTimeFormat);
        }
        public static bool ValidateMACAddressIdentifier(DateTime utcNow, string headerIdentifier,
            out string macAddress, out string token,
            ref InvalidMachineReason invalidReason, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            // Both outs start null, so every failure path ends in false through the final
            // macAddress check.
            macAddress = null;
            token = null;

            if (!String.IsNullOrEmpty(headerIdentifier))
            {
                const char separator = ';';

                var splitted = headerIdentifier.Split(separator);
                // The value must split into exactly four parts: type "c", a non-empty MAC, a token
                // that may be empty, and a non-empty encoded value. For example "c;AABB;;xyz"
                // passes this test with an empty token.
                if (splitted.Length == 4 &&
                    String.Equals(splitted[0], HttpHeaderUtility.IdentifierTypeMACAddress) &&
                    !String.IsNullOrEmpty(splitted[1]) &&
                    !String.IsNullOrEmpty(splitted[3]))
                {
                    macAddress = splitted[1].ToUpperInvariant();
                    token = splitted[2].ToUpperInvariant();
                    // Trim drops surrounding whitespace such as a trailing CRLF left on the raw
                    // value.
                    var encryptedIdExpected = splitted[3].Trim();

                    // The stamp is tried for today, yesterday and tomorrow, so a header made on
                    // either side of a day change, or by a clock slightly ahead or behind, still
                    // validates; with the default YYYYMMDD format that is a three-day window.
                    if (!ValidateEncryptedDataMACAddress(macAddress, token, encryptedIdExpected, utcNow, dateTimeFormat) &&
                        !ValidateEncryptedDataMACAddress(macAddress, token, encryptedIdExpected, utcNow.AddDays(-1), dateTimeFormat) &&
                        !ValidateEncryptedDataMACAddress(macAddress, token, encryptedIdExpected, utcNow.AddDays(1), dateTimeFormat))
                    {
                        // On failure both outs are reset, so the caller never receives an
                        // unverified MAC or token.
                        invalidReason |= InvalidMachineReason.MacAddressHeaderInvalidEncryption;
                        macAddress = null;
                        token = null;
                    }
                }
                else
                {
                    invalidReason |= InvalidMachineReason.MacAddressHeaderInvalidFormat;
                }
            }
            else
            {
                invalidReason |= InvalidMachineReason.NoMacAddressHeader;
            }

            return macAddress != null;
        }


        //WPT GeoLocation request header, for now,machineName=siteId
        public static bool ValidateWptSenderIdentifier(DateTime utcNow, string headerIdentifier, out string senderIdString, ref InvalidMachineReason invalidReason,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            // Same checks as ValidateMachineIdentifier but with the WPT salt; pair it with
            // CreateSimpleEncryptedHeaderWptIdentifier and the same format.
            return ValidateIdentifier(utcNow, headerIdentifier, out senderIdString, ref invalidReason, DefaultSaltifyWptSenderId, dateTimeFormat);
        }


        //IG GeoLocation request header, for now,machineName=siteId
        public static bool ValidateGeoLocationIdentifier(DateTime utcNow, string headerIdentifier, out string senderIdString,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD )
        {
            // Reasons are discarded; the YYYYMMDD default matches
            // CreateSimpleEncryptedHeaderGeoLocationIdentifier.
            var invalidReason = InvalidMachineReason.None;
            return ValidateIdentifier(utcNow, headerIdentifier, out senderIdString, ref invalidReason, DefaultSaltifyGeoLocationSenderId, dateTimeFormat);
        }

        /// <summary>
        /// Matches the key ignoring case.
        /// </summary>
        public static string GetHeader(string headerKey, string headers)
        {
            return HttpHeaderUtility.GetHeader(headerKey, headers, true);
        }

        /// <summary>
        /// Returns the whole trimmed "Key: value" line of the first match, not just the value (pass
        /// it to GetHeaderValue), or null when headers is null or empty or nothing matches; an
        /// empty key throws. Lines are split on '\n' only, so a CRLF block leaves '\r' on each line
        /// until Trim removes it, and a line matches only when the key starts at its first
        /// character.
        /// </summary>
        public static string GetHeader(string headerKey, string headers, bool ignoreHeaderKeyCase)
        {
            if (String.IsNullOrEmpty(headerKey)) throw new ArgumentException("The 'headerKey' must not be null or empty.");

            const char headerLinesBreak = '\n';
            const char headerKeyValueSeparationCharacter = ':';

            string header = null;
            string[] headerKeyValuePairs = !String.IsNullOrEmpty(headers) ? headers.Split(headerLinesBreak) : null;

            var stringComparison = ignoreHeaderKeyCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            int length = headerKeyValuePairs != null ? headerKeyValuePairs.Length : 0;
            if (0 < length)
            {
                //for HttpHeaders, "http" is a header type that does not need ":" as part of the name. Unable to write a unit test for this..
                if (!headerKey[headerKey.Length - 1].Equals(headerKeyValueSeparationCharacter) &&
                    !String.Equals("http", headerKey, StringComparison.OrdinalIgnoreCase))
                {
                    //add a ':' to the key to disambiguate it in case it is part of a substring that we want to ignore.
                    //for example, if we were looking for 'Host' we don't want to match on 'X-Host'
                    headerKey += headerKeyValueSeparationCharacter;
                }

                var headerKeyValuePair = String.Empty;

                int i = 0;
                while (i < length)
                {
                    headerKeyValuePair = headerKeyValuePairs[i];
                    // Example: key "Host" becomes "Host:"; the line "X-Host: a" fails because the
                    // match is at index 2, not 0, while "host: b" matches under the ignore-case
                    // default.
                    if (headerKeyValuePair.IndexOf(headerKey, stringComparison) == 0)
                    {
                        header = headerKeyValuePair.Trim();
                        break;
                    }

                    i++;
                }
            }

            return header;
        }

        /// <summary>
        /// Example: "Host: localhost:8080" is cut at the first ':' (index 4), giving
        /// "localhost:8080", so colons inside the value survive.
        /// </summary>
        public static string GetHeaderValue(string headerKeyAndValue)
        {
            if (String.IsNullOrEmpty(headerKeyAndValue)) throw new ArgumentException("The 'headerKeyAndValue' must not be null or empty.");

            const char headerKeyValueSeparationCharacter = ':';

            //need to split on the key/value separation character in order to support 'localhost' and other URIs that do not contain Dot (.)
            int headerKeyValueSeparationCharacterIndex = headerKeyAndValue.IndexOf(headerKeyValueSeparationCharacter);
            if (headerKeyValueSeparationCharacterIndex == -1) throw new ArgumentException("The 'headerKeyAndValue' must contain a ':' character.");
            if (headerKeyValueSeparationCharacterIndex == 0) throw new ArgumentException("The key in the 'headerKeyAndValue' must not be empty.");

            string preHeaderKeyValueSeparationCharacterValue = headerKeyAndValue[headerKeyValueSeparationCharacterIndex - 1].ToString();
            // Rejects "Host : x" because the character before the colon is a space.
            if (string.IsNullOrWhiteSpace(preHeaderKeyValueSeparationCharacterValue)) throw new ArgumentException("There should be no whitespace between the key and the ':' character.");

            //add 1 so as to start AFTER the index and then get the rest of the value string
            int headerKeyValueStartIndex = headerKeyValueSeparationCharacterIndex + 1;
            string headerValue = headerKeyAndValue.Substring(headerKeyValueStartIndex, headerKeyAndValue.Length - headerKeyValueStartIndex).Trim();
            return headerValue;
        }

        /// <summary>
        /// Drops every line that starts with the key plus ':' ignoring case, and rejoins the
        /// remaining lines trimmed with CRLF. Unlike GetHeader, ':' is always appended, so "http"
        /// gets no special handling. Example: removing "B" from "A: 1\r\nB: 2\r\n" gives "A:
        /// 1\r\n", because the empty last piece is still appended after a CRLF. Null or empty
        /// headers come back unchanged.
        /// </summary>
        public static string RemoveHeader(string headerKey, string headers)
        {
            if (String.IsNullOrEmpty(headerKey)) throw new ArgumentException("The 'headerKey' must not be null or empty.");
            if (String.IsNullOrEmpty(headers)) return headers;

            const char headerLinesBreak = '\n';
            const char headerKeyValueSeparationCharacter = ':';

            var headerLines = new StringBuilder();

            string[] header = headers.Split(headerLinesBreak);
            string headerLine;

            int length = header != null ? header.Length : 0;
            if (0 < length)
            {
                if (!headerKey[headerKey.Length - 1].Equals(headerKeyValueSeparationCharacter)) headerKey += headerKeyValueSeparationCharacter;

                int i = 0;
                while (i < length)
                {
                    headerLine = header[i];
                    if (headerLine.IndexOf(headerKey, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        //ignore headers that have a key matching our key filter
                    }
                    else
                    {
                        if (0 < headerLines.Length) headerLines.Append("\r\n");
                        headerLines.Append(headerLine.Trim());
                    }

                    i++;
                }
            }

            return headerLines.ToString();
        }

        /// <summary>
        /// Merges two header blocks, rewriting every kept line as "Key: value" joined with CRLF.
        /// Lines with no ':' or with ':' first are dropped from both inputs. Keys are the trimmed
        /// text before the first ':', matched ordinally and case-sensitively through the default
        /// dictionary comparer. Example: headers "Host: a\nAccept: x" with overrides "Accept:
        /// y\nX-New: z" gives "Host: a\r\nAccept: y\r\nX-New: z". If either input is null or empty,
        /// the other is returned unchanged.
        /// </summary>
        public static string CoalesceHeaders(string headers, string headerOverrides)
        {
            if (String.IsNullOrEmpty(headers)) return headerOverrides;
            if (String.IsNullOrEmpty(headerOverrides)) return headers;

            const char headerLinesBreak = '\n';
            const char headerKeyValueSeparationCharacter = ':';

            var headerOverrideLut = new Dictionary<string, string>();
            var properHeader = new StringBuilder();

            string[] headersOverride = headerOverrides.Split(headerLinesBreak);
            string headerOverride;

            int length = headersOverride != null ? headersOverride.Length : 0;

            int headerKeyValueSeparationCharacterIndex;
            int headerLinesLength;

            for (int i = 0; i < length; i++)
            {
                headerOverride = headersOverride[i];

                headerKeyValueSeparationCharacterIndex = headerOverride.IndexOf(headerKeyValueSeparationCharacter);
                if (headerKeyValueSeparationCharacterIndex <= 0) continue;

                string headerOverrideKeyLower = headerOverride.Substring(0, headerKeyValueSeparationCharacterIndex).Trim();
                string headerOverrideValueClear = headerOverride.Substring(headerKeyValueSeparationCharacterIndex + 1).Trim();

                // A later override line with the same key replaces an earlier one.
                headerOverrideLut[headerOverrideKeyLower] = headerOverrideValueClear;
            }

            headersOverride = headers.Split(headerLinesBreak);
            headerLinesLength = headersOverride.Length;
            for (int i = 0; i < headerLinesLength; i++)
            {
                headerOverride = headersOverride[i];

                headerKeyValueSeparationCharacterIndex = headerOverride.IndexOf(headerKeyValueSeparationCharacter);
                if (headerKeyValueSeparationCharacterIndex <= 0) continue;

                string headerOverrideKeyLower = headerOverride.Substring(0, headerKeyValueSeparationCharacterIndex).Trim();

                string headerOverrideValueClear;
                // Each override is removed once used, so only the first line in headers with that
                // key takes the override value; later lines with the same key keep their own.
                if (!headerOverrideLut.TryGetValue(headerOverrideKeyLower, out headerOverrideValueClear))
                {
                    headerOverrideValueClear = headerOverride.Substring(headerKeyValueSeparationCharacterIndex + 1).Trim();
                }
                else
                {
                    headerOverrideLut.Remove(headerOverrideKeyLower);
                }

                if (0 < properHeader.Length) properHeader.Append("\r\n");
                properHeader.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}", headerOverrideKeyLower, headerOverrideValueClear);
            }

            // Overrides whose keys never appeared in headers are appended after the existing
            // lines.
            foreach (var header in headerOverrideLut)
            {
                if (0 < properHeader.Length) properHeader.Append("\r\n");
                properHeader.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1}", header.Key, header.Value);
            }

            return properHeader.ToString();
        }

        /// <summary>
        /// True for the 3xx range: 300 and 399 count, 400 does not.
        /// </summary>
        public static bool IsRedirection(int status)
        {
            return 300 <= status && status < 400;
        }

        /// <summary>
        /// Shared by the machine, WPT and geo-location validators, which differ only in salt method
        /// and format. The value must split into exactly three parts: type "m", a non-empty id and
        /// a non-empty encoded value. A failure ORs a reason into invalidReason and leaves idString
        /// null; the result is idString != null.
        /// </summary>
        private static bool ValidateIdentifier(DateTime utcNow, string headerIdentifier, out string idString, ref InvalidMachineReason invalidReason,
            Func<string, string> saltMethod,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            idString = null;

            if (!String.IsNullOrEmpty(headerIdentifier))
            {
                const char separator = ';';

                string[] splitted = headerIdentifier.Split(separator);

                if (splitted.Length == 3 &&
                    String.Equals(splitted[0], HttpHeaderUtility.IdentifierTypeMachineName) &&
                    !String.IsNullOrEmpty(splitted[1]) &&
                    !String.IsNullOrEmpty(splitted[2]))
                {
                    //normalize to upper case
                    idString = splitted[1].ToUpperInvariant();
                    string encryptedIdExpected = splitted[2].Trim();

                    //validate the encryption for the machine id
                    if (!ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow, saltMethod, dateTimeFormat))
                    {
                        // Every branch tries today first, then yesterday and tomorrow in varying
                        // order, so the outcome is the same in each. A neighboring day changes
                        // anything only when its date string in the chosen format differs from
                        // today's, in which case a header stamped for that day is accepted.
                        if (1 == utcNow.Day)
                        {
                            if (!ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow.AddDays(-1), saltMethod, dateTimeFormat) &&
                                !ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow.AddDays(1), saltMethod, dateTimeFormat))
                            {
                                invalidReason |= InvalidMachineReason.MachineHeaderInvalidEncryption;
                                idString = null;
                            }
                        }
                        else if (DateTimeUtility.IsLastDayOfMonth(utcNow))
                        {
                            if (!ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow.AddDays(1), saltMethod, dateTimeFormat) &&
                                !ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow.AddDays(-1), saltMethod, dateTimeFormat))
                            {
                                invalidReason |= InvalidMachineReason.MachineHeaderInvalidEncryption;
                                idString = null;
                            }
                        }
                        else if (!ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow.AddDays(-1), saltMethod, dateTimeFormat) &&
                                 !ValidateEncryptedDataId(idString, encryptedIdExpected, utcNow.AddDays(1), saltMethod, dateTimeFormat))
                        {
                            invalidReason |= InvalidMachineReason.MachineHeaderInvalidEncryption;
                            idString = null;
                        }
                    }
                }
                else
                {
                    invalidReason |= InvalidMachineReason.MachineHeaderInvalidFormat;
                }
            }
            else
            {
                invalidReason |= InvalidMachineReason.NoMachineNameHeader;
            }

            return idString != null;
        }

        /// <summary>
        /// Wrap input in the WPT or geo-location format; creation and validation both go through
        /// these methods.
        /// </summary>
        private static string DefaultSaltifyWptSenderId(string input) => String.Format(CultureInfo.InvariantCulture, DefaultSaltFormatWptSenderId, input);
        private static string DefaultSaltifyGeoLocationSenderId(string input) => String.Format(CultureInfo.InvariantCulture, DefaultSaltFormatGeoLocationSenderId, input);


        /// <summary>
        /// Rebuilds "MAC;token;date" in the layout that
        /// CreateSimpleEncryptedHeaderMACAddressIdentifier encrypts, salts it with the MAC salt and
        /// compares the Base64 result ordinally with the received value. Both sides uppercase the
        /// MAC and token, so their case in the sent header does not matter.
        /// </summary>
        private static bool ValidateEncryptedDataMACAddress(string macAddress, string token, string encryptedDataExpected, DateTime utcNow,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            var dataIssueTime = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", macAddress, token, DateTimeUtility.GetString(utcNow, dateTimeFormat));
            string saltedMachineId = DefaultSaltifyMACAddress(dataIssueTime);
            string encryptedBase64SaltedMachineId = Convert.ToBase64String(_encryptHashSHA1.Encrypt(saltedMachineId));
            bool isValid = string.Equals(encryptedDataExpected, encryptedBase64SaltedMachineId);
            return isValid;
        }

        /// <summary>
        /// Same recomputation for "id;date" with the supplied salt; ValidateIdentifier has already
        /// uppercased idString.
        /// </summary>
        private static bool ValidateEncryptedDataId(string idString, string encryptedDataExpected, DateTime utcNow, Func<string, string> saltMethod,
            DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            var dataIssueTime = string.Format(CultureInfo.InvariantCulture, "{0};{1}", idString, DateTimeUtility.GetString(utcNow, dateTimeFormat));
            string saltedId = saltMethod.Invoke(dataIssueTime);
            string encryptedBase64SaltedId = Convert.ToBase64String(_encryptHashSHA1.Encrypt(saltedId));
            bool isValid = string.Equals(encryptedDataExpected, encryptedBase64SaltedId);
            return isValid;
        }
        
        // Validates and creates by default machine identifier header for requests with no machine identifier
        // Machine identifier provided with header is the local machine name , queryable with Environment.MachineName
        // The header always carries its time and tag, and the machine name is the machine's fingerprint, so
        // doIncludeMachineFingerprint and includeTimeAndTag (named by the Hawk synthetic library) change nothing.
        public static string CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM
            , string machineNameOverride = null, bool createNameAndValue = true, bool doIncludeMachineFingerprint = true, bool includeTimeAndTag = true)
        {
            // Uppercasing here, unlike in the machineUpper overloads, keeps the name in the case
            // ValidateIdentifier recomputes with.
            var machineName = (machineNameOverride ?? Environment.MachineName).ToUpperInvariant();
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineNameIdentifier(HttpHeaderUtility.HeaderKeyIdentifierMachineName, HttpHeaderUtility.IdentifierTypeMachineName, machineName, DefaultSaltifyMachineName, _encryptHashSHA1, DateTime.UtcNow, dateTimeFormat, createNameAndValue);
        }

        /// <summary>
        /// The name is hashed as given; one with lowercase letters yields a header that
        /// ValidateMachineIdentifier rejects, since it uppercases the received id before
        /// recomputing.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMachineIdentifier(string machineUpper, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineNameIdentifier(HttpHeaderUtility.HeaderKeyIdentifierMachineName, HttpHeaderUtility.IdentifierTypeMachineName, machineUpper, DefaultSaltifyMachineName, _encryptHashSHA1, DateTime.UtcNow, dateTimeFormat);
        }

        /// <summary>
        /// Same as above with an explicit time instead of DateTime.UtcNow.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMachineIdentifier(string machineUpper, DateTime utcNow, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineNameIdentifier(HttpHeaderUtility.HeaderKeyIdentifierMachineName, HttpHeaderUtility.IdentifierTypeMachineName, machineUpper, DefaultSaltifyMachineName, _encryptHashSHA1, utcNow, dateTimeFormat);
        }

        /// <summary>
        /// Uses an empty token; the MAC comes from GetMACAddress, and an empty MAC yields an empty
        /// string instead of a header.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(string.Empty, dateTimeFormat);
        }

        /// <summary>
        /// GetMACAddress may read the registry or, off Windows, query the network interfaces on
        /// every call.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string token, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(GetMACAddress(), token, dateTimeFormat);
        }

        /// <summary>
        /// A null token becomes empty because the internal method uppercases it.
        /// </summary>
        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string macAddress, string token, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(HeaderKeyIdentifierMACAddress, HttpHeaderUtility.IdentifierTypeMACAddress, macAddress, token ?? string.Empty, HttpHeaderUtility.DefaultSaltifyMACAddress, _encryptHashSHA1, DateTime.UtcNow, dateTimeFormat);
        }

        public static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string macAddress, string token, DateTime utcNow, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(HeaderKeyIdentifierMACAddress, HttpHeaderUtility.IdentifierTypeMACAddress, macAddress, token ?? string.Empty, HttpHeaderUtility.DefaultSaltifyMACAddress, _encryptHashSHA1, utcNow, dateTimeFormat);
        }

        /// <summary>
        /// Concatenates two complete lines, each ending in CRLF; the MAC part is empty when no MAC
        /// address is found, leaving only the machine line.
        /// </summary>
        public static string CreateSimpleEncryptedHeadersMachineAndMACAddressIdentifiers(string activationToken = "")
        {
            return HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier() + HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(activationToken ?? string.Empty);
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Produces "headerKey: type;MAC;TOKEN;Base64\r\n". The encrypted input is "MAC;TOKEN;date"
        /// salted, the layout ValidateEncryptedDataMACAddress rebuilds; MAC and token are
        /// uppercased here as on the validating side, so token must not be null.
        /// </summary>
        internal static string CreateSimpleEncryptedHeaderMACAddressIdentifier(string headerKey, string identifierType, string macAddress, string token, SaltifyDelegate saltify, EncryptUtility encrypt, DateTime utcNow, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMMDD)
        {
            if (String.IsNullOrEmpty(macAddress)) return String.Empty;

            var header = new StringBuilder(128);
            var encryptedComponents = new StringBuilder(64);

            var dayHourUnEncrypted = string.Format(CultureInfo.InvariantCulture, "{0};{1}", macAddress.ToUpperInvariant(), token.ToUpperInvariant());
            header.AppendFormat(CultureInfo.InvariantCulture, "{0}: {1};{2};", headerKey, identifierType, dayHourUnEncrypted);

            //don't allow two different computers/ service clients to share the same Machine role that are active for more than one day
            encryptedComponents.AppendFormat(CultureInfo.InvariantCulture, "{0};{1}", dayHourUnEncrypted, DateTimeUtility.GetString(utcNow, dateTimeFormat));

            string saltedMachineName = saltify.Invoke(encryptedComponents.ToString());
            string encryptedBase64SaltedMachineName = Convert.ToBase64String(encrypt.Encrypt(saltedMachineName));

            header.AppendFormat(CultureInfo.InvariantCulture, "{0}\r\n", encryptedBase64SaltedMachineName);

            return header.ToString();
        }

        /// <summary>
        /// Produces "headerKey: type;identifier;Base64\r\n", or only "type;identifier;Base64" when
        /// createNameAndValue is false, the bare form ValidateIdentifier parses. The identifier is
        /// not uppercased here. A null or empty identifier returns an empty string.
        /// </summary>
        internal static string CreateSimpleEncryptedHeaderMachineNameIdentifier(string headerKey, string identifierType, string identifier, SaltifyDelegate saltify, EncryptUtility encrypt, DateTime utcNow, DateTimeFormat dateTimeFormat = DateTimeFormat.YYYYMM, bool createNameAndValue = true)
        {
            if (string.IsNullOrEmpty(identifier)) return string.Empty;

            var header = new StringBuilder(128);
            var encryptedComponents = new StringBuilder(64);

            //'m' for machine
            if (createNameAndValue) header.Append(headerKey).Append(": ");
            header.Append(identifierType).Append(";").Append(identifier).Append(";");

            //don't allow two different computers/ service clients to share the same Machine role that are active for more than one day
            encryptedComponents.AppendFormat(CultureInfo.InvariantCulture, "{0};{1}", identifier, DateTimeUtility.GetString(utcNow, dateTimeFormat));

            string saltedMachineName = saltify.Invoke(encryptedComponents.ToString());
            string encryptedBase64SaltedMachineName = Convert.ToBase64String(encrypt.Encrypt(saltedMachineName));

            header.Append(encryptedBase64SaltedMachineName);
            if (createNameAndValue) header.Append("\r\n");

            return header.ToString();
        }

        /// <summary>
        /// Wraps the MAC layout before encryption; ValidateEncryptedDataMACAddress uses the same
        /// method, so changing it invalidates every header made under the old form.
        /// </summary>
        private static string DefaultSaltifyMACAddress(string input)
        {
            const string format = "MAC_SALT_PREFIX_PLACEHOLDER{0}MAC_SALT_SUFFIX_PLACEHOLDER";
            return String.Format(CultureInfo.InvariantCulture, format, input);
        }

        /// <summary>
        /// Machine-name salt, shared by the machine create methods and ValidateMachineIdentifier.
        /// </summary>
        private static string DefaultSaltifyMachineName(string input)
        {
            const string format = "MACHINE_SALT_PREFIX_PLACEHOLDER{0}MACHINE_SALT_SUFFIX_PLACEHOLDER";
            return String.Format(CultureInfo.InvariantCulture, format, input);
        }
        #endregion

        #region Members
        /// <summary>
        /// One instance built with the HashSHA1 choice serves all creation and validation; both
        /// sides must use the same choice for results to compare equal.
        /// </summary>
        private static EncryptUtility _encryptHashSHA1 = new EncryptUtility(EncryptUtility.Choice.HashSHA1);

        #endregion

        #region Config File
        /// <summary>
        /// On Windows reads a cached id from the registry and, when it is empty, stores the MAC
        /// from NetworkUtility.GetMacFromNic, so later calls return the same value even if
        /// interfaces change; off Windows there is no registry, so each call asks the interfaces.
        /// machineId ends as an empty string, never null, when no MAC is found.
        /// </summary>
        private static void InternalGetMachineId(ref string machineId)
        {
            var registry = OperatingSystem.IsWindows() ? new RegistryUtility(MachineIdRegistryPath) : null; // no registry off Windows: the NIC's MAC each time
            machineId = (string)registry?.GetValueSafe(MachineIdRegistryKey);

            if (String.IsNullOrEmpty(machineId))
            {
                machineId = NetworkUtility.GetMacFromNic(null) ?? String.Empty;  // get the named nic or the first with an IPv4 OperationalStatus.Up
                // Stores the result even when empty; an empty cached value counts as missing, so
                // the next call queries the interfaces again.
                registry?.SetValue(MachineIdRegistryKey, machineId);
            }
        }

        /// <summary>
        /// Returns the cached or freshly read machine id, possibly empty.
        /// </summary>
        private static string GetMACAddress()
        {
            var val = string.Empty;
            HttpHeaderUtility.InternalGetMachineId(ref val);
            return val;
        }
        /// <summary>
        /// Type tags that begin each identifier value; validators compare them exactly, so a header
        /// of one kind never validates as the other.
        /// </summary>
        private const string IdentifierTypeMACAddress = "c";
        private const string IdentifierTypeMachineName = "m";

        #endregion
    }
}
