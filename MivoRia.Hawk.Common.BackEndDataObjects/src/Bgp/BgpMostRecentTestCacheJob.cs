/*
 * Caches the most recent BGP state for each synthetic test, keyed by test ID, and handles BGP push
 * requests and RAI restarts against it. The class is a single instance: Init creates it and
 * registers it for monitor queries, Instance hands it out, and Term clears and drops it.
 * ProcessPushRequest checks the request and its peers, then updates or creates one cache entry per
 * pushed test, possibly in parallel. On a LogServer delta push it also writes "no change" results
 * for cached tests that were not pushed. DoWork periodically expires old entries and rebuilds the
 * set of active peer IDs. The entries are shared under _lockDictionary and the peer-ID set under
 * _lockSetActivePeerIds; static settings are written by the callbacks registered in AddParameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp {
	/// <summary>
	/// The key is the test ID and the value is that test's cached BGP state. The base DictionaryJob
	/// receives the gzip cache file name and the cache directory, and supplies _dictionaryData,
	/// _lockDictionary and the periodic DoWork cycle.
	/// </summary>
	public class BgpMostRecentTestCacheJob : DictionaryJob<Int64, BgpMostRecentTestData>, IMonitorQuery {
		#region Constants and Fields
		/// <summary>
		/// Outcome codes run from 0 to 3 (None, Success, NeedsFullState, Duplicate). Rejection
		/// reasons are numbered separately from 10 upward, so NoInitializedDictionaryCache is 10
		/// and InactiveDivisionId is 20.
		/// </summary>
		public enum UpdateStatus {
			None = 0,
			Success,
			NeedsFullState,
			Duplicate,
			NoInitializedDictionaryCache = 10,
			NoResults,
			NotBgpMonitor,
			NoTestId,
			NoBgpData,
			NoBgpItems,
			NoInitializedBgpPeerFeeder,
			NoValidBgpPeers,
			InactiveTestId,
			InactiveProductId,
			InactiveDivisionId,
		}

		public const string ClassName = "BgpMostRecentTestCacheJob";
		private const string CacheFileName = "bgp_most_recent_test_cache.dat.gz";
		private const string ParameterAllowRISLive = "BgpMostRecentTestCacheJobAllowRISLive";
		private const string ParameterAllowRISLiveDescription = @"If true, it'll permit 'RIS-Live' data to be processed by the Core system.";
		private const bool ParameterAllowRISLiveDefault = true;
		private const string ParameterDoNoChangesCheckDuringFullStatePush = "BgpMostRecentTestCacheJobDoNoChangesCheckDuringFullStatePush";
		private const string ParameterDoNoChangesCheckDuringFullStatePushDescription = "If true, it'll check for 'no-change' activity during a 'full-state' push.\n" +
			"This is here in case the RAI system inefficiently sends 'full-state' pushes more than it rightfully should.\n" +
			"Thus, this is a safety feature to prevent more data than necessary from winding up in Orchestra, which can cause a big increase in memory and disk-usage consumption.\n" +
			"Otherwise (if set to false), it'll cause'full-state' data to fully replace whatever is stored in the cache for the given BGP test data, as well as sending the 'full-state' onto Orchestra.";
		private const bool ParameterDoNoChangesCheckDuringFullStatePushDefault = true;
		private const string ParameterMaxBytesPushPayload = "BgpMostRecentTestCacheJobMaxBytesPushPayload";
		private const string ParameterMaxBytesPushPayloadDescription = @"Specifies the max bytes to send during a 'push' upload to the given LogServer or CaptureServer.";
		/// <summary>
		/// The limits hold 134217728 (128 MiB) as the default, with 1048576 (1 MiB) and 268435456
		/// (256 MiB) as the bounds that Validate applies in the MaxBytesPushPayload setter.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMaxBytesPushPayloadLimits = new ConfigParameterIntegerLimits(134217728, 1048576, 268435456);
		private static int _maxBytesPushPayload = ParameterMaxBytesPushPayloadLimits.DefaultInt;
		private const string ParameterMaxParallelization = "BgpMostRecentTestCacheJobMaxParallelization";
		private const string ParameterMaxParallelizationDescription = @"Specifies the max #-of-threads to process a single bulk BGP push request.";
		/// <summary>
		/// The default is 2 threads, limited to 1 through 8. The MaxParallelization setter also
		/// caps the value at the host's processor count.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelizationLimits = new ConfigParameterIntegerLimits(2, 1, 8);
		private static int _maxParallelization = ParameterMaxParallelizationLimits.DefaultInt;
		private const string ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidate = "BgpMostRecentTestCacheJobMaxAgeMinutesAheadOfCurrentTimeToInvalidate";
		private const string ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateDescription = @"Specifies the max-age (in seconds) ahead of the current timestamp on the LogServer to invalidate a BGP push request.";
		/// <summary>
		/// ProcessPushRequest applies this value with AddMinutes, so it counts minutes ahead of the
		/// request timestamp. The default is 15 and the range is 0 through 120.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateLimits = new ConfigParameterIntegerLimits(15, 0, 120);
		private const string ParameterMinAgeSecToExpire = "BgpMostRecentTestCacheJobMinAgeSecToExpire";
		private const string ParameterMinAgeSecToExpireDescription = "Specifies the min-age (in seconds) to expire old BGP test cache data records.\r\n" +
			"If exceeded, the item records in the cache can be expired and be replaced by new data encountered by the cache.";
		/// <summary>
		/// The default is one day (86400 s), limited to between one hour (3600 s) and seven days
		/// (604800 s).
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecToExpireLimits = new ConfigParameterIntegerLimits(60 * 60 * 24 * 1, 60 * 60 * 1, 60 * 60 * 24 * 7);
		private static int _minAgeSecToExpire = ParameterMinAgeSecToExpireLimits.DefaultInt;
		/// <summary>
		/// Holds the same age in whole minutes, so 86400 s becomes 1440 min. The MinAgeSecToExpire
		/// setter updates both fields together so they stay in step.
		/// </summary>
		private static int _minAgeMinuteToExpire = ParameterMinAgeSecToExpireLimits.DefaultInt / 60;
		private const string ParameterMinRaiVersion = "BgpMostRecentTestCacheJobMinRaiVersion";
		private const string ParameterMinRaiVersionDescription = "Specifies the minimum RAI version (in \"<major>\".\"<minor>\".\"<build>\".\"<revision>\" format) to restrict requests (pull or push) from RAI servers that are too old.\r\n" +
			"Thus, going from the left-most version part, if a requesting \"RAI Version\" is greater than the given version part, then it'll accept the given version.\r\n" +
			"Else if the version numbers match, then it'll move onto the next version part and repeat the validation check until all parts match or\r\n" +
			"the request version's part exceeds the min-RAI-Version part (OK) or below (Rejected).\r\n" +
			"Otherwise, if this value isn't, then any RAI version will be accepted.";
		public const string ParameterMinRaiVersionDefault = null;
		internal static readonly Regex RegexRaiVersion = new Regex(@"^(\d+)\.(\d+)\.(\d+)\.(\d+)", (RegexOptions.Compiled | RegexOptions.IgnoreCase));
		/// <summary>
		/// Because the default is null, ParseRaiVersionString returns null here, and
		/// IsRaiVersionTooOld then accepts every version until a minimum is configured.
		/// </summary>
		private static ushort[] _minRaiVersion = ParseRaiVersionString(ParameterMinRaiVersionDefault);
		private const string ParameterPublicPeerStatusDivisionId = "BgpMostRecentTestCacheJobPublicPeerStatusDivisionId";
		private const string ParameterPublicPeerStatusDivisionIdDescription = "Specifies the division-ID to where the BGP Peer Status data for public BGP Peers will get stored in Orc2 in the main Orchestra partitions.\r\n" +
			"If set to zero, then this will prevent the BGP Peer Status data won't get stored for public BGP Peers.";
		private static readonly ConfigParameterIntegerLimits ParameterPublicPeerStatusDivisionIdLimits = new ConfigParameterIntegerLimits(0, 0, int.MaxValue);
		private const string ParameterRunFreqSec = "BgpMostRecentTestCacheJobRunFreqSec";
		private const string ParameterRunFreqSecDescription = @"Specifies the frequency (in seconds) in which to remove expired BGP test cache data records.";
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(60 * 5, 60 * 1, 60 * 60 * 1);
		private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
		/// <summary>
		/// Holds the single instance. Init and Term create and clear it only while holding
		/// _lockObject.
		/// </summary>
		private static BgpMostRecentTestCacheJob _instance = null;
		private static object _lockObject = new object();
		private const string MonitorParameterCountToView = "count";
		private const string MonitorParameterId = "id";
		private const string MonitorParameterStartIndexToView = "index";
		private const int CountToViewDefault = 100;
		private const string TimeIntervalKeyExpiredCount = "BgpMostRecentTestCacheJob_expired_count";
		private const string TimeIntervalExpiredCountDescription = @"This measures the removals of expired data from the BGP most recent test cache.<br/>The success count represents the number of times that the job was run (failures aren't applicable).<br/>.The averaging counter represents the total number of items removed over the time period.";
		/// <summary>
		/// This lock is static, but it guards the per-instance SetActivePeerIds. ProcessPushRequest
		/// adds to the set, while Initialize and ExpireOldData replace it with a newly built set.
		/// </summary>
		private static object _lockSetActivePeerIds = new object();
		/// <summary>
		/// Holds the peer IDs referenced by the cached tests. ProcessPushRequest checks it to
		/// decide whether a peer gets AckResend or NeedsResend.
		/// </summary>
		private HashSet<int> SetActivePeerIds { get; set; } = new HashSet<int>();
		#endregion

		#region Properties
		public static bool AllowRISLive { get; set; } = ParameterAllowRISLiveDefault;
		public AvailableApplicationType AppType { get; private set; }
		/// <summary>
		/// Reads the count under the peer-set lock, because ExpireOldData may be swapping the set
		/// at the same moment.
		/// </summary>
		public int CountActivePeerIds {
			get {
				int count = 0;
				lock (_lockSetActivePeerIds) {
					count = SetActivePeerIds?.Count ?? 0;
				}

				return count;
			}
		}
		/// <summary>
		/// When set, ExpireOldData uses this value directly as the expiry cutoff, without
		/// subtracting the minimum age.
		/// </summary>
		public DateTime? CurrentTimestampOverride { get; set; }
		public static bool DoNoChangesCheckDuringFullStatePushDefault { get; set; } = ParameterDoNoChangesCheckDuringFullStatePushDefault;
		public static BgpMostRecentTestCacheJob Instance { get { return _instance; } }
		private bool IsAppTypeLogServer { get; set; }
		public string MonitorName { get { return "bgp-most-recent-test-cache"; } }
		public string MonitorDescription { get { return "Displays the current 'BgpMostRecentTestCacheJob' contents in memory.\r\n" + "" +
					"Use the parameter 'id' to view a specific test's cached BGP data.\r\n" +
					"Use the parameters 'count' and 'index to view a certain number of cached BGP records with a zero-based offset when not " +
					"requesting a specific test's cached BGP data."; } }
		public static int MaxBytesPushPayload {
			get { return _maxBytesPushPayload; }
			set { _maxBytesPushPayload = ParameterMaxBytesPushPayloadLimits.Validate(value); }
		}
		public static int MaxParallelization {
			get { return _maxParallelization; }
			// For example, a configured value of 8 on a 4-core host gives 4.
			set { _maxParallelization = Math.Min(Environment.ProcessorCount, ParameterMaxParallelizationLimits.Validate(value)); }
		}
		public static int MinAgeMinutesAheadOfCurrentTimeToInvalidate { get; private set; } = ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateLimits.DefaultInt;
		public static int MinAgeMinuteToExpire { get { return _minAgeMinuteToExpire; } }
		/// <summary>
		/// The private setter writes the seconds and the derived minutes together.
		/// ProcessPushRequest reads the minutes, and expiry and cache updates read the seconds.
		/// </summary>
		public static int MinAgeSecToExpire { get { return _minAgeSecToExpire; } private set { _minAgeSecToExpire = value; _minAgeMinuteToExpire = _minAgeSecToExpire / 60; } }
		public static ushort[] MinRaiVersion { get { return _minRaiVersion; } }
		/// <summary>
		/// The getter returns null when no minimum version is set. The setter parses the string, so
		/// an unparseable value clears the minimum.
		/// </summary>
		public static string MinRaiVersionString {
			get { return GetRaiVersionString(_minRaiVersion); }
			set { _minRaiVersion = ParseRaiVersionString(value); }
		}
		public static int PublicPeerStatusDivisionId { get; set; } = ParameterPublicPeerStatusDivisionIdLimits.DefaultInt;
		#endregion

		#region Constructor
		/// <summary>
		/// The constructor is private so that instances are created only through Init. The run
		/// frequency is copied from _runFreqSec here; the RunFreqSec callback in AddParameters only
		/// updates the static field.
		/// </summary>
		private BgpMostRecentTestCacheJob(AvailableApplicationType appType = AvailableApplicationType.LogServer)
			: base(CacheFileName, FileUtility.DirectoryCache) {
			AppType = appType;
			// This flag is cached once because it decides the LogServer-only branches of
			// ProcessPushRequest.
			IsAppTypeLogServer = (AppType == AvailableApplicationType.LogServer);
			RunFrequencySec = _runFreqSec;
		}
		#endregion

		#region Static methods
		/// <summary>
		/// Registers one parameter per setting. Each callback writes a static value, so a change
		/// applies to every later request, including requests already being handled on other
		/// threads that read the field afterwards.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters) {
			parameters.Add(new BoolConfigParameter(ParameterAllowRISLive, ParameterAllowRISLiveDescription, ParameterAllowRISLiveDefault, x => {
				AllowRISLive = x;
				return;
			}));
			parameters.Add(new BoolConfigParameter(ParameterDoNoChangesCheckDuringFullStatePush, ParameterDoNoChangesCheckDuringFullStatePushDescription, ParameterDoNoChangesCheckDuringFullStatePushDefault, x => {
				DoNoChangesCheckDuringFullStatePushDefault = x;
				return;
			}));
			parameters.Add(new IntConfigParameter(ParameterMaxBytesPushPayload, ParameterMaxBytesPushPayloadDescription, ParameterMaxBytesPushPayloadLimits, x => {
				MaxBytesPushPayload = x;
				return;
			}));
			parameters.Add(new IntConfigParameter(ParameterMaxParallelization, ParameterMaxParallelizationDescription, ParameterMaxParallelizationLimits, x => {
				MaxParallelization = x;
				return;
			}));
			parameters.Add(new IntConfigParameter(ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidate, ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateDescription, ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateLimits, x => {
				MinAgeMinutesAheadOfCurrentTimeToInvalidate = x;
				return;
			}));
			parameters.Add(new IntConfigParameter(ParameterMinAgeSecToExpire, ParameterMinAgeSecToExpireDescription, ParameterMinAgeSecToExpireLimits, x => {
				MinAgeSecToExpire = x;
				return;
			}));
			parameters.Add(new StringConfigParameter(ParameterMinRaiVersion, ParameterMinRaiVersionDescription, ParameterMinRaiVersionDefault, x => {
				MinRaiVersionString = x;
				return;
			}));
			parameters.Add(new IntConfigParameter(ParameterPublicPeerStatusDivisionId, ParameterPublicPeerStatusDivisionIdDescription, ParameterPublicPeerStatusDivisionIdLimits, x => {
				PublicPeerStatusDivisionId = x;
				return;
			}));
			parameters.Add(new IntConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits, x => {
				_runFreqSec = x;
				return;
			}));
			return;
		}

		/// <summary>
		/// Null or empty input returns null rather than an empty array. Otherwise the caller gets a
		/// new array and never the original.
		/// </summary>
		public static ushort[] CopyRaiVersion(ushort[] raiVersion) {
			ushort[] copy = null;

			int count = raiVersion?.Length ?? 0;

			if (0 < count) {
				copy = new ushort[count];
				Array.Copy(raiVersion, copy, count);
			}

			return copy;
		}

		/// <summary>
		/// Needs at least four parts, otherwise it returns null. Any parts after the fourth are not
		/// included in the string.
		/// </summary>
		public static string GetRaiVersionString(ushort[] raiVersion) {
			if ((raiVersion?.Length ?? 0) < 4) {
				return null;
			}

			return string.Format("{0}.{1}.{2}.{3}", raiVersion[0], raiVersion[1], raiVersion[2], raiVersion[3]);
		}

		/// <summary>
		/// Throws if an instance already exists, so Term must run before Init is called again.
		/// Registering with MonitorQuerySingleton is what makes GetMonitorResults reachable.
		/// </summary>
		public static BgpMostRecentTestCacheJob Init(AvailableApplicationType appType = AvailableApplicationType.LogServer) {
			lock (_lockObject) {
				if (_instance != null) {
					throw new SingletonAlreadyInitializedException();
				}

				_instance = new BgpMostRecentTestCacheJob(appType);
				MonitorQuerySingleton.Instance.Add(_instance);
			}

			return _instance;
		}

		public static bool IsRaiVersionTooOld(string raiVersionString) {
			var minVersion = _minRaiVersion;

			if (minVersion == null) {
				return false;
			}

			var version = ParseRaiVersionString(raiVersionString);
			
			if (version == null) {
				return true;
			}

			bool isTooOld = false;
			// Both arrays come from ParseRaiVersionString, which returns either null or exactly
			// four parts, so indexing minVersion with the request's length stays in range.
			var count = version.Length;

            for (int i = 0; i < count; i++) {
				var v = version[i];
				var m = minVersion[i];

				// Accept any RAI version that's greater than the min-RAI version
				if (v > m) {
					isTooOld = false;
					break;
				}

				// If RAI version part is now less than the minRAI Version, then the RAI version is considered too old
				if (v < m) {
					isTooOld = true;
					break;
				}

				// If equal, iterate to the next version part
			}

			return isTooOld;
		}

		/// <summary>
		/// Returns null unless all four parts fit a ushort. For example, "70000.1.2.3" fails
		/// ushort.TryParse on the first part and gives null.
		/// </summary>
		public static ushort[] ParseRaiVersionString(string version) {
			ushort[] minVersion = null;
			var match = RegexRaiVersion.Match(version ?? string.Empty);

			if (match.Success && match.Groups.Count > 4
				&& ushort.TryParse(match.Groups[1].ToString(), out var major)
				&& ushort.TryParse(match.Groups[2].ToString(), out var minor)
				&& ushort.TryParse(match.Groups[3].ToString(), out var build)
				&& ushort.TryParse(match.Groups[4].ToString(), out var revision)) {
				minVersion = new ushort[4] {major, minor, build, revision};
			}

			return minVersion;
		}

		/// <summary>
		/// Does nothing when no instance exists. The cache is cleared before Terminate, and the
		/// field is reset so that Init can succeed again.
		/// </summary>
		public static void Term() {
			lock (_lockObject) {
				if (_instance != null) {
					_instance.Clear();
					_instance.Terminate();
					_instance = null;
				}
			}
		}

		/// <summary>
		/// Resets the three totals and then lets each entry add its own counts through ref. A null
		/// list therefore gives zeros. The monitor calls this once with useLiveRecords false and
		/// once with it true, and labels the second result as RIS-Live.
		/// </summary>
		private static void GetTotalCounts(List<BgpMostRecentTestData> listData, out int countPeers, out int countBgpItems, out int countBgpItemsWithNoPath, bool useLiveRecords = false) {
			countPeers = 0;
			countBgpItems = 0;
			countBgpItemsWithNoPath = 0;

			if (listData != null) {
				foreach (var item in listData) {
					item.GetTotalCounts(ref countPeers, ref countBgpItems, ref countBgpItemsWithNoPath, useLiveRecords);
				}
			}

			return;
		}
		#endregion

		#region Methods
		/// <summary>
		/// The flag is read before base.DoWork because the base call may change it. On the first
		/// iteration the base work runs first, so expiry acts on the dictionary as that first pass
		/// leaves it. On later iterations expiry runs before the base work.
		/// </summary>
		public override bool DoWork() {
			var isFirstIteration = IsFirstIteration;

			if (!isFirstIteration) {
				ExpireOldData();
			}

			var result = base.DoWork();

			if (isFirstIteration) {
				ExpireOldData();
			}

			return result;
		}

		/// <summary>
		/// Builds an HTML page from a copy of the entries taken under the lock. An "id" parameter
		/// shows one test in detail; otherwise "count" and "index" select one page of tests.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext) {
			var html = new HtmlWriter();
			var format = MonitorFormat.HTML;
			int testId = 0;
			BgpMostRecentTestData dataById = null;
			string monitorAnchor = MonitorName;
			int countToView = CountToViewDefault;
			int startIndexToView = 0;
			List<BgpMostRecentTestData> listData = null;

			lock (_lockDictionary) {
				if (0 < _dictionaryData.Count) {
					// The snapshot lets paging and sorting run without holding the dictionary
					// lock. When the cache is empty, listData stays null.
					listData = _dictionaryData.Values.ToList();
				}
			}

			var countDictionary = listData?.Count ?? 0;
			if (0 < parameters?.Count) {
				if (parameters.TryGetValue(MonitorParameterId, out var parameter)
					&& int.TryParse(parameter, out testId) && 0 < testId) {
					dataById = this[testId];
					if (dataById != null) {
						monitorAnchor = MonitorQuerySingleton.GetMonitorAnchor(this) + $":{MonitorParameterId}={testId}";
					}
				}

				if (dataById == null) {
					if (parameters.TryGetValue(MonitorParameterCountToView, out parameter)
						&& int.TryParse(parameter, out var count) && 0 < count) {
						// The count is capped at the number of entries. A non-positive or
						// unparseable value keeps the default of 100.
						countToView = Math.Min(countDictionary, count);
					}

					if (parameters.TryGetValue(MonitorParameterStartIndexToView, out parameter)
						&& int.TryParse(parameter, out var index) && 0 < index) {
						// Only a positive index changes the start; it is capped at the last
						// entry's position, and otherwise the start stays 0.
						startIndexToView = Math.Min(countDictionary - 1, index);
					}

					monitorAnchor = MonitorQuerySingleton.GetMonitorAnchor(this) + $":{MonitorParameterCountToView}={countToView}:{MonitorParameterStartIndexToView}={startIndexToView}";
				}
			}

			html.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, monitorAnchor));

			var index1 = $"{startIndexToView}";
			// Example: with 250 entries, count 100 and index 100, a "prev" link to index 0 and a
			// "next" link to index 200 are shown. At index 200 there is a "prev" link to 100 but
			// no "next", because 300 is not below 250.
			if (startIndexToView - countToView >= 0) {
				index1 += " " + MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterCountToView}={countToView}|{MonitorParameterStartIndexToView}={startIndexToView - countToView}", "prev");
			}

			if (startIndexToView + countToView < countDictionary) {
				index1 += " " + MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterCountToView}={countToView}|{MonitorParameterStartIndexToView}={startIndexToView + countToView}", "next");
			}

			GetTotalCounts(listData, out var countTotalPeers, out var countTotalBgpItems, out var countTotalBgpItemsWithNoPath, false);
			GetTotalCounts(listData, out var countTotalPeers1, out var countTotalBgpItems1, out var countTotalBgpItemsWithNoPath1, true);
			html.Table().TableKeyValueHeader().TableKeyValueRecord("Count", countDictionary).TableKeyValueRecord("Index", index1)
				.TableKeyValueRecord("Count-Total-Peers", countTotalPeers).TableKeyValueRecord("Count-Total-BGP-Items", countTotalBgpItems)
				.TableKeyValueRecord("Count-Total-BGP-Items-w/No-Path", countTotalBgpItemsWithNoPath);

			// The RIS-Live rows are written only when at least one live total is nonzero.
			if (0 < countTotalPeers1 || 0 < countTotalBgpItems1 || 0 < countTotalBgpItemsWithNoPath1) {
				html.TableKeyValueRecord("Count-Total-Peers (RIS-Live)", countTotalPeers1).TableKeyValueRecord("Count-Total-BGP-Items (RIS-Live)", countTotalBgpItems1)
					.TableKeyValueRecord("Count-Total-BGP-Items-w/No-Path (RIS-Live)", countTotalBgpItemsWithNoPath1);
			}

			if (dataById != null) {
				html.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, (long)testId));
				html.TableKeyValueRecord("Query-Prefix", dataById.QueryPrefix);
				// Both the non-live and the live content of the selected test are written.
				dataById.GetMonitorContent(format, html, false);
				dataById.GetMonitorContent(format, html, true);
			} else if (listData != null) {
				// The snapshot list is sorted with the entries' own comparison on each call, and
				// paging indexes into that sorted order.
				listData.Sort();
				html.Tr().Td("Tests").Td().Table().Tr().Th("ID").Th("Count<br/>Peers").Th("Count<br/>Peers<br/>Live").TrEnd();
				for (int i = startIndexToView; i < startIndexToView + countToView && i < countDictionary; i++) {
					var data = listData[i];
					html.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(this, data.TestId), "right").Td(data.CountPeers, "right")
						.Td(data.CountPeersLive, "right").TrEnd();
				}
				html.TdEnd().TrEnd();
			}

			html.TableEnd().BodyEndHtmlEnd();
			return html.ToString();
		}

		/// <summary>
		/// The active peer set is emptied together with the entries, so no peer keeps AckResend
		/// status after a clear.
		/// </summary>
		public override void Clear() {
			base.Clear();
			lock (_lockSetActivePeerIds) {
				SetActivePeerIds.Clear();
			}

			return;
		}

		/// <summary>
		/// After the base initialization, rebuilds the active peer set from every loaded entry. The
		/// new set is filled outside the peer lock and swapped in under it, so readers never see a
		/// partly built set.
		/// </summary>
		protected override void Initialize() {
			base.Initialize();

			var setActivePeerIds = new HashSet<Int32>();

			lock (_lockDictionary) {
				if (_dictionaryData != null) {
					foreach (var item in _dictionaryData.Values) {
						item.AssignActivePeers(setActivePeerIds);
					}
				}
			}

			lock (_lockSetActivePeerIds) {
				SetActivePeerIds = setActivePeerIds;
			}

			return;
		}

		/// <summary>
		/// Returns whether the peer handling succeeded and sets response.StatusCode on every path.
		/// The checks run in order: configuration loaded, schedule window valid and in range,
		/// full-state allowed, RIS-Live allowed, peers valid, tests present. Only then are the
		/// tests applied.
		/// </summary>
		public bool ProcessPushRequest(DateTime timestampUtc, Int16 syntheticLocationId, BgpPushRequestData request, BgpPushResponseData response, Action<BgpData, FeederTest, FeederDivision> actionLogResults) {
			//Is RAI lacking base configuration data?
			var bgpPeerFeeder = FeederBgpPeerJob.Instance;
			var divisionFeeder = FeederDivisionJob.Instance;
			var testFeeder = FeederTestJob<FeederTest>.Instance;

			// All three feeders must exist and hold data. Otherwise the response gets a general
			// failure that allows a retry.
			if (divisionFeeder == null || divisionFeeder.CountDictionary == 0
				|| testFeeder == null || testFeeder.CountDictionary == 0
				|| bgpPeerFeeder == null || bgpPeerFeeder.CountDictionary == 0) {
				response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestGeneralFailureWithRetry;
				return false;
			}

			// Do no accept this request because the provided schedule-window-start-minute (when it's actually supposed to run) is more than the min-age to expire in the current timestamp, which
			//	does not allow it to stand in the cache, thus the data would be wholly thrown away.
			var scheduleWindowMinute = request.ScheduleWindowMinute;

			if (scheduleWindowMinute.Equals(DateTime.MinValue)) {
				response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestNoValidScheduleWindow;
				return false;
			}

			// Do not let RAI push data from more than the min-age-allowance because it'll be expired upon reaching the LogServer perspective, thus won't be usable.
			// 01/31/2023
			// Development discovered a stage-1 test set that had contained one test schedule to have BGP push-data at "2030-01-01 23:45:00" (whereas the synthetic clock was only at "2023-01-31 18:53:00".
			//	This was beyond the 23-hour allowance, which happened to be a constant in the legacy code (BgpAge24Hours), but the usage of this constant was removed because the min-age-to-expire was a new
			//	parameter for this class (which effectively did the same thing) and now an extra parameter was added that has limits based on hours (for when the system would be put into prod-mode, since 
			//	the scheduled-synthetic tests don't run in prod-mode) and so it was decided that the process could be improved by determining the min age (in minutes) that's allowed for both after and before
			//	the current LogServer time, thus any pushes that are too late (before) or too early (ahead) would be rejected.
			var currentTime = timestampUtc;
			// Example: with timestampUtc 12:00, a minimum age of 1440 minutes and an allowance of
			// 15 minutes ahead, windows from 12:00 the previous day through 12:15 are accepted. A
			// window of 12:16 is rejected.
			if (scheduleWindowMinute < currentTime.AddMinutes(-_minAgeMinuteToExpire) || scheduleWindowMinute > currentTime.AddMinutes(MinAgeMinutesAheadOfCurrentTimeToInvalidate)) {
				response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestNotWithinScheduleWindowAgeAllowance;
				return false;
			}

			var isFullStateOnly = (request.PushStatus == AvailableBgpPushStatus.ProvidingCompleteStateOnly);

			/// 12/23/19
			// Currently, Orc2 will only handle a 'full-state' push from the CaptureServer, regardless if the incoming 'full-state' push is from RIS-Live or from a scheduled probe.
			// Only RIS-Live 'full-state' pushes are currently sent to the CaptureServer; in that cases, Orc2 will store the data for display in its UI.
			// RIS-Live 'full-state' pushes can choose to only send the most recently detected route for a prefix, thus explaining why a 'full-state' push is being sent.
			// All other activity of RIS-Live will be sent to the CaptureServer through 'delta' pushes.
			if (isFullStateOnly && !IsAppTypeLogServer) {
				response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestFullStateOnlyRequestToNonLogServer;
				return false;
			}

			var isRequestRISLive = request.IsRISLive;

			if (isRequestRISLive && !AllowRISLive) {
				response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestRISLiveNotPermitted;
				return false;
			}

			var countOk = true;
			var isRequestIPv6 = request.IsIPv6;
			var countPeers = request.CountPeers;
			var countValidPeers = 0;
			var countTests = request.CountTests;
			// The resend map exists only for LogServer delta pushes with at least one peer, and
			// stays null otherwise. Any later use outside the null checks runs under those same
			// LogServer, delta and non-empty conditions.
			Dictionary<int, BgpPeerResendData> dictionaryPeerResends = ((IsAppTypeLogServer && !isFullStateOnly && 0 < countPeers) ?
				new Dictionary<int, BgpPeerResendData>(countPeers) : null);

			// Assign any received BGP peers to 're-send?' status if not found in the collection.
			var listPeers = request.ListPeers;
			for (int i = 0; i < countPeers; i++) {
				var peer = listPeers[i];

				// Peers that fail the feeder's check get a rejection entry and do not count as
				// valid.
				if (!bgpPeerFeeder.IsValidBgpPeer(syntheticLocationId, peer, timestampUtc, out var dataPeer)) {
					response.AddPeerRejection(peer);
					continue;
				}

				var peerId = dataPeer.Id;
				bool isPeerIdInUse;
				lock (_lockSetActivePeerIds) {
					isPeerIdInUse = SetActivePeerIds.Contains(peerId);
				}

				++countValidPeers;

				// When the map is null, "?? true" makes this condition false, so no resend data is
				// built at all. A peer in the active set is tracked in the map as AckResend, and a
				// repeated peer ID is then skipped. A peer not in the active set gets NeedsResend
				// and is added straight to the response, unless the push is RIS-Live.
				if (!(dictionaryPeerResends?.TryGetValue(peerId, out var resendData) ?? true)) {
					resendData = new BgpPeerResendData(peer, isPeerIdInUse ? AvailableBgpPeerResendStatus.AckResend : AvailableBgpPeerResendStatus.NeedsResend, dataPeer, isRequestIPv6);
					if (isPeerIdInUse) {
						dictionaryPeerResends.Add(peerId, resendData);
					} else if (!isRequestRISLive) {
						response.AddPeerResend(resendData);
					}
				}
			}

			// Stops early when no peer is valid, or when a LogServer delta push that is not
			// RIS-Live has no active peer. If the response holds peer resends, it returns true
			// with the NoValidTests status; otherwise it returns false with NoResultsToProcess.
			if (countValidPeers == 0 || (IsAppTypeLogServer && !isFullStateOnly && !isRequestRISLive && (dictionaryPeerResends?.Count ?? 0) == 0)) {
				countOk = 0 < response.CountPeerResends;
				response.StatusCode = (countOk ? AvailableSchedulerStatusCode.BgpMonitorRequestNoValidTests : AvailableSchedulerStatusCode.BgpMonitorRequestNoResultsToProcess);
				return countOk;  //An error regarding peers
			}

			// If no more, then the response status should indicate that all incoming peers were invalidated.
			if (!IsAppTypeLogServer && countTests == 0) {
				response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestNoValidTests;
				return false;
			}

			// For a full-state push that has tests, this succeeds but leaves the dictionary null.
			// That dictionary is read only in the delta-only block below.
			if (!GetMostRecentTests(request, response, isFullStateOnly, false, out var dictionaryMostRecentTests)) {
				return false;
			}

			// These are concurrent dictionaries because ProcessPushRequestTest may run on several
			// threads. A null dictionaryTestsPushed means the push is full-state, so no tests are
			// tracked.
			var dictionaryPeersInUseFromTests = new ConcurrentDictionary<int, bool>();
			var dictionaryTestsPushed = (!isFullStateOnly ? new ConcurrentDictionary<long, bool>() : null);
			var listTests = request.ListTests;
			var paraOpts = new ParallelOptions() { MaxDegreeOfParallelism = _maxParallelization };
			// Parallel work runs only when the thread limit is above 1 and there are at least that
			// many tests. For example, a limit of 2 with a single test runs sequentially. The
			// range partitioner splits the test indexes into chunks.
			if (1 < paraOpts.MaxDegreeOfParallelism && paraOpts.MaxDegreeOfParallelism <= countTests) {
				var rangePartitioner = Partitioner.Create(0, countTests);
				Parallel.ForEach(rangePartitioner, paraOpts, (range, loopState) => {
					for (int i = range.Item1; i < range.Item2; i++) {
						ProcessPushRequestTest(timestampUtc, syntheticLocationId, scheduleWindowMinute, actionLogResults, listTests[i], request, response, dictionaryPeersInUseFromTests, dictionaryTestsPushed, dictionaryPeerResends, isFullStateOnly, isRequestRISLive);
					}
					return;
				});
			} else {
				for (int i = 0; i < countTests; i++) {
					ProcessPushRequestTest(timestampUtc, syntheticLocationId, scheduleWindowMinute, actionLogResults, listTests[i], request, response, dictionaryPeersInUseFromTests, dictionaryTestsPushed, dictionaryPeerResends, isFullStateOnly, isRequestRISLive);
				}
			}

			// Peers used by the tests in this push join the active set only after every test is
			// done, all under one lock.
			if (0 < dictionaryPeersInUseFromTests.Count) {
				lock (_lockSetActivePeerIds) {
					foreach (var key in dictionaryPeersInUseFromTests.Keys) {
						SetActivePeerIds.Add(key);
					}
				}
			}

			// On a LogServer delta push that is not RIS-Live, the cached tests not pushed in this
			// request get a "no change" result. After that, only resend entries that gathered at
			// least one test ID go into the response.
			if (IsAppTypeLogServer && !isRequestRISLive && !isFullStateOnly) {
				if (1 < paraOpts.MaxDegreeOfParallelism && paraOpts.MaxDegreeOfParallelism <= dictionaryMostRecentTests.Count) {
					Parallel.ForEach(dictionaryMostRecentTests.Values, paraOpts, (item) => {
						ProcessPushRequestNoChanges(timestampUtc, syntheticLocationId, scheduleWindowMinute, actionLogResults, item, request, response, dictionaryTestsPushed, dictionaryPeerResends, isRequestIPv6);
						return;
					});
				} else {
					foreach (var item in dictionaryMostRecentTests.Values) {
						ProcessPushRequestNoChanges(timestampUtc, syntheticLocationId, scheduleWindowMinute, actionLogResults, item, request, response, dictionaryTestsPushed, dictionaryPeerResends, isRequestIPv6);
					}
				}

				foreach (var item in dictionaryPeerResends.Values) {
					if (0 < item.CountTestIds) {
						response.AddPeerResend(item);
					}
				}
			}

			// A LogServer push that is not RIS-Live succeeds only if some test succeeded. countOk
			// is still true here, because it is reassigned only in the early return above.
			response.StatusCode = (0 < response.CountTestSuccesses || !IsAppTypeLogServer || isRequestRISLive ? AvailableSchedulerStatusCode.Success : AvailableSchedulerStatusCode.BgpMonitorRequestNoValidTests);
			return countOk;  //The status of the valid BGP peers
		}

		/// <summary>
		/// Removes this synthetic location's peers from every cached test and records a metric for
		/// each outcome. Returns true only if at least one peer was removed. The optional callback
		/// receives the count of affected tests and the count of removed peers.
		/// </summary>
		public bool ProcessRaiRestart(Int16 syntheticLocationId, Action<Int64, Int64> actionCheckRemovals = null) {
			//Is RAI lacking base configuration data?
			var bgpPeerFeeder = FeederBgpPeerJob.Instance;
			var divisionFeeder = FeederDivisionJob.Instance;
			var testFeeder = FeederTestJob<FeederTest>.Instance;

			if (divisionFeeder == null || divisionFeeder.CountDictionary == 0
				|| testFeeder == null || testFeeder.CountDictionary == 0
				|| bgpPeerFeeder == null || bgpPeerFeeder.CountDictionary == 0) {
				AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
				return false;
			}

			// Are there any peers for this node?
			var listPeerIds = bgpPeerFeeder.GetPeersByNode(syntheticLocationId);
			var countPeerIds = listPeerIds?.Count ?? 0;
			if (0 == countPeerIds) {
				AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
				return false;
			}

			// With ignoreFullStateOnlyCheck set to true, this fails only when there is no
			// dictionary; otherwise it returns a copy of the cache.
			if (!GetMostRecentTests(null, null, false, true, out var dictionaryMostRecentTests)) {
				AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
				return false;
			}

			var countDictionary = (dictionaryMostRecentTests?.Count ?? 0);

			// Are there any prefix ranges to iterate for?
			if (0 == countDictionary) {
				AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
				return false;
			}

			var paraOpts = new ParallelOptions() { MaxDegreeOfParallelism = _maxParallelization };
			// These counters are passed by ref into FlushPeers, which updates them with
			// Interlocked because the loop may run in parallel.
			long countTestsWithPeerRemovals = 0, countPeerRemovals = 0;

			if (1 < paraOpts.MaxDegreeOfParallelism && paraOpts.MaxDegreeOfParallelism <= dictionaryMostRecentTests.Count) {
				Parallel.ForEach(dictionaryMostRecentTests.Values, paraOpts, (item) => {
					FlushPeers(item, listPeerIds, ref countTestsWithPeerRemovals, ref countPeerRemovals);
					return;
				});
			} else {
				foreach (var item in dictionaryMostRecentTests.Values) {
					FlushPeers(item, listPeerIds, ref countTestsWithPeerRemovals, ref countPeerRemovals);
				}
			}

			var result = (0L < countPeerRemovals);
			AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, result, countTestsWithPeerRemovals, countPeerRemovals);

			if (actionCheckRemovals != null) {
				actionCheckRemovals(countTestsWithPeerRemovals, countPeerRemovals);
			}

			return result;
		}

		/// <summary>
		/// Under the dictionary lock, copies the cache so callers can iterate it without holding
		/// the lock; the entries themselves are shared, not copied. It fails with a retryable
		/// status when there is no dictionary. Without the ignore flag, a full-state request with
		/// tests returns true but with no copy, and a null or test-less request fails. The response
		/// is written only when it is given.
		/// </summary>
		public bool GetMostRecentTests(BgpPushRequestData request, BgpPushResponseData response, bool isFullStateOnly, bool ignoreFullStateOnlyCheck, out Dictionary<long, BgpMostRecentTestData> dictionaryMostRecentTests) {
			dictionaryMostRecentTests = null;

			lock (_lockDictionary) {
				// Are there any bgp data in the cache?
				if (_dictionaryData == null) {
					if (response != null) {
						response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestGeneralFailureWithRetry;
					}
					return false;
				}

				// For full-state requests, do nothing and return empty-handed.
				if (!ignoreFullStateOnlyCheck && isFullStateOnly) {
					if (request == null || 0 == request.CountTests) {
						if (response != null) {
							response.StatusCode = AvailableSchedulerStatusCode.BgpMonitorRequestFullStateOnlyContainedNoItems;
						}
						return false;
					}
				} else {
					dictionaryMostRecentTests = new Dictionary<long, BgpMostRecentTestData>(_dictionaryData);
				}
			}

			return true;
		}

		/// <summary>
		/// Applies one pushed test to its cache entry. Tests that are unknown, not handled by this
		/// batch, not an active BGP pull test, or without a division are skipped silently, and
		/// nothing is recorded in the response.
		/// </summary>
		private void ProcessPushRequestTest(DateTime timestampUtc, Int16 syntheticLocationId, DateTime scheduleWindowMinute, Action<BgpData, FeederTest, FeederDivision> actionLogResults, BgpPushTestData testData,
				BgpPushRequestData request, BgpPushResponseData response, ConcurrentDictionary<int, bool> dictionaryPeersInUseFromTests,
				ConcurrentDictionary<long, bool> dictionaryTestsPushed, Dictionary<int, BgpPeerResendData> dictionaryPeerResends,
				bool isFullStateOnly, bool isRequestRISLive) {
			var testId = testData.TestId;
			var testFeeder = FeederTestJob<FeederTest>.Instance;
			var testOrc = testFeeder[testId];

			// This is here in case the incoming test ID is invalid, a BGP test to begin (?) or it has become dormant.
			// Do not sync-up Orchestra. Orchestra will sync-up with RAI.
			if (testOrc == null || !request.IsHandledByBatch(testId)
				|| !testFeeder.IsBgpPullTestActive(testId)) {
				return;
			}

			var divisionOrc = testOrc.DivisionObject ?? FeederDivisionJob.Instance[testOrc.DivisionId];

			// Can this test be handled?
			if (divisionOrc == null) {
				return;
			}

			BgpMostRecentTestData dataCache = null;
			// On first sight of a test, an empty entry is added under the lock. The entry stays
			// even if the Update below returns false.
			lock (_lockDictionary) {
				if (!_dictionaryData.TryGetValue(testId, out dataCache)) {
					dataCache = new BgpMostRecentTestData(testId);
					_dictionaryData.Add(testId, dataCache);
				}
			}

			var bgpData = testData.Bgp;

			// Update runs outside the dictionary lock, so parallel calls for different tests do
			// not wait on each other. It works on the entry's own data, the shared resend map, and
			// the concurrent set of peers in use.
			bool result = dataCache.Update(response, bgpData, scheduleWindowMinute, syntheticLocationId, _minAgeSecToExpire, timestampUtc, dictionaryPeerResends,
					dictionaryPeersInUseFromTests, testOrc, isFullStateOnly, (IsAppTypeLogServer), testData.IsForceFullState, isRequestRISLive);

			if (!result) {
				// Results ignored due to full-state push
				return;
			}

			// Marking the test as pushed keeps ProcessPushRequestNoChanges from writing a second
			// result for it. This map is null on full-state pushes.
			if (dictionaryTestsPushed != null) {
				dictionaryTestsPushed[testId] = true;
			}

			response.IncrementSuccesses(bgpData);

			if (actionLogResults != null) {
				// Store latest state in DB (Orchestra 2 does not permit BGP-test data to be backfilled).
				actionLogResults(bgpData, testOrc, divisionOrc);
			}
		}

		/// <summary>
		/// Runs only on LogServer delta pushes and only for cached tests not handled in this push.
		/// It also requires the test's IP family to match the request. UpdateNoChanges fills a new,
		/// empty BgpData, which is then counted and logged like a real pushed result.
		/// </summary>
		private static void ProcessPushRequestNoChanges(DateTime timestampUtc, Int16 syntheticLocationId, DateTime scheduleWindowMinute, Action<BgpData, FeederTest, FeederDivision> actionLogResults, BgpMostRecentTestData testData,
				BgpPushRequestData request, BgpPushResponseData response, ConcurrentDictionary<long, bool> dictionaryTestsPushed, Dictionary<int, BgpPeerResendData> dictionaryPeerResends,
				bool isRequestIPv6 = false) {
			var testId = testData.TestId;

			if (dictionaryTestsPushed.ContainsKey(testId)) {
				return;
			}

			var testFeeder = FeederTestJob<FeederTest>.Instance;
			var testOrc = testFeeder[testId];
			if (testOrc == null || !request.IsHandledByBatch(testId) || testOrc.IsBgpTestIPv6 != isRequestIPv6
				|| !testFeeder.IsBgpPullTestActive(testId)) {
				return;
			}

			var divisionOrc = testOrc.DivisionObject ?? FeederDivisionJob.Instance[testOrc.DivisionId];

			// Can this test be handled?
			if (divisionOrc == null) {
				return;
			}

			var fakeBgpData = new BgpData();

			if (!testData.UpdateNoChanges(response, fakeBgpData, scheduleWindowMinute, syntheticLocationId, (_minAgeSecToExpire), timestampUtc, dictionaryPeerResends, testOrc)) {
				return;
			}

			response.IncrementSuccesses(fakeBgpData);

			if (actionLogResults != null) {
				// Store latest state in DB (Orchestra 2 does not permit BGP-test data to be backfilled).
				actionLogResults(fakeBgpData, testOrc, divisionOrc);
			}
		}

		/// <summary>
		/// Uses Interlocked because ProcessRaiRestart may call this from several threads at once. A
		/// test counts only if at least one of its peers was removed.
		/// </summary>
		private static void FlushPeers(BgpMostRecentTestData data, List<int> listPeerIds, ref long countTestsWithPeerRemovals, ref long countPeerRemovals) {
			var count = data.FlushPeers(listPeerIds);

			if (0 < count) {
				Interlocked.Increment(ref countTestsWithPeerRemovals);
				Interlocked.Add(ref countPeerRemovals, count);
			}

			return;
		}

		/// <summary>
		/// Does nothing without a metric job. A success or failure count keyed by location is
		/// always recorded; the two removal counts are added only on success.
		/// </summary>
		private static void AssignTimeIntervalStatsForRaiRestart(Int16 syntheticLocationId, bool isSuccess, Int64 countTestsWithPeerRemovals = 0, Int64 countPeerRemovals = 0) {
			var metricJob = TimeIntervalMetricJob.Instance;
			if (metricJob == null) {
				return;
			}

			var utcNow = DateTime.UtcNow;
			metricJob.AddMetric("bgp-rai-restart", utcNow, syntheticLocationId, isSuccess, 0, false, null, "Synthetic-Location-ID", "Counts the number of successes and failures in regards to doing peer removals during a RAI restart.");
			if (isSuccess) {
				metricJob.AddMetric("bgp-rai-restart-flushed-tests", utcNow, syntheticLocationId, true, countTestsWithPeerRemovals, false, null, "Synthetic-Location-ID", "Counts the number of tests w/peer removals during a RAI restart.");
				metricJob.AddMetric("bgp-rai-restart-flushed-test-peers", utcNow, syntheticLocationId, true, countPeerRemovals, false, null, "Synthetic-Location-ID", "Counts the number of peers flushed from the cached BGP tests during a RAI restart.");
			}

			return;
		}

		/// <summary>
		/// Removes stale data from each entry and drops whole tests that are expired or no longer
		/// known. It also rebuilds the active peer set from the entries it keeps.
		/// </summary>
		private void ExpireOldData() {
			var logger = new LoggerTimer(Log);
			// Example: with the logger starting at 10:30:45 and a minimum age of 86400 s, the
			// cutoff before TruncateToMinute is 10:30:45 the previous day.
			var startUtc = CurrentTimestampOverride ?? logger.UtcStartTime.AddSeconds(-_minAgeSecToExpire);
			var expireTimestampUtc = startUtc.TruncateToMinute(1);
			var countExpired = 0;
			var listRemoveTestIds = new List<Int64>();
			var setActivePeerIds = new HashSet<Int32>();
			List<BgpMostRecentTestData> listData;

			// Get all test IDs that this job is monitoring to determine if any test IDs don't exist anymore.
			lock (_lockDictionary) {
				listData = _dictionaryData?.Values.ToList();
			}

			var countData = (listData?.Count ?? 0);
			var testFeeder = FeederTestJob<FeederTest>.Instance;
			// Tests missing from the feeder are removed only once the feeder reports loaded data,
			// so an empty feeder during startup does not wipe the cache.
			var hasDataLoaded = testFeeder?.HasDataLoaded ?? false;
			var countMissingTests = 0;
			var countExpiredTests = 0;

			if (0 < countData) {
				foreach (var item in listData) {
					var testId = item.TestId;

					// If the test ID is invalid, flag the monitor as inactive and continue.
					// If the RAI RT server is refreshing tests and this code gets way ahead,
					//	then this will cause the monitor to be removed, even if the RAI system
					//	did fail to have the test for a timestamp long after the synthetic
					//	timestamp is up-to-date with this monitor.
					if (hasDataLoaded) {
						var testOrc = testFeeder[testId];
						if (testOrc == null) {
							listRemoveTestIds.Add(testId);
							++countMissingTests;
							continue;
						}
					}
					// The entry expires its own old records, adds to countExpired, and puts its
					// remaining peers into the new set. A false result means the whole test is
					// removed. Tests removed as missing add no peers.
					if (!item.ExpireOldData(expireTimestampUtc, ref countExpired, setActivePeerIds)) {
						listRemoveTestIds.Add(testId);
						++countExpiredTests;
					}
				}

				// If none, don't take a hit with the lock for a longer ForEach() execution 
				logger.Counter = listRemoveTestIds.Count;
				// The dictionary lock, the metric and the timing log are used only when at least
				// one test is being removed.
				if (0 < logger.Counter) {
					lock (_lockDictionary) {
						listRemoveTestIds.ForEach(x => {
							_dictionaryData.Remove(x);
						});
					}

					TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyExpiredCount, logger.UtcStartTime, 0, true, logger.Counter, false, null, null, TimeIntervalExpiredCountDescription);
					logger.Suffix = $"inactive_tests={countMissingTests:n0}; expirations={countExpiredTests:n0}";
					logger.Stop();
				}
			}

			// The set is replaced even when the cache is empty, and in that case it becomes empty.
			lock (_lockSetActivePeerIds) {
				SetActivePeerIds = setActivePeerIds;
			}

			return;
		}
		#endregion
	}
}
