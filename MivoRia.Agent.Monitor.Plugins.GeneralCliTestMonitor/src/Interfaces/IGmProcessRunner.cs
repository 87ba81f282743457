/*
 * Declares running an executable with arguments and input text, returning a GmExecutionResult; the
 * call also takes an existing Process and a keep-alive manager alongside a cancellation token.
 */
using System.Diagnostics;
using System.Threading;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces
{
    internal interface IGmProcessRunner
    {
        GmExecutionResult RunWithMetrics(string executableFile,
            string input,
            string arguments,
            CancellationToken cancellationToken ,
            Process existingProcess ,
            IKeepaliveManager keepaliveManager);
    }
}
