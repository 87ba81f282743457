/*
 * Contract for running an executable and collecting its output. Two overloads return the raw
 * stdout text, and one of them takes a caller-supplied Process and keepalive manager instead of
 * creating its own process. The third overload applies environment variables and head/tail length
 * limits to stdout and stderr. It returns a ScriptExecuteResult with the exit code.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;

public interface IProcessRunner
{
    string Run(string executableFile,
               string inputDataForProcess,
               string uniqueLoggingId,
               CancellationToken cancellationToken);
    
    string Run(string executableFile,
               string inputDataForProcess,
               string uniqueLoggingId,
               CancellationToken cancellationToken,
               Process process, IKeepaliveManager keepaliveManager);

    ScriptExecuteResult Run(string executableFile,
                            string inputDataForProcess,
                            IReadOnlyDictionary<string, string> envVariableDictionary,
                            int maxStdOutCaptureResultLength,
                            int maxStdErrCaptureResultLength,
                            int minStdOutCaptureFromTailLength,
                            int minStdErrCaptureFromTailLength,
                            string uniqueLoggingId,
                            CancellationToken cancellationToken);
}
