/*
 * Byte-sized flag set; bit 0 lets a TCP trace route fall back to ICMP.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableEndpointTestBitFlags : byte
    {
        None            = 0,
        TcpTraceRouteFallbackToIcmp = 0b_0001,
    }
}
