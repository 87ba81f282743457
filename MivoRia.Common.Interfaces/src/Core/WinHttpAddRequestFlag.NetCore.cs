/*
 * Bit flags that can be combined with |. Coalesce and CoalesceWithComma share 0x40000000, so
 * either name sets the same bit.
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// WinHttp add request header flags
    /// </summary>
    [Flags]
    public enum WinHttpAddRequestFlag : uint
    {
        AddIfNew = 0x10000000,

        Add = 0x20000000,

        CoalesceWithComma = 0x40000000,

        CoalesceWithSemicolon = 0x1000000,

        Coalesce = 0x40000000,

        Replace = 0x80000000
    }
}
