/*
 * Specializes the feeder machine job for schedule servers. After a successful read of the machine
 * table, or after a test injects one, UpdateCache rebuilds lookup maps by name, synthetic
 * population and synthetic location, and publishes each one by swapping the whole reference.
 * Readers copy a field once and keep using that snapshot. GetSiblingMachines is the failover entry
 * point: it consumes the shared new-data flag under the feeder lock, gathers schedule servers from
 * this machine's population and from related backup populations, and passes each list to
 * DetermineSiblingMachineIndexes to find where this machine sits.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

/*
Core failover functions:
1. Machines are stored in a list from the database.
2. Each machine has the Synthetic ID from the database.
3. Each synethtic population has a backup population.
*/

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class ScheduleServerFeederMachineJob : FeederMachineJob
    { // ScheduleServerFeederMachineJob
        public new const string ClassName = "ScheduleServerFeederMachineJob";

        // Internal Cache
        private Dictionary<short, List<FeederMachine>> _dictionarySyntheticPopulationToMachines;
        /// <summary>
        /// Keys are nonzero synthetic location ids, negative ones included; values hold the ids of
        /// every machine at that location, whatever its application types. Null until a cache build
        /// finds a nonempty machine table.
        /// </summary>
        private Dictionary<short, List<int>> _dictionarySyntheticLocationToAgentMachineIds;
        /// <summary>
        /// Maps machine name to dictionary key; when two machines share a name, the one enumerated
        /// last wins.
        /// </summary>
        private Dictionary<string, int> _dictionaryNameToId;
        /// <summary>
        /// Holds every machine that carries the ScheduleServer application type, in dictionary
        /// enumeration order, including those with no population.
        /// </summary>
        private List<FeederMachine> _listScheduleServerMachinesAll;

        /// <summary>
        /// Null when the shared singleton was created as another FeederMachineJob type or has not
        /// been created yet.
        /// </summary>
        public static ScheduleServerFeederMachineJob InstanceScheduleServer
        {
            get
            {
                return Instance as ScheduleServerFeederMachineJob;
            }
        }

        /// <summary>
        /// Reads the field once so that a concurrent cache swap cannot change the list between the
        /// null check and Count.
        /// </summary>
        public int CountScheduleServerMachines
        {
            get
            {
                List<FeederMachine> list = _listScheduleServerMachinesAll;
                return list?.Count ?? 0;
            }
        }//------------

        #region --- Constructors ---

        protected ScheduleServerFeederMachineJob() : base(false, false, AvailableApplicationType.ScheduleServer)
        {
        }

        /// <summary>
        /// Creates the schedule-server singleton and registers it with the monitor, using the base
        /// class's instance slot and lock; a second call throws instead of returning the existing
        /// instance.
        /// </summary>
        public static new FeederMachineJob Init()
        {
            lock (_lockFeederObject)
            {
                if (_instance is null)
                {
                    _instance = new ScheduleServerFeederMachineJob();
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
        /// Resets the shared slot so a test can call Init again.
        /// </summary>
        public static new void ClearInstanceForUnitTest()
        {
            lock (_lockFeederObject)
            {
                _instance = null;
            }
        }

        #endregion


        /// <summary>
        /// Sorts the list in place with FeederMachine's own ordering, removes this machine, and
        /// reports where it was and where the siblings after it start. Lists with fewer than two
        /// entries are left alone, so both indexes keep the caller's -1. Example: if the sorted ids
        /// are 3, 5, 7 and machineId is 5, indexSelf becomes 1, the list becomes 3, 7 and
        /// indexStartSiblings is 1; with machineId 7, indexSelf is 2 and no larger id remains, so
        /// indexStartSiblings wraps to 0.
        /// </summary>
        private static void DetermineSiblingMachineIndexes(List<FeederMachine> listSiblingMachines, int machineId,
            ref int indexSelf, ref int indexStartSiblings)
        {
            int length = listSiblingMachines?.Count ?? 0;

            if (1 < length)
            {
                listSiblingMachines.Sort();

                int index = 0;
                FeederMachine machine;

                for (; index < length; index++)
                {
                    machine = listSiblingMachines[index];
                    if (machine.Id == machineId)
                    {
                        listSiblingMachines.RemoveAt(index);
                        indexSelf = index;
                        break;
                    }
                }

                // The caller sets both indexes to -1 beforehand, which this test relies on; when
                // this machine was not found, indexStartSiblings stays -1.
                if (0 <= indexSelf)
                {
                    length = listSiblingMachines.Count;

                    for (index = 0; index < length; index++)
                    {
                        machine = listSiblingMachines[index];
                        if (machine.Id > machineId)
                        {
                            indexStartSiblings = index;
                            break;
                        }
                    }

                    if (-1 == indexStartSiblings)
                    {
                        indexStartSiblings = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the derived caches so tests see the same lookups as after a real read.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederMachine> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            UpdateCache();
        }//------------

        /// <summary>
        /// Caches are rebuilt only when the base read reports a load; otherwise the previous
        /// snapshot stays in place.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool loaded = base.DoWorkReading();

            if (loaded)
            {
                UpdateCache();
            }

            return loaded;
        }//------------

        /// <summary>
        /// Appends the sizes of the four caches to the base monitor table; a cache that was never
        /// built shows 0.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {// string

            HtmlWriter html = new HtmlWriter();

            html.Append(base.GetMonitorContentKeyValueRecords(format));

            html.TableKeyValueRecord("Count-Machine-Names-To-ID", _dictionaryNameToId?.Count ?? 0);
            html.TableKeyValueRecord("Count-Schedule-Machines-All", _listScheduleServerMachinesAll?.Count ?? 0);
            html.TableKeyValueRecord("Count-Synthetic-Locations-To-Agent-Machine-IDs", _dictionarySyntheticLocationToAgentMachineIds?.Count ?? 0);
            html.TableKeyValueRecord("Count-Synthetic-Populations-To-Machines", _dictionarySyntheticPopulationToMachines?.Count ?? 0);

            return html.ToString();
        }//------------

        /// <summary>
        /// Returns 0 when the name is unknown or the cache has not been built.
        /// </summary>
        public int GetMachineIdFromName(string name)
        {
            int id = 0;

            var dictionary = _dictionaryNameToId;
            dictionary?.TryGetValue(name, out id);

            return id;
        }//------------

        /// <summary>
        /// Returns the cached list itself, not a copy. Returns null for an unknown or non-positive
        /// population id, or before the first build.
        /// </summary>
        public List<FeederMachine> GetScheduleMachinesBySyntheticPopulation(short syntheticPopulationId)
        {
            List<FeederMachine> list = null;

            var dictionary = _dictionarySyntheticPopulationToMachines;
            dictionary?.TryGetValue(syntheticPopulationId, out list);

            return list;
        }

        /// <summary>
        /// Returns true only when fresh data was consumed or forceRefresh is set; on false every
        /// ref argument is left untouched, so the caller keeps its previous lists. On true the
        /// indexes are reset to -1 and each list is replaced, or set to null when this machine is
        /// absent from it. That null also covers a one-entry machine table and a missing machine or
        /// population id.
        /// </summary>
        public bool GetSiblingMachines(ref int indexSelf, ref int indexStartSiblings, ref List<FeederMachine> listSiblingMachines, 
            ref int indexSelfSamePopOnly, ref int indexStartSiblingsSamePopOnly, ref List<FeederMachine> listSiblingMachinesSamePopOnly,
            bool forceRefresh)
        {

            bool newData = false;
            bool checkPopulation;
            FeederSyntheticPopulationJob populationJob = FeederSyntheticPopulationJob.Instance;
            FeederSyntheticPopulation population;
            FeederMachine machine;
            int countMachines = CountDictionary;
            int machineId = 0;
            short populationId;
            short populationIdSelf = 0;
            short populationIdBackup = 0;

            // Copying the identity and clearing _hasNewData inside one lock means each update is
            // consumed by only one caller.
            lock (_lockFeederObject)
            {
                newData = _hasNewData | forceRefresh;
                if (newData)
                {
                    machineId = _machineId;
                    populationIdSelf = _syntheticPopulationId;
                    populationIdBackup = _syntheticPopulationIdBackup;
                    _hasNewData = false;
                }
            }

            if (newData)
            {
                indexSelf = -1;
                indexSelfSamePopOnly = -1;
                indexStartSiblings = -1;
                indexStartSiblingsSamePopOnly = -1;

                // Requires more than one machine overall and positive ids for this machine and its
                // population; otherwise both lists end up null.
                if (1 < countMachines && 0 < populationIdSelf && 0 < machineId)
                {
                    listSiblingMachines = new List<FeederMachine>();
                    listSiblingMachinesSamePopOnly = new List<FeederMachine>();

                    lock (_lockDictionary)
                    {
                        // Only schedule servers with a nonzero population are considered. The
                        // broad list takes this population, its backup population, and any
                        // population whose BackupId is this one; the narrow list takes this
                        // population alone.
                        foreach (var pair in _dictionary)
                        {
                            machine = pair.Value;

                            if (machine.HasApplicationTypeId((short)AvailableApplicationType.ScheduleServer))
                            {
                                populationId = machine.SyntheticPopulationId;
                                if (0 != populationId)
                                {
                                    checkPopulation = (populationId == populationIdSelf);
                                    if (checkPopulation)
                                    {
                                        listSiblingMachinesSamePopOnly.Add(machine);
                                    }
                                    else
                                    {
                                        checkPopulation = (populationId == populationIdBackup);
                                        if (!checkPopulation)
                                        {
                                            // An unknown population yields null, and a null
                                            // BackupId never equals the positive own id, so such
                                            // machines are skipped.
                                            population = populationJob?[populationId];
                                            checkPopulation = (population?.BackupId == populationIdSelf);
                                        }
                                    }

                                    if (checkPopulation)
                                    {
                                        listSiblingMachines.Add(machine);
                                    }
                                }
                            }
                        }
                    }

                    // Each call sorts its list and removes this machine, so both returned lists
                    // exclude self.
                    DetermineSiblingMachineIndexes(listSiblingMachines, machineId, ref indexSelf, ref indexStartSiblings);
                    DetermineSiblingMachineIndexes(listSiblingMachinesSamePopOnly, machineId, ref indexSelfSamePopOnly, ref indexStartSiblingsSamePopOnly);
                }

                if (-1 == indexSelf)
                {
                    listSiblingMachines = null;
                }

                if (-1 == indexSelfSamePopOnly)
                {
                    listSiblingMachinesSamePopOnly = null;
                }
            }

            return newData;
        }//------------

        /// <summary>
        /// Scans the schedule-server list in order and returns the population of the first machine
        /// whose internal or external address equals the given string; returns 0 when nothing
        /// matches or the list is empty.
        /// </summary>
        public short GetSyntheticPopulationByIpAddress(string ipAddress)
        {
            FeederMachine machine;
            var list = _listScheduleServerMachinesAll;
            int length = list?.Count ?? 0;

            if (0 < length)
            {
                for (int index = 0; index < length; index++)
                {
                    machine = list[index];
                    if (string.Equals(ipAddress, machine.IPAddress) || string.Equals(ipAddress, machine.IPAddressExternal))
                    {
                        return machine.SyntheticPopulationId;
                    }
                }
            }

            return 0;
        }//------------

        /// <summary>
        /// Builds all four caches into locals under the dictionary lock and assigns the fields only
        /// afterwards, so a reader never sees a half-filled map. An empty machine table sets every
        /// cache to null.
        /// </summary>
        private void UpdateCache()
        {
            FeederMachine machine;
            string name;
            int count;
            Dictionary<short, List<FeederMachine>> dictionaryPopulationToMachines = null;
            Dictionary<short, List<int>> dictionaryLocationToAgentMachineIds = null;
            Dictionary<string, int> dictionaryNameToId = null;
            List<FeederMachine> listScheduleServerMachinesAll = null;
            List<FeederMachine> listMachines;

            lock (_lockDictionary)
            {
                count = CountDictionary;
                if (0 < count)
                {
                    List<int> listAgents;
                    short population, location;
                    // Example: 500 machines give 250 buckets, while 100 machines give the floor of
                    // 101.
                    int capacity = System.Math.Max(101, count / 2);

                    dictionaryNameToId = new Dictionary<string, int>(count);
                    dictionaryLocationToAgentMachineIds = new Dictionary<short, List<int>>(capacity);
                    dictionaryPopulationToMachines = new Dictionary<short, List<FeederMachine>>();
                    // CountScheduleServerMachines still reports the previous build at this point,
                    // so it serves only as a capacity hint.
                    listScheduleServerMachinesAll = new List<FeederMachine>(CountScheduleServerMachines);

                    foreach (var pair in _dictionary)
                    {
                        machine = pair.Value;
                        name = machine.Name;
                        dictionaryNameToId[name] = pair.Key;

                        location = machine.SyntheticLocationId;
                        population = machine.SyntheticPopulationId;

                        if (machine.HasApplicationTypeId((short)AvailableApplicationType.ScheduleServer))
                        {
                            listScheduleServerMachinesAll.Add(machine);

                            // Schedule servers with a population of 0 or below stay in the full
                            // list but get no population entry.
                            if (0 < population)
                            {
                                if(!dictionaryPopulationToMachines.TryGetValue(population, out listMachines))
                                {
                                    listMachines = new List<FeederMachine>();
                                    dictionaryPopulationToMachines.Add(population, listMachines);
                                }

                                listMachines.Add(machine);
                            }
                        }

                        // Runs for every machine, not only schedule servers.
                        if(0 != location)
                        {
                            if (!dictionaryLocationToAgentMachineIds.TryGetValue(location, out listAgents))
                            {
                                listAgents = new List<int>();
                                dictionaryLocationToAgentMachineIds[location] = listAgents;
                            }

                            listAgents.Add(machine.Id);
                        }
                    }
                }
            }

            // Each field is replaced whole and never edited, so references already taken by
            // readers stay valid.
            _dictionaryNameToId = dictionaryNameToId;
            _dictionarySyntheticLocationToAgentMachineIds = dictionaryLocationToAgentMachineIds;
            _dictionarySyntheticPopulationToMachines = dictionaryPopulationToMachines;
            _listScheduleServerMachinesAll = listScheduleServerMachinesAll;
        }//------------

        // Unit Test use only
        public void SetScheduleServersForTest(List<FeederMachine> scheduleServers)
        {
            // Replaces only the schedule-server list; the other caches stay as they are, and the
            // next UpdateCache overwrites this one.
            _listScheduleServerMachinesAll = scheduleServers;
        }

        /// <summary>
        /// Returns the cached list instance, or null; its ids include machines of any application
        /// type.
        /// </summary>
        public List<int> GetAgentsInSyntheticLocation(short syntheticLocationId)
        {
            List<int> agents = null;

            _dictionarySyntheticLocationToAgentMachineIds?.TryGetValue(syntheticLocationId, out agents);

            return agents;
        }//------------

    } // ScheduleServerFeederMachineJob
} // Scheduler
