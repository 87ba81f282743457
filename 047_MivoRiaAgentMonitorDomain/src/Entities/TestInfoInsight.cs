/*
 * Pairs two string-to-int dictionaries for division insight indicators and tracepoints. The
 * constructor keeps the caller's dictionary instances, so edits on either side are shared; the
 * parameterless constructor leaves both null.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoInsight
    {
        public TestInfoInsight ()
        {
        }
        
        public TestInfoInsight (Dictionary<string, int> dictionaryDivisionInsightIndicators, Dictionary<string, int> dictionaryDivisionInsightTracepoints)
        {
            this.DictionaryDivisionInsightIndicators = dictionaryDivisionInsightIndicators;
            this.DictionaryDivisionInsightTracepoints = dictionaryDivisionInsightTracepoints;
        }

        public Dictionary<string, int> DictionaryDivisionInsightIndicators { get; set; }
        public Dictionary<string, int> DictionaryDivisionInsightTracepoints { get; set; }
    }
}
