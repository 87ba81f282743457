using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;
using MivoRia.Agent.Services.CommEng.Library.Internal.Policies;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

/// <summary>
/// The CommEng model. Content requests of the other services run on request-content workers;
/// test subscriptions get one subscription worker per monitor set; acknowledgements go to the
/// schedule server as request-content messages to CommEng itself, so every Core request takes the
/// same path (identity headers, servers tracker, reply).
/// </summary>
internal class CommEngModel : ICommEngModel
{
    /// <summary>
    /// One subscription worker per monitor set, kept for the model's lifetime. The dictionary is
    /// concurrent because message handlers may call in on several threads.
    /// </summary>
    private readonly ConcurrentDictionary<MonitorSetId, ITestsSubscriptionWorker2> _subscriptionWorkers = new();

    protected IRequestContentWorkerFactory RequestContentWorkerFactory { get; }
    protected ITestsSubscriptionWorkerFactory TestsSubscriptionWorkerFactory { get; }
    protected ICoreServerRequestIdentifier RequestIdentifier { get; }
    protected IDynamicResponseMessagingGateway ResponseMessagingGateway { get; }
    protected Interfaces.Messages.ICoreServerRequestContentMessageFactory RequestContentMessageFactory { get; }
    protected ICoreServersPolicy CoreServersPolicy { get; }
    protected IAcknowledgeTestRunWorkerPolicy AcknowledgePolicy { get; }
    protected ITestMonitorStatsHarvester StatsHarvester { get; }
    protected IAgentLogger Logger { get; }

    public CommEngModel(IRequestContentWorkerFactory requestContentWorkerFactory, ITestsSubscriptionWorkerFactory testsSubscriptionWorkerFactory,
        ICoreServerRequestIdentifier requestIdentifier, IDynamicResponseMessagingGateway responseMessagingGateway,
        Interfaces.Messages.ICoreServerRequestContentMessageFactory requestContentMessageFactory, ICoreServersPolicy coreServersPolicy,
        IAcknowledgeTestRunWorkerPolicy acknowledgePolicy, ITestMonitorStatsHarvester statsHarvester, IAgentLoggerFactory loggerFactory)
    {
        RequestContentWorkerFactory = requestContentWorkerFactory;
        TestsSubscriptionWorkerFactory = testsSubscriptionWorkerFactory;
        RequestIdentifier = requestIdentifier;
        ResponseMessagingGateway = responseMessagingGateway;
        RequestContentMessageFactory = requestContentMessageFactory;
        CoreServersPolicy = coreServersPolicy;
        AcknowledgePolicy = acknowledgePolicy;
        StatsHarvester = statsHarvester;
        Logger = loggerFactory.CreateLogger<CommEngModel>();
    }

    public void DoRequestContent(MicroserviceAddress source, UniqueMessageId messageId, Uri[] providerEndpoints, KeyValuePair<string, string>[][] providerEndpointHeaders, IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData)
    {
        // The handler returns at once; the request and its reply run on the thread pool.
        _ = Task.Run(() =>
        {
            // Without this catch, an exception would fault a task nobody observes. Cancellation is
            // not logged and simply ends the task.
            try
            {
                // The context built here supplies the operation name the worker uses when it logs
                // and tracks the request.
                var context = RequestIdentifier.Identify(providerEndpoints, messageId, source);
                var worker = RequestContentWorkerFactory.CreateWorker();
                worker.Start(source, messageId, providerEndpoints, providerEndpointHeaders, providerEndpointSendData, context);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Logger.Error("Content request {MessageId} from {Source} failed.", exception, messageId, source);
            }
        });
    }

    public void DoSubscribeToTests(MicroserviceAddress source, IReadOnlyDictionary<MonitorSetId, ushort> monitorSetsSubscription)
    {
        // Checked before the loop, so a null map changes no worker.
        if (monitorSetsSubscription == null) throw new ArgumentNullException(nameof(monitorSetsSubscription));

        foreach (var (monitorSet, maxTests) in monitorSetsSubscription)
        {
            var isNew = false;
            // isNew is set only when the factory runs for this key. A new worker is started; an
            // existing one is only asked to check for tests.
            var worker = _subscriptionWorkers.GetOrAdd(monitorSet, _ => { isNew = true; return TestsSubscriptionWorkerFactory.CreateWorker(); });
            // The new limit is set before Start or CheckForTests, so the next query already uses
            // it.
            worker.UpdateState(maxTests);
            if (isNew)
                worker.Start(source, monitorSet);
            else
                worker.CheckForTests();
        }
    }

    public void DoAcknowledgeTestRun(MicroserviceAddress source, UniqueMessageId messageId, TestId testId, MonitorSetId monitorSet, DateTime utcReportTime, GlobalVariables globalVariables)
    {
        // Scheduled and instant tests send their id under different parameter names.
        var testIdParameter = testId.IdType == TestIdType.Scheduled ? AcknowledgePolicy.QueryParameterScheduledTestId : AcknowledgePolicy.QueryParameterInstantTestId;
        var query = new List<string>
        {
            $"{AcknowledgePolicy.QueryParameterAction}={AcknowledgePolicy.QueryParameterActionValueAckTestRunResponse}",
            $"{AcknowledgePolicy.QueryParameterMonitorSetId}={(byte)monitorSet}",
            $"{testIdParameter}={(long)testId}",
            $"{AcknowledgePolicy.QueryParameterUtcReportWindowTime}={utcReportTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)}",
        };
        // The parameter is sent only when there are variables: serialized to JSON, then
        // URL-encoded.
        if (globalVariables != null && globalVariables.Count > 0)
            query.Add($"{AcknowledgePolicy.QueryParameterGlobalVariables}={WebUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(globalVariables))}");

        // Setting Query replaces any query already in the base URL.
        var url = new UriBuilder(CoreServersPolicy.TestsAckEndpointBaseUrl) { Query = string.Join("&", query) }.Uri;
        // With no data the request carries no body, so the request-content worker sends it as a
        // GET.
        SendToCore(url, null, "acknowledgement of test " + testId);
    }

    public void DoReportTestResults(MicroserviceAddress source, IReadOnlyDictionary<string, string> context, MonitorSetId monitorSet, TestId testId, IResults results, UniqueMessageId messageId)
    {
        // The results themselves reach the log server as request-content uploads (TestEng's
        // results uploader); Results is not filled in yet (see IReportTestResultsMessage). A report
        // makes room for the next tests of its monitor set.
        if (results != null)
            Logger.Warning("Test results object of {TestId} not uploaded: results arrive as content uploads.", testId);

        // A report for a monitor set that was never subscribed has no worker and is ignored.
        if (_subscriptionWorkers.TryGetValue(monitorSet, out var worker))
            worker.CheckForTests();
    }

    public void DoTestMonitorStats(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure)
        => StatsHarvester.Add(monitorType, testId, testTime, hasFailure, hasPageFailure);

    private void SendToCore(Uri url, byte[] data, string what)
    {
        // A single endpoint with no headers; data, when given, becomes that endpoint's only
        // buffer.
        var request = RequestContentMessageFactory.Create([url], null, data == null ? null : [data]);
        // The reply body is not used; only a failure status is logged.
        ResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(request, response =>
        {
            if (response.StatusMessage != null)
                Logger.Warning("Core request failed ({What}): {Status}", what, response.StatusMessage);
        });
    }
}
