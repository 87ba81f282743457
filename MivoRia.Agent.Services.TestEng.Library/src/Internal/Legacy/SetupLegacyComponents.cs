/*
 * Prepares the legacy test engine components from the agent's policies. Initialize runs a fixed
 * sequence: it builds a configuration container, feeds it every policy whose key starts with the
 * legacy prefix (with the prefix removed), registers each legacy component's parameters and reads
 * all values. It then sets up the shared container singleton, the gateway overrides, the network
 * outage notifier and a job pool. Each singleton-backed job or queue pool is created only while
 * its static Instance is still null, so a repeat call leaves existing ones in place. All steps are
 * virtual, so a subclass can replace any of them.
 */
using System;
using System.Collections.Specialized;
using System.IO.Abstractions;
using System.Linq;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Agent.Services.TestEng.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using MivoRia.Agent.Business.GlobalPolicies.Interfaces;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using ILogger = MivoRia.Common.Interfaces.Core.ILogger;


namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy
{
    internal class SetupLegacyComponents : 
        ISetupLegacyComponents
    {
        /// <summary>
        /// Only policies whose keys begin with this text reach the legacy configuration, and the
        /// text is stripped from the key first.
        /// </summary>
        private const string LegacyPrefix = "Legacy_";

        /// <summary>
        /// Relative path joined under FileUtility.RootDrive to form the default root directory that
        /// SetConfigParameters registers for FileUtility.
        /// </summary>
        private const string DefaultRootDirectoryRelativePath = "MivoRia/Agent/Services/TestEng/Legacy";
        
        /// <summary>
        /// The dependencies are protected and virtual so a subclass can supply its own; the
        /// constructor sets each one after its null check.
        /// </summary>
        protected virtual IDynamicResponseMessagingGateway DynamicResponseMessagingGateway { get; set; }
        protected virtual ILogger Logger { get; set; }
        protected virtual IAgentLoggerFactory AgentLoggerFactory { get; set; }
        protected virtual INetworkOutageDetectorFilterFactory NetworkOutageDetectorFilterFactory { get; set; }
        protected virtual INodePolicy NodePolicy { get; }
        protected virtual INotifyNetworkOutageFactory NotifyNetworkOutageFactory { get; set; }
        protected virtual IPolicyDictionary PolicyDictionary { get; }
        protected virtual IRequestContentMessageFactory RequestContentMessageFactory { get; set; }
        protected virtual IFileSystem FileSystem { get; }
        protected virtual IGlobalVariablesSnapshotPolicy GlobalVariablesSnapshotPolicy { get; }

        public SetupLegacyComponents(IDynamicResponseMessagingGateway dynamicResponseMessagingGateway, ILogger logger,
            IAgentLoggerFactory agentLoggerFactory, INetworkOutageDetectorFilterFactory networkOutageDetectorFilterFactory, INodePolicy nodePolicy,
            INotifyNetworkOutageFactory notifyNetworkOutageFactory, IPolicyDictionary policyDictionary, IRequestContentMessageFactory requestContentMessageFactory,
            IFileSystem fileSystem, IGlobalVariablesSnapshotPolicy globalVariablesSnapshotPolicy)
        {
            // Every dependency is checked before any is stored, so a failed construction never
            // leaves a half-filled instance.
            ArgumentNullException.ThrowIfNull(dynamicResponseMessagingGateway, nameof(dynamicResponseMessagingGateway));
            ArgumentNullException.ThrowIfNull(logger, nameof(logger));
            ArgumentNullException.ThrowIfNull(agentLoggerFactory, nameof(agentLoggerFactory));
            ArgumentNullException.ThrowIfNull(networkOutageDetectorFilterFactory, nameof(networkOutageDetectorFilterFactory));
            ArgumentNullException.ThrowIfNull(nodePolicy, nameof(nodePolicy));
            ArgumentNullException.ThrowIfNull(notifyNetworkOutageFactory, nameof(notifyNetworkOutageFactory));
            ArgumentNullException.ThrowIfNull(policyDictionary, nameof(policyDictionary));
            ArgumentNullException.ThrowIfNull(requestContentMessageFactory, nameof(requestContentMessageFactory));
            ArgumentNullException.ThrowIfNull(fileSystem, nameof(fileSystem));
            ArgumentNullException.ThrowIfNull(globalVariablesSnapshotPolicy, nameof(globalVariablesSnapshotPolicy));

            DynamicResponseMessagingGateway = dynamicResponseMessagingGateway;
            Logger = logger;
            AgentLoggerFactory = agentLoggerFactory;
            NetworkOutageDetectorFilterFactory = networkOutageDetectorFilterFactory;
            NodePolicy = nodePolicy;
            NotifyNetworkOutageFactory = notifyNetworkOutageFactory;
            PolicyDictionary = policyDictionary;
            RequestContentMessageFactory = requestContentMessageFactory;
            FileSystem = fileSystem;
            GlobalVariablesSnapshotPolicy = globalVariablesSnapshotPolicy;
        }

        /// <summary>
        /// The order matters: parameters must be registered on the container before GetValues reads
        /// them, and the outage notifier must exist before the job pool, because several queue
        /// pools take it at creation.
        /// </summary>
        public void Initialize()
        {
            var configParameterContainer = CreateConfigParameterContainer();
            // Alternate precedence is switched on before the policy values are loaded into the
            // container.
            configParameterContainer.UseAlternatePrecedence = true;

            //
            // Convert policies into nameValue collection which can be used by legacy.
            var nameValueCollection = FormulateNameValueCollectionFromPolicyDictionary();
            // The container receives the policy-derived name/value pairs before any parameter is
            // registered against it.
            configParameterContainer.SetConfiguration(nameValueCollection);

            //
            // Get TestEngLegacy config parameters.
            SetConfigParameters(configParameterContainer);

            //
            // All config parameters must be obtained prior to use.
            configParameterContainer.GetValues();

            // The container singleton is set up only on the first call; later calls keep whatever
            // node policy and logger it was first given.
            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.TemporaryManualContainerSingleton
                    .Instance == null)
                MivoRia.Agent.Services.TestEng.Legacy.Internal.TemporaryManualContainerSingleton.Init(NodePolicy,
                    Logger);

            MivoRia.Agent.Services.TestEng.Legacy.Internal.CommonConfiguration.InitGatewayServerOverrides(Logger);

            //
            // Init network outage detector & job pool.
            var notifyNetworkOutage = InitNetworkOutageDetector();
            InitializeAndStartJobPool(notifyNetworkOutage);
        }

        /// <summary>
        /// The container comes from a singleton Init call, with JustUseDefaults and Configuration
        /// as its input type.
        /// </summary>
        protected virtual ConfigParameterContainer CreateConfigParameterContainer()
        {
            var configParameterContainer =
                ConfigParameterContainerSingleton.Init(ConfigParameterContainer.Options.JustUseDefaults,
                    ConfigParameter.InputTypes.Configuration);

            return configParameterContainer;
        }

        /// <summary>
        /// The pool logs through the same logger this class was given.
        /// </summary>
        protected virtual JobPool CreateJobPool()
        {
            var jobPool = new JobPool
            {
                Log = Logger
            };

            return jobPool;
        }

        /// <summary>
        /// Keys are taken from the mutable view of the policy dictionary, filtered by prefix,
        /// trimmed and stripped of the prefix; values pass through unchanged. For example, a policy
        /// "Legacy_TimeoutMs" = "30" becomes "TimeoutMs" = "30".
        /// </summary>
        protected virtual NameValueCollection FormulateNameValueCollectionFromPolicyDictionary()
        {
            // The policy dictionary must also implement IPolicyDictionaryMutable; otherwise this
            // cast throws InvalidCastException.
            var policyDictionaryMutable = (IPolicyDictionaryMutable)PolicyDictionary;
            var policies = policyDictionaryMutable.GetEnumerable()
                .Where(predicate: x => x.Key.StartsWith(LegacyPrefix));

            var nameValue = new NameValueCollection();
            foreach (var policy in policies)
            {
                // Replace removes every occurrence of the prefix in the key, not only the leading
                // one.
                var key = policy.Key.Trim()
                    .Replace(LegacyPrefix, string.Empty);

                // If two policies map to one name (e.g. "Legacy_X" and "Legacy_X "),
                // NameValueCollection keeps both values under that name.
                nameValue.Add(name: key, value: policy.Value);
            }

            return nameValue;
        }

        /// <summary>
        /// Each job or queue pool is created only when its singleton Instance is null. Some are
        /// also gated on IsActive. Plain jobs go in with Add, while the queue job pools are
        /// registered with AddJobPoolPreRequisite.
        /// </summary>
        protected virtual void InitializeAndStartJobPool(INotifyNetworkOutage notifyNetworkOutage)
        {
            var jobPool = CreateJobPool();

            // The ASN lookup job needs both an unset Instance and IsActive to be true; when
            // inactive it is skipped without error.
            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.AsnLookupJob.Instance == null &&
                MivoRia.Agent.Services.TestEng.Legacy.Internal.AsnLookupJob.IsActive)
                jobPool.Add(MivoRia.Agent.Services.TestEng.Legacy.Internal.AsnLookupJob.Init(Logger));

            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.DivisionGlobalVariableDataCacheWithExtraLoggingJob
                    .Instance ==
                null)
            {
                jobPool.Add(MivoRia.Agent.Services.TestEng.Legacy.Internal
                    .DivisionGlobalVariableDataCacheWithExtraLoggingJob
                    .Init(Hawk.Common.Interfaces.DataObjects.AvailableApplicationType.SyntheticAgent,
                        GlobalVariablesSnapshotPolicy));
            }

            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.DnsExperienceNameServerCacheJob.Instance == null &&
                MivoRia.Agent.Services.TestEng.Legacy.Internal.DnsExperienceNameServerCacheJob.IsActive)
                jobPool.Add(MivoRia.Agent.Services.TestEng.Legacy.Internal.DnsExperienceNameServerCacheJob.Init(Logger));

            // The three feeder jobs are linked through JobNext into a chain headed by the content
            // zone job, and only that head is added to the pool.
            if (FeederContentZoneJob.Instance == null)
            {
                var contentZoneJob = FeederContentZoneJob.Init(false, false, true);
                contentZoneJob.JobNext = FeederHostCollectionBlacklistJob.Init(false, false, true);
                // The router-host job is attached by reading back
                // FeederHostCollectionBlacklistJob.Instance right after the blacklist job's Init
                // call.
                FeederHostCollectionBlacklistJob.Instance.JobNext = FeederRouterHostJob.Init(false, false, true);

                jobPool.Add(contentZoneJob);
            }

            if (TimeIntervalMetricJob.Instance == null) jobPool.Add(TimeIntervalMetricJob.Init(Logger));
            if (UploadCaptureFileJobPool.Instance == null) jobPool.AddJobPoolPreRequisite(UploadCaptureFileJobPool.Init(Logger));

            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.LogServerResponseQueueJobPool.Instance == null)
            {
                jobPool.AddJobPoolPreRequisite(MivoRia.Agent.Services.TestEng.Legacy.Internal.LogServerResponseQueueJobPool.Init(
                    notifyNetworkOutage, DynamicResponseMessagingGateway, RequestContentMessageFactory, Logger,
                    AgentLoggerFactory));
            }

            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.ApiRealTimeSummaryQueueJobPool.Instance == null)
            {
                jobPool.AddJobPoolPreRequisite(
                    MivoRia.Agent.Services.TestEng.Legacy.Internal.ApiRealTimeSummaryQueueJobPool.Init((INodePolicy2)NodePolicy, Logger));
            }

            if (MivoRia.Agent.Services.TestEng.Legacy.Internal.WebhookTestQueueJobPool.Instance == null)
            {
                jobPool.AddJobPoolPreRequisite(
                    MivoRia.Agent.Services.TestEng.Legacy.Internal.WebhookTestQueueJobPool.Init(notifyNetworkOutage, Logger));
            }

            // When CountJobs reports zero, for example because every singleton already existed,
            // the pool is never started.
            if (jobPool.CountJobs > 0) jobPool.Start();
            //
            // Disable job pool for legacy.
            else jobPool = null;
        }

        /// <summary>
        /// The filter factory's Create result is not kept; it is called before the notifier is
        /// created and returned.
        /// </summary>
        protected virtual INotifyNetworkOutage2 InitNetworkOutageDetector()
        {
            NetworkOutageDetectorFilterFactory.Create();
            var notifyNetworkOutage = NotifyNetworkOutageFactory.Create();

            return notifyNetworkOutage;
        }

        /// <summary>
        /// Registers the configuration parameters of each legacy component on the container. This
        /// must happen before Initialize calls GetValues.
        /// </summary>
        protected virtual void SetConfigParameters(ConfigParameterContainer configParameterContainer)
        {
            MivoRia.Agent.Services.TestEng.Legacy.Internal.ApiRealTimeSummaryQueueJobPool.AddParameters(configParameterContainer, false);
            CaptureServerUtility.AddParameters(configParameterContainer, false, true);
            MivoRia.Agent.Services.TestEng.Legacy.Internal.CommonConfiguration.AddParameters(configParameterContainer);
            MivoRia.Agent.Services.TestEng.Legacy.Internal.DnsExperienceNameServerCacheJob.AddParameters(configParameterContainer);
            FileUtility.AddParameters(configParameterContainer,
                FileUtility.ConcatenatePaths(FileUtility.RootDrive, DefaultRootDirectoryRelativePath), true);

            JobPool.AddParameters(configParameterContainer);
            LegacyDataFileCacheEntryPolicy.AddParameters(configParameterContainer);
            MivoRia.Agent.Services.TestEng.Legacy.Internal.LogServerResponseQueueJobPool.AddParameters(configParameterContainer, false);
            SyntheticNodeUtility.AddRegexTimeoutParameters(configParameterContainer);
            SyntheticNodeCheckUtilityPolicy.AddParameters(configParameterContainer);
            UploadCaptureFileJobPool.AddParameters(configParameterContainer, true);
            MivoRia.Agent.Services.TestEng.Legacy.Internal.WebhookTestQueueJobPool.AddParameters(configParameterContainer, false);
            WinHttp.AddParameters(configParameterContainer, false);
        }
    }
}
