/*
 * Declares one operation that consumes a test envelope and returns nothing.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces
{
    public interface IResultsProcessor
    {
        void Process(ITestEnvelope testEnvelope);
    }
}
