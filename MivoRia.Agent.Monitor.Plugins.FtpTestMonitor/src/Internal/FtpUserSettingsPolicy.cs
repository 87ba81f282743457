/*
 * Exposes typed FTP user settings that are read from the string values of the global monitor
 * policy.
 */
using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Tools;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal
{
    internal class FtpUserSettingsPolicy : IFtpUserSettingsPolicy
    {
        protected ITestMonitorPolicy GlobalPolicy;

        public FtpUserSettingsPolicy(ITestMonitorPolicy globalPolicy)
        {
            GlobalPolicy = globalPolicy;
        }

        public int? RegexTimeout
        {
            get
            {
                int? value = null;
                // Reads the RegexTimeout entry on every access. A null value or one that is not an
                // integer, such as "1.5", gives null rather than an exception.
                if (int.TryParse(GlobalPolicy["RegexTimeout"], out var timeout))
                {
                    value = timeout;
                }
                return value;
            }
        }
    }
}
