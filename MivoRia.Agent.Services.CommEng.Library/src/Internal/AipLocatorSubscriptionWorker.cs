using System.Globalization;
using System.Net.Http;
using Autofac;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    /// <summary>
    /// Polls the AutoInstallPublisher (the locator scripts endpoint) for a locator script newer than
    /// the subscriber's, every PollingIntervalMsec, and sends each new one to the subscriber.
    /// A reply is a new script when it succeeds, has more than the one-byte "no data" body and
    /// names in its version header a version other than the current one.
    /// </summary>
    internal class AipLocatorSubscriptionWorker : IAipLocatorSubscriptionWorker
    {
        /// <summary>
        /// A single static client is shared by every worker. Its 60 s timeout surfaces as
        /// TaskCanceledException, which PollAsync treats as a failed query.
        /// </summary>
        private static readonly HttpClient SharedClient = new() { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Guards the three Current* properties. A query then reads a subscriber, version and
        /// timestamp that were set together, even while UpdateState runs from a message handler.
        /// </summary>
        private readonly object _stateLock = new();
        private int _started;

        protected IAipLocatorSubscriptionWorkerPolicy Policy { get; }
        protected ICoreServersPolicy CoreServersPolicy { get; }
        protected ILocatorScriptAvailableMessageFactory MessageFactory { get; }
        protected IMessageDispatcher MessageDispatcher { get; }
        protected ICancellationToken CancellationToken { get; }
        protected IAgentLogger Logger { get; }

        public DateTime CurrentFileTimestamp { get; private set; }
        public string CurrentVersionString { get; private set; }
        public MicroserviceAddress CurrentSubscriber { get; private set; }

        public AipLocatorSubscriptionWorker(IAipLocatorSubscriptionWorkerPolicy policy, ICoreServersPolicy coreServersPolicy,
            ILocatorScriptAvailableMessageFactory messageFactory, IMessageDispatcher messageDispatcher,
            ICancellationToken cancellationToken, IAgentLoggerFactory loggerFactory)
        {
            Policy = policy;
            CoreServersPolicy = coreServersPolicy;
            MessageFactory = messageFactory;
            MessageDispatcher = messageDispatcher;
            CancellationToken = cancellationToken;
            Logger = loggerFactory.CreateLogger<AipLocatorSubscriptionWorker>();
        }

        public void UpdateState(MicroserviceAddress subscriberAddress, string currentVersionString, DateTime currentFileTimestamp)
        {
            lock (_stateLock)
            {
                CurrentSubscriber = subscriberAddress;
                CurrentVersionString = currentVersionString;
                CurrentFileTimestamp = currentFileTimestamp;
            }
        }

        /// <summary>Starts polling once; later calls leave the running poll as it is.</summary>
        public void Start()
        {
            // Exchange returns the old value, so only the first caller sees 0 and starts the loop.
            // The task is not awaited.
            if (Interlocked.Exchange(ref _started, 1) == 0)
                Task.Run(PollAsync);
        }

        private async Task PollAsync()
        {
            var token = CancellationToken.Token;
            while (!token.IsCancellationRequested)
            {
                // Only transport failures and timeouts are logged and retried on the next poll;
                // any other exception ends polling.
                try
                {
                    await QueryAsync(token);
                }
                catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or IOException)
                {
                    // A cancelled query also throws TaskCanceledException; on shutdown the loop
                    // ends without logging it.
                    if (token.IsCancellationRequested) return;
                    Logger.Warning("Locator script query to {Endpoint} failed: {Error}", CoreServersPolicy.LocatorScriptsEndpointBaseUrl, exception.Message);
                }
                try
                {
                    // The delay follows every query, failed or not, so the server is asked at most
                    // once per interval. Cancelling the token ends the wait and the loop.
                    await Task.Delay(Policy.PollingIntervalMsec, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }

        protected virtual async Task QueryAsync(CancellationToken token)
        {
            MicroserviceAddress subscriber;
            string version;
            DateTime timestamp;
            // Copies the state under the lock, because UpdateState may change it while the query
            // is running.
            lock (_stateLock)
                (subscriber, version, timestamp) = (CurrentSubscriber, CurrentVersionString, CurrentFileTimestamp);

            // Each pair is name=escaped value, and a null value gives an empty one. For names a
            // and v with values "Agent" and "1 2", the pairs read "a=Agent&v=1%202".
            var query = string.Join("&",
                Parameter(Policy.QueryParameterApplication, Policy.ApplicationName),
                Parameter(Policy.QueryParameterVersion, version),
                Parameter(Policy.QueryParameterTimestamp, timestamp.ToString("o", CultureInfo.InvariantCulture)),
                Parameter(Policy.QueryParameterConfigType, Policy.ApplicationConfigType),
                Parameter(Policy.QueryParameterBuildType, Policy.ApplicationBuildType),
                Parameter(Policy.QueryParameterExtension, Policy.ApplicationExtension));
            // Setting Query replaces any query already in the base URL.
            var endpoint = new UriBuilder(CoreServersPolicy.LocatorScriptsEndpointBaseUrl) { Query = query }.Uri;

            using var response = await SharedClient.GetAsync(endpoint, token);
            var content = await response.Content.ReadAsByteArrayAsync(token);
            var newVersion = Header(response, Policy.ResponseHeaderNameVersion);
            // A body of one byte or less is the "no data" reply. A missing version, or the version
            // already held, means there is nothing new to deliver.
            if (!response.IsSuccessStatusCode || content.Length <= 1 || string.IsNullOrEmpty(newVersion) || newVersion == version)
                return;

            // The timestamp header is read as UTC. If it is missing or unreadable, Last-Modified
            // is used, then the current time.
            var newTimestamp = DateTime.TryParse(Header(response, Policy.ResponseHeaderNameTimestamp), CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var stamp)
                ? stamp
                : response.Content.Headers.LastModified?.UtcDateTime ?? DateTime.UtcNow;
            // The format receives {0} application, {1} new version, {2} config type, {3} build
            // type and {4} extension. Config and build type fall back to the policy values when
            // the headers are absent.
            var fileName = string.Format(Policy.BaseFilenameFormat, Policy.ApplicationName, newVersion,
                Header(response, Policy.ResponseHeaderNameConfigType) ?? Policy.ApplicationConfigType,
                Header(response, Policy.ResponseHeaderNameBuildType) ?? Policy.ApplicationBuildType,
                Policy.ApplicationExtension);

            MessageDispatcher.DeliverMessage(MessageFactory.Create(subscriber, content, fileName, newTimestamp));
            // State moves on only after the message is handed over, so the next query reports the
            // new version and the same script is not delivered again.
            UpdateState(subscriber, newVersion, newTimestamp);
        }

        private static string Parameter(string name, string value) => $"{name}={Uri.EscapeDataString(value ?? string.Empty)}";

        /// <summary>
        /// Looks in the response headers first, then in the content headers, where headers such as
        /// Last-Modified live. Returns only the first value, or null when the header is absent.
        /// </summary>
        private static string Header(HttpResponseMessage response, string name) =>
            response.Headers.TryGetValues(name, out var values) || response.Content.Headers.TryGetValues(name, out values)
                ? values.FirstOrDefault()
                : null;
    }

    /// <summary>
    /// One locator subscription worker per CommEng run, shared by every subscription message.
    /// </summary>
    internal class AipLocatorSubscriptionAutoModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One instance per lifetime scope. Repeated subscription messages in that scope reach
            // the same worker, and its Start runs the loop only once.
            builder.RegisterType<AipLocatorSubscriptionWorker>().As<IAipLocatorSubscriptionWorker>().InstancePerLifetimeScope();
        }
    }
}
