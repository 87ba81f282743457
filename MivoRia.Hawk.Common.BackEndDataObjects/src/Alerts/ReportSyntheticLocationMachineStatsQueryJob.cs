#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
	#region ReportSyntheticLocationMachineStatsQueryJob Class

	/// <summary>
	/// Singleton job that, on each aligned window, aggregates
	/// REPORT_SYNTHETIC_LOCATION_MACHINE_STATS rows per key and compares actual with expected test
	/// counts. It caches each run's container on disk, emails a summary, and serves the cached
	/// containers on the monitor page.
	/// </summary>
	public class ReportSyntheticLocationMachineStatsQueryJob : Job, IMonitorQuery
	{
		#region Variables

		public const string ClassName = "ReportSyntheticLocationMachineStatsQueryJob";

		private enum RunFreqMode : int
		{
			///<summary>
			/// Runs at minute 00 of each hour.
			///</summary>
			Minutes60 = 0,

			///<summary>
			/// Runs at minutes 00 and 30 of each hour.
			///</summary>
			Minutes30 = 1,

			///<summary>
			/// Runs at minutes 00, 15, 30 and 45 of each hour.
			///</summary>
			Minutes15 = 2
		}

		// Cache related values.
		private const string CacheFileName = "report_synthetic_location_machine_stats_query_job_cache.dat.gz";

		// Cache file used to persist the work between each iteration.
		private const string EmailCacheFileName = "report_synthetic_location_machine_stats_query_email_job_cache.dat.gz";

		// Parameters.
		private const string ParameterEmailFrom = "ReportSyntheticLocationMachineStatsQueryJobEmailFrom";
		private const string ParameterEmailFromDefault = "status.dev@monitoring.example";
		private const string ParameterEmailFromDescription = "Specifies the email-address from which to send the latest set of REPORT_SYNTHETIC_LOCATION_MACHINE_STATS information.";

		private const string ParameterEmailTo = "ReportSyntheticLocationMachineStatsQueryJobEmailTo";
		/// <summary>
		/// No recipients by default. SendEmail builds no mail while this list and the
		/// very-high-priority list are both null.
		/// </summary>
		private static readonly string[] ParameterEmailToDefault = null;
		private const string ParameterEmailToDescription = "Specifies the email-address(es) in which to send the latest set of REPORT_SYNTHETIC_LOCATION_MACHINE_STATS information.";

		private const string ParameterEmailToVeryHighPriority = ParameterEmailTo + "VeryHighPriority";
		private const string ParameterEmailToVeryHighPriorityDescription = "Specifies the email-address(es) in which to send the latest set of REPORT_SYNTHETIC_LOCATION_MACHINE_STATS information when the status is a very high priority.";

		private const string ParameterIsActive = "ReportSyntheticLocationMachineStatsQueryJobIsActive";
		private const bool ParameterIsActiveDefault = true;
		private const string ParameterIsActiveDescription = "If set, it means the 'ReportSyntheticLocationMachineStatsQueryJob' is active.";

		private const string ParameterDelayLookback5MinuteIntervals = "ReportSyntheticLocationMachineStatsQueryJobDelayLookback5MinuteIntervals";
		private const string ParameterDelayLookback5MinuteIntervalsDescription = "Specifies the #-of-5-minute intervals to delay from the current 5-minute interval to lookback for retrieving the REPORT_SYNTHETIC_LOCATION_MACHINE_STATS notification information.";
		private static readonly ConfigParameterIntegerLimits ParameterDelayLookback5MinuteIntervalsLimits = new ConfigParameterIntegerLimits(3, 1, 12);

		private const string ParameterLookback5MinuteIntervals = "ReportSyntheticLocationMachineStatsQueryJobLookback5MinuteIntervals";
		private const string ParameterLookback5MinuteIntervalsDescription = "Specifies the #-of-5-minute intervals to lookback for retrieving the REPORT_SYNTHETIC_LOCATION_MACHINE_STATS notification information.";
		private static readonly ConfigParameterIntegerLimits ParameterLookback5MinuteIntervalsLimits = new ConfigParameterIntegerLimits(3, 1, 12);

		private const string ParameterMaxStats = "ReportSyntheticLocationMachineStatsQueryJobMaxStats";
		private const string ParameterMaxStatsDescription = "Specifies the max-#-of-stats to cache from the 'ReportSyntheticLocationMachineStatsQueryJob' instance.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxStatsLimits = new ConfigParameterIntegerLimits(50, 1, 1000);

		private const string ParameterMinRunEstimatesToSendHighPriorityEmail = "ReportSyntheticLocationMachineStatsQueryJobMinRunEstimatesToSendHighPriorityEmail";
		private const string ParameterMinRunEstimatesToSendHighPriorityEmailDescription = "Specifies the min-#-of-test-run-estimates (provided the min-negative-slippage-percentage is exceeded) in order to cause the status email to get sent with a high priority.";
		private static readonly ConfigParameterIntegerLimits ParameterMinRunEstimatesToSendHighPriorityEmailLimits = new ConfigParameterIntegerLimits(48, 24, 1000);

		private const string ParameterMinTotalFailuresToSendHighPriorityEmail = "ReportSyntheticLocationMachineStatsQueryJobMinTotalFailuresToSendHighPriorityEmail";
		private const string ParameterMinTotalFailuresToSendHighPriorityEmailDescription = "Specifies the min-#-of-total-failures (provided the min-total-failures-difference-percentage is exceeded) in order to cause the status email to get sent with a high priority.";
		private static readonly ConfigParameterIntegerLimits ParameterMinTotalFailuresToSendHighPriorityEmailLimits = new ConfigParameterIntegerLimits(25, 10, 1000);

		private const string ParameterMinSlippagePctToSendHighPriorityEmail = "ReportSyntheticLocationMachineStatsQueryJobMinSlippagePctToSendHighPriorityEmail";
		private const string ParameterMinSlippagePctToSendHighPriorityEmailDescription = "Specifies the min-negative-slippage-percentage for which if exceeded will cause the status email to get sent with a high priority.";
		private static readonly ConfigParameterIntegerLimits ParameterMinSlippagePctToSendHighPriorityEmailLimits = new ConfigParameterIntegerLimits(10, 1, 100);

		private const string ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmail = "ReportSyntheticLocationMachineStatsQueryJobMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmail";
		private const string ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmailDescription = "Specifies the %-of-nodes that had a very-high-negative-slippage-percentage for which if exceeded will cause the status email to get sent with a very-high priority.";
		private static readonly ConfigParameterIntegerLimits ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmailLimits = new ConfigParameterIntegerLimits(20, 5, 100);

		private const string ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmail = "ReportSyntheticLocationMachineStatsQueryJobMinNodeSlippagePctToConsiderForVeryHighPriorityEmail";
		private const string ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmailDescription = "Specifies the min-negative-node-slippage-percentage for which if exceeded will cause the node to be considered for sending email with a very-high priority.";
		private static readonly ConfigParameterIntegerLimits ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmailLimits = new ConfigParameterIntegerLimits(50, 10, 100);

		private const string ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmail = "ReportSyntheticLocationMachineStatsQueryJobMinTotalFailuresPctDifferenceToSendHighPriorityEmail";
		private const string ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmailDescription = "Specifies the min-total-failures-difference-percentage (formula:  100% x [current - previous] / [current + previous] / 2) for which if exceeded will cause the status email to get sent with a high priority.";
		private static readonly ConfigParameterIntegerLimits ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmailLimits = new ConfigParameterIntegerLimits(25, 10, 100);

		private const string ParameterRunFreqMode = "ReportSyntheticLocationMachineStatsQueryJobRunFreqMode";
		private const string ParameterRunFreqModeDescription = "Specifies the run-frequency (in seconds) for the job that generates the REPORT_SYNTHETIC_LOCATION_MACHINE_STATS information.";
		/// <summary>
		/// The run-frequency parameter is bounded by the enum values, and AddParameters casts the
		/// stored integer straight back to RunFreqMode.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqModeLimits = new ConfigParameterIntegerLimits((int)RunFreqMode.Minutes60, (int)RunFreqMode.Minutes60, (int)RunFreqMode.Minutes15);

		// Monitor Query parameters.
		private const string MonitorCsvFileFormat = "results_{0}_to_{1}.csv";
		private const string MonitorParameterCount = "count";
		private const string MonitorParameterFormat = "fmt";
		private const string MonitorParameterFormatValueCsv = "csv";
		private const string MonitorParameterIndex = "index";
		private const string MonitorParameterMonitorTypeIds = "m"; // m=1,2,3
		private const string MonitorParameterNodeIds = "n"; // n=1,55

		/// <summary>
		/// Dictionary for the monitor-types to check for failures.
		/// </summary>
		private static readonly Dictionary<byte, bool> DictionaryMonitorTypesForFailureChecking;

		// Singleton fields.
		private static ReportSyntheticLocationMachineStatsQueryJob _instance;
		private static object _lockQueryJob = new object();

		// Class variables.
		private static bool _isActive;
		private static int _delayLookback5MinuteIntervals;
		private static int _lookback5MinuteIntervals;
		private static int _maxStats;
		private static int _minRunEstimatesToSendHighPriorityEmail;
		private static int _minSlippagePctToSendHighPriorityEmail;
		private static int _minVeryHighNodeSlippagePctToSendVeryHighPriorityEmail;
		private static int _minNodeSlippagePctToConsiderForVeryHighPriorityEmail;
		private static int _minTotalFailuresPctDifferenceToSendHighPriorityEmail;
		private static int _minTotalFailuresToSendHighPriorityEmail;
		private static RunFreqMode _runFreqMode;
		private static string _emailFrom;
		private static string[] _emailTo;
		private static string[] _emailToVeryHighPriority;

		// Member variables.
		private AvailableApplicationType _applicationType;
		private FeederDivisionJob _feederDivisionJob;
		/// <summary>
		/// Set once all prerequisite feeders have completed their first feed, and never reset.
		/// </summary>
		private bool _isReadyForExpectedTests;
		private DateTime _lastRunTimeUtc; // The time for which the query was last run.
		private DateTime _maxReportDateUtc; // The max-report-date.
		private DateTime _minReportDateUtc; // The min-report-date.
		private DateTime _utcNow; // The utc-now.
		private EmailJobPool _emailJobPool; // The email-job-pool.
		private FeederSyntheticLocationJob _feederSyntheticLocationJob;
		private ListJob<ReportSyntheticLocationMachineStatsAggDataContainer> _listJob; // The list-job.
		private object _lockListJob = new object(); // The list-job lock.
		private ReportFeederTestFlyweightJob _reportFeederTestFlyweightJob;
		private SqlConnection _connMain; // The sql-connection to the main sql-server database.
		private SqlConnection _connReports; // The sql-connection to the reports sql-server database.
		private string _connectionStringMain; // The sql-connection-string to the main sql-server database.
		private string _connectionStringReports; // The sql-connection-string to the reports sql-server database.
		private TimeIntervalMetricJob _timeIntervalMetricJob; // The time-interval-metric-job used to track performance.
		private TimeSpan _spanFreq;

		#endregion

		#region Properties

		public static ReportSyntheticLocationMachineStatsQueryJob Instance
		{
			get { return _instance; }
		}

		public static bool IsActive
		{
			get { return _isActive; }
		}

		public int Count
		{
			// Read under the list lock because DoQuery adds to the list while monitor requests
			// read it.
			get { lock (_lockListJob) { return _listJob.Count; } }
		}

		public string MonitorName
		{
			get { return "report-synthetic-location-machine-stats-query-job"; }
		}

		public string MonitorDescription
		{
			get
			{
				return "Displays the latest stats for the given 'ReportSyntheticLocationMachineStatsQueryJob'." +
				       "<br/>Use the 'index' parameter (default=0) to pull a specific set of cached stats." +
				       "<br/>Use the 'count' parameter (default=0) to aggregate multiple intervals together." +
				       "<br/>Use the 'm' parameter to pull results for a monitor-type-IDs (comma delimited)." +
				       "<br/>Use the 'n' parameter to pull results for a specific synthetic-location-IDs (comma delimited)." +
				       "<br/>Use the 'fmt=csv' key-value pair to get results in a CSV file.";
			}
		}

		#endregion

		#region Constructors

		static ReportSyntheticLocationMachineStatsQueryJob()
		{
			_isActive = ParameterIsActiveDefault;
			_delayLookback5MinuteIntervals = ParameterDelayLookback5MinuteIntervalsLimits.DefaultInt;
			_lookback5MinuteIntervals = ParameterLookback5MinuteIntervalsLimits.DefaultInt;
			_maxStats = ParameterMaxStatsLimits.DefaultInt;
			_minRunEstimatesToSendHighPriorityEmail = ParameterMinRunEstimatesToSendHighPriorityEmailLimits.DefaultInt;
			_minSlippagePctToSendHighPriorityEmail = ParameterMinSlippagePctToSendHighPriorityEmailLimits.DefaultInt;
			_minVeryHighNodeSlippagePctToSendVeryHighPriorityEmail = ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmailLimits.DefaultInt;
			_minNodeSlippagePctToConsiderForVeryHighPriorityEmail = ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmailLimits.DefaultInt;
			_minTotalFailuresPctDifferenceToSendHighPriorityEmail = ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmailLimits.DefaultInt;
			_minTotalFailuresToSendHighPriorityEmail = ParameterMinTotalFailuresToSendHighPriorityEmailLimits.DefaultInt;
			_runFreqMode = (RunFreqMode)ParameterRunFreqModeLimits.DefaultInt;
			_emailFrom = ParameterEmailFromDefault;
			_emailTo = ParameterEmailToDefault;

			int countMonitorTypes = SyntheticUtility.MonitorTypesForFailureChecking.Length;
			// Used as a set of monitor-type IDs whose values are always true; the capacity is
			// about twice the entry count.
			DictionaryMonitorTypesForFailureChecking = new Dictionary<byte, bool>(1 + (2 * countMonitorTypes));
			for (int loop = 0; loop < countMonitorTypes; loop++)
			{
				DictionaryMonitorTypesForFailureChecking[(byte)SyntheticUtility.MonitorTypesForFailureChecking[loop]] = true;
			}
		}

		protected ReportSyntheticLocationMachineStatsQueryJob(AvailableApplicationType appType, string connectionStringMain, string connectionStringReports)
		{
			// Assign the arguments.
			_applicationType = appType;
			_connectionStringMain = connectionStringMain;
			_connectionStringReports = connectionStringReports;

			// Initialize local variables.
			RunFrequencySec = 300;
			// _maxStats is read once here, so a max-stats value applied after Init does not change
			// this list's size.
			_listJob = new ListJob<ReportSyntheticLocationMachineStatsAggDataContainer>((byte)2, CacheFileName, FileUtility.DirectoryCache, _maxStats);
			// Twice the 300-second run frequency, i.e. 10 minutes. It is computed once, so later
			// changes to RunFrequencySec, such as the 30-second polling in DoWork, do not alter
			// it.
			_spanFreq = new TimeSpan(0, 0, (2 * RunFrequencySec));
		}

		#endregion

		#region Methods

		#region AddParameters

		///<summary>
		/// Adds the config-parameters to the given parameter-container.
		///</summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			// ReSharper disable ImplicitlyCapturedClosure

			// EMailToVeryHighPriority email ...
			ConfigParameter param = new ConfigParameter(ParameterEmailFrom, ParameterEmailFromDescription, ParameterEmailFromDefault);
			// Each handler writes a static field, so a newly set value takes effect the next time
			// the singleton reads that field.
			param.OnSetValue += (sender, e) => _emailFrom = ((ConfigParameter)sender).ValueString;
			parameters.Add(param);

			param = new ConfigParameter(ParameterEmailTo, ParameterEmailToDescription, ParameterEmailToDefault, ConfigParameter.ParameterType.String, ConfigParameter.InputTypes.StringArray, ConfigParameter.ExtraConditions.None, null);
			param.OnSetValue += (sender, e) => _emailTo = ((ConfigParameter)sender).ValueStringArray;
			parameters.Add(param);

			param = new ConfigParameter(ParameterEmailToVeryHighPriority, ParameterEmailToVeryHighPriorityDescription, null, ConfigParameter.ParameterType.String, ConfigParameter.InputTypes.StringArray, ConfigParameter.ExtraConditions.None, null);
			param.OnSetValue += (sender, e) => _emailToVeryHighPriority = ((ConfigParameter)sender).ValueStringArray;
			parameters.Add(param);
			// ... EMailToVeryHighPriority email

			param = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
			param.OnSetValue += (sender, e) => _isActive = ((ConfigParameter)sender).ValueBool;
			parameters.Add(param);

			param = new ConfigParameter(ParameterDelayLookback5MinuteIntervals, ParameterDelayLookback5MinuteIntervalsDescription, ParameterDelayLookback5MinuteIntervalsLimits);
			param.OnSetValue += (sender, e) => _delayLookback5MinuteIntervals = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterLookback5MinuteIntervals, ParameterLookback5MinuteIntervalsDescription, ParameterLookback5MinuteIntervalsLimits);
			param.OnSetValue += (sender, e) => _lookback5MinuteIntervals = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMaxStats, ParameterMaxStatsDescription, ParameterMaxStatsLimits);
			param.OnSetValue += (sender, e) => _maxStats = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMinRunEstimatesToSendHighPriorityEmail, ParameterMinRunEstimatesToSendHighPriorityEmailDescription, ParameterMinRunEstimatesToSendHighPriorityEmailLimits);
			param.OnSetValue += (sender, e) => _minRunEstimatesToSendHighPriorityEmail = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMinSlippagePctToSendHighPriorityEmail, ParameterMinSlippagePctToSendHighPriorityEmailDescription, ParameterMinSlippagePctToSendHighPriorityEmailLimits);
			param.OnSetValue += (sender, e) => _minSlippagePctToSendHighPriorityEmail = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmail, ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmailDescription, ParameterMinVeryHighNodeSlippagePctToSendVeryHighPriorityEmailLimits);
			param.OnSetValue += (sender, e) => _minVeryHighNodeSlippagePctToSendVeryHighPriorityEmail = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmail, ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmailDescription, ParameterMinNodeSlippagePctToConsiderForVeryHighPriorityEmailLimits);
			param.OnSetValue += (sender, e) => _minNodeSlippagePctToConsiderForVeryHighPriorityEmail = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterRunFreqMode, ParameterRunFreqModeDescription, ParameterRunFreqModeLimits);
			param.OnSetValue += (sender, e) => _runFreqMode = (RunFreqMode)((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmail, ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmailDescription, ParameterMinTotalFailuresPctDifferenceToSendHighPriorityEmailLimits);
			param.OnSetValue += (sender, e) => _minTotalFailuresPctDifferenceToSendHighPriorityEmail = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			param = new ConfigParameter(ParameterMinTotalFailuresToSendHighPriorityEmail, ParameterMinTotalFailuresToSendHighPriorityEmailDescription, ParameterMinTotalFailuresToSendHighPriorityEmailLimits);
			param.OnSetValue += (sender, e) => _minTotalFailuresToSendHighPriorityEmail = ((ConfigParameter)sender).ValueInt;
			parameters.Add(param);

			// ReSharper restore ImplicitlyCapturedClosure
		}

		#endregion

		#region Init

		/// <summary>
		/// Initialize the singleton for the 'ReportSyntheticLocationMachineStatsQueryJob' class.
		/// </summary>
		public static ReportSyntheticLocationMachineStatsQueryJob Init(AvailableApplicationType appType, string connectionStringMain, string connectionStringReports)
		{
			// Check to see if the singleton is already initialized.
			lock (_lockQueryJob)
			{
				// A second Init call throws instead of replacing the instance, so the job already
				// registered with the monitor stays in place.
				if (_instance == null)
				{
					// Initialize the ReportSyntheticLocationMachineStatsQueryJob singleton, only one instance can exist!
					_instance = new ReportSyntheticLocationMachineStatsQueryJob(appType, connectionStringMain, connectionStringReports);
					// Registering here makes the job reachable from the monitor page as soon as
					// the instance exists.
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					// Let the caller know that the singleton has already been created.
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			// Return the singleton.
			return _instance;
		}

		#endregion

		#region CountRows

		///<summary>
		/// Gets the modified 'Test' table counters from the database, using the given create/change dates.
		///</summary>
		public static void GetModifiedTestCounters(DateTime utcMinChangeDate, DateTime utcMaxChangeDate, IDbConnection connection, ILogger log,
			out int countInserts, out int countUpdates, out int countDeletes)
		{
			LoggerTimer lt = new LoggerTimer(log);
			IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
			IQueryable<Test> idQueryable = context.Test;

			// Initialize the return values.
			countInserts = 0;
			countUpdates = 0;
			countDeletes = 0;

			// Get the test records updated recently.
			var results = idQueryable.Where(c => c.ChangeDate >= utcMinChangeDate && c.ChangeDate <= utcMaxChangeDate);

			// Seprate inserts and updates.
			foreach (var row in results)
			{
				// Rows changed within the window count as inserts when created at or after its
				// start, otherwise as updates. Each matching row is fetched and counted here
				// rather than by a count query.
				if (row.CreateDate >= utcMinChangeDate)
				{
					countInserts++;
				}
				else
				{
					countUpdates++;
				}
			}

			// Get the delete count.
			DateTime changeDate = DateTime.MinValue;
			// The deleted-object lookup runs from 1 ms before the window start to 1 minute after
			// its end.
			List<long> listDeleted = ChangeLogUtilityEF.GetMostRecentDeletedObjects(utcMinChangeDate.AddMilliseconds(-1), utcMaxChangeDate.AddMinutes(1), AvailableObjectType.Test,
				connection, log, ref changeDate, false);
			if (listDeleted != null)
			{
				countDeletes = listDeleted.Count;
			}

			// Display the counts for debugging the # of test-modifications.
			lt.Suffix = string.Format("inserts={0}, updates={1}, deletes={2}", countInserts, countUpdates, countDeletes);
			lt.Stop();
		}
		#endregion

		#region DoWork

		/// <summary>
		/// Performs the work for the Job. This method will be called repeatedly in a loop until it returns false.
		/// </summary>
		/// <returns>False if no further work should be performed.</returns>
		public override bool DoWork()
		{
			// Initialize the return value.
			bool isDoWorkSuccessful = true;

			// Get the logger.
			ILogger log = Log;
			int countAggRows = 0;
			_utcNow = DateTime.UtcNow;

			// Check to see if the query should be executed.
			if (!_isReadyForExpectedTests)
			{
				// Readiness is latched: once every listed feeder has completed its first feed and
				// the job is active, none of these conditions, including _isActive, is evaluated
				// again.
				_isReadyForExpectedTests = FeederMachineJob.Instance.IsEnabled && _isActive
					&& _reportFeederTestFlyweightJob.IsFirstFeedComplete
					&& FeederClientJob.Instance.IsFirstFeedComplete
					&& FeederProductJob.Instance.IsFirstFeedComplete
					&& FeederTestFolderJob.Instance.IsFirstFeedComplete
					&& FeederScheduleJob.Instance.IsFirstFeedComplete
					&& FeederSyntheticLocationJob.Instance.IsFirstFeedComplete
					&& FeederSyntheticLocationGroupJob.Instance.IsFirstFeedComplete
					&& FeederTestFolderJob.Instance.IsFirstFeedComplete
					&& _feederDivisionJob.IsFirstFeedComplete;
				if (!_isReadyForExpectedTests)
				{
					// Update the run-frequency, in seconds, on a more frequent basis for those times when we need to get ready for expected tests.
					if (_isActive && RunFrequencySec != 30)
					{
						// While waiting for the feeders the job polls every 30 seconds instead of
						// 300. The first-run branch below restores the previous run frequency once
						// an aligned window is reached.
						RunFrequencySec = 30;
					}
					return true;
				}
			}

			// Update the report date range.

			UpdateReportDateRange();

			// Check to see if the first run.
			bool isValidRunReport;
			// _lastRunTimeUtc stays MinValue until the first run that produced aggregated items.
			if (!_lastRunTimeUtc.Equals(DateTime.MinValue))
			{
				// Check to see if the run-frequency should be updated, plus check to see if the minutes correspond to the run-frequency.
				// Update our next run-time to match the run-frequency (i.e. run at 00, 30 and not at 15, 45).
				switch (_runFreqMode)
				{
					case RunFreqMode.Minutes15:
						// The minute test uses the window start, not the clock, so with Minutes15
						// a run proceeds only when min falls on :00, :15, :30 or :45. The
						// elapsed-time test against _spanFreq keeps a later tick that maps to the
						// same aligned window, such as the 30-second polling, from querying it
						// again.
						isValidRunReport = _minReportDateUtc.Minute % 15 == 0 && _spanFreq <= _utcNow - _lastRunTimeUtc;
						break;
					case RunFreqMode.Minutes30:
						isValidRunReport = _minReportDateUtc.Minute % 30 == 0 && _spanFreq <= _utcNow - _lastRunTimeUtc;
						break;
					default:
						isValidRunReport = _minReportDateUtc.Minute % 60 == 0 && _spanFreq <= _utcNow - _lastRunTimeUtc;
						break;
				}
			}
			else
			{
				// This is the first run, so just check to see if the minutes correspond to the run-frequency.
				// Update our next run-time to match the run-frequency (i.e. run at 00, 30 and not at 15, 45).
				switch (_runFreqMode)
				{
					// On the first run only the window alignment is checked, since there is no
					// previous run time to compare against.
					case RunFreqMode.Minutes15:
						isValidRunReport = _minReportDateUtc.Minute % 15 == 0;
						break;
					case RunFreqMode.Minutes30:
						isValidRunReport = _minReportDateUtc.Minute % 30 == 0;
						break;
					default:
						isValidRunReport = _minReportDateUtc.Minute % 60 == 0;
						break;
				}
				// Check to see if the run-frequency has already been adjusted, based on individual run-frequency mode, during the 'Initialize' method.
				if (isValidRunReport && !DoesRunFrequencySecMatchPrevious)
				{
					// Restore the original, unsynchronized run-frequency.
					RunFrequencySec = RunFrequencySecPrevious;
				}
			}
			if (isValidRunReport)
			{

				try
				{
					// Open the connection.
					DatabaseUtility.OpenConnection(ref _connReports, _connectionStringReports);
					DatabaseUtility.OpenConnection(ref _connMain, _connectionStringMain);
					countAggRows = DoQuery();
				}
				catch (Exception exception)
				{
					isDoWorkSuccessful = false;
					// Messages containing 'deadlock' are logged as warnings; other failures use
					// the level DatabaseUtility picks. The method then returns false.
					if (log != null) log.Exception(exception, LoggerOptions.None, !exception.Message.Contains("deadlock") ? DatabaseUtility.GetExceptionLoggerLevel(exception) : LoggerLevel.Warning);
				}
				finally
				{
					// Set the last run-time.
					if (isDoWorkSuccessful && 0 < countAggRows)
					{
						// Set the last run-time to mimic the run-time needed.
						if (!_lastRunTimeUtc.Equals(DateTime.MinValue))
						{
							// Reached only when the query succeeded and produced at least one
							// aggregated item. An empty or failed run leaves _lastRunTimeUtc
							// unchanged, and while it is still MinValue the next run goes through
							// the first-run branch again.
							_lastRunTimeUtc = _utcNow;
						}
						else
						{
							switch (_runFreqMode)
							{
								case RunFreqMode.Minutes15:
									_lastRunTimeUtc = _utcNow;
									break;
								case RunFreqMode.Minutes30:
									_lastRunTimeUtc = _utcNow.AddMinutes(-(_minReportDateUtc.Minute % 30));
									break;
								default:
									_lastRunTimeUtc = _utcNow.AddMinutes(-(_minReportDateUtc.Minute % 60));
									break;
							}
						}
					}

					// Close the connection.
					DatabaseUtility.CloseConnection(_connReports);
					DatabaseUtility.CloseConnection(_connMain);
				}
			}

			// Return the result.
			return isDoWorkSuccessful;
		}
		#endregion

		#region GetMonitorResults

		///<summary>
		/// Gets the HTML to display on the monitoring screen.
		///</summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			// Initialize the local variables.
			var sb = new HtmlWriter();
			MonitorFormat fmt = MonitorFormat.Html;
			long filterMonitorTypes = 0;
			Dictionary<short, bool> filterNodeIds = null;
			int index = 0;
			int indexMax = Count;
			int indexCount = 1;
			bool isCsvFormat = false;
			string[] ids;
			StringBuilder urlParams = null;
			StringBuilder urlParamsSummary = null;
			ReportSyntheticLocationMachineStatsAggDataContainer copyData = null;

			// Process the url parameters.
			if (parameters != null)
			{
				// Initialize the local variables.
				urlParams = new StringBuilder();
				urlParamsSummary = new StringBuilder();

				// Get the index (e.g "http://localhost:9103/mmon/report-synthetic-location-machine-stats-query-job?index=4").
				string urlParamValue;
				if (parameters.TryGetValue(MonitorParameterIndex, out urlParamValue) && int.TryParse(urlParamValue, out index))
				{
					// An index outside the cached range falls back to 0, the newest container.
					if (0 > index || index >= indexMax) index = 0;
					if (0 < index) urlParamsSummary.AppendFormat(CultureInfo.InvariantCulture, ":{0}={1}", MonitorParameterIndex, index);
				}

				// Get the count (e.g "http://localhost:9103/mmon/report-synthetic-location-machine-stats-query-job?count=4").
				if (parameters.TryGetValue(MonitorParameterCount, out urlParamValue) && int.TryParse(urlParamValue, out indexCount))
				{
					string countValue = indexCount.ToString(CultureInfo.InvariantCulture);
					// A count outside 1 to the cached total falls back to 1, i.e. no merging.
					if (0 >= indexCount || indexCount > indexMax) indexCount = 1;
					urlParams.AppendFormat(CultureInfo.InvariantCulture, "|{0}={1}", MonitorParameterCount, countValue);
					urlParamsSummary.AppendFormat(CultureInfo.InvariantCulture, "{0}count={1}", 0 < urlParamsSummary.Length ? "," : string.Empty, countValue);
				}

				// Get the format (e.g "http://localhost:9103/mmon/report-synthetic-location-machine-stats-query-job?fmt=csv").
				if (parameters.TryGetValue(MonitorParameterFormat, out urlParamValue) && string.Equals(MonitorParameterFormatValueCsv, urlParamValue, StringComparison.OrdinalIgnoreCase)) isCsvFormat = true;

				// Get the monitor-types for filtering (e.g. "http://localhost:9103/mmon/report-synthetic-location-machine-stats-query-job?m=1,2,3").
				if (parameters.TryGetValue(MonitorParameterMonitorTypeIds, out urlParamValue))
				{
					ids = urlParamValue.Split(',');
					var parsedMonitorTypeIds = new List<string>(ids.Length);
					foreach (string id in ids)
					{
						byte monitorTypeId;
						if (byte.TryParse(id, out monitorTypeId))
						{
							// Each parsed ID adds its bit flag to one combined mask. IDs that do
							// not parse as a byte are ignored and left out of the echoed
							// parameter.
							filterMonitorTypes += SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId);
							parsedMonitorTypeIds.Add(monitorTypeId.ToString(CultureInfo.InvariantCulture));
						}
					}
					string monitorTypeIdsValue = string.Join(",", parsedMonitorTypeIds);
					urlParams.AppendFormat(CultureInfo.InvariantCulture, "|{0}={1}", MonitorParameterMonitorTypeIds, monitorTypeIdsValue);
					urlParamsSummary.AppendFormat(CultureInfo.InvariantCulture, "{0}monitor={1}", 0 < urlParamsSummary.Length ? "," : string.Empty, monitorTypeIdsValue);
				}

				// Get the node-ids for filtering (e.g. "http://localhost:9103/mmon/report-synthetic-location-machine-stats-query-job?n=1,55,25").
				if (parameters.TryGetValue(MonitorParameterNodeIds, out urlParamValue))
				{
					ids = urlParamValue.Split(',');
					var parsedNodeIds = new List<string>(ids.Length);
					foreach (string id in ids)
					{
						short syntheticLocationId;
						if (short.TryParse(id, out syntheticLocationId))
						{
							// The node filter stays null unless at least one ID parses as a short.
							if (filterNodeIds == null)
							{
								filterNodeIds = new Dictionary<short, bool>();
							}
							filterNodeIds[syntheticLocationId] = true;
							parsedNodeIds.Add(syntheticLocationId.ToString(CultureInfo.InvariantCulture));
						}
					}
					string nodeIdsValue = string.Join(",", parsedNodeIds);
					urlParams.AppendFormat(CultureInfo.InvariantCulture, "|{0}={1}", MonitorParameterNodeIds, nodeIdsValue);
					urlParamsSummary.AppendFormat(CultureInfo.InvariantCulture, "{0}node={1}", 0 < urlParamsSummary.Length ? "," : string.Empty, nodeIdsValue);
				}
			}

			// Check to see if we want HTML-based results.
			if (!isCsvFormat)
			{
				// Initialize the monitor header.
				sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(fmt, string.Format(CultureInfo.InvariantCulture, "{0}{1}", MonitorQuerySingleton.GetMonitorAnchor(this),
					urlParamsSummary)));

				// Open the table.
				sb.Table().TableKeyValueHeader().TableKeyValueRecord("Count", indexMax).TableKeyValueRecord("Index", string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
					index,
					index > 0 ? "&nbsp;" + MonitorQuerySingleton.GetMonitorAnchor(this, string.Format(CultureInfo.InvariantCulture, "{0}={1}{2}", MonitorParameterIndex, index - 1,
					urlParams), "prev") : string.Empty,
					index < indexMax - 1 ? "&nbsp;" + MonitorQuerySingleton.GetMonitorAnchor(this, string.Format(CultureInfo.InvariantCulture, "{0}={1}{2}", MonitorParameterIndex, index + 1,
					urlParams), "next") : string.Empty)).TableEnd();
			}

			// Reverse the index.
			index = indexMax - 1 - index;

			lock (_lockListJob)
			{
				// The newest container sits at the end of the list, where DoQuery reads it as the
				// last one, so the page index counts back from it: with 50 cached, index 0 reads
				// position 49 and index 4 reads position 45. Merging and filtering are applied to
				// a new container built from this entry, not to the entry itself.
				copyData = _listJob[index];
				if (copyData != null)
				{
					// Copy the data.
					copyData = new ReportSyntheticLocationMachineStatsAggDataContainer(_listJob[index]);

					// Check to see if we want to merge multiple datasets together.
					if (indexCount > 1)
					{
						// Merge the subsequent cached items together.
						int indexMin = Math.Max(0, index - (indexCount - 1));
						// Merges the count - 1 entries before the selected one, stopping at
						// position 0: position 45 with count=3 merges 44 and 43.
						index--;
						for (; index >= indexMin; index--)
						{
							copyData.Merge(_listJob[index]);
						}

						// The unique expected tests and previous failures need to be recalculated.
						copyData.ClearUniqueTestsExpectedAndPreviousFailures();
					}
				}
			}

			// Check to see if we have data to display.
			if (copyData != null)
			{
				// Filter our data.
				copyData.Filter(filterMonitorTypes, true, filterNodeIds, true);
			}

			// Check to see if we want HTML-based results.
			if (!isCsvFormat)
			{
				// Check to see if we have data to display.
				if (copyData != null)
				{
					sb.Hr(2).Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(fmt, copyData));
				}

				// Close the output.
				sb.BodyEndHtmlEnd();
			}
			else if (copyData != null) // Check to see if we want a CSV file and if we have data to display.
			{
				// Write the file to memory.
				TextFile file = new TextFile { RecordSeparator = "\r\n" };
				// AutoFlush pushes each write into the memory stream, so Position covers all of
				// the CSV when it is read below.
				file.UseMemoryStream = true; file.OpenWrite(); file.Writer.AutoFlush = true;
				copyData.Write(file);

				// Set the string content to the file stream.
				var stream = file.MemoryStreamObject;
				// GetBuffer returns the whole underlying buffer, which can be longer than the data
				// written, so only the bytes up to Position are decoded.
				sb.Append(Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Position));

				// Get the formatted report-dates.
				string strMin = DateTimeUtility.GetString(copyData.ReportDateMinUtc, DateTimeUtility.Format.FilenameDateTime);
				string strMax = DateTimeUtility.GetString(copyData.ReportDateMaxUtc, DateTimeUtility.Format.FilenameDateTime);

				// Tell the caller the content-type and file-name.
				responseContext.SetContentType("text/csv", "utf-8");
				responseContext.SetHeader("Content-Disposition", "attachment; filename=\"results_" + strMin + "_to_" + strMax + ".csv\"");

				// Cleanup.
				file.Close();
			}

			// Return the HTML.
			return sb.ToString();
		}

		#endregion

		#region Initalize

		/// <summary>
		/// Initialize all of the classes and tools that will be required to run during this thread's cycle.
		/// </summary>
		protected override void Initialize()
		{
			// Acquire required singletons.
			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
			if (_timeIntervalMetricJob == null)
			{
				throw new SingletonNotInitializedException("TimeIntervalMetricJob");
			}

			_reportFeederTestFlyweightJob = ReportFeederTestFlyweightJob.Instance;

			_feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
			if (_feederSyntheticLocationJob == null)
			{
				throw new SingletonNotInitializedException("FeederSyntheticLocationJob");
			}

			_feederDivisionJob = FeederDivisionJob.Instance;
			if (_feederDivisionJob == null)
			{
				throw new SingletonNotInitializedException("FeederDivisionJob");
			}

			// Create the email job-pool.
			_emailJobPool = new EmailJobPool(EmailUtility.Host, EmailUtility.Port, 1, EmailCacheFileName) { Log = Log };
			_emailJobPool.Start();

			// Open the list-job.
			_listJob.ReadWrite(true);
			// The cache must be loaded and sorted before the loop below, which takes 'previous'
			// from list position.
			_listJob.Sort();

			// Iterate thru the cached data and update the "version" for those items.
			lock (_lockListJob)
			{
				// Initialize the local variables.
				var previousFailuresDictionary = new Dictionary<string, ReportSyntheticLocationMachineStatsAggData>();

				// Iterate thru each cache container (i.e. ReportSyntheticLocationMachineStatsAggDataContainer instance).
				int countCachedDataContainers = _listJob.Count;
				// ReSharper disable AccessToModifiedClosure
				for (int loopData = 0; loopData < countCachedDataContainers; loopData++)
				{
					// Walks the cache in its sorted order and fills in CountFailuresTotalPrevious
					// for items stored before version 3, using the container just before each one.
					ReportSyntheticLocationMachineStatsAggDataContainer currentData = _listJob[loopData];
					List<ReportSyntheticLocationMachineStatsAggData> listCurrentAggData = currentData.ListAggData;
					int countCurrentAggData = listCurrentAggData.Count;

					// Preset failure counts for the current cache container.
					if (0 < previousFailuresDictionary.Count)
					{
						for (int loopAgg = 0; loopAgg < countCurrentAggData; loopAgg++)
						{
							ReportSyntheticLocationMachineStatsAggData currentAggData = listCurrentAggData[loopAgg];
							// Only items below version 3 are filled, and marking them 3 keeps a
							// later start from overwriting them. Items with no matching key in the
							// preceding container keep their version and are tried again on the
							// next start.
							if (currentAggData.VersionFull < 3)
							{
								string key = ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(currentAggData.SyntheticLocationId, currentAggData.MonitorTypeId);
								ReportSyntheticLocationMachineStatsAggData previousAggData;
								if (previousFailuresDictionary.TryGetValue(key, out previousAggData))
								{
									// WARNING:  This assumes that the previous-aggregated-data taken from the feeder DB is correct, check to see if the query-job caches are deleted whenever the feeders are deleted.
									currentAggData.CountFailuresTotalPrevious = previousAggData.CountFailuresTotal;
									currentAggData.VersionFull = 3;
								}
							}
						}
						
						// Clear previous list.
						previousFailuresDictionary.Clear();
					}

					// Add current data to previous list.
					for (int loopAgg = 0; loopAgg < countCurrentAggData; loopAgg++)
					{
						ReportSyntheticLocationMachineStatsAggData currentAggData = listCurrentAggData[loopAgg];
						string key = ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(currentAggData.SyntheticLocationId, currentAggData.MonitorTypeId);
						// The map is rebuilt from each container after its use, so only the
						// directly preceding container supplies previous failures, and an empty
						// container breaks the chain.
						previousFailuresDictionary[key] = currentAggData;
					}
				}
				// ReSharper restore AccessToModifiedClosure
			}

			// Let the base class have a shot.
			base.Initialize();
		}
		#endregion

		#region Terminate

		/// <summary>
		/// Executed at the end of the job cycle prior to exiting.
		/// </summary>
		protected override void Terminate()
		{
			// Close the filestreams.
			_emailJobPool.Stop();
			// Closing the cache happens under the list lock so it cannot overlap a monitor-page
			// read or a DoQuery add.
			lock (_lockListJob)
			{
				_listJob.ReadWrite(false);
			}

			// Have the base class perform it's processing.
			base.Terminate();
		}
		#endregion

		/// <summary>
		/// Sets internal report date range based on current date and time
		/// NOTE: _delayLookback5MinuteIntervals = 3, _lookback5MinuteIntervals = 3
		/// </summary>
		private void UpdateReportDateRange()
		{
			// Determine max report date by rounding current time to last 5 min rounded boundary and offsetting by number of 5 mins
			// NOTE: _delayLookback5MinuteIntervals = 3
			_maxReportDateUtc = _utcNow.Date.AddHours(_utcNow.Hour).AddMinutes(_utcNow.Minute - (_utcNow.Minute % 5)).AddMinutes(-(5 * _delayLookback5MinuteIntervals));

			// Determine min report date by subtracting number of 5 mins, default is db monitor is 15 mins
			// NOTE: _lookback5MinuteIntervals = 3
			_minReportDateUtc = _maxReportDateUtc.AddMinutes(-(5 * _lookback5MinuteIntervals));

			// Adjust the max-date so the last 'ReportDate' is included ('ReportDate' is processed with milliseconds).
			_maxReportDateUtc = _maxReportDateUtc.AddMilliseconds(-1);
		}

		/// <summary>
		/// Runs the query against the database.
		/// </summary>
		private int DoQuery()
		{
			// Initialize the performance-timer.
			ILogger log = Log;
			var lt = new LoggerTimer(log);

			// Query the rows from the database.
			IHawkReportDataContext context = FeederUtilityEF.GetHawkReportDataContextEF(_connReports, 300);
			IQueryable<ReportSyntheticLocationMachineStats> idQueryable = context.ReportSyntheticLocationMachineStats;

			// Initialize the local variables.
			int countResults = 0;
			int loop;
			// The window read is [min, max + 1 ms), i.e. the max date before its 1 ms trim.
			// Example with both lookback settings at 3: at 10:47:23 the time floors to 10:45, the
			// delay moves it back 15 minutes to 10:30, min becomes 10:15 and max 10:29:59.999, so
			// rows dated 10:15:00 through 10:29:59.999 are read.
			DateTime maxDate = _maxReportDateUtc.AddMilliseconds(1);
			DateTime maxReportDateInDb = DateTime.MinValue;
			DateTime minReportDateInDb = DateTime.MinValue;
			string keyAggData = null;
			FeederSyntheticLocation group;
			IDictionary<string, ReportSyntheticLocationMachineStatsAggData> dictionaryAggData = new Dictionary<string, ReportSyntheticLocationMachineStatsAggData>(1 + Math.Max(101, Count)); // Add a little room for growth.
			ReportSyntheticLocationMachineStatsAggData aggDataItem;
			ReportSyntheticLocationMachineStatsAggDataContainer lastPopControlData = null;
			List<ReportSyntheticLocationMachineStatsAggData> listAggData = new List<ReportSyntheticLocationMachineStatsAggData>();
			List<ReportSyntheticLocationMachineStatsAggData> listAggDataForHighPriory = new List<ReportSyntheticLocationMachineStatsAggData>();
			List<ReportSyntheticLocationMachineStatsAggData> listAggDataForVeryHighPriory = new List<ReportSyntheticLocationMachineStatsAggData>();
			IDictionary<byte, double> monitorSlippageDictionary = null;
			double? systemSlippagePct = null;
			bool hasHighPriorityAlert = false;

			// Iterate thru agg-data for 'ReportSyntheticLocationMachineStats'.
			// ReSharper disable LoopCanBeConvertedToQuery
			var results = idQueryable.Where(c => c.ReportDate >= _minReportDateUtc && c.ReportDate < maxDate);
			foreach (var row in results)
				// ReSharper restore LoopCanBeConvertedToQuery
			{
				// Check to see if we have a max-stat and if we have reached it.
				if (minReportDateInDb.Equals(DateTime.MinValue) || row.ReportDate < minReportDateInDb)
				{
					// The smallest and largest ReportDate seen feed only the log suffix; MinValue
					// means no row was read and prints as NA.
					minReportDateInDb = row.ReportDate;
				}
				if (maxReportDateInDb.Equals(DateTime.MinValue) || row.ReportDate > maxReportDateInDb)
				{
					maxReportDateInDb = row.ReportDate;
				}

				// Get the key and try to add it to the list.
				keyAggData = AlertReportSyntheticLocationMachineStatsAggData.GetKey(row);
				// Rows sharing a key merge into one item. The dictionary provides lookup by key
				// and the list keeps first-seen order; both hold the same instances.
				if (!dictionaryAggData.TryGetValue(keyAggData, out aggDataItem))
				{
					aggDataItem = new AlertReportSyntheticLocationMachineStatsAggData(row);
					dictionaryAggData.Add(keyAggData, aggDataItem);
					listAggData.Add(aggDataItem);
				}
				else
				{
					((AlertReportSyntheticLocationMachineStatsAggData)aggDataItem).Merge(row);
				}

				// Performance
				countResults++;
			}

			// Performance
			lt.Suffix = string.Format(CultureInfo.InvariantCulture, "agg_count={0}, date_from={1}, date_to={2}, min_report_date={3}, max_report_date={4}", dictionaryAggData.Count,
				DateTimeUtility.GetString(_minReportDateUtc, DateTimeUtility.Format.FilenameDateTime), DateTimeUtility.GetString(_maxReportDateUtc, DateTimeUtility.Format.FilenameDateTime),
				!minReportDateInDb.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(minReportDateInDb, DateTimeUtility.Format.FilenameDateTime) : "NA",
				!maxReportDateInDb.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(maxReportDateInDb, DateTimeUtility.Format.FilenameDateTime) : "NA");
			lt.Counter = countResults;
			lt.Stop();

			// Update the expected test counts from the Feeder database's Test and ChangeLogDelete table counts of directly executed tests scheduled to run within the given datetime range.
			IDictionary<long, IFeederTest> dictionaryData = null;
			IFeederTestJob testDataProvider = _reportFeederTestFlyweightJob;
			if (testDataProvider != null)
			{
				dictionaryData = testDataProvider.GetDictionaryData();
				if (dictionaryData != null)
				{
					// Expected counts are filled in only when the flyweight job is set and returns
					// data; otherwise items keep the expected count they were created with.
					FeederTestFlyweightJob.DetermineExpectedTestCounts(dictionaryData, dictionaryAggData, listAggData, _minReportDateUtc, _maxReportDateUtc, _utcNow);
				}
			}

			// Update the 'CountFailuresTotalPrevious' for the ReportSyntheticLocationMachineStatsAggData instances.
			lock (_lockListJob)
			{
				// Get the last agg-data.
				if (0 < _listJob.Count)
				{
					// The newest cached container holds the previous run's data. It has to be read
					// before this run's container is added further down, or the lookup would
					// return the current data.
					lastPopControlData = _listJob[_listJob.Count - 1];
				}
			}

			// Check to see if we have a valid last-set of agg-data.
			if (lastPopControlData != null && 0 < dictionaryAggData.Count)
			{
				// Iterate thru the previous query's agg-data and update the failure counts for the current query job data.
				List<ReportSyntheticLocationMachineStatsAggData> listLastPopControlAggData = lastPopControlData.ListAggData;
				int countLastPopControlAggData = listLastPopControlAggData.Count;
				for (loop = 0; loop < countLastPopControlAggData; loop++)
				{
					ReportSyntheticLocationMachineStatsAggData previousAggData = listLastPopControlAggData[loop];

					// Update the 'CountFailuresTotalPrevious' for the current query job data.
					string key = ReportSyntheticLocationMachineStatsAggDataFlyweight.GetKey(previousAggData.SyntheticLocationId, previousAggData.MonitorTypeId);
					if (dictionaryAggData.TryGetValue(key, out aggDataItem))
					{
						// Only keys present in both runs receive a previous failure total; new
						// keys keep their initial value. These totals are set before the email
						// flags below are computed.
						aggDataItem.CountFailuresTotalPrevious = previousAggData.CountFailuresTotal;
					}
				}
			}

			// Build the agg-data for query-job caching and emailing.
			countResults = listAggData.Count;
			// ReSharper disable RedundantNameQualifier
			if (0 < countResults)
			{
				int countNodes = 0;
				int countNodesVeryHighSlippage = 0;
				// Capacity estimate for the per-location dictionaries, about two fifths of the
				// item count: 100 items gives round(1 + 40) = 41.
				int capacity = (int)Math.Round(1d + ((2d * countResults) / 5d));
				// ReSharper disable RedundantNameQualifier
				var listMonitors = new Dictionary<byte, long>(51);
				var listMonitorsDup = new Dictionary<byte, long>(51);
				var listSyntheticLocations = new Dictionary<short, long>(capacity);
				var listSyntheticLocationsDup = new Dictionary<short, long>(capacity);
				var dictionaryAggDataUniqueNode = new Dictionary<short, ReportSyntheticLocationMachineStatsAggData>(capacity);
				// ReSharper restore RedundantNameQualifier
				byte monitorTypeId;
				short syntheticLocationId;
				int currentCount;
				int expectedCount;
				long previousTotal;
				long currentTotal;
				long totalCount = 0;
				long totalCountExpected = 0;
				long diff;
				double slippagePct;
				for (loop = 0; loop < countResults; loop++)
				{
					aggDataItem = listAggData[loop];

					// Get the monitor- and synthetic-location-info from the agg-data.
					syntheticLocationId = aggDataItem.SyntheticLocationId;
					monitorTypeId = aggDataItem.MonitorTypeId;
					currentCount = aggDataItem.CountTests;
					expectedCount = aggDataItem.CountTestsExpected;

					// Override the synthetic-location-name (to make sure we always have the latest name).
					group = _feederSyntheticLocationJob[syntheticLocationId];
					if (group != null)
					{
						aggDataItem.SyntheticLocationName = group.Name;
					}

					// Accumulate the totals.
					totalCount += currentCount;
					totalCountExpected += expectedCount;

					// Adds information to the lists for determining the overall slippage percentages.
					listMonitors.TryGetValue(monitorTypeId, out previousTotal);
					// The plain dictionaries sum actual test counts and the 'Dup' dictionaries sum
					// expected counts, per monitor type and per synthetic location. The later
					// loops read them as currentTotal (actual) and previousTotal (expected).
					listMonitors[monitorTypeId] = previousTotal + currentCount;
					listMonitorsDup.TryGetValue(monitorTypeId, out currentTotal);
					listMonitorsDup[monitorTypeId] = currentTotal + expectedCount;
					listSyntheticLocations.TryGetValue(syntheticLocationId, out previousTotal);
					listSyntheticLocations[syntheticLocationId] = previousTotal + currentCount;
					listSyntheticLocationsDup.TryGetValue(syntheticLocationId, out currentTotal);
					listSyntheticLocationsDup[syntheticLocationId] = currentTotal + expectedCount;

					// Update the email flags.
					aggDataItem.HasIncreasedFailures = aggDataItem.CountFailuresTotal >= _minTotalFailuresToSendHighPriorityEmail && aggDataItem.CountFailuresTotalPercentDifference >= _minTotalFailuresPctDifferenceToSendHighPriorityEmail;
					// Slippage is flagged only when it is negative (fewer tests ran than
					// expected), its magnitude reaches the min-slippage percentage and at least
					// the min-run-estimates were expected. With a threshold of 10 and a minimum of
					// 48, -12 on 60 expected is flagged but -12 on 40 expected is not.
					slippagePct = aggDataItem.Slippage;
					aggDataItem.HasEnoughSlippageToWarrantShowing = 0 > slippagePct && Math.Abs(slippagePct) >= _minSlippagePctToSendHighPriorityEmail &&
					                                                !(aggDataItem.CountTestsExpected < _minRunEstimatesToSendHighPriorityEmail);

					// Determines the high-priority-list based on certain conditions to aid in alerting to issues as soon as possible.
					if (DictionaryMonitorTypesForFailureChecking.ContainsKey(monitorTypeId))
					{
						// Only monitor types listed for failure checking can enter the priority
						// lists. An item qualifies through increased failures, where total
						// failures and their percent difference both reach their thresholds, or
						// through the slippage flag.
						if (aggDataItem.HasIncreasedFailures || aggDataItem.HasEnoughSlippageToWarrantShowing)
						{
							// Keeps the first flagged item per synthetic location; that item later
							// receives the node's total slippage.
							if (!dictionaryAggDataUniqueNode.ContainsKey(syntheticLocationId))
							{
								dictionaryAggDataUniqueNode.Add(syntheticLocationId, aggDataItem);
							}
							listAggDataForVeryHighPriory.Add(aggDataItem);
							if (aggDataItem.HasIncreasedFailures)
							{
								listAggDataForHighPriory.Add(aggDataItem);
							}
						}
					}
				}
				listAggData.Sort();

				// Overall node slippage trigger to send very-high-priority email.
				countNodes = listSyntheticLocations.Count;
				if (0 < countNodes)
				{
					foreach (KeyValuePair<short, long> current in listSyntheticLocations)
					{
						syntheticLocationId = current.Key;
						currentTotal = current.Value;
						listSyntheticLocationsDup.TryGetValue(syntheticLocationId, out previousTotal);
						// A location with no expected tests is skipped, so it counts toward
						// countNodes but never as very-high slippage. Example: 40 run of 100
						// expected gives -60, which passes a node threshold of 50.
						if (0 < previousTotal)
						{
							slippagePct = MathUtility.GetPercentage(currentTotal - previousTotal, previousTotal);
							if (0 > slippagePct && Math.Abs(slippagePct) >= _minNodeSlippagePctToConsiderForVeryHighPriorityEmail)
							{
								countNodesVeryHighSlippage++;
								if (dictionaryAggDataUniqueNode.TryGetValue(syntheticLocationId, out aggDataItem))
								{
									aggDataItem.TotalSlippage = slippagePct;
								}
							}
						}
					}
					// The alert fires when the share of nodes with very-high slippage reaches its
					// threshold: 2 such nodes out of 10 is 20, which meets a threshold of 20.
					if (0 < countNodesVeryHighSlippage && MathUtility.GetPercentage(countNodesVeryHighSlippage, countNodes) >= _minVeryHighNodeSlippagePctToSendVeryHighPriorityEmail)
					{
						// This flag is what SendEmail receives as isVeryHighPriority. Node,
						// monitor and system slippage can each set it.
						hasHighPriorityAlert = true;
					}
				}
				foreach (KeyValuePair<byte, long> current in listMonitors)
				{
					currentTotal = current.Value;
					listMonitorsDup.TryGetValue(current.Key, out previousTotal);
					slippagePct = MathUtility.GetPercentage(currentTotal - previousTotal, previousTotal);
					// A monitor type can fire only when its expected count reaches the
					// min-run-estimates, so types with few or no expected runs never set the alert
					// here. Every firing type is recorded, ordered by type ID, for the email
					// table.
					if (0 > slippagePct && Math.Abs(slippagePct) >= _minSlippagePctToSendHighPriorityEmail && previousTotal >= _minRunEstimatesToSendHighPriorityEmail)
					{
						hasHighPriorityAlert = true;
						if (monitorSlippageDictionary == null)
						{
							monitorSlippageDictionary = new SortedDictionary<byte, double>();
						}
						monitorSlippageDictionary[current.Key] = slippagePct;
					}
				}

				// System slippage trigger to send high-priority email.
				if (0 < totalCountExpected && totalCountExpected >= _minRunEstimatesToSendHighPriorityEmail)
				{
					// System-wide slippage over all items: 900 run of 1000 expected gives -10,
					// which meets a threshold of 10.
					slippagePct = MathUtility.GetPercentage(totalCount - totalCountExpected, totalCountExpected);
					if (0 > slippagePct && Math.Abs(slippagePct) >= _minSlippagePctToSendHighPriorityEmail)
					{
						systemSlippagePct = slippagePct;
						hasHighPriorityAlert = true;
					}
				}
			}
			// ReSharper restore RedundantNameQualifier

			// Get the count of rows inserted/updated/deleted in the Feeder source DB
			int countInserts;
			int countUpdates;
			int countDeletes;
			// Test-table change counts for the same window, read from the main database.
			GetModifiedTestCounters(_minReportDateUtc, _maxReportDateUtc, _connMain, log, out countInserts, out countUpdates, out countDeletes);

			// Complete the container for query-job caching and emailing.
			var popControlData = new ReportSyntheticLocationMachineStatsAggDataContainer(_utcNow,
				new DateTime(_maxReportDateUtc.Ticks, DateTimeKind.Utc),
				new DateTime(_minReportDateUtc.Ticks, DateTimeKind.Utc),
				countInserts, countUpdates, countDeletes, listAggData);

			// Add the container to the queue and cache.
			lock (_lockListJob)
			{
				// Added to the cache before the email is built, and the same container instance is
				// passed to SendEmail. Its constructor above takes the max report date before the
				// min.
				_listJob.Add(popControlData, true);
			}

			// Email the container.
			SendEmail(popControlData, listAggDataForVeryHighPriory, hasHighPriorityAlert, monitorSlippageDictionary, systemSlippagePct);

			// Returns the number of aggregated items, not raw rows, and DoWork advances the last
			// run time only when this is positive. The container is still cached and the email
			// still sent when it is zero.
			return countResults;
		}

		/// <summary>
		/// Sends the email the container.
		/// </summary>
		private void SendEmail(ReportSyntheticLocationMachineStatsAggDataContainer data, List<ReportSyntheticLocationMachineStatsAggData> listAggDataHighPriority, bool isVeryHighPriority,
			IDictionary<byte, double> dictionaryMonitorSlippageHighPriority, double? systemSlippage)
		{
			// Check to see if we have enough configuration information to send the email.
			if (_emailTo == null && _emailToVeryHighPriority == null)
			{
				// No mail is built unless at least one recipient list is configured; both default
				// to null.
				return;
			}

			// Initialize the local variables.
			var log = Log as Logger;
			string subject = log.GetEmailSubject("INFO: ", "Node Status Details");
			// The mail priority is High whenever any item was flagged, independent of
			// isVeryHighPriority, which only decides whether the very-high-priority list is
			// mailed.
			int countAggDataHighPriorty = listAggDataHighPriority.Count;
			ReportSyntheticLocationMachineStatsAggData aggDataItem;
			ReportSyntheticLocationMachineStatsAggData currentAggDataHeader = null;
			// ReSharper disable RedundantNameQualifier
			MailPriority priority = countAggDataHighPriorty > 0 ? MailPriority.High : MailPriority.Normal;
			// ReSharper restore RedundantNameQualifier
			var sb = new HtmlWriter(4096);
			MonitorFormat fmt = MonitorFormat.Html;
			int loopAgg;
			// -1 marks 'no location yet', so the first item always starts a new group.
			short previousSyntheticLocationId = -1;

			// Open the content for HTML-based email results.
			sb.HtmlBody();
			// These display flags are set on the container DoQuery has just cached, so they stay
			// on it after the email is built. HideMonitorContentNodeDetails is switched back to
			// false only when the regular recipients are configured.
			data.HideMonitorContentNodeDetails = true;
			data.ShowCondensedMonitorContent = true;
			sb.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(fmt, data));

			// Display the system slippage.
			if (systemSlippage != null)
			{
				sb.Br().Bold("System Slippage:").Space(2).Append(systemSlippage.Value.ToString("f1", CultureInfo.InvariantCulture)).Br();
			}

			// Process the monitors.
			if (dictionaryMonitorSlippageHighPriority != null)
			{
				// Open the content for HTML-based email results monitor slippage.
				sb.Br().Bold("Monitor Slippage:").Br();

				sb.Table().Tr().Th("Monitor").Th("Slippage").TrEnd();
				foreach (KeyValuePair<byte, double> current in dictionaryMonitorSlippageHighPriority)
				{
					sb.Tr().Td(SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)current.Key)).Td(current.Value, "right").TrEnd();
				}
				sb.TableEnd();
			}

			// Process the nodes.
			if (countAggDataHighPriorty > 0)
			{
				// Sort the list.
				if (countAggDataHighPriorty > 1)
				{
					// The grouping below only merges adjacent items, so it relies on this sort
					// keeping each synthetic location's items together.
					listAggDataHighPriority.Sort();
				}

				// Remove the extra (i.e. duplicate) synthetic-location-records to reduce the amount of email data.
				var listSyntheticLocationRecords = new List<ReportSyntheticLocationMachineStatsAggData>(countAggDataHighPriorty);

				// Open the content for HTML-based email results node slippage.
				sb.Br().Bold("Node Slippage:").Br();

				for (loopAgg = 0; loopAgg < countAggDataHighPriorty; loopAgg++)
				{
					aggDataItem = listAggDataHighPriority[loopAgg];
					// The first item of each location becomes its row. Later items of the same
					// location are folded into that row as additional monitor types, and only when
					// their slippage flag is set.
					if (aggDataItem.SyntheticLocationId != previousSyntheticLocationId)
					{
						currentAggDataHeader = aggDataItem;
						previousSyntheticLocationId = currentAggDataHeader.SyntheticLocationId;
						listSyntheticLocationRecords.Add(currentAggDataHeader);

						// Remove the monitor-types, since up till this point we've been using it to keep track of the additional monitor-types.
						// The content comes out prettier this way.
						currentAggDataHeader.ClearAdditionalMonitorTypeIds();
					}
					// Process each monitor, assuming that it has a certain amount of failures.
					// NOTE:  We still need to be careful on the back-end to flag certain required ones to show regardless of failure-amounts.
					else if (aggDataItem.HasEnoughSlippageToWarrantShowing)
					{
						currentAggDataHeader.AddAdditionalMonitorTypeId(aggDataItem.MonitorTypeId, aggDataItem.Slippage);
					}
				}

				// Process the distinct node-list.
				countAggDataHighPriorty = listSyntheticLocationRecords.Count;
				for (loopAgg = 0; loopAgg < countAggDataHighPriorty; loopAgg++)
				{
					aggDataItem = listSyntheticLocationRecords[loopAgg];
					// The header goes before the first row and the footer after the last, so the
					// node rows form one table.
					if (loopAgg == 0) sb.Append(aggDataItem.GetMonitorHeaderLight(fmt));
					sb.Append(aggDataItem.GetMonitorContentLight(fmt));
					// Cleared after rendering so the additional monitor types do not remain on the
					// item.
					aggDataItem.ClearAdditionalMonitorTypeIds();
					if (loopAgg == countAggDataHighPriorty - 1) sb.Append(aggDataItem.GetMonitorFooter(fmt));
				}
			}

			// Close the content for HTML-based email results.
			sb.BodyEndHtmlEnd();
			string htmlBodyAggData = sb.ToString();

			// Create an email for the alert-information - optionally for high priority emails.
			var sbTo = new StringBuilder();
			// Very-high-priority recipients get the same HTML body and priority as the regular
			// mail, but no CSV attachment.
			if (isVeryHighPriority && _emailToVeryHighPriority != null)
			{
				sbTo.Append(string.Join(";", _emailToVeryHighPriority));
				var emailMessageVeryHighPriority = new EmailMessage(_emailFrom, sbTo.ToString(), null, null, subject, htmlBodyAggData, true, null, priority);
				_emailJobPool.Send(emailMessageVeryHighPriority);
			}

			// Create an email for the agreggated-data - with an attached file.
			if (_emailTo != null)
			{
				// sbTo may still hold the very-high-priority recipients, so it is emptied before
				// reuse.
				sbTo.Length = 0;
				sbTo.Append(string.Join(";", _emailTo));
				var emailMessage = new EmailMessage(_emailFrom, sbTo.ToString(), null, null, subject, htmlBodyAggData, true, null, priority);

				// The CSV attachment includes node details, unlike the HTML body. It is left off
				// when the content is null or empty.
				data.HideMonitorContentNodeDetails = false;
				string csvAggData = data.GetMonitorContent(MonitorFormat.Csv);
				if (!string.IsNullOrEmpty(csvAggData))
				{
					emailMessage.AddAttachment(new EmailMessageAttachment(string.Format(CultureInfo.InvariantCulture, "node_details_{0}_{1}.csv",
						DateTimeUtility.GetString(_minReportDateUtc, DateTimeUtility.Format.FilenameDateTime), DateTimeUtility.GetString(_maxReportDateUtc, DateTimeUtility.Format.FilenameDateTime)),
						"text/csv", csvAggData));
				}
				_emailJobPool.Send(emailMessage);
			}
		}
		#endregion
	}

	#endregion
}
