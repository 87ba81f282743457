using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using SyntheticNodeTest = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler {

	/// <summary>
	/// This is the <see cref="ScheduleServerFeederTestJob"/> class.
	/// </summary>
	public class ScheduleServerFeederTestJob : FeederTestJob<ScheduleServerFeederTest> {

		#region Constructors and Init
		/// <summary>
		/// Represents the constructor of the <see cref="ScheduleServerFeederTestJob"/> class.
		/// </summary>
		protected ScheduleServerFeederTestJob() : base(false, false) {
			AppType = AvailableApplicationType.MonitorScheduleServer;
		}

		/// <summary>
		/// Represents the Init method of the <see cref="ScheduleServerFeederTestJob"/> class.
		/// </summary>
		/// <returns>The <see cref="FeederTestJob{ScheduleServerFeederTest}"/> associated with this method.</returns>
		public static FeederTestJob<ScheduleServerFeederTest> Init() {
			lock (_lockTest) {
				if (_instance == null) {
					_instance = new ScheduleServerFeederTestJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				} else {
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		/// <summary>
		/// Represents the AddParameters method of the <see cref="ScheduleServerFeederTestJob"/> class.
		/// </summary>
		/// <param name="parameters">The <see cref="ConfigParameterContainer"/> parameters collection.</param>
		public static void AddParameters(ConfigParameterContainer parameters) {
			AddParameters(parameters, AvailableApplicationType.MonitorScheduleServer);
		}

		/// <summary>
		/// Represents the AddParameters method of the <see cref="ScheduleServerFeederTestJob"/> class.
		/// </summary>
		/// <param name="parameters">The <see cref="ConfigParameterContainer"/> parameters collection.</param>
		/// <param name="applicationType">The <see cref="AvailableApplicationType"/> parameter.</param>
		public static void AddParameters(ConfigParameterContainer parameters, AvailableApplicationType applicationType) {
			if (applicationType == AvailableApplicationType.MonitorScheduleServer) {
				AddParameters(parameters, true, AvailableApplicationType.MonitorScheduleServer);
				FeederTestFlyweightJob.AddParametersForBgp(parameters);
				parameters.Add(new IntConfigParameter(ParameterQueueUpdateParallelization, ParameterQueueUpdateParallelizationDescription, ParameterQueueUpdateParallelizationLimits, (x) => QueueUpdateParallelization = x));
			}

			parameters.Add(new IntConfigParameter(ParameterMaxNodeToNodeLocations, ParameterMaxNodeToNodeLocationsDescription, ParameterMaxNodeToNodeLocationsLimits, (x) => MaxNodeToNodeLocations = x));
		}

		#endregion

		#region Public Properties and Methods

		/// <summary>
		/// Gets or sets the <see cref="FeederProductJob"/> object.
		/// </summary>
		public FeederProductJob ProductJob {
			get {
				lock (_lockTest) {
					return _feederProductJob;
				}
			}

			set {
				if (value != null) {
					lock (_lockTest) {
						_feederProductJob = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="FeederTestFolderJob"/> object.
		/// </summary>
		public FeederTestFolderJob TestFolderJob {
			get {
				lock (_lockTest) {
					return _feederTestFolderJob;
				}
			}

			set {
				if (value != null) {
					lock (_lockTest) {
						_feederTestFolderJob = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the percentage of CPUs to utilize when updating the internal test queue [0 (none), 5, 10, ..., 75].
		/// <para />
		/// If set to positive value, it'll do parallelized queue updates in the 'UpdateTestQueue' method using this value as
		/// a percentage of CPUs to apply towards parallelization.  At the minimum, it'll use 2 threads.
		/// <para />
		/// If set to zero, it won't parallelize the queue updates.
		/// </summary>
		public static int QueueUpdateParallelization {
			get => _queueUpdateParallelization;
			
			set => _queueUpdateParallelization = ParameterQueueUpdateParallelizationLimits.Validate(value);
		}

		/// <summary>
		/// Gets the count of recently removed (since the last time we successfully read from the db) items from the
		/// 'ScheduleServerDictionaryOld' dictionary.
		/// </summary>
		public int CountDictionaryRecentlyRemoved {
			get {
				lock (_lockDictionaryRecentlyRemoved) {
					return _dictionaryScheduleServerRecentlyRemoved?.Count ?? 0;
				}
			}
		}

		/// <summary>
		/// Gets the count of recently dequeued items from the current test queue.
		/// </summary>
		public int CountRecentlyDequeued {
			get { return Interlocked.Add(ref _countDequeued, 0); }
		}

		/// <summary>
		/// Gets the count of recently enqueued items from the current test queue.
		/// </summary>
		public int CountRecentlyEnqueued {
			get { return Interlocked.Add(ref _countEnqueued, 0); }
		}

		/// <summary>
		/// Gets the count of recently run frequency changes from the current test queue.
		/// </summary>
		public int CountRecentlyRunFrequencyChanged {
			get { return Interlocked.Add(ref _countRunFrequencyChanged, 0); }
		}

		/// <summary>
		/// Gets a value indicating if the internal test queue has been populated.
		/// </summary>
		internal bool HasPopulatedTestQueue {
			get { return _hasPopulatedTestQueue; }
			private set { _hasPopulatedTestQueue = value; }
		}

		/// <summary>
		/// Gets a value indicating if the <see cref="ScheduleServerFeederTest"/> dictionary has data in it or not.
		/// </summary>
		internal bool HasScheduleServerDictionary {
			get {
				Dictionary<long, ScheduleServerFeederTest> dict = _dictionaryScheduleServer;
				return 0 < (dict?.Count ?? 0);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the monitor ID parameter is exclusive.
		/// </summary>
		protected override bool IsMonitorParameterIdExclusive => false;

		/// <summary>
		/// Indexer for this type.
		/// </summary>
		/// <param name="id">The <see cref="ScheduleServerFeederTest"/> ID.</param>
		public ScheduleServerFeederTest this[long id] {
			get {
				ScheduleServerFeederTest test = null;
				Dictionary<long, ScheduleServerFeederTest> dict = _dictionaryScheduleServer;
				dict?.TryGetValue(id, out test);
				return test;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Finds the next expected run time of the given test for the given synthetic location.
		/// </summary>
		/// <param name="feederTest">The test to be examined.</param>
		/// <param name="queueTest">The associated queued test.</param>
		/// <param name="utcNow">Current UTC timestamp.</param>
		/// <param name="syntheticLocationId">The synthetic location ID.</param>
		/// <param name="geographyCityId">The associated geography city Id.</param>
		/// <param name="ispId">The associated Internet-service-provider Id.</param>
		/// <returns>The next expected run time, null if none was found.</returns>
		public static TestQueueFeederTestTime FindNextExpectedRunTime(ScheduleServerFeederTest feederTest, TestQueueFeederTest queueTest, DateTime utcNow, short syntheticLocationId, int geographyCityId, int ispId) {
			List<TestQueueFeederTestTime> listTimes = FindNextExpectedRunTimes(feederTest, queueTest, utcNow, syntheticLocationId, geographyCityId, ispId, DateTime.MinValue);
			if (0 < (listTimes?.Count ?? 0)) {
				return listTimes[0];
			}

			return null;
		}

		/// <summary>
		/// Finds the next expected run times of the given test for the given synthetic location.
		/// For bulk queued tests, all run times until <paramref name="utcFinalTimestamp"/> are collected.
		/// </summary>
		/// <param name="feederTest">The test to be examined.</param>
		/// <param name="queueTest">The associated queued test.</param>
		/// <param name="utcNow">Current UTC timestamp.</param>
		/// <param name="syntheticLocationId">The synthetic location ID.</param>
		/// <param name="geographyCityId">The associated geography city Id.</param>
		/// <param name="ispId">The associated Internet-service-provider Id.</param>
		/// <param name="utcFinalTimestamp">The final timestamp, used for bulk queued tests.</param>
		/// <returns>The list of expected run times, null if the test has expired.</returns>
		public static List<TestQueueFeederTestTime> FindNextExpectedRunTimes(ScheduleServerFeederTest feederTest, TestQueueFeederTestBase queueTest, DateTime utcNow, short syntheticLocationId, int geographyCityId, int ispId, DateTime utcFinalTimestamp) {
			// A null return means the test has expired; an empty list is possible for bulk tests
			// when no window before the final timestamp passes the schedule checks.
			DateTime nextExpectedRunTime = DateTime.MinValue;
			if (FeederTest.IsExpiredTest(feederTest, utcNow)) {
				return null;
			}

			bool isLastTimeCompleted = false;
			DateTime lastReportWindowTime = DateTime.MinValue;
			TestQueueFeederTestTime lastTime = queueTest.LastTime;
			var listTimes = new List<TestQueueFeederTestTime>();
			bool isBulk = queueTest is TestQueueFeederTestBulk;

			feederTest.GetCurrentScheduleMembers(out bool isRoundRobin, out FeederSchedule triggerSchedule, out FeederSchedule maintenanceSchedule, out FeederTimeZone feederTimeZone,
				out long offsetMSecs, out int crossLevelTestFlags, out long runMSecs);
			RunMinutes runMinutes = FeederTestFlyweightJob.ConvertToRunMinutes(runMSecs);

			if (null != lastTime) {
				lastReportWindowTime = lastTime.ReportWindowTime;
				// Bulk queue entries always count as completed, so they never reuse a pending
				// expected runtime and always search forward from the last report window.
				isLastTimeCompleted = !lastTime.ResponseTime.Equals(DateTime.MinValue) | isBulk;
				if (!isLastTimeCompleted) {
					DateTime lastExpectedRuntime = lastTime.ExpectedRuntime;
					if (!lastExpectedRuntime.Equals(DateTime.MinValue)) {
						TimeSpan spanMaxAge;
						switch (runMinutes) {
							case RunMinutes.Minutes1:
								spanMaxAge = TestQueueManagerJob.SpanMaxExpectedRuntimeAgeForMinuteFreq;
								break;
							case RunMinutes.Minutes2:
								spanMaxAge = TestQueueManagerJob.SpanMaxExpectedRuntimeAgeForTwoMinuteFreq;
								break;
							case RunMinutes.Minutes3:
								spanMaxAge = TestQueueManagerJob.SpanMaxExpectedRuntimeAgeForThreeMinuteFreq;
								break;
							case RunMinutes.Minutes4:
								spanMaxAge = TestQueueManagerJob.SpanMaxExpectedRuntimeAgeForMinutes4Freq;
								break;
							default:
								spanMaxAge = TestQueueManagerJob.SpanMaxExpectedRuntimeAge;
								break;
						}

						// A previous expected runtime that has not been answered is kept while it
						// is younger than the maximum age for its frequency, so an unanswered run
						// is handed out again instead of being replaced by a later slot.
						if ((utcNow - lastExpectedRuntime) < spanMaxAge) {
							listTimes.Add(new TestQueueFeederTestTime(lastReportWindowTime, lastExpectedRuntime));
							return listTimes;
						}
					}
				}
			}

			bool isMinuteFrequency = runMinutes == RunMinutes.Minutes1;
			byte groupNumber = 0;
			DateTime reportWindowTime = TestQueueManagerJob.GetReportWindowTime(utcNow, isMinuteFrequency, isBulk);
			IDictionary<short, int> dictionaryAdditionalSeconds = null;
			int? nodeIndex = null;
			long testId = queueTest.TestId;
			int iteration = 0;
			DateTime windowTime;

			// For non-bulk tests the loop ends after at most two passes: on the first valid time,
			// or at iteration 1, when whatever time was found (possibly MinValue) is recorded.
			// Bulk tests advance one run interval per pass until the final timestamp is reached.
			while (true) {
				if (FeederTest.DetermineReportWindowAgainstRunMSecs(reportWindowTime, runMSecs, offsetMSecs, out windowTime, isBulk, true)) {
					// When the last run completed, only windows after its report window qualify,
					// so the same window is never scheduled twice.
					if (!isLastTimeCompleted || windowTime > lastReportWindowTime) {
						if (isRoundRobin) {
							int roundRobinIntervals = FeederTest.GetRoundRobinIntervals(windowTime, runMSecs, offsetMSecs, isBulk);
							// A round-robin test that does not target this location in this
							// interval is marked with MinValue, which skips it and moves on to the
							// next interval.
							if (!feederTest.IsTargetingSyntheticLocationByRoundRobin(roundRobinIntervals, syntheticLocationId, geographyCityId, ispId, out dictionaryAdditionalSeconds, out groupNumber, ref nodeIndex)) {
								windowTime = DateTime.MinValue;
							}
						}

						if (!windowTime.Equals(DateTime.MinValue)) {
							bool hasAdditionalSeconds = FeederTest.HasCrossLevelTestFlag(crossLevelTestFlags, AvailableCrossLevelTestFlag.AdditionalSeconds);
							nextExpectedRunTime = FeederTest.GetNextExpectedRunTime(windowTime, runMSecs, testId, hasAdditionalSeconds, groupNumber, isBulk);
							if (hasAdditionalSeconds) {
								int additionalSeconds = TestQueueManagerJob.AdjustAdditionalSecondsViaFlooring(feederTest.GetSyntheticLocationAdditionalSeconds(syntheticLocationId, dictionaryAdditionalSeconds, nodeIndex), isMinuteFrequency);
								if (0 < additionalSeconds) {
									nextExpectedRunTime = nextExpectedRunTime.AddSeconds(additionalSeconds);
									// Adding the extra seconds can push the runtime into the next
									// report window; if it does, one full run interval is
									// subtracted so the run stays inside the window it was chosen
									// for.
									FeederTest.DetermineReportWindowAgainstRunMSecs(nextExpectedRunTime, runMSecs, offsetMSecs, out DateTime adjustedWindowTime, isBulk, false);
									if (windowTime < adjustedWindowTime) {
										nextExpectedRunTime = nextExpectedRunTime.AddMilliseconds(-runMSecs);
									}
								}
							}

							// Both checks must pass: the runtime must not be too far in the past
							// for its frequency, and it must fall inside the trigger schedule and
							// outside maintenance in the test's time zone.
							if (IsValidNextExpectedRuntime(utcNow, nextExpectedRunTime, runMinutes) && feederTest.IsValidRuntimeAndSchedule(triggerSchedule, maintenanceSchedule, nextExpectedRunTime, feederTimeZone)) {
								listTimes.Add(new TestQueueFeederTestTime(windowTime, nextExpectedRunTime));
								if (!isBulk) {
									break;
								}
							} else {
								nextExpectedRunTime = DateTime.MinValue;
							}
						}
					}
				}

				if (!isBulk) {
					// On the second pass a non-bulk test records the window even when no runtime
					// was found, so callers receive one entry with a MinValue runtime instead of
					// an empty list.
					if (!nextExpectedRunTime.Equals(DateTime.MinValue) || 1 == iteration) {
						listTimes.Add(new TestQueueFeederTestTime(windowTime, nextExpectedRunTime));
						break;
					}
				}

				reportWindowTime = reportWindowTime.AddMilliseconds(runMSecs);
				// In bulk mode a MinValue final timestamp stops the loop after the first pass,
				// because every window is at or above it.
				if (isBulk && reportWindowTime >= utcFinalTimestamp) {
					break;
				}

				iteration++;
			}

			return listTimes;
		}

		/// <summary>
		/// Determines whether the given next expected runtime is not too far in the past for the given run frequency.
		/// </summary>
		/// <param name="utcNow">Current UTC timestamp.</param>
		/// <param name="nextExpectedRuntime">The next expected runtime to be examined.</param>
		/// <param name="runMinutes">The run frequency.</param>
		/// <returns>True if the next expected runtime is valid.</returns>
		public static bool IsValidNextExpectedRuntime(DateTime utcNow, DateTime nextExpectedRuntime, RunMinutes runMinutes) {
			// Frequencies of one to five minutes tolerate a runtime slightly in the past, with a
			// span that depends on the frequency; any other frequency requires a runtime at or
			// after now.
			DateTime minimum;
			switch (runMinutes) {
				case RunMinutes.Minutes1:
					minimum = utcNow - TestQueueManagerJob.SpanMaxExpectedRuntimeInPastForMinuteFreq;
					break;
				case RunMinutes.Minutes2:
					minimum = utcNow - TestQueueManagerJob.SpanMaxExpectedRuntimeInPastForTwoMinuteFreq;
					break;
				case RunMinutes.Minutes3:
					minimum = utcNow - TestQueueManagerJob.SpanMaxExpectedRuntimeInPastForThreeMinuteFreq;
					break;
				case RunMinutes.Minutes4:
				case RunMinutes.Minutes5:
					minimum = utcNow - TestQueueManagerJob.SpanMaxExpectedRuntimeInPast;
					break;
				default:
					minimum = utcNow;
					break;
			}

			return nextExpectedRuntime >= minimum;
		}

		/// <summary>
		/// This method overrides the base <see cref="Job.DoPostWork(Nullable{DateTime})"/> method.
		/// We need to do validations against the data that was read in to see if all is groovy for our queue-manager.
		/// </summary>
		/// <param name="utcNowOverride">Set to a value only for unit testing purposes.</param>
		public override void DoPostWork(DateTime? utcNowOverride) {
			DateTime utcNow = utcNowOverride ?? DateTime.UtcNow;
			// The queue is rebuilt when it has never been populated, when new data was read, in
			// unit-test mode, or when five minutes have passed since the last successful rebuild.
			if (!HasPopulatedTestQueue
				|| base.HasNewData
				|| base.IsInUnitTestMode
				|| (_lastUpdateTestQueueTimestampUtc <= (utcNow - SpanUpdateTestQueue))
				) {

				UpdateTestQueue(utcNowOverride);

				if (HasPopulatedTestQueue) {
					// The quick retry frequency is used only until the first successful
					// population; after that the job switches to the reprioritize frequency.
					if (RunFrequencySecRetryQuickly == RunFrequencySec) {
						RunFrequencySec = TestQueueManagerJob.RunFreqSecReprioritize;
					}
					
					// The timestamp is stamped only after a successful population, so a failed
					// attempt is retried on the next run instead of waiting five minutes.
					_lastUpdateTestQueueTimestampUtc = utcNow;
				}
			}
		}

		/// <summary>
		/// Initializes the references to the required singleton jobs.
		/// </summary>
		protected override void Initialize() {
			//---- manager singleton jobs ----
			_testQueueManagerJob = TestQueueManagerJob.Instance;
			if (_testQueueManagerJob == null) {
				throw new SingletonNotInitializedException("TestQueueManagerJob");
			}

			//---- child singleton jobs ----
			_feederAlertGroupJob = FeederAlertGroupJob.Instance;
			if (_feederAlertGroupJob == null) {
				throw new SingletonNotInitializedException("FeederAlertGroupJob");
			}

			_feederBandwidthThrottleSettingsJob = FeederBandwidthThrottleSettingsJob.Instance;
			if (_feederBandwidthThrottleSettingsJob == null) {
				throw new SingletonNotInitializedException("FeederBandwidthThrottleSettingsJob");
			}

			_feederClientJob = FeederClientJob.Instance;
			if (_feederClientJob == null) {
				throw new SingletonNotInitializedException("FeederClientJob");
			}

			if (FeederCustomTestDataElementJob.Instance == null) {
				throw new SingletonNotInitializedException("FeederCustomTestDataElementJob");
			}

			_feederScheduleJob = FeederScheduleJob.Instance;
			if (_feederScheduleJob == null) {
				throw new SingletonNotInitializedException("FeederScheduleJob");
			}

			if (FeederSyntheticLocationGroupJob.Instance == null) {
				throw new SingletonNotInitializedException("FeederSyntheticLocationGroupJob");
			}

			_feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
			if (_feederSyntheticLocationJob == null) {
				throw new SingletonNotInitializedException("FeederSyntheticLocationJob");
			}

			_feederTestFolderJob = FeederTestFolderJob.Instance;
			if (_feederTestFolderJob == null) {
				throw new SingletonNotInitializedException("FeederTestFolderJob");
			}

			if (FeederTimeZoneJob.Instance == null) {
				throw new SingletonNotInitializedException("FeederTimeZoneJob");
			}

			_feederDivisionJob = FeederDivisionJob.Instance;
			if (_feederDivisionJob == null) {
				throw new SingletonNotInitializedException("FeederDivisionJob");
			}

			_feederProductJob = FeederProductJob.Instance;
			if (_feederProductJob == null) {
				throw new SingletonNotInitializedException("FeederProductJob");
			}

			if (FeederPushApiEndpointJob.Instance == null) {
				throw new SingletonNotInitializedException("FeederPushApiEndpointJob");
			}

			_syntheticNodeEmulatedPlusJob = SyntheticNodeEmulatedPlusJob.Instance;
			if (_syntheticNodeEmulatedPlusJob == null) {
				throw new SingletonNotInitializedException("SyntheticNodeEmulatedPlusJob");
			}

			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
			if (_timeIntervalMetricJob == null) {
				throw new SingletonNotInitializedException("TimeIntervalMetricJob");
			}

			base.Initialize();

			// Without a connection the job polls at the quick retry interval until the queue
			// becomes populated.
			if (!UseConnection) {
				RunFrequencySec = RunFrequencySecRetryQuickly;
			}
		}

		/// <summary>
		/// Do reading, which only when complete successfully, it will piece-meal update the 'ScheduleServerDictionaryOld' with the latest data.
		/// <para />
		/// The method will also call <see cref="UpdateRecentlyRemovedDictionary"/>.
		/// </summary>
		/// <returns>True if success.</returns>
		protected override bool DoWorkReading() {
			// The dictionary is captured before the base read replaces it; after a successful read
			// it is narrowed down to the tests that are no longer active.
			Dictionary<long, ScheduleServerFeederTest> dictionary = GetDictionary();

			bool rv = base.DoWorkReading();
			if (rv) {
				UpdateRecentlyRemovedDictionary(dictionary);
			}

			return rv;
		}

		/// <inheritdoc />
		protected override string CreateAdditionalTableRecordsForSearchOnClick() {
			string rv = base.CreateAdditionalTableRecordsForSearchOnClick();
			var monitorParamForSynLocId = new MonitorParameter(MonitorParameterSyntheticLocationId, "Synthetic-Location-ID", MonitorParameter.DataType.Int16);
			ApplyAdditionalMonitorParameterToDefaultMonitorParameters(monitorParamForSynLocId);
			return rv;
		}

		/// <inheritdoc />
		protected override string GetMonitorContentKeyValueRecords(MonitorFormat format) {
			var html = new HtmlWriter(2048);
			html.Append(base.GetMonitorContentKeyValueRecords(format));
			html.TableKeyValueRecord("Count-Dictionary-Recently-Removed-Tests", CountDictionaryRecentlyRemoved);
			return html.ToString();
		}

		/// <inheritdoc />
		public override byte[] GetMonitorResultsBinary(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
			// A node-specific view is produced only when both a non-negative test id and a
			// positive node id parse; otherwise the base monitor output is returned.
			if (0 < (parameters?.Count ?? 0)
				&& parameters.TryGetValue("id", out string value)
				&& long.TryParse(value, out long testId)
				&& 0 <= testId
				&& parameters.TryGetValue(MonitorParameterSyntheticLocationId, out value)
				&& short.TryParse(value, out short nodeId)
				&& 0 < nodeId
				) {

				SyntheticNodeTest syntheticNodeTest = GetSyntheticNodeTest(DateTime.UtcNow, testId, null, nodeId, null);
				if (null != syntheticNodeTest) {
					var html = new HtmlWriter();
					var format = default(MonitorFormat);
					FeederJob.SetContentTypeHtml(responseContext);
					html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}{string.Format(":{0}={1}:node:{2}", "id", testId, nodeId)}"));
					html.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, syntheticNodeTest));
					html.BodyEndHtmlEnd();

					byte[] reply = Encoding.UTF8.GetBytes(html.ToString());
					return reply;
				}
			}

			return base.GetMonitorResultsBinary(parameters, responseContext);
		}

		/// <inheritdoc />
		public override void SetDictionaryForUnitTest(Dictionary<long, ScheduleServerFeederTest> dictionary) {
			base.SetDictionaryForUnitTest(dictionary);
			_dictionaryScheduleServer = dictionary;
		}

		/// <summary>
		/// Gets the list of authentication IDs associated to the given product, test folder, and test.
		/// </summary>
		/// <param name="productId">The Id of the product.</param>
		/// <param name="testFolderId">The Id of the test folder.</param>
		/// <param name="test">The associated test to be examined.</param>
		/// <param name="dictionaryTestFolderIds">The test folder IDs dictionary used for hierarachy processing.</param>
		/// <returns>The list of authentication IDs, null if none are available.</returns>
		public IList<int> GetListAuthenticationIds(int productId, int testFolderId, FeederTest test, Dictionary<int, bool> dictionaryTestFolderIds) {
			var missing = false;
			ITestAuthenticationSettings assoc = null;
			GetAuthenticationSettings(productId, testFolderId, test, ref assoc, ref missing, dictionaryTestFolderIds);
			return assoc?.ListAuthenticationIds;
		}

		/// <summary>
		/// Gets the list of proxy config IDs associated to the given product, test folder, and test.
		/// </summary>
		/// <param name="productId">The Id of the product.</param>
		/// <param name="testFolderId">The Id of the test folder.</param>
		/// <param name="test">The associated test to be examined.</param>
		/// <param name="dictionaryTestFolderIds">The test folder IDs dictionary used for hierarachy processing.</param>
		/// <returns>The list of proxy config IDs, null if none are available.</returns>
		public IList<int> GetListProxyConfigIds(int productId, int testFolderId, FeederTest test, Dictionary<int, bool> dictionaryTestFolderIds) {
			var missing = false;
			ITestAuthenticationSettings assoc = null;
			GetAuthenticationSettings(productId, testFolderId, test, ref assoc, ref missing, dictionaryTestFolderIds);
			return assoc?.ListProxyConfigIds;
		}

		/// <summary>
		/// Gets the certificate bytes associated to the given test.
		/// </summary>
		/// <param name="productId">The Id of the product.</param>
		/// <param name="testFolderId">The Id of the test folder.</param>
		/// <param name="test">The associated test to be examined.</param>
		/// <param name="dictionaryTestFolderIds">The test folder IDs dictionary used for hierarachy processing.</param>
		/// <param name="certificateIsActive">Assigned to true if the certificate, which could be null, is active.</param>
		/// <returns>The certificate bytes.</returns>
		public byte[] GetCertificateData(int productId, int testFolderId, FeederTest test, Dictionary<int, bool> dictionaryTestFolderIds, out bool certificateIsActive) {
			var missing = false;
			ITestAuthenticationSettings assoc = null;
			GetAuthenticationSettings(productId, testFolderId, test, ref assoc, ref missing, dictionaryTestFolderIds);
			// When no settings are resolved, the certificate counts as active; only an explicit
			// false from the settings marks it inactive.
			certificateIsActive = assoc?.CertificateIsActive != false;
			return assoc?.CertificateData;
		}

		/// <summary>
		/// For the given test, it'll create the synthetic node test.
		/// </summary>
		/// <param name="utcNow">Current UTC timestamp. If set to <see cref="DateTime.MinValue"/>, then <see cref="DateTime.UtcNow"/> will be used.</param>
		/// <param name="testId">The test to be examined.</param>
		/// <param name="monitorTypeId">The optional monitor type ID to be utilized. If null, then the primary monitor type will be selected.</param>
		/// <param name="nodeId">The synthetic location ID.</param>
		/// <param name="syntheticLocationIpAddress">The optional synthetic location IP address. If not provided, it'll be determined by the 1st IP address.</param>
		/// <returns>The resulting <see cref="SyntheticNodeTest"/> object.</returns>
		public SyntheticNodeTest GetSyntheticNodeTest(DateTime utcNow, long testId, byte? monitorTypeId, short nodeId, string syntheticLocationIpAddress) {
			ScheduleServerFeederTest test = this[testId];
			if (null == test) {
				return null;
			}

			FeederSyntheticLocation feederSyntheticLocation = _feederSyntheticLocationJob[nodeId];
			SyntheticNodeTest synthTest = GetSyntheticNodeTest(
				utcNow,
				test,
				System.DateTime.MinValue,
				System.DateTime.MinValue,
				0,
				nodeId,
				syntheticLocationIpAddress,
				feederSyntheticLocation?.GeographyCityId ?? 0,
				feederSyntheticLocation?.InternetServiceProviderId ?? 0,
				true,
				false,
				feederSyntheticLocation?.SyntheticNetworkTypeId != null ? (AvailableSyntheticNetworkType)feederSyntheticLocation.SyntheticNetworkTypeId : (AvailableSyntheticNetworkType?)null,
				true);

			// Without a requested monitor type the test's flags stay, so the primary one is selected.
			if (null != monitorTypeId) {
				synthTest.MonitorTypeBitFlags = SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId.Value);
			}

			return synthTest;
		}

		/// <summary>
		/// Dequeues the next synthetic nodes to be utilized.
		/// </summary>
		/// <param name="utcNow">The UTC now.</param>
		/// <param name="syntheticLocationId">The synthetic location ID</param>
		/// <param name="syntheticLocationIpAddress">The synthetic location IP address.</param>
		/// <param name="nodeIdentifier">The node identifier.</param>
		/// <param name="dictionaryMonitorGroupDetails">
		/// The monitor group details dictionary indexed by monitor type ID with the next count value
		/// (if 0, then no group count limit imposed) as the value.
		/// </param>
		/// <param name="monitorTypeBitFlagsByMachine">The optional machine monitor type bit flags.</param>
		/// <returns>The list of synthetic nodes to be utilized.</returns>
		public IList<SyntheticNodeTest> DequeueSyntheticNodeTests(DateTime utcNow, short syntheticLocationId, string syntheticLocationIpAddress, string nodeIdentifier, IDictionary<byte, byte> dictionaryMonitorGroupDetails, long? monitorTypeBitFlagsByMachine = default) {
			return _testQueueManagerJob.DequeueNextTests(utcNow, syntheticLocationId, syntheticLocationIpAddress, nodeIdentifier, dictionaryMonitorGroupDetails, monitorTypeBitFlagsByMachine);
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Reladed to a concern about many of the tests in the queue being in the recentlyRemoved bucket because they were never removed when edited.
		/// 
		/// This function is called after the on-demand (pair-wise) processing, just in case there's something that was previously removed but is
		/// now activated again.
		/// </summary>
		public void UpdateRecentlyRemovedDictionary(Dictionary<long, ScheduleServerFeederTest> dictionaryRecentlyRemoved) {

			// Only need to process items which are in the recentlyRemovedDictionary.
			if (null != dictionaryRecentlyRemoved) {
				// Any test still present and actually active is dropped from the removed set, so a
				// test that was deactivated and then reactivated is not dequeued.
				lock (_lockDictionary) {
					if (null != _dictionary) {
						foreach (KeyValuePair<long, ScheduleServerFeederTest> item in _dictionary) {
							if (item.Value.IsActiveActual) {
								dictionaryRecentlyRemoved.Remove(item.Key);
							}
						}
					}

					// An empty removed set is stored as null, so the removed count reads 0 and the
					// dequeue pass in the queue update is skipped.
					if (0 == dictionaryRecentlyRemoved.Count) {
						dictionaryRecentlyRemoved = null;
					}
				}
			} else {
				dictionaryRecentlyRemoved = null;
			}

			lock (_lockDictionaryRecentlyRemoved) {
				_dictionaryScheduleServerRecentlyRemoved = dictionaryRecentlyRemoved;
			}
		}

		/// <summary>
		/// Gets a dictionary of test IDs with <see cref="ScheduleServerFeederTest"/> tests for Web Page Tests
		/// </summary>
		/// <returns></returns>
		public Dictionary<long, ScheduleServerFeederTest> GetWptTests() {
			lock (_lockDictionary) {
				// Returns null, not an empty dictionary, when nothing is loaded.
				return 0 < Count ? _dictionary.Values.Where(t => t.IsEnabledForWebPageTest).ToDictionary(t => t.Id, t => t) : null;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Gets the authentication settings based off the given product and test folder, and/or given test.
		/// The search hierarchy is as follows:
		/// 1) Test exclusive settings
		/// 2) Test Folder exclusive setttings
		/// 3) Product settings.
		/// </summary>
		/// <param name="productId">The optional product Id, of which if non-positive, it'll be ignored.</param>
		/// <param name="testFolderId">The optional test folder Id, of which if non-positive, it'll be ignored.</param>
		/// <param name="test">The optional <see cref="FeederTest"/> object, of which if null, it'll be ignored.</param>
		/// <param name="testAuthenticationSettings">The resulting <see cref="ITestAuthenticationSettings"/> object, if null '<paramref name="isMissingSomething"/>' will be set to true.</param>
		/// <param name="isMissingSomething">
		/// Assign to true, which it'll be if the given test folder or product doesn't exist.  Will be ignored if <paramref name="testAuthenticationSettings"/> is not null.
		/// <para />
		/// If there is truly nothing available, then 'true' will be assigned.  Should be assigned to false by the caller first.
		/// </param>
		/// <param name="dictionaryTestFolderIds">The test folder IDs dictionary used for hierarachy processing.</param>
		/// <returns>True if properly set to valid settings.</returns>
		private bool GetAuthenticationSettings(int productId, int testFolderId, FeederTest test, ref ITestAuthenticationSettings testAuthenticationSettings, ref bool isMissingSomething, Dictionary<int, bool> dictionaryTestFolderIds) {
			bool found = false;

			// Resolution order: the test's own settings when it does not defer to its parent, then
			// the folder chain, then the product. The first match wins.
			if ((null != test) && !test.UtilizeRequestSettingParent) {
				found = true;
				testAuthenticationSettings = test;
			}

			// Once a folder or product is found to be missing, the remaining levels are skipped
			// and nothing is resolved.
			if (!found && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId,dictionaryTestFolderIds)) {
				FeederTestFolder testFolder = _feederTestFolderJob[testFolderId];
				if (null != testFolder) {
					if (testFolder.UtilizeRequestSettingSpecific) {
						found = true;
						testAuthenticationSettings = testFolder;
					} else if (0 < testFolder.ParentId) {
						// A recursive call passes product 0 so it resolves only the folder chain;
						// the product level is checked once, here, on the way back out.
						found = GetAuthenticationSettings(0, testFolder.ParentId, null, ref testAuthenticationSettings, ref isMissingSomething, dictionaryTestFolderIds);
					}
				} else {
					isMissingSomething = true;
				}
			}

			if (!found && !isMissingSomething && (0 < productId)) {
				FeederProduct product = _feederProductJob[productId];
				if (null != product) {
					found = true;
					testAuthenticationSettings = product;
				} else {
					isMissingSomething = true;
				}
			}

			return found;
		}

		/// <summary>
		/// Gets the associated advanced settings via the following hierarchy resolution [Test (if not utilizing parent), Test Folder (until all parent folders have been exhausted), Product].
		/// </summary>
		/// <param name="productId">The Id of the product associated to this test.</param>
		/// <param name="testFolderId">The Id of the test folder associated to this test, which might be a non-positive Id.</param>
		/// <param name="test">The test in question associated to the given thresholds, which might be null.</param>
		/// <param name="isMissingSomething">Assigned as true if a product or test folder doesn't exist even though its/they're are associated to <paramref name="test"/>.</param>
		/// <param name="useParent">Assigned a value to reflect if something was found, in which case it'll be set to false, or something that was not found.</param>
		/// <param name="dictionaryTestFolderIds">The test folder IDs dictionary used for hierarachy processing.</param>
		/// <returns>The <see cref="IAssociatedAdvancedSettings"/> object, which might be null if <paramref name="isMissingSomething"/> is assigned as true.</returns>
		public IAssociatedAdvancedSettings GetAssociatedAdvancedSettings(int productId, int testFolderId, FeederTest test, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds) {
			IAssociatedAdvancedSettings retVal = null;

			if (null != test) {
				useParent = test.UtilizeAdvancedSettingParent;
				if (!useParent) {
					retVal = test;
				}
			}

			// useParent stays true through folder levels that defer to their parent, so the
			// product is consulted only when the whole chain defers.
			if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds)) {
				FeederTestFolder testFolder = _feederTestFolderJob[testFolderId];
				if (null != testFolder) {
					useParent = testFolder.UtilizeAdvancedSettingParent;
					if (!useParent) {
						retVal = testFolder.AssociatedAdvancedSettings;
					} else if (0 < testFolder.ParentId) {
						retVal = GetAssociatedAdvancedSettings(0, testFolder.ParentId, null, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
					}
				} else {
					isMissingSomething = true;
				}
			}

			if (useParent && !isMissingSomething && (0 < productId)) {
				FeederProduct product = _feederProductJob[productId];
				if (null != product) {
					retVal = product.AssociatedAdvancedSettings;
				} else {
					isMissingSomething = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Gets the list of synthetic location group IDs based off the given product and test folder, and/or given test.
		/// The search hierarchy is as follows:
		/// 1) Test settings
		/// 2) Test Folder settings
		/// 3) Product settings.
		/// </summary>
		/// <param name="productId">The optional product Id, of which if non-positive, it'll be ignored.</param>
		/// <param name="testFolderId">The optional test folder Id, of which if non-positive, it'll be ignored.</param>
		/// <param name="test">The optional <see cref="FeederTest"/> object, of which if null, it'll be ignored.</param>
		/// <param name="isMissingSomething">
		/// Assign to true, which it'll be if the given product/test-folder doesn't exist, hence we pass it by referece as an optimization for the calling code.
		/// </param>
		/// <param name="useParent">Assigned a value to reflect if something was found, in which case it'll be set to false, or something that was not found.</param>
		/// <param name="dictionaryTestFolderIds">The test folder IDs dictionary used for hierarachy processing.</param>
		/// <returns>The found list of synthetic location group IDs.</returns>
		private IList<int> GetListSyntheticLocationGroupIds(int productId, int testFolderId, FeederTest test, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds) {
			IList<int> listSynthLocGroupIds = null;

			if (null != test) {
				useParent = test.UtilizeScheduleSettingParent;
				if (!useParent) {
					listSynthLocGroupIds = test.ListSyntheticLocationGroupIds;
				}
			}

			if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds)) {
				FeederTestFolder testFolder = _feederTestFolderJob[testFolderId];
				if (null != testFolder) {
					useParent = testFolder.UtilizeScheduleSettingParent;
					if (!useParent) {
						listSynthLocGroupIds = testFolder.ListSyntheticLocationGroupIds;
					} else if (0 < testFolder.ParentId) {
						listSynthLocGroupIds = GetListSyntheticLocationGroupIds(0, testFolder.ParentId, null, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
					}
				} else {
					isMissingSomething = true;
				}
			}

			if (useParent && !isMissingSomething && (0 < productId)) {
				FeederProduct product = _feederProductJob[productId];
				if (null != product) {
					listSynthLocGroupIds = product.ListSyntheticLocationGroupIds;
				} else {
					isMissingSomething = true;
				}
			}

			return listSynthLocGroupIds;
		}

		/// <summary>
		/// This method creates a <see cref="SyntheticNodeTest"/> object containing all the properly populated attributes
		/// (based off the given test and targeting information).
		/// </summary>
		/// <param name="utcNow">Current UTC timestamp.</param>
		/// <param name="test">The <see cref="ScheduleServerFeederTest"/> test.</param>
		/// <param name="reportWindowTime">The test's report window timestamp.</param>
		/// <param name="expectedRunTime">The test's expected runtime timestamp.</param>
		/// <param name="groupNumber">The monitor group number, which is assigned for targeted nodes that have the alternating minute flipped on.</param>
		/// <param name="syntheticLocationId">The node to be associated with the created SyntheticNodeTest.</param>
		/// <param name="syntheticLocationIpAddress">The node IP address to be assigned to the created SyntheticNodeTest.</param>
		/// <param name="geographyCityId">The associated geography city Id.</param>
		/// <param name="ispId">The associated Internet-service-provider Id.</param>
		/// <param name="allowMiniHarLog">The boolean to determine if we support resulting in a mini har log if the test has the correct run settings.</param>
		/// <param name="ignoreAlertGroups">The boolean to determine if we should drop the alert groups.</param>
		/// <param name="syntheticNetworkType">The optional <see cref="AvailableSyntheticNetworkType"/>, which if null, will pull the network type from the node's associated network type Id.</param>
		/// <param name="stripFeoAdditionalMonitor">[Default = true] The optional boolean to determine if we should drop the synthetic/FEO desktop.</param>
		/// <returns>The resulting <see cref="SyntheticNodeTest"/> object.</returns>
		internal static SyntheticNodeTest GetSyntheticNodeTest(DateTime utcNow, ScheduleServerFeederTest test, DateTime reportWindowTime, DateTime expectedRunTime, byte groupNumber, short syntheticLocationId, string syntheticLocationIpAddress, int geographyCityId, int ispId, bool allowMiniHarLog = false, bool ignoreAlertGroups = false, AvailableSyntheticNetworkType? syntheticNetworkType = default, bool stripFeoAdditionalMonitor = true) {

			test.GetCurrentReadyMembers(reportWindowTime, syntheticLocationId, geographyCityId, ispId, out FeederAlertGroup feederAlertGroup, out FeederAlertGroup apiAlertGroup,
				out FeederDivision feederDivision, out FeederClient feederClient, out IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeadersActual,
				out IList<FeederCustomTestDataElementFlyweight> listCustomTestDataElements, out byte authenticationPreferenceId, out string domainName, out bool stripMonitorForUserValidate,
				out byte[] certificateData, out byte[] dependencyData, out MiniHarLog miniHarLog, out long monitorTypeBitFlags, out int runIntervalOfWeekIndex,
				out int countTargetedNodesPerScheduleWindow, out int sortedNodeIndex, out byte[] snapshotData, out IList<FeederAuthentication> listActualAuthentications,
				out FeederBandwidthThrottleSettings bandwidthThrottleSettings, out IAssociatedAdvancedSettings associatedAdvancedSettings, out string url, out string urlRedirect,
				out FeederPushApiEndpoint pushApiEndpoint, out IList<SyntheticNodeTest.NodeToNodeInfo> listNodeToNodeInfo, out IList<FeederAuthentication> listActualTokenAuthentications,
				out List<FeederProxyConfig> listProxyConfigs);

			if (test.TestType == AvailableTestType.Snmp) {
				// Group-alerts are not applicable for SNMP tests.
				ignoreAlertGroups = true;
			}

			if (ignoreAlertGroups) {
				feederAlertGroup = null;
				apiAlertGroup = null;
			}

			// The run frequency is clamped to at least one minute, so a zero value from the flags
			// does not reach the node test.
			RunMinutes runMinutes = (RunMinutes)Math.Max(1, (int)FeederTestFlyweightJob.ConvertToRunMinutes(monitorTypeBitFlags));

			var test2 = new SyntheticNodeTest(test, feederAlertGroup, apiAlertGroup, feederDivision, feederClient, listRequestHeadersActual,
				listCustomTestDataElements, reportWindowTime, utcNow, expectedRunTime, runMinutes, authenticationPreferenceId, domainName, stripMonitorForUserValidate, certificateData,
				dependencyData, listActualAuthentications, associatedAdvancedSettings, syntheticLocationId, bandwidthThrottleSettings, syntheticLocationIpAddress,
				syntheticNetworkType, url, urlRedirect, pushApiEndpoint, listNodeToNodeInfo, listActualTokenAuthentications, true, listProxyConfigs);

			// A mini HAR log replaces the URL and post data; otherwise multi-page and transaction
			// tests take their URL from the bulk URLs for the window, or for now when no window is
			// given.
			if (allowMiniHarLog && (null != miniHarLog)) {
				test2.MiniHarLogObject = miniHarLog;
				test2.RequestPostData = null;
				test2.Url = null;
			} else if ((test.TestType == AvailableTestType.WebPageMulti) || (test.TestType == AvailableTestType.WebTransaction)) {
				DateTime reportWindowTimeToUse = (reportWindowTime.Equals(System.DateTime.MinValue)) ? utcNow : reportWindowTime;
				test.UpdateTestUrlFromBulkUrls(test2, reportWindowTimeToUse);
			}

			// Snapshot data, when present, overrides the certificate data on the node test.
			if (null != snapshotData) {
				test2.CertificateData = snapshotData;
			}

			test2.GroupNumber = groupNumber;
			test2.CountTargetedNodesPerScheduleWindow = countTargetedNodesPerScheduleWindow;
			test2.RunIntervalOfWeekIndex = runIntervalOfWeekIndex;
			test2.SortedNodeIndex = sortedNodeIndex;
			test2.ApplyMacros(utcNow, syntheticLocationId, false);

			if (stripFeoAdditionalMonitor) {
				test2.DoBrowserFeoDesktop = false;
			}

			return test2;
		}

		/// <summary>
		/// It'll determine whether or not the given test (based off its test folder, division, and client), is enabled.
		/// </summary>
		/// <param name="feederTest">The test to be examined.</param>
		/// <param name="syntheticLocationId">The targeted synthetic-location for which we check that this test is targeting it or not. Any non-positive value will be ignored.</param>
		/// <param name="feederDivision">The associated feeder division.</param>
		/// <param name="feederClient">The associated feeder client.</param>
		/// <returns>True if the test is active.</returns>
		internal bool IsActiveTest(ScheduleServerFeederTest feederTest, short syntheticLocationId, FeederDivision feederDivision, FeederClient feederClient) {
			// A missing division or client counts as inactive. The client is checked only when the
			// division's parent is a client.
			if (true != feederDivision?.IsActive) {
				return false;
			}

			if (feederDivision.IsParentClient) {
				if (true != feederClient?.IsActive) {
					return false;
				}
			}

			FeederProduct product = _feederProductJob[feederTest.ProductId];
			if (true != product?.IsActive) {
				return false;
			}

			if (0 < feederTest.TestFolderId) {
				FeederTestFolder folder = _feederTestFolderJob[feederTest.TestFolderId];
				// The walk climbs toward the root while each folder is active; it stops at the
				// first inactive or missing folder, and that folder decides the result.
				while ((null != folder) && folder.IsActive && (0 < folder.ParentId)) {
					folder = _feederTestFolderJob[folder.ParentId];
				}

				if (true != folder?.IsActive) {
					return false;
				}
			}

			return feederTest.IsTargetingSyntheticLocation(syntheticLocationId);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// This method checks all loaded tests to verify whether or not they're valid within the current time, and updates the test queue accordingly.
		/// </summary>
		/// <param name="utcNowOverride">Set to a value only for unit testing purposes.</param>
		void UpdateTestQueue(DateTime? utcNowOverride) {
			Dictionary<long, ScheduleServerFeederTest> dictionary;

			ILogger log = Log;
			// Updates are skipped until the queue manager has finished its first reprioritization
			// and has queue jobs; otherwise enqueued tests would have nowhere to go.
			if ((_testQueueManagerJob.IsFirstReprioritization == false) && (0 < _testQueueManagerJob.Count)) {
				LoggerTimer timer = new LoggerTimer(log);
				StopWatch watch = new StopWatch(true);

				_utcNow = utcNowOverride ?? timer.UtcStartTime;
				_listQueueJobs = _testQueueManagerJob.GetListQueueJobs();
				_syntheticPopulationId = FeederMachineJob.Instance.SyntheticPopulationId;
				_hasPreviousDictionary = HasScheduleServerDictionary;

				_countDequeued = 0;
				_countEnqueued = 0;
				_countRunFrequencyChanged = 0;

				bool isParallelized = 0 < _queueUpdateParallelization;
				Dictionary<long, ScheduleServerFeederTest> dictionaryNew = null;
				ConcurrentDictionary<long, ScheduleServerFeederTest> dictionaryNewConcurrent = null;

				lock (_lockDictionary) {
					dictionary = _dictionary;
				}

				var count = (null != dictionary) ? dictionary.Count : 0;
				if (0 < count) {
					var tests = dictionary.Values.ToArray();
					// Capacity of 1 + 2n leaves room for growth so the new dictionary is not
					// resized while it is filled. For example, 500 tests give a capacity of 1001.
					var entryCount = 1 + (2 * count);

					if (isParallelized) {
						// Degree of parallelism is the rounded percentage of processor count, with
						// a floor of 2. For example, 8 CPUs at 50% give 4 threads, and 2 CPUs at
						// 50% give 2.
						var options = new ParallelOptions { MaxDegreeOfParallelism = (int)(Math.Max(2.0d, Math.Round(Environment.ProcessorCount * (_queueUpdateParallelization / 100.0d)))) };
						dictionaryNewConcurrent = new ConcurrentDictionary<long, ScheduleServerFeederTest>(options.MaxDegreeOfParallelism, entryCount);

						// Range partitions give each worker a contiguous slice of the array,
						// avoiding one delegate call per test.
						var listPartitions = Partitioner.Create(0, count);
						Parallel.ForEach(listPartitions, options, (range) => {
							for (var idx = range.Item1; idx < range.Item2; idx++) {
								UpdateTestQueueForSpecificTest(tests[idx], dictionaryNewConcurrent);
							}
						});
					} else {
						dictionaryNew = new Dictionary<long, ScheduleServerFeederTest>(entryCount);
						foreach (ScheduleServerFeederTest feederTest in tests) {
							UpdateTestQueueForSpecificTest(feederTest, dictionaryNew);
						}
					}
				}

				// Now dequeue from the queue manager those corresponding tests that are currently in the recently-removed dictionary.
				int countRecentlyRemoved;
				ScheduleServerFeederTest[] recentlyRemoveds;
				lock (_lockDictionaryRecentlyRemoved) {
					countRecentlyRemoved = _dictionaryScheduleServerRecentlyRemoved?.Count ?? 0;
					recentlyRemoveds = (0 < countRecentlyRemoved) ? _dictionaryScheduleServerRecentlyRemoved.Values.ToArray() : null;
				}

				if (null != recentlyRemoveds) {
					foreach (ScheduleServerFeederTest feederTestRecentlyRemoved in recentlyRemoveds) {
						// Removed tests are dequeued after the per-test pass, so a test removed
						// from the data is taken out even though no live definition visited it.
						Interlocked.Add(ref _countDequeued, _testQueueManagerJob.Remove(feederTestRecentlyRemoved.Id, _listQueueJobs));
					}
				}

				if (isParallelized) {
					// The new dictionary replaces the old one only after all tests are processed,
					// because GetPreviousFeederTest reads the old dictionary during the pass.
					_dictionaryScheduleServer = (null != dictionaryNewConcurrent) ? new Dictionary<long, ScheduleServerFeederTest>(dictionaryNewConcurrent) : null;
				} else {
					_dictionaryScheduleServer = dictionaryNew;
				}

				//
				// Update timer suffix, stop timing, and add metric.
				//
				timer.Counter = count;
				timer.Suffix = $"enqueued={_countEnqueued}, dequeued={_countDequeued}, run-freq-changed={_countRunFrequencyChanged}";
				timer.Stop();

				_timeIntervalMetricJob.AddMetric(TimeIntervalKeyUpdateTestQueueTimeMSec, DateTime.UtcNow, 0L, true, (long)watch.SpanMSec, false, null, null, TimeIntervalMonitorDescription);

				if (!HasPopulatedTestQueue && (0 < _testQueueManagerJob.GetQueueJobsTotalCount())) {
					HasPopulatedTestQueue = true;
				}

				// The queue manager is resumed even when no tests were loaded.
				_testQueueManagerJob.Resume();
			} else {
				if (log != null) {
					log.Warn("ScheduleServerFeederTestJob.UpdateTestQueue - The 'TestQueueManagerJob' has no queue jobs, hence skipping queue updates.");
				}
			}
		}

		/// <summary>
		/// For the given test, it'll update the internal test queue with it if it is active or remove it if not.
		/// </summary>
		/// <param name="feederTest">The test to be updated.</param>
		/// <param name="dictionaryNew">The new scheduled-server dictionary to be utilized.</param>
		void UpdateTestQueueForSpecificTest(ScheduleServerFeederTest feederTest, IDictionary<long, ScheduleServerFeederTest> dictionaryNew) {
			long feederTestId = feederTest.Id;

			//
			// ALWAYS update the new feeder test object within the dictionary, even if it's not active, because we need updated dependency information.
			//
			dictionaryNew[feederTestId] = feederTest;

			// Expired tests and tests enabled for BGP or Web Page Test are never kept in this
			// queue.
			bool isToBeDequeued = FeederTest.IsExpiredTest(feederTest, _utcNow) || feederTest.IsEnabledForBgp || feederTest.IsEnabledForWebPageTest;
			bool wasRunFrequencyChanged = false;

			FeederDivision feederDivision = null;
			if (!isToBeDequeued) {
				var useParentSchedule = feederTest.UtilizeScheduleSettingParent;
				// This flag is assigned the schedule setting, not an alert setting, and is
				// consumed only by the maintenance schedule lookup.
				var useParentScheduleSetByAnAlertOverride = feederTest.UtilizeScheduleSettingParent;
				var useParentAlertSetByScheduleOverride = feederTest.UtilizeAlertSettingParentAny;
				var previouslyUsedParentAlertSetByScheduleOverride = feederTest.UtilizeAlertSettingSpecificAny;

				FeederBandwidthThrottleSettings throttleSettings = null;

				int productId = feederTest.ProductId;
				int testFolderId = feederTest.TestFolderId;
				int scheduleId = feederTest.TestScheduleId;
				ITestAuthenticationSettings testAuthenticationSettings = null;
				ITestRunSettings testRunSettings = null;
				int maintenanceScheduleId = feederTest.MaintenanceScheduleId;

				long monTypeBitFlags = feederTest.MonitorTypeBitFlags;

				FeederTimeZone feederTimeZone = _feederDivisionJob.GetTimeZone(feederTest.DivisionId, out feederDivision);

				FeederClient feederClient;
				if (feederDivision?.IsParentClient == true) {
					feederClient = _feederClientJob[(int)feederDivision.ObjectId];
				} else {
					feederClient = null;
				}

				if (SyntheticNodeTest.ApplyClientSettingsForMonitorTypes) {
					isToBeDequeued = !IsMonitorTypeEnabledOnDivisionAndClient(feederClient, feederDivision, monTypeBitFlags);
				}

				if (!isToBeDequeued) {
					// The folder-id dictionary is cleared before each hierarchy walk because each
					// walk records the folders it visited; leftover entries would disturb the next
					// resolution.
					var dictionaryTestFolderIds = new Dictionary<int, bool>(11);
					bool missing = false;
					dictionaryTestFolderIds.Clear();
					FeederSchedule triggerSchedule = _feederScheduleJob.GetSchedule(productId, testFolderId, scheduleId, true, ref missing, ref useParentSchedule,
						dictionaryTestFolderIds);
					missing = false;
					dictionaryTestFolderIds.Clear();
					FeederSchedule maintenanceSchedule = _feederScheduleJob.GetSchedule(productId, testFolderId, maintenanceScheduleId, false, ref missing, ref useParentScheduleSetByAnAlertOverride,
						dictionaryTestFolderIds);
					dictionaryTestFolderIds.Clear();
					IDictionary<short, FeederSyntheticLocation> dictionaryTargetedLocations = FeederTestFlyweightJob.GetTargetedSyntheticLocations(
						feederTest.ProductId, feederTest.TestFolderId, feederTest, ref testRunSettings, dictionaryTestFolderIds, feederDivision, false);

					if (SyntheticNodeTest.ApplyClientSettingsForNetworkTypes) {
						isToBeDequeued = !IsNetworkTypeEnabledOnDivisionAndClient(feederClient, feederDivision, testRunSettings?.SyntheticNetworkTypeId ?? 0);
					}

					if (!isToBeDequeued) {
						bool isSnmp = (feederTest.TestType == AvailableTestType.Snmp);

						dictionaryTestFolderIds.Clear();
						FeederAlertGroup feederAlertGroup = isSnmp
							? null
							: _feederAlertGroupJob.GetAlertGroup(useParentAlertSetByScheduleOverride ? productId : 0, useParentAlertSetByScheduleOverride ? testFolderId : 0,
								previouslyUsedParentAlertSetByScheduleOverride ? feederTest.AlertGroupId : 0, dictionaryTestFolderIds, false, null);
						missing = false;
						bool useParentTestFolderId = true;
						dictionaryTestFolderIds.Clear();
						IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeadersActual = ServerFeederTestJobHelper.GetListRequestHeaders(productId, testFolderId, feederTest,
							ref missing, ref useParentTestFolderId, dictionaryTestFolderIds);

						missing = false;
						useParentTestFolderId = true;
						dictionaryTestFolderIds.Clear();
						IAssociatedAdvancedSettings associatedAdvancedSettings = GetAssociatedAdvancedSettings(productId, testFolderId, feederTest, ref missing, ref useParentTestFolderId,
							dictionaryTestFolderIds);
						missing = false;
						dictionaryTestFolderIds.Clear();
						GetAuthenticationSettings(productId, testFolderId, feederTest, ref testAuthenticationSettings, ref missing, dictionaryTestFolderIds);
						dictionaryTestFolderIds.Clear();
						IList<FeederCustomTestDataElementFlyweight> listCustomTestDataElements = ServerFeederTestJobHelper.GetCustomTestDataElements(productId, testFolderId, feederTest,
							dictionaryTestFolderIds);

						MiniHarLog synthMiniHarLog = null;
						if (SyntheticUtility.HasMonitorTypeEmulatedPlus(monTypeBitFlags)) {
							//
							// For Mini-HAR-Log, if 'test' doesn't have it, then we check the synthetic-scheduled version of the test, i.e. SyntheticNodeEmulatedPlusJobData.
							//
							synthMiniHarLog = feederTest.MiniHarObject;
							if (null == synthMiniHarLog) {
								SyntheticNodeEmulatedPlusJobData data = _syntheticNodeEmulatedPlusJob[SyntheticUtility.GetTestKeyScheduled(feederTest.Id)];
								synthMiniHarLog = data?.MiniHarLogObject;
							}
						}

						bool targetingSyntheticPopulation = IsTargetingSyntheticPopulation(dictionaryTargetedLocations);

						dictionaryTestFolderIds.Clear();
						var listAuthenticationIds = GetListAuthenticationIds(productId, testFolderId, feederTest, dictionaryTestFolderIds);
						var countAuths = (listAuthenticationIds != null) ? listAuthenticationIds.Count : 0;
						dictionaryTestFolderIds.Clear();
						var listProxyConfigsIds = GetListProxyConfigIds(productId, testFolderId, feederTest, dictionaryTestFolderIds);
						var countProxyConfigs = (listProxyConfigsIds != null) ? listProxyConfigsIds.Count : 0;

						//
						// For proxy-configs, we need to ensure we have at least 1 valid proxy-config.
						// As we turn it into a FeederProxyConfig copy, we also need to remove any invalid attached authentications,
						// and if no valid auths are left, then the proxy-config is skipped.
						//
						List<FeederProxyConfig> listActualProxyConfigsForTest = null;
						FeederProxyConfigJob proxyJob = FeederProxyConfigJob.Instance;
						// When proxies are configured, at least one usable proxy must remain or
						// the test is dequeued. A proxy that supports authentication is kept only
						// if one or more of its authentications are active, and it is copied with
						// just those.
						if (null != proxyJob && 0 < countProxyConfigs) {
							listActualProxyConfigsForTest = new List<FeederProxyConfig>();

							for (int idx = 0; idx < countProxyConfigs; idx++) {
								FeederProxyConfig proxy = proxyJob[listProxyConfigsIds[idx]];
								if (null != proxy) {
									if (!proxy.SupportsAuthentication()) {
										listActualProxyConfigsForTest.Add(proxy);
										continue;
									}

									IList<FeederAuthentication> listProxyAuthenticationsInner = proxy.ListAuthentications;
									int countProxyAuthenticationsInner = listProxyAuthenticationsInner != null ? listProxyAuthenticationsInner.Count : 0;

									if (0 >= countProxyAuthenticationsInner) {
										listActualProxyConfigsForTest.Add(proxy);
										continue;
									}

									List<FeederAuthentication> listProxyAuthenticationsInnerModified = null;
									for (int authIdx = 0; authIdx < countProxyAuthenticationsInner; authIdx++) {
										FeederAuthentication authentication = listProxyAuthenticationsInner[authIdx];
										if (null != authentication) {
											// Each authentication is re-read from the
											// authentication job so that its current active state
											// is used, not the copy held by the proxy.
											authentication = FeederAuthenticationJob.Instance?[authentication.Id];
										}

										if (true == authentication?.IsActive) {
											if (null == listProxyAuthenticationsInnerModified) {
												listProxyAuthenticationsInnerModified = new List<FeederAuthentication>();
											}

											listProxyAuthenticationsInnerModified.Add(authentication);
										}
									}

									if (listProxyAuthenticationsInnerModified?.Count > 0) {
										listActualProxyConfigsForTest.Add(new FeederProxyConfig(proxy) { ListAuthentications = listProxyAuthenticationsInnerModified });
									}
								}
							}

							if (null == listActualProxyConfigsForTest || listActualProxyConfigsForTest.Count == 0) {
								isToBeDequeued = true;
							}
						}

						//
						// For authentications, if one doesn't exist and we have the reference, it means that the authentication has been deleted,
						// hence the parent test.
						//
						List<FeederAuthentication> listActualAuthenticationsForTest = null;
						List<FeederAuthentication> listActualTokenAuthenticationsForTest = null;
						if (0 < countAuths) {
							FeederAuthenticationJob authenticationJob = FeederAuthenticationJob.Instance;
							// Any inactive referenced authentication dequeues the test. A missing
							// authentication job does not.
							isToBeDequeued |= authenticationJob?.AreAuthenticationsActive(listAuthenticationIds) == false;
							if (false == isToBeDequeued) {
								if (null != authenticationJob) {
									for (var idx = 0; idx < countAuths; idx++) {
										FeederAuthentication authentication = authenticationJob[listAuthenticationIds[idx]];
										if (null != authentication) {
											if (authentication.IsToken) {
												if (null == listActualTokenAuthenticationsForTest) {
													// Capacity is the number of ids not yet visited, the
													// most that can still be added to either list.
													listActualTokenAuthenticationsForTest = new List<FeederAuthentication>(countAuths - idx);
												}

												listActualTokenAuthenticationsForTest.Add(authentication);
											} else {
												if (null == listActualAuthenticationsForTest) {
													listActualAuthenticationsForTest = new List<FeederAuthentication>(countAuths - idx);
												}

												listActualAuthenticationsForTest.Add(authentication);
											}
										}
									}
								}
							}
						}

						if (false == isToBeDequeued) {
							dictionaryTestFolderIds.Clear();
							// Only a present certificate can dequeue the test, and only when it is
							// inactive.
							if (null != GetCertificateData(productId, testFolderId, feederTest, dictionaryTestFolderIds, out bool certificateIsActive)) {
								isToBeDequeued = !certificateIsActive;
							}
						}

						// We don't want to enqueue the test if the parent division or the containing test-folder, product, client, etc is not active/enabled.
						if (!isToBeDequeued) {
							int? bandwidthThrottleSettingsId;
							if (null != associatedAdvancedSettings) {
								bandwidthThrottleSettingsId = associatedAdvancedSettings.BandwidthThrottleSettingsId;
								if (bandwidthThrottleSettingsId != null) {
									throttleSettings = _feederBandwidthThrottleSettingsJob[bandwidthThrottleSettingsId.Value];
								}
							}

							(FeederPushApiEndpoint endpoint, FeederAlertGroup alertGroupApiRealTimeSummary) = GetPushApiEndpoint(feederTest, feederDivision, feederClient);

							if (isSnmp) {
								alertGroupApiRealTimeSummary = null;
							}

							// Run-frequency changes are detected here against the previously
							// loaded version of the test.
							feederTest.UpdateCurrentMembers(targetingSyntheticPopulation, dictionaryTargetedLocations, testRunSettings, testAuthenticationSettings, triggerSchedule,
								maintenanceSchedule, feederTimeZone, feederAlertGroup, alertGroupApiRealTimeSummary, feederDivision, feederClient, listRequestHeadersActual,
								listCustomTestDataElements, synthMiniHarLog, GetPreviousFeederTest(feederTestId), listActualAuthenticationsForTest, out wasRunFrequencyChanged,
								associatedAdvancedSettings, throttleSettings, endpoint, listActualTokenAuthenticationsForTest, listActualProxyConfigsForTest);

							// Activity is checked after the update, with location 0 so that no
							// single node is required, across the division, client, product and
							// folder chain.
							isToBeDequeued = !IsActiveTest(feederTest, /* specificExclusiveSyntheticLocationId */0, feederDivision, feederClient);
						}
					}
				}
			}

			if (!isToBeDequeued) {
				if (wasRunFrequencyChanged) {
					// On a frequency change the old entries are removed before re-enqueueing, so
					// runs at the old interval do not remain.
					Interlocked.Add(ref _countRunFrequencyChanged, _testQueueManagerJob.Remove(feederTestId, _listQueueJobs));
				}

				// The counters use Interlocked because this method runs concurrently when
				// parallelization is on.
				Interlocked.Add(ref _countEnqueued, _testQueueManagerJob.Enqueue(feederTest, _utcNow, feederDivision, _listQueueJobs));
			} else {
				Interlocked.Add(ref _countDequeued, _testQueueManagerJob.Remove(feederTestId, _listQueueJobs));
			}
		}

		/// <summary>
		/// Gets the previously loaded version of the given test, if a previous dictionary is available.
		/// </summary>
		ScheduleServerFeederTest GetPreviousFeederTest(long testId) {
			// Without a previous dictionary every test is treated as new, so no frequency change
			// is reported.
			if (false == _hasPreviousDictionary) {
				return null;
			}

			ScheduleServerFeederTest prevJourneyObject = this[testId];
			return prevJourneyObject;
		}

		/// <summary>
		/// Determines if a <paramref name="dictionaryLocations"/> of locations contains a location of this population.
		/// </summary>
		/// <param name="dictionaryLocations">The dictionary of locations to be checked.</param>
		/// <returns>true if it sees that the location objects are within the same population</returns>
		bool IsTargetingSyntheticPopulation(IDictionary<short, FeederSyntheticLocation> dictionaryLocations) {
			bool rv = false;

			if (dictionaryLocations != null) {
				foreach (KeyValuePair<short, FeederSyntheticLocation> keyValuePair in dictionaryLocations) {
					if (keyValuePair.Value.SyntheticPopulationId == _syntheticPopulationId) {
						rv = true;
						break;
					}
				}
			}

			return rv;
		}

		/// <summary>
		/// Validates that the network type is enabled on both the division and client (2nd) level.
		/// For example Relative and average synthetic network type must be performed under a specific feature
		///, hence configs are being validated to make sure network is enabled on division or client.
		/// </summary>
		/// <param name="feederClient">The feeder client to validate from, could be null if client feature flags are to be ignored.</param>
		/// <param name="feederDivision">The feeder client division.</param>
		/// <param name="syntheticNetworkTypeId">The network type id that the test targets.</param>
		/// <returns>Indiciating whether or not network type is enabled on division or client.</returns>
		internal static bool IsNetworkTypeEnabledOnDivisionAndClient(FeederClient feederClient, FeederDivision feederDivision, byte syntheticNetworkTypeId) {
			var network1 = AvailableFeatures.None;
			var network2 = AvailableFeatures2.None;
			var network3 = AvailableFeatures3.None;

			switch ((AvailableSyntheticNetworkType)syntheticNetworkTypeId) {
				case AvailableSyntheticNetworkType.Wireless1G:
					network1 = AvailableFeatures.NetworkSynthetic1G;
					break;
				case AvailableSyntheticNetworkType.Wireless2G:
					network1 = AvailableFeatures.NetworkSynthetic2G;
					break;
				case AvailableSyntheticNetworkType.Wireless3G:
					network1 = AvailableFeatures.NetworkSynthetic3G;
					break;

				case AvailableSyntheticNetworkType.Wireless4G:
					network1 = AvailableFeatures.NetworkSynthetic4G;
					break;
				case AvailableSyntheticNetworkType.Wireless5G:
					network1 = AvailableFeatures.NetworkSynthetic5G;
					break;
				case AvailableSyntheticNetworkType.IPv6:
					network1 = AvailableFeatures.NetworkSyntheticIpv6;
					break;
				case AvailableSyntheticNetworkType.Hyperfiber:
					network3 = AvailableFeatures3.NetworkSyntheticHyperfiber;
					break;
				// Broadband-only and representative wireless need no feature, so they always pass.
				// Any network type not listed falls through and returns false.
				case AvailableSyntheticNetworkType.BroadbandOnly:
				case AvailableSyntheticNetworkType.RepresentativeWirelessOnly:

					//
					// Network types 'broadband' and 'relevant wireless' don't need a feature flag to access them
					// hence we return true without checking.
					//
					return true;
			}

			if (network1 != AvailableFeatures.None) {
				return DoClientAndDivisionHaveFeature(feederClient, feederDivision, network1);
			} else if (network2 != AvailableFeatures2.None) {
				return DoClientAndDivisionHaveFeature(feederClient, feederDivision, network2);
			} else if (network3 != AvailableFeatures3.None) {
				return DoClientAndDivisionHaveFeature(feederClient, feederDivision, network3);
			}

			return false;
		}

		/// <summary>
		/// Validates that the monitor type is enabled on both the division and client (2nd) level.
		/// </summary>
		/// <param name="feederClient">The feeder client to validate from, could be null if client feature flags are to be ignored.</param>
		/// <param name="feederDivision">The feeder client division.</param>
		/// <param name="testMonitorTypeBitFlags">The test associated monitor type bit flags.</param>
		/// <returns>Indiciating whether or not monitor type is enabled on division or client.</returns>
		internal static bool IsMonitorTypeEnabledOnDivisionAndClient(FeederClient feederClient, FeederDivision feederDivision, long testMonitorTypeBitFlags) {
			var monitor1 = AvailableFeatures.None;
			var monitor2 = AvailableFeatures2.None;
			var monitor3 = AvailableFeatures3.None;

			switch (SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(testMonitorTypeBitFlags, false)) {
				case AvailableMonitorType.FtpDownLoad:
					monitor1 = AvailableFeatures.MonitorTypeFtpDownLoad;
					break;
				case AvailableMonitorType.Http:
					monitor1 = AvailableFeatures.MonitorTypeHttp;
					break;
				case AvailableMonitorType.Ping:
					monitor1 = AvailableFeatures.MonitorTypePing;
					break;
				case AvailableMonitorType.DnsQuery:
					monitor1 = AvailableFeatures.MonitorTypeDnsQuery;
					break;
				case AvailableMonitorType.DnsTrace:
					monitor1 = AvailableFeatures.MonitorTypeDnsTrace;
					break;
				case AvailableMonitorType.DnsSoa:
					monitor1 = AvailableFeatures.MonitorTypeDnsSoa;
					break;
				case AvailableMonitorType.UdpInOut:
					monitor3 = AvailableFeatures3.MonitorTypeUdp;
					break;
				// Monitor types not listed need no feature, so they always pass.
				default:
					return true;
			}

			if (monitor1 != AvailableFeatures.None) {
				return DoClientAndDivisionHaveFeature(feederClient, feederDivision, monitor1);
			} else if (monitor3 != AvailableFeatures3.None) {
				return DoClientAndDivisionHaveFeature(feederClient, feederDivision, monitor3);
			} else {
				return DoClientAndDivisionHaveFeature(feederClient, feederDivision, monitor2);
			}
		}

		/// <summary>
		/// Indicating at least one of the client or division has the feature enabled, and division is eather default division or has it enabled.
		/// </summary>
		/// <param name="feederClient">The feeder client to validate from, could be null if client feature flags are to be ignored.</param>
		/// <param name="feederDivision">The feeder client division.</param>
		/// <param name="feature">The related available feature flag.</param>
		/// <returns>Indiciating whether or not division and client have a given feature.</returns>
		private static bool DoClientAndDivisionHaveFeature(FeederClient feederClient, FeederDivision feederDivision, AvailableFeatures feature) {
			bool isParentActive = false;
			if (feederDivision != null) {
				// System-owned divisions always have the feature. Client-owned divisions need the
				// client to have it, and then either be the default division or have it
				// themselves. Other divisions need it themselves. A null division never has it.
				if (feederDivision.IsParentSystem) {
					isParentActive = true;
				} else if (feederDivision.IsParentClient) {
					isParentActive = feederClient?.HasFeature(feature) == true && (feederDivision.IsDefaultDivision || feederDivision.HasFeature(feature));
				} else {
					isParentActive = feederDivision.HasFeature(feature);
				}
			}

			return isParentActive;
		}

		/// <summary>
		/// Indicating at least one of the client or division has the feature enabled, and division is eather default division or has it enabled.
		/// </summary>
		/// <param name="feederClient">The feeder client to validate from, could be null if client feature flags are to be ignored.</param>
		/// <param name="feederDivision">The feeder client division.</param>
		/// <param name="feature">The related available feature flag for second byte.</param>
		/// <returns>Indiciating whether or not division and client have a given feature.</returns>
		private static bool DoClientAndDivisionHaveFeature(FeederClient feederClient, FeederDivision feederDivision, AvailableFeatures2 feature) {
			bool isParentActive = false;
			if (feederDivision != null) {
				if (feederDivision.IsParentSystem) {
					isParentActive = true;
				} else if (feederDivision.IsParentClient) {
					isParentActive = feederClient?.HasFeature(feature) == true && (feederDivision.IsDefaultDivision || feederDivision.HasFeature(feature));
				} else {
					isParentActive = feederDivision.HasFeature(feature);
				}
			}

			return isParentActive;
		}

		/// <summary>The same rule for the features of the third set.</summary>
		private static bool DoClientAndDivisionHaveFeature(FeederClient feederClient, FeederDivision feederDivision, AvailableFeatures3 feature) =>
			feederDivision != null && (feederDivision.IsParentSystem || (feederDivision.IsParentClient
				? feederClient?.HasFeature(feature) == true && (feederDivision.IsDefaultDivision || feederDivision.HasFeature(feature))
				: feederDivision.HasFeature(feature)));

		internal void CopyDictionaryToScheduleServerDictionaryForUnitTests() {
			Dictionary<long, ScheduleServerFeederTest> dictionary;
			lock (_lockDictionary) {
				dictionary = new Dictionary<long, ScheduleServerFeederTest>(_dictionary);
			}

			_dictionaryScheduleServer = dictionary;
		}

		/// <summary>
		/// Gets the push api endpoint for test.
		/// <para></para>
		/// The procedure is:
		/// <para></para>
		/// Test level settings.
		/// Test folder's parent level settings based on the hierarchy.
		/// Parent client level settings.
		/// Default/Server level settings.
		/// </summary>
		/// <param name="test">The test.</param>
		/// <param name="division">The division.</param>
		/// <param name="client">The client.</param>
		/// <returns></returns>
		private (FeederPushApiEndpoint, FeederAlertGroup) GetPushApiEndpoint(FeederTest test, FeederDivision division, FeederClient client) {
			test.UpdateCachedObjects(division, client);
			return (test.PushApiEndpointObject, test.AlertGroupApiRealTimeSummaryObject);
		}

		#endregion

		#region Private Data Members
		static readonly ConfigParameterIntegerLimits ParameterMaxNodeToNodeLocationsLimits = new ConfigParameterIntegerLimits(100, 10, 200);
		/// <summary>
		/// The default is 50 percent, and the range is 0 to 75, where 0 turns off parallel updates.
		/// </summary>
		static readonly ConfigParameterIntegerLimits ParameterQueueUpdateParallelizationLimits = new ConfigParameterIntegerLimits(50, 0, 75);
		static readonly TimeSpan SpanUpdateTestQueue = new TimeSpan(0, 5, 0);

		/// <summary><see cref="ParameterQueueUpdateParallelization"/></summary>
		static int _queueUpdateParallelization = ParameterQueueUpdateParallelizationLimits.DefaultInt;

		/// <summary>
		/// Gets or sets the maximum number of permitted nodes to be used for 'Node2Node' tests.
		/// <para />
		/// If the permitted node limit is exceeded, then the value will be used to determine which targeted nodes to utilize,
		/// determining such by taking the first 'sorted-by-ID' targeted nodes associated to the given test and then limiting
		/// the utilized nodes by this permitted limit.
		/// </summary>
		public static int MaxNodeToNodeLocations { get; private set; } = ParameterMaxNodeToNodeLocationsLimits.DefaultInt;

		Dictionary<long, ScheduleServerFeederTest> _dictionaryScheduleServer = new Dictionary<long, ScheduleServerFeederTest>();
		Dictionary<long, ScheduleServerFeederTest> _dictionaryScheduleServerRecentlyRemoved;

		// **********SINGLETON JOBS**********
		FeederAlertGroupJob _feederAlertGroupJob;
		FeederBandwidthThrottleSettingsJob _feederBandwidthThrottleSettingsJob;
		FeederClientJob _feederClientJob;
		FeederDivisionJob _feederDivisionJob;
		FeederScheduleJob _feederScheduleJob;
		FeederProductJob _feederProductJob;
		FeederSyntheticLocationJob _feederSyntheticLocationJob;
		FeederTestFolderJob _feederTestFolderJob;
		SyntheticNodeEmulatedPlusJob _syntheticNodeEmulatedPlusJob;
		TestQueueManagerJob _testQueueManagerJob;
		TimeIntervalMetricJob _timeIntervalMetricJob;

		object _lockDictionaryRecentlyRemoved = new object();

		bool _hasPopulatedTestQueue;
		bool _hasPreviousDictionary;

		DateTime _lastUpdateTestQueueTimestampUtc;
		DateTime _utcNow;
		IList<TestQueueJob> _listQueueJobs;

		/// <inheritdoc cref="CountRecentlyDequeued"/>
		int _countDequeued;
		/// <inheritdoc cref="CountRecentlyEnqueued"/>
		int _countEnqueued;
		/// <inheritdoc cref="CountRecentlyRunFrequencyChanged"/>
		int _countRunFrequencyChanged;

		short _syntheticPopulationId;

		#region "ConfigParameters"
		private const string ParameterMaxNodeToNodeLocations = "ScheduleServerFeederTestJobMaxNodeToNodeLocations";
		private const string ParameterMaxNodeToNodeLocationsDescription = "Specifies the maximum number of permitted nodes to be used for 'Node2Node' tests.\r\n" +
			"If this value is exceeded, then the value will be used to limit the utilized nodes for 'NodeToNode' tests via the first 'sorted-by-ID' targeted nodes associated to the given test.";

		private const string ParameterQueueUpdateParallelization = "ScheduleServerFeederTestJobQueueUpdateParallelization";
		private const string ParameterQueueUpdateParallelizationDescription = "If set to positive value, it'll do parallelized queue updates in the 'UpdateTestQueue' method using this value as a percentage of CPUs to apply towards parallelization.  At the minimum, it'll use 2 threads.\r\n" +
			"If set to zero, it won't parallelize the queue updates.";
		#endregion

		#region "Monitor Related"
		public const string ClassName = "ScheduleServerFeederTestJob";

		public const string MonitorParameterSyntheticLocationId = "n";

		/// <summary>
		/// The run frequency in seconds used to retry quickly.
		/// </summary>
		const int RunFrequencySecRetryQuickly = 5;

		const string TimeIntervalKeyUpdateTestQueueTimeMSec = "update-test-queue-msec";
		const string TimeIntervalKeyWebPageTestsUpdated = "update-wpt-tests";

		const string TimeIntervalMonitorDescription = "This measures the time in msec that it took to update the test queue." +
			"<br>The successes measure how many times that the test queue was updated (failures aren't applicable).";

		const string TimeIntervalReceivedWebPageTestsMonitorDescription = "This counts the number of scheduled Web Page Tests updated";
		#endregion

		#endregion

	}
}
