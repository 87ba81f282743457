/*
 * Product feature bits in a 64-bit enum; EnforceAllocations is bit 53 (2^53), which lies beyond
 * the range of an int.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableProductFeatures : long
    {
        None                                                = 0x0000000000000000L,
        EnforceAllocations                                  = 0x0020000000000000L,
    }
}
