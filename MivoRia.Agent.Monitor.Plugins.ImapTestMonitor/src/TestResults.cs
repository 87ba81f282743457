/*
 * Holds a test run's results as a single MonitorTestResults, to which steps are added, plus the
 * test's begin and end timestamps. Instances come only from Create, which records the begin time.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.ImapTestMonitor
{
	internal class TestResults : ITestResults
	{
		private Dictionary<string, object> _otherData = null;
		private List<IMonitorTestResults> _monitorResults = null;
		private Timestamp _testBeginTimeStamp;
		private Timestamp _testEndTimeStamp;

		public IMonitorTestResults CurrentTestResults { get; private set; } = new MonitorTestResults();

		/// <summary>
		/// Casts to MonitorTestResults, the only type CurrentTestResults is given here.
		/// </summary>
		public IStepResults CurrentStep => ((MonitorTestResults)CurrentTestResults).CurrentStep;

		public IReadOnlyDictionary<string, object> OtherData
		{
			get
			{
				// Cached on first read, so SetEndTime must be called before OtherData is first
				// read; otherwise the timeframe keeps the default end timestamp.
				if (_otherData == null)
				{
					_otherData = new Dictionary<string, object>();
					_otherData["common.results.metrics.timeframe.test"] = new TimeFrame(_testBeginTimeStamp, _testEndTimeStamp);
				}

				return _otherData;
			}
		}

		public IReadOnlyList<IMonitorTestResults> MonitorResults
		{
			get
			{
				// Always a one-element list wrapping CurrentTestResults, created on first read.
				if (_monitorResults == null)
				{
					_monitorResults = new List<IMonitorTestResults>() { CurrentTestResults };
				}

				return _monitorResults;
			}
		}

		public static TestResults Create(Timestamp testBeginTimestamp)
		{
			return new TestResults(testBeginTimestamp);
		}

		public IStepResults AddStep()
		{
			return ((MonitorTestResults)CurrentTestResults).AddStep();
		}

		public void SetEndTime(Timestamp testEndTimestamp)
		{
			_testEndTimeStamp = testEndTimestamp;
		}

		private TestResults(Timestamp testBeginTimestamp)
		{
			_testBeginTimeStamp = testBeginTimestamp;
		}		
	}
}
