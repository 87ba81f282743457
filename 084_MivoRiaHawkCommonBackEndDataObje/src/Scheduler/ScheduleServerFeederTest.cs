/*
 * Holds the per-test scheduling state that the schedule server derives from a feeder test, and
 * answers scheduler questions from it. UpdateCurrentMembers must run first: it resolves the run
 * frequency, the targeted synthetic locations, round-robin settings, schedules and authentication,
 * and reports whether scheduling-relevant values differ from a previous instance. Later readers
 * query that state: IsTargetingSyntheticLocation*, GetSyntheticLocationAdditionalSeconds,
 * GetCurrentReadyMembers, GetCurrentScheduleMembers and IsValidRuntimeAndSchedule. All of that
 * state lives in non-serialized fields guarded by one lock object, and the multi-value getters
 * copy it out inside a single lock so callers see one consistent snapshot.
 */
using System;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.AI.TimeSeries;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Core;
using MivoRia.Hawk.Common.Core.Performance;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjectsEF;
using MivoRia.Hawk.Common.BackEndDataObjectsEF;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Analysis;
using SystemCollections = System.Collections;
using SystemCollectionsGeneric = System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	/// <summary>
	/// Feeder test extended with the derived "current" state used for scheduling; all such state is
	/// non-serialized, so a deserialized instance reports empty or zero values until
	/// UpdateCurrentMembers is called again.
	/// </summary>
	[Serializable]
	public class ScheduleServerFeederTest : FeederTest
	{
		/// <summary>
		/// Set from UpdateCurrentMembers and only echoed back through
		/// IsTargetingSyntheticPopulation.
		/// </summary>
		[NonSerialized]
		private bool _isTargetingSyntheticPopulation;
		/// <summary>
		/// Guards every _current* field and both location dictionaries; C# lock is re-entrant, so
		/// methods that already hold it can call the locking properties and overloads here.
		/// </summary>
		[NonSerialized]
		private object _lockCurrent = new object();

		/// <summary>
		/// Field initializers do not run when a serializer rebuilds the object without calling a
		/// constructor, so the lock object is recreated here; without it the first lock on a
		/// deserialized instance would throw on a null object.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserializedCreateLockCurrent(System.Runtime.Serialization.StreamingContext context)
		{
			_lockCurrent = new object();
		}

		[NonSerialized]
		private ITestAuthenticationSettings _currentTestAuthenticationSettings;
		[NonSerialized]
		private ITestRunSettings _currentTestRunSettings;
		[NonSerialized]
		private FeederAlertGroup _currentAlertGroup;
		[NonSerialized]
		private FeederAlertGroup _currentApiRealTimeSummaryAlertGroup;
		[NonSerialized]
		private FeederBandwidthThrottleSettings _currentBandwidthThrottleSettings;
		[NonSerialized]
		private FeederClient _currentClient;
		[NonSerialized]
		private FeederDivision _currentDivision;
		[NonSerialized]
		private FeederPushApiEndpoint _feederPushApiEndpoint;
		[NonSerialized]
		private FeederSchedule _currentMaintenanceSchedule;
		[NonSerialized]
		private FeederSchedule _currentTestSchedule;
		[NonSerialized]
		private FeederTimeZone _currentTimeZone;
		/// <summary>
		/// Maps each targeted synthetic location id to its position in the round-robin ordering;
		/// that position becomes the node's sorted index and the multiplier for its start-time
		/// spread. Null means no locations were targeted.
		/// </summary>
		[NonSerialized]
		private SystemCollectionsGeneric.IDictionary<Int16, Int32> _dictionaryCurrentSyntheticLocationIds;
		/// <summary>
		/// Per city id or per ISP id, the same id-to-position map restricted to that group; built
		/// only for SyntheticCity or SyntheticIsp round robin, otherwise null.
		/// </summary>
		[NonSerialized]
		private SystemCollectionsGeneric.IDictionary<Int32, SystemCollectionsGeneric.IDictionary<Int16, Int32>> _dictionaryCurrentSyntheticLocationIdsForCityOrIsp;
		[NonSerialized]
		private SystemCollectionsGeneric.IList<FeederAuthentication> _currentListAuthenticationTokens;
		[NonSerialized]
		private SystemCollectionsGeneric.List<FeederProxyConfig> _currentListProxyConfig;
		[NonSerialized]
		private SystemCollectionsGeneric.IList<FeederAuthentication> _currentListAuthenticationUsernamePasswords;
		[NonSerialized]
		private SystemCollectionsGeneric.IList<FeederAssociatedRequestHeaderFlyweight> _currentListRequestHeaders;
		[NonSerialized]
		private SystemCollectionsGeneric.IList<FeederCustomTestDataElementFlyweight> _currentListCustomTestDataElements;
		[NonSerialized]
		private SystemCollectionsGeneric.IList<NodeToNodeInfo> _currentListNodeToNodeInfo;
		/// <summary>
		/// Effective run interval in milliseconds; may be raised to five minutes above
		/// _currentRunMSecsOriginal by the frequency rules in UpdateCurrentMembers.
		/// </summary>
		[NonSerialized]
		private Int64 _currentRunMSecs;
		/// <summary>
		/// Interval from the configured run minutes after the bulk-URL adjustment, before any raise
		/// to five minutes; the monitor page shows it only when it differs from _currentRunMSecs.
		/// </summary>
		[NonSerialized]
		private Int64 _currentRunMSecsOriginal;
		[NonSerialized]
		private MiniHarLog _currentMiniHarLog;
		/// <summary>
		/// Seconds of start delay per position in the location ordering, so targeted nodes start
		/// staggered across the run interval; zero means no stagger.
		/// </summary>
		[NonSerialized]
		private Double _currentAdditionalSecondsFactor;
		[NonSerialized]
		private AvailableRoundRobinType _currentRoundRobinType;
		[NonSerialized]
		private Int32 _currentRoundRobinAmount;
		[NonSerialized]
		private IAssociatedAdvancedSettings _currentAssociatedAdvancedSettings;
		/// <summary>
		/// Cache for MonitorTypePrimary; not serialized, so it is recomputed after deserialization.
		/// </summary>
		[NonSerialized]
		private AvailableMonitorType? _monitorTypePrimary;
		public FeederClient CurrentClient
		{
			get
			{
				return _currentClient;
			}
		}
		/// <summary>
		/// Zero when no locations have been resolved, so callers need not check the dictionary for
		/// null.
		/// </summary>
		public Int32 CountCurrentSyntheticLocations
		{
			get
			{
				lock (_lockCurrent)
				{
					return (_dictionaryCurrentSyntheticLocationIds != null) ? _dictionaryCurrentSyntheticLocationIds.Count : 0;
				}
			}
		}
		/// <summary>
		/// Zero also covers a node-to-node location list that was filtered down to nothing, because
		/// UpdateCurrentMembers stores null in that case.
		/// </summary>
		public Int32 CountCurrentNodeToNodeInfo
		{
			get
			{
				lock (_lockCurrent)
				{
					return (_currentListNodeToNodeInfo != null) ? _currentListNodeToNodeInfo.Count : 0;
				}
			}
		}
		public Int32 CurrentRoundRobinAmount
		{
			get
			{
				lock (_lockCurrent)
				{
					return _currentRoundRobinAmount;
				}
			}
		}
		/// <summary>
		/// Converts the effective interval, not the original one, back to the RunMinutes
		/// enumeration.
		/// </summary>
		public RunMinutes CurrentRunMinutes
		{
			get
			{
				lock (_lockCurrent)
				{
					return FeederTestFlyweightJob.ConvertToRunMinutes(_currentRunMSecs);
				}
			}
		}
		public Int64 CurrentRunMSecs
		{
			get
			{
				lock (_lockCurrent)
				{
					return _currentRunMSecs;
				}
			}
		}
		public bool HasMiniHarLogObject
		{
			get
			{
				lock (_lockCurrent)
				{
					return (_currentMiniHarLog != null);
				}
			}
		}
		public bool IsTargetingSyntheticPopulation
		{
			get
			{
				lock (_lockCurrent)
				{
					return _isTargetingSyntheticPopulation;
				}
			}
		}
		/// <summary>
		/// True only for runs of one, two or three minutes on a network type other than Enterprise,
		/// Cluster or EnterpriseCloud; any longer interval, or no run settings (flags 0), yields
		/// false.
		/// </summary>
		public bool IsResponseRetryRestricted
		{
			get
			{
				// Uses the configured run minutes, not the possibly raised _currentRunMSecs, and
				// reads the settings without taking the lock.
				var runMinutes = FeederTestFlyweight.GetRunMinutes((_currentTestRunSettings != null) ? _currentTestRunSettings.RunMinuteBitFlags : 0);
				
				switch (runMinutes)
				{
					case RunMinutes.OneMinute:
					case RunMinutes.TwoMinutes:
					case RunMinutes.ThreeMinutes:
						{
							// With no run settings the id 0 is cast to the enumeration, which is
							// not one of the three exempt types, so the result would be true if
							// this branch were reached.
							var syntheticNetworkType = (AvailableSyntheticNetworkType)((_currentTestRunSettings != null) ? _currentTestRunSettings.SyntheticNetworkTypeId : 0);
							
							if (syntheticNetworkType == AvailableSyntheticNetworkType.Enterprise
								|| syntheticNetworkType == AvailableSyntheticNetworkType.Cluster
								|| syntheticNetworkType == AvailableSyntheticNetworkType.EnterpriseCloud
								)
								return false;

							return true;
						}
				}

				return false;
			}
		}
		/// <summary>
		/// Computed from MonitorTypeBitFlags on first read and cached; later reads return the
		/// cached value even if the flags change, and the cache is filled without the lock.
		/// </summary>
		public AvailableMonitorType MonitorTypePrimary
		{
			get
			{
				if (_monitorTypePrimary == null) _monitorTypePrimary = SyntheticUtility.GetMonitorTypeFromMonitorTypeBitFlags(MonitorTypeBitFlags, false);
				return _monitorTypePrimary.Value;
			}
		}
		/// <summary>
		/// Exposes the proxy list reference directly, without the lock.
		/// </summary>
		public SystemCollectionsGeneric.List<FeederProxyConfig> CurrentListProxyConfigForUnitTest
		{
			get => _currentListProxyConfig;
		}
		public ScheduleServerFeederTest()
		{
		}
		/// <summary>
		/// Picks which bulk URL is active by counting whole run intervals since the start of the
		/// UTC week (Sunday 00:00) and cycling through the list. Returns -1 for a null or empty
		/// list or a non-positive interval. Example: 3 URLs, 300000 ms interval, Monday 00:10 UTC
		/// gives 87,000,000 ms since Sunday, 87,000,000 / 300000 = 290 intervals, 290 % 3 = index
		/// 2.
		/// </summary>
		public static int GetCurrentBulkUrl(SystemCollectionsGeneric.List<string> listBulkUrls, Int64 runMSecs, DateTime utcTimestamp)
		{
			var countBulkUrls = listBulkUrls?.Count ?? 0;

			if (countBulkUrls == 0 || 0 >= runMSecs)
				return -1;

			var utcDate = utcTimestamp.Date;
			// DayOfWeek counts Sunday as 0, so stepping back that many days lands on Sunday
			// midnight of the same week.
			var utcWeek = utcDate.AddDays(-(int)utcDate.DayOfWeek);
			// Holds milliseconds despite the name; a full week is 604,800,000 ms, which still fits
			// in Int32.
			var currentSecs = (Int32)((utcTimestamp - utcWeek).TotalMilliseconds);
			var currentInterval = (Int64)(currentSecs/runMSecs);
			// The modulo keeps the index within the list, so every URL gets a turn in order and
			// the cycle restarts each Sunday.
			var index = (int)(currentInterval % countBulkUrls);
			return index;
		}
		/// <summary>
		/// Treats null as empty and compares the two dictionaries by count and then by key
		/// membership only; the position values are not compared, so the same locations in a
		/// different order count as the same.
		/// </summary>
		private static bool AreNodeDictionariesTheSame
		(
			SystemCollectionsGeneric.IDictionary<Int16, Int32> dictionary1
			, SystemCollectionsGeneric.IDictionary<Int16, Int32> dictionary2
		)
		{
			var count1 = dictionary1?.Count ?? 0;
			var count2 = dictionary2?.Count ?? 0;
			var isTheSame = (count1 == count2);
			// Both empty (or null) is a match; keys are only checked when there is something to
			// check.
			if (isTheSame && 0 < count2)
			{
				foreach (var kvp in dictionary1)
				{
					// Stops at the first key of dictionary1 absent from dictionary2; equal counts
					// plus all keys present means both hold the same key set.
					isTheSame = dictionary2.TryGetValue(kvp.Key, out var value2);

					if (isTheSame == false)
					{
						break;
					}
				}
			}
			return isTheSame;
		}
		/// <summary>
		/// Links the test ID on the monitor page to whichever synthetic node job holds data for
		/// this test: the EmulatedPlus job first, then the FEO job under the scheduled test key,
		/// otherwise the base record.
		/// </summary>
		protected override string GetMonitorContentTestIdRecord(MonitorFormat format)
		{
			// Instance may be null, in which case the lookup yields null and the FEO job is tried
			// next.
			SyntheticNodeEmulatedPlusJobData dataObject = SyntheticNodeEmulatedPlusJob.Instance?[SyntheticUtility.GetTestKey(Id, false)];
			string result;

			if (dataObject == null)
			{
				SyntheticNodeFeoJobData dataObjectFeo = SyntheticNodeFeoJob.Instance?[SyntheticUtility.GetTestKeyScheduled(Id)];

				if (dataObjectFeo != null)
				{
					result = HtmlUtility.TableKeyValueRecord("ID", MonitorQuerySingleton.GetMonitorAnchor(SyntheticNodeFeoJob.Instance, Id, null));
				}
				else
				{
					result = base.GetMonitorContentTestIdRecord(format);
				}
			}
			else
			{
				result = HtmlUtility.TableKeyValueRecord("ID", MonitorQuerySingleton.GetMonitorAnchor(SyntheticNodeEmulatedPlusJob.Instance, Id, null));
			}

			return result;
		}
		/// <summary>
		/// Appends a "Current-Members" block to the base monitor content, showing the derived
		/// scheduling state as key/value rows.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter htmlBuilder = new HtmlWriter();

			htmlBuilder.Append(base.GetMonitorContent(format));
			htmlBuilder.Tr().Td("Current-Members").Td().Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
			// All current fields are read under one lock so the rows describe one consistent
			// update.
			lock (_lockCurrent)
			{
				htmlBuilder.TableKeyValueRecord("Run-Minutes", FeederTestFlyweightJob.ConvertToRunMinutes(_currentRunMSecs));
				if (_currentRunMSecs != _currentRunMSecsOriginal) htmlBuilder.TableKeyValueRecord("Run-Minutes (Original)", FeederTestFlyweightJob.ConvertToRunMinutes(_currentRunMSecsOriginal));
				// The settings object can come from a product, a folder or the test itself; any
				// other type is reported as "Test".
				if (_currentTestRunSettings != null) htmlBuilder.TableKeyValueRecord("Test-Run-Settings-Level", (_currentTestRunSettings is FeederProduct) ? "Product" : (_currentTestRunSettings is FeederTestFolder) ? "Folder" : "Test");
				if (_currentAssociatedAdvancedSettings != null) htmlBuilder.TableKeyValueRecord("Associated-Advanced-Settings-Level", (_currentAssociatedAdvancedSettings is FeederProduct) ? "Product" : (_currentAssociatedAdvancedSettings is FeederTestFolder) ? "Folder" : "Test");
				if (_currentAlertGroup != null) htmlBuilder.TableKeyValueRecord("Alert-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _currentAlertGroup.Id, null));
				if (_currentApiRealTimeSummaryAlertGroup != null) htmlBuilder.TableKeyValueRecord("API-Real-Time-Summary-Alert-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, _currentApiRealTimeSummaryAlertGroup.Id, null));
				if (_currentBandwidthThrottleSettings != null) htmlBuilder.TableKeyValueRecord("Bandwidth-Throttle-Settings-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederBandwidthThrottleSettingsJob.Instance, _currentBandwidthThrottleSettings.Id, null));
				if (_currentClient != null) htmlBuilder.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _currentClient.Id, null));
				if (_currentDivision != null) htmlBuilder.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, _currentDivision.Id, null));
				if (_currentMaintenanceSchedule != null) htmlBuilder.TableKeyValueRecord("Maintenance-Schedule-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederScheduleJob.Instance, _currentMaintenanceSchedule.Id, null));
				if (_currentTestSchedule != null) htmlBuilder.TableKeyValueRecord("Test-Schedule-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederScheduleJob.Instance, _currentTestSchedule.Id, null));
				if (_currentTimeZone != null) htmlBuilder.TableKeyValueRecord("Time-Zone-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTimeZoneJob.Instance, _currentTimeZone.Id, null));
				htmlBuilder.TableKeyValueRecord("Additional-Seconds-Spread-Factor", _currentAdditionalSecondsFactor);
				// Round-robin rows appear only when an amount is set; a zero amount means every
				// targeted node runs each interval.
				if (0 < _currentRoundRobinAmount)
				{
					htmlBuilder.TableKeyValueRecord("Round-Robin-Type", _currentRoundRobinType);
					htmlBuilder.TableKeyValueRecord("Round-Robin-Amount", _currentRoundRobinAmount);
				}
				// Joined dictionary entries are each shown on their own line.
				var delimiter = "," + HtmlUtility.Br();
				if (_dictionaryCurrentSyntheticLocationIds != null) htmlBuilder.TableKeyValueRecord($@"Dictionary-Synthetic-Location-IDs (for-Round-Robin) ({_dictionaryCurrentSyntheticLocationIds.Count})", string.Join(delimiter, _dictionaryCurrentSyntheticLocationIds));
				if (_dictionaryCurrentSyntheticLocationIdsForCityOrIsp != null) htmlBuilder.TableKeyValueRecord($@"Dictionary-Synthetic-Location-IDs-For-City-Or-ISP (for-Round-Robin) ({_dictionaryCurrentSyntheticLocationIdsForCityOrIsp.Count})", string.Join(delimiter, _dictionaryCurrentSyntheticLocationIdsForCityOrIsp));
				if (_currentListAuthenticationTokens != null) htmlBuilder.TableKeyValueRecord($@"List-Authentication-Tokens ({_currentListAuthenticationTokens.Count})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _currentListAuthenticationTokens));
				if (_currentListAuthenticationUsernamePasswords != null) htmlBuilder.TableKeyValueRecord($@"List-Authentication-Username-Passwords ({_currentListAuthenticationUsernamePasswords.Count})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _currentListAuthenticationUsernamePasswords));
				if (_currentListRequestHeaders != null) htmlBuilder.TableKeyValueRecord($@"List-Request-Headers ({_currentListRequestHeaders.Count})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _currentListRequestHeaders));
				if (_currentListCustomTestDataElements != null) htmlBuilder.TableKeyValueRecord($@"List-Custom-Test-Data-Elements ({_currentListCustomTestDataElements.Count})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _currentListCustomTestDataElements));
				if (_currentListNodeToNodeInfo != null) htmlBuilder.TableKeyValueRecord($@"List-Node-To-Node-Info ({_currentListNodeToNodeInfo.Count})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _currentListNodeToNodeInfo));
				if (_currentListProxyConfig != null) htmlBuilder.TableKeyValueRecord($@"List-Proxy-Config ({_currentListProxyConfig.Count})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _currentListProxyConfig));
				if (_currentMiniHarLog != null) htmlBuilder.TableKeyValueRecord("Mini-Har-Log", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _currentMiniHarLog));
			}
			htmlBuilder.TdEnd().TrEnd();

			return htmlBuilder.ToString();
		}
		/// <summary>
		/// Returns the delay in seconds for a location's start within the interval. Without a
		/// round-robin index it uses the location's position: the stored factor when the location
		/// map exists, otherwise a factor computed from dictionaryTmp's size. With an index above
		/// zero it multiplies that index instead; an index of zero, an unknown location or missing
		/// maps yield 0. Example: factor 12 and position 3 gives 36 seconds.
		/// </summary>
		public double GetSyntheticLocationAdditionalSeconds(short syntheticLocationId, SystemCollectionsGeneric.IDictionary<short, int> dictionaryTmp, int? roundRobinIntervalIndex)
		{
			var value = 0D;
			lock (_lockCurrent)
			{
				if (roundRobinIntervalIndex.HasValue == false)
				{
					if (_dictionaryCurrentSyntheticLocationIds != null)
					{
						if (_dictionaryCurrentSyntheticLocationIds.TryGetValue(syntheticLocationId, out var index))
							value = index * _currentAdditionalSecondsFactor;
					}
					else if (dictionaryTmp != null)
					{
						// Fallback when no current map exists: spreads across all entries of
						// dictionaryTmp using the current interval.
						if (dictionaryTmp.TryGetValue(syntheticLocationId, out var index))
							value = index * GetAdditionalSecondsSpreadFactor(_currentRunMSecs, dictionaryTmp.Count);
					}
				}
				else if (0 < roundRobinIntervalIndex.Value)
				{
					// The stored factor already reflects the round-robin amount chosen in
					// UpdateCurrentMembers.
					if (_dictionaryCurrentSyntheticLocationIds != null)
					{
						value = roundRobinIntervalIndex.Value * _currentAdditionalSecondsFactor;
					}
					else if ((dictionaryTmp != null) && (1 < dictionaryTmp.Count) && (1 < _currentRoundRobinAmount))
					{
						// Spreads only across as many slots as nodes that run per interval: the
						// smaller of the round-robin amount and the group size, so amount 3 with
						// 10 nodes spreads over 3 slots; an amount or group size of 1 leaves the
						// delay at 0.
						value = roundRobinIntervalIndex.Value * GetAdditionalSecondsSpreadFactor(_currentRunMSecs, Math.Min(_currentRoundRobinAmount, dictionaryTmp.Count));
					}
				}
			}
			return value;
		}
		/// <summary>
		/// A positive id asks whether that location is targeted; zero or a negative id asks whether
		/// any location is targeted at all. False whenever no location map exists.
		/// </summary>
		public bool IsTargetingSyntheticLocation(short syntheticLocationId)
		{
			//
			//Singular Or Plural
			//
			bool isTargeting = false;
			lock (_lockCurrent)
			{
				if (_dictionaryCurrentSyntheticLocationIds != null)
				{
					if (0 < syntheticLocationId)
					{
						isTargeting = _dictionaryCurrentSyntheticLocationIds.TryGetValue(syntheticLocationId, out var index);
					}
					else
					{
						isTargeting = 0 < _dictionaryCurrentSyntheticLocationIds.Count;
					}
				}
			}
			return isTargeting;
		}
		/// <summary>
		/// Convenience overload that discards the group dictionary and round-robin amount.
		/// </summary>
		public bool IsTargetingSyntheticLocationByRoundRobin(int intervals, short syntheticLocationId, int geographyCityId, int ispId, ref Int32? roundRobinIntervalIndex)
		{
			SystemCollectionsGeneric.IDictionary<Int16, int> item;
			Byte roundRobinAmount;
			return IsTargetingSyntheticLocationByRoundRobin(intervals, syntheticLocationId, geographyCityId, ispId, out item, out roundRobinAmount, ref roundRobinIntervalIndex);
		}
		/// <summary>
		/// Chooses the location map the round-robin decision works on and delegates to the overload
		/// that takes it. For city or ISP round robin it uses the group holding the given city or
		/// ISP id, and a missing group means false with dictionaryTmp null; every other type uses
		/// the full location map and leaves dictionaryTmp null.
		/// </summary>
		public bool IsTargetingSyntheticLocationByRoundRobin(int intervals, short syntheticLocationId, int geographyCityId, int ispId, out SystemCollectionsGeneric.IDictionary<Int16, int> dictionaryTmp, out Byte roundRobinAmount, ref Int32? roundRobinIntervalIndex)
		{
			bool isTargeting = false;
			dictionaryTmp = null;
			//
			//Singular Or Plural
			//
			lock (_lockCurrent)
			{
				AvailableRoundRobinType roundRobinType = AvailableRoundRobinType.None;
				// Type and amount come from the run settings themselves, not from the copies
				// cached by UpdateCurrentMembers; no settings means type None and amount 0.
				if (_currentTestRunSettings != null)
				{
					roundRobinType = _currentTestRunSettings.RoundRobinType;
					// unchecked keeps only the low 8 bits, so an amount above 255 wraps instead of
					// throwing.
					roundRobinAmount = unchecked((byte)_currentTestRunSettings.RoundRobinAmount);
				}
				else
				{
					roundRobinAmount = 0;
				}
				switch (roundRobinType)
				{
					case AvailableRoundRobinType.SyntheticCity:
						// The null-conditional yields null when the group map was never built,
						// which compares unequal to true, so the branch is skipped.
						if (_dictionaryCurrentSyntheticLocationIdsForCityOrIsp?.TryGetValue(geographyCityId, out dictionaryTmp) == true)
						{
							isTargeting = IsTargetingSyntheticLocationByRoundRobin(intervals, syntheticLocationId, Id, roundRobinAmount, dictionaryTmp, ref roundRobinIntervalIndex);
						}
						break;
					case AvailableRoundRobinType.SyntheticIsp:
						if (_dictionaryCurrentSyntheticLocationIdsForCityOrIsp?.TryGetValue(ispId, out dictionaryTmp) == true)
						{
							isTargeting = IsTargetingSyntheticLocationByRoundRobin(intervals, syntheticLocationId, Id, roundRobinAmount, dictionaryTmp, ref roundRobinIntervalIndex);
						}
						break;
					default:
						dictionaryTmp = null;
						// dictionaryTmp stays null here so callers can tell the full location map
						// was used.
						isTargeting = IsTargetingSyntheticLocationByRoundRobin(intervals, syntheticLocationId, Id, roundRobinAmount, _dictionaryCurrentSyntheticLocationIds, ref roundRobinIntervalIndex);
						break;
				}
			}
			return isTargeting;
		}
		/// <summary>
		/// Copies everything a node needs to run this test into out parameters under one lock, so
		/// all values come from the same update. It also works out the run interval of the week and
		/// where this node sits among the targeted nodes for round robin and start spreading.
		/// </summary>
		public void GetCurrentReadyMembers(
			DateTime reportWindowTime,
			short syntheticLocationId, int geographyCityId, int ispId,
			out FeederAlertGroup alertGroup, out FeederAlertGroup apiRealTimeSummaryAlertGroup, out FeederDivision division, out FeederClient client,
			out SystemCollectionsGeneric.IList<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders, out SystemCollectionsGeneric.IList<FeederCustomTestDataElementFlyweight> listCustomTestDataElements,
			out byte authenticationMethodTypeId, out string authenticationUserName, out bool hasEncryptedUserName, out byte[] authenticationPassword, out byte[] authenticationPasswordKey,
			out MiniHarLog miniHarLog, out long runMSecs, out int runIntervalOfWeek,
			out int countTargetedNodesPerScheduleWindow, out int sortedNodeIndex, out byte[] certificateData, out SystemCollectionsGeneric.IList<FeederAuthentication> listAuthenticationUsernamePasswords,
			out FeederBandwidthThrottleSettings bandwidthThrottleSettings, out IAssociatedAdvancedSettings associatedAdvancedSettings,
			out string emulatedPlusUserAgentString, out string monitorVersion, out FeederPushApiEndpoint feederPushApiEndpoint, out SystemCollectionsGeneric.IList<NodeToNodeInfo> listNodeToNodeInfo,
			out SystemCollectionsGeneric.IList<FeederAuthentication> listAuthenticationTokens, out SystemCollectionsGeneric.List<FeederProxyConfig> listProxyConfig
		)
		{
			lock (_lockCurrent)
			{
				alertGroup = _currentAlertGroup;
				apiRealTimeSummaryAlertGroup = _currentApiRealTimeSummaryAlertGroup;
				division = _currentDivision;
				client = _currentClient;
				listRequestHeaders = _currentListRequestHeaders;
				listCustomTestDataElements = _currentListCustomTestDataElements;
				miniHarLog = _currentMiniHarLog;
				runMSecs = _currentRunMSecs;
				var runMinuteBitFlags = (_currentTestRunSettings != null) ? _currentTestRunSettings.RunMinuteBitFlags : 0;
				// DateTime.MinValue means no report window was given, and the interval index is
				// then 0.
				runIntervalOfWeek = (!reportWindowTime.Equals(DateTime.MinValue))
					? GetRoundRobinIntervals(reportWindowTime, _currentRunMSecs, runMinuteBitFlags, TestType == AvailableTestType.Client)
					: 0;
				if (_dictionaryCurrentSyntheticLocationIds != null)
				{
					countTargetedNodesPerScheduleWindow = _dictionaryCurrentSyntheticLocationIds.Count;
					// TryGetValue sets sortedNodeIndex to 0 when the location is not targeted.
					_dictionaryCurrentSyntheticLocationIds.TryGetValue(syntheticLocationId, out sortedNodeIndex);
					// Round robin applies only when the amount is positive and smaller than the
					// number of targeted nodes; otherwise every node runs each interval and keeps
					// its plain position.
					if ((0 < _currentRoundRobinAmount) && (_currentRoundRobinAmount < countTargetedNodesPerScheduleWindow))
					{
						Int32? roundRobinIntervalIndex = 0;
						if (IsTargetingSyntheticLocationByRoundRobin(runIntervalOfWeek, syntheticLocationId, geographyCityId, ispId, out var dictionary, out var _, ref roundRobinIntervalIndex))
						{
							// When round robin picks this node, its slot within the interval
							// replaces its overall position, and for city or ISP round robin the
							// count shrinks to that group's size; if not picked, the plain
							// position and full count remain.
							sortedNodeIndex = roundRobinIntervalIndex.Value;
							if (dictionary != null)
								countTargetedNodesPerScheduleWindow = dictionary.Count;
						}
					}
				}
				else
				{
					countTargetedNodesPerScheduleWindow = 0;
					sortedNodeIndex = 0;
				}
				// With no authentication settings every credential output is cleared to null,
				// false or 0 so callers never see stale values.
				if (_currentTestAuthenticationSettings != null)
				{
					authenticationMethodTypeId = _currentTestAuthenticationSettings.AuthenticationMethodTypeId;
					authenticationPassword = _currentTestAuthenticationSettings.AuthenticationPassword;
					authenticationPasswordKey = _currentTestAuthenticationSettings.AuthenticationPasswordKey;
					authenticationUserName = _currentTestAuthenticationSettings.AuthenticationUserName;
					hasEncryptedUserName = _currentTestAuthenticationSettings.HasEncryptedUserName;
					certificateData = _currentTestAuthenticationSettings.CertificateData;
				}
				else
				{
					authenticationMethodTypeId = 0;
					authenticationPassword = null;
					authenticationPasswordKey = null;
					authenticationUserName = null;
					hasEncryptedUserName = false;
					certificateData = null;
				}
				listAuthenticationUsernamePasswords = _currentListAuthenticationUsernamePasswords;
				listAuthenticationTokens = _currentListAuthenticationTokens;
				bandwidthThrottleSettings = _currentBandwidthThrottleSettings;
				associatedAdvancedSettings = _currentAssociatedAdvancedSettings;
				emulatedPlusUserAgentString = SyntheticNodeTest.GetUserAgentString(EmulatedPlusUserAgentTypeId);
				// Both the job instance and the version lookup may be null, which leaves
				// monitorVersion null.
				if (ApplicationVersionId.HasValue) monitorVersion = FeederApplicationVersionJob.Instance?[ApplicationVersionId.Value]?.VersionName; else monitorVersion = null;
				feederPushApiEndpoint = _feederPushApiEndpoint;
				listNodeToNodeInfo = _currentListNodeToNodeInfo;
				listProxyConfig = _currentListProxyConfig;
			}
		}
		/// <summary>
		/// Copies the schedule-related state out under one lock for the schedule checks.
		/// </summary>
		public void GetCurrentScheduleMembers(out bool canDoRoundRobin, out FeederSchedule testSchedule, out FeederSchedule maintenanceSchedule, out FeederTimeZone timeZone,
			out long runMinuteBitFlags, out int crossLevelTestBitFlags, out Int64 runMSecs)
		{
			lock (_lockCurrent)
			{
				if (_currentTestRunSettings != null)
				{
					// Same round-robin condition as in GetCurrentReadyMembers: positive amount
					// below the targeted location count. The nested property takes the lock again,
					// which is allowed because C# locks are re-entrant.
					canDoRoundRobin = (0 < _currentRoundRobinAmount) && (_currentRoundRobinAmount < CountCurrentSyntheticLocations);
					runMinuteBitFlags = _currentTestRunSettings.RunMinuteBitFlags;
					crossLevelTestBitFlags = _currentTestRunSettings.CrossLevelTestBitFlags;
				}
				else
				{
					canDoRoundRobin = false;
					runMinuteBitFlags = 0;
					crossLevelTestBitFlags = 0;
				}
				testSchedule = _currentTestSchedule;
				maintenanceSchedule = _currentMaintenanceSchedule;
				// Falls back to the default time zone, so IsValidRuntimeAndSchedule always gets a
				// time zone for converting to local time.
				timeZone = _currentTimeZone ?? FeederTimeZone.DefaultTimeZone;
				runMSecs = _currentRunMSecs;
			}
		}
		/// <summary>
		/// Returns the bulk URL active at the given time, or null when there are no bulk URLs or no
		/// positive interval; reads the current interval without the lock.
		/// </summary>
		public string GetCurrentBulkUrl(DateTime utcTimestamp)
		{
			var listBulkUrls = ListBulkUrls;
			var index = GetCurrentBulkUrl(listBulkUrls, _currentRunMSecs, utcTimestamp);
			var currentBulkUrl = (0 <= index) ? listBulkUrls[index] : null;
			return currentBulkUrl;
		}
		/// <summary>
		/// Tests other than node-to-node can always be queued. A node-to-node test needs a
		/// non-empty target list with an allowed target for this location.
		/// </summary>
		public bool CanNodeToNodeListBeQueued(short syntheticLocationId)
		{
			lock (_lockCurrent)
			{
				if (TestType != AvailableTestType.NodeToNode)
				{
					return true;
				}
				if (CountCurrentNodeToNodeInfo > 0)
				{
					var canBeQueued = SyntheticNodeTest.HasAllowedNodeToNodeTargets(syntheticLocationId, _currentListNodeToNodeInfo);

					return canBeQueued;
				}

				// Node-to-node with no resolved targets is never queued.
				return false;
			}
		}
		public bool IsValidRuntimeAndSchedule(DateTime utcTimestamp)
		{
			// Only the schedules and time zone are needed; every other output is discarded.
			GetCurrentScheduleMembers(out _, out var testSchedule, out var maintenanceSchedule, out var timeZone, out var _, out _, out var _);
			return IsValidRuntimeAndSchedule(testSchedule, maintenanceSchedule, utcTimestamp, timeZone);
		}
		/// <summary>
		/// Requires the base runtime check to pass, then evaluates schedules in the time zone's
		/// local time: the test schedule, if any, must be ready to run, and a maintenance schedule,
		/// if any, must not be, so maintenance windows block runs.
		/// </summary>
		public bool IsValidRuntimeAndSchedule(FeederSchedule testSchedule, FeederSchedule maintenanceSchedule, DateTime utcTimestamp, FeederTimeZone timeZone)
		{
			var isValidRuntime = IsValidRuntime(utcTimestamp);
			// With neither schedule set, the runtime check alone decides.
			if (isValidRuntime && ((testSchedule != null) || (maintenanceSchedule != null)))
			{
				var local = timeZone.ToLocalTime(utcTimestamp);
				isValidRuntime = ((testSchedule == null) || (testSchedule.IsReadyForRunning(local) == true))
					&& ((maintenanceSchedule == null) || (maintenanceSchedule.IsReadyForRunning(local) == false));
			}
			return isValidRuntime;
		}
		/// <summary>
		/// Overload that filters and caps locations without building the NodeToNodeInfo list.
		/// </summary>
		public static SystemCollectionsGeneric.Dictionary<short, FeederSyntheticLocation> GetNodeToNodeLocations(SystemCollectionsGeneric.IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocations)
		{
			return GetNodeToNodeLocations(dictionarySyntheticLocations, false, out var list);
		}
		/// <summary>
		/// Picks at most MaxNodeToNodeLocations locations that have a node-to-node address,
		/// returned as a new id-keyed dictionary. Each location uses its own address, or else the
		/// agent machine's external IP; locations with neither are skipped. When
		/// createNodeToNodeInfo is set, it also returns a matching list of id/address pairs,
		/// otherwise null.
		/// </summary>
		public static SystemCollectionsGeneric.Dictionary<short, FeederSyntheticLocation> GetNodeToNodeLocations(SystemCollectionsGeneric.IDictionary<short, FeederSyntheticLocation> dictionarySyntheticLocations, bool createNodeToNodeInfo, out SystemCollectionsGeneric.IList<NodeToNodeInfo> list)
		{
			int maxNodeToNodeTargetLocations = ScheduleServerFeederTestJob.MaxNodeToNodeLocations;
			var capacity = Math.Min(maxNodeToNodeTargetLocations, dictionarySyntheticLocations.Count);
			SystemCollectionsGeneric.ICollection<FeederSyntheticLocation> collection;
			// Only when there are more candidates than the cap are values sorted by their own
			// ordering, so the capped subset comes out the same each time; otherwise dictionary
			// order is used.
			if (dictionarySyntheticLocations.Count > maxNodeToNodeTargetLocations)
			{
				var list2 = dictionarySyntheticLocations.Values.ToList();
				list2.Sort();
				collection = list2;
			}
			else
			{
				collection = dictionarySyntheticLocations.Values;
			}
			var nodeToNodeLocations = new SystemCollectionsGeneric.Dictionary<short, FeederSyntheticLocation>(capacity);
			list = createNodeToNodeInfo ? new SystemCollectionsGeneric.List<NodeToNodeInfo>(capacity) : null;
			foreach (var location in collection)
			{
				var syntheticLocationId = location.Id;
				var nodeToNodeAddress = location.NodeToNodeAddress;

				// A missing machine job instance yields null, which is not true, so the location
				// is skipped as having no address.
				if (string.IsNullOrEmpty(nodeToNodeAddress) && (FeederMachineJob.Instance?.TryGetAgentMachineIpAddressExternal(syntheticLocationId, out nodeToNodeAddress) != true))
				{
					continue;
				}
				nodeToNodeLocations[syntheticLocationId] = location;
				list?.Add(new NodeToNodeInfo(syntheticLocationId, nodeToNodeAddress));
				// Stops at the cap; skipped locations do not count, so later locations can still
				// fill the remaining slots.
				if (nodeToNodeLocations.Count >= maxNodeToNodeTargetLocations)
				{
					break;
				}
			}
			return nodeToNodeLocations;
		}
		/// <summary>
		/// Rebuilds all current state for this test from freshly resolved settings and targeted
		/// locations, replacing every field in one locked block. With a previous instance it sets
		/// didVitalSchedulingSettingsChange when the run interval, round-robin type or amount,
		/// either schedule or the targeted location set differs; without one the flag stays false.
		/// </summary>
		public void UpdateCurrentMembers(bool isTargetingSyntheticPopulation, SystemCollectionsGeneric.IDictionary<Int16, FeederSyntheticLocation> dictionaryCurrentSyntheticLocations, ITestRunSettings currentTestRunSettings, ITestAuthenticationSettings currentTestAuthenticationSettings, FeederSchedule currentTestSchedule, FeederSchedule currentMaintenanceSchedule, FeederTimeZone currentTimeZone, FeederAlertGroup currentAlertGroup, FeederAlertGroup currentApiRealTimeSummaryAlertGroup, FeederDivision currentDivision, FeederClient currentClient, SystemCollectionsGeneric.IList<FeederAssociatedRequestHeaderFlyweight> currentListRequestHeaders, SystemCollectionsGeneric.IList<FeederCustomTestDataElementFlyweight> currentListCustomTestDataElements, MiniHarLog currentMiniHarLog, ScheduleServerFeederTest testPrev, SystemCollectionsGeneric.IList<FeederAuthentication> currentListAuthenticationUsernamePasswords, out bool didVitalSchedulingSettingsChange, IAssociatedAdvancedSettings associatedAdvancedSettings = null, FeederBandwidthThrottleSettings currentBandwidthThrottleSettings = null, FeederPushApiEndpoint feederPushApiEndpoint = null, SystemCollectionsGeneric.IList<FeederAuthentication> currentListAuthenticationTokens = null, SystemCollectionsGeneric.List<FeederProxyConfig> listProxyConfigs = null
		)
		{
			didVitalSchedulingSettingsChange = false;
			var countCurrent = (dictionaryCurrentSyntheticLocations != null) ? dictionaryCurrentSyntheticLocations.Count : 0;
			SystemCollectionsGeneric.IDictionary<Int16, Int32> dictionaryCurrentSyntheticLocationIdsPrev = null;
			AvailableRoundRobinType currentRoundRobinTypePrev = AvailableRoundRobinType.None;
			Int32 currentRoundRobinAmountPrev = 0;
			Int64 currentRunMSecsPrev = 0;
			FeederSchedule currentTestSchedulePrev = null, currentMaintenanceSchedulePrev = null;
			lock (_lockCurrent)
			{
				// The previous values are captured before any field of this instance is
				// overwritten, since testPrev may be this same object.
				if (testPrev != null)
				{
					dictionaryCurrentSyntheticLocationIdsPrev = testPrev._dictionaryCurrentSyntheticLocationIds;
					currentRoundRobinAmountPrev = testPrev._currentRoundRobinAmount;
					currentRoundRobinTypePrev = testPrev._currentRoundRobinType;
					currentRunMSecsPrev = testPrev._currentRunMSecs;
					currentTestSchedulePrev = testPrev._currentTestSchedule;
					currentMaintenanceSchedulePrev = testPrev._currentMaintenanceSchedule;
				}
				this._isTargetingSyntheticPopulation = isTargetingSyntheticPopulation;
				this._currentTestRunSettings = currentTestRunSettings;
				this._currentTestAuthenticationSettings = currentTestAuthenticationSettings;
				this._currentTestSchedule = currentTestSchedule;
				this._currentMaintenanceSchedule = currentMaintenanceSchedule;
				this._currentTimeZone = currentTimeZone;
				// No run settings means run-minute flags 0; the interval is then adjusted for bulk
				// URLs before any frequency raise.
				var runMinutes = FeederTestFlyweight.GetRunMinutes((_currentTestRunSettings != null) ? _currentTestRunSettings.RunMinuteBitFlags : 0);
				this._currentRunMSecsOriginal = FeederTestFlyweightJob.ConvertToRunMSec(runMinutes);
				this._currentRunMSecsOriginal = GetRunFrequencyByBulkUrl(this._currentRunMSecsOriginal);
				this._currentRunMSecs = this._currentRunMSecsOriginal;

				// Runs of one to three minutes are raised to five unless allowed. Node-to-node at
				// one minute stays only for ping monitors whose targets are all enterprise-type or
				// private. Other tests, and node-to-node at two or three minutes, stay only when
				// the monitor type allows minute frequency, the test is a client test or the
				// network is enterprise-type or all-private.
				switch (runMinutes)
				{
					case RunMinutes.OneMinute:
					case RunMinutes.TwoMinutes:
					case RunMinutes.ThreeMinutes:
						{
							var syntheticNetworkType = (AvailableSyntheticNetworkType)((_currentTestRunSettings != null) ? _currentTestRunSettings.SyntheticNetworkTypeId : 0);
							if ((TestType == AvailableTestType.NodeToNode) && (runMinutes == RunMinutes.OneMinute))
							{
								// Passes Private explicitly so the check depends only on whether
								// every targeted location is enterprise-type or private, whatever
								// network type is configured.
								var isEnterpriseOrPrivate = IsEnterpriseOrPrivate(AvailableSyntheticNetworkType.Private, dictionaryCurrentSyntheticLocations);

								var isPing = (0 < (MonitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing));
								if ((isEnterpriseOrPrivate == false) || (isPing == false)) this._currentRunMSecs = FeederTestFlyweightJob.ConvertToRunMSec(RunMinutes.FiveMinutes);
							}
							else if (((MonitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsForMinuteFreq) <= 0)
								&& (TestType != AvailableTestType.Client)
								&& (IsEnterpriseOrPrivate(syntheticNetworkType, dictionaryCurrentSyntheticLocations) == false)
							)
							{
								this._currentRunMSecs = FeederTestFlyweightJob.ConvertToRunMSec(RunMinutes.FiveMinutes);
							}
							break;
						}
				}
				this._currentAlertGroup = currentAlertGroup;
				this._currentApiRealTimeSummaryAlertGroup = currentApiRealTimeSummaryAlertGroup;
				this._currentBandwidthThrottleSettings = currentBandwidthThrottleSettings;
				this._currentClient = currentClient;
				this._currentDivision = currentDivision;
				this._currentListCustomTestDataElements = currentListCustomTestDataElements;
				this._currentListRequestHeaders = currentListRequestHeaders;
				// Derived round-robin and spread state is reset first so that, when no locations
				// are targeted, none survives from an earlier update.
				this._dictionaryCurrentSyntheticLocationIdsForCityOrIsp = null;
				this._dictionaryCurrentSyntheticLocationIds = null;
				this._currentMiniHarLog = currentMiniHarLog;
				this._currentAdditionalSecondsFactor = 0;
				this._currentRoundRobinAmount = 0;
				this._currentRoundRobinType = AvailableRoundRobinType.None;
				this._currentAssociatedAdvancedSettings = associatedAdvancedSettings;
				this._currentListNodeToNodeInfo = null;
				if (0 < countCurrent)
				{
					if (this._currentTestRunSettings != null)
					{
						this._currentRoundRobinType = this._currentTestRunSettings.RoundRobinType;
						this._currentRoundRobinAmount = this._currentTestRunSettings.RoundRobinAmount;
					}

					// Ping or traceroute-only node-to-node tests narrow the targets to locations
					// that have an address, capped, and record the id/address pairs.
					if ((TestType == AvailableTestType.NodeToNode) && (IsEnabledForTraceRouteOrPingOnly))
					{
						//ping and traceroute only
						dictionaryCurrentSyntheticLocations = GetNodeToNodeLocations(dictionaryCurrentSyntheticLocations, true, out this._currentListNodeToNodeInfo);
						// An empty list is stored as null so CountCurrentNodeToNodeInfo reports 0
						// and CanNodeToNodeListBeQueued returns false.
						if (_currentListNodeToNodeInfo.Count == 0) _currentListNodeToNodeInfo = null;
					}

					// The position map is built from the possibly narrowed locations, while
					// countCurrent below still holds the count before narrowing.
					this._dictionaryCurrentSyntheticLocationIds = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobin(dictionaryCurrentSyntheticLocations);
					switch (this._currentRoundRobinType)
					{
						// City and ISP round robin get a map per group; the spread factor stays 0
						// for them and is computed per call in
						// GetSyntheticLocationAdditionalSeconds.
						case AvailableRoundRobinType.SyntheticCity:
						case AvailableRoundRobinType.SyntheticIsp:
							this._dictionaryCurrentSyntheticLocationIdsForCityOrIsp = FeederSyntheticLocationJob.CreateSyntheticLocationDictionaryForRoundRobinCityOrIsp(dictionaryCurrentSyntheticLocations, this._currentRoundRobinType);
							break;
						default:
							// A single location needs no spreading. With amount 0 all locations
							// run every interval and are spread across it; with an amount above 1
							// only that many share the interval; an amount of 1 leaves the factor
							// 0.
							if ((this._dictionaryCurrentSyntheticLocationIds != null) && (1 < countCurrent))
							{
								if (this._currentRoundRobinAmount == 0)
								{
									this._currentAdditionalSecondsFactor = GetAdditionalSecondsSpreadFactor(_currentRunMSecs, countCurrent);
								}
								else if (1 < this._currentRoundRobinAmount)
								{
									this._currentAdditionalSecondsFactor = GetAdditionalSecondsSpreadFactor(_currentRunMSecs, Math.Min(this._currentRoundRobinAmount, countCurrent));
								}
							}
							break;
					}
				}
				this._currentListAuthenticationUsernamePasswords = currentListAuthenticationUsernamePasswords;
				this._currentListAuthenticationTokens = currentListAuthenticationTokens;
				this._currentListProxyConfig = listProxyConfigs;
				this._feederPushApiEndpoint = feederPushApiEndpoint;
				if (testPrev != null)
				{
					// Only these values affect when and where the test runs; other changes leave
					// the flag false.
					var noChange = (this._currentRunMSecs == currentRunMSecsPrev)
						&& (this._currentRoundRobinAmount == currentRoundRobinAmountPrev)
						&& (this._currentRoundRobinType == currentRoundRobinTypePrev)
						&& ObjectUtility.Equals(currentTestSchedule, currentTestSchedulePrev)
						&& ObjectUtility.Equals(currentMaintenanceSchedule, currentMaintenanceSchedulePrev)
						&& AreNodeDictionariesTheSame(this._dictionaryCurrentSyntheticLocationIds, dictionaryCurrentSyntheticLocationIdsPrev);
					if (noChange == false)
					{
						didVitalSchedulingSettingsChange = true;
					}
				}
			}
		}
		/// <summary>
		/// Only bulk tests with an active URL overwrite the node test's URL; otherwise its existing
		/// URL is kept.
		/// </summary>
		internal void UpdateTestUrlFromBulkUrls(SyntheticNodeTest syntheticNodeTest, DateTime utcTimestamp)
		{
			var url = (this.IsBulkAny) ? this.GetCurrentBulkUrl(utcTimestamp) : null;
			if (url != null) syntheticNodeTest.Url = url;
		}
		/// <summary>
		/// Enterprise, Cluster and EnterpriseCloud always count. Private counts only if at least
		/// one location is given and every location is enterprise-type or private; any other type,
		/// or no locations, does not.
		/// </summary>
		private bool IsEnterpriseOrPrivate(AvailableSyntheticNetworkType networkType, SystemCollectionsGeneric.IDictionary<Int16, FeederSyntheticLocation> dictionaryCurrentSyntheticLocations)
		{
			switch (networkType)
			{
				case AvailableSyntheticNetworkType.Enterprise:
				case AvailableSyntheticNetworkType.Cluster:
				case AvailableSyntheticNetworkType.EnterpriseCloud:
					return true;
				case AvailableSyntheticNetworkType.Private:
					if ((dictionaryCurrentSyntheticLocations != null) && (dictionaryCurrentSyntheticLocations.Count > 0))
					{
						return dictionaryCurrentSyntheticLocations.Values.All(syntheticLocation => syntheticLocation.IsSyntheticNetworkTypeEnterpriseAny || syntheticLocation.IsSyntheticNetworkTypePrivate);
					}
					return false;
				default:
					return false;
			}
		}
	}
}
