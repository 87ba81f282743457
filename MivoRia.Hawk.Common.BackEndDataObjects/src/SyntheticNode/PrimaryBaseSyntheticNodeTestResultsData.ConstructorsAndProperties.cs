/*
 * Holds the shared state and default behaviour for synthetic-node test results, and offers static
 * helpers that turn trace-route and ping data into alert values. The copy constructor copies
 * scalar fields directly, but rebuilds each mutable collection, such as alert items, global
 * variables, JSON, Wi-Fi data and service sets, so that the copy and the source do not share them.
 * Most metric properties return a neutral default, such as zero, null, false or one. Most
 * "Transaction" variants just forward to the matching single-item property, so a subclass that
 * overrides the single-item value changes both. The static helpers build result keys, hash strings
 * or bytes, compute certificate expiry in days, and select ping values for alert checks from a
 * ping or from trace-route hops.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, ITestResultsData, IBinaryReaderWriter, IJsonReaderWriterDictionary, IMonitorContent, IVersionValidator, IWifiData
    {
        #region Chaining Public Constructors

        /// <summary>
        /// Leaves every field at its default; the synthetic machine name stays unset.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData()
        { }

        /// <summary>
        /// When the flag is true, stamps the result with the machine name exposed by
        /// MachineJobUtility.MachineName; when false, the name stays unset, as with the
        /// parameterless constructor.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData(bool applySyntheticNodeMachineName)
        {
            if (applySyntheticNodeMachineName)
            {
                _syntheticMachineName = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.MachineJobUtility.MachineName;
            }
        }

        /// <summary>
        /// Full copy: triggered alert group items and both service-usage sets are copied too.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom)
            : this(copyFrom, false, true)
        { }

        /// <summary>
        /// The base constructor runs first, so BaseVersionedData state is copied before the fields
        /// below. Scalar values are assigned directly. Collections and nested objects are rebuilt
        /// through their own copy constructors, so later changes to the copy do not reach the
        /// source. When a source collection is absent or empty, the matching field stays null.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, bool skipTriggeredAlertGroupItems, bool copyServices = true)
            : base(copyFrom)
        {
            _totalTimeMSec = copyFrom._totalTimeMSec;

            CaptureDataFlags = copyFrom.CaptureDataFlags;

            SslCertificateValidTo = copyFrom.SslCertificateValidTo;
            _sslCertificateIssuer = copyFrom._sslCertificateIssuer;

            _syntheticLocationId = copyFrom._syntheticLocationId;
            SyntheticLocationIdSecondary = copyFrom.SyntheticLocationIdSecondary;

            _actualRuntime = copyFrom._actualRuntime;
            _expectedRuntime = copyFrom._expectedRuntime;
            NodeProcessingTimeMSec = copyFrom.NodeProcessingTimeMSec;
            _noSqlProcessingTime = copyFrom._noSqlProcessingTime;
            RealTimeProcessingTime = copyFrom.RealTimeProcessingTime;
            _reportWindowTime = copyFrom._reportWindowTime;

            _syntheticMachineName = copyFrom._syntheticMachineName;

            _monitorVersion = copyFrom._monitorVersion;

            _groupNumber = copyFrom._groupNumber;

            _errorMessage = copyFrom._errorMessage;

            // Assigned directly, with no clone, unlike the collections that follow.
            ResultsObject = copyFrom.ResultsObject;

            // Skipping leaves _dictionaryTriggeredAlertGroupItems null. The
            // HasTriggeredAlertGroupItems guard keeps an absent or empty source from creating an
            // empty dictionary.
            if (!skipTriggeredAlertGroupItems && copyFrom.HasTriggeredAlertGroupItems)
            {
                _dictionaryTriggeredAlertGroupItems = new Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData>(copyFrom._dictionaryTriggeredAlertGroupItems.Count);
                foreach (KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> kvp in copyFrom._dictionaryTriggeredAlertGroupItems)
                {
                    // Each item is cloned, so clearing or editing alerts on the copy leaves the
                    // source's items untouched.
                    _dictionaryTriggeredAlertGroupItems.Add(kvp.Key, new SyntheticNodeTriggeredAlertGroupItemData(kvp.Value));
                }
            }

            if (copyFrom._jsonData != null)
            {
                _jsonData = new JsonObject(copyFrom._jsonData);
            }

            // CountGlobalVariables is a byte and also serves as the initial list capacity. A count
            // of 0 leaves _listGlobalVariables null rather than creating an empty list.
            byte countGlobalVariables = copyFrom.CountGlobalVariables;
            if (0 < countGlobalVariables)
            {
                _listGlobalVariables = new List<GlobalVariableData>(countGlobalVariables);

                foreach (GlobalVariableData globalVariableData in copyFrom._listGlobalVariables)
                {
                    _listGlobalVariables.Add(new GlobalVariableData(globalVariableData, false));
                }
            }
            if (copyFrom._wifiData != null)
            {
                _wifiData = new WifiData(copyFrom._wifiData);
            }
            // With copyServices false, both service-usage sets stay null on the copy.
            if (copyServices)
            {
                if (copyFrom._setInternetServicesUsed != null)
                {
                    _setInternetServicesUsed = new HashSet<short>(copyFrom._setInternetServicesUsed);
                }
                if (copyFrom.StackMapServicesUsed != null)
                {
                    SetStackMapServicesUsed = new HashSet<int>(copyFrom.StackMapServicesUsed);
                }
            }
            _tracingId = copyFrom._tracingId;
        }

        #endregion

        #region Public Properties - IIsSsl

        public virtual bool IsSsl
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Public Properties - IKey

        /// <summary>
        /// The IKey key is the same string as KeyString, so equality and dictionary lookups by Key
        /// follow KeyString.
        /// </summary>
        public object Key { get { return KeyString; } }

        #endregion



        #region Public Properties - Access to Interfaces and Super-Class Abstract Properties - Avoid Reflection

        /// <summary>
        /// Null when neither ping data nor a trace-route last hop is available. Otherwise the last
        /// hop's packet-loss percentage is returned, which may itself be null.
        /// </summary>
        public virtual Nullable<float> PingPacketLossPct
        {
            get
            {
                PingData pingData = GetPingOrTraceRouteLastHopData();
                return pingData == null ? (float?)null : (float?)pingData.PacketLossPctNullable;
            }
        }

        /// <summary>
        /// The average is reported only when at least one packet succeeded. For example, with
        /// PacketsSentSuccess = 0 the result is null rather than a zero average. A null pingData is
        /// treated as zero successes, so the dereference on the next line is never reached in that
        /// case.
        /// </summary>
        public virtual Nullable<int> PingRoundTripTimeMSecAvg
        {
            get
            {
                Nullable<int> pingRoundTripTimeMSec = null;
                PingData pingData = GetPingOrTraceRouteLastHopData();
                if (0 < (pingData == null ? 0 : pingData.PacketsSentSuccess))
                {
                    pingRoundTripTimeMSec = pingData.RoundTripTimeMSecAvg;
                }
                return pingRoundTripTimeMSec;
            }
        }

        /// <summary>
        /// By default the Apdex response time is the total test time; subclasses can substitute a
        /// narrower timing.
        /// </summary>
        public virtual int ResponseTimeMSecApdex
        {
            get { return TotalTimeMSec; }
        }

        public virtual Nullable<int> ResponseTimeMSecAuthentication
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Each ...Transaction timing forwards to its single-item counterpart. Overriding only the
        /// base property changes both values, unless a subclass also overrides the Transaction
        /// variant.
        /// </summary>
        public virtual Nullable<int> ResponseTimeMSecAuthenticationTransaction
        {
            get { return ResponseTimeMSecAuthentication; }
        }

        public virtual int ResponseTimeMSecBlocked
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecBlockedTransaction
        {
            get { return ResponseTimeMSecBlocked; }
        }

        public virtual int ResponseTimeMSecConnect
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecConnectTransaction
        {
            get
            {
                return ResponseTimeMSecConnect;
            }
        }

        public virtual int ResponseTimeMSecDns
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecDnsTransaction
        {
            get { return ResponseTimeMSecDns; }
        }

        public virtual int ResponseTimeMSecFirstByte
        {
            get { return 0; }
        }

        public virtual int ResponseTimeMSecFirstByteTransaction
        {
            get { return ResponseTimeMSecFirstByte; }
        }

        public virtual int ResponseTimeMSecLoad
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecLoadTransaction
        {
            get
            {
                return ResponseTimeMSecLoad;
            }
        }

        public virtual int ResponseTimeMSecPageElementsLoad
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecPageElementsLoadTransaction
        {
            get { return ResponseTimeMSecPageElementsLoad; }
        }

        public virtual int ResponseTimeMSecReceive
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecReceiveTransaction
        {
            get { return ResponseTimeMSecReceive; }
        }

        public virtual int ResponseTimeMSecRedirect
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecRedirectTransaction
        {
            get { return ResponseTimeMSecRedirect; }
        }

        public virtual int ResponseTimeMSecSend
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecSendTransaction
        {
            get { return ResponseTimeMSecSend; }
        }

        public virtual int ResponseTimeMSecServer
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecServerTransaction
        {
            get { return ResponseTimeMSecServer; }
        }

        public virtual int ResponseTimeMSecSsl
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecSslTransaction
        {
            get { return ResponseTimeMSecSsl; }
        }

        public virtual int ResponseTimeMSecWait
        {
            get { return 0; }
        }

        public virtual int ResponseTimeMSecWaitTransaction
        {
            get { return ResponseTimeMSecWait; }
        }

        public virtual int ResponseTimeMSecWaitReceive
        {
            get { return 0; }
        }

        public virtual int ResponseTimeMSecWaitReceiveTransaction
        {
            get { return ResponseTimeMSecWaitReceive; }
        }

        /// <summary>
        /// Excluded from data-contract serialization, so a deserialized instance starts with no
        /// ResultsObject.
        /// </summary>
        [IgnoreDataMember]
        public Results ResultsObject { get; set; }

        public virtual Nullable<double> Throughput
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Serialized under JSON key "TT" with member ordinal 13; that ordinal must stay stable for
        /// existing binary and JSON data.
        /// </summary>
        [CPMemberAttribute((byte)13, JsonKey = "TT")]
        [DataMember]
        public virtual int TotalTimeMSec
        {
            get { return _totalTimeMSec; }
            // Negative values are clamped to 0. For example, setting -5 stores 0, while setting
            // 250 stores 250.
            set { _totalTimeMSec = (0 < value) ? value : 0; }
        }

        public virtual int TotalTimeMSecTransaction
        {
            get
            {
                return TotalTimeMSec;
            }
        }

        public virtual int TotalTimeMSecTransactionLogable
        {
            get
            {
                return TotalTimeMSec;
            }
        }

        #endregion

        #region Public Properties - IResultsRetryData - More Service Operations

        /// <summary>
        /// True only when the Insight check was explicitly recorded as not OK. A null _isInsightOK
        /// means no result was recorded and is not treated as a timeout.
        /// </summary>
        public bool DidInsightTimeout
        {
            get { return _isInsightOK != null && !_isInsightOK.Value; }
        }

        public virtual bool DidInsightTimeoutTransaction
        {
            get
            {
                return DidInsightTimeout;
            }
        }

        /// <summary>
        /// Tri-state backing for DidInsightTimeout: null means not recorded, true means OK, false
        /// means timed out.
        /// </summary>
        protected bool? IsInsightOK
        {
            get
            {
                return _isInsightOK;
            }
            set
            {
                _isInsightOK = value;
            }
        }

        #endregion

        #region Public Properties - ITestResultsProcessorTransaction

        /// <summary>
        /// The total defaults to the single page's byte length; multi-item results can override it
        /// to sum their parts.
        /// </summary>
        public virtual long ByteLengthTotalPageWithoutLoadCheck
        {
            get
            {
                return ByteLengthPageWithoutLoadCheck;
            }
        }

        public virtual long ByteLengthTotalPageTransactionWithoutLoadCheck
        {
            get
            {
                return ByteLengthTotalPageWithoutLoadCheck;
            }
        }

        #endregion

        #region Public Properties - ITestResultsData

        [IgnoreDataMember]
        public SyntheticNodeMonitorRawData MonitorRawData
        {
            get { return _monitorRawData; }
            set { _monitorRawData = value; }
        }

        public virtual object ContentData
        {
            get { return null; }
        }

        public virtual byte[] ContentDataBinary
        {
            get { return null; }
        }

        /// <summary>
        /// The setter discards its value, so the getter stays null unless a subclass overrides both
        /// accessors.
        /// </summary>
        public virtual string ContentHashCode
        {
            get { return null; }
            set { }
        }
        public virtual Nullable<UInt64> ContentHashCodeDJB2
        {
            get { return null; }
            set { }
        }

        public virtual int CountCustomDataElementDimensions
        {
            get
            {
                return 0;
            }
        }

        public virtual int CountCustomDataElementDimensionsTransaction
        {
            get
            {
                return CountCustomDataElementDimensions;
            }
        }

        public virtual int CountCustomDataElementMetrics
        {
            get
            {
                return 0;
            }
        }

        public virtual int CountCustomDataElementMetricsTransaction
        {
            get
            {
                return CountCustomDataElementMetrics;
            }
        }

        /// <summary>
        /// A single test contacts one host by default.
        /// </summary>
        public virtual int CountHosts
        {
            get { return 1; }
        }

        public virtual int CountHostsTransaction
        {
            get
            {
                return CountHosts;
            }
        }

        /// <summary>
        /// Derived from HasError, so it is always 0 or 1 unless overridden.
        /// </summary>
        public virtual int CountItemErrors
        {
            get { return HasError ? 1 : 0; }
        }

        public virtual int CountItemErrorsTransaction
        {
            get
            {
                return CountItemErrors;
            }
        }

        public virtual int CountItems
        {
            get { return 1; }
        }

        public virtual int CountItemsTransaction
        {
            get
            {
                return CountItems;
            }
        }

        public virtual int CountItemsCached
        {
            get { return 0; }
        }

        public virtual int CountItemsCachedTransaction
        {
            get { return CountItemsCached; }
        }

        public virtual int CountRedirects
        {
            get { return 0; }
        }

        public virtual int CountRedirectsTransaction
        {
            get { return CountRedirects; }
        }

        public virtual int CountTriggeredAlertGroupItemsTransaction
        {
            get { return CountTriggeredAlertGroupItems; }
        }

        /// <summary>
        /// Must match the version 17 passed in GetVersionParameters below; raising one without the
        /// other would make randomized test data disagree with the current serialization version.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return 17;
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 19;
            }
        }

        public virtual int ErrorCodeTransaction
        {
            get
            {
                return ErrorCode;
            }
        }

        public virtual bool HasConnectionFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasConnectionFailureTransaction
        {
            get { return HasConnectionFailure; }
        }

        public virtual bool HasDebugOnError
        {
            get { return false; }
        }

        public virtual bool HasDebugOnErrorTransaction
        {
            get { return HasDebugOnError; }
        }

        public virtual bool HasDnsFailure
        {
            get { return false; }
        }

        public virtual bool HasDnsFailureTransaction
        {
            get { return HasDnsFailure; }
        }

        /// <summary>
        /// Delegates to HasErrorTransactionCheck with false; the IsAvailable* properties below
        /// follow the same pattern with their own check methods.
        /// </summary>
        public virtual bool HasErrorTransaction
        {
            get
            {
                return HasErrorTransactionCheck(false);
            }
        }

        public virtual bool HasNoResponseFailure
        {
            get { return false; }
        }

        public virtual bool HasNoResponseFailureTransaction
        {
            get { return HasNoResponseFailure; }
        }

        public virtual bool HasObjectContentSystemFailure
        {
            get { return false; }
        }

        public virtual bool HasObjectContentSystemFailureTransaction
        {
            get { return HasObjectContentSystemFailure; }
        }

        public virtual bool HasOtherFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasPageContentFailure
        {
            get { return false; }
        }

        public virtual bool HasPageContentFailureTransaction
        {
            get { return HasPageContentFailure; }
        }

        public virtual bool HasSslFailure
        {
            get { return false; }
        }

        public virtual bool HasSslFailureTransaction
        {
            get { return HasSslFailure; }
        }

        public virtual bool HasTimeoutFailure
        {
            get { return false; }
        }

        public virtual bool HasTimeoutFailureTransaction
        {
            get { return HasTimeoutFailure; }
        }

        public virtual bool HasTransactionFailure
        {
            get { return false; }
        }

        public virtual bool HasTransactionFailureTransaction
        {
            get { return HasTransactionFailure; }
        }

        public virtual string HostForDebugOnErrorAny
        {
            get { return Host; }
        }

        public virtual string HostForDebugOnErrorConnection
        {
            get { return Host; }
        }

        public virtual string HostForDebugOnErrorDns
        {
            get { return Host; }
        }

        public bool IsAvailableContent
        {
            get { return IsAvailableContentCheck(false); }
        }

        public bool IsAvailableContentTransaction
        {
            get { return IsAvailableContentTransactionCheck(false); }
        }

        public bool IsAvailablePage
        {
            get { return IsAvailablePageCheck(false); }
        }

        public bool IsAvailablePageTransaction
        {
            get { return IsAvailablePageTransactionCheck(false); }
        }

        /// <summary>
        /// Marked as a data member, but the setter ignores its value, so a deserialized value is
        /// dropped and the getter stays true unless overridden.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public virtual bool IsLogable
        {
            get { return true; }
            set { }
        }

        public virtual bool IsLogableTransaction
        {
            get { return IsLogable; }
        }

        /// <summary>
        /// The final display name defaults to Name; subclasses can override it to compose a
        /// different name.
        /// </summary>
        public virtual string NameFinal
        {
            get
            {
                return Name;
            }
        }

        #endregion

        #region Public Methods - Static

        #region GetVersionParameters

        /// <summary>
        /// Filters randomization parameters against this type's version 17, using
        /// RandomizeVersionKey to mark which parameters belong to which version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, (byte)17, RandomizeVersionKey);
        }

        #endregion

        #region GetKey

        /// <summary>
        /// Builds a comma-separated key from node, destination and report window. For example,
        /// GetKey(12, 34, t) gives "12,34," followed by t formatted with DateTimeUtility's StrTime
        /// format. Two results with equal inputs therefore produce identical keys.
        /// </summary>
        public static string GetKey(int nodeId, int nodeDestinationId, DateTime reportWindowTime)
        {
            return $"{nodeId},{nodeDestinationId},{DateTimeUtility.GetString(reportWindowTime, DateTimeUtility.Format.StrTime)}";
        }

        #endregion

        #region GetEncryptionStringHashDJB2

        /// <summary>
        /// A null input returns null rather than a hash, so callers can tell "no data" apart from
        /// any hash value.
        /// </summary>
        public static ulong? GetEncryptionStringHashDJB2(string data)
        {
            return data == null ? (Nullable<ulong>)null : HashUtility.DJB2_64(data);
        }

        public static ulong? GetEncryptionStringHashDJB2(byte[] data)
        {
            return GetEncryptionStringHashDJB2(data, Encoding.UTF8);
        }

        /// <summary>
        /// The bytes are decoded to text first and the text is hashed. Byte arrays that decode to
        /// the same string under the given encoding therefore give the same hash, and invalid byte
        /// sequences are hashed as they decode.
        /// </summary>
        public static ulong? GetEncryptionStringHashDJB2(byte[] data, Encoding encoding)
        {
            return data == null ? (Nullable<ulong>)null : HashUtility.DJB2_64(encoding.GetString(data));
        }

        #endregion

        #region GetEncryptionStringHashMD5

        public static string GetEncryptionStringHashMD5(string data)
        {
            return GetEncryptionStringHashMD5(data, Encoding.UTF8);
        }

        /// <summary>
        /// A null string returns null; otherwise the string is encoded with the given encoding and
        /// the byte overload is called.
        /// </summary>
        public static string GetEncryptionStringHashMD5(string data, Encoding encoding)
        {
            return data == null ? null : GetEncryptionStringHashMD5(encoding.GetBytes(data));
        }

        /// <summary>One MD5 hasher per thread (the hash object is not thread-safe).</summary>
        [ThreadStatic] private static EncryptUtility _encryptUtilityHashMD5;
        /// <summary>
        /// [ThreadStatic] fields do not run an initializer on each thread, so the instance is
        /// created lazily on first use within each thread. Every thread then gets its own MD5
        /// hasher.
        /// </summary>
        private static EncryptUtility EncryptUtilityHashMD5 => _encryptUtilityHashMD5 ??= new EncryptUtility(EncryptUtility.Choice.HashMD5);

        public static string GetEncryptionStringHashMD5(byte[] data)
        {
            // Returns the MD5 digest as a hex string, or null for null input.
            return data == null ? null : StringUtility.ConvertByteArrayToHexString(EncryptUtilityHashMD5.Encrypt(data));
        }

        #endregion

        #region GetExpirationTimeInDays

        /// <summary>
        /// DateTime.MinValue is treated as "no certificate date" and yields null. An expired
        /// certificate gives 0 instead of a negative value. For example, validTo 10.5 days after
        /// actualRuntime returns 10.5, and validTo 2 days before returns 0. Any exception during
        /// the calculation also yields 0.
        /// </summary>
        public static Nullable<double> GetExpirationTimeInDays(DateTime actualRuntime, DateTime validTo)
        {
            Nullable<double> daysToExpire;
            if (validTo.Equals(DateTime.MinValue))
            {
                daysToExpire = null;
            }
            else
            {
                try
                {
                    double daysToExpireCalc = (validTo - actualRuntime).TotalDays;
                    if (daysToExpireCalc < 0) daysToExpireCalc = 0;
                    daysToExpire = daysToExpireCalc;
                }
                catch
                {
                    daysToExpire = 0;
                }
            }
            return daysToExpire;
        }

        /// <summary>
        /// Floors the day count and keeps null as null. For example, 10.9 becomes 10 and 0.4
        /// becomes 0.
        /// </summary>
        internal static Nullable<int> GetExpirationTimeInDaysTruncated(Nullable<double> daysToExpire)
        {
            return daysToExpire.HasValue ? (Nullable<int>)Math.Floor(daysToExpire.Value) : null;
        }

        #endregion

        #region ICompareAlert

        #region GetAlertPingValue

        /// <summary>
        /// Chooses the ping value in one of two ways. Without a MetricTypeId, the choice follows
        /// AlertSubtypeId: round-trip time or packet loss. With a MetricTypeId, the choice follows
        /// the metric type: jitter, packet loss or round-trip time. A null ping, or any subtype or
        /// metric type not listed, returns null. alertGroupItem is dereferenced without a null
        /// check.
        /// </summary>
        public static Nullable<double> GetAlertPingValue(FeederAlertGroupItem alertGroupItem, PingData ping)
        {
            Nullable<double> result = null;
            if (ping != null)
            {
                if (!alertGroupItem.MetricTypeId.HasValue)
                {
                    switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
                    {
                        case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertSubtype.CommonTestPingRoundTripTime:
                            result = ping.RoundTripTimeMSecAvgDouble;
                            break;
                        case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableAlertSubtype.CommonTestPingPacketLoss:
                            result = ping.PacketLossPctNullable;
                            break;
                    }
                }
                else
                {
                    switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value)
                    {
                        case AvailablePartitionTestReportMetricType.CommonTestReportMetricJitter:
                            result = ping.Jitter;
                            break;
                        case AvailablePartitionTestReportMetricType.CommonTestReportMetricPingDroppedPct:
                        case AvailablePartitionTestReportMetricType.CommonTestReportMetricMetricMliPacketLossPercentage:
                            result = ping.PacketLossPctNullable;
                            break;
                        case AvailablePartitionTestReportMetricType.CommonTestReportMetricPingRTTms:
                        case AvailablePartitionTestReportMetricType.CommonTestReportMetricMetricMliRtt:
                            result = ping.RoundTripTimeMSecAvgDouble;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the hop to evaluate in one of three ways. With no filter, it uses the destination
        /// ping, or the last hop when no destination ping is present. With a filter other than
        /// AnyDotByTransactionStep, it uses the single hop chosen by GetPingByStepFilter. With
        /// AnyDotByTransactionStep, it scans every hop for the first value that triggers the alert.
        /// An empty hop list returns null.
        /// </summary>
        public static Nullable<double> GetAlertPingValue(FeederAlertGroupItem alertGroupItem, TraceRouteData traceRouteData)
        {
            Nullable<double> result = null;
            if (traceRouteData != null)
            {
                List<PingData> listPingReplyData = traceRouteData.ListPingReplyData;
                // Capped at 255 so hop positions fit the byte step index; hops beyond the 255th
                // are never examined.
                byte countPingData = (byte)Math.Min(byte.MaxValue, listPingReplyData.Count);

                PingData ping;

                byte transactionStepIndex = 0;

                bool hasTriggeredAlert = false;

                if (0 < countPingData)
                {
                    if (!alertGroupItem.HasFilterTypeMatch)
                    {
                        ping = traceRouteData.DestinationPing ?? listPingReplyData[countPingData - 1];
                        if (ping != null)
                        {
                            result = GetAlertPingValue(alertGroupItem, ping);
                        }
                    }
                    else if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.AnyDotByTransactionStep)
                    {
                        ping = GetPingByStepFilter(alertGroupItem, traceRouteData, ref transactionStepIndex);
                        if (ping != null)
                        {
                            result = GetAlertPingValue(alertGroupItem, ping);
                        }
                    }
                    else
                    {

                        bool hasMatchingEntry = false;

                        // Hop positions are 1-based, matching the step index convention that
                        // GetPingByStepFilter expects.
                        for (int index = 1; index <= countPingData; index++)
                        {
                            transactionStepIndex = (byte)index;
                            ping = GetPingByStepFilter(alertGroupItem, traceRouteData, ref transactionStepIndex, true);
                            if (ping != null)
                            {
                                Nullable<double> result_Temp = GetAlertPingValue(alertGroupItem, ping);
                                if (result_Temp.HasValue)
                                {
                                    result = result_Temp;
                                    // Stops at the first hop whose value triggers the alert, and
                                    // that value is returned. A non-triggering value is still kept
                                    // in result, so a later hop or the destination fallback can
                                    // replace it.
                                    if (alertGroupItem.IsValueTriggered(result.Value, ref hasTriggeredAlert))
                                    {
                                        hasMatchingEntry = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // When no hop triggered, the destination ping's value replaces the last
                        // scanned value, but only if the destination exists and yields a value.
                        // Otherwise the last non-null hop value, or null, is returned.
                        if (!hasMatchingEntry)
                        {
                            ping = traceRouteData.DestinationPing;
                            if (ping != null)
                            {
                                Nullable<double> result_Temp = GetAlertPingValue(alertGroupItem, ping);
                                if (result_Temp.HasValue)
                                {
                                    result = result_Temp;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the matching hop and sets transactionStepIndex to its 1-based position for the
        /// caller. DestinationNode sets the index to the hop count and returns DestinationPing,
        /// which may be null. Both step-based filters delegate to GetPingByTransactionStepIndex.
        /// Every other filter takes the first hop whose host name, address or position matches.
        /// With no match, or an empty hop list, it returns null and leaves the index unchanged.
        /// </summary>
        public static PingData GetPingByStepFilter(FeederAlertGroupItem alertGroupItem, TraceRouteData traceRouteData, ref byte transactionStepIndex, bool useTransactionStepIndex = false)
        {
            List<PingData> listPingReplyData = traceRouteData.ListPingReplyData;
            byte countPingData = (byte)Math.Min(byte.MaxValue, listPingReplyData.Count);
            PingData pingMatchElement = null;

            if (0 < countPingData)
            {
                PingData ping;
                switch (alertGroupItem.FilterType)
                {
                    case AvailableAlertGroupItemFilterType.DestinationNode:
                        transactionStepIndex = countPingData;
                        pingMatchElement = traceRouteData?.DestinationPing;
                        break;
                    case AvailableAlertGroupItemFilterType.ByTransactionStep:
                    case AvailableAlertGroupItemFilterType.AnyDotByTransactionStep:
                        pingMatchElement = GetPingByTransactionStepIndex(alertGroupItem, listPingReplyData, countPingData, ref transactionStepIndex, useTransactionStepIndex);
                        break;
                    default:
                        for (int index = 1; index <= countPingData; index++)
                        {
                            ping = listPingReplyData[index - 1];
                            // The 1-based position is passed with each hop, so filters that match
                            // on step number and filters that match on host or address share this
                            // loop.
                            if (alertGroupItem.IsFilterMatch(ping.HostName, ping.Address, (byte)index, false))
                            {
                                transactionStepIndex = (byte)index;
                                pingMatchElement = ping;
                                break;
                            }
                        }
                        break;
                }
            }

            return pingMatchElement;
        }

        #endregion

        #endregion
        #endregion
    }
}
