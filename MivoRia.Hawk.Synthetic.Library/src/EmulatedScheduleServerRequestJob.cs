using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Agent.Foundation;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// Creates and manages a pool of emulated web requests used for executing multiple concurrent tests to multiple hosts (less timing accurate).
	/// Accesses the schedule server and gets all tests assigned to this node for that execution period.
	/// Creates a web request called by a <see cref="EmulatedWinHttpJob" />.
	/// Validates the web response. If good, adds the result to the the processing queue.
	/// </summary>
	public class EmulatedScheduleServerRequestJob : BaseScheduleServerRequestJob
	{
		#region Local Storage

		private static object _lockObject = new object();

		/// <summary>
		/// Static instance of the single EmulatedScheduleServerRequestJob.
		/// </summary>
		private static EmulatedScheduleServerRequestJob _instance;

		/// <summary>
		/// Object end point for the singleton object.
		/// </summary>
		public static EmulatedScheduleServerRequestJob Instance
		{
			[global::System.Diagnostics.DebuggerStepThrough]
			[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
			get {
				// This returns null until Init has been called.
				return _instance;
			}
		}

		/// <summary>
		/// Object end point to emulated web job pool.
		/// </summary>
		private EmulatedWinHttpJobPool _emulatedWinHttpJobPool;

		/// <summary>
		/// Returns the maximum number of tests to request per time interval.
		/// </summary>
		protected override int MaxTestsToRequest
		{
			get {
				// Before Initialize assigns the pool no tests are requested, because the limit
				// reads as zero.
				if (_emulatedWinHttpJobPool == null)
					return 0;

				return _emulatedWinHttpJobPool.MaxTestsToRequest;
			}
		}

		#endregion

		#region Constructors and Initialization/termination

		/// <summary>
		/// One time private per process initialization
		/// </summary>
		/// <param name="notifyNetworkOutage">The class that contains the notification.</param>
		private EmulatedScheduleServerRequestJob(INotifyNetworkOutage notifyNetworkOutage)
			: base(notifyNetworkOutage, AvailableMonitorType.EMULATED, CommonConfiguration.EmulatedScheduleServerRequestJobRunFreqSec,
				2500)
		{
			// Valid responses are routed to the pool through this handler for the lifetime of the
			// singleton.
			OnValidWebResponse += EmulatedScheduleServerRequestJob_OnValidWebResponse;
		}

		/// <summary>
		/// Creates an instance of this singleton object, once per application.
		/// </summary>
		/// <param name="notifyNetworkOutage">The class that contains the notification.</param>
		/// <returns>Singleton instance of this object.</returns>
		public static EmulatedScheduleServerRequestJob Init(INotifyNetworkOutage notifyNetworkOutage = null)
		{
			// The lock makes the null check and the assignment atomic, so concurrent callers
			// cannot create two instances; a second call throws instead of returning the existing
			// one.
			lock (_lockObject) {
				if (_instance == null)
					_instance = new EmulatedScheduleServerRequestJob(notifyNetworkOutage);
				else
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The '{0}' has already been initialized.",
						typeof(EmulatedScheduleServerRequestJob).Name));
			}

			return _instance;
		}

		/// <summary>
		/// Determines if there's more work to do.
		/// If the job pool and/or job queues are empty then a new request is made to get more time to run.
		/// </summary>
		/// <returns><c>true</c> if more work to do or <c>false</c> if otherwise.</returns>
		public override bool DoWork()
		{
			// The pool is started lazily on the first DoWork call rather than in Initialize, and
			// it is never started in test mode.
			if (_isFirstIteration) {
				if (!IsInTestMode)
					_emulatedWinHttpJobPool.Start();

				_isFirstIteration = false;
			}

			return base.DoWork();
		}

		/// <summary>
		/// Executes the direct tests inside the same thread.
		/// </summary>
		/// <param name="testPayload">Binary response data.</param>
		/// <param name="monitorSetId">Monitor set id.</param>
		/// <param name="workflowId">Work flow id.</param>
		/// <param name="testId">Test id.</param>
		/// <param name="expectedRuntime">Expected execution time.</param>
		public override void ExecuteDirectTests(byte[] testPayload, byte monitorSetId, string workflowId, string testId, DateTime expectedRuntime)
		{
			// Direct tests are validated on the calling thread, without going through the pool.
			ValidateResponseData(testPayload, monitorSetId, workflowId, testId, expectedRuntime);
		}

		/// <summary>
		/// Pause running the job pool threads.
		/// </summary>
		public override void Pause()
		{
			// The base job is paused first and then the pool; Resume follows the same order.
			base.Pause();
			_emulatedWinHttpJobPool.Pause();
		}

		/// <summary>
		/// Resume running the pool threads.
		/// </summary>
		public override void Resume()
		{
			base.Resume();
			_emulatedWinHttpJobPool.Resume();
		}

		/// <summary>
		/// Initialize the object.
		/// </summary>
		protected override void Initialize()
		{
			// The pool must be created before this job is initialized, otherwise the job fails
			// fast here instead of failing later on a null pool in DoWork, Pause or Resume.
			_emulatedWinHttpJobPool = EmulatedWinHttpJobPool.Instance;
			if (_emulatedWinHttpJobPool == null)
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
					"The '{0}' was not instantiated.", typeof(EmulatedWinHttpJobPool).Name));

			base.Initialize();
		}

		#endregion

		#region Public/Private Methods

		/// <summary>
		/// Resumes data processing in single threaded environment.
		/// </summary>
		protected override void ResumeWithoutPool()
		{
			// Only the base job is resumed here, because the pool is not used when running single
			// threaded.
			base.Resume();
		}

		/// <summary>
		/// Requests tests from the back end to execute (up to the max limit).
		/// Tests are spread across multiple web requests and each request will contain from 1-MAX_TESTS_TO_REQUEST_PER.
		/// </summary>
		/// <returns>True if there are more web requests to send or false if otherwise.</returns>
		protected override bool HasMoreWebRequests()
		{
			// When the free-standing mode is enabled this job never requests tests and defers
			// entirely to the base class.
			if (CommonConfiguration.FreeStandingHarmonyEnabled) return false;
			SyntheticNodeConfigurationData configData = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;
			// A missing configuration counts as enabled, so tests are still requested before the
			// first configuration has been received.
			bool monitorTypeEnabled = configData == null || configData.IsEnabledForMonitorTypeGroupEmulated;
			if (!IsInTestMode && monitorTypeEnabled) {
				// New requests are made only while fewer items are queued than the pool has jobs,
				// which keeps the queue from growing beyond what the workers can take.
				if (_emulatedWinHttpJobPool.CountQueue < _emulatedWinHttpJobPool.CountJobs) {
					// make more requests without delay.
					MakeRequest(0L, false);
				}
			}

			return base.HasMoreWebRequests();
		}

		/// <summary>
		/// Shutdown the entire process.
		/// </summary>
		protected override void Terminate()
		{
			// stop processing
			_emulatedWinHttpJobPool.Stop();

			base.Terminate();
		}

		#region Events

		/// <summary>
		/// Triggered once a valid web response is received.
		/// Execute all tests inside this response unless they have already been executed.
		/// </summary>
		/// <param name="sender">Calling object that triggered the event.</param>
		/// <param name="e">Event specific arguments.</param>
		private void EmulatedScheduleServerRequestJob_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e)
		{
			if (IsInTestMode)
				return;

			// extract the list of tests from the response.
			IList<SyntheticNodeTest> listTests = e.ListTests;
			// Only tests not already recorded in the queue dictionary are passed on, so a test
			// repeated across responses is not executed twice.
			if (CheckInQueueDictionary(listTests)) {
				_emulatedWinHttpJobPool.Enqueue(listTests, true);
			}
		}

		#endregion

		#endregion
	}
}
