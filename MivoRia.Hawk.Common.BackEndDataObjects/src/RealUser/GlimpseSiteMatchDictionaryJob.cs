/*
 * Keeps a table of match data for each site, keyed by integer site id, and uses it to rate-limit
 * incoming real-user result records and to decide which strings (URLs, user agents, script-error
 * messages, screen names) are flagged for storage. Each check method gets or lazily creates a
 * site's entry through GetSiteMatchDictionaryData and increments its page-view or waterfall
 * counters. When a later session step fails, the earlier increment is undone. The periodic DoWork
 * snapshots the keys under the dictionary lock and then, outside it, ages out data, drops entries
 * whose package limits changed and applies max-page-views-per-session changes, before writing on
 * the first iteration or on the write interval. Configuration lives in static fields set by
 * callbacks from AddParameters; Init creates the single instance, and Initialize needs the
 * ResultsLogFileManager and FeederGlimpseSiteJob singletons to exist already.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// Single-instance dictionary job from site id to match data; it also registers as a monitor
	/// query so its contents can be shown as HTML.
	/// </summary>
	public class GlimpseSiteMatchDictionaryJob : DictionaryJob<int, GlimpseSiteMatchDictionaryData>, IMonitorQuery
	{
		#region Constants
		
		public const string ClassName = @"GlimpseSiteMatchDictionaryJob";
		/// <summary>
		/// Bounds for the full-cleanup interval in seconds; ShouldDoFullCleanup compares the time
		/// since the last full cleanup against the configured value.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterCleanupFreqSecLimits = new ConfigParameterIntegerLimits(600L, 10L, 3600L);

		/// <summary>
		/// Bounds for the age limit; CleanOldData subtracts the configured value from the current
		/// time to get the page-view cutoff.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits = new ConfigParameterIntegerLimits(10800L, 3600L, 86400L);
		
		/// <summary>
		/// Built once at type initialization, so the text embeds the value of WaterfallResetSeconds
		/// at that moment.
		/// </summary>
		private static readonly string ParameterRunFreqSecDescription = string
			.Concat("Specifies the run-frequency potentially resetting the page view and waterfall counters. This parameter should not be more than ", nameof(GlimpseSiteMatchDictionaryData), ".", nameof(GlimpseSiteMatchDictionaryData.WaterfallResetSeconds), " (", GlimpseSiteMatchDictionaryData.WaterfallResetSeconds.ToString(), ").");

		/// <summary>
		/// Bounds for the job run frequency, which the constructor copies into RunFrequencySec.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(60L, 60L, 1200L);

		private static readonly string ParameterWriteRunFreqSecDescription = @"Specifies the run-frequency in seconds for writing this data to disk. If 0, then the data is only written when the server is shut down.";

		/// <summary>
		/// Bounds for the write interval; a configured value of 0 makes IsReadyToWrite always
		/// return false.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterWriteRunFreqSecLimits = new ConfigParameterIntegerLimits(600L, 0L, 3600L);

		/// <summary>
		/// Description text only; the numeric limit it names is not enforced anywhere in this
		/// class.
		/// </summary>
		private static readonly string ParameterSendAllStringsDescription = string
			.Concat("Specifies whether the log server should send all URLs, User Agents, and Script errors. If this parameter is false, then the maximum number of strings is ", 100000.ToString());
		
		#region File Name and Default File Path
		
		/// <summary>
		/// Passed to the base constructor; IsCompressed is set to true to match the gzip extension.
		/// </summary>
		private const string CacheFileName = @"glimpse_site_match_dictionary.dat.gz";

		#endregion
		#region Monitor Query Parameters
		
		/// <summary>
		/// Query key whose value is parsed as an integer site id in GetMonitorResults.
		/// </summary>
		private const string MonitorParameterSiteId = @"site";
		
		#endregion
		#region Job Configuration Parameters

		private const string ParameterCleanupFreqSec = @"GlimpseSiteMatchDictionaryCleanupFreq";
		private const string ParameterCleanupFreqSecDescription = @"Specifies the frequency with which we clean out old match hash data.";
		private const string ParameterMaxAgeSec = @"GlimpseSiteMatchDictionaryMaxAgeSec";
		private const string ParameterMaxAgeSecDescription = @"Specifies the max-#-of-seconds old before aging out the 'Glimpse' match-data per site.";
		private const string ParameterRunFreqSec = @"GlimpseSiteMatchDictionaryRunFreqSec";
		private const string ParameterWriteRunFreqSec = @"GlimpseSiteMatchDictionaryWriteFreqSec";
		private const string ParameterSendAllStrings = @"GlimpseSendAllStrings";
		/// <summary>
		/// Matches the initial value of _sendAllStrings, so behaviour is the same before and after
		/// the parameter is first applied.
		/// </summary>
		private const bool ParameterSendAllStringsDefault = true;
		
		#endregion
		#endregion
		#region Properties
		
		// Singleton
		private static object _lockObject = new object();
		/// <summary>
		/// Assigned only inside Init under _lockObject; Instance returns null until Init has run.
		/// </summary>
		private static GlimpseSiteMatchDictionaryJob _instance;
		public static GlimpseSiteMatchDictionaryJob Instance
		{
			get { return _instance; }
		}
		
		// Configuration Parameters 
		private static bool _sendAllStrings = true;
		/// <summary>
		/// The static fields start from the limits' DefaultInt values and are overwritten by the
		/// setter callbacks registered in AddParameters.
		/// </summary>
		private static int _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;
		private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
		private static int _runHashCleanupFreqSec = ParameterCleanupFreqSecLimits.DefaultInt;
		private static int _runWriteRunFreqSec = ParameterWriteRunFreqSecLimits.DefaultInt;
		
		// Job Services and Managers
		private ResultsLogFileManager _resultsLogFileManager;
		/// <summary>
		/// Resolved in Initialize and used for site lookups, cache clearing and reading
		/// max-page-views-per-session deltas.
		/// </summary>
		private FeederGlimpseSiteJob _glimpseSiteJob;

		// IMonitorQuery
		public string MonitorName { get { return @"glimpse-match-data-site-dictionary"; } }
		public string MonitorDescription { get { return @"Displays the cached 'Glimpse' match-data in total, or per site, via the 'site' parameter."; } }

		// DictionaryJob
		public override bool HoldLockWhileWriting {  get { return false; } }
		
		// Timestamps
		private DateTime _lastFullCleanup = DateTime.UtcNow;
		/// <summary>
		/// Both timestamps start at construction time, so the first full cleanup and the first
		/// periodic write each wait one full interval.
		/// </summary>
		private DateTime _lastWriteTime = DateTime.UtcNow;
		/// <summary>
		/// Stays DateTime.MinValue until the first package check; CheckForChangedSitePackages uses
		/// it to detect a month change.
		/// </summary>
		private DateTime _previousTimestampSitePackageCheck;
		
		#endregion
		#region Constructor
		
		/// <summary>
		/// Private so that Init is the only way to create the instance.
		/// </summary>
		private	GlimpseSiteMatchDictionaryJob() : base(CacheFileName)
		{
			IsCompressed = true;

			// The run frequency is copied from the static field at construction, so only a value
			// applied through AddParameters before Init sets it.
			RunFrequencySec = _runFreqSec;
		}
		
		#endregion
		#region Init
		
		public static GlimpseSiteMatchDictionaryJob Init()
		{
			// The lock makes concurrent Init calls create one instance; any later call throws
			// SingletonAlreadyInitializedException.
			lock (_lockObject)
			{
				if (_instance != null)
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}

				_instance = new GlimpseSiteMatchDictionaryJob();
				
				// IMonitorQuery
				MonitorQuerySingleton.Instance.Add(_instance);
			}
			return _instance;
		}
		
		/// <summary>
		/// Registers five parameters; each callback writes the matching static field whenever the
		/// configuration sets a value.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters)
		{
			ConfigParameter configParameter;

			configParameter = new ConfigParameter(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
			configParameter.OnSetValue += ((sender, e) => _maxAgeSec = ((ConfigParameter)sender).ValueInt);
			parameters.Add(configParameter);

			configParameter = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
			configParameter.OnSetValue += ((sender, e) => _runFreqSec = ((ConfigParameter)sender).ValueInt);
			parameters.Add(configParameter);

			configParameter = new ConfigParameter(ParameterCleanupFreqSec, ParameterCleanupFreqSecDescription, ParameterCleanupFreqSecLimits);
			configParameter.OnSetValue += ((sender, e) => _runHashCleanupFreqSec = ((ConfigParameter)sender).ValueInt);
			parameters.Add(configParameter);

			configParameter = new ConfigParameter(ParameterSendAllStrings, ParameterSendAllStringsDescription, ParameterSendAllStringsDefault);
			configParameter.OnSetValue += ((sender, e) => _sendAllStrings = ((ConfigParameter)sender).ValueBool);
			parameters.Add(configParameter);

			// This one passes a setter delegate to IntConfigParameter instead of subscribing to
			// OnSetValue.
			parameters.Add(new IntConfigParameter(ParameterWriteRunFreqSec, ParameterWriteRunFreqSecDescription, ParameterWriteRunFreqSecLimits, x => _runWriteRunFreqSec = x));
		}
		
		#endregion
		#region Job Methods
		
		public override bool DoWork()
		{
			// Stays null when the dictionary is empty, which skips all the maintenance passes
			// below.
			int[] dictionaryKeys = null;
			
			// Copies the keys under the lock so the slower maintenance passes can run without
			// holding it while requests keep adding entries.
			lock (_lockDictionary)
			{
				int count = Count;
				if (0 < count)
				{
					ICollection<int> keys = _dictionaryData.Keys;
					dictionaryKeys = new int[count];
					
					int index = 0;
					foreach (int key in keys)
					{
						dictionaryKeys[index++] = key;
					}
				}
			}
			if (dictionaryKeys != null)
			{
				// Both passes use the same key snapshot; each re-reads entries through the indexer
				// and skips any null result, so keys removed by CleanOldData are passed over in
				// the package check.
				CleanOldData(dictionaryKeys);
				CheckForChangedSitePackages(dictionaryKeys);
				CheckForChangedSites();
			}
			
			// On the first iteration the base job's result is returned and the periodic write
			// check is skipped.
			if (IsFirstIteration)
			{
				// Operations to occur on the first call only.
				return base.DoWork();
			}
			
			// IsReadyToWrite also moves _lastWriteTime forward, so it is called once per run.
			if (IsReadyToWrite())
			{
				// Write the data on the appropriate frequency.
				ReadWrite(false);
			}
			
			return true;
		}
		
		#endregion
		#region IMonitorQuery Methods

		/// <summary>
		/// A valid site parameter with an existing entry shows that site only; for example site=42
		/// gives a title ending ":site=42". An unparsable value leaves id at 0 with no suffix, and
		/// a parsed id with no entry keeps the suffix but lists all sites.
		/// </summary>
		public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
		{
			HtmlWriter sb = new HtmlWriter();

			// The format stays MonitorFormat.Null for every output produced here.
			MonitorFormat monitorFormat = MonitorFormat.Null;
			int id = 0;
			string paramId;
			GlimpseSiteMatchDictionaryData singleResult = null;
			
			if ((parameters != null) && parameters.TryGetValue(MonitorParameterSiteId, out paramId) && int.TryParse(paramId, out id))
			{
				singleResult = this[id];
			}
			
			sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, String.Format(CultureInfo.InvariantCulture, @"{0}{1}", MonitorQuerySingleton.GetMonitorAnchor(this), (0 < id) ? String.Format(CultureInfo.InvariantCulture, @":site={0}", id) : String.Empty)));
			sb.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));
			
			sb.TableKeyValueRecord(@"Total-Count", Count);
			if (singleResult != null)
			{
				sb.Append(singleResult.GetMonitorContent(monitorFormat));
			}
			else
			{
				// Closes the key/value table before the all-sites table is appended; the TableEnd
				// after this block then closes the table that GetMonitorResultsAll opened.
				sb.TableEnd();
				sb.Append(GetMonitorResultsAll(parameters));
			}
			
			sb.TableEnd();
			sb.BodyEndHtmlEnd();
			return sb.ToString();
		}
		
		/// <summary>
		/// Builds a table row for each site, sorted by SiteId, with a link that re-queries the
		/// monitor for that site.
		/// </summary>
		private string GetMonitorResultsAll(IDictionary<string, string> parameters)
		{
			HtmlWriter sb = new HtmlWriter();
			sb.Hr().Table()
				.Tr().Th("Site").Th("Count-DJB2").Th("Count-Sessions").TrEnd();
			
			GlimpseSiteMatchDictionaryData data;
			
			List<GlimpseSiteMatchDictionaryData> sortedData;
			
			lock (_lockDictionary)
			{
				// Values are copied into a list under the lock and sorted afterwards, so the lock
				// is held only for the copy.
				sortedData = _dictionaryData?.Values.ToList();
			}
			int length = sortedData?.Count ?? 0;
			
			if (length > 0)
			{
				sortedData.Sort((a, b) => a.SiteId.CompareTo(b.SiteId));
				
				for (int i = 0; i < length; i++)
				{
					data = sortedData[i];
					sb.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(this, String.Format(@"{0}={1}", MonitorParameterSiteId, data.SiteId), data.SiteId)).Td(data.CountHashDJB2).Td(data.CountSessions).TrEnd();
				}
			}
			return sb.ToString();
		}
		
		#endregion
		#region Main Methods
		/// <summary>
		/// Check and adjust the limits if necessary for this waterfall request.
		/// </summary>
		/// <param name="sitePackage"></param>
		/// <param name="resultsData"></param>
		/// <param name="detailsRecords"></param>
		/// <param name="utcNow"></param>
		/// <param name="userIpAddress"></param>
		/// <returns>True if the waterfall should be sent to JRDB logserver to be stored.</returns>
		public bool CheckWaterfallWeb(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, GlimpseDetailsRecord detailsRecords, DateTime utcNow, IPAddress userIpAddress = null)
		{
			// Returns true only when both the current and the per-session waterfall counters
			// accept the request. A sample rate of zero or less returns false without creating a
			// site entry. A session failure rolls back the current increment so both counts stay
			// in step.
			bool result = false;
			
			if (0f < sitePackage.WaterfallSampleRate)
			{
				GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);
				
				result = data.IncrementCurrentWaterfalls();
				
				if (result)
				{
					result = data.IncrementSessionWaterfalls(detailsRecords, utcNow, userIpAddress);
					if (!result)
					{
						data.DecrementCurrentWaterfalls();
					}
				}
			}
			return result;
		}
		#endregion
		#region Job Initialization
		
		/// <summary>
		/// Resolves the two required singletons before base.Initialize and throws if either is
		/// missing, so those jobs must be initialized first.
		/// </summary>
		protected override void Initialize()
		{
			{
				_resultsLogFileManager = ResultsLogFileManager.Instance;
				if (_resultsLogFileManager == null)
				{
					throw new SingletonNotInitializedException(nameof(ResultsLogFileManager));
				}
			}
			{
				_glimpseSiteJob = FeederGlimpseSiteJob.Instance;
				if (_glimpseSiteJob == null)
				{
					throw new SingletonNotInitializedException(nameof(FeederGlimpseSiteJob));
				}
			}
			
			{
				base.Initialize();
			}
		}
		
		#endregion
		#region Main Methods

		/// <summary>
		/// Get-or-create under the dictionary lock: repeated calls for one site return the same
		/// object, and a new entry receives the package and the site from the site job, or null if
		/// the site job is not set.
		/// </summary>
		public GlimpseSiteMatchDictionaryData GetSiteMatchDictionaryData(int siteId, FeederGlimpseSitePackage sitePackage)
		{
			GlimpseSiteMatchDictionaryData result;
			
			lock (_lockDictionary)
			{
				if (!_dictionaryData.TryGetValue(siteId, out result))
				{
					result = new GlimpseSiteMatchDictionaryData(siteId, sitePackage, _glimpseSiteJob?[siteId]);
					_dictionaryData.Add(siteId, result);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Touches no counters; it only flags AJAX URLs for storage. Records whose hash is 0 are
		/// skipped.
		/// </summary>
		public void CheckMatchDataAjax(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, DateTime utcNow)
		{
			GlimpseDetailsRecord detailsRecord = resultsData.DetailsRecord;
			if (detailsRecord == null)
			{
				return;
			}

			ulong hashDJB2;
			GlimpseSiteMatchDictionaryData matchData = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

			List<GlimpseAjaxRecord> ajaxRecords = detailsRecord.ListGlimpseAjaxRecords;
			int countAjaxRecords = ajaxRecords != null ? ajaxRecords.Count : 0;
			if (0 < countAjaxRecords)
			{
				GlimpseAjaxRecord ajaxRecord;
				for (int k = 0; k < countAjaxRecords; k++)
				{
					ajaxRecord = ajaxRecords[k];
					hashDJB2 = ajaxRecord.UrlHashDJB2;
					if (0 < hashDJB2)
					{
						// When all strings are sent, the OR short-circuits and TryCreateHashDJB2
						// is not called, so no hash is recorded for that URL.
						if (_sendAllStrings || matchData.TryCreateHashDJB2(hashDJB2, utcNow))
						{
							ajaxRecord.StoreUrl = true;
						}
					}
				}
			}

		}

		/// <summary>
		/// Returns whether the page view was counted; only counted web records then get strings
		/// flagged for storage.
		/// </summary>
		public bool CheckMatchDataWeb(FeederGlimpseSite site, FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, DateTime utcNow, Results results, int newPartitionId, string userAgent, IPAddress userIpAddress = null)
		{
			GlimpseDetailsRecord detailsRecord = resultsData.DetailsRecord;
			if (detailsRecord == null)
			{
				return false;
			}
			
			// For non-web records shouldIncrement stays true, so counting goes ahead without a URL
			// or hash.
			bool isWeb = detailsRecord.MonitorType == AvailableMonitorType.Web;

			GlimpseSiteMatchDictionaryData matchData = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

			ulong hashDJB2 = 0;
			string pageUrl = null;
			
			bool shouldIncrement = true;
			// A benchmark site counts as a benchmark test only when the record is a single-object
			// monitor type.
			bool isBenchmarkTest = site.IsBenchmarkTest && detailsRecord.IsMonitorTypeSingleObject;
			
			if (isWeb)
			{
				hashDJB2 = detailsRecord.PageUrlHashDJB2;
				pageUrl = detailsRecord.PageUrl;
				
				shouldIncrement = (0 < hashDJB2) && (pageUrl != null);
			}
			
			bool success;
			if (shouldIncrement)
			{
				// Benchmark tests short-circuit the current page-view increment, so they never use
				// up that budget.
				success = (isBenchmarkTest) || (matchData.IncrementCurrentPageViews());

				// Session counting is skipped for scheduled-endpoint and benchmark sites. Example:
				// a benchmark site with a non-single-object record still increments current page
				// views but skips the session step, so nothing is rolled back.
				if (success && !site.IsEndpointScheduledTestSite && !site.IsBenchmarkTest)
				{
					success = matchData.IncrementSessionPageViews(detailsRecord, utcNow, userIpAddress, site.IsEndpointInstantTestSite);

					if (!success)
					{
						matchData.DecrementCurrentPageViews();
					}
				}
			}
			else
			{
				success = false;
			}
			
			// Strings are flagged only for web records whose page view was counted.
			if (success && isWeb)
			{
				if (_sendAllStrings)
				{
					if (!string.IsNullOrEmpty(userAgent))
					{
						detailsRecord.UserAgent = userAgent;
					}
					// The user agent is assigned before StoreStrings is called, so the record
					// already carries it at that point.
					detailsRecord.StoreStrings();
				}
				else
				{
					// With all strings off, each string is flagged only when its hash is accepted
					// by the site's match data.
					if (matchData.TryCreateHashDJB2(hashDJB2, utcNow))
					{
						detailsRecord.StorePageUrl = true;
					}

					if (!string.IsNullOrEmpty(userAgent))
					{
						detailsRecord.UserAgent = userAgent;
						// The user-agent hash is read only after the assignment above.
						hashDJB2 = detailsRecord.UserAgentHashDJB2;
						if ((0 < hashDJB2) && (matchData.TryCreateHashDJB2(hashDJB2, utcNow)))
						{
							detailsRecord.StoreUserAgent = true;
						}
					}
					
					List<GlimpseDetailsScriptErrorData> scriptErrors = detailsRecord.ListJavaScriptErrors;
					GlimpseDetailsScriptErrorData scriptErrorData;
					int countScriptErrors = scriptErrors != null ? scriptErrors.Count : 0;
					if (0 < countScriptErrors)
					{
						for (int k = 0; k < countScriptErrors; k++)
						{
							scriptErrorData = scriptErrors[k];

							// Each script error's message and URL are checked separately, so one
							// may be stored without the other.
							hashDJB2 = scriptErrorData.MessageDJB2;
							if ((0 < hashDJB2) && (matchData.TryCreateHashDJB2(hashDJB2, utcNow)))
							{
								scriptErrorData.StoreMessage = true;
							}

							hashDJB2 = scriptErrorData.UrlHashDJB2;
							if ((0 < hashDJB2) && (matchData.TryCreateHashDJB2(hashDJB2, utcNow)))
							{
								scriptErrorData.StoreUrl = true;
							}

						}
					}
				}
			}
			return success;
		}
		/// <summary>
		/// If the waterfall was not sent by the logserver to the JRDB, decrement this tracking.
		/// </summary>
		/// <param name="sitePackage"></param>
		/// <param name="resultsData"></param>
		/// <param name="readWaterfall"></param>
		public void Decrement(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, bool readWaterfall)
		{
			GlimpseSiteMatchDictionaryData matchData = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);
			matchData.DecrementCurrentPageViews();
			if (readWaterfall)
			{
				matchData.DecrementCurrentWaterfalls();
			}
		}


		/// <summary>
		/// Counts one current page view per mobile record; only if it is accepted does it walk
		/// every session's request and screen lists to flag URLs and screen names.
		/// </summary>
		public bool CheckMatchDataMobile(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, DateTime utcNow)
		{
			GlimpseMobileRecord mobileRecord = resultsData.MobileRecord;
			if (mobileRecord == null)
			{
				return false;
			}
			
			GlimpseSiteMatchDictionaryData matchData = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

			bool success = matchData.IncrementCurrentPageViews();
			if (success)
			{
				GlimpseMobileRequestData requestData;
				GlimpseMobileScreenData screenData;
				GlimpseMobileSessionData sessionData;

				List<GlimpseMobileRequestData> dataRequest;
				List<GlimpseMobileScreenData> dataScreen;
				List<GlimpseMobileSessionData> dataSessions = mobileRecord.ListSessionData;
				{
					int countSession;
					int countRequest;
					int countScreen;
					int indexSession;
					int indexRequest;
					int indexScreen;
					
					countSession = dataSessions.Count;
					for (indexSession = 0; indexSession < countSession; indexSession++)
					{
						sessionData = dataSessions[indexSession];
						
						countRequest = sessionData.CountRequestData;
						if (0 < countRequest)
						{
							dataRequest = sessionData.ListRequestData;
							for (indexRequest = 0; indexRequest < countRequest; indexRequest++)
							{
								requestData = dataRequest[indexRequest];
								
								if (requestData.HasUrlData)
								{
									if (_sendAllStrings || matchData.TryCreateHashDJB2(requestData.UrlHashDJB2, utcNow))
									{
										requestData.StoreUrl = true;
									}
								}
								if (requestData.HasScreenNameData)
								{
									// A rejected screen-name hash skips StoreScreenName through
									// continue; HasScreenNameData guards the .Value read.
									if (!_sendAllStrings && !matchData.TryCreateHashDJB2(requestData.ScreenNameHashDBJ2.Value, utcNow))
									{
										continue;
									}
									requestData.StoreScreenName = true;
								}
							}
						}
						
						countScreen = sessionData.CountScreenData;
						if (0 < countScreen)
						{
							dataScreen = sessionData.ListScreenData;
							for (indexScreen = 0; indexScreen < countScreen; indexScreen++)
							{
								screenData = dataScreen[indexScreen];
								if (screenData.HasScreenNameData)
								{
									if (!_sendAllStrings && !matchData.TryCreateHashDJB2(screenData.ScreenNameHashDJB2.Value, utcNow))
									{
										continue;
									}
									
									screenData.StoreScreenName = true;
								}
							}
						}
					}
				}
			}
			
			return success;
		}

		/// <summary>
		/// All counting and flagging for flex records is done by IncrementCurrentPageViewsFlex.
		/// </summary>
		public bool CheckMatchDataFlex(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, DateTime utcNow)
		{
			GlimpseFlexRecord flexRecord = resultsData.FlexRecord;
			if (flexRecord == null)
			{
				return false;
			}
			
			GlimpseSiteMatchDictionaryData matchData = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);
			
			return matchData.IncrementCurrentPageViewsFlex(flexRecord, utcNow);
		}

		/// <summary>
		/// Needs at least one nprobe record; a null DetailsRecord makes both checks null and
		/// returns false.
		/// </summary>
		public bool CheckMatchDataEndpointDesktopApp(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, DateTime utcNow)
		{
			if ((resultsData.DetailsRecord?.NprobeRecord == null) && (resultsData.DetailsRecord?.NprobeRFactorRecordContainer == null))
			{
				return false;
			}
			
			GlimpseSiteMatchDictionaryData matchData = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

			return matchData.IncrementCurrentPageViews();
		}

		#endregion
		#region Main Methods
			
		/// <summary>
		/// With _maxAgeSec at 10800 the page-view cutoff is three hours before utcNow, sessions are
		/// cut at one hour, and page-view resets at 60 seconds. Each site's counts are added to the
		/// shared counters through ref.
		/// </summary>
		private void CleanOldData(int[] dictionaryKeys)
		{
			LoggerTimer logTimer = new LoggerTimer(Log);

			DateTime utcNow = logTimer.UtcStartTime;
			List<int> keysToRemove = null;
			
			int countSiteRemovals = 0;
			int countSessionRemovals = 0;
			int countSitePageResets = 0;
			int countWaterfallResets = 0;

			DateTime pageViewCutoffTimestamp = utcNow.AddSeconds(-_maxAgeSec);
			DateTime sessionCutoffTimestamp = utcNow.AddSeconds(-3600);
			DateTime resetPageViewCutoffTimestamp = utcNow.AddSeconds(-60);
			bool shouldDoFullCleanup = ShouldDoFullCleanup(utcNow);

			foreach (int dictionaryKey in dictionaryKeys)
			{
				GlimpseSiteMatchDictionaryData data = this[dictionaryKey];
				if (data != null)
				{
					countSiteRemovals += data.CleanOldData(utcNow,
															shouldDoFullCleanup,
															pageViewCutoffTimestamp,
															sessionCutoffTimestamp,
															ref countSitePageResets,
															resetPageViewCutoffTimestamp,
															ref countWaterfallResets,
															ref countSessionRemovals);
					
					// Drops an entry when it is a Sonar site without a package, or when it has no
					// sessions, page views, waterfalls or hashes and is not new.
					if (((data.IsSonar) && (data.Package == null)) || (!data.HasSessionCount && !data.HasPageViewsCount && !data.HasWaterfallCount && !data.HasAnyHashData && !data.IsNew))
					{
						if (keysToRemove == null)
						{
							keysToRemove = new List<int>();
						}
						keysToRemove.Add(dictionaryKey);
					}
				}
			}
					
			// Removals are collected during the scan and applied under a single lock afterwards.
			if (keysToRemove != null)
			{
				lock (_lockDictionary)
				{
					foreach (int keyToRemove in keysToRemove)
					{
						_dictionaryData.Remove(keyToRemove);
					}
				}
			}

			// A full cleanup also clears the site job's cache, using the timestamp from this pass.
			if (shouldDoFullCleanup)
			{
				// Pass in the time stamp for the request from above. A couple seconds off the current time stamp doesn't matter.
				_glimpseSiteJob.ClearCache(utcNow);
			}

			// The counter is the number of removed sites; the suffix is added only when at least
			// one count is nonzero.
			logTimer.Counter = keysToRemove?.Count ?? 0;
			if ((0 < countSiteRemovals) || (0 < countSitePageResets) || (0 < countWaterfallResets) || (0 < countSessionRemovals))
			{
				logTimer.Suffix = String.Format(CultureInfo.InvariantCulture, @"site-data-removals={0}, site-page-view-resets={1}, waterfall-resets={2}, session-removals={3}", countSiteRemovals, countSitePageResets, countWaterfallResets, countSessionRemovals);
			}
			logTimer.Stop();
		}
		
		/// <summary>
		/// Returns true and resets the timer once the interval has passed. Example: with 600
		/// seconds, a check 599 seconds after the last cleanup returns false and one at 600 returns
		/// true; a second call in the same pass then returns false.
		/// </summary>
		private bool ShouldDoFullCleanup(DateTime utcNow)
		{
			int deltaSeconds = (int)(utcNow - _lastFullCleanup).TotalSeconds;
			if (deltaSeconds >= _runHashCleanupFreqSec)
			{
				// Reset timer.
				_lastFullCleanup = utcNow;
				return true;
			}
			return false;
		}

		private void CheckForChangedSites()
		{
			// Returns before the timer is created, so nothing is logged.
			if (!_glimpseSiteJob.HasDataLoaded)
			{
				// No reason to continue if the Site Jobs does not have any data loaded yet.
				return;
			}
			
			LoggerTimer logTimer = new LoggerTimer(Log);

			// Do a check for any modifications to max entries setting.
			if (Count == 0)
			{
				return;
			}
			
			Dictionary<int, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig> deltas = _glimpseSiteJob.GetAndResetMaxPageViewsPerSessionDeltas();
			int countDeltas = deltas?.Count ?? 0;
			if (0 < countDeltas)
			{
				// Pairs are gathered with a brief lock for each site and the updates are applied
				// after, outside the lock; deltas for sites with no entry are skipped.
				List<Tuple<GlimpseSiteMatchDictionaryData, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig>> siteConfigMatchDataList = new List<Tuple<GlimpseSiteMatchDictionaryData, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig>>(deltas.Count);
				
				foreach (KeyValuePair<int, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig> kvp in deltas)
				{
					int siteId = kvp.Key;
					GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig siteConfig = kvp.Value;
					
					GlimpseSiteMatchDictionaryData matchData;
					lock (_lockDictionary)
					{
						if (!_dictionaryData.TryGetValue(siteId, out matchData) || (matchData == null))
						{
							// Cannot find this site ID.
							continue;
						}
					}
					siteConfigMatchDataList.Add(new Tuple<GlimpseSiteMatchDictionaryData, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig>(matchData, siteConfig));

					logTimer.Counter++;
				}
				
				foreach (Tuple<GlimpseSiteMatchDictionaryData, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig> siteConfigMatchData in siteConfigMatchDataList)
				{
					siteConfigMatchData.Item1.UpdateAllMaxPageViewsPerSession(siteConfigMatchData.Item2);
				}
			}
			
			// Logs only when at least one site was updated.
			if (0 < logTimer.Counter)
			{
				logTimer.Stop();
			}
		}
		
		/// <summary>
		/// Determines if the JRDB has the latest data for each site. If it finds that it doesn't, then remove that site from the match-data dictionary.
		/// </summary>
		/// <param name="dictionaryKeys"> The keys to the internal dictionary.</param>
		public void CheckForChangedSitePackages(int[] dictionaryKeys)
		{
			if (!_glimpseSiteJob.HasDataLoaded)
			{
				// No reason to continue if the Site Jobs does not have any data loaded yet.
				return;
			}
			
			LoggerTimer logTimer = new LoggerTimer(Log);

			DateTime utcNow = logTimer.UtcStartTime;
			
			bool isFirstDayOfMonth = (!_previousTimestampSitePackageCheck.Equals(DateTime.MinValue)) ? (utcNow.Month != _previousTimestampSitePackageCheck.Month) : (utcNow.Day == 1);
			
			List<int> keysToRemove = null;

			_previousTimestampSitePackageCheck = utcNow;
			foreach (int dictionaryKey in dictionaryKeys)
			{
				GlimpseSiteMatchDictionaryData data = this[dictionaryKey];
				if (data != null)
				{
					FeederGlimpseSite site = _glimpseSiteJob[dictionaryKey];

					FeederGlimpseSitePackage package = site?.GetPackage(utcNow, null, isFirstDayOfMonth);

					int siteMaxPageViewsPerInterval = FeederGlimpseSitePackage.GetMaxPageViewsPerInterval(package, site);
					// An entry is removed when its site is gone or its page-view or waterfall
					// limits differ from the current package; the next request recreates it with
					// current values through GetSiteMatchDictionaryData.
					if ((site == null) ||
					    (siteMaxPageViewsPerInterval != data.MaxPageViewsPerInterval) ||
					    (FeederGlimpseSitePackage.GetMaxWaterfallsPerMinute(package, site) != data.MaxWaterfallsPerMinute))
					{
						// This site must have been removed or the sample rate has changed.
						if (keysToRemove == null)
						{
							keysToRemove = new List<int>();
						}
						keysToRemove.Add(dictionaryKey);
					}
				}
			}
			
			if (keysToRemove != null)
			{
				int count = keysToRemove.Count;
				logTimer.Counter = count;
				
				lock (_lockDictionary)
				{
					for (int i = 0; i < count; i++)
					{
						_dictionaryData.Remove(keysToRemove[i]);
					}
				}
			}
			
			if (0 < logTimer.Counter)
			{
				logTimer.Stop();
			}
		}

		#endregion
		#region Write Methods
		
		/// <summary>
		/// A frequency of 0 disables periodic writes. Otherwise it returns true once the interval
		/// has passed and moves the timestamp: with 600 seconds and a last write at T, a check at
		/// T+600 returns true and sets the last write to T+600.
		/// </summary>
		private bool IsReadyToWrite()
		{
			if (_runWriteRunFreqSec == 0)
			{
				return false;
			}
			
			DateTime nowUtc = DateTime.UtcNow;
			bool result = ((_lastWriteTime == DateTime.MinValue) || ((_lastWriteTime.AddSeconds(_runWriteRunFreqSec) <= nowUtc)));
			if (result)
			{
				_lastWriteTime = nowUtc;
			}
			return result;
		}
		
		#endregion
	}
}
