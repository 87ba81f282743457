/*
 * Top-level result of one port test, holding a single monitor result. Steps reach it through
 * AddStep, and its newest step is exposed as CurrentStep. The begin time is fixed at Create and
 * the end time is set later by SetEndTime; both form the test time frame in OtherData.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities
{
    internal class PortTestResults : ITestResults
    {
        private readonly Timestamp _testBeginTimestamp;

        private Dictionary<string, object> _otherData;
        private Timestamp _testEndTimestamp;
        private List<IMonitorTestResults> _pageResults;

        public PortMonitorTestResults CurrentMonitorResults { get; } = new PortMonitorTestResults();

        private PortTestResults(Timestamp testBeginTimestamp)
        {
            _testBeginTimestamp = testBeginTimestamp;
        }

        public PortStepResults CurrentStep => CurrentMonitorResults.CurrentStep;

        public IReadOnlyDictionary<string, object> OtherData
        {
            get
            {
                if (_otherData == null)
                {
                    // Built once and cached, so SetEndTime must run before OtherData is first
                    // read, or the time frame keeps the earlier end value.
                    _otherData = new Dictionary<string, object>
                    {
                        ["common.results.metrics.timeframe.test"] = new TimeFrame(_testBeginTimestamp, _testEndTimestamp)
                    };
                }

                return _otherData;
            }
        }

        /// <summary>
        /// Lazily wraps the one monitor result in a single-item list that is reused on later reads.
        /// </summary>
        public IReadOnlyList<IMonitorTestResults> MonitorResults => _pageResults ?? (_pageResults = new List<IMonitorTestResults> { CurrentMonitorResults });

        public static PortTestResults Create(Timestamp testBeginTimestamp) => new PortTestResults(testBeginTimestamp);

        public void AddStep(PortStepResults stepResults) => CurrentMonitorResults.AddStep(stepResults);

        public void SetEndTime(Timestamp testEndTimestamp)
        {
            _testEndTimestamp = testEndTimestamp;
        }
    }
}
