/*
 * Keeps one match-data object per site ID in the inherited dictionary, creating it on first use,
 * and uses it to count page views, sessions and waterfalls for incoming test results and to decide
 * which URLs, user agents, screen names and script errors get flagged for storage. Init creates
 * the single instance and registers it as a monitor query, and Initialize requires the results log
 * file manager and site job singletons to already exist. Each DoWork pass snapshots the keys under
 * the dictionary lock, ages out old data, drops sites whose package limits changed and applies
 * per-session setting changes. The first pass then runs the base loading, and later passes write
 * the compressed cache file at the configured interval. The static settings are shared by all
 * threads and are updated by the config callbacks registered in AddParameters.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// Use for Splunk Dashboards.
    /// </summary>
    public class GlimpseSiteMatchDictionaryJob
        :
        DictionaryJob<int, GlimpseSiteMatchDictionaryData>,
        IMonitorQuery
    {
        #region Constants

        /// <summary>
        /// Passed to the singleton exceptions so the failing class can be identified.
        /// </summary>
        public const string ClassName = "GlimpseSiteMatchDictionaryJob";
        /// <summary>
        /// Cache file name handed to the base job in the constructor; the .gz suffix matches
        /// IsCompressed being set there.
        /// </summary>
        private const string CacheFileName = "glimpse_site_match_dictionary.dat.gz";
        /// <summary>
        /// Query-string key read by GetMonitorResults and written into the per-site anchors in
        /// GetMonitorResultsAll.
        /// </summary>
        private const string MonitorParameterSiteId = "site";
        private const string ParameterCleanupFreqSec = "GlimpseSiteMatchDictionaryCleanupFreq";
        private const string ParameterCleanupFreqSecDescription = "Specifies the frequency with which we clean out old match hash data.";
        private const string ParameterMaxAgeSec = "GlimpseSiteMatchDictionaryMaxAgeSec";
        private const string ParameterMaxAgeSecDescription = "Specifies the max-#-of-seconds old before aging out the 'Glimpse' match-data per site.";
        private const string ParameterRunFreqSec = "GlimpseSiteMatchDictionaryRunFreqSec";
        private const string ParameterWriteRunFreqSec = "GlimpseSiteMatchDictionaryWriteFreqSec";
        private const string ParameterSendAllStrings = "GlimpseSendAllStrings";
        private const bool ParameterSendAllStringsDefault = true;
        /// <summary>
        /// Values in seconds: ten minutes, ten seconds and one hour; DefaultInt feeds
        /// _runHashCleanupFreqSec.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCleanupFreqSecLimits
            =
            new(10 * 60,
                10,
                60 * 60);
        /// <summary>
        /// Values in seconds: three hours, one hour and one day; DefaultInt feeds _maxAgeSec, the
        /// age cutoff in CleanOldData.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits
            =
            new(3 * 60 * 60,
                 60 * 60, 24 * 60 * 60);
        /// <summary>
        /// Built once at type load; the text embeds the literal 60 rather than reading the data
        /// class.
        /// </summary>
        private static readonly string ParameterRunFreqSecDescription
            =
            "Specifies the run-frequency potentially resetting the page view and waterfall counters. This parameter should not be more than "
            + nameof(GlimpseSiteMatchDictionaryData) + "." + "WaterfallResetSeconds"
            + " (" + 60.ToString() + ").";
        /// <summary>
        /// Values in seconds: one minute, one minute and twenty minutes.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits
            =
            new(60,
                60, 20 * 60);
        private static readonly string ParameterWriteRunFreqSecDescription
            =
            "Specifies the run-frequency in seconds for writing this data to disk. If 0, then the data is only written when the server is shut down.";
        /// <summary>
        /// Zero is one of the values here, and IsReadyToWrite treats a zero frequency as never
        /// ready.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterWriteRunFreqSecLimits
            =
            new(600,
                0, 60 * 60);

        /// <summary>
        /// Text is built from the literal 100000; no code in this class enforces that count.
        /// </summary>
        private static readonly string ParameterSendAllStringsDescription
            =
            "Specifies whether the log server should send all URLs, User Agents, and Script errors. If this parameter is false, then the maximum number of strings is "
            + 100000.ToString();

        #endregion

        #region Fields

        /// <summary>
        /// When true, every string is flagged for storage and the per-site DJB2 check is
        /// short-circuited, so those hashes are never recorded by TryCreateHashDJB2.
        /// </summary>
        private static bool _sendAllStrings = ParameterSendAllStringsDefault;

        /// <summary>
        /// Guards only Init; dictionary access goes through the inherited _lockDictionary instead.
        /// </summary>
        private static object _lockObject = new();
        /// <summary>
        /// Stays null until Init runs; Instance returns it without locking.
        /// </summary>
        private static GlimpseSiteMatchDictionaryJob _instance;

        /// <summary>
        /// These static values start at the limit defaults and are overwritten by the AddParameters
        /// callbacks.
        /// </summary>
        private static int _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;
        /// <summary>
        /// Read only in the constructor, so a value set after Init does not reach RunFrequencySec
        /// through this code.
        /// </summary>
        private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
        private static int _runHashCleanupFreqSec = ParameterCleanupFreqSecLimits.DefaultInt;
        private static int _runWriteRunFreqSec = ParameterWriteRunFreqSecLimits.DefaultInt;

        /// <summary>
        /// Both references are assigned in Initialize and stay null until then.
        /// </summary>
        private ResultsLogFileManager _resultsLogFileManager;
        private FeederGlimpseSiteJob _glimpseSiteJob;

        /// <summary>
        /// Starting at construction time means the first full cleanup comes one cleanup interval
        /// after the job is created.
        /// </summary>
        private DateTime _lastFullCleanup = DateTime.UtcNow;
        /// <summary>
        /// Starting at construction time delays the first periodic write by one write interval.
        /// </summary>
        private DateTime _lastWriteTime = DateTime.UtcNow;
        /// <summary>
        /// MinValue means no package check has run yet, which CheckForChangedSitePackages treats
        /// specially.
        /// </summary>
        private DateTime _previousTimestampSitePackageCheck;

        #endregion

        #region Singleton

        /// <summary>
        /// We want this file to write fairly infrequently.
        /// GlimpseSiteMatchDictionaryJob.Instance.WriteFile() calls GlimpseSiteMatchDictionaryData.GetFileForWrite
        /// which in turn returns all its data to be written to disk.
        /// </summary>
        private GlimpseSiteMatchDictionaryJob()
            :
            base(CacheFileName)
        {
            // Want the file to remain in a ".gz" format.
            IsCompressed = true;

            // Let all processes know how frequently this job runs.
            RunFrequencySec = _runFreqSec;
        }

        /// <summary>
        /// This is the data that is written to and from the file.
        /// GlimpseSiteMatchDictionaryJob.Instance.WriteFile() calls GlimpseSiteMatchDictionaryData.GetFileForWrite
        /// which in turn returns all its data to be written to disk.
        /// 
        /// We keep this separate from the main dictionary job because (a) writing is performed rerely, and (b) so read impact on other collections is not impacted.
        /// </summary>
        public static GlimpseSiteMatchDictionaryJob Instance
        {
            // Returns null before Init, so callers must not reach it earlier.
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Must be called exactly once; a second call throws rather than returning the existing
        /// instance.
        /// </summary>
        public static GlimpseSiteMatchDictionaryJob Init()
        {
            // The lock makes concurrent callers see a single construction and a single monitor
            // registration.
            lock (_lockObject)
            {
                if (null == _instance)
                {
                    _instance = new();
                    // Register this monitor-query.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // Reached on any call after the first successful one.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// Registers five settings; each one writes a static field through its callback, so one
        /// value applies to every instance.
        /// </summary>
        public static void AddParameters
            (
            ConfigParameterContainer parameters
            )
        {
            ConfigParameter config = new(ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);
            // The sender is cast back to ConfigParameter to read the new integer value.
            config.OnSetValue += (sender, e) => { _maxAgeSec = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(config);

            config = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
            config.OnSetValue += (sender, e) => { _runFreqSec = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(config);

            config = new ConfigParameter(ParameterCleanupFreqSec, ParameterCleanupFreqSecDescription, ParameterCleanupFreqSecLimits);
            config.OnSetValue += (sender, e) => { _runHashCleanupFreqSec = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(config);

            // This overload takes a boolean default instead of integer limits.
            config = new ConfigParameter(ParameterSendAllStrings, ParameterSendAllStringsDescription, ParameterSendAllStringsDefault);
            config.OnSetValue += (sender, e) => { _sendAllStrings = ((ConfigParameter)sender).ValueBool; };
            parameters.Add(config);

            // This parameter type takes a setter delegate directly instead of an OnSetValue
            // handler.
            parameters.Add(new IntConfigParameter(ParameterWriteRunFreqSec, ParameterWriteRunFreqSecDescription, ParameterWriteRunFreqSecLimits, x => _runWriteRunFreqSec = x));
        }

        #endregion
        #region IMonitorQuery

        public string MonitorName
        {
            get
            {
                // The name returned here is the same one shown in the description below.
                return "glimpse-match-data-site-dictionary";
            }
        }

        public string MonitorDescription
        {
            get
            {
                return "Displays the cached 'Glimpse' match-data in total, or per site, via the 'site' parameter.";
            }
        }

        #endregion
        #region DictionaryJob

        public override bool HoldLockWhileWriting => false;

        /// <summary>
        /// Cleans out old match-data, drops sites whose package limits changed, applies changed site settings,
        /// and periodically writes the match-data to disk.
        /// </summary>
        public override bool DoWork()
        {
            // Keys are copied under the lock so the three checks can iterate them while entries
            // are added or removed by other threads.
            int[] dictionaryKeys;
            lock (_lockDictionary)
            {
                // Count is read inside the lock so the array size matches the keys copied.
                int dictionaryCount = Count;
                if (0 < dictionaryCount)
                {
                    var keys = _dictionaryData.Keys;
                    dictionaryKeys = new int[dictionaryCount];
                    int index = 0;
                    foreach (int key in keys) dictionaryKeys[index++] = key;
                }
                else
                {
                    // Null skips all three checks when no sites are held.
                    dictionaryKeys = null;
                }
            }
            // Each check re-reads entries through the indexer and skips sites removed since the
            // snapshot, so earlier removals do not break later checks.
            if (null != dictionaryKeys)
            {
                CleanOldData(dictionaryKeys);
                CheckForChangedSitePackages(dictionaryKeys);
                // Takes no keys; it works from the site job's pending deltas.
                CheckForChangedSites();
            }
            // The initial work of this CachedFileToMemoryJob is to read the data into memory.
            if (IsFirstIteration) return base.DoWork();

            // At intervals, we want to write this match-data to disk, so that it may be read in upon re-initialization.
            if (IsReadyToWrite()) ReadWrite(false);

            // Later passes always report success; a failure inside ReadWrite is not reflected
            // here.
            return true;
        }

        /// <summary>
        /// This monitor query returns the cached match-data organized by sites (or for a specific site, via the "site" parameter).
        /// </summary>
        /// <param name="parameters">
        /// <para>This contains a list of zero or more request-parameters for this monitor-query.
        /// For this monitor-query, that is the site-ID (aka: monitorID).
        /// If no present site is given, the data for all sites is returned.
        /// Or the actual monitorID may be provided, and will return the data only for that one site.</para>
        /// </param>
        /// <param name="responseContext">
        /// The response context of this monitor-query.
        /// </param>
        /// <returns>
        /// The HTML content of the monitor-query.
        /// </returns>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter responseHtml = new();

            MonitorFormat format = MonitorFormat.Html;

            // Stays 0 when the parameter is missing or not an integer, which selects the all-sites
            // table.
            int siteId = 0;
            GlimpseSiteMatchDictionaryData data = null;
            if (parameters is not null)
            {
                if (parameters.TryGetValue(MonitorParameterSiteId, out string siteIdRaw) && int.TryParse(siteIdRaw, out siteId))
                {
                    // The indexer may return null for an unknown site, which also falls back to
                    // the all-sites table.
                    data = this[siteId];
                }
            }
            // The ":site=N" suffix is added for any positive ID, even one that finds no data.
            responseHtml
                .Append(MonitorQuerySingleton.GetMonitorResultsTitle(in format, MonitorQuerySingleton.GetMonitorAnchor(this) + (0 < siteId ? $":{MonitorParameterSiteId}={siteId}" : string.Empty)))
                .Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format))
                .TableKeyValueRecord("Total-Count", Count);

            if (data is not null)
            {
                responseHtml.Append(data.GetMonitorContent(in format));
            }
            else
            {
                // Closes the key-value table before the separate all-sites table is appended.
                responseHtml.TableEnd();
                responseHtml.Append(GetMonitorResultsAll(parameters));
            }
            // On the all-sites path this closes the table opened in GetMonitorResultsAll.
            responseHtml.TableEnd().BodyEndHtmlEnd();
            return responseHtml.ToString();
        }

        private string GetMonitorResultsAll(IDictionary<string, string> parameters)
        {
            // Builds one row per site with its DJB2 hash count and session count.
            HtmlWriter responseHtml = new();
            responseHtml.Hr().Table().Tr()
                .Th("Site").Th("Count-DJB2").Th("Count-Sessions")
                .TrEnd();

            GlimpseSiteMatchDictionaryData data;
            List<GlimpseSiteMatchDictionaryData> dataList;
            lock (_lockDictionary)
            {
                // Values are copied under the lock so sorting and HTML building run without
                // holding it.
                dataList = _dictionaryData?.Values.ToList();
            }
            int count = dataList?.Count ?? 0;
            if (0 < count)
            {
                // Sorted by ascending site ID, so the listing order does not depend on dictionary
                // order.
                dataList.Sort((a, b) => a.SiteId.CompareTo(b.SiteId));
                for (int index = 0; index < count; index++)
                {
                    data = dataList[index];
                    // Each site cell links back to this query with site=ID, which opens that
                    // site's detail view.
                    responseHtml.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterSiteId}={data.SiteId}", data.SiteId)).Td(data.CountHashDJB2).Td(data.CountSessions).TrEnd();
                }
            }

            return responseHtml.ToString();
        }

        #endregion

        #region Session and Page-View Dictionary

        /// <summary>
        /// This called during .ajax.js callbacks. We do NOT increment the page-counter nor the SiteData-IsPageCountReceived counter (realizing it would likely occur twice).
        /// </summary>
        public bool CheckWaterfallWeb
            (
            FeederGlimpseSitePackage sitePackage,
            GlimpseTestResultsData resultsData,
            GlimpseDetailsRecord detailsRecords,
            DateTime utcNow,
            IPAddress userIpAddress = null
            )
        {
            // A zero or negative sample rate returns false without creating or touching the site's
            // data.
            bool result = false;
            if (0 < sitePackage.WaterfallSampleRate)
            {
                GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);
                // The site-wide waterfall counter is taken first; if that is refused, no session
                // waterfall is recorded.
                result = data.IncrementCurrentWaterfalls();
                if (result)
                {
                    result = data.IncrementSessionWaterfalls(detailsRecords, utcNow, userIpAddress);
                    // Rolls back the counter when the session step refuses, so the current count
                    // only includes accepted waterfalls.
                    if (!result) data.DecrementCurrentWaterfalls();
                }
            }
            return result;
        }

        #endregion
        #region Various

        protected override void Initialize()
        {
            // Both singletons must be initialized before this job; a missing one throws before
            // base initialization runs.
            _resultsLogFileManager = ResultsLogFileManager.Instance;
            if (null == _resultsLogFileManager) throw new SingletonNotInitializedException(nameof(ResultsLogFileManager));

            _glimpseSiteJob = FeederGlimpseSiteJob.Instance;
            if (null == _glimpseSiteJob) throw new SingletonNotInitializedException(nameof(FeederGlimpseSiteJob));

            // Runs last, after both references are set.
            base.Initialize();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Useful for testing harness.
        /// </summary>
        public GlimpseSiteMatchDictionaryData GetSiteMatchDictionaryData
            (
            int siteId,
            FeederGlimpseSitePackage sitePackage
            )
        {
            // Get-or-add under the lock, so concurrent calls for a new site share one object.
            GlimpseSiteMatchDictionaryData result;
            lock (_lockDictionary)
            {
                if (!_dictionaryData.TryGetValue(siteId, out result))
                {
                    // A new entry takes the package from the first caller and the site from the
                    // site job, or null if that job is absent or lacks the site.
                    result = new(siteId, sitePackage, _glimpseSiteJob?[siteId]);
                    _dictionaryData.Add(siteId, result);
                }
            }
            return result;
        }

        /// <summary>
        /// This method does not increment this site's page-counter, but marks the Ajax-URLs whose DJB2 hashes are new for this site to be stored.
        /// </summary>
        public void CheckMatchDataAjax
            (
            FeederGlimpseSitePackage sitePackage,
            GlimpseTestResultsData resultsData,
            DateTime utcNow
            )
        {
            // Without a details record nothing is flagged and no site entry is created.
            GlimpseDetailsRecord details = resultsData.DetailsRecord;
            if (details is null)
            {
                return;
            }

            GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

            List<GlimpseAjaxRecord> list;
            ulong urlHashDJB2;
            list = details.ListGlimpseAjaxRecords;
            GlimpseAjaxRecord datum;
            // A null Ajax list counts as empty.
            int count = list?.Count ?? 0;
            if (0 < count)
            {
                for (int index = 0; index < count; index++)
                {
                    datum = list[index];
                    urlHashDJB2 = datum.UrlHashDJB2;
                    // A zero hash counts as absent; otherwise the URL is stored when sending
                    // everything or when TryCreateHashDJB2 returns true for the hash.
                    if (0ul < urlHashDJB2 && (_sendAllStrings || data.TryCreateHashDJB2(urlHashDJB2, utcNow))) datum.StoreUrl = true;
                }
            }
        }

        /// <summary>
        /// Counts the page view (and session) of a web result and marks which of its strings are to be stored.
        /// </summary>
        public bool CheckMatchDataWeb
            (
            FeederGlimpseSite site,
            FeederGlimpseSitePackage sitePackage,
            GlimpseTestResultsData resultsData,
            DateTime utcNow,
            Results results,
            int newPartitionId,
            string userAgent,
            IPAddress userIpAddress = null
            )
        {
            // Without a details record the result is rejected before any counting.
            GlimpseDetailsRecord details = resultsData.DetailsRecord;
            if (details is null)
            {
                return false;
            }

            // Only monitor results carry the page URL and strings flagged below.
            bool isMonitorResult = details.MonitorType == AvailableMonitorType.MonitorResult;

            GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

            ulong urlHashDJB2To = 0;
            string urlTo = null;

            bool result = true;
            // Set only for benchmark tests whose monitor type is a single object; it bypasses the
            // page-view limit below.
            bool skipSessionAndWaterFroll =
                // Scheduled tests will be considered unique after the first hit this per minute,
                site.IsBenchmarkTest
                // O.K. when monitor-result represents only "Document Complete Time", aka: "a single web-object".
                && details.IsMonitorTypeSingleObject;
            // For monitor results a zero page URL hash or null URL rejects the result and nothing
            // is counted.
            if (isMonitorResult)
            {
                urlHashDJB2To = details.PageUrlHashDJB2;
                urlTo = details.PageUrl;
                result = 0 < urlHashDJB2To && urlTo is not null;
            }
            if (result)
            {
                // When the page-view counter refuses, sessions are not counted and no strings are
                // flagged.
                result = skipSessionAndWaterFroll || data.IncrementCurrentPageViews();
                // Benchmark sites never reach the session step, so the rollback below only follows
                // a real page-view increment.
                if (result
                    // Endpoints are instant-on, sessions do not make sense.
                    && !site.IsEndpointScheduledTestSite
                    // Scheduled tests will be considered unique after the first hit this per minute,
                    && !site.IsBenchmarkTest
                    )
                {
                    result = data.IncrementSessionPageViews(details, utcNow, userIpAddress, site.IsEndpointInstantTestSite);
                    // Undoes the page view so a refused session does not leave an extra count.
                    if (!result) data.DecrementCurrentPageViews();
                }
            }

            // Strings are flagged only for monitor results that passed every check above.
            if (result
                && isMonitorResult)
            {
                // The send-all path sets the user agent and stores every string without any hash
                // check.
                if (_sendAllStrings)
                {
                    if (!string.IsNullOrEmpty(userAgent)) details.UserAgent = userAgent;
                    details.StoreStrings();
                }
                else
                {
                    // User may send same URL multiple times. We simply do not want to store this
                    // information multiple times for a unique site this minute.
                    if (data.TryCreateHashDJB2(urlHashDJB2To, utcNow)) details.StorePageUrl = true;
                    if (!string.IsNullOrEmpty(userAgent))
                    {
                        details.UserAgent = userAgent;
                        // The hash variable is reused for the user agent hash, read after
                        // UserAgent is assigned.
                        urlHashDJB2To = details.UserAgentHashDJB2;
                        if (0ul < urlHashDJB2To && data.TryCreateHashDJB2(urlHashDJB2To, utcNow)) details.StoreUserAgent = true;
                    }
                    List<GlimpseDetailsScriptErrorData> list = details.ListJavaScriptErrors;
                    GlimpseDetailsScriptErrorData datum;
                    // A null script-error list counts as empty.
                    int count = list?.Count ?? 0;
                    if (0 < count)
                    {
                        for (int index = 0; index < count; index++)
                        {
                            datum = list[index];
                            urlHashDJB2To = datum.MessageDJB2;
                            // Message and URL hashes are checked separately, so a known message
                            // with a new URL flags only the URL.
                            if (0ul < urlHashDJB2To && data.TryCreateHashDJB2(urlHashDJB2To, utcNow)) datum.StoreMessage = true;
                            urlHashDJB2To = datum.UrlHashDJB2;
                            if (0ul < urlHashDJB2To && data.TryCreateHashDJB2(urlHashDJB2To, utcNow)) datum.StoreUrl = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This site is decrementing page, or waterfall, count because the data is not getting processed by this server.
        /// Therefore, there is no need to show this as a percentage of page views this time segment.
        /// </summary>
        public void Decrement(FeederGlimpseSitePackage sitePackage, GlimpseTestResultsData resultsData, bool readWaterfall)
        {
            // Creates the site entry if it is missing before decrementing.
            GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);
            // The page-view count is always decremented, and the waterfall count only when
            // readWaterfall is true.
            data.DecrementCurrentPageViews();
            if (readWaterfall) data.DecrementCurrentWaterfalls();
        }

        public bool CheckMatchDataMobile
            (
            FeederGlimpseSitePackage sitePackage,
            GlimpseTestResultsData resultsData,
            DateTime utcNow
            )
        {
            // Without a mobile record the result is rejected and no entry is created.
            GlimpseMobileRecord record = resultsData.MobileRecord;
            if (record is null)
            {
                return false;
            }

            GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

            // One page view is counted per record, however many sessions it holds; when refused,
            // nothing is flagged.
            bool result = data.IncrementCurrentPageViews();
            if (result)
            {
                GlimpseMobileRequestData requestData;
                GlimpseMobileScreenData screenData;
                GlimpseMobileSessionData sessionData;
                List<GlimpseMobileRequestData> listRequestData;
                List<GlimpseMobileScreenData> listScreenData;

                List<GlimpseMobileSessionData> listSessionData = record.ListSessionData;
                int sessionDataCount = listSessionData.Count;
                int countRequestData, countScreenData, indexSessionDat, indexRequestData, indexScreenData;
                for (indexSessionDat = 0; indexSessionDat < sessionDataCount; indexSessionDat++)
                {
                    sessionData = listSessionData[indexSessionDat];
                    // Request and screen loops are bounded by the session's Count properties
                    // rather than by the list lengths.
                    countRequestData = sessionData.CountRequestData;
                    if (0 < countRequestData)
                    {
                        listRequestData = sessionData.ListRequestData;
                        for (indexRequestData = 0; indexRequestData < countRequestData; indexRequestData++)
                        {
                            requestData = listRequestData[indexRequestData];
                            // URL and screen name are checked independently; the nullable hash is
                            // read only after HasScreenNameData confirms it.
                            if (requestData.HasUrlData && (_sendAllStrings || data.TryCreateHashDJB2(requestData.UrlHashDJB2, utcNow))) requestData.StoreUrl = true;
                            if (requestData.HasScreenNameData && (_sendAllStrings || data.TryCreateHashDJB2(requestData.ScreenNameHashDBJ2.Value, utcNow))) requestData.StoreScreenName = true;
                        }
                    }
                    countScreenData = sessionData.CountScreenData;
                    if (0 < countScreenData)
                    {
                        listScreenData = sessionData.ListScreenData;
                        for (indexScreenData = 0; indexScreenData < countScreenData; indexScreenData++)
                        {
                            screenData = listScreenData[indexScreenData];
                            // Screen entries use the same rule as request entries: store when
                            // sending everything or when the hash is new.
                            if (screenData.HasScreenNameData && (_sendAllStrings || data.TryCreateHashDJB2(screenData.ScreenNameHashDJB2.Value, utcNow))) screenData.StoreScreenName = true;
                        }
                    }
                }
            }
            return result;
        }

        public bool CheckMatchDataFlex
            (
            FeederGlimpseSitePackage sitePackage,
            GlimpseTestResultsData resultsData,
            DateTime utcNow
            )
        {
            GlimpseFlexRecord record = resultsData.FlexRecord;
            if (record is null)
            {
                return false;
            }

            GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

            // The whole Flex record and the time are passed on, and that call decides acceptance.
            return data.IncrementCurrentPageViewsFlex(record, utcNow);
        }

        public bool CheckMatchDataEndpointDesktopApp
            (
            FeederGlimpseSitePackage sitePackage,
            GlimpseTestResultsData resultsData,
            DateTime utcNow
            )
        {
            // At least one of the two probe records must be present; otherwise the result is
            // rejected.
            if (resultsData.DetailsRecord?.NprobeRecord is null && resultsData.DetailsRecord?.NprobeRFactorRecordContainer is null)
            {
                return false;
            }

            GlimpseSiteMatchDictionaryData data = GetSiteMatchDictionaryData(resultsData.SiteId, sitePackage);

            // Only a page view is counted; no strings are flagged for this result type.
            bool result = data.IncrementCurrentPageViews();

            return result;
        }

        #endregion

        #region Private Methods

        private void CleanOldData(int[] dictionaryKeys)
        {
            // The timer's start time serves as "now" for every cutoff, so all sites are aged
            // against one instant.
            LoggerTimer timer = new(Log);
            DateTime utcNow = timer.UtcStartTime;
            List<int> listRemoveFromOldDataDictionary = null;
            int countRemoveOldDataKeys = 0;
            int countRemoveWaterfalls = 0;
            int countRemoveSessionData = 0;
            int countReset = 0;

            // With _maxAgeSec at 10800 and a start time of 12:00, data older than 09:00 is aged
            // out.
            DateTime olderThanMaxAge = utcNow.AddSeconds(-1 * _maxAgeSec);
            // The session cutoff is fixed at one hour and the reset cutoff at 60 seconds; neither
            // is configurable.
            DateTime olderThanSession = utcNow.AddSeconds(-60 * 60);
            DateTime olderThanReset = utcNow.AddSeconds(-60);
            // Called once per pass because it advances _lastFullCleanup when it returns true.
            bool isFullCleanup = ShouldDoFullCleanup(utcNow);
            foreach (int siteId in dictionaryKeys)
            {
                // Null when the site was removed after the keys were snapshotted.
                GlimpseSiteMatchDictionaryData data = this[siteId];
                if (data is null)
                {
                    continue;
                }
                // The per-site cleanup returns its removal count and adds its other counts through
                // the ref arguments.
                countRemoveOldDataKeys += data.CleanOldData
                                            (
                                            utcNow,
                                            isFullCleanup,
                                            olderThanMaxAge,
                                            olderThanSession, ref countReset,
                                            olderThanReset, ref countRemoveWaterfalls, ref countRemoveSessionData
                                            );
                // A site is dropped when it is Sonar with no package, or when it holds no counts,
                // no hashes and is not new.
                if ((data.IsSonar && null == data.Package) || (!data.HasSessionCount && !data.HasPageViewsCount && !data.HasWaterfallCount && !data.HasAnyHashData && !data.IsNew))
                {
                    listRemoveFromOldDataDictionary ??= new List<int>();
                    listRemoveFromOldDataDictionary.Add(siteId);
                }
            }
            if (null != listRemoveFromOldDataDictionary)
            {
                // Removals are batched into one lock after the scan, so the lock is not held while
                // each site is cleaned.
                lock (_lockDictionary)
                {
                    foreach (int siteId in listRemoveFromOldDataDictionary) _dictionaryData.Remove(siteId);
                }
            }
            // A full cleanup also clears the site job's cache using the same timestamp.
            if (isFullCleanup) _glimpseSiteJob.ClearCache(utcNow);

            // The timer counter records how many sites were removed from the dictionary.
            timer.Counter = listRemoveFromOldDataDictionary?.Count ?? 0;
            // The detail suffix is added only when some count is non-zero.
            if ((0 < countRemoveOldDataKeys || 0 < countRemoveWaterfalls || 0 < countReset) || (0 < countRemoveSessionData))
            {
                timer.Suffix =
                    $"site-data-removals={countRemoveOldDataKeys}, site-page-view-resets={countReset}, waterfall-resets={countRemoveWaterfalls}, session-removals={countRemoveSessionData}";
            }
            timer.Stop();
        }

        private bool ShouldDoFullCleanup(DateTime utcNow)
        {
            // Seconds are truncated, so with a 600-second setting an age of 599.9 seconds gives
            // 599 and no full cleanup yet.
            int ageSec = (int)(utcNow - _lastFullCleanup).TotalSeconds;
            if (ageSec >= _runHashCleanupFreqSec)
            {
                _lastFullCleanup = utcNow;
                return true;
            }
            return false;
        }

        /// <summary>
        /// We update our in-memory objects here, instead of "GetMatchData()" so that, do not need to lock the GlimpseSiteMatchDictionaryData object.
        /// </summary>
        private void CheckForChangedSites()
        {
            // Returns early until the site job has loaded, so pending deltas are not fetched
            // before then.
            if (!_glimpseSiteJob.HasDataLoaded) return;

            LoggerTimer timer = new(Log);
            if (0 == Count) return;

            // The deltas are reset when read, so a delta for a site not held here is consumed and
            // not applied.
            var deltas = _glimpseSiteJob.GetAndResetMaxPageViewsPerSessionDeltas();
            var deltaCount = deltas?.Count ?? 0;
            if (deltaCount > 0)
            {
                List<Tuple<GlimpseSiteMatchDictionaryData, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig>> updates
                    =
                    new(deltaCount);

                foreach (var kvp in deltas)
                {
                    int siteId = kvp.Key;
                    var config = kvp.Value;
                    GlimpseSiteMatchDictionaryData data;
                    // Each lookup takes the lock on its own; the updates themselves run after the
                    // loop without it.
                    lock (_lockDictionary)
                    {
                        if (!_dictionaryData.TryGetValue(siteId, out data) || null == data)
                        {
                            continue;
                        }
                    }
                    updates.Add(new Tuple<GlimpseSiteMatchDictionaryData, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig>(data, config));
                    // Counts only the sites that will be updated.
                    timer.Counter++;
                }

                foreach (var update in updates)
                    // Let the GlimpseSiteMatchDictionaryData object update any past/present/future timestamp dictionaries it's holding.
                    update.Item1.UpdateAllMaxPageViewsPerSession(update.Item2);
            }

            // The timing is logged only when at least one site was updated.
            if (0 < timer.Counter) timer.Stop();
        }

        public void CheckForChangedSitePackages(int[] dictionaryKeys)
        {
            // We update our in-memory objects here, instead of "GetMatchData()" so that, do not need to lock the GlimpseSiteMatchDictionaryData object.

            if (!_glimpseSiteJob.HasDataLoaded) return;

            // The timer's start time is used both for the month comparison and for fetching
            // packages.
            LoggerTimer timer = new(Log);
            DateTime utcNow = timer.UtcStartTime;

            bool isFirstPackageCheckThisMonth;
            // Only the month number is compared: a previous check on Jan 31 and a current one on
            // Feb 1 give true.
            if (_previousTimestampSitePackageCheck != DateTime.MinValue)
            {
                // A new month began since the previous check.
                isFirstPackageCheckThisMonth = utcNow.Month != _previousTimestampSitePackageCheck.Month;
            }
            else
            {
                // Jump to the beginning of the month if the first time we're checking the sites packages.
                isFirstPackageCheckThisMonth = 1 == utcNow.Day;
            }

            List<int> listReInitializeIds = null;
            // Updated before the loop, so the next pass compares against this pass's time.
            _previousTimestampSitePackageCheck = utcNow;
            foreach (int siteId in dictionaryKeys)
            {
                GlimpseSiteMatchDictionaryData data = this[siteId];
                if (data is null)
                {
                    continue;
                }

                FeederGlimpseSite feederGlimpseSite = _glimpseSiteJob?[siteId];
                // A site missing from the site job yields a null package, and that site is treated
                // as stale below.
                FeederGlimpseSitePackage sitePackage = feederGlimpseSite?.GetPackage(utcNow, null, isFirstPackageCheckThisMonth);

                int maxPageViewsPerInterval = FeederGlimpseSitePackage.GetMaxPageViewsPerInterval(sitePackage, feederGlimpseSite);
                // Stale means the site is gone, or its max page views per interval or max
                // waterfalls per minute no longer match the held data.
                bool isStalePackage
                    =
                    (null == feederGlimpseSite || maxPageViewsPerInterval != data.MaxPageViewsPerInterval)
                    ||
                    (FeederGlimpseSitePackage.GetMaxWaterfallsPerMinute(sitePackage, feederGlimpseSite) != data.MaxWaterfallsPerMinute);
                if (isStalePackage)
                {
                    listReInitializeIds ??= new();
                    listReInitializeIds.Add(siteId);
                }
            }

            if (null != listReInitializeIds)
            {
                int countDatum = listReInitializeIds.Count;
                timer.Counter = countDatum;

                lock (_lockDictionary)
                {
                    // Removing an entry makes the next Check call rebuild it through
                    // GetSiteMatchDictionaryData with the current package and site.
                    for (int index = 0; index < countDatum; index++) _dictionaryData.Remove(listReInitializeIds[index]);
                }
            }

            // The timing is logged only when some site was removed.
            if (0 < timer.Counter) timer.Stop();
        }

        /// <summary>
        /// Only update, write to disk, periodically (so to lessen high server load).
        /// </summary>
        private bool IsReadyToWrite()
        {
            // A zero frequency means this method never reports ready, so DoWork skips periodic
            // writes.
            if (0 == _runWriteRunFreqSec)
            {
                return false;
            }
            DateTime utcNow = DateTime.UtcNow;
            // With a last write at 12:00 and a frequency of 600, the first pass at or after 12:10
            // returns true.
            bool result = _lastWriteTime == DateTime.MinValue || _lastWriteTime.AddSeconds(_runWriteRunFreqSec) <= utcNow;
            // The timestamp advances as soon as ready is reported, before DoWork performs the
            // write.
            if (result) _lastWriteTime = utcNow;
            return result;
        }

        #endregion
    }
}
