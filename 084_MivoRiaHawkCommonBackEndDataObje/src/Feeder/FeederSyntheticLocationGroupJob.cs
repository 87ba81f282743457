/*
 * Keeps a single feeder job that loads active synthetic location groups from the database,
 * attaches their group items, works out which synthetic locations each group covers, and writes
 * the result as a compressed feed file that is then sent to the synthetic scheduling and partition
 * servers. On the reading side, the same job rebuilds optional lookup tables from the shared
 * `_dictionary`. One table maps division to node to node group; the other maps synthetic location
 * to groups. Each table is built in full while `_lockDictionary` is held and then swapped in as a
 * whole reference under its own lock, so readers never see one half-built. `Init` must run once
 * before `Instance` is used, and the resolution of location ids depends on
 * `FeederSyntheticLocationJob.Instance` already holding its locations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.PerformanceManager;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Utility.Extensions.BaseObject;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.PerformanceManagerClasses;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederSyntheticLocationGroupJob : DictionaryFeederJob<int, FeederSyntheticLocationGroup>
    {
        #region Static Members
        public const string ClassName = "FeederSyntheticLocationGroupJob";
        private const string FeederJobType = "SyntheticLocationGroup";
        private const string FeederFileName = "feeder_synthetic_location_group.dat.gz";

        /// <summary>
        /// Built from the job type, so the configuration key here is
        /// "RunFreqSecSyntheticLocationGroup".
        /// </summary>
        private static readonly string ParameterRunFreqSec = string.Format(CultureInfo.InvariantCulture, "RunFreqSec{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the dictionary feed for the {0}.", FeederJobType);
        /// <summary>
        /// Bounds for the run frequency in seconds; the default taken from them seeds
        /// `_runFreqSecStatic` until the configuration handler sets a value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(150, 60, 3600);

        /// <summary>
        /// Serialises creating and resetting the singleton, so two concurrent `Init` calls cannot
        /// both create an instance.
        /// </summary>
        private static object _lockSynthetic = new object();
        /// <summary>
        /// Written by the configuration `OnSetValue` handler and read only in `Initialize`, so a
        /// value set later reaches `RunFrequencySec` only on the next `Initialize`.
        /// </summary>
        private static int _runFreqSecStatic = ParameterRunFreqSecLimits.DefaultInt;
        private static ConfigParameterContainer _parameters = null;
        private static FeederSyntheticLocationGroupJob _instance = null;

        public static FeederSyntheticLocationGroupJob Instance
        {
            get { return _instance; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Cleared at the start of each write cycle and set by `DoWorkWritingQuery` only when a
        /// reload happened; this gates the rebuild of the division lookup after writing.
        /// </summary>
        private bool _hasNewDataToWrite = false;
        /// <summary>
        /// Off by default; while false, `UpdateDivisionNodeToNodeGroupIdsDictionary` returns at
        /// once and the monitor shows no count, so lookups keep finding nothing.
        /// </summary>
        private bool _populateDivisionNodeToNodeGroupIdsDictionary = false;
        /// <summary>
        /// Division id to (node id to node group id). It is replaced as a whole reference under its
        /// lock and is never edited after being published, so the inner dictionaries handed out by
        /// the lookup are shared and must not be modified by callers.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> _dictionaryDivisionNodeToNodeGroupIds = null;
        private object _lockDivisionNodeToNodeGroupIdsDictionary = new object();
        /// <summary>
        /// Synthetic location id to the set of group ids whose `NodeIds` contain it; it is filled
        /// only by `UpdateSyntheticLocationIdsToNodeGroupIdsDictionary` and stays null until that
        /// method runs.
        /// </summary>
        private Dictionary<short, HashSet<long>> _dictionarySyntheticLocationIdsToNodeGroupIds = null;
        private object _lockSyntheticLocationIdsToNodeGroupIdsDictionary = new object();
        /// <summary>
        /// Taken from `FeederMachineJob.Instance` in `Initialize`; it may be null, in which case
        /// writing skips sending the file.
        /// </summary>
        private FeederMachineJob _feederMachineJob = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Protected so that instances come only from `Init`, which enforces a single instance.
        /// </summary>
        protected FeederSyntheticLocationGroupJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Marks the output as compressed, matching the ".gz" feeder file name.
            IsCompressed = true;
        }
        #endregion

        #region Properties
        public bool PopulateDivisionNodeToNodeGroupIds
        {
            get { return _populateDivisionNodeToNodeGroupIdsDictionary; }
            set { _populateDivisionNodeToNodeGroupIdsDictionary = value; }
        }
        #endregion

        #region Properties
        public override string MonitorName
        {
            get { return "synthetic-location-group"; }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n"
                    + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
                    + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                    FeederJobType);
            }
        }
        #endregion


        #region Static Methods
        /// <summary>
        /// Keeps the container and registers the run-frequency parameter; its handler copies each
        /// newly set value into the static field that `Initialize` later reads.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            var parameter = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
            parameter.OnSetValue += (sender, e) => { _runFreqSecStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        public static FeederSyntheticLocationGroupJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Throws `SingletonAlreadyInitializedException` on a second call; registering with
        /// `MonitorQuerySingleton` makes the new instance reachable through monitor queries.
        /// </summary>
        public static FeederSyntheticLocationGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockSynthetic)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);

                _instance = new FeederSyntheticLocationGroupJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
                return _instance;
            }
        }

        /// <summary>
        /// Requires an earlier `Init`, because the old instance's connection flags are copied onto
        /// the new instance; the lock is re-entered by `Init` on the same thread.
        /// </summary>
        public static FeederSyntheticLocationGroupJob ResetForUnitTest()
        {
            lock (_lockSynthetic)
            {
                var oldInstance = _instance;
                _instance = null;
                return Init(oldInstance.UseConnection, oldInstance.UseConnectionWithDictionary);
            }
        }
        #endregion

        #region Methods - Protected
        /// <summary>
        /// After the dictionary is replaced directly, the synthetic location ids of every group are
        /// recomputed, so tests see the same resolved state as a real feed.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederSyntheticLocationGroup> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            ResolveSyntheticLocationUpdate();
        }

        protected override void Initialize()
        {
            // Both values are assigned before the base `Initialize` call, so they are already in
            // place when that call runs.
            _feederMachineJob = FeederMachineJob.Instance;
            RunFrequencySec = _runFreqSecStatic;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // The file header carries the Synthetic transaction type as its single byte tag.
            return new BaseFileHeader((byte)PerformanceTransactionType.Synthetic);
        }

        /// <summary>
        /// Stops early if the machine job check fails. The flag is reset before the base write, so
        /// only this cycle's query can set it.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            _hasNewDataToWrite = false;
            var result = base.DoWorkWriting();
            if (result && _feederMachineJob != null)
            {
                // A file is sent only after a successful write, and only to the synthetic-only
                // schedule servers, the synthetic partition updater services and the WPT schedule
                // servers.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            // The division lookup is rebuilt only when this cycle actually reloaded data and the
            // job runs with a dictionary connection.
            if(result && _hasNewDataToWrite && UseConnectionWithDictionary)
                UpdateDivisionNodeToNodeGroupIdsDictionary();

            return result;
        }

        /// <summary>
        /// Chooses between a full load and a change check. A full load happens when the first feed
        /// is not complete or a full feed is due. Otherwise a count of rows changed after
        /// `MaxChangeDateUtc` decides. For example, with a stored max of 10:00 and one row changed
        /// at 10:05, the count is 1, all rows are reloaded and the max becomes 10:05.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var loggerTimer = new LoggerTimer(Log);

            FeederSyntheticLocationGroup item;
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var dataContextSet = dataContext.SyntheticLocationGroup;
            IQueryable<SyntheticLocationGroup> query;
            bool haveNewData = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            var newMaxChangeDateUtc = DateTime.MinValue;

            // With no full feed due and no stored change date, nothing is queried and nothing is
            // loaded this cycle.
            if (!haveNewData && !MaxChangeDateUtc.Equals(DateTime.MinValue))
            {
                query = dataContextSet.Where(c => c.ChangeDate > MaxChangeDateUtc);
                haveNewData = 0 < query.Count();
            }

            // Any change causes every row to be read again, not only the changed ones, so the
            // loaded set is always complete.
            if (haveNewData)
            {
                query = dataContextSet.Select(c => c);

                foreach (var dbItem in query)
                {
                    // Rows of every status move the change date forward, so a group that is only
                    // deactivated still triggers a reload, and that reload leaves the group out.
                    if (dbItem.ChangeDate > newMaxChangeDateUtc)
                        newMaxChangeDateUtc = dbItem.ChangeDate;

                    if (dbItem.StatusTypeId == 0)
                    {
                        item = new FeederSyntheticLocationGroup(dbItem);
                        Add( item);
                    }
                }

                // The new maximum comes only from this scan, which replaces the stored value even
                // if that value was later.
                MaxChangeDateUtc = newMaxChangeDateUtc;
                // The group items must be attached before location ids are resolved, because
                // resolution reads each group's `ListGroupItems`.
                if (0 < CountList)
                {
                    DoSyntheticLocationGroupItemQuery();
                    ResolveSyntheticLocationGroupUpdate();
                    loggerTimer.Counter = CountList;
                }
                // Set even when no active rows were added, so an empty reload still counts as new
                // data for the rebuild after writing.
                _hasNewDataToWrite = true;
            }
            loggerTimer.Stop();
        }

        /// <summary>
        /// Fills the location ids of every group in a freshly built full dictionary before it is
        /// finalised. It does nothing when there are no groups or the synthetic location job has no
        /// locations, leaving the groups' existing ids as they were.
        /// </summary>
        protected override void PreFinalizeDictionaryFull(IDictionary<int, FeederSyntheticLocationGroup> dicitonaryNew)
        {
            if ((dicitonaryNew?.Count ?? 0) == 0)
                return;

            var feederSynLocs = FeederSyntheticLocationJob.Instance?.GetDictionaryValuesList();
            if (feederSynLocs == null || feederSynLocs.Count == 0)
                return;

            foreach (var feederSynGrp in dicitonaryNew.Values)
                PopulateSyntheticLocationIdsForGroup(feederSynLocs, feederSynGrp);
        }
        
        /// <summary>
        /// After a successful read, the division lookup is rebuilt; this does nothing unless
        /// `PopulateDivisionNodeToNodeGroupIds` is set.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var result = base.DoWorkReading();

            if (result)
            {
                UpdateDivisionNodeToNodeGroupIdsDictionary();
            }

            return result;
        }

        protected override object GetMonitorItem(long id)
        {
            // The monitor id is cast from long to int without a check, so ids outside the int
            // range are truncated before the lookup.
            return this[(int)id];
        }

        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            // Empty output while the division lookup is disabled; otherwise the count of
            // divisions, read under the lookup's lock.
            if (!_populateDivisionNodeToNodeGroupIdsDictionary)
                return string.Empty;

            var htmlWriter = new HtmlWriter(64);
            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                htmlWriter.TableKeyValueRecord("Count-Division-Node-to-Node-Groups", (_dictionaryDivisionNodeToNodeGroupIds?.Count ?? 0).ToString("n0"));
            }
            return htmlWriter.ToString();
        }
        #endregion


        #region Methods - Public
        /// <summary>
        /// Returns false with a null result when the lookup has not been built or the division is
        /// absent; on success the caller receives the shared inner dictionary, not a copy.
        /// </summary>
        public bool LookupDivisionNodeToNodeGroup(int divisionId, out Dictionary<int, int> dictionaryNodeToNodeGroupId)
        {
            bool found = false;
            dictionaryNodeToNodeGroupId = null;
            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                if (_dictionaryDivisionNodeToNodeGroupIds != null)
                    found = _dictionaryDivisionNodeToNodeGroupIds.TryGetValue(divisionId, out dictionaryNodeToNodeGroupId);
            }

            return found;
        }

        /// <summary>
        /// Returns false with a null set until the table has been built; the set returned is the
        /// shared instance held in the table.
        /// </summary>
        public bool LookupSyntheticLocationToNodeGroupIds(short syntheticLocationId, out HashSet<long> nodeGroupIds)
        {
            lock (_lockSyntheticLocationIdsToNodeGroupIdsDictionary)
            {
                if (_dictionarySyntheticLocationIdsToNodeGroupIds != null)
                    return _dictionarySyntheticLocationIdsToNodeGroupIds.TryGetValue(syntheticLocationId, out nodeGroupIds);
                else
                    nodeGroupIds = null;
            }

            return false;
        }

        /// <summary>
        /// Does not change its input. An empty or null group list returns `dictionaryNodeIds`
        /// itself, which may be null. Otherwise it builds a new dictionary from the input's keys,
        /// all set to true, so `{5:false}` becomes `{5:true}`. Each known group then merges its
        /// targeted locations into it. Group ids with no entry are skipped through the null check.
        /// </summary>
        public IDictionary<short, bool> MergeNodeGroupsToNodeDictionary(IList<int> listNodeGroupIds, IDictionary<short, bool> dictionaryNodeIds)
        {
            var count = listNodeGroupIds?.Count ?? 0;
            if (count == 0)
                return dictionaryNodeIds;

            IDictionary<short, bool> dictionaryItems;
            if (dictionaryNodeIds == null)
            {
                dictionaryItems = new Dictionary<short, bool>(31);
            }
            else
            {
                // The capacity is at least 31, or twice the input count plus one: 40 input keys
                // give 81.
                dictionaryItems = new Dictionary<short, bool>(Math.Max(31, 1 + dictionaryNodeIds.Count * 2));
                foreach (KeyValuePair<short, bool> item in dictionaryNodeIds)
                {
                    dictionaryItems[item.Key] = true;
                }
            }


            for (int i = 0; i < count; i++)
            {
                int nodeGroupId = listNodeGroupIds[i];
                var nodeGroup = this[nodeGroupId];
                nodeGroup?.MergeTargetedSyntheticLocations(dictionaryItems);
            }

            return dictionaryItems;
        }

        /// <summary>
        /// Builds the division-to-node-to-group table from the groups that have `NodeIds`, keeping
        /// one group per node. The first group seen for a node is stored. A later group replaces it
        /// only when the stored group's `CountSyntheticLocationIds` is greater than the later
        /// group's node count: a stored group with 8 ids is replaced by a group with 3 nodes, but
        /// not by one with 10.
        /// </summary>
        public void UpdateDivisionNodeToNodeGroupIdsDictionary()
        {
            if (!_populateDivisionNodeToNodeGroupIdsDictionary)
                return;

            var log = Log;
            var timerLogger = new LoggerTimer(log);

            // The previous table's size is read only as a capacity hint for the rebuild.
            var countDictionarySize = 0;
            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                if (_dictionaryDivisionNodeToNodeGroupIds?.Count != null)
                    countDictionarySize = _dictionaryDivisionNodeToNodeGroupIds.Count;
            }


            Dictionary<int, Dictionary<int, int>> dictionaryDivisionNodeToNodeGroupIds = null;
            var dictionaryNodeDivisionToNodeGroups = new Dictionary<int, Dictionary<int, FeederSyntheticLocationGroup>>(Math.Max(1001, 1 + 2 * countDictionarySize));
            Dictionary<int, FeederSyntheticLocationGroup> dictionaryNodeToNodeGroup;
            Dictionary<int, int> dictionaryNodeToNodeGroupIds;
            FeederSyntheticLocationGroup value, valueExisting;
            int key;
            int countItems = 0;

            // Go through each ( division id, node id, node group) of the dictionary
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (var item in _dictionary)
                    {
                        countItems++;
                        key = item.Key;
                        value = item.Value;
                        var nodeIds = value.NodeIds;
                        var countNodes = nodeIds?.Length ?? 0;
                        if (0 < countNodes)
                        {
                            var divisionId = value.DivisionId;
                            if (!dictionaryNodeDivisionToNodeGroups.TryGetValue(divisionId, out dictionaryNodeToNodeGroup))
                            {
                                dictionaryNodeToNodeGroup = new Dictionary<int, FeederSyntheticLocationGroup>();
                                dictionaryNodeDivisionToNodeGroups.Add(divisionId, dictionaryNodeToNodeGroup);
                            }

                            foreach (var nodeId in nodeIds)
                            {
                                if (!dictionaryNodeToNodeGroup.TryGetValue(nodeId, out valueExisting))
                                {
                                    dictionaryNodeToNodeGroup[nodeId] = value;
                                    continue;
                                }

                                if (valueExisting.CountSyntheticLocationIds > countNodes)
                                {
                                    dictionaryNodeToNodeGroup[nodeId] = value;
                                }
                            }
                        }
                    }
                }
            }

            // When no group has any nodes, null is published below, so every later lookup returns
            // false.
            if (0 < dictionaryNodeDivisionToNodeGroups.Count)
            {
                // Make a Dictionary of NodeGroups
                int countNodeGroupIds = 0;
                dictionaryDivisionNodeToNodeGroupIds = new Dictionary<int, Dictionary<int, int>>(1 + 2 * dictionaryNodeDivisionToNodeGroups.Count);
                foreach (KeyValuePair<int, Dictionary<int, FeederSyntheticLocationGroup>> item in dictionaryNodeDivisionToNodeGroups)
                {
                    key = item.Key;
                    dictionaryNodeToNodeGroup = item.Value;
                    dictionaryNodeToNodeGroupIds = new Dictionary<int, int>(1 + 2 * dictionaryNodeToNodeGroup.Count);
                    dictionaryDivisionNodeToNodeGroupIds.Add(key, dictionaryNodeToNodeGroupIds);
                    countNodeGroupIds += dictionaryNodeToNodeGroup.Count;
                    foreach (KeyValuePair<int, FeederSyntheticLocationGroup> item2 in dictionaryNodeToNodeGroup)
                    {
                        // Only the group's id is kept, which turns the group objects gathered
                        // above into plain ids.
                        dictionaryNodeToNodeGroupIds.Add(item2.Key, item2.Value.Id);
                    }
                }

                timerLogger.Counter = countItems;
                timerLogger.Suffix = string.Format(CultureInfo.InvariantCulture, "divisions={0}, total_nodes={1}", dictionaryDivisionNodeToNodeGroupIds.Count, countNodeGroupIds);
            }

            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                _dictionaryDivisionNodeToNodeGroupIds = dictionaryDivisionNodeToNodeGroupIds;
            }

            timerLogger.Stop();
        }


        /// <summary>
        /// Treats each entry of a group's `NodeIds` as a synthetic location id and records the
        /// group's key under it; the HashSet keeps one copy of each group id. An empty dictionary
        /// is still published, replacing null, so lookups then return false through `TryGetValue`.
        /// </summary>
        public void UpdateSyntheticLocationIdsToNodeGroupIdsDictionary()
        {
            var dictionarySyntheticLocationIdsToNodeGroupIds = new Dictionary<short, HashSet<long>>();
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (KeyValuePair<int, FeederSyntheticLocationGroup> item in _dictionary)
                    {
                        var groupId = item.Key;

                        var nodeIds = item.Value.NodeIds;
                        if (nodeIds.SafeCount() > 0)
                        {
                            foreach (var syntheticLocationId in nodeIds)
                            {
                                if (!dictionarySyntheticLocationIdsToNodeGroupIds.TryGetValue(syntheticLocationId, out var setGroupIds))
                                    dictionarySyntheticLocationIdsToNodeGroupIds[syntheticLocationId] = setGroupIds = new HashSet<long>();
                                setGroupIds.Add(groupId);
                            }
                        }
                    }
                }
            }

            lock (_lockSyntheticLocationIdsToNodeGroupIdsDictionary)
            {
                _dictionarySyntheticLocationIdsToNodeGroupIds = dictionarySyntheticLocationIdsToNodeGroupIds;
            }

            return;
        }

        /// <summary>
        /// Recomputes the location ids of every group in the main dictionary, holding its lock. It
        /// returns without change when the synthetic location job does not exist.
        /// </summary>
        public void ResolveSyntheticLocationUpdate()
        {
            var listFeederSyntheticLocations = FeederSyntheticLocationJob.Instance?.GetDictionaryValuesList();
            if (listFeederSyntheticLocations == null)
                return;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (FeederSyntheticLocationGroup feederSynLocGroup in _dictionary.Values)
                        PopulateSyntheticLocationIdsForGroup(listFeederSyntheticLocations, feederSynLocGroup);
                }
            }
        }

        /// <summary>
        /// Sets a group's covered synthetic location ids, skipping groups with no items so that
        /// they keep their existing set. When every item is a synthetic location, each one is
        /// looked up by id and kept if it exists and its network type matches; this path does not
        /// check `IsActive`. Otherwise active locations of a matching network type are scanned, and
        /// a location is kept if any item matches its country, continent, city or id.
        /// </summary>
        private void PopulateSyntheticLocationIdsForGroup(List<FeederSyntheticLocation> listFeederSyntheticLocations, FeederSyntheticLocationGroup feederSyntheticLocationGroup)
        {
            if (feederSyntheticLocationGroup.CountGroupItems == 0)
                return;

            var dictionaryNewSLIds = new SortedDictionary<short, bool>();
            // A group such as {Country 44, SyntheticLocation 7} is mixed, so it takes the scanning
            // branch; that branch also runs when the synthetic location job is missing.
            if (FeederSyntheticLocationJob.Instance != null && feederSyntheticLocationGroup.ListGroupItems.All(g => g.objectType == AvailableObjectType.SyntheticLocation))
            {
                foreach(var groupItem in feederSyntheticLocationGroup.ListGroupItems)
                {
                    var slcId = groupItem.objectType;
                    var objId = groupItem.objectId;
                    // The item's object id is narrowed to short to index the synthetic location
                    // job.
                    var feederSyntheticLocation = FeederSyntheticLocationJob.Instance[(short)objId];
                    if (feederSyntheticLocation != null && feederSyntheticLocationGroup.IsNetworkTypeMatch((AvailableSyntheticNetworkType)feederSyntheticLocation.SyntheticNetworkTypeId))
                    {
                        dictionaryNewSLIds[feederSyntheticLocation.Id] = true;
                    }
                }
            }
            else if (listFeederSyntheticLocations?.Count > 0)
            {
                foreach (var feederSyntheticLocation in listFeederSyntheticLocations)
                {
                    if (feederSyntheticLocation?.IsActive != true)
                        continue;

                    if (!feederSyntheticLocationGroup.IsNetworkTypeMatch((AvailableSyntheticNetworkType)feederSyntheticLocation.SyntheticNetworkTypeId))
                        continue;

                    var feederSyntheticLocationCountryId = feederSyntheticLocation.CountryId;
                    var feederSyntheticLocationContinentId = feederSyntheticLocation.ContinentId;
                    var feederSyntheticLocationGeographyCityId = feederSyntheticLocation.GeographyCityId;

                    // Does FeederSyntheticLocationGroup match with FeederSyntheticLocation
                    if (
                        feederSyntheticLocationGroup.ListGroupItems.Any(
                            feederSyntheticLocationGroupItem =>
                                // First Object matches Geography-Country/Continent/City
                                // Or items in the list contain a Synthetic Location ID
                                (feederSyntheticLocationGroupItem.objectType == AvailableObjectType.Country &&
                                    feederSyntheticLocationGroupItem.objectId == feederSyntheticLocationCountryId) ||
                                    (feederSyntheticLocationGroupItem.objectType == AvailableObjectType.Continent &&
                                        feederSyntheticLocationGroupItem.objectId == feederSyntheticLocationContinentId) ||
                                    (feederSyntheticLocationGroupItem.objectType == AvailableObjectType.GeographyCity &&
                                        feederSyntheticLocationGroupItem.objectId == feederSyntheticLocationGeographyCityId) ||
                                    (feederSyntheticLocationGroupItem.objectType == AvailableObjectType.SyntheticLocation &&
                                        feederSyntheticLocationGroupItem.objectId == feederSyntheticLocation.Id)))

                    {
                        dictionaryNewSLIds[feederSyntheticLocation.Id] = true;
                    }
                }
            }

            // A new sorted dictionary replaces the group's previous one, so readers holding the
            // old reference do not see it change.
            feederSyntheticLocationGroup.DictionarySyntheticLocationIds = dictionaryNewSLIds;
        }


        /// <summary>
        /// Works only on `_list`, the items added by the current query, rather than on the whole
        /// dictionary, holding `_lockDictionary` while it updates them.
        /// </summary>
        private void ResolveSyntheticLocationGroupUpdate()
        {
            if ((_list?.Count ?? 0) == 0)
                return;

            var feederSynLocs = FeederSyntheticLocationJob.Instance?.GetDictionaryValuesList();
            if ((feederSynLocs?.Count ?? 0) == 0)
                return;

            lock (_lockDictionary)
            {
                foreach (FeederSyntheticLocationGroup feederSynGroup in _list)
                    PopulateSyntheticLocationIdsForGroup(feederSynLocs, feederSynGroup);
            }
        }
        #endregion


        #region Methods Private
        /// <summary>
        /// Attaches item rows of status 0 to the active groups in `_list`; rows whose group is
        /// absent or inactive are ignored. `ToDictionary` throws if `_list` holds two active groups
        /// with the same id.
        /// </summary>
        private void DoSyntheticLocationGroupItemQuery()
        {
            var loggerTimer = new LoggerTimer(Log);

            var dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var dataContextSet = dataContext.SyntheticLocationGroupItem;

            var dictionary = _list.Where(f => f.IsActive).ToDictionary(f => f.Id, f => f);
            if (dictionary.Count == 0)
                return;


            var query = dataContextSet.Where(c => c.StatusTypeId == 0);

            foreach (var dbItem in query)
            {
                if (dictionary.TryGetValue(dbItem.SyntheticLocationGroupId, out var item))
                {
                    item.AddSyntheticLocationGroupItemObject(dbItem.ObjectTypeId, dbItem.ObjectId);
                    loggerTimer.Counter++;
                }
            }

            loggerTimer.Stop();
        }
        #endregion
    }
}
