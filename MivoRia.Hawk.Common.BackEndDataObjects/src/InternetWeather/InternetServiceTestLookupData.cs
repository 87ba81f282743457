/*
 * Gathers the internet services that match one target's host name, IP address, URL and ASN:
 * system-lookup matches go into SystemServices and test-lookup matches into StackMapServices, each
 * mapping an id to a details id. The lookups must be supplied through PopulateLookups before any
 * AddServicesMatching method runs, because those methods dereference them. Each add passes a type
 * filter and the subtraction overrides, and is also recorded in a seen-before set that
 * AddFromSeenBefore can replay for a repeated key. FinalizeServices then drops parent services
 * shadowed by matched children and prunes stack maps by backing service and geo filter.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
    public class InternetServiceTestLookupData
    {
        /// <summary>
        /// Paired with the URL to form the seen-before key (SeenBeforeKeyIdentifierUrl, url). That
        /// tuple never equals the host-name string keys or IP address keys that share the same
        /// dictionaries.
        /// </summary>
        public const int SeenBeforeKeyIdentifierUrl = 2;

        /// <summary>
        /// Set only by PopulateLookups: true when any of the five lookups has a test dictionary.
        /// While false, no custom seen-before sets are created or replayed.
        /// </summary>
        public bool HasStackMapServicesToLookup { get; private set; }
        /// <summary>
        /// False when no replacement map was given or it is empty. When true, the host, host-regex,
        /// URL-regex and IP methods skip system lookups unless called for a system-only check, and
        /// the ASN method always skips them.
        /// </summary>
        public bool HasReplacementOverrides => _replacementOverrides?.Count > 0;

        /// <summary>
        /// Test-lookup matches, keyed by stack map id. Entries added at finalize from the exclude
        /// set hold the system details id, or 0 when the stack map is not system-backed.
        /// </summary>
        public Dictionary<int, int> StackMapServices { get; private set; }
        /// <summary>
        /// Both sets hold InternetServiceTypeId values. When both are null,
        /// IsServiceAllowedBasedOnType admits every id without resolving its type.
        /// </summary>
        public HashSet<byte> ExcludeServiceTypes { get; set; }
        public HashSet<byte> OnlyIncludeServiceTypes { get; set; }
        /// <summary>
        /// System-lookup matches, keyed by service id. ApplyReplacementOverrides swaps in a new
        /// instance, so a reference taken earlier no longer tracks it.
        /// </summary>
        public Dictionary<int, int> SystemServices { get; set; }

        public IPAddressStruct? CurrentIpAddress
        {
            get => _currentIpAddress;
            set
            {
                _currentIpAddress = value;
                // Only a non-null address is pushed into the prefix lookup. Assigning null leaves
                // that lookup holding the previous address.
                if (_currentIpAddress != null)
                    _ipPrefixLookup?.SetIpAddress(_currentIpAddress.Value);
            }
        }

        public string CurrentHostName { get; set; }
        public string CurrentUrl { get; set; }

        /// <summary>
        /// Read by IsGeoIpFiltered. While it is null, every matched stack map that has geo filters
        /// is removed at finalize.
        /// </summary>
        public FeederSyntheticLocation Location { get; internal set; }
        public StopWatch StopWatch { get; } = new StopWatch();

        /// <summary>
        /// Keyed by lower-cased host name, raw host name, IP address or URL tuple. The custom map
        /// holds test-lookup matches and the system map holds system-lookup matches.
        /// </summary>
        private Dictionary<object, CachedInternetServiceSet> _seenBeforeCustom;
        private Dictionary<object, CachedInternetServiceSet> _seenBeforeSystem;

        /// <summary>
        /// Override maps use short ids, widened to int when written into SystemServices;
        /// subtraction checks narrow the int id to short.
        /// </summary>
        private Dictionary<short, int> _addOverrides;

        private Dictionary<short, int> _replacementOverrides;

        /// <summary>
        /// Stack map ids that FinalizeStackMapServices may add to StackMapServices when they were
        /// not matched.
        /// </summary>
        private HashSet<int> _setExcludeServicesForTest;
        private HashSet<short> _subtractionOverrides;

        private InternetServiceDetailsLookup<int> _asnLookup;
        private InternetServiceDetailsIpPrefixLookup _ipPrefixLookup;
        private InternetServiceDetailsLookup<string> _hostLookup;
        private InternetServiceDetailsHostRegexLookup _hostRegexLookup;
        private InternetServiceDetailsUrlRegexLookup _urlRegexLookup;

        private IPAddressStruct? _currentIpAddress;

        public void PopulateLookups(InternetServiceDetailsLookupGroup lookupGroup)
        {
            // Builds a prefix lookup only when the group has prefix data, otherwise uses the
            // shared Empty lookup, then stores all five lookups through the overload below.
            var ipPrefixLookup = lookupGroup.IpPrefixLookup.HasData
                ? new InternetServiceDetailsIpPrefixLookup(lookupGroup.IpPrefixLookup)
                : InternetServiceDetailsIpPrefixLookup.Empty;

            PopulateLookups(lookupGroup.AsnLookup, lookupGroup.HostLookup, lookupGroup.HostRegexLookup, ipPrefixLookup, lookupGroup.UrlRegexLookup);
        }

        /// <summary>
        /// Stores the lookups by reference and recomputes HasStackMapServicesToLookup, which
        /// AddBlankSeenBefore and AddFromSeenBefore read.
        /// </summary>
        public void PopulateLookups(InternetServiceDetailsLookup<int> asnLookup, InternetServiceDetailsLookup<string> hostLookup, 
            InternetServiceDetailsHostRegexLookup hostRegexLookup, InternetServiceDetailsIpPrefixLookup ipPrefixLookup, InternetServiceDetailsUrlRegexLookup urlRegexLookup)
        {
            _asnLookup = asnLookup;
            _hostLookup = hostLookup;
            _hostRegexLookup = hostRegexLookup;
            _ipPrefixLookup = ipPrefixLookup;
            _urlRegexLookup = urlRegexLookup;

            HasStackMapServicesToLookup = _asnLookup.HasTestDictionary || _hostLookup.HasTestDictionary || _hostRegexLookup.HasTestDictionary || _ipPrefixLookup.HasTestDictionary || _urlRegexLookup.HasTestDictionary;
        }

        public void PopulateExcludes(HashSet<int> setExcludeServicesForTest)
        {
            // Keeps the caller's set itself, so changes the caller makes afterwards are seen at
            // finalize.
            _setExcludeServicesForTest = setExcludeServicesForTest;
        }

        public void PopulateOverrides(Dictionary<short, int> addOverrides, HashSet<short> subtractionOverrides, Dictionary<short, int> replacementOverrides)
        {
            // Stored by reference. A null map disables that kind of override, because every reader
            // checks with a null-conditional.
            _addOverrides = addOverrides;
            _subtractionOverrides = subtractionOverrides;
            _replacementOverrides = replacementOverrides;
        }

        /// <summary>
        /// Clears the maps in place instead of replacing them. Seen-before entries are kept across
        /// resets so later tests can reuse them. Returns which of host, address and URL differ
        /// from the previous values; when none does, the services found for them are kept.
        /// </summary>
        public (bool hostNameChanged, bool ipAddressChanged, bool urlChanged) Reset(string host = null, IPAddressStruct? addressStruct = null, string url = null)
        {
            // Nullable.Equals treats two nulls as equal, so resetting an address that is already
            // null reports no IP change.
            var changed = (CurrentHostName != host, !System.Nullable.Equals(CurrentIpAddress, addressStruct), CurrentUrl != url);
            CurrentHostName = host;
            // Goes through the property setter, which pushes a non-null address into the prefix
            // lookup even when it is unchanged.
            CurrentIpAddress = addressStruct;
            CurrentUrl = url;

            if (!changed.Item1 && !changed.Item2 && !changed.Item3) return changed;
            // A null map stays null here and is created lazily by the next add.
            SystemServices?.Clear();
            StackMapServices?.Clear();
            return changed;
        }

        public void ApplyReplacementOverrides()
        {
            // Builds a fresh SystemServices from the replacement map and drops whatever it held
            // before, earlier matches included. A null or empty map leaves SystemServices
            // untouched.
            if (_replacementOverrides?.Count > 0)
                SystemServices = new Dictionary<int, int>(_replacementOverrides.ToDictionary(kv => (int)kv.Key, kv => kv.Value));
        }

        public void ApplyAddOverrides()
        {
            // Writes each add override straight into SystemServices, overwriting a matched details
            // id for the same id. These entries bypass the type filter, the subtraction overrides
            // and the seen-before sets.
            if (_addOverrides?.Count > 0)
            {
                var dictSystemServices = GetOrCreateSystemServices();
                foreach (var kv in _addOverrides)
                    dictSystemServices[kv.Key] = kv.Value;
            }
        }

        public void FinalizeServices()
        {
            // System services are finalized first because the stack-map system-backed check reads SystemServices.
            // Stack maps therefore see the result of parent removal.
            FinalizeSystemServices();
            FinalizeStackMapServices();
        }

        /// <summary>
        /// Requires a current IP address, because .Value is read. A hit in the shared IP cache
        /// replays its services as system matches and adds its full Count. Otherwise the address
        /// and each shorter prefix are looked up by system, unless skipped, and by test except in a
        /// check-only call. ResultsAdded counts every prefix result, even ones the type filter or
        /// subtractions then drop.
        /// </summary>
        public (int ResultsAdded, bool SeenBefore) AddServicesMatchingIPAddress(ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> dictionaryIpAddrCache, ref Dictionary<int, int> servicesToAddToCache, bool doSystemServicesCheckOnly = false)
        {
            // Creates the empty seen-before set that AddService and AddServices fill for this
            // address.
            AddBlankSeenBefore(_currentIpAddress);

            var seenBefore = false;
            var resultsAdded = 0;
            var skipSystemServices = !doSystemServicesCheckOnly && HasReplacementOverrides;
            if (!skipSystemServices && dictionaryIpAddrCache != null)
            {
                if (dictionaryIpAddrCache?.TryGetValue(_currentIpAddress.Value, out CachedInternetServiceSet ipCacheItem) == true)
                {
                    AddServices(true, ipCacheItem.Services().Select(kv => (kv.Key, kv.Value)), _currentIpAddress);
                    seenBefore = true;
                    resultsAdded += ipCacheItem.Count;
                }
            }

            // Nothing is left to do when the system results are settled and there is no test
            // prefix dictionary to walk.
            if ((skipSystemServices || seenBefore) && !_ipPrefixLookup.HasTestDictionary)
                return (resultsAdded, seenBefore);

            bool isIpV4 = _currentIpAddress.Value.IsIPv4;
            var ipSearchChar = isIpV4 ? '.' : ':';
            string ipAddressString = _currentIpAddress.ToString();

            // Starting at the full length makes the first LastIndexOf search from the last
            // character.
            int ipStringIdx = ipAddressString.Length;

            while (true)
            {
                // Pass 0 queries system prefixes and pass 1 queries test prefixes; a check-only
                // call runs pass 0 alone.
                int maxItrLimit = doSystemServicesCheckOnly ? 1 : 2;
                for (int itr = 0; itr < maxItrLimit; itr++)
                {
                    IEnumerable<(int, int)> enumerableServices;
                    if (itr == 0)
                    {
                        // Skips only the system pass; the test pass for this prefix still runs.
                        if (skipSystemServices || seenBefore)
                            continue;
                        enumerableServices = _ipPrefixLookup.LookupServicesBySystem(ipAddressString);
                    }
                    else
                    {
                        enumerableServices = _ipPrefixLookup.LookupServicesByTest(ipAddressString);
                    }

                    if (enumerableServices != null)
                    {
                        foreach (var (serviceId, detailsId) in enumerableServices)
                        {
                            // Only system results are queued for the shared cache, created on
                            // demand, and only when a cache was passed.
                            if (itr == 0 && dictionaryIpAddrCache != null)
                            {
                                if (servicesToAddToCache == null) servicesToAddToCache = new Dictionary<int, int>();
                                servicesToAddToCache[serviceId] = detailsId;
                            }

                            AddService(itr == 0, serviceId, detailsId, _currentIpAddress);
                            resultsAdded++;
                        }
                    }
                }

                ipStringIdx = ipAddressString.LastIndexOf(ipSearchChar, ipStringIdx - 1);
                if (ipStringIdx < 0)
                    break;

                ipAddressString = ipAddressString.Substring(0, ipStringIdx);
            }

            return (resultsAdded, seenBefore);
        }

        /// <summary>
        /// System matches are skipped under replacement overrides or when the caller asks. With
        /// useIpCache, every system result is queued in servicesToAddToCache before any filtering.
        /// Matches go into the current IP's seen-before set if one exists, so the ASN never becomes
        /// a key. Returns only the entries actually written to the maps.
        /// </summary>
        public int AddServicesMatchingAsn(int asn, bool skipSystemServices, bool useIpCache, ref Dictionary<int, int> servicesToAddToCache, bool useSystemServicesOnly = false)
        {
            var resultsAdded = 0;
            if (!HasReplacementOverrides && !skipSystemServices)
            {
                var enumSystemServices = _asnLookup.LookupServicesBySystem(asn);
                if (enumSystemServices != null && useIpCache)
                {
                    if (servicesToAddToCache == null)
                        servicesToAddToCache = new Dictionary<int, int>();
                    foreach (var (serviceId, detailsId) in enumSystemServices)
                        servicesToAddToCache[serviceId] = detailsId;
                }

                resultsAdded += AddServices(true, enumSystemServices, _currentIpAddress);
            }

            if (!useSystemServicesOnly)
                resultsAdded += AddServices(false, _asnLookup.LookupServicesByTest(asn), _currentIpAddress);

            return resultsAdded;
        }

        public int AddServicesMatchingHost(bool doSystemServicesCheckOnly = false)
        {
            // Requires a non-null CurrentHostName. Looks up the host, then each suffix after a
            // dot: a.b.com yields a.b.com, b.com and com. A final dot stops the walk, so a.com.
            // yields a.com. and com., never an empty string.
            var hostName = CurrentHostName.ToLower();
            AddBlankSeenBefore(hostName);

            var resultsAdded = 0;
            int indexInString = 0;
            var searchString = hostName;
            while (true)
            {
                // System lookups run on a check-only call or when there are no replacement
                // overrides; test lookups run on every call that is not check-only. The regex
                // methods below follow the same rule.
                if (doSystemServicesCheckOnly || !HasReplacementOverrides)
                    resultsAdded += AddServices(true, _hostLookup.LookupServicesBySystem(searchString), hostName);

                if (!doSystemServicesCheckOnly)
                    resultsAdded += AddServices(false, _hostLookup.LookupServicesByTest(searchString), hostName);

                // Find index where it's a period that is not the ending period.
                indexInString = hostName.IndexOf('.', indexInString + 1);
                if (indexInString < 0 || indexInString == hostName.Length - 1)
                    break;

                searchString = hostName.Substring(indexInString + 1);
            }

            return resultsAdded;
        }

        /// <summary>
        /// Matches the host once, as given and not lower-cased. Its seen-before key is that raw
        /// string, separate from the lower-cased host key when the case differs.
        /// </summary>
        public int AddServicesMatchingHostRegex(bool doSystemServicesCheckOnly = false)
        {
            AddBlankSeenBefore(CurrentHostName);

            var resultsAdded = 0;
            if (doSystemServicesCheckOnly || !HasReplacementOverrides)
                resultsAdded += AddServices(true, _hostRegexLookup.LookupServicesBySystem(CurrentHostName), CurrentHostName);

            if (!doSystemServicesCheckOnly)
                resultsAdded += AddServices(false, _hostRegexLookup.LookupServicesByTest(CurrentHostName), CurrentHostName);

            return resultsAdded;
        }

        public int AddServicesMatchingUrlRegex(bool doSystemServicesCheckOnly = false)
        {
            var keyUrlRegex = (SeenBeforeKeyIdentifierUrl, CurrentUrl);
            AddBlankSeenBefore(keyUrlRegex);

            var resultsAdded = 0;
            if (doSystemServicesCheckOnly || !HasReplacementOverrides)
                resultsAdded += AddServices(true, _urlRegexLookup.LookupServicesBySystem(CurrentUrl), keyUrlRegex);

            if (!doSystemServicesCheckOnly)
                resultsAdded += AddServices(false, _urlRegexLookup.LookupServicesByTest(CurrentUrl), keyUrlRegex);

            return resultsAdded;
        }

        /// <summary>
        /// Replays sets stored for this key by earlier runs, filtered again by the current type
        /// sets and subtractions. A null key to AddServices keeps the replay from writing back.
        /// Returns true for any stored set, even an empty one from AddBlankSeenBefore, so a key
        /// that matched nothing before still counts as seen.
        /// </summary>
        public bool AddFromSeenBefore(object key)
        {
            var seenBefore = false;
            var dictSeenBefore = GetOrCreateSeenBeforeSystem();
            if (dictSeenBefore.TryGetValue(key, out CachedInternetServiceSet serviceSet))
            {
                AddServices(true, serviceSet.Services().Select(kv => (kv.Key, kv.Value)), null);
                seenBefore = true;
            }

            if (HasStackMapServicesToLookup)
            {
                dictSeenBefore = GetOrCreateSeenBeforeCustom();
                if (dictSeenBefore.TryGetValue(key, out serviceSet))
                {
                    AddServices(false, serviceSet.Services().Select(kv => (kv.Key, kv.Value)), null);
                    seenBefore = true;
                }
            }

            return seenBefore;
        }


        /// <summary>
        /// Removes every matched service that is an ancestor of another matched one, keeping the
        /// most specific. Example: if 5 and 7 matched and 7's parent is 5, then 5 is removed. Ids
        /// unknown to the job are ignored, and nothing changes while the job instance is null.
        /// </summary>
        private void FinalizeSystemServices()
        {
            var serviceJob = FeederInternetServiceJob.Instance;
            if (serviceJob == null)
                return;

            if (SystemServices?.Count > 0)
            {
                HashSet<short> setIdsToRemove = null;
                var services = SystemServices.Keys.Select(sid => serviceJob[(short)sid]).Where(s => s != null).ToList();
                const int linkedParentMaxLimit = 10;
                foreach (var service in services)
                {
                    var itrCount = 1;
                    // A missing parent id is looked up as 0; the walk ends once the job returns
                    // null.
                    var parent = serviceJob[service.ParentInternetServiceId ?? 0];
                    while (parent != null)
                    {
                        // Caps each walk at ten ancestors, so a cycle in parent links cannot loop
                        // forever.
                        if (itrCount++ > linkedParentMaxLimit) break;
                        if (SystemServices.ContainsKey(parent.Id))
                        {
                            setIdsToRemove = setIdsToRemove ?? new HashSet<short>();
                            setIdsToRemove.Add(parent.Id);
                        }

                        parent = serviceJob[parent.ParentInternetServiceId ?? 0];
                    }
                }

                // Removal waits until every chain has been checked, so an id marked for removal
                // still counts as matched when a later chain reaches it.
                if (setIdsToRemove != null)
                    foreach (var sid in setIdsToRemove)
                        SystemServices.Remove(sid);
            }
        }

        /// <summary>
        /// In order: marks matched stack maps whose backing service is not kept, adds qualifying
        /// ids from the exclude set, removes the marked ones, then drops stack maps that fail geo
        /// filtering. Does nothing while either job instance is null.
        /// </summary>
        private void FinalizeStackMapServices()
        {
            var customJob = FeederCustomInternetServiceJob.Instance;
            var stackMapService = FeederStackMapMappedServiceJob.Instance;
            if (customJob == null || stackMapService == null)
                return;

            // Removals are collected and applied later, because removing from a dictionary while
            // enumerating its Keys throws.
            List<int> removeItemsBecauseOfSystem = null;
            if (StackMapServices?.Count > 0)
            {
                foreach (var stackMapId in StackMapServices.Keys)
                {
                    var stackMap = stackMapService[stackMapId];
                    if (stackMap != null)
                    {
                        // A system-backed stack map is marked when its system service is absent,
                        // including parents removed by FinalizeSystemServices. A custom-backed one
                        // is marked when its custom service is unknown or not an include.
                        var removeFromCustom = SystemServices?.ContainsKey(stackMap.ServiceObjectId) != true && stackMap.IsFromSystemService;
                        if (!removeFromCustom && !stackMap.IsFromSystemService)
                        {
                            var custom = customJob[stackMap.ServiceObjectId];
                            removeFromCustom = custom?.IsInclude != true;
                        }

                        if (removeFromCustom)
                        {
                            removeItemsBecauseOfSystem = removeItemsBecauseOfSystem ?? new List<int>();
                            removeItemsBecauseOfSystem.Add(stackMapId);
                        }
                    }
                }
            }

            var systemDetailsSet = _setExcludeServicesForTest;
            if (systemDetailsSet?.Count > 0)
            {
                // A system-backed id is added only when its system service is in SystemServices
                // and its type passes, and it takes that entry's details id. Any other id is added
                // with 0.
                foreach (var stackMapId in systemDetailsSet)
                {
                    if (StackMapServices?.ContainsKey(stackMapId) != true)
                    {
                        var stackMap = stackMapService[stackMapId];
                        if (stackMap != null)
                        {
                            int serviceId = 0;
                            if (stackMap.IsFromSystemService)
                            {
                                if (SystemServices?.TryGetValue(stackMap.ServiceObjectId, out serviceId) != true || !IsServiceAllowedBasedOnType(false, stackMapId))
                                    continue;
                            }
                            
                            StackMapServices = StackMapServices ?? new Dictionary<int, int>();
                            // Add cannot meet a duplicate: the id was checked absent above, and
                            // the set yields each id once.
                            StackMapServices.Add(stackMapId, serviceId);
                        }
                    }
                }
            }

            if (removeItemsBecauseOfSystem != null)
                foreach (var stackMapId in removeItemsBecauseOfSystem)
                    StackMapServices.Remove(stackMapId);

            if (StackMapServices.SafeCount() > 0)
            {
                // Filter out geo specific services.
                foreach (var stackId in StackMapServices.Keys.ToArray())
                {
                    var stackMap = stackMapService[stackId];
                    if (stackMap != null && !IsGeoIpFiltered(stackMap))
                        StackMapServices.Remove(stackId);
                }
            }
        }

        /// <summary>
        /// Returns true to keep. Without geo filters it keeps the stack map; with filters but no
        /// Location it drops it. Otherwise an include filter keeps it only when some filter
        /// matches, and an exclude filter keeps it only when none does.
        /// </summary>
        private bool IsGeoIpFiltered(FeederStackMapMappedService stackMap)
        {
            if (stackMap.ListAssociatedGeoFilters == null)
                return true;

            var location = Location;
            if (location == null)
                return false;

            var isFiltered = false;
            foreach (var geoFilter in stackMap.ListAssociatedGeoFilters)
            {
                if (geoFilter.IsFiltered(location))
                {
                    isFiltered = true;
                    break;
                }
            }

            if (!stackMap.GeoFilterIsInclude)
                return !isFiltered;

            return isFiltered;
        }

        private Dictionary<int, int> GetOrCreateSystemServices()
        {
            if (SystemServices == null)
                SystemServices = new Dictionary<int, int>();
            return SystemServices;
        }

        private Dictionary<int, int> GetOrCreateStackMapServices()
        {
            if (StackMapServices == null)
                StackMapServices = new Dictionary<int, int>();
            return StackMapServices;
        }

        /// <summary>
        /// Leaves existing sets untouched so matches accumulate across runs; AddService and
        /// AddServices only record into sets that already exist. The key must be non-null, because
        /// Dictionary rejects null keys.
        /// </summary>
        private void AddBlankSeenBefore(object seenBeforeKey)
        {
            var dictSeenBefore = GetOrCreateSeenBeforeSystem();
            if (!dictSeenBefore.ContainsKey(seenBeforeKey))
                dictSeenBefore[seenBeforeKey] = new CachedInternetServiceSet();

            if (HasStackMapServicesToLookup)
            {
                dictSeenBefore = GetOrCreateSeenBeforeCustom();
                if (!dictSeenBefore.ContainsKey(seenBeforeKey))
                    dictSeenBefore[seenBeforeKey] = new CachedInternetServiceSet();
            }
        }

        private Dictionary<object, CachedInternetServiceSet> GetOrCreateSeenBeforeSystem()
        {
            if (_seenBeforeSystem == null)
                _seenBeforeSystem = new Dictionary<object, CachedInternetServiceSet>();
            return _seenBeforeSystem;
        }

        private Dictionary<object, CachedInternetServiceSet> GetOrCreateSeenBeforeCustom()
        {
            if (_seenBeforeCustom == null)
                _seenBeforeCustom = new Dictionary<object, CachedInternetServiceSet>();
            return _seenBeforeCustom;
        }

        private void AddService(bool isSystem, int serviceId, int detailsId, object seenBeforeKey)
        {
            if (!IsServiceAllowedBasedOnType(isSystem, serviceId))
                return;

            var dict = isSystem ? GetOrCreateSystemServices() : GetOrCreateStackMapServices();
            // A subtracted id stays out of the map but is still recorded in the seen-before set,
            // so a replay applies the subtractions in force at that time.
            if (_subtractionOverrides?.Contains((short)serviceId) != true)
                dict[serviceId] = detailsId;

            if (seenBeforeKey != null)
            {
                var dictSb = isSystem ? GetOrCreateSeenBeforeSystem() : GetOrCreateSeenBeforeCustom();
                if (dictSb.TryGetValue(seenBeforeKey, out CachedInternetServiceSet sb))
                    sb.AddService(serviceId, detailsId);
            }
        }

        /// <summary>
        /// For a stack map, resolves the mapped object first. A custom service uses its own type, a
        /// system-backed one uses the system type of its ServiceObjectId, and any other object type
        /// or unknown stack map is rejected.
        /// </summary>
        private bool IsServiceAllowedBasedOnType(bool isSystem, int serviceId)
        {
            // Bail early out if not doing include or exclude based on type.
            if (ExcludeServiceTypes == null && OnlyIncludeServiceTypes == null)
                return true;

            byte? serviceType = null;
            if (!isSystem)
            {
                var stackMap = FeederStackMapMappedServiceJob.Instance?[serviceId];
                if (stackMap == null)
                    return false;
                serviceId = stackMap.ServiceObjectId;
                if (stackMap.ServiceObjectType == AvailableObjectType.CustomInternetService)
                {
                    serviceType = (byte?)FeederCustomInternetServiceJob.Instance[serviceId]?.InternetServiceTypeId;
                    if (serviceType == null)
                        return false;
                }
                else if (stackMap.ServiceObjectType != AvailableObjectType.TridentInternetService)
                {
                    return false;
                }
            }

            if (serviceType == null)
            {
                serviceType = (byte?)FeederInternetServiceJob.Instance?[(short)serviceId]?.InternetServiceTypeId;
            }

            if (serviceType == null)
            {
                // Update all mapped services to fix this, not an error condition.
                return false;
            }

            // A null set yields null, which equals neither false nor true, so it imposes no limit.
            // Example: with OnlyInclude {3}, type 4 is rejected here.
            if (OnlyIncludeServiceTypes?.Contains(serviceType.Value) == false)
                return false;

            if (ExcludeServiceTypes?.Contains(serviceType.Value) == true)
                return false;

            return true;
        }

        /// <summary>
        /// Null services add nothing. The result counts only ids written to the map, so ids
        /// rejected by type or subtracted are left out.
        /// </summary>
        private int AddServices(bool isSystem, IEnumerable<(int, int)> services, object seenBeforeKey)
        {
            if (services == null)
                return 0;

            // Refers to StackMapServices when isSystem is false.
            var dictSystemServices = isSystem ? GetOrCreateSystemServices() : GetOrCreateStackMapServices();

            CachedInternetServiceSet cachedServiceSet = null;
            if (seenBeforeKey != null)
            {
                var dictSeenBefore = isSystem ? GetOrCreateSeenBeforeSystem() : GetOrCreateSeenBeforeCustom();
                if (dictSeenBefore.TryGetValue(seenBeforeKey, out CachedInternetServiceSet sb))
                {
                    cachedServiceSet = sb;
                }
            }

            var countServicesAdded = 0;
            foreach (var (serviceId, detailsId) in services)
            {
                if (IsServiceAllowedBasedOnType(isSystem, serviceId))
                {
                    if (_subtractionOverrides?.Contains((short)serviceId) != true)
                    {
                        dictSystemServices[serviceId] = detailsId;
                        countServicesAdded++;
                    }

                    cachedServiceSet?.AddService(serviceId, detailsId);
                }
            }
            return countServicesAdded;
        }
    }
}
