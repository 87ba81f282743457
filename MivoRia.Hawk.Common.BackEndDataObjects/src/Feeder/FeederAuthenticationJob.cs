/*
 * Keeps an in-memory dictionary of authentication records, keyed by int, loaded from the database
 * and written to a compressed feeder file that is pushed to scheduled machine servers.
 * AddParameters must run first. Its OnSetValue handlers fill static fields, Initialize copies
 * those into the base job, and later feed runs write their resume timestamps back through the same
 * stored parameter container. Init creates the single instance and registers it for monitor
 * queries. Each run executes either a full query or a delta query, and the delta query also picks
 * up deletions. Two static helpers attach direct and associated authentication ids to the active
 * items of synthetic-test jobs.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;

using MivoRia.Common.Server.Feeder;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Singleton job whose dictionary maps an int authentication id to its FeederAuthentication;
	/// the delta/full scheduling and file writing come from the generic base.
	/// </summary>
	public class FeederAuthenticationJob : DictionaryDeltaFullFeederJob<int, FeederAuthentication>
	{
		#region Public Members

		/// <summary>
		/// Used as the name in the exception that Init throws on a second initialization.
		/// </summary>
		public const string ClassName = "FeederAuthenticationJob";

		#endregion Public Members

		#region Private Members

		private const string FeederJobType = "Authentication";
		/// <summary>
		/// The .gz name matches the IsCompressed flag set in the constructor.
		/// </summary>
		private const string FeederFileName = "feeder_authentication.dat.gz";

		#region Parameters

		/// <summary>
		/// Each parameter name embeds FeederJobType, so this one becomes
		/// "LastDeltaFeedAuthenticationUtc"; other feeder jobs can then share one container without
		/// name clashes.
		/// </summary>
		private static readonly String ParameterLastDeltaFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
		private static readonly String ParameterLastDeltaFeedUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
		private static readonly String ParameterLastFullFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
		private static readonly String ParameterLastFullFeedUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
		private static readonly String ParameterMaxCachedMetrics = String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
		private static readonly String ParameterMaxCachedMetricsDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
		private static readonly String ParameterMaxChangeDatePrevUtc = String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
		private static readonly String ParameterMaxChangeDatePrevUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
		private static readonly String ParameterRunFreqSecDelta = String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
		private static readonly String ParameterRunFreqSecDeltaDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
		private static readonly String ParameterRunFreqSecRead = String.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
		private static readonly String ParameterRunFreqSecReadDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);
		private static readonly String ParameterRunFreqSecFull = String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
		private static readonly String ParameterRunFreqSecFullDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

		#endregion Parameters

		#region Static Parameters

		/// <summary>
		/// Kept so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write new values back
		/// after a feed run; it stays null until AddParameters is called.
		/// </summary>
		private static ConfigParameterContainer _parameters = null;

		/// <summary>
		/// These statics start at the limit defaults and are overwritten by the OnSetValue
		/// handlers; Initialize later copies them into the instance.
		/// </summary>
		private static Int32 _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

		private static Int32 _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
		private static Int32 _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
		private static Int32 _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;

		#endregion Static Parameters

		/// <summary>
		/// Guards the check-and-create in Init so that two concurrent callers cannot both construct
		/// an instance.
		/// </summary>
		private static object _lockAuthentication = new object();
		private static FeederAuthenticationJob _instance = null;

		/// <summary>
		/// Captured in Initialize and used by DoWorkWriting both to check that target servers exist
		/// and to send the written file.
		/// </summary>
		private FeederMachineJob _feederMachineJob;

		#endregion Private Members

		#region Public Properties

		/// <summary>
		/// Null until Init has succeeded.
		/// </summary>
		public static FeederAuthenticationJob Instance
		{
			get { return _instance; }
		}

		public override String MonitorDescription
		{
			get { return String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); }
		}

		public override String MonitorName
		{
			get { return "authentication"; }
		}

		#endregion Public Properties

		#region Protected Methods

		/// <summary>
		/// Protected, so instances come only from Init.
		/// </summary>
		protected FeederAuthenticationJob(Boolean useConnection, Boolean useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			base.IsCompressed = true;
		}

		#endregion Protected Methods

		#region Public Methods

		/// <summary>
		/// A non-host process gets the delta and full frequencies plus the three hidden persisted
		/// timestamps; a host gets only the read frequency. Both get the max-cached-metrics limit.
		/// Each handler copies the parameter's new value into its static field.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, Boolean isHost = true)
		{
			_parameters = parameters;

			ConfigParameter parameter;

			if (!isHost)
			{
				// Add job parameters.

				parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority);
				parameter.OnSetValue += (object sender, EventArgs e) =>
				{
					_runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
				parameter.OnSetValue += (object sender, EventArgs e) =>
				{
					_runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
				};
				parameters.Add(parameter);

				// Add persistent, hidden variables

				parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.HiddenJSON);
				// Hidden JSON parameters with a MinValue default hold timestamps that must survive
				// restarts so that delta feeds can resume.
				parameter.OnSetValue += (object sender, EventArgs e) =>
				{
					_lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.HiddenJSON);
				parameter.OnSetValue += (object sender, EventArgs e) =>
				{
					_lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				};
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, MivoRia.Common.Core.Configuration.ConfigParameter.InputTypes.HiddenJSON);
				parameter.OnSetValue += (object sender, EventArgs e) =>
				{
					_maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				};
				parameters.Add(parameter);
			}
			else
			{
				// Add job parameters.

				parameter = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority);
				parameter.OnSetValue += (object sender, EventArgs e) =>
				{
					_runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt;
				};
				parameters.Add(parameter);
			}

			// Add job parameters.

			parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
			parameter.OnSetValue += (object sender, EventArgs e) =>
			{
				_maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
			};
			parameters.Add(parameter);
		}

		/// <summary>
		/// Shortcut that passes false for useConnectionWithDictionary.
		/// </summary>
		public static FeederAuthenticationJob Init(Boolean useConnection)
		{
			return Init(useConnection, false);
		}

		/// <summary>
		/// Throws SingletonAlreadyInitializedException on any call after the first, so the returned
		/// instance is only ever the one created here. The new instance is also added to
		/// MonitorQuerySingleton.
		/// </summary>
		public static FeederAuthenticationJob Init(Boolean useConnection, Boolean useConnectionWithDictionary)
		{
			lock (_lockAuthentication)
			{
				if (_instance == null)
				{
					_instance = new FeederAuthenticationJob(useConnection, useConnectionWithDictionary);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}

			return _instance;
		}

		/// <summary>
		/// Fills each active item with authentication ids from the associated-authentication table
		/// for the job's object type, then calls DoQueryAuthentications so that direct
		/// authentications are added as well.
		/// </summary>
		internal static void DoQueryAssociatedAuthentications<TFeeder>(IFeederSyntheticTestJob<TFeeder> job)
			where TFeeder : class, ITestAuthenticationSettings, IIsActive
		{
			var listItems = job.ListItemsToBeFed;

			// Only active items are indexed, so rows for inactive or unlisted objects are skipped
			// in the loop below. ToDictionary throws if two items share an ObjectId.
			var dict = listItems.Where(f => f.IsActive).ToDictionary(f => f.ObjectId, f => f);
			if (dict.Count == 0)
			{
				return;
			}

			// The timer's counter counts only the AddAuthenticationId calls that return true.
			var by = new LoggerTimer(LoggerSingleton.Log, string.Format("{0}", job.ObjectType));

			Int64 associatedId = 0;
			var listItemsCount = listItems.Count;

			TFeeder item;

			var anonSQL = job.GetHawkDataContext(20).AssociatedAuthentication
					.Where(c => c.ObjectTypeId == (Byte)job.ObjectType)
					.Select(c => new FeederAuthentication.ObjectAuthenticationPair { AuthenticationId = c.AuthenticationId, ObjectId = c.ObjectId });

			if (listItemsCount <= MaxItemsForFullScan)
			{
				anonSQL.Where(x => dict.ContainsKey(x.ObjectId));
			}

			foreach (var anonObj in anonSQL)
			{
				associatedId = anonObj.ObjectId;
				// A row is used only when its ObjectId belongs to an active item.
				if (dict.TryGetValue(associatedId, out item))
				{
					if (item.AddAuthenticationId(anonObj.AuthenticationId))
					{
						by.Counter++;
					}
				}
			}

			by.Stop();

			DoQueryAuthentications(job);
		}

		/// <summary>
		/// Same pass as DoQueryAssociatedAuthentications, but it reads the Authentication table,
		/// takes its Id as the authentication id, and does not chain to another query.
		/// </summary>
		internal static void DoQueryAuthentications<TFeeder>(IFeederSyntheticTestJob<TFeeder> job)
			where TFeeder : class, ITestAuthenticationSettings, IIsActive
		{
			var listItems = job.ListItemsToBeFed;

			var dict = listItems.Where(f => f.IsActive).ToDictionary(f => f.ObjectId, f => f);
			if (dict.Count == 0)
			{
				return;
			}

			var by = new LoggerTimer(LoggerSingleton.Log, string.Format("{0}", job.ObjectType));

			Int64 associatedId = 0;
			var listItemsCount = listItems.Count;

			TFeeder item;

			var anonSQL = job.GetHawkDataContext(20).Authentication
					.Where(c => c.ObjectTypeId == (Byte)job.ObjectType)
					.Select(c => new FeederAuthentication.ObjectAuthenticationPair { AuthenticationId = c.Id, ObjectId = c.ObjectId });

			if (listItemsCount <= MaxItemsForFullScan)
			{
				anonSQL.Where(x => dict.ContainsKey(x.ObjectId));
			}

			foreach (var anonObj in anonSQL)
			{
				associatedId = anonObj.ObjectId;
				if (dict.TryGetValue(associatedId, out item))
				{
					if (item.AddAuthenticationId(anonObj.AuthenticationId))
					{
						by.Counter++;
					}
				}
			}

			by.Stop();
		}

		#endregion Public Methods

		#region Protected Methods

		/// <summary>
		/// Must finish before base.Initialize. A server-side job (UseConnection) validates the
		/// persisted timestamps and copies them and the delta/full frequencies into the base. A
		/// local reader sets only the read frequency.
		/// </summary>
		protected override void Initialize()
		{
			// Override the MaxCachedMetricsStatic with the value of the instance's value.

			base.MaxCachedMetrics = _maxCachedMetricsStatic;

			// Get the data from the appropriate machine job based on the type of host the feeder is being "fed" to.

			_feederMachineJob = FeederMachineJob.Instance;

			// Data accessed via server

			if (UseConnection == true)
			{
				// Each persisted timestamp passes through ChangeDateLimits.Validate before it
				// seeds the base properties.
				_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				// Override the *Static variables with the value of the instance's value.

				base.LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				base.LastFullFeedUtc = _lastFullFeedUtcStatic;
				base.MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

				base.RunFreqSecDelta = _runFreqSecDeltaStatic;
				base.RunFreqSecFull = _runFreqSecFullStatic;
			}
			// Data accessed locally
			else
			{
				base.RunFrequencySec = _runFreqSecReadStatic;
			}

			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(3);
		}

		protected override Boolean DoWorkWriting()
		{
			// Returns false to skip this round without writing anything.
			if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
			{
				// This means there has yet to be a pair of machine servers selected to feed the files to, skip this round!
				return false;
			}

			var ret = base.DoWorkWriting();
			if (ret)
			{
				// The file is sent only after the base write reports success; the null-conditional
				// call covers a missing machine job.
				_feederMachineJob?.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServers);
			}
			return ret;
		}

		/// <summary>
		/// Queries the database for ListFeeder. Depending on the current feed type,
		/// either runs the full query or the delta change query.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			// Prepare a reader, initialize time tracking, prepare local storage

			var isDelta = CurrentIsDelta;
			// Both branches add rows to the dictionary through Add; deleted ids are added as
			// id-only items.
			var logger = Log;
			var by = new LoggerTimer(logger, String.Format("({0})", isDelta ? "delta" : "full"));

			// Define SQL methods to be iterated over

			FeederAuthentication item;

			var anonSQL = FeederUtilityEF.GetHawkDataContextEF(Connection, 300).Authentication;

			// When we are at the delta level of the feeder, we want to go back in time just a little to make sure we're not missing data in input feed just before the latest date in the file.
			// We also want to move the end of the query time forward, in anticipation of traffic on the server

			var utcQueryEnd = by.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
			var maxChangeDateInFeed = DateTime.MinValue;

			// Set the subsequent latest feed time to the last time the feed ran.

			var maxChangeDatePrevUtc = this.MaxChangeDatePrevUtc;
            // Passed by ref to the deletion query; this method does not read it afterwards.
            var LastDeleteTimestamp = DateTime.MinValue;
            List<Int64> listDeletedItems = null;
			var deltaQueryPart2 = false;
			// The window starts before the stored resume point to catch late-arriving rows. For
			// example, a resume point of 10:00:00 with a 60 s buffer starts the query at 09:59:00,
			// so rows near the boundary may be fed twice.
			var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // A delta run takes rows whose ChangeDate falls in the window. A full run takes every
            // row with StatusTypeId 0, whatever its date.
            var anonSQLtmp =
                (isDelta == true)
                    ? anonSQL.Where(c => maxChangeDatePrevUtcPlusBuffer <= c.ChangeDate && c.ChangeDate < utcQueryEnd)
                    : anonSQL.Where(c => c.StatusTypeId == 0);

			foreach (var anonObj in anonSQLtmp)
            {
				if (isDelta)
				{
					// Records that the delta query returned at least one changed row. Deleted ids
					// alone do not set this flag.
					deltaQueryPart2 = true;
				}

                item = new FeederAuthentication(anonObj);
                Add(item);

                if (item.ChangeDate > maxChangeDateInFeed)
                {
                    maxChangeDateInFeed = item.ChangeDate;
                }
            }

			// Read the deleted items

			if (isDelta)
            {
                // Deletions use the same window as the change query.
                listDeletedItems = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Authentication, Connection, logger, ref LastDeleteTimestamp, true);
                if (listDeletedItems != null)
                {
                    foreach (var deletedItem in listDeletedItems)
					{
						item = new FeederAuthentication((Int32)deletedItem);
						Add(item);
					}
				}
			}

            // Update the time in which the feeder last ran.

            if (0 < CountList && !isDelta | deltaQueryPart2)
            {
				if (!maxChangeDateInFeed.Equals(DateTime.MinValue))
				{
					// Taking the earlier of run start and newest ChangeDate keeps rows dated in
					// the future buffer from moving the resume point past the run start. For
					// example, a start of 12:00:00 and a newest row at 12:00:10 store 12:00:00.
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(by.UtcStartTime, maxChangeDateInFeed));
				}

                UpdateLastFeedUtc(isDelta);
                by.Counter = CountList;
            }

            by.Stop();
        }

		/// <summary>
		/// Supplies the base job with each item's change date.
		/// </summary>
		protected override DateTime GetChangeDate(FeederAuthentication value)
		{
			return value.ChangeDate;
		}

		protected override object GetMonitorItem(Int64 id)
		{
			// Monitor ids arrive as Int64 but the dictionary is keyed by Int32.
			return this[(Int32)id];
		}

		/// <summary>
		/// Only JSON is built here; other formats go to the base. A null or empty list yields "[]".
		/// </summary>
		protected override String GetMonitorContent(MonitorFormat format, IList<FeederAuthentication> listItems)
		{
			if (format != MonitorFormat.Json)
			{
				return base.GetMonitorContent(format, listItems);
			}

			if ((listItems == null) || (listItems.Count == 0))
			{
				return "[]";
			}

			var sb = new StringBuilder();
			// A single dictionary and JsonObject are reused: each item writes into the dictionary,
			// is serialized, and the dictionary is then cleared. Two items give "[{...},{...}]".
			var dict = new Dictionary<String, JsonObject>(listItems[0].DictionaryCapacity);
			var json = new JsonObject(dict);

			foreach (var item in listItems)
			{
				item.Write(dict, true);

				sb.Append(sb.Length == 0 ? "[" : ",");
				sb.Append(json.ToString());
				dict.Clear();
			}

			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// A null list counts as active, and an empty list also returns true because All over no
		/// elements is true. Any id whose lookup yields null counts as inactive.
		/// </summary>
		public bool AreAuthenticationsActive(IList<Int32> listAuthenticationIds)
		{
			if (listAuthenticationIds == null)
			{
				// Authentication is not applicable, count it as active.
				return true;
			}

			return listAuthenticationIds.All(id => this[id]?.IsActive ?? false);
		}

		#endregion Protected Methods

		#region Private Methods

		/// <summary>
		/// Stores CurrentFeedTimeUtc in the persisted parameter that matches the feed kind.
		/// </summary>
		private void UpdateLastFeedUtc(Boolean isDelta)
		{
			if (isDelta)
			{
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			}
			else
			{
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
			}
		}

		/// <summary>
		/// Updates both the live base value and the persisted parameter, so the next delta run
		/// resumes from this value.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

		#endregion Private Methods
	}
}
