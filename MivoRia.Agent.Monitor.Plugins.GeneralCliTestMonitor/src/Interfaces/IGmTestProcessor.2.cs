/*
 * Declares processing a test Uri under monitor and session policies, with a logger and
 * cancellation, into IGmTestResults; the session policy carries the CTM timeout.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestProcessor
    {
        IGmTestResults Process(Uri testUrl, IGmTestMonitorPolicy testPolicy, IGmTestSessionPolicy testsessionPolicy, ILoggerServices loggerServices, CancellationToken cancellationToken);
    }
}
