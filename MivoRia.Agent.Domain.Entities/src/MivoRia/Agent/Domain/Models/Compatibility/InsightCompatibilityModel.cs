/*
 * Two read-only maps from string keys to int values, one for indicators and one for tracepoints.
 * Both start empty.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class InsightCompatibilityModel
{
    public IReadOnlyDictionary<string, int> DivisionInsightIndicators { get; internal set; } = new Dictionary<string, int>();
    public IReadOnlyDictionary<string, int> DivisionInsightTracepoints { get; internal set; } = new Dictionary<string, int>();
}
