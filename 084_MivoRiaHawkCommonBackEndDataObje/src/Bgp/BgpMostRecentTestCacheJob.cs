using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

#nullable enable
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	public class BgpMostRecentTestCacheJob : DictionaryJob<long, BgpMostRecentTestData>, IMonitorQuery
	{
		public const string ClassName = "BgpMostRecentTestCacheJob";

		private const string CacheFileName = "bgp_most_recent_test_cache.dat.gz";

		private const int CountToViewDefault = 100;

		/// <summary>
		/// Default 128 MiB, minimum 1 MiB, maximum 256 MiB.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterMaxBytesPushPayloadLimits = new ConfigParameterIntegerLimits(128L << 20, 1L << 20, 256L << 20);

		private static readonly ConfigParameterIntegerLimits ParameterMaxParallelizationLimits = new ConfigParameterIntegerLimits(2L, 1L, 8L);	// Min: 1; Max 8; Def: 2

		private static readonly ConfigParameterIntegerLimits ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateLimits = new ConfigParameterIntegerLimits(15L, 0L, 120L);	// Min: 0 minute; Max: 120 minutes; Def: 15 minutes

		private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecToExpireLimits = new ConfigParameterIntegerLimits(86400L, 1 * 60 * 60, 7 * 86400L);	// Min: 1 hour; Max: 7 days; Def: 1 day

		private static readonly ConfigParameterIntegerLimits ParameterPublicPeerStatusDivisionIdLimits = new ConfigParameterIntegerLimits(0L, 0L, int.MaxValue);	// Min: 0; Max: int.MaxValue; Def: zero

		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(300L, 60L, 3600L);	// Min: 1 min; Max: 1 hr; Def: 5 mins

		internal static readonly Regex RegexRaiVersion = new Regex(@"^(\d+)\.(\d+)\.(\d+)\.(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static int _maxBytesPushPayload = ParameterMaxBytesPushPayloadLimits.DefaultInt;
		private static int _maxParallelization = ParameterMaxParallelizationLimits.DefaultInt;

		private static int _minAgeSecToExpire = ParameterMinAgeSecToExpireLimits.DefaultInt;
		/// <summary>
		/// Derived from the seconds value: 86400 / 60 = 1440 minutes. It must be kept in step
		/// through the MinAgeSecToExpire setter.
		/// </summary>
		private static int _minAgeMinuteToExpire = ParameterMinAgeSecToExpireLimits.DefaultInt / 60;

		/// <summary>
		/// With no configured string, there is no minimum and every RAI version is accepted.
		/// </summary>
		private static ushort[]? _minRaiVersion = ParseRaiVersionString(null);
		private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;

		public enum UpdateStatus
		{
			/// <summary>The test data wasn't updated.</summary>
			None = 0,

			/// <summary>The test data was updated.</summary>
			Success = 1,

			/// <summary>The test data wasn't updated because 'full-state' information is needed to perform the update.</summary>
			NeedsFullState = 2,

			/// <summary>The test data wasn't updated because it's a duplicate update.</summary>
			Duplicate = 3,

			/// <summary>Initialized cache dictionary is needed.</summary>
			NoInitializedDictionaryCache = 10,

			/// <summary>No parameter specified for 'results'.</summary>
			NoResults,

			/// <summary>Test isn't a BGP monitor test.</summary>
			NotBgpMonitor,

			/// <summary>No parameter specified for 'test-id'.</summary>
			NoTestId,

			/// <summary>No BGP data found.</summary>
			NoBgpData,

			/// <summary>No BGP items found.</summary>
			NoBgpItems,

			/// <summary>Initialized BGP peer feeder is needed.</summary>
			NoInitializedBgpPeerFeeder,

			/// <summary>No valid BGP peers found.</summary>
			NoValidBgpPeers,

			/// <summary>Test ID is inactive.</summary>
			InactiveTestId,

			/// <summary>Product ID is inactive.</summary>
			InactiveProductId,

			/// <summary>Division ID is inactive.</summary>
			InactiveDivisionId,
		}

		#region Public Static Properties

		/// <summary>
		/// Retrieves the initialized instance of this class.
		/// </summary>
		public static BgpMostRecentTestCacheJob? Instance => _instance;

		/// <summary>
		/// Permit the incorporation of RIS-Live traffic to be added to this cache.
		/// </summary>
		public static bool AllowRISLive { get; set; } = true;

		/// <summary>
		/// Unless overridden when updating the cache, this is the default value of whether or not to perform a no-change check during a full-state push.
		/// 
		/// This is here in case the RAI system inefficiently sends 'full-state' pushes more than it rightfully should.
		/// Thus, this is a safety feature to prevent more data than necessary from winding up in Orchestra, which can cause a big increase in memory and disk-usage consumption.
		/// 
		/// Otherwise (if set to false), it'll cause 'full-state' data to fully replace whatever is stored in the cache for the given BGP test data, as well as sending the 'full-state' onto Orchestra.
		/// </summary>
		public static bool DoNoChangesCheckDuringFullStatePushDefault { get; set; } = true;

		/// <summary>Set's the maximum allowed bytes to send during a 'push' upload to the given LogServer or CaptureServer.</summary>
		public static int MaxBytesPushPayload
		{
			get => _maxBytesPushPayload;

			set => _maxBytesPushPayload = ParameterMaxBytesPushPayloadLimits.Validate(value);
		}

		/// <summary>Assigns the limit for the number-of-threads that will be used to process a bulk BGP push request.</summary>
		/// <remarks>
		/// No more than one thread is affiliated with a single 'test-ID', thus this limit also represents the maximum number-of-tests to process at any one time.
		/// </remarks>
		public static int MaxParallelization
		{
			get => _maxParallelization;

			// The validated value is further capped at the processor count. For example, a setting
			// of 8 on a 4-core host gives 4.
			set => _maxParallelization = Math.Min(Environment.ProcessorCount, ParameterMaxParallelizationLimits.Validate(value));
		}

		/// <summary>Represents the inclusive max-age ahead (in minutes) of the current timestamp on the LogServer system to invalidate a BGP push request.</summary>
		public static int MinAgeMinutesAheadOfCurrentTimeToInvalidate
		{
			get;
			private set;
		} = ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateLimits.DefaultInt;

		/// <summary>Retrieves the expiration (in minutes) of old BGP test cache data</summary>
		public static int MinAgeMinuteToExpire => _minAgeMinuteToExpire;

		/// <summary>Represents the expiration (in seconds) of old BGP test cache data.</summary>
		public static int MinAgeSecToExpire
		{
			get => _minAgeSecToExpire;

			private set
			{
				_minAgeSecToExpire = value;
				// The minute value feeds the push window check, so both fields are updated
				// together.
				_minAgeMinuteToExpire = _minAgeSecToExpire / 60;
			}
		}

		public static ushort[]? MinRaiVersion => _minRaiVersion;

		public static string? MinRaiVersionString
		{
			get => GetRaiVersionString(_minRaiVersion);

			set => _minRaiVersion = ParseRaiVersionString(value);
		}

		/// <summary>Specifies the division-ID to assign peer-status data that'll get written to the main Orchestra partition for the given date from public BGP peers.</summary>
		/// <value>Zero to disable or a non-zero division id.</value>
		public static int PublicPeerStatusDivisionId
		{
			get;
			set;
		} = ParameterPublicPeerStatusDivisionIdLimits.DefaultInt;

		#endregion

		#region Public Properties

		/// <summary>
		/// Assign's the application's 'based' type.
		/// </summary>
		public AvailableApplicationType AppType
		{
			get;
			private set;
		}

		/// <summary>
		/// Retrieves the count of peer IDs being monitored by BGP tests.
		/// </summary>
		public int CountActivePeerIds
		{
			get
			{
				lock (_lockSetActivePeerIds)
				{
					// A null set counts as zero.
					return (SetActivePeerIds?.Count) ?? 0;
				}
			}
		}

		/// <summary>Used by the monitor call as the current timestamp to use.  Mostly used by testing code.</summary>
		public DateTime? CurrentTimestampOverride { get; set; } = null;

		/// <summary>Determines if this is a LogServer application instance.</summary>
		private bool IsAppTypeLogServer
		{
			get;
			set;
		}

		/// <summary>
		/// Provides details for the IMonitorQuery interface
		/// </summary>
		public string MonitorName => $"bgp-most-recent-test-cache";

		/// <summary>
		/// Provides details for the IMonitorQuery interface
		/// </summary>
		public string MonitorDescription => "Displays the current 'BgpMostRecentTestCacheJob' contents in memory.\r\nUse the parameter 'id' to view a specific test's cached BGP data.\r\nUse the parameters 'count' and 'index to view a certain number of cached BGP records with a zero-based offset when not requesting a specific test's cached BGP data.";
		#endregion

		#region Protected and Private Properties

		/// <summary>Assigned to the more recent collection of active BGP peers.</summary>
		private HashSet<int>? SetActivePeerIds
		{
			get;
			set;
		} = new HashSet<int>();

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Private, so the only instance comes from Init.
		/// </summary>
		private BgpMostRecentTestCacheJob(AvailableApplicationType appType = AvailableApplicationType.LogServer) : base(CacheFileName, FileUtility.DirectoryCache)
		{
			AppType = appType;
			IsAppTypeLogServer = AppType == AvailableApplicationType.LogServer;

			// Set the default run-frequency

			RunFrequencySec = _runFreqSec;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds the associatd parameters into the config system.
		/// </summary>
		/// <param name="parameters">The parameters to configure.</param>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			parameters.Add(new BoolConfigParameter(
				 ParameterAllowRISLive, ParameterAllowRISLiveDescription, ParameterAllowRISLiveDefault,
				 x => AllowRISLive = x
			));
			parameters.Add(new BoolConfigParameter(
				 ParameterDoNoChangesCheckDuringFullStatePush, ParameterDoNoChangesCheckDuringFullStatePushDescription, ParameterDoNoChangesCheckDuringFullStatePushDefault,
				 x => DoNoChangesCheckDuringFullStatePushDefault = x
			));
			parameters.Add(new IntConfigParameter(
				 ParameterMaxBytesPushPayload, ParameterMaxBytesPushPayloadDescription, ParameterMaxBytesPushPayloadLimits,
				 x => MaxBytesPushPayload = x
			));
			parameters.Add(new IntConfigParameter(
				 ParameterMaxParallelization, ParameterMaxParallelizationDescription, ParameterMaxParallelizationLimits,
				 x => MaxParallelization = x
			));
			parameters.Add(new IntConfigParameter(
				 ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidate, ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateDescription, ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateLimits,
				 x => MinAgeMinutesAheadOfCurrentTimeToInvalidate = x
			));
			parameters.Add(new IntConfigParameter(
				 ParameterMinAgeSecToExpire, ParameterMinAgeSecToExpireDescription, ParameterMinAgeSecToExpireLimits,
				 x => MinAgeSecToExpire = x
			));
			parameters.Add(new StringConfigParameter(
				 ParameterMinRaiVersion, ParameterMinRaiVersionDescription, ParameterMinRaiVersionDefault,
				 x => MinRaiVersionString = x
			));
			parameters.Add(new IntConfigParameter(
				 ParameterPublicPeerStatusDivisionId, ParameterPublicPeerStatusDivisionIdDescription, ParameterPublicPeerStatusDivisionIdLimits,
				 x => PublicPeerStatusDivisionId = x
			));
			parameters.Add(new IntConfigParameter(
				 ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits,
				 x => _runFreqSec = x
			));
		}

		/// <summary>Makes a copy of a 'RAI version'.</summary>
		/// <param name="raiVersion">RAI version to copy.</param>
		public static ushort[]? CopyRaiVersion(ushort[]? raiVersion)
		{
			ushort[]? copy = null;
			// A null or empty input gives null, not an empty array.
			int len = (raiVersion?.Length) ?? 0;

			if (0 < len)
			{
				copy = new ushort[len];
				Array.Copy(raiVersion!, copy, len);
			}

			return copy;
		}

		/// <summary>Returns a RAI version value as a "version" string "#.#.#.#".</summary>
		/// <param name="raiVersion">RAI version to convert to string.</param>
		public static string? GetRaiVersionString(ushort[]? raiVersion)
		{
			// At least four parts are needed. Any extra parts are not shown.
			return (4 <= ((raiVersion?.Length) ?? 0)) ?
				$"{raiVersion![0]}.{raiVersion[1]}.{raiVersion[2]}.{raiVersion[3]}" :
				null;
		}

		/// <summary>Performs initialization of the class.</summary>
		public static BgpMostRecentTestCacheJob Init(AvailableApplicationType appType = AvailableApplicationType.LogServer)
		{
			// Only one instance may exist. A second Init without Term throws.
			lock (_lockObject)
			{
				if (_instance == null)
				{
					_instance = new BgpMostRecentTestCacheJob(appType);
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else
				{
					throw new SingletonAlreadyInitializedException();
				}
			}

			return _instance;
		}

		/// <summary>Checks if a requesting RAI version is too old in relation to the minimum client RAI version assigned to this object.</summary>
		/// <param name="raiVersionString">RAI version to validate.</param>
		/// <returns>true if the "RAI version string" is less than then the RAI version assigned to this object, else false.</returns>
		public static bool IsRaiVersionTooOld(string? raiVersionString)
		{
			var min = _minRaiVersion;
			// With no minimum set, every version is accepted, including unparsable ones.
			if (min == null)
			{
				return false;
			}

			// When a minimum is set, a version that cannot be parsed is treated as too old.
			var raiVersion = ParseRaiVersionString(raiVersionString);
			if (raiVersion == null)
			{
				return true;
			}

			bool isTooOld = false;
			int len = raiVersion.Length;
			for (var i = 0; i < len; i++)
			{
				var rv = raiVersion[i];
				var mv = min[i];

				if (rv > mv)
				{
					isTooOld = false;
					break;
				}

				if (rv < mv)
				{
					isTooOld = true;
					break;
				}
			}

			return isTooOld;
		}

		/// <summary>Parses a version string ("#.#.#.#") into its four version parts (major, minor, build, revision).</summary>
		public static ushort[]? ParseRaiVersionString(string? version)
		{
			ushort[]? raiVersion = null;
			var match = RegexRaiVersion.Match(version ?? string.Empty);

			// Group 0 is the whole match, so four captures give a count of 5. A part above 65535
			// fails TryParse and the result is null.
			if (match.Success && 4 < match.Groups.Count &&
				ushort.TryParse(match.Groups[1] + "", out ushort major) &&
				ushort.TryParse(match.Groups[2] + "", out ushort minor) &&
				ushort.TryParse(match.Groups[3] + "", out ushort build) &&
				ushort.TryParse(match.Groups[4] + "", out ushort revision))
			{
				raiVersion = new ushort[4] { major, minor, build, revision };
			}

			return raiVersion;
		}

		/// <summary>Performs class termination.</summary>
		public static void Term()
		{
			// The cache is cleared before termination, and the instance is released so that Init
			// can be called again.
			lock (_lockObject)
			{
				if (_instance != null)
				{
					_instance.Clear();
					_instance.Terminate();
					_instance = null;
				}
			}
		}

		/// <summary>Retrieves total counts the give BGP test data.</summary>
		/// <param name="listData">BGP test data.</param>
		/// <param name="countPeers">Output to assign the count of peers contained therein.</param>
		/// <param name="countBgpItems">Output to assign the count of BGP items contained therein.</param>
		/// <param name="countBgpItemsWithNoPath">Output to assign the count of BGP items with no path contained therein.</param>
		/// <param name="useLiveRecords">If true, it'll count the live records instead of the non-live records.</param>
		private static void GetTotalCounts(List<BgpMostRecentTestData>? listData, out int countPeers, out int countBgpItems, out int countBgpItemsWithNoPath, bool useLiveRecords = false)
		{
			countPeers = 0;
			countBgpItems = 0;
			countBgpItemsWithNoPath = 0;

			if (listData != null)
			{
				foreach (var data in listData)
				{
					data.GetTotalCounts(ref countPeers, ref countBgpItems, ref countBgpItemsWithNoPath, useLiveRecords);
				}
			}
		}

		/// <summary>
		/// Performs interval work by this monitored thread.
		/// </summary>
		/// <returns>true: do nothing, false: if the enqueue returns false and this method is called again.</returns>
		public override bool DoWork()
		{
			// On the first pass, expiry runs after the base work so it acts on whatever that work
			// made available. On later passes it runs before.
			bool isFirstIteration = IsFirstIteration;
			if (!isFirstIteration)
			{
				ExpireOldData();
			}

			bool rc = base.DoWork();

			if (isFirstIteration)
			{
				ExpireOldData();
			}

			return rc;
		}

		public string GetMonitorResults(IDictionary<string, string>? parameters, IMonitorQueryResponseContext? responseContext)
		{
			var contentWriter = new HtmlWriter();
			var format = MonitorFormat.Html;

			int testId = 0;
			var testData = (BgpMostRecentTestData?)null;
			var monitorName = MonitorName;
			int countToView = CountToViewDefault;
			int startIndexToView = 0;
			var listData = (List<BgpMostRecentTestData>?)null;

			lock (_lockDictionary)
			{
				if (0 < (_dictionaryData?.Count ?? 0))
				{
					// The values are snapshotted under the lock, and the page is rendered from the
					// snapshot without holding it.
					listData = (_dictionaryData?.Values)?.ToList();
				}
			}

			int countData = (listData?.Count) ?? 0;

			if (0 < (parameters?.Count ?? 0))
			{
				if (parameters!.TryGetValue(MonitorParameterId, out var strValue) &&
						int.TryParse(strValue, out testId) &&
						0 < testId)
				{
					testData = this[(long)testId];

					if (testData != null)
					{
						monitorName = $"{MonitorQuerySingleton.GetMonitorAnchor(this)}:{MonitorParameterId}={testId}";
					}
				}

				if (testData == null)
				{
					if (parameters.TryGetValue(MonitorParameterCountToView, out strValue) &&
							int.TryParse(strValue, out int viewCount) &&
							0 < viewCount)
					{
						// The count shown is capped at the number of cached tests.
						countToView = Math.Min(countData, viewCount);
					}

					if (parameters.TryGetValue(MonitorParameterStartIndexToView, out strValue) &&
							int.TryParse(strValue, out int startIndex) &&
							0 < startIndex)
					{
						startIndexToView = Math.Min((countData - 1), startIndex);
					}

					monitorName = $"{MonitorQuerySingleton.GetMonitorAnchor(this)}:{MonitorParameterCountToView}={countToView}:{MonitorParameterStartIndexToView}={startIndexToView}";
				}
			}

			contentWriter.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, monitorName));

			string indexes = $"{startIndexToView}";

			// A prev link appears only when a full page fits before the index. For example, index
			// 150 with count 100 links to 50, while index 50 shows no prev link.
			if (!((startIndexToView - countToView) < 0))
			{
				indexes += " " + MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterCountToView}={countToView}|{MonitorParameterStartIndexToView}={startIndexToView - countToView}", "prev");
			}

			// A next link appears only while entries remain past the current page.
			if (!((startIndexToView + countToView) >= countData))
			{
				indexes += " " + MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterCountToView}={countToView}|{MonitorParameterStartIndexToView}={startIndexToView + countToView}", "next");
			}

			GetTotalCounts(listData, out var countPeersBgp, out var countBgpItems, out var countBgpItemsWithNoPath);
			GetTotalCounts(listData, out var countPeersBgpLive, out var countBgpItemsLive, out var countBgpItemsWithNoPathLive, true);

			contentWriter
				.Table()
					.TableKeyValueHeader()
						.TableKeyValueRecord("Count", countData)
						.TableKeyValueRecord("Index", indexes)
						.TableKeyValueRecord("Count-Total-Peers", countPeersBgp)
						.TableKeyValueRecord("Count-Total-BGP-Items", countBgpItems)
						.TableKeyValueRecord("Count-Total-BGP-Items-w/No-Path", countBgpItemsWithNoPath)
				;

			// RIS-Live rows are shown only when some RIS-Live data exists.
			if (0 < countPeersBgpLive || 0 < countBgpItemsLive || 0 < countBgpItemsWithNoPathLive)
			{
				contentWriter
						.TableKeyValueRecord("Count-Total-Peers (RIS-Live)", countPeersBgpLive)
						.TableKeyValueRecord("Count-Total-BGP-Items (RIS-Live)", countBgpItemsLive)
						.TableKeyValueRecord("Count-Total-BGP-Items-w/No-Path (RIS-Live)", countBgpItemsWithNoPathLive)
					;
			}

			if (testData != null)
			{
				contentWriter
						.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<FeederTest>.Instance, testId))
						.TableKeyValueRecord("Query-Prefix", testData.QueryPrefix)
						;

				// The non-live records are written first, then the RIS-Live records.
				testData.GetMonitorContent(format, contentWriter, false);
				testData.GetMonitorContent(format, contentWriter, true);
			}
			else if (listData != null)
			{
				// Sorting the snapshot uses the data's own ordering and leaves the cache
				// untouched.
				listData.Sort();
				contentWriter
						.Tr()
							.Td("Tests")
							.Td()
							.Table()
								.Tr()
									.Th("ID")
									.Th("Count<br/>Peers")
									.Th("Count<br/>Peers<br/>Live")
									.TrEnd();

				for (int i = startIndexToView; i < (startIndexToView + countToView) && i < countData; i++)
				{
					var test = listData[i];

					contentWriter
							.Tr()
							.Td(MonitorQuerySingleton.GetMonitorAnchor(this, test.TestId), "right")
							.Td(test.CountPeers, "right")
							.Td(test.CountPeersLive, "right")
							.TrEnd()
						;
				}

				contentWriter
						.TdEnd()
					.TrEnd()
					;
			}

			contentWriter
					.TableEnd()
				.BodyEndHtmlEnd()
				;

			return contentWriter.ToString();
		}

		/// <summary>
		/// Performs clearing of the process's queue.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			lock (_lockSetActivePeerIds)
			{
				// Clearing the data also clears the active peers derived from it.
				SetActivePeerIds.Clear();
			}
		}

		protected override void Initialize()
		{
			base.Initialize();

			// The set is built from all cached data before being swapped in under its own lock, so
			// readers never see a partly filled set.
			var setActivePeerIds = new HashSet<int>();
			lock (_lockDictionary)
			{
				if (_dictionaryData != null)
				{
					foreach (var data in _dictionaryData.Values)
					{
						data.AssignActivePeers(setActivePeerIds);
					}
				}
			}

			lock (_lockSetActivePeerIds)
			{
				SetActivePeerIds = setActivePeerIds;
			}
		}

		/// <summary>Attempts to process a push request.</summary>
		/// <param name="timestampUtc">Current timestamp to use in UTC.</param>
		/// <param name="syntheticLocationId">Synthetic location-ID that the request is originating from.</param>
		/// <param name="request">BGP push request.</param>
		/// <param name="response">Results container.</param>
		/// <param name="actionLogResults">Action to log the BGP item results into Orchestra 2.</param>
		/// <returns>true if successful, false if there was no response to process (i.e. this call didn't process anything).</returns>
		public bool ProcessPushRequest(DateTime timestampUtc, short syntheticLocationId, BgpPushRequestData request, BgpPushResponseData response, Action<BgpData, FeederTest, FeederDivision>? actionLogResults)
		{
			bool rc = true;
 
			var feederBgpPeers = FeederBgpPeerJob.Instance;
			var feederDivisions = FeederDivisionJob.Instance;
			var feederTests = FeederTestJob<FeederTest>.Instance;

			// All three feeder caches must be loaded, because peers, tests and divisions are
			// looked up for every item.
			if (feederDivisions == null ||
					feederDivisions.CountDictionary == 0 ||
					feederTests == null ||
					feederTests.CountDictionary == 0 ||
					(feederBgpPeers?.CountDictionary ?? 0) == 0)
			{
				response.StatusCode = AvailableSchedulerStatusCode.NoInitializedFeederCacheToProcessAGivenRequest;
				rc = false;
			}
			else
			{
				var timestampWindowUtc = request.ScheduleWindowMinute;

				// An unset window shows up as the minimum DateTime and is rejected before the
				// range check.
				if (timestampWindowUtc.Equals(DateTime.MinValue))
				{
					response.StatusCode = AvailableSchedulerStatusCode.InvalidScheduleWindowMinuteForGivenRequest;
					rc = false;
				}
				else if (timestampWindowUtc < timestampUtc.AddMinutes(-_minAgeMinuteToExpire) ||
					timestampWindowUtc > timestampUtc.AddMinutes(MinAgeMinutesAheadOfCurrentTimeToInvalidate))
				{
					response.StatusCode = AvailableSchedulerStatusCode.ScheduleWindowMinuteForGivenRequestIsNotWithinAllowedLimits;
					rc = false;
				}
				else
				{
					bool isFullStateOnly = request.PushStatus == AvailableBgpPushStatus.FullState;

					// Full-state pushes are accepted only on a LogServer.
					if (isFullStateOnly && !IsAppTypeLogServer)
					{
						response.StatusCode = AvailableSchedulerStatusCode.FullStatePushNotSupportedAtThisTime;
						rc = false;
					}
					else
					{
						bool isRequestRISLive = request.IsRISLive;

						if (isRequestRISLive && !AllowRISLive)
						{
							response.StatusCode = AvailableSchedulerStatusCode.RISLivePushNotSupportedAtThisTime;
							rc = false;
						}
						else
						{
							bool success = true;
							bool isRequestIPv6 = request.IsIPv6;

							int countRequestPeers = request.CountPeers;

							int countActivePeers = 0;
							int countRequestTests = request.CountTests;

							// Resend tracking exists only on a LogServer for incremental pushes
							// that list peers. It is pre-sized to the peer count.
							var dictionaryPeerResends = (IsAppTypeLogServer && (!isFullStateOnly) && 0 < countRequestPeers) ? new Dictionary<int, BgpPeerResendData>(countRequestPeers) : null;
							var listPeers = request.ListPeers;

							for (int i = 0; i < countRequestPeers; i++)
							{
								var ip = listPeers[i];

								if (!feederBgpPeers!.IsValidBgpPeer(syntheticLocationId, ip, timestampUtc, out FeederBgpPeer? feederBgpPeer))
								{
									response.AddPeerRejection(ip);
								}
								else
								{
									int peerId = feederBgpPeer!.Id;
									bool validPeer;

									lock (_lockSetActivePeerIds)
									{
										validPeer = SetActivePeerIds!.Contains(peerId);
									}

									// Every peer that passes the feeder check counts, whether or
									// not it is in the active set.
									countActivePeers++;

									// The comparison is true only when the resend dictionary
									// exists and has no entry for this peer yet. When the
									// dictionary is null (not a LogServer, a full-state push, or
									// no peers), nothing in this block runs. Several addresses
									// resolving to the same peer ID create only one entry.
									if (dictionaryPeerResends?.TryGetValue(peerId, out BgpPeerResendData? peerResendData) == false)
									{
										// A peer already in the active set is asked for full
										// state. An unknown peer is asked for its full config.
										peerResendData = new BgpPeerResendData(ip, validPeer ? AvailableBgpPeerResendStatus.WantFullState : AvailableBgpPeerResendStatus.WantFullConfig, feederBgpPeer, isRequestIPv6);

										// Full-state resends for known peers are held back and
										// sent only if a test later attaches test IDs to them (see
										// the loop over the resend values below).
										if (validPeer)
										{
											dictionaryPeerResends!.Add(peerId, peerResendData);
										}
										else if (!isRequestRISLive)
										{
											response.AddPeerResend(peerResendData);
										}
									}
								}
							}

							// Nothing usable arrived: either no peer was valid, or on a LogServer
							// an incremental non-RIS-Live push produced no known peers. The call
							// still returns true when full-config resends were queued, so the
							// sender learns what to resend.
							if (countActivePeers == 0 ||
								(IsAppTypeLogServer &&
									!isFullStateOnly &&
									!isRequestRISLive &&
									(dictionaryPeerResends?.Count ?? 0) == 0))
							{
								success = (0 < response.CountPeerResends);
								// If resends exist, the status reports no valid tests. Otherwise
								// it reports no valid peers.
								response.StatusCode = (success) ? AvailableSchedulerStatusCode.NoValidTestsForGivenPeers : AvailableSchedulerStatusCode.NoValidPeersForGivenRequest;
								rc = success;
							}
							else if (!IsAppTypeLogServer && countRequestTests == 0)
							{
								response.StatusCode = AvailableSchedulerStatusCode.NoValidTestsForGivenPeers;
								rc = false;
							}
							else if (GetMostRecentTests(request, response, isFullStateOnly, false, out var dictionaryMostRecentTests))
							{
								var dictionaryPeersInUseFromTests = new ConcurrentDictionary<int, bool>(); // Because we want to avoid duplicate insertions into the class-level set, which is slower than having a temporary collection to assign peer IDs
								// Tests updated by this push are recorded, so the no-changes pass
								// skips them. A full-state push has no such pass and so needs no
								// record.
								var dictionaryTestsPushed = (!isFullStateOnly) ? new ConcurrentDictionary<long, bool>() : null;
								var listTests = request.ListTests;

								var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = _maxParallelization };
								// Work runs in parallel only when more than one thread is allowed
								// and there are at least as many tests as threads. Otherwise a
								// plain loop avoids the partitioning overhead. For example, 2
								// threads and 1 test run sequentially.
								if (!(parallelOptions.MaxDegreeOfParallelism <= 1 || parallelOptions.MaxDegreeOfParallelism > countRequestTests))
								{
									// The partitioner hands out contiguous index ranges, so each
									// worker walks a block of tests instead of taking one index
									// per delegate call.
									Parallel.ForEach(Partitioner.Create(0, countRequestTests), parallelOptions, range =>
									{
										for (int i = range.Item1; i < range.Item2; i++)
										{
											ProcessPushRequestTest(timestampUtc, syntheticLocationId, timestampWindowUtc, actionLogResults, listTests[i], request, response, dictionaryPeersInUseFromTests, dictionaryTestsPushed, dictionaryPeerResends, isFullStateOnly, isRequestRISLive);
										}
									});
								}
								else
								{
									for (int i = 0; i < countRequestTests; i++)
									{
										ProcessPushRequestTest(timestampUtc, syntheticLocationId, timestampWindowUtc, actionLogResults, listTests[i], request, response, dictionaryPeersInUseFromTests, dictionaryTestsPushed, dictionaryPeerResends, isFullStateOnly, isRequestRISLive);
									}
								}

								// Peers found in the tests are merged into the shared set under
								// its lock, once per push rather than once per test.
								if (0 < dictionaryPeersInUseFromTests.Count)
								{
									lock (_lockSetActivePeerIds)
									{
										foreach (int peerId in dictionaryPeersInUseFromTests.Keys)
										{
											SetActivePeerIds!.Add(peerId);
										}
									}
								}

								// Cached tests not carried in this incremental push are given a
								// no-changes update, so they still produce results for this
								// window.
								if (IsAppTypeLogServer &&
									!isRequestRISLive &&
									!isFullStateOnly)
								{
									// The cache copy cannot be null here because this branch runs
									// only for non-full-state pushes, where the copy is always
									// made.
									if (!(parallelOptions.MaxDegreeOfParallelism <= 1 || parallelOptions.MaxDegreeOfParallelism > dictionaryMostRecentTests!.Count))
									{
										Parallel.ForEach(dictionaryMostRecentTests.Values, parallelOptions, item =>
										{
											ProcessPushRequestNoChanges(timestampUtc, syntheticLocationId, timestampWindowUtc, actionLogResults, item, request, response, dictionaryTestsPushed!, dictionaryPeerResends, isRequestIPv6);
										});
									}
									else
									{
										foreach (var dictionaryMostRecentTest in dictionaryMostRecentTests.Values)
										{
											ProcessPushRequestNoChanges(timestampUtc, syntheticLocationId, timestampWindowUtc, actionLogResults, dictionaryMostRecentTest, request, response, dictionaryTestsPushed!, dictionaryPeerResends, isRequestIPv6);
										}
									}

									// Only resends that collected at least one test ID are
									// returned to the sender.
									foreach (var data in dictionaryPeerResends!.Values)
									{
										if (0 < data.CountTestIds)
										{
											response.AddPeerResend(data);
										}
									}
								}

								// A non-LogServer or a RIS-Live push reports success even when no
								// test was updated. A LogServer requires at least one test
								// success.
								response.StatusCode = ((0 < response.CountTestSuccesses) || !IsAppTypeLogServer || isRequestRISLive) ? AvailableSchedulerStatusCode.Success : AvailableSchedulerStatusCode.NoValidTestsForGivenPeers;
								// The returned value stays true here. Only the status code
								// reflects whether tests succeeded.
								rc = success;
							}
							else
							{
								rc = false;
							}
						}
					}
				}
			}

			return rc;
		}

		/// <summary>
		/// Handles a RAI process restart notification request.
		/// </summary>
		/// <param name="syntheticLocationId">Synthetic location-ID to effect.</param>
		/// <param name="actionCheckRemovals">Optional callback for unit testing.</param>
		/// <returns>true if any peers were flushed from the cached BGP tests, else false.</returns>
		public bool ProcessRaiRestart(short syntheticLocationId, Action<long, long>? actionCheckRemovals = null)
		{
			bool rc;
			var feederBgpPeers = FeederBgpPeerJob.Instance;
			var feederDivisions = FeederDivisionJob.Instance;
			var feederTests = FeederTestJob<FeederTest>.Instance;

			if (feederDivisions == null ||
					feederDivisions.CountDictionary == 0 ||
					feederTests == null ||
					feederTests.CountDictionary == 0 ||
					(feederBgpPeers?.CountDictionary ?? 0) == 0)
			{
				AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
				rc = false;
			}
			else
			{
				// Only the peers attached to the restarting node are flushed from the cached
				// tests.
				var listPeerIds = feederBgpPeers!.GetPeersByNode(syntheticLocationId);
				int countPeers = listPeerIds?.Count ?? 0;

				if (countPeers == 0)
				{
					AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
					rc = false;
				}
				else if (!GetMostRecentTests(null, null, false, true, out Dictionary<long, BgpMostRecentTestData>? dictionaryMostRecentTests))
				{
					AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
					rc = false;
				}
				else
				{
					int countDictionaryMostRecentTests = dictionaryMostRecentTests?.Count ?? 0;
					if (countDictionaryMostRecentTests == 0)
					{
						AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, false);
						rc = false;
					}
					else
					{
						var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = _maxParallelization };
						long countTestsWithPeerRemovals = 0;
						long countPeerRemovals = 0;

						if (!(parallelOptions.MaxDegreeOfParallelism <= 1 || parallelOptions.MaxDegreeOfParallelism > dictionaryMostRecentTests!.Count))
						{
							Parallel.ForEach(dictionaryMostRecentTests.Values, parallelOptions, item =>
							{
								FlushPeers(item, listPeerIds!, ref countTestsWithPeerRemovals, ref countPeerRemovals);
							});
						}
						else
						{
							foreach (var testData in dictionaryMostRecentTests!.Values)
							{
								FlushPeers(testData, listPeerIds!, ref countTestsWithPeerRemovals, ref countPeerRemovals);
							}
						}

						// A restart counts as a success only if at least one peer was removed from
						// some test.
						var isSuccess = 0L < countPeerRemovals;
						AssignTimeIntervalStatsForRaiRestart(syntheticLocationId, isSuccess, countTestsWithPeerRemovals, countPeerRemovals);

						// This callback receives the same counts that were recorded in the
						// metrics.
						actionCheckRemovals?.Invoke(countTestsWithPeerRemovals, countPeerRemovals);

						rc = isSuccess;
					}
				}
			}

			return rc;
		}

		///<summary>
		/// Checks if the cache meets the minimum required data to push to other servers (i.e. it contains 'dictionaryMostRecentTests', all requested tests in the 'request' parameter can be processed, etc.) and then returns a dictionary containing a copy of the cache.
		/// </summary>
		/// <param name="request">Associated push bulk peer request data.  This can be 'null' if the 'ignoreFullStateOnlyCheck' parameter is also set to true.</param>
		/// <param name="response">Associated push bulk peer response data.  This can be 'null' if the 'ignoreFullStateOnlyCheck' parameter is also set to true.</param>
		/// <param name="isFullStateOnly">If true, this'll skip redundant-id checks for the given <see paramref="dictionaryMostRecentTests"></see>, because a 'full-state' push doesn't need it.</param>
		/// <param name="ignoreFullStateOnlyCheck">If true, it'll ignore checking/skiping the redundant-id checks that <see paramref="isFullStateOnly"></see> usually applies.</param>
		/// <param name="dictionaryMostRecentTests">When successful, will contain a copy of what's currently cached.</param>
		/// <returns>
		/// true - In addition to the conditions mentioned in the function's summary.
		/// false - This means that 'dictionaryMostRecentTests' will not have a value assigned (null).  Thus, this means that <see paramref="response" />.StatusCode will contain the reason to why this call failed (i.e. not enough data to push to other servers, etc.).
		/// </returns>
		/// <seealso cref="BgpPushResponseData.StatusCode"/>
		public bool GetMostRecentTests(BgpPushRequestData? request, BgpPushResponseData? response, bool isFullStateOnly, bool ignoreFullStateOnlyCheck, out Dictionary<long, BgpMostRecentTestData>? dictionaryMostRecentTests)
		{
			dictionaryMostRecentTests = null;
			lock (_lockDictionary)
			{
				if (_dictionaryData == null)
				{
					if (response != null)
					{
						response.StatusCode = AvailableSchedulerStatusCode.NoInitializedFeederCacheToProcessAGivenRequest;
					}

					return false;
				}

				if (ignoreFullStateOnlyCheck || !isFullStateOnly)
				{
					// Callers get a copy of the dictionary so they can iterate it without holding
					// the cache lock. The entries are the same objects that are cached.
					dictionaryMostRecentTests = new Dictionary<long, BgpMostRecentTestData>(_dictionaryData);
				}
				else if ((request?.CountTests ?? 0) == 0)
				{
					if (response != null)
					{
						response.StatusCode = AvailableSchedulerStatusCode.CantConductAFullStatePushForThisPeer;
					}

					return false;
				}
			}

			return true;
		}
		#endregion

		#region Private Methods

		/// <summary>Handles a push request of a BGP test.</summary>
		/// <param name="timestampUtc">Current timestamp to use in UTC.</param>
		/// <param name="syntheticLocationId">Synthetic location-ID that the request is originating from.</param>
		/// <param name="scheduleWindowMinute">Schedule window minute to store the framework in.</param>
		/// <param name="actionLogResults">Optional callback for unit testing.</param>
		/// <param name="testData">BGP test data to process.</param>
		/// <param name="request">BGP push request.</param>
		/// <param name="response">BGP push response.</param>
		/// <param name="dictionaryPeersInUseFromTests">Server observed peers.</param>
		/// <param name="dictionaryTestsPushed">Test IDs pushed.</param>
		/// <param name="dictionaryPeerResends">Peer resend if requested.</param>
		/// <param name="isFullStateOnly">Flag if requested to perform a full-state only push.</param>
		/// <param name="isRequestRISLive">Flag if requested as a RIS-Live push.</param>
		private void ProcessPushRequestTest(DateTime timestampUtc, short syntheticLocationId,
			DateTime scheduleWindowMinute, Action<BgpData, FeederTest, FeederDivision>? actionLogResults,
			BgpPushTestData testData, BgpPushRequestData request, BgpPushResponseData response,
			ConcurrentDictionary<int, bool> dictionaryPeersInUseFromTests,
			ConcurrentDictionary<long, bool>? dictionaryTestsPushed,
			Dictionary<int, BgpPeerResendData>? dictionaryPeerResends,
			bool isFullStateOnly, bool isRequestRISLive)
		{
			long testId = testData.TestId;

			var feederTests = FeederTestJob<FeederTest>.Instance;
			var feederTest = feederTests[testId];
			bool success;

			// A test is processed only if it is known to the feeder, handled by this request's
			// batch, and an active BGP pull test.
			if (feederTest != null &&
					request.IsHandledByBatch(testId) &&
					feederTests!.IsBgpPullTestActive(testId))
			{
				// The division attached to the test is preferred. The division cache is the
				// fallback. Without a division, the test is skipped without counting a success.
				var feederDivision = feederTest.DivisionObject ?? FeederDivisionJob.Instance[feederTest.DivisionId];
				if (feederDivision == null)
				{
					return;
				}

				BgpMostRecentTestData? bgpMostRecentTest = null;

				// Lookup and insertion happen under one lock because parallel workers may reach
				// the same or different test IDs at once. The update itself runs outside the lock.
				lock (_lockDictionary)
				{
					if (!_dictionaryData!.TryGetValue(testId, out bgpMostRecentTest))
					{
						bgpMostRecentTest = new BgpMostRecentTestData(testId);
						_dictionaryData.Add(testId, bgpMostRecentTest);
					}
				}

				var bgpData = testData.Bgp;

				success = bgpMostRecentTest.Update(response, bgpData, scheduleWindowMinute, syntheticLocationId, _minAgeSecToExpire, timestampUtc, dictionaryPeerResends, dictionaryPeersInUseFromTests, feederTest, isFullStateOnly, IsAppTypeLogServer, testData.IsForceFullState, isRequestRISLive);

				if (!success)
				{
					return;
				}

				if (dictionaryTestsPushed != null)
				{
					dictionaryTestsPushed[testId] = true;
				}

				// Successes are counted only after a successful update, so duplicates and rejected
				// updates do not count.
				response.IncrementSuccesses(bgpData);

				if (actionLogResults == null)
				{
					return;
				}

				actionLogResults(bgpData, feederTest, feederDivision);
			}
		}

		/// <summary>Handles a push request of a BGP test with no changes.</summary>
		/// <param name="timestampUtc">Current timestamp to use in UTC.</param>
		/// <param name="syntheticLocationId">Synthetic location-ID that the request is originating from.</param>
		/// <param name="scheduleWindowMinute">Schedule window minute to store the framework in.</param>
		/// <param name="actionLogResults">Optional callback for unit testing.</param>
		/// <param name="testData">BGP most recent test data to process.</param>
		/// <param name="request">BGP push request.</param>
		/// <param name="response">BGP push response.</param>
		/// <param name="dictionaryTestsPushed">Test IDs pushed.</param>
		/// <param name="dictionaryPeerResends">Peer resend if requested.</param>
		/// <param name="isRequestIPv6">null or value specificying whether or not the hosting node supports IPv6.</param>
		private static void ProcessPushRequestNoChanges(DateTime timestampUtc, short syntheticLocationId,
			DateTime scheduleWindowMinute, Action<BgpData, FeederTest, FeederDivision>? actionLogResults,
			BgpMostRecentTestData testData, BgpPushRequestData request, BgpPushResponseData response,
			ConcurrentDictionary<long, bool> dictionaryTestsPushed,
			Dictionary<int, BgpPeerResendData>? dictionaryPeerResends,
			bool isRequestIPv6 = false)
		{
			long testId = testData.TestId;

			// Tests already updated by the push itself are not given a second, empty update.
			if (dictionaryTestsPushed.ContainsKey(testId))
			{
				return;
			}

			var feederTests = FeederTestJob<FeederTest>.Instance;
			var feederTest = feederTests[testId];
			bool success;

			if (feederTest != null &&
					request.IsHandledByBatch(testId) &&
					feederTest.IsBgpTestIPv6 == isRequestIPv6 &&
					feederTests!.IsBgpPullTestActive(testId))
			{
				var feederDivision = feederTest.DivisionObject ?? FeederDivisionJob.Instance[feederTest.DivisionId];
				if (feederDivision == null)
				{
					return;
				}

				// A fresh, empty BgpData is filled by the no-changes update and then logged like
				// pushed data.
				var bgpData = new BgpData();

				success = testData.UpdateNoChanges(response, bgpData, scheduleWindowMinute, syntheticLocationId, _minAgeSecToExpire, timestampUtc, dictionaryPeerResends, feederTest);

				if (!success)
				{
					return;
				}

				response.IncrementSuccesses(bgpData);

				if (actionLogResults == null)
				{
					return;
				}

				actionLogResults(bgpData, feederTest, feederDivision);
			}
		}

		/// <summary>Performs a peer flush of the given <paramref name="listPeerIds"/> to the given <see paramref="data" />.</summary>
		/// <param name="data">Most recent test data to flush.</param>
		/// <param name="listPeerIds">Peer IDs to flush.</param>
		/// <param name="countTestsWithPeerRemovals">Count of tests where peer removals occurred.</param>
		/// <param name="countPeerRemovals">Count of peer removals occurred.</param>
		private static void FlushPeers(BgpMostRecentTestData data, List<int> listPeerIds, ref long countTestsWithPeerRemovals, ref long countPeerRemovals)
		{
			// Called from parallel workers, so the shared counters are updated with Interlocked
			// operations.
			int peerRemovals = data.FlushPeers(listPeerIds!);

			if (0 < peerRemovals)
			{
				Interlocked.Increment(ref countTestsWithPeerRemovals);
				Interlocked.Add(ref countPeerRemovals, peerRemovals);
			}
		}

		/// <summary>
		/// Assigns into the time-interval memory cache counters regarding RAI restarts.
		/// </summary>
		/// <param name="syntheticLocationId">Synthetic location to affect.</param>
		/// <param name="isSuccess">Backend flush was successful?</param>
		/// <param name="countTestsWithPeerRemovals">Count of tests with peer-removals affected.</param>
		/// <param name="countPeerRemovals">Count of peer removals affected.</param>
		private static void AssignTimeIntervalStatsForRaiRestart(short syntheticLocationId, bool isSuccess, long countTestsWithPeerRemovals = 0, long countPeerRemovals = 0)
		{
			var timeIntervalJob = TimeIntervalMetricJob.Instance;
			if (timeIntervalJob == null)
			{
				return;
			}

			var currentTime = DateTime.UtcNow;
			string keyDivision = $"bgp-rai-restart";

			// The success/failure metric is recorded for every restart. The flush counts are
			// recorded only when peers were removed.
			timeIntervalJob.AddMetric(keyDivision, currentTime, syntheticLocationId, isSuccess, 0, false, null, "Synthetic-Location-ID", $"Counts the number of successes and failures in regards to doing peer removals during a RAI restart.");

			if (isSuccess)
			{
				keyDivision = $"bgp-rai-restart-flushed-tests";
				timeIntervalJob.AddMetric(keyDivision, currentTime, syntheticLocationId, true, countTestsWithPeerRemovals, false, null, "Synthetic-Location-ID", $"Counts the number of tests w/peer removals during a RAI restart.");

				keyDivision = $"bgp-rai-restart-flushed-test-peers";
				timeIntervalJob.AddMetric(keyDivision, currentTime, syntheticLocationId, true, countPeerRemovals, false, null, "Synthetic-Location-ID", $"Counts the number of peers flushed from the cached BGP tests during a RAI restart.");
			}
		}

		private const string MonitorParameterCountToView = "count";

		private const string MonitorParameterId = "id";

		private const string MonitorParameterStartIndexToView = "index";

		/// <summary>
		/// Expires old test results.
		/// </summary>
		private void ExpireOldData()
		{
			var logger = new LoggerTimer(Log);
			// The cutoff is the start time minus the expiry age. With the default of 86400
			// seconds, a run at 12:30:45 uses 12:30:45 of the previous day, truncated to the
			// minute. An override is used as the cutoff itself, with no age subtracted.
			var timestamp = CurrentTimestampOverride ?? logger.UtcStartTime.AddSeconds(-_minAgeSecToExpire);
			timestamp = DateTimeUtility.TruncateToMinute(timestamp, 1);

			int expireMinutesCountToRemove = 0;
			var listKeysToRemove = new List<long>();
			var setActivePeerIds = new HashSet<int>();
			List<BgpMostRecentTestData>? listOfDataObjects;

			// Only the snapshot is taken under the lock, so the per-test expiry work does not
			// block push processing.
			lock (_lockDictionary)
			{
				listOfDataObjects = _dictionaryData?.Values?.ToList();
			}

			int countData = (listOfDataObjects?.Count) ?? 0;
			var feederTests = FeederTestJob<FeederTest>.Instance;
			bool hasDataLoadedInFeederTests = (feederTests?.HasDataLoaded) ?? false;
			int countExpiredPerFeeder = 0;
			int countExpiredPerAge = 0;

			if (0 < countData)
			{
				foreach (var data in listOfDataObjects!)
				{
					var key = data.TestId;

					// Unknown-test removal applies only once the feeder test cache reports loaded
					// data. Otherwise every cached test would look unknown during startup and the
					// whole cache would be dropped.
					if (hasDataLoadedInFeederTests)
					{
						var bgpTest = feederTests![key];

						if (bgpTest == null)
						{
							listKeysToRemove.Add(key);
							++countExpiredPerFeeder;
							continue;
						}
					}

					// A false return means nothing is left to keep for this test, so its key is
					// queued for removal. The call also adds the peers of the surviving data to
					// the new active-peer set.
					var wasDataExpired = data.ExpireOldData(timestamp, ref expireMinutesCountToRemove, setActivePeerIds);
					if (!wasDataExpired)
					{
						listKeysToRemove.Add(key);
						++countExpiredPerAge;
					}
				}

				logger.Counter = listKeysToRemove.Count;

				if (0 < logger.Counter)
				{
					// Removal is done in one locked pass after all tests were examined.
					lock (_lockDictionary)
					{
						listKeysToRemove.ForEach(x => _dictionaryData!.Remove(x));
					}

					TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyExpiredCount, logger.UtcStartTime, 0, true, logger.Counter, false, null, null, TimeIntervalExpiredCountDescription);
					logger.Suffix = $"inactive_tests={countExpiredPerFeeder:n0}; expirations={countExpiredPerAge:n0}";
					logger.Stop();
				}
			}

			// The active-peer set is replaced wholesale by the one rebuilt from surviving data.
			// Peers seen only in expired or removed tests stop counting as active after each run.
			lock (_lockSetActivePeerIds)
			{
				SetActivePeerIds = setActivePeerIds;
			}
		}

		#endregion

		#region Private Properties

		private const string ParameterMinRaiVersion = "BgpMostRecentTestCacheJobMinRaiVersion";

		private const string ParameterMinRaiVersionDescription = "Specifies the minimum RAI version (in \"<major>\".\"<minor>\".\"<build>\".\"<revision>\" format) to restrict requests (pull or push) from RAI servers that are too old.\r\nThus, going from the left-most version part, if a requesting \"RAI Version\" is greater than the given version part, then it'll accept the given version.\r\nElse if the version numbers match, then it'll move onto the next version part and repeat the validation check until all parts match or\r\nthe request version's part exceeds the min-RAI-Version part (OK) or below (Rejected).\r\nOtherwise, if this value isn't, then any RAI version will be accepted.";

		private const string ParameterPublicPeerStatusDivisionIdDescription = "Specifies the division-ID to where the BGP Peer Status data for public BGP Peers will get stored in Orc2 in the main Orchestra partitions.\r\nIf set to zero, then this will prevent the BGP Peer Status data won't get stored for public BGP Peers.";

		private const string ParameterRunFreqSecDescription = "Specifies the frequency (in seconds) in which to remove expired BGP test cache data records.";

		private const string ParameterMaxBytesPushPayloadDescription = "Specifies the max bytes to send during a 'push' upload to the given LogServer or CaptureServer.";

		private const string ParameterMaxParallelizationDescription = "Specifies the max #-of-threads to process a single bulk BGP push request.";

		private const string ParameterAllowRISLive = "BgpMostRecentTestCacheJobAllowRISLive";
		private const string ParameterAllowRISLiveDescription = "If true, it'll permit 'RIS-Live' data to be processed by the Core system.";
		private const bool ParameterAllowRISLiveDefault = true;

		private const string ParameterDoNoChangesCheckDuringFullStatePush = "BgpMostRecentTestCacheJobDoNoChangesCheckDuringFullStatePush";
		private const string ParameterDoNoChangesCheckDuringFullStatePushDescription = "If true, it'll check for 'no-change' activity during a 'full-state' push.\nThis is here in case the RAI system inefficiently sends 'full-state' pushes more than it rightfully should.\nThus, this is a safety feature to prevent more data than necessary from winding up in Orchestra, which can cause a big increase in memory and disk-usage consumption.\nOtherwise (if set to false), it'll cause'full-state' data to fully replace whatever is stored in the cache for the given BGP test data, as well as sending the 'full-state' onto Orchestra.";
		private const bool ParameterDoNoChangesCheckDuringFullStatePushDefault = true;

		private const string ParameterMaxBytesPushPayload = "BgpMostRecentTestCacheJobMaxBytesPushPayload";

		private const string ParameterMaxParallelization = "BgpMostRecentTestCacheJobMaxParallelization";

		private const string ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidate = "BgpMostRecentTestCacheJobMaxAgeMinutesAheadOfCurrentTimeToInvalidate";

		private const string ParameterMinAgeMinutesAheadOfCurrentTimeToInvalidateDescription = "Specifies the max-age (in seconds) ahead of the current timestamp on the LogServer to invalidate a BGP push request.";

		private const string ParameterMinAgeSecToExpire = "BgpMostRecentTestCacheJobMinAgeSecToExpire";

		private const string ParameterMinAgeSecToExpireDescription = "Specifies the min-age (in seconds) to expire old BGP test cache data records.\r\nIf exceeded, the item records in the cache can be expired and be replaced by new data encountered by the cache.";

		/// <summary>
		/// Null means no minimum RAI version is enforced.
		/// </summary>
		public const string ParameterMinRaiVersionDefault = null;

		private const string ParameterPublicPeerStatusDivisionId = "BgpMostRecentTestCacheJobPublicPeerStatusDivisionId";

		private const string ParameterRunFreqSec = "BgpMostRecentTestCacheJobRunFreqSec";
		private const string TimeIntervalKeyExpiredCount = $"{nameof(BgpMostRecentTestCacheJob)}_expired_count";
		private const string TimeIntervalExpiredCountDescription = $"This measures the removals of expired data from the BGP most recent test cache.<br/>The success count represents the number of times that the job was run (failures aren't applicable).<br/>.The averaging counter represents the total number of items removed over the time period.";

		private static BgpMostRecentTestCacheJob? _instance = null;

		private static object _lockObject = new object();
		private static object _lockSetActivePeerIds = new object();
		#endregion
	}
}
