/*
 * Holds one synthetic-node result for a single-URL task: per-phase timings, header and content
 * byte counts, request, host, connection and redirect counters, the final return code, and
 * optional content-zone and host-collection dictionaries. Values arrive either from Update, which
 * folds a test result's waterfall metric into running sums, or from a reader for the versioned
 * binary, JSON or XML layout, each mirrored by a writer. Totals such as first-byte, load,
 * server-response and throughput are derived on demand from the stored phases. Reporting pulls
 * values through GetMetricValue, AggregateMeasurement, GetDimensionKey and HandleMacros, each
 * falling back to the base class for keys it doesn't handle.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using static MivoRia.Common.Core.Utility.StringUtility;
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>Implements some basic Synthetic Node result data.
    /// <para>This class is designed to work with the standard Synthetic Node Synthetic Node Custom task
    /// which handles a single URL item. For service object tasks use <see cref="SyntheticNodeMultipleObjectTestResultsData"/></para></summary>
    public class SyntheticNodeSingleObjectRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSingleObjectRawData>
    {
        /// <summary>The current version of this single object version of the data object</summary>
        public const byte CurrentVersionValueSNO = 11;

        /// <summary>The name of this class</summary>
        public new const string ClassName = "SyntheticNodeSingleObjectRawData";

        /// <summary>The key used for randomization of the single object version</summary>
        public const string RandomizeVersionSNOKey = ClassName + ".Version";

        /// <summary>The key used for randomization of client time</summary>
        public const string RandomizeClientTimeMSecKey = ClassName + ".ClientTimeMSec";

        /// <summary>The key used for randomization of transaction connection time</summary>
        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";

        /// <summary>The key used for randomization of bulk byte count</summary>
        public const string RandomizeContentBytesKey = ClassName + ".ContentBytes";

        /// <summary>The key used for randomization of bulk byte count actual</summary>
        public const string RandomizeContentBytesActualKey = ClassName + ".ContentBytesActual";

        /// <summary>The key used for randomization of the count of total connections</summary>
        public const string RandomizeCountConnectionsKey = ClassName + ".CountConnections";

        /// <summary>The key used for randomization of the count of content zones</summary>
        public const string RandomizeCountContentZonesKey = ClassName + ".CountContentZones";

        /// <summary>The key used for randomization of the count of external hosts</summary>
        public const string RandomizeCountHostsKey = ClassName + ".CountHosts";

        /// <summary>The key used for randomization of the count of item errors</summary>
        public const string RandomizeCountItemErrorsKey = ClassName + ".CountItemErrors";

        /// <summary>The key used for randomization of the count of items</summary>
        public const string RandomizeCountItemsKey = ClassName + ".CountItems";

        /// <summary>The key used for randomization of the count of host collections</summary>
        public const string RandomizeCountHostCollectionsKey = ClassName + ".CountHostCollections";

        /// <summary>The key used for randomization of the count of redirects</summary>
        public const string RandomizeCountRedirectsKey = ClassName + ".CountRedirects";

        /// <summary>The key used for randomization of count of response-bytes self-zone</summary>
        public const string RandomizeCountResponseBytesSelfZoneKey = ClassName + ".CountResponseBytesSelfZone";

        /// <summary>The key used for randomization of dns time</summary>
        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

        /// <summary>The key used for randomization of error code</summary>
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";

        /// <summary>The key used for randomization of including content zones</summary>
        public const string RandomizeHasContentZonesKey = ClassName + ".HasContentZones";

        /// <summary>The key used for randomization of including host collections</summary>
        public const string RandomizeHasHostCollectionsKey = ClassName + ".HasHostCollections";

        /// <summary>The key used for randomization of header bytes</summary>
        public const string RandomizeHeaderBytesKey = ClassName + ".HeaderBytes";

        /// <summary>The key used for randomization of impact time msec self-zone</summary>
        public const string RandomizeImpactTimeMSecSelfZoneKey = ClassName + ".ImpactTimeMSecSelfZone";

        /// <summary>The key used for randomization of impact time msec 3rd party zone</summary>
        public const string RandomizeImpactTimeMSecThirdPartyZoneKey = ClassName + ".ImpactTimeMSecThirdPartyZone";

        /// <summary>The key used for randomization of isHttps</summary>
        public const string RandomizeIsSslKey = ClassName + ".IsSsl";

        /// <summary>The key used for randomization of page elements load time</summary>
        public const string RandomizePageElementsLoadTimeMSecKey = ClassName + ".PageElementsLoadTimeMSec";

        /// <summary>The key used for randomization of receive time</summary>
        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";

        /// <summary>The key used for randomization of redirect time</summary>
        public const string RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTimeMSec";

        /// <summary>The key used for randomization of return code</summary>
        public const string RandomizeReturnCodeKey = ClassName + ".ReturnCode";

        /// <summary>The key used for randomization of SSL connection time</summary>
        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";

        /// <summary>The key used for randomization of send time</summary>
        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";

        /// <summary>The key used for randomization of wait time</summary>
        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";

        /// <summary>The key used for randomization of wire time</summary>
        public const string RandomizeWireTimeMSecKey = ClassName + ".WireTimeMSec";

        /// <summary>
        /// Element names in the Timings group, shared by the JSON and XML readers and writers, so
        /// renaming one stops older stored documents from filling that field. Receive time is
        /// stored under "Load" and page-elements load time under "ContentLoad". The macro handler
        /// follows the same pairing and answers "timingload" with the receive time. The internal
        /// keys are also reachable by other types in the assembly, so a rename can reach beyond
        /// this class.
        /// </summary>
        internal const string JsonSubKeyDnsTimeMSec = "Dns";
        internal const string JsonSubKeyClientTimeMSec = "Client";
        internal const string JsonSubKeyConnectTimeMSec = "Connect";
        private const string JsonSubKeyImpactTimeMSecSelfZone = "ImpactSelf";
        private const string JsonSubKeyImpactTimeMSecThirdPartyZone = "ImpactThirdParty";
        internal const string JsonSubKeyRedirectTimeMSec = "Redirect";
        internal const string JsonSubKeySslTimeMSec = "Ssl";
        internal const string JsonSubKeySendTimeMSec = "Send";
        internal const string JsonSubKeyWaitTimeMSec = "Wait";
        internal const string JsonSubKeyWireTimeMSec = "Wire";
        internal const string JsonSubKeyReceiveTimeMSec = "Load";
        private const string JsonSubKeyPageElementsLoadTimeMSec = "ContentLoad";

        /// <summary>
        /// Names in the Counters group: item errors are stored under "FailedRequests" and the item
        /// count under "Requests". The redirect count has no constant here. Every JSON and XML
        /// method writes and reads it with the literal "Redirections", so a rename has to touch all
        /// four places together.
        /// </summary>
        private const string JsonSubKeyCountConnections = "Connections";
        private const string JsonSubKeyCountHosts = "Hosts";
        private const string JsonSubKeyCountItemErrors = "FailedRequests";
        private const string JsonSubKeyCountItems = "Requests";

        /// <summary>
        /// Byte counts sit one level deeper, under ByteCounters and then "Response", and the
        /// header, content and self-zone byte values live inside that inner group. "Response" and
        /// "Content" are internal, so other types in the assembly can see them.
        /// </summary>
        internal const string JsonKeyByteCountersResponse = "Response";
        private const string JsonSubKeyHeaderBytes = "Headers";
        internal const string JsonSubKeyContentBytes = "Content";
        private const string JsonSubKeySelfZoneBytes = "SelfZone";

        /// <summary>
        /// Redirect count held in a byte. Update saturates the running sum at 255: for example, 250
        /// stored plus 10 new redirect URLs gives 255. The JSON reader bounds input to the byte
        /// range.
        /// </summary>
        private byte _countRedirects;

        // serializable members
        private int? _clientTimeMSec;
        /// <summary>
        /// Nullable phase timings and byte counts, where null means the value was never recorded,
        /// which is not the same as 0. Update sets later phases to null once an earlier phase ends
        /// in error. The writers skip null values entirely, and most metric getters pass null
        /// through, so that result is left out of aggregation.
        /// </summary>
        private int? _connectTimeMSec;
        private int? _contentBytes;
        private int? _contentBytesActual;
        private int? _countResponseBytesSelfZone;
        private int? _dnsTimeMSec;
        private int? _headerBytes;
        private int? _impactTimeMSecSelfZone;
        private int? _impactTimeMSecThirdPartyZone;
        private int? _pageElementsLoadTimeMSec;
        private int? _receiveTimeMSec;
        private int? _redirectTimeMSec;
        private int? _sslTimeMSec;
        private int? _sendTimeMSec;
        private int? _waitTimeMSec;
        private int? _wireTimeMSec;

        /// <summary>
        /// Counters that are always present and default to 0. Update caps the item, host and
        /// connection sums at ushort.MaxValue, and the JSON reader bounds all four to the ushort
        /// range. JSON and XML write all four even when they are 0.
        /// </summary>
        private ushort _countConnections;
        private ushort _countHosts;
        private ushort _countItems;
        private ushort _countItemErrors;

        /// <summary>
        /// Zone and collection counts, kept apart from the dictionaries because a count can be
        /// recorded while the dictionary itself is not stored, as in monitor-level Update or when
        /// storage is disallowed. Null means no count was recorded, as after a binary read below
        /// version 4. CounterContentZones reports this field, while ContentZonesCount reports the
        /// dictionary size.
        /// </summary>
        private short? _countContentZones;
        private short? _countHostCollections;

        /// <summary>
        /// Content zones keyed by id. The ContentZoneDictionary setter recomputes the self-zone
        /// bytes and both impact times from this dictionary. The direct field assignments elsewhere
        /// in this class do not, so after them those derived fields keep their earlier values until
        /// UpdateZoneMetrics runs.
        /// </summary>
        private SyntheticNodeContentZoneDictionary _contentZoneDictionary;
        /// <summary>
        /// Full host-collection dictionary, filled by Update and by the JSON and XML readers but
        /// absent from the binary layout. UpdateHostDictionaryHash builds the hashed form from it,
        /// and PrepareForCache drops it.
        /// </summary>
        private SyntheticNodeHostCollectionDictionary _hostCollectionDictionary;
        /// <summary>
        /// Hashed host collections. This is the form the binary layout carries from version 8 on.
        /// HostCollectionsCount reports it, and Equals compares it only when binary data of version
        /// 8 or later is involved.
        /// </summary>
        private SyntheticNodeHostCollectionHashDictionary _hostCollectionHashDictionary;

        /// <summary>
        /// Collects each logable metric passed to Update so that _countHosts can be read back from
        /// it. It is created lazily and is not carried by the copy constructor or by any writer
        /// here. PrepareForCache discards it.
        /// </summary>
        protected MivoRia.Hawk.Common.BackEndDataObjects.Common.ExternalHostData _externalHostData;

        /// <summary>Gets and sets the client time in milliseconds</summary>
        public int? ClientTimeMSec { get { return _clientTimeMSec; } set { _clientTimeMSec = value; } }

        /// <summary>Gets and sets the connect time in milliseconds</summary>
        public int? ConnectTimeMSec { get { return _connectTimeMSec; } set { _connectTimeMSec = value; } }

        /// <summary>Gets and sets the bulk content byte counter</summary>
        public int? ContentBytes { get { return _contentBytes; } set { _contentBytes = value; } }

        /// <summary>Gets and sets the bulk content byte counter actual</summary>
        public int? ContentBytesActual { get { return _contentBytesActual; } set { _contentBytesActual = value; } }

        /// <summary>Gets the total size of the entire response in bytes</summary>
        public int? CountBytes { get { return GetSummedValueWithNullCheck(_headerBytes, _contentBytes); } }

        /// <summary>Gets the actual size of the entire response in bytes</summary>
        public int? CountBytesActual { get { return GetSummedValueWithNullCheck(_headerBytes, _versionSNO < 10 ? _contentBytes : _contentBytesActual); } }

        /// <summary>Gets and sets the total number of connections</summary>
        public ushort CountConnections { get { return _countConnections; } set { _countConnections = value; } }

        /// <summary>Gets and sets the total number of content zones</summary>
        public short? CountContentZones { get { return _countContentZones; } set { _countContentZones = value; } }

        /// <summary>Gets and sets the total number of host collections</summary>
        public short? CountHostCollections { get { return _countHostCollections; } set { _countHostCollections = value; } }

        /// <summary>Gets and sets the total number of external hosts</summary>
        public ushort CountHosts { get { return _countHosts; } set { _countHosts = value; } }

        /// <summary>Gets and sets the total number of items</summary>
        public ushort CountItems { get { return _countItems; } set { _countItems = value; } }

        /// <summary>Gets and sets the total number of item errors</summary>
        public ushort CountItemErrors { get { return _countItemErrors; } set { _countItemErrors = value; } }

        /// <summary>Gets and sets the total number of redirects</summary>
        public byte CountRedirects { get { return _countRedirects; } set { _countRedirects = value; } }

        /// <summary>Gets and sets the count of response bytes for the self zone</summary>
        public int? CountResponseBytesSelfZone { get { return _countResponseBytesSelfZone; } set { _countResponseBytesSelfZone = value; } }

        /// <summary>Gets and sets the dns time in milliseconds</summary>
        public int? DnsTimeMSec { get { return _dnsTimeMSec; } set { _dnsTimeMSec = value; } }

        /// <summary>Gets the user's first byte time in milliseconds</summary>
        public int? FirstByteTimeMSec { get { return GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec); } }

        /// <summary>Gets and sets the <see cref="SyntheticNodeHostCollectionDictionary"/> object</summary>
        public SyntheticNodeHostCollectionDictionary HostCollectionDictionary { get { return _hostCollectionDictionary; } protected set { _hostCollectionDictionary = value; } }

        /// <summary>Gets and sets the impact time msec self-zone</summary>
        public int? ImpactTimeMSecSelfZone { get { return _impactTimeMSecSelfZone; } set { _impactTimeMSecSelfZone = value; } }

        /// <summary>Gets and sets the impact time msec 3rd party zone</summary>
        public int? ImpactTimeMSecThirdPartyZone { get { return _impactTimeMSecThirdPartyZone; } set { _impactTimeMSecThirdPartyZone = value; } }

        /// <summary>Gets whether all response-code requirements are met</summary>
        public override bool IsPageAvailable { get { return IsPageAvailableStatic(ErrorCode, HasErrorLoad, HasErrorSsl, HasErrorObjectContentSystem, HasErrorTimeout, HasErrorPageContent, HasErrorOther); } }

        /// <summary>Gets and sets the header bytes</summary>
        public int? HeaderBytes { get { return _headerBytes; } set { _headerBytes = value; } }

        /// <summary>Gets the user's load time in milliseconds</summary>
        public int? LoadTimeMSec { get { return GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec); } }

        /// <summary>Gets and sets the page element load time in milliseconds</summary>
        public int? PageElementsLoadTimeMSec
        {
            // The getter fills a gap only for version-1 data, whose binary layout has no
            // page-elements field. When the value is absent and the load didn't fail, it is
            // rebuilt as total time minus first-byte time: TotalTimeMSec 3000 and
            // FirstByteTimeMSec 800 give 2200. For any other version, or after a load error, a
            // null field stays null.
            get
            {
                var value = _pageElementsLoadTimeMSec;
                if (_versionSNO == 1 && !value.HasValue && !HasErrorLoad)
                {
                    // A null first-byte sum is taken as 0 here, so the rebuilt value then equals
                    // the whole total time.
                    value = TotalTimeMSec - FirstByteTimeMSec.GetValueOrDefault();
                }
                return value;
            }
            // The setter stores exactly what it receives, and the version-1 rebuild exists only in
            // the getter. The binary, JSON and XML writers all use the field, so they never emit
            // the rebuilt value, while metrics and the monitor row read the property and do see
            // it.
            set { _pageElementsLoadTimeMSec = value; }
        }

        /// <summary>Gets and sets the receive time in milliseconds</summary>
        public int? ReceiveTimeMSec { get { return _receiveTimeMSec; } set { _receiveTimeMSec = value; } }

        /// <summary>Gets and sets the redirect time in milliseconds</summary>
        public int? RedirectTimeMSec { get { return _redirectTimeMSec; } set { _redirectTimeMSec = value; } }

        /// <summary>Gets and sets the return code of the final response</summary>
        public ushort ReturnCode { get; set; }

        /// <summary>Gets and sets the send time in milliseconds</summary>
        public int? SendTimeMSec { get { return _sendTimeMSec; } set { _sendTimeMSec = value; } }

        /// <summary>Gets and sets the ssl time in milliseconds</summary>
        public int? SslTimeMSec { get { return _sslTimeMSec; } set { _sslTimeMSec = value; } }

        /// <summary>Gets the server response time</summary>
        public int? ServerResponseTimeMSec { get => GetSummedValue(_connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec); }

        /// <summary>Gets the throughput of the initial page</summary>
        public double? Throughput { get { return (HasErrorLoad ? null : SyntheticUtility.CalculateThroughput(CountBytes ?? 0, (double)(WaitReceiveTimeMSec ?? 0))); } }

        /// <summary>Gets the wait + receive time in milliseconds</summary>
        public int? WaitReceiveTimeMSec { get => GetSummedValue(_waitTimeMSec, _receiveTimeMSec); }

        /// <summary>Gets and sets the wait time in milliseconds</summary>
        public int? WaitTimeMSec { get { return _waitTimeMSec; } set { _waitTimeMSec = value; } }

        /// <summary>Gets and sets the wire time in milliseconds</summary>
        public int? WireTimeMSec { get { return _wireTimeMSec; } set { _wireTimeMSec = value; } }

        /// <summary>Gets and sets the version within this single object format</summary>
        public byte VersionSNO { get { return _versionSNO; } private set { _versionSNO = MivoRia.Common.Core.IO.BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNO); } }

        /// <summary>Gets the JSON version of this single object format</summary>
        public override byte JsonVersion { get { return 1; } }

        /// <summary>Gets and sets the total size of content from all transactions</summary>
        public virtual int? ContentBytesTotal { get { return null; } set { } }

        /// <summary>Gets and sets the actual total size of content from all transactions</summary>
        public virtual int? ContentBytesTotalActual { get { return null; } set { } }

        /// <summary>Gets and sets the <see cref="SyntheticNodeContentZoneDictionary"/> object</summary>
        public override SyntheticNodeContentZoneDictionary ContentZoneDictionary
        {
            get { return _contentZoneDictionary; }
            // Used by Randomize and by derived types. Storing the dictionary and then running
            // UpdateZoneMetrics keeps the self-zone bytes and both impact times in step with it.
            // For SNO versions of 8 or below, or a null dictionary, those three fields are cleared
            // instead.
            protected set
            {
                _contentZoneDictionary = value;
                UpdateZoneMetrics(_contentZoneDictionary);
            }
        }

        /// <summary>Gets and sets the total size of headers from all transactions</summary>
        public virtual int? HeaderBytesTotal { get { return null; } set { } }

        /// <summary>Gets and sets the <see cref="SyntheticNodeHostCollectionHashDictionary"/> object</summary>
        public override SyntheticNodeHostCollectionHashDictionary HostCollectionHashDictionary { get { return _hostCollectionHashDictionary; } protected set { _hostCollectionHashDictionary = value; } }

        /// <summary>Gets a list of available non-datetime grouping keys (such as Pop, Sample, Device, Route, etc)</summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            // Builds a new list on every read, with ReturnCode first and then everything the base
            // class registers, so callers may change the returned list freely. GetDimensionKey
            // must keep its ReturnCode case to match this entry.
            get
            {
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>
                {
                    // order doesn't matter as long as all are supported
                    AvailableLightCustomReportNonDateKey.ReturnCode
                };
                list.AddRange(base.RegisteredDimensions);
                return list;
            }
        }

        /// <summary>Gets a list of available metric types</summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            // Also rebuilt on each read. Every metric in this literal has its own case in both
            // GetMetricValue and AggregateMeasurement, and a metric added here without those cases
            // falls through to the base implementations. Some handled metrics, such as
            // Availability, Rate and CounterBytesResponse, are not in this list.
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>
                {
                    // always available
                    AvailablePartitionTestReportMetricType.TimingClient,
                    AvailablePartitionTestReportMetricType.CounterConnections,
                    AvailablePartitionTestReportMetricType.TimingConnect,
                    AvailablePartitionTestReportMetricType.CounterContentZones,
                    AvailablePartitionTestReportMetricType.ContentZonesCount,
                    AvailablePartitionTestReportMetricType.TimingDns,
                    AvailablePartitionTestReportMetricType.ByteResponseSelfZone,
                    AvailablePartitionTestReportMetricType.CounterHosts,
                    AvailablePartitionTestReportMetricType.CounterBytes,
                    AvailablePartitionTestReportMetricType.CounterHostCollections,
                    AvailablePartitionTestReportMetricType.HostCollectionsCount,
                    AvailablePartitionTestReportMetricType.TimingImpactSelf,
                    AvailablePartitionTestReportMetricType.TimingImpactSelfPct,
                    AvailablePartitionTestReportMetricType.TimingImpactThirdParty,
                    AvailablePartitionTestReportMetricType.TimingImpactThirdPartyPct,
                    AvailablePartitionTestReportMetricType.CounterFailedRequests,
                    AvailablePartitionTestReportMetricType.CounterRequests,
                    AvailablePartitionTestReportMetricType.TimingLoad,
                    AvailablePartitionTestReportMetricType.CookieCollections,
                    AvailablePartitionTestReportMetricType.ContentZonesAvailable,
                    AvailablePartitionTestReportMetricType.ContentZonesUnavailable,
                    AvailablePartitionTestReportMetricType.HostCollectionsAvailable,
                    AvailablePartitionTestReportMetricType.HostCollectionsUnavailable,
                    AvailablePartitionTestReportMetricType.PageAvailability,
                    AvailablePartitionTestReportMetricType.AvailabilityFailureResponse,
                    AvailablePartitionTestReportMetricType.TimingReceive,
                    AvailablePartitionTestReportMetricType.Redirections,
                    AvailablePartitionTestReportMetricType.TimingRedirect,
                    AvailablePartitionTestReportMetricType.CounterAvgContentBytes,
                    AvailablePartitionTestReportMetricType.TimingSend,
                    AvailablePartitionTestReportMetricType.TimingServerResponse,
                    AvailablePartitionTestReportMetricType.TimingSsl,
                    AvailablePartitionTestReportMetricType.Throughput,
                    AvailablePartitionTestReportMetricType.TimingFirstByte,
                    AvailablePartitionTestReportMetricType.TimingLoadTotal,
                    AvailablePartitionTestReportMetricType.CounterBytesResponseActual,
                    AvailablePartitionTestReportMetricType.ThroughputTotal,
                    AvailablePartitionTestReportMetricType.TimingWaitReceive,
                    AvailablePartitionTestReportMetricType.TimingWait,
                    AvailablePartitionTestReportMetricType.TimingWire,
                };
                // Base metrics follow this class's own. The list is not de-duplicated, so a type
                // listed in both would appear twice.
                list.AddRange(base.RegisteredMetrics);
                return list;
            }
        }

        /// <summary>Gets the total load on all pages</summary>
        public override int? TotalLoadTimePageMSec { get { return LoadTimeMSec; } }

        /// <summary>Gets the total throughput of all transaction system communication</summary>
        public virtual double? TotalThroughput { get { return (HasErrorLoad ? null : SyntheticUtility.CalculateThroughput(CountBytes ?? 0, TotalTimeMSec)); } }

        /// <summary>
        /// Starts at the current version, 11, so a new instance writes the full binary layout.
        /// ReadNoEndOfRecord, the copy constructor and Randomize replace it.
        /// </summary>
        private byte _versionSNO = CurrentVersionValueSNO;

        /// <summary>Default constructor</summary>
        /// <remarks>This SNO is used by <see cref="SyntheticNodeMultipleObjectTestResultsData"/>.
        /// Always update this version number along with the updates</remarks>
        public SyntheticNodeSingleObjectRawData() : base() { }

        /// <summary>Copy constructor</summary>
        public SyntheticNodeSingleObjectRawData(SyntheticNodeSingleObjectRawData copyFrom) : base(copyFrom)
        {
            // Scalars and nullables are copied field by field, so the copy starts with identical
            // stored values, including the zone-derived fields, without UpdateZoneMetrics running
            // again. _externalHostData is not copied, so an Update on the copy counts hosts only
            // from metrics added afterwards.
            _clientTimeMSec = copyFrom._clientTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _contentBytes = copyFrom._contentBytes;
            _contentBytesActual = copyFrom._contentBytesActual;
            _countConnections = copyFrom._countConnections;
            _countContentZones = copyFrom._countContentZones;
            _countHostCollections = copyFrom._countHostCollections;
            _countHosts = copyFrom._countHosts;
            _countItemErrors = copyFrom._countItemErrors;
            _countItems = copyFrom._countItems;
            _countRedirects = copyFrom._countRedirects;
            _countResponseBytesSelfZone = copyFrom._countResponseBytesSelfZone;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _headerBytes = copyFrom._headerBytes;
            _impactTimeMSecSelfZone = copyFrom._impactTimeMSecSelfZone;
            _impactTimeMSecThirdPartyZone = copyFrom._impactTimeMSecThirdPartyZone;
            _pageElementsLoadTimeMSec = copyFrom._pageElementsLoadTimeMSec;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _redirectTimeMSec = copyFrom._redirectTimeMSec;
            ReturnCode = copyFrom.ReturnCode;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            // Carrying the SNO version over makes the copy write the same binary layout and apply
            // the same version rules in Equals, CountBytesActual and PageElementsLoadTimeMSec.
            _versionSNO = copyFrom._versionSNO;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _wireTimeMSec = copyFrom._wireTimeMSec;
            // Each dictionary is rebuilt through its own copy constructor rather than sharing the
            // reference, so adding to one instance's dictionary object leaves the other's
            // untouched. A null source dictionary stays null.
            if (null != copyFrom._contentZoneDictionary) _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(copyFrom._contentZoneDictionary);
            if (null != copyFrom._hostCollectionDictionary) _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(copyFrom._hostCollectionDictionary);
            if (null != copyFrom._hostCollectionHashDictionary) _hostCollectionHashDictionary = new SyntheticNodeHostCollectionHashDictionary(copyFrom._hostCollectionHashDictionary);
        }

        /// <summary>
        /// Hides the base method. The base layer's parameters are always requested for base version
        /// 4, whatever version is asked for. The requested version is applied only under
        /// RandomizeVersionSNOKey, checked against CurrentVersionValueSNO.
        /// </summary>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> @params = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, @params, CurrentVersionValueSNO, RandomizeVersionSNOKey);
        }

        /// <summary>
        /// Availability rule behind IsPageAvailable. An error code of 0 or less means the page is
        /// available whatever the flags say. A positive code makes it unavailable only if at least
        /// one of the six flags is set. For example, errorCode 12 with every flag false returns
        /// true, errorCode 12 with hasErrorTimeout returns false, and errorCode 0 with hasErrorLoad
        /// returns true.
        /// </summary>
        public static bool IsPageAvailableStatic(int errorCode, bool hasErrorLoad, bool hasErrorSsl, bool hasErrorObjectContentSystem, bool hasErrorTimeout, bool hasErrorPageContent, bool hasErrorOther)
        {
            var isAvailable = true;
            if (0 < errorCode)
            {
                isAvailable = !(hasErrorLoad || hasErrorSsl || hasErrorObjectContentSystem || hasErrorTimeout || hasErrorPageContent || hasErrorOther);
            }
            return isAvailable;
        }

        /// <summary>
        /// Decides whether a 4xx response status may be ignored. Status 200 with error code 55404
        /// is first mapped to 404, which counts as ignorable only for a benchmark. Status 403 is
        /// ignorable either way. Status 500, or any status below 400 without a mapped error code,
        /// is not ignorable.
        /// </summary>
        public static bool IsResponseErrorStatusCodeIgnorable(int errorCode, ushort statusCode, bool isBenchmark)
        {
            // when a task maps the HTTP error to an internal error, then evaluate based on the internal error instead
            if (statusCode < 400 && errorCode >= 55400 && errorCode < 55600)
            {
                // Error codes 55400 to 55599 map one-to-one onto statuses 400 to 599, so the cast
                // to ushort can't overflow. A status of 400 or more that is already present is
                // kept as it is.
                statusCode = (ushort)(400 + errorCode - 55400);
            }
            // 404 errors count for benchmarks, but are otherwise ignorable like other client errors
            return ((400 <= statusCode) && (500 > statusCode) && (isBenchmark || (404 != statusCode)));
        }

        /// <summary>
        /// Returns a copy made by the copy constructor. A derived type that doesn't override Clone
        /// gets back an object of this class, not of its own type.
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeSingleObjectRawData(this);
        }

        /// <summary>Writes this data to the binary writer</summary>
        public override void WriteNoEndOfRecord(System.IO.BinaryWriter writer)
        {
            // Base fields go first, then the SNO version byte, then eight nullable values and
            // three counters that every version carries, and ReadNoEndOfRecord must read in
            // exactly this order. The version field is passed by reference and the returned byte
            // is what gets stored, so the nested checks below use whatever the field holds after
            // that call.
            base.WriteNoEndOfRecord(writer);
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSNO, CurrentVersionValueSNO));
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _headerBytes);
            BinaryFileUtility.WriteNullable(writer, _contentBytes);
            writer.Write(_countHosts);
            writer.Write(_countItems);
            writer.Write(_countItemErrors);

            // Each nested level appends the fields one version introduced, so writing version N
            // emits every level up to N. For example, version 5 writes page-elements load,
            // connections, both zone counts, and wire and client time, then stops before the
            // redirect count. A new field belongs in a new innermost block, with a matching block
            // in ReadNoEndOfRecord and a higher CurrentVersionValueSNO.
            if (_versionSNO > 1)
            {
                BinaryFileUtility.WriteNullable(writer, _pageElementsLoadTimeMSec);

                if (_versionSNO > 2)
                {
                    writer.Write(_countConnections);

                    if (_versionSNO > 3)
                    {
                        // The properties return the fields unchanged, so these writes are the same
                        // as writing _countContentZones and _countHostCollections.
                        BinaryFileUtility.WriteNullable(writer, CountContentZones);
                        BinaryFileUtility.WriteNullable(writer, CountHostCollections);

                        if (_versionSNO > 4)
                        {
                            BinaryFileUtility.WriteNullable(writer, _wireTimeMSec);
                            BinaryFileUtility.WriteNullable(writer, _clientTimeMSec);

                            if (_versionSNO > 5)
                            {
                                writer.Write(_countRedirects);

                                if (_versionSNO > 6)
                                {
                                    BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);

                                    if (_versionSNO > 7)
                                    {
                                        // From version 8 the content zones and the hashed host
                                        // collections are written. No version of the binary layout
                                        // carries the full host-collection dictionary.
                                        BinaryFileUtility.WriteObject(writer, _contentZoneDictionary);
                                        BinaryFileUtility.WriteObject(writer, _hostCollectionHashDictionary);

                                        if (_versionSNO > 8)
                                        {
                                            BinaryFileUtility.WriteNullable(writer, _impactTimeMSecSelfZone);
                                            BinaryFileUtility.WriteNullable(writer, _impactTimeMSecThirdPartyZone);
                                            BinaryFileUtility.WriteNullable(writer, _countResponseBytesSelfZone);

                                            if (_versionSNO > 9)
                                            {
                                                BinaryFileUtility.WriteNullable(writer, _contentBytesActual);

                                                // The return code joined the layout in version 11,
                                                // so records below that version read back ReturnCode
                                                // 0.
                                                if (_versionSNO > 10)
                                                    writer.Write(ReturnCode);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Reads this data from the binary reader</summary>
        public override void ReadNoEndOfRecord(System.IO.BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The version byte goes straight into the field, not through the VersionSNO setter.
            // From here on it decides which nested blocks are read and how getters such as
            // CountBytesActual and PageElementsLoadTimeMSec behave.
            _versionSNO = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _headerBytes);
            BinaryFileUtility.ReadNullable(reader, out _contentBytes);
            _countHosts = reader.ReadUInt16();
            _countItems = reader.ReadUInt16();
            _countItemErrors = reader.ReadUInt16();

            // Every field that some older version lacks is reset before the nested blocks, so a
            // reused instance can't keep values from a previous record. For example, reading a
            // version-3 record leaves the wire, client, impact and redirect times null, both zone
            // counts null and ReturnCode 0. The full host-collection dictionary is cleared too,
            // because no binary version carries it.
            _clientTimeMSec = null;
            _contentBytesActual = null;
            _countConnections = 0;
            _countContentZones = null;
            _countHostCollections = null;
            _countRedirects = 0;
            _countResponseBytesSelfZone = null;
            _impactTimeMSecSelfZone = null;
            _impactTimeMSecThirdPartyZone = null;
            _pageElementsLoadTimeMSec = null;
            _redirectTimeMSec = null;
            ReturnCode = 0;
            _wireTimeMSec = null;
            _contentZoneDictionary = null;
            _hostCollectionDictionary = null;
            _hostCollectionHashDictionary = null;

            if (_versionSNO > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _pageElementsLoadTimeMSec);

                if (_versionSNO > 2)
                {
                    _countConnections = reader.ReadUInt16();

                    if (_versionSNO > 3)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _countContentZones);
                        BinaryFileUtility.ReadNullable(reader, out _countHostCollections);

                        if (_versionSNO > 4)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _wireTimeMSec);
                            BinaryFileUtility.ReadNullable(reader, out _clientTimeMSec);

                            if (_versionSNO > 5)
                            {
                                _countRedirects = reader.ReadByte();

                                if (_versionSNO > 6)
                                {
                                    BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);

                                    if (_versionSNO > 7)
                                    {
                                        // Dictionaries read back here bypass the
                                        // ContentZoneDictionary setter. The self-zone bytes and
                                        // impact times come instead from their own fields, read in
                                        // the version-9 block.
                                        BinaryFileUtility.ReadObject(reader, ref _contentZoneDictionary, false);
                                        BinaryFileUtility.ReadObject(reader, ref _hostCollectionHashDictionary, false);

                                        if (_versionSNO > 8)
                                        {
                                            BinaryFileUtility.ReadNullable(reader, out _impactTimeMSecSelfZone);
                                            BinaryFileUtility.ReadNullable(reader, out _impactTimeMSecThirdPartyZone);
                                            BinaryFileUtility.ReadNullable(reader, out _countResponseBytesSelfZone);

                                            if (_versionSNO > 9)
                                            {
                                                BinaryFileUtility.ReadNullable(reader, out _contentBytesActual);

                                                if (_versionSNO > 10)
                                                {
                                                    ReturnCode = reader.ReadUInt16();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Writes the SNO synthetic-node-service-monitor settings in the JSON format</summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Base values are written first, then four groups: Timings, ByteCounters.Response,
            // Counters and the zone dictionaries. Null timings and byte counts are left out rather
            // than written as null. Read leaves a field untouched when its key is missing, so a
            // round trip keeps nulls null.
            base.Write(dictionary);

            #region Timing

            // Gets the Timings sub-dictionary to fill, using a key from the base class. Each of
            // the twelve timing keys is added only for a field that holds a value.
            var subDict = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_connectTimeMSec.HasValue) subDict[JsonSubKeyConnectTimeMSec] = new JsonObject(_connectTimeMSec.Value);
            if (_dnsTimeMSec.HasValue) subDict[JsonSubKeyDnsTimeMSec] = new JsonObject(_dnsTimeMSec.Value);
            if (_pageElementsLoadTimeMSec.HasValue) subDict[JsonSubKeyPageElementsLoadTimeMSec] = new JsonObject(_pageElementsLoadTimeMSec.Value);
            if (_receiveTimeMSec.HasValue) subDict[JsonSubKeyReceiveTimeMSec] = new JsonObject(_receiveTimeMSec.Value);
            if (_redirectTimeMSec.HasValue) subDict[JsonSubKeyRedirectTimeMSec] = new JsonObject(_redirectTimeMSec.Value);
            if (_sendTimeMSec.HasValue) subDict[JsonSubKeySendTimeMSec] = new JsonObject(_sendTimeMSec.Value);
            if (_sslTimeMSec.HasValue) subDict[JsonSubKeySslTimeMSec] = new JsonObject(_sslTimeMSec.Value);
            if (_waitTimeMSec.HasValue) subDict[JsonSubKeyWaitTimeMSec] = new JsonObject(_waitTimeMSec.Value);
            if (_wireTimeMSec.HasValue) subDict[JsonSubKeyWireTimeMSec] = new JsonObject(_wireTimeMSec.Value);
            if (_clientTimeMSec.HasValue) subDict[JsonSubKeyClientTimeMSec] = new JsonObject(_clientTimeMSec.Value);
            if (_impactTimeMSecSelfZone.HasValue) subDict[JsonSubKeyImpactTimeMSecSelfZone] = new JsonObject(_impactTimeMSecSelfZone.Value);
            if (_impactTimeMSecThirdPartyZone.HasValue) subDict[JsonSubKeyImpactTimeMSecThirdPartyZone] = new JsonObject(_impactTimeMSecThirdPartyZone.Value);

            #endregion

            #region ByteCounts

            // to conserve memory these are written under ByteCounters.Response even though the data object has >Total< fields
            if (_contentBytes.HasValue || _headerBytes.HasValue || _countResponseBytesSelfZone.HasValue)
            {
                // The two-level ByteCounters.Response group is requested only when at least one of
                // the three byte values exists, so a result without byte counts adds no
                // byte-counter entries here.
                var subDictByteCounters = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                var subDictByteCountersResponse = JsonObject.GetJsonDictionaryForWriting(subDictByteCounters, JsonKeyByteCountersResponse);
                if (_contentBytes.HasValue) subDictByteCountersResponse[JsonSubKeyContentBytes] = new JsonObject(_contentBytes.Value);
                if (_headerBytes.HasValue) subDictByteCountersResponse[JsonSubKeyHeaderBytes] = new JsonObject(_headerBytes.Value);
                if (_countResponseBytesSelfZone.HasValue) subDictByteCountersResponse[JsonSubKeySelfZoneBytes] = new JsonObject(_countResponseBytesSelfZone.Value);
            }
            #endregion

            #region Counters

            // Counters are written unconditionally, zeros included, because their fields are
            // non-nullable. Only the redirect count is skipped when it is 0.
            subDict = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);
            subDict[JsonSubKeyCountConnections] = new JsonObject(_countConnections);
            subDict[JsonSubKeyCountHosts] = new JsonObject(_countHosts);
            subDict[JsonSubKeyCountItemErrors] = new JsonObject(_countItemErrors);
            subDict[JsonSubKeyCountItems] = new JsonObject(_countItems);
            if (0 < _countRedirects) subDict["Redirections"] = new JsonObject(_countRedirects);

            #endregion

            #region Zones

            // Zones go under the top-level keys "ContentZones" and "HostCollections", each
            // produced by the dictionary's own Write. The hashed host collections have no JSON
            // form, so JSON carries only the full dictionary.
            if (null != _contentZoneDictionary)
            {
                _contentZoneDictionary.Write(out JsonObject result);
                dictionary["ContentZones"] = result;
            }
            if (null != _hostCollectionDictionary)
            {
                _hostCollectionDictionary.Write(out JsonObject result);
                dictionary["HostCollections"] = result;
            }

            #endregion
        }

        /// <summary>Reads the SNO synthetic-node-service-monitor settings in the JSON format</summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // Mirrors Write: base first, then the same groups, each of them optional. An entry is
            // taken only when it is present and integer-valued. Fields whose key is missing or not
            // an integer keep their current values, because unlike the binary read nothing is
            // reset first.
            base.Read(dictionary);

            #region Timing

            JsonObject result;
            var subDict = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (null != subDict)
            {
                // Each timing passes through MathUtility.ValidateInt, with the full int range as
                // its bounds, before it is stored.
                if (subDict.TryGetValue(JsonSubKeyConnectTimeMSec, out result) && result.IsInteger) _connectTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyDnsTimeMSec, out result) && result.IsInteger) _dnsTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyPageElementsLoadTimeMSec, out result) && result.IsInteger) _pageElementsLoadTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyReceiveTimeMSec, out result) && result.IsInteger) _receiveTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyRedirectTimeMSec, out result) && result.IsInteger) _redirectTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeySendTimeMSec, out result) && result.IsInteger) _sendTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeySslTimeMSec, out result) && result.IsInteger) _sslTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyWaitTimeMSec, out result) && result.IsInteger) _waitTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyWireTimeMSec, out result) && result.IsInteger) _wireTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyClientTimeMSec, out result) && result.IsInteger) _clientTimeMSec = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyImpactTimeMSecSelfZone, out result) && result.IsInteger) _impactTimeMSecSelfZone = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                if (subDict.TryGetValue(JsonSubKeyImpactTimeMSecThirdPartyZone, out result) && result.IsInteger) _impactTimeMSecThirdPartyZone = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
            }

            #endregion
            #region ByteCounters

            // to conserve memory these are written under ByteCounters.Response even though the data object has >Total< fields
            var subDictByteCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (null != subDictByteCounters)
            {
                var subDictByteCountersResponse = JsonObject.GetJsonDictionaryForReading(subDictByteCounters, JsonKeyByteCountersResponse);
                if (null != subDictByteCountersResponse)
                {
                    // Only the nested ByteCounters.Response level is consulted, so byte values
                    // placed directly under ByteCounters are not read.
                    if (subDictByteCountersResponse.TryGetValue(JsonSubKeyContentBytes, out result) && result.IsInteger) _contentBytes = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                    if (subDictByteCountersResponse.TryGetValue(JsonSubKeyHeaderBytes, out result) && result.IsInteger) _headerBytes = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                    if (subDictByteCountersResponse.TryGetValue(JsonSubKeySelfZoneBytes, out result) && result.IsInteger) _countResponseBytesSelfZone = MathUtility.ValidateInt(result.IntegerObject, int.MaxValue, int.MinValue);
                }
            }
            #endregion
            #region Counters

            subDict = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (null != subDict)
            {
                // Counters are bounded to the ushort range, and the redirect count to the byte
                // range, matching the field types.
                if (subDict.TryGetValue(JsonSubKeyCountConnections, out result) && result.IsInteger) _countConnections = MathUtility.ValidateUShort(result.IntegerObject, ushort.MaxValue, ushort.MinValue);
                if (subDict.TryGetValue(JsonSubKeyCountHosts, out result) && result.IsInteger) _countHosts = MathUtility.ValidateUShort(result.IntegerObject, ushort.MaxValue, ushort.MinValue);
                if (subDict.TryGetValue(JsonSubKeyCountItemErrors, out result) && result.IsInteger) _countItemErrors = MathUtility.ValidateUShort(result.IntegerObject, ushort.MaxValue, ushort.MinValue);
                if (subDict.TryGetValue(JsonSubKeyCountItems, out result) && result.IsInteger) _countItems = MathUtility.ValidateUShort(result.IntegerObject, ushort.MaxValue, ushort.MinValue);
                if (subDict.TryGetValue("Redirections", out result) && result.IsInteger) _countRedirects = MathUtility.ValidateByte(result.IntegerObject, byte.MaxValue, byte.MinValue);
            }

            #endregion
            #region Zone

            // Each zone dictionary is rebuilt from scratch whenever its key exists, replacing any
            // earlier one. Assigning the field directly skips UpdateZoneMetrics, so the self-zone
            // bytes and impact times come only from their own timing and byte-counter keys.
            if (dictionary.TryGetValue("ContentZones", out result))
            {
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
                _contentZoneDictionary.Read(result);
            }
            if (dictionary.TryGetValue("HostCollections", out result))
            {
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
                _hostCollectionDictionary.Read(result);
            }

            #endregion
        }

        /// <summary>Writes this data to the specified <see cref="XmlNode"/>.</summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Uses the same layout as the JSON writer, with the same constants as element names:
            // Timings, ByteCounters/Response, Counters, then zone children. A null value produces
            // no element, so the XML reader can't tell it apart from an absent one.
            base.Write(parent, document);

            #region Timings

            var subDict = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (_connectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyConnectTimeMSec, _connectTimeMSec.Value);
            if (_dnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyDnsTimeMSec, _dnsTimeMSec.Value);
            if (_pageElementsLoadTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyPageElementsLoadTimeMSec, _pageElementsLoadTimeMSec.Value);
            if (_receiveTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyReceiveTimeMSec, _receiveTimeMSec.Value);
            if (_redirectTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyRedirectTimeMSec, _redirectTimeMSec.Value);
            if (_sendTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeySendTimeMSec, _sendTimeMSec.Value);
            if (_sslTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeySslTimeMSec, _sslTimeMSec.Value);
            if (_waitTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyWaitTimeMSec, _waitTimeMSec.Value);
            if (_wireTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyWireTimeMSec, _wireTimeMSec.Value);
            if (_clientTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyClientTimeMSec, _clientTimeMSec.Value);
            if (_impactTimeMSecSelfZone.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyImpactTimeMSecSelfZone, _impactTimeMSecSelfZone.Value);
            if (_impactTimeMSecThirdPartyZone.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyImpactTimeMSecThirdPartyZone, _impactTimeMSecThirdPartyZone.Value);

            #endregion

            #region Byte Counts

            // to conserve memory these are written under ByteCounters.Response even though the data object has >Total< fields
            if (_contentBytes.HasValue || _headerBytes.HasValue || _countResponseBytesSelfZone.HasValue)
            {
                var subDictByteCounters = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                var subDictByteCountersResponse = XmlUtility.GetXmlNodeForWriting(subDictByteCounters, document, JsonKeyByteCountersResponse);
                if (_contentBytes.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDictByteCountersResponse, document, JsonSubKeyContentBytes, _contentBytes.Value);
                if (_headerBytes.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDictByteCountersResponse, document, JsonSubKeyHeaderBytes, _headerBytes.Value);
                if (_countResponseBytesSelfZone.HasValue) XmlUtility.GetXmlNodeForWritingValue(subDictByteCountersResponse, document, JsonSubKeySelfZoneBytes, _countResponseBytesSelfZone.Value);
            }
            #endregion

            #region Counters

            // The Counters element is always written with all four counts. Redirections appears
            // only when positive, so a missing element reads back as the existing value, which is
            // 0 on a new or cleared instance.
            subDict = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyCounters);
            XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyCountConnections, _countConnections);
            XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyCountHosts, _countHosts);
            XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyCountItemErrors, _countItemErrors);
            XmlUtility.GetXmlNodeForWritingValue(subDict, document, JsonSubKeyCountItems, _countItems);
            if (0 < _countRedirects) XmlUtility.GetXmlNodeForWritingValue(subDict, document, "Redirections", _countRedirects);

            #endregion

            #region Zones

            // Zone dictionaries write their entries as children of a "ContentZones" or
            // "HostCollections" element. As in JSON, the hashed collections are not written.
            if (null != _contentZoneDictionary)
            {
                var subDictZones = XmlUtility.GetXmlNodeForWriting(parent, document, "ContentZones");
                _contentZoneDictionary.WriteChildren(subDictZones, document);
            }
            if (null != _hostCollectionDictionary)
            {
                var subDictZones = XmlUtility.GetXmlNodeForWriting(parent, document, "HostCollections");
                _hostCollectionDictionary.WriteChildren(subDictZones, document);
            }

            #endregion
        }

        /// <summary>Reads this data from the specified <see cref="XmlNode"/>.</summary>
        public override void Read(XmlNode parent)
        {
            // Mirrors the XML writer, and fields whose element is missing keep their current
            // values. Timings and byte counts are read with GetXmlNodeInt, counters with
            // GetXmlNodeUShort and redirects with GetXmlNodeByte, so each value is converted to
            // its field's own type.
            base.Read(parent);

            #region Timings

            XmlNode child;
            var subDict = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (null != subDict)
            {
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyConnectTimeMSec);
                if (null != child) _connectTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyDnsTimeMSec);
                if (null != child) _dnsTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyPageElementsLoadTimeMSec);
                if (null != child) _pageElementsLoadTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyReceiveTimeMSec);
                if (null != child) _receiveTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyRedirectTimeMSec);
                if (null != child) _redirectTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeySendTimeMSec);
                if (null != child) _sendTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeySslTimeMSec);
                if (null != child) _sslTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyWaitTimeMSec);
                if (null != child) _waitTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyWireTimeMSec);
                if (null != child) _wireTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyClientTimeMSec);
                if (null != child) _clientTimeMSec = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyImpactTimeMSecSelfZone);
                if (null != child) _impactTimeMSecSelfZone = XmlUtility.GetXmlNodeInt(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyImpactTimeMSecThirdPartyZone);
                if (null != child) _impactTimeMSecThirdPartyZone = XmlUtility.GetXmlNodeInt(child);
            }

            #endregion

            #region ByteCounts

            // to conserve memory these are written under ByteCounters.Response even though the data object has >Total< fields
            var subDictByteCounters = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (null != subDictByteCounters)
            {
                var subDictByteCountersResponse = XmlUtility.GetXmlNodeForReading(subDictByteCounters, JsonKeyByteCountersResponse);
                if (null != subDictByteCountersResponse)
                {
                    child = XmlUtility.GetXmlNodeForReading(subDictByteCountersResponse, JsonSubKeyContentBytes);
                    if (null != child) _contentBytes = XmlUtility.GetXmlNodeInt(child);
                    child = XmlUtility.GetXmlNodeForReading(subDictByteCountersResponse, JsonSubKeyHeaderBytes);
                    if (null != child) _headerBytes = XmlUtility.GetXmlNodeInt(child);
                    child = XmlUtility.GetXmlNodeForReading(subDictByteCountersResponse, JsonSubKeySelfZoneBytes);
                    if (null != child) _countResponseBytesSelfZone = XmlUtility.GetXmlNodeInt(child);
                }
            }
            #endregion

            #region Counters

            subDict = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCounters);
            if (null != subDict)
            {
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyCountConnections);
                if (null != child) _countConnections = XmlUtility.GetXmlNodeUShort(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyCountHosts);
                if (null != child) _countHosts = XmlUtility.GetXmlNodeUShort(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyCountItemErrors);
                if (null != child) _countItemErrors = XmlUtility.GetXmlNodeUShort(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, JsonSubKeyCountItems);
                if (null != child) _countItems = XmlUtility.GetXmlNodeUShort(child);
                child = XmlUtility.GetXmlNodeForReading(subDict, "Redirections");
                if (null != child) _countRedirects = XmlUtility.GetXmlNodeByte(child);
            }

            #endregion

            #region Zones

            // A ContentZones or HostCollections element replaces the dictionary with a fresh one
            // filled by ReadChildren. As with JSON, the zone-derived fields are not recomputed
            // here.
            var subDictZones = XmlUtility.GetXmlNodeForReading(parent, "ContentZones");
            if (null != subDictZones)
            {
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
                _contentZoneDictionary.ReadChildren(subDictZones);
            }
            subDictZones = XmlUtility.GetXmlNodeForReading(parent, "HostCollections");
            if (null != subDictZones)
            {
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
                _hostCollectionDictionary.ReadChildren(subDictZones);
            }

            #endregion
        }

        /// <summary>
        /// Typed dispatch: returns false for null or any other type, and otherwise runs the
        /// field-by-field comparison below.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            return ((other is SyntheticNodeSingleObjectRawData v) && Equals(v));
        }

        /// <summary>
        /// other must not be null, because it is dereferenced at once. The comparison is stricter
        /// when either side came from binary. Then the SNO version, redirect count, both zone
        /// counts, actual content bytes and ReturnCode must also match, several of which the JSON
        /// and XML layouts don't carry.
        /// </summary>
        public bool Equals(SyntheticNodeSingleObjectRawData other)
        {
            // inclusive is true when either side was read from binary. In that case the full
            // host-collection dictionary is skipped, since binary never carries it.
            bool inclusive = IsReadFromBinary || other.IsReadFromBinary;
            // isVersion8 is true when either side is SNO version 8 or later. With binary involved,
            // content zones and hashed collections are compared only then. For example, two
            // version-7 binary records skip both, while without binary the content zones are
            // always compared.
            bool isVersion8 = VersionSNO >= 8 || other.VersionSNO >= 8;
            // Most timings and byte counts compare through GetValueOrDefault, so null equals 0
            // there. The impact times and self-zone bytes compare as nullables, so null differs
            // from 0. For example, _dnsTimeMSec null against 0 matches, but
            // _impactTimeMSecSelfZone null against 0 does not.
            bool matched = base.Equals(other) &&
                (!inclusive || _versionSNO.Equals(other._versionSNO)) &&
                _dnsTimeMSec.GetValueOrDefault().Equals(other._dnsTimeMSec.GetValueOrDefault()) &&
                _connectTimeMSec.GetValueOrDefault().Equals(other._connectTimeMSec.GetValueOrDefault()) &&
                _sslTimeMSec.GetValueOrDefault().Equals(other._sslTimeMSec.GetValueOrDefault()) &&
                _sendTimeMSec.GetValueOrDefault().Equals(other._sendTimeMSec.GetValueOrDefault()) &&
                _waitTimeMSec.GetValueOrDefault().Equals(other._waitTimeMSec.GetValueOrDefault()) &&
                _receiveTimeMSec.GetValueOrDefault().Equals(other._receiveTimeMSec.GetValueOrDefault()) &&
                _redirectTimeMSec.GetValueOrDefault().Equals(other._redirectTimeMSec.GetValueOrDefault()) &&
                _impactTimeMSecSelfZone.Equals(other._impactTimeMSecSelfZone) &&
                _impactTimeMSecThirdPartyZone.Equals(other._impactTimeMSecThirdPartyZone) &&
                _countResponseBytesSelfZone.Equals(other._countResponseBytesSelfZone) &&
                _headerBytes.GetValueOrDefault().Equals(other._headerBytes.GetValueOrDefault()) &&
                _contentBytes.GetValueOrDefault().Equals(other._contentBytes.GetValueOrDefault()) &&
                _countConnections.Equals(other._countConnections) &&
                _countHosts.Equals(other._countHosts) &&
                _countItems.Equals(other._countItems) &&
                _countItemErrors.Equals(other._countItemErrors) &&
                (!inclusive || (_countRedirects.Equals(other._countRedirects) &&
                    _countContentZones == other._countContentZones &&
                    _countHostCollections == other._countHostCollections &&
                    _contentBytesActual == other._contentBytesActual &&
                    ReturnCode.Equals(other.ReturnCode))) &&
            (_pageElementsLoadTimeMSec.GetValueOrDefault().Equals(other._pageElementsLoadTimeMSec.GetValueOrDefault())) &&
                _wireTimeMSec.GetValueOrDefault().Equals(other._wireTimeMSec.GetValueOrDefault()) &&
                _clientTimeMSec.GetValueOrDefault().Equals(other._clientTimeMSec.GetValueOrDefault()) &&
                ((inclusive && !isVersion8) || MivoRia.Common.Core.Utility.ObjectUtility.Equals(_contentZoneDictionary, other._contentZoneDictionary)) &&
                (inclusive || MivoRia.Common.Core.Utility.ObjectUtility.Equals(_hostCollectionDictionary, other._hostCollectionDictionary)) &&
                (!inclusive || !isVersion8 || MivoRia.Common.Core.Utility.ObjectUtility.Equals(_hostCollectionHashDictionary, other._hostCollectionHashDictionary));
            return matched;
        }

        /// <summary>Randomizes this data</summary>
        /// <param name="parameters">The already populated randomize setting that can be randomized within</param>
        public override void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            // Fills random test values within the static parameter ranges below and stops the
            // timing chain at the phase the random error code interrupts. Counts are kept
            // consistent: items are never below hosts and errors never above items. For example,
            // 12 hosts and a random item count of 5 give 12 items, and 3 random errors then stay
            // 3.
            base.Randomize(parameters);
            // Goes through the VersionSNO setter, so the random version is checked by
            // ValidateVersionForReading against the current version. The default parameter offers
            // only version 11.
            VersionSNO = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNO);
            // The error code stays in a local and is stored in ErrorCode only at the end, so the
            // phase checks below test the local directly.
            ushort errorCode = RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            _countHosts = RandomizeUtility.RandomUShort(parameters, RandomizeCountHosts);
            _countItems = Math.Max(_countHosts, (ushort)RandomizeUtility.RandomUShort(parameters, RandomizeCountItems));
            _countItemErrors = Math.Min(_countItems, (ushort)RandomizeUtility.RandomUShort(parameters, RandomizeCountItemErrors));

            // DNS time is always drawn. Each later phase is drawn only if the error code doesn't
            // stop at an earlier one, so a DNS error leaves connect through receive at their
            // previous values, which are null on a new or cleared instance.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            if (!SyntheticNodeWaterfallMetric.IsErrorDns(errorCode))
            {
                _connectTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);
                if (!SyntheticNodeWaterfallMetric.IsErrorConnection(errorCode))
                {
                    // SSL time exists only when the random SSL flag is set, and an SSL error can
                    // cut the chain only when it is.
                    bool isSsl = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl);
                    if (isSsl) _sslTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                    if (!isSsl || !SyntheticNodeWaterfallMetric.IsErrorSsl(errorCode))
                    {
                        _sendTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);
                        if (!SyntheticNodeWaterfallMetric.IsErrorNoResponse(errorCode))
                        {
                            _waitTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);
                            if (!SyntheticNodeWaterfallMetric.IsErrorResponse(errorCode))
                            {
                                _receiveTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                                _headerBytes = (int)RandomizeUtility.RandomInt(parameters, RandomizeHeaderBytes);
                                _contentBytes = (int)RandomizeUtility.RandomInt(parameters, RandomizeContentBytes);
                                // Page-elements load is drawn only above version 1, matching the
                                // binary layout, which omits it for version 1.
                                if (_versionSNO > 1)
                                {
                                    _pageElementsLoadTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizePageElementsLoadTimeMSec);
                                }
                            }
                        }
                    }
                }
            }

            // Version-gated fields follow the same nesting as the binary layout, so a record
            // randomized at version N fills only what version N can store.
            if (_versionSNO > 2)
            {
                _countConnections = RandomizeUtility.RandomUShort(parameters, RandomizeCountConnections);

                if (_versionSNO > 3)
                {
                    // Assigning ContentZoneDictionary through the property runs UpdateZoneMetrics.
                    // For version 8 and above, this dictionary is replaced below by one built from
                    // CountContentZones, and the impact and self-zone fields are redrawn from
                    // version 9.
                    bool hasContentZones = RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentZones);
                    if (hasContentZones) ContentZoneDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneDictionary>(parameters);
                    bool hasHostCollections = RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostCollections);
                    if (hasHostCollections) _hostCollectionDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionDictionary>(parameters);
                    // Counts are set only when the matching flag came up true, and they are drawn
                    // from 2 to 10, so the loops below build at least two entries whenever they
                    // run.
                    if (hasContentZones) CountContentZones = RandomizeUtility.RandomShort(parameters, RandomizeCountContentZones);
                    if (hasHostCollections) CountHostCollections = RandomizeUtility.RandomShort(parameters, RandomizeCountHostCollections);

                    if (_versionSNO > 4)
                    {
                        _wireTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeWireTimeMSec);
                        _clientTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeClientTimeMSec);

                        if (_versionSNO > 5)
                        {
                            _countRedirects = (byte)RandomizeUtility.RandomByte(parameters, RandomizeCountRedirects);

                            if (_versionSNO > 6)
                            {
                                // Redirect time is drawn only when there is at least one redirect;
                                // otherwise it keeps its previous value.
                                if (0 < _countRedirects) _redirectTimeMSec = (int)RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);

                                if (_versionSNO > 7)
                                {
                                    // scheme and collection randomization
                                    short count = CountContentZones ?? 0;
                                    // Zone ids are assigned consecutively from 1 so that each
                                    // entry in the new dictionary is unique. For example, a count
                                    // of 3 yields ids 1, 2 and 3.
                                    if (0 < count)
                                    {
                                        _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
                                        for (short i = 0; i < count; i++)
                                        {
                                            var item = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneData>(parameters);
                                            // assign consecutive unique id's per randomization
                                            item.ContentZoneId = (short)(i + 1);
                                            _contentZoneDictionary.Add(item);
                                        }
                                    }
                                    // Host collections get a numeric prefix on their random names,
                                    // such as "1.x" and "2.x", so repeated random names can't
                                    // collide. Each one is marked to store its name by hash.
                                    count = CountHostCollections ?? 0;
                                    if (0 < count)
                                    {
                                        _hostCollectionHashDictionary = new SyntheticNodeHostCollectionHashDictionary();
                                        for (short i = 0; i < count; i++)
                                        {
                                            var item = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionData>(parameters);
                                            item.StoreNameByHash = true;
                                            item.Name = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", i + 1, item.Name);
                                            _hostCollectionHashDictionary.Add(item);
                                        }
                                    }

                                    if (_versionSNO > 8)
                                    {
                                        // From version 9 the impact times and self-zone bytes are
                                        // drawn outright, overwriting any values UpdateZoneMetrics
                                        // set earlier.
                                        _impactTimeMSecSelfZone = (int)RandomizeUtility.RandomInt(parameters, RandomizeImpactTimeMSecSelfZone);
                                        _impactTimeMSecThirdPartyZone = (int)RandomizeUtility.RandomInt(parameters, RandomizeImpactTimeMSecThirdPartyZone);
                                        _countResponseBytesSelfZone = (int)RandomizeUtility.RandomInt(parameters, RandomizeCountResponseBytesSelfZone);

                                        if (_versionSNO > 9)
                                        {
                                            // Actual content bytes are capped by the content
                                            // bytes. When content bytes were never drawn because
                                            // of an earlier error, the cap is 0. For example, a
                                            // random 5000 against 3000 content bytes stores 3000.
                                            _contentBytesActual = Math.Min(RandomizeUtility.RandomInt(parameters, RandomizeContentBytesActual), _contentBytes ?? 0);

                                            if (_versionSNO > 10)
                                            {
                                                // From version 11 a return code is drawn only when
                                                // no error flag is set or when the error is a
                                                // response error.
                                                if (!HasErrorAny || HasErrorResponse)
                                                    ReturnCode = (ushort)RandomizeUtility.RandomUShort(parameters, RandomizeReturnCode);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The base version, not the SNO version, decides whether the error code is stored. For
            // base version 1, ErrorCode is left untouched.
            if (Version > 1) ErrorCode = errorCode;
        }

        /// <summary>Clears all data</summary>
        public override void Clear()
        {
            // Resets every stored value but leaves _versionSNO and _externalHostData as they are.
            // A cleared instance therefore keeps its binary layout version and any host tally
            // gathered by earlier Update calls.
            base.Clear();

            _clientTimeMSec = null;
            _connectTimeMSec = null;
            _contentBytes = null;
            _contentBytesActual = null;
            _contentZoneDictionary = null;
            _countConnections = 0;
            _countContentZones = null;
            _countHostCollections = null;
            _countHosts = 0;
            _countItemErrors = 0;
            _countItems = 0;
            _countRedirects = 0;
            _countResponseBytesSelfZone = null;
            _dnsTimeMSec = null;
            _headerBytes = null;
            _hostCollectionDictionary = null;
            _hostCollectionHashDictionary = null;
            _impactTimeMSecSelfZone = null;
            _impactTimeMSecThirdPartyZone = null;
            _pageElementsLoadTimeMSec = null;
            _receiveTimeMSec = null;
            _redirectTimeMSec = null;
            ReturnCode = 0;
            _sendTimeMSec = null;
            _sslTimeMSec = null;
            _waitTimeMSec = null;
            _wireTimeMSec = null;
        }

        /// <summary>Updates this data object with all the information from the data object passed in.</summary>
        /// <param name="data">The data to add</param>
        /// <param name="useTransactionValue">True to aggregate contents of zones and collections by host name, or False to force aggregation by content zone id and collection names</param>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Only single-object test results are accepted. Anything else returns before
            // base.Update, leaving this object unchanged.
            SyntheticNodeSingleObjectTestResultsData testData = data as SyntheticNodeSingleObjectTestResultsData;
            if (null == testData) return;
            base.Update(data, useTransactionValue);

            // metric covers the whole page load, while finalMetric from GetFinalMetric supplies
            // the cached, cancelled, return-code, response-content and cookie state. A page that
            // wasn't loaded entirely, or whose final part was cancelled, sets HasErrorLoad.
            SyntheticNodeWaterfallMetric metric = testData.PageMetric;
            SyntheticNodeWaterfallMetric finalMetric = metric.GetFinalMetric();
            bool isCachedAny = finalMetric.IsCached;
            bool isLoadedEntirely = metric.IsLoadedEntirely && !finalMetric.IsCancelledError;
            ushort errorCodeAny = metric.ErrorCodeAny;
            if (!isLoadedEntirely) HasErrorLoad = true;
            // HasErrorOther is set only for a nonzero code that IsErrorOther accepts. This method
            // only ever sets these two flags, so they build up across calls.
            if (0 != errorCodeAny && SyntheticNodeWaterfallMetric.IsErrorOther(errorCodeAny)) HasErrorOther = true;

            // overall info
            if (0 == _countConnections) _countConnections = (ushort)Math.Min(ushort.MaxValue, useTransactionValue ? testData.CountConnectionsTransaction : testData.CountConnections);
            // The return code always comes from the latest call and overwrites earlier ones. The
            // connection count just above, by contrast, is taken only while it is still 0, from
            // the transaction or the plain count as useTransactionValue picks, and is capped at
            // ushort.MaxValue.
            ReturnCode = finalMetric.ReturnCode;

            // Byte counts come from the root metric. They are added below only for logable,
            // uncached data, so cache hits don't inflate the sizes.
            int headerBytes = metric.GetHeaderBytes(); // root page load
            int contentBytes = metric.GetContentBytes();
            int contentBytesActual = metric.GetContentBytesActual();

            // Headers are recorded when the page loaded fully, or when any header bytes arrived
            // despite an error. HeaderBytesTotal's setter discards values in this class, so that
            // total only builds up in a derived type that overrides it.
            if (isLoadedEntirely || 0 < headerBytes) // record header even on error
            {
                if (data.IsLogable && !isCachedAny) // don't allow cached data to appear as load time
                {
                    _headerBytes = _headerBytes.GetValueOrDefault() + headerBytes;
                    HeaderBytesTotal = HeaderBytesTotal.GetValueOrDefault() + headerBytes;
                }
            }

            // Content and actual content bytes are added under the same pair of conditions, so
            // both grow together. ContentBytesTotal and ContentBytesTotalActual likewise hold
            // values only in an overriding type.
            if (isLoadedEntirely || 0 < contentBytes) // record content even on error
            {
                if (data.IsLogable && !isCachedAny) // don't allow cached data to appear as load time
                {
                    _contentBytes = _contentBytes.GetValueOrDefault() + contentBytes;
                    _contentBytesActual = _contentBytesActual.GetValueOrDefault() + contentBytesActual;
                    ContentBytesTotal = ContentBytesTotal.GetValueOrDefault() + contentBytes;
                    ContentBytesTotalActual = ContentBytesTotalActual.GetValueOrDefault() + contentBytesActual;
                }
            }

            // to count for metrics, non logging/alert retries cannot contribute
            if (data.IsLogable)
            {
                // Everything in this branch runs only for logable data. The header and
                // response-content capture flags, once set, stay set.
                if (metric.HasCapturedHeaders) HasCapturedHeaders = true;
                if (finalMetric.HasCapturedResponseContent) HasCapturedResponseContent = true;

                // The item count is summed and capped: 65000 stored plus 1000 items gives 65535.
                // One item error is counted for each call whose test data reports a page error.
                _countItems = (ushort)Math.Min(ushort.MaxValue, _countItems + (ushort)metric.GetTotalItems());
                if (testData.HasErrorPage) _countItemErrors++;
                _countRedirects = (byte)Math.Min(byte.MaxValue, _countRedirects + metric.CountRedirectUrls);

                // Redirect time builds up only when the metric carries redirect data, so it stays
                // null for results without redirects.
                if (metric.HasRedirectMetric)
                {
                    _redirectTimeMSec = _redirectTimeMSec.GetValueOrDefault() + metric.RedirectTimeMSecFull;
                }

                // Any accumulated item error marks the whole result with HasErrorAny.
                if (0 < _countItemErrors) HasErrorAny = true;

                // Every logable metric is added to the shared host data, so _countHosts is read
                // from everything gathered so far, capped at ushort.MaxValue, rather than from
                // this call alone.
                if (null == _externalHostData) _externalHostData = new MivoRia.Hawk.Common.BackEndDataObjects.Common.ExternalHostData();
                _externalHostData.Add(metric);
                _countHosts = (ushort)Math.Min(ushort.MaxValue, _externalHostData.CountHosts);
                if (finalMetric.HasCookieCollections) HasCookieCollections = true;

                // Phase cascade: each phase's time is added when it is positive or when no error
                // has occurred so far, and the first phase failing that test plus every later
                // phase are set to null. For example, DNS 40 ms clean and connect 0 ms with a
                // connection error adds 40 to DNS and nulls the connect, SSL, send, wait and
                // receive times. Connect 120 ms with the same error is still added, and the chain
                // then stops at SSL.
                bool hasError = metric.IsDnsErrorAny;
                var time = metric.DnsTimeMSecNormalizedFull;
                if (0 < time || !hasError)
                {
                    _dnsTimeMSec = _dnsTimeMSec.GetValueOrDefault() + time;
                    hasError = hasError || metric.IsConnectionErrorAny;
                    time = metric.ConnectTimeMSecNormalizedFull;
                    if (0 < time || !hasError)
                    {
                        _connectTimeMSec = _connectTimeMSec.GetValueOrDefault() + time;

                        // SSL time is taken only for HTTPS. For plain HTTP the time stays 0 and
                        // _sslTimeMSec is left untouched, which the summed totals treat as 0.
                        // HasErrorSsl is overwritten from this metric, not OR-ed with earlier
                        // values.
                        bool isHttpsAny = metric.IsHttpsAny;
                        time = 0;
                        if (isHttpsAny)
                        {
                            time = metric.SslTimeMSecNormalizedFull;
                            this.HasErrorSsl = metric.IsSslErrorAny;
                            hasError = hasError || this.HasErrorSsl;
                        }

                        if (0 < time || !hasError)
                        {
                            if (isHttpsAny)
                                _sslTimeMSec = _sslTimeMSec.GetValueOrDefault() + time;

                            int time1 = metric.SendTimeMSecNormalizedFull;
                            int time2 = metric.WaitTimeMSecNormalizedFull;
                            // The no-response flag, and the response flag below, are likewise
                            // assigned from this metric alone, replacing earlier values.
                            this.HasErrorNoResponse = metric.IsNoResponseErrorAny;
                            hasError = hasError || this.HasErrorNoResponse;
                            // Send time is kept when either send or wait time is positive, so a
                            // measured wait keeps a zero send in the totals.
                            if (0 < time1 || 0 < time2 || !hasError)
                            {
                                _sendTimeMSec = _sendTimeMSec.GetValueOrDefault() + time1;
                                this.HasErrorResponse = metric.IsResponseErrorAny;
                                hasError = hasError || this.HasErrorResponse;

                                if (0 < time2 || !hasError)
                                {
                                    _waitTimeMSec = _waitTimeMSec.GetValueOrDefault() + time2;
                                    int? receiveTime = metric.ReceiveTimeMSecNormalizedFullNullable;
                                    // Wait time is added even after a response error when it is
                                    // positive, but receive time is then set to null. With no
                                    // error, a missing receive value leaves the stored one as it
                                    // is.
                                    if (hasError)
                                    {
                                        _receiveTimeMSec = null;
                                    }
                                    else if (receiveTime.HasValue)
                                    {
                                        _receiveTimeMSec = _receiveTimeMSec.GetValueOrDefault() + receiveTime.Value;
                                    }
                                }
                                else
                                {
                                    _waitTimeMSec = null;
                                    _receiveTimeMSec = null;
                                }
                            }
                            else
                            {
                                _sendTimeMSec = null;
                                _waitTimeMSec = null;
                                _receiveTimeMSec = null;
                            }
                        }
                        else
                        {
                            _sslTimeMSec = null;
                            _sendTimeMSec = null;
                            _waitTimeMSec = null;
                            _receiveTimeMSec = null;
                        }
                    }
                    else
                    {
                        _connectTimeMSec = null;
                        _sslTimeMSec = null;
                        _sendTimeMSec = null;
                        _waitTimeMSec = null;
                        _receiveTimeMSec = null;
                    }
                }
                else
                {
                    _dnsTimeMSec = null;
                    _connectTimeMSec = null;
                    _sslTimeMSec = null;
                    _sendTimeMSec = null;
                    _waitTimeMSec = null;
                    _receiveTimeMSec = null;
                }

                // this logic only applies to this single object format, no multiples
                if (isLoadedEntirely)
                {
                    // Page-elements load adds the total time minus the part of first byte that
                    // comes before the final wait, floored at 0. For example, total 3000, first
                    // byte 900 and final wait 300 add 3000 - 600 = 2400. Any partial load resets
                    // it to null, discarding earlier sums.
                    _pageElementsLoadTimeMSec = (int)(_pageElementsLoadTimeMSec.GetValueOrDefault() + Math.Max(0, testData.TotalTimeMSec - (metric.FirstByteTimeMSecNormalizedFull - finalMetric.WaitTimeMSecNormalized)));
                }
                else
                {
                    _pageElementsLoadTimeMSec = null;
                }

                // each transaction increments to it gets summed
                _clientTimeMSec = (int)(_clientTimeMSec.GetValueOrDefault() + testData.ClientTimeMSec);
                // Client and wire times are summed across every logable call, each starting from 0
                // when null.
                _wireTimeMSec = (int)(_wireTimeMSec.GetValueOrDefault() + testData.WireTimeMSec);

                // Content zones are stored and aggregated when working at transaction level, or
                // when zone storage is allowed and the SNO version is at least 8, and the count
                // then comes from the stored dictionary. Otherwise only the incoming count is
                // kept, and the zone metrics are taken from the incoming dictionary without
                // storing it.
                int count = testData.CountContentZones;
                if (0 < count)
                {
                    SyntheticNodeContentZoneDictionary valueZones = testData.ContentZoneDictionary;
                    if (useTransactionValue || ((AllowContentZoneStorage ?? false) && _versionSNO >= 8))
                    {
                        // at the transaction level, always track zones by host name (slower and consumes more RAM) for single -> multi-object processing
                        if (null == _contentZoneDictionary) _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(valueZones);
                        else _contentZoneDictionary.Aggregate(valueZones);
                        CountContentZones = (short)_contentZoneDictionary.Count;
                        UpdateZoneMetrics(_contentZoneDictionary);
                    }
                    else
                    {
                        // at the monitor level, track by content zone id and don't aggregate zones in any way
                        CountContentZones = (short)count;
                        UpdateZoneMetrics(valueZones);
                    }
                }

                count = testData.CountHostCollections;
                if (0 < count)
                {
                    // Host collections follow the same split. storeHash needs both the storage
                    // flag and SNO version 8 or later, and it is passed on to the dictionary. The
                    // non-short-circuit | gives the same result as || here, since both operands
                    // are plain booleans.
                    bool storeHash = (AllowHostCollectionStorage ?? false) && _versionSNO >= 8;
                    if (useTransactionValue | storeHash)
                    {
                        if (null == _hostCollectionDictionary) _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(testData.HostCollectionDictionary,storeHash);
                        else _hostCollectionDictionary.Aggregate(testData.HostCollectionDictionary, storeHash);
                        CountHostCollections = (short)_hostCollectionDictionary.Count;
                    }
                    else
                    {
                        CountHostCollections = (short)count;
                    }
                }

                // Internet services are rebuilt from this metric on each logable call rather than
                // accumulated. The set is cleared, filled with at most 32 ids, and set to null
                // when it ends up empty.
                _setInternetServicesUsed?.Clear();
                var services = metric.GetSystemServices();
                if (null != services)
                {
                    // cap at 32
                    foreach (short serviceId in services)
                    {
                        if (null == _setInternetServicesUsed)
                            _setInternetServicesUsed = new HashSet<short>();
                        // The size check runs before Add, and duplicates don't grow a HashSet, so
                        // the first 32 distinct ids are kept. For example, 40 distinct ids leave
                        // 32.
                        if (_setInternetServicesUsed.Count >= 32)
                            break;
                        _setInternetServicesUsed.Add(serviceId);
                    }
                }
                if (_setInternetServicesUsed?.Count == 0) _setInternetServicesUsed = null;

                var stackMapServices = metric.GetStackMapServices();
                // Stack-map services are replaced wholesale, with a fresh set, or with null when
                // the metric has none.
                SetStackMapServicesUsed = (null != stackMapServices) ? new HashSet<int>(stackMapServices) : null;
            }
            else // still record ssl and response errors for data that is not logged
            {
                // Non-logable retries add no timings or counts. At most one error flag is raised,
                // checked in the order SSL, no response, response.
                if (metric.IsHttpsAny && metric.IsSslErrorAny) HasErrorSsl = true;
                else if (metric.IsNoResponseErrorAny) HasErrorNoResponse = true;
                else if (metric.IsResponseErrorAny) HasErrorResponse = true;
            }
        }

        /// <summary>
        /// Applies the storage flags once the data is complete. Content zones are dropped when
        /// storage is explicitly off, and the hashed host collections are rebuilt from the full
        /// ones.
        /// </summary>
        public override void FinalizeRawData()
        {
            UpdateContentDictionary();
            UpdateHostDictionaryHash();
        }

        /// <summary>
        /// ReturnCode is answered here and yields null when the code is 0, so results without a
        /// code fall outside any return-code group. Every other filter type goes to the base.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.ReturnCode:
                    if (0 < ReturnCode) result = ReturnCode;
                    break;
                default:
                    result = base.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns null when a metric has no value, so callers can leave it out. Availability
        /// counts 1 when the page is available or when the helper reports SLA purging.
        /// PageAvailability and AvailabilityFailure instead report 1 for failure.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Availability:
                    result = (IsPageAvailable || helperData.IsSLAPurged) ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityCohort:
                    result = IsPageAvailable ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TimingClient:
                    result = (double?)_clientTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.CounterConnections:
                    // Zero connections yield null rather than 0. Hosts, requests and redirects, by
                    // contrast, always report their counter.
                    if (0 < _countConnections)
                        result = _countConnections;
                    break;
                case AvailablePartitionTestReportMetricType.TimingConnect:
                    result = (double?)_connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.CounterContentZones:
                    result = (double?)_countContentZones;
                    break;
                case AvailablePartitionTestReportMetricType.ContentZonesCount:
                    result = _contentZoneDictionary?.Count ?? 0;
                    break;
                case AvailablePartitionTestReportMetricType.TimingDns:
                    result = (double?)_dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ByteResponseSelfZone:
                    result = (double?)_countResponseBytesSelfZone;
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityFailure:
                    result = IsPageAvailable ? 0 : 1;
                    break;
                case AvailablePartitionTestReportMetricType.CounterHosts:
                    result = _countHosts;
                    break;
                case AvailablePartitionTestReportMetricType.CounterBytes:
                case AvailablePartitionTestReportMetricType.CounterBytesResponse:
                    result = (double?)CountBytes;
                    break;
                case AvailablePartitionTestReportMetricType.CounterHostCollections:
                    result = (double?)_countHostCollections;
                    break;
                case AvailablePartitionTestReportMetricType.HostCollectionsCount:
                    result = _hostCollectionHashDictionary?.Count ?? 0;
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactSelf:
                    result = (double?)_impactTimeMSecSelfZone;
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactSelfPct:
                    // Impact percentages here are fractions from 0 to 1, with the impact capped at
                    // the base time. Impact 250 against 1000 gives 0.25, and 1500 against 1000
                    // gives 1.0. A base of 0 or less yields null. GetImpactPct, by contrast,
                    // scales to 0 to 100.
                    if (_impactTimeMSecSelfZone.HasValue)
                    {
                        int impactTimeMSec = DocumentCompleteOrTotalTimeMSec;
                        if (0 < impactTimeMSec)
                            result = (double)Math.Min(_impactTimeMSecSelfZone.Value, impactTimeMSec) / (double)impactTimeMSec;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactThirdParty:
                    result = (double?)_impactTimeMSecThirdPartyZone;
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactThirdPartyPct:
                    if (_impactTimeMSecThirdPartyZone.HasValue)
                    {
                        int impactTimeMSec = DocumentCompleteOrTotalTimeMSec;
                        if (0 < impactTimeMSec)
                            result = (double)Math.Min(_impactTimeMSecThirdPartyZone.Value, impactTimeMSec) / (double)impactTimeMSec;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.CounterFailedRequests:
                    result = _countItemErrors;
                    break;
                case AvailablePartitionTestReportMetricType.CounterRequests:
                case AvailablePartitionTestReportMetricType.Rate:
                    result = _countItems;
                    break;
                case AvailablePartitionTestReportMetricType.TimingLoad:
                    // TimingLoad reads the property, so version-1 data gets the rebuilt
                    // page-elements time.
                    result = (double?)PageElementsLoadTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.CookieCollections:
                    result = (HasCookieCollections ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.ContentZonesAvailable:
                    // ContentZonesAvailable tests the stored count, while ContentZonesUnavailable
                    // tests whether the dictionary holds any entry, with a null dictionary giving
                    // 0. The host-collection pair below follows the same split, using the hashed
                    // dictionary.
                    result = (0 < _countContentZones.GetValueOrDefault() ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.ContentZonesUnavailable:
                    result = ((0 < _contentZoneDictionary?.Count) ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.HostCollectionsAvailable:
                    result = (0 < _countHostCollections.GetValueOrDefault() ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.HostCollectionsUnavailable:
                    result = ((0 < _hostCollectionHashDictionary?.Count) ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.PageAvailability:
                case AvailablePartitionTestReportMetricType.PageAvailabilityWithRetry:
                    result = IsPageAvailable ? 0 : 1;
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityFailureResponse:
                    result = HasErrorResponse ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.TimingReceive:
                    // Receive time is reported when it is positive, or when no DNS, connect, SSL
                    // or no-response error occurred, so a zero after such an error is left out.
                    // Send uses the same gate without the no-response error, and wait uses the
                    // full gate.
                    if (_receiveTimeMSec.HasValue && (0 < _receiveTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        result = (double?)_receiveTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.Redirections:
                    result = _countRedirects;
                    break;
                case AvailablePartitionTestReportMetricType.TimingRedirect:
                    result = (double?)_redirectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.CounterAvgContentBytes:
                    result = (double?)_contentBytes;
                    break;
                case AvailablePartitionTestReportMetricType.TimingSend:
                    if (_sendTimeMSec.HasValue && (0 < _sendTimeMSec.Value || !HasErrorDnsConnectSsl))
                        result = (double?)_sendTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.TimingServerResponse:
                    // Server response sums connect through receive without DNS, counting SSL as 0
                    // when it is absent.
                    result = (double?)ServerResponseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.TimingSsl:
                    result = (double?)_sslTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.Throughput:
                    // Throughput is null after a load error. Otherwise it is computed from total
                    // bytes and wait plus receive time, with missing values taken as 0.
                    result = Throughput;
                    break;
                case AvailablePartitionTestReportMetricType.TimingFirstByte:
                    // First byte sums DNS, connect, SSL, send and wait, and load total adds
                    // receive on top. SSL is taken as 0 when absent, so plain HTTP results still
                    // get a sum.
                    result = (double?)FirstByteTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.TimingLoadTotal:
                    result = (double?)LoadTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.CounterBytesResponseActual:
                    // CountBytesActual is header bytes plus actual content bytes. For SNO versions
                    // below 10, which don't store the actual count, it uses plain content bytes
                    // instead.
                    result = (double?)CountBytesActual;
                    break;
                case AvailablePartitionTestReportMetricType.ThroughputTotal:
                    // Total throughput uses TotalTimeMSec in place of wait plus receive, and it is
                    // also null after a load error.
                    result = TotalThroughput;
                    break;
                case AvailablePartitionTestReportMetricType.TimingWaitReceive:
                    result = (double?)WaitReceiveTimeMSec;
                    // A summed wait and receive of exactly 0 after a DNS, connect, SSL or
                    // no-response error is turned back into null.
                    if (result.HasValue && 0d == result.Value && HasErrorDnsConnectSslNoResponse) result = null;
                    break;
                case AvailablePartitionTestReportMetricType.TimingWait:
                    if (_waitTimeMSec.HasValue && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        result = (double?)_waitTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.TimingWire:
                    result = (double?)_wireTimeMSec;
                    break;
                default:
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return result;
        }

        /// <summary>Aggregates the specified metric type with this data and returns True if it was valid, otherwise False
        /// <para>Sub-class should override this method and all metrics it adds. The implementation should increment
        ///  writeLogEndTimeMsecIsLatest value in all "entire load successful" cases if the metric could be added or remain
        ///  if it could not, which will provide the correct "end time" value to add to the HttpUnregisteredLogEndTimeMSecContent.
        ///  Not incrementing the timestamp for certain metric types allows them to report the true "start time" as end time
        ///  (such as response errors which happen instantly at a known time/st that other errors should initialize from)</para></summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Feeds the same values as GetMetricValue into a measurement and reports whether
            // anything was added. Gated timings and zero connections add nothing here. Hosts,
            // failed requests, requests and redirects are always added, zeros included.
            bool wasAdded = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Availability:
                    // Availability cases pass 1 or 0 to AggregatePercentageMeasurement, using the
                    // same choices GetMetricValue makes.
                    wasAdded = AggregatePercentageMeasurement(measurement, (IsPageAvailable || helperData.IsSLAPurged) ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityCohort:
                    wasAdded = AggregatePercentageMeasurement(measurement, IsPageAvailable ? 1 : 0);
                    break;
                case AvailablePartitionTestReportMetricType.TimingClient:
                    wasAdded = AggregateMeasurement(measurement, _clientTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CounterConnections:
                    if (0 < _countConnections)
                    {
                        measurement.Aggregate((long)_countConnections);
                        wasAdded = true;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TimingConnect:
                    wasAdded = AggregateMeasurement(measurement, _connectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CounterContentZones:
                    wasAdded = AggregateMeasurement(measurement, _countContentZones);
                    break;
                case AvailablePartitionTestReportMetricType.ContentZonesCount:
                    wasAdded = AggregateMeasurement(measurement, _contentZoneDictionary?.Count ?? 0);
                    break;
                case AvailablePartitionTestReportMetricType.ByteResponseSelfZone:
                    wasAdded = AggregateMeasurement(measurement, _countResponseBytesSelfZone);
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityFailure:
                    wasAdded = AggregatePercentageMeasurement(measurement, IsPageAvailable ? 0 : 1);
                    break;
                case AvailablePartitionTestReportMetricType.TimingDns:
                    wasAdded = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CounterHosts:
                    measurement.Aggregate((long)_countHosts);
                    wasAdded = true;
                    break;
                case AvailablePartitionTestReportMetricType.CounterBytes:
                case AvailablePartitionTestReportMetricType.CounterBytesResponse:
                    wasAdded = AggregateMeasurement(measurement, CountBytes);
                    break;
                case AvailablePartitionTestReportMetricType.CounterHostCollections:
                    wasAdded = AggregateMeasurement(measurement, _countHostCollections);
                    break;
                case AvailablePartitionTestReportMetricType.HostCollectionsCount:
                    wasAdded = AggregateMeasurement(measurement, _hostCollectionHashDictionary?.Count ?? 0);
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactSelf:
                    wasAdded = AggregateMeasurement(measurement, _impactTimeMSecSelfZone);
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactSelfPct:
                    if (_impactTimeMSecSelfZone.HasValue)
                    {
                        // Percentage aggregation passes the capped impact and the base time as
                        // separate numerator and denominator, and skips bases of 0 or less.
                        int impactTimeMSec = DocumentCompleteOrTotalTimeMSec;
                        if (0 < impactTimeMSec)
                            wasAdded = AggregatePercentageMeasurement(measurement, Math.Min(_impactTimeMSecSelfZone.Value, impactTimeMSec), impactTimeMSec);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactThirdParty:
                    wasAdded = AggregateMeasurement(measurement, _impactTimeMSecThirdPartyZone);
                    break;
                case AvailablePartitionTestReportMetricType.TimingImpactThirdPartyPct:
                    if (_impactTimeMSecThirdPartyZone.HasValue)
                    {
                        int impactTimeMSec = DocumentCompleteOrTotalTimeMSec;
                        if (0 < impactTimeMSec)
                            wasAdded = AggregatePercentageMeasurement(measurement, Math.Min(_impactTimeMSecThirdPartyZone.Value, impactTimeMSec), impactTimeMSec);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.CounterFailedRequests:
                    measurement.Aggregate((long)_countItemErrors);
                    wasAdded = true;
                    break;
                case AvailablePartitionTestReportMetricType.CounterRequests:
                case AvailablePartitionTestReportMetricType.Rate:
                    measurement.Aggregate((long)_countItems);
                    wasAdded = true;
                    break;
                case AvailablePartitionTestReportMetricType.TimingLoad:
                    wasAdded = AggregateMeasurement(measurement, PageElementsLoadTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CookieCollections:
                    // For the flag-style metrics, IncrementMeasurement receives a condition rather
                    // than a value.
                    wasAdded = IncrementMeasurement(measurement, HasCookieCollections);
                    break;
                case AvailablePartitionTestReportMetricType.ContentZonesAvailable:
                    wasAdded = IncrementMeasurement(measurement, 0 < _countContentZones.GetValueOrDefault());
                    break;
                case AvailablePartitionTestReportMetricType.ContentZonesUnavailable:
                    wasAdded = IncrementMeasurement(measurement, 0 < _contentZoneDictionary?.Count);
                    break;
                case AvailablePartitionTestReportMetricType.HostCollectionsAvailable:
                    wasAdded = IncrementMeasurement(measurement, 0 < _countHostCollections.GetValueOrDefault());
                    break;
                case AvailablePartitionTestReportMetricType.HostCollectionsUnavailable:
                    wasAdded = IncrementMeasurement(measurement, 0 < _hostCollectionHashDictionary?.Count);
                    break;
                case AvailablePartitionTestReportMetricType.PageAvailability:
                case AvailablePartitionTestReportMetricType.PageAvailabilityWithRetry:
                    wasAdded = IncrementMeasurement(measurement, !IsPageAvailable);
                    break;
                case AvailablePartitionTestReportMetricType.AvailabilityFailureResponse:
                    wasAdded = IncrementMeasurement(measurement, HasErrorResponse);
                    break;
                case AvailablePartitionTestReportMetricType.TimingReceive:
                    if (_receiveTimeMSec.HasValue && (0 < _receiveTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        wasAdded = AggregateMeasurement(measurement, _receiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.Redirections:
                    measurement.Aggregate((long)_countRedirects);
                    wasAdded = true;
                    break;
                case AvailablePartitionTestReportMetricType.TimingRedirect:
                    wasAdded = AggregateMeasurement(measurement, _redirectTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CounterAvgContentBytes:
                    wasAdded = AggregateMeasurement(measurement, _contentBytes);
                    break;
                case AvailablePartitionTestReportMetricType.TimingSend:
                    if (_sendTimeMSec.HasValue && (0 < _sendTimeMSec.Value || !HasErrorDnsConnectSsl))
                        wasAdded = AggregateMeasurement(measurement, _sendTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.TimingServerResponse:
                    wasAdded = AggregateMeasurement(measurement, ServerResponseTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.TimingSsl:
                    wasAdded = AggregateMeasurement(measurement, _sslTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.Throughput:
                    wasAdded = AggregateMeasurement(measurement, Throughput);
                    break;
                case AvailablePartitionTestReportMetricType.TimingFirstByte:
                    wasAdded = AggregateMeasurement(measurement, FirstByteTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.TimingLoadTotal:
                    wasAdded = AggregateMeasurement(measurement, LoadTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.CounterBytesResponseActual:
                    wasAdded = AggregateMeasurement(measurement, CountBytesActual);
                    break;
                case AvailablePartitionTestReportMetricType.ThroughputTotal:
                    wasAdded = AggregateMeasurement(measurement, TotalThroughput);
                    break;
                case AvailablePartitionTestReportMetricType.TimingWaitReceive:
                    // Unlike GetMetricValue, this gate tests the wait field alone. A positive
                    // wait, or the absence of any DNS, connect, SSL or no-response error, lets the
                    // summed wait and receive through.
                    if (_waitTimeMSec.HasValue && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        wasAdded = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.TimingWait:
                    if (_waitTimeMSec.HasValue && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        wasAdded = AggregateMeasurement(measurement, _waitTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.TimingWire:
                    wasAdded = AggregateMeasurement(measurement, _wireTimeMSec);
                    break;
                default:
                    wasAdded = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return wasAdded;
        }

        /// <summary>
        /// Expands report macros for this object, matching keywords case-insensitively by
        /// lowercasing them. Absent values expand to an empty string rather than null, so every
        /// keyword handled here returns true. For unknown keywords, only the base decides.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            var sb = new System.Text.StringBuilder();
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "byteresponsecontent":
                    result = _contentBytes?.ToString() ?? string.Empty;
                    break;
                case "byteresponseheaders":
                    result = _headerBytes?.ToString() ?? string.Empty;
                    break;
                case "counterconnections":
                    result = _countConnections.ToString();
                    break;
                case "counterfailedrequests":
                    result = _countItemErrors.ToString();
                    break;
                case "counterhosts":
                    result = _countHosts.ToString();
                    break;
                case "counterredirections":
                    result = _countRedirects.ToString();
                    break;
                case "counterrequests":
                    result = _countItems.ToString();
                    break;
                // Zone and collection macros expand parameters[0] once per entry through that
                // entry's own HandleMacros and join the results. parameters must hold at least one
                // item when the dictionary has entries. A missing dictionary expands to an empty
                // string.
                case "contentzones":
                    result = string.Empty;
                    if ((null != ContentZoneDictionary) && (null != ContentZoneDictionary.DictionaryContentZones))
                    {
                        foreach (var contentZoneData in ContentZoneDictionary.DictionaryContentZones.Values)
                            sb.Append(ComposeMacroData(parameters[0], new MacroDelegate(contentZoneData.HandleMacros)));
                        result = sb.ToString();
                    }
                    break;
                case "byteresponseselfzone":
                    result = _countResponseBytesSelfZone?.ToString() ?? string.Empty;
                    break;
                case "hostcollections":
                    result = string.Empty;
                    if ((null != HostCollectionDictionary) && (null != HostCollectionDictionary.DictionaryHostCollections))
                    {
                        foreach (var hostCollectionData in HostCollectionDictionary.DictionaryHostCollections.Values)
                            sb.Append(ComposeMacroData(parameters[0], new MacroDelegate(hostCollectionData.HandleMacros)));
                        result = sb.ToString();
                    }
                    break;
                case "returncode":
                    // A return code of 0 expands to empty text.
                    result = (0 < ReturnCode) ? ReturnCode.ToString() : string.Empty;
                    break;
                case "timingclient":
                    result = _clientTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingconnect":
                    result = _connectTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingcontentload":
                    result = _pageElementsLoadTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingdns":
                    result = _dnsTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingimpactself":
                    result = _impactTimeMSecSelfZone?.ToString() ?? string.Empty;
                    break;
                case "timingimpactthirdparty":
                    result = _impactTimeMSecThirdPartyZone?.ToString() ?? string.Empty;
                    break;
                // timingload expands to the receive time, matching the "Load" key receive time
                // uses in JSON and XML. It uses the same gate as the TimingReceive metric, and
                // timingsend and timingwait likewise use their metric gates.
                case "timingload":
                    result = (_receiveTimeMSec.HasValue && (0 < _receiveTimeMSec.Value || !HasErrorDnsConnectSslNoResponse)) ? _receiveTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingredirect":
                    result = _redirectTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingsend":
                    result = (_sendTimeMSec.HasValue && (0 < _sendTimeMSec.Value || !HasErrorDnsConnectSsl)) ? _sendTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingssl":
                    result = _sslTimeMSec?.ToString() ?? string.Empty;
                    break;
                case "timingwait":
                    result = (_waitTimeMSec.HasValue && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse)) ? _waitTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingwire":
                    result = _wireTimeMSec?.ToString() ?? string.Empty;
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            // True whenever result was set. For keywords passed to the base, the base's result
            // decides.
            return (null != result);
        }

        /// <summary>Prepares the data object by removing elements unnecessary for caching of data to be sent</summary>
        public override void PrepareForCache()
        {
            // Before caching, host tracking and the full host-collection dictionary are dropped
            // and the hashed dictionary is prepared, so cached data keeps only the hashed form.
            base.PrepareForCache();
            _externalHostData = null;
            _hostCollectionHashDictionary?.PrepareForCache();
            _hostCollectionDictionary = null;
        }

        /// <summary>
        /// Builds an "errorType:serviceId" string for each service used, or returns null when there
        /// are none. For example, ErrorType 3 with services 7 and 12 gives "3:7" and "3:12". An
        /// ignorable 4xx return code such as 403 sets the error type to 0, giving "0:7" and "0:12".
        /// The sequence is lazy and reflects the set at enumeration time.
        /// </summary>
        public override IEnumerable<string> GetErrorTypeToInternetServicesPairs()
        {
            if (0 == (SetInternetServicesUsed?.Count ?? 0))
                return null;

            // isBenchmark is false here, so a 404 return code keeps the real error type.
            byte errorType = (byte)(IsResponseErrorStatusCodeIgnorable(ErrorCode, ReturnCode, false) ? 0 : ErrorType);
            return SetInternetServicesUsed.Select(s => $"{errorType}{':'}{s}");
        }

        /// <summary>
        /// Header cells for the monitor table, placed after the base columns. The 24 columns must
        /// stay in the same order as the 24 cells in GetMonitorContentAdditional.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var writer = new MivoRia.Common.Core.Web.HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));
            writer.Th("DNS<br/>Time").Th("Connect<br/>Time").Th("SSL<br/>Time").Th("Send<br/>Time").Th("Wait<br/>Time").Th("Receive<br/>Time").Th("Redirect<br/>Time").Th("Page-Elements-Load<br/>Time").Th("Header<br/>Bytes").Th("Content<br/>Bytes").Th("Content<br/>Bytes<br/>Actual").Th("Count<br/>Connections").Th("Count<br/>Hosts").Th("Count<br/>Items").Th("Count<br/>Item-Errors").Th("Count<br/>Redirects").Th("Content-Zones").Th("Host-Collections").Th("Wire<br/>Time").Th("Client<br/>Time").Th("Impact<br/>Time<br/>Self-Zone").Th("Impact<br/>Time<br/>3rd-Partu-Zone").Th("Count<br/>Response-Bytes<br/>Self-Zone").Th("Return<br/>Code");
            return writer.ToString();
        }
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter writer = new MivoRia.Common.Core.Web.HtmlWriter();
            // Cells use invariant "n0" formatting with thousands separators, and &nbsp; for
            // missing values. The page-elements cell reads the property, so version-1 data is
            // rebuilt. The actual-content cell shows CountBytesActual, which includes header
            // bytes.
            int? pageElementsLoadTimeMSec = PageElementsLoadTimeMSec;
            var contentBytesActual = CountBytesActual;
            writer.Append(base.GetMonitorContentAdditional(format));
            writer.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_connectTimeMSec.HasValue ? _connectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_sslTimeMSec.HasValue ? _sslTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_sendTimeMSec.HasValue ? _sendTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_waitTimeMSec.HasValue ? _waitTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_receiveTimeMSec.HasValue ? _receiveTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_redirectTimeMSec.HasValue ? _redirectTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(pageElementsLoadTimeMSec.HasValue ? pageElementsLoadTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_headerBytes.HasValue ? _headerBytes.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_contentBytes.HasValue ? _contentBytes.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(contentBytesActual.HasValue ? contentBytesActual.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(0 < _countConnections ? _countConnections.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_countHosts.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_countItems.ToString("n0", CultureInfo.InvariantCulture))
            .Td(_countItemErrors.ToString("n0", CultureInfo.InvariantCulture))
            .Td(0 < _countRedirects ? _countRedirects.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(null != _contentZoneDictionary ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneDictionary) : _countContentZones.HasValue ? _countContentZones.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(null != _hostCollectionDictionary ? MivoRia.Common.Core.Monitor.MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionDictionary) : _countHostCollections.HasValue ? _countHostCollections.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_wireTimeMSec.HasValue ? _wireTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_clientTimeMSec.HasValue ? _clientTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_impactTimeMSecSelfZone.HasValue ? _impactTimeMSecSelfZone.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_impactTimeMSecThirdPartyZone.HasValue ? _impactTimeMSecThirdPartyZone.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(_countResponseBytesSelfZone.HasValue ? _countResponseBytesSelfZone.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
            .Td(0 < ReturnCode ? $"{ReturnCode}" : null);
            return writer.ToString();
        }

        public double? GetImpactPctSelfZone() { return GetImpactPct(_impactTimeMSecSelfZone); }
        public double? GetImpactPctThirdPartyZone() { return GetImpactPct(_impactTimeMSecThirdPartyZone); }
        /// <summary>
        /// Percent form of an impact, from 0 to 100, with the impact capped at
        /// DocumentCompleteOrTotalTimeMSec. Impact 250 against 1000 gives 25, and 1500 against 1000
        /// gives 100. The result is null when there is no impact value or the base is 0 or less.
        /// </summary>
        public double? GetImpactPct(int? impactTimeMSec)
        {
            double? impactPct = null;
            if (impactTimeMSec.HasValue)
            {
                int impactTimeMSecBase = DocumentCompleteOrTotalTimeMSec;
                if (0 < impactTimeMSecBase)
                    impactPct = 100 * (Math.Min(impactTimeMSec.Value, impactTimeMSecBase) / (double)impactTimeMSecBase);
            }
            return impactPct;
        }
        /// <summary>
        /// Shares the test data's dictionaries by reference rather than copying them, and skips the
        /// ContentZoneDictionary setter. Zone-derived fields are therefore not recomputed, and
        /// later changes to either dictionary object show through both owners.
        /// </summary>
        public void AssignContentZonesHostCollections(SyntheticNodeSingleObjectTestResultsData data)
        {
            _contentZoneDictionary = data.ContentZoneDictionary;
            _hostCollectionDictionary = data.HostCollectionDictionary;
        }

        /// <summary>
        /// A null storage flag keeps the dictionary; only an explicit false removes it.
        /// </summary>
        public void UpdateContentDictionary()
        {
            if (AllowContentZoneStorage.HasValue && !AllowContentZoneStorage.Value)
                _contentZoneDictionary = null;
        }

        /// <summary>
        /// Acts only when the flag is set. False clears the hashed collections. True rebuilds them
        /// from a non-empty full dictionary and otherwise clears them, which also discards hashed
        /// collections read from binary when no full dictionary exists.
        /// </summary>
        public void UpdateHostDictionaryHash()
        {
            if (AllowHostCollectionStorage.HasValue)
            {
                _hostCollectionHashDictionary = ((AllowHostCollectionStorage.Value && null != _hostCollectionDictionary && 0 < _hostCollectionDictionary.Count) ? new SyntheticNodeHostCollectionHashDictionary(_hostCollectionDictionary) : null);
            }
        }

        /// <summary>
        /// Takes the self-zone bytes and impact from the zone entry keyed -2, and the third-party
        /// impact from the entry keyed -3, only for SNO versions above 8, which store those fields.
        /// A lower version, a null dictionary or a missing entry sets the related fields to null.
        /// </summary>
        private void UpdateZoneMetrics(SyntheticNodeContentZoneDictionary contentZoneDictionaryToUse)
        {
            if (_versionSNO > 8 && contentZoneDictionaryToUse != null)
            {
                var zoneData = contentZoneDictionaryToUse[-2];
                var zoneDataThirdParty = contentZoneDictionaryToUse[-3];
                if (null != zoneData)
                {
                    _countResponseBytesSelfZone = zoneData.CountResponseBytes;
                    _impactTimeMSecSelfZone = zoneData.ImpactTimeMSec;
                }
                else
                {
                    _countResponseBytesSelfZone = null;
                    _impactTimeMSecSelfZone = null;
                }
                if (null != zoneDataThirdParty)
                {
                    _impactTimeMSecThirdPartyZone = zoneDataThirdParty.ImpactTimeMSec;
                }
                else
                {
                    _impactTimeMSecThirdPartyZone = null;
                }
            }
            else
            {
                _countResponseBytesSelfZone = null;
                _impactTimeMSecSelfZone = null;
                _impactTimeMSecThirdPartyZone = null;
            }
        }

        /// <summary>
        /// Default randomization ranges, each under a key so callers can supply their own. The
        /// version list holds only the current version. List-based parameters repeat entries: the
        /// error code list has five zeros among nine entries and item errors three among six, so
        /// error-free draws dominate when entries are picked evenly.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSNO = new RandomizeParameter(RandomizeVersionSNOKey, new long[] { CurrentVersionValueSNO });
        private static readonly RandomizeParameter RandomizeClientTimeMSec = new RandomizeParameter(RandomizeClientTimeMSecKey, 0L, 1000L);
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0L, 2000L);
        private static readonly RandomizeParameter RandomizeContentBytes = new RandomizeParameter(RandomizeContentBytesKey, 10L, 1000000L);
        private static readonly RandomizeParameter RandomizeContentBytesActual = new RandomizeParameter(RandomizeContentBytesActualKey, 10L, 1000000L);
        private static readonly RandomizeParameter RandomizeCountConnections = new RandomizeParameter(RandomizeCountConnectionsKey, 1L, 50L);
        /// <summary>
        /// The zone and collection count and presence parameters are protected, so derived types
        /// can randomize with the same ranges: counts from 2 to 10, and presence true in one of
        /// four entries.
        /// </summary>
        protected static readonly RandomizeParameter RandomizeCountContentZones = new RandomizeParameter(RandomizeCountContentZonesKey, 2L, 10L);
        protected static readonly RandomizeParameter RandomizeCountHostCollections = new RandomizeParameter(RandomizeCountHostCollectionsKey, 2L, 10L);
        private static readonly RandomizeParameter RandomizeCountHosts = new RandomizeParameter(RandomizeCountHostsKey, 1L, 25L);
        private static readonly RandomizeParameter RandomizeCountItemErrors = new RandomizeParameter(RandomizeCountItemErrorsKey, new long[] { 0L, 0L, 0L, 1L, 2L, 3L });
        private static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 0L, 1000L);
        private static readonly RandomizeParameter RandomizeCountRedirects = new RandomizeParameter(RandomizeCountRedirectsKey, 0L, 20L);
        private static readonly RandomizeParameter RandomizeCountResponseBytesSelfZone = new RandomizeParameter(RandomizeCountResponseBytesSelfZoneKey, 1000L, 1000000L);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0L, 3000L);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, new long[] { 0L, 0L, 0L, 0L, 0L, 50011L, 50010L, 12037L, 50014L });
        protected static readonly RandomizeParameter RandomizeHasContentZones = new RandomizeParameter(RandomizeHasContentZonesKey, new long[] { 0L, 0L, 0L, 1L });
        protected static readonly RandomizeParameter RandomizeHasHostCollections = new RandomizeParameter(RandomizeHasHostCollectionsKey, new long[] { 0L, 0L, 0L, 1L });
        private static readonly RandomizeParameter RandomizeHeaderBytes = new RandomizeParameter(RandomizeHeaderBytesKey, 200L, 1000L);
        private static readonly RandomizeParameter RandomizeIsSsl = new RandomizeParameter(RandomizeIsSslKey, new long[] { 0L, 0L, 0L, 0L, 1L });
        private static readonly RandomizeParameter RandomizeImpactTimeMSecSelfZone = new RandomizeParameter(RandomizeImpactTimeMSecSelfZoneKey, 0L, 25L);
        private static readonly RandomizeParameter RandomizeImpactTimeMSecThirdPartyZone = new RandomizeParameter(RandomizeImpactTimeMSecThirdPartyZoneKey, 0L, 25L);
        private static readonly RandomizeParameter RandomizePageElementsLoadTimeMSec = new RandomizeParameter(RandomizePageElementsLoadTimeMSecKey, 0L, 5000L);
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0L, 5000L);
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new RandomizeParameter(RandomizeRedirectTimeMSecKey, 0L, 3000L);
        /// <summary>
        /// Return code choices: 200 makes up seven of the eleven entries, with 0, 401, 403 and 500
        /// once each.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey, new long[] { 0L, 200L, 200L, 200L, 200L, 200L, 200L, 200L, 401L, 403L, 500L });
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 0L, 5000L);
        /// <summary>
        /// Send time is drawn from a narrow 0 to 10 ms range, while wait, receive and SSL reach up
        /// to 5000 ms.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 0L, 10L);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 0L, 5000L);
        private static readonly RandomizeParameter RandomizeWireTimeMSec = new RandomizeParameter(RandomizeWireTimeMSecKey, 1000L, 10000L);
    }
}
