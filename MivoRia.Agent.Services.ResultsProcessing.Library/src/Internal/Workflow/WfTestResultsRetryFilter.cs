using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow
{
    /// <summary>
    /// Removes null test envelopes if we have retried to access
    /// the data-shelf to get the test envelope and none was there.
    /// </summary>
    /// <seealso cref="AbstractFilterWorkflowStep{ITestEnvelope}" />
    internal class WfTestResultsRetryFilter : AbstractFilterWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsRetryFilter(
            IWorkflowStep<ITestEnvelope> nextStep,
            ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
        {
        }

        /// <summary>
        /// Returning false for null keeps empty envelopes from the later steps. Any non-null
        /// envelope passes on unchanged.
        /// </summary>
        protected override bool IsAllowed(ITestEnvelope value)
        {
            return value is not null;
        }
    }
}
