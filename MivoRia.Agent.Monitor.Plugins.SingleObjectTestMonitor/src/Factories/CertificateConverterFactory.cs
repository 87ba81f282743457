/*
 * Builds a certificate converter from the given logger services; each call returns a new
 * CertificateConverter behind the ICertificateConverter interface.
 */
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Factories;

internal class CertificateConverterFactory
{
    public static ICertificateConverter Create(ILoggerServices loggerServices)
    {
        return new CertificateConverter(loggerServices);
    }
}
