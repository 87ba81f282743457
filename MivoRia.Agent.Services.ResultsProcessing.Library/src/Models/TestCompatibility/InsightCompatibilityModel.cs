using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestCompatibility;

/// <summary>
/// Insights Compatibility details (primarily used for Retroactive)
/// </summary>
public class InsightCompatibilityModel
{
    /// <summary>
    /// Mapping of division-level backend Insight Indicator names to the IDs (used during testing)
    /// </summary>
    public IReadOnlyDictionary<string, int> DivisionInsightIndicators { get; internal set; }

    /// <summary>
    /// Mapping of division-level backend Insight Tracepoint names to the IDs (used during testing)
    /// </summary>
    public IReadOnlyDictionary<string, int> DivisionInsightTracepoints { get; internal set; }

    /// <summary>
    /// String-keyed maps use ordinal, case-sensitive comparison unless they are replaced with
    /// another comparer.
    /// </summary>
    public InsightCompatibilityModel()
    {
        // Both maps start empty, so a name lookup just misses instead of hitting a null
        // dictionary.
        this.DivisionInsightIndicators = new Dictionary<string, int>();
        this.DivisionInsightTracepoints = new Dictionary<string, int>();
    }
}
