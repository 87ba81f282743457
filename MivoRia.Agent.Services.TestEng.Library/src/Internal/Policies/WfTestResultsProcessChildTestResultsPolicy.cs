/*
 * Supplies two settings for processing child test results: how long to wait for child tests to be
 * added to the tracker, and a retry count. The Policy subclass seeds each property from the nested
 * Default class (70000 ms and 10) and keeps the setters private.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    internal interface IWfTestResultsProcessChildTestResultsPolicy
    {
        [PolicyDescription("The timeout in Milliseconds for child tests to be added in tracker.")]
        Milliseconds ChildTestTrackerTimeout { get; }

        [PolicyDescription("The maximum retry count to get access to the primary test envelope.")]
        int MaxRetryCount { get; }
    }

    internal class WfTestResultsProcessChildTestResultsPolicy : Policy, IWfTestResultsProcessChildTestResultsPolicy
    {
        public WfTestResultsProcessChildTestResultsPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary)
            : base(systemPolicy, policyDictionary, null)
        {
        }

        public Milliseconds ChildTestTrackerTimeout { get; private set; } = Default.ChildTestTrackerTimeout;

        public int MaxRetryCount { get; private set; } = Default.MaxRetryCount;

        private static class Default
        {
            /// <summary>
            /// 70000 ms is 40 seconds longer than the 30000 ms default tracker timeout in
            /// TestEnvelopeTrackerPolicy.
            /// </summary>
            public static readonly Milliseconds ChildTestTrackerTimeout = new(70000); // 70 sec

            public const int MaxRetryCount = 10;
        }
    }
}
