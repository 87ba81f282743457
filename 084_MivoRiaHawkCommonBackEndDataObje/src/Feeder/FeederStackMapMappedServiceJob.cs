/*
 * Loads stack-map mapped services together with their data, geo-filter and service-to-service
 * associations, and then builds lookup caches and inbound/outbound links between the loaded
 * services. After a load that did no writing, DoPostWork runs UpdateCache and then
 * PopulateAllInboundOutboundAssociatedServices, both under _lockDictionary. UpdateCache builds new
 * dictionaries for test exclusions, per-smartboard service lists and internet service details, and
 * then assigns them to the fields in one step. The lookup methods read whichever set of
 * dictionaries was assigned last. AddDeletedItems walks a JSON change log and queues a deleted
 * item for each delete entry of this object type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MivoRia.Common.Core.Cache;
using MivoRia.Common.Core.Collections.Generic;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Common.Server.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Monitors.Configuration;
using MivoRia.Hawk.Common.ProtoBufExtensions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Class to find all internet feeder node job service, and consturct the array of internet option feeder node data object of interent option for loading on capture service
    /// </summary>
    public partial class FeederStackMapMappedServiceJob : FeederGenericJob<System.Int32, FeederStackMapMappedService, StackMapMappedService>
    {
        #region Constants

        /// <summary>
        /// Keys read from each change-log JSON object in AddDeletedItems: the change type, the
        /// object id and the object type.
        /// </summary>
        private const string ChangeLogKeyChangeType = "ct";
        private const string ChangeLogKeyId = "id";
        private const string ChangeLogKeyObjectType = "ot";

        #endregion Constants

        #region Props

        /// <summary>
        /// Read by the static IsStackMapPrimaryService(Int32) overload, which returns false while
        /// this is null.
        /// </summary>
        public static FeederStackMapMappedServiceJob Instance { get; private set; }

        public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed
        {
            // The bitwise OR sends the feed to every receiver group named here at once.
            get => FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly
                   | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                   | FeederMachineJob.SendToMachineFlags.LogServersBgp
                   | FeederMachineJob.SendToMachineFlags.LogServersWpt;
        }

        /// <summary>
        /// feeder do not serialize
        /// </summary>

        internal InternetServiceDetailsLookupGroup LookupGroup { get; private set; }

        #endregion Props

        readonly int MaxAssociationsChain = 100;
        /// <summary>
        /// Test id mapped to the ids of the stack-map services excluded for that test. UpdateCache
        /// replaces the whole dictionary, and PopulateExcludes reads it.
        /// </summary>
        private Dictionary<long, HashSet<int>> _dictionaryTestExcludes = new Dictionary<long, HashSet<int>>();
        /// <summary>
        /// Smartboard id mapped to its services, sorted by Id. UpdateCache replaces the dictionary,
        /// and FindAllServicesForSmarboard reads it.
        /// </summary>
        private Dictionary<int, List<FeederStackMapMappedService>> _dictionarySmartboardIdToServices = new Dictionary<int, List<FeederStackMapMappedService>>();

        /// <summary>
        /// Do not serialize
        /// </summary>
        internal Dictionary<int, FeederInternetServiceDetails> DictionaryIdToInternetServiceDetails { get; private set; } =
            new Dictionary<int, FeederInternetServiceDetails>();

        #region Construction

        /// <summary>
        /// constructor
        /// </summary>
        public FeederStackMapMappedServiceJob()
            : base(cacheIt: false)
        {
            // Marks the items this job handles, which AddDeletedItems and the association query
            // filter also compare against.
            ObjectType = AvailableObjectType.StackMapMappedService;
        }

        #endregion Construction
        #region Required Methods and Job Implemnetation

        /// <summary>
        /// Runs only when this pass did not write, so the caches and links are rebuilt from the
        /// data just loaded.
        /// </summary>
        protected override void DoPostWork(bool didWriting)
        {
            if (!didWriting)
            {
                try
                {
                    UpdateCache();
                }
                finally
                {
                    // Runs in a finally block, so the inbound/outbound links are still rebuilt if
                    // UpdateCache throws; UpdateCache runs first either way.
                    PopulateAllInboundOutboundAssociatedServices();
                }
            }
        }

        /// <summary>
        /// Runs three association queries. Each gets a name, a base query, a callback that attaches
        /// a row to its feeder, a filter that narrows rows to keys in the loaded dictionary, a
        /// row-to-key selector (null for geo filters) and the same final argument.
        /// </summary>
        protected override void DoAssociatedQueries()
        {
            IHawkDataContext hawkEF = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            {
                // The association table is restricted to rows whose service object type is a
                // stack-map mapped service before the key filter is applied.
                var q = hawkEF.InternetServiceStackMapDataAssociation
                            .Where(a => a.ServiceObjectTypeId == (int)AvailableObjectType.StackMapMappedService);
                DoAssociationQuery("internet-service-stack-map-data-association", hawkEF, q,
                  (FeederStackMapMappedService feeder, InternetServiceStackMapDataAssociation stackMapAssoc) => { feeder.AddStackMapDataAssociation(stackMapAssoc); },
                  (q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.ServiceObjectId)),
                  (InternetServiceStackMapDataAssociation dataAssociation) => dataAssociation.ServiceObjectId,
                  500);

            }
            {
                // Every geo-filter row is a candidate; the filter lambda narrows them to the
                // loaded service ids.
                var q = hawkEF.AssociatedStackMapMappedServiceGeoFilter.Select(a => a);
                DoAssociationQuery("associated-stack-map-mapped-service-geo-filter", hawkEF, q,
                   (FeederStackMapMappedService feeder, AssociatedStackMapMappedServiceGeoFilter stackMapGeoFilter) => { feeder.AddStackMapGeoIpFilter(stackMapGeoFilter); },
                   (q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.StackMapMappedServiceId)),
                   null,
                   500);

            }
            {
                var q = hawkEF.StackMapMappedServiceAssociation.Select(a => a);
                DoAssociationQuery("stack-map-mapped-service-assocition", hawkEF, q,
                    (FeederStackMapMappedService feeder, StackMapMappedServiceAssociation stackMapServiceAssoc) => { feeder.AddStackMapServiceAssociation(stackMapServiceAssoc); },
                    (q, dictionary) => q.Where(item => dictionary.Keys.Contains(item.StackMapMappedServiceId)),
                    (StackMapMappedServiceAssociation dataAssociation) => dataAssociation.StackMapMappedServiceId,
                    500);
            }
        }

        #endregion Required Methods and Job Implemnetation
        #region Methods
        /// <summary>
        /// populates inbound and outbound
        /// </summary>
        public void PopulateAllInboundOutboundAssociatedServices()
        {
            // The whole rebuild runs under the dictionary lock so the loaded services do not
            // change while links are cleared and added again.
            lock (_lockDictionary)
            {
                if (CountDictionary > 0)
                {
                    // Clearing every service's links first keeps repeated calls from piling up
                    // duplicate links.
                    foreach (var service in _dictionary.Values)
                    {
                        // start fresh
                        service.ResetServiceAssociations();
                    }
                    // now use he associations flags to populate outbound and inbound for each service association
                    HashSet<int> alreadyIds = new HashSet<int>();
                    foreach (FeederStackMapMappedService service in _dictionary.Values)
                    {
                        if (service.ListStackMapServiceAssociations?.Count > 0)
                        {
                            foreach (FeederStackMapServiceAssociation assoc in service.ListStackMapServiceAssociations)
                            {
                                AvailableStackMapServiceAssociationType assocType = assoc.ServiceAssociationType;
                                // A service linked to itself is marked SelfReference and gets no
                                // inbound or outbound link.
                                if (assoc.StackMapMappedServiceId == assoc.AssociatedStackMapMappedServiceId)
                                {
                                    assoc.Status = AvailableStackMapServiceAssociationStatus.SelfReference;
                                    continue;
                                }
                                _dictionary.TryGetValue(assoc.StackMapMappedServiceId, out FeederStackMapMappedService serviceself);
                                _dictionary.TryGetValue(assoc.AssociatedStackMapMappedServiceId, out FeederStackMapMappedService associated);

                                // When either end is not among the loaded services, the
                                // association is skipped and its status is left unchanged.
                                if (serviceself is null || associated is null)
                                {
                                    continue;
                                }

                                bool incomingType = assocType == AvailableStackMapServiceAssociationType.Incoming;
                                // check for cycles
                                alreadyIds.Clear();
                                // Status and alreadyIds are reset for each association, so results
                                // from one association do not carry into the next.
                                AvailableStackMapServiceAssociationStatus status = AvailableStackMapServiceAssociationStatus.Undefined;
                                // The check runs on the service first, with the direction reversed
                                // for incoming links, and on the associated service only if the
                                // first call returns false. Both calls share status and
                                // alreadyIds, and a true result records status on the association
                                // without adding a link.
                                if (CheckAssociations(serviceself
                                                      , incomingType == false
                                                      , 0
                                                      , ref status
                                                      , ref alreadyIds)
                                 || CheckAssociations(associated
                                                      , incomingType
                                                      , 0
                                                      , ref status
                                                      , ref alreadyIds))
                                {
                                    assoc.Status = status;
                                }
                                else
                                {
                                    // Incoming means the owning service receives from the
                                    // associated one, and Add means it sends to it. Any other type
                                    // adds no link.
                                    if (assocType == AvailableStackMapServiceAssociationType.Incoming)
                                    {
                                        // found service
                                        serviceself.AddInboundFrom(associated);
                                        associated.AddOutboundTo(serviceself);
                                    }
                                    else if (assocType == AvailableStackMapServiceAssociationType.Add)
                                    {
                                        associated.AddInboundFrom(serviceself);
                                        serviceself.AddOutboundTo(associated);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// finds a primary service from the list
        /// </summary>
        /// <param name="listStackMapServicesUsed"></param>
        /// <returns></returns>
        public FeederStackMapMappedService FindPrimaryService(List<FeederStackMapMappedService> listStackMapServicesUsed)
        {
            // A null list yields null.
            FeederStackMapMappedService ret = null;
            if (listStackMapServicesUsed is null)
                return ret;
            // List.Find returns the first service, in list order, whose type is Primary, so this
            // one wins over any root service.
            ret = listStackMapServicesUsed.Find(s => IsStackMapPrimaryService(s)); 
            if(ret is not null) 
                return ret;
            // Among roots the one with most outbound links wins, and the earlier one on a tie;
            // null is returned when no service is a root.
            ret = listStackMapServicesUsed
                    .Where(s => ObjectUtility.SafeCount(s.ListOutboundAssociations) > 0 && ObjectUtility.SafeCount(s.ListInboundAssociations) == 0)
                    .DefaultIfEmpty()
                    .Aggregate((max,current) => current.ListOutboundAssociations.Count > max.ListOutboundAssociations.Count ? current : max);
            // For example, roots with 2, 3 and 3 outbound links return the second of them, because
            // the comparison is strict.
            return ret;
        }
        /// <summary>
        /// the test id 
        /// </summary>
        /// <param name="lookupData"></param>
        /// <param name="testId"></param>
        public void PopulateExcludes(InternetServiceTestLookupData lookupData, long testId)
        {
            // An unknown test id leaves set null, and that null is handed on as is.
            _dictionaryTestExcludes.TryGetValue(testId, out HashSet<int> set);
            lookupData.PopulateExcludes(set);
        }

        /// <summary>
        /// Updates the internal cache
        ///   THIS IS NOT SERIALIZED
        /// </summary>
        public void UpdateCache()
        {
            lock (_lockDictionary)
            {
                FeederCustomInternetServiceJob internetJob = FeederCustomInternetServiceJob.Instance;
                // If the internet service job is missing or not yet loaded, the method returns and
                // the previous caches stay in place.
                if (internetJob?.HasDataLoaded != true)
                    return;
                // New containers are filled locally and assigned to the fields only at the end of
                // the method.
                InternetServiceDetailsLookupGroup lookupGroup = new InternetServiceDetailsLookupGroup(sync: false, validate: false);
                Dictionary<long, HashSet<int>> dictionaryTestExcludes = new Dictionary<long, HashSet<int>>();
                Dictionary<int, FeederInternetServiceDetails> dictionaryIdToDetails = new Dictionary<int, FeederInternetServiceDetails>();
                Dictionary<int, List<FeederStackMapMappedService>> dictionaryAll = new Dictionary<int, List<FeederStackMapMappedService>>();
                if (CountDictionary > 0)
                {
                    foreach (FeederStackMapMappedService systemService in _dictionary.Values)
                    {
                        // Every service is grouped by SmartboardId, including services with no
                        // data associations, because grouping happens before the next check.
                        if (dictionaryAll.TryGetValue(systemService.SmartboardId, out List<FeederStackMapMappedService> all) is false)
                            dictionaryAll[systemService.SmartboardId] = all = new List<FeederStackMapMappedService>();
                        all.Add(systemService);
                        // Services without data associations only take part in the smartboard
                        // grouping.
                        if (systemService.CountStackMapDataAssociations == 0)
                            continue;
                        // Services that come from a system service always become exclusions for
                        // their associated tests and add no details.
                        if (systemService.IsFromSystemService)
                        {
                            AddExcludeServices(systemService, dictionaryTestExcludes);
                        }
                        else
                        {
                            // The internet service is looked up by ServiceObjectId; if it is not
                            // found, the service is neither excluded nor added to the lookup.
                            var feeder = internetJob[systemService.ServiceObjectId];
                            if (feeder is null)
                            {
                                continue;
                            }
                            // A service with details whose IsInclude is false is excluded from its
                            // tests and still has its details added to the lookup; one with no
                            // details is excluded and then skipped.
                            if (feeder.CountDetails == 0 || feeder.IsInclude == false)
                            {
                                AddExcludeServices(systemService, dictionaryTestExcludes);
                                if (feeder.CountDetails == 0)
                                    continue;
                            }
                            List<FeederInternetServiceDetails> alldetails = feeder.ListDetails;
                            FeederInternetServiceJob.UpdateDetailsLookup(lookupGroup
                                                                         , systemService.Id // serviceid
                                                                         , alldetails
                                                                         , false
                                                                         , systemService.ListStackMapDataAssociations);
                            // Details are indexed by their own Id, so a later service carrying the
                            // same detail id overwrites the earlier entry.
                            foreach (var details in alldetails)
                                dictionaryIdToDetails[details.Id] = details;
                        }
                    }
                }
                LookupGroup = lookupGroup;
                // Sorting by Id ascending means FindPrimaryService, which prefers earlier entries,
                // resolves ties toward the lowest Id on lists from FindAllServicesForSmarboard.
                foreach (var e in dictionaryAll.Values)
                    e.Sort((s1, s2) => s1.Id.CompareTo(s2.Id));
                _dictionarySmartboardIdToServices = dictionaryAll;
                _dictionaryTestExcludes = dictionaryTestExcludes;
                DictionaryIdToInternetServiceDetails = dictionaryIdToDetails;
            }
        }

        /// <summary>
        /// For each association with an internet weather test, adds the service's Id to that test's
        /// exclusion set, creating the set on first use; the HashSet ignores repeated ids.
        /// </summary>
        private void AddExcludeServices(FeederStackMapMappedService service, Dictionary<long, HashSet<int>> dictionaryTestExcludes)
        {
            foreach (var assocSystemStackMap in service.ListStackMapDataAssociations)
            {
                if (assocSystemStackMap.ObjectType == AvailableObjectType.InternetWeatherTest)
                {
                    if (dictionaryTestExcludes.TryGetValue(assocSystemStackMap.ObjectId, out HashSet<int> excludes) is false)
                    {
                        excludes = new HashSet<int>();
                        dictionaryTestExcludes[assocSystemStackMap.ObjectId] = excludes;
                    }
                    excludes.Add(service.Id);
                }
            }
        }

        /// <summary>
        /// Walks the JSON tree recursively and returns how many delete entries it queued. Arrays
        /// and dictionaries are descended into, and scalars count 0. For example, an array holding
        /// two matching entries returns 2.
        /// </summary>
        private int AddDeletedItems(JsonObject json)
        {
            int ret = 0;
            if (json.IsArray)
            {
                foreach (var j in json.ArrayObject)
                    ret += AddDeletedItems(j);
            }
            else if (json.IsDictionary)
            {
                IDictionary<string, JsonObject> dictionary = json.DictionaryObject;
                // An entry counts only when ot equals this object type, ct equals Delete and id is
                // an integer, all read as integers; a missing key or a non-integer value fails the
                // test.
                if (dictionary.TryGetValue(ChangeLogKeyObjectType, out JsonObject type) && type.IsInteger
                                                                 && type.IntegerObject == (int)AvailableObjectType.StackMapMappedService
                                                                 && dictionary.TryGetValue(ChangeLogKeyChangeType, out JsonObject changeType)
                                                                 && changeType.IsInteger
                                                                 && changeType.IntegerObject == (int)AvailableJsonChangeType.Delete
                                                                 && dictionary.TryGetValue(ChangeLogKeyId, out JsonObject id)
                                                                 && id.IsInteger)
                {
                    Add(ConstructDeletedItem(id.IntegerObject));
                    ret++;
                }
                // Values of every dictionary are searched as well, matched or not, so delete
                // entries nested at any depth are found.
                foreach (var j in dictionary.Values)
                    ret += AddDeletedItems(j);
            }
            return ret;
        }

        public static bool IsStackMapPrimaryService(Int32 serviceId)
        {
            // Looks the service up through the Instance indexer; if no service or no instance is
            // found, null is passed on and the result is false.
            return IsStackMapPrimaryService(Instance?[serviceId]);
        }
        public static bool IsStackMapPrimaryService(FeederStackMapMappedService feederService)
        {
            const Int32 PRIMARY = (Int32)AvailableInternetServiceType.Primary;
            // With a null service the null-conditional gives null, which never equals PRIMARY, so
            // the method returns false.
            return PRIMARY == (Int32?)feederService?.InternetServiceType.GetValueOrDefault();
        }

        public List<FeederStackMapMappedService> FindAllServicesForSmarboard(Int32 smartboardId)
        {
            // Returns null for an unknown smartboard. Otherwise it returns the cached list itself,
            // sorted by Id, not a copy.
            _dictionarySmartboardIdToServices.TryGetValue(smartboardId, out List<FeederStackMapMappedService> list);
            return list;
        }

        public IEnumerable<Int64> FindTestsAssociatedWithStackMapService(FeederStackMapMappedService stackMapMappedService)
        {
            List<FeederInternetServiceStackMapDataAssociation> listStackMapDataAssociations = stackMapMappedService.ListStackMapDataAssociations;
            // Returns null, not an empty sequence, when the service has no association list. The
            // query runs lazily and yields the ObjectId of each internet weather test association.
            return listStackMapDataAssociations?
                        .Where(assoc => assoc.ObjectType == AvailableObjectType.InternetWeatherTest)
                        .Select(assoc => assoc.ObjectId);
        }
        #endregion Methods
    }
}
