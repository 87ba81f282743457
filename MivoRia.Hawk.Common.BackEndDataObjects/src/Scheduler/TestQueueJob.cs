using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// The test queue of one node (machine type 0 = synthetic node): the scheduled tests with their
    /// next expected runtime, plus the special runs (EmulatedPlus, FEO) waiting to be handed out.
    /// The node dequeues the tests whose expected runtime has come; reprioritization moves each
    /// test on to its next run.
    /// </summary>
    public class TestQueueJob : Job
    {
        /// <summary>
        /// Tests are handed out this many seconds before their expected runtime.
        /// </summary>
        public const int DequeueAheadOfScheduleSec = 5;

        /// <summary>
        /// A run not requested within this many seconds after its expected runtime is skipped.
        /// </summary>
        public const int MaxRequestDelaySec = 60;

        private const string KeyPrefixEmulatedPlus = "emulatedplus|";
        private const string KeyPrefixFeo = "feo|";

        private readonly object _lockQueue = new object();
        private readonly Dictionary<long, TestQueueFeederTest> _dictionaryTests = new Dictionary<long, TestQueueFeederTest>();
        private readonly Dictionary<string, SyntheticNodeTest> _dictionarySpecialTests = new Dictionary<string, SyntheticNodeTest>();

        public TestQueueJob(byte machineType, short nodeId)
        {
            MachineType = machineType;
            NodeId = nodeId;
        }

        public byte MachineType { get; }

        public short NodeId { get; }

        /// <summary>
        /// Uses the same key as TestQueueManagerJob, so a queue is found by machine type and node.
        /// </summary>
        public (byte, short) Key => TestQueueManagerJob.GetKey(MachineType, NodeId);

        /// <summary>
        /// Scheduled tests plus waiting special runs.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lockQueue)
                {
                    return _dictionaryTests.Count + _dictionarySpecialTests.Count;
                }
            }
        }

        public static string GetKeyEmulatedPlus(string testKey) => KeyPrefixEmulatedPlus + testKey;

        public static string GetKeyFeo(long testId, bool isInstantaneous) => KeyPrefixFeo + SyntheticUtility.GetTestKey(testId, isInstantaneous);

        /// <summary>
        /// Queues the test (or updates its next run) when it targets this node, removes it
        /// otherwise. True when the test was newly queued.
        /// </summary>
        public bool Enqueue(ScheduleServerFeederTest feederTest, DateTime utcNow)
        {
            // A test that no longer targets this node is dropped, together with its waiting
            // special runs.
            if (!feederTest.IsTargetingSyntheticLocation(NodeId))
            {
                Remove(feederTest.Id);
                return false;
            }

            bool isNew;
            TestQueueFeederTest queueTest;
            // The lock covers only the lookup; the next runtime is computed outside it, and the
            // entry update in UpdateNextRuntime takes the lock again.
            lock (_lockQueue)
            {
                isNew = !_dictionaryTests.TryGetValue(feederTest.Id, out queueTest);
                if (isNew)
                {
                    queueTest = new TestQueueFeederTest(feederTest.Id);
                    _dictionaryTests[feederTest.Id] = queueTest;
                }
            }

            UpdateNextRuntime(feederTest, queueTest, utcNow);
            return isNew;
        }

        public void EnqueueEmulatedPlus(SyntheticNodeTest test)
        {
            // The key holds the test key plus a prefix, so one EmulatedPlus and one FEO run wait
            // per test key, and a newer run replaces the waiting one.
            AddSpecialTest(GetKeyEmulatedPlus(SyntheticUtility.GetTestKey(test.TestId, test.IsInstantaneousTest)), test);
        }

        public void EnqueueFeo(SyntheticNodeTest test)
        {
            AddSpecialTest(GetKeyFeo(test.TestId, test.IsInstantaneousTest), test);
        }

        /// <summary>
        /// Removes the scheduled test and its waiting special runs; true when anything was removed.
        /// </summary>
        public bool Remove(long testId)
        {
            lock (_lockQueue)
            {
                bool removed = _dictionaryTests.Remove(testId);
                // Keys are copied first because the dictionary cannot change while it is
                // enumerated.
                foreach (string key in _dictionarySpecialTests.Where(pair => pair.Value.TestId == testId).Select(pair => pair.Key).ToList())
                {
                    removed |= _dictionarySpecialTests.Remove(key);
                }
                return removed;
            }
        }

        public bool RemoveSpecialTest(string key)
        {
            lock (_lockQueue)
            {
                return _dictionarySpecialTests.Remove(key);
            }
        }

        /// <summary>
        /// The waiting special runs and the scheduled tests due now, for a node with the given
        /// monitor types (null: any) and per-monitor-type group limits (empty: any type, 0: no
        /// limit). Each handed-out run is marked as requested.
        /// </summary>
        public IList<SyntheticNodeTest> Dequeue(DateTime utcNow, string syntheticLocationIpAddress, IDictionary<byte, byte> dictionaryMonitorGroupDetails, long? monitorTypeBitFlagsByMachine)
        {
            var result = new List<SyntheticNodeTest>();
            var countsByMonitorType = new Dictionary<byte, int>();
            ScheduleServerFeederTestJob feederTestJob = FeederTestJob<ScheduleServerFeederTest>.Instance as ScheduleServerFeederTestJob;
            FeederSyntheticLocation location = FeederSyntheticLocationJob.Instance?[NodeId];
            // With utcNow at 10:00:00, runs expected up to 10:00:05 are ready.
            DateTime utcAhead = utcNow.AddSeconds(DequeueAheadOfScheduleSec);

            lock (_lockQueue)
            {
                // Special runs go first and take the per-type slots before scheduled tests; those
                // refused stay waiting for a later call.
                foreach (string key in _dictionarySpecialTests.Keys.ToList())
                {
                    SyntheticNodeTest test = _dictionarySpecialTests[key];
                    if (IsAllowed(test, dictionaryMonitorGroupDetails, monitorTypeBitFlagsByMachine, countsByMonitorType))
                    {
                        result.Add(test);
                        _dictionarySpecialTests.Remove(key);
                    }
                }

                foreach (TestQueueFeederTest queueTest in _dictionaryTests.Values)
                {
                    TestQueueFeederTestTime time = queueTest.GetTestTimeReadyForRequest(utcAhead, MaxRequestDelaySec);
                    // A run that is not ready or already requested is skipped, as is a test
                    // missing from the feeder job; the entry stays queued until Remove.
                    ScheduleServerFeederTest feederTest = time != null && time.IsAwaitingRequest ? feederTestJob?[queueTest.TestId] : null;
                    if (feederTest == null)
                        continue;
                    SyntheticNodeTest test = ScheduleServerFeederTestJob.GetSyntheticNodeTest(utcNow, feederTest, time.ReportWindowTime, time.ExpectedRuntime, 0, NodeId, syntheticLocationIpAddress,
                        location?.GeographyCityId ?? 0, location?.InternetServiceProviderId ?? 0, false, false,
                        location != null ? (AvailableSyntheticNetworkType)location.SyntheticNetworkTypeId : (AvailableSyntheticNetworkType?)null);
                    if (test != null && IsAllowed(test, dictionaryMonitorGroupDetails, monitorTypeBitFlagsByMachine, countsByMonitorType))
                    {
                        // A run is marked requested only when handed out, so a run refused by the
                        // limits can still go out on a later call within its window.
                        queueTest.SetActualRuntime(utcNow);
                        result.Add(test);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Moves every queued test on to its next expected runtime.
        /// </summary>
        public int Reprioritize(DateTime utcNow)
        {
            ScheduleServerFeederTestJob feederTestJob = FeederTestJob<ScheduleServerFeederTest>.Instance as ScheduleServerFeederTestJob;
            List<TestQueueFeederTest> tests;
            lock (_lockQueue)
            {
                // The copy is taken under the lock, and next runtimes are computed without it, so
                // Dequeue is not held up.
                tests = _dictionaryTests.Values.ToList();
            }

            int count = 0;
            foreach (TestQueueFeederTest queueTest in tests)
            {
                ScheduleServerFeederTest feederTest = feederTestJob?[queueTest.TestId];
                if (feederTest != null)
                {
                    UpdateNextRuntime(feederTest, queueTest, utcNow);
                    count++;
                }
            }
            return count;
        }

        public override bool DoWork()
        {
            Reprioritize(DateTime.UtcNow);
            return true;
        }

        private static bool IsAllowed(SyntheticNodeTest test, IDictionary<byte, byte> dictionaryMonitorGroupDetails, long? monitorTypeBitFlagsByMachine, Dictionary<byte, int> countsByMonitorType)
        {
            long flags = test.MonitorTypeBitFlags;
            // When machine flags are given, a test must share at least one monitor-type bit with
            // them.
            if (monitorTypeBitFlagsByMachine.HasValue && (flags & monitorTypeBitFlagsByMachine.Value) == 0)
                return false;
            // Null or empty group details allow any monitor type once the machine check passes.
            if (dictionaryMonitorGroupDetails == null || dictionaryMonitorGroupDetails.Count == 0)
                return true;
            // Only the first matching monitor type, in dictionary order, is counted, and a test
            // matching none is refused. With a limit of 2, the third test of that type is refused
            // because 2 <= 2.
            foreach (KeyValuePair<byte, byte> pair in dictionaryMonitorGroupDetails)
            {
                if ((flags & SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags((AvailableMonitorType)pair.Key)) == 0)
                    continue;
                countsByMonitorType.TryGetValue(pair.Key, out int count);
                if (0 < pair.Value && pair.Value <= count)
                    return false;
                countsByMonitorType[pair.Key] = count + 1;
                return true;
            }
            return false;
        }

        private void AddSpecialTest(string key, SyntheticNodeTest test)
        {
            lock (_lockQueue)
            {
                _dictionarySpecialTests[key] = test;
            }
        }

        private void UpdateNextRuntime(ScheduleServerFeederTest feederTest, TestQueueFeederTest queueTest, DateTime utcNow)
        {
            FeederSyntheticLocation location = FeederSyntheticLocationJob.Instance?[NodeId];
            TestQueueFeederTestTime next = ScheduleServerFeederTestJob.FindNextExpectedRunTime(feederTest, queueTest, utcNow, NodeId, location?.GeographyCityId ?? 0, location?.InternetServiceProviderId ?? 0);
            // DateTime.MinValue means no next run, and the entry keeps its previous runtime.
            if (next != null && !next.ExpectedRuntime.Equals(DateTime.MinValue))
            {
                ScheduleSlippage slippage = ScheduleSlippage.None;
                lock (_lockQueue)
                {
                    queueTest.UpdateExpectedRuntime(next.ReportWindowTime, next.ExpectedRuntime, ref slippage, utcNow, !feederTest.IsResponseRetryRestricted);
                }
            }
        }
    }
}
