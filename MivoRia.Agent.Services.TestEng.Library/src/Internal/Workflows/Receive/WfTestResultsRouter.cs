/*
 * Forwards each test envelope unchanged to the next workflow step, making no routing decision of
 * its own.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfTestResultsRouter : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsRouter(IWorkflowStep<ITestEnvelope> nextStep, ITestResultsWorkflowPolicy policy, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        public override void Process(ITestEnvelope value)
        {
            // The same instance is passed on, so any change the next step makes to the envelope is
            // visible through every other reference to it.
            NextStep.Process(value);
        }
    }
}
