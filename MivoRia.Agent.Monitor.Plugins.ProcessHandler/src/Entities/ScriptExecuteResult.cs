/*
 * Carries the caller-facing result of a script run: the captured output text, a nullable exit code
 * and an error code string that stays null unless given. Create builds it, and With overwrites
 * only the non-null arguments on this same instance and returns it.
 */
namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities;

public class ScriptExecuteResult
{
    public uint? ScriptExitCode { get; private set; } = 1;
    public string CommandErrorCode { get; private set; }
    public string StdOutput { get; private set; }

    private ScriptExecuteResult()
    {
    }

    public static ScriptExecuteResult Create(string stdOutput, uint? exitCode, string commandErrorCode)
        => new ScriptExecuteResult { StdOutput = stdOutput, ScriptExitCode = exitCode, CommandErrorCode = commandErrorCode };

    public ScriptExecuteResult With(uint? scriptExitCode = null, string commandErrorCode = null, string stdOutput = null)
    {
        ScriptExitCode = scriptExitCode ?? ScriptExitCode;
        CommandErrorCode = commandErrorCode ?? CommandErrorCode;
        StdOutput = stdOutput ?? StdOutput;
        return this;
    }
}
