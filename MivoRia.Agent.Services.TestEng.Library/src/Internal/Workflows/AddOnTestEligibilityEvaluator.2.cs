/*
 * Decides whether a test may spawn add-on child tests. Only a DnsExperience primary monitor with
 * EnableDebugOnError set is restricted, and then only to a blank error code or one from a fixed
 * allow-list.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

using static MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags;
using static MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestFlag;
using static MivoRia.Agent.Foundation.String.EnumUtility;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    public class AddOnTestEligibilityEvaluator : IAddOnTestEligibilityEvaluator
    {
        /// <summary>
        /// HashSet&lt;string&gt; uses its default ordinal comparer, so a code that differs from
        /// these only in letter case is not allowed.
        /// </summary>
        protected readonly IReadOnlySet<string> DnsExperienceAddOnAllowedErrors = new HashSet<string>
        {
            "cp-dns.results.error.none",
            "cp-dns.results.error.too-many-cname-traversal",
            "cp-dns.results.error.dnssec-answer-unsigned",
            "cp-dns.results.error.dnssec-resolution-failure",
            "cp-dns.results.error.dnssec-unknown"
        };

        public bool IsEligibleForAddOnTests(ITestEnvelope testEnvelope, AvailableMonitorTypeFlags primaryMonitorType, string errorCode)
        {
            if (primaryMonitorType != DnsExperience)
                return true;

            // Without the debug-on-error flag, no error filter applies.
            if (!testEnvelope.Test.Test.TestBitFlags.HasTestFlag(EnableDebugOnError))
                return true;

            // A null, empty or whitespace code passes, for example a run that reported no error.
            return string.IsNullOrWhiteSpace(errorCode) || this.DnsExperienceAddOnAllowedErrors.Contains(errorCode);
        }
    }
}
