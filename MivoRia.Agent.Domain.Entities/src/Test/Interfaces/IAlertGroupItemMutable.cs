/*
 * Declares a settable interface with the same member names and types as the read-only alert group
 * item. None of its members carry SourceEntityMapping attributes, so the feeder link is held only
 * by the read-only interface. Changes to names or types must be made in both.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
/// Settable mirror of IAlertGroupItem; keep the two member lists in step.
/// </summary>
public interface IAlertGroupItemMutable
{
    AvailableAlertGroupItemFlags AlertGroupItemBitFlags { get; set; }
    AvailableAlertSubtype AlertSubtypeId { get; set; }
    AvailableAlertTriggerLevel AlertTriggerLevelId { get; set; }
    AvailableAlertTriggerType AlertTriggerTypeId { get; set; }
    AvailableAlertType AlertTypeId { get; set; }
    [CpValueType( "TBD database id" )]
    int AssociatedObjectId { get; set; }
    AvailableAlertGroupItemFilterType FilterType { get; set; }
    string FilterTypeValue { get; set; }
    [CpValueType( "TBD database id" )]
    int Id { get; set; }
    bool IsActive { get; set; }
    AvailablePartitionTestReportMetricType MetricTypeId { get; set; }
    AvailableSyntheticErrorTypeFlags? SyntheticErrorTypeBitFlags { get; set; }
    AvailableOperatorType TriggerOperatorTypeId { get; set; }
    /// <summary>
    /// Either bound can be set to null on its own, leaving that end of the range open while the
    /// other end keeps its value.
    /// </summary>
    float? TriggerRangeEnd { get; set; }
    float? TriggerRangeStart { get; set; }
    string TriggerRegexMatch { get; set; }
}
