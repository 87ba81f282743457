/*
 * Holds one measured network request from a mobile app session: millisecond timings, response
 * size, redirect count, error code and text, the URL and screen name with their hashes, carrier
 * and radio details, and optional insight indicators and tracepoints. The same fields pass through
 * a version-gated binary layout, a short-keyed JSON dictionary, an HTML monitor table, equality,
 * cloning and random test generation, so a field added to one path usually needs adding to the
 * others. Reporting code reads metric values, aggregates measurements and picks dimension keys
 * through switch statements. Text macros resolve through a static lowercase-keyed table built once
 * in the static constructor, which also reaches into an attached GlimpseMobileRecord. The bit
 * flags decide whether URL and screen-name text travel with their hashes, and the base Version
 * decides which hash and which trailing fields exist.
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
    [Serializable]
    [DataContract]
    public class GlimpseMobileRequestData : BaseVersionedData, ICloneable, IEquatable<GlimpseMobileRequestData>,
        IInvalidInput, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData,
        IReportDimensionData, IReportDimensionRegistered
    {
        /// <summary>
        /// Bits stored in _bitFlags. StoreUrl and StoreScreenName decide whether Write and Read
        /// carry the URL and screen-name text. IsSsl is also set by SetUrl from the URL scheme.
        /// </summary>
        [Flags]
        public enum Flags
        {
            None = 0,
            IsSsl = 1 << 0,
            StoreUrl = 1 << 1,
            StoreScreenName = 1 << 2
        }

        /// <summary>
        /// Newest binary layout. Versions above 1 use the DJB2 screen-name hash plus a page group
        /// index. Versions above 2 add carrier, network and radio bytes. Versions above 3 add the
        /// connect, DNS, send and SSL timings.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Short keys used by the JSON Write and Read pair; renaming one breaks reading of data
        /// written under the old key.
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
        /// Keys combine the class name with the field name, so they cannot collide with other
        /// classes' keys in a shared parameters dictionary.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeBitFlagsKey = ClassName + ".BitFlags";
        public const string RandomizeConnectTimeMSecKey = ClassName + ".ConnectTime";
        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTime";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeErrorMessageKey = ClassName + ".ErrorMessage";
        public const string RandomizeHasErrorCodeKey = ClassName + ".HasErrorCode";
        public const string RandomizeHasInsightDataKey = ClassName + ".HasInsightData";
        public const string RandomizeMobileCarrierCodeKey = ClassName + ".MobileCarrierCode";
        public const string RandomizeMobileNetworkCodeKey = ClassName + ".MobileNetworkCode";
        public const string RandomizeRadioAccessTechnologyKey = ClassName + ".RadioAccessTechnology";
        public const string RandomizePageGroupIndexKey = ClassName + ".PageGroupIndex";
        public const string RandomizeReceiveTimeMSecKey = ClassName + ".ReceiveTimeMSec";
        public const string RandomizeRedirectionsKey = ClassName + ".Redirections";
        public const string RandomizeRedirectTimeMSecKey = ClassName + ".RedirectTime";
        public const string RandomizeResponseContentSizeKey = ClassName + ".ResponseContentSize";
        public const string RandomizeScreenNameKey = ClassName + ".ScreenName";
        public const string RandomizeSendTimeMSecKey = ClassName + ".SendTime";
        public const string RandomizeSslTimeMSecKey = ClassName + ".SslTime";
        public const string RandomizeTimestampKey = ClassName + ".Timestamp";
        public const string RandomizeUrlKey = ClassName + ".Url";
        public const string RandomizeWaitTimeMSecKey = ClassName + ".WaitTime";

        /// <summary>
        /// Starting capacity for the dictionary built in Write(out JsonObject); it only affects
        /// growth, not which keys are written.
        /// </summary>
        private const int JsonDictionaryInitialSize = 29;

        /// <summary>
        /// Defaults to the current version when no override is supplied. Randomize writes the
        /// result into Version, so every version gate below follows it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0x00,
            0xf);

        private static readonly RandomizeParameter RandomizeConnectTimeMSec =
            new RandomizeParameter(RandomizeConnectTimeMSecKey, 1000, 2000);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec =
            new RandomizeParameter(RandomizeDnsTimeMSecKey, 1000, 2000);

        /// <summary>
        /// Error codes to choose from; all are positive, so a randomized error always satisfies
        /// HasError.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey,
            401, 402, 403, 404, 500, 501, 502, 503);

        private static readonly RandomizeParameter RandomizeErrorMessage = new EnglishStringRandomizeParameter(
            RandomizeErrorMessageKey,
            RandomizeStringCase.AllCharacters, 16, 32);

        /// <summary>
        /// Nine zeros and one 1. If the parameter chooses evenly among its listed values, about one
        /// random record in ten gets an error.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasErrorCode = new RandomizeParameter(
            RandomizeHasErrorCodeKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeHasInsightData =
            new RandomizeParameter(RandomizeHasInsightDataKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeMobileCarrierCode =
            new RandomizeParameter(RandomizeMobileCarrierCodeKey, 0, 1000);

        private static readonly RandomizeParameter RandomizeMobileNetworkCode =
            new RandomizeParameter(RandomizeMobileNetworkCodeKey, 0, 1000);

        private static readonly RandomizeParameter RandomizePageGroupIndex =
            new RandomizeParameter(RandomizePageGroupIndexKey, 0, 10);

        private static readonly RandomizeParameter RandomizeRadioAccessTechnology = new RandomizeParameter(
            RandomizeRadioAccessTechnologyKey, 0, 13);

        /// <summary>
        /// Repeated values weight the draw toward no redirects; Randomize generates a redirect time
        /// only when this yields more than zero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRedirections =
            new RandomizeParameter(RandomizeRedirectionsKey, 0, 0, 0, 0, 0, 0, 1, 1, 2, 3);

        private static readonly RandomizeParameter RandomizeReceiveTimeMSec =
            new RandomizeParameter(RandomizeReceiveTimeMSecKey, 1000, 5000);

        private static readonly RandomizeParameter RandomizeRedirectTimeMSec =
            new RandomizeParameter(RandomizeRedirectTimeMSecKey, 1000, 5000);

        private static readonly RandomizeParameter RandomizeResponseContentSize =
            new RandomizeParameter(RandomizeResponseContentSizeKey, 1000, 1000000);

        private static readonly RandomizeParameter RandomizeScreenName =
            new EnglishStringRandomizeParameter(RandomizeScreenNameKey, 8, 16);

        private static readonly RandomizeParameter RandomizeSendTimeMSec =
            new RandomizeParameter(RandomizeSendTimeMSecKey, 1000, 2000);

        private static readonly RandomizeParameter RandomizeSslTimeMSec =
            new RandomizeParameter(RandomizeSslTimeMSecKey, 500, 1000);

        private static readonly RandomizeParameter RandomizeTimestamp =
            new RandomizeParameter(RandomizeTimestampKey, 0, 100);

        private static readonly RandomizeParameter RandomizeUrl =
            new EnglishStringRandomizeParameter(RandomizeUrlKey, 8, 16);

        private static readonly RandomizeParameter RandomizeWaitTimeMSec =
            new RandomizeParameter(RandomizeWaitTimeMSecKey, 1000, 5000);

        /// <summary>
        /// Limit handed to ConfigParameter.SetMember whenever ErrorMessage is assigned.
        /// </summary>
        private const int MaxErrorMessageLength = 128;

        private AvailableRadioAccessTechnologyType _radioAccessTechnology; // 1 byte
        private byte _bitFlags; // 1 byte
        private byte _pageGroupIndex; // 1 byte
        private byte _redirections; // 1 byte
        /// <summary>
        /// DateTime.MinValue marks "no timestamp". Clear sets it, and IsValidTimestamp and the JSON
        /// and monitor writers test for it.
        /// </summary>
        private DateTime _timestamp;
        private GlimpseInsightData _insightData;
        /// <summary>
        /// Only a positive value counts as an error (see HasError); zero or negative codes are
        /// still serialized but treated as no error.
        /// </summary>
        private int? _errorCode;
        private string _errorMessage;
        private string _screenName;
        private string _url;
        private uint _responseContentSize;
        /// <summary>
        /// Filled only for version 1 and below; Read zeroes it for newer versions, which use
        /// _screenNameHashDJB2 instead.
        /// </summary>
        private uint _screenNameHashSDBM; // 4 bytes
        private ulong _urlHashDJB2; // 8 bytes
        /// <summary>
        /// Filled only for versions above 1; null means no screen name was hashed, and Write and
        /// Read store it as a nullable.
        /// </summary>
        private ulong? _screenNameHashDJB2;
        private ushort _mobileCarrierCode; // 2 bytes
        private ushort _mobileNetworkCode; // 2 bytes
        private ushort? _connectTimeMSec;
        private ushort? _dnsTimeMSec;
        private ushort? _receiveTimeMSec;
        private ushort? _redirectTimeMSec;
        private ushort? _sendTimeMSec;
        private ushort? _sslTimeMSec;
        private ushort? _waitTimeMSec;

        // base data never stored/transferred, for validation and debug purposes only
        private bool _readFromJson;

        /// <summary>
        /// Optional companion record. Macros, registered dimensions and the default GetDimensionKey
        /// branch are looked up through it.
        /// </summary>
        private GlimpseMobileRecord _mobileRecord;

        /// <summary>
        /// Builds the macro table once per type, before any instance can call HandleMacros.
        /// </summary>
        static GlimpseMobileRequestData()
        {
            InitializeMacros();
        }

        public GlimpseMobileRequestData()
        {
        }

        /// <summary>
        /// Copies every serialized field one by one; a new field must be added here or Clone drops
        /// it.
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

            // Insight data goes through its own copy constructor, so indicators added to the clone
            // do not change the source's object.
            if (copyFrom._insightData != null)
            {
                _insightData = new GlimpseInsightData(copyFrom._insightData);
            }
        }

        #region Properties

        // Properties - Static

        internal static Dictionary<string, Func<GlimpseMobileRequestData, string>> DictionaryGetMacroValues { get; private set; }

        // Properties - Class 

        [DataMember]
        public byte BitFlags
        {
            get { return _bitFlags; }
            set { _bitFlags = value; }
        }

        [DataMacro]
        [DataMember]
        public ushort? ConnectTimeMSec
        {
            get { return _connectTimeMSec; }
            set { _connectTimeMSec = value; }
        }

        [DataMacro]
        [DataMember]
        public ushort? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }

        [DataMacro]
        [DataMember]
        public int? ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        [DataMacro]
        [DataMember]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Goes through ConfigParameter.SetMember with the length limit and randomize key,
                // so JSON Read and Randomize set the message this way instead of writing the field
                // directly.
                ConfigParameter.SetMember(ref _errorMessage, value, MaxErrorMessageLength, RandomizeErrorMessageKey);
            }
        }

        /// <summary>
        /// Null and non-positive codes both give false. Write, Read and the JSON writer use this to
        /// decide whether the error message is present.
        /// </summary>
        public bool HasError => 0 < _errorCode.GetValueOrDefault();

        public bool HasInsightData => _insightData != null;

        public bool HasInsightIndicatorData
        {
            get { return _insightData != null && _insightData.HasIndicators; }
        }

        public bool HasInsightTraceopintData
        {
            get { return _insightData != null && _insightData.HasTracepoints; }
        }

        public bool HasRedirections => 0 < _redirections;

        /// <summary>
        /// Needs a non-zero DJB2 hash, so a version-1 record, which keeps only the SDBM hash,
        /// reports false even when it holds a name.
        /// </summary>
        public bool HasScreenNameData => 0UL < _screenNameHashDJB2.GetValueOrDefault() && !string.IsNullOrEmpty(_screenName);

        /// <summary>
        /// A hash alone is not enough: after a binary Read without StoreUrl, _url is null and this
        /// is false.
        /// </summary>
        public bool HasUrlData => 0UL < _urlHashDJB2 && !string.IsNullOrEmpty(_url);

        [DataMember]
        public GlimpseInsightData InsightData
        {
            get { return _insightData; }
            set { _insightData = value; }
        }

        [DataMacro]
        [IgnoreDataMember]
        public bool IsSsl
        {
            get { return GetFlag(Flags.IsSsl); }
            set { SetFlag(Flags.IsSsl, value); }
        }

        /// <summary>
        /// False right after Clear, which resets the timestamp to DateTime.MinValue.
        /// </summary>
        public bool IsValidTimestamp => !_timestamp.Equals(DateTime.MinValue);

        [DataMember]
        public ushort MobileCarrierCode
        {
            get { return _mobileCarrierCode; }
            set { _mobileCarrierCode = value; }
        }

        [DataMember]
        public ushort MobileNetworkCode
        {
            get { return _mobileNetworkCode; }
            set { _mobileNetworkCode = value; }
        }

        /// <summary>
        /// Joins the two codes with a dash, e.g. carrier 310 and network 260 give "310-260".
        /// </summary>
        [DataMacro]
        public string MobileCarrierNetwork => GetMobileCarrierNetwork(_mobileCarrierCode, _mobileNetworkCode);

        [DataMacro]
        [DataMember]
        public byte PageGroupIndex
        {
            get { return _pageGroupIndex; }
            set { _pageGroupIndex = value; }
        }

        [DataMacro]
        [DataMember]
        public AvailableRadioAccessTechnologyType RadioAccessTechnology
        {
            get { return _radioAccessTechnology; }
            set
            {
                // Any value outside the enumeration becomes Unknown, e.g. 200 cast to the enum.
                // The binary Read casts the byte directly and does not pass through this check.
                _radioAccessTechnology = Enum.IsDefined(typeof(AvailableRadioAccessTechnologyType), value)
                    ? value
                    : AvailableRadioAccessTechnologyType.Unknown;
            }
        }

        [DataMacro]
        [DataMember]
        public ushort? ReceiveTimeMSec
        {
            get { return _receiveTimeMSec; }
            set { _receiveTimeMSec = value; }
        }

        [DataMacro]
        [DataMember]
        public byte Redirections
        {
            get { return _redirections; }
            set { _redirections = value; }
        }

        [DataMacro]
        [DataMember]
        public ushort? RedirectTimeMSec
        {
            get { return _redirectTimeMSec; }
            set { _redirectTimeMSec = value; }
        }

        [DataMacro]
        [DataMember]
        public uint ResponseContentSize
        {
            get { return _responseContentSize; }
            set { _responseContentSize = value; }
        }

        /// <summary>
        /// Sums redirect, wait and receive time and counts missing parts as 0, e.g. 200 + 300 +
        /// null gives 500. It is 0, not null, when all three are missing.
        /// </summary>
        [DataMacro]
        public int ResponseTimeMSec =>
            _redirectTimeMSec.GetValueOrDefault() + _waitTimeMSec.GetValueOrDefault() + _receiveTimeMSec.GetValueOrDefault();

        [DataMacro]
        [DataMember]
        public string ScreenName
        {
            get { return _screenName; }
            set
            {
                // Which hash is computed depends on Version at the moment of assignment. Changing
                // Version afterwards does not rehash, so Randomize sets Version before ScreenName.
                if (Version > 1)
                    _screenName = GlimpseMobileScreenData.PrepareScreenNameForHashDJB2(value, out _screenNameHashDJB2);
                else
                    _screenName = GlimpseMobileScreenData.PrepareScreenNameForHashSDBM(value, out _screenNameHashSDBM);
            }
        }

        /// <summary>
        /// Exposes the DJB2 screen-name hash; null when the name was never set under a version
        /// above 1.
        /// </summary>
        public ulong? ScreenNameHashDBJ2 => _screenNameHashDJB2;

        public uint ScreenNameHashSDBM => _screenNameHashSDBM;

        [DataMacro]
        [DataMember]
        public ushort? SendTimeMSec
        {
            get { return _sendTimeMSec; }
            set { _sendTimeMSec = value; }
        }

        [DataMacro]
        [DataMember]
        public ushort? SslTimeMSec
        {
            get { return _sslTimeMSec; }
            set { _sslTimeMSec = value; }
        }

        [IgnoreDataMember]
        public bool StoreScreenName
        {
            get { return GetFlag(Flags.StoreScreenName); }
            set { SetFlag(Flags.StoreScreenName, value); }
        }

        [IgnoreDataMember]
        public bool StoreUrl
        {
            get { return GetFlag(Flags.StoreUrl); }
            set { SetFlag(Flags.StoreUrl, value); }
        }

        [DataMacro(Name = "TimestampRequest")]
        [DataMember]
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// Null only when all six phases are absent; otherwise missing phases count as 0, e.g. DNS
        /// 20 and wait 150 with the rest null give 170. Receive time is not part of this sum.
        /// </summary>
        [DataMacro]
        public int? TimeToFirstByte =>
            (_redirectTimeMSec.HasValue || _dnsTimeMSec.HasValue || _connectTimeMSec.HasValue || _sslTimeMSec.HasValue || _sendTimeMSec.HasValue || _waitTimeMSec.HasValue)
                ? _redirectTimeMSec.GetValueOrDefault() + _dnsTimeMSec.GetValueOrDefault() + _connectTimeMSec.GetValueOrDefault() + _sslTimeMSec.GetValueOrDefault() + _sendTimeMSec.GetValueOrDefault() + _waitTimeMSec.GetValueOrDefault()
                : (int?) null;

        [DataMacro]
        [DataMember]
        public string Url
        {
            get { return _url; }
            // Routed through SetUrl, so assigning a URL also recomputes IsSsl and the DJB2 hash
            // and remembers the unprepared value.
            set { SetUrl(value); }
        }

        /// <summary>
        /// Written in every binary record even when the URL text is not, so URL identity survives
        /// Read without StoreUrl.
        /// </summary>
        public ulong UrlHashDJB2 => _urlHashDJB2;

        [DataMacro]
        [DataMember]
        public ushort? WaitTimeMSec
        {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        #endregion Properties

        #region Overrides

        public GlimpseMobileRecord MobileRecord
        {
            get { return _mobileRecord; }
            set { _mobileRecord = value; }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        public string LabelPrefix { get { return "mobile-request"; } }

        /// <summary>
        /// A new list is built on each call. Without a mobile record, a default GlimpseMobileRecord
        /// still supplies its dimensions, so the list does not depend on whether a record is
        /// attached.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                var items = new List<AvailableLightCustomReportNonDateKey>();

                items.Add(AvailableLightCustomReportNonDateKey.GlimpseMobileRequestInsightTracepoints);
                items.Add(AvailableLightCustomReportNonDateKey.RadioAccessTechnology);
                items.Add(AvailableLightCustomReportNonDateKey.HeatIcon);
                items.Add(AvailableLightCustomReportNonDateKey.HeatSlot);
                items.Add(AvailableLightCustomReportNonDateKey.HeatOperation);
                items.Add(AvailableLightCustomReportNonDateKey.GlimpseMobilePageGroupName);
                items.Add(AvailableLightCustomReportNonDateKey.InsightTracepoint);
                items.AddRange((_mobileRecord ?? new GlimpseMobileRecord()).RegisteredDimensions);

                return items;
            }
        }

        /// <summary>
        /// The metrics this object reports; GetMetricValue and AggregateMeasurement have matching
        /// cases for each one.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var items = new List<AvailablePartitionTestReportMetricType>();

                items.Add(AvailablePartitionTestReportMetricType.InsightIndicators);
                items.Add(AvailablePartitionTestReportMetricType.Step_Request_Count);
                items.Add(AvailablePartitionTestReportMetricType.Request_Count);
                items.Add(AvailablePartitionTestReportMetricType.Timing_ReceiveTime);
                items.Add(AvailablePartitionTestReportMetricType.Redirections_Count);
                items.Add(AvailablePartitionTestReportMetricType.Timing_RedirectTime);
                items.Add(AvailablePartitionTestReportMetricType.Content_FileSize);
                items.Add(AvailablePartitionTestReportMetricType.Content_Performance);
                items.Add(AvailablePartitionTestReportMetricType.Timing_WaitTime);
                items.Add(AvailablePartitionTestReportMetricType.Timing_ConnectTime);
                items.Add(AvailablePartitionTestReportMetricType.Timing_DnsTime);
                items.Add(AvailablePartitionTestReportMetricType.Timing_SendTime);
                items.Add(AvailablePartitionTestReportMetricType.Timing_SslTime);
                return items;
            }
        }

        #endregion Overrides

        #region Methods - Static

        /// <summary>
        /// Forwards to RandomizeUtility.GetVersionParameters with this class's current version and
        /// version randomize key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <summary>
        /// The invariant culture keeps the digits independent of the thread culture, so the string
        /// works as a stable dimension key.
        /// </summary>
        public static string GetMobileCarrierNetwork(ushort carrierCode, ushort networkCode)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", carrierCode, networkCode);
        }

        /// <summary>
        /// First the attribute-driven table for this class's own DataMacro properties, then a
        /// wrapper for each macro of GlimpseMobileRecord.
        /// </summary>
        private static void InitializeMacros()
        {
            // The null check makes a second call a no-op.
            if (DictionaryGetMacroValues != null)
                return;

            // Initialize the direct parameters

            DictionaryGetMacroValues = DataMacroAttribute.InitializeMacros<GlimpseMobileRequestData>();

            // Initialize the nested MobileRecord parameters

            var dictionaryRecordMacros = GlimpseMobileRecord.DictionaryGetMacroValues;

            // Each wrapper captures its own keyValuePair, because a C# foreach variable is scoped
            // per iteration.
            foreach (var keyValuePair in dictionaryRecordMacros)
            {
                // Keys are stored lowercased to match HandleMacros, which lowercases the requested
                // keyword. A record macro whose lowercased key equals an existing key replaces
                // that entry.
                DictionaryGetMacroValues[keyValuePair.Key.ToLower()] =
                    delegate(GlimpseMobileRequestData requestData)
                    {
                        // With no attached record the wrapper returns null, which HandleMacros
                        // turns into an empty string while still reporting the macro as handled.
                        if (requestData._mobileRecord == null)
                            return null;

                        return keyValuePair.Value.Invoke(requestData._mobileRecord);
                    };
            }
        }

        #endregion Methods - Static

        #region Methods - Instance

        #region Methods - Instance - Virtuals from Parent Classes

        /// <summary>
        /// The copy constructor does the work, so Clone copies exactly the fields that constructor
        /// copies.
        /// </summary>
        public object Clone()
        {
            return new GlimpseMobileRequestData(this);
        }

        /// <summary>
        /// Layout after the base part: timestamp, flags byte, 8-byte URL hash, optional URL, the
        /// screen-name section, size, redirections, redirect and wait times, the four version-4
        /// timings, receive time, error code, optional message, insight object, the
        /// carrier/network/radio trio for versions above 2, then an end marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            var version = Version;

            // The version is captured after base.Write, so the gates below use the same Version
            // that Read will see after base.Read.
            BinaryFileUtility.WriteDateTime(writer, _timestamp);

            // Flags go before the URL and screen name because Read needs StoreUrl and
            // StoreScreenName to decide whether those strings follow.
            writer.Write(_bitFlags);

            // Always store the full 64-bit DJB2 hash, regardless of the StoreUrl flag
            writer.Write(_urlHashDJB2);

            // Read tests the same condition (flag set and hash non-zero), so a URL with a zero
            // hash is never written even when StoreUrl is on.
            if (StoreUrl && 0UL < _urlHashDJB2)
            {
                BinaryFileUtility.WriteVarString2(writer, _url);
            }

            // Versions above 1 write the nullable DJB2 hash; version 1 and below write the 4-byte
            // SDBM hash instead. Each branch writes the name text only when StoreScreenName is set
            // and a hash exists.
            if (version > 1)
            {
                BinaryFileUtility.WriteNullable(writer, _screenNameHashDJB2);

                // The screen name uses the one-prefix string writer and the URL the two-prefix
                // writer; Read must use the matching reader for each.
                if (StoreScreenName && _screenNameHashDJB2.HasValue)
                {
                    BinaryFileUtility.WriteVarString1(writer, _screenName);
                }

                // The page group index exists only in this branch, which is why Read resets it
                // before branching.
                writer.Write(_pageGroupIndex);
            }
            else
            {
                writer.Write(_screenNameHashSDBM);

                if (StoreScreenName && 0U < _screenNameHashSDBM)
                {
                    BinaryFileUtility.WriteVarString1(writer, _screenName);
                }
            }

            // Fields from here to the error code are always present in this order, whatever the
            // version.
            writer.Write(_responseContentSize);
            writer.Write(_redirections);

            // Missing timings are written as nullables rather than as 0, so Read restores null and
            // not a zero measurement.
            BinaryFileUtility.WriteNullable(writer, _redirectTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _waitTimeMSec);

            // Connect, DNS, send and SSL timings exist only from version 4; an older version drops
            // them on write.
            if (version > 3)
            {
                BinaryFileUtility.WriteNullable(writer, _connectTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _sendTimeMSec);
                BinaryFileUtility.WriteNullable(writer, _sslTimeMSec);
            }

            // The error code is always written; the message follows only when HasError, the same
            // test Read uses.
            BinaryFileUtility.WriteNullable(writer, _receiveTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _errorCode);

            if (HasError)
            {
                BinaryFileUtility.WriteVarString1(writer, _errorMessage);
            }

            // Written as a nested object even when null, and read back with ReadObject.
            BinaryFileUtility.WriteObject(writer, _insightData);

            // The carrier, network and radio values come last, so an older record simply ends
            // before them.
            if (version > 2)
            {
                writer.Write(_mobileCarrierCode);
                writer.Write(_mobileNetworkCode);
                writer.Write((byte) _radioAccessTechnology);
            }

            // Closes the record; ReadEndOfRecord expects this marker after the last field.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads exactly the order Write produces. Any change to one must be mirrored in the other,
        /// or every later field is read from the wrong bytes.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Marks the instance as binary-loaded, so Equals compares base data, flags, page group
            // and hashes strictly.
            _readFromJson = false;

            base.Read(reader);

            // The version comes from the record just read by the base, so older records take the
            // older branches below.
            var version = Version;

            BinaryFileUtility.ReadDateTime(reader, ref _timestamp);

            // The flags must be read first; the URL and screen-name conditions below depend on
            // them.
            _bitFlags = reader.ReadByte();

            _urlHashDJB2 = reader.ReadUInt64();

            // Without StoreUrl the text is not in the stream, so only the hash is restored and
            // _url is cleared.
            if (StoreUrl && 0UL < _urlHashDJB2)
            {
                BinaryFileUtility.ReadVarString2(reader, ref _url);
            }
            else
            {
                _url = null;
            }

            // Possible that captured older than this version -> prepare by clearing them:

            _mobileCarrierCode = 0;
            _mobileNetworkCode = 0;
            _pageGroupIndex = 0;
            _radioAccessTechnology = AvailableRadioAccessTechnologyType.None;
            _screenName = null;

            _connectTimeMSec = null;
            _dnsTimeMSec = null;
            _sendTimeMSec = null;
            _sslTimeMSec = null;

            // Versions above 1 read the nullable DJB2 hash and zero the SDBM hash. Older versions
            // read the SDBM hash and null the DJB2 hash, so only one hash is ever meaningful.
            if (version > 1)
            {
                BinaryFileUtility.ReadNullable(reader, out _screenNameHashDJB2);
                _screenNameHashSDBM = 0U;

                if (StoreScreenName && _screenNameHashDJB2.HasValue)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _screenName);
                }

                // Must be read here, between the screen name and the content size, to match Write.
                _pageGroupIndex = reader.ReadByte();
            }
            else
            {
                // Version 1 and below have no DJB2 hash; clearing it also makes HasScreenNameData
                // false for these records.
                _screenNameHashDJB2 = null;
                _screenNameHashSDBM = reader.ReadUInt32();

                if (StoreScreenName && 0U < _screenNameHashSDBM)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref _screenName);
                }
            }

            // These reads are unconditional and match the fixed middle section of Write.
            _responseContentSize = reader.ReadUInt32();
            _redirections = reader.ReadByte();

            BinaryFileUtility.ReadNullable(reader, out _redirectTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _waitTimeMSec);

            // For versions 3 and below these four timings stay null from the reset above.
            if (version > 3)
            {
                BinaryFileUtility.ReadNullable(reader, out _connectTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _sendTimeMSec);
                BinaryFileUtility.ReadNullable(reader, out _sslTimeMSec);
            }

            BinaryFileUtility.ReadNullable(reader, out _receiveTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _errorCode);

            // The message is present only when the code just read is positive; otherwise a message
            // from earlier use of this instance is dropped.
            if (HasError)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _errorMessage);
            }
            else
            {
                _errorMessage = null;
            }

            // Restores insight data from the nested object that Write always emits.
            BinaryFileUtility.ReadObject(reader, ref _insightData, false);

            // Older records keep the zeros and None set in the reset above.
            if (version > 2)
            {
                _mobileCarrierCode = reader.ReadUInt16();
                _mobileNetworkCode = reader.ReadUInt16();
                _radioAccessTechnology = (AvailableRadioAccessTechnologyType) reader.ReadByte();
            }

            // Checks the end marker so the reader stops at the next record boundary.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Collects the fields into a fresh dictionary and wraps it, so the caller gets one
        /// JsonObject.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var value = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);

            Write(value);

            writer = new JsonObject(value);
        }

        /// <summary>
        /// Adds only fields that hold data: zero sizes and counts, missing timings, a MinValue
        /// timestamp and a None radio type are left out. Flags, page group index and version are
        /// never written, which is why Equals ignores them for JSON-loaded data.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            if (IsValidTimestamp)
                writer.Add(ParameterTimestamp,
                    new JsonObject(DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.Json)));

            if (!string.IsNullOrEmpty(_url))
                writer.Add(ParameterUrl, new JsonObject(_url));

            if (!string.IsNullOrEmpty(_screenName))
                writer.Add(ParameterScreenName, new JsonObject(_screenName));

            if (HasError)
            {
                // HasError guarantees the code is non-null, so .Value cannot throw here.
                writer.Add(ParameterErrorCode, new JsonObject((long) _errorCode.Value));

                if (!string.IsNullOrEmpty(_errorMessage))
                    writer.Add(ParameterErrorMessage, new JsonObject(_errorMessage));
            }

            if (0U < _responseContentSize)
                writer.Add(ParameterResponseContentSize, new JsonObject((long) _responseContentSize));

            if (0 < _redirections)
                writer.Add(ParameterRedirections, new JsonObject((long) _redirections));

            if (_redirectTimeMSec.HasValue)
                writer.Add(ParameterRedirectTime, new JsonObject((long) _redirectTimeMSec.Value));

            if (_waitTimeMSec.HasValue)
                writer.Add(ParameterWaitTime, new JsonObject((long) _waitTimeMSec.Value));

            if (_connectTimeMSec.HasValue)
                writer.Add(ParameterConnectTime, new JsonObject((long) _connectTimeMSec.Value));

            if (_dnsTimeMSec.HasValue)
                writer.Add(ParameterDnsTime, new JsonObject((long) _dnsTimeMSec.Value));

            if (_sendTimeMSec.HasValue)
                writer.Add(ParameterSendTime, new JsonObject((long) _sendTimeMSec.Value));

            if (_sslTimeMSec.HasValue)
                writer.Add(ParameterSslTime, new JsonObject((long) _sslTimeMSec.Value));

            if (_receiveTimeMSec.HasValue)
                writer.Add(ParameterReceiveTime, new JsonObject((long) _receiveTimeMSec.Value));

            // Insight data adds its own entries to the same dictionary rather than under a nested
            // key.
            if (_insightData != null)
                _insightData.Write(writer);

            if (0 < _mobileCarrierCode)
                writer.Add(ParameterMobileCarrierCode, new JsonObject((long) _mobileCarrierCode));

            if (0 < _mobileNetworkCode)
                writer.Add(ParameterMobileNetworkCode, new JsonObject((long) _mobileNetworkCode));

            // Written as the enum's byte value, widened to long.
            if (_radioAccessTechnology != AvailableRadioAccessTechnologyType.None)
                writer.Add(ParameterRadioAccessTechnology, new JsonObject((long) (byte) _radioAccessTechnology));
        }

        /// <summary>
        /// Validates that the object is a dictionary, then reads it with clearing enabled so no
        /// earlier state leaks in.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();

            var dictionary = reader.DictionaryObject;

            Read(dictionary, true);
        }

        /// <summary>
        /// doClear false merges the keys found into the current state; missing keys keep their old
        /// values.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Set before anything else, so Equals applies its relaxed JSON comparison to this
            // instance.
            _readFromJson = true;

            // Clear does not reset Version, so the version in effect here still decides the
            // screen-name hash below.
            if (doClear)
                Clear();

            JsonObject value;

            // Non-string timestamps are ignored, and the timestamp stays MinValue after a clear.
            if (reader.TryGetValue(ParameterTimestamp, out value) && value.IsString)
            {
                _timestamp = DateTimeUtility.ConvertStringToDateTimeUtc(value.StringObject, false);
            }

            if (reader.TryGetValue(ParameterUrl, out value) && value.IsString)
            {
                // Uses the property so SetUrl also derives IsSsl and the URL hash, which JSON
                // never carries.
                Url = value.StringObject;
            }

            if (reader.TryGetValue(ParameterScreenName, out value) && value.IsString)
            {
                // The property picks the DJB2 or SDBM hash from the current Version.
                ScreenName = value.StringObject;
            }
            
            // Zero, negative and non-integer codes are skipped, so the error stays null, and the
            // message is then ignored too.
            if (reader.TryGetValue(ParameterErrorCode, out value) && value.IsInteger && 0L < value.IntegerObject)
            {
                _errorCode = GlimpseDetailsRecord.ValidateIntNullable(value, "error-code", this);

                // The message is read only inside the error-code branch, so a message without a
                // valid code is dropped.
                if (HasError && reader.TryGetValue(ParameterErrorMessage, out value) && value.IsString)
                {
                    ErrorMessage = value.StringObject;
                }
            }

            if (reader.TryGetValue(ParameterResponseContentSize, out value) && value.IsInteger)
            {
                _responseContentSize = GlimpseDetailsRecord.ValidateUInt(value, "response-content-size", this);
            }

            if (reader.TryGetValue(ParameterRedirections, out value) && value.IsInteger)
            {
                _redirections = GlimpseDetailsRecord.ValidateByte(value, "redirections", this);
            }

            // No type check here; the value is passed as is to ValidateTimingUShortNullable along
            // with a label and this instance, and the same holds for the timings below.
            if (reader.TryGetValue(ParameterRedirectTime, out value))
            {
                this._redirectTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, "redirect", this);
            }

            if (reader.TryGetValue(ParameterWaitTime, out value))
            {
                _waitTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, "wait", this);
            }

            if (reader.TryGetValue(ParameterConnectTime, out value))
            {
                _connectTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, "connect", this);
            }

            if (reader.TryGetValue(ParameterDnsTime, out value))
            {
                _dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, ParameterDnsTime, this);
            }

            if (reader.TryGetValue(ParameterSendTime, out value))
            {
                _sendTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, "send", this);
            }

            if (reader.TryGetValue(ParameterSslTime, out value))
            {
                _sslTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, ParameterSslTime, this);
            }

            if (reader.TryGetValue(ParameterReceiveTime, out value))
            {
                _receiveTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(value, "receive", this);
            }

            // "ind" and "tra" hold the indicator and tracepoint dictionaries; insight data is
            // created only when one of them is present.
            if (reader.TryGetValue("ind", out value) && value.IsDictionary)
            {
                if (_insightData == null)
                    _insightData = new GlimpseInsightData();

                _insightData.ReadInsightIndicators(value.DictionaryObject);
            }

            if (reader.TryGetValue("tra", out value) && value.IsDictionary)
            {
                if (_insightData == null)
                    _insightData = new GlimpseInsightData();

                _insightData.ReadInsightTracepoints(value.DictionaryObject);
            }

            // The integer is cast to ushort without a type check.
            if (reader.TryGetValue(ParameterMobileCarrierCode, out value))
            {
                _mobileCarrierCode = (ushort) value.IntegerObject;
            }

            if (reader.TryGetValue(ParameterMobileNetworkCode, out value))
            {
                _mobileNetworkCode = (ushort) value.IntegerObject;
            }

            if (reader.TryGetValue(ParameterRadioAccessTechnology, out value))
            {
                // Assigned through the property, so a number outside the enumeration becomes
                // Unknown.
                RadioAccessTechnology = (AvailableRadioAccessTechnologyType) (int) value.IntegerObject;
            }
        }

        /// <summary>
        /// Resets everything Read, JSON Read and Randomize may fill. Version, _readFromJson and
        /// _mobileRecord are left as they are.
        /// </summary>
        public void Clear()
        {
            // Clears the invalid-input marker.
            HasInvalidInput = false;

            _bitFlags = 0x00;
            _errorCode = null;
            _errorMessage = null;
            _insightData = null;
            _mobileCarrierCode = 0;
            _mobileNetworkCode = 0;
            _pageGroupIndex = 0;
            _radioAccessTechnology = AvailableRadioAccessTechnologyType.None;
            _receiveTimeMSec = null;
            _redirections = 0;
            _redirectTimeMSec = null;
            _responseContentSize = 0U;
            _screenName = null;
            _screenNameHashDJB2 = null;
            _screenNameHashSDBM = 0U;
            _timestamp = DateTime.MinValue;
            _waitTimeMSec = null;
            _connectTimeMSec = null;
            _dnsTimeMSec = null;
            _sendTimeMSec = null;
            _sslTimeMSec = null;
            _url = null;
            _urlHashDJB2 = 0UL;
            // Clearing the unprepared URL stops ApplyInsightSetUrlAdjustments from rebuilding a
            // URL that belongs to earlier data.
            _urlOriginal = null;
        }

        #endregion Methods - Instance - Virtuals

        /// <summary>
        /// Builds an HTML key/value table for inspection. The URL and screen-name hashes are always
        /// listed, the other rows only when set.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // The hash row is first and unconditional, so even a record without stored URL text
            // shows which URL it refers to.
            writer.TableKeyValueRecord("URL (Hash-DBJ2)", _urlHashDJB2);

            if (IsValidTimestamp)
                writer.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.Display));

            if (!string.IsNullOrEmpty(_url))
                writer.TableKeyValueRecord("URL", _url);

            if (0 < _pageGroupIndex)
                writer.TableKeyValueRecord("Page-Group-Index", _pageGroupIndex);

            writer.TableKeyValueRecord("Screen-Name (Hash-SDBM)", _screenNameHashSDBM);

            if (!string.IsNullOrEmpty(_screenName))
                writer.TableKeyValueRecord("Screen-Name", _screenName);

            if (0 < _bitFlags)
                writer.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false, true));

            if (HasError)
            {
                writer.TableKeyValueRecord("Error-Code", _errorCode);

                if (!string.IsNullOrEmpty(_errorMessage))
                    writer.TableKeyValueRecord("Error-Message", _errorMessage);
            }

            if (0U < _responseContentSize)
                writer.TableKeyValueRecord("Document-File-Size", _responseContentSize);

            // The redirect time is shown only when there was at least one redirect, even if a
            // redirect time is set.
            if (0 < _redirections)
            {
                writer.TableKeyValueRecord("Redirections", _redirections);

                if (_redirectTimeMSec.HasValue)
                    writer.TableKeyValueRecord("Redirect-Time", _redirectTimeMSec.Value);
            }

            if (_waitTimeMSec.HasValue)
                writer.TableKeyValueRecord("Wait-Time", _waitTimeMSec.Value);

            if (_connectTimeMSec.HasValue)
                writer.TableKeyValueRecord("Connect-Time", _connectTimeMSec.Value);

            if (_dnsTimeMSec.HasValue)
                writer.TableKeyValueRecord("Dns-Time", _dnsTimeMSec.Value);

            if (_sendTimeMSec.HasValue)
                writer.TableKeyValueRecord("Send-Time", _sendTimeMSec.Value);

            if (_sslTimeMSec.HasValue)
                writer.TableKeyValueRecord("Ssl-Time", _sslTimeMSec.Value);

            if (_receiveTimeMSec.HasValue)
                writer.TableKeyValueRecord("Receive-Time", _receiveTimeMSec.Value);

            if (_insightData != null)
                writer.Append(_insightData.GetMonitorContent(format));

            if (_mobileCarrierCode != 0)
                writer.TableKeyValueRecord("Mobile-Carrier-Code", _mobileCarrierCode);

            if (_mobileNetworkCode != 0)
                writer.TableKeyValueRecord("Mobile-Network-Code", _mobileNetworkCode);

            if (_radioAccessTechnology != AvailableRadioAccessTechnologyType.None)
                writer.TableKeyValueRecord("Radio-Access-Technology", _radioAccessTechnology);

            return writer.ToString();
        }

        /// <summary>
        /// Compares field by field. When either side came from JSON, it compares only what JSON can
        /// carry.
        /// </summary>
        public bool Equals(GlimpseMobileRequestData other)
        {
            // One JSON-loaded side is enough to relax the comparison, so a JSON record can equal
            // the binary record it was derived from.
            var fromJson = _readFromJson || other._readFromJson;

            // Base data, flags and page group index are skipped for JSON because the JSON writer
            // never emits them. When neither side is JSON and this side lacks StoreUrl, only the
            // URL hashes are compared, because a binary Read then leaves _url null; otherwise the
            // URL strings are compared. Screen names work the same way with StoreScreenName,
            // comparing both hashes with a null DJB2 hash treated as 0.
            return (fromJson || base.Equals(other))
                   && (fromJson || _bitFlags.Equals(other._bitFlags))
                   && _timestamp.Equals(other._timestamp)
                   && _errorCode.Equals(other._errorCode)
                   && string.Equals(_errorMessage, other._errorMessage)
                   && ObjectUtility.Equals(_insightData, other._insightData)
                   && (!fromJson && !StoreUrl ? _urlHashDJB2.Equals(other._urlHashDJB2) : string.Equals(_url, other._url))
                   && ((!fromJson && !StoreScreenName
                           ? _screenNameHashDJB2.GetValueOrDefault().Equals(other._screenNameHashDJB2.GetValueOrDefault()) &&
                             _screenNameHashSDBM.Equals(other._screenNameHashSDBM)
                           : string.Equals(_screenName, other._screenName))
                       && _responseContentSize.Equals(other._responseContentSize)
                       && _redirectTimeMSec.Equals(other._redirectTimeMSec)
                       && _waitTimeMSec.Equals(other._waitTimeMSec)
                       && _connectTimeMSec.Equals(other._connectTimeMSec)
                       && _dnsTimeMSec.Equals(other._dnsTimeMSec)
                       && _sendTimeMSec.Equals(other._sendTimeMSec)
                       && _sslTimeMSec.Equals(other._sslTimeMSec)
                       && _receiveTimeMSec.Equals(other._receiveTimeMSec)
                       && _redirections.Equals(other._redirections)
                       && (fromJson || _pageGroupIndex.Equals(other._pageGroupIndex))
                       && _mobileCarrierCode.Equals(other._mobileCarrierCode)
                       && _mobileNetworkCode.Equals(other._mobileNetworkCode)
                       && _radioAccessTechnology.Equals(other._radioAccessTechnology));
        }

        /// <summary>
        /// Builds a random record for tests. The version gates mirror Write, so the result
        /// round-trips through the binary layout of its chosen version.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            // Version is set first because the screen-name hash and the later version gates depend
            // on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);

            // Assigned through the property so the hash matching the version just chosen is
            // computed.
            ScreenName = RandomizeUtility.RandomString(parameters, RandomizeScreenName);
            Url = "http" + (IsSsl ? "s" : string.Empty) + "://www." +
                  RandomizeUtility.RandomString(parameters, RandomizeUrl) + ".com";

            _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);

            // The error message is generated only with a code, so a random record never has a
            // message without an error.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorCode))
            {
                _errorCode = RandomizeUtility.RandomInt(parameters, RandomizeErrorCode);
                ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
            }

            _responseContentSize = RandomizeUtility.RandomUInt(parameters, RandomizeResponseContentSize);

            _redirections = RandomizeUtility.RandomByte(parameters, RandomizeRedirections);

            // A redirect time is drawn only when there were redirects, and a drawn 0 is stored as
            // absent.
            if (0 < _redirections)
            {
                _redirectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeRedirectTimeMSec);

                if (0 == _redirectTimeMSec)
                    _redirectTimeMSec = null;
            }

            // A draw of 0 becomes null here and for the timings below; a null value makes the
            // comparison false, so it stays null.
            _waitTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeWaitTimeMSec);

            if (0 >= _waitTimeMSec)
                _waitTimeMSec = null;

            // The four extra timings only exist from version 4, so older random records leave them
            // null, as Read would.
            if (Version > 3)
            {
                _connectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeConnectTimeMSec);

                if (0 >= _connectTimeMSec)
                    _connectTimeMSec = null;

                _dnsTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDnsTimeMSec);

                if (0 >= _dnsTimeMSec)
                    _dnsTimeMSec = null;

                _sendTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeSendTimeMSec);

                if (0 >= _sendTimeMSec)
                    _sendTimeMSec = null;

                _sslTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeSslTimeMSec);

                if (0 >= _sslTimeMSec)
                    _sslTimeMSec = null;
            }

            _receiveTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeReceiveTimeMSec);

            if (0 >= _receiveTimeMSec)
                _receiveTimeMSec = null;

            // Insight data is kept only if the random generator actually produced indicators or
            // tracepoints.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInsightData))
            {
                _insightData = RandomizeUtility.RandomizeObject<GlimpseInsightData>(parameters);

                if (!_insightData.HasData) // Reset to null if no random insight collected
                    _insightData = null;
            }

            var version = Version;

            // Page group index for versions above 1, and the carrier trio for versions above 2,
            // matching the fields each version's layout contains.
            if (version > 1)
            {
                _pageGroupIndex = RandomizeUtility.RandomByte(parameters, RandomizePageGroupIndex);

                if (version > 2)
                {
                    _mobileCarrierCode = RandomizeUtility.RandomUShort(parameters, RandomizeMobileCarrierCode);
                    _mobileNetworkCode = RandomizeUtility.RandomUShort(parameters, RandomizeMobileNetworkCode);
                    // Goes through the property so a random byte that is not an enum value becomes
                    // Unknown.
                    RadioAccessTechnology = (AvailableRadioAccessTechnologyType) RandomizeUtility.RandomByte(parameters, RandomizeRadioAccessTechnology);
                }
            }
        }

        #endregion Methods - Instance

        #region Methods - Instance - Flags

        /// <summary>
        /// True when any bit of the mask is set, e.g. GetFlag(StoreUrl | StoreScreenName) is true
        /// if only StoreUrl is set.
        /// </summary>
        public bool GetFlag(Flags flag)
        {
            return 0 < (_bitFlags & (byte) flag);
        }

        /// <summary>
        /// A mask with several bits sets or clears all of them at once. Example: flags 0b011 with
        /// SetFlag(StoreUrl, false) gives 0b011 &amp; ~0b010 = 0b001.
        /// </summary>
        public void SetFlag(Flags flag, bool add)
        {
            if (add)
                _bitFlags |= (byte) flag;
            else
                _bitFlags &= (byte) ~flag;
        }

        #endregion Methods - Instance - Flags

        #region Methods - Instance - Aggregators

        /// <summary>
        /// Returns null for any metric type without a case below, and for timings that were not
        /// measured.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? metric = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.InsightIndicators:
                    {
                        // Null when there is no insight data or the indicator is not found by the
                        // helper's indicator id.
                        metric = _insightData?.GetIndicatorValue(helperData.InsightIndicatorId);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Step_Request_Count:
                    {
                        // Every request counts once for the step request count.
                        metric = 1;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Request_Count:
                case AvailablePartitionTestReportMetricType.Request_Errors:
                    {
                        metric = HasError ? 1 : 0;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_ReceiveTime:
                    {
                        metric = _receiveTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Redirections_Count:
                    {
                        metric = _redirections;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_RedirectTime:
                    {
                        metric = _redirectTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Content_FileSize:
                    {
                        // Capped at int.MaxValue, e.g. a size of 3,000,000,000 reports
                        // 2,147,483,647.
                        metric = Math.Min(int.MaxValue, _responseContentSize);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Content_Performance:
                    {
                        // Uses the redirect + wait + receive sum, which is 0 rather than null when
                        // none were measured.
                        metric = ResponseTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_WaitTime:
                    {
                        metric = _waitTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_ConnectTime:
                    {
                        metric = _connectTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_DnsTime:
                    {
                        metric = _dnsTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_SendTime:
                    {
                        metric = _sendTimeMSec;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_SslTime:
                    {
                        metric = _sslTimeMSec;
                        break;
                    }
            }

            return metric;
        }

        /// <summary>
        /// Feeds this request's value for the given metric into measurement; the result says
        /// whether anything was aggregated, and it is false for unhandled metric types.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            bool aggregated = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.InsightIndicators:
                    {
                        // Without insight data nothing is aggregated and the result is false.
                        aggregated = _insightData?.AggregateMeasurement(measurement, helperData) ?? false;
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Step_Request_Count:
                    {
                        // The counter is incremented unconditionally for every request.
                        aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Request_Count:
                case AvailablePartitionTestReportMetricType.Request_Errors:
                    {
                        aggregated = GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_ReceiveTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _receiveTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Redirections_Count:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int) _redirections, helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_RedirectTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _redirectTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Content_FileSize:
                    {
                        // The unsigned size is widened to long so values above int.MaxValue are
                        // kept in full.
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (long) _responseContentSize,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Content_Performance:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, ResponseTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_WaitTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _waitTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_ConnectTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _connectTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_DnsTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _dnsTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_SendTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _sendTimeMSec,
                            helperData);
                        break;
                    }

                case AvailablePartitionTestReportMetricType.Timing_SslTime:
                    {
                        aggregated = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int?) _sslTimeMSec,
                            helperData);
                        break;
                    }
            }

            return aggregated;
        }

        /// <summary>
        /// Maps a report filter type to this request's grouping key. Types not handled here go to
        /// the mobile record, and the key is null when there is none.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;

            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.GlimpseMobileRequestInsightTracepoints:
                {
                    // An empty string instead of null keeps requests without tracepoints together
                    // under one key.
                    result = _insightData?.GetAllTracepointValues(true) ?? string.Empty;
                    break;
                }

                case AvailableLightCustomReportNonDateKey.RadioAccessTechnology:
                {
                    result = MobileCarrierNetwork;
                    break;
                }

                case AvailableLightCustomReportNonDateKey.HeatIcon:
                    {
                        result = (int) _radioAccessTechnology;
                        break;
                    }

                case AvailableLightCustomReportNonDateKey.HeatSlot:
                {
                    result = _pageGroupIndex;
                    break;
                }

                case AvailableLightCustomReportNonDateKey.HeatOperation:
                {
                    // HeatOperation keys come only from the caller's delegate, which receives this
                    // request and the filter.
                    result = delGenerateObject.Invoke(this, filter);
                    break;
                }

                case AvailableLightCustomReportNonDateKey.GlimpseMobileScreenName:
                case AvailableLightCustomReportNonDateKey.GlimpseMobilePageGroupName:
                {
                    // The screen name and page group name come from the delegate, with an empty
                    // string when it returns null.
                    result = delGenerateObject.Invoke(this, filter) ?? string.Empty;
                    break;
                }

                case AvailableLightCustomReportNonDateKey.InsightTracepoint:
                {
                    // Uses the filter's associated object as the tracepoint id, or 0 when that id
                    // is null.
                    result = _insightData != null
                        ? _insightData.GetTracepointValue(filter.FilterAssociatedObjectId.GetValueOrDefault())
                        : string.Empty;
                    break;
                }

                // Filter types not handled here go to the attached mobile record.
                default:
                {
                    if (_mobileRecord != null)
                    {
                        result = _mobileRecord.GetDimensionKey(filter, delGenerateObject);
                    }

                    break;
                }
            }

            return result;
        }

        #endregion Methods - Instance - Aggregators

        #region Page Group

        /// <summary>
        /// Index 0 means no page group, so no lookup is made; a null site also gives null.
        /// </summary>
        public FeederGlimpseSitePageGroup GetPageGroupFromPageGroupIndex(FeederGlimpseSite site)
        {
            if (_pageGroupIndex == 0)
                return null;

            return site?.LookupPageGroupByIndex(_pageGroupIndex);
        }

        /// <summary>
        /// Returns 0 both for index 0 and when the site is null or the lookup returns null.
        /// </summary>
        public int GetPageGroupIdFromPageGroupIndex(FeederGlimpseSite site)
        {
            if (_pageGroupIndex == 0)
                return 0;

            return site?.LookupPageGroupId(_pageGroupIndex) ?? 0;
        }

        #endregion Page Group

        #region Methods - Instance - Macros

        /// <summary>
        /// The macro table built in InitializeMacros is tried first, then insight-data macros. A
        /// keyword matching neither returns false with a null result.
        /// </summary>
        public bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            // Lowercased because every key in the macro table was stored lowercased.
            keyword = keyword.ToLower();

            if (DictionaryGetMacroValues.TryGetValue(keyword, out var getMacroValue))
            {
                // A null value, such as a record macro with no record attached, becomes an empty
                // string, but the macro still counts as handled.
                result = getMacroValue.Invoke(this) ?? string.Empty;
                return true;
            }

            // Insight macros are reached only when insight data exists; otherwise the method falls
            // through to false.
            if (_insightData != null && GlimpseInsightData.CanHandleMacro(keyword))
            {
                return _insightData.HandleMacros(keyword, parameters, out result);
            }

            result = null;
            return false;
        }

        #endregion Methods - Instance - Macros

        #region Methods - Public

        /// <summary>
        /// Clears both bits in one call: ~(2 | 4) masks them off and leaves IsSsl untouched.
        /// </summary>
        public void ResetStoreUrlScreenNameFlags()
        {
            SetFlag(Flags.StoreUrl | Flags.StoreScreenName, false);
        }

        #endregion Methods - Public

        /// <summary>
        /// Applies the site's insight rules when a package is given, then may rebuild the URL under
        /// the site's URL rules.
        /// </summary>
        public void ApplyInsightSetUrlAdjustments(FeederGlimpseSite site, FeederGlimpseSitePackage package)
        {
            if (package != null && _insightData != null)
                _insightData.ApplyInsight(site, package);

            // The three site settings decide below whether the URL needs preparing again.
            var keepUrlParameters = site.DoKeepUrlParameters;
            var preventTruncatedUrls = site.DoPreventTruncatedUrls;
            var customTruncatedUrlRegex = site.HasCustomTruncatedUrlsRegex ? site.ValidateByCustomTruncateUrls : (Func<string, string>) null;
            
            // The URL is rebuilt only when the raw URL is known and a site rule for parameters or
            // truncation applies; otherwise the existing prepared URL and hash stay. A null site throws before this.
            if (_urlOriginal != null && ((preventTruncatedUrls || customTruncatedUrlRegex != null) || keepUrlParameters))
                SetUrl(_urlOriginal, site);
        }

        /// <summary>
        /// Creates empty insight data on demand. It stays attached even if the add is rejected, so
        /// HasInsightData becomes true either way.
        /// </summary>
        public bool AddInsightIndicator(int id, float value, byte maxIndicators = 30)
        {
            if (_insightData == null)
                _insightData = new GlimpseInsightData();

            return _insightData.AddIndicator(id, value, maxIndicators);
        }

        /// <summary>
        /// Same lazy creation as the id-based overload; the token is resolved by
        /// GlimpseInsightData.
        /// </summary>
        public bool AddInsightIndicatorByToken(string id, float value)
        {
            if (_insightData == null)
                _insightData = new GlimpseInsightData();

            return _insightData.AddIndicatorByToken(id, value);
        }

        public bool AddInsightTracepoint(int id, string value, byte maxTracepoints = 30)
        {
            if (_insightData == null)
                _insightData = new GlimpseInsightData();

            return _insightData.AddTracepoint(id, value, maxTracepoints);
        }

        public bool AddInsightTracepointByToken(string id, string value)
        {
            if (_insightData == null)
                _insightData = new GlimpseInsightData();

            return _insightData.AddTracepointByToken(id, value);
        }

        /// <summary>
        /// The single place where the URL, its SSL flag and its hash are set together. The optional
        /// site lets PrepareUrlForHashDJB2 apply site rules.
        /// </summary>
        public void SetUrl(string url, FeederGlimpseSite site = null)
        {
            // Keeps the unprepared value so ApplyInsightSetUrlAdjustments can redo preparation
            // later with a site.
            _urlOriginal = url;

            IsSsl = !string.IsNullOrEmpty(_urlOriginal) && _urlOriginal.StartsWith("https://");

            // Stores the prepared form, not the raw input, with its DJB2 hash; after this, _url
            // may differ from what was passed in.
            _url = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_urlOriginal, site, out _urlHashDJB2, 1000);
        }

        #region Methods - Instance Vars

        /// <summary>
        /// Set only by SetUrl. Clear resets it, and the copy constructor does not copy it.
        /// </summary>
        private string _urlOriginal; // never serialized

        #endregion Methods - Instance Vars

        /// <summary>
        /// Call only after anything that still needs the text. Once it is dropped, Equals and Write
        /// rely on the hash alone, which matches what Write keeps when the Store flag is off.
        /// </summary>
        public void PrepareForCache()
        {
            // Reset for cache to reduce memory size

            if (_urlHashDJB2 > 0UL && !StoreUrl)
                _url = null;

            // A null DJB2 hash makes the comparison false, so a version-1 record keeps its name
            // here.
            if (_screenNameHashDJB2 > 0UL && !StoreScreenName)
                _screenName = null;
        }
    }
}
