/*
 * Runs one synthetic check per dequeued test on a single reusable WinHttp connection: a plain
 * HTTP(S) request with manually followed redirects, or an ICMP/TCP/UDP ping, a TCP/UDP port probe,
 * NTP, or, when the Cp-Custom-Monitor request header selects one, an SSL, Wifi or SMTP plug-in
 * run. Dequeue builds the ordered list of monitor types for the test, and Run dispatches on the
 * current type and fills per-type data fields. ProcessResult then wraps that data into results
 * objects, sets totals and connection indexes, and hands off to FinalizeTestResults for alerts,
 * webhooks, capture upload and server enqueueing. Per-run caches of DNS resolutions, host data and
 * capture files are cleared at the start of each HTTP run, while a static counter tracks running
 * jobs across every instance.
 */
namespace MivoRia.Hawk.Synthetic.Library
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using MivoRia.Agent.Monitor.Domain.Entities;
    using MivoRia.Agent.Monitor.Sdk;
    using MivoRia.Agent.Monitor.Sdk.Interfaces;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Common.CaptureServer.Library;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using Hawk.Synthetic.Library;
    using Hawk.Synthetic.Library.BusinessObjects;

    using Regex = MivoRia.Common.Shared.SafeRegex.Regex;
    using Har = MivoRia.Common.Core.Har;
    using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

    public class SingleObjectWinHttpJob : BaseWinHttpJob
    {
        /// <summary>
        /// Shared empty read-only dictionary, allocated once for the whole class.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, object> EmptyResultsTable =
            new Dictionary<string, object>();

        /// <summary>
        /// Captures the digits after "max-age=", with an optional opening quote and in any letter
        /// case, so both max-age=600 and MAX-AGE="600" yield group 1 = "600".
        /// </summary>
        private static readonly Regex RegexStrictTransportSecurityMaxAge = new Regex(
            @"max-age=""?(\d+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Static, so it counts running DoWork calls across every instance; it is only changed
        /// through Interlocked so concurrent jobs see a consistent value.
        /// </summary>
        private static int _activeJobs;
        /// <summary>
        /// Capture files collected during a web run, kept sorted by their byte key; cleared at the
        /// start of RunWinHttp and later passed to DoPostProcessingWeb and UploadCaptureData.
        /// </summary>
        private SortedDictionary<byte, CaptureFileData> _dictionaryCaptureFileData;
        /// <summary>
        /// Per-run DNS cache: host name maps to a pair of (address came from a regex override,
        /// address string). Filled by the pre-resolve and resolve handlers and emptied by
        /// ClearResolves.
        /// </summary>
        private Dictionary<string, KeyValuePair<bool, string>> _dictionaryResolves;
        /// <summary>
        /// Per-run host cache used by GetHostData; each entry carries cookies and the
        /// strict-transport flag for that host. Emptied by PrepareHosts.
        /// </summary>
        protected Dictionary<string, WinHttpHostData> _dictionaryHosts;
        protected bool _ignoreFileSizeLimits;
        /// <summary>
        /// Blocked time removed from the page metric in PrepareWinHttpData;
        /// CalculateTotalTestTimeMSec subtracts it again when it falls back to the raw timer.
        /// </summary>
        private int _pageBlockedTimeMSec;
        /// <summary>
        /// Performance-counter ticks per second, read once in the constructor and used by
        /// CheckStepExpiration to turn tick differences into seconds.
        /// </summary>
        private long _performanceFreq;
        private SingleObjectScheduleServerRequestJob _singleObjectScheduleServerRequestJob;
        private SingleObjectWinHttpJobPool _winHttpJobPool;

        /// <summary>
        /// Head of the results chain for the whole test; for emulated multi-step tests later steps
        /// hang off it through NextStep, and every error and total check starts here.
        /// </summary>
        private PrimaryBaseSyntheticNodeTestResultsData _primaryBaseSyntheticNodeTestResultsDataFirst;
        protected SyntheticNodeSingleObjectTestResultsData _syntheticNodeSingleObjectTestResultsDataFirst;
        /// <summary>
        /// Results object for the step currently being built; it equals the First field for step 0
        /// and differs for later emulated steps.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData _primaryBaseSyntheticNodeTestResultsData;
        protected SyntheticNodeSingleObjectTestResultsData _syntheticNodeSingleObjectTestResultsData;
        /// <summary>
        /// Guards the one-time WinHttp setup in DoWork so event handlers are subscribed only once
        /// per instance.
        /// </summary>
        protected bool _hasOnConnectEventBeenSetup;
        /// <summary>
        /// Incremented for each new connection by the OnConnection handler and reset to 0 per run,
        /// so the first connection gets index 1.
        /// </summary>
        protected Int16 _connectionIndex;
        /// <summary>
        /// Metric produced by a mini-HAR root run; when set it takes priority over PageMetric in
        /// PrepareWinHttpData.
        /// </summary>
        protected SyntheticNodeWaterfallMetric _metricFromMiniHarEntry;

        /// <summary>
        /// Copied from the test in PrepareRequestHeaders; the delay flag decides whether the
        /// pre-wait handler may sleep.
        /// </summary>
        protected bool _hasRequestsWithBlock;
        protected bool _hasRequestsWithDelay;
        /// <summary>
        /// Time limits computed by GetMaxTestTimeSec: the step limit in seconds and the same value
        /// in milliseconds for the transaction limit, e.g. 30 s gives 30000 ms.
        /// </summary>
        protected Int32 _maxStepTimeSec;
        protected Int32 _maxTransactionTimeMSec;

        // use for clear cache before the test. Can manually turn off for local system.
        private DnsCmdClearCacheJob _dnsCmdClearCacheJob;

        /// <summary>
        /// Raw outcome of the non-HTTP checks; GetNewSyntheticNodeTestResultsData attaches these to
        /// new results objects, so the Run step must fill them first.
        /// </summary>
        private NtpData _ntpData;
        private PingData _pingData;
        private PortTcpData _portTcpData;
        private SslData _sslData;
        private WifiData _wifiData;
        private SmtpData _smtpData;

        private SyntheticNodeWaterfallMetric _pageMetric;
        /// <summary>
        /// Performance-counter value at the start of the current step, set by
        /// ResetCurrentStepPerformanceCounter and compared against in CheckStepExpiration.
        /// </summary>
        private long _performanceCounterCurrentStepStart;

        private SyntheticNodeNtpTestResultsData _syntheticNodeNtpTestResultsData;
        private SyntheticNodePingTestResultsData _syntheticNodePingTestResultsData;
        private SyntheticNodePortTcpTestResultsData _syntheticNodePortTcpTestResultsData;
        private SyntheticNodeSslTestResultsData _syntheticNodeSslTestResultsData;
        private SyntheticNodeWifiTestResultsData _syntheticNodeWifiTestResultsData;

        /// <summary>
        /// Ordered list of host-pattern regexes with their override addresses, taken from the test
        /// by PrepareRequestHeaders and read by the pre-resolve handler.
        /// </summary>
        protected IList<KeyValuePair<Regex, String>> _listDnsPreparedRegexOverrides;
        /// <summary>
        /// The one connection wrapper around this job's WinHttp object; created once in DoWork and
        /// returned for every host by GetNextConnection and GetConnectionFromHost.
        /// </summary>
        private WinHttpConnectionData _connectionData;
        protected WebSocketUtility _wsUtility;

        protected SyntheticNodeWaterfallMetric PageMetric
        {
            get { return _pageMetric; }
            set { _pageMetric = value; }
        }

        public SingleObjectWinHttpJob()
        {
            _dictionaryCaptureFileData = new SortedDictionary<byte, CaptureFileData>();
            // Both caches are created with a preset capacity so typical runs add hosts without
            // resizing.
            _dictionaryResolves = new Dictionary<string, KeyValuePair<bool, string>>(501);
            _dictionaryHosts = new Dictionary<string, WinHttpHostData>(501);
            // Reads the tick rate once; CheckStepExpiration divides tick differences by it.
            StopWatch.QueryPerformanceFrequency(ref _performanceFreq);
        }

        /// <summary>
        /// Indicates whether the main transaction has resulted with an error of any kind.
        /// This value is assigned during <seealso cref="ProcessResult(Boolean)"/>.
        /// </summary>
        /// <returns>
        /// True if the main transaction results with an error; otherwise false.
        /// </returns>
        public Boolean HasError
        {
            get
            {
                Boolean hasError;
                // When single-object results exist, an error on the first step, an error on the
                // current step or any response error counts; other monitor types defer to the
                // HasError of their own results data.
                if (_syntheticNodeSingleObjectTestResultsDataFirst != null)
                {
                    hasError =
                        _syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.IsErrorAnyExcludingCanContinue ||
                        _syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorAnyExcludingCanContinue ||
                        _syntheticNodeSingleObjectTestResultsData.PageMetric.IsResponseErrorAny;
                }
                else
                {
                    hasError = _primaryBaseSyntheticNodeTestResultsDataFirst.HasError;
                }
                return hasError;
            }
        }

        public Int32 PageBlockedTimeMSec
        {
            get { return _pageBlockedTimeMSec; }
            protected set
            {
                // Negative values are clamped to 0, e.g. assigning -15 stores 0 while 40 stores
                // 40.
                if (0 <= value)
                {
                    _pageBlockedTimeMSec = value;
                }
                else
                {
                    _pageBlockedTimeMSec = 0;
                }
            }
        }

        /// <summary>
        /// The total test time starting from the first request in the test.
        /// </summary>
        public Int32 TotalTimeMSecTransaction
        {
            get
            {
                // Returns 0 until results data for the test has been created.
                Int32 spanMSec
                    = _primaryBaseSyntheticNodeTestResultsDataFirst?.TotalTimeMSecTransaction ?? 0;
                return spanMSec;
            }
        }

        public override AvailableMonitorType MonitorTypeDefault
        {
            get { return AvailableMonitorType.Synthetic; }
        }

        protected override BaseScheduleServerRequestJob ScheduleServerRequestJobObject
        {
            get { return _singleObjectScheduleServerRequestJob; }
        }

        protected override String TimeIntervalMetricPrefix
        {
            get
            {
                // Synthetic and any type not listed below, such as emulated or WebSocket types,
                // keep the default prefix.
                String prefix = "SingleObject";
                switch (MonitorType)
                {
                    case AvailableMonitorType.SyntheticNtp:
                        prefix = "Ntp";
                        break;

                    case AvailableMonitorType.SyntheticPing:
                        prefix = "Ping";
                        break;

                    case AvailableMonitorType.SyntheticPingTcp:
                        prefix = "PingTcp";
                        break;

                    case AvailableMonitorType.SyntheticPingUdp:
                        prefix = "PingUdp";
                        break;

                    case AvailableMonitorType.SyntheticPortTcp:
                        prefix = "PortTcp";
                        break;

                    case AvailableMonitorType.SyntheticPortUdp:
                        prefix = "PortUdp";
                        break;
                }
                return prefix;
            }
        }
        #region Overrides

        /// <summary>
        /// The first call per instance wires the WinHttp object to this job's event handlers and
        /// attaches a connection wrapper; every call then brackets base.DoWork with the shared
        /// running-job counter.
        /// </summary>
        public override Boolean DoWork()
        {
            if (!_hasOnConnectEventBeenSetup)
            {
                PrepareWinHttp(_winHttp);

                _connectionData = new WinHttpConnectionData(_winHttp);
                _winHttp.AssociatedObject = _connectionData;
                _hasOnConnectEventBeenSetup = true;
            }

            // Increment before the work and decrement after it, so the counter reaches 0 only when
            // no instance is inside base.DoWork.
            Interlocked.Increment(ref _activeJobs);
            Boolean result = base.DoWork();

            // When emulated tests are disabled,
            // the job pool should be shutdown while the last job is running.
            if (0 == Interlocked.Decrement(ref _activeJobs) && IsInTestMode)
            {
                // Only the job whose decrement reached 0 signals, and only in test mode.
                SetEventTestModeQueueEmpty();
            }

            return result;
        }

        /// <summary>
        /// Subscribes the handlers that assign connection indexes and apply request delays. With
        /// managed DNS, WinHttp's own redirect following and cookie handling are turned off because
        /// HandleManagedRedirection follows each Location itself and carries cookies through host
        /// data, and resolution goes through the cached pre-resolve and resolve handlers.
        /// </summary>
        protected virtual void PrepareWinHttp(WinHttp winHttp)
        {
            winHttp.Log = Log as Logger;
            winHttp.MaxUrlTimeSecOverride = SyntheticNodeUtility.MaxTestUrlTimeSec;
            winHttp.OnConnection += winHttp_OnConnectionSingleObject;
            winHttp.OnPreWait += winHttp_OnPreWaitSingleObject;

            if (EmulatedWinHttpJobPool.ManagedDns)
            {
                winHttp.AllowRedirectsOverride = false;
                winHttp.DisableCookies = true;
                winHttp.OnPreResolve += winHttp_OnPreResolveSingleObject;
                winHttp.OnResolve += winHttp_OnResolveSingleObject;
            }
        }

        /// <summary>
        /// Sets both limit fields as a side effect; RunWinHttp passes the returned seconds to
        /// PrepareConnections, and ValidateTotalTransactionTime relies on the millisecond field.
        /// </summary>
        protected Int32 GetMaxTestTimeSec()
        {
            _maxStepTimeSec = SyntheticNodeUtility.GetMaxTestTimeSec(_test);
            // Transactional tests use the per-step limit instead of the whole-test limit. The
            // transaction limit is set to that same value, in milliseconds.
            if (_test != null && _test.IsTransactionalTest)
            {
                _maxStepTimeSec = SyntheticNodeUtility.GetMaxTransactionStepTimeSec(_test);
            }
            _maxTransactionTimeMSec = _maxStepTimeSec * 1000;
            return _maxStepTimeSec;
        }

        /// <summary>
        /// Must run before any request in a run: it resets the connection counter, clears the
        /// connection wrapper and reapplies the URL time limit and the file-size-limit setting.
        /// </summary>
        protected virtual void PrepareConnections(Int32 maxUrlTimeSec)
        {
            // Read on every run so a configuration change applies to the next test.
            _ignoreFileSizeLimits = SyntheticNodeConfigurationJob.IsEnabledForIgnoreFileSizeLimits;
            _connectionIndex = 0;
            if (_connectionData != null)
            {
                _connectionData.Clear(true);
                _connectionData.SetWinHttpOverrides(maxUrlTimeSec, _ignoreFileSizeLimits);
            }
        }

        protected virtual void PrepareHosts()
        {
            _dictionaryHosts.Clear();
        }

        /// <summary>
        /// The first lookup of a host in a run checks the regex overrides, then, with no override
        /// and no proxy, resolves the host locally, and caches the pair. Later lookups reuse the
        /// cached pair and are flagged as resolved previously.
        /// </summary>
        private void winHttp_OnPreResolveSingleObject(object sender, WinHttpResolveEventArgs e)
        {
            String host = e.Host;
            KeyValuePair<Boolean, String> hostResolution;
            if (!_dictionaryResolves.TryGetValue(host, out hostResolution))
            {
                String addressString;
                // The first matching override in list order wins; with no list this is false and
                // the address is null.
                e.IsOverride = TryGetPreResolve(_listDnsPreparedRegexOverrides, host, out addressString);

                if (!e.IsOverride && !e.ProxyInUse)
                {
                    addressString = WinHttpHostData.GetAddressStringFromHost(host);
                }
                // A null address, e.g. when a proxy is in use and there is no override, is passed
                // on as an empty string.
                e.IPAddress = addressString ?? String.Empty;
                // Cached even when the address is null, so the resolve handler can fill it in
                // later.
                _dictionaryResolves.Add(host, new KeyValuePair<Boolean, String>(e.IsOverride, addressString));
            }
            else
            {
                e.IPAddress = hostResolution.Value;
                e.IsOverride = hostResolution.Key;
                e.WasResolvedPreviously = true;
            }
        }

        /// <summary>
        /// Records the address WinHttp actually resolved, but only when the host is not cached yet
        /// or was cached with an empty address; a non-empty cached address, such as an override, is
        /// never replaced.
        /// </summary>
        private void winHttp_OnResolveSingleObject(object sender, WinHttpResolveEventArgs e)
        {
            String host = e.Host;
            String addressString = e.IPAddress;
            if (!String.IsNullOrEmpty(addressString))
            {
                KeyValuePair<Boolean, String> hostResolution;
                Boolean exists = _dictionaryResolves.TryGetValue(host, out hostResolution);

                if (!exists || String.IsNullOrEmpty(hostResolution.Value))
                {
                    _dictionaryResolves[host] = new KeyValuePair<Boolean, String>(false, addressString);
                }
            }
        }

        /// <summary>
        /// Each new connection gets the next index and records which host it served; ProcessResult
        /// later reads that mapping to fill ConnectionIndex on redirect metrics that have none.
        /// </summary>
        private void winHttp_OnConnectionSingleObject(object sender, WinHttpConnectionEventArgs e)
        {
            var winHttp = (WinHttp)sender;
            String host = winHttp.ServerName;
            // Pre-increment: with the counter reset to 0 per run, the first connection gets 1, the
            // second 2.
            _connectionData.AssignConnectionIndexByHost(host, ++_connectionIndex);
            e.ConnectionIndex = _connectionIndex;
        }

        private void winHttp_OnPreWaitSingleObject(object sender, EventArgs e)
        {
            if (_test != null && _hasRequestsWithDelay)
            {
                Int32 sleepMSec = 0;
                // Asks the test how long to delay before waiting for the response and blocks the
                // job thread for that many milliseconds when it is positive.
                _test.IsRequestDelayed(null, ref sleepMSec);
                if (0 < sleepMSec)
                {
                    Thread.Sleep(sleepMSec);
                }
            }
        }

        /// <summary>
        /// Looks up the singleton pools this job depends on. The job pool and schedule-request job
        /// are required unless in test mode or the job is an emulated one, while the upload pool is
        /// only excused in test mode. The DNS cache-clear job may be missing; FinalizeTestResults
        /// checks it for null.
        /// </summary>
        protected override void Initialize()
        {
            Boolean isInTestMode = IsInTestMode;
            Boolean isEmulatedJob = this is EmulatedWinHttpJob;
            _winHttpJobPool = SingleObjectWinHttpJobPool.Instance;
            if (!isInTestMode && !isEmulatedJob && _winHttpJobPool == null)
            {
                throw new InvalidOperationException(
                    String.Concat("The '", typeof(SingleObjectWinHttpJobPool).Name, "' has not been instantiated."));
            }

            _singleObjectScheduleServerRequestJob = SingleObjectScheduleServerRequestJob.Instance;
            if (!isInTestMode && !isEmulatedJob && _singleObjectScheduleServerRequestJob == null)
            {
                throw new InvalidOperationException(
                    "The 'SingleObjectScheduleServerResponseQueueJobPool' has not been instantiated.");
            }

            VerifyJobPoolQueues();

            UploadCaptureFileJobPool uploadCaptureFileJobPool = UploadCaptureFileJobPool.Instance;
            if (!isInTestMode && uploadCaptureFileJobPool == null)
            {
                throw new InvalidOperationException(
                    String.Concat("The '", typeof(UploadCaptureFileJobPool).Name, "' has not been instantiated."));
            }

            _dnsCmdClearCacheJob = DnsCmdClearCacheJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Each dequeued test becomes a queue of monitor types run in order. Ping variants are
        /// queued only when none of HTTP, port TCP, port UDP or NTP is requested; then port TCP,
        /// port UDP and NTP follow, and Synthetic comes last. For example, DoPing with DoNtp queues
        /// only Ntp, DoPing alone queues only Ping, and a test with no flags queues Synthetic.
        /// </summary>
        protected override Boolean Dequeue()
        {
            // When not ready, the previously held test is kept and the result below depends on it.
            if (IsReadyForDequeue)
            {
                _test = _winHttpJobPool.Dequeue();
                if (_test != null)
                {
                    Boolean doWinHttp = _test.HasMonitorType(AvailableMonitorType.Synthetic);
                    Boolean doPortTcp = _test.DoPortTcp;
                    Boolean doPortUdp = _test.DoPortUdp;
                    Boolean doNtp = _test.DoNtp;

                    // new types
                    Boolean hasNewMonitorType = doWinHttp | doPortTcp | doPortUdp | doNtp;

                    // new types
                    if (_test.DoPingTcp && !hasNewMonitorType)
                    {
                        AddNextMonitorType(AvailableMonitorType.SyntheticPingTcp);
                    }

                    // new types
                    if (_test.DoPingUdp && !hasNewMonitorType)
                    {
                        AddNextMonitorType(AvailableMonitorType.SyntheticPingUdp);
                    }

                    // old type
                    if (_test.DoPing && !hasNewMonitorType)
                    {
                        AddNextMonitorType(AvailableMonitorType.SyntheticPing);
                    }

                    // iteration order of monitor types is important
                    if (doPortTcp)
                    {
                        AddNextMonitorType(AvailableMonitorType.SyntheticPortTcp);
                    }
                    if (doPortUdp)
                    {
                        AddNextMonitorType(AvailableMonitorType.SyntheticPortUdp);
                    }
                    if (doNtp)
                    {
                        AddNextMonitorType(AvailableMonitorType.SyntheticNtp);
                    }
                    // Synthetic is also the fallback when nothing has been queued so far.
                    if (doWinHttp || !HasNextMonitorTypes)
                    {
                        AddNextMonitorType(AvailableMonitorType.Synthetic);
                    }
                }
            }

            // Returns true whenever a test is held, and logs its start.
            Boolean result = _test != null;
            if (result && Log != null)
            {
                _test.LogTestStart(Log);
            }
            return result;
        }

        /// <summary>
        /// Records the UTC start time, then runs the check for the current monitor type. Synthetic
        /// first checks the custom header, which may divert it to another kind of check; types
        /// without a case, such as WebSocket, return false.
        /// </summary>
        protected override Boolean Run()
        {
            TestStartTime = DateTime.UtcNow;
            Log?.From().Info("NODE TEST TIME-BEGIN: id=" + _test.TestKey +
                       ", beginTime=" + TestStartTime.ToString("o", CultureInfo.InvariantCulture));
            Boolean result = false;
            switch (MonitorType)
            {
                case AvailableMonitorType.Synthetic:
                    result = CheckAndDispatchPiggybackedSingleObjectTests();
                    break;

                case AvailableMonitorType.SyntheticPing:
                case AvailableMonitorType.SyntheticPingTcp:
                case AvailableMonitorType.SyntheticPingUdp:
                    result = RunPing();
                    break;

                case AvailableMonitorType.SyntheticPortTcp:
                case AvailableMonitorType.SyntheticPortUdp:
                    result = RunNewPortTcp();
                    break;

                case AvailableMonitorType.SyntheticNtp:
                    result = RunNtp();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Creates the results object for the current monitor type and stores it in the matching
        /// typed field, so FinalizeTestResults can tell by which field is non-null what kind of run
        /// this was.
        /// </summary>
        protected virtual PrimaryBaseSyntheticNodeTestResultsData GetNewSyntheticNodeTestResultsData()
        {
            AvailableMonitorType monitorType = MonitorType;
            PrimaryBaseSyntheticNodeTestResultsData data = null;

            // The single-object, ping, port, SSL and Wifi fields are nulled so a previous test's
            // data does not satisfy the null checks in FinalizeTestResults.
            _syntheticNodeSingleObjectTestResultsData = null;
            _syntheticNodePingTestResultsData = null;
            _syntheticNodePortTcpTestResultsData = null;
            _syntheticNodeSslTestResultsData = null;
            _syntheticNodeWifiTestResultsData = null;

            switch (monitorType)
            {
                case AvailableMonitorType.SyntheticPing:
                case AvailableMonitorType.SyntheticPingTcp:
                case AvailableMonitorType.SyntheticPingUdp:
                    // Attaches the PingData filled by RunPing; Run must have completed before
                    // this.
                    _syntheticNodePingTestResultsData = new SyntheticNodePingTestResultsData(true);
                    _syntheticNodePingTestResultsData.Ping = _pingData;
                    data = _syntheticNodePingTestResultsData;
                    break;

                case AvailableMonitorType.SyntheticPortTcp:
                case AvailableMonitorType.SyntheticPortUdp:
                    _syntheticNodePortTcpTestResultsData = new SyntheticNodePortTcpTestResultsData(true);
                    _syntheticNodePortTcpTestResultsData.PortTcp = _portTcpData;
                    data = _syntheticNodePortTcpTestResultsData;
                    break;

                case AvailableMonitorType.SyntheticNtp:
                    _syntheticNodeNtpTestResultsData = new SyntheticNodeNtpTestResultsData(true);
                    _syntheticNodeNtpTestResultsData.Ntp = _ntpData;
                    data = _syntheticNodeNtpTestResultsData;
                    break;

                // Synthetic, emulated and any other type all use single-object results.
                default: // winhttp
                    _syntheticNodeSingleObjectTestResultsData = new SyntheticNodeSingleObjectTestResultsData(true);
                    data = _syntheticNodeSingleObjectTestResultsData;
                    break;
            }
            return data;
        }

        protected override void HandleException(Exception ex)
        {
            base.HandleException(ex);
            // An exception turns off the verify-on-error rerun, so ProcessResult builds a fresh
            // Results object on the next call.
            _doVerifyOnError = false;
        }

        /// <summary>
        /// Builds the results for the finished run. When _doVerifyOnError is still set from the
        /// previous run, this run is the verification rerun and its data is stored as secondary
        /// results. After additional processing, total time and connection-index fill-in, the
        /// verify flag is recomputed for the next attempt and the results are finalized.
        /// </summary>
        protected override void ProcessResult(Boolean result)
        {
            AvailableMonitorType monitorType = MonitorType;
            SyntheticNodeWaterfallMetric metric = null;

            // WebSocket runs already hold their results tree in the WebSocket utility, so no new
            // results data is made; it becomes both current and first.
            if (monitorType == AvailableMonitorType.SyntheticWebSocket)
            {
                _primaryBaseSyntheticNodeTestResultsData = _wsUtility.RootWebSocketResultsData;
                _primaryBaseSyntheticNodeTestResultsDataFirst = _primaryBaseSyntheticNodeTestResultsData;
                _primaryBaseSyntheticNodeTestResultsDataFirst.AssignSyntheticNodeTestMembers(_test, true, _startTimeUtc);

                _pageBlockedTimeMSec = 0;
            }
            else
            {
                // Step 0 always starts a new results chain.
                PrepareResultsData(0);
                metric = PrepareWinHttpData();
            }

            // Results are created here and reused by the verification rerun, which keeps the
            // primary processing time.
            if (!_doVerifyOnError)
            {
                _results = new Results(_test, _startTimeUtc, monitorType, _primaryBaseSyntheticNodeTestResultsDataFirst);
            }
            else
            {
                _results.ResultsDataSecondary = _primaryBaseSyntheticNodeTestResultsDataFirst;
                _results.PrimaryBaseSyntheticNodeTestResults.NodeProcessingTimeMSec
                    = ((PrimaryBaseSyntheticNodeTestResultsData)(object)_results.ResultsData).NodeProcessingTimeMSec;
            }

            if (monitorType != AvailableMonitorType.SyntheticWebSocket)
            {
                // Additional processing succeeds only when the run succeeded and the page metric
                // has no blocking error; a null metric, as for ping, port and NTP, counts as no
                // error.
                DoAdditionalProcessing(result && (metric == null || !metric.IsErrorAnyExcludingCanContinue));
            }

            if (!SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(monitorType)
                && !SyntheticNodeUtility.IsSyntheticWebSocketMonitorType(monitorType))
            {
                AssignTestResultsTotalTime();
                // Without managed DNS, WinHttp follows redirects itself and no connection index is
                // set on those metrics; this walks the redirect chain and uses the host-to-index
                // map built by the OnConnection handler.
                if (!EmulatedWinHttpJobPool.ManagedDns && monitorType == AvailableMonitorType.Synthetic)
                {
                    for (SyntheticNodeWaterfallMetric node = metric;
                        node != null;
                        node = node.MetricRedirect)
                    {
                        if (node.ConnectionIndex == 0)
                        {
                            Int16 connectionIndex;
                            String host = node.Host;
                            if (!String.IsNullOrEmpty(host) && _connectionData.GetConnectionIndexByHost(host, out connectionIndex))
                            {
                                node.ConnectionIndex = connectionIndex;
                            }
                        }
                    }
                }
            }

            if (_results != null)
            {
                SyntheticNodeCheckUtility.SetTemporaryNodeTestTimeFromTestStartTime(
                    _results.PrimaryBaseSyntheticNodeTestResults, TestStartTime);
            }
            // Must run after the results are complete because it inspects the first step and any
            // emulated follow-up steps.
            UpdateDoVerifyOnError(result);
            if (!_doVerifyOnError)
            {
                // The end notification is sent only when no verification rerun follows.
                HarmonyAgentUtility.NotifyTestEndIfEnabled(_test);
            }

            FinalizeTestResults(result);
        }

        /// <summary>
        /// Chooses the page metric for a non-HTML single-object run, fills missing redirect IP
        /// addresses, and moves blocked time out of the metric. Returns null for HTML content tests
        /// and for non-HTTP monitor types.
        /// </summary>
        protected virtual SyntheticNodeWaterfallMetric PrepareWinHttpData()
        {
            SyntheticNodeWaterfallMetric metric = null;
            if (!_test.IsHtmlContentTest && _syntheticNodeSingleObjectTestResultsData != null)
            {
                // Preference order: mini-HAR metric, then the metric from a direct single-URL run,
                // then whatever the results data already holds.
                metric = _metricFromMiniHarEntry ?? PageMetric;
                if (metric != null)
                {
                    _syntheticNodeSingleObjectTestResultsData.PageMetric = metric;
                }
                else
                {
                    metric = _syntheticNodeSingleObjectTestResultsData.PageMetric;
                }

                AssignMissingRedirectedIPAddresses(metric);

                // Blocked time is lifted out: e.g. a normalized blocked time of 120 ms is stored
                // in _pageBlockedTimeMSec, the metric's own value is set to 0 and its start times
                // are shifted back by 120 ms.
                _pageBlockedTimeMSec = metric.BlockedTimeMSecNormalized;
                metric.BlockedTimeMSec = 0;
                metric.DecrementBlockedTimeFromStartTime(_pageBlockedTimeMSec);

                // A successful settlement of this variable is required
                //      before returning from the current function,
                //      because the result of the next additional step
                //      depends on the value of this variable.
                // e.g. <<check - file uploading>>
                // If the created SFTP-object failed to connect,
                //      the additional step "checking file uploading" shouldn't be executed.
                _syntheticNodeSingleObjectTestResultsData.CheckPageMetricResponseCodeFailure(_test);
            }
            return metric;
        }

        protected virtual void DoAdditionalProcessing(Boolean result)
        {
        }

        /// <summary>
        /// Flags a verification rerun when the run failed or any step has a blocking error, and
        /// only when the base class reports readiness. For emulated results the chain is walked
        /// from the second step through NextStep until the first step with an error.
        /// </summary>
        protected virtual void UpdateDoVerifyOnError(Boolean result)
        {
            var metric = (_syntheticNodeSingleObjectTestResultsDataFirst != null) ? _syntheticNodeSingleObjectTestResultsDataFirst.PageMetric : null;
            Boolean isError = !result || (metric != null && metric.IsErrorAnyExcludingCanContinue);
            if (!isError)
            {
                var emulatedResultsData = _syntheticNodeSingleObjectTestResultsDataFirst as SyntheticNodeEmulatedTestResultsData;
                if (emulatedResultsData != null)
                {
                    emulatedResultsData = emulatedResultsData.NextStep;
                    while (emulatedResultsData != null)
                    {
                        metric = emulatedResultsData.PageMetric;
                        isError = (metric != null && metric.IsErrorAnyExcludingCanContinue);
                        if (isError)
                        {
                            break;
                        }
                        emulatedResultsData = emulatedResultsData.NextStep;
                    }
                }
            }

            // The non-short-circuit & evaluates both operands, but the flag is true only when both
            // are.
            _doVerifyOnError = IsReadyForVerifyOnError & isError;
        }

        /// <summary>
        /// Returns null here, which keeps RunWinHttp on the single-URL path; a derived class that
        /// returns an entry switches it to the mini-HAR path.
        /// </summary>
        protected virtual Har.MiniHarEntry GetRootMiniHarEntry()
        {
            return null;
        }

        /// <summary>
        /// Must run before any request: ClearResolves empties the DNS override list, and this
        /// restores it from the test along with the block and delay flags.
        /// </summary>
        protected void PrepareRequestHeaders()
        {
            _test.PopulateChildHostPatternRequestHeaders();
            _listDnsPreparedRegexOverrides = _test.DnsPreparedRegexOverrides;
            _hasRequestsWithBlock = _test.HasRequestsWithBlock;
            _hasRequestsWithDelay = _test.HasRequestsWithDelay;
        }

        /// <summary>
        /// Every request in this job uses the same connection wrapper around the job's single
        /// WinHttp object.
        /// </summary>
        internal override WinHttpConnectionData GetNextConnection()
        {
            return _connectionData;
        }

        /// <summary>
        /// Swaps the host data into the shared wrapper so cookies and strict-transport settings
        /// follow the current host.
        /// </summary>
        protected virtual WinHttpConnectionData GetConnectionFromHost(WinHttpHostData hostData)
        {
            _connectionData.HostData = hostData;
            return _connectionData;
        }

        /// <summary>
        /// Builds the root page metric at offset 0 from the finished WinHttp request. With a
        /// successful request and managed DNS, redirects are then followed manually and the chain
        /// decides when the connection is released; otherwise the connection is released at once.
        /// </summary>
        protected void AssignPageMetric(Boolean isOk, WinHttpConnectionData connectionData, WinHttpHostData hostData)
        {
            // Captured right after the request completed; the redirect code uses it to place the
            // first child metric on the timeline.
            Int32 startTimeOffsetMSec = StopWatchSpanMSec;
            WinHttp winHttp = connectionData.WinHttpObject;

            _pageMetric = GetMetricFromWinHttp(winHttp, 0, _test);
            connectionData.Update(winHttp, _pageMetric);

            if (isOk && EmulatedWinHttpJobPool.ManagedDns)
            {
                isOk = HandleManagedRedirection(_pageMetric, connectionData, hostData, _test, startTimeOffsetMSec, true);
            }
            else
            {
                connectionData.ReleaseConnection();
            }
            // Runs after the redirect chain so the root metric's content is converted from binary
            // whatever happened downstream.
            _pageMetric.UpdateHttpResponseContentFromBinary(true);
        }

        /// <summary>
        /// Resets all per-run state, then runs the root request of a single-URL test, or a mini-HAR
        /// root when a derived class supplies one. Transactional tests without post data only
        /// prepare headers here. Any exception is logged and makes the result false.
        /// </summary>
        protected virtual Boolean RunWinHttp()
        {
            // GetMaxTestTimeSec must run first because it fills the limit fields that
            // PrepareConnections and later time checks use.
            PrepareConnections(GetMaxTestTimeSec());
            PrepareHosts();
            ClearResolves();
            ResetCurrentStepPerformanceCounter();
            // Reset here and set again by PrepareRequestHeaders, so a test on a path that skips it
            // runs with no blocks or delays.
            _hasRequestsWithBlock = false;
            _hasRequestsWithDelay = false;
            _dictionaryCaptureFileData.Clear();
            _metricFromMiniHarEntry = null;
            _pageMetric = null;

            Har.MiniHarEntry miniHarEntryRoot = GetRootMiniHarEntry();

            Boolean result = true;
            try
            {
                if (_test.IsSingleUrlTest || miniHarEntryRoot != null)
                {
                    PrepareRequestHeaders();
                    if (miniHarEntryRoot == null)
                    {
                        String url = _test.Url;
                        String host = UrlUtility.GetHostFromUrl(url);
                        // May rewrite url through the ref parameter, so the host was read from the
                        // URL as given in the test.
                        String headers = _test.GetRequestHeadersStringAndUrlForRoot(ref url);
                        String postData = _test.GetRequestPostDataViaHeaders(headers);
                        // A body is sent only when the headers yield non-empty post data.
                        Byte[] post = !String.IsNullOrEmpty(postData)
                            ? _test.GetRequestPostDataBytes(postData, Log)
                            : null;

                        WinHttpHostData hostData = null;
                        WinHttpConnectionData connectionData = null;

                        // GetHostData creates host data for any non-null host, so the connection
                        // is missing only when the URL has no readable host.
                        if (host != null && GetHostData(host, out hostData))
                        {
                            connectionData = GetConnectionFromHost(hostData);
                        }

                        if (connectionData != null)
                        {
                            WinHttp winHttp = connectionData.WinHttpObject;
                            // A host that earlier answered with a positive max-age has its http
                            // URL upgraded to https.
                            if (hostData.UseStrictTransportSecurity)
                            {
                                AdjustUrlForStrictTransportSecurity(ref url);
                            }

                            result = winHttp.Run(
                                url,
                                headers,
                                _test.HttpMethodTypeString,
                                post,
                                GetAuthenticationScheme(
                                (AvailableAuthenticationMethodType)_test.AuthenticationMethodTypeId),
                                _test.AuthenticationUserName,
                                _test.DecryptPassword(),
                                _test.IsAsync,
                                _test.DoIgnoreSslErrors,
                                GetAuthenticationCertificatesFromTest(_test, Log));

                            AssignPageMetric(result, connectionData, hostData);
                        }
                        else
                        {
                            // With no host this records the invalid-URL error on a new metric
                            // starting at offset 0.
                            result = false;
                            _pageMetric = HandleHostConnectionFailure(url, host, hostData, 0);
                        }
                    }
                    else
                    {
                        _metricFromMiniHarEntry = EmulatedWinHttpJob.RunMiniHarEntryRoot(this, 0, miniHarEntryRoot, null);
                        // Success is derived from the mini-HAR metric rather than from a WinHttp
                        // return value.
                        result = !_metricFromMiniHarEntry.IsErrorAny;
                    }
                }
                else if (!_test.IsTransactionalTestWithRequestPostData)
                {
                    PrepareRequestHeaders();
                }
            }
            catch (Exception e)
            {
                if (Log != null)
                {
                    Log.Exception(e);
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Always returns true: a host seen for the first time in this run gets new host data,
        /// which is cached until PrepareHosts clears it.
        /// </summary>
        internal override bool GetHostData(String host, out WinHttpHostData hostData)
        {
            Boolean exists = _dictionaryHosts.TryGetValue(host, out hostData);
            if (!exists)
            {
                hostData = new WinHttpHostData(this);
                hostData.Host = host;
                _dictionaryHosts.Add(host, hostData);
                exists = true;
            }
            return exists;
        }

        /// <summary>
        /// Reads the parent request's User-Agent and Host headers for reuse on redirect requests,
        /// records strict-transport settings from the parent response, and then follows the
        /// redirect chain.
        /// </summary>
        internal override bool HandleManagedRedirection(
            SyntheticNodeWaterfallMetric metricParent,
            WinHttpConnectionData connectionData,
            WinHttpHostData hostData,
            SyntheticNodeTest test,
            Int32 startTimeOffsetMSec,
            Boolean isRootRequest)
        {
            WinHttp parentWinHttp = connectionData.WinHttpObject;
            String userAgentHeader = parentWinHttp.GetRequestHeader("User-Agent:");
            String hostHeader = parentWinHttp.GetRequestHeader("Host:");
            if (!String.IsNullOrEmpty(hostHeader))
            {
                // Skips the five characters of "Host:" before trimming.
                hostHeader = hostHeader.Substring(5).Trim();
            }

            // Done before following Location so a redirect to the same host is already upgraded to
            // https.
            HandleStrictTransportSecurity(parentWinHttp, hostData);

            Boolean result = HandleManagedRedirectionPrivate(
                metricParent, connectionData, test, hostHeader, userAgentHeader, startTimeOffsetMSec, isRootRequest);
            return result;
        }

        /// <summary>
        /// Sets the host's strict-transport flag from the response's max-age: "max-age=31536000;
        /// includeSubDomains" turns it on, "max-age=0" turns it off, and a missing header or
        /// unparsable value leaves it unchanged.
        /// </summary>
        private void HandleStrictTransportSecurity(WinHttp winHttp, WinHttpHostData hostData)
        {
            String stsHeader = winHttp.GetResponseHeader("Strict-Transport-Security:");
            if (!String.IsNullOrEmpty(stsHeader))
            {
                // Skips the 26 characters of "Strict-Transport-Security:" so only the header value
                // is matched.
                stsHeader = stsHeader.Substring(26).Trim();   // Strict-Transport-Security:
                Match match = RegexStrictTransportSecurityMaxAge.Match(stsHeader);
                Int32 maxAgeSec;
                if (match.Success && Int32.TryParse(match.Groups[1].ToString(), out maxAgeSec))
                {
                    hostData.UseStrictTransportSecurity = (0 < maxAgeSec);
                }
            }
        }

        /// <summary>
        /// Builds a stand-alone error metric for a request that could not get a connection, placed
        /// at the given offset on the timeline.
        /// </summary>
        internal override SyntheticNodeWaterfallMetric HandleHostConnectionFailure(
            string url, String host,
            WinHttpHostData hostData, Int32 startTimeOffsetMSec)
        {
            var waterFallMetric = new SyntheticNodeWaterfallMetric(url)
            {
                StartTimeMSec = startTimeOffsetMSec
            };

            if (host == null)
            {
                // Invalid Uri
                waterFallMetric.ErrorCode = 12005;  // ERROR_WINHTTP_INVALID_URL
            }
            else
            {
                // Couldn't resolve host name
                waterFallMetric.ErrorCode = 12017;  // ERROR_WINHTTP_NAME_NOT_RESOLVED
                // Without host data, the first step's page metric is marked as well as the new
                // metric.
                if (hostData == null)
                {
                    _syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.ErrorCode = 50007;    // "7" -> "internal dns failure"
                }
            }
            return waterFallMetric;
        }

        /// <summary>
        /// Follows one redirect per call and recurses for the next. Returns true when the chain
        /// ends with no Location or when the test ignores redirects, false when a request fails,
        /// the step time runs out, the host is unusable or the redirect limit is reached. Every
        /// exit path releases the connection that is no longer needed.
        /// </summary>
        private Boolean HandleManagedRedirectionPrivate(
            SyntheticNodeWaterfallMetric metricParent, WinHttpConnectionData connectionDataParent,
            SyntheticNodeTest test, String hostParent, String userAgentHeader,
            Int32 startTimeOffsetMSec, Boolean isRootRequest)
        {
            WinHttp winHttpParent = connectionDataParent.WinHttpObject;

            // WinHttp redirect following is off under managed DNS, so the Location header is read
            // from the parent and requested here.
            String url = winHttpParent.RedirectLocation;
            Log?.Debug($"SingleObjectWinHttpJob.HandleManagedRedirectionPrivate - " +
                       $"WinHttpParent HttpMethod = {winHttpParent.HttpMethodString}, {winHttpParent}");

            if (String.IsNullOrEmpty(url) || test.DoIgnoreRedirections)
            {
                // Stop: no location to forward to
                connectionDataParent.ReleaseConnection();
                return true;
            }

            Boolean result = true;
            // The parent's redirect level counts redirects so far; reaching WinHttp.MaxRedirects
            // ends the chain with an error.
            if (metricParent.RedirectLevel < WinHttp.MaxRedirects)
            {
                Uri uri;
                Int32 totalTimeMSec = metricParent.TotalTimeMSec;
                // The child starts where the parent ended plus a capped lag: parent total 300 ms
                // with offset 320 ms gives a lag of 20 ms, as long as the cap is at least 20, so
                // the child starts at 320; an offset below 300 gives lag 0 and a start of 300.
                Int32 lagMSec = Math.Max(0, Math.Min(EmulatedWinHttpJobPool.MaxRedirectionLagMSec,
                    startTimeOffsetMSec - totalTimeMSec));
                Int32 childMetricStartTimeMSec = totalTimeMSec + lagMSec;
                startTimeOffsetMSec = Math.Max(startTimeOffsetMSec, totalTimeMSec);

                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    url = UrlUtility.ConvertRelativeToAbsoluteUrl(winHttpParent.Url, url);
                    Uri.TryCreate(url, UriKind.Absolute, out uri);
                }

                if (uri != null)
                {
                    // Applies the parent URL's port override to the redirect target before the
                    // host is taken from it.
                    uri = UrlUtility.ApplyRedirectionUrlPortOverride(winHttpParent.Url, uri);
                    url = uri.OriginalString;
                }
                String host = uri != null ? uri.Host : null;

                Boolean isHostEmpty;
                WinHttpHostData hostData = null;
                WinHttpConnectionData connectionData = null;
                SyntheticNodeWaterfallMetric childMetric;

                // Test header rules may rewrite both host and url through the ref parameters.
                String headers = test.GetRequestHeadersStringAndUrl(ref host, ref url, out isHostEmpty);

                Int32 connectionWaitMSec = 0;
                // With a host, GetHostData always yields host data; a null host leads to the
                // failure branch below.
                if (host != null && GetHostData(host, out hostData))
                {
                    if (!String.Equals(host, hostParent, StringComparison.OrdinalIgnoreCase))
                    {
                        // Every connection is moved to a new host connection pool
                        // because continuing to use it may cause more issues.
                        connectionDataParent.ReleaseConnection();

                        // cookies may be the same for child and parent hosts,
                        // because the user probably wants to use the original copy
                        ApplyCookiesFromParents(hostParent, hostData, connectionDataParent.HostData, metricParent);

                        // Headers are rebuilt for the new host and keep the parent's User-Agent.
                        headers = EmulatedWinHttpJob.GetRequestHeaders(headers, url, null, hostData, userAgentHeader: userAgentHeader);
                        // Time spent getting a connection for a non-root request is counted as
                        // blocked time on the child metric below.
                        var preObtainingConnectionSpanMSec = StopWatchSpanMSec;

                        connectionData = GetConnectionFromHost(hostData);
                        if (!isRootRequest)
                        {
                            connectionWaitMSec = StopWatchSpanMSec - preObtainingConnectionSpanMSec;
                        }
                    }
                    else
                    {
                        headers = EmulatedWinHttpJob.GetRequestHeaders(headers, url, null, hostData, userAgentHeader: userAgentHeader);
                        // Same host, compared case-insensitively: the parent's connection is
                        // reused.
                        connectionData = connectionDataParent;
                    }
                }

                if (connectionData != null)
                {
                    WinHttp winHttp = connectionData.WinHttpObject;
#pragma warning disable CA1305
                    Log?.Debug("SingleObjectWinHttpJob.HandleManagedRedirectionPrivate - " +

                                  $"WinHttp httpMethod = {winHttp.HttpMethodString}, "
                                  + (winHttp != null ? winHttp.ToString() : null));
#pragma warning restore CA1305
                    // The strict-transport flag may have just been set from the parent's response,
                    // upgrading this redirect to https.
                    if (hostData.UseStrictTransportSecurity)
                    {
                        AdjustUrlForStrictTransportSecurity(ref url);
                    }
                    // The redirect repeats the parent's HTTP method and post data.
                    result = winHttp.Run(url, headers,
                        winHttpParent.HttpMethodString,
                        winHttpParent.PostData,
                        GetAuthenticationScheme((AvailableAuthenticationMethodType)_test.AuthenticationMethodTypeId),
                        test.AuthenticationUserName,
                        test.DecryptPassword(),
                        test.IsAsync,
                        test.DoIgnoreSslErrors,
                        GetAuthenticationCertificatesFromTest(_test, Log));

                    // Resume the process only if the redirected-object-fetching has succeeded.
                    result = result && CheckStepExpiration(winHttp);

                    // The child metric is built even when the request failed so the chain shows
                    // where it stopped.
                    childMetric = GetMetricFromWinHttp(winHttp, childMetricStartTimeMSec, test);
                    connectionData.Update(winHttp, childMetric);

                    if (!result)
                    {
                        // In case that the socket is in a bad state, it should be closed not added to the connection cache pool
                        connectionData.ReleaseConnection();
                    }
                }
                else
                {
                    // No host could be taken from the Location, so the chain ends with an error
                    // metric and the parent connection is freed.
                    result = false;
                    childMetric = HandleHostConnectionFailure(url, host, hostData, childMetricStartTimeMSec);
                    connectionDataParent.ReleaseConnection();
                }

                // Connection wait is merged into the child's existing blocked time.
                if (0 < connectionWaitMSec)
                {
                    childMetric.BlockedTimeMSec = SyntheticNodeWaterfallMetric.GetDenormalizedSumMSec(
                        new[] { childMetric.BlockedTimeMSec, connectionWaitMSec });
                }

                // Links both ways: the parent points to its redirect child and the child knows its
                // parent and level, which ApplyCookiesFromParents and
                // AssignMissingRedirectedIPAddresses walk later.
                childMetric.MetricParent = metricParent;
                childMetric.RedirectLevel = (Byte)(metricParent.RedirectLevel + 1);
                metricParent.MetricRedirect = childMetric;

                // Recurse with the child's host as the new parent host and the current stopwatch
                // value as the next offset.
                if (result)
                {
                    result = HandleManagedRedirectionPrivate(childMetric, connectionData, test, host, userAgentHeader,
                        StopWatchSpanMSec, isRootRequest);
                }
            }
            else
            {
                // Too many redirects
                result = false;
                // The limit error is recorded on the parent metric, since no child metric was
                // made.
                metricParent.ErrorCode = 50002;
                connectionDataParent.ReleaseConnection();
            }

            return result;
        }

        /// <summary>
        /// This function runs on an object that is involved in a redirection.
        /// It applies the cookies of the parent object to its children.
        /// The parent-child relationship is recursive.
        /// </summary>
        /// <param name="hostParent">
        ///     The host of the object whose metric is <paramref name="metricParent"/>.
        /// </param>
        /// <param name="hostData">
        ///     The host data of the object whose metric is <paramref name="metricParent"/>.
        /// </param>
        /// <param name="hostDataParent">
        ///     The host data of the object it is in charge of resolving the RE-direction.
        ///     A subsequent call to this private function resets this object.
        /// </param>
        /// <param name="metricParent">
        ///     The metric of the object being redirected.
        ///     A subsequent call to this private function resets this object.
        /// </param>
        private void ApplyCookiesFromParents(string hostParent, WinHttpHostData hostData,
            WinHttpHostData hostDataParent, SyntheticNodeWaterfallMetric metricParent)
        {
            // This hash table is used to avoid infinite looping.
            var objectsWhoseHostWasAlreadyCopied = new Dictionary<String, Boolean>();
            // The immediate parent host is marked first so it is copied once, from the host data
            // passed in.
            if (hostParent != null)
            {
                objectsWhoseHostWasAlreadyCopied.Add(hostParent, true);
            }

            // Each pass copies cookies from one host, then walks up the metric parents to the
            // nearest ancestor whose host has not been copied yet. For a chain A, B, A redirecting
            // to C: A's cookies are copied, then B's; the first A is skipped as already copied,
            // and the loop ends at the root.
            while (hostDataParent != null)
            {
                hostData.AddCookiesFromAnotherHost(hostDataParent);

                // Cleared so the loop ends when no unvisited ancestor host is found.
                hostDataParent = null;
                metricParent = metricParent.MetricParent;
                while (metricParent != null)
                {
                    hostParent = metricParent.Host;
                    // GetHostData always succeeds for a non-null host, so in practice only the
                    // visited check decides here.
                    if (!objectsWhoseHostWasAlreadyCopied.ContainsKey(hostParent) &&
                            GetHostData(hostParent, out hostDataParent))
                    {
                        objectsWhoseHostWasAlreadyCopied.Add(hostParent, true);
                        break;
                    }
                    metricParent = metricParent.MetricParent;
                }
            }
        }

        /// <summary>
        /// In test mode, once the run is done, the results are handed back to the job pool.
        /// </summary>
        internal override void Close()
        {
            base.Close();
            if (IsTestModeRunDone)
            {
                _winHttpJobPool.DoOnJobDone(_results);
            }
        }

        /// <summary>
        /// For single-object runs the total comes from the results data rather than the raw timer;
        /// for ping, port and NTP it is the span measured by that check.
        /// </summary>
        protected override Int32 CalculateTotalTestTimeMSec()
        {
            Int32 spanMSec = base.CalculateTotalTestTimeMSec();
            if (_syntheticNodeSingleObjectTestResultsData != null)
            {
                Int32 origSpanMSec = spanMSec;   // original timer value in milliseconds
                SyntheticNodeWaterfallMetric pageMetric = _syntheticNodeSingleObjectTestResultsData.PageMetric;
                // origSpanMSec keeps the raw timer value for the timeout case below.
                spanMSec = _syntheticNodeSingleObjectTestResultsData.UpdateTotalTime();

                // Synthetic test types are excluded from this modification.
                // Both the transaction test type (manual or IE) and URL test type
                // should use the full value (instead of the calculated page time in UpdateTotalTime())
                // when the timeout elapsed time (in milliseconds) is equal to or greater than the maximum length (msec) of timeout.
                if (MonitorType != AvailableMonitorType.Synthetic
                    && _syntheticNodeSingleObjectTestResultsData.HasError
                    && origSpanMSec >= _maxStepTimeSec * 1000 && spanMSec < _maxStepTimeSec * 1000)
                {
                    // For a failed non-Synthetic run whose raw timer reached the step limit but
                    // whose computed total did not, the largest candidate is used. Limit 30 s
                    // (30000 ms), raw 30500, blocked 200, full load 29000, computed 28000:
                    // max(30300, 29000, 28000) = 30300.
                    spanMSec = Math.Max(Math.Max(Math.Max(0, origSpanMSec - _pageBlockedTimeMSec),
                        pageMetric.LoadTimeMSecNormalizedFull), spanMSec);
                }
            }
            else if (_pingData != null)
            {
                spanMSec = _pingData.SpanMSec;
            }
            else if (_portTcpData != null)
            {
                spanMSec = _portTcpData.SpanMSec;
            }
            else if (_ntpData != null)
            {
                spanMSec = _ntpData.SpanMSec;
            }
            return spanMSec;
        }

        /// <summary>
        /// Applies the post-run steps in a fixed order: tracing ids, insight and content-zone
        /// checks, webhook, alerts, type-specific post-processing or logging, end-of-test log, and
        /// finally server enqueueing. Webhooks, alerts and the time-interval metric job are used
        /// only on the final attempt, not when a verification rerun follows.
        /// </summary>
        protected virtual void FinalizeTestResults(Boolean isOk)
        {
            Logger log = Log as Logger;

            AssignTracingIdToAllSteps(_primaryBaseSyntheticNodeTestResultsDataFirst);
            SyntheticNodeCheckUtility.CheckInsightData(
                _primaryBaseSyntheticNodeTestResultsDataFirst, _test, null); // don't log

            if (_syntheticNodeSingleObjectTestResultsDataFirst != null)
            {
                SyntheticNodeCheckUtility.CheckContentZonesHostCollectionsData(
                    _syntheticNodeSingleObjectTestResultsDataFirst, _test, _doVerifyOnError, log);
            }

            if (!_doVerifyOnError)
            {
                EnqueueForWebhook(log);
            }

            // Alerts are skipped when a rerun follows, so isErrorAlert is false in that case.
            Boolean isErrorAlert = !_doVerifyOnError ? SyntheticNodeCheckUtility.CheckAlerts(_results, _test, log) : false;

            if (_syntheticNodeSingleObjectTestResultsDataFirst != null
                && SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(MonitorType))
            {
                // The DNS cache is cleared only when this test had a DNS failure transaction.
                if (_dnsCmdClearCacheJob != null
                    && _syntheticNodeSingleObjectTestResultsDataFirst.HasDnsFailureTransaction)
                {
                    // clear cache only if test has dns failure transactions, to avoid cache clearance for each test
                    _dnsCmdClearCacheJob.SignalClearCache();
                }

                // Post-processing may add capture files, so the upload follows it.
                DoPostProcessingWeb(_results, _syntheticNodeSingleObjectTestResultsDataFirst, _test,
                    _dictionaryCaptureFileData, _doVerifyOnError, log, 0, true);
                SyntheticNodeCheckUtility.UploadCaptureData(_dictionaryCaptureFileData);
            }
            else if (_syntheticNodePingTestResultsData != null)
            {
                LogWaterfallResults(_pingData, MonitorType, _syntheticNodePingTestResultsData, log);
            }
            else if (_syntheticNodePortTcpTestResultsData != null)
            {
                LogWaterfallResults(_portTcpData, MonitorType, _syntheticNodePortTcpTestResultsData, log);
            }
            else if (_syntheticNodeNtpTestResultsData != null)
            {
                LogWaterfallResults(_ntpData, MonitorType, _syntheticNodeNtpTestResultsData, log);
            }

            // Passing null instead of the time-interval job keeps a run that will be retried from
            // being recorded.
            _test.LogTestEnd(Log, _results, !_doVerifyOnError ? _timeIntervalMetricJob : null, TimeIntervalMetricPrefix);

            // This function should be called after all the results are reported,
            //  because a rollback snapshot should be performed
            //  before assigning new values to the test.
            EnqueueForServers(isErrorAlert);
        }

        /// <summary>
        /// Also drops the override list, so PrepareRequestHeaders must run again before the next
        /// resolve.
        /// </summary>
        protected void ClearResolves()
        {
            _dictionaryResolves.Clear();
            _listDnsPreparedRegexOverrides = null;
        }

        /// <summary>
        /// Creates the results object for a step. Step 0, and any step of a non-emulated type,
        /// starts a new chain and becomes the First fields; a later step of an emulated type is
        /// appended to the previous step through NextStep. For example, step 2 of an emulated test
        /// links its new data to step 1's and leaves the First fields unchanged.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData PrepareResultsData(byte transactionStepIndex)
        {
            AvailableMonitorType monitorType = MonitorType;
            // The previous step is taken from the current-data field before it is overwritten on
            // the next line.
            var emulatedResultsDataLast
                = 0 < transactionStepIndex && SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(monitorType) ? _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData : null;

            _primaryBaseSyntheticNodeTestResultsData = GetNewSyntheticNodeTestResultsData();
            // The second argument marks the head of the chain; step 0 keeps the job's start time,
            // later steps start now.
            _primaryBaseSyntheticNodeTestResultsData.AssignSyntheticNodeTestMembers(
                _test, emulatedResultsDataLast == null, transactionStepIndex == 0 ? _startTimeUtc : DateTime.UtcNow);

            _pageBlockedTimeMSec = 0;

            if (emulatedResultsDataLast == null)
            {
                _primaryBaseSyntheticNodeTestResultsDataFirst = _primaryBaseSyntheticNodeTestResultsData;
                _syntheticNodeSingleObjectTestResultsDataFirst = _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeSingleObjectTestResultsData;
            }
            else // emulatedTestResultsData != null
            {
                emulatedResultsDataLast.NextStep = _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData;
            }
            return _primaryBaseSyntheticNodeTestResultsData;
        }

        /// <summary>
        /// Stores the computed total on the current step's results object.
        /// </summary>
        protected virtual void AssignTestResultsTotalTime()
        {
            _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec = CalculateTotalTestTimeMSec();
        }

        /// <summary>
        /// Checks whether adding additionalTimeMSec would push the transaction past its limit, e.g.
        /// limit 30000, total 29000 and 1500 more gives 30500, which fails. Only emulated results
        /// are marked and reported invalid; other result types always pass.
        /// </summary>
        protected Boolean ValidateTotalTransactionTime(int additionalTimeMSec)
        {
            Boolean isValid = true;
            if (TotalTimeMSecTransaction + additionalTimeMSec > _maxTransactionTimeMSec)
            {
                var emulatedResultsData = _syntheticNodeSingleObjectTestResultsDataFirst as SyntheticNodeEmulatedTestResultsData;
                if (emulatedResultsData != null)
                {
                    isValid = false;
                    // The error is set on the first step's page metric, where HasError and
                    // UpdateDoVerifyOnError look.
                    emulatedResultsData.PageMetric.ErrorCode = 50107;    // "7" -> "current step"
                }
            }
            return isValid;
        }

        #endregion Overrides

        #region Private Methods
        /// <summary>
        /// Checks according to the value of the custom header "CP-Custom-Monitor",
        /// whether the demanded job type "NewPortTcp"/"Ntp" differs from that of the current instance.
        /// If it differs, it is dispatched for a different kind of job.
        /// Otherwise the current instance continues processing winHttp.
        /// </summary>
        private Boolean CheckAndDispatchPiggybackedSingleObjectTests()
        {
            var headers = _test.GetRequestHeaders(AvailableRequestHeaderType.CustomHeader);
            Boolean result = false;
            Boolean isWinHttpJob = false;

            if (headers != null)
            {
                // The header name is matched ignoring case, and only the first matching header's
                // value is used.
                IEnumerable<String> headerValues =
                        headers
                            .Cast<FeederAssociatedRequestHeaderFlyweight>()
                            .Where(hdr => String.Compare(hdr.HeaderName, "Cp-Custom-Monitor", StringComparison.InvariantCultureIgnoreCase) == 0)
                            .Select(hdr => hdr.RequestValue);

                var firstHeaderValue = headerValues.FirstOrDefault();

                if (!String.IsNullOrEmpty(firstHeaderValue))
                {
                    // The value is lowercased and trimmed, so " CP-NTP " selects NTP; an unknown
                    // value or a missing header falls through to the normal HTTP run.
                    switch (firstHeaderValue.ToLowerInvariant().Trim())
                    {
                        case "cp-tcp":
                        case "cp-tcps":
                            result = RunNewPortTcp();
                            break;

                        case "cp-ntp":
                            result = RunNtp();
                            break;

                        case "cp-ssl":
                            result = RunSsl();
                            break;

                        case "cp-wifi":
                            result = RunWifi();
                            break;
                        case "cp-smtp":
                        case "cp-smtps":
                            result = RunSmtp();
                            break;

                        default:
                            isWinHttpJob = true;
                            break;
                    }
                }
                else
                {
                    isWinHttpJob = true;
                }
            }
            else
            {
                isWinHttpJob = true;
            }

            if (isWinHttpJob)
            {
                result = RunWinHttp();
            }
            return result;
        }

        /// <summary>
        /// Runs the TCP or UDP port probe for the test, logs any received data, and reports success
        /// as the absence of an error in the probe data.
        /// </summary>
        private Boolean RunNewPortTcp() // Piggyback Feature
        {
            Logger log = Log as Logger;

            _portTcpData = TemporaryPortTcpImpl.RunPortTcp(log, _test);
            if (_portTcpData.ReceiveData != null)
            {
                log.Debug("<< RESPONSE-DATA >>:\r\n {0}", _portTcpData.ReceiveData);
            }
            return !_portTcpData.HasError;
        }

        /// <summary>
        /// Runs the NTP query for the test and reports success when the NTP data has no error.
        /// </summary>
        private Boolean RunNtp() // Piggyback Feature
        {
            Logger log = Log as Logger;

            _ntpData = TemporaryNtpImpl.RunNtp(log, _test);
            return !_ntpData.HasError;
        }

        /// <summary>
        /// Chooses the probe from the monitor type: ICMP for SyntheticPing, TCP for
        /// SyntheticPingTcp, UDP otherwise. Each probe is called with the parsed IP address when
        /// the target parses as one, otherwise with the host string.
        /// </summary>
        private Boolean RunPing()
        {
            Logger log = Log as Logger;

            // The ping override, when set, replaces the test URL as the target.
            String url = _test.PingOverride ?? _test.Url;
            IPAddress ip;
            PingReply pingReply;

            AvailableMonitorType monitorType = MonitorType;

            // The port stays 80 unless the target includes one, in which case TryParse replaces
            // it.
            Int32 port = 80;
            Int16 pingAttempts = _test.PingAttempts;
            Int16 pingBufferSize = _test.PingBufferSize;

            try
            {
                if (!String.IsNullOrEmpty(url))
                {
                    // Sets ip when the target parses as an address; url may also be rewritten
                    // through the ref parameter.
                    UrlUtility.TryParse(ref url, out ip, ref port);

                    if (monitorType == AvailableMonitorType.SyntheticPing)
                    {
                        if (ip == null)
                        {
                            _pingData = PingUtility.Ping(url, log, pingAttempts, out pingReply, false, pingBufferSize);
                        }
                        else
                        {
                            _pingData = PingUtility.Ping(ip, log, pingAttempts, out pingReply, true, false, pingBufferSize);
                        }
                    }
                    else if (monitorType != AvailableMonitorType.SyntheticPingUdp)
                    {
                        if (ip == null)
                        {
                            _pingData = PingUtility.TcpPing(url, 0, port, log, pingAttempts, false, true);
                        }
                        else
                        {
                            _pingData = PingUtility.TcpPing(ip, 0, port, log, pingAttempts, true, false, true);
                        }
                    }
                    else // must be ping-udp
                    {
                        if (ip == null)
                        {
                            _pingData = PingUtility.UdpPing(url, port, log, pingAttempts);
                        }
                        else
                        {
                            _pingData = PingUtility.UdpPing(ip, port, log, pingAttempts);
                        }
                    }
                }
                else
                {
                    // An empty target gets the same failure status as an exception, so the result
                    // below is still computed from the ping data.
                    _pingData = new PingData();
                    _pingData.FailureStatus = (AvailablePingErrorCode)(-1);
                }
            }
            catch (Exception e)
            {
                log?.Exception(e);
                _pingData = new PingData();
                _pingData.FailureStatus = (AvailablePingErrorCode)(-1);
            }

            return !_pingData.HasError;
        }

        /// <summary>
        /// The SSL, Wifi and SMTP plug-in runs each store their data, dump the plug-in's result
        /// tree to the log, and report success as the absence of an error in that data.
        /// </summary>
        private Boolean RunSsl()
        {
            Logger log = Log as Logger;

            ITestResults sslResultObj;

            _sslData = TemporarySslImpl.RunSsl(log, _test, out sslResultObj);

            TemporaryLogPluginTestMonitorEnd("SSL", sslResultObj);

            return !_sslData.HasError;
        }

        private Boolean RunWifi()
        {
            Logger log = Log as Logger;

            ITestResults wifiResultObj;

            _wifiData = TemporaryWifiImpl.RunWifi(log, _test, out wifiResultObj);

            TemporaryLogPluginTestMonitorEnd("WIFI", wifiResultObj);

            return !_wifiData.HasError;
        }

        private Boolean RunSmtp()
        {
            Logger log = Log as Logger;

            ITestResults smtpResultObj;

            _smtpData = TemporarySmtpImpl.RunSmtp(log, _test, out smtpResultObj);

            TemporaryLogPluginTestMonitorEnd("SMTP", smtpResultObj);

            return !_smtpData.HasError;
        }
        #endregion

        /// <summary>
        /// Writes the plug-in result tree to the log as an indented outline: monitor results, then
        /// step results with page metrics, other data and metric items, then each monitor's other
        /// data. Anything that is not ITestResults produces no output.
        /// </summary>
        private void TemporaryLogPluginTestMonitorEnd(string monitorName, object resultsObj)
        {
            if (!(resultsObj is ITestResults asTestResults && asTestResults != null)) { 
                return;
            }

            // Two spaces per level, e.g. level 3 gives six spaces.
            Func<int, string> fnMakeIndent = indentLevel_ => new string(' ', indentLevel_ * 2);

            // Turns one value into text: byte arrays become hex, string arrays and lists give one
            // bracketed line per item, dictionaries give "[key = value]" lines, time frames become
            // milliseconds, and anything else uses its string form.
            Func<object, string> fnGetNormalisedData = obj_ =>
            {
                String result = String.Empty;

                if (obj_ is byte[])
                {
                    var data = (byte[])obj_;
                    result = StringUtility.ConvertByteArrayToHexString(data);
                }
                else if (obj_ is string[])
                {
                    var arrayString = (String[])obj_;
                    foreach (var line in arrayString)
                    {
                        result += $"[{line}]" + Environment.NewLine;
                    }
                }
                else if (obj_ is List<string>)
                {
                    var listString = (List<String>)obj_;
                    foreach (var line in listString)
                    {
                        result += $"[{line}]" + Environment.NewLine;
                    }
                }
                else if (obj_ is IDictionary<string, string>)
                {
                    var iDictionary = (IDictionary<String, String>)obj_;
                    foreach (var line in iDictionary)
                    {
                        result += $"[{line.Key} = {line.Value }]" + Environment.NewLine;
                    }
                }
                else if (obj_ is IDictionary<string, List<string>>)
                {
                    var iDictionaryList = (IDictionary<String, List<String>>)obj_;
                    foreach (var line in iDictionaryList)
                    {
                        foreach (var element in line.Value)
                        {
                            result += $"[{line.Key} = {element}]" + Environment.NewLine;
                        }
                    }
                }
                else if (obj_ is MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame)
                {
                    var timeFrame = (MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame)obj_;

                    // Time frames need the container's timing provider to be converted into a
                    // duration.
                    var timingProvider = TemporaryManualContainerSingleton.Instance.TimingProvider;

                    result += string.Format("{0} msec", NormalizeTiming(timeFrame, timingProvider));
                }
                else
                {
                    result = string.Format("{0}", obj_);
                }
                return result;
            };


            // Marker line for a missing or empty section.
            Action<StringBuilder, int> fnOutputDataNoneMsg = (sb_, indentLevel_) =>
            {
                sb_.AppendLine(fnMakeIndent(indentLevel_) + "--- NO DATA ---");
            };

            // Writes a header line and then one "key: value" line per entry one level deeper; a
            // null or empty dictionary gives the no-data marker instead.
            Action<StringBuilder, IReadOnlyDictionary<string, object>, int, String> fnOutputKeyValuePairs = (sb_, dict_, indentLevel_, headerMsg_) =>
            {
                sb_.AppendLine(fnMakeIndent(indentLevel_) + headerMsg_);
                // Only this lambda's own copy of the level changes, so the caller's indent is not
                // affected.
                indentLevel_++;

                if (dict_?.Count > 0)
                {
                    foreach (var line in dict_)
                    {
                        var valueString = fnGetNormalisedData(line.Value) ?? "(null)";
                        sb_.AppendLine(fnMakeIndent(indentLevel_) + (line.Key ?? "(null)") + ": " + valueString);
                    }
                }
                else
                {
                    fnOutputDataNoneMsg(sb_, indentLevel_);
                }
            };

            int indentLevel = 0;
            StringBuilder logBuilder = new StringBuilder("<< TEMPORARY PLUG-IN " + monitorName.ToUpperInvariant() + " RESULTS>>");
            logBuilder.AppendLine();

            // A null monitor list counts as zero entries, which prints the no-data marker.
            var monitorResultsCount = asTestResults.MonitorResults?.Count ?? 0;

            // Each increment below is matched by a decrement, so after every monitor the level is
            // back to 1, where the monitor headers are written.
            indentLevel++;
            logBuilder.AppendLine(string.Format("{0}<< PLUGIN-MONITOR-RESULTS ({1}) >>", fnMakeIndent(indentLevel), monitorResultsCount));
            if (monitorResultsCount > 0)
            {
                for (int monitorResultsIndex = 0; monitorResultsIndex < monitorResultsCount; monitorResultsIndex++)
                {
                    logBuilder.AppendLine(string.Format("{0}<< PLUGIN-MONITOR-RESULT #{1} >>", fnMakeIndent(indentLevel), monitorResultsIndex + 1));
                    indentLevel++;

                    IMonitorTestResults monitorTestResults = asTestResults.MonitorResults[monitorResultsIndex];
                    var stepResultsCount = monitorTestResults.StepResults?.Count ?? 0;

                    logBuilder.AppendLine(string.Format("{0}<< PLUGIN-STEP-RESULTS ({1}) >>", fnMakeIndent(indentLevel), stepResultsCount));
                    indentLevel++;
                    if (stepResultsCount > 0)
                    {
                        for (int stepResultsIndex = 0; stepResultsIndex < stepResultsCount; stepResultsIndex++)
                        {
                            logBuilder.AppendLine(string.Format("{0}<< PLUGIN-STEP-RESULT #{1} >>", fnMakeIndent(indentLevel), stepResultsIndex + 1));
                            indentLevel++;

                            IStepResults stepResults = monitorTestResults.StepResults[stepResultsIndex];

                            // Step's page result
                            var pageResults = stepResults?.PageResult?.PageMetrics;
                            // A null step or page result reaches the writer as a null dictionary
                            // and prints the no-data marker.
                            fnOutputKeyValuePairs(logBuilder, pageResults, indentLevel, "<< PLUGIN-PAGE-METRICS >>");

                            // (Depracated) Step other data
                            fnOutputKeyValuePairs(logBuilder, stepResults?.OtherData, indentLevel, " << PLUGIN-STEP-OTHER-DATA >>");


                            // Step metric items
                            var stepMetricCount = stepResults?.Metrics?.Count ?? 0;

                            logBuilder.AppendLine(string.Format("{0}<< PLUGIN-STEP-METRIC ITEMS ({1}) >>", fnMakeIndent(indentLevel), stepMetricCount));
                            indentLevel++;

                            if (stepMetricCount > 0)
                            {
                                for (int stepMetricIndex = 0; stepMetricIndex < stepMetricCount; stepMetricIndex++)
                                {
                                    logBuilder.AppendLine(string.Format("{0}<< PLUGIN-METRIC-ITEM #{1} >>", fnMakeIndent(indentLevel), stepMetricIndex + 1));
                                    indentLevel++;

                                    IMetricItem stepMetricItem = stepResults.Metrics[stepMetricIndex];

                                    // step metric item data
                                    fnOutputKeyValuePairs(logBuilder, stepMetricItem.MetricData, indentLevel, "<< PLUGIN-METRIC-DATA >>");

                                    indentLevel--;
                                }
                            }
                            else
                            {
                                fnOutputDataNoneMsg(logBuilder, indentLevel);
                            }
                            // The two decrements undo the increments for the metric-items section
                            // and for the step header.
                            indentLevel--; // STEP METRIC ITEMS

                            indentLevel--;
                        }
                    }
                    else
                    {
                        fnOutputDataNoneMsg(logBuilder, indentLevel);
                    }

                    // Back at the monitor's inner level, where its other data is written.
                    indentLevel--; // STEP RESULTS

                    // Monitor other data
                    fnOutputKeyValuePairs(logBuilder, monitorTestResults.OtherData, indentLevel, "<< PLUGIN-MONITOR-OTHER-DATA >>");

                    indentLevel--;
                }
            }
            else
            {
                fnOutputDataNoneMsg(logBuilder, indentLevel);
            }
            indentLevel--; // MONITOR RESULTS

            Log?.Info(GetType().Name + ".TemporaryLogPluginTestMonitorEnd - TEST-END: plug-in test monitor" +
                            Environment.NewLine + logBuilder.ToString());
        }

        /// <summary>
        /// Converts a plug-in time frame into a time metric through the provider, then into
        /// milliseconds.
        /// </summary>
        private static int NormalizeTiming(MivoRia.Agent.Domain.ValueTypes.Time.TimeFrame timing, ITimingProvider timingProvider)
        {
            return NormalizeTiming(timingProvider.ToTimeMetric(timing));
        }

        /// <summary>
        /// Converts a time metric to seconds and then into milliseconds with the waterfall timing
        /// rule.
        /// </summary>
        private static int NormalizeTiming(MivoRia.Agent.Domain.ValueTypes.Time.TimeMetric metric)
        {
            return BaseWaterfallMetric.GetTimingMSec(metric.ToSeconds().Value);
        }
        #region Step Expiration helpers

        /// <summary>
        ///     Checks whether the time needed for all the previous requests
        ///     (including the last one this function is called with as an argument)
        ///     exceeds the limit. If so, it takes action to abort the current processing.
        /// </summary>
        /// <param name="winHttpObject">
        ///     The object that implements the last request sent (the last step that has been executed)
        /// </param>
        /// <param name="canSafelyClose">
        ///     When 'true' the connection associated with the caller should be closed
        ///     "left open" and not blocked/cancelled in case again a new request from that connection
        ///     (e.g. follow 301 redirect to same host) should be made
        /// </param>
        /// <returns>false when limit is reached; otherwise true</returns>
        private bool CheckStepExpiration(WinHttp winHttpObject, bool canSafelyClose = true)
        {
            // Verify that step has not already ended in error from step until now
            bool result = winHttpObject.HasNoErrorCode;

            // Only do step time limit check if there is no earlier error in this step if more requests in "step" (e.g. 301 redirect)
            if (result)
            {
                // Elapsed seconds are the tick difference divided by the tick rate: with
                // 10,000,000 ticks per second, a difference of 305,000,000 ticks is 30.5 s, which
                // reaches a 30-second limit.
                Int64 now = 0;
                StopWatch.QueryPerformanceCounter(ref now);
                Double step = (now - _performanceCounterCurrentStepStart) / Convert.ToDouble(_performanceFreq);
                // The start tick is reset at the beginning of RunWinHttp, so the limit covers the
                // root request and all of its redirects together.
                if (step >= winHttpObject.MaxUrlTimeSec)
                {
                    winHttpObject.ErrorCode = (MivoRia.Common.Interfaces.Core.WinHttpErrorCode)50005;    // step timed out
                    // Every call in this file uses the default, so a timed-out request is closed
                    // rather than cancelled.
                    if (canSafelyClose)
                    {
                        // close with the intent to use the connection again
                        winHttpObject.Close();
                    }
                    else
                    {
                        // cancel last request because step has timed out (overall step time)
                        winHttpObject.Cancel();
                    }
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the start of a step for CheckStepExpiration.
        /// </summary>
        protected void ResetCurrentStepPerformanceCounter()
        {
            StopWatch.QueryPerformanceCounter(ref _performanceCounterCurrentStepStart);
        }
        #endregion

        #region old missed location
        protected static void AssignMissingRedirectedIPAddresses(SyntheticNodeWaterfallMetric metric)
        {
            SyntheticNodeWaterfallMetric metricNext = metric.MetricRedirect;
            if (metricNext == null)
            {
                return;
            }

            // Maps each host to the first address seen for it along the chain.
            var dictionary = new Dictionary<String, IPAddress>();

            // The root's host is recorded only when the root has an address.
            var ip = metric.Address;
            String hostParent = ip != null ? metric.UrlCompactObject.Host : null;
            if (hostParent != null)
            {
                dictionary[hostParent] = ip;
            }

            do
            {
                // A host already in the map supplies an address; a new host is added only when
                // this metric has one.
                String hostChild = metricNext.UrlCompactObject.Host;
                ip = metricNext.Address;

                // host cannot be null, but an ip address might be null
                // if the browser render the referred objects without the "try" keyword.
                if (hostChild != null)
                {
                    IPAddress ipFound;
                    // data[hostChild] may be null if the child has no ip address.
                    if (dictionary.TryGetValue(hostChild, out ipFound))
                    {
                        // don't overwrite an ip that already exists.
                        if (ip == null)
                        {
                            metricNext.Address = ipFound;
                        }
                    }
                    // The ip address has not a corresponding host.
                    // This would be never happened.
                    // Because: if the object itself had an ip address,
                    // that ip address could be taken directly by non-redirection action.
                    // If the object is referred by another object
                    // it must contain host name too (so indexed with host name).
                    else if (ip != null)
                    {
                        dictionary[hostChild] = ip;
                    }
                }
                metricNext = metricNext.MetricRedirect;
            }
            while (metricNext != null);
        }

        internal static void AdjustUrlForStrictTransportSecurity(ref String url)
        {
            const String HttpsPrefix = "https://";
            // url always contains "http(s)://"
            if (!url.StartsWith(HttpsPrefix))
            {
                Int32 pos = url.IndexOf("://");
                if (0 <= pos)
                {
                    url = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", "https", url.Substring(pos));
                }
                else
                {
                    url = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", HttpsPrefix, url);
                }
            }
        }

        /// <summary>
        /// Returns the test's certificate file path, or an empty string when the test has no
        /// certificate data. A failure reading the path is logged, and the value assigned before
        /// the failure is returned. A null log falls back to the shared singleton logger.
        /// </summary>
        internal static String GetAuthenticationCertificatesFromTest(
            SyntheticNodeTest test, ILogger log = null)
        {
            String certificatesFile = String.Empty;
            if (!test.HasCertificateData)
            {
                return certificatesFile;
            }

            if (log == null)
            {
                log = LoggerSingleton.Log;
            }

            try
            {
                certificatesFile = test.CertificateFilePath;
                if (!String.IsNullOrEmpty(certificatesFile) && log != null && log.AllowDebug)
                {
                    log.Debug("SingleObjectWinHttpJob.GetAuthenticationCertificatesFromTest - using " + certificatesFile);
                }
            }
            catch (Exception e)
            {
                log?.Exception(e);
            }

            return certificatesFile;
        }
        internal static Boolean TryGetPreResolve(IList<KeyValuePair<Regex, String>> listDnsPreparedRegexOverrides, String host,
            out String address)
        {
            address = null;

            if (listDnsPreparedRegexOverrides == null)
            {
                return false;
            }

            Boolean found = false;
            for (var listDnsOverridesIndex = 0; listDnsOverridesIndex < listDnsPreparedRegexOverrides.Count; listDnsOverridesIndex++)
            {
                KeyValuePair<Regex, String> regexAndOverride = listDnsPreparedRegexOverrides[listDnsOverridesIndex];
                Match match = regexAndOverride.Key.Match(host);
                if (match.Success)
                {
                    found = true;
                    address = regexAndOverride.Value;
                    break;
                }
            }
            return found;
        }

        #endregion old missed location
    }
}
