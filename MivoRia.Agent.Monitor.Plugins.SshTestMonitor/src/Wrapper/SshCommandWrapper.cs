/*
 * Runs one command over an existing SSH client and records its timing, exit status and output on
 * the metrics. The command starts asynchronously and is waited on for at most the policy's step
 * time. An empty command, a timeout or any text on the error stream is raised as an SSH.NET
 * exception; a timeout leaves no metrics written, while error text is raised only after timing,
 * status and output are stored.
 */
using System;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Factories;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Wrapper
{
    internal class SshCommandWrapper : ISshCommandWrapper
    {
        private String           _commandText;
        private ISshClient       _sshClient; 
        private SshMonitorTestSessionPolicy _sshPolicy;
        private ITimingProvider  _timingProvider;

        private readonly string SshCommandInvalid   = "ssh-command-invalid";
        private readonly string SshCommandTimedOut  = "ssh-command-timed-out";
        
        public SshCommandWrapper(String commandText, ISshClient sshClient, SshMonitorTestSessionPolicy sshPolicy, ITimingProvider timingProvider)
        {
            _commandText    = commandText;
            _sshClient      = sshClient; 
            _sshPolicy      = sshPolicy;
            _timingProvider = timingProvider;
        }
        

        // Since we're using a wrapper around the SShCommand and the only way to get the wrapped objects, just abstracted them within the wrapper class
        public void ExecuteSshCommand(SshMetrics currentMetric)
        {
            if (string.IsNullOrEmpty(_commandText)) {
                throw new global::Renci.SshNet.Common.SshException(SshCommandInvalid);
            }

            // Disposed when this block exits, including on the timeout throw.
            using (var result = _sshClient.CreateCommand(_commandText))
            {

                var beginCommandExecutionTime = _timingProvider.GetTimestamp();
                var asyncResult = result.BeginExecute();
                
                // The wait limit is MaximumStepTime times 1000 ms, so 20 gives 20000 ms; on expiry
                // no timing or status is written.
                if(!asyncResult.AsyncWaitHandle.WaitOne((Int32) _sshPolicy.MaximumStepTime * 1000))
                {
                    throw new global::Renci.SshNet.Common.SshOperationTimeoutException(SshCommandTimedOut);
                }

                result.EndExecute(asyncResult);

                // Spans from just before BeginExecute to after EndExecute, so it includes the wait
                // above.
                var commandExecutionTime = new MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame(beginCommandExecutionTime, _timingProvider.GetTimestamp());
                currentMetric.CommandExecutionTiming = commandExecutionTime;
                currentMetric.CommandExecutionReturnCode = result.ExitStatus; // If command is OK, the return value is 0
                
                if (result != null && !string.IsNullOrEmpty(result.Result))
                {
                    // Drops the output's last character, so "ok\n" becomes "ok"; the byte count
                    // uses the policy encoding on that trimmed text.
                    var resultString = result.Result.Substring(0, result.Result.Length - 1);
                    currentMetric.CommandExecutionResultText = resultString;
                    currentMetric.CommandExecutionResultBytes = _sshPolicy.EncodingType.GetByteCount(resultString.ToCharArray());

                }
                // Checked last, so a command with error output still has its timing, exit status
                // and output recorded before the exception.
                if (!string.IsNullOrEmpty(result.Error)) {
                    throw new global::Renci.SshNet.Common.SshException(result.Error);
                }
            }
        }
    }
}
