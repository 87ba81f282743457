/*
 * Describes one alert group item as a pair of contracts: a get-only view and a settable one with
 * the same members. The settable interface does not extend the read-only one, so a class meant to
 * serve both must implement each. Members mix plain ids, enum codes, flag enums, numeric
 * thresholds and ranges, and a regex string; the interfaces hold data only and carry no checks
 * between fields.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAlertGroupItem
    {
        int AlertGroupId { get; }
        AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; }
        AvailableAlertSubtype AlertSubtypeId { get; }
        AvailableAlertTriggerLevel AlertTriggerLevelId { get; }
        AvailableAlertTriggerType AlertTriggerTypeId { get; }
        AvailableAlertType AlertTypeId { get; }
        int AssociatedObjectId { get; }
        DateTime ChangeDate { get; }
        /// <summary>
        /// A byte, so only ids 0 through 255 fit.
        /// </summary>
        byte DataTypeIdForSerialization { get; }
        float DataTypeModifier { get; }
        string DnsNameFilter { get; }
        AvailableDnsTraceType DnsRecordTypeId { get; }
        /// <summary>
        /// Stored as long, while the other counts and intervals in this contract are short or int.
        /// </summary>
        long DnsTtl { get; }
        AvailableNotificationType EndpointNotificationTypeId { get; }
        AvailableAlertGroupItemFilterType FilterType { get; }
        string FilterTypeValue { get; }
        /// <summary>
        /// These short fields cap at 32,767, so a larger interval count or reminder frequency can't
        /// be stored.
        /// </summary>
        short HistoricalReportTimeIntervalCount { get; }
        int Id { get; }
        bool IsActive { get; }
        /// <summary>
        /// IReadOnlyList in this view and IList in the settable form, so callers of this view can't
        /// add or remove ids through it.
        /// </summary>
        IReadOnlyList<int> ListNotificationGroupIds { get; }
        AvailablePartitionTestReportMetricType MetricTypeId { get; }
        AvailableMonitorTypeFlags MonitorTypeBitFlags { get; }
        AvailableNodeThresholdType NodeThresholdTypeId { get; }
        AvailableNotificationType NotificationTypeId { get; }
        short ReminderFreqMinutesCritical { get; }
        short ReminderFreqMinutesWarning { get; }
        AvailableReportPriority ReportPriorityId { get; }
        AvailablePartitionTestReportType ReportTypeId { get; }
        AvailableSyntheticErrorTypeFlags SyntheticErrorTypeBitFlags { get; }
        /// <summary>
        /// Threshold is an integer and ThresholdPercentage a float; the contract holds both with no
        /// rule choosing between them.
        /// </summary>
        long Threshold { get; }
        float ThresholdPercentage { get; }
        short ThresholdReportTimeIntervalCount { get; }
        bool ThresholdUsesOrOperator { get; }
        int TriggerConsecutiveRuns { get; }
        AvailableOperatorType TriggerOperatorTypeId { get; }
        /// <summary>
        /// The range bounds are floats with no ordering enforced, so TriggerRangeStart may exceed
        /// TriggerRangeEnd unless a caller checks.
        /// </summary>
        float TriggerRangeEnd { get; }
        float TriggerRangeStart { get; }
        /// <summary>
        /// Kept as a raw string; the contract neither compiles nor validates it as a pattern.
        /// </summary>
        string TriggerRegexMatch { get; }
    }

    public interface IFeederAlertGroupItemMutable
    {
        int AlertGroupId { get; set; }
        AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }
        AvailableAlertSubtype AlertSubtypeId { get; set; }
        AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }
        AvailableAlertTriggerType AlertTriggerTypeId { get; set; }
        AvailableAlertType AlertTypeId { get; set; }
        int AssociatedObjectId { get; set; }
        DateTime ChangeDate { get; set; }
        byte DataTypeIdForSerialization { get; set; }
        float DataTypeModifier { get; set; }
        string DnsNameFilter { get; set; }
        AvailableDnsTraceType DnsRecordTypeId { get; set; }
        long DnsTtl { get; set; }
        AvailableNotificationType EndpointNotificationTypeId { get; set; }
        AvailableAlertGroupItemFilterType FilterType { get; set; }
        string FilterTypeValue { get; set; }
        short HistoricalReportTimeIntervalCount { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        /// <summary>
        /// A settable IList, so the whole list can be swapped or edited in place; the interface
        /// sets no rule about null.
        /// </summary>
        IList<int> ListNotificationGroupIds { get; set; }
        AvailablePartitionTestReportMetricType MetricTypeId { get; set; }
        AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }
        AvailableNodeThresholdType NodeThresholdTypeId { get; set; }
        AvailableNotificationType NotificationTypeId { get; set; }
        short ReminderFreqMinutesCritical { get; set; }
        short ReminderFreqMinutesWarning { get; set; }
        AvailableReportPriority ReportPriorityId { get; set; }
        AvailablePartitionTestReportType ReportTypeId { get; set; }
        AvailableSyntheticErrorTypeFlags SyntheticErrorTypeBitFlags { get; set; }
        long Threshold { get; set; }
        float ThresholdPercentage { get; set; }
        short ThresholdReportTimeIntervalCount { get; set; }
        bool ThresholdUsesOrOperator { get; set; }
        int TriggerConsecutiveRuns { get; set; }
        AvailableOperatorType TriggerOperatorTypeId { get; set; }
        float TriggerRangeEnd { get; set; }
        float TriggerRangeStart { get; set; }
        string TriggerRegexMatch { get; set; }
    }
}
