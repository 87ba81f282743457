/*
 * Runs a feeder job that reads GlimpseProviderType rows from the Hawk database, wraps each row as
 * a FeederGlimpseProviderType keyed by an int id, and, on success, sends the written file to
 * servers through FeederMachineJob. AddParameters registers configuration parameters whose change
 * handlers copy values into static fields. Initialize copies those statics into the job's instance
 * properties. A single instance is created by Init and registered with MonitorQuerySingleton. Each
 * delta run reads only rows changed inside a buffered time window and also adds entries for
 * objects the change log reports as deleted. A full run reads every row. After a run that produced
 * items, the job writes the feed time and resume date back into the stored parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Items are keyed by an int id, and GetMonitorItem narrows the monitor's long id to that key.
	/// </summary>
	public class FeederGlimpseProviderTypeJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseProviderType>
	{
		#region Member Variables

		public const string ClassName = "FeederGlimpseProviderTypeJob";
		private const string FeederJobType = "GlimpseProviderType";
		private const string FeederFileName = "feeder_glimpse_provider_type.dat.gz";

		/// <summary>
		/// Each parameter name embeds FeederJobType, so this one becomes
		/// "LastDeltaFeedGlimpseProviderTypeUtc".
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

		private static readonly string ParameterLastDeltaFeedUtcDescription =
			string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
				FeederJobType);

		private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

		private static readonly string ParameterLastFullFeedUtcDescription =
			string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
				FeederJobType);

		private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

		private static readonly string ParameterMaxCachedMetricsDescription =
			string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

		private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

		private static readonly string ParameterMaxChangeDatePrevUtcDescription =
			string.Format(CultureInfo.InvariantCulture,
				"Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
				FeederJobType);

		private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

		private static readonly string ParameterRunFreqSecDeltaDescription =
			string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

		private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

		private static readonly string ParameterRunFreqSecFullDescription =
			string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		/// <summary>
		///     Static property shared amongst classes.
		/// </summary>
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

		/// <summary>
		///     Static property shared amongst classes.
		/// </summary>
		private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;

		/// <summary>
		///     Static property shared amongst classes.
		/// </summary>
		private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// These statics are written by the OnSetValue handlers from AddParameters and read by
		/// Initialize.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;
		/// <summary>
		/// Guards only the check-and-create of _instance in Init.
		/// </summary>
		private static object _lock = new object();
		private static FeederGlimpseProviderTypeJob _instance;
		/// <summary>
		/// Stored by AddParameters and indexed by UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
		/// to persist run results, so AddParameters has to run before a feed writes.
		/// </summary>
		private static ConfigParameterContainer _parameters;

		#endregion

		#region Constructor(s)

		/// <summary>
		/// Compression is switched on here, which matches the .gz ending of FeederFileName.
		/// </summary>
		protected FeederGlimpseProviderTypeJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName) { IsCompressed = true; }

		#endregion

		#region Properties

		public static FeederGlimpseProviderTypeJob Instance
		{
			get { return _instance; }
		}

		public override string MonitorDescription
		{
			get
			{
				return string.Format(CultureInfo.InvariantCulture,
					"Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
					FeederJobType);
			}
		}

		public override string MonitorName { get { return "glimpse-provider-type"; } }

		#endregion

		#region Method(s)

		/// <summary>
		/// Registers the parameters for this job and keeps the container for later writes. The
		/// cached-metrics limit is added in every mode.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, Boolean isHost = true)
		{
			_parameters = parameters;

			ConfigParameter configParameter;

			// The run frequencies and the three feed dates are registered only when isHost is
			// false.
			if (!isHost)
			{
				configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
				// Each handler copies the new value into its static field so that Initialize can
				// pick it up later.
				configParameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
				configParameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
				parameters.Add(configParameter);

				//! Parameters that are set after a full or delta feed.
				//!
				configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateLabel);
				configParameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateLabel);
				configParameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateLabel);

				configParameter.OnSetValue +=
					(sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };

				parameters.Add(configParameter);
			}

			configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
			configParameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(configParameter);
		}

		public static FeederGlimpseProviderTypeJob Init(bool useConnection) { return Init(useConnection, false); }

		/// <summary>
		/// A second call throws SingletonAlreadyInitializedException instead of replacing the
		/// instance. The first call also registers the job so monitor queries can reach it.
		/// </summary>
		public static FeederGlimpseProviderTypeJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lock)
			{
				if (_instance == null)
				{
					_instance = new FeederGlimpseProviderTypeJob(useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else { throw new SingletonAlreadyInitializedException(ClassName); }
			}

			return _instance;
		}

		protected override void Initialize()
		{
			// The cached-metrics limit is applied whether or not the job uses a connection.
			MaxCachedMetrics = _maxCachedMetricsStatic;

			//! Only validate the change dates when the job is actually running.
			//!
			if (UseConnection)

			{
				// Each stored date passes through ChangeDateLimits.Validate and the result is
				// written back into the static, so later reads see the validated value.
				_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}

			// This value may be null. DoWorkWriting checks for null before sending the file.
			_feederMachineJob = FeederMachineJob.Instance;

			base.Initialize();
		}

		#region Delta Feed Implementation

		protected override IBinaryReaderWriter CreateHeader() { return new DeltaFullFeederFileHeader(2); }

		private FeederMachineJob _feederMachineJob;

		/// <summary>
		/// Returns false without writing when MachineJobUtility.ValidateFeederJob rejects the job.
		/// The file is sent to the servers only when the base write succeeded and a machine job is
		/// present.
		/// </summary>
		protected override Boolean DoWorkWriting()
		{
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{ return false; }


			var retVal = base.DoWorkWriting();


			if (retVal && _feederMachineJob != null)
			{
				_feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
			}


			return retVal;
		}

		protected override void DoWorkWritingQuery()
		{
			// Read once so that the query, the deleted-object lookup and the final update all use
			// the same mode.
			var isDelta = CurrentIsDelta;
			var log = Log;
			var loggerTimer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

			IDbConnection connection = Connection;
			var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);

			IQueryable<GlimpseProviderType> resultList = hawkDataContext.GlimpseProviderType;

			var utcQueryStart = loggerTimer.UtcStartTime;
			// The window's upper bound lies DeltaFeedFutureBufferSec seconds past the query start,
			// so rows stamped slightly ahead of this clock are still caught.
			var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
			DateTime maxChangeDateResult = DateTime.MinValue;
			DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;
			DateTime minChangeDatePrevObject = DateTime.MinValue;
			List<Int64> hostedProviderTypeIdList = null;

			Boolean added = false;

			// The lower bound is moved back by DeltaFeedBackwardsBufferSec. For example, with a
			// 30-second buffer, rows up to 30 seconds older than the stored resume date are read
			// again.
			var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);

			if (isDelta)
			{
				// The delta window is half-open: it includes the lower bound and excludes
				// utcQueryEnd.
				resultList = resultList.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
			}
			else { resultList = resultList.Select(c => c); }

			foreach (var hawkObject in resultList)
			{
				if (isDelta)
				{
					added = true;
				}

				var feederObject = new FeederGlimpseProviderType(hawkObject);
				Add(feederObject);

				// Tracks the newest ChangeDate among the rows read. Deleted-object entries added
				// below do not change it.
				if (feederObject.ChangeDate > maxChangeDateResult) maxChangeDateResult = feederObject.ChangeDate;
			}

			if (isDelta)
			{
				//! Look for archived objects.
				//!
				hostedProviderTypeIdList = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
					AvailableObjectType.GlimpseProviderType, connection, log, ref minChangeDatePrevObject, true);

				if (hostedProviderTypeIdList != null)
				{
					foreach (var hostedProviderTypeId in hostedProviderTypeIdList)
					{
						// Each change-log id is narrowed from Int64 to the int key and added
						// through the id-only constructor.
						var feederObject = new FeederGlimpseProviderType((Int32)hostedProviderTypeId);
						Add(feederObject);
					}
				}
			}

			// A delta that found only deleted objects leaves the stored dates and counter
			// unchanged, because added is set only inside the row loop.
			if (CountList > 0 && (!isDelta || added))
			{
				// The resume point is capped at the query start. For example, if the query started
				// at 10:00:00 and the newest row is stamped 10:00:20, 10:00:00 is stored, so the
				// next delta does not skip rows written after this query began.
				if (!maxChangeDateResult.Equals(DateTime.MinValue)) UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateResult));
				UpdateLastFeedUtc(isDelta);
				loggerTimer.Counter = CountList;
			}

			// The timer is stopped whether or not any items were produced.
			loggerTimer.Stop();
		}

		#endregion

		protected override DateTime GetChangeDate(FeederGlimpseProviderType value) { return value.ChangeDate; }

		protected override object GetMonitorItem(long id) { return this[(int)id]; }

		#region Database Parameter(s)

		/// <summary>
		/// Records CurrentFeedTimeUtc under the delta or the full parameter, depending on the kind
		/// of run.
		/// </summary>
		private void UpdateLastFeedUtc(Boolean isDelta)
		{
			if (isDelta) _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}

		/// <summary>
		/// Updates both the live property used by the next run's query and the stored parameter, so
		/// the resume point holds across restarts.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

		#endregion

		#endregion
	}
}
