/*
 * Post-processes synthetic node test results: it walks chained emulated step results to run alert,
 * content-zone, global-variable and insight checks, builds per-step capture records from headers,
 * content, SSH/DNS text and streaming metadata, and queues those records for upload. Request
 * headers, post data and certificate text are scrubbed before capture by masking each configured
 * credential value of three or more characters, first literally, then URL-escaped, then through an
 * any-encoding regex. Transaction step items have their parameters expanded through
 * MacroDataDynamic, whose HandleMacro dispatches keyword macros such as extract, var, hash and if
 * over the current waterfall metric or WebSocket data and the transaction's stored variables.
 * Assert and verify items are checked against the final metric's status code and response headers.
 * CheckTextCaptureData fills a dictionary keyed by step index, which UploadCaptureData queues and
 * then clears.
 */
namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using AutoMapper;

    using MivoRia.Agent.Foundation.Utility;
    using MivoRia.Common.Core.Diagnostics;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.IO.Network;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Data;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Common.CaptureServer.Library;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using MivoRia.Hawk.Common.Synthetic.Transaction;

    using SsmsDataObjects = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SshData;
    using WaterfallDataObjects = MivoRia.Hawk.Common.BackEndDataObjects.Common.TestWaterfall;
    using MivoRia.Common.Core.Har;
    using CommonCoreDateTimeUtility = MivoRia.Common.Core.Utility.DateTimeUtility;
    using CommonCoreJsonObject = MivoRia.Common.Core.IO.JsonObject;
    using MivoRia.Agent.Services.TestEng.Modules.WaterfallExecution;

    #endregion

    /// <summary>
    /// Stateless helpers: the static fields are read-only lookup tables, compiled regexes and
    /// constants that no method here modifies, so concurrent test runs share no state through this
    /// class.
    /// </summary>
    [System.Runtime.Versioning.RequiresPreviewFeatures]
    internal static class SyntheticNodeCheckUtility
    {
        //--------------------------------------------------------------------
        #region Readonly & Static Readonly Fields

        private static readonly IDictionary<AvailableMonitorType, AvailableMonitorType> ContinuousTestsDebugOnErrorMonitorTypeLookup = new Dictionary<AvailableMonitorType, AvailableMonitorType>()
        {
            { AvailableMonitorType.HttpRequest, AvailableMonitorType.HttpRequestEmulated },
            { AvailableMonitorType.MultiStepWebTransaction, AvailableMonitorType.MultiStepWebTransactionEmulated },
            { AvailableMonitorType.BroadBandConnection, AvailableMonitorType.BroadBandConnectionEmulated }
        };

        /// <summary>
        /// One-second match timeout for the request-line regex; when it is exceeded, Match throws
        /// RegexMatchTimeoutException, which CheckTextCaptureData catches and logs for the
        /// waterfall item being captured.
        /// </summary>
        private static readonly TimeSpan RequestHeaderRegexTimeout = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Recognises an HTTP request line: a token method, blanks, a lazy target, blanks, then
        /// HTTP/major[.minor] or h1 to h3, optional trailing blanks and an optional carriage
        /// return, case-insensitively. For example 'GET /a?b=1 HTTP/1.1\r' gives method GET and
        /// target '/a?b=1'; the target group's index and length let GetScrubbedRequestHeaders
        /// splice a scrubbed target back in place.
        /// </summary>
        private static readonly Regex HttpRequestLineRegex = new Regex(
            @"^(?<method>[!#$%&'*+\-.^_`|~0-9A-Za-z]+)(?<targetSeparator>[ \t]+)(?<target>.+?)(?<protocolSeparator>[ \t]+)(?<protocol>HTTP/[0-9]+(?:\.[0-9]+)?|h[1-3])(?<trailing>[ \t]*)\r?$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase,
            RequestHeaderRegexTimeout);

        // Based on RequestHeaderEncoding.TryGetKnownHeaderCode
        // https://github.com/dotnet/runtime/blob/b5c60f38b19e547989c37626fddb8190548e6856/src/libraries/System.Net.HttpListener/src/System/Net/HttpListenerRequest.cs#L1157
        // Additional headers found in Expect, CORS, and others.
        // Host, :authority, :method, :protocol, and :scheme do not appear to be usable in the UA
        private static readonly ISet<string> ProtectedRequestHeaderNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Host", // :authority 
            ":authority",
            ":method",
            ":protocol",
            ":scheme",

            "Content-Length", // Fully Protected

            "Transfer-Encoding", // Fully Protected
            "Connection",
            "Keep-Alive",
            "Upgrade",

            "TE",
            "Trailer",
            "Expect",
            "Accept",
            "Accept-Encoding",
            "Accept-Language",
            "Accept-Charset",
            "User-Agent", // Fully Protected
            "Content-Type", // Fully Protected
            "Content-Encoding",
            "Content-Language",

            "Cache-Control",
            "Pragma",
            "Date",
            "ETag",
            "If-Match",
            "If-None-Match",
            "If-Modified-Since",
            "If-Unmodified-Since",
            "Range",
            "Via",

            "Max-Forwards"
        };

        #endregion

        #region Static & Constant Fields

        /// <summary>
        /// Stop position in seconds passed as the STOP argument when PrepareStreamingTest wraps a
        /// URL for the IE streaming page; the START argument it passes is 0.
        /// </summary>
        private const int DefaultStreamingStopPositionSec = 15;

        /// <summary>
        /// Replacement text for each credential occurrence found by ScrubData and AdditionalScrub;
        /// its length is fixed, so the masked output does not show how long the credential was.
        /// </summary>
        private const string MaskedData = "******";

        /// <summary>
        /// Composite format with five slots: {0} the streamer URL, {1} the file, {2} the debug
        /// flag, {3} the start and {4} the stop position; PrepareStreamingTest passes null for the
        /// file, which String.Format renders as empty text.
        /// </summary>
        private const string UrlLocalWebServerStreamingFormat = @"http://127.0.0.1:50120/monitorservice/web/query?name=local-webserver&parameters=file=jwplayer_snb_ie.htm|STREAMER={0}|FILE={1}|DEBUG={2}|START={3}|STOP={4}";

        #endregion

        #region Delegates & Events

        /// <summary>
        /// Runs a JavaScript expression and hands back what it returned through the out value;
        /// ComposeDynamicMacros invokes it for SetVariableWithJavaScriptAndWithoutLog items, with
        /// the expression wrapped in a function expression named ScriptExec whose body returns it.
        /// </summary>
        public delegate bool JavascriptExecutor(string js, out object obj);

        #endregion

        #region Methods (public static)
