/*
 * Runs one queued synthetic-node test per pass, choosing from the test's requested monitor types
 * those this job may run. Run then sends each type either to WinHttp page and transaction loading
 * or to a protocol runner (DNS, trace route, ping, TCP port, FTP, SSH, SMTP, WebSocket, NTP, IMAP,
 * MQTT, SSL, WiFi). ProcessResult builds the per-type results data and drives later transaction or
 * HAR steps and child URL loading through DoAdditionalProcessing; FinalizeTestResults then checks
 * alerts, post-processes, uploads capture data and enqueues the results. For emulated web tests, a
 * pool of worker jobs pulls child URLs through GetNextAvailableUrl and reports back through
 * SignalCompletion, sharing the URL list, per-host in-use counts and metrics under _lockUrls while
 * the main thread waits on _eventTestDone. Connection and host objects are allocated once in
 * InitializeForWork and recycled for each test through ClearUrls, PrepareConnections and
 * PrepareHosts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;
using MivoRia.Hawk.Synthetic.Library.Logging;
using SafeRegex = MivoRia.Common.Shared.SafeRegex;
using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;

namespace MivoRia.Hawk.Synthetic.Library
{
    #region NonBrowserMonitorJob

    /// <summary>
    /// One instance handles one test at a time on its own thread, but emulated child-URL workers
    /// call GetNextAvailableUrl, SignalCompletion, AddMetric and HandleParsedUri concurrently, so
    /// the state those methods share is guarded by _lockUrls, _lockConnections and
    /// _lockHostConnections.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    [SuppressMessage("ReSharper", "RedundantBaseQualifier")]
    public class NonBrowserMonitorJob : BaseWinHttpJob
    {
        #region *** Fields ***

        /// <summary>
        /// Initial capacity of the two permitted-type lists built in Initialize.
        /// </summary>
        private const byte MonitorTypesDefaultCapacity = 32;

        /// <summary>
        /// Serves both as the sleep length and the iteration count of the drain loop in
        /// DoAdditionalProcessing: at most 100 checks 100 ms apart, about 10 seconds in total.
        /// </summary>
        private const int PauseMSecMin = 100;

        /// <summary>
        /// Default sleep for a repeated open-while step that has no explicit pause item: 5000 ms.
        /// </summary>
        private const int PauseMSecMinOpenWhile = 5000;

        private const int MaxSecsToWaitForOtherJobsAfterTimeout = 10;

        /// <summary>
        /// Static across all instances: the number of jobs currently inside DoWork, changed only
        /// through Interlocked so concurrent jobs count correctly.
        /// </summary>
        private static int _activeJobs;   //  JobPool

        /// <summary>
        /// Cached count of _listMonitorTypesPermitted, so the loop in Dequeue need not query the
        /// list on each pass.
        /// </summary>
        private int _countMonitorTypesPermitted;    //  JobPool initialization

        /// <summary>
        /// Monitor types the owning pool allows this job to run, as bit flags copied from the pool
        /// in Initialize.
        /// </summary>
        private long _monitorTypeBitFlags;   //  JobPool initialization

        /// <summary>
        /// Parallel to _listMonitorTypeBitFlagsPermitted: entry i of both lists describes the same
        /// monitor type, in the order of SyntheticNodeUtility.MonitorTypesForNonBrowserJob.
        /// </summary>
        private List<AvailableMonitorType> _listMonitorTypesPermitted;    //  JobPool initialization

        /// <summary>
        /// Bit flags of each permitted monitor type, index-aligned with _listMonitorTypesPermitted.
        /// </summary>
        private List<long> _listMonitorTypeBitFlagsPermitted;    //  JobPool initialization

        /// <summary>
        /// Monitor type of the test now running; set in Dequeue and read by every type switch in
        /// this class.
        /// </summary>
        private AvailableMonitorType _currentMonitorType;    //  Per Job

        /// <summary>
        /// Owning pool; source of queued tests and of the MonitorSetId stamped on results.
        /// </summary>
        private NonBrowserMonitorJobPool _nonBrowserMonitorJobPool;    //  JobPool initialization

        /// <summary>
        /// Created at most once in InitializeForWork, and only when trace-route hops do not run in
        /// parallel and reverse lookup is active.
        /// </summary>
        private ReverseIPAddressLookupJob _reverseIPAddressLookupJob;   //  per job

        /// <summary>
        /// Created at most once in InitializeForWork when trace-route hops run in parallel; passed
        /// to TraceRouteUtility.TraceAny.
        /// </summary>
        private TraceRouteAsyncJob _traceRouteAsyncJob; //  per job

        /// <summary>
        /// Result of the last DNS run; null when the DNS test was dropped, which makes
        /// PrepareNewTestResultsData return null.
        /// </summary>
        private DnsTraceData _dnsTraceData; //  Per Job

        /// <summary>
        /// Result of the last FTP run, read by MonitorObject and CalculateTotalTestTimeMSec.
        /// </summary>
        private FtpData _ftpData;   //  Per Job

        /// <summary>
        /// Result of the last SMTP run.
        /// </summary>
        private SmtpData _smtpData; //  Per Job

        /// <summary>
        /// Result of the last SSH or SSH script run.
        /// </summary>
        private SshData _sshData;   //  Per Job

        /// <summary>
        /// Result of the last trace-route run.
        /// </summary>
        private TraceRouteData _traceRouteData; //  Per Job

        /// <summary>
        /// WinHttp object wrapped by element 0 of _arrayWinHttpConnectionData.
        /// </summary>
        private WinHttp _winHttpEmulated; //  emulated job part 1 of 2 (recycled for each and every emulated test)

        /// <summary>
        /// When true, AddToEmulatedWaterfall does not stop the test on per-object or total byte
        /// limits; refreshed from configuration in PrepareConnections.
        /// </summary>
        protected bool _ignoreFileSizeLimits;

        /// <summary>
        /// Page-level time spent waiting rather than transferring; moved off the page metric in
        /// PrepareWinHttpDataInner and grown by the Factor*BlockTime methods.
        /// </summary>
        private int _pageBlockedTimeMSec;   //  page level

        /// <summary>
        /// Performance-counter reading at the start of the current step, compared against in
        /// CheckStepExpiration.
        /// </summary>
        private long _performanceCounterCurrentStepStart;

        /// <summary>
        /// Performance-counter ticks per second, read once in the constructor.
        /// </summary>
        private long _performanceFreq;

        /// <summary>
        /// Dispatcher for finished results, exposed through ScheduleServerRequestJobObject.
        /// </summary>
        private NonBrowserScheduleServerRequestJob _nonBrowserScheduleServerRequestJob; //  JobPool initialization

        /// <summary>
        /// Results data of the first step; the head of the step chain that goes into Results and
        /// that HasError and TotalTimeMSecTransaction read.
        /// </summary>
        private PrimaryBaseSyntheticNodeTestResultsData _primaryBaseSyntheticNodeTestResultsDataFirst;    //  Per Job (nonBrowser) Set only once per job -- prior to Results creation
        /// <summary>
        /// Same object as the first-step results when it is a single-object (web) type; null for
        /// protocol types, which HasError and FinalizeTestResults rely on to choose their path.
        /// </summary>
        protected SyntheticNodeSingleObjectTestResultsData _syntheticNodeSingleObjectTestResultsDataFirst;    //  Per Job (nonBrowser Simple and Emulated) Set only once per job -- prior to Results creation

        /// <summary>
        /// Results data of the current step; for multi-step emulated tests each new step is linked
        /// from the previous one through NextStep.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData _primaryBaseSyntheticNodeTestResultsData;    //  Per Job (nonBrowser)
        /// <summary>
        /// Current step's results data as the single-object type, or null for protocol types.
        /// </summary>
        protected SyntheticNodeSingleObjectTestResultsData _syntheticNodeSingleObjectTestResultsData;    //  Per Job (nonBrowser Simple and Emulated)

        /// <summary>
        /// Guards InitializeForWork so the heavy WinHttp and job allocations happen only once per
        /// instance.
        /// </summary>
        private bool _hasBeenInitializedForWork;

        /// <summary>
        /// Parsed HAR log of the test; when set, steps come from its entries instead of a
        /// transaction script, and it is advanced through NextStep.
        /// </summary>
        private MiniHarLog _miniHarLog;

        /// <summary>
        /// Root entry of the current HAR step; while null in HAR mode, SignalCompletion treats the
        /// first listed URL as the page itself.
        /// </summary>
        private MiniHarEntry _rootMiniHarEntry;

        /// <summary>
        /// Set when a step's child loading times out, so GetNextAvailableUrl stops handing out
        /// URLs.
        /// </summary>
        private bool _hasTimeout;

        /// <summary>
        /// True for WebTransaction tests, which time steps by accumulated total time and pause
        /// between steps.
        /// </summary>
        private bool _isEmulatedApi;

        /// <summary>
        /// True while child URLs of a page are loading, so request delays are looked up per child
        /// URL.
        /// </summary>
        private bool _isHandlingChildren;

        /// <summary>
        /// True while the current transaction step is an open-while loop that repeats.
        /// </summary>
        private bool _isInOpenWhile;

        /// <summary>
        /// Open-while state of the step before the current navigation, captured at the start of
        /// NavigateTransactionStep.
        /// </summary>
        private bool _isInOpenWhilePrev;

        /// <summary>
        /// True while the main thread parses page content into URLs; keeps CanTestRunStop false so
        /// workers do not end the step early.
        /// </summary>
        private bool _isMainRunning;

        /// <summary>
        /// True while child URLs may be handed out; cleared when the step finishes, times out or
        /// fails.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Index of the current HAR step, used as the step index for PrepareResultsData.
        /// </summary>
        private byte _miniHarTransactionStepIndex;

        /// <summary>
        /// Worker pool that fetches child URLs; resumed when URLs are available and paused between
        /// steps.
        /// </summary>
        private EmulatedUrlWinHttpJobPool _emulatedUrlWinHttpJobPool;

        /// <summary>
        /// Child URLs completed in this step; beyond MaxUrlsPerTest the page gets a too-many-URLs
        /// error.
        /// </summary>
        private int _countCompletedUrls;

        /// <summary>
        /// Length of _arrayWinHttpConnectionData: MaxThreadsPerHost connections for each host slot.
        /// </summary>
        private int _countConnections;

        /// <summary>
        /// Length of _arrayWinHttpHostData: MaxUrlsPerTest capped at 1000.
        /// </summary>
        private int _countHosts;

        /// <summary>
        /// Bytes downloaded so far in the step, checked against the test's MaxDownloadBytes.
        /// </summary>
        private int _countTotalBytes;

        /// <summary>
        /// Lowest index in _listUrls that may still be free; GetNextAvailableUrl starts its scan
        /// here and moves it past handed-out entries.
        /// </summary>
        private int _indexUrls;

        /// <summary>
        /// Child requests in flight; the step cannot finish while this is above zero.
        /// </summary>
        private int _countUrlsInUse;

        /// <summary>
        /// Time left in the step after the page load, used as the wait for child URLs.
        /// </summary>
        private int _maxRemainingStepTimeMSec;

        /// <summary>
        /// Transaction time left when child loading starts, at least 1000 ms.
        /// </summary>
        private int _maxRemainingTransactionTimeMSec;

        /// <summary>
        /// Wait between the end of the root page and the start of child processing; added to
        /// PageBlockedTimeMSec and later taken back out by
        /// FactorAdditionalPreChildRequestProcessingBlockTime.
        /// </summary>
        private int _gapTimeMSecBetweenRootAndChildProcessing;

        /// <summary>
        /// Running order number stamped on waterfall metrics; reset only on a full clear.
        /// </summary>
        private ushort _waterfallIndex;

        /// <summary>
        /// Metric that the current step's page metric is linked under as parent.
        /// </summary>
        private SyntheticNodeWaterfallMetric _rootMetricParent;

        /// <summary>
        /// Parsed transaction script; also created empty for multi-step HAR logs so code testing
        /// for a transaction treats them as multi-step.
        /// </summary>
        private SyntheticTransaction _transaction;

        /// <summary>
        /// Step now being navigated.
        /// </summary>
        private SyntheticTransactionStep _currentTransactionStep;

        /// <summary>
        /// Script or navigation error of the current step; when set, PrepareWinHttpData writes its
        /// error code into the page metric.
        /// </summary>
        private SyntheticTransactionException _transactionException;

        /// <summary>
        /// URL the current step navigated to; null until GetNavigateUrl returns.
        /// </summary>
        private string _transactionUrl;

        /// <summary>
        /// User-Agent header line taken from the root request and reused for child and later-step
        /// requests.
        /// </summary>
        private string _userAgentHeader;

        /// <summary>
        /// URL of a request that blocks further URLs; while set, GetNextAvailableUrl hands out
        /// nothing.
        /// </summary>
        private string _urlScriptBlocking;

        /// <summary>
        /// Pre-allocated emulated connections, handed out in order by GetNextConnection and reset
        /// per test.
        /// </summary>
        private WinHttpConnectionData[] _arrayWinHttpConnectionData;

        /// <summary>
        /// Pre-allocated emulated host slots, handed out in order by GetHostData.
        /// </summary>
        private WinHttpHostData[] _arrayWinHttpHostData;

        /// <summary>
        /// Next unused index in _arrayWinHttpConnectionData, guarded by _lockHostConnections.
        /// </summary>
        private int _indexConnectionData;

        /// <summary>
        /// Next unused index in _arrayWinHttpHostData, guarded by _lockUrls.
        /// </summary>
        private int _indexHostData;

        #region Containers

        /// <summary>
        /// Child URLs in discovery order; the index-based scan in GetNextAvailableUrl depends on
        /// this order.
        /// </summary>
        private readonly List<ParsedUrlData> _listUrls;    //  emulated (amongst least contentious that are reused across tests)

        /// <summary>
        /// Capture files keyed by job id; cleared at the start of RunWinHttp and uploaded in
        /// FinalizeTestResults.
        /// </summary>
        private readonly SortedDictionary<byte, CaptureFileData> _dictionaryCaptureFileData;    //  Per Job (all) Dictionary of capture files as key = JobId

        /// <summary>
        /// Per-host resolve cache for the single-object WinHttp: key is the host, value holds
        /// whether the address came from an override and the address string.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<bool, string>> _dictionaryResolves; //  emulated (amongst least contentious that are reused across tests)

        /// <summary>
        /// Host data by host name for the current test.
        /// </summary>
        protected Dictionary<string, WinHttpHostData> _dictionaryHosts; //  simple-browser and emulated

        /// <summary>
        /// Lower-cased URL to parsed data; rejects URLs already seen in the step, including the
        /// page's own redirect chain.
        /// </summary>
        private readonly Dictionary<string, ParsedUrlData> _dictionaryUrls; //  emulated (amongst least contentious that are reused across tests)

        /// <summary>
        /// Host name to number of requests currently in flight on it; an entry is removed when its
        /// count reaches zero.
        /// </summary>
        private readonly Dictionary<string, int> _dictionaryHostsInUse; //  emulated

        /// <summary>
        /// Metrics keyed by their final full name, so a child can be linked to the metric of the
        /// page that referenced it.
        /// </summary>
        private readonly Dictionary<string, SyntheticNodeWaterfallMetric> _dictionaryMetrics; //  emulated ParentChild relationship only

        /// <summary>
        /// Top-level WinHttp object to its connection data, so the emulated connection handler can
        /// number connections.
        /// </summary>
        private readonly Dictionary<WinHttp, WinHttpConnectionData> _dictionaryConnectionsInUse;  //  emulated (Both Containers are required:  reset on every test)
        #endregion

        #region Events

        /// <summary>
        /// Manual-reset event set when child loading stops; DoAdditionalProcessing waits on it and
        /// ClearUrls resets it.
        /// </summary>
        private readonly ManualResetEvent _eventTestDone;
        #endregion

        #region Synchronization Objects

        /// <summary>
        /// Guards _dictionaryConnectionsInUse and the connection numbering done in
        /// winHttp_OnConnectionEmulated.
        /// </summary>
        private readonly object _lockConnections;

        /// <summary>
        /// Guards _indexConnectionData and the per-connection clears in ClearUrls.
        /// </summary>
        private readonly object _lockHostConnections;

        /// <summary>
        /// Guards the URL list, the in-use counters, the host and metric dictionaries and the
        /// running flags shared with worker threads.
        /// </summary>
        private readonly object _lockUrls;
        #endregion

        #region StopWatch Objects

        /// <summary>
        /// Runs from the start of child loading and bounds it by the remaining transaction time.
        /// </summary>
        private readonly StopWatch _stopWatchTransaction;   //  emulated

        /// <summary>
        /// Last connection number issued; pre-incremented, so the first connection is 1 and 0 on a
        /// metric means not yet assigned.
        /// </summary>
        protected short _connectionIndex;
        /// <summary>
        /// Metric from running the HAR root entry; preferred over _pageMetric in
        /// PrepareWinHttpDataInner.
        /// </summary>
        protected SyntheticNodeWaterfallMetric _metricFromMiniHarEntry; //  per page
        /// <summary>
        /// Copied from the test in PrepareRequestHeaders; when false, blocked-request checks are
        /// skipped.
        /// </summary>
        protected bool _hasRequestsWithBlock;
        protected bool _hasRequestsWithDelay;
        /// <summary>
        /// Step time limit in seconds, set by GetMaxTestTimeSec.
        /// </summary>
        protected int _maxStepTimeSec;
        /// <summary>
        /// Transaction time limit in milliseconds; checked by ValidateTotalTransactionTime.
        /// </summary>
        protected int _maxTransactionTimeMSec;
        /// <summary>
        /// Times the DNS lookup done by the single-object pre-resolve handler.
        /// </summary>
        private readonly StopWatch _watchResolve;
        /// <summary>
        /// When present, signalled to clear the DNS cache after an emulated test with a DNS
        /// failure.
        /// </summary>
        private DnsCmdClearCacheJob _dnsCmdClearCacheJob;
        private IMapData _imapData;
        private NtpData _ntpData;   //  NTP
        private MqttData _mqttData;
        private PingData _pingData;
        private PortTcpData _portTcpData;   //  PORT-TCP
        private WifiData _wifiData; //  WIFI
        private SslData _sslData;   //  SSL
        #endregion

        private SyntheticNodeWaterfallMetric _pageMetric;

        /// <summary>
        /// Ping results object created in PrepareNewTestResultsData.
        /// </summary>
        private SyntheticNodePingTestResultsData _syntheticNodePingTestResultsData;
        private SyntheticNodePortTcpTestResultsData _syntheticNodePortTcpTestResultsData;


        [SuppressMessage("ReSharper", "InconsistentNaming")]
        protected IList<KeyValuePair<SafeRegex.Regex, string>> _listDnsPreparedRegexOverrides;

        /// <summary>
        /// Connection data wrapping the single-object WinHttp used by simple-browser tests.
        /// </summary>
        private WinHttpConnectionData _connectionData;

        /// <summary>
        /// WebSocket runner of the current test; its root results data becomes the results data in
        /// ProcessResult.
        /// </summary>
        protected WebSocketUtility _wsUtility;
        #endregion *** Fields ***

        #region *** Constructor ***

        /// <summary>
        /// A standard <see langword="constructor"/>.
        /// </summary>
        public NonBrowserMonitorJob()
        {
            // Every container is allocated once here and cleared between tests, never replaced, so
            // the references stay fixed for the life of the job.
            _listMonitorTypesPermitted = new List<AvailableMonitorType>(MonitorTypesDefaultCapacity);
            _listMonitorTypeBitFlagsPermitted = new List<long>(MonitorTypesDefaultCapacity);
            _dictionaryCaptureFileData = new SortedDictionary<byte, CaptureFileData>();

            // Capacity 501 sizes the resolve cache and host dictionary for many hosts per test
            // without early rehashing.
            _dictionaryResolves = new Dictionary<string, KeyValuePair<bool, string>>(501);

            _dictionaryHosts = new Dictionary<string, WinHttpHostData>(501);
            _dictionaryUrls = new Dictionary<string, ParsedUrlData>();

            _dictionaryHostsInUse = new Dictionary<string, int>();
            _dictionaryMetrics = new Dictionary<string, SyntheticNodeWaterfallMetric>();
            _dictionaryConnectionsInUse = new Dictionary<WinHttp, WinHttpConnectionData>();

            _listUrls = new List<ParsedUrlData>();

            // Starts unsignalled; it is set only when a step's child loading ends.
            _eventTestDone = new ManualResetEvent(false);

            _lockConnections = new object();
            _lockHostConnections = new object();
            _lockUrls = new object();

            _stopWatchTransaction = new StopWatch();
            _watchResolve = new StopWatch();
            // Frequency is read once because CheckStepExpiration divides counter deltas by it.
            StopWatch.QueryPerformanceFrequency(ref _performanceFreq);
        }
        #endregion *** Constructor ***

        /// <summary>
        /// <para>
        /// The number of active Jobs that are doing work.
        /// </para>
        /// <para>
        /// This indicates the number processing requests via the DoWork() method.
        /// </para>
        /// </summary>
        public static int ActiveJobs { get { return Interlocked.Add(ref _activeJobs, 0); } }

        #region *** UnitTesting Support ***

        /// <summary>
        /// Performs a test by calling the generic test-running code because this is the JobPool-accessible Job.
        /// </summary>
        /// <returns>
        /// <see cref="bool">true</see> if successful; otherwise <see cref="bool">false</see>.
        /// </returns>
        public override bool DoWork()
        {
            // Idempotent setup of WinHttp objects and helper jobs; must finish before base.DoWork
            // runs any test.
            InitializeForWork();
            // The counter brackets base.DoWork so ActiveJobs counts only jobs currently doing
            // work.
            Interlocked.Increment(ref _activeJobs);
            bool returnValue = base.DoWork();
            // In test mode the job whose decrement brings the count to zero reports that the test
            // queue has drained.
            if (Interlocked.Decrement(ref _activeJobs) == 0 && BaseJob.IsInTestMode)
            {
                BaseJob.SetEventTestModeQueueEmpty();
            }
            return returnValue;
        }

        public bool HasError
        {
            get
            {
                // With single-object results, an error is a blocking error on the first or the
                // current page metric, or any response error on the current one; otherwise the
                // first results' own flag decides.
                bool hasError = false;
                if (_syntheticNodeSingleObjectTestResultsDataFirst != null)
                {
                    hasError = _syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.IsErrorAnyExcludingCanContinue
                               || _syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorAnyExcludingCanContinue
                               || _syntheticNodeSingleObjectTestResultsData.PageMetric.IsResponseErrorAny;
                }
                else
                {
                    hasError = _primaryBaseSyntheticNodeTestResultsDataFirst.HasError;
                }
                return hasError;
            }
        }

        public int PageBlockedTimeMSec
        {
            get { return _pageBlockedTimeMSec; }
            protected set
            {
                // Negative values are stored as 0, e.g. setting -30 leaves 0; code that writes
                // _pageBlockedTimeMSec directly does not go through this clamp.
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

        protected SyntheticNodeWaterfallMetric PageMetric { get { return _pageMetric; } set { _pageMetric = value; } }

        /// <summary>
        /// 0 until first-step results exist.
        /// </summary>
        public int TotalTimeMSecTransaction { get { return _primaryBaseSyntheticNodeTestResultsDataFirst == null ? 0 : _primaryBaseSyntheticNodeTestResultsDataFirst.TotalTimeMSecTransaction; } }

        /// <summary>
        /// Diagnostic monitor types never get a verify-on-error rerun.
        /// </summary>
        protected override bool IsReadyForVerifyOnError { get { return base.IsReadyForVerifyOnError && !SyntheticNodeUtility.IsSyntheticDiagnosticMonitorType(base.MonitorType); } }
        #endregion  *** UnitTesting Support ***

        private object MonitorObject
        {
            get
            {
                object returnValue = null;
                // Returns the protocol data handed to DoPostProcessingNonWeb; null for the web
                // types, which use the single-object results instead.
                switch (_currentMonitorType)
                {
                    case AvailableMonitorType.TestTypeDns:
                    case AvailableMonitorType.TestTypeDnsTrace:
                    case AvailableMonitorType.TestTypeDnsExperience:
                        returnValue = _dnsTraceData;
                        break;

                    case AvailableMonitorType.TestTypeHttpTrace:
                    case AvailableMonitorType.TestTypeUdpTrace:
                    case AvailableMonitorType.TestTypeTcpTrace:
                        returnValue = _traceRouteData;
                        break;

                    case AvailableMonitorType.TestTypePing:
                    case AvailableMonitorType.TestTypePingUdpTrace:
                    case AvailableMonitorType.TestTypePingTcpTrace:
                        returnValue = _pingData;
                        break;

                    case AvailableMonitorType.TestTypePortTcp:
                    case AvailableMonitorType.TestTypePortTcpPing:
                        returnValue = _portTcpData;
                        break;

                    case AvailableMonitorType.TestTypeFtp:
                    case AvailableMonitorType.TestTypeFtpClearCredentials:
                        returnValue = _ftpData;
                        break;

                    case AvailableMonitorType.TestTypeSsh:
                    case AvailableMonitorType.TestTypeSshScp:
                        returnValue = _sshData;
                        break;

                    case AvailableMonitorType.TestTypeSmtp:
                        returnValue = _smtpData;
                        break;
                    case AvailableMonitorType.TestTypeWebSocket:
                        // WebSocket data comes from the utility's root results and stays null when
                        // no root results were produced.
                        SyntheticNodeWebSocketTestResultsData rootData = _wsUtility.RootWebSocketResultsData;
                        if (rootData != null)
                            returnValue = rootData.WebSocket;
                        break;

                    case AvailableMonitorType.TestTypeNtp:
                        returnValue = _ntpData;
                        break;
                    case AvailableMonitorType.TestTypeImap:
                        returnValue = _imapData;
                        break;

                    case AvailableMonitorType.TestTypeMqtt:
                        returnValue = _mqttData;
                        break;

                    case AvailableMonitorType.TestTypeSsl:
                        returnValue = _sslData;
                        break;

                    case AvailableMonitorType.TestTypeWifi:
                        returnValue = _wifiData;
                        break;
                }
                return returnValue;
            }
        }

        #region *** BaseMonitorJob Overrides ***

        public override AvailableMonitorType MonitorTypeDefault { get { return AvailableMonitorType.TestTypeSimpleBrowser; } }

        /// <summary>
        /// Provides access to the ScheduleServerRequestJob object that can be assigned to the Results dispatch queue.
        /// </summary>
        protected override BaseScheduleServerRequestJob ScheduleServerRequestJobObject { get { return _nonBrowserScheduleServerRequestJob; } }

        protected override string TimeIntervalMetricPrefix { get { return SyntheticNodeUtility.GetMonitorTypeEfficientName(MonitorType); } }

        /// <summary>
        /// Performs work by pulling a Queued test, performing the required processing, and queuing the Results.
        /// </summary>
        /// <returns>
        /// <see cref="bool">true</see> if successful; otherwise <see cref="bool">false</see>.
        /// </returns>
        /// <remarks>
        /// The Press logs an exception for any exception thrown as well as returns false in these cases.
        /// </remarks>
        /// <exception cref="Exception">Any Exception that may occur.</exception>
        protected override bool Run()
        {
            // Start time is stamped before dispatch so the begin log line and later test-time
            // adjustment share it.
            TestStartTime = DateTime.UtcNow;
            if (Log != null)
                Log.From().Info("NODE TEST TIME-BEGIN: id=" + _test.TestKey + ", beginTime=" + TestStartTime.ToString("o"));
            bool isOk = false;
            // Each case runs a type-specific method that stores its data in a field and returns
            // true when that data has no error; a type not listed leaves the result false.
            switch (_currentMonitorType)
            {
                case AvailableMonitorType.TestTypeSimpleBrowser:
                case AvailableMonitorType.TestTypeHttp:
                case AvailableMonitorType.TestTypeHttpInstantaneous:
                case AvailableMonitorType.TestTypeWebTransaction:
                case AvailableMonitorType.TestTypeWebTransactionInstantaneous:
                    isOk = RunWinHttp();
                    break;

                case AvailableMonitorType.TestTypeDns:
                case AvailableMonitorType.TestTypeDnsTrace:
                case AvailableMonitorType.TestTypeDnsExperience:
                    isOk = RunDnsTrace();
                    break;

                case AvailableMonitorType.TestTypeHttpTrace:
                case AvailableMonitorType.TestTypeUdpTrace:
                case AvailableMonitorType.TestTypeTcpTrace:
                    isOk = RunTraceRoute();
                    break;

                case AvailableMonitorType.TestTypePing:
                case AvailableMonitorType.TestTypePingUdpTrace:
                case AvailableMonitorType.TestTypePingTcpTrace:
                    isOk = RunPing();
                    break;

                case AvailableMonitorType.TestTypePortTcp:
                case AvailableMonitorType.TestTypePortTcpPing:
                    isOk = RunNewPortTcp();
                    break;

                case AvailableMonitorType.TestTypeFtp:
                case AvailableMonitorType.TestTypeFtpClearCredentials:
                    isOk = RunFtp();
                    break;

                case AvailableMonitorType.TestTypeSsh:
                case AvailableMonitorType.TestTypeSshScp:
                    isOk = RunSsh();
                    break;

                case AvailableMonitorType.TestTypeSmtp:
                    isOk = RunNewSmtp();
                    break;

                case AvailableMonitorType.TestTypeWebSocket:
                    isOk = RunWebSocket();
                    break;

                case AvailableMonitorType.TestTypeNtp:
                    isOk = RunNtp();
                    break;

                case AvailableMonitorType.TestTypeImap:
                    isOk = RunImap();
                    break;

                case AvailableMonitorType.TestTypeMqtt:
                    isOk = RunMqtt();
                    break;

                case AvailableMonitorType.TestTypeSsl:
                    isOk = RunSsl();
                    break;

                case AvailableMonitorType.TestTypeWifi:
                    isOk = RunWifi();
                    break;
            }
            return isOk;
        }

        protected override void HandleException(Exception ex)
        {
            base.HandleException(ex);
            // After an exception the job never reruns the same test for verify-on-error.
            _doVerifyOnError = false;
        }

        protected override void Initialize()
        {
            bool isInTestMode = BaseJob.IsInTestMode;
            // Outside test mode a missing pool is fatal; later lines read the pool's monitor
            // flags.
            _nonBrowserMonitorJobPool = base.Pool as NonBrowserMonitorJobPool;
            if (!isInTestMode && _nonBrowserMonitorJobPool == null)
            {
                throw new InvalidOperationException("The 'NonBrowserMonitorJobPool' has not been instantiated.");
            }

            _monitorTypeBitFlags = _nonBrowserMonitorJobPool.MonitorTypeBitFlags;
            _listMonitorTypesPermitted.Clear();
            _listMonitorTypeBitFlagsPermitted.Clear();

            AvailableMonitorType monitorType;
            long monitorTypeBitFlags;
            // Builds the parallel permitted lists by keeping each non-browser monitor type whose
            // flags overlap the pool's flags, in the utility's order; that order later decides the
            // order types run in.
            for (byte index = 0; index < (byte)SyntheticNodeUtility.MonitorTypesForNonBrowserJob.Length; index++)
            {
                monitorType = SyntheticNodeUtility.MonitorTypesForNonBrowserJob[index];
                monitorTypeBitFlags = SyntheticNodeUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorType);
                if (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlags, _monitorTypeBitFlags))
                {
                    _listMonitorTypesPermitted.Add(monitorType);
                    _listMonitorTypeBitFlagsPermitted.Add(monitorTypeBitFlags);
                }
            }
            _countMonitorTypesPermitted = _listMonitorTypesPermitted.Count;

            // The results dispatcher and upload pool must exist outside test mode, or the job
            // stops here instead of failing later.
            _nonBrowserScheduleServerRequestJob = NonBrowserScheduleServerRequestJob.Instance;
            if (!isInTestMode && _nonBrowserScheduleServerRequestJob == null)
            {
                throw new InvalidOperationException("The 'NonBrowserScheduleServerRequestJob' has not been instantiated.");
            }

            VerifyJobPoolQueues();

            if (!isInTestMode && UploadCaptureFileJobPool.Instance == null)
            {
                throw new InvalidOperationException("The 'UploadCaptureFileJobPool' has not been instantiated.");
            }

            // May be null; FinalizeTestResults checks before signalling it.
            _dnsCmdClearCacheJob = DnsCmdClearCacheJob.Instance;
            // Base initialization runs last so it sees the permitted lists and pools set above.
            base.Initialize();
        }

        protected override bool Dequeue()
        {
            bool dequeued;
            // A fresh test is pulled only when the base says the job is ready; otherwise, if a
            // verify-on-error rerun is pending, the same test is used again with its headers
            // restored.
            if (IsReadyForDequeue)
            {
                _test = _nonBrowserMonitorJobPool.Dequeue();
                if (_test != null)
                {
                    // Headers are saved before any run changes them so a verify-on-error rerun can
                    // start from the originals.
                    _test.BackupHeaders();
                    // ReSharper disable once PossibleNullReferenceException
                    long monitorsPermitted = (_test.MonitorTypeBitFlags & _monitorTypeBitFlags) & ~SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticBrowserOrStreamingOrRealTimeSummary;
                    // monitorsPermitted is the test's requested types intersected with this job's
                    // types, minus browser, streaming and real-time summary types, which other
                    // jobs run.
                    if (0 < monitorsPermitted)
                    {
                        // Ping, trace-route and WiFi types are dropped whenever anything else
                        // remains, so they run here only when they are the only types left; e.g. a
                        // DNS test that also asks for ping queues only DNS.
                        long refinedTraceType = monitorsPermitted & ~(SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticPing
                                                                          | SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute
                                                                          | SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticWifi);
                        if (refinedTraceType != 0)
                        {
                            monitorsPermitted = refinedTraceType;
                        }
                        // Queues each permitted type the test targets, in list order, and removes
                        // its flags from the remainder.
                        for (int monitorTypeIndex = 0; monitorTypeIndex < _countMonitorTypesPermitted; monitorTypeIndex++)
                        {
                            long monitorTypeFlags = _listMonitorTypeBitFlagsPermitted[monitorTypeIndex];
                            if (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeFlags, monitorsPermitted))
                            {
                                AddNextMonitorType(_listMonitorTypesPermitted[monitorTypeIndex]);
                                monitorsPermitted -= monitorTypeFlags;
                                // Stops as soon as every requested flag has been queued.
                                if (monitorsPermitted == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (base._doVerifyOnError)
            {
                // Restores the headers saved at dequeue time before the rerun.
                if (_test != null)
                {
                    _test.RestoreHeaders();
                }
            }

            // A test counts as dequeued only if the base still has a monitor type queued for it.
            dequeued = _test != null && base.HasNextMonitorTypes;

            if (dequeued)
            {
                //  The MonitorType was just set in the clause above setting it to the next MonitorType.
                _currentMonitorType = MonitorType;

                if (Log != null)
                {
                    // Logs the start with the monitor type just chosen.
                    _test.LogTestStart(Log, string.Empty, (byte)_currentMonitorType);
                }
            }
            return dequeued;
        }
        #endregion *** BaseMonitorJob Overrides ***

        #region *** BaseWinHttpJob Overrides ***
        protected override void ProcessResult(bool result)
        {
            SyntheticNodeWaterfallMetric metricPage = null;
            // Each result starts with no page blocked time so a previous test's value cannot leak
            // in.
            _pageBlockedTimeMSec = 0;

            // WebSocket results come straight from the WebSocket utility, so PrepareResultsData
            // and the WinHttp metric steps are skipped.
            if (_currentMonitorType == AvailableMonitorType.TestTypeWebSocket)
            {
                _primaryBaseSyntheticNodeTestResultsData = _wsUtility.RootWebSocketResultsData;
                _primaryBaseSyntheticNodeTestResultsDataFirst = _primaryBaseSyntheticNodeTestResultsData;
                _primaryBaseSyntheticNodeTestResultsDataFirst.AssignSyntheticNodeTestMembers(_test, true, _startTimeUtc);
            }
            else
            {
                // Creates the first-step results data; step index 0 makes it the head of the
                // chain.
                PrepareResultsData(0);

                // Null means the run produced no data (a dropped DNS test); that monitor type is
                // removed and no results are created.
                if (_primaryBaseSyntheticNodeTestResultsDataFirst == null)
                {
                    RemoveNextMonitorType();
                    return;
                }

                // Attaches the page metric for web types; protocol types yield null here.
                metricPage = PrepareWinHttpData();
            }

            // On a first run a new Results is built; on a verify-on-error rerun the new data
            // becomes the secondary results and the primary's node processing time is copied into
            // the results.
            if (!_doVerifyOnError)
            {
                _primaryBaseSyntheticNodeTestResultsDataFirst.GroupNumber = _nonBrowserMonitorJobPool.MonitorSetId;

                _results = new Results(_test, _startTimeUtc, _currentMonitorType, _primaryBaseSyntheticNodeTestResultsDataFirst);
            }
            else
            {
                _results.ResultsDataSecondary = _primaryBaseSyntheticNodeTestResultsDataFirst;
                _results.PrimaryBaseSyntheticNodeTestResults.NodeProcessingTimeMSec = ((PrimaryBaseSyntheticNodeTestResultsData)_results.ResultsData).NodeProcessingTimeMSec;
            }

            // Further steps and child loading proceed only when the run succeeded and the page
            // metric, if any, has no blocking error; protocol types return from
            // DoAdditionalProcessing at once.
            if (_currentMonitorType != AvailableMonitorType.TestTypeWebSocket)
                DoAdditionalProcessing(result && (metricPage == null || !metricPage.IsErrorAnyExcludingCanContinue));

            // Total time for non-emulated types is set here, since emulated types set it during
            // DoAdditionalProcessing.
            if (!SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(_currentMonitorType) && !SyntheticNodeUtility.IsSyntheticWebSocketMonitorType(_currentMonitorType))
            {
                AssignTestResultsTotalTime();

                // Without managed DNS, a simple-browser metric and its redirects get the
                // connection number WinHttp recorded for their host, where none was set.
                if (!EmulatedWinHttpJobPool.ManagedDns && (_currentMonitorType == AvailableMonitorType.TestTypeSimpleBrowser))
                {
                    SyntheticNodeWaterfallMetric metric = metricPage;
                    while (metric != null)
                    {
                        if (metric.ConnectionIndex == 0)
                        {
                            string host = metric.Host;
                            short connectionIndex;
                            if (!string.IsNullOrEmpty(host) && _connectionData.GetConnectionIndexByHost(host, out connectionIndex))
                            {
                                metric.ConnectionIndex = connectionIndex;
                            }
                        }
                        metric = metric.MetricRedirect;
                    }
                }
            }

            // Test time is re-anchored to TestStartTime from Run.
            if (_results != null)
            {
                SyntheticNodeCheckUtility.SetTemporaryNodeTestTimeFromTestStartTime(_results.PrimaryBaseSyntheticNodeTestResults, TestStartTime);
            }

            // Verify-on-error must be decided before the end notice and finalization, since both
            // skip webhook, alert and end work when a rerun follows.
            UpdateDoVerifyOnError(result);
            if (!_doVerifyOnError)
            {
                HarmonyAgentUtility.NotifyTestEndIfEnabled(_test);
            }
            FinalizeTestResults(result);
        }
        #endregion *** BaseWinHttpJob Overrides ***

        #region *** Overridden Methods ***

        /// <summary>
        /// Performs finalization prior to processing the VerifyOnError concept.
        /// </summary>
        /// <param name="result">Whether the test succeeded.</param>
        private void UpdateDoVerifyOnError(bool result)
        {
            // An error is a failed run or a blocking error on the first page metric.
            SyntheticNodeWaterfallMetric metric = _syntheticNodeSingleObjectTestResultsDataFirst != null ? _syntheticNodeSingleObjectTestResultsDataFirst.PageMetric : null;
            bool HasError = !result || metric != null && metric.IsErrorAnyExcludingCanContinue;

            // For multi-step emulated results every later step is checked too, stopping at the
            // first step with a blocking error.
            if (!HasError)
            {
                SyntheticNodeEmulatedTestResultsData emulatedData = _syntheticNodeSingleObjectTestResultsDataFirst as SyntheticNodeEmulatedTestResultsData;
                if (emulatedData != null)
                {
                    emulatedData = emulatedData.NextStep;
                    for (; emulatedData != null; emulatedData = emulatedData.NextStep)
                    {
                        metric = emulatedData.PageMetric;
                        HasError = metric != null && metric.IsErrorAnyExcludingCanContinue;
                        if (HasError)
                        {
                            break;
                        }
                    }
                }
            }

            // Both operands are plain bools, so & gives the same result as &&: a rerun needs both
            // readiness and an error.
            _doVerifyOnError = IsReadyForVerifyOnError & HasError;

            // A transactional emulated test whose script never parsed is not rerun.
            if (_doVerifyOnError && _test.IsTransactionalTest && SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(MonitorType)
                && _transaction == null)
            {
                _doVerifyOnError = false;
            }
        }


        internal override void Close()
        {
            base.Close();

            // Emulated tests get a full clear, closing connections and releasing hosts, and the
            // main-running flag is turned off.
            if (SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(_currentMonitorType))
            {
                ClearUrls(true);
                IsMainRunning = false;
            }

            // In test mode the pool is told the job finished, with its results.
            if (IsTestModeRunDone)
            {
                _nonBrowserMonitorJobPool.DoOnJobDone(_results);
            }
        }
        #endregion *** Overridden Methods ***

        protected override int CalculateTotalTestTimeMSec()
        {
            // The base total is the fallback and the reference for the timeout case below.
            int totalTestTimeMSec = base.CalculateTotalTestTimeMSec();

            switch (_currentMonitorType)
            {
                case AvailableMonitorType.TestTypeSimpleBrowser:
                case AvailableMonitorType.TestTypeHttp:
                case AvailableMonitorType.TestTypeHttpInstantaneous:
                case AvailableMonitorType.TestTypeWebTransaction:
                case AvailableMonitorType.TestTypeWebTransactionInstantaneous:
                    // Web types take the total from the results' own step timing.
                    if (_syntheticNodeSingleObjectTestResultsData != null)
                    {
                        int totalTimeMSecNoTimeout = totalTestTimeMSec;
                        SyntheticNodeWaterfallMetric pageMetric = _syntheticNodeSingleObjectTestResultsData.PageMetric;
                        totalTestTimeMSec = _syntheticNodeSingleObjectTestResultsData.UpdateTotalTime();
                        // When an HTTP or transaction test errored, its base time reached the step
                        // limit and its results total stayed below that limit, the larger of base
                        // minus page blocked time, full page load time and results total is used.
                        if (MonitorType != AvailableMonitorType.TestTypeSimpleBrowser
                            && _syntheticNodeSingleObjectTestResultsData.HasError
                            && totalTimeMSecNoTimeout >= _maxStepTimeSec * 1000
                            && totalTestTimeMSec < _maxStepTimeSec * 1000)
                        {
                            // e.g. limit 30 s, base 31000, blocked 500, page load 12000, results
                            // 9000: max(max(max(0, 30500), 12000), 9000) = 30500 ms.
                            totalTestTimeMSec = Math.Max(Math.Max(Math.Max(0, totalTimeMSecNoTimeout - _pageBlockedTimeMSec), pageMetric.LoadTimeMSecNormalizedFull), totalTestTimeMSec);
                        }
                    }
                    break;

                case AvailableMonitorType.TestTypeDns:
                case AvailableMonitorType.TestTypeDnsTrace:
                case AvailableMonitorType.TestTypeDnsExperience:
                    // Protocol types report the span measured by their own run.
                    totalTestTimeMSec = _dnsTraceData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeHttpTrace:
                case AvailableMonitorType.TestTypeUdpTrace:
                case AvailableMonitorType.TestTypeTcpTrace:
                    totalTestTimeMSec = _traceRouteData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypePing:
                case AvailableMonitorType.TestTypePingUdpTrace:
                case AvailableMonitorType.TestTypePingTcpTrace:
                    totalTestTimeMSec = _pingData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeFtp:
                case AvailableMonitorType.TestTypeFtpClearCredentials:
                    totalTestTimeMSec = _ftpData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypePortTcp:
                case AvailableMonitorType.TestTypePortTcpPing:
                    totalTestTimeMSec = _portTcpData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeSsh:
                case AvailableMonitorType.TestTypeSshScp:
                    totalTestTimeMSec = _sshData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeSmtp:
                    totalTestTimeMSec = _smtpData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeNtp:
                    totalTestTimeMSec = _ntpData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeImap:
                    totalTestTimeMSec = _imapData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeMqtt:
                    totalTestTimeMSec = _mqttData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeSsl:
                    totalTestTimeMSec = _sslData.SpanMSec;
                    break;

                case AvailableMonitorType.TestTypeWifi:
                    totalTestTimeMSec = _wifiData.SpanMSec;
                    break;
            }
            return totalTestTimeMSec;
        }

        private void InitializeForWork()
        {
            // Runs once per instance; the checks below use _monitorTypeBitFlags, so Initialize
            // must have run first.
            if (_hasBeenInitializedForWork)
            {
                return;
            }
            _hasBeenInitializedForWork = true;

            //  This restriction is applied because the WinHTTP object is so heavy.
            if (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticSingleObject, _monitorTypeBitFlags))
            {
                // The base job's WinHttp becomes the single-object connection; AssociatedObject
                // lets the event handlers find its connection data from the sender.
                PrepareWinHttp(_winHttp, true);
                _connectionData = new WinHttpConnectionData(_winHttp);
                _winHttp.AssociatedObject = _connectionData;
            }

            // Emulated support is built only when the pool allows emulated types.
            if (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticEmulated, _monitorTypeBitFlags))
            {
                _winHttpEmulated = new WinHttp();

                _emulatedUrlWinHttpJobPool = new EmulatedUrlWinHttpJobPool(this);

                // Host slots are MaxUrlsPerTest capped at 1000.
                _countHosts = Math.Min(SyntheticNodeUtility.MaxUrlsPerTest, 1000);
                // Each host slot can hold MaxThreadsPerHost connections; e.g. 4 threads per host
                // and 250 hosts would allocate 1000 connection objects.
                _countConnections = EmulatedWinHttpJobPool.MaxThreadsPerHost * _countHosts;

                //  These pre-allocated array elements are recycled upon each test
                _arrayWinHttpConnectionData = new WinHttpConnectionData[_countConnections];

                // Slot 0 wraps _winHttpEmulated; later slots each get a new WinHttp with the
                // emulated handlers.
                _arrayWinHttpConnectionData[0] = new WinHttpConnectionData(_winHttpEmulated);
                _winHttpEmulated.AssociatedObject = _arrayWinHttpConnectionData[0];
                PrepareWinHttp(_winHttpEmulated, false);
                for (int index = 1; index < _countConnections; index++)
                {
                    WinHttp winHttp = new WinHttp();
                    PrepareWinHttp(winHttp, false);
                    _arrayWinHttpConnectionData[index] = new WinHttpConnectionData(winHttp);
                    winHttp.AssociatedObject = _arrayWinHttpConnectionData[index];
                }

                // Host slots are created bound to this job and reused for every test.
                _arrayWinHttpHostData = new WinHttpHostData[_countHosts];
                for (int index = 0; index < _countHosts; index++)
                {
                    _arrayWinHttpHostData[index] = new WinHttpHostData(this, true);
                }

                // Workers start only after the arrays exist, since they call back into
                // GetNextConnection and GetHostData.
                _emulatedUrlWinHttpJobPool.Start();
            }

            //  This restriction is applied because the TraceRouteAsyncJob is so heavy.
            if (SyntheticNodeUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute, _monitorTypeBitFlags))
            {
                // With parallel hops one async trace job is created; otherwise a reverse-lookup
                // job is created only if reverse lookup is active.
                if (TraceRouteUtility.RunHopsInParallel && _traceRouteAsyncJob == null)
                {
                    _traceRouteAsyncJob = new TraceRouteAsyncJob();
                    _traceRouteAsyncJob.Log = base.Log;
                    _traceRouteAsyncJob.Start();
                }
                else if (ReverseIPAddressLookupJob.IsActive && _reverseIPAddressLookupJob == null)
                {
                    _reverseIPAddressLookupJob = new ReverseIPAddressLookupJob();
                    _reverseIPAddressLookupJob.Log = base.Log;
                    _reverseIPAddressLookupJob.Start();
                }
            }
        }

        private void PrepareWinHttp(WinHttp winHttp, bool isSingleObject)
        {
            winHttp.Log = base.Log as Logger;
            winHttp.MaxUrlTimeSecOverride = SyntheticNodeUtility.MaxTestUrlTimeSec;

            // Single-object and emulated objects get different connection and wait handlers,
            // matching the connection data they use.
            if (isSingleObject)
            {
                winHttp.OnConnection += winHttp_OnConnectionSingleObject;
                winHttp.OnPreWait += winHttp_OnPreWaitSingleObject;
            }
            else
            {
                winHttp.OnConnection += winHttp_OnConnectionEmulated;
                winHttp.OnPreWait += winHttp_OnPreWaitEmulated;
            }

            // With managed DNS the job follows redirects itself in HandleManagedRedirection and
            // carries cookies through host data, so WinHttp's own redirects and cookies are turned
            // off and resolve hooks are added.
            if (EmulatedWinHttpJobPool.ManagedDns)
            {
                winHttp.AllowRedirectsOverride = false;
                winHttp.DisableCookies = true;

                if (isSingleObject)
                {
                    winHttp.OnPreResolve += winHttp_OnPreResolveSingleObject;
                    winHttp.OnResolve += winHttp_OnResolveSingleObject;
                }
                else
                {
                    winHttp.OnPreResolve += winHttp_OnPreResolveEmulated;
                    winHttp.OnResolve += winHttp_OnResolveEmulated;
                }
            }
        }


        private PrimaryBaseSyntheticNodeTestResultsData PrepareNewTestResultsData()
        {
            PrimaryBaseSyntheticNodeTestResultsData returnValue = null;
            // Type-specific references are cleared first so only the current type's object is left
            // set.
            _syntheticNodeSingleObjectTestResultsData = null;
            _syntheticNodePingTestResultsData = null;
            _syntheticNodePortTcpTestResultsData = null;
            switch (_currentMonitorType)
            {
                case AvailableMonitorType.TestTypeSimpleBrowser:
                    _syntheticNodeSingleObjectTestResultsData = new SyntheticNodeSingleObjectTestResultsData(true);
                    returnValue = _syntheticNodeSingleObjectTestResultsData;
                    break;
                case AvailableMonitorType.TestTypeHttp:
                case AvailableMonitorType.TestTypeHttpInstantaneous:
                case AvailableMonitorType.TestTypeWebTransaction:
                case AvailableMonitorType.TestTypeWebTransactionInstantaneous:
                    // HTTP and transaction types use emulated results, which can chain later steps
                    // through NextStep.
                    var emulatedData = new SyntheticNodeEmulatedTestResultsData(true);
                    if (_currentTransactionStep != null)
                    {
                        // A step can mark its results as not logable.
                        emulatedData.IsLogable = _currentTransactionStep.LogData;
                    }
                    _syntheticNodeSingleObjectTestResultsData = emulatedData;
                    returnValue = _syntheticNodeSingleObjectTestResultsData;
                    // HAR-driven tests record which emulated user agent produced them.
                    if (HasMiniHarLog)
                    {
                        emulatedData.EmulatedPlusUserAgentTypeId = (byte)_test.EmulatedPlusUserAgentType;
                    }
                    break;

                case AvailableMonitorType.TestTypeDns:
                case AvailableMonitorType.TestTypeDnsTrace:
                case AvailableMonitorType.TestTypeDnsExperience:
                    // A dropped DNS test yields no results object, which ProcessResult treats as
                    // nothing to report.
                    if (_dnsTraceData != null)
                    {
                        returnValue = new SyntheticNodeDnsTraceTestResultsData(true)
                                          {
                                                  DnsTrace = _dnsTraceData
                                          };
                    }
                    break;

                case AvailableMonitorType.TestTypeHttpTrace:
                case AvailableMonitorType.TestTypeUdpTrace:
                case AvailableMonitorType.TestTypeTcpTrace:
                    returnValue = new SyntheticNodeTraceRouteTestResultsData(true)
                                      {
                                              TraceRoute = _traceRouteData
                                      };
                    break;

                case AvailableMonitorType.TestTypePing:
                case AvailableMonitorType.TestTypePingUdpTrace:
                case AvailableMonitorType.TestTypePingTcpTrace:
                    _syntheticNodePingTestResultsData = new SyntheticNodePingTestResultsData(true);
                    {
                        _syntheticNodePingTestResultsData.Ping = _pingData;
                    }
                    returnValue = _syntheticNodePingTestResultsData;
                    break;

                case AvailableMonitorType.TestTypePortTcp:
                case AvailableMonitorType.TestTypePortTcpPing:
                    _syntheticNodePortTcpTestResultsData = new SyntheticNodePortTcpTestResultsData(true);
                    {
                        _syntheticNodePortTcpTestResultsData.PortTcp = _portTcpData;
                    }
                    returnValue = _syntheticNodePortTcpTestResultsData;
                    break;

                case AvailableMonitorType.TestTypeFtp:
                case AvailableMonitorType.TestTypeFtpClearCredentials:
                    returnValue = new SyntheticNodeFtpTestResultsData(true)
                                      {
                                              Ftp = _ftpData
                                      };
                    break;

                case AvailableMonitorType.TestTypeSsh:
                case AvailableMonitorType.TestTypeSshScp:
                    returnValue = new SyntheticNodeSshTestResultsData(true)
                                      {
                                              Ssh = _sshData
                                      };
                    break;

                case AvailableMonitorType.TestTypeSmtp:
                    returnValue = new SyntheticNodeSmtpTestResultsData(true)
                                      {
                                              Smtp = _smtpData
                                      };
                    break;

                case AvailableMonitorType.TestTypeNtp:
                    returnValue = new SyntheticNodeNtpTestResultsData(true)
                                      {
                                              Ntp = _ntpData
                                      };
                    break;

                case AvailableMonitorType.TestTypeImap:
                    // IMAP results also carry the server response text as their error message.
                    returnValue = new SyntheticNodeIMapTestResultsData(true)
                                      {
                                              IMap = _imapData,
                                              ErrorMessage = _imapData.ServerData
                                      };
                    break;

                case AvailableMonitorType.TestTypeMqtt:
                    returnValue = new SyntheticNodeMqttTestResultsData(true)
                    {
                        Mqtt = _mqttData
                    };
                    break;

                case AvailableMonitorType.TestTypeSsl:
                    returnValue = new SyntheticNodeSslTestResultsData(true)
                                      {
                                              Ssl = _sslData
                                      };
                    break;

                case AvailableMonitorType.TestTypeWifi:
                    returnValue = new SyntheticNodeWifiTestResultsData(true)
                                      {
                                              Wifi = _wifiData
                                      };
                    break;
            }
            return returnValue;
        }


        private PrimaryBaseSyntheticNodeTestResultsData PrepareResultsData(byte transactionStepIndex)
        {
            // The previous step's results are captured only for emulated types past step 0, so the
            // new results can be linked after them.
            var emulatedDataPrev = transactionStepIndex > 0 && SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(_currentMonitorType)
                                       ? _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData
                                       : null;

            // Replaces the current-step results; the previous object stays reachable through the
            // chain.
            _primaryBaseSyntheticNodeTestResultsData = PrepareNewTestResultsData();

            if (_primaryBaseSyntheticNodeTestResultsData != null)
            {
                // The first step is stamped with the test start time, later steps with the current
                // UTC time.
                _primaryBaseSyntheticNodeTestResultsData.AssignSyntheticNodeTestMembers(_test, emulatedDataPrev == null,
                    transactionStepIndex == 0 ? _startTimeUtc : DateTime.UtcNow);
                _pageBlockedTimeMSec = 0;
                // A first step becomes the chain head; e.g. for step 2, step 1's NextStep is set
                // to the new step 2 object.
                if (emulatedDataPrev == null)
                {
                    _primaryBaseSyntheticNodeTestResultsDataFirst = _primaryBaseSyntheticNodeTestResultsData;
                    _syntheticNodeSingleObjectTestResultsDataFirst = _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeSingleObjectTestResultsData;
                }
                else
                {
                    emulatedDataPrev.NextStep = _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData;
                }
            }
            return _primaryBaseSyntheticNodeTestResultsData;
        }

        private void FinalizeTestResults(bool isOk)
        {
            var logger = Log as Logger;
            bool hasError;
            if (SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(_currentMonitorType))
            {
                var syntheticNodeEmulatedTestResultsData = _syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
                if (syntheticNodeEmulatedTestResultsData != null)
                {
                    // Requests that started after the test limit plus one second are trimmed, e.g.
                    // 30 s allows up to 31000 ms; GetMaxTestTimeSec also reloads the step and
                    // transaction limits as it runs.
                    syntheticNodeEmulatedTestResultsData.LastStep.LimitRequestsBeyondMaxTestTime((GetMaxTestTimeSec() + 1) * 1000,
                        _test, logger, false);
                }
                // Global variable checks apply to emulated and WebSocket results with their
                // transaction.
                SyntheticNodeCheckUtility.CheckGlobalVariables(_syntheticNodeSingleObjectTestResultsDataFirst as SyntheticNodeEmulatedTestResultsData,
                    _transaction);
            }
            else if (MonitorType == AvailableMonitorType.TestTypeWebSocket)
            {
                SyntheticNodeCheckUtility.CheckGlobalVariables(_primaryBaseSyntheticNodeTestResultsDataFirst as SyntheticNodeWebSocketTestResultsData, _transaction);
            }

            // Insight checks use the first-step results.
            SyntheticNodeCheckUtility.CheckInsightData(_primaryBaseSyntheticNodeTestResultsDataFirst, _test, null);

            if (_syntheticNodeSingleObjectTestResultsDataFirst != null)
            {
                // Content-zone and host-collection checks apply only to web results.
                SyntheticNodeCheckUtility.CheckContentZonesHostCollectionsData(_syntheticNodeSingleObjectTestResultsDataFirst, _test, _doVerifyOnError, logger);
            }
            AssignTracingIdToAllSteps(_primaryBaseSyntheticNodeTestResultsDataFirst);
            // Webhooks are sent only for the final run, not before a verify-on-error rerun.
            if (!_doVerifyOnError)
            {
                EnqueueForWebhook(logger);
            }
            // Alerts are checked only on the final run; a pending rerun counts as no error.
            hasError = !_doVerifyOnError ? CheckAlerts(logger) : false;

            // Emulated results go through web post-processing and clear the DNS cache after a DNS
            // failure; everything else goes through non-web post-processing with MonitorObject.
            if (_syntheticNodeSingleObjectTestResultsDataFirst != null
                && SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(_currentMonitorType))
            {
                if (_dnsCmdClearCacheJob != null && _syntheticNodeSingleObjectTestResultsDataFirst.HasDnsFailureTransaction)
                {
                    _dnsCmdClearCacheJob.SignalClearCache();
                }
                DoPostProcessingWeb(_results, _syntheticNodeSingleObjectTestResultsDataFirst, _test, _dictionaryCaptureFileData,
                    _doVerifyOnError, logger, 0, true, false);
                SyntheticNodeCheckUtility.UploadCaptureData(_dictionaryCaptureFileData);
            }
            else
            {
                DoPostProcessingNonWeb(_currentMonitorType, MonitorObject, _primaryBaseSyntheticNodeTestResultsDataFirst, _test,
                    _dictionaryCaptureFileData, _doVerifyOnError, logger, 0, true, false);
                SyntheticNodeCheckUtility.UploadCaptureData(_dictionaryCaptureFileData);
            }

            // Time interval metrics are recorded only on the final run.
            _test.LogTestEnd(Log, _results, !_doVerifyOnError ? _timeIntervalMetricJob : null, TimeIntervalMetricPrefix, (byte)_currentMonitorType);

            // Results are enqueued last, after every check has updated them.
            EnqueueForServers(hasError);
        }

        private void AssignTestResultsTotalTime()
        {
            // Writes into the current step's results, not the first step's.
            _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec = CalculateTotalTestTimeMSec();
        }

        private bool ValidateTotalTransactionTime(int additionalTimeMSec)
        {
            bool retVal = true;
            // Fails when the first step's transaction total plus the extra time exceeds the limit,
            // e.g. 58000 + 3000 > 60000; only emulated results are marked with the transaction
            // timeout and return false.
            if (TotalTimeMSecTransaction + additionalTimeMSec > _maxTransactionTimeMSec)
            {
                var emulatedData = _syntheticNodeSingleObjectTestResultsDataFirst as SyntheticNodeEmulatedTestResultsData;
                if (emulatedData != null)
                {
                    retVal = false;
                    emulatedData.PageMetric.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Transaction_Timeout;
                }
            }
            return retVal;
        }


        private bool CheckAlerts(Logger log)
        {
            // Non-DNS types use the shared alert check; DNS types also decide below whether to
            // schedule a follow-up trace.
            if (!SyntheticNodeUtility.IsSyntheticDnsMonitorType(_currentMonitorType))
            {
                return SyntheticNodeCheckUtility.CheckAlerts(_results, _test, log);
            }

            // For WiFi tests the shared check runs with ping and trace-route flags masked out, and
            // the flags are restored afterwards.
            if (_test.DoWifi)
            {
                long monitorTypeBitFlags = _test.MonitorTypeBitFlags;
                _test.MonitorTypeBitFlags &= ~(SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticPing
                                                   | SyntheticNodeUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute);
                SyntheticNodeCheckUtility.CheckAlerts(_results, _test, log);
                _test.MonitorTypeBitFlags = monitorTypeBitFlags;
            }

            bool hasDnsFailure;
            bool hasTimeoutFailure;
            var primaryBaseResults = _results.PrimaryBaseSyntheticNodeTestResults;
            // DNS alerts report DNS and timeout failures through the out values.
            primaryBaseResults.CheckAlerts(_test, _currentMonitorType, 0, true, true, out hasDnsFailure, out hasTimeoutFailure);

            // Manual tests without a URL and DnsTrace tests get no follow-up trace.
            if (_test.IsManualTest && _test.Url == null
                || _currentMonitorType == AvailableMonitorType.TestTypeDnsTrace)
            {
                return false;
            }

            bool hasDnsOrTimeoutError = primaryBaseResults.HasDnsFailure || primaryBaseResults.HasTimeoutFailure;
            // A follow-up trace runs when the test always traces, or when debug-on-error is set
            // and a DNS or timeout failure occurred.
            bool doPing = _test.DoTraceRouteAny
                              || (_test.DoDebugOnError && (hasDnsOrTimeoutError || hasDnsFailure));
            short pingAttempts = _test.PingAttempts;
            short pingBufferSize = _test.PingBufferSize;
            // Attempts of 0 mean a default count depending on the test flag.
            if (pingAttempts == 0)
            {
                pingAttempts = _test.IsMivoRia ? PingUtility.AttemptsFull : PingUtility.AttemptsLight;
            }
            bool retVal = false;
            string pingOverride = _currentMonitorType == AvailableMonitorType.TestTypeDnsExperience ? _test.PingOverride : null;
            // Outside test mode the results are flagged and queued to the trace-route results
            // pool; in test mode diagnostics run inline and false is returned.
            if (doPing)
            {
                if (!IsInTestMode)
                {
                    BaseResultsJob.SetMivoRiaFlag(_results, _test.IsMivoRia);
                    BaseResultsJob.SetManualFlag(_results, _test.IsManualTest);
                    BaseResultsJob.SetMonitorTypeCheckFlag(_results, AvailableMonitorType.TestTypeHttpTrace, true);
                    // Starts from the ping override, which only DnsExperience tests supply.
                    _results.UserHostAddress = pingOverride;

                    // The trace target is taken from the resolved DNS address when the test always
                    // traces, unless a DNS test hit a DNS or timeout failure under debug-on-error.
                    bool updateUserHostAddress = _test.DoTraceRouteAny
                                                 && (!_test.DoDebugOnError
                                                     || !hasDnsOrTimeoutError
                                                     || (MonitorType != AvailableMonitorType.TestTypeDns));

                    if (updateUserHostAddress)
                    {
                        BaseResultsJob.SetTraceRouteAlwaysFlag(_results, true);
                        var monitorTypeTraceRouteAlways = _test.MonitorTypeTraceRouteAlways;
                        // UDP or TCP trace flags follow the test's always-trace monitor type.
                        switch (monitorTypeTraceRouteAlways)
                        {
                            case AvailableMonitorType.TestTypeUdpTrace:
                                BaseResultsJob.SetTraceRouteUdpFlag(_results, true);
                                break;

                            case AvailableMonitorType.TestTypeTcpTrace:
                                BaseResultsJob.SetTraceRouteTcpFlag(_results, true);
                                break;
                        }

                        switch (MonitorType)
                        {
                            case AvailableMonitorType.TestTypeDns:
                                DnsTraceData dnsTraceData = _results.GetDnsTraceData();
                                // A DNS test traces to the address of the last level in the full
                                // level list; DnsExperience uses its last level.
                                _results.UserHostAddress = dnsTraceData?.ListLevelsAll?.LastOrDefault()?.Address.ToString();
                                break;
                            case AvailableMonitorType.TestTypeDnsExperience:
                                DnsTraceData dnsTraceData1 = _results.GetDnsTraceData();
                                _results.UserHostAddress = dnsTraceData1?.LastLevel?.Address.ToString();
                                break;
                        }
                    }

                    var testsJobPool = TraceRouteResultsJobPool.Instance;
                    if (testsJobPool != null)
                    {
                        retVal = testsJobPool.Enqueue(_results);
                    }
                }
                else
                {
                    DnsTraceUtility.DnsTraceDiagnostics(_currentMonitorType, _dnsTraceData, pingAttempts, pingBufferSize, doPing, pingOverride,
                        true, log, true);
                }
            }
            // True only when the results were queued to the trace-route pool.
            return retVal;
        }

        private bool CheckStepExpiration(WinHttp winHttpObject, bool canSafelyClose = true)
        {
            // Only a request without an error can expire.
            bool doContinue = winHttpObject.HasNoErrorCode;
            if (doContinue)
            {
                long performanceCounterNow = 0;
                StopWatch.QueryPerformanceCounter(ref performanceCounterNow);
                // Elapsed seconds are counter ticks since ResetCurrentStepPerformanceCounter
                // divided by ticks per second.
                double elapsedTimeSec = (performanceCounterNow - _performanceCounterCurrentStepStart) / _performanceFreq;
                if (elapsedTimeSec >= winHttpObject.MaxUrlTimeSec)
                {
                    winHttpObject.ErrorCode = WinHttpErrorCode.WinHttp_Response_Incomplete;
                    // On expiry the request is marked incomplete; when canSafelyClose is false it
                    // is cancelled rather than closed.
                    if (canSafelyClose)
                    {
                        winHttpObject.Close();
                    }
                    else
                    {
                        winHttpObject.Cancel();
                    }
                    doContinue = false;
                }
            }
            return doContinue;
        }

        protected void ResetCurrentStepPerformanceCounter()
        {
            // Marks the step start for CheckStepExpiration.
            StopWatch.QueryPerformanceCounter(ref _performanceCounterCurrentStepStart);
        }

        private bool RunImap()
        {
            var log = Log as Logger;
            // The IMAP runner returns its data; the test passes when that data has no error.
            _imapData = TemporaryImapImpl.RunImap(log, _test);
            return !_imapData.HasError;
        }

        private bool RunNewPortTcp()
        {
            var log = Log as Logger;
            _portTcpData = TemporaryPortTcpImpl.RunPortTcp(log, _test);
            // Response data of the TCP exchange is logged at debug level when present.
            if (_portTcpData.ReceiveData != null)
            {
                log.Debug("<< RESPONSE-DATA >>:\r\n {0}", _portTcpData.ReceiveData);
            }
            return !_portTcpData.HasError;
        }

        private bool RunNtp()
        {
            var log = Log as Logger;
            _ntpData = TemporaryNtpImpl.RunNtp(log, _test);
            return !_ntpData.HasError;
        }

        private bool RunMqtt()
        {
            var log = Log as Logger;
            _mqttData = TemporaryMqttImpl.RunMqtt(log, _test);
            return !_mqttData.HasError;
        }

        /// <summary>
        /// The ping override, when set, replaces the test URL as target.
        /// </summary>
        private bool RunPing()
        {
            var log = Log as Logger;
            string url = _test.PingOverride ?? _test.Url;
            IPAddress address = null;
            // Port 80 is the default; TryParse may set the address and change the port from the
            // URL.
            int port = 80;
            short attempts = _test.PingAttempts;
            short pingBufferSize = _test.PingBufferSize;
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    UrlUtility.TryParse(ref url, out address, ref port);
                    _pingData = PingUtility.PingAny(_currentMonitorType, address, url, port, log, attempts, true, false, pingBufferSize);
                }
                else
                {
                    // An empty target and any exception both produce InvalidUrl data, so results
                    // always have ping data.
                    _pingData = new PingData { FailureStatus = AvailablePingErrorCode.InvalidUrl };
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                _pingData = new PingData { FailureStatus = AvailablePingErrorCode.InvalidUrl };
            }
            return !_pingData.HasError;
        }

        private bool RunPortTcp()
        {
            var log = Log as Logger;
            bool ping = _currentMonitorType == AvailableMonitorType.TestTypePortTcpPing;
            try
            {
                _portTcpData = PortTcpUtility.PortTcp(_test, ping, log);
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                _portTcpData = new PortTcpData
                                   {
                                           ErrorCode = AvailablePortTcpErrorCode.ScriptRuntimeError
                                   };
            }
            return !_portTcpData.HasError;
        }

        private bool RunTraceRoute()
        {
            var log = Log as Logger;
            var url = _test.Url;
            short maxPingCount = _test.PingAttempts;
            short pingBufferSize = _test.PingBufferSize;
            // Parallel traceroute is off for instantaneous tests and when the test disables it.
            bool disableParalleTraceroute = _test.IsInstantaneousTest || _test.DoDisableParisTraceRoute;
            var monitorType = MonitorType;
            // Non-positive attempt counts fall back to the light default.
            if (maxPingCount <= 0)
            {
                maxPingCount = PingUtility.AttemptsLight;
            }
            try
            {
                _traceRouteData = TraceRouteUtility.TraceAny(_currentMonitorType, url, log, maxPingCount, pingBufferSize,
                    _reverseIPAddressLookupJob, _traceRouteAsyncJob, disableParalleTraceroute);
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                // Exceptions become ScriptRuntimeError data so the later steps always have data to
                // work on.
                _traceRouteData = new TraceRouteData
                                  {
                                          ErrorCode = AvailableTraceRouteErrorCode.ScriptRuntimeError
                                  };
            }
            // Hops get ASN values when the lookup job is active, otherwise router host data.
            if (AsnLookupJob.IsActive)
            {
                AsnLookupJob.AssignAsnValues(_traceRouteData, true);
            }
            else
            {
                _traceRouteData.AssignRouterHostData();
            }

            return !_traceRouteData.HasError;
        }

        private bool RunFtp()
        {
            var log = Log as Logger;
            try
            {
                _ftpData = FtpUtility.Ftp(_test, log);
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                _ftpData = new FtpData
                               {
                                       ErrorCode = AvailableFtpErrorCode.ScriptRuntimeError
                               };
            }
            return !_ftpData.HasError;
        }

        private bool RunSsh()
        {
            var log = Log as Logger;
            var monitorType = MonitorType;
            try
            {
                // SshScp runs a shell script; any other type here throws, which the catch turns
                // into ScriptRuntimeError data.
                switch (monitorType)
                {
                    case AvailableMonitorType.TestTypeSsh:
                        _sshData = SshUtility.Ssh(_test, log);
                        break;
                    case AvailableMonitorType.TestTypeSshScp:
                        _sshData = SshUtility.ShellScript(_test, log);
                        break;
                    default:
                        throw new InvalidOperationException(GetType().Name + ".RunSsh - Error : Unexpected Monitor Type : " + monitorType.ToString());
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                _sshData = new SshData
                           {
                                   ErrorCode = AvailableSshErrorCode.ScriptRuntimeError
                           };
            }
            return !_sshData.HasError;
        }

        private bool RunDnsTrace()
        {
            var log = Log as Logger;
            var url = _test.Url;
            var isMivoRia = _test.IsMivoRia;
            // Ping needs the test flag read on the previous line, plus either the DnsTrace type or
            // the test's DoPing setting.
            bool doPing = isMivoRia && (_currentMonitorType == AvailableMonitorType.TestTypeDnsTrace || _test.DoPing);
            AvailableMonitorType pingMonitorType = _test.MonitorTypePingAlways;
            // Bias-towards-best and top-level domain caching apply only to plain DNS tests.
            bool doBiasTowardsBest = _currentMonitorType == AvailableMonitorType.TestTypeDns && _test.DoDnsExperienceBiasTowardsBest;
            bool doCacheTopLevelDomain = _currentMonitorType == AvailableMonitorType.TestTypeDns && _test.DoDnsExperienceCacheTopLevelDomain;
            bool doViaTcp = _test.DoDnsViaTcp;
            bool doDnsHostNameBind = _test.DoDnsHostNameBind;
            bool doDnsNameServerId = _test.DoDnsNameServerId;
            bool doRecursion = !_test.DoDnsNoRecursion;
            bool doTryAlternateNameServers = _test.DoDnsTryNextNameServerUponFailure;
            var queryType = _test.DnsQueryType;
            short maxPingCount = _test.PingAttempts;
            short pingBufferSize = _test.PingBufferSize;
            // Only DnsExperience tests take the ping override.
            string pingOverride = _currentMonitorType == AvailableMonitorType.TestTypeDnsExperience ? _test.PingOverride : null;
            // Stays null unless DnsExperience supplies a name server in RequestPostData.
            IPAddress serverAddressOverride = null;   //  null indicates not set.
            System.Uri uriUrl;
            string testAdditionalConfigurationData = _test.AdditionalConfigurationData;

            IPAddress testIpForIpSub = null;
            byte testIpSubBits = 0;
            // Non-positive attempt counts fall back to the full default.
            if (maxPingCount <= 0)
            {
                maxPingCount = PingUtility.AttemptsFull;
            }

            try
            {
                // Unless name-server id is requested, AdditionalConfigurationData is read as
                // "address[/bits]" giving a client subnet.
                if (!doDnsNameServerId && !string.IsNullOrEmpty(testAdditionalConfigurationData))
                {
                    int slashIndex = testAdditionalConfigurationData.IndexOf('/');
                    // A slash at position 0 parses the whole string, which fails and leaves no
                    // subnet.
                    if (0 < slashIndex)
                    {
                        IPAddress.TryParse(testAdditionalConfigurationData.Substring(0, slashIndex).Trim(), out testIpForIpSub);
                    }
                    else
                    {
                        IPAddress.TryParse(testAdditionalConfigurationData, out testIpForIpSub);
                    }

                    if (testIpForIpSub != null)
                    {
                        int testIpLength = testIpForIpSub.GetAddressBytes().Length;
                        if (-1 == slashIndex || slashIndex >= testAdditionalConfigurationData.Length - 1
                            || !byte.TryParse(
                                testAdditionalConfigurationData.Substring(slashIndex + 1),
                                out testIpSubBits) || testIpSubBits == 0 ||
                            testIpSubBits > 8 * testIpLength)
                        {
                            testIpSubBits = (byte)(8 * testIpLength);
                        }
                    }
                }

                // An absolute URL is reduced to its host name for the query.
                if (!string.IsNullOrEmpty(url) && Uri.TryCreate(url, UriKind.Absolute, out uriUrl))
                {
                    url = uriUrl.Host;
                }

                // DNS and DnsTrace use the trace overload; DnsExperience goes through a server
                // override.
                if (_currentMonitorType != AvailableMonitorType.TestTypeDnsExperience)
                {
                    _dnsTraceData = DnsTraceUtility.DnsTrace(url, doPing, pingMonitorType, maxPingCount, pingBufferSize, log, _currentMonitorType,
                        doDnsHostNameBind, queryType, doViaTcp, doDnsNameServerId, doRecursion, doTryAlternateNameServers,
                        pingOverride, testIpForIpSub, testIpSubBits, doBiasTowardsBest, doCacheTopLevelDomain);
                }
                else
                {
                    // RequestPostData holds an IP address or a name server host name.
                    string serverAddressInput = _test.RequestPostData;
                    double? timeMSecServerAddress = null;
                    var directInnerResolveErrorCode = AvailableDnsTraceErrorCode.None;
                    // A name is resolved first; failing to resolve it gives InvalidServerOverride
                    // and ends the test.
                    if (!string.IsNullOrEmpty(serverAddressInput)
                        && !IPAddress.TryParse(serverAddressInput, out serverAddressOverride))
                    {
                        DnsTraceData.ValidateNameServerAddress(serverAddressInput, MonitorNetworkData.IsIPv6Enabled, out serverAddressOverride, out timeMSecServerAddress,
                                out directInnerResolveErrorCode);
                        if (directInnerResolveErrorCode == AvailableDnsTraceErrorCode.ResolveFailed)
                        {
                            _dnsTraceData = new DnsTraceData
                                            {
                                                    ErrorCode = AvailableDnsTraceErrorCode.InvalidServerOverride
                                            };
                            return false;
                        }
                    }

                    // DnsExperience never tries alternate name servers.
                    _dnsTraceData = DnsTraceUtility.DnsTrace(url, serverAddressOverride, doPing, pingMonitorType, maxPingCount,
                        pingBufferSize, log, _currentMonitorType,
                        doDnsHostNameBind, queryType, doViaTcp, doDnsNameServerId, doRecursion, false,
                        pingOverride, testIpForIpSub, testIpSubBits);
                    // When a name was resolved, its input and resolve time are recorded on the
                    // last level's first stats.
                    if (timeMSecServerAddress.HasValue)
                    {
                        var level = _dnsTraceData.LastLevel;
                        var levelGroup = level?.FirstGroup;
                        var levelGroupStats = levelGroup?.FirstStats;
                        if (levelGroupStats != null)
                        {
                            levelGroupStats.ServerAddressInput = serverAddressInput;
                        }
                        _dnsTraceData.DirectInnerResolveTimeMSec =
                                (ushort)BaseWaterfallMetric.GetTimingMSec(timeMSecServerAddress.Value, false);
                        _dnsTraceData.DirectInnerResolveErrorCode = directInnerResolveErrorCode;
                    }
                }

                // ASN values are attached only for DNS and DnsExperience when the lookup job is
                // active.
                if (_currentMonitorType == AvailableMonitorType.TestTypeDns
                    || _currentMonitorType == AvailableMonitorType.TestTypeDnsExperience)
                {
                    if (AsnLookupJob.IsActive)
                    {
                        if (_dnsTraceData != null)
                        {
                            AsnLookupJob.AssignAsnValues(_dnsTraceData);
                        }
                    }
                }
            }
            catch (InvalidOperationException ioex)
            {
                // InvalidOperationException drops the test: null data makes ProcessResult create
                // no results for this type.
                log.From().Info(string.Format("[{0}] Dropping Dns test - {1}", _test.TestId, ioex.Message));
                _dnsTraceData = null;
                return false;
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                // Other exceptions produce Invalid data so the failure is reported.
                _dnsTraceData = new DnsTraceData
                                   {
                                           ErrorCode = AvailableDnsTraceErrorCode.Invalid
                                   };
            }
            // A null result from the trace utility also drops the test.
            if (_dnsTraceData == null)
            {
                log.From().NetworkOutageDetail("dropping DNS test, test_id=" + _test.TestKey);
                return false;
            }
            return !_dnsTraceData.HasError;
        }

        private bool RunNewSmtp()
        {
            var log = Log as Logger;
            _smtpData = TemporarySmtpImpl.RunSmtp(log, _test);
            return !_smtpData.HasError;
        }

        private bool RunSmtp()
        {
            var log = Log as Logger;
            try
            {
                _smtpData = SmtpUtility.Smtp(_test, log);
            }
            catch (Exception ex)
            {
                if (log != null)
                {
                    log.Exception(ex);
                }
                _smtpData = new SmtpData
                                {
                                        ErrorCode = AvailableSmtpErrorCode.ScriptRuntimeError
                                };
            }
            return !_smtpData.HasError;
        }

        private bool RunSsl()
        {
            var log = Log as Logger;
            _sslData = TemporarySslImpl.RunSsl(log, _test);
            return !_sslData.HasError;
        }

        protected bool RunWebSocket()
        {
            bool isOk = true;
            // Leftover transaction state from a previous test is cleared before parsing.
            ClearTransaction();
            // Macros are applied to the test outside test mode, before the script is parsed.
            if (!IsInTestMode)
            {
                _test.ApplyMacros(_startTimeUtc, 0, true);
            }

            try
            {
                // RequestPostData holds the WebSocket script.
                _transaction =
                    SyntheticTransactionUtility.Parse(
                        _test.RequestPostData,
                        _currentMonitorType);
                _wsUtility = new WebSocketUtility(_transaction, _test, Log as Logger);
                isOk = _wsUtility.RunWebSocketTransaction();
            }
            catch (SyntheticTransactionException ex)
            {
                // A script error is kept in _transactionException and the run fails.
                isOk = false;
                _transactionException = ex;
            }

            return isOk;
        }

        private bool RunWifi()
        {
            var log = Log as Logger;
            _wifiData = TemporaryWifiImpl.RunWifi(log, _test);
            return !_wifiData.HasError;
        }
        #region *** Properties ***
        /// <summary>
        /// True when nothing is in flight, no URLs remain, no host is in use and the main thread is
        /// not parsing; reads without locking, so callers hold _lockUrls.
        /// </summary>
        private bool CanTestRunStop { get { return 1 > _countUrlsInUse && !HasMoreUrls && 1 > _dictionaryHostsInUse.Count && !_isMainRunning; } }

        private int CountUrls { get { lock (_lockUrls) { return _listUrls.Count; } } }

        /// <summary>
        /// Script-driven tests continue while steps remain after the current one; HAR-driven tests
        /// continue while the log has a next step.
        /// </summary>
        private bool DoNextTransactionStepCheck
        {
            get
            {
                if (_miniHarLog == null)
                {
                    return _transaction != null && !_transaction.IsTransactionCompleteAfterCurrentStep;
                }
                else
                {
                    return _miniHarLog.NextStep != null;
                }
            }
        }

        private bool HasMiniHarLog { get { return _miniHarLog != null; } }

        /// <summary>
        /// Locked because HandleParsedUri reads the flag on worker threads.
        /// </summary>
        private bool IsMainRunning { get { lock (_lockUrls) { return _isMainRunning; } } set { lock (_lockUrls) { _isMainRunning = value; } } }

        /// <summary>
        /// Reads without locking; called only inside _lockUrls sections.
        /// </summary>
        private bool HasMoreUrls { get { return _isRunning && _indexUrls < _listUrls.Count; } }

        private bool HasHostsInUse { get { lock (_lockUrls) { return 0 < _dictionaryHostsInUse.Count; } } }

        internal override string UserAgentHeader { get { return _userAgentHeader; } }
        #endregion *** Properties ***

        #region *** Event Handlers ***

        #region WinHttp (Emulated)

        /// <summary>
        /// The host is found through the sender's connection data, and resolution goes through that
        /// host's DNS override handling.
        /// </summary>
        private void winHttp_OnPreResolveEmulated(object sender, WinHttpResolveEventArgs e)
        {
            WinHttpHostData hostData = (((WinHttp)sender).AssociatedObject as WinHttpConnectionData)?.HostData;
            if (hostData != null)
            {
                hostData.TryResolveAddress(_listDnsPreparedRegexOverrides, e);
            }
        }

        /// <summary>
        /// The address WinHttp resolved is stored on the host data.
        /// </summary>
        private void winHttp_OnResolveEmulated(object sender, WinHttpResolveEventArgs e)
        {
            WinHttpHostData hostData = (((WinHttp)sender).AssociatedObject as WinHttpConnectionData)?.HostData;
            if (hostData != null)
            {
                hostData.UpdateAddress(e.IPAddress, true);
            }
        }

        /// <summary>
        /// Emulated connection numbering: the top WinHttp of a redirect chain is the dictionary
        /// key, so hops run on chained objects number against the same connection data.
        /// </summary>
        private void winHttp_OnConnectionEmulated(object sender, WinHttpConnectionEventArgs e)
        {
            var winHttpCurrent = (WinHttp)sender;
            var winHttpTop = winHttpCurrent.GetTopWinHttp();
            var host = winHttpCurrent.ServerName;
            lock (_lockConnections)
            {
                WinHttpConnectionData connectionData;
                // Only connections registered by SetConnectionInUse get a number; others keep 0.
                if (_dictionaryConnectionsInUse.TryGetValue(winHttpTop, out connectionData))
                {
                    // Locked because worker threads fire this handler concurrently and share
                    // _connectionIndex.
                    connectionData.AssignConnectionIndexByHost(host, ++_connectionIndex);
                    e.ConnectionIndex = _connectionIndex;
                }
            }
        }

        private void winHttp_OnPreWaitEmulated(object sender, EventArgs e)
        {
            // No delay without a test or when no request carries a delay.
            if (_test == null || !_hasRequestsWithDelay)
                return;
            int waitMSec = 0;
            WinHttp winHttpCurrent = (WinHttp)sender;
            // During child loading the delay is looked up for the child URL; otherwise a null URL
            // asks for the test-level delay.
            _test.IsRequestDelayed(_isHandlingChildren ? winHttpCurrent.Url : null, ref waitMSec);
            if (0 < waitMSec)
            {
                Thread.Sleep(waitMSec);
            }
        }
        #endregion WinHttp (Emulated)

        #endregion *** Event Handlers ***

        #region *** Public Methods ***

        /// <summary>
        /// <para>
        /// Variablize and apply query string as well as request body request headers.
        /// </para>
        /// Enumerates the HTTP Request Headers checking for complex qualifier.
        /// Found, delegate the check to SyntheticNodeTest to determine if the state of the headers should affect the step/test.
        /// <para>
        /// This ensures that state is applied to the first step only as subsequent steps derive their own qualifiers.
        /// </para>
        /// NOTE: All feeder variablization of url and postdata have already been performed.
        /// </summary>
        /// <param name="step">The current step.</param>
        /// <param name="test">The test to be searched.</param>
        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")] // Benign context.
        public static void ApplyLevelRequestHeadersAcrossAllSteps(SyntheticTransactionStep step, SyntheticNodeTest test)
        {
            // Test-level headers go only onto the first step, the one without a previous step.
            if (step.StepPrevious != null)
            {
                return;
            }

            List<FeederAssociatedRequestHeaderFlyweight> listRequestHeaders = test.ListRequestHeaders;
            // A null header list counts as empty.
            int count = listRequestHeaders == null ? 0 : listRequestHeaders.Count;
            if (0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    var header = listRequestHeaders[i];
                    step.AddHeader(header.GetHeaderKeyWithChildHostPatternString(), header.RequestValue, true);
                }
            }
        }

        internal static string GetRequestHeaders(string headers, string url, string urlReferrer, WinHttpHostData hostData, string userAgentHeader,
            IDictionary<string, HarCookie> dictionaryCookiesFromConnection)
        {
            var result = new StringBuilder();
            bool hasHeaders = false;
            // Builds a CRLF-separated header block: the given headers, then Referer, User-Agent
            // and Cookie, each only if the given headers lack it.
            if (!string.IsNullOrEmpty(headers))
            {
                result.Append(headers);
                hasHeaders = true;
            }
            if (urlReferrer != null)
            {
                if (!hasHeaders || HttpHeaderUtility.GetHeader("Referer:", headers) == null)
                {
                    if (0 < result.Length) result.Append("\r\n");
                    result.AppendFormat(CultureInfo.InvariantCulture, "Referer: {0}", urlReferrer);
                }
            }

            if (userAgentHeader != null)
            {
                // The User-Agent value is appended as-is, so it must already be a full header
                // line.
                if (!hasHeaders || HttpHeaderUtility.GetHeader("User-Agent:", headers) == null)
                {
                    if (0 < result.Length) result.Append("\r\n");
                    result.Append(userAgentHeader);
                }
            }

            // With managed DNS, connection cookies are ignored and only host-data cookies are
            // used.
            if (EmulatedWinHttpJobPool.ManagedDns)
            {
                dictionaryCookiesFromConnection = null;
            }
            // No cookie header without host data or when the given headers already set Cookie.
            var cookieHeader = hostData != null && (!hasHeaders || HttpHeaderUtility.GetHeader("Cookie:", headers) == null) ? hostData.GetCookiesHeaderString(url, dictionaryCookiesFromConnection) : null;
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                if (0 < result.Length) result.Append("\r\n");
                result.Append(cookieHeader);
            }

            return result.ToString();
        }

        internal static MiniHarEntry GetRedirectionEntry(MiniHarEntry entry, SyntheticNodeWaterfallMetric metric)
        {
            MiniHarEntry redirection = null;
            // A redirection stored on the HAR entry wins over the Location header.
            if (entry.Redirection != null)
            {
                redirection = entry.Redirection;
            }
            else
            {
                // GetHeader returns the whole header line, so the next line cuts the 9 characters
                // of "Location:" before trimming.
                string location = HttpHeaderUtility.GetHeader("Location:", metric.HttpResponseHeaders);
                if (location != null)
                {
                    //  Process absolute and relative redirects
                    location = location.Substring(9).Trim();
                    Uri uri;
                    if (UrlUtility.SafeTryCreate(location, UriKind.RelativeOrAbsolute, out uri))
                    {
                        // A relative location is made absolute against the parent path of the
                        // entry URL.
                        if (!uri.IsAbsoluteUri)
                        {
                            string urlParent = UrlUtility.GetUrlParentPath(entry.Url);
                            location = UrlUtility.ConvertRelativeToAbsoluteUrl(urlParent, location);
                        }

                        // A Location that cannot form a URI yields null, which callers turn into
                        // an unresolvable-redirect metric.
                        redirection = new MiniHarEntry(null, location, MiniHarEntryFlags.None);
                    }
                }
            }
            return redirection;
        }

        internal static SyntheticNodeWaterfallMetric CreateInvalidRedirectionMetric(int startTimeOffsetMSec, WinHttpErrorCode errorCode)
        {
            var metric = new SyntheticNodeWaterfallMetric();
            metric.ErrorCode = (ushort)errorCode;
            metric.StartTimeMSec = startTimeOffsetMSec;
            return metric;
        }

        internal static SyntheticNodeWaterfallMetric RunMiniHarEntryRoot(BaseWinHttpJob winHttpJob, int startTimeOffsetMSec,
            MiniHarEntry entry, WinHttpConnectionData connectionDataParent, int redirectionCounter)
        {
            SyntheticNodeWaterfallMetric metric;
            bool removeHostHeader;
            var test = winHttpJob.Test;

            var url = entry.Url;
            // Runs a HAR root entry and its redirects on the job's connections; static so other
            // job types can call it with their own BaseWinHttpJob.
            string host = UrlUtility.GetHostFromUrl(url);
            // The parent host is known only when this is a redirect hop with a parent connection.
            string hostParent = connectionDataParent != null && connectionDataParent.HostData != null ? connectionDataParent.HostData.Host : null;

            string headers = entry.RequestHeaders;
            // Test-level User-Agent and Referer headers for the root; the URL may be rewritten and
            // the Host header may need removing.
            string userAgentAndRefererHeaders = test.GetRequestHeadersStringAndUrlForRoot(ref url, false,
                out removeHostHeader);

            var postData = entry.PostData;

            WinHttpHostData hostData = null;
            WinHttpConnectionData connectionData = null;
            WinHttp winHttpCurrent = null;
            int blockedTimeMSec = 0;
            // Without host data, e.g. when the host slots are used up, the request fails below as
            // a host connection failure.
            if (host != null && winHttpJob.GetHostData(host, out hostData))
            {
                // A different host than the parent releases the parent connection and takes a new
                // one; time spent waiting on a redirect hop counts as blocked time.
                if (!string.Equals(host, hostParent, StringComparison.OrdinalIgnoreCase))
                {
                    if (connectionDataParent != null)
                    {
                        connectionDataParent.ReleaseConnection();
                    }
                    connectionData = hostData.GetConnection();
                    if (connectionDataParent != null)
                    {
                        blockedTimeMSec = winHttpJob.StopWatchSpanMSec - startTimeOffsetMSec;
                    }
                }
                else
                {
                    // Same host reuses the parent's connection.
                    connectionData = connectionDataParent;
                }
            }

            if (connectionData != null)
            {
                winHttpCurrent = connectionData.WinHttpObject;
                if (removeHostHeader)
                {
                    headers = HttpHeaderUtility.RemoveHeader("Host:", headers);
                }
                if (!string.IsNullOrEmpty(userAgentAndRefererHeaders))
                {
                    headers = HttpHeaderUtility.CoalesceHeaders(headers, userAgentAndRefererHeaders);
                }

                // HAR root entries are always sent as GET with the entry's post data.
                var doLoadMetric = winHttpCurrent.Run(url, headers, "GET", postData,
                    GetAuthenticationScheme((AvailableAuthenticationMethodType)test.AuthenticationMethodTypeId),
                    test.AuthenticationUserName, test.DecryptPassword(), test.IsAsync, test.DoIgnoreSslErrors,
                    SingleObjectWinHttpJob.GetAuthenticationCertificatesFromTest(test, null));
                // The metric is placed at the given offset from the test start.
                metric = GetMetricFromWinHttp(winHttpCurrent, startTimeOffsetMSec, test);
                if (0 < blockedTimeMSec)
                {
                    metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(metric.BlockedTimeMSec, blockedTimeMSec);
                }
                connectionData.Update(winHttpCurrent, metric);
                // A non-error redirect is followed, recursing up to WinHttp.MaxRedirects; past
                // that the redirect gets a Redirect error metric.
                if (SyntheticNodeWaterfallMetric.IsReturnCodeRedirect(metric.ReturnCode) && !metric.IsError)
                {
                    //  Process redirects
                    var redirection = GetRedirectionEntry(entry, metric);
                    // The next hop starts at whichever is later, the stopwatch or the end of this
                    // request.
                    startTimeOffsetMSec = Math.Max(winHttpJob.StopWatchSpanMSec, metric.TotalTimeMSec);
                    if (redirection != null)
                    {
                        metric.MetricRedirect = redirectionCounter < WinHttp.MaxRedirects
                                                    ? RunMiniHarEntryRoot(winHttpJob, startTimeOffsetMSec, redirection, connectionData, redirectionCounter + 1)
                                                    : CreateInvalidRedirectionMetric(startTimeOffsetMSec, WinHttpErrorCode.WinHttp_Response_Redirect);
                    }
                    else
                    {
                        metric.MetricRedirect = CreateInvalidRedirectionMetric(startTimeOffsetMSec, WinHttpErrorCode.WinHttp_Response_Redirect_Unresolvable);
                    }
                }
                // The connection is released once this hop and its redirects are done.
                connectionData.ReleaseConnection();
            }
            else
            {
                // No connection gives a failure metric, with any wait still added as blocked time.
                metric = winHttpJob.HandleHostConnectionFailure(url, host, hostData, startTimeOffsetMSec);
                if (0 < blockedTimeMSec)
                {
                    metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(metric.BlockedTimeMSec, blockedTimeMSec);
                }
            }

            return metric;
        }

        internal static SyntheticNodeWaterfallMetric RunMiniHarEntryChild(BaseWinHttpJob winHttpJob, int startTimeOffsetMSec,
            MiniHarEntry entry, WinHttpHostData hostData, WinHttpConnectionData connectionDataParent, int redirectionCounter)
        {
            var test = winHttpJob.Test;
            bool isParentPresent = connectionDataParent != null;

            var url = entry.Url;
            // Passed host data wins over parsing the URL.
            var host = hostData != null ? hostData.Host : UrlUtility.GetHostFromUrl(url);
            string hostParent = isParentPresent && connectionDataParent.HostData != null ? connectionDataParent.HostData.Host : null;

            WinHttpConnectionData connectionDataChild = null;
            WinHttp winHttpChild;
            var headers = entry.RequestHeaders;
            var postData = entry.PostData;
            int blockedTimeMSec = 0;

            SyntheticNodeWaterfallMetric metric;
            if (host != null)
            {
                // A new connection is needed without a parent or when the host differs from the
                // parent's.
                if (isParentPresent == false || !string.Equals(host, hostParent, StringComparison.OrdinalIgnoreCase))
                {
                    //  Check the host cache first (for the dictionary being passed in as null by children initial call and the last found on recursion)
                    if (hostData != null || winHttpJob.GetHostData(host, out hostData))
                    {
                        // With a parent, its connection is released; without one, the offset is
                        // reset to the stopwatch so blocked time covers only getting the
                        // connection.
                        if (isParentPresent)
                        {
                            connectionDataParent.ReleaseConnection();
                        }
                        else
                        {
                            //  Start stop watch for child connection establishment only on child connection establishment because this is all that is taking place.
                            //  Otherwise, the main stop watch beginning time is being stepped on in a child metric.
                            startTimeOffsetMSec = winHttpJob.StopWatchSpanMSec;
                        }
                        connectionDataChild = hostData.GetConnection();
                        // Blocked time is the wait for the connection.
                        blockedTimeMSec = winHttpJob.StopWatchSpanMSec - startTimeOffsetMSec;
                    }
                }
                else
                {
                    // Same host as the parent reuses its connection and host data.
                    hostData = connectionDataParent.HostData;
                    connectionDataChild = connectionDataParent;
                }
            }

            if (connectionDataChild != null)
            {
                winHttpChild = connectionDataChild.WinHttpObject;
                // Run, metric and update happen under the WinHttp object's lock, since connections
                // can be shared between worker threads.
                lock (winHttpChild.LockObject)
                {
                    var doLoadMetric = winHttpChild.Run(url, headers, "GET", postData,
                        GetAuthenticationScheme((AvailableAuthenticationMethodType)test.AuthenticationMethodTypeId),
                        test.AuthenticationUserName, test.DecryptPassword(), test.IsAsync, test.DoIgnoreSslErrors,
                        SingleObjectWinHttpJob.GetAuthenticationCertificatesFromTest(test, null));
                    metric = GetMetricFromWinHttp(winHttpChild, startTimeOffsetMSec, test);
                    if (0 < blockedTimeMSec)
                    {
                        metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(metric.BlockedTimeMSec, blockedTimeMSec);
                    }
                    connectionDataChild.Update(winHttpChild, metric);
                }

                if (SyntheticNodeWaterfallMetric.IsReturnCodeRedirect(metric.ReturnCode) && !metric.IsError)
                {
                    //  Process redirects
                    var redirection = GetRedirectionEntry(entry, metric);
                    startTimeOffsetMSec = Math.Max(winHttpJob.StopWatchSpanMSec, metric.TotalTimeMSec);
                    if (redirection != null)
                    {
                        if (redirectionCounter < WinHttp.MaxRedirects)
                        {
                            // Redirects pass null host data so the redirect's host is looked up
                            // fresh, with this connection as parent.
                            metric.MetricRedirect = RunMiniHarEntryChild(winHttpJob, startTimeOffsetMSec, redirection, null, connectionDataChild, redirectionCounter + 1);
                        }
                        else
                        {
                            metric.MetricRedirect = CreateInvalidRedirectionMetric(startTimeOffsetMSec, WinHttpErrorCode.WinHttp_Response_Redirect);
                        }
                    }
                    else
                    {
                        metric.MetricRedirect = CreateInvalidRedirectionMetric(startTimeOffsetMSec, WinHttpErrorCode.WinHttp_Response_Redirect_Unresolvable);
                    }
                }
                connectionDataChild.ReleaseConnection();
            }
            else
            {
                metric = winHttpJob.HandleHostConnectionFailure(url, host, hostData, startTimeOffsetMSec);
                if (0 < blockedTimeMSec)
                {
                    metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(metric.BlockedTimeMSec, blockedTimeMSec);
                }
            }
            return metric;
        }

        private static bool IsBlocking(ParsedUrlData data)
        {
            return false;
        }

        private static string GetParentUrl(MiniHarEntry entry)
        {
            string parent = HttpHeaderUtility.GetHeader("Referer:", entry.RequestHeaders);
            if (parent != null)
            {
                // Cuts the 8 characters of "Referer:" from the header line and trims the rest.
                parent = parent.Substring(8).Trim();
            }
            return parent;
        }

        /// <summary>
        /// Workers are paused after the job itself, and resumed before it in Resume.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            if (_emulatedUrlWinHttpJobPool != null)
                _emulatedUrlWinHttpJobPool.Pause();
        }

        public override void Resume()
        {
            if (_emulatedUrlWinHttpJobPool != null)
                _emulatedUrlWinHttpJobPool.Resume();
            base.Resume();
        }
        #endregion *** Public Methods ***

        #region *** Protected Members ***

        #region Request Navigational Support
        internal override ParsedUrlData GetNextAvailableUrl(EmulatedUrlWinHttpJob emulatedUrlWinHttpJob)
        {
            ParsedUrlData returnValue = null;
            ParsedUrlData data;
            string host = null;
            int countInUse = 0;
            int listUrlsCount = 0;
            int index = 0;
            var logger = Log as Logger;
            WinHttpHostData tempHostData;
            bool indexUrlsReset = false;
            // Called by worker threads; the whole selection runs under _lockUrls so two workers
            // never take the same URL.
            lock (_lockUrls)
            {
                // No URLs once loading has stopped or timed out.
                if (!_isRunning || _hasTimeout)
                {
                    return null;
                }

                // An exceeded transaction time stops loading and signals the waiting main thread.
                if (_transaction != null && !ValidateTotalTransactionTime((int)_stopWatchTransaction.SpanMSec))
                {
                    _isRunning = false;
                    indexUrlsReset = true;
                }

                if (_isRunning)
                {
                    listUrlsCount = _listUrls.Count;
                    // Nothing is handed out while a blocking URL is pending.
                    if (0 < listUrlsCount && _urlScriptBlocking == null)
                    {
                        index = _indexUrls;
                        // Scans from the lowest index that may be free; in-use entries at that
                        // index push it forward.
                        for (; index < listUrlsCount; index++)
                        {
                            data = _listUrls[index];
                            if (data.IsInUse)
                            {
                                if (index == _indexUrls)
                                {
                                    _indexUrls++;
                                }
                            }
                            else
                            {
                                host = data.Host;
                                // ValidateUrlHost applies the per-host and host-count caps and may
                                // also advance _indexUrls.
                                if (ValidateUrlHost(host, index, out tempHostData, out countInUse))
                                {
                                    returnValue = data;
                                    bool requestHeadersOverriden;
                                    // The worker may override request headers, which can change
                                    // host and URL; the new host is checked again and on failure
                                    // the scan moves on.
                                    emulatedUrlWinHttpJob.PrepareRequestHeaders(returnValue, out requestHeadersOverriden);
                                    if (requestHeadersOverriden)
                                    {
                                        //  Recheck host
                                        host = emulatedUrlWinHttpJob.Host;
                                        if (!ValidateUrlHost(host, index, out tempHostData, out countInUse))
                                        {
                                            returnValue = null;
                                            continue;
                                        }
                                        returnValue.UrlOverride = emulatedUrlWinHttpJob.Url;
                                    }

                                    // Moves the index past this entry and any following in-use
                                    // ones; e.g. with [A used, B, C used, D] and index 1, taking B
                                    // leaves the index at 3.
                                    if (index == _indexUrls)
                                    {
                                        _indexUrls++;
                                        while (_indexUrls < _listUrls.Count)
                                        {
                                            if (!_listUrls[_indexUrls].IsInUse)
                                            {
                                                break;
                                            }
                                            _indexUrls++;
                                        }
                                    }

                                    if (IsBlocking(returnValue))
                                    {
                                        _urlScriptBlocking = returnValue.Url;
                                    }

                                    // The claim is recorded before releasing the lock: marked in
                                    // use, host count raised, in-flight count raised.
                                    returnValue.IsInUse = true;
                                    GetHostData(host, out tempHostData);
                                    emulatedUrlWinHttpJob.HostData = tempHostData;
                                    _dictionaryHostsInUse[host] = ++countInUse;
                                    _countUrlsInUse++;
                                    // Waterfall order follows hand-out order.
                                    emulatedUrlWinHttpJob.WaterfallIndex = _waterfallIndex++;
                                    // The child's parent metric is found from the URL that
                                    // referenced it.
                                    emulatedUrlWinHttpJob.MetricParent = GetParentMetric(returnValue.UrlParent);
                                    if (logger != null && logger.AllowDebug)
                                    {
                                        // ReSharper disable once InconsistentlySynchronizedField
                                        logger.Debug("GetNextAvailableUrl - host={0} (in_use_by_host={1}), hosts_in_use={2}, is_running={3}, " +
                                            "url_index={4}, urls={5}, urls_in_use={6}, url={7}", logger.OptionsDebug | LoggerOptions.DiagnosticMask, host, countInUse, _dictionaryHostsInUse.Count,
                                            _isRunning ? 'y' : 'n', _indexUrls, _listUrls.Count, _countUrlsInUse, returnValue.Url);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    if (returnValue == null && logger != null && logger.AllowDebug)
                    {
                        // ReSharper disable once InconsistentlySynchronizedField
                        logger.Debug("GetNextAvailableUrl (NA) - hosts_in_use={0}, is_running={1}, url_index={2}, urls={3}, urls_in_use={4}, is_script_blocking={5}",
                            logger.OptionsDebug | LoggerOptions.DiagnosticMask, _dictionaryHostsInUse.Count,
                            _isRunning ? 'y' : 'n', _indexUrls, _listUrls.Count, _countUrlsInUse, _urlScriptBlocking != null ? 'y' : 'n');
                    }

                    // When nothing is left in flight or pending, loading stops and the event is
                    // set.
                    if (CanTestRunStop)
                    {
                        _isRunning = false;
                        indexUrlsReset = true;
                    }
                }
            }

            // The event is set after the lock is released.
            if (indexUrlsReset)
            {
                _eventTestDone.Set();
            }
            return returnValue;
        }

        internal override void SignalCompletion(ParsedUrlData urlData, string url, string host, SyntheticNodeWaterfallMetric metric, WinHttpConnectionData connectionData)
        {
            bool signalEventDone = false;
            bool hasMetricError = false;
            WinHttpHostData hostData;
            int wasHostFound = 0;
            var logger = Log as Logger;
            var syntheticNodeEmulatedTestResultsData = _syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
            SyntheticNodeWaterfallMetric redirectionMetric = metric;
            WinHttp winHttp = connectionData == null ? null : connectionData.WinHttpObject;
            // Page blocked time is taken off the child's start before it is stored.
            metric.DecrementBlockedTimeFromStartTime(PageBlockedTimeMSec);
            lock (_lockUrls)
            {
                // Registered under its final name so children that reference it can find it as
                // parent.
                _dictionaryMetrics[metric.GetFinalMetric().NameFull] = metric;
                _countUrlsInUse--;

                // The host's in-flight count drops by one; at zero the host is removed so it no
                // longer counts toward MaxHostsPerJob.
                _dictionaryHostsInUse.TryGetValue(host, out wasHostFound);

                if (0 >= --wasHostFound)
                {
                    _dictionaryHostsInUse.Remove(host);
                }
                else
                {
                    _dictionaryHostsInUse[host] = wasHostFound;
                }

                if (logger != null && logger.AllowDebug)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    logger.Debug("SignalCompletion - host={0} (in_use_by_host={1}), hosts_in_use={2}, is_running={3}, url_index={4}, urls={5}, urls_in_use={6}, url={7}, is_script_blocking={8}",
                        logger.OptionsDebug | LoggerOptions.DiagnosticMask, host, wasHostFound, _dictionaryHostsInUse.Count,
                        _isRunning ? 'y' : 'n', _indexUrls, _listUrls.Count, _countUrlsInUse, url, _urlScriptBlocking != null && !url.Equals(_urlScriptBlocking) ? 'y' : 'n');
                }

                // Completions after loading stopped update counters only.
                if (_isRunning)
                {
                    // Without managed DNS, each redirect hop gets its host's address if missing
                    // and updates the connection data, following the chained RedirectWinHttp
                    // objects.
                    if (!EmulatedWinHttpJobPool.ManagedDns)
                    {
                        while (true)
                        {
                            if (redirectionMetric.Address == null && _dictionaryHosts.TryGetValue(host, out hostData))
                            {
                                redirectionMetric.Address = hostData.Address;
                            }
                            if (connectionData != null)
                            {
                                connectionData.Update(winHttp, redirectionMetric);
                            }
                            redirectionMetric = redirectionMetric.MetricRedirect;
                            host = redirectionMetric == null ? null : UrlUtility.GetHostFromUrl(redirectionMetric.Name);
                            if (host == null)
                            {
                                break;
                            }
                            if (winHttp != null)
                            {
                                winHttp = winHttp.RedirectWinHttp;
                            }
                        }
                    }

                    // Completing the blocking URL lets hand-out resume.
                    if (_urlScriptBlocking != null && url.Equals(_urlScriptBlocking))
                    {
                        _urlScriptBlocking = null;
                    }

                    // Up to MaxUrlsPerTest completions are added to the waterfall; the next one
                    // sets a too-many-URLs error unless the page already has one.
                    if (++_countCompletedUrls <= SyntheticNodeUtility.MaxUrlsPerTest)
                    {
                        // In HAR mode the first listed URL, before a root entry exists, becomes
                        // the page metric and its entry the root instead of a waterfall item.
                        if (_miniHarLog == null || _rootMiniHarEntry != null || urlData != _listUrls[0])
                        {
                            hasMetricError = !AddToEmulatedWaterfall(syntheticNodeEmulatedTestResultsData, true, metric);
                        }
                        else
                        {
                            syntheticNodeEmulatedTestResultsData.PageMetric = metric;
                            _rootMiniHarEntry = urlData.AssociatedObject as MiniHarEntry;
                        }
                    }
                    else
                    {
                        if (!syntheticNodeEmulatedTestResultsData.PageMetric.IsErrorExcludingCanContinue)
                        {
                            syntheticNodeEmulatedTestResultsData.PageMetric.ErrorCode =
                                    (ushort)WinHttpErrorCode.WinHttp_Too_Many_Urls;
                        }
                        hasMetricError = true;
                    }

                    // Workers resume while URLs remain and nothing failed; an error or an empty
                    // queue stops loading and wakes the main thread.
                    if (!hasMetricError && HasMoreUrls)
                    {
                        _emulatedUrlWinHttpJobPool.Resume();
                    }
                    else
                    {
                        if (hasMetricError || CanTestRunStop)
                        {
                            _isRunning = false;
                            signalEventDone = true;
                        }
                    }
                }
            }

            // Set outside the lock, as in GetNextAvailableUrl.
            if (signalEventDone)
            {
                _eventTestDone.Set();
            }
        }

        internal override void AddMetric(SyntheticNodeWaterfallMetric metric)
        {
            lock (_lockUrls)
            {
                // Same final-name key as SignalCompletion.
                _dictionaryMetrics[metric.GetFinalMetric().NameFull] = metric;
            }
        }

        internal override UrlUtility.HandleParsedUriDelegate GetParsedUriDelegate()
        {
            return HandleParsedUri;
        }

        private void LoadVerbUrls(List<string> loadUrls, string urlParent)
        {
            ILogger logger = Log;
            const string htmlElementType = "link";
            foreach (string loadUrl in loadUrls)
            {
                Uri uri;
                // Invalid URLs are logged at debug level and skipped.
                if (!Uri.TryCreate(loadUrl, UriKind.RelativeOrAbsolute, out uri))
                {
                    if (logger != null && logger.AllowDebug)
                    {
                        // ReSharper disable once InconsistentlySynchronizedField
                        Log.Debug("LoadVerbUrls: invalir url {0} passed in", loadUrl);
                    }
                    continue;
                }
                // LoadVerb URLs enter the same queue as parsed page URLs, as "link" elements under
                // the step's parent URL.
                HandleParsedUri(loadUrl, uri, htmlElementType, null, urlParent);
            }
        }

        private void AddToEmulatedApiTotalTime(int timeMSec)
        {
            // Adds to the current step's total, which timed API steps use as their elapsed time.
            _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec += timeMSec;
        }

        /// <summary>
        /// Assigns processing total step time, makes additional step requests, and checks for second and subsequent step request processing.
        /// </summary>
        /// <param name="result">True indicates that connections to the current url were successful; false indicates otherwise.</param>
        protected void DoAdditionalProcessing(bool result)
        {
            // Only emulated types continue here; others have nothing more to do.
            if (!SyntheticNodeUtility.IsSyntheticEmulatedMonitorType(_currentMonitorType))
            {
                return;
            }
            if (result)
            {
                bool waitedForUrls = true;
                int pageProcessingTimeMSec = 0;

                // For non-API tests the step's elapsed time is the page's full load time.
                if (!_isEmulatedApi)
                {
                    pageProcessingTimeMSec = _syntheticNodeSingleObjectTestResultsData.PageMetric.LoadTimeMSecNormalizedFull;
                }
                else
                {
                    // For API tests it is the accumulated total, plus the page load when in
                    // open-while, without a transaction, or when no total exists yet.
                    pageProcessingTimeMSec = _syntheticNodeSingleObjectTestResultsData.TotalTimeMSec
                                             + ((_isInOpenWhile || _transaction == null || _syntheticNodeSingleObjectTestResultsData.TotalTimeMSec == 0) ? PageMetric.LoadTimeMSecNormalizedFull : 0);
                    // A zero total is seeded with the page load, e.g. 1200 ms.
                    if (_syntheticNodeSingleObjectTestResultsData.TotalTimeMSec == 0)
                    {
                        _syntheticNodeSingleObjectTestResultsData.TotalTimeMSec = pageProcessingTimeMSec;
                    }
                }

                // Remaining step time, floored at 0: e.g. 30 s limit minus 12000 ms gives 18000.
                _maxRemainingStepTimeMSec = Math.Max(0, _maxStepTimeSec * 1000 - pageProcessingTimeMSec);
                var logger = Log as Logger;
                // Without a script or for API tests the step continues; otherwise its asserts and
                // verifies must pass.
                bool doContinue = _transaction == null || _isEmulatedApi || CheckTransactionStepAssertVerify();
                // Parsing discovers child URLs and starts workers when the first is queued.
                bool hasMoreUrls = doContinue && ParseResponseDataUrls();

                // Non-API tests ask the script or HAR for a next step; API tests go on until the
                // transaction completes.
                bool hasNextStep = doContinue
                                   && (!_isEmulatedApi ? DoNextTransactionStepCheck : _transaction != null && !_transaction.IsTransactionComplete);
                if (logger != null && logger.AllowDebug)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    logger.Debug("step={0}, url-count={1}, url={2}", logger.OptionsDebug | LoggerOptions.DiagnosticMask, _transaction != null ? _transaction.CurrentStepIndex : 0, CountUrls, _transaction != null ? _transactionUrl : _test.Url);
                }
                // Child loading: workers resume if none are active, then the main thread waits at
                // most the remaining step time.
                if (hasMoreUrls)
                {
                    if (!HasHostsInUse)
                    {
                        _emulatedUrlWinHttpJobPool.Resume();
                    }

                    waitedForUrls = _eventTestDone.WaitOne(_maxRemainingStepTimeMSec);

                    bool doCloseConnections = false;
                    lock (_lockUrls)
                    {
                        // A wait timeout or requests still in flight is a step timeout, recorded
                        // unless either page already has an error; connections are then cancelled.
                        if (!waitedForUrls || _countUrlsInUse > 0)
                        {
                            _hasTimeout = true;
                            if (!_syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.IsErrorExcludingCanContinue
                                && !_syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
                            {
                                _syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Step_Timeout;
                            }
                            doCloseConnections = true;
                        }
                    }

                    if (doCloseConnections)
                    {
                        CloseConnections(true);
                    }

                    // Drains up to 100 × 100 ms, about 10 s, for in-flight requests to finish
                    // before clearing.
                    for (int i = 0; i < PauseMSecMin; i++)
                    {
                        lock (_lockUrls)
                        {
                            if (_countUrlsInUse < 1)
                            {
                                break;
                            }
                        }
                        Thread.Sleep(PauseMSecMin);
                    }

                    // Partial clear keeps hosts and metrics when another step follows.
                    ClearUrls(!hasNextStep);

                    // Workers stay paused between steps.
                    _emulatedUrlWinHttpJobPool.Pause();

                    AssignTestResultsTotalTime();
                }

                // API tests pause between steps only if step time remains; otherwise the step
                // times out and no further step runs.
                if (_isEmulatedApi)
                {
                    if (0 < _maxRemainingStepTimeMSec)
                    {
                        doContinue = HandleEmulatedApiPause();
                    }
                    else
                    {

                        if (!_syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.IsErrorExcludingCanContinue
                            && !_syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
                        {
                            _syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Step_Timeout;
                        }
                        hasNextStep = false;
                    }
                }
                else if (_primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec == 0)
                {
                    AssignTestResultsTotalTime();
                }

                // & on bools does not short-circuit, so HasError is read even if other terms are
                // false; all four must hold to continue.
                if (!HasError & waitedForUrls & doContinue & hasNextStep)
                {
                    // Script steps: non-API tests advance the index here, while API tests have
                    // already advanced it in HandleEmulatedApiPause.
                    if (_miniHarLog == null)
                    {
                        if (!_isEmulatedApi)
                        {
                            IncrementTransactionStep();
                        }
                        doContinue = NavigateTransactionStep();
                    }
                    else
                    {
                        // HAR steps move to the next log step and run its root.
                        doContinue = PrepareMiniHarEntries(true);
                    }

                    // Each next step is processed by recursion.
                    if (doContinue)
                    {
                        DoAdditionalProcessing(true);
                    }
                }
                else
                {
                    // On the last step the transaction's insight data is checked.
                    if (_transaction != null)
                    {
                        CheckInsightDataForTransactionStep();
                    }
                }
            }
            else
            {
                // On failure the step still gets its name, total time and connection numbering.
                if (_transaction != null)
                {
                    AssignTransactionStepName();
                }
                AssignTestResultsTotalTime();
                PrepareConnectionIndexesAndDictionaries();
            }
        }


        private bool AddToEmulatedWaterfall(SyntheticNodeEmulatedTestResultsData emulatedData, bool isEmulatedMonitorType, SyntheticNodeWaterfallMetric metric)
        {
            ushort errorCode = 0;
            var skewWaterfallData = emulatedData.PageMetric;
            // Adds the child to the page's waterfall; Add reports an error code through errorCode
            // when it refuses.
            bool loaded = emulatedData.Add(new TestWaterfallItem(TestWaterfallItem.WaterfallType.SyntheticWaterfallObjectType, metric),
                                           isEmulatedMonitorType, ref errorCode);
            if (loaded)
            {
                // Returning false stops the test.
                switch ((WinHttpErrorCode)metric.ErrorCodeAny)
                {
                    case WinHttpErrorCode.WinHttp_Response_Redirect:
                        // A child's redirect error becomes a too-many-redirects page error when
                        // configuration allows.
                        if (SyntheticNodeUtility.AllowChildTooManyRedirectsErrorToStopTest)
                        {
                            if (!skewWaterfallData.IsErrorExcludingCanContinue)
                            {
                                skewWaterfallData.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Too_Many_Redirects;
                            }
                            loaded = false;
                        }
                        break;

                    case WinHttpErrorCode.WinHttp_Incomplete_Response_Body:
                        // A child's incomplete body becomes a too-many-bytes page error unless
                        // file size limits are ignored.
                        if (!_ignoreFileSizeLimits && SyntheticNodeUtility.AllowChildTooManyBytesErrorToStopTest)
                        {
                            if (!skewWaterfallData.IsErrorExcludingCanContinue)
                            {
                                skewWaterfallData.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Too_Many_Bytes;
                            }
                            loaded = false;
                        }
                        break;

                    default:

                        // Otherwise bytes accumulate; e.g. 990000 + 20000 over a 1000000 limit
                        // sets the total-bytes error.
                        _countTotalBytes += metric.GetTotalBytes();
                        if (!_ignoreFileSizeLimits && _countTotalBytes > _test.MaxDownloadBytes)
                        {
                            skewWaterfallData.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Too_Many_Total_Bytes;
                            loaded = false;
                        }
                        else if (skewWaterfallData.IsErrorExcludingCanContinue)
                        {
                            // A page already in error stops further additions.
                            loaded = false;
                        }

                        break;
                }
            }
            else if (!skewWaterfallData.IsErrorExcludingCanContinue)
            {
                // A refused add passes its code to the page unless it already has an error.
                skewWaterfallData.ErrorCode = errorCode;
            }

            return loaded;
        }

        private void SetConnectionInUse(WinHttpConnectionData connectionData)
        {
            if (connectionData != null)
            {
                lock (_lockConnections)
                {
                    // Registers the connection so the emulated connection handler can number it.
                    _dictionaryConnectionsInUse[connectionData.WinHttpObject] = connectionData;
                }
            }
        }

        private bool HandleEmulatedApiPause()
        {
            // No script or an existing error ends the transaction.
            if (_transaction == null || HasError)
            {
                return false;
            }
            var currentStep = _transaction.CurrentStep;
            if (currentStep != null)
            {
                // In open-while, once the step says to leave, the step index advances and the
                // transaction goes on if steps remain.
                if (_isInOpenWhile && !currentStep.CheckStayInOpenWhile())
                {
                    _isInOpenWhile = false;
                    IncrementTransactionStep();
                    return !_transaction.IsTransactionComplete;
                }
                // A failing assert ends the transaction after recording the step's insight data.
                if (!CheckTransactionStepAssertVerify())
                {
                    CheckInsightDataForTransactionStep();
                    return false;
                }
                int pauseMSec = 0;
                ILogger logger = Log;
                // Scans the remaining items, sleeping for the first pause with a numeric
                // parameter; the value is bounded by the pause limits and added to the total time.
                while (!currentStep.IsCurrentStepComplete)
                {
                    var currentStepItem = currentStep.CurrentItem;
                    if (currentStepItem.VerbSelenium == SeleniumVerb.SelenPause) // setPause
                    {
                        var parameter = currentStepItem.FirstParameterExtracted;
                        if (parameter != null && int.TryParse(parameter, out pauseMSec))
                        {
                            pauseMSec = SyntheticTransactionUtility.ParameterPauseMSecLimits.Validate(pauseMSec);
                            if (logger != null)
                            {
                                logger.From().Info("{0}, pause={1}", _test.IsManualTest ? "manual" : "test_id=" + _test.TestKey, pauseMSec);
                            }
                            Thread.Sleep(pauseMSec);
                            AddToEmulatedApiTotalTime(pauseMSec);
                            break;
                        }
                    }
                    // Items that are not valid pauses are skipped.
                    currentStep.CurrentItemIndex++;
                }
                // An open-while step without a pause waits the 5000 ms default so the loop does
                // not repeat without delay.
                if (_isInOpenWhile && pauseMSec == 0)
                {
                    pauseMSec = PauseMSecMinOpenWhile;
                    if (logger != null)
                    {
                        logger.From().Info("(default, openWhile) - test_id={0}, pause={1}", _test.IsManualTest ? "manual" : _test.TestKey, pauseMSec);
                    }
                    Thread.Sleep(pauseMSec);
                    AddToEmulatedApiTotalTime(pauseMSec);
                }
            }

            // Open-while repeats the same step; otherwise the index advances.
            bool hasNextStep = _isInOpenWhile;
            if (!hasNextStep)
            {
                IncrementTransactionStep();
                hasNextStep = !_transaction.IsTransactionComplete;
            }

            return hasNextStep;
        }

        private void CheckInsightDataForTransactionStep()
        {
            if (_transaction != null)
            {
                SyntheticNodeCheckUtility.CheckInsightDataForTransactionStep(_syntheticNodeSingleObjectTestResultsData, _test, _transaction.CurrentStep);
            }
        }

        /// <summary>
        /// Insight data is checked for the finishing step before the index moves.
        /// </summary>
        private void IncrementTransactionStep()
        {
            CheckInsightDataForTransactionStep();
            _transaction.CurrentStepIndex++;
        }

        private bool ValidateUrlHost(string host, int indexUrl, out WinHttpHostData hostData, out int countInUse)
        {
            bool eligibleHost = false;
            hostData = null;
            // A missing host counts as 0 in use.
            _dictionaryHostsInUse.TryGetValue(host, out countInUse);
            if (countInUse == 0)
            {
                // A new host is allowed only while fewer than MaxHostsPerJob hosts are in use.
                eligibleHost = _dictionaryHostsInUse.Count < EmulatedWinHttpJobPool.MaxHostsPerJob;
            }
            else
            {
                // A busy host is allowed only below MaxThreadsPerHost requests.
                eligibleHost = countInUse < EmulatedWinHttpJobPool.MaxThreadsPerHost;
            }
            if (eligibleHost)
            {
                eligibleHost = false;
                // Eligible if the host is unknown, has an address, or has not completed a request;
                // a host with a completed request and no address is skipped, and the index moves
                // past it when it sits at the scan start.
                if (!_dictionaryHosts.TryGetValue(host, out hostData)
                    || hostData.Address != null || !hostData.HasWinHttpCompletion)
                {
                    eligibleHost = true;
                }
                else if (indexUrl == _indexUrls)
                {
                    _indexUrls++;
                }
            }
            return eligibleHost;
        }

        private void PrepareConnectionIndexesAndDictionaries()
        {
            // Partial clear before numbering.
            ClearUrls(false);

            // HTML content tests and managed DNS skip numbering.
            if (_test.IsHtmlContentTest || EmulatedWinHttpJobPool.ManagedDns)
            {
                return;
            }

            WinHttpHostData hostData;
            var metric = _syntheticNodeSingleObjectTestResultsData.PageMetric;
            string urlCurrent, host;

            //  OnSuccess, capture certain metrics that are not carried forth by a redirect, though they pertain to the same properly executed transaction, which is the spirit of this method.
            var connectionData = _arrayWinHttpConnectionData[0];

            // Walks the page's redirect chain; hops without a connection number get their host's
            // address if missing and the number of the host's latest connection, assigning a new
            // one if none exists.
            while (metric != null)
            {
                urlCurrent = metric.Name;
                if (metric.ConnectionIndex == 0)
                {
                    host = UrlUtility.GetHostFromUrl(urlCurrent);
                    if (host != null && _dictionaryHosts.TryGetValue(host, out hostData))
                    {
                        if (metric.Address == null)
                        {
                            metric.Address = hostData.Address;
                        }
                        connectionData = hostData.MostRecentConnection;
                        if (connectionData != null)
                        {
                            short connectionIndex;
                            if (!connectionData.GetConnectionIndexByHost(host, out connectionIndex))
                            {
                                connectionIndex = ++_connectionIndex;
                                connectionData.AssignConnectionIndexByHost(host, connectionIndex);
                            }

                            metric.ConnectionIndex = connectionIndex;
                        }
                    }
                }
                metric = metric.MetricRedirect;
            }
        }

        private void FactorPreChildRequestProcessingBlockTime(SyntheticNodeWaterfallMetric pageMetric)
        {
            ILogger logger = Log;
            var metricFinal = pageMetric.GetFinalMetric();
            var stopWatchSpanMSec = StopWatchSpanMSec;
            // Gap is stopwatch time minus the page's final total and current blocked time; e.g.
            // 2500 − (2000 + 100) = 400 raises blocked time to 500.
            _gapTimeMSecBetweenRootAndChildProcessing = stopWatchSpanMSec - (metricFinal.TotalTimeMSec + PageBlockedTimeMSec);
            if (0 < _gapTimeMSecBetweenRootAndChildProcessing)
            {
                PageBlockedTimeMSec += _gapTimeMSecBetweenRootAndChildProcessing;
                if (logger != null && WinHttp.LogDetails && logger.AllowDebug)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    logger.Info("FactorPreChildRequestProcessingBlockTime - {0} msec", _gapTimeMSecBetweenRootAndChildProcessing);
                }
            }
        }

        private void FactorAdditionalPreChildRequestProcessingBlockTime()
        {
            ILogger logger = Log;
            var stopWatchSpanMSec = StopWatchSpanMSec;
            var metricPage = PageMetric;
            int totalTimeMSecPage = metricPage != null ? metricPage.GetFinalMetric().TotalTimeMSec : 0;
            // The earlier gap is taken back out, then recomputed against the current stopwatch;
            // e.g. 500 − 400 = 100, then 2700 − (2000 + 100) = 600 gives 700.
            PageBlockedTimeMSec -= _gapTimeMSecBetweenRootAndChildProcessing;
            int additionalPreChildRequestProcessingBlockTime = stopWatchSpanMSec - (totalTimeMSecPage + PageBlockedTimeMSec);
            if (0 < additionalPreChildRequestProcessingBlockTime)
            {
                PageBlockedTimeMSec += additionalPreChildRequestProcessingBlockTime;
                if (logger != null && WinHttp.LogDetails && logger.AllowDebug)
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    logger.Debug("FactorAdditionalPreChildRequestProcessingBlockTime - {0} msec", additionalPreChildRequestProcessingBlockTime);
                }
            }
        }

        private bool ParseResponseDataUrls()
        {
            string key;
            string parentUrl = string.Empty;
            string urlCurrent;
            byte[] responseDataDecompressed = null;
            SyntheticNodeWaterfallMetric pageMetric = _syntheticNodeSingleObjectTestResultsData.PageMetric;
            SyntheticNodeWaterfallMetric metric = pageMetric;
            var metricFinal = metric.GetFinalMetric();
            // Partial clear and connection numbering come first, since they empty the URL
            // dictionary filled below.
            PrepareConnectionIndexesAndDictionaries();
            _isHandlingChildren = true;
            string urlParent = null;
            List<string> loadUrls = null;
            // A script step supplies its LoadVerb URLs, with the first item's first parameter as
            // their parent.
            if (_transaction != null)
            {
                int stepIndex = _transaction.CurrentStepIndex;
                loadUrls = _transaction.ListSteps[stepIndex].ListItems.Where(item => item.Verb == SyntheticTransactionVerb.LoadVerb)
                        .Select(item => item.FirstParameterFull).ToList();
                urlParent = _transaction.ListSteps[stepIndex].ListItems[0].FirstParameter;
            }

            //  LoadVerb support
            bool stepHasLoadVerb = loadUrls != null && 0 < loadUrls.Count();
            // Parsing runs when the step has LoadVerb URLs or the type is not WebTransaction.
            if (stepHasLoadVerb || _currentMonitorType != AvailableMonitorType.TestTypeWebTransaction)
            {
                // Requires an HTML content test or parsable response content.
                if (_test.IsHtmlContentTest || TagUtility.IsContentTypeParsable(metricFinal.ContentType))
                {
                    if (!_test.IsHtmlContentTest)
                    {
                        // Skipped in HAR mode until a root entry exists.
                        if (_miniHarLog == null || _rootMiniHarEntry != null)
                        {
                            // Byte counting starts from the page's own bytes.
                            _countTotalBytes = pageMetric.GetTotalBytes();

                            parentUrl = metric.GetFinalMetric().NameFull;
                            // Every URL in the page's redirect chain is registered as seen,
                            // lower-cased and mapped to the page metric, so children never refetch
                            // it.
                            do
                            {
                                urlCurrent = metric.Name;
                                key = urlCurrent.ToLowerInvariant();
                                _dictionaryUrls[key] = new ParsedUrlData(key, new Uri(key), null, null, null, 0);
                                _dictionaryMetrics[key] = pageMetric;
                                metric = metric.MetricRedirect;
                            } while (metric != null);

                            // Body and User-Agent come from the final WinHttp of the host's latest
                            // connection.
                            string host = UrlUtility.GetHostFromUrl(parentUrl);
                            WinHttpHostData hostData;
                            if (GetHostData(host, out hostData))
                            {
                                var connectionData = hostData.MostRecentConnection;
                                var winHttp = connectionData == null? null : connectionData.WinHttpObject.GetFinalWinHttp();
                                if (winHttp != null)
                                {
                                    responseDataDecompressed = winHttp.ResponseDataDecompressed;
                                    _userAgentHeader = winHttp.GetRequestHeader("User-Agent:");
                                }
                            }
                        }
                    }
                    else
                    {
                        // HTML content tests parse the request post data as the body and take
                        // User-Agent from the test.
                        _dictionaryUrls[parentUrl] = new ParsedUrlData(parentUrl, null, null, null, null, 0);
                        if (_test.RequestPostData != null)
                        {
                            responseDataDecompressed = Encoding.UTF8.GetBytes(_test.RequestPostData);
                        }
                        _userAgentHeader = _test.GetRequestHeadersString(AvailableRequestHeaderType.HttpUserAgent, false);
                    }

                    // Main-running lets HandleParsedUri accept URLs and keeps the step from ending
                    // while parsing runs.
                    IsMainRunning = true;
                    if (_transaction != null)
                    {
                        // Child loading may use what remains of the transaction, at least 1000 ms;
                        // e.g. 60000 − 59500 gives 1000.
                        _maxRemainingTransactionTimeMSec = Math.Max(1000, _maxTransactionTimeMSec - TotalTimeMSecTransaction);
                        _stopWatchTransaction.Start(_maxRemainingTransactionTimeMSec);
                    }
                    // Time between the root finishing and child processing counts as blocked.
                    FactorPreChildRequestProcessingBlockTime(pageMetric);
                    // HTML is parsed unless HAR entries drive the step or a WebTransaction step
                    // has LoadVerb URLs.
                    if (_miniHarLog == null
                        && !(_currentMonitorType == AvailableMonitorType.TestTypeWebTransaction && stepHasLoadVerb))
                    {
                        UrlUtility.ParseHtmlUrls(responseDataDecompressed, parentUrl, HandleParsedUri);
                    }

                    if (stepHasLoadVerb)
                    {
                        LoadVerbUrls(loadUrls, urlParent);
                    }

                    // Cleared once parsing ends so the last completion can stop the step.
                    IsMainRunning = false;
                }
            }
            else
            {
                // A repeated open-while step keeps its running byte count.
                if (!_isInOpenWhilePrev)
                {
                    _countTotalBytes = pageMetric.GetTotalBytes();

                    if (stepHasLoadVerb)
                    {
                        LoadVerbUrls(loadUrls, urlParent);
                    }
                }
            }

            // In HAR mode loading runs when entries were listed.
            if (_miniHarLog != null)
            {
                lock (_lockUrls)
                {
                    _isRunning = 0 < _listUrls.Count;
                }
            }

            // True when any child URL is queued.
            return 0 < CountUrls;
        }


        internal void HandleParsedUri(string url, Uri uri, string htmlElementType, IDictionary<string, string> dictionaryAttributes, string urlParent)
        {
            ParsedUrlData data;
            // The key is the resolved lower-cased URL, matching the seen-URL dictionary.
            string key = UrlUtility.ResolveUrl(null, url.ToLowerInvariant(), true);
            byte frameLevel = 0;
            // Any element type containing "frame", such as iframe, counts as a frame.
            bool isFrame = 0 <= htmlElementType.IndexOf("frame", StringComparison.OrdinalIgnoreCase);
            var logger = Log as Logger;
            bool added = false;
            lock (_lockUrls)
            {
                // URLs are ignored outside parsing or loading, after a page error, or when the
                // test blocks them.
                if ((!_isMainRunning && !_isRunning)
                    || _syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue
                    || (_hasRequestsWithBlock && _test.IsRequestBlocked(url)))
                {
                    return;
                }
                if (!_dictionaryUrls.TryGetValue(key, out data))
                {
                    // New URLs are queued only while the list is within MaxUrlsPerTest.
                    if (_listUrls.Count <= SyntheticNodeUtility.MaxUrlsPerTest)
                    {
                        // A frame is one level deeper than its parent's frame level.
                        if (isFrame && urlParent != null && _dictionaryUrls.TryGetValue(urlParent.ToLowerInvariant(), out data))
                        {
                            frameLevel = (byte)(data.FrameLevel + 1);
                        }
                        // Frames deeper than MaxFrameRecursionLevel are not loaded and set a frame
                        // recursion error unless one exists.
                        if (frameLevel <= EmulatedWinHttpJobPool.MaxFrameRecursionLevel)
                        {
                            data = new ParsedUrlData(url, uri, htmlElementType, dictionaryAttributes, urlParent, frameLevel);
                            _dictionaryUrls.Add(key, data);
                            _listUrls.Add(data);
                            added = true;
                            // The first URL queued during parsing adjusts blocked time, starts
                            // loading and resumes workers.
                            if (_isMainRunning && !_isRunning)
                            {
                                FactorAdditionalPreChildRequestProcessingBlockTime();
                                _isRunning = true;
                                _emulatedUrlWinHttpJobPool.Resume();
                            }
                        }
                        else if (!_syntheticNodeSingleObjectTestResultsData.PageMetric.IsErrorExcludingCanContinue)
                        {
                            _syntheticNodeSingleObjectTestResultsData.PageMetric.ErrorCode =
                                (ushort)WinHttpErrorCode.WinHttp_Exceeded_Frame_Recursion_Limit;
                        }
                    }
                }
            }
            if (logger != null && logger.AllowDebug)
            {
                // ReSharper disable once InconsistentlySynchronizedField
                logger.Debug("HandleParsedUri - count_urls={0}, frame={1}, frame_level={2}, added={3}, url={4}, parent={5}",
                    logger.OptionsDebug | LoggerOptions.DiagnosticMask, _listUrls.Count, isFrame ? 'y' : 'n', frameLevel, added ? 'y' : 'n', url, urlParent);
            }
        }

        private void ClearUrls(bool fullClear)
        {
            // Reset before anything else so a later wait cannot see a stale signal.
            _eventTestDone.Reset();

            _isHandlingChildren = false;

            lock (_lockUrls)
            {
                _userAgentHeader = null;
                _hasTimeout = false;
                _isRunning = false;
                _urlScriptBlocking = null;
                _countCompletedUrls = 0;
                _indexUrls = 0;
                // Byte count and open-while state survive partial clears between open-while
                // repeats of a WebTransaction.
                if (fullClear || _currentMonitorType != AvailableMonitorType.TestTypeWebTransaction || !_isInOpenWhile)
                {
                    _countTotalBytes = 0;
                    _isInOpenWhile = false;
                    _isInOpenWhilePrev = false;
                }
                // In HAR mode a partial clear keeps the lists PrepareMiniHarEntries already
                // filled.
                if (fullClear || _miniHarLog == null)
                {
                    _listUrls.Clear();
                    _dictionaryUrls.Clear();
                }
                _countUrlsInUse = 0;
                // A full clear also resets waterfall and connection numbering, resolves, hosts,
                // metrics and the host slot index.
                if (fullClear)
                {
                    _waterfallIndex = 0;
                    _connectionIndex = 0;
                    ClearResolves();
                    _dictionaryHosts.Clear();
                    _dictionaryMetrics.Clear();
                    _indexHostData = 0;
                }
                _dictionaryHostsInUse.Clear();
            }
            lock (_lockConnections)
            {
                _dictionaryConnectionsInUse.Clear();
            }

            lock (_lockHostConnections)
            {
                // A full clear reissues connections from index 0; a partial clear resets each
                // connection's step state.
                if (fullClear)
                {
                    _indexConnectionData = 0;
                }
                else
                {
                    for (int i = 0; i < _countConnections; i++)
                    {
                        _arrayWinHttpConnectionData[i].Clear(fullClear);
                    }
                }
            }

            // A full clear closes connections without cancelling and fires done on every host
            // slot.
            if (fullClear)
            {
                CloseConnections(false);
                CloseHosts();
            }
        }

        private void CloseConnections(bool doCancel)
        {
            for (int i = 0; i < _countConnections; i++)
            {
                _arrayWinHttpConnectionData[i].Close(doCancel);
            }
        }

        private void CloseHosts()
        {
            for (int i = 0; i < _countHosts; i++)
            {
                _arrayWinHttpHostData[i].FireDone();
            }
        }

        private void ClearTransaction()
        {
            _currentTransactionStep = null;
            _transaction = null;
            _transactionException = null;
            _transactionUrl = null;
            _rootMetricParent = null;
        }

        private SyntheticNodeWaterfallMetric GetParentMetric(string urlParent)
        {
            SyntheticNodeWaterfallMetric retVal = null;
            // Tries the exact URL, then without a trailing slash, e.g. ".../x/" falls back to
            // ".../x".
            if (!string.IsNullOrEmpty(urlParent) && !_dictionaryMetrics.TryGetValue(urlParent, out retVal)
                && urlParent.LastIndexOf('/') == urlParent.Length - 1)
            {
                //  Try without the trailing forward slash
                _dictionaryMetrics.TryGetValue(urlParent.Substring(0, urlParent.Length - 1), out retVal);
            }
            return retVal;
        }

        private bool NavigateTransactionStep()
        {
            // Open-while state of the previous step is remembered; a repeat restarts the step from
            // its first item.
            _isInOpenWhilePrev = _isInOpenWhile;
            if (_isInOpenWhilePrev)
            {
                _transaction.CurrentStep.CurrentItemIndex = 0;
            }
            bool retVal = true;
            var transactionStepIndex = (byte)_transaction.CurrentStepIndex;
            // Past the last step there is nothing to navigate.
            if (transactionStepIndex >= _transaction.CountSteps)
            {
                return false;
            }
            // Results of the previous step are kept so its errors can be set and the new step
            // linked after it.
            var syntheticNodeEmulatedTestResultsDataPrev = transactionStepIndex > 0
                                                               ? _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData
                                                               : null;
            string previousUrl = null;
            string previousResponseContent = null;
            SyntheticNodeWaterfallMetric pageMetricPrev = null;
            string requestPostDataFormatted, requestHeaders, requestVerb;
            var requestDataFormatType = _test.RequestPostDataFormatType;
            string host = null;
            bool isFirstStep = syntheticNodeEmulatedTestResultsDataPrev == null;
            WinHttpHostData hostData = null;
            WinHttpConnectionData connectionData = null;
            WinHttp winHttpCurrent;
            var logger = Log;
            bool hasOpenWhile = false;
            IList<SyntheticNodeWaterfallMetric> metrics = null;

            // Step timer and step state are reset before navigating.
            ResetCurrentStepPerformanceCounter();
            _rootMetricParent = null;
            _transactionUrl = null;
            _transactionException = null;

            _currentTransactionStep = _transaction.ListSteps[transactionStepIndex];

            // Later steps check the transaction time, take the previous page URL and content for
            // macros and URL building, and get new results unless repeating open-while.
            if (!isFirstStep)
            {
                if (!ValidateTotalTransactionTime(0))
                {
                    return false;
                }
                pageMetricPrev = PageMetric;
                previousUrl = pageMetricPrev.NameFull;
                previousResponseContent = pageMetricPrev.HttpResponseContent;

                if (!_isInOpenWhile)
                {
                    PrepareResultsData(transactionStepIndex);
                }
            }

            try
            {
                // The first step receives test-level headers and its dynamic macros.
                if (isFirstStep)
                {
                    ApplyLevelRequestHeadersAcrossAllSteps(_currentTransactionStep, _test);
                    if (_currentTransactionStep.HasDynamicMacroUsage)
                    {
                        SyntheticNodeCheckUtility.ComposeDynamicMacros(null, null, _currentTransactionStep, null);
                    }
                }
                else
                {
                    var firstItem = _currentTransactionStep.FirstItem;

                    // A step whose first item opens a while loop is an open-while step.
                    hasOpenWhile = firstItem.Verb == SyntheticTransactionVerb.OpenWhileBeginVerb;
                    if (syntheticNodeEmulatedTestResultsDataPrev != null)
                    {
                        // Previous step waterfall metrics feed the dynamic macros.
                        metrics = syntheticNodeEmulatedTestResultsDataPrev.GetListWaterfallMetrics(false, false, true);
                    }
                    var prevStep = _currentTransactionStep.StepPrevious;
                    if (prevStep != null)
                    {
                        SyntheticNodeCheckUtility.ComposeDynamicMacros(pageMetricPrev, null, prevStep,
                                                                       metrics, true);
                    }
                    SyntheticNodeCheckUtility.ComposeDynamicMacros(pageMetricPrev, null, _currentTransactionStep, metrics, firstItem);
                    SyntheticNodeCheckUtility.ComposeDynamicMacros(pageMetricPrev, null, _currentTransactionStep,
                                                                   metrics, false, true);
                }

                // The step yields URL, headers, post data, verb and data format.
                _transactionUrl = _currentTransactionStep.GetNavigateUrl(previousUrl, previousResponseContent, out requestHeaders,
                                                                         out requestPostDataFormatted, out requestVerb, out requestDataFormatType);

                // The page is linked under the previous page unless it is open-while or its first
                // item's verb is unknown.
                if (!hasOpenWhile && _currentTransactionStep.FirstItem.VerbSelenium != SeleniumVerb.SelenUnknown)
                {
                    _rootMetricParent = pageMetricPrev;
                }

                host = UrlUtility.GetHostFromUrl(_transactionUrl);
                // Without host data or connection the step fails as a host connection failure.
                if (host != null && GetHostData(host, out hostData))
                {
                    connectionData = GetConnectionFromHost(hostData);
                }

                // Open-while repeats are not logged again.
                if (logger != null && _transactionUrl != null && !_isInOpenWhilePrev)
                {
                    logger.Info("STEP-#{0}:  {1}, url={2}", (transactionStepIndex + 1), _test.GetCommonInfo(null), _transactionUrl);
                }

                // Later steps add Referer from the previous URL, User-Agent and cookies, and
                // restart the stopwatch.
                if (!isFirstStep)
                {
                    IDictionary<string, HarCookie> dictionaryCookiesFromConnection = null;
                    if (connectionData != null)
                    {
                        dictionaryCookiesFromConnection = connectionData.DictionaryCookies;
                    }

                    requestHeaders = GetRequestHeaders(requestHeaders, _transactionUrl, previousUrl, hostData, _userAgentHeader,
                        dictionaryCookiesFromConnection);
                    RestartStopWatch();
                }

                // Step headers are merged into the test, then root headers are regenerated; the
                // URL may be rewritten.
                _test.AddRequestHeaders(requestHeaders, true);
                PrepareRequestHeaders();

                requestHeaders = _test.GetRequestHeadersStringAndUrlForRoot(ref _transactionUrl, false);
                if (requestHeaders != null)
                {
                    requestHeaders = requestHeaders.Trim();
                }

                winHttpCurrent = connectionData == null ? null : connectionData.WinHttpObject;
                if (winHttpCurrent != null)
                {
                    // Post data is encoded with the step's format.
                    byte[] requestPostData = !string.IsNullOrEmpty(requestPostDataFormatted)
                                                 ? SyntheticNodeTest.GetRequestPostDataBytes(requestDataFormatType, requestPostDataFormatted, Log, false)
                                                 : null;
                    retVal = winHttpCurrent.Run(_transactionUrl, requestHeaders, requestVerb, requestPostData,
                                         GetAuthenticationScheme(
                                                 (AvailableAuthenticationMethodType)_test.AuthenticationMethodTypeId),
                                         _test.AuthenticationUserName, _test.DecryptPassword(), _test.IsAsync,
                                         _test.DoIgnoreSslErrors, SingleObjectWinHttpJob.GetAuthenticationCertificatesFromTest(_test, Log));

                    // Builds the page metric, following redirects under managed DNS.
                    AssignPageMetric(retVal, connectionData, hostData);
                    // Later API steps add their load time; open-while repeats start at the
                    // accumulated total.
                    if (!isFirstStep && _isEmulatedApi)
                    {
                        if (_isInOpenWhilePrev)
                        {
                            PageMetric.StartTimeMSec = _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec;
                        }
                        AddToEmulatedApiTotalTime(PageMetric.LoadTimeMSecNormalizedFull);
                    }
                }
                else
                {
                    retVal = false;
                    PageMetric = HandleHostConnectionFailure(_transactionUrl, host, hostData, 0);
                    if (_isInOpenWhilePrev)
                    {
                        PageMetric.StartTimeMSec = _primaryBaseSyntheticNodeTestResultsData.TotalTimeMSec;
                    }
                }
                // On success the navigate item is passed and macros are composed from the new
                // page.
                if (retVal)
                {
                    _isInOpenWhile = hasOpenWhile;
                    _transaction.CurrentStep.CurrentItemIndex++;
                    SyntheticNodeCheckUtility.ComposeDynamicMacros(PageMetric, null, _transaction.CurrentStep, metrics, true, false, hasOpenWhile);
                }
            }
            catch (SyntheticTransactionException ex)
            {
                retVal = false;
                _transactionException = ex;

                // An error in the previous step marks the previous page, drops the current step
                // from the list and returns to the previous step and its results.
                if (_transactionException.IsErrorInPreviousStep)
                {
                    if (ex.ErrorCode == WinHttpErrorCode.WinHttp_Transaction_Previous_Step_Assert_Failed)
                    {
                        syntheticNodeEmulatedTestResultsDataPrev.PageMetric.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Transaction_Assert_Failed;
                    }
                    else
                    {
                        syntheticNodeEmulatedTestResultsDataPrev.PageMetric.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Transaction_Previous_Step_Failed;
                    }
                    if (syntheticNodeEmulatedTestResultsDataPrev.TransactionCommandFailure == null)
                    {
                        syntheticNodeEmulatedTestResultsDataPrev.TransactionCommandFailure =
                            ex.TransactionCommandFailure;
                    }
                    syntheticNodeEmulatedTestResultsDataPrev.NextStep = null;
                    _primaryBaseSyntheticNodeTestResultsData = syntheticNodeEmulatedTestResultsDataPrev;
                    _syntheticNodeSingleObjectTestResultsData = syntheticNodeEmulatedTestResultsDataPrev;
                    transactionStepIndex = syntheticNodeEmulatedTestResultsDataPrev.TransactionStepIndex;
                    _transaction.ListSteps.RemoveAt(_transaction.CurrentStepIndex);
                    _transaction.CurrentStepIndex = transactionStepIndex;
                    if (_transaction.CurrentStepIndex == 0)
                    {
                        isFirstStep = true;
                    }
                }
            }
            catch (Exception e)
            {
                if (logger != null)
                {
                    logger.From().Warn(e, "(test_id=" + _test.TestKey + ")");
                }
                retVal = false;
                // Other exceptions are wrapped as Unexpected with the original attached.
                _transactionException = new SyntheticTransactionException(WinHttpErrorCode.Unexpected, "Unknown", e);
            }
            finally
            {
                // Later steps get their name and page data even after a failure, so the error
                // appears in their results.
                if (!isFirstStep)
                {
                    AssignTransactionStepName();
                    PrepareWinHttpData();
                }
            }
            return retVal;
        }

        private void AssignTransactionStepName()
        {
            var data = _syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
            // An existing step name is kept.
            if (string.IsNullOrEmpty(data.StepName) && _currentTransactionStep != null)
            {
                data.StepName = _currentTransactionStep.StepName;
            }
        }

        private bool CheckTransactionStepAssertVerify()
        {
            var step = _currentTransactionStep;
            // No step or no page metric passes.
            if (step == null) return true;

            var metric = PageMetric;
            if (metric == null) return true;

            // Asserts run against the final redirect target's content; null content counts as
            // empty.
            metric = metric.GetFinalMetric();

            bool pass = true;

            string httpResponseContent = metric.HttpResponseContent ?? string.Empty;
            string textTarget;
            bool checkForMatch;
            bool isAssert;
            SyntheticNodeEmulatedTestResultsData emulatedData = _syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
            var count = step.CountItems;
            AssignTransactionStepName();
            for (int i = 0; i < count && pass; i++)
            {
                var item = step[i];
                textTarget = null;
                isAssert = false;
                checkForMatch = false;
                // Lower-cased verb name: starting with "a" means assert, containing "not" means no
                // match is expected; e.g. "verifytextnotpresent" is a verify expecting no match.
                var operationString = item.VerbSelenium.ToString().ToLowerInvariant();
                switch (item.VerbSelenium)
                {
                    case SeleniumVerb.AssertTextPresent:
                    case SeleniumVerb.AssertTextNotPresent:
                    case SeleniumVerb.VerifyTextPresent:
                    case SeleniumVerb.VerifyTextNotPresent:
                        if (item.HasRegexSearchPattern)
                        {
                            isAssert = operationString.StartsWith("a");
                            checkForMatch = !operationString.Contains("not");
                            textTarget = httpResponseContent;
                        }
                        break;
                }

                if (textTarget != null)
                {
                    var match = item.RegexSearchPattern.Match(textTarget);
                    // A mismatch is recorded, and AddAssertOrVerifyFailure decides whether
                    // checking continues.
                    if (!match.Success.Equals(checkForMatch))
                    {
                        pass = SyntheticNodeCheckUtility.AddAssertOrVerifyFailure(emulatedData, item, isAssert);
                    }
                }
            }

            // HTTP response checks run only if text checks passed.
            if (pass)
            {
                pass = SyntheticNodeCheckUtility.CheckTransactionStepAssertVerifyHttpResponse(step, emulatedData, metric);
            }
            return pass;
        }

        private void PrepareMiniHarLog()
        {
            // The HAR log comes from the test; null means no HAR.
            _miniHarLog = _test.MiniHarLogObject;
            _miniHarTransactionStepIndex = 0;

            _rootMiniHarEntry = null;
            bool? allowRedirects = null;
            bool hasHarLog = false;
            if (HasMiniHarLog)
            {
                // HAR replays turn WinHttp redirects and cookies off; more than one step creates
                // an empty transaction so multi-step paths apply.
                allowRedirects = false;
                hasHarLog = true;
                _miniHarLog.Normalize();
                if (_miniHarLog.CountSteps > 1)
                {
                    _transaction = new SyntheticTransaction();
                }
            }

            // Without managed DNS every emulated connection is updated, but only when slot 0's
            // setting differs; null restores WinHttp's default.
            if (!EmulatedWinHttpJobPool.ManagedDns)
            {
                if (_arrayWinHttpConnectionData[0].WinHttpObject.AllowRedirectsOverride != allowRedirects)
                {
                    WinHttp winHttp;
                    for (int index = 0; index < _countConnections; index++)
                    {
                        winHttp = _arrayWinHttpConnectionData[index].WinHttpObject;
                        winHttp.AllowRedirectsOverride = allowRedirects;
                        winHttp.DisableCookies = hasHarLog;
                    }
                }
            }
        }

        private bool PrepareMiniHarEntries(bool checkForRoot)
        {
            bool hasRootError = true;
            _rootMiniHarEntry = null;
            _dictionaryUrls.Clear();
            _listUrls.Clear();
            // The step's URL lists are rebuilt from the current log step; checkForRoot first moves
            // to the next step.
            if (checkForRoot)
            {
                _miniHarTransactionStepIndex++;
                _miniHarLog = _miniHarLog.NextStep;
            }
            Uri uri;
            var miniHarEntries = _miniHarLog.ListEntries;
            MiniHarEntry entry;
            int countEntries = miniHarEntries.Count;
            string url;
            for (int index = 0; index < countEntries; index++)
            {
                entry = miniHarEntries[index];
                url = entry.Url;
                // Entries without an absolute URL are skipped.
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    continue;
                }
                // Entry 0 is the root on the first pass; on later steps it is the root only if
                // marked IsRoot, otherwise every entry is a child.
                if (0 < index || checkForRoot && !entry.IsRoot)
                {
                    // Blocked children are skipped.
                    if (_hasRequestsWithBlock && _test.IsRequestBlocked(url))
                    {
                        continue;
                    }
                    // The child's parent is its Referer header.
                    var parentUrl = GetParentUrl(entry);
                    var data = new ParsedUrlData(url, uri, string.Empty, null, parentUrl, 0);
                    data.AssociatedObject = entry;
                    _listUrls.Add(data);
                }
                else
                {
                    _rootMiniHarEntry = entry;
                }
            }
            // On a new step the stopwatch restarts, results are created and the root entry runs
            // under its parent metric.
            if (checkForRoot)
            {
                RestartStopWatch();
                PrepareResultsData(_miniHarTransactionStepIndex);

                if (_rootMiniHarEntry != null)
                {
                    var parentUrlRoot = GetParentUrl(_rootMiniHarEntry);
                    _rootMetricParent = GetParentMetric(parentUrlRoot);
                    _metricFromMiniHarEntry = RunMiniHarEntryRoot(this, StopWatchSpanMSec, _rootMiniHarEntry, null, 0);
                    PrepareWinHttpData();
                    // Despite its name, hasRootError is true when there was no root to run or the
                    // root ran without error, and callers continue on true.
                    hasRootError = !_metricFromMiniHarEntry.IsErrorAny;
                }
            }

            return hasRootError;
        }

        protected static void AssignMissingRedirectedIPAddresses(SyntheticNodeWaterfallMetric metric)
        {
            SyntheticNodeWaterfallMetric metricNext = metric.MetricRedirect;
            if (metricNext == null)
            {
                return;
            }
            // Along the redirect chain, the first address seen for each host fills later hops to
            // the same host that have none.
            var dictionarySafeAddresses = new Dictionary<string, IPAddress>();
            IPAddress addressNext = metric.Address;
            IPAddress addressSafe;
            string urlNext = addressNext == null ? null : ((BaseWaterfallMetric)metric).UrlCompactObject.Host;
            if (urlNext != null)
            {
                dictionarySafeAddresses[urlNext] = addressNext;
            }
            do
            {
                urlNext = ((BaseWaterfallMetric)metricNext).UrlCompactObject.Host;
                addressNext = metricNext.Address;
                if (urlNext != null)
                {
                    if (dictionarySafeAddresses.TryGetValue(urlNext, out addressSafe))
                    {
                        if (addressNext == null)
                        {
                            metricNext.Address = addressSafe;
                        }
                    }
                    else if (addressNext != null)
                    {
                        dictionarySafeAddresses[urlNext] = addressNext;
                    }
                }
                metricNext = metricNext.MetricRedirect;
            } while (metricNext != null);
        }

        internal static void AdjustUrlForStrictTransportSecurity(ref string url)
        {
            if (!url.StartsWith("https://"))
            {
                int index = url.IndexOf("://");
                if (0 <= index)
                {
                    url = string.Format(CultureInfo.InvariantCulture, "https{0}", url.Substring(index));
                }
                else
                {
                    url = string.Format(CultureInfo.InvariantCulture, "https://{0}", url);
                }
            }
        }
        #endregion

        #region *** Private Members ***

        #region Utility

        internal static string GetAuthenticationCertificatesFromTest(SyntheticNodeTest test, ILogger log = null)
        {
            string fullPathToCertificateRuntime = string.Empty;
            // Tests without certificate data get an empty path.
            if (!test.HasCertificateData)
            {
                return fullPathToCertificateRuntime;
            }
            // Logging falls back to the shared logger.
            if (log == null)
            {
                log = LoggerSingleton.ILog;
            }
            try
            {
                fullPathToCertificateRuntime = test.CertificateFilePath;
                if (!string.IsNullOrEmpty(fullPathToCertificateRuntime) && log != null && log.AllowDebug)
                {
                    log.Debug("NonBrowserJob.GetAuthenticationCertificatesFromTest - using " + fullPathToCertificateRuntime);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the path assigned so far is returned.
                if (log != null)
                {
                    log.Exception(ex);
                }
            }
            return fullPathToCertificateRuntime;
        }

        internal static bool TryGetPreResolve(IList<KeyValuePair<SafeRegex.Regex, string>> listDnsPreparedRegexOverrides,
                                                           string host, out string address)
        {
            address = null;
            // No overrides means no match.
            if (listDnsPreparedRegexOverrides == null)
            {
                return false;
            }
            bool IsOverride = false;
            Match match;
            // The first matching expression in list order wins.
            foreach (var dictionaryDnsPreparedRegexOverride in listDnsPreparedRegexOverrides)
            {
                match = dictionaryDnsPreparedRegexOverride.Key.Match(host);
                if (match.Success)
                {
                    IsOverride = true;
                    // ReSharper disable once PossibleMultipleEnumeration
                    address = dictionaryDnsPreparedRegexOverride.Value;
                    break;
                }
            }
            return IsOverride;
        }

        /// <summary>
        /// Captures the max-age digits, with an optional opening quote.
        /// </summary>
        private static readonly SafeRegex.Regex RegexStrictTransportSecurityMaxAge = new SafeRegex.Regex(@"max-age=""?(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

        #region SingleObject (Non-Emulated)

        private void winHttp_OnPreResolveSingleObject(object sender, WinHttpResolveEventArgs e)
        {
            string host = e.Host;
            KeyValuePair<bool, string> foundData;
            // Each host is resolved once per test; later requests reuse the cache.
            if (!_dictionaryResolves.TryGetValue(host, out foundData))
            {
                string address;
                // An override address is used when a rule matches; otherwise the host is resolved
                // and timed, unless a proxy is in use.
                e.IsOverride = TryGetPreResolve(_listDnsPreparedRegexOverrides, host, out address);
                if (!e.IsOverride && !e.ProxyInUse)
                {
                    _watchResolve.Start();
                    address = WinHttpHostData.GetAddressStringFromHost(host);
                    e.ResolveTime = _watchResolve.Stop(false);
                }
                // A null address is handed to WinHttp as empty, and the null is cached.
                e.IPAddress = address ?? string.Empty;
                _dictionaryResolves.Add(host, new KeyValuePair<bool, string>(e.IsOverride, address));
            }
            else
            {
                // Cached entries carry their override flag and are marked as resolved earlier.
                e.IPAddress = foundData.Value;
                e.IsOverride = foundData.Key;
                e.WasResolvedPreviously = true;
            }
        }

        private void winHttp_OnResolveSingleObject(object sender, WinHttpResolveEventArgs e)
        {
            string host = e.Host;
            string ipAddress = e.IPAddress;
            // Records the address WinHttp resolved when none is cached yet, as a non-override.
            if (!string.IsNullOrEmpty(ipAddress))
            {
                KeyValuePair<bool, string> foundData;
                if (!_dictionaryResolves.TryGetValue(host, out foundData) || string.IsNullOrEmpty(foundData.Value))
                {
                    _dictionaryResolves[host] = new KeyValuePair<bool, string>(false, ipAddress);
                }
            }
        }

        private void winHttp_OnConnectionSingleObject(object sender, WinHttpConnectionEventArgs e)
        {
            var winHttpCurrent = (WinHttp)sender;
            var host = winHttpCurrent.ServerName;
            // Connections are numbered from 1 in the order they open.
            _connectionData.AssignConnectionIndexByHost(host, ++_connectionIndex);
            e.ConnectionIndex = _connectionIndex;
        }

        private void winHttp_OnPreWaitSingleObject(object sender, EventArgs e)
        {
            if (_test == null || !_hasRequestsWithDelay)
                return;
            int waitMSec = 0;
            // Single-object requests only have the test-level delay.
            _test.IsRequestDelayed(null, ref waitMSec);
            if (0 < waitMSec)
            {
                Thread.Sleep(waitMSec);
            }
        }
        #endregion SingleObject (Non-Emulated)
        #endregion *** Event Handlers ***

        #region JobPool (WinHttp)
        internal override WinHttpConnectionData GetNextConnection()
        {
            WinHttpConnectionData connectionData = null;
            // Simple-browser tests always use the one single-object connection.
            if (_currentMonitorType == AvailableMonitorType.TestTypeSimpleBrowser)
            {
                connectionData = _connectionData;
            }
            else
            {
                // Emulated connections come from the array in order; when exhausted, null is
                // returned and callers report a connection failure.
                lock (_lockHostConnections)
                {
                    if (_indexConnectionData < _arrayWinHttpConnectionData.Length)
                    {
                        connectionData = _arrayWinHttpConnectionData[_indexConnectionData++];
                    }
                }
                if (connectionData != null)
                {
                    SetConnectionInUse(connectionData);
                }
            }
            return connectionData;
        }

        internal override bool GetHostData(string host, out WinHttpHostData hostData)
        {
            bool retVal = false;
            // Simple-browser tests create host data on demand without a cap.
            if (_currentMonitorType == AvailableMonitorType.TestTypeSimpleBrowser)
            {
                retVal = _dictionaryHosts.TryGetValue(host, out hostData);
                if (!retVal)
                {
                    hostData = new WinHttpHostData(this, false);
                    hostData.Host = host;
                    _dictionaryHosts.Add(host, hostData);
                    retVal = true;
                }
            }
            else
            {
                // Emulated hosts take the next free slot; when slots run out, false is returned.
                lock (_lockUrls)
                {
                    retVal = _dictionaryHosts.TryGetValue(host, out hostData);
                    if (!retVal && _indexHostData < _arrayWinHttpHostData.Length)
                    {
                        hostData = _arrayWinHttpHostData[_indexHostData++];
                        hostData.Host = host;
                        _dictionaryHosts.Add(host, hostData);
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        internal override bool HandleManagedRedirection(SyntheticNodeWaterfallMetric metricParent, WinHttpConnectionData connectionData, WinHttpHostData hostData, SyntheticNodeTest test, int startTimeOffsetMSec, bool isRootRequest)
        {
            var winHttpParent = connectionData.WinHttpObject;
            var userAgentHeader = winHttpParent.GetRequestHeader("User-Agent:");

            // GetRequestHeader returns the full line, so the 5 characters of "Host:" are cut.
            string hostParent = winHttpParent.GetRequestHeader("Host:");
            if (!string.IsNullOrEmpty(hostParent))
            {
                hostParent = hostParent.Substring(5).Trim();
            }

            // The host's HSTS state is updated before redirects are followed.
            HandleStrictTransportSecurity(winHttpParent, hostData);

            return HandleManagedRedirectionPrivate(metricParent, connectionData, test, hostParent, userAgentHeader, startTimeOffsetMSec, isRootRequest);
        }

        internal override SyntheticNodeWaterfallMetric HandleHostConnectionFailure(string url, string host, WinHttpHostData hostData, int startTimeOffsetMSec)
        {
            SyntheticNodeWaterfallMetric metric = base.HandleHostConnectionFailure(url, host, hostData, startTimeOffsetMSec);
            // A host with no host data marks the first page with a host name resolution error.
            if (host != null && hostData == null)
            {
                _syntheticNodeSingleObjectTestResultsDataFirst.PageMetric.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_HostNameResolution;
            }
            return metric;
        }
        #endregion JobPool (WinHttp)
        #endregion *** Private Members ***


        #region Initialization Methods

        /// <summary>
        /// Gets the maximum number of seconds allotted for the currently instantiated test.
        /// </summary>
        /// <returns>
        /// The maximum test time in seconds.
        /// </returns>
        private int GetMaxTestTimeSec()
        {
            // The per-step limit replaces the test limit for transactional tests.
            _maxStepTimeSec = SyntheticNodeUtility.GetMaxTestTimeSec(_test);
            if (_test != null && _test.IsTransactionalTest)
            {
                _maxStepTimeSec = SyntheticNodeUtility.GetMaxTransactionStepTimeSec(_test);
            }
            // The transaction limit starts out as the step limit, in milliseconds. RunWinHttp later
            // sets it in milliseconds.
            _maxTransactionTimeMSec = _maxStepTimeSec * 1000;
            // Also reloads _maxStepTimeSec and _maxTransactionTimeMSec each time it is called.
            return _maxStepTimeSec;
        }

        private void PrepareConnections(int maxUrlTimeSec)
        {
            // Read per test, so a configuration change applies on the next test.
            _ignoreFileSizeLimits = SyntheticNodeConfigurationJob.IsEnabledForIgnoreFileSizeLimits;
            _connectionIndex = 0;
            // Connections are fully cleared and get the per-URL time limit; the array is skipped
            // for simple-browser tests.
            if (_connectionData != null)
            {
                _connectionData.Clear(true);
                _connectionData.SetWinHttpOverrides(maxUrlTimeSec, _ignoreFileSizeLimits);
            }
            if (_currentMonitorType != AvailableMonitorType.TestTypeSimpleBrowser)
            {
                for (int connectionCounter = 0; connectionCounter < _countConnections; connectionCounter++)
                {
                    var connectionData = _arrayWinHttpConnectionData[connectionCounter];
                    connectionData.Clear(true);
                    connectionData.SetWinHttpOverrides(maxUrlTimeSec, _ignoreFileSizeLimits);
                }
            }
        }

        private void PrepareHosts()
        {
            // Host slots are cleared only for emulated tests.
            _dictionaryHosts.Clear();
            if (_currentMonitorType != AvailableMonitorType.TestTypeSimpleBrowser)
            {
                for (int hostCounter = 0; hostCounter < _countHosts; hostCounter++)
                {
                    _arrayWinHttpHostData[hostCounter].Clear();
                }
            }
        }

        private void ClearResolves()
        {
            _dictionaryResolves.Clear();
            // Overrides are dropped too, so PrepareRequestHeaders must reload them before
            // requests.
            _listDnsPreparedRegexOverrides = null;
        }

        private MiniHarEntry GetRootMiniHarEntry()
        {
            return _rootMiniHarEntry;
        }

        private void PrepareRequestHeaders()
        {
            // Loads child-host header patterns, DNS overrides and block/delay flags that the
            // handlers read.
            _test.PopulateChildHostPatternRequestHeaders();
            _listDnsPreparedRegexOverrides = _test.DnsPreparedRegexOverrides;
            _hasRequestsWithBlock = _test.HasRequestsWithBlock;
            _hasRequestsWithDelay = _test.HasRequestsWithDelay;
        }

        #endregion
        private SyntheticNodeWaterfallMetric PrepareWinHttpData()
        {
            SyntheticNodeWaterfallMetric metricPage = null;
            // Simple-browser tests always take the page metric.
            if (_currentMonitorType == AvailableMonitorType.TestTypeSimpleBrowser)
            {
                metricPage = PrepareWinHttpDataInner();
            }
            else
            {
                // Without an exception, API tests need a URL and a non-repeat step; a repeating
                // open-while step adds its page to the waterfall as an extra entry.
                if (_transactionException == null)
                {
                    if (!_isEmulatedApi || !_isInOpenWhilePrev)
                    {
                        if (!_isEmulatedApi || _transactionUrl != null)
                        {
                            metricPage = PrepareWinHttpDataInner();
                        }
                    }
                    else
                    {
                        if (_isInOpenWhile)
                        {
                            metricPage = PageMetric;
                            AssignMissingRedirectedIPAddresses(metricPage);
                            BaseSyntheticNodeTestResultsData.CheckMetricResponseCodeFailure(_test, metricPage);
                            SyntheticNodeEmulatedTestResultsData emulatedData = _syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
                            AddToEmulatedWaterfall(emulatedData, false, metricPage);
                        }
                    }
                }
                else
                {
                    // With an exception the page metric takes the step URL and, unless the error
                    // belongs to the previous step, the exception's code and command.
                    var emulatedData = _primaryBaseSyntheticNodeTestResultsData as SyntheticNodeEmulatedTestResultsData;
                    if (emulatedData != null)
                    {
                        metricPage = emulatedData.PageMetric;
                        metricPage.Name = _transactionUrl;
                        if (!_transactionException.IsErrorInPreviousStep)
                        {
                            metricPage.ErrorCode = (ushort)_transactionException.ErrorCode;
                            if (emulatedData.TransactionCommandFailure == null)
                            {
                                emulatedData.TransactionCommandFailure =
                                    _transactionException.TransactionCommandFailure;
                            }
                        }
                    }
                }
                // Each page metric is linked to the step parent and numbered.
                if (metricPage != null)
                {
                    metricPage.MetricParent = _rootMetricParent;
                    metricPage.WaterfallIndex = _waterfallIndex++;
                }
            }
            return metricPage;
        }

        private SyntheticNodeWaterfallMetric PrepareWinHttpDataInner()
        {
            SyntheticNodeWaterfallMetric metricPage = null;
            // HTML content tests have no page request.
            if (!_test.IsHtmlContentTest && _syntheticNodeSingleObjectTestResultsData != null)
            {
                // The HAR root metric wins over the page metric, then the existing metric.
                metricPage = _metricFromMiniHarEntry ?? _pageMetric;
                if (metricPage != null)
                {
                    _syntheticNodeSingleObjectTestResultsData.PageMetric = metricPage;
                }
                else
                {
                    metricPage = _syntheticNodeSingleObjectTestResultsData.PageMetric;
                }

                //  OnSuccess, capture certain metrics that are not carried forth by a redirect, though they pertain to the same properly executed transaction.
                AssignMissingRedirectedIPAddresses(metricPage);

                // Blocked time moves to page level: the normalized value is kept, the metric's own
                // is zeroed and its start time adjusted.
                _pageBlockedTimeMSec = metricPage.BlockedTimeMSecNormalized;
                metricPage.BlockedTimeMSec = 0;
                metricPage.DecrementBlockedTimeFromStartTime(_pageBlockedTimeMSec);
                // The response code is checked for failure after the adjustment.
                _syntheticNodeSingleObjectTestResultsData.CheckPageMetricResponseCodeFailure(_test);
            }
            return metricPage;
        }

        private WinHttpConnectionData GetConnectionFromHost(WinHttpHostData hostData)
        {
            WinHttpConnectionData connectionData;
            if (_currentMonitorType == AvailableMonitorType.TestTypeSimpleBrowser)
            {
                _connectionData.HostData = hostData;
                connectionData = _connectionData;
            }
            else
            {
                connectionData = hostData.GetConnection();
            }
            return connectionData;
        }

        private void AssignPageMetric(bool isOk, WinHttpConnectionData connectionData, WinHttpHostData hostData)
        {
            var stopWatchSpanMSec = StopWatchSpanMSec;
            var winHttp = connectionData.WinHttpObject;
            // Page metrics start at offset 0.
            _pageMetric = GetMetricFromWinHttp(winHttp, 0, _test);
            connectionData.Update(winHttp, _pageMetric);
            // Under managed DNS a successful request follows its redirects, which release
            // connections; otherwise the connection is released now.
            if (isOk && EmulatedWinHttpJobPool.ManagedDns)
            {
                isOk = HandleManagedRedirection(_pageMetric, connectionData, hostData, _test, stopWatchSpanMSec, true);
            }
            else
            {
                connectionData.ReleaseConnection();
            }
            // Response content is built from the binary body.
            _pageMetric.UpdateHttpResponseContentFromBinary(true);
        }

        private void HandleStrictTransportSecurity(WinHttp winHttp, WinHttpHostData hostData)
        {
            string sts = winHttp.GetResponseHeader("Strict-Transport-Security:");
            if (!string.IsNullOrEmpty(sts))
            {
                // Cuts the 26 characters of "Strict-Transport-Security:" before matching.
                sts = sts.Substring(26).Trim();
                Match match = RegexStrictTransportSecurityMaxAge.Match(sts);
                int age;
                // max-age above 0 enables HTTPS upgrades; 0 disables them.
                if (match.Success && int.TryParse(match.Groups[1].ToString(), out age))
                {
                    hostData.UseStrictTransportSecurity = (0 < age);
                }
            }
        }

        private bool HandleManagedRedirectionPrivate(SyntheticNodeWaterfallMetric metricParent, WinHttpConnectionData connectionDataParent, SyntheticNodeTest test, string hostParent, string userAgentHeader, int startTimeOffsetMSec, bool isRootRequest)
        {
            var winHttpParent = connectionDataParent.WinHttpObject;
            var redirectedUrl = winHttpParent.RedirectLocation;

            if (Log != null && Log.AllowDebug)
            {
                Log.Debug("NonBrowserMonitorJob.HandleManagedRedirectionPrivate - WinHttpParent HttpMethod = " + winHttpParent.HttpMethodString + ", " + winHttpParent);
            }

            // No redirect or a test that ignores redirects ends the chain successfully.
            if (string.IsNullOrEmpty(redirectedUrl) || test.DoIgnoreRedirections)
            {
                connectionDataParent.ReleaseConnection();
                return true;
            }
            bool retVal = true;
            // Each hop recurses until WinHttp.MaxRedirects; past that the parent gets a Redirect
            // error.
            if (metricParent.RedirectLevel < WinHttp.MaxRedirects)
            {
                Uri uri;

                int totalTimeMSecParent = metricParent.TotalTimeMSec;
                // Redirection lag is clamped to 0..MaxRedirectionLagMSec; e.g. parent total 800
                // and offset 1000 give lag 200 if allowed and latency 1000.
                int redirectionLagMSec = Math.Max(0, Math.Min(EmulatedWinHttpJobPool.MaxRedirectionLagMSec, startTimeOffsetMSec - totalTimeMSecParent));
                int latencyMSec = totalTimeMSecParent + redirectionLagMSec;
                startTimeOffsetMSec = Math.Max(startTimeOffsetMSec, totalTimeMSecParent);

                // A relative location is resolved against the parent URL.
                if (!Uri.TryCreate(redirectedUrl, UriKind.Absolute, out uri))
                {
                    redirectedUrl = UrlUtility.ConvertRelativeToAbsoluteUrl(winHttpParent.Url, redirectedUrl);
                    Uri.TryCreate(redirectedUrl, UriKind.Absolute, out uri);
                }

                if (uri != null)
                {
                    // Port override applied; OriginalString keeps the URL text as given.
                    uri = UrlUtility.ApplyRedirectionUrlPortOverride(winHttpParent.Url, uri);
                    redirectedUrl = uri.OriginalString; //  ftp: uri.AbsoluteUri gets messed up by AbsoluteUri encoding
                }

                string host = uri != null ? uri.Host : null;
                bool removeHostHeader;
                // The test may rewrite host and URL for its header rules.
                string headers = test.GetRequestHeadersStringAndUrl(ref host, ref redirectedUrl,
                    out removeHostHeader);
                int winHttpChildExecutionTimeMSec = 0;
                WinHttpHostData hostData = null;
                WinHttpConnectionData connectionData = null;
                if (host != null && GetHostData(host, out hostData))
                {
                    // A new host releases the parent, copies ancestor cookies, builds headers and
                    // takes a connection; for non-root requests the wait counts as blocked.
                    if (!string.Equals(host, hostParent, StringComparison.OrdinalIgnoreCase))
                    {
                        connectionDataParent.ReleaseConnection();
                        ApplyCookiesFromParents(
                             hostParent, hostData, connectionDataParent.HostData,
                            metricParent);

                        headers = EmulatedWinHttpJob.GetRequestHeaders(headers, redirectedUrl,
                                                                       null, hostData, userAgentHeader, null);
                        var stopWatchSpanPreMSec = StopWatchSpanMSec;
                        connectionData = GetConnectionFromHost(hostData);
                        if (!isRootRequest)
                        {
                            winHttpChildExecutionTimeMSec = StopWatchSpanMSec - stopWatchSpanPreMSec;
                        }
                    }
                    else
                    {
                        // The same host reuses the parent connection.
                        headers = EmulatedWinHttpJob.GetRequestHeaders(headers, redirectedUrl,
                                                                       null, hostData, userAgentHeader, null);
                        connectionData = connectionDataParent;
                    }
                }

                SyntheticNodeWaterfallMetric metric;
                if (connectionData != null)
                {
                    var winHttpChild = connectionData.WinHttpObject;

                    if (Log != null && Log.AllowDebug)
                    {
                        Log.Debug("NonBrowserMonitorJob.HandleManagedRedirectionPrivate - WinHttp HttpMethod = " + winHttpChild.HttpMethodString + ", " + winHttpChild);
                    }
                    // HSTS hosts are upgraded to https.
                    if (hostData.UseStrictTransportSecurity)
                    {
                        AdjustUrlForStrictTransportSecurity(ref redirectedUrl);
                    }
                    // The hop repeats the parent's method and post data.
                    retVal = winHttpChild.Run(redirectedUrl, headers, winHttpParent.HttpMethodString, winHttpParent.PostData,
                        GetAuthenticationScheme((AvailableAuthenticationMethodType)_test.AuthenticationMethodTypeId),
                        test.AuthenticationUserName, test.DecryptPassword(), test.IsAsync, test.DoIgnoreSslErrors,
                        GetAuthenticationCertificatesFromTest(_test, Log));
                    // Step expiry can fail a hop.
                    retVal = retVal && CheckStepExpiration(winHttpChild);
                    metric = GetMetricFromWinHttp(winHttpChild, latencyMSec,
                                                  test);
                    connectionData.Update(winHttpChild, metric);
                    if (!retVal)
                    {
                        connectionData.ReleaseConnection();
                    }
                }
                else
                {
                    // No connection gives a failure metric and releases the parent.
                    retVal = false;
                    metric = HandleHostConnectionFailure(redirectedUrl, host, hostData, latencyMSec);
                    connectionDataParent.ReleaseConnection();
                }
                if (0 < winHttpChildExecutionTimeMSec)
                {
                    metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(metric.BlockedTimeMSec, winHttpChildExecutionTimeMSec);
                }
                // The hop is linked under its parent one level deeper.
                metric.MetricParent = metricParent;
                metric.RedirectLevel = (byte)(metricParent.RedirectLevel + 1);
                metricParent.MetricRedirect = metric;

                if (retVal)
                {
                    // Successful hops continue from the current stopwatch.
                    retVal = HandleManagedRedirectionPrivate(metric, connectionData, test, host, userAgentHeader,
                        StopWatchSpanMSec, isRootRequest);
                }
            }
            else
            {
                retVal = false;
                metricParent.ErrorCode = (ushort)WinHttpErrorCode.WinHttp_Response_Redirect;
                connectionDataParent.ReleaseConnection();
            }

            return retVal;
        }

        private void ApplyCookiesFromParents(string hostParent, WinHttpHostData hostData,
            WinHttpHostData hostDataParent,
            SyntheticNodeWaterfallMetric metricParent)
        {
            // Tracks hosts already applied so each ancestor's cookies are copied once.
            var dictionaryApplied = new Dictionary<string, bool>();
            if (hostParent != null)
            {
                dictionaryApplied.Add(hostParent, true);
            }
            // Copies cookies from the nearest parent host, then walks up the metric parents to the
            // next host not yet applied that has host data.
            while (hostDataParent != null)
            {
                hostData.AddCookiesFromAnotherHost(hostDataParent);
                hostDataParent = null;
                metricParent = metricParent.MetricParent;
                while (metricParent != null)
                {
                    hostParent = metricParent.Host;
                    if (!dictionaryApplied.ContainsKey(hostParent) && GetHostData(hostParent, out hostDataParent))
                    {
                        dictionaryApplied.Add(hostParent, true);
                        break;
                    }
                    metricParent = metricParent.MetricParent;
                }
            }
        }

        private bool RunWinHttp()
        {
            bool isOk = true;
            // Resets per-test flags before setting anything up.
            _isEmulatedApi = false;

            // Order matters: HAR is loaded and its entries listed before connections and hosts are
            // reset and resolves cleared.
            ClearTransaction();
            PrepareMiniHarLog();
            if (HasMiniHarLog)
            {
                PrepareMiniHarEntries(false);
            }

            // The step limit also becomes each connection's per-URL limit.
            PrepareConnections(GetMaxTestTimeSec());
            PrepareHosts();
            ClearResolves();

            ResetCurrentStepPerformanceCounter();
            _hasRequestsWithBlock = false;
            _hasRequestsWithDelay = false;

            // Per-test containers and page metrics start empty.
            _dictionaryCaptureFileData.Clear();
            _metricFromMiniHarEntry = null;
            _pageMetric = null; //simple browser only
            var entry = GetRootMiniHarEntry(); //emulated only
            try
            {
                // Single-URL tests and HAR roots run their root request here.
                if (_test.IsSingleUrlTest || entry != null)
                {
                    PrepareRequestHeaders();
                    // Without HAR the test's URL, root headers and post data are used.
                    if (entry == null)
                    {
                        string url = _test.Url;
                        string host = UrlUtility.GetHostFromUrl(url);
                        string headers = _test.GetRequestHeadersStringAndUrlForRoot(ref url, false);
                        string postData = _test.GetRequestPostDataViaHeaders(headers);
                        byte[] postDataBytes = !string.IsNullOrEmpty(postData)
                                                   ? _test.GetRequestPostDataBytes(postData, Log, false)
                                                   : null;
                        WinHttpHostData hostData = null;
                        WinHttpConnectionData connectionData = null;
                        if (host != null && GetHostData(host, out hostData))
                        {
                            connectionData = GetConnectionFromHost(hostData);
                        }
                        if (connectionData != null)
                        {
                            var winHttp = connectionData.WinHttpObject;
                            // HSTS hosts are upgraded to https.
                            if (hostData.UseStrictTransportSecurity)
                            {
                                AdjustUrlForStrictTransportSecurity(ref url);
                            }
                            // The request uses the test's HTTP method.
                            isOk = winHttp.Run(url, headers, _test.HttpMethodTypeString,
                                postDataBytes,
                                GetAuthenticationScheme(
                                        (AvailableAuthenticationMethodType)_test.AuthenticationMethodTypeId),
                                _test.AuthenticationUserName, _test.DecryptPassword(), _test.IsAsync,
                                _test.DoIgnoreSslErrors, GetAuthenticationCertificatesFromTest(_test, Log));
                            AssignPageMetric(isOk, connectionData, hostData);
                        }
                        else
                        {
                            isOk = false;
                            _pageMetric = HandleHostConnectionFailure(url, host, hostData, 0);
                        }
                    }
                    else
                    {
                        // HAR roots run through RunMiniHarEntryRoot.
                        _metricFromMiniHarEntry = EmulatedWinHttpJob.RunMiniHarEntryRoot(this, 0, entry, null, 0);
                        isOk = !_metricFromMiniHarEntry.IsErrorAny;
                    }
                }
                else if (!_test.IsTransactionalTestWithRequestPostData)
                {
                    PrepareRequestHeaders();
                }
            }
            catch (Exception ex)
            {
                if (Log != null)
                {
                    Log.Exception(ex);
                }
                // Any exception fails the run after logging.
                isOk = false;
            }

            // Non-browser web types with a script and no transaction yet parse it and navigate the
            // first step.
            if (isOk && _currentMonitorType != AvailableMonitorType.TestTypeSimpleBrowser)
            {
                if (_test.IsTransactionalTest && _transaction == null)
                {
                    // Macros are applied to the test outside test mode.
                    if (!IsInTestMode)
                    {
                        _test.ApplyMacros(_startTimeUtc, 0, true);
                    }

                    try
                    {
                        _transaction =
                            SyntheticTransactionUtility.Parse(
                                _test.RequestPostData,
                                _currentMonitorType);
                        // Only WebTransaction tests are API style.
                        _isEmulatedApi = _currentMonitorType == AvailableMonitorType.TestTypeWebTransaction;
                        // Limit is the larger of the step limit and steps × test limit, in ms;
                        // e.g. max(30, 4 × 60) × 1000 = 240000.
                        _maxTransactionTimeMSec = Math.Max(_maxStepTimeSec, _transaction.CountSteps * SyntheticNodeUtility.GetMaxTestTimeSec(_test)) * 1000;
                        isOk = NavigateTransactionStep();
                    }
                    catch (SyntheticTransactionException ex)
                    {
                        isOk = false;
                        _transactionException = ex;
                    }
                }
            }
            return isOk;
        }
    }
    #endregion
}
