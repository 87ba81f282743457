using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Orchestra;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ValueTuple = System.ValueTuple;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// KnownType lists the two subclasses so DataContract serialization can handle their instances
    /// wherever this base type is declared.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(WebPageTestRunDetailsLighthouseRecord))]
    [KnownType(typeof(WebPageTestRunDetailsStepRecord))]
    public class WebPageTestRunDetailsRecord : BaseVersionedDataAutoMember, ICloneable, IEquatable<WebPageTestRunDetailsRecord>, IComparable<WebPageTestRunDetailsRecord>, IBinaryReaderWriter, IJsonReaderWriter
    {
        private const string ClassName = "WebPageTestRunDetailsRecord";

        /// <summary>
        /// Both Write methods and both Read methods gate trailing fields on Version: 2 adds
        /// ListRequests and 3 adds TotalRuns, so raising this value needs a matching branch in all
        /// four, in the same order.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Key passed to RandomizeUtility.GetVersionParameters so version-specific randomize
        /// settings can be picked for this record.
        /// </summary>
        public const string RandomizeVersionKey = "WebPageTestRunDetailsRecord.Version";

        public const char KeySeparator = '-';
        public const int KeyRecordStringMaxLength = 128;

        /// <summary>
        /// Returned by CreateErrorCodeString when the error code is zero.
        /// </summary>
        public const string NoErrorFound = "0";
        /// <summary>
        /// The four instant and saas id names below double as Metrics entries: the id setters write
        /// them, both readers recover the ids from them when there are no steps, and ReadDetails
        /// and WriteDetails use them as raw JSON keys.
        /// </summary>
        public const string MetricNameInstantDivisionId = "instant_division_id";
        public const string MetricNameInstantTestId = "instant_test_id";

        public const string MetricNameSaasTestId = "saas_test_id";
        public const string MetricNameSaasDeviceTypeId = "saas_device_type_id";

        /// <summary>
        /// ReadDetails reads the start key as Unix milliseconds for non-instant runs and
        /// WriteDetails writes it back; the end key only appears in MetricNamesSet.
        /// </summary>
        public const string MetricNameSaasReportWindowStart = "saas_report_window_start";
        public const string MetricNameSaasReportWindowEnd = "saas_report_window_end";

        /// <summary>
        /// Names without a "d." prefix are read straight from the raw run JSON, since ReadDetails
        /// copies every numeric top-level value into Metrics under its own key.
        /// </summary>
        public const string MetricNameBytesIn = "bytesIn";
        public const string MetricNameLoadTime = "loadTime";
        public const string MetricFullyLoadedTime = "fullyLoaded";

        public const string MetricNameDocTime = "docTime";
        public const string MetricNameDomTime = "domTime";
        public const string MetricNameDomInteractive = "domInteractive";
        public const string MetricNameFirstContentfulPaint = "firstContentfulPaint";
        public const string MetricNameFirstPaint = "firstPaint";
        public const string MetricNameSpeedIndex = "SpeedIndex";
        public const string MetricNameTimeToFirstByte = "TTFB";

        /// <summary>
        /// Names with the "d." prefix are computed here rather than read: PopulateRunMetrics fills
        /// these from the request walk, and ReadAdditionalMetrics fills the long-task ones,
        /// overwriting any raw value of the same name.
        /// </summary>
        public const string MetricNameRedirectCount = "d.RedirectCount";
        public const string MetricNameTotalLoadTimePage = "d.TotalLoadTimePage";
        public const string MetricNameTotalLoadTime = "d.TotalLoadTime";

        public const string MetricNameDnsTime = "d.DnsTime";
        public const string MetricNameConnectTime = "d.ConnectTime";
        public const string MetricNameWaitTime = "d.WaitTime";
        public const string MetricNameReceiveTime = "d.ReceiveTime";
        public const string MetricNameExternalHosts = "d.ExternalHosts";

        /// <summary>
        /// effectiveBps is taken from the raw run, while d.Throughput is derived in
        /// PopulateRunMetrics from the test-URL bytes and the wait plus download milliseconds.
        /// </summary>
        public const string MetricNameTotalPageThroughput = "effectiveBps";
        public const string MetricNameThroughput = "d.Throughput";

        public const string MetricNameItems = "requestsFull";
        public const string MetricNameSslTime = "basePageSSLTime";
        public const string MetricNameTitleTime = "titleTime";
        public const string MetricNameConnections = "connections";
        public const string MetricNameTimeToInteractive = "TimeToInteractive";

        /// <summary>
        /// Per-content-type totals from ProcessResponseHeaders: the Time group sums transfer time,
        /// the Bytes group sums transfer size and the Count group counts content-type headers, for
        /// nine buckets each.
        /// </summary>
        public const string MetricNameContentTypeTimeImage = "d.cttImage";
        public const string MetricNameContentTypeTimeScript = "d.cttScript";
        public const string MetricNameContentTypeTimeHtml = "d.cttHtml";
        public const string MetricNameContentTypeTimeCss = "d.cttCss";
        public const string MetricNameContentTypeTimeXml = "d.cttXml";
        public const string MetricNameContentTypeTimeFlash = "d.cttFlash";
        public const string MetricNameContentTypeTimeMedia = "d.cttMedia";
        public const string MetricNameContentTypeTimeFont = "d.cttFont";
        public const string MetricNameContentTypeTimeOther = "d.cttOther";
        public const string MetricNameContentTypeBytesImage = "d.ctbImage";
        public const string MetricNameContentTypeBytesScript = "d.ctbScript";
        public const string MetricNameContentTypeBytesHtml = "d.ctbHtml";
        public const string MetricNameContentTypeBytesCss = "d.ctbCss";
        public const string MetricNameContentTypeBytesXml = "d.ctbXml";
        public const string MetricNameContentTypeBytesFlash = "d.ctbFlash";
        public const string MetricNameContentTypeBytesMedia = "d.ctbMedia";
        public const string MetricNameContentTypeBytesFont = "d.ctbFont";
        public const string MetricNameContentTypeBytesOther = "d.ctbOther";
        public const string MetricNameContentTypeCountImage = "d.ctcImage";
        public const string MetricNameContentTypeCountScript = "d.ctcScript";
        public const string MetricNameContentTypeCountHtml = "d.ctcHtml";
        public const string MetricNameContentTypeCountCss = "d.ctcCss";
        public const string MetricNameContentTypeCountXml = "d.ctcXml";
        public const string MetricNameContentTypeCountFlash = "d.ctcFlash";
        public const string MetricNameContentTypeCountMedia = "d.ctcMedia";
        public const string MetricNameContentTypeCountFont = "d.ctcFont";
        public const string MetricNameContentTypeCountOther = "d.ctcOther";
        public const string MetricNameFileSize = "d.fileSize";

        /// <summary>
        /// Only read raw; GetRunMetricValue sums responses_404 and responses_other for the
        /// ResponsesOther report type, while the Responses200 and Responses404 report types use the
        /// error code instead.
        /// </summary>
        public const string MetricNameResponses200 = "responses_200";
        public const string MetricNameResponses404 = "responses_404";
        public const string MetricNameResponsesOther = "responses_other";

        /// <summary>
        /// Private names that are still members of MetricNamesSet and are mapped one to one in
        /// GetRunMetricValue; their values come from the raw run JSON.
        /// </summary>
        private const string MetricNameCpuEvaluateScript = "cpu.EvaluateScript";
        private const string MetricNameCpuv8Compile = "cpu.v8.compile";
        private const string MetricNameCpuParseHTML = "cpu.ParseHTML";
        private const string MetricNameCpuParseAuthorStyleSheet = "cpu.ParseAuthorStyleSheet";
        private const string MetricNameCpuUpdateLayoutTree = "cpu.UpdateLayoutTree";
        private const string MetricNameCpuLayout = "cpu.Layout";
        private const string MetricNameCpuPaint = "cpu.Paint";
        private const string MetricNameCpuFunctionCall = "cpu.FunctionCall";
        private const string MetricNameCpuFireAnimationFrame = "cpu.FireAnimationFrame";
        private const string MetricNameCpuXhrLoad = "cpu.XHRLoad";
        private const string MetricNameCpuIdle = "cpu.Idle";
        private const string MetricNameFullyLoadedCpuMs = "fullyLoadedCPUms";
        private const string MetricNameFullyLoadedCpuPct = "fullyLoadedCPUpct";
        private const string MetricNameDomElements = "domElements";
        private const string MetricNameEffectiveBpsDoc = "effectiveBpsDoc";
        private const string MetricNameLongJsTaskTime = "d.longJsTt";
        private const string MetricNameLongJsTaskCount = "d.longJsTc";
        private const string MetricNameLongestJsTaskTime = "d.longestJsTt";
        private const string MetricNameRenderBlockingCss = "renderBlockingCSS";
        private const string MetricNameRenderBlockingJs = "renderBlockingJS";

        /// <summary>
        /// Read raw like the names above; each one is mapped to its own report type in
        /// GetRunMetricValue.
        /// </summary>
        private const string MetricNameChromeLargestContentfulPaint = "chromeUserTiming.LargestContentfulPaint";
        private const string MetricNameChromeCummulativeLayoutShift = "chromeUserTiming.CumulativeLayoutShift";
        private const string MetricNameTotalBlockingTime = "TotalBlockingTime";
        private const string MetricNameStartRenderingTime = "render";
        private const string MetricNameVisuallyCompleteTime = "visualComplete";

        /// <summary>
        /// Keys under which callers may override the matching static RandomizeParameter defaults in
        /// the dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeMetricsNameKey = "WebPageTestRunDetailsRecord.MetricsName";
        public const string RandomizeIPAddressKey = "WebPageTestRunDetailsRecord.IPAddress";
        public const string RandomizeIsInstantTestKey = "WebPageTestRunDetailsRecord.IsInstantTest";
        public const string RandomizeTransactionStepsCountKey = "WebPageTestRunDetailsRecord.TransactionStepsCount";
        public const string RandomizeHasTransactionStepsKey = "WebPageTestRunDetailsRecord.HasTransactionSteps";
        public const string RandomizeDevicePlatformTypeIdKey = "WebPageTestRunDetailsRecord.PlatformTypeId";

        public const string RandomizeMetricsInstantDivisionIdKey = "WebPageTestRunDetailsRecord.MetricsInstantDivisionId";
        public const string RandomizeMetricsInstantTestIdKey = "WebPageTestRunDetailsRecord.MetricsInstantTestId";
        public const string RandomizeMetricsTestIdKey = "WebPageTestRunDetailsRecord.MetricsTestId";
        public const string RandomizeMetricsWaterfallIdKey = "WebPageTestRunDetailsRecord.MetricsWaterfallId";
        public const string RandomizeMetricsDeviceTypeIdKey = "WebPageTestRunDetailsRecord.MetricsDeviceTypeId";
        public const string RandomizeMetricsMiscKey = "WebPageTestRunDetailsRecord.MetricsMisc";
        public const string RandomizeMetricsRedirectionsKey = "WebPageTestRunDetailsRecord.Redirections";
        public const string RandomizeMetricsUrlKey = "WebPageTestRunDetailsRecord.Url";
        public const string RandomizeMetricsTotalLoadTimeKey = "WebPageTestRunDetailsRecord.TotalLoadTime";
        public const string RandomizeMetricsTotalLoadTimePageKey = "WebPageTestRunDetailsRecord.TotalLoadTimePage";
        public const string RandomizeMetricsFileSizeKey = "WebPageTestRunDetailsRecord.MetricsFileSize";

        public const string RandomizeDnsTimeKey = "WebPageTestRunDetailsRecord.DnsTime";
        public const string RandomizeConnectTimeKey = "WebPageTestRunDetailsRecord.ConnectTime";
        public const string RandomizeWaitTimeKey = "WebPageTestRunDetailsRecord.WaitTime";
        public const string RandomizeReceiveTimeKey = "WebPageTestRunDetailsRecord.ReceiveTime";
        public const string RandomizeExternalHostsKey = "WebPageTestRunDetailsRecord.ExternalHosts";
        public const string RandomizeThroughputKey = "WebPageTestRunDetailsRecord.Throughput";
        public const string RandomizeRequestNumberKey = "WebPageTestRunDetailsRecord.RequestNumber";

        /// <summary>
        /// Instance field, unlike the other parameters; Randomize draws it with RandomShort as the
        /// number of request records to build.
        /// </summary>
        public readonly RandomizeParameter RandomizeRequestNumber = new RandomizeParameter("WebPageTestRunDetailsRecord.RequestNumber", 1, 255);

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (byte)3);

        private static readonly RandomizeParameter RandomizeIPAddress = new RandomizeParameter(RandomizeIPAddressKey
            , "127.0.0.1", "192.168.1.11", "203.0.113.33", "203.0.113.66", "203.0.113.89");

        /// <summary>
        /// Decides between a record with transaction steps, each step with its own URL, and a flat
        /// record whose Metrics are filled from MetricNamesSet.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasTransactionSteps = new BooleanRandomizeParameter(RandomizeHasTransactionStepsKey);
        /// <summary>
        /// Number of steps built when the record has steps.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTransactionStepsCount = new RandomizeParameter(RandomizeTransactionStepsCountKey, 1, 3);

        public static readonly RandomizeParameter RandomizeMetricsDeviceTypeId
            = new RandomizeParameter(RandomizeMetricsDeviceTypeIdKey, 1, 10);

        /// <summary>
        /// Drawn with RandomByte for d.RedirectCount in flat randomized records.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMetricsRedirections
            = new RandomizeParameter(RandomizeMetricsRedirectionsKey, 0, 255);

        private static readonly RandomizeParameter RandomizeMetricsTotalLoadTime
            = new RandomizeParameter(RandomizeMetricsTotalLoadTimeKey, 1, 255);

        private static readonly RandomizeParameter RandomizeMetricsTotalLoadTimePage
            = new RandomizeParameter(RandomizeMetricsTotalLoadTimePageKey, 1, 255);

        /// <summary>
        /// Drawn with RandomShort for d.fileSize in flat randomized records.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMetricsFileSize
            = new RandomizeParameter(RandomizeMetricsFileSizeKey, 1, 100000);

        /// <summary>
        /// Source of the record Url and of each step Url in Randomize.
        /// </summary>
        private static readonly UrlStringRandomizeParameter RandomizeMetricsUrl
            = new UrlStringRandomizeParameter(RandomizeMetricsUrlKey, true, 8, 8, true);

        private static readonly RandomizeParameter RandomizeDnsTime
            = new RandomizeParameter(RandomizeDnsTimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeConnectTime
            = new RandomizeParameter(RandomizeConnectTimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeWaitTime
            = new RandomizeParameter(RandomizeWaitTimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeReceiveTime
            = new RandomizeParameter(RandomizeReceiveTimeKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeExternalHosts
            = new RandomizeParameter(RandomizeExternalHostsKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeThroughput
            = new RandomizeParameter(RandomizeThroughputKey, 1, 10000);

        private static readonly RandomizeParameter RandomizeMetricsMisc
            = new RandomizeParameter(RandomizeMetricsMiscKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeMetricsInstantDivisionId
            = new RandomizeParameter(RandomizeMetricsInstantDivisionIdKey, 1, 10000);

        /// <summary>
        /// Drawn with RandomLong since its upper bound exceeds the int range.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMetricsInstantTestId
            = new RandomizeParameter(RandomizeMetricsInstantTestIdKey, 1, 1000000000000);

        private static readonly RandomizeParameter RandomizeMetricsTestId
            = new RandomizeParameter(RandomizeMetricsTestIdKey, 1, 100000);

        /// <summary>
        /// Source of WaterfallId in Randomize.
        /// </summary>
        public static readonly RandomizeParameter RandomizeMetricsWaterfallId = new EnglishStringRandomizeParameter(RandomizeMetricsWaterfallIdKey, RandomizeStringCase.AnyCase, 1, 48);

        private static readonly RandomizeParameter RandomizeDevicePlatformTypeId = new RandomizeParameter(RandomizeDevicePlatformTypeIdKey, 1, 2, 3, 0);

        private static readonly RandomizeParameter RandomizeIsInstantTest = new BooleanRandomizeParameter(RandomizeIsInstantTestKey, 20);

        /// <summary>
        /// Known metric names: Randomize gives each one a value in a flat record, and
        /// GetMonitorMetricsValues shows only Metrics entries whose key is in this set. SpeedIndex
        /// and TimeToInteractive are not members, so they are neither randomized nor shown in that
        /// view.
        /// </summary>
        private static readonly HashSet<string> MetricNamesSet = new HashSet<string>
        {
            MetricNameInstantDivisionId,
            MetricNameInstantTestId,
            MetricNameSaasTestId,
            MetricNameSaasDeviceTypeId,
            MetricNameSaasReportWindowStart,
            MetricNameSaasReportWindowEnd,
            MetricNameBytesIn,
            MetricNameLoadTime,
            MetricFullyLoadedTime,
            MetricNameDocTime,
            MetricNameDomTime,
            MetricNameDomInteractive,
            MetricNameFirstContentfulPaint,
            MetricNameFirstPaint,
            MetricNameTimeToFirstByte,
            MetricNameRedirectCount,
            MetricNameContentTypeTimeImage,
            MetricNameContentTypeTimeScript,
            MetricNameContentTypeTimeHtml,
            MetricNameContentTypeTimeCss,
            MetricNameContentTypeTimeXml,
            MetricNameContentTypeTimeFlash,
            MetricNameContentTypeTimeMedia,
            MetricNameContentTypeTimeFont,
            MetricNameContentTypeTimeOther,
            MetricNameContentTypeBytesImage,
            MetricNameContentTypeBytesScript,
            MetricNameContentTypeBytesHtml,
            MetricNameContentTypeBytesCss,
            MetricNameContentTypeBytesXml,
            MetricNameContentTypeBytesFlash,
            MetricNameContentTypeBytesMedia,
            MetricNameContentTypeBytesFont,
            MetricNameContentTypeBytesOther,
            MetricNameContentTypeCountImage,
            MetricNameContentTypeCountScript,
            MetricNameContentTypeCountHtml,
            MetricNameContentTypeCountCss,
            MetricNameContentTypeCountXml,
            MetricNameContentTypeCountFlash,
            MetricNameContentTypeCountMedia,
            MetricNameContentTypeCountFont,
            MetricNameContentTypeCountOther,
            MetricNameFileSize,
            MetricNameResponses200,
            MetricNameResponses404,
            MetricNameResponsesOther,
            MetricNameCpuEvaluateScript,
            MetricNameCpuv8Compile,
            MetricNameCpuParseHTML,
            MetricNameCpuParseAuthorStyleSheet,
            MetricNameCpuUpdateLayoutTree,
            MetricNameCpuLayout,
            MetricNameCpuPaint,
            MetricNameCpuFunctionCall,
            MetricNameCpuFireAnimationFrame,
            MetricNameCpuXhrLoad,
            MetricNameCpuIdle,
            MetricNameFullyLoadedCpuMs,
            MetricNameFullyLoadedCpuPct,
            MetricNameDomElements,
            MetricNameEffectiveBpsDoc,
            MetricNameLongJsTaskTime,
            MetricNameLongJsTaskCount,
            MetricNameLongestJsTaskTime,
            MetricNameRenderBlockingCss,
            MetricNameRenderBlockingJs,
            MetricNameChromeCummulativeLayoutShift,
            MetricNameChromeLargestContentfulPaint,
            MetricNameTotalBlockingTime,
            MetricNameStartRenderingTime, MetricNameDnsTime, MetricNameVisuallyCompleteTime,
            MetricNameTotalLoadTimePage, MetricNameTotalLoadTime, MetricNameConnectTime, MetricNameWaitTime,
            MetricNameReceiveTime, MetricNameExternalHosts, MetricNameTotalPageThroughput,
            MetricNameThroughput, MetricNameItems, MetricNameSslTime, MetricNameTitleTime
            , MetricNameConnections,
        };

        /// <summary>
        /// Backing fields: the setters below add side effects such as step propagation and Metrics
        /// entries, while the copy constructor, Clear, ReadDetails and WriteDetails touch these
        /// fields directly, which skips those side effects.
        /// </summary>
        private string _url;
        /// <summary>
        /// Stored raw; the ErrorCode getter reports 99999 as 0, but binary Write, ReadDetails and
        /// WriteDetails use the raw value.
        /// </summary>
        private int _errorCode;
        private DateTime _testStartTime;
        private int _devicePlatformTypeId;
        private string _waterfallId;
        private int _deviceTypeId;
        private int _instantDivisionId;
        private long _instantTestId;
        private long _testId;

        /// <summary>
        /// Per-request scratch data filled by ProcessRequest and ProcessResponseHeaders during
        /// ReadDetails and turned into WebPageTestRunDetailsRequestRecord objects by
        /// PopulatePerRequestMetrics; nullable members stay null when the raw request lacks the
        /// value.
        /// </summary>
        public class GatherRequestDetailsHelper
        {
            /// <summary>
            /// Zero-based position of the request in the raw requests array, counting entries that
            /// were skipped.
            /// </summary>
            public short Id { get; internal set; }
            /// <summary>
            /// TransferTime and TransferSize are download_ms and bytesIn exactly as given,
            /// negatives included; null when absent or not integer tokens.
            /// </summary>
            public int? TransferTime { get; internal set; }
            public int? TransferSize { get; internal set; }
            /// <summary>
            /// LongJsTasks is blockingTime truncated to int; MainThreadExecution is cpuTime.
            /// </summary>
            public int? LongJsTasks { get; internal set; }
            public int? MainThreadExecution { get; internal set; }
            /// <summary>
            /// UrlPath is the prepared url value and is never null after ProcessRequest; Host is
            /// the raw host text.
            /// </summary>
            public string UrlPath { get; internal set; }
            public string Host { get; internal set; }
            public bool IsSecure { get; internal set; }
            /// <summary>
            /// Type keeps the raw request_type text, while RequestType holds its parsed enum, Other
            /// when unknown.
            /// </summary>
            public string Type { get; internal set; }
            /// <summary>
            /// Bucket chosen by the last content-type header; stays the enum default when the
            /// request has none.
            /// </summary>
            public AvailableTagType ContentType { get; internal set; }
            public WebPageTestRunDetailsRequestRecord.RequestType RequestType { get; internal set; }
            /// <summary>
            /// IsThirdParty picks the external or own-network zone in PopulatePerRequestMetrics.
            /// </summary>
            public bool IsThirdParty { get; internal set; }
            /// <summary>
            /// Defaults to 200 when the raw request has no responseCode.
            /// </summary>
            public short ResponseCode { get; internal set; }

            /// <summary>
            /// Bytes per content type: only the bucket matching a content-type header is set, to
            /// TransferSize; GetContentTypeMetrics maps these to keys 0 to 8.
            /// </summary>
            public int? ContentTypeBytesImage { get; internal set; }
            public int? ContentTypeBytesScript { get; internal set; }
            public int? ContentTypeBytesHtml { get; internal set; }
            public int? ContentTypeBytesCss { get; internal set; }
            public int? ContentTypeBytesXml { get; internal set; }
            public int? ContentTypeBytesFlash { get; internal set; }
            public int? ContentTypeBytesMedia { get; internal set; }
            public int? ContentTypeBytesOther { get; internal set; }
            public int? ContentTypeBytesFont { get; internal set; }

            /// <summary>
            /// Counts per content type, incremented once per matching content-type header;
            /// GetContentTypeMetrics maps them to keys 9 to 17.
            /// </summary>
            public int? ContentTypesImage { get; internal set; }
            public int? ContentTypesScript { get; internal set; }
            public int? ContentTypesHtml { get; internal set; }
            public int? ContentTypesCss { get; internal set; }
            public int? ContentTypesXml { get; internal set; }
            public int? ContentTypesFlash { get; internal set; }
            public int? ContentTypesMedia { get; internal set; }
            public int? ContentTypesOther { get; internal set; }
            public int? ContentTypesFont { get; internal set; }
        }

        /// <summary>
        /// Run-wide accumulator for one ReadAdditionalMetrics pass; PopulateRunMetrics copies its
        /// totals into Metrics.
        /// </summary>
        public class GatherRunDetailsHelper
        {
            /// <summary>
            /// Null until the requests array is found, so PopulatePerRequestMetrics has to handle a
            /// null list.
            /// </summary>
            public List<GatherRequestDetailsHelper> Requests { get; internal set; }
            /// <summary>
            /// TotalDownloadTime, TotalWaitTime, TotalConnectTime, TotalDnsTime and
            /// TotalLoadTimePage sum only over requests whose full_url equals Url; TotalLoadTime
            /// sums every request.
            /// </summary>
            public int TotalDownloadTime { get; internal set; }
            public int TotalWaitTime { get; internal set; }
            public int TotalConnectTime { get; internal set; }
            public int TotalDnsTime { get; internal set; }
            public int TotalLoadTimePage { get; internal set; }
            public int TotalLoadTime { get; internal set; }
            /// <summary>
            /// Number of requests whose responseCode is 301, 302, 303 or 307.
            /// </summary>
            public short TotalRedirectCount { get; internal set; }
            /// <summary>
            /// Grows by the running TotalRequestDownloadBytes each time the test URL request, or a
            /// redirect referred from it, has headers; becomes d.fileSize and the numerator of
            /// d.Throughput.
            /// </summary>
            public int TotalTestUrlResponseBytes { get; internal set; }

            /// <summary>
            /// For each content type, Time sums TransferTime, Bytes sums TransferSize and Count
            /// counts content-type headers, over all requests with no test-URL filter.
            /// </summary>
            public int TotalTimeContentTypeImage { get; internal set; }
            public int TotalTimeContentTypeScript { get; internal set; }
            public int TotalTimeContentTypeHtml { get; internal set; }
            public int TotalTimeContentTypeCss { get; internal set; }
            public int TotalTimeContentTypeXml { get; internal set; }
            public int TotalTimeContentTypeFlash { get; internal set; }
            public int TotalTimeContentTypeMedia { get; internal set; }
            public int TotalTimeContentTypeFont { get; internal set; }
            public int TotalTimeContentTypeOther { get; internal set; }

            public int TotalBytesContentTypeImage { get; internal set; }
            public int TotalBytesContentTypeScript { get; internal set; }
            public int TotalBytesContentTypeHtml { get; internal set; }
            public int TotalBytesContentTypeCss { get; internal set; }
            public int TotalBytesContentTypeXml { get; internal set; }
            public int TotalBytesContentTypeFlash { get; internal set; }
            public int TotalBytesContentTypeMedia { get; internal set; }
            public int TotalBytesContentTypeFont { get; internal set; }
            public int TotalBytesContentTypeOther { get; internal set; }

            public int TotalCountContentTypeImage { get; internal set; }
            public int TotalCountContentTypeScript { get; internal set; }
            public int TotalCountContentTypeHtml { get; internal set; }
            public int TotalCountContentTypeCss { get; internal set; }
            public int TotalCountContentTypeXml { get; internal set; }
            public int TotalCountContentTypeFlash { get; internal set; }
            public int TotalCountContentTypeMedia { get; internal set; }
            public int TotalCountContentTypeFont { get; internal set; }
            public int TotalCountContentTypeOther { get; internal set; }

            /// <summary>
            /// TotalRequestDownloadTimeMs and TotalRequestDownloadBytes sum download_ms and bytesIn
            /// over every request, with no test-URL filter.
            /// </summary>
            public int TotalRequestDownloadTimeMs { get; internal set; }
            /// <summary>
            /// Number of keys in the raw domains dictionary; becomes d.ExternalHosts.
            /// </summary>
            public int UniqueDomainsFound { get; internal set; }
            public int TotalRequestDownloadBytes { get; internal set; }
            /// <summary>
            /// Long-task totals from ProcessLongTasks, written to the three d.long metrics.
            /// </summary>
            public int LongJsTaskTime { get; internal set; }
            public int LongJsTaskCount { get; internal set; }
            public int LongestJsTaskTime { get; internal set; }
            /// <summary>
            /// Second-level domain of Url, compared against each request host by
            /// IsThirdPartyRequest.
            /// </summary>
            public string TestDomain { get; internal set; }
        }

        /// <summary>
        /// Keys of the internal JSON form written by Write(out JsonObject) and read by
        /// Read(JsonObject); the version itself goes under "V".
        /// </summary>
        private const string JsonKeyRunType = "RunType";
        private const string JsonKeyRunNumber = "RunNumber";
        private const string JsonKeyIsMedianRun = "IsMedianRun";
        private const string JsonKeyUrl = "Url";
        private const string JsonKeyErrorCode = "ErrorCode";
        private const string JsonKeyTestStartTime = "TestStartTime";
        private const string JsonKeyMetrics = "Metrics";
        private const string JsonKeyAddress = "Address";
        private const string JsonKeyResponseTimeMsec = "ResponseTimeMsec";
        private const string JsonKeyStepNameIndex = "StepNameIndex";
        private const string JsonKeyDevicePlatformTypeId = "DevicePlatformTypeId";
        private const string JsonKeyWaterfallId = "WaterfallId";
        private const string JsonKeyListSteps = "ListSteps";
        private const string JsonKeyListRequests = "ListRequests";
        private const string JsonKeyTotalRuns = "TotalRuns";
        /// <summary>
        /// GetRequestFileExtension splits the URL path at the last occurrence of this separator.
        /// </summary>
        private const string FileExtensionSeparator = ".";

        /// <summary>
        /// Dimensions this record can be grouped by; GetDimension answers each of them, and
        /// IsMedianRun is the only one filtered as Boolean.
        /// </summary>
        internal static readonly List<IOrchestraDimensionRegistry> ListRegisteredDimensionsStatic = new List<IOrchestraDimensionRegistry>()
        {
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.SourceIpAddr, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.Url, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.DeviceTypeName, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.DeviceFriendlyName, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.WaterfallId, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.RunNumber, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.RunType, OrchestraDimensionFilterType.Declared),
            new OrchestraDimensionRegistry(AvailableLightCustomReportNonDateKey.IsMedianRun, OrchestraDimensionFilterType.Boolean),
        };

        /// <summary>
        /// Metrics this record can report, all with Sum computation; Aggregate resolves each
        /// through GetRunMetricValue, whose switch has no case for the Lighthouse scores or
        /// ContentCount, so those come back unhandled unless a subclass overrides that virtual
        /// method.
        /// </summary>
        internal static readonly IList<IOrchestraMetricRegistry> ListRegisteredMetricsStatic = new List<IOrchestraMetricRegistry>
        {
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ImageHeavyTrxCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.Load, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.DocComplete, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.DomTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.DomInteractive, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.FirstContentfulPaint, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ChromeLargestContentfulPaint, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ChromeCummulativeLayoutShift, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.FirstPaint, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TimeToFirstByte, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.RedirectCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TotalLoadTimePage, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TotalLoadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.DnsTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ConnectTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.WaitTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ReceiveTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ExternalHosts, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TotalPageThroughput, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.Throughput, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.Items, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.SSLTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.Resources, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TitleTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.NetworkConnections, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.Button_Tries, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ResponsesOther, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingImage_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingScript_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingHtml_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingCss_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingXml_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingFlash_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingMedia_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingOther_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentTimingFont_DownloadTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesImageCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesScriptCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesHtmlCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesCssCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesXmlCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesFlashCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesMediaCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesOtherCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentBytesFontCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountImageCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountScriptCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountHtmlCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountCssCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountXmlCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountFlashCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountMediaCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountOtherCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentsCountFontCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.Bytes, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.FileSize, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.SpeedIndex, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.StartRenderingTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.VisuallyCompleteTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthousePerformanceScore, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthouseAccessibilityScore, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthouseBestPracticesScore, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthouseSeoScore, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthousePwaScore, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuEvaluateScript, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuV8Compile, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuParseHTML, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuParseAuthorStyleSheet, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuUpdateLayoutTree, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuLayout, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuPaint, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuFunctionCall, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuFireAnimationFrame, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuXhrLoad, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.CpuIdle, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.FullyLoadedCpuMs, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.FullyLoadedCpuPct, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.DomElements, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.EffectiveBpsDoc, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LongJsTaskTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LongJsTaskCount, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LongestJsTaskTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.RenderBlockingCss, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.RenderBlockingJs, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TotalBlockingTime, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TimeToInteractive, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.FirstMeaningfulPaint, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.MaxPotentialFirstInputDelay, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.TotalNumberOfRuns, OrchestraMetricComputationType.Sum),
            new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.ContentCount, OrchestraMetricComputationType.Sum)
        };

        /// <summary>
        /// Name-to-value map filled from the raw run JSON or by Randomize; it is null after Clear,
        /// so lookups go through GetMetricValue. The monitor view renders it through
        /// GetMonitorMetricsValues.
        /// </summary>
        [AutoMember(MonitorDisplayOverride = nameof(GetMonitorMetricsValues), DoRandomize = false)]
        [DataMember]
        public Dictionary<string, double> Metrics { get; set; }

        /// <summary>
        /// Written as ushort in binary and as byte in JSON; dimensions expose it as the decimal
        /// text of its byte value.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public AvailableWptRunType RunType { get; set; }

        [AutoMember(DoRandomize = false)]
        [DataMember]
        public byte RunNumber { get; set; }    // 1-based

        /// <summary>
        /// Only serialized for Version 3 and up; the TotalNumberOfRuns report type increments by
        /// this value.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public byte TotalRuns { get; set; }

        [AutoMember(DoRandomize = false)]
        [DataMember]
        public bool IsMedianRun { get; set; }

        /// <summary>
        /// Transaction steps; when present the id, platform and waterfall setters push their values
        /// into every step, and both readers take the ids from the first step.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public List<WebPageTestRunDetailsStepRecord> ListSteps { get; set; }

        /// <summary>
        /// Per-request records, only serialized for Version 2 and up; built by Randomize or
        /// PopulatePerRequestMetrics.
        /// </summary>
        [AutoMember(MonitorDisplayOverride = nameof(GetMonitorRequestsValues), DoRandomize = false)]
        [DataMember]
        public List<WebPageTestRunDetailsRequestRecord> ListRequests { get; set; }

        /// <summary>
        /// Test URL: IsTestUrl compares request URLs against it with exact string equality, so it
        /// must be set before ReadAdditionalMetrics runs.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        [AutoMember]
        [DataMember]
        public int ErrorCode
        {
            get
            {
                // A stored 99999 is reported as 0, so HasErrorAny, HasPageError and the JSON
                // writer treat it as success; raw 99999 gives 0 and raw 12 gives 12.
                return _errorCode != 99999 ? _errorCode : 0;
            }
            set
            {
                _errorCode = value;
            }
        }

        [AutoMember]
        [DataMember]
        public DateTime TestStartTime
        {
            get
            {
                return _testStartTime;
            }
            set
            {
                _testStartTime = value;
            }
        }

        /// <summary>
        /// Set by ProcessRequest from the ip_addr of the test URL request.
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public IPAddressStruct? Address { get; set; }

        [AutoMember]
        [DataMember]
        public int ResponseTimeMsec { get; set; }

        /// <summary>
        /// Written and read as nullable in both forms; the JSON form omits it when null.
        /// </summary>
        [AutoMember]
        [DataMember]
        public ushort? StepNameIndex { get; set; }

        [AutoMember(DoRandomize = false)]
        [DataMember]
        public int DevicePlatformTypeId
        {
            get
            {
                return _devicePlatformTypeId;
            }
            set
            {
                // The platform id is copied into every step but, unlike the test and device ids,
                // gets no Metrics entry.
                _devicePlatformTypeId = value;

                if(null != ListSteps)
                {
                    foreach(WebPageTestRunDetailsStepRecord step in ListSteps)
                    {
                        step.DevicePlatformTypeId = value;
                    }
                }
            }
        }

        [AutoMember(DoRandomize = false)]
        [DataMember]
        public string WaterfallId
        {
            get
            {
                return _waterfallId;
            }
            set
            {
                // Same step propagation as DevicePlatformTypeId and likewise no Metrics entry.
                _waterfallId = value;

                if(null != ListSteps)
                {
                    foreach(WebPageTestRunDetailsStepRecord step in ListSteps)
                    {
                        step.WaterfallId = value;
                    }
                }
            }
        }

        /// <summary>
        /// Whole milliseconds of loadTime; a missing entry or null Metrics yields 0, and 1234.9
        /// gives 1234.
        /// </summary>
        public int TotalTimeMSec
        {
            get { return (int)(GetMetricValue(MetricNameLoadTime) ?? 0); }
        }

        #region Data Object as (CSV) Header

        /// <summary>
        /// Not a DataMember: the setter stores the value in the field, every step and the
        /// instant_division_id metric, and that Metrics entry is what the serialized forms carry.
        /// </summary>
        [IgnoreDataMember]
        public int InstantDivisionId
        {
            get => _instantDivisionId;
            set
            {
                _instantDivisionId = value;

                if(null != ListSteps)
                {
                    foreach(WebPageTestRunDetailsStepRecord step in ListSteps)
                    {
                        step.InstantDivisionId = value;
                    }
                }

                // The entry goes into whatever Metrics holds now, so a later replacement of
                // Metrics drops it; Randomize assigns Metrics before calling this setter for that
                // reason.
                SetMetricValue(MetricNameInstantDivisionId, value);
            }
        }

        /// <summary>
        /// Setter mirrors InstantDivisionId; both readers restore this value from the
        /// instant_test_id metric or the first step.
        /// </summary>
        [IgnoreDataMember]
        public long InstantTestId
        {
            get => _instantTestId;
            set
            {
                _instantTestId = value;

                if(null != ListSteps)
                {
                    foreach(WebPageTestRunDetailsStepRecord step in ListSteps)
                    {
                        step.InstantTestId = value;
                    }
                }

                SetMetricValue(MetricNameInstantTestId, value);
            }
        }

        /// <summary>
        /// True only for an instant run with no saas test id: _testId 0 and _instantTestId 7 gives
        /// true, both nonzero gives false, both 0 gives false.
        /// </summary>
        public bool IsInstantTest
        {
            get => 0 == _testId && 0 != _instantTestId;
        }

        /// <summary>
        /// DoClone is false and the copy constructor copies _testId directly, so cloning does not
        /// rerun this setter's step and Metrics side effects.
        /// </summary>
        [AutoMember(DoRandomize = false, DoClone = false)]
        [DataMember]
        public long TestId
        {
            get => _testId;
            set
            {
                _testId = value;

                if(null != ListSteps)
                {
                    foreach(WebPageTestRunDetailsStepRecord step in ListSteps)
                    {
                        step.TestId = value;
                    }
                }

                SetMetricValue(MetricNameSaasTestId, value);
            }
        }

        /// <summary>
        /// Same pattern as TestId; the value also keys the DeviceTypeName dimension and is the last
        /// CompareTo key.
        /// </summary>
        [AutoMember(DoRandomize = false, DoClone = false)]
        [DataMember]
        public int DeviceTypeId
        {
            get => _deviceTypeId;
            set
            {
                _deviceTypeId = value;

                if(null != ListSteps)
                {
                    foreach(WebPageTestRunDetailsStepRecord step in ListSteps)
                    {
                        step.DeviceTypeId = value;
                    }
                }

                SetMetricValue(MetricNameSaasDeviceTypeId, value);
            }
        }

        /// <summary>
        /// Step count narrowed to byte; also reported as the Button_Tries metric value.
        /// </summary>
        public byte CountTransactionSteps
        {
            get => (byte)ListSteps.SafeCount();
        }

        #endregion Data Object as (CSV) Header

        #region Error Status

        /// <summary>
        /// Both flags test the normalized ErrorCode, so they always agree and a stored 99999 counts
        /// as no error.
        /// </summary>
        public bool HasErrorAny
        {
            get => 0 != ErrorCode;
        }

        public bool HasPageError
        {
            get => 0 != ErrorCode;
        }

        #endregion Error Status

        #region Raw Data Metrics

        /// <summary>
        /// Not a DataMember and not written by either Write method.
        /// </summary>
        public SyntheticNode.BaseSyntheticNodeRawData RawData { get; set; }

        #endregion Raw Data Metrics

        #region Dig This

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public override int DictionaryCapacity
        {
            get => 19;   // manual measured
        }

        #endregion Dig This

        #region Ctors
        /// <summary>
        /// Starts with an empty Metrics map so setters and lookups work on a new instance.
        /// </summary>
        public WebPageTestRunDetailsRecord()
        {
            Metrics = new Dictionary<string, double>();
        }

        /// <summary>
        /// Copy constructor used by Clone: Metrics and steps are copied into new collections, but
        /// ListRequests is the same list instance as the source's.
        /// </summary>
        public WebPageTestRunDetailsRecord(WebPageTestRunDetailsRecord copyFrom)
        {
            Version = copyFrom.Version;
            RunType = copyFrom.RunType;
            RunNumber = copyFrom.RunNumber;
            IsMedianRun = copyFrom.IsMedianRun;

            // A null source Metrics leaves Metrics null here, since the parameterless constructor
            // is not chained.
            if(null != copyFrom.Metrics)
            {
                Metrics = new Dictionary<string, double>(copyFrom.Metrics);
            }

            Url = copyFrom.Url;
            // Raw field copy keeps a stored 99999, which the ErrorCode getter would report as 0.
            _errorCode = copyFrom._errorCode;
            _testStartTime = copyFrom._testStartTime;

            if(copyFrom.Address.HasValue)
            {
                Address = new IPAddressStruct(copyFrom.Address.Value);
            }

            ResponseTimeMsec = copyFrom.ResponseTimeMsec;
            StepNameIndex = copyFrom.StepNameIndex;

            // Steps are copied before the instant id setters below run, so those setters reach the
            // new step copies.
            int countTransactionStep = copyFrom.CountTransactionSteps;

            if(0 < countTransactionStep)
            {
                ListSteps = new List<WebPageTestRunDetailsStepRecord>(countTransactionStep);

                foreach(WebPageTestRunDetailsStepRecord step in copyFrom.ListSteps)
                {
                    ListSteps.Add(new WebPageTestRunDetailsStepRecord(step));
                }
            }

            // Direct field copies skip step propagation and Metrics writes; the copied steps and
            // Metrics already hold these values.
            _waterfallId = copyFrom._waterfallId;
            _devicePlatformTypeId = copyFrom._devicePlatformTypeId;

            _testId = copyFrom._testId;
            _deviceTypeId = copyFrom._deviceTypeId;
            TotalRuns = copyFrom.TotalRuns;
            ListRequests = copyFrom.ListRequests;

            // Instant ids go through their setters only when nonzero, which rewrites their Metrics
            // entries and pushes them into the copied steps; zero leaves the fields at their
            // default 0.
            if(0 != copyFrom.InstantDivisionId)
            {
                InstantDivisionId = copyFrom.InstantDivisionId;
            }

            if(0 != copyFrom.InstantTestId)
            {
                InstantTestId = copyFrom.InstantTestId;
            }
        }

        #endregion Ctors

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Casts each registered LookupId back to the report key enum, in registration order.
        /// </summary>
        public static List<AvailableLightCustomReportNonDateKey> GetRegisteredDimensions()
        {
            return ListRegisteredDimensionsStatic.Select(d => (AvailableLightCustomReportNonDateKey)d.LookupId).ToList();
        }

        public static List<AvailablePartitionTestReportMetricType> GetRegisteredMetrics()
        {
            return ListRegisteredMetricsStatic.Select(m => (AvailablePartitionTestReportMetricType)m.LookupId).ToList();
        }

        /// <summary>
        /// Returns "monitorType-errorCode" for a nonzero code, so 4 and 12 give "4-12", and
        /// NoErrorFound for 0.
        /// </summary>
        public static object CreateErrorCodeString(byte monitorType, int errorCode)
        {
            return 0 != errorCode
                ? $"{monitorType}-{errorCode}"
                : NoErrorFound;
        }
        #region Randomizable
        /// <summary>
        /// Builds a random record: either steps with their own URLs or a flat record with a URL and
        /// a value for each MetricNamesSet name, then ids, and for Version 2 and up a list of
        /// request records. The instant and saas ids are exclusive: an instant record gets testId
        /// 0, a saas record gets both instant ids 0.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            bool hasSteps = RandomizeUtility.RandomBoolean(parameters, RandomizeHasTransactionSteps);

            Dictionary<string, double> metrics = new Dictionary<string, double>();

            IPAddressStruct.Parse(RandomizeUtility.RandomString(parameters, RandomizeIPAddress));

            string waterfallId = RandomizeUtility.RandomString(parameters, RandomizeMetricsWaterfallId);
            int devicePlatformTypeId = RandomizeUtility.RandomInt(parameters, RandomizeDevicePlatformTypeId);

            //1/20 will be instant test
            bool isInstantTest = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInstantTest);

            // Only one of testId and instantTestId is drawn; the other is forced to 0, so
            // IsInstantTest follows the coin flip.
            long testId = !isInstantTest ? RandomizeUtility.RandomLong(parameters, RandomizeMetricsTestId) : 0;
            long instantTestId = isInstantTest ? RandomizeUtility.RandomLong(parameters, RandomizeMetricsInstantTestId) : 0;
            int instantDivisionId = isInstantTest ? RandomizeUtility.RandomInt(parameters, RandomizeMetricsInstantDivisionId) : 0;

            int deviceTypeId = RandomizeUtility.RandomInt(parameters, RandomizeMetricsDeviceTypeId);

            // While steps randomize, the has-steps parameter is replaced by a forced false so
            // every step.Randomize call sees false for this key; the earlier entry is put back
            // afterwards only if one existed, otherwise the forced false stays in the caller's
            // dictionary.
            if(hasSteps)
            {
                // A dictionary is needed here because the override has to be written into it.
                parameters ??= new Dictionary<string, RandomizeParameter>();
                parameters.TryGetValue(RandomizeHasTransactionStepsKey, out RandomizeParameter parameterHasSteps);
                parameters[RandomizeHasTransactionStepsKey] = FalseBooleanRandomizeParameter.Instance;

                int countSteps = RandomizeUtility.RandomInt(parameters, RandomizeTransactionStepsCount);
                ListSteps = new List<WebPageTestRunDetailsStepRecord>(countSteps);

                for(int stepNumber = 0; stepNumber < countSteps; ++stepNumber)
                {
                    WebPageTestRunDetailsStepRecord step = new WebPageTestRunDetailsStepRecord();
                    step.Randomize(parameters);
                    // Each step gets its own random URL; the first step's URL later seeds the
                    // first request record.
                    step.Url = RandomizeUtility.RandomUrlString(parameters, RandomizeMetricsUrl);

                    ListSteps.Add(step);
                }

                if(null != parameterHasSteps)
                {
                    parameters[RandomizeHasTransactionStepsKey] = parameterHasSteps;
                }
            }
            else
            {
                // Flat records get Url here; a record with steps leaves Url as it was, and its
                // first request takes its URL from ListSteps[0].
                Url = RandomizeUtility.RandomUrlString(parameters, RandomizeMetricsUrl);

                // Each known name gets a value: the four ids reuse the values drawn above, a few
                // names have dedicated parameters, and all others use RandomizeMetricsMisc.
                foreach(string name in MetricNamesSet)
                {
                    switch(name)
                    {
                        case MetricNameInstantDivisionId:
                            metrics[name] = instantDivisionId;
                            break;

                        case MetricNameInstantTestId:
                            metrics[name] = instantTestId;
                            break;

                        case MetricNameSaasTestId:
                            metrics[name] = testId;
                            break;

                        case MetricNameSaasDeviceTypeId:
                            metrics[name] = deviceTypeId;
                            break;

                        case MetricNameRedirectCount:
                            metrics[name] = RandomizeUtility.RandomByte(parameters, RandomizeMetricsRedirections);
                            break;

                        case MetricNameTotalLoadTimePage:
                            metrics[name] = RandomizeUtility.RandomByte(parameters, RandomizeMetricsTotalLoadTimePage);
                            break;

                        case MetricNameTotalLoadTime:
                            metrics[name] = RandomizeUtility.RandomByte(parameters, RandomizeMetricsTotalLoadTime);
                            break;

                        case MetricNameFileSize:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeMetricsFileSize);
                            break;

                        case MetricNameDnsTime:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeDnsTime);
                            break;

                        case MetricNameConnectTime:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeConnectTime);
                            break;

                        case MetricNameWaitTime:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeWaitTime);
                            break;

                        case MetricNameReceiveTime:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeReceiveTime);
                            break;

                        case MetricNameExternalHosts:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeExternalHosts);
                            break;

                        case MetricNameThroughput:
                            metrics[name] = RandomizeUtility.RandomShort(parameters, RandomizeThroughput);
                            break;

                        default:
                            metrics[name] = RandomizeUtility.RandomInt(parameters, RandomizeMetricsMisc);
                            break;
                    }
                }
            }

            // Metrics is replaced before the id setters run because those setters write their
            // entries into whatever Metrics holds; the reverse order would drop them. A record
            // with steps therefore ends up with only the four id entries in Metrics.
            Metrics = metrics;
            // These setters also push the values into every step, overwriting the steps' own
            // values.
            DeviceTypeId = deviceTypeId;
            DevicePlatformTypeId = devicePlatformTypeId;
            WaterfallId = waterfallId;

            TestId = testId;
            InstantTestId = instantTestId;
            InstantDivisionId = instantDivisionId;

            // Add request details
            short requestCount = RandomizeUtility.RandomShort(parameters, RandomizeRequestNumber);

            // Request records are built only for Version 2 and up, and never for the Lighthouse
            // subclass.
            if(1 < Version && 0 < requestCount && this is not WebPageTestRunDetailsLighthouseRecord)
            {
                List<WebPageTestRunDetailsRequestRecord> requests = new List<WebPageTestRunDetailsRequestRecord>(requestCount);

                // Ids are 1-based here, unlike ReadDetails where Id is the 0-based array position.
                for(short i = 1; i <= requestCount; i++)
                {
                    WebPageTestRunDetailsRequestRecord request = new WebPageTestRunDetailsRequestRecord();
                    request.Randomize(parameters);
                    request.Id = i;

                    // The first request stands for the tested page: host and path come from the
                    // record or first-step URL, it is placed in the own-network zone, and IsSecure
                    // is a StartsWith test on "https".
                    if(1 == i)
                    {
                        string requestUrl = hasSteps ? ListSteps[0].Url : Url;
                        request.Host = UrlUtility.GetHostFromUrl(requestUrl);
                        request.UrlPath = UrlUtility.GetPathAndQueryFromUrl(requestUrl);
                        request.ZoneId = (int)LocationZone.OwnNetwork;

                        request.IsSecure = requestUrl.StartsWith("https");
                    }
                    else
                    {
                        FeederGlimpseProviderProductJob glimpseProductJob = FeederGlimpseProviderProductJob.Instance;

                        if(null != glimpseProductJob)
                        {
                            int productLength = glimpseProductJob.CountDictionary;

                            if(0 < productLength)
                            {
                                // Later requests cycle through the provider products by (i - 1)
                                // modulo the count: with 3 products, i = 2, 3, 4 pick indices 1,
                                // 2, 0. A product with no hosts leaves the request as randomized.
                                FeederGlimpseProviderProduct product = glimpseProductJob[(i - 1) % productLength];

                                if(product?.Hosts?.Length > 0)
                                {
                                    request.Host = product.Hosts[0];
                                    request.ProviderId = product.ProviderId;
                                    request.ProductId = product.Id;
                                    request.ProviderTypeId = product.ProviderTypeId;
                                }
                            }
                        }
                    }

                    requests.Add(request);
                }

                ListRequests = requests;
            }
        }
        #endregion Randomizable

        #region Sortable
        /// <summary>
        /// Orders by RunType, then RunNumber, then DeviceTypeId; other must not be null.
        /// </summary>
        public int CompareTo(WebPageTestRunDetailsRecord other)
        {
            int compare = RunType.CompareTo(other.RunType);

            if(0 == compare)
            {
                compare = RunNumber.CompareTo(other.RunNumber);

                if(0 == compare)
                {
                    compare = DeviceTypeId.CompareTo(other.DeviceTypeId);
                }
            }

            return compare;
        }
        #endregion Sortable

        #region ICloneable
        /// <summary>
        /// Returns an object built by the copy constructor, so the result is of this base type
        /// unless a subclass overrides Clone.
        /// </summary>
        public override object Clone()
        {
            return new WebPageTestRunDetailsRecord(this);
        }
        #endregion ICloneable

        #region IAggregatable
        /// <summary>
        /// Feeds one report measurement from this run and returns whether the metric type is
        /// recognised (SetMetric) and whether a value was aggregated. Status types pass the error
        /// state as a 0 or 1 percentage input, the two counter types increment directly, and value
        /// types are looked up through GetRunMetricValue; unknown types return (false, false).
        /// </summary>
        public virtual (bool SetMetric, bool Aggregated) AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            bool aggregated = false;
            bool setMetric = true;

            switch(metricType)
            {
                case AvailablePartitionTestReportMetricType.SynStepCount:
                    // Counts as success (1) unless the page failed and the SLA was not purged, so
                    // an error with IsSLAPurged true still counts 1; helperData must be non-null
                    // here, unlike in GetRunMetricValue.
                    aggregated = SyntheticNode.BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, HasPageError && false == helperData.IsSLAPurged ? 0 : 1, 1);
                    break;

                case AvailablePartitionTestReportMetricType.Responses200:
                    // Success share: 1 for no error, 0 for any error.
                    aggregated = SyntheticNode.BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, HasPageError ? 0 : 1, 1);
                    break;

                case AvailablePartitionTestReportMetricType.Responses404:	// Trigger for errors report not 404
                    aggregated = SyntheticNode.BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, HasPageError ? 1 : 0, 1);
                    break;

                case AvailablePartitionTestReportMetricType.SynStepCount2:
                    {
                        // Counts failed runs only; a run without error leaves the measurement
                        // untouched and reports aggregated false.
                        if(HasPageError && measurement is Measurement metric)
                        {
                            metric.IncrementCounter(1);
                            aggregated = true;
                        }
                    }
                    break;

                case AvailablePartitionTestReportMetricType.TotalNumberOfRuns:
                    {
                        if(measurement is Measurement metric)
                        {
                            // Adds this run's TotalRuns, which stays 0 when it was never read
                            // because the version was below 3.
                            metric.IncrementCounter(TotalRuns);
                            aggregated = true;
                        }
                    }
                    break;

                case AvailablePartitionTestReportMetricType.TimeToFirstByte:
                case AvailablePartitionTestReportMetricType.DocComplete:
                case AvailablePartitionTestReportMetricType.DnsTime:
                case AvailablePartitionTestReportMetricType.ConnectTime:
                case AvailablePartitionTestReportMetricType.WaitTime:
                case AvailablePartitionTestReportMetricType.ReceiveTime:
                case AvailablePartitionTestReportMetricType.ExternalHosts:
                case AvailablePartitionTestReportMetricType.TotalPageThroughput:
                case AvailablePartitionTestReportMetricType.Throughput:
                case AvailablePartitionTestReportMetricType.Bytes:
                case AvailablePartitionTestReportMetricType.FileSize:
                case AvailablePartitionTestReportMetricType.RedirectCount:
                case AvailablePartitionTestReportMetricType.TotalLoadTimePage:
                case AvailablePartitionTestReportMetricType.Load:
                case AvailablePartitionTestReportMetricType.TotalLoadTime:
                case AvailablePartitionTestReportMetricType.ImageHeavyTrxCount:
                case AvailablePartitionTestReportMetricType.Items:
                case AvailablePartitionTestReportMetricType.Resources:
                case AvailablePartitionTestReportMetricType.SSLTime:
                case AvailablePartitionTestReportMetricType.DomTime:
                case AvailablePartitionTestReportMetricType.Button_Tries:
                case AvailablePartitionTestReportMetricType.TitleTime:
                case AvailablePartitionTestReportMetricType.NetworkConnections:
                case AvailablePartitionTestReportMetricType.DomInteractive:
                case AvailablePartitionTestReportMetricType.ContentTimingImage_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingScript_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingHtml_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingCss_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingXml_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingFlash_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingMedia_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingFont_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentTimingOther_DownloadTime:
                case AvailablePartitionTestReportMetricType.ContentBytesImageCount:
                case AvailablePartitionTestReportMetricType.ContentBytesScriptCount:
                case AvailablePartitionTestReportMetricType.ContentBytesHtmlCount:
                case AvailablePartitionTestReportMetricType.ContentBytesCssCount:
                case AvailablePartitionTestReportMetricType.ContentBytesXmlCount:
                case AvailablePartitionTestReportMetricType.ContentBytesFlashCount:
                case AvailablePartitionTestReportMetricType.ContentBytesMediaCount:
                case AvailablePartitionTestReportMetricType.ContentBytesOtherCount:
                case AvailablePartitionTestReportMetricType.ContentBytesFontCount:
                case AvailablePartitionTestReportMetricType.ContentsCountImageCount:
                case AvailablePartitionTestReportMetricType.ContentsCountScriptCount:
                case AvailablePartitionTestReportMetricType.ContentsCountHtmlCount:
                case AvailablePartitionTestReportMetricType.ContentsCountCssCount:
                case AvailablePartitionTestReportMetricType.ContentsCountXmlCount:
                case AvailablePartitionTestReportMetricType.ContentsCountFlashCount:
                case AvailablePartitionTestReportMetricType.ContentsCountMediaCount:
                case AvailablePartitionTestReportMetricType.ContentsCountFontCount:
                case AvailablePartitionTestReportMetricType.ContentsCountOtherCount:
                case AvailablePartitionTestReportMetricType.SpeedIndex:
                case AvailablePartitionTestReportMetricType.TimeToInteractive:
                case AvailablePartitionTestReportMetricType.FirstMeaningfulPaint:
                case AvailablePartitionTestReportMetricType.MaxPotentialFirstInputDelay:
                case AvailablePartitionTestReportMetricType.ResponsesOther:
                case AvailablePartitionTestReportMetricType.FirstPaint:
                case AvailablePartitionTestReportMetricType.FirstContentfulPaint:
                case AvailablePartitionTestReportMetricType.StartRenderingTime:
                case AvailablePartitionTestReportMetricType.VisuallyCompleteTime:
                case AvailablePartitionTestReportMetricType.CpuEvaluateScript:
                case AvailablePartitionTestReportMetricType.CpuV8Compile:
                case AvailablePartitionTestReportMetricType.CpuParseHTML:
                case AvailablePartitionTestReportMetricType.CpuParseAuthorStyleSheet:
                case AvailablePartitionTestReportMetricType.CpuUpdateLayoutTree:
                case AvailablePartitionTestReportMetricType.CpuLayout:
                case AvailablePartitionTestReportMetricType.CpuPaint:
                case AvailablePartitionTestReportMetricType.CpuFunctionCall:
                case AvailablePartitionTestReportMetricType.CpuFireAnimationFrame:
                case AvailablePartitionTestReportMetricType.CpuXhrLoad:
                case AvailablePartitionTestReportMetricType.CpuIdle:
                case AvailablePartitionTestReportMetricType.FullyLoadedCpuMs:
                case AvailablePartitionTestReportMetricType.FullyLoadedCpuPct:
                case AvailablePartitionTestReportMetricType.DomElements:
                case AvailablePartitionTestReportMetricType.EffectiveBpsDoc:
                case AvailablePartitionTestReportMetricType.LongJsTaskTime:
                case AvailablePartitionTestReportMetricType.LongJsTaskCount:
                case AvailablePartitionTestReportMetricType.LongestJsTaskTime:
                case AvailablePartitionTestReportMetricType.RenderBlockingCss:
                case AvailablePartitionTestReportMetricType.TotalBlockingTime:
                case AvailablePartitionTestReportMetricType.RenderBlockingJs:
                case AvailablePartitionTestReportMetricType.ChromeLargestContentfulPaint:
                case AvailablePartitionTestReportMetricType.ChromeCummulativeLayoutShift:
                    {
                        (bool found, double? metricValue) = GetRunMetricValue(metricType, helperData);

                        // found is the handled flag, so a handled type whose metric entry is
                        // missing is still passed on with a null value.
                        if(found)
                        {
                            aggregated = SyntheticNode.BaseSyntheticNodeRawData.AggregateMeasurement(measurement, metricValue);
                        }
                    }
                    break;

                // Types this record does not know are returned with SetMetric false as well as
                // aggregated false.
                default:
                    aggregated = false;
                    setMetric = false;
                    break;
            }

            return (setMetric, aggregated);
        }
        #endregion IAggregatable

        /// <summary>
        /// On top of the base reset, clears only Metrics, the error code and the saas and instant
        /// test ids; binary Read then assigns most other fields itself, but ListRequests and
        /// TotalRuns only when they are present in the stream.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Metrics = null;
            _errorCode = 0;
            _testId = 0;
            _instantDivisionId = 0;
            _instantTestId = 0;
        }

        public bool Equals(WebPageTestRunDetailsRecord other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #region Custom aggregators
        /// <summary>
        /// Maps a filter type to this run's grouping key; RunType becomes the decimal text of its
        /// byte value, so 2 becomes "2", and unmatched filter types return IsHandled false with a
        /// null key.
        /// </summary>
        public virtual (bool IsHandled, object DimensionKey) GetRunDimensionKey(FeederAlertGroupItemFilter filter)
        {
            object dimensionKey = null;
            bool isHandled = true;

            switch(filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.DeviceTypeName:
                    dimensionKey = DeviceTypeId;
                    break;

                case AvailableLightCustomReportNonDateKey.DeviceFriendlyName:
                    dimensionKey = DevicePlatformTypeId;
                    break;

                case AvailableLightCustomReportNonDateKey.WaterfallId:
                    dimensionKey = WaterfallId;
                    break;

                case AvailableLightCustomReportNonDateKey.RunType:
                    dimensionKey = ((byte)RunType).ToString();
                    break;

                case AvailableLightCustomReportNonDateKey.RunNumber:
                    dimensionKey = RunNumber;
                    break;

                case AvailableLightCustomReportNonDateKey.IsMedianRun:
                    dimensionKey = IsMedianRun;
                    break;

                default:
                    isHandled = false;
                    break;
            }

            return (isHandled, dimensionKey);
        }

        /// <summary>
        /// Maps a report metric type to this run's value, mostly a direct Metrics lookup that
        /// yields null when the entry is missing; a few types are derived from the error code, the
        /// step count or TotalRuns. Unmatched types return IsHandled false, and helperData may be
        /// null.
        /// </summary>
        public virtual (bool IsHandled, double? metricValue) GetRunMetricValue(AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            double? metricValue = null;
            bool isHandled = true;

            switch(metricType)
            {
                case AvailablePartitionTestReportMetricType.ImageHeavyTrxCount:
                case AvailablePartitionTestReportMetricType.Load:
                    // Both types use loadTime in whole milliseconds, 0 when missing, so they never
                    // yield null.
                    metricValue = TotalTimeMSec;
                    break;

                case AvailablePartitionTestReportMetricType.DocComplete:
                    metricValue = GetMetricValue(MetricNameDocTime);
                    break;

                case AvailablePartitionTestReportMetricType.DomTime:
                    metricValue = GetMetricValue(MetricNameDomTime);
                    break;

                case AvailablePartitionTestReportMetricType.DomInteractive:
                    metricValue = GetMetricValue(MetricNameDomInteractive);
                    break;

                case AvailablePartitionTestReportMetricType.Responses200:
                    metricValue = HasPageError ? 0 : 1;
                    break;

                case AvailablePartitionTestReportMetricType.Responses404:
                    metricValue = HasPageError ? 1 : 0;
                    break;

                case AvailablePartitionTestReportMetricType.SynStepCount:
                    // A null helperData counts as not purged, so a failed run then yields 0.
                    metricValue = HasPageError && false == (helperData?.IsSLAPurged ?? false) ? 0 : 1;
                    break;

                case AvailablePartitionTestReportMetricType.SynStepCount2:
                    metricValue = HasPageError ? 1 : 0;
                    break;

                case AvailablePartitionTestReportMetricType.FirstContentfulPaint:
                    metricValue = GetMetricValue(MetricNameFirstContentfulPaint);
                    break;

                case AvailablePartitionTestReportMetricType.FirstPaint:
                    metricValue = GetMetricValue(MetricNameFirstPaint);
                    // Truncated toward zero, so 812.6 becomes 812.
                    if(metricValue.HasValue)
                        metricValue = (int)metricValue.Value;
                    break;

                case AvailablePartitionTestReportMetricType.ResponsesOther:
                    // Starts from 0 so missing entries count as zero: responses_404 = 3 with
                    // responses_other missing gives 3, and this case never yields null.
                    metricValue = 0;
                    metricValue += GetMetricValue(MetricNameResponses404) ?? 0;
                    metricValue += GetMetricValue(MetricNameResponsesOther) ?? 0;
                    break;

                case AvailablePartitionTestReportMetricType.TimeToFirstByte:
                    metricValue = GetMetricValue(MetricNameTimeToFirstByte);
                    break;

                case AvailablePartitionTestReportMetricType.RedirectCount:
                    metricValue = GetMetricValue(MetricNameRedirectCount);
                    // Capped at 255, so 300 becomes 255.
                    if(metricValue.HasValue)
                        metricValue = Math.Min(255, metricValue.Value);
                    break;

                case AvailablePartitionTestReportMetricType.TotalLoadTimePage:
                    metricValue = GetMetricValue(MetricNameTotalLoadTimePage);
                    break;

                case AvailablePartitionTestReportMetricType.DnsTime:
                    metricValue = GetMetricValue(MetricNameDnsTime);
                    break;

                case AvailablePartitionTestReportMetricType.ConnectTime:
                    metricValue = GetMetricValue(MetricNameConnectTime);
                    break;

                case AvailablePartitionTestReportMetricType.WaitTime:
                    metricValue = GetMetricValue(MetricNameWaitTime);
                    break;

                case AvailablePartitionTestReportMetricType.ReceiveTime:
                    metricValue = GetMetricValue(MetricNameReceiveTime);
                    break;

                case AvailablePartitionTestReportMetricType.ExternalHosts:
                    metricValue = GetMetricValue(MetricNameExternalHosts);
                    break;

                case AvailablePartitionTestReportMetricType.TotalPageThroughput:
                    metricValue = GetMetricValue(MetricNameTotalPageThroughput);
                    break;

                case AvailablePartitionTestReportMetricType.Throughput:
                    metricValue = GetMetricValue(MetricNameThroughput);
                    break;

                case AvailablePartitionTestReportMetricType.Items:
                    metricValue = GetMetricValue(MetricNameItems);
                    break;

                case AvailablePartitionTestReportMetricType.SSLTime:
                    metricValue = GetMetricValue(MetricNameSslTime);
                    break;

                case AvailablePartitionTestReportMetricType.TitleTime:
                    metricValue = GetMetricValue(MetricNameTitleTime);
                    break;

                case AvailablePartitionTestReportMetricType.NetworkConnections:
                    metricValue = GetMetricValue(MetricNameConnections);
                    break;

                case AvailablePartitionTestReportMetricType.TotalLoadTime:
                    metricValue = GetMetricValue(MetricNameTotalLoadTime);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingImage_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeImage);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingScript_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeScript);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingHtml_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeHtml);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingCss_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeCss);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingXml_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeXml);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingFlash_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeFlash);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingMedia_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeMedia);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingOther_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeOther);
                    break;

                case AvailablePartitionTestReportMetricType.ContentTimingFont_DownloadTime:
                    metricValue = GetMetricValue(MetricNameContentTypeTimeFont);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesImageCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesImage);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesScriptCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesScript);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesHtmlCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesHtml);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesCssCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesCss);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesXmlCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesXml);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesFlashCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesFlash);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesMediaCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesMedia);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesOtherCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesOther);
                    break;

                case AvailablePartitionTestReportMetricType.ContentBytesFontCount:
                    metricValue = GetMetricValue(MetricNameContentTypeBytesFont);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountImageCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountImage);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountScriptCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountScript);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountHtmlCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountHtml);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountCssCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountCss);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountXmlCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountXml);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountFlashCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountFlash);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountMediaCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountMedia);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountFontCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountFont);
                    break;

                case AvailablePartitionTestReportMetricType.ContentsCountOtherCount:
                    metricValue = GetMetricValue(MetricNameContentTypeCountOther);
                    break;

                case AvailablePartitionTestReportMetricType.Bytes:
                    metricValue = GetMetricValue(MetricNameBytesIn);
                    break;

                case AvailablePartitionTestReportMetricType.FileSize:
                // FileSize and Resources both read d.fileSize.
                case AvailablePartitionTestReportMetricType.Resources:
                    metricValue = GetMetricValue(MetricNameFileSize);
                    break;

                case AvailablePartitionTestReportMetricType.SpeedIndex:
                    metricValue = GetMetricValue(MetricNameSpeedIndex);
                    break;

                case AvailablePartitionTestReportMetricType.StartRenderingTime:
                    metricValue = GetMetricValue(MetricNameStartRenderingTime);
                    break;

                case AvailablePartitionTestReportMetricType.VisuallyCompleteTime:
                    metricValue = GetMetricValue(MetricNameVisuallyCompleteTime);
                    break;

                case AvailablePartitionTestReportMetricType.CpuEvaluateScript:
                    metricValue = GetMetricValue(MetricNameCpuEvaluateScript);
                    break;

                case AvailablePartitionTestReportMetricType.CpuV8Compile:
                    metricValue = GetMetricValue(MetricNameCpuv8Compile);
                    break;

                case AvailablePartitionTestReportMetricType.CpuParseHTML:
                    metricValue = GetMetricValue(MetricNameCpuParseHTML);
                    break;

                case AvailablePartitionTestReportMetricType.CpuParseAuthorStyleSheet:
                    metricValue = GetMetricValue(MetricNameCpuParseAuthorStyleSheet);
                    break;

                case AvailablePartitionTestReportMetricType.CpuUpdateLayoutTree:
                    metricValue = GetMetricValue(MetricNameCpuUpdateLayoutTree);
                    break;

                case AvailablePartitionTestReportMetricType.CpuLayout:
                    metricValue = GetMetricValue(MetricNameCpuLayout);
                    break;

                case AvailablePartitionTestReportMetricType.CpuPaint:
                    metricValue = GetMetricValue(MetricNameCpuPaint);
                    break;

                case AvailablePartitionTestReportMetricType.CpuFunctionCall:
                    metricValue = GetMetricValue(MetricNameCpuFunctionCall);
                    break;

                case AvailablePartitionTestReportMetricType.CpuFireAnimationFrame:
                    metricValue = GetMetricValue(MetricNameCpuFireAnimationFrame);
                    break;

                case AvailablePartitionTestReportMetricType.CpuXhrLoad:
                    metricValue = GetMetricValue(MetricNameCpuXhrLoad);
                    break;

                case AvailablePartitionTestReportMetricType.CpuIdle:
                    metricValue = GetMetricValue(MetricNameCpuIdle);
                    break;

                case AvailablePartitionTestReportMetricType.FullyLoadedCpuMs:
                    metricValue = GetMetricValue(MetricNameFullyLoadedCpuMs);
                    break;

                case AvailablePartitionTestReportMetricType.FullyLoadedCpuPct:
                    metricValue = GetMetricValue(MetricNameFullyLoadedCpuPct);
                    break;

                case AvailablePartitionTestReportMetricType.DomElements:
                    metricValue = GetMetricValue(MetricNameDomElements);
                    break;

                case AvailablePartitionTestReportMetricType.EffectiveBpsDoc:
                    metricValue = GetMetricValue(MetricNameEffectiveBpsDoc);
                    break;

                case AvailablePartitionTestReportMetricType.LongJsTaskTime:
                    metricValue = GetMetricValue(MetricNameLongJsTaskTime);
                    break;

                case AvailablePartitionTestReportMetricType.LongJsTaskCount:
                    metricValue = GetMetricValue(MetricNameLongJsTaskCount);
                    break;

                case AvailablePartitionTestReportMetricType.LongestJsTaskTime:
                    metricValue = GetMetricValue(MetricNameLongestJsTaskTime);
                    break;

                case AvailablePartitionTestReportMetricType.RenderBlockingCss:
                    metricValue = GetMetricValue(MetricNameRenderBlockingCss);
                    break;

                case AvailablePartitionTestReportMetricType.TotalBlockingTime:
                    metricValue = GetMetricValue(MetricNameTotalBlockingTime);
                    break;

                case AvailablePartitionTestReportMetricType.RenderBlockingJs:
                    metricValue = GetMetricValue(MetricNameRenderBlockingJs);
                    break;

                case AvailablePartitionTestReportMetricType.ChromeLargestContentfulPaint:
                    metricValue = GetMetricValue(MetricNameChromeLargestContentfulPaint);
                    break;

                case AvailablePartitionTestReportMetricType.ChromeCummulativeLayoutShift:
                    metricValue = GetMetricValue(MetricNameChromeCummulativeLayoutShift);
                    break;

                case AvailablePartitionTestReportMetricType.Button_Tries:
                    // Number of transaction steps as the Button_Tries value.
                    metricValue = CountTransactionSteps;
                    break;

                case AvailablePartitionTestReportMetricType.TotalNumberOfRuns:
                    metricValue = TotalRuns;
                    break;

                default:
                    isHandled = false;
                    break;
            }

            return (isHandled, metricValue);
        }
        #endregion Custom aggregators

        /// <summary>
        /// Returns null when Metrics itself is null or when the name is missing. Callers that use
        /// ?? therefore see their fallback for missing names.
        /// </summary>
        public double? GetMetricValue(string metricName)
        {
            if(null == Metrics)
            {
                return null;
            }

            if(!Metrics.TryGetValue(metricName, out double value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Ignores a null value, creates Metrics on first use, and overwrites any existing entry of
        /// the same name.
        /// </summary>
        public void SetMetricValue(string metricName, double? metricValue)
        {
            if(null == metricValue)
            {
                return;
            }

            Metrics ??= new Dictionary<string, double>();

            Metrics[metricName] = metricValue.Value;
        }

        #region Writable
        /// <summary>
        /// Field order here must match Read(BinaryReader) exactly: base fields, the fixed fields,
        /// ListRequests only for Version 2 and up, TotalRuns only for 3 and up, then the
        /// end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;

            writer.Write((ushort)RunType);
            writer.Write(RunNumber);
            writer.Write(IsMedianRun);

            BinaryFileUtility.WriteDictionary2(writer, Metrics);
            BinaryFileUtility.WriteVarString1(writer, Url);
            // Raw error code, so a stored 99999 survives the binary round trip.
            writer.Write(_errorCode);
            BinaryFileUtility.WriteDateTime(writer, _testStartTime);
            BinaryFileUtility.WriteNullableIPAddress(writer, Address);
            writer.Write(ResponseTimeMsec);
            BinaryFileUtility.WriteNullable(writer, StepNameIndex);
            // The test, device and instant ids are not written as fields; they travel inside
            // Metrics or the steps, and Read rebuilds them from there.
            BinaryFileUtility.WriteCollection1(writer, ListSteps);
            writer.Write(_devicePlatformTypeId);
            BinaryFileUtility.WriteVarString1(writer, _waterfallId);

            if(1 < version)
            {
                BinaryFileUtility.WriteCollection2(writer, ListRequests);

                if(2 < version)
                {
                    writer.Write(TotalRuns);
                }
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Builds the internal JSON object; optional parts are omitted when empty (Metrics,
        /// TestStartTime at MinValue, Address, StepNameIndex, steps, WaterfallId), and the
        /// versioned parts follow the same Version gates as the binary form.
        /// </summary>
        public virtual void Write(out JsonObject writer)
        {
            var data = new Dictionary<string, JsonObject>(12)
            {
                ["V"] = new JsonObject(Version),

                [JsonKeyRunType] = new JsonObject((byte)RunType),
                [JsonKeyRunNumber] = new JsonObject(RunNumber),
                [JsonKeyIsMedianRun] = new JsonObject(IsMedianRun)
            };

            // Metrics becomes a nested object with one numeric entry per name.
            if(null != Metrics)
            {
                IDictionary<string, JsonObject> dictionaryMetricsJson = JsonObject.GetJsonDictionaryForWriting(data, JsonKeyMetrics);

                foreach(KeyValuePair<string, double> entryMetrics in Metrics)
                {
                    dictionaryMetricsJson[entryMetrics.Key] = new JsonObject(entryMetrics.Value);
                }
            }

            data[JsonKeyUrl] = new JsonObject(Url);
            // Uses the normalized getter, so a stored 99999 is written as 0, unlike the binary
            // form.
            data[JsonKeyErrorCode] = new JsonObject(ErrorCode);

            if(DateTime.MinValue != TestStartTime)
            {
                // Stored as ticks; DateTime.MinValue means unset and is left out.
                data[JsonKeyTestStartTime] = new JsonObject(TestStartTime.Ticks);
            }

            if(Address.HasValue)
            {
                // Written as the address text and parsed back with IPAddressStruct.Parse by the
                // reader.
                data[JsonKeyAddress] = new JsonObject((Address.ToString()));
            }

            data[JsonKeyResponseTimeMsec] = new JsonObject(ResponseTimeMsec);

            if(StepNameIndex.HasValue)
            {
                data[JsonKeyStepNameIndex] = new JsonObject((long?)StepNameIndex);
            }

            if(null != ListSteps)
            {
                IList<JsonObject> arraySteps = JsonObject.GetJsonArrayForWriting(data, JsonKeyListSteps);

                foreach(WebPageTestRunDetailsStepRecord record in ListSteps)
                {
                    record.Write(out JsonObject recordWriter);

                    arraySteps.Add(recordWriter);
                }
            }

            // Requests only for Version 2 and up, matching the binary gate; each record writes its
            // own object.
            if(1 < Version && null != ListRequests)
            {
                IList<JsonObject> arrayRequests = JsonObject.GetJsonArrayForWriting(data, JsonKeyListRequests);

                foreach(WebPageTestRunDetailsRequestRecord record in ListRequests)
                {
                    record.Write(out JsonObject recordWriter);

                    arrayRequests.Add(recordWriter);
                }
            }

            if(2 < Version)
            {
                // TotalRuns only for Version 3 and up.
                data[JsonKeyTotalRuns] = new JsonObject(TotalRuns);
            }

            data[JsonKeyDevicePlatformTypeId] = new JsonObject(DevicePlatformTypeId);

            if(null != WaterfallId)
            {
                data[JsonKeyWaterfallId] = new JsonObject(WaterfallId);
            }

            writer = new JsonObject(data);
        }

        /// <summary>
        /// Reads the internal JSON form into this instance without clearing first, so any key that
        /// is absent leaves the current value in place. A missing "V" means version 1, which skips
        /// requests and TotalRuns.
        /// </summary>
        public virtual void Read(JsonObject reader)
        {
            IDictionary<string, JsonObject> readerDictionary = reader.DictionaryObject;
            JsonObject valueReader;

            if(readerDictionary.TryGetValue("V", out valueReader))
            {
                // Version is read first because the later request and TotalRuns branches test it.
                Version = (byte)valueReader.IntegerObject;
            }
            else
            {
                Version = 1;
            }

            if(readerDictionary.TryGetValue(JsonKeyRunType, out valueReader))
            {
                // Cast through int because the stored value is the enum's byte value.
                RunType = (AvailableWptRunType)(int)valueReader.IntegerObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyRunNumber, out valueReader))
            {
                RunNumber = (byte)valueReader.IntegerObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyIsMedianRun, out valueReader))
            {
                IsMedianRun = valueReader.BooleanObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyMetrics, out valueReader))
            {
                IDictionary<string, JsonObject> dictionaryMetricsJson = valueReader.DictionaryObject;
                Metrics = new Dictionary<string, double>(dictionaryMetricsJson.Count);

                foreach(KeyValuePair<string, JsonObject> entryMetricsJson in dictionaryMetricsJson)
                {
                    Metrics[entryMetricsJson.Key] = entryMetricsJson.Value.FloatObject;
                }
            }

            if(readerDictionary.TryGetValue(JsonKeyUrl, out valueReader))
            {
                Url = valueReader.StringObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyErrorCode, out valueReader))
            {
                ErrorCode = (int)valueReader.IntegerObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyTestStartTime, out valueReader))
            {
                // Ticks, the inverse of the writer.
                TestStartTime = new DateTime(valueReader.IntegerObject);
            }

            if(readerDictionary.TryGetValue(JsonKeyAddress, out valueReader))
            {
                Address = IPAddressStruct.Parse(valueReader.StringObject);
            }

            if(readerDictionary.TryGetValue(JsonKeyResponseTimeMsec, out valueReader))
            {
                ResponseTimeMsec = (int)valueReader.IntegerObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyStepNameIndex, out valueReader))
            {
                StepNameIndex = (ushort)valueReader.IntegerObject;
            }

            // When no steps array is returned, ListSteps keeps its current value.
            IList<JsonObject> listSteps = JsonObject.GetJsonArrayForReading(readerDictionary, JsonKeyListSteps);

            if(null != listSteps)
            {
                ListSteps = new List<WebPageTestRunDetailsStepRecord>(listSteps.Count);

                foreach(JsonObject valueStep in listSteps)
                {
                    WebPageTestRunDetailsStepRecord stepRecord = new WebPageTestRunDetailsStepRecord();
                    stepRecord.Read(valueStep);

                    ListSteps.Add(stepRecord);
                }
            }

            // Ids have no JSON keys of their own: a flat record recovers them from its Metrics
            // entries (0 when missing), a record with steps from the first step. Running the
            // setters after ListSteps is loaded pushes these values into every step and rewrites
            // the Metrics entries.
            if(0 == ListSteps.SafeCount())
            {
                InstantTestId = (long)(GetMetricValue(MetricNameInstantTestId) ?? 0);
                TestId = (long)(GetMetricValue(MetricNameSaasTestId) ?? 0);
                DeviceTypeId = (int)(GetMetricValue(MetricNameSaasDeviceTypeId) ?? 0);
            }
            else
            {
                InstantTestId = ListSteps[0].InstantTestId;
                TestId = ListSteps[0].TestId;
                DeviceTypeId = ListSteps[0].DeviceTypeId;
            }

            // Read after the steps so the setter copies the platform id into each of them;
            // WaterfallId likewise.
            if(readerDictionary.TryGetValue(JsonKeyDevicePlatformTypeId, out valueReader))
            {
                DevicePlatformTypeId = (int)valueReader.IntegerObject;
            }

            if(readerDictionary.TryGetValue(JsonKeyWaterfallId, out valueReader))
            {
                WaterfallId = valueReader.StringObject;
            }

            if(1 < Version)
            {
                // When no requests array is returned, ListRequests keeps its current value.
                IList<JsonObject> listRequests = JsonObject.GetJsonArrayForReading(readerDictionary, JsonKeyListRequests);

                if(null != listRequests)
                {
                    List<WebPageTestRunDetailsRequestRecord> recordsRequests = new List<WebPageTestRunDetailsRequestRecord>(listRequests.Count);

                    foreach(JsonObject valueRequest in listRequests)
                    {
                        WebPageTestRunDetailsRequestRecord requestRecord = new WebPageTestRunDetailsRequestRecord();
                        requestRecord.Read(valueRequest);

                        recordsRequests.Add(requestRecord);
                    }

                    ListRequests = recordsRequests;
                }

                if(2 < Version)
                {
                    // Requires an integer token; anything else leaves TotalRuns unchanged.
                    if(readerDictionary.TryGetValue(JsonKeyTotalRuns, out valueReader) && valueReader.IsInteger)
                    {
                        TotalRuns = (byte)valueReader.IntegerObject;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the binary form written by Write(BinaryWriter) in the same field order; Clear runs
        /// first so Metrics and the ids start from zero.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            Clear();

            base.Read(reader);

            // Version comes from base.Read and gates the trailing fields.
            byte version = Version;

            RunType = (AvailableWptRunType)reader.ReadUInt16();
            RunNumber = reader.ReadByte();
            IsMedianRun = reader.ReadBoolean();

            Dictionary<string, double> valueMetrics = null;

            BinaryFileUtility.ReadDictionary2(reader, ref valueMetrics);

            // Metrics is never null after a binary read.
            Metrics = valueMetrics ?? new Dictionary<string, double>();

            string valueVarString = null;

            BinaryFileUtility.ReadVarString1(reader, ref valueVarString);

            Url = valueVarString;
            // Goes through the setter, which stores the raw value, so 99999 is kept as written.
            ErrorCode = reader.ReadInt32();
            TestStartTime = BinaryFileUtility.ReadDateTime(reader);

            IPAddressStruct? valueAddress = null;

            BinaryFileUtility.ReadNullableIPAddress(reader, ref valueAddress);

            Address = valueAddress;
            ResponseTimeMsec = reader.ReadInt32();

            BinaryFileUtility.ReadNullable(reader, out ushort? valueStepNameIndex);

            StepNameIndex = valueStepNameIndex;

            List<WebPageTestRunDetailsStepRecord> valueRecords = new List<WebPageTestRunDetailsStepRecord>();

            BinaryFileUtility.ReadCollection1(reader, valueRecords);

            // An empty step collection is stored as null, so later checks go through SafeCount or
            // null tests.
            ListSteps = 0 < valueRecords.Count ? valueRecords : null;

            // Read after ListSteps so the setter reaches every step; WaterfallId below likewise.
            DevicePlatformTypeId = reader.ReadInt32();

            valueVarString = null;

            BinaryFileUtility.ReadVarString1(reader, ref valueVarString);

            WaterfallId = valueVarString;

            // Same id recovery as the JSON reader: Metrics entries for a flat record, the first
            // step otherwise.
            if(0 == ListSteps.SafeCount())
            {
                InstantTestId = (long)(GetMetricValue(MetricNameInstantTestId) ?? 0);
                TestId = (long)(GetMetricValue(MetricNameSaasTestId) ?? 0);
                DeviceTypeId = (int)(GetMetricValue(MetricNameSaasDeviceTypeId) ?? 0);
            }
            else
            {
                InstantTestId = ListSteps[0].InstantTestId;
                TestId = ListSteps[0].TestId;
                DeviceTypeId = ListSteps[0].DeviceTypeId;
            }

            if(1 < version)
            {
                List<WebPageTestRunDetailsRequestRecord> recordsRequests = new List<WebPageTestRunDetailsRequestRecord>();

                // Only a non-empty collection replaces ListRequests, and each request gets this
                // record as its Parent.
                if(0 < BinaryFileUtility.ReadCollection2(reader, recordsRequests))
                {
                    recordsRequests.ForEach(request => { request.Parent = this; });

                    ListRequests = recordsRequests;
                }

                if(2 < version)
                {
                    TotalRuns = reader.ReadByte();
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion Writable

        #region Orchestra
        /// <summary>
        /// Answers the registered dimensions with the same values as GetRunDimensionKey, except
        /// that SourceIpAddr and Url are handled but always yield null.
        /// </summary>
        public (bool, object) GetDimension(IOrchestraDimension dimension)
        {
            bool isHandled = true;
            object value = null;
            // LookupId is cast to the dimension key enum.
            AvailableLightCustomReportNonDateKey dimensionId = (AvailableLightCustomReportNonDateKey)dimension.LookupId;

            switch(dimensionId)
            {
                case AvailableLightCustomReportNonDateKey.SourceIpAddr:
                    value = null;
                    break;

                case AvailableLightCustomReportNonDateKey.Url:
                    value = null;
                    break;

                case AvailableLightCustomReportNonDateKey.DeviceFriendlyName:
                    value = DevicePlatformTypeId;
                    break;

                case AvailableLightCustomReportNonDateKey.DeviceTypeName:
                    value = DeviceTypeId;
                    break;

                case AvailableLightCustomReportNonDateKey.WaterfallId:
                    value = WaterfallId;
                    break;

                case AvailableLightCustomReportNonDateKey.RunType:
                    value = ((byte)RunType).ToString();
                    break;

                case AvailableLightCustomReportNonDateKey.RunNumber:
                    value = RunNumber;
                    break;

                case AvailableLightCustomReportNonDateKey.IsMedianRun:
                    value = IsMedianRun;
                    break;

                default:
                    isHandled = false;
                    break;
            }

            return (isHandled, value);
        }

        /// <summary>
        /// Looks the metric up with no helper data and feeds the aggregator: Counter metrics use
        /// Increment, all others Aggregate. A null value aggregates nothing, and the result is the
        /// handled flag from GetRunMetricValue, set to true whenever a value was fed.
        /// </summary>
        public bool Aggregate(IOrchestraMetric metric, IOrchestraAggregator aggregator)
        {
            (bool isHandled, double? metricValue) = GetRunMetricValue((AvailablePartitionTestReportMetricType)metric.LookupId, null);

            if(null != metricValue)
            {
                if(OrchestraMetricComputationType.Counter == metric.ComputationType)
                {
                    aggregator.Increment(metricValue.Value);
                }
                else
                {
                    aggregator.Aggregate(metricValue.Value);
                }

                isHandled = true;
            }

            return isHandled;
        }

        /// <summary>
        /// HTML-only monitor view of Metrics as a key/value table, limited to names in
        /// MetricNamesSet; returns null for other formats, null Metrics or no known names.
        /// </summary>
        public string GetMonitorMetricsValues(MonitorFormat format, bool isPivoted)
        {
            if(null == Metrics || MonitorFormat.Html != format)
            {
                return null;
            }

            IEnumerable<KeyValuePair<string, double>> query = Metrics.Where(x => MetricNamesSet.Contains(x.Key));

            if(!query.Any())
            {
                return null;
            }

            HtmlWriter html = new HtmlWriter();
            html.Table().TableKeyValueHeader();

            foreach(KeyValuePair<string, double> prop in query)
            {
                html.TableKeyValueRecord(prop.Key, prop.Value);
            }

            html.TableEnd();

            return html.ToString();
        }

        /// <summary>
        /// Requests are rendered only in pivoted HTML output; every other case returns null.
        /// </summary>
        public string GetMonitorRequestsValues(MonitorFormat format, bool isPivoted)
        {
            if(!isPivoted || null == ListRequests || MonitorFormat.Html != format)
            {
                return null;
            }

            return MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, ListRequests);
        }
        #endregion Orchestra

        #region Additional Metrics
        /// <summary>
        /// Parses one raw run object from the test tool. It requires result, date and URL, then the
        /// identity: instant_test_id, when present, marks an instant run and must be nonzero;
        /// otherwise saas_test_id, when present, must be nonzero; saas_device_type_id is always
        /// required. Fields are set directly, so nothing propagates to steps. Failures throw
        /// InvalidDataException with the path built from jsonPath.
        /// </summary>
        public void ReadDetails(IDictionary<string, JsonObject> readerDictionary, bool doClear, Stack<object> jsonPath, ref DateTime reportWindowTimeUtc)
        {
            // Without doClear the other state is kept, but the three test ids are still zeroed so
            // values from an earlier parse are not taken as this run's.
            if(doClear)
            {
                Clear();
            }
            else
            {
                _testId = 0;
                _instantDivisionId = 0;
                _instantTestId = 0;
            }

            // The three required keys are checked before any field beyond the reset changes.
            if(!readerDictionary.TryGetValue("result", out JsonObject valueResult))
            {
                throw new InvalidDataException($"Cannot get value for : result. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
            }

            if(!readerDictionary.TryGetValue("date", out JsonObject valueDateTest))
            {
                throw new InvalidDataException($"Cannot get value for : date. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
            }

            if(!readerDictionary.TryGetValue("URL", out JsonObject valueUrl))
            {
                throw new InvalidDataException($"Cannot get value for : URL. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
            }

            if(readerDictionary.TryGetValue(MetricNameInstantTestId, out JsonObject valueTemp))
            {
                // The id may arrive as an integer, a float (truncated) or numeric text; unparsable
                // text leaves 0 and triggers the exception below.
                if(valueTemp.IsInteger)
                {
                    _instantTestId = valueTemp.IntegerObject;
                }
                else if(valueTemp.IsFloat)
                {
                    _instantTestId = (long)valueTemp.FloatObject;
                }
                else if(valueTemp.IsString)
                {
                    long.TryParse(valueTemp.StringObject, out _instantTestId);
                }

                if(0 == _instantTestId)
                {
                    throw new InvalidDataException($"Cannot get value for : {MetricNameInstantTestId}. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
                }

                // The division id is optional, but a present one must resolve to nonzero.
                if(readerDictionary.TryGetValue(MetricNameInstantDivisionId, out valueTemp))
                {
                    if(valueTemp.IsInteger)
                    {
                        _instantDivisionId = (int)valueTemp.IntegerObject;
                    }
                    else if(valueTemp.IsFloat)
                    {
                        _instantDivisionId = (int)valueTemp.FloatObject;
                    }
                    else if(valueTemp.IsString)
                    {
                        int.TryParse(valueTemp.StringObject, out _instantDivisionId);
                    }

                    if(0 == _instantDivisionId)
                    {
                        throw new InvalidDataException($"Cannot get value for : {MetricNameInstantDivisionId}. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
                    }
                }
            }
            else
            {
                // Without an instant id the saas id is optional, so a run can end up with both ids
                // 0, which IsInstantTest reports as false.
                if(readerDictionary.TryGetValue(MetricNameSaasTestId, out valueTemp))
                {
                    if(valueTemp.IsInteger)
                    {
                        _testId = valueTemp.IntegerObject;
                    }
                    else if(valueTemp.IsFloat)
                    {
                        _testId = (long)valueTemp.FloatObject;
                    }
                    else if(valueTemp.IsString)
                    {
                        long.TryParse(valueTemp.StringObject, out _testId);
                    }

                    if(0 == _testId)
                    {
                        throw new InvalidDataException($"Cannot get value for : {MetricNameSaasTestId}. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
                    }
                }
            }

            if(!readerDictionary.TryGetValue(MetricNameSaasDeviceTypeId, out valueTemp))
            {
                throw new InvalidDataException($"Cannot get value for : {MetricNameSaasDeviceTypeId}. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}");
            }

            // Text is parsed with int.Parse, which throws FormatException for non-numeric text;
            // any other token is read as an integer.
            _deviceTypeId = (valueTemp.IsString) ? int.Parse(valueTemp.StringObject) : (int)valueTemp.IntegerObject;

            // Only non-instant runs carry a report window: the start is Unix milliseconds, and the
            // ref value is set only while it still holds DateTime.MinValue, so across calls
            // sharing it the first positive start wins.
            if(!IsInstantTest && readerDictionary.TryGetValue(MetricNameSaasReportWindowStart, out valueTemp))
            {
                long saasReportWindowStart = valueTemp.IntegerObject;

                if(0 < saasReportWindowStart)
                {
                    // FromUnixTimeMilliseconds followed by UtcDateTime gives a DateTime of UTC
                    // kind.
                    DateTime reportWindowTime = DateTimeOffset.FromUnixTimeMilliseconds(saasReportWindowStart).UtcDateTime;

                    if(DateTime.MinValue < reportWindowTime && DateTime.MinValue == reportWindowTimeUtc)
                    {
                        reportWindowTimeUtc = reportWindowTime;
                    }
                }
            }

            Url = valueUrl.StringObject;
            // Raw result value, not passed through the ErrorCode getter.
            _errorCode = (int)valueResult.IntegerObject;
            // date is in seconds, possibly fractional, scaled to milliseconds, so 12.5 becomes
            // 12500 ms after the epoch; the DateTime taken from the offset has Kind Unspecified.
            _testStartTime = DateTimeOffset.FromUnixTimeMilliseconds((long)(valueDateTest.FloatObject * 1000)).DateTime;

            Dictionary<string, double> metrics = new Dictionary<string, double>(readerDictionary.Count);

            //Default metrics
            foreach(KeyValuePair<string, JsonObject> record in readerDictionary)
            {
                // Every integer, float or boolean top-level value is copied under its own key,
                // including result, date and the id keys; strings, arrays and objects are skipped.
                if(record.Value.IsInteger || record.Value.IsFloat || record.Value.IsBoolean)
                {
                    metrics[record.Key] = record.Value.FloatObject;
                }
            }

            // Metrics must hold a dictionary before ReadAdditionalMetrics, which writes into it
            // without a null check.
            Metrics = metrics;

            ReadAdditionalMetrics(readerDictionary, jsonPath);
        }

        /// <summary>
        /// Writes the raw run shape that ReadDetails reads. Metrics entries are written after
        /// result, date and URL, so entries named result or date, which ReadDetails stores, replace
        /// those first values; the id keys come last and win over any copies in Metrics.
        /// </summary>
        public void WriteDetails(IDictionary<string, JsonObject> writerDictionary, DateTime reportWindowTimeUtc)
        {
            writerDictionary["result"] = new JsonObject((long)_errorCode);
            writerDictionary["date"] = new JsonObject(DateTimeUtility.GetEpochTime(_testStartTime));
            writerDictionary["URL"] = new JsonObject(_url);

            if(0 < (Metrics?.Count ?? 0))
            {
                foreach(KeyValuePair<string, double> record in Metrics)
                {
                    writerDictionary[record.Key] = new JsonObject(record.Value);
                }
            }

            // Instant runs write both instant ids; all others write the saas id and the report
            // window start in Unix milliseconds.
            if(0 != _instantTestId)
            {
                writerDictionary[MetricNameInstantTestId] = new JsonObject(_instantTestId);
                writerDictionary[MetricNameInstantDivisionId] = new JsonObject((long)_instantDivisionId);
            }
            else
            {
                writerDictionary[MetricNameSaasTestId] = new JsonObject(_testId);
                writerDictionary[MetricNameSaasReportWindowStart] = new JsonObject(DateTimeUtility.GetEpochTimeMilliseconds(reportWindowTimeUtc));
            }

            writerDictionary[MetricNameSaasDeviceTypeId] = new JsonObject((long)_deviceTypeId);
        }

        /// <summary>
        /// Walks longTasks, requests and domains to fill a GatherRunDetailsHelper, then writes its
        /// totals into Metrics and rebuilds ListRequests. jsonPath is pushed and popped around each
        /// level so error messages carry the location.
        /// </summary>
        private void ReadAdditionalMetrics(IDictionary<string, JsonObject> readerDictionary, Stack<object> jsonPath)
        {
            //Additional Metrics
            GatherRunDetailsHelper gatherRunDetailsHelper = new GatherRunDetailsHelper();

            try
            {
                // Long-task metrics are written as soon as that array is processed, even if the
                // requests walk later fails or is skipped.
                if(readerDictionary.TryGetValue("longTasks", out JsonObject valueLongTasks) && valueLongTasks.IsArray)
                {
                    try
                    {
                        // Each Push is paired with a Pop in finally so the path stays balanced
                        // when a nested step throws.
                        jsonPath.Push("longTasks");
                        ProcessLongTasks(gatherRunDetailsHelper, valueLongTasks.ArrayObject, jsonPath);
                        Metrics[MetricNameLongJsTaskTime] = gatherRunDetailsHelper.LongJsTaskTime;
                        Metrics[MetricNameLongestJsTaskTime] = gatherRunDetailsHelper.LongestJsTaskTime;
                        Metrics[MetricNameLongJsTaskCount] = gatherRunDetailsHelper.LongJsTaskCount;
                    }
                    finally
                    {
                        jsonPath.Pop();
                    }
                }

                // Without a requests key the method returns here, skipping PopulateRunMetrics and
                // PopulatePerRequestMetrics, so the derived request metrics and ListRequests keep
                // their earlier values.
                if(!readerDictionary.TryGetValue("requests", out JsonObject valueRequests))
                {
                    return;
                }

                try
                {
                    jsonPath.Push("requests");

                    if(valueRequests.IsArray)
                    {
                        IList<JsonObject> array = valueRequests.ArrayObject;

                        // requestNr advances in the finally block for every array entry, object or
                        // not, so Ids keep array positions: [object, text, object] gives Ids 0 and
                        // 2.
                        short requestNr = 0;
                        gatherRunDetailsHelper.Requests = new List<GatherRequestDetailsHelper>(array.Count);

                        foreach(JsonObject childRequest in array)
                        {
                            // TestDomain is derived from Url and must be set before ProcessRequest
                            // calls IsThirdPartyRequest.
                            gatherRunDetailsHelper.TestDomain = UrlUtility.GetSecondLevelDomainFromHost(UrlUtility.GetHostFromUrl(Url));

                            try
                            {
                                jsonPath.Push(requestNr);

                                if(childRequest.IsDictionary)
                                {
                                    IDictionary<string, JsonObject> dictRequest = childRequest.DictionaryObject;
                                    ProcessRequest(requestNr, gatherRunDetailsHelper, dictRequest, jsonPath);
                                }
                            }
                            finally
                            {
                                jsonPath.Pop();
                                requestNr++;
                            }
                        }
                    }
                }
                finally
                {
                    jsonPath.Pop();
                }

                if(readerDictionary.TryGetValue("domains", out JsonObject valueDomains))
                {
                    try
                    {
                        jsonPath.Push("domains");

                        if(valueDomains.IsDictionary)
                        {
                            IDictionary<string, JsonObject> dictDomains = valueDomains.DictionaryObject;

                            // Only the number of domain keys is used.
                            foreach(string domain in dictDomains.Keys)
                            {
                                try
                                {
                                    jsonPath.Push(domain);
                                    ProcessDomain(gatherRunDetailsHelper, dictDomains[domain], jsonPath);
                                }
                                finally
                                {
                                    jsonPath.Pop();
                                }
                            }
                        }
                    }
                    finally
                    {
                        jsonPath.Pop();
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is wrapped with the path as it stands here; the finally blocks have
                // already popped, so this is the outer path, while an inner InvalidDataException
                // from ProcessRequest keeps the deeper one.
                throw new InvalidDataException($"Cannot compute additional metrics. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}", ex);
            }

            // Totals go into Metrics first, then the per-request records are built from the
            // helper's Requests list.
            PopulateRunMetrics(gatherRunDetailsHelper);
            PopulatePerRequestMetrics(gatherRunDetailsHelper.Requests);
        }

        /// <summary>
        /// Turns helper entries into request records and replaces ListRequests; with no requests or
        /// no product job instance it returns without touching ListRequests.
        /// </summary>
        private void PopulatePerRequestMetrics(List<GatherRequestDetailsHelper> requests)
        {
            if(0 == requests.SafeCount())
            {
                return;
            }

            if(null == FeederGlimpseProviderProductJob.Instance)
            {
                return;
            }

            List<WebPageTestRunDetailsRequestRecord> detailsRequests = new List<WebPageTestRunDetailsRequestRecord>(requests.Count);
            foreach(GatherRequestDetailsHelper requestHelper in requests)
            {
                // Third-party requests go in the external zone, all others in the own-network
                // zone.
                WebPageTestRunDetailsRequestRecord detailsRequest = new WebPageTestRunDetailsRequestRecord
                {
                    Id = requestHelper.Id,
                    UrlPath = requestHelper.UrlPath,
                    Host = requestHelper.Host,
                    IsSecure = requestHelper.IsSecure,
                    Type = requestHelper.RequestType,
                    ContentType = requestHelper.ContentType,
                    MainThreadExecution = requestHelper.MainThreadExecution,
                    TransferSize = requestHelper.TransferSize,
                    LongJsTasks = requestHelper.LongJsTasks,
                    TransferTime = requestHelper.TransferTime,
                    ZoneId = requestHelper.IsThirdParty ? (int)LocationZone.External : (int)LocationZone.OwnNetwork,
                    ResponseCode = requestHelper.ResponseCode,
                    ContentTypeMetrics = GetContentTypeMetrics(requestHelper)
                };

                // Only the first product returned for the host is used; an empty host gets no
                // provider.
                if(false == string.IsNullOrEmpty(detailsRequest.Host))
                {
                    ICollection<FeederGlimpseProviderProduct> products = FeederGlimpseProviderProductJob.Instance.LookupHosts(detailsRequest.Host);

                    if(null != products)
                    {
                        foreach(FeederGlimpseProviderProduct product in products)
                        {
                            detailsRequest.ProviderId = product.ProviderId;
                            detailsRequest.ProductId = product.Id;
                            detailsRequest.ProviderTypeId = product.ProviderTypeId;
                            break;
                        }
                    }
                }

                detailsRequests.Add(detailsRequest);
            }
            ListRequests = detailsRequests;
        }

        /// <summary>
        /// Packs the non-null per-type values into a byte-keyed map: keys 0 to 8 hold bytes and 9
        /// to 17 counts, each in the order image, script, html, css, xml, flash, media, other,
        /// font. An image request of 2048 bytes gives {0: 2048, 9: 1}.
        /// </summary>
        private IDictionary<byte, int> GetContentTypeMetrics(GatherRequestDetailsHelper requestHelper)
        {
            IDictionary<byte, int> contentTypeMetrics = new Dictionary<byte, int>(2);

            if(null != requestHelper.ContentTypeBytesImage)
            {
                contentTypeMetrics[0] = (int)requestHelper.ContentTypeBytesImage;
            }
            if(null != requestHelper.ContentTypeBytesScript)
            {
                contentTypeMetrics[1] = (int)requestHelper.ContentTypeBytesScript;
            }
            if(null != requestHelper.ContentTypeBytesHtml)
            {
                contentTypeMetrics[2] = (int)requestHelper.ContentTypeBytesHtml;
            }
            if(null != requestHelper.ContentTypeBytesCss)
            {
                contentTypeMetrics[3] = (int)requestHelper.ContentTypeBytesCss;
            }
            if(null != requestHelper.ContentTypeBytesXml)
            {
                contentTypeMetrics[4] = (int)requestHelper.ContentTypeBytesXml;
            }
            if(null != requestHelper.ContentTypeBytesFlash)
            {
                contentTypeMetrics[5] = (int)requestHelper.ContentTypeBytesFlash;
            }
            if(null != requestHelper.ContentTypeBytesMedia)
            {
                contentTypeMetrics[6] = (int)requestHelper.ContentTypeBytesMedia;
            }
            if(null != requestHelper.ContentTypeBytesOther)
            {
                contentTypeMetrics[7] = (int)requestHelper.ContentTypeBytesOther;
            }
            if(null != requestHelper.ContentTypeBytesFont)
            {
                contentTypeMetrics[8] = (int)requestHelper.ContentTypeBytesFont;
            }

            if(null != requestHelper.ContentTypesImage)
            {
                contentTypeMetrics[9] = (int)requestHelper.ContentTypesImage;
            }
            if(null != requestHelper.ContentTypesScript)
            {
                contentTypeMetrics[10] = (int)requestHelper.ContentTypesScript;
            }
            if(null != requestHelper.ContentTypesHtml)
            {
                contentTypeMetrics[11] = (int)requestHelper.ContentTypesHtml;
            }
            if(null != requestHelper.ContentTypesCss)
            {
                contentTypeMetrics[12] = (int)requestHelper.ContentTypesCss;
            }
            if(null != requestHelper.ContentTypesXml)
            {
                contentTypeMetrics[13] = (int)requestHelper.ContentTypesXml;
            }
            if(null != requestHelper.ContentTypesFlash)
            {
                contentTypeMetrics[14] = (int)requestHelper.ContentTypesFlash;
            }
            if(null != requestHelper.ContentTypesMedia)
            {
                contentTypeMetrics[15] = (int)requestHelper.ContentTypesMedia;
            }
            if(null != requestHelper.ContentTypesOther)
            {
                contentTypeMetrics[16] = (int)requestHelper.ContentTypesOther;
            }
            if(null != requestHelper.ContentTypesFont)
            {
                contentTypeMetrics[17] = (int)requestHelper.ContentTypesFont;
            }

            return contentTypeMetrics;
        }

        /// <summary>
        /// Copies the run totals into their "d." names; receive time comes from TotalDownloadTime,
        /// external hosts from the domain count and file size from TotalTestUrlResponseBytes.
        /// Existing values under these names are overwritten.
        /// </summary>
        private void PopulateRunMetrics(GatherRunDetailsHelper helper)
        {
            Metrics[MetricNameRedirectCount] = helper.TotalRedirectCount;
            Metrics[MetricNameConnectTime] = helper.TotalConnectTime;
            Metrics[MetricNameWaitTime] = helper.TotalWaitTime;
            Metrics[MetricNameReceiveTime] = helper.TotalDownloadTime;
            Metrics[MetricNameDnsTime] = helper.TotalDnsTime;
            Metrics[MetricNameTotalLoadTimePage] = helper.TotalLoadTimePage;
            Metrics[MetricNameTotalLoadTime] = helper.TotalLoadTime;
            Metrics[MetricNameExternalHosts] = helper.UniqueDomainsFound;

            Metrics[MetricNameContentTypeTimeImage] = helper.TotalTimeContentTypeImage;
            Metrics[MetricNameContentTypeTimeScript] = helper.TotalTimeContentTypeScript;
            Metrics[MetricNameContentTypeTimeHtml] = helper.TotalTimeContentTypeHtml;
            Metrics[MetricNameContentTypeTimeCss] = helper.TotalTimeContentTypeCss;
            Metrics[MetricNameContentTypeTimeXml] = helper.TotalTimeContentTypeXml;
            Metrics[MetricNameContentTypeTimeFlash] = helper.TotalTimeContentTypeFlash;
            Metrics[MetricNameContentTypeTimeMedia] = helper.TotalTimeContentTypeMedia;
            Metrics[MetricNameContentTypeTimeFont] = helper.TotalTimeContentTypeFont;
            Metrics[MetricNameContentTypeTimeOther] = helper.TotalTimeContentTypeOther;

            Metrics[MetricNameContentTypeBytesImage] = helper.TotalBytesContentTypeImage;
            Metrics[MetricNameContentTypeBytesScript] = helper.TotalBytesContentTypeScript;
            Metrics[MetricNameContentTypeBytesHtml] = helper.TotalBytesContentTypeHtml;
            Metrics[MetricNameContentTypeBytesCss] = helper.TotalBytesContentTypeCss;
            Metrics[MetricNameContentTypeBytesXml] = helper.TotalBytesContentTypeXml;
            Metrics[MetricNameContentTypeBytesFlash] = helper.TotalBytesContentTypeFlash;
            Metrics[MetricNameContentTypeBytesMedia] = helper.TotalBytesContentTypeMedia;
            Metrics[MetricNameContentTypeBytesFont] = helper.TotalBytesContentTypeFont;
            Metrics[MetricNameContentTypeBytesOther] = helper.TotalBytesContentTypeOther;

            Metrics[MetricNameContentTypeCountImage] = helper.TotalCountContentTypeImage;
            Metrics[MetricNameContentTypeCountScript] = helper.TotalCountContentTypeScript;
            Metrics[MetricNameContentTypeCountHtml] = helper.TotalCountContentTypeHtml;
            Metrics[MetricNameContentTypeCountCss] = helper.TotalCountContentTypeCss;
            Metrics[MetricNameContentTypeCountXml] = helper.TotalCountContentTypeXml;
            Metrics[MetricNameContentTypeCountFlash] = helper.TotalCountContentTypeFlash;
            Metrics[MetricNameContentTypeCountMedia] = helper.TotalCountContentTypeMedia;
            Metrics[MetricNameContentTypeCountFont] = helper.TotalCountContentTypeFont;
            Metrics[MetricNameContentTypeCountOther] = helper.TotalCountContentTypeOther;

            Metrics[MetricNameFileSize] = helper.TotalTestUrlResponseBytes;

            // Throughput is integer bytes per millisecond of wait plus download: 50000 bytes over
            // 100 + 150 ms gives 200; zero time gives 0 instead of dividing by zero.
            int totalRequestDownloadTime = helper.TotalWaitTime + helper.TotalDownloadTime;
            Metrics[MetricNameThroughput] = totalRequestDownloadTime > 0
                ? helper.TotalTestUrlResponseBytes / totalRequestDownloadTime
                : 0;
        }

        /// <summary>
        /// Each entry must be an array whose first two items are integers, start then end. Every
        /// such entry counts, but only a positive end minus start adds to the total and longest
        /// times: [1000, 1250] adds 250, [500, 500] adds only to the count.
        /// </summary>
        private void ProcessLongTasks(GatherRunDetailsHelper helper, IList<JsonObject> arrayLongTasks, Stack<object> jsonPath)
        {
            if(null == arrayLongTasks)
            {
                return;
            }

            foreach(JsonObject childLongTask in arrayLongTasks)
            {
                if(childLongTask.IsArray)
                {
                    IList<JsonObject> childLongTaskArray = childLongTask.ArrayObject;

                    if(2 <= childLongTaskArray.Count && childLongTaskArray[0].IsInteger && childLongTaskArray[1].IsInteger)
                    {
                        helper.LongJsTaskCount++;
                        long start = childLongTaskArray[0].IntegerObject;
                        int duration = (int)(childLongTaskArray[1].IntegerObject - start);

                        if(0 < duration)
                        {
                            helper.LongJsTaskTime += duration;
                            helper.LongestJsTaskTime = Math.Max(duration, helper.LongestJsTaskTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts one domain; the domain's content is not read.
        /// </summary>
        private void ProcessDomain(GatherRunDetailsHelper helper, JsonObject domainRoot, Stack<object> jsonPath)
        {
            helper.UniqueDomainsFound++;
        }

        /// <summary>
        /// Returns the value under key when it exists, is an integer token and passes selector,
        /// calling onSelect in that case; otherwise null, so callers add 0 through ??. A float
        /// token is never selected.
        /// </summary>
        private int? FetchValue(IDictionary<string, JsonObject> dict, string key, Func<int, bool> selector, Action onSelect = null)
        {
            int? fetchedValue = null;

            if(dict.TryGetValue(key, out JsonObject child) && child.IsInteger)
            {
                // IntegerObject is narrowed to int before the selector sees it.
                int selectedValue = (int)child.IntegerObject;

                if(selector(selectedValue))
                {
                    fetchedValue = selectedValue;

                    onSelect?.Invoke();
                }
            }

            return fetchedValue;
        }

        /// <summary>
        /// Collects one raw request into a new GatherRequestDetailsHelper and into the run totals.
        /// Entries without full_url are skipped; every failure, such as a missing host key, is
        /// rethrown as InvalidDataException with the request's path.
        /// </summary>
        private void ProcessRequest(short requestNr, GatherRunDetailsHelper helper, IDictionary<string, JsonObject> requestDict, Stack<object> jsonPath)
        {
            if(requestDict.TryGetValue("full_url", out JsonObject valueTemp))
            {
                try
                {
                    // The helper is added to the list before its fields are filled.
                    GatherRequestDetailsHelper requestHelper = new GatherRequestDetailsHelper() { Id = requestNr };
                    helper.Requests.Add(requestHelper);

                    string fullUrl = valueTemp.StringObject;
                    // Only an exact match with the record Url marks the test URL request, which
                    // gates the page-level timings and the address.
                    bool isTestUrl = IsTestUrl(fullUrl);

                    _ = requestDict.TryGetValue("host", out valueTemp);
                    string requestHost = valueTemp.StringObject;
                    requestHelper.Host = requestHost;
                    // The test URL request is never third party.
                    requestHelper.IsThirdParty = !isTestUrl && IsThirdPartyRequest(requestHost, helper.TestDomain);

                    _ = requestDict.TryGetValue("responseCode", out valueTemp);
                    // A missing responseCode counts as 200.
                    requestHelper.ResponseCode = (short)(valueTemp?.IntegerObject ?? 200);

                    _ = requestDict.TryGetValue("url", out valueTemp);
                    // A null result from PrepareUrlForHash becomes an empty string, so UrlPath is
                    // never null and GetRequestFileExtension then returns null.
                    requestHelper.UrlPath = GlimpseMatchDataFlyweight.PrepareUrlForHash(valueTemp?.StringObject, 1000, false, null, false) ?? string.Empty;

                    _ = requestDict.TryGetValue("is_secure", out valueTemp);

                    // A missing is_secure counts as secure; otherwise any positive value does.
                    requestHelper.IsSecure = null == valueTemp || 0 < valueTemp.IntegerObject;
                    WebPageTestRunDetailsRequestRecord.RequestType requestType = WebPageTestRunDetailsRequestRecord.RequestType.Other;
                    // Unknown request_type names fall back to Other.
                    if(requestDict.TryGetValue("request_type", out valueTemp) && valueTemp.IsString)
                    {
                        requestType = Enum.TryParse(valueTemp.StringObject, out WebPageTestRunDetailsRequestRecord.RequestType parsedType)
                            ? parsedType
                            : WebPageTestRunDetailsRequestRecord.RequestType.Other;
                    }
                    requestHelper.RequestType = requestType;

                    bool isRedirect = false;
                    // A 301, 302, 303 or 307 response adds one redirect and sets isRedirect
                    // through the callback, which ProcessRequestHeaders needs.
                    helper.TotalRedirectCount += (short)(FetchValue(requestDict, "responseCode", code => IsRedirectCode(code), () =>
                    {
                        isRedirect = true;
                    }) is null ? 0 : 1);
                    // Negative timings are skipped; all_ms feeds the page total only for the test
                    // URL but the run total for every request, so all_ms 120 on another request
                    // adds 120 to TotalLoadTime only.
                    helper.TotalLoadTimePage += FetchValue(requestDict, "all_ms", ms => isTestUrl && ms >= 0) ?? 0;
                    helper.TotalLoadTime += FetchValue(requestDict, "all_ms", ms => ms >= 0) ?? 0;
                    helper.TotalDnsTime += FetchValue(requestDict, "dns_ms", ms => isTestUrl && ms >= 0) ?? 0;
                    helper.TotalConnectTime += FetchValue(requestDict, "connect_ms", ms => isTestUrl && ms >= 0) ?? 0;
                    helper.TotalWaitTime += FetchValue(requestDict, "ttfb_ms", ms => isTestUrl && ms >= 0) ?? 0;
                    helper.TotalDownloadTime += FetchValue(requestDict, "download_ms", ms => isTestUrl && ms >= 0) ?? 0;

                    // The last test URL request with a parsable ip_addr sets Address.
                    if(isTestUrl && requestDict.TryGetValue("ip_addr", out valueTemp) && valueTemp.IsString && IPAddressStruct.TryParse(valueTemp.StringObject, out IPAddressStruct ip))
                    {
                        Address = ip;
                    }

                    // Type keeps the raw request_type text, while RequestType above holds the
                    // parsed enum.
                    if(requestDict.TryGetValue("request_type", out valueTemp) && valueTemp.IsString)
                    {
                        requestHelper.Type = valueTemp.StringObject;
                    }

                    // Per-request values accept any integer, negatives included, and also feed the
                    // unfiltered download totals.
                    requestHelper.TransferTime = FetchValue(requestDict, "download_ms", _ => true);

                    if(requestHelper.TransferTime != null)
                    {
                        helper.TotalRequestDownloadTimeMs += requestHelper.TransferTime.Value;
                    }

                    // bytesIn likewise becomes TransferSize and adds to the unfiltered byte total.
                    requestHelper.TransferSize = FetchValue(requestDict, "bytesIn", _ => true);

                    if(requestHelper.TransferSize != null)
                    {
                        helper.TotalRequestDownloadBytes += requestHelper.TransferSize.Value;
                    }

                    if(requestDict.TryGetValue("blockingTime", out valueTemp))
                    {
                        // blockingTime may be an integer or a float (truncated); other tokens give
                        // null.
                        requestHelper.LongJsTasks = valueTemp.IsInteger ? (int)valueTemp.IntegerObject : (valueTemp.IsFloat ? (int)valueTemp.FloatObject : null);
                    }

                    // cpuTime becomes MainThreadExecution.
                    requestHelper.MainThreadExecution = FetchValue(requestDict, "cpuTime", _ => true);

                    // Process Headers
                    if(requestDict.TryGetValue("headers", out valueTemp) && valueTemp.IsDictionary && 2 <= valueTemp.DictionaryObject.Count)
                    {
                        // Headers are processed only when the headers object has at least two
                        // entries; without them the request gets no content type bucket.
                        try
                        {
                            jsonPath.Push("headers");
                            ProcessHeaders(helper, requestHelper, valueTemp, jsonPath, isTestUrl, isRedirect, out bool isRedirectFromTestUrl);

                            if(isTestUrl || isRedirectFromTestUrl)
                            {
                                // Adds TotalRequestDownloadBytes, the running bytesIn sum over all
                                // requests handled so far, when this is the test URL request or a
                                // redirect referred from it.
                                helper.TotalTestUrlResponseBytes += helper.TotalRequestDownloadBytes;
                            }
                        }
                        finally
                        {
                            jsonPath.Pop();
                        }
                    }
                }
                catch(Exception ex)
                {
                    throw new InvalidDataException($"Cannot process request. Path = {WebPageTestRunDetailsContainer.ToJsonPathDotNotation(jsonPath)}", ex);
                }
            }
        }

        /// <summary>
        /// Request headers run first and decide isRedirectFromTestUrl; response headers then
        /// classify the content type.
        /// </summary>
        private void ProcessHeaders(GatherRunDetailsHelper helper, GatherRequestDetailsHelper requestHelper,
            JsonObject headersRoot, Stack<object> jsonPath, bool isTestUrl, bool isRedirect,
            out bool isRedirectFromTestUrl)
        {
            isRedirectFromTestUrl = false;
            // Headers: Request
            if(headersRoot.DictionaryObject.TryGetValue("request", out JsonObject valueHeaderRequest) && valueHeaderRequest.IsArray)
            {
                // Request headers must be an array; otherwise isRedirectFromTestUrl stays false.
                ProcessRequestHeaders(helper, valueHeaderRequest.ArrayObject, jsonPath, isTestUrl, isRedirect, out isRedirectFromTestUrl);
            }

            // Headers: Response
            if(headersRoot.DictionaryObject.TryGetValue("response", out JsonObject valueHeaderResponse) && valueHeaderResponse.IsArray)
            {
                ProcessResponseHeaders(helper, requestHelper, valueHeaderResponse.ArrayObject, jsonPath, isTestUrl, isRedirect);
            }
        }

        /// <summary>
        /// Only for redirects: the first referer header decides, and isRedirectFromTestUrl is true
        /// when its value equals the record Url exactly.
        /// </summary>
        private void ProcessRequestHeaders(GatherRunDetailsHelper helper, IList<JsonObject> requestHeaders, Stack<object> jsonPath, bool isTestUrl, bool isRedirect,
            out bool isRedirectFromTestUrl)
        {
            isRedirectFromTestUrl = false;

            if(isRedirect)
            {
                foreach(JsonObject requestHeader in requestHeaders)
                {
                    if(requestHeader.IsString
                       && TryGetHeaderValue(requestHeader.StringObject, "referer:", out string refererValue)
                    )
                    {
                        if(!IsTestUrl(refererValue)) break;

                        isRedirectFromTestUrl = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each content-type header classifies the request and adds its transfer time, bytes and
        /// one count to the matching bucket, so a request with two such headers is counted twice.
        /// Missing time or size counts as 0 in the totals.
        /// </summary>
        private void ProcessResponseHeaders(GatherRunDetailsHelper helper, GatherRequestDetailsHelper requestHelper,
            IList<JsonObject> responses, Stack<object> jsonPath, bool isTestUrl, bool isRedirect)
        {
            // The extension is computed once per request for GetContentType's fallback.
            string fileExtension = GetRequestFileExtension(requestHelper.UrlPath);
            foreach(JsonObject responseHeader in responses)
            {
                if(responseHeader.IsString
                   && TryGetHeaderValue(responseHeader.StringObject, "content-type:", out string contentTypeValue)
                )
                {
                    AvailableTagType contentType = GetContentType(contentTypeValue, fileExtension);
                    requestHelper.ContentType = contentType;

                    int transferTime = requestHelper.TransferTime ?? 0;
                    int transferSize = requestHelper.TransferSize ?? 0;
                    switch(contentType)
                    {
                        case AvailableTagType.Image:
                            helper.TotalTimeContentTypeImage += transferTime;
                            helper.TotalBytesContentTypeImage += transferSize;
                            helper.TotalCountContentTypeImage++;
                            // The per-request bytes value keeps TransferSize as is, null included.
                            requestHelper.ContentTypeBytesImage = requestHelper.TransferSize;
                            requestHelper.ContentTypesImage = (requestHelper.ContentTypesImage ?? 0) + 1;
                            break;

                        case AvailableTagType.Script:
                            helper.TotalTimeContentTypeScript += transferTime;
                            helper.TotalBytesContentTypeScript += transferSize;
                            helper.TotalCountContentTypeScript++;
                            requestHelper.ContentTypeBytesScript = requestHelper.TransferSize;
                            requestHelper.ContentTypesScript = (requestHelper.ContentTypesScript ?? 0) + 1;
                            break;

                        case AvailableTagType.Html:
                            helper.TotalTimeContentTypeHtml += transferTime;
                            helper.TotalBytesContentTypeHtml += transferSize;
                            helper.TotalCountContentTypeHtml++;
                            requestHelper.ContentTypeBytesHtml = requestHelper.TransferSize;
                            requestHelper.ContentTypesHtml = (requestHelper.ContentTypesHtml ?? 0) + 1;
                            break;

                        case AvailableTagType.Xml:
                            helper.TotalTimeContentTypeXml += transferTime;
                            helper.TotalBytesContentTypeXml += transferSize;
                            helper.TotalCountContentTypeXml++;
                            requestHelper.ContentTypeBytesXml = requestHelper.TransferSize;
                            requestHelper.ContentTypesXml = (requestHelper.ContentTypesXml ?? 0) + 1;
                            break;

                        case AvailableTagType.StyleSheet:
                            helper.TotalTimeContentTypeCss += transferTime;
                            helper.TotalBytesContentTypeCss += transferSize;
                            helper.TotalCountContentTypeCss++;
                            requestHelper.ContentTypeBytesCss = requestHelper.TransferSize;
                            requestHelper.ContentTypesCss = (requestHelper.ContentTypesCss ?? 0) + 1;
                            break;

                        case AvailableTagType.Font:
                            helper.TotalTimeContentTypeFont += transferTime;
                            helper.TotalBytesContentTypeFont += transferSize;
                            helper.TotalCountContentTypeFont++;
                            requestHelper.ContentTypeBytesFont = requestHelper.TransferSize;
                            requestHelper.ContentTypesFont = (requestHelper.ContentTypesFont ?? 0) + 1;
                            break;

                        case AvailableTagType.Object:
                            helper.TotalTimeContentTypeFlash += transferTime;
                            helper.TotalBytesContentTypeFlash += transferSize;
                            helper.TotalCountContentTypeFlash++;
                            requestHelper.ContentTypeBytesFlash = requestHelper.TransferSize;
                            requestHelper.ContentTypesFlash = (requestHelper.ContentTypesFlash ?? 0) + 1;
                            break;

                        case AvailableTagType.Media:
                            helper.TotalTimeContentTypeMedia += transferTime;
                            helper.TotalBytesContentTypeMedia += transferSize;
                            helper.TotalCountContentTypeMedia++;
                            requestHelper.ContentTypeBytesMedia = requestHelper.TransferSize;
                            requestHelper.ContentTypesMedia = (requestHelper.ContentTypesMedia ?? 0) + 1;
                            break;

                        // Resource, returned for an empty content type, and any unmatched type
                        // land in Other.
                        default:
                            helper.TotalTimeContentTypeOther += transferTime;
                            helper.TotalBytesContentTypeOther += transferSize;
                            helper.TotalCountContentTypeOther++;
                            requestHelper.ContentTypeBytesOther = requestHelper.TransferSize;
                            requestHelper.ContentTypesOther = (requestHelper.ContentTypesOther ?? 0) + 1;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Classifies by MIME type first, dropping parameters and ignoring case and surrounding
        /// spaces, then by URL extension: "Text/HTML; charset=utf-8" gives Html, and
        /// "application/octet-stream" on a path ending in ".woff2" gives Font. An empty MIME type
        /// returns Resource without looking at the extension.
        /// </summary>
        private AvailableTagType GetContentType(string mimeType, string urlExtension)
        {
            AvailableTagType contentType = AvailableTagType.Resource;

            if(string.IsNullOrEmpty(mimeType))
                return contentType;

            // Only the part before the first ';' is kept.
            int splitIndex = mimeType.IndexOf(";");
            if(splitIndex != -1)
            {
                mimeType = mimeType.Substring(0, splitIndex);
            }

            mimeType = mimeType.Trim().ToLower();
            // Tests run in order and the first match wins, so a MIME type containing "font"
            // becomes Font only when no earlier test matched.
            if(mimeType.Contains("javascript") || mimeType.Contains("ecmascript") || mimeType.StartsWith("text/js"))
            {
                contentType = AvailableTagType.Script;
            }
            else if(mimeType.StartsWith("text/css"))
            {
                contentType = AvailableTagType.StyleSheet;
            }
            else if(mimeType.StartsWith("text/html"))
            {
                contentType = AvailableTagType.Html;
            }
            else if(mimeType.StartsWith("text/xml"))
            {
                contentType = AvailableTagType.Xml;
            }
            else if(mimeType.StartsWith("image/"))
            {
                contentType = AvailableTagType.Image;
            }
            else if(mimeType.StartsWith("video/"))
            {
                contentType = AvailableTagType.Media;
            }
            else if(mimeType == "application/x-shockwave-flash")
            {
                contentType = AvailableTagType.Object;
            }
            else if(mimeType.Contains("font"))
            {
                contentType = AvailableTagType.Font;
            }
            else if(false == string.IsNullOrEmpty(urlExtension))
            {
                // Extension fallback runs only when the MIME type matched nothing; unknown
                // extensions keep Resource.
                switch(urlExtension)
                {
                    case "js":
                        contentType = AvailableTagType.Script;
                        break;

                    case "css":
                        contentType = AvailableTagType.StyleSheet;
                        break;

                    case "htm":
                    case "html":
                        contentType = AvailableTagType.Html;
                        break;

                    case "png":
                    case "gif":
                    case "jpg":
                    case "avif":
                    case "jxl":
                        contentType = AvailableTagType.Image;
                        break;

                    case "swf":
                        contentType = AvailableTagType.Object;
                        break;

                    case "xml":
                        contentType = AvailableTagType.Xml;
                        break;

                    case "eot":
                    case "ttf":
                    case "woff":
                    case "woff2":
                    case "otf":
                        contentType = AvailableTagType.Font;
                        break;

                    case "mp4":
                    case "f4v":
                    case "flv":
                        contentType = AvailableTagType.Media;
                        break;
                }
            }

            return contentType;
        }

        /// <summary>
        /// Lower-cased text after the last dot, so "/img/Logo.PNG" gives "png"; no dot, or a dot at
        /// index 0, gives null.
        /// </summary>
        private string GetRequestFileExtension(string urlPath)
        {
            int requestExtensionSeparatorIndex = urlPath?.LastIndexOf(FileExtensionSeparator) ?? -1;
            return requestExtensionSeparatorIndex <= 0
                ? null
                : urlPath
                    .Substring(requestExtensionSeparatorIndex + 1)
                    .ToLower();
        }

        /// <summary>
        /// Exact, case-sensitive comparison with Url; Url must not be null.
        /// </summary>
        private bool IsTestUrl(string requestUrl)
        {
            return Url.Equals(requestUrl);
        }

        /// <summary>
        /// Third party when the request host's second-level domain differs from the test domain; an
        /// empty host or test domain counts as first party.
        /// </summary>
        private bool IsThirdPartyRequest(string requestHost, string testDomain)
        {
            bool isThirdParty = false;

            if(string.IsNullOrEmpty(testDomain) || string.IsNullOrEmpty(requestHost) || IsTestUrl(requestHost)) return isThirdParty;

            // CompareTo is culture-sensitive; any nonzero result marks the request as third party.
            if(null != requestHost)
                isThirdParty = testDomain.CompareTo(UrlUtility.GetSecondLevelDomainFromHost(requestHost)) != 0;

            return isThirdParty;
        }

        /// <summary>
        /// Only 301, 302, 303 and 307 count; 308 and other 3xx codes do not.
        /// </summary>
        private bool IsRedirectCode(long responseCode)
        {
            if(301 == responseCode || 302 == responseCode || 303 == responseCode || 307 == responseCode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive prefix match; the value starts one character after the prefix, skipping
        /// the separator, so "Content-Type: text/css" with "content-type:" gives "text/css". The
        /// entry must be longer than the prefix.
        /// </summary>
        private bool TryGetHeaderValue(string headerEntry, string headerPrefix, out string headerValue)
        {
            headerValue = null;

            if(string.IsNullOrEmpty(headerEntry)
                || false == headerEntry.StartsWith(headerPrefix, true, CultureInfo.InvariantCulture)
                || headerPrefix.Length >= headerEntry.Length
            )
            {
                return false;
            }

            headerValue = headerEntry.Substring(headerPrefix.Length + 1);
            return true;
        }
        #endregion Additional Metrics

        /// <summary>
        /// Forwards PrepareForCache to every request record; does nothing when there are none.
        /// </summary>
        internal void PrepareForCache()
        {
            if(null == ListRequests)
            {
                return;
            }

            foreach(WebPageTestRunDetailsRequestRecord request in ListRequests)
            {
                request.PrepareForCache();
            }
        }
    }
}
