/*
 * Polls the schedule server for tests on behalf of every non-browser monitor set and, where there
 * is one, the browser monitor set. Each returned test is routed either to the browser request job
 * or to the matching non-browser job pool. The single instance is built by Init from the
 * synthetic-node configuration: heavy monitor sets point it at the browser request job, and every
 * other set gets its own NonBrowserMonitorJobPool. On each cycle, HasMoreWebRequests decides which
 * sets may ask for tests and how many, GetNextWebRequestUrl turns that into the request URL, and
 * the valid-response handler distributes the tests. The idle and resume flags and the check time
 * written by HasMoreWebRequests are read by the handler, so the two work as a pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Library
{
    public class NonBrowserScheduleServerRequestJob : BaseScheduleServerRequestJob
    {
        private const string ClassName = "NonBrowserScheduleServerRequestJob";
        private const string ParameterIsActive = "NonBrowserScheduleServerRequestJobIsActive";
        private const string ParameterIsActiveDescription = "Is true, the SN-Service will use the 'NonBrowserMonitorJobPools' for handling non-browser jobs (needed for OnPrem).";
        private const bool ParameterIsActiveDefault = true;

        private const string ParameterAllowNonBrowserTestsToResumeWhenNoBrowserTestsActive = "NonBrowserScheduleServerRequestJobAllowNonBrowserTestsToResumeWhenNoBrowserTestsActive";
        private const string ParameterAllowNonBrowserTestsToResumeWhenNoBrowserTestsActiveDescription = "Is true, it'll allow the non-browser tests to be requested as long as no Browser tests are currently running.";
        private const bool ParameterAllowNonBrowserTestsToResumeWhenNoBrowserTestsActiveDefault = false;

        private const string ParameterPauseMSecFromBrowserMonitorSet = "NonBrowserScheduleServerRequestJobPauseMSecFromBrowserMonitorSet";
        private const string ParameterPauseMSecFromBrowserMonitorSetDescription =
              "Sets the pause (in milliseconds) to apply before the first non-browser monitor set with tests after having found new browser tests to run.\n"
            + "This is needed in order to reduce DNS contention between browser and non-browser tests since simultaneous tests can have an impact on DNS timings.";
        /// <summary>
        /// Each limits object supplies, through DefaultInt, the starting value of its static field
        /// below; AddParameters registers the same limits with the configuration container.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterPauseMSecFromBrowserMonitorSetLimits =
            new ConfigParameterIntegerLimits(2000, 0, 15000);

        private const string ParameterPauseMSecBetweenNonBrowserMonitorSets = "NonBrowserScheduleServerRequestJobPauseMSecBetweenNonBrowserMonitorSets";
        private const string ParameterPauseMSecBetweenNonBrowserMonitorSetsDescription =
              "Sets the pause (in milliseconds) to apply between sets of new non-browser tests from different monitor sets.\n"
            + "This is needed in order to reduce DNS contention, whereby it was found that having more tests starting simultaneously across multiple monitor-sets "
            + "can have an impact on the DNS timings of the SNO & SNE-based tests.";
        private static readonly ConfigParameterIntegerLimits ParameterPauseMSecBetweenNonBrowserMonitorSetsLimits =
            new ConfigParameterIntegerLimits(1000, 0, 10000);

        private const string ParameterRunFreqSec = "NonBrowserScheduleServerRequestJobRunFreqSec";
        private const string ParameterRunFreqSecDescription = "Sets the run-frequency (in seconds) for the 'NonBrowserScheduleServerRequestJob'.";
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecLimits =
            new ConfigParameterIntegerLimits(5, 2, 20);

        private const string ParameterRunFreqSecNonBrowser = "NonBrowserScheduleServerRequestJobRunFreqSecNonBrowser";
        private const string ParameterRunFreqSecNonBrowserDescription = "Sets the idling run-frequency (in seconds) for the non-browser tests in the 'NonBrowserScheduleServerRequestJob'";
        private static readonly ConfigParameterIntegerLimits ParameterRunFreqSecNonBrowserLimits =
            new ConfigParameterIntegerLimits(5, 2, 20);

        private const string ParameterResumeFreqMSecNonBrowser = "NonBrowserScheduleServerRequestJobResumeFreqMSecNonBrowser";
        private const string ParameterResumeFreqMSecNonBrowserDescription = "Sets the resume-frequency (in milliseconds) for non-browser tests in the 'NonBrowserScheduleServerRequestJob', indicating how quickly the job can request new non-browser tests after having finished one.";
        private static readonly ConfigParameterIntegerLimits ParameterResumeFreqMSecNonBrowserLimits =
            new ConfigParameterIntegerLimits(2000, 1000, 30000);

        private const string ParameterNonBrowserTestRunRateThrottleIntervalLength = "NonBrowserTestRunRateThrottleIntervalLength";
        private const string ParameterNonBrowserTestRunRateThrottleIntervalLengthDescription = "Sets the length of the sliding interval of time during which a number of non-browser tests can start";
        private static readonly ConfigParameterIntegerLimits ParameterNonBrowserTestRunRateThrottleIntervalLengthLimits =
            new ConfigParameterIntegerLimits(200, 1, 5000);

        private const string ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerInterval = "NonBrowserTestRunRateThrottleNumberTestStartsPerInterval";
        private const string ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerIntervalDescription = "Sets the number of non-browser tests that can start during a sliding interval of time";
        private static readonly ConfigParameterIntegerLimits ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerIntervalLimits =
            new ConfigParameterIntegerLimits(2, 1, 2000);

        /// <summary>
        /// Guards only the creation of the single instance in Init.
        /// </summary>
        private static object _lockObject = new object();
        private static NonBrowserScheduleServerRequestJob _instance = null;

        /// <summary>
        /// Static settings, each seeded from its default and overwritten by the OnSetValue handlers
        /// registered in AddParameters. Most are read live each cycle, but _runFreqSec is handed to
        /// the base constructor only once, so a later change to it is not passed on by that call.
        /// </summary>
        private static bool _allowNonBrowserTestsToResumeWhenNoBrowserTestsActive = false;

        private static bool _isActive = ParameterIsActiveDefault;

        private static int _pauseMSecFromBrowserMonitorSet = ParameterPauseMSecFromBrowserMonitorSetLimits.DefaultInt;
        private static int _pauseMSecBetweenNonBrowserMonitorSets = ParameterPauseMSecBetweenNonBrowserMonitorSetsLimits.DefaultInt;
        private static int _runFreqSec = ParameterRunFreqSecLimits.DefaultInt;
        private static int _runFreqSecNonBrowser = ParameterRunFreqSecNonBrowserLimits.DefaultInt;
        private static int _resumeFreqMSecNonBrowser = ParameterResumeFreqMSecNonBrowserLimits.DefaultInt;
        private static int _nonBrowserTestRunRateThrottleIntervalLength = ParameterNonBrowserTestRunRateThrottleIntervalLengthLimits.DefaultInt;
        private static int _nonBrowserTestRunRateThrottleNumberTestStartsPerInterval = ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerIntervalLimits.DefaultInt;

        /// <summary>
        /// Per-cycle state shared between HasMoreWebRequests and the response handler.
        /// _hasNewNonBrowserTests becomes true when the handler gives a pool tests and is cleared
        /// when a resume window is used; the idle and resume flags record which window the last
        /// check opened.
        /// </summary>
        private bool _hasNewNonBrowserTests;
        private bool _hasPendingBrowserTests;
        private bool _isNonBrowserIdleEnough;
        private bool _isNonBrowserResume;
        /// <summary>
        /// Group number of the first heavy monitor set, recorded only when a browser request job
        /// exists; null means no browser tests are requested or routed.
        /// </summary>
        private byte? _browserMonitorSetId;

        /// <summary>
        /// The default DateTime values let the first idle check succeed, because the time elapsed
        /// since DateTime.MinValue is far above any run frequency.
        /// </summary>
        private DateTime _utcCurrentNonBrowserCheck;
        private DateTime _utcLastNonBrowserCheckIdle;
        private DateTime _utcLastNonBrowserCheckResume;

        /// <summary>
        /// Rebuilt every cycle as a map from monitor set id to the number of tests to ask for. Only
        /// sets with a positive count are present, and an empty map means no request is made.
        /// </summary>
        private Dictionary<byte, byte> _dictionaryMonitorGroupMaxTests =
            new Dictionary<byte, byte>(11);

        /// <summary>
        /// The dictionary and the list hold the same pools: the dictionary looks a pool up by group
        /// number when routing, and the list keeps configuration order for iteration and for the
        /// pause sequence.
        /// </summary>
        private Dictionary<byte, NonBrowserMonitorJobPool> _dictionaryNonBrowserMonitorJobPools =
            new Dictionary<byte, NonBrowserMonitorJobPool>(11);

        private List<NonBrowserMonitorJobPool> _listNonBrowserMonitorJobPools =
            new List<NonBrowserMonitorJobPool>(5);

        /// <summary>
        /// Reusable buffer for the browser tests collected from one response; it is emptied after
        /// they are handed off.
        /// </summary>
        private List<SyntheticNodeTest> _listTestsBrowser =
            new List<SyntheticNodeTest>(16);

        private int _countNonBrowserJobPools;

        /// <summary>
        /// Parallel-job limits of the first pool whose flags target any single-object type, or any
        /// emulated type; each stays 0 when no pool targets those types.
        /// </summary>
        private int _maxParallelJobsSingleObject;
        private int _maxParallelJobsEmulated;

        private ScheduleServerRequestJob _browserRequestJob;

        private string _urlFormat;

        /// <summary>
        /// Uses the configuration current at construction time. A null configuration or null
        /// monitor-set array leaves the job with no pools and no browser job, so IsEnabled is false
        /// and no response handler is attached.
        /// </summary>
        private NonBrowserScheduleServerRequestJob(INotifyNetworkOutage notifyNetworkOutage)
            : base(notifyNetworkOutage, AvailableMonitorType.Unidentified, _runFreqSec, 0)
        {
            SyntheticNodeConfigurationData snConfigData = SyntheticNodeConfigurationJob.ConfigurationDataCurrent;
            FeederSyntheticMonitorSet[] monitorSets = snConfigData?.MonitorSets;

            // Two-stage format: this call fills in the fixed parameter names and values and turns
            // {{0}} and {{1}} into placeholders, giving "{0}?a=q&mgd={1}&f=3&v=62" when the binary
            // format is on, or f=0 otherwise. GetNextWebRequestUrl later fills in the server URL
            // and the monitor group details.
            _urlFormat = string.Format(CultureInfo.InvariantCulture,
                "{{0}}?{0}={1}&{2}={{1}}&{3}={4}&{5}={6}",
                "a", "q",
                "mgd",
                "f", SyntheticNodeUtility.ScheduleServerRequestFormatBinary ? 3 : 0,
                "v", 62);

            if (monitorSets != null)
            {
                int countCores = snConfigData.CoresPerMachineToUse;

                int maxParallelJobs;

                NonBrowserMonitorJobPool nonBrowserMonitorJobPool;

                foreach (var monitorSet in monitorSets)
                {
                    // Heavy sets get no pool; they are served by the browser
                    // ScheduleServerRequestJob. Only the first heavy set's group number is kept,
                    // and none is kept while that job's Instance is null.
                    if (monitorSet.IsHeavy)
                    {
                        _browserRequestJob = ScheduleServerRequestJob.Instance;

                        if ((_browserRequestJob != null) && !_browserMonitorSetId.HasValue)
                        {
                            _browserMonitorSetId = monitorSet.GroupNumber;
                        }

                        continue;
                    }

                    // Capped at 64 jobs per pool: 8 cores with 4 jobs per core gives 32, while 20
                    // cores with 4 gives 80, which is clamped to 64.
                    maxParallelJobs = Math.Min(64, countCores * monitorSet.JobsPerCore);

                    nonBrowserMonitorJobPool = new NonBrowserMonitorJobPool(
                        monitorSet.GroupNumber, monitorSet.MonitorTypeBitFlags, maxParallelJobs);

                    _listNonBrowserMonitorJobPools.Add(nonBrowserMonitorJobPool);
                    // The indexer overwrites: a repeated group number replaces the earlier
                    // dictionary entry, while both pools stay in the list.
                    _dictionaryNonBrowserMonitorJobPools[monitorSet.GroupNumber] = nonBrowserMonitorJobPool;

                    // Registers the pool with the monitor query singleton so that its
                    // GetMonitorResults page can be queried.
                    MonitorQuerySingleton.Instance.Add(nonBrowserMonitorJobPool);

                    if ((_maxParallelJobsSingleObject == 0) && SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(
                        SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticSingleObject, monitorSet.MonitorTypeBitFlags))
                    {
                        _maxParallelJobsSingleObject = maxParallelJobs;
                    }

                    if ((_maxParallelJobsEmulated == 0) && SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(
                        SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticEmulated, monitorSet.MonitorTypeBitFlags))
                    {
                        _maxParallelJobsEmulated = maxParallelJobs;
                    }
                }

                // Cached once and used as the loop bound and in the enabled checks; the list is
                // not changed after construction.
                _countNonBrowserJobPools = _listNonBrowserMonitorJobPools.Count;

                // The response handler is attached only when there is somewhere to send tests: a
                // browser job or at least one pool.
                if (IsEnabled)
                {
                    OnValidWebResponse += NonBrowserScheduleServerRequestJob_OnValidWebResponse;
                }
            }
        }

        public static NonBrowserScheduleServerRequestJob Instance
        {
            get
            {
                return _instance;
            }
        }

        public static bool IsActive
        {
            get
            {
                return _isActive;
            }
        }

        public byte? BrowserMonitorSetId
        {
            get
            {
                return _browserMonitorSetId;
            }
        }

        /// <summary>
        /// Returns null when there are no pools; otherwise returns the first pool in configuration
        /// order.
        /// </summary>
        public NonBrowserMonitorJobPool FirstJobPool
        {
            get
            {
                if (0 >= _countNonBrowserJobPools)
                {
                    return null;
                }

                return _listNonBrowserMonitorJobPools[0];
            }
        }

        public bool IsEnabled
        {
            get
            {
                return ((_browserRequestJob != null) || (0 < _countNonBrowserJobPools));
            }
        }

        public int MaxParallelJobsEmulated
        {
            get
            {
                return _maxParallelJobsEmulated;
            }
        }

        public int MaxParallelJobsSingleObject
        {
            get
            {
                return _maxParallelJobsSingleObject;
            }
        }

        public int NonBrowserTestRunRateThrottleIntervalLength
        {
            get
            {
                return _nonBrowserTestRunRateThrottleIntervalLength;
            }
        }

        public int NonBrowserTestRunRateThrottleNumberTestStartsPerInterval
        {
            get
            {
                return _nonBrowserTestRunRateThrottleNumberTestStartsPerInterval;
            }
        }

        /// <summary>
        /// Log suffix naming why non-browser sets were included, checked in the same priority as
        /// the routing rule: the no-pending-browser rule first, then the idle window, then the
        /// resume window. It is empty when none of them applies.
        /// </summary>
        protected override string MakeRequestLogDetails
        {
            get
            {
                if (!_allowNonBrowserTestsToResumeWhenNoBrowserTestsActive || _hasPendingBrowserTests)
                {
                    if (!_isNonBrowserIdleEnough)
                    {
                        if (!_isNonBrowserResume)
                        {
                            return string.Empty;
                        }

                        return " - resume non-browser";
                    }

                    return " - idle non-browser";
                }

                return " - no pending browser";
            }
        }

        /// <summary>
        /// Registers each setting with the container. The handlers write the static fields whenever
        /// a value is set, so most new values are picked up on the next cycle without a new
        /// instance.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter parameter;

            parameter = new ConfigParameter(ParameterIsActive, ParameterIsActiveDescription, ParameterIsActiveDefault);
            parameter.OnSetValue += (sender, e) => _isActive = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterAllowNonBrowserTestsToResumeWhenNoBrowserTestsActive,
                ParameterAllowNonBrowserTestsToResumeWhenNoBrowserTestsActiveDescription,
                ParameterAllowNonBrowserTestsToResumeWhenNoBrowserTestsActiveDefault);
            parameter.OnSetValue += (sender, e) => _allowNonBrowserTestsToResumeWhenNoBrowserTestsActive = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterPauseMSecFromBrowserMonitorSet, ParameterPauseMSecFromBrowserMonitorSetDescription, ParameterPauseMSecFromBrowserMonitorSetLimits);
            parameter.OnSetValue += (sender, e) => _pauseMSecFromBrowserMonitorSet = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterPauseMSecBetweenNonBrowserMonitorSets, ParameterPauseMSecBetweenNonBrowserMonitorSetsDescription, ParameterPauseMSecBetweenNonBrowserMonitorSetsLimits);
            parameter.OnSetValue += (sender, e) => _pauseMSecBetweenNonBrowserMonitorSets = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterRunFreqSec, ParameterRunFreqSecDescription, ParameterRunFreqSecLimits);
            parameter.OnSetValue += (sender, e) => _runFreqSec = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);

            new IntConfigParameter(ParameterRunFreqSecNonBrowser, ParameterRunFreqSecNonBrowserDescription, ParameterRunFreqSecNonBrowserLimits,
                ConfigParameter.InputTypes.Textbox,
                v => _runFreqSecNonBrowser = v)
                .AddTo(parameters);

            new IntConfigParameter(ParameterResumeFreqMSecNonBrowser, ParameterResumeFreqMSecNonBrowserDescription, ParameterResumeFreqMSecNonBrowserLimits,
                ConfigParameter.InputTypes.Textbox,
                v => _resumeFreqMSecNonBrowser = v)
                .AddTo(parameters);

            parameter = new ConfigParameter(ParameterNonBrowserTestRunRateThrottleIntervalLength, ParameterNonBrowserTestRunRateThrottleIntervalLengthDescription, ParameterNonBrowserTestRunRateThrottleIntervalLengthLimits);
            parameter.OnSetValue += (sender, e) => _nonBrowserTestRunRateThrottleIntervalLength = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerInterval, ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerIntervalDescription, ParameterNonBrowserTestRunRateThrottleNumberTestStartsPerIntervalLimits);
            parameter.OnSetValue += (sender, e) => _nonBrowserTestRunRateThrottleNumberTestStartsPerInterval = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);
        }

        /// <summary>
        /// Creates the single instance under the lock; any later call throws
        /// InvalidOperationException instead of returning the existing instance.
        /// notifyNetworkOutage may be null and is passed straight to the base.
        /// </summary>
        public static NonBrowserScheduleServerRequestJob Init(INotifyNetworkOutage notifyNetworkOutage = null)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new NonBrowserScheduleServerRequestJob(notifyNetworkOutage);

                    return _instance;
                }
            }

            throw new InvalidOperationException(string.Format(
                "The '{0}' has already been initialized.", nameof(NonBrowserScheduleServerRequestJob)));
        }

        public override bool DoWork()
        {
            // Pools are started on the first work iteration rather than in the constructor, and
            // never in test mode; later iterations go straight to the base.
            if (_isFirstIteration)
            {
                _isFirstIteration = false;

                if (!IsInTestMode)
                {
                    foreach (NonBrowserMonitorJobPool nonBrowserMonitorJobPool in _listNonBrowserMonitorJobPools)
                    {
                        nonBrowserMonitorJobPool.Start();
                    }
                }
            }

            return base.DoWork();
        }

        /// <summary>
        /// Direct tests skip the HTTP request and go through the base validation with the payload
        /// supplied here.
        /// </summary>
        public override void ExecuteDirectTests(byte[] testPayload, byte monitorSetId, string workflowId, string testId, DateTime expectedRuntime)
        {
            ValidateResponseData(testPayload, monitorSetId, workflowId, testId, expectedRuntime);
        }

        /// <summary>
        /// Pauses the request job first and then each pool in list order. Resume mirrors this,
        /// while ResumeWithoutPool resumes only the request job and leaves the pools as they are.
        /// </summary>
        public override void Pause()
        {
            base.Pause();

            foreach (NonBrowserMonitorJobPool nonBrowserMonitorJobPool in _listNonBrowserMonitorJobPools)
            {
                nonBrowserMonitorJobPool.Pause();
            }
        }

        public override void Resume()
        {
            base.Resume();

            foreach (NonBrowserMonitorJobPool nonBrowserMonitorJobPool in _listNonBrowserMonitorJobPools)
            {
                nonBrowserMonitorJobPool.Resume();
            }
        }

        protected override void ResumeWithoutPool()
        {
            base.Resume();
        }

        protected override bool HasMoreWebRequests()
        {
            // In free-standing mode no schedule-server request is made. Both flags are forced true
            // so the routing rule in the response handler admits non-browser tests.
            if (CommonConfiguration.FreeStandingHarmonyEnabled)
            {
                _isNonBrowserIdleEnough = true;
                _isNonBrowserResume = true;

                return false;
            }

            // Cleared on every call so that no set from the previous cycle is requested again.
            _dictionaryMonitorGroupMaxTests.Clear();

            if (!IsInTestMode && IsEnabled)
            {
                _hasPendingBrowserTests = false;

                byte maxTests;
                // Cap per monitor set, applied to each positive count with Math.Min: a pool
                // wanting 40 tests under a cap of 20 asks for 20.
                byte maxTestsLimit = (byte)SyntheticNodeUtility.MaxTestsToRequest;

                if (_browserMonitorSetId.HasValue)
                {
                    // Asks the browser job how many tests it can take. Through the out parameter
                    // it also reports whether browser tests are still pending, which gates the
                    // no-pending-browser rule below.
                    maxTests = (byte)_browserRequestJob
                        .UpdateMaxTestsToRequest(false, out _hasPendingBrowserTests);

                    if (0 < maxTests)
                    {
                        _dictionaryMonitorGroupMaxTests[_browserMonitorSetId.Value] = Math.Min(maxTests, maxTestsLimit);
                    }
                }

                if (0 < _countNonBrowserJobPools)
                {
                    _utcCurrentNonBrowserCheck = DateTime.UtcNow;
                    TimeSpan timeSpan = (_utcCurrentNonBrowserCheck - _utcLastNonBrowserCheckIdle);
                    // The idle window opens when at least _runFreqSecNonBrowser seconds have
                    // passed since the last idle window, or when the difference is negative
                    // because the clock moved back. With the default of 5 s, checks 3 s apart keep
                    // it closed and checks 6 s apart open it.
                    _isNonBrowserIdleEnough = ((timeSpan.TotalSeconds >= _runFreqSecNonBrowser)
                        || (timeSpan.TotalSeconds < 0));
                    // The resume window opens only after the handler has given a pool new tests,
                    // and only once _resumeFreqMSecNonBrowser ms have passed since then. With the
                    // default of 2000 ms, a check 2500 ms later opens it and one 1500 ms later
                    // does not.
                    _isNonBrowserResume = (_hasNewNonBrowserTests
                        && ((_utcCurrentNonBrowserCheck - _utcLastNonBrowserCheckResume).TotalMilliseconds
                            >= _resumeFreqMSecNonBrowser));

                    // Non-browser sets ask for tests only when the setting allows it and no
                    // browser tests are pending, or when an idle or resume window is open;
                    // otherwise only the browser set is requested this cycle.
                    if ((_allowNonBrowserTestsToResumeWhenNoBrowserTestsActive && !_hasPendingBrowserTests)
                        || (_isNonBrowserIdleEnough || _isNonBrowserResume))
                    {
                        // Opening a window uses it up: the idle timestamp restarts the idle
                        // period, and clearing _hasNewNonBrowserTests keeps the resume window shut
                        // until the handler enqueues tests again.
                        if (_isNonBrowserIdleEnough)
                        {
                            _utcLastNonBrowserCheckIdle = _utcCurrentNonBrowserCheck;
                        }

                        if (_isNonBrowserResume)
                        {
                            _hasNewNonBrowserTests = false;
                        }

                        for (int i = 0; i < _countNonBrowserJobPools; i++)
                        {
                            NonBrowserMonitorJobPool nonBrowserMonitorJobPool = _listNonBrowserMonitorJobPools[i];

                            // A pool with no free capacity reports 0 and is left out of the map.
                            maxTests = (byte)nonBrowserMonitorJobPool.MaxTestsToRequest;

                            if (0 < maxTests)
                            {
                                _dictionaryMonitorGroupMaxTests[nonBrowserMonitorJobPool.MonitorSetId] = Math.Min(maxTests, maxTestsLimit);
                            }
                        }
                    }
                }

                // Resets the base request state; a request is queued only when at least one set
                // has a positive count.
                ClearMakeRequest(true);

                if (0 < _dictionaryMonitorGroupMaxTests.Count)
                {
                    MakeRequest(0, false);
                }
            }

            return base.HasMoreWebRequests();
        }

        /// <summary>
        /// Normal requests fill _urlFormat with the server URL and the encoded monitor group map;
        /// when a manual test id is set, the base URL is used instead.
        /// </summary>
        protected override string GetNextWebRequestUrl()
        {
            if (!HasManualTestId)
            {
                return string.Format(CultureInfo.InvariantCulture, _urlFormat,
                    SyntheticNodeUtility.ScheduleServerUrl,
                    ScheduleServerUtility.CreateMonitorGroupDetailsString(_dictionaryMonitorGroupMaxTests));
            }

            return base.GetNextWebRequestUrl();
        }

        /// <summary>
        /// Stops every pool before the base job terminates.
        /// </summary>
        protected override void Terminate()
        {
            foreach (NonBrowserMonitorJobPool nonBrowserMonitorJobPool in _listNonBrowserMonitorJobPools)
            {
                nonBrowserMonitorJobPool.Stop();
            }

            base.Terminate();
        }

        private void NonBrowserScheduleServerRequestJob_OnValidWebResponse(object sender, ScheduleServerRequestJobEventArgs e)
        {
            // In test mode the handler ignores responses entirely.
            if (!IsInTestMode)
            {
                IList<SyntheticNodeTest> listTestsChecked = e.ListTests;

                if (CheckInQueueDictionary(listTestsChecked))
                {
                    _listTestsBrowser.Clear();
                    // Reset here so that it ends true only if this response gives some pool new
                    // tests.
                    _hasNewNonBrowserTests = false;

                    bool isFirstSetWithNewTestsNonBrowser = false;
                    bool hasNewTestsBrowser = false;
                    int countTestsChecked = listTestsChecked.Count;
                    int indexTest;
                    int indexSet;
                    long monitorTypeBitFlags = 0;

                    for (indexTest = 0; indexTest < countTestsChecked; indexTest++)
                    {
                        SyntheticNodeTest test = listTestsChecked[indexTest];
                        // Real-time summary bits are masked out of a local copy so they play no
                        // part in routing; the test's own flags are not changed.
                        monitorTypeBitFlags = test.MonitorTypeBitFlags & ~SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticRealTimeSummary;

                        // Tests tagged MobileApps are renumbered to MobileApp before the lookup,
                        // so they route to that group's pool.
                        if (test.GroupNumber == (byte)AvailableMonitorGroup.MobileApps)
                        {
                            test.GroupNumber = (byte)AvailableMonitorGroup.MobileApp;
                        }

                        NonBrowserMonitorJobPool nonBrowserMonitorJobPool = null;

                        // Browser or streaming tests of the browser set go to the browser job and
                        // are removed from the in-queue dictionary here. A browser test with
                        // another group number falls through to the non-browser rule.
                        if ((_browserRequestJob != null) && SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(
                            monitorTypeBitFlags, SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrStreaming)
                            && (test.GroupNumber == _browserMonitorSetId))
                        {
                            _listTestsBrowser.Add(test);
                            RemoveFromInQueueDictionary(test);
                        }
                        else if ((_allowNonBrowserTestsToResumeWhenNoBrowserTestsActive && !_hasPendingBrowserTests)
                            || _isNonBrowserIdleEnough || _isNonBrowserResume)
                        {
                            // A test reaches a pool only if its group number has a pool and its
                            // masked flags share a bit with the pool's flags. Otherwise, or when
                            // no window is open, this handler does not enqueue it anywhere.
                            if (_dictionaryNonBrowserMonitorJobPools.TryGetValue(test.GroupNumber, out nonBrowserMonitorJobPool)
                                    && SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(
                                        monitorTypeBitFlags, nonBrowserMonitorJobPool.MonitorTypeBitFlags))
                            {
                                nonBrowserMonitorJobPool.EnqueueNewTest(test);
                            }
                        }
                    }

                    // Browser tests are handed over in one batch, before any pool, so the browser
                    // set starts first.
                    if (0 < _listTestsBrowser.Count)
                    {
                        _browserRequestJob.EnqueueTests(_listTestsBrowser);
                        _listTestsBrowser.Clear();
                        hasNewTestsBrowser = true;
                    }

                    // Pools are released in list order with pauses between them; the sleeps block
                    // the thread running this handler. Example: with browser tests enqueued and
                    // new tests in pools A and C but not B, it sleeps
                    // _pauseMSecFromBrowserMonitorSet (default 2000 ms) before A, nothing for B,
                    // and _pauseMSecBetweenNonBrowserMonitorSets (default 1000 ms) before C.
                    // Without browser tests, A starts at once and C after the between-sets pause.
                    for (indexSet = 0; indexSet < _countNonBrowserJobPools; indexSet++)
                    {
                        NonBrowserMonitorJobPool nonBrowserMonitorJobPool = _listNonBrowserMonitorJobPools[indexSet];

                        if (0 < nonBrowserMonitorJobPool.CountNewTests)
                        {
                            if (hasNewTestsBrowser)
                            {
                                Thread.Sleep(_pauseMSecFromBrowserMonitorSet);
                                hasNewTestsBrowser = false;
                                isFirstSetWithNewTestsNonBrowser = true;
                            }
                            else if (isFirstSetWithNewTestsNonBrowser)
                            {
                                Thread.Sleep(_pauseMSecBetweenNonBrowserMonitorSets);
                            }
                            else
                            {
                                isFirstSetWithNewTestsNonBrowser = true;
                            }

                            _hasNewNonBrowserTests = true;
                            // The resume timer starts from the time of the last HasMoreWebRequests
                            // check, not from now, so the sleeps above count toward the resume
                            // delay.
                            _utcLastNonBrowserCheckResume = _utcCurrentNonBrowserCheck;
                            // Moves this pool's staged tests into its queue and empties its
                            // staging list.
                            nonBrowserMonitorJobPool.EnqueueNewTests();
                        }
                    }
                }
            }
        }
    }
}
