/*
 * Finds the certificate expiry date in curl's verbose TLS handshake text. It returns false, with
 * DateTime.MinValue, when the text is blank, no line starts with " expire date:", or the remainder
 * does not fit the curl date format.
 */
using System;
using System.Globalization;
using System.Linq;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class SslHandshakeDataUtility : ISslHandshakeDataUtility
    {
        private const string CurlDateFormat = "MMM dd HH:mm:ss yyyy 'GMT'"; //e.g. Oct 10 21:49:18 2019 GMT
        private const string LineSeparator = "\n";
        private const string SpaceExpireDate = " expire date:";

        public bool TryExtractExpireDate(string sslData, out DateTime expireDate)
        {
            var result = false;
            expireDate = DateTime.MinValue;

            if (string.IsNullOrWhiteSpace(sslData))
            {
                return result;
            }

            try
            {
                // Splitting only on \n leaves a trailing \r on Windows-style lines; the Trim below
                // removes it.
                var logLines = sslData.Split(LineSeparator, StringSplitOptions.RemoveEmptyEntries);

                if (logLines.Length == 0)
                {
                    return result;
                }

                // Only the first matching line is used, and it must begin with exactly one space
                // before "expire date:".
                var firstLogLineWithExpireDate = logLines.FirstOrDefault(logLine => logLine.StartsWith(SpaceExpireDate));
                if (string.IsNullOrWhiteSpace(firstLogLineWithExpireDate))
                {
                    return result;
                }

                // " expire date: Oct 10 21:49:18 2019 GMT" yields "Oct 10 21:49:18 2019 GMT".
                var expireDateCandidate = firstLogLineWithExpireDate.Substring(SpaceExpireDate.Length).Trim();
                if (string.IsNullOrWhiteSpace(expireDateCandidate))
                {
                    return result;
                }

                // AssumeUniversal reads the time as UTC, and without AdjustToUniversal the parsed
                // value is returned converted to local time.
                result = DateTime.TryParseExact(expireDateCandidate, CurlDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out expireDate);
            }
            catch(ArgumentOutOfRangeException)
            {
                return result;
            }

            return result;
        }
    }
}
