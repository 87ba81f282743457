/*
 * Runs a command-line tool as a child process, feeds its input on standard input, and measures the
 * run with a CPU probe. It overrides steps of the base ProcessRunner: start info with redirected
 * streams, no command-line arguments, a keepalive tied to the process, and a wrap-up that takes
 * the exit code, timeout flag and CPU ticks from the probe. Per-process completion sources mark
 * the end of stdout and stderr, and wrap-up waits on them before detaching handlers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Entities;
using MivoRia.Agent.Diagnostics.CpuUsageProbe.Interfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    /// <summary>
    /// Implements the IProcessRunner interface and provides default 
    /// actions related to running a console application via System.Diagnostics.Process
    /// </summary>
    internal class GmProcessRunner : ProcessRunner, IGmProcessRunner
    {
        private readonly ICpuProbe _cpuProbe;
        /// <summary>
        /// Completed by the null-data event that marks end of stream, and recreated for every
        /// process in InitializeProcess.
        /// </summary>
        private TaskCompletionSource<bool>? _standardOutputCompleted;
        private TaskCompletionSource<bool>? _standardErrorCompleted;

        /// <summary>
        /// Reset at the start of RunWithMetrics and overwritten in the finally block of
        /// WrapupProcess.
        /// </summary>
        private TestExecutionMetrics? _executionMetrics;

        public GmProcessRunner(IProcessInfoProvider processInfo, ILoggerServices loggerServices, ICpuProbe cpuProbe) 
            : base(processInfo, loggerServices)
        {
            _cpuProbe = cpuProbe ?? throw new ArgumentNullException(nameof(cpuProbe));
        }

        public GmExecutionResult RunWithMetrics(string executableFile, string inputDataForProcess, string uniqueLoggingId, CancellationToken cancellationToken, Process process, IKeepaliveManager keepaliveManager)
        {
            _executionMetrics = TestExecutionMetrics.Create(null);
            // Arguments are evaluated left to right, so Run, including WrapupProcess, finishes
            // before _executionMetrics is read and the recorded metrics are what gets returned.
            return new GmExecutionResult(Run(executableFile, inputDataForProcess, uniqueLoggingId, cancellationToken, process, keepaliveManager), _executionMetrics);
        }

        protected override void StartProcess(Process process)
        {
            base.StartProcess(process);
            // The keepalive starts only once the process is running, and WrapupProcess stops it.
            _keepaliveManager?.Start();
        }
        
        protected override void InitializeProcessStartInfo(Process process, string executableFile)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            // VerifyArgument ensures !string.IsNullOrWhiteSpace(executableFile)
            GeneralValidationHelper.VerifyArgument(executableFile, nameof(executableFile), GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            // Standard input must be redirected for SendDataToProcessOnStdIn, and output and error
            // for the data-received events; no arguments are given because SetArgumentData does
            // nothing.
            process.StartInfo = new ProcessStartInfo(executableFile)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
        }

        protected override void InitializeProcess(Process process)
        {
            // RunContinuationsAsynchronously keeps continuations of these tasks off the thread
            // that raises the stream event.
            _standardOutputCompleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _standardErrorCompleted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            base.InitializeProcess(process);
            process.OutputDataReceived += MarkStandardOutputCompleted;
            process.ErrorDataReceived += MarkStandardErrorCompleted;
        }

        protected override void SetArgumentData(Process ignore1, string ignore2)
        {
            /* Left empty to override the base behavior that does not apply to the Gm process runner. */
        }

		protected override void SendDataToProcessOnStdIn(Process process, string inputToMonitor)
		{
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            if (inputToMonitor == null)
                throw new ArgumentNullException(nameof(inputToMonitor));

            // Disposing the writer closes the child's standard input, so the tool sees end of
            // input once the whole string is written.
            using (var inputStreamWriter = process.StandardInput)
            {
                inputStreamWriter.Write(inputToMonitor);
            }
		}

        protected override (uint, bool) WrapupProcess(Process process, string uniqueLoggingId, CancellationToken cancellationToken)
        {
            // These defaults are returned if the probe fails. For example, a probe exception on a
            // run whose token was not cancelled returns (1, false), with no CPU ticks and no wait
            // for output.
            uint exitCode = 1;
            bool isTimeout = cancellationToken.IsCancellationRequested;
            long? cpuTicks = null;
            bool probeCompleted = false;

            try
            {
                // The measurement is disposed when the try block ends, after its values have been
                // copied into locals.
                using var measurement = _cpuProbe.Capture(new CpuProbeContext(process, cancellationToken));
                var processExecution = measurement?.ProcessExecution;
                if (processExecution == null)
                    throw new InvalidOperationException("The CPU probe did not return process execution data.");

                exitCode = processExecution.ExitCode;
                isTimeout = processExecution.IsTimeout;
                // CpuTicks may be absent, leaving cpuTicks null while the exit code and timeout
                // still come from the probe.
                cpuTicks = measurement!.CpuTicks?.Value;
                probeCompleted = true;
            }
            catch (Exception ex)
            {
                // Any probe failure, including missing execution data, is logged as a warning and
                // not rethrown.
                _logger.Warn("[CpuProbe] Unable to complete the CTM process measurement [" + uniqueLoggingId + "].", ex);
            }
            finally
            {
                _executionMetrics = TestExecutionMetrics.Create(cpuTicks);

                // The wait uses CancellationToken.None and has no bound, so it happens only when
                // the probe completed and the run did not time out. It ensures all output has been
                // read before the handlers are detached.
                if (probeCompleted && !isTimeout)
                {
                    Task.WaitAll(new[]
                    {
                        _standardOutputCompleted!.Task,
                        _standardErrorCompleted!.Task
                    }, CancellationToken.None);
                }

                // Handlers are detached only after both streams have ended, or after a timeout or a failed probe.
                DetachProcessOutputHandlers(process);
                process.OutputDataReceived -= MarkStandardOutputCompleted;
                process.ErrorDataReceived -= MarkStandardErrorCompleted;
                _keepaliveManager?.Stop();
            }

            return (exitCode, isTimeout);
        }

        /// <summary>
        /// Removes the base runner's line handlers, as the base WrapupProcess does after its wait.
        /// </summary>
        private void DetachProcessOutputHandlers(Process process)
        {
            process.OutputDataReceived -= OutputDataReceivedHandler;
            process.ErrorDataReceived -= ErrorDataReceivedHandler;
        }

        private void MarkStandardOutputCompleted(object sender, DataReceivedEventArgs args)
        {
            // The process raises a final event with null Data when the stream closes, and
            // TrySetResult tolerates a repeat of it.
            if (args.Data == null)
            {
                _standardOutputCompleted?.TrySetResult(true);
            }
        }

        private void MarkStandardErrorCompleted(object sender, DataReceivedEventArgs args)
        {
            if (args.Data == null)
            {
                _standardErrorCompleted?.TrySetResult(true);
            }
        }
    }
}
