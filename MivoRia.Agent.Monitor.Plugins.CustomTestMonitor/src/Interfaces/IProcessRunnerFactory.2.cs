/*
 * Contract for creating process runners; ProcessRunnerFactory builds a new one per call.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces
{
    internal interface IProcessRunnerFactory
    {
        IProcessRunner Create();
    }
}
