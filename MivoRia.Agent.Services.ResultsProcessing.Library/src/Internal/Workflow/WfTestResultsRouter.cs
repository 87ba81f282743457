using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal.Workflow;

/// <summary>
/// Places the Test envelope into the test results envelope pipeline.
/// </summary>
internal class WfTestResultsRouter : AbstractWorkflowStep<ITestEnvelope>

{
    /// <summary>
    /// Initializes a new instance of the <see cref="WfTestResultsRouter"/> class.
    /// </summary>
    /// <param name="nextStep">The next step.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public WfTestResultsRouter(IWorkflowStep<ITestEnvelope> nextStep,
        ICancellationToken cancellationToken)
        : base(nextStep, cancellationToken)
    {
    }

    /// <summary>
    /// Runs this workflow step with passed in value.
    /// </summary>
    /// <param name="value">The value to process.</param>
    public override void Process(ITestEnvelope value)
    {
        // This is a pure pass-through with no checks and no null guard, so a null envelope reaches
        // the next step as is.
        NextStep.Process(value);
    }
}
