/*
 * Holds the shared fields of one synthetic-node test result: run times, location ids, error text,
 * global variables, triggered alert groups, JSON payload, SSL certificate data and service-id
 * sets. Concrete subclasses supply the error code, host, name and byte-length overrides. Each
 * serializable property carries a numeric byte key and a short JSON key in its CPMember attribute,
 * and the DataMember attributes drive data-contract serialization. Several setters enforce size
 * limits as values arrive, and the report-time properties round the effective run time down to
 * 5-minute or 1-hour buckets. Setting NoSqlProcessingTime can raise Version, so assignment order
 * matters against a later Version assignment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data.Database;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Server;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.DataContract;
using MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.EnumErrorCode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Misc;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

[CPDataContract(39)]
[DataContract]
[KnownType(typeof(BaseSyntheticNodeTestResultsData))]
[KnownType(typeof(DebugOnErrorBaseSyntheticNodeTestResultsData))]
[KnownType(typeof(SyntheticNodeDnsTraceTestResultsData))]
[KnownType(typeof(SyntheticNodePingTestResultsData))]
[KnownType(typeof(SyntheticNodeTraceRouteTestResultsData))]
[KnownType(typeof(SyntheticNodeWifiTestResultsData))]
[ProtoInclude(79, typeof(SyntheticNodePingTestResultsData))]
[ProtoInclude(80, typeof(SyntheticNodeTraceRouteTestResultsData))]
[Serializable]
public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator,

    IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, ITestResultsData, IBinaryReaderWriter, IJsonReaderWriterDictionary, IMonitorContent, ICloneable,
    IVersionValidator, IWifiData
{
    #region Constants
    /// <summary>
    /// Highest version this class writes; the NoSqlProcessingTime setter raises Version to this
    /// same literal value 17 when a processing time is present.
    /// </summary>
    public const byte CurrentVersionValue = 17;

    /// <summary>
    /// Upper bound on global variables kept per result; both list setters trim any longer incoming
    /// list down to this count.
    /// </summary>
    public const byte MaxGlobalVariables = 32;

    public const byte MinVersionForTracing = 15;
    public const byte MaxVersionToPopulateTracingId = 16;

    /// <summary>
    /// Numeric field identifiers passed as the first argument of each CPMember attribute. Values
    /// run 1 to 23 with no repeats, and one key belongs to each serialized property.
    /// </summary>
    private const byte ByteKeyActualRuntime = 1;
    private const byte ByteKeyErrorMessage = 2;
    private const byte ByteKeyExpectedRuntime = 3;
    private const byte ByteKeyGlobalVariables = 4;
    private const byte ByteKeyGroupNumber = 5;
    private const byte ByteKeyJsonData = 6;
    private const byte ByteKeyMonitorVersion = 7;
    private const byte ByteKeyNoSqlProcessingTime = 8;
    private const byte ByteKeyReportWindowTime = 9;
    private const byte ByteKeySyntheticLocationDestinationId = 10;
    private const byte ByteKeySyntheticLocationId = 11;
    private const byte ByteKeySyntheticMachineName = 12;
    private const byte ByteKeyTotalTimeMSec = 13;
    private const byte ByteKeyTriggerAlertGroupItems = 14;
    private const byte ByteKeyWifiData = 15;
    private const byte ByteKeySslCertificateValidTo = 16;
    private const byte ByteKeyCaptureDataFlags = 17;
    private const byte ByteKeySslCertificateIssuer = 18;
    private const byte ByteKeyNodeProcessingTimeMSec = 19;
    private const byte ByteKeyRealTimeProcessingTime = 20;
    private const byte ByteKeyInternetServices = 21;
    private const byte ByteKeyTracingId = 22;
    private const byte ByteKeyStackMapServices = 23;

    /// <summary>
    /// Prefix for every Randomize key below, so each key reads as this class name, a dot, and the
    /// member name. Several keys are also handed to ConfigParameter.SetMember by the string
    /// setters.
    /// </summary>
    public const string ClassName = "PrimaryBaseSyntheticNodeTestResultsData";
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeActualRunTimeKey = ClassName + ".ActualRunTime";
    public const string RandomizeBgpFlagsKey = ClassName + ".BgpFlags";
    public const string RandomizeCaptureDataFlagsKey = ClassName + ".CaptureDataFlags";
    public const string RandomizeCountGlobalVariablesKey = ClassName + ".CountGlobalVariables";
    public const string RandomizeCountTriggeredAlertGroupItemsKey = ClassName + ".CountTriggeredAlertGroupItems";
    public const string RandomizeErrorMessageKey = ClassName + ".ErrorMessage";
    public const string RandomizeExpectedRunTimeOffsetFromActualKey = ClassName + ".ExpectedRunTimeOffsetFromActual";
    public const string RandomizeGroupNumberKey = ClassName + ".GroupNumber";
    public const string RandomizeHasErrorMessageKey = ClassName + ".HasErrorMessage";
    public const string RandomizeHasInternetServicesKey = ClassName + ".HasInternetServices";
    public const string RandomizeHasJsonDataKey = ClassName + ".HasJsonData";
    public const string RandomizeHasRealTimeProcessingTimeKey = ClassName + ".HasRealTimeProcessingTime";
    public const string RandomizeHasSslCertificateValidToKey = ClassName + ".HasSslCertificateValidTo";
    public const string RandomizeHasStackMapServicesKey = ClassName + ".HasStackMapServices";
    public const string RandomizeHasSyntheticLocationDestinationIdKey = ClassName + ".HasSyntheticLocationDestinationId";
    public const string RandomizeHasTracingIdKey = ClassName + ".HasTracingId";
    public const string RandomizeHasWifiKey = ClassName + ".HasWifi";
    public const string RandomizeInternetServicesCountKey = ClassName + ".InternetServicesCount";
    public const string RandomizeInternetServicesIdKey = ClassName + ".InternetServicesId";
    public const string RandomizeJsonDataCountKey = ClassName + ".JsonDataCount";
    public const string RandomizeJsonDataKeyKey = ClassName + ".JsonDataKey";
    public const string RandomizeJsonDataValueKey = ClassName + ".JsonDataValue";
    public const string RandomizeStackMapServicesCountKey = ClassName + ".StackMapServicesCount";
    public const string RandomizeMonitorVersionKey = ClassName + ".MonitorVersion";
    public const string RandomizeNodeProcessingTimeMSecKey = ClassName + ".NodeProcessingTimeMSec";
    public const string RandomizeNoSqlProcessingTimeKey = ClassName + ".NoSqlProcessingTime";
    public const string RandomizeReportWindowTimeKey = ClassName + ".ReportWindowTime";
    public const string RandomizeRealTimeProcessingTimeKey = ClassName + ".RealTimeProcessingTime";
    public const string RandomizeSslCertificateIssuerKey = ClassName + ".SslCertificateIssuer";
    public const string RandomizeSslCertificateValidToKey = ClassName + ".SslCertificateValidTo";
    public const string RandomizeSyntheticLocationDestinationIdKey = ClassName + ".SyntheticLocationDestinationId";
    public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
    public const string RandomizeSyntheticMachineNameKey = ClassName + ".SyntheticMachineName";
    public const string RandomizeTotalTimeMSecKey = ClassName + ".TotalTimeMSec";
    public const string RandomizeTracingIdKey = ClassName + ".TracingId";

    /// <summary>
    /// Short names used as JsonKey in the CPMember attributes; each property pairs one of these
    /// with its matching byte key.
    /// </summary>
    private const string JsonKeyActualRuntime = "ART";
    private const string JsonKeyCaptureDataFlags = "CF";
    private const string JsonKeyErrorMessage = "EM";
    private const string JsonKeyExpectedRuntime = "ERT";
    private const string JsonKeyGlobalVariables = "GV";
    private const string JsonKeyGroupNumber = "GN";
    private const string JsonKeyInternetServices = "IS";
    private const string JsonKeyJsonData = "JS";
    private const string JsonKeyMonitorVersion = "MV";
    private const string JsonKeyNodeProcessingTimeMSec = "NT";
    private const string JsonKeyNoSqlProcessingTime = "NSPT";
    private const string JsonKeyRealTimeProcessingTime = "RTPT";
    private const string JsonKeyReportWindowTime = "RWT";
    private const string JsonKeySslCertificateIssuer = "SCI";
    private const string JsonKeySslCertificateValidTo = "SCV";
    private const string JsonKeyStackMapServices = "SMS";
    private const string JsonKeySyntheticLocationDestinationId = "SLDI";
    private const string JsonKeySyntheticLocationId = "SLI";
    private const string JsonKeySyntheticMachineName = "SMN";
    private const string JsonKeyTotalTimeMSec = "TT";
    private const string JsonKeyTracingId = "TI";
    private const string JsonKeyTriggerAlertGroupItems = "TAGI";
    private const string JsonKeyWifiData = "WD";

    /// <summary>
    /// Length caps passed to SetMember and to the CPMember Max values. ErrorMessageMaxSize also
    /// caps SslCertificateIssuer.
    /// </summary>
    private const int ErrorMessageMaxSize = 255;
    public const int MaxTestResultsServices = 32;
    public const int SyntheticMachineNameMaxSize = 64;
    public const int TracingIdMaxSize = 255;
    private const int MaxMonitorVersionSize = 32;

    #endregion

    private byte? _groupNumber;

    private DateTime _actualRuntime;
    private DateTime? _expectedRuntime;

    private DateTime? _noSqlProcessingTime;

    private DateTime _reportWindowTime;

    private Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData> _dictionaryTriggeredAlertGroupItems;

    private HashSet<short> _setInternetServicesUsed;

    private int _totalTimeMSec;

    private JsonObject _jsonData;

    private List<GlobalVariableData> _listGlobalVariables;

    private short _syntheticLocationId;

    private string _syntheticMachineName;

    private string _monitorVersion;

    private string _errorMessage;

    private string _sslCertificateIssuer;

    private string _tracingId;

    private WifiData _wifiData;

    private bool? _isInsightOK;
    /// <summary>
    /// Cached text form of _jsonData. It is cleared whenever JsonData is assigned and rebuilt
    /// lazily by the JsonDataString getter.
    /// </summary>
    private string _jsonDataString;
    private SyntheticNodeMonitorRawData _monitorRawData;


    private Dictionary<string, GlobalVariableData> _dictionaryGlobalVariables;

    #region Required Properties
    [CPMember(ByteKeyActualRuntime, JsonKey = JsonKeyActualRuntime, IsRequired = true)]
    [DataMember]
    public virtual DateTime ActualRuntime
    {
        get => _actualRuntime;
        set => _actualRuntime = value;
    }

    public DateTime Actual5MinuteReportTime
    {
        get
        {
            // Uses ExpectedRuntime when it has a value other than DateTime.MinValue, otherwise the
            // later of ReportWindowTime and ActualRuntime. The result is floored to the 5-minute
            // mark, dropping seconds. Example: no expected time, window 10:07:30, actual 10:03:00
            // gives 10:07:30, and 7 - 7 % 5 = 5 yields 10:05:00.
            DateTime dtRet = _expectedRuntime is { } expectedRunTimeNullableSafe && !expectedRunTimeNullableSafe.Equals(DateTime.MinValue) ? expectedRunTimeNullableSafe : DateTimeUtility.Max(_reportWindowTime, _actualRuntime);
            int minutes = dtRet.Minute;
            dtRet = dtRet.Date.AddHours(dtRet.Hour).AddMinutes(minutes - (minutes % 5));
            return dtRet;
        }
    }

    public DateTime Actual1HourReportTime
    {
        get
        {
            // Same source-time choice as Actual5MinuteReportTime, then truncated to the start of
            // its hour. Example: 14:59:59 becomes 14:00:00.
            DateTime dtRet = _expectedRuntime is { } expectedRunTimeNullableSafe && !expectedRunTimeNullableSafe.Equals(DateTime.MinValue) ? expectedRunTimeNullableSafe : DateTimeUtility.Max(_reportWindowTime, _actualRuntime);
            dtRet = dtRet.Date.AddHours(dtRet.Hour);
            return dtRet;
        }
    }

    /// <summary>
    /// Bit field: bit 0 is read by IsBgpIPv6 and bit 1 by IsBgpRISLive. The
    /// SyntheticLocationIdSecondary setter clamps BGP values to at most 0b0011.
    /// </summary>
    public byte BgpFlags { get; set; }

    [CPMember(ByteKeyCaptureDataFlags, JsonKey = JsonKeyCaptureDataFlags)]
    [DataMember]
    public AvailableSyntheticNodeCaptureDataFlags CaptureDataFlags { get; set; }

    /// <summary>
    /// The cast to byte cannot overflow through the list setters, because they cap the list at
    /// MaxGlobalVariables (32). A list mutated after assignment is not re-checked.
    /// </summary>
    public byte CountGlobalVariables => (byte) (_listGlobalVariables != null ? _listGlobalVariables.Count : 0);

    public int CountTriggeredAlertGroupItems => _dictionaryTriggeredAlertGroupItems != null ? _dictionaryTriggeredAlertGroupItems.Count : 0;

    /// <summary>
    /// Keyed by alert group item id, the name given in SerializeDictionaryValues. Null and empty
    /// both count as no triggered items.
    /// </summary>
    [CPMember(ByteKeyTriggerAlertGroupItems, JsonKey = JsonKeyTriggerAlertGroupItems, Max = 255, SerializeDictionaryValues = "AlertGroupItemId")]
    [DataMember] // Do not remove 'set' protect, as the serializer could show the messages about being null...
    public Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData> DictionaryTriggeredAlertGroupItems
    {
        get => _dictionaryTriggeredAlertGroupItems;
        set => _dictionaryTriggeredAlertGroupItems = value;
    }

    [CPMember(ByteKeyErrorMessage, JsonKey = JsonKeyErrorMessage, Max = ErrorMessageMaxSize)]
    [DataMember]
    public string ErrorMessage
    {
        get => _errorMessage;
        // Passes the value with the 255 limit and its randomize key to ConfigParameter.SetMember,
        // which decides what lands in _errorMessage.
        set => ConfigParameter.SetMember(ref _errorMessage, value, ErrorMessageMaxSize, RandomizeErrorMessageKey);
    }

    [CPMember(ByteKeyExpectedRuntime, JsonKey = JsonKeyExpectedRuntime)]
    [DataMember]
    public DateTime? ExpectedRuntime
    {
        get => _expectedRuntime;
        set => _expectedRuntime = value;
    }

    /// <summary>
    /// Both helpers are inherited. The day count is derived from ActualRuntime against
    /// SslCertificateValidTo and then passed through the truncation helper.
    /// </summary>
    public virtual int? ExpirationTimeInDays => GetExpirationTimeInDaysTruncated(GetExpirationTimeInDays(ActualRuntime, SslCertificateValidTo));

    [CPMember(ByteKeyGroupNumber, JsonKey = JsonKeyGroupNumber)]
    [DataMember]
    public byte? GroupNumber
    {
        get => _groupNumber;
        set => _groupNumber = value;
    }

    /// <summary>
    /// Guards both null and empty so callers can enumerate _dictionaryTriggeredAlertGroupItems
    /// safely after this returns true.
    /// </summary>
    public bool HasTriggeredAlertGroupItems => _dictionaryTriggeredAlertGroupItems is not null && 0 < _dictionaryTriggeredAlertGroupItems.Count;

    public bool HasTriggeredAlertPageFailure
    {
        get
        {
            bool bHasTriggeredAlertPageFailure = false;
            // Stops at the first item whose AlertTypeId is ENUM_PAGE_FAILED; false when there are
            // no items or none match.
            if (HasTriggeredAlertGroupItems)
                foreach (KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> childPairAlertGroupItemData in _dictionaryTriggeredAlertGroupItems)
                    if (SyntheticNodeAlertType.ENUM_PAGE_FAILED == childPairAlertGroupItemData.Value.AlertTypeId)
                    {
                        bHasTriggeredAlertPageFailure = true;
                        break;
                    }

            return bHasTriggeredAlertPageFailure;
        }
    }

    [CPMember(ByteKeyInternetServices, JsonKey = JsonKeyInternetServices)]
    [DataMember]
    public short[] InternetServicesUsed
    {
        // Returns a fresh array on each call, so edits to the array do not reach the set. Returns
        // null when no set was assigned.
        get => _setInternetServicesUsed?.ToArray();
        set
        {
            if (value is null)
                _setInternetServicesUsed = null;
            else
            {
                // Duplicates collapse in the HashSet, so the cap of 32 counts distinct ids.
                // Example: 40 ids with 10 repeats among the first 42 positions still keep the
                // first 32 distinct ones. The remaining input is ignored once the cap is reached.
                _setInternetServicesUsed = new HashSet<short>();
                foreach (short id in value)
                {
                    if (MaxTestResultsServices <= _setInternetServicesUsed.Count)
                    {
                        break;
                    }

                    _setInternetServicesUsed.Add(id);
                }
            }
        }
    }

    /// <summary>
    /// Bit 0 of BgpFlags; IsBgpRISLive tests bit 1. Example: BgpFlags 3 makes both true.
    /// </summary>
    public bool IsBgpIPv6 => (BgpFlags & 1) > 0;
    public bool IsBgpRISLive => (BgpFlags & 2) > 0;

    [IgnoreDataMember]
    public JsonObject JsonData
    {
        get => _jsonData;

        // Clearing the cached string forces the next JsonDataString read to re-serialize this
        // object, so the two never disagree.
        set
        {
            _jsonData = value;
            _jsonDataString = null;
        }
    }

    [CPMember(ByteKeyJsonData, JsonKey = JsonKeyJsonData)]
    [DataMember]
    public string JsonDataString
    {
        get
        {
            // Lazily serializes _jsonData once and reuses the text until JsonData or
            // JsonDataString is assigned again.
            if (_jsonDataString is null && _jsonData is not null)
                _jsonDataString = _jsonData.ToString();
            return _jsonDataString;
        }

        set
        {
            if (value is not null)
            {
                _jsonDataString = value;
                // A parse failure clears both the object and the text and logs the exception
                // instead of throwing. A malformed payload therefore deserializes as no JSON data
                // rather than failing the whole record.
                try
                {
                    _jsonData = new JsonObject();
                    _jsonData.Parse(value);
                }
                catch (Exception ex)
                {
                    _jsonData       = null;
                    _jsonDataString = null;
                    LoggerSingleton.Log?.Exception(ex);
                }
            }
            else
            {
                _jsonData       = null;
                _jsonDataString = null;
            }
        }
    }

    /// <summary>
    /// Built from the location id, the merging variant of the secondary id and ReportWindowTime.
    /// SyntheticLocationIdSecondaryForMerging keeps only BGP bit 0, so results differing only in
    /// bit 1 share a key. Example: BgpFlags 3 contributes 1.
    /// </summary>
    public virtual string KeyString => GetKey(_syntheticLocationId, SyntheticLocationIdSecondaryForMerging, _reportWindowTime);

    [DataMember]
    public List<GlobalVariableData> ListGlobalVariables
    {
        get => _listGlobalVariables;
        set
        {
            // Protection if something, somewhere in the test run added to many global variables...
            if (value?.Count > MaxGlobalVariables)
                value.RemoveRange(MaxGlobalVariables, value.Count - MaxGlobalVariables);
            _listGlobalVariables = value;
        }
    }

    /// <summary>
    /// Serialized through CPMember only, not DataMember. The getter builds a new list of contract
    /// wrappers on each read, so adding to the returned list does not change _listGlobalVariables.
    /// </summary>
    [CPMember(ByteKeyGlobalVariables, JsonKey = JsonKeyGlobalVariables, Max = MaxGlobalVariables)]
    public List<GlobalVariableDataContract> ListGlobalVariablesLightweight
    {
        get => _listGlobalVariables?.Select(gv => new GlobalVariableDataContract(gv)).ToList();
        set
        {
            // Protection if something, somewhere in the test run added to many global variables...
            if (value?.Count > MaxGlobalVariables)
                value.RemoveRange(MaxGlobalVariables, value.Count - MaxGlobalVariables);
            // Unwraps each contract back to its Data object after the same in-place trim to 32
            // entries; a null value clears the list.
            _listGlobalVariables = value?.Select(gv => gv.Data).ToList();
        }
    }

    [CPMember(ByteKeyStackMapServices, JsonKey = JsonKeyStackMapServices, Max = MaxTestResultsServices)]
    [DataMember]
    public int[] StackMapServicesUsed
    {
        // Copies SetStackMapServicesUsed into a new array on each read, or returns null when the
        // set is null.
        get => SetStackMapServicesUsed?.ToArray();
        set
        {
            if (value is null)
                SetStackMapServicesUsed = null;
            else
            {
                // Each int is narrowed to short and widened back on Add. Like
                // InternetServicesUsed, only the first 32 distinct ids are kept and the rest of
                // the input is dropped.
                SetStackMapServicesUsed = new HashSet<int>();
                foreach (int i in value)
                {
                    short id = (short) i; // NOSONAR - fix short/int casting warning
                    if (MaxTestResultsServices <= SetStackMapServicesUsed.Count)
                    {
                        break;
                    }

                    SetStackMapServicesUsed.Add(id);
                }
            }
        }
    }

    [CPMember(ByteKeyMonitorVersion, JsonKey = JsonKeyMonitorVersion, Max = MaxMonitorVersionSize)]
    [DataMember]
    public string MonitorVersion
    {
        get => _monitorVersion;
        // Capped at 32 characters through SetMember with its randomize key.
        set => ConfigParameter.SetMember(ref _monitorVersion, value, MaxMonitorVersionSize, RandomizeMonitorVersionKey);
    }

    [CPMember(ByteKeyNodeProcessingTimeMSec, JsonKey = JsonKeyNodeProcessingTimeMSec)]
    [DataMember]
    public int NodeProcessingTimeMSec { get; set; }

    [CPMember(ByteKeyNoSqlProcessingTime, JsonKey = JsonKeyNoSqlProcessingTime)]
    [DataMember]
    public DateTime? NoSqlProcessingTime
    {
        get => _noSqlProcessingTime;
        set
        {
            _noSqlProcessingTime = value;
            // Assigning a non-null time raises Version to at least 17 and never lowers it; null
            // leaves Version unchanged. A later direct Version assignment can still overwrite
            // this.
            if (_noSqlProcessingTime.HasValue && Version < 17) // NOSONAR - magic number - Version 17 is when this started
                Version = 17; // NOSONAR - magic number - Version 17 is when this started
        }
    }

    [CPMember(ByteKeyReportWindowTime, JsonKey = JsonKeyReportWindowTime, IsRequired = true)]
    [DataMember]
    public DateTime ReportWindowTime
    {
        get => _reportWindowTime;
        set => _reportWindowTime = value;
    }

    public DateTime ReportWindowTime5Minute
    {
        get
        {
            // Floors ReportWindowTime to a 5-minute boundary only when the minute is not already a
            // multiple of 5. Seconds are dropped only in that case: 10:07:42 becomes 10:05:00, but
            // 10:05:42 is returned unchanged.
            DateTime dtReturn = _reportWindowTime;
            int      remainder = dtReturn.Minute % 5;
            if (0 != remainder)
                dtReturn = dtReturn.Date.AddHours(dtReturn.Hour).AddMinutes(dtReturn.Minute - remainder);
            return dtReturn;
        }
    }

    [CPMember(ByteKeyRealTimeProcessingTime, JsonKey = JsonKeyRealTimeProcessingTime)]
    [DataMember]
    public DateTime? RealTimeProcessingTime { get; set; }

    /// <summary>
    /// Backing store for StackMapServicesUsed, which fills it with at most 32 distinct ids.
    /// </summary>
    public HashSet<int> SetStackMapServicesUsed { get; set; }

    // Intentionally not serialized
    public HashSet<short> SetInternetServicesUsed { get => _setInternetServicesUsed; internal set => _setInternetServicesUsed = value; }

    [CPMember(ByteKeySslCertificateValidTo, JsonKey = JsonKeySslCertificateValidTo)]
    [DataMember]
    public DateTime SslCertificateValidTo { get; set; }

    [CPMember(ByteKeySslCertificateIssuer, JsonKey = JsonKeySslCertificateIssuer, Max = ErrorMessageMaxSize)]
    [DataMember]
    public string SslCertificateIssuer
    {
        get => _sslCertificateIssuer;
        set => ConfigParameter.SetMember(ref _sslCertificateIssuer, value, ErrorMessageMaxSize, RandomizeSslCertificateIssuerKey);
    }

    /// <summary>
    /// TypeOverride int and Min = 1 are handed to the CPMember serializer for this short-typed id;
    /// the setter itself does not check the range.
    /// </summary>
    [CPMember(ByteKeySyntheticLocationId, JsonKey = JsonKeySyntheticLocationId, IsRequired = true, Min = 1, TypeOverride = typeof(int))]
    [DataMember]
    public virtual short SyntheticLocationId
    {
        get => _syntheticLocationId;
        set => _syntheticLocationId = value;
    }

    // On the synthetic node, there is only one value, whether BGP flags OR SyntheticLocationDestinationId
    public virtual int SyntheticLocationIdSecondary
    {
        // Reads whichever of the destination id and the BGP flags is larger; the setter below
        // leaves at most one of them non-zero.
        get => Math.Max(SyntheticLocationDestinationId, BgpFlags);
        set
        {
            // Both targets are reset first, so a zero or negative value leaves both at 0. A
            // positive value goes to BgpFlags, clamped to 3, on SyntheticNodeBgpTestResultsData,
            // or to SyntheticLocationDestinationId otherwise. Example: 5 gives BgpFlags 3 on a BGP
            // result, or destination id 5 on any other result.
            BgpFlags                   = 0;
            SyntheticLocationDestinationId = 0;
            int securitySetting = value;
            if (0 < securitySetting)
                if (this is MivoRia.Hawk.Common.BackEndDataObjects.Bgp.SyntheticNodeBgpTestResultsData)
                    BgpFlags = (byte) Math.Min(securitySetting, 0b0011);
                else
                    SyntheticLocationDestinationId = securitySetting;
        }
    }

    // On the server, if SyntheticLocationId changed (i.e. while merging), the KeyString changes which is wrong, because it creates a second record
    // instead of using the combined one
    public virtual int SyntheticLocationIdSecondaryForMerging => Math.Max(SyntheticLocationDestinationId, (BgpFlags & 0b0001));


    /// <summary>
    /// Also written by the SyntheticLocationIdSecondary setter and read by KeyString through the
    /// merging variant.
    /// </summary>
    [CPMember(ByteKeySyntheticLocationDestinationId, JsonKey = JsonKeySyntheticLocationDestinationId)]
    [DataMember]
    public int SyntheticLocationDestinationId { get; set; }

    [CPMember(ByteKeySyntheticMachineName, JsonKey = JsonKeySyntheticMachineName, Max = SyntheticMachineNameMaxSize)]
    [DataMember]
    public string SyntheticMachineName
    {
        get => _syntheticMachineName;
        // Passes the 64-character cap plus the append-result-if-too-long option to SetMember,
        // unlike the other string setters, which pass no option.
        set => ConfigParameter.SetMember(ref _syntheticMachineName, value, SyntheticMachineNameMaxSize, RandomizeSyntheticMachineNameKey, ConfigParameter.SetMemberOptions.CONFIG_PARAMETER_SET_MEMBER_APPEND_RESULT_IF_CONTENT_TOO_LONG);
    }

    [CPMember(ByteKeyTracingId, JsonKey = JsonKeyTracingId, Max = TracingIdMaxSize)]
    [DataMember]
    public string TracingId
    {
        get => _tracingId;
        // Capped at 255 characters through SetMember with its randomize key.
        set => ConfigParameter.SetMember(ref _tracingId, value, TracingIdMaxSize, RandomizeTracingIdKey);
    }

    [CPMember(ByteKeyWifiData, JsonKey = JsonKeyWifiData)]
    [DataMember]
    public WifiData Wifi
    {
        get => _wifiData;
        set => _wifiData = value;
    }
    #endregion
    #region Interface Implementation
    /// <summary>
    /// Runs _actualRuntime through the inherited last-step correction helper.
    /// </summary>
    public virtual DateTime ActualRuntimeLastStep => GetLastStepActualRuntimeCorrection(_actualRuntime);

    // Same as 'Destination' for HTTP Tests - overridden only by DNS
    public virtual IPAddress Address => null;

    /// <summary>
    ///     Can we print the destination IP address/URL in Debug Report when errored ?
    /// </summary>
    /// <returns>The address/URL of the destination if possible, null otherwise</returns>
    public virtual IPAddress AddressForDebugOnError => Address;

    // A '?' in the method definition will be helpful in the long run...
    public virtual long? ByteLengthContent => ByteLengthPage;

    /// <summary>
    /// The byte-length members form a fallback chain: each Transaction or Total form defaults to
    /// its plain counterpart, which ends at ByteLengthPage (null here). A subclass that overrides
    /// ByteLengthPage alone therefore changes every member that chains to it.
    /// </summary>
    public virtual long? ByteLengthContentTransaction => ByteLengthContent;

    public virtual long? ByteLengthPage => null;

    public virtual long? ByteLengthPageTransaction => ByteLengthPage;

    /// <summary>
    /// The WithoutLoadCheck forms are non-nullable and default to 0 instead of null.
    /// </summary>
    public virtual long ByteLengthPageWithoutLoadCheck => 0;

    public virtual long ByteLengthPageTransactionWithoutLoadCheck => ByteLengthPageWithoutLoadCheck;

    // Deprecated
    public virtual long? ByteLengthPageResponseContent => ByteLengthPage;

    public virtual long? ByteLengthPageResponseContentTransaction => ByteLengthPageResponseContent;

    public virtual long ByteLengthPageResponseContentWithoutLoadCheck => ByteLengthPageWithoutLoadCheck;

    public virtual long ByteLengthPageResponseContentTransactionWithoutLoadCheck => ByteLengthPageResponseContentWithoutLoadCheck;


    /// <summary>
    /// Header lengths default to 0, not null, unlike the page and content lengths.
    /// </summary>
    public virtual int? ByteLengthPageResponseHeaders => 0;

    public virtual int? ByteLengthPageResponseHeadersTransaction => ByteLengthPageResponseHeaders;

    public virtual int ByteLengthPageResponseHeadersWithoutLoadCheck => 0;

    public virtual int ByteLengthPageResponseHeadersTransactionWithoutLoadCheck => ByteLengthPageResponseHeadersWithoutLoadCheck;

    public virtual int? ByteLengthSend => null;

    public virtual int? ByteLengthSendTransaction => ByteLengthSend;

    public virtual long? ByteLengthTotalContent => ByteLengthContent;

    public virtual long? ByteLengthTotalContentTransaction => ByteLengthTotalContent;

    public virtual long? ByteLengthTotalPage => ByteLengthPage;

    public virtual long? ByteLengthTotalPageTransaction => ByteLengthTotalPage;

    /// <summary>
    /// ErrorCode, HasError, Host, Name, Clone and GetErrorType must be supplied by every concrete
    /// subclass. GetErrorType maps a numeric error code to its AvailableSyntheticErrorType.
    /// </summary>
    public abstract int ErrorCode { get; }

    public abstract bool HasError { get; }

    public abstract string Host { get; }

    public abstract string Name { get; }

    public abstract object Clone();

    public abstract AvailableSyntheticErrorType GetErrorType(int errorCode);

    #endregion
}
