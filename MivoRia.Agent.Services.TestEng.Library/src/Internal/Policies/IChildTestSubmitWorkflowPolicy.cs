/*
 * Settings for child test submission workflows: a commit timeout in the Seconds type, after which
 * a workflow whose results never arrive is released, and a limit on how many child tests TestEng
 * processes.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IChildTestSubmitWorkflowPolicy {

        [PolicyDescription("This is set to the timeout in seconds to apply to all child test submission workflows when they are committed to executing a test. Under normal conditions, the workflow will be released back to the pool once the test results are received. However, if the test dies outside the TestEng and results are never returned, the committed test submission workflow needs to be released back to the pool. This timeout controls how long to wait before releasing the workflow if test results are never received.")]
        Seconds WorkflowCommitTimeoutSeconds { get; }

        /// <summary>
        /// The type is byte, so the limit can be at most 255 child tests.
        /// </summary>
        [PolicyDescription("The maximum number of child tests that can be processed by TestEng")]
        byte MaximumChildTestCapacity { get; }
    }
}
