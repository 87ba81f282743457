/*
 * Defines a factory that turns a proxy configuration policy into proxy settings.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
  public interface IProxySettingsFactory
  {
    IProxySettings Create( IProxyConfigPolicy proxyConfigPolicy );
  }
}
