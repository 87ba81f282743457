/*
 * Selects whether credentials apply to the server (0) or the proxy (1).
 */
namespace MivoRia.Common.Interfaces.Core
{
   public enum WinHttpAuthTarget
   {
      Server = 0x00000000,
      Proxy = 0x00000001,
   }
}
