/*
 * Abstract base for platform Wi-Fi readers. It declares the three IWifiDataProvider operations and
 * provides RunExternalCommand, which starts a command-line tool and collects its standard output.
 * The command gets up to the policy's timeout to finish and is killed if it runs longer. Any
 * failure is logged and gives null instead of output.
 */
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace MivoRia.Agent.Monitor.Plugins.WifiTestMonitor
{
    internal abstract class WifiDataProvider : IWifiDataProvider
    {
        public WifiDataProvider(ILog log, MonitorTestSessionPolicy policy)
        {
            _log = log;
            _policy = policy;
        }
        public abstract bool IsWifiNetworkInterfaceExists();
        public abstract bool IsConnectedToWifi();
        public abstract Tuple<WifiMetrics, string, List<string>> GatherWifiData();
        public string RunExternalCommand(string fileName, string arguments)
        {
            // Output lines are appended with no separator, so the lines "a" and "b" come back as
            // "ab".
            var outstr = new System.Text.StringBuilder();
            var info = new ProcessStartInfo();

            try
            {
                using (var process = new Process())
                {
                    process.EnableRaisingEvents = true;
                    process.StartInfo = info;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;
                    info.FileName = fileName;
                    info.Arguments = arguments;
                    info.RedirectStandardOutput = true;
                    // Called asynchronously for each line; Data is null when the stream ends, so
                    // that call is skipped.
                    process.OutputDataReceived += (object sender, DataReceivedEventArgs line) => {
                        if ((line.Data != null))
                            outstr.Append(line.Data);
                    };

                    process.Start();
                    process.BeginOutputReadLine();

                    // With the default policy this waits up to 5000 ms.
                    if (process.WaitForExit((int)_policy.ProcessExitWaitTimeout))
                    {
                        // The untimed wait lets the asynchronous output handlers finish before the
                        // collected text is read.
                        process.WaitForExit();
                    }
                    else
                    {
                        // On timeout, whatever output arrived before the kill is still returned.
                        try
                        {
                            process.Kill();
                        }
                        catch (InvalidOperationException)
                        {
                            // The process exited between the timed wait and Kill.
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Callers must treat null, meaning the command failed to run, differently from an
                // empty string, meaning it produced no output.
                _log.Warn(GetType().Name + ".RunExternalCommand - Error while running the command " + fileName + " with arguments " + string.Format("{0}{1}{2}", arguments, Environment.NewLine, exp).ToString(CultureInfo.InvariantCulture));
                return null;
            }
            return outstr.ToString();
        }

        private ILog _log;
        private MonitorTestSessionPolicy _policy;
    }
}
