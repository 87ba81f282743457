namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Summary level alert compatibility details (i.e. RUM or RTS sourced alerts) (primarily used for Retroactive)
/// </summary>
public class SummaryAlertCompatibilityItemModel
{
    /// <summary>
    /// Has the same alert fields as AlertCompatibilityItemModel but no Id, filter, error-type flags
    /// or regex match.
    /// </summary>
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
    /// Nullable range bounds. A single-value operator can leave the end null.
    /// </summary>
    public float? TriggerRangeStart { get; internal set; }
    public float? TriggerRangeEnd { get; internal set; }
}
