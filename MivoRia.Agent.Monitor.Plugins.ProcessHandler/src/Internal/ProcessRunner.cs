/*
 * Starts an executable with redirected stdout and stderr, collects each line as it arrives and
 * waits for exit or cancellation. Every Run overload goes through Execute, which fixes the order:
 * clear the instance builders, build StartInfo, apply environment variables and arguments, attach
 * handlers, start and begin async reads, write stdin, then WrapupProcess. Each stage is virtual so
 * subclasses can replace it. The capped Run overload also installs per-call delegates that copy
 * lines into size-limited builders. WrapupProcess turns cancellation, an unfinished wait or a
 * known kill exit code into the timeout flag.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Enumerations;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Windows;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ProcessResult = MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities.ProcessResult;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;

/// <summary>
/// Holds per-run state in fields (builders, handlers, keepalive), so one instance should not run
/// processes concurrently. _stdOutputBuilder and _stdErrorBuilder are cleared at the start of
/// each run on the same instance.
/// </summary>
public class ProcessRunner : IProcessRunner
{
    protected delegate void StdErrReceivedHandler(string line);
    /// <summary>
    /// Marker placed between the stdout and stderr parts of the capped result; it is added only
    /// when the stderr text is non-empty.
    /// </summary>
    protected const string StdError = "\nSTDERR\n";
    protected delegate void StdOutReceivedHandler(string line);
    protected readonly IProcessInfoProvider _processInfo;
    protected readonly IStringParser _stringParser;
    protected readonly ILog _logger;
    /// <summary>
    /// Optional per-line hooks, set only by the capped Run overload; the data handlers call them
    /// before appending to the instance builders.
    /// </summary>
    protected StdOutReceivedHandler _stdOutReceivedHandler;
    protected StdErrReceivedHandler _stdErrReceivedHandler;
    protected CancellationToken _cancellationToken;
    /// <summary>
    /// Receive every line of the current run without a limit; Execute clears them before each start
    /// and copies them into the ProcessResult.
    /// </summary>
    protected StringBuilder _stdOutputBuilder = new StringBuilder();
    protected StringBuilder _stdErrorBuilder = new StringBuilder();
    protected IKeepaliveManager _keepaliveManager = null;

    public ProcessRunner(IProcessInfoProvider processInfo, ILoggerServices loggerServices)
    {
        // A null processInfo is allowed; InitializeProcessStartInfo then falls back to a default
        // start info that runs the file directly.
        _stringParser = new StringUtility();
        _processInfo = processInfo;
        // Throws ArgumentNullException both when loggerServices is null and when it returns no
        // logger.
        _logger = loggerServices?.GetLogger(GetType()) ??
            throw new ArgumentNullException(nameof(loggerServices));
    }

    public ScriptExecuteResult Run(string executableFile,
                                    string inputDataForProcess,
                                    IReadOnlyDictionary<string, string> envVariableDictionary,
                                    int maxStdOutCaptureResultLength,
                                    int maxStdErrCaptureResultLength,
                                    int minStdOutCaptureFromTailLength,
                                    int minStdErrCaptureFromTailLength,
                                    string uniqueLoggingId,
                                    CancellationToken cancellationToken)
    {
        string errorCode = null;
        // The capacity of three times the limit acts as the crop trigger in the line handlers; a
        // negative limit makes the StringBuilder constructor throw.
        var stdOutBuilder = new StringBuilder(capacity: maxStdOutCaptureResultLength * 3);
        var stdErrBuilder = new StringBuilder(capacity: maxStdErrCaptureResultLength * 3);
        SetDelegateForStdOutAndStdErr(stdOutBuilder, stdErrBuilder, maxStdOutCaptureResultLength, maxStdErrCaptureResultLength,
            minStdOutCaptureFromTailLength, minStdErrCaptureFromTailLength);

        var processResult = Execute(uniqueLoggingId, executableFile, inputDataForProcess, envVariableDictionary, cancellationToken);

        // The limited builder is empty only if no line came through the delegate; the unbounded
        // instance output is then used instead.
        if (stdOutBuilder.Length <= 0)
            _ = stdOutBuilder.Append(processResult.StdOutput);

        if (stdErrBuilder.Length <= 0)
            _ = stdErrBuilder.Append(processResult.StdError);

        // Final crop to the limit keeps the first max−minTail and the last minTail characters. For
        // example, max 100 and minTail 20 on 250 characters keeps characters 0–79 and 230–249.
        var peekStdOut = _stringParser.AddEllipsis(stdOutBuilder, maxStdOutCaptureResultLength, minStdOutCaptureFromTailLength);
        var peekStdErr = _stringParser.AddEllipsis(stdErrBuilder, maxStdErrCaptureResultLength, minStdErrCaptureFromTailLength);

        if (peekStdErr.Length > 0)
            peekStdOut += StdError + peekStdErr;

        // Only the timeout flag sets an error code; a non-zero exit code alone leaves it null.
        if (processResult.IsTimeout)
            errorCode = "cp-shell.results.error.command-timeout";

        return ScriptExecuteResult.Create(peekStdOut, processResult.ScriptExitCode, errorCode);
    }

    public string Run(string executableFile,
                      string inputDataForProcess,
                      string uniqueLoggingId,
                      CancellationToken cancellationToken)
    {
        // Throws before any process is created if cancellation is already requested.
        cancellationToken.ThrowIfCancellationRequested();
        var processResult = Execute(uniqueLoggingId, executableFile, inputDataForProcess, null, cancellationToken);

        if (!string.IsNullOrWhiteSpace(processResult.StdError))
            _logger.Debug($"{nameof(ProcessRunner)}.{nameof(Run)}: [{uniqueLoggingId}] Process STDERR : {processResult.StdError}");

        // A timeout, which also covers cancellation and a kill exit code, surfaces as
        // OperationCanceledException, and the collected stdout is not returned.
        if (processResult.IsTimeout)
            throw new OperationCanceledException();

        return processResult.StdOutput;
    }

    public string Run(string executableFile,
                      string inputDataForProcess,
                      string uniqueLoggingId,
                      CancellationToken cancellationToken,
                      Process process,
                      IKeepaliveManager keepaliveManager)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Kept on the instance, replacing any manager from an earlier call.
        _keepaliveManager = keepaliveManager;
        // The caller's process is used as given and is not disposed here, so the caller owns its
        // lifetime.
        var processResult = Execute(uniqueLoggingId, executableFile, inputDataForProcess, null, cancellationToken, process);

        if (!string.IsNullOrWhiteSpace(processResult.StdError))
            _logger.Debug($"{nameof(ProcessRunner)}.{nameof(Run)}: [{uniqueLoggingId}] Process STDERR : {processResult.StdError}");

        if (processResult.IsTimeout)
            throw new OperationCanceledException();

        return processResult.StdOutput;
    }

    private ProcessResult Execute(string uniqueLoggingId, string executableFile, string inputToProcess, IReadOnlyDictionary<string, string> envVariableDictionary, CancellationToken cancellationToken)
    {
        // The process created here is disposed when Execute returns, after WrapupProcess has
        // detached the handlers.
        using (var process = CreateProcess())
        {
            _ = _stdOutputBuilder.Clear();
            _ = _stdErrorBuilder.Clear();
            // StartInfo is replaced as a whole, so environment variables and arguments must be
            // applied after this call, not before.
            InitializeProcessStartInfo(process, executableFile);
            SetProcessEnvVariables(process, envVariableDictionary);

            // The input string becomes the command-line arguments, replacing the Arguments value
            // that StartInfo held until now.
            SetArgumentData(process, inputToProcess);
            // Handlers must be attached before StartProcess begins the async reads, or early lines
            // would be missed.
            InitializeProcess(process);

            StartProcess(process);

            // Runs after start because stdin exists only once the process is running; the base
            // implementation writes nothing.
            SendDataToProcessOnStdIn(process, inputToProcess);

            var (exitCode, isTimeout) = WrapupProcess(process, uniqueLoggingId, cancellationToken);

            return ProcessResult.Create(_stdErrorBuilder.ToString(), _stdOutputBuilder.ToString(), exitCode, isTimeout);
        }
    }

    private ProcessResult Execute(string uniqueLoggingId, string executableFile, string inputToProcess, IReadOnlyDictionary<string, string> envVariableDictionary, CancellationToken cancellationToken, Process process)
    {
        // Same sequence as the other Execute, but the caller's process is neither created nor
        // disposed here.
        _ = _stdOutputBuilder.Clear();
        _ = _stdErrorBuilder.Clear();
        InitializeProcessStartInfo(process, executableFile);
        SetProcessEnvVariables(process, envVariableDictionary);

        SetArgumentData(process, inputToProcess);
        InitializeProcess(process);

        StartProcess(process);

        SendDataToProcessOnStdIn(process, inputToProcess);

        var (exitCode, isTimeout) = WrapupProcess(process, uniqueLoggingId, cancellationToken);

        return ProcessResult.Create(_stdErrorBuilder.ToString(), _stdOutputBuilder.ToString(), exitCode, isTimeout);
    }

    private void KillProcess(Process process, string uniqueLoggingId)
    {
        _logger.Info($"{nameof(ProcessRunner)}.{nameof(KillProcess)}: [{uniqueLoggingId}] Cancellation token requested. Killing the process: name={process.ProcessName}, id={process.Id}");
        // Killing the whole tree also ends children started through a shell, such as the command
        // run by cmd /c.
        process.Kill(entireProcessTree: true);
    }

    private void SetDelegateForStdOutAndStdErr(
            StringBuilder stdOutBuilder,
            StringBuilder stdErrBuilder,
            int maxStdOutCaptureResultLength,
            int maxStdErrCaptureResultLength,
            int minStdOutCaptureFromTailLength,
            int minStdErrCaptureFromTailLength
        )
    {
        _stdOutReceivedHandler = (string line) =>
        {
            // Cropping is triggered by capacity, not by the limit. At max 100 and minTail 20, the
            // builder reaches 300 characters before it is cut back to its first 80 and last 20,
            // and then the new line is appended.
            if (stdOutBuilder.Length + line.Length > stdOutBuilder.Capacity)
                _stringParser.CropHeadTail(stdOutBuilder, maxStdOutCaptureResultLength, minStdOutCaptureFromTailLength);

            _ = stdOutBuilder.AppendLine(line);
        };

        _stdErrReceivedHandler = (string line) =>
        {
            if (stdErrBuilder.Length + line.Length > stdErrBuilder.Capacity)
                _stringParser.CropHeadTail(stdErrBuilder, maxStdErrCaptureResultLength, minStdErrCaptureFromTailLength);

            _ = stdErrBuilder.AppendLine(line);
        };
    }

    protected virtual Process CreateProcess()
    {
        // EnableRaisingEvents lets the Exited event fire; a subclass may return a preconfigured
        // process instead.
        var process = new Process()
        {
            EnableRaisingEvents = true
        };

        return process;
    }

    protected virtual void InitializeProcessStartInfo(Process process, string executableFile)
    {
        if (_processInfo != null)
        {
            // The provider's arguments are left empty here because SetArgumentData sets them
            // later.
            process.StartInfo = _processInfo.GetProcessInfo(executableFile, "");
        }
        else
        {
            // The redirect flags are required by BeginOutputReadLine and BeginErrorReadLine, which
            // throw InvalidOperationException without them.
            process.StartInfo = new ProcessStartInfo(executableFile)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
        }
    }

    protected virtual void SetProcessEnvVariables(Process process, IReadOnlyDictionary<string, string> envVariableDictionary)
    {
        if (envVariableDictionary != null)
        {
            foreach (var envVariable in envVariableDictionary)
            {
                // The indexer overwrites a key already present, including one inherited from the
                // agent's environment.
                process.StartInfo.EnvironmentVariables[envVariable.Key] = envVariable.Value;
            }
        }
    }

    protected virtual void InitializeProcess(Process process)
    {
        process.OutputDataReceived += OutputDataReceivedHandler;
        process.ErrorDataReceived += ErrorDataReceivedHandler;
    }

    protected virtual void StartProcess(Process process)
    {
        process.Start();
        // Async line reading can begin only after Start; lines then arrive through the handlers on
        // background threads.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    protected virtual void SetArgumentData(Process process, string argument)
    {
        process.StartInfo.Arguments = argument;
    }

    /// <summary>
    /// Extension point for subclasses that feed input through stdin; the base runner passes input
    /// only as arguments.
    /// </summary>
    protected virtual void SendDataToProcessOnStdIn(Process ignore1, string ignore2)
    {
    }

    protected virtual (uint exitCode, bool isTimeout) WrapupProcess(Process process, string uniqueLoggingId, CancellationToken cancellationToken)
    {
        // Starts at 1 and stays 1 when the process has not exited and so has no readable exit
        // code.
        uint exitCode = 1;
        bool isTimeout = false;
        // While this registration is live, cancelling the token kills the process tree on the
        // cancelling thread. The registration is removed at the end of this block.
        using (var cancellationRegistration = cancellationToken.Register(() =>
        KillProcess(process, uniqueLoggingId)))
        {
            // int.MaxValue milliseconds is about 24.8 days, so this branch is reached only by an
            // extremely long run, which is then killed and marked as a timeout.
            if (!process.WaitForExit(int.MaxValue))
            {
                if (!process.HasExited)
                {
                    KillProcess(process, uniqueLoggingId);
                    isTimeout = true;
                }
            }

            // Any cancellation marks the run as a timeout, even one requested after the process
            // had already exited.
            if (cancellationToken.IsCancellationRequested)
            {
                _logger.Info($"WrapupProcess: [{uniqueLoggingId}] Cancellation Token requested!!!");
                isTimeout = true;
            }

            _logger.Info($"{nameof(ProcessRunner)}.{nameof(WrapupProcess)}: [{uniqueLoggingId}] Process ExitCode: {process.ExitCode}, Process Exited: {process.HasExited}");

            // Exit codes 137 or 139 (Linux) and -1 (Windows) count as killed, so a script that
            // exits with 137 on its own is also reported as a timeout.
            if (Enum.IsDefined(typeof(ProcessKilledExitErrorCodeLinux), process.ExitCode) ||
                Enum.IsDefined(typeof(ProcessKilledExitErrorCodeWindows), process.ExitCode))
            {
                //If your exit without errors i.e exit code is 0 or any positive number < 256 but not 137 or 139, just ignore this scenario.
                //Exit() function may throw an InvalidOperationException, and this indicates that we wanted to kill it anyway before the script exited
                isTimeout = true;
            }

            try
            {
                if (process.HasExited)
                    exitCode = (uint)Math.Abs(process.ExitCode);
            }
            catch (InvalidOperationException)
            {
                _logger.Warn($"{nameof(ProcessRunner)}.{nameof(WrapupProcess)}: [{uniqueLoggingId}] Process had not exited: {process.ProcessName}");
            }
        }

        // The parameterless WaitForExit also waits for the redirected streams to reach end of
        // file, so the last lines are in the builders before Execute reads them. It is skipped
        // after a kill.
        if (!isTimeout)
            process.WaitForExit();

        // Detached so that a caller-owned process outliving this call no longer writes into this
        // runner's builders.
        process.OutputDataReceived -= OutputDataReceivedHandler;
        process.ErrorDataReceived -= ErrorDataReceivedHandler;

        return (exitCode, isTimeout);
    }    

    protected void OutputDataReceivedHandler(object sender, DataReceivedEventArgs line)
    {
        // Null Data marks the end of a stream and is ignored.
        if (line.Data != null)
        {
            // Each line goes to the optional capped hook and is also always appended to the
            // unbounded instance builder.
            _stdOutReceivedHandler?.Invoke(line.Data);
            _ = _stdOutputBuilder.AppendLine(line.Data);
        }
    }

    protected void ErrorDataReceivedHandler(object sender, DataReceivedEventArgs line)
    {
        if (line.Data != null)
        {
            _stdErrReceivedHandler?.Invoke(line.Data);
            _ = _stdErrorBuilder.AppendLine(line.Data);
        }
    }
}
