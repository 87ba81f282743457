/*
 * Produces a results processor chosen for, or built from, a given test envelope.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces
{
    public interface IResultsProcessorFactory
    {
        IResultsProcessor Create(ITestEnvelope testEnvelope);
    }
}
