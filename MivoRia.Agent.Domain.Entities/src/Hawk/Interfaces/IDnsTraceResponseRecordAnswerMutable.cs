/*
 * Mirrors the get-only DNS answer record with setters, exposing the ASN values as IList so entries
 * can be added or removed through it.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceResponseRecordAnswerMutable
    {
        AvailableDnsTraceClass DnsClass { get; set; }
        AvailableDnsTraceType DnsType { get; set; }
        string Info { get; set; }
        IList<uint> ListAsnValues { get; set; }
        string Name { get; set; }
        uint TTL { get; set; }
        byte Version { get; set; }
    }
}
