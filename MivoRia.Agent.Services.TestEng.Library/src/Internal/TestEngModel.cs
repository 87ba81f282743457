using System.Collections.Concurrent;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal;

/// <summary>
/// The central TestEng business object. Tests arrive from CommEng (a core-server test list) or as
/// single envelopes (child, re-entrant and tool tests); each one runs through the "SubmitTest"
/// workflow of its monitor set, which holds one unit of that set's capacity until the test's
/// results come back (or the commit timeout passes). Results run through "ReceiveTest" and, once
/// its terminal step marks them complete, through "ResultsPostProcessing". The model keeps its
/// CommEng test subscription alive with the free capacity of every monitor set.
/// </summary>
internal class TestEngModel : ITestEngModel, IDisposable
{
    /// <summary>
    /// Key under which the envelope carries its submit workflow id, so the results for that
    /// envelope can find and release the same workflow.
    /// </summary>
    private const string ContextKeySubmitWorkFlowId = "TestEng:SubmitWorkFlowId";

    protected ITestEngModelPolicy Policy { get; }
    protected IContextLoggableCapacityManager CapacityManager { get; }
    protected ISerializer Serializer { get; }
    protected ICoreDataMapper CoreDataMapper { get; }
    protected IDto Dto { get; }
    protected ITestEnvelopeFactory TestEnvelopeFactory { get; }
    protected IMessageDispatcher MessageDispatcher { get; }
    protected ISubscribeToTestsMessageFactory SubscribeToTestsMessageFactory { get; }
    protected ICancellationToken CancellationToken { get; }
    protected IAgentLogger Logger { get; }

    private readonly ITestWorkFlowChainCoordinator3 _submitCoordinator;
    private readonly ITestWorkFlowChainCoordinator3 _receiveCoordinator;
    private readonly ITestWorkFlowChainCoordinator3 _postProcessingCoordinator;

    /// <summary>Submit workflows waiting for their test's results, with their commit deadline.</summary>
    private readonly ConcurrentDictionary<string, (ITestEnvelope Envelope, DateTime Deadline)> _committed = new();

    private readonly Timer _subscriptionRefresher;

    public TestEngModel(ITestEngModelPolicy policy,
        ISetupLegacyComponents setupLegacyComponents,
        ITestWorkFlowChainCoordinatorFactory coordinatorFactory,
        IContextLoggableCapacityManager capacityManager,
        ISerializer serializer,
        ICoreDataMapper coreDataMapper,
        IDto dto,
        ITestEnvelopeFactory testEnvelopeFactory,
        IMessageDispatcher messageDispatcher,
        ISubscribeToTestsMessageFactory subscribeToTestsMessageFactory,
        ICancellationToken cancellationToken,
        IAgentLoggerFactory loggerFactory)
    {
        Policy = policy ?? throw new ArgumentNullException(nameof(policy));
        ArgumentNullException.ThrowIfNull(setupLegacyComponents);
        ArgumentNullException.ThrowIfNull(coordinatorFactory);
        CapacityManager = capacityManager ?? throw new ArgumentNullException(nameof(capacityManager));
        Serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        CoreDataMapper = coreDataMapper ?? throw new ArgumentNullException(nameof(coreDataMapper));
        Dto = dto ?? throw new ArgumentNullException(nameof(dto));
        TestEnvelopeFactory = testEnvelopeFactory ?? throw new ArgumentNullException(nameof(testEnvelopeFactory));
        MessageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
        SubscribeToTestsMessageFactory = subscribeToTestsMessageFactory ?? throw new ArgumentNullException(nameof(subscribeToTestsMessageFactory));
        CancellationToken = cancellationToken ?? throw new ArgumentNullException(nameof(cancellationToken));
        Logger = loggerFactory.CreateLogger<TestEngModel>();

        // The legacy components (configuration, job pools) must be up before any test runs.
        setupLegacyComponents.Initialize();

        // Only test execution is bounded by capacity; results processing always proceeds.
        _submitCoordinator = coordinatorFactory.Create(CapacityManager, Constants.SubmitTest, true);
        _receiveCoordinator = coordinatorFactory.Create(CapacityManager, Constants.ReceiveTest, false);
        _postProcessingCoordinator = coordinatorFactory.Create(CapacityManager, Constants.ResultsPostProcessing, false);

        // The first refresh comes one interval after start, then one every interval.
        var interval = TimeSpan.FromSeconds(Math.Max(1L, (long)Policy.TestsSubscriptionRefresherInterval));
        _subscriptionRefresher = new Timer(_ => RefreshSubscription(), null, interval, interval);
    }

