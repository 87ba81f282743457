using System.IO.Abstractions;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using MivoRia.Agent.Services.CommEng.Library.Internal.BusinessObjects;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers
{
    /// <summary>
    /// Polls the schedule server's dynamic config endpoint (sncfg.ashx), posting the agent's
    /// statistics with its activation token, and keeps the last answer: in IDynamicConfigState and
    /// in the cache file of the service data directory, which is read back at start so a restart
    /// has a configuration before the servers answer. Answers go to the Processor (set by the
    /// container), which turns them into policy settings.
    /// </summary>
    internal class CachingDynamicConfigWorker : IDynamicConfigWorker
    {
        /// <summary>
        /// 1 while a request is out and 0 otherwise. It is written with Interlocked and read with
        /// Volatile because the answer callback clears it, not the polling loop.
        /// </summary>
        private int _requestOutstanding;

        protected ICancellationToken CancellationToken { get; }
        protected IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; }
        protected IRepeatingTask RepeatingTask { get; }
        protected Interfaces.Messages.ICoreServerRequestContentMessageFactory RequestContentMessageFactory { get; }
        protected IDynamicConfigWorkerPolicy2 WorkerPolicy { get; }
        protected ICoreServersPolicy CoreServersPolicy { get; }
        protected IDynamicConfigState DynamicConfigState { get; }
        protected IActivationTokenHolder2 ActivationTokenHolder { get; }
        protected IActivationTokenHolderPolicy ActivationTokenHolderPolicy { get; }
        protected IApplicationDirectoriesPolicy ApplicationDirectoriesPolicy { get; }
        protected IFileSystem FileSystem { get; }
        protected IDynamicConfigPostDataBuilder DynamicConfigPostDataBuilder { get; }
        protected ICommEngPolicy CommEngPolicy { get; }

        /// <summary>
        /// Turns each answer into policy settings; without one, answers are only kept.
        /// </summary>
        public IDynamicConfigProcessor Processor { get; set; }

        /// <summary>
        /// Logs the answers that could not be processed; set by the container like the Processor.
        /// </summary>
        public IAgentLoggerFactory LoggerFactory { get; set; }

        public WorkerState State { get; protected set; }

        /// <summary>
        /// One request at a time: a new one waits until the previous one is answered.
        /// </summary>
        protected virtual bool CanMakeRequest => Volatile.Read(ref _requestOutstanding) == 0;

        protected string CacheFilePath => FileSystem.Path.Combine(ApplicationDirectoriesPolicy.ServiceDataDirectory, WorkerPolicy.CacheFileName);

        public CachingDynamicConfigWorker(ICancellationToken cancellationToken, IDynamicResponseMessagingGateway dynamicResponseMessagingGateway, IRepeatingTask repeatingTask, Interfaces.Messages.ICoreServerRequestContentMessageFactory requestContentMessageFactory, IDynamicConfigWorkerPolicy2 workerPolicy, ICoreServersPolicy coreServersPolicy, IDynamicConfigState dynamicConfigState, IActivationTokenHolder2 activationTokenHolder, IActivationTokenHolderPolicy activationTokenHolderPolicy, IApplicationDirectoriesPolicy applicationDirectoriesPolicy, IFileSystem fileSystem, IDynamicConfigPostDataBuilder dynamicConfigPostDataBuilder, ICommEngPolicy commEngPolicy)
        {
            CancellationToken = cancellationToken;
            DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
            RepeatingTask = repeatingTask;
            RequestContentMessageFactory = requestContentMessageFactory;
            WorkerPolicy = workerPolicy;
            CoreServersPolicy = coreServersPolicy;
            DynamicConfigState = dynamicConfigState;
            ActivationTokenHolder = activationTokenHolder;
            ActivationTokenHolderPolicy = activationTokenHolderPolicy;
            ApplicationDirectoriesPolicy = applicationDirectoriesPolicy;
            FileSystem = fileSystem;
            DynamicConfigPostDataBuilder = dynamicConfigPostDataBuilder;
            CommEngPolicy = commEngPolicy;
        }

        public void Start()
        {
            // State never returns to NotRunning in this class, so a worker starts only once.
            if (State != WorkerState.NotRunning) throw new InvalidOperationException("The dynamic config worker has already started.");
            State = WorkerState.Starting;

            // The cached answer is processed before polling begins, so settings exist before the
            // first server reply; a later full reply overwrites it.
            if (FileSystem.File.Exists(CacheFilePath))
                ProcessResponse(FileSystem.File.ReadAllBytes(CacheFilePath), null);

            State = WorkerState.Running;
            // The returned task is discarded, so Start returns while polling goes on.
            _ = RepeatingTask.StartAsync(_ => { RequestDynamicConfig(); return Task.CompletedTask; }, (int)WorkerPolicy.PollingInterval, CancellationToken.Token);
        }

        protected virtual void RequestDynamicConfig()
        {
            // A tick that finds a request still out is dropped, not queued.
            if (CancellationToken.Token.IsCancellationRequested || !CanMakeRequest) return;

            // The enum settings are cast to int, so their numbers go out, not their names.
            var query = $"{WorkerPolicy.QueryParameterFormat}={(int)WorkerPolicy.QueryParameterFormatValue}&e={(int)WorkerPolicy.QueryParameterSyntheticEdition}";
            var url = new UriBuilder(CoreServersPolicy.DynamicConfigEndpointBaseUrl) { Query = query }.Uri;

            var headers = new List<KeyValuePair<string, string>> { new("Content-Type", WorkerPolicy.VersionInfoContentType) };
            // With an Invalid token the request goes without the token header.
            if (ActivationTokenHolder.ActivationToken != Interfaces.ValueTypes.ActivationToken.Invalid)
                headers.Add(new(ActivationTokenHolderPolicy.HttpHeaderKeyName, (string)ActivationTokenHolder.ActivationToken));

            // The factory takes parallel arrays; each holds one entry here: one URL with its
            // headers and its post data.
            var request = RequestContentMessageFactory.Create([url], [headers.ToArray()], [DynamicConfigPostDataBuilder.EncodedPostData]);
            // Set before delivery, so the callback that clears it cannot run before it is set.
            Interlocked.Exchange(ref _requestOutstanding, 1);
            DynamicResponseMessagingGateway.DeliverMessage<IContentAvailableMessage>(request, HandleResponse);
        }

        protected virtual void HandleResponse(IContentAvailableMessage response)
        {
            // Cleared first, whatever the answer, so a failed or empty reply does not block later
            // polls.
            Interlocked.Exchange(ref _requestOutstanding, 0);
            // Failed or empty replies leave the state and the cache as they were.
            if (response.StatusMessage != null || response.Content == null || response.Content.Length == 0) return;

            try
            {
                // Processed before writing, so a reply the Processor throws on is never cached.
                ProcessResponse(response.Content, response.Metadata);

                // One byte is a status code ("no changes"); only a full configuration that was read replaces the cache.
                if (response.Content.Length > 1)
                {
                    // On the first run the directory may not exist yet; CreateDirectory does
                    // nothing if it does.
                    FileSystem.Directory.CreateDirectory(ApplicationDirectoriesPolicy.ServiceDataDirectory);
                    FileSystem.File.WriteAllBytes(CacheFilePath, response.Content);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // OperationCanceledException is not caught and leaves through the gateway's
                // callback.
                HandleProcessingFailed(exception);
            }
        }

        protected virtual void HandleProcessingFailed(Exception exception)
        {
            // Without a LoggerFactory the failure is not logged.
            LoggerFactory?.CreateLogger<CachingDynamicConfigWorker>().Error("Dynamic configuration not processed; it is not cached.", exception);
        }

        protected virtual void ProcessResponse(byte[] content, IReadOnlyList<KeyValuePair<string, string>> headers)
        {
            // The state object must also implement IDynamicConfigStateMutable, or this cast throws
            // InvalidCastException.
            var mutableState = (IDynamicConfigStateMutable)DynamicConfigState;
            // Stored before processing, so content the Processor rejects, or a one-byte status,
            // still replaces the kept answer.
            mutableState.BinaryResponseData = content;

            if (Processor == null) return;
            Processor.ProcessHeaders(headers);
            Processor.ProcessRawData(content);
        }
    }
}
