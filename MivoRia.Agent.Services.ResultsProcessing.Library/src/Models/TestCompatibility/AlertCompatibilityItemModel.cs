using System;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Alert Compatibility details (primarily used for Retroactive)
/// </summary>
public class AlertCompatibilityItemModel
{
    /// <summary>
    /// Bit flags representing the test alert iteration risk or status (i.e. which alert(s) might fail or no longer exist if applied)
    /// </summary>
    public int AlertGroupItemBitFlags { get; internal set; }

    /// <summary>
    /// Alert Subtype ID (i.e. Alert Type + Criteria combo)
    /// </summary>
    public byte AlertSubtypeId { get; internal set; }

    /// <summary>
    /// Alert Trigger Level ID
    /// </summary>
    public byte AlertTriggerLevelId { get; internal set; }

    /// <summary>
    /// Alert Type ID (i.e. Availability, Response Cotent, Insight, Throughput, etc.)
    /// </summary>
    public byte AlertTypeId { get; internal set; }

    /// <summary>
    /// Alert Trigger Type ID
    /// </summary>
    public byte AlertTriggerTypeId { get; internal set; }

    /// <summary>
    /// For targeted objects, i.e. Custom Test Data Elements
    /// </summary>
    public int AssociatedObjectId { get; internal set; }

    /// <summary>
    /// Alert filter type
    /// </summary>
    public byte FilterType { get; internal set; }

    /// <summary>
    /// Value of the filter type (regardless of regex or wildcard, etc.)
    /// </summary>
    public string FilterTypeValue { get; internal set; }

    /// <summary>
    /// Unique ID
    /// </summary>
    public int Id { get; internal set; }

    /// <summary>
    /// Whether or not Alert is enabled
    /// </summary>
    public bool IsActive { get; internal set; }

    /// <summary>
    /// Metric Type ID
    /// </summary>
    public short MetricTypeId { get; internal set; }

    /// <summary>
    /// Bit flags representing the test synthetic error sources or backends
    /// </summary>
    public int? SyntheticErrorTypeBitFlags { get; internal set; }

    /// <summary>
    /// Alert Trigger Operator Type (i.e. greater than, less than, etc.)
    /// </summary>
    public byte TriggerOperatorTypeId { get; internal set; }

    /// <summary>
    /// Alert trigger start value (i.e. 10 in "less or than 10")
    /// </summary>
    public float? TriggerRangeStart { get; internal set; }

    /// <summary>
    /// Alert trigger end value (i.e. 20 in "between 10 and 20")
    /// </summary>
    public float? TriggerRangeEnd { get; internal set; }

    /// <summary>
    /// Specific string or regular express value for content/text
    /// </summary>
    public string TriggerRegexMatch { get; internal set; }
}
