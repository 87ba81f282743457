/*
 * Bit flags that can be combined. BypassProxyCache and Refresh share 0x100, so setting either one
 * sets both names' bit.
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    [Flags]
    public enum WinHttpFlags
    {
        Async = 0x10000000,

        Secure = 0x00800000,

        EscapePercent = 0x00000004,

        NullCodePage = 0x00000008,

        BypassProxyCache = 0x00000100,

        Refresh = 0x00000100,

        EscapeDisable = 0x00000040,

        EscapeDisableQuery = 0x00000080
    }
}
