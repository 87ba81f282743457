/*
 * Two string-keyed maps of int values for indicators and tracepoints. Each instance starts with
 * its own empty Dictionary, so lookups work before assignment.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Compatibility
{
    public class InsightCompatibilityModel
    {
        public IReadOnlyDictionary<string, int> DivisionInsightIndicators { get; internal set; } = new Dictionary<string, int>();

        public IReadOnlyDictionary<string, int> DivisionInsightTracepoints { get; internal set; } = new Dictionary<string, int>();
    }
}
