using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Services.TestEng.Legacy.BusinessObjects;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Agent.Foundation.Policy;
using AvailableMonitorTypeFlags = MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags;
using AvailableMonitorType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorType;
using TestInfo = MivoRia.Agent.Monitor.Domain.Entities.TestInfo;
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Web;

using SyntheticNodeUtility = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeUtility;
using SyntheticNodeCheckUtility = MivoRia.Hawk.Synthetic.Library.SyntheticNodeCheckUtility;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Implements the ITestResultProcessor interface.
    /// </summary>
    internal class TestResultProcessor : ITestResultProcessor
    {
        /// <summary>
        /// Keys written into the envelope's ContextSettings by UpdateTestExecutionStats. Each is
        /// added with Add, so a key can appear only once per envelope.
        /// </summary>
        public const string MonitorTypeContextKey = "TestResultsProcessor::MonitorType";
        public const string TestTimeContextKey = "TestResultsProcessor::TestTime";
        public const string HasFailureContextKey = "TestResultsProcessor::HasFailure";
        public const string HasPageFailureContextKey = "TestResultsProcessor::HasPageFailure";

        /// <summary>
        /// Keys looked up in a monitor result's OtherData. The presence of the child-type key alone
        /// is what marks a result as a child result.
        /// </summary>
        private const string ContextKeyChildTestType = "Child-Test-Type";
        private const string ContextKeyIsDebugOnErrorTest = "Is-Debug-on-Error-Test";
        private const string ContextKeyIsDebugOnErrorChildTest = "Is-Debug-on-Error-Child-Test";
        private const string VerifyOnErrorActualRuntimeString = "Verify-On-Error-Actual-Runtime";

        /// <summary>
        /// The "o" round-trip format, used only to log the test begin time with full precision and
        /// its DateTime kind.
        /// </summary>
        private const string RoundTripDateTimeFormat = "o";
        /// <summary>
        /// Hours, minutes, seconds and milliseconds packed into nine digits. For example,
        /// 13:45:07.123 becomes "134507123". The largest value, 235959999, still fits in an int.
        /// </summary>
        private const string TimeFormat = "HHmmssfff";

        /// <summary>
        /// A Wifi child result carrying this error code is not mapped and is logged as "No WiFi
        /// adapter."
        /// </summary>
        private const int NoWifiAdapterErrorCode = 3;

        #region Properties

        /// <summary>
        /// Orders the test's monitor type flags. DoTestEngResultsProcessing uses only the first
        /// flag it returns.
        /// </summary>
        protected virtual ITestMonitorTypePrioritizerBo TestMonitorTypePrioritizerBo { get; }
        /// <summary>
        /// Passed to ProxySettingsFactory.Create when a webhook needs proxy settings.
        /// </summary>
        protected virtual IProxyConfigPolicy ProxyConfigPolicy { get; }

        protected virtual IProxySettingsFactory ProxySettingsFactory { get; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The dependencies are stored as given, with no null checks. A null here surfaces only
        /// when the corresponding property is first used.
        /// </summary>
        public TestResultProcessor(
            IProxySettingsFactory proxySettingsFactory,
            IProxyConfigPolicy proxyConfigPolicy,
            ITestMonitorTypePrioritizerBo testMonitorTypePrioritizerBo)

        {
            // Only SetProxyForWebhook uses the two proxy dependencies.
            ProxySettingsFactory = proxySettingsFactory;
            ProxyConfigPolicy = proxyConfigPolicy;
            TestMonitorTypePrioritizerBo = testMonitorTypePrioritizerBo;
        }

        #endregion Constructor

        #region Public Methods

        /// <inheritdoc />
        public Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> DoTestEngResultsProcessing(
            ITestEnvelope testEnvelope,
            TestInfo testInfo,
            ILogger log)
        {
            // The envelope, its TestResults and the TestInfo are checked before anything else
            // runs, so these three throw instead of being logged and swallowed.
            if (testEnvelope == null)
                throw new ArgumentNullException(nameof(testEnvelope));

            var testResults = testEnvelope.TestResults;

            if (testResults == null)
                throw new ArgumentNullException(nameof(testResults));

            if (testInfo == null)
                throw new ArgumentNullException(nameof(testInfo));

            // Builds the singleton time conversion provider from this test's UTC time base and
            // frequency. It is done before dispatch so that it is in place whenever the handlers
            // run.
            TemporaryManualContainerSingleton.Instance.CreateAgent20TimeConversionProvider(
                testInfo.TimingProviderUtcTimeBase, testInfo.TimingProviderFrequency);
            Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> tupleResult = null;
            // The raw bit value can combine several flags. Only the prioritizer's first pick
            // selects the handler, while the handlers re-examine the full flag set themselves.
            var monitorTypeFlags = (AvailableMonitorTypeFlags)testInfo.AvailableMonitorTypeBitFlagValue;

            // Everything inside this try is best effort. Any exception is logged and the method
            // returns null, so callers must treat a null tuple as dropped results.
            try
            {
                // First throws when the prioritizer returns no types. That exception lands in the
                // general catch below and the results are dropped.
                var monitorTypeFlag = TestMonitorTypePrioritizerBo
                    .GetPrioritizedMonitorTypes(monitorTypeFlags)
                    .First();
                // Simple, Grpc, Sip, WebSocket and Sap go to HandleSingleObjectResultsProcessing,
                // and every other listed flag goes to HandleTestsResultsProcessing. A flag missing
                // from HandleTestEngResults, for example Wifi as a primary type, makes the indexer
                // throw KeyNotFoundException, which is caught and logged here.
                tupleResult = HandleTestEngResults[monitorTypeFlag](
                    testInfo,
                    testResults,
                    log);
                // Runs only after a handler returns without throwing. A second call for the same
                // envelope throws in the Add calls and is then caught and logged like any other
                // failure.
                UpdateTestExecutionStats(tupleResult.Item1, testEnvelope);
            }
            catch (RegexMatchTimeoutException rgxEx)
            {
                log?.From().Error(
                    rgxEx,
                    $"Regex match timeout after {rgxEx.MatchTimeout.TotalMilliseconds}ms while matching on pattern `{rgxEx.Pattern}`, " +
                    $"for test-id={testInfo.TestId}. Dropping the test results.");
            }
            catch (Exception ex)
            {
                // The flags value is formatted twice, once as its enum text and once through {1:X}
                // as hexadecimal, so combined flags can still be read from the log.
                log?.From().Error(
                    ex,
                    "Error with Harmony test results processing, test-id={0}, monitor-flags={1} (0x{1:X}). Dropping the test results.",
                    testInfo.TestId,
                    monitorTypeFlags);
            }

            // This is null after any caught exception and the handler's tuple otherwise.
            return tupleResult;
        }

        /// <inheritdoc />
        public void DoTestEngEndTestProcessingAndQueuing(Results results,
            SortedDictionary<byte, CaptureFileData> captureDataDict, SyntheticNodeTest test)
        {
            // Only results is validated. test is dereferenced immediately afterwards, in the
            // LogTestEnd arguments.
            if (results == null)
                throw new ArgumentNullException(nameof(results));

            // Uses the container's logger rather than a caller-supplied one, which the private
            // helpers in this class also do.
            var log = TemporaryManualContainerSingleton.Instance.Log;

            // The monitor type name in the end-of-test log line is derived from the test's bit
            // flags, not from test.MonitorTypeId, which the alert path below uses.
            SyntheticNodeTestLoggingExtensions.LogTestEnd(
                test,
                log,
                results,
                TimeIntervalMetricJob.Instance,
                SyntheticNodeUtility.GetMonitorTypeEfficientName(
                    SyntheticNodeUtility.GetMonitorTypeFromMonitorTypeBitFlags(test.MonitorTypeBitFlags, false)));

            // A missing webhook pool throws before any queuing or alert work happens.
            var webhookQueue = WebhookTestQueueJobPool.Instance
                ?? throw new InvalidOperationException("The 'WebhookTestQueueJobPool' has not been instantiated.");

            // SetProxyForWebhook returns true only when the test has a real-time post URL, and it
            // installs any proxy override before the test is queued.
            if (SetProxyForWebhook(test, log))
                webhookQueue.Enqueue(test);

            // Content-zone host checks run only for emulated and single-object primary data. Any
            // other results type skips them.
            if (results.PrimaryBaseSyntheticNodeTestResults is SyntheticNodeEmulatedTestResultsData emulatedResults)
                SyntheticNodeCheckUtility.CheckContentZonesHostCollectionsData(emulatedResults, test, false, log);
            else if (results.PrimaryBaseSyntheticNodeTestResults is SyntheticNodeSingleObjectTestResultsData singleObjectResults)
                SyntheticNodeCheckUtility.CheckContentZonesHostCollectionsData(singleObjectResults, test, false, log);

            // The DNS types (Dns, RecursiveDns, DnsTrace) take their own alert path. That path
            // decides whether to enqueue to the log server and tolerates a missing pool, whereas
            // the other branch always enqueues and throws when the pool is absent.
            if (IsDnsTest((AvailableMonitorType)test.MonitorTypeId))
            {
                CheckAlertsForHarmonyDnsTest(results, test, log);
            }
            else
            {
                // The three true arguments are passed unchanged to the shared check utility.
                SyntheticNodeCheckUtility.CheckAlerts(results, test, true, true, true, log);

                var logServerQueue = LogServerResponseQueueJobPool.Instance
                    ?? throw new InvalidOperationException("The 'LogServerResponseQueueJobPool' has not been instantiated.");
                logServerQueue.Enqueue(results);
            }

            // Capture upload runs last on both branches, after alerts and queuing.
            SyntheticNodeCheckUtility.UploadCaptureData(captureDataDict);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Reads the test begin time that the engine stores as a DateTime.ToBinary value in text
        /// form. It stores the negated HHmmssfff number in NodeProcessingTimeMSec. If the key is
        /// missing or the text does not parse, the field is left unchanged.
        /// </summary>
        private static void AssignTemporaryNodeTestTimeFromTestStartTime(
            ITestResults testResults, Results results, long testId, ILogger log)
        {
            // NumberStyles.None accepts digits only, with no sign or whitespace. A negative binary
            // value, such as one carrying a local-time kind bit, fails to parse and is skipped.
            if (testResults.OtherData.TryGetValue("common.results.test-begin.datetime", out string testBeginTime)
                && long.TryParse(testBeginTime, NumberStyles.None, CultureInfo.InvariantCulture, out long testBeginTicks))
            {
                var testBeginDateTime = DateTime.FromBinary(testBeginTicks);
                log?.From().Info($"NODE TEST TIME-BEGIN: id={testId}, beginTime={testBeginDateTime.ToString(RoundTripDateTimeFormat)}");
                // Worked example: a begin time of 09:05:02.040 gives "090502040", which becomes
                // 90502040 and is then stored as -90502040.
                var startDateTimeAsInt = ConvertStartDateTimeToInt(testBeginDateTime);
                results.PrimaryBaseSyntheticNodeTestResults.NodeProcessingTimeMSec = -startDateTimeAsInt;
            }
        }

        /// <summary>
        /// Alert check applied directly to the primary results data, using the test's
        /// MonitorTypeId. Both out values are discarded.
        /// </summary>
        private static void CheckAlerts(
            Results results,
            SyntheticNodeTest test)
        {
            var monitorType = (AvailableMonitorType)test.MonitorTypeId;
            var primarySyntheticNodeResults = results.PrimaryBaseSyntheticNodeTestResults;
            primarySyntheticNodeResults.CheckAlerts(
                test, monitorType, 0, true, true, out _, out _);
        }

        /// <summary>
        /// Alert handling for the DNS types. It also decides whether the results go to the log
        /// server queue, because the caller's DNS branch does not enqueue them itself.
        /// </summary>
        private static bool CheckAlertsForHarmonyDnsTest(
            Results results,
            SyntheticNodeTest test, ILogger log)
        {
            // A direct cast: primary data of another type throws InvalidCastException, while null
            // primary data passes through as null to the check below.
            var dnsTestResults =
                (SyntheticNodeDnsTraceTestResultsData)results.PrimaryBaseSyntheticNodeTestResults;

            var dnsTrace = dnsTestResults?.DnsTrace;

            // Without a DNS trace, neither alerts nor log server queuing happen for this test.
            if (dnsTrace == null)
                return false;

            var monitorType = (AvailableMonitorType)test.MonitorTypeId;

            // Debug-on-error handling applies only to monitor types listed in the policy's
            // migrated list.
            var isDebugOnErrorEnabled =
                TemporaryManualContainerSingleton.Instance.SyntheticNodeCheckUtilityPolicy.
                    DebugOnErrorMigratedMonitorList.Contains(monitorType);

            CheckAlerts(results, test);

            // Either a DNS failure or a timeout counts as a failure for the debug-on-error
            // decision.
            var hasFailure = dnsTestResults.HasDnsFailure || dnsTestResults.HasTimeoutFailure;
            var hasDebugOnError = test.DoDebugOnError & hasFailure;

            // Queued unless debug-on-error was requested, a failure occurred and the type is
            // migrated. For example, DoDebugOnError true, a timeout failure and Dns in the list
            // means no queuing here, while the same case with Dns absent from the list is queued.
            // The ?. skips queuing silently when the pool does not exist.
            if (!hasDebugOnError || !isDebugOnErrorEnabled)
                LogServerResponseQueueJobPool.Instance?.Enqueue(results);

            return false;
        }


        /// <summary>
        /// Formats with the invariant culture so the string is always the nine HHmmssfff digits. It
        /// returns -1 when that text fails to parse.
        /// </summary>
        private static int ConvertStartDateTimeToInt(DateTime testBeginTime)
        {
            var timeString = testBeginTime.ToString(TimeFormat, CultureInfo.InvariantCulture);
            if (int.TryParse(timeString, out int timeAsInt))
                return timeAsInt;
            return -1;
        }

        /// <summary>
        /// Delegates to the mapping helper, which returns the results data, its capture files and
        /// the SyntheticNodeTest for one monitor result.
        /// </summary>
        private static Tuple<BaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            GetLegacyResultsDataForTestEng(
                IMonitorTestResults monitorTestResults,
                TestInfo testInfo,
                ILogger log)
        {

            return StepResultsToSyntheticNodeTestResultsDataHelper.GetLegacyResultsDataForTestEng(
                    monitorTestResults,
                    testInfo,
                    log);
        }

        /// <summary>
        /// Handler for the single-object monitor types. It builds one Results object from the
        /// monitor results: the first non-child result is primary, a later non-child result becomes
        /// ResultsDataSecondary, and child results are attached to the data built so far.
        /// </summary>
        private static Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            HandleSingleObjectResultsProcessing(
                TestInfo testInfo,
                ITestResults testResults,
                ILogger log)
        {
            // The three outputs start null and are filled by the first non-child monitor result.
            // They stay null if there is none.
            Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> tupleResult = null;
            Results results = null;
            SortedDictionary<byte, CaptureFileData> sortedCaptureFiles = null;
            SyntheticNodeTest syntheticNodeTest = null;
            var monitorTypeFlags = (AvailableMonitorTypeFlags)testInfo.AvailableMonitorTypeBitFlagValue;
            // The first flag found in the order below wins. When both Simple and Grpc are set, for
            // example, the indication is Http.
            var monitorTypeIndication = AvailableMonitorType.Http;

            if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Simple))
                monitorTypeIndication = AvailableMonitorType.Http;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Grpc))
                monitorTypeIndication = AvailableMonitorType.Grpc;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Sip))
                monitorTypeIndication = AvailableMonitorType.Sip;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Sap))
                monitorTypeIndication = AvailableMonitorType.Sap;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.WebSocket))
                monitorTypeIndication = AvailableMonitorType.Websocket;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Streaming))
                monitorTypeIndication = AvailableMonitorType.Streaming;

            // Monitor results are processed in their given order. A child result is attached only
            // to data produced by results that came before it.
            foreach (var monitor in testResults.MonitorResults)
            {
                // A child result never creates Results itself. It passes the current results and
                // the current test to ProcessChildMonitorResults.
                if (IfChildMonitorResults(monitor, out var childTestFlag))
                {
                    ProcessChildMonitorResults(results, monitor, childTestFlag, syntheticNodeTest);
                }
                else
                {
                    // Item1 is the results data, Item2 the capture files and Item3 the
                    // SyntheticNodeTest.
                    var legacyData = GetLegacyResultsDataForTestEng(monitor, testInfo, log);
                    var resultsDataForTest = legacyData.Item1;

                    // Results already exist, so this monitor result is handled as the secondary
                    // data.
                    if (results != null)
                    {
                        // When the monitor result carries a verify-on-error runtime, that runtime
                        // is stamped on the secondary data and its captures so that they report
                        // the rerun time.
                        if (TryGetVerifyOnErrorActualRuntime(monitor, out var voeActualRuntime))
                        {
                            // For emulated data, every step in the NextStep chain receives the
                            // runtime, not only the first step.
                            if (resultsDataForTest is SyntheticNodeEmulatedTestResultsData emulatedTestResults)
                            {
                                while (emulatedTestResults != null)
                                {
                                    emulatedTestResults.ActualRuntime = voeActualRuntime;
                                    emulatedTestResults = emulatedTestResults.NextStep;
                                }
                            }
                            else
                            {
                                ((PrimaryBaseSyntheticNodeTestResultsData)resultsDataForTest).ActualRuntime = voeActualRuntime;
                            }

                            // Keeps the capture files' ActualRuntimeUtc consistent with the data
                            // they belong to.
                            UpdateActualRuntimeForCaptureData(legacyData.Item2, voeActualRuntime);
                        }

                        ((PrimaryBaseSyntheticNodeTestResultsData)results.BaseSyntheticNodeTestResults).ResetCapturedData();
                        // The primary's captured data is reset just before this, and the
                        // secondary's capture files replace the primary's below.
                        results.ResultsDataSecondary = resultsDataForTest;
                        // Capture files now come from the secondary, replacing those taken from
                        // the first result.
                        sortedCaptureFiles = legacyData.Item2;
                    }
                    else
                    {
                        // For instant tests the test id goes into the second id argument and the
                        // first is 0, and for scheduled tests the reverse. For example, an instant
                        // test 42 gives (0, 42).
                        results = new Results(
                            (testInfo.IsInstantTest) ? 0L : testInfo.TestId,
                            (testInfo.IsInstantTest) ? testInfo.TestId : 0L,
                            (int)testInfo.DivisionId,
                            DateTime.UtcNow,
                            monitorTypeIndication,
                            resultsDataForTest);
                    }
                    // On the first non-child result this takes its capture files. Later results
                    // have already replaced them above.
                    if (sortedCaptureFiles == null)
                    {
                        sortedCaptureFiles = legacyData.Item2;
                    }
                    // The SyntheticNodeTest always comes from the first non-child result. Later
                    // results do not replace it.
                    if (syntheticNodeTest == null)
                    {
                        syntheticNodeTest = legacyData.Item3;
                    }
                }
            }
            // Runs once, after all monitor results, so it writes into whichever primary data ended
            // up in results.
            AssignTemporaryNodeTestTimeFromTestStartTime(testResults, results, testInfo.TestId, log);

            tupleResult = Tuple.Create(results, sortedCaptureFiles, syntheticNodeTest);
            return tupleResult;
        }

        /// <summary>
        /// Handler for the network and protocol monitor types. It mirrors the single-object
        /// handler, but maps each non-child result through the HandleTracerouteTestsResults table
        /// keyed by the resolved monitor type.
        /// </summary>
        private static Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>
            HandleTestsResultsProcessing(
                TestInfo testInfo,
                ITestResults testResults,
                ILogger log)
        {
            Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> tupleResult = null;
            Results results = null;
            SortedDictionary<byte, CaptureFileData> sortedCaptureFiles = null;
            SyntheticNodeTest syntheticNodeTest = null;
            // Test type to be determined.
            var monitorTypeFlags = (AvailableMonitorTypeFlags)testInfo.AvailableMonitorTypeBitFlagValue;
            // Shell is the starting value. It has no entry in HandleTracerouteTestsResults, so if
            // no flag below matches, every non-child result is skipped.
            var monitorTypeIndication = AvailableMonitorType.Shell;

            // The first matching flag in this order wins. For example, with both Ping and
            // TracerouteTcp set, the indication is Ping.
            if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Imap))
                monitorTypeIndication = AvailableMonitorType.Imap;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Port))
                monitorTypeIndication = AvailableMonitorType.Port;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.PortUdp))
                monitorTypeIndication = AvailableMonitorType.PortUdp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.ShellScript))
                monitorTypeIndication = AvailableMonitorType.ShellScript;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Smtp))
                monitorTypeIndication = AvailableMonitorType.Smtp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Ftp))
                monitorTypeIndication = AvailableMonitorType.Ftp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.FtpSecure))
                monitorTypeIndication = AvailableMonitorType.FtpSecure;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Ntp))
                monitorTypeIndication = AvailableMonitorType.Ntp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Ssh))
                monitorTypeIndication = AvailableMonitorType.Ssh;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Mqtt))
                monitorTypeIndication = AvailableMonitorType.Mqtt;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Dns))
                monitorTypeIndication = AvailableMonitorType.Dns;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.RecursiveDns))
                monitorTypeIndication = AvailableMonitorType.RecursiveDns;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.DnsTrace))
                monitorTypeIndication = AvailableMonitorType.DnsTrace;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Ssl))
                monitorTypeIndication = AvailableMonitorType.Ssl;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Streaming))
                monitorTypeIndication = AvailableMonitorType.Streaming;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.Ping))
                monitorTypeIndication = AvailableMonitorType.Ping;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.PingTcp))
                monitorTypeIndication = AvailableMonitorType.PingTcp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.PingUdp))
                monitorTypeIndication = AvailableMonitorType.PingUdp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.TracerouteTcp))
                monitorTypeIndication = AvailableMonitorType.TracerouteTcp;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.TracerouteGre))
                monitorTypeIndication = AvailableMonitorType.TracerouteGre;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.TracerouteIcmpParisTraceroute))
                monitorTypeIndication = AvailableMonitorType.TracerouteIcmpParisTraceroute;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.TracerouteTcpParisTraceroute))
                monitorTypeIndication = AvailableMonitorType.TracerouteTcpParisTraceroute;
            else if (monitorTypeFlags.HasFlag(AvailableMonitorTypeFlags.TracerouteUdpParisTraceroute))
                monitorTypeIndication = AvailableMonitorType.TracerouteUdpParisTraceroute;

            // Children are handled as in the single-object handler, so they must follow the
            // non-child result they attach to.
            foreach (var monitor in testResults.MonitorResults)
            {
                if (IfChildMonitorResults(monitor, out var childTestFlag))
                {
                    ProcessChildMonitorResults(results, monitor, childTestFlag, syntheticNodeTest);
                }
                else
                {
                    // A type without a handler leaves the result unmapped, with no log or
                    // exception.
                    var handlerAvailable = HandleTracerouteTestsResults.ContainsKey(monitorTypeIndication);

                    if (handlerAvailable)
                    {
                        // The table functions take the resolved monitor type as an argument, so
                        // one function can serve related types, such as all three ping variants.
                        var handleTestsResult = HandleTracerouteTestsResults[monitorTypeIndication](
                            monitor,
                            testInfo,
                            monitorTypeIndication,
                            log);
                        var resultsDataForTest = handleTestsResult.Item1;

                        if (results != null)
                        {
                            // Same verify-on-error stamping as in the single-object handler. Here
                            // the data is already typed as primary data, so no cast is needed.
                            if (TryGetVerifyOnErrorActualRuntime(monitor, out var voeActualRuntime))
                            {
                                if (resultsDataForTest is SyntheticNodeEmulatedTestResultsData emulatedTestResults)
                                {
                                    while (emulatedTestResults != null)
                                    {
                                        emulatedTestResults.ActualRuntime = voeActualRuntime;
                                        emulatedTestResults = emulatedTestResults.NextStep;
                                    }
                                }
                                else
                                {
                                    resultsDataForTest.ActualRuntime = voeActualRuntime;
                                }

                                UpdateActualRuntimeForCaptureData(handleTestsResult.Item2, voeActualRuntime);
                            }

                            // The primary's captured data is reset before the secondary's data and
                            // capture files take over.
                            results.PrimaryBaseSyntheticNodeTestResults.ResetCapturedData();
                            results.ResultsDataSecondary = resultsDataForTest;
                            sortedCaptureFiles = handleTestsResult.Item2;
                        }
                        else
                        {
                            results = new Results(
                                (testInfo.IsInstantTest) ? 0L : testInfo.TestId,
                                (testInfo.IsInstantTest) ? testInfo.TestId : 0L,
                                (int)testInfo.DivisionId,
                                DateTime.UtcNow,
                                monitorTypeIndication,
                                resultsDataForTest);
                        }
                        if (sortedCaptureFiles == null)
                        {
                            sortedCaptureFiles = handleTestsResult.Item2;
                        }

                        // The test object comes from the first mapped result. The FTP bit clearing
                        // below then changes that same object again for each later result.
                        if (syntheticNodeTest == null)
                        {
                            syntheticNodeTest = handleTestsResult.Item3;
                        }
                        // The mask clears exactly the five traceroute flags and keeps every other
                        // bit of MonitorTypeBitFlags unchanged.
                        if (monitorTypeIndication == AvailableMonitorType.Ftp || monitorTypeIndication == AvailableMonitorType.FtpSecure)
                        {
                            // Turn off remaining bits. TestEng assigns them always. In Harmony they are turned on or off according to monitor flavor.
                            syntheticNodeTest.MonitorTypeBitFlags &= ~((long)AvailableMonitorTypeFlags.TracerouteTcp | (long)AvailableMonitorTypeFlags.TracerouteGre |
                                (long)AvailableMonitorTypeFlags.TracerouteIcmpParisTraceroute | (long)AvailableMonitorTypeFlags.TracerouteTcpParisTraceroute |
                                (long)AvailableMonitorTypeFlags.TracerouteUdpParisTraceroute);
                        }
                    }
                }
            }

            // As in the single-object handler, this runs once after the loop, on the final primary
            // data.
            AssignTemporaryNodeTestTimeFromTestStartTime(testResults, results, testInfo.TestId, log);

            tupleResult = Tuple.Create(results, sortedCaptureFiles, syntheticNodeTest);
            return tupleResult;
        }

        /// <summary>
        /// Succeeds only when the stored value is a boxed DateTime. A value stored in any other
        /// form, such as a string, yields false and the default date.
        /// </summary>
        private static bool TryGetVerifyOnErrorActualRuntime(
            IMonitorTestResults monitorRes,
            out DateTime voeActualRuntime)
        {
            voeActualRuntime = default;
            if (monitorRes.OtherData.
                    TryGetValue(VerifyOnErrorActualRuntimeString, out var actualRuntimeObj) &&
                actualRuntimeObj is DateTime actualRuntimeDateTime)
            {
                voeActualRuntime = actualRuntimeDateTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Overwrites ActualRuntimeUtc on every capture entry. An empty dictionary leaves nothing
        /// changed.
        /// </summary>
        private static void UpdateActualRuntimeForCaptureData(
            SortedDictionary<byte, CaptureFileData> captureDataDictionary,
            DateTime voeActualRuntime)
        {
            foreach (var captureDatum in captureDataDictionary)
            {
                captureDatum.Value.ActualRuntimeUtc = voeActualRuntime;
            }
        }


        /// <summary>
        /// The presence of the child-type key marks a child result, and the flag read from it
        /// chooses the branch in ProcessChildMonitorResults.
        /// </summary>
        private static bool IfChildMonitorResults(
            IMonitorTestResults monitorRes,
            out AvailableMonitorTypeFlags childTestFlag)
        {
            return monitorRes.OtherData.TryGetValue(ContextKeyChildTestType, out childTestFlag);
        }

        /// <summary>
        /// The caller ignores the return value and uses only the out flag.
        /// </summary>
        private static bool IsDebugOnErrorTestResult(IMonitorTestResults monitorRes, out bool isDebugOnErrorTest)
        {
            return monitorRes.OtherData.TryGetValue(ContextKeyIsDebugOnErrorTest, out isDebugOnErrorTest);
        }

        private static bool IsDebugOnErrorChildTestResult(IMonitorTestResults monitorRes, out bool isDebugOnErrorChildTest)
        {
            return monitorRes.OtherData.TryGetValue(ContextKeyIsDebugOnErrorChildTest, out isDebugOnErrorChildTest);
        }

        /// <summary>
        /// Exact equality: a value that combines DnsTrace with other flags does not match.
        /// </summary>
        private static bool IsDnsTrace(AvailableMonitorTypeFlags monitorType)
        {
            return monitorType == AvailableMonitorTypeFlags.DnsTrace;
        }

        /// <summary>
        /// Covers the three types that DoTestEngEndTestProcessingAndQueuing sends down the DNS
        /// alert path.
        /// </summary>
        private static bool IsDnsTest(AvailableMonitorType monitorType)
        {
            return monitorType is AvailableMonitorType.Dns
                              or AvailableMonitorType.RecursiveDns
                              or AvailableMonitorType.DnsTrace;
        }

        /// <summary>
        /// Exact equality against the single Wifi flag, like IsDnsTrace.
        /// </summary>
        private static bool IsWifi(AvailableMonitorTypeFlags addOnMonitorFlag)
        {
            return addOnMonitorFlag == AvailableMonitorTypeFlags.Wifi;
        }

        /// <summary>
        /// Attaches one child result to the already-built results, choosing the branch by the child
        /// flag: traceroute, then ping, then DNS trace, then Wifi. Any other flag throws
        /// NotSupportedException, which ends up in DoTestEngResultsProcessing's catch and drops the
        /// whole test.
        /// </summary>
        private static void ProcessChildMonitorResults(
            Results results,
            IMonitorTestResults monitorRes,
            AvailableMonitorTypeFlags addOnMonitorFlag,
            SyntheticNodeTest legacyTest)
        {
            var log = TemporaryManualContainerSingleton.Instance.Log;

            // Both debug-on-error markers are read up front, and the branches below combine them
            // differently.
            IsDebugOnErrorTestResult(monitorRes, out var isDebugOnErrorTest);
            IsDebugOnErrorChildTestResult(monitorRes, out var isDebugOnErrorChildTest);

            PrimaryBaseSyntheticNodeTestResultsData resultsData = null;

            // The lookup value becomes the TraceRouteType or PingType recorded on the attached
            // data.
            if (TracerouteAdditionalMonitorLookup.TryGetValue(addOnMonitorFlag, out var testType))
            {
                // The traceroute is resolved first because its address and host select the step
                // that receives it.
                var trTestResults = HarmonyTestResultsDataHelper.ResolveTraceRoute(monitorRes, legacyTest);
                if (resultsData == null)
                    resultsData = GetStepToMapChildTestResults(trTestResults.TraceRoute.Address,
                        trTestResults.TraceRoute.Host, results, isDebugOnErrorChildTest);
                // Only data that supports traceroute and has none yet receives one, so the first
                // traceroute child for a step is kept and later ones are dropped.
                if (resultsData is ITraceRouteData iTraceRouteData)
                {
                    if (iTraceRouteData.TraceRoute == null)
                    {
                        iTraceRouteData.TraceRoute = trTestResults.TraceRoute;
                        iTraceRouteData.TraceRoute.TraceRouteType = testType;

                        // A traceroute is marked as coming from debug-on-failure when either
                        // marker is set.
                        if (isDebugOnErrorTest || isDebugOnErrorChildTest)
                            iTraceRouteData.TraceRoute.IsFromDebugOnFailure = true;
                    }
                }
            }
            else if (PingAdditionalMonitorLookup.TryGetValue(addOnMonitorFlag, out testType))
            {
                // Only the first step result of the child monitor is used for ping data.
                var pingTestResults = HarmonyTestResultsDataHelper.ResolvePing(monitorRes.StepResults[0], legacyTest);
                if(resultsData == null)
                    resultsData = GetStepToMapChildTestResults(pingTestResults.Ping.Address,
                        pingTestResults.Ping.HostName,
                        results, isDebugOnErrorChildTest);

                // A debug-on-error child ping goes into the separate
                // PingDataDebugOnErrorFirstChild slot, which exists only on emulated step data.
                // Other results data does not receive it.
                if (isDebugOnErrorChildTest)
                {
                    if (resultsData is SyntheticNodeEmulatedTestResultsData childTestResults &&
                        childTestResults.PingDataDebugOnErrorFirstChild == null)
                    {
                        childTestResults.PingDataDebugOnErrorFirstChild = pingTestResults.Ping;
                        childTestResults.PingDataDebugOnErrorFirstChild.PingType = testType;
                        childTestResults.PingDataDebugOnErrorFirstChild.IsFromDebugOnFailure = true;
                    }
                }
                else
                {
                    // A regular ping fills the Ping slot only if it is empty, and it is marked as
                    // debug-on-failure only when the test-level marker is set.
                    if (resultsData is IPingData iPingData && iPingData.Ping == null)
                    {
                        iPingData.Ping = pingTestResults.Ping;
                        iPingData.Ping.PingType = testType;

                        if (isDebugOnErrorTest)
                            iPingData.Ping.IsFromDebugOnFailure = true;
                    }
                }
            }
            else if (IsDnsTrace(addOnMonitorFlag))
            {
                // A DNS trace has no address, so the step is matched by host alone.
                var dnsTraceResults = HarmonyTestResultsDataHelper.ResolveDns(monitorRes);
                resultsData = GetStepToMapChildTestResults(null, dnsTraceResults.DnsTrace.Host, results, isDebugOnErrorChildTest);

                if (resultsData is IDebugOnErrorTestResultsData iDebugOnErrorTestResultsData &&
                    iDebugOnErrorTestResultsData.DnsTrace == null)
                {
                    // A DNS trace child is always marked as debug-on-failure, whichever markers
                    // were set.
                    iDebugOnErrorTestResultsData.DnsTrace = dnsTraceResults.DnsTrace;
                    iDebugOnErrorTestResultsData.DnsTrace.IsFromDebugOnFailure = true;
                }
            }
            else if (IsWifi(addOnMonitorFlag))
            {
                //wifi data needs to be mapped irrespective debug on error.
                var iWifiDataToMap = resultsData ?? results.ResultsDataFinal as IWifiData;
                // The Wifi target is ResultsDataFinal when that implements IWifiData, since
                // resultsData is still null on this branch.
                var wifiTestResult = HarmonyTestResultsDataHelper.ResolveWifi(monitorRes);

                if (iWifiDataToMap != null && iWifiDataToMap.Wifi == null)
                {
                    var wifi = ((PrimaryBaseSyntheticNodeTestResultsData)wifiTestResult).Wifi;
                    // Wifi data is attached only when it exists and does not carry the no-adapter
                    // error code. Both rejected cases are logged with different messages.
                    if (wifi != null && wifi.ErrorCode != NoWifiAdapterErrorCode)
                        iWifiDataToMap.Wifi = wifi;
                    else
                    {
                        log.Info("Additional Wifi test error : " +
                                 ((wifi == null) ? "No wifi data." : "No WiFi adapter."));
                    }
                }
            }
            else
            {
                throw new NotSupportedException($"{addOnMonitorFlag} is not supported for add on monitor result processing.");
            }
        }

        /// <summary>
        /// Walks the emulated step chain of the primary results and returns the first failed step
        /// whose address or host matches the child. It falls back to the primary data when no step
        /// matches or when the primary data is not emulated, in which case the loop body never
        /// runs.
        /// </summary>
        private static PrimaryBaseSyntheticNodeTestResultsData GetStepToMapChildTestResults(IPAddress address, string host,
            Results results, bool isDebugOnErrorChildTest)
        {
            var syntheticNodeTestResults = results.PrimaryBaseSyntheticNodeTestResults;

            for (var currentTestResult =
                    syntheticNodeTestResults as SyntheticNodeEmulatedTestResultsData;
                currentTestResult != null;
                currentTestResult = currentTestResult.NextStep)
            {
                // For a debug-on-error child, the match is made against the step's first child
                // failure metric rather than against the step's own address and host.
                if (isDebugOnErrorChildTest)
                {
                    var failureMetric = currentTestResult.GetDebugOnErrorFirstChildFailure();
                    // An address match uses Equals, and a host match uses ordinal, case-sensitive
                    // comparison and needs a non-empty host. The step must also have an error.
                    if (failureMetric != null &&
                        (address != null && address.Equals(failureMetric.Address) ||
                         !string.IsNullOrEmpty(host) && string.Equals(host, failureMetric.Host, StringComparison.Ordinal))
                        && currentTestResult.HasError)
                    {
                        return currentTestResult;
                    }
                }
                else if ((address != null && address.Equals(currentTestResult.Address)
                     || !string.IsNullOrEmpty(host) && string.Equals(host, currentTestResult.Host, StringComparison.Ordinal))
                    && currentTestResult.HasError)
                {
                    return currentTestResult;
                }
            }
            return syntheticNodeTestResults;
        }


        /// <summary>
        /// Returns true whenever the test has a real-time post URL, whether or not proxy settings
        /// exist. When settings exist, it first installs them as the override proxy through
        /// CommonConfiguration.
        /// </summary>
        private bool SetProxyForWebhook(
            SyntheticNodeTest test, ILogger log)
        {
            var isWebhookPresent = false;

            if (test.HasApiPostUrlRealTime)
            {
                isWebhookPresent = true;

                var proxySettings = ProxySettingsFactory.Create(ProxyConfigPolicy);
                if (proxySettings != null)
                {
                    // The override is set on the shared CommonConfiguration, not on this test
                    // alone.
                    CommonConfiguration.SetOverrideProxySettings(proxySettings);
                    var agentBypass = proxySettings.BypassList != null ? string.Join(",", proxySettings.BypassList) : null;
                    // The logged proxy prefers the fixed HTTP proxy, then the fixed HTTPS proxy,
                    // then the PAC URL. The bypass list is joined with commas for the same
                    // message.
                    var agentProxy = proxySettings.FixedProxyHttp?.AbsoluteUri ??
                                     proxySettings.FixedProxyHttps?.AbsoluteUri ??
                                     proxySettings.PacUrl?.AbsoluteUri;
                    log.Info(
                        $"Using proxy server='{agentProxy}', and Bypass='{agentBypass}' for WebHookurl '{test.ApiPostUrlRealTime}'.");
                }
            }
            return isWebhookPresent;
        }

        private void UpdateTestExecutionStats(Results results, ITestEnvelope testEnvelope)
        {
            // A direct cast: an envelope that does not implement ITestEnvelopeMutable throws
            // InvalidCastException, which is caught and logged by DoTestEngResultsProcessing.
            var testEnvelopeMutable = (ITestEnvelopeMutable)testEnvelope;
            var syntheticResults = results.PrimaryBaseSyntheticNodeTestResults;
            var monitorType = results.MonitorTypeValue;
            // Only single-object results count as multi-step here, and only they supply a page
            // failure value below.
            var isMultiStep = results.SyntheticNodeSingleObjectTestResults != null;

            // Dictionary-style Add here will throw if the same envelope is processed twice with
            // these keys already present.
            // read back (WfDispatchTestMonitorStats) as the agent's AvailableMonitorType, whose ids are the Hawk ones
            testEnvelopeMutable.ContextSettings.Add(MonitorTypeContextKey, ((MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorType)(int)monitorType).ToString());
            // The transaction time and the error flag come from the primary data, not from the
            // secondary data.
            testEnvelopeMutable.ContextSettings.Add(TestTimeContextKey, syntheticResults.TotalTimeMSecTransaction.ToString());
            testEnvelopeMutable.ContextSettings.Add(HasFailureContextKey, syntheticResults.HasError.ToString());
            // Results that are not single-object always record "False" for page failure.
            testEnvelopeMutable.ContextSettings.Add(HasPageFailureContextKey, isMultiStep ? results.SyntheticNodeSingleObjectTestResults.HasErrorPage.ToString() : bool.FalseString);
        }

        #endregion Private Methods

        #region Private Fields
        /* list of processors for all TestEng files that returned result item */

        private static readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, Func<TestInfo, ITestResults, ILogger, Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>>>
            HandleTestEngResults =
                new Dictionary<
                        AvailableMonitorTypeFlags,
                        Func<TestInfo, ITestResults, ILogger,
                            Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>>>
                    {
                        {AvailableMonitorTypeFlags.Imap, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Simple, HandleSingleObjectResultsProcessing},
                        {AvailableMonitorTypeFlags.Grpc, HandleSingleObjectResultsProcessing},
                        {AvailableMonitorTypeFlags.Sip, HandleSingleObjectResultsProcessing},
                        {AvailableMonitorTypeFlags.WebSocket, HandleSingleObjectResultsProcessing},
                        {AvailableMonitorTypeFlags.Sap, HandleSingleObjectResultsProcessing},
                        {AvailableMonitorTypeFlags.Streaming, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Smtp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.TracerouteTcp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.TracerouteGre, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.TracerouteIcmpParisTraceroute, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.TracerouteTcpParisTraceroute, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.TracerouteUdpParisTraceroute, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Port, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.PortUdp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Ping, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.PingTcp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.PingUdp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.ShellScript, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Ftp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.FtpSecure, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Ntp, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Ssh, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Mqtt, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Dns, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.RecursiveDns, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.DnsTrace, HandleTestsResultsProcessing},
                        {AvailableMonitorTypeFlags.Ssl, HandleTestsResultsProcessing}
                    };

        /* list of processors for TestEng files that need additional data from steps */
        private static readonly IReadOnlyDictionary<
            AvailableMonitorType, Func<IMonitorTestResults, TestInfo, AvailableMonitorType, ILogger,
            Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest>>>
            HandleTracerouteTestsResults = new Dictionary<
                AvailableMonitorType,
                Func<IMonitorTestResults, TestInfo, AvailableMonitorType, ILogger,
                    Tuple<PrimaryBaseSyntheticNodeTestResultsData, SortedDictionary<byte, CaptureFileData>,
                        SyntheticNodeTest>>>
            {
                {AvailableMonitorType.Imap, HarmonyTestResultsDataHelper.GetLegacyImapResultsDataForTestEng},
                {AvailableMonitorType.TracerouteTcp, HarmonyTestResultsDataHelper.GetLegacyTracerouteResultsDataForTestEng},
                {AvailableMonitorType.TracerouteGre, HarmonyTestResultsDataHelper.GetLegacyTracerouteResultsDataForTestEng},
                {AvailableMonitorType.TracerouteIcmpParisTraceroute, HarmonyTestResultsDataHelper.GetLegacyTracerouteResultsDataForTestEng},
                {AvailableMonitorType.TracerouteTcpParisTraceroute, HarmonyTestResultsDataHelper.GetLegacyTracerouteResultsDataForTestEng},
                {AvailableMonitorType.TracerouteUdpParisTraceroute, HarmonyTestResultsDataHelper.GetLegacyTracerouteResultsDataForTestEng},

                {AvailableMonitorType.Port, HarmonyTestResultsDataHelper.GetLegacyPortResultsDataForTestEng},
                {AvailableMonitorType.PortUdp, HarmonyTestResultsDataHelper.GetLegacyPortResultsDataForTestEng},

                {AvailableMonitorType.Ping, HarmonyTestResultsDataHelper.GetLegacyPingResultsDataForTestEng},
                {AvailableMonitorType.PingTcp, HarmonyTestResultsDataHelper.GetLegacyPingResultsDataForTestEng},
                {AvailableMonitorType.PingUdp, HarmonyTestResultsDataHelper.GetLegacyPingResultsDataForTestEng},
                {AvailableMonitorType.ShellScript, HarmonyTestResultsDataHelper.GetLegacyShellScriptResultsDataForTestEng},
                {AvailableMonitorType.Ftp, HarmonyTestResultsDataHelper.GetLegacyFtpResultsDataForTestEng},
                {AvailableMonitorType.FtpSecure, HarmonyTestResultsDataHelper.GetLegacyFtpResultsDataForTestEng},
                {AvailableMonitorType.Ntp, HarmonyTestResultsDataHelper.GetLegacyNtpResultsDataForTestEng},
                {AvailableMonitorType.Ssh, HarmonyTestResultsDataHelper.GetLegacySshResultsDataForTestEng},
                {AvailableMonitorType.Mqtt, HarmonyTestResultsDataHelper.GetLegacyMqttResultsDataForTestEng},
                {AvailableMonitorType.Dns, HarmonyTestResultsDataHelper.GetLegacyDnsResultsDataForTestEng},
                {AvailableMonitorType.RecursiveDns, HarmonyTestResultsDataHelper.GetLegacyDnsResultsDataForTestEng},
                {AvailableMonitorType.DnsTrace,HarmonyTestResultsDataHelper.GetLegacyDnsResultsDataForTestEng},
                {AvailableMonitorType.Streaming, HarmonyTestResultsDataHelper.GetLegacyStreamingResultsDataForTestEng},
                {AvailableMonitorType.Smtp, HarmonyTestResultsDataHelper.GetLegacySmtpResultsDataForTestEng},
                {AvailableMonitorType.Ssl, HarmonyTestResultsDataHelper.GetLegacySslResultsDataForTestEng }
            };

        /// <summary>
        /// Additional monitor types for ping to duplicate parents test type.
        /// </summary>
        private static readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, AvailableMonitorType>
            PingAdditionalMonitorLookup = new Dictionary<
                AvailableMonitorTypeFlags, AvailableMonitorType>()
            {
                { AvailableMonitorTypeFlags.Ping, AvailableMonitorType.Ping},
                { AvailableMonitorTypeFlags.PingTcp, AvailableMonitorType.PingTcp},
                { AvailableMonitorTypeFlags.PingUdp, AvailableMonitorType.PingUdp},
            };

        /// <summary>
        /// Additional monitor types for traceroute to duplicate parents test type.
        /// </summary>
        private static readonly IReadOnlyDictionary<AvailableMonitorTypeFlags, AvailableMonitorType>
            TracerouteAdditionalMonitorLookup = new Dictionary<
                AvailableMonitorTypeFlags, AvailableMonitorType>()
            {
                { AvailableMonitorTypeFlags.TracerouteTcp, AvailableMonitorType.TracerouteTcp},
                { AvailableMonitorTypeFlags.TracerouteUdpParisTraceroute, AvailableMonitorType.TracerouteUdpParisTraceroute},
                { AvailableMonitorTypeFlags.TracerouteTcpParisTraceroute, AvailableMonitorType.TracerouteTcpParisTraceroute},
                { AvailableMonitorTypeFlags.TracerouteGre, AvailableMonitorType.TracerouteGre},
                { AvailableMonitorTypeFlags.TracerouteIcmpParisTraceroute, AvailableMonitorType.TracerouteIcmpParisTraceroute},
            };

        #endregion Private Fields
    }
}
