/*
 * Builds add-on child tests for a test envelope. GetAddonTests takes the highest-priority monitor
 * type as the primary, reads its error code and asks the eligibility evaluator whether add-ons may
 * run. If they may, the base class builds the child envelopes, using the remaining monitor types
 * from GetChildTestTypeFlags.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

/// <summary>
/// AddON child processor, this is used when the orchestrator finds that a specific add-on module 
/// is applicable over a test.
/// </summary>
internal class AddonChildTestProcessor(
    IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable,
    ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory,
    ITestMonitorTypePrioritizerBo monitorTypePrioritizer,
    IDisabledCtmsPolicy disabledCtmsPolicy,
    IAddOnTestEligibilityEvaluator addOnTestEligibilityEvaluator
    ) : AbstractChildTestProcessor(monitorTypeSchemeIdTable, testEnvelopeBuilderFactory, monitorTypePrioritizer, disabledCtmsPolicy), IAddOnTestProcessor
{
    /// <inheritdoc/>
    protected IAddOnTestEligibilityEvaluator AddOnTestEligibilityEvaluator { get; } = addOnTestEligibilityEvaluator;

    /// <inheritdoc/>
    protected override (IEnumerable<AvailableMonitorTypeFlags> monitorTypeFlags, string resolvedHostOrIpAddress, bool isSubRequestError) GetChildTestTypeFlags(ITestEnvelope value, string hostnameOrIpaddress)
    {
        // Skip(1) drops the primary type, so prioritized [A, B, C] yields child types [B, C]. The
        // empty host and false flag mean add-on children keep the primary target.
        return (GetPrioritizedMonitorTypes(value).Skip(1), string.Empty, false);
    }

    /// <inheritdoc/>
    public IList<ITestEnvelope> GetAddonTests(ITestEnvelope testEnvelope)
    {
        // FirstOrDefault yields the enum's default value when no monitor types are prioritized.
        var primaryMonitorType = GetPrioritizedMonitorTypes(testEnvelope).FirstOrDefault();

        // The result is ignored on purpose: a null or blank errorCode counts as eligible in the
        // evaluator.
        this.TryGetErrorCode(testEnvelope, primaryMonitorType, out var errorCode);

        // An ineligible test returns an empty list, never null, so callers can enumerate it
        // directly.
        if (!this.AddOnTestEligibilityEvaluator.IsEligibleForAddOnTests(testEnvelope, primaryMonitorType, errorCode))
            return new List<ITestEnvelope>();

        return this.GetChildTestEnvelopes(testEnvelope);
    }
}
