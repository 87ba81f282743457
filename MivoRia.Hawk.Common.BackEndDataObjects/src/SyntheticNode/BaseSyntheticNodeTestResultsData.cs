/*
 * Holds the results of one synthetic-node page test: a single waterfall metric for the page,
 * linked onward by redirect and parent references, plus optional ping, trace route and DNS trace
 * diagnostics. Most properties read their value from that page metric or from the metric
 * GetFinalMetric returns, and size figures are withheld unless the page fully loaded without
 * caching. Write and Read store the base fields, a version byte, the page metric and then the
 * three diagnostics in one fixed order. The alert checks either fire or, for rules that treat a
 * match as a page failure, write an error code onto the metric instead.
 */
#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// The KnownType entries let a data contract serializer accept the three listed subclasses
    /// wherever this abstract type is declared; only members marked DataMember take part in that
    /// form.
    /// </summary>
    [Serializable]
    [DataContract]
    [CPDataContract(46)]
    [KnownType(typeof(SyntheticNodeTestResultsData))]
    [KnownType(typeof(SyntheticNodeEmulatedTestResultsData))]
    [KnownType(typeof(SyntheticNodeSingleObjectTestResultsData))]
    public abstract class BaseSyntheticNodeTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, IEquatable<BaseSyntheticNodeTestResultsData>, ITestResultsWaterfallData
    {
        #region Constant

        /// <summary>
        /// Format version of this class's own fields. Write validates against it before writing the
        /// byte, the VersionBaseSN setter and ValidateVersion check values against it, and
        /// SetToLatestVersion resets the field to it.
        /// </summary>
        public const byte CurrentVersionValueBaseSN = 1;

        public const string ClassName = "BaseSyntheticNodeTestResultsData";

        /// <summary>
        /// Randomize hands these keys, together with the static defaults of the same names below,
        /// to RandomizeUtility when choosing values; the version key is also passed to
        /// RandomizeUtility.GetVersionParameters.
        /// </summary>
        public const string RandomizeVersionBaseSNKey = "BaseSyntheticNodeTestResultsData.Version";

        public const string RandomizeDnsTraceKey = "BaseSyntheticNodeTestResultsData.DnsTrace";

        public const string RandomizePingKey = "BaseSyntheticNodeTestResultsData.Ping";

        public const string RandomizeTraceRouteKey = "BaseSyntheticNodeTestResultsData.TraceRoute";

        //
        // json strings
        //
        private const string JsonKeyVersionValueBaseSN = "V";
        /// <summary>
        /// Each short JSON key is paired with the byte index of the same name below in the CPMember
        /// attribute of the property it belongs to.
        /// </summary>
        private const string JsonKeyDnsTraceData = "D";
        private const string JsonKeyPageMetric = "PM";
        private const string JsonKeyPing = "P";
        private const string JsonKeyTraceRoute = "T";

        //
        // binary indexes
        //
        private const byte ByteKeyVersionValueBaseSN = 0;
        /// <summary>
        /// Indexes run from 0 for the version to 4 for the trace route, and each property uses
        /// exactly one of them.
        /// </summary>
        private const byte ByteKeyDnsTraceData = 1;
        private const byte ByteKeyPageMetric = 2;
        private const byte ByteKeyPing = 3;
        private const byte ByteKeyTraceRoute = 4;
        #endregion

        #region Member

        /// <summary>
        /// The default value list for the version holds only CurrentVersionValueBaseSN. Randomize
        /// assigns the chosen byte through the VersionBaseSN setter, so it also passes the read
        /// check.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionBaseSN = new RandomizeParameter(RandomizeVersionBaseSNKey, new long[] {CurrentVersionValueBaseSN});
        /// <summary>
        /// The DNS, ping and trace route defaults share this five-entry shape; Randomize turns each
        /// into one random yes-or-no decision.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDnsTrace = new RandomizeParameter(RandomizeDnsTraceKey, new long[] { 0, 0, 0, 0, 1 });
        private static readonly RandomizeParameter RandomizePing = new RandomizeParameter(RandomizePingKey, new long[] { 0, 0, 0, 0, 1 });
        private static readonly RandomizeParameter RandomizeTraceRoute = new RandomizeParameter(RandomizeTraceRouteKey, new long[] { 0, 0, 0, 0, 1 });
        /// <summary>
        /// Starts at the current version, so a freshly built object writes the current format
        /// unless the field is changed.
        /// </summary>
        private byte _versionBaseSN = CurrentVersionValueBaseSN;
        /// <summary>
        /// The three diagnostics are optional and null when absent; equality, monitoring,
        /// debug-on-error detection and version validation all test them for null first, and Clear
        /// sets all three back to null.
        /// </summary>
        private DnsTraceData _dnsTraceData;
        /// <summary>
        /// Created with the object and replaced only by a non-null value or by the copy
        /// constructor; Clear and Read work on the existing instance rather than creating a new
        /// one.
        /// </summary>
        private SyntheticNodeWaterfallMetric _pageMetric = new SyntheticNodeWaterfallMetric();
        private PingData _pingData;
        private TraceRouteData _traceRouteData;

        #endregion

        #region Properties

        /// <summary>
        /// Setting null removes the trace, so it then drops out of HasDebugOnError, the monitor
        /// output and binary writing.
        /// </summary>
        [CPMember(ByteKeyDnsTraceData, JsonKey = JsonKeyDnsTraceData)]
        [DataMember]
        public DnsTraceData DnsTrace
        {
            get
            {
                return _dnsTraceData;
            }
            set
            {
                _dnsTraceData = value;
            }
        }

        /// <summary>
        /// Host comparison is ordinal and ignores case, so a trace host that differs from the page
        /// host only in letter case still counts as the page's own and gives false.
        /// </summary>
        public bool IsDnsTraceFromFirstChild
        {
            get
            {
                // True when a DNS trace exists and was taken for a host other than the page's own,
                // which means it came from a child object, not the page itself.
                bool ret = _dnsTraceData != null && !string.Equals(PageMetric.UrlCompactObject.Host, _dnsTraceData.Host, StringComparison.OrdinalIgnoreCase);
                return ret;
            }
        }

        public bool IsTraceRouteFromFirstChild
        {
            get
            {
                // Same rule as the DNS case: a trace route for another host than the page's is
                // treated as coming from a child.
                bool ret = _traceRouteData != null && !string.Equals(PageMetric.UrlCompactObject.Host, _traceRouteData.Host, StringComparison.OrdinalIgnoreCase);
                return ret;
            }
        }

        /// <summary>
        /// Has a DataMember attribute but no CPMember attribute; its value is recomputed from
        /// TotalTimeMSec and the page metric on every read.
        /// </summary>
        [DataMember]
        public int PageElementsLoadTimeMSec
        {
            get
            {
                return ResponseTimeMSecPageElementsLoad;
            }
            // The setter ignores the value; the property exists for serialization and always
            // reports the computed elements load time.
            set
            {
            }
        }

        [CPMember(ByteKeyPageMetric, JsonKey = JsonKeyPageMetric)]
        [DataMember]
        public SyntheticNodeWaterfallMetric PageMetric
        {
            get
            {
                return _pageMetric;
            }
            set
            {
                // A null assignment is ignored, so PageMetric is never null; most members here
                // dereference it without checks.
                if (value != null)
                {
                    _pageMetric = value;
                }
            }
        }

        [CPMember(ByteKeyPing, JsonKey = JsonKeyPing)]
        [DataMember]
        public PingData Ping
        {
            get
            {
                return _pingData;
            }
            set
            {
                _pingData = value;
            }
        }

        [CPMember(ByteKeyTraceRoute, JsonKey = JsonKeyTraceRoute)]
        [DataMember]
        public TraceRouteData TraceRoute
        {
            get
            {
                return _traceRouteData;
            }
            set
            {
                _traceRouteData = value;
            }
        }

        /// <summary>
        /// Carries CPMember but no DataMember, so data contract serialization of this class leaves
        /// the version out.
        /// </summary>
        [CPMember(ByteKeyVersionValueBaseSN, JsonKey = JsonKeyVersionValueBaseSN, CurrentVersion = CurrentVersionValueBaseSN)]
        public byte VersionBaseSN
        {
            get
            {
                return _versionBaseSN;
            }
            set
            {
                // Incoming versions go through the read check against CurrentVersionValueBaseSN;
                // VersionBaseSNForUnitTest bypasses it so tests can set any value.
                _versionBaseSN = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueBaseSN);
            }
        }

        public byte VersionBaseSNForUnitTest
        {
            get
            {
                return _versionBaseSN;
            }
            set
            {
                _versionBaseSN = value;
            }
        }

        /// <summary>
        /// Both address properties read the page metric; the debug variant returns the address of
        /// the page metric's MetricForDebugOnErrorConnection.
        /// </summary>
        public override IPAddress Address
        {
            get
            {
                return _pageMetric.Address;
            }
        }

        public override IPAddress AddressForDebugOnError
        {
            get
            {
                return _pageMetric.MetricForDebugOnErrorConnection.Address;
            }
        }

        /// <summary>
        /// Returns the same content byte count, under the same load and cache gate, as
        /// ByteLengthPageResponseContent.
        /// </summary>
        public override long? ByteLengthContent
        {
            get
            {
                long? ret;
                // Sizes are reported only for a fully loaded, non-cached page; otherwise null, so
                // partial or cached runs don't feed size statistics. The WithoutLoadCheck variants
                // skip this rule.
                if (!_pageMetric.IsLoadedFull || _pageMetric.IsCached)
                {
                    ret = null;
                }
                else
                {
                    ret = _pageMetric.GetContentBytes();
                }
                return ret;
            }
        }

        /// <summary>
        /// For example, a page that fully loaded but was served from cache gives null here, while
        /// ByteLengthPageWithoutLoadCheck still returns the metric's total.
        /// </summary>
        public override long? ByteLengthPage
        {
            get
            {
                long? ret;
                if (!_pageMetric.IsLoadedFull || _pageMetric.IsCached)
                {
                    ret = null;
                }
                else
                {
                    ret = _pageMetric.GetTotalBytes();
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the page metric's total whatever the load or cache state, so it can be nonzero
        /// where ByteLengthPage is null.
        /// </summary>
        public override long ByteLengthPageWithoutLoadCheck
        {
            get
            {
                return _pageMetric.GetTotalBytes();
            }
        }

        public override long? ByteLengthPageResponseContent
        {
            get
            {
                long? ret;
                if (!_pageMetric.IsLoadedFull || _pageMetric.IsCached)
                {
                    ret = null;
                }
                else
                {
                    ret = _pageMetric.GetContentBytes();
                }
                return ret;
            }
        }

        public override long ByteLengthPageResponseContentWithoutLoadCheck
        {
            get
            {
                return _pageMetric.GetContentBytes();
            }
        }

        /// <summary>
        /// Header size is an int, unlike the long body sizes, and uses the same load and cache
        /// gate.
        /// </summary>
        public override int? ByteLengthPageResponseHeaders
        {
            get
            {
                int? ret;
                if (!_pageMetric.IsLoadedFull || _pageMetric.IsCached)
                {
                    ret = null;
                }
                else
                {
                    ret = _pageMetric.GetHeaderBytes();
                }
                return ret;
            }
        }

        public override int ByteLengthPageResponseHeadersWithoutLoadCheck
        {
            get
            {
                return _pageMetric.GetHeaderBytes();
            }
        }

        /// <summary>
        /// Reads from the metric GetFinalMetric returns rather than from the page metric itself, as
        /// do ContentDataBinary, NameFinal and EndTimeOfLastMetric.
        /// </summary>
        public override object ContentData
        {
            get
            {
                return _pageMetric.GetFinalMetric().HttpResponseContent;
            }
        }

        public override byte[] ContentDataBinary
        {
            get
            {
                return _pageMetric.GetFinalMetric().HttpResponseContentBinary;
            }
        }

        public virtual int CountConnections
        {
            get
            {
                // Counts distinct connection indexes; the dictionary acts as a set, so a
                // connection reused by several requests counts once.
                Dictionary<short, bool> dic = new Dictionary<short, bool>();
                _pageMetric.PopulateConnectionIndexDictionary(dic);
                return dic.Count;
            }
        }

        /// <summary>
        /// Every Transaction member in this class returns its single-page counterpart or a fixed
        /// value; they are virtual, so a derived type can return a different figure.
        /// </summary>
        public virtual int CountConnectionsTransaction
        {
            get
            {
                return CountConnections;
            }
        }

        public override int CountCustomDataElementDimensions
        {
            get
            {
                return _pageMetric.CountCustomDataElementDimensionsFull;
            }
        }

        public override int CountCustomDataElementMetrics
        {
            get
            {
                return _pageMetric.CountCustomDataElementMetricsFull;
            }
        }

        /// <summary>
        /// A new ExternalHostData is built from the page metric on every read, so the host count is
        /// recomputed each time rather than cached.
        /// </summary>
        public override int CountHosts
        {
            get
            {
                ExternalHostData extHost = new ExternalHostData(_pageMetric);
                return extHost.CountHosts;
            }
        }

        public override int CountItems
        {
            get
            {
                return _pageMetric.GetTotalItems();
            }
        }

        public override int CountItemsCached
        {
            get
            {
                int ret;
                // Reports at most 1: the single page either has some cached part or none.
                if (_pageMetric.IsCachedAny)
                {
                    ret = 1;
                }
                else
                {
                    ret = 0;
                }
                return ret;
            }
        }

        /// <summary>
        /// The redirect count comes straight from the page metric's CountRedirectUrls;
        /// CountRedirectsTransaction returns the same number.
        /// </summary>
        public override int CountRedirects
        {
            get
            {
                return _pageMetric.CountRedirectUrls;
            }
        }

        public override int CountRedirectsTransaction
        {
            get
            {
                return CountRedirects;
            }
        }

        public virtual int CountRequestCookieBytes
        {
            get
            {
                return _pageMetric.CookieBytesRequest;
            }
        }

        public virtual int CountRequestCookieBytesTransaction
        {
            get
            {
                return CountRequestCookieBytes;
            }
        }

        public virtual int CountResponseCookieBytes
        {
            get
            {
                return _pageMetric.CookieBytes;
            }
        }

        public virtual int CountResponseCookieBytesTransaction
        {
            get
            {
                return CountResponseCookieBytes;
            }
        }

        /// <summary>
        /// Fixed at 0 here, like the fixed-false HasFilmStrip, HasObjectLoadErrors,
        /// HasScreenCapture, HasScriptErrors and HasSnapshot flags and GetObjectErrorCount; all are
        /// virtual, so derived types may report their own values.
        /// </summary>
        public virtual byte CountScriptErrors
        {
            get
            {
                return 0;
            }
        }

        public virtual byte CountScriptErrorsTransaction
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the page metric's full custom data container; the two custom-data counts above
        /// read the matching Full counts from the same metric.
        /// </summary>
        public SyntheticNodeCustomTestDataElementContainer CustomDataElements
        {
            get
            {
                return _pageMetric.CustomDataElementsFull;
            }
        }

        /// <summary>
        /// Reads TotalTimeMSec of the metric GetFinalMetric returns; UpdateTotalTime copies it into
        /// this object's TotalTimeMSec.
        /// </summary>
        public virtual int EndTimeOfLastMetric
        {
            get
            {
                return _pageMetric.GetFinalMetric().TotalTimeMSec;
            }
        }

        /// <summary>
        /// Reads ErrorCodeAny from the page metric; IsAvailablePageCheck treats any value above 0
        /// as an error and 0 or less as none.
        /// </summary>
        public override int ErrorCode
        {
            get
            {
                return _pageMetric.ErrorCodeAny;
            }
        }

        public override bool HasConnectionFailure
        {
            get
            {
                return _pageMetric.IsConnectionErrorAny;
            }
        }

        public virtual bool HasCapturedHeaders
        {
            get
            {
                return _pageMetric.HasCapturedHeadersAny;
            }
        }

        public virtual bool HasCapturedHeadersTransaction
        {
            get
            {
                return HasCapturedHeaders;
            }
        }

        public virtual bool HasCapturedResponseContent
        {
            get
            {
                return _pageMetric.HasCapturedResponseContentAny;
            }
        }

        public virtual bool HasCapturedResponseContentTransaction
        {
            get
            {
                return HasCapturedResponseContent;
            }
        }

        public virtual bool HasCookieCollections
        {
            get
            {
                bool ret = _pageMetric.GetFinalMetric().HasCookieCollections;
                return ret;
            }
        }

        public virtual bool HasCookieCollectionsTransaction
        {
            get
            {
                return HasCookieCollections;
            }
        }

        public override bool HasDebugOnError
        {
            get
            {
                // Ping only counts when it was taken because of a failure; any trace route or DNS
                // trace counts on its own. && binds tighter than ||.
                bool ret = _pingData != null && _pingData.IsFromDebugOnFailure || _traceRouteData != null || _dnsTraceData != null;
                return ret;
            }
        }

        public override bool HasDnsFailure
        {
            get
            {
                return _pageMetric.IsDnsErrorAny;
            }
        }

        /// <summary>
        /// HasError and HasErrorPage both read IsErrorAny, so they always agree; GetUrlErrorCount
        /// turns HasErrorPage into 1 or 0.
        /// </summary>
        public override bool HasError
        {
            get
            {
                return _pageMetric.IsErrorAny;
            }
        }

        public virtual bool HasErrorPage
        {
            get
            {
                return _pageMetric.IsErrorAny;
            }
        }

        public virtual bool HasErrorPageTransaction
        {
            get
            {
                return HasErrorPage;
            }
        }

        public virtual bool HasFilmStrip
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasFilmStripTransaction
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Passes false, so system errors are not ignored; IsAvailablePageCheck calls
        /// HasLoadedCheck with its own flag instead.
        /// </summary>
        public bool HasLoaded
        {
            get
            {
                return HasLoadedCheck(false);
            }
        }

        /// <summary>
        /// Reads a separate page-metric flag that leaves response failures out of the loaded test,
        /// unlike HasLoaded.
        /// </summary>
        public virtual bool HasLoadedIgnoreResponseFailures
        {
            get
            {
                return _pageMetric.IsLoadedFullIgnoreResponseFailures;
            }
        }

        public virtual bool HasLoadedTransaction
        {
            get
            {
                return HasLoaded;
            }
        }

        public virtual bool HasName
        {
            get
            {
                return _pageMetric.HasName;
            }
        }

        public virtual bool HasNameTransaction
        {
            get
            {
                return HasName;
            }
        }

        public override bool HasNoResponseFailure
        {
            get
            {
                return _pageMetric.IsNoResponseErrorAny;
            }
        }

        public override bool HasObjectContentSystemFailure
        {
            get
            {
                return _pageMetric.IsObjectContentSystemErrorAny;
            }
        }

        public virtual bool HasObjectLoadErrors
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasObjectLoadErrorsTransaction
        {
            get
            {
                return false;
            }
        }

        public override bool HasPageContentFailure
        {
            get
            {
                return _pageMetric.IsPageContentErrorAny;
            }
        }

        public virtual bool HasResponseFailure
        {
            get
            {
                return _pageMetric.IsResponseErrorAny;
            }
        }

        public virtual bool HasResponseFailureTransaction
        {
            get
            {
                return HasResponseFailure;
            }
        }

        public virtual bool HasScreenCapture
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasScreenCaptureTransaction
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasScriptErrors
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasScriptErrorsTransaction
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasSnapshot
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasSnapshotTransaction
        {
            get
            {
                return false;
            }
        }

        public override bool HasSslFailure
        {
            get
            {
                return _pageMetric.IsSslErrorAny;
            }
        }

        public override bool HasTimeoutFailure
        {
            get
            {
                return _pageMetric.IsTimeoutErrorAny;
            }
        }

        public override string Host
        {
            get
            {
                return _pageMetric.Host;
            }
        }

        /// <summary>
        /// The three debug host properties return the page metric's matching properties with no
        /// further logic here.
        /// </summary>
        public override string HostForDebugOnErrorAny
        {
            get
            {
                return _pageMetric.HostForDebugOnErrorAny;
            }
        }

        public override string HostForDebugOnErrorConnection
        {
            get
            {
                return _pageMetric.HostForDebugOnErrorConnection;
            }
        }

        public override string HostForDebugOnErrorDns
        {
            get
            {
                return _pageMetric.HostForDebugOnErrorDns;
            }
        }

        /// <summary>
        /// IsHttpsAny also decides whether SSL negotiation time is reported at all in
        /// GetAlertResponseTime.
        /// </summary>
        public override bool IsSsl
        {
            get
            {
                return _pageMetric.IsHttpsAny;
            }
        }

        public virtual bool IsSslTransaction
        {
            get
            {
                return IsSsl;
            }
        }

        public override string Name
        {
            get
            {
                return _pageMetric.Name;
            }
        }

        public override string NameFinal
        {
            get
            {
                return _pageMetric.GetFinalMetric().Name;
            }
        }

        /// <summary>
        /// Apdex uses the same normalized load time as ResponseTimeMSecLoad.
        /// </summary>
        public override int ResponseTimeMSecApdex
        {
            get
            {
                return ResponseTimeMSecLoad;
            }
        }

        public override int ResponseTimeMSecBlocked
        {
            get
            {
                return _pageMetric.BlockedTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecConnect
        {
            get
            {
                return _pageMetric.ConnectTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecDns
        {
            get
            {
                return _pageMetric.DnsTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecFirstByte
        {
            get
            {
                return _pageMetric.FirstByteTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecLoad
        {
            get
            {
                return _pageMetric.LoadTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecPageElementsLoad
        {
            get
            {
                SyntheticNodeWaterfallMetric waterfall = _pageMetric.GetFinalMetric();
                // Elements time is the total run time minus the time before the first byte, not
                // counting the final metric's wait. For example, total 3000, first byte 800 and
                // wait 300 give 3000 - (800 - 300) = 2500. Clamped at 0 so a short total never
                // goes negative.
                int pageElementsLoadTime = Math.Max(0, TotalTimeMSec - (_pageMetric.FirstByteTimeMSecNormalizedFull - waterfall.WaitTimeMSecNormalized));

                return pageElementsLoadTime;
            }
        }

        public override int ResponseTimeMSecReceive
        {
            get
            {
                return _pageMetric.ReceiveTimeMSecNormalizedFull;
            }
        }

        /// <summary>
        /// A missing redirect time becomes 0 here, whereas GetAlertResponseTime passes the nullable
        /// value on and so yields null.
        /// </summary>
        public override int ResponseTimeMSecRedirect
        {
            get
            {
                return _pageMetric.RedirectTimeMSecFull.GetValueOrDefault();
            }
        }

        public override int ResponseTimeMSecSend
        {
            get
            {
                return _pageMetric.SendTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecServer
        {
            get
            {
                return _pageMetric.ServerResponseTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecSsl
        {
            get
            {
                return _pageMetric.SslTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecWait
        {
            get
            {
                return _pageMetric.WaitTimeMSecNormalizedFull;
            }
        }

        public override int ResponseTimeMSecWaitReceive
        {
            get
            {
                return _pageMetric.WaitReceiveTimeMSecNormalizedFull;
            }
        }

        public override double? Throughput
        {
            get
            {
                double? ret;
                // Null when the page is not available, so failed runs give no throughput;
                // otherwise missing page bytes count as 0.
                if (IsAvailablePage == false)
                {
                    ret = null;
                }
                else
                {
                    ret = SyntheticUtility.CalculateThroughput(ByteLengthPage.GetValueOrDefault(), ResponseTimeMSecWaitReceive);
                }
                return ret;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The first two constructors set no field themselves; the field initializers give a new
        /// empty page metric, the current version and no diagnostics.
        /// </summary>
        protected BaseSyntheticNodeTestResultsData()
        {
        }

        protected BaseSyntheticNodeTestResultsData(bool applySyntheticNodeMachineName) : base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Deep copy: page metric and every present diagnostic are cloned, so the copy shares no
        /// mutable state with the source. Absent diagnostics stay null.
        /// </summary>
        protected BaseSyntheticNodeTestResultsData(BaseSyntheticNodeTestResultsData copyFrom) : base(copyFrom)
        {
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

        #endregion

        #region Static method

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The parent's parameters are always taken at version 17, whatever version is asked
            // for here; only this class's own version follows the argument.
            IDictionary<string, RandomizeParameter> ret = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters);

            return RandomizeUtility.GetVersionParameters(version, ret, CurrentVersionValueBaseSN, RandomizeVersionBaseSNKey);
        }

        /// <summary>
        /// Walks from the given metric up through its parents. When the test ignores response-code
        /// failures, each response error is marked OK and any error-response code is cleared to 0.
        /// </summary>
        public static void CheckMetricResponseCodeFailure(SyntheticNodeTest test, SyntheticNodeWaterfallMetric metric)
        {
            if (metric.IsResponseError)
            {
                if (test.DoIgnoreResponseCodeFailures)
                {
                    metric.IsResponseCodeFailureOK = true;
                    // Only codes that IsErrorResponse recognizes are cleared; a response-error
                    // metric with another code is still marked OK but keeps that code.
                    if (SyntheticNodeWaterfallMetric.IsErrorResponse(metric.ErrorCode))
                    {
                        metric.ErrorCode = 0;
                    }
                }
            }

            // Each call handles one metric and then recurses into its parent, stopping when
            // MetricParent is null.
            if (metric.MetricParent != null)
            {
                CheckMetricResponseCodeFailure(test, metric.MetricParent);
            }
        }

        public static string GetWaterfallMetricUrl(UrlCompact domain, ITestWaterfallMetric metric)
        {
            // A metric without a name yields just the domain, with no trailing slash.
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", domain, metric.Name != null ? string.Format(CultureInfo.InvariantCulture, "/{0}", metric.Name) : string.Empty);
        }

        /// <summary>
        /// Unlike the two-argument form, this one accepts an absolute URL as the metric name and
        /// bounds the result by maxLength through the string overload.
        /// </summary>
        public static string GetWaterfallMetricUrl(UrlCompact domain, ITestWaterfallMetric metric, int maxLength)
        {
            string schemeAndHost = domain.ToString();
            // The metric name is treated as the path without its leading slash unless the check
            // below finds a scheme on it.
            string pathAndQueryMinusLeadingSlash = metric.Name;

            // A metric name that is itself an absolute URL replaces the domain; it is split into
            // host part and path so both halves feed the same length rule below.
            if (UrlUtility.DoesUrlStartWithHttpOrHttps(pathAndQueryMinusLeadingSlash))
            {
                schemeAndHost = pathAndQueryMinusLeadingSlash;
                int secondForwardSlashIndex = schemeAndHost.IndexOf('/', 8);

                // A match at 8 or none at all (-1) means there is no path after the host, so the
                // whole name is kept as scheme and host and the path is empty.
                if (secondForwardSlashIndex > 8)
                {
                    if (secondForwardSlashIndex + 1 < schemeAndHost.Length)
                    {
                        pathAndQueryMinusLeadingSlash = schemeAndHost.Substring(secondForwardSlashIndex + 1);
                    }
                    else
                    {
                        pathAndQueryMinusLeadingSlash = string.Empty;
                    }

                    schemeAndHost = schemeAndHost.Substring(0, secondForwardSlashIndex);
                }
                else
                {
                    pathAndQueryMinusLeadingSlash = string.Empty;
                }
            }

            return GetWaterfallMetricUrl(schemeAndHost, pathAndQueryMinusLeadingSlash, maxLength);
        }

        /// <summary>
        /// Takes scheme and host and the path separately so the length rule can keep the host whole
        /// whenever it fits and trim only the path.
        /// </summary>
        public static string GetWaterfallMetricUrl(string schemeAndHost, string pathAndQueryMinusLeadingSlash, int maxLength)
        {
            // For any maxLength of 0 or more the result is never longer than maxLength; the
            // builder's capacity is set to that length.
            StringBuilder sb = new StringBuilder(maxLength);
            // Strictly less, so there is room for at least the "/" separator when a path follows.
            if (schemeAndHost.Length < maxLength)
            {
                sb.Append(schemeAndHost);
                if (!string.IsNullOrEmpty(pathAndQueryMinusLeadingSlash))
                {
                    // When the path neither fits nor leaves room for "..." plus one character, the
                    // result ends with this slash and the path is dropped. Example: maxLength 14,
                    // a 12-character host and a 5-character path give the host and "/" only.
                    sb.Append('/');
                    if ((sb.Length + pathAndQueryMinusLeadingSlash.Length) <= maxLength)
                    {
                        sb.Append(pathAndQueryMinusLeadingSlash);
                    }
                    else if (sb.Length < (maxLength - 3))
                    {
                        // Keeps the tail of the path behind "..." so the result is exactly
                        // maxLength. Example: maxLength 20, an 11-character scheme and host, 12
                        // after the slash, a 15-character path: 5 characters fit, taken from index
                        // 10, giving 12 + 3 + 5 = 20.
                        int copyLengthStart = (maxLength - 3) - sb.Length;
                        int copyIndexStart = pathAndQueryMinusLeadingSlash.Length - copyLengthStart;
                        sb.AppendFormat(CultureInfo.InvariantCulture, "...{0}", pathAndQueryMinusLeadingSlash.Substring(copyIndexStart, copyLengthStart));
                    }
                }
            }
            else
            {
                // A scheme and host as long as or longer than maxLength is cut to maxLength and
                // the path is dropped entirely.
                sb.Append(schemeAndHost.Substring(0, maxLength));
            }

            return sb.ToString();
        }
        #endregion

        #region Methods

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The write order here is the binary format: base, version byte, page metric, ping,
            // trace route, DNS trace. Read must consume fields in exactly this order.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionBaseSN, CurrentVersionValueBaseSN));
            _pageMetric.Write(writer);
            // The three diagnostics go through BinaryFileUtility.WriteObject, even when null; Read
            // pairs each of these with a ReadObject call in the same order.
            BinaryFileUtility.WriteObject(writer, _pingData);
            BinaryFileUtility.WriteObject(writer, _traceRouteData);
            BinaryFileUtility.WriteObject(writer, _dnsTraceData);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The raw byte is stored without the setter's validation, so a stored version is kept
            // as read; ValidateVersion checks it later.
            _versionBaseSN = reader.ReadByte();
            // The page metric reads into the existing instance, matching the direct Write call on
            // it.
            _pageMetric.Read(reader);
            // Each optional diagnostic may be absent in the stream and then stays as the reader
            // leaves it.
            BinaryFileUtility.ReadObject(reader, ref _pingData, false);
            BinaryFileUtility.ReadObject(reader, ref _traceRouteData, false);
            BinaryFileUtility.ReadObject(reader, ref _dnsTraceData, false);
        }

        public override void Clear()
        {
            base.Clear();
            // The page metric is emptied in place, so it stays non-null, while the diagnostics are
            // dropped; the version field is not touched here.
            _pageMetric.Clear();
            _pingData = null;
            _traceRouteData = null;
            _dnsTraceData = null;
        }

        /// <summary>
        /// Method returns TestWaterfall.  Use IsLeafNode to see if object is emulated or not to start with.
        /// </summary>
        /// <returns>Root node of TestWaterfall.</returns>
        public virtual TestWaterfall ConvertToTestWaterfall()
        {
            // The index counter starts at 0 on each call, so calling it again renumbers from the
            // start; Randomize calls it only for this numbering and discards the returned
            // waterfall.
            TestWaterfall ret = new TestWaterfall();

            //
            // not emulated
            //
            ushort waterfallIndex = 0;
            // Numbers the page metric and its chain before it is placed as the root item.
            _pageMetric.ApplyWaterfallIndex(ref waterfallIndex);
            // The result holds one item, wrapping this page metric at position 0.
            ret.Insert(0, new TestWaterfallItem(_pageMetric));

            return ret;
        }

        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any object that is not a BaseSyntheticNodeTestResultsData, including null, is
            // unequal; otherwise the typed overload below decides.
            BaseSyntheticNodeTestResultsData obj = other as BaseSyntheticNodeTestResultsData;
            if (obj == null)
            {
                return false;
            }

            return Equals(obj);
        }

        public bool Equals(BaseSyntheticNodeTestResultsData other)
        {
            // Equality covers the version, page metric and all three optional diagnostics; two
            // nulls compare equal.
            bool ret = base.Equals(other) && _versionBaseSN.Equals(other._versionBaseSN) && _pageMetric.Equals(other._pageMetric) && ObjectUtility.Equals(_pingData, other._pingData) &&
                       ObjectUtility.Equals(_traceRouteData, other._traceRouteData) && ObjectUtility.Equals(_dnsTraceData, other._dnsTraceData);

            return ret;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Set through the property, so the random byte passes the same read check as stored
            // data; the base fields are randomized first.
            VersionBaseSN = RandomizeUtility.RandomByte(parameters, RandomizeVersionBaseSN);
            // The page metric randomizes in place, keeping the same instance.
            _pageMetric.Randomize(parameters);
            // Emulated results build their own waterfall, so the index pass only runs for the
            // plain page type.
            if (!(this is SyntheticNodeEmulatedTestResultsData))
            {
                // set waterfall index
                ConvertToTestWaterfall();
            }

            // The default weights give each diagnostic one chance in five of being created when no
            // parameter overrides it.
            bool isDns = RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeDnsTraceKey, parameters, RandomizeDnsTrace));
            // Each diagnostic is created only when its switch comes up true; otherwise the field
            // keeps whatever value it had before Randomize ran.
            if (isDns)
            {
                _dnsTraceData = new DnsTraceData();
                _dnsTraceData.Randomize(parameters);
            }

            bool isTraceRoute = RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizeTraceRouteKey, parameters, RandomizeTraceRoute));
            if (isTraceRoute)
            {
                _traceRouteData = new TraceRouteData();
                _traceRouteData.Randomize(parameters);
            }

            bool isPing = RandomizeUtility.RandomBoolean(RandomizeUtility.TryGetValue(RandomizePingKey, parameters, RandomizePing));
            if (isPing)
            {
                _pingData = new PingData();
                _pingData.Randomize(parameters);
            }
        }

        public override int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout)
        {
            return _pageMetric.CheckCustomData(listCustomElements, watchTimeout, true);
        }

        public override void ResetCapturedData()
        {
            // Clears both capture flags on the page metric; the overload below lets a caller clear
            // headers or response content alone.
            _pageMetric.ResetCaptureFlags(true, true);
        }

        public virtual void ResetCapturedData(bool headers, bool responseContent)
        {
            _pageMetric.ResetCaptureFlags(headers, responseContent);
        }

        public virtual int GetUrlErrorCount()
        {
            // At most 1, since the result covers a single page.
            int ret = (HasErrorPage) ? 1 : 0;

            return ret;
        }

        public virtual int GetObjectErrorCount()
        {
            return 0;
        }

        public virtual int UpdateTotalTime()
        {
            // Values that read TotalTimeMSec, such as ResponseTimeMSecPageElementsLoad and the
            // total-time alerts, reflect the final metric's time only after this runs.
            TotalTimeMSec = EndTimeOfLastMetric;
            return TotalTimeMSec;
        }

        public virtual string GetStepDetailsInfo()
        {
            return null;
        }

        public virtual void GetWaterfallMetrics(List<SyntheticNodeWaterfallMetric> listMetrics, bool includeRoot)
        {
            // Adds only the page metric itself, not the metrics it links to, and does not clear
            // the caller's list first.
            listMetrics.Add(_pageMetric);
        }

        public override bool IsAvailablePageCheck(bool ignoreSystemError)
        {
            bool ret = true;
            int errCode = ErrorCode;

            // Any error code of 0 or below counts as available. With an error, the page must still
            // have loaded and be free of SSL, timeout and page-content failures; system content
            // failures count only when they are not ignored.
            if (errCode > 0)
            {
                ret = HasLoadedCheck(ignoreSystemError) && !HasSslFailure && (ignoreSystemError || !HasObjectContentSystemFailure) && !HasTimeoutFailure && !HasPageContentFailure;
            }

            return ret;
        }

        public virtual bool HasLoadedCheck(bool ignoreSystemError)
        {
            // Virtual, so IsAvailablePageCheck and HasLoaded pick up a derived type's own loaded
            // test.
            return _pageMetric.IsLoadedFullCheck(ignoreSystemError);
        }

        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            // Stays null when no case below matches, the same result as a page that did not fully
            // load.
            int? ret = null;
            // Nothing is reported for a page that did not fully load, so alerts never fire on
            // partial timings.
            if (!_pageMetric.IsLoadedFull)
            {
                return ret;
            }

            // Alert items without a metric type are picked by alert subtype; items with a metric
            // type use the report metric type instead.
            if (!alertGroupItem.MetricTypeId.HasValue)
            {
                switch ((AvailableAlertSubtype) alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.Complete_Connect_Time:
                        ret = _pageMetric.ConnectTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_DNS_Lookup_Time:
                        ret = _pageMetric.DnsTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_Elements_Load_Time:
                        ret = ResponseTimeMSecPageElementsLoad;
                        break;
                    // First-byte alerts use wait plus receive time, while TTFB uses the first-byte
                    // time.
                    case AvailableAlertSubtype.Complete_First_Byte:
                        ret = _pageMetric.WaitReceiveTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_Receive_Time:
                        ret = _pageMetric.ReceiveTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_Redirect_Time:
                        // The redirect time is passed on as a nullable value, so a missing time
                        // gives null rather than 0.
                        ret = _pageMetric.RedirectTimeMSecFull;
                        break;
                    case AvailableAlertSubtype.Complete_Send_Time:
                        ret = _pageMetric.SendTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_Server_Response_Time:
                        ret = _pageMetric.ServerResponseTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_TTFB:
                        ret = _pageMetric.FirstByteTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_Page_Load_Time:
                    // Complete_Page_Load_Time and Transaction_Total_Time both report
                    // TotalTimeMSec, while Complete_Load_Time below reports the page metric's load
                    // time.
                    case AvailableAlertSubtype.Transaction_Total_Time:
                        ret = TotalTimeMSec;
                        break;
                    case AvailableAlertSubtype.Complete_Load_Time:
                        ret = _pageMetric.LoadTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_Wait_Time:
                        ret = _pageMetric.WaitTimeMSecNormalizedFull;
                        break;
                    case AvailableAlertSubtype.Complete_SSL_Negotiation_Time:
                        // SSL time is only reported for HTTPS pages; otherwise ret stays null and
                        // nothing is compared.
                        if (_pageMetric.IsHttpsAny)
                        {
                            ret = _pageMetric.SslTimeMSecNormalizedFull;
                        }

                        break;
                }
            }
            else
            {
                // This branch runs only when MetricTypeId has a value and maps the report metric
                // types onto the same page-metric timings as the subtype branch.
                switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.Connect_Time:
                        ret = _pageMetric.ConnectTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.DNS_Time:
                        ret = _pageMetric.DnsTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Elements_Time:
                        ret = ResponseTimeMSecPageElementsLoad;
                        break;
                    case AvailablePartitionTestReportMetricType.Receive_Time:
                        ret = _pageMetric.ReceiveTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Redirect_Time:
                        ret = _pageMetric.RedirectTimeMSecFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Send_Time:
                        ret = _pageMetric.SendTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Server_Response_Time:
                        ret = _pageMetric.ServerResponseTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.SSL_Negotiation_Time:
                        if (_pageMetric.IsHttpsAny)
                        {
                            ret = _pageMetric.SslTimeMSecNormalizedFull;
                        }
                        break;
                    case AvailablePartitionTestReportMetricType.Total_Time:
                    // DOM_Time reports TotalTimeMSec as well; Page_Load_Time in this branch
                    // reports the load time, not the total.
                    case AvailablePartitionTestReportMetricType.DOM_Time:
                        ret = TotalTimeMSec;
                        break;
                    case AvailablePartitionTestReportMetricType.Page_Load_Time:
                        ret = _pageMetric.LoadTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Time_To_First_Byte:
                        ret = _pageMetric.FirstByteTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Wait_Receive_Time:
                        ret = _pageMetric.WaitReceiveTimeMSecNormalizedFull;
                        break;
                    case AvailablePartitionTestReportMetricType.Wait_Time:
                        ret = _pageMetric.WaitTimeMSecNormalizedFull;
                        break;
                }
            }

            return ret;
        }

        public virtual int CountRequestTypes(AvailableAlertSubtype alertSubType)
        {
            // Returns 0 or 1 because there is only one page metric to match; the Transaction
            // overloads below return the same.
            if (_pageMetric.IsRequestTypeMatch(alertSubType) == false)
            {
                return 0;
            }
            return 1;
        }

        public virtual int CountRequestTypes(AvailablePartitionTestReportMetricType metricType)
        {
            if (_pageMetric.IsRequestTypeMatch(metricType) == false)
            {
                return 0;
            }
            return 1;
        }

        public virtual int CountRequestTypesTransaction(AvailableAlertSubtype alertSubType)
        {
            return CountRequestTypes(alertSubType);
        }

        public virtual int CountRequestTypesTransaction(AvailablePartitionTestReportMetricType metricType)
        {
            return CountRequestTypes(metricType);
        }

        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            // Error classification is done by the static method on SyntheticNodeWaterfallMetric,
            // so the instance plays no part in it.
            return SyntheticNodeWaterfallMetric.GetErrorType(errorCode);
        }

        /// <summary>
        /// Follows the redirect chain and picks the step with the longest load time; on a tie the
        /// earlier step is kept because the comparison is strict.
        /// </summary>
        public virtual void GetWorstPerformingObject(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex,
                                                     ref string transactionStepName, ref IPAddress errorAddress, ref List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
        {
            // The walk follows MetricRedirect forward from the page metric and compares
            // LoadTimeMSecNormalized per step, not the Full totals used elsewhere.
            SyntheticNodeWaterfallMetric metric = _pageMetric;
            SyntheticNodeWaterfallMetric worstMetric = null;
            UrlCompact worstUrl = null;
            int maxTotalTime;
            // Starts at -1 so even a zero load time on the first step is selected.
            int worstTotalTime = -1;
            IPAddress addr = null;

            while (metric != null)
            {
                // Example: steps with load times 400, 900 and 900 select the second step, giving
                // an errorValue of "0.900".
                maxTotalTime = metric.LoadTimeMSecNormalized;
                if (maxTotalTime > worstTotalTime)
                {
                    worstMetric = metric;
                    worstUrl = metric.UrlCompactObject;
                    worstTotalTime = maxTotalTime;
                    addr = metric.Address;
                }

                metric = metric.MetricRedirect;
            }

            if (worstMetric != null)
            {
                // Built with the bounded overload, so errorKey is at most 512 characters; an
                // absolute-URL metric name replaces the step's own URL.
                errorKey = GetWaterfallMetricUrl(worstUrl, worstMetric, 512);
                // Milliseconds become seconds with three decimals, for example 2345 ms gives
                // "2.345".
                errorValue = Math.Round(worstTotalTime / 1000.0, 3).ToString("f3", CultureInfo.InvariantCulture);
                errorAddress = addr;
            }
        }

        #region BaseVersionedData

        public override void ValidateVersion()
        {
            // Checks the base first, then this class's version, then each present diagnostic and
            // the page metric; a child that is null is skipped.
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionBaseSN", VersionBaseSN, CurrentVersionValueBaseSN);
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

        public override void SetToLatestVersion()
        {
            base.SetToLatestVersion();
            // Only the page metric is moved up with this object; optional diagnostics keep their
            // own versions.
            VersionBaseSN = CurrentVersionValueBaseSN;
            if (_pageMetric != null)
            {
                _pageMetric.SetToLatestVersion();
            }
        }

        #endregion

        #region Monitor

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // Rows come out in a fixed order after the base content: page metrics always, then
            // ping, trace route and DNS trace only when present.
            MonitorFormat format = MonitorFormat.Standard;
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
        #endregion

        #region Alert

        // Return true if the alert should be triggered
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            if (!_pageMetric.IsLoadedFull)
            {
                return false;
            }

            bool ret = false;
            // Only the Complete_Invalid_IP_Address subtype is checked here; every other subtype
            // returns false.
            AvailableAlertSubtype alertSubType = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;

            if (alertSubType == AvailableAlertSubtype.Complete_Invalid_IP_Address)
            {
                // The static helper below checks the page metric and then each redirect step in
                // turn.
                ret = CheckAlertAddress(_pageMetric, alertGroupItem, ref errorKey, ref errorValue);
                // When the rule says to treat the match as a page failure, the alert is not fired
                // here; an address-mismatch error code is set on the page metric instead, so it
                // surfaces as a failure.
                if (ret && alertGroupItem.DoTreatAsPageFailure)
                {
                    ret = false;
                    // The code is written on the page metric itself, not on the final metric as
                    // the content-match and size rules do.
                    _pageMetric.ErrorCode = (ushort) SyntheticErrorCode.GeneralSyntheticAddressMismatch;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns false when metric is null or no step triggers; otherwise true for the first
        /// triggering step.
        /// </summary>
        protected static bool CheckAlertAddress(SyntheticNodeWaterfallMetric metric, FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue)
        {
            bool ret = false;
            // Checks the page and each redirect step, stopping at the first address that triggers.
            while (metric != null)
            {
                ret = CheckAlertAddress(alertGroupItem, metric.Address, metric.Host, ref errorKey, ref errorValue);
                if (ret)
                {
                    break;
                }
                metric = metric.MetricRedirect;
            }

            return ret;
        }

        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            SyntheticNodeWaterfallMetric metric = PageMetric;
            // ErrorCodeAny is used. Example: a nonzero code on a fully loaded page fires only if
            // one of the listed classifiers matches it, while a page that did not load fires for
            // any nonzero code.
            ushort err = metric.ErrorCodeAny;
            // Fires only with a nonzero error and then only for a page that did not load or one of
            // the listed error classes; system content errors are skipped when the rule ignores
            // system errors.
            bool ret = 0 < err &&
                       (!metric.IsLoadedFull || (SyntheticNodeWaterfallMetric.IsErrorObjectContentSystem(err) && !alertGroupItem.IgnoreSystemErrors) ||
                        SyntheticNodeWaterfallMetric.IsErrorPageContent(err) ||
                        SyntheticNodeWaterfallMetric.IsErrorTimeout(err) ||
                        SyntheticNodeWaterfallMetric.IsErrorTransaction(err) ||
                        SyntheticNodeWaterfallMetric.IsErrorOther(err));

            if (ret)
            {
                // errorValue is left unchanged when the error is not a response error.
                errorCode = err;
                // For response errors the final HTTP return code becomes the reported value.
                if (metric.IsResponseErrorAny)
                {
                    errorValue = metric.GetFinalMetric().ReturnCode.ToString(CultureInfo.InvariantCulture);
                }
            }
            return ret;
        }

        protected override bool CheckAlertHttpHeader(FeederAlertGroupItem alertGroupItem)
        {
            // Only a fully loaded page is checked; five header subtypes are handled and any other
            // returns false.
            if (!_pageMetric.IsLoadedFull)
            {
                return false;
            }

            bool ret = false;

            SyntheticNodeWaterfallMetric metric = PageMetric;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.Complete_CONN_KEEP_ALIVE:
                    // Keep-alive is passed to the rule as 1 or 0.
                    ret = alertGroupItem.IsValueTriggered(metric.IsKeepAlive ? 1 : 0);
                    break;
                case AvailableAlertSubtype.Complete_Content_Type:
                    ret = alertGroupItem.IsValueTriggered(metric.ContentType);
                    break;
                case AvailableAlertSubtype.Complete_Cont_Encoding:
                    // Gzip wins over deflate; neither gives an empty string.
                    ret = alertGroupItem.IsValueTriggered(metric.IsGzipped ? "gzip" : (metric.IsDeflated ? "deflate" : string.Empty));
                    break;
                case AvailableAlertSubtype.Complete_Location:
                    // The Location value is the name of the redirect target, or null when the page
                    // metric has no redirect.
                    string location = metric.HasRedirectMetric ? metric.MetricRedirect.Name : null;
                    ret = alertGroupItem.IsValueTriggered(location);
                    break;
                case AvailableAlertSubtype.Complete_HTTP_Version:
                    // Maps the HTTP version to 1, 2 or 3, and 0 when none is set.
                    ret = alertGroupItem.IsValueTriggered(metric.IsHttpVersion1Point1 ? 1 : (metric.IsHttpVersion2 ? 2 : (metric.IsHttpVersion3 ? 3 : 0)));
                    break;
            }

            return ret;
        }

        protected override bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
        {
            bool ret = false;
            // The error code goes on the metric GetFinalMetric returns, not on the page metric
            // itself.
            SyntheticNodeWaterfallMetric metric = _pageMetric.GetFinalMetric();

            // Size subtypes don't fire an alert; they set a size-limit error code on the final
            // metric. Any other subtype returns true.
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.Complete_PageByteLengthMax:
                case AvailableAlertSubtype.Complete_PageByteLengthMin:
                    // Both page-size limits share one error code; the response-content limit has
                    // its own.
                    metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralObjectSizeLimit;
                    break;
                case AvailableAlertSubtype.Complete_PageResponseContentByteLengthMin:
                    metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralResponseContentSizeLimit;
                    break;
                default:
                    ret = true;
                    break;
            }

            return ret;
        }

        protected override bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSource, ref bool isCritical, ref string errorValue)
        {
            bool ret = false;

            bool isFullyLoaded = _pageMetric.IsLoadedFull;
            // The base content checks only run on a fully loaded page; the subtypes below are
            // tried only when those didn't fire.
            if (isFullyLoaded)
            {
                ret = base.CheckAlertContentMatch(alertGroupItem, docSource, ref isCritical, ref errorValue);
            }

            if (!ret)
            {
                switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                {
                    // Runs only for emulated results, on a fully loaded page and when
                    // TriggerOperatorTypeId equals 1; it checks the final full URL of each listed
                    // metric and stops at the first match.
                    case AvailableAlertSubtype.Complete_During_Transaction:
                        // URL kill page during transaction consideration
                        if (isFullyLoaded && alertGroupItem.TriggerOperatorTypeId == 1)
                        {
                            // kill page
                            SyntheticNodeEmulatedTestResultsData emulatedTR = this as SyntheticNodeEmulatedTestResultsData;
                            if (emulatedTR != null)
                            {
                                IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = emulatedTR.GetListWaterfallMetrics(true, true, true);
                                int count = listWaterfallMetrics.Count;
                                for (int index = 0; index < count; index++)
                                {
                                    SyntheticNodeWaterfallMetric metric = listWaterfallMetrics[index];
                                    string url = metric != null? metric.GetFinalMetric().NameFull : null;
                                    // A null metric or an empty URL never triggers; ret is
                                    // overwritten for each metric, so it ends true only on a
                                    // match.
                                    ret = !string.IsNullOrEmpty(url) ? alertGroupItem.IsValueTriggered(url) : false;
                                    if (ret)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case AvailableAlertSubtype.Complete_ReturnCode:
                        {
                            // The code comes from the final metric; with neither a regex nor a
                            // trigger range on the rule, ret stays false.
                            ushort returnCode = PageMetric.GetFinalMetric().ReturnCode;
                            // A zero return code is never matched; a regex rule compares the code
                            // as text, a range rule as a number.
                            if ((returnCode != 0) && alertGroupItem.HasRegexMatch)
                            {
                                ret = alertGroupItem.IsValueTriggered(returnCode.ToString(CultureInfo.InvariantCulture));
                            }
                            else if ((returnCode != 0) && alertGroupItem.HasTriggerRange)
                            {
                                ret = alertGroupItem.IsValueTriggered(returnCode);
                            }
                        }
                        break;
                    case AvailableAlertSubtype.Complete_ResponseHeaders:
                        {
                            string header = PageMetric.GetFinalMetric().HttpResponseHeaders;
                            // Headers are read from the final metric and passed to the rule as
                            // they are.
                            ret = alertGroupItem.IsValueTriggered(header);
                        }
                        break;
                }
            }

            // As with addresses, a page-failure rule turns a match into an error code on the final
            // metric instead of an alert. Unlisted subtypes, and any page that didn't fully load,
            // still fire.
            if (ret && alertGroupItem.DoTreatAsPageFailure)
            {
                ret = false;
                if (isFullyLoaded)
                {
                    SyntheticNodeWaterfallMetric metric = _pageMetric.GetFinalMetric();
                    switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                    {
                        case AvailableAlertSubtype.Complete_Content_Text:
                            metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralResponseContentMatch;
                            break;
                        case AvailableAlertSubtype.Complete_During_Transaction:
                            metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralTransactionUrlMatch;
                            break;
                        case AvailableAlertSubtype.Complete_Content_Regex:
                            metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralResponseContentRegexMatch;
                            break;
                        case AvailableAlertSubtype.Complete_ResponseHeaders:
                            metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralResponseHeadersMatch;
                            break;
                        case AvailableAlertSubtype.Complete_ReturnCode:
                            metric.ErrorCode = (ushort) SyntheticErrorCode.GeneralResponseCodeMatch;
                            break;
                        default:
                            ret = true;
                            break;
                    }
                }
                else
                {
                    ret = true; // critical
                }
            }
            return ret;
        }

        public void CheckPageMetricResponseCodeFailure(SyntheticNodeTest test)
        {
            // Starts from the final metric, so the parent walk covers the whole redirect chain
            // back to the page.
            CheckMetricResponseCodeFailure(test, _pageMetric.GetFinalMetric());
        }

        #endregion

        #endregion
    }
}