#pragma warning disable CS8625
        /// <summary>
        /// Flattens the result into a list of steps, then calls each step's CheckAlerts with its
        /// list position as the step index, last step first; for a three-step emulated chain the
        /// indexes go 2, 1, 0. The per-step out flags are not combined into the return value, which
        /// is false in every case.
        /// </summary>
        public static bool CheckAlerts(Hawk.Common.BackEndDataObjects.Common.Results results, SyntheticNodeTest test, bool allowDebugOnError, bool allowAlertContentMatch, 
                                       bool allowAlertCreation, ILogger log)
        {
            PrimaryBaseSyntheticNodeTestResultsData primaryBaseData = results.PrimaryBaseSyntheticNodeTestResults;
            List<PrimaryBaseSyntheticNodeTestResultsData> listPrimaryBaseData = new List<PrimaryBaseSyntheticNodeTestResultsData>();

            AvailableMonitorType monitorType = results.MonitorTypeValue;

            // Emulated results link later steps through NextStep; following that chain adds step 0
            // first, so list position equals transaction step index.
            if (primaryBaseData is SyntheticNodeEmulatedTestResultsData sneData)
            {
                // Stops when NextStep is null, so a single emulated step yields a one-element
                // list.
                for (SyntheticNodeEmulatedTestResultsData? stepData = sneData as SyntheticNodeEmulatedTestResultsData; stepData != null; stepData = stepData.NextStep)
                {
                    listPrimaryBaseData.Add(stepData);
                }
            }
            else
            {
                // Any other result type is treated as a single step with index 0.
                listPrimaryBaseData.Add(primaryBaseData);
            }
            // Iterates from the highest index down to 0, so later steps are checked before earlier
            // ones.
            for (int index = listPrimaryBaseData.Count - 1; 0 <= index; index--)
            {
                // Step indexes are carried as bytes, as are the capture dictionary keys elsewhere
                // in this class, so chain positions are expected to fit in 0 to 255.
                byte transactionStepIndex = (byte)index;
                PrimaryBaseSyntheticNodeTestResultsData snData = listPrimaryBaseData[index];
                snData.CheckAlerts(test, monitorType, transactionStepIndex, allowAlertContentMatch, allowAlertCreation, out bool doIncrementDebugOnErrorCounter, out bool hasMatchableAlert);
            }
            return false;
        }

        /// <summary>
        /// Runs CheckContentZonesHostCollections on the given result and then recurses into the
        /// following emulated step, so a chain of n steps produces n calls in step order and a
        /// recursion depth of n; a null start does nothing.
        /// </summary>
        public static void CheckContentZonesHostCollectionsData(SyntheticNodeSingleObjectTestResultsData? snoData, SyntheticNodeTest test, bool doVerifyOnError, ILogger log)
        {
            if (snoData == null)
            {
                return;
            }
            SyntheticNodeEmulatedTestResultsData? stepData = snoData as SyntheticNodeEmulatedTestResultsData;
            // NextStep is read before the check runs, so the recursion follows the chain as it
            // stood on entry.
            SyntheticNodeEmulatedTestResultsData? nextStep = stepData?.NextStep;
            snoData.CheckContentZonesHostCollections(test, doVerifyOnError, log);

            // Non-emulated results have no NextStep here and end the recursion after one call.
            if (nextStep != null)
                CheckContentZonesHostCollectionsData(nextStep, test, doVerifyOnError, log);
        }

        /// <summary>
        /// Copies the transaction's global variables into emulated results; it is skipped when
        /// either side is null or the transaction holds no global variables.
        /// </summary>
        public static void CheckGlobalVariables(SyntheticNodeEmulatedTestResultsData? sneData, Hawk.Common.Synthetic.Transaction.SyntheticTransaction? transaction)
        {
            if (sneData == null || transaction == null || transaction.CountGlobalVariables == 0)
                return;

            sneData.AddGlobalVariables(transaction.DictionaryGlobalVariables);
        }

        
        /// <summary>
        /// WebSocket counterpart of the overload above, with the same skip rules.
        /// </summary>
        public static void CheckGlobalVariables(SyntheticNodeWebSocketTestResultsData? wsData, Hawk.Common.Synthetic.Transaction.SyntheticTransaction? transaction)
        {
            if (wsData == null || transaction == null || transaction.CountGlobalVariables == 0)
                return;

            wsData.AddGlobalVariables(transaction.DictionaryGlobalVariables);
        }

        /// <summary>
        /// Adds transaction-step insight metrics and dimensions when a step is given, then applies
        /// the test's custom data elements in every case that passes the null guard; a null result
        /// or test does nothing at all.
        /// </summary>
        public static void CheckInsightData(PrimaryBaseSyntheticNodeTestResultsData? snData, SyntheticNodeTest test, SyntheticTransactionStep? transactionStep)
        {
            if (snData == null || test == null)
                return;

            if (transactionStep != null)
                CheckInsightDataForTransactionStep(snData, test, transactionStep);

            snData.CheckCustomData(test.ListCustomTestDataElements);
        }

        /// <summary>
        /// Adds insight indicator values as custom metrics and tracepoint values as custom
        /// dimensions, each keyed by the division column id found by variable name. Values go to
        /// the final page metric for standard results, or to the WebSocket result otherwise. It
        /// returns early when the result is neither kind, when the test defines no indicators or
        /// tracepoints, or when GetInsightData reports false.
        /// </summary>
        public static void CheckInsightDataForTransactionStep(PrimaryBaseSyntheticNodeTestResultsData snData, SyntheticNodeTest test, SyntheticTransactionStep transactionStep)
        {
            // Check Insight Grid data
            if (snData == null || test == null || transactionStep == null) return;
            // Whichever cast succeeds selects where the values go; if neither does, there is
            // nothing to attach them to.
            BaseSyntheticNodeTestResultsData? baseData = snData as BaseSyntheticNodeTestResultsData;
            SyntheticNodeWebSocketTestResultsData? webSocketData = snData as SyntheticNodeWebSocketTestResultsData;
            if (baseData == null && webSocketData == null) return;

            // Both counts are checked before asking the step for data, so tests without insight
            // columns skip the lookup entirely.
            bool hasInsightIndicator = 0 < test.CountDivisionInsightIndicators;
            bool hasInsightTracepoint = 0 < test.CountDivisionInsightTracepoints;
            if (!hasInsightIndicator && !hasInsightTracepoint) return;


            // Stays null for WebSocket results, which sends the loops below to webSocketData
            // instead.
            SyntheticNodeWaterfallMetric? finalMetric = null;
            if(baseData != null)
                finalMetric = baseData.PageMetric.GetFinalMetric();

            // Reused as the ref output of both Find calls; it is read only after a Find returns
            // true.
            int userSetKey = 0; // key is the variable name, value is the division insight column Id    
            Dictionary<string, double>? dictionaryInsightIndicator = null;
            Dictionary<string, string>? dictionaryInsightTracepoint = null;

            // Both dictionaries start null and are filled through ref; a false return skips all
            // insight work.
            if (!transactionStep.GetInsightData(ref dictionaryInsightIndicator, ref dictionaryInsightTracepoint)) return;

            // Recomputed from the returned dictionary: the test may define indicators while this
            // step supplied none.
            hasInsightIndicator = dictionaryInsightIndicator != null;
            if (hasInsightIndicator)
            {
                // Add Custom Data Metric
                foreach (KeyValuePair<string, double> kvp in dictionaryInsightIndicator!)
                {
                    // Names that match no division indicator are skipped.
                    if (test.FindDivisionInsightIndicator(kvp.Key, ref userSetKey))
                    {
                        // Values are narrowed from double to float when stored.
                        if(finalMetric != null)
                            finalMetric.AddCustomDataMetric(userSetKey, (float)kvp.Value);
                        else
                            webSocketData!.AddCustomDataMetric(userSetKey, (float)kvp.Value);
                    }
                }
            }

            // Add Custom Data Dimension
            hasInsightTracepoint = dictionaryInsightTracepoint != null;
            if (hasInsightTracepoint)
            {
                foreach (KeyValuePair<string, string> kvp in dictionaryInsightTracepoint!)
                {
                    // Names that match no division tracepoint are skipped.
                    if (test.FindDivisionInsightTracepoint(kvp.Key, ref userSetKey))
                    {
                        // Same target choice as the indicator loop: the final metric when present,
                        // otherwise the WebSocket result.
                        if (finalMetric != null)
                            finalMetric.AddCustomDataDimension(userSetKey, kvp.Value);
                        else
                            webSocketData?.AddCustomDataDimension(userSetKey, kvp.Value);
                    }
                }
            }

        }




        /// <summary>
        /// Lazily creates the capture record for a step: when the ref value is null it builds one
        /// for the test's location, sets whether it goes to the data center capture server, and
        /// stores it under the step index, so the caller's local and the dictionary entry are the
        /// same object. An existing record is left untouched.
        /// </summary>
        private static void CheckCaptureFileDataIDictionary(IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, byte transactionStepIndex,
                                                            SyntheticNodeTest test, ref CaptureFileData? captureFileData)
        {
            if (captureFileData == null)
            {
                captureFileData = new CaptureFileData(test.SyntheticLocationId);
                captureFileData.StoreInDataCenter = test.DoUploadCapturesToDataCenterCaptureServer;
                dictionaryCaptureFileData[transactionStepIndex] = captureFileData;
            }
        }

        /// <summary>
        /// Builds or extends the capture record for one step from the monitor-specific data object,
        /// then stamps it with run, test and step identity. SSH/SSMS and DNS text is captured
        /// whenever present; streaming and waterfall data only when header or content capture is
        /// enabled for this outcome, or when the step already holds captured data. When nothing
        /// qualifies, the method returns before stamping.
        /// </summary>
        public static void CheckTextCaptureData(AvailableMonitorType monitorType, SyntheticNodeTest test,
                                                object objectData, byte transactionStepIndex, DateTime actualRuntimeUtc, bool hasErrorsAny, bool hasErrorPage,
                                                IDictionary<byte, CaptureFileData> dictionaryCaptureFileData, ILogger log, bool isResponseContentJsonEscaped = false)
        {
            // Headers are captured on every run, on any error, or on an error page, depending on
            // which of the three test switches is set; for example DoCaptureHeadersOnError with
            // hasErrorsAny true enables it even when DoCaptureHeaders is false.
            bool doCaptureHeaders = test.DoCaptureHeaders || (test.DoCaptureHeadersOnError && hasErrorsAny) || (test.DoCaptureHeadersOnErrorPage && hasErrorPage);
            // Content capture follows the same three-way rule as headers, using the response
            // content switches.
            bool doCaptureContent = test.DoCaptureResponseContent || (test.DoCaptureResponseContentOnError && hasErrorsAny) || (test.DoCaptureResponseContentOnErrorPage && hasErrorPage);

            CaptureFileData? captureFileData;
            // A step may already have a record from an earlier call; TryGetValue leaves
            // captureFileData null otherwise.
            dictionaryCaptureFileData.TryGetValue(transactionStepIndex, out captureFileData);
            // Check SSMS Data
            if (monitorType == AvailableMonitorType.Ssh || monitorType == AvailableMonitorType.Ssms)
            {
                // A data object of another type gives a null string here instead of an exception,
                // which the empty check below then skips.
                string? execCommandResults = (objectData as SsmsDataObjects)?.ExecCommandResults;

                // The record is created before the output is checked, so an SSH step with no
                // output still ends with a stamped record holding no text.
                CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);
                TextCaptureData textCaptureData = new TextCaptureData();
                if (!String.IsNullOrEmpty(execCommandResults))
                {
                    textCaptureData.ResponseContent = execCommandResults;
                    captureFileData!.AddTextData(textCaptureData);
                }
            }
            else if (monitorType == AvailableMonitorType.Dns)
            {
                // DNSSEC text is stored in the root response content slot rather than in
                // ResponseContent.
                string? dnssecData = (objectData as DnsTraceData)?.DnssecData;

                // As with SSH, the DNS record exists and is stamped even when there is no DNSSEC
                // text.
                CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);
                TextCaptureData textCaptureData = new TextCaptureData();
                if (!String.IsNullOrEmpty(dnssecData))
                {
                    textCaptureData.ResponseContentRoot = dnssecData;
                    captureFileData!.AddTextData(textCaptureData);
                }
            }
            // Check Streaming Data
            else if (monitorType == AvailableMonitorType.Streaming)
            {
                // Without any capture switch, a streaming step only goes on when a record with
                // data already exists, so the stamping below updates that record.
                if (!doCaptureHeaders && !doCaptureContent)
                {
                    if (captureFileData == null || !captureFileData.HasAnyCapturedData)
                        return;
                }
                else
                {
                    // objectData is expected to be StreamingData whenever the monitor type is
                    // Streaming.
                    StreamingData? streamingData = objectData as StreamingData;

                    CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);
                    TextCaptureData textCaptureData = new TextCaptureData();
                    // Request and response header text come from the HAR entries; a missing entry
                    // leaves its side empty.
                    if (doCaptureHeaders)
                    {
                        HarRequest? httpRequest = streamingData.HttpHarRequest;
                        HarResponse? httpResponse = streamingData.HttpHarResponse;

                        if (httpRequest != null)
                            textCaptureData.RequestHeaders = httpRequest.HeaderInfo;
                        if (httpResponse != null)
                            textCaptureData.ResponseHeaders = httpResponse.HeaderInfo;
                    }
                    // Streaming metadata serves as the captured response content.
                    if (doCaptureContent)
                        textCaptureData.ResponseContent = streamingData.MetaData;
                    // Only non-empty text is stored, and the streaming flags record which parts
                    // were captured so later readers know what the record holds.
                    if (0 < textCaptureData.TotalLength)
                    {
                        captureFileData!.AddTextData(textCaptureData);

                        if (0 < textCaptureData.ResponseContentLength)
                            streamingData.Flags |= AvailableSyntheticNodeStreamingFlags.ResponseContentCaptured;
                        if (0 < textCaptureData.RequestHeadersLength)
                            streamingData.Flags |= AvailableSyntheticNodeStreamingFlags.RequestHeadersCaptured;
                        if (0 < textCaptureData.ResponseHeadersLength)
                            streamingData.Flags |= AvailableSyntheticNodeStreamingFlags.ResponseHeadersCaptured;
                    }
                    else if (!captureFileData!.HasAnyCapturedData) // No captured data, remove the created capture file data
                        return;
                }
            }
            // Check Generic Data TestWaterfall
            else
            {
                // Any other monitor type is expected to supply a TestWaterfall; other objects end
                // the method without a record.
                WaterfallDataObjects? testWaterfall = objectData as WaterfallDataObjects;
                if (testWaterfall == null)
                    return;
                // Same rule as streaming: with no capture switch, only an existing record with
                // data is stamped again.
                if (!doCaptureHeaders && !doCaptureContent)
                {
                    if (captureFileData == null || !captureFileData.HasAnyCapturedData)
                        return;
                }
                else
                {
                    // Ensures a record exists before any waterfall item is added to it.
                    CheckCaptureFileDataIDictionary(dictionaryCaptureFileData, transactionStepIndex, test, ref captureFileData);

                    // Add scrubbed data to text capture data.
                    List<TestWaterfallItem> listItem = testWaterfall.ListWaterfallItems;
                    // Item 0 is passed as the root, so its content goes into the root slot, while
                    // later items use ResponseContent.
                    int itemCount = listItem.Count;
                    for (int index = 0; index < itemCount; index++)
                    {
                        // Items whose metric is not a SyntheticNodeWaterfallMetric are skipped.
                        SyntheticNodeWaterfallMetric? metric = listItem[index].WaterfallMetric as SyntheticNodeWaterfallMetric;
                        try
                        {
                            // ApplyCaptureResponse returns false once the record's AddTextData
                            // returns false, which stops capture for the remaining items.
                            if (metric != null && !ApplyCaptureResponse(doCaptureHeaders, doCaptureContent, metric, captureFileData!, index == 0, isResponseContentJsonEscaped, test))
                            {
                                break;
                            }
                        }
                        catch (RegexMatchTimeoutException ex)
                        {
                            // A regex timeout while scrubbing one item is logged, that item's
                            // capture is abandoned, and capture continues with the next item.
                            log?.From().Error(ex, $"{nameof(CheckTextCaptureData)}: Regex match timeout after {ex.MatchTimeout.TotalMilliseconds}ms; " +
                                $"while trying to match captured request header.");
                        }
                    }
                }
            }

            // Reached only when a record exists: each path that would leave captureFileData null
            // has returned above.
            captureFileData!.ActualRuntimeUtc = actualRuntimeUtc;
            captureFileData.CreateDateUtc = DateTime.UtcNow;
            captureFileData.DivisionId = test.DivisionId;
            captureFileData.IsInstantaneous = test.IsInstantaneousTest;
            // Instantaneous runs are identified by InstantaneousId and get MinValue as their
            // report window; scheduled runs use TestId and their report window time.
            captureFileData.Id = !test.IsInstantaneousTest ? test.TestId : test.InstantaneousId;
            captureFileData.MonitorTypeId = (byte)monitorType;
            captureFileData.ReportWindowUtc = !test.IsInstantaneousTest ? test.ReportWindowTime : DateTime.MinValue;
            captureFileData.TransactionStepIndex = transactionStepIndex;
            log?.Info("CAPTURE - {0}", captureFileData);
        }

        /// <summary>
        /// Decodes the image bytes only to read width and height, then stores the original bytes,
        /// the format and the size as the record's final image. Returns false and logs when
        /// building the capture throws; FromStream runs before the try block, so bytes that cannot
        /// be decoded throw to the caller.
        /// </summary>
        public static bool SaveSonicImageOptimizationCapture(byte[] imageData, PageSpeedImageType imageType, CaptureFileData captureFileData, ILogger log)
        {
            bool b = true;
            ImageCaptureData? imageCaptureData = null;
            MemoryStream ms = new MemoryStream(imageData);
            System.Drawing.Image image = System.Drawing.Image.FromStream(ms);
            try
            {
                imageCaptureData = new ImageCaptureData();
                // Only JPEG sets a format explicitly; other types keep ImageCaptureData's default
                // format.
                if (imageType == PageSpeedImageType.Jpeg)
                    imageCaptureData.FormatType = CaptureServerUtility.ImageFormatType.Jpeg;
                // Dimensions are stored as ushort, which limits them to 0 to 65535 pixels.
                imageCaptureData.Width = (ushort)image.Width;
                imageCaptureData.Height = (ushort)image.Height;
                imageCaptureData.ImageData = imageData;
                captureFileData.ImageFinalCaptureData = imageCaptureData;
            }
            catch (Exception ex)
            {
                imageCaptureData = null;
                b = false;
                log.Exception(ex);
            }
            finally
            {
                // The memory stream is closed whether or not the capture succeeded.
                ms.Close();
            }
            return b;
        }

        /// <summary>
        /// Sets each text capture's SubId from its associated metric's WaterfallIndex as it stands
        /// at the time of this call; entries without a metric keep their SubId, and a null list
        /// does nothing.
        /// </summary>
        public static void UpdateCaptureDataAssociatedObjectSubIds(CaptureFileData captureFileData)
        {
            // Update SubId for SyntheticNodeWaterfallMetric Associated objects
            IList<TextCaptureData>? listTextCaptureData = captureFileData.ListTextCaptureData;
            int count = listTextCaptureData != null ? listTextCaptureData.Count : 0;
            for (int index = 0; index < count; index++)
            {
                TextCaptureData textCaptureData = listTextCaptureData![index];
                SyntheticNodeWaterfallMetric? metric = textCaptureData.AssociatedObject as SyntheticNodeWaterfallMetric;
                if (metric != null)
                    textCaptureData.SubId = metric.WaterfallIndex;
            }
        }

        /// <summary>
        /// Queues one record on the shared upload pool without checking for captured data; nothing
        /// happens when no pool instance exists.
        /// </summary>
        [System.Runtime.Versioning.RequiresPreviewFeatures]
        public static void UploadSingleCaptureDataFile(CaptureFileData captureFileData)
        {
            UploadCaptureFileJobPool? uploadCaptureFileJobPool = UploadCaptureFileJobPool.Instance;
            if (uploadCaptureFileJobPool != null)
            {
                uploadCaptureFileJobPool.Enqueue(captureFileData);
            }
        }

        /// <summary>
        /// Queues each record that holds captured data, then clears the dictionary, so a record
        /// cannot be queued twice by a later call and records are dropped when no pool exists. Null
        /// or empty input returns at once.
        /// </summary>
        [System.Runtime.Versioning.RequiresPreviewFeatures]
        public static void UploadCaptureData(IDictionary<byte, CaptureFileData> dictionaryCaptureFileData)
        {
            int count = dictionaryCaptureFileData != null ? dictionaryCaptureFileData.Count : 0;
            if (count == 0) return;

            UploadCaptureFileJobPool? uploadCaptureFileJobPool = UploadCaptureFileJobPool.Instance;
            CaptureFileData? captureFileData;
            ICollection<byte> keys = dictionaryCaptureFileData!.Keys;
            if (uploadCaptureFileJobPool != null)
            {
                foreach (byte key in keys)
                {
                    // Records with no captured data are not queued and are discarded by the Clear
                    // below.
                    if (dictionaryCaptureFileData.TryGetValue(key, out captureFileData) && captureFileData.HasAnyCapturedData)
                    {
                        uploadCaptureFileJobPool.Enqueue(captureFileData);
                    }
                }
            }
            dictionaryCaptureFileData.Clear();
        }
