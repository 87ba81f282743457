/*
 * Marks a test envelope as finished with internal results processing by writing a flag into its
 * context settings. It does not pass the envelope on to a next step, so processing ends here.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System.IO;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfReceiveTestCompletion : AbstractWorkflowStep<ITestEnvelope>
    {
        public WfReceiveTestCompletion(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken) :
            base(nextStep, cancellationToken)
        {
        }

        public override void Process(ITestEnvelope testEnvelope)
        {
            // A null envelope is rejected here, before the cast below would fail on it.
            if (testEnvelope == null) throw new InvalidDataException("ITestEnvelope testEnvelope cannot be null.");
            var testEnvelopeMutable = (ITestEnvelopeMutable) testEnvelope;
            // Stores the text "True" under the completion key, replacing any earlier value.
            testEnvelopeMutable.ContextSettings["Test-Results-Internal-Processing-Completed"] = true.ToString();
        }
    }
}
