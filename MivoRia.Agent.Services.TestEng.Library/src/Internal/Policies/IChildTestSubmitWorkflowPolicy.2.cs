using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies
{
    /// <summary>
    /// Policy settings used by the ChildTestSubmitWorkflowFactory
    /// </summary>
    internal interface IChildTestSubmitWorkflowPolicy
    {
        /// <summary>
        /// This is set to the timeout in seconds to apply to all child test submission workflows when they
        /// are committed to executing a test. Under normal conditions, the workflow will be released back to the
        /// pool once the test results are received. However, if the test dies outside the TestEng and results
        /// are never returned, the committed test submission workflow needs to be released back to the pool. This
        /// timeout controls how long to wait before releasing the workflow if test results are never received.
        /// </summary>
        [PolicyDescription("This is set to the timeout in seconds to apply to all child test submission workflows " +
                           "when they are committed to executing a test. Under normal conditions, the workflow will " +
                           "be released back to the pool once the test results are received. However, if the test " +
                           "dies outside the TestEng and results are never returned, the committed test submission " +
                           "workflow needs to be released back to the pool. This timeout controls how long to wait " +
                           "before releasing the workflow if test results are never received.")]
        Seconds WorkflowCommitTimeoutSeconds { get;}

        /// <summary>
        /// A byte, so the child test capacity can be at most 255.
        /// </summary>
        [PolicyDescription("The maximum number of child tests that can be processed by TestEng")]
        byte MaximumChildTestCapacity { get;}
    }
}