#pragma warning restore CS8625
        /// <summary>
        /// When PageSpeed is enabled for the test, builds PageSpeed input from the waterfall and
        /// returns early if none can be built.
        /// </summary>
        public static void CheckRunPageSpeed(SyntheticNodeTest test, AvailableMonitorType monitorType, WaterfallDataObjects? testWaterfall, SyntheticNodeSingleObjectTestResultsData resultsData, object document, ILogger log, LoggerOptions logOptions)
        {
            if (test.DoRunPageSpeed)
            {
                PageSpeedInput? pageSpeedInput = GetPageSpeedSonicInput(testWaterfall!, resultsData);
                if (pageSpeedInput == null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Produces PageSpeed input only for loggable emulated results whose waterfall resources
        /// can be populated, and null otherwise. Standard results also supply their document
        /// complete time.
        /// </summary>
        private static PageSpeedInput? GetPageSpeedSonicInput(WaterfallDataObjects testWaterfall, SyntheticNodeSingleObjectTestResultsData resultsData)
        {
            // check SyntheticNodeEmulatedTestResultsData is valid
            SyntheticNodeEmulatedTestResultsData? sneData = resultsData as SyntheticNodeEmulatedTestResultsData;
            if (sneData == null || !sneData.IsLogable)
            {
                return null;
            }

            // sneData is NOT yet valid PageSpeed document
            PageSpeedInput pageSpeedInput = new PageSpeedInput();
            // PopulateResources returning false means the waterfall cannot serve as a PageSpeed
            // document.
            if (!pageSpeedInput.PopulateResources(testWaterfall))
            {
                return null;
            }

            // sneData IS valid PageSpeed document
            if (sneData is SyntheticNodeTestResultsData metricData)
            {
                pageSpeedInput.DocumentCompleteTimeMSec = metricData.DocumentCompleteTimeMSec;
            }

            return pageSpeedInput;
        }

        /// <summary>
        /// Splits the URL into scheme, host, optional port and path, stores the host address on the
        /// streaming result and may rewrite url. Names are resolved through DNS and the lookup time
        /// is stored; for non-HTTP schemes the resolved address replaces the host unless skipping
        /// was requested. For IE the URL is then wrapped in the local streaming page. Returns false
        /// when the URL has no scheme separator or the name cannot be resolved.
        /// </summary>
        public static bool PrepareStreamingTest(ref string url, SyntheticNodeStreamingTestResultsData resultsData, bool allowDebug, bool isBrowserIE, bool isSkipDnsResolveForUrl, ref bool didResolveHost)
        {
            bool b = true;
            // The original URL is kept as the stream name before any rewriting.
            resultsData.Streaming.Name = url;

            // A null url gives -1 and takes the conversion-error branch; a separator at position 0
            // does as well.
            int posPastProtocolDelim = url?.IndexOf("://", StringComparison.Ordinal) ?? -1;
            if (0 < posPastProtocolDelim)
            {
                string protocol = url!.Substring(0, posPastProtocolDelim + 3);
                // Any scheme starting with http, including https, keeps its host name in the URL.
                bool doesNameContainHttpProtocol = protocol.StartsWith("http", StringComparison.OrdinalIgnoreCase);
                int pathStart = url.IndexOf('/', posPastProtocolDelim + 3);
                string host = 0 < pathStart ? url.Substring(posPastProtocolDelim + 3, pathStart - (posPastProtocolDelim + 3)) : url.Substring(posPastProtocolDelim + 3);
                string path = 0 < pathStart ? url.Substring(pathStart) : string.Empty;
                // A port is split off only when the text after the last colon parses as an
                // integer, so 'host:1935' gives host 'host' and port 1935, while port stays 0
                // otherwise.
                int portDivider = host.LastIndexOf(':');
                int port = 0;
                if (0 < portDivider && int.TryParse(host.Substring(portDivider + 1), out port))
                {
                    host = host.Substring(0, portDivider);
                }
                IPAddress? iAddress;
                // Literal IP addresses skip DNS and are stored directly.
                if (!IPAddress.TryParse(host, out iAddress))
                {
                    StopWatch stopWatch = new StopWatch(true);
                    try
                    {
                        // Takes the first address GetHostEntry returns; any lookup failure,
                        // including an empty address list, sets the unable-to-resolve error and
                        // leaves iAddress null.
                        iAddress = Dns.GetHostEntry(host).AddressList[0];
                        // didResolveHost is only ever set to true here; a true from an earlier
                        // call is not cleared.
                        didResolveHost = true;
                    }
                    catch (Exception)
                    {
                        resultsData.Streaming.ErrorCode = AvailableStreamingErrorCode.UnableToResolveFileName;
                    }
                    // DNS time is recorded whether or not the lookup succeeded.
                    resultsData.Streaming.DnsTimeMSec = SyntheticNodeWaterfallMetric.GetTimingMSec(stopWatch.Stop(false));

                    if (iAddress != null)
                    {
                        resultsData.Streaming.Address = iAddress;

                        // If not Http and we have not disabled an initial DNS query, pass the resolved ip address
                        // in the url instead of the host name.
                        if (!doesNameContainHttpProtocol && !isSkipDnsResolveForUrl)
                            url = (string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", /* protocol */protocol,
                                                                                               /* host   */ iAddress,
                                                                                               /* port   */ 0 < port ? string.Format(CultureInfo.InvariantCulture, ":{0}", port) : string.Empty,
                                                                                               /* path   */ path));
                    }
                    else
                    {
                        // Unresolved host: the result is false, but the IE wrapping below still
                        // runs on the unchanged URL.
                        b = false;
                    }
                }
                else
                {
                    resultsData.Streaming.Address = iAddress;
                }

                // The IE wrapper gets the URL as the streamer, an empty file, debug 1 or 0, start
                // 0 and the default stop position.
                if (isBrowserIE)
                {
                    // Format url to IE capable streaming test page.
                    url = string.Format(CultureInfo.InvariantCulture, UrlLocalWebServerStreamingFormat, url, null, allowDebug ? 1 : 0, 0, DefaultStreamingStopPositionSec);
                }
            }
            else
            {
                // No scheme separator means the URL cannot be split, which is recorded as a
                // conversion error.
                b = false;
                resultsData.Streaming.ErrorCode = AvailableStreamingErrorCode.ExceptionUrlConversion;
            }
            return b;
        }

#pragma warning disable CS8625
        /// <summary>
        /// Convenience overload: expands items in list order and then headers and post data.
        /// </summary>
        public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric metric, WebSocketData? webSocketData, SyntheticTransactionStep step, 
                                                            IList<SyntheticNodeWaterfallMetric>? listChildMetrics = null, JavascriptExecutor execute = null)
        {
            ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, true, true, false, execute);
        }
#pragma warning restore CS8625
#pragma warning disable CS8625
        /// <summary>
        /// Expands macros for a step in up to three passes: step items, then both request header
        /// lists, then navigate post data. Post data is reset first whenever headers are processed,
        /// so a step without post data ends with no extracted value. A null step does nothing.
        /// </summary>
        public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric metric, WebSocketData? webSocketData, SyntheticTransactionStep step,
                                IList<SyntheticNodeWaterfallMetric>? listChildMetrics, bool doItems, bool doHeadersAndPostData, bool doFirstItemLast, JavascriptExecutor execute = null)
        {
            if (step == null) return;
            // Items may use the first-item-last order; request header lists below are always
            // expanded in list order.
            if (doItems) ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, step.ListItems, doFirstItemLast, execute);
            if (doHeadersAndPostData)
            {
                // Each header list gets its own MacroDataDynamic, built from WebSocket data when
                // given, otherwise from the metric.
                ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, step.ListRequestHeaders, false, execute);
                ComposeDynamicMacros(metric, webSocketData, step, listChildMetrics, step.ListRequestHeadersAll, false, execute);

                // Replace Post Data Macros
                step.NavigatePostDataExtracted = null;
                string navigatePostData = step.NavigatePostData;
                if (!String.IsNullOrEmpty(navigatePostData))
                {
                    // Post data is expanded against the metric even when WebSocket data was
                    // supplied for the item passes.
                    MacroDataDynamic macroData = new MacroDataDynamic(metric, step.Transaction, listChildMetrics);
                    step.NavigatePostDataExtracted = StringUtility.ComposeMacroData(navigatePostData, macroData.HandleMacro);
                }
            }
        }
#pragma warning restore CS8625
#pragma warning disable CS8625
        /// <summary>
        /// Creates one MacroDataDynamic for the whole list, preferring WebSocket data when given,
        /// so the hash flag and the variables set by one item are visible to the next. A null or
        /// empty list does nothing.
        /// </summary>
        public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric metric, WebSocketData? webSocketData, SyntheticTransactionStep step,
                                               IList<SyntheticNodeWaterfallMetric>? listChildMetrics, IList<SyntheticTransactionStepItem>? listItems, bool doFirstItemLast, JavascriptExecutor execute = null)
        {
            MacroDataDynamic macroData = null;
            if (webSocketData != null)
                macroData = new MacroDataDynamic(webSocketData, step.Transaction);
            else
                macroData = new MacroDataDynamic(metric, step.Transaction, listChildMetrics);

            int count = listItems != null ? listItems.Count : 0;
            if (0 < count)
            {
                int index;
                // Without the first-item-last rule, items are expanded in list order.
                if (!doFirstItemLast)
                {
                    for (index = 0; index < count; index++)
                        ComposeDynamicMacros(macroData, listItems[index], execute);
                }
                else
                {
                    // When doFirstItemLast is set, items 1 to n-1 are expanded before item 0, so
                    // item 0 can use variables they set. The JavaScript executor is passed on as
                    // well.
                    if (1 < count)
                    {
                        // For four items the order is 1, 2, 3 and then 0.
                        for (index = 1; index < count; index++)
                            ComposeDynamicMacros(macroData, listItems[index], execute);
                    }
                    ComposeDynamicMacros(macroData, listItems[0], execute);
                }
            }
        }
#pragma warning restore CS8625
        /// <summary>
        /// Expands one item with a fresh MacroDataDynamic built from WebSocket data when supplied
        /// and from the metric otherwise.
        /// </summary>
        public static void ComposeDynamicMacros(SyntheticNodeWaterfallMetric metric, WebSocketData? WebSocketData, SyntheticTransactionStep step, IList<SyntheticNodeWaterfallMetric>? listChildMetrics, 
                                                    SyntheticTransactionStepItem stepItem)
        {
            MacroDataDynamic macroData = null;
            if (WebSocketData != null)
                macroData = new MacroDataDynamic(WebSocketData, step.Transaction);
            else
                macroData = new MacroDataDynamic(metric, step.Transaction, listChildMetrics);

            ComposeDynamicMacros(macroData, stepItem);
        }

#pragma warning disable CS8625
        /// <summary>
        /// Expands up to three prepared parameters in order into the item's extracted list,
        /// rebuilds the item's search regex from the expanded text, then applies the verb's effect
        /// on the transaction's variables. ComposeHeader items and Selenium OpenBrowser items are
        /// left untouched, including any earlier extracted parameters.
        /// </summary>
        internal static void ComposeDynamicMacros(MacroDataDynamic macroData, SyntheticTransactionStepItem stepItem, JavascriptExecutor execute = null)
        {
            if (stepItem.Verb == SyntheticTransactionVerb.ComposeHeader || (stepItem.Verb == SyntheticTransactionVerb.Selenium && stepItem.VerbSelenium == SeleniumVerb.OpenBrowser))
                return;
            // Extracted values from an earlier expansion are cleared so AddParameterExtracted
            // fills positions 0, 1 and 2 afresh.
            stepItem.ClearParametersExtracted();
            // Parameters beyond the third are not expanded.
            int parameterCount = stepItem.CountParametersPrepared;
            string? parameter;
            if (0 < parameterCount)
            {
                // Each expansion calls back into HandleMacro, so macros such as extract or var
                // inside the parameter resolve against this macroData.
                parameter = StringUtility.ComposeMacroData(stepItem.FirstParameter, macroData.HandleMacro);
                stepItem.AddParameterExtracted(parameter);

                if (1 < parameterCount)
                {
                    parameter = StringUtility.ComposeMacroData(stepItem.SecondParameter, macroData.HandleMacro);
                    stepItem.AddParameterExtracted(parameter);

                    if (2 < parameterCount)
                    {
                        parameter = StringUtility.ComposeMacroData(stepItem.ThirdParameter, macroData.HandleMacro);
                        stepItem.AddParameterExtracted(parameter);
                    }
                }
            }

            // Check for Search Expression and build Regular Expression if necessary
            if (stepItem.RegexSearchPattern != null)
            {
                // Verbs whose second parameter carries the search text use it; all others use the
                // first.
                bool useSecondParameter = ( SyntheticTransactionUtility.DoesSeleniumVerbSecondParameterUseSearchPattern(stepItem.VerbSelenium)
                                            || SyntheticTransactionUtility.DoesSyntheticTransactionVerbSecondParameterUseSearchPattern(stepItem.Verb));

                stepItem.CheckForSearchExpression(!useSecondParameter ? stepItem.FirstParameterExtracted : stepItem.SecondParameterExtracted);
            }

            SyntheticNodeWaterfallMetric? metric = macroData.Metric;
            WebSocketData? webSocketData = macroData.WebSocketData;

            switch (stepItem.Verb)
            {
                // Stores a global variable named by the second parameter with the first as its
                // value; an empty value removes that global. Skipped when there is neither metric
                // nor WebSocket data, or when the name is empty.
                case SyntheticTransactionVerb.SetCookieValue:
                    if (metric != null || webSocketData != null)
                    {
                        string parameter1Cookie = stepItem.SecondParameterExtracted;
                        string parameter2Cookie = stepItem.FirstParameterExtracted;
                        if (!String.IsNullOrEmpty(parameter1Cookie))
                        {
                            if (!String.IsNullOrEmpty(parameter2Cookie))
                                macroData.Transaction.AddStoredGlobalVariable(parameter1Cookie, parameter2Cookie);
                            else
                                macroData.Transaction.RemoveStoredGlobalVariable(parameter1Cookie);
                        }
                    }
                    break;
                // Evaluates the second parameter as JavaScript and stores a non-empty result under
                // the name in the first parameter; a false return or a null or empty result stores
                // nothing.
                case SyntheticTransactionVerb.SetVariableWithJavaScriptAndWithoutLog:
                    string param1 = stepItem.FirstParameterExtracted;
                    string param2 = stepItem.SecondParameterExtracted;
                    if (!string.IsNullOrEmpty(param1) && !string.IsNullOrEmpty(param2))
                    {
                        // For example the expression '1+2' is sent as '(function ScriptExec() {
                        // return 1+2 })'.
                        if (execute!.Invoke("(function ScriptExec() { return " + param2 + " })", out var result) && result != null)
                        {
                            string resultStr = result.ToString();
                            if (!string.IsNullOrEmpty(resultStr))
                            {
                                macroData.Transaction.AddStoredVariable(param1, resultStr);
                            }
                        }
                    }
                    break;
                // SetVariable takes the value first and the name second: parameters ('abc',
                // 'token') store token = abc.
                case SyntheticTransactionVerb.SetVariable:
                    macroData.Transaction.AddStoredVariable(stepItem.SecondParameterExtracted, stepItem.FirstParameterExtracted);
                    break;
                // SetVariableWithoutLog takes the name first and the value second, the reverse of
                // SetVariable.
                case SyntheticTransactionVerb.SetVariableWithoutLog:
                    macroData.Transaction.AddStoredVariable(stepItem.FirstParameterExtracted, stepItem.SecondParameterExtracted);
                    break;
            }
        }
