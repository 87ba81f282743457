/*
 * Describes one level of a DNS trace: its index, its query type, whether the answer came from
 * cache, the groups of results at that level, and an optional nested trace for a CNAME. The nested
 * trace is a full IDnsTraceData, so the structure can recurse to any depth. Values sit in
 * auto-properties reached through read-only and mutable interface views.
 */
using System;
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceDataLevel : IDnsTraceDataLevel, IDnsTraceDataLevelMutable
    {
        #region Properties


        #region Interfaces Properties


        /// <summary>
        /// Null when the level has no nested trace, so code walking the tree must stop at null.
        /// </summary>
        public IDnsTraceData CNameDnsTrace { get; set; }
        IDnsTraceData IDnsTraceDataLevel.CNameDnsTrace => CNameDnsTrace;
        IDnsTraceData IDnsTraceDataLevelMutable.CNameDnsTrace
        {
            get => CNameDnsTrace;
            set => CNameDnsTrace = value;
        }


        /// <summary>
        /// A byte, so only 256 index values, 0 to 255, can be stored.
        /// </summary>
        public byte Index { get; set; }
        byte IDnsTraceDataLevel.Index => Index;
        byte IDnsTraceDataLevelMutable.Index
        {
            get => Index;
            set => Index = value;
        }


        public bool IsCached { get; set; }
        bool IDnsTraceDataLevel.IsCached => IsCached;
        bool IDnsTraceDataLevelMutable.IsCached
        {
            get => IsCached;
            set => IsCached = value;
        }


        public IList<IDnsTraceDataLevelGroup> ListGroups { get; set; }
        /// <summary>
        /// Cast, not copied: readers share the writer's list, and a list that is not IReadOnlyList
        /// throws InvalidCastException.
        /// </summary>
        IReadOnlyList<IDnsTraceDataLevelGroup> IDnsTraceDataLevel.ListGroups => (IReadOnlyList<IDnsTraceDataLevelGroup>)ListGroups;
        IList<IDnsTraceDataLevelGroup> IDnsTraceDataLevelMutable.ListGroups
        {
            get => ListGroups;
            set => ListGroups = value;
        }


        public AvailableDnsQueryType QueryType { get; set; }
        AvailableDnsQueryType IDnsTraceDataLevel.QueryType => QueryType;
        AvailableDnsQueryType IDnsTraceDataLevelMutable.QueryType
        {
            get => QueryType;
            set => QueryType = value;
        }


        public byte Version { get; set; }
        byte IDnsTraceDataLevel.Version => Version;
        byte IDnsTraceDataLevelMutable.Version
        {
            get => Version;
            set => Version = value;
        }


        #endregion


        #endregion
    }
}
