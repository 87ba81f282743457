using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Keeps the sibling schedule servers in step: keys whose shared state changed here (agent
    /// tokens by machine name, division global variables by division id) are collected and each
    /// run posts them, one request per sync type, to every sibling through
    /// SynchronizerRequestJob. Keys stay pending until every sibling accepted them.
    /// </summary>
    public class SynchronizerJob : Job
    {
        public const string ClassName = "SynchronizerJob";

        private static readonly object _lockInstance = new object();
        private static SynchronizerJob _instance;

        private readonly ConcurrentDictionary<SynchronizerRequestJob.SyncType, ConcurrentDictionary<string, bool>> _dictionaryPendingKeys =
            new ConcurrentDictionary<SynchronizerRequestJob.SyncType, ConcurrentDictionary<string, bool>>();

        protected SynchronizerJob(IEnumerable<string> siblingMachineNames)
        {
            // Null gives an empty list; DoWork then counts every key as accepted and drops it.
            SiblingMachineNames = siblingMachineNames?.ToList() ?? new List<string>();
        }

        public static SynchronizerJob Instance => _instance;

        /// <summary>
        /// The other schedule servers of this population.
        /// </summary>
        public IList<string> SiblingMachineNames { get; set; }

        public static SynchronizerJob Init(IEnumerable<string> siblingMachineNames)
        {
            lock (_lockInstance)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);
                _instance = new SynchronizerJob(siblingMachineNames);
            }
            return _instance;
        }

        public void AddAgentTokenKey(string machineName)
        {
            AddKey(SynchronizerRequestJob.SyncType.AgentToken, machineName, true);
        }

        public void AddEmulatedPlusKey(string testKey)
        {
            AddKey(SynchronizerRequestJob.SyncType.EmulatedPlus, testKey, true);
        }

        public void AddFeoTestKey(string testKey)
        {
            AddKey(SynchronizerRequestJob.SyncType.Feo, testKey, true);
        }

        /// <summary>
        /// isChanged false withdraws a pending key.
        /// </summary>
        public void AddDivisionGlobalVariableKey(int divisionId, bool isChanged)
        {
            AddKey(SynchronizerRequestJob.SyncType.GlobalVariable, divisionId.ToString(CultureInfo.InvariantCulture), isChanged);
        }

        /// <summary>
        /// The pending keys of a sync type.
        /// </summary>
        public IList<string> GetPendingKeys(SynchronizerRequestJob.SyncType syncType)
        {
            return _dictionaryPendingKeys.TryGetValue(syncType, out var keys) ? keys.Keys.ToList() : new List<string>();
        }

        public override bool DoWork()
        {
            bool success = true;
            // Snapshot of the sync types, since AddKey can add a type while this loop runs.
            foreach (SynchronizerRequestJob.SyncType syncType in _dictionaryPendingKeys.Keys.ToList())
            {
                IList<string> keys = GetPendingKeys(syncType);
                if (keys.Count == 0)
                    continue;
                // The body carries the keys one per line, UTF-8 encoded.
                byte[] postData = Encoding.UTF8.GetBytes(string.Join("\n", keys));
                bool allAccepted = true;
                foreach (string sibling in SiblingMachineNames)
                {
                    try
                    {
                        // Every sibling is tried even after a failure. One failure keeps all keys
                        // of this type pending, so siblings that accepted receive them again on
                        // the next run.
                        allAccepted &= new SynchronizerRequestJob().DoSyncAsync(sibling, postData, syncType).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        allAccepted = false;
                        Log?.Exception(ex);
                    }
                }
                if (allAccepted)
                {
                    foreach (string key in keys)
                        _dictionaryPendingKeys[syncType].TryRemove(key, out _);
                }
                success &= allAccepted;
            }
            return success;
        }

        private void AddKey(SynchronizerRequestJob.SyncType syncType, string key, bool isChanged)
        {
            // Null or empty keys are ignored.
            if (string.IsNullOrEmpty(key))
                return;
            // Keys compare case-insensitively, so names differing only in case collapse into one
            // pending key.
            var keys = _dictionaryPendingKeys.GetOrAdd(syncType, _ => new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase));
            if (isChanged)
                keys[key] = true;
            else
                keys.TryRemove(key, out _);
        }
    }
}
