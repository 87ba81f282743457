/*
 * Holds the settings for forwarding test results to the legacy service: a root URL for posting
 * results, a post retry limit, a text encoding and an enable switch. Forwarding starts enabled
 * with 3 retries and utf-8. The class implements both IWfTestResultsForwardToLegacyServicePolicy
 * and IWfTestResultsForwardToLegacyServicePolicy2, so either interface reads the same instance.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Foundation.Policy;


    internal class WfTestResultsForwardToLegacyServicePolicy
        : Policy, IWfTestResultsForwardToLegacyServicePolicy2, IWfTestResultsForwardToLegacyServicePolicy
    {
        #region [ Interfaces ]

        /// <summary>
        /// The property and its default constant have different names, and the default matches the
        /// dispatch URL default in the legacy mono test dispatch policy.
        /// </summary>
        public string HawkSNSPostResultRootUrl { get; protected set; } =
            Default.HawkSyntheticNodeServicePostResultUrl;

        /// <summary>
        /// Defaults to 3 retries per post.
        /// </summary>
        public int MaxPostRetryCount { get; protected set; } = Default.MaxPostRetryCount;

        public string SendDataEncoding { get; protected set; } = Default.SendDataEncoding;
        
        public bool Enabled { get; protected set; } = Default.Enabled;

        #endregion [ Interfaces ]

        #region [ Init ]

        public WfTestResultsForwardToLegacyServicePolicy(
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

            public const string HawkSyntheticNodeServicePostResultUrl = "http://127.0.0.1:50121/browserresponse/";

            public const int MaxPostRetryCount = 3;

            public const string SendDataEncoding = "utf-8";
        }

        #endregion [ Defaults ]
    }
}
