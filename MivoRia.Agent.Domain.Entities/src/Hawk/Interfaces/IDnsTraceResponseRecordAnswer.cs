/*
 * Exposes a get-only DNS resource record: name, class, type, TTL, free-text info and a list of
 * uint ASN values.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IDnsTraceResponseRecordAnswer
    {
        AvailableDnsTraceClass DnsClass { get; }
        AvailableDnsTraceType DnsType { get; }
        string Info { get; }
        IReadOnlyList<uint> ListAsnValues { get; }
        string Name { get; }
        /// <summary>
        /// A uint, so a TTL cannot be negative.
        /// </summary>
        uint TTL { get; }
        byte Version { get; }
    }
}
