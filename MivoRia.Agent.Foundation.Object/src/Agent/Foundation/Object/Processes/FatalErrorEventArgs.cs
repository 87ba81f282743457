/*
 * Carries the details of a fatal error as event data. The short constructor sets only the message
 * and exception, so the process name, command line and working directory stay empty strings and
 * ExitCode stays null; the long constructor fills every property.
 */
using System;

namespace MivoRia.Agent.Foundation.Object.Processes;

public class FatalErrorEventArgs : EventArgs
{
    public FatalErrorEventArgs(string error, Exception e)
    {
        ErrorString = error;
        ExceptionObject = e;
    }

    public FatalErrorEventArgs(string processName, string commandLine, string workingDirectory, string error, Exception ex, int? exitCode = null)
    {
        ProcessName = processName;
        CommandLine = commandLine;
        WorkingDirectory = workingDirectory;
        ErrorString = error;
        ExceptionObject = ex;
        ExitCode = exitCode;
    }

    public string CommandLine { get; } = string.Empty;
    public string ErrorString { get; }
    public Exception ExceptionObject { get; }
    public int? ExitCode { get; }
    public string ProcessName { get; } = string.Empty;
    public string WorkingDirectory { get; } = string.Empty;
}
