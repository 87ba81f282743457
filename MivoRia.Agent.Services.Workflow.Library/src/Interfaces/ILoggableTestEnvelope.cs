/*
 * Pairs a mutable test envelope with the logger that code handling it should write to.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Workflow.Library.Interfaces
{
    public interface ILoggableTestEnvelope : ITestEnvelopeMutable
    {
        IAgentLogger Logger { get; }
    }
}