    public void DoTestsAvailable(MicroserviceAddress source, byte[] testPayload, IReadOnlyDictionary<string, string> context, MonitorSetId monitorSetId)
    {
        // A null or empty payload is ignored without logging.
        if (testPayload == null || testPayload.Length == 0)
            return;

        IList<ITestEnvelope> envelopes;
        try
        {
            var entities = Serializer.Deserialize(testPayload);
            var hawkTests = entities.Select(CoreDataMapper.MapData<ISyntheticNodeTest>).ToList();
            var tests = Dto.MapEntity<Tuple<IList<ISyntheticNodeTest>, IList<IReadOnlyDictionary<int, object>>, byte[]>, IList<Tuple<IBaseTest, Exception>>>(
                Tuple.Create<IList<ISyntheticNodeTest>, IList<IReadOnlyDictionary<int, object>>, byte[]>(hawkTests, entities, testPayload));
            // Each test that failed to map is logged and skipped. Only entries that have a test
            // get an envelope.
            foreach (var (_, exception) in tests.Where(t => t.Item2 != null))
                Logger.Warning("A test of monitor set {MonitorSet} from {Source} could not be mapped: {Error}", monitorSetId, source, exception.Message);
            envelopes = TestEnvelopeFactory.Create(tests.Where(t => t.Item1 != null).ToList(), context ?? new Dictionary<string, string>());
        }
        catch (Exception ex)
        {
            // Any failure in deserializing, mapping or creating envelopes drops the whole payload,
            // so none of its tests are submitted.
            Logger.Error("The tests payload of monitor set {MonitorSet} from {Source} was dropped", ex, monitorSetId, source);
            return;
        }

        foreach (var envelope in envelopes)
            Submit(envelope, monitorSetId);
    }

