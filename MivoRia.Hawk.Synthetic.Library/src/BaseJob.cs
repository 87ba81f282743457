using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Synthetic.Transaction;
using MivoRia.Agent.Monitor.Sdk;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Abstract derived class of Job for monitoring synthetic object tests.
    /// </summary>
    public abstract class BaseJob : Job
    {
        /// <summary>
        /// <see cref="AutoResetEvent"/> used to wait for event that indicates the test job queue is empty,
        /// i.e. all test jobs have finished processing.  This event is only
        /// used in testing and will not be signaled during normal operation.
        /// </summary>
        private static AutoResetEvent _eventTestModeQueueEmpty = new AutoResetEvent(false);

        /// <summary>
        /// Lock used to serialize waterfall logging in test mode.
        /// </summary>
        private static object _lockWaterfall = new object();

        /// <summary>
        /// Lock used when reading the stopwatch span.
        /// </summary>
        private static object _lockSpan = new object();

        /// <summary>
        /// If true, test mode is on.
        /// </summary>
        private static bool _isInTestMode;

        /// <summary>
        /// If true, the test mode queue has been found empty.
        /// </summary>
        private static bool _isTestModeQueueEmpty;

        /// <summary>
        /// The round-trip date/time format specifier.
        /// </summary>
        protected const string RoundTripDateTimeFormat = "o";    // See http://msdn.microsoft.com/en-us/library/bb351892.aspx for info on round-trip format specifier 'o'

        /// <summary>
        /// If true, a second run will be performed when SyntheticNodeTest.DoVerifyOnError is true and the first run has an Error.
        /// </summary>
        protected bool _doVerifyOnError = false;

        /// <summary>
        /// <see cref="TimeIntervalMetricJob"/> used to track performance.
        /// </summary>
        protected TimeIntervalMetricJob _timeIntervalMetricJob = null;

        /// <summary>
        /// The start time of the test.
        /// </summary>
        protected DateTime _startTimeUtc;

        /// <summary>
        /// <see cref="LogServerResponseQueueJobPool"/> used to queue <see cref="Results"/> for LogServer.
        /// </summary>
        protected LogServerResponseQueueJobPool _logServerResponseQueueJobPool = null;

        /// <summary>
        /// <see cref="ScheduleServerResponseQueueJobPool"/> used to queue <see cref="Results"/> to ScheduleServer.
        /// </summary>
        protected ScheduleServerResponseQueueJobPool _scheduleServerResponseQueueJobPool = null;

        /// <summary>
        /// The <see cref="ApiRealTimeSummaryQueueJobPool"/> instance.
        /// </summary>
        private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool = null;

        /// <summary>
        /// The <see cref="SyntheticNodeTest"/> to run.  Results will be stored in _results.
        /// </summary>
        protected SyntheticNodeTest _test = null;

        /// <summary>
        /// The <see cref="Results"/>.
        /// </summary>
        protected Results _results = null;

        /// <summary>
        /// <see cref="WebhookTestQueueJobPool"/> used to enqueue tests for webhook requests.
        /// </summary>
        private WebhookTestQueueJobPool _webhookTestQueueJobPool = null;

        /// <summary>
        /// The <see cref="AvailableMonitorType"/> list still to be processed.
        /// </summary>
        private List<AvailableMonitorType> _listNextMonitorTypes = new List<AvailableMonitorType>();

        /// <summary>
        /// The stopwatch used to time the test.
        /// </summary>
        private StopWatch _stopWatch = new StopWatch();

        #region Properties

        /// <summary>
        /// Gets the <see cref="AvailableMonitorType"/> default value.
        /// </summary>
        public abstract AvailableMonitorType MonitorTypeDefault { get; }

        /// <summary>
        /// Gets or sets the test start time.
        /// </summary>
        protected DateTime TestStartTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether test mode is on.  If true, test mode is on.
        /// </summary>
        public static bool IsInTestMode
        {
            get
            {
                return _isInTestMode;
            }
            set
            {
                _isInTestMode = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are more <see cref="AvailableMonitorType"/> to process.
        /// </summary>
        /// <value>If true, there are more <see cref="AvailableMonitorType"/> to process.</value>
        public bool HasNextMonitorTypes
        {
            get
            {
                return 0 < _listNextMonitorTypes.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether test mode has been run once.  In TestMode, we will not re-run on error.
        /// </summary>
        protected bool IsTestModeRunDone
        {
            get
            {
                // In test mode only a verify run counts as not done, so an erroring test is not
                // run again in test mode.
                return _isInTestMode && !_doVerifyOnError;
            }
        }

        /// <summary>
        /// Gets the Monitor inner stopwatch time in milliseconds.
        /// </summary>
        public int StopWatchSpanMSec
        {
            get
            {
                lock (_lockSpan)
                {
                    return (int)_stopWatch.SpanMSec;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether is ready for <see cref="Job"/> to be enqueued again.
        /// </summary>
        protected bool IsReadyForDequeue
        {
            get
            {
                // The job may be enqueued again only when no verify run is pending and every
                // monitor type has been processed.
                return !_doVerifyOnError && (0 == _listNextMonitorTypes.Count);
            }
        }

        /// <summary>
        /// Gets the <see cref="AvailableMonitorType"/> currently being processed.
        /// </summary>
        public AvailableMonitorType MonitorType
        {
            get
            {
                // With nothing queued, the type falls back to the default supplied by the derived
                // job.
                return HasNextMonitorTypes ? _listNextMonitorTypes[0] : MonitorTypeDefault;
            }
        }

        /// <summary>
        /// Gets the start time, in UTC format.
        /// </summary>
        public DateTime StartTimeUtc
        {
            get
            {
                return _startTimeUtc;
            }
        }

        /// <summary>
        /// Gets the <see cref="SyntheticNodeTest"/> being monitored.
        /// </summary>
        public SyntheticNodeTest Test
        {
            get
            {
                return _test;
            }
        }

        /// <summary>
        /// Gets the URL of the current run.
        /// </summary>
        public virtual string CurrentUrl
        {
            get
            {
                return _test?.Url;
            }
        }

        /// <summary>
        /// Gets a value indicating whether HasError on the first step should be evaluated.  If true, run again on _doVerifyOnError.
        /// </summary>
        protected virtual bool IsReadyForVerifyOnError
        {
            get
            {
                // A verify run is possible only once per test: the second run sets
                // _doVerifyOnError, which turns this off.
                return _test != null && _test.DoVerifyOnError && !_doVerifyOnError;
            }
        }

        /// <summary>
        /// Gets the <see cref="BaseScheduleServerRequestJob"/> object.
        /// </summary>
        protected virtual BaseScheduleServerRequestJob ScheduleServerRequestJobObject
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the <see cref="TimeIntervalMetricJob"/> metric prefix.
        /// </summary>
        protected virtual string TimeIntervalMetricPrefix
        {
            get
            {
                return null;
            }
        }

        #endregion // Properties

        #region Abstract Methods

        /// <summary>
        /// Dequeues the next test to run.
        /// </summary>
        /// <returns>If true, a test was dequeued.</returns>
        protected abstract bool Dequeue();

        /// <summary>
        /// Runs the current test.
        /// </summary>
        /// <returns>On success, returns true.</returns>
        protected abstract bool Run();

        /// <summary>
        /// Processes the result of the current run.
        /// </summary>
        /// <param name="result">The result returned by <see cref="Run"/>.</param>
        protected abstract void ProcessResult(bool result);

        #endregion // Abstract Methods

        #region Static Methods

        public static void WaitForEventTestModeQueueEmpty()
        {
            _eventTestModeQueueEmpty.WaitOne();
            // Once the wait returns, the flag stays true for the process lifetime. An
            // AutoResetEvent would not report the emptied queue to a second waiter.
            _isTestModeQueueEmpty = true;
        }

        /// <summary>
        /// Checks the test mode queue to see if it is empty, i.e. all test jobs have finished processing.
        /// </summary>
        /// <returns>If true, the test mode queue is empty.</returns>
        public static bool IsTestModeQueueEmpty()
        {
            if (!_isTestModeQueueEmpty)
            {
                // Polls without blocking. The AutoResetEvent resets on this successful wait, so
                // the result is cached in the flag.
                _isTestModeQueueEmpty = _eventTestModeQueueEmpty.WaitOne(0);
            }
            return _isTestModeQueueEmpty;
        }

        /// <summary>
        /// Validates that the binary data can be serialized and deserialized as the same object.
        /// </summary>
        /// <param name="results">The <see cref="Results"/>.</param>
        public static void ValidateBinaryResults(Results results, Logger log)
        {
            // Round-trips the results through the binary writer and reader in memory. Only the
            // outcome is logged and nothing is thrown, so a mismatch never stops processing.
            MemoryStream memoryStream = new MemoryStream(8192);
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            try
            {
                results.Write(binaryWriter);
                memoryStream.Position = 0;

                BinaryReader binaryReader = new BinaryReader(memoryStream);
                Results resultsFinal = new Results();
                resultsFinal.Read(binaryReader);

                if (resultsFinal.Equals(results))
                {
                    log.Debug("BaseJob.ValidateBinaryResults - 'Equals' passed (id={0}, url=\"{1}\")", results.ResultsId, results.PrimaryBaseSyntheticNodeTestResults.Name);
                }
                else
                {
                    log.Error("BaseJob.ValidateBinaryResults - 'Equals' failed (id={0}, url=\"{1}\")", log.OptionsWarn, results.ResultsId, results.PrimaryBaseSyntheticNodeTestResults.Name);
                }
            }
            catch (Exception e)
            {
                log.Error("BaseJob.ValidateBinaryResults - 'Read' failed - {0} - msg=\"{1}\" (id={2}, url=\"{3}\")", log.OptionsWarn, e.GetType().Name, e.Message, results.ResultsId, results.PrimaryBaseSyntheticNodeTestResults.Name);
            }
        }

        public static void DoPostProcessingWeb(
            Results results,
            SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData,
            SyntheticNodeTest test,
            IDictionary<byte, CaptureFileData> dictionaryCaptureFileData,
            bool doVerifyOnError,
            MivoRia.Common.Core.Log.Logger log,
            byte transactionStepIndex,
            bool checkPageSpeedAndTextCapture,
            bool isResponseContentJsonEscaped = false)
        {
            DoPostProcessingPrivateWeb(results, syntheticNodeSingleObjectTestResultsData, test, dictionaryCaptureFileData, null, doVerifyOnError, log, transactionStepIndex, checkPageSpeedAndTextCapture, isResponseContentJsonEscaped);
        }

        public static void DoPostProcessingWithAdditionalCaptureFilesWeb(
            Results results,
            SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData,
            SyntheticNodeTest test,
            IDictionary<byte, CaptureFileData> dictionaryCaptureFileData,
            List<CaptureFileData> additionalCaptureFileDataWithFileName,
            bool doVerifyOnError,
            MivoRia.Common.Core.Log.Logger log,
            byte transactionStepIndex,
            bool checkPageSpeedAndTextCapture,
            bool isResponseContentJsonEscaped = false)
        {
            DoPostProcessingPrivateWeb(results, syntheticNodeSingleObjectTestResultsData, test, dictionaryCaptureFileData, additionalCaptureFileDataWithFileName, doVerifyOnError, log, transactionStepIndex, checkPageSpeedAndTextCapture, isResponseContentJsonEscaped);
        }

        private static void DoPostProcessingPrivateWeb(
            Results results,
            SyntheticNodeSingleObjectTestResultsData syntheticNodeSingleObjectTestResultsData,
            SyntheticNodeTest test,
            IDictionary<byte, CaptureFileData> dictionaryCaptureFileData,
            List<CaptureFileData> additionalCaptureFileDataWithFilename,
            bool doVerifyOnError,
            MivoRia.Common.Core.Log.Logger log,
            byte transactionStepIndex,
            bool checkPageSpeedAndTextCapture,
            bool isResponseContentJsonEscaped = false)
        {
            AvailableMonitorType monitorType = results.MonitorTypeValue;
            bool isTransactional = test.IsTransactionalTest;

            TestWaterfall testWaterfall = syntheticNodeSingleObjectTestResultsData.ConvertToTestWaterfall();

            LoggerOptions waterfallLogOptions = log != null ? log.OptionsInfo & ~LoggerOptions.InfoFile : LoggerOptions.none;
            SyntheticNodeEmulatedTestResultsData firstStep = syntheticNodeSingleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;
            SyntheticNodeEmulatedTestResultsData nextStep = firstStep == null ? null : firstStep.NextStep;
            // The Results object is passed on for post-waterfalls only on the last step (no
            // nextStep) and only when this is not a verify-on-error run. Each recursive call for
            // the following step works this out again, so only the final step of an emulated
            // transaction carries it.
            Results resultsPostWaterfalls = !doVerifyOnError && null == nextStep ? results : null; // Recursion is within this method using nextStep so filter at the end after recursion for post-waterfalls on emulated tests that are not in error.

            bool hasError = false;
            bool hasErrorPage = false;
            if (firstStep != null)
            {
                SyntheticNodeEmulatedTestResultsData resultsFirstStep = firstStep.FirstStep;
                // ErrorCode 50107 on the first step counts as both an error and an error page for
                // the whole transaction. This takes priority over the last-step checks below.
                if (resultsFirstStep.PageMetric.ErrorCode == 50107)
                {
                    hasError = true;
                    hasErrorPage = true;
                }
                else if (SyntheticNodeUtility.AllowCaptureOnErrorDataForAllTransactionSteps)
                {
                    // With capture-on-error enabled for all steps, the error state comes from the
                    // last step of the chain, not from the current one.
                    SyntheticNodeEmulatedTestResultsData resultsLastStep = firstStep.LastStep;
                    hasError = resultsLastStep.HasError;
                    hasErrorPage = resultsLastStep.HasErrorPage;
                }
                else if (nextStep != null && nextStep.NextStep == null)
                {
                    hasError = nextStep.HasError;
                    hasErrorPage = nextStep.HasErrorPage;
                }
                
                if (!string.IsNullOrEmpty(firstStep.TransactionCommandFailure))
                {
                    // The user name is replaced as a whole word, but the password is replaced
                    // anywhere in the text. A password embedded inside a longer token is still
                    // hidden.
                    firstStep.TransactionCommandFailure = StringUtility.WholeWordReplace(firstStep.TransactionCommandFailure, test.AuthenticationUserName, LoggerUtility.HiddenPasswordValue);

                    bool replaced;
                    firstStep.TransactionCommandFailure = StringUtility.Replace(firstStep.TransactionCommandFailure, test.AuthenticationPasswordInternal, LoggerUtility.HiddenPasswordValue, out replaced);
                }
            }

            if (firstStep != null)
            {
                // A step index is passed only for transactional tests. For single-page tests the
                // critical path gets null instead of step 0.
                firstStep.CalculateCriticalPath(log, isTransactional ? (int?)transactionStepIndex : null);
            }

            // A verify-on-error run is a first attempt that will be repeated. Its captured data is
            // reset instead of checked, so no captures or page speed results come from a run that
            // is thrown away.
            if (!doVerifyOnError)
            {
                if (checkPageSpeedAndTextCapture)
                {
                    if (test.DoRunPageSpeed || monitorType == AvailableMonitorType.PageSpeed)
                    {
                        if (syntheticNodeSingleObjectTestResultsData is SyntheticNodeEmulatedTestResultsData)
                        {
                            // Convert Http Response Content into XML to be applied to Page Speed rule evaluated by xpath.
                            SyntheticNodeWaterfallMetric finalMetric = syntheticNodeSingleObjectTestResultsData.PageMetric.GetFinalMetric();
                            XmlDocument xmlDocument = null;
                            // The XML tree is built only for HTML pages or frames that have
                            // content. CheckRunPageSpeed is called even when xmlDocument stays
                            // null.
                            if (finalMetric.TagType != null)
                            {
                                if (finalMetric.TagType == AvailableTagType.HtmlPage || finalMetric.TagType == AvailableTagType.HtmlFrame)
                                {
                                    if (!string.IsNullOrEmpty(finalMetric.HttpResponseContent))
                                    {
                                        LoggerTimer loggerTimer = new LoggerTimer(log, "Parse HttpResponseContent into HTML tree");
                                        xmlDocument = XmlUtility.ParseXmlRawUsingHtmlRules(finalMetric.HttpResponseContent);
                                        loggerTimer.Stop();
                                    }
                                }
                            }

                            SyntheticNodeCheckUtility.CheckRunPageSpeed(test, monitorType, testWaterfall, syntheticNodeSingleObjectTestResultsData, xmlDocument, log, waterfallLogOptions);
                        }
                    }

                    if (nextStep != null && nextStep.HasLoaded)
                    {
                        // && binds tighter than ||, so either condition can trigger the final
                        // snapshot. The first is "capture on error and some error seen". The
                        // second is "capture on error page and some error page seen".
                        if (test.DoCaptureSnapshotFinalOnError && (hasError || nextStep.HasError) ||
                            test.DoCaptureSnapshotFinalOnErrorPage && (hasErrorPage || nextStep.HasErrorPage))
                        {
                            SyntheticNodeTestResultsData syntheticNodeTestResultsData = nextStep as SyntheticNodeTestResultsData;
                            if (syntheticNodeTestResultsData != null && syntheticNodeTestResultsData.ScreenShotHarLogObject != null)
                            {
                                // Capture data is kept one entry per step index. The entry is
                                // created on first use and reused by later checks for the same
                                // step.
                                if (!dictionaryCaptureFileData.TryGetValue(transactionStepIndex, out CaptureFileData captureFileData))
                                {
                                    captureFileData = new CaptureFileData(test.SyntheticLocationId);
                                    captureFileData.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
                                    dictionaryCaptureFileData[transactionStepIndex] = captureFileData;
                                }

                                syntheticNodeTestResultsData.ScreenShotHarLogObject.HandleScreenShotFinalCaptureData(syntheticNodeTestResultsData, test, captureFileData, hasError, hasErrorPage, log);
                            }
                        }
                    }

                    SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, test, testWaterfall, transactionStepIndex, syntheticNodeSingleObjectTestResultsData.ActualRuntime, hasError || syntheticNodeSingleObjectTestResultsData.HasError, hasErrorPage || syntheticNodeSingleObjectTestResultsData.HasErrorPage, dictionaryCaptureFileData, log, isResponseContentJsonEscaped);
                }
            }
            else
            {
                syntheticNodeSingleObjectTestResultsData.ResetCapturedData();
            }

            if (!IsInTestMode)
            {
                TestWaterfall.LogWaterfallResults(testWaterfall, monitorType, syntheticNodeSingleObjectTestResultsData,
                                                  SyntheticNodeUtility.ShowWaterfall, null, false, log, waterfallLogOptions, transactionStepIndex, isTransactional, resultsPostWaterfalls);
            }
            else
            {
                // In test mode, waterfalls also go to the CSV file. The lock stops concurrent jobs
                // from interleaving writes to that shared output.
                waterfallLogOptions |= LoggerOptions.TestMode;
                lock (_lockWaterfall)
                {
                    TestWaterfall.LogWaterfallResults(testWaterfall, monitorType, syntheticNodeSingleObjectTestResultsData,
                                                      SyntheticNodeUtility.ShowWaterfall, EmulatedWinHttpJobPool.OutputWaterfallCsvFile, true, log, waterfallLogOptions, transactionStepIndex, isTransactional, resultsPostWaterfalls);
                }
            }

            if (nextStep != null)
            {
                // The recursion goes through the public wrapper, so additional capture files are
                // never passed to later steps. The step index is a byte and wraps to 0 after 255.
                DoPostProcessingWeb(results, nextStep, test, dictionaryCaptureFileData, doVerifyOnError, log, (byte)(transactionStepIndex + 1), checkPageSpeedAndTextCapture, isResponseContentJsonEscaped);
            }
        }

        public static void DoPostProcessingNonWeb(
            AvailableMonitorType monitorType,
            object results,
            PrimaryBaseSyntheticNodeTestResultsData primaryBaseSyntheticNodeTestResultsData,
            SyntheticNodeTest test,
            IDictionary<byte, CaptureFileData> dictionaryCaptureFileData,
            bool doVerifyOnError,
            MivoRia.Common.Core.Log.Logger log,
            byte transactionStepIndex = 0,
            bool checkTextCapture = true,
            bool isResponseContentJsonEscaped = false)
        {
            LoggerOptions waterfallLogOptions = log != null ? log.OptionsInfo & ~LoggerOptions.InfoFile : LoggerOptions.none;

            if (!doVerifyOnError)
            {
                if (checkTextCapture && results != null)
                {
                    // Text capture here applies only to the two ping types. Other non-web monitor
                    // types only get their waterfall logged.
                    if (monitorType == AvailableMonitorType.Ping || monitorType == AvailableMonitorType.SyntheticPing)
                    {
                        SyntheticNodeCheckUtility.CheckTextCaptureData(monitorType, test, results, transactionStepIndex, primaryBaseSyntheticNodeTestResultsData.ActualRuntime, false, false, dictionaryCaptureFileData, log, isResponseContentJsonEscaped);
                    }
                }
            }
            else
            {
                primaryBaseSyntheticNodeTestResultsData.ResetCapturedData();
            }

            LogWaterfallResults(results, monitorType, primaryBaseSyntheticNodeTestResultsData, log);
        }

        public static void LogWaterfallResults(object monitorData, AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData resultsData, Logger log)
        {
            if (log != null && SyntheticNodeUtility.ShowWaterfall)
            {
                LoggerOptions loggerOptions = LoggerOptions.DebugCommands;
                if (IsInTestMode)
                {
                    loggerOptions |= LoggerOptions.TestMode;
                }

                StringBuilder sbWaterfall = new StringBuilder();
                // monitorData is formatted through its ToString. A null value gives an empty body
                // under the acronym header.
                sbWaterfall.AppendFormat("<< {0} >>\r\n{1}", SyntheticNodeUtility.GetMonitorTypeAcronym(monitorType), monitorData);

                if (resultsData != null)
                {
                    // Alerts, ping, traceroute and DNS trace are appended as extra sections. Ping
                    // is skipped when the monitor itself is a ping type, and traceroute when it is
                    // a traceroute type, so the primary data is not printed twice.
                    if (0 < resultsData.CountTriggeredAlertGroupItems)
                    {
                        sbWaterfall.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< ALERTS >>\r\n{0}", resultsData.GetTriggeredAlertGroupItemsString(false));
                    }

                    IDebugOnErrorTestResultsData debugResultsData = resultsData as IDebugOnErrorTestResultsData;
                    if (debugResultsData != null && !SyntheticNodeUtility.IsSyntheticDnsMonitorType(monitorType))
                    {
                        if (!SyntheticNodeUtility.IsSyntheticPingMonitorType(monitorType))
                        {
                            PingData ping = debugResultsData.Ping;
                            if (ping != null)
                            {
                                sbWaterfall.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< {0} >>\r\n{1}", SyntheticNodeUtility.GetMonitorTypeAcronym(ping.PingType.GetValueOrDefault(AvailableMonitorType.Ping)), ping);
                            }
                        }
                        if (!SyntheticNodeUtility.IsSyntheticTraceRouteMonitorType(monitorType))
                        {
                            TraceRouteData traceRoute = debugResultsData.TraceRoute;
                            if (traceRoute != null)
                            {
                                sbWaterfall.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< {0} >>\r\n{1}", SyntheticNodeUtility.GetMonitorTypeAcronym(traceRoute.TraceRouteType.GetValueOrDefault(AvailableMonitorType.Traceroute)), traceRoute);
                            }
                        }
                        if (debugResultsData.DnsTrace != null)
                        {
                            sbWaterfall.AppendFormat(CultureInfo.InvariantCulture, "\r\n<< DNSTRACE >>\r\n{0}", debugResultsData.DnsTrace);
                        }
                    }
                }

                log.Info(sbWaterfall.ToString(), loggerOptions);
            }
        }

        /// <summary>
        /// Signals the event that indicates the test job queue is empty, i.e. all test
        /// jobs have finished processing.  This event is only used in testing and will 
        /// not be signaled during normal operation.
        /// </summary>
        protected static void SetEventTestModeQueueEmpty()
        {
            _eventTestModeQueueEmpty.Set();
        }
        #endregion // Static Methods

        protected BaseJob()
        {
        }

        #region Overrides

        /// <summary>
        /// Calls <see cref="Run"/> and then <see cref="ProcessResult(bool)"/>
        /// </summary>
        /// <returns>On success, returns true.</returns>
        public override bool DoWork()
        {
            bool result = true;
            bool webPageRunResult = true;
            MivoRia.Common.Core.Log.Logger log = (MivoRia.Common.Core.Log.Logger)Log;
            try
            {
                // Each pass handles one dequeued test and closes it before the next Dequeue. An
                // exception from Run or ProcessResult leaves the loop, so Close then runs once in
                // the finally block instead.
                while (Dequeue())
                {
                    RestartStopWatch();

                    try
                    {
                        webPageRunResult = Run();
                        ProcessResult(webPageRunResult);
                    }
                    catch (Exception ex)
                    {
                        // The current monitor type is dropped before rethrowing. Otherwise
                        // MonitorType would keep returning the same entry, and the next job run
                        // would start on the type that just failed.
                        RemoveNextMonitorType();
                        log?.Warn(ex, "test_id=" + _test?.TestKey + " : During Run() or ProcessResult() call, preventing infinite loop logic by continuing to ProcessResult.");
                        // Rethrown so the outer handler can remove the test from the schedule
                        // server's in-queue dictionary and report false.
                        throw;
                    }

                    Close();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                result = false;
                log?.Info(ex);
            }
            finally
            {
                if (!result)
                {
                    // Close is called here only on failure. On success every dequeued test was
                    // already closed inside the loop, so calling it again would close twice.
                    Close();
                }
            }
            return result;
        }

        protected override void Initialize()
        {
            bool isInTestMode = IsInTestMode;

            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            // The metric job may be missing only in test mode. In normal operation a missing
            // instance stops initialization.
            if (!isInTestMode && _timeIntervalMetricJob == null)
            {
                throw new InvalidOperationException("The 'TimeIntervalMetricJob' has not been instantiated.");
            }

            base.Initialize();
        }
        #endregion // Overrides

        protected virtual int CalculateTotalTestTimeMSec()
        {
            // The elapsed seconds are converted to milliseconds and clamped at 0. For example,
            // 1.2345 s gives 1235 ms. This also stops the stopwatch.
            int result = Math.Max(0, (int)Math.Round(1000 * _stopWatch.Stop(), 0));
            return result;
        }

        /// <summary>
        /// Handles the exception by removing the test from the schedule server request job's in-queue dictionary.
        /// Called within the try/catch of <see cref="DoWork()"/> and takes a System.Exception parameter for error handling.
        /// </summary>
        /// <param name="ex">The exception to be handled.</param>
        protected virtual void HandleException(Exception ex)
        {
            BaseScheduleServerRequestJob scheduleServerRequestJob = ScheduleServerRequestJobObject;
            if (scheduleServerRequestJob != null)
            {
                scheduleServerRequestJob.RemoveFromInQueueDictionary(_test);
            }
        }

        internal virtual void Close()
        {
        }

        #region Protected Methods

        /// <summary>
        /// Restarts the stop watch and records the start time.
        /// </summary>
        protected void RestartStopWatch()
        {
            _stopWatch.Start();
            _startTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Adds the specified <see cref="AvailableMonitorType"/> to the <see cref="_listNextMonitorTypes"/> list.
        /// Only adds when the list is empty or the test is not an instantaneous test.
        /// </summary>
        /// <param name="monitorType">The <see cref="AvailableMonitorType"/> to process next.</param>
        protected void AddNextMonitorType(AvailableMonitorType monitorType)
        {
            // An instantaneous test (nonzero InstantaneousId) queues at most one monitor type.
            // Tests without an instantaneous id can queue several, and they are processed in
            // order.
            if (0 == _listNextMonitorTypes.Count || 0 == _test.InstantaneousId)
            {
                _listNextMonitorTypes.Add(monitorType);
            }
        }

        /// <summary>
        /// Removes the first <see cref="AvailableMonitorType"/> from <see cref="_listNextMonitorTypes"/> list.
        /// </summary>
        protected void RemoveNextMonitorType()
        {
            if (0 < _listNextMonitorTypes.Count)
            {
                _listNextMonitorTypes.RemoveAt(0);
            }
        }

        /// <summary>
        /// Logs waterfall results using <see cref="MonitorType"/>.
        /// </summary>
        /// <param name="monitorData">The monitor specific data which was captured.</param>
        protected void LogWaterfallResults(object monitorData)
        {
            LogWaterfallResults(monitorData, MonitorType, _results?.PrimaryBaseSyntheticNodeTestResults, Log as MivoRia.Common.Core.Log.Logger);
        }

        /// <summary>
        /// Logs waterfall results using specified <see cref="AvailableMonitorType"/>.
        /// </summary>
        /// <param name="monitorData">The monitor specific data which was captured.</param>
        /// <param name="monitorType">The <see cref="AvailableMonitorType"/> being processed.</param>
        protected void LogWaterfallResults(object monitorData, AvailableMonitorType monitorType)
        {
            LogWaterfallResults(monitorData, monitorType, _results?.PrimaryBaseSyntheticNodeTestResults, Log as MivoRia.Common.Core.Log.Logger);
        }

        /// <summary>
        /// Verifies that all <see cref="Job"/> pool queues have been instantiated.
        /// </summary>
        protected void VerifyJobPoolQueues()
        {
            // Missing pools are tolerated in test mode, and while an IE browser response listener
            // instance is active. In those cases the fields may stay null, and later enqueues
            // check for null before use.
            bool isVerifyNormal = !IsInTestMode && (!ScheduleServerRequestJob.IsBrowserResponseListenerActive || ScheduleServerRequestJob.Instance == null || !ScheduleServerRequestJob.Instance.IsIEBrowserInstance);

            _logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
            if (isVerifyNormal && _logServerResponseQueueJobPool == null)
            {
                throw new InvalidOperationException("The 'LogServerResponseQueueJobPool' has not been instantiated.");
            }

            _scheduleServerResponseQueueJobPool = ScheduleServerResponseQueueJobPool.Instance;
            if (isVerifyNormal && _scheduleServerResponseQueueJobPool == null)
            {
                throw new InvalidOperationException("The 'ScheduleServerResponseQueueJobPool' has not been instantiated.");
            }

            _apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance;
            if (isVerifyNormal && _apiRealTimeSummaryQueueJobPool == null)
            {
                throw new InvalidOperationException("The 'ApiRealTimeSummaryQueueJobPool' has not been instantiated.");
            }

            _webhookTestQueueJobPool = WebhookTestQueueJobPool.Instance;
            if (isVerifyNormal && _webhookTestQueueJobPool == null)
            {
                throw new InvalidOperationException("The 'WebhookTestQueueJobPool' has not been instantiated.");
            }
        }

        /// <summary>
        /// Enqueues the test <see cref="Results"/> to the schedule server and log server queues.
        /// </summary>
        protected void EnqueueForServers(bool isEnqueuedForLogServer)
        {
            if (_doVerifyOnError)
            {
                // A verify-on-error run is reported to the schedule server only when at most one
                // monitor type remains. It returns before any monitor type is removed, because the
                // verifying run still has to be processed.
                if (1 >= _listNextMonitorTypes.Count && _scheduleServerResponseQueueJobPool != null)
                {
                    _scheduleServerResponseQueueJobPool.Enqueue(_results);
                }
                return;
            }

            // The finished monitor type is removed first, so hasNextMonitorTypes reflects only the
            // types still pending.
            RemoveNextMonitorType();
            Logger log = Log as Logger;

            bool hasNextMonitorTypes = HasNextMonitorTypes;

            if (!_isInTestMode)
            {
                // Results go to the schedule server once, after the last monitor type, and only
                // when there is no secondary result set.
                if (!hasNextMonitorTypes && _results.ResultsDataSecondary == null && _scheduleServerResponseQueueJobPool != null)
                {
                    _scheduleServerResponseQueueJobPool.Enqueue(_results);
                }

                // The caller passes true when the log server already received these results, which
                // prevents a duplicate entry.
                if (!isEnqueuedForLogServer && _logServerResponseQueueJobPool != null)
                {
                    _logServerResponseQueueJobPool.Enqueue(_results);
                }
            }
            else if (log != null)
            {
                ValidateBinaryResults(_results, log);

                // In test mode without the summary pool, the API post data is only logged when
                // ShowApi is on.
                if (ApiRealTimeSummaryQueueJobPool.ShowApi && _apiRealTimeSummaryQueueJobPool == null)
                {
                    ApiRealTimeSummaryQueueJobPool.LogApiPostData(log, _results, _test);
                }
            }

            if (!hasNextMonitorTypes)
            {
                BaseScheduleServerRequestJob scheduleServerRequestJob = ScheduleServerRequestJobObject;
                if (scheduleServerRequestJob != null)
                {
                    scheduleServerRequestJob.RemoveFromInQueueDictionary(_test);
                    // After the last monitor type, the test leaves the in-queue dictionary before
                    // a new schedule request is made. This lets the same test be scheduled again.
                    scheduleServerRequestJob.MakeRequest(0);
                }
            }
        }

        /// <summary>
        /// Enqueues test for webhook request.
        /// </summary>
        protected void EnqueueForWebhook(MivoRia.Common.Core.Log.Logger log)
        {
            // A webhook URL takes priority. The real-time summary branch only logs a warning when
            // the URL or the format is missing, and enqueues nothing.
            if (_test.HasApiPostUrlRealTime)
            {
                // _webhookTestQueueJobPool is set only by VerifyJobPoolQueues. It must have run
                // and found the pool before this call.
                // snsvctest (test mode, -api_url) has no webhook pool: the results go straight to the real-time summary pool.
                var wasEnqueued = _webhookTestQueueJobPool != null ? _webhookTestQueueJobPool.Enqueue(_test)
                    : _apiRealTimeSummaryQueueJobPool != null && _apiRealTimeSummaryQueueJobPool.Enqueue(_results, _test);

                if (wasEnqueued)
                {
                    log?.Debug($"Enqueued test for webhook (with TestId={_test.TestId}, ReportWindowTime={_test.ReportWindowTime}).");
                }
                else
                {
                    log?.Warn($"Failed to enqueue test for webhook (with TestId={_test.TestId}, ReportWindowTime={_test.ReportWindowTime}).");
                }
            }
            else if (_test.DoApiRealTimeSummary)
            {
                if (string.IsNullOrEmpty(_test.ApiPostUrlRealTime) || _test.ApiPostUrlRealTimeFormatType == AvailableApiPostFormatType.none)
                {
                    string webhookUrl = string.IsNullOrEmpty(_test.ApiPostUrlRealTime) ? @"n/a" : _test.ApiPostUrlRealTime;
                    log?.Warn($"Encountered test with webhook but missing one other required item: webhook URL: {webhookUrl}. Format: {_test.ApiPostUrlRealTimeFormatType}");
                }
            }
        }

        #endregion // Protected Methods
    }
}
