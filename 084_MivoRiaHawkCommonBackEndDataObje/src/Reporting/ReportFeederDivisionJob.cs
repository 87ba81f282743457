/*
 * Keeps one shared in-memory set of report divisions keyed by division id, filled by delta or full
 * feed runs that query the Division table through an EF data context and written as a compressed
 * file that is sent to the partition updater services. Static configuration values registered by
 * AddParameters are copied into the instance by Initialize, so AddParameters has to run before
 * Init and Initialize for them to take effect. After every read, DoWorkReading moves the max
 * change date forward and UpdateDictionaries rebuilds partition-to-division lookups for Orc2
 * conversions and queries. These lookups sit behind their own lock, so reads of them never wait on
 * the main dictionary lock. The monitor overrides add a client-id filter and extra table columns.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
	/// <summary>
	/// Division id is the dictionary key; the IFeederDivisionJob members below answer division,
	/// time-zone and Orc2 lookups from the loaded data.
	/// </summary>
	public class ReportFeederDivisionJob : DictionaryDeltaFullFeederJob<int, ReportFeederDivision>, IFeederDivisionJob
	{
		#region Fields

		public const string ClassName = "ReportFeederDivisionJob";
		private const string FeederJobType = "ReportDivision";
		private const string FeederFileName = "report_feeder_division.dat.gz";

		/// <summary>
		/// Every parameter name embeds FeederJobType, e.g. "LastDeltaFeed{0}Utc" becomes
		/// "LastDeltaFeedReportDivisionUtc"; the same names are later used as keys into _parameters
		/// by UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc.
		/// </summary>
		private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
		private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
		private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
		private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
		private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
		private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
		private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
		private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
		private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
		/// <summary>
		/// Query-string key for the client filter; it is registered by
		/// CreateAdditionalTableRecordsForSearchOnClick and read by GetCustomMonitorResults.
		/// </summary>
		private const string MonitorParameterClientId = "c";
		/// <summary>
		/// Set by AddParameters. The last-feed and change-date entries exist in it only when
		/// AddParameters ran with isHost false, and the Update* helpers at the end index them by
		/// name.
		/// </summary>
		private static ConfigParameterContainer _parameters = null;
		/// <summary>
		/// These statics are written by the OnSetValue handlers in AddParameters and copied onto
		/// the instance properties in Initialize.
		/// </summary>
		private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;
		private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
		private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

		/// <summary>
		/// _lockDivision only guards singleton creation in Init; _lockPartitionToDivisions guards
		/// the four Orc2 lookup fields below.
		/// </summary>
		private static object _lockDivision = new object();
		private static object _lockPartitionToDivisions = new object();
		private static ReportFeederDivisionJob _instance = null;
		/// <summary>
		/// Each of these four fields stays null until UpdateDictionaries finds at least one
		/// qualifying division; readers treat null as empty or zero.
		/// </summary>
		private Dictionary<int, HashSet<int>> _dictionaryPartitionToDivisionsEnabledForOrc2Conversions = null;
		private Dictionary<int, HashSet<int>> _dictionaryPartitionToDivisionsEnabledForOrc2Queries = null;
		private HashSet<int> _setDivisionsEnabledForOrc2Conversions = null;
		private HashSet<int> _setDivisionsEnabledForOrc2Queries = null;

		#endregion

		#region Accessors

		public static ReportFeederDivisionJob Instance { get { return _instance; } }

		public int CountDivisionsEnabledForOrc2Conversions { get { lock (_lockPartitionToDivisions) return _setDivisionsEnabledForOrc2Conversions?.Count ?? 0; } }

		public int CountDivisionsEnabledForOrc2Queries { get { lock (_lockPartitionToDivisions) return _setDivisionsEnabledForOrc2Queries?.Count ?? 0; } }

		public int CountPartitionsWithDivisionEnabledForOrc2Conversions { get { lock (_lockPartitionToDivisions) return _dictionaryPartitionToDivisionsEnabledForOrc2Conversions?.Count ?? 0; } }

		public int CountPartitionsWithDivisionEnabledForOrc2Queries { get { lock (_lockPartitionToDivisions) return _dictionaryPartitionToDivisionsEnabledForOrc2Queries?.Count ?? 0; } }

		public override string MonitorDescription { get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\nFurthermore, you can also search by client via the 'c' parameter.", FeederJobType); } }

		public override string MonitorName { get { return "report-division"; } }

		#endregion

		#region Ctors/Dtor

		/// <summary>
		/// Protected, so instances come only from Init; the feed file is marked compressed to match
		/// the .gz name.
		/// </summary>
		protected ReportFeederDivisionJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
		{
			//file is compressed!
			IsCompressed = true;
		}

		#endregion

		#region Methods

		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			//save parameters for later
			_parameters = parameters;

			//deltafulls only?
			ConfigParameter configParameter;
			// Feed scheduling and resume timestamps are registered only for non-host processes;
			// the metrics limit below is added in both cases.
			if (!isHost)
			{
				configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
				configParameter.OnSetValue += (sender, args) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
				configParameter.OnSetValue += (sender, args) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
				configParameter.OnSetValue += (sender, args) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
				configParameter.OnSetValue += (sender, args) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(configParameter);

				configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
				configParameter.OnSetValue += (sender, args) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
				parameters.Add(configParameter);
			}

			//don't restrict only to feeder or only to client-feeder so that we ALWAYS may view the metrics if need be.
			configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
			configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(configParameter);
		}


		/// <summary>
		/// Creates the singleton once and registers it with the monitor; a second call throws
		/// SingletonAlreadyInitializedException instead of replacing the instance.
		/// </summary>
		public static ReportFeederDivisionJob Init(bool useConnection, bool useConnectionWithDictionary)
		{
			lock (_lockDivision)
			{
				if (_instance == null)
				{
					_instance = new ReportFeederDivisionJob(useConnection, useConnectionWithDictionary);

					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
					throw new SingletonAlreadyInitializedException(ClassName);
			}

			return _instance;
		}


		/// <summary>
		/// Partition id 0 is skipped, and UpdateDictionaries maps a null RealUserPartitionId to 0,
		/// so a missing partition adds nothing. Sets are created on first use and duplicates
		/// collapse in the HashSet. No lock is taken because only freshly built, unpublished
		/// dictionaries are passed in.
		/// </summary>
		private static void AddPartitionToDivision(int partitionId, int divisionId, Dictionary<int, HashSet<int>> dictionaryPartitionToDivisionsForOrc2Conversions)
		{
			if (partitionId == 0)
				return;

			if (!dictionaryPartitionToDivisionsForOrc2Conversions.TryGetValue(partitionId, out var setDivisions))
			{
				setDivisions = new HashSet<int>();
				dictionaryPartitionToDivisionsForOrc2Conversions.Add(partitionId, setDivisions);
			}

			setDivisions.Add(divisionId);
		}


		/// <summary>
		/// The caller reads the dictionary field before this lock is taken. UpdateDictionaries
		/// swaps in new dictionaries instead of changing old ones, so whichever reference was read
		/// is complete. A copy is returned so callers can use or change it without holding the
		/// lock. The result is null for partition 0 or an unknown partition.
		/// </summary>
		private static HashSet<int> GetDivisionsForPartition(int partitionId, Dictionary<int, HashSet<int>> dictionaryPartitionToDivisions)
		{
			if (partitionId == 0)
				return null;

			HashSet<int> setDivisions = null;
			lock (_lockPartitionToDivisions)
			{
				dictionaryPartitionToDivisions?.TryGetValue(partitionId, out setDivisions);
			}

			if (setDivisions != null)
				setDivisions = new HashSet<int>(setDivisions);
			
			return setDivisions;
		}


		/// <summary>
		/// Rebuilds the Orc2 lookups so tests see them consistent with the injected dictionary.
		/// </summary>
		public override void SetDictionaryForUnitTest(Dictionary<int, ReportFeederDivision> dictionary)
		{
			base.SetDictionaryForUnitTest(dictionary);

			UpdateDictionaries();
		}


		/// <summary>
		/// Dates are passed through ChangeDateLimits.Validate before use, and base.Initialize runs
		/// last so the base job starts with these values already in place.
		/// </summary>
		protected override void Initialize()
		{
			//update parameters
			MaxCachedMetrics = _maxCachedMetricsStatic;

			_lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
			_lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
			_maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

			LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
			LastFullFeedUtc = _lastFullFeedUtcStatic;
			MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

			RunFreqSecDelta = _runFreqSecDeltaStatic;
			RunFreqSecFull = _runFreqSecFullStatic;

			//go
			base.Initialize();
		}


		/// <summary>
		/// Header version 2 is written into the feed file and is expected by its readers.
		/// </summary>
		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(2);
		}


		/// <summary>
		/// Starts from the current MaxChangeDatePrevUtc so the value never moves backwards: with a
		/// previous 10:00 and a loaded maximum of 09:30 it stays 10:00, while a loaded maximum of
		/// 10:15 moves it to 10:15.
		/// </summary>
		protected override bool DoWorkReading()
		{
			//reset max change-date
			DateTime newMaxChangeDatePrevUtc = MaxChangeDatePrevUtc;

			//go
			bool result = base.DoWorkReading();

			//compute max change-date
			lock (_lockDictionary)
			{
				if (0 < CountDictionary)
				{
					foreach (KeyValuePair<int, ReportFeederDivision> pair in _dictionary)
					{
						DateTime changeDate = pair.Value.ChangeDate;

						if (changeDate > newMaxChangeDatePrevUtc)
							newMaxChangeDatePrevUtc = changeDate;
					}
				}
			}

			//set max change-date
			MaxChangeDatePrevUtc = newMaxChangeDatePrevUtc;

			// Rebuilt after every read so the Orc2 lookups match the newly loaded divisions.
			UpdateDictionaries();

			return result;
		}


		protected override bool DoWorkWriting()
		{
			// When validation against FeederMachineJob fails, nothing is written and false is
			// returned.
			if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
				return false;

			// The file is sent to the partition updater services only after a successful write and
			// only when a FeederMachineJob instance exists.
			bool success = base.DoWorkWriting();

			//send to servers?
			if (success && FeederMachineJob.Instance != null)
				FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);

			return success;
		}


		/// <summary>
		/// Delta runs take rows changed within a buffered time window plus ids deleted from the
		/// change log. Full runs take every row with StatusTypeId 0. Each row is passed to Add, and
		/// the resume timestamps are updated at the end.
		/// </summary>
		protected override void DoWorkWritingQuery()
		{
			bool isDelta = CurrentIsDelta;
			ILogger logger = Log;
			LoggerTimer timer = new LoggerTimer(logger, "(" + (isDelta ? "delta" : "full") + ")");
			ReportFeederDivision division = null;
			IDbConnection connection = Connection;

			{
				IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 600);

				IQueryable<Division> divisions = dataContext.Division;
				IQueryable<Division> item = null;

				DateTime utcStartTime = timer.UtcStartTime;
				// The window ends a little after the start time and begins a little before the
				// previous max change date, so rows changed near either edge of the last run are
				// read again.
				DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
				DateTime utcMaxChangeDate = DateTime.MinValue;
				DateTime utcMaxSecondaryChangeDate = DateTime.MinValue;
				DateTime maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
				List<long> listObjectIdsDeleted = null;
				bool IsThereDeltaData = false;

				if (isDelta)
				{
					// Lower bound inclusive, upper bound exclusive.
					item = from c in divisions where (c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd) select c;
				}
				else
				{
					item = from c in divisions where (c.StatusTypeId == 0) select c;
				}

				// Any returned row marks the run as having data; the largest row ChangeDate is
				// tracked for the resume point.
				foreach (Division record in item)
				{
					IsThereDeltaData = true;
					
					division = new ReportFeederDivision(record);

					Add(division);

					if (record.ChangeDate > utcMaxChangeDate)
						utcMaxChangeDate = record.ChangeDate;
				}

				// Deleted ids found in the change log for the same window are added through the
				// id-only constructor, so they go into the same output list as changed rows.
				if (isDelta)
				{
					//look for id-deleted
					listObjectIdsDeleted = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Division, connection, logger, ref utcMaxSecondaryChangeDate, true);

					if (listObjectIdsDeleted != null)
					{
						foreach (long deletedId in listObjectIdsDeleted)
						{
							division = new ReportFeederDivision((int)deletedId);

							Add(division);
						}
					}
				}
				
				// Full runs need a non-empty list. Delta runs also need at least one changed row,
				// so a delta that found only deletions leaves the timestamps as they were.
				if ((0 < CountList) && (!isDelta || IsThereDeltaData))
				{
					//update max change-date
					if (!utcMaxChangeDate.Equals(DateTime.MinValue))
						UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStartTime, utcMaxChangeDate));

					UpdateLastFeedUtc(isDelta);
					timer.Counter = CountList;
				}

				timer.Stop();
            }
		}


		/// <summary>
		/// Supplies the change date used by the base delta/full logic for each entry.
		/// </summary>
		protected override DateTime GetChangeDate(ReportFeederDivision value)
		{
			return value.ChangeDate;
		}


		protected override object GetMonitorItem(long id)
		{
			// Monitor ids arrive as long and are narrowed to the int dictionary key.
			return this[(int)id];
		}


		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			// Adds the numeric Client-ID field to the monitor search form; null means no extra
			// table records.
			ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterClientId, "Client-ID", MonitorParameter.DataType.Numeric, null, 0, true, false));

			return null;
		}

		protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<ReportFeederDivision> listItems, ref string extraTitleInfo)
		{
			//get client
			int clientId = 0;
			// A missing or unparsable value leaves clientId at 0, which skips the client filter
			// completely.
			if (parameters.TryGetValue(MonitorParameterClientId, out var clientIdStringValue))
				int.TryParse(clientIdStringValue, out clientId);

			//search only if valid client
			if (0 < clientId)
			{
				// The separator is ":" when the title is empty and "|" otherwise, e.g. "" gives
				// ":client=5" and "name=x" gives "name=x|client=5".
				extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}client={2}", extraTitleInfo, (!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":"), clientId);

				if (listItems == null)
					listItems = new List<ReportFeederDivision>();

				ReportFeederDivision item;
				int count = listItems.Count;

				//get items - if needed because none were found
				if (count == 0)
				{
					lock (_lockDictionary)
					{
						foreach (KeyValuePair<int, ReportFeederDivision> pair in _dictionary)
						{
							item = pair.Value;
							if (clientId == item.ObjectId && item.IsParentClient)
								listItems.Add(item);
						}
					}
				}
				//remove items if needed because the others manage it
				else
				{
					for (int index = 0; index < count; index++)
					{
						item = listItems[index];
						if (clientId != item.ObjectId || !item.IsParentClient)
						{
							// Decrementing index after RemoveAt re-checks the slot the next item
							// moved into: removing B from [A, B, C] at index 1 leaves C at index
							// 1, which is checked next.
							listItems.RemoveAt(index--);
							count--;
						}
					}
				}
			}
		}


		protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
		{
			// Header order must match the cell order in GetMonitorContentAdditionalContent.
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", HtmlUtility.Th("Partition-ID"), HtmlUtility.Th("Client-ID"));
		}


		protected override string GetMonitorContentAdditionalContent(MonitorFormat format, ReportFeederDivision item)
		{
			// The partition cell always links to the partition monitor; the client cell links only
			// when ObjectTypeId is Client and is a non-breaking space otherwise.
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", HtmlUtility.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederPartitionJob.Instance, item.PartitionId)), HtmlUtility.Td(item.ObjectTypeId == (int)AvailableObjectType.Client ? MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, item.ObjectId) : "&nbsp;"));
		}


		protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
		{
			var result = new HtmlWriter(2048);

			// Base records come first, then the four Orc2 counts, each read under
			// _lockPartitionToDivisions.
			result.Append(base.GetMonitorContentKeyValueRecords(format));

			//other stuffs
			result.TableKeyValueRecord("Count-Divisions-Enabled-For-Orc2-Conversions", CountDivisionsEnabledForOrc2Conversions);
			result.TableKeyValueRecord("Count-Divisions-Enabled-For-Orc2-Queries", CountDivisionsEnabledForOrc2Queries);
			result.TableKeyValueRecord("Count-Partitions-w/Divisions-Enabled-For-Orc2-Conversions", CountPartitionsWithDivisionEnabledForOrc2Conversions);
			result.TableKeyValueRecord("Count-Partitions-w/Divisions-Enabled-For-Orc2-Queries", CountPartitionsWithDivisionEnabledForOrc2Queries);

			return result.ToString();
		}


		/// <summary>
		/// Each call returns a new copy of the division set for the partition, or null.
		/// </summary>
		public HashSet<int> GetDivisionsForOrc2Conversions(int partitionId) => GetDivisionsForPartition(partitionId, _dictionaryPartitionToDivisionsEnabledForOrc2Conversions);


		public HashSet<int> GetDivisionsForOrc2Queries(int partitionId) => GetDivisionsForPartition(partitionId, _dictionaryPartitionToDivisionsEnabledForOrc2Queries);


		public FeederDivision GetDivision(int divisionId)
		{
			return this[divisionId];
		}

		
		public FeederTimeZone GetTimeZone(int divisionId)
		{
			return GetTimeZone(divisionId, out ReportFeederDivision _);
		}


		/// <summary>
		/// Falls back to FeederTimeZone.DefaultTimeZone when the id is not positive, the time-zone
		/// job is not running, or the division or its zone is not found. The division out value is
		/// set only when the lookup was attempted.
		/// </summary>
		public FeederTimeZone GetTimeZone(int divisionId, out ReportFeederDivision division)
		{
			FeederTimeZone timeZone = null;
			division = null;
			if (0 < divisionId && FeederTimeZoneJob.Instance != null)
			{
				division = this[divisionId]; //load timeZone from division
				if (division != null)
					timeZone = FeederTimeZoneJob.Instance[division.TimeZoneId]; //cached already...or probably will be soon...
			}

			return timeZone ?? FeederTimeZone.DefaultTimeZone; //default if can't find specific tz..
		}


		/// <summary>
		/// Returns the key of the first system-parented division in dictionary enumeration order,
		/// or -1 when there is none.
		/// </summary>
		public int GetSystemDivisionId()
		{
			lock (_lockDictionary)
			{
				foreach (var pair in _dictionary)
				{
					if (pair.Value.IsParentSystem)
						return pair.Key;
				}
			}

			return -1;
		}


		/// <summary>
		/// False when no division has Orc2 queries enabled, since the set is then null.
		/// </summary>
		public bool IsDivisionEnabledForOrc2Queries(int divisionId)
		{
			lock (_lockPartitionToDivisions)
				return _setDivisionsEnabledForOrc2Queries?.Contains(divisionId) ?? false;
		}


		/// <summary>
		/// Divisions with queries enabled are also added to the conversion collections, so the
		/// query sets are subsets of the conversion sets. Each division is mapped under both its
		/// partition and its real-user partition. For example, division 7 with partition 3, no
		/// real-user partition and queries on gives conversions {7}, queries {7} and 3→{7} in both
		/// maps. The new collections are built under _lockDictionary and then published together
		/// under _lockPartitionToDivisions.
		/// </summary>
		private void UpdateDictionaries()
		{
			Dictionary<int, HashSet<int>> dictionaryPartitionToDivisionsForOrc2Conversions = null;
			Dictionary<int, HashSet<int>> dictionaryPartitionToDivisionsForOrc2Queries = null;
			HashSet<int> setDivisionsEnabledForOrc2Conversions = null;
			HashSet<int> setDivisionsEnabledForOrc2Queries = null;

			lock (_lockDictionary)
			{
				if (0 < CountDictionary)
				{
					ReportFeederDivision division;
					foreach (KeyValuePair<int, ReportFeederDivision> pair in _dictionary)
					{
						division = pair.Value;
						int divisionId = pair.Key;
						int partitionId = division.PartitionId;
						int realUserPartitionId = division.RealUserPartitionId ?? 0;
						bool doEnableOrc2Queries = division.DoEnableOrc2Queries;
						bool doUpdateForOrc2 = doEnableOrc2Queries || division.DoEnableOrc2ConversionJob;

						//is orc2 enabled?
						if (doUpdateForOrc2)
						{
							//add to collections
							if (setDivisionsEnabledForOrc2Conversions == null)
								setDivisionsEnabledForOrc2Conversions = new HashSet<int>();

							if (dictionaryPartitionToDivisionsForOrc2Conversions == null)
								dictionaryPartitionToDivisionsForOrc2Conversions = new Dictionary<int, HashSet<int>>();

							//always add for conversions
							setDivisionsEnabledForOrc2Conversions.Add(divisionId);
							AddPartitionToDivision(partitionId, divisionId, dictionaryPartitionToDivisionsForOrc2Conversions);
							AddPartitionToDivision(realUserPartitionId, divisionId, dictionaryPartitionToDivisionsForOrc2Conversions);

							//only if orc queries
							if (doEnableOrc2Queries)
							{
								if (setDivisionsEnabledForOrc2Queries == null)
									setDivisionsEnabledForOrc2Queries = new HashSet<int>();

								if (dictionaryPartitionToDivisionsForOrc2Queries == null)
									dictionaryPartitionToDivisionsForOrc2Queries = new Dictionary<int, HashSet<int>>();

								setDivisionsEnabledForOrc2Queries.Add(divisionId);
								AddPartitionToDivision(partitionId, divisionId, dictionaryPartitionToDivisionsForOrc2Queries);
								AddPartitionToDivision(realUserPartitionId, divisionId, dictionaryPartitionToDivisionsForOrc2Queries);
							}
						}
					}
				}
			}

			// All four references are replaced in one locked step, so readers never see a mix of
			// old and new lookups; collections with no matching division are published as null.
			lock (_lockPartitionToDivisions)
			{
				_setDivisionsEnabledForOrc2Conversions = setDivisionsEnabledForOrc2Conversions;
				_setDivisionsEnabledForOrc2Queries = setDivisionsEnabledForOrc2Queries;
				_dictionaryPartitionToDivisionsEnabledForOrc2Conversions = dictionaryPartitionToDivisionsForOrc2Conversions;
				_dictionaryPartitionToDivisionsEnabledForOrc2Queries = dictionaryPartitionToDivisionsForOrc2Queries;
			}
		}


		/// <summary>
		/// Stores the current feed time in the matching parameter so later runs can read when the
		/// last delta or full feed ran.
		/// </summary>
		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			else
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
		}


		/// <summary>
		/// Updates the live property and the stored parameter together, so the resume point is kept
		/// the same in both places.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

		#endregion
	}
}
