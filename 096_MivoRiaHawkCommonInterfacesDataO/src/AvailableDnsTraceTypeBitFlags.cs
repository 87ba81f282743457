/*
 * Set of DNS record types held in a 64-bit long, one bit per type, so several types can be
 * requested together with a bitwise OR.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableDnsTraceTypeBitFlags : long
    {
        None    = 0,
        /// <summary>
        /// Bit n stands for DNS type code n+1: A (1) is bit 0, AAAA (28) is bit 27 and HIP (55) is
        /// bit 54, which leaves bits 51–53 without a name.
        /// </summary>
        A       = 1L << 0,
        NS      = 1L << 1,
        MD      = 1L << 2,
        MF      = 1L << 3,
        CNAME   = 1L << 4,
        SOA     = 1L << 5,
        MB      = 1L << 6,
        MG      = 1L << 7,
        MR      = 1L << 8,
        NULL    = 1L << 9,
        WKS     = 1L << 10,
        PTR     = 1L << 11,
        HINFO   = 1L << 12,
        MINFO   = 1L << 13,
        MX      = 1L << 14,
        TXT     = 1L << 15,
        RP      = 1L << 16,
        AFSDB   = 1L << 17,
        X25     = 1L << 18,
        ISDN    = 1L << 19,
        RT      = 1L << 20,
        NSAP    = 1L << 21,
        NSAPPTR = 1L << 22,
        SIG     = 1L << 23,
        KEY     = 1L << 24,
        PX      = 1L << 25,
        GPOS    = 1L << 26,
        AAAA    = 1L << 27,
        LOC     = 1L << 28,
        NXT     = 1L << 29,
        EID     = 1L << 30,
        NIMLOC  = 1L << 31,
        /// <summary>
        /// The 1L keeps the shift 64-bit; an int 1 &lt;&lt; 32 would shift by 0 and yield 1,
        /// colliding with A.
        /// </summary>
        SRV     = 1L << 32,
        ATMA    = 1L << 33,
        NAPTR   = 1L << 34,
        KX      = 1L << 35,
        CERT    = 1L << 36,
        A6      = 1L << 37,
        DNAME   = 1L << 38,
        SINK    = 1L << 39,
        OPT     = 1L << 40,
        APL     = 1L << 41,
        DS      = 1L << 42,
        SSHFP   = 1L << 43,
        IPSECKEY= 1L << 44,
        RRSIG   = 1L << 45,
        NSEC    = 1L << 46,
        DNSKEY  = 1L << 47,
        DHCID   = 1L << 48,
        NSEC3   = 1L << 49,
        NSEC3PARAM=1L << 50,
        HIP =      1L << 54,
    }
}
