/*
 * Feeds file-reference rows into a dictionary keyed by int id, writes them to a compressed feeder
 * file, and, on the reading side, builds an index of division id to reference name to item.
 * AddParameters registers configuration parameters whose change handlers fill static fields, and
 * Initialize copies those fields into the single instance that Init creates and registers with the
 * monitor. On the writing side, DoWorkWritingQuery loads either a delta window or a full set, and
 * DoWorkWriting then sends the written file to servers. On the reading side, DoWorkReading
 * rebuilds the division index. The base class's _lockDictionary guards the main dictionary, and
 * _lockDivisions guards only the swap of the division index reference.
 */
#region Using Directives

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

#endregion Using Directives

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Items are keyed by their int id; delta and full run scheduling come from the base class.
	/// </summary>
	public class FeederFileReferenceJob : DictionaryDeltaFullFeederJob<int, FeederFileReference>
	{
		#region Public Constants

		/// <summary>
		/// Passed to SingletonAlreadyInitializedException when Init is called a second time.
		/// </summary>
		public const string ClassName = "FeederFileReferenceJob";

		/// <summary>
		/// Inserted into every parameter name and description below and into MonitorDescription, so
		/// all settings of this job share the suffix "FileReference".
		/// </summary>
		private const string FeederJobType = "FileReference";

		/// <summary>
		/// The ".gz" name goes with IsCompressed being set to true in the constructor.
		/// </summary>
		private const string FeederFileName = "feeder_file_reference.dat.gz";

		/// <summary>
		/// Query parameter name the monitor uses to filter results by division id.
		/// </summary>
		private const string MonitorParameterDivisionId = "d";

		/// <summary>
		/// Lower bound on the initial capacity of the outer division index; see
		/// UpdateFileReferencesByDivision.
		/// </summary>
		private const int DefaultCapacityDivisions = 101;

		/// <summary>
		/// Initial capacity of each per-division name dictionary.
		/// </summary>
		private const int DefaultCapacityFileReferences = 17;

		#endregion Public Constants

		#region Private Variables

		/// <summary>
		/// Stored by AddParameters so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can
		/// write values back; it stays null until AddParameters runs.
		/// </summary>
		private static ConfigParameterContainer _parameters;

		/// <summary>
		/// These static values are overwritten by the OnSetValue handlers in AddParameters and are
		/// read once by Initialize.
		/// </summary>
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

		private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;

		private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// DateTime defaults to MinValue until a parameter value is set; Initialize passes it
		/// through ChangeDateLimits.Validate.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;

		private static DateTime _lastFullFeedUtcStatic;

		private static DateTime _maxChangeDatePrevUtcStatic;

		/// <summary>
		/// Serializes Init so that only one instance can ever be created.
		/// </summary>
		private static object _lockFileReference = new object();

		private static FeederFileReferenceJob _instance;

		/// <summary>
		/// Guards only the reference to _dictionaryDivisions, which is replaced as a whole and
		/// never modified in place once published.
		/// </summary>
		private object _lockDivisions = new object();

		/// <summary>
		/// Maps division id, then reference name, to the item; it is null until
		/// UpdateFileReferencesByDivision first runs.
		/// </summary>
		private Dictionary<int, Dictionary<string, FeederFileReference>> _dictionaryDivisions;

		/// <summary>
		/// Taken from FeederMachineJob.Instance in Initialize; if it is null, a successful write is
		/// not sent anywhere.
		/// </summary>
		private FeederMachineJob _feederMachineJob;

		#endregion Private Variables

		#region Parameters

		#region Parameter Names

		/// <summary>
		/// For example, this produces "LastDeltaFeedFileReferenceUtc".
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederFileReferenceJob.FeederJobType);

		private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederFileReferenceJob.FeederJobType);

		#endregion Parameter Names

		#endregion Parameters

		#region Public Properties

		/// <summary>
		/// Null until Init succeeds.
		/// </summary>
		public static FeederFileReferenceJob Instance => FeederFileReferenceJob._instance;

		/// <summary>
		/// Returns 0 before the division index exists; UpdateFileReferencesByDivision uses this
		/// count to size the next index.
		/// </summary>
		public int CountDivisions
		{
			get
			{
				lock (this._lockDivisions)
				{
					return this._dictionaryDivisions != null ? this._dictionaryDivisions.Count : 0;
				}
			}
		}

		public override string MonitorDescription =>
			string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  " +
						  "via the parameter 'id', provided that the process is not a feeder process.\n" +
						  "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', " +
						  "provided the class type possesses an 'IName' interface.\n" +
						  "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: " +
						  "json, csv, binary, binarygzip\n" +
						  "Furthermore, you can also search by division via the '" + FeederFileReferenceJob.MonitorParameterDivisionId + "' parameter.",
						  FeederFileReferenceJob.FeederJobType);

		public override string MonitorName => "file-reference";

		#endregion Public Properties

		#region Constructor

		/// <summary>
		/// Protected, so instances come only from Init.
		/// </summary>
		protected FeederFileReferenceJob(bool useConnection, bool useConnectionWithDictionary)
			: base(useConnection, useConnectionWithDictionary, FeederFileReferenceJob.FeederFileName)
		{
			this.IsCompressed = true;
		}

		#endregion Constructor

		#region Public Methods

		/// <summary>
		/// On a host (isHost true), only the max-cached-metrics parameter is registered; otherwise
		/// the two run frequencies and the three timestamps are registered as well. The container
		/// is stored in every case. The timestamp writers later index _parameters by these names,
		/// so they need the non-host registration.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			FeederFileReferenceJob._parameters = parameters;
			ConfigParameter parameter;
			if (! isHost)
			{
				{
					parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
					parameter.OnSetValue += (sender, e) => { FeederFileReferenceJob._runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
					parameters.Add(parameter);
				}
				{
					parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
					parameter.OnSetValue += (sender, e) => { FeederFileReferenceJob._runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
					parameters.Add(parameter);
				}
				{
					parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeString);
					parameter.OnSetValue += (sender, e) => { FeederFileReferenceJob._lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
					parameters.Add(parameter);
				}
				{
					parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeString);
					parameter.OnSetValue += (sender, e) => { FeederFileReferenceJob._lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
					parameters.Add(parameter);
				}
				{
					parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeString);
					parameter.OnSetValue += (sender, e) => { FeederFileReferenceJob._maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
					parameters.Add(parameter);
				}
			}
			// Registered regardless of isHost.
			parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
			parameter.OnSetValue += (sender, e) => { FeederFileReferenceJob._maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);
		}

		/// <summary>
		/// Uses false for useConnectionWithDictionary.
		/// </summary>
		public static FeederFileReferenceJob Init(bool useConnection)
		{
			return FeederFileReferenceJob.Init(useConnection, false);
		}

		public static FeederFileReferenceJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			// The check and the creation happen under one lock, so two concurrent callers cannot
			// both create an instance; any later call throws instead of returning the existing
			// one.
			lock (FeederFileReferenceJob._lockFileReference)
			{
				if (FeederFileReferenceJob._instance == null)
				{
					FeederFileReferenceJob._instance = new FeederFileReferenceJob(useConnection, useConnectionWithDictionary);
					// Registration makes the instance reachable from monitor queries.
					MonitorQuerySingleton.Instance.Add(FeederFileReferenceJob._instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException(FeederFileReferenceJob.ClassName);
				}
			}
			return FeederFileReferenceJob._instance;
		}

		#endregion Public Methods

		#region Protected Methods

		protected override void Initialize()
		{
			// values cached for db
			this.MaxCachedMetrics = FeederFileReferenceJob._maxCachedMetricsStatic;
			// MaxCachedMetrics is copied whether or not a connection is used; the feed timestamps
			// and frequencies below are copied only when UseConnection is set.
			this._feederMachineJob = FeederMachineJob.Instance;
			if (this.UseConnection)
			{
				// values NOT cached for db
				FeederFileReferenceJob._lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(FeederFileReferenceJob._lastDeltaFeedUtcStatic);
				FeederFileReferenceJob._lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(FeederFileReferenceJob._lastFullFeedUtcStatic);
				FeederFileReferenceJob._maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(FeederFileReferenceJob._maxChangeDatePrevUtcStatic);
				this.LastDeltaFeedUtc = FeederFileReferenceJob._lastDeltaFeedUtcStatic;
				this.LastFullFeedUtc = FeederFileReferenceJob._lastFullFeedUtcStatic;
				this.MaxChangeDatePrevUtc = FeederFileReferenceJob._maxChangeDatePrevUtcStatic;
				this.RunFreqSecDelta = FeederFileReferenceJob._runFreqSecDeltaStatic;
				this.RunFreqSecFull = FeederFileReferenceJob._runFreqSecFullStatic;
			}
			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(3);
		}

		protected override bool DoWorkWriting()
		{
			// A failed validation returns false before the base class writes anything.
			if (! MachineJobUtility.ValidateFeederJob(this, this._feederMachineJob))
			{
				return false;
			}
			// The file is sent only after a successful base write; a null machine job means the
			// file is written but not sent.
			bool success = base.DoWorkWriting();
			if (success && this._feederMachineJob != null)
			{
				this._feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServers);
			}
			return success;
		}

		protected override bool DoWorkReading()
		{
			// A failed read leaves the previous division index in place.
			bool success = base.DoWorkReading();
			if (success)
			{
				this.UpdateFileReferencesByDivision();
			}
			return success;
		}

		/// <summary>
		/// In delta mode, rows changed within a time window are loaded and change-log deletions are
		/// added. In full mode, every active row is loaded. Both modes load only JsonSlaAlarm rows
		/// that have an ObjectId.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			bool isDelta = this.CurrentIsDelta;
			ILogger log = this.Log;
			LoggerTimer timer = new LoggerTimer(log, "(" + ((isDelta) ? "delta" : "full") + ")");
			IDbConnection connection = this.Connection;
			MivoRia.Hawk.Common.DataObjectsEF.IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);
			IQueryable<MivoRia.Hawk.Common.DataObjectsEF.FileReference> results = context.FileReference;
			// The upper bound of the delta window reaches past the start time by the future
			// buffer.
			DateTime utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
			// The lower bound is moved back by the backwards buffer so that rows changed near the
			// last cutoff are read again. For example, with a resume point of 10:00:00 and a
			// 60-second buffer, the window starts at 09:59:00.
			DateTime maxChangeDatePrevUtcPlusBuffer = this.MaxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
			DateTime maxChangeDateDeleted = DateTime.MinValue;
			bool hasDeltaResults = false;
			if (isDelta)
			{
				// The delta filter has no status condition, so rows that became inactive are also
				// delivered; the full filter keeps only Active rows.
				results = results.Where(x => x.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && x.ChangeDate < utcQueryEnd && x.ObjectTypeId == (int)AvailableObjectType.JsonSlaAlarm && x.ObjectId != null);
			}
			else
			{
				results = results.Where(x => x.StatusTypeId == (int)AvailableStatusType.Active && x.ObjectTypeId == (int)AvailableObjectType.JsonSlaAlarm && x.ObjectId != null);
			}
			DateTime maxChangeDateReceived = DateTime.MinValue;
			FeederFileReference value;
			// Enumerating the query is what runs it; each row is wrapped and added, and the
			// largest change date seen is kept.
			foreach (MivoRia.Hawk.Common.DataObjectsEF.FileReference result in results)
			{
				if (isDelta)
				{
					// Only query rows set this flag; deletions found below do not.
					hasDeltaResults = true;
				}
				value = new FeederFileReference(result);
				this.Add(value);
				if (value.ChangeDate > maxChangeDateReceived)
				{
					maxChangeDateReceived = value.ChangeDate;
				}
			}
			if (isDelta)
			{
				// Ids deleted within the same window are added as items built from the id alone.
				List<long> deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.FileReference, connection, log, ref maxChangeDateDeleted, true);
				if (deletedIds != null)
				{
					foreach (long deletedId in deletedIds)
					{
						value = new FeederFileReference((int)deletedId);
						this.Add(value);
					}
				}
			}
			// Timestamps advance only when the list is non-empty and either the run is full or the
			// delta query returned rows, so a delta run that finds only deletions does not move
			// the resume point.
			if (0 < this.CountList && (!isDelta || hasDeltaResults))
			{
				if (!maxChangeDateReceived.Equals(DateTime.MinValue))
				{
					// The smaller of the two values is taken so that a future-dated row, allowed
					// by the future buffer, cannot push the resume point past the run's start. For
					// example, a start of 12:00:00 and a maximum change of 12:00:20 store
					// 12:00:00.
					this.UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDateReceived));
				}
				this.UpdateLastFeedUtc(isDelta);
				timer.Counter = this.CountList;
			}
			timer.Stop();
		}

		protected override DateTime GetChangeDate(FeederFileReference value)
		{
			return value.ChangeDate;
		}

		/// <summary>
		/// The monitor supplies a long id, and the dictionary is indexed by int.
		/// </summary>
		protected override object GetMonitorItem(long id)
		{
			return this[(int)id];
		}

		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			// Adds the division-id field to the monitor search form; this method contributes no
			// extra table records.
			this.ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(FeederFileReferenceJob.MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int32, null, 0, true, false));
			return null;
		}

		/// <summary>
		/// A missing or non-numeric "d" value parses to 0, and then no filtering happens. The title
		/// gets ":division=N" appended, or "|division=N" if it already has text.
		/// </summary>
		protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederFileReference> listItems, ref string extraTitleInfo)
		{
			int divisionIdValue = 0;
			string divisionId;
			if (parameters.TryGetValue(FeederFileReferenceJob.MonitorParameterDivisionId, out divisionId))
			{
				int.TryParse(divisionId, out divisionIdValue);
			}
			if (0 < divisionIdValue)
			{
				extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo, (!string.IsNullOrEmpty(extraTitleInfo)) ? "|" : ":", divisionIdValue);
				if (listItems == null)
				{
					listItems = new List<FeederFileReference>();
				}
				FeederFileReference value;
				int count = listItems.Count;
				// With no prior matches, the whole dictionary is scanned under its lock;
				// otherwise, the existing list is narrowed in place.
				if (count == 0)
				{
					lock (this._lockDictionary)
					{
						foreach (KeyValuePair<int, FeederFileReference> item in this._dictionary)
						{
							value = item.Value;
							if (divisionIdValue == value.DivisionId)
							{
								listItems.Add(value);
							}
						}
					}
				}
				else
				{
					for (int i = 0; i < count; i++)
					{
						value = listItems[i];
						if (divisionIdValue != value.DivisionId)
						{
							// Decrementing i and count keeps the loop on the element that moved
							// into the removed slot.
							listItems.RemoveAt(i--);
							count--;
						}
					}
				}
			}
		}

		#endregion Protected Methods

		#region Public Methods

		/// <summary>
		/// Returns null for a non-positive id, before the index is built, or for an unknown
		/// division. Otherwise, it returns the index's own inner dictionary rather than a copy.
		/// </summary>
		public Dictionary<string, FeederFileReference> FindFileReferencesByDivision(int divisionId)
		{
			Dictionary<string, FeederFileReference> divisions = null;
			if (0 < divisionId)
			{
				lock (this._lockDivisions)
				{
					if (this._dictionaryDivisions != null)
					{
						this._dictionaryDivisions.TryGetValue(divisionId, out divisions);
					}
				}
			}
			return divisions;
		}

		/// <summary>
		/// The new index is built while holding only _lockDictionary and is published with a single
		/// reference swap under _lockDivisions, so readers see either the whole old index or the
		/// whole new one.
		/// </summary>
		public void UpdateFileReferencesByDivision()
		{
			LoggerTimer timer = new LoggerTimer(this.Log);
			int countIdsDistinct = this.Count;
			int divisionId;
			FeederFileReference value;
			Dictionary<string, FeederFileReference> divisions;
			// The capacity is the larger of 101 and 1 + 2 × the current division count; for
			// example, 80 divisions give 161.
			Dictionary<int, Dictionary<string, FeederFileReference>> dictionaryDivisions = new Dictionary<int, Dictionary<string, FeederFileReference>>(Math.Max(FeederFileReferenceJob.DefaultCapacityDivisions, 1 + 2 * this.CountDivisions));
			lock (this._lockDictionary)
			{
				string referenceName;
				foreach (KeyValuePair<int, FeederFileReference> item in this._dictionary)
				{
					value = item.Value;
					divisionId = value.DivisionId;
					referenceName = value.ReferenceName;
					// Items with a null or empty ReferenceName are left out of the index.
					if (!string.IsNullOrEmpty(referenceName))
					{
						if (!dictionaryDivisions.TryGetValue(divisionId, out divisions))
						{
							divisions = new Dictionary<string, FeederFileReference>(FeederFileReferenceJob.DefaultCapacityFileReferences);
							dictionaryDivisions.Add(divisionId, divisions);
						}
						// When two items in one division share a name, the one enumerated last
						// wins.
						divisions[referenceName] = value;
						timer.Counter++;
					}
				}
			}
			lock (this._lockDivisions)
			{
				this._dictionaryDivisions = dictionaryDivisions;
			}
			timer.Suffix = string.Format(CultureInfo.InvariantCulture, "divisions={0}", dictionaryDivisions.Count);
			timer.Stop();
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Writes CurrentFeedTimeUtc into the delta or full parameter; those parameters exist only
		/// after AddParameters ran with isHost false.
		/// </summary>
		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
			{
				FeederFileReferenceJob._parameters[FeederFileReferenceJob.ParameterLastDeltaFeedUtc].Value = this.CurrentFeedTimeUtc;
			}
			else
			{
				FeederFileReferenceJob._parameters[FeederFileReferenceJob.ParameterLastFullFeedUtc].Value = this.CurrentFeedTimeUtc;
			}
		}

		/// <summary>
		/// Updates both the instance value used by the next delta query and the parameter that
		/// holds the resume point.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			this.MaxChangeDatePrevUtc = value;
			FeederFileReferenceJob._parameters[FeederFileReferenceJob.ParameterMaxChangeDatePrevUtc].Value = value;
		}

		#endregion Private Methods
	}
}
