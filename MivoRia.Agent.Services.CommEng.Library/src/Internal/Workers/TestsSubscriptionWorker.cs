using System.Globalization;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Asks the schedule server for the tests of one monitor set (tests query endpoint,
    /// "a=gettests") on every polling interval and on demand, and hands each non-empty answer to
    /// the subscriber as an ITestsAvailableMessage.
    /// </summary>
    internal class TestsSubscriptionWorker : ITestsSubscriptionWorker2
    {
        protected ICancellationToken CancellationToken { get; }
        protected ITestsSubscriptionWorkerPolicy Policy { get; }
        protected ICoreServersPolicy CoreServersPolicy { get; }
        protected ITestsSubscriptionWorkerGateway WorkerGateway { get; }
        protected IDynamicResponseMessagingGateway ResponseMessagingGateway { get; }
        protected IMicroserviceDirectory MicroserviceDirectory { get; }
        protected IMessageDispatcher MessageDispatcher { get; }
        protected IRepeatingTask RepeatingTask { get; }
        protected Interfaces.Messages.ICoreServerRequestContentMessageFactory RequestContentMessageFactory { get; }
        protected ITestsAvailableMessageFactory TestsAvailableMessageFactory { get; }

        public TestsSubscriptionWorker(ICancellationToken cancellationToken, ITestsSubscriptionWorkerPolicy policy,
            ICoreServersPolicy coreServersPolicy, ITestsSubscriptionWorkerGateway workerGateway,
            IDynamicResponseMessagingGateway responseMessagingGateway, IMicroserviceDirectory microserviceDirectory,
            IMessageDispatcher messageDispatcher, IRepeatingTask repeatingTask,
            Interfaces.Messages.ICoreServerRequestContentMessageFactory requestContentMessageFactory,
            ITestsAvailableMessageFactory testsAvailableMessageFactory)
        {
            CancellationToken = cancellationToken;
            Policy = policy;
            CoreServersPolicy = coreServersPolicy;
            WorkerGateway = workerGateway;
            ResponseMessagingGateway = responseMessagingGateway;
            MicroserviceDirectory = microserviceDirectory;
            MessageDispatcher = messageDispatcher;
            RepeatingTask = repeatingTask;
            RequestContentMessageFactory = requestContentMessageFactory;
            TestsAvailableMessageFactory = testsAvailableMessageFactory;
        }

        public WorkerState State { get; protected set; }

        public MicroserviceAddress Subscriber { get; private set; }

        public MonitorSetId MonitorSet { get; private set; }

        /// <summary>
        /// Stays 0 until UpdateState is called, so early queries ask for n=0.
        /// </summary>
        public int CurrentMaxTestsQueryCount { get; private set; }

        public void Start(MicroserviceAddress subscriberAddress, MonitorSetId monitorSet)
        {
            // State is never reset here, so a worker subscribes once.
            if (State != WorkerState.NotRunning) throw new InvalidOperationException("The tests subscription worker has already started.");
            if (monitorSet == MonitorSetId.Invalid) throw new ArgumentOutOfRangeException(nameof(monitorSet));

            Subscriber = subscriberAddress;
            MonitorSet = monitorSet;
            // Set before polling starts, so the first CheckForTests passes its State check.
            State = WorkerState.Running;
            // The first query goes out at once; then one per polling interval until the service stops.
            _ = RepeatingTask.StartAsync(_ => { CheckForTests(); return Task.CompletedTask; }, Policy.PollingIntervalMsec, CancellationToken.Token);
        }

        /// <summary>
        /// Zero is allowed; the new count applies from the next query.
        /// </summary>
        public virtual void UpdateState(int currentMaxTestsQueryCount)
        {
            if (currentMaxTestsQueryCount < 0) throw new ArgumentOutOfRangeException(nameof(currentMaxTestsQueryCount));
            CurrentMaxTestsQueryCount = currentMaxTestsQueryCount;
        }

        public virtual void CheckForTests()
        {
            // Checked on every tick. A disabled gateway skips the query without stopping the loop,
            // and a call before Start does nothing.
            if (CancellationToken.Token.IsCancellationRequested || !WorkerGateway.Enabled || State != WorkerState.Running)
                return;

            DispatchHttpRequestMessage(MakeTestsQueryUrl());
        }

        /// <summary>
        /// e.g. http://sched/hawkscheduleserver/sn.ashx?a=gettests&amp;f=0&amp;v=1&amp;n=5&amp;ms=3-5
        /// </summary>
        protected virtual Uri MakeTestsQueryUrl()
        {
            // The monitor set goes out as its byte value followed by the count. For example, set 3
            // with count 5 gives ms=3-5 and n=5.
            var query = string.Join("&",
                $"{Policy.QueryParameterAction}={Policy.QueryParameterActionValueRequestTests}",
                $"{Policy.QueryParameterFormat}={(int)Policy.QueryParameterFormatValue}",
                $"{Policy.QueryParameterTestVersion}={Policy.QueryParameterTestVersionValue}",
                $"{Policy.QueryParameterMaxTests}={CurrentMaxTestsQueryCount}",
                $"{Policy.QueryParameterMonitorSetId}={(byte)MonitorSet}-{CurrentMaxTestsQueryCount.ToString(CultureInfo.InvariantCulture)}");
            // Setting Query replaces any query already in the base URL.
            return new UriBuilder(CoreServersPolicy.TestsQueryEndpointBaseUrl) { Query = query }.Uri;
        }

        protected virtual void DispatchHttpRequestMessage(Uri url)
        {
            // No headers and no post data, so the request carries only the URL.
            var request = RequestContentMessageFactory.Create([url], null, null);
            ResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(request, HandleTestsResponse);
        }

        /// <summary>
        /// A reply with a status message is a failed request; a reply of one byte or less is the
        /// Core's "no tests" answer. Neither reaches the subscriber.
        /// </summary>
        protected virtual void HandleTestsResponse(IContentAvailableMessage response)
        {
            // A null response is dropped as well.
            if (response == null || response.StatusMessage != null || response.Content == null || response.Content.Length <= 1)
                return;

            DispatchTestsAvailableMessage(Subscriber, MonitorSet, response.Content, TemporaryGetTimestamp());
        }

        protected void DispatchTestsAvailableMessage(MicroserviceAddress subscriber, MonitorSetId monitorSet, byte[] rawTestsData, Timestamp testsReceived)
        {
            // The context records the monitor set as its ToString text.
            var context = new Dictionary<string, string> { ["MonitorSet"] = monitorSet.ToString() };
            MessageDispatcher.DeliverMessage(TestsAvailableMessageFactory.CreateMessage(subscriber, context, monitorSet, rawTestsData, testsReceived));
        }

        /// <summary>
        /// The receive time as UTC ticks, until the Core response carries its own timestamp.
        /// </summary>
        protected Timestamp TemporaryGetTimestamp() => new Timestamp(DateTime.UtcNow.Ticks);
    }
}
