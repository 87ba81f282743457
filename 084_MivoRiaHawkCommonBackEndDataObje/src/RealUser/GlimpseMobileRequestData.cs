/*
 * Holds one timed network request reported by a mobile app and moves it between a versioned binary
 * record, a JSON dictionary, an HTML monitor table and the report aggregation pipeline. The URL
 * and screen name setters reduce the text to a prepared form plus a hash. Because of that, Version
 * and the flag byte must be set before text is assigned or written. Binary Write and Read walk the
 * same field order and add later fields only above version thresholds 1, 2 and 3. A JSON read
 * marks the instance, and Equals then compares text and skips version-bound fields. Dimension,
 * metric and macro lookups fall through to the insight data or the attached mobile record when
 * this type has no answer of its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [DataContract]
    [Serializable]
    public class GlimpseMobileRequestData : BaseVersionedData, ICloneable, IEquatable<GlimpseMobileRequestData>, IInvalidInput, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// Highest layout this type writes. Binary Write and Read add the screen name DJB2 hash and
        /// page group above 1, carrier, network and radio fields above 2, and the connect, DNS,
        /// send and SSL timings above 3, so version 4 carries every field.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Short keys used by the JSON Write and Read below. Write adds a key only when its field
        /// has a meaningful value, so a reader must treat every key as optional.
        /// </summary>
        public const string ParameterConnectTime = "cnt";

        public const string ParameterDnsTime = "dns";

        public const string ParameterErrorCode = "ec";

        public const string ParameterErrorMessage = "em";

        public const string ParameterMobileCarrierCode = "mcc";

        public const string ParameterMobileNetworkCode = "mnc";

        public const string ParameterRadioAccessTechnology = "rad";

        public const string ParameterReceiveTime = "ld";

        public const string ParameterRedirections = "rc";

        public const string ParameterRedirectTime = "rd";

        public const string ParameterResponseContentSize = "dfz";

        public const string ParameterScreenName = "mnm";

        public const string ParameterSendTime = "snd";

        public const string ParameterSslTime = "ssl";

        public const string ParameterTimestamp = "rts";

        public const string ParameterUrl = "rf";

        public const string ParameterWaitTime = "wt";

        public const string ClassName = "GlimpseMobileRequestData";

        /// <summary>
        /// Keys under which callers can override the static defaults below when calling Randomize;
        /// each key string is the same as the name given to its RandomizeParameter.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseMobileRequestData.Version";

        public const string RandomizeBitFlagsKey = "GlimpseMobileRequestData.BitFlags";

        public const string RandomizeConnectTimeMSecKey = "GlimpseMobileRequestData.ConnectTime";

        public const string RandomizeDnsTimeMSecKey = "GlimpseMobileRequestData.DnsTime";

        public const string RandomizeErrorCodeKey = "GlimpseMobileRequestData.ErrorCode";

        public const string RandomizeErrorMessageKey = "GlimpseMobileRequestData.ErrorMessage";

        public const string RandomizeHasErrorCodeKey = "GlimpseMobileRequestData.HasErrorCode";

        public const string RandomizeHasInsightDataKey = "GlimpseMobileRequestData.HasInsightData";

        public const string RandomizeMobileCarrierCodeKey = "GlimpseMobileRequestData.MobileCarrierCode";

        public const string RandomizeMobileNetworkCodeKey = "GlimpseMobileRequestData.MobileNetworkCode";

        public const string RandomizeRadioAccessTechnologyKey = "GlimpseMobileRequestData.RadioAccessTechnology";

        public const string RandomizePageGroupIndexKey = "GlimpseMobileRequestData.PageGroupIndex";

        public const string RandomizeReceiveTimeMSecKey = "GlimpseMobileRequestData.ReceiveTimeMSec";

        public const string RandomizeRedirectionsKey = "GlimpseMobileRequestData.Redirections";

        public const string RandomizeRedirectTimeMSecKey = "GlimpseMobileRequestData.RedirectTime";

        public const string RandomizeResponseContentSizeKey = "GlimpseMobileRequestData.ResponseContentSize";

        public const string RandomizeScreenNameKey = "GlimpseMobileRequestData.ScreenName";

        public const string RandomizeSendTimeMSecKey = "GlimpseMobileRequestData.SendTime";

        public const string RandomizeSslTimeMSecKey = "GlimpseMobileRequestData.SslTime";

        public const string RandomizeTimestampKey = "GlimpseMobileRequestData.Timestamp";

        public const string RandomizeUrlKey = "GlimpseMobileRequestData.Url";

        public const string RandomizeWaitTimeMSecKey = "GlimpseMobileRequestData.WaitTime";

        /// <summary>
        /// Capacity hint for the dictionary built in Write(out JsonObject); it only sizes the first
        /// allocation and does not limit how many keys are added.
        /// </summary>
        private const int JsonDictionaryInitialSize = 29;

        /// <summary>
        /// Default ranges and value lists for Randomize. The version list holds only 4, so
        /// generated records use the current layout unless the parameters passed in replace it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("GlimpseMobileRequestData.Version", new []{4L});
        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter("GlimpseMobileRequestData.BitFlags", 0L, 15L);
        private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.ConnectTime", 1000L, 2000L);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.DnsTime", 1000L, 2000L);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter("GlimpseMobileRequestData.ErrorCode", new []{401L,402L,403L,404L,500L,501L,502L,503L});
        private static readonly RandomizeParameter RandomizeErrorMessage = new EnglishStringRandomizeParameter("GlimpseMobileRequestData.ErrorMessage", RandomizeStringCase.MinimizeCapitalLetters, 16, 32);
        private static readonly RandomizeParameter RandomizeHasErrorCode = new RandomizeParameter("GlimpseMobileRequestData.HasErrorCode", new []{0L,0L,0L,0L,0L,0L,0L,0L,0L,1L});
        private static readonly RandomizeParameter RandomizeHasInsightData = new RandomizeParameter("GlimpseMobileRequestData.HasInsightData", new []{0L,0L,0L,0L,1L});
        private static readonly RandomizeParameter RandomizeMobileCarrierCode = new RandomizeParameter("GlimpseMobileRequestData.MobileCarrierCode", 0L, 1000L);
        private static readonly RandomizeParameter RandomizeMobileNetworkCode = new RandomizeParameter("GlimpseMobileRequestData.MobileNetworkCode", 0L, 1000L);
        private static readonly RandomizeParameter RandomizePageGroupIndex = new RandomizeParameter("GlimpseMobileRequestData.PageGroupIndex", 0L, 10L);
        private static readonly RandomizeParameter RandomizeRadioAccessTechnology = new RandomizeParameter("GlimpseMobileRequestData.RadioAccessTechnology", 0L, 13L);
        private static readonly RandomizeParameter RandomizeRedirections = new RandomizeParameter("GlimpseMobileRequestData.Redirections", new []{0L,0L,0L,0L,0L,0L,1L,1L,2L,3L});
        private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.ReceiveTimeMSec", 1000L, 5000L);
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.RedirectTime", 1000L, 5000L);
        private static readonly RandomizeParameter RandomizeResponseContentSize = new RandomizeParameter("GlimpseMobileRequestData.ResponseContentSize", 1000L, 1000000L);
        private static readonly RandomizeParameter RandomizeScreenName = new EnglishStringRandomizeParameter("GlimpseMobileRequestData.ScreenName", 8, 16);
        private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.SendTime", 1000L, 2000L);
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.SslTime", 500L, 1000L);
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter("GlimpseMobileRequestData.Timestamp", 0L, 100L);
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter("GlimpseMobileRequestData.Url", 8, 16);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter("GlimpseMobileRequestData.WaitTime", 1000L, 5000L);

        /// <summary>
        /// Limit passed to ConfigParameter.SetMember by the ErrorMessage setter.
        /// </summary>
        private const int MaxErrorMessageLength = 128;

        private AvailableRadioAccessTechnologyType _radioAccessTechnology;
        /// <summary>
        /// Holds the Flags bits. It is written to the binary record ahead of the URL and screen
        /// name because Read needs the StoreUrl and StoreScreenName bits to know whether their text
        /// follows.
        /// </summary>
        private byte _bitFlags;
        private byte _pageGroupIndex;
        private byte _redirections;
        /// <summary>
        /// DateTime.MinValue marks a missing timestamp; see IsValidTimestamp.
        /// </summary>
        private DateTime _timestamp;
        /// <summary>
        /// Null when the request has no indicators or tracepoints; the AddInsight methods and the
        /// JSON Read create it on first need.
        /// </summary>
        private GlimpseInsightData _insightData;
        private int? _errorCode;
        private string _errorMessage;
        private string _screenName;
        private string _url;
        private uint _responseContentSize;
        /// <summary>
        /// Screen name hash for records of version 1 or lower. Version 2 and up use
        /// _screenNameHashDJB2 instead, and the ScreenName setter picks one by Version.
        /// </summary>
        private uint _screenNameHashSDBM;
        private ulong _urlHashDJB2;
        private ulong? _screenNameHashDJB2;
        private ushort _mobileCarrierCode;
        private ushort _mobileNetworkCode;
        private ushort? _connectTimeMSec;
        private ushort? _dnsTimeMSec;
        private ushort? _receiveTimeMSec;
        private ushort? _redirectTimeMSec;
        private ushort? _sendTimeMSec;
        private ushort? _sslTimeMSec;
        private ushort? _waitTimeMSec;
        /// <summary>
        /// Set true by the JSON Read and false by the binary Read. Equals uses it to loosen the
        /// comparison, because JSON input carries no version, flag byte or page group.
        /// </summary>
        private bool _readFromJson;
        /// <summary>
        /// Optional attached record whose dimensions and macros are exposed through this object;
        /// Write does not store it and the copy constructor does not copy it.
        /// </summary>
        private GlimpseMobileRecord _mobileRecord;
        /// <summary>
        /// URL as passed to SetUrl before preparation, kept so ApplyInsightSetUrlAdjustments can
        /// prepare it again with site rules; only SetUrl sets it and Clear resets it.
        /// </summary>
        private string _urlOriginal;

        /// <summary>
        /// Maps lowercased macro names to getters. The static constructor builds it once, and every
        /// instance shares it.
        /// </summary>
        internal static Dictionary<string, Func<GlimpseMobileRequestData, string>> DictionaryGetMacroValues { get; private set; }

        [DataMember]
        public byte BitFlags
        {
            get
            {
                return _bitFlags;
            }
            set
            {
                _bitFlags = value;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? ConnectTimeMSec
        {
            get
            {
                return _connectTimeMSec;
            }
            set
            {
                _connectTimeMSec = value;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? DnsTimeMSec
        {
            get
            {
                return _dnsTimeMSec;
            }
            set
            {
                _dnsTimeMSec = value;
            }
        }

        [DataMacro]
        [DataMember]
        public int? ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        [DataMacro]
        [DataMember]
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                // Passes the value, the MaxErrorMessageLength limit and the randomize key to
                // ConfigParameter.SetMember, which writes the field through the ref. The JSON Read
                // and Randomize assign through this setter, not the field.
                ConfigParameter.SetMember(ref _errorMessage, value, MaxErrorMessageLength, RandomizeErrorMessageKey);
            }
        }

        public bool HasError
        {
            get
            {
                // Lifted comparison on the nullable code: null, zero or a negative code give
                // false, and 404 gives true. Binary Write and Read both use this to decide whether
                // an error message follows, so both sides must see the same code.
                return 0 < _errorCode;
            }
        }

        public bool HasInsightData
        {
            get
            {
                return null != _insightData;
            }
        }

        public bool HasInsightIndicatorData
        {
            get
            {
                return null != _insightData && _insightData.HasIndicators;
            }
        }

        public bool HasInsightTraceopintData
        {
            get
            {
                return null != _insightData && _insightData.HasTracepoints;
            }
        }

        public bool HasRedirections
        {
            get
            {
                return 0 < _redirections;
            }
        }

        public bool HasScreenNameData
        {
            get
            {
                // Only the DJB2 hash counts here, so a name hashed through the SDBM path (Version
                // 1 or lower) reports false. A null hash also gives false through the lifted
                // comparison.
                return 0UL < _screenNameHashDJB2 && !String.IsNullOrEmpty(_screenName);
            }
        }

        public bool HasUrlData
        {
            get
            {
                // True only when both the hash and the prepared text exist. After PrepareForCache,
                // or after a binary Read without StoreUrl, the hash remains but the text is null,
                // so this is false.
                return 0UL < _urlHashDJB2 && !String.IsNullOrEmpty(_url);
            }
        }

        [DataMember]
        public GlimpseInsightData InsightData
        {
            get
            {
                return _insightData;
            }
            set
            {
                _insightData = value;
            }
        }

        [DataMacro]
        [IgnoreDataMember]
        public bool IsSsl
        {
            get
            {
                // SetUrl also sets this bit from the https prefix, so a later URL assignment
                // overrides a value set here.
                return GetFlag(Flags.IsSsl);
            }
            set
            {
                SetFlag(Flags.IsSsl, value);
            }
        }

        public bool IsValidTimestamp
        {
            get
            {
                // Clear sets DateTime.MinValue, so a record with no timestamp reports false here,
                // and the JSON Write and the monitor table leave the timestamp out.
                return !_timestamp.Equals(DateTime.MinValue);
            }
        }

        [DataMember]
        public ushort MobileCarrierCode
        {
            get
            {
                return _mobileCarrierCode;
            }
            set
            {
                _mobileCarrierCode = value;
            }
        }

        [DataMember]
        public ushort MobileNetworkCode
        {
            get
            {
                return _mobileNetworkCode;
            }
            set
            {
                _mobileNetworkCode = value;
            }
        }

        [DataMacro]
        public string MobileCarrierNetwork
        {
            get
            {
                // Carrier 310 with network 260 gives "310-260". With both codes at zero the result
                // is "0-0", not an empty string, and this string is the MobileCarrierNetwork
                // dimension key.
                return GetMobileCarrierNetwork(_mobileCarrierCode, _mobileNetworkCode);
            }
        }

        [DataMacro]
        [DataMember]
        public byte PageGroupIndex
        {
            get
            {
                return _pageGroupIndex;
            }
            set
            {
                _pageGroupIndex = value;
            }
        }

        [DataMacro]
        [DataMember]
        public AvailableRadioAccessTechnologyType RadioAccessTechnology
        {
            get
            {
                return _radioAccessTechnology;
            }
            set
            {
                // Values outside the enum, as can arrive from JSON or Randomize, become Unknown
                // instead of being stored as a raw number. Binary Read assigns the field directly
                // and does not pass through this check.
                _radioAccessTechnology = Enum.IsDefined(typeof(AvailableRadioAccessTechnologyType), value) ? value : AvailableRadioAccessTechnologyType.Unknown;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? ReceiveTimeMSec
        {
            get
            {
                return _receiveTimeMSec;
            }
            set
            {
                _receiveTimeMSec = value;
            }
        }

        [DataMacro]
        [DataMember]
        public byte Redirections
        {
            get
            {
                return _redirections;
            }
            set
            {
                _redirections = value;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? RedirectTimeMSec
        {
            get
            {
                return _redirectTimeMSec;
            }
            set
            {
                _redirectTimeMSec = value;
            }
        }

        [DataMacro]
        [DataMember]
        public uint ResponseContentSize
        {
            get
            {
                return _responseContentSize;
            }
            set
            {
                _responseContentSize = value;
            }
        }

        [DataMacro]
        public int ResponseTimeMSec
        {
            get
            {
                // Null parts count as zero, so redirect null, wait 120 and receive 300 give 420.
                // Three ushort values always fit in int. Unlike TimeToFirstByte this never returns
                // null.
                return _redirectTimeMSec.GetValueOrDefault() + _waitTimeMSec.GetValueOrDefault() + _receiveTimeMSec.GetValueOrDefault();
            }
        }

        [DataMacro]
        [DataMember]
        public string ScreenName
        {
            get
            {
                return _screenName;
            }
            set
            {
                // The hash kind depends on Version at the moment of assignment, so Version must be
                // set before the name. Randomize sets Version first, and the JSON Read uses
                // whatever Version the instance already has.
                if (1 < Version)
                    _screenName = GlimpseMobileScreenData.PrepareScreenNameForHashDJB2(value, out _screenNameHashDJB2);
                else
                    _screenName = GlimpseMobileScreenData.PrepareScreenNameForHashSDBM(value, out _screenNameHashSDBM);
            }
        }

        public ulong? ScreenNameHashDBJ2
        {
            get
            {
                return _screenNameHashDJB2;
            }
        }

        public uint ScreenNameHashSDBM
        {
            get
            {
                return _screenNameHashSDBM;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? SendTimeMSec
        {
            get
            {
                return _sendTimeMSec;
            }
            set
            {
                _sendTimeMSec = value;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? SslTimeMSec
        {
            get
            {
                return _sslTimeMSec;
            }
            set
            {
                _sslTimeMSec = value;
            }
        }

        [IgnoreDataMember]
        public bool StoreScreenName
        {
            get
            {
                // When set, binary Write stores the screen name text after its hash. Otherwise
                // only the hash is kept, and PrepareForCache drops the text.
                return GetFlag(Flags.StoreScreenName);
            }
            set
            {
                SetFlag(Flags.StoreScreenName, value);
            }
        }

        [IgnoreDataMember]
        public bool StoreUrl
        {
            get
            {
                // When set, binary Write stores the URL text after its DJB2 hash. Otherwise only
                // the hash survives a write and read, and PrepareForCache drops the text.
                return GetFlag(Flags.StoreUrl);
            }
            set
            {
                SetFlag(Flags.StoreUrl, value);
            }
        }

        /// <summary>
        /// Macros see this value under the name TimestampRequest, not under the property name.
        /// </summary>
        [DataMacro(Name = "TimestampRequest")]
        [DataMember]
        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                _timestamp = value;
            }
        }

        [DataMacro]
        public int? TimeToFirstByte
        {
            get
            {
                // Returns null only when all six parts are null. Otherwise missing parts count as
                // zero: dns 20 and connect 40 with the rest null give 60. Receive time is not part
                // of this sum.
                return _redirectTimeMSec.HasValue || _dnsTimeMSec.HasValue || _connectTimeMSec.HasValue || _sslTimeMSec.HasValue || _sendTimeMSec.HasValue || _waitTimeMSec.HasValue ? _redirectTimeMSec.GetValueOrDefault() + _dnsTimeMSec.GetValueOrDefault() + _connectTimeMSec.GetValueOrDefault() + _sslTimeMSec.GetValueOrDefault() + _sendTimeMSec.GetValueOrDefault() + _waitTimeMSec.GetValueOrDefault() : default(int?);
            }
        }

        [DataMacro]
        [DataMember]
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Goes through SetUrl without a site, which also saves the original text and
                // recomputes IsSsl and the URL hash.
                SetUrl(value);
            }
        }

        public ulong UrlHashDJB2
        {
            get
            {
                return _urlHashDJB2;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? WaitTimeMSec
        {
            get
            {
                return _waitTimeMSec;
            }
            set
            {
                _waitTimeMSec = value;
            }
        }

        public GlimpseMobileRecord MobileRecord
        {
            get
            {
                return _mobileRecord;
            }
            set
            {
                _mobileRecord = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

		public bool HasInvalidInput { get; set; }

		public string InvalidDataLabel { get; set; }

        public string LabelPrefix
        {
            get
            {
                return "mobile-request";
            }
        }

        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // A new list is built on every call, so callers may change it freely. The mobile
                // record's dimensions are appended, taken from an empty GlimpseMobileRecord when
                // none is attached.
                var dimensions = new List<AvailableLightCustomReportNonDateKey>();
                dimensions.Add(AvailableLightCustomReportNonDateKey.GlimpseTracePoint);
                dimensions.Add(AvailableLightCustomReportNonDateKey.MobileCarrierNetwork);
                dimensions.Add(AvailableLightCustomReportNonDateKey.RadioAccessTechnology);
                dimensions.Add(AvailableLightCustomReportNonDateKey.PageGroupName);
                dimensions.Add(AvailableLightCustomReportNonDateKey.HttpStatusCode);
                dimensions.Add(AvailableLightCustomReportNonDateKey.CustomerProvidedValue2);
                dimensions.Add(AvailableLightCustomReportNonDateKey.GlimpseTracePointValue);
                dimensions.AddRange((_mobileRecord ?? new GlimpseMobileRecord()).RegisteredDimensions);
                return dimensions;
            }
        }

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // Built afresh on each call; GetMetricValue and AggregateMeasurement hold a case
                // for each metric listed here.
                var metrics = new List<AvailablePartitionTestReportMetricType>();
                metrics.Add(AvailablePartitionTestReportMetricType.GlimpseIndicator);
                metrics.Add(AvailablePartitionTestReportMetricType.Grouping_CountMobileRequest);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_CountMobileRequestNonErrorFailure);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_MobileReceiveTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_MobileRedirectCount);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_MobileRedirectTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_MobileResponseContentSize);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_MobileResponseTime);
                metrics.Add(AvailablePartitionTestReportMetricType.RealPerformance_MobileWaitTime);
                metrics.Add(AvailablePartitionTestReportMetricType.ComponentLoading_Connect);
                metrics.Add(AvailablePartitionTestReportMetricType.ComponentLoading_DNS);
                metrics.Add(AvailablePartitionTestReportMetricType.ComponentLoading_Send);
                metrics.Add(AvailablePartitionTestReportMetricType.ComponentLoading_SSL);
                return metrics;
            }
        }

        /// <summary>
        /// Bit values are stored in the byte _bitFlags, so any new member must stay below 0x100.
        /// Members can be combined, as ResetStoreUrlScreenNameFlags does.
        /// </summary>
        [FlagsAttribute]
        public enum Flags
        {
            None = 0,
            IsSsl = 0x00000001,
            StoreUrl = 0x00000002,
            StoreScreenName = 0x00000004
        }

        static GlimpseMobileRequestData()
        {
            // Runs once, before the first use of the type, so the macro table is ready before any
            // instance can call HandleMacros.
            InitializeMacros();
        }

        public GlimpseMobileRequestData()
        {
        }

        /// <summary>
        /// Copies every value field and deep-copies the insight data through its own copy
        /// constructor. The mobile record, the original URL, the JSON-source marker,
        /// HasInvalidInput and InvalidDataLabel are not copied and start at their defaults, so
        /// ApplyInsightSetUrlAdjustments on a copy leaves the URL as it is.
        /// </summary>
        public GlimpseMobileRequestData(GlimpseMobileRequestData copyFrom)
            : base(copyFrom)
        {
            _bitFlags = copyFrom._bitFlags;
            _errorCode = copyFrom._errorCode;
            _errorMessage = copyFrom._errorMessage;
            _mobileCarrierCode = copyFrom._mobileCarrierCode;
            _mobileNetworkCode = copyFrom._mobileNetworkCode;
            _pageGroupIndex = copyFrom._pageGroupIndex;
            _radioAccessTechnology = copyFrom._radioAccessTechnology;
            _responseContentSize = copyFrom._responseContentSize;
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _redirections = copyFrom._redirections;
            _redirectTimeMSec = copyFrom._redirectTimeMSec;
            _screenName = copyFrom._screenName;
            _screenNameHashSDBM = copyFrom._screenNameHashSDBM;
            _screenNameHashDJB2 = copyFrom._screenNameHashDJB2;
            _timestamp = copyFrom._timestamp;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _url = copyFrom._url;
            _urlHashDJB2 = copyFrom._urlHashDJB2;
            if (null != copyFrom._insightData) _insightData = new GlimpseInsightData(copyFrom._insightData);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, supplying this type's current version and its version
            // key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetMobileCarrierNetwork(ushort carrierCode, ushort networkCode)
        {
            // InvariantCulture keeps the numbers free of culture-specific formatting, so the same
            // codes give the same key on every machine.
            return String.Format(CultureInfo.InvariantCulture, "{0}-{1}", carrierCode, networkCode);
        }

        private static void InitializeMacros()
        {
            // The guard makes repeated calls harmless; only the first call builds the table.
            if (null != DictionaryGetMacroValues) return;
            DictionaryGetMacroValues = DataMacroAttribute.InitializeMacros<GlimpseMobileRequestData>();
            var macros = GlimpseMobileRecord.DictionaryGetMacroValues;
            // Each GlimpseMobileRecord macro is added under its lowercased name and replaces any
            // own macro of the same name. It returns null when no mobile record is attached, and
            // HandleMacros turns that null into an empty string. Each lambda captures its own pair
            // from the loop.
            foreach(var keyValuePair in macros)
                DictionaryGetMacroValues[keyValuePair.Key.ToLower()] = requestData => requestData._mobileRecord != null ? keyValuePair.Value(requestData._mobileRecord) : null;
        }

        #region IReportAggregationData
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // Returns the key that groups this request under the filter's dimension. A null result
            // comes only from the HttpStatusCode delegate, or from the default branch when no
            // mobile record is attached or the record returns null.
            object dimensionKey = null;
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.GlimpseTracePoint:
                    // Joined tracepoint values. A request without insight data, or whose insight
                    // data returns null, falls into the empty-string group.
                    dimensionKey = _insightData?.GetAllTracepointValues(true) ?? String.Empty;
                    break;
                case AvailableLightCustomReportNonDateKey.MobileCarrierNetwork:
                    dimensionKey = MobileCarrierNetwork;
                    break;
                case AvailableLightCustomReportNonDateKey.RadioAccessTechnology:
                    dimensionKey = (int)_radioAccessTechnology;
                    break;
                case AvailableLightCustomReportNonDateKey.PageGroupName:
                    dimensionKey = _pageGroupIndex;
                    break;
                case AvailableLightCustomReportNonDateKey.HttpStatusCode:
                    // HttpStatusCode keeps a null from the delegate, while the customer-provided
                    // values below replace null with an empty string.
                    dimensionKey = delGenerateObject(this, filter);
                    break;
                case AvailableLightCustomReportNonDateKey.CustomerProvidedValue1:
                case AvailableLightCustomReportNonDateKey.CustomerProvidedValue2:
                        dimensionKey = delGenerateObject(this, filter) ?? String.Empty;
                        break;
                case AvailableLightCustomReportNonDateKey.GlimpseTracePointValue:
                    // A filter without an associated object id asks for tracepoint 0.
                    dimensionKey = null != _insightData ? _insightData.GetTracepointValue(filter.FilterAssociatedObjectId.GetValueOrDefault()) : String.Empty;
                    break;
                default:
                    // Dimensions this type does not handle go to the mobile record, so the
                    // record's registered dimensions also work through this object.
                    if (null != _mobileRecord) dimensionKey = _mobileRecord.GetDimensionKey(filter, delGenerateObject);
                    break;
            }
            return dimensionKey;
        }

        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Unlisted metric types and missing nullable timings yield null, which tells the
            // caller there is no value rather than a zero.
            double? metricValue = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.GlimpseIndicator:
                                // The indicator id comes from helperData; without insight data the
                                // value stays null.
                                if (null != _insightData)
                                    metricValue = _insightData.GetIndicatorValue(helperData.InsightIndicatorId);
                    break;
                case AvailablePartitionTestReportMetricType.Grouping_CountMobileRequest:
                    metricValue = 1;
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_CountMobileRequestNonErrorFailure:
                case AvailablePartitionTestReportMetricType.RealPerformance_CountMobileRequestNonErrorFailureAndHttp4x4xx5xx:
                    // Both failure-count metrics give 1 only when HasError holds, that is for a
                    // positive error code, and 0 otherwise.
                    metricValue = HasError ? 1 : 0;
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileReceiveTime:
                    metricValue = _receiveTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileRedirectCount:
                    metricValue = _redirections;
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileRedirectTime:
                    metricValue = _redirectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileResponseContentSize:
                    // Both operands widen to long, so a size of 3,000,000,000 becomes
                    // 2,147,483,647, while smaller sizes pass unchanged.
                    metricValue = Math.Min(int.MaxValue, _responseContentSize);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileResponseTime:
                    metricValue = ResponseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileWaitTime:
                    metricValue = _waitTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_Connect:
                    metricValue = _connectTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_DNS:
                    metricValue = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_Send:
                    metricValue = _sendTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_SSL:
                    metricValue = _sslTimeMSec;
                    break;
            }
            return metricValue;
        }

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Folds this request's value for metricType into measurement through the
            // GlimpseDetailsRecord helpers and reports whether anything was aggregated. Unlisted
            // metric types return false.
            bool aggregated = false;
            switch (metricType)
            {
                // Null-conditional: without insight data the result is false rather than an
                // exception.
                case AvailablePartitionTestReportMetricType.GlimpseIndicator: aggregated = _insightData?.AggregateMeasurement(measurement, helperData) ?? false;
                    break;
                case AvailablePartitionTestReportMetricType.Grouping_CountMobileRequest:
                    // The plain request count passes true, whereas the failure counts below pass
                    // HasError, so only a positive error code is counted as a failure.
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_CountMobileRequestNonErrorFailure:
                case AvailablePartitionTestReportMetricType.RealPerformance_CountMobileRequestNonErrorFailureAndHttp4x4xx5xx:
                    aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileReceiveTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _receiveTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileRedirectCount:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)_redirections, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileRedirectTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _redirectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileResponseContentSize:
                    // The content size is passed as a long here, without the int clamp that
                    // GetMetricValue applies.
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (long)_responseContentSize, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileResponseTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.RealPerformance_MobileWaitTime:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _waitTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_Connect:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _connectTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_DNS:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _dnsTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_Send:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sendTimeMSec, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.ComponentLoading_SSL:
                    aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, _sslTimeMSec, helperData);
                    break;
            }
            return aggregated;
        }
        #endregion

        public object Clone()
        {
            // Clone follows the copy constructor's rules on what is and is not copied.
            return new GlimpseMobileRequestData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // Base data goes first. The field order and version gates that follow must match Read
            // exactly, since the stream holds values without names.
            base.Write(writer);

            // The layout is chosen from the instance's Version, not from CurrentVersionValue.
            byte version = Version;

            BinaryFileUtility.WriteDateTime(writer, _timestamp);
            writer.Write(_bitFlags);
            writer.Write(_urlHashDJB2);
            // The text follows the hash only when StoreUrl is set and a hash exists; Read tests
            // the same condition after reading the flag byte.
            if (StoreUrl && 0UL < _urlHashDJB2) BinaryFileUtility.WriteVarString2(writer, _url);
            if (1 < version)
            {
                // Version 2 and up write the nullable DJB2 hash, its optional text and the page
                // group index. Older layouts write the SDBM hash and no page group.
                BinaryFileUtility.WriteNullable(writer, _screenNameHashDJB2);
                if (StoreScreenName && _screenNameHashDJB2.HasValue) BinaryFileUtility.WriteVarString1(writer, _screenName);
                writer.Write(_pageGroupIndex);
            }
            else
            {
                writer.Write(_screenNameHashSDBM);
                if (StoreScreenName && 0 < _screenNameHashSDBM) BinaryFileUtility.WriteVarString1(writer, _screenName);
            }
            writer.Write(_responseContentSize);
            writer.Write(_redirections);
            BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);
            if (3 < version)
            {
                BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            }
            BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _errorCode);
            // A message is present only for a positive error code, which Read mirrors with the
            // same HasError test.
            if (HasError) BinaryFileUtility.WriteVarString1(writer, _errorMessage);
            BinaryFileUtility.WriteObject(writer, _insightData);
            // From version 3 the carrier and network codes are appended, followed by the radio
            // access technology as a single byte.
            if (2 < version)
            {
                writer.Write(_mobileCarrierCode);
                writer.Write(_mobileNetworkCode);
                writer.Write((byte)_radioAccessTechnology);
            }

            // Closes the record so Read can check that the whole record was consumed.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            _readFromJson = false;

            base.Read(reader);

            byte version = Version;

            BinaryFileUtility.ReadDateTime(reader, ref _timestamp);
            _bitFlags = reader.ReadByte();
            _urlHashDJB2 = reader.ReadUInt64();
            if (StoreUrl && 0UL < _urlHashDJB2) BinaryFileUtility.ReadVarString2(reader, ref _url);
            else _url = null;
            // Fields that an older layout does not carry are reset first, so reusing an instance
            // for a version 1 record cannot leave values from an earlier read.
            _mobileCarrierCode = 0;
            _mobileNetworkCode = 0;
            _pageGroupIndex = 0;
            _radioAccessTechnology = default(AvailableRadioAccessTechnologyType);
            _screenName = null;
            _connectTimeMSec = null;
            _dnsTimeMSec = null;
            _sendTimeMSec = null;
            _sslTimeMSec = null;
            if (1 < version)
            {
                BinaryFileUtility.ReadNullable(reader, ref _screenNameHashDJB2);
                // Each layout keeps only one screen name hash, so the other is cleared.
                _screenNameHashSDBM = 0;
                if (StoreScreenName && _screenNameHashDJB2.HasValue) BinaryFileUtility.ReadVarString1(reader, ref _screenName);
                _pageGroupIndex = reader.ReadByte();
            }
            else
            {
                _screenNameHashDJB2 = null;
                _screenNameHashSDBM = reader.ReadUInt32();
                if (StoreScreenName && 0 < _screenNameHashSDBM) BinaryFileUtility.ReadVarString1(reader, ref _screenName);
            }
            _responseContentSize = reader.ReadUInt32();
            _redirections = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);
            if (3 < version)
            {
                BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            }
            BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _errorCode);
            // The else branch clears any previous message, so it cannot survive into a record
            // without an error.
            if (HasError) BinaryFileUtility.ReadVarString1(reader, ref _errorMessage);
            else _errorMessage = null;
            BinaryFileUtility.ReadObject(reader, ref _insightData, false);
            if (2 < version)
            {
                _mobileCarrierCode = reader.ReadUInt16();
                _mobileNetworkCode = reader.ReadUInt16();
                // Raw byte cast without the enum check that the RadioAccessTechnology setter
                // performs.
                _radioAccessTechnology = (AvailableRadioAccessTechnologyType)reader.ReadByte();
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(out JsonObject writer)
        {
            var dictionary = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Each key is added only when its value is meaningful: a valid timestamp, non-empty
            // text, a positive size, count or code, a timing with a value, and a non-default enum.
            // With the Dictionary built in Write(out JsonObject), a key already present would make
            // Add throw.
            if (IsValidTimestamp) writer.Add(ParameterTimestamp, new JsonObject(DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.utcwithmillis)));
            if (!String.IsNullOrEmpty(_url)) writer.Add(ParameterUrl, new JsonObject(_url));
            if (!String.IsNullOrEmpty(_screenName)) writer.Add(ParameterScreenName, new JsonObject(_screenName));
            if (HasError)
            {
                // The message is written only together with a positive error code.
                writer.Add(ParameterErrorCode, new JsonObject(_errorCode.Value));
                if (!String.IsNullOrEmpty(_errorMessage)) writer.Add(ParameterErrorMessage, new JsonObject(_errorMessage));
            }
            if (0 < _responseContentSize) writer.Add(ParameterResponseContentSize, new JsonObject(_responseContentSize));
            if (0 < _redirections) writer.Add(ParameterRedirections, new JsonObject(_redirections));
            if (_redirectTimeMSec.HasValue) writer.Add(ParameterRedirectTime, new JsonObject(_redirectTimeMSec.Value));
            if (_waitTimeMSec.HasValue) writer.Add(ParameterWaitTime, new JsonObject(_waitTimeMSec.Value));
            if (_connectTimeMSec.HasValue) writer.Add(ParameterConnectTime, new JsonObject(_connectTimeMSec.Value));
            if (_dnsTimeMSec.HasValue) writer.Add(ParameterDnsTime, new JsonObject(_dnsTimeMSec.Value));
            if (_sendTimeMSec.HasValue) writer.Add(ParameterSendTime, new JsonObject(_sendTimeMSec.Value));
            if (_sslTimeMSec.HasValue) writer.Add(ParameterSslTime, new JsonObject(_sslTimeMSec.Value));
            if (_receiveTimeMSec.HasValue) writer.Add(ParameterReceiveTime, new JsonObject(_receiveTimeMSec.Value));
            // The insight data adds its own entries to the same dictionary.
            if (null != _insightData) _insightData.Write(writer);
            if (0 < _mobileCarrierCode) writer.Add(ParameterMobileCarrierCode, new JsonObject(_mobileCarrierCode));
            if (0 < _mobileNetworkCode) writer.Add(ParameterMobileNetworkCode, new JsonObject(_mobileNetworkCode));
            if (default(AvailableRadioAccessTechnologyType) != _radioAccessTechnology) writer.Add(ParameterRadioAccessTechnology, new JsonObject((byte)_radioAccessTechnology));
        }

        public void Read(JsonObject reader)
        {
            // The value is validated as a dictionary before its contents are taken, and this
            // overload always clears the instance first.
            reader.ValidateDictionary();

            var dictionary = reader.DictionaryObject;
            Read(dictionary, true);
        }

        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Marks the instance as JSON-sourced before anything else, which changes how Equals
            // compares it.
            _readFromJson = true;

            // Without doClear, fields whose keys are missing keep their current values, so several
            // dictionaries can be merged into one instance.
            if (doClear) Clear();

            JsonObject jsonValue;
            if (reader.TryGetValue(ParameterTimestamp, out jsonValue) && jsonValue.IsString) _timestamp = DateTimeUtility.ConvertStringToDateTimeUtc(jsonValue.StringObject);
			// The URL and screen name go through their setters so the hashes and IsSsl are
			// computed. The screen name hash kind follows the current Version, which Clear does
			// not change.
			if( reader.TryGetValue( ParameterUrl, out jsonValue ) && jsonValue.IsString )
				Url = jsonValue.StringObject;
			if( reader.TryGetValue( ParameterScreenName, out jsonValue ) && jsonValue.IsString )
				ScreenName = jsonValue.StringObject;
			// Only a positive integer code is taken. The message is read only if the validated
			// code still makes HasError true, so a message without a code is ignored.
			if( reader.TryGetValue( ParameterErrorCode, out jsonValue ) && jsonValue.IsInteger && 0L < jsonValue.IntegerObject ) {
				_errorCode = GlimpseDetailsRecord.ValidateIntNullable( jsonValue, "error-code", this );
				if( HasError && reader.TryGetValue( ParameterErrorMessage, out jsonValue ) && jsonValue.IsString )
					ErrorMessage = jsonValue.StringObject;
			}
			if( reader.TryGetValue( ParameterResponseContentSize, out jsonValue ) && jsonValue.IsInteger )
				_responseContentSize = GlimpseDetailsRecord.ValidateUInt( jsonValue, "response-content-size", this );
			if( reader.TryGetValue( ParameterRedirections, out jsonValue ) && jsonValue.IsInteger )
				_redirections = GlimpseDetailsRecord.ValidateByte( jsonValue, "redirections", this );
			// Timing keys go to the validator without a type check, together with a field label
			// and this instance.
			if( reader.TryGetValue( ParameterRedirectTime, out jsonValue ) )
				_redirectTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, "redirect", this );
			if( reader.TryGetValue( ParameterWaitTime, out jsonValue ) )
				_waitTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, "wait", this );
			if( reader.TryGetValue( ParameterConnectTime, out jsonValue ) )
				_connectTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, "connect", this );
			if( reader.TryGetValue( ParameterDnsTime, out jsonValue ) )
				_dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, ParameterDnsTime, this );
			if( reader.TryGetValue( ParameterSendTime, out jsonValue ) )
				_sendTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, "send", this );
			if( reader.TryGetValue( ParameterSslTime, out jsonValue ) )
				_sslTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, ParameterSslTime, this );
			if( reader.TryGetValue( ParameterReceiveTime, out jsonValue ) )
				_receiveTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable( jsonValue, "receive", this );
			// Indicators arrive under "ind" and tracepoints under "tra". The insight data is
			// created on first need, and both can fill the same object.
			if( reader.TryGetValue( "ind", out jsonValue ) && jsonValue.IsDictionary ) {
				if( null == _insightData ) _insightData = new GlimpseInsightData( );
				_insightData.ReadInsightIndicators( jsonValue.DictionaryObject );
			}
			if( reader.TryGetValue( "tra", out jsonValue ) && jsonValue.IsDictionary ) {
				if( null == _insightData ) _insightData = new GlimpseInsightData( );
				_insightData.ReadInsightTracepoints( jsonValue.DictionaryObject );
			}
			if( reader.TryGetValue( ParameterMobileCarrierCode, out jsonValue ) )
				_mobileCarrierCode = (ushort)jsonValue.IntegerObject;
			if( reader.TryGetValue( ParameterMobileNetworkCode, out jsonValue ) )
				_mobileNetworkCode = (ushort)jsonValue.IntegerObject;
			// Uses the property setter, so an undefined number becomes Unknown.
			if( reader.TryGetValue( ParameterRadioAccessTechnology, out jsonValue ) )
				RadioAccessTechnology = (AvailableRadioAccessTechnologyType)(int)jsonValue.IntegerObject;
        }

        /// <summary>
        /// Resets measured data, the flag byte and the URL as first given. Version, the mobile
        /// record and the JSON-source marker are left unchanged.
        /// </summary>
        public void Clear()
        {
            HasInvalidInput = false;
            _bitFlags = 0;
            _errorCode = null;
            _errorMessage = null;
            _insightData = null;
            _mobileCarrierCode = 0;
            _mobileNetworkCode = 0;
            _pageGroupIndex = 0;
            _radioAccessTechnology = default(AvailableRadioAccessTechnologyType);
            _receiveTimeMSec = null;
            _redirections = 0;
            _redirectTimeMSec = null;
            _responseContentSize = 0;
            _screenName = null;
            _screenNameHashDJB2 = null;
            _screenNameHashSDBM = 0;
            // MinValue is the no-timestamp marker tested by IsValidTimestamp.
            _timestamp = DateTime.MinValue;
            _waitTimeMSec = null;
            _connectTimeMSec = null;
            _dnsTimeMSec = null;
            _sendTimeMSec = null;
            _sslTimeMSec = null;
            _url = null;
            _urlHashDJB2 = 0;
            _urlOriginal = null;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // Builds an HTML key/value table. The URL hash row and the SDBM screen name hash row
            // always appear; other rows appear only when their value is set or nonzero.
            var monitorText = new HtmlWriter();

            monitorText.TableKeyValueRecord("URL (Hash-DBJ2)", _urlHashDJB2);
            if (IsValidTimestamp) monitorText.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.utcdisplay));
            if (!String.IsNullOrEmpty(_url)) monitorText.TableKeyValueRecord("URL", _url);
            if (0 < _pageGroupIndex) monitorText.TableKeyValueRecord("Page-Group-Index", _pageGroupIndex);
            monitorText.TableKeyValueRecord("Screen-Name (Hash-SDBM)", _screenNameHashSDBM);
            if (!String.IsNullOrEmpty(_screenName)) monitorText.TableKeyValueRecord("Screen-Name", _screenName);
            if (0 < _bitFlags) monitorText.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false));

            if (HasError)
            {
                monitorText.TableKeyValueRecord("Error-Code", _errorCode);
                if (!String.IsNullOrEmpty(_errorMessage)) monitorText.TableKeyValueRecord("Error-Message", _errorMessage);
            }
            if (0 < _responseContentSize) monitorText.TableKeyValueRecord("Document-File-Size", _responseContentSize);
            // Redirect time is listed only when at least one redirection is recorded.
            if (0 < _redirections)
            {
                monitorText.TableKeyValueRecord("Redirections", _redirections);
                if (_redirectTimeMSec.HasValue) monitorText.TableKeyValueRecord("Redirect-Time", _redirectTimeMSec.Value);
            }
            if (_waitTimeMSec.HasValue) monitorText.TableKeyValueRecord("Wait-Time", _waitTimeMSec.Value);
            if (_connectTimeMSec.HasValue) monitorText.TableKeyValueRecord("Connect-Time", _connectTimeMSec.Value);
            if (_dnsTimeMSec.HasValue) monitorText.TableKeyValueRecord("Dns-Time", _dnsTimeMSec.Value);
            if (_sendTimeMSec.HasValue) monitorText.TableKeyValueRecord("Send-Time", _sendTimeMSec.Value);
            if (_sslTimeMSec.HasValue) monitorText.TableKeyValueRecord("Ssl-Time", _sslTimeMSec.Value);
            if (_receiveTimeMSec.HasValue) monitorText.TableKeyValueRecord("Receive-Time", _receiveTimeMSec.Value);
            // format is used only by the insight data's section.
            if (null != _insightData) monitorText.Append(_insightData.GetMonitorContent(format));
            if (0 != _mobileCarrierCode) monitorText.TableKeyValueRecord("Mobile-Carrier-Code", _mobileCarrierCode);
            if (0 != _mobileNetworkCode) monitorText.TableKeyValueRecord("Mobile-Network-Code", _mobileNetworkCode);
            if (default(AvailableRadioAccessTechnologyType) != _radioAccessTechnology) monitorText.TableKeyValueRecord("Radio-Access-Technology", _radioAccessTechnology);

            return monitorText.ToString();
        }

        public bool Equals(GlimpseMobileRequestData other)
        {
            // If either side came from JSON, version-bound data is ignored: the base comparison,
            // the flag byte and the page group index are skipped, and URL and screen name are
            // compared by text.
            bool doIgnoreVersion = _readFromJson || other._readFromJson;

            // Without the JSON marker, the URL is compared by text when this instance's StoreUrl
            // is set and by DJB2 hash otherwise. The screen name likewise compares both hashes,
            // counting a null DJB2 hash as 0, unless StoreScreenName is set. Only this instance's
            // flags choose the mode.
            return (doIgnoreVersion || base.Equals(other)) &&
                (doIgnoreVersion || _bitFlags.Equals(other._bitFlags)) &&
                _timestamp.Equals(other._timestamp) &&
                ObjectUtility.Equals(_errorCode, other._errorCode) && String.Equals(_errorMessage, other._errorMessage) &&
                ObjectUtility.Equals(_insightData, other._insightData) &&
                (!(doIgnoreVersion || StoreUrl) ? _urlHashDJB2.Equals(other._urlHashDJB2) : String.Equals(_url, other._url)) &&
                (!(doIgnoreVersion || StoreScreenName) ? (_screenNameHashDJB2.GetValueOrDefault().Equals(other._screenNameHashDJB2.GetValueOrDefault()) && _screenNameHashSDBM.Equals(other._screenNameHashSDBM)) : String.Equals(_screenName, other._screenName)) &&
                _responseContentSize.Equals(other._responseContentSize) &&
                ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec) &&
                ObjectUtility.Equals(_waitTimeMSec, other._waitTimeMSec) &&
                ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec) &&
                ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) &&
                ObjectUtility.Equals(_sendTimeMSec, other._sendTimeMSec) &&
                ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec) &&
                ObjectUtility.Equals(_receiveTimeMSec, other._receiveTimeMSec) &&
                _redirections.Equals(other._redirections) &&
                (doIgnoreVersion || _pageGroupIndex.Equals(other._pageGroupIndex)) &&
                _mobileCarrierCode.Equals(other._mobileCarrierCode) &&
                _mobileNetworkCode.Equals(other._mobileNetworkCode) &&
                _radioAccessTechnology.Equals(other._radioAccessTechnology);
        }

        public void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            // Clear runs first so nothing from earlier values leaks in. Version is drawn next
            // because the ScreenName setter and the version-gated blocks below depend on it.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Bit flags are drawn before the URL so IsSsl chooses the scheme. SetUrl then derives
            // IsSsl again from that same prefix, so the two agree. The store bits drawn here
            // decide whether binary Write keeps the generated text.
            _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
            ScreenName = RandomizeUtility.RandomString(parameters, RandomizeScreenName);
            Url = String.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com", IsSsl ? "s" : String.Empty, RandomizeUtility.RandomString(parameters, RandomizeUrl));
            _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            // A message is generated only together with a code, keeping the rule that a message
            // exists only when HasError holds.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorCode))
            {
                _errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
                ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
            }
            _responseContentSize = RandomizeUtility.RandomUInt(parameters, RandomizeResponseContentSize);
            _redirections = RandomizeUtility.RandomByte(parameters, RandomizeRedirections);
            if (0 < _redirections)
            {
                _redirectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeRedirectTimeMSec);
                // A drawn zero is stored as null, so each generated timing is either absent or
                // positive.
                if (0 == _redirectTimeMSec) _redirectTimeMSec = null;
            }
            _waitTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeWaitTimeMSec);
            if (0 == _waitTimeMSec) _waitTimeMSec = null;
            // Only layouts above version 3 carry the connect, DNS, send and SSL timings, so these
            // stay null for lower versions and the record round-trips through binary Write and
            // Read.
            if (3 < Version)
            {
                _connectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeConnectTimeMSec);
                if (0 == _connectTimeMSec) _connectTimeMSec = null;
                _dnsTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDnsTimeMSec);
                if (0 == _dnsTimeMSec) _dnsTimeMSec = null;
                _sendTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeSendTimeMSec);
                if (0 == _sendTimeMSec) _sendTimeMSec = null;
                _sslTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeSslTimeMSec);
                if (0 == _sslTimeMSec) _sslTimeMSec = null;
            }
            _receiveTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeReceiveTimeMSec);
            if (0 == _receiveTimeMSec) _receiveTimeMSec = null;
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInsightData))
            {
                _insightData = RandomizeUtility.RandomizeObject<GlimpseInsightData>(parameters);
                // Insight data with nothing in it is dropped, so HasInsightData is true only when
                // there is content.
                if (!_insightData.HasData) _insightData = null;
            }

            var version = Version;
            // Page group from version 2, and carrier, network and radio from version 3, following
            // the binary layout gates.
            if (1 < version)
            {
                _pageGroupIndex = RandomizeUtility.RandomByte(parameters, RandomizePageGroupIndex);
                if (2 < version)
                {
                    _mobileCarrierCode = RandomizeUtility.RandomUShort(parameters, RandomizeMobileCarrierCode);
                    _mobileNetworkCode = RandomizeUtility.RandomUShort(parameters, RandomizeMobileNetworkCode);
                    RadioAccessTechnology = (AvailableRadioAccessTechnologyType)RandomizeUtility.RandomByte(parameters, RandomizeRadioAccessTechnology);
                }
            }
        }

        public bool GetFlag(Flags flag)
        {
            // Nonzero AND test, so for a combined flag any one set bit gives true.
            return 0 < (_bitFlags & (byte)flag);
        }

        public FeederGlimpseSitePageGroup GetPageGroupFromPageGroupIndex(FeederGlimpseSite site)
        {
            // Index 0 means no page group, so no lookup is made; a null site also yields null.
            if (0 == _pageGroupIndex) return null;
            return site?.LookupPageGroupByIndex(_pageGroupIndex);
        }

        public int GetPageGroupIdFromPageGroupIndex(FeederGlimpseSite site)
        {
            // Returns 0 for index 0, for a null site, or when the lookup returns null.
            return 0 != _pageGroupIndex ? site?.LookupPageGroupId(_pageGroupIndex) ?? 0 : 0;
        }

        public bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            // Lowercasing matches the keys built in InitializeMacros. Own and mobile record macros
            // are checked first, and a null value from them is returned as an empty string.
            keyword = keyword.ToLower();
            Func<GlimpseMobileRequestData, string> del;
            if (DictionaryGetMacroValues.TryGetValue(keyword, out del))
            {
                result = del(this) ?? String.Empty;
                return true;
            }
            // Insight macros are tried only when insight data exists. Otherwise result is null,
            // and false tells the caller the keyword is not handled here.
            if (null != _insightData && GlimpseInsightData.CanHandleMacro(keyword))
            {
                return _insightData.HandleMacros(keyword, parameters, out result);
            }
            result = null;
            return false;
        }

        public void ResetStoreUrlScreenNameFlags()
        {
            // Clears both store bits at once, so 0x07 becomes 0x01 and IsSsl stays intact; binary
            // Write then keeps only the hashes.
            SetFlag(Flags.StoreUrl | Flags.StoreScreenName, false);
        }

        public void SetFlag(Flags flag, bool add)
        {
            // Setting ORs the bits in; clearing ANDs with the complement cast to byte.
            if (add) _bitFlags |= (byte)flag;
            else _bitFlags &= (byte)~flag;
        }

        public void ApplyInsightSetUrlAdjustments(FeederGlimpseSite site, FeederGlimpseSitePackage package)
        {
            // Insight adjustments run only when both a package and insight data exist.
            if (null != package && null != _insightData) _insightData.ApplyInsight(site, package);
            bool doKeepUrlParameters = site.DoKeepUrlParameters;
            bool doPreventTruncatedUrls = site.DoPreventTruncatedUrls;
            Func<string, string> validateTruncatedUrl = site.HasCustomTruncatedUrlsRegex ? new Func<string, string>(site.ValidateByCustomTruncateUrls) : null;
            // The URL is prepared again from the original text, this time with the site, when the
            // site enables one of these URL options and SetUrl has been called on this instance.
            // Otherwise _url keeps its earlier prepared form.
            if (null != _urlOriginal && (doPreventTruncatedUrls || null != validateTruncatedUrl || doKeepUrlParameters)) SetUrl(_urlOriginal, site);
        }

        public bool AddInsightIndicator(int id, float value, byte maxIndicators = 30)
        {
            // The insight data is created on first use. The bool from AddIndicator is returned
            // unchanged, and maxIndicators defaults to 30.
            if (null == _insightData) _insightData = new GlimpseInsightData();
            return _insightData.AddIndicator(id, value, maxIndicators);
        }

        public bool AddInsightIndicatorByToken(string id, float value)
        {
            // Same lazy creation as AddInsightIndicator, adding the indicator by its token instead
            // of a numeric id.
            if (null == _insightData) _insightData = new GlimpseInsightData();
            return _insightData.AddIndicatorByToken(id, value);
        }

        public bool AddInsightTracepoint(int id, string value, byte maxTracepoints = 30)
        {
            // The insight data is created on first use. The bool from AddTracepoint is returned
            // unchanged, and maxTracepoints defaults to 30.
            if (null == _insightData) _insightData = new GlimpseInsightData();
            return _insightData.AddTracepoint(id, value, maxTracepoints);
        }

        public bool AddInsightTracepointByToken(string id, string value)
        {
            // Same lazy creation, adding the tracepoint by its token instead of a numeric id.
            if (null == _insightData) _insightData = new GlimpseInsightData();
            return _insightData.AddTracepointByToken(id, value);
        }

        public void SetUrl(string url, FeederGlimpseSite site = null)
        {
            // The original text is saved before preparation so ApplyInsightSetUrlAdjustments can
            // redo it with site rules.
            _urlOriginal = url;
            IsSsl = !String.IsNullOrEmpty(_urlOriginal) && _urlOriginal.StartsWith("https://");
            // The prepared text and its DJB2 hash are produced together; the site and the 1000
            // argument are passed through unchanged.
            _url = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_urlOriginal, site, out _urlHashDJB2, 1000);
        }

        public void PrepareForCache()
        {
            // Text whose hash is kept but whose store flag is off is dropped, matching what binary
            // Write would keep. The screen name test uses only the DJB2 hash, so SDBM-hashed names
            // are kept.
            if (0UL < _urlHashDJB2 && !StoreUrl) _url = null;
            if (0UL < _screenNameHashDJB2 && !StoreScreenName) _screenName = null;
        }
    }
}
