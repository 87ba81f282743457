/*
 * Auto-proxy modes: detection and configuration URL use separate bits.
 */
namespace MivoRia.Common.Interfaces.Core
{
   public enum WinHttpAutoProxy
   {
      AutoDetect = 0x00000001,
      ConfigUrl = 0x00000002,
   }
}
