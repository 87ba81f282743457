/*
 * Holds the measured results of one monitored request as a versioned record and moves it between
 * memory, a binary layout, JSON and XML. Test results arrive through Update, which adds byte
 * counts, counters and a chain of timing phases and merges content zones and host collections.
 * FinalizeRawData applies the storage settings before WriteNoEndOfRecord stores the record.
 * ReadNoEndOfRecord mirrors the writer field by field, guided by the version byte kept in
 * _versionSNO, which also decides which derived values, zone metrics and random fields apply.
 * GetMetricValue, AggregateMeasurement, GetDimensionKey, HandleMacros and the monitor table
 * methods read the record back, and Randomize builds test records whose timing chain stops where a
 * drawn error code says.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Monitor;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Measured results of one monitored request. Binary layout is versioned by VersionSNO,
    /// separately from the base class version; each new version only appends fields, so older
    /// records stay readable.
    /// </summary>
    public class SyntheticNodeSingleObjectRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeSingleObjectRawData>
    {
        /// <summary>
        /// Raise this when appending a field to the binary layout, and add a matching "(n &lt;
        /// _versionSNO)" branch in both WriteNoEndOfRecord and ReadNoEndOfRecord.
        /// </summary>
        public const byte                       CurrentVersionValueSNO = 11;

        /// <summary>
        /// ClassName is the prefix of every randomize key below, so each key reads as the class
        /// name, a dot and the field name. Renaming it changes every key that callers put into the
        /// parameter dictionaries passed to Randomize and GetVersionParameters.
        /// </summary>
        public const string                     ClassName = "SyntheticNodeSingleObjectRawData";
        /// <summary>
        /// GetVersionParameters hands this key to RandomizeUtility together with the requested
        /// version, so a caller can pin an older binary layout for random records through the entry
        /// stored under it.
        /// </summary>
        public const string                     RandomizeVersionSNOKey = ClassName + ".Version";

        /// <summary>
        /// Each key is given to the constructor of one RandomizeParameter field below. Randomize
        /// passes both the caller's dictionary and that parameter to RandomizeUtility whenever it
        /// draws the matching field.
        /// </summary>
        public const string                     RandomizeClientTimeMSecKey = ClassName + ".ClientTimeMSec";
        public const string                     RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";
        public const string                     RandomizeContentBytesKey = ClassName + ".ContentBytes";
        public const string                     RandomizeContentBytesActualKey = ClassName + ".ContentBytesActual";
        public const string                     RandomizeCountConnectionsKey = ClassName + ".CountConnections";
        public const string                     RandomizeCountContentZonesKey = ClassName + ".CountContentZones";
        public const string                     RandomizeCountHostsKey = ClassName + ".CountHosts";
        public const string                     RandomizeCountItemErrorsKey = ClassName + ".CountItemErrors";
        public const string                     RandomizeCountItemsKey = ClassName + ".CountItems";
        public const string                     RandomizeCountHostCollectionsKey = ClassName + ".CountHostCollections";
        public const string                     RandomizeCountRedirectsKey = ClassName + ".CountRedirects";
        public const string                     RandomizeCountResponseBytesSelfZoneKey = ClassName + ".CountResponseBytesSelfZone";
        public const string                     RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
        public const string                     RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        /// <summary>
        /// The two Has keys decide in Randomize whether zones and host collections are drawn at
        /// all; the count keys only apply once one of these draws comes out true.
        /// </summary>
        public const string                     RandomizeHasContentZonesKey = ClassName + ".HasContentZones";
        public const string                     RandomizeHasHostCollectionsKey = ClassName + ".HasHostCollections";
        public const string                     RandomizeHeaderBytesKey = ClassName + ".HeaderBytes";
        public const string                     RandomizeImpactTimeMSecSelfZoneKey = ClassName + ".ImpactTimeMSecSelfZone";
        public const string                     RandomizeImpactTimeMSecThirdPartyZoneKey = ClassName + ".ImpactTimeMSecThirdPartyZone";
        public const string                     RandomizeIsSslKey = ClassName + ".IsSsl";
        public const string                     RandomizePageElementsLoadTimeMSecKey = ClassName + ".PageElementsLoadTimeMSec";
        public const string                     RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";
        public const string                     RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTimeMSec";
        public const string                     RandomizeReturnCodeKey = ClassName + ".ReturnCode";
        public const string                     RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";
        public const string                     RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";
        public const string                     RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";
        public const string                     RandomizeWireTimeMSecKey = ClassName + ".WireTimeMSec";

        /// <summary>
        /// Randomized version defaults to the current one, so test data covers every field unless a
        /// caller pins an older version.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeVersionSNO = new RandomizeParameter(RandomizeVersionSNOKey, CurrentVersionValueSNO);

        /// <summary>
        /// The numbers after the key are the values a draw is built from. Several of these fields
        /// are drawn only for certain versions or only when the timing chain in Randomize reaches
        /// them.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeClientTimeMSec = new RandomizeParameter(RandomizeClientTimeMSecKey, 0, 1000);
        private static readonly RandomizeParameter  RandomizeConnectTimeMSec = new RandomizeParameter(RandomizeConnectTimeMSecKey, 0, 2000);
        private static readonly RandomizeParameter  RandomizeContentBytes = new RandomizeParameter(RandomizeContentBytesKey, 10, 1000000);
        /// <summary>
        /// Randomize clamps this draw to the content bytes drawn earlier, so a record never shows
        /// more actual content than content.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeContentBytesActual = new RandomizeParameter(RandomizeContentBytesActualKey, 10, 1000000);
        /// <summary>
        /// Drawn only for records of version 3 or later, and independently of the timing chain and
        /// error code.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeCountConnections = new RandomizeParameter(RandomizeCountConnectionsKey, 1, 50);
        /// <summary>
        /// Declared protected, unlike most parameters here, so derived classes can use the same
        /// zone and host collection settings as this class.
        /// </summary>
        protected static readonly RandomizeParameter  RandomizeCountContentZones = new RandomizeParameter(RandomizeCountContentZonesKey, 2, 10);
        protected static readonly RandomizeParameter  RandomizeCountHostCollections = new RandomizeParameter(RandomizeCountHostCollectionsKey, 2, 10);
        /// <summary>
        /// Drawn first among the counters because the item count depends on it: Randomize raises
        /// the item count to at least this value.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeCountHosts = new RandomizeParameter(RandomizeCountHostsKey, 1, 25);
        /// <summary>
        /// Repeated zeros in the value list weight the draw, so most random records have no item
        /// errors.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeCountItemErrors = new RandomizeParameter(RandomizeCountItemErrorsKey, 0, 0, 0, 1, 2, 3);
        /// <summary>
        /// The drawn value is only a candidate; Randomize keeps the larger of it and the host
        /// count.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 0, 1000);
        /// <summary>
        /// Drawn from version 6 on; a nonzero draw also makes Randomize draw a redirect time from
        /// version 7 on.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeCountRedirects = new RandomizeParameter(RandomizeCountRedirectsKey, 0, 20);
        /// <summary>
        /// Drawn for version 9 and later, together with the two impact times.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeCountResponseBytesSelfZone = new RandomizeParameter(RandomizeCountResponseBytesSelfZoneKey, 1000, 1000000);
        /// <summary>
        /// DNS time is the only timing phase that Randomize draws for every record, because the
        /// chain always starts there.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);
        /// <summary>
        /// Zero is listed several times so most random records are error free; the nonzero codes
        /// drive the error branches in Randomize.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 50011, 50010, 12037, 50014);
        /// <summary>
        /// As with the error code list, three zeros against a single 1 make records without zones
        /// the usual case.
        /// </summary>
        protected static readonly RandomizeParameter  RandomizeHasContentZones = new RandomizeParameter(RandomizeHasContentZonesKey, 0, 0, 0, 1);
        protected static readonly RandomizeParameter  RandomizeHasHostCollections = new RandomizeParameter(RandomizeHasHostCollectionsKey, 0, 0, 0, 1);
        /// <summary>
        /// Header and content bytes are drawn only when the timing chain in Randomize reaches the
        /// receive phase.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeHeaderBytes = new RandomizeParameter(RandomizeHeaderBytesKey, 200, 1000);
        /// <summary>
        /// Drawn directly for version 9 and later; GetImpactPct and the percent metrics turn these
        /// values into shares of the document-complete time.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeImpactTimeMSecSelfZone = new RandomizeParameter(RandomizeImpactTimeMSecSelfZoneKey, 0, 25);
        private static readonly RandomizeParameter  RandomizeImpactTimeMSecThirdPartyZone = new RandomizeParameter(RandomizeImpactTimeMSecThirdPartyZoneKey, 0, 25);
        /// <summary>
        /// Decides whether an SSL time is drawn and whether an SSL error code can stop the timing
        /// chain; a record drawn without SSL passes straight on to the send phase.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeIsSsl = new RandomizeParameter(RandomizeIsSslKey, 0, 0, 0, 0, 1);
        /// <summary>
        /// Drawn only for version 2 and later, and only when the chain reaches the receive phase.
        /// </summary>
        private static readonly RandomizeParameter  RandomizePageElementsLoadTimeMSec = new RandomizeParameter(RandomizePageElementsLoadTimeMSecKey, 0, 5000);
        private static readonly RandomizeParameter  RandomizeReceiveTimeMSec = new RandomizeParameter(RandomizeReceiveTimeMSecKey, 0, 5000);
        private static readonly RandomizeParameter  RandomizeRedirectTimeMSec = new RandomizeParameter(RandomizeRedirectTimeMSecKey, 0, 3000);
        /// <summary>
        /// 200 dominates the list so random records are mostly successful; 0 stands for no return
        /// code.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeReturnCode = new RandomizeParameter(RandomizeReturnCodeKey, 0, 200, 200, 200, 200, 200, 200, 200, 401, 403, 500);
        /// <summary>
        /// Used only when the SSL draw comes out true; otherwise the SSL time stays null.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeSslTimeMSec = new RandomizeParameter(RandomizeSslTimeMSecKey, 0, 5000);
        private static readonly RandomizeParameter  RandomizeSendTimeMSec = new RandomizeParameter(RandomizeSendTimeMSecKey, 0, 10);
        private static readonly RandomizeParameter  RandomizeWaitTimeMSec = new RandomizeParameter(RandomizeWaitTimeMSecKey, 0, 5000);
        /// <summary>
        /// Wire and client times are drawn from version 5 on, whatever the error code.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeWireTimeMSec = new RandomizeParameter(RandomizeWireTimeMSecKey, 1000, 10000);

        /// <summary>
        /// These names are used as JSON keys and also as XML node names by the XML writer and
        /// reader. Changing one changes where a value is written and looked up, so already stored
        /// documents would no longer match. The internal ones are reachable from other classes in
        /// the same assembly.
        /// </summary>
        internal const string                   JsonSubKeyDnsTimeMSec = "Dns";
        internal const string                   JsonSubKeyClientTimeMSec = "Client";
        internal const string                   JsonSubKeyConnectTimeMSec = "Connect";
        /// <summary>
        /// The impact times are written into the timings section even though they are derived from
        /// content zones.
        /// </summary>
        private const string                    JsonSubKeyImpactTimeMSecSelfZone = "ImpactSelf";
        private const string                    JsonSubKeyImpactTimeMSecThirdPartyZone = "ImpactThirdParty";
        internal const string                   JsonSubKeyRedirectTimeMSec = "Redirect";
        internal const string                   JsonSubKeySslTimeMSec = "Ssl";
        internal const string                   JsonSubKeySendTimeMSec = "Send";
        internal const string                   JsonSubKeyWaitTimeMSec = "Wait";
        internal const string                   JsonSubKeyWireTimeMSec = "Wire";
        /// <summary>
        /// JSON and XML name for ReceiveTimeMSec is "Load", not "Receive"; changing it breaks
        /// existing stored documents.
        /// </summary>
        internal const string                   JsonSubKeyReceiveTimeMSec = "Load";
        /// <summary>
        /// Stored as "ContentLoad" for PageElementsLoadTimeMSec.
        /// </summary>
        private const string                    JsonSubKeyPageElementsLoadTimeMSec = "ContentLoad";
        /// <summary>
        /// Counter names differ from the field names: the item error count goes out as
        /// FailedRequests and the item count as Requests.
        /// </summary>
        private const string                    JsonSubKeyCountConnections = "Connections";
        private const string                    JsonSubKeyCountHosts = "Hosts";
        private const string                    JsonSubKeyCountItemErrors = "FailedRequests";
        private const string                    JsonSubKeyCountItems = "Requests";

        /// <summary>
        /// Response is a section nested inside the byte counters section; it holds the Content,
        /// Headers and SelfZone values.
        /// </summary>
        internal const string                   JsonKeyByteCountersResponse = "Response";
        private const string                    JsonSubKeyHeaderBytes = "Headers";
        internal const string                   JsonSubKeyContentBytes = "Content";
        private const string                    JsonSubKeySelfZoneBytes = "SelfZone";

        /// <summary>
        /// A byte counter; Update saturates it at 255 rather than letting it wrap.
        /// </summary>
        private byte                            _countRedirects;
        /// <summary>
        /// Nullable timing and byte fields tell "not measured" apart from zero. Update sets a phase
        /// to null when its chain stops before it, the JSON and XML writers skip nulls, and the
        /// derived sums pass them to the summing helpers.
        /// </summary>
        private int?                            _clientTimeMSec;
        private int?                            _connectTimeMSec;
        private int?                            _contentBytes;
        private int?                            _contentBytesActual;
        private int?                            _countResponseBytesSelfZone;
        private int?                            _dnsTimeMSec;
        private int?                            _headerBytes;
        private int?                            _impactTimeMSecSelfZone;
        private int?                            _impactTimeMSecThirdPartyZone;
        private int?                            _pageElementsLoadTimeMSec;
        private int?                            _receiveTimeMSec;
        private int?                            _redirectTimeMSec;
        private int?                            _sslTimeMSec;
        private int?                            _sendTimeMSec;
        private int?                            _waitTimeMSec;
        private int?                            _wireTimeMSec;
        /// <summary>
        /// Counters are plain ushort values. Update clamps most of them at 65535, and a zero
        /// connection count means the count is not known yet.
        /// </summary>
        private ushort                          _countConnections;
        private ushort                          _countHosts;
        private ushort                          _countItems;
        private ushort                          _countItemErrors;
        /// <summary>
        /// Null for records that never had zones or host collections; in the binary layout they
        /// exist only from version 4.
        /// </summary>
        private short?                          _countContentZones;
        private short?                          _countHostCollections;
        /// <summary>
        /// Filled by Update when zones are merged, written to binary from version 8 and dropped by
        /// UpdateContentDictionary when content zone storage is turned off.
        /// </summary>
        private SyntheticNodeContentZoneDictionary _contentZoneDictionary;
        /// <summary>
        /// The full host collection form lives only in memory and in the JSON and XML output.
        /// Binary records store the hash form instead, and PrepareForCache drops this one.
        /// </summary>
        private SyntheticNodeHostCollectionDictionary _hostCollectionDictionary;
        /// <summary>
        /// Built from the full host collection dictionary by UpdateHostDictionaryHash; it is the
        /// only host collection form written to or read from binary.
        /// </summary>
        private SyntheticNodeHostCollectionHashDictionary _hostCollectionHashDictionary;
        /// <summary>
        /// Collects hosts across Update calls so the host count is a running total. The copy
        /// constructor and the serializers leave it out, so a clone or a read record starts with
        /// none and creates a new one on its next Update.
        /// </summary>
        protected MivoRia.Hawk.Common.BackEndDataObjects.Common.ExternalHostData _externalHostData;
        /// <summary>
        /// New instances start at the current version; ReadNoEndOfRecord overwrites it with the
        /// stored one.
        /// </summary>
        private byte                            _versionSNO = CurrentVersionValueSNO;

        /// <summary>
        /// Plain accessors over the fields. None of them validates, and setting a timing through
        /// them bypasses the phase chain that Update keeps.
        /// </summary>
        public int? ClientTimeMSec { get { return _clientTimeMSec; } set { _clientTimeMSec = value; } }
        public int? ConnectTimeMSec { get { return _connectTimeMSec; } set { _connectTimeMSec = value; } }
        public int? ContentBytes { get { return _contentBytes; } set { _contentBytes = value; } }
        public int? ContentBytesActual { get { return _contentBytesActual; } set { _contentBytesActual = value; } }
        /// <summary>
        /// Null when the summing helper finds a missing part, unlike the GetSummedValue sums below.
        /// </summary>
        public int? CountBytes { get { return BaseSyntheticNodeRawData.GetSummedValueWithNullCheck(_headerBytes, _contentBytes); } }
        /// <summary>
        /// Records older than version 10 never stored ContentBytesActual, so their plain content
        /// bytes stand in for it.
        /// </summary>
        public int? CountBytesActual { get { return BaseSyntheticNodeRawData.GetSummedValueWithNullCheck(_headerBytes, _versionSNO < 10 ? _contentBytes : _contentBytesActual); } }
        public ushort CountConnections { get { return _countConnections; } set { _countConnections = value; } }
        /// <summary>
        /// These totals are no-ops here, so the additions to them in Update are discarded unless a
        /// subclass overrides them.
        /// </summary>
        public virtual int? ContentBytesTotal { get { return null; } set { return; } }
        public virtual int? ContentBytesTotalActual { get { return null; } set { return; } }
        public virtual int? HeaderBytesTotal { get { return null; } set { return; } }
        /// <summary>
        /// After Update this is either the size of the merged zone dictionary or the zone count of
        /// the latest result, depending on the storage branch taken.
        /// </summary>
        public short? CountContentZones { get { return _countContentZones; } set { _countContentZones = value; } }
        public short? CountHostCollections { get { return _countHostCollections; } set { _countHostCollections = value; } }
        public ushort CountHosts { get { return _countHosts; } set { _countHosts = value; } }
        public ushort CountItems { get { return _countItems; } set { _countItems = value; } }
        public ushort CountItemErrors { get { return _countItemErrors; } set { _countItemErrors = value; } }
        public byte CountRedirects { get { return _countRedirects; } set { _countRedirects = value; } }
        public int? CountResponseBytesSelfZone { get { return _countResponseBytesSelfZone; } set { _countResponseBytesSelfZone = value; } }
        public int? DnsTimeMSec { get { return _dnsTimeMSec; } set { _dnsTimeMSec = value; } }
        /// <summary>
        /// SSL time is treated as zero when absent, because plain HTTP has no SSL phase; a missing
        /// DNS, connect, send or wait value is still passed through as null. Example: DNS 20,
        /// connect 30, no SSL, send 1, wait 150 gives 201.
        /// </summary>
        public int? FirstByteTimeMSec { get { return BaseSyntheticNodeRawData.GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec); } }
        /// <summary>
        /// The setter is protected; Update, Randomize and the readers assign the backing field
        /// directly.
        /// </summary>
        public SyntheticNodeHostCollectionDictionary HostCollectionDictionary { get { return _hostCollectionDictionary; } protected set { _hostCollectionDictionary = value; } }
        public override SyntheticNodeHostCollectionHashDictionary HostCollectionHashDictionary { get { return _hostCollectionHashDictionary; } protected set { _hostCollectionHashDictionary = value; } }
        public int? ImpactTimeMSecSelfZone { get { return _impactTimeMSecSelfZone; } set { _impactTimeMSecSelfZone = value; } }
        public int? ImpactTimeMSecThirdPartyZone { get { return _impactTimeMSecThirdPartyZone; } set { _impactTimeMSecThirdPartyZone = value; } }
        /// <summary>
        /// Feeds the Availability, AvailabilityForLargeData, ErrorRate and PerformanceIndex
        /// metrics, which all derive their values from this one answer.
        /// </summary>
        public override bool IsPageAvailable { get { return IsPageAvailableStatic(ErrorCode, HasErrorLoad, HasErrorSsl, HasErrorObjectContentSystem, HasErrorTimeout, HasErrorPageContent, HasErrorOther); } }
        public int? HeaderBytes { get { return _headerBytes; } set { _headerBytes = value; } }
        /// <summary>
        /// Fixed at 1 and separate from VersionSNO, so changes to the binary layout do not change
        /// the JSON version reported here.
        /// </summary>
        public override byte JsonVersion { get { return 1; } }
        /// <summary>
        /// Same sum as FirstByteTimeMSec plus the receive time.
        /// </summary>
        public int? LoadTimeMSec { get { return BaseSyntheticNodeRawData.GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec); } }
        /// <summary>
        /// The getter may return a derived value while the field stays null, so JSON, XML and
        /// macros, which read the field, can show nothing where metrics and the monitor table show
        /// a number.
        /// </summary>
        public int? PageElementsLoadTimeMSec
        {
// legacy v1 requests do not include the content load time
// so in v1, we calculate this value since we have all raw data to do so
            get
            {
                int? returnValue = _pageElementsLoadTimeMSec;
                // Only version 1 records derive the value, and only when none was stored and the
                // load did not fail. Example: total 3000 and first byte 1200 give 1800.
                if (_versionSNO == 1 && !returnValue.HasValue && !HasErrorLoad)
                    returnValue = TotalTimeMSec - (FirstByteTimeMSec ?? 0);

                return returnValue;
            }
            set
            {
                // Stores the value only; a value derived by the getter is never written back to
                // the field.
                _pageElementsLoadTimeMSec = value;
            }
        }
        public int? ReceiveTimeMSec { get { return _receiveTimeMSec; } set { _receiveTimeMSec = value; } }
        public int? RedirectTimeMSec { get { return _redirectTimeMSec; } set { _redirectTimeMSec = value; } }
        /// <summary>
        /// Zero means no return code. It is stored in binary only from version 11, and neither the
        /// JSON nor the XML writer includes it.
        /// </summary>
        public ushort ReturnCode { get; set; }
        public int? SendTimeMSec { get { return _sendTimeMSec; } set { _sendTimeMSec = value; } }
        /// <summary>
        /// Unlike LoadTimeMSec, DNS time is left out.
        /// </summary>
        public int? ServerResponseTimeMSec { get { return BaseSyntheticNodeRawData.GetSummedValue(_connectTimeMSec, _sslTimeMSec ?? 0, _sendTimeMSec, _waitTimeMSec, _receiveTimeMSec); } }
        public int? SslTimeMSec { get { return _sslTimeMSec; } set { _sslTimeMSec = value; } }
        /// <summary>
        /// Setting the dictionary also refreshes the self and third-party zone values derived from
        /// it.
        /// </summary>
        public override SyntheticNodeContentZoneDictionary ContentZoneDictionary { get { return _contentZoneDictionary; } protected set { _contentZoneDictionary = value; UpdateZoneMetrics(_contentZoneDictionary); } }
        /// <summary>
        /// Null on load errors so failed runs do not report a throughput; uses only wait plus
        /// receive time.
        /// </summary>
        public double? Throughput { get { return HasErrorLoad ? null : SyntheticUtility.CalculateThroughput(CountBytes ?? 0, WaitReceiveTimeMSec ?? 0); } }
        /// <summary>
        /// Uses TotalTimeMSec instead of the wait and receive sum, and a missing byte count is
        /// passed as 0 rather than making the result null.
        /// </summary>
        public virtual double? TotalThroughput { get { return HasErrorLoad ? null : SyntheticUtility.CalculateThroughput((double) CountBytes.GetValueOrDefault(), TotalTimeMSec); } }
        /// <summary>
        /// Base-class code that asks for the page total gets the DNS-through-receive sum of
        /// LoadTimeMSec.
        /// </summary>
        public override int? TotalLoadTimePageMSec { get { return LoadTimeMSec; } }
        /// <summary>
        /// Private setter checks the value against the current version before it is accepted;
        /// Randomize relies on this.
        /// </summary>
        public byte VersionSNO { get { return _versionSNO; } private set { _versionSNO = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNO); } }
        /// <summary>
        /// Example: wait 150 and receive 400 give 550. The WaitReceiveTimeMSec metric turns a zero
        /// sum into null after early-phase errors.
        /// </summary>
        public int? WaitReceiveTimeMSec { get { return BaseSyntheticNodeRawData.GetSummedValue(_waitTimeMSec, _receiveTimeMSec); } }
        public int? WaitTimeMSec { get { return _waitTimeMSec; } set { _waitTimeMSec = value; } }
        public int? WireTimeMSec { get { return _wireTimeMSec; } set { _wireTimeMSec = value; } }

        /// <summary>
        /// Each call builds a new list, so a caller may change the returned list without affecting
        /// other callers.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> list = new List<AvailableLightCustomReportNonDateKey>();
                list.Add(AvailableLightCustomReportNonDateKey.ReturnCode);
                // ReturnCode is listed ahead of the base dimensions.
                list.AddRange(base.RegisteredDimensions);
                return list;
            }
        }
        /// <summary>
        /// Each metric added here has a case in both GetMetricValue and AggregateMeasurement;
        /// metrics from the base list fall through to the base class in both methods.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();
                list.Add(AvailablePartitionTestReportMetricType.ClientTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.ConnectionCount);
                list.Add(AvailablePartitionTestReportMetricType.ConnectTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.CountContentZones);
                list.Add(AvailablePartitionTestReportMetricType.CountDistinctContentZones);
                list.Add(AvailablePartitionTestReportMetricType.DnsTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.CountResponseBytesSelfZone);
                list.Add(AvailablePartitionTestReportMetricType.HostCount);
                list.Add(AvailablePartitionTestReportMetricType.ContentBytesActual);
                list.Add(AvailablePartitionTestReportMetricType.CountHostCollections);
                list.Add(AvailablePartitionTestReportMetricType.CountDistinctHostCollections);
                list.Add(AvailablePartitionTestReportMetricType.ImpactTimeMSecSelfZone);
                list.Add(AvailablePartitionTestReportMetricType.ImpactTimeMSecSelfZonePercent);
                list.Add(AvailablePartitionTestReportMetricType.ImpactTimeMSecThirdPartyZone);
                list.Add(AvailablePartitionTestReportMetricType.ImpactTimeMSecThirdPartyZonePercent);
                list.Add(AvailablePartitionTestReportMetricType.ItemErrorCount);
                list.Add(AvailablePartitionTestReportMetricType.ItemCount);
                list.Add(AvailablePartitionTestReportMetricType.PageElementsLoadTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.CookieCollectionExists);
                list.Add(AvailablePartitionTestReportMetricType.ContentZoneExists);
                list.Add(AvailablePartitionTestReportMetricType.CountDistinctContentZonesExists);
                list.Add(AvailablePartitionTestReportMetricType.HostCollectionExists);
                list.Add(AvailablePartitionTestReportMetricType.CountDistinctHostCollectionsExists);
                list.Add(AvailablePartitionTestReportMetricType.PerformanceIndex);
                list.Add(AvailablePartitionTestReportMetricType.Redirect);
                list.Add(AvailablePartitionTestReportMetricType.ReceiveTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.RedirectCount);
                list.Add(AvailablePartitionTestReportMetricType.RedirectTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.ContentBytes);
                list.Add(AvailablePartitionTestReportMetricType.SendTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.ServerResponseTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.SslTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.Throughput);
                list.Add(AvailablePartitionTestReportMetricType.FirstByteTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.TotalLoadTimePageMSec);
                list.Add(AvailablePartitionTestReportMetricType.CountBytesActual);
                list.Add(AvailablePartitionTestReportMetricType.TotalThroughput);
                list.Add(AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.WaitTimeMSec);
                list.Add(AvailablePartitionTestReportMetricType.WireTimeMSec);
                list.AddRange(base.RegisteredMetrics);
                return list;
            }
        }

        /// <summary>
        /// All fields start at their defaults, with the version at CurrentVersionValueSNO through
        /// the field initializer.
        /// </summary>
        public SyntheticNodeSingleObjectRawData()
        {
        }

        /// <summary>
        /// Copies every stored value from the source, including the version, which is copied
        /// straight into the field without the setter's check.
        /// </summary>
        public SyntheticNodeSingleObjectRawData(SyntheticNodeSingleObjectRawData copyFrom)
            : base(copyFrom)
        {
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
            _versionSNO = copyFrom._versionSNO;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _wireTimeMSec = copyFrom._wireTimeMSec;

            // Each non-null dictionary gets a new instance built from the source's, so the clone
            // does not hold the source's references; null dictionaries stay null.
            if (copyFrom._contentZoneDictionary != null)
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(copyFrom._contentZoneDictionary);

            if (copyFrom._hostCollectionDictionary != null)
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(copyFrom._hostCollectionDictionary);

            if (copyFrom._hostCollectionHashDictionary != null)
                _hostCollectionHashDictionary = new SyntheticNodeHostCollectionHashDictionary(copyFrom._hostCollectionHashDictionary);
        }

        /// <summary>
        /// Sets randomize parameters for the requested version; the base class is asked for its
        /// version 4 parameters.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class is always asked for version 4 whatever SNO version is requested. Its
            // result then gets this class's version entry under RandomizeVersionSNOKey.
            IDictionary<string, RandomizeParameter> nextParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, nextParameters, CurrentVersionValueSNO, RandomizeVersionSNOKey);
        }

        /// <summary>
        /// Any nonzero positive error code alone does not make the page unavailable; it also needs
        /// one of the error flags. With errorCode zero or negative the page always counts as
        /// available.
        /// </summary>
        public static bool IsPageAvailableStatic(int errorCode, bool hasErrorLoad, bool hasErrorSsl, bool hasErrorObjectContentSystem, bool hasErrorTimeout, bool hasErrorPageContent, bool hasErrorOther)
        {
            // Example: error code 5 with only the timeout flag set gives false; error code 5 with
            // no flags gives true; error code 0 with every flag set still gives true.
            bool returnValue = true;

            if (0 < errorCode)
                returnValue = !(hasErrorLoad || hasErrorSsl || hasErrorObjectContentSystem || hasErrorTimeout || hasErrorPageContent || hasErrorOther);

            return returnValue;
        }

        /// <summary>
        /// Decides whether a failed response is a client-side 4xx that can be ignored; 404 is
        /// ignored only for benchmarks.
        /// </summary>
        public static bool IsResponseErrorStatusCodeIgnorable(int errorCode, ushort statusCode, bool isBenchmark = false)
        {
            // Overload status code with predefined custom status code
            if (statusCode < 400 && errorCode >= 55400 && errorCode < 55600)
                statusCode = (ushort) (400 + (errorCode - 55400));

            // Examples: status 403 is ignorable; status 404 is ignorable only for benchmarks;
            // status 500 is not. Status 200 with error code 55404 becomes 404 and follows that
            // rule, while status 302 with error code 55700 stays 302 and is not ignorable.
            return statusCode >= 400 && statusCode < 500 && (isBenchmark || statusCode != 404);
        }

        public override object Clone()
        {
            // Goes through the copy constructor, so the clone gets new dictionary instances and no
            // external host data.
            return new SyntheticNodeSingleObjectRawData(this);
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            // Base fields come first and this class's version byte follows them, so the reader
            // must also read the base before anything of its own.
            base.WriteNoEndOfRecord(writer);

            // The writer may correct the stored version before it is written; all following
            // branches depend on that value.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionSNO, CurrentVersionValueSNO));
            // These eight nullable values and the three counters after them are written for every
            // version, including version 1.
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _headerBytes);
            BinaryFileUtility.WriteNullable(writer, _contentBytes);
            // The counters go out as plain two-byte values with no null marker, matching the
            // ReadUInt16 calls in the reader.
            writer.Write(_countHosts);
            writer.Write(_countItems);
            writer.Write(_countItemErrors);
            // Each nesting level adds the fields introduced in that version. The order must match
            // ReadNoEndOfRecord exactly, or every later field is misread.
            if (1 < _versionSNO)
            {
                BinaryFileUtility.WriteNullable(writer, _pageElementsLoadTimeMSec);
                if (2 < _versionSNO)
                {
                    // Version 3 adds the connection count as a plain ushort.
                    writer.Write(_countConnections);
                    if (3 < _versionSNO)
                    {
                        // Written through the properties, but these return the fields unchanged.
                        BinaryFileUtility.WriteNullable(writer, CountContentZones);
                        BinaryFileUtility.WriteNullable(writer, CountHostCollections);
                        if (4 < _versionSNO)
                        {
                            // Version 5 adds wire and client times.
                            BinaryFileUtility.WriteNullable(writer, _wireTimeMSec);
                            BinaryFileUtility.WriteNullable(writer, _clientTimeMSec);
                            if (5 < _versionSNO)
                            {
                                // Version 6 adds the redirect count as a single byte.
                                writer.Write(_countRedirects);
                                if (6 < _versionSNO)
                                {
                                    // Version 7 adds the redirect time.
                                    BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);
                                    if (7 < _versionSNO)
                                    {
                                        // From version 8 the host collections are stored only as
                                        // their hash dictionary, never as the full dictionary.
                                        BinaryFileUtility.WriteObject(writer, _contentZoneDictionary);
                                        // The hash dictionary is written as it stands, so
                                        // FinalizeRawData or UpdateHostDictionaryHash must run
                                        // first for it to reflect the current host collections.
                                        BinaryFileUtility.WriteObject(writer, _hostCollectionHashDictionary);
                                        if (8 < _versionSNO)
                                        {
                                            // Version 9 adds the two impact times and the self
                                            // zone response bytes.
                                            BinaryFileUtility.WriteNullable(writer, _impactTimeMSecSelfZone);
                                            BinaryFileUtility.WriteNullable(writer, _impactTimeMSecThirdPartyZone);
                                            BinaryFileUtility.WriteNullable(writer, _countResponseBytesSelfZone);
                                            if (9 < _versionSNO)
                                            {
                                                // Version 10 adds the actual content bytes; from
                                                // this version on CountBytesActual reads them
                                                // instead of the plain content bytes.
                                                BinaryFileUtility.WriteNullable(writer, _contentBytesActual);
                                                if (10 < _versionSNO)
                                                {
                                                    // Version 11 adds the return code and is the deepest
                                                    // branch, matching CurrentVersionValueSNO.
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
        }

        /// <summary>
        /// Adds one test result to this record. Data of any other type is ignored without touching
        /// state, and the base update is skipped too.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // The cast decides whether anything happens at all; a null or differently typed result
            // returns before the base update.
            SyntheticNodeSingleObjectTestResultsData singleObjectData = data as SyntheticNodeSingleObjectTestResultsData;

            if (singleObjectData == null)
                return;

            // The base class is updated only after the type check has passed.
            base.Update(data, useTransactionValue);

            SyntheticNodeWaterfallMetric pageMetric = singleObjectData.PageMetric;
            // Return code, cache state, cancellation, captured response content and cookie
            // collections come from the final metric, while bytes, timings, redirects, hosts and
            // the other error flags come from the page metric.
            SyntheticNodeWaterfallMetric finalMetric = pageMetric.GetFinalMetric();
            bool isCached = finalMetric.IsCached;
            // A page that loaded but whose final metric was cancelled still counts as a load
            // error.
            bool isOK = pageMetric.IsLoadedEntirely && !finalMetric.IsCancelledError;
            // The page-level error code; zero means no error and skips the check for other errors
            // below.
            ushort errorCodeAny = pageMetric.ErrorCodeAny;

            // The flag is only ever set here, never cleared, so once one result fails to load the
            // record stays marked as failed.
            if (!isOK)
                HasErrorLoad = true;

            if (errorCodeAny != 0 && SyntheticNodeWaterfallMetric.IsErrorOther(errorCodeAny))
                HasErrorOther = true;

            // Connections are taken once, from the first result that supplies them; later results
            // do not add to the count.
            if (_countConnections == 0)
                _countConnections = (ushort) Math.Min(UInt16.MaxValue, useTransactionValue ? singleObjectData.CountConnectionsTransaction : singleObjectData.CountConnections);

            // Overwritten by every update, so the record keeps the return code of the latest
            // result only.
            ReturnCode = finalMetric.ReturnCode;

            // Read once up front because both the byte guards and the additions below use them.
            int metricHeaderBytes = pageMetric.GetHeaderBytes();
            int metricContentBytes = pageMetric.GetContentBytes();
            int metricContentBytesActual = pageMetric.GetContentBytesActual();

            // Bytes are added on success, or on failure when some bytes still arrived; cached
            // responses and non-logable data never add.
            if (isOK || metricHeaderBytes > 0)
            {
                if (data.IsLogable && !isCached)
                {
                    // Example: starting from null, logable uncached results with 300 and 250
                    // header bytes leave 550.
                    _headerBytes = (_headerBytes ?? 0) + metricHeaderBytes;
                    HeaderBytesTotal = (HeaderBytesTotal ?? 0) + metricHeaderBytes;
                }
            }

            if (isOK || metricContentBytes > 0)
            {
                if (data.IsLogable && !isCached)
                {
                    _contentBytes = (_contentBytes ?? 0) + metricContentBytes;
                    // Actual content bytes are added together with content bytes, even when the
                    // actual value is zero.
                    _contentBytesActual = (_contentBytesActual ?? 0) + metricContentBytesActual;
                    ContentBytesTotal = (ContentBytesTotal ?? 0) + metricContentBytes;
                    ContentBytesTotalActual = (ContentBytesTotalActual ?? 0) + metricContentBytesActual;
                }
            }

            if (data.IsLogable)
            {
                // Like the other flags in this block, these are only set, never cleared by a later
                // result.
                if (pageMetric.HasCapturedHeaders)
                    HasCapturedHeaders = true;

                if (finalMetric.HasCapturedResponseContent)
                    HasCapturedResponseContent = true;

                // Clamped at 65535. The cast of the item count to ushort happens first, so a total
                // item count above 65535 wraps before the clamp.
                _countItems = (ushort) Math.Min(UInt16.MaxValue, _countItems + (ushort) pageMetric.GetTotalItems());

                // Adds one per result flagged with a page error, however many items failed within
                // it.
                if (singleObjectData.HasErrorPage)
                    ++_countItemErrors;

                // Redirect count saturates at 255 instead of wrapping.
                _countRedirects = (byte) Math.Min(Byte.MaxValue, _countRedirects + pageMetric.CountRedirectUrls);

                // Without a redirect metric the time is left as it is, so it stays null until some
                // result has one.
                if (pageMetric.HasRedirectMetric)
                    _redirectTimeMSec = (_redirectTimeMSec ?? 0) + pageMetric.RedirectTimeMSecFull;

                // Item errors accumulate across results, so once any result had one the flag stays
                // set.
                if (0 < _countItemErrors)
                    HasErrorAny = true;

                // Created lazily on the first logable update and then reused, so hosts from every
                // later result are added to the same set.
                if (_externalHostData == null)
                    _externalHostData = new MivoRia.Hawk.Common.BackEndDataObjects.Common.ExternalHostData();

                // host count requires comparison against external host names
                _externalHostData.Add(pageMetric);
                // Replaces the count rather than adding to it, because the external host data
                // already holds the running total. Example: 4 hosts after the first result and 2
                // new hosts in the second give 6.
                _countHosts = (ushort) Math.Min(UInt16.MaxValue, _externalHostData.CountHosts);

                if (finalMetric.HasCookieCollections)
                    HasCookieCollections = true;


                // Timing phases are accumulated in order DNS, connect, SSL, send, wait, receive. A
                // phase is taken if it has time or no error so far; once a phase is dropped, it
                // and every later phase are set to null, so a partial chain never mixes with sums
                // from other runs.
                bool hasError = pageMetric.IsDnsErrorAny;
                // Starts the chain with the DNS error flag and DNS time; each following step adds
                // its own error flag, so an error carries forward to every later phase.
                int metricValue = pageMetric.DnsTimeMSecNormalizedFull;

                if (0 < metricValue || !hasError)
                {
                    _dnsTimeMSec = (_dnsTimeMSec ?? 0) + metricValue;
                    // From here on a phase is taken only if it has a positive time or no error has
                    // been seen yet.
                    hasError = hasError || pageMetric.IsConnectionErrorAny;
                    metricValue = pageMetric.ConnectTimeMSecNormalizedFull;

                    if (0 < metricValue || !hasError)
                    {
                        _connectTimeMSec = (_connectTimeMSec ?? 0) + metricValue;

                        // For plain HTTP the SSL error flag is not read at all, so HasErrorSsl
                        // keeps whatever value it had.
                        bool isHttps = pageMetric.IsHttpsAny;
                        // For plain HTTP the SSL step contributes nothing and cannot raise an
                        // error.
                        metricValue = 0;

                        if (isHttps)
                        {
                            metricValue = pageMetric.SslTimeMSecNormalizedFull;
                            // Overwritten for every HTTPS result, so it reflects the latest secure
                            // page rather than any earlier one.
                            HasErrorSsl = pageMetric.IsSslErrorAny;
                            hasError = hasError || HasErrorSsl;
                        }

                        if (0 < metricValue || !hasError)
                        {
                            // HTTP results leave the SSL sum untouched, so it stays null for pure
                            // HTTP records and FirstByteTimeMSec counts it as zero.
                            if (isHttps)
                                _sslTimeMSec = (_sslTimeMSec ?? 0) + metricValue;

                            int metricSendValue = pageMetric.SendTimeMSecNormalizedFull;
                            int metricWaitValue = pageMetric.WaitTimeMSecNormalizedFull;

                            // These error flags are overwritten by each update, not accumulated,
                            // so they reflect the latest result.
                            HasErrorNoResponse = pageMetric.IsNoResponseErrorAny;
                            hasError = hasError || HasErrorNoResponse;

                            // A positive wait alone keeps the send phase, even when send itself is
                            // zero after an error.
                            if (0 < metricSendValue || 0 < metricWaitValue || !hasError)
                            {
                                _sendTimeMSec = (_sendTimeMSec ?? 0) + metricSendValue;

                                // Like the no-response flag, this is overwritten by every update
                                // that reaches the send phase.
                                HasErrorResponse = pageMetric.IsResponseErrorAny;
                                hasError = hasError || HasErrorResponse;

                                if (0 < metricWaitValue || !hasError)
                                {
                                    _waitTimeMSec = (_waitTimeMSec ?? 0) + metricWaitValue;
                                    // The receive value itself may be missing even when the chain
                                    // got this far.
                                    int? metricReceiveValue = pageMetric.ReceiveTimeMSecNormalizedFullNullable;

                                    // Any earlier error in the chain wipes the receive sum; a
                                    // missing receive value with no error leaves the previous sum
                                    // as it is.
                                    if (hasError)
                                        _receiveTimeMSec = null;
                                    else if (metricReceiveValue.HasValue)
                                        _receiveTimeMSec = (_receiveTimeMSec ?? 0) + metricReceiveValue.Value;
                                }
                                else
                                {
                                    // Only wait and receive are dropped here. Example: DNS 20,
                                    // connect 30, send 1, then a response error with zero wait
                                    // keeps 20, 30 and 1 and nulls wait and receive.
                                    _waitTimeMSec = null;
                                    _receiveTimeMSec = null;
                                }
                            }
                            else
                            {
                                // Send failed: send, wait and receive are nulled, while DNS,
                                // connect and SSL sums stay.
                                _sendTimeMSec = null;
                                _waitTimeMSec = null;
                                _receiveTimeMSec = null;
                            }
                        }
                        else
                        {
                            // SSL failed on an HTTPS page with no SSL time: SSL and every later
                            // phase are nulled, while DNS and connect sums stay.
                            _sslTimeMSec = null;
                            _sendTimeMSec = null;
                            _waitTimeMSec = null;
                            _receiveTimeMSec = null;
                        }
                    }
                    else
                    {
                        // Connect failed with no connect time: connect and all later phases are
                        // nulled, while the DNS sum stays.
                        _connectTimeMSec = null;
                        _sslTimeMSec = null;
                        _sendTimeMSec = null;
                        _waitTimeMSec = null;
                        _receiveTimeMSec = null;
                    }
                }
                else
                {
                    // DNS failed with no DNS time, so every timing phase is nulled, including sums
                    // carried over from earlier results.
                    _dnsTimeMSec = null;
                    _connectTimeMSec = null;
                    _sslTimeMSec = null;
                    _sendTimeMSec = null;
                    _waitTimeMSec = null;
                    _receiveTimeMSec = null;
                }

                // Time after the first byte, adding back the final wait. Example: total 3000,
                // first byte 1200, final wait 200 gives 3000 - 1000 = 2000. Clamped at zero; a
                // failed load sets the value to null.
                if (isOK)
                    _pageElementsLoadTimeMSec = (_pageElementsLoadTimeMSec ?? 0) + Math.Max(0, singleObjectData.TotalTimeMSec - (pageMetric.FirstByteTimeMSecNormalizedFull - finalMetric.WaitTimeMSecNormalized));
                else
                    _pageElementsLoadTimeMSec = null;

                // Client and wire times are always added, even when the network phases were
                // dropped.
                _clientTimeMSec = (_clientTimeMSec ?? 0) + singleObjectData.ClientTimeMSec;
                // Wire and client sums are added for every logable result, whatever happened in
                // the timing chain.
                _wireTimeMSec = (_wireTimeMSec ?? 0) + singleObjectData.WireTimeMSec;

                // The same variable is reused for the host collection count further down.
                int counValue = singleObjectData.CountContentZones;

                if (0 < counValue)
                {
                    // The result's own dictionary; it is used either for merging or, on the other
                    // branch, only for the zone metrics.
                    SyntheticNodeContentZoneDictionary contentZoneDictionaryToUse = singleObjectData.ContentZoneDictionary;

                    // Zones are merged and kept only for transaction values, or when storage is
                    // allowed and the record is version 8 or later; otherwise only the count of
                    // the latest result is kept.
                    if (useTransactionValue || (AllowContentZoneStorage == true && _versionSNO >= 8))
                    {
                        // The first merge builds a new dictionary from the result's; later merges
                        // aggregate into the existing one.
                        if (_contentZoneDictionary == null)
                            _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(contentZoneDictionaryToUse);
                        else
                            _contentZoneDictionary.Aggregate(contentZoneDictionaryToUse);

                        // The count is the size of the merged dictionary, so it covers zones
                        // across all merged results rather than the latest result's count.
                        _countContentZones = (short)_contentZoneDictionary.Count;
                        // Zone metrics follow the merged dictionary here, and UpdateZoneMetrics
                        // clears them for records below version 9.
                        UpdateZoneMetrics(_contentZoneDictionary);
                    }
                    else
                    {
                        // Here the stored dictionary is left untouched; only the count and the
                        // zone metrics of the latest result are kept.
                        _countContentZones = (short)counValue;
                        UpdateZoneMetrics(contentZoneDictionaryToUse);
                    }
                }
                // Host collections follow the same pattern as zones, except that no zone metrics
                // are derived from them.
                counValue = singleObjectData.CountHostCollections;
                if (0 < counValue)
                {
                    // The flag is passed on so the dictionary can decide how names are stored.
                    bool allowStore = AllowHostCollectionStorage == true && _versionSNO >= 8;

                    if (useTransactionValue || allowStore)
                    {
                        if (_hostCollectionDictionary == null)
                            _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(singleObjectData.HostCollectionDictionary, allowStore);
                        else
                            _hostCollectionDictionary.Aggregate(singleObjectData.HostCollectionDictionary, allowStore);

                        // The count becomes the size of the merged dictionary, as with zones.
                        _countHostCollections = (short)_hostCollectionDictionary.Count;
                    }
                    else
                        _countHostCollections = (short)counValue;
                }
                // The service set is rebuilt from the latest result, not accumulated.
                _setInternetServicesUsed?.Clear();
                // A null list leaves the set cleared; the check below then turns an empty set into
                // null.
                IEnumerable<short> setInternetServicesMetric = pageMetric.GetSystemServices();
                if (setInternetServicesMetric != null)
                {
                    foreach (short service in setInternetServicesMetric)
                    {
                        // Created lazily, so a result with an empty service list does not allocate
                        // a set.
                        if (_setInternetServicesUsed == null)
                            _setInternetServicesUsed = new HashSet<short>();
                        // At most 32 services are kept; later ones are dropped.
                        if (_setInternetServicesUsed.Count >= 32)
                            break;
                        // The HashSet ignores duplicates, so a repeated service does not use one
                        // of the 32 slots.
                        _setInternetServicesUsed.Add(service);
                    }
                }

                // An empty set is stored as null so callers can test for null only.
                if (_setInternetServicesUsed?.Count == 0)
                    _setInternetServicesUsed = null;

                // Replaced as a whole by each logable update and not capped, unlike the internet
                // services above.
                IEnumerable<int> setStackMapServicesMetric = pageMetric.GetStackMapServices();
                if (setStackMapServicesMetric != null)
                    SetStackMapServicesUsed = new HashSet<int>(setStackMapServicesMetric);
                else
                    SetStackMapServicesUsed = null;
            }
            else // this is so object aggregate works on a test level
            {
                // Non-logable results touch no bytes, timings or counters. Only the first matching
                // flag of SSL, no-response and response errors is set, and none is cleared.
                if (pageMetric.IsHttpsAny && pageMetric.IsSslErrorAny)
                    HasErrorSsl = true;
                else if (pageMetric.IsNoResponseErrorAny)
                    HasErrorNoResponse = true;
                else if (pageMetric.IsResponseErrorAny)
                    HasErrorResponse = true;
            }
        }

        /// <summary>
        /// Only version 9 and later carry zone values; for older versions, or a null dictionary,
        /// all three are cleared. Zone keys -2 and -3 are read as the self zone and the third-party
        /// zone.
        /// </summary>
        private void UpdateZoneMetrics(SyntheticNodeContentZoneDictionary contentZoneDictionaryToUse)
        {
            // Example: a version 8 record given a full dictionary still gets all three values
            // cleared.
            if (_versionSNO > 8 && contentZoneDictionaryToUse != null)
            {
                // Only the self zone supplies both response bytes and impact time; from the
                // third-party zone just the impact time is taken.
                SyntheticNodeContentZoneData currentZone = contentZoneDictionaryToUse[-2];
                SyntheticNodeContentZoneData thirdPartyZone = contentZoneDictionaryToUse[-3];
                if (currentZone != null)
                {
                    _countResponseBytesSelfZone = currentZone.CountResponseBytes;
                    _impactTimeMSecSelfZone = currentZone.ImpactTimeMSec;
                }
                else
                {
                    _countResponseBytesSelfZone = null;
                    _impactTimeMSecSelfZone = null;
                }
                if (thirdPartyZone != null)
                {
                    _impactTimeMSecThirdPartyZone = thirdPartyZone.ImpactTimeMSec;
                }
                else
                    _impactTimeMSecThirdPartyZone = null;
            }
            else
            {
                _countResponseBytesSelfZone = null;
                _impactTimeMSecSelfZone = null;
                _impactTimeMSecThirdPartyZone = null;
            }
        }

        /// <summary>
        /// Applies the storage settings; run this before writing so that disallowed zones are
        /// dropped and the host hash is current.
        /// </summary>
        public override void FinalizeRawData()
        {
            // The two steps act on separate dictionaries, so their order does not change the
            // result.
            UpdateContentDictionary();
            UpdateHostDictionaryHash();
        }

        /// <summary>
        /// Assigns the result's dictionaries directly rather than copying them, and goes past the
        /// ContentZoneDictionary setter, so zone metrics and counts are not refreshed.
        /// </summary>
        public void AssignContentZonesHostCollections(SyntheticNodeSingleObjectTestResultsData data)
        {
            _contentZoneDictionary = data.ContentZoneDictionary;
            _hostCollectionDictionary = data.HostCollectionDictionary;
        }

        public void UpdateContentDictionary()
        {
            // A null setting leaves the dictionary as it is; only an explicit false removes it.
            if (AllowContentZoneStorage.HasValue && !AllowContentZoneStorage.Value)
                _contentZoneDictionary = null;
        }

        /// <summary>
        /// Builds the hash from the full dictionary, so it must run while that dictionary is still
        /// present, before PrepareForCache drops it.
        /// </summary>
        public void UpdateHostDictionaryHash()
        {
            // With storage allowed and a non-empty dictionary the hash is rebuilt; otherwise it is
            // cleared. With a null setting nothing changes.
            if (AllowHostCollectionStorage.HasValue)
                _hostCollectionHashDictionary = AllowHostCollectionStorage.Value && _hostCollectionDictionary != null && 0 < _hostCollectionDictionary.Count ? new SyntheticNodeHostCollectionHashDictionary(_hostCollectionDictionary) : null;
        }

        /// <summary>
        /// Example: self-zone impact 500 with a document-complete time of 2000 gives 25.
        /// </summary>
        public double? GetImpactPctSelfZone()
        {
            return GetImpactPct(_impactTimeMSecSelfZone);
        }

        public double? GetImpactPctThirdPartyZone()
        {
            return GetImpactPct(_impactTimeMSecThirdPartyZone);
        }

        /// <summary>
        /// Percent of document-complete time, capped at 100. Example: impact 500 of 2000 gives 25;
        /// impact 3000 of 2000 gives 100. Null when there is no impact time or the reference time
        /// is not positive.
        /// </summary>
        public double? GetImpactPct(int? impactTimeMSec)
        {
            // Stays null when there is no impact time or the reference time is zero or negative.
            double? returnValue = null;

            if (impactTimeMSec.HasValue)
            {
                // Document-complete time, or total time, as supplied by the base class.
                int docComplete = DocumentCompleteOrTotalTimeMSec;
                if (0 < docComplete)
                    returnValue = 100d * Math.Min(impactTimeMSec.Value, docComplete) / docComplete;
            }

            return returnValue;
        }

        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object returnValue = null;
            // Only the return code dimension is handled here; every other filter type goes to the
            // base class.
            AvailableLightCustomReportNonDateKey key = filter.FilterType;

            if (key == AvailableLightCustomReportNonDateKey.ReturnCode)
            {
                // A zero return code means none, so it yields no dimension key.
                if (0 < ReturnCode)
                    returnValue = ReturnCode;
            }
            else
                returnValue = base.GetDimensionKey(filter, delGenerateObject);

            return returnValue;
        }

        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? returnValue = null;

            switch (metricType)
            {
                // Purged SLA data counts as available for this metric only; plain Availability
                // ignores the purge.
                case AvailablePartitionTestReportMetricType.AvailabilityForLargeData: returnValue = (IsPageAvailable || helperData.IsSLAPurged) ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.Availability: returnValue = IsPageAvailable ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.ClientTimeMSec: returnValue = _clientTimeMSec; break;
                // Zero connections mean unknown, so the metric stays null rather than reporting
                // zero.
                case AvailablePartitionTestReportMetricType.ConnectionCount: if (0 < _countConnections) returnValue = _countConnections; break;
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec: returnValue = _connectTimeMSec; break;
                case AvailablePartitionTestReportMetricType.CountContentZones: returnValue = _countContentZones; break;
                // Without a dictionary the distinct count is 0, while CountContentZones can still
                // be null.
                case AvailablePartitionTestReportMetricType.CountDistinctContentZones: returnValue = _contentZoneDictionary == null ? 0 : _contentZoneDictionary.Count; break;
                case AvailablePartitionTestReportMetricType.CountResponseBytesSelfZone: returnValue = _countResponseBytesSelfZone; break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec: returnValue = _dnsTimeMSec; break;
                // The inverse of Availability: 1 for an unavailable page, 0 otherwise.
                case AvailablePartitionTestReportMetricType.ErrorRate: returnValue = IsPageAvailable ? 0 : 1; break;
                case AvailablePartitionTestReportMetricType.HostCount: returnValue = _countHosts; break;
                case AvailablePartitionTestReportMetricType.ContentSize:
                // Both metric types report CountBytes, the header plus content bytes; the
                // CountBytesActual metric is the one that uses the actual content bytes.
                case AvailablePartitionTestReportMetricType.ContentBytesActual: returnValue = CountBytes; break;
                case AvailablePartitionTestReportMetricType.CountHostCollections: returnValue = _countHostCollections; break;
                // Distinct host collections are counted from the hash dictionary, which binary
                // records and cached records still keep.
                case AvailablePartitionTestReportMetricType.CountDistinctHostCollections: returnValue = _hostCollectionHashDictionary == null ? 0 : _hostCollectionHashDictionary.Count; break;
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecSelfZone: returnValue = _impactTimeMSecSelfZone; break;
                // Returned as a fraction from 0 to 1, unlike GetImpactPct, which scales to 100.
                // Example: 500 of 2000 gives 0.25; 3000 of 2000 gives 1.
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecSelfZonePercent:
                    {
                        if (_impactTimeMSecSelfZone != null)
                        {
                            int docComplete = DocumentCompleteOrTotalTimeMSec;
                            if (0 < docComplete)
                                returnValue = (double)Math.Min(_impactTimeMSecSelfZone.Value, docComplete) / docComplete;
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecThirdPartyZone: returnValue = _impactTimeMSecThirdPartyZone; break;
                // Same capped fraction as the self-zone case.
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecThirdPartyZonePercent:
                    {
                        if (_impactTimeMSecThirdPartyZone != null)
                        {
                            int docComplete = DocumentCompleteOrTotalTimeMSec;
                            if (0 < docComplete)
                                returnValue = (double)Math.Min(_impactTimeMSecThirdPartyZone.Value, docComplete) / docComplete;
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ItemErrorCount: returnValue = _countItemErrors; break;
                case AvailablePartitionTestReportMetricType.ItemCount:
                // Item and object counts are the same value.
                case AvailablePartitionTestReportMetricType.ObjectCount: returnValue = _countItems; break;
                // Read through the property, so version 1 records report the derived content load
                // time.
                case AvailablePartitionTestReportMetricType.PageElementsLoadTimeMSec: returnValue = PageElementsLoadTimeMSec; break;
                case AvailablePartitionTestReportMetricType.CookieCollectionExists: returnValue = HasCookieCollections ? 1 : 0; break;
                // Null or zero counts both report 0.
                case AvailablePartitionTestReportMetricType.ContentZoneExists: returnValue = (0 < _countContentZones.GetValueOrDefault()) ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.CountDistinctContentZonesExists: returnValue = (0 < (_contentZoneDictionary?.Count ?? 0)) ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.HostCollectionExists: returnValue = (0 < _countHostCollections.GetValueOrDefault()) ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.CountDistinctHostCollectionsExists: returnValue = (0 < (_hostCollectionHashDictionary?.Count ?? 0)) ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.PerformanceIndex:
                // Both performance types report 1 for an unavailable page, the same as ErrorRate.
                case AvailablePartitionTestReportMetricType.PerformanceForLargeData: returnValue = IsPageAvailable ? 0 : 1; break;
                // Reports the response error flag as 1 or 0.
                case AvailablePartitionTestReportMetricType.Redirect: returnValue = HasErrorResponse ? 1 : 0; break;
                case AvailablePartitionTestReportMetricType.ReceiveTimeMSec:
                    // A zero phase time after a DNS, connect, SSL or no-response error is reported
                    // as missing rather than as zero.
                    if (_receiveTimeMSec != null && (0 < _receiveTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        returnValue = _receiveTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RedirectCount: returnValue = _countRedirects; break;
                case AvailablePartitionTestReportMetricType.RedirectTimeMSec: returnValue = _redirectTimeMSec; break;
                case AvailablePartitionTestReportMetricType.ContentBytes: returnValue = _contentBytes; break;
                case AvailablePartitionTestReportMetricType.SendTimeMSec:
                    // Send is checked against DNS, connect and SSL errors only, so a zero send
                    // after a no-response error is still reported.
                    if (_sendTimeMSec != null && (0 < _sendTimeMSec.Value || !HasErrorDnsConnectSsl))
                        returnValue = _sendTimeMSec;
                    break;
                // The derived sum from connect through receive, without DNS.
                case AvailablePartitionTestReportMetricType.ServerResponseTimeMSec: returnValue = ServerResponseTimeMSec; break;
                case AvailablePartitionTestReportMetricType.SslTimeMSec: returnValue = _sslTimeMSec; break;
                case AvailablePartitionTestReportMetricType.Throughput: returnValue = Throughput; break;
                case AvailablePartitionTestReportMetricType.FirstByteTimeMSec: returnValue = FirstByteTimeMSec; break;
                case AvailablePartitionTestReportMetricType.TotalLoadTimePageMSec: returnValue = LoadTimeMSec; break;
                case AvailablePartitionTestReportMetricType.CountBytesActual: returnValue = CountBytesActual; break;
                case AvailablePartitionTestReportMetricType.TotalThroughput: returnValue = TotalThroughput; break;
                case AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec:
                    returnValue = WaitReceiveTimeMSec;
                    // A zero sum after an early-phase error is reported as null rather than as a
                    // real zero.
                    if (returnValue != null && returnValue == 0 && HasErrorDnsConnectSslNoResponse)
                        returnValue = null;
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimeMSec:
                    if (_waitTimeMSec != null && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        returnValue = _waitTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.WireTimeMSec: returnValue = _wireTimeMSec; break;
                // Any metric not listed here is answered by the base class.
                default: returnValue = base.GetMetricValue(metricType, helperData); break;
            }

            return returnValue;
        }

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // False means nothing was added to the measurement.
            bool returnValue = false;

            switch (metricType)
            {
                // Purged SLA data counts as available here.
                case AvailablePartitionTestReportMetricType.AvailabilityForLargeData: returnValue = AggregatePercentageMeasurement(measurement, (IsPageAvailable || helperData.IsSLAPurged) ? 1 : 0, 1); break;
                // Availability is added as a percentage of 1 or 0 out of 1.
                case AvailablePartitionTestReportMetricType.Availability: returnValue = AggregatePercentageMeasurement(measurement, IsPageAvailable ? 1 : 0, 1); break;
                case AvailablePartitionTestReportMetricType.ClientTimeMSec: returnValue = AggregateMeasurement(measurement, _clientTimeMSec); break;
                // Zero connections means unknown and is not aggregated; the return value then
                // stays false.
                case AvailablePartitionTestReportMetricType.ConnectionCount: if (0 < _countConnections) { measurement.Aggregate(_countConnections); returnValue = true; } break;
                case AvailablePartitionTestReportMetricType.ConnectTimeMSec: returnValue = AggregateMeasurement(measurement, _connectTimeMSec); break;
                case AvailablePartitionTestReportMetricType.CountContentZones: returnValue = AggregateMeasurement(measurement, (int?) _countContentZones); break;
                case AvailablePartitionTestReportMetricType.CountDistinctContentZones: returnValue = AggregateMeasurement(measurement, (int?) (_contentZoneDictionary?.Count ?? 0)); break;
                case AvailablePartitionTestReportMetricType.CountResponseBytesSelfZone: returnValue = AggregateMeasurement(measurement, _countResponseBytesSelfZone); break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec: returnValue = AggregateMeasurement(measurement, _dnsTimeMSec); break;
                case AvailablePartitionTestReportMetricType.ErrorRate: returnValue = AggregatePercentageMeasurement(measurement, IsPageAvailable ? 0 : 1, 1); break;
                // Host count is always aggregated, even when zero, unlike the connection count.
                case AvailablePartitionTestReportMetricType.HostCount: measurement.Aggregate(_countHosts); returnValue = true; break;
                case AvailablePartitionTestReportMetricType.ContentSize:
                case AvailablePartitionTestReportMetricType.ContentBytesActual: returnValue = AggregateMeasurement(measurement, CountBytes); break;
                case AvailablePartitionTestReportMetricType.CountHostCollections: returnValue = AggregateMeasurement(measurement, (int?) _countHostCollections); break;
                case AvailablePartitionTestReportMetricType.CountDistinctHostCollections: returnValue = AggregateMeasurement(measurement, (int?) (_hostCollectionHashDictionary?.Count ?? 0)); break;
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecSelfZone: returnValue = AggregateMeasurement(measurement, _impactTimeMSecSelfZone); break;
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecSelfZonePercent:
                    {
                        if (_impactTimeMSecSelfZone != null)
                        {
                            int docComplete = DocumentCompleteOrTotalTimeMSec;
                            // The capped impact and the reference time go in as numerator and
                            // denominator. Example: impact 3000 against 2000 adds 2000 out of
                            // 2000.
                            if (0 < docComplete)
                                returnValue = AggregatePercentageMeasurement(measurement, Math.Min(_impactTimeMSecSelfZone.Value, docComplete), docComplete);
                        }
                    }
                    break;
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecThirdPartyZone: returnValue = AggregateMeasurement(measurement, _impactTimeMSecThirdPartyZone); break;
                case AvailablePartitionTestReportMetricType.ImpactTimeMSecThirdPartyZonePercent:
                    {
                        if (_impactTimeMSecThirdPartyZone != null)
                        {
                            int docComplete = DocumentCompleteOrTotalTimeMSec;
                            if (0 < docComplete)
                                returnValue = AggregatePercentageMeasurement(measurement, Math.Min(_impactTimeMSecThirdPartyZone.Value, docComplete), docComplete);
                        }
                    }
                    break;
                // Item error, item and redirect counts are always aggregated, zeros included.
                case AvailablePartitionTestReportMetricType.ItemErrorCount: measurement.Aggregate(_countItemErrors); returnValue = true; break;
                case AvailablePartitionTestReportMetricType.ItemCount:
                case AvailablePartitionTestReportMetricType.ObjectCount: measurement.Aggregate(_countItems); returnValue = true; break;
                case AvailablePartitionTestReportMetricType.PageElementsLoadTimeMSec: returnValue = AggregateMeasurement(measurement, PageElementsLoadTimeMSec); break;
                // Existence metrics add one increment when their condition holds.
                case AvailablePartitionTestReportMetricType.CookieCollectionExists: returnValue = IncrementMeasurement(measurement, HasCookieCollections); break;
                case AvailablePartitionTestReportMetricType.ContentZoneExists: returnValue = IncrementMeasurement(measurement, 0 < _countContentZones.GetValueOrDefault()); break;
                case AvailablePartitionTestReportMetricType.CountDistinctContentZonesExists: returnValue = IncrementMeasurement(measurement, 0 < (_contentZoneDictionary?.Count ?? 0)); break;
                case AvailablePartitionTestReportMetricType.HostCollectionExists: returnValue = IncrementMeasurement(measurement, 0 < _countHostCollections.GetValueOrDefault()); break;
                case AvailablePartitionTestReportMetricType.CountDistinctHostCollectionsExists: returnValue = IncrementMeasurement(measurement, 0 < (_hostCollectionHashDictionary?.Count ?? 0)); break;
                case AvailablePartitionTestReportMetricType.PerformanceIndex:
                case AvailablePartitionTestReportMetricType.PerformanceForLargeData: returnValue = IncrementMeasurement(measurement, !IsPageAvailable); break;
                case AvailablePartitionTestReportMetricType.Redirect: returnValue = IncrementMeasurement(measurement, HasErrorResponse); break;
                case AvailablePartitionTestReportMetricType.ReceiveTimeMSec:
                    if (_receiveTimeMSec != null && (0 < _receiveTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        returnValue = AggregateMeasurement(measurement, _receiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RedirectCount: measurement.Aggregate(_countRedirects); returnValue = true; break;
                case AvailablePartitionTestReportMetricType.RedirectTimeMSec: returnValue = AggregateMeasurement(measurement, _redirectTimeMSec); break;
                case AvailablePartitionTestReportMetricType.ContentBytes: returnValue = AggregateMeasurement(measurement, _contentBytes); break;
                case AvailablePartitionTestReportMetricType.SendTimeMSec:
                    if (_sendTimeMSec != null && (0 < _sendTimeMSec.Value || !HasErrorDnsConnectSsl))
                        returnValue = AggregateMeasurement(measurement, _sendTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.ServerResponseTimeMSec: returnValue = AggregateMeasurement(measurement, ServerResponseTimeMSec); break;
                case AvailablePartitionTestReportMetricType.SslTimeMSec: returnValue = AggregateMeasurement(measurement, _sslTimeMSec); break;
                case AvailablePartitionTestReportMetricType.Throughput: returnValue = AggregateMeasurement(measurement, Throughput); break;
                case AvailablePartitionTestReportMetricType.FirstByteTimeMSec: returnValue = AggregateMeasurement(measurement, FirstByteTimeMSec); break;
                case AvailablePartitionTestReportMetricType.TotalLoadTimePageMSec: returnValue = AggregateMeasurement(measurement, LoadTimeMSec); break;
                case AvailablePartitionTestReportMetricType.CountBytesActual: returnValue = AggregateMeasurement(measurement, CountBytesActual); break;
                case AvailablePartitionTestReportMetricType.TotalThroughput: returnValue = AggregateMeasurement(measurement, TotalThroughput); break;
                case AvailablePartitionTestReportMetricType.WaitReceiveTimeMSec:
                    // The gate looks at the wait field, not at the summed value. Example: wait 0
                    // and receive 300 after a DNS error are skipped here.
                    if (_waitTimeMSec != null && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        returnValue = AggregateMeasurement(measurement, WaitReceiveTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.WaitTimeMSec:
                    if (_waitTimeMSec != null && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        returnValue = AggregateMeasurement(measurement, _waitTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.WireTimeMSec: returnValue = AggregateMeasurement(measurement, _wireTimeMSec); break;
                // Metrics not handled here go to the base class.
                default: returnValue = base.AggregateMeasurement(measurement, metricType, helperData); break;
            }

            return returnValue;
        }

        /// <summary>
        /// Drops data that is only needed while aggregating. The full host dictionary is removed;
        /// only the hash form is kept for caching.
        /// </summary>
        public override void PrepareForCache()
        {
            // The base class prepares its own data first.
            base.PrepareForCache();
            // Dropping the host data means a later Update on this record starts a new host set.
            _externalHostData = null;
            if (_hostCollectionHashDictionary != null)
            {
                _hostCollectionHashDictionary.PrepareForCache();
            }
            // After this the XML and JSON writers skip HostCollections, and the monitor table
            // shows the stored count instead of the collection list.
            _hostCollectionDictionary = null;
        }

        public override IEnumerable<string> GetErrorTypeToInternetServicesPairs()
        {
            // Returns null rather than an empty sequence when no services were recorded.
            if ((SetInternetServicesUsed?.Count ?? 0) == 0)
                return null;

            // Ignorable 4xx responses are paired as no error. Example: pair strings look like
            // "errorType:service".
            byte errorType = (byte)(IsResponseErrorStatusCodeIgnorable(ErrorCode, ReturnCode, false) ? AvailableSyntheticErrorType.None : ErrorType);
            // The error type is fixed when the method is called, but the selection runs lazily
            // over the current set when enumerated. Example: error type 3 with services 12 and 40
            // gives "3:12" and "3:40".
            return SetInternetServicesUsed.Select(s => $"{errorType}{':'}{s}");
        }

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // A null value or any other record type compares as not equal.
            SyntheticNodeSingleObjectRawData otherSingleObject = other as SyntheticNodeSingleObjectRawData;
            return otherSingleObject != null && Equals(otherSingleObject);
        }

        public bool Equals(SyntheticNodeSingleObjectRawData other)
        {
            // Records read from binary lack some fields that in-memory ones have, so these
            // comparisons apply only when either side came from binary.
            bool isRead = IsReadFromBinary || other.IsReadFromBinary;
            // True when either side is version 8 or later. Example: versions 7 and 9 give true; 7
            // and 7 give false.
            bool isVersion8OrLater = (VersionSNO >= 8) || !(other.VersionSNO < 8);
            // Nullable timings and byte counts compare through GetValueOrDefault, so null equals
            // 0; impact times and self-zone bytes go through ObjectUtility.Equals instead. Content
            // zones are skipped only for read records where both sides are below version 8, the
            // full host dictionary is compared only when neither side was read, and the hash form
            // only for read records of version 8 or later.
            bool isEquals = base.Equals(other) &&
                (!isRead || _versionSNO.Equals(other._versionSNO)) &&
                _dnsTimeMSec.GetValueOrDefault().Equals(other._dnsTimeMSec.GetValueOrDefault()) &&
                _connectTimeMSec.GetValueOrDefault().Equals(other._connectTimeMSec.GetValueOrDefault()) &&
                _sslTimeMSec.GetValueOrDefault().Equals(other._sslTimeMSec.GetValueOrDefault()) &&
                _sendTimeMSec.GetValueOrDefault().Equals(other._sendTimeMSec.GetValueOrDefault()) &&
                _waitTimeMSec.GetValueOrDefault().Equals(other._waitTimeMSec.GetValueOrDefault()) &&
                _receiveTimeMSec.GetValueOrDefault().Equals(other._receiveTimeMSec.GetValueOrDefault()) &&
                _redirectTimeMSec.GetValueOrDefault().Equals(other._redirectTimeMSec.GetValueOrDefault()) &&
                ObjectUtility.Equals<int>(_impactTimeMSecSelfZone, other._impactTimeMSecSelfZone) &&
                ObjectUtility.Equals<int>(_impactTimeMSecThirdPartyZone, other._impactTimeMSecThirdPartyZone) &&
                ObjectUtility.Equals<int>(_countResponseBytesSelfZone, other._countResponseBytesSelfZone) &&
                _headerBytes.GetValueOrDefault().Equals(other._headerBytes.GetValueOrDefault()) &&

                _contentBytes.GetValueOrDefault().Equals(other._contentBytes.GetValueOrDefault()) &&
                _countConnections.Equals(other._countConnections) &&
                _countHosts.Equals(other._countHosts) &&
                _countItems.Equals(other._countItems) &&
                _countItemErrors.Equals(other._countItemErrors) &&
                (!isRead || (
                    _countRedirects.Equals(other._countRedirects) &&
                    _countContentZones == other._countContentZones &&
                    _countHostCollections == other._countHostCollections &&
                    _contentBytesActual == other._contentBytesActual &&
                    ReturnCode.Equals(other.ReturnCode)
                )) &&
                _pageElementsLoadTimeMSec.GetValueOrDefault().Equals(other._pageElementsLoadTimeMSec.GetValueOrDefault()) &&
                _wireTimeMSec.GetValueOrDefault().Equals(other._wireTimeMSec.GetValueOrDefault()) &&
                _clientTimeMSec.GetValueOrDefault().Equals(other._clientTimeMSec.GetValueOrDefault()) &&
                ((isRead && !isVersion8OrLater) || ObjectUtility.Equals<SyntheticNodeContentZoneDictionary>(_contentZoneDictionary, other._contentZoneDictionary)) &&
                (isRead || ObjectUtility.Equals<SyntheticNodeHostCollectionDictionary>(_hostCollectionDictionary, other._hostCollectionDictionary)) &&
                (!isRead || !isVersion8OrLater || ObjectUtility.Equals<SyntheticNodeHostCollectionHashDictionary>(_hostCollectionHashDictionary, other._hostCollectionHashDictionary));

            // Returns the combined result of every comparison above.
            return isEquals;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base draw comes first, which also sets the base Version checked before ErrorCode
            // is stored at the end.
            base.Randomize(parameters);

            // Version is drawn first; every later step depends on it.
            VersionSNO = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNO);

            // Drawn even when it will not be stored, because it also shapes the timing chain.
            ushort errorCode = RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);

            // Example: hosts 12 and an item draw of 5 give 12 items; an error draw of 3 then stays
            // 3.
            _countHosts = RandomizeUtility.RandomUShort(parameters, RandomizeCountHosts);
            // Items are at least the host count, and errors at most the item count.
            _countItems = Math.Max(_countHosts, RandomizeUtility.RandomUShort(parameters, RandomizeCountItems));
            _countItemErrors = Math.Min(_countItems, RandomizeUtility.RandomUShort(parameters, RandomizeCountItemErrors));

            // DNS time is drawn before the error checks, so even a DNS error record has a DNS
            // time.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);

            // The drawn error code stops the timing chain at the failing phase, matching what
            // Update produces for real failures.
            if (!SyntheticNodeWaterfallMetric.IsErrorDns(errorCode))
            {
                // Each following phase is drawn only if the error code does not belong to an
                // earlier phase.
                _connectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);

                if (!SyntheticNodeWaterfallMetric.IsErrorConnection(errorCode))
                {
                    // SSL is drawn only when the chain reaches it.
                    bool isSsl = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl);
                    if (isSsl)
                        _sslTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);

                    // Without SSL an SSL error code does not stop the chain.
                    if (!isSsl || !SyntheticNodeWaterfallMetric.IsErrorSsl(errorCode))
                    {
                        _sendTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeSendTimeMSec);

                        if (!SyntheticNodeWaterfallMetric.IsErrorNoResponse(errorCode))
                        {
                            _waitTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWaitTimeMSec);

                            if (!SyntheticNodeWaterfallMetric.IsErrorResponse(errorCode))
                            {
                                _receiveTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeReceiveTimeMSec);
                                _headerBytes = RandomizeUtility.RandomInt(parameters, RandomizeHeaderBytes);
                                _contentBytes = RandomizeUtility.RandomInt(parameters, RandomizeContentBytes);
                                // Content load time is drawn only for version 2 and later records
                                // that reach the receive phase.
                                if (1 < _versionSNO)
                                    _pageElementsLoadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizePageElementsLoadTimeMSec);
                            }
                        }
                    }
                }
            }

            // Fields from version 3 on are drawn whatever the error code, except the return code.
            if (2 < _versionSNO)
            {
                _countConnections = RandomizeUtility.RandomUShort(parameters, RandomizeCountConnections);

                if (3 < _versionSNO)
                {
                    bool hasContentZones = RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentZones);

                    // Set through the property, so zone metrics are refreshed, and because the
                    // version was drawn first, records below version 9 get them cleared.
                    if (hasContentZones)
                        ContentZoneDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneDictionary>(parameters);

                    bool hasHostCollections = RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostCollections);

                    if (hasHostCollections)
                        _hostCollectionDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionDictionary>(parameters);

                    if (hasContentZones)
                        CountContentZones = RandomizeUtility.RandomShort(parameters, RandomizeCountContentZones);

                    if (hasHostCollections)
                        CountHostCollections = RandomizeUtility.RandomShort(parameters, RandomizeCountHostCollections);

                    if (4 < _versionSNO)
                    {
                        _wireTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeWireTimeMSec);
                        _clientTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeClientTimeMSec);

                        if (5 < _versionSNO)
                        {
                            // Redirect count is drawn from version 6 on.
                            _countRedirects = RandomizeUtility.RandomByte(parameters, RandomizeCountRedirects);

                            if (6 < _versionSNO)
                            {
                                // A redirect time is drawn only when there were redirects.
                                if (0 < _countRedirects)
                                    _redirectTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeRedirectTimeMSec);

                                if (7 < _versionSNO)
                                {
                                    // From version 8 the zone dictionary is replaced with one that
                                    // matches the drawn count, with ids starting at 1.
                                    short countContentZones = CountContentZones ?? 0;

                                    if (0 < countContentZones)
                                    {
                                        // Replaces the dictionary set through the property
                                        // earlier, without refreshing zone metrics. Example: a
                                        // count of 3 gives ids 1, 2 and 3, so the self and
                                        // third-party keys are not present.
                                        _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();

                                        for (short i = 0; i < countContentZones; ++i)
                                        {
                                            SyntheticNodeContentZoneData item = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneData>(parameters);
                                            item.ContentZoneId = i + 1;
                                            _contentZoneDictionary.Add(item);
                                        }
                                    }

                                    // The zone count variable is reused for the host collection
                                    // count.
                                    countContentZones = CountHostCollections ?? 0;

                                    if (0 < countContentZones)
                                    {
                                        // Only the hash form is rebuilt; the full dictionary drawn
                                        // earlier stays as it was.
                                        _hostCollectionHashDictionary = new SyntheticNodeHostCollectionHashDictionary();

                                        for (short i = 0; i < countContentZones; ++i)
                                        {
                                            SyntheticNodeHostCollectionData item = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionData>(parameters);
                                            // The hash flag is set before the name is changed.
                                            item.StoreNameByHash = true;
                                            // Index prefix keeps the random names distinct.
                                            item.Name = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", i + 1, item.Name);
                                            // Example: index 1 and a drawn name "abc" give
                                            // "2.abc".
                                            _hostCollectionHashDictionary.Add(item);
                                        }
                                    }

                                    if (8 < _versionSNO)
                                    {
                                        // Drawn directly, since the rebuilt dictionary lacks the
                                        // self and third-party keys that UpdateZoneMetrics would
                                        // read.
                                        _impactTimeMSecSelfZone = RandomizeUtility.RandomInt(parameters, RandomizeImpactTimeMSecSelfZone);
                                        _impactTimeMSecThirdPartyZone = RandomizeUtility.RandomInt(parameters, RandomizeImpactTimeMSecThirdPartyZone);
                                        _countResponseBytesSelfZone = RandomizeUtility.RandomInt(parameters, RandomizeCountResponseBytesSelfZone);

                                        if (9 < _versionSNO)
                                        {
                                            // Actual content bytes never exceed content bytes;
                                            // zero when content was not drawn.
                                            _contentBytesActual = Math.Min(RandomizeUtility.RandomInt(parameters, RandomizeContentBytesActual), _contentBytes ?? 0);

                                            // HasErrorAny and HasErrorResponse come from the base
                                            // draw, because ErrorCode itself is only assigned
                                            // after this block.
                                            if (10 < _versionSNO)
                                            {
                                                // Return codes are drawn only for error-free records
                                                // or response errors.
                                                if (!HasErrorAny || HasErrorResponse)
                                                {
                                                    // The draw may give 0, which means no return code.
                                                    ReturnCode = RandomizeUtility.RandomUShort(parameters, RandomizeReturnCode);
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

            // The error code is stored only when the base version is above 1.
            if (1 < Version)
                ErrorCode = errorCode;
        }

        public override void Clear()
        {
            // The base class clears its fields first.
            base.Clear();

            // Every field is reset except the version and the external host data, which keep their
            // values.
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

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The base class reads first, matching the writer's order.
            base.ReadNoEndOfRecord(reader);

            // Read as stored without checking; unlike the property setter, no version check is
            // done here.
            _versionSNO = reader.ReadByte();

            // Read in the same order the writer used.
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

            // Fields that a given version does not store are reset first so no value from an
            // earlier use of this instance survives.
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
            // Every field a version does not store is now reset, so only the branches below fill
            // values.
            _hostCollectionHashDictionary = null;

            // Must mirror WriteNoEndOfRecord field by field and version by version.
            if (1 < _versionSNO)
            {
                BinaryFileUtility.ReadNullable(reader, out _pageElementsLoadTimeMSec);

                if (2 < _versionSNO)
                {
                    // Read as a plain ushort, matching the writer.
                    _countConnections = reader.ReadUInt16();

                    if (3 < _versionSNO)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _countContentZones);
                        BinaryFileUtility.ReadNullable(reader, out _countHostCollections);

                        if (4 < _versionSNO)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _wireTimeMSec);
                            BinaryFileUtility.ReadNullable(reader, out _clientTimeMSec);

                            if (5 < _versionSNO)
                            {
                                // A single byte, matching the writer.
                                _countRedirects = reader.ReadByte();

                                if (6 < _versionSNO)
                                {
                                    BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);

                                    if (7 < _versionSNO)
                                    {
                                        // The full host dictionary is never read from binary, only
                                        // its hash form.
                                        BinaryFileUtility.ReadObject<SyntheticNodeContentZoneDictionary>(reader, ref _contentZoneDictionary, false);
                                        // The full host collection dictionary stays null after a
                                        // binary read, so the JSON and XML writers skip
                                        // HostCollections for such records.
                                        BinaryFileUtility.ReadObject<SyntheticNodeHostCollectionHashDictionary>(reader, ref _hostCollectionHashDictionary, false);

                                        if (8 < _versionSNO)
                                        {
                                            BinaryFileUtility.ReadNullable(reader, out _impactTimeMSecSelfZone);
                                            BinaryFileUtility.ReadNullable(reader, out _impactTimeMSecThirdPartyZone);
                                            BinaryFileUtility.ReadNullable(reader, out _countResponseBytesSelfZone);

                                            if (9 < _versionSNO)
                                            {
                                                // Version 10 adds the actual content bytes.
                                                BinaryFileUtility.ReadNullable(reader, out _contentBytesActual);

                                                if (10 < _versionSNO)
                                                {
                                                    // Version 11 adds the return code.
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


        /// <summary>
        /// JSON output leaves null values out; counters are always written except redirections,
        /// which appear only when nonzero.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            // The base fields go into the same dictionary first.
            base.Write(dictionary);

            // Each value is written as a long. ReturnCode, actual content bytes and the zone and
            // host collection counts are not part of the JSON output.
            IDictionary<string, JsonObject> timingDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_connectTimeMSec != null)
                timingDictionary[JsonSubKeyConnectTimeMSec] = new JsonObject((long) _connectTimeMSec.Value);
            if (_dnsTimeMSec != null)
                timingDictionary[JsonSubKeyDnsTimeMSec] = new JsonObject((long) _dnsTimeMSec.Value);
            if (_pageElementsLoadTimeMSec != null)
                timingDictionary[JsonSubKeyPageElementsLoadTimeMSec] = new JsonObject((long) _pageElementsLoadTimeMSec.Value);
            if (_receiveTimeMSec != null)
                timingDictionary[JsonSubKeyReceiveTimeMSec] = new JsonObject((long) _receiveTimeMSec.Value);
            if (_redirectTimeMSec != null)
                timingDictionary[JsonSubKeyRedirectTimeMSec] = new JsonObject((long) _redirectTimeMSec.Value);
            if (_sendTimeMSec != null)
                timingDictionary[JsonSubKeySendTimeMSec] = new JsonObject((long) _sendTimeMSec.Value);
            if (_sslTimeMSec != null)
                timingDictionary[JsonSubKeySslTimeMSec] = new JsonObject((long) _sslTimeMSec.Value);
            if (_waitTimeMSec != null)
                timingDictionary[JsonSubKeyWaitTimeMSec] = new JsonObject((long) _waitTimeMSec.Value);
            if (_wireTimeMSec != null)
                timingDictionary[JsonSubKeyWireTimeMSec] = new JsonObject((long) _wireTimeMSec.Value);
            if (_clientTimeMSec != null)
                timingDictionary[JsonSubKeyClientTimeMSec] = new JsonObject((long) _clientTimeMSec.Value);
            if (_impactTimeMSecSelfZone != null)
                timingDictionary[JsonSubKeyImpactTimeMSecSelfZone] = new JsonObject((long) _impactTimeMSecSelfZone.Value);
            if (_impactTimeMSecThirdPartyZone != null)
                timingDictionary[JsonSubKeyImpactTimeMSecThirdPartyZone] = new JsonObject((long) _impactTimeMSecThirdPartyZone.Value);

            // The byte-counter section is created only when at least one value exists, so empty
            // sections are not written.
            if (_contentBytes != null || _headerBytes != null || _countResponseBytesSelfZone != null)
            {
                // The nested Response section is fetched only once a byte value exists.
                IDictionary<string, JsonObject> byteCountersDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
                IDictionary<string, JsonObject> byteCountersResponseDictionary = JsonObject.GetJsonDictionaryForWriting(byteCountersDictionary, JsonKeyByteCountersResponse);
                if (_contentBytes != null)
                    byteCountersResponseDictionary[JsonSubKeyContentBytes] = new JsonObject((long) _contentBytes.Value);
                if (_headerBytes != null)
                    byteCountersResponseDictionary[JsonSubKeyHeaderBytes] = new JsonObject((long) _headerBytes.Value);
                if (_countResponseBytesSelfZone != null)
                    byteCountersResponseDictionary[JsonSubKeySelfZoneBytes] = new JsonObject((long) _countResponseBytesSelfZone.Value);
            }

            IDictionary<string, JsonObject> countersDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyCounters);
            // Counters are written even when zero.
            countersDictionary[JsonSubKeyCountConnections] = new JsonObject((long) _countConnections);
            countersDictionary[JsonSubKeyCountHosts] = new JsonObject((long) _countHosts);
            countersDictionary[JsonSubKeyCountItemErrors] = new JsonObject((long) _countItemErrors);
            countersDictionary[JsonSubKeyCountItems] = new JsonObject((long) _countItems);
            // Redirections uses a literal key, read back under the same literal.
            if (0 < _countRedirects)
                countersDictionary["Redirections"] = new JsonObject((long) _countRedirects);

            JsonObject jsonObject;

            if (_contentZoneDictionary != null)
            {
                // Each dictionary writes itself and is stored under its own key.
                _contentZoneDictionary.Write(out jsonObject);
                dictionary["ContentZones"] = jsonObject;
            }

            if (_hostCollectionDictionary != null)
            {
                _hostCollectionDictionary.Write(out jsonObject);
                dictionary["HostCollections"] = jsonObject;
            }
                
        }

        /// <summary>
        /// Only keys present with integer values are applied; a missing key leaves the current
        /// value in place.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            // The base fields are read first.
            base.Read(dictionary);

            JsonObject jsonObject;
            IDictionary<string, JsonObject> timingDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (timingDictionary != null)
            {
                // Non-integer values are skipped, and integers pass through ValidateInt with
                // Int32's range as the bounds.
                if (timingDictionary.TryGetValue(JsonSubKeyConnectTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _connectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyDnsTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyPageElementsLoadTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _pageElementsLoadTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyReceiveTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _receiveTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyRedirectTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _redirectTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeySendTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _sendTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeySslTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _sslTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyWaitTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _waitTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyWireTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _wireTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyClientTimeMSec, out jsonObject) && jsonObject.IsInteger)
                    _clientTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyImpactTimeMSecSelfZone, out jsonObject) && jsonObject.IsInteger)
                    _impactTimeMSecSelfZone = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                if (timingDictionary.TryGetValue(JsonSubKeyImpactTimeMSecThirdPartyZone, out jsonObject) && jsonObject.IsInteger)
                    _impactTimeMSecThirdPartyZone = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
            }

            IDictionary<string, JsonObject> byteCountersDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
            if (byteCountersDictionary != null)
            {
                IDictionary<string, JsonObject> byteCountersResponseDictionary = JsonObject.GetJsonDictionaryForReading(byteCountersDictionary, JsonKeyByteCountersResponse);
                if (byteCountersResponseDictionary != null)
                {
                    if (byteCountersResponseDictionary.TryGetValue(JsonSubKeyContentBytes, out jsonObject) && jsonObject.IsInteger)
                        _contentBytes = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                    if (byteCountersResponseDictionary.TryGetValue(JsonSubKeyHeaderBytes, out jsonObject) && jsonObject.IsInteger)
                        _headerBytes = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);

                    if (byteCountersResponseDictionary.TryGetValue(JsonSubKeySelfZoneBytes, out jsonObject) && jsonObject.IsInteger)
                        _countResponseBytesSelfZone = MathUtility.ValidateInt(jsonObject.IntegerObject, Int32.MaxValue, Int32.MinValue);
                }
            }

            IDictionary<string, JsonObject> countersDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyCounters);
            if (countersDictionary != null)
            {
                // Counter values are passed through ValidateUShort with the ushort range as the
                // bounds.
                if (countersDictionary.TryGetValue(JsonSubKeyCountConnections, out jsonObject) && jsonObject.IsInteger)
                    _countConnections = MathUtility.ValidateUShort(jsonObject.IntegerObject, UInt16.MaxValue, UInt16.MinValue);

                if (countersDictionary.TryGetValue(JsonSubKeyCountHosts, out jsonObject) && jsonObject.IsInteger)
                    _countHosts = MathUtility.ValidateUShort(jsonObject.IntegerObject, UInt16.MaxValue, UInt16.MinValue);

                if (countersDictionary.TryGetValue(JsonSubKeyCountItemErrors, out jsonObject) && jsonObject.IsInteger)
                    _countItemErrors = MathUtility.ValidateUShort(jsonObject.IntegerObject, UInt16.MaxValue, UInt16.MinValue);

                if (countersDictionary.TryGetValue(JsonSubKeyCountItems, out jsonObject) && jsonObject.IsInteger)
                    _countItems = MathUtility.ValidateUShort(jsonObject.IntegerObject, UInt16.MaxValue, UInt16.MinValue);

                // The redirect count is bounded to the byte range.
                if (countersDictionary.TryGetValue("Redirections", out jsonObject) && jsonObject.IsInteger)
                    _countRedirects = MathUtility.ValidateByte(jsonObject.IntegerObject, Byte.MaxValue, Byte.MinValue);
            }

            // A present key replaces any existing dictionary instead of merging into it.
            if (dictionary.TryGetValue("ContentZones", out jsonObject))
            {
                // A new dictionary is created and filled from the JSON object.
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
                _contentZoneDictionary.Read(jsonObject);
            }

            if (dictionary.TryGetValue("HostCollections", out jsonObject))
            {
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
                _hostCollectionDictionary.Read(jsonObject);
            }
        }

        /// <summary>
        /// Same layout and names as the JSON output, as XML nodes.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            // The base nodes are written first.
            base.Write(parent, document);

            // Node names are the JSON keys, so XML and JSON share one set of names.
            XmlNode timingNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (_connectTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyConnectTimeMSec, _connectTimeMSec.Value);

            if (_dnsTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyDnsTimeMSec, _dnsTimeMSec.Value);

            if (_pageElementsLoadTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyPageElementsLoadTimeMSec, _pageElementsLoadTimeMSec.Value);

            if (_receiveTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyReceiveTimeMSec, _receiveTimeMSec.Value);

            if (_redirectTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyRedirectTimeMSec, _redirectTimeMSec.Value);

            if (_sendTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeySendTimeMSec, _sendTimeMSec.Value);

            if (_sslTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeySslTimeMSec, _sslTimeMSec.Value);

            if (_waitTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyWaitTimeMSec, _waitTimeMSec.Value);

            if (_wireTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyWireTimeMSec, _wireTimeMSec.Value);

            if (_clientTimeMSec != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyClientTimeMSec, _clientTimeMSec.Value);

            if (_impactTimeMSecSelfZone != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyImpactTimeMSecSelfZone, _impactTimeMSecSelfZone.Value);

            if (_impactTimeMSecThirdPartyZone != null)
                XmlUtility.GetXmlNodeForWritingValue(timingNode, document, JsonSubKeyImpactTimeMSecThirdPartyZone, _impactTimeMSecThirdPartyZone.Value);

            if (_contentBytes != null || _headerBytes != null || _countResponseBytesSelfZone != null)
            {
                XmlNode byteCounterNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
                XmlNode byteCounterResponseNode = XmlUtility.GetXmlNodeForWriting(byteCounterNode, document, JsonKeyByteCountersResponse);
                if (_contentBytes != null)
                    XmlUtility.GetXmlNodeForWritingValue(byteCounterResponseNode, document, JsonSubKeyContentBytes, _contentBytes.Value);

                if (_headerBytes != null)
                    XmlUtility.GetXmlNodeForWritingValue(byteCounterResponseNode, document, JsonSubKeyHeaderBytes, _headerBytes.Value);

                if (_countResponseBytesSelfZone != null)
                    XmlUtility.GetXmlNodeForWritingValue(byteCounterResponseNode, document, JsonSubKeySelfZoneBytes, _countResponseBytesSelfZone.Value);
            }

            XmlNode countersNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyCounters);
            // Counters are written even when zero, as in JSON.
            XmlUtility.GetXmlNodeForWritingValue(countersNode, document, JsonSubKeyCountConnections, _countConnections);
            XmlUtility.GetXmlNodeForWritingValue(countersNode, document, JsonSubKeyCountHosts, _countHosts);
            XmlUtility.GetXmlNodeForWritingValue(countersNode, document, JsonSubKeyCountItemErrors, _countItemErrors);
            XmlUtility.GetXmlNodeForWritingValue(countersNode, document, JsonSubKeyCountItems, _countItems);
            if (0 < _countRedirects)
                XmlUtility.GetXmlNodeForWritingValue(countersNode, document, "Redirections", _countRedirects);

            if (_contentZoneDictionary != null)
            {
                // Children are written under a new ContentZones node.
                XmlNode contentZonesNode = XmlUtility.GetXmlNodeForWriting(parent, document, "ContentZones");
                _contentZoneDictionary.WriteChildren(contentZonesNode, document);
            }

            if (_hostCollectionDictionary != null)
            {
                XmlNode hostCollectionsNode = XmlUtility.GetXmlNodeForWriting(parent, document, "HostCollections");
                _hostCollectionDictionary.WriteChildren(hostCollectionsNode, document);
            }
        }

        /// <summary>
        /// Missing nodes leave the current values in place, as in the JSON reader.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            // Base nodes are read first.
            base.Read(parent);

            XmlNode node;
            XmlNode timingNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (timingNode != null)
            {
                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyConnectTimeMSec);
                if (node != null)
                    _connectTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyDnsTimeMSec);
                if (node != null)
                    _dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyPageElementsLoadTimeMSec);
                if (node != null)
                    _pageElementsLoadTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyReceiveTimeMSec);
                if (node != null)
                    _receiveTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyRedirectTimeMSec);
                if (node != null)
                    _redirectTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeySendTimeMSec);
                if (node != null)
                    _sendTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeySslTimeMSec);
                if (node != null)
                    _sslTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyWaitTimeMSec);
                if (node != null)
                    _waitTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyWireTimeMSec);
                if (node != null)
                    _wireTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyClientTimeMSec);
                if (node != null)
                    _clientTimeMSec = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyImpactTimeMSecSelfZone);
                if (node != null)
                    _impactTimeMSecSelfZone = XmlUtility.GetXmlNodeInt(node);

                node = XmlUtility.GetXmlNodeForReading(timingNode, JsonSubKeyImpactTimeMSecThirdPartyZone);
                if (node != null)
                    _impactTimeMSecThirdPartyZone = XmlUtility.GetXmlNodeInt(node);
            }

            XmlNode byteCountersNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
            if (byteCountersNode != null)
            {
                XmlNode byteCountersResponseNode = XmlUtility.GetXmlNodeForReading(byteCountersNode, JsonKeyByteCountersResponse);
                if (byteCountersResponseNode != null)
                {
                    node = XmlUtility.GetXmlNodeForReading(byteCountersResponseNode, JsonSubKeyContentBytes);
                    if (node != null)
                        _contentBytes = XmlUtility.GetXmlNodeInt(node);

                    node = XmlUtility.GetXmlNodeForReading(byteCountersResponseNode, JsonSubKeyHeaderBytes);
                    if (node != null)
                        _headerBytes = XmlUtility.GetXmlNodeInt(node);

                    node = XmlUtility.GetXmlNodeForReading(byteCountersResponseNode, JsonSubKeySelfZoneBytes);
                    if (node != null)
                        _countResponseBytesSelfZone = XmlUtility.GetXmlNodeInt(node);
                }
            }

            XmlNode countersNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCounters);
            if (countersNode != null)
            {
                node = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountConnections);
                if (node != null)
                    _countConnections = XmlUtility.GetXmlNodeUShort(node);

                node = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountHosts);
                if (node != null)
                    _countHosts = XmlUtility.GetXmlNodeUShort(node);

                node = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountItemErrors);
                if (node != null)
                    _countItemErrors = XmlUtility.GetXmlNodeUShort(node);

                node = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountItems);
                if (node != null)
                    _countItems = XmlUtility.GetXmlNodeUShort(node);

                node = XmlUtility.GetXmlNodeForReading(countersNode, "Redirections");
                if (node != null)
                    _countRedirects = XmlUtility.GetXmlNodeByte(node);
            }

            XmlNode contentZonesNode = XmlUtility.GetXmlNodeForReading(parent, "ContentZones");
            if (contentZonesNode != null)
            {
                // A new dictionary replaces any existing one rather than merging.
                _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
                _contentZoneDictionary.ReadChildren(contentZonesNode);
            }

            XmlNode hostCollectionsNode = XmlUtility.GetXmlNodeForReading(parent, "HostCollections");
            if (hostCollectionsNode != null)
            {
                _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
                _hostCollectionDictionary.ReadChildren(hostCollectionsNode);
            }

        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Too entangled")]
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            // Null signals an unhandled keyword; the return value is derived from it.
            result = null;
            // Shared by both list cases; only one case runs per call.
            StringBuilder sb = new StringBuilder();
            // Keywords match regardless of case; the lowered keyword is also what the base class
            // receives.
            keyword = keyword.ToLowerInvariant();

            switch (keyword)
            {
                // A missing value gives an empty string, which still counts as handled.
                case "byteresponsecontent": result = _contentBytes != null ? _contentBytes.Value.ToString() : String.Empty; break;
                case "byteresponseheaders": result = _headerBytes != null ? _headerBytes.Value.ToString() : String.Empty; break;
                case "byteresponseselfzone": result = _countResponseBytesSelfZone != null ? _countResponseBytesSelfZone.Value.ToString() : String.Empty; break;
                case "contentzones":
                    // Empty rather than null, so the keyword still counts as handled without
                    // zones.
                    result = string.Empty;
                    // The property returns the same field.
                    if (ContentZoneDictionary?.DictionaryContentZones != null)
                    {
                        foreach (SyntheticNodeContentZoneData contentZoneData in ContentZoneDictionary.DictionaryContentZones.Values)
                        {
                            // The first parameter is the template applied to each zone; it must be
                            // supplied.
                            sb.Append(StringUtility.ComposeMacroData(parameters[0], contentZoneData.HandleMacros));
                        }
                        result = sb.ToString();
                    }
                    break;
                // Counters always have a value, so these never give an empty result.
                case "counterconnections": result = _countConnections.ToString(); break;
                case "counterhosts": result = _countHosts.ToString(); break;
                case "counterfailedrequests": result = _countItemErrors.ToString(); break;
                case "counterrequests": result = _countItems.ToString(); break;
                case "counterredirections": result = _countRedirects.ToString(); break;
                case "hostcollections":
                    result = string.Empty;
                    if (HostCollectionDictionary?.DictionaryHostCollections != null)
                    {
                        foreach (SyntheticNodeHostCollectionData hostCollectionData in HostCollectionDictionary.DictionaryHostCollections.Values)
                        {
                            // As with zones, the first parameter is applied to each host
                            // collection.
                            sb.Append(StringUtility.ComposeMacroData(parameters[0], hostCollectionData.HandleMacros));
                        }
                        result = sb.ToString();
                    }
                    break;
                // A zero return code gives an empty result.
                case "returncode": result = ReturnCode > 0 ? ReturnCode.ToString() : String.Empty; break;
                case "timingclient": result = _clientTimeMSec != null ? _clientTimeMSec.Value.ToString() : String.Empty; break;
                case "timingconnect": result = _connectTimeMSec != null ? _connectTimeMSec.Value.ToString() : String.Empty; break;
                case "timingcontentload": result = _pageElementsLoadTimeMSec != null ? _pageElementsLoadTimeMSec.Value.ToString() : String.Empty; break;
                case "timingdns": result = _dnsTimeMSec != null ? _dnsTimeMSec.Value.ToString() : String.Empty; break;
                case "timingimpactself": result = _impactTimeMSecSelfZone != null ? _impactTimeMSecSelfZone.Value.ToString() : String.Empty; break;
                case "timingimpactthirdparty": result = _impactTimeMSecThirdPartyZone != null ? _impactTimeMSecThirdPartyZone.Value.ToString() : String.Empty; break;
                case "timingload":
                    // The same gate as the metric: a zero after an early-phase error gives an
                    // empty result.
                    if (_receiveTimeMSec != null && (0 < _receiveTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        result = _receiveTimeMSec.Value.ToString();
                    else
                        result = String.Empty;
                    break;
                case "timingredirect": result = _redirectTimeMSec != null ? _redirectTimeMSec.Value.ToString() : String.Empty; break;
                case "timingsend":
                    if (_sendTimeMSec != null && (0 < _sendTimeMSec.Value || !HasErrorDnsConnectSsl))
                        result = _sendTimeMSec.Value.ToString();
                    else
                        result = String.Empty;
                    break;
                case "timingssl": result = _sslTimeMSec != null ? _sslTimeMSec.Value.ToString() : String.Empty; break;
                case "timingwait":
                    if (_waitTimeMSec != null && (0 < _waitTimeMSec.Value || !HasErrorDnsConnectSslNoResponse))
                        result = _waitTimeMSec.Value.ToString();
                    else
                        result = String.Empty;
                    break;
                case "timingwire": result = _wireTimeMSec != null ? _wireTimeMSec.Value.ToString() : String.Empty; break;
                // The base class gets the lowered keyword and sets the result itself.
                default: base.HandleMacros(keyword, parameters, out result); break;

            }

            // True only when some case, here or in the base, produced a result.
            return result != null;
        }



        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            // The base header cells are appended first.
            HtmlWriter htmlWriter = new HtmlWriter();
            htmlWriter.Append(base.GetMonitorHeaderAdditional(format));
            // These columns must match the cells of GetMonitorContentAdditional in count and
            // order.
            htmlWriter
                .Th("DNS<br/>Time")
                .Th("Connect<br/>Time")
                .Th("SSL<br/>Time")
                .Th("Send<br/>Time")
                .Th("Wait<br/>Time")
                .Th("Receive<br/>Time")
                .Th("Redirect<br/>Time")
                .Th("Page-Elements-Load<br/>Time")
                .Th("Header<br/>Bytes")
                .Th("Content<br/>Bytes")
                .Th("Content<br/>Bytes<br/>Actual")
                .Th("Count<br/>Connections")
                .Th("Count<br/>Hosts")
                .Th("Count<br/>Items")
                .Th("Count<br/>Item-Errors")
                .Th("Count<br/>Redirects")
                .Th("Content-Zones")
                .Th("Host-Collections")
                .Th("Wire<br/>Time")
                .Th("Client<br/>Time")
                .Th("Impact<br/>Time<br/>Self-Zone")
                .Th("Impact<br/>Time<br/>3rd-Partu-Zone")
                .Th("Count<br/>Response-Bytes<br/>Self-Zone")
                .Th("Return<br/>Code");
            return htmlWriter.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            // Uses the derived values, so version 1 rows show the computed content load time and
            // older rows show content bytes as actual.
            int? pageElementsLoadTimeMSec = PageElementsLoadTimeMSec;
            // CountBytesActual includes header bytes, so this column shows header plus actual
            // content bytes.
            int? contentBytesActual = CountBytesActual;
            // The base content cells come first, as in the header.
            htmlWriter.Append(base.GetMonitorContentAdditional(format));
            // Columns must stay in the same order as GetMonitorHeaderAdditional.
            htmlWriter
                .Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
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
                .Td(_contentZoneDictionary != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneDictionary) : (_countContentZones != null ? _countContentZones.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;"))
                .Td(_hostCollectionDictionary != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionDictionary) : (_countHostCollections != null ? _countHostCollections.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;"))
                .Td(_wireTimeMSec.HasValue ? _wireTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_clientTimeMSec.HasValue ? _clientTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_impactTimeMSecSelfZone.HasValue ? _impactTimeMSecSelfZone.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_impactTimeMSecThirdPartyZone.HasValue ? _impactTimeMSecThirdPartyZone.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_countResponseBytesSelfZone.HasValue ? _countResponseBytesSelfZone.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(0 < ReturnCode ? $"{ReturnCode}" : null);
            // Returns the row cells as a string.
            return htmlWriter.ToString();
        }
    }
}
