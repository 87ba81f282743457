/*
 * Specializes the shared process runner for CLI test monitors. The process starts with no shell or
 * window, and all three standard streams are redirected. It receives its input as text on standard
 * input instead of as command-line arguments. Its run is bracketed by the base runner's keepalive
 * manager, which is started after launch and stopped after wrap-up.
 */
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Diagnostics;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal
{
    internal class GmProcessRunner : ProcessRunner
    {
        #region Constructors

        public GmProcessRunner(IProcessInfoProvider processInfo, ILoggerServices loggerServices)
            : base(processInfo, loggerServices)
        {
        }

        #endregion Constructors

        #region ProcessRunner Members

        protected override void StartProcess(Process process)
        {
            // The base start comes first, so the keepalive manager, if present, starts only after
            // the process has been started.
            base.StartProcess(process);

            _keepaliveManager?.Start();
        }

        protected override void InitializeProcessStartInfo(Process process, string executableFile)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            GeneralValidationHelper.VerifyArgument(executableFile, nameof(executableFile),
                GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

            // UseShellExecute has to be false for the standard stream redirection below to work.
            process.StartInfo = new ProcessStartInfo(executableFile)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
        }

        /// <summary>
        /// Nothing is passed as arguments; the executable gets all of its input through
        /// SendDataToProcessOnStdIn.
        /// </summary>
        protected override void SetArgumentData(Process _, string __)
        {
            // no op
        }

        protected override void SendDataToProcessOnStdIn(Process? process, string inputToMonitor)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            if (inputToMonitor == null)
            {
                throw new ArgumentNullException(nameof(inputToMonitor));
            }

            // Disposing the input writer closes the child's standard input after the single write,
            // so the monitor sees end of input.
            using (process.StandardInput)
            {
                process.StandardInput.Write(inputToMonitor);
            }
        }

        protected override (uint, bool) WrapupProcess(Process process, string uniqueLoggingId, CancellationToken cancellationToken)
        {
            // The manager is stopped only after the base wrap-up returns, and the base result is
            // passed back unchanged.
            var result = base.WrapupProcess(process, uniqueLoggingId, cancellationToken);
            _keepaliveManager?.Stop();

            return result;
        }
        #endregion ProcessRunner Members
    }
}
