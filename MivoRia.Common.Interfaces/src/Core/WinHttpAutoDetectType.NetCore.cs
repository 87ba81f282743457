/*
 * Both, 3, equals Dhcp (1) OR'd with DnsA (2).
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum WinHttpAutoDetectType
    {
        Dhcp = 1,

        DnsA = 2,

        Both = 3
    }
}
