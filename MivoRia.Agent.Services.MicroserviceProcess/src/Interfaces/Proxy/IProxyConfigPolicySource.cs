/*
 * Contract for a component that loads proxy settings when asked.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
    public interface IProxyConfigPolicySource
    {
        void RequestProxyConfigData();
    }
}
