/*
 * Linux policy source at priority 85 reading the application's .conf file from a per-application
 * subdirectory of /var/MivoRia/Agent/Services.
 */
using System.IO;

using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Object;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    [PolicySourcePriority(PolicySourcePriority.Priority85)]
    [PolicySourcePlatform(PlatformType.Linux)]
    internal class LinuxManagedConfPolicySource : LinuxConfPolicySourceBase
    {
        private const string ConfFileRoot = "/var/MivoRia/Agent/Services";

        /// <summary>
        /// Only null selects the default directory; an empty override is kept, and since
        /// Directory.Exists("") is false the source then yields no settings.
        /// </summary>
        public LinuxManagedConfPolicySource(string confFileDirOverride = null)
            : base(confFileDirOverride ?? GetManagedConfFileDir())
        {
        }

        private static string GetManagedConfFileDir()
        {
            var appName = ReflectionUtility.GetAssemblyDirectoryAndClassName().Item2;
            return Path.Combine(ConfFileRoot, appName);
        }
    }
}
