/*
 * Tracks which agent machines may execute tests for one synthetic location, and keeps that set
 * within the location's configured maximum. SetExecutingAgents takes the agents the machine job
 * lists for the location and drops executing IDs that are no longer listed. It sorts the listed
 * agents into buckets by executing state and by activity age from the agent activity job, then
 * removes or adds IDs through RemoveAgents and AddAgents in a fixed priority order. The set is
 * shared state guarded by _lockObject, and ExecutingAgentsMachineIds hands out a sorted copy that
 * serialization, equality and the monitor page use. The object also round-trips through binary,
 * byte-keyed and string-keyed JSON, and Randomize can fill it from random parameters.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Key is the synthetic location ID, and equality compares only that ID and the executing
    /// machine ID set.
    /// </summary>
    public class EnterpriseNodeExecutingAgents : BaseVersionedData, IEquatable<EnterpriseNodeExecutingAgents>, ICloneable, IRandomize, IJsonReaderWriterByteDictionary, IJsonReaderByteDictionary, IJsonWriterByteDictionary, IKey
    {
        public const string ClassName = "EnterpriseNodeExecutingAgents";
        public const byte CurrentVersionValue = 1;

        #region Jobs

        /// <summary>
        /// Init fills these from singleton instances; the casts throw if an instance is of another
        /// job type. SetExecutingAgents dereferences _machineJob and _agentActivityJob without null
        /// checks, so both must be set before it is called.
        /// </summary>
        private SyntheticAgentActivityJob _agentActivityJob;
        private ScheduleServerFeederSyntheticLocationJob _syntheticLocationJob;
        private ScheduleServerFeederMachineJob _machineJob;

        #endregion

        /// <summary>
        /// _executingAgentMachineIds is the live set of agents allowed to execute here; every read
        /// or write of it happens under _lockObject.
        /// </summary>
        private short _syntheticLocationId;
        private HashSet<int> _executingAgentMachineIds;

        #region Randomize

        public const string RandomizeVersionKey = "EnterpriseNodeExecutingAgents.Version";
        public const string RandomizeSyntheticLocationIdKey = "EnterpriseNodeExecutingAgents.SyntheticLocationId";
        public const string RandomizeCountExecutingAgentMachineIdsKey = "EnterpriseNodeExecutingAgents.CountExecutingAgentMachineIds";
        public const string RandomizeExecutingAgentMachineIdKey = "EnterpriseNodeExecutingAgents.ExecutingAgentMachineId";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        /// <summary>
        /// Randomize draws the location ID from this parameter and builds the machine ID list from
        /// the count and ID parameters below.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 1000);
        private static readonly RandomizeParameter RandomizeCountExecutingAgentMachineIds = new RandomizeParameter(RandomizeCountExecutingAgentMachineIdsKey, 1, 20);
        private static readonly RandomizeParameter RandomizeExecutingAgentMachineId = new RandomizeParameter(RandomizeExecutingAgentMachineIdKey, 1, 10_000);

        #endregion

        #region Json

        /// <summary>
        /// The byte keys serve the byte-dictionary Read/Write pair and the string keys the
        /// string-dictionary pair; each Read must use the same key as its matching Write for data
        /// to round-trip.
        /// </summary>
        private const byte ByteKeySyntheticLocationId = 1;
        private const byte ByteKeyExecutingAgentMachineIds = 2;

        private const string JsonKeySyntheticLocationId = "SyntheticLocationId";
        private const string JsonKeyExecutingAgentMachineIds = "ExecutingAgentMachineIds";

        #endregion

        /// <summary>
        /// Shared by both constructors; it always builds a new HashSet, so a copy never shares its
        /// set with the source, and a null sequence gives an empty set.
        /// </summary>
        private static void Init(EnterpriseNodeExecutingAgents executingAgents, IEnumerable<int> executingAgentMachineIds = null)
        {
            executingAgents._agentActivityJob = SyntheticAgentActivityJob.Instance;
            executingAgents._syntheticLocationJob = (ScheduleServerFeederSyntheticLocationJob)FeederSyntheticLocationJob.Instance;
            executingAgents._machineJob = (ScheduleServerFeederMachineJob)FeederMachineJob.Instance;
            executingAgents._executingAgentMachineIds = executingAgentMachineIds == null ? new HashSet<int>() : new HashSet<int>(executingAgentMachineIds);
        }

        /// <summary>
        /// Field initializers run before constructor bodies, so the lock exists before Init or any
        /// other member touches the set.
        /// </summary>
        private object _lockObject = new object();
        /// <summary>
        /// The capacity argument is ignored; callers get an empty set either way.
        /// </summary>
        private static HashSet<T> InitHashSet<T>(int capacity)
        {
            return new HashSet<T>();
        }

        public EnterpriseNodeExecutingAgents()
        {
            Init(this);
        }

        /// <summary>
        /// The source IDs come through ExecutingAgentsMachineIds, which snapshots them under the
        /// source's lock, so the new object starts with its own independent set.
        /// </summary>
        public EnterpriseNodeExecutingAgents(EnterpriseNodeExecutingAgents copyFrom)
            : base(copyFrom)
        {
            _syntheticLocationId = copyFrom._syntheticLocationId;
            Init(this, copyFrom.ExecutingAgentsMachineIds);
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => _syntheticLocationId;

        public short SyntheticLocationId
        {
            get => _syntheticLocationId;
            set => _syntheticLocationId = value;
        }

        /// <summary>
        /// Reads the base fields, then the BSON body; Write emits them in the same order, so the
        /// two must stay in step.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer);
        }

        public override int DictionaryCapacity => 5;

        /// <summary>
        /// A missing or null ID array yields an empty set; the set is replaced as a whole under the
        /// lock instead of being edited in place.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var dReader = new JsonByteDeserializer(reader);

            _syntheticLocationId = dReader.GetShort(ByteKeySyntheticLocationId);

            dReader.GetArray<int>(ByteKeyExecutingAgentMachineIds, out int[] ids);
            lock (_lockObject) {
                _executingAgentMachineIds = ids is not null ? new HashSet<int>(ids) : new HashSet<int>();
            }
        }

        /// <summary>
        /// Writes the sorted snapshot, so the ID array is ascending whatever the hash order of the
        /// set.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var sWriter = new JsonSerializationByteBuilder(writer);

            sWriter
                .AddEntry(ByteKeySyntheticLocationId, _syntheticLocationId)
                .AddEntry(ByteKeyExecutingAgentMachineIds, ExecutingAgentsMachineIds);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var dReader = new JsonDeserializer(reader);

            _syntheticLocationId = dReader.GetShort(JsonKeySyntheticLocationId);

            dReader.GetArray<int>(JsonKeyExecutingAgentMachineIds, out int[] ids);
            lock (_lockObject) {
                _executingAgentMachineIds = ids is not null ? new HashSet<int>(ids) : new HashSet<int>();
            }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var sWriter = new JsonSerializationBuilder(writer);

            sWriter
                .AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId)
                .AddEntry(JsonKeyExecutingAgentMachineIds, ExecutingAgentsMachineIds);
        }

        /// <summary>
        /// The location name is null when the location job is missing or has no entry for this ID.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var name = _syntheticLocationJob?[_syntheticLocationId]?.Name;
            var output = new HtmlWriter();
            output
                .Table().TableKeyValueHeader()
                .TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(_syntheticLocationJob, _syntheticLocationId))
                .TableKeyValueRecord("Synthetic-Location-Name", name);

            int[] ids;
            lock (_lockObject) {
                ids = ExecutingAgentsMachineIds;
            }
            var countIds = ids.Length;
            output.TableKeyValueRecord("Count", countIds);

            // The nested machine table is written only when at least one ID exists.
            if (0 < countIds)
                output.TableKeyValueRecord("Executing-Agent-Machine-IDs", GetExecutingAgentsMonitorContent(ids));

            output.TableEnd();
            return output.ToString();
        }

        /// <summary>
        /// ids starts null so RandomizeNumericList creates the list; a null or empty result leaves
        /// an empty set.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            List<int> ids = null; // NOTE: pass null to start new list
            RandomizeUtility.RandomizeNumericList(ref ids, parameters, RandomizeExecutingAgentMachineId, RandomizeCountExecutingAgentMachineIds);
            lock (_lockObject) {
                _executingAgentMachineIds = ids?.Count > 0 ? new HashSet<int>(ids) : new HashSet<int>();
            }
        }

        /// <summary>
        /// Location IDs are compared first; the ID arrays are sorted, so sets with equal members
        /// match regardless of insertion order, e.g. {5,2} and {2,5}.
        /// </summary>
        public bool Equals(EnterpriseNodeExecutingAgents other)
        {
            var compare = _syntheticLocationId == other._syntheticLocationId; // if already not equal, bail
            if (compare)
                return ExecutingAgentsMachineIds.SequenceEqual(other.ExecutingAgentsMachineIds);
            return false;
        }

        public object Clone()
        {
            return new EnterpriseNodeExecutingAgents(this);
        }

        #region Executing Nodes

        /// <summary>
        /// The copy is taken under the lock and sorted outside it, since the array is private to
        /// the caller; each call allocates a new array.
        /// </summary>
        public int[] ExecutingAgentsMachineIds
        {
            get
            {
                int[] ids;
                lock (_lockObject) {
                    ids = _executingAgentMachineIds.ToArray();
                }
                Array.Sort(ids);
                return ids;
            }
        }

        /// <summary>
        /// Membership test used to decide whether a given agent may run tests for this location.
        /// </summary>
        public bool CanAgentExecute(int agentMachineId)
        {
            lock (_lockObject) {
                return _executingAgentMachineIds.Contains(agentMachineId);
            }
        }

        public ushort Count
        {
            get
            {
                lock (_lockObject) {
                    return (ushort)_executingAgentMachineIds.Count;
                }
            }
        }
        
        /// <summary>
        /// Yields 0 when the location job or the location entry is missing; SetExecutingAgents
        /// treats 0 as no limit.
        /// </summary>
        public ushort MaxExecutingAgents => _syntheticLocationJob?[_syntheticLocationId]?.MaxExecutingAgents ?? 0;

        // NOTE: This method does the selection of what nodes can execute for the specified synthetic location
        public void SetExecutingAgents(DateTime utcNow, int maxSecondsOfInactivity)
        {
            // for this synthetic location, what agents are active?
            // lessons learned:
            // - we need to select from the tightest number of agents, with that small of a pool, we can't afford bounces or removals
            // minimize membership bounces, should 'lock in' when it gets to max
            // don't need to bounce in and out of 'first' selections for each type, because the counts per type can change over time
            // and if that synthetic location has nothing active, we can remove everything
            var activeAgents = _machineJob.GetAgentsInSyntheticLocation(_syntheticLocationId);
            // When the location has no listed agents the whole executing set is cleared.
            var countEligibleAgents = activeAgents?.Count ?? 0;
            if (0 == countEligibleAgents) {
                lock (_lockObject) {
                    _executingAgentMachineIds.Clear();
                }
                return; // the agent list to search is empty
            }

            // switch Lists to HashSet
            var activeAgentsHash = new HashSet<int>(activeAgents);

            // first, remove any machines that are not on the active list anymore
            foreach (var agentMachineId in ExecutingAgentsMachineIds) {
                // The loop walks a snapshot array, so removing from the live set inside it does
                // not disturb the enumeration.
                if (!activeAgentsHash.Contains(agentMachineId)) {
                    lock (_lockObject) {
                        _executingAgentMachineIds.Remove(agentMachineId);
                    }
                }
            }

            // Read once so the limit stays the same for the rest of this pass.
            var maxExecutingAgents = MaxExecutingAgents;

            // With a limit of 0 every listed agent becomes executing and no balancing is done.
            if (0 == maxExecutingAgents) {
                // infinite executing agents allowed
                lock (_lockObject) {
                    foreach (var agentId in activeAgentsHash)
                        _executingAgentMachineIds.Add(agentId);
                }
                return;
            }

            // Counted after the unlisted agents were removed above.
            var countExecutingAgentMachineIds = Count;

            // Buckets: executing or not executing, crossed with unknown (no activity record), lag
            // (idle too long) and, for non-executing only, active; executing active agents need no
            // bucket because they are kept.
            var candidateExecutingLag = InitHashSet<int>(countExecutingAgentMachineIds);
            var candidateExecutingUnknown = InitHashSet<int>(countExecutingAgentMachineIds);
            var candidateNotExecutingActive = InitHashSet<int>(countEligibleAgents);
            var candidateNotExecutingUnknown = InitHashSet<int>(countEligibleAgents);
            var candidateNotExecutingLag = InitHashSet<int>(countEligibleAgents);
            foreach (var agentMachineId in activeAgentsHash) {
                var agentActivity = _agentActivityJob[agentMachineId];
                bool isCachedExecuting;
                lock (_lockObject) {
                    isCachedExecuting = _executingAgentMachineIds.Contains(agentMachineId);
                }

                if (agentActivity is null) {
                    if (isCachedExecuting)
                        candidateExecutingUnknown.Add(agentMachineId);
                    else
                        candidateNotExecutingUnknown.Add(agentMachineId);
                    continue;
                }

                // Example: with maxSecondsOfInactivity 300 and last activity 400 seconds ago, the
                // agent goes into a lag bucket.
                var secondsOfInactivity = (utcNow - agentActivity.LastActivityDateUtc).TotalSeconds;
                if (secondsOfInactivity > maxSecondsOfInactivity) {
                    if (isCachedExecuting)
                        candidateExecutingLag.Add(agentMachineId);
                    else
                        candidateNotExecutingLag.Add(agentMachineId);
                    continue;
                }

                if (!isCachedExecuting)
                    candidateNotExecutingActive.Add(agentMachineId);
            }

            // remove extra
            var countWant = maxExecutingAgents - countExecutingAgentMachineIds;
            if (countWant < 0) {
                // there are more executing nodes chosen than the limit wants
                // rule: remove from agents w. bad states (not responding) first

                // remove agents that are non-deterministic ...
                // we don't know if they are executing or not
                countWant += RemoveAgents(-countWant, ref candidateExecutingUnknown, removeFromInputHashSet: false, removeFromCachedHashSet: true);
                // If unknown agents covered the excess, countWant is 0 and control falls through
                // to the swap step below.
                if (countWant < 0) {
                    // ... then remove agents that said they are executing in the past ...
                    countWant += RemoveAgents(-countWant, ref candidateExecutingLag);
                    if (countWant < 0) {
                        // when an agent goes into the inactive pile, or deactivates, it could briefly have no agents in the executing pile
                        // in which case, remove from anywhere you can
                        RemoveAgents(-countWant, ref _executingAgentMachineIds, removeFromInputHashSet: true, removeFromCachedHashSet: false);
                    }
                    // Only this path returns early on the removal side; it skips the swap step.
                    return; // nothing to add, we removed not-like-the-others ...
                }
            }

            // add missing
            else if ( 0 < countWant ) {
                // we want executing agents and we have gaps

                // rule: add agents that are active already (fast transition)
                countWant -= AddAgents(countWant, ref candidateNotExecutingActive);
                if (0 < countWant) {
                    // rule: add agents that are not active for a maybe time ...
                    countWant -= AddAgents(countWant, ref candidateNotExecutingLag, removeFromInputHashSet: false);
                    if (0 < countWant) {
                        // rule: add agents that have no history ...
                        AddAgents(countWant, ref candidateNotExecutingUnknown, removeFromInputHashSet: false);
                        // if 'countWant' is still > 0, it's bigger than the combined pools, which is impossible in theory, unless something changed on the agent configured rules that addresses this synthetic location
                    }
                    // After falling back to lagging or unknown agents the pass ends without the
                    // swap step.
                    return;
                }
            }

            // Reached when the count already matches the limit, or when removals or active
            // additions brought it there.
            var countNotExecutable = candidateNotExecutingActive.Count;
            var countExecutable = candidateExecutingLag.Count;

            // if there are lagging executing agents and active non-executing agents, swap them
            if (0 < countNotExecutable && 0 < countExecutable) {
                var countMove = Math.Min(countNotExecutable, countExecutable);
                // The number actually removed is the number added, so the executing count stays at
                // the limit.
                var countRemoved = RemoveAgents(countMove, ref candidateExecutingLag, removeFromInputHashSet: false);
                AddAgents(countRemoved, ref candidateNotExecutingActive, removeFromInputHashSet: false);
            }
        }
        
        /// <summary>
        /// Takes the first countToRemove IDs in the set's enumeration order, clamped to the set's
        /// size, and returns how many were taken. Input removals are collected into an array and
        /// applied after the loop, since removing from a HashSet during foreach would break the
        /// enumeration.
        /// </summary>
        private int RemoveAgents(int countToRemove, ref HashSet<int> agentsEligibleForRemoval, bool removeFromInputHashSet = true, bool removeFromCachedHashSet = true)
        {
            countToRemove = Math.Min(countToRemove, agentsEligibleForRemoval.Count);
            if (0 == countToRemove)
                return 0;

            int[] idsToRemove = null;
            if (removeFromInputHashSet)
                idsToRemove = new int[countToRemove]; // snapshot hashet, can't iterate only partially and modify, must do whole iteration and then do this because you're modifying the input

            var countRemoved = 0;
            foreach (var agentMachineId in agentsEligibleForRemoval) {

                // remove from private cache
                if (removeFromCachedHashSet) {
                    lock (_lockObject) {
                        _executingAgentMachineIds.Remove(agentMachineId);
                    }
                }

                if (removeFromInputHashSet)
                    idsToRemove[countRemoved++] = agentMachineId;
                else
                    countRemoved++;

                // Stops once the requested number has been taken, leaving the rest of the bucket
                // untouched.
                if (0 == --countToRemove)
                    break;
            }
            var rtn = countRemoved;

            if (removeFromInputHashSet) {
                // The only call that sets removeFromCachedHashSet to false passes the live set as
                // input, so this branch removes from it under _lockObject.
                if (!removeFromCachedHashSet)
                    lock (_lockObject) { for (countRemoved--; 0 <= countRemoved; countRemoved--) agentsEligibleForRemoval.Remove(idsToRemove[countRemoved]); }
                else
                    for (countRemoved--; 0 <= countRemoved; countRemoved--) agentsEligibleForRemoval.Remove(idsToRemove[countRemoved]);
            }
            return rtn;
        }

        /// <summary>
        /// Same pattern as RemoveAgents: adds up to countToAdd IDs from the bucket to the live set,
        /// each under the lock, returns the number added, and removes those IDs from the bucket
        /// afterwards when asked.
        /// </summary>
        private int AddAgents(int countToAdd, ref HashSet<int> agentsEligibleForAdding, bool removeFromInputHashSet = true)
        {
            countToAdd = Math.Min(countToAdd, agentsEligibleForAdding.Count);
            if (0 == countToAdd)
                return 0;

            int[] idsToAdd = null;
            if (removeFromInputHashSet)
                idsToAdd = new int[countToAdd]; // snapshot hashet, can't iterate only partially and modify, must do whole iteration and then do this because you're modifying the input

            var countAdded = 0;
            foreach (var agentMachineId in agentsEligibleForAdding) {
                lock (_lockObject) {
                    _executingAgentMachineIds.Add(agentMachineId);
                }

                if (removeFromInputHashSet)
                    idsToAdd[countAdded++] = agentMachineId;
                else
                    countAdded++;

                if (0 == --countToAdd)
                    break;
            }
            var rtn = countAdded;

            // Removal runs after the foreach for the same enumeration reason as in RemoveAgents.
            if (removeFromInputHashSet) {
                for (countAdded--; 0 <= countAdded; countAdded--) {
                    var removeMachineId = idsToAdd[countAdded];
                    agentsEligibleForAdding.Remove(removeMachineId);
                }
            }
            return rtn;
        }

        #endregion

        #region Monitor

        /// <summary>
        /// Builds a two-column table of machine links and names; the name is null when the machine
        /// job is missing or has no such machine.
        /// </summary>
        private string GetExecutingAgentsMonitorContent(int[] ids)
        {
            var output = new HtmlWriter();
            output
                .Table()
                .Tr()
                .Th("Machine-Id")
                .Th("Machine-Name")
                .TrEnd();
            foreach (var machineId in ids) {
                output
                    .Tr()
                    .Td(MonitorQuerySingleton.GetMonitorAnchor(_machineJob, machineId))
                    .Td(_machineJob?.GetMachine(machineId)?.Name)
                    .TrEnd();
            }
            output
                .TableEnd();
            return output.ToString();
        }

        #endregion
    }
}
