/*
 * Takes queued browser result payloads one at a time and turns each into a Results object
 * according to the browser that produced it. Chrome data is a newline-separated set of JSON
 * records read through a HAR container. Safari and IE payloads carry results already built, and
 * the test-engine branch builds none. The results are then stamped with a tracing id, checked for
 * alerts, post-processed and passed to the schedule-server response, log and webhook pools, with
 * capture files uploaded. Per-item state lives in instance fields that Run resets, so items are
 * handled one after another, and Initialize must run first to resolve the pools and jobs used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Har;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Synthetic.Library.BusinessObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Job whose DoWork loop consumes BrowserResultsData from the browser results pool; the fields
    /// below carry state for the item being processed and are reset at the start of each Run.
    /// </summary>
    public class BrowserResultsJob : MivoRia.Common.Core.Threading.Job
    {
        /// <summary>
        /// Metric key under which Run records the payload's DataLength for each processed item.
        /// </summary>
        private const string TimeIntervalKeyBrowserResponseData = "browser-response-data";
        /// <summary>
        /// Metric key under which Run records the processing time in milliseconds measured by
        /// _stopWatch.
        /// </summary>
        private const string TimeIntervalKeyBrowserResponseSpan = "browser-response-span";
        /// <summary>
        /// Standard .NET round-trip date/time format specifier.
        /// </summary>
        private const string RoundTripDateTimeFormat = "o";

        #region Fields
        private ApiRealTimeSummaryQueueJobPool _apiRealTimeSummaryQueueJobPool;       
        /// <summary>
        /// Set by DoIEProcessing when a Chrome follow-up run of the same test was queued; while
        /// true, Run skips the early schedule-server enqueue and does not release the test or
        /// request new work.
        /// </summary>
        private bool _hasNextMonitorTypes;
        /// <summary>
        /// Set by DoChromeProcessing once results exist; Run passes it to CheckAlerts in two
        /// argument positions.
        /// </summary>
        private bool _isChromeAndHasFinishedProcessing;
        /// <summary>
        /// True when the third Chrome record (response content) was parsed as escaped JSON;
        /// forwarded to the web post-processing calls.
        /// </summary>
        private bool _isResponseContentJsonEscaped;                                   
        /// <summary>
        /// The item currently being processed; assigned by Dequeue, and a null value ends the
        /// DoWork loop.
        /// </summary>
        private BrowserResultsData _data;                 
        private BrowserResultsQueueJobPool _browserResultsQueueJobPool;               
        private LogServerResponseQueueJobPool _logServerResponseQueueJobPool;         
        private NonBrowserScheduleServerRequestJob _nonBrowserScheduleServerRequestJob;
        /// <summary>
        /// Results built for the current item; Run treats null after the browser branch as failure.
        /// </summary>
        private Results _results;                                                     
        private ScheduleServerRequestJob _scheduleServerRequestJob;                   
        private ScheduleServerResponseQueueJobPool _scheduleServerResponseQueueJobPool;
        /// <summary>
        /// Built by DoChromeProcessing; Run disposes the previous one before each item.
        /// </summary>
        private ScreenShotHarLogContainer _harLogContainer;                           
        private SyntheticNodeTest _test;                                              
        private TimeIntervalMetricJob _timeIntervalMetricJob;                         
        private WebhookTestQueueJobPool _webhookTestQueueJobPool;
        private ILegacyTraceHeaderProvider _traceHeaderProvider;
        /// <summary>
        /// Capture files keyed by step index, so key 0 belongs to the first step;
        /// DoSafariProcessing replaces this reference with the payload's own dictionary.
        /// </summary>
        private SortedDictionary<byte, CaptureFileData> _dictionaryCaptureFileData = new SortedDictionary<byte, CaptureFileData>();
        /// <summary>
        /// Measures per-item processing time; Stop's return is multiplied by 1000 and rounded, so
        /// it is treated as seconds.
        /// </summary>
        private StopWatch _stopWatch = new StopWatch();

        #endregion

        #region Properties

        /// <summary>
        /// Prefers the non-browser schedule request job and falls back to the browser one; Run uses
        /// it to release the finished test and ask for more work.
        /// </summary>
        public BaseScheduleServerRequestJob ScheduleServerRequestJobObject
        {
            get
            {
                BaseScheduleServerRequestJob scheduleServerRequestJobObject = _nonBrowserScheduleServerRequestJob;
                if (scheduleServerRequestJobObject == null) { scheduleServerRequestJobObject = _scheduleServerRequestJob; }
                return scheduleServerRequestJobObject;
            }
        }
        #endregion

        #region Ctor

        public BrowserResultsJob()
        {
        }

        #endregion

        #region Work

        /// <summary>
        /// Drains the pool until it is empty or a Run returns false; a false Run stops this pass
        /// with the remaining items left in the pool, and the method returns true once the loop
        /// ends.
        /// </summary>
        public override bool DoWork() 
        {
            while (Dequeue()) 
            {
                if (!Run()) 
                {
                    break;
                }
            }
            
            return true;
        }
        #endregion

        /// <summary>
        /// Caches the singletons this job talks to. Only the browser results pool and the schedule
        /// request job are checked here and throw when missing; the log-server pool,
        /// schedule-server response pool and metric job are null-checked where they are used.
        /// base.Initialize runs last, so a failed check stops initialization before it.
        /// </summary>
        protected override void Initialize()
        {
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            _logServerResponseQueueJobPool = LogServerResponseQueueJobPool.Instance;
            _scheduleServerResponseQueueJobPool = ScheduleServerResponseQueueJobPool.Instance;
            _apiRealTimeSummaryQueueJobPool = ApiRealTimeSummaryQueueJobPool.Instance;
            _nonBrowserScheduleServerRequestJob = NonBrowserScheduleServerRequestJob.Instance;
            _webhookTestQueueJobPool = WebhookTestQueueJobPool.Instance;
            _traceHeaderProvider = TemporaryManualContainerSingleton.Instance.TraceHeaderProvider;

            _browserResultsQueueJobPool = BrowserResultsQueueJobPool.Instance;

            if (_browserResultsQueueJobPool == null)
            {
                throw new InvalidOperationException("The 'BrowserResultsQueueJobPool' has not been instantiated.");
            }

            _scheduleServerRequestJob = ScheduleServerRequestJob.Instance;

            if (_scheduleServerRequestJob == null)
            {
                throw new InvalidOperationException("The 'ScheduleServerRequestJob' has not been instantiated.");
            }

            base.Initialize();
        }

        #region Methods
        /// <summary>
        /// Stores the next item in _data; an empty pool returns false, which ends the DoWork loop.
        /// </summary>
        private bool Dequeue()
        {
            _data = _browserResultsQueueJobPool.Dequeue();

            return _data != null;
        }

        /// <summary>
        /// Process the 4 components that create swl for IE browser
        /// </summary>
        /// <returns></returns>
        private bool Run()
        {
            // Becomes Run's return value: false when no results were produced or an exception was
            // caught.
            bool run                        = true;   
            var  log                        = Log as Logger;
            // Stays true for the IE branch, whose helper returns nothing.
            bool doFinalCaptureOnDefaultSnapshot = true;

            // Determine whether we are processing for IE or Chrome browser.
            bool isChrome                   = _data.HasChromeData;
            bool isSafari                   = _data.SafariResults != null;
            bool isTestEng                  = _data.TestEngData != null;
            
            // Label passed to LogTestEnd; Chrome wins over Safari when both are present, and
            // test-engine payloads fall through to the IE label.
            string browserType              = isChrome ? "BrowserChrome" : isSafari ? "BrowserSafari" : "BrowserIE";
            // Weight passed to both metrics: 2 for Chrome items, otherwise 1.
            int numberOfStepsPerTransaction = isChrome ? 2 : 1; // Chrome browser contains both response data and iframe data

            _isChromeAndHasFinishedProcessing = false;      // to be used to set graph node.etc used fir chrome when it starts with sending back the response data

            // Clears state left by the previous item before any branch runs.
            _dictionaryCaptureFileData.Clear();
            _hasNextMonitorTypes              = false;
            _isResponseContentJsonEscaped     = false;      //  to indicate if the Response Content Json needs to be Escaped before sending to Server.

            // Disposes the previous item's HAR container; only the Chrome branch creates a new
            // one.
            ObjectUtility.SafeDispose(ref _harLogContainer);
            // Reset to null so that a branch producing nothing leaves run false and the test is
            // reassigned.
            _results = null;
            _test    = _data.Test;

            // Starting time to use when calculating the amount of time spent processing the data after the user is viewing the results.  
            _stopWatch.Start();

            // Filled only by the emulated post-processing call, then uploaded one file at a time
            // near the end of the run.
            List<CaptureFileData> additionalCaptureFiles = new List<CaptureFileData>();
            
            try 
            {
                // Branches are tried in the order Chrome, Safari, test-engine, IE, and only the
                // first match runs.
                if (isChrome) 
                {
                    doFinalCaptureOnDefaultSnapshot = DoChromeProcessing(log);
                } 
                else if (isSafari)
                {
                    doFinalCaptureOnDefaultSnapshot = DoSafariProcessing();
                }
                else if (isTestEng) 
                {
                    doFinalCaptureOnDefaultSnapshot = DoTestEngResultsProcessing();
                }
                else
                {
                    DoIEProcessing();
                }

                // Example: the test-engine helper sets no results, so run is false and the else
                // branch hands the test back with ReassignToBusyPending.
                run = (_results != null);

                if (run) 
                {
                    // Update temporary node test time with value from _data
                    SyntheticNodeCheckUtility.SetTemporaryNodeTestTimeFromTestStartTime(_results.PrimaryBaseSyntheticNodeTestResults, _data.TestStartTime);

                    // Extract tracingId
                    string tracingId = _traceHeaderProvider.ExtractTraceIdFromHeader(_test);

                    // Assign tracingId to results
                    _results.PrimaryBaseSyntheticNodeTestResults.TracingId = tracingId;

                    // Assign tracingId to emulated steps results
                    if (_results.PrimaryBaseSyntheticNodeTestResults != null)
                    {
                        // Walks the emulated step chain through NextStep; when the primary results
                        // are not emulated (streaming), the cast gives null and the loop body
                        // never runs.
                        for (SyntheticNodeEmulatedTestResultsData result = 
                                _results.PrimaryBaseSyntheticNodeTestResults as SyntheticNodeEmulatedTestResultsData; 
                             result != null; 
                             result = result.NextStep)
                        {
                            result.TracingId = tracingId;
                        }
                    }
                }

                // Sends results to the schedule-server response pool before alerts and
                // post-processing, and regardless of doFinalCaptureOnDefaultSnapshot; it is
                // skipped while a follow-up monitor type is pending.
                if (run && !_hasNextMonitorTypes && _scheduleServerResponseQueueJobPool != null) 
                {
                    // Process the results locally within the same process. Enqueue for log without waiting for final capture.
                    _scheduleServerResponseQueueJobPool.Enqueue(_results);
                }

                // Non-short-circuit & evaluates both flags. When the Chrome verify-on-error first
                // pass set the capture flag false, run is still true, so neither this block nor
                // the reassignment branch runs and the stored results wait for the second pass.
                if (doFinalCaptureOnDefaultSnapshot & run) 
                {
                    // Add _results to Webhook _queueTests only if results are for a test of ScheduleApiType.WebhookRealTime.
                    // Only enqueueing for Webhook if this current this was the final monitor type and
                    // if the tasks were complete.  This will ensure that a transaction has completed and that the
                    // webhook may have all the data streamed in a file.
                    EnqueueForWebhook(log);
                    
                    // For emulated-plus tests the flag is set on the results before any
                    // post-processing or logging sees them.
                    var isEmulatedPlus = _test.IsEmulatedPlus;

                    if (isEmulatedPlus) { BaseResultsJob.SetEmulatedPlusFlag(_results, true); }

                    //--------------- start SPAWN LOGIC -----------

                    PrimaryBaseSyntheticNodeTestResultsData testResults =
                        _results.PrimaryBaseSyntheticNodeTestResults;

                    // Step chain for non-streaming tests; null for streaming tests, which selects
                    // the streaming branch further down.
                    SyntheticNodeEmulatedTestResultsData results             = !_test.DoStreaming ? testResults as SyntheticNodeEmulatedTestResultsData : null;

                    // Group number comes from the non-browser job's BrowserMonitorSetId, or 0 when
                    // that job is null.
                    testResults.GroupNumber = _nonBrowserScheduleServerRequestJob?.BrowserMonitorSetId ?? 0;

                    if (results != null)
                    {
                        // Content zones and host collections are checked only for emulated
                        // (non-streaming) results.
                        SyntheticNodeCheckUtility.CheckContentZonesHostCollectionsData(results, _test, false, log);
                    }

                    // Check alerts now if we are not doing the Alert check within the LogServedRequest.
                    bool moveToLog = SyntheticNodeCheckUtility.CheckAlerts(_results, _test, true, _isChromeAndHasFinishedProcessing, _isChromeAndHasFinishedProcessing, log, false);

                    // Check if on the incoming Command the characters for username and/ or password were displayed as part of the transaction command string. 
                    // If that is the case replace them with *****.
                    if (results != null && !string.IsNullOrEmpty(results.TransactionCommandFailure))
                    {
                        // The user name is replaced as a whole word, while the password uses a
                        // plain substring replace, so a password inside a longer token is masked
                        // too.
                        results.TransactionCommandFailure = StringUtility.WholeWordReplace(results.TransactionCommandFailure, _test.AuthenticationUserName, "******");
                        results.TransactionCommandFailure = StringUtility.Replace(results.TransactionCommandFailure, _test.AuthenticationPasswordInternal, "******", out bool removedSearch);
                    }

                    // Emulated non-Safari results get waterfall index validation and the
                    // post-processing variant that can fill additionalCaptureFiles; Safari runs
                    // the text capture check first and then plain post-processing; streaming
                    // results take the last branch.
                    if (results != null && !isSafari)
                    {
                        results.ValidateWaterfallIndexes(_test, log);
                        BaseJob.DoPostProcessingWithAdditionalCaptureFilesWeb(_results, results, _test, _dictionaryCaptureFileData, additionalCaptureFiles, false, log, 0, isChrome, _isResponseContentJsonEscaped);
                    }
                    else if (results != null && isSafari)
                    {
                        //has to happen after we've checked alerts and or snapshot final and validated waterfalls
                        SyntheticNodeCheckUtility.CheckTextCaptureData(_results.MonitorTypeValue, _test, results.ConvertToTestWaterfall(), 0, results.ActualRuntime, results.HasError, results.HasError, _dictionaryCaptureFileData, log, false);
                        // Safari post-processing uses the capture dictionary taken from the
                        // payload in DoSafariProcessing.
                        BaseJob.DoPostProcessingWeb(_results, results, _test, _dictionaryCaptureFileData, false, log, 0, isChrome, _isResponseContentJsonEscaped);
                    }
                    else
                    {
                        // Capture file for the single streaming step, stored at key 0 when
                        // present.
                        CaptureFileData captureFileData =
                             0 < _dictionaryCaptureFileData.Count ? _dictionaryCaptureFileData[0] : null;

                        SyntheticNodeStreamingTestResultsData streamingResult = testResults as SyntheticNodeStreamingTestResultsData;
                        StreamingData streamingData = streamingResult.Streaming;
                        bool hasError = streamingData.HasError;

                        // On a streaming error with a final-on-error snapshot option set, the
                        // final screenshot is written into the key-0 capture file, which is
                        // created with the test's location id and data-center flag when missing.
                        if (hasError && (_test.DoCaptureSnapshotFinalOnError || _test.DoCaptureSnapshotFinalOnErrorPage))
                        {
                            if (streamingResult.ScreenShotHarLogObject != null)
                            {
                                if (!_dictionaryCaptureFileData.TryGetValue(0, out captureFileData))
                                {
                                    captureFileData = new CaptureFileData(_test.SyntheticLocationId);
                                    captureFileData.StoreInDataCenter = _test.DoUploadCapturesToDataCenterCaptureServer;
                                    _dictionaryCaptureFileData[0] = captureFileData;
                                }

                                streamingResult.ScreenShotHarLogObject.HandleScreenShotFinalCaptureData(streamingResult, _test, captureFileData, true, true, log);
                            }
                        }

                        // Text capture check for streaming results uses the streaming data and its
                        // error flag for both error arguments.
                        SyntheticNodeCheckUtility.CheckTextCaptureData(_results.MonitorTypeValue, _test, streamingData, 0, testResults.ActualRuntime, hasError, hasError, _dictionaryCaptureFileData, log, false);

                        // Streaming waterfalls are logged under the BrowserIE monitor type,
                        // matching the type chosen for streaming in DoChromeProcessing.
                        BaseJob.LogWaterfallResults(((SyntheticNodeStreamingTestResultsData)_results.ResultsData).Streaming, AvailableMonitorType.BrowserIE, _results.PrimaryBaseSyntheticNodeTestResults, log);
                    }

                    // Test-end notification comes after post-processing and before capture uploads
                    // and the end log line.
                    HarmonyAgentUtility.NotifyTestEndIfEnabled(_test);

                    // Only upload screenshots in full waterfall charts are computed and uploaded
                    if ((isChrome || isSafari)) SyntheticNodeCheckUtility.UploadCaptureData(_dictionaryCaptureFileData);

                    // Additional capture files are uploaded one at a time for any browser type;
                    // the dictionary upload just above runs only for Chrome and Safari.
                    if (additionalCaptureFiles?.Count > 0)
                    {
                        foreach (CaptureFileData captureFileData in additionalCaptureFiles)
                        {
                            SyntheticNodeCheckUtility.UploadSingleCaptureDataFile(captureFileData);
                        }
                    }
                    
                    // Print the end the results.
                    _test.LogTestEnd(log, _results, _timeIntervalMetricJob, browserType);

                    // Only log server response if alert is triggered.
                    if (!moveToLog && _logServerResponseQueueJobPool != null) 
                    {
                        // Reached when CheckAlerts returned false. For emulated-plus tests, a new
                        // Results built from _results is enqueued with its request-headers flag
                        // set false.
                        Results resultsToLog = _results;
                        if(isEmulatedPlus) 
                        {
                            resultsToLog = new Results(_results);
                            resultsToLog.SyntheticNodeEmulatedTestResults.SetRequestHeadersFlag(false);
                        }
                        _logServerResponseQueueJobPool.Enqueue(resultsToLog);
                    }

                    // Release and request new work only when no follow-up monitor type was queued;
                    // otherwise the test stays in progress for the Chrome run queued by
                    // DoIEProcessing.
                    if (!_hasNextMonitorTypes) 
                    {
                        _browserResultsQueueJobPool.RemoveFromInProgress(_data);

                        // Request next Request only when there is no next MonitorType
                        BaseScheduleServerRequestJob scheduleServerRequestJobObject = ScheduleServerRequestJobObject;

                        if (scheduleServerRequestJobObject != null)
                        {
                            // The test is removed from the request job's in-queue tracking before
                            // MakeRequest, so that job no longer counts it as queued when it
                            // builds the next request.
                            scheduleServerRequestJobObject.RemoveFromInQueueDictionary(_test);
                            log?.From().Info($"Removed {_test.TestKey} from SSRJ._dictionaryInQueue, and triggering SSRJ.MakeRequest.");
                            scheduleServerRequestJobObject.MakeRequest(0, true);
                        }
                    }
                }
                else
                { 
                    // Let the ScheduleServerRequestJob know that we did not complete processing so we can put _test to play.
                    _scheduleServerRequestJob.ReassignToBusyPending(_test, isChrome);
                }
            } 
            catch (Exception ex) 
            {
                // Any failure, including the deliberate streaming-retry exception from
                // DoChromeProcessing, ends as run false and stops DoWork; ReassignToBusyPending is
                // not called on this path.
                run = false;

                if (log != null) 
                {
                    log.Exception(ex);
                }
            }

            // Example: a Stop result of 0.0127 becomes 12.7, which rounds to 12 ms.
            var processingTimeInMSec = (long)Math.Round(1000 * _stopWatch.Stop());
            var now                  = DateTime.UtcNow;

            // _data is still the current item, so both metrics describe this payload, weighted by
            // the step count and tagged with its success.
            _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyBrowserResponseData, now, numberOfStepsPerTransaction, run, _data.DataLength);
            _timeIntervalMetricJob?.AddMetric(TimeIntervalKeyBrowserResponseSpan, now, numberOfStepsPerTransaction, run, processingTimeInMSec);

            return run;
        }

        /// <summary>
        /// Turns the Chrome payload into results. ChromeData is split on newlines into HAR,
        /// screenshot, response content and optional application-data records. The return value is
        /// true only when results exist and were not held back for verify-on-error.
        /// </summary>
        private bool DoChromeProcessing(ILogger log)
        {
            bool doFinalCaptureOnDefaultSnapshot = false;
            string szChromeData = _data.ChromeData;

            string szHar                 = null;
            string szScreenshotData      = null;
            string szResponseContentData = null;
            string szApplicationData     = null;

            string[] strChromeData = szChromeData.Split('\n');

            JsonObject jsonHar                 = new JsonObject();
            JsonObject jsonScreenshotData      = null;
            JsonObject jsonResponseContentData = null;
            JsonObject jsonApplicationData     = null;

            // Example: "h\ns\nr" gives three records; "h\ns" gives two, so the whole string,
            // newline included, is parsed as the HAR.
            if (strChromeData.Length >= 3)
            {
                szHar                 = strChromeData[0];
                szScreenshotData      = strChromeData[1];
                szResponseContentData = strChromeData[2];
                szApplicationData     = strChromeData.Length >= 4 ? strChromeData[3] : null; // this is the 4th record in the array and is not required so do not throw an exception if size doesn't exist
            }
            else
            {
                szHar = szChromeData;
            }

            // The HAR record is parsed as a decoded string, while the other records are parsed as
            // escaped strings.
            jsonHar.Parse(szHar, JsonObject.StringType.Decoded);

            // Records of two or fewer characters are skipped, so "{}" yields no screenshot object.
            if (!string.IsNullOrEmpty(szScreenshotData) && 2 < szScreenshotData.Length)
            {
                jsonScreenshotData = new JsonObject();
                jsonScreenshotData.Parse(szScreenshotData, JsonObject.StringType.Escaped);
            }

            if (!string.IsNullOrEmpty(szResponseContentData) && 2 < szResponseContentData.Length)
            {
                jsonResponseContentData = new JsonObject();
                jsonResponseContentData.Parse(szResponseContentData, JsonObject.StringType.Escaped);
                _isResponseContentJsonEscaped = true;
            }

            if (!string.IsNullOrEmpty(szApplicationData) && 2 < szApplicationData.Length)
            {
                jsonApplicationData = new JsonObject();
                jsonApplicationData.Parse(szApplicationData, JsonObject.StringType.Escaped);
            }

            // The mobile type applies only to non-streaming tests.
            var streaming     = _test.DoStreaming;
            var isMobile      = !streaming && _test.DoBrowserMobile;
            var isSpinningWeb = _test.MonitorTypeId == 4;

            AvailableMonitorType monitorType;

            // Precedence is streaming, then mobile, then MonitorTypeId 4 (SpinningWeb), then plain
            // Chrome.
            if (streaming) { monitorType = AvailableMonitorType.BrowserIE;           }
            else if (isMobile) { monitorType = AvailableMonitorType.BrowserMobile;   }
            else if (isSpinningWeb) { monitorType = AvailableMonitorType.SpinningWeb;}
            else { monitorType = AvailableMonitorType.BrowserChrome; }

            _harLogContainer = new ScreenShotHarLogContainer();
            _harLogContainer.Read(jsonHar);

            // Results are created only when the container read at least one entry; otherwise
            // _results stays null and Run reports failure.
            int screenshotCount = _harLogContainer.Count;

            if (0 < screenshotCount)
            {
                _harLogContainer.UpdateFromPool();
                _harLogContainer.AssignScreenshotData(jsonScreenshotData);
                _harLogContainer.AssignResponseContentData(jsonResponseContentData);

                _results = _harLogContainer.CreateResults(monitorType, _test, _dictionaryCaptureFileData, log);
            }

            doFinalCaptureOnDefaultSnapshot = _results != null;

            if (doFinalCaptureOnDefaultSnapshot)
            {
                SyntheticNodeEmulatedTestResultsData result              = null;
                SyntheticNodeStreamingTestResultsData streamingTestResults = null;
                // Read later by Run's alert check.
                _isChromeAndHasFinishedProcessing                        = true;

                if (streaming)
                {
                    streamingTestResults = _results.PrimaryBaseSyntheticNodeTestResults as SyntheticNodeStreamingTestResultsData;
                    if (streamingTestResults != null)
                    {
                        SyntheticNodeTest testObject = _test;
                        // For an rtmp URL (prefix matched case-insensitively) that failed with
                        // error code 9 while a pre-resolved URL exists, the test is switched to
                        // that URL with DNS resolution skipped, re-queued for Chrome, and this
                        // item is aborted by the exception. Because the skip flag is set first,
                        // the same test object cannot take this retry again.
                        if (streamingTestResults.ErrorCode == 9 && ScheduleServerRequestJob.Instance != null && testObject.StreamingPreResolvedUrl != null && !testObject.IsStreamingSkipDnsResolve && testObject.Url.StartsWith("rtmp", true, CultureInfo.InvariantCulture))
                        {
                            testObject.IsStreamingSkipDnsResolve = true;
                            testObject.Url = testObject.StreamingPreResolvedUrl;
                            ScheduleServerRequestJob.Instance.EnqueuePendingTestsChrome(testObject, true);
                            throw new Exception("Encountered Streaming error: " + ((int)9).ToString(CultureInfo.InvariantCulture) + ". Will retry without resolving the URL");
                        }

                        StreamingData streamingData = streamingTestResults.Streaming;

                        // With no DNS time and no address, PrepareStreamingTest works on a copy of
                        // the name; the original name is restored afterwards and the total time is
                        // set to the span.
                        if (streamingData.DnsTimeMSec == 0 && streamingData.Address == null)
                        {
                            string szName = streamingData.Name;
                            string szTempName = szName;
                            var removeQueryPart = false;
                            SyntheticNodeCheckUtility.PrepareStreamingTest(ref szTempName, streamingTestResults, Log.AllowDebug, false, testObject.IsStreamingSkipDnsResolve, ref removeQueryPart);
                            streamingData.Name = szName;
                            streamingTestResults.TotalTimeMSec = streamingData.SpanMSec;
                        }
                    }
                }

                // Runtimes are adjusted before they are copied onto the capture files below.
                _results.AdjustActualRuntimes(_test);

                if (!streaming)
                {
                    result = _results.SyntheticNodeEmulatedTestResults;

                    SyntheticNodeEmulatedTestResultsData tempResult = result;

                    if (jsonApplicationData != null) { result.AddGlobalVariables(jsonApplicationData.DictionaryObject); }

                    CaptureFileData captureFileData;
                    // Capture file n gets the runtime of step n; the loop stops at whichever ends
                    // first. Example: three capture files and two steps update ids 0 and 1 only.
                    for (byte captureFileId = 0; captureFileId < _dictionaryCaptureFileData.Count && tempResult != null; tempResult = tempResult.NextStep, captureFileId++)
                    {
                        if (_dictionaryCaptureFileData.TryGetValue(captureFileId, out captureFileData))
                        {
                            captureFileData.ActualRuntimeUtc = tempResult.ActualRuntime;
                        }
                    }
                }
                else
                {
                    // Streaming results have one step, so only the key-0 capture file is updated.
                    if (0 < _dictionaryCaptureFileData.Count && _dictionaryCaptureFileData.TryGetValue(0, out CaptureFileData captureFileData))
                    {
                        captureFileData.ActualRuntimeUtc = _results.PrimaryBaseSyntheticNodeTestResults.ActualRuntime;
                    }
                }

                PrimaryBaseSyntheticNodeTestResultsData testResults = _results.PrimaryBaseSyntheticNodeTestResults;

                // Custom test data is checked against the test's custom element list for both
                // streaming and emulated results.
                testResults.CheckCustomData(_test.ListCustomTestDataElementsInsightModule);

                // If the MonitorType has enabled the bool for VerifyBeforeAlert...
                if (_test.DoVerifyOnError)
                {
                    // First pass: an error stores these results on the test and clears the capture
                    // flag, so Run neither finalizes nor releases the test. Emulated results are
                    // post-processed and their captured data reset; streaming results only have
                    // their captured data reset.
                    if (_test.ResultsForVerifyOnError == null) // This is the first time through the monitor types, if error shear results then proceed normally, if not store results and attempt again.
                    {
                        if (!streaming)
                        {
                            SyntheticNodeEmulatedTestResultsData lastStep = result;
                            if (lastStep != null)
                            {
                                lastStep = lastStep.LastStep;
                                // The last step's error is checked, excluding errors that can
                                // continue, along with error code 50107 on the first step.
                                if (lastStep.PageMetric.IsErrorAnyExcludingCanContinue || result.PageMetric.ErrorCode == 50107)
                                {
                                    _test.ResultsForVerifyOnError = _results;
                                    doFinalCaptureOnDefaultSnapshot = false;
                                    var log2 = Log as Logger;
                                    SyntheticNodeCheckUtility.CheckContentZonesHostCollectionsData(result, _test, true, log2);
                                    BaseJob.DoPostProcessingWeb(_results, result, _test, _dictionaryCaptureFileData, true, log2, 0, true, false);
                                    result.ResetCapturedData();
                                }
                            }
                        }
                        else
                        {
                            if (testResults.HasError)
                            {
                                _test.ResultsForVerifyOnError = _results;
                                doFinalCaptureOnDefaultSnapshot = false;
                                testResults.ResetCapturedData();
                            }
                        }
                    }
                    else  // This is the second time through this method, because we just verified the previous results will copy the new results into the old one 
                    {
                        // Second pass: the stored first-pass results become the carrier and the
                        // new results are attached as the secondary data.
                        Results resultsVerify = _test.ResultsForVerifyOnError;
                        resultsVerify.ResultsDataSecondary = testResults;
                        _results = resultsVerify;
                        // The primary results take the node processing time read from ResultsData.
                        _results.PrimaryBaseSyntheticNodeTestResults.NodeProcessingTimeMSec = ((PrimaryBaseSyntheticNodeTestResultsData)_results.ResultsData).NodeProcessingTimeMSec;
                    }
                }
            }

            // Stamps the payload's browser version on each step of the chain; nothing is stamped
            // when _results is null.
            for (SyntheticNodeTestResultsData result = _results?.SyntheticNodeTestResults; result != null; result = ((SyntheticNodeEmulatedTestResultsData)result).NextStep as SyntheticNodeTestResultsData)
            {
                result.MonitorVersion = _data.BrowserVersion;
            }

            return doFinalCaptureOnDefaultSnapshot;
        }


        /// <summary>
        /// IE results arrive prebuilt. When Chrome is active, the test is not streaming, the test
        /// asks for Chrome or mobile, and configuration enables Chrome, a copy of the test is
        /// queued for Chrome and _hasNextMonitorTypes defers its release.
        /// </summary>
        private void DoIEProcessing()
        {
            _results = _data.IEResults;

            if (ScheduleServerRequestJob.IsBrowserChromeActive && !_test.DoStreaming)
            {
                if (_test.DoBrowserChrome || _test.DoBrowserMobile)
                {
                    if (SyntheticNodeConfigurationJob.IsEnabledForMonitorTypeBrowserChrome)
                    {
                        _hasNextMonitorTypes = true;
                        _scheduleServerRequestJob.EnqueuePendingTestsChrome(new SyntheticNodeTest(_test), true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true without setting _results, so Run sees no results and reassigns the test.
        /// </summary>
        private bool DoTestEngResultsProcessing()
        {
            return true;
        }

        /// <summary>
        /// Safari results and their capture files both come from the payload, and the job's capture
        /// dictionary reference is replaced by the payload's.
        /// </summary>
        private bool DoSafariProcessing()
        {
            _results = _data.SafariResults;
            _dictionaryCaptureFileData = _data.CaptureFileDataDictionary;

            return true;
        }

        /// <summary>
        /// EnqueueForWebhook - add to webhook queue only if results are for a test of ScheduleApiType.WebhookRealTime.
        /// </summary>
        /// <param name="log"></param>
        private void EnqueueForWebhook(Logger log)
        {
            // A real-time post URL takes the webhook path; the pool's Enqueue result decides
            // whether a debug or a warning line is logged.
            if (_test.HasApiPostUrlRealTime)
            {
                // Only enqueueing for Webhook if this current this was the final monitor type and
                // if the tasks were complete.  This will ensure that a transaction has completed and that the
                // webhook may have all the data streamed in a file.
                bool success = _webhookTestQueueJobPool.Enqueue(_test);

                if (success)
                {
                    log?.From().Debug($"Enqueued test for webhook (with TestId={_test.TestId}, ReportWindowTime={_test.ReportWindowTime}). Browser monitor");
                }
                else
                {
                    log?.From().Warn($"Failed to enqueue test for webhook (with TestId={_test.TestId}, ReportWindowTime={_test.ReportWindowTime}). Browser monitor");
                }
            }
            else if (_test.DoApiRealTimeSummary)
            {
                // In the summary-only case nothing is enqueued here; a warning is logged only when
                // the URL is empty or the format is None, and an empty URL is shown as "n/a".
                if (string.IsNullOrEmpty(_test.ApiPostUrlRealTime) || _test.ApiPostUrlRealTimeFormatType == AvailableApiPostFormatType.None)
                {
                    string url = string.IsNullOrEmpty(_test.ApiPostUrlRealTime) ? "n/a" : _test.ApiPostUrlRealTime;
                    log?.From().Warn($"Encountered test with webhook but missing one other required item: webhook URL: {url}. Format: {_test.ApiPostUrlRealTimeFormatType}. Browser monitor");
                }
            }
        }
        #endregion                 
    }
}
