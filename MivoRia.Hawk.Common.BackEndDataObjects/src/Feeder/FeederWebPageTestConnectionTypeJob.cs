/*
 * Builds, as a process-wide singleton, a compressed feeder file of WebPageTest connection types
 * keyed by int id, read from the Hawk EF context, then sends the written file to other servers.
 * AddParameters registers config parameters whose change handlers copy values into static fields,
 * and Initialize copies those statics into the instance. For the configured values to apply,
 * AddParameters has to run before the job is initialized. A full run reads every row. A delta run
 * reads rows changed within a buffered window after the stored watermark, plus ids deleted in that
 * window. After a run with data, the watermark and last-feed time are written back through the
 * stored parameter container.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core;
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
	public class FeederWebPageTestConnectionTypeJob :
		DictionaryDeltaFullFeederJob<int, FeederWebPageTestConnectionType>
	{
		public const string
			ClassName = "FeederWebPageTestConnectionTypeJob";

		private const string
			FeederJobType = "WptConnectionType",
			FeederFileName = "feeder_wpt_connection_type.dat.gz";

		/// <summary>
		/// Each name embeds FeederJobType, so ParameterLastDeltaFeedUtc becomes
		/// "LastDeltaFeedWptConnectionTypeUtc".
		/// </summary>
		private static readonly string
			ParameterLastDeltaFeedUtc = string.Format (CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType),
			ParameterLastDeltaFeedUtcDescription = string.Format (CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType),
			ParameterLastFullFeedUtc = string.Format (CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType),
			ParameterLastFullFeedUtcDescription = string.Format (CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType),
			ParameterMaxCachedMetrics = string.Format (CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType),
			ParameterMaxCachedMetricsDescription = string.Format (CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType),
			ParameterMaxChangeDatePrevUtc = string.Format (CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType),
			ParameterMaxChangeDatePrevUtcDescription = string.Format (CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType),
			ParameterRunFreqSecDelta = string.Format (CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType),
			ParameterRunFreqSecDeltaDescription = string.Format (CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType),
			ParameterRunFreqSecFull = string.Format (CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType),
			ParameterRunFreqSecFullDescription = string.Format (CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		/// <summary>
		/// Assigned only by Init under _lockTest; Instance returns null until Init has run.
		/// </summary>
		protected static FeederWebPageTestConnectionTypeJob
			_instance;

		public static FeederWebPageTestConnectionTypeJob
			Instance
		{ get { return _instance; } }

		/// <summary>
		/// These start at the limit defaults, are overwritten by the OnSetValue handlers added in
		/// AddParameters, and are read only in Initialize.
		/// </summary>
		private static int
			_maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt,
			_runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt,
			_runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// Stored by the most recent AddParameters call. UpdateLastFeedUtc and
		/// UpdateMaxChangeDatePrevUtc index it by names that are added only when isHost is false.
		/// </summary>
		private static ConfigParameterContainer
			_parameters;

		private static DateTime
			_lastDeltaFeedUtcStatic,
			_lastFullFeedUtcStatic,
			_maxChangeDatePrevUtcStatic;

		protected static object
			_lockTest = new object ();

		public override string
			MonitorName
		{ get { return "wpt-connection-type"; } }

		public override string
			MonitorDescription
		{
			get
			{
				return string.Format (CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "
					+ " via the parameter 'id', provided that the process is not a feeder process.\n"
					+ "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', "
					+ "provided the class type possesses an 'IName' interface.\n"
					+ "Use the format parameter 'fmt' to return the matched results in another format besides HTML, "
					+ "such as: json, csv, binary, binarygzip"
					, FeederJobType);
			}
		}

		/// <summary>
		/// Protected, so instances come only from Init; IsCompressed matches the .gz file name.
		/// </summary>
		protected FeederWebPageTestConnectionTypeJob
			(bool useConnection, bool useConnectionWithDictionary)
			: base (useConnection, useConnectionWithDictionary, FeederFileName)
		{ IsCompressed = true; }

		#region Methods

		/// <summary>
		/// Non-host processes register the run frequencies and the three UTC watermarks; every
		/// process registers the cached-metrics limit. Each handler mirrors the new value into its
		/// static field.
		/// </summary>
		public static void AddParameters (ConfigParameterContainer parameters, bool isHost = true)
		{
			_parameters = parameters;

			ConfigParameter
				p;

			if (!isHost)
			{
				p = new ConfigParameter (ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
					DeltaFullFeederJob.RunFreqSecDeltaLimits);
				p.OnSetValue += (sender, e) =>
				{
					_runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt;
				};
				parameters.Add (p);

				p = new ConfigParameter (ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
					DeltaFullFeederJob.RunFreqSecFullLimits);
				p.OnSetValue += (sender, e) =>
				{
					_runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt;
				};
				parameters.Add (p);

				p = new ConfigParameter (ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue,
					ConfigParameter.InputTypes.DateTimeFlexible);
				p.OnSetValue += (sender, e) =>
				{
					_lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
				};
				parameters.Add (p);

				p = new ConfigParameter (ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue,
					ConfigParameter.InputTypes.DateTimeFlexible);
				p.OnSetValue += (sender, e) =>
				{
					_lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
				};
				parameters.Add (p);

				p = new ConfigParameter (ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue,
					ConfigParameter.InputTypes.DateTimeFlexible);
				p.OnSetValue += (sender, e) =>
				{
					_maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime;
				};
				parameters.Add (p);
			}

			p = new ConfigParameter (ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
				MaxCachedMetricLimits);
			p.OnSetValue += (sender, e) =>
			{
				_maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt;
			};
			parameters.Add (p);
		}

		public static FeederWebPageTestConnectionTypeJob Init (bool useConnection)
		{ return Init (useConnection, false); }
		/// <summary>
		/// A second call throws SingletonAlreadyInitializedException, whatever its arguments. The
		/// first instance is registered with MonitorQuerySingleton so monitor queries can reach it.
		/// </summary>
		public static FeederWebPageTestConnectionTypeJob Init (bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lockTest)
				if (null == _instance)
				{
					_instance = new FeederWebPageTestConnectionTypeJob (useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add (_instance);
				}
				else
					throw new SingletonAlreadyInitializedException (ClassName);

			return _instance;
		}

		/// <summary>
		/// The date statics are replaced by their ChangeDateLimits-validated values before being
		/// copied. Without a connection, the instance's dates and frequencies are left untouched.
		/// base.Initialize runs last so it sees the copied values.
		/// </summary>
		protected override void Initialize ()
		{
			MaxCachedMetrics = _maxCachedMetricsStatic;

			if (UseConnection)
			{
				_lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate (_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate (_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate (_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}

			base.Initialize ();
		}

		protected override IBinaryReaderWriter CreateHeader ()
		{ return new DeltaFullFeederFileHeader (6); }

		/// <summary>
		/// Returns false without writing when machine-job validation fails. A written file goes to
		/// the partition-updater synthetic and WPT schedule servers only if
		/// FeederMachineJob.Instance exists; the write result is returned either way.
		/// </summary>
		protected override bool DoWorkWriting ()
		{
			if (!MachineJobUtility.ValidateFeederJob (this, FeederMachineJob.Instance))
				return false;

			var
				isFeedWriten = base.DoWorkWriting ();

			if (isFeedWriten && null != FeederMachineJob.Instance)
				FeederMachineJob.Instance.SendFileToServers (DirectoryOutputFileName, FileName,
					FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);

			return isFeedWriten;
		}

		protected override void DoWorkWritingQuery ()
		{
			var
				isDelta = CurrentIsDelta;

			ILogger
				log = Log;

			var
				loggerTimer = new LoggerTimer (log, "(" + (isDelta ? "delta" : "full") + ")");

			IDbConnection
				connection = this.Connection;

			var
				hawk = FeederUtilityEF.GetHawkDataContextEF (connection);

			// utcQueryEnd reaches DeltaFeedFutureBufferSec past the run's start time, and
			// maxChangeDatePrev comes from the instance watermark set in Initialize or by the last
			// run.
			DateTime
				currentFeedTime = loggerTimer.UtcStartTime,
				utcQueryEnd = currentFeedTime.AddSeconds (DeltaFeedFutureBufferSec),
				maxChangeDate = DateTime.MinValue,
				maxChangeDatePrev = MaxChangeDatePrevUtc,
				maxDeletedObjectFeedDate = DateTime.MinValue;
			List<long>
				deletedObjectIds = null;
			bool
				feedHasData = false;

			// The delta window starts DeltaFeedBackwardsBufferSec before the watermark. For
			// example, a watermark of 12:00:00 with a 60-second buffer queries from 11:59:00, so
			// rows changed near the boundary are read again.
			var
				maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds (-DeltaFeedBackwardsBufferSec);

			var
				queryResultSet = isDelta
					? hawk.WptConnectionType.Where (c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd)
					: hawk.WptConnectionType.Select (c => c);

			foreach (var
				queryResults in queryResultSet)
			{
				// feedHasData is set only for query rows in delta mode; full mode relies on
				// CountList alone.
				if (isDelta)
					feedHasData = true;

				var
					feederData = new FeederWebPageTestConnectionType (queryResults);

				Add (feederData);

				// The watermark tracks ChangeDate, the same column the delta query filters on.
				if (queryResults.ChangeDate > maxChangeDate)
					maxChangeDate = queryResults.ChangeDate;
			}

			// Deleted ids are fetched over the same window and added as id-only objects, each id
			// cast from long to int. They never set feedHasData.
			if (isDelta)
				if (null != (deletedObjectIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects (maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
					AvailableObjectType.WptConnectionType,
					connection, log, ref maxDeletedObjectFeedDate, true)))
					foreach (var
						deletedObjectId in deletedObjectIds)
					{
						var
							id = (int) deletedObjectId;

						var
							feederData = new FeederWebPageTestConnectionType (id);

						Add (feederData);
					}

			// A full run checkpoints whenever CountList is positive. A delta run checkpoints only
			// if the query returned at least one changed row, so a delta holding only deletions
			// leaves the watermark and last-feed time unchanged.
			if (0 < CountList && (!isDelta || feedHasData))
			{
				// The watermark is capped at the run's start time. A row dated 30 seconds after
				// the start, inside the future buffer, gives a watermark equal to the start, so
				// the next delta window still covers that row.
				if (!maxChangeDate.Equals (DateTime.MinValue))
					UpdateMaxChangeDatePrevUtc (DateTimeUtility.Min (currentFeedTime, maxChangeDate));

				UpdateLastFeedUtc (isDelta);
				loggerTimer.Counter = CountList;
			}

			loggerTimer.Stop ();
		}

		protected override DateTime GetChangeDate (FeederWebPageTestConnectionType value)
		{ return value.ChangedDate; }

		/// <summary>
		/// Monitor ids arrive as long and are narrowed to the int dictionary key.
		/// </summary>
		protected override object GetMonitorItem (long id)
		{ return this [(int) id]; }

		/// <summary>
		/// The feed time is stored under the delta or full parameter, matching the kind of run that
		/// just finished.
		/// </summary>
		private void UpdateLastFeedUtc (bool isDelta)
		{
			if (isDelta)
				_parameters [ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters [ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}

		/// <summary>
		/// Sets both the instance watermark, read by the next delta query, and the config
		/// parameter, which Initialize reads back into the instance at a later start.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc (DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters [ParameterMaxChangeDatePrevUtc].Value = value;
		}
		#endregion
	}
}
