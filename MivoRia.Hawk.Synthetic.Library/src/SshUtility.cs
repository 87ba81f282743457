using System;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.Profiles;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Runs the SSH and shell-script tests through the agent's SSH (SSH.NET) and custom-script
    /// monitor plug-ins and maps their metrics back into the legacy SshData record. The test's
    /// post data is the command (SSH) or the script's JSON settings (shell script).
    /// </summary>
    public static class SshUtility
    {
        private const string ParameterDefaultPort = "SshUtilityDefaultPort";
        private const string ParameterDefaultPortDescription = "Specifies the SSH port used when the test's URL has none.";
        private static readonly ConfigParameterIntegerLimits ParameterDefaultPortLimits = new ConfigParameterIntegerLimits(22, 1, 65535);

        private static int _defaultPort = ParameterDefaultPortLimits.DefaultInt;

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            var param = new ConfigParameter(ParameterDefaultPort, ParameterDefaultPortDescription, ParameterDefaultPortLimits);
            param.OnSetValue += (sender, e) => _defaultPort = ((ConfigParameter)sender).ValueInt;
            parameters.Add(param);
        }

        /// <summary>
        /// "ssh://host[:port]" or a bare host; never throws, a failure gives an SshData with the
        /// error code.
        /// </summary>
        public static SshData Ssh(SyntheticNodeTest test, Logger log)
        {
            try
            {
                string url = test.Url ?? string.Empty;
                int index = url.IndexOf("://", StringComparison.Ordinal);
                var builder = new UriBuilder("cp-ssh://" + (index >= 0 ? url.Substring(index + 3) : url));
                if (builder.Port <= 0)
                {
                    builder.Port = _defaultPort;
                }

                IMetricItem metric = Run(builder.Uri, test);
                return new SshDataMetricConverter().Convert(metric, null, null);
            }
            catch (UriFormatException ex)
            {
                log?.Exception(ex);
                return new SshData { ErrorCode = AvailableSshErrorCode.UrlFailure };
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
                return new SshData { ErrorCode = AvailableSshErrorCode.Exception };
            }
        }

        /// <summary>
        /// Runs the test's script on this machine; never throws.
        /// </summary>
        public static SshData ShellScript(SyntheticNodeTest test, Logger log)
        {
            try
            {
                IMetricItem metric = Run(new Uri("cp-shell://localhost"), test);
                return new CustomDataMetricConverter().Convert(metric, null, null);
            }
            catch (Exception ex)
            {
                log?.Exception(ex);
                return new SshData { ErrorCode = AvailableSshErrorCode.ScriptRuntimeError };
            }
        }

        private static IMetricItem Run(Uri url, SyntheticNodeTest test)
        {
            ITestResults results = TemporaryManualContainerSingleton.Instance.TestDirector.TemporaryDirectDispatchTest(url, new SshTestMonitorCapabilities(test));
            return results.MonitorResults.First().StepResults.First().Metrics.First();
        }

        private class SshTestMonitorCapabilities : TestMonitorCapabilities
        {
            public SshTestMonitorCapabilities(SyntheticNodeTest test)
                : base(test)
            {
            }
        }
    }
}
