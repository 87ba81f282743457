/*
 * Policy settings for the central test model and for the test expiry check. The first interface
 * sets the commit timeout for submission workflows and how often monitor subscriptions are
 * refreshed. The second sets when instant tests expire and an optional forced aging used in debug
 * builds.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    [PolicyDescription("This policy contains settings that affect the internal operation of the central 'TestEngModel' business object, which is responsible for performing management of tests.")]
    internal interface ITestEngModelPolicy {
        [PolicyDescription("This is set to the timeout in seconds to apply to all test submission workflows when they are committed to executing a test. Under normal conditions, the workflow will be released back to the pool once the test results are received. However, it the test dies outside the TestEng and results are never returned, the committed test submission workflow needs to be released back to the pool. This timeout controls how long to wait before releasing the workflow if test results are never received.")]
        Seconds SubmitTestWorkflowCommitTimeout { get; }

        /// <summary>
        /// Example: with 300 seconds, the first refresh runs 300 seconds after start, not at start,
        /// and then every 300 seconds.
        /// </summary>
        [PolicyDescription("Controls the time interval, in Seconds, at which the 'TestEngModel' automatically refreshes monitor subscriptions with the CommEng microservice. The task does not start immediately; it starts after the specified interval and then runs at the same frequency. This ensures that subscriptions remain up to date if CommEng restarts for any reason.")]
        Seconds TestsSubscriptionRefresherInterval { get; }
    }

    /// <summary>
    /// Settings read when deciding whether a test has expired.
    /// </summary>
    internal interface ITestExpiryCalculatorPolicy {
        /// <summary>
        /// Example: with 60 seconds, an Instant Test created 90 seconds ago counts as expired and
        /// is dropped.
        /// </summary>
        [PolicyDescription("Defines the number of seconds that must elapse from the CreationTime of an Instant Test before it is considered expired and the Agent drops it.")]
        Seconds InstantTestExpiration { get; }

        /// <summary>
        /// Example: with 30 seconds, a test created 10 seconds ago is treated as 40 seconds old
        /// during expiry checks. A value of 0 turns this off.
        /// </summary>
        [PolicyDescription("(DEBUG BUILD ONLY) Defines the number of seconds to forcefully age a test prior to test expiry checks. If set to zero (0), forced aging is disabled.")]
        Seconds DebugForcedTestAging { get; }
    }
}
