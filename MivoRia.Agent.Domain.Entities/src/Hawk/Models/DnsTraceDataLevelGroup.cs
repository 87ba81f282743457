/*
 * Holds one group within a DNS trace level: its items, its stats, an optional response record and
 * a version byte. Writers see IList properties, while readers get IReadOnlyList casts of the same
 * lists, so later edits are visible to readers.
 */
using System;
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DnsTraceDataLevelGroup : IDnsTraceDataLevelGroup, IDnsTraceDataLevelGroupMutable
    {
        #region Properties


        #region Interfaces Properties


        public IList<IDnsTraceDataLevelGroupItem> ListItems { get; set; }
        /// <summary>
        /// Null lists stay null through the cast, but a list type that does not also implement
        /// IReadOnlyList, as List&lt;T&gt; and arrays do, makes this getter throw
        /// InvalidCastException.
        /// </summary>
        IReadOnlyList<IDnsTraceDataLevelGroupItem> IDnsTraceDataLevelGroup.ListItems => (IReadOnlyList<IDnsTraceDataLevelGroupItem>)ListItems;
        IList<IDnsTraceDataLevelGroupItem> IDnsTraceDataLevelGroupMutable.ListItems
        {
            get => ListItems;
            set => ListItems = value;
        }


        public IList<IDnsTraceDataLevelGroupStats> ListStats { get; set; }
        IReadOnlyList<IDnsTraceDataLevelGroupStats> IDnsTraceDataLevelGroup.ListStats => (IReadOnlyList<IDnsTraceDataLevelGroupStats>)ListStats;
        IList<IDnsTraceDataLevelGroupStats> IDnsTraceDataLevelGroupMutable.ListStats
        {
            get => ListStats;
            set => ListStats = value;
        }


        public IDnsTraceResponseData ResponseData { get; set; }
        IDnsTraceResponseData IDnsTraceDataLevelGroup.ResponseData => ResponseData;
        IDnsTraceResponseData IDnsTraceDataLevelGroupMutable.ResponseData
        {
            get => ResponseData;
            set => ResponseData = value;
        }


        /// <summary>
        /// A byte, so 0 to 255, and it reads 0 until set.
        /// </summary>
        public byte Version { get; set; }
        byte IDnsTraceDataLevelGroup.Version => Version;
        byte IDnsTraceDataLevelGroupMutable.Version
        {
            get => Version;
            set => Version = value;
        }


        #endregion


        #endregion
    }
}
