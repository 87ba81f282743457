/*
 * Represents one collected measurement as a shared header (user, session, timestamp, sample rate,
 * client IP, geography, sonar location and logger timestamp) plus at most one child record, chosen
 * by the monitor type. ClassicWeb records get a web details child; trace route, ping, single
 * object, bandwidth, Nprobe and R-factor types each get their own endpoint child.
 * CreateInstanceForMonitorType keeps that pairing and runs once the type is known: in the binary
 * paths for version 16 and up, in JSON reading, in Randomize, and in the registered dimension and
 * metric getters. Most web-facing properties only forward to the web child and read as null, zero
 * or false without one. Static helpers build string and tuple keys, check JSON numbers against
 * ranges while recording failures on an IInvalidInput sink, and feed values into plain or sampled
 * measurements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser {
    [Serializable]
    [DataContract]
    public partial class GlimpseDetailsRecord : BaseVersionedData,
        ICloneable, IComparable<GlimpseDetailsRecord>, IEquatable<GlimpseDetailsRecord>, IGlimpseRecord, IInvalidInput,
        IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData, IReportDimensionData,
        IReportDimensionRegistered {
        #region Public Constants

        /// <summary>
        /// The binary layout changes with Version. From 16 the monitor-type byte is written and
        /// picks the child, and from 17 the sonar location follows. Below 18, ping and single
        /// object types fall back to ClassicWeb. Above 18 the endpoint header carries the
        /// instantaneous id. Version 20 writes LoggerTimestamp in dynamic form after the child, and
        /// 21 writes it in fixed form after the sonar location. Several checks are written relative
        /// to this constant (CurrentVersionValue - 1, - 3), so raising it shifts which stored
        /// versions those checks match.
        /// </summary>
        public const byte CurrentVersionValue = 21;
        /// <summary>
        /// Versions up to and including this one hold only a web record, with no monitor-type byte
        /// in front of it. The binary paths and DoesVersionSupportMultipleMonitorTypes test for
        /// this value plus one.
        /// </summary>
        public const byte LastVersionBeforeMultipleMonitorTypes = 15;
        /// <summary>
        /// Every string key below joins decimal values with this character. A negative value
        /// therefore brings its own leading '-', which TryGetKeyComponents would read as an extra
        /// component, e.g. user -5 turns "-5-7-2-3-T" into six parts and the parse fails.
        /// </summary>
        public const char KeySeparator = '-';
        /// <summary>
        /// Short JSON keys used by the JSON Read and Write methods. The monitor-type key is written
        /// only for types other than ClassicWeb. The internal IP key is read but never written
        /// back.
        /// </summary>
        public const string ParameterMonitorType = "m";
        public const string ParameterInstantaneousId = "ii";
        public const string ParameterLoggerTimestamp = "_lt";
        public const string ParameterSessionId = "si";
        public const string ParameterSiteId = "di";
        public const string ParameterTimestampOverride = "t";
        public const string ParameterUserId = "ui";
        public const string ParameterInternalIpAddress = "iip";
        public const string ParameterVersionJavascriptProvider = "v";
        public const string ParameterSonarLocationId = "_sl";
        public const string ParameterSonarNetworkDeviceTypeId = "nd";
        public const string ClassName = "GlimpseDetailsRecord";
        public const string RandomizeVersionKey = "GlimpseDetailsRecord.Version";
        public const string RandomizeHasGeoIPDataKey = "GlimpseDetailsRecord.HasGeoIPData";
        public const string RandomizeHasInstantaneousIdKey = "GlimpseDetailsRecord.HasInstantaneousId";
        public const string RandomizeHasSonarNetworkDeviceKey = "GlimpseDetailsRecord.HasSonarNetworkDevice";
        public const string RandomizeHasSonarLocationIdKey = "GlimpseDetailsRecord.HasSonarLocationId";
        public const string RandomizeHasTimestampKey = "GlimpseDetailsRecord.HasTimestamp";
        public const string RandomizeHasLoggerTimestampKey = "GlimpseDetailsRecord.HasLoggerTimestamp";
        public const string RandomizeHasTraceRouteSummaryKey = "GlimpseDetailsRecord.HasTraceRouteSummary";
        public const string RandomizeHasUserIPAddressKey = "GlimpseDetailsRecord.HasUserIPAddress";
        public const string RandomizeInstantaneousIdKey = "GlimpseDetailsRecord.InstantaneousId";
        public const string RandomizeMonitorTypeKey = "GlimpseDetailsRecord.MonitorType";
        public const string RandomizeNonWebFlagsKey = "GlimpseDetailsRecord.NonWebFlags";
        public const string RandomizeSampleRateKey = "GlimpseDetailsRecord.SampleRate";
        public const string RandomizeSessionIdKey = "GlimpseDetailsRecord.SessionId";
        public const string RandomizeSiteIdKey = "GlimpseDetailsRecord.SiteId";
        public const string RandomizeSonarNetworkDeviceIdKey = "GlimpseDetailsRecord.SonarNetworkDevice";
        public const string RandomizeSonarLocationIdKey = "GlimpseDetailsRecord.SonarLocationId";
        public const string RandomizeTimestampKey = "GlimpseDetailsRecord.Timestamp";
        public const string RandomizeUserIdKey = "GlimpseDetailsRecord.UserId";
        public const int NotFoundId = 0;

        #endregion

        #region Private Constants

        private const int JsonDictionaryInitialSize = 43;
        private const char MonitorTypeErrorCodeSeparator = '-';
        private const int MaxTimingMSecDefault = 300000;
        private const int MaxScreenDimension = 10000;

        /// <summary>
        /// Sums the digit widths StringUtility gives for each part plus one character per
        /// separator. Here that is two longs (user, ticks), one int (session), two ushorts (page
        /// view, view count) and four separators, the same five parts GetKeyRecordString joins.
        /// </summary>
        private static readonly int KeyRecordStringMaxLength = (2 * StringUtility.LongDecimalDigitsLength) +
                                                               (StringUtility.IntDecimalDigitsLength) +
                                                               (2 * StringUtility.UshortDecimalDigitsLength) + 4;

        /// <summary>
        /// Same sum for GetKeySessionString: a long user, an int session, two byte-sized indexes
        /// and three separators.
        /// </summary>
        private static readonly int KeySessionStringMaxLength = StringUtility.LongDecimalDigitsLength +
                                                                StringUtility.IntDecimalDigitsLength +
                                                                (2 * StringUtility.ByteDecimalDigitsLength) + 3;

        /// <summary>
        /// Width of GetKeyUserSessionString output: a long user, an int session and one separator.
        /// The next field adds a separator and a byte-sized monitor type to it.
        /// </summary>
        private static readonly int KeySessionUserStringMaxLength = StringUtility.LongDecimalDigitsLength +
                                                                    StringUtility.IntDecimalDigitsLength + 1;

        private static readonly int KeySessionUserMonitorStringMaxLength = KeySessionUserStringMaxLength + 1 +
                                                                           StringUtility.ByteDecimalDigitsLength;

        /// <summary>
        /// Two int widths plus the 'x' that GetKeyScreenDimensions puts between width and height.
        /// </summary>
        private static readonly int KeyScreenDimensionsMaxLength = (2 * StringUtility.IntDecimalDigitsLength) + 1;

        /// <summary>
        /// Width of GetSiteViewString output: int site, long user, int session, two ushorts and
        /// four separators. The field after it drops the site and one separator to match
        /// GetViewString.
        /// </summary>
        private static readonly int KeySiteViewStringMaxLength = StringUtility.LongDecimalDigitsLength +
                                                                 (2 * StringUtility.IntDecimalDigitsLength) +
                                                                 (2 * StringUtility.UshortDecimalDigitsLength) + 4;

        private static readonly int KeyViewStringMaxLength = StringUtility.LongDecimalDigitsLength +
                                                             (StringUtility.IntDecimalDigitsLength) +
                                                             (2 * StringUtility.UshortDecimalDigitsLength) + 3;

        /// <summary>
        /// Width of GetErrorCodeDimensionString output: the monitor type in byte digits, the error
        /// code in int digits and one separator.
        /// </summary>
        private static readonly int MonitorTypeErrorCodeLength = StringUtility.ByteDecimalDigitsLength +
                                                                 StringUtility.IntDecimalDigitsLength + 1;

        // randomize keys
        internal static readonly RandomizeParameter RandomizeHasSonarNetworkDevice = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasSonarNetworkDevice"
        );

        internal static readonly RandomizeParameter RandomizeSonarNetworkDeviceId = new RandomizeParameter(
            "GlimpseDetailsRecord.SonarNetworkDevice",
            1, 10000
        );

        internal static readonly RandomizeParameter RandomizeSessionId = new RandomizeParameter(
            "GlimpseDetailsRecord.SessionId",
            5000000, 9999999
        );

        internal static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(
            "GlimpseDetailsRecord.UserId",
            1000000, 9999999
        );

        /// <summary>
        /// Randomize takes the record Version from this parameter. Every later version-dependent
        /// branch in Randomize then keys off the drawn value, so generated records follow the
        /// matching binary layout.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey,
            21);

        private static readonly RandomizeParameter RandomizeHasGeoIPData = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasGeoIPData");

        private static readonly RandomizeParameter RandomizeHasInstantaneousId = new BooleanRandomizeParameter(
            RandomizeHasInstantaneousIdKey,
            20);

        private static readonly RandomizeParameter RandomizeHasSonarLocationId = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasSonarLocationId");

        private static readonly RandomizeParameter RandomizeHasTimestamp = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasTimestamp");

        private static readonly RandomizeParameter RandomizeHasLoggerTimestamp = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasLoggerTimestamp");

        private static readonly RandomizeParameter RandomizeHasTraceRouteSummary = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasTraceRouteSummary",
            50
        );

        private static readonly RandomizeParameter RandomizeHasUserIPAddress = new BooleanRandomizeParameter(
            "GlimpseDetailsRecord.HasUserIPAddress");

        private static readonly RandomizeParameter RandomizeInstantaneousId = new RandomizeParameter(
            "GlimpseDetailsRecord.InstantaneousId",
            1, Int32.MaxValue
        );

        private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter(
            "GlimpseDetailsRecord.MonitorType",
            1, 1, 1, 1, 1, 1, 9, 8, 2, 36, 40, 43
        );

        private static readonly RandomizeParameter RandomizeNonWebFlags = new RandomizeParameter(
            "GlimpseDetailsRecord.NonWebFlags",
            0, 0, 0, 0, 2
        );

        /// <summary>
        /// Randomize divides the drawn integer by 10000.0. A draw of 2500 gives a sample rate of
        /// 0.25, for which SampleRateFactor returns 4.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSampleRate = new RandomizeParameter(
            "GlimpseDetailsRecord.SampleRate",
            1, 10000
        );

        private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(
            "GlimpseDetailsRecord.SiteId",
            1, 10000
        );

        private static readonly RandomizeParameter RandomizeSonarLocationId = new RandomizeParameter(
            "GlimpseDetailsRecord.SonarLocationId",
            1, 10000
        );

        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(
            "GlimpseDetailsRecord.Timestamp",
            1, 1000
        );

        /// <summary>
        /// Dimensions every record reports whatever its monitor type. RegisteredDimensions copies
        /// them into a new list and then appends the child's own. Entries with no case of their own
        /// in GetDimensionKey, such as UserAgentHashSDBM, reach the child through its default
        /// branch.
        /// </summary>
        internal static readonly List<AvailableLightCustomReportNonDateKey> RegisteredDimensionsStatic =
            new List<AvailableLightCustomReportNonDateKey> {
                AvailableLightCustomReportNonDateKey.Ip,
                AvailableLightCustomReportNonDateKey.ContinentContinentISO2Hash,
                AvailableLightCustomReportNonDateKey.CountryHash,
                AvailableLightCustomReportNonDateKey.DeviceType,
                AvailableLightCustomReportNonDateKey.ConnectionType,
                AvailableLightCustomReportNonDateKey.ContinentCountryGeonameId,
                AvailableLightCustomReportNonDateKey.Timestamp,
                AvailableLightCustomReportNonDateKey.UserAgentHashSDBM,
                AvailableLightCustomReportNonDateKey.DisplayTestType,
                AvailableLightCustomReportNonDateKey.BrowserType,
                AvailableLightCustomReportNonDateKey.Continent,
                AvailableLightCustomReportNonDateKey.ErrorType,
                AvailableLightCustomReportNonDateKey.ErrorCode,
                AvailableLightCustomReportNonDateKey.OperatingSystemFamily,
                AvailableLightCustomReportNonDateKey.GlimpseKey,
                AvailableLightCustomReportNonDateKey.HasWaterfall,
                AvailableLightCustomReportNonDateKey.ContinentContinentISO2Geonameid,
                AvailableLightCustomReportNonDateKey.ContinentCountryGeonameIdCityGeonameIdCityName,
                AvailableLightCustomReportNonDateKey.DataPointSourceType,
                AvailableLightCustomReportNonDateKey.ContinentContinentISO2,
                AvailableLightCustomReportNonDateKey.ContinentCountryGeonameIdCityGeonameId,
                AvailableLightCustomReportNonDateKey.ContinentGeonameId,
                AvailableLightCustomReportNonDateKey.OperatingSystem,
                AvailableLightCustomReportNonDateKey.UserId
            };

        #endregion

        #region Public Enumerations

        /// <summary>
        /// Bits kept in _nonWebBitFlags for records without a web child. Web records keep the dirty
        /// and waterfall state in the web child instead, and IsDirty and HasWaterfall pick the
        /// store by whether that child exists.
        /// </summary>
        [Flags]
        public enum NonWebFlags {
            None = 0,
            IsDirty = 1,
            HasWaterfallStorage = 2
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Defaults to ClassicWeb, so a record from the parameterless constructor counts as a web
        /// record until a type is set. Binary Read assigns this field directly from the stored
        /// byte, without the filtering the MonitorType setter applies.
        /// </summary>
        private AvailableMonitorType _monitorType = AvailableMonitorType.ClassicWeb;

        #region Records

        /// <summary>
        /// Only the endpoint header carries this byte in binary form; the web layout never writes
        /// it. Randomize therefore zeroes it for web records so that a write and read round trip
        /// still passes Equals.
        /// </summary>
        private byte _nonWebBitFlags;

        #endregion

        /// <summary>
        /// DateTime.MinValue means unset. JSON Write omits it, TimestampOverrideUtc returns null,
        /// monitor content shows a blank cell, and a record split off by
        /// SplitRecordIntoPrimaryAndContinuation keeps it unset.
        /// </summary>
        private DateTime _timestampUtc;

        /// <summary>
        /// Zero after the parameterless constructor but 1.0 after Clear. SampleRateFactor turns a
        /// zero or negative rate into a factor of 1.
        /// </summary>
        private float _sampleRate;

        #region Optional Records

        private GlimpseGeographyIpRangeFlyweight _geographyIpRangeData;
        /// <summary>
        /// CreateInstanceForMonitorType keeps at most one of _webRecord and _endpointRecord set,
        /// and points the child's DetailsRecord back at this record. Direct assignment through the
        /// typed setters skips that step until the next call.
        /// </summary>
        private GlimpseWebDetailsRecord _webRecord;
        private IGlimpseEndpointRecord _endpointRecord;

        #endregion

        #region Key Fields

        private int _sessionId;
        private int _sonarLocationId;
        private long _userId;

        #endregion

        /// <summary>
        /// Read and written in JSON under ParameterSonarNetworkDeviceTypeId and written only when
        /// not Undefined. CopyFrom, Clear and Equals leave it alone.
        /// </summary>
        private AvailableGlimpseSonarNetworkDeviceType _networkDeviceType; // Value is not required to be serialized

        /// <summary>
        /// Set true by JSON Read and false by binary Read. While it is true on either side of a
        /// comparison, Equals reports a match.
        /// </summary>
        private bool _readFromJson;

        /// <summary>
        /// Lazy cache for SampleRateFactor, where zero means not yet computed.
        /// </summary>
        private float _sampleRateFactor;

        /// <summary>
        /// Travels only through JSON ("di") and the int constructor. Binary data, CopyFrom, Clear,
        /// Equals and the split record all ignore it.
        /// </summary>
        private int _siteId;

        /// <summary>
        /// Start of this record in the stream at the last binary read or write, or -1 when the
        /// stream cannot seek. ResetStreamPosition sets it to 0.
        /// </summary>
        private long _streamPosition;

        /// <summary>
        /// Filled only from the JSON key "iip"; JSON Write, binary data, CopyFrom and Equals ignore
        /// it.
        /// </summary>
        private IPAddress _internalIPAddress; // Value to be read during data reading stage

        private IPAddress _userIPAddress;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates no child record. Web and endpoint properties return null, zero or false until
        /// CreateInstanceForMonitorType runs through a read, Randomize or a registered-dimension
        /// getter, or until WebRecord is assigned.
        /// </summary>
        public GlimpseDetailsRecord() {
        }

        /// <summary>
        /// The MonitorType setter may coerce the argument to ClassicWeb before the child is
        /// created. The child therefore matches the stored type, which is not always the argument.
        /// </summary>
        public GlimpseDetailsRecord(AvailableMonitorType monitorType) {
            MonitorType = monitorType;

            CreateInstanceForMonitorType();
        }

        /// <summary>
        /// The base copy runs first, then CopyFrom copies the header and clones the child. isLight
        /// and copyWaterfall reach only the web record copy.
        /// </summary>
        public GlimpseDetailsRecord(GlimpseDetailsRecord copyFrom, bool isLight = false, bool copyWaterfall = true) :
            base(copyFrom) {
            CopyFrom(copyFrom, isLight, copyWaterfall);
        }

        /// <summary>
        /// Starts a ClassicWeb record for a known site. Session, user and timestamp stay zero or
        /// MinValue until set.
        /// </summary>
        public GlimpseDetailsRecord(int siteId) {
            _siteId = siteId;

            MonitorType = AvailableMonitorType.ClassicWeb;

            // WebRecord object can be created and initialized later, after sampling for this case
            _webRecord = new GlimpseWebDetailsRecord(this);
        }

        #endregion

        #region Public Properties

        #region Key Fields

        [DataMember]
        public int SessionId {
            get => _sessionId;
            set => _sessionId = value;
        }

        /// <summary>
        /// Groups by session for ClassicWeb records and by numeric monitor type for every other
        /// type. For example, a ping record with session 9 yields its monitor-type value instead of
        /// 9.
        /// </summary>
        public int SessionOrMonitorTypeId => !IsMonitorTypeRealUser ? (int) _monitorType : _sessionId;

        public int SiteId {
            get => _siteId;
            set => _siteId = value;
        }

        [DataMember]
        public DateTime TimestampUtc {
            get => _timestampUtc;

            set => _timestampUtc = value;
        }

        /// <summary>
        /// Maps the MinValue sentinel to null so callers can tell "no override" from a real time.
        /// </summary>
        public DateTime? TimestampOverrideUtc {
            get {
                if (_timestampUtc == DateTime.MinValue) {
                    return null;
                }

                return _timestampUtc;
            }
            set {
            }
        }

        [DataMember]
        public long UserId {
            get => _userId;
            set => _userId = value;
        }

        #endregion

        /// <summary>
        /// Like most properties below, this forwards to the web child. Without a child the getter
        /// yields null or zero and the setter drops the value, so web fields must be assigned after
        /// the child exists.
        /// </summary>
        [DataMember]
        public int? AboveTheFoldMark {
            get => _webRecord?.AboveTheFoldMark;
            set {
                if (_webRecord != null) {
                    _webRecord.AboveTheFoldMark = value;
                }
            }
        }

        /// <summary>
        /// This and the other typed endpoint views cast the single endpoint slot and read null when
        /// it holds another type. The setter replaces whatever is there without touching
        /// MonitorType, so the next CreateInstanceForMonitorType replaces it if the types disagree.
        /// </summary>
        public GlimpseEndpointBandwidthRecord BandwidthRecord {
            get => _endpointRecord as GlimpseEndpointBandwidthRecord;
            set => _endpointRecord = value;
        }

        [DataMember]
        public uint BitFlags {
            get => _webRecord?.BitFlags ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.BitFlags = value;
                }
            }
        }

        /// <summary>
        /// User-agent fields go through UserAgentData, which is the web child or a single-object
        /// endpoint. Other endpoint types give 0 and ignore assignments.
        /// </summary>
        [DataMember]
        public byte BrowserTypeId {
            get => UserAgentData?.BrowserTypeId ?? 0;

            set {
                if (UserAgentData != null) {
                    UserAgentData.BrowserTypeId = value;
                }
            }
        }

        [DataMember]
        public byte BrowserMajorVersion {
            get => UserAgentData?.BrowserMajorVersion ?? 0;

            set {
                if (UserAgentData != null) {
                    UserAgentData.BrowserMajorVersion = value;
                }
            }
        }

        public ushort? ConnectTimeMSec => _webRecord?.ConnectTimeMSec;

        [DataMember]
        public int? ContentLoadTimeMSec {
            get => _webRecord?.ContentLoadTimeMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.ContentLoadTimeMSec = value;
                }
            }
        }

        public byte CountGlimpseAjaxRecords => _webRecord?.CountGlimpseAjaxRecords ?? 0;
        public byte CountGlimpseProducts => _webRecord?.CountGlimpseProducts ?? 0;
        public byte CountGlimpseZones => _webRecord?.CountGlimpseZones ?? 0;

        public byte CountInsightIndicators => _webRecord?.CountInsightIndicators ?? 0;

        public byte CountInsightIndicatorsByToken => _webRecord?.CountInsightIndicatorsByToken ?? 0;

        public byte CountInsightTracepoints => _webRecord?.CountInsightTracepoints ?? 0;

        public byte CountInsightTracepointsByToken => _webRecord?.CountInsightTracepointsByToken ?? 0;

        [DataMember]
        public Dictionary<int, double> DictionaryInsightIndicators {
            get => _webRecord?.DictionaryInsightIndicators;

            set {
                if (_webRecord != null) {
                    _webRecord.DictionaryInsightIndicators = value;
                }
            }
        }

        public Dictionary<string, double> DictionaryInsightIndicatorsByToken =>
            _webRecord?.DictionaryInsightIndicatorsByToken;

        [DataMember]
        public Dictionary<int, string> DictionaryInsightTracepoints {
            get => _webRecord?.DictionaryInsightTracepoints;

            set {
                if (_webRecord != null) {
                    _webRecord.DictionaryInsightTracepoints = value;
                }
            }
        }

        public Dictionary<string, string> DictionaryInsightTracepointsByToken =>
            _webRecord?.DictionaryInsightTracepointsByToken;

        /// <summary>
        /// Only types other than ClassicWeb get a value, tested in the order ping, single object,
        /// trace route. Bandwidth, Nprobe and R-factor records also return null.
        /// </summary>
        public AvailableDisplayTestType? DisplayTestType {
            get {
                AvailableDisplayTestType? value = null;

                if (!IsMonitorTypeRealUser) {
                    if (IsMonitorTypePing) {
                        value = AvailableDisplayTestType.Ping;
                    } else if (IsMonitorTypeSingleObject) {
                        value = AvailableDisplayTestType.SingleObject;
                    } else if (IsMonitorTypeTraceRoute) {
                        value = AvailableDisplayTestType.TraceRoute;
                    }
                }

                return value;
            }
        }

        [DataMember]
        public ushort? DnsTimeMSec {
            get => _webRecord?.DnsTimeMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.DnsTimeMSec = value;
                }
            }
        }

        [DataMember]
        public int? DocCompleteTimeMSec {
            get => _webRecord?.DocCompleteTimeMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.DocCompleteTimeMSec = value;
                }
            }
        }

        [DataMember]
        public uint? DocumentFileSize {
            get => _webRecord?.DocumentFileSize;
            set {
                if (_webRecord != null) {
                    _webRecord.DocumentFileSize = value;
                }
            }
        }

        [DataMember]
        public ushort? DomInteractiveTimeMSec {
            get => _webRecord?.DomInteractiveTimeMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.DomInteractiveTimeMSec = value;
                }
            }
        }

        [DataMember]
        public ushort? DomLoadedTimeMSec {
            get => _webRecord?.DomLoadedTimeMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.DomLoadedTimeMSec = value;
                }
            }
        }

        public IGlimpseEndpointRecord EndpointRecord {
            get => _endpointRecord;
            internal set => _endpointRecord = value;
        }

        [DataMember]
        public int? EngagementTimeMSec {
            get => _webRecord?.EngagementTimeMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.EngagementTimeMSec = value;
                }
            }
        }

        [DataMember]
        public int? EntryToLoadMSec {
            get => _webRecord?.EntryToLoadMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.EntryToLoadMSec = value;
                }
            }
        }

        /// <summary>
        /// Takes the web child's code if there is one, then the endpoint's ErrorCodeValue, then 0.
        /// </summary>
        public int ErrorCode => _webRecord?.ErrorCode ?? EndpointRecord?.ErrorCodeValue ?? 0;

        /// <summary>
        /// Joins the numeric monitor type and the error code, because the same code can mean
        /// different things per type. Monitor type value 5 with code 404 gives "5-404".
        /// </summary>
        public object ErrorCodeDimension => GetErrorCodeDimensionString(_monitorType, ErrorCode);

        /// <summary>
        /// Same precedence as ErrorCode: the web child's error type, else the endpoint's, else 0,
        /// narrowed to a byte.
        /// </summary>
        public byte ErrorType => _webRecord != null
            ? (byte) _webRecord.ErrorType
            : (byte) (EndpointRecord?.ErrorType ?? 0);

        [DataMember]
        public int? ExitToEntryMSec {
            get => _webRecord?.ExitToEntryMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.ExitToEntryMSec = value;
                }
            }
        }

        public int? ExitToLoadMSec => _webRecord?.ExitToLoadMSec;

        [DataMember]
        public int? FirstContentfulPaint {
            get => _webRecord?.FirstContentfulPaint;
            set {
                if (_webRecord != null) {
                    _webRecord.FirstContentfulPaint = value;
                }
            }
        }

        [DataMember]
        public int? FirstInputDelay {
            get => _webRecord?.FirstInputDelay;
            set {
                if (_webRecord != null) {
                    _webRecord.FirstInputDelay = value;
                }
            }
        }

        [DataMember]
        public int? FirstPaint {
            get => _webRecord?.FirstPaint;
            set {
                if (_webRecord != null) {
                    _webRecord.FirstPaint = value;
                }
            }
        }

        [DataMember]
        public int? FirstEngagementTimeMSec {
            get => _webRecord?.FirstEngagementTimeMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.FirstEngagementTimeMSec = value;
                }
            }
        }

        [DataMember]
        public ushort? FullConnectTimeMSec {
            get => _webRecord?.FullConnectTimeMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.FullConnectTimeMSec = value;
                }
            }
        }

        [DataMember]
        public int? FullyLoadedMark {
            get => _webRecord?.FullyLoadedMark;
            set {
                if (_webRecord != null) {
                    _webRecord.FullyLoadedMark = value;
                }
            }
        }

        [DataMember]
        public int? FullyVisibleMark {
            get => _webRecord?.FullyVisibleMark;
            set {
                if (_webRecord != null) {
                    _webRecord.FullyVisibleMark = value;
                }
            }
        }

        [DataMember]
        public GlimpseGeographyIpRangeFlyweight GeographyIpRangeData {
            get => _geographyIpRangeData;
            set => _geographyIpRangeData = value;
        }

        public string GlimpseKey => KeyRecordString;

        public string GlimpseKeyNonWeb => GetKeyRecordStringNonWeb(_userId, _monitorType, _timestampUtc);

        /// <summary>
        /// An endpoint record counts as failed exactly when its ErrorCodeValue is nonzero. A web
        /// record uses its own rule, and a record with no child reports false. HasErrorAny follows
        /// the same shape.
        /// </summary>
        public bool HasError => _endpointRecord != null ?
            _endpointRecord.ErrorCodeValue != 0 :
            _webRecord?.HasError ?? false;

        public bool HasErrorAny => _endpointRecord != null ?
            _endpointRecord.ErrorCodeValue != 0 :
            _webRecord?.HasErrorAny ?? false;

        public bool HasPageUrlData => _webRecord?.HasPageUrlData ?? false;

        public bool HasUserAgentData => _webRecord?.HasUserAgentData ?? false;

        /// <summary>
        /// Web records keep this in the web child. Every other record uses the HasWaterfallStorage
        /// bit in _nonWebBitFlags, so the value survives only where those bits are serialized.
        /// </summary>
        [IgnoreDataMember]
        public bool HasWaterfall {
            get => _webRecord != null ? _webRecord.HasWaterfall : GetNonWebFlag(NonWebFlags.HasWaterfallStorage);

            set {
                if (_webRecord != null) {
                    _webRecord.HasWaterfall = value;
                } else {
                    SetNonWebFlag(NonWebFlags.HasWaterfallStorage, value);
                }
            }
        }

        /// <summary>
        /// Unlike HasWaterfall, this checks for actual data. For endpoint records, only a
        /// trace-route record that holds trace-route data counts; ping, single object and the other
        /// endpoint types always give false.
        /// </summary>
        public bool HasWaterfallData {
            get {
                bool value = false;

                if (_webRecord != null) {
                    value = _webRecord.Waterfall != null;
                } else if (_endpointRecord != null) {
                    value = TraceRouteRecord?.TraceRoute != null;
                }

                return value;
            }
        }

        /// <summary>
        /// Nonzero marks an instantaneous test. Binary data carries it only in the endpoint header
        /// for versions above 18, so a web record keeps it only through JSON, CopyFrom and
        /// Randomize-free construction.
        /// </summary>
        [DataMember]
        public long InstantaenousId { get; set; }

        public bool IsInstantaneousTest => InstantaenousId != 0;

        public bool IsMonitorTypeBandwidth => SyntheticUtility.IsBandwidthMonitorType(_monitorType);

        public bool IsMonitorTypePing => SyntheticUtility.IsSyntheticPingMonitorType((byte) _monitorType);

        /// <summary>
        /// ClassicWeb is the only type treated as real-user traffic here. Every other type is a
        /// non-web record for keys, JSON output and DisplayTestType.
        /// </summary>
        public bool IsMonitorTypeRealUser => _monitorType == AvailableMonitorType.ClassicWeb;

        public bool IsMonitorTypeNprobe => MonitorType == AvailableMonitorType.MonitorTypeEndpoint;

        public bool IsMonitorTypeNprobeRFactor =>
            MonitorType== AvailableMonitorType.RTPServerReceiveTransmitTimestamps;

        public bool IsMonitorTypeSingleObject => _monitorType == AvailableMonitorType.SyntheticObject ||
                                                 _monitorType == AvailableMonitorType.SyntheticObjectNonWebGet;

        public bool IsMonitorTypeTraceRoute => SyntheticUtility.IsSyntheticTraceRouteMonitorType((byte) _monitorType);

        [DataMember]
        public byte JavaScriptErrorCount {
            get => _webRecord?.JavaScriptErrorCount ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.JavaScriptErrorCount = value;
                }
            }
        }

        public byte JavaScriptErrorDataCount => _webRecord?.JavaScriptErrorDataCount ?? 0;

        public List<GlimpseAjaxRecord> ListGlimpseAjaxRecords {
            get => _webRecord?.ListGlimpseAjaxRecords;
            set {
                if (_webRecord != null) {
                    _webRecord.ListGlimpseAjaxRecords = value;
                }
            }
        }

        [DataMember]
        public List<GlimpseWebProductRecord> ListGlimpseProducts {
            get => _webRecord?.ListGlimpseProducts;

            set {
                if (_webRecord != null) {
                    _webRecord.ListGlimpseProducts = value;
                }
            }
        }

        public List<GlimpseWebZoneRecord> ListGlimpseZones {
            get => _webRecord?.ListGlimpseZones;
            set {
                if (_webRecord != null) {
                    _webRecord.ListGlimpseZones = value;
                }
            }
        }

        [DataMember]
        public List<GlimpseDetailsScriptErrorData> ListJavaScriptErrors {
            get => _webRecord?.ListJavaScriptErrors;

            set {
                if (_webRecord != null) {
                    _webRecord.ListJavaScriptErrors = value;
                }
            }
        }

        [DataMember]
        public int? LoadTimeMSec {
            get => _webRecord?.LoadTimeMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.LoadTimeMSec = value;
                }
            }
        }

        [DataMember]
        public DateTime LoggerTimestamp { get; set; }

        /// <summary>
        /// Web records join user, session, page view, view count and timestamp ticks. User 42,
        /// session 7, page view 2, view count 3 and ticks T give "42-7-2-3-T". Other records use
        /// GlimpseKeyNonWeb.
        /// </summary>
        public string KeyRecordString =>
            _webRecord != null
                // ReSharper disable once PossibleNullReferenceException
                ? GetKeyRecordString(_userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount, _timestampUtc)
                : GlimpseKeyNonWeb;

        /// <summary>
        /// Packs the key into three longs so it can be compared without building a string. The
        /// middle value holds session in bits 0-31, page view in bits 32-47 and view count in bits
        /// 48-63. Example: session 7, page view 2, view count 3 gives 7 + 2·2^32 + 3·2^48. Non-web
        /// records put the monitor type in the view-count bits, with session and page view 0, as
        /// GlimpseKeyNonWeb does. GetKeyRecordString((long, long, long)) reverses this.
        /// </summary>
        public (long, long, long) KeyRecordTuple => _webRecord != null
            ? (_userId,
                _sessionId | ((long) _webRecord.PageViewId << 32) | ((long) _webRecord.ViewCount << 48),
                _timestampUtc.Ticks)
            : (_userId, (long) _monitorType << 48, _timestampUtc.Ticks);

        /// <summary>
        /// Exists only for web records, joining user, session, page group and variation, e.g.
        /// "42-7-1-0". Endpoint records and records without a child give null.
        /// </summary>
        public string KeySessionString =>
            _webRecord != null
                ? GetKeySessionString(_userId, _sessionId, _webRecord.PageGroupIndex, _webRecord.VariationIndex)
                : null;

        /// <summary>
        /// Endpoint records collapse to the user id alone. Web records and records without a child
        /// use "user-session", e.g. "42-7".
        /// </summary>
        public string KeyUserSessionString => _endpointRecord != null
            ? _userId.ToString()
            : GetKeyUserSessionString(_userId, _sessionId);

        /// <summary>
        /// Session is zeroed for every type but ClassicWeb, so all non-web records of one user and
        /// type share a key. See GetKeyUserSessionMonitorTuple.
        /// </summary>
        public (long, int, AvailableMonitorType) KeyUserSessionMonitorTuple =>
            GetKeyUserSessionMonitorTuple(_userId, _sessionId, _monitorType);

        public string KeySiteViewString =>
            _webRecord != null
                ? GetSiteViewString(_siteId, _userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount)
                : null;

        public string KeyViewString =>
            _webRecord != null
                ? GetViewString(_userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount)
                : null;

        /// <summary>
        /// Records without a web child get the all-zero tuple, so every such record shares one view
        /// key.
        /// </summary>
        public (long, int, ushort, ushort) KeyViewTuple => _webRecord != null
            ? (_userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount)
            : default((long, int, ushort, ushort));

        [DataMember]
        public byte MobileBrandTypeId {
            get => UserAgentData?.MobileBrandTypeId ?? 0;

            set {
                if (UserAgentData != null) {
                    UserAgentData.MobileBrandTypeId = value;
                }
            }
        }

        [DataMember]
        public ushort? MobileDeviceMajorVersion {
            get => UserAgentData?.MobileDeviceMajorVersion;

            set {
                if (UserAgentData != null) {
                    UserAgentData.MobileDeviceMajorVersion = value;
                }
            }
        }

        [DataMember]
        public byte MobileDeviceTypeId {
            get => UserAgentData?.MobileDeviceTypeId ?? 0;

            set {
                if (UserAgentData != null) {
                    UserAgentData.MobileDeviceTypeId = value;
                }
            }
        }

        /// <summary>
        /// Whichever child exists serves the report interface. With no child it is null, and
        /// GetMetricValue, AggregateMeasurement and GetDimensionKey then return null or false.
        /// </summary>
        public IReportAggregationData MonitorBasedReportData => (IReportAggregationData)
            _webRecord ?? _endpointRecord;

        /// <summary>
        /// Any value SyntheticUtility does not accept as a real-user or endpoint type becomes
        /// ClassicWeb. JSON Read, Randomize and the monitorType constructor all pass through this
        /// filter; binary Read does not.
        /// </summary>
        [DataMember]
        public AvailableMonitorType MonitorType {
            get => _monitorType;

            set {
                if (SyntheticUtility.IsRealUserEndpointMonitorType(value)) {
                    _monitorType = value;
                } else {
                    _monitorType = AvailableMonitorType.ClassicWeb;
                }
            }
        }

        [DataMember]
        public byte NonWebBitFlags {
            get => _nonWebBitFlags;
            set => _nonWebBitFlags = value;
        }

        [DataMember]
        public GlimpseEndpointNprobeRecord NprobeRecord {
            get => _endpointRecord as GlimpseEndpointNprobeRecord;
            set => _endpointRecord = value;
        }

        [DataMember]
        public GlimpseEndpointNprobeRFactorContainerRecord NprobeRFactorRecordContainer {
            get => _endpointRecord as GlimpseEndpointNprobeRFactorContainerRecord;
            set => _endpointRecord = value;
        }

        [DataMember]
        public byte OperatingSystemMajorVersion {
            get => UserAgentData?.OperatingSystemMajorVersion ?? 0;

            set {
                if (UserAgentData != null) {
                    UserAgentData.OperatingSystemMajorVersion = value;
                }
            }
        }

        [DataMember]
        public byte OperatingSystemTypeId {
            get => UserAgentData?.OperatingSystemTypeId ?? 0;

            set {
                if (UserAgentData != null) {
                    UserAgentData.OperatingSystemTypeId = value;
                }
            }
        }

        [DataMember]
        public byte PageGroupIndex {
            get => _webRecord?.PageGroupIndex ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.PageGroupIndex = value;
                }
            }
        }

        [DataMember]
        public byte[] PageUrlHashMD5 {
            get => _webRecord?.PageUrlHashMD5;

            set {
                if (_webRecord != null) {
                    _webRecord.PageUrlHashMD5 = value;
                }
            }
        }

        [DataMember]
        public ulong PageUrlHashDJB2 {
            get => _webRecord?.PageUrlHashDJB2 ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.PageUrlHashDJB2 = value;
                }
            }
        }

        [DataMember]
        public string PageUrl {
            get => _webRecord?.PageUrl;

            set => SetPageUrl(value);
        }

        [DataMember]
        public ushort PageViewId {
            get => _webRecord?.PageViewId ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.PageViewId = value;
                }
            }
        }

        [DataMember]
        public GlimpsePingRecord PingRecord {
            get => _endpointRecord as GlimpsePingRecord;
            set => _endpointRecord = value;
        }

        [DataMember]
        public GlimpseWebDetailsRecord.PostType PostTypeValue {
            get => _webRecord?.PostTypeValue ?? GlimpseWebDetailsRecord.PostType.OnLoad;

            set {
                if (_webRecord != null) {
                    _webRecord.PostTypeValue = value;
                }
            }
        }

        [DataMember]
        public byte RedirectCount {
            get => _webRecord?.RedirectCount ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.RedirectCount = value;
                }
            }
        }

        [DataMember]
        public int? RedirectTimeMSec {
            get => _webRecord?.RedirectTimeMSec;
            set {
                if (_webRecord != null) {
                    _webRecord.RedirectTimeMSec = value;
                }
            }
        }

        [DataMember]
        public int ResponseTimeMSec {
            get => _webRecord?.ResponseTimeMSec ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.ResponseTimeMSec = value;
                }
            }
        }

        [DataMember]
        public byte SalesItems {
            get => _webRecord?.SalesItems ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.SalesItems = value;
                }
            }
        }

        [DataMember]
        public float? SalesRevenue {
            get => _webRecord?.SalesRevenue;

            set {
                if (_webRecord != null) {
                    _webRecord.SalesRevenue = value;
                }
            }
        }

        [DataMember]
        public float SampleRate {
            get => _sampleRate;
            set => _sampleRate = value;
        }

        /// <summary>
        /// Computed on first read as 1 / SampleRate, e.g. 0.1 gives 10, while zero or negative
        /// rates give 1. The result stays cached even if SampleRate is later set, because neither
        /// the setter nor Clear resets _sampleRateFactor.
        /// </summary>
        public float SampleRateFactor {
            get {
                if (0.0f == _sampleRateFactor) {
                    _sampleRateFactor = 0.0f < _sampleRate ? 1.0f / _sampleRate : 1.0f;
                }

                return _sampleRateFactor;
            }
        }

        [DataMember]
        public ushort ScreenHeight {
            get => _webRecord?.ScreenHeight ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.ScreenHeight = value;
                }
            }
        }

        [DataMember]
        public ushort ScreenWidth {
            get => _webRecord?.ScreenWidth ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.ScreenWidth = value;
                }
            }
        }

        // ReSharper disable once StringLiteralTypo
        public string ScreenDimensions => _webRecord?.ScreenDimensions;

        [DataMember]
        public GlimpseSingleObjectRecord SingleObjectRecord {
            get => _endpointRecord as GlimpseSingleObjectRecord;
            set => _endpointRecord = value;
        }

        [DataMember]
        public int SonarLocationId {
            get => _sonarLocationId;
            set => _sonarLocationId = value;
        }

        [DataMember]
        public ushort? SslTimeMSec {
            get => _webRecord?.SslTimeMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.SslTimeMSec = value;
                }
            }
        }

        [DataMember]
        public ushort? StatusCode {
            get => _webRecord?.StatusCode;

            set {
                if (_webRecord != null) {
                    _webRecord.StatusCode = value;
                }
            }
        }

        [DataMember]
        public int? TimeOnPageMSec {
            get => _webRecord?.TimeOnPageMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.TimeOnPageMSec = value;
                }
            }
        }

        [DataMember]
        public int? TimeToInteractive {
            get => _webRecord?.TimeToInteractive;
            set {
                if (_webRecord != null) {
                    _webRecord.TimeToInteractive = value;
                }
            }
        }

        [DataMember]
        public int? TimeToUserActionMark {
            get => _webRecord?.TimeToUserActionMark;

            set {
                if (_webRecord != null) {
                    _webRecord.TimeToUserActionMark = value;
                }
            }
        }

        [DataMember]
        public SyntheticNode.TraceRouteData TraceRoute {
            get => TraceRouteRecord?.TraceRoute;

            set {
                var traceRouteRecord = TraceRouteRecord;

                if (traceRouteRecord != null) {
                    traceRouteRecord.TraceRoute = value;
                }
            }
        }

        [DataMember]
        public GlimpseTraceRouteRecord TraceRouteRecord {
            get => _endpointRecord as GlimpseTraceRouteRecord;
            set => _endpointRecord = value;
        }

        [DataMember]
        public GlimpseTraceRouteSummaryRecord TraceRouteSummary {
            get => TraceRouteRecord?.TraceRouteSummary;

            set {
                var traceRouteRecord = TraceRouteRecord;

                if (traceRouteRecord != null) {
                    traceRouteRecord.TraceRouteSummary = value;
                }
            }
        }

        // user agent
        [IgnoreDataMember]
        public string UserAgent {
            get => _webRecord?.UserAgent;

            set {
                if (_webRecord != null) {
                    _webRecord.UserAgent = value;
                }
            }
        }

        // ReSharper disable once UnusedMember.Global
        [IgnoreDataMember]
        public IUserAgentData UserAgentData => (IUserAgentData) _webRecord ?? SingleObjectRecord;

        [DataMember]
        public uint UserAgentHashSDBM {
            get => _webRecord?.UserAgentHashSDBM ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.UserAgentHashSDBM = value;
                }
            }
        }

        [DataMember]
        public ulong UserAgentHashDJB2 {
            get => _webRecord?.UserAgentHashDJB2 ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.UserAgentHashDJB2 = value;
                }
            }
        }

        [DataMember]
        public IPAddress UserIPAddress {
            get => _userIPAddress;
            set => _userIPAddress = value;
        }

        /// <summary>
        /// Exposes the address bytes to the data contract; the getter is null when no address is
        /// set.
        /// </summary>
        [DataMember]
        public byte[] UserIPAddressBytes {
            get => UserIPAddress?.GetAddressBytes();
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        [DataMember]
        public byte VariationIndex {
            get => _webRecord?.VariationIndex ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.VariationIndex = value;
                }
            }
        }

        [DataMember]
        public ushort ViewCount {
            get => _webRecord?.ViewCount ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.ViewCount = value;
                }
            }
        }

        [DataMember]
        public int? VisuallyCompleteTimeMSec {
            get => _webRecord?.VisuallyCompleteTimeMSec;

            set {
                if (_webRecord != null) {
                    _webRecord.VisuallyCompleteTimeMSec = value;
                }
            }
        }

        [DataMember]
        public int WaitTimeMSec {
            get => _webRecord?.WaitTimeMSec ?? 0;

            set {
                if (_webRecord != null) {
                    _webRecord.WaitTimeMSec = value;
                }
            }
        }

        /// <summary>
        /// Assigning neither re-points the child's DetailsRecord nor clears the endpoint slot. The
        /// next CreateInstanceForMonitorType does both for ClassicWeb and drops this child for any
        /// other type.
        /// </summary>
        [DataMember]
        public GlimpseWebDetailsRecord WebRecord {
            get => _webRecord;
            set => _webRecord = value;
        }

        public GlimpseWebWaterfallRecord Waterfall {
            get => _webRecord?.Waterfall;

            set {
                if (_webRecord != null) {
                    _webRecord.Waterfall = value;
                }
            }
        }

        #region Non-Serailized Quick Access Properties

        [IgnoreDataMember]
        public bool IsBounce {
            get => _webRecord?.IsBounce ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsBounce = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsConversion {
            get => _webRecord?.IsConversion ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsConversion = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsDirty {
            // Web records keep the dirty state in the web child. Other records use the IsDirty bit
            // in _nonWebBitFlags.
            get => _webRecord != null ? _webRecord.IsDirty : GetNonWebFlag(NonWebFlags.IsDirty);

            set {
                if (_webRecord != null) {
                    _webRecord.IsDirty = value;
                } else {
                    SetNonWebFlag(NonWebFlags.IsDirty, value);
                }
            }
        }

        [IgnoreDataMember]
        public bool IsNewPageView {
            // Without a web child, an endpoint record always counts as a new page view and a
            // record with no child never does. The setter affects only web records.
            get => _webRecord?.IsNewPageView ?? _endpointRecord != null;

            set {
                if (_webRecord != null) {
                    _webRecord.IsNewPageView = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsNewSession {
            get => _webRecord?.IsNewSession ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsNewSession = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsPageAbort {
            get => _webRecord?.IsPageAbort ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsPageAbort = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsPreRendered {
            get => _webRecord?.IsPreRendered ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsPreRendered = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsSessionOriginator {
            get => _webRecord?.IsSessionOriginator ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsSessionOriginator = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsSessionTerminator {
            get => _webRecord?.IsSessionTerminator ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsSessionTerminator = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsSsl {
            get => _webRecord?.IsSsl ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsSsl = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool IsView {
            get => _webRecord?.IsView ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.IsView = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool StorePageUrl {
            get => _webRecord?.StorePageUrl ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.StorePageUrl = value;
                }
            }
        }

        [IgnoreDataMember]
        public bool StoreUserAgent {
            get => _webRecord?.StoreUserAgent ?? false;

            set {
                if (_webRecord != null) {
                    _webRecord.StoreUserAgent = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// True from version 16, the first layout that stores a monitor-type byte. Randomize passes
        /// its negation to the web child.
        /// </summary>
        public bool DoesVersionSupportMultipleMonitorTypes => Version >= LastVersionBeforeMultipleMonitorTypes + 1;

        public IPAddress InternalIPAddress => _internalIPAddress;

        public bool IsAlreadyProcessed { get; set; }

        public bool IsAlreadyProcessedOrc2 { get; set; }

        public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType {
            get => _networkDeviceType;
            set => _networkDeviceType = value;
        }

        public DateTime TimestampUtcToUse => _timestampUtc;

        public long StreamPosition => _streamPosition;

        public int TimeToFirstByteMSec => _webRecord?.TimeToFirstByteMSec ?? 0;
        public int TotalAjaxMSec => _webRecord?.TotalAjaxMSec ?? 0;

        #region Required by interfaces

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        #region IInvalidInput

        public bool HasInvalidInput { get; set; }

        public string InvalidDataLabel { get; set; }

        #endregion

        #region IKey

        public object Key => KeyRecordString;

        #endregion

        #region IReportDimensionData

        public string LabelPrefix => "web";

        /// <summary>
        /// Builds a new list on every read. It calls CreateInstanceForMonitorType first, so reading
        /// it can create, replace or drop a child. Endpoint records add the InstantaneousId
        /// dimension before their own.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
            get {
                var list = new List<AvailableLightCustomReportNonDateKey>();
                list.AddRange(RegisteredDimensionsStatic);

                CreateInstanceForMonitorType();

                if (_endpointRecord != null) {
                    list.Add(AvailableLightCustomReportNonDateKey.InstantaneousId);
                    list.AddRange(_endpointRecord.RegisteredDimensions);
                } else {
                    list.AddRange(_webRecord.RegisteredDimensions);
                }

                return list;
            }
        }

        #endregion

        #region IReportAggregationData

        /// <summary>
        /// Has the same side effect as RegisteredDimensions, then hands back the metric list of
        /// whichever child the monitor type requires.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
            get {
                CreateInstanceForMonitorType();

                return _endpointRecord != null
                    ? _endpointRecord.RegisteredMetrics
                    : _webRecord.RegisteredMetrics;
            }
        }

        #endregion

        #endregion

        #region Public Methods

        #region Randomize Parameters

        /// <summary>
        /// Filters the parameters for this class's version first, then runs the web record's
        /// version filter over that result. Callers receive both sets of adjustments.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters) {
            var dict = RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
            return GlimpseWebDetailsRecord.GetVersionParameters(version, dict);
        }

        #endregion

        #region Key Record Generator Methods

        /// <summary>
        /// Reverses KeyRecordTuple. The low 32 bits become the session, the next 16 the page view
        /// and the top 16 the view count. A middle value of 3·2^48 + 5·2^32 + 11 gives session 11,
        /// page view 5 and view count 3. Only the ticks of the timestamp reach the string, so its
        /// Kind does not matter.
        /// </summary>
        public static string GetKeyRecordString((long, long, long) key) {
            var userId = key.Item1;
            var longValue = key.Item2;
            var sessionId = (int) (longValue & 0xFFFFFFFF);
            longValue >>= 32;
            var pageViewId = (ushort) (longValue & 0xFFFF);
            longValue >>= 16;
            var viewCountId = (ushort) (longValue & 0xFFFF);
            var date = new DateTime(key.Item3);
            return GetKeyRecordString(userId, sessionId, pageViewId, viewCountId, date);
        }

        /// <summary>
        /// The five-part record key that TryGetKeyComponents and GetDateTimeFromKey read back:
        /// user, session, page view, view count (or monitor type) and the timestamp ticks.
        /// </summary>
        public static string GetKeyRecordString(long userId, int sessionId, ushort pageViewId, ushort viewCountOrMonitorType,
            DateTime timestampUtc) {
            return string.Join(KeySeparator, userId, sessionId, pageViewId, viewCountOrMonitorType, timestampUtc.Ticks);
        }

        /// <summary>
        /// Joins user, session, page group and variation, e.g. user 42, session 7, group 1,
        /// variation 0 gives "42-7-1-0".
        /// </summary>
        public static string GetKeySessionString(long userId, int sessionId, int pageGroupIndex, int variationIndex) {
            return string.Join(KeySeparator, userId, sessionId, pageGroupIndex, variationIndex);
        }

        public static string GetKeyUserSessionString(long userId, int sessionId) {
            return string.Join(KeySeparator, userId, sessionId);
        }

        /// <summary>
        /// Puts the site in front of the view key, e.g. site 12 with user 42, session 7, page view
        /// 2, view count 3 gives "12-42-7-2-3".
        /// </summary>
        public static string GetSiteViewString(int siteId, long userId, int sessionId, ushort pageViewId, ushort viewCount) {
            return string.Join(KeySeparator, siteId, userId, sessionId, pageViewId, viewCount);
        }

        public static string GetViewString(long userId, int sessionId, ushort pageViewId, ushort viewCount) {
            return string.Join(KeySeparator, userId, sessionId, pageViewId, viewCount);
        }

        /// <summary>"width" x "height", at most KeyScreenDimensionsMaxLength characters.</summary>
        public static string GetKeyScreenDimensions(int width, int height) {
            return width + "x" + height;
        }

        /// <summary>Error code dimension: monitor type and error code, as codes mean different things per monitor.</summary>
        public static string GetErrorCodeDimensionString(AvailableMonitorType monitorType, int errorCode) {
            return string.Join(KeySeparator, (int) monitorType, errorCode);
        }

        /// <summary>
        /// The same five parts as GetKeyRecordString, returned as a boxed value tuple. It can serve
        /// as a dictionary key, compared part by part, without building a string.
        /// </summary>
        public static object GetKeyRecord(long userId, int sessionId, ushort pageViewId, ushort viewCountOrMonitorType,
            DateTime timestampUtc) {
            return (userId, sessionId, pageViewId, viewCountOrMonitorType, timestampUtc);
        }

        /// <summary>
        /// Non-web keys reuse the five-part layout with session and page view at 0 and the monitor
        /// type in the view-count slot. User 42, type value 5 and ticks T give "42-0-0-5-T", which
        /// TryGetKeyComponents still parses.
        /// </summary>
        public static string GetKeyRecordStringNonWeb(long userId, AvailableMonitorType monitorType,
            DateTime timestampUtc) {
            return GetKeyRecordString(userId, 0, 0, (ushort) monitorType, timestampUtc);
        }

        /// <summary>
        /// Needs exactly five parts that all parse, and the timestamp comes back as UTC. On any
        /// failure every out value is zeroed, the timestamp is set to MinValue and false is
        /// returned. The key must not be null, since Split is called on it directly.
        /// </summary>
        public static bool TryGetKeyComponents(
            string glimpseKey,
            out long userId,
            out int sessionId,
            out ushort pageViewId,
            out ushort viewCountOrMonitorType,
            out DateTime timestampUtc) {
            var success = true;

            var split = glimpseKey.Split(KeySeparator);
            var timestampTicks = 0L;

            if (split.Length == 5 && long.TryParse(split[0], out userId) &&
                int.TryParse(split[1], out sessionId)
                && ushort.TryParse(split[2], out pageViewId)
                && ushort.TryParse(split[3], out viewCountOrMonitorType)
                && long.TryParse(split[4], out timestampTicks)) {
                timestampUtc = new DateTime(timestampTicks, DateTimeKind.Utc);
            } else {
                success = false;
                userId = 0;
                sessionId = 0;
                pageViewId = 0;
                viewCountOrMonitorType = 0;
                timestampUtc = DateTime.MinValue;
            }

            return success;
        }

        /// <summary>
        /// Unlike TryGetKeyComponents, this accepts five or more parts and reads only the fifth. It
        /// throws InvalidDataException for an empty key, too few parts, unparsable ticks or zero
        /// ticks (MinValue). Ticks beyond DateTime's range throw from the DateTime constructor
        /// instead.
        /// </summary>
        public static DateTime GetDateTimeFromKey(string glimpseKey) {
            if (string.IsNullOrEmpty(glimpseKey)) {
                throw new InvalidDataException("Empty Glimpse Key");
            }

            var split = glimpseKey.Split(KeySeparator);
            var splitLen = split.Length;

            if (splitLen < 5) {
                throw new InvalidDataException($"Glimpse Key \"{glimpseKey}\": Not enough components");
            }

            if (!long.TryParse(split[4], out var dateTimeTicks)) {
                throw new InvalidDataException($"Glimpse Key \"{glimpseKey}\": Invalid Date Time");
            }

            var timestampUtc = new DateTime(dateTimeTicks, DateTimeKind.Utc);

            if (timestampUtc == DateTime.MinValue) {
                throw new InvalidDataException($"Glimpse Key \"{glimpseKey}\": Invalid Date Time");
            }

            return timestampUtc;
        }

        /// <summary>
        /// Zeroing the session for non-ClassicWeb types makes every synthetic or endpoint record of
        /// a user and type fall under one key, while web records stay split by session.
        /// </summary>
        public static (long, int, AvailableMonitorType) GetKeyUserSessionMonitorTuple(
            long userId,
            int sessionId,
            AvailableMonitorType monitorType) {
            return monitorType == AvailableMonitorType.ClassicWeb
                ? (userId, sessionId, monitorType)
                : (userId, 0, monitorType);
        }

        #endregion

        #region Debugging

        /// <summary>
        /// Builds the interval key for invalid-input counting. This class, with LabelPrefix "web"
        /// and label "session", gives "glimpse-invalid-input-web-session".
        /// </summary>
        public static string GetTimeIntervalKeyInvalidInput(IInvalidInput data) {
            return $"glimpse-invalid-input-{data.LabelPrefix}-{data.InvalidDataLabel}";
        }

        #endregion

        /// <summary>
        /// Only the first failure is kept. Later calls leave HasInvalidInput and the stored label
        /// unchanged, so GetTimeIntervalKeyInvalidInput reports the earliest bad field.
        /// </summary>
        internal static void AssignInvalidInput(IInvalidInput data, string label) {
            if (!data.HasInvalidInput) {
                data.HasInvalidInput = true;
                data.InvalidDataLabel = label;
            }
        }

        #region JSON Input Validations

        /// <summary>
        /// With a sink, the bad value becomes 0 and the label is recorded, so parsing continues.
        /// Without one it throws ArgumentException, so validators called with null data are strict.
        /// </summary>
        internal static void HandleInvalidInput(IInvalidInput data, string label, ref long value) {
            if (data != null) {
                value = 0;
                AssignInvalidInput(data, label);
            } else {
                throw new ArgumentException("Invalid '" + label + "'");
            }
        }

        internal static void HandleInvalidInput(IInvalidInput data, string label, ref double value) {
            if (data != null) {
                value = 0;
                AssignInvalidInput(data, label);
            } else {
                throw new ArgumentException("Invalid '" + label + "'");
            }
        }

        /// <summary>
        /// Integers are used as is, floats are truncated toward zero (3.9 becomes 3), and any other
        /// JSON type counts as 0. Values outside 0..255 go to HandleInvalidInput, so 300 becomes 0
        /// with the label recorded.
        /// </summary>
        internal static byte ValidateByte(JsonObject json, string label, IInvalidInput data) {
            var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (value < byte.MinValue || value > byte.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return (byte) value;
        }

        /// <summary>
        /// Negative values are invalid and become 0. A result of 0 or below returns null, so zero
        /// and failures look the same to the caller. NaN passes the range test but still comes back
        /// as null.
        /// </summary>
        internal static float? ValidateFloatNullable(JsonObject json, string label, IInvalidInput data) {
            var numF = json.FloatObject;

            if (numF < 0 || numF > float.MaxValue) {
                HandleInvalidInput(data, label, ref numF);
            }

            return 0 < numF ? (float) numF : (float?) null;
        }

        /// <summary>
        /// Null passes through. Negative, infinite or NaN values record the label and return null.
        /// Zero is kept, unlike the JsonObject overload. The sink must be non-null, because
        /// AssignInvalidInput reads from it.
        /// </summary>
        internal static float? ValidateFloatNullable(float? value, string label, IInvalidInput data) {
            if (!value.HasValue) {
                return null;
            }

            if (0.0f > value ||
                float.IsInfinity(value.Value) ||
                float.IsNaN(value.Value)) {
                AssignInvalidInput(data, label);

                return null;
            }

            return value;
        }

        /// <summary>
        /// Ids must be 1..int.MaxValue. This always throws and never records, and a null JsonObject
        /// counts as 0. The message appends "-id" to the label, so "site" reports "Invalid
        /// 'site-id'".
        /// </summary>
        internal static int ValidateIntId(JsonObject json, string label) {
            var id = json?.IntegerObject ?? 0;

            if (id <= 0 || id > int.MaxValue) {
                throw new ArgumentException("Invalid '" + label + "-id'");
            }

            return (int) id;
        }

        /// <summary>
        /// Accepts 0..int.MaxValue after the usual integer or float conversion. An out-of-range
        /// value becomes 0 or throws, depending on whether a sink is given.
        /// </summary>
        internal static int ValidateInt(JsonObject json, string label, IInvalidInput data) {
            var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (value < 0 || value > int.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return (int) value;
        }

        /// <summary>
        /// Same range as ValidateInt, but 0, including a zeroed failure, comes back as null.
        /// </summary>
        internal static int? ValidateIntNullable(JsonObject json, string label, IInvalidInput data) {
            var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (value < 0 || value > int.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return 0 < value ? (int) value : (int?) null;
        }

        internal static ushort ValidateScreenDimension(JsonObject json, string label, IInvalidInput data) {
            return ValidateScreenDimension(json.IntegerObject, label, data);
        }

        /// <summary>
        /// Allows 0 to 10000 pixels and prefixes the label with "screen-". The JsonObject overload
        /// reads IntegerObject directly, with no float conversion.
        /// </summary>
        internal static ushort ValidateScreenDimension(long value, string label, IInvalidInput data) {
            var dimension = value;

            if (dimension < ushort.MinValue || dimension > 10000) {
                HandleInvalidInput(data, "screen-" + label, ref dimension);
            }

            return (ushort) dimension;
        }

        /// <summary>
        /// Timings must lie between 0 and 300000 ms (five minutes); failures are labeled "time-"
        /// plus the label.
        /// </summary>
        internal static int ValidateTimingInt(JsonObject json, string label, IInvalidInput data) {
            var timing = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (timing < 0 || timing > 300000) {
                HandleInvalidInput(data, "time-" + label, ref timing);
            }

            return (int) timing;
        }

        /// <summary>
        /// Accepts 0..65535 ms for fields stored as ushort; failures are labeled "time-" plus the
        /// label.
        /// </summary>
        internal static ushort ValidateTimingUShort(JsonObject json, string label, IInvalidInput data) {
            var timing = json.IsInteger ? json.IntegerObject : json.IsFloat ? (ushort) json.FloatObject : 0L;

            if (timing < 0 || timing > ushort.MaxValue) {
                HandleInvalidInput(data, "time-" + label, ref timing);
            }

            return (ushort) timing;
        }

        /// <summary>
        /// The limit defaults to 300000 ms but can be raised per field. Zero or a rejected timing
        /// gives null.
        /// </summary>
        internal static int? ValidateTimingIntNullable(JsonObject json, string label, IInvalidInput data,
            int maxTimingMSec = MaxTimingMSecDefault) {
            var timing = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (timing < 0 || timing > maxTimingMSec) {
                HandleInvalidInput(data, "time-" + label, ref timing);
            }

            return 0 < timing ? (int) timing : (int?) null;
        }

        internal static int? ValidateTimingIntNullableByAverage(JsonObject json, string label, IInvalidInput data,
            int requestCounter) {
            var total = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            // 1) if there are two start renders (time-sr), we average out by counter, because
            // there may be many zero values that increases statistical imbalance
            // 2) ajax-requests, also calculated by average
            // 3) favicon-requests, with same logis

            var v = total / Math.Max(1, requestCounter);
            // The average is range-checked but the total is returned. A total of 900000 over 4
            // requests averages 225000, passes, and returns 900000. A counter of 0 or below
            // divides by 1, and a failing average zeroes the total so the result is null.
            if (v < 0 || v > 300000) {
                HandleInvalidInput(data, "time-avg-" + label, ref total);
            }

            return 0 < total ? (int) total : (int?) null;
        }

        internal static ushort? ValidateTimingUShortNullable(JsonObject json, string label, IInvalidInput data) {
            var timing = json.IsInteger ? json.IntegerObject : json.IsFloat ? (ushort) json.FloatObject : 0L;

            if (timing < 0 || timing > ushort.MaxValue) {
                HandleInvalidInput(data, "time-" + label, ref timing);
            }

            return 0 < timing ? (ushort) timing : (ushort?) null;
        }

        /// <summary>
        /// Accepts 0..uint.MaxValue, and 0 gives null. ValidateUInt below keeps the same range but
        /// returns 0 instead of null.
        /// </summary>
        internal static uint? ValidateUIntNullable(JsonObject json, string label, IInvalidInput data) {
            var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (value < uint.MinValue || value > uint.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return 0 < value ? (uint) value : (uint?) null;
        }

        internal static uint ValidateUInt(JsonObject json, string label, IInvalidInput data) {
            var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (value < uint.MinValue || value > uint.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return (uint) value;
        }

        /// <summary>
        /// User ids must be positive, and a missing JsonObject counts as 0. This throws instead of
        /// recording because records cannot be keyed without a user.
        /// </summary>
        internal static long ValidateUserId(JsonObject json) {
            var userId = json?.IntegerObject ?? 0;

            if (userId <= 0) {
                throw new ArgumentException("Invalid 'user-id'");
            }

            return userId;
        }

        /// <summary>
        /// A null JsonObject becomes -1, so a missing field is treated as invalid: it becomes 0
        /// with a sink, or throws without one.
        /// </summary>
        internal static ushort ValidateUShort(JsonObject json, string label, IInvalidInput data) {
            var value = json != null
                ? json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L
                : -1L;

            if (value < ushort.MinValue || value > ushort.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return (ushort) value;
        }

        /// <summary>
        /// Accepts 0..65535, and 0 gives null; an out-of-range value becomes 0 and so also null.
        /// </summary>
        internal static ushort? ValidateUShortNullable(JsonObject json, string label, IInvalidInput data) {
            var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long) json.FloatObject : 0L;

            if (value < ushort.MinValue || value > ushort.MaxValue) {
                HandleInvalidInput(data, label, ref value);
            }

            return 0 < value ? (ushort) value : (ushort?) null;
        }

        #endregion

        #region IReportAggregationData.AggregateMeasurement Methods

        /// <summary>
        /// Sampled measurements receive the value together with the helper's
        /// GlimpseSamplingMultiplier; plain ones get the raw value. The int, long and double
        /// overloads always return true.
        /// </summary>
        internal static bool AggregateMeasurement(IMeasurement measurement, int value, ReportAggregationHelperData helperData) {
            var measurementSampled = measurement as IMeasurementSampled;

            if (measurementSampled == null) {
                measurement.Aggregate((long) value);
            } else {
                measurementSampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
            }

            return true;
        }

        internal static bool AggregateMeasurement(IMeasurement measurement, long value, ReportAggregationHelperData helperData) {
            var measurementSampled = measurement as IMeasurementSampled;

            if (measurementSampled == null) {
                measurement.Aggregate(value);
            } else {
                measurementSampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
            }

            return true;
        }

        /// <summary>
        /// Aggregates only when a value is present and returns whether it was. A caller can
        /// therefore tell a missing timing from a recorded one.
        /// </summary>
        internal static bool AggregateMeasurement(IMeasurement measurement, int? value, ReportAggregationHelperData helperData) {
            var hasValue = value.HasValue;

            if (hasValue) {
                var measurementSampled = measurement as IMeasurementSampled;

                if (measurementSampled == null) {
                    measurement.Aggregate((long) value.Value);
                } else {
                    measurementSampled.Aggregate(value.Value, helperData.GlimpseSamplingMultiplier);
                }
            }

            return hasValue;
        }

        internal static bool AggregateMeasurement(IMeasurement measurement, double value, ReportAggregationHelperData helperData) {
            var measurementSampled = measurement as IMeasurementSampled;

            if (measurementSampled == null) {
                measurement.Aggregate(value);
            } else {
                measurementSampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
            }

            return true;
        }

        /// <summary>
        /// Only an exact 0.0 is skipped. Negative and very small values are still aggregated with
        /// the sampling multiplier when the measurement is sampled.
        /// </summary>
        internal static bool AggregateMeasurementWithZeroCheck(IMeasurement measurement, double value
            , ReportAggregationHelperData helperData) {
            if (value == 0.0d) {
                // Will not count 0, but will allow the call sites to aggregate follow on measurements. In older code it
                // was not returning ensuring ConnectTime and SslTimeMSec are not aggregated if the value is zero
                return false;
            }

            var measurementSampled = measurement as IMeasurementSampled;

            if (measurementSampled == null) {
                measurement.Aggregate(value);
            } else {
                measurementSampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
            }

            return true;
        }

        internal static bool AggregateMeasurement(IMeasurement measurement, double? value,
            ReportAggregationHelperData helperData) {
            var hasValue = value.HasValue;

            if (hasValue) {
                var measurementSampled = measurement as IMeasurementSampled;

                if (measurementSampled == null) {
                    measurement.Aggregate(value.Value);
                } else {
                    measurementSampled.Aggregate(value.Value, helperData.GlimpseSamplingMultiplier);
                }
            }

            return hasValue;
        }

        /// <summary>
        /// A PercentageMeasurement takes numerator and denominator unsampled. A
        /// RatioSampledMeasurement also gets the sampling multiplier. Any other type is left
        /// untouched and false is returned.
        /// </summary>
        internal static bool AggregatePercentageMeasurement(IMeasurement measurement, int numerator,
            int denominator, ReportAggregationHelperData helperData) {
            var isHandled = true;

            if (measurement is PercentageMeasurement measurement1) {
                measurement1.Aggregate(numerator, denominator);
            } else {
                if (measurement is RatioSampledMeasurement measurement2) {
                    measurement2.Aggregate(numerator, denominator, helperData.GlimpseSamplingMultiplier);
                } else {
                    isHandled = false;
                }
            }

            return isHandled;
        }

        /// <summary>
        /// RatioSampledMeasurement is tested before RatioMeasurement, so a sampled ratio always
        /// gets the multiplier. Other measurement types return false.
        /// </summary>
        internal static bool AggregateRatioMeasurement(IMeasurement measurement, int numerator,
            int denominator, ReportAggregationHelperData helperData) {
            var isHandled = true;

            if (measurement is RatioSampledMeasurement measurement1) {
                measurement1.Aggregate(numerator, denominator, helperData.GlimpseSamplingMultiplier);
            } else {
                if (measurement is RatioMeasurement measurement2) {
                    measurement2.Aggregate(numerator, denominator);
                } else {
                    isHandled = false;
                }
            }

            return isHandled;
        }

        /// <summary>
        /// Only LongAverageMeasurement is handled. helperData is not used, so no sampling
        /// multiplier applies.
        /// </summary>
        internal static bool AggregateLongAverageMeasurement(IMeasurement measurement, long numerator,
            long denominator, ReportAggregationHelperData helperData) {
            if (measurement is LongAverageMeasurement measurement1) {
                measurement1.Aggregate(numerator, denominator);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one when the flag is set, scaled by the sampling multiplier for sampled
        /// measurements, and returns the flag.
        /// </summary>
        internal static bool IncrementCounterMeasurement(IMeasurement measurement, bool flag, ReportAggregationHelperData helperData) {
            if (flag) {
                var measurementSampled = measurement as IMeasurementSampled;

                if (measurementSampled == null) {
                    measurement.IncrementCounter(1L);
                } else {
                    measurementSampled.IncrementCounter(helperData.GlimpseSamplingMultiplier, 1L);
                }
            }

            return flag;
        }

        /// <summary>
        /// Adds the given increment only when one is present. Sampled measurements receive the
        /// multiplier together with the increment.
        /// </summary>
        internal static bool IncrementCounterMeasurement(IMeasurement measurement, long? incr,
            ReportAggregationHelperData helperData) {
            var hasIncrement = incr.HasValue;

            if (hasIncrement) {
                var measurementSampled = measurement as IMeasurementSampled;

                if (measurementSampled == null) {
                    measurement.IncrementCounter(incr.Value);
                } else {
                    measurementSampled.IncrementCounter(helperData.GlimpseSamplingMultiplier, incr.Value);
                }
            }

            return hasIncrement;
        }

        /// <summary>
        /// Mirror of the bool IncrementCounterMeasurement: removes one when the flag is set,
        /// passing the sampling multiplier to sampled measurements.
        /// </summary>
        internal static bool DecrementCounterMeasurement(IMeasurement measurement, bool flag,
            ReportAggregationHelperData helperData) {
            if (flag) {
                var measurementSampled = measurement as IMeasurementSampled;

                if (measurementSampled == null) {
                    measurement.DecrementCounter();
                } else {
                    measurementSampled.DecrementCounter(helperData.GlimpseSamplingMultiplier);
                }
            }

            return flag;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Deep copy through the copy constructor, with waterfall data included and the full web
        /// record kept.
        /// </summary>
        public object Clone() {
            return new GlimpseDetailsRecord(this);
        }

        #endregion

        #region CopyFrom

        /// <summary>
        /// Copies the header fields. The IP address is rebuilt from its bytes, the geography goes
        /// through its copy constructor, and the child is a copy re-pointed at this record. Site
        /// id, network device type, internal IP, stream position and invalid-input state are not
        /// copied. If the source has no child, any child this instance already holds is kept.
        /// </summary>
        public void CopyFrom(GlimpseDetailsRecord copyFrom, bool isLight = false, bool copyWaterfall = true) {
            InstantaenousId = copyFrom.InstantaenousId;
            LoggerTimestamp = copyFrom.LoggerTimestamp;
            _monitorType = copyFrom._monitorType;
            _nonWebBitFlags = copyFrom._nonWebBitFlags;
            _sampleRate = copyFrom._sampleRate;
            _sessionId = copyFrom._sessionId;
            _timestampUtc = copyFrom._timestampUtc;
            _userId = copyFrom._userId;
            _sonarLocationId = copyFrom._sonarLocationId;

            if (copyFrom._userIPAddress != null) {
                _userIPAddress = new IPAddress(copyFrom._userIPAddress.GetAddressBytes());
            }

            if (copyFrom._geographyIpRangeData != null) {
                _geographyIpRangeData = new GlimpseGeographyIpRangeFlyweight(copyFrom._geographyIpRangeData);
            }

            if (copyFrom._webRecord != null) {
                _webRecord = new GlimpseWebDetailsRecord(this, copyFrom._webRecord, isLight,
                    copyWaterfall);
            } else {
                if (copyFrom._endpointRecord != null) {
                    _endpointRecord = copyFrom._endpointRecord.Clone() as IGlimpseEndpointRecord;

                    _endpointRecord.DetailsRecord = this;
                }
            }
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Sorts by monitor type first. Web records then order by user, web session, timestamp and
        /// page view or view count. Endpoint records order by timestamp, then by the endpoint's own
        /// comparison. A record with a child sorts before a same-type record without one.
        /// </summary>
        public int CompareTo(GlimpseDetailsRecord other) {
            var comp = _monitorType.CompareTo(other._monitorType);

            if (comp == 0) {
                if (_webRecord != null) {
                    if (other._webRecord != null) {
                        comp = _userId.CompareTo(other._userId);

                        if (comp == 0) {
                            comp = _webRecord.SessionId.CompareTo(other._webRecord.SessionId);

                            if (comp == 0) {
                                comp = _timestampUtc.CompareTo(other._timestampUtc);

                                if (comp == 0) {
                                    comp = _webRecord.CompareToPageViewCount(other._webRecord);
                                }
                            }
                        }
                    } else {
                        comp = -1;
                    }
                } else {
                    if (_endpointRecord != null) {
                        if (other._endpointRecord != null) {
                            comp = _timestampUtc.CompareTo(other._timestampUtc);

                            if (comp == 0) {
                                comp = _endpointRecord.CompareTo(other._endpointRecord);
                            }
                        } else {
                            comp = -1;
                        }
                    } else {
                        comp = _timestampUtc.CompareTo(other._timestampUtc);
                    }
                }
            }

            return comp;
        }

        #endregion

        #region IBinaryReaderWriter

        /// <summary>
        /// Writes base data, then the layout for this Version. From version 16 that is the type
        /// byte, optional sonar location and logger timestamp, then either the endpoint header and
        /// endpoint data or the web record. Older versions write the web record alone. Writing can
        /// create or replace the child as a side effect.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            var stream = writer.BaseStream;
            // Taken before base.Write so the position marks the start of the whole record.
            // UpdateBitFlags and ReadBitFlags add GetChildRecordOffset to that start.
            _streamPosition = stream.CanSeek ? stream.Position : -1L;

            base.Write(writer);

            var version = Version;

            if (version >= LastVersionBeforeMultipleMonitorTypes + 1) {
                writer.Write((byte) _monitorType);

                if (version >= LastVersionBeforeMultipleMonitorTypes + 1 + 1) {
                    writer.Write(_sonarLocationId);

                    if (version > CurrentVersionValue - 1) {
                        BinaryFileUtility.WriteDateTime(writer, LoggerTimestamp);
                    }
                }

                // Correction runs before the child is chosen, so an older version never writes a
                // ping or single-object child the matching read would downgrade to a web record.
                AutoCorrectMonitorTypeByVersion(version);
                CreateInstanceForMonitorType();

                if (_endpointRecord != null) {
                    WriteSonarHeader(writer);
                    _endpointRecord.Write(writer);
                } else {
                    _webRecord.Write(writer, true);
                }

                // Version 20 keeps the logger timestamp after the child in dynamic form; version
                // 21 writes it before the child. Read mirrors both positions.
                if (version == CurrentVersionValue - 1) {
                    BinaryFileUtility.WriteDateTimeDynamic(writer, LoggerTimestamp);
                }
            }
            else {
                // Pre-16 layouts have no type byte and can only hold a web record. One is created
                // if missing and given this Version, and any endpoint child is not written.
                if (_webRecord == null) {
                    _webRecord = new GlimpseWebDetailsRecord(this);
                }

                _webRecord.Version = version;
                _webRecord.Write(writer, false);
            }
        }

        /// <summary>
        /// The field order must match ReadSonarHeader exactly. The instantaneous id is added only
        /// above version 18, the same threshold Randomize uses when it assigns one.
        /// </summary>
        private void WriteSonarHeader(BinaryWriter w) {
            BinaryFileUtility.WriteDateTimeDynamic(w, _timestampUtc);
            w.Write(_userId);
            w.Write(_sessionId);
            w.Write(_sampleRate);
            w.Write(_nonWebBitFlags);

            BinaryFileUtility.WriteVarBinary1(w, _userIPAddress?.GetAddressBytes(), null);

            BinaryFileUtility.WriteObject(w, _geographyIpRangeData);

            if (Version > CurrentVersionValue - 3) {
                BinaryFileUtility.WriteCounter(w, InstantaenousId);
            }
        }

        /// <summary>
        /// Full read with no parts of the web record skipped.
        /// </summary>
        public override void Read(BinaryReader reader) {
            Read(reader, GlimpseWebDetailsRecord.ReadSkipFlags.ReadAll);
        }

        /// <summary>
        /// Mirrors Write field for field. readSkipFlags reaches the web record only in the version
        /// 16 and later layout; older layouts always read everything.
        /// </summary>
        public void Read(BinaryReader reader, GlimpseWebDetailsRecord.ReadSkipFlags readSkipFlags) {
            var stream = reader.BaseStream;
            _streamPosition = stream.CanSeek ? stream.Position : -1L;

            // Cleared so Equals compares fields again for binary-loaded records.
            _readFromJson = false;

            base.Read(reader);

            var version = Version;

            if (version >= LastVersionBeforeMultipleMonitorTypes + 1) {
                // Assigned directly from the stored byte. Unlike JSON Read, an unfiltered type
                // reaches CreateInstanceForMonitorType.
                _monitorType = (AvailableMonitorType) reader.ReadByte();

                if (version >= LastVersionBeforeMultipleMonitorTypes + 1 + 1) {
                    _sonarLocationId = reader.ReadInt32();

                    if (version > CurrentVersionValue - 1) {
                        LoggerTimestamp = BinaryFileUtility.ReadDateTime(reader);
                    }
                }

                // Same correct-then-create order as Write, so the child read here has the type the
                // writer used.
                AutoCorrectMonitorTypeByVersion(version);
                CreateInstanceForMonitorType();

                if (_endpointRecord != null) {
                    ReadSonarHeader(reader);
                    _endpointRecord.Read(reader);
                } else {
                    _webRecord.Read(reader, true, readSkipFlags);
                }

                if (version == CurrentVersionValue - 1) {
                    LoggerTimestamp = BinaryFileUtility.ReadDateTimeDynamic(reader);
                }
            } else {
                // Old layout: a web record is created if needed, and the version is handed to it
                // so it can parse its own older format.
                if (_webRecord == null) {
                    _webRecord = new GlimpseWebDetailsRecord(this);
                }

                _webRecord.Version = version;
                _webRecord.Read(reader, false, GlimpseWebDetailsRecord.ReadSkipFlags.ReadAll);
            }
        }

        /// <summary>
        /// Reads in WriteSonarHeader's order; the instantaneous id is present only above version
        /// 18.
        /// </summary>
        private void ReadSonarHeader(BinaryReader r) {
            BinaryFileUtility.ReadDateTimeDynamic(r, out _timestampUtc);
            _userId = r.ReadInt64();
            _sessionId = r.ReadInt32();
            _sampleRate = r.ReadSingle();
            _nonWebBitFlags = r.ReadByte();

            BinaryFileUtility.ReadIPAddress(r, ref _userIPAddress);

            BinaryFileUtility.ReadObject<GlimpseGeographyIpRangeFlyweight>(r, ref _geographyIpRangeData, false);

            if (Version > CurrentVersionValue - 3) {
                BinaryFileUtility.ReadCounter(r, out long value);
                InstantaenousId = value;
            }
        }

        /// <summary>
        /// Creates a fresh dictionary, so the Add calls for the timestamp keys in the dictionary
        /// overload cannot meet an existing key.
        /// </summary>
        public void Write(out JsonObject writer) {
            var dict = new Dictionary<string, JsonObject>(DictionaryCapacity);
            writer = new JsonObject(dict);
            Write(dict);
        }

        public override void Write(IDictionary<string, JsonObject> writer) {
            Write(writer, false);
        }

        /// <summary>
        /// Fields at zero or MinValue are left out, and the monitor type is written only for
        /// non-web records. The header comes first; then the web record writes its own keys (with
        /// the trie option), or an endpoint record writes through IJsonWriterDictionary.
        /// </summary>
        public void Write(IDictionary<string, JsonObject> writer, bool useTrieForWaterfall) {
            if (_networkDeviceType != AvailableGlimpseSonarNetworkDeviceType.Undefined) {
                writer[ParameterSonarNetworkDeviceTypeId] =
                    new JsonObject((long) _networkDeviceType);
            }

            if (!IsMonitorTypeRealUser) {
                writer[ParameterMonitorType] = new JsonObject((long) _monitorType);
            }

            if (0 < _siteId) {
                writer[ParameterSiteId] = new JsonObject((long) _siteId);
            }

            if (0 < _userId) {
                writer[ParameterUserId] = new JsonObject(_userId);
            }

            if (0 < _sessionId) {
                writer[ParameterSessionId] = new JsonObject((long) _sessionId);
            }

            if (InstantaenousId != 0) {
                writer[ParameterInstantaneousId] = new JsonObject(InstantaenousId);
            }

            if (0 < _sonarLocationId) {
                writer[ParameterSonarLocationId] = new JsonObject((long) _sonarLocationId);
            }

            // Timestamps use Add instead of the indexer. A dictionary that already holds "t" or
            // "_lt" makes a standard dictionary throw rather than overwrite.
            if (!_timestampUtc.Equals(DateTime.MinValue)) {
                writer.Add(ParameterTimestampOverride,
                    new JsonObject(DateTimeUtility.GetString(_timestampUtc,
                        DateTimeUtility.Format.YMD_HMSm_Utc)));
            }

            if (LoggerTimestamp > DateTime.MinValue) {
                writer.Add(ParameterLoggerTimestamp,
                    new JsonObject(DateTimeUtility.GetString(LoggerTimestamp,
                        DateTimeUtility.Format.YMD_HMSm_Utc)));
            }

            // Records with no child write only the header keys.
            if (_webRecord != null) {
                _webRecord.Write(writer, useTrieForWaterfall);
            } else {
                ((IJsonWriterDictionary) _endpointRecord)?.Write(writer);
            }
        }

        /// <summary>
        /// Validates that the JSON is a dictionary, then reads with Clear first so no earlier
        /// values leak in.
        /// </summary>
        public void Read(JsonObject reader) {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject, true);
        }

        /// <summary>
        /// Without doClear, keys absent from the input leave the current values in place. Either
        /// way the monitor type must be read before the child is created, because the type decides
        /// which child parses the rest of the dictionary.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear) {
            if (doClear) {
                Clear();
            }

            _readFromJson = true;

            JsonObject jsonObject;

            // Optionals
            if (reader.TryGetValue(ParameterSonarNetworkDeviceTypeId, out jsonObject) && jsonObject.IsInteger) {
                _networkDeviceType = (AvailableGlimpseSonarNetworkDeviceType) (byte) jsonObject.IntegerObject;
            }

            // Goes through the MonitorType setter, so unknown types become ClassicWeb and get a
            // web child.
            if (reader.TryGetValue(ParameterMonitorType, out jsonObject) && jsonObject.IsInteger) {
                MonitorType = (AvailableMonitorType) (int) jsonObject.IntegerObject;
            }

            // A non-positive or oversized site id throws here instead of being recorded as invalid
            // input.
            if (reader.TryGetValue(ParameterSiteId, out jsonObject) && jsonObject.IsInteger) {
                _siteId = ValidateIntId(jsonObject, "site");
            }

            // The user id is taken unchecked; Validate rejects a non-positive value later for
            // record types that need one.
            if (reader.TryGetValue(ParameterUserId, out jsonObject) && jsonObject.IsInteger) {
                _userId = jsonObject.IntegerObject;
            }

            if (reader.TryGetValue(ParameterSessionId, out jsonObject) && jsonObject.IsInteger) {
                _sessionId = ValidateInt(jsonObject, "session", this);
            }

            if (reader.TryGetValue(ParameterInstantaneousId, out jsonObject) && jsonObject.IsInteger) {
                InstantaenousId = jsonObject.IntegerObject;
            }

            if (reader.TryGetValue(ParameterSonarLocationId, out jsonObject) && jsonObject.IsInteger) {
                _sonarLocationId = ValidateInt(jsonObject, "sonar-location", this);
            }

            if (reader.TryGetValue(ParameterInternalIpAddress, out jsonObject) && jsonObject.IsString) {
                _internalIPAddress = jsonObject.IPAddressObject;
            }

            // A value that yields MinValue is ignored and leaves the current timestamp in place.
            // The logger timestamp below follows the same rule.
            if (reader.TryGetValue(ParameterTimestampOverride, out jsonObject)) {
                var dt = jsonObject.DateTimeObject;
                if (!dt.Equals(DateTime.MinValue)) {
                    _timestampUtc = dt;
                }
            }

            if (reader.TryGetValue(ParameterLoggerTimestamp, out jsonObject)) {
                var dt = jsonObject.DateTimeObject;
                if (!dt.Equals(DateTime.MinValue)) {
                    LoggerTimestamp = dt;
                }
            }

            // After Clear the type is ClassicWeb unless the input named another. A ping input
            // therefore reuses a cleared ping child, while a web input drops any endpoint child
            // left from before.
            CreateInstanceForMonitorType();

            if (_endpointRecord != null) {
                _endpointRecord.Read(reader, false);
            } else {
                _webRecord.Read(reader, false);
            }
        }

        #endregion

        #region IFreee

        /// <summary>
        /// Resets the header to web defaults and clears children in place instead of dropping them,
        /// so CreateInstanceForMonitorType can reuse one of the right type. Sample rate becomes
        /// 1.0. Site id, network device type, internal IP, the invalid-input label and the cached
        /// sample factor are kept.
        /// </summary>
        public void Clear() {
            HasInvalidInput = false;

            _endpointRecord?.Clear();

            _monitorType = AvailableMonitorType.ClassicWeb;
            _geographyIpRangeData?.Clear();
            InstantaenousId = 0;
            LoggerTimestamp = DateTime.MinValue;
            _nonWebBitFlags = 0;
            _sampleRate = 1.0f;
            _sessionId = 0;
            _sonarLocationId = 0;
            _timestampUtc = DateTime.MinValue;
            _userId = 0;
            _userIPAddress = null;

            _webRecord?.Clear();
        }

        #endregion

        #region MonitorContent

        /// <summary>
        /// Renders the header as HTML key and value rows, with "&amp;nbsp;" for unset timestamps.
        /// Web records then append the web child's content. Non-web records add the instantaneous
        /// id when nonzero, the decoded non-web flags and the endpoint content.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord("Timestamp (UTC)",
                !_timestampUtc.Equals(DateTime.MinValue)
                    ? DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.YMD_HMS_Utc)
                    : "&nbsp;");
            writer.TableKeyValueRecord("User-ID", _userId);
            writer.TableKeyValueRecord("Session-ID", _sessionId);
            writer.TableKeyValueRecord("User-IP-Address", _userIPAddress);
            writer.TableKeyValueRecord("Sample-Rate", _sampleRate);
            writer.TableKeyValueRecord("Monitor-Type", _monitorType);

            if (_geographyIpRangeData != null) {
                writer.TableKeyValueRecord("Geo-IP-Data",
                    MonitorQuerySingleton.GetMonitorHeaderContentFooter(format,
                        _geographyIpRangeData));
            }

            if (_sonarLocationId != 0) {
                writer.TableKeyValueRecord("Sonar-Location",
                    MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, _sonarLocationId));
            }

            if (_webRecord != null) {
                writer.Append(_webRecord.GetMonitorContent(format));
            } else {
                if (InstantaenousId != 0) {
                    writer.TableKeyValueRecord("Instantaneous-ID", InstantaenousId);
                }

                writer.TableKeyValueRecord("Non-Web-Flags",
                    EnumerationUtility.GetBitFlagsString<NonWebFlags>(_nonWebBitFlags, false, true));

                if (_endpointRecord != null) {
                    writer.Append(_endpointRecord.GetMonitorContent(format));
                }
            }

            writer.TableKeyValueRecord("Logger Timestamp (UTC)",
                !LoggerTimestamp.Equals(DateTime.MinValue)
                    ? DateTimeUtility.GetString(LoggerTimestamp,
                        DateTimeUtility.Format.YMD_HMS_Utc)
                    : "&nbsp;");

            return writer.ToString();
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Full comparison, waterfall and bit flags included.
        /// </summary>
        public bool Equals(GlimpseDetailsRecord other) {
            return Equals(other, true, true);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a record that either side read from JSON
        /// compares equal without any field check. Otherwise every header field must match, IP
        /// addresses compared as text. The web children must both be absent or both present and
        /// equal, and the endpoint children likewise. Site id is not compared.
        /// </summary>
        public bool Equals(GlimpseDetailsRecord other, bool checkWaterfall, bool checkBitFlags) {
            var fromJson = _readFromJson || other._readFromJson;
            var hasWebRecord = _webRecord != null && other._webRecord != null;

            var result = fromJson
                         || base.Equals(other)
                         && _sampleRate.Equals(other._sampleRate)
                         && _nonWebBitFlags.Equals(other._nonWebBitFlags)
                         && (string.Equals(_userIPAddress?.ToString(), other._userIPAddress?.ToString()))
                         && ObjectUtility.Equals(_geographyIpRangeData, other._geographyIpRangeData)
                         && _userId.Equals(other._userId)
                         && _sessionId.Equals(other._sessionId)
                         && _timestampUtc.Equals(other._timestampUtc)
                         && InstantaenousId.Equals(other.InstantaenousId)
                         && (!hasWebRecord && _webRecord == null && other._webRecord == null ||
                             hasWebRecord && _webRecord.Equals(other._webRecord, checkWaterfall, checkBitFlags))
                         && (_endpointRecord == null ? other._endpointRecord == null : _endpointRecord.Equals(other._endpointRecord))
                         && _sonarLocationId == other._sonarLocationId
                         && LoggerTimestamp.Equals(other.LoggerTimestamp);

            return result;
        }

        #endregion

        #region IRandomize

        /// <summary>
        /// Randomize with waterfall assignment allowed.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Randomize(parameters, true);
        }

        /// <summary>
        /// Starts from Clear, draws a Version, then fills only the fields that Version can store.
        /// Monitor type comes from version 16, sonar location from 17, the logger timestamp above
        /// 19 and the instantaneous id above 18. This mirrors the binary thresholds so a randomized
        /// record survives a round trip.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool allowWaterfallAssignment) {
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var currentVersion = Version;

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestamp)) {
                _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            }

            _siteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
            _userId = RandomizeUtility.RandomLong(parameters, RandomizeUserId);
            _sessionId = RandomizeUtility.RandomInt(parameters, RandomizeSessionId);
            // An integer draw divided by 10000.0, so the rate falls in the range the parameter
            // allows divided by 10000.
            _sampleRate = RandomizeUtility.RandomInt(parameters, RandomizeSampleRate) / 10000.0f;

            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasGeoIPData)) {
                _geographyIpRangeData = RandomizeUtility.RandomizeObject<GlimpseGeographyIpRangeFlyweight>(parameters);
            } else {
                _geographyIpRangeData = null;
            }

            if (1 < currentVersion && RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserIPAddress)) {
                _userIPAddress = RandomizeUtility.RandomIPAddress(false);
            }

            // Goes through the MonitorType setter and then the version correction. A version 16 or
            // 17 record therefore never ends up as ping or single object.
            if (currentVersion >= LastVersionBeforeMultipleMonitorTypes + 1) {
                MonitorType = (AvailableMonitorType) RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);

                AutoCorrectMonitorTypeByVersion(currentVersion);

                if (LastVersionBeforeMultipleMonitorTypes + 1 < currentVersion &&
                    RandomizeUtility.RandomBoolean(parameters, RandomizeHasSonarLocationId)) {
                    _sonarLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSonarLocationId);
                }
            } else {
                _monitorType = AvailableMonitorType.ClassicWeb;
            }

            if (19 < currentVersion && RandomizeUtility.RandomBoolean(parameters, RandomizeHasLoggerTimestamp)) {
                LoggerTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeHasLoggerTimestamp);
            }

            _nonWebBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeNonWebFlags);

            // The child is chosen after all header fields, so the randomized monitor type decides
            // which record type gets randomized.
            CreateInstanceForMonitorType();

            if (_endpointRecord != null) {
                if (18 < currentVersion && RandomizeUtility.RandomBoolean(parameters, RandomizeHasInstantaneousId)) {
                    InstantaenousId = RandomizeUtility.RandomLong(parameters, RandomizeInstantaneousId);
                }

                _endpointRecord.Randomize(parameters);
            } else {
                // Web records do not serialize these bits, so they are zeroed to keep round-trip
                // equality.
                _nonWebBitFlags = 0;

                _webRecord.Randomize(parameters, allowWaterfallAssignment, !DoesVersionSupportMultipleMonitorTypes);
            }
        }

        #endregion

        #region Methods To Handle Invalid User Input

        /// <summary>
        /// Checks the data each type needs, in order: trace route, ping, single object, Nprobe
        /// segments, then R-factor records. Every other type, including ClassicWeb and bandwidth,
        /// must have a positive user id instead. Failures throw ArgumentException,
        /// ArgumentNullException or InvalidDataException.
        /// </summary>
        public void Validate() {
            if (IsMonitorTypeTraceRoute) {
                if (TraceRouteRecord?.TraceRoute == null) {
                    throw new ArgumentException("Missing 'trace-route' data");
                }
            } else if (IsMonitorTypePing) {
                if (PingRecord?.Ping == null) {
                    throw new ArgumentException("Missing 'ping' data");
                }
            } else if (IsMonitorTypeSingleObject) {
                if (string.IsNullOrEmpty(SingleObjectRecord?.FullUrl)) {
                    throw new ArgumentException("Missing 'single-object' data");
                }
            } else if (IsMonitorTypeNprobe) {
                if (NprobeRecord == null) {
                    throw new ArgumentNullException("Missing Nprobe data");
                }
                
                if (NprobeRecord.Segments == null || NprobeRecord.Segments.Count == 0) {
                    throw new InvalidDataException("Nprobe record needs atleast one Segment");
                }
            } else if (IsMonitorTypeNprobeRFactor) {
                if (NprobeRFactorRecordContainer == null) {
                    throw new ArgumentNullException("Missing NProbeRFactorContainerData data");
                }

                if ((NprobeRFactorRecordContainer?.NProbeRFactorRecords?.Count ?? 0) == 0) {
                    throw new InvalidDataException("NprobeRFactor container needs atleast one NProbeRFactorRecord");
                }
            } else if (_userId <= 0) {
                throw new ArgumentException("Invalid 'user-id'");
            }
        }

        /// <summary>
        /// Returns this record if its own flag is set. Otherwise it returns the web child's first
        /// invalid part, or the endpoint child when it reports invalid input, or null.
        /// </summary>
        public IInvalidInput GetFirstInvalidInputData() {
            if (!HasInvalidInput) {
                return _webRecord?.GetFirstInvalidInputData() ??
                       (!(_endpointRecord?.HasInvalidInput ?? false) ? null : (IInvalidInput) _endpointRecord);
            }
            
            return this;
        }

        #endregion

        #region Packed Flags Manipulation Methods

        /// <summary>
        /// True when any bit of the flag is set in _nonWebBitFlags, which only non-web records use.
        /// </summary>
        public bool GetNonWebFlag(NonWebFlags flag) {
            return 0 < (_nonWebBitFlags & (byte) flag);
        }

        public bool GetFlag(GlimpseWebDetailsRecord.Flags flag) {
            return _webRecord?.GetFlag(flag) ?? false;
        }

        #endregion

        #region IReportAggregationData

        /// <summary>
        /// Delegates to the web or endpoint child; a record with no child yields null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData) {
            return MonitorBasedReportData?.GetMetricValue(metricType, helperData);
        }

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData) {
            return MonitorBasedReportData?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
        }

        #endregion

        #region IReportDimensionData

        /// <summary>
        /// Public entry that always allows the child to answer dimensions this class does not
        /// handle.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) {
            return GetDimensionKey(filter, delGenerateObject, true);
        }

        /// <summary>
        /// Second call allows customization. For example, we may need to use older format sometimes.
        /// </summary>
        internal object GetDimensionKey(FeederAlertGroupItemFilter filter,
            FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject, bool allowDefaultHandling) {
            // Header dimensions are answered here; anything else goes to the child only when
            // allowDefaultHandling is true, otherwise it gives null.
            object value = null;
            switch (filter.FilterType) {
                case AvailableLightCustomReportNonDateKey.ContinentCountryGeonameId:
                case AvailableLightCustomReportNonDateKey.ContinentGeonameId:
                case AvailableLightCustomReportNonDateKey.CountryHash:
                case AvailableLightCustomReportNonDateKey.ContinentContinentISO2Geonameid:
                case AvailableLightCustomReportNonDateKey.ContinentContinentISO2:
                case AvailableLightCustomReportNonDateKey.ContinentContinentISO2Hash:
                case AvailableLightCustomReportNonDateKey.ConnectionType:
                case AvailableLightCustomReportNonDateKey.Continent:
                case AvailableLightCustomReportNonDateKey.ContinentCountryGeonameIdCityGeonameId:
                case AvailableLightCustomReportNonDateKey.ContinentCountryGeonameIdCityGeonameIdCityName:
                    // All geographic dimensions come from the flyweight's static helper, which
                    // receives the possibly null geography data.
                    value = GlimpseGeographyIpRangeFlyweight.GetDimensionKey(_geographyIpRangeData, filter, delGenerateObject);
                    break;
                // Returns the IPAddress object itself, not its text.
                case AvailableLightCustomReportNonDateKey.Ip:
                    value = _userIPAddress;
                    break;
                case AvailableLightCustomReportNonDateKey.Timestamp:
                    value = DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.YMD_HMSm_Utc);
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorType:
                    value = ErrorCodeDimension;
                    break;
                case AvailableLightCustomReportNonDateKey.ErrorCode:
                    value = ErrorType;
                    break;
                case AvailableLightCustomReportNonDateKey.GlimpseKey:
                    value = GlimpseKey;
                    break;
                case AvailableLightCustomReportNonDateKey.HasWaterfall:
                    value = HasWaterfall;
                    break;
                // Only endpoint records with a nonzero id report it; web records give null even
                // when they carry an id.
                case AvailableLightCustomReportNonDateKey.InstantaneousId: {
                    if (_endpointRecord != null && InstantaenousId != 0) {
                        value = InstantaenousId;
                    }

                    break;
                }
                // The raw monitor-type byte, so each data source type becomes its own dimension
                // value.
                case AvailableLightCustomReportNonDateKey.DataPointSourceType:
                    value = (byte) _monitorType;
                    break;
                case AvailableLightCustomReportNonDateKey.SonarLocationId:
                    value = _sonarLocationId;
                    break;
                case AvailableLightCustomReportNonDateKey.UserId:
                    value = _userId;
                    break;
                case AvailableLightCustomReportNonDateKey.KeyUserSession:
                    value = KeyUserSessionString;
                    break;
                // Device, browser and operating system values are built by the caller's delegate
                // from this record.
                case AvailableLightCustomReportNonDateKey.OperatingSystem:
                case AvailableLightCustomReportNonDateKey.DeviceType:
                case AvailableLightCustomReportNonDateKey.BrowserType:
                case AvailableLightCustomReportNonDateKey.OperatingSystemFamily:
                    value = delGenerateObject(this, filter);
                    break;
                // The display test type as an int, or null for ClassicWeb and unlisted endpoint
                // types.
                case AvailableLightCustomReportNonDateKey.DisplayTestType: {
                    AvailableDisplayTestType? testType = DisplayTestType;
                    int? tmpvalue = (!testType.HasValue ? null : new int?((int) testType.GetValueOrDefault()));
                    value = tmpvalue;
                    break;
                }
                default:
                    if (allowDefaultHandling) {
                        value = MonitorBasedReportData?.GetDimensionKey(filter, delGenerateObject);
                    }

                    break;
            }

            return value;
        }

        #endregion

        public ushort? GetStatusCode() {
            return _webRecord?.GetStatusCode();
        }

        /// <summary>
        /// Gives the byte distance from the record start to where the web child's flags begin. The
        /// web child's version (or any endpoint child) decides whether anything is added. Then it
        /// adds 2, plus 4 above version 16, plus 8 above version 20. A version 21 record gets 14,
        /// versions 17 to 20 get 6, version 16 gets 2, and older web records get 0.
        /// </summary>
        public int GetChildRecordOffset() {
            var childRecordOffset = 0;
            var version = (int?) _webRecord?.Version;

            if (version >= LastVersionBeforeMultipleMonitorTypes + 1 || _endpointRecord != null) {
                childRecordOffset += 2;

                if (Version > LastVersionBeforeMultipleMonitorTypes + 1) {
                    childRecordOffset += 4; // GlimpseDetailsRecord.SonarLocationId
                }

                if (Version > CurrentVersionValue - 1) {
                    childRecordOffset += 8;
                }
            }

            return childRecordOffset;
        }

        public string GetReferrerUrl() {
            return _webRecord?.Referrer ?? _endpointRecord.WebUrl;
        }

        /// <summary>
        /// Uses the record's own location when nonzero. Otherwise it asks the sonar location job
        /// for the group's default, or returns 0 when no job instance exists.
        /// </summary>
        public int GetSonarLocationOrDefault(int sonarGroupId) {
            return _sonarLocationId != 0
                ? _sonarLocationId
                : FeederGlimpseSonarLocationJob.Instance?.GetDefaultLocationId(sonarGroupId) ?? 0;
        }

        #region Packed Flags Manipulation Methods

        /// <summary>
        /// Sets or clears bits in _nonWebBitFlags. With flags 3, clearing IsDirty gives 3 &amp; ~1
        /// = 2, leaving HasWaterfallStorage set.
        /// </summary>
        public void SetNonWebFlag(NonWebFlags flag, bool add) {
            if (add) {
                _nonWebBitFlags |= (byte) flag;
            } else {
                _nonWebBitFlags &= (byte) ~flag;
            }
        }

        /// <summary>
        /// Web-only; records without a web child ignore the call.
        /// </summary>
        public void SetFlag(GlimpseWebDetailsRecord.Flags flag, bool add) {
            _webRecord?.SetFlag(flag, add);
        }

        #endregion

        public void ResetStorePageUrlUserAgentFlags() {
            _webRecord?.ResetStorePageUrlUserAgentFlags();
        }

        public void StoreStrings() {
            _webRecord?.StoreStrings();
        }

        public void ApplyInsight(FeederGlimpseSite site, FeederGlimpseSitePackage package) {
            _webRecord?.ApplyInsight(site, package);
        }

        /// <summary>
        /// Returns false when there is no web child; otherwise it returns the web child's answer
        /// under the cap of 30 indicators by default. The tracepoint and by-token variants below
        /// follow the same pattern.
        /// </summary>
        public bool AddInsightIndicator(int id, float value,
            byte maxInsightIndicators = 30) {
            return (_webRecord?.AddInsightIndicator(id, value, maxInsightIndicators)).GetValueOrDefault();
        }

        public bool AddInsightIndicatorByToken(string id, float value) {
            return (_webRecord?.AddInsightIndicatorByToken(id, value)).GetValueOrDefault();
        }

        public bool AddInsightTracepoint(int id, string value,
            byte maxInsightTracepoints = 30) {
            return (_webRecord?.AddInsightTracepoint(id, value, maxInsightTracepoints)).GetValueOrDefault();
        }

        public bool AddInsightTracepointByToken(string id, string value) {
            return (_webRecord?.AddInsightTracepointByToken(id, value)).GetValueOrDefault();
        }

        /// <summary>
        /// Passes the site for page URL handling to the web child; endpoint records ignore the URL.
        /// </summary>
        public void SetPageUrl(string url, FeederGlimpseSite site = null) {
            _webRecord?.SetPageUrl(url, site);
        }

        /// <summary>
        /// Merges only web into web. A continuation with no web child, or a target without one,
        /// changes nothing.
        /// </summary>
        public void MergeContinuationRecord(GlimpseDetailsRecord record, bool addKey) {
            var webRecord = record._webRecord;

            if (webRecord != null) {
                _webRecord?.MergeContinuationRecord(webRecord, addKey);
            }
        }

        /// <summary>
        /// Sets the position to 0, unlike the -1 recorded for non-seekable streams.
        /// </summary>
        public void ResetStreamPosition() {
            _streamPosition = 0;
        }

        public void UpdateSessionBitFlags(uint newBitFlags) {
            _webRecord?.UpdateSessionBitFlags(newBitFlags);
        }

        /// <summary>
        /// The caller passes where this record starts. Adding GetChildRecordOffset lets the web
        /// child rewrite its flags in place without rewriting the header; ReadBitFlags reads them
        /// from the same offset.
        /// </summary>
        public void UpdateBitFlags(BinaryWriter writer, long recordStreamPosition) {
            _webRecord?.UpdateBitFlags(writer, recordStreamPosition + GetChildRecordOffset());
        }

        public void ReadBitFlags(BinaryReader reader, long recordStreamPosition) {
            _webRecord?.ReadBitFlags(reader, recordStreamPosition + GetChildRecordOffset());
        }

        /// <summary>
        /// Only trace-route records build a summary; other types ignore the call.
        /// </summary>
        public void PrepareForSummary(bool preventTruncatedUrls) {
            TraceRouteRecord?.AssignTraceRouteSummary(preventTruncatedUrls);
        }

        /// <summary>
        /// Drops the waterfall object from a web child. Endpoint records keep their trace-route
        /// data.
        /// </summary>
        public void ClearWaterfall() {
            if (_webRecord != null) {
                _webRecord.Waterfall = null;
            }
        }

        /// <summary>
        /// Lets whichever child exists trim itself before caching.
        /// </summary>
        public void PrepareForCache() {
            if (_webRecord != null) {
                _webRecord.PrepareForCache();
            } else {
                if (_endpointRecord != null) {
                    _endpointRecord.PrepareForCache();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Private forwards into the web child's parsing and aggregation steps, used by the testing
        /// handlers below. Each does nothing without a web child.
        /// </summary>
        private Dictionary<string, List<Dictionary<string, JsonObject>>> ParseTrie(JsonObject json) {
            return _webRecord?.ParseTrie(json);
        }

        private void AggregateGlimpseRequests(
            Dictionary<string, List<Dictionary<string, JsonObject>>> glimpseData,
            FeederGlimpseSite site = null) {
            _webRecord?.AggregateGlimpseRequests(glimpseData, site, null);
        }

        private void ParseForProvider(string url, IDictionary<string, JsonObject> jsonDictionary,
            FeederGlimpseProviderProductJob providers,
            Dictionary<int, GlimpseWebProductRecord> providerAggregate, GlimpseWebProductRecord otherProduct,
            FeederGlimpseSite site,
            GlimpseWebProductRecord selfProduct, bool relativeProducts) {
            _webRecord?.ParseForProvider(url, jsonDictionary, providers, providerAggregate, otherProduct, site,
                selfProduct,
                relativeProducts);
        }

        private void ParseForZone(string url, IDictionary<string, JsonObject> entry,
            List<FeederContentZone> zoneList,
            Dictionary<int, GlimpseWebZoneRecord> zoneAggregate, FeederGlimpseSite site, GlimpseWebZoneRecord selfZone,
            GlimpseWebZoneRecord thirdPartyZone,
            bool relativeZones,
            GlimpseWebZoneRecord otherZone) {
            _webRecord?.ParseForZone(url, entry, zoneList, zoneAggregate, site, selfZone, thirdPartyZone, relativeZones,
                otherZone, null);
        }

        private void ParseForAjax(string url, IDictionary<string, JsonObject> entry,
            Dictionary<ulong, GlimpseAjaxRecord> ajaxAggregate, FeederGlimpseSite site) {
            _webRecord?.ParseForAjax(url, entry, ajaxAggregate, site);
        }

        private void AggregateOtherProducts(GlimpseWebProductRecord otherProduct, bool relativeProducts) {
            _webRecord?.AggregateOtherProducts(otherProduct, relativeProducts);
        }

        private void AggregateOtherZones(bool relativeZones, GlimpseWebZoneRecord otherZone) {
            _webRecord?.AggregateOtherZones(relativeZones, otherZone);
        }

        private void AggregateOtherAjax() {
            _webRecord?.AggregateOtherAjax();
        }

        private int GetFlagOffset() {
            return _webRecord?.GetFlagOffset() ?? 0;
        }

        /// <summary>
        /// Records stored before version 18 cannot hold ping or single object children, so those
        /// types are read and written as ClassicWeb. Version 17 with a stored ping type therefore
        /// loads as a web record.
        /// </summary>
        private void AutoCorrectMonitorTypeByVersion(byte version) {
            if (version < LastVersionBeforeMultipleMonitorTypes + 3) {
                if (IsMonitorTypePing || IsMonitorTypeSingleObject) {
                    _monitorType = AvailableMonitorType.ClassicWeb;
                }
            }
        }

        /// <summary>
        /// The first matching type test wins: trace route, ping, single object, bandwidth, Nprobe,
        /// R-factor, otherwise web. A child of the right type is reused and re-pointed here. A
        /// mismatched endpoint child is replaced by a new one, and the other slot is always set to
        /// null, so at most one child survives.
        /// </summary>
        private void CreateInstanceForMonitorType() {
            // Create the appropriate object or reuse the already created object
            if (IsMonitorTypeTraceRoute) {
                if (TraceRouteRecord == null) {
                    _endpointRecord = new GlimpseTraceRouteRecord(this);
                } else {
                    _endpointRecord.DetailsRecord = this;
                }

                _webRecord = null;
            } else {
                if (IsMonitorTypePing) {
                    if (PingRecord == null) {
                        _endpointRecord = new GlimpsePingRecord(this);
                    } else {
                        _endpointRecord.DetailsRecord = this;
                    }

                    _webRecord = null;
                } else {
                    if (IsMonitorTypeSingleObject) {
                        if (SingleObjectRecord == null) {
                            _endpointRecord = new GlimpseSingleObjectRecord(this);
                        } else {
                            _endpointRecord.DetailsRecord = this;
                        }

                        _webRecord = null;
                    } else {
                        if (IsMonitorTypeBandwidth) {
                            if (BandwidthRecord == null) {
                                _endpointRecord = new GlimpseEndpointBandwidthRecord(this);
                            } else {
                                _endpointRecord.DetailsRecord = this;
                            }

                            _webRecord = null;
                        }  else {
                            if (IsMonitorTypeNprobe) {
                                if (NprobeRecord == null) {
                                    _endpointRecord = new GlimpseEndpointNprobeRecord(this);
                                } else {
                                    _endpointRecord.DetailsRecord = this;
                                }

                                _webRecord = null;
                            } else {
                                if (IsMonitorTypeNprobeRFactor) {
                                    if (NprobeRFactorRecordContainer == null) {
                                        _endpointRecord = new GlimpseEndpointNprobeRFactorContainerRecord(this);
                                    } else {
                                        _endpointRecord.DetailsRecord = this;
                                    }

                                    _webRecord = null;
                                } else {
                                    if (_webRecord == null) {
                                        _webRecord = new GlimpseWebDetailsRecord(this);
                                    } else {
                                        _webRecord.DetailsRecord = this;
                                    }

                                    _endpointRecord = null;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Handlers For Unit Testing

        /// <summary>
        /// Parses a trie payload through the web child and aggregates its requests for the given
        /// site in one step.
        /// </summary>
        public void ParseTrieForTesting(JsonObject json, FeederGlimpseSite site) {
            var glimpseData = ParseTrie(json);
            AggregateGlimpseRequests(glimpseData, site);
        }

        public void ParseWaterfallForTesting(JsonObject json, FeederGlimpseSite site = null) {
            _webRecord?.ParseWaterfallForTesting(json, site);
        }

        public void AggregateOtherForTesting(bool relativeZone, bool randomizeOther = false,
            bool relativeProduct = false) {
            _webRecord?.AggregateOtherForTesting(relativeZone, randomizeOther, relativeProduct);
        }

        public void ReadTrie(JsonObject input, string userAgent, FeederGlimpseSite site = null,
            bool readWaterfall = false,
            Action<Exception> logExceptionHandler = null) {
            _webRecord?.ReadTrie(input, userAgent, site, readWaterfall, logExceptionHandler);
        }

        public void ReadDebugInfo(JsonObject input) {
            _webRecord?.ReadDebugInfo(input);
        }

        /// <summary>
        /// Returns null when there is no web child or the web child produces no continuation.
        /// Otherwise it wraps the continuation in a new record that inherits the header.
        /// </summary>
        public GlimpseDetailsRecord SplitRecordIntoPrimaryAndContinuation() {
            if (_webRecord == null) {
                return null;
            }

            var otherWebRecord = _webRecord.SplitRecordIntoPrimaryAndContinuation();

            if (otherWebRecord == null) {
                return null;
            }

            // The IP address is shared by reference while the geography is copied next. Site id,
            // sample rate (left at 0), instantaneous id, logger timestamp and non-web flags are
            // not carried over.
            var record = new GlimpseDetailsRecord {
                _monitorType = _monitorType,
                _userIPAddress = _userIPAddress,
                _sonarLocationId = _sonarLocationId,
                _geographyIpRangeData = _geographyIpRangeData,
                _userId = _userId,
                _sessionId = _sessionId,
                _webRecord = otherWebRecord
            };

            if (record._geographyIpRangeData != null) {
                record._geographyIpRangeData = new GlimpseGeographyIpRangeFlyweight(record._geographyIpRangeData);
            }

            otherWebRecord.DetailsRecord = record;

            // The continuation's timestamp is the original plus ExitToEntryMSec, or plus 2000 ms
            // when that is missing. For example, 12:00:00.000 with 1500 gives 12:00:01.500, and an
            // unset original stays unset.
            if (_timestampUtc != DateTime.MinValue) {
                if (otherWebRecord.ExitToEntryMSec.HasValue) {
                    record._timestampUtc = _timestampUtc.AddMilliseconds(otherWebRecord.ExitToEntryMSec.Value);
                } else {
                    record._timestampUtc = _timestampUtc.AddMilliseconds(2000);
                }
            }

            return record;
        }

        #endregion
    }
}
