/*
 * Wraps one results record: its identifiers, division, monitor type, an instantaneous flag and up
 * to two result payloads. The public auto-properties are the only storage, and the read-only and
 * mutable interfaces both forward to them, so the two views always agree.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Container;


namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    [EntityComponentFor(typeof(IResults))]
    internal class Results : IResults, IResultsMutable
    {
        /// <summary>
        /// Sets nothing: ResultsData and ResultsDataSecondary start null, while ids and Version
        /// start at 0.
        /// </summary>
        public Results()
        {
        }

        public int DivisionId { get; set; }
        int IResults.DivisionId => DivisionId;
        int IResultsMutable.DivisionId { get => DivisionId; set => DivisionId = value; }

        public bool IsInstantaneous { get; set; }
        bool IResults.IsInstantaneous => IsInstantaneous;
        bool IResultsMutable.IsInstantaneous { get => IsInstantaneous; set => IsInstantaneous = value; }

        public AvailableMonitorType MonitorTypeValue { get; set; }
        AvailableMonitorType IResults.MonitorTypeValue => MonitorTypeValue;
        AvailableMonitorType IResultsMutable.MonitorTypeValue { get => MonitorTypeValue; set => MonitorTypeValue = value; }

        public IIResultsData? ResultsData { get; set; }
        IIResultsData? IResults.ResultsData => ResultsData;
        IIResultsData? IResultsMutable.ResultsData { get => ResultsData; set => ResultsData = value; }

        /// <summary>
        /// The secondary payload is set independently of ResultsData; either, both or neither may
        /// be null.
        /// </summary>
        public IIResultsData? ResultsDataSecondary { get; set; }
        IIResultsData? IResults.ResultsDataSecondary => ResultsDataSecondary;
        IIResultsData? IResultsMutable.ResultsDataSecondary { get => ResultsDataSecondary; set => ResultsDataSecondary = value; }

        public long ResultsId { get; set; }
        long IResults.ResultsId => ResultsId;
        long IResultsMutable.ResultsId { get => ResultsId; set => ResultsId = value; }

        public byte Version { get; set; }
        byte IResults.Version => Version;
        byte IResultsMutable.Version { get => Version; set => Version = value; }
    }
}
