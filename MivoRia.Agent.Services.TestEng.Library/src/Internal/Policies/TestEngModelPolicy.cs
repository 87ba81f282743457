/*
 * Groups the timing and retry settings of the test engine model. These are a commit timeout for
 * the submit-test workflow, a refresh interval for the tests subscription, a retry switch, a
 * maximum retry duration and a delay between retry submissions. Each value starts from the nested
 * Default class. Most are Seconds but the delay is Milliseconds, so callers must mind the unit of
 * each.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    using MivoRia.Agent.Domain.ValueTypes.Time;
    using MivoRia.Agent.Foundation.Policy;


    internal class TestEngModelPolicy
        : Policy, ITestEngModelPolicy
    {
        #region [ Interfaces ]

        public Seconds SubmitTestWorkflowCommitTimeout { get; protected set; } =
            Default.SubmitTestWorkflowCommitTimeout;

        public Seconds TestsSubscriptionRefresherInterval { get; protected set; } =
            Default.TestsSubscriptionRefresherInterval;

        public bool TestRetryEnabled { get; protected set; } = Default.TestRetryEnabled;
        public Seconds TestRetryMaxDuration { get; protected set; } = Default.TestRetryMaxDuration;
        public Milliseconds TestRetrySubmissionDelay { get; protected set; } = Default.TestRetrySubmissionDelay;

        #endregion [ Interfaces ]

        #region [ Init ]

        public TestEngModelPolicy(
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
            /// <summary>
            /// 10 × 60 = 600 seconds, ten minutes; the L suffix keeps the product in long
            /// arithmetic.
            /// </summary>
            public static readonly Seconds SubmitTestWorkflowCommitTimeout = new Seconds(
                10L * 60);

            /// <summary>
            /// Refreshes every 15 seconds by default.
            /// </summary>
            public static readonly Seconds TestsSubscriptionRefresherInterval =
                new Seconds(15L);

            /// <summary>
            /// Retry starts enabled.
            /// </summary>
            public static readonly bool TestRetryEnabled = true;

            /// <summary>
            /// 24 × 60 × 60 + 30 × 60 = 86400 + 1800 = 88200 seconds, 24.5 hours in total.
            /// </summary>
            public static readonly Seconds TestRetryMaxDuration = new Seconds(
                24L * 60 * 60
                + 30L * 60);

            /// <summary>
            /// 1000 milliseconds, one second; this is the only Milliseconds value in this policy.
            /// </summary>
            public static readonly Milliseconds TestRetrySubmissionDelay = new Milliseconds(
                1000);
        }

        #endregion [ Defaults ]
    }
}
