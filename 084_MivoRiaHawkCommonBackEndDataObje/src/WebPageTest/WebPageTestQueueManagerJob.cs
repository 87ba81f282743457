/*
 * Holds one WebPageTestQueue per synthetic location id in a keyed dictionary job that is saved to
 * a cache file and run on a schedule. Init creates the single instance and registers it for
 * monitor queries. AddParameters binds config values to static fields that the scheduled run and
 * other classes read. Each DoWork run waits until the location and population feeders have data.
 * It then reconciles queues with the qualifying locations, updates and slippage-checks every
 * queue, records per-location metrics and calls the base run. Callers enqueue, dequeue, finish and
 * remove tests through the manager, which goes to one queue by node id or scans all of them. Some
 * methods copy keys or values under _lockDictionary and work outside it, while others iterate
 * while holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest;

/// <summary>
/// Dictionary keys are synthetic location ids. The same object answers monitor queries under the
/// name "web-page-test-queue".
/// </summary>
public class WebPageTestQueueManagerJob : DictionaryJob<int, WebPageTestQueue>, IMonitorQuery
{
    #region Constants

    /// <summary>
    /// File name handed to the base constructor for persisting the dictionary; the constructor also
    /// turns compression off.
    /// </summary>
    private const string CacheFileName = @"web_page_test_queue.dat";

    // Run-related parameters
    private const string ParameterRunFreqSec = "WebPageTestQueueManagerJobFrequency";
    private const string ParameterRunFreqSecDescription = "Specifies the run-frequency for the Web Page Test queue including cleanup.";
    /// <summary>
    /// DoWork turns this age into a cutoff time, utcNow minus the value, and passes it to each
    /// queue's ProcessSlippage.
    /// </summary>
    private const string ParameterCleanupAgeSec = "WebPageTestQueueManagerJobCleanupSec";
    private const string ParameterCleanupAgeSecDescription = "Specifies the maximum age in seconds a Web Page Test instant test can be queued before it is removed.";
    private const string ParameterRequestSlippageSecs = "WebPageTestQueueRequestSlippageSec";
    private const string ParameterRequestSlippageSecsDescription = "Specifies the maximum age in seconds a Web Page Test instant test can be queued before it is marked as having request slippage.";
    private const string ParameterRunningAgeSec = "WebPageTestQueueManagerJobRunningAgeSec";
    private const string ParameterRunningAgeSecDescription = "Specifies how long in seconds we hold a running instant test in memory before removing it or retrying it.";
    private const string ParameterRetryThreshold = "WebPageTestQueueManagerJobRetryThreshold";
    private const string ParameterRetryThresholdDescription = "Specifies the percentage of retries to allow before de-prioritizing retries.";
    /// <summary>
    /// Public, unlike the other keys, so code outside this class can refer to this parameter by
    /// name.
    /// </summary>
    public const string ParameterMaxPriority = "WebPageTestQueueManagerJobMaxPriority";
    private const string ParameterMaxPriorityDescription = "Specifies that maximum allowed priority for a Synthetic Location's queue. Any valid priorities higher will be set down to this configuration.";

    // Debug-related
    private const string ParameterDebugSpecificNodeId = "WebPageTestQueueDebugSpecificNodeId";
    private const string ParameterDebugSpecificNodeIdDescription = "Set to a specific node to debug its 'WebPageTestQueue' processing info.";
    /// <summary>
    /// Sentinel test id that the test-id setter accepts alongside non-negative ids.
    /// </summary>
    public const int DebugAllTestIds = -1;
    private const string ParameterDebugSpecificTestId = "WebPageTestQueueDebugSpecificTestId";
    private const string ParameterDebugSpecificTestIdDescription = "Set to a specific node to debug a specific test processing or to -1 to debug all tests.";

    // LookAheadSeconds
    private const string ParameterLookAheadSeconds = "WebPageTestQueueLookAheadSeconds";
    private const string ParameterLookAheadSecondsDescription = "This is the number of seconds that WPT tests are put in the test queue ahead of the schedule. This shouldn't be set less than 'WebPageTestQueueManagerJobFrequency'.";

    // SAAS Test-Specific Limitations
    private const string ParameterSaasTestRunsAllowanceSeconds = "WebPageTestQueueManagerJobSaasTestRunsAllowanceSeconds";
    private const string ParameterSaasTestRunsAllowanceSecondsDescription = "Specifies the number of seconds to allow for a single run of the test, not including time allowed for Lighthouse and additional overhead.";
    private const string ParameterSaasTestLighthouseAndOverheadAllowanceSeconds = "WebPageTestQueueManagerJobSaasTestLighthouseAndOverheadAllowanceSeconds";
    private const string ParameterSaasTestLighthouseAndOverheadAllowanceSecondsDescription = "Specifies the number of seconds to allow for a saas test to execute Lighthouse, plus additional overhead.";
    #endregion

    #region Parameter Limits

    // Normal config values
    private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits = new ConfigParameterIntegerLimits(60, 60, 3600);
    private static readonly ConfigParameterIntegerLimits ParameterCleanupAgeSecLimits = new ConfigParameterIntegerLimits(86400, 3600, 604800);
    private static readonly ConfigParameterIntegerLimits ParameterRequestSlippageSecsLimits = new ConfigParameterIntegerLimits(3600, 300, 86400);
    private static readonly ConfigParameterIntegerLimits ParameterRunningAgeSecLimits = new ConfigParameterIntegerLimits(600, 60, 1800);
    private static readonly ConfigParameterIntegerLimits ParameterRetryThresholdLimits = new ConfigParameterIntegerLimits(10, 0, 100);
    /// <summary>
    /// The default of 0 lies inside the range, so a configured value of 0 is stored as node 0
    /// rather than leaving the property null.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterDebugSpecificNodeIdLimits = new ConfigParameterIntegerLimits(0, 0, short.MaxValue);
    /// <summary>
    /// The minimum is DebugAllTestIds (-1) so that the "all tests" sentinel passes the limit check.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterDebugSpecificTestIdLimits = new ConfigParameterIntegerLimits(0, DebugAllTestIds, long.MaxValue);
    /// <summary>
    /// Look-ahead takes its default and minimum from run frequency (60 seconds), so by default
    /// tests are queued exactly one run ahead.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterLookAheadSecondsLimits = new ConfigParameterIntegerLimits(ParameterRunFreqSecLimits.DefaultInt, ParameterRunFreqSecLimits.MinInt, 3600);

    // SAAS TEST Config Values
    private static readonly ConfigParameterIntegerLimits ParameterSaasTestRunsAllowanceSecondsLimits = new ConfigParameterIntegerLimits(30, 0, 30 * 60);
    /// <summary>
    /// Defaults to 240 seconds and may be raised to 14400 seconds.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterSaasTestLighthouseAndOverheadAllowanceSecondsLimits = new ConfigParameterIntegerLimits(4 * 60, 0, 4 * 60 * 60);
    /// <summary>
    /// Priority ranges from 0 to 9 and defaults to the highest value, 9.
    /// </summary>
    private static readonly ConfigParameterIntegerLimits ParameterMaxPriorityLimits = new ConfigParameterIntegerLimits(9, 0, 9);
    #endregion

    #region Static Variables

    /// <summary>
    /// Set once by Init and null until then. AddParameters callbacks and other classes reach the
    /// job through it.
    /// </summary>
    public static WebPageTestQueueManagerJob Instance { get; private set; }

    /// <summary>
    /// Guards only the check-and-create in Init. The dictionary itself is guarded by the base
    /// class's _lockDictionary.
    /// </summary>
    private static object _lockObject = new object();

    /// <summary>
    /// These statics start at their limit defaults and are overwritten by the config callbacks.
    /// DoWork reads them fresh on every run, so changes take effect at the next run.
    /// </summary>
    private static int _cleanupSec = ParameterCleanupAgeSecLimits.DefaultInt;

    private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
    /// <summary>
    /// Internal rather than private, so other classes in the assembly can read the running-age
    /// value directly.
    /// </summary>
    internal static int _runningSec = ParameterRunningAgeSecLimits.DefaultInt;
    private static int _retryThreshold = ParameterRetryThresholdLimits.DefaultInt;
    public static int LookAheadSeconds { get; private set; } = ParameterLookAheadSecondsLimits.DefaultInt;
    public static int SaasTestLighthouseAndOverheadAllowanceSeconds { get; private set; } = ParameterSaasTestLighthouseAndOverheadAllowanceSecondsLimits.DefaultInt;
    public static int SaasTestRunsAllowanceSeconds { get; private set; } = ParameterSaasTestRunsAllowanceSecondsLimits.DefaultInt;
    public static int RequestSlippageSeconds { get; private set; } = ParameterRequestSlippageSecsLimits.DefaultInt;
    public static int MaxPriority { get; private set; } = ParameterMaxPriorityLimits.DefaultInt;
    /// <summary>
    /// Stays null until a configured value passes the non-negative check in its callback.
    /// </summary>
    public static short? DebugSpecificNodeId { get; private set; }
    public static long? DebugSpecificTestId { get; private set; }
    #endregion

    #region IMonitorQuery Implementation

    /// <summary>
    /// Query-string keys that GetMonitorResults looks up in its parameter dictionary.
    /// </summary>
    public const string MonitorParameterDeviceTypeId = "did";
    public const string MonitorParameterNodeId = "node";
    public const string MonitorParameterTestId = "tid";
    public const string MonitorParameterTestKey = "key";
    public const string MonitorParameterFormatKey = "fmt";
    /// <summary>
    /// Compared with a case-sensitive Equals, so only the exact text "json" selects JSON output.
    /// </summary>
    public const string MonitorParameterFormatValueJson = "json";

    public string MonitorName => "web-page-test-queue";

    public string MonitorDescription => "Displays information about the current state of queues for Web Page Test tests.\n" +
        "Use the parameter 'node' to specifiy which Synthetic-Location's queue view.\n" +
        "Use the parameter 'node', 'tid', and 'did' to view scheduled test queues for the specified node, test, and device type.\n" +
        "Use the parameter 'key' to specifiy a single instant test to query. When used with 'node' it will only search for a test in that particulary Synthetic Locations." +
        "Use the parameter 'fmt' with the value 'json' to get the results in JSON format.";
    #endregion

    #region Fields
    /// <summary>
    /// These job references are cached from singletons in Initialize and are null before it runs.
    /// </summary>
    private TimeIntervalMetricJob _timeIntervalMetricJob;
    private FeederSyntheticLocationJob _feederSyntheticLocationJob;
    private FeederSyntheticPopulationJob _feederSyntheticPopulationJob;
    private FeederMachineJob _feederMachineJob;

    /// <summary>
    /// Metric keys under which DoWork records each location's slippage counts on every run.
    /// </summary>
    private const string TimeIntervalKeyRequestSlippage = "wpt-request-slippage";
    private const string TimeIntervalKeyResponseSlippage = "wpt-response-slippage";
    private const string TimeIntervalDescriptionRequestSlippage = "This keeps track of the number of test runs that had request slippage.";
    private const string TimeIntervalDescriptionResponseSlippage = "This keeps track of the number of test runs that had response slippage.";
    #endregion

    #region Constructors

    /// <summary>
    /// A null directory falls back to FileUtility.DirectoryCache.
    /// </summary>
    private WebPageTestQueueManagerJob(string directory) : base(CacheFileName, directory ?? FileUtility.DirectoryCache)
    {
        IsCompressed = false;
        // Copies the current static value, so a run frequency configured before Init still takes
        // effect. Later changes arrive through the parameter callback.
        RunFrequencySec = _runFreqSec;
    }
    #endregion

    #region Public Static Functions

    /// <summary>
    /// Create our instance of the job.
    /// </summary>
    /// <param name="directory">If not null, this specified the directory.</param>
    /// <returns>The newly constructed instance.</returns>
    public static WebPageTestQueueManagerJob Init(string directory = null)
    {
        // The lock makes the null check and the creation one step, so two concurrent callers
        // cannot both create an instance. Any second call throws instead of returning the existing
        // one.
        lock (_lockObject)
        {
            if (Instance == null)
            {
                Instance = new WebPageTestQueueManagerJob(directory);
                // Registers the new job with the monitor registry so its query name becomes
                // reachable.
                MonitorQuerySingleton.Instance.Add(Instance);
            }
            else
            {
                throw new SingletonAlreadyInitializedException("Job");
            }
        }

        return Instance;
    }
    #endregion

    #region Parameter Configuration
    /// <summary>
    /// Registers each tunable with a callback that stores the accepted value in a static.
    /// Registration may happen before Init; only the run-frequency callback touches the instance,
    /// and it does so only when one exists.
    /// </summary>
    public static void AddParameters(ConfigParameterContainer parameters)
    {
        parameters.Add(new IntConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits, x =>
        {
            _runFreqSec = x;
            // Instance is null if configuration is applied before Init. In that case the
            // constructor picks the value up from _runFreqSec.
            if (Instance != null)
            {
                Instance.RunFrequencySec = x;
            }
        }));

        parameters.Add(new IntConfigParameter(ParameterCleanupAgeSec, ParameterCleanupAgeSecDescription, ParameterCleanupAgeSecLimits, x =>
        {
            _cleanupSec = x;
        }));

        parameters.Add(new IntConfigParameter(ParameterRunningAgeSec, ParameterRunningAgeSecDescription, ParameterRunningAgeSecLimits, x =>
        {
            _runningSec = x;
        }));

        parameters.Add(new IntConfigParameter(ParameterMaxPriority, ParameterMaxPriorityDescription, ParameterMaxPriorityLimits, x =>
        {
            MaxPriority = x;
        }));

        parameters.Add(new ShortConfigParameter(ParameterDebugSpecificNodeId, ParameterDebugSpecificNodeIdDescription, ParameterDebugSpecificNodeIdLimits, x =>
        {
            var intId = x;
            // Only non-negative ids are stored; any other value leaves the previous value,
            // possibly null, in place.
            if (0 <= intId)
            {
                DebugSpecificNodeId = intId;
            }
        }));

        parameters.Add(new LongConfigParameter(ParameterDebugSpecificTestId, ParameterDebugSpecificTestIdDescription, ParameterDebugSpecificTestIdLimits, x =>
        {
            long intId = x;
            // Accepts any non-negative id, or -1 meaning every test. Other values leave the
            // previous setting unchanged.
            if ((0 <= intId) || (intId == DebugAllTestIds))
            {
                DebugSpecificTestId = intId;
            }
        }));

        parameters.Add(new IntConfigParameter(ParameterLookAheadSeconds, ParameterLookAheadSecondsDescription,
            ParameterLookAheadSecondsLimits, x =>
            {
                LookAheadSeconds = x;
            }));

        parameters.Add(new IntConfigParameter(ParameterRequestSlippageSecs, ParameterRequestSlippageSecsDescription, ParameterRequestSlippageSecsLimits, x =>
        {
            RequestSlippageSeconds = x;
        }));

        parameters.Add(new IntConfigParameter(ParameterRetryThreshold, ParameterRetryThresholdDescription, ParameterRetryThresholdLimits, x =>
        {
            _retryThreshold = x;
        }));

        parameters.Add(new IntConfigParameter(ParameterSaasTestRunsAllowanceSeconds, ParameterSaasTestRunsAllowanceSecondsDescription,
            ParameterSaasTestRunsAllowanceSecondsLimits, x =>
            {
                SaasTestRunsAllowanceSeconds = x;
            }));

        parameters.Add(new IntConfigParameter(ParameterSaasTestLighthouseAndOverheadAllowanceSeconds, ParameterSaasTestLighthouseAndOverheadAllowanceSecondsDescription,
            ParameterSaasTestLighthouseAndOverheadAllowanceSecondsLimits, x =>
            {
                SaasTestLighthouseAndOverheadAllowanceSeconds = x;
            }));
    }
    #endregion

    #region Queue-Maintenance
    /// <summary>
    /// Reconciles the dictionary with the qualifying locations: those of the web-page-test network
    /// type whose population is valid. It snapshots existing keys, drops each qualifying key from
    /// the snapshot, creates any missing queue and finally deletes whatever is left. Example:
    /// existing {1,2,3} and qualifying {2,4} gives queue 4 added, 2 kept, and 1 and 3 removed.
    /// </summary>
    public void MaintainQueues()
    {
        var validSyntheticLocations = _feederSyntheticLocationJob.GetListSyntheticLocationIds();
        var validPopulations = GetValidPopulations();

        HashSet<int> pullPendingRemovalIds;
        lock (_lockDictionary)
        {
            // If the dictionary is null the pending set is null too, and no queue is removed in
            // this pass.
            pullPendingRemovalIds = _dictionaryData?.Keys.ToHashSet();
        }

        foreach (var validSyntheticLocationId in validSyntheticLocations)
        {
            var feederSyntheticLocation = _feederSyntheticLocationJob[validSyntheticLocationId];
            // A missing location entry counts as not qualifying because "!= true" treats null as
            // false. A null population id becomes 0, which passes only if 0 is in the valid set.
            if ((feederSyntheticLocation?.IsSyntheticNetworkTypeWepPageTest != true) || 
                !validPopulations.Contains(feederSyntheticLocation?.SyntheticPopulationId ?? 0))
            {
                continue;
            }

            // The indexer returns null for a location without a queue, so a new one is created
            // here.
            var queue = this[validSyntheticLocationId];
            if (queue == null)
            {
                queue = new WebPageTestQueue { SyntheticLocationId = validSyntheticLocationId };
                // The new queue was not in the snapshot taken earlier, so it cannot be caught by
                // the removal pass below.
                Add(queue);
            }
            else
            {
                pullPendingRemovalIds?.Remove(validSyntheticLocationId);
            }

            // The job's logger is reassigned and log settings refreshed on every pass, for new and
            // existing queues alike, so debug config changes reach them.
            queue.Log = Log;
            queue.UpdateLogSettings();
        }

        // All leftover ids are removed in one pass under a single lock.
        if ((pullPendingRemovalIds?.Count ?? 0) > 0)
        {
            lock (_lockDictionary)
            {
                foreach (var pull in pullPendingRemovalIds)
                {
                    _dictionaryData.Remove(pull);
                }
            }
        }
    }

    /// <summary>
    /// Returns this machine's population id plus every population whose BackupId is that id.
    /// Example: this machine is 5, and populations are 5 (backup 0), 7 (backup 5) and 8 (backup 6).
    /// The result is {5,7}, with 5 added by the explicit Add rather than by the filter.
    /// </summary>
    public HashSet<short> GetValidPopulations()
    {
        var thisPopulation = _feederMachineJob.SyntheticPopulationId;

        // A null population job or value list yields an empty set before the machine's own id is
        // added.
        var validPopulations = _feederSyntheticPopulationJob?.GetDictionaryValuesList()?
                   .Where(p => p.BackupId == thisPopulation)
                   .Select(p => p.Id).ToHashSet() ??
               new HashSet<short>();
        validPopulations.Add(thisPopulation);

        return validPopulations;
    }

    #endregion

    #region WebPageTestSaas Test Handling
    /// <summary>
    /// Creates a queue for the node on demand without the type and population checks that
    /// MaintainQueues applies. A queue created here for a non-qualifying location is therefore
    /// deleted by the next MaintainQueues pass. The queue's result pair is returned unchanged.
    /// </summary>
    internal (int, int) UpdateSaasTest(int nodeId, ScheduleServerFeederWebPageTest test, DateTime utcNow)
    {
        var theQueue = this[nodeId];
        if (theQueue == null)
        {
            theQueue = new WebPageTestQueue { SyntheticLocationId = nodeId };
            Add(theQueue);
        }

        return theQueue.UpdateSaasTest(test, utcNow);
    }

    /// <summary>
    /// Removes the test from every queue whose location id is absent from currentLocationIds and
    /// reports the total as the second value. The first value is always 0 here, and a null
    /// dictionary gives (0, 0).
    /// </summary>
    internal (int, int) DequeueSaasTestFromAllLocationsExcept(IDictionary<short,int> currentLocationIds, ScheduleServerFeederWebPageTest test)
    {
        int[] queueKeys = null;
        lock (_lockDictionary)
        {
            queueKeys = _dictionaryData?.Keys.ToArray();
        }

        if (queueKeys == null)
        {
            return (0, 0);
        }

        var removed = 0;
        foreach (int queueLocationId in queueKeys)
        {
            // Dictionary keys are int while the caller's map is keyed by short, so the key is cast
            // before the lookup; for example, key 12 becomes (short)12.
            short queueLocationIdShort = (short)queueLocationId;
            if (!currentLocationIds.ContainsKey(queueLocationIdShort))
            {
                var queue = this[queueLocationId];
                removed += queue.RemoveSaasTest(test.Id);
            }
        }

        return (0, removed);
    }
    #endregion

    #region WebPageTestModel Test Handling
    /// <summary>
    /// Unlike MaintainQueues, this creates a queue for any node id with no checks. MaintainQueues
    /// later removes the queue if the location does not qualify.
    /// </summary>
    public void EnqueueInstantTest(int nodeId, WebPageTestRunData test, DateTime utcNow)
    {
        var theQueue = this[nodeId];
        if (theQueue == null)
        {
            //Create the synthetic location since that's what this method so it will be managed by the manager since it doesn't exist.
            theQueue = new WebPageTestQueue { SyntheticLocationId = nodeId };
            Add(theQueue);
        }

        theQueue.EnqueueInstantTest(test, utcNow);
    }

    /// <summary>
    /// Returns null when the node has no queue. Otherwise the queue dequeues using the configured
    /// retry threshold.
    /// </summary>
    public WebPageTestRunData GetTestQueuedTestForNode(int nodeId, DateTime utcNow)
    {
        var queue = this[nodeId];
        if (queue == null)
        {
            return null;
        }
        return queue.Dequeue(utcNow, _retryThreshold);
    }

    /// <summary>
    /// With a node id, only that queue is asked, and a missing queue gives false. Without one,
    /// every queue is tried in turn until one reports it finished the test.
    /// </summary>
    public bool FinishTest(string testKey, int? nodeId, AvailableWptTestUpdateCode updateCode, DateTime utcNow)
    {
        if (nodeId.HasValue)
        {
            var queue = this[nodeId.Value];
            if (queue == null)
            {
                return false;
            }

            return queue.FinishTest(testKey, updateCode, utcNow);
        }
        else
        {
            List<WebPageTestQueue> workingQueues;
            lock (_lockDictionary)
            {
                // The values are copied under the lock so that each queue's FinishTest runs
                // without holding the dictionary lock.
                workingQueues = _dictionaryData.Values.ToList();
            }

            foreach (var workingQueue in workingQueues)
            {
                if (workingQueue.FinishTest(testKey, updateCode, utcNow))
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Unlike FinishTest, this keeps the dictionary lock while calling every queue and sums all
    /// their removal counts.
    /// </summary>
    public int RemoveSaasTest(long testId)
    {
        int count = 0;
        lock (_lockDictionary)
        {
            // We should go through all queues just in case the test were to have been reassigned.
            foreach (var queue in _dictionaryData.Values)
            {
                count += queue.RemoveSaasTest(testId);
            }
        }

        return count;
    }
    #endregion

    #region DoWork

    /// <summary>
    /// Runs the base initialization first, then caches the other jobs' singletons that DoWork,
    /// MaintainQueues and GetValidPopulations use.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
        _feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
        _feederSyntheticPopulationJob = FeederSyntheticPopulationJob.Instance;
        _feederMachineJob = FeederMachineJob.Instance;
    }
    
    /// <summary>
    /// Uses the current UTC time; the overload below takes the time as a parameter so a run can be
    /// driven with any chosen instant.
    /// </summary>
    public override bool DoWork()
    {
        return DoWork(DateTime.UtcNow);
    }

    public bool DoWork(DateTime utcNow)
    {
        // Returns true without doing any work until both feeders have loaded. Otherwise
        // MaintainQueues would see empty location data and remove every queue.
        if (!_feederSyntheticLocationJob.HasDataLoaded || !_feederSyntheticPopulationJob.HasDataLoaded)
        {
            return true;
        }

        // Each cutoff is now minus a configured age. With the defaults at 12:00:00, cleanup is
        // 12:00:00 the previous day, request slippage is 11:00:00 and the running retry cutoff is
        // 11:50:00.
        var cleanupTime = utcNow.AddSeconds(-_cleanupSec);
        var requestSlippageTime = utcNow.AddSeconds(-RequestSlippageSeconds);
        var retryRunningQueueTime = utcNow.AddSeconds(-_runningSec);

        // The timer gets the queue count as its counter and the slippage totals as its suffix
        // before it stops.
        var stats = new LoggerTimer(Log, MonitorName);
        stats.Start();

        int requestSlippageTotal = 0;
        int responseSlippageTotal = 0;

        // Reconciliation runs before the snapshot, so queues added or removed here are reflected
        // in this run.
        MaintainQueues();

        List<WebPageTestQueue> queues;
        lock (_lockDictionary)
        {
            queues = _dictionaryData?.Values.ToList();
        }

        stats.Counter = queues?.Count ?? 0;
        if (0 < stats.Counter)
        {
            foreach (var queue in queues)
            {
                // Test queues are brought up to date for utcNow before slippage and aging are
                // evaluated against the cutoffs.
                queue.UpdateTestQueues(utcNow);
                var (requestSlippage, responseSlippage) = queue.ProcessSlippage(utcNow, cleanupTime, requestSlippageTime, retryRunningQueueTime, _retryThreshold);
                requestSlippageTotal += requestSlippage;
                responseSlippageTotal += responseSlippage;

                // Metrics are recorded only when a TimeIntervalMetricJob instance exists. Each
                // location gets one request and one response entry per run, even when a count is
                // zero.
                if (_timeIntervalMetricJob != null)
                {
                    // Record with the time interval.
                    var nodeId = queue.SyntheticLocationId;
                    _timeIntervalMetricJob.AddMetric(TimeIntervalKeyRequestSlippage, utcNow, nodeId, true, requestSlippage, false, null, null, TimeIntervalDescriptionRequestSlippage);
                    _timeIntervalMetricJob.AddMetric(TimeIntervalKeyResponseSlippage, utcNow, nodeId, true, responseSlippage, false, null, null, TimeIntervalDescriptionResponseSlippage);
                }
            }
        }

        // Now reset the version so it will be completely re-written out to disk.
        var isFirstIteration = IsFirstIteration;
        // IsFirstIteration is read before this call, so the check below refers to the run now in
        // progress.
        var result = base.DoWork();
        if (isFirstIteration)
        {
            lock (_lockDictionary)
            {
                foreach (var queue in _dictionaryData.Values)
                {
                    queue.Version = 3;
                }
            }
        }

        // Totals are summed over all queues in this run, for example "request-slippage=3,
        // response-slippage=0".
        stats.Suffix = $"request-slippage={requestSlippageTotal}, response-slippage={responseSlippageTotal}";
        stats.Stop();

        return result;
    }
    #endregion

    #region Monitoring

    /// <summary>
    /// Parses the query options. int.TryParse and long.TryParse set the value to 0 on bad input,
    /// and 0 means "not specified". JSON output goes to a separate builder; otherwise HTML shows a
    /// single instant test, one queue, or a summary of all queues.
    /// </summary>
    public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
    {
        var response = new HtmlWriter();

        var format = MonitorFormat.Html;

        int nodeId = 0;
        int deviceTypeId = 0;
        long testId = 0;
        string testKey = null;
        bool isJsonFormat = false;

        if (parameters != null)
        {
            if (parameters.TryGetValue(MonitorParameterNodeId, out string value))
            {
                int.TryParse(value, out nodeId);
            }

            if (parameters.TryGetValue(MonitorParameterDeviceTypeId, out value))
            {
                int.TryParse(value, out deviceTypeId);
            }

            if (parameters.TryGetValue(MonitorParameterTestId, out value))
            {
                long.TryParse(value, out testId);
            }

            parameters.TryGetValue(MonitorParameterTestKey, out testKey);

            if (parameters.TryGetValue(MonitorParameterFormatKey, out value))
            {
                isJsonFormat = value.Equals(MonitorParameterFormatValueJson);
            }
        }

        // The JSON branch sets the content type and returns early, skipping all the HTML building
        // below.
        if (isJsonFormat)
        {
            responseContext.SetContentType("application/json", "utf-8");
            return GetMonitorResultsJson(nodeId, deviceTypeId, testId, testKey);
        }

        // The anchor becomes the page title. For example, node=5, did=2 and key=abc append
        // ":node=5|did=2|key=abc" to the base anchor.
        string anchor = MonitorQuerySingleton.GetMonitorAnchor(this);

        bool hasAppended = false;
        if (nodeId > 0)
        {
            anchor += $":{MonitorParameterNodeId}={nodeId}";
            hasAppended = true;
        }

        if (deviceTypeId > 0)
        {
            anchor += $"{(hasAppended ? "|" : "")}{MonitorParameterDeviceTypeId}={deviceTypeId}";
            hasAppended = true;
        }

        if (!string.IsNullOrEmpty(testKey))
        {
            anchor += $"{(hasAppended ? "|" : "")}key={testKey}";
        }

        response.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, anchor));

        // A found instant test is the whole page. If the key matches nothing, the page falls
        // through to the queue view.
        if (!string.IsNullOrEmpty(testKey))
        {
            int? position = 0;
            // A node id of 0 is passed as null, which makes the lookup search every queue.
            var instantTest = GetInstantTestInfo(testKey, ref position, nodeId == 0 ? null : nodeId);
            if (instantTest != null)
            {
                response.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, instantTest));
                response.BodyEndHtmlEnd();
                return response.ToString();
            }
        }

        // Otherwise try for a specific queue.
        var queue = nodeId > 0 ? this[nodeId] : null;

        if (queue != null)
        {
            // The queue renders its own content, filtered by test id and device type, where 0
            // means no filter.
            queue.AppendMonitorContent(format, testId, deviceTypeId, response);
        }
        else
        {
            // Shown when no node was given or the node has no queue.
            response.Table();
            response.TableKeyValueHeader();

            lock (_lockDictionary)
            {
                // Count is read while the lock is held, so the summary matches the snapshot sorted
                // below.
                var count = Count;
                response.TableKeyValueRecord("Count", Count);

                if (count > 0)
                {
                    var utcNow = DateTime.UtcNow;
                    response.Tr().Td("Synthetic-Locations")
                        .Td()
                        .Table()
                            .Tr()
                               .Th("Id")
                               .Th("Count-Saas-Tests")
                               .Th("Count-Saas-Tests-Ready")
                               .Th("Count-Instant-Tests-Ready")
                            .TrEnd();

                    // The queues are copied and sorted by location id so that rows appear in a
                    // stable order.
                    var queues = _dictionaryData.Values.ToArray();
                    Array.Sort(queues, (x, y) =>
                    {
                        return x.SyntheticLocationId.CompareTo(y.SyntheticLocationId);
                    });

                    foreach (var q in queues)
                    {
                        // Each row links to that location's view. By the header order, the flags
                        // (false, true) give the ready SAAS count and (true, false) the ready
                        // instant count.
                        response.Tr()
                            .Td(MonitorQuerySingleton.GetMonitorAnchor(this, $"{MonitorParameterNodeId}={q.SyntheticLocationId}", q.SyntheticLocationId))
                            .Td(q.CountSaasTestQueues)
                            .Td(q.GetCountTestsReady(utcNow, false, true))
                            .Td(q.GetCountTestsReady(utcNow, true, false))
                            .TrEnd();
                    }

                    response.TableEnd().TdEnd();
                }
            }

        }

        response.BodyEndHtmlEnd();
        return response.ToString();
    }

    /// <summary>
    /// Starts from the number 0, which is returned if nothing matches. The instant test, the queue
    /// or test, and the all-queues entries all write into one shared dictionary. A key given
    /// without a node therefore returns the test's fields merged with one entry per location.
    /// </summary>
    private string GetMonitorResultsJson(int nodeId, int deviceTypeId, long testId, string testKey)
    {
        var jsonResponse = new JsonObject(0L);
        IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
        if (!string.IsNullOrEmpty(testKey))
        {
            int? position = 0;
            var instantTest = GetInstantTestInfo(testKey, ref position, nodeId == 0 ? null : (int?)nodeId);
            if (instantTest != null)
            {
                instantTest.Write(dictionary);
                jsonResponse = new JsonObject(dictionary);
            }
        }

        // Otherwise try for a specific queue.
        var queue = nodeId > 0 ? this[nodeId] : null;

        if (queue != null)
        {
            // A SAAS test matching testId and deviceTypeId replaces the full queue dump. When none
            // matches, the whole queue is written.
            var queueTest = queue.GetSaasTestInfo(testId, deviceTypeId);
            if (queueTest != null)
            {
                queueTest.Write(dictionary);
                jsonResponse = new JsonObject(dictionary);
            }
            else
            {
                queue.Write(dictionary);
                jsonResponse = new JsonObject(dictionary);
            }
        }
        else
        {
            lock (_lockDictionary)
            {
                if (Count > 0)
                {

                    var orderedQueues = _dictionaryData.Values.ToArray();
                    Array.Sort(orderedQueues, (x, y) =>
                    {
                        return x.SyntheticLocationId.CompareTo(y.SyntheticLocationId);
                    });

                    foreach (var q in orderedQueues)
                    {
                        IDictionary<string, JsonObject> fieldDictionary = new Dictionary<string, JsonObject>();
                        q.Write(fieldDictionary);
                        // Each location's fields are nested under its id as a string key, for
                        // example "12".
                        dictionary[q.SyntheticLocationId.ToString()] = new JsonObject(fieldDictionary);
                    }

                    jsonResponse = new JsonObject(dictionary);
                }
            }
        }


        return jsonResponse.ToString();
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Capacity comes from Count read before the lock, so it is only a size hint. The list itself
    /// is filled from the values while the lock is held.
    /// </summary>
    public List<WebPageTestQueue> GetListQueues()
    {
        List<WebPageTestQueue> queues = new List<WebPageTestQueue>(Count);
        lock (_lockDictionary)
        {
            foreach (var theQueue in _dictionaryData.Values)
            {
                queues.Add(theQueue);
            }
        }

        return queues;
    }

    /// <summary>
    /// Sums each queue's count. A null testId is passed through unchanged to every queue.
    /// </summary>
    public int GetTestQueueCount(int? testId = null)
    {
        int totalCount = 0;
        lock (_lockDictionary)
        {
            foreach (var queue in _dictionaryData.Values)
            {
                totalCount += queue.GetTestQueueCount(testId);
            }
        }

        return totalCount;
    }

    /// <summary>
    /// With a node id, only that queue is searched; a missing queue returns null and leaves
    /// position unchanged. Otherwise queues are searched in dictionary order, and the first match
    /// wins. When nothing matches, position holds whatever the last queue reported.
    /// </summary>
    public WebPageTestRunData GetInstantTestInfo(string testKey, ref int? position, int? nodeId = null)
    {
        if (nodeId.HasValue)
        {
            var queue = this[nodeId.Value];
            return queue?.GetInstantTestInfo(testKey, out position);
        }
        else
        {
            WebPageTestRunData foundInfo = null;
            lock (_lockDictionary)
            {
                foreach (var queue in _dictionaryData.Values)
                {
                    position = 0;
                    foundInfo = queue.GetInstantTestInfo(testKey, out position);
                    if (foundInfo != null)
                    {
                        break;
                    }
                }

            }

            return foundInfo;
        }
    }


    /// <summary>
    /// Maps each location id, as a string, to its ready-test count, with both flags set so that
    /// instant and SAAS tests are counted together.
    /// </summary>
    public JsonObject GetWebPageTestMetadata()
    {
        var dictionary = new Dictionary<string, JsonObject>();
        var utcNow = DateTime.UtcNow;
        lock (_lockDictionary)
        {
            foreach (var pair in _dictionaryData)
            {
                dictionary[pair.Key.ToString()] = new JsonObject(pair.Value.GetCountTestsReady(utcNow, true, true));
            }
        }

        return new JsonObject(dictionary);
    }

    /// <summary>
    /// Two-level map: location id to priority to that priority's stats, all evaluated at the given
    /// time.
    /// </summary>
    public JsonObject GetWebPageTestPerPriorityMetadata(DateTime utcNow)
    {
        var dictionary = new Dictionary<string, JsonObject>();
        lock (_lockDictionary)
        {
            foreach (var pair in _dictionaryData)
            {
                var stats = pair.Value.GetPerPriorityQueueStats(utcNow);
                IDictionary<string, JsonObject> fieldDictionary = new Dictionary<string, JsonObject>(stats.Count);
                foreach (var s in stats)
                {
                    fieldDictionary[s.Key.ToString()] = new JsonObject(s.Value);
                }

                dictionary[pair.Key.ToString()] = new JsonObject(fieldDictionary);
            }
        }

        return new JsonObject(dictionary);
    }

    /// <summary>
    /// The values are copied under the lock, and each queue is then asked outside it; Any stops at
    /// the first queue reporting a ready test.
    /// </summary>
    public bool AnyScheduledTestsReady()
    {
        List<WebPageTestQueue> queues;
        lock (_lockDictionary)
        {
            queues = _dictionaryData.Values.ToList();
        }

        return queues.Any(w => w.AnyScheduledTestsReady());
    }

    /// <summary>
    /// Sums ready instant and SAAS tests over a copied list of queues, using a single utcNow so
    /// that every queue is judged at the same instant.
    /// </summary>
    public int GetTotalQueueJobsCount()
    {
        var queues = GetListQueues();
        var totalCount = 0;
        var utcNow = DateTime.UtcNow;
        foreach (var queue in queues)
        {
            totalCount += queue.GetCountTestsReady(utcNow, true, true);
        }

        return totalCount;
    }
    #endregion
}
