/*
 * Builds a Kerberos session policy for one request URI from the test session policy.
 */
using System;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface IKerberosSessionPolicyFactory
    {
        IKerberosSessionPolicy Create(Uri requestUri, ISnoMonitorTestSessionPolicy snoMonitorTestSessionPolicy);
    }
}
