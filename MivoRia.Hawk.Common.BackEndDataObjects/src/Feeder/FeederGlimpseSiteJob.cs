/*
 * Builds and serves the glimpse-site feed. On the writing side it loads sonar default apps and
 * glimpse sites from the Hawk database in delta or full mode, attaches their packages, page
 * groups, variations, insight elements, data views, content zones, push endpoints, scheduled
 * targeting and benchmark flags, then writes a compressed feed file and sends it on. On the
 * reading side it rebuilds lookup maps by client, division, partition and sonar group, caches
 * header-sourced insight elements, keeps an index from sonar-group targets to endpoint
 * scheduled-test sites, and publishes a page-views-per-session snapshot. Static settings are
 * filled by the callbacks that AddParameters registers, and Initialize copies the feed-timing ones
 * into the single instance that Init creates. Request-time helpers map referrer URLs to sites
 * through a two-way URL cache and hand scheduled tests to devices in rotating order, with separate
 * locks for the dictionary, the URL cache, the targeting index and the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Database;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The base dictionary is keyed by site Id. FindMatchingSite returns the dictionary key as the
    /// site id, and GetMonitorItem narrows the monitor's long id to this int key.
    /// </summary>
    public class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
    {
        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederGlimpseSiteJob";

        /// <summary>
        /// Prefix or infix for most parameter names built below. For example, it turns
        /// "CustomUrlTruncationTimeout" into "GlimpseSiteCustomUrlTruncationTimeout" and
        /// "LastDeltaFeed{0}Utc" into "LastDeltaFeedGlimpseSiteUtc".
        /// </summary>
        private const string FeederJobType = "GlimpseSite";

        /// <summary>
        /// Used twice: the static constructor parses it so the version property has a value before
        /// configuration loads, and AddParameters registers it as the string parameter's default.
        /// </summary>
        public const string ParameterJavaScriptProviderWithTestTimeVersionDefault = "4.0.13";

        /// <summary>
        /// Resolves to "GlimpseSiteCustomUrlTruncationTimeout". Its value is stored in
        /// CustomUrlTruncationTimeoutMSecs and limited to 0 to 1000 ms by
        /// ParameterCustomUrlTruncationTimeoutMSecsLimits.
        /// </summary>
        private const string ParameterCustomUrlTruncationTimeoutMSecs = FeederJobType + "CustomUrlTruncationTimeout";
        private const string ParameterCustomUrlTruncationTimeoutMSecsDescription =
            "This specifies the number of mSecs before a custom URL truncation regex will timeout.\r\n" +
            "If set to zero, then no timeout will be used.";

        /// <summary>
        /// Resolves to "GlimpseSitePackageBillingFrequencyMins". The value lands in
        /// BillingCalculationFrequencyMinutes, which UpdateBilling compares against the time since
        /// its last run.
        /// </summary>
        private const string ParameterPackageBillingFrequencyMins = FeederJobType + "PackageBillingFrequencyMins";
        private const string ParameterPackageBillingFrequencyMinsDescription =
            "This specifies the frequency in minutes for calculating billing for glimpse site packages.\r\n" +
            "The default is 30 minutes. The frequency will be ignored for the first feed of each day.";

        /// <summary>
        /// The ".gz" name goes with IsCompressed and the compressed header that the constructor
        /// sets up. All three describe the same file.
        /// </summary>
        private const string FeederFileName = "feeder_glimpse_site.dat.gz";

        /// <summary>
        /// Monitor query key for the division filter in GetCustomMonitorResults.
        /// CreateAdditionalTableRecordsForSearchOnClick adds it to the search form on every
        /// process.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";

        /// <summary>
        /// Query keys checked in this order by GetMonitorResults. "cache" takes a site id, "all"
        /// and "est" only match the value "1". They are listed in the search form only on Host
        /// processes.
        /// </summary>
        private const string MonitorParameterCache = "cache";
        private const string MonitorParameterCacheAll = "all";
        private const string MonitorParameterEndpointScheduledTests = "est";
        /// <summary>
        /// Query key for the sonar-group filter. GetCustomMonitorResults uses it only when no
        /// positive division id was given.
        /// </summary>
        private const string MonitorParameterSonarGroupId = "g";
        /// <summary>
        /// Composes to "gc". GetMonitorResults parses its value as a sonar group id and shows that
        /// group's configuration and targeting.
        /// </summary>
        public const string MonitorParameterSonarGroupIdConfiguration = MonitorParameterSonarGroupId + "c";

        /// <summary>
        /// Minimum initial capacities for the client, division and partition maps in
        /// UpdateDictionaries. Each map starts at the larger of this floor and the previous build's
        /// count.
        /// </summary>
        private const int AllDivisionsDefault = 101;
        private const int AllClientsDefault = 101;
        private const int AllPartitionsDefault = 7;

        /// <summary>
        /// Initial capacities in UpdateEndpointScheduledTestTargeting. The site snapshot grows from
        /// the previous count when that is larger, while the targeting map uses this value once,
        /// when it is first created.
        /// </summary>
        private const int DefaultCapacityEndpointScheduledTests = 1001;
        private const int DefaultCapacityEndpointScheduledTestsTargeting = 1001;

        /// <summary>
        /// Floor for the division-to-sonar-group map capacity. The other term is 1 + 2 × the
        /// previous build's division count.
        /// </summary>
        private const int SonarDivisionsDefault = 101;

        /// <summary>
        /// UpdateDictionaries sizes the sonar-group map as ceil(sites × 0.2), clamped to
        /// 101..10001. For 5000 sites that is 1000. For 100 sites, 20 becomes 101. For 100000
        /// sites, 20000 becomes 10001.
        /// </summary>
        private const int SonarGroupDictionarySizeMax = 10001;
        private const int SonarGroupDictionarySizeMin = 101;
        private const double SonarToNonSonarRatio = 0.2;

        /// <summary>
        /// Kept from AddParameters so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can
        /// write resume state back by parameter name. Those names exist only when AddParameters ran
        /// with isHost false.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Written by parameter callbacks before any instance exists. Initialize validates them and
        /// copies them into the base properties, but only when UseConnection is true.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// The single instance created by Init. It stays null until then, and Instance returns this
        /// field.
        /// </summary>
        private static FeederGlimpseSiteJob _instance;

        /// <summary>
        /// When set, full queries also keep inactive sites and default apps whose ChangeDate falls
        /// inside the inactive-age window ending at the query end.
        /// </summary>
        private bool _allowInactiveSites;
        /// <summary>
        /// Captured from other singletons in Initialize, so any of them may be null. Later code
        /// checks _feederMachineJob with ?. and returns early when the custom data element job is
        /// null.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        private FeederCustomTestDataElementJob _feederCustomTestDataElementJob;
        /// <summary>
        /// Needed for targeting: UpdateEndpointScheduledTestTargeting and
        /// LookupEndpointScheduledTests do nothing while it is null.
        /// </summary>
        private GlimpseEndpointScheduledTestStateDictionaryJob _endpointScheduledTestStateDictionaryJob;
        /// <summary>
        /// Whole days taken from ReportFeederTestFlyweightJob. It is subtracted from the query end
        /// to get minInactiveChangeDate for both the site and the default-app queries.
        /// </summary>
        private TimeSpan _spanMaxInactiveChangeDateAgeInDays;
        /// <summary>
        /// Newest is set by DoWorkReading, and oldest is the baseline last returned by
        /// GetAndResetMaxPageViewsPerSessionDeltas. Both are guarded by
        /// _lockMaxPageViewsPerSessionDictionary.
        /// </summary>
        private GlimpseSiteMaxPageViewsPerSessionDictionary _newestGlimpseSiteMaxPageViewsPerSessionDictionary;
        private GlimpseSiteMaxPageViewsPerSessionDictionary _oldestGlimpseSiteMaxPageViewsPerSessionDictionary;

        /// <summary>
        /// Optional source for billing usage. DoQueryGlimpsePackageBilling opens _connReports from
        /// it and closes the connection again in its finally block on every call.
        /// </summary>
        private string _connectionStringReports;
        private SqlConnection _connReports;
        /// <summary>
        /// Lookup maps built only in UpdateDictionaries and replaced by reference swap. They are
        /// null until the first rebuild, which is why every reader uses ?. before TryGetValue.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<FeederGlimpseSite>>> _dictionaryDivisionToSonarGroupSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionaryDivisionToSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionaryClientToSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionaryPartitionToSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionarySonarGroupSites;
        private Dictionary<int, GlimpseSonarConfigurationData> _dictionarySonarGroupConfigurations;
        /// <summary>
        /// Default apps by Id. The map stays null until the first QuerySonarDefaultApps, and its
        /// null state is what forces that first load to be a full query even on a delta.
        /// </summary>
        private Dictionary<int, GlimpseSonarDefaultApp> _dictionaryGlimpseSonarDefaultApps;
        /// <summary>
        /// Round-robin start position into ScheduleOrderByTargetType. It is advanced and wrapped
        /// under _lockEndpointScheduledTestsTargeting on each LookupEndpointScheduledTests call.
        /// </summary>
        private int _checkEndpointScheduledTestsByOrderIndex;
        /// <summary>
        /// Sites that were indexed for targeting on the last rebuild, keyed by Id. Each rebuild
        /// compares against it to find inserts, updates and removals, and it is null when no site
        /// qualified.
        /// </summary>
        private Dictionary<int, FeederGlimpseSite> _dictionaryEndpointScheduledTestsPrevious;
        protected object _lockMaxPageViewsPerSessionDictionary = new object();
        /// <summary>
        /// Sonar group id, then a (object type as byte, target id) key, then the sites aimed at
        /// that target. Reads and writes happen under _lockEndpointScheduledTestsTargeting.
        /// </summary>
        private Dictionary<int, Dictionary<(byte, long), EndpointScheduledTestsTargeted>> _dictionarySonarGroupTargetingForEndpointScheduledTests;
        /// <summary>
        /// MinValue makes the first UpdateBilling call run, since any current date is later than
        /// its date.
        /// </summary>
        private DateTime _lastBillingCalculation = DateTime.MinValue;

        /// <summary>
        /// Two views of one URL cache: site to URL set, and URL to (site, last seen). Both are
        /// changed together under _lockCache.
        /// </summary>
        private Dictionary<int, HashSet<string>> _dictionarySiteToStoredUrls = new Dictionary<int, HashSet<string>>();
        private Dictionary<string, Tuple<int, DateTime>> _dictionaryUrlToSiteAndLastSeenTime = new Dictionary<string, Tuple<int, DateTime>>();
        private object _lockEndpointScheduledTestsTargeting = new object();

        /// <summary>
        /// Package ids whose usage exceeded their hard limit on the last billing run. UpdateBilling
        /// swaps in a new set, and package construction reads it to seed each package's hard-limit
        /// flag.
        /// </summary>
        public HashSet<int> PackagesWithHardLimitReached
        {
            get;
            private set;
        } = new HashSet<int>();

        /// <summary>
        /// Protected, so instances come from Init or a subclass. A null connectionStringReports
        /// makes DoQueryGlimpsePackageBilling return without reading usage.
        /// </summary>
        protected FeederGlimpseSiteJob(bool useConnection, bool useConnectionWithDictionary, string connectionStringReports = null)
            : base(
                  useConnection,
                  useConnectionWithDictionary,
                  FeederFileName)
        {
            // The compressed header option below must match this flag, so readers decompress the
            // file.
            IsCompressed = true;
            _spanMaxInactiveChangeDateAgeInDays = new TimeSpan(ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays, 0, 0, 0);
            // Stored only, with no connection opened here. The connection is opened lazily per
            // billing query.
            _connectionStringReports = connectionStringReports;
        }

        /// <summary>
        /// Composes to "LastDeltaFeedGlimpseSiteUtc". UpdateLastFeedUtc writes it after each delta
        /// that did work.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        /// <summary>
        /// Composes to "LastFullFeedGlimpseSiteUtc", written after each full feed that loaded rows.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        /// <summary>
        /// Composes to "MaxCachedFeederMetricsGlimpseSite". Unlike the timing names, it is
        /// registered for every process.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        /// <summary>
        /// Composes to "MaxChangeDatePrevGlimpseSiteUtc". Persisting the resume point lets a
        /// restarted process continue deltas from the last processed ChangeDate.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        /// <summary>
        /// Compose to "RunFreqSecDeltaGlimpseSite" and "RunFreqSecFullGlimpseSite". They are copied
        /// to RunFreqSecDelta and RunFreqSecFull in Initialize.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        /// <summary>
        /// These targeting names carry a fixed "Glimpse" prefix instead of using FeederJobType.
        /// </summary>
        private static readonly string ParameterMaxEndpointTargetedDeviceIds = "GlimpseMaxEndpointTargetedDeviceIds";
        private static readonly string ParameterMaxEndpointTargetedDeviceIdsDescription = "Specifies the maximum number of targeted devices that can be assigned to a scheduled test site";
        /// <summary>
        /// Arguments are default, minimum and maximum, so devices default to 1000 within 255 to
        /// 10000. The location, label and geography limits below each default to 255 within the
        /// same range.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterMaxEndpointTargetedDeviceIdsLimits = new ConfigParameterIntegerLimits(1000, 255, 10000);
        private static readonly string ParameterMaxEndpointTargetedLocationIds = "GlimpseMaxEndpointTargetedLocationIds";
        private static readonly string ParameterMaxEndpointTargetedLocationIdsDescription = "Specifies the maximum number of targeted locations that can be assigned to a scheduled test site";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxEndpointTargetedLocationIdsLimits = new ConfigParameterIntegerLimits(255, 255, 10000);
        private static readonly string ParameterMaxEndpointTargetedLabelIds = "GlimpseMaxEndpointTargetedLabelIds";
        private static readonly string ParameterMaxEndpointTargetedLabelIdsDescription = "Specifies the maximum number of targeted labels that can be assigned to a scheduled test site";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxEndpointTargetedLabelIdsLimits = new ConfigParameterIntegerLimits(255, 255, 10000);
        private static readonly string ParameterMaxLastMileTargetedCountryStateCityIds = "GlimpseMaxLastMileTargetedCountryStateCityIds";
        private static readonly string ParameterMaxLastMileTargetedCountryStateCityIdsDescription = "Specifies the maximum number of targeted geographic city locations that can be assigned to a scheduled test site";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedCountryStateCityIdsLimits = new ConfigParameterIntegerLimits(255, 255, 10000);
        private static readonly string ParameterMaxLastMileTargetedCountryStateIds = "GlimpseMaxLastMileTargetedCountryStateIds";
        private static readonly string ParameterMaxLastMileTargetedCountryStateIdsDescription = "Specifies the maximum number of targeted geographic state locations that can be assigned to a scheduled test site";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedCountryStateIdsLimits = new ConfigParameterIntegerLimits(255, 255, 10000);
        private static readonly string ParameterMaxLastMileTargetedCountryIds = "GlimpseMaxLastMileTargetedCountryIds";
        private static readonly string ParameterMaxLastMileTargetedCountryIdsDescription = "Specifies the maximum number of targeted geographic country locations that can be assigned to a scheduled test site";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedCountryIdsLimits = new ConfigParameterIntegerLimits(255, 255, 10000);
        private static readonly string ParameterMaxLastMileTargetedContinentIds = "GlimpseMaxLastMileTargetedContinentIds";
        private static readonly string ParameterMaxLastMileTargetedContinentIdsDescription = "Specifies the maximum number of targeted geographic continent locations that can be assigned to a scheduled test site";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedContinentIdsLimits = new ConfigParameterIntegerLimits(255, 255, 10000);
        /// <summary>
        /// The parsed version decides whether TestTime is taken as given or derived, as its
        /// description says. Values that do not parse are logged and ignored.
        /// </summary>
        private static readonly string ParameterJavaScriptProviderWithTestTimeVersion = "GlimpseJavaScriptProviderWithTestTimeVersion";
        private static readonly string ParameterJavaScriptProviderWithTestTimeVersionDescription = "TestTime should be included instead of derived if the JavaScriptProvider version is greater than or equal to the defined version";
        /// <summary>
        /// Both write statics on FeederGlimpseSitePackage instead of on this class.
        /// </summary>
        private static readonly string ParameterMaxWaterfallsPerDay = "GlimpseMaxWaterfallsPerDay";
        private static readonly string ParameterMaxWaterfallsPerDayDescription = "Specifies the maximum number of waterfalls per day for a glimpse site";
        private static readonly string ParameterMaxPageViewsPerDayMax = "GlimpseMaxPageViewsPerDayMax";
        private static readonly string ParameterMaxPageViewsPerDayMaxDescription = "Specifies the maximum number of page views per day for a glimpse site";
        /// <summary>
        /// Composes to "GlimpseSiteJobCacheUrls". It toggles _cacheUrls, which CacheUrl and
        /// UrlMatchesSite consult.
        /// </summary>
        private static readonly string ParameterCacheUrls = $"{FeederJobType}JobCacheUrls";
        private static readonly string ParameterCacheUrlsDescription = "Specifies whether to cache the relationship with sites and urls";
        /// <summary>
        /// Composes to "GlimpseSiteJobCacheUrlAgeMins". It sets _maxCacheAge, which ClearCache with
        /// a time uses as the expiry window.
        /// </summary>
        private static readonly string ParameterCacheUrlAgeMins = $"{FeederJobType}JobCacheUrlAgeMins";
        private static readonly string ParameterCacheUrlAgeMinsDescription = "Specifies the maximum age of cached urls in minutes";
        /// <summary>
        /// Holds a comma-separated list of ids, parsed by UpdateOrchestraClientList.
        /// DoWorkWritingQuery compares them with a division's ObjectId.
        /// </summary>
        private static readonly string ParameterOrchestraBenchmarkTestClient = "OrchestraBenchmarkTestClient";
        private static readonly string ParameterOrchestraBenchmarkTestClientDescription =
            "This specifies the client ID to use for the 'Orchestra Benchmark Test' client.\r\n" +
            "If set to zero, then no client will be used.";
        /// <summary>
        /// "0" is treated by UpdateOrchestraClientList as an empty list, so by default no site type
        /// is overridden.
        /// </summary>
        private static readonly string ParameterOrchestraBenchmarkTestClientDefault = "0";

        /// <summary>
        /// Default 100 ms, range 0 to 1000. Per the description, 0 disables the regex timeout.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCustomUrlTruncationTimeoutMSecsLimits = new ConfigParameterIntegerLimits(100, 0, 1000);
        private static readonly ConfigParameterIntegerLimits ParameterPackageBillingFrequencyMinsLimits = new ConfigParameterIntegerLimits(30, 10, 720);

        /// <summary>
        /// URL cache age defaults to 720 minutes within 30 to 1440, and caching is on by default.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits CacheUrlsAgeMinsLimits = new ConfigParameterIntegerLimits(720, 30, 1440);
        protected static readonly bool CacheUrlsDefault = true;

        /// <summary>
        /// Seven target types. LookupEndpointScheduledTests walks them in this order, starting from
        /// a rotating index, so changing the order or count changes which targets fill a device's
        /// quota first.
        /// </summary>
        private static readonly List<AvailableObjectType> ScheduleOrderByTargetType = new List<AvailableObjectType>()
        {
            AvailableObjectType.NetworkUserDevice,
            AvailableObjectType.NetworkUserLocation,
            AvailableObjectType.UserLabelValue,
            AvailableObjectType.GeographyOrganizationCity,
            AvailableObjectType.GeographyOrganizationState,
            AvailableObjectType.GeographyOrganizationCountry,
            AvailableObjectType.GeographyOrganizationContinent,
        };

        /// <summary>
        /// Statics start at their limit defaults and are replaced by parameter callbacks.
        /// Per-instance copies are taken in Initialize.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Minutes between billing runs, default 30. UpdateBilling also runs when the UTC date has
        /// changed, whatever this value is.
        /// </summary>
        private static int BillingCalculationFrequencyMinutes { get; set; } = ParameterPackageBillingFrequencyMinsLimits.DefaultInt;
        /// <summary>
        /// Public so other code can read the regex timeout. It is set only by its parameter
        /// callback.
        /// </summary>
        public static int CustomUrlTruncationTimeoutMSecs { get; private set; } = ParameterCustomUrlTruncationTimeoutMSecsLimits.DefaultInt;
        /// <summary>
        /// Targeting caps held as internal statics. Within this file they are only written, by
        /// their parameter callbacks.
        /// </summary>
        internal static int MaxEndpointTargetedDeviceIds { get; private set; } = ParameterMaxEndpointTargetedDeviceIdsLimits.DefaultInt;
        internal static int MaxEndpointTargetedLocationIds { get; private set; } = ParameterMaxEndpointTargetedLocationIdsLimits.DefaultInt;
        internal static int MaxEndpointTargetedLabelIds { get; private set; } = ParameterMaxEndpointTargetedLabelIdsLimits.DefaultInt;
        internal static int MaxLastMileTargetedCountryStateCityIds { get; private set; } = ParameterMaxLastMileTargetedCountryStateCityIdsLimits.DefaultInt;
        internal static int MaxLastMileTargetedCountryStateIds { get; private set; } = ParameterMaxLastMileTargetedCountryStateIdsLimits.DefaultInt;
        internal static int MaxLastMileTargetedCountryIds { get; private set; } = ParameterMaxLastMileTargetedCountryIdsLimits.DefaultInt;
        internal static int MaxLastMileTargetedContinentIds { get; private set; } = ParameterMaxLastMileTargetedContinentIdsLimits.DefaultInt;
        /// <summary>
        /// Replaced, not mutated, on every parameter change. DoWorkWritingQuery reads Count and
        /// Contains on it.
        /// </summary>
        internal static List<long> OrchestraBenchmarkTestClients { get; private set; } = new List<long>();
        /// <summary>
        /// Serialises Init so that two threads cannot both create an instance.
        /// </summary>
        private static object _lockGlimpseSite = new object();
        /// <summary>
        /// Guards _dictionarySiteToStoredUrls and _dictionaryUrlToSiteAndLastSeenTime.
        /// FindMatchingSite releases it before taking _lockDictionary, and CacheUrl takes it again
        /// inside that scan.
        /// </summary>
        private static object _lockCache = new object();
        private static bool _cacheUrls = CacheUrlsDefault;
        /// <summary>
        /// Default 720 minutes, so a URL not seen for 12 hours becomes eligible for removal by
        /// ClearCache(now).
        /// </summary>
        private static TimeSpan _maxCacheAge = TimeSpan.FromMinutes(CacheUrlsAgeMinsLimits.Default);

        /// <summary>
        /// Sets JavaScriptProviderWithTestTimeVersion from the default before any configuration is
        /// read. If the default does not parse, the property stays null and an error is logged when
        /// a logger exists.
        /// </summary>
        static FeederGlimpseSiteJob()
        {
            SetJavaScriptProviderWithTestTimeVersion(ParameterJavaScriptProviderWithTestTimeVersionDefault, ParameterJavaScriptProviderWithTestTimeVersion, (x) => JavaScriptProviderWithTestTimeVersion = x);
        }

        /// <summary>
        /// Call this before Initialize, or the statics Initialize copies still hold their limit
        /// defaults. Each parameter's callback writes a static, so later configuration changes take
        /// effect without touching the instance.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Overwritten on every call, so the last container registered is the one the
            // resume-state writers use.
            _parameters = parameters;
            ConfigParameter parameter;
            // Feed timing, resume state and targeting limits are registered only when isHost is
            // false. Host processes keep the static defaults for those values.
            if (!isHost)
            {
                // Delegates cast sender to ConfigParameter and copy its typed value into the
                // matching static.
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt; };
                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt; };
                parameters.Add(parameter);
                // Date parameters default to default(DateTime), that is DateTime.MinValue.
                // Initialize later passes each through ChangeDateLimits.Validate.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    default(DateTime), ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; };
                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    default(DateTime), ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; };
                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    default(DateTime), ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime; };
                parameters.Add(parameter);
                // IntConfigParameter takes a setter lambda instead of an OnSetValue handler. The
                // effect is the same: the value flows into the static property.
                parameters.Add(new IntConfigParameter(ParameterMaxEndpointTargetedDeviceIds, ParameterMaxEndpointTargetedDeviceIdsDescription, ParameterMaxEndpointTargetedDeviceIdsLimits, (x) => MaxEndpointTargetedDeviceIds = x));
                parameters.Add(new IntConfigParameter(ParameterMaxEndpointTargetedLocationIds, ParameterMaxEndpointTargetedLocationIdsDescription, ParameterMaxEndpointTargetedLocationIdsLimits, (x) => MaxEndpointTargetedLocationIds = x));
                parameters.Add(new IntConfigParameter(ParameterMaxEndpointTargetedLabelIds, ParameterMaxEndpointTargetedLabelIdsDescription, ParameterMaxEndpointTargetedLabelIdsLimits, (x) => MaxEndpointTargetedLabelIds = x));
                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedCountryStateCityIds, ParameterMaxLastMileTargetedCountryStateCityIdsDescription, ParameterMaxLastMileTargetedCountryStateCityIdsLimits, (x) => MaxLastMileTargetedCountryStateCityIds = x));
                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedCountryStateIds, ParameterMaxLastMileTargetedCountryStateIdsDescription, ParameterMaxLastMileTargetedCountryStateIdsLimits, (x) => MaxLastMileTargetedCountryStateIds = x));
                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedCountryIds, ParameterMaxLastMileTargetedCountryIdsDescription, ParameterMaxLastMileTargetedCountryIdsLimits, (x) => MaxLastMileTargetedCountryIds = x));
                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedContinentIds, ParameterMaxLastMileTargetedContinentIdsDescription, ParameterMaxLastMileTargetedContinentIdsLimits, (x) => MaxLastMileTargetedContinentIds = x));
            }
            // The parameters from here on are registered on both host and non-host processes.
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt; };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterMaxWaterfallsPerDay, ParameterMaxWaterfallsPerDayDescription, FeederGlimpseSitePackage.MaxWaterfallsPerDayLimits);
            parameter.OnSetValue += delegate (object sender, EventArgs e) { FeederGlimpseSitePackage.MaxWaterfallsPerDayMax = ((ConfigParameter) sender).ValueInt; };
            parameters.Add(parameter);
            parameters.Add(new IntConfigParameter(ParameterMaxPageViewsPerDayMax, ParameterMaxPageViewsPerDayMaxDescription, FeederGlimpseSitePackage.MaxPageViewsPerDayMaxLimits, (x) => FeederGlimpseSitePackage.MaxPageViewsPerDayMax = x));
            parameter = new ConfigParameter(ParameterCacheUrls, ParameterCacheUrlsDescription, CacheUrlsDefault);
            parameter.OnSetValue += delegate (object sender, EventArgs e) { _cacheUrls = ((ConfigParameter) sender).ValueBool; };
            parameters.Add(parameter);
            parameter = new ConfigParameter(ParameterCacheUrlAgeMins, ParameterCacheUrlAgeMinsDescription, CacheUrlsAgeMinsLimits);
            // Minutes become a TimeSpan here, so ClearCache can add it directly to a last-seen
            // time.
            parameter.OnSetValue += delegate (object sender, EventArgs e) { _maxCacheAge = TimeSpan.FromMinutes(((ConfigParameter) sender).ValueInt); };
            parameters.Add(parameter);

            parameters.Add(new IntConfigParameter(ParameterCustomUrlTruncationTimeoutMSecs, ParameterCustomUrlTruncationTimeoutMSecsDescription, ParameterCustomUrlTruncationTimeoutMSecsLimits, (x) => CustomUrlTruncationTimeoutMSecs = x));
            parameters.Add(new IntConfigParameter(ParameterPackageBillingFrequencyMins, ParameterPackageBillingFrequencyMinsDescription, ParameterPackageBillingFrequencyMinsLimits, (x) => BillingCalculationFrequencyMinutes = x));
            // Each configuration change rebuilds OrchestraBenchmarkTestClients from the full
            // string.
            parameters.Add(new StringConfigParameter(ParameterOrchestraBenchmarkTestClient, ParameterOrchestraBenchmarkTestClientDescription, ParameterOrchestraBenchmarkTestClientDefault, (x) => UpdateOrchestraClientList(x)));
            // Re-parses on each change. A bad version leaves the previous value in place and only
            // logs an error.
            parameters.Add(new StringConfigParameter(ParameterJavaScriptProviderWithTestTimeVersion, ParameterJavaScriptProviderWithTestTimeVersionDescription, ParameterJavaScriptProviderWithTestTimeVersionDefault, val => {
                SetJavaScriptProviderWithTestTimeVersion(
                    val,
                    ParameterJavaScriptProviderWithTestTimeVersion,
                    (x) => JavaScriptProviderWithTestTimeVersion = x);
            }));
        }

        /// <summary>
        /// Convenience overload with no dictionary connection and no reports connection string, so
        /// billing never reads usage.
        /// </summary>
        public static FeederGlimpseSiteJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Only one instance is allowed per process. A second Init throws rather than replacing the
        /// instance that the monitor has already registered.
        /// </summary>
        public static FeederGlimpseSiteJob Init(bool useConnection, bool useConnectionWithDictionary, string connectionStringReports = null)
        {
            // The null check and the assignment must share the lock. Otherwise two callers could
            // both see null and register two instances with the monitor.
            lock (_lockGlimpseSite)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new FeederGlimpseSiteJob(useConnection, useConnectionWithDictionary, connectionStringReports);
                // Registered before being returned, so the monitor can query it at once.
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// Fallback package for sites whose PackageId is 0. Only EventWebforms sites get one; every
        /// other type gets null, and the callers leave those sites without a package or skip them.
        /// </summary>
        private static FeederGlimpseSitePackage GetDefaultPackage(FeederGlimpseSite glimpseSite)
        {
            if (glimpseSite.GlimpseSiteType == AvailableGlimpseSiteType.EventWebforms)
            {
                return FeederGlimpseSitePackage.DefaultEventPackage;
            }

            return null;
        }

        /// <summary>
        /// Parses a comma-separated list of client ids. "0" or empty clears the list, and entries
        /// that do not parse are skipped. Duplicates collapse, so "5,5,x" gives [5].
        /// </summary>
        private static void UpdateOrchestraClientList(string clientList)
        {
            // A new list is assigned instead of clearing the old one, so readers holding the
            // previous list never see it partly rebuilt.
            OrchestraBenchmarkTestClients = new List<long>();
            // Anything other than exactly "0" or empty is parsed. For example, "0,5" gives [0, 5],
            // because only the whole string "0" clears the list.
            if (clientList != "0" && !string.IsNullOrEmpty(clientList))
            {
                var parentClients = new HashSet<long>();
                // long.TryParse with default styles accepts surrounding spaces, so "5, 7" yields 5
                // and 7. Empty pieces from ",," are skipped.
                foreach (var client in clientList.Split(new[] { ',' }))
                {
                    if (long.TryParse(client, out var clientId))
                    {
                        parentClients.Add(clientId);
                    }
                }

                // Comes from a HashSet, so the list order is unspecified. Callers only use Count
                // and Contains.
                OrchestraBenchmarkTestClients.AddRange(parentClients);
            }
        }

        /// <summary>
        /// A version that does not parse is logged and the previous value is kept. Versions use
        /// four parts: major, minor, build and revision.
        /// </summary>
        private static void SetJavaScriptProviderWithTestTimeVersion(string version, string propertyName, Action<(int, int, int, int)> setProperty)
        {
            // The parsed value is passed to setProperty, which is how the static constructor and
            // the parameter callback share this logic.
            if (StringUtility.TryParseVersionString(version, out (int, int, int, int) parsedVersion))
            {
                setProperty(parsedVersion);
            }
            else
            {
                LoggerSingleton.Log
                    ?.From()
                    .Error("Could not set " + propertyName + ". Unable to parse parameter as a valid version. Versions should be in <major>.<minor>.<build>.<revision> format.");
            }
        }

        /// <summary>
        /// Null until Init runs.
        /// </summary>
        public static FeederGlimpseSiteJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The setter overrides the configured value in memory until the parameter is set again.
        /// </summary>
        public static bool CacheUrls
        {
            get
            {
                return _cacheUrls;
            }
            set
            {
                _cacheUrls = value;
            }
        }

        /// <summary>
        /// Read by the next full site query and the next non-delta default-app query. Delta queries
        /// ignore it.
        /// </summary>
        public bool AllowInactiveSites
        {
            get {
                return _allowInactiveSites;
            }
            set
            {
                _allowInactiveSites = value;
            }
        }

        /// <summary>
        /// 0 before the first UpdateDictionaries run, because the map is still null.
        /// </summary>
        public int CountDivisionToSites
        {
            get
            {
                return _dictionaryDivisionToSites?.Count ?? 0;
            }
        }

        /// <summary>
        /// Number of sites indexed for targeting on the last rebuild. It is read without a lock.
        /// </summary>
        public int CountEndpointScheduledTests
        {
            get
            {
                return _dictionaryEndpointScheduledTestsPrevious?.Count ?? 0;
            }
        }

        /// <summary>
        /// Number of sonar groups that currently have at least one target, since empty groups are
        /// pruned.
        /// </summary>
        public int CountTargetingForEndpointScheduledTests
        {
            get
            {
                lock (_lockEndpointScheduledTestsTargeting)
                {
                    return _dictionarySonarGroupTargetingForEndpointScheduledTests?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// Total targets across all groups. For example, one group with 3 targets and another with
        /// 2 gives 5.
        /// </summary>
        public int CountTargetingForEndpointScheduledTestsFull
        {
            get
            {
                lock (_lockEndpointScheduledTestsTargeting)
                {
                    int c = 0;
                    if (0 < (_dictionarySonarGroupTargetingForEndpointScheduledTests?.Count ?? 0))
                    {
                        foreach (var dictionaryTargeting in _dictionarySonarGroupTargetingForEndpointScheduledTests.Values)
                        {
                            c += dictionaryTargeting.Count;
                        }
                    }
                    return c;
                }
            }
        }

        /// <summary>
        /// Four-part version tuple, null until a version parses.
        /// </summary>
        public static (int, int, int, int)? JavaScriptProviderWithTestTimeVersion { get; private set; }

        /// <summary>
        /// Mirrors what DoWorkReading does after a load, so tests see populated maps. Targeting is
        /// still built only when UseConnection is false.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseSite> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateDictionaries();
            _endpointScheduledTestStateDictionaryJob = GlimpseEndpointScheduledTestStateDictionaryJob.Instance;
            UpdateEndpointScheduledTestTargeting();
        }

        /// <summary>
        /// Copies the metric cap and, on connected processes, the validated resume and
        /// run-frequency values into the base properties before base.Initialize runs.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                // Validated values are written back to the statics too, so the next Initialize
                // starts from the same corrected values.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            // Singletons are read here rather than in the constructor, so jobs initialised after
            // Init but before Initialize are still picked up.
            _endpointScheduledTestStateDictionaryJob = GlimpseEndpointScheduledTestStateDictionaryJob.Instance;
            _feederMachineJob = FeederMachineJob.Instance;
            _feederCustomTestDataElementJob = FeederCustomTestDataElementJob.Instance;
            base.Initialize();
        }

        /// <summary>
        /// The header carries FeederGlimpseSite.CurrentVersionValue so readers can check the record
        /// layout of the file.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(FeederGlimpseSite.CurrentVersionValue);
        }

        protected override bool DoWorkWriting()
        {
            // The feed is skipped when this machine fails ValidateFeederJob.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // A false result from the base write skips the map rebuild, billing and the file send
            // below.
            bool r = base.DoWorkWriting();
            if (r)
            {
                // Only processes that keep the dictionary alongside the connection rebuild the
                // maps here.
                if (UseConnectionWithDictionary)
                {
                    UpdateDictionaries();
                    // Billing limits are only calculated on the manager application, after the
                    // maps are rebuilt, because billing reads each site's Division.
                    if (FeederGenericJobUtility.ApplicationType == AvailableApplicationType.Manager)
                    {
                        UpdateBilling();
                    }
                }
                // The file is sent only after a successful write, to the real-user log servers and
                // the partition updater services.
                _feederMachineJob?.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return r;
        }

        /// <summary>
        /// One delta or full load. It reads default apps, then sites, then delete markers on
        /// deltas, then attaches associated objects, and finally advances the persisted resume
        /// point and last-feed time.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            // Captured once, so the query shape and the bookkeeping below agree even if the base
            // flag changes during the run.
            bool isDelta = CurrentIsDelta;
            LoggerTimer t = new LoggerTimer(Log, $"({(isDelta ? "delta" : "full")})");
            IDbConnection connection = Connection;
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            DateTime utcQueryStart = t.UtcStartTime;
            // The upper bound sits DeltaFeedFutureBufferSec past the timer's start. For example,
            // with a start of 12:00:00 and a buffer of B seconds, rows dated before 12:00:00 + B
            // are read.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
            // Highest ChangeDate among the sites loaded in this run. It stays MinValue when none
            // load, and then the resume point is left unchanged.
            DateTime maxChangeDatePrevUtcCur = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            // Full queries with _allowInactiveSites keep inactive sites changed on or after this
            // cutoff, which lies the inactive-age window before utcQueryEnd.
            DateTime minInactiveChangeDate = utcQueryEnd - _spanMaxInactiveChangeDateAgeInDays;
            // Passed by ref to GetMostRecentDeletedObjects, which may update it. It is not read
            // again in this method.
            DateTime minDeletionCaptureChangeDate = DateTime.MinValue;
            List<long> deletedSites = null;
            // Set only when the delta site query returns at least one row. A delta that finds only
            // deletions leaves it false, so the post-processing block below is skipped for that
            // run.
            bool doPostDeltaProcessing = false;

            // The delta window starts a few seconds before the last recorded change date. This
            // catches rows committed late with an older ChangeDate, at the cost of re-reading some
            // rows.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // Default apps must be loaded before sites, because sites that reference a
            // SonarDefaultAppId are built from this dictionary.
            QuerySonarDefaultApps();

            IQueryable<GlimpseSite> glimpseSiteQueryT;
            if (isDelta)
            {
                // Delta window is half-open: ChangeDate ≥ buffered resume point and < utcQueryEnd.
                glimpseSiteQueryT = context.GlimpseSite.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else if (_allowInactiveSites)
            {
                // Active sites, plus inactive ones whose ChangeDate is recent enough to still
                // matter.
                glimpseSiteQueryT = context.GlimpseSite.Where(c => c.StatusTypeId == (short) AvailableStatusType.Active || c.ChangeDate >= minInactiveChangeDate);
            }
            else
            {
                // Default full query: active sites only.
                glimpseSiteQueryT = context.GlimpseSite.Where(c => c.StatusTypeId == (short) AvailableStatusType.Active);
            }

            // Enumerating the IQueryable runs the SQL. Rows are turned into feed sites one at a
            // time.
            foreach (GlimpseSite glimpseSiteInfo in glimpseSiteQueryT)
            {
                if (isDelta)
                {
                    doPostDeltaProcessing = true;
                }

                FeederGlimpseSite glimpseSite;
                // Three cases: no default app gives a plain site; a loaded default app gives a
                // site built from both; an unknown default app id skips the row.
                if (!glimpseSiteInfo.SonarDefaultAppId.HasValue)
                {
                    glimpseSite = new FeederGlimpseSite(glimpseSiteInfo);
                }
                else if (_dictionaryGlimpseSonarDefaultApps.TryGetValue(glimpseSiteInfo.SonarDefaultAppId.Value, out GlimpseSonarDefaultApp defaultApp))
                {
                    glimpseSite = new FeederGlimpseSite(glimpseSiteInfo, defaultApp);
                }
                else
                {
                    // A site whose default app is not loaded (for example inactive or missing) is
                    // left out of this feed entirely.
                    continue;
                }

                // override glimpse site type and shareddata for orchestra clients
                if (OrchestraBenchmarkTestClients.Count > 0 && glimpseSite.IsEndpointScheduledTestSite && glimpseSite.EndpointMonitorType == AvailableMonitorType.HttpWeb)
                {
                    // The division is resolved through FeederDivisionJob, and its ObjectId is
                    // compared as a client id. Only parent-client divisions in the benchmark list
                    // switch the site to RealUserWeb with shared data.
                    var division = FeederDivisionJob.Instance[glimpseSite.DivisionId];
                    if (division != null && division.IsParentClient && OrchestraBenchmarkTestClients.Contains(division.ObjectId))
                    {
                        glimpseSite.GlimpseSiteType = AvailableGlimpseSiteType.RealUserWeb;
                        glimpseSite.DoShareData = true;
                    }
                }

                // Sites are added in query order while the highest ChangeDate is tracked for the
                // resume point.
                Add(glimpseSite);
                if (glimpseSite.ChangeDate > maxChangeDatePrevUtcCur)
                {
                    maxChangeDatePrevUtcCur = glimpseSite.ChangeDate;
                }
            }

            // Deletions are read over the same buffered window as the changed rows.
            if (isDelta)
            {
                //figure out which ones are deleted and add to list
                deletedSites = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.GlimpseSite, connection, Log, ref minDeletionCaptureChangeDate, true);
                if (deletedSites != null)
                {
                    foreach (var siteId in deletedSites)
                    {
                        // Each deleted id is added as a FeederGlimpseSite built from the id alone.
                        var glimpseSite = new FeederGlimpseSite((int) siteId);
                        Add(glimpseSite);
                    }
                }
            }

            // Counts both changed sites and the entries added for deletions.
            int c = CountList;
            // An empty delta leaves the change date and last-feed time untouched, so the next
            // delta resumes from the same point.
            if (0 < c && (!isDelta || doPostDeltaProcessing))
            {
                // ProcessList may shrink the count. When it reaches 0, the associated-object
                // queries are skipped, but the resume point still moves.
                if (AssociatedObjectsOptimizedQueryEnabled)
                {
                    c = ProcessList(c, isDelta);
                }

                if (c > 0)
                {
                    if (AssociatedObjectsOptimizedQueryEnabled)
                    {
                        // The optimized path issues one query per associated table for all active
                        // sites, on a fresh data context.
                        DoOptimizedQueryGlimpseSiteAssociatedObjects(FeederUtilityEF.GetHawkDataContextEF(Connection));
                    }
                    else
                    {
                        // The non-optimized path runs one query per active site for each table,
                        // except packages, which are queried once per distinct package id.
                        DoGlimpseSitePackageQuery();
                        DoGlimpseSitePageGroupQuery();
                        DoGlimpseSiteVariationQuery();
                        DoGlimpseSiteInsightQuery();
                        DoGlimpseSiteDataViewQuery();
                        DoGlimpseSiteContentZoneQuery();
                        DoQueryApiEndpointAssociations();
                        DoGlimpseSiteScheduledTargetingQuery();
                        DoGlimpseSiteAssociatedGlimpseSiteBenchmarkQuery();
                    }
                }

                // update maxChangeDatePrevUtc from current query, if any
                if (!maxChangeDatePrevUtcCur.Equals(DateTime.MinValue))
                {
                    // The stored change date is capped at the query start time. A row dated in the
                    // future cannot push the resume point past now and cause changes to be
                    // skipped.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDatePrevUtcCur));
                }
                // Persists the feed time through the parameter container, whose callback also
                // refreshes the matching static.
                UpdateLastFeedUtc(isDelta);

                // The logged count is the value after ProcessList, when the optimized path is
                // enabled.
                t.Counter = c;
            }

            t.Stop();
        }

        /// <summary>
        /// Reading-side refresh after the base has loaded the feed file into the dictionary.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool r = base.DoWorkReading();
            if (r)
            {
                // Processes without a database connection also refresh the associated models held
                // by FeederAssociatedModelJob.
                if (!UseConnection)
                {
                    FeederAssociatedModelJob.Instance?.UpdateAssociatedModels();
                }
            }
            // Lookup maps are rebuilt before insight headers and targeting, because both of those
            // read the refreshed site dictionary.
            if (r)
            {
                UpdateDictionaries();
                DoCacheInsightHeaders();
                UpdateEndpointScheduledTestTargeting();
                GlimpseSiteMaxPageViewsPerSessionDictionary newDictionary;
                // The snapshot constructor reads _dictionary, so building it needs the dictionary
                // lock.
                lock (_lockDictionary)
                {
                    // The page-views snapshot is built under the dictionary lock, then published
                    // under its own lock so readers of the deltas never wait on the dictionary.
                    newDictionary = new GlimpseSiteMaxPageViewsPerSessionDictionary(_dictionary);
                }
                lock (_lockMaxPageViewsPerSessionDictionary)
                {
                    _newestGlimpseSiteMaxPageViewsPerSessionDictionary = newDictionary;
                }
            }
            return r;
        }

        /// <summary>
        /// A full read replaces every site, not only changed ones.
        /// </summary>
        protected override bool DoWorkReadingFull()
        {
            bool r = base.DoWorkReadingFull();
            if (r)
            {
                // A full read replaces every site, so the whole URL cache is discarded.
                ClearCache();
            }
            return r;
        }

        /// <summary>
        /// A changed or deleted site drops all its cached URLs, so matches are redone against its
        /// new host rules.
        /// </summary>
        protected override void PreFinalizeDictionaryDeltaItem(FeederGlimpseSite item)
        {
            ClearCacheForSite(item.Id);
        }

        /// <summary>
        /// The base uses this to order and compare site versions by their database ChangeDate.
        /// </summary>
        protected override DateTime GetChangeDate(FeederGlimpseSite value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor ids arrive as long and are narrowed to the int site key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int) id];
        }

        /// <summary>
        /// The division and sonar-group search fields are added to the default parameters on every
        /// process. Cache, configuration and scheduled-test fields are returned as extra rows only
        /// on Host servers.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterDivisionId, "Division-ID"));
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(new MonitorParameter(MonitorParameterSonarGroupId, "Sonar-Group-ID"));

            string extra = null;
            // Null on non-host processes or when the machine job is missing, so no extra rows are
            // shown.
            if (_feederMachineJob?.ServerApplicationType == AvailableApplicationType.Host)
            {
                var writer = new HtmlWriter();
                writer.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterCache, "Cached-URLs-by-Site-ID"));
                writer.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterCacheAll, "Cached-URLs-ALL", MonitorParameter.DataType.Bool));
                writer.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterSonarGroupIdConfiguration, "Configuration-by-Sonar-Group-ID"));
                writer.Append(MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterEndpointScheduledTests, "Endpoint-Scheduled-Tests", MonitorParameter.DataType.Bool));
                extra = writer.ToString();
            }
            return extra;
        }

        public override string MonitorDescription
        {
            get
            {
                // {0} is replaced by FeederJobType, "GlimpseSite", in the final Format call.
                string description =
                    "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\n" +
                    "Furthermore, you can also search by division via the '" + MonitorParameterDivisionId + "' parameter.\n" +
                    "You can also search by the 'Sonar-Group' via the '" + MonitorParameterSonarGroupId + "' parameter to any associated 'GlimpseSite' objects for that entity.";
                // Host-only help text, matching the host-only search rows.
                string hostDescription = _feederMachineJob?.ServerApplicationType == AvailableApplicationType.Host
                    ? "\nYou can also search cached-urls by site via the  '" + MonitorParameterCache + "' parameter, or via the '" + MonitorParameterCacheAll + "' parameter to show all cached-urls for all sites.\n" +
                      "You can also view a particular sonar-group-configuration for a particular sonar-group via the '" + MonitorParameterSonarGroupIdConfiguration + "' parameter.\n" +
                      "You can also view the cached endpoint-scheduled-tests via the '" + MonitorParameterEndpointScheduledTests + "' parameter."
                    : string.Empty;
                return string.Format(CultureInfo.InvariantCulture, description + hostDescription, FeederJobType);
            }
        }

        public override string MonitorName
        {
            get
            {
                return "glimpse-site";
            }
        }

        /// <summary>
        /// Checks the special views in a fixed order: site or all cached URLs, then sonar-group
        /// configuration, then endpoint scheduled tests. Anything else falls through to the base
        /// search, which can then call GetCustomMonitorResults.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            // check for cache-by-site or cache-all
            {
                int cacheSite = 0;
                string svalue;
                List<string> listUrls = null;
                // Examples: "cache=5" shows site 5 only when it has cached URLs; "all=1" with no
                // cache key shows counts for every site; "cache=5" for a site with no cached URLs
                // falls through to the later checks.
                if (
                    (parameters != null
                    && parameters.TryGetValue(MonitorParameterCache, out svalue)
                    && int.TryParse(svalue, out cacheSite)
                    && cacheSite > 0
                    && FindCachedSiteUrls(cacheSite, out listUrls)
                    )
                    ||
                    (parameters != null
                    && parameters.TryGetValue(MonitorParameterCacheAll, out svalue)
                    && string.Equals(svalue, "1"))
                    )
                {
                    // Always rendered as HTML, whatever format was requested.
                    return GetMonitorResultsCachedUrls(MonitorFormat.Html, cacheSite, listUrls);
                }
            }

            // check for sonar-group-configuration
            {
                // An unknown or unparsable group id falls through to the next check instead of
                // producing an empty page.
                if (parameters != null
                    && parameters.TryGetValue(MonitorParameterSonarGroupIdConfiguration, out string svalue)
                    && int.TryParse(svalue, out int sonarGroupId)
                    && LookupSonarGroupConfiguration(sonarGroupId, out var config))
                {
                    return GetMonitorResultsSonarConfiguration(MonitorFormat.Html, config, sonarGroupId);
                }
            }

            // check for endpoint-scheduled-test
            {
                // Only the exact value "1" selects this view.
                if (parameters != null
                    && parameters.TryGetValue(MonitorParameterEndpointScheduledTests, out string svalue)
                    && string.Equals(svalue, "1"))
                {
                    return GetMonitorResultsEndpointScheduledTests(MonitorFormat.Html);
                }
            }
            return base.GetMonitorResults(parameters, responseContext);
        }

        /// <summary>
        /// Two layouts: a positive cacheSiteId lists that site's URLs from the copy given by
        /// FindCachedSiteUrls; otherwise it lists every site with its URL count.
        /// </summary>
        private string GetMonitorResultsCachedUrls(MonitorFormat format, int cacheSiteId, List<string> urls)
        {
            var writer = new HtmlWriter();

            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}:{MonitorParameterCache}={(cacheSiteId > 0 ? cacheSiteId.ToString() : MonitorParameterCacheAll)}"));
            writer.Table().TableKeyValueHeader();

            // This branch expects urls to be the non-null list that FindCachedSiteUrls returned.
            if (cacheSiteId > 0)
            {
                // we did a query for the site-cache
                writer.TableKeyValueRecord("Count", urls.Count);
                writer.Tr().Td("URLs").Td().Table();
                foreach (var url in urls)
                {
                    writer.Tr().Td(url).TrEnd();
                }
            }
            else
            {
                //build sites w/cached urls
                var dictionarySiteUrlCounts = new SortedDictionary<int, int>();
                // Only counts are copied under the lock. Rendering then happens without holding
                // _lockCache.
                lock (_lockCache)
                {
                    foreach (var kvp in _dictionarySiteToStoredUrls)
                    {
                        dictionarySiteUrlCounts[kvp.Key] = kvp.Value.Count;
                    }
                }
                writer.TableKeyValueRecord("Count", dictionarySiteUrlCounts.Count);
                writer.Tr().Td("Sites").Td().Table().Tr().Th("Site-ID").Th("Count-URLs").TrEnd();
                // Each row links back to cache=<site id>, sorted by site id through the
                // SortedDictionary.
                foreach (var kvp in dictionarySiteUrlCounts)
                {
                    writer.TableKeyValueRecord(
                        MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterCache}={kvp.Key}", kvp.Key),
                        kvp.Value
                        );
                }
            }

            // Closes the inner table opened in either branch, its cell and row, then the outer
            // table.
            writer.TableEnd().TdEnd().TrEnd().TableEnd();
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Renders one sonar group: its configuration, the active device count, and every target in
        /// its scheduled-test index with the sites aimed at it.
        /// </summary>
        private string GetMonitorResultsSonarConfiguration(MonitorFormat format, GlimpseSonarConfigurationData config, int sonarGroupId)
        {
            var writer = new HtmlWriter();

            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}:{MonitorParameterSonarGroupIdConfiguration}={sonarGroupId}"));
            writer.Table().TableKeyValueHeader();

            writer.TableKeyValueRecord("Sonar-Group-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, sonarGroupId));
            writer.Append(config.GetMonitorContent(format));
            // Shows 0 when the sonar device job is not initialised.
            int activeDevicesCount = FeederGlimpseSonarDeviceJob.Instance?.GetCountOfActiveDevicesForSonarGroup(sonarGroupId) ?? default;
            writer.TableKeyValueRecord("Active-Devices", activeDevicesCount);

            // Held for the whole render so the targeting index cannot change mid-table.
            lock (_lockEndpointScheduledTestsTargeting)
            {
                Dictionary<(byte, long), EndpointScheduledTestsTargeted> dictionaryScheduledTestTargeting = null;
                if (_dictionarySonarGroupTargetingForEndpointScheduledTests?.TryGetValue(sonarGroupId, out dictionaryScheduledTestTargeting) == true)
                {
                    int countDictionary = dictionaryScheduledTestTargeting?.Count ?? default;
                    if (countDictionary > 0)
                    {
                        writer.Tr().Td($"Targets-By-Device-Or-Location-Or-Label-Value ({countDictionary})").Td().Table().Tr().Th("Object-Type").Th("Device<br/>or<br/>Location-ID").Th("Count<br/>Endpoint<br/>Scheduled-Tests").Th("Endpoint<br/>Scheduled-Tests").TrEnd();
                        foreach (var kvpScheduledTestTargeting in dictionaryScheduledTestTargeting)
                        {
                            // Keys store the object type as a byte, and the cast restores the enum
                            // for display.
                            AvailableObjectType objectType = (AvailableObjectType) kvpScheduledTestTargeting.Key.Item1;
                            EndpointScheduledTestsTargeted scheduledTestTargeted = kvpScheduledTestTargeting.Value;

                            writer.Tr().Td(objectType.ToString());
                            // Only location targets get a monitor link. Devices, labels and
                            // geography ids are shown as plain numbers.
                            switch (objectType)
                            {
                                case AvailableObjectType.NetworkUserLocation:
                                    writer.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, kvpScheduledTestTargeting.Key.Item2)); break;
                                default:
                                    writer.Td(kvpScheduledTestTargeting.Key.Item2.ToString()); break;
                            }
                            writer.Td(scheduledTestTargeted.CountSites).Td(scheduledTestTargeted.GetMonitorContent(format)).TrEnd();
                        }
                        writer.TableEnd().TdEnd().TrEnd();
                    }
                }
            }
            writer.TableEnd();
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Renders the whole targeting index grouped by sonar group, plus the count of sites
        /// indexed on the last rebuild.
        /// </summary>
        private string GetMonitorResultsEndpointScheduledTests(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorQuerySingleton.GetMonitorAnchor(this)}:{MonitorParameterEndpointScheduledTests}"));
            writer.Table().TableKeyValueHeader();

            // This count is read before the lock is taken.
            writer.TableKeyValueRecord("Count-Endpoint-Scheduled-Tests", CountEndpointScheduledTests);
            lock (_lockEndpointScheduledTestsTargeting)
            {
                int countDictionaryScheduledTestTargeting = _dictionarySonarGroupTargetingForEndpointScheduledTests?.Count ?? default;
                writer.Tr().Td($"Sonar-Group based<br/>Targets-By-Device-Or-Location ({countDictionaryScheduledTestTargeting})").Td();
                if (countDictionaryScheduledTestTargeting > 0)
                {
                    writer.Table().Tr().Th("Sonar-Group<br/>ID").Th("Targets-By-Device-or-Location-or-Label-Value").TrEnd();
                    foreach (var kvp in _dictionarySonarGroupTargetingForEndpointScheduledTests)
                    {
                        writer.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarGroupJob.Instance, kvp.Key)).Td();

                        var dictionaryScheduleTestTargeting = kvp.Value;
                        int countTargeting = dictionaryScheduleTestTargeting?.Count ?? default;
                        if (countTargeting > 0)
                        {
                            writer.Table().Tr().Th("Object-Type-Id").Th("Device<br/>or<br/>Location-ID<br/>or<br/>Label-Value-ID").Th("Count<br/>Endpoint<br/>Scheduled-Tests").Th("Endpoint<br/>Scheduled-Tests").TrEnd();
                            foreach (var kvpScheduledTestTargeting in dictionaryScheduleTestTargeting)
                            {
                                AvailableObjectType objectType = (AvailableObjectType) kvpScheduledTestTargeting.Key.Item1;
                                EndpointScheduledTestsTargeted scheduledTestTargeted = kvpScheduledTestTargeting.Value;

                                writer.Tr().Td(objectType.ToString());
                                switch(objectType)
                                {
                                    case AvailableObjectType.NetworkUserLocation:
                                        writer.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, kvpScheduledTestTargeting.Key.Item2)); break;
                                    default:
                                        writer.Td(kvpScheduledTestTargeting.Key.Item2.ToString()); break;
                                }
                                writer.Td(scheduledTestTargeted.CountSites).Td(scheduledTestTargeted.GetMonitorContent(format)).TrEnd();
                            }
                            writer.TableEnd();
                        }
                        else
                        {
                            // Keeps the table cell non-empty for groups with no targets.
                            writer.Space();
                        }
                        writer.TdEnd().TrEnd();
                    }
                    writer.TableEnd();
                }

                writer.TdEnd().TrEnd();
            }
            writer.TableEnd();
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Narrows the base search by division id or, failing that, sonar group id. parameters must
        /// be non-null here, because TryGetValue is called on it directly.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGlimpseSite> listItems, ref string extraTitleInfo)
        {
            FeederGlimpseSite glimpseSite;
            int d = listItems?.Count ?? 0;
            int divisionId = 0;
            int sonarGroupId = 0;
            string svalue;
            // A value that does not parse leaves 0, which disables the filter. For example,
            // "d=abc" applies no division filter.
            if (parameters.TryGetValue(MonitorParameterDivisionId, out svalue))
            {
                int.TryParse(svalue, out divisionId);
            }
            if (parameters.TryGetValue(MonitorParameterSonarGroupId, out svalue))
            {
                int.TryParse(svalue, out sonarGroupId);
            }
            if (0 < divisionId)
            {
                // The division filter takes precedence over the sonar group filter. When the base
                // search found nothing, every site in the division is returned.
                extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}division={2}", extraTitleInfo, (!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":"), divisionId);
                if (d == 0)
                {
                    // The copy from LookupSitesByDivisionId replaces listItems. An unknown
                    // division sets listItems to null.
                    LookupSitesByDivisionId(divisionId, out listItems);
                    return;
                }
                // For example, with items from divisions [4, 9, 4] and d=4, the 9 is removed and i
                // is stepped back so the next item is not skipped.
                for (int i = 0; i < d; i++)
                {
                    glimpseSite = listItems[i];
                    if (divisionId != glimpseSite.DivisionId)
                    {
                        // Removing an item moves later items down, so both i and d step back.
                        listItems.RemoveAt(i--);
                        d--;
                    }
                }
            }
            else if (0 < sonarGroupId)
            {
                extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}{1}sonar_group={2}", extraTitleInfo, (!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":"), sonarGroupId);
                if (d == 0)
                {
                    // An unknown group sets listItems to null, since the lookup writes null to its
                    // out parameter.
                    LookupSonarGroupSites(sonarGroupId, out listItems);
                }
                else
                {
                    for (int i = 0; i < d; i++)
                    {
                        glimpseSite = listItems[i];
                        // Sites without a sonar group compare as 0, so they are always removed
                        // when a positive group id is requested.
                        if (sonarGroupId != glimpseSite.SonarGroupId.GetValueOrDefault())
                        {
                            listItems.RemoveAt(i--);
                            d--;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns a copy of the site's cached URLs. It is false when the site has no set or an
        /// empty one, for example after every URL in the set expired.
        /// </summary>
        public bool FindCachedSiteUrls(int siteId, out List<string> listUrls)
        {
            listUrls = null;
            lock (_lockCache)
            {
                if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out var urls))
                {
                    if ((urls?.Count ?? 0) > 0)
                    {
                        listUrls = new List<string>(urls);
                    }
                }
            }

            return listUrls != null;
        }

        /// <summary>
        /// The first call returns the full map. Later calls return only the changes since the last
        /// call. Each call moves the baseline to the newest snapshot, so a delta is delivered once.
        /// </summary>
        public Dictionary<int, GlimpseSiteMaxPageViewsPerSessionDictionary.GlimpseSiteConfig> GetAndResetMaxPageViewsPerSessionDeltas()
        {
            // The first call after a snapshot exists returns the full map. Later calls return
            // deltas against the previous snapshot. Both are null until DoWorkReading has built a
            // snapshot.
            lock (_lockMaxPageViewsPerSessionDictionary)
            {
                var result = _oldestGlimpseSiteMaxPageViewsPerSessionDictionary == null
                    ? _newestGlimpseSiteMaxPageViewsPerSessionDictionary?.SiteIdToMaxPageViewsPerSessions
                    : _newestGlimpseSiteMaxPageViewsPerSessionDictionary?.GetDeltas(_oldestGlimpseSiteMaxPageViewsPerSessionDictionary);
                // The baseline moves even when result is null, so an unchanged snapshot returns
                // only its (empty or null) deltas next time.
                _oldestGlimpseSiteMaxPageViewsPerSessionDictionary = _newestGlimpseSiteMaxPageViewsPerSessionDictionary;
                return result;
            }
        }

        /// <summary>
        /// Nothing is cached when caching is turned off, or for sites that capture all NEL errors;
        /// those sites are matched by host in UrlMatchesSite instead.
        /// </summary>
        public void CacheUrl(int siteId, string url, DateTime now)
        {
            // The indexer can yield null for an unknown site id. That case is still cached,
            // because the null check below only skips sites known to capture all NEL errors.
            var glimpseSite = this[siteId];
            if (!_cacheUrls || glimpseSite?.DoCaptureAllNELErrors == true)
            {
                return;
            }
            lock (_lockCache)
            {
                // The HashSet ignores a repeat of the same URL for the same site, while the
                // last-seen time below is still refreshed.
                if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out var urls))
                {
                    urls.Add(url);
                }
                else
                {
                    _dictionarySiteToStoredUrls.Add(siteId, new HashSet<string>() { url });
                }

                // The URL maps to the latest site that cached it. If a URL moves to another site,
                // the old site's set still lists it until it expires or is cleared.
                _dictionaryUrlToSiteAndLastSeenTime[url] = new Tuple<int, DateTime>(siteId, now);
            }
        }

        /// <summary>
        /// Sites that capture all NEL errors match on the URL's host. Other sites match only a URL
        /// string stored by CacheUrl for that site.
        /// </summary>
        public bool UrlMatchesSite(int siteId, string url)
        {
            var glimpseSite = this[siteId];
            if (glimpseSite?.DoCaptureAllNELErrors == true)
            {
                // new Uri throws on a URL that is not absolute or cannot be parsed.
                return glimpseSite.IsHostMatch(new Uri(url).Host);
            }
            // Exact string comparison, so the same page with a different query string or case does
            // not match.
            if (_cacheUrls)
            {
                lock (_lockCache)
                {
                    if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out var urls))
                    {
                        return urls.Contains(url);
                    }
                }
            }
            // False for unknown sites, when caching is off, or when nothing was cached for the
            // site.
            return false;
        }

        /// <summary>
        /// With no time given, the whole cache is dropped. With a time, only URLs last seen more
        /// than _maxCacheAge before it are removed (default 720 minutes, range 30 to 1440).
        /// </summary>
        public void ClearCache(DateTime? now = default)
        {
            lock (_lockCache)
            {
                if (!now.HasValue)
                {
                    _dictionarySiteToStoredUrls.Clear();
                    _dictionaryUrlToSiteAndLastSeenTime.Clear();
                }
                else
                {
                    // remove the urls that have expired...
                    var urls = new List<string>();
                    // Expired keys are collected first, because the dictionary cannot be changed
                    // while it is being enumerated. For example, a URL last seen at 08:00 with a
                    // 720-minute age expires at 20:00 and is removed by a call at 20:01.
                    foreach (var kvp in _dictionaryUrlToSiteAndLastSeenTime)
                    {
                        var expiry = kvp.Value.Item2 + _maxCacheAge;
                        if (expiry < now)
                        {
                            urls.Add(kvp.Key);
                        }
                    }
                    int c = urls.Count;
                    for (int i = 0; i < c; i++)
                    {
                        var url = urls[i];
                        // Each URL is removed from the set of the site it currently maps to, which
                        // is the latest site that cached it.
                        int siteId = _dictionaryUrlToSiteAndLastSeenTime[url].Item1;
                        _dictionaryUrlToSiteAndLastSeenTime.Remove(url);
                        if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out var siteUrls))
                        {
                            // Site sets are left in place even when they become empty, so the
                            // monitor can list sites with 0 URLs.
                            siteUrls.Remove(url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads default apps into _dictionaryGlimpseSonarDefaultApps before the site query needs
        /// them. It reads the same resume point and inactive flag as the site query but uses its
        /// own time buffers.
        /// </summary>
        private void QuerySonarDefaultApps()
        {
            bool isDelta = CurrentIsDelta;
            LoggerTimer t = new LoggerTimer(Log, $"({(isDelta ? "delta" : "full")})");
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection);
            DateTime utcQueryStart = t.UtcStartTime;
            // The upper bound is two hours ahead, and the backward buffer is a fixed 5 seconds.
            // These are separate from the site query's DeltaFeedFutureBufferSec and
            // DeltaFeedBackwardsBufferSec.
            DateTime utcQueryEnd = utcQueryStart.AddHours(2);
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            // This cutoff is computed from the two-hour query end, so it is two hours later than
            // the site query's cutoff for the same inactive-age window.
            DateTime minInactiveChangeDate = utcQueryEnd - _spanMaxInactiveChangeDateAgeInDays;
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-5);

            IQueryable<GlimpseSonarDefaultApp> defaultAppQueryT;
            // A delta only reads changed default apps once a full load has filled the dictionary.
            // On the first run it falls back to a full query even if the feed is a delta.
            if (isDelta && _dictionaryGlimpseSonarDefaultApps != null)
            {
                defaultAppQueryT = context.GlimpseSonarDefaultApp.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else if (_allowInactiveSites)
            {
                defaultAppQueryT = context.GlimpseSonarDefaultApp.Where(c => c.StatusTypeId == (short) AvailableStatusType.Active || c.ChangeDate >= minInactiveChangeDate);
            }
            else
            {
                defaultAppQueryT = context.GlimpseSonarDefaultApp.Where(c => c.StatusTypeId == (short) AvailableStatusType.Active);
            }

            if (_dictionaryGlimpseSonarDefaultApps == null)
            {
                _dictionaryGlimpseSonarDefaultApps = new Dictionary<int, GlimpseSonarDefaultApp>();
            }
            // A full feed rebuilds the map from scratch, so default apps that are no longer
            // returned are dropped. A delta only overwrites or adds entries.
            if (!isDelta)
            {
                // The map is cleared only after the query has been built. The query itself runs
                // during the foreach below.
                _dictionaryGlimpseSonarDefaultApps.Clear();
            }

            int c = 0;
            foreach (var defaultApp in defaultAppQueryT)
            {
                var id = defaultApp.Id;
                // Indexer assignment, so a re-read app replaces its earlier version instead of
                // throwing on the duplicate key.
                _dictionaryGlimpseSonarDefaultApps[id] = defaultApp;
                c++;
            }
            // The timer is stopped, and so logged, only when rows were read. A delta with no
            // changed apps leaves no log line.
            if (c > 0)
            {
                t.Counter = c;
                t.Stop();
            }
        }

        /// <summary>
        /// Optimized loader: builds an Id map of active sites once, then each table loader reads
        /// its whole table, or an IN-filtered slice, and attaches rows to matching sites.
        /// </summary>
        private void DoOptimizedQueryGlimpseSiteAssociatedObjects(IHawkDataContext hawkDataContext)
        {
            // Sites come from _list, the entries loaded in this run, not from the whole
            // dictionary.
            var glimpseSiteCount = _list?.Count ?? 0;
            if (glimpseSiteCount == 0)
            {
                return;
            }

            // Only active sites get associated objects. Inactive or deleted entries stay in _list
            // without packages, page groups, variations or targeting.
            var glimpseSiteDict = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);

            // One timer is shared. Each loader restarts it, counts its rows and stops it with its
            // own table suffix, so each table is logged separately.
            var t = new LoggerTimer(Log);

            // Packages are loaded first. The other loaders do not depend on each other's order.
            this.DoOptimizedQueryGlimpseSiteAssociatedPackages(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedPageGroups(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedVariations(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedCustomDataElements(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedDataView(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedContentZones(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedPushApiEndpoints(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedScheduledTargeting(hawkDataContext, glimpseSiteDict, t);
            DoOptimizedQueryGlimpseSiteAssociatedGlimpseSiteBenchmark(hawkDataContext, glimpseSiteDict, t);
        }

        private static void DoOptimizedQueryGlimpseSiteAssociatedGlimpseSiteBenchmark(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var benchmarkDatasourceQuery = hawkDataContext.AssociatedGlimpseSiteBenchmark
                    .Select(c => c);

            // For small site sets, the key filter is pushed into SQL as an IN list. Above
            // MaxItemsForFullScan the whole table is read, and the TryGetValue below discards rows
            // for unknown sites, which keeps the generated SQL bounded.
            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                benchmarkDatasourceQuery = benchmarkDatasourceQuery.Where(filter => glimpseSiteDict.Keys.Contains(filter.GlimpseSiteId));
            }

            t.Start();
            foreach (var associatedGlimpseSiteBenchmarkItem in benchmarkDatasourceQuery)
            {
                // Rows for sites outside the map are only counted. This filter matters when the
                // SQL filter was skipped for large site sets.
                if (glimpseSiteDict.TryGetValue(associatedGlimpseSiteBenchmarkItem.GlimpseSiteId, out var glimpseSite))
                {
                    // ShareData from the benchmark association only applies to real-user web and
                    // benchmark sites.
                    if (glimpseSite.IsRealUserWeb || glimpseSite.IsBenchmark)
                    {
                        // A null ShareData column counts as false.
                        glimpseSite.ShareData = associatedGlimpseSiteBenchmarkItem.ShareData ?? false;
                    }
                }

                // Counts every row read, including rows discarded for unknown sites.
                t.Counter++;
            }

            t.Suffix = "table=AssociatedGlimpseSiteBenchmarkItem";
            t.Stop();
        }

        /// <summary>
        /// Attaches scheduled-test targets only to sites that are valid endpoint scheduled-test
        /// sites. Rows for other sites are read but ignored.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedScheduledTargeting(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var scheduledTargetingDatasourceQuery = hawkDataContext.AssociatedEndpointScheduledTargeting
                    .Where(c => c.AssociatedObjectTypeId == (int) AvailableObjectType.GlimpseSite);

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                scheduledTargetingDatasourceQuery = scheduledTargetingDatasourceQuery.Where(filter => glimpseSiteDict.Keys.Contains(filter.AssociatedObjectId));
            }

            t.Start();
            foreach (var associatedEndpointScheduledTargetingItem in scheduledTargetingDatasourceQuery)
            {
                if (glimpseSiteDict.TryGetValue(associatedEndpointScheduledTargetingItem.AssociatedObjectId, out var glimpseSite) && glimpseSite.IsEndpointScheduledTestSiteValid)
                {
                    glimpseSite.AddEndpointTargetedObject(associatedEndpointScheduledTargetingItem);
                }

                t.Counter++;
            }

            t.Suffix = "table=AssociatedEndpointScheduledTargeting";
            t.Stop();
        }

        /// <summary>
        /// Attaches push API endpoint ids to sites. ObjectId is narrowed to int both in the SQL
        /// filter and in the lookup.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedPushApiEndpoints(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var pushAPiEndpointAssocDatasourceQuery = hawkDataContext.PushApiEndpointAssociation
                    .Where(p => p.ObjectTypeId == (int) AvailableObjectType.GlimpseSite);

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                // The IN filter keeps the SQL bounded, as described for the benchmark loader.
                pushAPiEndpointAssocDatasourceQuery = pushAPiEndpointAssocDatasourceQuery.Where(filter => glimpseSiteDict.Keys.Contains((int) filter.ObjectId));
            }

            t.Start();
            foreach (var pushAPiEndpointAssoc in pushAPiEndpointAssocDatasourceQuery)
            {
                if (glimpseSiteDict.TryGetValue((int) pushAPiEndpointAssoc.ObjectId, out var glimpseSite))
                {
                    glimpseSite.AddEndpointId(pushAPiEndpointAssoc.PushApiEndpointId);
                }

                t.Counter++;
            }

            t.Suffix = "table=PushApiEndpointAssociation";
            t.Stop();
        }

        /// <summary>
        /// Joins active site content zones with their rules, so each zone arrives once per rule.
        /// The dictionary below turns those rows back into one FeederContentZone per zone.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedContentZones(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var contentZoneRuleDatasourceQuery = hawkDataContext.ContentZone
                    .Join(hawkDataContext.ContentZoneRule,
                        c => c.Id,
                        d => d.ContentZoneId,
                        (c, d) => new { ContentZone = c, ContentZoneRule = d })
                    .Where(c => c.ContentZone.ObjectTypeId == (int) AvailableObjectType.GlimpseSite && c.ContentZone.StatusTypeId == (int) AvailableStatusType.Active)
                    .Select(c => new ContentZoneQueryResult { ContentZone = c.ContentZone, ContentZoneRule = c.ContentZoneRule });

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                contentZoneRuleDatasourceQuery = contentZoneRuleDatasourceQuery.Where(filter => glimpseSiteDict.Keys.Contains((int) filter.ContentZone.ObjectId));
            }

            t.Start();
            var contentZoneDictionary = new Dictionary<int, FeederContentZone>();
            foreach (var result in contentZoneRuleDatasourceQuery)
            {
                // ObjectId is nullable. A row with a null ObjectId would throw here, so rows are
                // expected to carry one.
                if (glimpseSiteDict.TryGetValue(result.ContentZone.ObjectId.Value, out var glimpseSite))
                {
                    var contentZone = result.ContentZone;
                    if (!contentZoneDictionary.TryGetValue(contentZone.Id, out var feederContentZone))
                    {
                        // The first row of a zone creates the shared object. Later rows for that
                        // zone reuse it.
                        contentZoneDictionary[contentZone.Id] = feederContentZone = new FeederContentZone(contentZone);
                    }

                    // A zone joined to several rules yields one row per rule. The zone is attached
                    // to a site once, and each row adds its rule to the shared zone object.
                    if (glimpseSite.ListContentZones?.Find(e => e.Id == contentZone.Id) == null)
                    {
                        glimpseSite.AddContentZone(feederContentZone);
                    }

                    feederContentZone.Add(new FeederContentZoneRuleFlyweight(result.ContentZoneRule));
                }
                t.Counter++;
            }

            t.Suffix = "table=ContentZone&Rule";
            t.Stop();
        }

        /// <summary>
        /// Attaches data view ids from DataViewAssociation rows that point at glimpse sites.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedDataView(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var dataViewAssocQuery = hawkDataContext.DataViewAssociation
                .Where(c => c.ObjectTypeId == (int) AvailableObjectType.GlimpseSite);

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                dataViewAssocQuery = dataViewAssocQuery.Where(filter => glimpseSiteDict.Keys.Contains((int) filter.ObjectId));
            }

            t.Start();
            foreach (var dataViewAssoc in dataViewAssocQuery)
            {
                if (glimpseSiteDict.TryGetValue((int) dataViewAssoc.ObjectId, out var glimpseSite))
                {
                    glimpseSite.AddDataViewId(dataViewAssoc.DataViewId);
                }

                t.Counter++;
            }

            t.Suffix = "table=DataViewAssociation";
            t.Stop();
        }

        /// <summary>
        /// Joins active custom test data elements with their site associations. Only the tracepoint
        /// and indicator types are attached; other types are read and ignored.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedCustomDataElements(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var customDataElementQuery = hawkDataContext.CustomTestDataElement
                    .Join(hawkDataContext.CustomTestDataElementAssociation,
                        c => c.Id,
                        d => d.CustomTestDataElementId,
                        (c, d) => new { CustomTestDataElement = c, CustomTestDataElementAssoc = d })
                    .Where(joined => joined.CustomTestDataElementAssoc.ObjectTypeId == (int) AvailableObjectType.GlimpseSite
                           && joined.CustomTestDataElement.StatusTypeId == (int) AvailableStatusType.Active)
                    .Select(c => new CustomTestDataElementQueryResult { CustomTestDataElement = c.CustomTestDataElement, CustomTestDataElementAssoc = c.CustomTestDataElementAssoc });

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                customDataElementQuery = customDataElementQuery.Where(filter => glimpseSiteDict.Keys.Contains((int) filter.CustomTestDataElementAssoc.ObjectId));
            }

            t.Start();
            foreach (var result in customDataElementQuery)
            {
                if (glimpseSiteDict.TryGetValue((int) result.CustomTestDataElementAssoc.ObjectId, out var glimpseSite))
                {
                    var customTestDataElement = result.CustomTestDataElement;
                    // The element's Id and Token are stored in the site's insight maps.
                    // DoCacheInsightHeaders later resolves them to header definitions.
                    switch ((AvailableCustomTestDataType) result.CustomTestDataElement.CustomTestDataTypeId)
                    {
                        case AvailableCustomTestDataType.BrandPerformanceTracepoint:
                            glimpseSite.AddInsightTracepoint(customTestDataElement.Id, customTestDataElement.Token);
                            break;

                        case AvailableCustomTestDataType.BrandPerformanceIndicator:
                            glimpseSite.AddInsightIndicator(customTestDataElement.Id, customTestDataElement.Token);
                            break;
                    }
                }

                t.Counter++;
            }

            t.Suffix = "table=CustomTestDataElement&Association";
            t.Stop();
        }

        /// <summary>
        /// Attaches active variations to their sites.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedVariations(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var variationDatasourceQuery = hawkDataContext.GlimpseSiteVariation
                    .Where(c => c.StatusTypeId == (short) AvailableStatusType.Active);

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                variationDatasourceQuery = variationDatasourceQuery.Where(filter => glimpseSiteDict.Keys.Contains(filter.SiteId));
            }

            t.Start();
            foreach (var ev in variationDatasourceQuery)
            {
                if (glimpseSiteDict.TryGetValue(ev.SiteId, out var glimpseSite))
                {
                    glimpseSite.AddVariation(new FeederGlimpseSiteVariation(ev));
                }

                t.Counter++;
            }

            t.Suffix = "table=GlimpseSiteVariation";
            t.Stop();
        }

        /// <summary>
        /// Attaches active page groups to sites, then sorts each site's groups once after all rows
        /// are in.
        /// </summary>
        private static void DoOptimizedQueryGlimpseSiteAssociatedPageGroups(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
        {
            var pageGroupDatasourceQuery = hawkDataContext.GlimpseSitePageGroup
                    .Where(c => c.StatusTypeId == (short) AvailableStatusType.Active);

            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                pageGroupDatasourceQuery = pageGroupDatasourceQuery.Where(filter => glimpseSiteDict.Keys.Contains(filter.SiteId));
            }

            t.Start();
            foreach (var ev in pageGroupDatasourceQuery)
            {
                if (glimpseSiteDict.TryGetValue(ev.SiteId, out var glimpseSite))
                {
                    glimpseSite.AddPageGroup(new FeederGlimpseSitePageGroup(ev));
                }

                t.Counter++;
            }

            // Sorting runs for every active site in the map, including sites that received no
            // groups.
            foreach (var site in glimpseSiteDict.Values)
            {
                site.SortPageGroups();
            }

            t.Suffix = "table=GlimpseSitePageGroup";
            t.Stop();
        }

        /// <summary>
        /// Builds one package object per active package row and assigns it to every active site
        /// with that PackageId. Sites with PackageId 0 get the default package, if any.
        /// </summary>
        private void DoOptimizedQueryGlimpseSiteAssociatedPackages(
            IHawkDataContext hawkDataContext,
            Dictionary<int, FeederGlimpseSite> glimpseSiteDict,
            LoggerTimer t)
        {
            var pkgDatasourceQuery = hawkDataContext.GlimpseSitePackage.Where(c => c.StatusTypeId == (short) AvailableStatusType.Active);

            // Grouping comes from _list, so inactive sites are excluded here just as they are from
            // glimpseSiteDict.
            Dictionary<int, List<FeederGlimpseSite>> glimpsePackageIdToSitesDict =
                _list.Where(s => s.IsActive && s.PackageId > 0).GroupBy(x => x.PackageId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // The size check counts sites, but the SQL filter uses the distinct package ids from
            // the grouping.
            if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
            {
                pkgDatasourceQuery = pkgDatasourceQuery.Where(filter => glimpsePackageIdToSitesDict.Keys.Contains(filter.Id));
            }

            // The per-package query pages in chunks: each site in a chunk must share the one
            // package object, so the package is built once per row and then handed to every site
            // in siteList.
            t.Start();
            var c = 0;
            foreach (var glimpseSitePkg in pkgDatasourceQuery)
            {
                int pkgId = glimpseSitePkg.Id;

                if (glimpsePackageIdToSitesDict.TryGetValue(pkgId, out var siteList))
                {
                    // The hard-limit flag is seeded from the last billing run. UpdateBilling later
                    // refreshes it on the shared object.
                    var flyweightGlimpseSitePackage = new FeederGlimpseSitePackage
                        (
                        glimpseSitePkg,
                        PackagesWithHardLimitReached?.Contains(glimpseSitePkg.Id) ?? false
                        );

                    foreach (var glimpseSite in siteList)
                    {
                        // This check is always true here, because the grouping above only keeps
                        // sites whose PackageId is greater than 0.
                        if (pkgId > 0)
                        {
                            c++;
                            glimpseSite.Package = flyweightGlimpseSitePackage;
                        }
                    }
                }
                t.Counter++;
            }

            // Sites without a package get the default. Only event webforms sites have one, so the
            // rest end up with null.
            foreach (var site in glimpseSiteDict.Values)
            {
                // Only active sites are considered, since glimpseSiteDict holds active sites only.
                if (site.PackageId == 0)
                {
                    site.Package = GetDefaultPackage(site);
                }
            }

            // The suffix names a different table, but the rows counted here come from
            // GlimpseSitePackage.
            t.Suffix = $"table=AlertGroupItemNotification/sites-w/packages={c}";
            t.Stop();
        }

        /// <summary>
        /// Non-optimized page-group loader: one query per active site, then a sort of that site's
        /// groups.
        /// </summary>
        private void DoGlimpseSitePageGroupQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection);

            var query = context.GlimpseSitePageGroup;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int glimpseSiteId = 0;
            // The lambda captures glimpseSiteId by reference. Each time foreach re-enumerates
            // queryFilter, it runs a new query with the current loop value, so the assignment
            // inside the loop must come before the enumeration.
            var queryFilter = query.Where(c => c.SiteId == glimpseSiteId && c.StatusTypeId == (short) AvailableStatusType.Active);
            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive)
                {
                    glimpseSiteId = glimpseSite.Id;

                    foreach (var ev in queryFilter)
                    {
                        // The counter counts only groups the site accepted.
                        if (glimpseSite.AddPageGroup(new FeederGlimpseSitePageGroup(ev)))
                        {
                            t.Counter++;
                        }
                    }

                    glimpseSite.SortPageGroups();
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Non-optimized push endpoint loader: one query per active site.
        /// </summary>
        private void DoQueryApiEndpointAssociations()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection);

            int siteId = 0;
            // siteId is captured by the closure and reassigned per site below. The query is re-run
            // for every active site.
            var query = context.PushApiEndpointAssociation
                .Where(p => p.ObjectId == siteId && p.ObjectTypeId == (int) AvailableObjectType.GlimpseSite);
            int siteCount = _list.Count;
            int siteIndex = 0;
            while (siteIndex < siteCount)
            {
                var glimpseSite = _list[siteIndex++];
                if (glimpseSite.IsActive)
                {
                    siteId = glimpseSite.Id;
                    foreach (var ev in query)
                    {
                        bool b = glimpseSite.AddEndpointId(ev.PushApiEndpointId);
                        if (!b)
                        {
                            // The first endpoint id the site rejects stops the remaining rows for
                            // that site.
                            break;
                        }
                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Non-optimized variation loader, using the smaller command timeout given by
        /// FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm.
        /// </summary>
        private void DoGlimpseSiteVariationQuery()
        {
            var t = new LoggerTimer(Log);
            // The context gets the smaller command timeout, which suits many short per-site
            // queries.
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm);

            var query = context.GlimpseSiteVariation;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int glimpseSiteId = 0;
            var queryFilter = query.Where(c => c.SiteId == glimpseSiteId && c.StatusTypeId == (short) AvailableStatusType.Active);
            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive)
                {
                    glimpseSiteId = glimpseSite.Id;
                    foreach (var ev in queryFilter)
                    {
                        if (glimpseSite.AddVariation(new FeederGlimpseSiteVariation(ev)))
                        {
                            t.Counter++;
                        }
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Non-optimized package loader. Packages are shared across sites through
        /// dictionaryPackage, and the hard-limit flag comes from the last billing run.
        /// </summary>
        private void DoGlimpseSitePackageQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm);

            var query = context.GlimpseSitePackage;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int siteCountWithPackage = 0;
            int packageId = 0;
            FeederGlimpseSitePackage package;
            // packageId is captured by the closure. Each distinct package is queried once and then
            // reused from dictionaryPackage for later sites with the same id.
            var queryFilter = query.Where(c => c.Id == packageId && c.StatusTypeId == (short) AvailableStatusType.Active);
            var dictionaryPackage = new Dictionary<int, FeederGlimpseSitePackage>();
            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive)
                {
                    packageId = glimpseSite.PackageId;
                    // A site with PackageId 0 falls back to GetDefaultPackage, which returns null
                    // for every type but EventWebforms.
                    if (packageId > 0)
                    {
                        if (!dictionaryPackage.TryGetValue(packageId, out package))
                        {
                            foreach (var ev in queryFilter)
                            {
                                t.Counter++;
                                package = new FeederGlimpseSitePackage
                                    (
                                    ev,
                                    (PackagesWithHardLimitReached?.Contains(ev.Id)) ?? false
                                    );

                                // If no active row exists for packageId, nothing is cached, so the
                                // next site with that id queries again. In that case package still
                                // holds the previous site's value when it is assigned below.
                                dictionaryPackage.Add(packageId, package);
                            }
                        }
                    }
                    else
                    {
                        package = GetDefaultPackage(glimpseSite);
                    }
                    // Only sites that ended up with a package are assigned and counted.
                    if (package != null)
                    {
                        glimpseSite.Package = package;
                        siteCountWithPackage++;
                    }
                }
            }

            t.Suffix = $"sites-w/packages={siteCountWithPackage}";
            t.Stop();
        }

        /// <summary>
        /// Non-optimized insight loader: joins elements with their associations and filters on the
        /// captured glimpseSiteId, re-running the query for each active site.
        /// </summary>
        private void DoGlimpseSiteInsightQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection);

            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int glimpseSiteId = 0;

            var query =
                context.CustomTestDataElement
                    .Join(context.CustomTestDataElementAssociation,
                        c => c.Id,
                        d => d.CustomTestDataElementId,
                        (c, d) => new { CustomTestDataElement = c, CustomTestDataElementAssoc = d })
                    .Where(joined => joined.CustomTestDataElementAssoc.ObjectTypeId == (int) AvailableObjectType.GlimpseSite
                        && joined.CustomTestDataElementAssoc.ObjectId == glimpseSiteId
                        && joined.CustomTestDataElement.StatusTypeId == (int) AvailableStatusType.Active)
                    .Select(c => c.CustomTestDataElement);

            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive)
                {
                    glimpseSiteId = glimpseSite.Id;
                    foreach (var element in query)
                    {
                        switch ((AvailableCustomTestDataType) element.CustomTestDataTypeId)
                        {
                            case AvailableCustomTestDataType.BrandPerformanceTracepoint:
                                glimpseSite.AddInsightTracepoint(element.Id, element.Token);
                                break;
                            case AvailableCustomTestDataType.BrandPerformanceIndicator:
                                glimpseSite.AddInsightIndicator(element.Id, element.Token);
                                break;
                        }
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Non-optimized data view loader. The counter counts only ids the site accepted.
        /// </summary>
        private void DoGlimpseSiteDataViewQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm);

            var query = context.DataViewAssociation;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int glimpseSiteId = 0;

            var queryFilter = query.Where(c => c.ObjectTypeId == (int) AvailableObjectType.GlimpseSite && c.ObjectId == glimpseSiteId);
            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive)
                {
                    glimpseSiteId = glimpseSite.Id;
                    foreach (var ev in queryFilter)
                    {
                        if (glimpseSite.AddDataViewId(ev.DataViewId))
                        {
                            t.Counter++;
                        }
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Non-optimized content zone loader: one query per active site for its zones, plus one
        /// query per zone for its rules.
        /// </summary>
        private void DoGlimpseSiteContentZoneQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm);

            var query = context.ContentZone;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int glimpseSiteId = 0;

            var queryFilter = query.Where(c => c.ObjectTypeId == (int) AvailableObjectType.GlimpseSite && c.ObjectId == glimpseSiteId);
            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive)
                {
                    glimpseSiteId = glimpseSite.Id;
                    // ToList materializes the zones before DoQueryContentZoneRules opens another
                    // query on the same context. Two readers would otherwise be open on one
                    // connection at the same time.
                    foreach (var contentZone in queryFilter.ToList())
                    {
                        var feederContentZone = new FeederContentZone(contentZone);
                        // Rules are loaded before the zone is offered to the site. An inactive
                        // zone is still offered, just without rules.
                        DoQueryContentZoneRules(feederContentZone, context);
                        if (glimpseSite.AddContentZone(feederContentZone))
                        {
                            t.Counter++;
                        }
                    }
                }
            }
            t.Stop();
        }

        /// <summary>
        /// Loads the rules of one active zone into it. The timer is only stopped when the zone is
        /// active.
        /// </summary>
        private void DoQueryContentZoneRules(FeederContentZone contentZone, IHawkDataContext context)
        {
            var t = new LoggerTimer(Log);

            var query = context.ContentZoneRule;
            int contentZoneId = 0;

            // contentZoneId is captured by the lambda. It is set after the query is built and
            // before enumeration, so the query filters on the real zone id rather than 0.
            var queryFilter = query.Where(c => c.ContentZoneId == contentZoneId);

            if (!contentZone.IsActive)
            {
                return;
            }

            contentZoneId = contentZone.Id;
            foreach (var rule in queryFilter)
            {
                contentZone.Add(new FeederContentZoneRuleFlyweight(rule));
                t.Counter++;
            }

            t.Stop();
        }

        /// <summary>
        /// Non-optimized targeting loader. It queries only sites that are active and valid endpoint
        /// scheduled-test sites.
        /// </summary>
        private void DoGlimpseSiteScheduledTargetingQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm);

            var query = context.AssociatedEndpointScheduledTargeting;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;
            int glimpseSiteId = 0;

            var queryFilter = query.Where(c => c.AssociatedObjectTypeId == (int) AvailableObjectType.GlimpseSite && c.AssociatedObjectId == glimpseSiteId);
            while (glimpseSiteIndex < glimpseSiteCount)
            {
                var glimpseSite = _list[glimpseSiteIndex++];
                if (glimpseSite.IsActive && glimpseSite.IsEndpointScheduledTestSiteValid)
                {
                    glimpseSiteId = glimpseSite.Id;
                    foreach (var ev in queryFilter)
                    {
                        if (glimpseSite.AddEndpointTargetedObject(ev))
                        {
                            t.Counter++;
                        }
                    }
                }
            }
            t.Stop();
        }

        /// <summary>
        /// Reads the whole benchmark association table once into a map by site id, then sets
        /// ShareData on active benchmark sites found in it. A null ShareData becomes false.
        /// </summary>
        private void DoGlimpseSiteAssociatedGlimpseSiteBenchmarkQuery()
        {
            var t = new LoggerTimer(Log);
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, FeederMetaSqlStatement.SqlCommandTimeoutDefaultSm);

            var query = context.AssociatedGlimpseSiteBenchmark;
            int glimpseSiteCount = _list.Count;
            int glimpseSiteIndex = 0;

            FeederGlimpseSite glimpseSite;
            var queryFiltered = query.Select(c => c);
            var dictionaryAssoc = new Dictionary<int, bool>();
            foreach (var ev in queryFiltered)
            {
                // Add throws on a duplicate GlimpseSiteId, so this relies on the association table
                // holding at most one row per site.
                dictionaryAssoc.Add(ev.GlimpseSiteId, (ev.ShareData.GetValueOrDefault()));
            }

            while (glimpseSiteIndex < glimpseSiteCount)
            {
                glimpseSite = _list[glimpseSiteIndex++];
                // In this loader only benchmark sites receive ShareData.
                if (glimpseSite.IsActive && glimpseSite.IsBenchmark)
                {
                    if (dictionaryAssoc.TryGetValue(glimpseSite.Id, out var shareData))
                    {
                        glimpseSite.ShareData = shareData;
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Adds each site's page views in [start, end) to its package's total in
        /// dictionaryPackageToPageViews. Failures are logged and leave the totals as they were
        /// before the failing read.
        /// </summary>
        private void DoQueryGlimpsePackageBilling(
            HashSet<int> sites,
            DateTime start,
            DateTime end,
            Dictionary<int, int> dictionarySiteToPackage,
            Dictionary<int, long> dictionaryPackageToPageViews)
        {
            int sitesCount = sites.Count;
            if (sitesCount == 0)
            {
                return;
            }
            // Without a reports connection string no usage is read, so no package can go over its
            // limit.
            if (string.IsNullOrEmpty(_connectionStringReports))
            {
                return;
            }
            try
            {
                // Opens the shared reports connection. The finally block closes it even when the
                // query throws.
                DatabaseUtility.OpenConnection(ref _connReports, _connectionStringReports);

                var context = FeederUtilityEF.GetHawkReportDataContextEF(_connReports);

                var reportGlimpseSiteDayQuery = context.ReportGlimpseSiteDay;
                // Half-open range: ReportInterval ≥ start and < end.
                var queryFilter = reportGlimpseSiteDayQuery.Where(c => c.ReportInterval >= start && c.ReportInterval < end);

                bool doFilteredQuery = true;
                // A small site set is filtered in SQL. A larger one reads every site in the date
                // range and filters here, in the loop below.
                if (sitesCount <= FeederJob.MaxItemsForFullScan)
                {
                    queryFilter = queryFilter.Where(filter => sites.Contains(filter.GlimpseSiteId));
                    doFilteredQuery = false;
                }

                // Sums per site in SQL. Rows with a null page-view count add 0.
                var query = queryFilter
                            .GroupBy(x => x.GlimpseSiteId)
                            .Select(g => new { GlimpseSiteId = g.Key, TotalPageViews = g.Sum(x => x.CountPageViews ?? 0) });

                foreach (var ev in query)
                {
                    // Applies the site filter in memory when it could not be pushed into SQL.
                    if (doFilteredQuery && !sites.Contains(ev.GlimpseSiteId))
                    {
                        continue;
                    }
                    if (dictionarySiteToPackage.TryGetValue(ev.GlimpseSiteId, out var pkgId))
                    {
                        // Page views are added up per package across all of its sites. A missing
                        // key starts from 0.
                        dictionaryPackageToPageViews.TryGetValue(pkgId, out long totalPageViews);
                        // For example, package 7 used by sites 10 (400 views) and 11 (700 views)
                        // totals 1100. A package can also collect daily, monthly and yearly sites
                        // across the three calls.
                        dictionaryPackageToPageViews[pkgId] = totalPageViews + ev.TotalPageViews;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log != null)
                {
                    // Deadlocks are logged as warnings. Because the exception is caught, that
                    // billing period contributes no page views this run.
                    var level = ex.Message.Contains("deadlock")
                        ? LoggerLevel.Warning
                        : DatabaseUtility.GetExceptionLoggerLevel(ex);
                    Log.Exception(ex, LoggerOptions.None, level);
                }
            }
            finally
            {
                DatabaseUtility.CloseConnection(_connReports);
            }
        }

        /// <summary>
        /// First looks for an exact cached URL, refreshing its last-seen time. Otherwise it scans
        /// every site for a host match. Returns 0 when nothing matches.
        /// </summary>
        public int FindMatchingSite(string referrerUrl, DateTime now)
        {
            int siteId;

            lock (_lockCache)
            {
                if (_dictionaryUrlToSiteAndLastSeenTime.TryGetValue(referrerUrl, out var tuple))
                {
                    siteId = tuple.Item1;
                    _dictionaryUrlToSiteAndLastSeenTime[referrerUrl] = new Tuple<int, DateTime>(siteId, now);
                    return siteId;
                }
            }

            // The scan follows the dictionary's enumeration order, and the first site whose host
            // rule matches wins.
            lock (_lockDictionary)
            {
                foreach (var kvp in _dictionary)
                {
                    if (kvp.Value.IsHostMatch(referrerUrl))
                    {
                        siteId = kvp.Key;
                        // The match is cached, so the next request for this referrer skips the
                        // linear scan. CacheUrl takes its own lock, which it can acquire here
                        // because _lockCache is not held at this point.
                        CacheUrl(siteId, referrerUrl, now);
                        return siteId;
                    }
                }
            }

            // 0 means no site matched.
            return default;
        }

        /// <summary>
        /// Appends the division's site ids to list, creating it when null. For example, a division
        /// with sites 3 and 8 and a list [1] gives [1, 3, 8]. An unknown division returns list
        /// unchanged, or an empty list.
        /// </summary>
        public List<int> GetSiteIdsInDivision(int divisionId, List<int> list = null)
        {
            if (LookupSitesByDivisionId(divisionId, out var listSites))
            {
                if (list == null)
                {
                    list = new List<int>(listSites.Count);
                }
                list.AddRange(listSites.Select(g => g.Id));
                return list;
            }

            return list ?? new List<int>();
        }

        /// <summary>
        /// Configurations are built per sonar group in UpdateDictionaries from that group's site
        /// list.
        /// </summary>
        public bool LookupSonarGroupConfiguration(int sonarGroupId, out GlimpseSonarConfigurationData config)
        {
            config = null;
            // The out value is only written when the map exists, so config stays null before the
            // first rebuild.
            _dictionarySonarGroupConfigurations?.TryGetValue(sonarGroupId, out config);
            return config != null;
        }

        /// <summary>
        /// Returns the shared inner map, not a copy, so callers must not change it.
        /// </summary>
        public bool LookupSonarGroupSitesByDivision(int divisionId, out Dictionary<int, List<FeederGlimpseSite>> dictionarySonarGroupSites)
        {
            dictionarySonarGroupSites = null;
            _dictionaryDivisionToSonarGroupSites?.TryGetValue(divisionId, out dictionarySonarGroupSites);
            return dictionarySonarGroupSites != null;
        }

        public bool LookupSitesByDivisionId(int divisionId, out List<FeederGlimpseSite> list)
        {
            List<FeederGlimpseSite> listSites = null;
            list = null;
            // A copy is returned, so callers can filter it. LookupSitesByClientId and
            // LookupSitesByPartitionId return the shared list, which must not be changed.
            if (_dictionaryDivisionToSites?.TryGetValue(divisionId, out listSites) == true)
            {
                list = new List<FeederGlimpseSite>(listSites);
            }
            return list != null;
        }

        /// <summary>
        /// Returns the shared list stored in the map.
        /// </summary>
        public bool LookupSitesByClientId(int clientId, out List<FeederGlimpseSite> list)
        {
            list = null;
            return _dictionaryClientToSites?.TryGetValue(clientId, out list) == true;
        }

        public bool LookupSitesByPartitionId(int partitionId, out List<FeederGlimpseSite> list)
        {
            list = null;
            return _dictionaryPartitionToSites?.TryGetValue(partitionId, out list) == true;
        }

        /// <summary>
        /// Returns a copy, like LookupSitesByDivisionId.
        /// </summary>
        public bool LookupSonarGroupSites(int sonarGroupId, out List<FeederGlimpseSite> list)
        {
            List<FeederGlimpseSite> listSites = null;
            list = null;
            if (_dictionarySonarGroupSites?.TryGetValue(sonarGroupId, out listSites) == true)
            {
                list = new List<FeederGlimpseSite>(listSites);
            }
            return list != null;
        }

        /// <summary>
        /// Returns the targets for one device in one sonar group, or null for device 0, an unknown
        /// group or an untargeted device.
        /// </summary>
        internal EndpointScheduledTestsTargeted LookoupAllEndpointScheduledTestsByDevice(int sonarGroupId, long deviceId)
        {
            EndpointScheduledTestsTargeted endpointScheduledTestsTargeted = null;
            if (deviceId == 0)
            {
                return null;
            }

            Dictionary<(byte, long), EndpointScheduledTestsTargeted> dictionaryTargetingByGroup = null;
            lock (_lockEndpointScheduledTestsTargeting)
            {
                if (_dictionarySonarGroupTargetingForEndpointScheduledTests?.TryGetValue(sonarGroupId, out dictionaryTargetingByGroup) == true)
                {
                    // Only device-type targets are looked up here.
                    dictionaryTargetingByGroup?.TryGetValue(((byte) AvailableObjectType.NetworkUserDevice, deviceId), out endpointScheduledTestsTargeted);
                }
            }
            return endpointScheduledTestsTargeted;
        }

        /// <summary>
        /// Collects scheduled tests for one device request, at most maxTestsRemaining of them.
        /// Candidates come from the device's sonar group, matched by device, location, labels and
        /// geography. The search starts at a rotating target type, and each candidate must be
        /// accepted by the state job.
        /// </summary>
        public List<GlimpseEndpointRunOnceTest> LookupEndpointScheduledTests(DateTime utcNow, int sonarGroupId, long deviceId, int locationId, FeederGeographyIpRange geographyIpRange, List<long> labelIds, int maxTestsRemaining)
        {
            // Without a device, the state job, a targeting index or a positive quota, no tests are
            // handed out.
            if (deviceId == 0
                || _endpointScheduledTestStateDictionaryJob == null
                || _dictionarySonarGroupTargetingForEndpointScheduledTests == null
                || maxTestsRemaining <= 0)
            {
                return null;
            }

            List<GlimpseEndpointRunOnceTest> listScheduledTestsToRun = null;
            Dictionary<(byte, long), EndpointScheduledTestsTargeted> dictionaryTargetingByGroup = null;
            EndpointScheduledTestsTargeted scheduledTestsTargetedByDevice = null, scheduledTestsTargetedByDeviceLocation = null, scheduledTestsTargetedByLabels = null,
                scheduledTestsTargetedByCityOnly = null, scheduledTestsTargetedByStateOnly = null, scheduledTestsTargetedByCountryOnly = null, scheduledTestsTargetedByContinentOnly = null,
                scheduledTestsTargetedForLabels = null, scheduledTestsTargetedUsed = null;
            Dictionary<long, EndpointScheduledTestsTargeted> dictionaryLabelValueIdToTargeting = null;

            // Missing geography resolves to id 0. A lookup for 0 only matches if some site targets
            // id 0.
            int geographyIpCityId = geographyIpRange?.CityId ?? 0;
            int geographyIpStateId = geographyIpRange?.StateId ?? 0;
            int geographyIpCountryId = geographyIpRange?.CountryId ?? 0;
            int geographyIpContinentId = geographyIpRange?.ContinentId ?? 0;

            int scheduleOrderByTargetTypeIndex;
            lock (_lockEndpointScheduledTestsTargeting)
            {
                // An unknown sonar group leaves every candidate null. The rotation index still
                // advances, but no tests are found.
                if (_dictionarySonarGroupTargetingForEndpointScheduledTests.TryGetValue(sonarGroupId, out dictionaryTargetingByGroup))
                {
                    dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.NetworkUserDevice, deviceId), out scheduledTestsTargetedByDevice);
                    dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.NetworkUserLocation, locationId), out scheduledTestsTargetedByDeviceLocation);
                    dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.GeographyOrganizationCity, geographyIpCityId), out scheduledTestsTargetedByCityOnly);
                    dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.GeographyOrganizationState, geographyIpStateId), out scheduledTestsTargetedByStateOnly);
                    dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.GeographyOrganizationCountry, geographyIpCountryId), out scheduledTestsTargetedByCountryOnly);
                    dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.GeographyOrganizationContinent, geographyIpContinentId), out scheduledTestsTargetedByContinentOnly);
                    if (labelIds != null)
                    {
                        foreach (var labelValueId in labelIds)
                        {
                            // Reset on every label so a missed lookup does not leave the previous
                            // label's result in place.
                            scheduledTestsTargetedByLabels = null;
                            if (dictionaryTargetingByGroup.TryGetValue(((byte) AvailableObjectType.UserLabelValue, labelValueId), out scheduledTestsTargetedByLabels))
                            {
                                if (dictionaryLabelValueIdToTargeting == null)
                                {
                                    dictionaryLabelValueIdToTargeting = new Dictionary<long, EndpointScheduledTestsTargeted>();
                                }
                                dictionaryLabelValueIdToTargeting[labelValueId] = scheduledTestsTargetedByLabels;
                            }
                        }
                    }
                    // Sites matched by several of the device's labels are merged into one
                    // de-duplicated list, so each site is offered at most once for labels.
                    if (dictionaryLabelValueIdToTargeting?.Count > 0)
                    {
                        // The merged set is built per request, so its cursor starts at 0 rather
                        // than sharing the rotating position of the individual label targets.
                        scheduledTestsTargetedForLabels = new EndpointScheduledTestsTargeted(dictionaryLabelValueIdToTargeting);
                    }
                }
                // The starting target type rotates on each call, round-robin under the lock. For
                // example, with 7 types the calls start at device, then location, then label and
                // so on, so no one type always uses up the quota first.
                scheduleOrderByTargetTypeIndex = _checkEndpointScheduledTestsByOrderIndex++;
                _checkEndpointScheduledTestsByOrderIndex %= ScheduleOrderByTargetType.Count;
            }

            // Walks all seven types once, starting at the rotated index.
            int c = ScheduleOrderByTargetType.Count;
            int lastMileTargetedObjectId = 0;
            for (int i = 0; i < c; i++)
            {
                // For example, a start index of 2 gives label, city, state, country, continent,
                // device, location.
                switch (ScheduleOrderByTargetType[(scheduleOrderByTargetTypeIndex + i) % c])
                {
                    case AvailableObjectType.NetworkUserDevice:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedByDevice;
                        break;
                    case AvailableObjectType.NetworkUserLocation:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedByDeviceLocation;
                        // lastMileTargetedObjectId is only reassigned for location and geography
                        // types. Device and label passes reuse the value from the previous pass in
                        // this call, or 0.
                        lastMileTargetedObjectId = locationId;
                        break;
                    case AvailableObjectType.UserLabelValue:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedForLabels;
                        break;
                    case AvailableObjectType.GeographyOrganizationCity:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedByCityOnly;
                        lastMileTargetedObjectId = geographyIpCityId;
                        break;
                    case AvailableObjectType.GeographyOrganizationState:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedByStateOnly;
                        lastMileTargetedObjectId = geographyIpStateId;
                        break;
                    case AvailableObjectType.GeographyOrganizationCountry:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedByCountryOnly;
                        lastMileTargetedObjectId = geographyIpCountryId;
                        break;
                    case AvailableObjectType.GeographyOrganizationContinent:
                        scheduledTestsTargetedUsed = scheduledTestsTargetedByContinentOnly;
                        lastMileTargetedObjectId = geographyIpContinentId;
                        break;
                }
                // A type with no matching target is skipped, and the next type is tried.
                if (scheduledTestsTargetedUsed != null)
                {
                    ApplyEndpointScheduledTests(utcNow, deviceId, lastMileTargetedObjectId, labelIds, scheduledTestsTargetedUsed, ref listScheduledTestsToRun, ref maxTestsRemaining);
                }

                // The loop stops as soon as the quota is used up, so the remaining target types
                // are not consulted this call.
                if (maxTestsRemaining <= 0)
                {
                    break;
                }
            }

            // Null when no test was accepted.
            return listScheduledTestsToRun;
        }

        /// <summary>
        /// Writes through the parameter container, whose callback also updates the matching static
        /// for the next Initialize.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the in-memory resume point used by the next delta, and persists it through the
        /// parameter.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Removes the site's set and each of its URLs from the reverse map. A URL that has since
        /// moved to another site is removed from the reverse map as well.
        /// </summary>
        private void ClearCacheForSite(int siteId)
        {
            lock (_lockCache)
            {
                if (_dictionarySiteToStoredUrls.TryGetValue(siteId, out var urls))
                {
                    _dictionarySiteToStoredUrls.Remove(siteId);

                    foreach (var url in urls)
                    {
                        _dictionaryUrlToSiteAndLastSeenTime.Remove(url);
                    }
                }
            }
        }

        /// <summary>
        /// Manager-side billing: finds packages with hard limits, adds up their page views over
        /// their pricing period, records the ones over capacity, updates the shared package flags,
        /// and forces full feeds when that set changes.
        /// </summary>
        private void UpdateBilling()
        {
            DateTime utcNow = DateTime.UtcNow;
            // Half-open windows: today runs from midnight UTC to the next midnight, the month from
            // the first of this month to the first of the next, the year from its start to the
            // next year's start.
            DateTime todayStart = utcNow.Date;
            DateTime dayStart = todayStart.AddDays(1);
            DateTime monthStart = DateTimeUtility.TruncateToMonth(utcNow);
            DateTime monthEnd = monthStart.AddMonths(1);
            DateTime yearStart = DateTimeUtility.TruncateToYear(utcNow);
            DateTime yearEnd = yearStart.AddYears(1);

            var dictionarySiteToPackage = new Dictionary<int, int>();
            var dictionaryPackageCapacity = new Dictionary<int, long>();
            var dictionaryPackageToPageViews = new Dictionary<int, long>();
            var packagesWithHardLimitReached = new HashSet<int>();
            var dailyPackageSites = new HashSet<int>();
            var monthlyPackageSites = new HashSet<int>();
            var yearlyPackageSites = new HashSet<int>();
            // An empty dictionary skips billing entirely and leaves _lastBillingCalculation
            // unchanged, so the next non-empty run always computes.
            if (CountDictionary > 0)
            {
                // Billing runs on the first feed of each new UTC day, whatever the interval, and
                // otherwise at most once every BillingCalculationFrequencyMinutes (default 30,
                // range 10 to 720).
                if (utcNow.Date > _lastBillingCalculation.Date || utcNow >= _lastBillingCalculation.AddMinutes(BillingCalculationFrequencyMinutes))
                {
                    // For example, with the last run at 10:00 and a frequency of 30, a feed at
                    // 10:20 is skipped, one at 10:30 runs, and one at 00:05 the next day runs
                    // because the date changed.
                    lock (_lockDictionary)
                    {
                        foreach (var glimpseSite in _dictionary.Values)
                        {
                            // Package resolution uses the Division that UpdateDictionaries caches
                            // on the site, which is why DoWorkWriting rebuilds the maps before
                            // billing.
                            var glimpseSitePackage = glimpseSite.GetPackage(utcNow, glimpseSite.Division, false);
                            if (glimpseSitePackage?.HasHardLimit == true)
                            {
                                // Capacity is stored per package, so every site sharing a package
                                // reports toward the same limit.
                                dictionarySiteToPackage[glimpseSite.Id] = glimpseSitePackage.Id;
                                switch (glimpseSitePackage.PricingModel)
                                {
                                    case AvailableGlimpsePricingModel.Monthly:
                                        monthlyPackageSites.Add(glimpseSite.Id);
                                        // MonthlyPageViews is indexed by zero-based month, so in
                                        // March it reads element 2.
                                        dictionaryPackageCapacity[glimpseSitePackage.Id] = glimpseSitePackage.MonthlyPageViews[utcNow.Month - 1];
                                        break;

                                    // Daily is also the fallback for any pricing model not listed
                                    // here.
                                    case AvailableGlimpsePricingModel.Daily:
                                    default:
                                        dailyPackageSites.Add(glimpseSite.Id);
                                        dictionaryPackageCapacity[glimpseSitePackage.Id] = glimpseSitePackage.MaxPageViewsPerDay;
                                        break;

                                    case AvailableGlimpsePricingModel.Yearly:
                                        yearlyPackageSites.Add(glimpseSite.Id);
                                        dictionaryPackageCapacity[glimpseSitePackage.Id] = glimpseSitePackage.YearlyPageViews;
                                        break;
                                }
                            }
                        }
                    }

                    // Three separate usage reads, one per pricing period. Each opens and closes
                    // the reports connection.
                    DoQueryGlimpsePackageBilling(dailyPackageSites, todayStart, dayStart, dictionarySiteToPackage, dictionaryPackageToPageViews);
                    DoQueryGlimpsePackageBilling(monthlyPackageSites, monthStart, monthEnd, dictionarySiteToPackage, dictionaryPackageToPageViews);
                    DoQueryGlimpsePackageBilling(yearlyPackageSites, yearStart, yearEnd, dictionarySiteToPackage, dictionaryPackageToPageViews);

                    // Packages with no usage rows are absent here, so they are never marked over
                    // their limit.
                    foreach (var kvp in dictionaryPackageToPageViews)
                    {
                        // A package is over its hard limit only when usage strictly exceeds
                        // capacity. With a capacity of 1000, 1000 views is allowed and 1001 is
                        // not.
                        if (dictionaryPackageCapacity.TryGetValue(kvp.Key, out var limit) && kvp.Value > limit)
                        {
                            packagesWithHardLimitReached.Add(kvp.Key);
                        }
                    }
                    // A feed is forced only when the set of over-limit packages changes. Sets of
                    // different sizes always differ. Equal-sized sets differ only if some new
                    // package is not in the old set.
                    bool doFeed = (PackagesWithHardLimitReached?.Count ?? 0) != packagesWithHardLimitReached.Count;
                    if (!doFeed && 0 < packagesWithHardLimitReached.Count)
                    {
                        doFeed = false;
                        foreach (var packageId in packagesWithHardLimitReached)
                        {
                            if (!PackagesWithHardLimitReached.Contains(packageId))
                            {
                                doFeed = true;
                                break;
                            }
                        }
                    }

                    // The property is replaced with a new set rather than changed in place, so
                    // readers holding the old set never see it half-built.
                    PackagesWithHardLimitReached = packagesWithHardLimitReached;
                    // Set only after a completed calculation. A run that was skipped by the
                    // frequency check does not move it.
                    _lastBillingCalculation = utcNow;

                    // update flyweights
                    foreach (var glimpseSite in _list)
                    {
                        // Updates the shared package objects in place, so every site holding one
                        // sees the new flag without a reload.
                        if (glimpseSite.PackageId != 0)
                        {
                            glimpseSite.Package?.SetHasHardLimitBeenReached(PackagesWithHardLimitReached.Contains(glimpseSite.PackageId));
                        }
                    }

                    // The client feed and this job switch to a full feed so collectors receive the
                    // new hard-limit flags.
                    if (doFeed)
                    {
                        // The client feed is always forced on a change. This job is forced only
                        // while running a delta, since a full feed already sends every site.
                        FeederClientJob.Instance?.ForceFullFeed(false);
                        if (CurrentIsDelta)
                        {
                            ForceFullFeed(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the client, division, partition, sonar-group, sonar-configuration and
        /// division-to-sonar-group maps from the whole dictionary. It also resolves each site's
        /// Division, Client and contract package. The new maps are swapped in at the end.
        /// </summary>
        public void UpdateDictionaries()
        {
            LoggerTimer t = new LoggerTimer(Log);
            DateTime now = t.UtcStartTime;

            // Previous counts are read before the rebuild so the new maps can be pre-sized from
            // them.
            int countDictionary = CountDictionary;
            int countDivision = CountDivisionToSites;
            int countDivisionToSonarGroup = _dictionaryDivisionToSonarGroupSites?.Count ?? 0;

            // For example, 60 divisions last time gives a capacity of 101 because of the floor,
            // while 300 gives 300.
            var localDictionaryDivisionToSites = new Dictionary<int, List<FeederGlimpseSite>>(Math.Max(AllDivisionsDefault, countDivision));
            // Capacities are sized from the previous build's counts, with fixed minimums, so that
            // a steady workload rarely needs to rehash.
            var localDictionaryClientToSites = new Dictionary<int, List<FeederGlimpseSite>>(Math.Max(AllClientsDefault, _dictionaryClientToSites.SafeCount()));
            var localDictionaryPartitionToSites = new Dictionary<int, List<FeederGlimpseSite>>(Math.Max(AllPartitionsDefault, _dictionaryPartitionToSites.SafeCount()));
            // When the dictionary is empty, the sonar-group map is null and the loop below is
            // skipped. Every lookup map is then replaced with an empty or null one.
            var localDictionarySonarGroupSites = (countDictionary > 0)
                ? new Dictionary<int, List<FeederGlimpseSite>>(Math.Max(
                    SonarGroupDictionarySizeMin,
                    Math.Min(
                        SonarGroupDictionarySizeMax,
                            (int) Math.Ceiling(countDictionary * SonarToNonSonarRatio))))
                : null;
            Dictionary<int, GlimpseSonarConfigurationData> localDictionarySonarGroupConfigurations = null;
            var localDictionaryDivisionToSonarGroupSites = new Dictionary<int, Dictionary<int, List<FeederGlimpseSite>>>(Math.Max(
                                                                                                                        SonarDivisionsDefault,
                                                                                                                        1 + (2 * countDivisionToSonarGroup)));
            if (localDictionarySonarGroupSites != null)
            {
                Dictionary<int, List<FeederGlimpseSite>> dictionarySonarGroupSites;
                Dictionary<int, List<FeederGlimpseSite>> dictionarySonarGroupSitesPrevious = null;
                // The whole pass holds the dictionary lock, so sites cannot change while they are
                // grouped.
                lock (_lockDictionary)
                {
                    foreach (var glimpseSite in _dictionary.Values)
                    {
                        // Division and Client are cached on the site the first time they resolve.
                        // A site whose division was missing earlier is retried on each rebuild.
                        glimpseSite.Division = glimpseSite.Division ?? ReportFeederDivisionJob.Instance?[glimpseSite.DivisionId];
                        glimpseSite.Client = glimpseSite.Client ?? ((glimpseSite.Division?.IsParentClient == true) ? FeederClientJob.Instance?[(int) (glimpseSite.Division?.ObjectId ?? 0)] : null);

                        if (glimpseSite.Package == null)
                        {
                            // A contract package is looked up only for sites with no explicit
                            // package.
                            glimpseSite.PackageFromContract = glimpseSite.Client?.LookupActiveContract(now, glimpseSite);
                        }

                        // client
                        int clientId = glimpseSite.ClientId;
                        // Every site lands in exactly one client, division and partition list, and
                        // in one sonar-group list when it has a group.
                        if (!localDictionaryClientToSites.TryGetValue(clientId, out List<FeederGlimpseSite> listSites))
                        {
                            listSites = new List<FeederGlimpseSite>();
                            localDictionaryClientToSites[clientId] = listSites;
                        }
                        listSites.Add(glimpseSite);

                        // division
                        int divisionId = glimpseSite.DivisionId;
                        if (!localDictionaryDivisionToSites.TryGetValue(divisionId, out listSites))
                        {
                            listSites = new List<FeederGlimpseSite>();
                            localDictionaryDivisionToSites[divisionId] = listSites;
                        }
                        listSites.Add(glimpseSite);

                        // partition
                        int partitionId = glimpseSite.Division?.PartitionId ?? 0;
                        // Sites whose division did not resolve are grouped under partition 0.
                        if (!localDictionaryPartitionToSites.TryGetValue(partitionId, out listSites))
                        {
                            listSites = new List<FeederGlimpseSite>();
                            localDictionaryPartitionToSites[partitionId] = listSites;
                        }
                        listSites.Add(glimpseSite);

                        // sonar-group
                        if (glimpseSite.SonarGroupId is int sonarGroupId)
                        {
                            // Sites without a SonarGroupId are left out of both sonar-group maps.
                            if (!localDictionarySonarGroupSites.TryGetValue(sonarGroupId, out listSites))
                            {
                                listSites = new List<FeederGlimpseSite>();
                                localDictionarySonarGroupSites[sonarGroupId] = listSites;
                            }
                            listSites.Add(glimpseSite);

                            // division to sonar-group sites
                            if (!localDictionaryDivisionToSonarGroupSites.TryGetValue(divisionId, out dictionarySonarGroupSites))
                            {
                                // The per-division inner map is sized from that division's
                                // previous group count. For example, 10 groups last time gives 1 +
                                // 2 × 10 = 21, raised to the floor of 101.
                                countDivisionToSonarGroup = 0;
                                if (_dictionaryDivisionToSonarGroupSites?.TryGetValue(divisionId, out dictionarySonarGroupSitesPrevious) == true)
                                {
                                    countDivisionToSonarGroup = dictionarySonarGroupSitesPrevious.Count;
                                }
                                dictionarySonarGroupSites = new Dictionary<int, List<FeederGlimpseSite>>(Math.Max(
                                                                                                               SonarGroupDictionarySizeMin,
                                                                                                               1 + (2 * countDivisionToSonarGroup)));
                                localDictionaryDivisionToSonarGroupSites[divisionId] = dictionarySonarGroupSites;
                            }

                            if (!dictionarySonarGroupSites.TryGetValue(sonarGroupId, out listSites))
                            {
                                listSites = new List<FeederGlimpseSite>();
                                dictionarySonarGroupSites[sonarGroupId] = listSites;
                            }
                            listSites.Add(glimpseSite);
                        }
                    }
                }

                // Equals the number of distinct sonar groups seen in this rebuild.
                int countSonarConfigurations = localDictionarySonarGroupSites.Count;
                if (0 < countSonarConfigurations)
                {
                    localDictionarySonarGroupConfigurations = new Dictionary<int, GlimpseSonarConfigurationData>(1 + (2 * countSonarConfigurations));
                    foreach (var kvp in localDictionarySonarGroupSites)
                    {
                        // One configuration per group, built from all sites in that group.
                        localDictionarySonarGroupConfigurations[kvp.Key] = new GlimpseSonarConfigurationData(kvp.Value);
                    }
                }
            }

            // All maps are built in locals and then published by swapping references. Readers see
            // either the whole old set or the whole new set, never a partly filled map, although
            // the maps are not swapped together atomically.
            _dictionaryClientToSites = localDictionaryClientToSites;
            _dictionaryDivisionToSites = localDictionaryDivisionToSites;
            _dictionaryPartitionToSites = localDictionaryPartitionToSites;
            _dictionarySonarGroupSites = localDictionarySonarGroupSites;
            _dictionarySonarGroupConfigurations = localDictionarySonarGroupConfigurations;
            _dictionaryDivisionToSonarGroupSites = localDictionaryDivisionToSonarGroupSites;

            // The logged count is the number of sonar groups with a configuration. The suffix
            // gives the number of divisions that have sonar-group sites.
            t.Counter = localDictionarySonarGroupConfigurations?.Count ?? 0;
            t.Suffix = $"divisions={_dictionaryDivisionToSonarGroupSites.Count}";
            t.Stop();
        }

        /// <summary>
        /// For each site, resolves its insight indicator and tracepoint ids through the custom test
        /// data element job and keeps only elements sourced from HTTP headers.
        /// </summary>
        public void DoCacheInsightHeaders()
        {
            if (_feederCustomTestDataElementJob == null)
            {
                return;
            }

            // A copy of the values, taken under the lock; enumeration happens outside it.
            var values = GetDictionaryValuesList();

            foreach (var glimpseSite in values)
            {
                // New lists are built for every site and then assigned. A site with no
                // header-sourced elements ends up with empty lists, not stale ones.
                var insightIndicatorHeaders = new List<FeederCustomTestDataElement>();
                var tracepointHeaders = new List<FeederCustomTestDataElement>();
                if (glimpseSite.DictionaryInsightIndicators != null)
                {
                    // The dictionary values are element ids. Ids the element job does not know are
                    // skipped.
                    foreach (int customDataElementId in glimpseSite.DictionaryInsightIndicators.Values)
                    {
                        var insightInfo = _feederCustomTestDataElementJob[customDataElementId];
                        if (insightInfo != null && insightInfo.SourceType == AvailableCustomTestDataSourceType.Header)
                        {
                            insightIndicatorHeaders.Add(insightInfo);
                        }
                    }
                }
                glimpseSite.ListHttpHeaderIndicators = insightIndicatorHeaders;
                if (glimpseSite.DictionaryInsightTracepoints != null)
                {
                    foreach (int customDataElementId in glimpseSite.DictionaryInsightTracepoints.Values)
                    {
                        var insightInfo = _feederCustomTestDataElementJob[customDataElementId];
                        if (insightInfo != null && insightInfo.SourceType == AvailableCustomTestDataSourceType.Header)
                        {
                            tracepointHeaders.Add(insightInfo);
                        }
                    }
                }
                glimpseSite.ListHttpHeaderTracepoints = tracepointHeaders;
            }
        }

        /// <summary>
        /// Brings the sonar-group targeting index up to date with the current dictionary. Changed
        /// sites are re-indexed, new ones added and sites that no longer qualify removed, using
        /// _dictionaryEndpointScheduledTestsPrevious as the baseline.
        /// </summary>
        private void UpdateEndpointScheduledTestTargeting()
        {
            // Targeting is only built on processes that read the feed file (no database
            // connection) and have the scheduled-test state job.
            if (UseConnection || _endpointScheduledTestStateDictionaryJob == null)
            {
                return;
            }

            LoggerTimer t = new LoggerTimer(Log);
            Dictionary<int, FeederGlimpseSite>.ValueCollection glimpseSiteValues = null;
            List<FeederGlimpseSite> listValues = null;
            Dictionary<int, FeederGlimpseSite> dictionaryScheduledTestsCurrent = null;

            int capacity;
            int inserts = 0, updates = 0, removals = 0;
            lock (_lockEndpointScheduledTestsTargeting)
            {
                // Sized from the last rebuild's qualifying count, with a floor of 1001.
                capacity = Math.Max(DefaultCapacityEndpointScheduledTests, _dictionaryEndpointScheduledTestsPrevious?.Count ?? default);
                // Created once and then kept, so targeting survives across rebuilds and only
                // per-site differences are applied.
                _dictionarySonarGroupTargetingForEndpointScheduledTests = _dictionarySonarGroupTargetingForEndpointScheduledTests ?? new Dictionary<int, Dictionary<(byte, long), EndpointScheduledTestsTargeted>>(DefaultCapacityEndpointScheduledTestsTargeting);
            }

            lock (_lockDictionary)
            {
                // Only the values collection is taken under the lock. Enumeration below runs
                // outside it.
                glimpseSiteValues = _dictionary?.Values;
            }

            if (glimpseSiteValues != null)
            {
                foreach (var glimpseSite in glimpseSiteValues)
                {
                    // Only sites that are valid endpoint scheduled tests, have targets and are
                    // active at the current time enter the targeting index.
                    if (glimpseSite.IsEndpointScheduledTestSiteValidWithTargetedObjects && glimpseSite.IsEndpointActiveByTime(t.UtcStartTime, true))
                    {
                        // Allocated lazily, so the snapshot stays null when no site qualifies.
                        if (listValues == null)
                        {
                            listValues = new List<FeederGlimpseSite>(capacity);
                            dictionaryScheduledTestsCurrent = new Dictionary<int, FeederGlimpseSite>(capacity);
                        }
                        listValues.Add(glimpseSite);
                        dictionaryScheduledTestsCurrent[glimpseSite.Id] = glimpseSite;
                    }
                }
            }

            int siteCountScheduledTestsTargeted = listValues?.Count ?? 0;
            for (int siteCountScheduledTestsTargetedIndex = 0; siteCountScheduledTestsTargetedIndex < siteCountScheduledTestsTargeted; siteCountScheduledTestsTargetedIndex++)
            {
                var glimpseSite = listValues[siteCountScheduledTestsTargetedIndex];
                FeederGlimpseSite glimpseSitePrev = null;
                // A site missing from the previous snapshot leaves glimpseSitePrev null and is
                // counted as an insert.
                _dictionaryEndpointScheduledTestsPrevious?.TryGetValue(glimpseSite.Id, out glimpseSitePrev);

                // A site is re-indexed only when its ChangeDate differs from the version indexed
                // before. The old version's targets are removed first, so a changed target list
                // leaves no stale entries.
                if (!(glimpseSitePrev?.ChangeDate == glimpseSite.ChangeDate))
                {
                    // Taken per site rather than for the whole loop, so concurrent device lookups
                    // can interleave with a long rebuild.
                    lock (_lockEndpointScheduledTestsTargeting)
                    {
                        if (glimpseSitePrev != null)
                        {
                            updates++;
                            UpdateEndpointScheduledTestTargetingPerSite(glimpseSitePrev, false); // remove the site targeting
                        }
                        else
                        {
                            inserts++;
                        }

                        UpdateEndpointScheduledTestTargetingPerSite(glimpseSite, true); // add the site back in
                    }
                }
            }

            // The second pass finds sites present in the previous snapshot but absent from the
            // current one.
            var dictionaryPrevious = _dictionaryEndpointScheduledTestsPrevious?.Values;
            if (dictionaryPrevious != null)
            {
                foreach (var glimpseSite in dictionaryPrevious)
                {
                    // Sites indexed last time but no longer qualifying (deleted, inactive or
                    // outside their active time) are removed from every target they were added
                    // under.
                    if (!(dictionaryScheduledTestsCurrent?.ContainsKey(glimpseSite.Id) == true))
                    {
                        removals++;
                        lock (_lockEndpointScheduledTestsTargeting)
                        {
                            UpdateEndpointScheduledTestTargetingPerSite(glimpseSite, false); // remove the site targeting
                        }
                    }
                }
            }

            // The snapshot becomes the baseline for the next comparison. It is null when no site
            // qualifies, so every previous site was removed above.
            _dictionaryEndpointScheduledTestsPrevious = dictionaryScheduledTestsCurrent;
            // The logged count is the number of qualifying sites. The suffix lists the non-zero
            // insert, update and removal counts.
            t.Counter = siteCountScheduledTestsTargeted;

            if ((inserts > 0) || (updates > 0) || (removals > 0))
            {
                if (inserts > 0)
                {
                    t.Suffix += $"inserts={inserts:n0}";
                }
                if (updates > 0)
                {
                    t.Suffix += $"{(t.Suffix?.Length > 0 ? "; " : string.Empty)}updates={updates:n0}";
                }
                if (removals > 0)
                {
                    t.Suffix += $"{(t.Suffix?.Length > 0 ? "; " : string.Empty)}removals={removals:n0}";
                }
            }
            t.Stop();
        }

        /// <summary>
        /// Adds or removes one site under each of its targets in its sonar group. Callers hold
        /// _lockEndpointScheduledTestsTargeting. Sites without a sonar group or without targets are
        /// ignored.
        /// </summary>
        private void UpdateEndpointScheduledTestTargetingPerSite(
            FeederGlimpseSite site,
            bool add)
        {
            var sonarGroupId = site.SonarGroupId;
            if (sonarGroupId == null)
            {
                return;
            }

            // All of one site's ids share a single object type, so the key is (type, id). For
            // example, a device id and a location id with the same number stay separate.
            byte objectType = (byte) site.EndpointTargetedObjectType;
            var objectIds = site.EndpointTargetedObjectIds;
            int countIds = objectIds?.Count ?? 0;
            if (countIds == 0)
            {
                return;
            }

            // The lookup below runs before the add check. On an add its result is reused, and on a
            // remove a missing group ends the call.
            int sonarGroupIdValue = sonarGroupId.Value;

            // Removing from a sonar group with no entry does nothing. Adding creates the group map
            // on demand.
            if (!_dictionarySonarGroupTargetingForEndpointScheduledTests.TryGetValue(sonarGroupIdValue, out var dictionaryTargeting) && !add)
            {
                return;
            }

            if (add)
            {
                if (dictionaryTargeting == null)
                {
                    dictionaryTargeting = new Dictionary<(byte, long), EndpointScheduledTestsTargeted>();
                    _dictionarySonarGroupTargetingForEndpointScheduledTests.Add(sonarGroupIdValue, dictionaryTargeting);
                }
                // For example, a site with device targets [5, 9] is added under (device type, 5)
                // and (device type, 9), creating either entry if needed.
                foreach (var targetedObjectId in objectIds)
                {
                    (byte objectType, long targetedObjectId) targetId = (objectType, targetedObjectId);
                    if (!dictionaryTargeting.TryGetValue(targetId, out var endpointScheduledTestsTargeted))
                    {
                        endpointScheduledTestsTargeted = new EndpointScheduledTestsTargeted();
                        dictionaryTargeting.Add(targetId, endpointScheduledTestsTargeted);
                    }
                    // Add does not check for duplicates, so the caller must remove a site's old
                    // version before adding it again.
                    endpointScheduledTestsTargeted.Add(site);
                }
            }
            else
            {
                foreach (var targetedObjectId in objectIds)
                {
                    (byte objectType, long targetedObjectId) targetId = (objectType, targetedObjectId);
                    if (dictionaryTargeting.TryGetValue(targetId, out var endpointScheduledTestsTargeted))
                    {
                        endpointScheduledTestsTargeted.Remove(site);
                        // Empty targets and empty groups are pruned, so Count on these maps counts
                        // only live targets.
                        if (endpointScheduledTestsTargeted.CountSites == 0)
                        {
                            dictionaryTargeting.Remove(targetId);
                        }
                    }
                }
                // The group itself is pruned once its last target is gone.
                if (dictionaryTargeting.Count == 0)
                {
                    _dictionarySonarGroupTargetingForEndpointScheduledTests.Remove(sonarGroupIdValue);
                }
            }
        }

        /// <summary>
        /// Offers sites from one target to the state job until the quota runs out or the target has
        /// offered each site once. For example, with a quota of 2 and five sites that would all be
        /// accepted, two tests are added and the cursor stops after the second site.
        /// </summary>
        private void ApplyEndpointScheduledTests(DateTime utcNow, long deviceId, int lastMileTargetedObjectId, List<long> labelIds, EndpointScheduledTestsTargeted scheduledTestsTargeted, ref List<GlimpseEndpointRunOnceTest> listScheduledTestsToRun, ref int maxTestsRemaining)
        {
            int? indexFirst = null;
            while (maxTestsRemaining > 0)
            {
                // indexFirst records where this pass started in the shared rotating cursor. The
                // pass ends when the cursor wraps back to it, so each site is offered at most once
                // per pass.
                var glimpseSite = scheduledTestsTargeted.GetNextSite(ref indexFirst);
                if (glimpseSite == null)
                {
                    break;
                }
                // A test is added only when the state job accepts the site for this device.
                // Rejected sites still move the cursor forward.
                if (_endpointScheduledTestStateDictionaryJob.ApplyScheduledTestState(utcNow, glimpseSite, deviceId, lastMileTargetedObjectId, labelIds, GlimpseEndpointScheduledTestStateData.DeviceTestState.Requested))
                {
                    --maxTestsRemaining;
                    // The list is created only on the first accepted test, so callers get null
                    // when nothing was accepted.
                    listScheduledTestsToRun = listScheduledTestsToRun ?? new List<GlimpseEndpointRunOnceTest>();
                    listScheduledTestsToRun.Add(new GlimpseEndpointRunOnceTest(utcNow, glimpseSite));
                }
            }
        }

        /// <summary>
        /// Holds the sites aimed at one target, with a rotating cursor shared by all callers.
        /// Successive devices therefore start from different sites.
        /// </summary>
        internal class EndpointScheduledTestsTargeted : IMonitorContent
        {
            /// <summary>
            /// Kept alongside the list so CountSites can be read without taking the lock.
            /// </summary>
            private int _countSites;
            private int _index;
            private List<FeederGlimpseSite> _listSites = new List<FeederGlimpseSite>();
            private object _lockObject = new object();

            internal int CountSites
            {
                get
                {
                    return _countSites;
                }
            }

            /// <summary>
            /// Current cursor position, read under the lock.
            /// </summary>
            internal int Index
            {
                get
                {
                    lock (_lockObject)
                    {
                        return _index;
                    }
                }
            }

            internal EndpointScheduledTestsTargeted()
            {
            }
            /// <summary>
            /// Builds a temporary merged set from several label targets. It is created per request,
            /// so its cursor always starts at 0.
            /// </summary>
            internal EndpointScheduledTestsTargeted(Dictionary<long, EndpointScheduledTestsTargeted> groupTargeted)
            {
                // Reset here so the merged set starts empty even when there are no label targets.
                _listSites = new List<FeederGlimpseSite>();
                _lockObject = new object();
                if (groupTargeted == null || groupTargeted.Count == 0)
                {
                    return;
                }

                // Sites matched by several labels collapse into one entry by the site type's
                // equality. The merged list's order is unspecified.
                HashSet<FeederGlimpseSite> uniqueSites = new HashSet<FeederGlimpseSite>();
                foreach (var item in groupTargeted.Values)
                {
                    uniqueSites.UnionWith(item._listSites);
                }

                _listSites = uniqueSites.ToList();
                _countSites = _listSites.Count;
            }

            /// <summary>
            /// Lists a monitor link for each site, built under the lock so the list cannot change
            /// mid-render.
            /// </summary>
            public string GetMonitorContent(MonitorFormat format)
            {
                var writer = new HtmlWriter();
                writer.Table();
                lock (_lockObject)
                {
                    foreach (var glimpseSite in _listSites)
                    {
                        writer.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance, glimpseSite.Id)).TrEnd();
                    }
                }
                writer.TableEnd();

                return writer.ToString();
            }

            /// <summary>
            /// Returns the next site and advances the shared cursor, or null once the pass has come
            /// back to where it started. For example, with 3 sites and the cursor at 1, successive
            /// calls return sites 1, 2 and 0, then null.
            /// </summary>
            internal FeederGlimpseSite GetNextSite(ref int? indexFirst)
            {
                FeederGlimpseSite glimpseSite = null;
                lock (_lockObject)
                {
                    // The cursor wraps to the start after the last site, and also when removals
                    // have shrunk the list below the cursor.
                    if (_index >= _countSites)
                    {
                        _index = 0;
                    }
                    if (_index < _countSites)
                    {
                        if (indexFirst == null)
                        {
                            indexFirst = _index;
                            glimpseSite = _listSites[_index++];
                        }
                        else if (indexFirst.Value != _index)
                        {
                            glimpseSite = _listSites[_index++];
                        }
                    }
                }
                return glimpseSite;
            }
            /// <summary>
            /// Add and Remove change the list and its count together under the same lock.
            /// </summary>
            internal void Add(FeederGlimpseSite site)
            {
                lock (_lockObject)
                {
                    _listSites.Add(site);
                    _countSites++;
                }
            }

            internal void Remove(FeederGlimpseSite site)
            {
                lock (_lockObject)
                {
                    // The count is decremented even if the site was not in the list. Callers must
                    // only remove sites they previously added.
                    _listSites.Remove(site);
                    _countSites--;
                }
            }
        }

        /// <summary>
        /// Named projection of the element and its association. Using it lets the optional Where on
        /// the association's ObjectId still be translated to SQL.
        /// </summary>
        private class CustomTestDataElementQueryResult
        {
            public CustomTestDataElement CustomTestDataElement
            {
                get;
                set;
            }

            public CustomTestDataElementAssociation CustomTestDataElementAssoc
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Named projection of a zone and one of its rules, used the same way by the content zone
        /// loader.
        /// </summary>
        private class ContentZoneQueryResult
        {
            public ContentZone ContentZone
            {
                get;
                set;
            }

            public ContentZoneRule ContentZoneRule
            {
                get;
                set;
            }
        }
    }
}
