using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    // Maintains identical interface as all monitor-type derived and pool classes expect on a declared basis only.
    //  Completely different infrastructure in child and complementary constructs can be used within these methods
    //   to satisfy the base declaration requirements and expectations from the upper derived more specialized
    //   monitor classes.
    internal abstract class BaseServerWebRequestJob2 : BaseCommEngWebRequestJob
    {
        protected BaseServerWebRequestJob2(string timeIntervalKey, string serverUrl) : base(timeIntervalKey, serverUrl)
        {
        }

        /// <summary>
        /// Output matches BaseServerWebRequestJob.GetJobDetails, so log lines from both job
        /// families read the same. Example: "inst=7, m=3, d=12, " for an instantaneous test.
        /// </summary>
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
                MivoRia.Common.Core.Utility.DateTimeUtility.GetString(reportTimestamp),  // Nano-second display isn't terribly important.  See metrics instead.
                applyTrailingComma ? ", " : string.Empty);
            return details;
        }

        /// <summary>
        /// Sends no identifier headers and no activation token. The response headers are never read
        /// for a new one.
        /// </summary>
        protected override string GetNextWebRequestHeaders()
        {
            return null;
        }

        /// <summary>
        /// Accepts any response data, empty or not.
        /// </summary>
        protected override bool ValidateResponseData(byte[] responseData)
        {
            return true;
        }
    }
}
