/*
 * Exposes a get-only alert group item: the alert type, subtype and trigger it uses, the thresholds
 * and ranges that fire it, the notification types and groups it reaches, and DNS-specific filters.
 * The threshold members come in plain and critical forms, with a float percentage and an interval
 * count alongside, and an operator type plus a regex string add further trigger conditions.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAlertGroupItem
    {
        int AlertGroupId { get; }
        AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; }
        AvailableAlertSubtype AlertSubtypeId { get; }
        /// <summary>
        /// A second subtype field of the same enumeration sits beside AlertSubtypeId, so two
        /// subtype values can be held at once.
        /// </summary>
        AvailableAlertSubtype AlertSubtypeIdOld { get; }
        AvailableAlertTriggerLevel AlertTriggerLevelId { get; }
        AvailableAlertTriggerType AlertTriggerTypeId { get; }
        AvailableAlertType AlertTypeId { get; }
        short? AnalyticsMetricTypeId { get; }
        int AssociatedObjectId { get; }
        DateTime ChangeDate { get; }
        byte DataTypeIdForSerialization { get; }
        float DataTypeModifier { get; }
        string DnsNameFilter { get; }
        /// <summary>
        /// A long bit field, while DnsRecordTypeId holds a single nullable record type; the two are
        /// read side by side.
        /// </summary>
        long DnsRecordTypeBitFlagsForSerialization { get; }
        AvailableDnsTraceType? DnsRecordTypeId { get; }
        long? DnsTtl { get; }
        AvailableNotificationType EndpointNotificationTypeId { get; }
        AvailableAlertGroupItemFilterType FilterType { get; }
        string FilterTypeValue { get; }
        short HistoricalReportTimeIntervalCount { get; }
        int Id { get; }
        bool IsActive { get; }
        IReadOnlyList<int> ListNotificationGroupIds { get; }
        AvailablePartitionTestReportMetricType MetricTypeId { get; }
        AvailableMonitorTypeFlags MonitorTypeBitFlags { get; }
        AvailableNodeThresholdType NodeThresholdTypeId { get; }
        AvailableNotificationType NotificationTypeId { get; }
        short ReminderFreqMinutesCritical { get; }
        short ReminderFreqMinutesWarning { get; }
        AvailableReportPriority ReportPriorityId { get; }
        AvailablePartitionTestReportType? ReportTypeId { get; }
        /// <summary>
        /// Nullable flags, so null stays distinct from an empty flag set.
        /// </summary>
        AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; }
        long Threshold { get; }
        long ThresholdCritical { get; }
        float ThresholdPercentage { get; }
        short ThresholdReportTimeIntervalCount { get; }
        byte ThresholdSeverity { get; }
        bool ThresholdUsesOrOperator { get; }
        int? TriggerConsecutiveRuns { get; }
        AvailableOperatorType TriggerOperatorTypeId { get; }
        /// <summary>
        /// Both range ends are nullable floats, so either bound can be absent on its own.
        /// </summary>
        float? TriggerRangeEnd { get; }
        float? TriggerRangeStart { get; }
        string TriggerRegexMatch { get; }
        byte Version { get; }
    }
}
