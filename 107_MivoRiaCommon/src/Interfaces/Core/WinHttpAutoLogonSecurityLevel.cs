/*
 * Auto-logon levels; Medium is 0, so an unset value means Medium.
 */
namespace MivoRia.Common.Interfaces.Core
{
   public enum WinHttpAutoLogonSecurityLevel
   {
      Low = 0x00000001,
      Medium = 0x00000000,
      High = 0x00000002,
   }
}
