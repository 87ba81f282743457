/*
 * Bit flags on a DNS trace, one bit each, so IsTcp | IsIPv6Allowed is 0x6 and each flag can be
 * tested on its own.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    [Flags]
    public enum DnsFlags : int
    {
        None                               = 0x00000000,
        IsFromDebugOnFailure               = 0x00000001,
        IsTcp                              = 0x00000002,
        IsIPv6Allowed                      = 0x00000004,
        IsDnssecDataAvailable              = 0x00000008,
    }
}
