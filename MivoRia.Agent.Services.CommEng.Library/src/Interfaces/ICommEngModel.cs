using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// The CommEng model: what the CommEng message handlers hand their messages to. Everything that
/// goes to the Core servers leaves through it.
/// </summary>
internal interface ICommEngModel
{
    void DoAcknowledgeTestRun(MicroserviceAddress source, UniqueMessageId messageId, TestId testId, MonitorSetId monitorSet, DateTime utcReportTime, GlobalVariables globalVariables);

    void DoReportTestResults(MicroserviceAddress source, IReadOnlyDictionary<string, string> context, MonitorSetId monitorSet, TestId testId, IResults results, UniqueMessageId messageId);

    /// <summary>
    /// Headers and send data line up with providerEndpoints by index. The request-content worker
    /// accepts either one entry used for every endpoint or exactly one entry per endpoint.
    /// </summary>
    void DoRequestContent(MicroserviceAddress source, UniqueMessageId messageId, Uri[] providerEndpoints, KeyValuePair<string, string>[][] providerEndpointHeaders, IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData);

    /// <summary>
    /// The value is the most tests to ask for on that monitor set.
    /// </summary>
    void DoSubscribeToTests(MicroserviceAddress source, IReadOnlyDictionary<MonitorSetId, ushort> monitorSetsSubscription);

    void DoTestMonitorStats(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure);
}
