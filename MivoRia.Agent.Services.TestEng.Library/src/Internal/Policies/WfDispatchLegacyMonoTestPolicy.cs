/*
 * Gathers the settings for dispatching legacy mono tests. These are an enable switch, a dispatch
 * URL, a listener endpoint name, the file name and directory of a process id file, and a retry
 * limit. Dispatch starts enabled, the URL default points at the local loopback interface, and the
 * retry limit starts at 3.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WfDispatchLegacyMonoTestPolicy
        : Policy, IWfDispatchLegacyMonoTestPolicy
    {
        #region [ Interfaces ]

        public bool Enabled { get; protected set; } = Default.Enabled;
        
        /// <summary>
        /// Its default is the same text as the result URL default in the legacy forwarding policy.
        /// </summary>
        public string LegacyAgentTestDispatchUrl { get; protected set; } = Default.LegacyAgentTestDispatchUrl;
        
        /// <summary>
        /// A bare endpoint name with no scheme or host, unlike the full URL above it.
        /// </summary>
        public string LegacyDirectTestListenerEndpoint { get; protected set; } = Default.LegacyDirectTestListenerEndpoint;
        
        /// <summary>
        /// The file name and directory are kept as separate settings, so a consumer must join them
        /// to get the full path.
        /// </summary>
        public string LegacyProcessFileName { get; protected set; } = Default.LegacyProcessFileName;
        
        public string LegacyProcessFileDirectory { get; protected set; } = Default.LegacyProcessFileDirectory;
        
        /// <summary>
        /// Defaults to 3 and is a plain int with no range applied here.
        /// </summary>
        public int MaxRetryCount { get; protected set; } = Default.MaxRetryCount;

        #endregion [ Interfaces ]

        #region [ Init ]

        public WfDispatchLegacyMonoTestPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(
                systemPolicy,
                policyDictionary)
        {
        }

        #endregion [ Init ]

        #region [ Defaults ]

        private static class Default
        {
            public const bool Enabled = true;
            
            public const string LegacyAgentTestDispatchUrl = "http://127.0.0.1:50121/browserresponse/";
            
            public const string LegacyDirectTestListenerEndpoint = "directlegacytest";
            
            public const string LegacyProcessFileName = "cpsns.pid";
            
            public const string LegacyProcessFileDirectory = "/var/run/mivoria";
            
            public const int MaxRetryCount = 3;
        }

        #endregion [ Defaults ]
    }
}
