/*
 * WinHTTP session access types; each value equals the native constant noted beside it, so a plain
 * cast yields the native value.
 */
namespace MivoRia.Common.Interfaces.Core
{
   public enum WinHttpAccessType
   {
      DefaultProxy = 0, /* INTERNET_OPEN_TYPE_PRECONFIG */
      NoProxy = 1, /* INTERNET_OPEN_TYPE_DIRECT */
      NamedProxy = 3, /* INTERNET_OPEN_TYPE_PROXY */
      AutomaticProxy = 4, /* INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY */
   }
}
