/*
 * Byte-sized proxy modes numbered 0–3; the zero default is EnterpriseAgentProxy.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableProxyConfigType : byte
    {
        EnterpriseAgentProxy,
        Direct,
        Static,
        ProxyAutoConfig
    }
}
