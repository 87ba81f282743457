/*
 * Holds two string-to-int lookups for a division's insight indicators and tracepoints.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoInsight
    {
        public TestInfoInsight()
        {
        }

        public TestInfoInsight(Dictionary<string, int> dictionaryDivisionInsightIndicators, Dictionary<string, int> dictionaryDivisionInsightTracepoints)
        {
            // Both dictionaries are kept by reference, with whatever key comparer the caller
            // created them with; the parameterless constructor leaves them null.
            DictionaryDivisionInsightIndicators = dictionaryDivisionInsightIndicators;
            DictionaryDivisionInsightTracepoints = dictionaryDivisionInsightTracepoints;
        }

        public Dictionary<string, int> DictionaryDivisionInsightIndicators { get; set; }
        public Dictionary<string, int> DictionaryDivisionInsightTracepoints { get; set; }
    }
}
