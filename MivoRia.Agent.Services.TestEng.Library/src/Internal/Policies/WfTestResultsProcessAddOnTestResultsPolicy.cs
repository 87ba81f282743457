using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IWfTestResultsProcessAddOnTestResultsPolicy
    {
        [PolicyDescription("The maximum number of times an add-on test result is re-queued while its primary test envelope is not yet shelved.")]
        int MaxRetryCount { get; }
    }

    /// <summary>
    /// Same default retry count as the child test results policy.
    /// </summary>
    internal class WfTestResultsProcessAddOnTestResultsPolicy : Policy, IWfTestResultsProcessAddOnTestResultsPolicy
    {
        public WfTestResultsProcessAddOnTestResultsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }

        /// <summary>
        /// Starts at 10, the value in Default; the setter is private, so nothing outside this class
        /// can change it after construction.
        /// </summary>
        public int MaxRetryCount { get; private set; } = Default.MaxRetryCount;

        private static class Default
        {
            public const int MaxRetryCount = 10;
        }
    }
}
