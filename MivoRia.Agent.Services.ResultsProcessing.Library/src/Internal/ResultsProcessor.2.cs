/*
 * Hands each test envelope to the one workflow step supplied at construction, after rejecting null
 * on both the step and the envelope.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;
using MivoRia.Agent.Services.TestEng.Library.Internal.Workflows;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal class ResultsProcessor : IResultsProcessor
{
    public ResultsProcessor(IWorkflowStep<ITestEnvelope> entryPoint)
    {
        ArgumentNullException.ThrowIfNull(entryPoint);
        EntryPoint = entryPoint;
    }

    private IWorkflowStep<ITestEnvelope> EntryPoint { get; }

    public void Process(ITestEnvelope testEnvelope)
    {
        ArgumentNullException.ThrowIfNull(testEnvelope);
        // Exceptions thrown by the entry step reach the caller unchanged, because nothing here
        // catches them.
        EntryPoint.Process(testEnvelope);
    }
}
