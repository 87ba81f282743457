/*
 * Read-only alert group item, mapped property by property from IFeederAlertGroupItem. It carries
 * the alert type, subtype, trigger type and level, filter, metric, operator, an optional trigger
 * range and a regex pattern string. Each mapping names its source property as a string literal, so
 * the compiler does not catch a rename on either interface; keep each PropertyName in step by
 * hand.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

[SourceEntityMapping( typeof( IFeederAlertGroupItem ) )]
public interface IAlertGroupItem
{
    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "AlertGroupItemBitFlags" )]
    AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "AlertSubtypeId" )]
    AvailableAlertSubtype AlertSubtypeId { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "AlertTriggerLevelId" )]
    AvailableAlertTriggerLevel AlertTriggerLevelId { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "AlertTriggerTypeId" )]
    AvailableAlertTriggerType AlertTriggerTypeId { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "AlertTypeId" )]
    AvailableAlertType AlertTypeId { get; }

    /// <summary>
    /// AssociatedObjectId and Id are both plain ints with no type telling them apart, so passing
    /// one where the other belongs still compiles.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "AssociatedObjectId" )]
    [CpValueType( "TBD database id" )]
    int AssociatedObjectId { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "FilterType" )]
    AvailableAlertGroupItemFilterType FilterType { get; }

    /// <summary>
    /// Free-form string read together with FilterType; nothing here constrains its format.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "FilterTypeValue" )]
    string FilterTypeValue { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "Id" )]
    [CpValueType( "TBD database id" )]
    int Id { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "IsActive" )]
    bool IsActive { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "MetricTypeId" )]
    AvailablePartitionTestReportMetricType MetricTypeId { get; }

    /// <summary>
    /// Nullable, unlike the other enum-typed members, so an item may carry no error-type flags
    /// value at all.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "SyntheticErrorTypeBitFlags" )]
    AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "TriggerOperatorTypeId" )]
    AvailableOperatorType TriggerOperatorTypeId { get; }

    /// <summary>
    /// TriggerRangeEnd and TriggerRangeStart are both nullable, so either bound may be absent.
    /// Nothing here requires the start to be below the end.
    /// </summary>
    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "TriggerRangeEnd" )]
    float? TriggerRangeEnd { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "TriggerRangeStart" )]
    float? TriggerRangeStart { get; }

    [SourceEntityMapping( typeof( IFeederAlertGroupItem ), PropertyName = "TriggerRegexMatch" )]
    string TriggerRegexMatch { get; }
}
