/*
 * Contract for starting an external program and reporting its stderr lines, stdout lines and fatal
 * start failures as events, with a cancellation token, optional environment variables, and
 * asynchronous start by default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MivoRia.Agent.Foundation.Object.Processes
{
    public interface IProcessWatcher
    {
        string Id {
            get;
        }

        event DataReceivedEventHandler ErrorOccurred;

        event DataReceivedEventHandler OutputReceived;

        event EventHandler<FatalErrorEventArgs> FatalErrorOccurred;

        void StartProcess(string processName, string commandLine, string workingDirectory, CancellationToken cancellationToken, IReadOnlyDictionary<string, string> environmentVars = null, bool runAsync = true);
    }
}
