using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    /// <summary>
    /// The schedule server's test queues, one TestQueueJob per node keyed by (machine type, node
    /// id). Each run creates the queues of new synthetic locations and reprioritizes all queues;
    /// ScheduleServerFeederTestJob enqueues and removes tests once the first reprioritization is
    /// done, and nodes dequeue their due tests through DequeueNextTests.
    /// </summary>
    public class TestQueueManagerJob : Job
    {
        public const string ClassName = "TestQueueManagerJob";

        /// <summary>
        /// Minutes kept by TestQueueRecencyBalanceData.
        /// </summary>
        public const int RecencyBalanceMinuteIntervals = 60;

        /// <summary>
        /// Run frequency (seconds) once the queues are populated.
        /// </summary>
        public const int RunFreqSecReprioritize = 20;

        /// <summary>
        /// A run that waited this long for its response may prevent retries.
        /// </summary>
        public static readonly TimeSpan SpanMinResponseTimeSecondsToPossiblyPreventRetry = TimeSpan.FromSeconds(30);

        /// <summary>
        /// How long an unanswered expected runtime is handed out again, by run frequency.
        /// </summary>
        public static readonly TimeSpan SpanMaxExpectedRuntimeAgeForMinuteFreq = TimeSpan.FromSeconds(50);
        public static readonly TimeSpan SpanMaxExpectedRuntimeAgeForTwoMinuteFreq = TimeSpan.FromSeconds(100);
        public static readonly TimeSpan SpanMaxExpectedRuntimeAgeForThreeMinuteFreq = TimeSpan.FromSeconds(150);
        public static readonly TimeSpan SpanMaxExpectedRuntimeAgeForMinutes4Freq = TimeSpan.FromSeconds(200);
        public static readonly TimeSpan SpanMaxExpectedRuntimeAge = TimeSpan.FromMinutes(5);

        /// <summary>
        /// How far in the past a new expected runtime may lie, by run frequency (4 and 5 minutes
        /// use SpanMaxExpectedRuntimeInPast).
        /// </summary>
        public static readonly TimeSpan SpanMaxExpectedRuntimeInPastForMinuteFreq = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan SpanMaxExpectedRuntimeInPastForTwoMinuteFreq = TimeSpan.FromSeconds(40);
        public static readonly TimeSpan SpanMaxExpectedRuntimeInPastForThreeMinuteFreq = TimeSpan.FromSeconds(60);
        public static readonly TimeSpan SpanMaxExpectedRuntimeInPast = TimeSpan.FromSeconds(90);

        private static readonly object _lockInstance = new object();
        private static TestQueueManagerJob _instance;

        private readonly ConcurrentDictionary<(byte, short), TestQueueJob> _dictionaryQueueJobs = new ConcurrentDictionary<(byte, short), TestQueueJob>();

        protected TestQueueManagerJob()
        {
            RunFrequencySec = RunFreqSecReprioritize;
        }

        public static TestQueueManagerJob Instance => _instance;

        /// <summary>
        /// Number of queues.
        /// </summary>
        public int Count => _dictionaryQueueJobs.Count;

        /// <summary>
        /// True until the first run created the queues.
        /// </summary>
        public bool IsFirstReprioritization { get; private set; } = true;

        public TestQueueJob this[(byte, short) key]
        {
            get
            {
                _dictionaryQueueJobs.TryGetValue(key, out TestQueueJob queue);
                return queue;
            }
        }

        public static TestQueueManagerJob Init()
        {
            lock (_lockInstance)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new TestQueueManagerJob();
            }
            return _instance;
        }

        public static (byte, short) GetKey(byte machineType, short nodeId) => (machineType, nodeId);

        /// <summary>
        /// The report window a run search starts from: the current minute.
        /// </summary>
        public static DateTime GetReportWindowTime(DateTime utcNow, bool isMinuteFrequency, bool isBulk)
        {
            return new DateTime(utcNow.Ticks - (utcNow.Ticks % TimeSpan.TicksPerMinute), DateTimeKind.Utc);
        }

        /// <summary>
        /// A node's additional seconds floored to 5-second steps; minute-frequency tests keep
        /// at most 45 seconds so the run stays in its minute.
        /// </summary>
        public static int AdjustAdditionalSecondsViaFlooring(double additionalSeconds, bool isMinuteFrequency)
        {
            int seconds = Math.Max(0, (int)Math.Floor(additionalSeconds));
            if (isMinuteFrequency)
                seconds = Math.Min(seconds, 45);
            return seconds - (seconds % 5);
        }

        public IList<TestQueueJob> GetListQueueJobs() => _dictionaryQueueJobs.Values.ToList();

        /// <summary>
        /// Number of queued tests and special runs over all queues.
        /// </summary>
        public int GetQueueJobsTotalCount() => _dictionaryQueueJobs.Values.Sum(queue => queue.Count);

        /// <summary>
        /// Queues the test in every synthetic-node queue it targets; returns the number of queues
        /// it newly joined.
        /// </summary>
        public int Enqueue(ScheduleServerFeederTest feederTest, DateTime utcNow, FeederDivision feederDivision, IList<TestQueueJob> listQueueJobs)
        {
            int count = 0;
            foreach (TestQueueJob queue in listQueueJobs ?? GetListQueueJobs())
            {
                if (queue.MachineType == 0 && queue.Enqueue(feederTest, utcNow))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Removes the test from the queues; returns the number of queues it left.
        /// </summary>
        public int Remove(long testId, IList<TestQueueJob> listQueueJobs)
        {
            return (listQueueJobs ?? GetListQueueJobs()).Count(queue => queue.Remove(testId));
        }

        public bool RemoveEmulatedPlus(byte machineType, short nodeId, string keyString)
        {
            return this[GetKey(machineType, nodeId)]?.RemoveSpecialTest(TestQueueJob.GetKeyEmulatedPlus(keyString)) ?? false;
        }

        public bool RemoveFeo(byte machineType, short machineOrNodeId, long testId, bool isInstantaneous)
        {
            return this[GetKey(machineType, machineOrNodeId)]?.RemoveSpecialTest(TestQueueJob.GetKeyFeo(testId, isInstantaneous)) ?? false;
        }

        /// <summary>
        /// The due tests of the node's queue (empty without a queue).
        /// </summary>
        public IList<SyntheticNodeTest> DequeueNextTests(DateTime utcNow, short syntheticLocationId, string syntheticLocationIpAddress, string nodeIdentifier, IDictionary<byte, byte> dictionaryMonitorGroupDetails, long? monitorTypeBitFlagsByMachine)
        {
            TestQueueJob queue = this[GetKey(0, syntheticLocationId)];
            return queue?.Dequeue(utcNow, syntheticLocationIpAddress, dictionaryMonitorGroupDetails, monitorTypeBitFlagsByMachine) ?? new List<SyntheticNodeTest>();
        }

        public override bool DoWork()
        {
            DateTime utcNow = DateTime.UtcNow;
            IList<short> nodeIds = FeederSyntheticLocationJob.Instance?.GetListSyntheticLocationIds();
            if (nodeIds != null)
            {
                foreach (short nodeId in nodeIds)
                {
                    _dictionaryQueueJobs.GetOrAdd(GetKey(0, nodeId), key => new TestQueueJob(key.Item1, key.Item2));
                }
            }

            if (!IsFirstReprioritization)
            {
                foreach (TestQueueJob queue in _dictionaryQueueJobs.Values)
                {
                    queue.Reprioritize(utcNow);
                }
            }

            IsFirstReprioritization = 0 == _dictionaryQueueJobs.Count;
            return true;
        }
    }
}
