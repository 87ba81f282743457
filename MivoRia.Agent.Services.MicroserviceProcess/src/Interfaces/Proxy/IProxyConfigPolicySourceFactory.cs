/*
 * Creates the proxy config source that callers then ask for data.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
    public interface IProxyConfigPolicySourceFactory
    {
        IProxyConfigPolicySource Create();
    }
}
