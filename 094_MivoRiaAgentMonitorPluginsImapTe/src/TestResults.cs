/*
 * Root result object for one test run. It holds a single MonitorTestResults to which steps are
 * added, plus the begin and end timestamps. Instances come only from Create, and SetEndTime
 * records the finish.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
    internal class TestResults : ITestResults
    {
        private Dictionary<string, object> _otherData;

        private List<IMonitorTestResults> _monitorResults;
        public MonitorTestResults CurrentTestResults { get; private set; } = new MonitorTestResults();

        /// <summary>
        /// Null until AddStep has been called at least once.
        /// </summary>
        public StepResults CurrentStep => CurrentTestResults.CurrentStep;

        /// <summary>
        /// _otherData is never assigned in this class, so this returns null.
        /// </summary>
        public IReadOnlyDictionary<string, object> OtherData => _otherData;

        public IReadOnlyList<IMonitorTestResults> MonitorResults
        {
            get
            {
                if (_monitorResults == null)
                {
                    // Lazily wraps the single CurrentTestResults, which is never reassigned, so
                    // MonitorResults always has exactly one entry.
                    _monitorResults = new List<IMonitorTestResults>() { CurrentTestResults };
                }

                return _monitorResults;
            }
        }

        private Timestamp _testBeginTimeStamp;
        private Timestamp _testEndTimeStamp;

        private TestResults(Timestamp testBeginTimestamp)
        {
            _testBeginTimeStamp = testBeginTimestamp;
        }

        public static TestResults Create(Timestamp testBeginTimestamp)
        {
            return new TestResults(testBeginTimestamp);
        }

        public StepResults AddStep()
        {
            return CurrentTestResults.AddStep();
        }

        public void SetEndTime(Timestamp testEndTimestamp)
        {
            _testEndTimeStamp = testEndTimestamp;
        }
    }
}
