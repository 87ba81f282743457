/*
 * Linux policy source at priority 10 that reads the application's .conf file from /etc/mivoria.d
 * unless a directory override is given.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    /// <summary>
    /// Policy source that reads the system-wide conf file.
    /// </summary>
    [PolicySourcePriority(PolicySourcePriority.Priority10)]
    [PolicySourcePlatform(PlatformType.Linux)]
    internal class LinuxSystemConfPolicySource : LinuxConfPolicySourceBase
    {

        private const string ConfFileDir = "/etc/mivoria.d";
        /// <summary>
        /// Only a null argument falls back to ConfFileDir.
        /// </summary>
        public LinuxSystemConfPolicySource(string confFileDirOverridde = null)
            : base(confFileDirOverridde ?? ConfFileDir)
        {
        }
    }
}
