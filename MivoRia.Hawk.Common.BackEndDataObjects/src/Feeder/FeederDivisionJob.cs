/*
 * Loads division records from the database into an in-memory cache keyed by int division id, which
 * is written to a compressed feeder file and sent to other servers. Configuration parameters
 * registered by AddParameters push their values into static fields. Init then creates the single
 * instance and registers it for monitor queries, and Initialize copies the statics into instance
 * state. Each writing pass selects either rows changed since a stored watermark (delta) or all
 * live rows (full), adds deleted ids for deltas, attaches insight rows, and stores the new
 * watermark and feed time back into the parameters. Monitor hooks add client filtering and
 * partition and client columns, and GetTimeZone resolves a division's time zone through
 * FeederTimeZoneJob.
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
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Single-instance job: callers create it once through Init and later reach it through
	/// Instance.
	/// </summary>
	public class FeederDivisionJob : DictionaryDeltaFullFeederJob<int,FeederDivision>, IFeederDivisionJob
	{
		public const string ClassName = "FeederDivisionJob";
		/// <summary>
		/// Substituted into every parameter name and description below, so
		/// ParameterLastDeltaFeedUtc, for example, becomes "LastDeltaFeedDivisionUtc".
		/// </summary>
		private const string FeederJobType = "Division";
		private const string FeederFileName = "feeder_division.dat.gz";
		/// <summary>
		/// Monitor query key for the client filter; GetCustomMonitorResults reads it and
		/// CreateAdditionalTableRecordsForSearchOnClick adds it to the search parameters.
		/// </summary>
		private const string MonitorParameterClientId = "c";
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
		/// Kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write results back, so
		/// AddParameters must have run before any feed completes, since those writes dereference
		/// this field.
		/// </summary>
		private static ConfigParameterContainer _parameters;

		/// <summary>
		/// These statics receive values from the parameter handlers before an instance exists;
		/// Initialize validates them and copies them onto the instance.
		/// </summary>
		private static DateTime _lastDeltaFeedUtcStatic;
		private static DateTime _lastFullFeedUtcStatic;
		private static DateTime _maxChangeDatePrevUtcStatic;

		/// <summary>
		/// Defaults hold until the matching parameter handler assigns a configured value.
		/// </summary>
		private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
		private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
		private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

		private static FeederDivisionJob _instance;
		/// <summary>
		/// Guards only singleton creation in Init, not the job's data.
		/// </summary>
		private static object _lockDivision = new object();
		
		public static FeederDivisionJob Instance { get { return _instance; } }

		bool IFeederDivisionJob.IsFirstFeedComplete { get { return IsFirstFeedComplete; } }

		public override string MonitorDescription { get { return string.Format(CultureInfo.InvariantCulture,"Displays either the {0} totals or a specific {0}'s detailed information " +
			" via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name'," +
			" provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json," +
			" csv, binary, binarygzip\nFurthermore, you can also search by client via the 'c' parameter.", FeederJobType); } }
		public override string MonitorName { get { return "division"; } }

		/// <summary>
		/// Selects the server groups that DoWorkWriting sends the finished file to.
		/// </summary>
		private FeederMachineJob.SendToMachineFlags _sendToMachineFlags = FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly |
		                                                                 FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
		                                                                 FeederMachineJob.SendToMachineFlags.CaptureServersBgp|
		                                                                 FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic|
		                                                                 FeederMachineJob.SendToMachineFlags.LogAccumulatorServices|
		                                                                 FeederMachineJob.SendToMachineFlags.LogServersRealUser|
		                                                                 FeederMachineJob.SendToMachineFlags.LogServersBgp|
		                                                                 FeederMachineJob.SendToMachineFlags.LogServersWpt|
		                                                                 FeederMachineJob.SendToMachineFlags.ScheduleServersWpt;

		/// <summary>
		/// Protected so instances come only through Init; output is compressed, in line with the
		/// .gz file name.
		/// </summary>
		protected FeederDivisionJob(bool useConnection,bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName) { IsCompressed = true; }
		
		/// <summary>
		/// With isHost true only the metrics cap is registered; the run frequencies and the three
		/// feed dates are registered only when isHost is false. Each handler assigns the matching
		/// static field when the parameter's value is set.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
		{
			_parameters = parameters;

			ConfigParameter parameter;
			if (!isHost)
			{
				parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
				parameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
				parameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
				parameters.Add(parameter);

				// A DateTime.MinValue default stands for no previous feed; Initialize passes the
				// value through ChangeDateLimits.Validate before using it.
				parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeCodeUtcDisabled);
				parameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeCodeUtcDisabled);
				parameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				parameters.Add(parameter);

				parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeCodeUtcDisabled);
				parameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
				parameters.Add(parameter);
			}

			parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
			parameter.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
			parameters.Add(parameter);
		}
		
		/// <summary>
		/// Passes false for useConnectionWithDictionary.
		/// </summary>
		public static FeederDivisionJob Init(bool useConnection)
		{
			return Init(useConnection,false);
		}
		
		public static FeederDivisionJob Init(bool useConnection,bool useConnectionWithDictionary)
		{
			// A second call throws SingletonAlreadyInitializedException instead of returning the
			// existing instance; registration with MonitorQuerySingleton happens inside the same
			// lock.
			lock (_lockDivision) { if (_instance == null) { _instance = new FeederDivisionJob(useConnection,useConnectionWithDictionary);MonitorQuerySingleton.Instance.Add(_instance); } else throw new SingletonAlreadyInitializedException(ClassName); }

			return _instance;
		}

		protected override void Initialize()
		{
			// MaxCachedMetrics is copied whether or not a connection is used; the dates and run
			// frequencies are copied only for a connected job.
			MaxCachedMetrics = _maxCachedMetricsStatic;

			if (UseConnection)
			{
				// The validated values are written back to the statics, so later reads see the
				// same values the instance uses.
				_lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
				_lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
				_maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

				LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
				LastFullFeedUtc = _lastFullFeedUtcStatic;
				MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

				RunFreqSecDelta = _runFreqSecDeltaStatic;
				RunFreqSecFull = _runFreqSecFullStatic;
			}

			// Applies when no time-zone job exists and the job either has no connection or also
			// uses the dictionary. It throws only if a machine job exists whose application type
			// is neither Bandwidth nor Collocated; with no machine job it continues.
			if (FeederTimeZoneJob.Instance == null && (!UseConnection || UseConnectionWithDictionary))
			{
				// allow the time-zone to be empty if this feeder is being used as a DataObjectProvider and the machine being processed has a proper timezone or is collocated on a bandwidth server
				if (FeederMachineJob.Instance != null && FeederMachineJob.Instance.ServerApplicationType != AvailableApplicationType.Bandwidth && FeederMachineJob.Instance.ServerApplicationType != AvailableApplicationType.Collocated)
				{
					throw new SingletonNotInitializedException(FeederTimeZoneJob.ClassName);
				}
			}

			// Runs last, after MaxCachedMetrics and the feed dates and frequencies have been set
			// on the instance.
			base.Initialize();
		}

		protected override IBinaryReaderWriter CreateHeader()
		{
			return new DeltaFullFeederFileHeader(26);
		}

		protected override bool DoWorkReading()
		{
			var returnValue = base.DoWorkReading();

			return returnValue;
		}

		protected override bool DoWorkWriting()
		{
			// A failed validation against the machine job returns false before any writing
			// happens.
			if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
			{
				return false;
			}

			var returnValue = base.DoWorkWriting();

			// The file is sent only after a successful write, and only when a machine job exists
			// to do the sending.
			if (returnValue && FeederMachineJob.Instance != null)
			{
				FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, _sendToMachineFlags);
			}

			return returnValue;
		}

		protected override void DoWorkWritingQuery()
		{
			// True for a delta pass and false for a full pass; it picks the query, the deleted-id
			// step and which last-feed time is stored.
			var deltaFull = CurrentIsDelta;
			var log = Log;
			var timer = new LoggerTimer(log, "(" + ((deltaFull) ? "delta" : "full") + ")");

			var connection = Connection;

			var hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
			var divisions = hawkDataContextEF.Division;

			FeederDivision item;
			IQueryable<Division> query;

			var utcTimerStart = timer.UtcStartTime;
			// Extends the delta window past the start time so rows stamped slightly ahead of this
			// clock are still picked up.
			var utcQueryEnd = utcTimerStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
			var maxChangeDateNew = DateTime.MinValue;

			var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;

			var maxDeletedDateNew = DateTime.MinValue;
			var changedDeletedIds = default(List<long>);

			var hasChanged = false;

			// Moves the window start back from the stored watermark so rows near the boundary are
			// read again. If the buffer were 60 seconds and the watermark were 12:00:00, the
			// window would start at 11:59:00.
			var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

			if (deltaFull)
			{
				// The delta window is half-open: it includes the start time and excludes
				// utcQueryEnd.
				query = divisions.Where(i => i.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && i.ChangeDate < utcQueryEnd);
			}
			else
			{
				// A full pass takes every live division regardless of change date.
				query = divisions.Where(i => i.StatusTypeId == (int) AvailableStatusType.Live);
			}

			foreach (var row in query)
			{
				if (deltaFull)
				{
					hasChanged = true;
				}

				item = new FeederDivision(row);
				Add(item);
				// Tracks the newest change date among added rows, which becomes the next watermark
				// candidate.
				if (maxChangeDateNew < item.ChangeDate)
				{
					maxChangeDateNew = item.ChangeDate;
				}
			}

			if (deltaFull)
			{
				// Deleted divisions in the same window are added as entries built from the id
				// alone.
				changedDeletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Division, connection, log, ref maxDeletedDateNew, true);
				if (changedDeletedIds != null)
				{
					foreach (var divisionId in changedDeletedIds)
					{
						item = new FeederDivision((int) divisionId);
						Add(item);
					}
				}
			}

			// Continues only when the list is non-empty and the pass is full, or is a delta that
			// returned changed rows. A delta that found only deletions leaves hasChanged false, so
			// insight loading and the watermark and last-feed updates are skipped.
			if (1 <= CountList && (!deltaFull || hasChanged) )
			{
				DoQueryInsight();

				// Stays MinValue when no rows were read, and the watermark is then left unchanged.
				if (!maxChangeDateNew.Equals(DateTime.MinValue))
				{
					// The earlier of the timer start and the newest change is stored, so a
					// future-dated row cannot move the watermark past now. With a start of
					// 12:00:00 and a newest row at 12:00:05, 12:00:00 is stored.
					UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcTimerStart,maxChangeDateNew));
				}

				UpdateLastFeedUtc(deltaFull);

				timer.Counter = CountList;
			}

			timer.Stop();
		}
		
		protected override DateTime GetChangeDate(FeederDivision value)
		{
			return value.ChangeDate;
		}

		protected override object GetMonitorItem(long id)
		{
			return this[(int)id];
		}

		protected override string CreateAdditionalTableRecordsForSearchOnClick()
		{
			// Adds the 'c' parameter to the monitor search; null means no extra table records.
			ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterClientId,"Client-ID"));

			return null;
		}

		protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederDivision> listItems,ref string extraTitleInfo)
		{
			var clientId = 0;
			string value;
			if (parameters.TryGetValue(MonitorParameterClientId, out value))
			{
				// A missing or non-numeric value leaves clientId at 0, which turns the filter off.
				int.TryParse(value, out clientId);
			}

			if (0 < clientId)
			{
				// Uses "|" as a separator when the title already has text, otherwise ":". An empty
				// title becomes ":client=5", and "name=x" becomes "name=x|client=5".
				extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}client={2}",
				                                extraTitleInfo, 
				                                !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":",
				                                clientId);

				if (listItems == null)
				{
					listItems = new List<FeederDivision>();
				}

				FeederDivision item;
				var listCount = listItems.Count;
				// With no earlier matches, the whole dictionary is scanned under its lock.
				// Otherwise, the matches from earlier filters are narrowed in place.
				if (listCount == 0)
				{
					lock (_lockDictionary)
					{
						foreach (var kv in _dictionary)
						{
							item = kv.Value;
							if (clientId == item.ObjectId && item.IsParentClient)
							{
								listItems.Add(item);
							}
						}
					}
				}
				else
				{
					for (var i = 0; i < listCount; i++)
					{
						item = listItems[i];
						if (clientId != item.ObjectId || !item.IsParentClient)
						{
							// Decrementing i and listCount keeps the loop on the element that
							// shifted into the removed slot. Removing index 2 of 5 rechecks index
							// 2 with a count of 4.
							listItems.RemoveAt(i--);
							listCount--;
						}
					}
				}
			}
		}

		protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", 
				HtmlUtility.Th("Partition-ID"),
				HtmlUtility.Th("Client-ID"));
		}

		protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederDivision item)
		{
			// The client cell links only when the division's object type is Client; otherwise it
			// holds a non-breaking space.
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", 
				HtmlUtility.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederPartitionJob.Instance,item.PartitionId)), 
				HtmlUtility.Td(item.ObjectTypeId==(int)AvailableObjectType.Client ? MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance,item.ObjectId) : "&nbsp;"));
		}

		public FeederDivision GetDivision(int divisionId)
		{
			return this[divisionId];
		}

		public FeederTimeZone GetTimeZone(int divisionId)
		{
			FeederDivision dummy;
			return GetTimeZone(divisionId, out dummy);
		}
		
		/// <summary>
		/// Falls back to FeederTimeZone.DefaultTimeZone when the id is not positive, no time-zone
		/// job exists, the division is not found, or the lookup returns null. The division is set
		/// only when the time-zone job exists, so without that job it stays null even for a known
		/// id.
		/// </summary>
		public FeederTimeZone GetTimeZone(int divisionId, out FeederDivision division)
		{
			var returnValue = default(FeederTimeZone);
			division = default(FeederDivision);

			if (0 < divisionId)
			{
				var timeZoneJob = FeederTimeZoneJob.Instance;
				if (timeZoneJob != null)
				{
					division = this[divisionId];
					if (division != null)
					{
						returnValue = timeZoneJob[division.TimeZoneId];
					}
				}
			}

			return returnValue ?? FeederTimeZone.DefaultTimeZone;
		}
		
		/// <summary>
		/// The query is built once over the captured divisionId variable. Because the query is
		/// deferred, each foreach runs it again with the current id, giving one database query per
		/// active division. The timer counts only rows that AddInsight accepted.
		/// </summary>
		private void DoQueryInsight()
		{
			var log = Log;
			var timer = new LoggerTimer(log);

			var hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection);
			var customTestDataElement = hawkDataContextEF.CustomTestDataElement;

			// The count is read once at the start, so only divisions already in the list are
			// processed.
			var count = _list.Count;
			var i = 0;
			FeederDivision division;
			var divisionId = 0;
			var query = customTestDataElement.Where(c => c.DivisionId == divisionId);

			while (i < count)
			{
				division = _list[i++];
				if (division.IsActive)
				{
					divisionId = division.Id;

					foreach (var row in query)
					{
						if (division.AddInsight(row))
						{
							timer.Counter++;
						}
					}
				}
			}

			timer.Stop();
		}

		private void UpdateLastFeedUtc(bool isDelta)
		{
			if (isDelta)
			{
				// Stores the feed time in the config container under the delta or full key,
				// depending on the pass type.
				_parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
			}
			else
			{
				_parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
			}
		}
		
		/// <summary>
		/// Updates both the instance and the stored parameter, so the next delta pass starts its
		/// window from this value.
		/// </summary>
		private void UpdateMaxChangeDatePrevUtc(DateTime value)
		{
			MaxChangeDatePrevUtc = value;
			_parameters[ParameterMaxChangeDatePrevUtc].Value = value;
		}

	}
}
