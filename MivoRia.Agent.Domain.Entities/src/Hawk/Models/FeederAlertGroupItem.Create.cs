/*
 * Holds one alert group item's settings as a flat set of public auto-properties and exposes them
 * through two views: a get-only IFeederAlertGroupItem and a get/set IFeederAlertGroupItemMutable.
 * Every explicit interface member forwards straight to the matching public property, so the class
 * has a single store. A write through the class, or through the mutable interface, is seen at once
 * through all three routes. The constructor runs InternalInitialize, which moves MetricTypeId off
 * its zero default, while every other property starts at its CLR default. No setter validates or
 * converts its value, and the only getter that does more than return the stored value is the
 * read-only view of ListNotificationGroupIds, which casts the list.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
  using System.Collections.Generic;
  using Interfaces;
  using Enumerations;

  /// <summary>
  /// One object implements both interfaces, so a caller holding the mutable view and another
  /// holding the read-only view of the same instance see the same data. Casting the read-only
  /// reference to the mutable interface also succeeds, since both are implemented here.
  /// </summary>
  internal class FeederAlertGroupItem :
    IFeederAlertGroupItem,
    IFeederAlertGroupItemMutable
  {
    /// <summary>
    /// Leaves every property at its default except MetricTypeId. Numbers read 0, strings and
    /// ListNotificationGroupIds read null, bools read false, and nullables read null. ChangeDate
    /// reads DateTime.MinValue, and the non-nullable enum properties hold the value 0.
    /// </summary>
    public FeederAlertGroupItem()
    {
      // Objects created through this constructor, including those built with an object
      // initializer, get MetricTypeId = -1 unless they assign it afterwards. Dropping this call
      // would leave that enum at 0 like the others.
      this.InternalInitialize();
    }

    /// <summary>
    /// These public auto-properties are the only storage in the class. Every explicit interface
    /// member further down reads or writes one of them and nothing else, so a new property that
    /// both interfaces expose needs a backing property here plus a forwarding member for each view.
    /// </summary>
    public int AlertGroupId { get; set; }

    public AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }

    public AvailableAlertSubtype AlertSubtypeId { get; set; }

    public AvailableAlertSubtype AlertSubtypeIdOld { get; set; }

    public AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }

    public AvailableAlertTriggerType AlertTriggerTypeId { get; set; }

    public AvailableAlertType AlertTypeId { get; set; }

    public short? AnalyticsMetricTypeId { get; set; }

    public int AssociatedObjectId { get; set; }

    /// <summary>
    /// Defaults to DateTime.MinValue with Kind Unspecified. Nothing in this class stamps it when
    /// other properties change, so it holds only what a caller assigns.
    /// </summary>
    public System.DateTime ChangeDate { get; set; }

    public byte DataTypeIdForSerialization { get; set; }

    public float DataTypeModifier { get; set; }

    public string DnsNameFilter { get; set; }

    /// <summary>
    /// Independent of DnsRecordTypeId on the next line: the two are separate auto-properties and
    /// this class never derives one from the other, so a caller changing one has to update the
    /// other itself if they should agree.
    /// </summary>
    public long DnsRecordTypeBitFlagsForSerialization { get; set; }
    public AvailableDnsTraceType? DnsRecordTypeId { get; set; }

    public long? DnsTtl { get; set; }

    public AvailableNotificationType EndpointNotificationTypeId { get; set; }

    public AvailableAlertGroupItemFilterType FilterType { get; set; }

    public string FilterTypeValue { get; set; }

    public short HistoricalReportTimeIntervalCount { get; set; }

    public int Id { get; set; }

    public bool IsActive { get; set; }

    /// <summary>
    /// Starts as null because the constructor creates no list. Code that adds ids through the
    /// mutable view's getter must assign a list first, or the Add call throws
    /// NullReferenceException.
    /// </summary>
    public IList<int> ListNotificationGroupIds { get; set; }

    /// <summary>
    /// Unlike the other enum properties, this one starts at -1 after construction, so on a fresh
    /// instance a comparison with default(AvailablePartitionTestReportMetricType) returns false.
    /// </summary>
    public AvailablePartitionTestReportMetricType MetricTypeId { get; set; }
    
    public AvailableMonitorTypeFlags MonitorTypeBitFlags { get; set; }

    public AvailableNodeThresholdType NodeThresholdTypeId { get; set; }

    public AvailableNotificationType NotificationTypeId { get; set; }

    public short ReminderFreqMinutesCritical { get; set; }

    public short ReminderFreqMinutesWarning { get; set; }

    public AvailableReportPriority ReportPriorityId { get; set; }

    public AvailablePartitionTestReportType? ReportTypeId { get; set; }

    /// <summary>
    /// Nullable flags: null and a zero flags value are different stored states, and both pass
    /// through the two interface views unchanged.
    /// </summary>
    public AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; set; }

    /// <summary>
    /// Threshold and ThresholdCritical are separate longs with no check between them.
    /// ThresholdPercentage is a float kept alongside them, and this class derives none of the three
    /// from another.
    /// </summary>
    public long Threshold { get; set; }

    public long ThresholdCritical { get; set; }

    public float ThresholdPercentage { get; set; }

    public short ThresholdReportTimeIntervalCount { get; set; }

    public byte ThresholdSeverity { get; set; }

    public bool ThresholdUsesOrOperator { get; set; }

    public int? TriggerConsecutiveRuns { get; set; }

    public AvailableOperatorType TriggerOperatorTypeId { get; set; }

    /// <summary>
    /// TriggerRangeEnd and TriggerRangeStart are stored independently and may each be null. The
    /// setters never compare them, so any ordering, such as start not exceeding end, rests with the
    /// code that assigns them.
    /// </summary>
    public float? TriggerRangeEnd { get; set; }

    public float? TriggerRangeStart { get; set; }

    public string TriggerRegexMatch { get; set; }

    /// <summary>
    /// A byte, so values run from 0 to 255. A caller assigning from a wider integer has to cast,
    /// and in an unchecked context 256 wraps to 0 and 300 to 44.
    /// </summary>
    public byte Version { get; set; }

    /// <summary>
    /// Read-only view: the getter returns the public property, so a value set on the class or
    /// through IFeederAlertGroupItemMutable.AlertGroupId comes back here unchanged. Every
    /// IFeederAlertGroupItem member below has this same get-only shape.
    /// </summary>
    int IFeederAlertGroupItem.AlertGroupId
    {
      get
      {
        return this.AlertGroupId;
      }
    }

    /// <summary>
    /// Mutable view: both accessors use the same public property. For example, setting 7 here makes
    /// IFeederAlertGroupItem.AlertGroupId and the public AlertGroupId both return 7. Every
    /// IFeederAlertGroupItemMutable member below follows this shape.
    /// </summary>
    int IFeederAlertGroupItemMutable.AlertGroupId
    {
      get
      {
        return this.AlertGroupId;
      }
      set
      {
        this.AlertGroupId = value;
      }
    }

    AvailableAlertGroupItemFlags IFeederAlertGroupItem.AlertGroupItemBitFlags
    {
      get
      {
        return this.AlertGroupItemBitFlags;
      }
    }

    AvailableAlertGroupItemFlags IFeederAlertGroupItemMutable.AlertGroupItemBitFlags
    {
      get
      {
        return this.AlertGroupItemBitFlags;
      }
      set
      {
        this.AlertGroupItemBitFlags = value;
      }
    }

    AvailableAlertSubtype IFeederAlertGroupItem.AlertSubtypeId
    {
      get
      {
        return this.AlertSubtypeId;
      }
    }

    AvailableAlertSubtype IFeederAlertGroupItemMutable.AlertSubtypeId
    {
      get
      {
        return this.AlertSubtypeId;
      }
      set
      {
        this.AlertSubtypeId = value;
      }
    }

    AvailableAlertSubtype IFeederAlertGroupItem.AlertSubtypeIdOld
    {
      get
      {
        return this.AlertSubtypeIdOld;
      }
    }

    AvailableAlertSubtype IFeederAlertGroupItemMutable.AlertSubtypeIdOld
    {
      get
      {
        return this.AlertSubtypeIdOld;
      }
      set
      {
        this.AlertSubtypeIdOld = value;
      }
    }

    AvailableAlertTriggerLevel IFeederAlertGroupItem.AlertTriggerLevelId
    {
      get
      {
        return this.AlertTriggerLevelId;
      }
    }

    AvailableAlertTriggerLevel IFeederAlertGroupItemMutable.AlertTriggerLevelId
    {
      get
      {
        return this.AlertTriggerLevelId;
      }
      set
      {
        this.AlertTriggerLevelId = value;
      }
    }

    AvailableAlertTriggerType IFeederAlertGroupItem.AlertTriggerTypeId
    {
      get
      {
        return this.AlertTriggerTypeId;
      }
    }

    AvailableAlertTriggerType IFeederAlertGroupItemMutable.AlertTriggerTypeId
    {
      get
      {
        return this.AlertTriggerTypeId;
      }
      set
      {
        this.AlertTriggerTypeId = value;
      }
    }

    AvailableAlertType IFeederAlertGroupItem.AlertTypeId
    {
      get
      {
        return this.AlertTypeId;
      }
    }

    AvailableAlertType IFeederAlertGroupItemMutable.AlertTypeId
    {
      get
      {
        return this.AlertTypeId;
      }
      set
      {
        this.AlertTypeId = value;
      }
    }

    short? IFeederAlertGroupItem.AnalyticsMetricTypeId
    {
      get
      {
        return this.AnalyticsMetricTypeId;
      }
    }

    short? IFeederAlertGroupItemMutable.AnalyticsMetricTypeId
    {
      get
      {
        return this.AnalyticsMetricTypeId;
      }
      set
      {
        this.AnalyticsMetricTypeId = value;
      }
    }

    int IFeederAlertGroupItem.AssociatedObjectId
    {
      get
      {
        return this.AssociatedObjectId;
      }
    }

    int IFeederAlertGroupItemMutable.AssociatedObjectId
    {
      get
      {
        return this.AssociatedObjectId;
      }
      set
      {
        this.AssociatedObjectId = value;
      }
    }

    System.DateTime IFeederAlertGroupItem.ChangeDate
    {
      get
      {
        return this.ChangeDate;
      }
    }

    System.DateTime IFeederAlertGroupItemMutable.ChangeDate
    {
      get
      {
        return this.ChangeDate;
      }
      set
      {
        this.ChangeDate = value;
      }
    }

    byte IFeederAlertGroupItem.DataTypeIdForSerialization
    {
      get
      {
        return this.DataTypeIdForSerialization;
      }
    }

    byte IFeederAlertGroupItemMutable.DataTypeIdForSerialization
    {
      get
      {
        return this.DataTypeIdForSerialization;
      }
      set
      {
        this.DataTypeIdForSerialization = value;
      }
    }

    float IFeederAlertGroupItem.DataTypeModifier
    {
      get
      {
        return this.DataTypeModifier;
      }
    }

    float IFeederAlertGroupItemMutable.DataTypeModifier
    {
      get
      {
        return this.DataTypeModifier;
      }
      set
      {
        this.DataTypeModifier = value;
      }
    }

    string IFeederAlertGroupItem.DnsNameFilter
    {
      get
      {
        return this.DnsNameFilter;
      }
    }

    string IFeederAlertGroupItemMutable.DnsNameFilter
    {
      get
      {
        return this.DnsNameFilter;
      }
      set
      {
        this.DnsNameFilter = value;
      }
    }

    long IFeederAlertGroupItem.DnsRecordTypeBitFlagsForSerialization
    {
      get
      {
        return this.DnsRecordTypeBitFlagsForSerialization;
      }
    }

    long IFeederAlertGroupItemMutable.DnsRecordTypeBitFlagsForSerialization
    {
      get
      {
        return this.DnsRecordTypeBitFlagsForSerialization;
      }
      set
      {
        this.DnsRecordTypeBitFlagsForSerialization = value;
      }
    }

    AvailableDnsTraceType? IFeederAlertGroupItem.DnsRecordTypeId
    {
      get
      {
        return this.DnsRecordTypeId;
      }
    }

    /// <summary>
    /// Null is stored and returned as is. DnsRecordTypeBitFlagsForSerialization is not consulted or
    /// changed when this is read or written.
    /// </summary>
    AvailableDnsTraceType? IFeederAlertGroupItemMutable.DnsRecordTypeId
    {
      get
      {
        return this.DnsRecordTypeId;
      }
      set
      {
        this.DnsRecordTypeId = value;
      }
    }

    long? IFeederAlertGroupItem.DnsTtl
    {
      get
      {
        return this.DnsTtl;
      }
    }

    long? IFeederAlertGroupItemMutable.DnsTtl
    {
      get
      {
        return this.DnsTtl;
      }
      set
      {
        this.DnsTtl = value;
      }
    }

    AvailableNotificationType IFeederAlertGroupItem.EndpointNotificationTypeId
    {
      get
      {
        return this.EndpointNotificationTypeId;
      }
    }

    AvailableNotificationType IFeederAlertGroupItemMutable.EndpointNotificationTypeId
    {
      get
      {
        return this.EndpointNotificationTypeId;
      }
      set
      {
        this.EndpointNotificationTypeId = value;
      }
    }

    AvailableAlertGroupItemFilterType IFeederAlertGroupItem.FilterType
    {
      get
      {
        return this.FilterType;
      }
    }

    AvailableAlertGroupItemFilterType IFeederAlertGroupItemMutable.FilterType
    {
      get
      {
        return this.FilterType;
      }
      set
      {
        this.FilterType = value;
      }
    }

    string IFeederAlertGroupItem.FilterTypeValue
    {
      get
      {
        return this.FilterTypeValue;
      }
    }

    string IFeederAlertGroupItemMutable.FilterTypeValue
    {
      get
      {
        return this.FilterTypeValue;
      }
      set
      {
        this.FilterTypeValue = value;
      }
    }

    short IFeederAlertGroupItem.HistoricalReportTimeIntervalCount
    {
      get
      {
        return this.HistoricalReportTimeIntervalCount;
      }
    }

    short IFeederAlertGroupItemMutable.HistoricalReportTimeIntervalCount
    {
      get
      {
        return this.HistoricalReportTimeIntervalCount;
      }
      set
      {
        this.HistoricalReportTimeIntervalCount = value;
      }
    }

    int IFeederAlertGroupItem.Id
    {
      get
      {
        return this.Id;
      }
    }

    int IFeederAlertGroupItemMutable.Id
    {
      get
      {
        return this.Id;
      }
      set
      {
        this.Id = value;
      }
    }

    bool IFeederAlertGroupItem.IsActive
    {
      get
      {
        return this.IsActive;
      }
    }

    bool IFeederAlertGroupItemMutable.IsActive
    {
      get
      {
        return this.IsActive;
      }
      set
      {
        this.IsActive = value;
      }
    }

    /// <summary>
    /// Returns the same list object, not a copy, so ids added later through the mutable view show
    /// up here. The read-only interface type only limits what this reference exposes at compile
    /// time.
    /// </summary>
    IReadOnlyList<int> IFeederAlertGroupItem.ListNotificationGroupIds
    {
      get
      {
        // The explicit cast is checked at run time. A null list yields null, and a List<int> or
        // int[] passes because both implement IReadOnlyList<int>. Any other IList<int>
        // implementation that lacks IReadOnlyList<int> throws InvalidCastException.
        return (IReadOnlyList<int>)this.ListNotificationGroupIds;
      }
    }

    IList<int> IFeederAlertGroupItemMutable.ListNotificationGroupIds
    {
      get
      {
        // Hands out the stored reference itself, so callers can add or remove ids in place without
        // going through the setter.
        return this.ListNotificationGroupIds;
      }
      set
      {
        // Replaces the reference. The list assigned here is the one the read-only view later
        // casts, so its runtime type decides whether that cast succeeds.
        this.ListNotificationGroupIds = value;
      }
    }

    AvailablePartitionTestReportMetricType IFeederAlertGroupItem.MetricTypeId
    {
      get
      {
        return this.MetricTypeId;
      }
    }

    AvailablePartitionTestReportMetricType IFeederAlertGroupItemMutable.MetricTypeId
    {
      get
      {
        return this.MetricTypeId;
      }
      set
      {
        this.MetricTypeId = value;
      }
    }

    AvailableMonitorTypeFlags IFeederAlertGroupItem.MonitorTypeBitFlags
    {
      get
      {
        return this.MonitorTypeBitFlags;
      }
    }

    AvailableMonitorTypeFlags IFeederAlertGroupItemMutable.MonitorTypeBitFlags
    {
      get
      {
        return this.MonitorTypeBitFlags;
      }
      set
      {
        this.MonitorTypeBitFlags = value;
      }
    }

    AvailableNodeThresholdType IFeederAlertGroupItem.NodeThresholdTypeId
    {
      get
      {
        return this.NodeThresholdTypeId;
      }
    }

    AvailableNodeThresholdType IFeederAlertGroupItemMutable.NodeThresholdTypeId
    {
      get
      {
        return this.NodeThresholdTypeId;
      }
      set
      {
        this.NodeThresholdTypeId = value;
      }
    }

    AvailableNotificationType IFeederAlertGroupItem.NotificationTypeId
    {
      get
      {
        return this.NotificationTypeId;
      }
    }

    AvailableNotificationType IFeederAlertGroupItemMutable.NotificationTypeId
    {
      get
      {
        return this.NotificationTypeId;
      }
      set
      {
        this.NotificationTypeId = value;
      }
    }

    short IFeederAlertGroupItem.ReminderFreqMinutesCritical
    {
      get
      {
        return this.ReminderFreqMinutesCritical;
      }
    }

    short IFeederAlertGroupItemMutable.ReminderFreqMinutesCritical
    {
      get
      {
        return this.ReminderFreqMinutesCritical;
      }
      set
      {
        this.ReminderFreqMinutesCritical = value;
      }
    }

    short IFeederAlertGroupItem.ReminderFreqMinutesWarning
    {
      get
      {
        return this.ReminderFreqMinutesWarning;
      }
    }

    short IFeederAlertGroupItemMutable.ReminderFreqMinutesWarning
    {
      get
      {
        return this.ReminderFreqMinutesWarning;
      }
      set
      {
        this.ReminderFreqMinutesWarning = value;
      }
    }

    AvailableReportPriority IFeederAlertGroupItem.ReportPriorityId
    {
      get
      {
        return this.ReportPriorityId;
      }
    }

    AvailableReportPriority IFeederAlertGroupItemMutable.ReportPriorityId
    {
      get
      {
        return this.ReportPriorityId;
      }
      set
      {
        this.ReportPriorityId = value;
      }
    }

    AvailablePartitionTestReportType? IFeederAlertGroupItem.ReportTypeId
    {
      get
      {
        return this.ReportTypeId;
      }
    }

    AvailablePartitionTestReportType? IFeederAlertGroupItemMutable.ReportTypeId
    {
      get
      {
        return this.ReportTypeId;
      }
      set
      {
        this.ReportTypeId = value;
      }
    }

    AvailableSyntheticErrorTypeFlags? IFeederAlertGroupItem.SyntheticErrorTypeBitFlags
    {
      get
      {
        return this.SyntheticErrorTypeBitFlags;
      }
    }

    AvailableSyntheticErrorTypeFlags? IFeederAlertGroupItemMutable.SyntheticErrorTypeBitFlags
    {
      get
      {
        return this.SyntheticErrorTypeBitFlags;
      }
      set
      {
        this.SyntheticErrorTypeBitFlags = value;
      }
    }

    long IFeederAlertGroupItem.Threshold
    {
      get
      {
        return this.Threshold;
      }
    }

    long IFeederAlertGroupItemMutable.Threshold
    {
      get
      {
        return this.Threshold;
      }
      set
      {
        this.Threshold = value;
      }
    }

    long IFeederAlertGroupItem.ThresholdCritical
    {
      get
      {
        return this.ThresholdCritical;
      }
    }

    long IFeederAlertGroupItemMutable.ThresholdCritical
    {
      get
      {
        return this.ThresholdCritical;
      }
      set
      {
        this.ThresholdCritical = value;
      }
    }

    float IFeederAlertGroupItem.ThresholdPercentage
    {
      get
      {
        return this.ThresholdPercentage;
      }
    }

    float IFeederAlertGroupItemMutable.ThresholdPercentage
    {
      get
      {
        return this.ThresholdPercentage;
      }
      set
      {
        this.ThresholdPercentage = value;
      }
    }

    short IFeederAlertGroupItem.ThresholdReportTimeIntervalCount
    {
      get
      {
        return this.ThresholdReportTimeIntervalCount;
      }
    }

    short IFeederAlertGroupItemMutable.ThresholdReportTimeIntervalCount
    {
      get
      {
        return this.ThresholdReportTimeIntervalCount;
      }
      set
      {
        this.ThresholdReportTimeIntervalCount = value;
      }
    }

    byte IFeederAlertGroupItem.ThresholdSeverity
    {
      get
      {
        return this.ThresholdSeverity;
      }
    }

    byte IFeederAlertGroupItemMutable.ThresholdSeverity
    {
      get
      {
        return this.ThresholdSeverity;
      }
      set
      {
        this.ThresholdSeverity = value;
      }
    }

    bool IFeederAlertGroupItem.ThresholdUsesOrOperator
    {
      get
      {
        return this.ThresholdUsesOrOperator;
      }
    }

    bool IFeederAlertGroupItemMutable.ThresholdUsesOrOperator
    {
      get
      {
        return this.ThresholdUsesOrOperator;
      }
      set
      {
        this.ThresholdUsesOrOperator = value;
      }
    }

    /// <summary>
    /// Null and 0 are different stored values, and both pass through unchanged. Nothing here treats
    /// a missing count as zero.
    /// </summary>
    int? IFeederAlertGroupItem.TriggerConsecutiveRuns
    {
      get
      {
        return this.TriggerConsecutiveRuns;
      }
    }

    int? IFeederAlertGroupItemMutable.TriggerConsecutiveRuns
    {
      get
      {
        return this.TriggerConsecutiveRuns;
      }
      set
      {
        this.TriggerConsecutiveRuns = value;
      }
    }

    AvailableOperatorType IFeederAlertGroupItem.TriggerOperatorTypeId
    {
      get
      {
        return this.TriggerOperatorTypeId;
      }
    }

    AvailableOperatorType IFeederAlertGroupItemMutable.TriggerOperatorTypeId
    {
      get
      {
        return this.TriggerOperatorTypeId;
      }
      set
      {
        this.TriggerOperatorTypeId = value;
      }
    }

    float? IFeederAlertGroupItem.TriggerRangeEnd
    {
      get
      {
        return this.TriggerRangeEnd;
      }
    }

    float? IFeederAlertGroupItemMutable.TriggerRangeEnd
    {
      get
      {
        return this.TriggerRangeEnd;
      }
      set
      {
        this.TriggerRangeEnd = value;
      }
    }

    float? IFeederAlertGroupItem.TriggerRangeStart
    {
      get
      {
        return this.TriggerRangeStart;
      }
    }

    float? IFeederAlertGroupItemMutable.TriggerRangeStart
    {
      get
      {
        return this.TriggerRangeStart;
      }
      set
      {
        this.TriggerRangeStart = value;
      }
    }

    string IFeederAlertGroupItem.TriggerRegexMatch
    {
      get
      {
        return this.TriggerRegexMatch;
      }
    }

    string IFeederAlertGroupItemMutable.TriggerRegexMatch
    {
      get
      {
        return this.TriggerRegexMatch;
      }
      set
      {
        this.TriggerRegexMatch = value;
      }
    }

    byte IFeederAlertGroupItem.Version
    {
      get
      {
        return this.Version;
      }
    }

    byte IFeederAlertGroupItemMutable.Version
    {
      get
      {
        return this.Version;
      }
      set
      {
        this.Version = value;
      }
    }

    /// <summary>
    /// Called only from the constructor, so it runs once per instance, before any initializer or
    /// caller can assign properties.
    /// </summary>
    private void InternalInitialize()
    {
      // Casting -1 to the enum compiles and runs whether or not the enum defines a member with
      // that value. MetricTypeId therefore starts at -1 instead of 0, and it keeps that value
      // until something assigns it.
      this.MetricTypeId = (AvailablePartitionTestReportMetricType)(-1);
    }
  }
}
