/*
 * Declares executing one test, addressed by Uri, under a monitor policy with logging services and
 * a cancellation token, returning a GmExecutionResult.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestExecutor
    {
        GmExecutionResult SafeExecute(
            Uri testUrl,
            IGmTestMonitorPolicy testMonitorPolicy,
            ILoggerServices loggerServices ,
            CancellationToken cancellationToken);
    }
}
