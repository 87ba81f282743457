/*
 * Collects the internet services that match one test target, keeping system services (service id
 * to details id) apart from stack-map services, and prunes them once per test. Callers load the
 * lookups, excludes and overrides first. For each target they then call Reset, the replacement and
 * add overrides, any of the AddServicesMatching methods (IP address, ASN, host, host regex, URL
 * regex) and finally FinalizeServices. Each matching method first plants an empty seen-before set
 * under its key and records every match there, so AddFromSeenBefore can later replay that key
 * without repeating the lookups. Type filters and subtraction overrides are applied on every add,
 * replays included.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MivoRia.Common.Core.Diagnostics;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

/// <summary>
/// This class is basically just comprised of the definitions (which of course are per-worker
/// -specific (namely as per the IP address, Host header, and possibly URL)), and yet obviously
/// contains the appropriate logic for applying those lookups.  Optimally this class is also
/// created/processed during the transport/feeder backend request processing, and the lookup
/// results are simply included or serialized with the request.
/// </summary>
/// <remarks>
/// This class essentially combines the two separate V1 classes, <c>WebTestLookupData</c>, and
/// <c>WeatherTestLookupResults</c>.
/// </remarks>
public class InternetServiceTestLookupData
{
    /// <summary>
    /// Its value equals the literal first item of the tuple key built in
    /// AddServicesMatchingUrlRegex, which keeps URL keys apart from plain host strings in the
    /// seen-before dictionaries.
    /// </summary>
    public const int SeenBeforeKeyIdentifierUrl = 2;

    /// <summary>
    /// Seen-before caches, split by whether the matches were system or stack-map services. Keys are
    /// the boxed current IP address, a host string or the (2, url) tuple, and each set maps service
    /// id to details id. Reset leaves them alone, so entries carry over when the object is reused.
    /// </summary>
    private Dictionary<object, CachedInternetServiceSet> _seenBeforeCustom;
    private Dictionary<object, CachedInternetServiceSet> _seenBeforeSystem;
    /// <summary>
    /// Override sets keyed by short service id: add and replacement overrides give the details id
    /// to store, and subtraction ids are kept out of the live service dictionaries.
    /// </summary>
    private Dictionary<short, int> _addOverrides;
    private Dictionary<short, int> _replacementOverrides;
    private HashSet<int> _setExcludeServicesForTest;
    private HashSet<short> _subtractionOverrides;
    /// <summary>
    /// Set by PopulateLookups; each matching method dereferences its lookup, so PopulateLookups
    /// must run before any of them.
    /// </summary>
    private InternetServiceDetailsLookup<int> _asnLookup;
    private InternetServiceDetailsIpPrefixLookup _ipPrefixLookup;
    private InternetServiceDetailsLookup<string> _hostLookup;
    private InternetServiceDetailsHostRegexLookup _hostRegexLookup;
    private InternetServiceDetailsUrlRegexLookup _urlRegexLookup;
    private IPAddressStruct? _currentIpAddress;

    public StopWatch StopWatch { get; } = new StopWatch();

    public bool HasStackMapServicesToLookup { get; private set; }
    /// <summary>
    /// False when the replacement dictionary is null or empty; once true, the matching methods skip
    /// their system lookups unless called for a system-only check, leaving the system set to the
    /// overrides.
    /// </summary>
    public bool HasReplacementOverrides => this._replacementOverrides?.Count > 0;

    /// <summary>
    /// Keyed by stack-map id; values are details ids from the test lookups or, for ids added from
    /// the exclude set during finalization, the matching system service's value or 0.
    /// </summary>
    public Dictionary<int, int> StackMapServices { get; private set; }
    /// <summary>
    /// When both are null every type passes; otherwise IsServiceAllowedBasedOnType resolves each
    /// service's type and checks it against these.
    /// </summary>
    public HashSet<byte> ExcludeServiceTypes { get; set; }
    public HashSet<byte> OnlyIncludeServiceTypes { get; set; }
    public Dictionary<int, int> SystemServices { get; set; }
    /// <summary>
    /// A value is also handed to the IP prefix lookup so prefix lookups use this address; assigning
    /// null only clears the field, and the prefix lookup keeps the last address it received.
    /// </summary>
    public IPAddressStruct? CurrentIpAddress {
        get => this._currentIpAddress;
        set {
            this._currentIpAddress = value;

            if (this._currentIpAddress.HasValue)
                this._ipPrefixLookup?.SetIpAddress(this._currentIpAddress.Value);
        }
    }
    public string CurrentHostName { get; set; }
    public string CurrentUrl { get; set; }
    /// <summary>
    /// Read only by the geo check in FinalizeStackMapServices; while it is null, every stack map
    /// with a geo filter list is dropped.
    /// </summary>
    public FeederSyntheticLocation Location { get; internal set; }

    public void PopulateLookups(InternetServiceDetailsLookupGroup lookupGroup)
    {
        // A prefix wrapper is built only when the group has prefix data; otherwise the shared
        // Empty lookup is used, so the field is not left null.
        var ipLookup = lookupGroup.IpPrefixLookup.HasData ? new InternetServiceDetailsIpPrefixLookup(lookupGroup.IpPrefixLookup) : InternetServiceDetailsIpPrefixLookup.Empty;

        this.PopulateLookups(lookupGroup.AsnLookup, lookupGroup.HostLookup, lookupGroup.HostRegexLookup, ipLookup, lookupGroup.UrlRegexLookup);
    }

    public void PopulateLookups(InternetServiceDetailsLookup<int> asnLookup, InternetServiceDetailsLookup<string> hostLookup, InternetServiceDetailsHostRegexLookup hostRegexLookup, InternetServiceDetailsIpPrefixLookup ipPrefixLookup, InternetServiceDetailsUrlRegexLookup urlRegexLookup)
    {
        this._asnLookup = asnLookup;
        this._hostLookup = hostLookup;
        this._hostRegexLookup = hostRegexLookup;
        this._ipPrefixLookup = ipPrefixLookup;
        this._urlRegexLookup = urlRegexLookup;

        // Any one lookup with a test dictionary turns on stack-map matching, which also decides
        // whether custom seen-before sets are created and replayed. All five lookups must be
        // non-null, since each is dereferenced here.
        this.HasStackMapServicesToLookup = this._asnLookup.HasTestDictionary || 
                                           this._hostLookup.HasTestDictionary || 
                                           this._hostRegexLookup.HasTestDictionary || 
                                           this._ipPrefixLookup.HasTestDictionary || 
                                           _urlRegexLookup.HasTestDictionary;
    }

    public void PopulateExcludes(HashSet<int> setExcludeServicesForTest)
    {
        // Stack-map ids that FinalizeStackMapServices may add when no lookup matched them; the
        // caller's set is kept by reference.
        this._setExcludeServicesForTest = setExcludeServicesForTest;
    }

    public void PopulateOverrides(Dictionary<short, int> addOverrides, HashSet<short> subtractionOverrides, Dictionary<short, int> replacementOverrides)
    {
        this._addOverrides = addOverrides;
        this._subtractionOverrides = subtractionOverrides;

        this._replacementOverrides = replacementOverrides;
    }

    /// <summary>
    /// Resets the object for reuse.
    /// </summary>
    public void Reset(string host = null, IPAddressStruct? addressStruct = null, string url = null)
    {
        // Goes through the CurrentIpAddress setter so the prefix lookup is updated too. Service
        // dictionaries are cleared in place; lookups, overrides, type filters, Location and
        // seen-before caches stay as they were.
        this.CurrentHostName = host;
        this.CurrentIpAddress = addressStruct;
        this.CurrentUrl = url;

        this.SystemServices?.Clear();
        this.StackMapServices?.Clear();
    }

    /// <summary>
    /// We only do this once per test, and that is even prior to the add-overrides being applied, as seemed logical.
    /// <para>Note that this means that the system service IDs are actually of the details ID type.</para>
    /// </summary>
    public void ApplyReplacementOverrides()
    {
        // Builds a new dictionary, widening each short key to int, and discards whatever
        // SystemServices held; overrides {7: 70} leave exactly {7: 70}. Running it after
        // ApplyAddOverrides would drop the added entries.
        if (this._replacementOverrides?.Count > 0)
            this.SystemServices = new Dictionary<int, int>(this._replacementOverrides.ToDictionary(kv => (int)kv.Key, kv => kv.Value));
    }

    /// <summary>
    /// We only do this once per test AFTER the replacement-overrides are applied, as seemed logical.
    /// </summary>
    public void ApplyAddOverrides()
    {
        if (this._addOverrides?.Count > 0)
        {
            // Each add override is written over any entry with the same id, so for a shared id the
            // add override's details id wins.
            var systemServices = this.GetOrCreateSystemServices();

            foreach (var kv in this._addOverrides)
                systemServices[kv.Key] = kv.Value;
        }
    }

    /// <summary>
    /// We only do this once per test.
    /// </summary>
    public void FinalizeServices()
    {
        // System services are pruned first because stack-map finalization drops system-derived
        // maps whose service is no longer in SystemServices.
        this.FinalizeSystemServices();
        this.FinalizeStackMapServices();
    }

    public (int, bool) AddServicesMatchingIPAddress(ConcurrentDictionary<IPAddressStruct, CachedInternetServiceSet> dictionaryIpAddrCache, ref Dictionary<int, int> servicesToAddToCache, bool doSystemServicesCheckOnly = false)
    {
        // add a BLANK cache key to mitigate the need for subsequent sub-string creation + lookups in the cache that we know we lack
        this.AddBlankSeenBefore(this._currentIpAddress);

        // CurrentIpAddress must have a value: a null key makes the seen-before dictionary throw,
        // and Value is read below.
        var cacheMatchFound = false;
        var totalServices = 0;
        var skipSystemServices = !doSystemServicesCheckOnly && this.HasReplacementOverrides;
        var useIpCache = dictionaryIpAddrCache != null;

        // A cache hit adds the cached services as system services and counts the cached set's
        // size, not how many survived the type and subtraction filters.
        if (!skipSystemServices && useIpCache && dictionaryIpAddrCache?.TryGetValue(this._currentIpAddress.Value, out var set) == true)
        {
            this.AddServices(true, set.Services().Select(kv => (kv.Key, kv.Value)), this._currentIpAddress);

            cacheMatchFound = true;
            totalServices += set.Count;
        }

        // With the system side settled and no test prefix data, the walk could add nothing, so it
        // returns early.
        if ((skipSystemServices || cacheMatchFound) && !this._ipPrefixLookup.HasTestDictionary)
            return (totalServices, cacheMatchFound);

        var separatorIp = this._currentIpAddress.Value.IsIPv4 ? '.' : ':';
        var subIp = this._currentIpAddress.ToString();
        var separatorIndex = subIp.Length;

        do
        {
            // Pass 0 is the system lookup and pass 1 the test lookup; a system-only check runs
            // pass 0 alone.
            var servicesToCheckCount = doSystemServicesCheckOnly ? 1 : 2;

            for (var i = 0; i < servicesToCheckCount; i++)
            {
                // After a cache hit or when system matching is skipped, pass 0 yields null and
                // only the test lookup contributes.
                var list = (i == 0)
                             ? cacheMatchFound || skipSystemServices ? null : this._ipPrefixLookup.LookupServicesBySystem(subIp)
                             : this._ipPrefixLookup.LookupServicesByTest(subIp);

                if (list != null)
                {
                    foreach (var kv in list)
                    {
                        var serviceId = kv.Item1;
                        var serviceDetailsId = kv.Item2;

                        // on a cache miss, we want to populate the IP to services cache
                        if (i == 0 && useIpCache)
                        {
                            // Only system matches are collected for the address cache, in a
                            // dictionary created on first need; test matches never go into it.
                            servicesToAddToCache ??= [];
                            servicesToAddToCache[serviceId] = serviceDetailsId;
                        }

                        this.AddService(i == 0, serviceId, serviceDetailsId, this._currentIpAddress);
                        // Every listed entry is counted, including ones AddService then rejects by
                        // type or subtraction.
                        totalServices++;
                    }
                }
            }

            // Searching back from just before the current end finds the separator that ends the
            // next shorter prefix.
            separatorIndex = subIp.LastIndexOf(separatorIp, separatorIndex - 1);
            if (separatorIndex < 0)
                break;

            subIp = subIp.Substring(0, separatorIndex);
        }
        while (true);

        return (totalServices, cacheMatchFound);
    }
    
    /// <summary>
    /// Match the passed ASN to the mapped service details, adding the matching entries to the system and stack map services.
    /// </summary>
    /// <returns>The number of matching services added to the lookup data.</returns>
    public int AddServicesMatchingAsn(int asn, bool skipSystemServices, bool useIpCache, ref Dictionary<int, int> servicesToAddToCache, bool useSystemServicesOnly = false)
    {
        // Unlike the other matchers this plants no seen-before entry: results are recorded under
        // the current IP address only if a set already exists for it, as
        // AddServicesMatchingIPAddress creates, and not at all while the address is null.
        var totalServices = 0;

        if (this.HasReplacementOverrides == false && skipSystemServices == false)
        {
            var systemServices = this._asnLookup.LookupServicesBySystem(asn);

            // on a cache miss, we want to populate the IP to services cache
            if (systemServices != null && useIpCache)
            {
                servicesToAddToCache ??= [];

                foreach (var (serviceId, serviceDetailsId) in systemServices)
                    servicesToAddToCache[serviceId] = serviceDetailsId;
            }

            totalServices += this.AddServices(true, systemServices, this._currentIpAddress);
        }
        
        // A system-only call skips the test lookup.
        if (!useSystemServicesOnly)
            totalServices += this.AddServices(false, this._asnLookup.LookupServicesByTest(asn), this._currentIpAddress);

        return totalServices;
    }

    /// <returns>The number of matching services added to the lookup data.</returns>
    public int AddServicesMatchingHost(bool doSystemServicesCheckOnly = false)
    {
        // Throws when CurrentHostName is null. The lowercased host is the seen-before key here,
        // while the host regex matcher keys on the name as given, so the two keys differ for
        // mixed-case names.
        var origHost = this.CurrentHostName.ToLower();
        this.AddBlankSeenBefore(origHost);

        var totalServices = 0;
        var subHost = origHost;
        var hostSeparatorIndex = 0;

        do
        {
            // System lookups run for a system-only check even with replacement overrides;
            // otherwise only when there are none.
            if (doSystemServicesCheckOnly || !this.HasReplacementOverrides)
                totalServices += this.AddServices(true, this._hostLookup.LookupServicesBySystem(subHost), origHost);

            if (!doSystemServicesCheckOnly)
                totalServices += this.AddServices(false, this._hostLookup.LookupServicesByTest(subHost), origHost);

            // Each later pass looks up the part after the next dot; a.b.example.com yields
            // a.b.example.com, b.example.com, example.com and com. A dot in the last position ends
            // the walk, so an empty suffix is never looked up.
            hostSeparatorIndex = origHost.IndexOf('.', hostSeparatorIndex + 1);
            if (hostSeparatorIndex < 0 || hostSeparatorIndex == origHost.Length - 1)
                break;

            subHost = origHost.Substring(hostSeparatorIndex + 1);
        }
        while (true);

        return totalServices;
    }

    /// <summary>
    /// This is being done per full host-name, as is generally how we will post test the regex lookup data.
    /// </summary>
    public int AddServicesMatchingHostRegex(bool doSystemServicesCheckOnly = false)
    {
        // Matching is done once on the whole host in its original case, not per suffix.
        this.AddBlankSeenBefore(this.CurrentHostName);

        int totalServices = 0;

        if (doSystemServicesCheckOnly || !this.HasReplacementOverrides)
            totalServices += this.AddServices(true, this._hostRegexLookup.LookupServicesBySystem(this.CurrentHostName), this.CurrentHostName);

        if (!doSystemServicesCheckOnly)
            totalServices += this.AddServices(false, this._hostRegexLookup.LookupServicesByTest(this.CurrentHostName), this.CurrentHostName);

        return totalServices;
    }

    public int AddServicesMatchingUrlRegex(bool doSystemServicesCheckOnly = false)
    {
        // A value tuple compares by its items, so the same URL always finds the same seen-before
        // entry and never collides with a host key holding the same text.
        var key = (2, this.CurrentUrl);

        this.AddBlankSeenBefore(key);

        var totalServices = 0;

        if (doSystemServicesCheckOnly || !this.HasReplacementOverrides)
            totalServices += this.AddServices(true, this._urlRegexLookup.LookupServicesBySystem(this.CurrentUrl), key);

        if (!doSystemServicesCheckOnly)
            totalServices += this.AddServices(false, this._urlRegexLookup.LookupServicesByTest(this.CurrentUrl), key);

        return totalServices;
    }

    /// <summary>
    /// Replays a key's recorded sets into the live dictionaries with no seen-before key, so nothing
    /// is recorded twice, while type filters and subtractions are applied afresh. A key planted by
    /// a matching method returns true even when its set is empty, so a lookup that found nothing
    /// also counts as done.
    /// </summary>
    public bool AddFromSeenBefore(object key)
    {
        var found = false;

        var seenBeforeDictionary = this.GetOrCreateSeenBeforeSystem();

        // add to both the system/test sets
        if (seenBeforeDictionary.TryGetValue(key, out var serviceSet))
        {
            // also add to system
            this.AddServices(true, serviceSet.Services().Select(kv => (kv.Key, kv.Value)), null);
            found = true;
        }
        
        // check the seen before for the test lookups
        if (this.HasStackMapServicesToLookup)
        {
            // Custom sets exist only while stack-map lookups are active, matching
            // AddBlankSeenBefore.
            seenBeforeDictionary = this.GetOrCreateSeenBeforeCustom();

            if (seenBeforeDictionary.TryGetValue(key, out serviceSet))
            {
                this.AddServices(false, serviceSet.Services().Select(kv => (kv.Key, kv.Value)), null);
                found = true;
            }
        }

        return found;
    }

    private void FinalizeSystemServices()
    {
        // Nothing is pruned while the service job is not loaded.
        var serviceJob = FeederInternetServiceJob.Instance;

        if (serviceJob == null)
            return;

        if (this.SystemServices?.Count > 0)
        {
            HashSet<short> parentsToRemove = null;

            // if Svc2 has Svc1 as an ancestor, then remove Svc1 from the list of system services
            var systemServices = this.SystemServices.Keys.Select(sid => serviceJob[(short) sid]).Where(s => s != null).ToList();

            // Caps the ancestor walk at ten parents per service so a cycle in the parent chain
            // cannot loop forever; the walk ends sooner when the job returns null for a parent.
            var infiniteLoopControl = 10;

            foreach (var svc in systemServices)
            {
                var upLevel = 1;
                var parentSvc = serviceJob[svc.ParentInternetServiceId.GetValueOrDefault()];

                while (parentSvc != null)
                {
                    if (upLevel++ > infiniteLoopControl)
                        break;

                    if (this.SystemServices.ContainsKey(parentSvc.Id))
                    {
                        parentsToRemove ??= [];
                        parentsToRemove.Add(parentSvc.Id);
                    }

                    parentSvc = serviceJob[parentSvc.ParentInternetServiceId.GetValueOrDefault()];
                }
            }

            // Removal waits until all walks finish so each ancestor check sees the full set; with
            // 5 under 3 under 1, all present, 3 and 1 are removed and 5 stays.
            if (parentsToRemove != null)
            {
                foreach (var svcId in parentsToRemove)
                    this.SystemServices.Remove(svcId);
            }
        }
    }

    private void FinalizeStackMapServices()
    {
        var customServiceJob = FeederCustomInternetServiceJob.Instance;
        var stackMapServiceJob = FeederStackMapMappedServiceJob.Instance;

        // Nothing is pruned or added unless both the custom service and stack-map jobs are loaded.
        if (customServiceJob == null || stackMapServiceJob == null)
            return;

        // remove redundant custom service stack map IDs (since it appears many overlaps are possible)
        List<int> parentsToRemove = null;

        // remove the stack map ids whose system service is not present, or whose custom service is not an include
        if (this.StackMapServices?.Count > 0)
        {
            foreach (var stackMapId in this.StackMapServices.Keys)
            {
                var stackMap = stackMapServiceJob[stackMapId];

                // Ids the stack-map job does not know are kept.
                if (stackMap == null)
                    continue;

                var remove = this.SystemServices?.ContainsKey(stackMap.ServiceObjectId) != true && stackMap.IsFromSystemService;

                if (!remove && stackMap.IsFromSystemService == false)
                {
                    var svc = customServiceJob[stackMap.ServiceObjectId];
                    remove = svc?.IsInclude != true;
                }

                if (remove)
                {
                    // Removals are collected because StackMapServices cannot change while its keys
                    // are being enumerated.
                    parentsToRemove ??= [];
                    parentsToRemove.Add(stackMapId);
                }
            }
        }

        // also check the exclude objects - we need to do a bit more parsing on this
        // if they are NOT found in the stack map lates either system or custom, those that are in the include list (ie for GEO circ testing)
        // ... we need to add/create ones since they would not otherwise be mapped
        if (this._setExcludeServicesForTest?.Count > 0)
        {
            var serviceIdsToCheck = this._setExcludeServicesForTest;

            foreach (var serviceId in serviceIdsToCheck)
            {
                // Ids already present are skipped, which also keeps Add below from throwing on a
                // duplicate key.
                if (this.StackMapServices?.ContainsKey(serviceId) == true)
                    continue;

                var testStackMap = stackMapServiceJob[serviceId];

                if (testStackMap == null)
                    continue;

                var trueServiceId = 0;

                // Custom-derived maps are added with no type check and value 0; system-derived
                // ones need their service in SystemServices and an allowed type, and take that
                // service's details id.
                if (!testStackMap.IsFromSystemService || (this.SystemServices?.TryGetValue(testStackMap.ServiceObjectId, out trueServiceId) == true && this.IsServiceAllowedBasedOnType(false, serviceId)))
                {
                    this.StackMapServices ??= [];
                    this.StackMapServices.Add(serviceId, trueServiceId);
                }
            }
        }

        if (parentsToRemove != null)
        {
            foreach (var stackMapId in parentsToRemove)
                this.StackMapServices.Remove(stackMapId);
        }
        
        if (ObjectUtility.SafeCount(this.StackMapServices) > 0)
        {
            // remove the mappings that the geo filters do not allow for the current location
            foreach (var key in this.StackMapServices.Keys.ToArray())
            {
                var map = stackMapServiceJob[key];

                if (map == null)
                    continue;
                
                // True means the map stays.
                var isAllowed = this.IsGeoIpFiltered(map);

                if (!isAllowed)
                    this.StackMapServices.Remove(key);
            }
        }
    }

    /// <summary>
    /// True keeps the stack map: always when it has no geo filter list, never when it has one but
    /// Location is null. Otherwise an include map stays if any filter matches the location, and an
    /// exclude map only if none does.
    /// </summary>
    private bool IsGeoIpFiltered(FeederStackMapMappedService stackMap)
    {
        if (stackMap.ListAssociatedGeoFilters == null)
            return true;

        if (this.Location == null)
            return false;
        
        var hasFilterMatched = false;

        foreach (var map in stackMap.ListAssociatedGeoFilters)
        {
            if (map.IsFiltered(this.Location))
            {
                hasFilterMatched = true;
                break;
            }
        }
        
        return stackMap.GeoFilterIsInclude ? hasFilterMatched : !hasFilterMatched;
    }

    private Dictionary<int, int> GetOrCreateSystemServices()
    {
        this.SystemServices ??= [];
        return this.SystemServices;
    }

    private Dictionary<int, int> GetOrCreateStackMapServices()
    {
        this.StackMapServices ??= [];
        return this.StackMapServices;
    }

    private void AddBlankSeenBefore(object seenBeforeKey)
    {
        // An existing set is left alone so results already recorded under the key survive; a
        // custom set is made only while stack-map lookups are active.
        var seenBefore = this.GetOrCreateSeenBeforeSystem();
        if (!seenBefore.ContainsKey(seenBeforeKey))
            seenBefore[seenBeforeKey] = new CachedInternetServiceSet();

        if (this.HasStackMapServicesToLookup)
        {
            seenBefore = this.GetOrCreateSeenBeforeCustom();
            if (!seenBefore.ContainsKey(seenBeforeKey))
                seenBefore[seenBeforeKey] = new CachedInternetServiceSet();
        }
    }

    private Dictionary<object, CachedInternetServiceSet> GetOrCreateSeenBeforeSystem()
    {
        this._seenBeforeSystem ??= [];
        return this._seenBeforeSystem;
    }

    private Dictionary<object, CachedInternetServiceSet> GetOrCreateSeenBeforeCustom()
    {
        this._seenBeforeCustom ??= [];
        return this._seenBeforeCustom;
    }

    /// <summary>
    /// Subtracted ids stay out of the live dictionary but are still recorded in the key's set, so a
    /// later replay applies whatever subtractions are in force then. Nothing is recorded when no
    /// set exists for the key.
    /// </summary>
    private void AddService(bool isSystem, int serviceId, int detailsId, object seenBeforeKey)
    {
        if (!this.IsServiceAllowedBasedOnType(isSystem, serviceId))
            return;

        var services = isSystem ? this.GetOrCreateSystemServices() : this.GetOrCreateStackMapServices();

        if (this._subtractionOverrides?.Contains((short) serviceId) != true)
            services[serviceId] = detailsId;

        if (seenBeforeKey != null)
        {
            var seenBeforeDictionary = isSystem ? this.GetOrCreateSeenBeforeSystem() : this.GetOrCreateSeenBeforeCustom();
            if (seenBeforeDictionary.TryGetValue(seenBeforeKey, out var set))
            {
                set.AddService(serviceId, detailsId);
            }
        }
    }

    /// <summary>
    /// With neither filter set every service passes without lookups. A stack-map id is first
    /// resolved to the service it maps, through the custom service job for custom objects, or the
    /// system service job otherwise; an unresolved map, service or type, or a map of another object
    /// type, fails.
    /// </summary>
    private bool IsServiceAllowedBasedOnType(bool isSystem, int serviceId)
    {
        if (this.ExcludeServiceTypes == null && this.OnlyIncludeServiceTypes == null)
            return true;

        byte? serviceTypeObtained = null;

        if (!isSystem)
        {
            var svcMap = FeederStackMapMappedServiceJob.Instance?[serviceId];
            if (svcMap == null)
                return false;

            serviceId = svcMap.ServiceObjectId;

            if (svcMap.ServiceObjectType == CheckpointIds.CustomInternetServiceObjectTypeId)
            {
                // we have to look this up
                var svc = FeederCustomInternetServiceJob.Instance[serviceId];

                if (svc == null)
                    return false;
                
                serviceTypeObtained = (byte?) svc.InternetServiceTypeId;
                
                if (serviceTypeObtained == null)
                    return false;
            }
            else if (svcMap.ServiceObjectType != CheckpointIds.InternetServiceObjectTypeId)
            {
                return false;
            }
        }

        if (serviceTypeObtained == null)
        {
            // we need to look up the service Id from the feeder
            var svcTypeId = FeederInternetServiceJob.Instance?[(short) serviceId]?.InternetServiceTypeId;

            serviceTypeObtained = (byte?) svcTypeId;
        }

        if (serviceTypeObtained == null)
            return false;

        // With OnlyIncludeServiceTypes {3}, a type-3 service passes and a type-4 one fails; an
        // exclude set holding the type rejects it even when the include set allows it.
        if (this.OnlyIncludeServiceTypes?.Contains(serviceTypeObtained.Value) == false)
            return false;

        if (this.ExcludeServiceTypes?.Contains(serviceTypeObtained.Value) == true)
            return false;

        return true;
    }



    /// <summary>
    /// Same rules as AddService for a batch, with the seen-before set fetched once; the return
    /// counts only entries written to the live dictionary, so a null list gives 0.
    /// </summary>
    private int AddServices(bool isSystem, IEnumerable<(int, int)> services, object seenBeforeKey)
    {
        if (services == null)
            return 0;

        var serviceKvps = isSystem ? this.GetOrCreateSystemServices() : this.GetOrCreateStackMapServices();
        CachedInternetServiceSet set = null;

        if (seenBeforeKey != null)
        {
            var seenBeforeDictionary = isSystem ? this.GetOrCreateSeenBeforeSystem() : this.GetOrCreateSeenBeforeCustom();
            if (seenBeforeDictionary.TryGetValue(seenBeforeKey, out var set2))
                set = set2;
        }

        var added = 0;

        foreach (var (serviceId, detailsId) in services)
        {
            if (!this.IsServiceAllowedBasedOnType(isSystem, serviceId))
                continue;

            if (this._subtractionOverrides?.Contains((short)serviceId) != true)
            {
                serviceKvps[serviceId] = detailsId;
                added++;
            }

            set?.AddService(serviceId, detailsId);
        }

        return added;
    }
}
