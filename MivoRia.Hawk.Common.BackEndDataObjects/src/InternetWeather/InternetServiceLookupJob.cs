/*
 * Matches test results against known internet services by host name, host regex, URL regex, IP
 * address, ASN and IsDown names, and records the matched service ids on synthetic test results.
 * Most entry points build an InternetServiceTestLookupData from feeder data plus overrides for the
 * client, division, product, folder and test. They then run each kind of lookup into it and read
 * back its SystemServices and StackMapServices dictionaries. A process-wide ConcurrentDictionary
 * caches the services found for each IP address, and a separate interlocked counter caps its size;
 * DoWork periodically removes entries older than MaxIpAddrCacheSecs. Configuration parameters
 * registered in AddParameters set the static limits and the switch that turns detection on or off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

// ReSharper disable LoopCanBeConvertedToQuery (was not for .NET 4 or below)

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
    public class InternetServiceLookupJob : Job
    {
        #region Classes and Structs

        // This class doesn't inherit from AbstractCustomDataObjectWithId just to save memory space
        private struct TestRunMetaData
        {
            // ReSharper disable UnusedAutoPropertyAccessor.Local
            public int ClientId { get; }
            /// <summary>
            /// Only the ids are kept here; GetOverrides reads them through the functions in
            /// OverrideTypes to build the keys it looks up.
            /// </summary>
            public int DivisionId { get; }
            public int FolderId { get; }
            public int ProductId { get; }
            public long TestId { get; }
            // ReSharper restore UnusedAutoPropertyAccessor.Local

            public TestRunMetaData(int clientId, int divisionId, int productid, int folderId, long testId)
            {
                // The constructor takes productId before folderId, which is not the order the
                // properties are declared in, so callers must follow the parameter list rather
                // than the property list.
                this.ClientId = clientId;
                this.DivisionId = divisionId;
                this.ProductId = productid;
                this.FolderId = folderId;
                this.TestId = testId;
            }
        }

        #endregion Classes and Structs

        #region Static Fields and Constants

        /// <summary>
        /// Each entry pairs an override scope with a function that pulls the matching id out of a
        /// TestRunMetaData. GetOverrides walks the entries in array order, so later entries can
        /// overwrite add and exclude values set by earlier ones for the same service id.
        /// </summary>
        private static readonly (AvailableObjectType typeAvailable, Func<TestRunMetaData, long> FuncGetLookupId)[] OverrideTypes;
        /// <summary>
        /// One set with two uses: waterfall lookups pass it as ExcludeServiceTypes, and DNS trace
        /// lookups pass it as OnlyIncludeServiceTypes, so each result kind matches a different
        /// group of service types.
        /// </summary>
        private static readonly HashSet<byte> SetIncludeOrExcludeDnsType;

        /// <summary>
        /// Metric keys sent to TimeIntervalMetricJob. Host lookups report under the Url key, host
        /// regex lookups under the UrlRegex key, and URL regex lookups under the FullUrlRegex key.
        /// </summary>
        private const string TimeIntervalKeyFindByIsDown = "find-internet-service-by-isdown-span";
        private const string TimeIntervalKeyFindByAsn = "find-internet-service-by-asn-span";
        private const string TimeIntervalKeyFindByUrl = "find-internet-service-by-url-span";
        private const string TimeIntervalKeyFindByUrlRegex = "find-internet-service-by-url-regex-span";
        private const string TimeIntervalKeyFindByFullUrlRegex = "find-internet-service-by-full-url-regex-span";
        private const string TimeIntervalKeyFindByIp = "find-internet-service-by-ip-span";
        private const string TimeIntervalKeyFindByIpCacheAttempts = "find-internet-service-by-ip-cache-attempts";
        private const string TimeIntervalKeyFindInternetServiceTotal = "find-internet-service-total-span";

        /// <summary>
        /// Description text sent with each metric so the metric job can show what the value
        /// measures.
        /// </summary>
        private const string TimeIntervalKeyFindByIsDownSpanDescription =
            "This measures the duration of a IsDown lookup. The average is the time in mSecs to do the lookup.";

        private const string TimeIntervalKeyFindByIpCacheAttemptsDescription =
            "This measures the number of IP address cache attempts and indicates if the attempts were successful";

        private const string TimeIntervalMonitorIpLookupSpanDescription =
            "This measures the duration of a IP address lookup. The average is the time in mSecs to do the lookup.";

        private const string TimeIntervalMonitorUrlLookupSpanDescription =
            "This measures the duration of a Url lookup. The average is the time in mSecs to do the lookup.";

        private const string TimeIntervalMonitorUrlRegexLookupSpanDescription =
            "This measures the duration of a Url Regex lookup. The average is the time in mSecs to do the lookup.";

        private const string TimeIntervalMonitorFullUrlRegexLookupSpanDesciption =
            "This measures the duration of a Full Url Regex lookup. The average is the time in mSecs to do the lookup.";

        private const string TimeIntervalMonitorAsnLookupSpanDescription =
            "This measures the duration of a Asn lookup. The average is the time in mSecs to do the lookup.";

        private const string TimeIntervalMonitorTotalLookupSpanDescription =
            "This measures the total duration for determining the services used by a test. The average is the time in mSecs to do the lookup.";

        /// <summary>
        /// Limits applied by IntConfigParameter when the matching configuration values are read in
        /// AddParameters.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxIpAddrCacheSecsLimits;
        private static readonly ConfigParameterIntegerLimits ParameterMaxIpAddrCacheSizeLimits;
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecsLimits;

        /// <summary>
        /// Configuration names; AddParameters wires each one to a setter of the matching static
        /// property below.
        /// </summary>
        private const string ParameterMaxIpAddrCacheSecs = "InternetServiceIpAddrMaxCacheSecs";
        private const string ParameterMaxIpAddrCacheSecsDescription = "Specifies the maximum number of seconds to keep a CachedIpServiceSet in cache.";
        private const string ParameterMaxIpAddrCacheSize = "InternetServiceIpAddrMaxCacheSize";
        private const string ParameterMaxIpAddrCacheSizeDescription = "Specifies the maximum number of cached elements.";
        private const string ParameterRunFreqSecs = "InternetServieIpAddrCleanupFreqSec";
        private const string ParameterRunFreqSecsDescription = "This specifies the frequency in seconds of cleaning the cached IP addresses for internet service lookups.";

        /// <summary>
        /// Name and description of the on/off switch that PopulateInternetServices checks before
        /// doing any work.
        /// </summary>
        private static readonly string ParameterInternetServicesDetectionEnabled;
        private static readonly string ParameterInternetServicesDetectionEnabledDescription;
        private const bool ParameterInternetServicesDetectionEnabledDefault = true;

        /// <summary>
        /// Lowest format versions needed to carry service lists. When services are found, a
        /// waterfall metric's VersionFull or a DNS group stat's Version is raised to these values,
        /// and never lowered.
        /// </summary>
        private const byte MinSyntheticNodeWaterfallMetricVersion = 10;
        private const byte MinDnsTraceDataVersion = 7;
        private const byte MinDnsTraceDataLevelGroupStatsVersion = 5;
        private const byte MinVersionToPopulateStackMapServices = 6;
        /// <summary>
        /// Number of entries added to the IP cache, kept outside the dictionary so TryAddToIpCache
        /// can test the size cap without calling Count. Additions increment it and expiry subtracts
        /// the number of entries removed.
        /// </summary>
        private static long _countIpAddrCache;

        /// <summary>
        /// Shared IP cache, created on first use by the lookup paths and replaced by Clear.
        /// Per-division custom lookups use their own cache on the lookup group instead of this one.
        /// </summary>
        private static ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> _dictionaryIpAddrCache;

        #endregion Static Fields and Constants

        #region Public Static Properties

        /// <summary>
        /// Interlocked.Add with zero gives an atomic read of the 64-bit counter, which a plain read
        /// does not guarantee on 32-bit processes.
        /// </summary>
        public static long CountIpAddrCache => Interlocked.Add(ref _countIpAddrCache, 0);

        /// <summary>
        /// Set once by Init. AddParameters checks it so that a run frequency change can reach the
        /// live job.
        /// </summary>
        public static InternetServiceLookupJob Instance { get; private set; }
        /// <summary>
        /// Read by the public PopulateInternetServices; when false, results are left without
        /// service data.
        /// </summary>
        public static bool IsInternetServiceDetectionEnabled { get; set; }

        /// <summary> Max number of seconds to remain in the cache. </summary>
        public static int MaxIpAddrCacheSecs { get; private set; }

        /// <summary>
        /// TryAddToIpCache adds nothing once _countIpAddrCache reaches this value; entries already
        /// in the cache can still be updated.
        /// </summary>
        public static int MaxIpCacheSize { get; private set; }

        /// <summary>
        /// Kept as a static copy so the configured frequency is not lost when it is read before
        /// Init creates the instance.
        /// </summary>
        public static int RunFreqSecsStatic { get; private set; }

        #endregion Public Static Properties

        #region Static Methods

        /// <summary>
        /// A second call throws rather than replacing the job, so Instance always refers to the
        /// first job created.
        /// </summary>
        public static InternetServiceLookupJob Init()
        {
            if (Instance != null)
                throw new SingletonAlreadyInitializedException("Job");

            return Instance = new InternetServiceLookupJob();
        }

        /// <summary>
        /// Each setter writes a static property, so values applied before Init still take effect.
        /// The run-frequency setter also updates RunFrequencySec on the live job when one exists,
        /// so it is the only setting that changes an already running job directly.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(
                new IntConfigParameter(
                    ParameterMaxIpAddrCacheSecs,
                    ParameterMaxIpAddrCacheSecsDescription,
                    ParameterMaxIpAddrCacheSecsLimits,
                    x => MaxIpAddrCacheSecs = x)
            );

            parameters.Add(
                new IntConfigParameter(
                    ParameterMaxIpAddrCacheSize,
                    ParameterMaxIpAddrCacheSizeDescription,
                    ParameterMaxIpAddrCacheSizeLimits,
                    x => MaxIpCacheSize = x)
            );

            parameters.Add(
                new IntConfigParameter(
                    ParameterRunFreqSecs,
                    ParameterRunFreqSecsDescription,
                    ParameterRunFreqSecsLimits,
                    x =>
                    {
                        // The static copy is always updated first; the instance is updated only if
                        // Init has already run.
                        RunFreqSecsStatic = x;
                        if (InternetServiceLookupJob.Instance != null) InternetServiceLookupJob.Instance.RunFrequencySec = x;
                    })
            );

            parameters.Add(
                new BoolConfigParameter(
                    ParameterInternetServicesDetectionEnabled,
                    ParameterInternetServicesDetectionEnabledDescription,
                    ParameterInternetServicesDetectionEnabledDefault,
                    x => { IsInternetServiceDetectionEnabled = x; })
            );
        }

        /// <summary>
        /// Swaps in a new dictionary instead of clearing the old one and resets the counter to
        /// zero. A lookup still holding the old reference can finish against it without changing
        /// the new cache's count.
        /// </summary>
        public static void Clear()
        {
            _dictionaryIpAddrCache = new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>();
            Interlocked.Exchange(ref _countIpAddrCache, 0);
        }

        /// <summary>
        /// The size check reads the counter without Interlocked, so concurrent adds can push the
        /// count slightly past MaxIpCacheSize. A new address stores a CachedInternetServiceSet
        /// stamped with utcNow and bumps the counter. An address already present gets the new
        /// services merged into its existing set through AddService.
        /// </summary>
        private static void TryAddToIpCache(
            DateTime utcNow,
            IPAddressStruct ipToFind,
            Dictionary<int, int> dictionaryServices,
            ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> dictionaryIpAddrCache)
        {
            // Only new entries are blocked by the cap, but this early return also skips merging
            // into entries that already exist.
            if (_countIpAddrCache >= MaxIpCacheSize) return;

            dictionaryIpAddrCache.AddOrUpdate(
                ipToFind,
                (key) =>
                {
                    var result = new CachedInternetServiceSet(dictionaryServices, utcNow);
                    Interlocked.Increment(ref _countIpAddrCache);
                    return result;
                },
                (key, oldValue) =>
                {
                    foreach (var item in dictionaryServices)
                    {
                        // The update path does not pass utcNow, so the entry keeps the timestamp
                        // it was first added with, and expiry is measured from then.
                        oldValue.AddService(item.Key, item.Value);
                    }
                    return oldValue;
                });
        }

        /// <summary>
        /// Runs every kind of lookup against a caller-supplied lookup data: overrides first, then
        /// hosts, URLs, addresses with their ASNs, and explicit ASNs. It then finalizes the
        /// services and finally adds at most one IsDown match. Null or empty arrays skip that kind
        /// of lookup. The returned dictionaries are the lookup data's own, not copies.
        /// </summary>
        public static (Dictionary<int, int> dictionarySystemServices, Dictionary<int, int> dictionaryStackMapServices) LookupMatchingServices(
            InternetServiceTestLookupData testLookupData,
            string[] hosts = null,
            IPAddressStruct[] addresses = null,
            string[] urls = null, int[] asns = null,
            string[] isDownNames = null,
            bool useIpCache = true,
            bool useSystemServicesOnly = false)
        {
            // Replacement overrides and add overrides are mutually exclusive here: when any
            // replacement exists, add overrides are not applied.
            var hasReplacements = testLookupData.HasReplacementOverrides;
            if (hasReplacements)
                testLookupData.ApplyReplacementOverrides();
            else
                testLookupData.ApplyAddOverrides();

            if (hosts?.Length > 0)
            {
                foreach (var host in hosts)
                {
                    // The lookup data works on its Current* properties, so each host is set there
                    // before its two matchers run.
                    testLookupData.CurrentHostName = host;
                    testLookupData.AddServicesMatchingHost(useSystemServicesOnly);
                    testLookupData.AddServicesMatchingHostRegex(useSystemServicesOnly);
                }
            }

            if (urls?.Length > 0)
            {
                foreach (var url in urls)
                {
                    testLookupData.CurrentUrl = url;
                    testLookupData.AddServicesMatchingUrlRegex(useSystemServicesOnly);
                }
            }

            var utcNow = DateTime.UtcNow;

            if (addresses?.Length > 0)
            {
                Dictionary<int, int> servicesToAddToCache = null;

                // The shared cache is created lazily only when caching is wanted. With useIpCache
                // false and no cache yet, the null reference is passed through below.
                if (useIpCache && _dictionaryIpAddrCache == null) _dictionaryIpAddrCache = new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>();

                foreach (var optimizedIpAddress in addresses)
                {
                    testLookupData.CurrentIpAddress = optimizedIpAddress;
                    // Unlike the private overload, the ASN lookup below runs even when the address
                    // matched, passing on skipSystemServices so that the ASN step can return
                    // early.
                    var (_, skipSystemServices) = testLookupData.AddServicesMatchingIPAddress(_dictionaryIpAddrCache, ref servicesToAddToCache, false);
                    AddMatchingServicesByAsn(testLookupData, skipSystemServices, utcNow, useIpCache, ref servicesToAddToCache, useSystemServicesOnly);
                    if (servicesToAddToCache != null)
                    {
                        // One dictionary is reused across addresses: whatever the IP and ASN steps
                        // collected is merged into the cache under this address and then cleared
                        // for the next one.
                        TryAddToIpCache(utcNow, optimizedIpAddress, servicesToAddToCache, _dictionaryIpAddrCache);
                        servicesToAddToCache.Clear();
                    }
                }
            }

            if (asns?.Length > 0)
            {
                Dictionary<int, int> servicesToAddToCache = null;

                foreach (var asn in asns)
                {
                    // Explicit ASNs are looked up with skipSystemServices false and caching on;
                    // the collected services are not written to the IP cache, since no address
                    // goes with them.
                    AddMatchingServicesByAsn(asn, testLookupData, false, true, ref servicesToAddToCache, useSystemServicesOnly);
                }
            }

            // Finalization happens before the IsDown step, so the IsDown service added below goes
            // straight into SystemServices after finalization.
            testLookupData.FinalizeServices();

            var isDownServices = LookupMatchingIsDownServices(utcNow, isDownNames);
            // FirstOrDefault on an empty list yields a default tuple, and a null list falls back
            // to default as well; both give serviceId 0, which the next check rejects.
            var pair = isDownServices?.FirstOrDefault() ?? default;
            if (pair.serviceId > 0)
            {
                testLookupData.SystemServices = testLookupData.SystemServices ?? new Dictionary<int, int>();
                // The IsDown match score overwrites any score already recorded for the same
                // service id.
                testLookupData.SystemServices[pair.serviceId] = pair.matchScore;
            }

            return (testLookupData.SystemServices, testLookupData.StackMapServices);
        }

        /// <summary>
        /// Convenience overload that builds the lookup data from ids first. All ids zero means no
        /// excludes or overrides are loaded, and a zero locationId leaves Location unset.
        /// </summary>
        public static (Dictionary<int, int> dictionarySystemServices, Dictionary<int, int> dictionaryStackMapServices) LookupMatchingServices(
            string[] hosts = null,
            IPAddressStruct[] addresses = null,
            string[] urls = null, int[] asns = null,
            string[] isDownNames = null,
            bool useIpCache = true,
            int clientId = 0, int divisionId = 0, int productId = 0, int folderId = 0, long testId = 0, bool useSystemServicesOnly = false, int locationId = 0)
        {
            return LookupMatchingServices(
                InitializeTestLookupData(clientId, divisionId, productId, folderId, testId, locationId),
                hosts,
                addresses,
                urls,
                asns,
                isDownNames,
                useIpCache,
                useSystemServicesOnly
                );

        }

        #region Custom Internet Services Methods

        /// <summary>
        /// Returns only the matched custom service ids, or null when the division has no lookup
        /// group or nothing matched.
        /// </summary>
        public static ICollection<int> LookupMatchingCustomInternetServices(string host, IPAddressStruct? address, string url, int divisionId)
        {
            var dictionaryCustomInternetServices = LookupMatchingCustomInternetServicesFull(host, address, url, divisionId);
            return dictionaryCustomInternetServices?.Keys;
        }

        /// <summary>
        /// Runs host, host regex, URL regex, IP and ASN matching against the division's custom
        /// service lookup group, always limited to system services. It uses the group's own IP
        /// cache instead of the shared one. Matches whose feeder item is missing or not marked
        /// IsInclude are removed. An empty result is returned as null, never as an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<int, int> LookupMatchingCustomInternetServicesFull(string host, IPAddressStruct? address, string url, int divisionId)
        {
            var feederCustomInternetService = FeederCustomInternetServiceJob.Instance;
            var lookupGroup = feederCustomInternetService?.FindInternetServiceDetailsLookupGroupByDivision(divisionId);
            // No feeder job or no group for this division means there is nothing to match against.
            if (lookupGroup == null) return null;

            var testLookupData = new InternetServiceTestLookupData();
            testLookupData.PopulateLookups(lookupGroup);

            if (!string.IsNullOrEmpty(host))
            {
                testLookupData.CurrentHostName = host;
                testLookupData.AddServicesMatchingHost(true);
                testLookupData.AddServicesMatchingHostRegex(true);
            }

            if (!string.IsNullOrEmpty(url))
            {
                testLookupData.CurrentUrl = url;
                testLookupData.AddServicesMatchingUrlRegex(true);
            }

            if (address.HasValue)
            {
                var utcNow = DateTime.UtcNow;
                Dictionary<int, int> servicesToAddToCache = null;
                testLookupData.CurrentIpAddress = address;
                // Passing true as the last argument limits the IP match to system services, the
                // same as the host and URL matchers above.
                var (_, skipSystemServices) = testLookupData.AddServicesMatchingIPAddress(lookupGroup.DictionaryIpAddressCache, ref servicesToAddToCache, true);
                // The ASN step is skipped when the IP step asked to skip system services, because
                // this path looks for nothing else.
                if (!skipSystemServices) AddMatchingServicesByAsn(testLookupData, false, utcNow, true, ref servicesToAddToCache, true);
                if (servicesToAddToCache != null)
                {
                    TryAddToIpCache(utcNow, address.Value, servicesToAddToCache, lookupGroup.DictionaryIpAddressCache);
                    servicesToAddToCache.Clear();
                }
            }

            var dictionary = testLookupData.SystemServices;
            var count = dictionary?.Count ?? 0;
            if (count == 0) return null;

            // Ids to drop are collected first and removed afterwards, because removing entries
            // while enumerating Keys would invalidate the enumerator.
            List<int> listExcludeMatches = null;
            foreach (var serviceId in dictionary.Keys)
            {
                var item = feederCustomInternetService[serviceId];
                // A null item also fails the IsInclude check, so ids unknown to the feeder are
                // removed along with those marked as excludes.
                if (item?.IsInclude != true)
                {
                    if (listExcludeMatches == null) listExcludeMatches = new List<int>();
                    listExcludeMatches.Add(serviceId);
                }
            }

            var countExcludeMatches = listExcludeMatches?.Count ?? 0;
            for (var counter = 0; counter < countExcludeMatches; counter++)
            {
                // ReSharper disable once PossibleNullReferenceException
                dictionary.Remove(listExcludeMatches[counter]);
            }

            // For example, matches {3, 8} where only 3 is IsInclude leave {3}. If neither is
            // IsInclude the dictionary is emptied and null is returned.
            return dictionary.Count <= 0 ? null : dictionary;
        }

        #endregion Custom Internet Services Methods

        #region Internet Service, Source, and Category Lookup Methods

        /// <summary>
        /// Splits a name path into the service name and the remaining components. For example
        /// ["svc", "a", "b"] becomes name "svc" with components ["a", "b"], and a one-element array
        /// passes components as null.
        /// </summary>
        public static List<(int serviceId, int matchScore, string serviceName)> LookupMatchingIsDownServices(DateTime utcNow, string[] isDownNames)
        {
            if (isDownNames.SafeCount() == 0) return null;

            var serviceName = isDownNames[0];
            string[] restComponents = null;
            if (isDownNames.Length > 1)
            {
                restComponents = new string[isDownNames.Length - 1];
                // The copy begins at index 1, so only the elements after the service name are
                // passed on.
                Array.Copy(isDownNames, 1, restComponents, 0, restComponents.Length);
            }

            return LookupMatchingIsDownServices(utcNow, serviceName, restComponents);
        }

        /// <summary>
        /// Returns a list holding at most one match, or null when the name is empty or the feeder
        /// returns nothing. The lookup time and whether a match was found are recorded under the
        /// IsDown metric key.
        /// </summary>
        public static List<(int serviceId, int matchScore, string serviceName)> LookupMatchingIsDownServices(DateTime utcNow, string isDownServiceName, string[] components = null)
        {
            List<(int serviceId, int matchScore, string serviceName)> result = null;

            if (string.IsNullOrEmpty(isDownServiceName)) return result;

            var feederIsDownService = FeederInternetServiceJob.Instance;
            var stopWatch = new StopWatch();
            stopWatch.Start();

            var matches = feederIsDownService.LookupMatchingIsDownService(isDownServiceName, components); // get one only
            if (matches != null)
            {
                result = new List<(int serviceId, int matchScore, string serviceName)>();
                foreach (var item in matches)
                {
                    var serviceId = item.serviceId;
                    var matchScore = item.matchScore;
                    var name = item.serviceName;
                    result.Add((serviceId, matchScore, name));
                    // The break keeps only the first match the feeder yields, even when several
                    // are returned.
                    break;
                }
            }

            var matchFound = (result.SafeCount() > 0);
            // Stop(true) gives the elapsed time in milliseconds as a double, which is rounded to
            // an int for the metric.
            var spanMSecs = (int)Math.Round(stopWatch.Stop(true));

            TimeIntervalMetricJob.Instance?.AddMetric(
                TimeIntervalKeyFindByIsDown, utcNow, 0, matchFound, spanMSecs, false, null, null, TimeIntervalKeyFindByIsDownSpanDescription);

            return result;
        }

        #endregion Internet Service, Source, and Category Lookup Methods

        /// <summary>
        /// Wraps each non-null input in a one-element array and runs the id-based lookup with the
        /// IP cache on and system services only. It returns the matched system service ids, or null
        /// when there are none.
        /// </summary>
        public static IEnumerable<int> LookupMatchingRootInternetServices(string host, string url, IPAddressStruct? address, int clientId, int divisionId, int productId, int folderId, long testId)
        {
            var internetServices =
                LookupMatchingServices(
                    host != null ? new[] { host } : null,
                    address.HasValue ? new[] { address.Value } : null,
                    url != null ? new[] { url } : null,
                    null, null, true,
                    clientId, divisionId, productId, folderId, testId, true)
                    .dictionarySystemServices;

            var count = internetServices?.Keys?.Count ?? 0;
            return count > 0 ? internetServices.Keys : null;
        }

        /// <summary>
        /// Exits quietly when detection is turned off or either the internet service feeder or the
        /// override feeder has not loaded yet. Otherwise it builds the lookup data for this test
        /// and location and fills in service data for every step of the result.
        /// </summary>
        public static void PopulateInternetServices(
            int clientId, int divisionId,
            int productId, int folderId, long testId,
            PrimaryBaseSyntheticNodeTestResultsData resultsData,
            DateTime utcNow)
        {
            if (!IsInternetServiceDetectionEnabled) return;

            var feederInternetServiceOverride = FeederInternetServiceOverrideJob.Instance;
            var feederInternetService = FeederInternetServiceJob.Instance;
            if (feederInternetService?.HasDataLoaded != true || feederInternetServiceOverride?.HasDataLoaded != true) return;

            var lookupData = InitializeTestLookupData(clientId, divisionId, productId, folderId, testId, resultsData.SyntheticLocationId);

            PopulateInternetServices(lookupData, resultsData, utcNow);
        }

        /// <summary>
        /// Produces a random set of service ids, or null when the random flag says there are none.
        /// Each id is redrawn up to 10 times while it collides with one already in the set. For
        /// example, with a count of 3, if the third draw collides 11 times in a row the duplicate
        /// is added to no effect and the set holds only 2 ids.
        /// </summary>
        public static HashSet<short> RandomizeInternetServicesShort(
            IDictionary<string, RandomizeParameter> parameters,
            RandomizeParameter randomizeHasInternetServices,
            RandomizeParameter randomizeInternetServicesCount,
            RandomizeParameter randomizeInternetServiceId)
        {
            HashSet<short> internetServices = null;

            var hasInternetServices = RandomizeUtility.RandomBoolean(parameters, randomizeHasInternetServices);
            if (hasInternetServices)
            {
                var internetServicesCount = RandomizeUtility.RandomByte(parameters, randomizeInternetServicesCount);
                internetServices = new HashSet<short>();
                // The loop counter is a byte, matching the RandomByte count, so the count cannot
                // exceed 255.
                for (byte i = 0; i < internetServicesCount; i++)
                {
                    var id = RandomizeUtility.RandomShort(parameters, randomizeInternetServiceId);
                    for (byte j = 0; internetServices.Contains(id) && j < 10; j++)
                        id = RandomizeUtility.RandomShort(parameters, randomizeInternetServiceId);
                    internetServices.Add(id);
                }
            }

            return internetServices;
        }

        /// <summary>
        /// Same algorithm as RandomizeInternetServicesShort, but draws int ids and returns them in
        /// a HashSet of int.
        /// </summary>
        public static HashSet<int> RandomizeInternetServicesInt(
            IDictionary<string, RandomizeParameter> parameters,
            RandomizeParameter randomizeHasInternetServices,
            RandomizeParameter randomizeInternetServicesCount,
            RandomizeParameter randomizeInternetServiceId)
        {
            HashSet<int> internetServices = null;

            var hasInternetServices = RandomizeUtility.RandomBoolean(parameters, randomizeHasInternetServices);
            if (hasInternetServices)
            {
                var internetServicesCount = RandomizeUtility.RandomByte(parameters, randomizeInternetServicesCount);
                internetServices = new HashSet<int>();
                for (byte i = 0; i < internetServicesCount; i++)
                {
                    var id = RandomizeUtility.RandomInt(parameters, randomizeInternetServiceId);
                    for (byte j = 0; internetServices.Contains(id) && j < 10; j++)
                        id = RandomizeUtility.RandomInt(parameters, randomizeInternetServiceId);
                    internetServices.Add(id);
                }
            }

            return internetServices;
        }

        #endregion Static Methods

        #region Private Static Methods

        /// <summary>
        /// Removes entries whose StartCacheTimestamp is more than MaxIpAddrCacheSecs before utcNow
        /// and returns how many it removed. With MaxIpAddrCacheSecs 600, an entry added 601 s ago
        /// is removed and one added exactly 600 s ago is kept. The emptiness test uses the
        /// argument, but the loop walks and removes from the shared static cache.
        /// </summary>
        private static int ExpireIpAddressCache(IDictionary<IPAddressStruct, CachedInternetServiceSet> dictionaryIpAddrCache, DateTime utcNow)
        {
            var dictionaryIpAddrCacheCount = dictionaryIpAddrCache?.Count ?? 0;
            if (dictionaryIpAddrCacheCount == 0) return 0;

            var utcExpire = utcNow.AddSeconds(-MaxIpAddrCacheSecs);
            var counter = 0;
            // Enumerating a ConcurrentDictionary while removing from it is allowed and does not
            // throw, though entries added during the loop may or may not be seen.
            foreach (var item in _dictionaryIpAddrCache)
            {
                if (utcExpire <= item.Value.StartCacheTimestamp) continue;
                // Only successful removals are counted, so an entry removed by another thread in
                // the meantime is not subtracted from the cache counter twice.
                if (!_dictionaryIpAddrCache.TryRemove(item.Key, out _)) continue;
                counter++;
            }

            return counter;
        }

        /// <summary>
        /// For step-based results, walks the NextStepData chain and looks up services for each
        /// step; other results are handled as a single step. A step that is not a
        /// PrimaryBaseSyntheticNodeTestResultsData becomes null after the cast and adds nothing.
        /// The total time and whether any services were collected are recorded under the total
        /// metric key.
        /// </summary>
        private static void PopulateInternetServices(InternetServiceTestLookupData lookupData, PrimaryBaseSyntheticNodeTestResultsData resultsData, DateTime utcNow)
        {
            if (resultsData == null || lookupData == null) return;

            var stopWatch = new StopWatch();
            var servicesUsed = false;
            var stepResultsData = resultsData as ITestResultsStepData;
            if (stepResultsData != null)
            {
                while (stepResultsData != null)
                {
                    // The call is placed before the || so it runs for every step even after an
                    // earlier step already found services.
                    servicesUsed = PopulateInternetServicesPrivate(lookupData, stepResultsData as PrimaryBaseSyntheticNodeTestResultsData, utcNow) || servicesUsed;
                    stepResultsData = stepResultsData.NextStepData;
                }
            }
            else
            {
                servicesUsed = PopulateInternetServicesPrivate(lookupData, resultsData, utcNow);
            }

            var spanMsecs = (int)Math.Round(stopWatch.Stop(false));
            TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindInternetServiceTotal, utcNow, 0, servicesUsed, spanMsecs, false, null, null, TimeIntervalMonitorTotalLookupSpanDescription);
        }

        /// <summary>
        /// Builds the add, replace and exclude override sets for a test run from the feeder's
        /// overrides, which are keyed by scope and id. Values stored in the add and exclude
        /// dictionaries are negated override ids; for example, override 42 adding service 7 gives
        /// add[7] = -42. The first exclude seen clears add and replace and blocks any later ones,
        /// so a returned exclude set always comes with null add and replace.
        /// </summary>
        private static (Dictionary<short, int> dictionaryOverrideAdd, HashSet<short> setOverrideReplace, Dictionary<short, int> dictionaryOverrideExclude) GetOverrides(
            TestRunMetaData testRunMetaData,
            Dictionary<(AvailableObjectType typeAvailable, long id), List<FeederInternetServiceOverride>> dictionaryInternetServiceOverrides)
        {
            if (dictionaryInternetServiceOverrides == null || dictionaryInternetServiceOverrides.Count == 0)
                return (null, null, null);

            Dictionary<short, int> dictionaryOverrideAdd = null;
            Dictionary<short, int> dictionaryOverrideExclude = null;
            HashSet<short> setOverrideReplace = null;
            foreach (var (typeAvailable, funcGetLookupId) in OverrideTypes)
            {
                var lookupId = funcGetLookupId(testRunMetaData);
                // An id of zero means the run has no entity at this scope, so no override key is
                // built for it.
                if (lookupId == 0 ||
                    !dictionaryInternetServiceOverrides.TryGetValue((typeAvailable, lookupId), out var overrides))
                    continue;

                foreach (var categoryOverride in overrides)
                {
                    if (categoryOverride.ListOverrides == null) continue;

                    var overrideType = categoryOverride.OverrideType;
                    foreach (var attributeOverride in categoryOverride.ListOverrides)
                    {
                        switch (overrideType)
                        {
                            case AvailableInternetServiceOverrideType.Add:
                                if (dictionaryOverrideExclude == null)
                                {
                                    if (dictionaryOverrideAdd == null) dictionaryOverrideAdd = new Dictionary<short, int>();
                                    // If two add overrides name the same service, the one
                                    // processed later wins.
                                    dictionaryOverrideAdd[attributeOverride.InternetServiceId] = -attributeOverride.Id;
                                }
                                break;

                            case AvailableInternetServiceOverrideType.Replace:
                                if (dictionaryOverrideExclude == null)
                                {
                                    if (setOverrideReplace == null) setOverrideReplace = new HashSet<short>();
                                    setOverrideReplace.Add(attributeOverride.InternetServiceId);
                                }
                                break;

                            case AvailableInternetServiceOverrideType.Exclude:
                                if (dictionaryOverrideExclude == null)
                                {
                                    dictionaryOverrideAdd = null; // If we exclude a service that means exclude (ignore) Add, Subscriber, and Replacement
                                    setOverrideReplace = null;
                                    dictionaryOverrideExclude = new Dictionary<short, int>();
                                }
                                // Exclude entries are recorded after the reset above, so the
                                // exclude that triggers the switch is itself kept.
                                dictionaryOverrideExclude[attributeOverride.InternetServiceId] = -attributeOverride.Id;
                                break;
                        }
                    }
                }
            }
            return (dictionaryOverrideAdd, setOverrideReplace, dictionaryOverrideExclude);
        }

        /// <summary>
        /// Clears the result's previous service data and then fills it according to the concrete
        /// result type. Ping, trace route and SSL results use one host and address. Base results
        /// use their page metric chain, plus per-domain waterfalls for emulated results, and their
        /// DNS trace. The return value is true only when the waterfall lookups of a base result
        /// found services; the other branches and the DNS trace lookup do not change it.
        /// </summary>
        private static bool PopulateInternetServicesPrivate(InternetServiceTestLookupData testLookupData, PrimaryBaseSyntheticNodeTestResultsData resultsData, DateTime utcNow)
        {
            if (resultsData == null) return false;

            var internetServicesUsedCollected = false;
            DnsTraceData dnsTrace = null;
            resultsData.ClearServicesUsed();

            // Type patterns are tested in order, so the specific result types must stay ahead of
            // the BaseSyntheticNodeTestResultsData case to be matched by their own branch.
            switch (resultsData)
            {
                case SyntheticNodePingTestResultsData syntheticPingResult:
                {
                    var pingData = syntheticPingResult.Ping;
                    if (pingData != null)
                    {
                        // The host name is passed both as the host and as the URL, so the URL
                        // regex matchers also run against the bare host name.
                        testLookupData.Reset(pingData.HostName, pingData.AddressStruct, pingData.HostName);
                        LookupMatchingServices(testLookupData, utcNow);

                        if (testLookupData.SystemServices?.Count > 0)
                            resultsData.SetInternetServicesUsed =
                                CreateInternetServicesUsedSetFromDict(testLookupData.SystemServices);

                        if (testLookupData.StackMapServices?.Count > 0)
                            resultsData.SetStackMapServicesUsed = new HashSet<int>(testLookupData.StackMapServices.Keys);
                    }
                }
                    break;

                case SyntheticNodeTraceRouteTestResultsData syntheticTraceRouteResult:
                {
                    var traceRouteData = syntheticTraceRouteResult.TraceRoute;
                    if (traceRouteData != null)
                    {
                        testLookupData.Reset(traceRouteData.HostName, traceRouteData.AddressStruct, traceRouteData.HostName);
                        LookupMatchingServices(testLookupData, utcNow);

                        if (testLookupData.SystemServices?.Count > 0)
                            resultsData.SetInternetServicesUsed =
                                CreateInternetServicesUsedSetFromDict(testLookupData.SystemServices);

                        if (testLookupData.StackMapServices?.Count > 0)
                            resultsData.SetStackMapServicesUsed = new HashSet<int>(testLookupData.StackMapServices.Keys);
                    }
                }
                break;

                case SyntheticNodeSslTestResultsData syntheticSslResult:
                {
                    var sslData = syntheticSslResult.Ssl;
                    if (sslData != null)
                    {
                        // SSL results provide no URL, so only host and address matching run.
                        testLookupData.Reset(sslData.Name, IPAddressStruct.FromIPAddress(sslData.Address), null);
                        LookupMatchingServices(testLookupData, utcNow);

                        if (testLookupData.SystemServices?.Count > 0)
                            resultsData.SetInternetServicesUsed =
                                CreateInternetServicesUsedSetFromDict(testLookupData.SystemServices);

                        if (testLookupData.StackMapServices?.Count > 0)
                            resultsData.SetStackMapServicesUsed = new HashSet<int>(testLookupData.StackMapServices.Keys);
                    }
                }
                break;

                case BaseSyntheticNodeTestResultsData syntheticBaseResult:
                {
                    // Waterfall lookups leave out the DNS service types, which are matched only by
                    // the DNS trace pass below.
                    testLookupData.OnlyIncludeServiceTypes = null;
                    testLookupData.ExcludeServiceTypes = SetIncludeOrExcludeDnsType;
                    var pageMetric = syntheticBaseResult.PageMetric;
                    internetServicesUsedCollected = PopulateInternetServicesForSyntheticNodeWaterfallMetricWithRedirect(testLookupData, null, pageMetric, utcNow);

                    // Emulated_Phase 7:
                    // "BaseSyntheticNodeTestResultsData" (result for platform with file format: an emulated HTTP GET requests) has not only "PageMetric",
                    // but also DictionaryDomainWaterfalls (per unique alert key). Need to iterate.
                    if (resultsData is SyntheticNodeEmulatedTestResultsData emulatedResult)
                    {
                        var dictionaryDomainWaterfalls = emulatedResult.DictionaryDomainWaterfalls;
                        if (dictionaryDomainWaterfalls != null)
                        {
                            foreach (var pair in dictionaryDomainWaterfalls)
                            {
                                var testWaterfall = pair.Value;
                                if (testWaterfall == null) continue;

                                var alertHost = pair.Key.Host;
                                foreach (var waterfall in testWaterfall.ListWaterfallItems)
                                {
                                    if (!(waterfall.BaseWaterfallMetric is SyntheticNodeWaterfallMetric wfMetric)) continue;

                                    // A waterfall metric without a domain takes the domain key it
                                    // is stored under, so later users of the metric see that
                                    // domain.
                                    if (wfMetric.Domain == null)
                                        wfMetric.Domain = pair.Key;

                                    // The alert host replaces the host only for the first metric
                                    // in each redirect chain.
                                    internetServicesUsedCollected = PopulateInternetServicesForSyntheticNodeWaterfallMetricWithRedirect(testLookupData, alertHost, wfMetric, utcNow) || internetServicesUsedCollected;
                                }
                            }
                        }
                    }
                    dnsTrace = syntheticBaseResult.DnsTrace;
                }
                break;
            }

            // DNS trace results that did not go through the base branch provide their trace here;
            // a trace already taken from a base result is not replaced.
            if (dnsTrace == null && (resultsData is SyntheticNodeDnsTraceTestResultsData syntheticDnsTraceResult))
            {
                dnsTrace = syntheticDnsTraceResult.DnsTrace;
            }

            if (dnsTrace != null)
            {
                // The type filter is switched round: the DNS pass matches only DNS service types,
                // the opposite of the waterfall pass.
                testLookupData.ExcludeServiceTypes = null;
                testLookupData.OnlyIncludeServiceTypes = SetIncludeOrExcludeDnsType;
                PopulateInternetServicesForDnsTraceData(testLookupData, dnsTrace, utcNow);
            }

            return internetServicesUsedCollected;
        }

        /// <summary>
        /// Looks up services for a page metric and then for each metric in its redirect chain,
        /// clearing each one's service lists first. The host override applies only to the first
        /// metric; redirects use their own Host. It returns true if any metric in the chain got
        /// services.
        /// </summary>
        private static bool PopulateInternetServicesForSyntheticNodeWaterfallMetricWithRedirect(InternetServiceTestLookupData testLookupData, string hostOverride, SyntheticNodeWaterfallMetric pageMetric, DateTime utcNow)
        {
            var internetServicesUsedCollected = false;
            while (pageMetric != null)
            {
                pageMetric.ClearServicesUsed();
                internetServicesUsedCollected = PopulateInternetServicesForSyntheticNodeWaterfallMetric(testLookupData, hostOverride ?? pageMetric.Host, pageMetric.Name, pageMetric, utcNow) || internetServicesUsedCollected;
                pageMetric = pageMetric.MetricRedirect;
                hostOverride = null;
            }
            return internetServicesUsedCollected;
        }

        /// <summary>
        /// Reset reports which of host, address and URL changed. The lookup runs again only when
        /// one of them changed; otherwise the services from the previous call on the same lookup
        /// data are applied again. Because of this, consecutive waterfall items with the same host,
        /// address and URL share one lookup.
        /// </summary>
        private static bool PopulateInternetServicesForSyntheticNodeWaterfallMetric(InternetServiceTestLookupData testLookupData, string host, string url, SyntheticNodeWaterfallMetric pageMetric, DateTime utcNow)
        {
            if (pageMetric == null) return false;

            var ipAddress = IPAddressStruct.FromIPAddress(pageMetric.Address);
            var (thisHostNameChanged, thisIpAddressChanged, thisUrlChanged) = testLookupData.Reset(host, ipAddress, url);
            if (thisHostNameChanged || thisIpAddressChanged || thisUrlChanged)
            {
                LookupMatchingServices(testLookupData, utcNow);
            }

            if (testLookupData.SystemServices != null)
            {
                // transform dictionary to simple list
                pageMetric.AddInternetServicesUsed(testLookupData.SystemServices.Keys.Select(k => (short)k));
            }

            if (testLookupData.StackMapServices != null)
            {
                pageMetric.AddStackMapServicesUsed(testLookupData.StackMapServices.Keys);
            }

            var systemServices = testLookupData.SystemServices?.Count > 0;
            var stackMapServices = testLookupData.StackMapServices?.Count > 0;

            var counterServicesUsed = (systemServices || stackMapServices);
            // A metric that received services is raised to at least version 10, so the serialized
            // form includes the service lists; a higher version is left as it is.
            if (counterServicesUsed && pageMetric.VersionFull < MinSyntheticNodeWaterfallMetricVersion)
                pageMetric.VersionFull = MinSyntheticNodeWaterfallMetricVersion;

            return counterServicesUsed;
        }
        /// <summary>
        /// Visits every stat of every group at every level of the trace and looks up services by
        /// the stat's server host and address, with no URL. Unlike the waterfall path, every stat
        /// gets a fresh lookup. The stat version becomes at least 5 when system services are found
        /// and at least 6 when stack map services are found; the 6 wins when both are present. A
        /// stat already at version 7, for example, keeps 7.
        /// </summary>
        private static bool PopulateInternetServicesForDnsTraceData(InternetServiceTestLookupData testLookupData, DnsTraceData dnsTrace, DateTime utcNow)
        {
            if (dnsTrace == null) return false;

            var internetServicesUsedCollected = false;

            if (0 < dnsTrace.CountLevels)
            {
                foreach (var dnsTraceLevel in dnsTrace.ListLevelsAll)
                {
                    if (0 < dnsTraceLevel.CountGroups)
                    {
                        foreach (var group in dnsTraceLevel.ListGroups)
                        {
                            if (0 < group.CountStats)
                            {
                                foreach (var groupStat in group.ListStats)
                                {
                                    // Old service lists are cleared before the lookup, so a stat
                                    // that matches nothing this time ends up with empty lists.
                                    groupStat.ClearServicesUsed();

                                    testLookupData.Reset(groupStat.ServerAddressInputHost, IPAddressStruct.FromIPAddress(groupStat.Address), null);
                                    LookupMatchingServices(testLookupData, utcNow);

                                    byte newVersion = 0;
                                    var systemServices = testLookupData.SystemServices?.Count > 0;
                                    if (systemServices)
                                    {
                                        internetServicesUsedCollected = true;
                                        groupStat.AddInternetServicesUsed(testLookupData.SystemServices.Keys.Select(k => (short)k));
                                        newVersion = MinDnsTraceDataLevelGroupStatsVersion;
                                    }

                                    var stackMapServices = testLookupData.StackMapServices?.Count > 0;
                                    if (stackMapServices)
                                    {
                                        internetServicesUsedCollected = true;
                                        groupStat.AddStackMapServicesUsed(testLookupData.StackMapServices.Keys);
                                        newVersion = MinVersionToPopulateStackMapServices;
                                    }

                                    if (newVersion > groupStat.Version)
                                        groupStat.Version = newVersion;
                                }
                            }
                        }
                    }

                    // A CName trace is processed by the same method recursively; its return value
                    // is not combined into this method's result.
                    if (dnsTraceLevel.CNameDnsTrace != null)
                    {
                        // yes, recursively call then can call PopulateInternetServicesForDnsTraceData for CName
                        PopulateInternetServicesForDnsTraceData(testLookupData, dnsTraceLevel.CNameDnsTrace, utcNow);
                    }
                }
            }

            return internetServicesUsedCollected;
        }

        /// <summary>
        /// Core lookup on the current host, URL and address of the lookup data. Each of them is
        /// matched only when AddFromSeenBefore has nothing stored for it. The ASN step runs only
        /// when the address was not already seen, and the services found for an address are written
        /// to the shared IP cache. The services are finalized at the end.
        /// </summary>
        private static void LookupMatchingServices(InternetServiceTestLookupData testLookupData, DateTime utcNow, bool useIpCache = true)
        {
            var hasReplacements = testLookupData.HasReplacementOverrides;
            if (hasReplacements)
                testLookupData.ApplyReplacementOverrides();
            else
                testLookupData.ApplyAddOverrides();

            // When the host was seen before, its stored results are added instead and both host
            // matchers are skipped.
            if (!string.IsNullOrEmpty(testLookupData.CurrentHostName) && !testLookupData.AddFromSeenBefore(testLookupData.CurrentHostName))
            {
                AddMatchingServicesByHost(testLookupData, utcNow);
                AddMatchingServicesByHostRegex(testLookupData, utcNow);
            }

            // URLs are checked against the seen-before store under a tuple key rather than the
            // bare string, so they do not share an entry with a host of the same text.
            if (!string.IsNullOrEmpty(testLookupData.CurrentUrl) && !testLookupData.AddFromSeenBefore((2, testLookupData.CurrentUrl)))
            {
                AddMatchingServicesByUrlRegex(testLookupData, utcNow);
            }

            if (testLookupData.CurrentIpAddress.HasValue)
            {
                Dictionary<int, int> servicesToAddToCache = null;
                // foundFromIpCache is true only when the address had been seen before; in that
                // case, skipSystemServices is false.
                var (foundFromIpCache, skipSystemServices) = AddMatchingServicesByAddress(testLookupData, utcNow, useIpCache, ref servicesToAddToCache);

                if (!foundFromIpCache) AddMatchingServicesByAsn(testLookupData, skipSystemServices, utcNow, useIpCache, ref servicesToAddToCache);

                // add to ip services to cache
                if (servicesToAddToCache?.Count > 0)
                {
                    // Only a non-empty result is cached; ??= creates the shared cache if Clear has
                    // not run and no earlier lookup created it.
                    TryAddToIpCache(utcNow, testLookupData.CurrentIpAddress.Value, servicesToAddToCache, _dictionaryIpAddrCache ??= new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>());
                }
            }

            testLookupData.FinalizeServices();
        }

        /// <summary>
        /// Times the host match and reports it under the Url metric key, as matched when at least
        /// one service was added.
        /// </summary>
        private static void AddMatchingServicesByHost(InternetServiceTestLookupData testLookupData, DateTime utcNow)
        {
            testLookupData.StopWatch.Start();
            var count = testLookupData.AddServicesMatchingHost(false);
            var matchFound = count > 0;
            var spanMSecs = (int)Math.Round(testLookupData.StopWatch.Stop(true));
            TimeIntervalMetricJob.Instance?.AddMetric(
                TimeIntervalKeyFindByUrl, utcNow, 0, matchFound, spanMSecs, false, null, null, TimeIntervalMonitorUrlLookupSpanDescription);
        }

        private static void AddMatchingServicesByHostRegex(InternetServiceTestLookupData testLookupData, DateTime utcNow)
        {
            testLookupData.StopWatch.Start();
            var count = testLookupData.AddServicesMatchingHostRegex(false);
            var matchFound = count > 0;
            var spanMSecs = (int)Math.Round(testLookupData.StopWatch.Stop(true));
            TimeIntervalMetricJob.Instance?.AddMetric(
                TimeIntervalKeyFindByUrlRegex, utcNow, 0, matchFound, spanMSecs, false, null, null, TimeIntervalMonitorUrlRegexLookupSpanDescription);
        }

        private static void AddMatchingServicesByUrlRegex(InternetServiceTestLookupData testLookupData, DateTime utcNow)
        {
            testLookupData.StopWatch.Start();
            var count = testLookupData.AddServicesMatchingUrlRegex(false);
            var matchFound = count > 0;
            var spanMSecs = (int)Math.Round(testLookupData.StopWatch.Stop(true));
            TimeIntervalMetricJob.Instance?.AddMetric(
                TimeIntervalKeyFindByFullUrlRegex, utcNow, 0, matchFound, spanMSecs, false, null, null, TimeIntervalMonitorFullUrlRegexLookupSpanDesciption);
        }

        /// <summary>
        /// Returns (true, false) without timing when the address was seen before. Otherwise it
        /// matches against the shared cache, or against none when caching is off. Two metrics are
        /// recorded: one cache attempt, with skipSystemServices as its flag, and the IP lookup
        /// time, with whether any services matched.
        /// </summary>
        private static (bool foundFromIpCache, bool skipSystemServices) AddMatchingServicesByAddress(InternetServiceTestLookupData testLookupData, DateTime utcNow, bool useIpAddressCache, ref Dictionary<int, int> servicesToAddToCache)
        {
            if (testLookupData.AddFromSeenBefore(testLookupData.CurrentIpAddress))
                return (true, false);

            testLookupData.StopWatch.Start();
            var (count, skipSystemServices) = testLookupData.AddServicesMatchingIPAddress(useIpAddressCache ? _dictionaryIpAddrCache : null, ref servicesToAddToCache, false);
            var spanMSecs = (int)Math.Round(testLookupData.StopWatch.Stop(true));
            var statsInternetService = TimeIntervalMetricJob.Instance;
            if (statsInternetService != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                statsInternetService.AddMetric(
                    TimeIntervalKeyFindByIpCacheAttempts, utcNow, 0, skipSystemServices, 1, false, null, null, TimeIntervalKeyFindByIpCacheAttemptsDescription);
                statsInternetService.AddMetric(
                    TimeIntervalKeyFindByIp, utcNow, 0, (count > 0), spanMSecs, false, null, null, TimeIntervalMonitorIpLookupSpanDescription);
            }
            return (false, skipSystemServices);
        }

        /// <summary>
        /// Does nothing when system services are to be skipped and there are no stack map services
        /// left to look up. Otherwise it finds the ASN of the current address through the geography
        /// feeder, matches services by that ASN and records the time. The caller must have set
        /// CurrentIpAddress, since .Value is read without a check.
        /// </summary>
        private static void AddMatchingServicesByAsn(InternetServiceTestLookupData testLookupData, bool skipSystemServices, DateTime utcNow, bool useIpAddressCache, ref Dictionary<int, int> servicesToAddToCache, bool useSystemServicesOnly = false)
        {
            if (skipSystemServices && !testLookupData.HasStackMapServicesToLookup) return;

            testLookupData.StopWatch.Start();
            var asn = FeederGeographyIpRangeJob.Instance?.Find(testLookupData.CurrentIpAddress.Value);
            // An address with no range or no ASN in the geography feeder ends the step with no
            // metric recorded.
            if (asn?.Asn == null) return;

            var internetServicesFoundByAsn = AddMatchingServicesByAsn(asn.Asn.Value, testLookupData, skipSystemServices, useIpAddressCache, ref servicesToAddToCache, useSystemServicesOnly);
            var spanMSecs = (int)Math.Round(testLookupData.StopWatch.Stop(true));
            TimeIntervalMetricJob.Instance?.AddMetric(
                TimeIntervalKeyFindByAsn, utcNow, 0, internetServicesFoundByAsn, spanMSecs, false, null, null, TimeIntervalMonitorAsnLookupSpanDescription);
        }

        /// <summary>
        /// ASN 0 is treated as no ASN and returns false without matching. Otherwise it returns true
        /// when at least one service was added.
        /// </summary>
        private static bool AddMatchingServicesByAsn(int asn, InternetServiceTestLookupData testLookupData, bool skipSystemServices, bool useIpAddressCache, ref Dictionary<int, int> servicesToAddToCache, bool useSystemServicesOnly = false)
        {
            if (asn == 0) return false;

            var count = testLookupData.AddServicesMatchingAsn(asn, skipSystemServices, useIpAddressCache, ref servicesToAddToCache, useSystemServicesOnly);
            var internetServicesFoundByAsn = count > 0;
            return internetServicesFoundByAsn;
        }

        /// <summary>
        /// Copies the service ids into a set of shorts; the match scores held as dictionary values
        /// are dropped.
        /// </summary>
        private static HashSet<short> CreateInternetServicesUsedSetFromDict(Dictionary<int, int> internetServicesUsed)
        {
            var serviceIds = new HashSet<short>();
            foreach (var id in internetServicesUsed.Keys)
            {
                serviceIds.Add((short)id);
            }
            return serviceIds;
        }
        /// <summary>
        /// Creates lookup data loaded with feeder lookups for the test and, when locationId is
        /// nonzero, the synthetic location. Stack map excludes and overrides are loaded only when
        /// at least one of the client, division, product, folder or test ids is nonzero, so an
        /// all-zero call gets neither.
        /// </summary>
        internal static InternetServiceTestLookupData InitializeTestLookupData(int clientId = 0, int divisionId = 0, int productId = 0, int folderId = 0, long testId = 0, int locationId = 0)
        {
            var testLookupData = new InternetServiceTestLookupData();
            FeederInternetServiceJob.PopulateLookups(testLookupData, testId);

            if (locationId != 0)
                testLookupData.Location = FeederSyntheticLocationJob.Instance?[(short)locationId];

            if (!(clientId == 0 && divisionId == 0 && productId == 0 && folderId == 0 && testId == 0))
            {
                FeederStackMapMappedServiceJob.Instance?.PopulateExcludes(testLookupData, testId);

                var feederInternetServiceOverride = FeederInternetServiceOverrideJob.Instance;
                if (feederInternetServiceOverride != null)
                {
                    var testRunMetaData = new TestRunMetaData(clientId, divisionId, productId, folderId, testId);
                    var (add, replace, exclude) = GetOverrides(
                        testRunMetaData, feederInternetServiceOverride.DictionaryInternetServiceOverrides);
                    // At most one of add and replace is non-null together with exclude being null,
                    // or exclude alone, as GetOverrides returns them.
                    testLookupData.PopulateOverrides(add, replace, exclude);
                }
            }

            return testLookupData;
        }

        #endregion Private Static Methods

        #region Overrides to Abstract Class

        /// <summary>
        /// Each run of the job only expires the IP cache and always reports success.
        /// </summary>
        public override bool DoWork()
        {
            ExpireIpAddressCache();
            return true;
        }

        /// <summary>
        /// Removes expired entries, subtracts the number removed from the cache counter, and logs
        /// the time taken with the remaining count. Nothing is done before the shared cache exists.
        /// </summary>
        private void ExpireIpAddressCache()
        {
            if (_dictionaryIpAddrCache == null) return;
            var syncTime = new LoggerTimer(Log);
            // The logger timer's start time is used as now, so the expiry cutoff and the logged
            // duration refer to the same moment.
            syncTime.Counter = ExpireIpAddressCache(_dictionaryIpAddrCache, syncTime.UtcStartTime);
            // The counter is decreased only by entries this pass actually removed, keeping it in
            // line with the dictionary for the size cap in TryAddToIpCache.
            if (0 < syncTime.Counter) Interlocked.Add(ref _countIpAddrCache, -syncTime.Counter);
            syncTime.Suffix = $"count_ip_addr_cache={CountIpAddrCache:n0}";
            syncTime.Stop();
        }

        #endregion Overrides to Abstract Class
    }
}
