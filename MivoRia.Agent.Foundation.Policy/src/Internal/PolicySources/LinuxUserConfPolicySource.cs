/*
 * Linux policy source at priority 80 that reads the application's .conf file from a ".mivoria"
 * directory under the user's MyDocuments folder.
 */
using System;
using System.IO;

using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Platform;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    /// <summary>
    /// Policy source that reads the conf file in the user's folder.
    /// </summary>
    [PolicySourcePriority(PolicySourcePriority.Priority80)]
    [PolicySourcePlatform(PlatformType.Linux)]
    internal class LinuxUserConfPolicySource : LinuxConfPolicySourceBase
    {
        /// <summary>
        /// Computed once when the type is initialized; if GetFolderPath returns an empty string the
        /// path becomes "/.mivoria".
        /// </summary>
        private static readonly string ConfFileDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.AltDirectorySeparatorChar + ".mivoria";

        public LinuxUserConfPolicySource(string confFileDirOverridde = null)
            : base( confFileDirOverridde ?? ConfFileDir)
        {
        }
    }
}
