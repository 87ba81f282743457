using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies
{
    internal class WfTestResultsProcessChildTestResultsPolicy : Policy,
        IWfTestResultsProcessChildTestResultsPolicy
    {
        /// <summary>
        /// Values used when the policy dictionary gives no override: 10 retries and a 70 000 ms (70
        /// s) child tracker timeout.
        /// </summary>
        private static class Default
        {
            /// <summary>
            /// Default value for the maximum number of retries to get access to the primary test envelope.
            /// </summary>
            public const int MaxRetryCount = 10;

            /// <summary>
            /// Default value for the timeout of child tests held in the tracker.
            /// </summary>
            public static readonly Milliseconds ChildTestTrackerTimeout = new Milliseconds(70 * 1000);
        }

        /// <summary>
        /// Policy for the timeout of child tests held in the tracker.
        /// </summary>
        public Milliseconds ChildTestTrackerTimeout { get; private set; } = Default.ChildTestTrackerTimeout;

        /// <summary>
        /// Policy for the maximum retry count to get access to the primary test envelope.
        /// </summary>
        public int MaxRetryCount { get; private set; } = Default.MaxRetryCount;

        /// <summary>
        /// No own settings beyond the defaults; the base Policy is given the system policy and
        /// dictionary.
        /// </summary>
        public WfTestResultsProcessChildTestResultsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary, null)
        {
        }
    }
}
