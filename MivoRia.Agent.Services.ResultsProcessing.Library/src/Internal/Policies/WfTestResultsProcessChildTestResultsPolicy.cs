/*
 * Declares and implements the policy for merging child test results. It sets how long a child test
 * entry stays in the envelope tracker. It also sets how many times a child result may be re-queued
 * while the primary test envelope is unavailable.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Policies
{
    internal interface IWfTestResultsProcessChildTestResultsPolicy
    {
        /// <summary>
        /// The timeout in Milliseconds for child tests to be added in tracker.
        /// </summary>
        [PolicyDescription("The timeout in Milliseconds for child tests to be added in tracker.")]
        Milliseconds ChildTestTrackerTimeout { get; }

        /// <summary>
        /// The maximum retry count to get access to the primary test envelope.
        /// </summary>
        [PolicyDescription("The maximum retry count to get access to the primary test envelope.")]
        int MaxRetryCount { get; }
    }

    internal class WfTestResultsProcessChildTestResultsPolicy : Policy, IWfTestResultsProcessChildTestResultsPolicy
    {
        private static class Default
        {
            /// <summary>
            /// 70000 milliseconds is 70 seconds.
            /// </summary>
            public static readonly Milliseconds ChildTestTrackerTimeout = new Milliseconds(70000);
            public const int MaxRetryCount = 10;
        }

        public Milliseconds ChildTestTrackerTimeout { get; private set; } = Default.ChildTestTrackerTimeout;

        /// <summary>
        /// This starts from the literal 10, not from Default.MaxRetryCount. The two values are
        /// equal now, but editing one does not change the other.
        /// </summary>
        public int MaxRetryCount { get; private set; } = 10;

        public WfTestResultsProcessChildTestResultsPolicy(
            ISystemPolicy systemPolicy,
            IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary)
        {
        }
    }
}
