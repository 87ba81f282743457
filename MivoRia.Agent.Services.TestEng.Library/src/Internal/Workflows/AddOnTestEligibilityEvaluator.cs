using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    /// <summary>
    /// Evaluates whether an add-on test is eligible to be created based on the primary monitor type,
    /// the eventual test length byte flags (DNS experience), and error codes.
    /// </summary>
    public class AddOnTestEligibilityEvaluator : IAddOnTestEligibilityEvaluator
    {

        /// <summary>
        /// Error codes of the primary DNS test that still allow the DNS experience add-on test.
        /// </summary>
        protected readonly IReadOnlySet<string> DnsExperienceAddOnAllowedErrors = new HashSet<string>
        {
            "cp-dns.results.error.none", // Tests, that ended successfully, but have sub-requests with errors
            "cp-dns.results.error.too-many-cname-traversal",
            "cp-dns.results.error.dnssec-answer-unsigned", // Returning any unsigned records
            "cp-dns.results.error.dnssec-resolution-failure", // Failure to validate this signature
            "cp-dns.results.error.dnssec-unknown",
        };

        /// <inheritdoc/>
        public bool IsEligibleForAddOnTests(ITestEnvelope testEnvelope, AvailableMonitorTypeFlags primaryMonitorType, string errorCode)
        {
            // DNS experience add-on requires: primary monitor = DNS Experience and DNS byte = 1 (Hawk 11 input).
            if (primaryMonitorType != AvailableMonitorTypeFlags.DnsExperience)
                return true;

            // Without the DNS experience test flag the error code does not restrict add-ons.
            if (!testEnvelope.Test.Test.TestBitFlags.HasTestFlag(AvailableTestFlag.DnsExperience))
                return true;

            // A blank code or one listed above allows add-ons, and any other DNS experience error
            // blocks them. The set uses the default string comparer, so matching is exact and
            // case-sensitive.
            return string.IsNullOrWhiteSpace(errorCode) || DnsExperienceAddOnAllowedErrors.Contains(errorCode);
        }
    }
}
