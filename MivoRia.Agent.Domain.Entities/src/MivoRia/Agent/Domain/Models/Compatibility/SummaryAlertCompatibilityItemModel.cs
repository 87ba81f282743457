/*
 * Summary counterpart of AlertCompatibilityItemModel. It drops Id, FilterType, FilterTypeValue,
 * SyntheticErrorTypeBitFlags and TriggerRegexMatch, so a summary item carries no filter,
 * error-flag or regex condition.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class SummaryAlertCompatibilityItemModel
{
    public int AlertGroupItemBitFlags { get; internal set; }
    public byte AlertSubtypeId { get; internal set; }
    public byte AlertTriggerLevelId { get; internal set; }
    public byte AlertTriggerTypeId { get; internal set; }
    public byte AlertTypeId { get; internal set; }
    public int AssociatedObjectId { get; internal set; }
    public bool IsActive { get; internal set; }
    public short MetricTypeId { get; internal set; }
    public byte TriggerOperatorTypeId { get; internal set; }
    /// <summary>
    /// Both bounds are nullable, so an item may set one bound, both or neither.
    /// </summary>
    public float? TriggerRangeStart { get; internal set; }
    public float? TriggerRangeEnd { get; internal set; }
}
