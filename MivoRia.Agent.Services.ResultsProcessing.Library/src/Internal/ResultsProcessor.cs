using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

/// <summary>
/// Runs a test envelope through the entry step of a results processing workflow.
/// </summary>
internal class ResultsProcessor : IResultsProcessor
{
    /// <summary>
    /// The entry step is required. Process hands the envelope straight to it, so anything it throws
    /// reaches the caller.
    /// </summary>
    public ResultsProcessor(IWorkflowStep<ITestEnvelope>? entryPoint) =>
        EntryPoint = entryPoint ?? throw new System.ArgumentNullException(nameof(entryPoint));

    private IWorkflowStep<ITestEnvelope> EntryPoint { get; }

    public void Process(ITestEnvelope testEnvelope)
    {
        System.ArgumentNullException.ThrowIfNull(testEnvelope);
        EntryPoint.Process(testEnvelope);
    }
}
