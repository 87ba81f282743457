/*
 * Builds a Kerberos session policy from a request URI and the test session policy. Kerberos is
 * switched on only when the configured scheme is exactly Negotiate, and then every field is filled
 * from the URI host, the KDC header and the test policy; otherwise only the flag is set, to false.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Net;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class KerberosSessionPolicyFactory : IKerberosSessionPolicyFactory
    {
        private const string KDC_HEADER = "cp-kerberos-kdc";
        private const string CONFIG_FILE_PREFIX = "krb5_config_";

        #region IKerberosSessionPolicyFactory
        public IKerberosSessionPolicy Create(Uri requestUri, ISnoMonitorTestSessionPolicy snoPolicy)
        {
            if (requestUri == null)
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            if (snoPolicy == null)
            {
                throw new ArgumentNullException(nameof(snoPolicy));
            }

            var httpDomain = requestUri.DnsSafeHost;
            // The KDC header is looked up at root host level for that domain, even when Kerberos
            // ends up switched off.
            var kerberosKDC = snoPolicy.GetHeaderValue(KDC_HEADER, HostLevel.Root, httpDomain);
            IKerberosSessionPolicy ksp = new KerberosSessionPolicy();

            // AuthenticationSchemes is a flags enum, and this is an exact comparison, so a
            // combination such as Negotiate with Basic leaves Kerberos off.
            if (snoPolicy.AuthenticationSchemes == AuthenticationSchemes.Negotiate)
            {
                ksp.DoKerberosAuthentication = true;
                ksp.TestDomain = httpDomain;
                ksp.KDC = kerberosKDC;
                ksp.Principal = snoPolicy.UserName.ToString();
                ksp.Password = snoPolicy.Password.ToString();
                // With UniqueId "abc", the files are krb5_config_abc.conf and
                // krb5_config_abc.cache in KerberosTempPath; they differ only in extension.
                ksp.ConfigFilePath = System.IO.Path.Combine(snoPolicy.KerberosTempPath,CONFIG_FILE_PREFIX + snoPolicy.UniqueId + ".conf");
                ksp.CacheFilePath  = System.IO.Path.Combine(snoPolicy.KerberosTempPath,CONFIG_FILE_PREFIX + snoPolicy.UniqueId + ".cache");
            }
            else
            {
                ksp.DoKerberosAuthentication = false;
            }

            return ksp;
        }
        #endregion
    }
}
