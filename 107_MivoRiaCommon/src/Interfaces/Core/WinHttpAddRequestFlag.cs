/*
 * Modifiers for adding WinHTTP request headers, held in high bits of a uint; Coalesce shares
 * 0x40000000 with CoalesceWithComma.
 */
namespace MivoRia.Common.Interfaces.Core
{
   using System;

   [Flags]
   [CLSCompliant(false)]
   public enum WinHttpAddRequestFlag : uint
   {
      AddIfNew = 0x10000000,
      Add = 0x20000000,
      CoalesceWithComma = 0x40000000,
      CoalesceWithSemicolon = 0x01000000,
      Coalesce = 0x40000000,
      Replace = 0x80000000,
   }
}
