/*
 * Pass-through step in the submit workflow. It checks for cancellation and then forwards the
 * envelope unchanged to the next step. The policy given to the constructor is handed to neither
 * the base nor any member.
 */
using MivoRia.Agent.Monitor.Sdk;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit
{
    internal class WfTestQueuer : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfTestQueuer(IWorkflowStep<ITestEnvelope> nextStep, ISubmitTestWorkflowPolicy testWorkflowPolicy, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        /// <summary>
        /// Queuing itself is the coordinator's (capacity per monitor set); this step hands the test on.
        /// </summary>
        public override void Process(ITestEnvelope value)
        {
            // Stops here if cancellation was requested, so a cancelled submit never reaches the
            // next step.
            CancellationToken.Token.ThrowIfCancellationRequested();
            NextStep.Process(value);
        }
    }
}
