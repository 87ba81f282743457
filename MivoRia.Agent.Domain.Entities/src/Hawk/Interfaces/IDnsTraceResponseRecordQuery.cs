/*
 * Exposes a get-only DNS question record; its type uses the query-type enumeration rather than the
 * answer record type enumeration.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceResponseRecordQuery
    {
        AvailableDnsTraceClass DnsClass { get; }
        AvailableDnsQueryType DnsType { get; }
        string Name { get; }
        byte Version { get; }
    }
}
