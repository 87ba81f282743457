/*
 * Filter step built on AbstractFilterWorkflowStep. Its IsAllowed rule accepts any non-null
 * envelope and rejects only null, without looking at the envelope's contents.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

internal class WfTestResultsCaptureFilter
	: AbstractFilterWorkflowStep<ITestEnvelope>
{
	public WfTestResultsCaptureFilter(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
		: base(nextStep, cancellationToken)
	{
	}

	protected override bool IsAllowed(ITestEnvelope value)
	{
		return null != value;
	}
}
