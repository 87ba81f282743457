/*
 * Holds the settings for one Kerberos session; KerberosSessionPolicyFactory fills it, and
 * KerberosSession.Authenticate reads its principal, password, test domain and KDC. No property
 * checks its value.
 */
using System.IO.Abstractions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class KerberosSessionPolicy : IKerberosSessionPolicy
    {
        #region IKerberosSessionPolicy
        /// <summary>
        /// When the factory sets this false, it leaves every other property null.
        /// </summary>
        public bool DoKerberosAuthentication { get; set; }

        public string CacheFilePath { get; set; }

        public string ConfigFilePath { get; set; }

        public string KDC { get; set; }

        public string Principal { get; set; }

        public string Password { get; set; }

        public string TestDomain { get; set; }
        #endregion
    }
}
