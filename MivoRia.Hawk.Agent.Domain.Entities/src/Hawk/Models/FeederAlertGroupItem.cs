/*
 * Holds the settings of one alert group item as a plain mutable record and exposes them through
 * two interfaces. IFeederAlertGroupItem gives get-only access and IFeederAlertGroupItemMutable
 * gives get-and-set access. Each interface member is implemented explicitly and forwards to the
 * public auto-property of the same name, so that property is the only storage and all three views
 * always return the same value. A write through the mutable interface or the public setter is
 * visible at once through the read-only interface. No member validates, copies or computes
 * anything, and every property keeps its type's default until it is set.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
  /// <summary>
  /// Because the class is internal, only code in its own assembly can create it or use its public
  /// setters. Code elsewhere receives it typed as one of the two interfaces. The interface members
  /// are explicit, so a holder of the read-only interface cannot reach the setters without casting
  /// to the mutable interface.
  /// </summary>
  internal class FeederAlertGroupItem : IFeederAlertGroupItem, IFeederAlertGroupItemMutable
  {
    /// <summary>
    /// This trio sets the shape repeated for every property below: an expression-bodied getter for
    /// the read-only interface, a forwarding get and set for the mutable one, and the public
    /// auto-property that holds the value. A new interface member needs all three, or the interface
    /// is left unimplemented and the class stops compiling.
    /// </summary>
    int IFeederAlertGroupItem.AlertGroupId => AlertGroupId;
    int IFeederAlertGroupItemMutable.AlertGroupId { get => AlertGroupId; set => AlertGroupId = value; }
    public int AlertGroupId { get; set; }

    /// <summary>
    /// The enum is stored as given, so a value with several bits combined is kept as it is. Nothing
    /// here checks that the bits match defined enum members, and the same holds for
    /// MonitorTypeBitFlags and SyntheticErrorTypeBitFlags.
    /// </summary>
    AvailableAlertGroupItemFlags IFeederAlertGroupItem.AlertGroupItemBitFlags => AlertGroupItemBitFlags;
    AvailableAlertGroupItemFlags IFeederAlertGroupItemMutable.AlertGroupItemBitFlags { get => AlertGroupItemBitFlags; set => AlertGroupItemBitFlags = value; }
    public AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }

    AvailableAlertSubtype IFeederAlertGroupItem.AlertSubtypeId => AlertSubtypeId;
    AvailableAlertSubtype IFeederAlertGroupItemMutable.AlertSubtypeId { get => AlertSubtypeId; set => AlertSubtypeId = value; }
    public AvailableAlertSubtype AlertSubtypeId { get; set; }

    AvailableAlertTriggerLevel IFeederAlertGroupItem.AlertTriggerLevelId => AlertTriggerLevelId;
    AvailableAlertTriggerLevel IFeederAlertGroupItemMutable.AlertTriggerLevelId { get => AlertTriggerLevelId; set => AlertTriggerLevelId = value; }
    public AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }

    AvailableAlertTriggerType IFeederAlertGroupItem.AlertTriggerTypeId => AlertTriggerTypeId;
    AvailableAlertTriggerType IFeederAlertGroupItemMutable.AlertTriggerTypeId { get => AlertTriggerTypeId; set => AlertTriggerTypeId = value; }
    public AvailableAlertTriggerType AlertTriggerTypeId { get; set; }

    AvailableAlertType IFeederAlertGroupItem.AlertTypeId => AlertTypeId;
    AvailableAlertType IFeederAlertGroupItemMutable.AlertTypeId { get => AlertTypeId; set => AlertTypeId = value; }
    public AvailableAlertType AlertTypeId { get; set; }

    int IFeederAlertGroupItem.AssociatedObjectId => AssociatedObjectId;
    int IFeederAlertGroupItemMutable.AssociatedObjectId { get => AssociatedObjectId; set => AssociatedObjectId = value; }
    public int AssociatedObjectId { get; set; }

    DateTime IFeederAlertGroupItem.ChangeDate => ChangeDate;
    DateTime IFeederAlertGroupItemMutable.ChangeDate { get => ChangeDate; set => ChangeDate = value; }
    /// <summary>
    /// If never set, this reads as DateTime.MinValue. The assigned value's Kind is kept unchanged,
    /// with no conversion to or from UTC.
    /// </summary>
    public DateTime ChangeDate { get; set; }

    byte IFeederAlertGroupItem.DataTypeIdForSerialization => DataTypeIdForSerialization;
    byte IFeederAlertGroupItemMutable.DataTypeIdForSerialization { get => DataTypeIdForSerialization; set => DataTypeIdForSerialization = value; }
    /// <summary>
    /// The value is limited to 0 through 255. An int must be cast explicitly to be stored here, and
    /// in an unchecked context that cast keeps the low eight bits, so (byte)300 stores 44.
    /// </summary>
    public byte DataTypeIdForSerialization { get; set; }

    float IFeederAlertGroupItem.DataTypeModifier => DataTypeModifier;
    float IFeederAlertGroupItemMutable.DataTypeModifier { get => DataTypeModifier; set => DataTypeModifier = value; }
    public float DataTypeModifier { get; set; }

    string IFeederAlertGroupItem.DnsNameFilter => DnsNameFilter;
    string IFeederAlertGroupItemMutable.DnsNameFilter { get => DnsNameFilter; set => DnsNameFilter = value; }
    /// <summary>
    /// This string, like FilterTypeValue and TriggerRegexMatch, starts as null and is stored
    /// exactly as assigned. Nothing turns null into an empty string or trims it, so readers must
    /// handle null themselves.
    /// </summary>
    public string DnsNameFilter { get; set; }

    AvailableDnsTraceType IFeederAlertGroupItem.DnsRecordTypeId => DnsRecordTypeId;
    AvailableDnsTraceType IFeederAlertGroupItemMutable.DnsRecordTypeId { get => DnsRecordTypeId; set => DnsRecordTypeId = value; }
    public AvailableDnsTraceType DnsRecordTypeId { get; set; }

    long IFeederAlertGroupItem.DnsTtl => DnsTtl;
    long IFeederAlertGroupItemMutable.DnsTtl { get => DnsTtl; set => DnsTtl = value; }
    public long DnsTtl { get; set; }

    AvailableNotificationType IFeederAlertGroupItem.EndpointNotificationTypeId => EndpointNotificationTypeId;
    AvailableNotificationType IFeederAlertGroupItemMutable.EndpointNotificationTypeId { get => EndpointNotificationTypeId; set => EndpointNotificationTypeId = value; }
    public AvailableNotificationType EndpointNotificationTypeId { get; set; }

    AvailableAlertGroupItemFilterType IFeederAlertGroupItem.FilterType => FilterType;
    AvailableAlertGroupItemFilterType IFeederAlertGroupItemMutable.FilterType { get => FilterType; set => FilterType = value; }
    public AvailableAlertGroupItemFilterType FilterType { get; set; }

    string IFeederAlertGroupItem.FilterTypeValue => FilterTypeValue;
    string IFeederAlertGroupItemMutable.FilterTypeValue { get => FilterTypeValue; set => FilterTypeValue = value; }
    public string FilterTypeValue { get; set; }

    short IFeederAlertGroupItem.HistoricalReportTimeIntervalCount => HistoricalReportTimeIntervalCount;
    short IFeederAlertGroupItemMutable.HistoricalReportTimeIntervalCount { get => HistoricalReportTimeIntervalCount; set => HistoricalReportTimeIntervalCount = value; }
    /// <summary>
    /// As a short, this and the other short properties hold at most 32767. An unchecked cast of a
    /// larger int wraps around, so (short)40000 stores -25536, because 40000 - 65536 = -25536.
    /// </summary>
    public short HistoricalReportTimeIntervalCount { get; set; }

    int IFeederAlertGroupItem.Id => Id;
    int IFeederAlertGroupItemMutable.Id { get => Id; set => Id = value; }
    public int Id { get; set; }

    bool IFeederAlertGroupItem.IsActive => IsActive;
    bool IFeederAlertGroupItemMutable.IsActive { get => IsActive; set => IsActive = value; }
    public bool IsActive { get; set; }

    /// <summary>
    /// This is a reference conversion, not a copy. The read-only view is the same list object, so
    /// items added through the mutable list show up here at once. The stored list must also
    /// implement IReadOnlyList&lt;int&gt;, as List&lt;int&gt; and arrays do; otherwise reading this
    /// member throws InvalidCastException. A null list reads as null.
    /// </summary>
    IReadOnlyList<int> IFeederAlertGroupItem.ListNotificationGroupIds => (IReadOnlyList<int>)ListNotificationGroupIds;
    IList<int> IFeederAlertGroupItemMutable.ListNotificationGroupIds { get => ListNotificationGroupIds; set => ListNotificationGroupIds = value; }
    /// <summary>
    /// This starts as null, not as an empty list. The setter stores the caller's reference, so
    /// later changes the caller makes to that list are seen through every view of this item.
    /// </summary>
    public IList<int> ListNotificationGroupIds { get; set; }

    AvailablePartitionTestReportMetricType IFeederAlertGroupItem.MetricTypeId => MetricTypeId;
    AvailablePartitionTestReportMetricType IFeederAlertGroupItemMutable.MetricTypeId { get => MetricTypeId; set => MetricTypeId = value; }
    public AvailablePartitionTestReportMetricType MetricTypeId { get; set; }

    AvailableMonitorTypeFlags IFeederAlertGroupItem.MonitorTypeBitFlags => MonitorTypeBitFlags;
    AvailableMonitorTypeFlags IFeederAlertGroupItemMutable.MonitorTypeBitFlags { get => MonitorTypeBitFlags; set => MonitorTypeBitFlags = value; }
    public AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }

    AvailableNodeThresholdType IFeederAlertGroupItem.NodeThresholdTypeId => NodeThresholdTypeId;
    AvailableNodeThresholdType IFeederAlertGroupItemMutable.NodeThresholdTypeId { get => NodeThresholdTypeId; set => NodeThresholdTypeId = value; }
    public AvailableNodeThresholdType NodeThresholdTypeId { get; set; }

    AvailableNotificationType IFeederAlertGroupItem.NotificationTypeId => NotificationTypeId;
    AvailableNotificationType IFeederAlertGroupItemMutable.NotificationTypeId { get => NotificationTypeId; set => NotificationTypeId = value; }
    public AvailableNotificationType NotificationTypeId { get; set; }

    short IFeederAlertGroupItem.ReminderFreqMinutesCritical => ReminderFreqMinutesCritical;
    short IFeederAlertGroupItemMutable.ReminderFreqMinutesCritical { get => ReminderFreqMinutesCritical; set => ReminderFreqMinutesCritical = value; }
    public short ReminderFreqMinutesCritical { get; set; }

    short IFeederAlertGroupItem.ReminderFreqMinutesWarning => ReminderFreqMinutesWarning;
    short IFeederAlertGroupItemMutable.ReminderFreqMinutesWarning { get => ReminderFreqMinutesWarning; set => ReminderFreqMinutesWarning = value; }
    public short ReminderFreqMinutesWarning { get; set; }

    AvailableReportPriority IFeederAlertGroupItem.ReportPriorityId => ReportPriorityId;
    AvailableReportPriority IFeederAlertGroupItemMutable.ReportPriorityId { get => ReportPriorityId; set => ReportPriorityId = value; }
    public AvailableReportPriority ReportPriorityId { get; set; }

    AvailablePartitionTestReportType IFeederAlertGroupItem.ReportTypeId => ReportTypeId;
    AvailablePartitionTestReportType IFeederAlertGroupItemMutable.ReportTypeId { get => ReportTypeId; set => ReportTypeId = value; }
    public AvailablePartitionTestReportType ReportTypeId { get; set; }

    AvailableSyntheticErrorTypeFlags IFeederAlertGroupItem.SyntheticErrorTypeBitFlags => SyntheticErrorTypeBitFlags;
    AvailableSyntheticErrorTypeFlags IFeederAlertGroupItemMutable.SyntheticErrorTypeBitFlags { get => SyntheticErrorTypeBitFlags; set => SyntheticErrorTypeBitFlags = value; }
    public AvailableSyntheticErrorTypeFlags SyntheticErrorTypeBitFlags { get; set; }

    /// <summary>
    /// Threshold and ThresholdPercentage are stored independently, and setting one does not change
    /// or clear the other.
    /// </summary>
    long IFeederAlertGroupItem.Threshold => Threshold;
    long IFeederAlertGroupItemMutable.Threshold { get => Threshold; set => Threshold = value; }
    public long Threshold { get; set; }

    float IFeederAlertGroupItem.ThresholdPercentage => ThresholdPercentage;
    float IFeederAlertGroupItemMutable.ThresholdPercentage { get => ThresholdPercentage; set => ThresholdPercentage = value; }
    public float ThresholdPercentage { get; set; }

    short IFeederAlertGroupItem.ThresholdReportTimeIntervalCount => ThresholdReportTimeIntervalCount;
    short IFeederAlertGroupItemMutable.ThresholdReportTimeIntervalCount { get => ThresholdReportTimeIntervalCount; set => ThresholdReportTimeIntervalCount = value; }
    public short ThresholdReportTimeIntervalCount { get; set; }

    /// <summary>
    /// This is stored as a plain flag. Nothing here applies it to the threshold values; it only
    /// carries the setting for code that reads it.
    /// </summary>
    bool IFeederAlertGroupItem.ThresholdUsesOrOperator => ThresholdUsesOrOperator;
    bool IFeederAlertGroupItemMutable.ThresholdUsesOrOperator { get => ThresholdUsesOrOperator; set => ThresholdUsesOrOperator = value; }
    public bool ThresholdUsesOrOperator { get; set; }

    int IFeederAlertGroupItem.TriggerConsecutiveRuns => TriggerConsecutiveRuns;
    int IFeederAlertGroupItemMutable.TriggerConsecutiveRuns { get => TriggerConsecutiveRuns; set => TriggerConsecutiveRuns = value; }
    public int TriggerConsecutiveRuns { get; set; }

    AvailableOperatorType IFeederAlertGroupItem.TriggerOperatorTypeId => TriggerOperatorTypeId;
    AvailableOperatorType IFeederAlertGroupItemMutable.TriggerOperatorTypeId { get => TriggerOperatorTypeId; set => TriggerOperatorTypeId = value; }
    public AvailableOperatorType TriggerOperatorTypeId { get; set; }

    /// <summary>
    /// TriggerRangeStart and TriggerRangeEnd are separate floats. Nothing here requires the start
    /// to be less than or equal to the end, or either to be a finite number, so NaN or an inverted
    /// range is kept as given.
    /// </summary>
    float IFeederAlertGroupItem.TriggerRangeEnd => TriggerRangeEnd;
    float IFeederAlertGroupItemMutable.TriggerRangeEnd { get => TriggerRangeEnd; set => TriggerRangeEnd = value; }
    public float TriggerRangeEnd { get; set; }

    float IFeederAlertGroupItem.TriggerRangeStart => TriggerRangeStart;
    float IFeederAlertGroupItemMutable.TriggerRangeStart { get => TriggerRangeStart; set => TriggerRangeStart = value; }
    public float TriggerRangeStart { get; set; }

    string IFeederAlertGroupItem.TriggerRegexMatch => TriggerRegexMatch;
    string IFeederAlertGroupItemMutable.TriggerRegexMatch { get => TriggerRegexMatch; set => TriggerRegexMatch = value; }
    public string TriggerRegexMatch { get; set; }
  }
}
