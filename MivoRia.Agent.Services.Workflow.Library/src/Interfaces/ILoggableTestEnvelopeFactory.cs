/*
 * Declares how a logger-carrying test envelope is built from a plain envelope and a logger.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Workflow.Library.Interfaces
{
    public interface ILoggableTestEnvelopeFactory
    {
        ILoggableTestEnvelope Create(ITestEnvelope testEnvelope, IAgentLogger logger);
    }
}
