/*
 * Matches the network details of synthetic test results against internet service definitions and
 * writes back the service ids each result used. It also keeps a static IP-address cache of earlier
 * matches, which this job's periodic run expires. InitializeTestLookupData builds one lookup data
 * object per test from feeder lookups, the location, stack map excludes and overrides. The private
 * LookupMatchingServices then matches that object by host, URL, IP address and ASN, and
 * PopulateInternetServices walks ping, trace route, SSL, waterfall and DNS trace data, resetting
 * the shared lookup data for each item. Init must be called only once, and the config callbacks
 * set the static cache limits and the detection switch.
 */
#region Using directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
   /// <summary>
   /// Singleton job whose scheduled work only expires the static IP cache; the lookup entry points
   /// are static and do not need the instance.
   /// </summary>
   public class InternetServiceLookupJob : Job
   {
      #region Constants

      /// <summary>
      /// Keys under which TimeIntervalMetricJob records the duration and the found flag of each
      /// kind of lookup.
      /// </summary>
      private const string TimeIntervalKeyFindByIsDown = "find-internet-service-by-isdown-span";
      private const string TimeIntervalKeyFindByAsn = "find-internet-service-by-asn-span";
      private const string TimeIntervalKeyFindByUrl = "find-internet-service-by-url-span";
      private const string TimeIntervalKeyFindByUrlRegex = "find-internet-service-by-url-regex-span";
      private const string TimeIntervalKeyFindByFullUrlRegex = "find-internet-service-by-full-url-regex-span";
      private const string TimeIntervalKeyFindByIp = "find-internet-service-by-ip-span";
      private const string TimeIntervalKeyFindByIpCacheAttempts = "find-internet-service-by-ip-cache-attempts";
      private const string TimeIntervalKeyFindInternetServiceTotal = "find-internet-service-total-span";

      private const string TimeIntervalKeyFindByIsDownSpanDescription = "This measures the duration of a IsDown lookup. The average is the time in mSecs to do the lookup.";
      private const string TimeIntervalKeyFindByIpCacheAttemptsDescription = "This measures the number of IP address cache attempts and indicates if the attempts were successful";
      private const string TimeIntervalMonitorIpLookupSpanDescription = "This measures the duration of a IP address lookup. The average is the time in mSecs to do the lookup.";
      private const string TimeIntervalMonitorUrlLookupSpanDescription = "This measures the duration of a Url lookup. The average is the time in mSecs to do the lookup.";
      private const string TimeIntervalMonitorUrlRegexLookupSpanDescription = "This measures the duration of a Url Regex lookup. The average is the time in mSecs to do the lookup.";
      private const string TimeIntervalMonitorFullUrlRegexLookupSpanDesciption = "This measures the duration of a Full Url Regex lookup. The average is the time in mSecs to do the lookup.";
      private const string TimeIntervalMonitorAsnLookupSpanDescription = "This measures the duration of a Asn lookup. The average is the time in mSecs to do the lookup.";
      private const string TimeIntervalMonitorTotalLookupSpanDescription = "This measures the total duration for determining the services used by a test. The average is the time in mSecs to do the lookup.";

      /// <summary>
      /// Override levels in the order GetOverrides walks them: test, folder, product, division,
      /// then client. Each selector pulls that level's id from the run metadata, and a zero id
      /// means the level is skipped.
      /// </summary>
      private static readonly (AvailableObjectType, Func<TestRunMetaData, long>)[] OverrideTypes =
      {
         (AvailableObjectType.ClientNodeTest, static lookupData => lookupData.TestId),
         (AvailableObjectType.Folder, static lookupData => lookupData.FolderId),
         (AvailableObjectType.Product, static lookupData => lookupData.ProductId),
         (AvailableObjectType.Division, static lookupData => lookupData.DivisionId),
         (AvailableObjectType.Client, static lookupData => lookupData.ClientId),
      };

      /// <summary>
      /// DNS record types A, AAAA and CNAME. Waterfall lookups use this set to exclude service
      /// types, and DNS trace lookups use it as the only included types.
      /// </summary>
      private static readonly HashSet<byte> SetIncludeOrExcludeDnsType = new HashSet<byte> {(byte) DnsMessageType.A, (byte) DnsMessageType.AAAA, (byte) DnsMessageType.CNAME};

      #endregion

      #region Static Private Variables

      /// <summary>
      /// Static cache shared by every lookup that uses the global IP cache. It is keyed by address,
      /// and each value carries the matched services and the time caching started. It stays null
      /// until a lookup creates it, and Clear replaces it.
      /// </summary>
      private static ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> _dictionaryIpAddrCache;
      /// <summary>
      /// Entry count kept with Interlocked beside the dictionary. Insertions through
      /// TryAddToIpCache raise it, expiry lowers it, and it is compared against MaxIpCacheSize.
      /// </summary>
      private static long _countIpAddrCache;
      private const string ParameterMaxIpAddrCacheSecs = "InternetServiceIpAddrMaxCacheSecs";
      private const string ParameterMaxIpAddrCacheSecsDescription = "Specifies the maximum number of seconds to keep a CachedIpServiceSet in cache.";
      /// <summary>
      /// The value set through this parameter becomes MaxIpAddrCacheSecs, the age limit
      /// ExpireIpAddressCache applies to cache entries.
      /// </summary>
      private static readonly ConfigParameterIntegerLimits ParameterMaxIpAddrCacheSecsLimits = new ConfigParameterIntegerLimits(1440, new int[] {15, 30, 60, 120, 180, 360, 480, 840, 960, 1080});
      private const string ParameterMaxIpAddrCacheSize = "InternetServiceIpAddrMaxCacheSize";
      private const string ParameterMaxIpAddrCacheSizeDescription = "Specifies the maximum number of cached elements.";
      /// <summary>
      /// The value set through this parameter becomes MaxIpCacheSize, the cap checked before each
      /// cache insertion.
      /// </summary>
      private static readonly ConfigParameterIntegerLimits ParameterMaxIpAddrCacheSizeLimits = new ConfigParameterIntegerLimits(10000000, new int[] {1000, 10000, 100000, 1000000, 5000000, 10000000, 20000000});
      private const string ParameterRunFreqSecs = "InternetServieIpAddrCleanupFreqSec";
      private const string ParameterRunFreqSecsDescription = "This specifies the frequency in seconds of cleaning the cached IP addresses for internet service lookups.";
      private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecsLimits = new ConfigParameterIntegerLimits(3600, new int[] {120, 240, 480, 720, 960, 1200, 1440});
      private static readonly string ParameterInternetServicesDetectionEnabled = "InteretServicesDetectionEnabled";
      private static readonly string ParameterInternetServicesDetectionEnabledDescription = "Determines if detection will be done when building the metrics";
      private const bool ParameterInternetServicesDetectionEnabledDefault = true;

      #endregion

      /// <summary>
      /// When a waterfall metric gets any services, its VersionFull is raised to at least this
      /// value.
      /// </summary>
      private const byte MinSyntheticNodeWaterfallMetricVersion = 10;
      private const byte MinDnsTraceDataVersion = 7;
      /// <summary>
      /// Version levels for DNS trace group stats: 5 once system services are added and 6 once
      /// stack map services are added.
      /// </summary>
      private const byte MinDnsTraceDataLevelGroupStatsVersion = 5;
      private const byte MinVersionToPopulateStackMapServices = 6;

      #region Enums

      /// <summary>
      /// Ids of the test run that the OverrideTypes selectors read when GetOverrides resolves
      /// overrides.
      /// </summary>
      private struct TestRunMetaData
      {
         public int ClientId { get; }

         public int DivisionId { get; }

         public int FolderId { get; }

         public int ProductId { get; }

         public long TestId { get; }

         /// <summary>
         /// Parameter order is client, division, product, folder, test, which matches the call in
         /// InitializeTestLookupData.
         /// </summary>
         public TestRunMetaData(int clientId, int divisionId, int productId, int folderId, long testId)
         {
            this.ClientId = clientId;
            this.DivisionId = divisionId;
            this.ProductId = productId;
            this.FolderId = folderId;
            this.TestId = testId;
         }
      }

      #endregion

      #region Properties

      /// <summary>
      /// Set once by Init and never cleared.
      /// </summary>
      public static InternetServiceLookupJob Instance { get; private set; }

      /// <summary>
      /// Read by PopulateInternetServices; when false, results are left untouched. The config
      /// parameter defaults it to true.
      /// </summary>
      public static bool IsInternetServiceDetectionEnabled { get; set; }

      public static int MaxIpAddrCacheSecs { get; private set; }

      public static int MaxIpCacheSize { get; private set; }

      /// <summary>
      /// Holds the configured frequency even when the parameter is applied before Init has created
      /// the instance.
      /// </summary>
      public static int RunFreqSecsStatic { get; private set; }

      /// <summary>
      /// Adding zero with Interlocked gives an atomic read of the 64-bit counter.
      /// </summary>
      public static long CountIpAddrCache => Interlocked.Add(ref _countIpAddrCache, 0);

      #endregion

      #region Methods

      /// <summary>
      /// A second call throws SingletonAlreadyInitializedException rather than replacing the
      /// instance.
      /// </summary>
      public static InternetServiceLookupJob Init()
      {
         if (Instance != null) throw new SingletonAlreadyInitializedException("Job");

         Instance = new InternetServiceLookupJob();

         return Instance;
      }

      /// <summary>
      /// Registers the four parameters, and each callback writes a static property when the value
      /// is applied.
      /// </summary>
      public static void AddParameters(ConfigParameterContainer parameters)
      {
         parameters.Add(new IntConfigParameter(ParameterMaxIpAddrCacheSecs, ParameterMaxIpAddrCacheSecsDescription, ParameterMaxIpAddrCacheSecsLimits, static x => MaxIpAddrCacheSecs = x));
         parameters.Add(new IntConfigParameter(ParameterMaxIpAddrCacheSize, ParameterMaxIpAddrCacheSizeDescription, ParameterMaxIpAddrCacheSizeLimits, static x => MaxIpCacheSize = x));
         // The frequency is kept statically and is also pushed into the live job when one exists,
         // so a change after Init alters the schedule.
         parameters.Add(new IntConfigParameter(ParameterRunFreqSecs, ParameterRunFreqSecsDescription, ParameterRunFreqSecsLimits, x =>
         {
            RunFreqSecsStatic = x;
            if (Instance != null) Instance.RunFrequencySec = x;
         }));
         parameters.Add(new BoolConfigParameter(ParameterInternetServicesDetectionEnabled, ParameterInternetServicesDetectionEnabledDescription, ParameterInternetServicesDetectionEnabledDefault, static x => IsInternetServiceDetectionEnabled = x));
      }

      #endregion

      #region Methods

      /// <summary>
      /// Each run only expires old IP cache entries and always reports success.
      /// </summary>
      public override bool DoWork()
      {
         this.ExpireIpAddressCache();

         return true;
      }

      /// <summary>
      /// Swaps in a new empty dictionary and zeroes the counter, instead of removing entries one by
      /// one.
      /// </summary>
      public static void Clear()
      {
         _dictionaryIpAddrCache = new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>();
         Interlocked.Exchange(ref _countIpAddrCache, 0);
      }

      #region Ip Address Cache

      /// <summary>
      /// Wraps the expiry in a LoggerTimer, then logs the number removed and the remaining count.
      /// </summary>
      private void ExpireIpAddressCache()
      {
         // Nothing has been cached yet, because the dictionary is only created on the first cached
         // lookup.
         if (_dictionaryIpAddrCache == null) return;

         LoggerTimer t = new LoggerTimer(this.Log);

         t.Counter = ExpireIpAddressCache(_dictionaryIpAddrCache, t.UtcStartTime);
         // Only removed entries are subtracted, so the counter keeps pace with the dictionary.
         if (0L < t.Counter) Interlocked.Add(ref _countIpAddrCache, -t.Counter);

         t.Suffix = $"count_ip_addr_cache={CountIpAddrCache:n0}";
         t.Stop();
      }

      /// <summary>
      /// Inserts a new cached set for an unseen address, or merges each service id and override
      /// value into the set already cached for it. The size check uses the static counter and cap
      /// even when the dictionary passed is a lookup group's own cache. Once the cap is reached,
      /// merges into existing entries are skipped as well.
      /// </summary>
      private static void TryAddToIpCache(DateTime utcNow, IPAddressStruct ipToFind, Dictionary<int, int> dictionaryServices, ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> dictionaryIpAddrCache)
      {
         if (_countIpAddrCache >= MaxIpCacheSize) return;

         // The count is raised only inside the add factory, so merging into an existing entry
         // never changes it.
         dictionaryIpAddrCache.AddOrUpdate(ipToFind, key =>
         {
            var result = new CachedInternetServiceSet(dictionaryServices, utcNow);
            Interlocked.Increment(ref _countIpAddrCache);
            return result;
         }, (key, oldValue) =>
         {
            // AddService is called for every service, so ids already in the set go through
            // AddService as well.
            foreach (var kvp in dictionaryServices)
            {
               oldValue.AddService(kvp.Key, kvp.Value);
            }

            return oldValue;
         });
      }

      #endregion

      /// <summary>
      /// Runs a full match over explicit lists of hosts, URLs, addresses, ASNs and isdown names.
      /// The order is: overrides, hosts, URL regexes, addresses with an ASN fallback, explicit
      /// ASNs, FinalizeServices, and last the first isdown match. The tuple returned holds the
      /// lookup data's own dictionaries, keyed by service id.
      /// </summary>
      public static (Dictionary<int, int> systemServices, Dictionary<int, int> stackMapServices) LookupMatchingServices(InternetServiceTestLookupData testLookupData, string[] hosts = null,
                                                                                                                        IPAddressStruct[] addresses = null, string[] urls = null, int[] asns = null,
                                                                                                                        string[] isDownNames = null, bool useIpCache = true, bool useSystemServicesOnly = false)
      {
         // Exactly one kind of override is applied: replacements when present, otherwise
         // additions.
         bool hasReplacementOverrides = testLookupData.HasReplacementOverrides;
         if (hasReplacementOverrides) testLookupData.ApplyReplacementOverrides();
         else testLookupData.ApplyAddOverrides();

         if (hosts?.Length > 0)
         {
            foreach (string host in hosts)
            {
               // The matcher methods read the current host from the lookup data, so it must be set
               // before each pair of calls.
               testLookupData.CurrentHostName = host;

               testLookupData.AddServicesMatchingHost(useSystemServicesOnly);
               testLookupData.AddServicesMatchingHostRegex(useSystemServicesOnly);
            }
         }

         if (urls?.Length > 0)
         {
            foreach (string url in urls)
            {
               testLookupData.CurrentUrl = url;

               testLookupData.AddServicesMatchingUrlRegex(useSystemServicesOnly);
            }
         }

         // One timestamp is shared by the cache entries and isdown metrics of this call.
         var utcNow = DateTime.UtcNow;
         if (addresses?.Length > 0)
         {
            Dictionary<int, int> servicesToCache = null;
            // With useIpCache, the static cache is created lazily on the first call that has
            // addresses.
            if (useIpCache && _dictionaryIpAddrCache == null) _dictionaryIpAddrCache = new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>();

            foreach (IPAddressStruct address in addresses)
            {
               testLookupData.CurrentIpAddress = address;

               // When the address was served from the cache, the ASN step below skips system
               // services and may still look up stack map services.
               bool skipAsnLookup = testLookupData.AddServicesMatchingIPAddress(_dictionaryIpAddrCache, ref servicesToCache, allowTimeMetrics: false).foundInCache;

               AddMatchingServicesByAsn(testLookupData, skipAsnLookup, utcNow, useIpCache, ref servicesToCache, useSystemServicesOnly);

               // Services collected for this address are cached under it. The dictionary is then
               // cleared so the next address starts empty while the same instance is reused.
               if (servicesToCache != null)
               {
                  TryAddToIpCache(utcNow, address, servicesToCache, _dictionaryIpAddrCache);
                  servicesToCache.Clear();
               }
            }
         }

         if (asns?.Length > 0)
         {
            Dictionary<int, int> servicesToCache = null;

            // Explicit ASNs always run the system services step. Whatever they collect for caching
            // stays in a local dictionary that is never stored.
            foreach (int asn in asns) AddMatchingServicesByAsn(asn, testLookupData, false, true, ref servicesToCache, useSystemServicesOnly);
         }

         // Runs after every match step and before the isdown service is added, so that entry is
         // written into the finalized dictionary.
         testLookupData.FinalizeServices();

         // Only the first isdown match is used; for example, names ["svc","eu"] look up "svc" with
         // the component "eu".
         List<(int ServiceId, int OverrideId, string ServiceName)> listInternetServices = LookupMatchingIsDownServices(utcNow, isDownNames);
         (int InternetServiceId, int OverrideId, string Name) matchingIsDownService = listInternetServices?.FirstOrDefault() ?? default;
         // A null list gives the default tuple with id 0, so this check also covers no names and
         // no match.
         if (matchingIsDownService.InternetServiceId > 0)
         {
            testLookupData.SystemServices ??= new Dictionary<int, int>();

            // Adds the isdown service with its override id and overwrites any value already stored
            // for that id.
            testLookupData.SystemServices[matchingIsDownService.InternetServiceId] = matchingIsDownService.OverrideId;
         }

         return (testLookupData.SystemServices, testLookupData.StackMapServices);
      }

      /// <summary>
      /// Builds lookup data from the ids and location, including overrides when any id is non-zero,
      /// then runs the array-based match.
      /// </summary>
      public static (Dictionary<int, int> systemServices, Dictionary<int, int> stackMapServices)LookupMatchingServices(string[] hosts = null, IPAddressStruct[] addresses = null, string[] urls = null, int[] asns = null,
                                                                                                                       string[] isDownNames = null, bool useIpCache = true, int clientId = 0, int divisionId = 0, int productId = 0, int folderId = 0, long testId = 0, bool useSystemServicesOnly = false, int locationId = 0)
      {
         InternetServiceTestLookupData testLookupData = InitializeTestLookupData(clientId, divisionId, productId, folderId, testId, locationId);

         return LookupMatchingServices(testLookupData, hosts, addresses, urls, asns, isDownNames, useIpCache, useSystemServicesOnly);
      }

      /// <summary>
      /// Returns only the matched service ids, or null when nothing matched.
      /// </summary>
      public static ICollection<int> LookupMatchingCustomInternetServices(string host, IPAddressStruct? address, string url, int divisionId)
      {
         IDictionary<int, int> internetServicesUsed = LookupMatchingCustomInternetServicesFull(host, address, url, divisionId);

         return internetServicesUsed?.Keys;
      }

      /// <summary>
      /// Matches one host, URL and address against the custom services of a division, using system
      /// services only and the division group's own IP cache. Returns null when the feeder job or
      /// the division group is absent, or when no included services remain.
      /// </summary>
      public static Dictionary<int, int> LookupMatchingCustomInternetServicesFull(string host, IPAddressStruct? address, string url, int divisionId)
      {
         FeederCustomInternetServiceJob feederCustomInternetServiceJob = FeederCustomInternetServiceJob.Instance;

         InternetServiceDetailsLookupGroup lookupGroup = feederCustomInternetServiceJob?.FindInternetServiceDetailsLookupGroupByDivision(divisionId);
         if (lookupGroup == null) return null;

         InternetServiceTestLookupData lookupData = new InternetServiceTestLookupData();
         // The lookups come from the division group rather than from the global feeder data used
         // by InitializeTestLookupData, and no overrides are applied.
         lookupData.PopulateLookups(lookupGroup);

         if (String.IsNullOrEmpty(host) == false)
         {
            lookupData.CurrentHostName = host;

            lookupData.AddServicesMatchingHost(true);
            lookupData.AddServicesMatchingHostRegex(true);
         }

         if (String.IsNullOrEmpty(url) == false)
         {
            lookupData.CurrentUrl = url;

            lookupData.AddServicesMatchingUrlRegex(true);
         }

         if (address != null)
         {
            DateTime utcNow = DateTime.UtcNow;
            Dictionary<int, int> servicesToCache = null;
            lookupData.CurrentIpAddress = address;

            // Unlike the other IP lookups in this class, this one records timing metrics.
            bool skipAsnLookup = lookupData.AddServicesMatchingIPAddress(lookupGroup.DictionaryIpAddressCache, ref servicesToCache, allowTimeMetrics: true).foundInCache;

            // The ASN step runs only when the address was not served from the group cache.
            if (!skipAsnLookup) AddMatchingServicesByAsn(lookupData, false, utcNow, true, ref servicesToCache, useSystemServicesOnly: true);
            if (servicesToCache != null)
            {
               TryAddToIpCache(utcNow, address.Value, servicesToCache, lookupGroup.DictionaryIpAddressCache);
               servicesToCache.Clear();
            }
         }

         // The returned dictionary is the lookup data's own SystemServices, filtered in place.
         Dictionary<int, int> dictIs = lookupData.SystemServices;
         int countServicesAll = dictIs?.Count ?? 0;
         if (countServicesAll == 0) return null;

         // Remove any service that is not flagged to be included
         var listRemove = default(List<int>);
         // Keys are collected first and removed afterwards, because a Dictionary cannot change
         // while its keys are enumerated. For example, {5:0, 9:0} where service 9 is not IsInclude
         // ends as {5:0}.
         foreach (var key in dictIs.Keys)
         {
            FeederCustomInternetService feederService = feederCustomInternetServiceJob[key];
            // A service missing from the feeder job is removed along with those not flagged to be
            // included.
            if (feederService?.IsInclude == true) continue;

            listRemove ??= new List<int>();
            listRemove.Add(key);
         }

         int countRemove = listRemove?.Count ?? 0;
         for (int i = 0; i < countRemove; i++) dictIs.Remove(listRemove[i]);

         return 0 < dictIs.Count ? dictIs : null;
      }

      /// <summary>
      /// Splits the array into the service name and its components; for example, ["svc","a","b"]
      /// becomes "svc" with ["a","b"], and ["svc"] gives null components.
      /// </summary>
      public static List<(int InternetServiceId, int OverrideId, string Name)> LookupMatchingIsDownServices(DateTime utcNow, string[] isDownNames)
      {
         // A null or empty array returns null without recording a metric.
         if (ObjectUtility.SafeCount(isDownNames) == 0) return null;

         string firstIsDownName = isDownNames[0];
         string[] components = null;

         if (isDownNames.Length > 1)
         {
            components = new string[isDownNames.Length - 1];
            Array.Copy(isDownNames, 1, components, 0, components.Length);
         }

         return LookupMatchingIsDownServices(utcNow, firstIsDownName, components);
      }

      /// <summary>
      /// Asks the feeder job for matching isdown services and keeps only the first match. It
      /// records the lookup time and the found flag, and returns null for an empty name or a null
      /// result.
      /// </summary>
      public static List<(int InternetServiceId, int OverrideId, string Name)> LookupMatchingIsDownServices(DateTime utcNow, string isDownServiceName, string[] components = null)
      {
         List<(int InternetServiceId, int OverrideId, string Name)> listRetVal = null;

         if (string.IsNullOrEmpty(isDownServiceName)) return listRetVal;

         FeederInternetServiceJob feederInternetServiceJob = FeederInternetServiceJob.Instance;

         StopWatch sw = new StopWatch();
         sw.Start();

         var findServices = feederInternetServiceJob.LookupMatchingIsDownService(isDownServiceName, components);

         if (findServices != null)
         {
            listRetVal = new List<(int InternetServiceId, int OverrideId, string Name)>();

            foreach ((int internetServiceId, int overrideId, string name) in findServices)
            {
               listRetVal.Add((internetServiceId, overrideId, name));

               // Stops after the first match, so the list holds at most one entry.
               break;
            }
         }

         bool found = ObjectUtility.SafeCount(listRetVal) > 0;
         // The stopwatch is stopped after the search and the copy, so the recorded span covers
         // both.
         long duration = (long) Math.Round(sw.Stop());

         TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindByIsDown, utcNow, TestId: 0, found, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalKeyFindByIsDownSpanDescription);

         return listRetVal;
      }

      /// <summary>
      /// Wraps each single value in an array and keeps nulls, then matches system services only.
      /// Returns the matched ids, or null when none match.
      /// </summary>
      public static IEnumerable<int> LookupMatchingRootInternetServices(string host, string url, IPAddressStruct? address, int clientId, int divisionId, int productId, int folderId, long testId)
      {
         Dictionary<int, int> dict = LookupMatchingServices(
            host != null ? new[] {host} : null,
            address != null ? new[] {address.Value} : null,
            url != null ? new[] {url} : null,
            null,
            null,
            true,
            clientId,
            divisionId,
            productId,
            folderId,
            testId,
            useSystemServicesOnly: true).systemServices;

         return (dict?.Keys?.Count ?? 0) == 0 ? null : dict.Keys;
      }

      /// <summary>
      /// Entry point for test results. It returns without clearing existing sets when detection is
      /// off or when either the service feeder or the override feeder has not loaded its data.
      /// </summary>
      public static void PopulateInternetServices(int clientId, int divisionId, int productId, int folderId, long testId, PrimaryBaseSyntheticNodeTestResultsData resultsData, DateTime utcNow)
      {
         if (!IsInternetServiceDetectionEnabled) return;

         FeederInternetServiceOverrideJob feederInternetServiceOverrideJob = FeederInternetServiceOverrideJob.Instance;
         FeederInternetServiceJob feederInternetServiceJob = FeederInternetServiceJob.Instance;
         if (feederInternetServiceJob?.HasDataLoaded != true || feederInternetServiceOverrideJob?.HasDataLoaded != true) return;

         // The results' synthetic location is passed so location-based lookups can use it.
         InternetServiceTestLookupData lookupData = InitializeTestLookupData(clientId, divisionId, productId, folderId, testId, locationId: resultsData.SyntheticLocationId);

         PopulateInternetServices(lookupData, resultsData, utcNow);
      }

      /// <summary>
      /// Builds a random set of short ids: a random flag decides whether any exist, and a random
      /// byte gives the number of draws. A duplicate is drawn again up to 10 times, and if it still
      /// repeats, Add ignores it, so the set can hold fewer ids than the count. Returns null when
      /// the flag is false.
      /// </summary>
      public static HashSet<short> RandomizeInternetServicesShort(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter randomizeHasInternetServices, RandomizeParameter randomizeInternetServicesCount, RandomizeParameter randomizeInternetServiceId)
      {
         HashSet<short> retVal = null;
         if (RandomizeUtility.RandomBoolean(parameters, randomizeHasInternetServices))
         {
            byte countInternetService = RandomizeUtility.RandomByte(parameters, randomizeInternetServicesCount);
            retVal = new HashSet<short>();

            for (byte i = 0; i < countInternetService; i++)
            {
               short id = RandomizeUtility.RandomShort(parameters, randomizeInternetServiceId);

               const byte maxChecks = 10;

               // For example, with count 3 and draws 4, 4, 7, 9, the second id is redrawn as 7,
               // and the third draw (9) adds a new id, so the set ends as {4, 7, 9}.
               for (byte j = 0; retVal.Contains(id) && j < maxChecks; j++)
               {
                  // Keep checking for a unique id
                  id = RandomizeUtility.RandomShort(parameters, randomizeInternetServiceId);
               }

               retVal.Add(id);
            }
         }

         return retVal;
      }

      /// <summary>
      /// Same as the short version above, except the ids are ints.
      /// </summary>
      public static HashSet<int> RandomizeInternetServicesInt(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter randomizeHasInternetServices, RandomizeParameter randomizeInternetServicesCount, RandomizeParameter randomizeInternetServiceId)
      {
         HashSet<int> retVal = null;
         if (RandomizeUtility.RandomBoolean(parameters, randomizeHasInternetServices))
         {
            byte countInternetService = RandomizeUtility.RandomByte(parameters, randomizeInternetServicesCount);
            retVal = new HashSet<int>();

            for (byte i = 0; i < countInternetService; i++)
            {
               int id = RandomizeUtility.RandomInt(parameters, randomizeInternetServiceId);

               const byte maxChecks = 10;

               for (byte j = 0; retVal.Contains(id) && j < maxChecks; j++)
               {
                  // Keep checking for a unique id
                  id = RandomizeUtility.RandomInt(parameters, randomizeInternetServiceId);
               }

               retVal.Add(id);
            }
         }

         return retVal;
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Removes each entry whose caching started before now minus MaxIpAddrCacheSecs and returns
      /// how many entries were removed. For example, with 1440 seconds and now at 12:00:00, the
      /// cutoff is 11:36:00: an entry started at 11:30 is removed, and one started at 11:40 is
      /// kept.
      /// </summary>
      private static int ExpireIpAddressCache(IDictionary<IPAddressStruct, CachedInternetServiceSet> dictionaryIpAddrCache, DateTime utcNow)
      {
         int countIpAddrCacheToProcess = dictionaryIpAddrCache?.Count ?? 0;

         if (countIpAddrCacheToProcess == 0) return 0;

         var cutoffTime = utcNow.AddSeconds(-MaxIpAddrCacheSecs);
         int countExpired = 0;

         // Enumerating a ConcurrentDictionary while removing from it is allowed and does not
         // throw.
         foreach (var kvp in _dictionaryIpAddrCache)
         {
            // An entry is counted only when TryRemove succeeds, so an entry removed at the same
            // moment by another caller is not counted here.
            if (cutoffTime <= kvp.Value.StartCacheTimestamp || !_dictionaryIpAddrCache.TryRemove(kvp.Key, out _)) continue;

            countExpired++;
         }

         return countExpired;
      }

      /// <summary>
      /// Fills service sets for one result, or for every step when the result is a chain of steps,
      /// and records the total time with a found flag.
      /// </summary>
      private static void PopulateInternetServices(InternetServiceTestLookupData lookupData, PrimaryBaseSyntheticNodeTestResultsData resultsData, DateTime utcNow)
      {
         if (resultsData == null || lookupData == null) return;

         StopWatch stopWatch = new StopWatch();
         bool found = false;

         if (resultsData is ITestResultsStepData testResultsStepData)
         {
            // Steps are followed through NextStepData; a step that is not
            // PrimaryBaseSyntheticNodeTestResultsData arrives as null and adds nothing.
            for (; testResultsStepData != null; testResultsStepData = testResultsStepData.NextStepData)
            {
               // The call is placed before || so every step is processed even after an earlier
               // step has matched.
               found = PopulateInternetServicesPrivate(lookupData, testResultsStepData as PrimaryBaseSyntheticNodeTestResultsData, utcNow) || found;
            }
         }
         else
         {
            found = PopulateInternetServicesPrivate(lookupData, resultsData, utcNow);
         }

         int duration = (int)Math.Round(stopWatch.Stop(resetStopWatch: false));

         TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindInternetServiceTotal, utcNow, TestId: 0, found, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalMonitorTotalLookupSpanDescription);
      }

      /// <summary>
      /// Resolves overrides level by level, from test down to client. Excluded entries go to the
      /// first dictionary and Restricted entries to the include set, each keyed by service id with
      /// the negated association id as the value. The first Replaced entry discards both and starts
      /// the replacement dictionary, and after that only Replaced entries count. For example,
      /// folder Excluded service 12 (assoc 40) gives {12:-40}, but a later client Replaced service
      /// 7 (assoc 3) leaves only the replacements {7:-3}.
      /// </summary>
      private static (Dictionary<short, int> foldersAndClients, HashSet<short> includeDns, Dictionary<short, int> testsAndProducts) GetOverrides(TestRunMetaData testRunMetaData, Dictionary<(AvailableObjectType ObjectType, long ObjectId), List<FeederInternetServiceOverride>> dictionaryInternetServiceOverrides)
      {
         if ((dictionaryInternetServiceOverrides?.Count ?? 0) == 0) return (null, null, null);

         Dictionary<short, int> foldersAndClients = null;
         Dictionary<short, int> testsAndProducts = null;
         HashSet<short> includeDns = null;

         foreach ((AvailableObjectType overrideType, Func<TestRunMetaData, long> valueGetter) in OverrideTypes)
         {
            long objectId = valueGetter(testRunMetaData);
            // A zero id means that level was not supplied, as with the default arguments of
            // InitializeTestLookupData.
            if (objectId == 0L) continue;

            if (!dictionaryInternetServiceOverrides.TryGetValue((overrideType, objectId), out var listOverrides)) continue;

            foreach (FeederInternetServiceOverride serviceOverride in listOverrides)
            {
               // Overrides with no associated services contribute nothing.
               if (serviceOverride.ListOverrides == null) continue;

               AvailableInternetServiceOverrideType internetServiceOverrideType = serviceOverride.OverrideType;

               foreach (FeederAssociatedInternetServiceOverride assoc in serviceOverride.ListOverrides)
               {
                  switch (internetServiceOverrideType)
                  {
                     case AvailableInternetServiceOverrideType.Excluded:
                        // When the same service id appears at several levels, the indexer keeps
                        // the value from the level visited last.
                        if (testsAndProducts == null) (foldersAndClients ??= new Dictionary<short, int>())[assoc.InternetServiceId] = -assoc.Id;

                        break;
                     case AvailableInternetServiceOverrideType.Restricted:
                        if (testsAndProducts == null) (includeDns ??= new HashSet<short>()).Add(assoc.InternetServiceId);

                        break;
                     case AvailableInternetServiceOverrideType.Replaced:
                        // Replacement starts only once; later Replaced entries add to the same
                        // dictionary.
                        if (testsAndProducts == null)
                        {
                           foldersAndClients = null;
                           includeDns = null;

                           testsAndProducts = new Dictionary<short, int>();
                        }

                        testsAndProducts[assoc.InternetServiceId] = -assoc.Id;
                        break;
                  }
               }
            }
         }

         return (foldersAndClients: foldersAndClients, includeDns: includeDns, testsAndProducts: testsAndProducts);
      }

      /// <summary>
      /// Clears the result's existing sets, then chooses a source by result type. Ping and trace
      /// route use the host name as both host and URL, SSL uses the name and address with no URL,
      /// and other base results use their page waterfall and any domain waterfalls. A DNS trace is
      /// then matched with DNS types only. The returned flag reflects only waterfall matches.
      /// </summary>
      private static bool PopulateInternetServicesPrivate(InternetServiceTestLookupData testLookupData, PrimaryBaseSyntheticNodeTestResultsData resultsData, DateTime utcNow)
      {
         if (resultsData == null) return false;

         bool retVal = false;
         DnsTraceData dnsTrace = null;

         resultsData.ClearServicesUsed();

         if (resultsData is SyntheticNodePingTestResultsData pingResultsData)
         {
            PingData pingData = pingResultsData.Ping;
            if (pingData != null)
            {
               // Reset loads the host, address and URL that the private LookupMatchingServices
               // reads back.
               testLookupData.Reset(pingData.HostName, pingData.AddressStruct, pingData.HostName);
               LookupMatchingServices(testLookupData, utcNow);

               if (testLookupData.SystemServices?.Count > 0)
               {
                  resultsData.SetInternetServicesUsed = CreateInternetServicesUsedSetFromDict(testLookupData.SystemServices);
               }

               if (testLookupData.StackMapServices?.Count > 0)
               {
                  resultsData.SetStackMapServicesUsed = new HashSet<int>(testLookupData.StackMapServices.Keys);
               }
            }
         }
         else if (resultsData is SyntheticNodeTraceRouteTestResultsData traceRouteResultsData)
         {
            TraceRouteData traceRouteData = traceRouteResultsData.TraceRoute;
            if (traceRouteData != null)
            {
               testLookupData.Reset(traceRouteData.HostName, traceRouteData.AddressStruct, traceRouteData.HostName);

               LookupMatchingServices(testLookupData, utcNow);

               if (testLookupData.SystemServices?.Count > 0)
               {
                  resultsData.SetInternetServicesUsed = CreateInternetServicesUsedSetFromDict(testLookupData.SystemServices);
               }

               if (testLookupData.StackMapServices?.Count > 0)
               {
                  resultsData.SetStackMapServicesUsed = new HashSet<int>(testLookupData.StackMapServices.Keys);
               }
            }
         }
         else if (resultsData is SyntheticNodeSslTestResultsData sslTestResultsData)
         {
            SslData sslData = sslTestResultsData.Ssl;
            if (sslData != null)
            {
               // The SSL address is converted to IPAddressStruct, and no URL is given, so the URL
               // step is skipped.
               testLookupData.Reset(sslData.Name, IPAddressStruct.FromIPAddress(sslData.Address), null);

               LookupMatchingServices(testLookupData, utcNow);

               if (testLookupData.SystemServices?.Count > 0)
               {
                  resultsData.SetInternetServicesUsed = CreateInternetServicesUsedSetFromDict(testLookupData.SystemServices);
               }

               if (testLookupData.StackMapServices?.Count > 0)
               {
                  resultsData.SetStackMapServicesUsed = new HashSet<int>(testLookupData.StackMapServices.Keys);
               }
            }
         }
         else if (resultsData is BaseSyntheticNodeTestResultsData baseResultsData)
         {
            // The lookup data is shared by all items of a test, so the type filters are set here
            // and flipped again before the DNS trace.
            testLookupData.OnlyIncludeServiceTypes = null;
            testLookupData.ExcludeServiceTypes = SetIncludeOrExcludeDnsType;

            SyntheticNodeWaterfallMetric pageMetric = baseResultsData.PageMetric;
            // The page metric goes first, matched by its own host, and then each redirect in its
            // chain.
            retVal = PopulateInternetServicesForSyntheticNodeWaterfallMetricWithRedirect(testLookupData, hostOverride: null, pageMetric, utcNow);

            if (baseResultsData is SyntheticNodeEmulatedTestResultsData emulatedResultsData)
            {
               Dictionary<UrlCompact, TestWaterfall> dictionaryDomainWaterfalls = emulatedResultsData.DictionaryDomainWaterfalls;
               if (dictionaryDomainWaterfalls != null)
               {
                  foreach (var kvp in dictionaryDomainWaterfalls)
                  {
                     string host = kvp.Key.Host;
                     TestWaterfall testWaterfall = kvp.Value;
                     if (testWaterfall == null) continue;

                     foreach (TestWaterfallItem kv in testWaterfall.ListWaterfallItems)
                     {
                        if (!(kv.BaseWaterfallMetric is SyntheticNodeWaterfallMetric syntheticNodeWaterfallMetric)) continue;

                        // A metric with no domain takes the domain key of its waterfall.
                        if (syntheticNodeWaterfallMetric.Domain == null) syntheticNodeWaterfallMetric.Domain = kvp.Key;

                        // The domain key's host replaces the metric host only for the first metric
                        // in each redirect chain.
                        retVal = PopulateInternetServicesForSyntheticNodeWaterfallMetricWithRedirect(testLookupData, host, syntheticNodeWaterfallMetric, utcNow) || retVal;
                     }
                  }
               }
            }

            // The DNS trace is matched after the waterfalls, once the type filters have been
            // switched to DNS types.
            dnsTrace = baseResultsData.DnsTrace;
         }

         // DNS trace tests carry their trace on their own type, so it is taken from there when the
         // base branch did not supply one.
         if (dnsTrace == null && resultsData is SyntheticNodeDnsTraceTestResultsData syntheticNodeDnsTraceTestResultsData) dnsTrace = syntheticNodeDnsTraceTestResultsData.DnsTrace;

         if (dnsTrace != null)
         {
            // Waterfall lookups excluded the DNS types; here only those types are kept.
            testLookupData.ExcludeServiceTypes = null;
            testLookupData.OnlyIncludeServiceTypes = SetIncludeOrExcludeDnsType;

            PopulateInternetServicesForDnsTraceData(testLookupData, dnsTrace, utcNow);
         }

         return retVal;
      }

      /// <summary>
      /// Walks a metric and its redirect chain, clearing each metric before matching it. Returns
      /// true if any metric in the chain matched.
      /// </summary>
      private static bool PopulateInternetServicesForSyntheticNodeWaterfallMetricWithRedirect(InternetServiceTestLookupData testLookupData, string hostOverride, SyntheticNodeWaterfallMetric pageMetric, DateTime utcNow)
      {
         bool retVal = false;

         while (pageMetric != null)
         {
            pageMetric.ClearServicesUsed();

            retVal = PopulateInternetServicesForSyntheticNodeWaterfallMetric(testLookupData, hostOverride ?? pageMetric.Host, pageMetric.Name, pageMetric, utcNow) || retVal;

            pageMetric = pageMetric.MetricRedirect;
            // The override applies only to the first metric; redirects use their own host.
            hostOverride = null;
         }

         return retVal;
      }

      /// <summary>
      /// Matches one waterfall metric and adds its system and stack map service ids. A new lookup
      /// runs only when the host, address or URL differs from the last one, so consecutive metrics
      /// with the same values reuse the results already held in the lookup data.
      /// </summary>
      private static bool PopulateInternetServicesForSyntheticNodeWaterfallMetric(InternetServiceTestLookupData testLookupData, string host, string url, SyntheticNodeWaterfallMetric pageMetric, DateTime utcNow)
      {
         if (pageMetric == null) return false;

         // A metric with no address gives a null struct, and the address step is then skipped.
         IPAddressStruct? address = IPAddressStruct.FromIPAddress(pageMetric.Address);

         if (testLookupData.CurrentHostName != host || !ObjectUtility.Equals(testLookupData.CurrentIpAddress, address) || testLookupData.CurrentUrl != url)
         {
            testLookupData.Reset(host, address, url);

            LookupMatchingServices(testLookupData, utcNow);
         }

         // System service ids are stored as short on the metric.
         if (testLookupData.SystemServices != null) pageMetric.AddInternetServicesUsed(testLookupData.SystemServices.Keys.Select(static k => (short) k));
         if (testLookupData.StackMapServices != null) pageMetric.AddStackMapServicesUsed(testLookupData.StackMapServices.Keys);

         bool retVal = testLookupData.SystemServices?.Count > 0 || testLookupData.StackMapServices?.Count > 0;

         // The version is raised only when something was found, and it is never lowered.
         if (retVal && pageMetric.VersionFull < MinSyntheticNodeWaterfallMetricVersion) pageMetric.VersionFull = MinSyntheticNodeWaterfallMetricVersion;

         return retVal;
      }

      /// <summary>
      /// Walks levels, groups and stats, and matches each stat by its server host and address with
      /// no URL. It then recurses into any CNAME trace of each level. Returns true when a stat at
      /// this depth got services.
      /// </summary>
      private static bool PopulateInternetServicesForDnsTraceData(InternetServiceTestLookupData testLookupData, DnsTraceData dnsTrace, DateTime utcNow)
      {
         if (dnsTrace == null) return false;

         bool retVal = false;

         if (0 < dnsTrace.CountLevels)
         {
            foreach (DnsTraceDataLevel dnsTraceDataLevel in dnsTrace.ListLevelsAll)
            {
               if (0 < dnsTraceDataLevel.CountGroups)
               {
                  foreach (DnsTraceDataLevelGroup dnsTraceDataLevelGroup in dnsTraceDataLevel.ListGroups)
                  {
                     if (0 < dnsTraceDataLevelGroup.CountStats)
                     {
                        foreach (DnsTraceDataLevelGroupStats dnsTraceDataLevelGroupStats in dnsTraceDataLevelGroup.ListStats)
                        {
                           dnsTraceDataLevelGroupStats.ClearServicesUsed();

                           testLookupData.Reset(dnsTraceDataLevelGroupStats.ServerAddressInputHost, IPAddressStruct.FromIPAddress(dnsTraceDataLevelGroupStats.Address), null);

                           LookupMatchingServices(testLookupData, utcNow);

                           // For example, a stat at version 3 with only system services becomes 5,
                           // one with stack map services becomes 6, and one already at 7 stays at
                           // 7.
                           byte version = 0;
                           if (testLookupData.SystemServices?.Count > 0)
                           {
                              retVal = true;

                              dnsTraceDataLevelGroupStats.AddInternetServicesUsed(testLookupData.SystemServices.Keys.Select(static k => (short) k));

                              version = MinDnsTraceDataLevelGroupStatsVersion;
                           }

                           if (testLookupData.StackMapServices?.Count > 0)
                           {
                              retVal = true;

                              dnsTraceDataLevelGroupStats.AddStackMapServicesUsed(testLookupData.StackMapServices.Keys);

                              // Set after the system services value, so 6 wins when both kinds
                              // were found.
                              version = MinVersionToPopulateStackMapServices;
                           }

                           if (version > dnsTraceDataLevelGroupStats.Version) dnsTraceDataLevelGroupStats.Version = version;
                        }
                     }
                  }
               }

               // The nested CNAME trace reuses the same lookup data and type filters.
               if (dnsTraceDataLevel.CNameDnsTrace != null) PopulateInternetServicesForDnsTraceData(testLookupData, dnsTraceDataLevel.CNameDnsTrace, utcNow);
            }
         }

         return retVal;
      }

      /// <summary>
      /// Matches the host, URL and address already loaded by Reset into the lookup data, applies
      /// overrides first and finalizes at the end. Values already resolved for this lookup data, as
      /// reported by AddFromSeenBefore, replace the matching steps.
      /// </summary>
      private static void LookupMatchingServices(InternetServiceTestLookupData testLookupData, DateTime utcNow, bool useIpCache = true)
      {
         bool hasReplacementOverrides = testLookupData.HasReplacementOverrides;
         if (hasReplacementOverrides) testLookupData.ApplyReplacementOverrides();
         else testLookupData.ApplyAddOverrides();

         if (!String.IsNullOrEmpty(testLookupData.CurrentHostName))
         {
            // When AddFromSeenBefore reports true, both host lookups are skipped.
            if (!testLookupData.AddFromSeenBefore(testLookupData.CurrentHostName))
            {
               AddMatchingServicesByHost(testLookupData, utcNow);
               AddMatchingServicesByHostRegex(testLookupData, utcNow);
            }
         }

         if (!String.IsNullOrEmpty(testLookupData.CurrentUrl))
         {
            // The URL is checked under a (2, url) tuple key rather than the plain string used for
            // hosts.
            if (!testLookupData.AddFromSeenBefore((2, testLookupData.CurrentUrl)))
            {
               AddMatchingServicesByUrlRegex(testLookupData, utcNow);
            }
         }

         if (testLookupData.CurrentIpAddress != null)
         {
            Dictionary<int, int> servicesToAddToCache = null;
            (bool shortCircuit, bool foundInCache) = AddMatchingServicesByAddress(testLookupData, utcNow, useIpCache, ref servicesToAddToCache);

            // An address already seen skips the ASN step too; a cache hit only skips the system
            // services part of it.
            if (!shortCircuit) AddMatchingServicesByAsn(testLookupData, foundInCache, utcNow, useIpCache, ref servicesToAddToCache, useSystemServicesOnly: false);

            // Caching is tried even when useIpCache is false, and it always goes into the static
            // cache, which is created here if it does not exist yet.
            if (servicesToAddToCache?.Count > 0) TryAddToIpCache(utcNow, testLookupData.CurrentIpAddress.Value, servicesToAddToCache, _dictionaryIpAddrCache ??= new ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet>());
         }

         // Runs after all matches so the finalized sets include every source.
         testLookupData.FinalizeServices();
      }

      /// <summary>
      /// Times the exact host match and records it with a found flag under the
      /// TimeIntervalKeyFindByUrl key.
      /// </summary>
      private static void AddMatchingServicesByHost(InternetServiceTestLookupData testLookupData, DateTime utcNow)
      {
         testLookupData.StopWatch.Start();

         bool found = testLookupData.AddServicesMatchingHost(useSystemServicesOnly: false) > 0;
         long duration = (long) Math.Round(testLookupData.StopWatch.Stop());

         TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindByUrl, utcNow, TestId: 0, found, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalMonitorUrlLookupSpanDescription);
      }

      private static void AddMatchingServicesByHostRegex(InternetServiceTestLookupData testLookupData, DateTime utcNow)
      {
         testLookupData.StopWatch.Start();

         bool found = testLookupData.AddServicesMatchingHostRegex(useSystemServicesOnly: false) > 0;
         long duration = (long) Math.Round(testLookupData.StopWatch.Stop());

         TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindByUrlRegex, utcNow, TestId: 0, found, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalMonitorUrlRegexLookupSpanDescription);
      }

      private static void AddMatchingServicesByUrlRegex(InternetServiceTestLookupData testLookupData, DateTime utcNow)
      {
         testLookupData.StopWatch.Start();

         bool found = testLookupData.AddServicesMatchingUrlRegex(useSystemServicesOnly: false) > 0;
         long duration = (long) Math.Round(testLookupData.StopWatch.Stop());

         TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindByFullUrlRegex, utcNow, TestId: 0, found, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalMonitorFullUrlRegexLookupSpanDesciption);
      }

      /// <summary>
      /// Returns shortCircuit true without any lookup when the address was handled before.
      /// Otherwise it matches the address, using the static cache only when asked. It records a
      /// cache-attempt metric with a fixed span of 1 and the hit flag, plus an IP lookup metric.
      /// The second value is the cache hit flag, which the caller uses to skip ASN system services.
      /// </summary>
      private static (bool shortCircuit, bool found) AddMatchingServicesByAddress(InternetServiceTestLookupData testLookupData, DateTime utcNow, bool useIpAddressCache, ref Dictionary<int, int> servicesToAddToCache)
      {
         if (testLookupData.AddFromSeenBefore(testLookupData.CurrentIpAddress)) return (true, found: false);

         testLookupData.StopWatch.Start();

         var results = testLookupData.AddServicesMatchingIPAddress(useIpAddressCache ? _dictionaryIpAddrCache : null, ref servicesToAddToCache, allowTimeMetrics: false);
         long duration = (long) Math.Round(testLookupData.StopWatch.Stop());

         TimeIntervalMetricJob tim = TimeIntervalMetricJob.Instance;
         if (tim != null)
         {
            tim.AddMetric(TimeIntervalKeyFindByIpCacheAttempts, utcNow, TestId: 0, results.foundInCache, TimeSpanUsec: 1L, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalKeyFindByIpCacheAttemptsDescription);
            tim.AddMetric(TimeIntervalKeyFindByIp, utcNow, TestId: 0, results.foundServicesCount > 0, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalMonitorIpLookupSpanDescription);
         }

         return (shortCircuit: false, found: results.foundInCache);
      }

      /// <summary>
      /// Finds the geography IP range of the current address and matches services by its ASN. It
      /// returns at once when system services are skipped and no stack map services need a lookup,
      /// and it does nothing when no range is found. The caller must have set a non-null address.
      /// </summary>
      private static void AddMatchingServicesByAsn(InternetServiceTestLookupData testLookupData, bool skipSystemServices, DateTime utcNow, bool useIpAddressCache, ref Dictionary<int, int> servicesToAddToCache, bool useSystemServicesOnly = false)
      {
         if (skipSystemServices && testLookupData.HasStackMapServicesToLookup == false) return;

         testLookupData.StopWatch.Start();

         FeederGeographyIpRange geographyIpRange = FeederGeographyIpRangeJob.Instance?.Find(testLookupData.CurrentIpAddress.Value);
         if (geographyIpRange == null) return;

         bool found = AddMatchingServicesByAsn(geographyIpRange.Asn, testLookupData, skipSystemServices, useIpAddressCache, ref servicesToAddToCache, useSystemServicesOnly);
         long duration = (long) Math.Round(testLookupData.StopWatch.Stop());

         TimeIntervalMetricJob.Instance?.AddMetric(TimeIntervalKeyFindByAsn, utcNow, TestId: 0, found, TimeSpanUsec: duration, IsError: false, ErrorCode: null, Detail: null, Description: TimeIntervalMonitorAsnLookupSpanDescription);
      }

      /// <summary>
      /// ASN 0 means none is known and adds nothing; otherwise returns whether
      /// AddServicesMatchingAsn added any services.
      /// </summary>
      private static bool AddMatchingServicesByAsn(int asn, InternetServiceTestLookupData testLookupData, bool skipSystemServices, bool useIpAddressCache, ref Dictionary<int, int> servicesToAddToCache, bool useSystemServicesOnly = false)
      {
         if (asn == 0) return false;

         bool retVal = testLookupData.AddServicesMatchingAsn(asn, skipSystemServices, useIpAddressCache, ref servicesToAddToCache, useSystemServicesOnly) > 0;

         return retVal;
      }

      /// <summary>
      /// Keeps only the service ids, cast to short, and drops the override values.
      /// </summary>
      private static HashSet<short> CreateInternetServicesUsedSetFromDict(Dictionary<int, int> internetServicesUsed)
      {
         var retVal = new HashSet<short>();

         foreach (int internetServiceSetId in internetServicesUsed.Keys)
         {
            retVal.Add((short)internetServiceSetId);
         }

         return retVal;
      }

      /// <summary>
      /// Builds lookup data for a test. It loads the feeder lookups, sets the location only for a
      /// non-zero id, and, when any id is non-zero, adds stack map excludes and the resolved
      /// overrides. With every id zero, only the feeder lookups and any location are set.
      /// </summary>
      internal static InternetServiceTestLookupData InitializeTestLookupData(int clientId = 0, int divisionId = 0, int productId = 0, int folderId = 0, long testId = 0, int locationId = 0)
      {
         var lookupData = new InternetServiceTestLookupData();

         FeederInternetServiceJob.PopulateLookups(lookupData, testId);

         if (locationId != 0)
         {
            // Only set this if we have a valid locationId, 0 will cause this to be reset in some cases incorrectly
            lookupData.Location = FeederSyntheticLocationJob.Instance?[(short) locationId];
         }

         if (clientId != 0 || divisionId != 0 || productId != 0 || folderId != 0 || testId != 0)
         {
            FeederStackMapMappedServiceJob.Instance?.PopulateExcludes(lookupData, testId);

            FeederInternetServiceOverrideJob internetServiceOverrideJob = FeederInternetServiceOverrideJob.Instance;
            if (internetServiceOverrideJob != null)
            {
               var testRunMetaData = new TestRunMetaData(clientId, divisionId, productId, folderId, testId);
               (Dictionary<short, int> foldersAndClients, HashSet<short> includeDns, Dictionary<short, int> testsAndProducts) = GetOverrides(testRunMetaData, internetServiceOverrideJob.DictionaryInternetServiceOverrides);

               // The three results from GetOverrides become the add, include-type and replacement
               // overrides, of which the later match applies either the replacements or the
               // additions.
               lookupData.PopulateOverrides(add: foldersAndClients, includeTypes: includeDns, replacements: testsAndProducts);
            }
         }

         return lookupData;
      }

      #endregion
   }
}
