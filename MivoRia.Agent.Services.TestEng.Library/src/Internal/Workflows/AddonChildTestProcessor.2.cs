/*
 * Builds add-on child tests for a test envelope on top of the shared child-test machinery in
 * AbstractChildTestProcessor. GetAddonTests takes the highest-priority monitor type and reads its
 * error code. It asks the eligibility evaluator and only then requests child envelopes. The
 * GetChildTestTypeFlags override supplies every prioritized monitor type except the first, with no
 * error code and no debug-on-error marking.
 */
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    class AddonChildTestProcessor : AbstractChildTestProcessor, IAddOnTestProcessor
    {
        protected IAddOnTestEligibilityEvaluator AddOnTestEligibilityEvaluator { get; }

        public AddonChildTestProcessor(
            IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable,
            ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory,
            ITestMonitorTypePrioritizerBo monitorTypePrioritizer,
            IDisabledCtmsPolicy disabledCtmsPolicy,
            IAddOnTestEligibilityEvaluator addOnTestEligibilityEvaluator)
            : base(monitorTypeSchemeIdTable, testEnvelopeBuilderFactory, monitorTypePrioritizer, disabledCtmsPolicy)
        {
            this.AddOnTestEligibilityEvaluator = addOnTestEligibilityEvaluator;
        }

        protected override (IEnumerable<AvailableMonitorTypeFlags> PrioritizedMonitorTypes, string NextMonitorErrorCode, bool IsDebugOnError) GetChildTestTypeFlags(ITestEnvelope value)
        {
            var availableMonitors = GetPrioritizedMonitorTypes(value);
            // Skip(1) drops the primary monitor. For example, prioritized [A, B, C] yields B and
            // C.
            return (availableMonitors.Skip(1), string.Empty, false);
        }

        public IList<ITestEnvelope> GetAddonTests(ITestEnvelope testEnvelope)
        {
            // FirstOrDefault gives the enum's default value when no monitor types are prioritized,
            // where First would throw.
            var primaryMonitorType = GetPrioritizedMonitorTypes(testEnvelope).FirstOrDefault();

            // The boolean result is ignored; only the out error code feeds the eligibility check.
            TryGetErrorCode(testEnvelope, primaryMonitorType, out var errorCode);

            // An ineligible test yields an empty list rather than null, so callers can iterate
            // without a check.
            if (!this.AddOnTestEligibilityEvaluator.IsEligibleForAddOnTests(testEnvelope, primaryMonitorType, errorCode))
                return new List<ITestEnvelope>();

            return GetChildTestEnvelopes(testEnvelope);
        }
    }
}
