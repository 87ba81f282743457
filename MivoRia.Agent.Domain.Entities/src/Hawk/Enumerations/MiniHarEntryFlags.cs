/*
 * Bit flags on a mini HAR entry; each is one bit, so IsRoot | IsHttps is 5.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum MiniHarEntryFlags : int
    {
        None             = 0x00000000,
        IsRoot           = 0x00000001,
        IsBlockingScript = 0x00000002,
        IsHttps          = 0x00000004,
    }
}
