/*
 * A filter workflow step whose IsAllowed test accepts any non-null test envelope and rejects null.
 */
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Receive
{
    internal class WfTestResultsWebhookFilter : AbstractFilterWorkflowStep<ITestEnvelope>
    {
        public WfTestResultsWebhookFilter(IWorkflowStep<ITestEnvelope> nextStep, ITestResultsWorkflowPolicy policy, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        protected override bool IsAllowed(ITestEnvelope value)
        {
            // The cast to object forces a plain reference comparison with null, so no user-defined
            // equality operator can affect the result.
            return ((object)value != null);
        }
    }
}
