/*
 * Declares processing one test Uri under both a monitor policy and a session policy, with logging
 * and cancellation, producing a GmTestProcessingResult.
 */
using System;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmTestProcessor
    {
        GmTestProcessingResult Process(
            Uri testUrl ,
            IGmTestMonitorPolicy testPolicy ,
            IGmTestSessionPolicy testsessionPolicy ,
            ILoggerServices loggerServices ,
            CancellationToken cancellationToken);
    }
}
