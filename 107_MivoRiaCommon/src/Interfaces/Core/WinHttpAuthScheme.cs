/*
 * WinHTTP authentication schemes; each scheme owns one bit, so schemes combine with OR, e.g. Basic
 * | Ntlm = 3, and None is zero.
 */
namespace MivoRia.Common.Interfaces.Core
{
   using System;

   [Flags]
   public enum WinHttpAuthScheme
   {
      None = 0,
      Basic = 0x00000001, /* WINHTTP_AUTH_SCHEME_BASIC */
      Ntlm = 0x00000002, /* WINHTTP_AUTH_SCHEME_NTLM */
      Passport = 0x00000004, /* WINHTTP_AUTH_SCHEME_PASSPORT */
      Digest = 0x00000008, /* WINHTTP_AUTH_SCHEME_DIGEST */
      Negotiate = 0x00000010, /* WINHTTP_AUTH_SCHEME_NEGOTIATE */
   }
}
