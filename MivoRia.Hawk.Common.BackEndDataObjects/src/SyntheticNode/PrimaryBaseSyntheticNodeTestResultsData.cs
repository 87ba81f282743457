using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract(39)]
    [DataContract]

    [KnownType(typeof(BaseSyntheticNodeTestResultsData))]
    [KnownType(typeof(DebugOnErrorBaseSyntheticNodeTestResultsData))]
    [KnownType(typeof(SyntheticNodeDnsTraceTestResultsData))]
    [KnownType(typeof(SyntheticNodePingTestResultsData))]
    [KnownType(typeof(SyntheticNodeTraceRouteTestResultsData))]
    [KnownType(typeof(SyntheticNodeWifiTestResultsData))]

    [ProtoBuf.ProtoInclude(79, typeof(SyntheticNodePingTestResultsData))]
    [ProtoBuf.ProtoInclude(80, typeof(SyntheticNodeTraceRouteTestResultsData))]
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData,
    IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>,
    IIsSsl, IKey, IMonitorContent, IRandomize, ITestResultsData, IWifiData, ITestResultsGlobalVariableData, ICloneable
    {
        #region Constants

        /// <summary>
        /// The binary format version written by this class; the NoSqlProcessingTime setter depends
        /// on 17 being the version that carries that field.
        /// </summary>
        public const byte CurrentVersionValue = 17;
        public const byte MinVersionForTracing = 15; // V15.0.4.0: We will no longer populate Tracing Id before V15.1.3.0

        public const byte MaxVersionToPopulateTracingId = 16;
        public const string ClassName = "PrimaryBaseSyntheticNodeTestResultsData";

        public const string RandomizeVersionKey = "PrimaryBaseSyntheticNodeTestResultsData.Version";

        public const string RandomizeActualRunTimeKey = "PrimaryBaseSyntheticNodeTestResultsData.ActualRunTime";
        public const string RandomizeBgpFlagsKey = "PrimaryBaseSyntheticNodeTestResultsData.BgpFlags";


        public const string RandomizeCaptureDataFlagsKey = "PrimaryBaseSyntheticNodeTestResultsData.CaptureDataFlags";
        public const string RandomizeCountGlobalVariablesKey = "PrimaryBaseSyntheticNodeTestResultsData.CountGlobalVariables";
        public const string RandomizeCountTriggeredAlertGroupItemsKey = "PrimaryBaseSyntheticNodeTestResultsData.CountTriggeredAlertGroupItems";
        public const string RandomizeErrorMessageKey = "PrimaryBaseSyntheticNodeTestResultsData.ErrorMessage";
        public const string RandomizeExpectedRunTimeOffsetFromActualKey = "PrimaryBaseSyntheticNodeTestResultsData.ExpectedRunTimeOffsetFromActual";
        public const string RandomizeGroupNumberKey = "PrimaryBaseSyntheticNodeTestResultsData.GroupNumber";
        public const string RandomizeHasErrorMessageKey = "PrimaryBaseSyntheticNodeTestResultsData.HasErrorMessage";

        public const string RandomizeHasInternetServicesKey = "PrimaryBaseSyntheticNodeTestResultsData.HasInternetServices";
        public const string RandomizeHasJsonDataKey = "PrimaryBaseSyntheticNodeTestResultsData.HasJsonData";
        public const string RandomizeHasRealTimeProcessingTimeKey = "PrimaryBaseSyntheticNodeTestResultsData.HasRealTimeProcessingTime";
        public const string RandomizeHasSslCertificateValidToKey = "PrimaryBaseSyntheticNodeTestResultsData.HasSslCertificateValidTo";
        public const string RandomizeHasStackMapServicesKey = "PrimaryBaseSyntheticNodeTestResultsData.HasStackMapServices";


        public const string RandomizeHasSyntheticLocationDestinationIdKey = "PrimaryBaseSyntheticNodeTestResultsData.HasSyntheticLocationDestinationId";

        public const string RandomizeHasTracingIdKey = "PrimaryBaseSyntheticNodeTestResultsData.HasTracingId";
        public const string RandomizeHasWifiKey = "PrimaryBaseSyntheticNodeTestResultsData.HasWifi";
        public const string RandomizeInternetServicesCountKey = "PrimaryBaseSyntheticNodeTestResultsData.InternetServicesCount";
        public const string RandomizeInternetServicesIdKey = "PrimaryBaseSyntheticNodeTestResultsData.InternetServicesId";
        public const string RandomizeJsonDataCountKey = "PrimaryBaseSyntheticNodeTestResultsData.JsonDataCount";
        public const string RandomizeJsonDataKeyKey = "PrimaryBaseSyntheticNodeTestResultsData.JsonDataKey";
        public const string RandomizeJsonDataValueKey = "PrimaryBaseSyntheticNodeTestResultsData.JsonDataValue";
        public const string RandomizeStackMapServicesCountKey = "PrimaryBaseSyntheticNodeTestResultsData.StackMapServicesCount";

        public const string RandomizeMonitorVersionKey = "PrimaryBaseSyntheticNodeTestResultsData.MonitorVersion";
        public const string RandomizeNodeProcessingTimeMSecKey = "PrimaryBaseSyntheticNodeTestResultsData.NodeProcessingTimeMSec";
        public const string RandomizeNoSqlProcessingTimeKey = "PrimaryBaseSyntheticNodeTestResultsData.NoSqlProcessingTime";
        public const string RandomizeReportWindowTimeKey = "PrimaryBaseSyntheticNodeTestResultsData.ReportWindowTime";
        public const string RandomizeRealTimeProcessingTimeKey = "PrimaryBaseSyntheticNodeTestResultsData.RealTimeProcessingTime";
        public const string RandomizeSslCertificateIssuerKey = "PrimaryBaseSyntheticNodeTestResultsData.SslCertificateIssuer";
        public const string RandomizeSslCertificateValidToKey = "PrimaryBaseSyntheticNodeTestResultsData.SslCertificateValidTo";

        public const string RandomizeSyntheticLocationDestinationIdKey = "PrimaryBaseSyntheticNodeTestResultsData.SyntheticLocationDestinationId";

        public const string RandomizeSyntheticLocationIdKey = "PrimaryBaseSyntheticNodeTestResultsData.SyntheticLocationId";
        public const string RandomizeSyntheticMachineNameKey = "PrimaryBaseSyntheticNodeTestResultsData.SyntheticMachineName";
        public const string RandomizeTotalTimeMSecKey = "PrimaryBaseSyntheticNodeTestResultsData.TotalTimeMSec";
        public const string RandomizeTracingIdKey = "PrimaryBaseSyntheticNodeTestResultsData.TracingId";
        public const byte MaxGlobalVariables = 32;


        /// <summary>
        /// Maximum allowed string lengths for strings in this object. The String Maximum Size assumes that a double
        /// byte character takes up two bytes of memory.
        /// </summary>
        public const int SyntheticMachineNameMaxSize = 64;
        public const int TracingIdMaxSize = 255;

        public const int MaxTestResultsServices = 32;
        // Keys used when serializing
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
        private const int ErrorMessageMaxSize = 255;
        private const int MaxMonitorVersionSize = 32;


        /// <summary>
        /// These byte keys identify fields in the binary format and must not be renumbered or
        /// reused once data has been written with them.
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
        #endregion Constants

        #region Vars

        private byte? _groupNumber = null;
        private DateTime _actualRuntime = DateTime.MinValue;
        private DateTime _reportWindowTime = DateTime.MinValue;
        private DateTime? _expectedRuntime = null;
        private DateTime? _noSqlProcessingTime = null;
        private Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData> _dictionaryTriggeredAlertGroupItems = null;
        private HashSet<short> _setInternetServicesUsed = null;
        private int _totalTimeMSec;
        private JsonObject _jsonData = null;
        private List<GlobalVariableData> _listGlobalVariables = null;
        private short _syntheticLocationId = 0;
        private string _syntheticMachineName = null;
        private string _monitorVersion = null;
        private string _errorMessage = null;
        private string _sslCertificateIssuer = null;
        private string _tracingId = null;
        private WifiData _wifiData = null;
        private bool? _isInsightOK = null;
        private string _jsonDataString = null;
        private SyntheticNodeMonitorRawData _monitorRawData = null; // For optimization
        private Dictionary<string, GlobalVariableData> _dictionaryGlobalVariables = null;
        #endregion Vars

        #region Properties
        /// <summary>
        /// Required on every serialized result, like ReportWindowTime and SyntheticLocationId.
        /// </summary>
        [CPMember(ByteKeyActualRuntime, JsonKey = JsonKeyActualRuntime, IsRequired = true)]
        [DataMember]
        public virtual DateTime ActualRuntime { get { return _actualRuntime; } set { _actualRuntime = value; } }

        public DateTime Actual5MinuteReportTime
        {
            get
            {
                // Uses ExpectedRuntime when it is set and not the default DateTime, otherwise the
                // later of ReportWindowTime and ActualRuntime, then rounds down to the 5 minute
                // boundary. Example: 10:47:33 becomes 10:45:00; seconds and smaller parts are
                // dropped because only date, hour and minute are rebuilt.
                var dateTime = _expectedRuntime != null && !_expectedRuntime.Equals(default(DateTime)) ? _expectedRuntime.Value : DateTimeUtility.Max(_reportWindowTime, _actualRuntime);
                var minute = dateTime.Minute;
                // Rebuilding from Date plus hours plus minutes drops the seconds and sub-second
                // ticks as well as the minute remainder, so 10:45:59 also becomes 10:45:00.
                dateTime = dateTime.Date.AddHours(dateTime.Hour).AddMinutes(minute - (minute % 5));
                return dateTime;
            }
        }

        public DateTime Actual1HourReportTime
        {
            get
            {
                // Same source time as Actual5MinuteReportTime, but truncated to the start of the
                // hour. Example: 10:47:33 becomes 10:00:00.
                var dateTime = _expectedRuntime != null && !_expectedRuntime.Equals(default(DateTime)) ? _expectedRuntime.Value : DateTimeUtility.Max(_reportWindowTime, _actualRuntime);
                dateTime = dateTime.Date.AddHours(dateTime.Hour);
                return dateTime;
            }
        }

        public byte BgpFlags { get; set; }

        [CPMember(ByteKeyCaptureDataFlags, JsonKey = JsonKeyCaptureDataFlags)]
        [DataMember]
        public AvailableSyntheticNodeCaptureDataFlags CaptureDataFlags { get; set; }

        public byte CountGlobalVariables
        { get { return (byte) (_listGlobalVariables == null ? 0 : _listGlobalVariables.Count); } }
        
        public int CountTriggeredAlertGroupItems
        { get { return _dictionaryTriggeredAlertGroupItems == null ? 0 : _dictionaryTriggeredAlertGroupItems.Count; } }

        /// <summary>
        /// Serialized with at most 255 entries, writing each value by its AlertGroupItemId.
        /// </summary>
        [CPMember(ByteKeyTriggerAlertGroupItems, JsonKey = JsonKeyTriggerAlertGroupItems, Max = 255, SerializeDictionaryValues = "AlertGroupItemId")]
        [DataMember]
        public Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData> DictionaryTriggeredAlertGroupItems
        {
            get { return _dictionaryTriggeredAlertGroupItems; }
            set { _dictionaryTriggeredAlertGroupItems = value; }
        }

        [CPMember(ByteKeyErrorMessage, JsonKey = JsonKeyErrorMessage, Max = ErrorMessageMaxSize)]
        [DataMember]
        public string ErrorMessage
        {
            get { return _errorMessage; }
            // Stored through ConfigParameter.SetMember with the 255 character limit and the
            // matching randomize key, as for the other bounded strings.
            set { ConfigParameter.SetMember(ref _errorMessage, value, ErrorMessageMaxSize, RandomizeErrorMessageKey); }
        }

        [CPMember(ByteKeyExpectedRuntime, JsonKey = JsonKeyExpectedRuntime)]
        [DataMember]
        public DateTime? ExpectedRuntime { get { return _expectedRuntime; } set { _expectedRuntime = value; } }


        public virtual int? ExpirationTimeInDays
        {
            // Days from ActualRuntime to the certificate expiry, passed through the truncation
            // helper.
            get { return GetExpirationTimeInDaysTruncated(GetExpirationTimeInDays(ActualRuntime, SslCertificateValidTo)); }
        }
        
        [CPMember(ByteKeyGroupNumber, JsonKey = JsonKeyGroupNumber)]
        [DataMember]
        public byte? GroupNumber
        {
            get { return _groupNumber; }
            set {
             
                _groupNumber = value;
            }
        }
        


        public bool HasTriggeredAlertGroupItems
        {
            // Null and empty dictionaries both count as having no triggered items.
            get { return _dictionaryTriggeredAlertGroupItems != null && 0 < _dictionaryTriggeredAlertGroupItems.Count; }
        }

        public bool HasTriggeredAlertPageFailure
        {
            get
            {
                var ret = false;
                if (HasTriggeredAlertGroupItems)
                {
                    // Stops at the first item whose alert type is PageFailure.
                    foreach (var kvp in _dictionaryTriggeredAlertGroupItems)
                    {
                        if (kvp.Value.AlertTypeId == (int)AvailableAlertType.PageFailure)
                        {
                            ret = true;
                            break;
                        }
                    }
                }

                return ret;
            }
        }

        [CPMember(ByteKeyInternetServices, JsonKey = JsonKeyInternetServices)]
        [DataMember]
        public short[] InternetServicesUsed
        {
            get
            {
                var ret = _setInternetServicesUsed;
                if (null == ret)
                {
                    return null;
                }
                // A copy is returned, so changes to the array do not reach the stored set.
                return ret.ToArray();
            }
            set
            {
                if (null == value)
                {
                    _setInternetServicesUsed = null;
                    return;
                }
                _setInternetServicesUsed = new HashSet<short>();
                foreach (var item in value)
                {
                    // At most MaxTestResultsServices (32) distinct ids are kept; duplicates are
                    // collapsed by the set and the rest of the input past the limit is ignored.
                    // Order of the returned array follows HashSet enumeration, not the input
                    // order.
                    if (_setInternetServicesUsed.Count >= MaxTestResultsServices)
                        break;
                    _setInternetServicesUsed.Add(item);
                }
            }
        }
  
        /// <summary>
        /// Bit 0 of BgpFlags marks IPv6 and bit 1 marks RIS live; other bits are not read.
        /// </summary>
        public bool IsBgpIPv6 { get { return (BgpFlags & 1) > 0; } }
        public bool IsBgpRISLive { get { return (BgpFlags & 2) > 0; } }

        /// <summary>
        /// JSON data, in string format. Property is not serialized as a member.
        /// </summary>
        [IgnoreDataMember]
        public JsonObject JsonData
        {
            get { return _jsonData; }
            set { _jsonData = value; _jsonDataString = null; }
        }

        [CPMember(ByteKeyJsonData, JsonKey = JsonKeyJsonData)]
        [DataMember]
        public string JsonDataString
        {
            get
            {
                // The string form is built lazily from JsonData and cached; the JsonData setter
                // clears the cache so the two never disagree.
                if ((null == _jsonDataString) && (null != _jsonData))
                {
                    _jsonDataString = _jsonData.ToString();
                }
                return (_jsonDataString);
            }
            set
            {
                if (null != value)
                {
                    _jsonDataString = value;
                    try
                    {
                        // A fresh object is parsed from the input; on any parse failure both forms
                        // are reset to null and the exception is only logged, so invalid JSON is
                        // dropped rather than thrown to the caller.
                        _jsonData = new JsonObject();
                        _jsonData.Parse(value, default(JsonObject.StringType), false);
                    }
                    catch (Exception e)
                    {
                        _jsonData = null;
                        _jsonDataString = null;
                        ILogger logger = MivoRia.Common.Core.Log.LoggerSingleton.Log;
                        if (logger != null)
                        {
                            logger.Exception(e);
                        }
                    }
                }
                else
                {
                    // Make sure, for the sake of consistency in generating JsonDataString, that JsonData and
                    // JsonDataString are both null.
                    _jsonData = null;
                    // Both forms are nulled together so that a later get of JsonDataString cannot
                    // rebuild a string from a stale JsonData.
                    _jsonDataString = null;
                }
            }
        }

        /// <summary>
        /// Key, as a string.
        /// </summary>
        public virtual String KeyString
        {
            // The key combines the primary location id, the merge form of the secondary id and the
            // report window time, so two results with the same three values collide as one key.
            get { return GetKey(_syntheticLocationId,SyntheticLocationIdSecondaryForMerging, _reportWindowTime); }
        }

        /// <summary>
        /// Gets or sets the list of global variables, as objects.
        /// </summary>
        [DataMember]
        public List<GlobalVariableData> ListGlobalVariables { get { return _listGlobalVariables; }
            set {
                
               
                  
                if (value !=null && value.Count > MaxGlobalVariables)
                {
                    // The caller's list is trimmed in place to MaxGlobalVariables (32) and then
                    // stored by reference, so the caller sees the shortened list and later changes
                    // to it reach this object.
                    value.RemoveRange(MaxGlobalVariables, value.Count - MaxGlobalVariables);
                };
                _listGlobalVariables = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of global variables, as lightweight data contract objects for
        /// serialization.
        /// </summary>
        [CPMember(ByteKeyGlobalVariables, JsonKey = JsonKeyGlobalVariables, Max = MaxGlobalVariables)]
        public List<DataContract.SyntheticNode.GlobalVariableDataContract> ListGlobalVariablesLightweight
        {
            get
            {
                // Builds a new lightweight wrapper list on each get; changes to that list are not
                // written back.
                return  _listGlobalVariables?.Select(gv => new Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode.GlobalVariableDataContract(gv)).ToList();
            }
        
                set

            {
              
                  
                // As with ListGlobalVariables, the incoming list is trimmed in place to 32 entries
                // before its wrapped data objects are copied out.
                if (value !=null && value.Count > MaxGlobalVariables)
                {
                    value.RemoveRange(MaxGlobalVariables, value.Count - MaxGlobalVariables);
                };
                _listGlobalVariables = value!=null ? value.Select(gv => gv.Data).ToList() : null;
                }
        }

        [CPMember(ByteKeyStackMapServices, JsonKey = JsonKeyStackMapServices, Max = MaxTestResultsServices)]
        [DataMember]
        public int[] StackMapServicesUsed
        {
            get
            {
                var ret = SetStackMapServicesUsed;
                if (null == ret)
                {
                    return null;
                }
                return ret.ToArray();
                
            }
            set
            {
                if (null == value)
                {
                    SetStackMapServicesUsed = null;
                    return;
                }
                SetStackMapServicesUsed = new HashSet<int>();
              
                foreach (var item in value)
                {
                    // Each value is narrowed to short before being stored in the int set, so
                    // values outside the short range wrap; at most 32 distinct values are kept.
                    short itemValue = (short)item;
                    if (SetStackMapServicesUsed.Count >= MaxTestResultsServices)
                        break;
                    SetStackMapServicesUsed.Add(itemValue);
                }
            }
        }

        [CPMember(ByteKeyMonitorVersion, JsonKey = JsonKeyMonitorVersion, Max = MaxMonitorVersionSize)]
        [DataMember]
        public string MonitorVersion
        {
            get { return _monitorVersion; }
            set { ConfigParameter.SetMember(ref _monitorVersion, value, MaxMonitorVersionSize, RandomizeMonitorVersionKey); }
        }

        [CPMember(ByteKeyNodeProcessingTimeMSec, JsonKey = JsonKeyNodeProcessingTimeMSec)]
        [DataMember]
        public int NodeProcessingTimeMSec { get; set; }

        [CPMember(ByteKeyNoSqlProcessingTime, JsonKey = JsonKeyNoSqlProcessingTime)]
        [DataMember]
        public DateTime? NoSqlProcessingTime
        {
            get { return _noSqlProcessingTime; }
            set
            {
                _noSqlProcessingTime = value;
                // If no sql processing time is populated, force a minimum version
                if (_noSqlProcessingTime.HasValue)
                {
                    // Setting a NoSqlProcessingTime raises Version to at least 17 so the
                    // serializer includes the field; it never lowers Version, and setting null
                    // leaves Version unchanged.
                    if (Version < 17)
                    {
                        Version = 17;
                    }
                }
            }
        }


        [CPMember(ByteKeyReportWindowTime, JsonKey = JsonKeyReportWindowTime, IsRequired = true)]
        [DataMember]
        public DateTime ReportWindowTime { get { return _reportWindowTime; } set { _reportWindowTime = value; } }

        /// <summary>
        /// This calculates the 5 minute boundary at or before the report window time.
        /// </summary>
        public DateTime ReportWindowTime5Minute
        {
            get
            {
                // Unlike Actual5MinuteReportTime, the time is only rebuilt when the minute is off
                // the boundary, so a value such as 10:45:30 keeps its seconds while 10:47:30
                // becomes 10:45:00.
                var dateTime = _reportWindowTime;
                var minute = dateTime.Minute;
                var remainder = minute % 5;
                if (remainder != 0)
                {
                    dateTime = dateTime.Date.AddHours(dateTime.Hour).AddMinutes(minute - remainder);
                }
                return dateTime;
            }
        }

        [CPMember(ByteKeyRealTimeProcessingTime, JsonKey = JsonKeyRealTimeProcessingTime)]
        [DataMember]
        public DateTime? RealTimeProcessingTime { get; set; }

        public HashSet<int> SetStackMapServicesUsed { get; set; }
        public HashSet<short> SetInternetServicesUsed
        {
            get { return _setInternetServicesUsed;}
            internal set { _setInternetServicesUsed=value; }
        }

        [CPMember(ByteKeySslCertificateValidTo, JsonKey = JsonKeySslCertificateValidTo)]
        [DataMember]
        public DateTime SslCertificateValidTo { get; set; }

        [CPMember(ByteKeySslCertificateIssuer, JsonKey = JsonKeySslCertificateIssuer, Max = 255)]
        [DataMember]
        public string SslCertificateIssuer
        {
            get { return _sslCertificateIssuer; }
            set { ConfigParameter.SetMember(ref _sslCertificateIssuer, value, 255, RandomizeSslCertificateIssuerKey); }
        }

        /// <summary>
        /// Serialized as int with a minimum of 1, so a location id of 0 is not valid on the wire.
        /// </summary>
        [CPMember(ByteKeySyntheticLocationId, JsonKey = JsonKeySyntheticLocationId, IsRequired = true, TypeOverride = typeof(int), Min=1)]
        [DataMember]
        public virtual short SyntheticLocationId { get { return _syntheticLocationId; } set { _syntheticLocationId = value; } }

        /// <summary>
        /// Gets or sets the second key (BGP or Data Center)
        /// This has been implemented to set/get the right member (BGP vs Data Center) in the right order
        /// This means that SQL must restore the data int this order
        /// The implementation of BGP trace route had to be generic but tracePath data is organized by datacenter
        /// </summary>
        public virtual int SyntheticLocationIdSecondary
        {
            get {
                // BgpFlags holds at most 3 when set through the setter below, so for BGP results
                // the secondary key is 1 to 3, while other results use the destination id. Both
                // members are cleared by the setter, so only one of them is normally non-zero.
                return Math.Max(SyntheticLocationDestinationId, BgpFlags);
            }
            set
            {
               
                // Both members are reset first so that the previous secondary value never
                // survives; zero or negative input leaves both at 0.
                BgpFlags = 0;
                SyntheticLocationDestinationId = 0;
                var val=Math.Max(0, value);
                if (0 < val)
                {
                    // BGP or Data Center
                    if (this is SyntheticNodeBgpTestResultsData)
                        BgpFlags = (byte)Math.Min(val, 3);
                    else
                        SyntheticLocationDestinationId = val;
                }
            }
        }

    
        public virtual int SyntheticLocationIdSecondaryForMerging { get {
            // we need to keep track of whether or not is this is BGP or IPv6; cannot use the same logic as stackmap
            // Why? because this is used to merge all results between IPv6 and IPv4 dockerMonitor yet, when saving the IPv6ness in BGP section
            // we need to differentiate between IPv4 and IPv6 BGP results
             return Math.Max(SyntheticLocationDestinationId, BgpFlags & 1);
            } }

        [CPMember(ByteKeySyntheticLocationDestinationId, JsonKey = JsonKeySyntheticLocationDestinationId)]
        [DataMember]
        public int SyntheticLocationDestinationId { get; set; }

        [CPMember(ByteKeySyntheticMachineName, JsonKey = JsonKeySyntheticMachineName, Max = SyntheticMachineNameMaxSize)]
        [DataMember]
        public string SyntheticMachineName
        {
            get { return _syntheticMachineName; }
            // The machine name is also interned, since many results share the same few names.
            set { ConfigParameter.SetMember(ref _syntheticMachineName, value, SyntheticMachineNameMaxSize, RandomizeSyntheticMachineNameKey, ConfigParameter.SetMemberOptions.Intern); }
        }

        [CPMember(ByteKeyTracingId, JsonKey = JsonKeyTracingId, Max = TracingIdMaxSize)]
        [DataMember]
        public string TracingId
        {
            get { return _tracingId; }
            set { ConfigParameter.SetMember(ref _tracingId, value, TracingIdMaxSize, RandomizeTracingIdKey); }
        }

        [CPMember(ByteKeyWifiData, JsonKey = JsonKeyWifiData)]
        [DataMember]
        public WifiData Wifi { get { return _wifiData; } set { _wifiData = value; } }

        /// <summary>
        /// The last 5 minutes of the day needs to mapped
        /// Made it 120 minutes to align with the synthetic data retention of 180 minutes
        /// </summary>
        public virtual DateTime ActualRuntimeLastStep => GetLastStepActualRuntimeCorrection(_actualRuntime);

        #endregion Properties


        /// <summary>
        /// Size figures default to null or zero here; only derived classes that measure pages
        /// supply real values, and the transaction and content variants fall back to these.
        /// </summary>
        public virtual long? ByteLengthPage { get { return null; } }

        /// <summary>
        /// What is the size of the page and its embedded resources (in bytes) without taking into account a potential load error.
        /// Can be zero for web page test failures?
        /// </summary>
        public virtual long ByteLengthPageWithoutLoadCheck { get { return 0; } }
        /// <summary>
        /// What is the size of the total size of the page and its resources
        ///  (in bytes)
        /// </summary>
        public virtual long? ByteLengthPageTransaction { get { return ByteLengthPage; } }
        /// <summary>
        /// What is the size of the page and its embedded resources (in bytes) without taking into account a potential load error.
        /// Can be zero for web page test failures?
        /// </summary>
        public virtual long ByteLengthPageTransactionWithoutLoadCheck { get { return ByteLengthPageWithoutLoadCheck; } }

        /// <summary>
        /// What is the size of the response (in bytes) without headers and compression
        /// </summary>
        public virtual long? ByteLengthPageResponseContent { get { return ByteLengthPage; } }
        /// <summary>
        /// What is the size of the response (in bytes) without headers and compression for the entire transaction
        /// </summary>
        public virtual long? ByteLengthPageResponseContentTransaction { get { return ByteLengthPageResponseContent; } }

        /// <summary>
        /// What is the size of the response (in bytes) without headers and compression
        /// </summary>
        public virtual long ByteLengthPageResponseContentWithoutLoadCheck { get { return ByteLengthPageWithoutLoadCheck; } }
        /// <summary>
        /// What is the size of the response (in bytes) without headers and compression for the entire transaction
        /// </summary>
        public virtual long ByteLengthPageResponseContentTransactionWithoutLoadCheck {get { return ByteLengthPageResponseContentWithoutLoadCheck; } }

        /// <summary>
        /// What is the size of all the response headers (in bytes).
        /// </summary>
        public virtual int? ByteLengthPageResponseHeaders { get { return 0; } }

        /// <summary>
        /// What is the size of all the response headers (in bytes) for the single page.
        /// </summary>
        public virtual int? ByteLengthPageResponseHeadersTransaction { get { return ByteLengthPageResponseHeaders; } }

        /// <summary>
        /// What is the size of all the response headers (in bytes).(without any load checks)
        /// </summary>
        public virtual int ByteLengthPageResponseHeadersWithoutLoadCheck { get { return 0; } }

        /// <summary>
        /// What is the size of all the response headers (in bytes) for the single page. (without any load checks)
        /// </summary>
        public virtual int ByteLengthPageResponseHeadersTransactionWithoutLoadCheck { get { return ByteLengthPageResponseHeadersWithoutLoadCheck; } }

        /// <summary>
        /// What is the size of the page send payload (in bytes)
        /// </summary>
        public virtual int? ByteLengthSend { get { return null; } }

        /// <summary>
        /// What is the size of the page send payload (in bytes)
        /// </summary>
        public virtual int? ByteLengthSendTransaction { get { return ByteLengthSend; } }

        /// <summary>
        /// What is the size of the page and its embedded resources (in bytes). 
        /// </summary>
        public virtual long? ByteLengthTotalContent { get { return ByteLengthContent; } } 

        /// <summary>
        /// What is the size of all the requests and responses for this page an its resources (in bytes)
        /// </summary>
        public virtual long? ByteLengthTotalContentTransaction { get { return ByteLengthTotalContent; } }

        /// <summary>
        /// What is the size of all the requests and responses for this page an its resources (in bytes). 
        /// </summary>
        public virtual long? ByteLengthTotalPage { get { return ByteLengthPage; } }


        /// <summary>
        /// What is the size of all the requests and responses for this Transaction(in bytes). 
        /// </summary>
        public virtual long? ByteLengthTotalPageTransaction { get { return ByteLengthTotalPage; } }

        #region Content Size
        public virtual long? ByteLengthContent { get { return ByteLengthPage; } }
        public virtual long? ByteLengthContentTransaction { get { return ByteLengthContent; } }
        #endregion Content Size

        public virtual IPAddress Address { get { return null; } }

        public virtual IPAddress AddressForDebugOnError { get {  return Address; }  }

        public abstract int ErrorCode { get; }

        public abstract AvailableSyntheticErrorType GetErrorType(int errorCode);

        public abstract bool HasError { get; }

        public abstract string Host { get; }

        public abstract string Name { get; }

        public abstract Object Clone();
    }
}
