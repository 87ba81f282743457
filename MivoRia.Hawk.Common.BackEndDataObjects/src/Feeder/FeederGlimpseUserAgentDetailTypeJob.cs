/*
 * Loads user-agent detail types (browsers, mobile brands, mobile devices, operating systems) from
 * a database table into a compressed feeder file. Instances that hold the dictionary turn those
 * rows into prioritized regex containers and per-category id lookups, which classify user-agent
 * strings and mobile application data. The writing path queries the table, writes the file and
 * ships it to servers. The reading path loads the file and swaps in rebuilt containers under a
 * lock. PopulateUserAgentDetails matches the web containers, infers a missing OS and device from
 * the browser's parent links, and caches each result per user-agent string until DoWork removes it
 * by age.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.HttpCompat;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PrioritizedRegexGroupContainer = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederGlimpseUserAgentDetailType.PrioritizedRegexGroupContainer;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton feeder job keyed by int detail-type id. The base class supplies the dictionary,
    /// list, file handling and monitor plumbing that this class extends.
    /// </summary>
    public class FeederGlimpseUserAgentDetailTypeJob : DictionaryFeederJob<int, FeederGlimpseUserAgentDetailType>
    {
        #region fields

        /// <summary>
        /// Reported in the exception Init throws when the singleton already exists.
        /// </summary>
        public const string ClassName = nameof(FeederGlimpseUserAgentDetailTypeJob);

        /// <summary>
        /// The .gz name goes with IsCompressed being set to true in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_glimpse_user_agent_detail_type.dat.gz";
        private const string FeederJobType = "GlimpseUserAgentDetailType";

        // job parameters
        private const string ParameterPrefix = "FeederGlimpseUserAgentDetailsType";
        /// <summary>
        /// Config keys registered by AddParameters; their setters write the static cache limits
        /// further down.
        /// </summary>
        private const string ParameterMaxCacheSecs = "FeederGlimpseUserAgentDetailsTypeMaxCacheSecs";
        private const string ParameterMaxCacheSecsDescription = "Specifies the maximum number of seconds to keep a 'UserAgent' record in cache.";
        private const string ParameterMaxCacheSize = "FeederGlimpseUserAgentDetailsTypeMaxCacheSize";
        private const string ParameterMaxCacheSizeDescription = "Specifies the maximum number of cached 'UserAgent' elements.";
        /// <summary>
        /// These limit objects supply the starting values of _maxSecsToCache and _maxCacheSize
        /// through DefaultInt and are passed to the config parameters in AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSecsLimits = new ConfigParameterIntegerLimits(3600, 300, 86400);
        private static readonly ConfigParameterIntegerLimits ParameterMaxCacheSizeLimits = new ConfigParameterIntegerLimits(100000, 1000, 10000000);

        /// <summary>
        /// Query-string key that the monitor page reads for a user-agent lookup;
        /// MonitorParameterUserAgentObject adds the same key to the search form.
        /// </summary>
        private const string MonitorParameterUserAgent = "ua";
        private static readonly MonitorParameter MonitorParameterUserAgentObject = new MonitorParameter(MonitorParameterUserAgent, "User-Agent", MonitorParameter.DataType.String, default(string), 200);
        // time metrics
        private const string TimeIntervalKeyFindUserAgent = "find-user-agent";
        /// <summary>
        /// Recorded on every uncached lookup, with success meaning at least one of browser, device
        /// or OS matched a regex, and the lookup time from a stopwatch.
        /// </summary>
        private const string TimeIntervalKeyFindUserAgentDescription = "This measures the success rate of attempts to find user-agent-details data by a user-agent. The average is the time in msec to do the lookup.";
        /// <summary>
        /// Recorded only when a cleanup pass removes at least one entry, with the removed count as
        /// the value.
        /// </summary>
        private const string TimeIntervalKeyFindUserAgentCacheCleanup = "find-user-agent-cache-cleanup";
        private const string TimeIntervalKeyFindUserAgentCacheCleanupDescription = "This measures the #-of-expired cached user-agent-details data, when expired cached user-agent-details data is found.";
        private const string TimeIntervalKeyCacheCleanupSuffix = "-cache-cleanup";

        /// <summary>
        /// Captures the leading one to three digits of an OS version string: "14.2" yields "14",
        /// while "v14" does not match at all.
        /// </summary>
        private static readonly Regex RegexOSMajorVersion = new Regex(@"^(\d{1,3})", RegexOptions.Compiled);

        /// <summary>
        /// Set once by Init and never replaced, so Instance is null until Init has run.
        /// </summary>
        private static FeederGlimpseUserAgentDetailTypeJob _instance;
        /// <summary>
        /// Guards Init so that two threads cannot both create the singleton.
        /// </summary>
        private static readonly object _lockGlimpseUserAgentDetailType = new object();

        /// <summary>
        /// Fetched in Initialize; DoWorkWriting uses it to validate the feeder and to ship the
        /// written file.
        /// </summary>
        protected FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Fetched in Initialize and may be null, which is why every metric call goes through ?.
        /// </summary>
        private TimeIntervalMetricJob _timeIntervalMetricJob;
        // cached items
        private ConcurrentDictionary<string, UserAgentDetailsData> _dictionaryCacheUserAgentDetails;
        /// <summary>
        /// Entry count for the user-agent cache, which is created lazily on the first stored
        /// lookup. The size limit is checked against this counter rather than the dictionary's
        /// Count, and it is only changed through Interlocked.
        /// </summary>
        private int _countCachedUserAgentDetails;
        // modifiable
        private static int _maxCacheSize = ParameterMaxCacheSizeLimits.DefaultInt;
        /// <summary>
        /// Static, so a config change applies to every instance and is read at each cache store and
        /// each cleanup pass.
        /// </summary>
        private static int _maxSecsToCache = ParameterMaxCacheSecsLimits.DefaultInt;
        // regex definitions
        private object _lockContainers;
        /// <summary>
        /// The containers and id dictionaries are replaced together by UpdateContainers and read
        /// under _lockContainers. Browsers have a single container, while devices and OS each have
        /// separate web and mobile containers.
        /// </summary>
        private PrioritizedRegexGroupContainer _containerBrowsers;
        private PrioritizedRegexGroupContainer _containerMobileDevicesMobile;
        private PrioritizedRegexGroupContainer _containerMobileDevicesWeb;
        private PrioritizedRegexGroupContainer _containerOSMobile;
        private PrioritizedRegexGroupContainer _containerOSWeb;
        /// <summary>
        /// Id lookups per category; these stay null until the first UpdateContainers, and the Get
        /// methods return null until then.
        /// </summary>
        private Dictionary<byte, FeederGlimpseUserAgentDetailType> _dictionaryBrowsers;
        private Dictionary<byte, FeederGlimpseUserAgentDetailType> _dictionaryMobileBrands;
        private Dictionary<byte, FeederGlimpseUserAgentDetailType> _dictionaryMobileDevices;
        private Dictionary<byte, FeederGlimpseUserAgentDetailType> _dictionaryOS;

        // cleanup cached items internals
        private DateTime _previousCleanupTime;

        #endregion fields

        #region props

        /// <summary>
        /// Runs every 28800 seconds, which is 8 hours. Only instances that read the dictionary (no
        /// connection, or a connection with the dictionary) create the lock object and empty
        /// containers, so lookups have containers to copy before the first UpdateContainers.
        /// </summary>
        protected FeederGlimpseUserAgentDetailTypeJob(bool useConnection, bool useConnectionWithDictionary)
             : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            RunFrequencySec = 28800;
            IsCompressed = true;

            if (!useConnection || useConnectionWithDictionary)
            {
                // [out] containers
                _lockContainers = new object();
                _containerBrowsers = new PrioritizedRegexGroupContainer();
                _containerMobileDevicesMobile = new PrioritizedRegexGroupContainer();
                _containerMobileDevicesWeb = new PrioritizedRegexGroupContainer();
                _containerOSMobile = new PrioritizedRegexGroupContainer();
                _containerOSWeb = new PrioritizedRegexGroupContainer();
            }
        }

        public static FeederGlimpseUserAgentDetailTypeJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Interlocked.Add with 0 reads the counter atomically and leaves its value unchanged.
        /// </summary>
        public int CountCachedUserAgentDetails
        {
            get
            {
                return Interlocked.Add(ref _countCachedUserAgentDetails, 0);
            }
        }

        /// <summary>
        /// Exposes the base list that the feeder fills while writing or reading.
        /// </summary>
        public IList<FeederGlimpseUserAgentDetailType> ListData
        {
            get { return _list; }
        }

        public override string MonitorName
        {
            get
            {
                return "glimpse-user-agent-detail-type";
            }
        }

        /// <summary>
        /// Builds the standard id and name search help, then appends the note about the 'ua' lookup
        /// that this class adds.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                var acc = string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type " +
                    "possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                    FeederJobType);
                acc += "\r\n" +
                "Furthermore, you can search for a specific user-agent via the 'ua', to view which browser, operating-system, and mobile-device would be selected.";
                return acc;
            }
        }

        #endregion props

        #region publics

        /// <summary>
        /// The setters assign the static fields, so a new value takes effect for all instances at
        /// the next cache store or cleanup pass.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // IMPORTANT - keep constructor, AddParameters in sync!
            parameters.Add(new MivoRia.Common.Core.Configuration.IntConfigParameter(ParameterMaxCacheSecs, ParameterMaxCacheSecsDescription, ParameterMaxCacheSecsLimits,
                (x) => _maxSecsToCache = x));
            parameters.Add(new MivoRia.Common.Core.Configuration.IntConfigParameter(ParameterMaxCacheSize, ParameterMaxCacheSizeDescription, ParameterMaxCacheSizeLimits,
                (x) => _maxCacheSize = x));
        }

        /// <summary>
        /// Shorthand for an instance that does not use the connection-with-dictionary mode.
        /// </summary>
        public static FeederGlimpseUserAgentDetailTypeJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton and registers it with the monitor query service. A second call
        /// throws SingletonAlreadyInitializedException, even if it passes different flags.
        /// </summary>
        public static FeederGlimpseUserAgentDetailTypeJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockGlimpseUserAgentDetailType)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                _instance = new FeederGlimpseUserAgentDetailTypeJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }

        /// <summary>
        /// After the base work, instances without a connection prune the user-agent cache, at most
        /// once per _maxSecsToCache window.
        /// </summary>
        public override bool DoWork()
        {
            // invokes stuff in hierarchy
            var processResult = base.DoWork();

            // in writer instance only...
            if (!UseConnection)
            {
                var utcNow = DateTime.UtcNow;

                // Example with a 3600-second window: a pass runs at 10:00, is skipped at 10:30,
                // and runs again after 11:00. _previousCleanupTime starts at DateTime.MinValue, so
                // the first DoWork always runs a pass. An entry can therefore live for up to about
                // two windows: one cached at 10:05 survives the 11:00 pass and is removed by the
                // pass near 12:00.
                if (_previousCleanupTime < utcNow.AddSeconds(-_maxSecsToCache))
                {
                    _previousCleanupTime = utcNow;
                    CleanCachedItems(utcNow);
                }
            }

            return processResult;
        }

        /// <summary>
        /// Instances holding no dictionary fall back to the base page. Otherwise the parameters
        /// choose one of four views: a single item by a non-negative 'id', a classification of the
        /// 'ua' string, a name search, or the full listing.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // not reader, defer...
            if (UseConnection && !UseConnectionWithDictionary)
            {
                return base.GetMonitorResults(parameters, responseContext);
            }

            var resultsBody = new HtmlWriter();

            // jump to the MonitorFormat var so it is easy to modify
            var fmt = MonitorFormat.MonHTML;

            // try to get monitor item by id (long) otherwise get list by name (string)
            long id = 0;
            string userAgent = null;
            string idParameter;
            FeederGlimpseUserAgentDetailType monitorItem = null;
            List<FeederGlimpseUserAgentDetailType> listItemsByName = null;
            string titleParameter = null;
            bool useCache = true;
            if (parameters != null)
            {
                // An id that parses but has no item falls through to the 'ua' and name checks,
                // just as a missing id does.
                if (parameters.TryGetValue("id", out idParameter) &&
                    long.TryParse(idParameter, out id) &&
                    0 <= id)
                {
                    monitorItem = (FeederGlimpseUserAgentDetailType)GetMonitorItem(id);
                }

                if (monitorItem == null)
                {
                    // The name search runs only when no item matched by id and no 'ua' value was
                    // given.
                    parameters.TryGetValue(MonitorParameterUserAgent, out userAgent);
                    if (userAgent == null)
                    {
                        listItemsByName = GetListItemsByName(parameters, ref titleParameter);
                    }
                }
                else
                {
                    useCache = false;
                }
            }

            // Any specific view gets a title linking back to the main page, followed by ":id",
            // ":ua=value" or the name-search title; the plain listing shows only the monitor name.
            resultsBody.Append(MonitorQuerySingleton.GetMonitorResultsTitle(fmt,
                string.Format(CultureInfo.InvariantCulture, "{0}{1}",
                    monitorItem != null || userAgent != null || !string.IsNullOrEmpty(titleParameter) ? MonitorQuerySingleton.GetMonitorAnchor(this) : MonitorName,
                    monitorItem != null ? string.Format(CultureInfo.InvariantCulture, ":{0}", id) : (userAgent != null ? string.Format(CultureInfo.InvariantCulture, ":ua={0}", userAgent) : titleParameter ?? string.Empty))));

            if (monitorItem != null)
            {
                resultsBody.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(fmt, monitorItem));
            }
            else if (userAgent != null)
            {
                // Classifies into a fresh web record, so any field the lookup leaves alone stays
                // zero and is shown as blank below.
                var geographyIpRangeRecord = new MivoRia.Hawk.Common.BackEndDataObjects.RealUser.GlimpseDetailsRecord(AvailableMonitorType.Web);
                // Goes through the cache, so a cached user agent shows the regexes and inference
                // flags stored when it was first classified.
                PopulateUserAgentDetails(geographyIpRangeRecord, userAgent, out var matchingBrowserRegex, out var matchingMobileDeviceRegex, out var matchingOsRegex, out var hasInferredOs, out var hasInferredMobileDevice, useCache);

                // Zero ids and versions are rendered as &nbsp;. The mobile device version is
                // nullable and is shown only when it has a value.
                resultsBody
                    .Table().TableKeyValueHeader()
                    .TableKeyValueRecord("Browser-Major-Version", geographyIpRangeRecord.BrowserMajorVersion > 0 ? geographyIpRangeRecord.BrowserMajorVersion.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                    .TableKeyValueRecord("Browser-Type-ID", geographyIpRangeRecord.BrowserTypeId > 0 ? geographyIpRangeRecord.BrowserTypeId.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                    .TableKeyValueRecord("Mobile-Brand-Type-ID", geographyIpRangeRecord.MobileBrandTypeId > 0 ? geographyIpRangeRecord.MobileBrandTypeId.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                    .TableKeyValueRecord("Mobile-Device-Major-Version", geographyIpRangeRecord.MobileDeviceMajorVersion.HasValue ? geographyIpRangeRecord.MobileDeviceMajorVersion.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                    .TableKeyValueRecord("Mobile-Device-Type-ID", geographyIpRangeRecord.MobileDeviceTypeId > 0 ? geographyIpRangeRecord.MobileDeviceTypeId.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                    .TableKeyValueRecord("OS-Major-Version", geographyIpRangeRecord.OperatingSystemMajorVersion > 0 ? geographyIpRangeRecord.OperatingSystemMajorVersion.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                    .TableKeyValueRecord("OS-Type-ID", geographyIpRangeRecord.OperatingSystemTypeId > 0 ? geographyIpRangeRecord.OperatingSystemTypeId.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .TableEnd();

                // The explanation table appears only when a browser, device or OS id was set,
                // whether by a regex or by inference.
                var hasAny = geographyIpRangeRecord.BrowserTypeId > 0 || geographyIpRangeRecord.MobileDeviceTypeId > 0 || geographyIpRangeRecord.OperatingSystemTypeId > 0;
                if (hasAny)
                {
                    resultsBody.Br().Span("Explanation:").Br();

                    resultsBody.Table().Tr()
                        .Th("Detail-Type").Th("Detail-ID").Th("Detail-Name").Th("Matching-Regex")
                    .TrEnd();

                    // "not found" means the id has no entry in that category's dictionary. "no
                    // match" means no regex produced the value, which is the case for an id that
                    // was only inferred.
                    if (geographyIpRangeRecord.BrowserTypeId > 0)
                    {
                        resultsBody.Tr()
                            .Td("Browser").Td(geographyIpRangeRecord.BrowserTypeId)
                            .Td(GetBrowser(geographyIpRangeRecord.BrowserTypeId)?.DetailName ?? "not found")
                            .Td(matchingBrowserRegex?.ToString() ?? "no match").TrEnd();
                    }
                    if (geographyIpRangeRecord.MobileDeviceTypeId > 0)
                    {
                        var mobileDeviceTypeIdDescription = geographyIpRangeRecord.MobileDeviceTypeId.ToString();
                        // Marks a device id that InferUserAgentDetailsFromBrowser filled in from
                        // the browser's OS row rather than from a regex.
                        if (hasInferredMobileDevice)
                        {
                            mobileDeviceTypeIdDescription += " (inferred)";
                        }
                        resultsBody.Tr()
                            .Td("Mobile-Device").Td(mobileDeviceTypeIdDescription)
                            .Td(GetMobileDevice(geographyIpRangeRecord.MobileDeviceTypeId)?.DetailName ?? "not found")
                            .Td(matchingMobileDeviceRegex?.ToString() ?? "no match").TrEnd();
                    }
                    if (geographyIpRangeRecord.OperatingSystemTypeId > 0)
                    {
                        var operatingSystemTypeIdDescription = geographyIpRangeRecord.OperatingSystemTypeId.ToString();
                        // Marks an OS id taken from the browser's parent rather than from an OS
                        // regex.
                        if (hasInferredOs)
                        {
                            operatingSystemTypeIdDescription += " (inferred)";
                        }
                        resultsBody.Tr()
                            .Td("OS").Td(operatingSystemTypeIdDescription)
                            .Td(GetOperatingSystem(geographyIpRangeRecord.OperatingSystemTypeId)?.DetailName ?? "not found")
                            .Td(matchingOsRegex?.ToString() ?? "no match").TrEnd();
                    }

                    resultsBody.TableEnd();
                }
            }
            else if (listItemsByName != null)
            {
                resultsBody.Append(GetMonitorContent(fmt, listItemsByName.ToList()));
            }
            else
            {
                resultsBody.Append(GetMonitorContent(fmt));
            }

            resultsBody.BodyEndHtmlEnd();
            return resultsBody.ToString();
        }

        /// <summary>
        /// Both singletons are looked up before base.Initialize, so the fields are already set
        /// while base initialization runs.
        /// </summary>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            // invoke last
            base.Initialize();
        }

        #endregion publics

        #region protects & privates

        // **
        // ** feeder overrides below
        // **
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header carries the detail type's current version so that readers can check file
            // compatibility.
            return new BaseFileHeader(FeederGlimpseUserAgentDetailType.CurrentVersionValue);
        }

        /// <summary>
        /// Returns false without writing when feeder validation fails. After a successful write, it
        /// sends the file to the real-user log servers and partition updater services, provided the
        /// machine job exists.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            // verify feeder, otherwise quit
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // invoke writing...
            var result = base.DoWorkWriting();
            if (result)
            {
                if (_feederMachineJob != null)
                {
                    _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, 
                        FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
                }
            }
            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log);
            FeederGlimpseUserAgentDetailType item;
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            var tbl = context.GlimpseUserAgentDetailType;

            IQueryable<GlimpseUserAgentDetailType> query;
            // A full load is forced until the first feed completes, and again whenever the base
            // schedule says a full feed is due.
            var doFull = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            var max = DateTime.MinValue;

            if (!doFull)
            {
                // should be less expensive, asking for count is fastest...
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    // The count covers rows of any status, so a row being deactivated also
                    // triggers a reload. Any change at all reloads the whole table rather than
                    // applying deltas. While MaxChangeDateUtc is still MinValue and no full feed
                    // is due, nothing is queried.
                    query = tbl.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    doFull = 0 < query.Count();
                }
            }

            if (doFull)
            {
                // Loads only rows with StatusTypeId 0, ordered by category, then order number,
                // then detail id.
                query = tbl.Where(c => c.StatusTypeId == 0).OrderBy(c => c.DetailCategoryId).ThenBy(c => c.OrderNumber).ThenBy(c => c.DetailId);
                foreach (var r in query)
                {
                    // Tracks the newest change date so the next incremental count starts after it.
                    // If no rows come back, MaxChangeDateUtc is set to MinValue.
                    if (r.ChangeDate > max)
                    {
                        max = r.ChangeDate;
                    }

                    item = new FeederGlimpseUserAgentDetailType(r);

                    Add(item);
                }

                MaxChangeDateUtc = max;

                // Logs the list size as the timer's count, only when a full load ran.
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        /// <summary>
        /// After a successful read, dictionary-holding instances rebuild the containers from the
        /// fresh dictionary. A failed read leaves the previous containers in place.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var result = base.DoWorkReading();
            if (result)
            {
                if (!UseConnection || UseConnectionWithDictionary)
                {
                    UpdateContainers();
                }
            }
            return result;
        }

        /// <summary>
        /// Narrows the monitor's long id to int for the dictionary indexer.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Adds the 'ua' field to the monitor search form next to the standard id and name fields.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameterUserAgentObject.CreateTableRecordForSearchOnClick();
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseUserAgentDetailType> dictionary)
        {
            // The base call installs the dictionary first, so that UpdateContainers reads the new
            // entries.
            base.SetDictionaryForUnitTest(dictionary);
            // must call after base for internal privacy
            UpdateContainers();
        }

        /// <summary>
        /// Builds a complete new set of containers and id dictionaries from the feeder dictionary,
        /// then publishes them in one swap. Building happens outside _lockContainers, so lookups
        /// keep using the old set until the swap.
        /// </summary>
        private void UpdateContainers()
        {
            var timer = new LoggerTimer(Log);
            // reset new containers...
            var newContainerBrowsers = new PrioritizedRegexGroupContainer();
            var newContainerMobileDevicesMobile = new PrioritizedRegexGroupContainer();
            var newContainerMobileDevicesWeb = new PrioritizedRegexGroupContainer();
            var newContainerOSMobile = new PrioritizedRegexGroupContainer();
            var newContainerOSWeb = new PrioritizedRegexGroupContainer();
            FeederGlimpseUserAgentDetailType item;
            // Keys are bytes, so each category holds at most 256 ids; the capacities only presize
            // the dictionaries.
            Dictionary<byte, FeederGlimpseUserAgentDetailType> newDictBrowsers = new Dictionary<byte, FeederGlimpseUserAgentDetailType>(255);
            Dictionary<byte, FeederGlimpseUserAgentDetailType> newDictMobileBrands = new Dictionary<byte, FeederGlimpseUserAgentDetailType>(51);
            Dictionary<byte, FeederGlimpseUserAgentDetailType> newDictMobileDevices = new Dictionary<byte, FeederGlimpseUserAgentDetailType>(131);
            Dictionary<byte, FeederGlimpseUserAgentDetailType> newDictOS = new Dictionary<byte, FeederGlimpseUserAgentDetailType>(131);
            // Reads the dictionary under the base lock so that a concurrent feeder update cannot
            // change it mid-iteration. If the dictionary is null, empty containers still replace
            // the old ones.
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (var pair in _dictionary)
                    {
                        item = pair.Value;

                        // Categories without a case are skipped. When two items share a DetailId,
                        // the later one wins in the id dictionary, but both stay in the regex
                        // container.
                        switch ((AvailableGlimpseUserAgentDetailCategory)item.CategoryId)
                        {
                            case AvailableGlimpseUserAgentDetailCategory.Browser:
                                newContainerBrowsers.Add(item);
                                newDictBrowsers[item.DetailId] = item;
                                break;
                            // Mobile brands get no regex container. They are only looked up by id,
                            // because a device row's ParentDetailId supplies the brand.
                            case AvailableGlimpseUserAgentDetailCategory.MobileBrand:
                                newDictMobileBrands[item.DetailId] = item;
                                break;
                            case AvailableGlimpseUserAgentDetailCategory.MobileDevice:
                                // The site-type flags place an item in the web container, the
                                // mobile container, both or neither; it goes into the id
                                // dictionary in every case.
                                if (item.IsGlimpseSiteTypeWeb)
                                {
                                    newContainerMobileDevicesWeb.Add(item);
                                }
                                if (item.IsGlimpseSiteTypeMobile)
                                {
                                    newContainerMobileDevicesMobile.Add(item);
                                }
                                newDictMobileDevices[item.DetailId] = item;
                                break;
                            case AvailableGlimpseUserAgentDetailCategory.OperatingSystem:
                                if (item.IsGlimpseSiteTypeWeb)
                                {
                                    newContainerOSWeb.Add(item);
                                }
                                if (item.IsGlimpseSiteTypeMobile)
                                {
                                    newContainerOSMobile.Add(item);
                                }
                                newDictOS[item.DetailId] = item;
                                break;
                        }
                    }
                }
            }

            // Counts the distinct ids across the four dictionaries, not the container entries.
            timer.Counter = newDictBrowsers.Count + newDictMobileBrands.Count + newDictMobileDevices.Count + newDictOS.Count;

            // update fields with new containers...
            lock (_lockContainers)
            {
                // Lookups copy these references under the same lock, so each call sees either the
                // whole old set or the whole new set, never a mix.
                _containerBrowsers = newContainerBrowsers;
                _containerMobileDevicesMobile = newContainerMobileDevicesMobile;
                _containerMobileDevicesWeb = newContainerMobileDevicesWeb;
                _containerOSMobile = newContainerOSMobile;
                _containerOSWeb = newContainerOSWeb;
                _dictionaryBrowsers = newDictBrowsers;
                _dictionaryMobileBrands = newDictMobileBrands;
                _dictionaryMobileDevices = newDictMobileDevices;
                _dictionaryOS = newDictOS;
            }

            timer.Stop();
        }

        #endregion protects & privates

        #region FeederGlimpseUserAgentDetailType queries

        /// <summary>
        /// Returns null when the id is unknown or when UpdateContainers has not yet built the
        /// dictionaries.
        /// </summary>
        public FeederGlimpseUserAgentDetailType GetBrowser(byte id)
        {
            FeederGlimpseUserAgentDetailType entry = null;
            lock (_lockContainers)
            {
                _dictionaryBrowsers?.TryGetValue(id, out entry);
            }
            return entry;
        }

        public FeederGlimpseUserAgentDetailType GetMobileBrand(byte id)
        {
            FeederGlimpseUserAgentDetailType entry = null;
            lock (_lockContainers)
            {
                _dictionaryMobileBrands?.TryGetValue(id, out entry);
            }
            return entry;
        }

        public FeederGlimpseUserAgentDetailType GetMobileDevice(byte id)
        {
            FeederGlimpseUserAgentDetailType entry = null;
            lock (_lockContainers)
            {
                _dictionaryMobileDevices?.TryGetValue(id, out entry);
            }
            return entry;
        }

        public FeederGlimpseUserAgentDetailType GetOperatingSystem(byte id)
        {
            FeederGlimpseUserAgentDetailType entry = null;
            lock (_lockContainers)
            {
                _dictionaryOS?.TryGetValue(id, out entry);
            }
            return entry;
        }

        #endregion FeederGlimpseUserAgentDetailType queries

        #region user agent queries

        /// <summary>
        /// A missing or empty user agent leaves the record untouched. It also keeps a null key away
        /// from ConcurrentDictionary.TryGetValue, which throws ArgumentNullException on a null key.
        /// </summary>
        public void PopulateUserAgentDetails(GlimpseDetailsRecord record, IHttpRequestAdapter request)
        {
            var userAgent = request.UserAgent;
            if (string.IsNullOrEmpty(userAgent))
            {
                return;
            }

            PopulateUserAgentDetails(record, userAgent);
        }

        /// <summary>
        /// For callers that need only the record; the explanation outputs are discarded.
        /// </summary>
        public void PopulateUserAgentDetails(GlimpseDetailsRecord record, string userAgent)
        {
            // placeholders
            // ReSharper disable NotAccessedVariable
            Regex matchingBrowserRegexIgnored, matchingMobileDeviceRegexIgnored, matchingOsRegexIgnored;
            bool hasInferredOsIgnored;
            bool hasInferredMobileDeviceIgnored;
            // ReSharper restore NotAccessedVariable
            PopulateUserAgentDetails(record, userAgent,
                out matchingBrowserRegexIgnored, out matchingMobileDeviceRegexIgnored, out matchingOsRegexIgnored, out hasInferredOsIgnored, out hasInferredMobileDeviceIgnored);
        }


        /// <summary>
        /// Fills browser, device and OS ids and versions on the record for a user agent, returning
        /// which regexes matched and whether the OS or device was inferred. Results come from the
        /// per-string cache when possible; otherwise the regexes run, inference follows, a metric
        /// is recorded, and the result is cached while there is room.
        /// </summary>
        public void PopulateUserAgentDetails(GlimpseDetailsRecord record, string userAgent,
            out Regex matchingBrowserRegex, out Regex matchingMobileDeviceRegex, out Regex matchingOsRegex, out bool hasInferredOs, out bool hasInferredMobileDevice,
            bool useCache = true)
        {
            UserAgentDetailsData userAgentDetailsData = null;
            // A cache hit skips the regexes, the inference and the metric entirely.
            if (useCache && (_dictionaryCacheUserAgentDetails?.TryGetValue(userAgent, out userAgentDetailsData) ?? false))
            {
                // CopyTo overwrites all six byte fields, even with zeros, and sets the device
                // version only when it is non-zero.
                userAgentDetailsData.CopyTo(record);
                matchingBrowserRegex = userAgentDetailsData.MatchingBrowserRegex;
                matchingMobileDeviceRegex = userAgentDetailsData.MatchingMobileDeviceRegex;
                matchingOsRegex = userAgentDetailsData.MatchingOsRegex;
                hasInferredOs = userAgentDetailsData.HasInferredOs;
                hasInferredMobileDevice = userAgentDetailsData.HasInferredMobileDevice;
                return;
            }

            // *not* found in cache...
            hasInferredOs = hasInferredMobileDevice = false;

            // lookup in detail container... cached
            PrioritizedRegexGroupContainer containerBrowsers, containerMobileDevicesWeb, containerOsWeb;
            Dictionary<byte, FeederGlimpseUserAgentDetailType> dictionaryMobileDevices, dictionaryOs;
            var sw = new StopWatch(true);
            var found = false;

            // References are copied under the lock and matched outside it, so slow regex work
            // never blocks UpdateContainers, and a swap during this call does not affect it.
            lock (_lockContainers)
            {
                containerBrowsers = _containerBrowsers;
                containerMobileDevicesWeb = _containerMobileDevicesWeb;
                containerOsWeb = _containerOSWeb;
                dictionaryMobileDevices = _dictionaryMobileDevices;
                dictionaryOs = _dictionaryOS;
            }

            string matchedCaptureGroups = null;
            FeederGlimpseUserAgentDetailType detailTypeBrowser = null;
            // The captured text must parse as a byte: "120" becomes 120, while "300" or "12.0"
            // fail and leave the record's version as it was.
            if (containerBrowsers.IsMatch(userAgent, ref matchedCaptureGroups, ref detailTypeBrowser, out matchingBrowserRegex))
            {
                found = true;
                record.BrowserTypeId = detailTypeBrowser.DetailId;
                if (!string.IsNullOrEmpty(matchedCaptureGroups) && byte.TryParse(matchedCaptureGroups, out var versionParsed))
                {
                    record.BrowserMajorVersion = versionParsed;
                }
            }

            FeederGlimpseUserAgentDetailType detailTypeDevice = null;
            // Only the web containers are used here; the mobile ones serve
            // PopulateMobileApplicationDetails. The brand comes from the device row's
            // ParentDetailId, and the version parses as ushort, so values up to 65535 are kept.
            if (containerMobileDevicesWeb.IsMatch(userAgent, ref matchedCaptureGroups, ref detailTypeDevice, out matchingMobileDeviceRegex))
            {
                found = true;
                record.MobileBrandTypeId = detailTypeDevice.ParentDetailId;
                record.MobileDeviceTypeId = detailTypeDevice.DetailId;
                if (!string.IsNullOrEmpty(matchedCaptureGroups) && ushort.TryParse(matchedCaptureGroups, out var versionParsed))
                {
                    record.MobileDeviceMajorVersion = versionParsed;
                }
            }

            // OS versions parse as byte, like browser versions.
            if (containerOsWeb.IsMatch(userAgent, ref matchedCaptureGroups, ref detailTypeDevice, out matchingOsRegex))
            {
                found = true;
                record.OperatingSystemTypeId = detailTypeDevice.DetailId;
                if (!string.IsNullOrEmpty(matchedCaptureGroups) && byte.TryParse(matchedCaptureGroups, out var versionParsed))
                {
                    record.OperatingSystemMajorVersion = versionParsed;
                }
            }

            // Inference follows the browser's parent links, so it runs only when a browser regex
            // matched.
            if (detailTypeBrowser != null)
            {
                // infer other detail ids if any missing
                InferUserAgentDetailsFromBrowser(record, detailTypeBrowser, dictionaryMobileDevices, dictionaryOs,
                    out hasInferredOs, out hasInferredMobileDevice);
            }

            // found reflects regex matches only; values filled by inference do not count toward
            // success.
            _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyFindUserAgent, DateTime.UtcNow, 0, found, sw.Stop(), false, null, null, TimeIntervalKeyFindUserAgentDescription);

            // cache it, only if wanting to use cache and not a duplicate
            if (useCache)
            {
                if (_dictionaryCacheUserAgentDetails == null)
                {
                    // Created on the first store, with the processor count as concurrency level
                    // and an initial capacity of twice the size limit plus one.
                    _dictionaryCacheUserAgentDetails = new ConcurrentDictionary<string, UserAgentDetailsData>(Environment.ProcessorCount, (_maxCacheSize * 2) + 1);
                }

                // Once the limit is reached, new user agents are classified on every call but not
                // stored until cleanup removes expired entries. Stored entries also stay after
                // UpdateContainers swaps in new definitions, until they expire.
                if (CountCachedUserAgentDetails < _maxCacheSize)
                {
                    var geographyDetailsDataNew = new UserAgentDetailsData
                    {
                        MatchingBrowserRegex = matchingBrowserRegex,
                        MatchingMobileDeviceRegex = matchingMobileDeviceRegex,
                        MatchingOsRegex = matchingOsRegex,
                        HasInferredOs = hasInferredOs,
                        HasInferredMobileDevice = hasInferredMobileDevice,
                        StartCacheTimestamp = DateTime.UtcNow
                    };
                    // CopyFrom takes the record's final values, so any value the record already
                    // held before this call is cached as well.
                    geographyDetailsDataNew.CopyFrom(record);
                    // TryAdd returns false when another thread stored the same user agent first,
                    // and the counter then stays unchanged.
                    if (_dictionaryCacheUserAgentDetails.TryAdd(userAgent, geographyDetailsDataNew))
                    {
                        Interlocked.Increment(ref _countCachedUserAgentDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Classifies mobile application data through the mobile-only containers. There is no
        /// cache, no inference and no metric on this path. It returns early when ApplicationData is
        /// missing or when both the device and OS strings are empty.
        /// </summary>
        public void PopulateMobileApplicationDetails(GlimpseMobileRecord record)
        {
            var data = record.ApplicationData;
            if (data == null)
            {
                return;
            }

            var mobileDeviceTypeJson = data.MobileDeviceTypeJson;
            var operatingSystemTypeJson = data.OperatingSystemTypeJson;
            var operatingSystemVersionJson = data.OperatingSystemVersionJson;
            var hasMobileDevice = !string.IsNullOrEmpty(mobileDeviceTypeJson);
            var hasOs = !string.IsNullOrEmpty(operatingSystemTypeJson);
            if (!hasMobileDevice && !hasOs)
            {
                return;
            }

            // lookup in detail container... cached
            PrioritizedRegexGroupContainer containerMobileDevicesMobile, containerOsMobile;
            lock (_lockContainers)
            {
                containerMobileDevicesMobile = _containerMobileDevicesMobile;
                containerOsMobile = _containerOSMobile;
            }

            string matchedCaptureGroups = null;
            FeederGlimpseUserAgentDetailType row = null;

            Regex matchingRegex; // ignored
            // The device string is checked only when present; the brand comes from the row's
            // ParentDetailId, and the version is a ushort from the capture.
            if (hasMobileDevice && containerMobileDevicesMobile.IsMatch(mobileDeviceTypeJson, ref matchedCaptureGroups, ref row, out matchingRegex))
            {
                data.MobileBrandTypeId = row.ParentDetailId;
                data.MobileDeviceTypeId = row.DetailId;
                if (!string.IsNullOrEmpty(matchedCaptureGroups) && ushort.TryParse(matchedCaptureGroups, out var versionOsParsed))
                {
                    data.MobileDeviceMajorVersion = versionOsParsed;
                }
            }
            // The OS version comes from the separate version string instead of the regex capture,
            // and is set only when the OS type matched.
            if (hasOs && containerOsMobile.IsMatch(operatingSystemTypeJson, ref matchedCaptureGroups, ref row, out matchingRegex))
            {
                data.OperatingSystemTypeId = row.DetailId;
                if (!string.IsNullOrEmpty(operatingSystemVersionJson))
                {
                    // takes first number expression, with max of 3 digits, from os version, if any...
                    var matchTypeId = RegexOSMajorVersion.Match(operatingSystemVersionJson);
                    // "14.2.1" yields "14", giving 14. "300.1" yields "300", which fails the byte
                    // parse and leaves the version unchanged. "beta 14" does not match.
                    if (matchTypeId.Success && byte.TryParse(matchTypeId.Groups[1].ToString(), out var versionOsParsed))
                    {
                        data.OperatingSystemMajorVersion = versionOsParsed;
                    }
                }
            }
        }

        // *cannot lock, due to concurrency conflicts in dictionary...*
        private void CleanCachedItems(DateTime utcNow)
        {
            // Entries stamped before now minus the window are removed. With 3600 seconds and now
            // at 12:00, anything cached before 11:00 goes.
            var min = utcNow.AddSeconds(-_maxSecsToCache);
            var cleanUpCount = 0;
            if (_dictionaryCacheUserAgentDetails != null)
            {
                // ConcurrentDictionary enumeration tolerates concurrent adds and removes, so
                // lookups keep storing entries during the sweep; entries added meanwhile may or
                // may not be visited.
                foreach (var pair in _dictionaryCacheUserAgentDetails)
                {
                    // time limit reached?
                    if (min > pair.Value.StartCacheTimestamp)
                    {
                        // TryRemove succeeds for only one caller per entry, so the counter is
                        // decremented once for each entry actually removed.
                        if (_dictionaryCacheUserAgentDetails.TryRemove(pair.Key, out var value))
                        {
                            Interlocked.Decrement(ref _countCachedUserAgentDetails);
                            cleanUpCount++;
                        }
                    }
                }

                if (0 < cleanUpCount)
                {
                    _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyFindUserAgentCacheCleanup, utcNow, 0, true, cleanUpCount, false, null, null, TimeIntervalKeyFindUserAgentCacheCleanupDescription);
                }
            }
        }

        #endregion user agent queries

        #region inference support

        /// <summary>
        /// Fills a missing OS from the browser row and a missing device from that OS row, reporting
        /// which of the two were inferred. Example: the browser's ParentCategoryId is
        /// OperatingSystem with ParentDetailId 5, and the record's OS is 0, so OS becomes 5. OS row
        /// 5 has ParentCategoryId MobileDevice and ParentDetailId 12, so the device becomes 12.
        /// Device row 12's ParentDetailId 4 becomes the brand.
        /// </summary>
        private void InferUserAgentDetailsFromBrowser(GlimpseDetailsRecord record, FeederGlimpseUserAgentDetailType detailTypeBrowser,
            Dictionary<byte, FeederGlimpseUserAgentDetailType> dictionaryMobileDevices, Dictionary<byte, FeederGlimpseUserAgentDetailType> dictionaryOs,
            out bool hasInferredOs, out bool hasInferredMobileDevice)
        {
            hasInferredOs = hasInferredMobileDevice = false;
            var operatingSystemTypeId = detailTypeBrowser.ParentDetailId;
            // A parent id of 0, or a parent in another category, means the browser implies no OS,
            // and nothing is inferred.
            if (operatingSystemTypeId != 0 && detailTypeBrowser.ParentCategoryId == (byte)AvailableGlimpseUserAgentDetailCategory.OperatingSystem)
            {
                if (record.OperatingSystemTypeId == 0)
                {
                    record.OperatingSystemTypeId = operatingSystemTypeId;
                    hasInferredOs = true;
                }
                if (record.MobileDeviceTypeId == 0)
                {
                    // Looks up the browser's parent OS even when an OS regex already set a
                    // different OS on the record.
                    dictionaryOs.TryGetValue(operatingSystemTypeId, out var browserOsRow);
                    var mobileDeviceTypeId = browserOsRow?.ParentDetailId ?? 0;
                    if (mobileDeviceTypeId != 0 && browserOsRow.ParentCategoryId == (byte)AvailableGlimpseUserAgentDetailCategory.MobileDevice)
                    {
                        dictionaryMobileDevices.TryGetValue(mobileDeviceTypeId, out var mobileDeviceRow);
                        record.MobileDeviceTypeId = mobileDeviceTypeId;
                        // The brand becomes 0 when the device id has no row in the device
                        // dictionary.
                        record.MobileBrandTypeId = mobileDeviceRow?.ParentDetailId ?? 0;
                        hasInferredMobileDevice = true;
                    }
                }
            }
        }

        #endregion inference support

        #region cached data

        /// <summary>
        /// Cache value for one user-agent string: the seven detail values copied to and from a
        /// GlimpseDetailsRecord, plus the matching regexes, inference flags and the timestamp that
        /// cleanup compares.
        /// </summary>
        public class UserAgentDetailsData
        {
            #region fields
            /// <summary>
            /// Ids and most versions fit a byte; only the mobile device version is a ushort.
            /// </summary>
            private byte _browserMajorVersion;
            private byte _browserTypeId;
            private byte _mobileBrandTypeId;
            private byte _mobileDeviceTypeId;
            private byte _osMajorVersion;
            private byte _osTypeId;
            private ushort _mobileDeviceMajorVersion;
            #endregion fields

            #region props
            public byte BrowserTypeId
            {
                get
                {
                    return _browserTypeId;
                }
                set
                {
                    _browserTypeId = value;
                }
            }

            public byte BrowserMajorVersion
            {
                get
                {
                    return _browserMajorVersion;
                }

                set
                {
                    _browserMajorVersion = value;
                }
            }

            /// <summary>
            /// Folds the seven detail values into one byte with ApplyChecksum and formats it as two
            /// uppercase hex digits, so 10 becomes "0A".
            /// </summary>
            public string Checksum
            {
                get
                {
                    byte checksum = 0;
                    FeederGeographyIpRangeFlyweight.ApplyChecksum(ref checksum, _browserTypeId, _browserMajorVersion, _osTypeId, _osMajorVersion,
                        _mobileBrandTypeId, _mobileDeviceTypeId, _mobileDeviceMajorVersion);
                    return checksum.ToString("X2", CultureInfo.InvariantCulture);
                }
            }

            /// <summary>
            /// True only when all seven detail values are zero; the regexes, flags and timestamp
            /// are not considered.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return _browserTypeId == 0 && _browserMajorVersion == 0 &&
                        _osTypeId == 0 && _osMajorVersion == 0 &&
                        _mobileBrandTypeId == 0 && _mobileDeviceTypeId == 0 && _mobileDeviceMajorVersion == 0;
                }
            }

            public byte MobileBrandTypeId
            {
                get
                {
                    return _mobileBrandTypeId;
                }

                set
                {
                    _mobileBrandTypeId = value;
                }
            }

            public ushort MobileDeviceMajorVersion
            {
                get
                {
                    return _mobileDeviceMajorVersion;
                }

                set
                {
                    _mobileDeviceMajorVersion = value;
                }
            }

            public byte MobileDeviceTypeId
            {
                get
                {
                    return _mobileDeviceTypeId;
                }

                set
                {
                    _mobileDeviceTypeId = value;
                }
            }

            public byte OperatingSystemMajorVersion
            {
                get
                {
                    return _osMajorVersion;
                }

                set
                {
                    _osMajorVersion = value;
                }
            }

            public byte OperatingSystemTypeId
            {
                get
                {
                    return _osTypeId;
                }

                set
                {
                    _osTypeId = value;
                }
            }
            #endregion props

            #region cached props
            /// <summary>
            /// A regex is null when no match produced that detail, including when the value was
            /// inferred.
            /// </summary>
            public Regex MatchingBrowserRegex { get; set; }
            public Regex MatchingMobileDeviceRegex { get; set; }
            public Regex MatchingOsRegex { get; set; }
            public bool HasInferredOs { get; set; }
            public bool HasInferredMobileDevice { get; set; }
            /// <summary>
            /// Set when the entry is stored; CleanCachedItems removes the entry once this falls
            /// before now minus the window.
            /// </summary>
            public DateTime StartCacheTimestamp { get; set; }
            #endregion cached props

            #region protobuf-net
            public UserAgentDetailsData()
            {
            }

            /// <summary>
            /// The parameters put the mobile values before the OS values, unlike the field order
            /// used in ToString.
            /// </summary>
            public UserAgentDetailsData(byte browserTypeId, byte browserMajorVersion, byte mobileBrandTypeId, byte mobileDeviceTypeId, ushort mobileDeviceMajorVersion, byte osTypeId,
                    byte osMajorVersion)
            {
                _browserTypeId = browserTypeId;
                _browserMajorVersion = browserMajorVersion;
                _mobileBrandTypeId = mobileBrandTypeId;
                _mobileDeviceTypeId = mobileDeviceTypeId;
                _mobileDeviceMajorVersion = mobileDeviceMajorVersion;
                _osTypeId = osTypeId;
                _osMajorVersion = osMajorVersion;
            }
            #endregion protobuf-net

            #region methods
            /// <summary>
            /// Produces the checksum, then the browser, OS and mobile values, comma-separated in
            /// that order.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7}",
                    Checksum, _browserTypeId, _browserMajorVersion,
                    _osTypeId, _osMajorVersion,
                    _mobileBrandTypeId, _mobileDeviceTypeId, _mobileDeviceMajorVersion);

                return sb.ToString();
            }

            public void CopyTo(GlimpseDetailsRecord record)
            {
                record.BrowserTypeId = _browserTypeId;
                record.BrowserMajorVersion = _browserMajorVersion;
                record.OperatingSystemTypeId = _osTypeId;
                record.OperatingSystemMajorVersion = _osMajorVersion;
                record.MobileBrandTypeId = _mobileBrandTypeId;
                record.MobileDeviceTypeId = _mobileDeviceTypeId;
                // The record's device version is nullable, and zero stands for none. For example,
                // null becomes 0 in CopyFrom and then leaves the record's value unchanged in
                // CopyTo.
                if (0 < _mobileDeviceMajorVersion)
                {
                    record.MobileDeviceMajorVersion = _mobileDeviceMajorVersion;
                }
            }

            public void CopyFrom(GlimpseDetailsRecord record)
            {
                _browserTypeId = record.BrowserTypeId;
                _browserMajorVersion = record.BrowserMajorVersion;
                _osTypeId = record.OperatingSystemTypeId;
                _osMajorVersion = record.OperatingSystemMajorVersion;
                _mobileBrandTypeId = record.MobileBrandTypeId;
                _mobileDeviceTypeId = record.MobileDeviceTypeId;
                // A missing version on the record is stored as 0.
                _mobileDeviceMajorVersion = record.MobileDeviceMajorVersion ?? 0;
            }

            /// <summary>
            /// Resets only the seven detail values; the regexes, inference flags and timestamp keep
            /// their values.
            /// </summary>
            public void Clear()
            {
                _browserMajorVersion = 0;
                _browserTypeId = 0;
                _mobileBrandTypeId = 0;
                _mobileDeviceMajorVersion = 0;
                _mobileDeviceTypeId = 0;
                _osMajorVersion = 0;
                _osTypeId = 0;
            }
            #endregion methods
        }

        #endregion cached data
    }
}
