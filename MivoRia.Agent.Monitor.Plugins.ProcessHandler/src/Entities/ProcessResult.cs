/*
 * Holds the outcome of one process run: stderr, stdout, exit code and a timeout flag. The values
 * can be set only through Create or With, and With changes this same instance and returns it.
 */
namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities;

public class ProcessResult
{
    public uint? ScriptExitCode { get; private set; } = 1;
    public bool IsTimeout { get; private set; }
    public string StdOutput { get; private set; }
    public string StdError { get; private set; }

    private ProcessResult()
    {
    }

    public static ProcessResult Create(string stdError, string stdOutput, uint exitCode, bool isTimeout)
        => new ProcessResult { StdError = stdError, StdOutput = stdOutput, ScriptExitCode = exitCode, IsTimeout = isTimeout };

    /// <summary>
    /// Null arguments keep the current value, but isTimeout is always assigned, so leaving it out
    /// resets IsTimeout to false.
    /// </summary>
    public ProcessResult With(uint? scriptExitCode = null, bool isTimeout = false, string stdOutput = null, string stdError = null)
    {
        ScriptExitCode = scriptExitCode ?? ScriptExitCode;
        IsTimeout = isTimeout;
        StdOutput = stdOutput ?? StdOutput;
        StdError = stdError ?? StdError;
        return this;
    }
}
