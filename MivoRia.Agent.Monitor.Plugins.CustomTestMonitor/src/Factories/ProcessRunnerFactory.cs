/*
 * Creates a new process runner on each call, combining a fresh process info provider with the
 * logger services stored at construction.
 */
using System;
using MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Factories;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Factories
{
    internal class ProcessRunnerFactory : IProcessRunnerFactory
    {
        private readonly ILoggerServices _loggerServices;

        public ProcessRunnerFactory(ILoggerServices loggerServices)
        {
            // A null logger fails here at construction rather than later, when Create is first
            // used.
            _loggerServices = loggerServices ?? throw new ArgumentNullException(nameof(loggerServices));
        }

        public IProcessRunner Create()
        {
            return new ProcessRunner(ProcessInfoProviderFactory.Create(), _loggerServices);
        }
    }
}
