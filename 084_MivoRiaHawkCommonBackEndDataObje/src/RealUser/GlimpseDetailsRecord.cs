/*
 * Holds one monitoring result and wraps one child: a GlimpseWebDetailsRecord for real-user page
 * views, or an IGlimpseEndpointRecord for synthetic types such as trace-route, ping,
 * single-object, bandwidth and the Nprobe kinds. CreateInstanceForMonitorType picks the child from
 * _monitorType. Header fields (user, session, timestamp, sample rate, sonar location, IP, geo
 * data) live here, while most page metrics are pass-through properties that read the web record
 * and fall back to null, 0 or false. Binary and JSON Read/Write handle the header first and then
 * hand the same stream or dictionary to the child, so the monitor type must be settled before the
 * child is built. Static helpers build '-' separated keys and packed key tuples, clamp JSON
 * numbers into checked values, and feed measurements with the sampling multiplier applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

[Serializable]
[DataContract]
public partial class GlimpseDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseDetailsRecord>, IEquatable<GlimpseDetailsRecord>, IGlimpseRecord, IReportDimensionRegistered, IRandomize, IJsonReaderWriter
{
#region Constants

    /// <summary>
    /// This is the version written by this code, and the binary, randomize and offset code gate
    /// fields on it. Above 15 a monitor-type byte is present. Above 16 there is an int sonar
    /// location id, and above 20 a fixed logger timestamp follows it. Above 18 endpoint headers
    /// carry the instantaneous id. Exactly 20 adds a dynamic logger timestamp at the end.
    /// </summary>
    public const byte CurrentVersionValue = 21;
    /// <summary>
    /// Versions up to this value hold only web records, with no monitor-type byte. Read, Write,
    /// Randomize, GetChildRecordOffset and DoesVersionSupportMultipleMonitorTypes all compare
    /// against it.
    /// </summary>
    public const byte LastVersionBeforeMultipleMonitorTypes = 15;
    /// <summary>
    /// Separates the five components of a record key: user, session, page view, view count or
    /// monitor type, and ticks. TryGetKeyComponents and GetDateTimeFromKey split on it.
    /// </summary>
    public const char KeySeparator = '-';

    // Parameters
    public const string ParameterMonitorType = "m";
    /// <summary>
    /// These are short JSON property names for the header fields. The child record reads and writes
    /// its own keys in the same dictionary, so these names must not collide with the child's.
    /// </summary>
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

    // Class Name Only (not a parameter)
    public const string ClassName = nameof(GlimpseDetailsRecord);

    // Randomize Keys
    public const string RandomizeVersionKey = "GlimpseDetailsRecord.Version";
    /// <summary>
    /// These keys index the parameters dictionary given to Randomize. Each pairs with the static
    /// RandomizeParameter of the matching name below.
    /// </summary>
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
    private const int JsonDictionaryInitialSize = 43;

    // Randomize Parameters
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// These are the static randomize parameters handed to RandomizeUtility by Randomize, each
    /// carrying its key and its value range or list.
    /// </summary>
    private static readonly RandomizeParameter RandomizeHasGeoIPData = new BooleanRandomizeParameter(RandomizeHasGeoIPDataKey);
    private static readonly RandomizeParameter RandomizeHasInstantaneousId = new BooleanRandomizeParameter(RandomizeHasInstantaneousIdKey, 20);
    internal static readonly RandomizeParameter RandomizeHasSonarNetworkDevice = new BooleanRandomizeParameter(RandomizeHasSonarNetworkDeviceKey);
    private static readonly RandomizeParameter RandomizeHasSonarLocationId = new BooleanRandomizeParameter(RandomizeHasSonarLocationIdKey);
    private static readonly RandomizeParameter RandomizeHasTimestamp = new BooleanRandomizeParameter(RandomizeHasTimestampKey);
    private static readonly RandomizeParameter RandomizeHasLoggerTimestamp = new BooleanRandomizeParameter(RandomizeHasLoggerTimestampKey);
    private static readonly RandomizeParameter RandomizeHasTraceRouteSummary = new BooleanRandomizeParameter(RandomizeHasTraceRouteSummaryKey, 50);
    private static readonly RandomizeParameter RandomizeHasUserIPAddress = new BooleanRandomizeParameter(RandomizeHasUserIPAddressKey);
    private static readonly RandomizeParameter RandomizeInstantaneousId = new RandomizeParameter(RandomizeInstantaneousIdKey, 1, int.MaxValue);
    /// <summary>
    /// The candidate monitor types list RealUser six times among twelve values, so a pick among the
    /// listed values favours web records.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter(RandomizeMonitorTypeKey, (long)AvailableMonitorType.RealUser, (long)AvailableMonitorType.RealUser, (long)AvailableMonitorType.RealUser, (long)AvailableMonitorType.RealUser, (long)AvailableMonitorType.RealUser, (long)AvailableMonitorType.RealUser, (long)AvailableMonitorType.TraceRoute, (long)AvailableMonitorType.Ping, (long)AvailableMonitorType.SingleObject, (long)AvailableMonitorType.Throughput, (long)AvailableMonitorType.Nprobe, (long)AvailableMonitorType.NprobeRFactor);
    /// <summary>
    /// Four zeros and one HasWaterfallStorage value. Randomize zeroes the flags again whenever the
    /// drawn type yields a web record.
    /// </summary>
    private static readonly RandomizeParameter RandomizeNonWebFlags = new RandomizeParameter(RandomizeNonWebFlagsKey, 0, 0, 0, 0, (long)NonWebFlags.HasWaterfallStorage);
    /// <summary>
    /// Randomize scales the draw by 10000, so a draw of 2500 becomes a sample rate of 0.25 and the
    /// range runs from 0.0001 to 1.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSampleRate = new RandomizeParameter(RandomizeSampleRateKey, 1, 10000);
    internal static readonly RandomizeParameter RandomizeSessionId = new RandomizeParameter(RandomizeSessionIdKey, 5000000, 9999999);
    internal static readonly RandomizeParameter RandomizeSonarNetworkDeviceId = new RandomizeParameter(RandomizeSonarNetworkDeviceIdKey, 1, 10000);
    private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter(RandomizeSiteIdKey, 1, 10000);
    private static readonly RandomizeParameter RandomizeSonarLocationId = new RandomizeParameter(RandomizeSonarLocationIdKey, 1, 10000);
    private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 1, 1000);
    internal static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 1000000, 9999999);

    /// <summary>
    /// This separator is used in monitor-type error-code strings. MonitorTypeErrorCodeLength sizes
    /// such a string as a byte, an int and this one separator.
    /// </summary>
    private const char MonitorTypeErrorCodeSeparator = '-';

    // Key length lmits
    private static readonly int KeyRecordStringMaxLength = 2 * StringUtility.LongDecimalDigitsLength + StringUtility.IntDecimalDigitsLength + 2 * StringUtility.UshortDecimalDigitsLength + 4 * 1;

    /// <summary>
    /// Each limit is the widest decimal text of its parts plus one character per separator. The
    /// record key is two longs (user, ticks), an int (session), two ushorts and four separators,
    /// the same five parts TryGetKeyComponents parses. The session key is a long, an int and two
    /// bytes with three separators, matching the arguments passed to GetKeySessionString.
    /// </summary>
    private static readonly int KeySessionStringMaxLength = StringUtility.LongDecimalDigitsLength + StringUtility.IntDecimalDigitsLength + 2 * StringUtility.ByteDecimalDigitsLength + 3 * 1;
    private static readonly int KeySessionUserStringMaxLength = StringUtility.LongDecimalDigitsLength + StringUtility.IntDecimalDigitsLength + 1 * 1;
    private static readonly int KeySessionUserMonitorStringMaxLength = KeySessionUserStringMaxLength + 1 * 1 + StringUtility.ByteDecimalDigitsLength;
    private static readonly int KeyScreenDimensionsMaxLength = 2 * StringUtility.IntDecimalDigitsLength + 1 * 1;
    /// <summary>
    /// The site-view key holds site and session as ints, the user as a long, and the page view and
    /// view count as ushorts, joined by four separators. These match the arguments passed to
    /// GetSiteViewString.
    /// </summary>
    private static readonly int KeySiteViewStringMaxLength = StringUtility.LongDecimalDigitsLength + 2 * StringUtility.IntDecimalDigitsLength + 2 * StringUtility.UshortDecimalDigitsLength + 4 * 1;
    private static readonly int KeyViewStringMaxLength = StringUtility.LongDecimalDigitsLength + StringUtility.IntDecimalDigitsLength + 2 * StringUtility.UshortDecimalDigitsLength + 3 * 1;
    private static readonly int MonitorTypeErrorCodeLength = StringUtility.ByteDecimalDigitsLength + StringUtility.IntDecimalDigitsLength + 1 * 1;

    // GrannyHandleInvalidInput Timing Limits (milliseconds)
    private const int MaxTimingMSecDefault = 5 * 60 * 1000;

    // GrannyHandleInvalidInput ScreenDimension Limit
    private const int MaxScreenDimension = 10000;

    /// <summary>
    /// Every record registers these dimensions. RegisteredDimensions appends the child's own list
    /// after them.
    /// </summary>
    internal static readonly List<AvailableLightCustomReportNonDateKey> RegisteredDimensionsStatic = new List<AvailableLightCustomReportNonDateKey>
    {
        AvailableLightCustomReportNonDateKey.IPAddress,
        AvailableLightCustomReportNonDateKey.SonarContinent,
        AvailableLightCustomReportNonDateKey.SonarLocation,
        AvailableLightCustomReportNonDateKey.RequestUrl,
        AvailableLightCustomReportNonDateKey.SonarCountry,
        AvailableLightCustomReportNonDateKey.SonarProvider2,
        AvailableLightCustomReportNonDateKey.Timestamp,
        AvailableLightCustomReportNonDateKey.Success,
        AvailableLightCustomReportNonDateKey.DisplayTestType,
        AvailableLightCustomReportNonDateKey.RequestUrlFullForm,
        AvailableLightCustomReportNonDateKey.NetworkDescription,
        AvailableLightCustomReportNonDateKey.ErrorCodeDimension,
        AvailableLightCustomReportNonDateKey.ErrorType,
        AvailableLightCustomReportNonDateKey.ProviderDescription,
        AvailableLightCustomReportNonDateKey.GlimpseKey,
        AvailableLightCustomReportNonDateKey.HasWaterfall,
        AvailableLightCustomReportNonDateKey.ProviderRegion,
        AvailableLightCustomReportNonDateKey.CarrierName,
        AvailableLightCustomReportNonDateKey.MonitorTypeId,
        AvailableLightCustomReportNonDateKey.ListProvider3,
        AvailableLightCustomReportNonDateKey.SonarProvider4,
        AvailableLightCustomReportNonDateKey.SonarRegion,
        AvailableLightCustomReportNonDateKey.ListProducts,
        AvailableLightCustomReportNonDateKey.UserId,
    };

    #endregion

    #region Enumerations

    /// <summary>
    /// These bits are stored in _nonWebBitFlags. IsDirty and HasWaterfall consult them only when
    /// there is no web record, because a web record keeps that state itself. They are written in
    /// the endpoint header and shown decoded by GetMonitorContent.
    /// </summary>
    [Flags]
    public enum NonWebFlags
    {
        None = 0x00,

        // (Global) NonWebFlag Constants: starting with Bit 1
        IsDirty = 0x01,

        // Indicates that the waterfall had data.
        HasWaterfallStorage = 0x02
    }

    #endregion

    #region Properties - Public

    /// <summary>
    /// Web-only metrics forward to the web record. The getter yields null when there is none, and
    /// the setter silently drops the value, so setting these before a web record exists has no
    /// effect.
    /// </summary>
    [DataMember]
    public int? AboveTheFoldMark
    {
        get
        {
            return _webRecord?.AboveTheFoldMark;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.AboveTheFoldMark = value;
            }
        }
    }

    /// <summary>
    /// These are typed views of the single _endpointRecord slot. Each getter is an 'as' cast that
    /// yields null unless the slot holds that exact type, and each setter replaces whatever
    /// endpoint record was there, of any type.
    /// </summary>
    public GlimpseEndpointBandwidthRecord BandwidthRecord
    {
        get
        {
            return _endpointRecord as GlimpseEndpointBandwidthRecord;
        }
        set
        {
            _endpointRecord = value;
        }
    }

    [DataMember]
    public uint BitFlags
    {
        get
        {
            // Without a web record the flags read as 0, and writes are dropped.
            return _webRecord?.BitFlags ?? 0U;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.BitFlags = value;
            }
        }
    }

    /// <summary>
    /// User-agent fields come from the web record or, failing that, a single-object record, since
    /// both are IUserAgentData. Other endpoint types read 0 and ignore writes.
    /// </summary>
    [DataMember]
    public byte BrowserTypeId
    {
        get
        {
            return UserAgentData?.BrowserTypeId ?? 0;
        }
        set
        {
            // The UserAgentData getter casts on every read, so the value is read once and the null
            // check and the assignment use the same instance.
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.BrowserTypeId = value;
            }
        }
    }

    [DataMember]
    public byte BrowserMajorVersion
    {
        get
        {
            return UserAgentData?.BrowserMajorVersion ?? 0;
        }
        set
        {
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.BrowserMajorVersion = value;
            }
        }
    }

    public ushort? ConnectTimeMSec
    {
        get
        {
            return _webRecord?.ConnectTimeMSec;
        }
    }

    [DataMember]
    public int? ContentLoadTimeMSec
    {
        get
        {
            return _webRecord?.ContentLoadTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ContentLoadTimeMSec = value;
            }
        }
    }

    /// <summary>
    /// The counts fall back to 0 when there is no web record.
    /// </summary>
    public byte CountGlimpseAjaxRecords
    {
        get
        {
            return _webRecord?.CountGlimpseAjaxRecords ?? 0;
        }
    }

    public byte CountGlimpseProducts
    {
        get
        {
            return _webRecord?.CountGlimpseProducts ?? 0;
        }
    }

    public byte CountGlimpseZones
    {
        get
        {
            return _webRecord?.CountGlimpseZones ?? 0;
        }
    }

    public byte CountInsightIndicators
    {
        get
        {
            return _webRecord?.CountInsightIndicators ?? 0;
        }
    }

    public byte CountInsightIndicatorsByToken
    {
        get
        {
            return _webRecord?.CountInsightIndicatorsByToken ?? 0;
        }
    }

    public byte CountInsightTracepoints
    {
        get
        {
            return _webRecord?.CountInsightTracepoints ?? 0;
        }
    }

    public byte CountInsightTracepointsByToken
    {
        get
        {
            return _webRecord?.CountInsightTracepointsByToken ?? 0;
        }
    }

    [DataMember]
    public Dictionary<int, double> DictionaryInsightIndicators
    {
        get
        {
            return _webRecord?.DictionaryInsightIndicators;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DictionaryInsightIndicators = value;
            }
        }
    }

    public Dictionary<string, double> DictionaryInsightIndicatorsByToken
    {
        get
        {
            return _webRecord?.DictionaryInsightIndicatorsByToken;
        }
    }

    [DataMember]
    public Dictionary<int, string> DictionaryInsightTracepoints
    {
        get
        {
            return _webRecord?.DictionaryInsightTracepoints;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DictionaryInsightTracepoints = value;
            }
        }
    }

    public Dictionary<string, string> DictionaryInsightTracepointsByToken
    {
        get
        {
            return _webRecord?.DictionaryInsightTracepointsByToken;
        }
    }

    /// <summary>
    /// Real-user records yield null, as do endpoint types with no mapping: bandwidth, Nprobe and
    /// Nprobe R-factor. Ping maps to SyntheticNetworkData, single-object (SingleObject or Sob) to
    /// SyntheticSingleObject, and trace-route to SyntheticTraceRoute.
    /// </summary>
    public AvailableDisplayTestType? DisplayTestType
    {
        get
        {
            AvailableDisplayTestType? displayTestType = null;
            if (!IsMonitorTypeRealUser)
            {
                if (IsMonitorTypePing)
                {
                    displayTestType = AvailableDisplayTestType.SyntheticNetworkData;
                }
                else if (IsMonitorTypeSingleObject)
                {
                    displayTestType = AvailableDisplayTestType.SyntheticSingleObject;
                }
                else if (IsMonitorTypeTraceRoute)
                {
                    displayTestType = AvailableDisplayTestType.SyntheticTraceRoute;
                }
            }

            return displayTestType;
        }
    }

    [DataMember]
    public ushort? DnsTimeMSec
    {
        get
        {
            return _webRecord?.DnsTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DnsTimeMSec = value;
            }
        }
    }

    [DataMember]
    public int? DocCompleteTimeMSec
    {
        get
        {
            return _webRecord?.DocCompleteTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DocCompleteTimeMSec = value;
            }
        }
    }

    [DataMember]
    public uint? DocumentFileSize
    {
        get
        {
            return _webRecord?.DocumentFileSize;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DocumentFileSize = value;
            }
        }
    }

    [DataMember]
    public ushort? DomInteractiveTimeMSec
    {
        get
        {
            return _webRecord?.DomInteractiveTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DomInteractiveTimeMSec = value;
            }
        }
    }

    [DataMember]
    public ushort? DomLoadedTimeMSec
    {
        get
        {
            return _webRecord?.DomLoadedTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.DomLoadedTimeMSec = value;
            }
        }
    }

    public IGlimpseEndpointRecord EndpointRecord
    {
        get
        {
            return _endpointRecord;
        }
        internal set
        {
            _endpointRecord = value;
        }
    }

    [DataMember]
    public int? EngagementTimeMSec
    {
        get
        {
            return _webRecord?.EngagementTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.EngagementTimeMSec = value;
            }
        }
    }

    [DataMember]
    public int? EntryToLoadMSec
    {
        get
        {
            return _webRecord?.EntryToLoadMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.EntryToLoadMSec = value;
            }
        }
    }

    /// <summary>
    /// Prefers the web record's code, then the endpoint's ErrorCodeValue, then 0 when neither child
    /// exists.
    /// </summary>
    public int ErrorCode
    {
        get
        {
            int? errorCode = _webRecord?.ErrorCode;

            // Casting to int? lets the null-coalescing fall back to 0 when EndpointRecord is null.
            return errorCode.HasValue ? errorCode.Value : (int?)(EndpointRecord?.ErrorCodeValue) ?? 0;
        }
    }

    /// <summary>
    /// The dimension is boxed and built from both the monitor type and ErrorCode by
    /// GetErrorCodeDimensionString.
    /// </summary>
    public object ErrorCodeDimension
    {
        get
        {
            return GetErrorCodeDimensionString(_monitorType, ErrorCode);
        }
    }

    [DataMember]
    public int? ExitToEntryMSec
    {
        get
        {
            return _webRecord?.ExitToEntryMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ExitToEntryMSec = value;
            }
        }
    }

    public int? ExitToLoadMSec
    {
        get
        {
            return _webRecord?.ExitToLoadMSec;
        }
    }

    [DataMember]
    public int? FirstContentfulPaint
    {
        get
        {
            return _webRecord?.FirstContentfulPaint;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FirstContentfulPaint = value;
            }
        }
    }

    [DataMember]
    public int? FirstInputDelay
    {
        get
        {
            return _webRecord?.FirstInputDelay;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FirstInputDelay = value;
            }
        }
    }

    [DataMember]
    public int? FirstPaint
    {
        get
        {
            return _webRecord?.FirstPaint;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FirstPaint = value;
            }
        }
    }

    [DataMember]
    public int? FirstEngagementTimeMSec
    {
        get
        {
            return _webRecord?.FirstEngagementTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FirstEngagementTimeMSec = value;
            }
        }
    }

    [DataMember]
    public ushort? FullConnectTimeMSec
    {
        get
        {
            return _webRecord?.FullConnectTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FullConnectTimeMSec = value;
            }
        }
    }

    [DataMember]
    public int? FullyLoadedMark
    {
        get
        {
            return _webRecord?.FullyLoadedMark;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FullyLoadedMark = value;
            }
        }
    }

    [DataMember]
    public int? FullyVisibleMark
    {
        get
        {
            return _webRecord?.FullyVisibleMark;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.FullyVisibleMark = value;
            }
        }
    }

    [DataMember]
    public GlimpseGeographyIpRangeFlyweight GeographyIpRangeData
    {
        get
        {
            return _geographyIpRangeData;
        }
        set
        {
            _geographyIpRangeData = value;
        }
    }

    /// <summary>
    /// Returns the same string as KeyRecordString and Key.
    /// </summary>
    public string GlimpseKey
    {
        get
        {
            return KeyRecordString;
        }
    }

    /// <summary>
    /// Builds the key for records without a web record. Session and page view are 0, and the
    /// monitor type fills the view-count slot.
    /// </summary>
    public string GlimpseKeyNonWeb
    {
        get
        {
            return GetKeyRecordStringNonWeb(_userId, _monitorType, _timestampUtc);
        }
    }

    /// <summary>
    /// An endpoint record decides by a non-zero ErrorCodeValue and takes precedence. Otherwise the
    /// web record's flag applies, and the result is false when neither child exists.
    /// </summary>
    public bool HasError
    {
        get
        {
            return EndpointRecord != null ? EndpointRecord.ErrorCodeValue != 0 : (_webRecord?.HasError ?? false);
        }
    }

    public bool HasErrorAny
    {
        get
        {
            return EndpointRecord != null ? EndpointRecord.ErrorCodeValue != 0 : (_webRecord?.HasErrorAny ?? false);
        }
    }

    public bool HasPageUrlData
    {
        get
        {
            return _webRecord?.HasPageUrlData ?? false;
        }
    }

    public bool HasUserAgentData
    {
        get
        {
            return _webRecord?.HasUserAgentData ?? false;
        }
    }

    [IgnoreDataMember]
    public bool HasWaterfall
    {
        get
        {
            // Web records keep this in their own state. Non-web records use the
            // HasWaterfallStorage bit, which travels in the endpoint header through
            // _nonWebBitFlags.
            return _webRecord != null ? _webRecord.HasWaterfall : GetNonWebFlag(NonWebFlags.HasWaterfallStorage);
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.HasWaterfall = value;
            }
            else
            {
                SetNonWebFlag(NonWebFlags.HasWaterfallStorage, value);
            }
        }
    }

    /// <summary>
    /// Checks for actual waterfall content rather than the flag: the web record's Waterfall, or for
    /// endpoint records the trace-route data. Other endpoint types, and records with neither child,
    /// yield false.
    /// </summary>
    public bool HasWaterfallData
    {
        get
        {
            var hasWaterfallData = false;

            if (_webRecord != null)
            {
                hasWaterfallData = _webRecord.Waterfall != null;
            }
            else if (EndpointRecord != null)
            {
                hasWaterfallData = TraceRouteRecord?.TraceRoute != null;
            }

            return hasWaterfallData;
        }
    }

    /// <summary>
    /// A non-zero value marks an instantaneous test. Binary storage has it only in the endpoint
    /// header from version 19, and JSON writes it only when non-zero.
    /// </summary>
    [DataMember]
    public long InstantaenousId { get; set; }

    public bool IsInstantaneousTest
    {
        get
        {
            return InstantaenousId != 0;
        }
    }

    public bool IsMonitorTypeBandwidth
    {
        get
        {
            return SyntheticUtility.IsBandwidthMonitorType(_monitorType);
        }
    }

    public bool IsMonitorTypePing
    {
        get
        {
            return SyntheticUtility.IsSyntheticPingMonitorType((byte)_monitorType);
        }
    }

    public bool IsMonitorTypeRealUser
    {
        get
        {
            return _monitorType == AvailableMonitorType.RealUser;
        }
    }

    public bool IsMonitorTypeNprobe
    {
        get
        {
            return MonitorType == AvailableMonitorType.Nprobe;
        }
    }

    public bool IsMonitorTypeNprobeRFactor
    {
        get
        {
            return MonitorType == AvailableMonitorType.NprobeRFactor;
        }
    }

    /// <summary>
    /// Both SingleObject and Sob count as single-object, here and therefore in
    /// CreateInstanceForMonitorType, Validate and DisplayTestType.
    /// </summary>
    public bool IsMonitorTypeSingleObject
    {
        get
        {
            return _monitorType == AvailableMonitorType.SingleObject || _monitorType == AvailableMonitorType.Sob;
        }
    }

    public bool IsMonitorTypeTraceRoute
    {
        get
        {
            return SyntheticUtility.IsSyntheticTraceRouteMonitorType((byte)_monitorType);
        }
    }

    [DataMember]
    public byte JavaScriptErrorCount
    {
        get
        {
            return _webRecord?.JavaScriptErrorCount ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.JavaScriptErrorCount = value;
            }
        }
    }

    public byte JavaScriptErrorDataCount
    {
        get
        {
            return _webRecord?.JavaScriptErrorDataCount ?? 0;
        }
    }

    public List<GlimpseAjaxRecord> ListGlimpseAjaxRecords
    {
        get
        {
            return _webRecord?.ListGlimpseAjaxRecords;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ListGlimpseAjaxRecords = value;
            }
        }
    }

    [DataMember]
    public List<GlimpseWebProductRecord> ListGlimpseProducts
    {
        get
        {
            return _webRecord?.ListGlimpseProducts;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ListGlimpseProducts = value;
            }
        }
    }

    public List<GlimpseWebZoneRecord> ListGlimpseZones
    {
        get
        {
            return _webRecord?.ListGlimpseZones;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ListGlimpseZones = value;
            }
        }
    }

    [DataMember]
    public List<GlimpseDetailsScriptErrorData> ListJavaScriptErrors
    {
        get
        {
            return _webRecord?.ListJavaScriptErrors;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ListJavaScriptErrors = value;
            }
        }
    }

    [DataMember]
    public int? LoadTimeMSec
    {
        get
        {
            return _webRecord?.LoadTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.LoadTimeMSec = value;
            }
        }
    }

    /// <summary>
    /// The binary position of this value depends on the version: a fixed DateTime after the
    /// location id above 20, or a dynamic one at the end for version 20 only. Older versions do not
    /// store it.
    /// </summary>
    [DataMember]
    public DateTime LoggerTimestamp { get; set; }
    /// <summary>
    /// Web records key on user, session, page view, view count and timestamp. Others fall back to
    /// GlimpseKeyNonWeb.
    /// </summary>
    public string KeyRecordString
    {
        get
        {
            return _webRecord != null ? GetKeyRecordString(_userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount, _timestampUtc) : GlimpseKeyNonWeb;
        }
    }

    /// <summary>
    /// The middle value packs three fields into one long: the session in the low 32 bits, the page
    /// view id in bits 32 to 47 and the view count in bits 48 to 63. For example, session 7, page
    /// view 2 and view count 1 give 0x0001_0002_0000_0007. GetKeyRecordString(tuple) unpacks the
    /// same layout.
    /// </summary>
    public (long UserId, long SessionIdAndPageViewIdAndViewCount, long TimestampUtcTicks) KeyRecordTuple
    {
        get
        {
            if (_webRecord != null)
            {
                return (_userId, (long)(_sessionId | ((long)_webRecord.PageViewId << 32) | ((long)_webRecord.ViewCount << 48)), _timestampUtc.Ticks);
            }
            else
            {
                // Synthetic records put the monitor type in the view-count slot. This matches
                // GetKeyRecordStringNonWeb, which uses session 0 and passes the monitor type as
                // the fourth key component.
                return (_userId, (long)_monitorType << 48, _timestampUtc.Ticks);
            }
        }
    }

    /// <summary>
    /// Returns null for non-web records.
    /// </summary>
    public string KeySessionString
    {
        get
        {
            return _webRecord != null ? GetKeySessionString(_userId, _sessionId, _webRecord.PageGroupIndex, _webRecord.VariationIndex) : null;
        }
    }

    /// <summary>
    /// Endpoint records key on the user id alone. Otherwise, including a record with neither child,
    /// the key is built from user and session by GetKeyUserSessionString.
    /// </summary>
    public string KeyUserSessionString
    {
        get
        {
            return EndpointRecord == null ? GetKeyUserSessionString(_userId, _sessionId) : _userId.ToString();
        }
    }

    public (long UserId, int SessionId, AvailableMonitorType MonitorType) KeyUserSessionMonitorTuple
    {
        get
        {
            return GetKeyUserSessionMonitorTuple(_userId, _sessionId, _monitorType);
        }
    }

    public string KeySiteViewString
    {
        get
        {
            return _webRecord != null ? GetSiteViewString(_siteId, _userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount) : null;
        }
    }

    public string KeyViewString
    {
        get
        {
            return _webRecord != null ? GetViewString(_userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount) : null;
        }
    }

    /// <summary>
    /// Non-web records yield all zeros here, unlike KeyRecordTuple, which puts the monitor type in
    /// the top slot.
    /// </summary>
    public (long UserId, int SessionId, ushort PageViewId, ushort ViewCountOrMonitorType) KeyViewTuple
    {
        get
        {
            return _webRecord != null ? (_userId, _sessionId, _webRecord.PageViewId, _webRecord.ViewCount) : (0L, 0, 0, 0);
        }
    }

    [DataMember]
    public byte MobileBrandTypeId
    {
        get
        {
            return UserAgentData?.MobileBrandTypeId ?? 0;
        }
        set
        {
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.MobileBrandTypeId = value;
            }
        }
    }

    [DataMember]
    public ushort? MobileDeviceMajorVersion
    {
        get => UserAgentData?.MobileDeviceMajorVersion;
        set
        {
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.MobileDeviceMajorVersion = value;
            }
        }
    }

    [DataMember]
    public byte MobileDeviceTypeId
    {
        get
        {
            return UserAgentData?.MobileDeviceTypeId ?? 0;
        }
        set
        {
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.MobileDeviceTypeId = value;
            }
        }
    }

    /// <summary>
    /// Uses the web record when it implements IReportAggregationData, otherwise the endpoint
    /// record. Metric queries, measurement aggregation and unlisted dimension keys all go through
    /// this and yield null or false when both are absent.
    /// </summary>
    public IReportAggregationData MonitorBasedReportData
    {
        get
        {
            return _webRecord as IReportAggregationData ?? EndpointRecord;
        }
    }

    /// <summary>
    /// Setting the type does not rebuild the child. CreateInstanceForMonitorType must run
    /// afterwards, and Read, Randomize and the typed constructor do so.
    /// </summary>
    [DataMember]
    public AvailableMonitorType MonitorType
    {
        get
        {
            return _monitorType;
        }
        set
        {
            // Values that SyntheticUtility.IsRealUserEndpointMonitorType rejects become RealUser.
            // Binary Read assigns _monitorType directly and so bypasses this coercion.
            if (SyntheticUtility.IsRealUserEndpointMonitorType(value))
            {
                _monitorType = value;
            }
            else
            {
                _monitorType = AvailableMonitorType.RealUser;
            }
        }
    }

    [DataMember]
    public byte NonWebBitFlags
    {
        get
        {
            return _nonWebBitFlags;
        }
        set
        {
            _nonWebBitFlags = value;
        }
    }

    [DataMember]
    public GlimpseEndpointNprobeRecord NprobeRecord
    {
        get
        {
            return _endpointRecord as GlimpseEndpointNprobeRecord;
        }
        set
        {
            _endpointRecord = value;
        }
    }

    [DataMember]
    public GlimpseEndpointNprobeRFactorContainerRecord NprobeRFactorRecordContainer
    {
        get
        {
            return _endpointRecord as GlimpseEndpointNprobeRFactorContainerRecord;
        }
        set
        {
            _endpointRecord = value;
        }
    }

    [DataMember]
    public byte OperatingSystemMajorVersion
    {
        get
        {
            return UserAgentData?.OperatingSystemMajorVersion ?? 0;
        }
        set
        {
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.OperatingSystemMajorVersion = value;
            }
        }
    }

    [DataMember]
    public byte OperatingSystemTypeId
    {
        get
        {
            return UserAgentData?.OperatingSystemTypeId ?? 0;
        }
        set
        {
            var userAgentData = UserAgentData;
            if (userAgentData != null)
            {
                userAgentData.OperatingSystemTypeId = value;
            }
        }
    }

    [DataMember]
    public byte PageGroupIndex
    {
        get
        {
            return _webRecord?.PageGroupIndex ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.PageGroupIndex = value;
            }
        }
    }

    [DataMember]
    public byte[] PageUrlHashMD5
    {
        get
        {
            return _webRecord?.PageUrlHashMD5;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.PageUrlHashMD5 = value;
            }
        }
    }

    [DataMember]
    public ulong PageUrlHashDJB2
    {
        get
        {
            return _webRecord?.PageUrlHashDJB2 ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.PageUrlHashDJB2 = value;
            }
        }
    }

    /// <summary>
    /// Goes through SetPageUrl without a site. The value is dropped when there is no web record.
    /// </summary>
    [DataMember]
    public string PageUrl
    {
        get
        {
            return _webRecord?.PageUrl;
        }
        set
        {
            SetPageUrl(value, null);
        }
    }

    [DataMember]
    public ushort PageViewId
    {
        get
        {
            return _webRecord?.PageViewId ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.PageViewId = value;
            }
        }
    }

    [DataMember]
    public GlimpsePingRecord PingRecord
    {
        get
        {
            return _endpointRecord as GlimpsePingRecord;
        }
        set
        {
            _endpointRecord = value;
        }
    }

    /// <summary>
    /// Reads OnLoad when there is no web record.
    /// </summary>
    [DataMember]
    public GlimpseWebDetailsRecord.PostType PostTypeValue
    {
        get
        {
            return _webRecord?.PostTypeValue ?? GlimpseWebDetailsRecord.PostType.OnLoad;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.PostTypeValue = value;
            }
        }
    }

    [DataMember]
    public byte RedirectCount
    {
        get
        {
            return _webRecord?.RedirectCount ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.RedirectCount = value;
            }
        }
    }

    [DataMember]
    public int? RedirectTimeMSec
    {
        get
        {
            return _webRecord?.RedirectTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.RedirectTimeMSec = value;
            }
        }
    }

    [DataMember]
    public int ResponseTimeMSec
    {
        get
        {
            return _webRecord?.ResponseTimeMSec ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ResponseTimeMSec = value;
            }
        }
    }

    [DataMember]
    public byte SalesItems
    {
        get
        {
            return _webRecord?.SalesItems ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.SalesItems = value;
            }
        }
    }

    [DataMember]
    public float? SalesRevenue
    {
        get
        {
            return _webRecord?.SalesRevenue;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.SalesRevenue = value;
            }
        }
    }

    [DataMember]
    public float SampleRate
    {
        get
        {
            return _sampleRate;
        }
        set
        {
            _sampleRate = value;
        }
    }

    /// <summary>
    /// Caches the reciprocal of the sample rate on first read. A rate of 0.25 gives 4, and a rate
    /// of 0 or less gives 1. The cache is filled only while it is 0, so later changes to SampleRate
    /// do not alter a value already computed.
    /// </summary>
    public float SampleRateFactor
    {
        get
        {
            // Combined Ternary and If/Else does not resolve to the correct type, so manually lifting here
            if (0 == _sampleRateFactor)
            {
                _sampleRateFactor = 0 < _sampleRate ? 1 / _sampleRate : 1;
            }

            return _sampleRateFactor;
        }
    }

    [DataMember]
    public ushort ScreenHeight
    {
        get
        {
            return _webRecord?.ScreenHeight ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ScreenHeight = value;
            }
        }
    }

    [DataMember]
    public ushort ScreenWidth
    {
        get
        {
            return _webRecord?.ScreenWidth ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ScreenWidth = value;
            }
        }
    }

    public string ScreenDimensions
    {
        get
        {
            return _webRecord?.ScreenDimensions;
        }
    }

    [DataMember]
    public int SessionId
    {
        get
        {
            return _sessionId;
        }
        set
        {
            _sessionId = value;
        }
    }

    /// <summary>
    /// Real-user records yield the session id and others the numeric monitor type. The cast through
    /// AvailableMonitorType only gives both branches one type; the int is unchanged.
    /// </summary>
    public int SessionOrMonitorTypeId
    {
        get
        {
            return (int)(IsMonitorTypeRealUser ? (AvailableMonitorType)_sessionId : _monitorType);
        }
    }

    [DataMember]
    public GlimpseSingleObjectRecord SingleObjectRecord
    {
        get
        {
            return _endpointRecord as GlimpseSingleObjectRecord;
        }
        set
        {
            _endpointRecord = value;
        }
    }

    public int SiteId
    {
        get
        {
            return _siteId;
        }
        set
        {
            _siteId = value;
        }
    }

    [DataMember]
    public int SonarLocationId
    {
        get
        {
            return _sonarLocationId;
        }
        set
        {
            _sonarLocationId = value;
        }
    }

    [DataMember]
    public ushort? SslTimeMSec
    {
        get
        {
            return _webRecord?.SslTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.SslTimeMSec = value;
            }
        }
    }

    [DataMember]
    public ushort? StatusCode
    {
        get
        {
            return _webRecord?.StatusCode;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.StatusCode = value;
            }
        }
    }

    [DataMember]
    public DateTime TimestampUtc
    {
        get
        {
            return _timestampUtc;
        }
        set
        {
            _timestampUtc = value;
        }
    }

    /// <summary>
    /// Returns null while _timestampUtc is still MinValue, and the timestamp itself otherwise.
    /// </summary>
    public DateTime? TimestampOverrideUtc
    {
        get
        {
            return _timestampUtc != DateTime.MinValue ? _timestampUtc : (DateTime?)null;
        }
        set
        {
            // Nothing to do with this method but, needed in a class with a TimestampOverrideUtc Reader
        }
    }

    public DateTime TimestampUtcToUse
    {
        get
        {
            return _timestampUtc;
        }
    }

    [DataMember]
    public int? TimeOnPageMSec
    {
        get
        {
            return _webRecord?.TimeOnPageMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.TimeOnPageMSec = value;
            }
        }
    }

    [DataMember]
    public int? TimeToInteractive
    {
        get
        {
            return _webRecord?.TimeToInteractive;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.TimeToInteractive = value;
            }
        }
    }

    [DataMember]
    public int? TimeToUserActionMark
    {
        get
        {
            return _webRecord?.TimeToUserActionMark;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.TimeToUserActionMark = value;
            }
        }
    }

    [DataMember]
    public TraceRouteData TraceRoute
    {
        get
        {
            return TraceRouteRecord?.TraceRoute;
        }
        set
        {
            var traceRouteRecord = TraceRouteRecord;
            if (traceRouteRecord != null)
            {
                traceRouteRecord.TraceRoute = value;
            }
        }
    }

    [DataMember]
    public GlimpseTraceRouteRecord TraceRouteRecord
    {
        get
        {
            return _endpointRecord as GlimpseTraceRouteRecord;
        }
        set
        {
            _endpointRecord = value;
        }
    }

    [DataMember]
    public GlimpseTraceRouteSummaryRecord TraceRouteSummary
    {
        get
        {
            return TraceRouteRecord?.TraceRouteSummary;
        }
        set
        {
            var traceRouteRecord = TraceRouteRecord;
            if (traceRouteRecord != null)
            {
                traceRouteRecord.TraceRouteSummary = value;
            }
        }
    }

    [IgnoreDataMember]
    public string UserAgent
    {
        get
        {
            return _webRecord?.UserAgent;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.UserAgent = value;
            }
        }
    }

    /// <summary>
    /// Uses the web record first, else the single-object record. Other endpoint types give null, so
    /// every user-agent property falls back to its default.
    /// </summary>
    [IgnoreDataMember]
    public IUserAgentData UserAgentData
    {
        get
        {
            return (IUserAgentData)_webRecord ?? (IUserAgentData)SingleObjectRecord;
        }
    }

    [DataMember]
    public uint UserAgentHashSDBM
    {
        get
        {
            return _webRecord?.UserAgentHashSDBM ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.UserAgentHashSDBM = value;
            }
        }
    }

    [DataMember]
    public ulong UserAgentHashDJB2
    {
        get
        {
            return _webRecord?.UserAgentHashDJB2 ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.UserAgentHashDJB2 = value;
            }
        }
    }

    [DataMember]
    public long UserId
    {
        get
        {
            return _userId;
        }
        set
        {
            _userId = value;
        }
    }

    [DataMember]
    public IPAddress UserIPAddress
    {
        get
        {
            return _userIPAddress;
        }
        set
        {
            _userIPAddress = value;
        }
    }

    /// <summary>
    /// A serialized view of UserIPAddress that is null when no address is known. Reading the bytes
    /// back does not restore the address.
    /// </summary>
    [DataMember]
    public byte[] UserIPAddressBytes
    {
        get
        {
            return UserIPAddress?.GetAddressBytes();
        }
        set
        {
            // Nothing to do with this method but, needed in a class with a UserIPAddressBytes Reader
        }
    }

    [DataMember]
    public byte VariationIndex
    {
        get
        {
            return _webRecord?.VariationIndex ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.VariationIndex = value;
            }
        }
    }

    [DataMember]
    public ushort ViewCount
    {
        get
        {
            return _webRecord?.ViewCount ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.ViewCount = value;
            }
        }
    }

    [DataMember]
    public int? VisuallyCompleteTimeMSec
    {
        get
        {
            return _webRecord?.VisuallyCompleteTimeMSec;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.VisuallyCompleteTimeMSec = value;
            }
        }
    }

    [DataMember]
    public int WaitTimeMSec
    {
        get
        {
            return _webRecord?.WaitTimeMSec ?? 0;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.WaitTimeMSec = value;
            }
        }
    }

    /// <summary>
    /// Assigning here neither sets the child's DetailsRecord back-link nor clears _endpointRecord.
    /// CreateInstanceForMonitorType does both, and it replaces the web record if the monitor type
    /// is not real-user.
    /// </summary>
    [DataMember]
    public GlimpseWebDetailsRecord WebRecord
    {
        get
        {
            return _webRecord;
        }
        set
        {
            _webRecord = value;
        }
    }

    public GlimpseWebWaterfallRecord Waterfall
    {
        get
        {
            return _webRecord?.Waterfall;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.Waterfall = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsBounce
    {
        get
        {
            return _webRecord?.IsBounce ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsBounce = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsConversion
    {
        get
        {
            return _webRecord?.IsConversion ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsConversion = value;
            }
        }
    }

    /// <summary>
    /// Uses the same split as HasWaterfall: the web record's state, else the IsDirty bit of
    /// _nonWebBitFlags.
    /// </summary>
    [IgnoreDataMember]
    public bool IsDirty
    {
        get
        {
            return _webRecord != null ? _webRecord.IsDirty : GetNonWebFlag(NonWebFlags.IsDirty);
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsDirty = value;
            }
            else
            {
                SetNonWebFlag(NonWebFlags.IsDirty, value);
            }
        }
    }

    [IgnoreDataMember]
    public bool IsNewPageView
    {
        get
        {
            // Endpoint records count as new page views. A record with neither child yields false.
            return _webRecord?.IsNewPageView ?? (EndpointRecord != null);
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsNewPageView = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsNewSession
    {
        get
        {
            return _webRecord?.IsNewSession ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsNewSession = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsPageAbort
    {
        get
        {
            return _webRecord?.IsPageAbort ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsPageAbort = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsPreRendered
    {
        get
        {
            return _webRecord?.IsPreRendered ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsPreRendered = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsSessionOriginator
    {
        get
        {
            return _webRecord?.IsSessionOriginator ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsSessionOriginator = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsSessionTerminator
    {
        get
        {
            return _webRecord?.IsSessionTerminator ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsSessionTerminator = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsSsl
    {
        get
        {
            return _webRecord?.IsSsl ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsSsl = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool IsView
    {
        get
        {
            return _webRecord?.IsView ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.IsView = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool StorePageUrl
    {
        get
        {
            return _webRecord?.StorePageUrl ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.StorePageUrl = value;
            }
        }
    }

    [IgnoreDataMember]
    public bool StoreUserAgent
    {
        get
        {
            return _webRecord?.StoreUserAgent ?? false;
        }
        set
        {
            if (_webRecord != null)
            {
                _webRecord.StoreUserAgent = value;
            }
        }
    }

    /// <summary>
    /// True from version 16 on.
    /// </summary>
    public bool DoesVersionSupportMultipleMonitorTypes
    {
        get
        {
            return Version > LastVersionBeforeMultipleMonitorTypes;
        }
    }

    public IPAddress InternalIPAddress
    {
        get
        {
            return _internalIPAddress;
        }
    }

    /// <summary>
    /// These flags are plain state. Serialization, CopyFrom, Equals and Clear leave them untouched.
    /// </summary>
    public bool IsAlreadyProcessed { get; set; }

    public bool IsAlreadyProcessedOrc2 { get; set; }

    public AvailableGlimpseSonarNetworkDeviceType NetworkDeviceType
    {
        get
        {
            return _networkDeviceType;
        }
        set
        {
            _networkDeviceType = value;
        }
    }

    /// <summary>
    /// Set by binary Read and Write to the stream position at entry, or -1 when the stream cannot
    /// seek. ResetStreamPosition sets it to 0.
    /// </summary>
    public long StreamPosition
    {
        get
        {
            return _streamPosition;
        }
    }

    public int TimeToFirstByteMSec
    {
        get
        {
            return _webRecord?.TimeToFirstByteMSec ?? 0;
        }
    }

    public int TotalAjaxMSec
    {
        get
        {
            return _webRecord?.TotalAjaxMSec ?? 0;
        }
    }

    #endregion

    #region Properties - Interface Overrides

    public override byte CurrentVersion
    {
        get
        {
            return CurrentVersionValue;
        }
    }

    #endregion

    #region Properties - Interface Implementations

    /// <summary>
    /// Set once, with the first failing label, by AssignInvalidInput. Clear resets the flag but not
    /// the label.
    /// </summary>
    public bool HasInvalidInput { get; set; }

    public string InvalidDataLabel { get; set; }

    public object Key
    {
        get
        {
            return KeyRecordString;
        }
    }

    /// <summary>
    /// The prefix goes into invalid-input keys built by GetTimeIntervalKeyInvalidInput.
    /// </summary>
    public string LabelPrefix
    {
        get
        {
            return "web";
        }
    }

    /// <summary>
    /// Builds a fresh list on each call: the static dimensions, then either InstantaneousId plus
    /// the endpoint's dimensions or the web record's. It calls CreateInstanceForMonitorType first,
    /// so reading this property can create, replace or drop child records to match the current
    /// monitor type.
    /// </summary>
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
        get
        {
            var ret = new List<AvailableLightCustomReportNonDateKey>();
            ret.AddRange(RegisteredDimensionsStatic);
            CreateInstanceForMonitorType();
            if (EndpointRecord != null)
            {
                ret.Add(AvailableLightCustomReportNonDateKey.InstantaneousId);
                ret.AddRange(EndpointRecord.RegisteredDimensions);
            }
            else
            {
                ret.AddRange(_webRecord.RegisteredDimensions);
            }

            return ret;
        }
    }

    /// <summary>
    /// Like RegisteredDimensions, this may rebuild the child before returning its metric list.
    /// </summary>
    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
        get
        {
            CreateInstanceForMonitorType();
            return EndpointRecord != null ? EndpointRecord.RegisteredMetrics : _webRecord.RegisteredMetrics;
        }
    }

    #endregion

    #region Members

    /// <summary>
    /// Flag bits for records without a web record; see NonWebFlags.
    /// </summary>
    private byte _nonWebBitFlags;
    /// <summary>
    /// DateTime.MinValue means no timestamp. JSON Write omits it, TimestampOverrideUtc reports
    /// null, and the continuation split leaves it unset.
    /// </summary>
    private DateTime _timestampUtc;
    private AvailableMonitorType _monitorType = AvailableMonitorType.RealUser;
    /// <summary>
    /// Clear sets this to 1. Before any Clear the field is 0, which SampleRateFactor treats as a
    /// factor of 1.
    /// </summary>
    private float _sampleRate;
    private GlimpseGeographyIpRangeFlyweight _geographyIpRangeData;
    /// <summary>
    /// CreateInstanceForMonitorType leaves exactly one of these two set, according to _monitorType.
    /// The property setters and CopyFrom can assign them without that check.
    /// </summary>
    private GlimpseWebDetailsRecord _webRecord;
    private IGlimpseEndpointRecord _endpointRecord;
    private IPAddress _userIPAddress;
    private int _sessionId;
    private int _sonarLocationId;
    private long _userId;
    private AvailableGlimpseSonarNetworkDeviceType _networkDeviceType;
    /// <summary>
    /// JSON Read sets this and binary Read clears it. When either side has it set, Equals skips the
    /// base and header comparison.
    /// </summary>
    private bool _readFromJson;
    private float _sampleRateFactor;
    private int _siteId;
    private long _streamPosition;
    private IPAddress _internalIPAddress;

    #endregion

    #region Public Methods

    /// <summary>
    /// Leaves both child records null. They appear when Read, Randomize, RegisteredDimensions or
    /// another caller runs CreateInstanceForMonitorType.
    /// </summary>
    public GlimpseDetailsRecord()
    {
        // Do Nothing.
    }

    /// <summary>
    /// Coerces the type through MonitorType, then builds the matching child record.
    /// </summary>
    public GlimpseDetailsRecord(AvailableMonitorType monitorType)
    {
        MonitorType = monitorType;
        CreateInstanceForMonitorType();
    }

    /// <summary>
    /// The base constructor copies the versioned data, and CopyFrom copies the rest.
    /// </summary>
    public GlimpseDetailsRecord(GlimpseDetailsRecord copyFrom, bool isLight = false, bool copyWaterfall = true)
        : base(copyFrom)
    {
        CopyFrom(copyFrom, isLight, copyWaterfall);
    }

    /// <summary>
    /// Creates a real-user record with a new web record linked to this instance.
    /// </summary>
    public GlimpseDetailsRecord(int siteId)
    {
        SiteId = siteId;
        MonitorType = AvailableMonitorType.RealUser;
        _webRecord = new GlimpseWebDetailsRecord(this);
    }

    /// <summary>
    /// Applies the version filter for this class's keys, then lets GlimpseWebDetailsRecord filter
    /// its own keys in the same dictionary.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        var ret = RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        return GlimpseWebDetailsRecord.GetVersionParameters(version, ret);
    }

    /// <summary>
    /// Reverses the packing of KeyRecordTuple: the low 32 bits are the session, the next 16 the
    /// page view, and the top 16 the view count or monitor type. For example, 0x0001_0002_0000_0007
    /// yields session 7, page view 2 and view count 1. The ticks rebuild a DateTime with
    /// unspecified kind.
    /// </summary>
    public static string GetKeyRecordString((long UserId, long SessionIdAndPageViewIdAndViewCount, long TimestampUtcTicks) key)
    {
        var userId = key.UserId;
        var sessionIdAndPageViewIdAndViewCount = key.SessionIdAndPageViewIdAndViewCount;
        const long sessionIdMask = 0xFFFFFFFF;

        var sessionId = (int)(sessionIdAndPageViewIdAndViewCount & sessionIdMask);
        // The shift is arithmetic, but each later field is masked to 16 bits, so sign bits from
        // the top never reach the ushorts.
        sessionIdAndPageViewIdAndViewCount >>= 32;

        const ushort pageViewIdAndViewCountMask = (ushort)0xFFFF;
        var pageViewId = (ushort)(sessionIdAndPageViewIdAndViewCount & pageViewIdAndViewCountMask);
        sessionIdAndPageViewIdAndViewCount >>= 16;

        var viewCount = (ushort)(sessionIdAndPageViewIdAndViewCount & pageViewIdAndViewCountMask);

        return GetKeyRecordString(userId, sessionId, pageViewId, viewCount, new DateTime(key.TimestampUtcTicks));
    }

    /// <summary>
    /// Returns the five components boxed as a value tuple. Value tuples compare field by field, so
    /// equal components give equal keys.
    /// </summary>
    public static object GetKeyRecord(long userId, int sessionId, ushort pageViewId, ushort viewCountOrMonitorType, DateTime timestampUtc)
    {
        return (userId, sessionId, pageViewId, viewCountOrMonitorType, timestampUtc);
    }

    /// <summary>
    /// Session and page view are 0, and the monitor type takes the fourth slot. For example, user
    /// 42 with monitor type 3 gives the components 42, 0, 0, 3 and the ticks.
    /// </summary>
    public static string GetKeyRecordStringNonWeb(long userId, AvailableMonitorType monitorType, DateTime timestampUtc)
    {
        return GetKeyRecordString(userId, 0, 0, (ushort)monitorType, timestampUtc);
    }

    /// <summary>
    /// Accepts exactly five '-' separated parts: a long user, an int session, a ushort page view, a
    /// ushort view count or monitor type, and long ticks read as UTC. Any mismatch zeroes every
    /// output and returns false. A negative number adds an extra '-' and so fails the five-part
    /// check.
    /// </summary>
    public static bool TryGetKeyComponents(string glimpseKey, out long userId, out int sessionId, out ushort pageViewId, out ushort viewCountOrMonitorType, out DateTime timestampUtc)
    {
        var ret = true;

        var state = glimpseKey.Split(KeySeparator);
        var tempDateValue = 0L;
        if (state.Length == 5
            && long.TryParse(state[0], out userId)
            && int.TryParse(state[1], out sessionId)
            && ushort.TryParse(state[2], out pageViewId)
            && ushort.TryParse(state[3], out viewCountOrMonitorType)
            && long.TryParse(state[4], out tempDateValue))
        {
            timestampUtc = new DateTime(tempDateValue, DateTimeKind.Utc);
        }
        else
        {
            ret = false;
            userId = 0;
            sessionId = 0;
            pageViewId = 0;
            viewCountOrMonitorType = 0;
            timestampUtc = DateTime.MinValue;
        }

        return ret;
    }

    /// <summary>
    /// Only the fifth part is read, and extra parts beyond five are tolerated, unlike in
    /// TryGetKeyComponents. Throws InvalidDataException for an empty key, fewer than five parts,
    /// non-numeric ticks or ticks equal to 0, which is MinValue.
    /// </summary>
    public static DateTime GetDateTimeFromKey(string glimpseKey)
    {
        if (string.IsNullOrEmpty(glimpseKey))
        {
            throw new InvalidDataException("Empty Glimpse Key");
        }

        var state = glimpseKey.Split(KeySeparator);
        var length = state.Length;

        if (length < 5)
        {
            throw new InvalidDataException("Glimpse Key \"" + glimpseKey + "\": Not enough components");
        }

        if (!long.TryParse(state[4], out var dateValue))
        {
            throw new InvalidDataException("Glimpse Key \"" + glimpseKey + "\": Invalid Date Time");
        }

        var timestampUtc = new DateTime(dateValue, DateTimeKind.Utc);
        if (timestampUtc == DateTime.MinValue)
        {
            throw new InvalidDataException("Glimpse Key \"" + glimpseKey + "\": Invalid Date Time");
        }

        return timestampUtc;
    }

    /// <summary>
    /// Non-real-user types set the session to 0, so all results for one user and type give the same
    /// tuple.
    /// </summary>
    public static (long UserId, int SessionId, AvailableMonitorType MonitorType) GetKeyUserSessionMonitorTuple(long userId, int sessionId, AvailableMonitorType monitorType)
    {
        if (monitorType == AvailableMonitorType.RealUser)
        {
            return (userId, sessionId, monitorType);
        }
        else
        {
            return (userId, 0, monitorType);
        }
    }

    /// <summary>
    /// For example, prefix web and label time-dns give glimpse-invalid-input-web-time-dns.
    /// </summary>
    public static string GetTimeIntervalKeyInvalidInput(IInvalidInput data)
    {
        return "glimpse-invalid-input-" + data.LabelPrefix + "-" + data.InvalidDataLabel;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Records only the first invalid label. Later failures keep the existing label.
    /// </summary>
    internal static void AssignInvalidInput(IInvalidInput data, string label)
    {
        if (!data.HasInvalidInput)
        {
            data.HasInvalidInput = true;
            data.InvalidDataLabel = label;
        }
    }

    /// <summary>
    /// With a data sink, the value is zeroed and the label recorded, so parsing carries on. With a
    /// null sink, it throws ArgumentException instead.
    /// </summary>
    internal static void HandleInvalidInput(IInvalidInput data, string label, ref long value)
    {
        if (data != null)
        {
            value = 0;
            AssignInvalidInput(data, label);
        }
        else
        {
            throw new ArgumentException("Invalid '" + label + "'");
        }
    }

    internal static void HandleInvalidInput(IInvalidInput data, string label, ref double value)
    {
        if (data != null)
        {
            value = 0;
            AssignInvalidInput(data, label);
        }
        else
        {
            throw new ArgumentException("Invalid '" + label + "'");
        }
    }

    /// <summary>
    /// Integers are taken as they are, floats are truncated toward zero, and any other JSON kind
    /// counts as 0. Values outside 0 to 255 become 0 and mark invalid input. For example, 300
    /// becomes 0 with the label recorded, and 12.9 becomes 12. The other validators below follow
    /// this pattern with their own ranges.
    /// </summary>
    internal static byte ValidateByte(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || value > byte.MaxValue)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return (byte)value;
    }

    /// <summary>
    /// Negatives and values above float.MaxValue are zeroed and flagged. A result of 0 comes back
    /// as null, so a zero metric and a missing one look the same.
    /// </summary>
    internal static float? ValidateFloatNullable(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.FloatObject;

        if (value < 0 || value > float.MaxValue)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return 0 < value ? (float)value : (float?)null;
    }

    /// <summary>
    /// For values already parsed: negatives, infinities and NaN flag the label and yield null
    /// rather than 0, and null passes through. AssignInvalidInput is called directly, so data must
    /// not be null here.
    /// </summary>
    internal static float? ValidateFloatNullable(float? value, string label, IInvalidInput data)
    {
        if (value == null)
        {
            return null;
        }

        if (value < 0 || float.IsInfinity(value.Value) || float.IsNaN(value.Value))
        {
            AssignInvalidInput(data, label);
            return null;
        }

        return value;
    }

    /// <summary>
    /// Ids must lie between 1 and int.MaxValue. A null, zero or out-of-range id throws
    /// ArgumentException with the label plus -id, for example Invalid 'site-id', instead of
    /// flagging.
    /// </summary>
    internal static int ValidateIntId(JsonObject json, string label)
    {
        var value = json?.IntegerObject ?? 0;

        if (value <= 0 || int.MaxValue < value)
        {
            throw new ArgumentException("Invalid '" + label + "-id'");
        }

        return (int)value;
    }

    /// <summary>
    /// Range is 0 to int.MaxValue, and 0 is returned as a valid value.
    /// </summary>
    internal static int ValidateInt(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || int.MaxValue < value)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return (int)value;
    }

    /// <summary>
    /// Like ValidateInt, but 0 maps to null.
    /// </summary>
    internal static int? ValidateIntNullable(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || int.MaxValue < value)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return 0 < value ? (int)value : (int?)null;
    }

    internal static ushort ValidateScreenDimension(JsonObject json, string label, IInvalidInput data)
    {
        return ValidateScreenDimension(json.IntegerObject, label, data);
    }

    /// <summary>
    /// Accepts 0 to MaxScreenDimension (10000). For example, 12000 with label width becomes 0 and
    /// records screen-width.
    /// </summary>
    internal static ushort ValidateScreenDimension(long value, string label, IInvalidInput data)
    {
        if (value < 0 || MaxScreenDimension < value)
        {
            HandleInvalidInput(data, "screen-" + label, ref value);
        }

        return (ushort)value;
    }

    /// <summary>
    /// Timings are capped at MaxTimingMSecDefault, which is 5 × 60 × 1000 = 300000 ms. The recorded
    /// label gets a time- prefix.
    /// </summary>
    internal static int ValidateTimingInt(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || MaxTimingMSecDefault < value)
        {
            HandleInvalidInput(data, "time-" + label, ref value);
        }

        return (int)value;
    }

    /// <summary>
    /// Float input is converted to ushort before the range check. Integer input outside 0 to 65535
    /// becomes 0 and is flagged with a time- label.
    /// </summary>
    internal static ushort ValidateTimingUShort(JsonObject json, string label, IInvalidInput data)
    {
        var value = (long)(json.IsInteger ? json.IntegerObject : json.IsFloat ? (ushort)json.FloatObject : 0);
        if (value < 0 || ushort.MaxValue < value)
        {
            HandleInvalidInput(data, "time-" + label, ref value);
        }

        return (ushort)value;
    }

    /// <summary>
    /// maxTimingMSec lets callers replace the 300000 ms default, and 0 maps to null.
    /// </summary>
    internal static int? ValidateTimingIntNullable(JsonObject json, string label, IInvalidInput data, int maxTimingMSec = MaxTimingMSecDefault)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if ((value < 0) || (maxTimingMSec < value))
        {
            HandleInvalidInput(data, "time-" + label, ref value);
        }

        return 0 < value ? (int)value : (int?)null;
    }

    /// <summary>
    /// The range check applies to the average per request, but the total is returned. For example,
    /// 900000 ms over 4 requests averages 225000, which is within 300000, so 900000 is kept. A
    /// requestCounter below 1 is treated as 1.
    /// </summary>
    internal static int? ValidateTimingIntNullableByAverage(JsonObject json, string label, IInvalidInput data, int requestCounter)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;
        var avg = value / Math.Max(1, requestCounter);

        if (avg < 0 || MaxTimingMSecDefault < avg)
        {
            HandleInvalidInput(data, "time-avg-" + label, ref value);
        }

        return 0 < value ? (int)value : (int?)null;
    }

    /// <summary>
    /// Same as ValidateTimingUShort, with 0 mapped to null.
    /// </summary>
    internal static ushort? ValidateTimingUShortNullable(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (ushort)json.FloatObject : 0;

        if (value < 0 || ushort.MaxValue < value)
        {
            HandleInvalidInput(data, "time-" + label, ref value);
        }

        return 0 < value ? (ushort)value : (ushort?)null;
    }

    /// <summary>
    /// Range is 0 to uint.MaxValue, and 0 maps to null.
    /// </summary>
    internal static uint? ValidateUIntNullable(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || uint.MaxValue < value)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return 0 < value ? (uint)value : (uint?)null;
    }

    /// <summary>
    /// Range is 0 to uint.MaxValue, and 0 is kept.
    /// </summary>
    internal static uint ValidateUInt(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || uint.MaxValue < value)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return (uint)value;
    }

    /// <summary>
    /// User ids must be positive. A null, zero or negative id throws rather than being flagged.
    /// </summary>
    internal static long ValidateUserId(JsonObject json)
    {
        long userId = json?.IntegerObject ?? 0;
        if (userId <= 0)
        {
            throw new ArgumentException("Invalid 'user-id'");
        }

        return userId;
    }

    /// <summary>
    /// A null JSON value becomes -1, so it is flagged and returned as 0. The other validators here
    /// read json without a null check.
    /// </summary>
    internal static ushort ValidateUShort(JsonObject json, string label, IInvalidInput data)
    {
        var value = json != null ? json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0 : -1;
        if (value < 0 || ushort.MaxValue < value)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return (ushort)value;
    }

    /// <summary>
    /// Range is 0 to 65535, and 0 maps to null.
    /// </summary>
    internal static ushort? ValidateUShortNullable(JsonObject json, string label, IInvalidInput data)
    {
        var value = json.IsInteger ? json.IntegerObject : json.IsFloat ? (long)json.FloatObject : 0;

        if (value < 0 || ushort.MaxValue < value)
        {
            HandleInvalidInput(data, label, ref value);
        }

        return 0 < value ? (ushort)value : (ushort?)null;
    }

    /// <summary>
    /// Sampled measurements get the value with the helper's GlimpseSamplingMultiplier, and others
    /// get the raw value. The non-nullable overloads return true after aggregating.
    /// </summary>
    internal static bool AggregateMeasurement(IMeasurement measurement, int value, ReportAggregationHelperData helperData)
    {
        if (measurement is IMeasurementSampled sampled)
        {
            sampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
        }
        else
        {
            measurement.Aggregate(value);
        }

        return true;
    }

    internal static bool AggregateMeasurement(IMeasurement measurement, long value, ReportAggregationHelperData helperData)
    {
        if (measurement is IMeasurementSampled sampled)
        {
            sampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
        }
        else
        {
            measurement.Aggregate(value);
        }

        return true;
    }

    /// <summary>
    /// Nullable overloads skip null and return false, so callers can tell whether anything was
    /// added.
    /// </summary>
    internal static bool AggregateMeasurement(IMeasurement measurement, int? value, ReportAggregationHelperData helperData)
    {
        var found = value != null;
        if (found)
        {
            if (measurement is IMeasurementSampled sampled)
            {
                sampled.Aggregate(value.Value, helperData.GlimpseSamplingMultiplier);
            }
            else
            {
                measurement.Aggregate(value.Value);
            }
        }

        return found;
    }

    internal static bool AggregateMeasurement(IMeasurement measurement, double value, ReportAggregationHelperData helperData)
    {
        if (measurement is IMeasurementSampled sampled)
        {
            sampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
        }
        else
        {
            measurement.Aggregate(value);
        }

        return true;
    }

    /// <summary>
    /// Zero is treated as absent: nothing is aggregated and the method returns false.
    /// </summary>
    internal static bool AggregateMeasurementWithZeroCheck(IMeasurement measurement, double value, ReportAggregationHelperData helperData)
    {
        if (value == 0)
        {
            return false;
        }

        if (measurement is IMeasurementSampled sampled)
        {
            sampled.Aggregate(value, helperData.GlimpseSamplingMultiplier);
        }
        else
        {
            measurement.Aggregate(value);
        }


        return true;
    }

    internal static bool AggregateMeasurement(IMeasurement measurement, double? value, ReportAggregationHelperData helperData)
    {
        var found = value != null;
        if (found)
        {
            if (measurement is IMeasurementSampled sampled)
            {
                sampled.Aggregate(value.Value, helperData.GlimpseSamplingMultiplier);
            }
            else
            {
                measurement.Aggregate(value.Value);
            }
        }

        return found;
    }

    /// <summary>
    /// Accepts only PercentageMeasurement, which is unsampled, or RatioSampledMeasurement, which
    /// takes the multiplier. Any other type returns false without aggregating.
    /// </summary>
    internal static bool AggregatePercentageMeasurement(IMeasurement measurement, int numerator, int denominator, ReportAggregationHelperData helperData)
    {
        var found = true;
        if (measurement is PercentageMeasurement pmes)
        {
            pmes.Aggregate(numerator, denominator);
        }
        else
        {
            if (measurement is RatioSampledMeasurement rsmes)
            {
                rsmes.Aggregate(numerator, denominator, helperData.GlimpseSamplingMultiplier);
            }
            else
            {
                found = false;
            }
        }

        return found;
    }

    /// <summary>
    /// Tries the sampled ratio first, then the plain RatioMeasurement. Other types return false.
    /// </summary>
    internal static bool AggregateRatioMeasurement(IMeasurement measurement, int numerator, int denominator, ReportAggregationHelperData helperData)
    {
        var found = true;
        if (measurement is RatioSampledMeasurement sampled)
        {
            sampled.Aggregate(numerator, denominator, helperData.GlimpseSamplingMultiplier);
        }
        else
        {
            if (measurement is RatioMeasurement rmes)
            {
                rmes.Aggregate(numerator, denominator);
            }
            else
            {
                found = false;
            }
        }

        return found;
    }

    /// <summary>
    /// Only LongAverageMeasurement takes a numerator and denominator pair here, and helperData is
    /// not used.
    /// </summary>
    internal static bool AggregateLongAverageMeasurement(IMeasurement measurement, long numerator, long denominator, ReportAggregationHelperData helperData)
    {
        if (measurement is LongAverageMeasurement lAvgMes)
        {
            lAvgMes.Aggregate(numerator, denominator);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds 1 when the flag is true, and returns the flag as the found result.
    /// </summary>
    internal static bool IncrementCounterMeasurement(IMeasurement measurement, bool flag, ReportAggregationHelperData helperData)
    {
        if (flag)
        {
            if (measurement is IMeasurementSampled sampled)
            {
                sampled.IncrementCounter(helperData.GlimpseSamplingMultiplier, 1);
            }
            else
            {
                measurement.IncrementCounter(1);
            }
        }

        return flag;
    }

    /// <summary>
    /// Adds incr as given, zero or negative included, and skips null.
    /// </summary>
    internal static bool IncrementCounterMeasurement(IMeasurement measurement, long? incr, ReportAggregationHelperData helperData)
    {
        var found = incr != null;
        if (found)
        {
            if (measurement is IMeasurementSampled sampled)
            {
                sampled.IncrementCounter(helperData.GlimpseSamplingMultiplier, incr.Value);
            }
            else
            {
                measurement.IncrementCounter(incr.Value);
            }
        }

        return found;
    }

    /// <summary>
    /// Mirrors the bool increment, taking away 1 when the flag is true.
    /// </summary>
    internal static bool DecrementCounterMeasurement(IMeasurement measurement, bool flag, ReportAggregationHelperData helperData)
    {
        if (flag)
        {
            if (measurement is IMeasurementSampled sampled)
            {
                sampled.DecrementCounter(helperData.GlimpseSamplingMultiplier);
            }
            else
            {
                measurement.DecrementCounter();
            }
        }

        return flag;
    }

    #endregion

    #region IComparable

    /// <summary>
    /// Orders by monitor type first. Within a type, web records sort by user, web-record session,
    /// timestamp, then page view and count; endpoint records sort by timestamp and then the
    /// endpoint's own comparison. Records with neither child sort by timestamp alone. A record with
    /// a web or endpoint child sorts before one of the same type that lacks that child.
    /// </summary>
    public int CompareTo(GlimpseDetailsRecord other)
    {
        var ret = _monitorType.CompareTo(other._monitorType); // Do first so we can standardize other interim comparisons.
        if (ret == 0)
        {
            if (_webRecord != null)
            {
                if (other._webRecord != null)
                {
                    ret = _userId.CompareTo(other._userId);
                    if (ret == 0)
                    {
                        ret = _webRecord.SessionId.CompareTo(other._webRecord.SessionId);

                        if (ret == 0)
                        {
                            ret = _timestampUtc.CompareTo(other._timestampUtc);
                            if (ret == 0)
                            {
                                ret = _webRecord.CompareToPageViewCount(other._webRecord);
                            }
                        }
                    }
                }
                else
                {
                    ret = -1;
                }
            }
            else if (_endpointRecord != null)
            {
                if (other._endpointRecord != null)
                {
                    ret = _timestampUtc.CompareTo(other._timestampUtc);
                    if (ret == 0)
                    {
                        ret = _endpointRecord.CompareTo(other._endpointRecord);
                    }
                }
                else
                {
                    ret = -1;
                }
            }
            else
            {
                ret = _timestampUtc.CompareTo(other._timestampUtc);
            }
        }

        return ret;
    }

    #endregion

    #region ICloneable

    /// <summary>
    /// Makes a full, non-light copy that includes the waterfall.
    /// </summary>
    public object Clone()
    {
        return new GlimpseDetailsRecord(this, false);
    }

    /// <summary>
    /// Copies the header fields, makes new instances of the IP address and geo data, then copies
    /// whichever child the source has, owned by this record. Site id, stream position, network
    /// device type, internal address, the JSON flag and the invalid-input state are not copied. A
    /// child slot of this instance changes only when the source fills it.
    /// </summary>
    public void CopyFrom(GlimpseDetailsRecord copyFrom, bool isLight = false, bool copyWaterfall = true)
    {
        InstantaenousId = copyFrom.InstantaenousId;
        LoggerTimestamp = copyFrom.LoggerTimestamp;
        _monitorType = copyFrom._monitorType;
        _nonWebBitFlags = copyFrom._nonWebBitFlags;
        _sampleRate = copyFrom._sampleRate;
        _sessionId = copyFrom._sessionId;
        _timestampUtc = copyFrom._timestampUtc;
        _userId = copyFrom._userId;
        _sonarLocationId = copyFrom._sonarLocationId;

        if (copyFrom._userIPAddress != null)
        {
            // Creates a new IPAddress from the bytes, so the copy does not share the source's
            // instance.
            _userIPAddress = new IPAddress(copyFrom._userIPAddress.GetAddressBytes());
        }

        if (copyFrom._geographyIpRangeData != null)
        {
            _geographyIpRangeData = new GlimpseGeographyIpRangeFlyweight(copyFrom._geographyIpRangeData);
        }

        if (copyFrom._webRecord != null)
        {
            _webRecord = new GlimpseWebDetailsRecord(this, copyFrom._webRecord, isLight, copyWaterfall);
        }
        else if (copyFrom._endpointRecord != null)
        {
            // The clone's DetailsRecord is pointed at this record right after cloning.
            _endpointRecord = copyFrom._endpointRecord.Clone() as IGlimpseEndpointRecord;
            _endpointRecord.DetailsRecord = this;
        }
    }

    #endregion

    #region IBinaryWriterReader

    /// <summary>
    /// After the base header, versions above 15 write the monitor-type byte, then the int sonar
    /// location id (above 16), then the logger timestamp (above 20). Next comes either the sonar
    /// header with the endpoint record or the web record, and version 20 appends a dynamic logger
    /// timestamp at the end. Versions 15 and below write only the web record, creating an empty one
    /// if needed. Read follows this exact order, so any change must be made in both.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        var stream = writer.BaseStream;
        _streamPosition = stream.CanSeek ? stream.Position : -1;

        base.Write(writer);
        var version = Version;
        if (version > LastVersionBeforeMultipleMonitorTypes)
        {
            writer.Write((byte)_monitorType);
            if (version > LastVersionBeforeMultipleMonitorTypes + 1)
            {
                writer.Write(_sonarLocationId);
                if (version > 20)
                {
                    writer.WriteDateTime(LoggerTimestamp);
                }
            }

            // The type byte is already written before this correction. Read applies the same
            // correction after reading the byte, so both sides build the same child even when the
            // byte says ping or single-object.
            AutoCorrectMonitorTypeByVersion(version);
            // This also changes the record itself, because a type switch replaces or drops its
            // child.
            CreateInstanceForMonitorType();
            if (EndpointRecord != null)
            {
                WriteSonarHeader(writer);
                EndpointRecord.Write(writer);
            }
            else
            {
                _webRecord.Write(writer, true);
            }

            if (version == 20)
            {
                writer.WriteDateTimeDynamic(LoggerTimestamp);
            }
        }
        else
        {
            // Old formats are web-only, and the child is given this record's version before it
            // writes.
            if (_webRecord == null)
            {
                _webRecord = new GlimpseWebDetailsRecord(this);
            }

            _webRecord.Version = version;
            _webRecord.Write(writer, false);
        }
    }

    /// <summary>
    /// The header is written only for endpoint records, in this order: dynamic timestamp, user id,
    /// session id, sample rate, non-web flags, IP bytes, the geo object, and from version 19 the
    /// instantaneous id as a counter. ReadSonarHeader reads the same fields in the same order.
    /// </summary>
    private void WriteSonarHeader(BinaryWriter w)
    {
        w.WriteDateTimeDynamic(_timestampUtc);
        w.Write(_userId);
        w.Write(_sessionId);
        w.Write(_sampleRate);
        w.Write(_nonWebBitFlags);
        // A null address writes null bytes, which ReadIPAddress turns back into a null address on
        // the read side.
        w.WriteVarBinary1(_userIPAddress?.GetAddressBytes());
        w.WriteObject(_geographyIpRangeData);
        if (Version > 18)
        {
            w.WriteCounter(InstantaenousId);
        }
    }

    /// <summary>
    /// Reads every part of the record.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        Read(reader, GlimpseWebDetailsRecord.ReadSkipFlags.ReadAll);
    }

    /// <summary>
    /// readSkipFlags is passed on only for records with the monitor-type header, and old web-only
    /// versions read everything. _monitorType is assigned straight from the byte, without the
    /// MonitorType setter's coercion.
    /// </summary>
    public void Read(BinaryReader reader, GlimpseWebDetailsRecord.ReadSkipFlags readSkipFlags)
    {
        var stream = reader.BaseStream;
        _streamPosition = stream.CanSeek ? stream.Position : -1;

        // Cleared first so that Equals compares the full header of records read from binary.
        _readFromJson = false;
        base.Read(reader);
        var version = Version;
        if (version > LastVersionBeforeMultipleMonitorTypes)
        {
            _monitorType = (AvailableMonitorType)reader.ReadByte();
            if (version > LastVersionBeforeMultipleMonitorTypes + 1)
            {
                _sonarLocationId = reader.ReadInt32();
                if (version > 20)
                {
                    LoggerTimestamp = reader.ReadDateTime();
                }
            }

            // Applies the same correction as Write, after the type byte and before the child is
            // chosen.
            AutoCorrectMonitorTypeByVersion(version);
            CreateInstanceForMonitorType();
            if (EndpointRecord != null)
            {
                ReadSonarHeader(reader);
                EndpointRecord.Read(reader);
            }
            else
            {
                _webRecord.Read(reader, true, readSkipFlags);
            }

            if (version == 20)
            {
                LoggerTimestamp = reader.ReadDateTimeDynamic();
            }
        }
        else
        {
            if (_webRecord == null)
            {
                _webRecord = new GlimpseWebDetailsRecord(this);
            }

            _webRecord.Version = version;
            _webRecord.Read(reader, false, GlimpseWebDetailsRecord.ReadSkipFlags.ReadAll);
        }
    }

    /// <summary>
    /// Reads the fields that WriteSonarHeader writes, in the same order.
    /// </summary>
    private void ReadSonarHeader(BinaryReader r)
    {
        r.ReadDateTimeDynamic(out _timestampUtc);
        _userId = r.ReadInt64();
        _sessionId = r.ReadInt32();
        _sampleRate = r.ReadSingle();
        _nonWebBitFlags = r.ReadByte();
        r.ReadIPAddress(ref _userIPAddress);
        r.ReadObject(ref _geographyIpRangeData);
        // Gated on the same version as the write side, so version 18 and older streams carry no
        // instantaneous id.
        if (Version > 18)
        {
            r.ReadCounter(out var readValue);
            InstantaenousId = readValue;
        }
    }

    #endregion

    #region IJsonReaderWriter

    /// <summary>
    /// Wraps a new dictionary, sized by DictionaryCapacity, in the JsonObject, then fills it.
    /// </summary>
    public void Write(out JsonObject writer)
    {
        var temp = new Dictionary<string, JsonObject>(DictionaryCapacity);
        writer = new JsonObject(temp);

        Write(temp);
    }

    /// <summary>
    /// By default the waterfall is not written in the trie layout.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
        Write(writer, false);
    }

    /// <summary>
    /// Writes only values that carry information: the network device type when not None, the
    /// monitor type when not RealUser, ids when positive, the instantaneous id when non-zero, and
    /// timestamps when set. The child then writes its own keys into the same dictionary. Read
    /// treats each missing key as its default.
    /// </summary>
    public void Write(IDictionary<string, JsonObject> writer, bool useTrieForWaterfall)
    {
        if (_networkDeviceType != AvailableGlimpseSonarNetworkDeviceType.None)
        {
            writer[ParameterSonarNetworkDeviceTypeId] = new JsonObject((long)_networkDeviceType);
        }

        if (!IsMonitorTypeRealUser)
        {
            writer[ParameterMonitorType] = new JsonObject((long)_monitorType);
        }

        if (0 < _siteId)
        {
            writer[ParameterSiteId] = new JsonObject(_siteId);
        }

        if (0 < _userId)
        {
            writer[ParameterUserId] = new JsonObject(_userId);
        }

        if (0 < _sessionId)
        {
            writer[ParameterSessionId] = new JsonObject(_sessionId);
        }

        if (InstantaenousId != 0)
        {
            writer[ParameterInstantaneousId] = new JsonObject(InstantaenousId);
        }

        if (0 < _sonarLocationId)
        {
            writer[ParameterSonarLocationId] = new JsonObject(_sonarLocationId);
        }

        if (!_timestampUtc.Equals(DateTime.MinValue))
        {
            // Uses Add rather than the indexer, so a dictionary that already holds this key throws
            // ArgumentException instead of overwriting it.
            writer.Add(ParameterTimestampOverride, new JsonObject(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.GlimpseMicrosecond)));
        }

        if (LoggerTimestamp > DateTime.MinValue)
        {
            writer.Add(ParameterLoggerTimestamp, new JsonObject(DateTimeUtility.GetString(LoggerTimestamp, DateTimeUtility.Format.GlimpseMicrosecond)));
        }

        if (_webRecord != null)
        {
            _webRecord.Write(writer, useTrieForWaterfall);
        }
        else if (EndpointRecord != null)
        {
            EndpointRecord.Write(writer);
        }
    }

    /// <summary>
    /// ValidateDictionary checks the value before its dictionary is used, and the record is cleared
    /// first.
    /// </summary>
    public void Read(JsonObject reader)
    {
        reader.ValidateDictionary();
        Read(reader.DictionaryObject, true);
    }

    /// <summary>
    /// Each header key is applied only when present and of the expected kind, and other fields keep
    /// their current or cleared values. The site id must lie between 1 and int.MaxValue or this
    /// throws. The user id and instantaneous id are taken unchecked. Session and sonar location are
    /// validated and flagged as invalid input.
    /// </summary>
    public void Read(IDictionary<string, JsonObject> reader, bool doClear)
    {
        if (doClear)
        {
            Clear();
        }

        _readFromJson = true; // After Clear which resets value to false

        if (reader.TryGetValue(ParameterSonarNetworkDeviceTypeId, out var temp) && temp.IsInteger)
        {
            // Only the low byte of the integer is kept.
            _networkDeviceType = (AvailableGlimpseSonarNetworkDeviceType)(byte)temp.IntegerObject;
        }

        if (reader.TryGetValue(ParameterMonitorType, out temp) && temp.IsInteger)
        {
            // The value goes through the MonitorType setter, so unsupported types become RealUser.
            MonitorType = (AvailableMonitorType)((int)temp.IntegerObject);
        }

        if (reader.TryGetValue(ParameterSiteId, out temp) && temp.IsInteger)
        {
            _siteId = ValidateIntId(temp, "site");
        }

        if (reader.TryGetValue(ParameterUserId, out temp) && temp.IsInteger)
        {
            _userId = temp.IntegerObject;
        }

        if (reader.TryGetValue(ParameterSessionId, out temp) && temp.IsInteger)
        {
            _sessionId = ValidateInt(temp, "session", this);
        }

        if (reader.TryGetValue(ParameterInstantaneousId, out temp) && temp.IsInteger)
        {
            InstantaenousId = temp.IntegerObject;
        }

        if (reader.TryGetValue(ParameterSonarLocationId, out temp) && temp.IsInteger)
        {
            _sonarLocationId = ValidateInt(temp, "sonar-location", this);
        }

        if (reader.TryGetValue(ParameterInternalIpAddress, out temp) && temp.IsString)
        {
            _internalIPAddress = temp.IPAddressObject;
        }

        if (reader.TryGetValue(ParameterTimestampOverride, out temp))
        {
            // A timestamp that parses as MinValue leaves the current value in place.
            var temp2 = temp.DateTimeObject;
            if (!temp2.Equals(DateTime.MinValue))
            {
                _timestampUtc = temp2;
            }
        }

        if (reader.TryGetValue(ParameterLoggerTimestamp, out temp))
        {
            var temp2 = temp.DateTimeObject;
            if (!temp2.Equals(DateTime.MinValue))
            {
                LoggerTimestamp = temp2;
            }
        }

        // Builds or replaces the child to match the type just read. Without this step, a record
        // typed as ping would pass its fields to a web record.
        CreateInstanceForMonitorType();

        // This goes at the end specifically because web-details-record assumes monitor type is initialized to create strings properly and session-id is needed in geo-ip address
        if (EndpointRecord != null)
        {
            EndpointRecord.Read(reader, false);
        }
        else
        {
            _webRecord.Read(reader, false);
        }
    }
    #endregion

    #region IRandomize

    /// <summary>
    /// Resets the header fields and asks existing children to clear themselves. It keeps the
    /// children, the site id, the network device type and the internal IP address, and sets the
    /// sample rate to 1. The monitor type returns to RealUser while an existing endpoint record
    /// stays, so the next CreateInstanceForMonitorType replaces it with a web record unless the
    /// type is set again first.
    /// </summary>
    public void Clear()
    {
        HasInvalidInput = false;
        EndpointRecord?.Clear();
        _monitorType = AvailableMonitorType.RealUser;
        _geographyIpRangeData?.Clear();
        InstantaenousId = 0;
        LoggerTimestamp = DateTime.MinValue;
        _nonWebBitFlags = 0;
        _sampleRate = 1;
        _sessionId = 0;
        _sonarLocationId = 0;
        _timestampUtc = DateTime.MinValue;
        _userId = 0;
        _userIPAddress = null;
        _webRecord?.Clear();
    }

    /// <summary>
    /// Builds an HTML key/value table of the header, then adds the web record's content. For
    /// endpoint records it adds the instantaneous id when set, the decoded non-web flags and the
    /// endpoint's content instead. The logger timestamp comes last, and an unset timestamp shows as
    /// a non-breaking space.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
        HtmlWriter ret = new HtmlWriter();
        ret.TableKeyValueRecord("Timestamp (UTC)", !_timestampUtc.Equals(DateTime.MinValue) ? DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.YearMonthDayHourMinuteSeconds) : "&nbsp;");
        ret.TableKeyValueRecord("User-ID", _userId);
        ret.TableKeyValueRecord("Session-ID", _sessionId);
        ret.TableKeyValueRecord("User-IP-Address", _userIPAddress);
        ret.TableKeyValueRecord("Sample-Rate", _sampleRate);
        ret.TableKeyValueRecord("Monitor-Type", _monitorType);
        if (_geographyIpRangeData != null)
        {
            ret.TableKeyValueRecord("Geo-IP-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _geographyIpRangeData));
        }

        if (_sonarLocationId != 0)
        {
            ret.TableKeyValueRecord("Sonar-Location", MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSonarLocationJob.Instance, _sonarLocationId));
        }

        if (_webRecord != null)
        {
            ret.Append(_webRecord.GetMonitorContent(format));
        }
        else
        {
            if (InstantaenousId != 0)
            {
                ret.TableKeyValueRecord("Instantaneous-ID", InstantaenousId);
            }

            ret.TableKeyValueRecord("Non-Web-Flags", EnumerationUtility.GetBitFlagsString<NonWebFlags>(_nonWebBitFlags, false, true));
            if (EndpointRecord != null)
            {
                ret.Append(EndpointRecord.GetMonitorContent(format));
            }
        }

        ret.TableKeyValueRecord("Logger Timestamp (UTC)", LoggerTimestamp != DateTime.MinValue ? DateTimeUtility.GetString(LoggerTimestamp, DateTimeUtility.Format.YearMonthDayHourMinuteSeconds) : "&nbsp;");
        return ret.ToString();
    }


    /// <summary>
    /// Runs the full comparison, including waterfall and bit flags.
    /// </summary>
    public bool Equals(GlimpseDetailsRecord other)
    {
        return Equals(other, true, true);
    }

    /// <summary>
    /// The base data, sample rate, non-web flags, IP (compared as text) and geo data count only
    /// when neither side came from JSON. User, session, timestamp, instantaneous id, sonar
    /// location, logger timestamp and both children are compared in every case. Web records compare
    /// with the checkWaterfall and checkBitFlags options, and a web record on one side only makes
    /// the records unequal.
    /// </summary>
    public bool Equals(GlimpseDetailsRecord other, bool checkWaterfall, bool checkBitFlags)
    {
        // Records read from JSON skip the header comparison
        var found = _readFromJson || other._readFromJson;

        var bothWebRecord = _webRecord != null && other._webRecord != null;

        return (found
            || (base.Equals(other)
            && _sampleRate.Equals(other._sampleRate)
            && _nonWebBitFlags.Equals(other._nonWebBitFlags)
            && string.Equals(_userIPAddress?.ToString(), other._userIPAddress?.ToString())
            && ObjectUtility.Equals(_geographyIpRangeData, other._geographyIpRangeData)))
            && _userId.Equals(other._userId)
            && _sessionId.Equals(other._sessionId)
            && _timestampUtc.Equals(other._timestampUtc)
            && InstantaenousId.Equals(other.InstantaenousId)
            && (
                    (!bothWebRecord && _webRecord == null && other._webRecord == null)
                    || (bothWebRecord && _webRecord.Equals(other._webRecord, checkWaterfall, checkBitFlags))
                )
            && (_endpointRecord == null ? other._endpointRecord == null : _endpointRecord.Equals(other._endpointRecord))
            && _sonarLocationId.Equals(other._sonarLocationId)
            && LoggerTimestamp.Equals(other.LoggerTimestamp);
    }

    /// <summary>
    /// Randomizes with waterfall assignment allowed.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        Randomize(parameters, true);
    }

    /// <summary>
    /// Clears the record, draws a version, then draws header fields gated by that version,
    /// following the binary format's gates. The gates are: user IP from version 2, monitor type
    /// from 16, sonar location from 17, logger timestamp from 20, and the instantaneous id for
    /// endpoint records from 19. Finally it builds the child for the drawn type and randomizes it.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool allowWaterfallAssignment)
    {
        Clear();

        // Parameters used by both web and non-web

        Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
        var version = Version;

        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTimestamp))
        {
            _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
        }

        _siteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
        _userId = RandomizeUtility.RandomLong(parameters, RandomizeUserId);
        _sessionId = RandomizeUtility.RandomInt(parameters, RandomizeSessionId);
        // Scales the draw by 1/10000, so 1 to 10000 becomes 0.0001 to 1.
        _sampleRate = RandomizeUtility.RandomInt(parameters, RandomizeSampleRate) / 10000.0f;
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasGeoIPData))
        {
            _geographyIpRangeData = RandomizeUtility.RandomizeObject<GlimpseGeographyIpRangeFlyweight>(parameters);
        }
        else
        {
            _geographyIpRangeData = null;
        }

        if (version > 1)
        {
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserIPAddress))
            {
                _userIPAddress = RandomizeUtility.RandomIPAddress();
            }
        }

        if (version > LastVersionBeforeMultipleMonitorTypes)
        {
            // Drawn through the MonitorType setter, then corrected so that versions below 18 turn
            // ping and single-object into RealUser.
            MonitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);
            AutoCorrectMonitorTypeByVersion(version);
            if (version > LastVersionBeforeMultipleMonitorTypes + 1)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSonarLocationId))
                {
                    _sonarLocationId = RandomizeUtility.RandomInt(parameters, RandomizeSonarLocationId);
                }
            }
        }
        else
        {
            _monitorType = AvailableMonitorType.RealUser;
        }

        if (version > 19)
        {
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLoggerTimestamp))
            {
                LoggerTimestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeHasLoggerTimestamp);
            }
        }

        // Parameters used by non-web

        _nonWebBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeNonWebFlags);

        // Must run after the type is final, so that the child randomized below matches it.
        CreateInstanceForMonitorType();

        if (EndpointRecord != null)
        {
            if (version > 18)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasInstantaneousId))
                {
                    this.InstantaenousId = RandomizeUtility.RandomLong(parameters, RandomizeInstantaneousId);
                }
            }

            EndpointRecord.Randomize(parameters);
        }
        else
        {
            // Web records carry no non-web flags, so the value drawn above is discarded.
            _nonWebBitFlags = 0;

            // The last argument is true for versions 15 and below, which are the formats without
            // the monitor-type header.
            _webRecord.Randomize(parameters, allowWaterfallAssignment, !DoesVersionSupportMultipleMonitorTypes);
        }
    }

    /// <summary>
    /// Checks that the child required by the monitor type holds its essential data, throwing
    /// ArgumentException, ArgumentNullException or InvalidDataException. Bandwidth and real-user
    /// records fall into the last branch, which only requires a positive user id.
    /// </summary>
    public void Validate()
    {
        if (IsMonitorTypeTraceRoute)
        {
            if (TraceRouteRecord?.TraceRoute == null)
            {
                throw new ArgumentException("Missing 'trace-route' data");
            }
        }
        else if (IsMonitorTypePing)
        {
            if (PingRecord?.Ping == null)
            {
                throw new ArgumentException("Missing 'ping' data");
            }
        }
        else if (IsMonitorTypeSingleObject)
        {
            if (string.IsNullOrEmpty(SingleObjectRecord?.FullUrl))
            {
                throw new ArgumentException("Missing 'single-object' data");
            }
        }
        else if (IsMonitorTypeNprobe)
        {
            if (NprobeRecord == null)
            {
                throw new ArgumentNullException("Missing Nprobe data");
            }

            if (NprobeRecord.Segments == null || NprobeRecord.Segments.Count == 0)
            {
                throw new InvalidDataException("Nprobe record needs atleast one Segment");
            }
        }
        else if (IsMonitorTypeNprobeRFactor)
        {
            if (NprobeRFactorRecordContainer == null)
            {
                throw new ArgumentNullException("Missing NProbeRFactorContainerData data");
            }

            var countNprobeRFactorRecords = NprobeRFactorRecordContainer?.NProbeRFactorRecords?.Count;
            // GetValueOrDefault turns a null list into 0, so a missing list and an empty one both
            // fail.
            if (countNprobeRFactorRecords.GetValueOrDefault() == 0)
            {
                throw new InvalidDataException("NprobeRFactor container needs atleast one NProbeRFactorRecord");
            }
        }
        else
        {
            if (_userId <= 0)
            {
                throw new ArgumentException("Invalid 'user-id'");
            }
        }
    }

    #endregion

    #region IInvalidInput

    /// <summary>
    /// Checks this record's own invalid input first, then the web record's first offender, then the
    /// endpoint record if it flagged itself. Returns null when nothing is flagged.
    /// </summary>
    public IInvalidInput GetFirstInvalidInputData()
    {
        return HasInvalidInput ? this : _webRecord?.GetFirstInvalidInputData() ?? (EndpointRecord?.HasInvalidInput ?? false ? EndpointRecord : null);
    }

    #endregion

    #region IGlimpseRecord Methods

    /// <summary>
    /// True when any bit of the given flag is set.
    /// </summary>
    public bool GetNonWebFlag(NonWebFlags flag)
    {
        return (_nonWebBitFlags & (byte)flag) > 0;
    }

    public bool GetFlag(GlimpseWebDetailsRecord.Flags flag)
    {
        return _webRecord?.GetFlag(flag) ?? false;
    }

    #endregion

    #region IReportAggregationData

    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        return MonitorBasedReportData?.GetMetricValue(metricType, helperData);
    }

    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
        return MonitorBasedReportData?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
    }

    #endregion

    #region IReportDimensionData

    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
        return GetDimensionKey(filter, delGenerateObject, true);
    }

    /// <summary>
    /// Answers header-level dimensions directly. Geo-based ones go to the geo flyweight, and URL,
    /// product and provider ones go to the caller's delegate. With allowDefaultHandling true,
    /// anything else goes to MonitorBasedReportData; with false, unlisted dimensions yield null.
    /// </summary>
    internal object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject, bool allowDefaultHandling)
    {
        object ret = null;

        switch (filter.FilterType)
        {
            case AvailableLightCustomReportNonDateKey.SonarContinent:
            case AvailableLightCustomReportNonDateKey.SonarLocation:
            case AvailableLightCustomReportNonDateKey.SonarCountry:
            case AvailableLightCustomReportNonDateKey.SonarProvider2:
            case AvailableLightCustomReportNonDateKey.ProviderRegion:
            case AvailableLightCustomReportNonDateKey.CarrierName:
            case AvailableLightCustomReportNonDateKey.ListProvider3:
            case AvailableLightCustomReportNonDateKey.SonarProvider4:
            case AvailableLightCustomReportNonDateKey.NetworkDescription:
            case AvailableLightCustomReportNonDateKey.SonarRegion:
                // A null _geographyIpRangeData is passed through, and the flyweight's static
                // helper decides the key.
                ret = GlimpseGeographyIpRangeFlyweight.GetDimensionKey(_geographyIpRangeData, filter, delGenerateObject);
                break;

            case AvailableLightCustomReportNonDateKey.IPAddress:
                ret = _userIPAddress;
                break;

            case AvailableLightCustomReportNonDateKey.Timestamp:
                ret = DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.GlimpseMicrosecond);
                break;

            case AvailableLightCustomReportNonDateKey.ErrorCodeDimension:
                ret = ErrorCodeDimension;
                break;

            case AvailableLightCustomReportNonDateKey.ErrorType:
                ret = ErrorType;
                break;

            case AvailableLightCustomReportNonDateKey.GlimpseKey:
                ret = GlimpseKey;
                break;

            case AvailableLightCustomReportNonDateKey.HasWaterfall:
                ret = HasWaterfall;
                break;

            case AvailableLightCustomReportNonDateKey.InstantaneousId:
                if (EndpointRecord != null && InstantaenousId != 0) // This is special condition for Sonar Side instantaneous ID
                {
                    ret = InstantaenousId;
                }

                break;

            case AvailableLightCustomReportNonDateKey.MonitorTypeId:
                ret = (byte)_monitorType;
                break;

            case AvailableLightCustomReportNonDateKey.SonarLocationId:
                ret = _sonarLocationId;
                break;

            case AvailableLightCustomReportNonDateKey.UserId:
                ret = _userId;
                break;

            case AvailableLightCustomReportNonDateKey.KeyUserSessionString:
                ret = KeyUserSessionString;
                break;

            case AvailableLightCustomReportNonDateKey.ListProducts:
            case AvailableLightCustomReportNonDateKey.RequestUrl:
            case AvailableLightCustomReportNonDateKey.RequestUrlFullForm:
            case AvailableLightCustomReportNonDateKey.ProviderDescription:
                // The caller's delegate builds these keys from this record and the filter.
                ret = delGenerateObject(this, filter);
                break;

            case AvailableLightCustomReportNonDateKey.DisplayTestType:
                var displayTestType = DisplayTestType;
                // Cast to int? so real-user records give a null key and other types the enum's
                // number.
                ret = (int?)displayTestType;
                break;

            default:
                if (allowDefaultHandling)
                {
                    ret = MonitorBasedReportData?.GetDimensionKey(filter, delGenerateObject);
                }

                break;
        }

        return ret;
    }

    #endregion

    #region IRawLegacyDataOperations

    public ushort? GetStatusCode()
    {
        return _webRecord?.GetStatusCode();
    }

    #endregion

    #region ISonarGlimpseRecordConversionOperations

    /// <summary>
    /// Gives the byte distance from the record's start to where the web record's data begins, which
    /// UpdateBitFlags and ReadBitFlags add. For example, a version-21 record gives 2 + 4 + 8 = 14,
    /// versions 17 to 20 give 6, version 16 gives 2, and older web records give 0.
    /// </summary>
    public int GetChildRecordOffset()
    {
        var offset = 0;
        if (_webRecord?.Version > LastVersionBeforeMultipleMonitorTypes || EndpointRecord != null)
        {
            offset = 2; // byte monitor type
            if (Version > LastVersionBeforeMultipleMonitorTypes + 1)
            {
                offset += 4; // int monitor location id
            }

            if (Version > 20)
            {
                offset += 8; // LoggerTimestamp
            }
        }

        return offset;
    }

    #endregion

    #region IGlimpseReferrerData

    /// <summary>
    /// Web records give their referrer, and others give the endpoint's WebUrl.
    /// </summary>
    public string GetReferrerUrl() => _webRecord?.Referrer ?? EndpointRecord.WebUrl;
    #endregion

    /// <summary>
    /// A location of 0 means unset. In that case the sonar group's default from
    /// FeederGlimpseSonarLocationJob is used, or 0 when that job instance is null.
    /// </summary>
    public int GetSonarLocationOrDefault(int sonarGroupId)
    {
        if (_sonarLocationId == 0)
        {
            return FeederGlimpseSonarLocationJob.Instance?.GetDefaultLocationId(sonarGroupId) ?? 0;
        }
        return _sonarLocationId;
    }

    #region Public Methods - Flags and Web Record

    /// <summary>
    /// Setting add sets the bits, and clearing it removes them. For example, flags 0x03 with
    /// HasWaterfallStorage removed gives 0x01.
    /// </summary>
    public void SetNonWebFlag(NonWebFlags flag, bool add)
    {
        if (add)
        {
            _nonWebBitFlags |= (byte)flag;
        }
        else
        {
            _nonWebBitFlags &= (byte)~flag;
        }
    }

    public void SetFlag(GlimpseWebDetailsRecord.Flags flag, bool add)
    {
        _webRecord?.SetFlag(flag, add);
    }

    public void ResetStorePageUrlUserAgentFlags()
    {
        _webRecord?.ResetStorePageUrlUserAgentFlags();
    }

    public void StoreStrings()
    {
        _webRecord?.StoreStrings();
    }

    public void ApplyInsight(FeederGlimpseSite site, FeederGlimpseSitePackage package)
    {
        _webRecord?.ApplyInsight(site, package);
    }

    public bool AddInsightIndicator(int id, float value, byte maxInsightIndicators = 30)
    {
        return _webRecord?.AddInsightIndicator(id, value, maxInsightIndicators) ?? false;
    }

    public bool AddInsightIndicatorByToken(string id, float value)
    {
        return _webRecord?.AddInsightIndicatorByToken(id, value) ?? false;
    }

    public bool AddInsightTracepoint(int id, string value, byte maxInsightTracepoints = 30)
    {
        return _webRecord?.AddInsightTracepoint(id, value, maxInsightTracepoints) ?? false;
    }

    public bool AddInsightTracepointByToken(string id, string value)
    {
        return _webRecord?.AddInsightTracepointByToken(id, value) ?? false;
    }

    public void SetPageUrl(string url, FeederGlimpseSite site = null)
    {
        _webRecord?.SetPageUrl(url, site);
    }

    /// <summary>
    /// Only the web parts merge, and the continuation's header fields are left out. Nothing happens
    /// unless both records have web records.
    /// </summary>
    public void MergeContinuationRecord(GlimpseDetailsRecord record, bool addKey)
    {
        var continuationWebRecord = record._webRecord;
        if (continuationWebRecord != null)
        {
            _webRecord?.MergeContinuationRecord(continuationWebRecord, addKey);
        }
    }

    public void ResetStreamPosition() => _streamPosition = 0;

    public void UpdateSessionBitFlags(uint newBitFlags)
    {
        _webRecord?.UpdateSessionBitFlags(newBitFlags);
    }

    /// <summary>
    /// recordStreamPosition is the record's start. Adding the child offset skips this record's
    /// header, so the web record works from its own start.
    /// </summary>
    public void UpdateBitFlags(BinaryWriter writer, long recordStreamPosition)
    {
        _webRecord?.UpdateBitFlags(writer, recordStreamPosition + GetChildRecordOffset());
    }

    public void ReadBitFlags(BinaryReader reader, long recordStreamPosition)
    {
        _webRecord?.ReadBitFlags(reader, recordStreamPosition + GetChildRecordOffset());
    }

    /// <summary>
    /// Only trace-route records build a summary, and other types do nothing.
    /// </summary>
    public void PrepareForSummary(bool preventTruncatedUrls)
    {
        TraceRouteRecord?.AssignTraceRouteSummary(preventTruncatedUrls);
    }

    /// <summary>
    /// Drops only the web waterfall and leaves endpoint data alone.
    /// </summary>
    public void ClearWaterfall()
    {
        if (_webRecord != null)
        {
            _webRecord.Waterfall = null;
        }
    }

    /// <summary>
    /// Prepares whichever child exists, with the web record first.
    /// </summary>
    public void PrepareForCache()
    {
        if (_webRecord != null)
        {
            _webRecord.PrepareForCache();
        }
        else if (EndpointRecord != null)
        {
            EndpointRecord.PrepareForCache();
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// These private methods forward to the web record, and each does nothing, or yields null, when
    /// there is none.
    /// </summary>
    private void AggregateGlimpseRequests(Dictionary<string, List<Dictionary<string, JsonObject>>> glimpseData, FeederGlimpseSite site = null)
    {
        _webRecord?.AggregateGlimpseRequests(glimpseData, site);
    }

    private void AggregateOtherAjax()
    {
        _webRecord?.AggregateOtherAjax();
    }

    private void AggregateOtherProducts(GlimpseWebProductRecord otherProduct, bool relativeProducts)
    {
        _webRecord?.AggregateOtherProducts(otherProduct, relativeProducts);
    }

    private void AggregateOtherZones(bool relativeZones, GlimpseWebZoneRecord otherZone)
    {
        _webRecord?.AggregateOtherZones(relativeZones, otherZone);
    }

    private Dictionary<string, List<Dictionary<string, JsonObject>>> ParseTrie(JsonObject json)
    {
        return _webRecord?.ParseTrie(json);
    }

    private void ParseForAjax(string url, IDictionary<string, JsonObject> entry, Dictionary<ulong, GlimpseAjaxRecord> ajaxAggregate, FeederGlimpseSite site)
    {
        _webRecord?.ParseForAjax(url, entry, ajaxAggregate, site);
    }

    private void ParseForProvider(string url, IDictionary<string, JsonObject> jsonDictionary, FeederGlimpseProviderProductJob providers, Dictionary<int, GlimpseWebProductRecord> providerAggregate, GlimpseWebProductRecord otherProduct, FeederGlimpseSite site, GlimpseWebProductRecord selfProduct, bool relativeProducts)
    {
        _webRecord?.ParseForProvider(url, jsonDictionary, providers, providerAggregate, otherProduct, site, selfProduct, relativeProducts);
    }

    private void ParseForZone(string url, IDictionary<string, JsonObject> entry, List<FeederContentZone> zoneList, Dictionary<int, GlimpseWebZoneRecord> zoneAggregate, FeederGlimpseSite site, GlimpseWebZoneRecord selfZone, GlimpseWebZoneRecord thirdPartyZone, bool relativeZones, GlimpseWebZoneRecord otherZone)
    {
        // The trailing null fills the web record's last parameter, which this wrapper does not
        // take.
        _webRecord?.ParseForZone(url, entry, zoneList, zoneAggregate, site, selfZone, thirdPartyZone, relativeZones, otherZone, null);
    }

    private int GetFlagOffset()
    {
        return _webRecord?.GetFlagOffset() ?? 0;
    }


    /// <summary>
    /// Ping and single-object records in data of version 17 or lower become real-user records. For
    /// example, version 17 with Ping becomes RealUser, while version 18 keeps Ping.
    /// </summary>
    private void AutoCorrectMonitorTypeByVersion(byte version)
    {
        // 17 is the cut-off version for enabled ping and single object
        if (version < LastVersionBeforeMultipleMonitorTypes + 3 && (IsMonitorTypePing || IsMonitorTypeSingleObject))
        {
            _monitorType = AvailableMonitorType.RealUser;
        }
    }

    /// <summary>
    /// Keeps one child that matches _monitorType. An existing child of the right type is re-linked
    /// to this record; otherwise a new one is created, and the other slot is cleared. The checks
    /// run in this order: trace-route, ping, single-object, bandwidth, Nprobe, Nprobe R-factor,
    /// then web as the default, so a type matching several checks takes the first. Switching types
    /// discards the previous child and its data.
    /// </summary>
    private void CreateInstanceForMonitorType()
    {
        if (IsMonitorTypeTraceRoute)
        {
            if (TraceRouteRecord == null)
            {
                _endpointRecord = new GlimpseTraceRouteRecord(this);
            }
            else
            {
                // Re-links the existing child, so its back-link points here after a copy or a
                // property assignment.
                EndpointRecord.DetailsRecord = this;
            }

            _webRecord = null;
        }

        else if (IsMonitorTypePing)
        {
            if (PingRecord == null)
            {
                _endpointRecord = new GlimpsePingRecord(this);
            }
            else
            {
                EndpointRecord.DetailsRecord = this;
            }

            _webRecord = null;
        }

        else if (IsMonitorTypeSingleObject)
        {
            if (SingleObjectRecord == null)
            {
                _endpointRecord = new GlimpseSingleObjectRecord(this);
            }
            else
            {
                EndpointRecord.DetailsRecord = this;
            }

            _webRecord = null;
        }
        else if (IsMonitorTypeBandwidth)
        {
            if (BandwidthRecord == null)
            {
                _endpointRecord = new GlimpseEndpointBandwidthRecord(this);
            }
            else
            {
                EndpointRecord.DetailsRecord = this;
            }

            _webRecord = null;
        }
        else if (IsMonitorTypeNprobe)
        {
            if (NprobeRecord == null)
            {
                _endpointRecord = new GlimpseEndpointNprobeRecord(this);
            }
            else
            {
                EndpointRecord.DetailsRecord = this;
            }

            _webRecord = null;
        }
        else if (IsMonitorTypeNprobeRFactor)
        {
            if (NprobeRFactorRecordContainer == null)
            {
                _endpointRecord = new GlimpseEndpointNprobeRFactorContainerRecord(this);
            }
            else
            {
                EndpointRecord.DetailsRecord = this;
            }

            _webRecord = null;
        }
        else
        {
            // A record with neither child gets a new web record, so the default branch always
            // leaves _webRecord set.
            if (_webRecord == null)
            {
                _webRecord = new GlimpseWebDetailsRecord(this);
            }
            else
            {
                _webRecord.DetailsRecord = this;
            }

            _endpointRecord = null;
        }
    }
    #endregion
}
