/*
 * Models one monitoring result: header fields such as division, machine, partition, product, the
 * shared test or instantaneous id, timestamp, monitor type and client address, plus a primary and
 * an optional secondary payload whose class follows the monitor type. Most typed accessors read
 * through ResultsDataFinal, so a secondary payload shadows the primary one. Write and Read
 * implement a versioned binary record, optionally compressed, whose fields depend on Version and
 * on whether the type is synthetic. Randomize produces records that obey the same gates. CompareTo
 * and Equals work per monitor family, and lookup helpers walk transaction step chains for probe
 * data and alert checks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using MivoRia.Common.Core.Collections;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Interfaces;
using ProtoBuf;
using ProtoBufNet;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// The class is serialized through three schemes at once: CPMember indices with short JSON keys
    /// on selected properties, DataMember for data contracts, and the hand-written binary Read and
    /// Write. The binary layout is governed by the inherited Version byte, whose current value is
    /// CurrentVersionValue. Every version check below compares against that byte, not against
    /// ResultsVersion.
    /// </summary>
    [Serializable, CPDataContract(72), DataContract]
    public class Results : BaseVersionedData, ICloneable, IComparable<Results>, IEquatable<Results>, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Core.Randomize.IRandomize
    {
        #region Constructors
        /// <summary>
        /// Leaves every field at its default, so _resultsData is null. Read, Randomize or a payload
        /// setter must supply the payload before Write, which calls _resultsData.Write directly.
        /// </summary>
        public Results()
        {
        }

        /// <summary>
        /// Full copy. It delegates with skipResultsData false, so the primary and secondary
        /// payloads are cloned and re-pointed at the new instance. Clone uses this constructor.
        /// </summary>
        public Results(Results copyFrom) : this(copyFrom, false) { }

        /// <summary>
        /// Derives an extra ping record from an existing result. Header fields are copied but
        /// payloads are skipped. A new ping payload is then built from copyFrom's synthetic data,
        /// which is read through ResultsDataFinal and so is the secondary payload when one exists.
        /// The monitor type falls back to Host when the ping carries none. isDestinationPing picks
        /// exactly one of the two flags and the other stays false. ResultsPrimaryRecord keeps a
        /// reference to the source, not a copy.
        /// </summary>
        public Results(Results copyFrom, PingData ping, bool isDestinationPing = false) : this(copyFrom, true)
        {
            _monitorType = ping.PingType ?? AvailableMonitorType.Host;
            _resultsData = new SyntheticNodePingTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, ping);
            // Re-applied through the property setter, which re-parses the address under the
            // current Version: above 2 it becomes an IPAddress, otherwise a string of at most 255
            // characters.
            UserHostAddress = copyFrom.UserHostAddress;
            if (!isDestinationPing)
                IsAdditionalMonitorType = true;
            else
                IsDestinationPing = true;

            ResultsPrimaryRecord = copyFrom;
        }

        /// <summary>
        /// Same pattern as the ping constructor, for trace route data. The header is copied, the
        /// payload is rebuilt from copyFrom's synthetic data, the monitor type defaults to
        /// TraceRoute, and the source is kept as ResultsPrimaryRecord.
        /// </summary>
        public Results(Results copyFrom, TraceRouteData traceRoute) : this(copyFrom, true)
        {
            _monitorType = traceRoute.TraceRouteType ?? AvailableMonitorType.TraceRoute;
            _resultsData = new SyntheticNodeTraceRouteTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, traceRoute);
            IsAdditionalMonitorType = true;

            ResultsPrimaryRecord = copyFrom;
        }

        /// <summary>
        /// DNS trace variant. The monitor type is fixed to DnsTrace rather than taken from the
        /// trace object, which also makes GetPingData and GetTraceRouteData return null for the new
        /// record.
        /// </summary>
        public Results(Results copyFrom, DnsTraceData dnsTrace) : this(copyFrom, true)
        {
            _monitorType = AvailableMonitorType.DnsTrace;
            _resultsData = new SyntheticNodeDnsTraceTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, dnsTrace);
            IsAdditionalMonitorType = true;

            ResultsPrimaryRecord = copyFrom;
        }

        /// <summary>
        /// Wifi variant. The monitor type is fixed to Wifi, and the new payload wraps copyFrom's
        /// synthetic data together with the supplied wifi measurements.
        /// </summary>
        public Results(Results copyFrom, WifiData wifiData) : this(copyFrom, true)
        {
            _monitorType = AvailableMonitorType.Wifi;
            _resultsData = new SyntheticNodeWifiTestResultsData(copyFrom.PrimaryBaseSyntheticNodeTestResults, wifiData);
            IsAdditionalMonitorType = true;

            ResultsPrimaryRecord = copyFrom;
        }

        /// <summary>
        /// Copies header fields one by one, so a field added to the class must be added here too or
        /// copies and clones will lose it. IsDirty, IsRealTimeCached, ContentLength, the
        /// additional-type flags and ResultsPrimaryRecord are not copied. When skipResultsData is
        /// true both payload fields stay null and the caller assigns one afterwards.
        /// </summary>
        public Results(Results copyFrom, bool skipResultsData)
            : base(copyFrom)
        {
            _resultsVersion = copyFrom._resultsVersion;
            _resultsId = copyFrom._resultsId;
            _isInstantaneous = copyFrom._isInstantaneous;
            _timestamp = copyFrom._timestamp;
            _timeZoneId = copyFrom._timeZoneId;
            _divisionId = copyFrom._divisionId;
            _machineId = copyFrom._machineId;
            _partitionId = copyFrom._partitionId;
            _productId = copyFrom._productId;
            _monitorType = copyFrom._monitorType;
            OriginalActualRuntime = copyFrom.OriginalActualRuntime;
            _userHostAddress = copyFrom._userHostAddress;
            _userHostAddressObject = copyFrom._userHostAddressObject;
            _debugOnErrorTransactionStepIndex = copyFrom._debugOnErrorTransactionStepIndex;
            _isCompressed = copyFrom._isCompressed;

            if (!skipResultsData)
            {
                // The secondary payload is cloned only inside this branch, so a source that has a
                // secondary but no primary payload yields a copy with neither.
                if (copyFrom._resultsData != null)
                {
                    _resultsData = (IResultsData)copyFrom._resultsData.Clone();
                    // A cloned synthetic payload would still point back at copyFrom. Resetting
                    // ResultsObject makes it refer to this instance, so code that goes from the
                    // payload to its owning record sees the copy.
                    var primaryResultsData = _resultsData as PrimaryBaseSyntheticNodeTestResultsData;
                    if (primaryResultsData != null)
                        primaryResultsData.ResultsObject = this;
                    if (copyFrom._resultsDataSecondary != null)
                    {
                        _resultsDataSecondary = (IResultsData)copyFrom._resultsDataSecondary.Clone();
                        var secondaryResultsData = _resultsDataSecondary as PrimaryBaseSyntheticNodeTestResultsData;
                        if (secondaryResultsData != null)
                            secondaryResultsData.ResultsObject = this;
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that takes the test id, instantaneous id and division from the test
        /// definition.
        /// </summary>
        public Results(SyntheticNodeTest test, DateTime startTimeUtc, AvailableMonitorType monitorType,
                       IResultsData resultsData) : this(test.TestId, test.InstantaneousId, test.DivisionId, startTimeUtc, monitorType, resultsData)
        {
        }

        /// <summary>
        /// Sets TestId before InstantaneousId because both write _resultsId. With testId 42 and
        /// instantaneousId 0, _resultsId stays 42 and IsInstantaneous is false. With testId 42 and
        /// instantaneousId 7, _resultsId is overwritten with 7 and IsInstantaneous becomes true, so
        /// TestId then also returns 7. A null payload is rejected because Write dereferences it
        /// without a check.
        /// </summary>
        public Results(long testId, long instantaneousId, int divisionId, DateTime startTime, AvailableMonitorType monitorType,
                       IResultsData resultsData)
        {
            if (resultsData == null)
                throw new ArgumentNullException("resultsData");
            TestId = testId;
            InstantaneousId = instantaneousId;
            Timestamp = startTime;
            DivisionId = divisionId;
            _monitorType = monitorType;
            _resultsData = resultsData;
        }
        #endregion Constructors
        #region Constants
        /// <summary>
        /// Generator parameters consumed by Randomize through RandomizeUtility. Each one is
        /// registered under one of the Randomize...Key constants declared below.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeDivisionId =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeDivisionIdKey, 1, 10);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeMachineId =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeMachineIdKey, 1, 10);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeHasOriginalActualRuntime =
             new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(RandomizeHasOriginalActualRuntimeKey, 10);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeIsCompressed =
             new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(RandomizeIsCompressedKey);
        /// <summary>
        /// Monitor types the generator may pick: every billable type from SyntheticUtility plus
        /// Glimpse and BgpPeerStatus, so real-user and BGP records are produced alongside synthetic
        /// ones. Randomize later swaps BgpPeerStatus for Path when the chosen version is below
        /// MinVersionValueForBgpPushStatus.
        /// </summary>
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeMonitorType =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeMonitorTypeKey,
                                                                 SyntheticUtility.MonitorTypesForBilling.Select(monitor => (long)(int)monitor).Concat(
                                                                     new long[]
                                                                     {
                                                                         (int)AvailableMonitorType.Glimpse,
                                                                         (int)AvailableMonitorType.BgpPeerStatus
                                                                     }).ToArray());
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeOriginalActualRuntime =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeOriginalActualRuntimeKey, 1, 24);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizePartitionId =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizePartitionIdKey, 1, 3);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeProductId =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeProductIdKey, 1, 10);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeResultsId =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeResultsIdKey, 1, 100);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeIsInstantaneous =
             new MivoRia.Common.Core.Randomize.BooleanRandomizeParameter(RandomizeIsInstantaneousdKey);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeResultsSecondary =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeResultsSecondaryKey, 0, 0, 0, 0, 1);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeResultsVersion =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeResultsVersionKey, 1, 2);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeDebugOnErrorTransactionStepIndex =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeDebugOnErrorTransactionStepIndexKey, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeTimestamp =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeTimestampKey, 1, 12);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeTimeZoneId =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeTimeZoneIdKey, 0, 4);
        private static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeUserHostAddress =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeUserHostAddressKey, "127.0.0.1", "203.0.113.2", "192.168.1.3", "192.168.1.4", "192.168.1.5");
        /// <summary>
        /// Internal rather than private, and built only from CurrentVersionValue, so generated
        /// records use the current binary layout unless the parameter dictionary says otherwise.
        /// </summary>
        internal static readonly MivoRia.Common.Core.Randomize.RandomizeParameter RandomizeVersion =
             new MivoRia.Common.Core.Randomize.RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Binary layout version reported by CurrentVersion. Raising it means adding matching
        /// version branches to Write, Read and Randomize, because all three must agree field by
        /// field.
        /// </summary>
        public const byte CurrentVersionValue = 18;
        public const byte MinVersionValue = 2;
        /// <summary>
        /// Randomize never emits a BGP peer status record below this version; it substitutes the
        /// Path monitor type instead.
        /// </summary>
        public const byte MinVersionValueForBgpPushStatus = 6;
        /// <summary>
        /// Matches the version &gt; 4 checks in Write, Read and Randomize that gate the
        /// IsInstantaneous flag in the binary record.
        /// </summary>
        public const byte MinVersionValueForInstantTest = 5;
        public const string ClassName = "Results";
        public const string RandomizeDivisionIdKey = "Results.DivisionId";
        public const string RandomizeMachineIdKey = "Results.MachineId";
        public const string RandomizeHasOriginalActualRuntimeKey = "Results.HasOriginalActualRuntime";
        public const string RandomizeIsCompressedKey = "Results.IsCompressed";
        public const string RandomizeMonitorTypeKey = "Results.MonitorType";
        public const string RandomizeOriginalActualRuntimeKey = "Results.OriginalActualRuntime";
        public const string RandomizePartitionIdKey = "Results.PartitionId";
        public const string RandomizeProductIdKey = "Results.ProductId";
        public const string RandomizeResultsIdKey = "Results.ResultsId";
        public const string RandomizeIsInstantaneousdKey = "Results.IsInstantaneous";
        public const string RandomizeResultsSecondaryKey = "Results.ResultsSecondary";
        public const string RandomizeResultsVersionKey = "Results.ResultsVersion";
        public const string RandomizeDebugOnErrorTransactionStepIndexKey = "Results.DebugOnErrorTransactionStepIndex";
        public const string RandomizeTimestampKey = "Results.Timestamp";
        public const string RandomizeTimeZoneIdKey = "Results.TimeZoneId";
        public const string RandomizeUserHostAddressKey = "Results.UserHostAddress";
        public const string RandomizeUtcNowKey = "Results.UtcNow";
        public const string RandomizeVersionKey = "Results.Version";
        /// <summary>
        /// Short keys used in the CPMember attributes on DivisionId, IsInstantaneous,
        /// MonitorTypeValue, ResultsData, ResultsDataSecondary and ResultsId. Renaming one changes
        /// the serialized form.
        /// </summary>
        private const string JsonKeyDivisionId = "D";
        private const string JsonKeyIsInstantaneous = "IN";
        private const string JsonKeyMonitorType = "MT";
        private const string JsonKeyResultsData = "R";
        private const string JsonKeyResultsDataSecondary = "R2";
        private const string JsonKeyResultsId = "ID";
        /// <summary>
        /// Byte constants numbered 1 to 6, in the same order as the CPMember indices of the
        /// properties listed above.
        /// </summary>
        private const byte ByteKeyDivisionId = (byte)1;
        private const byte ByteKeyIsInstantaneous = (byte)2;
        private const byte ByteKeyMonitorType = (byte)3;
        private const byte ByteKeyResultsData = (byte)4;
        private const byte ByteKeyResultsDataSecondary = (byte)5;
        private const byte ByteKeyResultsId = (byte)6;

        /// <summary>
        /// Size argument that ConvertToByteArray passes to BinaryFileUtility.ConvertToByteArray.
        /// </summary>
        private const int DefaultConvertToBytesSize = 8192;

        public const int TimePaddedHours = 2;

        public const int MaxUrlLength = 1000;

        // This is the max length of a step name (eedRealUserTestStep.EventName column) 
        // which can also be the max URL length for eedRealUserTestStepExtended.URL column 
        public const int MaxStepNameLength = 64;
        #endregion Constants

        #region Fields
        private AvailableMonitorType _monitorType;
        private byte _debugOnErrorTransactionStepIndex;
        private byte _resultsVersion;
        private byte _timeZoneId;
        private DateTime _timestamp;
        private int _divisionId;
        private int _machineId;
        private int _partitionId;
        private int _productId;
        private IResultsData _resultsData;
        private IResultsData _resultsDataSecondary;
        /// <summary>
        /// Shared storage behind TestId, ResultsId and InstantaneousId. _isInstantaneous decides
        /// which meaning it currently carries.
        /// </summary>
        private long _resultsId;
        private bool _isInstantaneous;
        /// <summary>
        /// The client address is held in two forms. The UserHostAddress setter fills exactly one of
        /// them depending on Version, and the getter prefers the parsed object.
        /// </summary>
        private IPAddress _userHostAddressObject;
        private bool _isCompressed;
        /// <summary>
        /// Set only by Read. Equals compares the extended header fields only when either side was
        /// read from binary.
        /// </summary>
        private bool _isReadFromBinary;
        /// <summary>
        /// When this has a value, ErrorCode returns it instead of the code derived from the
        /// payload.
        /// </summary>
        private int? _errorCodeOverride;
        private string _userHostAddress;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Picks the run time by family. BGP synthetic types use the payload's report window time.
        /// Other synthetic payloads use their ActualRuntime. Records with no synthetic payload use
        /// the real-user timestamp, which honours the Glimpse override. Reads through
        /// ResultsDataFinal, so a secondary payload wins.
        /// </summary>
        public DateTime ActualRuntime
        {
            get
            {
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                return resultsData != null ? SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType) ? resultsData.ReportWindowTime : resultsData.ActualRuntime : TimestampRealUser;
            }
        }

        /// <summary>
        /// For idempotency purpose.
        /// Is not the same as actual runtime but will have the same value for events in the same test run.
        /// </summary>
        public DateTime ActualRuntimeForIdempotency
        {
            // Differs from ActualRuntime only in the fallback: without a synthetic payload it
            // returns the raw _timestamp and ignores any Glimpse timestamp override.
            get 
            {
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                return resultsData != null ? SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType) ? resultsData.ReportWindowTime : resultsData.ActualRuntime : _timestamp;
            }
        }
        /// <summary>
        /// In case of trace route tests it can be for a child of type BST or BSD
        /// Addresses an issue in BGP where the report window can be off by a few seconds within a 5 minute range
        /// </summary>
        public DateTime Actual5MinuteReportTime
        {
            // Without a synthetic payload, truncates _timestamp to the start of its five-minute
            // slot by dropping the seconds and the minutes past the last multiple of five.
            // Example: 10:37:52 gives 10:35:00, and 10:40:00 stays 10:40:00.
            get
            {
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                return resultsData != null ? resultsData.Actual5MinuteReportTime : _timestamp.Date.AddHours(_timestamp.Hour).AddMinutes(_timestamp.Minute - _timestamp.Minute % 5);
            }
        }

        public BaseSyntheticNodeTestResultsData BaseSyntheticNodeTestResults => ResultsDataFinal as BaseSyntheticNodeTestResultsData;

        /// <summary>
        /// The getter reads through ResultsDataFinal, but the setter always replaces the primary
        /// payload and ignores null. While a secondary payload exists, the getter therefore
        /// reflects the secondary rather than what was just assigned.
        /// </summary>
        public BgpPeerStatusResultsData BgpPeerStatusResults
        {
            get => ResultsDataFinal as BgpPeerStatusResultsData;
            set 
            {
                if (value != null)
                    _resultsData = value;
            }
        }

        /// <summary>
        /// Only browser, emulated and WebSocket monitor types have a step count. Every other type,
        /// and a payload of a different class, yields 0.
        /// </summary>
        public byte CountTransactionSteps
        {
            get
            {
                byte count = 0;
                if (SyntheticUtility.IsSyntheticBrowserOrEmulatedMonitorType(_monitorType) )
                {
                    SyntheticNodeEmulatedTestResultsData resultsData = SyntheticNodeEmulatedTestResults;
                    if (resultsData != null)
                        count = resultsData.CountTransactionSteps;
                }
                else if (SyntheticUtility.IsSyntheticWebSocketMonitorType(_monitorType))
                {
                    SyntheticNodeWebSocketTestResultsData resultsData = SyntheticNodeWebSocketTestResults;
                    if (resultsData != null)
                        count = resultsData.CountTransactionSteps;
                }

                return count;
            }
        }

        /// <summary>
        /// Within this class it is only reset to null, by Read, Randomize and Clear.
        /// </summary>
        public byte? CountTransactionStepsFromKey { get; private set; }

        [DataMember]
        public byte DebugOnErrorTransactionStepIndex
        {
            get { return _debugOnErrorTransactionStepIndex; }
            set { _debugOnErrorTransactionStepIndex = value; }
        }

        /// <summary>
        /// Returns 0 when the final payload does not expose DOM waterfall data.
        /// </summary>
        public int DomTimeMSec
        {
            get
            {
                IDomTestResultsWaterfallData resultsData = DomTestResultsWaterfallData;
                return resultsData != null ? resultsData.DomTimeMSec : 0;
            }
        }

        public IDomTestResultsWaterfallData DomTestResultsWaterfallData
        {
            get
            {
                return ResultsDataFinal as IDomTestResultsWaterfallData;
            }
        }

        [CPMember(1, JsonKey = Results.JsonKeyDivisionId, IsRequired = true)]
        [DataMember]
        public int DivisionId
        {
            get
            {
                return _divisionId;
            }
            set { _divisionId = value; }
        }
        [IgnoreDataMember]
        public int? ErrorCodeOverride
        {
            get
            {
                return _errorCodeOverride;
            }
            set
            {
                _errorCodeOverride = value;
            }
        }

        /// <summary>
        /// The override wins whenever it has a value, even 0. Otherwise the code is
        /// ErrorCodeTransaction of the synthetic payload. Real-user or BGP records without a
        /// synthetic payload get 0.
        /// </summary>
        [DataMember]
        public int ErrorCode
        {
            get
            {
                int code = 0;
                if (!_errorCodeOverride.HasValue)
                {
                    PrimaryBaseSyntheticNodeTestResultsData basisResultsData = PrimaryBaseSyntheticNodeTestResults;
                    if (basisResultsData != null)
                        code = basisResultsData.ErrorCodeTransaction;
                }
                else
                {
                    code = _errorCodeOverride.Value;
                }
                return code;
            }
            set { }
        }

        public bool HasResultsDataSecondary { get { return _resultsDataSecondary != null; } }

        /// <summary>
        /// HasGlimpseData and HasSyntheticNodeData test _resultsData directly, unlike the typed
        /// accessors, so a secondary payload does not affect them.
        /// </summary>
        public bool HasGlimpseData
        {
            get
            {
                return _resultsData != null && _resultsData is GlimpseTestResultsData;
            }
        }

        public bool HasSyntheticNodeData
        {
            get
            {
                return _resultsData != null && _resultsData is PrimaryBaseSyntheticNodeTestResultsData;
            }
        }

        /// <summary>
        /// Shares _resultsId with TestId. Setting 0 only clears the flag and leaves _resultsId
        /// alone; any other value overwrites _resultsId and sets the flag. Example: after TestId =
        /// 42, InstantaneousId = 7 makes both TestId and InstantaneousId read 7. A later
        /// InstantaneousId = 0 leaves TestId at 7 and makes InstantaneousId read 0.
        /// </summary>
        public long InstantaneousId
        {
            get => _isInstantaneous ? _resultsId : 0;
            set
            {
                if (value == 0)
                {
                    _isInstantaneous = false;
                }
                else
                {
                    _resultsId = value;
                    _isInstantaneous = true;
                }
            }
        }

        /// <summary>
        /// False for non-BGP monitor types, and for BGP records whose final payload is not
        /// synthetic.
        /// </summary>
        public bool IsBgpRISLive 
        {
            get
            {
                if (SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType))
                {
                    var psn = PrimaryBaseSyntheticNodeTestResults;
                    if (psn == null)
                    {
                        return false;
                    }
                    return psn.IsBgpRISLive;
                }
                return false;
            }  
        }

        /// <summary>
        /// Setting this directly changes the meaning of _resultsId without touching its value,
        /// unlike the InstantaneousId setter.
        /// </summary>
        [CPMember(2, JsonKey = Results.JsonKeyIsInstantaneous)]
        [DataMember]
        public bool IsInstantaneous { get => _isInstantaneous; set => _isInstantaneous = value; }
        [DataMember]
        public bool IsCompressed { get { return _isCompressed; } set { _isCompressed = value; } }

        /// <summary>
        /// Alias of the inherited Version, exposed as a data member. Setting it changes which
        /// binary layout Write will use and how UserHostAddress is stored.
        /// </summary>
        [DataMember]
        public byte LogVersion
        {
            get { return Version; }
            set { Version = value; }
        }

        /// <summary>
        /// Builds the record key returned by Key, in one of three shapes. Synthetic payloads give
        /// 'TestId,monitor byte,payload key'. Real-user records give 'SiteId,monitor byte,payload
        /// key'. BGP peer status records give 'DivisionId,monitor byte,location id,sortable
        /// timestamp'. Example: TestId 42 with payload key K yields '42,&lt;monitor byte&gt;,K'.
        /// Any other case returns an empty string.
        /// </summary>
        public string KeyString
        {
            get
            {
                string key = string.Empty;
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                if (resultsData != null)
                {
                    key = $"{TestId},{(byte)_monitorType},{resultsData.KeyString}";
                }
                else if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
                {
                    GlimpseTestResultsData ruResultsData = GlimpseTestResults;
                    if (ruResultsData != null)
                        key = $"{ruResultsData.SiteId},{(byte)_monitorType},{ruResultsData.KeyString}";
                }
                else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
                {
                    BgpPeerStatusResultsData bgpResultsData = BgpPeerStatusResults;
                    if (bgpResultsData != null)
                        key = $"{DivisionId},{(byte)_monitorType},{bgpResultsData.SyntheticLocationId},{bgpResultsData.Timestamp.GetString(DateTimeUtility.Format.Sortable)}";
                }

                return key;
            }
        }

        /// <summary>
        /// Same branches as KeyString with the leading id removed. For BGP the location id is
        /// dropped as well, leaving 'monitor byte,sortable timestamp'.
        /// </summary>
        public string KeyStringWithoutId
        {
            get 
            {
                string key = string.Empty;
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                if (resultsData != null)
                {
                    key = $"{(byte)_monitorType},{resultsData.KeyString}";
                }
                else if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
                {
                    GlimpseTestResultsData ruResultsData = GlimpseTestResults;
                    if (ruResultsData != null)
                        key = $"{(byte)_monitorType},{ruResultsData.KeyString}";
                }
                else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
                {
                    BgpPeerStatusResultsData bgpResultsData = BgpPeerStatusResults;
                    if (bgpResultsData != null)
                        key = $"{(byte)_monitorType},{bgpResultsData.Timestamp.GetString(DateTimeUtility.Format.Sortable)}";
                }

                return key;
            }
        }

        [DataMember]
        public int MachineId
        {
            get
            {
                return _machineId;
            }
            set { _machineId = value; }
        }
        [IgnoreDataMember]
        public int? MaxTestTimeSecOverride{ get; set; }

        [CPMember(3, JsonKey = Results.JsonKeyMonitorType, IsRequired = true)]
        [DataMember]
        public AvailableMonitorType MonitorTypeValue
        {
            get { return _monitorType; }
            set { _monitorType = value; }
        }

        /// <summary>
        /// Set by AdjustFutureTimestamp to the value before clamping. Write and Read carry it only
        /// for version 7 or versions above 17.
        /// </summary>
        public DateTime? OriginalActualRuntime { get; private set; }

        [DataMember]
        public int PartitionId
        {
            get
            {
                return _partitionId;
            }
            set
            {
                _partitionId = value;
            }
        }
        /// <summary>
        /// Central typed accessor used by most derived properties. It reads through
        /// ResultsDataFinal, so the secondary payload is returned when present. The setter replaces
        /// only the primary payload and ignores null.
        /// </summary>
        [DataMember]
        public PrimaryBaseSyntheticNodeTestResultsData PrimaryBaseSyntheticNodeTestResults
        {
            get
            {
                return ResultsDataFinal as PrimaryBaseSyntheticNodeTestResultsData;
            }
            set { if (value != null) _resultsData = value; }
        }

        [IgnoreDataMember]
        public GlimpseTestResultsData GlimpseTestResults
        {
            get
            {
                return ResultsDataFinal as GlimpseTestResultsData;
            }
            set
            {
                if (value != null)
                    _resultsData = value;
            }
        }

        /// <summary>
        /// Synthetic records report their payload's window time. Other records truncate the
        /// real-user timestamp to the hour, so 10:37:52 gives 10:00:00. The setter writes the
        /// window time when there is a synthetic payload; otherwise it overwrites _timestamp, which
        /// the getter then truncates.
        /// </summary>
        public DateTime ReportTimestamp
        {
            get
            {
                DateTime reportWindowTime;
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                if (resultsData != null)
                {
                    reportWindowTime = resultsData.ReportWindowTime;
                }
                else
                {
                    DateTime timestampRU = TimestampRealUser;
                    reportWindowTime = timestampRU.Date.AddHours(timestampRU.Hour);
                }

                return reportWindowTime;
            }
            set
            {
                PrimaryBaseSyntheticNodeTestResultsData synResults = PrimaryBaseSyntheticNodeTestResults;
                if (synResults != null)
                    synResults.ReportWindowTime = value;
                else
                    _timestamp = value;
            }
        }

        [DataMember]
        public int ProductId
        {
            get
            {
                return _productId;
            }
            set { _productId = value; }
        }

        /// <summary>
        /// Reads and writes the primary payload directly. The getter returns 0 and the setter does
        /// nothing when that payload is not Glimpse data.
        /// </summary>
        public int SiteId
        {
            get
            {
                var ruResultsData = _resultsData as GlimpseTestResultsData;
                return ruResultsData != null ? ruResultsData.SiteId : 0;
            }
            set
            {
                var ruResultsData = _resultsData as GlimpseTestResultsData;
                if (ruResultsData != null)
                    ruResultsData.SiteId = value;
            }
        }

        /// <summary>
        /// Returns 0 when the final payload is not synthetic.
        /// </summary>
        public short SyntheticLocationId
        {
            get
            {
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                return resultsData != null ? resultsData.SyntheticLocationId : (short)0;
            }
        }

        public int SyntheticLocationIdSecondary => PrimaryBaseSyntheticNodeTestResults?.SyntheticLocationIdSecondary ?? 0;

        public SyntheticNodeEmulatedTestResultsData SyntheticNodeEmulatedTestResults
        {
            get { return ResultsDataFinal as SyntheticNodeEmulatedTestResultsData; }
        }

        public SyntheticNodeSingleObjectTestResultsData SyntheticNodeSingleObjectTestResults
        {
            get { return ResultsDataFinal as SyntheticNodeSingleObjectTestResultsData; }
        }

        public SyntheticNodeTestResultsData SyntheticNodeTestResults
        {
            get { return ResultsDataFinal as SyntheticNodeTestResultsData; }
        }

        public SyntheticNodeSslTestResultsData SyntheticNodeSslTestResults
        {
            get { return ResultsDataFinal as SyntheticNodeSslTestResultsData; }
        }

        public SyntheticNodeMqttTestResultsData SyntheticNodeMqttTestResults
        {
            get { return ResultsDataFinal as SyntheticNodeMqttTestResultsData; }
        }

        public SyntheticNodeWebSocketTestResultsData SyntheticNodeWebSocketTestResults
        {
            get { return ResultsDataFinal as SyntheticNodeWebSocketTestResultsData; }
        }

        public ITestResultsStepData TransactionTestResults
        {
            get
            {
                return ResultsDataFinal as ITestResultsStepData;
            }
        }

        [CPMember(6, JsonKey = Results.JsonKeyResultsId, IsRequired = true)]
        [DataMember]
        public long ResultsId
        {
            get
            {
                return _resultsId;
            }
            set
            {
                _resultsId = value;
            }
        }

        [CPMember(4, JsonKey = Results.JsonKeyResultsData, IsRequired = true, IsNullable = false)]
        public IResultsData ResultsData
        {
            get { return _resultsData; }
            set { _resultsData = value; }
        }

        /// <summary>
        /// Returns the secondary payload if present, else the primary. Most typed accessors go
        /// through here, so attaching a secondary payload changes what they return.
        /// </summary>
        public IResultsData ResultsDataFinal
        {
            get
            {
                return _resultsDataSecondary ?? _resultsData;
            }
        }

        [CPMember(5, JsonKey = Results.JsonKeyResultsDataSecondary)]
        public IResultsData ResultsDataSecondary
        {
            get { return _resultsDataSecondary; }
            set { _resultsDataSecondary = value; }
        }

        /// <summary>
        /// Same storage as ResultsId and, when IsInstantaneous is set, InstantaneousId.
        /// </summary>
        public long TestId
        {
            get
            {
                return _resultsId;
            }
            set { _resultsId = value; }
        }

        /// <summary>
        /// Null when there is no synthetic payload; otherwise the payload's Name.
        /// </summary>
        public string TestUrl
        {
            get
            {
                string url = null;
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                if (resultsData != null)
                    url = resultsData.Name;
                return url;
            }
        }

        public ITestResultsData TestResultsData
        {
            get
            {
                return ResultsDataFinal as ITestResultsData;
            }
        }

        public ITestResultsWaterfallData TestResultsWaterfallData
        {
            get
            {
                return ResultsDataFinal as ITestResultsWaterfallData;
            }
        }

        public int TotalTimeMSec
        {
            get
            {
                ITestResultsData resultsData = TestResultsData;
                return resultsData != null ? resultsData.TotalTimeMSec : 0;
            }
        }
        /// <summary>
        /// ResultsVersion and TestVersion are two names for _resultsVersion. It is only written to
        /// the binary record at version 2 and below, and Randomize zeroes it above that.
        /// </summary>
        [DataMember]
        public byte ResultsVersion
        {
            get { return _resultsVersion; }
            set { _resultsVersion = value; }
        }

        public byte TestVersion
        {
            get { return _resultsVersion; }
            set { _resultsVersion = value; }
        }

        [DataMember]
        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set { _timestamp = value; }
        }

        /// <summary>
        /// Real-user timestamp: the Glimpse record's override when present, else _timestamp.
        /// </summary>
        public DateTime TimestampRealUser
        {
            get
            {
                return TimestampRealUserOverride ?? _timestamp;
            }
        }

        public DateTime? TimestampRealUserOverride
        {
            get
            {
                return GlimpseTestResults?.Record?.TimestampOverrideUtc;
            }
        }

        /// <summary>
        /// Like ResultsVersion, this is only part of the binary record at version 2 and below.
        /// </summary>
        [DataMember]
        public byte TimeZoneId
        {
            get { return _timeZoneId; }
            set { _timeZoneId = value; }
        }

        [DataMember]
        public string UserHostAddress
        {
            get
            {
                // Prefer using the IPAddress object.
                return _userHostAddressObject != null ? _userHostAddressObject.ToString() : _userHostAddress;
            }
            set
            {
                if (value != null)
                {
                    if (Version > 2)
                    {
                        IPAddress.TryParse(value, out _userHostAddressObject);
                        _userHostAddress = null;
                    }
                    else
                    {
                        //WriteVarString1 with 255 limit.
                        ConfigParameter.SetMember(ref _userHostAddress, value, 255, "TestResults.UserHostAddress", ConfigParameter.SetMemberOptions.None);
                        _userHostAddressObject = null;
                    }
                }
                else
                {
                    _userHostAddress = null;
                    _userHostAddressObject = null;
                }
            }
        }

        // DataMember is used for serialization and DataContract to serilaize as DataContract
        [DataMember(Name = "UserHostAddressObject")]
        public FrameworkIPAddress UserHostAddressObjectForSerliazation
        {
            // Bridges the parsed address to and from FrameworkIPAddress for data-contract
            // serialization. Only the object form is exchanged, so an address held in the string
            // field does not travel through this member.
            get { return FrameworkIPAddress.FromIPAddress(_userHostAddressObject); }
            set { _userHostAddressObject = FrameworkIPAddress.ToIPAddress(value); }
        }

        public IPAddress UserHostAddressObject
        {
            get { return _userHostAddressObject; }
            set { _userHostAddressObject = value; }
        }

        /// <summary>
        /// Derives waterfall flags from the synthetic payload; records without one get no flags.
        /// Secondary marks the presence of a secondary payload. DNS experience and DNS direct
        /// records flag their own ping and trace route. Other types flag ping, trace route and DNS
        /// trace found on the debug-on-error data, with the ping flag suppressed for Host monitors.
        /// </summary>
        public AvailableSyntheticNodeWaterfallFlags WaterfallFlags
        {
            get
            {
                AvailableSyntheticNodeWaterfallFlags flags = 0;
                PrimaryBaseSyntheticNodeTestResultsData resultsData = PrimaryBaseSyntheticNodeTestResults;
                IDebugOnErrorTestResultsData resultsDataDebugOnError = null;
                if (resultsData != null)
                {
                    if (_resultsDataSecondary != null)
                        flags |= AvailableSyntheticNodeWaterfallFlags.Secondary;

                    switch (_monitorType)
                    {
                        case AvailableMonitorType.DnsExperience:
                        case AvailableMonitorType.DnsDirect:
                            {
                                var resultsDataDnsTrace = resultsData as SyntheticNodeDnsTraceTestResultsData;
                                if (resultsDataDnsTrace != null)
                                {
                                    if (resultsDataDnsTrace.Ping != null)
                                        flags |= AvailableSyntheticNodeWaterfallFlags.Ping;
                                    if (resultsDataDnsTrace.TraceRoute != null)
                                        flags |= AvailableSyntheticNodeWaterfallFlags.TraceRoute;
                                }
                            }
                            break;
                        default:
                            resultsDataDebugOnError = resultsData as IDebugOnErrorTestResultsData;
                            if (resultsDataDebugOnError != null)
                            {
                                if (((IPingData)resultsDataDebugOnError).Ping != null && _monitorType != AvailableMonitorType.Host)
                                    flags |= AvailableSyntheticNodeWaterfallFlags.Ping;
                                if (((ITraceRouteData)resultsDataDebugOnError).TraceRoute != null)
                                    flags |= AvailableSyntheticNodeWaterfallFlags.TraceRoute;
                                if (((IDnsTraceData)resultsDataDebugOnError).DnsTrace != null)
                                    flags |= AvailableSyntheticNodeWaterfallFlags.DnsTrace;
                            }
                            break;
                    }

                    // resultsDataDebugOnError is still null in the DNS cases, so they always reach
                    // the HasError check. A base payload whose transaction was not loaded is
                    // flagged as both Error and Failure. A loaded one gets ErrorTransaction when
                    // HasObjectContentSystemFailureTransaction or HasTransactionFailureTransaction
                    // is set, and Error when HasErrorTransaction is set.
                    var resultsDataBase = resultsDataDebugOnError as BaseSyntheticNodeTestResultsData;
                    if (resultsDataBase != null)
                    {
                        if (resultsDataBase.HasLoadedTransaction)
                        {
                            if (resultsDataBase.HasObjectContentSystemFailureTransaction || resultsDataBase.HasTransactionFailureTransaction)
                                flags |= AvailableSyntheticNodeWaterfallFlags.ErrorTransaction;
                            if (resultsDataBase.HasErrorTransaction)
                                flags |= AvailableSyntheticNodeWaterfallFlags.Error;
                        }
                        else
                        {
                            flags |= AvailableSyntheticNodeWaterfallFlags.Error | AvailableSyntheticNodeWaterfallFlags.Failure;
                        }
                    }
                    else if (resultsData.HasError)
                    {
                        flags |= AvailableSyntheticNodeWaterfallFlags.Failure;
                    }
                }
                return flags;
            }
        }

        /// <summary>
        /// Within this class it is only reset to null, by Read, Randomize and Clear.
        /// </summary>
        public AvailableSyntheticNodeWaterfallFlags? WaterfallFlagsFromKey { get; private set; }

        #region IBaseVersionedCompare members
        /// <summary>
        /// Reports CurrentVersionValue to the versioned base class.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return Results.CurrentVersionValue; }
        }
        #endregion IBaseVersionedCompare members

        #region IKey Members
        /// <summary>
        /// Returns KeyString by default, which is empty for records that match none of its
        /// branches.
        /// </summary>
        public virtual object Key
        {
            get
            {
                return KeyString;
            }
        }
        #endregion IKey Members

        /// <summary>
        /// Read sets ContentLength to the record's byte size, and sets ContentLengthDecompressed
        /// only for compressed records. Write sets neither.
        /// </summary>
        public int ContentLength { get; set; }

        public int ContentLengthDecompressed { get; set; }
        public byte[] DataBytes { get; set; }

        /// <summary>
        /// Set by the constructors that derive ping, trace route, DNS trace and Wifi records from a
        /// primary result; a destination ping sets IsDestinationPing instead.
        /// </summary>
        public bool IsAdditionalMonitorType { get; set; }

        public bool IsDestinationPing { get; set; }

        public bool IsDirty { get; set; }
        public bool IsRealTimeCached { get; set; }

        public bool IsSLAPurged { get; set; }

        public int NewPartitionId { get; set; }

        /// <summary>
        /// Back-reference to the record an additional monitor record was derived from. It is null
        /// for records built any other way, including copies and records filled by Read.
        /// </summary>
        public Results ResultsPrimaryRecord { get; private set; }

        #endregion Properties

        #region PublicMethods

        /// <summary>
        /// Builds the same 'monitor byte,payload key' shape as KeyStringWithoutId from raw ids and
        /// a window time, without needing a Results instance.
        /// </summary>
        public static string GetKeyStringWithoutId(AvailableMonitorType monitorType, int nodeId, int nodeDestinationId, DateTime reportWindowTime)
        {
            return $"{(byte)monitorType},{PrimaryBaseSyntheticNodeTestResultsData.GetKey(nodeId, nodeDestinationId, reportWindowTime)}";
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, Results.RandomizeVersionKey);
        }

        /// <summary>
        /// Clears the reader, which also drops its payloads, then copies the writer's Version and
        /// header fields onto it. Fields that a given version leaves out of the binary record, such
        /// as _resultsVersion and _timeZoneId above version 2, therefore already agree when the two
        /// are compared. Both arguments must be Results instances.
        /// </summary>
        public static void PrepareReaderWriterComparison(Object reader, Object writer)
        {
            Results resultsReader = reader as Results;
            Results resultsWriter = writer as Results;

            resultsReader.Clear();

            resultsReader.Version = resultsWriter.Version;
            resultsReader._resultsId = resultsWriter._resultsId;
            resultsReader._resultsVersion = resultsWriter._resultsVersion;
            resultsReader._monitorType = resultsWriter._monitorType;
            resultsReader._timeZoneId = resultsWriter._timeZoneId;
            resultsReader._timestamp = resultsWriter._timestamp;
            resultsReader._divisionId = resultsWriter._divisionId;
            resultsReader._machineId = resultsWriter._machineId;
            resultsReader._partitionId = resultsWriter._partitionId;
            resultsReader._productId = resultsWriter._productId;
            resultsReader._userHostAddress = resultsWriter._userHostAddress;
            resultsReader._userHostAddressObject = resultsWriter._userHostAddressObject;
        }

        /// <summary>
        /// Any argument that is not a Results returns -1, so this instance orders before it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Reviewed. Suppression is OK here.")]
        public int CompareTo(Object other)
        {
            Results resultsOther = other as Results;

            return resultsOther != null ? CompareTo(resultsOther) : -1;
        }

        /// <summary>
        /// Orders by division first, then by family. Real-user records compare Glimpse data, then
        /// the cache flag, effective timestamp and remaining Glimpse fields. BGP peer status
        /// records compare their payloads. Everything else compares the instantaneous flag, the
        /// shared id, the synthetic payload, the cache flag, fields beyond the window time, and
        /// finally the timestamp. When either side lacks the expected payload, the cache flag and
        /// timestamp decide. The family comes from this instance's monitor type only.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Reviewed. Suppression is OK here.")]
        public int CompareTo(Results other)
        {
            int res = _divisionId.CompareTo(other._divisionId);
            if (res == 0)
            {
                if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
                {
                    GlimpseTestResultsData ruResults = GlimpseTestResults;
                    GlimpseTestResultsData ruResultsOther = other.GlimpseTestResults;
                    if (ruResults != null && ruResultsOther != null)
                    {
                        res = ruResults.CompareTo(ruResultsOther);
                        if (res == 0)
                        {
                            res = CompareToRealTimeCached(other);
                            if (res == 0)
                            {
                                res = CompareToTimestampRealUser(ruResults, ruResultsOther, other);
                                if (res == 0)
                                    res = ruResults.CompareToBeyondSiteId(ruResultsOther);
                            }
                        }
                    }
                    else
                    {
                        res = CompareToRealTimeCachedTimestamp(other);
                    }
                }
                else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
                {
                    BgpPeerStatusResultsData bgpResults = BgpPeerStatusResults;
                    BgpPeerStatusResultsData bgpResultsOther = other.BgpPeerStatusResults;
                    if (bgpResults != null && bgpResultsOther != null)
                        res = bgpResults.CompareTo(bgpResultsOther);
                    else
                        res = CompareToRealTimeCachedTimestamp(other);
                }
                else
                {
                    res = _isInstantaneous.CompareTo(other._isInstantaneous);
                    if (res == 0)
                        res = _resultsId.CompareTo(other._resultsId);
                    if (res == 0)
                    {
                        PrimaryBaseSyntheticNodeTestResultsData primaryResults = PrimaryBaseSyntheticNodeTestResults;
                        PrimaryBaseSyntheticNodeTestResultsData primaryResultsOther = other.PrimaryBaseSyntheticNodeTestResults;
                        if (primaryResults != null && primaryResultsOther != null)
                        {
                            res = primaryResults.CompareTo(primaryResultsOther);
                            if (res == 0)
                            {
                                res = CompareToRealTimeCached(other);
                                if (res == 0)
                                {
                                    res = primaryResults.CompareToBeyondReportWindowTime(primaryResultsOther);
                                    if (res == 0)
                                        res = CompareToTimestamp(other);
                                }
                            }
                        }
                        else
                        {
                            res = CompareToRealTimeCachedTimestamp(other);
                        }
                    }
                }
            }
            return res;
        }

        public int CompareToTimestamp(Results other)
        {
            return _timestamp.CompareTo(other._timestamp);
        }

        /// <summary>
        /// Uses each Glimpse record's timestamp override when present, falling back to that
        /// record's own _timestamp.
        /// </summary>
        public int CompareToTimestampRealUser(GlimpseTestResultsData ruResults, GlimpseTestResultsData ruResultsOther, Results other)
        {
            DateTime timestamp = ruResults.Record?.TimestampOverrideUtc ?? _timestamp;
            DateTime timestampOther = ruResultsOther.Record?.TimestampOverrideUtc ?? other._timestamp;
            return timestamp.CompareTo(timestampOther);
        }

        /// <summary>
        /// The operands are reversed so that a cached record sorts before an uncached one. Example:
        /// this cached and other not gives false.CompareTo(true), which is negative.
        /// </summary>
        public int CompareToRealTimeCached(Results other)
        {
            return other.IsRealTimeCached.CompareTo(IsRealTimeCached);
        }

        public int CompareToRealTimeCachedTimestamp(Results other)
        {
            int res = CompareToRealTimeCached(other);
            if (res == 0)
                res = CompareToTimestamp(other);
            return res;
        }

        #region BinaryVersionedItem
        /// <summary>
        /// Layout: base header, then from version 4 the compression flag on the outer writer. When
        /// compressed, every following body field goes into a memory stream that is appended as one
        /// compressed blob; otherwise the fields go straight to diskWriter. The field order must
        /// mirror Read exactly.
        /// </summary>
        public override void Write(BinaryWriter diskWriter)
        {
            MemoryStream compressedStream = null;
            BinaryWriter diskWriterInput = diskWriter;
            BinaryWriter diskWriterOutput = diskWriter;

            base.Write(diskWriterOutput);
            byte version = Version;
            if (version > 3)
            {
                diskWriterOutput.Write(_isCompressed);
                if (_isCompressed)
                {
                    // A fresh memory stream is used per call; its bytes are emitted near the end
                    // through WriteVarBinary4Compressed.
                    compressedStream = new MemoryStream();
                    diskWriterInput = new BinaryWriter(compressedStream);
                }
            }
            BinaryFileUtility.WriteDateTime(diskWriterInput, _timestamp);
            diskWriterInput.Write(_machineId);
            // Version 2 and below put the id and results version before the monitor type. Later
            // versions drop the results version and move the id after the product id, for
            // synthetic types only.
            if (version > 2)
            {
                diskWriterInput.Write((byte)_monitorType);
            }
            else
            {
                diskWriterInput.Write(_resultsId);
                diskWriterInput.Write(_resultsVersion);
                diskWriterInput.Write((byte)_monitorType);
            }
            diskWriterInput.Write(_partitionId);
            diskWriterInput.Write(_divisionId);
            // This flag decides whether product id, id and the secondary block are stored. Read
            // recomputes it from the monitor type it has just read, so both sides branch
            // identically.
            bool isSynthetic = SyntheticUtility.IsSyntheticMonitorType(_monitorType, false);
            if (isSynthetic)
            {
                diskWriterInput.Write(_productId);
                if (version > 2)
                    diskWriterInput.Write(_resultsId);
            }

            // Above version 2 the address is stored as raw IPAddress bytes via WriteVarBinary1,
            // null when no parsed address exists. The string form and time zone id are stored only
            // at 2 and below.
            if (version > 2)
            {
                BinaryFileUtility.WriteVarBinary1(diskWriterInput, _userHostAddressObject?.GetAddressBytes());
            }
            else
            {
                if (!isSynthetic)
                    diskWriterInput.Write(_productId);
                diskWriterInput.Write(_timeZoneId);
                BinaryFileUtility.WriteVarString1(diskWriterInput, _userHostAddress);
            }
            // Requires a payload; the payload writes its own layout.
            _resultsData.Write(diskWriterInput);
            // Non-synthetic records at version 3 and above have no secondary block at all, not
            // even the presence flag.
            if (isSynthetic || version <= 2)
            {
                bool hasResultsDataSecondary = _resultsDataSecondary != null;
                diskWriterInput.Write(hasResultsDataSecondary);
                if (hasResultsDataSecondary)
                    _resultsDataSecondary.Write(diskWriterInput);
                if (version > 1)
                    diskWriterInput.Write(_debugOnErrorTransactionStepIndex);
            }
            // The instantaneous flag is stored from version 5. OriginalActualRuntime is stored
            // only for version 7 or versions above 17, and Read and Randomize use the same test.
            // Example: version 18 writes it, version 8 does not.
            if (version > 3)
            {
                if (version > 4)
                {
                    diskWriterInput.Write(_isInstantaneous);
                    //version 7 and 18-20 have a bug ,in this case we need to read and write it
                    if (version > 17 || version == 7)
                    {
                        BinaryFileUtility.WriteNullable(diskWriterInput, OriginalActualRuntime);
                    }
                }
                // The compressed blob and the end-of-record marker go to the outer writer, because
                // diskWriterInput points at the memory stream.
                if (_isCompressed)
                    BinaryFileUtility.WriteVarBinary4Compressed(diskWriter, compressedStream.ToArray());
            }
            BinaryFileUtility.WriteEndOfRecord(diskWriter);
        }

        /// <summary>
        /// Mirror of Write. It resets the fields a record might not contain, so nothing carries
        /// over from an earlier Read into a reused instance. It also marks the instance as read
        /// from binary, which Equals checks.
        /// </summary>
        public override void Read(BinaryReader diskReader)
        {
            BinaryReader diskReaderOutput = diskReader;
            Stream diskReaderStream = diskReader.BaseStream;
            // The start position is remembered only on seekable streams, so ContentLength can be
            // measured at the end.
            long startPosition = diskReaderStream.CanSeek ? diskReaderStream.Position : 0;
            _isReadFromBinary = true;

            base.Read(diskReaderOutput);
            byte version = Version;
            _isCompressed = false;
            _isInstantaneous = false;
            ContentLengthDecompressed = 0;
            CountTransactionStepsFromKey = null;
            WaterfallFlagsFromKey = null;
            if (version > 3)
            {
                // The flag was written to the outer stream before compression, so it is read here
                // before switching readers. When set, the rest of the body is read from a reader
                // over the returned byte array.
                _isCompressed = diskReaderOutput.ReadBoolean();
                if (_isCompressed)
                {
                    byte[] compressedData = null;
                    BinaryFileUtility.ReadVarBinary4Compressed(diskReaderOutput, ref compressedData);
                    MemoryStream compressedStream = new MemoryStream(compressedData);
                    BinaryReader compressedReader = new BinaryReader(compressedStream);
                    diskReaderOutput = compressedReader;
                    // Example: a 500-byte array gives 503, and the same value becomes
                    // ContentLength.
                    ContentLengthDecompressed = compressedData.Length + 3;//3 for the isCompressed bool and VarBinary 16bit header
                    ContentLength = ContentLengthDecompressed;
                }
            }
            BinaryFileUtility.ReadDateTime(diskReaderOutput, ref _timestamp);
            _machineId = diskReaderOutput.ReadInt32();
            if (version > 2)
            {
                _monitorType = (AvailableMonitorType)diskReaderOutput.ReadByte();
            }
            else
            {
                _resultsId = diskReaderOutput.ReadInt64();
                _resultsVersion = diskReaderOutput.ReadByte();
                _monitorType = (AvailableMonitorType)diskReaderOutput.ReadByte();
            }
            _partitionId = diskReaderOutput.ReadInt32();
            _divisionId = diskReaderOutput.ReadInt32();
            bool isSynthetic = SyntheticUtility.IsSyntheticMonitorType(_monitorType, false);//including wifi.
            if (isSynthetic)
            {
                _productId = diskReaderOutput.ReadInt32();
                if (version > 2)
                    _resultsId = diskReaderOutput.ReadInt64();
            }
            else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
            {
                // BGP peer status records store no id, so the id is set equal to the division id,
                // as Randomize also does.
                _resultsId = _divisionId;
            }

            // New version we're saving as net ip address, else lets stick to what we've been reading.
            if (version > 2)
            {
                byte[] ipAddressBytes = null;
                BinaryFileUtility.ReadVarBinary1(diskReaderOutput, ref ipAddressBytes);
                // A missing address reads back as null rather than as an IPAddress.
                _userHostAddressObject = ipAddressBytes == null ? null : new IPAddress(ipAddressBytes);
            }
            else
            {
                if (!isSynthetic)
                    _productId = diskReaderOutput.ReadInt32();
                _timeZoneId = diskReaderOutput.ReadByte();
                BinaryFileUtility.ReadVarString1(diskReaderOutput, ref _userHostAddress);
            }
            // The payload class comes from the monitor type just read. Real-user data at version 2
            // or below makes CreateTestResultsData throw InvalidDataException.
            CreateTestResultsData(ref _resultsData);
            _resultsData.Read(diskReaderOutput);
            bool hasResultsDataSecondary;
            // Cleared first, so an instance reused for a record without secondary data does not
            // keep the previous one.
            _resultsDataSecondary = null;
            if (isSynthetic || version <= 2)
            {
                hasResultsDataSecondary = diskReaderOutput.ReadBoolean();
                if (hasResultsDataSecondary)
                {
                    CreateTestResultsData(ref _resultsDataSecondary);
                    _resultsDataSecondary.Read(diskReaderOutput);
                }
                _debugOnErrorTransactionStepIndex = 0;
                if (version > 1)
                    _debugOnErrorTransactionStepIndex = diskReaderOutput.ReadByte();
            }
            if (version > 4)
            {
                // Gated exactly as in Write: the flag from version 5, and the nullable run time
                // for version 7 or above 17.
                _isInstantaneous = diskReaderOutput.ReadBoolean();
                //version 7 and 18-20 have a bug ,in this case we need to read and write it
                if (version > 17 || version == 7)
                {
                    DateTime? originalActualRuntime = new DateTime?();
                    BinaryFileUtility.ReadNullable(diskReaderOutput, ref originalActualRuntime);
                    OriginalActualRuntime = originalActualRuntime;
                }
            }
            // The end-of-record marker is read from the outer reader, matching Write.
            BinaryFileUtility.ReadEndOfRecord(diskReader);

            // Uncompressed records measure their size as the distance read on seekable streams; on
            // non-seekable streams ContentLength becomes 0.
            if (ContentLengthDecompressed == 0)
            {
                if (diskReaderStream.CanSeek)
                    ContentLength = (int)(diskReaderStream.Position - startPosition);
                else
                    ContentLength = 0;
            }
        }
        #endregion BinaryVersionedItem

        #region IMonitorRecordContent members
        /// <summary>
        /// Renders the header fields as an HTML key-value table for monitor output, linking ids to
        /// their feeder jobs. It then embeds each payload's own monitor content. Error-Code appears
        /// only when ErrorCode is non-zero.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            int errorCode;
            HtmlWriter monitorContent = new HtmlWriter();
            monitorContent.TableKeyValueRecord("Version", Version);
            monitorContent.TableKeyValueRecord("Timestamp (UTC)", _timestamp.GetString(DateTimeUtility.Format.SqlServer));
            if (OriginalActualRuntime != null)
            {
                // The label depends on whether the clamped time was a synthetic run time or the
                // plain timestamp, matching the two branches of AdjustFutureTimestamp.
                string label = PrimaryBaseSyntheticNodeTestResults == null ? "Original Timestamp (UTC)" : "Original Actual Runtime (UTC)";
                monitorContent.TableKeyValueRecord(label, OriginalActualRuntime.Value.GetString(DateTimeUtility.Format.SqlServer));
            }
            monitorContent.TableKeyValueRecord(!_isInstantaneous ? "Test -ID" : "Instantaneous-Id", _resultsId);
            monitorContent.TableKeyValueRecord("Test-Version", _resultsVersion);
            monitorContent.TableKeyValueRecord("TimeZone-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederTimeZoneJob.Instance, _timeZoneId, ((AvailableTimeZone)_timeZoneId).ToString()));
            monitorContent.TableKeyValueRecord("Partition-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederPartitionJob.Instance, _partitionId));
            monitorContent.TableKeyValueRecord("Machine-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineId));
            monitorContent.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance, _divisionId));
            monitorContent.TableKeyValueRecord("Product-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, _productId));
            monitorContent.TableKeyValueRecord("Monitor-Type", SyntheticUtility.GetMonitorTypeAcronym(_monitorType));
            monitorContent.TableKeyValueRecord("User-Host-Address", UserHostAddress ?? "&nbsp;");
            if (0 != (errorCode = ErrorCode))
            {
                monitorContent.TableKeyValueRecord("Error-Code", errorCode);
            }
            if (_resultsData != null)
            {
                monitorContent.TableKeyValueRecord("Results-Data", _resultsData.GetMonitorContent(format));
            }
            if (_resultsDataSecondary != null)
            {
                monitorContent.TableKeyValueRecord("Results-Data-Secondary", _resultsDataSecondary.GetMonitorContent(format));
            }
            return monitorContent.ToString();
        }
        #endregion IMonitorRecordContent members

        #region ICloneable members
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Reviewed. Suppression is OK here.")]
        public Object Clone()
        {
            return new Results(this);
        }

        #endregion ICloneable members

        #region IEquatable<Result> Members
        /// <summary>
        /// Always compares the identity fields. The remaining header fields are compared only when
        /// at least one side came from Read, and then the payloads are compared by family.
        /// Real-user payloads are compared only above version 2 and BGP payloads only above 4, so
        /// below those versions matching headers are enough. BGP payloads are compared through the
        /// accessor, so final payloads are used there.
        /// </summary>
        public bool Equals(Results other)
        {
            if (other == null)
                return false;

            bool equals = base.Equals(other) &&
                _resultsId.Equals(other._resultsId) &&
                _isInstantaneous.Equals(other._isInstantaneous) && 
                _resultsVersion.Equals(other._resultsVersion) &&
                _monitorType.Equals(other._monitorType) &&
                _debugOnErrorTransactionStepIndex.Equals(other._debugOnErrorTransactionStepIndex);
            bool equalsMore = _isReadFromBinary || other._isReadFromBinary;// comparing runtime value and value read from binary where some fields do not exist and end up with a difference.
            if (equals && equalsMore)
                equals = _timeZoneId.Equals(other._timeZoneId) &&
                    _timestamp.Equals(other._timestamp) &&
                    _divisionId.Equals(other._divisionId) &&
                    _machineId.Equals(other._machineId) &&
                    _partitionId.Equals(other._partitionId) &&
                    _productId.Equals(other._productId) &&
                    String.Equals(_userHostAddress, other._userHostAddress) &&
                    ((_userHostAddressObject != null && other._userHostAddressObject != null && String.Equals(_userHostAddressObject.ToString(), other._userHostAddressObject.ToString())) || (_userHostAddressObject == null && other._userHostAddressObject == null)) &&
                    _isCompressed.Equals(other._isCompressed) &&
                    OriginalActualRuntime.Equals(other.OriginalActualRuntime);

            if (equals)
            {
                if (SyntheticUtility.IsRealUserMonitorType(_monitorType))
                {
                    if (Version > 2)
                        equals = ObjectUtility.Equals((GlimpseTestResultsData)_resultsData, (GlimpseTestResultsData)other._resultsData);
                }
                else if (SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType))
                {
                    if (Version > 4)
                        equals = ObjectUtility.Equals(BgpPeerStatusResults, other.BgpPeerStatusResults);
                }
                else
                {
                    equals = ObjectUtility.Equals((PrimaryBaseSyntheticNodeTestResultsData)_resultsData, (PrimaryBaseSyntheticNodeTestResultsData)other._resultsData);
                    if (equals)
                        equals = ObjectUtility.Equals((PrimaryBaseSyntheticNodeTestResultsData)_resultsDataSecondary, (PrimaryBaseSyntheticNodeTestResultsData)other._resultsDataSecondary);
                }
            }
            return equals;
        }
        #endregion IEquatable Members

        #region IRandomize Members
        /// <summary>
        /// Chooses the version first, then fills only fields that Write stores for that version and
        /// zeroes the rest. The version-gated blocks here must stay aligned with Write and Read.
        /// </summary>
        public void Randomize(IDictionary<string, MivoRia.Common.Core.Randomize.RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte randomizedVersion = Version;
            _monitorType = (AvailableMonitorType)RandomizeUtility.RandomInt(parameters, RandomizeMonitorType);
            bool isBgp = SyntheticUtility.IsBgpPeerStatusMonitorType(_monitorType);
            // BGP peer status records are not generated below MinVersionValueForBgpPushStatus, so
            // Path is used instead.
            if (isBgp && randomizedVersion < MinVersionValueForBgpPushStatus) _monitorType = (AvailableMonitorType)AvailableMonitorType.Path;
            bool isSynthetic = SyntheticUtility.IsSyntheticMonitorType(_monitorType, false);
            if (randomizedVersion <= 2)
            {
                _resultsVersion = RandomizeUtility.RandomByte(parameters, RandomizeResultsVersion);
                _timeZoneId = RandomizeUtility.RandomByte(parameters, RandomizeTimeZoneId);
            }
            else
            {
                _resultsVersion = 0;
                _timeZoneId = 0;
            }
            _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            _machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
            _partitionId = RandomizeUtility.RandomInt(parameters, RandomizePartitionId);
            if (isSynthetic)
            {
                _productId = RandomizeUtility.RandomInt(parameters, RandomizeProductId);
                _resultsId = RandomizeUtility.RandomLong(parameters, RandomizeResultsId);
            }
            else
            {
                _productId = 0;
                _resultsId = isBgp ? _divisionId : 0;
            }
            // Assigned through the property after Version is set, so it is stored in the form that
            // version writes.
            UserHostAddress = RandomizeUtility.RandomString(parameters, RandomizeUserHostAddress);
            // The payload class follows the chosen monitor type. Real-user types at version 2 or
            // below make CreateTestResultsData throw.
            CreateTestResultsData(ref _resultsData);
            _resultsData.Randomize(parameters);
            _resultsDataSecondary = null;
            _debugOnErrorTransactionStepIndex = 0;
            _isInstantaneous = false;
            OriginalActualRuntime = null;
            CountTransactionStepsFromKey = null;
            WaterfallFlagsFromKey = null;

            if (isSynthetic)
            {
                // A secondary payload shares the primary's report window and runs 30 seconds
                // later. Example: a primary run at 10:00:00 gives a secondary run at 10:00:30.
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeResultsSecondary))
                {
                    CreateTestResultsData(ref _resultsDataSecondary);
                    _resultsDataSecondary.Randomize(parameters);
                    PrimaryBaseSyntheticNodeTestResultsData resultsData = _resultsData as PrimaryBaseSyntheticNodeTestResultsData;
                    PrimaryBaseSyntheticNodeTestResultsData resultsDataSecondary = _resultsDataSecondary as PrimaryBaseSyntheticNodeTestResultsData;
                    if (resultsData != null && resultsDataSecondary != null)
                    {
                        resultsDataSecondary.ReportWindowTime = resultsData.ReportWindowTime;
                        resultsDataSecondary.ActualRuntime = resultsData.ActualRuntime.AddSeconds(30);
                    }
                }
                // The debug-on-error step index exists in the layout from version 2, and is
                // generated only for transactional monitor types.
                if (randomizedVersion > 1 && SyntheticUtility.IsSyntheticTransactionalMonitorType(_monitorType))
                {
                    _debugOnErrorTransactionStepIndex = RandomizeUtility.RandomByte(parameters, RandomizeDebugOnErrorTransactionStepIndex);
                }
                // Matches Write's gates: the instantaneous flag from version 5, and
                // OriginalActualRuntime for version 7 or above 17.
                if (randomizedVersion > 4)
                {
                    _isInstantaneous = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInstantaneous);
                    //version 7 and 18-20 have a bug ,in this case we need to read and write it
                    if (randomizedVersion > 17 || randomizedVersion == 7)
                    {
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasOriginalActualRuntime))
                        {
                            OriginalActualRuntime = RandomizeUtility.RandomDateTime(parameters, RandomizeOriginalActualRuntime);
                        }
                    }
                }
            }
            _isCompressed = false;
            // Compression exists as a flag only from version 4 on.
            if (randomizedVersion > 3)
                _isCompressed = RandomizeUtility.RandomBoolean(parameters, RandomizeIsCompressed);
        }
        #endregion IRandomize Members

        /// <summary>
        /// Runs the base check, then lets each payload check itself when it implements
        /// IVersionValidator. Null payloads are skipped.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            (_resultsData as IVersionValidator)?.ValidateVersion();
            (_resultsDataSecondary as IVersionValidator)?.ValidateVersion();
        }
        /// <summary>
        /// Serializes this record through Write into a byte array.
        /// </summary>
        public byte[] ConvertToByteArray()
        {
            return BinaryFileUtility.ConvertToByteArray(this, DefaultConvertToBytesSize);
        }
        /// <summary>
        /// Serializes this record through Write into the given stream.
        /// </summary>
        public void WriteToStream(MemoryStream stream)
        {
            BinaryFileUtility.WriteToStream(this, stream);
        }
        #endregion PublicMethods
        #region ProtoBufNet
        /// <summary>
        /// Protobuf wrapper for a list of results. Items is field 1, and Tag holds the same number.
        /// </summary>
        [ProtoContract]
        public class ListResults
        {
            public const int Tag = 1;

            [ProtoMember(1)]
            public List<Results> Items { get; set; }
        }
        #endregion ProtoBufNet
        #region CallAwayFromMivoRia.Hawk.Glimpse.Engine
        /// <summary>
        /// Finds the first ping measurement for the record. It checks the final payload's own ping
        /// first. For emulated payloads it then checks the first child's debug-on-error ping and
        /// each following step's ping or child ping. For other step payloads it checks each
        /// following step's ping. DNS trace records and payloads without IPingData return null.
        /// </summary>
        public PingData GetPingData()
        {
            if (_monitorType == AvailableMonitorType.DnsTrace)
                return null;

            IResultsData resultsData = ResultsDataFinal;
            IPingData resultsPingData = resultsData as IPingData;
            if (resultsPingData == null)
                return null;
            PingData pingData = resultsPingData.Ping;
            if (pingData == null)
            {
                SyntheticNodeEmulatedTestResultsData emulatedResultsData = resultsData as SyntheticNodeEmulatedTestResultsData;
                if (emulatedResultsData != null)
                {
                    pingData = emulatedResultsData.PingDataDebugOnErrorFirstChild;
                    if (pingData == null)
                    {
                        for (emulatedResultsData = emulatedResultsData.NextStep; emulatedResultsData != null; emulatedResultsData = emulatedResultsData.NextStep)
                        {
                            pingData = emulatedResultsData.Ping ?? emulatedResultsData.PingDataDebugOnErrorFirstChild;
                            if (pingData != null)
                                break;
                        }
                    }
                }
                else
                {
                    ITestResultsStepData transactionTestResult = resultsData as ITestResultsStepData;
                    if (transactionTestResult != null)
                    {
                        for (transactionTestResult = transactionTestResult.NextStepData; transactionTestResult != null; transactionTestResult = transactionTestResult.NextStepData)
                        {
                            resultsPingData = transactionTestResult as IPingData;
                            pingData = resultsPingData != null ? resultsPingData.Ping : null;
                            if (pingData != null)
                                break;
                        }
                    }
                }
            }
            return pingData;
        }

        /// <summary>
        /// Same search as GetPingData for trace route data, without the emulated child lookup: the
        /// final payload's own trace route first, then each following step in order.
        /// </summary>
        public TraceRouteData GetTraceRouteData()
        {
            if (_monitorType == AvailableMonitorType.DnsTrace)
                return null;

            IResultsData resultsData = ResultsDataFinal;
            ITraceRouteData resultsTraceRouteData = resultsData as ITraceRouteData;
            if (resultsTraceRouteData == null)
                return null;
            TraceRouteData traceRouteData = resultsTraceRouteData.TraceRoute;
            if (traceRouteData == null)
            {
                ITestResultsStepData transactionTestResult = resultsData as ITestResultsStepData;
                if (transactionTestResult != null)
                {
                    for (transactionTestResult = transactionTestResult.NextStepData; transactionTestResult != null; transactionTestResult = transactionTestResult.NextStepData)
                    {
                        resultsTraceRouteData = transactionTestResult as ITraceRouteData;
                        traceRouteData = resultsTraceRouteData != null ? resultsTraceRouteData.TraceRoute : null;
                        if (traceRouteData != null)
                            break;
                    }
                }
            }
            return traceRouteData;
        }

        /// <summary>
        /// Same search for Wifi data. With filterUnknownErrors, a found measurement marked
        /// IsErrorUnknown is discarded and also removed from the payload it came from. Later calls
        /// then no longer see it, even without filtering.
        /// </summary>
        public WifiData GetWifiData(bool filterUnknownErrors = false)
        {
            IResultsData resultsData = ResultsDataFinal;
            IWifiData resultsWifiData = resultsData as IWifiData;
            if (resultsWifiData == null)
                return null;
            WifiData traceRouteData = resultsWifiData.Wifi;
            if (traceRouteData == null)
            {
                ITestResultsStepData transactionTestResult = resultsData as ITestResultsStepData;
                if (transactionTestResult != null)
                {
                    for (transactionTestResult = transactionTestResult.NextStepData; transactionTestResult != null; transactionTestResult = transactionTestResult.NextStepData)
                    {
                        resultsWifiData = transactionTestResult as IWifiData;
                        traceRouteData = resultsWifiData != null ? resultsWifiData.Wifi : null;
                        if (traceRouteData != null)
                        {
                            if (filterUnknownErrors)
                                traceRouteData = FilterWifiUnknownError(resultsWifiData);
                            break;
                        }   
                    }
                }
            }
            else if (filterUnknownErrors)
            {
                traceRouteData = FilterWifiUnknownError(resultsWifiData);
            }
            return traceRouteData;
        }

        /// <summary>
        /// Mutates its argument: when the error is unknown it clears the payload's Wifi and returns
        /// null. Otherwise it returns the measurement, which may itself be null.
        /// </summary>
        private static WifiData FilterWifiUnknownError(IWifiData wifiData)
        {
            WifiData traceRouteData = wifiData.Wifi;
            if (traceRouteData?.IsErrorUnknown ?? false)
            {
                traceRouteData = null;
                wifiData.Wifi = null;
            }
            return traceRouteData;
        }

        /// <summary>
        /// Unlike the ping and trace route lookups, this does not exclude the DnsTrace monitor
        /// type; it uses the same step-by-step fallback.
        /// </summary>
        public DnsTraceData GetDnsTraceData()
        {
            IResultsData resultsData = ResultsDataFinal;
            IDnsTraceData resultsDnsData = resultsData as IDnsTraceData;
            if (resultsDnsData == null)
                return null;
            DnsTraceData dnsTraceData = resultsDnsData.DnsTrace;
            if (dnsTraceData == null)
            {
                ITestResultsStepData transactionTestResult = resultsData as ITestResultsStepData;
                if (transactionTestResult != null)
                {
                    for (transactionTestResult = transactionTestResult.NextStepData; transactionTestResult != null; transactionTestResult = transactionTestResult.NextStepData)
                    {
                        resultsDnsData = transactionTestResult as IDnsTraceData;
                        dnsTraceData = resultsDnsData != null ? resultsDnsData.DnsTrace : null;
                        if (dnsTraceData != null)
                            break;
                    }
                }
            }
            return dnsTraceData;
        }

        /// <summary>
        /// Zero-based: index 0 returns the first step, index 2 follows two NextStepData links to
        /// the third step, and an index past the last step returns null.
        /// </summary>
        public ITestResultsStepData GetTestResultDataByTransactionStepIndex(byte transactionStepIndex)
        {
            ITestResultsStepData transactionTestResultData = TransactionTestResults;
            if (transactionTestResultData == null)
                return null;
            for (byte i = 0; transactionTestResultData != null && i < transactionStepIndex; i++)
            {
                transactionTestResultData = transactionTestResultData.NextStepData;
            }
            return transactionTestResultData;
        }

        /// <summary>
        /// Passes each step a one-based position and whether it is the last step. Example: for
        /// three steps the filter sees positions 1, 2 and 3, with the last-step flag true only for
        /// 3. The first match is returned, or null if none match.
        /// </summary>
        public ITestResultsStepData GetTestResultDataByTransactionStep(FeederAlertGroupItem alertGroupItem)
        {
            ITestResultsStepData transactionTestResultData = TransactionTestResults;
            if (transactionTestResultData == null)
                return null;
            ITestResultsStepData transaction = null;
            ITestResultsStepData next;
            byte transactionStepIndex = 0;
            for (; transactionTestResultData != null; transactionTestResultData = next)
            {
                next = transactionTestResultData.NextStepData;
                if (alertGroupItem.IsFilterMatch(transactionTestResultData.StepName, transactionTestResultData.Address, ++transactionStepIndex, next == null))
                {
                    transaction = transactionTestResultData;
                    break;
                }
            }
            return transaction;
        }

        /// <summary>
        /// Returns true when the evaluated data is not available, and sets alertValue to 1 for
        /// available or 0 for not. Records without a synthetic payload return false and leave both
        /// references unchanged.
        /// </summary>
        public bool GetAlertAvailability(FeederAlertGroupItem alertGroupItem, ref double? alertValue, ref int? errorCode)
        {
            PrimaryBaseSyntheticNodeTestResultsData basisResultsData = PrimaryBaseSyntheticNodeTestResults;
            if (basisResultsData == null)
                return false;

            // if the requested filter type belongs to the transaction then we'll need to do a transaction deep search.
            // else just search the primary results if there's no focus a transaction step.
            bool hasError = false;
            // When no step matches, nothing is changed and false is returned. On error, the step
            // branch takes errorCode from the primary payload's ErrorCode, while the whole-record
            // branch takes its ErrorCodeTransaction.
            if (!alertGroupItem.HasFilterTypeMatchExcludingAny || !SyntheticUtility.IsSyntheticTransactionalMonitorType(_monitorType))
            {
                alertValue = basisResultsData.GetAlertAvailability(alertGroupItem, true) ? 1 : 0;
                hasError = 0 == alertValue.Value;
                if (hasError)
                    errorCode = basisResultsData.ErrorCodeTransaction;
            }
            else
            {
                PrimaryBaseSyntheticNodeTestResultsData step = GetTestResultDataByTransactionStep(alertGroupItem) as PrimaryBaseSyntheticNodeTestResultsData;
                if (step != null)
                {
                    alertValue = step.GetAlertAvailability(alertGroupItem, false) ? 1 : 0;
                    hasError = 0 == alertValue.Value;
                    if (hasError)
                        errorCode = basisResultsData.ErrorCode;
                }
            }
            return hasError;
        }

        /// <summary>
        /// Delegates to the synthetic payload. Without one it returns false and leaves
        /// countTriggers unchanged.
        /// </summary>
        public bool GetAlertAsn(FeederAlertGroupItem alertGroupItem, ref uint countTriggers)
        {
            PrimaryBaseSyntheticNodeTestResultsData basisResultsData = PrimaryBaseSyntheticNodeTestResults;
            return basisResultsData != null ? basisResultsData.GetAlertAsn(alertGroupItem, ref countTriggers) : false;
        }
        #endregion CallAwayFromMivoRia.Hawk.Glimpse.Engine
        #region QueueHelper
        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// Resets the record for reuse, but _machineId and _productId keep their old values. With
        /// nullifyResults false, the existing payload is cleared in place, which requires one to
        /// exist. The secondary payload is always dropped. The timestamp is reset to the current
        /// UTC time rather than to a default.
        /// </summary>
        public void Clear(bool nullifyResults)
        {
            _divisionId = 0;
            _partitionId = 0;
            _resultsId = 0;
            _isInstantaneous = false;
            _resultsVersion = 1; // for legacy data, else this should be zero.
            _timeZoneId = 0;
            _monitorType = (AvailableMonitorType)0;
            _userHostAddress = null;
            _userHostAddressObject = null;
            _debugOnErrorTransactionStepIndex = 0;
            _isCompressed = false;
            CountTransactionStepsFromKey = null;
            WaterfallFlagsFromKey = null;
            OriginalActualRuntime = null;
            if (nullifyResults)
                _resultsData = null;
            else
                _resultsData.Clear();
            _resultsDataSecondary = null;
            UpdateTimestamp(DateTime.UtcNow);
        }

        public void UpdateTimestamp(DateTime utcNow)
        {
            _timestamp = utcNow;
        }

        /// <summary>
        /// Adjusts the run times of the primary payload and, if present, the secondary, through the
        /// test's GetAdjustedActualRuntime. A non-synthetic primary leaves the whole record
        /// untouched, including any secondary.
        /// </summary>
        public void AdjustActualRuntimes(SyntheticNodeTest test)
        {
            PrimaryBaseSyntheticNodeTestResultsData primaryResultsData = _resultsData as PrimaryBaseSyntheticNodeTestResultsData;
            if (primaryResultsData != null)
            {
                AdjustActualRuntimes(test, primaryResultsData);
                PrimaryBaseSyntheticNodeTestResultsData primaryResultsDataSecondary = _resultsDataSecondary != null ? _resultsDataSecondary as PrimaryBaseSyntheticNodeTestResultsData : null;
                if (primaryResultsDataSecondary != null)
                    AdjustActualRuntimes(test, primaryResultsDataSecondary);
            }
        }

        /// <summary>
        /// Clamps times at or beyond maxFutureTimestamp and records the unclamped value in
        /// OriginalActualRuntime. Non-BGP synthetic records clamp the payload's run time. Records
        /// without a synthetic payload clamp the Glimpse override when one exists, otherwise
        /// _timestamp. Example: with a limit of 12:00, a run time of 12:05 becomes 12:00 and
        /// OriginalActualRuntime holds 12:05.
        /// </summary>
        public void AdjustFutureTimestamp(DateTime maxFutureTimestamp)
        {
            PrimaryBaseSyntheticNodeTestResultsData synthea = PrimaryBaseSyntheticNodeTestResults;
            //Re-size to max timestamp synthetics
            if (synthea != null && !SyntheticUtility.IsSyntheticBgpMonitorType(_monitorType) && ActualRuntime >= maxFutureTimestamp)
            {
                OriginalActualRuntime = synthea.ActualRuntime;
                synthea.ActualRuntime = maxFutureTimestamp;
            }
            //Re-size to max timestamp RUM
            else if (synthea == null && TimestampRealUser >= maxFutureTimestamp)
            {
                OriginalActualRuntime = TimestampRealUser;
                if (GlimpseTestResults?.Record?.TimestampOverrideUtc != null)
                    GlimpseTestResults.Record.TimestampOverrideUtc = maxFutureTimestamp;
                else
                    Timestamp = maxFutureTimestamp;
            }
            //BGP not timestamp-adjusted
        }

        /// <summary>
        /// A run time of DateTime.MinValue counts as unset and is replaced by _timestamp before
        /// adjustment. For emulated payloads the method recurses along NextStep, so every step of
        /// the chain is adjusted.
        /// </summary>
        private void AdjustActualRuntimes(SyntheticNodeTest test, PrimaryBaseSyntheticNodeTestResultsData resultsData)
        {
            DateTime actualRuntime = resultsData.ActualRuntime;
            if (actualRuntime.Equals(DateTime.MinValue))
                actualRuntime = _timestamp;
            resultsData.ActualRuntime = test.GetAdjustedActualRuntime(actualRuntime);
            SyntheticNodeEmulatedTestResultsData emulatedResults = resultsData as SyntheticNodeEmulatedTestResultsData;
            if (emulatedResults != null)
            {
                SyntheticNodeEmulatedTestResultsData emulatedResultsNext = emulatedResults.NextStep;
                if (emulatedResultsNext != null)
                    AdjustActualRuntimes(test, emulatedResultsNext);
            }
        }

        /// <summary>
        /// Creates an empty payload for the current monitor type and links it back to this record
        /// through ResultsObject. Real-user data at version 2 and below is refused with
        /// InvalidDataException.
        /// </summary>
        private void CreateTestResultsData(ref IResultsData resultsData)
        {
            byte version = Version;
            if (version > 2 || !SyntheticUtility.IsRealUserMonitorType(_monitorType))
            {
                resultsData = SyntheticNodeUtility.CreateTestResultsData(_monitorType);
                resultsData.ResultsObject = this;
            }
            else
            {
                throw new InvalidDataException($"Unsupported version ({version}) for Glimpse data was found.");
            }
        }
        #endregion QueueHelper
    }
}
