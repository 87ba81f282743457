/*
 * Builds a CRL revocation checker from a test monitor host context.
 */
using System.Threading;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICrlCertRevocationCheckerFactory
    {
        ICrlCertRevocationChecker Create(ITestMonitorHostContext hostContext );
    }
}
