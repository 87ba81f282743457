/*
 * Holds a DNS response captured by the trace: the query record, three lists of answer records for
 * the answer, authority and additional sections, and a version byte. Public auto-properties back
 * explicit read-only and mutable interface implementations, so both views read and write the same
 * values. All three sections share one record type and start out null, because no constructor
 * creates them.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceResponseData :
        IDnsTraceResponseData,
        IDnsTraceResponseDataMutable
    {
        public IList<IDnsTraceResponseRecordAnswer> ListAdditionals { get; set; }
        public IList<IDnsTraceResponseRecordAnswer> ListAnswers { get; set; }
        public IList<IDnsTraceResponseRecordAnswer> ListAuthorities { get; set; }
        public IDnsTraceResponseRecordQuery? Query { get; set; }
        public byte Version { get; set; }

        #region Explicit Implementations

        /// <summary>
        /// Each section reaches readers by casting the stored IList to IReadOnlyList. The cast
        /// returns the same instance and throws InvalidCastException if the assigned list type
        /// lacks IReadOnlyList; List&lt;T&gt; and arrays have it.
        /// </summary>
        IReadOnlyList<IDnsTraceResponseRecordAnswer> IDnsTraceResponseData.ListAdditionals => (IReadOnlyList<IDnsTraceResponseRecordAnswer>)ListAdditionals;
        IList<IDnsTraceResponseRecordAnswer> IDnsTraceResponseDataMutable.ListAdditionals
        {
            get => ListAdditionals;
            set => ListAdditionals = value;
        }
        IReadOnlyList<IDnsTraceResponseRecordAnswer> IDnsTraceResponseData.ListAnswers => (IReadOnlyList<IDnsTraceResponseRecordAnswer>)ListAnswers;
        IList<IDnsTraceResponseRecordAnswer> IDnsTraceResponseDataMutable.ListAnswers
        {
            get => ListAnswers;
            set => ListAnswers = value;
        }
        IReadOnlyList<IDnsTraceResponseRecordAnswer> IDnsTraceResponseData.ListAuthorities => (IReadOnlyList<IDnsTraceResponseRecordAnswer>)ListAuthorities;
        IList<IDnsTraceResponseRecordAnswer> IDnsTraceResponseDataMutable.ListAuthorities
        {
            get => ListAuthorities;
            set => ListAuthorities = value;
        }
        IDnsTraceResponseRecordQuery? IDnsTraceResponseData.Query => Query;
        IDnsTraceResponseRecordQuery? IDnsTraceResponseDataMutable.Query
        {
            get => Query;
            set => Query = value;
        }
        byte IDnsTraceResponseData.Version => Version;
        byte IDnsTraceResponseDataMutable.Version
        {
            get => Version;
            set => Version = value;
        }
        #endregion
    }
}
