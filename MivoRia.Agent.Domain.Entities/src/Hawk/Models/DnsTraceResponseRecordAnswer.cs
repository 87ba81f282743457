/*
 * Holds one DNS resource record from a trace response, with its class, type, name, TTL, free-text
 * info, a list of ASN values and a version byte. DnsTraceResponseData lists records typed by the
 * read-only interface this class implements, in its answer, authority and additional sections.
 * Public auto-properties back explicit read-only and mutable interface implementations, so both
 * views share one stored value per field.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceResponseRecordAnswer :
        IDnsTraceResponseRecordAnswer,
        IDnsTraceResponseRecordAnswerMutable
    {
        public Enumerations.AvailableDnsTraceClass DnsClass { get; set; }
        public AvailableDnsTraceType DnsType { get; set; }
        public string? Info { get; set; }
        /// <summary>
        /// Null until assigned, since no constructor creates it. Readers get it through a cast to
        /// IReadOnlyList&lt;uint&gt;, so the assigned list must implement that interface too, as
        /// List&lt;uint&gt; and arrays do, or the read throws InvalidCastException.
        /// </summary>
        public IList<uint> ListAsnValues { get; set; }
        public string? Name { get; set; }
        public uint TTL { get; set; }
        public byte Version { get; set; }

        #region Explicit Implementations

        Enumerations.AvailableDnsTraceClass IDnsTraceResponseRecordAnswer.DnsClass => DnsClass;
        Enumerations.AvailableDnsTraceClass IDnsTraceResponseRecordAnswerMutable.DnsClass
        {
            get => DnsClass;
            set => DnsClass = value;
        }
        AvailableDnsTraceType IDnsTraceResponseRecordAnswer.DnsType => DnsType;
        AvailableDnsTraceType IDnsTraceResponseRecordAnswerMutable.DnsType
        {
            get => DnsType;
            set => DnsType = value;
        }
        string? IDnsTraceResponseRecordAnswer.Info => Info;
        string? IDnsTraceResponseRecordAnswerMutable.Info
        {
            get => Info;
            set => Info = value;
        }
        IReadOnlyList<uint> IDnsTraceResponseRecordAnswer.ListAsnValues => (IReadOnlyList<uint>)ListAsnValues;
        IList<uint> IDnsTraceResponseRecordAnswerMutable.ListAsnValues
        {
            get => ListAsnValues;
            set => ListAsnValues = value;
        }
        string? IDnsTraceResponseRecordAnswer.Name => Name;
        string? IDnsTraceResponseRecordAnswerMutable.Name
        {
            get => Name;
            set => Name = value;
        }
        uint IDnsTraceResponseRecordAnswer.TTL => TTL;
        uint IDnsTraceResponseRecordAnswerMutable.TTL
        {
            get => TTL;
            set => TTL = value;
        }
        byte IDnsTraceResponseRecordAnswer.Version => Version;
        byte IDnsTraceResponseRecordAnswerMutable.Version
        {
            get => Version;
            set => Version = value;
        }
        #endregion
    }
}