    public void DoExecuteTest(MicroserviceAddress source, ITestEnvelope testEnvelope)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);
        // An envelope without a valid monitor set runs under the child test monitor set.
        Submit(testEnvelope, testEnvelope.GetMonitorSetIdOrInvalid() is var set && set != MonitorSetId.Invalid ? set : Constants.ChildTestMonitorSet);
    }

    public void DoTransactionResultsAvailable(string status, ITestEnvelope testEnvelope) =>
        DoTransactionResultsAvailable(status, testEnvelope, null);

    public void DoTransactionResultsAvailable(string status, ITestEnvelope testEnvelope, long? testExecutionCpuTicks)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);
        // Capacity goes back before the results are processed. The same envelope arriving twice
        // releases only once, because of TryRemove.
        ReleaseSubmitWorkflow(testEnvelope);
        // The caller is not blocked. Results processing runs on a worker thread.
        Task.Run(() => ProcessResults(testEnvelope));
    }

    /// <summary>
    /// Runs the submit workflow on a worker thread. A test the workflow refuses (filtered, no
    /// capacity, cancelled) ends there and gives its capacity back at once.
    /// </summary>
    protected virtual void Submit(ITestEnvelope envelope, MonitorSetId monitorSet)
    {
        Task.Run(() =>
        {
            string workflowId = null;
            try
            {
                var (id, workflow) = _submitCoordinator.ObtainWorkflowForMonitorSet(monitorSet, envelope);
                workflowId = id;
                ((ITestEnvelopeMutable)envelope).ContextSettings[ContextKeySubmitWorkFlowId] = workflowId;
                // The entry is added before Process runs, so results that arrive during Process
                // can still release it. With a timeout of 300, the refresher releases it on its
                // first tick after 300 s.
                _committed[workflowId] = (envelope, DateTime.UtcNow.AddSeconds((long)Policy.SubmitTestWorkflowCommitTimeout));
                workflow.Process(envelope);
            }
            catch (Exception ex)
            {
                Logger.Warning("Test {TestId} of monitor set {MonitorSet} was not submitted: {Reason}", envelope.GetTestIdOrInvalid(), monitorSet, ex.Message);
                // TryRemove makes sure a workflow that results or expiry already released is not
                // released twice.
                if (workflowId != null && _committed.TryRemove(workflowId, out _))
                    _submitCoordinator.ReleaseWorkflowForMonitorSet(workflowId, envelope);
            }
        });
    }

    /// <summary>"ReceiveTest", then "ResultsPostProcessing" for results the receive workflow completed.</summary>
    protected virtual void ProcessResults(ITestEnvelope envelope)
    {
        if (!RunWorkflow(_receiveCoordinator, envelope))
            return;
        // Post-processing runs only when the flag parses as true. A missing or unparsable value
        // skips it.
        if (envelope.ContextSettings.TryGetValue(Services.Workflow.Library.Workflows.TestWorkflowContextKeyConstants.ContextKeyTestResultsInternalProcessingCompleted, out var done)
            && bool.TryParse(done, out var isDone) && isDone)
            RunWorkflow(_postProcessingCoordinator, envelope);
    }

    private bool RunWorkflow(ITestWorkFlowChainCoordinator3 coordinator, ITestEnvelope envelope)
    {
        string workflowId = null;
        try
        {
            // Results always run under the results monitor set, on coordinators that are not
            // bounded by capacity.
            var (id, workflow) = coordinator.ObtainWorkflowForMonitorSet(Constants.TestResultsMonitorSet, envelope);
            workflowId = id;
            workflow.Process(envelope);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Info("Results of test {TestId} left the workflow: {Reason}", envelope.GetTestIdOrInvalid(), ex.Message);
            return false;
        }
        finally
        {
            // The workflow is released whether or not Process threw, but only when one was
            // obtained.
            if (workflowId != null)
                coordinator.ReleaseWorkflowForMonitorSet(workflowId, envelope);
        }
    }

    private void ReleaseSubmitWorkflow(ITestEnvelope envelope)
    {
        // The same TryRemove guards the failure path and the expiry path, so each submit workflow
        // is released at most once.
        if (envelope.ContextSettings.TryGetValue(ContextKeySubmitWorkFlowId, out var workflowId)
            && workflowId != null && _committed.TryRemove(workflowId, out var committed))
            _submitCoordinator.ReleaseWorkflowForMonitorSet(workflowId, committed.Envelope);
    }

    /// <summary>
    /// Releases submit workflows whose results never came, then subscribes to tests for every
    /// monitor set with the capacity it has free.
    /// </summary>
    protected virtual void RefreshSubscription()
    {
        try
        {
            // After cancellation, expired workflows are no longer released and no subscription is
            // sent.
            if (CancellationToken.Token.IsCancellationRequested)
                return;

            // ToList takes a snapshot first, so entries can be removed while the collection is
            // being walked.
            foreach (var expired in _committed.Where(c => c.Value.Deadline < DateTime.UtcNow).ToList())
                if (_committed.TryRemove(expired.Key, out var committed))
                    _submitCoordinator.ReleaseWorkflowForMonitorSet(expired.Key, committed.Envelope);

            // The results and child sets are left out of the subscription. Their tests do not
            // arrive as CommEng test lists.
            var subscription = CapacityManager.MaxCapacityTable.Keys
                .Where(set => set != Constants.TestResultsMonitorSet && set != Constants.ChildTestMonitorSet)
                .ToDictionary(set => set, set => (ushort)Math.Clamp(CapacityManager.GetAvailableCapacity(set), 0, ushort.MaxValue));
            MessageDispatcher.DeliverMessage(SubscribeToTestsMessageFactory.Create(subscription));
        }
        catch (Exception ex)
        {
            // An exception escaping a timer callback would bring down the process, so every
            // failure is logged here instead.
            Logger.Error("The tests subscription could not be refreshed", ex);
        }
    }

    public void Dispose()
    {
        // The timer is disposed first so no new refresh starts against shut-down coordinators. A
        // refresh that is already running may still finish.
        _subscriptionRefresher.Dispose();
        _submitCoordinator.Shutdown();
        _receiveCoordinator.Shutdown();
        _postProcessingCoordinator.Shutdown();
    }
}
