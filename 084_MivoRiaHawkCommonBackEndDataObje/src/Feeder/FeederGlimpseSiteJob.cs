/*
 * Keeps a single in-memory dictionary of FeederGlimpseSite objects keyed by int, built on a
 * delta/full feeder base job that writes a compressed feed file. AddParameters registers
 * configuration parameters whose OnSetValue callbacks write into static fields. Initialize later
 * copies those statics onto the instance, so the parameters need to be registered and set before
 * Init and Initialize for anything other than defaults to take effect. After each successful
 * write, DoWorkWriting can rebuild the grouping dictionaries, recalculate billing on servers and
 * push the file to other machines. The site-grouping and targeting dictionaries are instance
 * state, and the count properties tolerate them being null before they are built.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.MonitorFilterParsers;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data.Server;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.MonitorFilterParsers;
using MivoRia.Common.Interfaces.Server;
using MivoRia.Common.Server;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Manager;
using MivoRia.Hawk.Common.BackEndData.Util;
using MivoRia.Hawk.Common.BackEndDataObjects.Availability;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser.SpeedIndex;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.BackEndDataObjects.Util;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Utility;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
    {
        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederGlimpseSiteJob";
        /// <summary>
        /// Null until Init has run once; Init never replaces it after that.
        /// </summary>
        public static FeederGlimpseSiteJob Instance => _instance;
        /// <summary>
        /// Written only by the billing-frequency parameter callback, whose limits give a minimum of
        /// 5 and a default of 30.
        /// </summary>
        private static int BillingCalculationFrequencyMinutes { get; set; }
        /// <summary>
        /// Static, so one setting is shared by all sites; the ParameterCacheUrls callback writes
        /// the same backing field that this setter uses.
        /// </summary>
        public static bool CacheUrls
        {
            get => _cacheUrls;
            set => _cacheUrls = value;
        }
        /// <summary>
        /// Set from a parameter limited to 0..int.MaxValue with a default of 500.
        /// </summary>
        public static int CustomUrlTruncationTimeoutMSecs { get; private set; }
        /// <summary>
        /// These targeting maximums are registered only when AddParameters runs with isHost false;
        /// in a host process nothing sets them, so they keep their default value of 0.
        /// </summary>
        internal static int MaxEndpointTargetedDeviceIds { get; private set; }
        internal static int MaxEndpointTargetedLocationIds { get; private set; }
        internal static int MaxEndpointTargetedLabelIds { get; private set; }
        internal static int MaxLastMileTargetedCountryStateCityIds { get; private set; }
        internal static int MaxLastMileTargetedCountryStateIds { get; private set; }
        internal static int MaxLastMileTargetedCountryIds { get; private set; }
        internal static int MaxLastMileTargetedContinentIds { get; private set; }
        /// <summary>
        /// Null until the OrchestraBenchmarkTestClient parameter callback runs
        /// UpdateOrchestraClientList, which replaces the list each time rather than appending to
        /// it.
        /// </summary>
        internal static List<long> OrchestraBenchmarkTestClients { get; private set; }
        /// <summary>
        /// Nullable, and assigned only when SetJavaScriptProviderWithTestTimeVersion parses the
        /// configured string, so it stays null until a value parses successfully, and a later bad
        /// value leaves the previous one in place.
        /// </summary>
        public static (int ProviderVersionMajor, int ProviderVersionMinor, int ProviderVersionRevision, int ProviderVersionBuild)? JavaScriptProviderWithTestTimeVersion { get; private set; }
        /// <summary>
        /// Per-instance set of int ids; it starts empty and is never shared across instances.
        /// </summary>
        public HashSet<int> PackagesWithHardLimitReached { get; private set; } = new HashSet<int>();

        /// <summary>
        /// Substituted for every {0} placeholder in MonitorDescription.
        /// </summary>
        private const string FeederJobType = "GlimpseSite";
        /// <summary>
        /// These names come from MonitorParameter, so they match the names used by the other feeder
        /// jobs that share the same parameter keys.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = MonitorParameter.LastDeltaFeedUtc;
        private static readonly string ParameterLastDeltaFeedUtcDescription =
            "This feeder's delta time feed from the database. This gets updated from the database after every delta feed.";
        private static readonly string ParameterLastFullFeedUtc = MonitorParameter.LastFullFeedUtc;
        private static readonly string ParameterLastFullFeedUtcDescription =
            "This feeder's full time feed from the database. This gets updated from the database after every full feed.";
        private static readonly string ParameterMaxCachedMetrics = MonitorParameter.MaxCachedMetrics;
        private static readonly string ParameterMaxCachedMetricsDescription =
            "This specifies the maximum number of cached metrics for this class. This does not include the availability metrics for the 'endpoint scheduled tests'.";
        private static readonly string ParameterMaxChangeDatePrevUtc = MonitorParameter.MaxChangeDatePrevUtc;
        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            "This feeder's maximum change date from previous feeds. This gets updated from the database after every feed.";
        private static readonly string ParameterRunFreqSecDelta = MonitorParameter.RunFreqSecDelta;
        private static readonly string ParameterRunFreqSecDeltaDescription =
            "This specifies the feeder's run frequency in seconds for delta feeds.";
        private static readonly string ParameterRunFreqSecFull = MonitorParameter.RunFreqSecFull;
        private static readonly string ParameterRunFreqSecFullDescription =
            "This specifies the feeder's run frequency in seconds for full feeds.";
        private static readonly string ParameterMaxEndpointTargetedDeviceIds = "GlimpseSiteMaxEndpointTargetedDeviceIds";
        private static readonly string ParameterMaxEndpointTargetedDeviceIdsDescription =
            "This specifies the maximum number of device ids for endpoint targeting.";
        /// <summary>
        /// The three arguments are the minimum, maximum and default, so this limit allows 0..99 and
        /// defaults to 41; the other targeting limits below default to 33.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits ParameterMaxEndpointTargetedDeviceIdsLimits = new ConfigParameterIntegerLimits(0, 99, 41);
        private static readonly string ParameterMaxEndpointTargetedLocationIds = "GlimpseSiteMaxEndpointTargetedLocationIds";
        private static readonly string ParameterMaxEndpointTargetedLocationIdsDescription =
            "This specifies the maximum number of location ids for endpoint targeting.";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxEndpointTargetedLocationIdsLimits = new ConfigParameterIntegerLimits(0, 99, 33);
        private static readonly string ParameterMaxEndpointTargetedLabelIds = "GlimpseSiteMaxEndpointTargetedLabelIds";
        private static readonly string ParameterMaxEndpointTargetedLabelIdsDescription =
            "This specifies the maximum number of label ids for endpoint targeting.";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxEndpointTargetedLabelIdsLimits = new ConfigParameterIntegerLimits(0, 99, 33);
        private static readonly string ParameterMaxLastMileTargetedCountryStateCityIds = "GlimpseSiteMaxLastMileTargetedCountryStateCityIds";
        private static readonly string ParameterMaxLastMileTargetedCountryStateCityIdsDescription =
            "This specifies the maximum number of location ids for endpoint targeting.";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedCountryStateCityIdsLimits = new ConfigParameterIntegerLimits(0, 99, 33);
        private static readonly string ParameterMaxLastMileTargetedCountryStateIds = "GlimpseSiteMaxLastMileTargetedCountryStateIds";
        private static readonly string ParameterMaxLastMileTargetedCountryStateIdsDescription =
            "This specifies the maximum number of location ids for endpoint targeting.";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedCountryStateIdsLimits = new ConfigParameterIntegerLimits(0, 99, 33);
        private static readonly string ParameterMaxLastMileTargetedCountryIds = "GlimpseSiteMaxLastMileTargetedCountryIds";
        private static readonly string ParameterMaxLastMileTargetedCountryIdsDescription =
            "This specifies the maximum number of location ids for endpoint targeting.";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedCountryIdsLimits = new ConfigParameterIntegerLimits(0, 99, 33);
        private static readonly string ParameterMaxLastMileTargetedContinentIds = "GlimpseSiteMaxLastMileTargetedContinentIds";
        private static readonly string ParameterMaxLastMileTargetedContinentIdsDescription =
            "This specifies the maximum number of location ids for endpoint targeting.";
        protected static readonly ConfigParameterIntegerLimits ParameterMaxLastMileTargetedContinentIdsLimits = new ConfigParameterIntegerLimits(0, 99, 33);
        private static readonly string ParameterJavaScriptProviderWithTestTimeVersion = "GlimpseSiteJavaScriptProviderWithTestTimeVersion";
        private static readonly string ParameterJavaScriptProviderWithTestTimeVersionDescription =
            "This specifies the minimum version of the JavaScript provider that supports setting test-time properties. The format is <major>.<minor>.<build>.<revision>. Tests from provider versions before this will be skipped.";

        public const string ParameterJavaScriptProviderWithTestTimeVersionDefault = "4.0.13";
        private static readonly string ParameterMaxWaterfallsPerDay = "GlimpseSiteMaxWaterfallsPerDay";
        private static readonly string ParameterMaxWaterfallsPerDayDescription = "This specifies the default max number of unique waterfall resource groups per day per site";
        private static readonly string ParameterMaxPageViewsPerDayMax = "GlimpseSiteMaxPageViewsPerDayMax";
        private static readonly string ParameterMaxPageViewsPerDayMaxDescription =
            "This specifies the default max number of page views per site.\r\nNOTE: This changes the dictionary size used by MaxPageViewPerSessionJob so that it considers more JourneyIDs after the flush.";

        private static readonly string ParameterCacheUrls = "GlimpseSiteCacheUrls";
        private static readonly string ParameterCacheUrlsDescription =
            "This specifies the default of whether the sites should cache observed URLs.";

        private static readonly string ParameterCacheUrlAgeMins = "GlimpseSiteCacheUrlAgeMins";
        private static readonly string ParameterCacheUrlAgeMinsDescription =
            "This specifies the default number of minutes we should maintain cached URLs for.";

        /// <summary>
        /// The minimum is one minute and the default is 60 * 24 = 1440 minutes; the callback turns
        /// the value into _maxCacheAge with TimeSpan.FromMinutes.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits CacheUrlsAgeMinsLimits = new ConfigParameterIntegerLimits(1, int.MaxValue, 60 * 24);
        protected static readonly bool CacheUrlsDefault = false;
        private static readonly string ParameterOrchestraBenchmarkTestClient = "GlimpseSiteOrchestraBenchmarkTestClient";
        private static readonly string ParameterOrchestraBenchmarkTestClientDescription =
            "This CSV specifies the client(s) that will be used for sites that are Orchestra Benchmark Tests. Could be overridden by the site.";
        private static readonly string ParameterOrchestraBenchmarkTestClientDefault = "101"; // All Clients
        private const string ParameterCustomUrlTruncationTimeoutMSecs = "GlimpseSiteCustomUrlTruncationTimeout";
        private const string ParameterCustomUrlTruncationTimeoutMSecsDescription = "This specifies the number of mSecs before a custom URL truncation regex will timeout.\r\nIf set to zero, then no timeout will be used.";
        /// <summary>
        /// With a minimum of 0, a timeout of zero stays within range.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterCustomUrlTruncationTimeoutMSecsLimits = new ConfigParameterIntegerLimits(0, int.MaxValue, 500);
        private const string ParameterPackageBillingFrequencyMins = "GlimpseSitePackageBillingFrequencyMins";
        private const string ParameterPackageBillingFrequencyMinsDescription = "This specifies the frequency in minutes for calculating billing for glimpse site packages.\r\nThe default is 30 minutes. The frequency will be ignored for the first feed of each day.";
        /// <summary>
        /// The minimum of 5 stops the billing frequency from being set to zero or below.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPackageBillingFrequencyMinsLimits = new ConfigParameterIntegerLimits(5, int.MaxValue, 30);

        /// <summary>
        /// Written compressed because the constructor sets IsCompressed to true.
        /// </summary>
        private const string FeederFileName = "feeder_glimpse_site.dat.gz";

        /// <summary>
        /// These are the query keys that the monitor page accepts, and they are the same letters
        /// listed in MonitorDescription: d, cache, all, est, g and gc.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";
        private const string MonitorParameterCache = "cache";
        private const string MonitorParameterCacheAll = "all";
        private const string MonitorParameterEndpointScheduledTests = "est";
        private const string MonitorParameterSonarGroupId = "g";
        public const string MonitorParameterSonarGroupIdConfiguration = "gc";

        #region EndpointScheduledTests

        private const int AllDivisionsDefault = 101;
        private const int AllClientsDefault = 101;
        private const int AllPartitionsDefault = 7;
        private const int DefaultCapacityEndpointScheduledTests = 1001;
        private const int DefaultCapacityEndpointScheduledTestsTargeting = 1001;

        #endregion EndpointScheduledTests

        #region Sonar
        private const int SonarDivisionsDefault = 101;
        private const int SonarGroupDictionarySizeMax = 10001;
        private const int SonarGroupDictionarySizeMin = 101;
        private const double SonarToNonSonarRatio = 0.2;
        /// <summary>
        /// Holds 21 target types in a fixed order; changing the order changes the sequence in which
        /// target types are taken when this list is walked by position.
        /// </summary>
        private static readonly List<AvailableObjectType> ScheduleOrderByTargetType = new List<AvailableObjectType>
        {
            AvailableObjectType.Correlations,
            AvailableObjectType.CorrelationGroups,
            AvailableObjectType.CorrelationToSites,
            AvailableObjectType.Device,
            AvailableObjectType.DevicesCustomized,
            AvailableObjectType.DevicesStandard,
            AvailableObjectType.AvailabilityDeviceGroups,
            AvailableObjectType.Label,
            AvailableObjectType.LabelGroups,
            AvailableObjectType.LabelGroupLabels,
            AvailableObjectType.AvailabilityOriginGroups,
            AvailableObjectType.AvailabilityAliasGroups,
            AvailableObjectType.Locations,
            AvailableObjectType.AvailabilityLocationGroups,
            AvailableObjectType.AvailabilityOperatingSystemGroup,
            AvailableObjectType.AvailabilityProtocolGroup,
            AvailableObjectType.AvailabilityResourceGroups,
            AvailableObjectType.AvailabilityScope,
            AvailableObjectType.Scope,
            AvailableObjectType.ShortestPath,
            AvailableObjectType.Sites,
        };

        #endregion Sonar
        /// <summary>
        /// Keeps the container most recently passed to AddParameters.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;
        /// <summary>
        /// These static backing values are written by the parameter callbacks and only reach the
        /// instance when Initialize copies them, so a change made after Initialize does not reach
        /// the instance properties through this path.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static FeederGlimpseSiteJob _instance;
        private static int _maxCachedMetricsStatic;
        private static int _runFreqSecDeltaStatic;
        private static int _runFreqSecFullStatic;
        /// <summary>
        /// Serialises Init so two threads cannot both create the singleton.
        /// </summary>
        private static object _lockGlimpseSite = new object();
        private static object _lockCache = new object();
        private static bool _cacheUrls;
        /// <summary>
        /// Set only by the cache-age parameter callback; until that callback runs it stays
        /// TimeSpan.Zero.
        /// </summary>
        private static TimeSpan _maxCacheAge;
        private bool _allowInactiveSites;
        private FeederMachineJob _feederMachineJob;
        private FeederCustomTestDataElementJob _feederCustomTestDataElementJob;
        private GlimpseEndpointScheduledTestStateDictionaryJob _endpointScheduledTestStateDictionaryJob;
        /// <summary>
        /// Built in the constructor as a whole number of days with no hour, minute or second part.
        /// </summary>
        private TimeSpan _spanMaxInactiveChangeDateAgeInDays;
        private GlimpseSiteMaxPageViewsPerSessionDictionary _newestGlimpseSiteMaxPageViewsPerSessionDictionary;
        private GlimpseSiteMaxPageViewsPerSessionDictionary _oldestGlimpseSiteMaxPageViewsPerSessionDictionary;
        private SqlConnection _connReports;
        /// <summary>
        /// Starts at DateTime.MinValue until a billing calculation time is recorded.
        /// </summary>
        private DateTime _lastBillingCalculation = DateTime.MinValue;
        protected object _lockMaxPageViewsPerSessionDictionary = new object();
        private string _connectionStringReports = null;
        /// <summary>
        /// These two URL caches map in opposite directions: one maps a site id to the set of URLs
        /// stored for it, and the other maps a URL to its site id and the time it was last seen.
        /// </summary>
        private Dictionary<int, HashSet<string>> _dictionarySiteToStoredUrls = new Dictionary<int, HashSet<string>>();
        private Dictionary<string, Tuple<int, DateTime>> _dictionaryUrlToSiteAndLastSeenTime = new Dictionary<string, Tuple<int, DateTime>>();
        #region EndpointScheduledTests

        /// <summary>
        /// These grouping dictionaries start out null; CountDivisionToSites and
        /// CountEndpointScheduledTests report 0 until they are assigned.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<FeederGlimpseSite>>> _dictionaryDivisionToSonarGroupSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionaryDivisionToSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionaryClientToSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionaryPartitionToSites;
        private Dictionary<int, List<FeederGlimpseSite>> _dictionarySonarGroupSites;
        private Dictionary<int, GlimpseSonarConfigurationData> _dictionarySonarGroupConfigurations;
        private Dictionary<int, GlimpseSonarDefaultApp> _dictionaryGlimpseSonarDefaultApps;
        private Dictionary<int, FeederGlimpseSite> _dictionaryEndpointScheduledTestsPrevious;
        /// <summary>
        /// Outer key is a sonar-group id; the inner key is the (ResourceScopeId, ResourceId) pair,
        /// as named in CountTargetingForEndpointScheduledTestsFull. Reads go through
        /// _lockEndpointScheduledTestsTargeting.
        /// </summary>
        private Dictionary<int, Dictionary<(byte, long), EndpointScheduledTestsTargeted>> _dictionarySonarGroupTargetingForEndpointScheduledTests;
        private int _checkEndpointScheduledTestsByOrderIndex = 0;
        private object _lockEndpointScheduledTestsTargeting = new object();

        #endregion EndpointScheduledTests

        /// <summary>
        /// Protected, so outside derived types the only way to get an instance is the static Init,
        /// which enforces the singleton.
        /// </summary>
        protected FeederGlimpseSiteJob(bool useConnection, bool useConnectionWithDictionary, string connectionStringReports = null)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            // Converts the day count from ReportFeederTestFlyweightJob into a TimeSpan; for
            // example, 30 gives a span of 30 days exactly.
            _spanMaxInactiveChangeDateAgeInDays = new TimeSpan(ReportFeederTestFlyweightJob.MaxInactiveChangeDateAgeInDays, 0, 0, 0);
            _connectionStringReports = connectionStringReports;
        }

        public bool AllowInactiveSites { get => _allowInactiveSites; set => _allowInactiveSites = value; }

        #region EndpointScheduledTests

        /// <summary>
        /// Read without a lock; the null-conditional gives 0 when the dictionary has not been built
        /// yet.
        /// </summary>
        public int CountDivisionToSites => _dictionaryDivisionToSites?.Count ?? 0;
        public int CountEndpointScheduledTests => _dictionaryEndpointScheduledTestsPrevious?.Count ?? 0;
        /// <summary>
        /// Takes the same lock that guards the targeting dictionary, so a count is not read while
        /// another holder of that lock replaces or changes it.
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
        /// Adds up the inner dictionary sizes; for example, two sonar groups with 3 and 5 targeted
        /// entries give 8, whereas CountTargetingForEndpointScheduledTests would give 2.
        /// </summary>
        public int CountTargetingForEndpointScheduledTestsFull
        {
            get
            {
                lock (_lockEndpointScheduledTestsTargeting)
                {
                    int c = 0;
                    // Returns 0 when the dictionary is either null or empty.
                    if (0 < (_dictionarySonarGroupTargetingForEndpointScheduledTests?.Count ?? 0))
                    {
                        foreach (Dictionary<(byte ResourceScopeId, long ResourceId), EndpointScheduledTestsTargeted> d in _dictionarySonarGroupTargetingForEndpointScheduledTests.Values)
                            c += d.Count;
                    }
                    return c;
                }
            }
        }

        #endregion EndpointScheduledTests

        /// <summary>
        /// Before Initialize sets _feederMachineJob, the null-conditional comparison is false, so
        /// only the base text is shown; the cache, gc and est help is added only when the machine's
        /// application type is Feeder.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                CultureInfo ci = CultureInfo.InvariantCulture;
                string baseDescription = "Displays either the {0} totals or a specific {0}'s detailed information "
                     + " via the parameter 'id', provided that the process is not a feeder process.\n"
                     + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
                     + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\n"
                     + "Furthermore, you can also search by division via the 'd' parameter.\n"
                     + "You can also search by the 'Sonar-Group' via the 'g' parameter to any associated 'GlimpseSite' objects for that entity.";
                string extraInformation = _feederMachineJob?.ServerApplicationType == AvailableApplicationType.Feeder
                                        ? "\nYou can also search cached-urls by site via the  'cache' parameter, or via the 'all' parameter to show all cached-urls for all sites.\n"
                                        + "You can also view a particular sonar-group-configuration for a particular sonar-group via the 'gc' parameter.\n"
                                        + "You can also view the cached endpoint-scheduled-tests via the 'est' parameter."
                                        : string.Empty;

                // Uses the invariant culture, so every {0} in the joined text becomes
                // "GlimpseSite" no matter what the server's locale is.
                return string.Format(ci, baseDescription + extraInformation, FeederJobType);
            }
        }
        public override string MonitorName => "glimpse-site";
        /// <summary>
        /// isHost defaults to true, and in that mode only the shared settings are registered.
        /// Passing false also registers the run frequencies, the feed timestamps and the targeting
        /// maximums, which are the values that Initialize copies when UseConnection is set.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Stores the container even in host mode.
            _parameters = parameters;
            if (!isHost)
            {
                // DoneWith attaches an OnSetValue handler that casts the sender back to
                // ConfigParameter and copies the typed value into the matching static field.
                parameters.Add(new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    DeltaFullFeederJob.RunFreqSecDeltaLimits)
                .DoneWith(x => x.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt));

                parameters.Add(new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    DeltaFullFeederJob.RunFreqSecFullLimits)
                .DoneWith(x => x.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt));

                // Each of these timestamps defaults to DateTime.MinValue; Initialize passes the
                // value through ChangeDateLimits.Validate before it is used.
                parameters.Add(new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTime)
                .DoneWith(x => x.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime));

                parameters.Add(new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                     DateTime.MinValue, ConfigParameter.InputTypes.DateTime)
                .DoneWith(x => x.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime));

                parameters.Add(new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                     DateTime.MinValue, ConfigParameter.InputTypes.DateTime)
                .DoneWith(x => x.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime));

                // IntConfigParameter takes the setter delegate directly instead of going through
                // the DoneWith/OnSetValue pattern used above.
                parameters.Add(new IntConfigParameter(ParameterMaxEndpointTargetedDeviceIds, ParameterMaxEndpointTargetedDeviceIdsDescription,
                    ParameterMaxEndpointTargetedDeviceIdsLimits, x => MaxEndpointTargetedDeviceIds = x));

                parameters.Add(new IntConfigParameter(ParameterMaxEndpointTargetedLocationIds, ParameterMaxEndpointTargetedLocationIdsDescription,
                    ParameterMaxEndpointTargetedLocationIdsLimits, x => MaxEndpointTargetedLocationIds = x));

                parameters.Add(new IntConfigParameter(ParameterMaxEndpointTargetedLabelIds, ParameterMaxEndpointTargetedLabelIdsDescription,
                    ParameterMaxEndpointTargetedLabelIdsLimits, x => MaxEndpointTargetedLabelIds = x));

                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedCountryStateCityIds, ParameterMaxLastMileTargetedCountryStateCityIdsDescription,
                    ParameterMaxLastMileTargetedCountryStateCityIdsLimits, x => MaxLastMileTargetedCountryStateCityIds = x));

                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedCountryStateIds, ParameterMaxLastMileTargetedCountryStateIdsDescription,
                    ParameterMaxLastMileTargetedCountryStateIdsLimits, x => MaxLastMileTargetedCountryStateIds = x));

                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedCountryIds, ParameterMaxLastMileTargetedCountryIdsDescription,
                    ParameterMaxLastMileTargetedCountryIdsLimits, x => MaxLastMileTargetedCountryIds = x));

                parameters.Add(new IntConfigParameter(ParameterMaxLastMileTargetedContinentIds, ParameterMaxLastMileTargetedContinentIdsDescription,
                    ParameterMaxLastMileTargetedContinentIdsLimits, x => MaxLastMileTargetedContinentIds = x));
            }

            parameters.Add(new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                FeederJob.MaxCachedMetricLimits)
                .DoneWith(x => x.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt));

            // These two callbacks write statics on FeederGlimpseSitePackage, so the limits apply
            // to every package and not just to this job.
            parameters.Add(new ConfigParameter(ParameterMaxWaterfallsPerDay, ParameterMaxWaterfallsPerDayDescription,
                FeederGlimpseSitePackage.MaxWaterfallsPerDayLimits)
            .DoneWith(x => x.OnSetValue += (sender, e) => FeederGlimpseSitePackage.MaxWaterfallsPerDayMax = ((ConfigParameter)sender).ValueInt));

            parameters.Add(new IntConfigParameter(ParameterMaxPageViewsPerDayMax, ParameterMaxPageViewsPerDayMaxDescription,
                FeederGlimpseSitePackage.MaxPageViewsPerDayMaxLimits, x => FeederGlimpseSitePackage.MaxPageViewsPerDayMax = x));

            parameters.Add(new ConfigParameter(ParameterCacheUrls, ParameterCacheUrlsDescription,
                CacheUrlsDefault)
                .DoneWith(x => x.OnSetValue += (sender, e) => _cacheUrls = ((ConfigParameter)sender).ValueBool));

            parameters.Add(new ConfigParameter(ParameterCacheUrlAgeMins, ParameterCacheUrlAgeMinsDescription,
                CacheUrlsAgeMinsLimits)
                .DoneWith(x => x.OnSetValue += (sender, e) => _maxCacheAge = TimeSpan.FromMinutes(((ConfigParameter)sender).ValueInt)));
            parameters.Add(new IntConfigParameter(ParameterCustomUrlTruncationTimeoutMSecs, ParameterCustomUrlTruncationTimeoutMSecsDescription,
                ParameterCustomUrlTruncationTimeoutMSecsLimits, x => CustomUrlTruncationTimeoutMSecs = x));
            parameters.Add(new IntConfigParameter(ParameterPackageBillingFrequencyMins, ParameterPackageBillingFrequencyMinsDescription,
                ParameterPackageBillingFrequencyMinsLimits, x => BillingCalculationFrequencyMinutes = x));
            // Every new value rebuilds OrchestraBenchmarkTestClients from scratch.
            parameters.Add(new StringConfigParameter(ParameterOrchestraBenchmarkTestClient, ParameterOrchestraBenchmarkTestClientDescription,
                ParameterOrchestraBenchmarkTestClientDefault, x => UpdateOrchestraClientList(x)));
            // The callback captures the parameter name so that a parse-failure log entry can say
            // which setting was rejected.
            parameters.Add(new StringConfigParameter(ParameterJavaScriptProviderWithTestTimeVersion, ParameterJavaScriptProviderWithTestTimeVersionDescription,
                 ParameterJavaScriptProviderWithTestTimeVersionDefault, val => SetJavaScriptProviderWithTestTimeVersion(val, ParameterJavaScriptProviderWithTestTimeVersion,
                (x) => JavaScriptProviderWithTestTimeVersion = x)));
        }

        /// <summary>
        /// Shortcut for the full Init with useConnectionWithDictionary false and no reports
        /// connection string.
        /// </summary>
        public static FeederGlimpseSiteJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton and registers it with MonitorQuerySingleton under the lock; any
        /// later call throws instead of returning the existing instance.
        /// </summary>
        public static FeederGlimpseSiteJob Init(bool useConnection, bool useConnectionWithDictionary, string connectionStringReports = null)
        {
            lock (_lockGlimpseSite)
            {
                if (_instance == null)
                {
                    _instance = new FeederGlimpseSiteJob(useConnection, useConnectionWithDictionary, connectionStringReports);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>
        /// A switch expression with a single real case: every site type other than Event falls
        /// through to null.
        /// </summary>
        private static FeederGlimpseSitePackage GetDefaultPackage(FeederGlimpseSite glimpseSite)
        {
            // The default packages are used to provide configurable defaults to each new package that is created for a site
            // This also allows us to programmatically detect packages that we should not alert on when they go over
            // e.g. We don't alert for packages created from the default package of Event.
            return glimpseSite.GlimpseSiteType switch
            {
                AvailableGlimpseSiteType.Event => FeederGlimpseSitePackage.DefaultEventPackage,
                _ => null,
            };
        }

        /// <summary>
        /// Always assigns a new list, so "0", an empty string or null each leave an empty, non-null
        /// list.
        /// </summary>
        private static void UpdateOrchestraClientList(string clientList)
        {
            OrchestraBenchmarkTestClients = new List<long>();
            if (clientList != "0" && !string.IsNullOrEmpty(clientList))
            {
                // Splits on commas, parses each piece with long.TryParse, drops pieces that do not
                // parse without any message, and removes duplicates through the HashSet. For
                // example, "7, 5,7,x" yields the values 7 and 5, because the default integer style
                // accepts leading and trailing spaces.
                HashSet<long> values = new HashSet<long>();
                foreach (string val in clientList.Split(','))
                {
                    if (long.TryParse(val, out long value))
                        values.Add(value);
                }
                OrchestraBenchmarkTestClients.AddRange(values);
            }
        }

        /// <summary>
        /// Does not throw; when the string fails to parse, the setter is not called and an error is
        /// logged only if a logger is present.
        /// </summary>
        private static void SetJavaScriptProviderWithTestTimeVersion(string version, string propertyName, Action<(int, int, int, int)> setProperty)
        {
            if (StringUtility.TryParseVersionString(version, out var parsedVersion))
            {
                setProperty(parsedVersion);
            }
            else
            {
                LoggerSingleton.Log?.From().Error($"Could not set {propertyName}. Unable to parse parameter as a valid version. Versions should be in <major>.<minor>.<build>.<revision> format.");
            }
        }

        /// <summary>
        /// The order matters here: the base stores the dictionary first, then UpdateDictionaries
        /// builds the groupings from it, and only after the state job reference is set does the
        /// targeting update run.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseSite> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateDictionaries();
            _endpointScheduledTestStateDictionaryJob = GlimpseEndpointScheduledTestStateDictionaryJob.Instance;
            UpdateEndpointScheduledTestTargeting();
        }

        /// <summary>
        /// MaxCachedMetrics is always copied. The feed timestamps and run frequencies are copied
        /// only when UseConnection is true, and the three dates are normalised by
        /// ChangeDateLimits.Validate before they are assigned. The sibling singleton references are
        /// fetched before base.Initialize runs.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            _endpointScheduledTestStateDictionaryJob = GlimpseEndpointScheduledTestStateDictionaryJob.Instance;
            _feederMachineJob = FeederMachineJob.Instance;
            _feederCustomTestDataElementJob = FeederCustomTestDataElementJob.Instance;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // Every file this job writes gets a DeltaFullFeederFileHeader built with this fixed
            // byte value.
            return new DeltaFullFeederFileHeader((byte)24);
        }

        /// <summary>
        /// Returns false without writing when the machine-job validation fails. If the base write
        /// fails, nothing is rebuilt or sent and its false result is passed back. After a
        /// successful write, the dictionaries are rebuilt only in dictionary mode, billing is
        /// updated only when the application type is Server, and the file is then sent on.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) return false;
            bool result = base.DoWorkWriting();
            if (result)
            {
                if (UseConnectionWithDictionary)
                {
                    UpdateDictionaries();

                    if (FeederGenericJobUtility.ApplicationType == AvailableApplicationType.Server)
                        UpdateBilling();
                }
                // The two flags are combined with a bitwise OR, so both kinds of destination
                // receive the file; if no machine job is set, the null-conditional skips sending.
                _feederMachineJob?.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return result;
        }
    }
}
