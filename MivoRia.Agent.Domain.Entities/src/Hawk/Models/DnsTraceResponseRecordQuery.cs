/*
 * Holds the question record of a traced DNS response, namely the queried name, class and type plus
 * a version byte. It is exposed through explicit read-only and mutable interfaces that both
 * forward to the same auto-properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceResponseRecordQuery :
        IDnsTraceResponseRecordQuery,
        IDnsTraceResponseRecordQueryMutable
    {
        public Enumerations.AvailableDnsTraceClass DnsClass { get; set; }
        /// <summary>
        /// Typed with AvailableDnsQueryType rather than the AvailableDnsTraceType used by answer
        /// records. A query's type values therefore come from a separate enum from those of the
        /// records returned.
        /// </summary>
        public AvailableDnsQueryType DnsType { get; set; }
        public string? Name { get; set; }
        public byte Version { get; set; }

        #region Explicit Implementations

        Enumerations.AvailableDnsTraceClass IDnsTraceResponseRecordQuery.DnsClass => DnsClass;
        Enumerations.AvailableDnsTraceClass IDnsTraceResponseRecordQueryMutable.DnsClass
        {
            get => DnsClass;
            set => DnsClass = value;
        }
        AvailableDnsQueryType IDnsTraceResponseRecordQuery.DnsType => DnsType;
        AvailableDnsQueryType IDnsTraceResponseRecordQueryMutable.DnsType
        {
            get => DnsType;
            set => DnsType = value;
        }
        string? IDnsTraceResponseRecordQuery.Name => Name;
        string? IDnsTraceResponseRecordQueryMutable.Name
        {
            get => Name;
            set => Name = value;
        }
        byte IDnsTraceResponseRecordQuery.Version => Version;
        byte IDnsTraceResponseRecordQueryMutable.Version
        {
            get => Version;
            set => Version = value;
        }
        #endregion
    }
}
