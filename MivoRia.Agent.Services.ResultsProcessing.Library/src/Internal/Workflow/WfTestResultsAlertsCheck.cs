/*
 * Workflow step with no work of its own: Process forwards the envelope unchanged to the next step,
 * without checking cancellation or the envelope.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

internal class WfTestResultsAlertsCheck : AbstractWorkflowStep<ITestEnvelope>
{
	public WfTestResultsAlertsCheck(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
		: base(nextStep, cancellationToken)
	{
	}

	public override void Process(ITestEnvelope value)
	{
		// A null envelope is passed on as is.
		NextStep.Process(value);
	}
}
