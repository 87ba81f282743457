using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// DNS trace record type (RFC 1035 type codes).
    /// </summary>
    public enum AvailableDnsTraceType : byte
    {
        None = 0,
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        SRV = 33,
        DS = 43,
        RRSIG = 46,
        DNSKEY = 48,
        ANY = 255,
        Cname = CNAME,
        Aaaa = AAAA,
        Ns = NS,
        Any = ANY,
        Other = 253,
        Nameserver = NS,
        InvalidType = 252,
        TypeSoaRecord = SOA,
        TypeARecord = A,
        TypeAaaaRecord = AAAA,
        TypeA6Record = AAAA,
        DNS_TYPE_A = A,
        DNS_TYPE_AAAA = AAAA,
        DNS_TYPE_PTR = PTR,
        DnsA = 3,
        DnsAaaa = 4,
        DnsNs = 7,
        /// <summary>A name server the test's user supplied (not a record type on the wire).</summary>
        DnsFromUser = 254
    }
}
