namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// DNS resource record type of a trace answer; each value is the record's numeric TYPE
    /// (RFC 1035 and successors), e.g. A is 1 and AAAA is 28.
    /// </summary>
    public enum AvailableDnsTraceType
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
        ANY = 255
    }
}
