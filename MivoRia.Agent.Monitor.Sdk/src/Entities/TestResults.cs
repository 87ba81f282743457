using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Tools;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
	/// <summary>
	/// The object representing a set of monitor result using (scripted or not) checks.
	/// </summary>
	/// <seealso cref="MivoRia.Agent.Monitor.Domain.Entities.ITestResults" />
	/// <idtype />
	public class TestResults: ITestResults
	{
		/// <summary>
		/// The other data store.
		/// </summary>
		protected IDictionary<string, object> OtherDataStore { get; private set; }
		
		/// <summary>
		/// Gets the Current monitor result.
		/// </summary>
		/// <value>The most recently added monitor test result.</value>
		public IMonitorTestResults CurrentMonitorResult
		{
			get
			{
				// Reading the current result before any AppendMonitorResult throws rather than
				// returning null.
				if (_monitorResults.Count == 0)
				{
					throw new InvalidOperationException("the test monitor results collection is empty");
				}

				return _monitorResults.Last();
			}
		}

		/// <summary>
		/// Gets the OtherData dictionary (read-only dictionary suitable for serialization).
		/// </summary>
		/// <value>The Other Data store.</value>
		public virtual IReadOnlyDictionary<string, object> OtherData
		{
			get
			{
				if (OtherDataStore == null)
				{
					// The test time frame is fixed on the first read. If that read comes before
					// SetEndTime, the end stays at the default Timestamp for good.
					OtherDataStore = new Dictionary<string, object>();
					
					{
						// test metrics
						OtherDataStore["common.results.metrics.timeframe.test"] = new TimeFrame(_testBeginTimestamp, _testEndTimestamp);						
					}
				}

				return OtherDataStore as IReadOnlyDictionary<string, object>;
			}
		}
		
		/// <summary>
		/// Gets the monitor results for this test.
		/// </summary>
		/// <value>The monitor results.</value>
		public virtual IReadOnlyList<IMonitorTestResults> MonitorResults => _monitorResults;

		/// <summary>
		/// The monitor results
		/// </summary>
		private List<IMonitorTestResults> _monitorResults = new List<IMonitorTestResults>();

		/// <summary>
		/// Creates the empty the TestResults object.
		/// </summary>
		/// <param name="testBeginTimestamp">The test begin timestamp.</param>
		/// <returns>TestResults.</returns>
		public static TestResults Create(Timestamp testBeginTimestamp)
		{
			// Only the begin time is known at creation; the end time comes from SetEndTime.
			return new TestResults(testBeginTimestamp);
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TestResults"/> class.
		/// </summary>
		/// <param name="testBeginTimestamp">The test begin timestamp.</param>
		private TestResults(Timestamp testBeginTimestamp)
		{
			_testBeginTimestamp = testBeginTimestamp;
		}

		/// <summary>
		/// Appends the monitor result.
		/// </summary>
		/// <param name="monitorResult">The monitor result.</param>
		/// <returns>TestResults.</returns>
		public TestResults AppendMonitorResult(IMonitorTestResults monitorResult)
		{
			ValidationHelper.VerifyArgument(monitorResult, nameof(monitorResult));
			_monitorResults.Add(monitorResult);
			return this;
		}

		/// <summary>
		/// Sets the end time.
		/// </summary>
		/// <param name="testEndTimestamp">The test end timestamp.</param>
		public void SetEndTime(Timestamp testEndTimestamp)
		{
			// This has no effect on OtherData once OtherData has been read, because its time frame
			// is already built.
			_testEndTimestamp = testEndTimestamp;
		}
		
		/// <summary>
		/// The test begin timestamp
		/// </summary>
		private Timestamp _testBeginTimestamp;
		
		/// <summary>
		/// The test end timestamp
		/// </summary>
		private Timestamp _testEndTimestamp;		
	}
}
