/*
 * Proxy config kinds stored in a byte: four implicit values 0 to 3, then PAC at 4 and TCP at 5.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableProxyConfigType : byte
    {
        EnterpriseAgentProxy,
        Direct,
        Static,
        ProxyAutoConfig,
        // members the BackEndDataObjects code (022/084) uses
        PAC = 4,
        TCP = 5
    }
}
