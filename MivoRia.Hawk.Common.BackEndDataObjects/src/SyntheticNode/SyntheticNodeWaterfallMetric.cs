/*
 * Holds one synthetic test request's waterfall data (phase timings, sizes, error code, flags,
 * cookies, custom data elements and IP address) and exposes it both as stored members and as
 * derived views. Each serialized member carries a CPMember index that matches its ByteKey constant
 * and a short JsonKey, and most also carry a DataMember name. The _metricRedirect field links this
 * metric to another metric of the same type. Properties ending in Full or Any walk that chain
 * recursively, summing timings and counts or picking the first or highest-priority value. Nonzero
 * codes read through ErrorCode pass through GetErrorCodeWithLookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract(57)]
    [DataContract]
    public partial class SyntheticNodeWaterfallMetric
        : BaseWaterfallMetric,
          IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, IReportAggregationData,
          IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData, IHasInternetServices
    {
        #region Constants

        /// <summary>
        /// 10
        /// </summary>
        public const byte CurrentVersionValueFull = StackMapVersion;

        /// <summary>
        /// 10
        /// </summary>
        public const byte StackMapVersion = VersionJsonArrayDeprecation;

        /// <summary>
        /// 10
        /// </summary>
        public const byte VersionJsonArrayDeprecation = 10;

        public const string ClassName = "SyntheticNodeWaterfallMetric";
        /// <summary>
        /// Each key is the class name, a dot and the member name, for example
        /// "SyntheticNodeWaterfallMetric.ContentType". The BrowserErrorString and ContentType
        /// setters pass their key to ConfigParameter.SetMember.
        /// </summary>
        public const string RandomizeVersionFullKey = ClassName + ".Version";
        public const string RandomizeAssociatedContentZoneIdKey = ClassName + ".AssociatedContentZoneId";
        public const string RandomizeBlockedTimeMSecKey = ClassName + ".BlockedTimeMSec";
        public const string RandomizeBrowserErrorStringKey = ClassName + ".BrowserErrorString";
        public const string RandomizeConnectionIndexKey = ClassName + ".ConnectionIndex";
        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTimeMSec";
        public const string RandomizeContentTypeKey = ClassName + ".ContentType";
        public const string RandomizeContentBytesKey = ClassName + ".ContentBytes";
        public const string RandomizeContentBytesDecompressedKey = ClassName + ".ContentBytesDecompressed";
        public const string RandomizeCountAssociatedContentZoneIdsKey = ClassName + ".CountAssociatedContentZoneIds";
        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeErrorCodeHttpsKey = ClassName + ".ErrorCodeHttps";
        public const string RandomizeFlagsKey = ClassName + ".Flags";
        public const string RandomizeHasCookiesKey = ClassName + ".HasCookies";
        public const string RandomizeHasCustomDataElementsKey = ClassName + ".HasCustomDataElements";
        public const string RandomizeHasInitiatorKey = ClassName + ".HasInitiator";
        public const string RandomizeHasInternetServicesKey = ClassName + ".HasInternetServices";
        public const string RandomizeHasParentKey = ClassName + ".HasParent";
        public const string RandomizeHasStackMapServicesKey = ClassName + ".HasStackMapServices";
        public const string RandomizeHeaderBytesKey = ClassName + ".HeaderBytes";
        public const string RandomizeHttpRequestHeadersKey = ClassName + ".HttpRequestHeaders";
        public const string RandomizeInternetServicesCountKey = ClassName + ".InternetServicesCount";
        public const string RandomizeIpAddressKey = ClassName + ".IpAddress";
        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";
        public const string RandomizeReturnCodeKey = ClassName + ".ReturnCode";
        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTimeMSec";
        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTimeMSec";
        public const string RandomizeStackMapServicesCountKey = ClassName + ".StackMapServicesCount";
        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTimeMSec";
        public const string RandomizeWaterfallIndexKey = ClassName + ".WaterfallIndex";
        public const string RandomizeWaterfallIndexInitiatorKey = ClassName + ".WaterfallIndexInitiator";
        public const string RandomizeWaterfallIndexParentKey = ClassName + ".WaterfallIndexParent";
        public const string RandomizeInternetServiceIdKey = ClassName + ".InternetServiceId";

        /// <summary>
        /// Sentinel for "no parent index". HasParentWaterfallIndex compares against it, so a real
        /// parent can never use index 65535.
        /// </summary>
        public const ushort UnassignedWaterfallIndexParent = ushort.MaxValue;

        /// <summary>
        /// Upper bound on associated content zone ids. CountAssociatedContentZoneIds casts the list
        /// count to a byte.
        /// </summary>
        public const int MaxAssociatedContentZoneIds = 3;

        private const int JsonSizeV1 = 24;
        private const int JsonSizeV2 = 25;
        private const int JsonSizeV3 = 25;
        private const int JsonSizeV4 = 26;
        private const int JsonSizeV5 = 27;
        private const int JsonSizeV6 = 28;
        private const int JsonSizeV7 = 29;
        private const int JsonSizeV8 = 30;
        private const int JsonSizeV9 = 30;

        /// <summary>
        /// Short keys referenced by the CPMember JsonKey arguments below. Renaming one changes the
        /// serialized key for that member.
        /// </summary>
        private const string JsonKeyVersionFull = "V";
        private const string JsonKeyBlockedTimeMSec = "BT";
        private const string JsonKeyBrowserErrorString = "BES";
        private const string JsonKeyConnectionIndex = "CI";
        private const string JsonKeyConnectTimeMSec = "CT";
        private const string JsonKeyContentBytes = "CB";
        private const string JsonKeyContentBytesDecompressed = "CBD";
        private const string JsonKeyContentType = "CTT";
        private const string JsonKeyCookieDictionary = "CD";
        private const string JsonKeyCookieDictionaryRequest = "CDR";
        private const string JsonKeyCustomDataElements = "CDE";
        private const string JsonKeyDnsTimeMSec = "DT";
        private const string JsonKeyErrorCode = "EC";
        private const string JsonKeyFlags = "F";
        private const string JsonKeyHeaderBytes = "HB";
        private const string JsonKeyHttpMethod = "HM";
        private const string JsonKeyHttpRequestHeaders = "HRH";
        private const string JsonKeyIpAddress = "IP";
        private const string JsonKeyInternetServiceId = "IS";
        private const string JsonKeyInternetServicesUsed = "ISU";
        private const string JsonKeyListAssociatedContentZoneIds = "LZ";
        private const string JsonKeyMetricRedirect = "MR";
        private const string JsonKeyReceiveTimeMSec = "RT";
        private const string JsonKeyRedirectLevel = "RL";
        private const string JsonKeyReturnCode = "RC";
        private const string JsonKeySendTimeMSec = "ST";
        private const string JsonKeyStackMapServicesUsed = "SMSU";
        private const string JsonKeySslTimeMSec = "SSLT";
        private const string JsonKeyWaitTimeMSec = "WT";
        private const string JsonKeyWaterfallIndex = "WI";
        private const string JsonKeyWaterfallIndexInitiator = "WII";
        private const string JsonKeyWaterfallIndexParent = "WP";

        /// <summary>
        /// Byte tags for the same members. For every CPMember shown, the index equals the matching
        /// tag here (Address 16, BrowserErrorString 28, Flags 12). The leading zeros are plain
        /// decimal in C#, so 08 and 09 are valid values.
        /// </summary>
        private const byte ByteKeyVersionFull = 00;
        private const byte ByteKeyBlockedTimeMSec = 01;
        private const byte ByteKeyConnectionIndex = 02;
        private const byte ByteKeyConnectTimeMSec = 03;
        private const byte ByteKeyContentBytes = 04;
        private const byte ByteKeyContentBytesDecompressed = 05;
        private const byte ByteKeyContentType = 06;
        private const byte ByteKeyCookieDictionary = 07;
        private const byte ByteKeyCookieDictionaryRequest = 08;
        private const byte ByteKeyCustomDataElements = 09;
        private const byte ByteKeyDnsTimeMSec = 10;
        private const byte ByteKeyErrorCode = 11;
        private const byte ByteKeyFlags = 12;
        private const byte ByteKeyHeaderBytes = 13;
        private const byte ByteKeyHttpMethod = 14;
        private const byte ByteKeyHttpRequestHeaders = 15;
        private const byte ByteKeyIpAddress = 16;
        private const byte ByteKeyListAssociatedContentZoneIds = 17;
        private const byte ByteKeyMetricRedirect = 18;
        private const byte ByteKeyReceiveTimeMSec = 19;
        private const byte ByteKeyRedirectLevel = 20;
        private const byte ByteKeyReturnCode = 21;
        private const byte ByteKeySendTimeMSec = 22;
        private const byte ByteKeySslTimeMSec = 23;
        private const byte ByteKeyWaitTimeMSec = 24;
        private const byte ByteKeyWaterfallIndex = 25;
        private const byte ByteKeyWaterfallIndexInitiator = 26;
        private const byte ByteKeyWaterfallIndexParent = 27;
        private const byte ByteKeyBrowserErrorString = 28;
        private const byte ByteKeyInternetServiceId = 29;
        private const byte ByteKeyInternetServicesUsed = 30;
        private const byte ByteKeyStackMapServicesUsed = 31;

        /// <summary>
        /// Length caps passed as both the CPMember Max and the SetMember maximum, so serialization
        /// metadata and setter agree.
        /// </summary>
        private const int BrowserErrorStringMaxLength = 64;
        private const int ContentTypeMaxLength = 64;
        private const int HttpRequestHeadersMaxLength = 16384;

        #endregion

        #region Fields

        /// <summary>
        /// Backing fields. Only part of them is reached by the properties in view; the rest serve
        /// members elsewhere in the class.
        /// </summary>
        private WinHttpMethod _httpMethod;
        private AvailableSyntheticNodeTagWaterfallMetricFlags _flags;
        private byte _redirectLevel;
        private int _blockedTimeMSec;
        private int _connectTimeMSec;
        private int _contentBytes;
        private int _contentBytesDecompressed;
        private int _dnsTimeMSec;
        private int _receiveTimeMSec;
        private int _sendTimeMSec;
        private int _sslTimeMSec;
        private int _waitTimeMSec;
        private IPAddress _ipAddress;
        private short _connectionIndex;
        private short _headerBytes;
        private string _browserErrorString;
        private string _httpRequestHeaders;
        private string _contentType;
        private ushort _errorCode;
        private ushort _returnCode;
        private ushort _waterfallIndex;
        /// <summary>
        /// Null when no initiator index has been recorded, unlike the parent index, which uses a
        /// sentinel value instead.
        /// </summary>
        private ushort? _waterfallIndexInitiator;
        private SyntheticNodeCookieDictionary _cookieDictionary;
        private SyntheticNodeCookieDictionaryFlyweight _cookieDictionaryRequest;
        /// <summary>
        /// Link to a further metric of this type. Every Full and Any property recurses through it
        /// until a metric with a null link is reached.
        /// </summary>
        private SyntheticNodeWaterfallMetric _metricRedirect;
        private SyntheticNodeCustomTestDataElementContainer _customDataElements;
        private UrlCompact _parentUrl;
        private List<int> _listAssociatedContentZoneIds;
        private HashSet<short> _setInternetServicesUsed;
        private AvailableTagType? _tagType;
        private bool _hasSetKeepAliveFlag;
        private byte[] _httpResponseContentBinary;
        private byte[] _postData;
        private int? _chromeEntryIndex;
        private int _contentBytesExpected;
        /// <summary>
        /// Read by ErrorCodeNullableFullCheck to decide whether a cancelled error should be
        /// reported.
        /// </summary>
        private PrimaryBaseSyntheticNodeTestResultsData _resultsData;
        private Results _results;
        private string _httpResponseContent;
        private string _httpResponseHeaders;
        private string _initiatorUrl;
        private string _nameFull;
        private string _referrer;
        private SyntheticNodeWaterfallMetric _metricInitiator;
        private SyntheticNodeWaterfallMetric _metricParent;
        private SyntheticNodeWaterfallMetric _metricRedirectPrevious;
        private Uri _nameUri;
        private UrlCompact _domain;
        private uint _requestId;

        #endregion

        #region "WaterfallMetric Properties"

        /* Address Properties */

        [CPMember(16, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyIpAddress)]
        public IPAddress Address { get => this._ipAddress; set => this._ipAddress = value; }

        /// <summary>
        /// Derived from Address on each read, so it is null when no address is set.
        /// </summary>
        [DataMember]
        public byte[] AddressBytes { get => Address?.GetAddressBytes(); set { } }

        [DataMember(Name = "IpAddress")]
        public string AddressString
        {
            // Serialized as text under the name "IpAddress". Reading goes through
            // IPAddress.ToString.
            get => this._ipAddress is null ? null : this._ipAddress.ToString();
            set
            {
                if (!(value is null))
                {
                    // IPAddress.TryParse writes null into the field when parsing fails, so an
                    // unparsable string clears the address instead of keeping the old one.
                    IPAddress.TryParse(value, out this._ipAddress);
                }
                else
                {
                    this._ipAddress = null;
                }
            }
        }

        /* BlockedTimeMSec Properties */
        [CPMember(1, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyBlockedTimeMSec)]
        [DataMember(Name = "Blocked")]
        public int BlockedTimeMSec { get => this._blockedTimeMSec; set => this._blockedTimeMSec = value; }

        /// <summary>
        /// The raw millisecond value is run through GetNormalizedMSec. The NormalizedFull variants
        /// below build on these normalized values, not on raw ones.
        /// </summary>
        public int BlockedTimeMSecNormalized => GetNormalizedMSec(this._blockedTimeMSec);

        /// <summary>
        /// Adds the full normalized value of the redirect chain. With normalized values 10 here, 20
        /// on the redirect and 5 on its redirect, the result is 35.
        /// </summary>
        public int BlockedTimeMSecNormalizedFull => BlockedTimeMSecNormalized + (this._metricRedirect == null ? 0 : this._metricRedirect.BlockedTimeMSecNormalizedFull);

        /* BrowserErrorString Properties */

        [CPMember(28, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyBrowserErrorString, Max = SyntheticNodeWaterfallMetric.BrowserErrorStringMaxLength)]
        [DataMember(Name = "BrowserErrorString")]
        public string BrowserErrorString
        {
            get => this._browserErrorString;
            set
            {
                // Strings over BrowserErrorStringMaxLength (64) are truncated per the
                // TruncateIfLongerThanMax option instead of being handled another way by
                // SetMember.
                var paramOptions = ConfigParameter.SetMemberOptions.TruncateIfLongerThanMax;

                ConfigParameter.SetMember(ref this._browserErrorString,
                    value,
                    BrowserErrorStringMaxLength,
                    RandomizeBrowserErrorStringKey,
                    paramOptions);
            }
        }

        /// <summary>
        /// Returns the first non-null error string found walking from this metric down the redirect
        /// chain. An empty string counts as found and stops the walk.
        /// </summary>
        public string BrowserErrorStringAny => this._browserErrorString ?? this._metricRedirect?.BrowserErrorStringAny;

        /* ConnectTimeMSec Properties */

        [CPMember(3, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyConnectTimeMSec)]
        [DataMember(Name = "Connect")]
        public int ConnectTimeMSec { get => this._connectTimeMSec; set => this._connectTimeMSec = value; }

        public int ConnectTimeMSecNormalized => GetNormalizedMSec(this._connectTimeMSec);

        /// <summary>
        /// Recursive chain sum, built the same way as BlockedTimeMSecNormalizedFull.
        /// </summary>
        public int ConnectTimeMSecNormalizedFull => ConnectTimeMSecNormalized + (this._metricRedirect == null ? 0 : this._metricRedirect.ConnectTimeMSecNormalizedFull);

        /* ContentType Properties */

        [CPMember(6, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyContentType, Max = SyntheticNodeWaterfallMetric.ContentTypeMaxLength)]
        [DataMember(Name = "ContentType")]
        public string ContentType
        {
            get => this._contentType;
            set
            {
                // An empty content type is stored as null per TreatEmptyStringAsNull. The same
                // 64-character cap applies as for the browser error string, but without the
                // truncate option.
                var paramOptions =
                    ConfigParameter.SetMemberOptions.TreatEmptyStringAsNull;

                ConfigParameter.SetMember(ref this._contentType, value, ContentTypeMaxLength,
                    RandomizeContentTypeKey,
                    paramOptions);
            }
        }

        /* ContentBytes Properties */

        [CPMember(4, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyContentBytes, Min = 0)]
        [DataMember(Name = "Filesize")]
        public int ContentBytes
        {
            get => this._contentBytes;
            // Zero and negative inputs are stored as 0, so the field never holds a negative size.
            // For example, -5 becomes 0 and 1200 stays 1200.
            set => this._contentBytes = 0 < value && value <= int.MaxValue ? value : 0;
        }

        /// <summary>
        /// Reports 0 when HasResponseContentStopped is set, even though the recorded size stays in
        /// the field.
        /// </summary>
        public int ContentBytesActual => this.HasResponseContentStopped ? 0 : this._contentBytes;

        /* ContentBytesDecompressed Properties */

        [CPMember(5, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyContentBytesDecompressed, Min = 0)]
        [DataMember]
        public int ContentBytesDecompressed
        {
            get => this._contentBytesDecompressed;
            // Same clamping rule as ContentBytes: anything not positive becomes 0.
            set => this._contentBytesDecompressed = 0 < value && value <= int.MaxValue ? value : 0;
        }

        [IgnoreDataMember]
        public int ContentBytesExpected { get => this._contentBytesExpected; set => this._contentBytesExpected = 0 < value && value <= int.MaxValue ? value : 0; }

        /// <summary>
        /// Zero when no response cookie dictionary is attached. CookieBytesRequest does the same
        /// for the request side.
        /// </summary>
        public int CookieBytes => this._cookieDictionary?.CountBytes ?? 0;

        public int CookieBytesRequest => this._cookieDictionaryRequest?.CountBytes ?? 0;

        /* CookieDictionary Properties */

        [CPMember(7, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyCookieDictionary)]
        [DataMember]
        public SyntheticNodeCookieDictionary CookieDictionary { get => this._cookieDictionary; set => this._cookieDictionary = value; }

        /* CookieDictionaryRequest Properties */

        [CPMember(8, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyCookieDictionaryRequest)]
        [DataMember]
        public SyntheticNodeCookieDictionaryFlyweight CookieDictionaryRequest { get => this._cookieDictionaryRequest; set => this._cookieDictionaryRequest = value; }

        /* AssociatedContentZoneIds Properties */
        public byte CountAssociatedContentZoneIds => (byte)(this._listAssociatedContentZoneIds == null ? 0 : this._listAssociatedContentZoneIds.Count);

        /// <summary>
        /// The cookie count is cast to byte, so counts above 255 wrap.
        /// </summary>
        public byte CountCookies => (byte)(this._cookieDictionary?.CountCookies ?? 0);

        public byte CountCookiesRequest => (byte)(this._cookieDictionaryRequest?.CountCookies ?? 0);

        /// <summary>
        /// Counts one per link in the redirect chain, plus one at the end of the chain if that last
        /// metric reports IsRedirect.
        /// </summary>
        public byte CountRedirectUrls
        {
            get
            {
                // Example: this metric links to A, A links to B, and B has no link but IsRedirect
                // is true. B gives 1, A gives 2, and this gives 3. If B's IsRedirect were false,
                // the result would be 2.
                byte result = 0;

                if (this._metricRedirect != null)
                {
                    result = (byte)(1 + this._metricRedirect.CountRedirectUrls);
                }
                else if (IsRedirect)
                {
                    result = 1;
                }

                return result;
            }
        }

        public int CountCustomDataElementDimensions => this._customDataElements?.CountDimensions ?? 0;

        /// <summary>
        /// Recursive sums across the redirect chain for dimension counts, metric counts and total
        /// counts, each built the same way.
        /// </summary>
        public int CountCustomDataElementDimensionsFull => CountCustomDataElementDimensions + (this._metricRedirect == null ? 0 : this._metricRedirect.CountCustomDataElementDimensionsFull);

        public int CountCustomDataElementMetrics => this._customDataElements?.CountMetrics ?? 0;

        public int CountCustomDataElementMetricsFull => CountCustomDataElementMetrics + (this._metricRedirect == null ? 0 : this._metricRedirect.CountCustomDataElementMetricsFull);

        public int CountCustomDataElements => this._customDataElements?.Count ?? 0;

        /* CustomDataElements Properties */
        public int CountCustomDataElementsFull => CountCustomDataElements + (this._metricRedirect == null ? 0 : this._metricRedirect.CountCustomDataElementsFull);

        [CPMember(9, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyCustomDataElements)]
        [DataMember]
        public SyntheticNodeCustomTestDataElementContainer CustomDataElements { get => this._customDataElements; set => this._customDataElements = value; }

        /// <summary>
        /// Builds a fresh merged container on each read and never returns the stored instance, so
        /// callers can change the result without touching this metric.
        /// </summary>
        public SyntheticNodeCustomTestDataElementContainer CustomDataElementsFull
        {
            get
            {
                // The own container is copied first so that the merges below go into the copy and
                // not into this metric's data.
                SyntheticNodeCustomTestDataElementContainer result =
                    this._customDataElements == null
                        ? null
                        : new SyntheticNodeCustomTestDataElementContainer(
                        this._customDataElements);

                // Each redirect down the chain contributes its elements. The first non-null
                // container seeds result if this metric had none, and later ones are merged with
                // false as the second argument. The result is null only when no metric in the
                // chain has elements.
                for (SyntheticNodeWaterfallMetric redirect = this._metricRedirect; redirect != null;
                     redirect = redirect._metricRedirect)
                {
                    if (redirect._customDataElements != null)
                    {
                        if (result == null)
                        {
                            result = new SyntheticNodeCustomTestDataElementContainer(redirect._customDataElements);
                        }
                        else
                        {
                            result.Merge(redirect._customDataElements, false);
                        }
                    }
                }

                return result;
            }
        }

        /* DnsTimeMSec Properties */

        [CPMember(10, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyDnsTimeMSec)]
        [DataMember(Name = "DNS")]
        public int DnsTimeMSec { get => this._dnsTimeMSec; set => this._dnsTimeMSec = value; }

        /// <summary>
        /// Recursive chain sum, built the same way as BlockedTimeMSecNormalizedFull.
        /// </summary>
        public int DnsTimeMSecNormalized => GetNormalizedMSec(this._dnsTimeMSec);

        public int DnsTimeMSecNormalizedFull => DnsTimeMSecNormalized + (this._metricRedirect == null ? 0 : this._metricRedirect.DnsTimeMSecNormalizedFull);

        /* ErrorCode Properties */

        [CPMember(11, JsonKey = SyntheticNodeWaterfallMetric.JsonKeyErrorCode,
            TypeOverride = typeof(WinHttpErrorCode))]
        [DataMember]
        public ushort ErrorCode
        {
            get
            {
                // Zero means no error and is returned unchanged. Only nonzero stored codes go
                // through GetErrorCodeWithLookup with false as its first argument.
                ushort result = this._errorCode;

                if (result > 0)
                {
                    result = GetErrorCodeWithLookup(false, result);
                }

                return result;
            }
            // The setter stores the raw code. The lookup is applied only on read, so serialization
            // through this getter emits the looked-up value.
            set => this._errorCode = value;
        }

        public ushort ErrorCodeAny
        {
            get
            {
                // Starts from this metric's looked-up code and switches to the chain's code only
                // when that code is nonzero and its cancel-aware error type outranks this metric's
                // own type per IsRedirectErrorTypeHigherPriorityThanParentErrorType. On equal
                // priority this metric's code is kept, unless that helper decides otherwise.
                ushort result = ErrorCode;
                if (this._metricRedirect != null)
                {
                    ushort redirectErrorCodeAny = this._metricRedirect.ErrorCodeAny;
                    if (0 < redirectErrorCodeAny)
                    {
                        AvailableSyntheticErrorType errorType = ErrorTypeWithCancel,
                            redirectErrorTypeAny = this._metricRedirect.ErrorTypeWithCancelAny;

                        if (IsRedirectErrorTypeHigherPriorityThanParentErrorType(errorType, redirectErrorTypeAny))
                        {
                            result = redirectErrorCodeAny;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Same selection as ErrorCodeAny, but on raw stored codes and on ErrorType and
        /// ErrorTypeAny without cancel handling, so cancelled requests can rank differently here
        /// than in ErrorCodeAny.
        /// </summary>
        private ushort ErrorCodeAnyWithoutLookup
        {
            get
            {
                ushort result = this._errorCode;

                if (this._metricRedirect != null)
                {
                    ushort redirectErrorCodeAny = this._metricRedirect.ErrorCodeAnyWithoutLookup;

                    if (0 < redirectErrorCodeAny)
                    {
                        AvailableSyntheticErrorType errorType = ErrorType,
                            redirectErrorTypeAny = this._metricRedirect.ErrorTypeAny;

                        if (IsRedirectErrorTypeHigherPriorityThanParentErrorType(errorType, redirectErrorTypeAny))
                        {
                            result = redirectErrorCodeAny;
                        }
                    }
                }

                return result;
            }
        }

        public int? ErrorCodeNullable
        {
            get
            {
                // The field is unsigned, so this test is true only for 0. That case gives null,
                // and any other code is returned through the ErrorCode lookup.
                if (0 >= this._errorCode)
                {
                    return null;
                }

                return ErrorCode;
            }
        }

        public int? ErrorCodeNullableFullCheck
        {
            get
            {
                // Stays null for a zero code. Nonzero codes start out raw and receive the lookup
                // at the end only if they survive the cancel check.
                int? result = null;

                if (0 < this._errorCode)
                {
                    result = this._errorCode;

                    // A cancelled error on a request that is not a child request is dropped when
                    // the results data is not single-object data at all, or when it holds more
                    // items than the first request plus its redirects, or when it is emulated data
                    // with a NextStep. Example: CountItems 3 and CountRedirects 1 give 2 > 1, so
                    // the code is dropped. CountItems 2 and CountRedirects 1 give 1 > 1, so it is
                    // kept unless NextStep is set.
                    if (IsErrorCancelled(this) && !IsChildRequest)
                    {
                        {
                            SyntheticNodeSingleObjectTestResultsData
                                singleObjectTestResultsData = this._resultsData as SyntheticNodeSingleObjectTestResultsData;

                            if (singleObjectTestResultsData != null)
                            {
                                SyntheticNodeEmulatedTestResultsData emulatedTestResultsData = singleObjectTestResultsData as SyntheticNodeEmulatedTestResultsData;

                                if (
                                    singleObjectTestResultsData.CountItems - 1 > singleObjectTestResultsData.CountRedirects
                                    ||
                                    (emulatedTestResultsData != null
                                     && emulatedTestResultsData.NextStep != null))
                                {
                                    result = null;
                                }
                            }
                            else
                            {
                                result = null;
                            }
                        }
                    }

                    if (result != null)
                    {
                        result = GetErrorCodeWithLookup(false, (ushort)result.Value);
                    }
                }
                return result;
            }
        }

        public string ErrorString
        {
            get
            {
                // The category is the first true check in the fixed order dns, conn, ssl, wait,
                // resp, timeout, system_limit, page_content, transaction, so a metric matching
                // several reports only the earliest. It shows the raw stored code, not the
                // looked-up one. Example: "dns (code=42; browser_error=x)", and without a browser
                // error string the suffix after the code is omitted.
                return IsError
                    ? string.Format(CultureInfo.InvariantCulture,
                        "{0} (code={1}{2})",
                        IsDnsError ? "dns" : IsConnectionError ? "conn" : IsSslError ? "ssl" : IsNoResponseError ? "wait" : IsResponseError ? "resp" : IsTimeoutError ? "timeout" : IsObjectContentSystemError ? "system_limit" : IsPageContentError ? "page_content" : IsTransactionError ? "transaction" : "other",
                        this._errorCode,
                        string.IsNullOrEmpty(this._browserErrorString) ? string.Empty : "; browser_error=" + this._browserErrorString)
                    : null;
            }
        }

        /// <summary>
        /// ErrorType ignores cancellation and ErrorTypeWithCancel takes it into account, through
        /// the flag passed to GetErrorType.
        /// </summary>
        public AvailableSyntheticErrorType ErrorType => GetErrorType(false);

        public AvailableSyntheticErrorType ErrorTypeAny
        {
            get
            {
                // Keeps this metric's type unless the recursively computed chain type outranks it,
                // so the deepest higher-priority type wins as the recursion unwinds.
                AvailableSyntheticErrorType result = ErrorType;
                if (this._metricRedirect != null)
                {
                    AvailableSyntheticErrorType redirectErrorTypeAny = this._metricRedirect.ErrorTypeAny;

                    if (IsRedirectErrorTypeHigherPriorityThanParentErrorType(result, redirectErrorTypeAny))
                    {
                        result = redirectErrorTypeAny;
                    }
                }

                return result;
            }
        }

        public AvailableSyntheticErrorType ErrorTypeWithCancel => GetErrorType(true);

        public AvailableSyntheticErrorType ErrorTypeWithCancelAny
        {
            get
            {
                // Cancel-aware counterpart of ErrorTypeAny, using the same priority rule at each
                // level.
                AvailableSyntheticErrorType result = ErrorTypeWithCancel;
                if (this._metricRedirect != null)
                {
                    AvailableSyntheticErrorType redirectErrorTypeAnyWithCancel =
                        this._metricRedirect.ErrorTypeWithCancelAny;

                    if (IsRedirectErrorTypeHigherPriorityThanParentErrorType(result,
                        redirectErrorTypeAnyWithCancel))
                    {
                        result = redirectErrorTypeAnyWithCancel;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Combines the DNS, connect, SSL and send phases through GetDenormalizedSumMSec, leaving
        /// out wait time.
        /// </summary>
        public int FirstByteTimeMinusWaitTimeMSec =>
            GetDenormalizedSumMSec(this.DnsTimeMSec, this.ConnectTimeMSec, this.SslTimeMSec, this.SendTimeMSec);

        public int FirstByteTimeMinusWaitTimeMSecNormalized =>
            GetNormalizedMSec(FirstByteTimeMinusWaitTimeMSec);

        /// <summary>
        /// Sums the four phases' chain-wide normalized totals one by one, instead of normalizing
        /// one summed value as FirstByteTimeMinusWaitTimeMSecNormalized does, so the two can
        /// differ.
        /// </summary>
        public int FirstByteTimeMinusWaitTimeMSecNormalizedFull => DnsTimeMSecNormalizedFull
                + ConnectTimeMSecNormalizedFull
                + SslTimeMSecNormalizedFull
                + SendTimeMSecNormalizedFull;

        /* Flags Properties */
        [DataMember]
        public AvailableSyntheticNodeTagWaterfallMetricFlags Flags
        {
            get => this._flags;
            set
            {
                // Each assignment through this property also calls AdjustErrorCode after storing
                // the new flags. The data-contract path uses this setter.
                this._flags = value;
                AdjustErrorCode();
            }
        }

        /// <summary>
        /// The CPMember path writes the same field but skips AdjustErrorCode, and so does each
        /// single-flag setter below.
        /// </summary>
        [CPMember(12, JsonKey = JsonKeyFlags, Name = nameof(Flags))]
        public AvailableSyntheticNodeTagWaterfallMetricFlags FlagsForSerialization { get => this._flags; set => this._flags = value; }

        public bool HasCapturedHeaders
        {
            // Reads and writes a single bit of _flags through IsFlagSet and ChangeFlags, leaving
            // the other flags untouched.
            get => this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.CapturedHeaders);
            set => this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.CapturedHeaders, value);
        }

        /// <summary>
        /// True if this metric or any metric down the redirect chain captured headers. The content
        /// variant below works the same way.
        /// </summary>
        public bool HasCapturedHeadersAny => HasCapturedHeaders || (this._metricRedirect != null && this._metricRedirect.HasCapturedHeadersAny);

        public bool HasCapturedResponseContent
        {
            get => this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.CapturedContent);
            set => this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.CapturedContent, value);
        }

        public bool HasCapturedResponseContentAny => HasCapturedResponseContent || (this._metricRedirect != null && this._metricRedirect.HasCapturedResponseContentAny);

        public bool HasCookieCollections
        {
            get
            {
                // True as soon as the response dictionary, then the request dictionary, then the
                // chain recursively has at least one dictionary cookie. A dictionary that is
                // present but empty does not count.
                bool result = this._cookieDictionary != null;
                if (result)
                {
                    result = 0 < this._cookieDictionary.CountDictionaryCookies;
                }

                if (!result)
                {
                    result = this._cookieDictionaryRequest != null;
                    if (result)
                    {
                        result = 0 < this._cookieDictionaryRequest.CountDictionaryCookies;
                    }
                }

                if (!result && this._metricRedirect != null)
                {
                    result = this._metricRedirect.HasCookieCollections;
                }

                return result;
            }
        }

        /// <summary>
        /// Compares against the sentinel ushort.MaxValue, so index 0 still counts as an assigned
        /// parent.
        /// </summary>
        public bool HasParentWaterfallIndex => UnassignedWaterfallIndexParent != this._waterfallIndexParent;

        /// <summary>
        /// True only for a direct link. It does not look further down the chain.
        /// </summary>
        public bool HasRedirectMetric => this._metricRedirect != null;

        public bool HasRedirectNeedsConfirmation
        {
            // Same single-bit pattern as HasCapturedHeaders, applied to the
            // RedirectNeedsConfirmation flag.
            get => this._flags.IsFlagSet(AvailableSyntheticNodeTagWaterfallMetricFlags.RedirectNeedsConfirmation);
            set => this._flags = this._flags.ChangeFlags(AvailableSyntheticNodeTagWaterfallMetricFlags.RedirectNeedsConfirmation, value);
        }

        #endregion
    }
}
