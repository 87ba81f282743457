/*
 * Keeps one shared table of synthetic agent activity records, keyed by agent machine id, and
 * stores it in the cache directory through the DictionaryJob base. It also answers HTML monitor
 * queries about that table. Records come in one at a time through UpsertActivityData, or in
 * batches through Synchronize, which keeps the newer timestamp for each agent. Every scheduled run
 * and every sync then drops records whose machine the feeder machine job no longer knows, or whose
 * last activity is older than the configured maximum age, and rebuilds the index of machine ids
 * per synthetic location. Init must run once before Instance is non-null, and FeederMachineJob
 * must already exist when Initialize runs. Instance state is guarded by the base's
 * _lockDictionary, while the static age and frequency settings are written by the AddParameters
 * callbacks.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System;
using System.Collections.Generic;
using System.Linq;
using static MivoRia.Common.Core.Utility.DateTimeUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Singleton job that is also registered as a monitor query source, so the same lock-protected
    /// table serves both the scheduler and monitor requests.
    /// </summary>
    public class SyntheticAgentActivityJob : DictionaryJob<int, SyntheticAgentActivityData>, IMonitorQuery
    {
        public const string ClassName = "SyntheticAgentActivityJob";
        private const string ParameterAgentActivityDataMaxAgeHours = "SyntheticAgentActivityMaxAgeHours";
        private const string ParameterAgentDataMaxAgeHoursDescription = "Specifies the maximum age in hours synthetic agent activity data can be before it is eligible to be removed.";
        /// <summary>
        /// Bounds and default for the max-age setting; _activityDataAgeMaxHours starts at its
        /// DefaultInt until the config callback overwrites it.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterActivityDataMaxAgeHoursLimits = new ConfigParameterIntegerLimits(168, 1, 720);
        private const string ParameterAgentActivityDataCleanupFrequencySec = "SyntheticAgentActivityDataCleanupFrequencySec";
        private static readonly string ParameterAgentActivityDataCleanupFrequencySecDescription = "Specifies the frequency of stale agent activity data cleanup. " + "\nData is considered stale if the last activity date of the data is older than the value specified by '" + ParameterAgentActivityDataMaxAgeHours + "'.";
        private static readonly ConfigParameterIntegerLimits ParameterAgentActivityDataCleanupFrequencySecLimits = new ConfigParameterIntegerLimits(300, 60, 3600);

        public const string MonitorParameterGroupby = "groupby";
        public const string MonitorParameterMachine = "machine";
        public const string MonitorParameterLocation = "location";

        private const string Filename = "synthetic_agent_activity_data.dat.gz";
        
        /// <summary>
        /// Guards singleton creation and run-frequency changes, so a frequency update cannot race
        /// with Init building the instance.
        /// </summary>
        private static object _lockInstance = new object();
        private static SyntheticAgentActivityJob _instance;
        /// <summary>
        /// Static, so IsActivityDataTooOld and the config callbacks can use it before any instance
        /// exists.
        /// </summary>
        private static int _activityDataAgeMaxHours = ParameterActivityDataMaxAgeHoursLimits.DefaultInt;
        private static int _runFreqSec = ParameterAgentActivityDataCleanupFrequencySecLimits.DefaultInt;
        /// <summary>
        /// DateTime.MinValue means no Synchronize has happened since start or since the last Clear;
        /// it is shown as-is in the monitor summary.
        /// </summary>
        private DateTime _lastSyncUtc = DateTime.MinValue;
        private ScheduleServerFeederMachineJob _machineJob = null;
        /// <summary>
        /// Derived index from synthetic location id to the agent machine ids currently in the
        /// table. GroupMachineIdsBySyntheticLocation rebuilds it from scratch, and
        /// UpsertActivityData only adds to it.
        /// </summary>
        private Dictionary<short, HashSet<int>> _machineIdsBySyntheticLocation;

        /// <summary>
        /// Only Init calls this, inside _lockInstance. Copying the static _runFreqSec means a
        /// frequency configured before Init still takes effect.
        /// </summary>
        private SyntheticAgentActivityJob() : base(Filename, FileUtility.DirectoryCache)
        {
            RunFrequencySec = _runFreqSec;
            _machineIdsBySyntheticLocation = new Dictionary<short, HashSet<int>>();
        }

        public static SyntheticAgentActivityJob Instance { get { return _instance; } }
        public string MonitorName => "synthetic-agent-activity";
        public string MonitorDescription => "Displays the population-wide synchronized activity data of synthetic agents grouped by machine.\nSet 'groupby' to 'location' to group results by location.\nSet 'groupby' to 'machine' to group results by machine.\nSet 'machine' to a machine id to see results for a specific machine.\nSet 'location' to a synthetic location id to see results for a synthetic location.";

        /// <summary>
        /// Creates the instance and registers it with MonitorQuerySingleton. A second call throws
        /// SingletonAlreadyInitializedException instead of returning the existing instance.
        /// </summary>
        public static SyntheticAgentActivityJob Init()
        {
            lock (_lockInstance)
            {
                if (_instance == null)
                {
                    _instance = new SyntheticAgentActivityJob();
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
        /// Registers the max-age and cleanup-frequency settings; their callbacks write the static
        /// fields above.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            // Hours that a given synthetic agent activity data is alive/active
            parameters.Add(new IntConfigParameter(ParameterAgentActivityDataMaxAgeHours
                                                 ,ParameterAgentDataMaxAgeHoursDescription
                                                 ,ParameterActivityDataMaxAgeHoursLimits
                                                 ,val => _activityDataAgeMaxHours = val));

            // Frequency of checking for dead synthetic agent activity data
            parameters.Add(new IntConfigParameter(ParameterAgentActivityDataCleanupFrequencySec
                                                 ,ParameterAgentActivityDataCleanupFrequencySecDescription
                                                 ,ParameterAgentActivityDataCleanupFrequencySecLimits
                                                 ,delegate(int val)
                                                  {
                                                    // Taking the same lock as Init means a new value is
                                                    // either read by the constructor through _runFreqSec
                                                    // or pushed onto the existing instance, never lost
                                                    // between the two.
                                                    lock (_lockInstance)
                                                    {
                                                      _runFreqSec = val;
                                                      if (_instance != null)
                                                        _instance.RunFrequencySec = _runFreqSec;
                                                    }
                                                  }));
        }

        private static bool IsActivityDataTooOld(SyntheticAgentActivityData activityData, DateTime utcNow)
        {
            // The boundary counts as too old. For example, with a maximum of 168 hours, a record
            // last active exactly 168 hours ago is removed. A timestamp in the future gives
            // negative hours and is kept.
            return (utcNow - activityData.LastActivityDateUtc).TotalHours >= _activityDataAgeMaxHours;
        }

        /// <summary>
        /// Snapshot copy taken under the lock, so callers can iterate it freely. Returns null, not
        /// an empty list, when the table is empty.
        /// </summary>
        public List<SyntheticAgentActivityData> ListAgentActivityData
        {
            get
            {
                List<SyntheticAgentActivityData> list = null;
                lock (_lockDictionary)
                {
                    int count = Count;
                    if (count > 0)
                    {
                        list = new List<SyntheticAgentActivityData>(count);
                        foreach (var activityData in _dictionaryData.Values)
                            list.Add(activityData);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// A direct cast is used, so a feeder machine job of a different type throws
        /// InvalidCastException, and a missing one throws SingletonNotInitializedException.
        /// _machineJob is set before base initialization because every cleanup and grouping step
        /// looks machines up through it.
        /// </summary>
        protected override void Initialize()
        {
            _machineJob = (ScheduleServerFeederMachineJob)FeederMachineJob.Instance;
            if (_machineJob == null)
                throw new SingletonNotInitializedException();
            base.Initialize();
        }

        public override bool DoWork() { return DoWork(true); }

        /// <summary>
        /// Passing false skips the base class's persistence step and runs only cleanup and
        /// regrouping. Either way it returns true.
        /// </summary>
        public bool DoWork(bool doReadWrite)
        {
            if (IsFirstIteration)  //first iteration: read from disk, and then clean leftovers and merge (this is for pool recycle)
            {
                if (doReadWrite)
                    base.DoWork();
                RemoveExpiredActivityData();
                GroupMachineIdsBySyntheticLocation();
            }
            else   //not the first iteration: clean leftovers, do work (read and merge), then write to disk (pool recycle support)
            {
                RemoveExpiredActivityData();
                GroupMachineIdsBySyntheticLocation();
                if (doReadWrite)
                    base.DoWork();
            }
            return true;
        }

        /// <summary>
        /// Parameters are checked in priority order: machine, then location, then groupby=location.
        /// A value that does not parse as a number falls through to the next check. For example,
        /// {machine:"abc", groupby:"location"} gives the location-grouped view, and null or empty
        /// parameters give the machine list.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            if (parameters != null)
            {
                if (parameters.TryGetValue(MonitorParameterMachine, out var machineIdString) && int.TryParse(machineIdString, out var machineId))
                    return GetMachineMonitorResults(machineId);

                if (parameters.TryGetValue(MonitorParameterLocation, out var locationIdString) && short.TryParse(locationIdString, out var locationId))
                    return GetSyntheticLocationMonitorResults(locationId);

                if (parameters.TryGetValue(MonitorParameterGroupby, out var groupBy) && groupBy == MonitorParameterLocation)
                    return GetMonitorResultsGroupedBySyntheticLocation();
            }
            return GetMonitorResultsGroupedByMachine();
        }

        /// <summary>
        /// Resets the sync time and the location index under the same lock, so readers never see
        /// records cleared while the index still lists them.
        /// </summary>
        public override void Clear()
        {
            lock (_lockDictionary)
            {
                base.Clear();
                _lastSyncUtc = DateTime.MinValue;
                _machineIdsBySyntheticLocation.Clear();
            }
        }

        /// <summary>
        /// Counts distinct agent machine ids in the index for that location; an unknown location
        /// gives 0. Agents added through UpsertActivityData are counted at once, before the next
        /// full regroup.
        /// </summary>
        public int GetCountActiveAgentsInSyntheticLocation(short syntheticLocationId)
        {
            var count = 0;
            lock (_lockDictionary)
            {
                if (_machineIdsBySyntheticLocation.TryGetValue(syntheticLocationId, out var machineIds))
                    count = machineIds.Count;
            }
            return count;
        }

        /// <summary>
        /// Merge first, so new records are counted, then expire and regroup so the index matches
        /// the merged table. Expiry uses the current clock, not utcNow. Returns how many records
        /// were inserted or replaced; countDuplicates is increased for records identical to stored
        /// ones. The nested locks in the called methods are fine because C# lock is re-entrant.
        /// </summary>
        public int Synchronize(List<SyntheticAgentActivityData> listActivityData, DateTime utcNow, ref int countDuplicates)
        {
            lock (_lockDictionary)
            {
                _lastSyncUtc = utcNow;
                MergeActivityData(listActivityData, utcNow, out var updates, ref countDuplicates);
                RemoveExpiredActivityData();
                GroupMachineIdsBySyntheticLocation();
                return updates;
            }
        }

        /// <summary>
        /// Agent machines the feeder machine job does not know are ignored. The location index is
        /// only added to here, so if a machine's location changes, its old entry stays until the
        /// next regroup.
        /// </summary>
        public void UpsertActivityData(int agentMachineId, int schedulerMachineId, DateTime lastActivityDate)
        {
            lock (_lockDictionary)
            {
                var machine = _machineJob[agentMachineId];
                if (machine != null)
                {
                    if (_dictionaryData != null && _dictionaryData.TryGetValue(agentMachineId, out var data))
                    {
                        data.LastContactedSchedulerMachineId = schedulerMachineId; //the scheduler has responded
                        data.LastActivityDateUtc = lastActivityDate;
                    }
                    else
                        Add(new SyntheticAgentActivityData { AgentMachineId = agentMachineId, LastContactedSchedulerMachineId = schedulerMachineId, LastActivityDateUtc = lastActivityDate });
                    AddToSyntheticLocationGrouping(machine.SyntheticLocationId, agentMachineId);
                }
            }
        }

        /// <summary>
        /// Incoming records already past the maximum age are skipped. A record equal to the stored
        /// one counts as a duplicate. A different record replaces the stored one only if its
        /// LastActivityDateUtc is later: stored 10:00 and incoming 10:05 gives a replacement and
        /// updates=1, while incoming 09:55 is ignored. The incoming object itself is stored in the
        /// table.
        /// </summary>
        private void MergeActivityData(List<SyntheticAgentActivityData> listActivityData,
                                       DateTime utcNow,
                                       out int updates,
                                       ref int countDuplicates)
        {
            lock (_lockDictionary)
            {
                updates = 0;
                var count = listActivityData?.Count ?? 0;
                // The table may still be null if nothing was ever loaded; it is created at
                // 2*count+1 capacity only when there is something to insert.
                if ((_dictionaryData == null) && (count > 0))
                    _dictionaryData = new Dictionary<int, SyntheticAgentActivityData>(2 * count + 1);
                for (var i = 0; i < count; i++)
                {
                    var otherActivityData = listActivityData[i];

                    if (IsActivityDataTooOld(otherActivityData, utcNow))
                        continue;

                    var otherAgentMachineId = otherActivityData.AgentMachineId;
                    if (_dictionaryData.TryGetValue(otherAgentMachineId, out var thisActivityData))
                    {
                        if (thisActivityData.Equals(otherActivityData))
                            countDuplicates++;
                        else if (thisActivityData.LastActivityDateUtc < otherActivityData.LastActivityDateUtc)
                        {
                            _dictionaryData[otherAgentMachineId] = otherActivityData;
                            updates++;
                        }
                    }
                    else
                    {
                        _dictionaryData[otherAgentMachineId] = otherActivityData;
                        updates++;
                    }
                }
            }
        }

        private void GroupMachineIdsBySyntheticLocation()
        {
            lock (_lockDictionary)
            {
                // Rebuilt from scratch so that agents removed from the table also disappear from
                // the index.
                _machineIdsBySyntheticLocation.Clear();
                var count = Count;
                if (count > 0)
                {
                    // Unknown machines are collected and removed after the loop, because removing
                    // from a Dictionary while enumerating it throws.
                    var removeList = new List<int>(count);
                    foreach (var activityData in _dictionaryData.Values)
                    {
                        var machineId = activityData.AgentMachineId;
                        var machine = _machineJob[machineId];
                        if (machine != null)
                            AddToSyntheticLocationGrouping(machine.SyntheticLocationId, machineId);
                        else
                            removeList.Add(machineId);
                    }
                    count = removeList.Count;
                    for (var i = 0; i < count; i++)
                        _dictionaryData.Remove(removeList[i]);
                }
            }
        }

        private void AddToSyntheticLocationGrouping(short syntheticLocationId, int machineId)
        {
            // Each location's set is created on first use; a HashSet keeps a machine from being
            // counted twice.
            if (!_machineIdsBySyntheticLocation.TryGetValue(syntheticLocationId, out var machineIds))
                _machineIdsBySyntheticLocation[syntheticLocationId] = machineIds = new HashSet<int>();
            machineIds.Add(machineId);
        }

        /// <summary>
        /// Builds a filtered copy and swaps it in, instead of removing entries during enumeration.
        /// The location index is not touched here, so callers regroup afterwards.
        /// </summary>
        private void RemoveExpiredActivityData()
        {
            lock (_lockDictionary)
            {
                var count = Count;
                if (count > 0)
                {
                    var utcNow = DateTime.UtcNow;
                    var dictionaryFiltered = new Dictionary<int, SyntheticAgentActivityData>(2 * count + 1);
                    foreach (var kvp in _dictionaryData)
                    {
                        var activityData = kvp.Value;
                        var machine = _machineJob[activityData.AgentMachineId];
                        // A machine missing from the feeder machine job means it was deleted, so
                        // its record is dropped whatever its age.
                        var isKeep = machine != null; // removes deleted machine
                        if (isKeep)
                        {
                            if (!IsActivityDataTooOld(activityData, utcNow))
                                dictionaryFiltered.Add(kvp.Key,  activityData);
                        }
                    }
                    _dictionaryData = dictionaryFiltered;
                }
            }
        }

        /// <summary>
        /// Writes a summary table with record count and last sync time, then one row per agent with
        /// a link that re-queries this monitor with the machine parameter.
        /// </summary>
        private string GetMonitorResultsGroupedByMachine()
        {
            var writer = new HtmlWriter();
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.HTML, $"{MonitorName}:{MonitorParameterGroupby}={MonitorParameterMachine}"));
            lock (_lockDictionary)
            {
                var totalCount = Count;
                writer.Table()
                      .TableKeyValueHeader()
                      .TableKeyValueRecord("Count", totalCount)
                      .TableKeyValueRecord("Last-Sync (UTC)", DateTimeUtility.GetString(_lastSyncUtc, Format.DateTimeSortableExtendedWithBreakMilliseconds))
                      .TableEnd();
                if (totalCount > 0)
                {
                    writer.Hr().Table().Tr().Th("Machine-ID").Th("Name").TrEnd();
                    foreach (var activityData in _dictionaryData.Values)
                    {
                        var machineId = activityData.AgentMachineId;
                        // An agent whose machine cannot be found is shown with an empty name.
                        var machineName = _machineJob[machineId]?.Name ?? string.Empty;

                        writer.Tr()
                              .Td().Anchor($"./query?name={MonitorName}&parameters={MonitorParameterMachine},{machineId}", machineId).TdEnd()
                              .Td(machineName);
                    }
                    writer.TableEnd();
                }
            }
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// The count shown is the number of synthetic locations, not agents. Each row links to the
        /// location query and shows that location's agent count from the index.
        /// </summary>
        private string GetMonitorResultsGroupedBySyntheticLocation()
        {
            var writer = new HtmlWriter();
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.HTML, $"{MonitorName}:{MonitorParameterGroupby}={MonitorParameterLocation}"));
            lock (_lockDictionary)
            {
                var countSyntheticLocations = _machineIdsBySyntheticLocation.Count;
                writer.Table()
                      .TableKeyValueHeader()
                      .TableKeyValueRecord("Count", countSyntheticLocations)
                      .TableKeyValueRecord("Last-Sync (UTC)", DateTimeUtility.GetString(_lastSyncUtc, Format.DateTimeSortableExtendedWithBreakMilliseconds))
                      .TableEnd();
                if (countSyntheticLocations > 0)
                {
                    writer.Hr().Table().Tr().Th("Synthetic-Location-ID").Th("Name").Th("Count-Recent-Agents").TrEnd();
                    foreach (var kvp in _machineIdsBySyntheticLocation)
                    {
                        var syntheticLocationId = kvp.Key;
                        // Name is empty when the synthetic location job is not initialized or does
                        // not know the id.
                        var syntheticLocationName = FeederSyntheticLocationJob.Instance?[syntheticLocationId]?.Name ?? string.Empty;

                        writer.Tr()
                              .Td().Anchor($"./query?name={MonitorName}&parameters={MonitorParameterLocation},{syntheticLocationId}", syntheticLocationId).TdEnd()
                              .Td(syntheticLocationName)
                              .Td(kvp.Value.Count);
                    }
                    writer.TableEnd();
                }
            }
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// An unknown location falls back to the grouped view. Otherwise the records are copied
        /// under the lock, then sorted with SyntheticAgentActivityData's default ordering and
        /// filtered to the location's machine ids outside the lock.
        /// </summary>
        private string GetSyntheticLocationMonitorResults(short syntheticLocationId)
        {
            List<SyntheticAgentActivityData> datas;
            HashSet<int> machineIds;
            lock (_lockDictionary)
            {
                if (!_machineIdsBySyntheticLocation.TryGetValue(syntheticLocationId, out machineIds))
                    return GetMonitorResultsGroupedBySyntheticLocation();
                datas = _dictionaryData.Values.ToList();
            }
            datas.Sort();

            var writer = new HtmlWriter();
            var monitorFormat = MonitorFormat.HTML;
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, $"{MonitorName}:{MonitorParameterLocation}={syntheticLocationId}"));
            var count = datas.Count;
            var datasSyntheticLocation = new List<SyntheticAgentActivityData>(count);
            for (var i = 0; i < count; i++)
            {
                var data = datas[i];
                if (machineIds.Contains(data.AgentMachineId))
                    datasSyntheticLocation.Add(data);
            }
            var countSyntheticLocation = datasSyntheticLocation.Count;
            writer.Table()
                  .TableKeyValueHeader()
                  .TableKeyValueRecord("Count", countSyntheticLocation);
            // The pivoted detail table is written only when at least one agent matched, so an
            // empty location shows just Count=0.
            if (0 < countSyntheticLocation)
                writer.TableKeyValueRecord("Matching Agents", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(monitorFormat, datasSyntheticLocation));
            writer.TableEnd();
            writer.BodyEndHtmlEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Uses the base indexer; a machine id with no record falls back to the full machine list.
        /// </summary>
        private string GetMachineMonitorResults(int machineId)
        {
            var data = this[machineId];
            if (data == null)
                return GetMonitorResultsGroupedByMachine();

            var writer = new HtmlWriter();
            var monitorFormat = MonitorFormat.HTML;
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(monitorFormat, $"{MonitorName}:{MonitorParameterMachine}={machineId}"))
                  .Append(data.GetMonitorContent(monitorFormat))
                  .BodyEndHtmlEnd();
            return writer.ToString();
        }
    }
}
