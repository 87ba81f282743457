/*
 * Workflow step that passes every test envelope unchanged to the next step and adds no routing
 * decision of its own.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow
{
    internal class WfTestResultsRouter : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsRouter(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        public override void Process(ITestEnvelope value)
        {
            // No null check here, so a null envelope reaches the next step as is.
            NextStep.Process(value);
        }
    }
}
