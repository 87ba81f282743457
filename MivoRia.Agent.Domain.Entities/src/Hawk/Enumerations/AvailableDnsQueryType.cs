namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// DNS query type a DNS test asks for; each value is the numeric QTYPE, so it casts to and
    /// from AvailableDnsTraceType. Default is A.
    /// </summary>
    public enum AvailableDnsQueryType
    {
        Default = A,
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        SRV = 33,
        ANY = 255
    }
}
