using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Plugins.BgpTestMonitor.Entities
{
    /// <summary>
    /// Defines the results of a BGP test as an entity.
    /// </summary>
    internal class BgpTestResults : ITestResults
    {
        /// <summary>
        /// Gets the BdRouteQuery test results. The results returned identify key metrics and the error observed if the Test fails.
        /// </summary>
        public BgpMonitorTestResults CurrentMonitorTestResults { get; } = new BgpMonitorTestResults();

        /// <summary>
        /// Gets the data dictionary.
        /// </summary>
        public IReadOnlyDictionary<string, object> OtherData =>
            _otherData ?? (_otherData = new Dictionary<string, object>
            {
                ["common.results.metrics.timeframe.test"] = new TimeFrame(_testBeginTimestamp, _testEndTimestamp)
            });

        /// <summary>
        /// Gets the monitor results.
        /// </summary>
        public IReadOnlyList<IMonitorTestResults> MonitorResults
        {
            get
            {
                if (_monitorResults == null)
                {
                    // The list always holds exactly one entry, the same CurrentMonitorTestResults
                    // instance.
                    _monitorResults = new List<IMonitorTestResults>
                    {
                        CurrentMonitorTestResults
                    };
                }

                return _monitorResults;
            }
        }

        /// <summary>
        /// Creates an instance of a <see cref="BgpTestResults"/> class.
        /// </summary>
        /// <param name="testBeginTimestamp">
        /// The test begin timestamp.
        /// </param>
        /// <returns>
        /// A new instance of a <see cref="BgpTestResults"/>.
        /// </returns>
        public static BgpTestResults Create(Timestamp testBeginTimestamp)
        {
            return new BgpTestResults(testBeginTimestamp);
        }

        /// <summary>
        /// Sets the end time of the session.
        /// </summary>
        /// <param name="testEndTimestamp">
        /// The Time the session ended.
        /// </param>
        public void SetEndTime(Timestamp testEndTimestamp)
        {
            // This only changes the stored end time; it has no effect once OtherData has already
            // been read.
            _testEndTimestamp = testEndTimestamp;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BgpTestResults"/>
        /// </summary>
        /// <param name="testBeginTimestamp">
        /// The timestamp at which point the Test was started.
        /// </param>
        private BgpTestResults(Timestamp testBeginTimestamp)
        {
            _testBeginTimestamp = testBeginTimestamp;
        }

        private readonly Timestamp _testBeginTimestamp;
        private List<IMonitorTestResults> _monitorResults;
        private Timestamp _testEndTimestamp;
        private Dictionary<string, object> _otherData;
    }
}
