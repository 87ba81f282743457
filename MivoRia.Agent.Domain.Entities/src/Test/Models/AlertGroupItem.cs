/*
 * Alert group item that uses enumeration types where AlertCompatibilityItemModel uses plain
 * numbers. IAlertGroupItem is met by the public properties. Each IAlertGroupItemMutable member is
 * implemented explicitly and simply reads or writes the matching public property. So there is one
 * stored value per field, and a change made through either interface, or directly on the class, is
 * seen everywhere.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal class AlertGroupItem : IAlertGroupItem, IAlertGroupItemMutable
{
    public AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }
    public AvailableAlertSubtype AlertSubtypeId { get; set; }
    public AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }
    public AvailableAlertTriggerType AlertTriggerTypeId { get; set; }
    public AvailableAlertType AlertTypeId { get; set; }
    public int AssociatedObjectId { get; set; }
    public AvailableAlertGroupItemFilterType FilterType { get; set; }
    /// <summary>
    /// FilterTypeValue and TriggerRegexMatch are non-nullable strings with no initializer, so they
    /// hold null until something assigns them.
    /// </summary>
    public string FilterTypeValue { get; set; }
    public int Id { get; set; }
    public bool IsActive { get; set; }
    public AvailablePartitionTestReportMetricType MetricTypeId { get; set; }
    /// <summary>
    /// Being nullable, this lets null mean no flags were given, which is distinct from the enum's
    /// zero value.
    /// </summary>
    public AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; set; }
    public AvailableOperatorType TriggerOperatorTypeId { get; set; }
    /// <summary>
    /// Either range bound can be absent, since both are nullable floats.
    /// </summary>
    public float? TriggerRangeEnd { get; set; }
    public float? TriggerRangeStart { get; set; }
    public string TriggerRegexMatch { get; set; }

    /// <summary>
    /// These explicit members add no checks or conversions. Each getter returns the public property
    /// and each setter writes it, so a new field needs both a public property and a matching
    /// forwarder here.
    /// </summary>
    AvailableAlertGroupItemFlags IAlertGroupItemMutable.AlertGroupItemBitFlags 
    {
        get => AlertGroupItemBitFlags; 
        set => AlertGroupItemBitFlags = value;
    }

    AvailableAlertSubtype IAlertGroupItemMutable.AlertSubtypeId 
    {
        get => AlertSubtypeId; 
        set => AlertSubtypeId = value; 
    }

    AvailableAlertTriggerLevel IAlertGroupItemMutable.AlertTriggerLevelId
    {
        get => AlertTriggerLevelId; 
        set => AlertTriggerLevelId = value; 
    }

    AvailableAlertTriggerType IAlertGroupItemMutable.AlertTriggerTypeId 
    { 
        get => AlertTriggerTypeId; 
        set => AlertTriggerTypeId = value;
    }

    AvailableAlertType IAlertGroupItemMutable.AlertTypeId 
    { 
        get => AlertTypeId; 
        set => AlertTypeId = value;
    }

    int IAlertGroupItemMutable.AssociatedObjectId 
    { 
        get => AssociatedObjectId; 
        set => AssociatedObjectId = value; 
    }

    AvailableAlertGroupItemFilterType IAlertGroupItemMutable.FilterType
    { 
        get => FilterType; 
        set => FilterType = value; 
    }

    /// <summary>
    /// The forwarder passes a null string through unchanged, just as the public property would.
    /// </summary>
    string IAlertGroupItemMutable.FilterTypeValue 
    { 
        get => FilterTypeValue; 
        set => FilterTypeValue = value; 
    }

    int IAlertGroupItemMutable.Id 
    { 
        get => Id; 
        set => Id = value; 
    }

    bool IAlertGroupItemMutable.IsActive 
    { 
        get => IsActive; 
        set => IsActive = value;
    }

    AvailablePartitionTestReportMetricType IAlertGroupItemMutable.MetricTypeId 
    { 
        get => MetricTypeId; 
        set => MetricTypeId = value;
    }

    /// <summary>
    /// The nullable flags pass through unchanged, including null.
    /// </summary>
    AvailableSyntheticErrorTypeFlags? IAlertGroupItemMutable.SyntheticErrorTypeBitFlags 
    { 
        get => SyntheticErrorTypeBitFlags;
        set => SyntheticErrorTypeBitFlags = value;
    }

    AvailableOperatorType IAlertGroupItemMutable.TriggerOperatorTypeId 
    { 
        get => TriggerOperatorTypeId; 
        set => TriggerOperatorTypeId = value; 
    }

    /// <summary>
    /// The regex match is kept as a plain string here, not compiled as it is in CustomDataElement.
    /// </summary>
    string IAlertGroupItemMutable.TriggerRegexMatch 
    { 
        get => TriggerRegexMatch; 
        set => TriggerRegexMatch = value;
    }

    /// <summary>
    /// End is forwarded before Start only by placement; each accessor is independent.
    /// </summary>
    float? IAlertGroupItemMutable.TriggerRangeEnd
    { 
        get => TriggerRangeEnd; 
        set => TriggerRangeEnd = value;
    }

    float? IAlertGroupItemMutable.TriggerRangeStart
    {
        get => TriggerRangeStart; 
        set => TriggerRangeStart = value;
    }
}
