#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Common.Job;
using MivoRia.Hawk.Common.BackEndDataObjects.PartitionReport;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract((ushort) DataContractIdSN.ResultsBaseSN)]
    [DataContract]
    [KnownType(typeof (SyntheticNodeTestResultsData))]
    [KnownType(typeof (SyntheticNodeEmulatedTestResultsData))]
    [KnownType(typeof (SyntheticNodeSingleObjectTestResultsData))]
    public abstract class
        BaseSyntheticNodeTestResultsData : PrimaryBaseSyntheticNodeTestResultsData,
                                           IEquatable<BaseSyntheticNodeTestResultsData>, ITestResultsWaterfallData,
                                           ICustomDebugOnErrorTestResultsData, ITestResultsData
    {
        #region BaseSN

        /// <summary><see cref="VersionBaseSN" />.</summary>
        private byte _versionBaseSN = CurrentVersionValueBaseSN;

        /// <summary><see cref="ClassName" />.</summary>
        public const string ClassName = "BaseSyntheticNodeTestResultsData";

        /// <summary>The current version value.</summary>
        public const byte CurrentVersionValueBaseSN = 0x1;

        /// <summary>The randomize version key prefix.</summary>
        public const string RandomizeVersionBaseSNKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersionBaseSN = new RandomizeParameter(
            RandomizeVersionBaseSNKey, CurrentVersionValueBaseSN);

        /// <summary>The randomize DNS trace key.</summary>
        public const string RandomizeDnsTraceKey = ClassName + ".DnsTrace";
        private static readonly RandomizeParameter RandomizeDnsTrace = new RandomizeParameter(RandomizeDnsTraceKey,
                                                                                              0, 0, 0, 0,
                                                                                              1);

        /// <summary>The randomize ping key.</summary>
        public const string RandomizePingKey = ClassName + ".Ping";
        private static readonly RandomizeParameter RandomizePing = new RandomizeParameter(RandomizePingKey, 0,
                                                                                          0, 0, 0, 1);

        /// <summary>The randomize trace route key.</summary>
        public const string RandomizeTraceRouteKey = ClassName + ".TraceRoute";
        private static readonly RandomizeParameter RandomizeTraceRoute = new RandomizeParameter(RandomizeTraceRouteKey,
                                                                                                0, 0, 0,
                                                                                                0, 1);

        private const string JsonKeyVersionValueBaseSN = "V";
        private const string JsonKeyDnsTraceData = "D";
        private const string JsonKeyPageMetric = "PM";
        private const string JsonKeyPing = "P";
        private const string JsonKeyTraceRoute = "T";

        private const byte ByteKeyVersionValueBaseSN = 0x0;
        private const byte ByteKeyDnsTraceData = 0x1;
        private const byte ByteKeyPageMetric = 0x2;
        private const byte ByteKeyPing = 0x3;
        private const byte ByteKeyTraceRoute = 0x4;

        /// <summary>The file's version as defined in the assembly using AssemblyFileVersion.</summary>
        [CPMember(ByteKeyVersionValueBaseSN, JsonKey = JsonKeyVersionValueBaseSN, CurrentVersion = CurrentVersionValueBaseSN)]
        public byte VersionBaseSN
        {
            get { return _versionBaseSN; }
            // Incoming versions are checked against the current version when read. The unit-test
            // setter below skips this check.
            set { _versionBaseSN = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueBaseSN); }
        }

        /// <summary>The file's version as defined in the assembly using AssemblyFileVersion.</summary>
        public byte VersionBaseSNForUnitTest
        {
            get { return _versionBaseSN; }
            set { _versionBaseSN = value; }
        }

        /// <summary><see cref="SyntheticNodeWaterfallMetric" />.</summary>
        private SyntheticNodeWaterfallMetric _pageMetric = new SyntheticNodeWaterfallMetric();

        /// <summary>The markers. <see cref="DnsTrace" />.</summary>
        private DnsTraceData _dnsTraceData;

        /// <summary>The marker. <see cref="Ping" />.</summary>
        private PingData _pingData;

        /// <summary>The traceroute data.</summary>
        private TraceRouteData _traceRouteData;

        /// <summary>The DNS lookup trace data.</summary>
        [CPMember(ByteKeyDnsTraceData, JsonKey = JsonKeyDnsTraceData)]
        [DataMember]
        public DnsTraceData DnsTrace
        {
            get { return _dnsTraceData; }
            set { _dnsTraceData = value; }
        }

        /// <summary>
        /// Flag indicating whether DnsTrace data is from the first child object.
        /// </summary>
        public bool IsDnsTraceFromFirstChild
        {
            get
            {
                // The trace is taken to come from a child object when its host differs from the
                // page host, compared without regard to case. A null trace is reported as false.
                bool result = _dnsTraceData != null &&
                              !String.Equals(PageMetric.UrlCompactObject.Host, _dnsTraceData.Host,
                                             StringComparison.OrdinalIgnoreCase);
                return result;
            }
        }

        /// <summary>
        /// Flag indicating whether TraceRoute data is from the first child object.
        /// </summary>
        public bool IsTraceRouteFromFirstChild
        {
            get
            {
                bool result = _traceRouteData != null &&
                              !String.Equals(PageMetric.UrlCompactObject.Host, _traceRouteData.Host,
                                             StringComparison.OrdinalIgnoreCase);
                return result;
            }
        }

        /// <summary>
        /// The entire <b>metric</b> page element load time.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        [DataMember]
        public int PageElementsLoadTimeMSec
        {
            get { return ResponseTimeMSecPageElementsLoad; }
            // The setter does nothing. This value is always calculated and exists only so the
            // member can be serialized.
            set { }
        }

        /// <summary>The page and all sub-object data.</summary>
        [CPMember(ByteKeyPageMetric, JsonKey = JsonKeyPageMetric)]
        [DataMember]
        public SyntheticNodeWaterfallMetric PageMetric
        {
            get { return _pageMetric; }
            set
            {
                // A null value is ignored, so _pageMetric is never null and the getters below can
                // use it without checking.
                if (value != null)
                {
                    _pageMetric = value;
                }
            }
        }

        /// <summary>Data for the ping path.</summary>
        [CPMember(ByteKeyPing, JsonKey = JsonKeyPing)]
        [DataMember]
        public PingData Ping
        {
            get { return _pingData; }
            set { _pingData = value; }
        }

        /// <summary>Data for the TraceRoute path.</summary>
        [CPMember(ByteKeyTraceRoute, JsonKey = JsonKeyTraceRoute)]
        [DataMember]
        public TraceRouteData TraceRoute
        {
            get { return _traceRouteData; }
            set { _traceRouteData = value; }
        }

        public override bool HasError
        {
            get { return _pageMetric.IsErrorAny; }
        }
        #endregion

        /// <summary>
        /// The IP address of the page metric.
        /// </summary>
        public override IPAddress Address
        {
            get { return _pageMetric.Address; }
        }

        /// <summary>
        /// Last IP address is known for debug on error disposition.
        /// </summary>
        public override IPAddress AddressForDebugOnError
        {
            get { return _pageMetric.MetricForDebugOnErrorConnection.Address; }
        }

        /// <summary>
        /// Total bytes for the HTTP content including headers.
        /// </summary>
        public override long? ByteLengthContent
        {
            get
            {
                // Byte counts are null when the page did not fully load or was served from cache,
                // because those numbers would not describe a real full download.
                long? result = (!_pageMetric.IsLoadedFull || _pageMetric.IsCached
                                    ? (long?) null
                                    : _pageMetric.GetContentBytes());
                return result;
            }
        }

        /// <summary>
        /// Total byte length.
        /// If the page or object is not loaded, then returns null.
        /// </summary>
        public override long? ByteLengthPage
        {
            get
            {
                long? result = (!_pageMetric.IsLoadedFull || _pageMetric.IsCached
                                    ? (long?) null
                                    : _pageMetric.GetTotalBytes());
                return result;
            }
        }

        /// <summary>
        /// Same as <see cref="ByteLengthPage" />
        /// but does not validate load state.
        /// </summary>
        public override long ByteLengthPageWithoutLoadCheck
        {
            get { return _pageMetric.GetTotalBytes(); }
        }

        /// <summary>
        /// Byte length for response content.
        /// </summary>
        public override long? ByteLengthPageResponseContent
        {
            get
            {
                long? result = (!_pageMetric.IsLoadedFull || _pageMetric.IsCached
                                    ? (long?) null
                                    : _pageMetric.GetContentBytes());
                return result;
            }
        }

        /// <summary>
        /// Same as <see cref="ByteLengthPageResponseContent" />
        /// but does not validate load state.
        /// </summary>
        public override long ByteLengthPageResponseContentWithoutLoadCheck
        {
            get { return _pageMetric.GetContentBytes(); }
        }

        /// <summary>
        /// Byte length for HTTP response headers.
        /// </summary>
        public override int? ByteLengthPageResponseHeaders
        {
            get
            {
                int? result = (!_pageMetric.IsLoadedFull || _pageMetric.IsCached
                                   ? (int?) null
                                   : _pageMetric.GetHeaderBytes());
                return result;
            }
        }

        /// <summary>
        /// Same as <see cref="ByteLengthPageResponseHeaders" />
        /// but does not validate load state.
        /// </summary>
        public override int ByteLengthPageResponseHeadersWithoutLoadCheck
        {
            get { return _pageMetric.GetHeaderBytes(); }
        }

        /// <summary>
        /// Content data from HTTP response.
        /// </summary>
        public override object ContentData
        {
            get { return _pageMetric.GetFinalMetric().HttpResponseContent; }
        }

        /// <summary>
        /// Content data from HTTP response.
        /// </summary>
        public override byte[] ContentDataBinary
        {
            get { return _pageMetric.GetFinalMetric().HttpResponseContentBinary; }
        }

        /// <summary>
        /// Total number of connections.
        /// </summary>
        public virtual int CountConnections
        {
            get
            {
                var listConnections = new Dictionary<short, bool>();

                // Connections are counted by their distinct index, so requests that share a
                // connection are counted once.
                _pageMetric.PopulateConnectionIndexDictionary(listConnections);

                return listConnections.Count;
            }
        }

        /// <summary>
        /// Total number of connections that occurred
        /// during the test, including any connections
        /// that happened during redirects.
        /// </summary>
        public virtual int CountConnectionsTransaction
        {
            get { return CountConnections; }
        }

        /// <summary>
        /// Total number of custom-class test data elements.
        /// </summary>
        public override int CountCustomDataElementDimensions
        {
            get { return _pageMetric.CountCustomDataElementDimensionsFull; }
        }

        /// <summary>
        /// Total number of custom-class test data elements.
        /// </summary>
        public override int CountCustomDataElementMetrics
        {
            get { return _pageMetric.CountCustomDataElementMetricsFull; }
        }

        /// <summary>
        /// Total number of unique hosts.
        /// </summary>
        public override int CountHosts
        {
            get
            {
                var externalHostData = new ExternalHostData(_pageMetric);
                return externalHostData.CountHosts;
            }
        }

        /// <summary>
        /// Total number of items. Typically 1
        /// corresponding to the initial page.
        /// However, for sub-object tests
        /// then there may be more.
        /// </summary>
        public override int CountItems
        {
            get { return _pageMetric.GetTotalItems(); }
        }

        /// <summary>
        /// Total number items retrieved from the cache.
        /// If other than zero, then the page may not have been fully loaded.
        /// </summary>
        public override int CountItemsCached
        {
            // This counts at most 1, even when several items were served from cache.
            get { return _pageMetric.IsCachedAny ? 1 : 0; }
        }

        /// <summary>
        /// Number of redirects.
        /// </summary>
        public override int CountRedirects
        {
            get { return _pageMetric.CountRedirectUrls; }
        }

        /// <summary>
        /// Total number of redirects that occurred
        /// during the test, including any redirects
        /// that happened during redirects.
        /// </summary>
        public override int CountRedirectsTransaction
        {
            get { return CountRedirects; }
        }

        /// <summary>
        /// Number of request cookie bytes.
        /// </summary>
        public virtual int CountRequestCookieBytes
        {
            get { return _pageMetric.CookieBytesRequest; }
        }

        /// <summary>
        /// Same as count-cookies, but includes
        /// transaction steps.
        /// </summary>
        public virtual int CountRequestCookieBytesTransaction
        {
            get { return CountRequestCookieBytes; }
        }

        /// <summary>
        /// Number of response cookie bytes.
        /// </summary>
        public virtual int CountResponseCookieBytes
        {
            get { return _pageMetric.CookieBytes; }
        }

        /// <summary>
        /// Same as count-cookies, but includes
        /// transaction steps.
        /// </summary>
        public virtual int CountResponseCookieBytesTransaction
        {
            get { return CountResponseCookieBytes; }
        }

        /// <summary>
        /// Count of JavaScript errors.
        /// Only occurs if one is running with a browser that supports it.
        /// </summary>
        public virtual byte CountScriptErrors
        {
            get { return 0; }
        }

        /// <summary>
        /// Same as count-scripts-error, but includes
        /// transaction steps.
        /// </summary>
        public virtual byte CountScriptErrorsTransaction
        {
            get { return 0; }
        }

        /// <summary>
        /// Custom data elements from an external source.
        /// If this value is null, then there are no custom data.
        /// Always uses <see cref="_pageMetric" />.
        /// </summary>
        public SyntheticNodeCustomTestDataElementContainer CustomDataElements
        {
            get { return _pageMetric.CustomDataElementsFull; }
        }

        /// <summary>
        /// The EndTime corresponding to the last loaded metric.
        /// </summary>
        public virtual int EndTimeOfLastMetric
        {
            get { return _pageMetric.GetFinalMetric().TotalTimeMSec; }
        }

        /// <summary>
        /// The error code of any step.
        /// </summary>
        public override Int32 ErrorCode
        {
            get { return _pageMetric.ErrorCodeAny; }
        }

        /// <summary>
        /// Flag indicating whether is an IP connection failure in any step.
        /// </summary>
        public override bool HasConnectionFailure
        {
            get { return _pageMetric.IsConnectionErrorAny; }
        }

        /// <summary>
        /// Flag indicating whether headers were captured for any test step.
        /// </summary>
        public virtual bool HasCapturedHeaders
        {
            get { return _pageMetric.HasCapturedHeadersAny; }
        }

        /// <summary>
        /// Same as has-headers, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasCapturedHeadersTransaction
        {
            get { return HasCapturedHeaders; }
        }

        /// <summary>
        /// Flag indicating whether captured response content for any step.
        /// </summary>
        public virtual bool HasCapturedResponseContent
        {
            get { return _pageMetric.HasCapturedResponseContentAny; }
        }

        /// <summary>
        /// Same as has-response-content, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasCapturedResponseContentTransaction
        {
            get { return HasCapturedResponseContent; }
        }

        /// <summary>
        /// Flag indicating whether page contains cookie collections.
        /// </summary>
        public virtual bool HasCookieCollections
        {
            get { return _pageMetric.GetFinalMetric().HasCookieCollections; }
        }

        /// <summary>
        /// Same as has-cookie-collections, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasCookieCollectionsTransaction
        {
            get { return HasCookieCollections; }
        }

        /// <summary>
        /// Flag indicating if debug-on-error data is retrieved.
        /// </summary>
        public override bool HasDebugOnError
        {
            get
            {
                // Ping counts as debug-on-error only when it was collected on failure. Any trace
                // route or DNS trace counts in every case.
                return (_pingData != null && _pingData.IsFromDebugOnFailure) || _traceRouteData != null ||
                       _dnsTraceData != null;
            }
        }

        /// <summary>
        /// Flag indicating whether there is failure in any step.
        /// </summary>
        public override bool HasDnsFailure
        {
            get { return _pageMetric.IsDnsErrorAny; }
        }

        /// <summary>
        /// Flag indicating whether there was a test failure for page, object, or transaction step.
        /// Same as <see cref="HasError" /> except for more readable.
        /// </summary>
        public virtual bool HasErrorPage
        {
            get { return _pageMetric.IsErrorAny; }
        }

        /// <summary>
        /// Same as has-error-transaction, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasErrorPageTransaction
        {
            get { return HasErrorPage; }
        }

        /// <summary>
        /// Flag indicating whether any step has filmstrip captured.
        /// </summary>
        public virtual bool HasFilmStrip
        {
            get { return false; }
        }

        /// <summary>
        /// Filmstrip data only exists for browser-based testing.
        /// Same as <see cref="HasFilmStrip" /> but returns
        /// data for each transaction step.
        /// </summary>
        public virtual bool HasFilmStripTransaction
        {
            get { return false; }
        }

        /// <summary>
        /// Flag indicating whether the test loaded
        /// Timeout failures might be excluded.
        /// Indicates whether all metrics including redirect response data were successfully received.
        /// </summary>
        public bool HasLoaded
        {
            get { return HasLoadedCheck(false); }
        }

        /// <summary>
        /// Flag indicating whether the test loaded
        /// ignores response failures, such as response HTTP code zero.
        /// Indicates whether all metrics including redirect response data were successfully received.
        /// </summary>
        public virtual bool HasLoadedIgnoreResponseFailures
        {
            get { return _pageMetric.IsLoadedFullIgnoreResponseFailures; }
        }

        /// <summary>
        /// Same as <see cref="HasLoaded" />
        /// but that steps through each step
        /// in the test.  The transaction will not have loaded
        /// if any one step did not load.
        /// </summary>
        public virtual bool HasLoadedTransaction
        {
            get { return HasLoaded; }
        }

        /// <summary>
        /// Flag indicating whether there is
        /// a readable name for 
        /// the page being tested.
        /// </summary>
        public virtual bool HasName
        {
            get { return _pageMetric.HasName; }
        }

        /// <summary>
        /// Same as has-name, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasNameTransaction
        {
            get { return HasName; }
        }

        /// <summary>
        /// Flag indicating whether any step encountered a response failure.
        /// </summary>
        public override bool HasNoResponseFailure
        {
            get { return _pageMetric.IsNoResponseErrorAny; }
        }

        /// <summary>
        /// Flag indicating whether the system encountered a failure.
        /// </summary>
        public override bool HasObjectContentSystemFailure
        {
            get { return _pageMetric.IsObjectContentSystemErrorAny; }
        }

        /// <summary>
        /// Flag indicating whether any object on the page failed to load.
        /// This includes failures for JavaScript, images, etc.  For example,
        /// if the html page loaded but a javascript subsequently
        /// referenced on the html did not load.
        /// Return the lowest error type amongst all page objects.
        /// </summary>
        public virtual bool HasObjectLoadErrors
        {
            get { return false; }
        }

        /// <summary>
        /// Same as has-errors, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasObjectLoadErrorsTransaction
        {
            get { return false; }
        }

        public override bool HasPageContentFailure
        {
            get { return _pageMetric.IsPageContentErrorAny; }
        }

        public virtual bool HasResponseFailure
        {
            get { return _pageMetric.IsResponseErrorAny; }
        }

        /// <summary>
        /// Same as response-failure, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasResponseFailureTransaction
        {
            get { return HasResponseFailure; }
        }

        /// <summary>
        /// Flag indicating whether a browser run has captured screen capture images.
        /// </summary>
        public virtual bool HasScreenCapture
        {
            get { return false; }
        }

        /// <summary>
        /// Screen capture data only exists for browser-based testing.
        /// Same as <see cref="HasScreenCapture" /> but returns
        /// data for each transaction step.
        /// </summary>
        public virtual bool HasScreenCaptureTransaction
        {
            get { return false; }
        }

        /// <summary>
        /// Flag indicating whether a browser run has captured java-script errors.
        /// </summary>
        public virtual bool HasScriptErrors
        {
            get { return false; }
        }

        /// <summary>
        /// Same as has-script-errors, but includes
        /// transaction steps.
        /// </summary>
        public virtual bool HasScriptErrorsTransaction
        {
            get { return false; }
        }

        /// <summary>
        /// Flag indicating whether a browser run has captured any documenthost snapshot images.
        /// </summary>
        public virtual bool HasSnapshot
        {
            get { return false; }
        }

        /// <summary>
        /// Screen capture data only exists for browser-based testing.
        /// Same as <see cref="HasSnapshot" /> but returns
        /// data for each transaction step.
        /// </summary>
        public virtual bool HasSnapshotTransaction
        {
            get { return false; }
        }

        /// <summary>
        /// Flag indicating whether is an SSL failure in any step.
        /// </summary>
        public override bool HasSslFailure
        {
            get { return _pageMetric.IsSslErrorAny; }
        }

        /// <summary>
        /// Flag indicating whether is a timeout failure in any step.
        /// </summary>
        public override bool HasTimeoutFailure
        {
            get { return _pageMetric.IsTimeoutErrorAny; }
        }

        /// <summary>
        /// The host domain.
        /// </summary>
        public override string Host
        {
            get { return _pageMetric.Host; }
        }

        /// <summary>
        /// Host information gotten from most relevant service.
        /// </summary>
        public override string HostForDebugOnErrorAny
        {
            get { return _pageMetric.HostForDebugOnErrorAny; }
        }

        /// <summary>
        /// Host information gotten from most relevant service.
        /// </summary>
        public override string HostForDebugOnErrorConnection
        {
            get { return _pageMetric.HostForDebugOnErrorConnection; }
        }

        /// <summary>
        /// Host information gotten from most relevant service.
        /// </summary>
        public override string HostForDebugOnErrorDns
        {
            get { return _pageMetric.HostForDebugOnErrorDns; }
        }

        /// <summary>
        /// Is SSL connection.
        /// </summary>
        public override bool IsSsl
        {
            get { return _pageMetric.IsHttpsAny; }
        }

        /// <summary>
        /// Flag indicating whether is an SSL connection.
        /// Same as <see cref="IsSsl" /> but
        /// steps through the transaction.  Will return
        /// true if even one step is SSL.
        /// </summary>
        public virtual bool IsSslTransaction
        {
            get { return IsSsl; }
        }

        /// <summary>
        /// The readable friendly name.
        /// For path tests, it is request name.
        /// </summary>
        public override string Name
        {
            get { return _pageMetric.Name; }
        }

        /// <summary>
        /// Name as defined by the final metric, accounting
        /// for possible redirect urls.
        /// For path tests, it is request name.
        /// </summary>
        public override string NameFinal
        {
            get { return _pageMetric.GetFinalMetric().Name; }
        }

        /// <summary>
        /// Time the client application thinks is sufficient as load time for any component.
        /// For example, full-resolution html page load time on the browser screen.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecApdex
        {
            get { return ResponseTimeMSecLoad; }
        }

        /// <summary>
        /// Waterfall: Blocked.
        /// The time, in MSec, that the request was in the blocked state.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecBlocked
        {
            get { return _pageMetric.BlockedTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Waterfall: Connect section.
        /// The time, in MSec, that the request was connecting to the device..
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecConnect
        {
            get { return _pageMetric.ConnectTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Waterfall: DNS Response section.
        /// The time, in MSec, that the request took to get a DNS response for the host being requested..
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecDns
        {
            get { return _pageMetric.DnsTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Waterfall: Wait section.
        /// The time, in MSec, that the request waited to start being sent.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecFirstByte
        {
            get { return _pageMetric.FirstByteTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Normalized metric time including
        /// all connections.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecLoad
        {
            get { return _pageMetric.LoadTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// The page elements load time defined as:
        /// page-load-total - (first-byte - wait-replay)
        /// </summary>
        public override int ResponseTimeMSecPageElementsLoad
        {
            get
            {
                SyntheticNodeWaterfallMetric metric = _pageMetric.GetFinalMetric();
                // Page elements load time is total time minus (first-byte time minus the final
                // metric's wait time), with a floor of zero. For example, a total of 1500, first
                // byte of 600 and wait of 200 gives 1500-400 = 1100.
                int responseTimeMSec = Math.Max(0,
                                                (TotalTimeMSec - (_pageMetric.FirstByteTimeMSecNormalizedFull -
                                                                  metric.WaitTimeMSecNormalized)));
                return responseTimeMSec;
            }
        }

        /// <summary>
        /// Waterfall: Receive Complete section.
        /// The time, in MSec, that the request took to receive the response.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecReceive
        {
            get { return _pageMetric.ReceiveTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Normalized metric time for HTTP 302-redirecting URL.
        /// </summary>
        public override int ResponseTimeMSecRedirect
        {
            get { return _pageMetric.RedirectTimeMSecFull.GetValueOrDefault(); }
        }

        /// <summary>
        /// Waterfall: Send section.
        /// The time, in MSec, that the request took to send the request.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecSend
        {
            get { return _pageMetric.SendTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Waterfall: Wait section.
        /// The time, in MSec, that the request waited for the server's response.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecServer
        {
            get { return _pageMetric.ServerResponseTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Normalized metric time for SSL handshake.
        /// </summary>
        public override int ResponseTimeMSecSsl
        {
            get { return _pageMetric.SslTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Waterfall: Wait section.
        /// The time, in MSec, that the request waited for the remote to start responding.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecWait
        {
            get { return _pageMetric.WaitTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Waterfall: Receive section.
        /// The time, in MSec, that the request took to receive the response.
        /// <para>
        /// Captured As: Milliseconds
        /// </para>
        /// </summary>
        public override int ResponseTimeMSecWaitReceive
        {
            get { return _pageMetric.WaitReceiveTimeMSecNormalizedFull; }
        }

        /// <summary>
        /// Average throughput bytes per second.
        /// </summary>
        public override double? Throughput
        {
            get
            {
                // Throughput is null when the page is not available. A missing byte length counts
                // as 0. The divisor is the wait-plus-receive time.
                double? result = (!IsAvailablePage
                                      ? (double?) null
                                      : SyntheticUtility.CalculateThroughput(ByteLengthPage.GetValueOrDefault(),
                                                                             ResponseTimeMSecWaitReceive));
                return result;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSyntheticNodeTestResultsData" /> class.
        /// </summary>
        protected BaseSyntheticNodeTestResultsData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSyntheticNodeTestResultsData" /> class.
        /// </summary>
        /// <param name="applySyntheticNodeMachineName">If machine name should be set to synthetic node machine name.</param>
        protected
            BaseSyntheticNodeTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSyntheticNodeTestResultsData" /> class.
        /// </summary>
        /// <param name="copyFrom">Copy from.</param>
        protected BaseSyntheticNodeTestResultsData(BaseSyntheticNodeTestResultsData copyFrom)
            : base(copyFrom)
        {
            // Nested objects are copied with their own copy constructors, so the copy and the
            // source do not share mutable state. Null optional parts stay null.
            _versionBaseSN = copyFrom._versionBaseSN;

            _pageMetric = new SyntheticNodeWaterfallMetric(copyFrom._pageMetric);

            if (copyFrom._pingData != null)
            {
                _pingData = new PingData(copyFrom._pingData);
            }
            if (copyFrom._traceRouteData != null)
            {
                _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
            }
            if (copyFrom._dnsTraceData != null)
            {
                _dnsTraceData = new DnsTraceData(copyFrom._dnsTraceData);
            }
        }

        /// <summary>
        /// Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                       IDictionary
                                                                                           <string, RandomizeParameter>
                                                                                           parameters)
        {
            // The parent's parameters are always taken at version 17, whatever version is
            // requested here.
            IDictionary<string, RandomizeParameter> listNew = PrimaryBaseSyntheticNodeTestResultsData.
                GetVersionParameters(17, parameters);
            return RandomizeUtility.GetVersionParameters(version, listNew, CurrentVersionValueBaseSN,
                                                         RandomizeVersionBaseSNKey);
        }

        /// <summary>
        /// Checks response codes on the metric and
        /// implements can ignore capability.
        /// </summary>
        /// <param name="test">The test.</param>
        /// <param name="metric">The metric.</param>
        public static void CheckMetricResponseCodeFailure(SyntheticNodeTest test, SyntheticNodeWaterfallMetric metric)
        {
            // Response errors are accepted only when the test ignores response-code failures. The
            // error code is cleared only when it is a response-type error, so other failure codes
            // remain.
            if (metric.IsResponseError)
            {
                if (test.DoIgnoreResponseCodeFailures)
                {
                    metric.IsResponseCodeFailureOK = true;

                    if (SyntheticNodeWaterfallMetric.IsErrorResponse(metric.ErrorCode))
                    {
                        metric.ErrorCode = 0;
                    }
                }
            }

            // The check also goes up through each parent metric, so every step of a redirect
            // chain, from the final metric back to the page, is checked.
            if (metric.MetricParent != null)
            {
                CheckMetricResponseCodeFailure(test, metric.MetricParent);
            }
        }

        /// <summary>
        /// Gets the url corresponding to this metric.
        /// 
        /// NOTE: if we know the host, we can still have waterfall metrics for which the Name 
        /// is an IP address, and not the path name. That is why we also send the host as a parameter.
        /// </summary>
        public static string GetWaterfallMetricUrl(UrlCompact domain, ITestWaterfallMetric metric)
        {
            // A null name gives just the domain. Any other name, including an empty one, is
            // appended after a single slash.
            string result = string.Format(CultureInfo.InvariantCulture, "{0}{1}", domain,
                                          ((metric.Name != null)
                                               ? string.Format(CultureInfo.InvariantCulture, "/{0}", metric.Name)
                                               : string.Empty));
            return result;
        }

        /// <summary>
        /// Gets the url corresponding to this metric.
        /// 
        /// NOTE: if we know the host, we can still have waterfall metrics for which the Name 
        /// is an IP address, and not the path name. That is why we also send the host as a parameter.
        /// </summary>
        public static string GetWaterfallMetricUrl(UrlCompact domain, ITestWaterfallMetric metric, int maxLength)
        {
            var schemeAndHost = domain.ToString();
            var pathName = metric.Name;

            // Some metric names are full URLs, for example after a redirect to another host. In
            // that case the scheme and host come from the name itself, not from the domain
            // argument.
            if (UrlUtility.DoesUrlStartWithHttpOrHttps(pathName))
            {
                schemeAndHost = pathName;

                var indexStartPath = schemeAndHost.IndexOf('/', 8);
                if (indexStartPath > 8)
                {
                    // A trailing slash with nothing after it leaves an empty path, so the
                    // three-argument overload adds no slash. This stops Substring from running
                    // past the end of the string.
                    if (indexStartPath + 1 < schemeAndHost.Length)
                    {
                        pathName = schemeAndHost.Substring(indexStartPath + 1);
                    }
                    else
                    {
                        pathName = string.Empty;
                    }

                    schemeAndHost = schemeAndHost.Substring(0, indexStartPath);
                }
                else
                {
                    pathName = string.Empty;
                }
            }

            var result = GetWaterfallMetricUrl(schemeAndHost, pathName, maxLength);
            return result;
        }

        /// <summary>
        /// Gets the url corresponding to this metric.
        /// </summary>
        public static string GetWaterfallMetricUrl(string schemeAndHost, string pathAndQueryMinusLeadingSlash, int maxLength)
        {
            // maxLength sets only the starting capacity. The length limit is enforced by the
            // checks below.
            StringBuilder result = new StringBuilder(maxLength);

            // Scheme and host must be strictly shorter than maxLength, so there is room for at
            // least the slash. Otherwise they are cut to exactly maxLength characters and no path
            // is added.
            if (schemeAndHost.Length < maxLength)
            {
                result.Append(schemeAndHost);

                if (!String.IsNullOrEmpty(pathAndQueryMinusLeadingSlash))
                {
                    result.Append('/');

                    if (result.Length + pathAndQueryMinusLeadingSlash.Length <= maxLength)
                    {
                        result.Append(pathAndQueryMinusLeadingSlash);
                    }
                    else if (result.Length < maxLength - 3)
                    {
                        // Only the tail of the path is kept, after a "..." prefix, so the end of a
                        // long URL stays visible. For example, with maxLength 20, a host part of
                        // 10 characters plus the slash (11), and a 30-character path: keepLength
                        // is 20-3-11 = 6, so the result is the host, the slash, "...", and the
                        // last 6 characters of the path, 20 characters in all.
                        var keepLength = maxLength - 3 - result.Length;
                        var startWriteIndex = pathAndQueryMinusLeadingSlash.Length - keepLength;
                        result.AppendFormat(CultureInfo.InvariantCulture, "...{0}",
                                            pathAndQueryMinusLeadingSlash.Substring(startWriteIndex, keepLength));
                    }
                }
            }
            else
            {
                result.Append(schemeAndHost.Substring(0, maxLength));
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes the data object to the writer.
        /// </summary>
        /// <param name="writer">
        /// The stream the object is written to.
        /// </param>
        public override void Write(BinaryWriter writer)
        {
            // The base fields must be written first and in this order. Read must use the same
            // sequence, and changing it breaks stored data.
            base.Write(writer);

            // The version byte is written before the nested objects, so a reader can check it
            // before reading them.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(
                ref _versionBaseSN, CurrentVersionValueBaseSN));

            _pageMetric.Write(writer);

            // The optional parts are written in the order ping, trace route, DNS trace. Read reads
            // them back in that same order.
            BinaryFileUtility.WriteObject(writer, _pingData);
            BinaryFileUtility.WriteObject(writer, _traceRouteData);
            BinaryFileUtility.WriteObject(writer, _dnsTraceData);
        }

        /// <summary>
        /// Reads the data object from the reader.
        /// </summary>
        /// <param name="reader">
        /// The stream the object is read from.
        /// </param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // The raw version byte is read without the validating setter. ValidateVersion checks
            // it later.
            _versionBaseSN = reader.ReadByte();

            _pageMetric.Read(reader);

            BinaryFileUtility.ReadObject(reader, ref _pingData, false);
            BinaryFileUtility.ReadObject(reader, ref _traceRouteData, false);
            BinaryFileUtility.ReadObject(reader, ref _dnsTraceData, false);
        }

        /// <summary>
        /// Clear the data from this object.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _pageMetric.Clear();

            _pingData = null;
            _traceRouteData = null;
            _dnsTraceData = null;
        }

        /// <summary>
        /// Builds the test waterfall from this data.
        /// </summary>
        public virtual TestWaterfall ConvertToTestWaterfall()
        {
            TestWaterfall result = new TestWaterfall();
            ushort index = 0;
            // Waterfall indexes are numbered starting at zero across the page metric and its
            // children. This changes _pageMetric in place.
            _pageMetric.ApplyWaterfallIndex(ref index);
            result.Insert(0, new TestWaterfallItem(_pageMetric));
            return result;
        }

        /// <summary>
        /// <see cref="IEquatable{T}.Equals(T)" />
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            BaseSyntheticNodeTestResultsData btr = other as BaseSyntheticNodeTestResultsData;
            return btr != null ? Equals(btr) : false;
        }

        /// <summary>
        /// <see cref="IEquatable{T}.Equals(T)" />
        /// </summary>
        public bool Equals(BaseSyntheticNodeTestResultsData other)
        {
            var result = base.Equals(other) &&
                         _versionBaseSN.Equals(other._versionBaseSN) &&
                         _pageMetric.Equals(other._pageMetric) &&
                         ObjectUtility.Equals(_pingData, other._pingData) &&
                         ObjectUtility.Equals(_traceRouteData, other._traceRouteData) &&
                         ObjectUtility.Equals(_dnsTraceData, other._dnsTraceData);
            return result;
        }

        /// <summary>
        /// To the random.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionBaseSN = RandomizeUtility.RandomByte(parameters, RandomizeVersionBaseSN);

            _pageMetric.Randomize(parameters);

            // Random data for emulated results is not indexed here. For the other results, the
            // waterfall is built only to assign indexes, and the returned waterfall is discarded.
            if (!(this is SyntheticNodeEmulatedTestResultsData))
            {
                ConvertToTestWaterfall();
            }

            // By default, each optional part is created only with the probability given by its
            // randomize parameter.
            if (RandomizeUtility.RandomBoolean(RandomizeUtility.
                TryGetValue(RandomizeDnsTraceKey, parameters, RandomizeDnsTrace)))
            {
                _dnsTraceData = new DnsTraceData();
                _dnsTraceData.Randomize(parameters);
            }
            if (RandomizeUtility.RandomBoolean(RandomizeUtility.
                TryGetValue(RandomizeTraceRouteKey, parameters, RandomizeTraceRoute)))
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.Randomize(parameters);
            }
            if (RandomizeUtility.RandomBoolean(RandomizeUtility.
                TryGetValue(RandomizePingKey, parameters, RandomizePing)))
            {
                _pingData = new PingData();
                _pingData.Randomize(parameters);
            }
        }

        /// <summary>
        /// Examine custom related data to see if
        /// flags need to be set.
        /// </summary>
        public override int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements,
                                             StopWatch watchTimeout)
        {
            return _pageMetric.CheckCustomData(listCustomElements, watchTimeout, true);
        }

        /// <summary>
        /// Reset the following fields:
        /// connection.response.headers
        /// response.html
        /// connection.response.cached
        /// connection.error-code
        /// </summary>
        public override void ResetCapturedData()
        {
            _pageMetric.ResetCaptureFlags(true, true);
        }

        /// <summary>
        /// Reset the following fields:
        /// connection.response.headers
        /// response.html
        /// connection.response.cached
        /// connection.error-code
        /// </summary>
        public virtual void ResetCapturedData(bool headers, bool responseContent)
        {
            _pageMetric.ResetCaptureFlags(headers, responseContent);
        }

        /// <summary>
        /// Returns 0 if no error.
        /// Returns 1 if error.
        /// </summary>
        public virtual int GetUrlErrorCount()
        {
            int urlErrorCount = HasErrorPage ? 1 : 0;
            return urlErrorCount;
        }

        /// <summary>
        /// Returns count of objects with error associated.
        /// </summary>
        public virtual int GetObjectErrorCount()
        {
            return 0;
        }

        /// <summary>
        /// Used when results are from multiple sources
        /// and the total time cannot be calculated directly.
        /// Updates and returns the current value.
        /// </summary>
        public virtual int UpdateTotalTime()
        {
            TotalTimeMSec = EndTimeOfLastMetric;

            // The value is the end time of the last loaded metric, not a sum of step times.
            return TotalTimeMSec;
        }

        /// <summary>
        /// Get detail test result from test type.
        /// e.g. HttpResponseHeaders, HttpResponseContent,
        /// HttpRequestHeaders, HttpRequestPayload
        /// </summary>
        public virtual string GetStepDetailsInfo()
        {
            return null;
        }

        /// <summary>
        /// Populates listMetrics with zero or more waterfall metrics.
        /// May populate with nulls.
        /// </summary>
        public virtual void GetWaterfallMetrics(List<SyntheticNodeWaterfallMetric> listMetrics, bool includeRoot)
        {
            // The base class adds only the page metric. includeRoot is not used here.
            listMetrics.Add(_pageMetric);
        }

        /// <summary>
        /// Method to check if a page test is available.
        /// Overrides based on what the class wants
        /// to consider being available.
        /// </summary>
        public override bool IsAvailablePageCheck(bool ignoreSystemError)
        {
            bool result = true;

            int error = ErrorCode;
            // The page counts as available whenever there is no positive error code. Otherwise it
            // must have loaded, with no SSL, timeout or page-content failure, and system failures
            // are allowed only when they are ignored.
            if (error > 0)
            {
                result = HasLoadedCheck(ignoreSystemError) &&
                          (!HasSslFailure) &&
                          (ignoreSystemError || (!HasObjectContentSystemFailure)) &&
                          (!HasTimeoutFailure) &&
                          (!HasPageContentFailure);
            }

            return result;
        }

        /// <summary>
        /// Indicates whether any references in the DOM
        /// have been loaded.
        /// </summary>
        public virtual bool HasLoadedCheck(bool ignoreSystemError)
        {
            var result = _pageMetric.IsLoadedFullCheck(ignoreSystemError);
            return result;
        }

        /// <summary>
        /// Get the response time specific to the metric as defined
        /// by the related alert, or <see cref="AvailableAlertSubtype.PageLoad" />
        /// if they do not specify a particular scenario.
        /// </summary>
        /// <param name="alertGroupItem">The alert group.</param>
        /// <param name="forceTransactionValue">Force a special meaning for the metric type in case the alert group item metric type is null</param>
        /// <returns></returns>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? responseTime = null;

            // Dont send partial responses
            if (!_pageMetric.IsLoadedFull)
            {
                return responseTime;
            }

            // Alerts without a metric type are mapped by alert subtype, and alerts with a metric
            // type are mapped by partition-report metric type. Subtypes or types not listed here
            // return null.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ResponseConnectTime:
                        responseTime = _pageMetric.ConnectTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseDnsTime:
                        responseTime = _pageMetric.DnsTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponsePageElementsTime:
                        responseTime = ResponseTimeMSecPageElementsLoad;
                        break;

                    case AvailableAlertSubtype.ResponseReceiveTime:
                        responseTime = _pageMetric.WaitReceiveTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseReceiveCompleteTime:
                        responseTime = _pageMetric.ReceiveTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseRedirectTime:
                        responseTime = _pageMetric.RedirectTimeMSecFull;
                        break;

                    case AvailableAlertSubtype.ResponseSendTime:
                        responseTime = _pageMetric.SendTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseServerTime:
                        responseTime = _pageMetric.ServerResponseTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseStartRenderTime:
                        responseTime = _pageMetric.FirstByteTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseSummaryLoadTime:
                    case AvailableAlertSubtype.ResponseTotalTime:
                        responseTime = TotalTimeMSec;
                        break;

                    case AvailableAlertSubtype.ResponseLoadTime:
                        responseTime = _pageMetric.LoadTimeMSecNormalizedFull;
                        break;

                    case AvailableAlertSubtype.ResponseWaitTime:
                        responseTime = _pageMetric.WaitTimeMSecNormalizedFull;
                        break;

                    // SSL time is reported only when some step used HTTPS. Otherwise the result
                    // stays null, so no SSL alert is raised for plain HTTP.
                    case AvailableAlertSubtype.ResponseSslTime:
                        if (_pageMetric.IsHttpsAny)
                        {
                            responseTime = _pageMetric.SslTimeMSecNormalizedFull;
                        }
                        break;

                }
            }
            else
            {
                switch ((MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
                {
                    case AvailablePartitionTestReportMetricType.ConnectTime:
                        responseTime = _pageMetric.ConnectTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.DnsLookupTime:
                        responseTime = _pageMetric.DnsTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.AllPartsTime:
                        responseTime = ResponseTimeMSecPageElementsLoad;
                        break;

                    case AvailablePartitionTestReportMetricType.ReceiveTime:
                        responseTime = _pageMetric.ReceiveTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.RedirectTime:
                        responseTime = _pageMetric.RedirectTimeMSecFull;
                        break;

                    case AvailablePartitionTestReportMetricType.SendTime:
                        responseTime = _pageMetric.SendTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.ServerTime:
                        responseTime = _pageMetric.ServerResponseTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.SslTime:
                        if (_pageMetric.IsHttpsAny)
                        {
                            responseTime = _pageMetric.SslTimeMSecNormalizedFull;
                        }
                        break;

                    case AvailablePartitionTestReportMetricType.CompleteTime:
                    case AvailablePartitionTestReportMetricType.GroupTime:
                        responseTime = TotalTimeMSec;
                        break;

                    // FirstByteTime reads the load time and PageRenderTime reads the first-byte
                    // time. The subtype switch above pairs StartRenderTime with first-byte in the
                    // same way.
                    case AvailablePartitionTestReportMetricType.FirstByteTime:
                        responseTime = _pageMetric.LoadTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.PageRenderTime:
                        responseTime = _pageMetric.FirstByteTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.DownloadTime:
                        responseTime = _pageMetric.WaitReceiveTimeMSecNormalizedFull;
                        break;

                    case AvailablePartitionTestReportMetricType.WaitTime:
                        responseTime = _pageMetric.WaitTimeMSecNormalizedFull;
                        break;
                }
            }

            return responseTime;
        }

        /// <summary>
        /// Count standard URL requests.
        /// </summary>
        public virtual int
            CountRequestTypes(AvailableAlertSubtype alertSubType)
        {
            return _pageMetric.IsRequestTypeMatch(alertSubType)
                       ? 1
                       : 0;
        }

        /// <summary>
        /// Count standard URL requests.
        /// </summary>
        public virtual int
            CountRequestTypes(AvailablePartitionTestReportMetricType metricType)
        {
            return _pageMetric.IsRequestTypeMatch(metricType)
                       ? 1
                       : 0;
        }

        /// <summary>
        /// Count standard URL requests, but does so across
        /// all transaction steps (if there are more than one).
        /// </summary>
        public virtual int CountRequestTypesTransaction(
       AvailableAlertSubtype alertSubType)
        {
            return CountRequestTypes(alertSubType);
        }

        /// <summary>
        /// Count standard URL requests, but does so across
        /// all transaction steps (if there are more than one).
        /// </summary>
        public virtual int CountRequestTypesTransaction(
       AvailablePartitionTestReportMetricType metricType)
        {
            return CountRequestTypes(metricType);
        }

        /// <summary>
        /// Return the error type with the lowest error number.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType availableErrorType =
                SyntheticNodeWaterfallMetric.GetErrorType(errorCode);

            return availableErrorType;
        }

        /// <param name="alertGroupItem">The alert group.</param>
        /// <summary>
        /// Element in the metric test that was the worst
        /// performing.  Might not be defined in all cases,
        /// in which case the values and key are empty strings.
        /// 
        /// Worst performing is only valid for data where
        /// Has-Loaded-Full is true.
        /// 
        /// Loops through the page and its redirects, returning
        /// the slowest metric.
        /// </summary>
        public virtual void GetWorstPerformingObject(
            FeederAlertGroupItem alertGroupItem,
            ref string errorKey,
            ref string errorValue,
            ref byte transactionStepIndex,
            ref string transactionStepName,
            ref IPAddress errorAddress,
            ref List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
        {
            var metric = _pageMetric;
            SyntheticNodeWaterfallMetric metricBest = null;
            UrlCompact urlCompactBest = null;
            int loadTimeMSec;
            int loadTimeMSecBest = -1;
            IPAddress addressBest = null;

            // Only the page and its redirect chain are compared. The strict greater-than keeps the
            // earliest metric when load times are tied. A best value starting at -1 means even a
            // zero load time is chosen, so a non-null page metric always gives a result.
            while (metric != null)
            {
                loadTimeMSec = metric.LoadTimeMSecNormalized;
                if (loadTimeMSec > loadTimeMSecBest)
                {
                    metricBest = metric;
                    urlCompactBest = metric.UrlCompactObject;
                    loadTimeMSecBest = loadTimeMSec;
                    addressBest = metric.Address;
                }

                metric = metric.MetricRedirect;
            }

            if (metricBest != null)
            {
                // The URL in the error key is limited to 512 characters. Longer paths keep only
                // their tail.
                errorKey = GetWaterfallMetricUrl(urlCompactBest, metricBest, 512);
                // Milliseconds are turned into seconds with three decimals. For example, 1234 ms
                // gives "1.234".
                errorValue = Math.Round(loadTimeMSecBest / 1000.0, 3).ToString("f3", CultureInfo.InvariantCulture);
                errorAddress = addressBest;
            }
        }

        /// <summary>Validates the version.</summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, "VersionBaseSN",
                                              VersionBaseSN, CurrentVersionValueBaseSN);

            if (_dnsTraceData != null)
            {
                _dnsTraceData.ValidateVersion();
            }
            if (_pingData != null)
            {
                _pingData.ValidateVersion();
            }
            if (_pageMetric != null)
            {
                _pageMetric.ValidateVersion();
            }
            if (_traceRouteData != null)
            {
                _traceRouteData.ValidateVersion();
            }
        }

        /// <summary>
        /// Called when object read and then saving.  This method modifies the version.
        /// </summary>
        public override void SetToLatestVersion()
        {
            base.SetToLatestVersion();

            // Only the page metric is moved to the latest version. The ping and trace parts keep
            // their stored versions.
            VersionBaseSN = CurrentVersionValueBaseSN;
            if (_pageMetric != null)
            {
                _pageMetric.SetToLatestVersion();
            }
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // Each part is shown only when it is present, and the page metrics are always shown.
            const MonitorFormat format = MonitorFormat.None;

            base.GetMonitorContent(writer);

            writer.TableKeyValueRecord("Page-Metrics", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _pageMetric));

            if (_pingData != null)
            {
                writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _pingData));
            }
            if (_traceRouteData != null)
            {
                writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _traceRouteData));
            }
            if (_dnsTraceData != null)
            {
                writer.TableKeyValueRecord("Dns-Trace", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dnsTraceData));
            }
        }

        /// <summary>
        /// Check alert condition.  Assume all common metrics are checked in other methods.
        /// </summary>
        protected override bool CheckAlertAddress
            (FeederAlertGroupItem alertGroupItem,
             ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            // Alert checks on addresses and headers run only on fully loaded pages. A partial load
            // never triggers them.
            if (!_pageMetric.IsLoadedFull)
            {
                return false;
            }

            bool result = false;

            const string operationException = "No condition evaluator";

            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.IpAddressFamily:
                    result = CheckAlertAddress(_pageMetric, alertGroupItem,
                                               ref errorKey, ref errorValue);

                    // When the alert is set to count as a page failure, the alert itself is
                    // suppressed. The address error is written into the page metric instead, and
                    // the page-failure checks then pick it up.
                    if ((result) && alertGroupItem.DoTreatAsPageFailure)
                    {
                        result = false;
                        _pageMetric.ErrorCode =
                            SyntheticNodeWaterfallMetric.ErrorCodeInvalidAddress;
                    }
                    break;

                default:
                    // Only the address-family subtype is handled here. Any other subtype throws an
                    // exception instead of returning false.
                    throw new
                        Exception(string.Format(CultureInfo.InvariantCulture,
                                                 "{0} for alert type {1}.",
                                                 operationException,
                                                 (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId));
            }

            return result;
        }

        /// <summary>
        /// Checks IP address condition.  Sets error parameters if the condition evaluates true.
        /// </summary>
        protected static bool CheckAlertAddress
       (SyntheticNodeWaterfallMetric metric,
        FeederAlertGroupItem alertGroupItem,
        ref string errorKey,
        ref string errorValue)
        {
            bool result = false;
            // The address check walks the page and then each redirect in order, and stops at the
            // first metric that triggers. The error key and value therefore describe that metric.
            while (metric != null)
            {
                result =
                    PrimaryBaseSyntheticNodeTestResultsData.CheckAlertAddress
                        (alertGroupItem,
                         metric.Address,
                         metric.Host,
                         ref errorKey,
                         ref errorValue);

                if (result)
                {
                    break;
                }

                metric = metric.MetricRedirect;
            }

            return result;
        }

        /// <summary>
        /// Check synthetic alert condition.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem,
                                                      ref ushort errorCode, ref string errorValue,
                                                      ref byte transactionStepIndex, ref string transactionStepName)
        {
            var metric = PageMetric;

            var error = metric.ErrorCodeAny;
            // An error is reported as a page failure when it is an "other" error type, or when it
            // is not the kind of error that still counts as a full load. Those tolerated kinds
            // are: a system content error that the alert ignores, and errors that are not
            // page-content, timeout or transaction errors on a fully loaded page. An ErrorCodeAny
            // of zero never triggers.
            bool result = (error > 0) &&
                           ((!(metric.IsLoadedFull &&
                                (!SyntheticNodeWaterfallMetric.IsErrorObjectContentSystem(error) ||
                                  alertGroupItem.IgnoreSystemErrors) &&
                                !SyntheticNodeWaterfallMetric.IsErrorPageContent(error) &&
                                !SyntheticNodeWaterfallMetric.IsErrorTimeout(error) &&
                                !SyntheticNodeWaterfallMetric.IsErrorTransaction(error)))
                            || (SyntheticNodeWaterfallMetric.IsErrorOther(error)));

            if (result)
            {
                errorCode = error;
                // The HTTP return code is given as the error value only for response errors. For
                // any other failure, the errorValue passed in by the caller is left unchanged.
                if (metric.IsResponseErrorAny)
                {
                    // The return code comes from the final metric, so after redirects it is the
                    // code of the last response, not the first.
                    errorValue = metric.GetFinalMetric().ReturnCode.ToString(CultureInfo.InvariantCulture);
                }
            }

            return result;
        }

        /// <summary>
        /// Check synthetic alert condition.
        /// </summary>
        protected override bool CheckAlertHttpHeader(FeederAlertGroupItem alertGroupItem)
        {
            if (!_pageMetric.IsLoadedFull)
            {
                return false;
            }

            bool result = false;

            string valueString;
            SyntheticNodeWaterfallMetric metric = PageMetric;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.ContentKeepAlive:
                    result = alertGroupItem.IsValueTriggered(metric.IsKeepAlive ? 1 : 0);
                    break;

                case AvailableAlertSubtype.ContentType:
                    result = alertGroupItem.IsValueTriggered(metric.ContentType);
                    break;

                case AvailableAlertSubtype.ContentCompression:
                    // When both gzip and deflate are flagged, gzip is reported. An empty string
                    // means no compression.
                    result = alertGroupItem.IsValueTriggered(metric.IsGzipped
                                                                 ? "gzip"
                                                                 : metric.IsDeflated
                                                                       ? "deflate"
                                                                       : string.Empty);
                    break;

                case AvailableAlertSubtype.ContentHostRedirect:
                    // A missing redirect is passed as null, so the criterion decides whether "no
                    // redirect" counts as a trigger.
                    valueString = metric.HasRedirectMetric
                                      ? metric.MetricRedirect.Name
                                      : null;
                    result = alertGroupItem.IsValueTriggered(valueString);
                    break;

                case AvailableAlertSubtype.ContentHttpVersion:
                    // Only HTTP versions 1.1, 2 and 3 are told apart. Any other version is
                    // reported as 0.
                    result = alertGroupItem.IsValueTriggered(metric.IsHttpVersion1Point1
                                                                 ? 1
                                                                 : metric.IsHttpVersion2
                                                                       ? 2
                                                                       : metric.IsHttpVersion3
                                                                             ? 3
                                                                             : 0);
                    break;

            }

            return result;
        }

        /// <summary>
        /// Check synthetic alert condition.
        /// </summary>
        protected override bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
        {
            bool result = false;

            const string operationException = "No condition evaluator";
            var metric = _pageMetric.GetFinalMetric();

            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                // These subtypes always return false but set an error code on the final metric.
                // This means the alert is raised as a byte-length page failure, not as a separate
                // alert.
                case AvailableAlertSubtype.ContentResponseContentEmpty:
                case AvailableAlertSubtype.ContentResponseContentLength:
                    // If result is not true, then the alert is considered
                    // triggered.
                    metric.ErrorCode = SyntheticNodeWaterfallMetric.ErrorCodeBytesPage;
                    break;

                case AvailableAlertSubtype.ContentResponseContentIdentical:
                    metric.ErrorCode = SyntheticNodeWaterfallMetric.ErrorCodeBytesIdentical;
                    break;

                // Any subtype not handled here is a configuration error and throws an exception.
                // The assignment before the throw has no effect.
                default:
                    result = true;
                    throw new
                        Exception(string.Format(CultureInfo.InvariantCulture,
                                                 "{0} for alert type {1}.",
                                                 operationException,
                                                 (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId));
            }

            return result;
        }

        /// <summary>
        /// Check synthetic alert condition.
        /// </summary>
        protected override bool CheckAlertContentMatch
       (FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            bool result = false;
            bool isLoadedFull = _pageMetric.IsLoadedFull;
            if (isLoadedFull)
            {
                result = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
            }

            // These subtypes are evaluated even when the base check found nothing. Response code
            // and headers are still checked when the page only partly loaded.
            if (!result)
            {
                // These are the cases
                // in which we can check
                // when there is only response data
                // or possibly partial data.

                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.ContentWebServerRequestName:
                        // Request names are matched only for the Contains operator and only on
                        // emulated results. On those, any waterfall metric whose final request
                        // name matches triggers the alert, and null metrics or empty names are
                        // skipped.
                        if (isLoadedFull &&
                            (alertGroupItem.TriggerOperatorTypeId == CriterionOperator.Contains))
                        {
                            switch(this)
                            {
                                case SyntheticNodeEmulatedTestResultsData emulatedData:
                                    IList<SyntheticNodeWaterfallMetric> listMetrics =
                                        emulatedData.GetListWaterfallMetrics(true, true, true);

                                    int count = listMetrics.Count;
                                    SyntheticNodeWaterfallMetric metric;
                                    string requestName;
                                    for (int i = 0; i < count; ++i)
                                    {
                                        metric = listMetrics[i];
                                        requestName = metric?.GetFinalMetric().NameFull;
                                        result =
                                            !String.IsNullOrEmpty(requestName) &&
                                            alertGroupItem.IsValueTriggered(requestName);
                                        if (result)
                                        {
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }

                        break;

                    case AvailableAlertSubtype.ContentWebServerResponseCode:
                        ushort responseCode =
                            PageMetric.GetFinalMetric().ReturnCode;
                        // An unknown return code never triggers. A regex criterion compares the
                        // code as decimal text, and a range criterion compares it as a number.
                        // With neither criterion, nothing triggers.
                        if (responseCode != SyntheticNodeWaterfallMetric.ReturnCodeUnknown)
                        {
                            if (alertGroupItem.HasRegexMatch)
                            {
                                // Note: faster to convert here instead of
                                // doing a CriterionOperator check first.
                                result = alertGroupItem.
                                    IsValueTriggered
                                        (responseCode.ToString(CultureInfo.InvariantCulture));
                            }
                            else if (
                                alertGroupItem.HasTriggerRange)
                            {
                                result = alertGroupItem.IsValueTriggered(responseCode);
                            }
                        }
                        break;

                    case AvailableAlertSubtype.ContentWebServerResponseHeader:
                        string responseHeaders =
                            PageMetric.GetFinalMetric().HttpResponseHeaders;
                        result = alertGroupItem.IsValueTriggered(responseHeaders);
                        break;

                }
            }

            // When the alert is set to count as a page failure, a triggered alert becomes an error
            // code on the final metric and the alert result is cleared. Subtypes with no matching
            // error code, or a page that is not fully loaded, have no error code written. For
            // those, the result is true only if the full-load check applies and the subtype
            // matches the default branch.
            if ((result) && alertGroupItem.DoTreatAsPageFailure)
            {
                result = false;
                if (isLoadedFull)
                {
                    SyntheticNodeWaterfallMetric metric = _pageMetric.GetFinalMetric();

                    switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                    {
                        case AvailableAlertSubtype.ContentWebServerResponseHeader:
                            metric.ErrorCode = SyntheticNodeWaterfallMetric.ErrorCodeHeader;
                            break;

                        case AvailableAlertSubtype.ContentWebServerRequestName:
                            metric.ErrorCode = SyntheticNodeWaterfallMetric.ErrorCodeName;
                            break;

                        case AvailableAlertSubtype.ContentWebServerResponseCode:
                            metric.ErrorCode = SyntheticNodeWaterfallMetric.ErrorCodeResponse;
                            break;

                        case AvailableAlertSubtype.ContentHttpVersion:
                            metric.ErrorCode = SyntheticNodeWaterfallMetric.ErrorCodeHttpVersion;
                            break;
                        default:
                            // For subtypes that have no error code mapped, the alert stays
                            // triggered instead of being turned into a page failure.
                            result = true;
                            break;
                    }
                }
            }

            return result;
        }

        #region Helpers

        /// <summary>
        /// Checks response codes ignore failure.
        /// </summary>
        /// <param name="test">The test.</param>
        public void CheckPageMetricResponseCodeFailure(SyntheticNodeTest test)
        {
            // The check starts at the final metric and goes back through its parents, covering the
            // whole redirect chain.
            CheckMetricResponseCodeFailure(test, _pageMetric.GetFinalMetric());
        }

        #endregion
    }
}
