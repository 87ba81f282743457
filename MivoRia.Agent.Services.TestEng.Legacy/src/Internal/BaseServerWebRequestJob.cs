using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Request headers and the activation token are static, shared by all derived jobs and guarded
    /// by _lockHttpHeaderIdentifiers.
    /// </summary>
    internal abstract class BaseServerWebRequestJob : BaseWinHttpWebRequestJob
    {
        private const string ActivationTokenRegistryKey = "MostRecentSchedulerToken";
        /// <summary>
        /// The minute of the hour is grouped in buckets of this size; headers are rebuilt when the
        /// bucket changes.
        /// </summary>
        private const int MemoizeMinutes = 5;  // Re-memoize no more than once every this many minutes if the headers are invoked (greater than once per minute).
        /// <summary>
        /// Starts at 0, so requests in minutes 0 to 4 reuse the headers built by the static
        /// constructor.
        /// </summary>
        private static int _prevUtcMinute = 0;

        static BaseServerWebRequestJob()
        {
            _lockHttpHeaderIdentifiers = new object();
            // On failure the token stays null, and the headers are built with an empty token when
            // next memoized.
            try
            {
                _httpHeaderActivationToken = SecurityUtility.GetSecuredCredentials(ActivationTokenRegistryKey);
                // Must follow the token load, because the MAC address identifier embeds the token.
                MemoizeHttpRequestHeaders();  // Populates _httpHeaderIdentifiers + HTTP headerfor _httpHeaderActivationToken
            }
            catch (Exception)
            {   // HTTP Header can remain null and never be set. Avoid exceptions when there are no credentials in the registry.
            }
        }

        protected BaseServerWebRequestJob(string timeIntervalKey, string serverUrl) : base(timeIntervalKey, serverUrl)
        {
        }

        internal static string GetJobDetails(Results result, bool applyTrailingComma = true)
        {
            string details = string.Empty;    // Need something to append logs from to keep interface the same.
            if (null != result)
            {
                if (false == result.IsInstantaneous)
                {
                    details = GetJobDetails(result.TestId, result.MonitorTypeValue, result.ReportTimestamp, applyTrailingComma);
                }
                else   // Instantaneous tests currently have no access to the EID as far as I can see.
                {
                    details = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "inst={0}, m={1}, d={2}{3}", // w=n/a
                        result.InstantaneousId,
                        (byte)result.MonitorTypeValue,
                        result.DivisionId,
                        applyTrailingComma ? ", " : string.Empty);
                }
            }
            return details;
        }

        internal static string GetJobDetails(long testId, AvailableMonitorType monitorType, DateTime reportTimestamp, bool applyTrailingComma = true)
        {
            string details = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "id={0}, m={1}, w={2}{3}",
                testId,
                (byte)monitorType,
                DateTimeUtility.GetString(reportTimestamp),  // Nano-second display isn't terribly important.  See metrics instead.
                applyTrailingComma ? ", " : string.Empty);
            return details;
        }

        private static object _lockHttpHeaderIdentifiers;
        private static string _httpHeaderIdentifiers;
        private static string _httpHeaderActivationToken;
        protected static void MemoizeHttpRequestHeaders()
        {  // If memoization is removed, combine the two below methods back into one serial operation.
            _httpHeaderIdentifiers = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeUtility.Format.IsoUtcMin);
            // Appended after the machine identifier. A null token is passed as "".
            _httpHeaderIdentifiers += HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(_httpHeaderActivationToken ?? "", DateTimeUtility.Format.IsoUtcMs);
        }

        protected override string GetNextWebRequestHeaders()
        {
            string syntheticNodeTestRequestHeader = null;

            // Must memoize at most once per MemoizeMinutes interval because we generate a unique nonce each time we need it.
            int minute = StartRequestTimeUtc.Minute;
            lock (_lockHttpHeaderIdentifiers)
            {
                // Example: previous minute 7 is bucket 1 and minute 12 is bucket 2, so headers are
                // rebuilt. Minutes 10 to 14 share bucket 2.
                if (0 != minute / MemoizeMinutes - _prevUtcMinute / MemoizeMinutes)
                {
                    _prevUtcMinute = minute;
                    MemoizeHttpRequestHeaders();
                }
                // Read under the lock so the header never mixes an old identifier with a new
                // token.
                syntheticNodeTestRequestHeader = _httpHeaderIdentifiers;
            }
            return syntheticNodeTestRequestHeader;
        }

        protected override bool ValidateResponseData(byte[] responseData)
        {
            // If we received any kind of activation token from the scheduler request, see if it was different which can happen if your machine identifiers change.
            //  It will remain valid on the scheduler until it expires but we need the most recent.
            UpdateActivationTokenFromResponseHeaders();

            // Any response data is accepted; only the token update has an effect.
            return true;
        }

        protected void UpdateActivationTokenFromResponseHeaders()
        {
            // Check (optional) HTTP Response Header CPS= for server status code and log it.
            string schedulerStatus = this.WinHttpObject.GetResponseHeader("CPS");
            if (null != schedulerStatus)
            {
                // The header value includes "CPS:", which is stripped. Example: "CPS: 3" gives 3.
                // A non-numeric value makes Int32.Parse throw before the token is checked.
                AvailableSchedulerStatusCode status = (AvailableSchedulerStatusCode)Int32.Parse(schedulerStatus.Substring("CPS".Length + 1).Trim());
                Log?.Warn("CPS Status: " + new ScheduleServerException(status).Message);
            }

            // Check for (optional) new authorization (activation) token value in HTTP Response CPT= header, otherwise will now be empty string
            string newActivationToken = this.WinHttpObject.GetResponseHeader("CPT"); // Result never null, but can be empty string
            if (false == string.IsNullOrEmpty(newActivationToken))
            {
                // if token exists and different, rebuild header
                if (newActivationToken.Length > "CPT".Length + 1)  // Key plus ":"
                {
                    newActivationToken = newActivationToken.Substring("CPT".Length + 1).Trim();
                    lock (_lockHttpHeaderIdentifiers)
                    {
                        // Only a changed token is written to the registry and rebuilds the
                        // headers. A repeated token causes no write.
                        if (newActivationToken != _httpHeaderActivationToken)
                        {
                            _httpHeaderActivationToken = newActivationToken; // Replace static
                            SecurityUtility.WriteCredentialsToRegistryStore(BaseServerWebRequestJob.ActivationTokenRegistryKey, _httpHeaderActivationToken);
                            Log?.Info("MostRecentSchedulerToken Updated.");

                            // _prevUtcMinute is not updated here, so the next bucket change still
                            // rebuilds.
                            MemoizeHttpRequestHeaders();  // Modified our static headers with this new token value (doesn't need to go back to the server to confirm anything).
                        }
                    }
                }
            }
        }
    }
}
