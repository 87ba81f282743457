// ==============================================================================
// MqttTestResults.cs: 
//
//  This file contains the definition for Test Results.
// ==============================================================================

using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    /// <summary>
    /// implementation of *step* results metric
    /// </summary>
    internal class StepResults : IStepResults
    {
        #region Properties
        /// <summary>
        /// Gets the step timeframe
        /// </summary>
        public TimeFrame StepTiming
        {
            get; set;
        }

        /// <summary>
        /// Gets the current metric
        /// </summary>
        public MqttMetrics CurrentMetric
        {
            get
            {
                // Returns null before the first AddMetric, so callers must add a metric before
                // reading this.
                return _metrics.Count > 0 ? _metrics.Last() : null;
            }
        }

        /// <summary>
        /// Gets all metrics of interest (other)
        /// </summary>
        public IReadOnlyDictionary<string, Object> OtherData
        {
            get
            {
                // The dictionary is built once on first read and cached; a StepTiming set after
                // that first read is not reflected.
                if (_otherData is null)
                {
                    _otherData = new Dictionary<string, Object>();

                    // An invalid step timeframe is left out, so a step that was never timed yields
                    // an empty dictionary.
                    if (!StepTiming.IsInvalid)
                    {
                        _otherData["common.results.metrics.timeframe.step"] = StepTiming;
                    }
                }

                return _otherData;
            }
        }

        /// <summary>
        /// Gets the metric items
        /// </summary>
        public IReadOnlyList<IMetricItem> Metrics
        {
            get
            {
                return _metrics;
            }
        }

        /// <summary>
        /// Gets the last page results (always null for MQTT-TEXT monitor)
        /// </summary>
        public IPageResult PageResult
        {
            get
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Adds MQTT metric to this step's metric result
        /// </summary>
        /// <returns>the metric added</returns>
        public MqttMetrics AddMetric()
        {
            // Each call appends, and CurrentMetric always refers to the newest metric.
            MqttMetrics metric = new MqttMetrics();
            _metrics.Add(metric);
            return metric;
        }

        #region Fields
        private Dictionary<String, Object> _otherData;
        private List<MqttMetrics> _metrics = new List<MqttMetrics>();
        #endregion
    }

    /// <summary>
    /// implementation of test results metric
    /// </summary>
    internal class TestResults : ITestResults
    {
        #region Properties
        public StepResults CurrentStep
        {
            get
            {
                // Delegates to the single MonitorTestResults, so this is null until AddStep has
                // been called.
                return CurrentMonitorResults.CurrentStep;
            }
        }

        /// <summary>
        /// Gets all metrics of interest, such as the test timeframe
        /// </summary>
        public IReadOnlyDictionary<String, Object> OtherData
        {
            get
            {
                // Built once and cached; if read before SetEndTime, the stored timeframe uses the
                // end timestamp's default and later calls to SetEndTime do not update it.
                if (_otherData is null)
                {
                    _otherData = new Dictionary<String, Object>();
                    _otherData["common.results.metrics.timeframe.test"] =
                        new TimeFrame(_testBeginTimestamp, _testEndTimestamp);
                }

                return _otherData;
            }
        }

        /// <summary>
        /// Gets the monitor results
        /// </summary>
        public IReadOnlyList<IMonitorTestResults> MonitorResults
        {
            get
            {
                // The list is created lazily and always holds exactly one entry, the
                // CurrentMonitorResults instance.
                if (_monitorResults is null)
                {
                    _monitorResults = new List<IMonitorTestResults>()
                    {
                        CurrentMonitorResults
                    };
                }

                return _monitorResults;
            }
        }

        /// <summary>
        /// Gets the current monitor results
        /// </summary>
        public MonitorTestResults CurrentMonitorResults { get; private set; } = new MonitorTestResults();
        #endregion

        /// <summary>
        /// Initializes an instance of the <see cref="TestResults"/> class
        /// </summary>
        /// <param name="testBeginTimestamp">the test begin timestamp</param>
        private TestResults(
            Timestamp testBeginTimestamp)
        {
            _testBeginTimestamp = testBeginTimestamp;
        }

        /// <summary>
        /// Creates new test results from the specified begin timestamp
        /// </summary>
        /// <param name="testBeginTimestamp">the test begin timestamp</param>
        /// <returns>The test results created</returns>
        public static TestResults Create(
            Timestamp testBeginTimestamp)
        {
            return new TestResults(testBeginTimestamp);
        }

        /// <summary>
        /// Adds a step to this test result
        /// </summary>
        /// <returns>the step result associated with the test added</returns>
        public StepResults AddStep()
        {
            // Steps are always added to the one CurrentMonitorResults, which is the entry exposed
            // through MonitorResults.
            return CurrentMonitorResults.AddStep();
        }

        /// <summary>
        /// Sets the test end timestamp
        /// </summary>
        /// <param name="testEndTimestamp">test end timestamp to set</param>
        public void SetEndTime(Timestamp testEndTimestamp)
        {
            _testEndTimestamp = testEndTimestamp;
        }

        /// <summary>
        /// Gets test begin timestamp
        /// </summary>
        private Timestamp _testBeginTimestamp;

        /// <summary>
        /// Gets test end timestamp
        /// </summary>
        private Timestamp _testEndTimestamp;

        private Dictionary<String, Object> _otherData;
        private List<IMonitorTestResults> _monitorResults;
    }
}
