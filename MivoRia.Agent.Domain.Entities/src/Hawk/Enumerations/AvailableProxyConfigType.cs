/*
 * Names proxy setting modes in one byte, with EnterpriseAgentProxy as the zero default.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    public enum AvailableProxyConfigType : byte
    {
        EnterpriseAgentProxy = 0,
        Direct = 1,
        Static = 2,
        ProxyAutoConfig = 3
    }
}
