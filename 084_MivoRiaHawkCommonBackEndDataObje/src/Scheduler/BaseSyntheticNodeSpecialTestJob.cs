using System;
using System.Collections.Generic;

using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// Keeps scheduled special tests keyed by the scheduled test key, kept in step with the
    /// schedule server feeder tests; subclasses decide which tests qualify and how they are
    /// enqueued.
    /// </summary>
    public abstract class BaseSyntheticNodeSpecialTestJob<T> : DictionaryJob<string, T>
        where T : BaseSpecialTestRunData, new()
    {
        protected const string MonitorParameterAll = "all";
        protected const string MonitorParameterId = "id";

        protected const int RunFrequencySecNormal = 300;
        protected const int RunFrequencySecQuickRetry = 20;

        protected FeederSyntheticLocationJob _feederSyntheticLocationJob;
        protected FeederSyntheticPopulationJob _feederSyntheticPopulationJob;
        protected ScheduleServerFeederTestJob _scheduleServerFeederTestJob;
        protected SynchronizerJob _synchronizerJob;
        protected TestQueueManagerJob _testQueueManagerJob;

        #region Abstract interface

        internal abstract bool CanTestBeScheduled(ScheduleServerFeederTest test);
        protected abstract T CreateNewJobData(long testId, bool isInstant, DateTime changeDate);
        internal abstract int EnqueueTests();
        internal abstract int RefreshTargetNodes();
        internal abstract bool RemoveFromTestQueueManager(T data);

        #endregion

        protected BaseSyntheticNodeSpecialTestJob(byte currentFileVersion, string cacheFileName)
            : base(currentFileVersion, cacheFileName, MivoRia.Common.Core.IO.FileUtility.DirectoryCache, true)
        {
            // Starts at the quick retry rate so the job polls every 20 seconds until the first
            // successful pass, then DoWork drops it to 300 seconds; the job pool may not override
            // this.
            RunFrequencySec = RunFrequencySecQuickRetry;
            AllowJobPoolControlOverRunFrequencySec = false;
        }

        private static object _lockBaseSyntheticNodeSpecialTestJob = new object();

        /// <summary>
        /// Ready when no attempt is recorded, when a full attempt period has passed since the later
        /// of the next or most recent attempt, or inside that period once the retry interval has
        /// passed and failures stay under the limit. Example: attempt 300, retry 60, 90 seconds
        /// elapsed, 2 of 3 failures gives ready.
        /// </summary>
        public static bool IsReadyToEnqueue(DateTime utcNow, BaseSpecialTestRunData data, int attemptFreqSec, int failureRetryFreqSec, int maxConsecutiveFailures)
        {
            var isReady = false;
            var refAttemptDate = data.GreaterOfNextOrMostRecentAttemptUtc;
            if (!refAttemptDate.Equals(DateTime.MinValue)) {
                double k = (utcNow - refAttemptDate).TotalSeconds;
                if (k < attemptFreqSec) {
                    // we are within the attempt window period
                    if (k >= failureRetryFreqSec && data.CountCurrentConsecutiveFailures < maxConsecutiveFailures) {
                        isReady = true; // retries are active if we haven't exceeded the max
                    }
                }
                else {
                    isReady = true;
                    // A full attempt period has elapsed, so the failure streak starts over and
                    // retries are allowed again in the next window.
                    data.ResetCountCurrentConsecutiveFailures();
                }
            }
            else {
                isReady = true;
            }
            return isReady;
        }

        public override bool DoWork()
        {
            // are things ready? the schedule server feeder test job must have a table
            // and the synthetic location feeder must have a table
            var doWork = _scheduleServerFeederTestJob.HasPopulatedTestQueue && 0 < _testQueueManagerJob.Count;
            if (doWork) {
                RefreshTargetNodes();

                // Runs after the target nodes refresh and before enqueueing, so tests that were
                // added or removed are reflected in this same pass.
                CheckScheduledTestsForNewOrRemoved();

                EnqueueTests();

                // Persists the dictionary to the cache file after the changes of this pass.
                ReadWrite(false);
                
                if (RunFrequencySec == RunFrequencySecQuickRetry)
                    RunFrequencySec = RunFrequencySecNormal;
            }
            return doWork;
        }

        protected override void Initialize()
        {
            _feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance ?? throw new SingletonNotInitializedException("FeederSyntheticLocationJob");
            _feederSyntheticPopulationJob = FeederSyntheticPopulationJob.Instance ?? throw new SingletonNotInitializedException("FeederSyntheticPopulationJob");

            _scheduleServerFeederTestJob = FeederTestJob<ScheduleServerFeederTest>.Instance as ScheduleServerFeederTestJob;
            // The missing feeder test job is tolerated only in unit tests; elsewhere it is a
            // startup failure.
            if (_scheduleServerFeederTestJob == null && !RandomizeUtility.IsDoingUnitTest)
                throw new SingletonNotInitializedException("ScheduleServerFeederTestJob");

            _synchronizerJob = SynchronizerJob.Instance ?? throw new SingletonNotInitializedException("SynchronizerJob");
            _testQueueManagerJob = TestQueueManagerJob.Instance ?? throw new SingletonNotInitializedException("TestQueueManagerJob");
            // Failures from base initialization are logged rather than thrown, so the job still
            // comes up with its singleton references set.
            try {
                base.Initialize();
            }
            catch (Exception e) {
                Log?.Exception(e);
            }
        }

        public void SetDictionaryForUnitTest(Dictionary<string, T> dictionary)
        {
            lock (_lockDictionary) {
                _dictionaryData = dictionary;
            }
        }

        /// <summary>
        /// Merges records from other machines. Records from this machine, and records no newer than
        /// the ones held, count as duplicates and are removed from listData in place; that is why
        /// the index and count are stepped back. Returns how many records replaced or added
        /// entries.
        /// </summary>
        public int Synchronize(List<T> listData, ref int countDuplicates, int machineId)
        {
            var countModified = 0;
            var countData = listData.Count;
            T item;
            for (var i = 0; i < countData; i++) {
                item = listData[i];
                if (!item.MachineId.Equals(machineId)) {
                    if (AddPrivate(item)) {
                        countModified++;
                        // A newer record from another machine takes over, so the local queue
                        // manager drops the test.
                        RemoveFromTestQueueManager(item);
                    }
                    else {
                        // dup!!!
                        countDuplicates++;
                        listData.RemoveAt(i--);
                        countData--;
                    }
                }
                else {
                    // dup!!!
                    countDuplicates++;
                    listData.RemoveAt(i--);
                    countData--;
                }
            }
            return countModified;
        }

        /// <summary>
        /// Returns true when the item was stored, meaning it was absent or has a strictly newer
        /// MostRecentResponseUtc; equal timestamps keep the existing item.
        /// </summary>
        private bool AddPrivate(T item)
        {
            // if item already exists, but the item is older than what we have, discard
            var addItem = true;
            string key = item.KeyString;
            lock (_lockDictionary) {
                if (_dictionaryData == null)
                    CreateDictionary();

                if (_dictionaryData.TryGetValue(key, out T existingItem)) {
                    if (existingItem.MostRecentResponseUtc < item.MostRecentResponseUtc)
                        _dictionaryData[key] = item;
                    else
                        addItem = false;
                }
                else {
                    _dictionaryData[key] = item;
                }
            }
            return addItem;
        }

        #region Test Jobs and Modes

        internal TestDeltaStats CheckScheduledTestsForNewOrRemoved()
        {
            // 2019-1029 HAWK-1081 cluster mode (and decided to change all modes) to periodically poll instead of being notified when new test configurations are ready
            // all test jobs are execute in single mode the same, checking every X seconds for new or removed tests (backlog changes, operations deactivates the test or deletes it, etc)
            var log = new LoggerTimer(Log);
            var utcNow = log.UtcStartTime;
            var testIds = _scheduleServerFeederTestJob.GetDictionaryKeys();
            var countSchedulingTable = testIds?.Length ?? 0;
            // Collects every key still backed by a schedulable feeder test; anything not collected
            // is removed afterwards by RemoveDeactivatedTests.
            var dictionaryChecked = new Dictionary<string, bool>(1 + 2 * Count);
            var deltaStats = new TestDeltaStats();
            for (var i = 0; i < countSchedulingTable; i++) {
                var testId = testIds[i];
                var feederTest = _scheduleServerFeederTestJob[testId];
                if (feederTest == null)
                    continue;

                string testKey = SyntheticUtility.GetTestKeyScheduled(testId);
                T jobData = this[testKey];
                // A test that cannot be scheduled and has no job data is skipped, and it is never
                // marked as checked.
                if (!CanTestBeScheduled(feederTest)) {
                    if (jobData != null) {
                        // remove job data from the queue table too. no longer should be there
                        Remove(testKey);
                        ++deltaStats.NumRemoved;
                        // Skips marking the key as checked, so the removed entry is not counted
                        // again.
                        continue;
                    }
                }
                else if (jobData == null) {
                    jobData = CreateNewJobData(testId, false, feederTest.ChangeDate);
                    Add(jobData);
                    deltaStats.NumAdded++;
                }
                else if (jobData.TestChangeDateUtc < feederTest.ChangeDate) {
                    // update job data so it gets current test execution priority
                    // NOTE: multiple node server changes adjust date and doesn't exceed it from above, only below
                    //       worker node only changes the next attempt date, so if the scheduled test has a change date after the job data records, we know the config changed
                    UpdateJobDataTimes(utcNow, deltaStats, feederTest, jobData);
                }

                // Reached with null jobData only when the test cannot be scheduled and was never
                // added.
                if (!ReferenceEquals(jobData, null))
                    dictionaryChecked[testKey] = true;
            }

            RemoveDeactivatedTests(dictionaryChecked, deltaStats);

            if (0 < deltaStats.NumRemoved || 0 < deltaStats.NumChanged)
                log.Suffix = $"removals={deltaStats.NumRemoved}, test-changes={deltaStats.NumChanged}";
            log.Counter = deltaStats.NumAdded;
            log.Stop();
            return deltaStats;
        }

        private static void UpdateJobDataTimes(DateTime utcNow, TestDeltaStats deltaStats, ScheduleServerFeederTest feederTest, T jobData)
        {
            // NOTE: Should never write enqueue or attempt dates by the worker nodes!
            jobData.TestChangeDateUtc = feederTest.ChangeDate;

            // 2019-1028 hawk-1078 need to spin up one more agent
            // combined data queue wants to be a next attempt for another agent out of order, so trying 1 past the hour one cycle early
            // but, that knocks existing agents into sync, so by changing the next attempt back 1 cycle back to preserve backlog behind
            var nextAttemptUtc = utcNow.Date.AddHours(utcNow.Hour);
            nextAttemptUtc = nextAttemptUtc.AddMinutes(jobData.TestId % 60);
            if (nextAttemptUtc < utcNow)
                nextAttemptUtc = nextAttemptUtc.AddHours(1);
            // Only moves the next attempt earlier, never later, so a config change cannot push
            // back a run that is already due sooner.
            if (nextAttemptUtc < jobData.NextAttemptUtc) {
                jobData.NextAttemptUtc = nextAttemptUtc;
                deltaStats.NumChanged++;
            }
        }

        private void RemoveDeactivatedTests(Dictionary<string, bool> dictionaryChecked, TestDeltaStats deltaStats)
        {
            if (0 < Count) {
                // search for things not in the scheduling job anymore (need to remove them)
                var listRemoveKeys = new List<string>();
                // Keys are gathered under the lock and removed afterwards, because Remove must not
                // run while the dictionary is being enumerated.
                lock (_lockDictionary) {
                    foreach (var kvp in _dictionaryData) {
                        var headKey = kvp.Key;
                        if (!dictionaryChecked.ContainsKey(headKey))
                            listRemoveKeys.Add(headKey);
                    }
                }

                if (0 < listRemoveKeys.Count) {
                    var countRemove = listRemoveKeys.Count;
                    for (var i = 0; i < countRemove; i++) {
                        Remove(listRemoveKeys[i]);
                        deltaStats.NumRemoved++;
                    }
                }
            }
        }

        public class TestDeltaStats
        {
            private int _numRemoved;
            public int NumRemoved { get => _numRemoved; set => _numRemoved = value; }

            private int _numChanged;
            public int NumChanged { get => _numChanged; set => _numChanged = value; }

            private int _numAdded;
            public int NumAdded { get => _numAdded; set => _numAdded = value; }
        }

        #endregion
    }
}
