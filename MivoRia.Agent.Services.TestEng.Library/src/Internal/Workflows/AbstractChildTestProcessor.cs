using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

/// <summary>
/// Base of the add-on and debug-on-error processors: the derived class picks the child monitor
/// types and target of a finished test, this class builds one child envelope per type, aimed at
/// scheme://target with the scheme of that monitor type. Types without a scheme, or whose scheme
/// the DisabledCtms policy lists, get no child. Context settings are left to the caller.
/// </summary>
internal abstract class AbstractChildTestProcessor(
    IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable,
    ITestEnvelopeBuilderFactory testEnvelopeBuilderFactory,
    ITestMonitorTypePrioritizerBo monitorTypePrioritizer,
    IDisabledCtmsPolicy disabledCtmsPolicy)
{
    protected IMonitorTypeSchemeIdTable MonitorTypeSchemeIdTable { get; } = monitorTypeSchemeIdTable ?? throw new ArgumentNullException(nameof(monitorTypeSchemeIdTable));
    protected ITestEnvelopeBuilderFactory TestEnvelopeBuilderFactory { get; } = testEnvelopeBuilderFactory ?? throw new ArgumentNullException(nameof(testEnvelopeBuilderFactory));
    protected ITestMonitorTypePrioritizerBo MonitorTypePrioritizer { get; } = monitorTypePrioritizer ?? throw new ArgumentNullException(nameof(monitorTypePrioritizer));
    protected IDisabledCtmsPolicy DisabledCtmsPolicy { get; } = disabledCtmsPolicy ?? throw new ArgumentNullException(nameof(disabledCtmsPolicy));

    /// <summary>
    /// The child monitor types for the test, the host or IP address found by the derived class
    /// (empty for none) and whether that address came from a failing sub-request.
    /// </summary>
    protected abstract (IEnumerable<AvailableMonitorTypeFlags> monitorTypeFlags, string resolvedHostOrIpAddress, bool isSubRequestError) GetChildTestTypeFlags(ITestEnvelope value, string hostnameOrIpaddress);

    /// <summary>The test's monitor types, primary first, then its add-ons.</summary>
    protected IEnumerable<AvailableMonitorTypeFlags> GetPrioritizedMonitorTypes(ITestEnvelope value) =>
        MonitorTypePrioritizer.GetPrioritizedMonitorTypes(value.GetMonitorTypeBitFlags());

    /// <summary>
    /// The error code ("common.results.error-code") of the test's last monitor result, else of the
    /// last of its steps that has one. False when the test has no results or no error code.
    /// </summary>
    protected bool TryGetErrorCode(ITestEnvelope value, AvailableMonitorTypeFlags monitorType, out string errorCode)
    {
        errorCode = null;
        var monitorResults = value.GetTestResultsOrDefault()?.MonitorResults?.LastOrDefault();
        if (monitorResults == null) return false;

        if (monitorResults.OtherData?.TryGetValue(ErrorCodeKey, out var code) == true && !string.IsNullOrWhiteSpace(code as string))
            errorCode = (string)code;
        else
            errorCode = monitorResults.StepResults?
                .Select(step => step.OtherData != null && step.OtherData.TryGetValue(ErrorCodeKey, out var stepCode) ? stepCode as string : null)
                .LastOrDefault(stepCode => !string.IsNullOrWhiteSpace(stepCode));

        return !string.IsNullOrWhiteSpace(errorCode);
    }

    /// <summary>Builds the child envelopes for the test; an empty list when there are none.</summary>
    protected IList<ITestEnvelope> GetChildTestEnvelopes(ITestEnvelope testEnvelope)
    {
        var children = new List<ITestEnvelope>();
        var primaryHost = testEnvelope.Test.Test.Urls?.FirstOrDefault()?.Host ?? string.Empty;
        var (monitorTypeFlags, resolvedHostOrIpAddress, isSubRequestError) = GetChildTestTypeFlags(testEnvelope, primaryHost);
        var target = isSubRequestError && !string.IsNullOrWhiteSpace(resolvedHostOrIpAddress) ? resolvedHostOrIpAddress : primaryHost;
        if (string.IsNullOrWhiteSpace(target)) return children;

        foreach (var monitorType in monitorTypeFlags.Distinct())
        {
            var scheme = MonitorTypeSchemeIdTable.GetTestMonitorSchema(monitorType);
            if (string.IsNullOrEmpty(scheme) || DisabledCtmsPolicy.DisabledCtmSchemes?.Contains(scheme) == true) continue;

            var builder = TestEnvelopeBuilderFactory.Create();
            builder.Reset();
            children.Add(builder.WithTestEnvelope(testEnvelope)
                                .WithTestManagement(monitorType, testEnvelope.GetMonitorSetId(), testEnvelope.GetTestTypeId())
                                .WithTestSettings(new List<Uri> { new UriBuilder { Scheme = scheme, Host = target }.Uri }, testEnvelope.GetTestId())
                                .WithWebHookSettings()
                                .WithBaseTest(MonitorTypeSchemeIdTable.GetPrimaryTestType(monitorType))
                                .WithContext()
                                .Build());
        }

        return children;
    }

    private const string ErrorCodeKey = "common.results.error-code";
}
