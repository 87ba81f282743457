using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow
{
    /// <summary>
    /// This postTest process workflow step filters the test envelopes for processing based on its behaviour.
    /// </summary>
    internal class WfTestResultsRetryFilter : AbstractFilterWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsRetryFilter(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
        {
        }

        /// <summary>
        /// Drops null envelopes only; every other envelope is let through.
        /// </summary>
        protected override bool IsAllowed(ITestEnvelope value)
        {
            if (value == null)
                return false;

            return true;
        }
    }
}
