/*
 * Proxy auto-detection sources; Both is 3, which is Dhcp and DnsA combined.
 */
namespace MivoRia.Common.Interfaces.Core
{
   public enum WinHttpAutoDetectType
   {
      Dhcp = 0x00000001,
      DnsA = 0x00000002,
      Both = 0x00000003
   }
}
