using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    /// <summary>
    /// Helpers of the result mappers: typed reads of the agent's metric dictionaries, and the
    /// translation of the agent's error strings ("common.results.error.dns-resolution-failure",
    /// "cp-ftp.results.error.download.timeout", ...) to the legacy numeric error codes.
    /// </summary>
    public static class AutoMapperUtility
    {
        #region Dictionary access

        /// <summary>
        /// The value of the key when it is a T, else default(T) (for Timestamp that is Invalid).
        /// </summary>
        public static T GetValueObjectFromDictionary<T>(IReadOnlyDictionary<string, object> dictionary, string key)
        {
            object value;
            // `is T` is false for a null value and for a boxed number of another type, so a stored
            // long read as int gives default(T), not a converted number.
            if (dictionary != null && key != null && dictionary.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }

            return default(T);
        }

        /// <summary>
        /// Reads an integer that the agent may store as any numeric type or as text.
        /// </summary>
        public static bool TryGetIntFromMetricData(IReadOnlyDictionary<string, object> metricData, string key, out int value)
        {
            value = 0;
            object storedValue;
            if (metricData == null || !metricData.TryGetValue(key, out storedValue) || storedValue == null)
            {
                return false;
            }

            // An int is unboxed as is; other numeric types go through Convert below.
            if (storedValue is int)
            {
                value = (int)storedValue;
                return true;
            }

            if (storedValue is string)
            {
                // Parsed with the invariant culture: a sign and surrounding white space are
                // allowed, while "1,000" or "1.5" fail, giving false with value 0.
                return int.TryParse((string)storedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }

            try
            {
                // Convert rounds fractions to even ("2.5" as a double gives 2) and throws on
                // overflow or on types it cannot convert; value stays 0 then, as the throw comes
                // before the assignment.
                value = Convert.ToInt32(storedValue, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Upper-case hex text of the bytes ("0A1B"); null or empty gives null.
        /// </summary>
        public static string ConvertByteArrayToHexString(byte[] data)
        {
            return data == null || data.Length == 0 ? null : Convert.ToHexString(data);
        }

        #endregion

        #region Error codes

        /// <summary>
        /// The WinHttp code of an agent HTTP error. A numeric text is taken as the code itself; an
        /// empty one is no error; an unknown one is Unknown.
        /// </summary>
        public static WinHttpErrorCode GetWinHttpErrorCode(string errorCode)
        {
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return WinHttpErrorCode.None;
            }

            int number;
            // The number is cast without a check, so a code with no named member still comes back
            // as that number.
            if (int.TryParse(errorCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return (WinHttpErrorCode)number;
            }

            // Lower-cased once so that every fragment below, all lower-case, matches regardless of
            // the agent's case.
            string code = errorCode.ToLowerInvariant();
            // The first match wins, so the order matters: "ssl-cacert" must reach the certificate
            // test before "ssl", and "closed-connection" must be tested before "connect".
            if (Has(code, "too-many-redirects", "redirect"))
                return WinHttpErrorCode.ERROR_INTERNAL_TOO_MANY_REDIRECTS;
            if (Has(code, "invalid-url", "missing-host-name", "url-malformat", "unsupported-protocol"))
                return WinHttpErrorCode.WinHttpInvalidUrl;
            if (Has(code, "resolve", "dns", "host-name", "ftp-cant-get-host"))
                return WinHttpErrorCode.WinHttpNameNotResolved;
            if (Has(code, "certificate", "peer-failed-verification", "ssl-cacert"))
                return WinHttpErrorCode.WinHttpSecureInvalidCert;
            if (Has(code, "ssl", "secure", "tls"))
                return WinHttpErrorCode.WinHttpSecureFailure;
            // Tested after the DNS and TLS fragments, so a "dns-...-timeout" text stays a name
            // resolution error.
            if (Has(code, "time", "aborted-by-callback"))
                return WinHttpErrorCode.WinHttpTimeout;
            if (Has(code, "too-many-bytes", "too-large", "filesize-exceeded"))
                return WinHttpErrorCode.ResponseTooLarge;
            if (Has(code, "closed-connection", "receive-error", "send-error", "got-nothing", "reset"))
                return WinHttpErrorCode.WinHttpConnectionError;
            if (Has(code, "connect"))
                return WinHttpErrorCode.WinHttpCannotConnect;
            if (Has(code, "login", "authentication"))
                return WinHttpErrorCode.WinHttpLogOnFailure;
            if (Has(code, "missing-return-code", "invalid-server-response", "http3", "quic"))
                return WinHttpErrorCode.WinHttpInvalidServerResponse;

            return WinHttpErrorCode.Unknown;
        }

        /// <summary>
        /// As <see cref="GetWinHttpErrorCode"/>, with the transaction script errors (a step that
        /// failed, no steps) first.
        /// </summary>
        public static WinHttpErrorCode GetTransactionTestWinHttpErrorCode(string errorCode)
        {
            // Null becomes empty so that Has never sees null; empty matches nothing and falls
            // through to None.
            string code = errorCode == null ? string.Empty : errorCode.ToLowerInvariant();
            // Must come before "step", which "no-steps" and "missing-steps" also contain.
            if (Has(code, "no-steps", "missing-steps"))
                return WinHttpErrorCode.OtherNoTransactionSteps;
            if (Has(code, "transaction", "script", "step", "verb", "assert"))
                return WinHttpErrorCode.OtherTransactionStepItemFailure;

            // The original text is passed on, so numeric and blank codes get the handling of
            // GetWinHttpErrorCode.
            return GetWinHttpErrorCode(errorCode);
        }

        /// <summary>
        /// The SSH code of an agent SSH error ("cp-ssh.results.error.handshake-timeout", ...).
        /// </summary>
        public static AvailableSshErrorCode GetSshErrorCode(string errorCode)
        {
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return AvailableSshErrorCode.None;
            }

            string code = errorCode.ToLowerInvariant();
            if (Has(code, "resolve", "dns", "invalid-host", "host-name"))
                return AvailableSshErrorCode.DnsLookupFailed;
            if (Has(code, "auth", "password", "login"))
                return AvailableSshErrorCode.AuthenticationFailed;
            if (Has(code, "command", "exec"))
                return AvailableSshErrorCode.CommandExecutionFailure;
            if (Has(code, "content", "pattern", "match"))
                return AvailableSshErrorCode.ContentMatchFailed;
            // "time" is tested before "refused" and "connect", so "handshake-timeout" or
            // "connect-timeout" give ConnectionTimeout.
            if (Has(code, "time"))
                return AvailableSshErrorCode.ConnectionTimeout;
            // Must come before "connect", which "connection-refused" also contains.
            if (Has(code, "refused"))
                return AvailableSshErrorCode.ConnectionRefused;
            if (Has(code, "connect", "handshake", "disconnect"))
                return AvailableSshErrorCode.ConnectFailure;

            return AvailableSshErrorCode.UnknownError;
        }

        /// <summary>
        /// The code of a custom (shell) script error; the script monitor reports like SSH.
        /// </summary>
        public static AvailableSshErrorCode GetCustomErrorCode(string errorCode)
        {
            string code = errorCode == null ? string.Empty : errorCode.ToLowerInvariant();
            // Tested first because "runtime" contains "time", which GetSshErrorCode would map to
            // ConnectionTimeout.
            if (Has(code, "script", "runtime"))
                return AvailableSshErrorCode.ScriptRuntimeError;

            return GetSshErrorCode(errorCode);
        }

        /// <summary>
        /// The FTP code of an agent FTP error ("cp-ftp.results.error.upload.timeout", ...).
        /// </summary>
        public static AvailableFtpErrorCode GetFtpErrorCode(string errorCode)
        {
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return AvailableFtpErrorCode.None;
            }

            string code = errorCode.ToLowerInvariant();
            // The operation segments are tested before the generic fragments, so
            // "cp-ftp.results.error.download.timeout" gives DownloadFileOther, not TestTimeout.
            bool isConnection = Has(code, "connection");
            if (Has(code, ".upload."))
                return isConnection ? AvailableFtpErrorCode.UploadFileConnectionClosed : AvailableFtpErrorCode.UploadFileOther;
            if (Has(code, ".download."))
                return isConnection ? AvailableFtpErrorCode.DownloadFileConnectionClosed : AvailableFtpErrorCode.DownloadFileOther;
            if (Has(code, ".file-size."))
                return isConnection ? AvailableFtpErrorCode.GetFileSizeConnectionClosed : AvailableFtpErrorCode.GetFileSizeOther;
            if (Has(code, ".delete."))
                return isConnection ? AvailableFtpErrorCode.DeleteFileConnectionClosed : AvailableFtpErrorCode.DeleteFileOther;
            if (Has(code, "authentication", "login"))
                return AvailableFtpErrorCode.NotLoggedIn;
            if (Has(code, "resolve", "dns", "host-name", "invalid-host"))
                return AvailableFtpErrorCode.UnresolvedHost;
            // Before "connect", so a connect timeout counts as TestTimeout.
            if (Has(code, "time"))
                return AvailableFtpErrorCode.TestTimeout;
            if (Has(code, "connect"))
                return AvailableFtpErrorCode.ConnectionFailure;
            if (Has(code, "url"))
                return AvailableFtpErrorCode.InvalidUrl;

            return AvailableFtpErrorCode.Unknown;
        }

        /// <summary>
        /// Ordinal and case-sensitive substring test; code must not be null, and the callers
        /// lower-case it first.
        /// </summary>
        private static bool Has(string code, params string[] parts)
        {
            foreach (string part in parts)
            {
                if (0 <= code.IndexOf(part, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
