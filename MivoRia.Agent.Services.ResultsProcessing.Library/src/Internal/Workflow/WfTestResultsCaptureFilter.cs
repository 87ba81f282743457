/*
 * Filter step whose rule admits any non-null envelope and rejects null; the filter base class acts
 * on that answer.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

internal class WfTestResultsCaptureFilter : AbstractFilterWorkflowStep<ITestEnvelope>
{
	public WfTestResultsCaptureFilter(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
		: base(nextStep, cancellationToken)
	{
	}

	protected override bool IsAllowed(ITestEnvelope value)
	{
		// Only nullness is tested; the envelope's contents are never examined, so any non-null
		// envelope passes.
		return value != null;
	}
}
