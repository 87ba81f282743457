using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

/// <summary>
/// Removes null test result results if we have retried to access
/// the data-shelf to get the test envelope and none was there.
/// </summary>
/// <seealso cref="AbstractFilterWorkflowStep{ITestEnvelope}" />
internal class WfTestResultsWebhookFilter : AbstractFilterWorkflowStep<ITestEnvelope>

{
    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="nextStep"></param>
    /// <param name="cancellationToken"></param>
    public WfTestResultsWebhookFilter(IWorkflowStep<ITestEnvelope> nextStep,
        ICancellationToken cancellationToken)
        : base(nextStep, cancellationToken)
    {
    }

    /// <summary>
    /// Same rule as the retry filter: only null is rejected, so any non-null envelope goes on
    /// regardless of content.
    /// </summary>
    protected override bool IsAllowed(ITestEnvelope value)
    {
        return value != null;
    }
}