#pragma warning restore CS8625
#pragma warning disable CS8625
        /// <summary>
        /// Checks a step's assert and verify items against the final metric's status code and
        /// response headers. A failed verify is recorded and checking goes on; a failed assert is
        /// recorded with error code 50112 and ends the loop, returning false. When the step ignores
        /// errors, failures never end the loop: verifies are recorded, and asserts only when errors
        /// are shown.
        /// </summary>
        public static bool CheckTransactionStepAssertVerifyHttpResponse(SyntheticTransactionStep step, SyntheticNodeEmulatedTestResultsData emulatedData, SyntheticNodeWaterfallMetric? pageMetric)
        {
            bool b = true;
            // Without an explicit metric, the page metric of the emulated results is used.
            if (pageMetric == null) pageMetric = emulatedData.PageMetric;
            bool isAssert = false, isValueGood = false, doWeFail = false;
            Match match;

            SyntheticNodeWaterfallMetric finalMetric = pageMetric.GetFinalMetric();
            string responseHeaders = finalMetric.HttpResponseHeaders ?? string.Empty;
            string returnCodeAsString = finalMetric.ReturnCode.ToString(CultureInfo.InvariantCulture);
            
            string? lhs;
            SyntheticTransactionStepItem item;
            int numCheckpoints = step.CountItems;
            // The loop ends after the first iteration that sets b false, which is the first failed
            // assert that is not ignored.
            for (int index = 0; index < numCheckpoints & b; index++)
            {
                item = step[index];
                lhs = null;
                isAssert = isValueGood = doWeFail = false;

                // Assert versus verify is read from the lowercased enum name: a name beginning
                // with 'a' is an assert, and a name containing 'not' flips the expected match.
                string verbString = item.Verb.ToString().ToLowerInvariant();
                switch (item.Verb)
                {
                    // AssertHttpResponse checks nothing itself; it fails only when its first
                    // extracted parameter is 'false', in any letter case.
                    case SyntheticTransactionVerb.AssertHttpResponse:
                    case SyntheticTransactionVerb.AssertHttpResponseIfExecuted:
                        isAssert = verbString.StartsWith("a");
                        isValueGood = true;
                        if (0 < item.CountParametersExtracted)
                        {
                            string firstParameter = item.FirstParameterExtracted;
                            doWeFail = String.Equals(firstParameter, "false", StringComparison.OrdinalIgnoreCase);
                        }
                        break;
                    // Status checks compare the code as invariant text, for example 404 as '404',
                    // against the item's search pattern below.
                    case SyntheticTransactionVerb.AssertHttpResponseReason:
                    case SyntheticTransactionVerb.AssertHttpResponseReasonIfExecuted:
                    case SyntheticTransactionVerb.VerifyHttpResponseReason:
                    case SyntheticTransactionVerb.VerifyHttpResponseReasonIfExecuted:
                        // checkResponseCode
                        isAssert = verbString.StartsWith("a");
                        isValueGood = !verbString.Contains("not");
                        lhs = returnCodeAsString;
                        break;
                    case SyntheticTransactionVerb.AssertHttpResponseHeader:
                    case SyntheticTransactionVerb.AssertHttpResponseHeaderIfExecuted:
                    case SyntheticTransactionVerb.VerifyHttpResponseHeader:
                    case SyntheticTransactionVerb.VerifyHttpResponseHeaderIfExecuted:
                        // checkResponseHeader
                        isAssert = verbString.StartsWith("a");
                        isValueGood = !verbString.Contains("not");
                        // Falls back to the raw first parameter when none were extracted.
                        string firstParameter2 = 0 < item.CountParametersExtracted ? item.FirstParameterExtracted : item.FirstParameter ;
                        if (!String.IsNullOrEmpty(firstParameter2))
                        {
                            // A missing header fails at once when the header is expected, before
                            // any pattern check.
                            lhs = HttpHeaderUtility.GetHeader(firstParameter2, responseHeaders, false);
                            if (String.IsNullOrEmpty(lhs))
                            {
                                if (isValueGood) doWeFail = true;
                            }
                            else
                            {
                                // The header line is reduced to its trimmed value: 'Server: web1'
                                // gives 'web1'; a line with nothing after the colon gives null,
                                // which skips the pattern check.
                                int pos = lhs.IndexOf(':');
                                if (0 < pos)
                                {
                                    if (pos < lhs.Length - 1)
                                        lhs = lhs.Substring(pos + 1).Trim();
                                    else
                                        lhs = null;
                                }
                            }
                        }
                        break;
                    // Command-failure asserts are not evaluated here.
                    case SyntheticTransactionVerb.AssertTransactionCommandFailed:
                        break;
                }
                if (doWeFail)
                {
                    if (step.IgnoreErrors)
                    {
                        // With ignored errors, an assert is only recorded when the step shows
                        // errors and continues the script.
                        if (step.ShowErrorsButContinueScript & isAssert)
                        {
                            emulatedData.TransactionCommandFailure = item.ToString(Hawk.Common.Synthetic.Transaction.SyntheticTransactionUtility.StandardizeTransaction).Trim();
                            // Records the same error code as AddAssertOrVerifyFailure, without
                            // ending the loop.
                            emulatedData.PageMetric.ErrorCode = 50112;
                        }

                        if (!isAssert)
                            emulatedData.AddTransactionVerifyFailure(item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim(), false);
                        continue;
                    }
                    else
                    {
                        // Not ignored: an assert ends the loop through b, while a verify is
                        // recorded and checking continues.
                        b = AddAssertOrVerifyFailure(emulatedData, item, isAssert);
                        continue;
                    }
                }

                // If we didn't fail and there is a search expression, check to see if the item matches the Expression. 
                if (!string.IsNullOrEmpty(lhs) && item.HasRegexSearchPattern)
                {
                    // The match outcome must equal the expected outcome: with isValueGood true, no
                    // match fails; with it false, a match fails.
                    match = item.RegexSearchPattern.Match(lhs);
                    doWeFail = !match.Success.Equals(isValueGood);
                    if (doWeFail)
                    {
                        // The search expression didn't match: record the failure.
                        b = AddAssertOrVerifyFailure(emulatedData, item, isAssert);
                        continue;
                    }
                }
            }
            return b;
        }
#pragma warning restore CS8625

        /// <summary>
        /// Records one failure in standardized item text. Asserts become the transaction command
        /// failure with page error code 50112 and return false so the caller stops checking;
        /// verifies are appended as verify failures and return true.
        /// </summary>
        public static bool AddAssertOrVerifyFailure(SyntheticNodeEmulatedTestResultsData emulatedData, SyntheticTransactionStepItem item, bool isAssert)
        {
            bool b = true;
            if (isAssert)
            {
                emulatedData.TransactionCommandFailure = item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim();
                emulatedData.PageMetric.ErrorCode = 50112;
                b = false; // Assert failed: get out of loop testing steps
            }
            else
            {
                emulatedData.AddTransactionVerifyFailure(item.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim(), false);
            }
            return b;
        }
        
#pragma warning disable CS8625
        /// <summary>
        /// Builds one text capture for a metric, tagged with its waterfall index and the metric
        /// itself, from scrubbed request headers plus post data, response headers, scrubbed
        /// certificate text and response content. It is stored only when non-empty, then the
        /// redirect metric is handled the same way with the same root flag. Returns false as soon
        /// as AddTextData returns false, which stops the caller's loop.
        /// </summary>
        private static bool ApplyCaptureResponse(bool captureHeaders, bool captureContent, SyntheticNodeWaterfallMetric metric, CaptureFileData captureFileData, bool isRoot, bool isResponseContentJsonEscaped = false, SyntheticNodeTest test = null)
        {
            bool continueApply = true;
            TextCaptureData textCaptureData = new TextCaptureData();
            textCaptureData.SubId = metric.WaterfallIndex;
            textCaptureData.AssociatedObject = metric;
            if (captureHeaders)
            {
                textCaptureData.RequestHeaders = GetScrubbedRequestHeaders(metric.HttpRequestHeaders, test);
                if (metric.PostData != null)
                {
                    string? postDataStr;
                    
                    try
                    {
                        // Post data is shown as UTF-8 text, or as hex if decoding throws.
                        postDataStr = Encoding.UTF8.GetString(metric.PostData);
                    }
                    catch (Exception)
                    {
                        postDataStr = StringUtility.ConvertByteArrayToHexString(metric.PostData);
                    }

                    if (postDataStr != null)
                    {
                        postDataStr = GetScrubbedData(postDataStr, test);
                        // Post data follows the request headers after a blank line, as in an HTTP
                        // message: headers, CRLF CRLF, body.
                        textCaptureData.RequestHeaders = string.Format(CultureInfo.InvariantCulture, "{0}\r\n\r\n{1}", textCaptureData.RequestHeaders, postDataStr);
                    }
                }
                textCaptureData.ResponseHeaders = metric.HttpResponseHeaders;
                textCaptureData.SslCertificateData = GetScrubbedData(metric.SslCertificateData, test);
                // HasCapturedHeaders is true when any of request headers, response headers or
                // certificate text is non-empty.
                metric.HasCapturedHeaders = !(String.IsNullOrEmpty(textCaptureData.RequestHeaders) && String.IsNullOrEmpty(textCaptureData.ResponseHeaders)) || !String.IsNullOrEmpty(textCaptureData.SslCertificateData);
            }
            if (captureContent)
            {
                if (!isRoot)
                    textCaptureData.ResponseContent = metric.HttpResponseContent;
                else
                    textCaptureData.ResponseContentRoot = metric.HttpResponseContent;
                metric.HasCapturedResponseContent = !String.IsNullOrEmpty(textCaptureData.ResponseContent);
                if (metric.HasCapturedResponseContent)
                    textCaptureData.IsResponseContentJsonEscaped = isResponseContentJsonEscaped;
            }
            // Empty captures are not stored but do not stop the redirect chain.
            if (0 < textCaptureData.TotalLength)
                continueApply = captureFileData.AddTextData(textCaptureData);
            if (continueApply)
            {
                // Recursion follows MetricRedirect until it is null or a capture is refused.
                SyntheticNodeWaterfallMetric? childMetric = metric.MetricRedirect;
                if (childMetric != null)
                    continueApply = ApplyCaptureResponse(captureHeaders, captureContent, childMetric, captureFileData, isRoot, isResponseContentJsonEscaped, test);
            }
            return continueApply;
        }
