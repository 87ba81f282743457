/*
 * Declares running a test Uri under an IGmTestMonitorPolicy with a logger and a cancellation
 * token, yielding a string.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestExecutor
    {
        string SafeExecute(Uri testUrl, IGmTestMonitorPolicy testMonitorPolicy, ILoggerServices loggerServices, CancellationToken cancellationToken);
    }
}
