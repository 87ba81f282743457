/*
 * Carries a schedule server response for one test: test id, monitor type, report window, optional
 * group number, an instantaneous flag and optional global variables. Both interfaces read and
 * write the same public auto-properties, so a value set through the mutable view is what the
 * read-only view returns.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Foundation.Container;


namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    [EntityComponentFor(typeof(IScheduleServerResponseData))]
    internal class ScheduleServerResponseData : IScheduleServerResponseData, IScheduleServerResponseDataMutable
    {
        /// <summary>
        /// Sets nothing: the global variable list starts null, GroupNumber null, ReportWindowUtc
        /// DateTime.MinValue and TestId 0.
        /// </summary>
        public ScheduleServerResponseData()
        {
        }

        public byte? GroupNumber { get; set; }
        byte? IScheduleServerResponseData.GroupNumber => GroupNumber;
        byte? IScheduleServerResponseDataMutable.GroupNumber { get => GroupNumber; set => GroupNumber = value; }

        public bool IsInstantaneous { get; set; }
        bool IScheduleServerResponseData.IsInstantaneous => IsInstantaneous;
        bool IScheduleServerResponseDataMutable.IsInstantaneous { get => IsInstantaneous; set => IsInstantaneous = value; }

        public IList<IGlobalVariableDataContract>? ListGlobalVariablesDataContract { get; set; }
        /// <summary>
        /// The read-only view casts the stored list. Null stays null, and a List&lt;T&gt; or array
        /// is returned as the same object. An IList without IReadOnlyList&lt;T&gt; throws
        /// InvalidCastException here.
        /// </summary>
        IReadOnlyList<IGlobalVariableDataContract>? IScheduleServerResponseData.ListGlobalVariablesDataContract => (IReadOnlyList<IGlobalVariableDataContract>?)ListGlobalVariablesDataContract;
        IList<IGlobalVariableDataContract>? IScheduleServerResponseDataMutable.ListGlobalVariablesDataContract { get => ListGlobalVariablesDataContract; set => ListGlobalVariablesDataContract = value; }

        public AvailableMonitorType MonitorType { get; set; }
        AvailableMonitorType IScheduleServerResponseData.MonitorType => MonitorType;
        AvailableMonitorType IScheduleServerResponseDataMutable.MonitorType { get => MonitorType; set => MonitorType = value; }

        /// <summary>
        /// Named for UTC, but the setter stores any DateTime as given without converting it or
        /// checking its Kind.
        /// </summary>
        public DateTime ReportWindowUtc { get; set; }
        DateTime IScheduleServerResponseData.ReportWindowUtc => ReportWindowUtc;
        DateTime IScheduleServerResponseDataMutable.ReportWindowUtc { get => ReportWindowUtc; set => ReportWindowUtc = value; }

        public long TestId { get; set; }
        long IScheduleServerResponseData.TestId => TestId;
        long IScheduleServerResponseDataMutable.TestId { get => TestId; set => TestId = value; }

        public byte Version { get; set; }
        byte IScheduleServerResponseData.Version => Version;
        byte IScheduleServerResponseDataMutable.Version { get => Version; set => Version = value; }
    }
}
