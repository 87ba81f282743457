/*
 * Builds test monitor capabilities from a base test and its proxy settings.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
    public interface ITestMonitorCapabilitiesFactory
    {
        ITestMonitorCapabilities Create(IBaseTest test, IProxySettings proxySettings);
    }
}
