/*
 * Workflow step that marks a test envelope's internal result processing as completed by writing a
 * flag into its context settings.
 */
using System.IO;

using MivoRia.Agent.Services.Messages.Interfaces;

using MivoRia.Agent.Services.MicroserviceProcess;

using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WReceiveTestCompletion : AbstractWorkflowStep<ITestEnvelope>
    {
        public WReceiveTestCompletion(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken) : base(nextStep, cancellationToken) { }

        public override void Process(ITestEnvelope testEnvelope)
        {
            // A null envelope is rejected before the cast.
            if (testEnvelope == null) throw new InvalidDataException($"{nameof(ITestEnvelope)} {nameof(testEnvelope)} cannot be null.");

            // Throws InvalidCastException if the envelope lacks the mutable interface.
            var envelopeMutable = (ITestEnvelopeMutable)testEnvelope;

            // The indexer overwrites any existing value with "True", so repeated runs leave the
            // same result.
            envelopeMutable.ContextSettings["Test-Results-Internal-Processing-Completed"] = bool.TrueString;
        }
    }
}
