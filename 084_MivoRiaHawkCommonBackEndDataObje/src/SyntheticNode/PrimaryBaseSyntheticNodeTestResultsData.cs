/*
 * Holds the shared base for synthetic node test results and fills in single-result defaults: one
 * item, one host, zero timings, no failure flags and null content. Each "Transaction" property
 * forwards to its per-result counterpart through the virtual property, so a subclass that
 * overrides only the per-result value changes both figures. A multi-step subclass can override the
 * transaction member separately to aggregate over its steps. The copy constructor builds new
 * instances of collections and nested data but shares ResultsObject by reference. The static
 * helpers build keys, hash content, compute certificate expiry in days and pick the ping value an
 * alert group item is evaluated against, either from a single ping or from a traceroute's hops.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Diagnostics;
using MivoRia.Common.Core.Exceptions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.CaptureServer;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Helper;
using MivoRia.Hawk.Common.BackEndDataObjects.Transaction;
using MivoRia.Hawk.Common.CaptureMonitor.EngineDataStructures;
using MivoRia.Hawk.Common.CaptureMonitor.PageInfoTool;
using MivoRia.Hawk.Common.CaptureMonitor.PageInfoTool.Objects;
using MivoRia.Hawk.Common.CaptureServer.Interfaces.DataBase;
using MivoRia.Hawk.Common.CaptureServer.Library.DataStructures;
using MivoRia.Hawk.Common.DataObjects.CaptureServer;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>,
                                                                                       IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl,
                                                                                       IKey, IRandomize, ITestResultsGlobalVariableData,  IWifiData
    {
        #region Properties

        /// <summary>
        /// By default the total equals ByteLengthPageWithoutLoadCheck. The transaction figure
        /// chains through this total, so overriding the total also changes the transaction value.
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

        /// <summary>
        /// Results without content keep this null default; content-carrying subclasses override it.
        /// </summary>
        public virtual object ContentData
        {
            get
            {
                return null;
            }
        }

        public virtual byte[] ContentDataBinary
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The setter discards its value and the getter returns null, so assigning a hash has no
        /// effect unless a subclass overrides both accessors.
        /// </summary>
        public virtual string ContentHashCode
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same pattern as ContentHashCode: writes are dropped and reads give null at this level.
        /// </summary>
        public virtual ulong? ContentHashCodeDJB2
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public virtual int CountCustomDataElementDimensions
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// The transaction count goes through the virtual per-result property, so it follows
        /// whatever a subclass returns there.
        /// </summary>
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
        /// A single result counts as exactly one host. Multi-host results override this.
        /// </summary>
        public virtual int CountHosts
        {
            get
            {
                return 1;
            }
        }

        public virtual int CountHostsTransaction
        {
            get
            {
                return CountHosts;
            }
        }

        /// <summary>
        /// Maps the error flag to a count: a failed result gives 1 and a successful one gives 0.
        /// </summary>
        public virtual int CountItemErrors
        {
            get
            {
                return HasError ? 1 : 0;
            }
        }

        public virtual int CountItemErrorsTransaction
        {
            get
            {
                return CountItemErrors;
            }
        }

        /// <summary>
        /// A plain result counts as a single item. CountItemsCached defaults to 0 alongside it.
        /// </summary>
        public virtual int CountItems
        {
            get
            {
                return 1;
            }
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
            get
            {
                return 0;
            }
        }

        public virtual int CountItemsCachedTransaction
        {
            get
            {
                return CountItemsCached;
            }
        }

        public virtual int CountRedirects
        {
            get
            {
                return 0;
            }
        }

        public virtual int CountRedirectsTransaction
        {
            get
            {
                return CountRedirects;
            }
        }

        /// <summary>
        /// Forwards to CountTriggeredAlertGroupItems, which is defined elsewhere in this class.
        /// </summary>
        public virtual int CountTriggeredAlertGroupItemsTransaction
        {
            get
            {
                return CountTriggeredAlertGroupItems;
            }
        }

        public virtual int ErrorCodeTransaction
        {
            get
            {
                return ErrorCode;
            }
        }

        /// <summary>
        /// All failure-category flags default to false. Only subclasses that classify failures
        /// report them.
        /// </summary>
        public virtual bool HasConnectionFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasConnectionFailureTransaction
        {
            get
            {
                return HasConnectionFailure;
            }
        }

        public virtual bool HasDebugOnError
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasDebugOnErrorTransaction
        {
            get
            {
                return HasDebugOnError;
            }
        }

        public virtual bool HasDnsFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasDnsFailureTransaction
        {
            get
            {
                return HasDnsFailure;
            }
        }

        /// <summary>
        /// Unlike the other transaction flags, this one does not forward to a per-result property.
        /// It asks HasErrorTransactionCheck with false.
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
            get
            {
                return false;
            }
        }

        public virtual bool HasNoResponseFailureTransaction
        {
            get
            {
                return HasNoResponseFailure;
            }
        }

        public virtual bool HasObjectContentSystemFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasObjectContentSystemFailureTransaction
        {
            get
            {
                return HasObjectContentSystemFailure;
            }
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
            get
            {
                return false;
            }
        }

        public virtual bool HasPageContentFailureTransaction
        {
            get
            {
                return HasPageContentFailure;
            }
        }

        public virtual bool HasSslFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasSslFailureTransaction
        {
            get
            {
                return HasSslFailure;
            }
        }

        public virtual bool HasTimeoutFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasTimeoutFailureTransaction
        {
            get
            {
                return HasTimeoutFailure;
            }
        }

        public virtual bool HasTransactionFailure
        {
            get
            {
                return false;
            }
        }

        public virtual bool HasTransactionFailureTransaction
        {
            get
            {
                return HasTransactionFailure;
            }
        }

        /// <summary>
        /// All three debug-on-error host variants fall back to the single Host of this result.
        /// </summary>
        public virtual string HostForDebugOnErrorAny
        {
            get
            {
                return Host;
            }
        }

        public virtual string HostForDebugOnErrorConnection
        {
            get
            {
                return Host;
            }
        }

        public virtual string HostForDebugOnErrorDns
        {
            get
            {
                return Host;
            }
        }

        /// <summary>
        /// These four availability properties are not virtual and always pass false. Their
        /// behaviour is decided entirely in the corresponding ...Check methods.
        /// </summary>
        public bool IsAvailableContent
        {
            get
            {
                return IsAvailableContentCheck(false);
            }
        }

        public bool IsAvailableContentTransaction
        {
            get
            {
                return IsAvailableContentTransactionCheck(false);
            }
        }

        public bool IsAvailablePage
        {
            get
            {
                return IsAvailablePageCheck(false);
            }
        }

        public bool IsAvailablePageTransaction
        {
            get
            {
                return IsAvailablePageTransactionCheck(false);
            }
        }

        /// <summary>
        /// The member is marked for serialization, yet the getter always returns true and the
        /// setter ignores its input. A deserialized false does not stick at this level.
        /// </summary>
        [DataMember]
        public virtual bool IsLogable
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public virtual bool IsLogableTransaction
        {
            get
            {
                return IsLogable;
            }
        }

        /// <summary>
        /// Default for the IIsSsl contract; SSL-based result types override it.
        /// </summary>
        public virtual bool IsSsl
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Exposes KeyString as the IKey value, so key comparisons use that string.
        /// </summary>
        public object Key
        {
            get
            {
                return KeyString;
            }
        }

        public virtual string NameFinal
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Uses the last ping or traceroute hop. The result is null when there is no ping data;
        /// otherwise PacketLossPctNullable is narrowed to float.
        /// </summary>
        public virtual float? PingPacketLossPct
        {
            get
            {
                PingData ping = GetPingOrTraceRouteLastHopData();
                return (float?)ping?.PacketLossPctNullable;
            }
        }

        /// <summary>
        /// An average is reported only when at least one packet succeeded. If all packets were
        /// lost, the result is null rather than RoundTripTimeMSecAvg.
        /// </summary>
        public virtual int? PingRoundTripTimeMSecAvg
        {
            get
            {
                int? roundTripTime = null;
                PingData ping = GetPingOrTraceRouteLastHopData();
                if (ping != null && 0 < ping.PacketsSentSuccess) roundTripTime = ping.RoundTripTimeMSecAvg;
                return roundTripTime;
            }
        }

        /// <summary>
        /// The Apdex response time is the full TotalTimeMSec unless a subclass narrows it.
        /// </summary>
        public virtual int ResponseTimeMSecApdex
        {
            get
            {
                return TotalTimeMSec;
            }
        }

        /// <summary>
        /// Authentication time is nullable, so null means "not measured". The other phase timings
        /// below use 0 instead.
        /// </summary>
        public virtual int? ResponseTimeMSecAuthentication
        {
            get
            {
                return null;
            }
        }

        public virtual int? ResponseTimeMSecAuthenticationTransaction
        {
            get
            {
                return ResponseTimeMSecAuthentication;
            }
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
            get
            {
                return ResponseTimeMSecBlocked;
            }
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
            get
            {
                return ResponseTimeMSecDns;
            }
        }

        public virtual int ResponseTimeMSecFirstByte
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecFirstByteTransaction
        {
            get
            {
                return ResponseTimeMSecFirstByte;
            }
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
            get
            {
                return ResponseTimeMSecPageElementsLoad;
            }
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
            get
            {
                return ResponseTimeMSecReceive;
            }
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
            get
            {
                return ResponseTimeMSecRedirect;
            }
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
            get
            {
                return ResponseTimeMSecSend;
            }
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
            get
            {
                return ResponseTimeMSecServer;
            }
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
            get
            {
                return ResponseTimeMSecSsl;
            }
        }

        public virtual int ResponseTimeMSecWait
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecWaitTransaction
        {
            get
            {
                return ResponseTimeMSecWait;
            }
        }

        public virtual int ResponseTimeMSecWaitReceive
        {
            get
            {
                return 0;
            }
        }

        public virtual int ResponseTimeMSecWaitReceiveTransaction
        {
            get
            {
                return ResponseTimeMSecWaitReceive;
            }
        }

        /// <summary>
        /// Excluded from serialization. The copy constructor shares this reference rather than
        /// cloning it.
        /// </summary>
        [IgnoreDataMember]
        public Results ResultsObject { get; set; }

        /// <summary>
        /// Null means no throughput figure is available for this result type.
        /// </summary>
        public virtual double? Throughput
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Serialized as member 13 with JSON key "TT". The setter clamps any negative to zero, so
        /// -5 is stored as 0 and 250 stays 250.
        /// </summary>
        [DataMember]
        [CPMember(13, JsonKey = "TT")]
        public virtual int TotalTimeMSec
        {
            get
            {
                return _totalTimeMSec;
            }
            set
            {
                _totalTimeMSec = (0 < value) ? value : 0;
            }
        }

        public virtual int TotalTimeMSecTransaction
        {
            get
            {
                return TotalTimeMSec;
            }
        }

        /// <summary>
        /// Reads TotalTimeMSec directly, not TotalTimeMSecTransaction. Overriding the transaction
        /// total therefore leaves this value unchanged.
        /// </summary>
        public virtual int TotalTimeMSecTransactionLogable
        {
            get
            {
                return TotalTimeMSec;
            }
        }

        /// <summary>
        /// True only when the insight flag was explicitly set to false. A null flag, meaning no
        /// insight outcome recorded, counts as no timeout.
        /// </summary>
        public bool DidInsightTimeout
        {
            get
            {
                return _isInsightOK.HasValue && !_isInsightOK.Value;
            }
        }

        public virtual bool DidInsightTimeoutTransaction
        {
            get
            {
                return DidInsightTimeout;
            }
        }

        /// <summary>
        /// Null means no insight outcome has been recorded. DidInsightTimeout relies on that
        /// three-state meaning.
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

        /// <summary>
        /// Excluded from serialization and not copied by the copy constructor, so a copy starts
        /// without raw monitor data.
        /// </summary>
        [IgnoreDataMember]
        public SyntheticNodeMonitorRawData MonitorRawData
        {
            get { return _monitorRawData; }
            set { _monitorRawData = value; }
        }

        #endregion Properties

        /// <summary>
        /// Leaves every field at its default, including the machine name.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData() { }
        /// <summary>
        /// When the flag is true, stamps the result with MachineJobUtility.MachineName at
        /// construction time.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData(bool applySyntheticNodeMachineName)
        {
            if (applySyntheticNodeMachineName) _syntheticMachineName = MachineJobUtility.MachineName;
        }
        /// <summary>
        /// Full copy: triggered alert group items are included (skip flag false) and service sets
        /// are copied (copyServices defaults to true).
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom) : this(copyFrom,false) {}
        /// <summary>
        /// Scalars are copied by value. Alert group items, JSON data, global variables, Wi-Fi data
        /// and service sets become new instances, while ResultsObject stays shared and
        /// MonitorRawData is not copied.
        /// </summary>
        protected PrimaryBaseSyntheticNodeTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, bool skipTriggeredAlertGroupItems, bool copyServices = true) : base(copyFrom)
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

            ResultsObject = copyFrom.ResultsObject;

            // Copied only when not skipped and the source has items. Each entry is cloned under
            // the same key; otherwise the field keeps its default.
            if (!skipTriggeredAlertGroupItems && copyFrom.HasTriggeredAlertGroupItems)
            {
                _dictionaryTriggeredAlertGroupItems = new Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData>(copyFrom._dictionaryTriggeredAlertGroupItems.Count);
                foreach (KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> pair in copyFrom._dictionaryTriggeredAlertGroupItems)
                {
                    _dictionaryTriggeredAlertGroupItems.Add(pair.Key, new SyntheticNodeTriggeredAlertGroupItemData(pair.Value));
                }
            }

            // The JSON object is rebuilt through its copy constructor, so edits to the copy do not
            // reach the source.
            if (copyFrom._jsonData != null) _jsonData = new MivoRia.Common.Core.IO.JsonObject(copyFrom._jsonData);
            // CountGlobalVariables is a byte and presizes the list. Each variable is cloned with
            // its second argument set to false.
            byte count = copyFrom.CountGlobalVariables;
            if (0 < count)
            {
                _listGlobalVariables = new List<GlobalVariableData>(count);
                foreach (GlobalVariableData globalVariable in copyFrom._listGlobalVariables)
                {
                    _listGlobalVariables.Add(new GlobalVariableData(globalVariable, false));
                }
            }
            if (copyFrom._wifiData != null) _wifiData = new WifiData(copyFrom._wifiData);
            // When copyServices is false, both service-used sets keep their defaults instead of
            // copying the source's.
            if (copyServices)
            {
                if (copyFrom._setInternetServicesUsed != null) _setInternetServicesUsed = new HashSet<short>(copyFrom._setInternetServicesUsed);
                if (copyFrom.StackMapServicesUsed != null) SetStackMapServicesUsed = new HashSet<int>(copyFrom.StackMapServicesUsed);
            }

            _tracingId = copyFrom._tracingId;
        }

        #region Parameters and Version
        /// <summary>
        /// Passes the current version 17 and RandomizeVersionKey to RandomizeUtility. This constant
        /// must change together with CurrentVersion.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, 17, RandomizeVersionKey);
        }

        /// <summary>
        /// Must match the 17 passed in GetVersionParameters, because both describe the same data
        /// version.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return 17; }
        }

        public override int DictionaryCapacity
        {
            get { return 19; }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Joins node id, destination id and report window time with commas. For example, node 12
        /// and destination 3 give "12,3," followed by the time in SQLShort form.
        /// </summary>
        public static string GetKey(int nodeId, int nodeDestinationId, DateTime reportWindowTime)
        {
            return string.Format("{0},{1},{2}", nodeId, nodeDestinationId,
                                                DateTimeUtility.GetString(reportWindowTime, DateTimeUtility.Format.SQLShort));
        }

        /// <summary>
        /// Null input gives null; otherwise the string's 64-bit DJB2 hash is returned.
        /// </summary>
        public static ulong? GetEncryptionStringHashDJB2(string data)
        {
            return (data != null) ? (ulong?)HashUtility.DJB2_64(data) : (ulong?)null;
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 text and hashes that string. Bytes and a string with the same
        /// text therefore yield the same hash.
        /// </summary>
        public static ulong? GetEncryptionStringHashDJB2(byte[] data)
        {
            return GetEncryptionStringHashDJB2(data, Encoding.UTF8);
        }

        /// <summary>
        /// The supplied encoding turns the bytes into text before hashing. Null bytes give null.
        /// </summary>
        public static ulong? GetEncryptionStringHashDJB2(byte[] data, Encoding encoding)
        {
            return (data != null) ? (ulong?)HashUtility.DJB2_64(encoding.GetString(data)) : (ulong?)null;
        }

        /// <summary>
        /// Encodes as UTF-8, then hashes with MD5.
        /// </summary>
        public static string GetEncryptionStringHashMD5(string data)
        {
            return GetEncryptionStringHashMD5(data, Encoding.UTF8);
        }

        public static string GetEncryptionStringHashMD5(string data, Encoding encoding)
        {
            return (data != null) ? GetEncryptionStringHashMD5(encoding.GetBytes(data)) : null;
        }

        /// <summary>
        /// Returns the MD5 digest as a hex string, or null for null input.
        /// </summary>
        public static string GetEncryptionStringHashMD5(byte[] data)
        {
            return (data != null) ? StringUtility.ConvertByteArrayToHexString(EncryptUtilityHashMD5.Encrypt(data)) : null;
        }

        /// <summary>
        /// A validTo of DateTime.MinValue means no expiry date, so the result is null. Past dates
        /// clamp to 0; for example, 10 days before the runtime gives 0 and 36.5 days after gives
        /// 36.5. Any exception yields 0.
        /// </summary>
        public static double? GetExpirationTimeInDays(DateTime actualRuntime, DateTime validTo)
        {
            if (validTo.Equals(DateTime.MinValue))
            {
                return null;
            }

            try
            {
                double daysToExpire = (validTo - actualRuntime).TotalDays;
                if (0 > daysToExpire) daysToExpire = 0;
                return daysToExpire;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Floors to whole days, so 36.5 becomes 36 and null stays null. Inputs from
        /// GetExpirationTimeInDays are never negative, so flooring equals truncation there.
        /// </summary>
        internal static int? GetExpirationTimeInDaysTruncated(double? daysToExpire)
        {
            return (daysToExpire != null) ? (int)Math.Floor(daysToExpire.Value) : (int?)null;
        }


        /// <summary>
        /// A null ping gives null. alertGroupItem is dereferenced, so it must not be null.
        /// </summary>
        public static double? GetAlertPingValue(FeederAlertGroupItem alertGroupItem, PingData ping)
        {
            double? alertValue = null;
            if (ping == null) return alertValue;

            // Without a metric type, only the alert subtype selects the value: packet loss or
            // average round-trip time.
            if (alertGroupItem.MetricTypeId == null)
            {
                switch (alertGroupItem.AlertSubtypeId)
                {
                    case AvailableAlertSubtype.PING_PACKET_LOSS_PCT:
                        alertValue = ping.PacketLossPctNullable;
                        break;
                    case AvailableAlertSubtype.PING_ROUND_TRIP_TIME_MSEC_AVG:
                        alertValue = ping.RoundTripTimeMSecAvgDouble;
                        break;
                }
            }
            else
            {
                // With a metric type, jitter and traceroute packet loss are also supported. Any
                // other type leaves the value null.
                switch (alertGroupItem.MetricTypeId.Value)
                {
                    case AvailablePartitionTestReportMetricType.PING_JITTER:
                        alertValue = ping.Jitter;
                        break;
                    case AvailablePartitionTestReportMetricType.PING_PACKET_LOSS_PCT:
                    case AvailablePartitionTestReportMetricType.TRACEROUTE_PACKET_LOSS_PCT:
                        alertValue = ping.PacketLossPctNullable;
                        break;
                    case AvailablePartitionTestReportMetricType.PING_ROUND_TRIP_TIME_MSEC_AVG:
                        alertValue = ping.RoundTripTimeMSecAvgDouble;
                        break;
                }
            }

            return alertValue;
        }


        /// <summary>
        /// Picks the hop whose ping feeds the alert, then delegates to the ping overload. Without a
        /// filter match it uses the destination; with a non-HOP filter it uses GetPingByStepFilter;
        /// with a HOP filter it scans hops for the first triggered value. An empty hop list gives
        /// null.
        /// </summary>
        public static double? GetAlertPingValue(FeederAlertGroupItem alertGroupItem, TraceRouteData traceRouteData)
        {
            double? alertValue = null;
            if (traceRouteData == null) return alertValue;

            List<PingData> listPingReplyData = traceRouteData.ListPingReplyData;
            // Hop indices are bytes, so the count is capped at 255 and any hops beyond that are
            // ignored.
            byte countSteps = (byte)Math.Min(byte.MaxValue, listPingReplyData.Count);
            PingData ping;

            byte transactionStepIndex = 0;
            bool isTriggerValue = false;

            if (0 < countSteps)
            {
                if (!alertGroupItem.HasFilterTypeMatch)
                {//find first applicable hop (per destination if applicable)
                    // DestinationPing is preferred; the last listed hop is the fallback when it is
                    // null.
                    ping = traceRouteData.DestinationPing ?? listPingReplyData[countSteps - 1];
                    if (ping != null) alertValue = GetAlertPingValue(alertGroupItem, ping);
                }
                else if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.HOP)
                {
                    ping = GetPingByStepFilter(alertGroupItem, traceRouteData, ref transactionStepIndex, false);

                    if (ping != null) alertValue = GetAlertPingValue(alertGroupItem, ping);
                }
                else
                {//find first applicable hop (per destination if applicable) where metric matched trigger
                    bool found = false;
                    // Steps are 1-based. With useTransactionStepIndex true, the index set here is
                    // handed to GetPingByTransactionStepIndex.
                    for (int stepIndex = 1; stepIndex <= countSteps; ++stepIndex)
                    {
                        transactionStepIndex = (byte)stepIndex;
                        ping = GetPingByStepFilter(alertGroupItem, traceRouteData, ref transactionStepIndex, true);

                        if (ping != null)
                        {
                            double? alertValueHop = GetAlertPingValue(alertGroupItem, ping);
                            if (alertValueHop != null)
                            {
                                alertValue = alertValueHop;
                                // Each hop with a value updates alertValue. The scan stops at the
                                // first hop whose value IsValueTriggered accepts.
                                if (alertGroupItem.IsValueTriggered(alertValue.Value, ref isTriggerValue))
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                    // If no hop triggered, the destination's value replaces the last hop value.
                    // When the destination has no value, the last non-null hop value is kept.
                    if (!found)
                    {
                        ping = traceRouteData.DestinationPing;
                        if (ping != null)
                        {
                            double? alertValueHop = GetAlertPingValue(alertGroupItem, ping);
                            if (alertValueHop != null)
                            {
                                alertValue = alertValueHop;
                            }
                        }
                    }
                }
            }
            return alertValue;
        }

        /// <summary>
        /// Returns the ping to evaluate and writes its 1-based step into transactionStepIndex. With
        /// an empty hop list it returns null and leaves the index untouched.
        /// </summary>
        public static PingData GetPingByStepFilter(FeederAlertGroupItem alertGroupItem, TraceRouteData traceRouteData, ref byte transactionStepIndex, bool useTransactionStepIndex = false)
        {
            List<PingData> listPingReplyData = traceRouteData.ListPingReplyData;
            byte countSteps = (byte)Math.Min(byte.MaxValue, listPingReplyData.Count);
            PingData ping;

            PingData pingEvaluate = null;
            if (0 < countSteps)
            {
                switch (alertGroupItem.FilterType)
                {
                    // Hop-based filters are resolved by GetPingByTransactionStepIndex, which also
                    // receives the ref index and the useTransactionStepIndex flag.
                    case AvailableAlertGroupItemFilterType.HOP_NUMBER:
                    case AvailableAlertGroupItemFilterType.HOP:
                        pingEvaluate = GetPingByTransactionStepIndex(alertGroupItem, listPingReplyData, countSteps, ref transactionStepIndex, useTransactionStepIndex);
                        break;
                    case AvailableAlertGroupItemFilterType.FINAL_DESTINATION:
                        // Final destination is reported as the last step number. DestinationPing
                        // itself may still be null.
                        transactionStepIndex = countSteps;
                        pingEvaluate = traceRouteData?.DestinationPing;
                        break;
                    default:
                        // Other filters take the first hop whose host name, address or step number
                        // matches IsFilterMatch. If none match, the result is null and the index
                        // is unchanged.
                        for (int stepIndex = 1; stepIndex <= countSteps; ++stepIndex)
                        {
                            ping = listPingReplyData[stepIndex - 1];
                            if (alertGroupItem.IsFilterMatch(ping.HostName, ping.Address, (byte)stepIndex))
                            {
                                transactionStepIndex = (byte)stepIndex;
                                pingEvaluate = ping;
                                break;
                            }
                        }
                        break;
                }
            }
            return pingEvaluate;
        }


        #endregion Static Methods
    }
}
