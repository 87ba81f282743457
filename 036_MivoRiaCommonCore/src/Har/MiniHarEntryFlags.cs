/*
 * Combinable bit flags; Default and Root are aliases for None and IsRoot.
 */
using System;

namespace MivoRia.Common.Core.Har
{
    [Flags]
    public enum MiniHarEntryFlags
    {
        None = 0,
        IsRoot = 1,
        IsBlockingScript = 2,
        IsHttps = 4,
        Default = None, Root = IsRoot, // names used by callers
    }
}
