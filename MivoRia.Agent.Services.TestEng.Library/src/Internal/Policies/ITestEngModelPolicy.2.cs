using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// This internal policy contains settings that affect the internal operation of the central TestEngModel business object,
    /// which is responsible for performing management of tests.
    /// </summary>
    [PolicyDescription("This policy contains settings that affect the internal operation of the central " +
                       "'TestEngModel' business object, which is responsible for performing management of tests.")]
    internal interface ITestEngModelPolicy
    {
        /// <summary>
        /// This is set to the timeout in seconds to apply to all test submission workflows when they are committed to executing a test.
        /// Under normal conditions, the workflow will be released back to the pool once the test results are received.
        /// However, it the test dies outside the TestEng and results are never returned, the committed test submission workflow
        /// needs to be released back to the pool.
        /// This timeout controls how long to wait before releasing the workflow if test results are never returned.
        /// </summary>
        [PolicyDescription("This is set to the timeout in seconds to apply to all test submission workflows " +
                           "when they are committed to executing a test. Under normal conditions, the workflow will " +
                           "be released back to the pool once the test results are received. However, it the test " +
                           "dies outside the TestEng and results are never returned, the committed test submission " +
                           "workflow needs to be released back to the pool. This timeout controls how long to wait " +
                           "before releasing the workflow if test results are never received.")]
        Seconds SubmitTestWorkflowCommitTimeout{ get; }

        /// <summary>
        /// While the 'TestEngModel' is running, it will automatically refresh the monitor subscriptions with the CommEng microservice at the
        /// interval, in seconds, as is set by this policy.
        /// The first subscription occurs when the service starts. After this initial subscription, the task sleeps for the specified interval.
        /// This approach is intended to handle scenarios where CommEng is brought down and restarted while the TestEng continues to run,
        /// so that the TestEng will automatically refresh the monitors node subscription with the CommEng.
        /// </summary>
        [PolicyDescription("Controls the time interval, in Seconds, at which the 'TestEngModel' automatically " +
                           "refreshes monitor subscriptions with the CommEng microservice. The task does not start " +
                           "immediately; it starts after the specified interval and then runs at the same " +
                           "frequency. This ensures that subscriptions remain up to date if CommEng restarts for " +
                           "any reason.")]
        Seconds TestsSubscriptionRefresherInterval { get; }
    }
}