#pragma warning restore CS8625

        /// <summary>
        /// Scrubs header text line by line on '\n': a line matching the request-line pattern has
        /// only its target scrubbed, and any other line has its header value scrubbed unless the
        /// header is protected. Lines are rejoined with '\n', so each '\r' stays at the end of its
        /// line. Null or empty input is returned as is.
        /// </summary>
        private static string GetScrubbedRequestHeaders(string httpRequestHeaders, SyntheticNodeTest test)
        {
            if (string.IsNullOrEmpty(httpRequestHeaders))
                return httpRequestHeaders;

            // The credential list is built once per call and shared by all lines.
            IList<string> sensitiveValues = GetDistinctSensitiveValuesList(test);
            string[] lines = httpRequestHeaders.Split('\n');
            for (int index = 0; index < lines.Length; index++)
            {
                string line = lines[index];
                Match requestLineMatch = HttpRequestLineRegex.Match(line);
                if (requestLineMatch.Success)
                {
                    Group targetGroup = requestLineMatch.Groups["target"];
                    string scrubbedTarget = GetScrubbedRequestTarget(requestLineMatch.Groups["method"].Value, targetGroup.Value, sensitiveValues);
                    // Splices by group position, so the method, separators, protocol and any
                    // trailing '\r' are kept exactly as they were.
                    lines[index] = line.Substring(0, targetGroup.Index) + scrubbedTarget + line.Substring(targetGroup.Index + targetGroup.Length);
                }
                else
                {
                    lines[index] = GetScrubbedRequestHeaderValues(line, sensitiveValues);
                }
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Masks credentials in a request target while leaving host and port visible. The authority
        /// starts at 0 for CONNECT, or after '://' when the text before it is a valid scheme name;
        /// user info before the last '@' in the authority, and everything from the first '/', '?'
        /// or '#' after the authority, are scrubbed. A target with no authority is scrubbed whole,
        /// and '*' is returned unchanged.
        /// </summary>
        private static string GetScrubbedRequestTarget(string method, string requestTarget, IList<string> sensitiveValues)
        {
            char[] authorityEndCharacters = new char[] { '/', '?', '#' };
            if (requestTarget.Equals("*"))
                return requestTarget;

            int authorityStart = -1;
            if (method.Equals("CONNECT", StringComparison.OrdinalIgnoreCase))
            {
                authorityStart = 0;
            }
            else
            {
                int schemeEnd = requestTarget.IndexOf("://", StringComparison.Ordinal);
                // CheckSchemeName rejects text like '/go?to=http', so a path that contains '://'
                // in its query is not taken for an absolute URL.
                if (schemeEnd > 0 && Uri.CheckSchemeName(requestTarget.Substring(0, schemeEnd)))
                    authorityStart = schemeEnd + "://".Length;
            }

            // No authority: scrub the whole target
            if (authorityStart < 0)
                return ScrubData(requestTarget, sensitiveValues);

            // For CONNECT the authority runs to the end of the target unless a '/', '?' or '#'
            // appears.
            int authorityEnd = requestTarget.IndexOfAny(authorityEndCharacters, authorityStart);
            if (authorityEnd < 0)
                authorityEnd = requestTarget.Length;

            int hostStart = authorityStart;
            if (authorityEnd > authorityStart)
            {
                int userInfoEnd = requestTarget.LastIndexOf("@", authorityEnd - 1, authorityEnd - authorityStart);
                if (userInfoEnd >= authorityStart)
                    hostStart = userInfoEnd + 1;
            }

            StringBuilder builder = new StringBuilder(requestTarget.Length);
            // Scheme and '://' are copied unchanged.
            builder.Append(requestTarget, 0, authorityStart);
            if (hostStart > authorityStart)
            {
                // User info excludes the '@', which is appended again after scrubbing; in the
                // example 'u:p' is scrubbed and 'h' is copied as is.
                string userInfo = requestTarget.Substring(authorityStart, hostStart - authorityStart - 1);
                builder.Append(ScrubData(userInfo, sensitiveValues));
                builder.Append("@");
            }
            builder.Append(requestTarget, hostStart, authorityEnd - hostStart);
            if (authorityEnd < requestTarget.Length)
            {
                // Path, query and fragment are scrubbed together as one string.
                string pathAndQuery = requestTarget.Substring(authorityEnd);
                builder.Append(ScrubData(pathAndQuery, sensitiveValues));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Masks credentials in one header line's value while keeping the name and colon. A
        /// pseudo-header such as ':path: /x' is split at its second colon, so its name keeps the
        /// leading colon. Lines without a colon, and header names in the protected set (compared
        /// case-insensitively), are returned unchanged.
        /// </summary>
        private static string GetScrubbedRequestHeaderValues(string line, IList<string> sensitiveValues)
        {
            int colonIndex = line.IndexOf(':');
            // Pseudo headers start with ':'
            if (colonIndex == 0)
                colonIndex = line.IndexOf(':', 1);
            if (colonIndex < 0)
                return line;

            string headerName = line.Substring(0, colonIndex);
            if (ProtectedRequestHeaderNames.Contains(headerName))
                return line;

            // The value keeps its leading space, which scrubbing leaves in place unless it is part
            // of a credential.
            int valueStart = colonIndex + 1;
            string headerValue = line.Substring(valueStart);
            headerValue = ScrubData(headerValue, sensitiveValues);
            return line.Substring(0, valueStart) + headerValue;
        }

        /// <summary>
        /// Second attempt for a credential not found literally: first its URI-escaped form, then a
        /// regex matching any encoding combination of it, in which case the text of the first regex
        /// match is replaced. For example 'p@ss word' is tried as 'p%40ss%20word'.
        /// </summary>
        private static string AdditionalScrub(string haystack, string needle)
        {
            bool replaced = false;
            string escapedNeedle = Uri.EscapeDataString(needle);
            haystack = StringUtility.Replace(haystack, escapedNeedle, MaskedData, out replaced);
            // The encoding regex is built only when the escaped form was also absent.
            if (!replaced)
            {
                Regex encodedNeedleRegex = Hawk.Common.BackEndDataObjects.Common.RegexUtility.RegexForEveryEncodeCombination(needle);
                Match encodedMatch = encodedNeedleRegex.Match(haystack);
                if (encodedMatch.Success)
                {
                    string encodedValue = encodedMatch.Groups[0].ToString();
                    haystack = StringUtility.Replace(haystack, encodedValue, MaskedData, out replaced);
                }
            }
            return haystack;
        }

        /// <summary>
        /// Scrubs free text with the test's credential list; null or empty text is returned as is.
        /// </summary>
        private static string GetScrubbedData(string plainDataText, SyntheticNodeTest test)
        {
            if (string.IsNullOrEmpty(plainDataText))
                return plainDataText;

            return ScrubData(plainDataText, GetDistinctSensitiveValuesList(test));
        }

        /// <summary>
        /// Gathers the test's own user name and password and the user names and passwords of each
        /// authentication and token entry, drops values that are null or shorter than three
        /// characters, sorts the rest longest first and removes exact duplicates. For 'admin',
        /// 'admin1', 'ab' and 'admin' the result is 'admin1', 'admin'.
        /// </summary>
        private static IList<string> GetDistinctSensitiveValuesList(SyntheticNodeTest test)
        {
            // Null entries are allowed here; the filter at the end removes them.
            IList<string> sensitiveValues = new List<string>() { test.AuthenticationUserName, test.AuthenticationPasswordInternal };

            if (test.DictionaryAuthentication != null)
            {
                foreach (KeyValuePair<string, FeederAuthentication> kvp in test.DictionaryAuthentication)
                {
                    FeederAuthentication authentication = kvp.Value;
                    if (authentication != null)
                    {
                        sensitiveValues.Add(authentication.AuthenticationPasswordInternal);
                        sensitiveValues.Add(authentication.AuthenticationUsernameInternal);
                    }
                }
            }

            if (test.DictionaryAuthenticationTokens != null)
            {
                foreach (KeyValuePair<string, FeederAuthentication> kvp in test.DictionaryAuthenticationTokens)
                {
                    FeederAuthentication authenticationToken = kvp.Value;
                    if (authenticationToken != null)
                    {
                        sensitiveValues.Add(authenticationToken.AuthenticationPasswordInternal);
                        sensitiveValues.Add(authenticationToken.AuthenticationUsernameInternal);
                    }
                }
            }

            // Longest values first so that a value containing another is masked whole
            return sensitiveValues.Where(value => !string.IsNullOrEmpty(value) && value.Length >= 3)
                                  .OrderByDescending(value => value.Length)
                                  .Distinct(StringComparer.Ordinal)
                                  .ToList();
        }

        /// <summary>
        /// Applies each credential in list order: a literal replacement with the mask first, and
        /// AdditionalScrub only when the literal form was absent. Because earlier replacements
        /// change the text, order matters, which is why the list builder puts longer values first.
        /// A null or empty list returns the data unchanged.
        /// </summary>
        private static string ScrubData(string data, IList<string> credentialList)
        {
            if (credentialList == null || credentialList.Count == 0)
                return data;

            foreach (string credential in credentialList)
            {
                bool replaced;
                data = StringUtility.Replace(data, credential, MaskedData, out replaced);
                if (!replaced)
                    data = AdditionalScrub(data, credential);
            }
            return data;
        }

        #endregion

        /// <summary>
        /// Macro handler bound to one expansion context: a waterfall metric with optional child
        /// metrics, or WebSocket data, plus the transaction whose variables macros read and write.
        /// HandleMacro is passed to StringUtility.ComposeMacroData as the callback for each
        /// keyword, and nested parameters are expanded through the same instance. The only mutable
        /// field, _isHashified, lets a hash's base64 output reach the next base64 or hex macro as
        /// raw digest bytes.
        /// </summary>
        internal class MacroDataDynamic
        {
            //--------------------------------------------------------------------
            #region Member Variables

            private bool _isHashified;
            /// <summary>
            /// Only set when the list has items, so extractchild can treat null as nothing to
            /// search.
            /// </summary>
            private IList<SyntheticNodeWaterfallMetric>? _listChildMetrics;
            private SyntheticNodeWaterfallMetric? _metric;
            /// <summary>
            /// Set only by the WebSocket constructor; when non-null, extract reads WebSocket data
            /// instead of the metric.
            /// </summary>
            private WebSocketData? _webSocketData;
            /// <summary>
            /// Holds the stored and global variables that var, extract and the set-variable verbs
            /// read and write.
            /// </summary>
            private SyntheticTransaction? _transaction;

            #endregion

            #region Constructors & Destructors

            /// <summary>
            /// Metric context; an empty child list is stored as null.
            /// </summary>
            internal MacroDataDynamic (SyntheticNodeWaterfallMetric metric, SyntheticTransaction transaction, IList<SyntheticNodeWaterfallMetric>? listChildMetrics = null)
            {
                _metric = metric;
                _transaction = transaction;

                if (listChildMetrics != null && 0 < listChildMetrics.Count) _listChildMetrics = listChildMetrics;
            }

            /// <summary>
            /// WebSocket context: metric and child metrics stay null, so extractchild finds nothing
            /// and extract reads WebSocket frames.
            /// </summary>
            internal MacroDataDynamic(WebSocketData? webSocketData, SyntheticTransaction transaction)
            {
                _webSocketData = webSocketData;
                _transaction = transaction;
            }

            #endregion

            //--------------------------------------------------------------------
            #region Fields & Constants

            private const string MacroBase64 = "base64";
            /// <summary>
            /// Keyword constants are compared after the incoming keyword is lowercased, so each is
            /// written in lower case.
            /// </summary>
            private const string MacroExtract = "extract";
            private const string MacroExtractChild = "extractchild";
            private const string MacroExtractJsonPrefix = "json";
            /// <summary>
            /// Literal third or fourth extract parameter that switches from line-by-line matching
            /// to matching over the whole text.
            /// </summary>
            private const string MacroExtractRegexMultiline = "multiline";
            /// <summary>
            /// Any source name containing this suffix makes extract walk from the final metric back
            /// towards the initial one.
            /// </summary>
            private const string MacroExtractReverseSuffix = "-reverse";
            /// <summary>
            /// Source names are matched as prefixes in GetDataToParse, so 'resp-header-reverse'
            /// still selects response headers.
            /// </summary>
            private const string MacroExtractSourceResponseContent = "resp-content";
            private const string MacroExtractSourceResponseContentBinary = "resp-content-binary";
            private const string MacroExtractSourceResponseHeader = "resp-header";
            private const string MacroExtractSourceRequestHeader = "req-header";
            private const string MacroExtractSourceUrl = "url";
            private const string MacroExtractVariable = "extractvariable";
            private const string MacroHash = "hash";
            private const string MacroHex = "hex";
            private const string MacroIf = "if";
            private const string MacroSwitch = "switch";
            private const string MacroTimeDiff = "timediff";
            private const string MacroUrlDecode = "urldecode";
            private const string MacroUrlEncode = "urlencode";
            private const string MacroVar = "var";
            private const string MacroEncrypt = "encrypt";
            private const string MacroDecrypt = "decrypt";

            // Regex Search Pattern '\r' '\n' '\t' '\r' - Characters need to be normalised to actual container used for search.
            // Replace '\r' with '\\r'
            // Replace '\n' with '\\n'
            // Replace '\t' with '\\t'
            private static readonly IDictionary<string, string> ExtractRegexMultilineNormalizeCharactersDict = new Dictionary<string, string>()
                {
                    { "\t", "\\t" },
                    { "\n", "\\n" },
                    { "\r", "\\r" }
                };

            /// <summary>
            /// Matches a leading function name and its opening parenthesis with surrounding blanks:
            /// 'left( 3)' gives group 1 'left' and group 2 '( ', and their combined length is where
            /// the parameter text starts.
            /// </summary>
            private static readonly Regex RegexSubMacroParameter = new Regex(@"^(\w+)(\s*\(\s*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            #endregion

            //--------------------------------------------------------------------
            #region Properties (public)

            public SyntheticNodeWaterfallMetric? Metric { get { return _metric; } }
            public SyntheticTransaction? Transaction { get { return _transaction; } }
            public WebSocketData? WebSocketData { get { return _webSocketData; } }

            #endregion

            //--------------------------------------------------------------------
            #region Methods (private static)

            private static string? GetFirstMatchData(Regex regexPattern, IList<string> listData)
            {
                // Tries lines in order and returns the result for the first line that matches; a
                // null list gives null.
                int numData = listData != null ? listData.Count : 0;
                string? matchString;
                string? result = null;
                for (int index = 0; index < numData; index++)
                {
                    matchString = listData[index];
                    string? stringData = GetStringDataToMatch(regexPattern, matchString);
                    if (stringData != null)
                    {
                        result = stringData;
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Returns capture group 1 when the pattern defines any group, else the whole match:
            /// 'id=(\d+)' on 'id=42' gives '42'. No match gives null.
            /// </summary>
            private static string? GetStringDataToMatch(Regex regexPattern, string data)
            {
                string? result = null;
                var match = regexPattern.Match(data);
                if (match.Success)
                {
                    if (match.Groups.Count > 1)
                        result = match.Groups[1].ToString();
                    else
                        result = match.Groups[0].ToString();
                }
                return result;
            }

            /// <summary>
            /// Runs a JSON path query and returns the first token as text; parse or query errors
            /// are logged and give null.
            /// </summary>
            private static string? GetJsonDataToMatch(string jsonPath, string data)
            {
                string? result = null;
                try
                {
                    var jtokenList = JsonUtility.JsonPathQuery(data, jsonPath);
                    if (jtokenList != null)
                    {
                        var returnVal = jtokenList.FirstOrDefault();
                        if (returnVal != null)
                            result = returnVal.ToString();
                    }
                }
                catch (Exception ex)
                {
                    ILogger? log = TemporaryManualContainerSingleton.Instance.Log;
                    log?.Exception(ex);
                }
                return result;
            }

            /// <summary>
            /// Formats the first length bytes from startIndex as hex, base64 or binary text,
            /// choosing by format name in any letter case. A length of zero or less gives null, a
            /// length covering the whole array formats the array itself, and an unknown format
            /// gives null.
            /// </summary>
            private static string? ConvertByteArrayToFormatString(byte[] data, string format, int length, int startIndex = 0)
            {
                string? result = null;

                if (length > 0)
                {
                    byte[] formattedData;
                    if (length < data.Length)
                    {
                        formattedData = new byte[length];
                        Array.Copy(data, startIndex, formattedData, 0, length);
                    }
                    else
                    {
                        formattedData = data;
                    }
                    switch (format.ToLower())
                    {
                        case MacroHex:
                            result = StringUtility.ConvertByteArrayToHexString(formattedData);
                            break;
                        case (MacroBase64):
                            result = Convert.ToBase64String(formattedData);
                            break;
                        case ("binary"):
                            result = StringUtility.ConvertBinaryToBinaryString(formattedData);
                            break;
                    }
                }
                return result;
            }

            #endregion

            //--------------------------------------------------------------------
            #region Methods (private)

            private Tuple<IList<string>?, string?>? GetDataToParse(string sourceType, SyntheticNodeWaterfallMetric? metric,WebSocketData? webSocketData, string? format = null, int length = Int32.MinValue)
            {
                // metric or webSocketData must have a value.
                if (metric == null && webSocketData == null)
                    return null;

                // Only one of metric or webSocketData will have value.
                bool doWebSocketData = (webSocketData != null);

                // Returns the whole trimmed source text together with its lines, each trimmed;
                // when there is no data the tuple still exists and holds a null list.
                IList<string>? listResult = null;
                string? dataResult = null;
                sourceType = sourceType != null ? sourceType.ToLowerInvariant() : string.Empty;

                // Anything not matched as a header, URL or binary source, including
                // 'resp-content', falls back to the response content, or to received transfer data
                // for WebSocket; the binary source is used only when a format is given and gives
                // null for WebSocket.
                if (sourceType.IndexOf(MacroExtractSourceResponseHeader) == 0) dataResult = doWebSocketData ? webSocketData.ResponseHeaders : metric.HttpResponseHeaders;
                else if (sourceType.IndexOf(MacroExtractSourceRequestHeader) == 0) dataResult = doWebSocketData ? webSocketData.RequestHeaders : metric.HttpRequestHeaders;
                else if (sourceType.IndexOf(MacroExtractSourceUrl) == 0) dataResult = doWebSocketData ? webSocketData.Name : metric.NameFull;
                else if ((sourceType.IndexOf(MacroExtractSourceResponseContentBinary) == 0) && (format != null)) dataResult = doWebSocketData ? null : ConvertByteArrayToFormatString(metric.HttpResponseContentBinary, format, length, 0);
                else dataResult = doWebSocketData ? webSocketData.GetTransferContentData(WebSocketDataItem.TransferType.Recieved) : metric.HttpResponseContent;

                if (dataResult != null) dataResult = dataResult.Trim();

                if (!String.IsNullOrEmpty(dataResult))
                {
                    // Splitting on '\n' and trimming each line also removes the '\r' of '\r\n'
                    // text.
                    string[] lines = dataResult.Split('\n');
                    string line;
                    int count = lines.Length;
                    if (0 < count)
                    {
                        listResult = new List<string>(count);
                        for (int index = 0; index < count; index++)
                        {
                            line = lines[index].Trim();
                            listResult.Add(lines[index].Trim());
                        }
                    }
                }
                return Tuple.Create(listResult, dataResult);
            }


            /// <summary>
            /// Same source selection as GetDataToParse, but the text is returned whole and
            /// untrimmed for JSON path queries, and no binary source is offered.
            /// </summary>
            private string? GetJsonDataToParse(string sourceType, SyntheticNodeWaterfallMetric? metric, WebSocketData? webSocketData)
            {
                // metric or webSocketData must have a value.
                if (metric == null && webSocketData == null)
                    return null;

                // Only one of metric or webSocketData will have value.
                bool doWebSocketData = (webSocketData != null);

                string? result = null;
                sourceType = sourceType != null ? sourceType.ToLowerInvariant() : string.Empty;

                if (sourceType.IndexOf(MacroExtractSourceResponseHeader) == 0) result = doWebSocketData ? webSocketData.ResponseHeaders : metric.HttpResponseHeaders;
                else if (sourceType.IndexOf(MacroExtractSourceRequestHeader) == 0) result = doWebSocketData ? webSocketData.RequestHeaders : metric.HttpRequestHeaders;
                else if (sourceType.IndexOf(MacroExtractSourceUrl) == 0) result = doWebSocketData ? webSocketData.Name : metric.NameFull;
                else result = doWebSocketData ? webSocketData.GetTransferContentData(WebSocketDataItem.TransferType.Recieved) : metric.HttpResponseContent;
                return result;
            }


#pragma warning disable CS8625
            /// <summary>
            /// Dispatches one macro keyword, compared in lower case, to its handler and returns
            /// whether it was handled; unknown keywords return false with a null result. Switch and
            /// if are delegated to LogicNode with this method as the nested callback and count as
            /// handled only when they produce a non-null result.
            /// </summary>
            internal bool HandleMacro(string? keyword, string[]? parameters, out string result)
            {
                bool handled = false;
                keyword = (keyword ?? string.Empty).ToLowerInvariant();
                switch (keyword)
                {
                    case MacroBase64:
                        handled = HandleMacroBase64(parameters, out result);
                        break;

                    case MacroSwitch:
                        result = LogicNode.HandleMacroUsingSwitch(parameters, this.HandleMacro, comparisonIsCaseSensitive: false, useGroupNameForResultIfSwitchNotCaseSensitive: false);
                        handled = (result != null);
                        break;

                    case MacroExtract:
                        handled = HandleMacroExtract(parameters, out result);
                        break;

                    case (MacroVar):
                    case MacroExtractVariable:
                        handled = HandleMacroExtractVariable(parameters, out result);
                        break;

                    case (MacroExtractChild):
                        handled = HandleMacroExtractChild(parameters, out result);
                        break;

                    case (MacroHash):
                        handled = HandleMacroHash(parameters, out result);
                        break;

                    case MacroHex:
                        handled = HandleMacroHex(parameters, out result);
                        break;

                    case (MacroIf):
                        result = LogicNode.HandleMacroUsingIf(parameters, this.HandleMacro, comparisonIsCaseSensitive: false, useGroupNameForResultIfSwitchNotCaseSensitive: false);
                        handled = (result != null);
                        break;

                    case (MacroTimeDiff):
                        handled = HandleMacroTimeDiff(parameters, out result);
                        break;

                    case (MacroUrlDecode):
                        handled = HandleMacroUrlEncodeDecode(parameters, false, out result);
                        break;

                    case (MacroUrlEncode):
                        handled = HandleMacroUrlEncodeDecode(parameters, true, out result);
                        break;

                    case (MacroEncrypt):
                        handled = HandlMacroEncryptDecrypt(parameters, true, out result);
                        break;

                    case (MacroDecrypt):
                        handled = HandlMacroEncryptDecrypt(parameters, false, out result);
                        break;


                    default:
                        result = null;
                        break;
                }
                return handled;
            }
#pragma warning restore CS8625
            /// <summary>
            /// Expands macros inside a parameter through this same instance, so nested calls see
            /// the same metric, transaction and hash flag.
            /// </summary>
            private string ComposeMacroParameter(string parameter)
            {
                return StringUtility.ComposeMacroData(parameter, this.HandleMacro);
            }

            /// <summary>
            /// Turns the expanded first parameter into bytes: right after a hash macro it is
            /// decoded as base64 so the raw digest is used, otherwise it is taken as UTF-8. The
            /// flag is cleared on first use, and text that is not valid base64 falls back to UTF-8;
            /// an empty parameter gives null and leaves the flag set.
            /// </summary>
            private byte[]? GetFirstParameterBytes(string[] parameters)
            {
                byte[]? array = null;
                // The parameter is expanded before the flag is read, so a nested hash inside it
                // sets the flag in time for this call.
                string parameter0 = ComposeMacroParameter(parameters[0]);
                if (!string.IsNullOrEmpty(parameter0))
                {
                    if (_isHashified)
                    {
                        _isHashified = false;  // clear the flag
                        try
                        {
                            array = Convert.FromBase64String(parameter0);
                        }
                        catch (Exception)
                        {
                            array = Encoding.UTF8.GetBytes(parameter0);
                        }
                    }
                    else
                    {
                        array = Encoding.UTF8.GetBytes(parameter0);
                    }
                }
                return array;
            }

            /// <summary>
            /// Performs a Regular Expression search on a specified source, based on a 
            /// search terms. 
            /// </summary>
            /// <returns>
            /// true: if no exceptions in Regular Expression matching.
            /// </returns>
            private bool HandleMacroExtract(string[] parameters, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                // Fewer than two parameters is not a valid extract and is reported as unhandled.
                if (parameterCount < 2)
                    return false;

                if (_metric == null && _webSocketData == null)
                    return true; // don't create an error message

                // Get the source. Trim the extraParameters from the sourceType
                string sourceType = ComposeMacroParameter(parameters[0]);
                // Only lowercased; the original sourceType is still used for the reverse check and
                // for the variable lookup in multiline mode.
                string sourceTypeTrim = sourceType.ToLowerInvariant();

                //handle source type resp-content-binary
                bool doRespContentBinary = sourceTypeTrim.Equals(MacroExtractSourceResponseContentBinary);
                string? jsonPath = null;
                Regex? searchPattern = null;
                bool doRegexMultiline = false;

                int length = Int32.MinValue;
                string? format = null;
                // Process source:
                if (!doRespContentBinary)
                {
                    // The search text is unescaped and expanded; 'json:$.a.b' selects the JSON
                    // path '$.a.b', and anything else must parse as a regular expression or the
                    // macro is unhandled.
                    string search = ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters[1], '"', '\''));

                    // Check to see if it's a JSON Path Expression e.g. json:<json path expression>,
                    string[] jsonPathParts = search.Split(':');
                    if (jsonPathParts.Length != 1 && string.Equals(jsonPathParts[0], MacroExtractJsonPrefix, StringComparison.InvariantCultureIgnoreCase))
                        jsonPath = search.Substring(search.IndexOf(':') + 1);
                    else if (!SeleniumUtility.GetRegularExpressionFromPattern(search, out searchPattern))
                        return false;
                }
                else
                {
                    // Binary sources expect a second parameter such as 'length:16'; the text after
                    // the first colon is the byte count, and a missing colon or a non-integer
                    // count makes the macro unhandled.
                    string[] lengthParts = ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters[1], '"', '\'')).Split(':');
                    if (lengthParts.Length < 2)
                    {
                        return false;
                    }

                    bool lengthParsingSucceed = Int32.TryParse(lengthParts[1], out length);
                    if (!lengthParsingSucceed)
                    {
                        return false;
                    }

                    // Format defaults to hex with two parameters; otherwise the third parameter
                    // names hex, base64 or binary.
                    format = parameters.Length == 2 ? MacroHex : parameters[2].ToLower();
                }

                // Process sub macros:
                string subMacros = (parameterCount >= 3 && !doRespContentBinary && parameters[2] != MacroExtractRegexMultiline) ? StringUtility.UnescapeViaBackslash(parameters[2], '"', '\'') : null ;

                // Perform the search over multiple lines
                doRegexMultiline = (parameterCount == 3 && parameters[2] == (MacroExtractRegexMultiline))
                                    || (parameterCount == 4 && parameters[3] == (MacroExtractRegexMultiline));

                // Search from the final metric to the original metric
                bool doReverse = sourceType.Contains(MacroExtractReverseSuffix);

                // The walk starts at the initial metric, or the final one when reversed, and moves
                // along the redirect chain until a non-empty result appears.
                SyntheticNodeWaterfallMetric? metric = null;
                WebSocketData? webSocketData = null;

                if (_webSocketData != null)
                    webSocketData = !doReverse ? _webSocketData.FirstRedirection : _webSocketData.FinalRedirection;
                else
                    metric = !doReverse ? _metric.GetInitialMetric() : _metric.GetFinalMetric();

                while (true)
                {
                    // Binary extraction reads only the first line of the formatted bytes; no data
                    // gives null.
                    if (doRespContentBinary && (length != Int32.MinValue))
                    {
                        var (listResult,datastr) = GetDataToParse(sourceType, metric, webSocketData, format, length);
                        result = listResult?[0];
                    }
                    else if (!doRespContentBinary && searchPattern != null)
                    {
                        if (doRegexMultiline)
                        {
                            // Multiline mode first treats the source as a stored variable name
                            // unless it names response content or a header, then falls back to the
                            // metric or WebSocket data, matching against the whole text.
                            string resultData = null;
                            // Read data from Variable
                            if (!sourceTypeTrim.Equals(MacroExtractSourceResponseContent) && !sourceTypeTrim.Equals(MacroExtractSourceResponseHeader) &&
                                !sourceTypeTrim.Equals(MacroExtractSourceRequestHeader))
                                resultData = _transaction.GetStoredVariable(sourceType); // Get variable data using sourceType i.e. Variable name

                            // Get the data using sourceType i.e. extract data
                            if (string.IsNullOrEmpty(resultData))
                            {
                                var dataMapItem = GetDataToParse(sourceTypeTrim, metric, webSocketData, format, length);
                                resultData = dataMapItem.Item2;
                            }

                            result = (resultData != null) ? GetStringDataToMatch(searchPattern, resultData) : null;

                            if (result != null)
                            {
                                // Replace '\r' '\n' '\t' '\r' characters
                                foreach (KeyValuePair<string, string> kvp in ExtractRegexMultilineNormalizeCharactersDict)
                                {
                                    if (result.Contains(kvp.Key))
                                        result = result.Replace(kvp.Key, kvp.Value);
                                }
                            }
                        }
                        else
                        {
                            // Line mode returns the first matching line's result, so a pattern
                            // here cannot span lines.
                            var dataMapItem = GetDataToParse(sourceType, metric, webSocketData, format, length);
                            result = GetFirstMatchData(searchPattern, dataMapItem.Item1);
                        }
                    }
                    else if (!doRespContentBinary && jsonPath != null)
                    {
                        // JSON paths are queried against the untrimmed source text.
                        string? jsonData = GetJsonDataToParse(sourceType, metric, webSocketData);
                        result = GetJsonDataToMatch(jsonPath, jsonData);
                    }
                    // A non-empty result ends the walk at the first metric or frame that has it.
                    if (!string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                    if (_webSocketData != null)
                    {
                        // WebSocket data moves forward through Redirection or back through
                        // PreviousRedirection.
                        webSocketData = !doReverse ? webSocketData?.Redirection : webSocketData?.PreviousRedirection;
                        if (webSocketData == null)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Metrics move forward through MetricRedirect or back through
                        // MetricParent; the loop ends at the chain's end with whatever the last
                        // attempt produced.
                        metric = !doReverse ? metric?.MetricRedirect : metric?.MetricParent;
                        if (metric == null)
                        {
                            break;
                        }
                    }
                }

                // Handle sub macros on the extract result
                if (!string.IsNullOrEmpty(subMacros))
                {
                    // Sub-macros run even on a null result, in which case HandleSubMacrosData
                    // starts from an empty string.
                    HandleSubMacrosData(subMacros, ref result);
                    result = CommonCoreJsonObject.ConvertStringFromJson(result);
                    
                }
                
                // Reports handled even when nothing matched, leaving result null.
                return true;
            }

            /// <summary>
            /// Applies one or more Regular Expressions to one or more pieces of Html content. 
            /// </summary>
            /// <returns>
            /// true: if the search pattern can be parsed into a valid regular expression
            /// </returns>
            private bool HandleMacroExtractChild(string[] parameters, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 2)
                    return false;
                // Without child metrics the macro is handled with a null result.
                if (_listChildMetrics == null)
                    return true;

                Regex searchPattern, searchPatternReverse = null;

                string dataResult;
                string searchType = ComposeMacroParameter(parameters[0]);
                string search = ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters[1], '"', '\''));
                // Optional parameters by position: third is replacement sub-macros, fourth a
                // second source, fifth a reverse search pattern, sixth sub-macros for the reverse
                // result.
                string searchReverse = (parameterCount >= 5) ? ComposeMacroParameter(StringUtility.UnescapeViaBackslash(parameters[4], '"', '\'')) : null;

                if (!SeleniumUtility.GetRegularExpressionFromPattern(search, out searchPattern))
                    return false;
                if ((searchReverse != null) && !SeleniumUtility.GetRegularExpressionFromPattern(searchReverse, out searchPatternReverse))
                    return false;

                string? replacement = (parameterCount >= 3) ? StringUtility.UnescapeViaBackslash(parameters[2], '"', '\'') : null;
                string? replaceType = (parameterCount >= 4) ? ComposeMacroParameter(parameters[3]) : null;
                string? subMacros = (parameterCount >= 6) ? StringUtility.UnescapeViaBackslash(parameters[5], '"', '\'') : null;

                bool doReverse = searchType.Contains(MacroExtractReverseSuffix);

                IList<string>? lines;
                int count = _listChildMetrics.Count;
                SyntheticNodeWaterfallMetric metric;
                for (int index = 0; index < count; index++)
                {
                    metric = _listChildMetrics[index];
                    // Each child is walked along its own redirect chain, forward or reversed,
                    // until some metric yields a result.
                    metric = !doReverse ? metric.GetInitialMetric() : metric.GetFinalMetric();
                    while (true)
                    {
                        // The first pattern is tried on each line of the child's source data.
                        lines = GetDataToParse(searchType, metric, null)!.Item1;
                        dataResult = GetFirstMatchData(searchPattern, lines);

                        if (!String.IsNullOrEmpty(dataResult))
                        {
                            // With a replacement, the match is rewritten by sub-macros; if a
                            // second source is also named, the rewritten value acts as a
                            // condition: only 'true' goes on to read that source through the
                            // reverse pattern or its first line, and anything else gives null so
                            // the search goes on.
                            if (!String.IsNullOrEmpty(replacement))
                            {
                                HandleSubMacrosData(replacement, ref dataResult);
                                result = CommonCoreJsonObject.ConvertStringFromJson(dataResult);
                                
                                if (!String.IsNullOrEmpty(replaceType))
                                {
                                    if (String.Equals(result, "true", StringComparison.OrdinalIgnoreCase))
                                    {
                                        result = null;
                                        lines = GetDataToParse(replaceType, metric, null)!.Item1;
                                        if (lines != null)
                                        {
                                            if (searchPatternReverse != null)
                                            {
                                                result = GetFirstMatchData(searchPatternReverse, lines);
                                                if (result != null && subMacros != null)
                                                {
                                                    // Handle Extract Result
                                                    HandleSubMacrosData(subMacros, ref result);
                                                    result = CommonCoreJsonObject.ConvertStringFromJson(result);
                                                    
                                                }
                                            }
                                            else
                                            {
                                                result = lines[0];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        result = null;
                                    }
                                }
                            }
                            else
                            {
                                // Without a replacement the first match is the result.
                                result = dataResult;
                            }
                            if (result != null)
                            {
                                break;
                            }
                        }
                        metric = !doReverse ? metric.MetricRedirect : metric.MetricParent;
                        if (metric == null)
                        {
                            break;
                        }
                    }
                    // The first child to yield a result ends the search.
                    if (result != null)
                    {
                        break;
                    }
                }
                return true;
            }

            /// <summary>
            /// Retrieves the value of a Transaction Variable and applies a list of substitutions.  
            /// </summary>
            /// <remarks>
            /// The Substitutions are passed in a single list as a comma separated string in the 
            /// 2nd parameter of the function and have the following format: 
            /// <![CDATA[
            /// extractvariable( <variable>, <SubMacros> );
            /// ]]>
            /// where <SubMacros> is :
            ///      '<function>', '<function>'...
            /// and
            ///      <function> can take two forms (multiple parameters are separated by ',')
            ///       <currentResult>      a new variable result and is then sent on to the next macro function.
            ///       <FuntionName>(params...)   an inplace macro function (this is a modification of order of operation from many of the other functions).
            /// </remarks>
            /// <returns>
            /// true:  if we find a Transaction Variable called <variable>, otherwise false.
            /// </returns>            
            private bool HandleMacroExtractVariable(string[] parameters, out string result)
            {
                // A null transaction counts as no parameters, which makes the macro unhandled.
                int parameterCount = (_transaction != null && parameters != null) ? parameters.Length : 0;
                result = null;
                if (parameterCount < 1)
                    return false;

                string variableName = ComposeMacroParameter(parameters[0]);

                string? subMacros = null;

                // Parameters two to four are rejoined with commas into one sub-macro string; any
                // further parameters are ignored.
                if (parameterCount >= 2)
                {
                    subMacros = parameters[1];

                    if (parameterCount >= 3)
                    {
                        subMacros = subMacros + ','  + parameters[2];

                        if (parameterCount >= 4)
                            subMacros = subMacros + ',' + parameters[3];
                    }

                    subMacros = StringUtility.UnescapeViaBackslash(subMacros, '"' , '\'');
                }
                // A missing variable gives null, and sub-macros then start from an empty string.
                result = _transaction.GetStoredVariable(variableName);

                // Stored values are JSON-unescaped and then backslash-unescaped before use.
                if (!string.IsNullOrEmpty(result))
                    result = StringUtility.UnescapeViaBackslash(CommonCoreJsonObject.ConvertStringFromJson(result), '"', '\'');

                if (!string.IsNullOrEmpty(subMacros))
                {
                    HandleSubMacrosData(subMacros, ref result);
                    result = CommonCoreJsonObject.ConvertStringFromJson(result);
                }

                return true;
            }

            /// <summary>
            /// Hashes the second parameter with the algorithm named by the first, falling back to
            /// MD5 for unknown or non-hash names, and returns the digest as base64 while setting
            /// _isHashified. A third parameter becomes the HMAC key as UTF-8 bytes. Errors are
            /// logged and leave a null result that still counts as handled.
            /// </summary>
            private bool HandleMacroHash(string[] parameters, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 2)
                    return false;

                string encryptionType = ComposeMacroParameter(parameters[0]);

                EncryptUtility encryptUtility = new EncryptUtility();
                try
                {
                    try
                    {
                        // An algorithm name the utility rejects is ignored here, so the MD5
                        // fallback below applies.
                        encryptUtility.EncryptionChoiceString = encryptionType;
                    }
                    catch (Exception)
                    {
                    }
                    if (!encryptUtility.IsHash)
                        encryptUtility.EncryptionChoice = EncryptUtility.Choice.MD5;

                    string? message = ComposeMacroParameter(parameters[1]);
                    string? keyHmac = (2 < parameterCount) ? ComposeMacroParameter(parameters[2]) : null;
                    if (message != null)
                    {
                        if (keyHmac != null)
                            encryptUtility.KeyHmac = Encoding.UTF8.GetBytes(keyHmac);
                        var encryptResult = encryptUtility.Encrypt(message);
                        if (encryptResult != null)
                        {
                            result = Convert.ToBase64String(encryptResult);

                            // Convert to Base64String and set flag
                            _isHashified = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ILogger? log = TemporaryManualContainerSingleton.Instance.Log;
                    log?.Exception(ex);
                }
                return true;
            }

            /// <summary>
            /// Base64-encodes the first parameter's bytes; right after a hash, the digest is
            /// decoded and re-encoded, so the hash's base64 text comes back unchanged.
            /// </summary>
            private bool HandleMacroBase64(string[] parameters, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 1)
                    return false;

                byte[] array = GetFirstParameterBytes(parameters);
                if (array != null)
                    result = Convert.ToBase64String(array);
                return true;
            }

            /// <summary>
            /// Hex-encodes the first parameter's bytes; right after a hash this gives the digest in
            /// hex, for example 32 hex digits for an MD5 hash.
            /// </summary>
            private bool HandleMacroHex(string[] parameters, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 1)
                    return false;

                byte[] array = GetFirstParameterBytes(parameters);
                if (array != null)
                    result = StringUtility.ConvertByteArrayToHexString(array);
                return true;
            }

            /// <summary>
            /// Subtracts the second date from the first, both parsed as UTC, and formats the span
            /// with the given format, 'st' by default; a fourth parameter of 'true' drops zero
            /// elements. A first date later than the second gives a positive span.
            /// </summary>
            private bool HandleMacroTimeDiff(string[] parameters, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 2)
                    return false;

                DateTime dt1 = CommonCoreDateTimeUtility.ConvertStringToDateTimeUtc(ComposeMacroParameter(parameters[0]), false);
                DateTime dt2 = CommonCoreDateTimeUtility.ConvertStringToDateTimeUtc(ComposeMacroParameter(parameters[1]), false);
                string? format = parameterCount > 2 ? ComposeMacroParameter(parameters[2]) : null;
                if (String.IsNullOrEmpty(format)) format = "st";
                bool ignoreZeroElements = (parameterCount > 3) && String.Equals(ComposeMacroParameter(parameters[3]), "true", StringComparison.OrdinalIgnoreCase);
                TimeSpan ts = dt1 - dt2;
                result = SyntheticNodeMacroUtility.FormatTimeSpanViaCustom(ts, format, ignoreZeroElements);
                return true;
            }

            /// <summary>
            /// Encodes with HttpUtility.UrlEncode or decodes with UrlDecode; on encode an optional
            /// second parameter starting with 'u' or 'l' recases each escape. For example 'a b/c'
            /// encodes to 'a+b%2fc', or 'a+b%2Fc' with 'u'. Empty input gives a null result that is
            /// still handled.
            /// </summary>
            private bool HandleMacroUrlEncodeDecode(string[] parameters, bool doEncode, out string result)
            {
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 1)
                    return false;

                string data = ComposeMacroParameter(parameters[0]);
                if (!string.IsNullOrEmpty(data))
                {
                    if (doEncode)
                    {

                        result = HttpUtility.UrlEncode(data);

                        string limitedSize = parameterCount > 1 ? ComposeMacroParameter(parameters[1]) : null;

                        if (!string.IsNullOrEmpty(limitedSize))
                        {
                            limitedSize = limitedSize.ToLowerInvariant();
                            if (limitedSize[0] == 'u')
                                result = UpperLowerCaseUrlEncode(result, toUpper: true);
                            else if (limitedSize[0] == 'l')
                                result = UpperLowerCaseUrlEncode(result, toUpper: false);
                        }
                    }
                    else
                    {
                        result = HttpUtility.UrlDecode(data);
                    }
                }
                return true;
            }

            /// <summary>
            /// Encrypts or decrypts through the BouncyCastle-based agent utility using the method,
            /// base64 key and base64 IV from the first three parameters and an optional fourth
            /// marker; further parameters are ignored. Fewer than three parameters is unhandled; a
            /// missing method, key or IV, or an exception, leaves a null result that is still
            /// handled.
            /// </summary>
            private bool HandlMacroEncryptDecrypt(string[] parameters, bool isEncryption, out string result)
            {
                /*per issue 25714: making it backward compatible with older versions,
                 additional parameters are acceptable, we'll just ignore them*/
                int parameterCount = parameters != null ? parameters.Length : 0;
                result = null;
                if (parameterCount < 3) // Checking to see if enough parameters are defined
                    return false;

                string method = ComposeMacroParameter(parameters[0]); // MacroEncrypt parameters[0] = Method/Agorithm
                string keyInB64 = ComposeMacroParameter(parameters[1]);   // MacroEncrypt parameters[1] = key
                string ivInB64 = ComposeMacroParameter(parameters[2]);    // MacroEncrypt parameters[2] = iv
                string marker = null; // This parameters is added after 4.0.3 and defaults to null without breaking older versions
                if (!string.IsNullOrEmpty(method)) // method is not null or empty
                {
                    if (!string.IsNullOrEmpty(keyInB64) && !string.IsNullOrEmpty(ivInB64)) // Here we check to see if key and iv values are present
                    {
                        try
                        {
                            if (parameters.Length > 3)
                                marker = ComposeMacroParameter(parameters[3]); // MacroEncrypt parameters[3] = marker
                            result = AgentEncryptionUtility.DoEncryptionDecryptionWithBouncyCastle(isEncryption, method, keyInB64, ivInB64, marker);
                        }
                        catch (Exception ex)
                        {
                            ILogger? log = TemporaryManualContainerSingleton.Instance.Log;
                            log?.Exception(ex);
                        }
                    }
                }
                return true;
            }
#pragma warning restore CS8625
            #endregion

            //--------------------------------------------------------------------
            #region Methods (private static)

            [SuppressMessage("CA1507", "CA1507:Use nameof to express symbol names", Justification = "Using existing code constructed from specifications")]

            private static string UpperLowerCaseUrlEncode(string s, bool toUpper)
            {
                // Text without '%' is returned unchanged.
                if (!s.Contains('%')) return s;

                char[] temp = s.ToCharArray();
                // Recases the two characters after each '%' that has two characters following it,
                // so '%2f' becomes '%2F' when upper-casing; a '%' in the last two positions is
                // left alone.
                for (int i = 0; i < temp.Length - 2; i++)
                {
                    if (temp[i] == '%')
                    {
                        if (toUpper)
                        {
                            temp[i + 1] = Char.ToUpperInvariant(temp[i + 1]);
                            temp[i + 2] = Char.ToUpperInvariant(temp[i + 2]);
                        }
                        else
                        {
                            temp[i + 1] = Char.ToLowerInvariant(temp[i + 1]);
                            temp[i + 2] = Char.ToLowerInvariant(temp[i + 2]);
                        }
                    }
                }
                return new string(temp);
            }

            #endregion

            //--------------------------------------------------------------------
            #region Methods (private)
#pragma warning disable CS8625
            /// <summary>
            /// ResultString: In-place Macros consist of a list of Macros that all modify a result string that can be used by 
            ///                 other functions called in the same composite string. 
            /// 
            ///               In-place macros are made by adding possibly more than one '.' followed by a macro call without the $(...) around it. E.g: 
            ///                      $(macro1(1).macro2().macro3())
            ///                      
            ///               Equivalent to 
            ///                      $(macro3($(macro2($(macro1(1))))))
            /// </summary>
            private void HandleSubMacrosData(string subMacros, ref string result)
            {
                string functionName = default;
                string[] functionParameters = default;
                int lastIndex = subMacros.Length;
                // A null incoming result means no starting value, and the chain then starts from
                // an empty string.
                bool userProvidesFirstParameter = (result != null);
                //-----------------------
                // Pre-Process SubMacros Parameter for $(), @() functions
                if (!userProvidesFirstParameter)
                {
                    result = String.Empty; // Start from an empty result that is prepended and appended to.
                }

                //-----------------------
                subMacros = ComposeMacroParameter(subMacros);

                // Each pass parses 'name(' at the start, finds its closing ')', applies the
                // function to result and continues only when a '.' follows: 'left(3).uc()' on
                // 'abcdef' gives 'abc' and then 'ABC'.
                while (true)
                {
                    var match = RegexSubMacroParameter.Match(subMacros);
                    if (!match.Success)
                    {
                        break;
                    }
                    string functionCaseSensitive = match.Groups[1].ToString();
                    string function = functionCaseSensitive.ToLowerInvariant();
                    // Parameter text begins after the name, the opening parenthesis and its
                    // blanks.
                    int functionGroupCount = functionCaseSensitive.Length + match.Groups[2].Length;
                    int nextCloseParenting = functionGroupCount;

                    int pos;
                    // Looks for the closing parenthesis from the start of the parameter; with none
                    // found, the rest of the text is the parameter.
                    bool noCloseParenthesis = !StringUtility.FindEndOfString(subMacros, '(', ')', ref nextCloseParenting, out pos);
                    if (noCloseParenthesis)
                    {
                        pos = subMacros.Length;
                    }

                    // Quotes escaped with backslashes are unescaped in the parameter.
                    string parameter = StringUtility.UnescapeViaBackslash(subMacros.Substring(functionGroupCount, pos - functionGroupCount), '"', '\'');
                    if (parameter == null)
                    {
                        parameter = String.Empty;
                    }

                    double result2;
                    double result1;
                    // Both sides are also parsed as numbers for the arithmetic and comparison
                    // functions; text that does not parse counts as 0.
                    Double.TryParse(result, out result1);
                    Double.TryParse(parameter, out result2);

                    // An exception in any function, such as bad base64 or a string function on a
                    // null result, is swallowed and leaves result as it was before that function.
                    try
                    {
                        switch (function)
                        {
                            // CaseSensitive: Prepended or Appended to the Result
                            case "add":           result = (result1 + result2).ToString(CultureInfo.InvariantCulture);    break;
                            case "append":        if (!string.IsNullOrEmpty(parameter)) result += parameter;              break;
                            // base64from and base64to work on the parameter when it is given, and
                            // on the current result otherwise.
                            case "base64from":    result = Encoding.UTF8.GetString(Convert.FromBase64String(String.IsNullOrEmpty(parameter) ? result : parameter)); break;
                            case "base64to":      result = Convert.ToBase64String(Encoding.UTF8.GetBytes(String.IsNullOrEmpty(parameter) ? result : parameter));  break;
                            case "bitand":        result = ((Int64)Math.Round(result1) & (Int64)Math.Round(result2)).ToString(CultureInfo.InvariantCulture);      break;
                            case "bitor":         result = ((Int64)Math.Round(result1) | (Int64)Math.Round(result2)).ToString(CultureInfo.InvariantCulture);      break;
                            // bytearray lists the UTF-8 byte values of result joined by the
                            // parameter or ', ': 'Ab' gives '65, 98'.
                            case "bytearray":
                                if (!String.IsNullOrEmpty(result))
                                {
                                    byte[] array = Encoding.UTF8.GetBytes(result);
                                    StringBuilder array1 = new StringBuilder(3 * array.Length);
                                    string sep = !String.IsNullOrEmpty(parameter) ? parameter : ", ";
                                    foreach (byte byte0 in array)
                                    {
                                        if (0 < array1.Length)
                                        {
                                            array1.Append(sep);
                                        }
                                        array1.Append(byte0);
                                    }
                                    result = array1.ToString();
                                }
                                break;
                            case "ceil":          result = Math.Ceiling(result1).ToString(CultureInfo.InvariantCulture); break;   
                            // contains, eq and ne compare text ordinally and produce 'True' or
                            // 'False'.
                            case "contains":      result = (result.Contains(parameter)).ToString(CultureInfo.InvariantCulture);                break;
                            case "div":           
                                // Division by zero gives '0.0' instead of infinity.
                                if (0.0 != result2) result = (result1 / result2).ToString(CultureInfo.InvariantCulture);     
                                else                result = "0.0";                     
                                break;
                            case "eq":
                            case "equals":        result = (result.Equals(parameter)).ToString(CultureInfo.InvariantCulture);                break;
                            case "floor":         result = Math.Floor(result1).ToString(CultureInfo.InvariantCulture); break;     
                            case "ge":
                            // Numeric comparisons use the parsed values, so non-numeric text
                            // compares as 0.
                            case "greaterthanorequals":  result = (result1 >= result2).ToString(CultureInfo.InvariantCulture);               break;
                            case "gt":
                            case "greaterthan":   result = (result1 > result2).ToString(CultureInfo.InvariantCulture);                break;
                            case "lc":
                            case "lowercase":     result = result.ToLowerInvariant();                                break;
                            case "left":
                                {
                                    // left and right round the parameter to a count and keep that
                                    // many characters; a count of zero or less, or one not shorter
                                    // than the text, leaves result unchanged.
                                    int iLength = (int)Math.Round(result2);
                                    if (0 < iLength && result.Length > iLength)
                                    {
                                        result = result.Substring(0, iLength);
                                    }
                                }
                                break;
                            case "le":
                            case "lessthanorequals":     result = (result1 <= result2).ToString(CultureInfo.InvariantCulture);                break;
                            case "length":        result = result.Length.ToString(CultureInfo.InvariantCulture);     break;
                            case "lt":
                            case "lessthan":      result = (result1 < result2).ToString(CultureInfo.InvariantCulture);                 break;
                            case "mod":           
                                // mod rounds the absolute divisor first: mod(2.6) on 10 computes
                                // 10 % 3 and gives 1.
                                result2 = Math.Round(Math.Abs(result2)); // mod (%) with non-zero doubles is not valid. Doesn't even work for floats in most languages.

                                if (0 < result2)    result = (result1 % result2).ToString(CultureInfo.InvariantCulture);     
                                else                result = "0.0";                   
                                break;
                            case "mult":          result = (result1 * result2).ToString(CultureInfo.InvariantCulture);                   break;
                            case "ne":
                            case "nequals":       result = (!result.Equals(parameter)).ToString(CultureInfo.InvariantCulture);                 break;
                            // parsetime parses result as a date, retrying without a trailing 'UTC'
                            // label, then with the shared date utility; a non-local parse is
                            // relabelled as UTC without shifting and a local one is converted. A
                            // parameter selects a custom format with a fixed fallback format; a
                            // value that cannot be parsed leaves result unchanged.
                            case "parsetime":
                                {
                                    DateTime time = DateTime.MinValue;
                                    if (!DateTime.TryParse(result, out time))
                                    { // try to pull off text that represents the time zone.

                                        // Text containing a 'UTC' label is retried with the label
                                        // and anything after it removed, provided the label is not
                                        // at position 0.
                                        int index = result.LastIndexOf("utc", StringComparison.OrdinalIgnoreCase);
                                        if (0 < index)
                                        {
                                            string strTimeTemp = result.Substring(0, index).Trim();
                                            DateTime.TryParse(strTimeTemp, out time);
                                        }
                                    }
                                    if (time.Equals(DateTime.MinValue))
                                    { // try to parse local date string
                                        try
                                        {
                                            time = CommonCoreDateTimeUtility.ConvertStringToDateTimeUtc(result, false);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    else
                                    {
                                        if (time.Kind != DateTimeKind.Local)
                                        {
                                            time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond, DateTimeKind.Utc);
                                        }
                                        else
                                        {
                                            time = time.ToUniversalTime();
                                        }
                                    }
                                    if (!time.Equals(DateTime.MinValue))
                                    { // time now is utc ( not local ). 
                                        if (!String.IsNullOrEmpty(parameter))
                                        {
                                            result = SyntheticNodeMacroUtility.FormatTimeViaCustom(time, parameter);
                                            if (String.IsNullOrEmpty(result))
                                            {
                                                result = CommonCoreDateTimeUtility.GetString(time, CommonCoreDateTimeUtility.Format.MonthDayYearWithTimeSecondsHyphenColon);
                                            }
                                        }
                                        else
                                        {
                                            result = CommonCoreDateTimeUtility.GetString(time, CommonCoreDateTimeUtility.Format.MonthDayYearWithTimeSecondsHyphenColon);
                                        }
                                    }
                                }
                                break;
                            case "regexp":
                                {
                                    // regexp reads its parameter as a regex(...) call: the first
                                    // argument is a multiline pattern and an optional second picks
                                    // which match to use, counting from 0. The result is group 1
                                    // of that match, or empty when there are fewer matches;
                                    // 'id=(\d+)' with index 1 on 'id=1 id=2' gives '2'.
                                    StringUtility.TryParseFunctionNameAndParameters("regex(" + parameter + ")", ref functionName, ref functionParameters);
                                    Regex searchPattern = new Regex(functionParameters[0], RegexOptions.Multiline);
                                    MatchCollection mc = searchPattern.Matches(result);
                                    result = String.Empty;
                                    int innerGroupIndex = 0;

                                    if (functionParameters.Length > 1)
                                    {
                                        Int32.TryParse(functionParameters[1], out innerGroupIndex);
                                    }
                                    if (mc.Count >= (innerGroupIndex + 1))
                                    {
                                        result = mc[innerGroupIndex].Groups[1].Value;
                                    }
                                }
                                break;
                            case "right":
                                {
                                    int iLength = (int)Math.Round(result2);
                                    if (0 < iLength && result.Length > iLength)
                                    {
                                        result = result.Substring(result.Length - iLength, iLength);
                                    }
                                }
                                break;
                            // round uses the absolute, rounded parameter as the digit count:
                            // round(2) on 3.14159 gives 3.14.
                            case "round":         result = Math.Round(result1, (int)Math.Round(Math.Abs(result2))).ToString(CultureInfo.InvariantCulture); break;
                            case "sub":           result = (result1 - result2).ToString(CultureInfo.InvariantCulture);                   break;
                            case "uc":
                            case "uppercase":     result = result.ToUpperInvariant();                                break;
                            // bitand, bitor and xor round both sides to 64-bit integers before
                            // combining them.
                            case "xor":           result = ((Int64)Math.Round(result1) ^ (Int64)Math.Round(result2)).ToString(CultureInfo.InvariantCulture);      break;
                        }
                    }
                    catch (Exception)
                    {
                       // Empty Exception - to continue processing
                    }
                    // The consumed function and its ')' are dropped; a '.' must follow for another
                    // function to run, and anything else ends the chain.
                    subMacros = pos < subMacros.Length ? subMacros.Substring(pos + 1).Trim() : String.Empty;

                    // new function starting immediately after this one
                    if (0 < subMacros.Length && subMacros[0].Equals('.'))
                    {
                        subMacros = subMacros.Substring(1).Trim();
                        lastIndex = subMacros.Length;
                        if (lastIndex == 0)
                        { break; }
                    }
                    else
                    { break; }
                }
            }
            #endregion
#pragma warning restore CS8625
        }
    }
}
