/*
 * Pass-through workflow step. Process forwards the envelope unchanged to the next step, without
 * reading the envelope or checking cancellation.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

internal class WfTestResultsAlertsCheck
	: AbstractWorkflowStep<ITestEnvelope>
{
	public WfTestResultsAlertsCheck(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
		: base(nextStep, cancellationToken)
	{
	}

	public override void Process(ITestEnvelope value)
	{
		base.NextStep.Process(value);
	}
}
