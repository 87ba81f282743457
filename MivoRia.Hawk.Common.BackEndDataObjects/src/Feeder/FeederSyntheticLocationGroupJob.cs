/*
 * Keeps a dictionary of active synthetic location groups keyed by int, runs as a periodic feeder
 * job, and also builds lookup maps derived from that dictionary. On the writing side,
 * DoWorkWritingQuery reloads the group rows and then their group items. It resolves each group's
 * synthetic location ids against FeederSyntheticLocationJob, and DoWorkWriting sends the
 * compressed output file out through FeederMachineJob. On the reading side, and after a writing
 * run that reloaded data, the division-to-node-to-group map is rebuilt from a copy taken under
 * _lockDictionary and then swapped in under its own lock. The single instance comes from Init, and
 * AddParameters must run before Initialize for a configured run frequency to take effect.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederSyntheticLocationGroupJob : DictionaryFeederJob<int, FeederSyntheticLocationGroup>
    {
        public const string ClassName = "FeederSyntheticLocationGroupJob";
        private const string FeederJobType = "SyntheticLocationGroup";
        private const string FeederFileName = "feeder_synthetic_location_group.dat.gz";
        /// <summary>
        /// Builds the configuration key "RunFreqSecSyntheticLocationGroup" by appending the job
        /// type to the fixed prefix.
        /// </summary>
        private static readonly string ParameterRunFreqSec = string.Format(CultureInfo.InvariantCulture, "RunFreqSec{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the dictionary feed for the {0}.", FeederJobType);
        /// <summary>
        /// Supplies the default run frequency used until the configuration parameter sets a value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(150, 60, 3600);
        /// <summary>
        /// Holds the container passed to AddParameters; it is only stored here.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Guards creation and replacement of _instance in Init and ResetForUnitTest.
        /// </summary>
        private static object _lockSynthetic = new object();
        private static FeederSyntheticLocationGroupJob _instance;
        /// <summary>
        /// Starts at the limits' default and is overwritten by the parameter's OnSetValue handler;
        /// Initialize copies it into RunFrequencySec, so later changes reach only jobs initialized
        /// afterwards.
        /// </summary>
        private static int _runFreqSecStatic = ParameterRunFreqSecLimits.DefaultInt;

        /// <summary>
        /// Set to true only when DoWorkWritingQuery reloads the data, and cleared at the start of
        /// each DoWorkWriting, so it marks a reload during the current run.
        /// </summary>
        private bool _hasNewDataToWrite;

        /// <summary>
        /// Off by default; while false, UpdateDivisionNodeToNodeGroupIdsDictionary returns at once
        /// and the monitor shows no division count.
        /// </summary>
        private bool _populateDivisionNodeToNodeGroupIdsDictionary;
        private readonly object _lockDivisionNodeToNodeGroupIdsDictionary = new object();
        /// <summary>
        /// Maps division id to (node id to group Id); replaced as a whole under
        /// _lockDivisionNodeToNodeGroupIdsDictionary, never edited in place, so an inner dictionary
        /// handed out by a lookup stays an unchanging snapshot.
        /// </summary>
        private Dictionary<int, Dictionary<int, int>> _dictionaryDivisionNodeToNodeGroupIds;

        /// <summary>
        /// Maps each node id to the set of dictionary keys of the groups whose NodeIds contain it;
        /// replaced as a whole under its own lock.
        /// </summary>
        private Dictionary<short, HashSet<long>> _dictionarySyntheticLocationIdsToNodeGroupIds;

        private readonly object _lockSyntheticLocationIdsToNodeGroupIdsDictionary = new object();

        /// <summary>
        /// Captured in Initialize and used to validate each writing run and to distribute the
        /// written file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        public static FeederSyntheticLocationGroupJob Instance
        {
            get { return _instance; }
        }

        public bool PopulateDivisionNodeToNodeGroupIds
        {
            get { return _populateDivisionNodeToNodeGroupIdsDictionary; }
            set { _populateDivisionNodeToNodeGroupIdsDictionary = value; }
        }

        public override string MonitorName
        {
            get { return "synthetic-location-group"; }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
            }
        }

        protected FeederSyntheticLocationGroupJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Marks the output as compressed, matching the .gz file name passed to the base.
            IsCompressed = true;
        }

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;
            var parameterRunFreqSec = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
            // Keeps the static frequency in step with the parameter whenever its value is set.
            parameterRunFreqSec.OnSetValue += (sender, e)
                   => _runFreqSecStatic = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameterRunFreqSec);
        }

        public static FeederSyntheticLocationGroupJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates and registers the singleton exactly once; a second call throws
        /// SingletonAlreadyInitializedException instead of replacing the instance.
        /// </summary>
        public static FeederSyntheticLocationGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockSynthetic)
                if (_instance == null)
                {
                    _instance = new FeederSyntheticLocationGroupJob(useConnection, useConnectionWithDictionary);
                    // Registers the new instance with the monitor query singleton so the monitor
                    // name and description become reachable.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            return _instance;
        }

        /// <summary>
        /// Drops the current instance and creates a new one with the same two connection flags;
        /// because this goes through Init, the new instance is registered with the monitor again.
        /// </summary>
        public static FeederSyntheticLocationGroupJob ResetForUnitTest()
        {
            lock (_lockSynthetic)
            {
                var result = _instance;
                _instance = null;
                // Init takes the same lock again inside this one, which is allowed because C#
                // locks are re-entrant for the owning thread.
                return Init(result.UseConnection, result.UseConnectionWithDictionary);
            }
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederSyntheticLocationGroup> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            // Fills each injected group's synthetic location ids so tests see the same resolved
            // state as after a real feed.
            ResolveSyntheticLocationUpdate();
        }

        protected override void Initialize()
        {
            // Reads FeederMachineJob.Instance at this point, so that singleton must already exist
            // or the job keeps null and skips sending files.
            _feederMachineJob = FeederMachineJob.Instance;
            // Copies the run frequency before calling the base initialization.
            RunFrequencySec = _runFreqSecStatic;

            base.Initialize();
        }


        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(5);
        }

        protected override bool DoWorkWriting()
        {
            // Stops the run when the machine-job check fails, so nothing is written or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // Cleared before the base run so that a reload in an earlier run cannot trigger the
            // rebuild below.
            _hasNewDataToWrite = false;
            var succeeded = base.DoWorkWriting();

            if (succeeded && _feederMachineJob != null)
            {
                // Sends the newly written file to the server groups named by the three combined
                // flags; this happens only after a successful write.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, this.FileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            // Rebuilds the division map only when the write succeeded, the data was actually
            // reloaded in this run, and the job uses a connection with the dictionary.
            if (succeeded && _hasNewDataToWrite && UseConnectionWithDictionary)
            {
                UpdateDivisionNodeToNodeGroupIdsDictionary();
            }
            return succeeded;
        }

        protected override void DoWorkWritingQuery()
        {
            var ltInner = new LoggerTimer(Log);
            FeederSyntheticLocationGroup feederSyntheticLocationGroup;

            var hawkContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<SyntheticLocationGroup> syntheticLocationGroupQuery = hawkContext.SyntheticLocationGroup;

            IQueryable<SyntheticLocationGroup> results;
            // A full reload happens on the first feed or when a full feed is due; otherwise a
            // cheap change check runs first.
            var fullFeed = (!IsFirstFeedComplete || IsTimeToDoFullFeed());
            var changeDateMax = DateTime.MinValue;
            if (!fullFeed)
            {
                // The change check runs only once a maximum change date is known. If the date is
                // still MinValue and no full feed is due, nothing is queried and the flag stays
                // false.
                if (!MaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                    results = syntheticLocationGroupQuery.Where(c => c.ChangeDate > MaxChangeDateUtc);
                    // Any row changed since the last maximum promotes this run to a full reload;
                    // changes are never applied one by one.
                    fullFeed = (0 < results.Count());

                }
            }
            if (fullFeed)
            {
                results = syntheticLocationGroupQuery.Select(c => c);
                foreach (var view in results)
                {
                    // The maximum is taken over every row, inactive ones included, so a row that
                    // becomes inactive still moves the change mark forward.
                    if (view.ChangeDate > changeDateMax)
                    {
                        changeDateMax = view.ChangeDate;
                    }

                    // Only rows with the active status become feeder entries; the others are read
                    // just for their change date.
                    if (view.StatusTypeId == (byte)AvailableStatusType.Active)
                    {
                        feederSyntheticLocationGroup = new FeederSyntheticLocationGroup(view);
                        Add(feederSyntheticLocationGroup);
                    }
                }

                MaxChangeDateUtc = changeDateMax;

                // Item loading and location resolution run only when at least one active group was
                // added.
                if (0 < CountList)
                {
                    DoSyntheticLocationGroupItemQuery();
                    ResolveSyntheticLocationGroupUpdate();
                    ltInner.Counter = CountList;
                }

                // Set even when the reload produced no groups, so an empty result still counts as
                // new data for the rebuild in DoWorkWriting.
                _hasNewDataToWrite = true;
            }

            ltInner.Stop();
            return;
        }

        /// <summary>
        /// Resolves the synthetic location ids for every group of the newly built dictionary. It
        /// does nothing when that dictionary is null or empty, or when FeederSyntheticLocationJob
        /// is missing or has no entries.
        /// </summary>
        protected override void PreFinalizeDictionaryFull(IDictionary<int, FeederSyntheticLocationGroup> dicitonaryNew)
        {
            if (dicitonaryNew == null || dicitonaryNew.Count == 0)
                return;

            var listFeederSyntheticLocations = FeederSyntheticLocationJob.Instance?.GetDictionaryValuesList();
            if (listFeederSyntheticLocations == null || listFeederSyntheticLocations.Count == 0)
                return;

            foreach (var feederSyntheticLocationGroup in dicitonaryNew.Values)
            {
                PopulateSyntheticLocationIdsForGroup(listFeederSyntheticLocations, feederSyntheticLocationGroup);
            }
        }

        protected override bool DoWorkReading()
        {
            // After a successful read, the division map is rebuilt from the freshly read
            // dictionary; this method itself checks the population flag.
            var success = base.DoWorkReading();
            if (success)
            {
                UpdateDivisionNodeToNodeGroupIdsDictionary();
            }
            return success;
        }

        protected override object GetMonitorItem(long id)
        {
            // Narrows the monitor's long id to the int dictionary key before the lookup.
            return this[(int)id];
        }

        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            if (!_populateDivisionNodeToNodeGroupIdsDictionary)
                return string.Empty;

            var writer = new HtmlWriter(64);
            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                // Reports how many divisions the map holds, formatted with group separators, for
                // example 1234 as "1,234"; a map that has not been built counts as 0.
                writer.TableKeyValueRecord("Count-Division-Node-to-Node-Groups",
                    (_dictionaryDivisionNodeToNodeGroupIds?.Count ?? 0).ToString("n0"));
            }

            return writer.ToString();
        }

        /// <summary>
        /// Returns false with a null output when the map has not been built or the division is
        /// absent. On success the output is the inner dictionary held in the published map, not a
        /// copy.
        /// </summary>
        public bool LookupDivisionNodeToNodeGroup(int divisionId, out Dictionary<int, int> dictionaryNodeToNodeGroupId)
        {
            var found = false;
            dictionaryNodeToNodeGroupId = null;

            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                if (_dictionaryDivisionNodeToNodeGroupIds != null)
                    found = _dictionaryDivisionNodeToNodeGroupIds.TryGetValue(divisionId, out dictionaryNodeToNodeGroupId);
            }

            return found;
        }

        /// <summary>
        /// Returns false with a null output when the map has not been built or the node id is
        /// absent. Otherwise it returns the HashSet held in the map, so changes by a caller would
        /// be seen by later lookups.
        /// </summary>
        public bool LookupSyntheticLocationToNodeGroupIds(short syntheticLocationId, out HashSet<long> nodeGroupIds)
        {
            lock (_lockSyntheticLocationIdsToNodeGroupIdsDictionary)
            {
                if (_dictionarySyntheticLocationIdsToNodeGroupIds != null)
                    return _dictionarySyntheticLocationIdsToNodeGroupIds.TryGetValue(syntheticLocationId, out nodeGroupIds);
                nodeGroupIds = null;
            }

            return false;
        }

        /// <summary>
        /// Builds a new node-id dictionary from the input and lets each listed group add its
        /// targeted locations to it. A null or empty group list returns the input reference
        /// unchanged, which may be null.
        /// </summary>
        public IDictionary<short, bool> MergeNodeGroupsToNodeDictionary(IList<int> listNodeGroupIds, IDictionary<short, bool> dictionaryNodeIds)
        {
            var numberOfNodeGroupIds = listNodeGroupIds?.Count ?? 0;
            if (numberOfNodeGroupIds == 0)
            {
                return dictionaryNodeIds;
            }

            IDictionary<short, bool> dictionaryNodeIdsNew;
            if (dictionaryNodeIds == null)
            {
                dictionaryNodeIdsNew = new Dictionary<short, bool>(31);
            }
            else
            {
                // Copies every input key with the value true, whatever its original value, into a
                // dictionary of at least 31 slots; for example, 40 input keys give a capacity of
                // 81.
                dictionaryNodeIdsNew = new Dictionary<short, bool>(Math.Max(31, 1 + 2 * dictionaryNodeIds.Count));
                foreach (var kv in dictionaryNodeIds)
                {
                    dictionaryNodeIdsNew[kv.Key] = true;
                }
            }

            for (int i = 0; i < numberOfNodeGroupIds; i++)
            {
                var nodeGroupId = listNodeGroupIds[i];
                var feederSyntheticLocationGroup = this[nodeGroupId];
                // Group ids missing from this dictionary are skipped.
                feederSyntheticLocationGroup?.MergeTargetedSyntheticLocations(dictionaryNodeIdsNew);
            }

            return dictionaryNodeIdsNew;
        }

        public void UpdateDivisionNodeToNodeGroupIdsDictionary()
        {
            if (!_populateDivisionNodeToNodeGroupIdsDictionary)
                return;

            var logger = Log;
            var ltInner = new LoggerTimer(logger);

            // To avoid long processing time with locks,
            // make a replica of the source dictionary within a lock,
            // but do all processing, with no locks,
            // on a single thread.

            var countPrevious = 0;
            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                if (_dictionaryDivisionNodeToNodeGroupIds != null)
                    countPrevious = _dictionaryDivisionNodeToNodeGroupIds.Count;
            }

            var countList = 0;

            Dictionary<int, Dictionary<int, int>> dictionaryDivisionNodeToNodeGroupIds = null;
            // Sized from the previous division count with a floor of 1001; for example, 800
            // previous divisions give 1601.
            Dictionary<int, Dictionary<int, FeederSyntheticLocationGroup>> dictionaryDivisionNodes = new Dictionary<int, Dictionary<int, FeederSyntheticLocationGroup>>(Math.Max(1001, 1 + 2 * countPrevious));

            Dictionary<int, FeederSyntheticLocationGroup> dictionaryNodes;
            Dictionary<int, int> dictionaryNodeGroupIds;
            FeederSyntheticLocationGroup feederSyntheticLocationGroupOld;
            FeederSyntheticLocationGroup feederSyntheticLocationGroupNew;

            short[] nodeIds;
            int nodeGroupId, nodeGroupCount;
            int nodeId, divisionId, numberNodeGroups = 0;

            // The only work done under _lockDictionary is grouping entries by division. Building
            // the final int maps happens after the lock is released.
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (var kv in _dictionary)
                    {
                        countList++;
                        nodeGroupId = kv.Key;
                        feederSyntheticLocationGroupNew = kv.Value;

                        nodeIds = feederSyntheticLocationGroupNew.NodeIds;
                        nodeGroupCount = (nodeIds?.Length ?? 0);
                        // Groups without node ids add nothing, so a division appears only if at
                        // least one of its groups lists nodes.
                        if (0 < nodeGroupCount)
                        {
                            divisionId = feederSyntheticLocationGroupNew.DivisionId;
                            if (!dictionaryDivisionNodes.TryGetValue(divisionId, out dictionaryNodes))
                            {
                                dictionaryNodes = new Dictionary<int, FeederSyntheticLocationGroup>();
                                dictionaryDivisionNodes.Add(divisionId, dictionaryNodes);
                            }

                            foreach (var key in nodeIds)
                            {
                                nodeId = key;
                                // A node keeps the first group seen unless that group's
                                // CountSyntheticLocationIds is larger than the new group's NodeIds
                                // length. For example, an existing group with 5 location ids is
                                // replaced by a new group listing 3 nodes.
                                if (!dictionaryNodes.TryGetValue(nodeId, out feederSyntheticLocationGroupOld)
                                    || (feederSyntheticLocationGroupOld.CountSyntheticLocationIds > nodeGroupCount))
                                {
                                    dictionaryNodes[nodeId] = feederSyntheticLocationGroupNew;
                                }
                            }
                        }
                    }
                }
            }

            // When no group had nodes, the published map becomes null and every division lookup
            // then returns false.
            if (0 < dictionaryDivisionNodes.Count)
            {
                dictionaryDivisionNodeToNodeGroupIds = new Dictionary<int, Dictionary<int, int>>(1 + 2 * dictionaryDivisionNodes.Count);
                foreach (var kv in dictionaryDivisionNodes)
                {
                    divisionId = kv.Key;
                    dictionaryNodes = kv.Value;

                    dictionaryNodeGroupIds = new Dictionary<int, int>(1 + 2 * dictionaryNodes.Count);
                    dictionaryDivisionNodeToNodeGroupIds.Add(divisionId, dictionaryNodeGroupIds);

                    numberNodeGroups += dictionaryNodes.Count;

                    foreach (var kvNode in dictionaryNodes)
                    {
                        nodeId = kvNode.Key;
                        feederSyntheticLocationGroupOld = kvNode.Value;

                        // Stores the group's own Id, not the dictionary key it was found under.
                        dictionaryNodeGroupIds.Add(nodeId, feederSyntheticLocationGroupOld.Id);
                    }
                }

                ltInner.Counter = countList;
                ltInner.Suffix = string.Format(CultureInfo.InvariantCulture, "divisions={0}, total_nodes={1}", dictionaryDivisionNodeToNodeGroupIds.Count, numberNodeGroups);
            }

            // Make available
            lock (_lockDivisionNodeToNodeGroupIdsDictionary)
            {
                // A single reference swap under the lock, so readers see either the old complete
                // map or the new one.
                _dictionaryDivisionNodeToNodeGroupIds = dictionaryDivisionNodeToNodeGroupIds;
            }

            ltInner.Stop();
            return;
        }

        /// <summary>
        /// Builds the inverted index from node id to the set of group keys listing that node. A
        /// null _dictionary publishes an empty map rather than null.
        /// </summary>
        public void UpdateSyntheticLocationIdsToNodeGroupIdsDictionary()
        {
            var dictionaryTemp = new Dictionary<short, HashSet<long>>();

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (var kv in _dictionary)
                    {
                        var groupId = kv.Key;
                        var group = kv.Value;
                        var nodeIds = group.NodeIds;
                        // SafeCount treats a null NodeIds as zero, so groups without nodes are
                        // skipped.
                        if (ObjectUtility.SafeCount(nodeIds) > 0)
                        {
                            foreach (var nodeId in nodeIds)
                            {
                                if (!dictionaryTemp.TryGetValue(nodeId, out var nodeGroupIds))
                                {
                                    dictionaryTemp[nodeId] = nodeGroupIds = new HashSet<long>();
                                }

                                // The set ignores a group key seen twice for the same node.
                                nodeGroupIds.Add(groupId);
                            }
                        }
                    }
                }
            }

            lock (_lockSyntheticLocationIdsToNodeGroupIdsDictionary)
            {
                _dictionarySyntheticLocationIdsToNodeGroupIds = dictionaryTemp;
            }
        }

        /// <summary>
        /// Re-resolves synthetic location ids for every group currently in the dictionary. Unlike
        /// the other callers it continues when the location list is empty, so groups whose items
        /// are not all synthetic locations then get an empty id set.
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
                    foreach (var syntheticLocationGroup in _dictionary.Values)
                    {
                        // Populate DictionarySyntheticLocationIds for this group, depending upon what targets we have.
                        PopulateSyntheticLocationIdsForGroup(listFeederSyntheticLocations, syntheticLocationGroup);
                    }
                }
            }
        }

        private void PopulateSyntheticLocationIdsForGroup(
            List<FeederSyntheticLocation> listFeederSyntheticLocations,
            FeederSyntheticLocationGroup feederSyntheticLocationGroup)
        {
            // Ensure we have group items to examine
            if (feederSyntheticLocationGroup.CountGroupItems == 0)
                return;

            // The sorted dictionary keeps ids in order and collapses an id matched by several
            // items into one entry.
            SortedDictionary<short, bool> dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();

            // If all the group items are currently only nodes, then we can speed things up 
            // by not iterating through the FeederSyntheticLocation list.
            if (FeederSyntheticLocationJob.Instance != null && feederSyntheticLocationGroup.ListGroupItems.All(
                g => g.Item1 == AvailableObjectType.SyntheticLocation))
            {
                // Aggregate the node list
                foreach (var node in feederSyntheticLocationGroup.ListGroupItems)
                {
                    var syntheticLocationObjectType = node.Item1;
                    var syntheticLocationId = node.Item2;
                    var feederSyntheticLocation = FeederSyntheticLocationJob.Instance[(short)syntheticLocationId];
                    // Skips ids with no known synthetic location and locations whose network type
                    // the group does not accept.
                    if (feederSyntheticLocation == null
                        || !feederSyntheticLocationGroup.IsNetworkTypeMatch((AvailableSyntheticNetworkType)(feederSyntheticLocation.SyntheticNetworkTypeId)))
                    {
                        continue;
                    }
                    dictionarySyntheticLocationIds[feederSyntheticLocation.Id] = true;
                }
            }
            else if (listFeederSyntheticLocations?.Count > 0)
            {
                foreach (var feederSyntheticLocation in listFeederSyntheticLocations)
                {
                    // The comparison with true also skips null entries and locations whose
                    // IsActive is null.
                    if (feederSyntheticLocation?.IsActive != true
                        || !feederSyntheticLocationGroup.IsNetworkTypeMatch((AvailableSyntheticNetworkType)(feederSyntheticLocation.SyntheticNetworkTypeId)))
                    {
                        continue;
                    }

                    var feederSyntheticLocationCountryId = feederSyntheticLocation.CountryId;
                    var feederSyntheticLocationContinentId = feederSyntheticLocation.ContinentId;
                    var feederSyntheticLocationGeographyCityId = feederSyntheticLocation.GeographyCityId;

                    if (feederSyntheticLocationGroup.ListGroupItems.Any(feederSyntheticLocationGroupItem =>
                            ((feederSyntheticLocationGroupItem.Item1 == AvailableObjectType.Country &&
                              feederSyntheticLocationGroupItem.Item2 == feederSyntheticLocationCountryId) ||
                             (feederSyntheticLocationGroupItem.Item1 == AvailableObjectType.Continent &&
                              feederSyntheticLocationGroupItem.Item2 == feederSyntheticLocationContinentId) ||
                             (feederSyntheticLocationGroupItem.Item1 ==
                              AvailableObjectType.GeographyCity &&
                              feederSyntheticLocationGroupItem.Item2 == feederSyntheticLocationGeographyCityId) ||
                             (feederSyntheticLocationGroupItem.Item1 == AvailableObjectType.SyntheticLocation &&
                              feederSyntheticLocationGroupItem.Item2 == feederSyntheticLocation.Id))))
                    {
                        dictionarySyntheticLocationIds[feederSyntheticLocation.Id] = true;
                    }
                }
            }
            // Always replaces the group's set on this path, even with an empty one, so stale ids
            // from an earlier resolution do not remain.
            feederSyntheticLocationGroup.DictionarySyntheticLocationIds = dictionarySyntheticLocationIds;
        }

        /// <summary>
        /// Resolves ids for the groups just loaded into _list during a full reload. It returns
        /// early when the list is empty or no synthetic locations are available.
        /// </summary>
        private void ResolveSyntheticLocationGroupUpdate()
        {
            if ((_list?.Count ?? 0) == 0)
                return;

            var listFeederSyntheticLocations = FeederSyntheticLocationJob.Instance?.GetDictionaryValuesList();
            if (listFeederSyntheticLocations == null || listFeederSyntheticLocations.Count == 0)
                return;

            lock (_lockDictionary)
            {
                foreach (var feederSyntheticLocationGroup in _list)
                {
                    PopulateSyntheticLocationIdsForGroup(listFeederSyntheticLocations, feederSyntheticLocationGroup);
                }
            }
        }

        private void DoSyntheticLocationGroupItemQuery()
        {
            var ltInner = new LoggerTimer(Log);

            // Counted before filtering to active groups; this count decides below whether the
            // database query is restricted by group id.
            var listCount = _list.Count;

            var hawkContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var results = hawkContext.SyntheticLocationGroupItem;

            // Only active groups receive items; ToDictionary throws if two groups in the list
            // share an Id.
            var dictionaryFeeder = _list.Where(f => f.IsActive).ToDictionary(f => f.Id, f => f);
            if (dictionaryFeeder.Count == 0)
                return;

            var select = results.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active);
            // For lists no larger than MaxItemsForFullScan, the query is limited to the loaded
            // group ids. For larger lists all active items are read, and items of unknown groups
            // are dropped by the lookup below.
            if (listCount <= MaxItemsForFullScan)
            {
                var groupIds = dictionaryFeeder.Keys.ToList();
                select = select.Where(item => groupIds.Contains(item.SyntheticLocationGroupId));
            }

            FeederSyntheticLocationGroup feederSyntheticLocationGroup;
            foreach (var item in select)
            {
                // Items of groups not in the active set are skipped and not counted.
                if (dictionaryFeeder.TryGetValue(item.SyntheticLocationGroupId, out feederSyntheticLocationGroup))
                {
                    feederSyntheticLocationGroup.AddSyntheticLocationGroupItemObject(item.ObjectTypeId, item.ObjectId);
                    ltInner.Counter++;
                }
            }

            ltInner.Stop();
            return;
        }
    }
}
