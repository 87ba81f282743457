/*
 * Settable twin of the get-only DNS question record, with the same name, class, query type and
 * version.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceResponseRecordQueryMutable
    {
        AvailableDnsTraceClass DnsClass { get; set; }
        AvailableDnsQueryType DnsType { get; set; }
        string Name { get; set; }
        byte Version { get; set; }
    }
}
