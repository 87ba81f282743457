/*
 * Extends the feeder machine job for schedule servers. After each successful read, or a unit-test
 * dictionary set, UpdateCache rebuilds four lookups from the machine dictionary: name to id, all
 * schedule-server machines, schedule servers by synthetic population, and machine ids by synthetic
 * location. UpdateCache fills local collections under the dictionary lock and then assigns the
 * fields. Readers copy a field reference once and then see either the old or the new collection.
 * GetSiblingMachines consumes a shared new-data flag and builds sorted sibling lists of schedule
 * servers related to this machine's population. Lookups return 0 or null when a cache is missing.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	public class ScheduleServerFeederMachineJob : FeederMachineJob
	{
		/// <summary>The class name of the job</summary>
		new public const string ClassName = "ScheduleServerFeederMachineJob";

		public static ScheduleServerFeederMachineJob InstanceScheduleServer
		{
			get => Instance as ScheduleServerFeederMachineJob;
		}

		/// <summary>
		/// Only schedule-server machines with a positive population id appear here.
		/// </summary>
		private Dictionary<short, List<FeederMachine>> _dictionarySyntheticPopulationToMachines;

		/// <summary>
		/// Holds ids of any machine with a nonzero location, not only schedule servers.
		/// </summary>
		private Dictionary<short, List<int>> _dictionarySyntheticLocationToAgentMachineIds;

		/// <summary>
		/// Machine name to dictionary key; with duplicate names the machine seen last wins.
		/// </summary>
		private Dictionary<string, int> _dictionaryNameToId;

		private List<FeederMachine> _listScheduleServerMachinesAll;
		public int CountScheduleServerMachines
		{
			get
			{
				var listScheduleServerMachines = _listScheduleServerMachinesAll;
				// Copied to a local so the count comes from one list even if UpdateCache replaces
				// the field.
				return listScheduleServerMachines?.Count ?? 0;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		protected ScheduleServerFeederMachineJob()
			: base(false, false, AvailableApplicationType.ScheduleServer)
		{
		}

		/// <summary>
		/// Initializes the Singleton.
		/// </summary>
		public static FeederMachineJob Init()
		{
			// locking the creation and assignment
			lock (_lockFeederObject)
			{
				// if the instance is null, we do not have an instance yet.  So go ahead and create that instance
				if (_instance == null)
				{
					_instance = new ScheduleServerFeederMachineJob();
					MonitorQuerySingleton.Instance.Add(_instance);
				}
				else// else its not null, throw an already initialized exception)
				{
					throw new SingletonAlreadyInitializedException(ClassName);
				}
			}
			// return the instance
			return _instance;
		}

		/// <summary>
		/// Drops the singleton so a test can call Init again without the already-initialized
		/// exception.
		/// </summary>
		public static void ClearInstanceForUnitTest()
		{
			lock (_lockFeederObject)
			{
				_instance = null;
			}
		}

		/// <summary>
		/// Sorts the list, removes this machine, and sets indexSelf to its position before removal.
		/// It then sets indexStartSiblings to the first remaining machine with a higher Id,
		/// wrapping to 0 when none is higher. Example: if sorting leaves ids 3,5,8 and machineId is
		/// 5, then indexSelf=1, the list becomes 3,8 and indexStartSiblings=1. With machineId 8,
		/// indexSelf=2 and indexStartSiblings wraps to 0.
		/// </summary>
		private static void DetermineSiblingMachineIndexes(List<FeederMachine> listSiblingMachines, int machineId, ref int indexSelf, ref int indexStartSiblings)
		{
			int countMachines = listSiblingMachines?.Count ?? 0;
			// With zero or one machine the indexes stay as passed; GetSiblingMachines passes -1,
			// so the list is later discarded.
			if (1 < countMachines)
			{
				listSiblingMachines.Sort();

				int i = 0;
				for (; i < countMachines; ++i)
				{
					FeederMachine machine = listSiblingMachines[i];
					if (machine.Id == machineId)
					{
						listSiblingMachines.RemoveAt(i);
						indexSelf = i;
						break;
					}
				}

				// If this machine is absent, indexStartSiblings is left untouched.
				if (0 > indexSelf)
					return;

				countMachines = listSiblingMachines.Count;

				i = 0;
				for (; i < countMachines; ++i)
				{
					FeederMachine machine = listSiblingMachines[i];
					if (machine.Id > machineId)
					{
						indexStartSiblings = i;
						break;
					}
				}

				if (-1 == indexStartSiblings)
					indexStartSiblings = 0;
			}
		}

		/// <summary>
		/// Sets the dictionary with new information.
		/// </summary>
		public override void SetDictionaryForUnitTest(Dictionary<int, FeederMachine> dictionary)
		{
			base.SetDictionaryForUnitTest(dictionary);

			// Rebuilds the derived lookups so tests see them consistent with the injected
			// dictionary.
			UpdateCache();
		}

		/// <summary>
		/// Write the DAT file from a connection pool, or read the DAT file into memory
		/// containing a dictionary of entity.  This method is called from the DoWork()
		/// method of the ThreadJob.
		/// </summary>
		/// <returns>
		/// return True DoWork should be called again after the RunFrequencySec has elapsed, or false if
		/// the DoWork should not be scheduled again (often used when first iteration data initialization failed).
		/// </returns>
		protected override bool DoWorkReading()
		{
			var result = base.DoWorkReading();

			// The lookups are rebuilt only after a successful read; on failure the previous caches
			// stay.
			if (result)
				UpdateCache();

			return result;
		}

		protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
		{
			var hw = new HtmlWriter();

			hw.Append(base.GetMonitorContentKeyValueRecords(format))
				.TableKeyValueRecord("Count-Machine-Names-To-ID", _dictionaryNameToId?.Count ?? 0)
				.TableKeyValueRecord("Count-Schedule-Machines-All", _listScheduleServerMachinesAll?.Count ?? 0)
				.TableKeyValueRecord("Count-Synthetic-Locations-To-Agent-Machine-IDs", _dictionarySyntheticLocationToAgentMachineIds?.Count ?? 0)
				.TableKeyValueRecord("Count-Synthetic-Populations-To-Machines", _dictionarySyntheticPopulationToMachines?.Count ?? 0);

			return hw.ToString();
		}

		public int GetMachineIdFromName(string name)
		{
			int id = default;
			// Returns 0 when the name is unknown or no cache exists yet.
			_dictionaryNameToId?.TryGetValue(name, out id);
			return id;
		}

		public List<FeederMachine> GetScheduleMachinesBySyntheticPopulation(short syntheticPopulationId)
		{
			List<FeederMachine> listSyntheticPopulationMachines = null;
			_dictionarySyntheticPopulationToMachines?.TryGetValue(syntheticPopulationId, out listSyntheticPopulationMachines);
			return listSyntheticPopulationMachines;
		}

		/// <summary>
		/// Returns the indexes to an internally sorted list of schedule server machines associated with the provided synthetic population, indicating the index of the specified machine and the start of all higher-ID schedule server machines.
		/// </summary>
		public bool GetSiblingMachines(
			ref int indexSelf,
			ref int indexStartSiblings,
			ref List<FeederMachine> listSiblingMachines,
			ref int indexSelfSamePopOnly,
			ref int indexStartSiblingsSamePopOnly,
			ref List<FeederMachine> listSiblingMachinesSamePopOnly,
			bool forceRefresh)
		{
			bool hasNewData = false;
			bool flag;
			var feederSyntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
			FeederSyntheticPopulation feederSyntheticPopulation;
			FeederMachine machine;
			int countMachines = CountDictionary;
			int machineId = 0;
			short syntheticPopulationId = default;
			short syntheticPopulationIdBackup = default;

			lock (_lockFeederObject)
			{
				// The flag is read and cleared under the feeder lock, so only one caller consumes
				// a given change unless forceRefresh is set. This machine's id and population ids
				// are snapshotted in the same step.
				hasNewData = _hasNewData || forceRefresh;

				if (hasNewData)
				{
					machineId = _machineId;
					syntheticPopulationId = _syntheticPopulationId;
					syntheticPopulationIdBackup = _syntheticPopulationIdBackup;
					_hasNewData = false;
				}
			}

			// Without new data the ref arguments are left untouched, so the caller keeps its
			// previous lists and indexes.
			if (hasNewData)
			{
				indexSelf = -1;
				indexSelfSamePopOnly = -1;
				indexStartSiblings = -1;
				indexStartSiblingsSamePopOnly = -1;

				// Needs at least two machines in the dictionary and positive population and
				// machine ids; otherwise all indexes stay -1 and both lists become null.
				if (1 < countMachines && 0 < syntheticPopulationId && 0 < machineId)
				{
					listSiblingMachines = new List<FeederMachine>();
					listSiblingMachinesSamePopOnly = new List<FeederMachine>();

					lock (_lockDictionary)
					{
						foreach (KeyValuePair<int, FeederMachine> kvp in _dictionary)
						{
							machine = kvp.Value;

							// NOTE: It is assumed to be "typical" for a schedule server machine to execute the application "schedule_server.exe".
							if (!machine.HasApplicationTypeId((short)AvailableApplicationType.ScheduleServer))
								continue;

							var s = machine.SyntheticPopulationId;
							if (s == 0)
								continue;

							// A machine in the same population goes into both lists. A machine
							// goes only into the full list if it is in our backup population, or
							// in a population whose BackupId is ours. Example: ours is 4 with
							// backup 9; a machine in 9, or in 7 whose BackupId is 4, joins the
							// full list only.
							flag = s == syntheticPopulationId;
							if (flag)
								listSiblingMachinesSamePopOnly.Add(machine);
							else
							{
								flag = s == syntheticPopulationIdBackup;
								if (!flag)
								{
									// Is this another pop's backup?
									feederSyntheticPopulation = feederSyntheticPopulationJob?[s];
									flag = feederSyntheticPopulation?.BackupId == syntheticPopulationId;
								}
							}
							if (flag)
								listSiblingMachines.Add(machine);
						}
					}

					// Ensure the lists are sorted and the indexes from the proper machine ID are specified.
					DetermineSiblingMachineIndexes(listSiblingMachines, machineId, ref indexSelf, ref indexStartSiblings);
					DetermineSiblingMachineIndexes(listSiblingMachinesSamePopOnly, machineId, ref indexSelfSamePopOnly, ref indexStartSiblingsSamePopOnly);
				}

				// A list that does not contain this machine is returned as null rather than as a
				// list without a self index.
				if (-1 == indexSelf) listSiblingMachines = null;
				if (-1 == indexSelfSamePopOnly) listSiblingMachinesSamePopOnly = null;
			}

			return hasNewData;
		}

		public short GetSyntheticPopulationByIpAddress(string ipAddress)
		{
			// Returns the population of the first schedule server whose internal or external
			// address equals ipAddress, or 0 if none matches.
			var listScheduleServerMachines = _listScheduleServerMachinesAll;
			int countMachines = listScheduleServerMachines?.Count ?? 0;
			if (0 < countMachines)
			{
				FeederMachine machine;
				for (int index = 0; index < countMachines; ++index)
				{
					machine = listScheduleServerMachines[index];
					if (string.Equals(ipAddress, machine.IPAddress) || string.Equals(ipAddress, machine.IPAddressExternal))
						return machine.SyntheticPopulationId;
				}
			}

			return 0;
		}

		private void UpdateCache()
		{
			Dictionary<short, List<FeederMachine>> dictionarySyntheticPopulationToMachines = null;
			Dictionary<short, List<int>> dictionarySyntheticLocationToAgentMachineIds = null;
			Dictionary<string, int> dictionaryNameToId = null;
			List<FeederMachine> listScheduleServerMachinesAll = null;

			lock (_lockDictionary)
			{
				int countMachines = CountDictionary;
				if (0 < countMachines)
				{
					const int CountMachinePerPopulationReasonableMax = 2;
					// Capacity assumes about two machines per location, with a floor of 101: 500
					// machines give 250, and 100 machines give 101.
					int capacity = Math.Max(101, countMachines / CountMachinePerPopulationReasonableMax);

					dictionaryNameToId = new(countMachines);
					dictionarySyntheticLocationToAgentMachineIds = new(capacity);
					dictionarySyntheticPopulationToMachines = new();
					// Uses the previous list's count as the capacity hint, which is 0 on the first
					// build.
					listScheduleServerMachinesAll = new(CountScheduleServerMachines);
					List<int> listMachineIds;
					List<FeederMachine> listMachines;
					short syntheticLocationId;
					short syntheticPopulationId;
					foreach (KeyValuePair<int, FeederMachine> kvp in _dictionary)
					{
						var machine = kvp.Value;
						var name = machine.Name;
						dictionaryNameToId[name] = kvp.Key;
						syntheticLocationId = machine.SyntheticLocationId;
						syntheticPopulationId = machine.SyntheticPopulationId;

						if (machine.HasApplicationTypeId((short)AvailableApplicationType.ScheduleServer))
						{
							listScheduleServerMachinesAll.Add(machine);
							if (0 < syntheticPopulationId)
							{
								if (!dictionarySyntheticPopulationToMachines.TryGetValue(syntheticPopulationId, out listMachines))
								{
									listMachines = new();
									dictionarySyntheticPopulationToMachines.Add(syntheticPopulationId, listMachines);
								}
								listMachines.Add(machine);
							}
						}

						if (syntheticLocationId != 0)
						{
							if (!dictionarySyntheticLocationToAgentMachineIds.TryGetValue(syntheticLocationId, out listMachineIds))
							{
								listMachineIds = new List<int>();
								dictionarySyntheticLocationToAgentMachineIds[syntheticLocationId] = listMachineIds;
							}
							listMachineIds.Add(machine.Id);
						}
					}
				}
			}

			// When the dictionary is empty all four caches become null, and the lookups return 0
			// or null.
			_dictionaryNameToId = dictionaryNameToId;
			_dictionarySyntheticLocationToAgentMachineIds = dictionarySyntheticLocationToAgentMachineIds;
			_dictionarySyntheticPopulationToMachines = dictionarySyntheticPopulationToMachines;
			_listScheduleServerMachinesAll = listScheduleServerMachinesAll;
		}

		public void SetScheduleServersForTest(List<FeederMachine> scheduleServers)
		{
			// Replaces only the schedule-server list; the other caches keep their current
			// contents.
			_listScheduleServerMachinesAll = scheduleServers;
		}

		public List<int> GetAgentsInSyntheticLocation(short syntheticLocationId)
		{
			List<int> machineIds = null;
			_dictionarySyntheticLocationToAgentMachineIds?.TryGetValue(syntheticLocationId, out machineIds);
			return machineIds;
		}
	}
}
