/*
 * Settable twin of the get-only alert group item with the same members; only the notification
 * group ids change type, to IList, so ids can be added or removed in place.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAlertGroupItemMutable
    {
        int AlertGroupId { get; set; }
        AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }
        AvailableAlertSubtype AlertSubtypeId { get; set; }
        AvailableAlertSubtype AlertSubtypeIdOld { get; set; }
        AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }
        AvailableAlertTriggerType AlertTriggerTypeId { get; set; }
        AvailableAlertType AlertTypeId { get; set; }
        /// <summary>
        /// Nullable, so an item can leave the analytics metric unset, while MetricTypeId, a
        /// non-nullable enumeration, always carries a value.
        /// </summary>
        short? AnalyticsMetricTypeId { get; set; }
        int AssociatedObjectId { get; set; }
        DateTime ChangeDate { get; set; }
        byte DataTypeIdForSerialization { get; set; }
        float DataTypeModifier { get; set; }
        string DnsNameFilter { get; set; }
        long DnsRecordTypeBitFlagsForSerialization { get; set; }
        /// <summary>
        /// A nullable single record type, set beside the long DnsRecordTypeBitFlagsForSerialization
        /// bit field.
        /// </summary>
        AvailableDnsTraceType? DnsRecordTypeId { get; set; }
        /// <summary>
        /// A nullable long, so having no TTL value is a state distinct from zero.
        /// </summary>
        long? DnsTtl { get; set; }
        AvailableNotificationType EndpointNotificationTypeId { get; set; }
        AvailableAlertGroupItemFilterType FilterType { get; set; }
        string FilterTypeValue { get; set; }
        short HistoricalReportTimeIntervalCount { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        /// <summary>
        /// IList lets callers add or remove group ids without replacing the list object.
        /// </summary>
        IList<int> ListNotificationGroupIds { get; set; }
        AvailablePartitionTestReportMetricType MetricTypeId { get; set; }
        AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }
        AvailableNodeThresholdType NodeThresholdTypeId { get; set; }
        AvailableNotificationType NotificationTypeId { get; set; }
        short ReminderFreqMinutesCritical { get; set; }
        short ReminderFreqMinutesWarning { get; set; }
        AvailableReportPriority ReportPriorityId { get; set; }
        /// <summary>
        /// Nullable, so an item can carry no report type.
        /// </summary>
        AvailablePartitionTestReportType? ReportTypeId { get; set; }
        AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; set; }
        long Threshold { get; set; }
        long ThresholdCritical { get; set; }
        float ThresholdPercentage { get; set; }
        short ThresholdReportTimeIntervalCount { get; set; }
        /// <summary>
        /// A byte, so severity values run 0–255.
        /// </summary>
        byte ThresholdSeverity { get; set; }
        bool ThresholdUsesOrOperator { get; set; }
        /// <summary>
        /// A nullable int, so the consecutive-run count can be absent, and zero remains a separate
        /// value.
        /// </summary>
        int? TriggerConsecutiveRuns { get; set; }
        AvailableOperatorType TriggerOperatorTypeId { get; set; }
        float? TriggerRangeEnd { get; set; }
        float? TriggerRangeStart { get; set; }
        string TriggerRegexMatch { get; set; }
        byte Version { get; set; }
    }
}
