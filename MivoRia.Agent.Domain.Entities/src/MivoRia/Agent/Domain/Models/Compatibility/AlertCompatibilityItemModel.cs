/*
 * Holds one alert item as plain values. It has the same fields as AlertGroupItem, but numeric
 * types stand in for that class's enumeration types. Every setter is internal, so only code in the
 * same assembly fills it in.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class AlertCompatibilityItemModel
{
    /// <summary>
    /// The group item flags are packed into one int. SyntheticErrorTypeBitFlags and both trigger
    /// range bounds are nullable, so they can stay null when unset.
    /// </summary>
    public int AlertGroupItemBitFlags { get; internal set; }
    public byte AlertSubtypeId { get; internal set; }
    public byte AlertTriggerLevelId { get; internal set; }
    public byte AlertTypeId { get; internal set; }
    public byte AlertTriggerTypeId { get; internal set; }
    public int AssociatedObjectId { get; internal set; }
    public byte FilterType { get; internal set; }
    public string? FilterTypeValue { get; internal set; }
    public int Id { get; internal set; }
    public bool IsActive { get; internal set; }
    public short MetricTypeId { get; internal set; }
    public int? SyntheticErrorTypeBitFlags { get; internal set; }
    public byte TriggerOperatorTypeId { get; internal set; }
    public float? TriggerRangeStart { get; internal set; }
    public float? TriggerRangeEnd { get; internal set; }
    public string? TriggerRegexMatch { get; internal set; }
}
