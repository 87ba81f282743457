/*
 * Creates a new BufferGenerator on every call, so each caller gets its own instance and none is
 * shared between callers.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Factories
{
    internal class BufferGeneratorFactory : IBufferGeneratorFactory
    {
        public BufferGenerator Create()
        {
            return new BufferGenerator();
        }
    }
}
