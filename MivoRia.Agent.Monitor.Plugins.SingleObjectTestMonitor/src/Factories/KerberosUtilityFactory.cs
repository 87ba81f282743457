/*
 * Creates the Kerberos helper behind its interface and passes it the logger services; the helper's
 * constructor throws if no logger results.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories
{
    internal class KerberosUtilityFactory
    {
        public static IKerberosUtility Create(ILoggerServices loggerServices)
        {
            return new KerberosUtility(loggerServices);
        }
    }
}
