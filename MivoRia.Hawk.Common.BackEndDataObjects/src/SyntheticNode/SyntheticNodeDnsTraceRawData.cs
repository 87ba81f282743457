/*
 * Holds the DNS trace measurement of one synthetic node run as a chain of levels, where each level
 * is its own object linked through _nextLevel. Update fills it from DNS trace test results: it
 * adds up record counts over every level, collects address and ASN sets, and maps error types to
 * internet services. The data is saved in a versioned binary layout whose nested version checks
 * must match exactly between WriteNoEndOfRecord, ReadNoEndOfRecord and Randomize. JSON and XML
 * carry only a subset of the fields. Reporting reads values back through GetMetricValue,
 * AggregateMeasurement, GetDimensionKey and HandleMacros.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    #region Data Stuff

    /// <summary>
    /// One DNS trace level plus a link to the next one; the root object also carries the totals
    /// that Update and RandomizeDnsRecordCounts gather over the whole chain.
    /// </summary>
    public class SyntheticNodeDnsTraceRawData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeDnsTraceRawData>, IRandomize
    {
        #region Constants

        /// <summary>
        /// Newest binary layout version; each step from 2 to 10 adds fields at the innermost branch
        /// of both WriteNoEndOfRecord and ReadNoEndOfRecord, so raising it needs a new branch in
        /// both, placed after every earlier field.
        /// </summary>
        public const byte CurrentVersionValueDnsTrace = 10;
        /// <summary>
        /// Prefix for every Randomize key below, so a caller can override any default through the
        /// parameters dictionary with keys such as "SyntheticNodeDnsTraceRawData.AsnValue".
        /// </summary>
        public const string ClassName = "SyntheticNodeDnsTraceRawData";

        /// <summary>
        /// Each key names one RandomizeParameter default; RandomizeUtility looks the key up in the
        /// caller's dictionary and falls back to the static default declared below.
        /// </summary>
        public const string RandomizeVersionDnsTraceKey = ClassName + ".Version";
        public const string RandomizeAsnValueKey = ClassName + ".AsnValue";
        public const string RandomizeCountRecordsAKey = ClassName + ".CountRecordsA";
        public const string RandomizeCountRecordsAaaaKey = ClassName + ".CountRecordsAaaa";
        public const string RandomizeCountRecordsCnameKey = ClassName + ".CountRecordsCname";
        public const string RandomizeCountRecordsNsKey = ClassName + ".CountRecordsNs";
        public const string RandomizeCountRecordsOtherKey = ClassName + ".CountRecordsOther";
        public const string RandomizeCountSetAddressValuesKey = ClassName + ".CountSetAddressValues";
        public const string RandomizeCountSetAsnValuesKey = ClassName + ".CountSetAsnValues";
        public const string RandomizeDnssecTimeMSecKey = ClassName + ".DnssecTimeMSec";
        public const string RandomizeHasDnssecTimeKey = ClassName + ".HasDnssecTime";
        public const string RandomizeHasNameServerIdKey = ClassName + ".HasNameServerId";
        public const string RandomizeHasNextLevelKey = ClassName + ".HasNextLevel";
        public const string RandomizeHasPingDataKey = ClassName + ".HasPingData";
        public const string RandomizeNameServerIdKey = ClassName + ".NameServerId";
        public const string RandomizePingPacketLossPctKey = ClassName + ".PingPacketLossPct";
        public const string RandomizePingPacketsSentKey = ClassName + ".PingPacketsSent";
        public const string RandomizePingPacketsSuccessKey = ClassName + ".PingPacketsSuccess";
        public const string RandomizePingRoundTripTimeMSecAvgKey = ClassName + ".PingRoundTripTimeMSecAvg";
        public const string RandomizeCountStackMapServicesKey = ClassName + ".CountStackMapServices";

        /// <summary>
        /// These names serve both as JSON keys and as XML element names; they differ from the
        /// property names (CountDnsRecordsA against CountRecordsA), so stored data depends on these
        /// strings and not on the properties.
        /// </summary>
        private const string JsonKeyCountRecordsA = "CountDnsRecordsA";
        private const string JsonKeyCountRecordsNs = "CountDnsRecordsNs";
        private const string JsonKeyCountRecordsCname = "CountDnsRecordsCname";
        private const string JsonKeyCountRecordsAaaa = "CountDnsRecordsAaaa";
        private const string JsonKeyCountRecordsOther = "CountDnsRecordsOther";
        private const string JsonKeyNameServerId = "NameServerId";

        /// <summary>
        /// Caps enforced by the SetAddressValues and SetAsnValues setters and by AddSetAddressValue
        /// and AddSetAsnValue; they also keep each count within the single byte that the binary
        /// format and the byte Count properties use.
        /// </summary>
        private const int MaxAddressValues = 16;
        private const int MaxAsnValues = 8;
        /// <summary>
        /// Joins sorted set values into the cached denormalized strings, for example ASNs {3000,
        /// 1200} become "1200,3000".
        /// </summary>
        private const string DenormalizedValueSeparator = ",";

        #region Randomize parameters

        /// <summary>
        /// Defaults the randomized version to the current one, so randomized objects fill every
        /// versioned field unless a caller passes a lower version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionDnsTrace = new RandomizeParameter(RandomizeVersionDnsTraceKey, CurrentVersionValueDnsTrace);
        /// <summary>
        /// ASN values for randomized sets fall between 1000 and 9999, so they never hit the zero
        /// value that AddSetAsnValue rejects.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAsnValue = new RandomizeParameter(RandomizeAsnValueKey, 1000, 9999);
        private static readonly RandomizeParameter RandomizeCountRecordsA = new RandomizeParameter(RandomizeCountRecordsAKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountRecordsAaaa = new RandomizeParameter(RandomizeCountRecordsAaaaKey, 0, 10);
        /// <summary>
        /// CNAME counts stay at 0 or 1 per level, while the other record types go up to 10.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountRecordsCname = new RandomizeParameter(RandomizeCountRecordsCnameKey, 0, 1);
        private static readonly RandomizeParameter RandomizeCountRecordsNs = new RandomizeParameter(RandomizeCountRecordsNsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountRecordsOther = new RandomizeParameter(RandomizeCountRecordsOtherKey, 0, 10);
        /// <summary>
        /// Up to two random entries per set; duplicate random values collapse in the HashSet, so
        /// the stored set can hold fewer than the drawn count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountSetAddressValues = new RandomizeParameter(RandomizeCountSetAddressValuesKey, 0, 2);
        private static readonly RandomizeParameter RandomizeCountSetAsnValues = new RandomizeParameter(RandomizeCountSetAsnValuesKey, 0, 2);
        private static readonly RandomizeParameter RandomizeDnssecTimeMSec = new RandomizeParameter(RandomizeDnssecTimeMSecKey, 10, 1000);
        private static readonly RandomizeParameter RandomizeHasDnssecTime = new BooleanRandomizeParameter(RandomizeHasDnssecTimeKey, 20);
        private static readonly RandomizeParameter RandomizeHasNameServerId = new BooleanRandomizeParameter(RandomizeHasNameServerIdKey, 25);
        private static readonly RandomizeParameter RandomizeHasNextLevel = new BooleanRandomizeParameter(RandomizeHasNextLevelKey);
        private static readonly RandomizeParameter RandomizeHasPingData = new RandomizeParameter(RandomizeHasPingDataKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeNameServerId = new EnglishStringRandomizeParameter(RandomizeNameServerIdKey, 8, 16);
        private static readonly RandomizeParameter RandomizePingPacketLossPct = new RandomizeParameter(RandomizePingPacketLossPctKey, 0, 100);
        private static readonly RandomizeParameter RandomizePingPacketsSent = new RandomizeParameter(RandomizePingPacketsSentKey, 3, 5, 10);
        private static readonly RandomizeParameter RandomizePingPacketsSuccess = new RandomizeParameter(RandomizePingPacketsSuccessKey, 0, 10);
        private static readonly RandomizeParameter RandomizePingRoundTripTimeMSecAvg = new RandomizeParameter(RandomizePingRoundTripTimeMSecAvgKey, 1, 500);
        /// <summary>
        /// A stack map array, when Randomize creates one, gets between 1 and 5 entries.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountStackMapServices = new RandomizeParameter(RandomizeCountStackMapServicesKey, 1, 5);

        #endregion

        #endregion

        #region Private members

        #region Serialized
        /// <summary>
        /// Controls which fields WriteNoEndOfRecord emits; it starts at the current version and is
        /// replaced by the validated value on each binary read or randomize.
        /// </summary>
        private byte _versionDnsTrace = CurrentVersionValueDnsTrace;

        /// <summary>
        /// Null means no ping data was recorded; Equals treats null and 0 as equal through
        /// GetValueOrDefault.
        /// </summary>
        private float? _pingPacketLossPct;

        /// <summary>
        /// Only in normalized form
        /// </summary>
        private HashSet<IPAddressStruct> _setAddressValues;

        /// <summary>
        /// Only in normalized form
        /// </summary>
        private HashSet<uint> _setAsnValues;

        /// <summary>
        /// Only in normalized form
        /// </summary>
        private int? _pingRoundTripTimeMSecAvg;

        /// <summary>
        /// Next DNS trace level. Serialization nests it recursively through WriteObject and
        /// ReadObject, the clone constructor copies it deeply, and LastLevelRawData,
        /// GetTransactionStepRawData and GetTransactionStepsCount all walk it.
        /// </summary>
        private SyntheticNodeDnsTraceRawData _nextLevel;

        /// <summary>
        /// Record counts per DNS type; Update adds to them with ++ over all levels and does not
        /// reset them, so on the root they are totals for the whole trace.
        /// </summary>
        private short _countRecordsA;
        private short _countRecordsNs;
        private short _countRecordsCname;
        private short _countRecordsAaaa;
        private short _countRecordsOther;

        /// <summary>
        /// Length is limited to 64 only when set through NameServerId; the binary, JSON and XML
        /// reads assign the field directly.
        /// </summary>
        private string _nameServerId;

        /// <summary>
        /// Used to calc. _internetServicesUsed in BaseSyntheticNodeRawData when
        /// HasErrorAny is true
        /// </summary>
        private Dictionary<AvailableSyntheticErrorType, HashSet<short>> _dictionaryErrorTypeToInternetServices;
        #endregion

        #region Non serialized

        /// <summary>
        /// Not serialized for the moment because used only in WaterfallStepsRawData
        /// </summary>
        private string _denormalizedAddressValues;

        /// <summary>
        /// Not serialized for the moment because used only in WaterfallStepsRawData
        /// </summary>
        private string _denormalizedAsnValues;
        #endregion
        #endregion

        #region Properties

        #region Serialized
        /// <summary>
        /// Plain setters; changing a count has no effect on the address or ASN sets.
        /// </summary>
        public short CountRecordsA { get { return _countRecordsA; } set { _countRecordsA = value; } }
        public short CountRecordsAaaa { get { return _countRecordsAaaa; } set { _countRecordsAaaa = value; } }
        public short CountRecordsCname { get { return _countRecordsCname; } set { _countRecordsCname = value; } }
        public short CountRecordsNs { get { return _countRecordsNs; } set { _countRecordsNs = value; } }
        public short CountRecordsOther { get { return _countRecordsOther; } set { _countRecordsOther = value; } }
        /// <summary>
        /// Null set counts as 0; the byte cast is exact because the caps keep the set at 16 or
        /// fewer entries.
        /// </summary>
        public byte CountSetAddressValues { get { return (byte)(_setAddressValues?.Count ?? 0); } }
        public byte CountSetAsnValues { get { return (byte)(_setAsnValues?.Count ?? 0); } }
        /// <summary>
        /// Exposed by reference, so callers and clones share and can change the same dictionary.
        /// </summary>
        public Dictionary<AvailableSyntheticErrorType, HashSet<short>> DictionaryErrorTypeToInternetServices { get { return _dictionaryErrorTypeToInternetServices; } set { _dictionaryErrorTypeToInternetServices = value; } }
        /// <summary>
        /// Lazily built, cached text of the address set, used as a stable key because sorting
        /// removes the dependence on HashSet order.
        /// </summary>
        public string DenormalizedAddressValues
        {
            get
            {
                // The value is rebuilt only when the set has entries and no cached text exists;
                // every path that changes the set clears the cache so the text is recomputed.
                if (0 < CountSetAddressValues && string.IsNullOrEmpty(_denormalizedAddressValues))
                {
                    List<IPAddressStruct> listAddress = new List<IPAddressStruct>(_setAddressValues);
                    // A single entry needs no sorting; Sort relies on IPAddressStruct's own
                    // ordering and Join on its ToString.
                    if (1 < listAddress.Count)
                    {
                        listAddress.Sort();
                    }
                    _denormalizedAddressValues = string.Join(DenormalizedValueSeparator, listAddress);
                }
                return _denormalizedAddressValues;
            }
        }
        /// <summary>
        /// Same caching as DenormalizedAddressValues for ASN numbers; for example, a set {5, 3}
        /// yields "3,5", and an empty or null set yields null after any reset.
        /// </summary>
        public string DenormalizedAsnValues
        {
            get
            {
                if (0 < CountSetAsnValues && string.IsNullOrEmpty(_denormalizedAsnValues))
                {
                    List<uint> listAsn = new List<uint>(_setAsnValues);
                    if (1 < listAsn.Count)
                    {
                        listAsn.Sort();
                    }
                    _denormalizedAsnValues = string.Join(DenormalizedValueSeparator, listAsn);
                }
                return _denormalizedAsnValues;
            }
        }
        /// <summary>
        /// Summed over levels by UpdateDnsRecordCounts; 0 means no DNSSEC time, which
        /// GetMetricValue and AggregateMeasurement treat as absent.
        /// </summary>
        public int DnssecTimeMSec { get; set; }
        public int DnssecTimeMsecNormalized { get { return BaseWaterfallMetric.GetNormalizedMSec(DnssecTimeMSec); } }
        /// <summary>
        /// DNS time is the total minus normalized DNSSEC time, clamped at 0: with a total of 300
        /// and a normalized DNSSEC time of 80 it is 220, and with a total of 120 and 150 it is 0.
        /// </summary>
        public int DnsTimeMSecNormalized { get { return Math.Max(0, TotalTimeMSec - DnssecTimeMsecNormalized); } }
        /// <summary>
        /// Follows _nextLevel until it is null and returns this when there is no next level; the
        /// chain must not link back on itself, or the walk never ends.
        /// </summary>
        public SyntheticNodeDnsTraceRawData LastLevelRawData
        {
            get
            {
                SyntheticNodeDnsTraceRawData raw = this;
                while (raw._nextLevel != null)
                {
                    raw = raw._nextLevel;
                }
                return raw;
            }
        }
        public string NameServerId
        {
            get { return _nameServerId; }
            // SetMember receives the 64 limit and the randomize key; Randomize and
            // UpdateDnsRecordCounts assign through this setter.
            set { ConfigParameter.SetMember(ref _nameServerId, value, 64, RandomizeNameServerIdKey); }
        }
        public SyntheticNodeDnsTraceRawData NextLevelRawData { get { return _nextLevel; } set { _nextLevel = value; } }
        /// <summary>
        /// The setter copies the input into a new set instead of keeping the caller's instance, and
        /// clears the cached text.
        /// </summary>
        public HashSet<IPAddressStruct> SetAddressValues
        {
            get { return _setAddressValues; }
            set
            {
                _denormalizedAddressValues = null;
                if (value != null)
                {
                    _setAddressValues = new HashSet<IPAddressStruct>();
                    foreach (IPAddressStruct val in value)
                    {
                        // Only newly added entries can end the loop, so duplicates do not count
                        // toward the cap; with 20 distinct inputs, the first 16 in enumeration
                        // order are kept.
                        if (_setAddressValues.Add(val) && MaxAddressValues <= _setAddressValues.Count)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    _setAddressValues = null;
                }
            }
        }
        /// <summary>
        /// Keeps at most 8 distinct values in the same way as SetAddressValues; unlike
        /// AddSetAsnValue, this setter does not drop a zero ASN.
        /// </summary>
        public HashSet<uint> SetAsnValues
        {
            get { return _setAsnValues; }
            set
            {
                _denormalizedAsnValues = null;
                if (value != null)
                {
                    _setAsnValues = new HashSet<uint>();
                    foreach (uint val in value)
                    {
                        if (_setAsnValues.Add(val) && MaxAsnValues <= _setAsnValues.Count)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    _setAsnValues = null;
                }
            }
        }
        /// <summary>
        /// Update fills this with at most 32 entries; clones get a new array holding the same
        /// elements.
        /// </summary>
        public StackMapServiceData[] StackMapDataCollection { get; set; }
        /// <summary>
        /// Only this class can set it; IsLastRecord and IsLastRecordReachable are true only when it
        /// is above zero.
        /// </summary>
        public byte TransactionStepIndex { get; private set; }
        public byte VersionDnsTrace
        {
            get { return _versionDnsTrace; }
            // Goes through ValidateVersionForReading against the current version, so binary reads
            // and Randomize both get a checked version before the nested branches use it.
            private set { _versionDnsTrace = ValidateVersionForReading(value, CurrentVersionValueDnsTrace); }
        }
        #endregion

        #region Non-Serialized
        /// <summary>
        /// JSON layout version, separate from the binary VersionDnsTrace.
        /// </summary>
        public override byte JsonVersion { get { return 1; } }
        /// <summary>
        /// The last record is a numbered step with no further level.
        /// </summary>
        public override bool IsLastRecord { get { return 0 < TransactionStepIndex && _nextLevel == null; } }
        /// <summary>
        /// Reachability is judged by the page availability of the last level in the chain, not of
        /// this object.
        /// </summary>
        public override bool IsLastRecordReachable { get { return 0 < TransactionStepIndex && LastLevelRawData.IsPageAvailable; } }
        public override BaseSyntheticNodeRawData NextStepObject { get { return _nextLevel; } }
        /// <summary>
        /// Ping overrides are backed by the private fields so that the binary, JSON and XML code
        /// can pass them by out or ref.
        /// </summary>
        public override float? PingPacketLossPct { get { return _pingPacketLossPct; } set { _pingPacketLossPct = value; } }
        public override ushort PingPacketsSent { get; set; }
        public override ushort PingPacketsSuccess { get; set; }
        public override int? PingRoundTripMSecAvg { get { return _pingRoundTripTimeMSecAvg; } set { _pingRoundTripTimeMSecAvg = value; } }
        /// <summary>
        /// Builds a new list on each call, with this type's dimensions first and the base
        /// dimensions after them; each entry here is answered by GetDimensionKey.
        /// </summary>
        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>()
                {
                    AvailableLightCustomReportNonDateKey.AddressNormalized, AvailableLightCustomReportNonDateKey.AsnNumberNormalized, AvailableLightCustomReportNonDateKey.DnsNameServerId,
                    AvailableLightCustomReportNonDateKey.HostNormalized, AvailableLightCustomReportNonDateKey.StackMapServicesNormalized, AvailableLightCustomReportNonDateKey.TransactionStepIndex
                };
                result.AddRange(base.RegisteredDimensions);
                return result;
            }
        }
        /// <summary>
        /// PingPacketsFailed and the ping metrics are registered here, but GetMetricValue passes
        /// them on to the base implementation; only the DNS counts and times are computed in this
        /// class.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>()
                {
                    AvailablePartitionTestReportMetricType.PingPacketLossPct, AvailablePartitionTestReportMetricType.PingPacketsSent, AvailablePartitionTestReportMetricType.PingPacketsSuccess, AvailablePartitionTestReportMetricType.PingPacketsFailed,
                    AvailablePartitionTestReportMetricType.PingRoundTripTimeMSecAvg, AvailablePartitionTestReportMetricType.DnsCountA, AvailablePartitionTestReportMetricType.DnsCountNs, AvailablePartitionTestReportMetricType.DnsCountCname,
                    AvailablePartitionTestReportMetricType.DnsCountAaaa, AvailablePartitionTestReportMetricType.DnsCountOther, AvailablePartitionTestReportMetricType.DnssecTimeMSec, AvailablePartitionTestReportMetricType.DnsTimeMSec
                };
                result.AddRange(base.RegisteredMetrics);
                return result;
            }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Fields start at their declared defaults, with the version at CurrentVersionValueDnsTrace
        /// and every set and link null.
        /// </summary>
        public SyntheticNodeDnsTraceRawData() { }

        /// <summary>
        /// Clone constructor
        /// </summary>
        public SyntheticNodeDnsTraceRawData(SyntheticNodeDnsTraceRawData copyFrom) : base(copyFrom)
        {
            // The clone copies the version as is, so the clone writes the same binary layout as
            // the source.
            _versionDnsTrace = copyFrom._versionDnsTrace;
            _countRecordsA = copyFrom._countRecordsA;
            _countRecordsNs = copyFrom._countRecordsNs;
            _countRecordsCname = copyFrom._countRecordsCname;
            _countRecordsAaaa = copyFrom._countRecordsAaaa;
            _countRecordsOther = copyFrom._countRecordsOther;

            DnssecTimeMSec = copyFrom.DnssecTimeMSec;

            _nameServerId = copyFrom._nameServerId;
            _pingPacketLossPct = copyFrom._pingPacketLossPct;
            _pingRoundTripTimeMSecAvg = copyFrom._pingRoundTripTimeMSecAvg;
            PingPacketsSent = copyFrom.PingPacketsSent;
            PingPacketsSuccess = copyFrom.PingPacketsSuccess;

            // The clone constructor recurses through the chain, so the copy has its own level
            // objects.
            if (copyFrom._nextLevel != null)
            {
                _nextLevel = new SyntheticNodeDnsTraceRawData(copyFrom._nextLevel);
            }

            // New sets keep later changes to the sets apart; the denormalized caches are not
            // copied and are rebuilt on the first getter call.
            if (copyFrom._setAddressValues != null)
            {
                _setAddressValues = new HashSet<IPAddressStruct>(copyFrom._setAddressValues);
            }

            if (copyFrom._setAsnValues != null)
            {
                _setAsnValues = new HashSet<uint>(copyFrom._setAsnValues);
            }

            // The dictionary is copied by reference, so the clone and the source share it.
            _dictionaryErrorTypeToInternetServices = copyFrom._dictionaryErrorTypeToInternetServices;

            // A new array is created only when the source has entries; an empty source array
            // leaves the clone's collection null.
            int len = copyFrom.StackMapDataCollection?.Length ?? 0;
            if (len > 0)
            {
                StackMapDataCollection = new StackMapServiceData[len];
                Array.Copy(copyFrom.StackMapDataCollection, StackMapDataCollection, len);
            }
        }
        #endregion

        #region Methods

        #region Static methods

        /// <summary>
        /// Takes the base parameter set first and then applies this type's version key through
        /// RandomizeUtility, so both layers' version-dependent defaults are combined.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result = BaseSyntheticNodeRawData.GetVersionParameters(MaxAddressValues, parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueDnsTrace, RandomizeVersionDnsTraceKey);
        }

        /// <summary>
        /// Merges the internet services of every stats entry in the level's groups into one set,
        /// kept under Error when errorCode is above zero and under Performance otherwise; the
        /// dictionary is created on first need through the ref argument.
        /// </summary>
        public static void UpdateErrorTypeToServiceDictionary(DnsTraceDataLevel level, AvailableDnsTraceErrorCode errorCode, ref Dictionary<AvailableSyntheticErrorType, HashSet<short>> dictionaryErrorTypeToInternetServices)
        {
            if (0 < level.CountGroups)
            {
                foreach (DnsTraceDataLevelGroup group in level.ListGroups)
                {
                    if (0 < group.CountStats)
                    {
                        foreach (DnsTraceDataLevelGroupStats stats in group.ListStats)
                        {
                            HashSet<short> set = stats.SetInternetServicesUsed;
                            // Stats whose service set is null or empty add nothing and create no
                            // dictionary entry.
                            if (set.SafeCount() != 0)
                            {
                                AvailableSyntheticErrorType errorType = 0 < errorCode ? AvailableSyntheticErrorType.Error : AvailableSyntheticErrorType.Performance;
                                HashSet<short> serviceSet = null;
                                // A null dictionary makes the conditional call null, which is not
                                // true, so that path creates the dictionary and the entry
                                // together.
                                if (dictionaryErrorTypeToInternetServices?.TryGetValue(errorType, out serviceSet) != true)
                                {
                                    if (dictionaryErrorTypeToInternetServices == null)
                                    {
                                        dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>();
                                    }
                                    serviceSet = new HashSet<short>();
                                    dictionaryErrorTypeToInternetServices[errorType] = serviceSet;
                                }
                                serviceSet.UnionWith(set);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Clone abstraction
        /// <summary>
        /// Clone abstraction
        /// </summary>
        public override object Clone()
        {
            // Deep copy through the clone constructor: levels and sets are copied, the error
            // dictionary is shared.
            return new SyntheticNodeDnsTraceRawData(this);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// The base fields come first, then a version byte, then fields nested by version. For
        /// example, version 5 writes ping loss and RTT, the next level, the five counts and the
        /// name server id, and stops there.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter w)
        {
            base.WriteNoEndOfRecord(w);
            // The version field is passed by ref and may be adjusted before it is written; every
            // check below reads the adjusted field.
            w.Write(ValidateVersionForWriting(ref _versionDnsTrace, CurrentVersionValueDnsTrace));
            if (1 < _versionDnsTrace)
            {
                BinaryFileUtility.WriteNullable(w, _pingPacketLossPct);
                BinaryFileUtility.WriteNullable(w, _pingRoundTripTimeMSecAvg);
                if (2 < _versionDnsTrace)
                {
                    // Writes the next level as a whole nested record, so a chain of N levels nests
                    // N deep.
                    BinaryFileUtility.WriteObject(w, _nextLevel);
                    if (3 < _versionDnsTrace)
                    {
                        w.Write(_countRecordsA);
                        w.Write(_countRecordsNs);
                        w.Write(_countRecordsCname);
                        w.Write(_countRecordsAaaa);
                        w.Write(_countRecordsOther);
                        if (4 < _versionDnsTrace)
                        {
                            BinaryFileUtility.WriteVarString1(w, _nameServerId);
                            if (5 < _versionDnsTrace)
                            {
                                w.Write(DnssecTimeMSec);
                                if (6 < _versionDnsTrace)
                                {
                                    // The count byte comes first, then the entries in HashSet
                                    // enumeration order; ReadNoEndOfRecord reads exactly
                                    // countItems entries back.
                                    byte countItems = CountSetAddressValues;
                                    w.Write(countItems);
                                    if (0 < countItems)
                                    {
                                        foreach (IPAddressStruct val in _setAddressValues)
                                        {
                                            BinaryFileUtility.WriteIPAddress(w, val);
                                        }
                                    }

                                    countItems = CountSetAsnValues;
                                    w.Write(countItems);
                                    if (0 < countItems)
                                    {
                                        foreach (uint val in _setAsnValues)
                                        {
                                            w.Write(val);
                                        }
                                    }

                                    if (7 < _versionDnsTrace)
                                    {
                                        // A null dictionary writes a count of 0; each entry is a
                                        // key byte followed by its short set.
                                        countItems = (byte)_dictionaryErrorTypeToInternetServices.SafeCount();
                                        w.Write(countItems);
                                        if (countItems > 0)
                                        {
                                            foreach (KeyValuePair<AvailableSyntheticErrorType, HashSet<short>> entry in _dictionaryErrorTypeToInternetServices)
                                            {
                                                w.Write((byte)entry.Key);
                                                BinaryFileUtility.WriteShortCollection1(w, entry.Value);
                                            }
                                        }

                                        if (8 < _versionDnsTrace)
                                        {
                                            // Version 9 adds the raw packet counts and version 10
                                            // adds the stack map array.
                                            w.Write(PingPacketsSent);
                                            w.Write(PingPacketsSuccess);
                                            if (9 < _versionDnsTrace)
                                            {
                                                BinaryFileUtility.WriteCollection1(w, StackMapDataCollection);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the base fields, then the version through the validating setter, then only the
        /// fields that version wrote.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader r)
        {
            base.ReadNoEndOfRecord(r);
            VersionDnsTrace = r.ReadByte();

            // Reset
            _pingPacketLossPct = null;
            _pingRoundTripTimeMSecAvg = null;
            PingPacketsSent = 0;
            PingPacketsSuccess = 0;
            _nameServerId = null;
            _nextLevel = null;
            _countRecordsA = 0;
            _countRecordsNs = 0;
            _countRecordsCname = 0;
            _countRecordsAaaa = 0;
            _countRecordsOther = 0;
            DnssecTimeMSec = 0;
            _setAddressValues = null;
            _setAsnValues = null;
            _denormalizedAddressValues = null;
            _denormalizedAsnValues = null;
            _dictionaryErrorTypeToInternetServices = null;
            StackMapDataCollection = null;

            if (1 < _versionDnsTrace)
            {
                BinaryFileUtility.ReadNullable(r, out _pingPacketLossPct);
                BinaryFileUtility.ReadNullable(r, out _pingRoundTripTimeMSecAvg);
                if (2 < _versionDnsTrace)
                {
                    // ReadObject fills _nextLevel by ref; it was nulled above, so an empty slot
                    // leaves no stale level.
                    BinaryFileUtility.ReadObject(r, ref _nextLevel);
                    if (3 < _versionDnsTrace)
                    {
                        _countRecordsA = r.ReadInt16();
                        _countRecordsNs = r.ReadInt16();
                        _countRecordsCname = r.ReadInt16();
                        _countRecordsAaaa = r.ReadInt16();
                        _countRecordsOther = r.ReadInt16();
                        if (4 < _versionDnsTrace)
                        {
                            BinaryFileUtility.ReadVarString1(r, ref _nameServerId);
                            if (5 < _versionDnsTrace)
                            {
                                DnssecTimeMSec = r.ReadInt32();
                                if (6 < _versionDnsTrace)
                                {
                                    // No cap is applied on read, and duplicate entries collapse in
                                    // the HashSet, so the set can end up smaller than the stored
                                    // count.
                                    byte countItems = r.ReadByte();
                                    if (0 < countItems)
                                    {
                                        _setAddressValues = new HashSet<IPAddressStruct>();
                                        for (byte i = 0; i < countItems; i++)
                                        {
                                            IPAddressStruct val = new IPAddressStruct();
                                            val.Read(r);
                                            _setAddressValues.Add(val);
                                        }
                                    }

                                    countItems = r.ReadByte();
                                    if (0 < countItems)
                                    {
                                        _setAsnValues = new HashSet<uint>();
                                        for (byte i = 0; i < countItems; i++)
                                        {
                                            uint val = r.ReadUInt32();
                                            _setAsnValues.Add(val);
                                        }
                                    }

                                    if (7 < _versionDnsTrace)
                                    {
                                        countItems = r.ReadByte();
                                        if (countItems > 0)
                                        {
                                            // Capacity comes from the stored count; a key that
                                            // appears twice keeps the last set, and null sets are
                                            // skipped.
                                            Dictionary<AvailableSyntheticErrorType, HashSet<short>> dict = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>(countItems);
                                            for (int i = 0; i < countItems; i++)
                                            {
                                                byte key = r.ReadByte();
                                                HashSet<short> subSet = BinaryFileUtility.ReadShortHashSet1(r);
                                                if (subSet != null)
                                                {
                                                    // Copies the read set so the dictionary owns its own
                                                    // instance.
                                                    dict[(AvailableSyntheticErrorType)key] = new HashSet<short>(subSet);
                                                }
                                            }
                                            _dictionaryErrorTypeToInternetServices = dict;
                                        }

                                        if (8 < _versionDnsTrace)
                                        {
                                            PingPacketsSent = r.ReadUInt16();
                                            PingPacketsSuccess = r.ReadUInt16();
                                            if (9 < _versionDnsTrace)
                                            {
                                                // Reads into a local and then assigns it through the
                                                // property, since ReadArray1 needs a ref and the
                                                // property cannot be passed by ref.
                                                StackMapServiceData[] array = null;
                                                BinaryFileUtility.ReadArray1(r, ref array);
                                                StackMapDataCollection = array;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// JSON carries only the ping pair, name server id and the five counts; sets, DNSSEC time,
        /// next level, the dictionary and the stack map are not included.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            SyntheticNodePingRawData.WritePing(dictionary, _pingPacketLossPct, _pingRoundTripTimeMSecAvg);

            new JsonSerializationBuilder(dictionary).AddEntry(JsonKeyNameServerId, _nameServerId).AddEntry(JsonKeyCountRecordsA, _countRecordsA).AddEntry(JsonKeyCountRecordsNs, _countRecordsNs).AddEntry(JsonKeyCountRecordsCname, _countRecordsCname)
                                                  .AddEntry(JsonKeyCountRecordsAaaa, _countRecordsAaaa).AddEntry(JsonKeyCountRecordsOther, _countRecordsOther);
        }

        /// <summary>
        /// Mirrors the JSON write: fields missing from JSON take whatever the JsonDeserializer
        /// getters return for an absent key.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            SyntheticNodePingRawData.ReadPing(dictionary, out _pingPacketLossPct, out _pingRoundTripTimeMSecAvg);

            JsonDeserializer deserializer = new JsonDeserializer(dictionary);
            _nameServerId = deserializer.GetString(JsonKeyNameServerId);
            _countRecordsA = deserializer.GetShort(JsonKeyCountRecordsA);
            _countRecordsNs = deserializer.GetShort(JsonKeyCountRecordsNs);
            _countRecordsCname = deserializer.GetShort(JsonKeyCountRecordsCname);
            _countRecordsAaaa = deserializer.GetShort(JsonKeyCountRecordsAaaa);
            _countRecordsOther = deserializer.GetShort(JsonKeyCountRecordsOther);
        }

        /// <summary>
        /// XML omits an empty name server id and zero counts, which makes the output shorter.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            SyntheticNodePingRawData.WritePing(parent, document, _pingPacketLossPct, _pingRoundTripTimeMSecAvg);

            if (!string.IsNullOrEmpty(_nameServerId))
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyNameServerId, _nameServerId);
            }

            if (_countRecordsA > 0)
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsA, _countRecordsA);
            }
            if (_countRecordsNs > 0)
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsNs, _countRecordsNs);
            }
            if (_countRecordsCname > 0)
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsCname, _countRecordsCname);
            }
            if (_countRecordsAaaa > 0)
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsAaaa, _countRecordsAaaa);
            }
            if (_countRecordsOther > 0)
            {
                parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsOther, _countRecordsOther);
            }
        }

        /// <summary>
        /// A missing element leaves the field unchanged, and nothing is reset first, so omitted
        /// zero counts read back as 0 only when the instance already held 0.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            SyntheticNodePingRawData.ReadPing(parent, out _pingPacketLossPct, out _pingRoundTripTimeMSecAvg);

            XmlNode xmlNode = parent.GetXmlNodeForReading(JsonKeyNameServerId);
            if (xmlNode != null)
            {
                _nameServerId = xmlNode.GetXmlNodeString();
            }

            xmlNode = parent.GetXmlNodeForReading(JsonKeyCountRecordsA);
            if (xmlNode != null)
            {
                _countRecordsA = xmlNode.GetXmlNodeShort();
            }

            xmlNode = parent.GetXmlNodeForReading(JsonKeyCountRecordsNs);
            if (xmlNode != null)
            {
                _countRecordsNs = xmlNode.GetXmlNodeShort();
            }

            xmlNode = parent.GetXmlNodeForReading(JsonKeyCountRecordsCname);
            if (xmlNode != null)
            {
                _countRecordsCname = xmlNode.GetXmlNodeShort();
            }

            xmlNode = parent.GetXmlNodeForReading(JsonKeyCountRecordsAaaa);
            if (xmlNode != null)
            {
                _countRecordsAaaa = xmlNode.GetXmlNodeShort();
            }

            xmlNode = parent.GetXmlNodeForReading(JsonKeyCountRecordsOther);
            if (xmlNode != null)
            {
                _countRecordsOther = xmlNode.GetXmlNodeShort();
            }
        }
        #endregion

        #region IEquatable
        /// <summary>
        /// Returns false for any other node type or for null, before the typed comparison runs.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            SyntheticNodeDnsTraceRawData otherDnsTrace = other as SyntheticNodeDnsTraceRawData;
            return otherDnsTrace != null && Equals(otherDnsTrace);
        }

        /// <summary>
        /// The name server id, the ping loss and RTT (null counted as 0) and the five counts are
        /// always compared. DNSSEC time, sets, next level, dictionary, raw ping counts and stack
        /// map are compared only when either side came from a binary read.
        /// </summary>
        public bool Equals(SyntheticNodeDnsTraceRawData other)
        {
            bool isReadFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            // SequenceEqual compares the sets in enumeration order, not as sets; raw ping counts
            // are skipped when this object's version is below 9, since older layouts do not store
            // them.
            return base.Equals(other) && (!isReadFromBinary || _versionDnsTrace.Equals(other._versionDnsTrace)) && string.Equals(_nameServerId, other._nameServerId) && _pingPacketLossPct.GetValueOrDefault().Equals(other._pingPacketLossPct.GetValueOrDefault())
                && _pingRoundTripTimeMSecAvg.GetValueOrDefault().Equals(other._pingRoundTripTimeMSecAvg.GetValueOrDefault()) && _countRecordsA == other._countRecordsA && _countRecordsNs == other._countRecordsNs && _countRecordsCname == other._countRecordsCname
                && _countRecordsAaaa == other._countRecordsAaaa && _countRecordsOther == other._countRecordsOther && (!isReadFromBinary || (DnssecTimeMSec.Equals(other.DnssecTimeMSec) && CountSetAddressValues.Equals(other.CountSetAddressValues)
                && (CountSetAddressValues == 0 || _setAddressValues.SequenceEqual(other._setAddressValues)) && CountSetAsnValues.Equals(other.CountSetAsnValues) && (CountSetAsnValues == 0 || _setAsnValues.SequenceEqual(other._setAsnValues))
                && ObjectUtility.Equals(_nextLevel, other._nextLevel))) && (!isReadFromBinary || AreErrorTypeDictionariesEqual(_dictionaryErrorTypeToInternetServices, other._dictionaryErrorTypeToInternetServices))
                && (!isReadFromBinary || _versionDnsTrace < 9 || (PingPacketsSent.Equals(other.PingPacketsSent) && PingPacketsSuccess.Equals(other.PingPacketsSuccess))) && (!isReadFromBinary || StackMapDataCollection.SafeSequenceEqual(other.StackMapDataCollection));
        }
        #endregion

        #region IRandomize
        /// <summary>
        /// Fills fields behind the same nested version checks as the binary layout, so a randomized
        /// object at version N only has data that version N can write and read back.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionDnsTrace = RandomizeUtility.RandomByte(parameters, RandomizeVersionDnsTrace);
            if (1 < _versionDnsTrace)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingData))
                {
                    // Loss is rounded to one decimal; at exactly 100.0 no packet came back, so RTT
                    // stays null.
                    _pingPacketLossPct = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizePingPacketLossPct), 1);
                    if (100 > _pingPacketLossPct.Value)
                    {
                        _pingRoundTripTimeMSecAvg = RandomizeUtility.RandomInt(parameters, RandomizePingRoundTripTimeMSecAvg);
                    }
                }

                if (2 < _versionDnsTrace)
                {
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextLevel))
                    {
                        // Builds a fresh randomized level, which can have its own next levels in
                        // turn.
                        _nextLevel = RandomizeUtility.RandomizeObject<SyntheticNodeDnsTraceRawData>(parameters);
                    }

                    if (3 < _versionDnsTrace)
                    {
                        // Must run after the next level is created, because it sums the per-level
                        // counts into this object.
                        RandomizeDnsRecordCounts(parameters);

                        if (4 < _versionDnsTrace)
                        {
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNameServerId))
                            {
                                NameServerId = RandomizeUtility.RandomString(parameters, RandomizeNameServerId);
                            }

                            if (5 < _versionDnsTrace)
                            {
                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnssecTime))
                                {
                                    // DNSSEC time is capped at TotalTimeMSec as it stands after
                                    // base.Randomize; for example, a total of 200 with a random
                                    // 500 gives 200, which keeps DnsTimeMSecNormalized from going
                                    // negative before the clamp.
                                    DnssecTimeMSec = Math.Min(TotalTimeMSec, RandomizeUtility.RandomInt(parameters, RandomizeDnssecTimeMSec));
                                }

                                if (6 < _versionDnsTrace)
                                {
                                    byte countItems = RandomizeUtility.RandomByte(parameters, RandomizeCountSetAddressValues);
                                    if (0 < countItems)
                                    {
                                        _setAddressValues = new HashSet<IPAddressStruct>();
                                        for (byte i = 0; i < countItems; i++)
                                        {
                                            IPAddressStruct addresss = new IPAddressStruct();
                                            addresss.Randomize(parameters);
                                            _setAddressValues.Add(addresss);
                                        }
                                    }

                                    countItems = RandomizeUtility.RandomByte(parameters, RandomizeCountSetAsnValues);
                                    if (0 < countItems)
                                    {
                                        _setAsnValues = new HashSet<uint>();
                                        for (byte i = 0; i < countItems; i++)
                                        {
                                            uint val = RandomizeUtility.RandomUInt(parameters, RandomizeAsnValue);
                                            _setAsnValues.Add(val);
                                        }
                                    }

                                    if (7 < _versionDnsTrace)
                                    {
                                        // Takes the base's service set and error type, so the
                                        // dictionary has at most one entry, matching the error
                                        // type of this object.
                                        HashSet<short> serviceSet = SetInternetServicesUsed;
                                        if (serviceSet != null)
                                        {
                                            _dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>();
                                            _dictionaryErrorTypeToInternetServices[ErrorType] = serviceSet;
                                        }

                                        if (9 < _versionDnsTrace)
                                        {
                                            if (RandomizeUtility.RandomBoolean(parameters, BaseSyntheticNodeRawData.RandomizeHasStackMapServices))
                                            {
                                                // Enumerable.Range builds one randomized element for
                                                // each number from 0 up to the drawn count.
                                                StackMapDataCollection = Enumerable.Range(0, RandomizeUtility.RandomByte(parameters, RandomizeCountStackMapServices)).Select(i => RandomizeUtility.RandomizeObject<StackMapServiceData>(parameters)).ToArray();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Clear / Update / GetDimensionKey / GetMetricValue / AggregateMeasurement / GetTransactionStepRawData / HandleMacros
        /// <summary>
        /// Resets measurement fields and caches so the next Update starts from zero sums; the
        /// version and TransactionStepIndex are not touched.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _countRecordsA = 0;
            _countRecordsAaaa = 0;
            _countRecordsCname = 0;
            _countRecordsNs = 0;
            _countRecordsOther = 0;
            _dictionaryErrorTypeToInternetServices = null;
            DnssecTimeMSec = 0;
            _nameServerId = null;
            _nextLevel = null;
            _pingPacketLossPct = null;
            _pingRoundTripTimeMSecAvg = null;
            _setAddressValues = null;
            _setAsnValues = null;
            _denormalizedAddressValues = null;
            _denormalizedAsnValues = null;
            StackMapDataCollection = null;
        }

        /// <summary>
        /// Ignores any result that is not a DNS trace result before the base runs, then fills ping
        /// data, record counts, the service dictionary and the stack map from it.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            SyntheticNodeDnsTraceTestResultsData dta = data as SyntheticNodeDnsTraceTestResultsData;
            if (dta == null)
            {
                return;
            }

            base.Update(data, useTransactionValue);
            IsDebugOnErrorData = dta.IsDebugOnErrorData;

            PingData pingData = data.GetPingOrTraceRouteLastHopData();
            if (pingData != null)
            {
                _pingPacketLossPct = (float?)pingData.PacketLossPctNullable;
                // With no successful packet, the average RTT is stored as null instead of a
                // meaningless value.
                _pingRoundTripTimeMSecAvg = (0 >= pingData.PacketsSentSuccess) ? null : pingData.RoundTripTimeMSecAvg;
                PingPacketsSent = pingData.PacketsSent;
                PingPacketsSuccess = pingData.PacketsSentSuccess;
            }
            else
            {
                _pingPacketLossPct = null;
                _pingRoundTripTimeMSecAvg = null;
                PingPacketsSent = 0;
                PingPacketsSuccess = 0;
            }

            Dictionary<int, StackMapServiceData> portionsData = null;
            List<DnsTraceDataLevel> listLevels = dta.DnsTrace?.ListLevelsAll;
            int countLevels = listLevels?.Count ?? 0;

            // Counts are added for every level in ListLevelsAll, but address and ASN sets are
            // filled only from the last level's answers.
            for (int i = 0; i < countLevels; i++)
            {
                UpdateDnsRecordCounts(listLevels[i], i == (countLevels - 1));
            }
            // Must run before the next line: the dictionary is what the base uses for services
            // when HasErrorAny is true, and the base's own set is then dropped.
            UpdateServiceDictionary(dta.DnsTrace);
            _setInternetServicesUsed = null;

            // AggregateFromDnsTraceWaterfall creates portionsData through the ref argument when it
            // finds services.
            StackMapServiceData.AggregateFromDnsTraceWaterfall(ref portionsData, dta.DnsTrace);
            SetStackMapServicesUsed = null;
            if (portionsData?.Count > 0)
            {
                // Up to 32 entries are kept as they come; above that, only the 32 with the highest
                // CountRecords are kept, so 40 services become the top 32.
                if (portionsData.Count <= 32)
                {
                    StackMapDataCollection = portionsData.Values.ToArray();
                }
                else
                {
                    StackMapDataCollection = portionsData.Values.OrderByDescending(c => c.CountRecords).Take(32).ToArray();
                }
                portionsData = null;
            }
        }

        /// <summary>
        /// Fills one level object of the chain from one trace level, with the parent trace
        /// providing error flags; unlike the results Update, counts here cover only this level and
        /// always fill the sets.
        /// </summary>
        public void Update(DnsTraceDataLevel level, DnsTraceData levelParent)
        {
            if (level == null)
            {
                return;
            }

            // TotalTimeMSec must be set here, because DnsTimeMSecNormalized subtracts DNSSEC time
            // from it.
            TotalTimeMSec = level.TotalLookupTimeMSecNormalized;

            if (levelParent != null)
            {
                UpdateErrorFlags(levelParent);
            }

            DnsTraceDataLevelGroup groupLast = level.LastGroup;
            DnsTraceDataLevelGroupStats statsFirst = groupLast?.FirstStats;
            // A traceroute present in the first stats marks debug data; UpdatePingStats may also
            // set the flag, so it is assigned only after that call.
            bool hasDebugOnError = statsFirst?.TraceRoute != null;
            PingData ping = statsFirst?.Ping;

            AddressStruct = IPAddressStruct.FromIPAddress(level.Address);
            Url = statsFirst?.ServerAddressInputHost;
            UpdatePingStats(ping, ref hasDebugOnError);
            HasDebugOnError = hasDebugOnError;
            // applySetData is true because this object stands for one level, whose answers give
            // its addresses and ASNs.
            UpdateDnsRecordCounts(level, true);
        }

        /// <summary>
        /// Returns the sets themselves, not the denormalized text, for the address and ASN
        /// dimensions; both service dimensions map to the same base set.
        /// </summary>
        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.AddressNormalized: return SetAddressValues;
                case AvailableLightCustomReportNonDateKey.AsnNumberNormalized: return SetAsnValues;
                case AvailableLightCustomReportNonDateKey.DnsNameServerId: return NameServerId;
                case AvailableLightCustomReportNonDateKey.TransactionStepIndex: return TransactionStepIndex;
                case AvailableLightCustomReportNonDateKey.ServicesInError:
                case AvailableLightCustomReportNonDateKey.ServicesNormalized: return SetInternetServicesUsed;
                default: return base.GetDimensionKey(filter, delGenerateObject);
            }
        }

        /// <summary>
        /// DNSSEC time 0 yields null, so runs without DNSSEC do not count as zero; DNS time always
        /// has a value.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.DnsCountA:
                    result = _countRecordsA;
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountAaaa:
                    result = _countRecordsAaaa;
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountCname:
                    result = _countRecordsCname;
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountNs:
                    result = _countRecordsNs;
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountOther:
                    result = _countRecordsOther;
                    break;
                case AvailablePartitionTestReportMetricType.DnssecTimeMSec:
                    if (DnssecTimeMSec != 0)
                    {
                        result = DnssecTimeMsecNormalized;
                    }
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec:
                    result = DnsTimeMSecNormalized;
                    break;
                default:
                    result = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns false for DNSSEC time 0, so such runs are skipped in the same way GetMetricValue
        /// skips them.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.DnsCountA:
                    result = AggregateMeasurement(measurement, _countRecordsA);
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountAaaa:
                    result = AggregateMeasurement(measurement, _countRecordsAaaa);
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountCname:
                    result = AggregateMeasurement(measurement, _countRecordsCname);
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountNs:
                    result = AggregateMeasurement(measurement, _countRecordsNs);
                    break;
                case AvailablePartitionTestReportMetricType.DnsCountOther:
                    result = AggregateMeasurement(measurement, _countRecordsOther);
                    break;
                case AvailablePartitionTestReportMetricType.DnssecTimeMSec:
                    if (DnssecTimeMSec != 0)
                    {
                        result = AggregateMeasurement(measurement, DnssecTimeMsecNormalized);
                    }
                    break;
                case AvailablePartitionTestReportMetricType.DnsTimeMSec:
                    result = AggregateMeasurement(measurement, DnsTimeMSecNormalized);
                    break;
                default:
                    result = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Step 0 returns this. With a chain, each step moves one link: for this→A→B, step 2 gives
        /// B and step 3 gives null. Without a chain, step 1 returns this and higher steps return
        /// null.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(ushort transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
        {
            SyntheticNodeDnsTraceRawData raw = this;
            if (0 < transactionStepIndex)
            {
                if (_nextLevel != null)
                {
                    while (0 < transactionStepIndex && raw != null)
                    {
                        raw = raw._nextLevel;
                        transactionStepIndex--;
                    }
                }
                else if (1 < transactionStepIndex)
                {
                    raw = null;
                }
            }
            return raw;
        }

        /// <summary>
        /// The keyword is lowercased before matching and before being passed to the base; zero or
        /// absent values give an empty string, and the method returns true whenever some handler
        /// set a result.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "countaaaarecords":
                    // Zero counts render as empty text instead of "0"; the other-records count has
                    // no macro here and goes to the base.
                    result = _countRecordsAaaa > 0 ? _countRecordsAaaa.ToString() : string.Empty;
                    break;
                case "countaddress":
                    byte countSetAddressValues = CountSetAddressValues;
                    result = (0 < countSetAddressValues) ? string.Format("{0}", countSetAddressValues) : string.Empty;
                    break;
                case "countarecords":
                    result = _countRecordsA > 0 ? _countRecordsA.ToString() : string.Empty;
                    break;
                case "countasn":
                    byte countSetAsnValues = CountSetAsnValues;
                    result = (0 < countSetAsnValues) ? string.Format("{0}", countSetAsnValues) : string.Empty;
                    break;
                case "countcnamerecords":
                    result = _countRecordsCname > 0 ? _countRecordsCname.ToString() : string.Empty;
                    break;
                case "countnsrecords":
                    result = _countRecordsNs > 0 ? _countRecordsNs.ToString() : string.Empty;
                    break;
                case "pingpacketlosspct":
                    result = _pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString() : string.Empty;
                    break;
                case "pingroundtriptimeavg":
                    result = _pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.Value.ToString() : string.Empty;
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            return (result != null);
        }

        /// <summary>
        /// Counts the levels after this one, for example this→A→B gives 2; without a chain the
        /// object itself counts as 1 step. successes always equals the total.
        /// </summary>
        public override byte GetTransactionStepsCount(out byte successes)
        {
            byte result = 0;
            if (_nextLevel != null)
            {
                SyntheticNodeDnsTraceRawData raw = _nextLevel;
                do
                {
                    result++;
                    raw = raw._nextLevel;
                } while (raw != null);
            }
            else
            {
                result = 1;
            }
            successes = result;
            return result;
        }

        /// <summary>
        /// The dictionary, when it has entries, takes precedence over the base pairs.
        /// </summary>
        public override IEnumerable<string> GetErrorTypeToInternetServicesPairs()
        {
            if (_dictionaryErrorTypeToInternetServices.SafeCount() > 0)
            {
                return GetErrorTypeToInternetServicesPairs(_dictionaryErrorTypeToInternetServices);
            }
            return base.GetErrorTypeToInternetServicesPairs();
        }

        /// <summary>
        /// Attaches back-references to each element before returning the array: this object as
        /// RawData, and the additional monitor data when its service set contains the element's id.
        /// A null collection is returned as null.
        /// </summary>
        public override IEnumerable<StackMapServiceData> GetStackMapServiceData()
        {
            if (StackMapDataCollection != null)
            {
                for (int i = 0; i < StackMapDataCollection.Length; i++)
                {
                    StackMapServiceData portion = StackMapDataCollection[i];
                    if (AdditionalMonitorRawData?.SetStackMapServicesUsed?.Contains(portion.StackMapServiceId) == true)
                    {
                        portion.AdditionalMonitorRawData = AdditionalMonitorRawData;
                    }
                    portion.RawData = this;
                }
            }
            return StackMapDataCollection;
        }
        #endregion
        #endregion

        #region Monitor Header
        /// <summary>
        /// Nine header columns, whose order must match the nine values written by
        /// GetMonitorContentAdditional.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter hw = new HtmlWriter();
            hw.Th("Ping-Packet-Loss [%]").Th("Ping-Round-Trip-Time [msec]").Th("Count-DNS-A").Th("Count-DNS-NS").Th("Count-DNS-CNAME").Th("Count-DNS-AAAA").Th("Count-DNS-OTHER").Th("Count-Address").Th("Count-ASN");
            return hw.ToString();
        }

        /// <summary>
        /// Empty cells get a non-breaking space so HTML table cells keep their shape; numbers use
        /// the invariant culture.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter hw = new HtmlWriter();
            byte countAddressValues = CountSetAddressValues;
            byte countAsnValues = CountSetAsnValues;

            string[] results = new string[]
            {
                _pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                _pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                _countRecordsA > 0 ? _countRecordsA.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                _countRecordsNs > 0 ? _countRecordsNs.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                _countRecordsCname > 0 ? _countRecordsCname.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                _countRecordsAaaa > 0 ? _countRecordsAaaa.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                _countRecordsOther > 0 ? _countRecordsOther.ToString(CultureInfo.InvariantCulture) : "&nbsp;",
                0 < countAddressValues ? string.Format("{0}", countAddressValues) : "&nbsp;",
                0 < countAsnValues ? string.Format("{0}", countAsnValues) : "&nbsp;"
            };

            for (byte i = 0; i < results.Length; i++)
            {
                hw.Td(results[i]);
            }
            return hw.ToString();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Detail flags and the error code are copied only when the trace has an error; otherwise
        /// only HasErrorAny is set and the other flags keep their earlier values.
        /// </summary>
        private void UpdateErrorFlags(DnsTraceData dnsTrace)
        {
            HasErrorAny = dnsTrace.HasError;
            if (HasErrorAny)
            {
                ErrorCode = (int)dnsTrace.ErrorCode;
                HasErrorDns = dnsTrace.HasDnsFailure;
                HasErrorObjectContentSystem = dnsTrace.HasObjectContentSystemFailure;
                HasErrorPageContent = dnsTrace.HasPageContentFailure;
                HasErrorSsl = dnsTrace.HasSslFailure;
                HasErrorTimeout = dnsTrace.HasTimeoutFailure;
            }
        }

        /// <summary>
        /// The same mapping as in the results Update: for example, 0 successful packets gives a
        /// null RTT while the loss is still recorded.
        /// </summary>
        private void UpdatePingStats(PingData ping, ref bool hasDebugOnError)
        {
            if (ping != null)
            {
                // The flag is only ever raised here, never cleared, so a traceroute found earlier
                // by the caller is kept.
                if (ping.IsFromDebugOnFailure)
                {
                    hasDebugOnError = true;
                }
                _pingPacketLossPct = (float?)ping.PacketLossPctNullable;
                _pingRoundTripTimeMSecAvg = (0 >= ping.PacketsSentSuccess) ? null : ping.RoundTripTimeMSecAvg;
                PingPacketsSent = ping.PacketsSent;
                PingPacketsSuccess = ping.PacketsSentSuccess;
            }
            else
            {
                _pingPacketLossPct = null;
                _pingRoundTripTimeMSecAvg = null;
                PingPacketsSent = 0;
                PingPacketsSuccess = 0;
            }
        }

        /// <summary>
        /// Uses only the last group of the level and its first stats. DNSSEC time is added across
        /// calls, while NameServerId is overwritten, so the last level processed wins.
        /// </summary>
        private void UpdateDnsRecordCounts(DnsTraceDataLevel level, bool applySetData)
        {
            DnsTraceDataLevelGroup lastGroup = level.LastGroup;
            if (lastGroup == null)
            {
                return;
            }

            DnsTraceDataLevelGroupStats stats = lastGroup.FirstStats;
            if (stats != null)
            {
                DnssecTimeMSec += stats.DnssecTimeMSec;
                NameServerId = stats.NameServerId;
            }

            DnsTraceResponseData responseData = lastGroup.ResponseData;
            // Authority records are counted but never feed the address and ASN sets.
            UpdateDnsRecordCounts(responseData.ListAuthorities, false);
            UpdateDnsRecordCounts(responseData.ListAnswers, applySetData);
        }

        /// <summary>
        /// A and AAAA answers can feed the sets; any type not listed, including Any, counts as
        /// other.
        /// </summary>
        private void UpdateDnsRecordCounts(List<DnsTraceResponseRecordAnswer> answers, bool applySetData)
        {
            int countAnwers = answers?.Count ?? 0;

            for (int i = 0; i < countAnwers; i++)
            {
                DnsTraceResponseRecordAnswer answer = answers[i];
                switch (answer.DnsType)
                {
                    case AvailableDnsTraceType.A:
                        _countRecordsA++;
                        if (applySetData)
                        {
                            ApplySetData(answer);
                        }
                        break;
                    case AvailableDnsTraceType.Cname:
                        _countRecordsCname++;
                        break;
                    case AvailableDnsTraceType.Aaaa:
                        _countRecordsAaaa++;
                        if (applySetData)
                        {
                            ApplySetData(answer);
                        }
                        break;
                    case AvailableDnsTraceType.Ns:
                        _countRecordsNs++;
                        break;
                    case AvailableDnsTraceType.Any:
                    case AvailableDnsTraceType.Other:
                    default:
                        _countRecordsOther++;
                        break;
                }
            }
        }

        /// <summary>
        /// ASNs are added before the address; Info that is empty or does not parse as an IP address
        /// is skipped without error.
        /// </summary>
        private void ApplySetData(DnsTraceResponseRecordAnswer answer)
        {
            List<uint> asnValuesList = answer.ListAsnValues;
            int countItems = asnValuesList?.Count ?? 0;
            if (0 < countItems)
            {
                foreach (uint asnValue in asnValuesList)
                {
                    AddSetAsnValue(asnValue);
                }
            }

            string address = answer.Info;
            if (!string.IsNullOrEmpty(address) && IPAddressStruct.TryParse(address, out IPAddressStruct ipAddress))
            {
                AddSetAddressValue(ipAddress);
            }
        }

        /// <summary>
        /// Returns false when the set already holds 16 entries or the address is a duplicate; the
        /// cache is cleared even on a duplicate, which only forces a rebuild.
        /// </summary>
        private bool AddSetAddressValue(IPAddressStruct addr)
        {
            if (_setAddressValues == null)
            {
                _setAddressValues = new HashSet<IPAddressStruct>();
            }
            else if (CountSetAddressValues >= MaxAddressValues)
            {
                return false;
            }
            _denormalizedAddressValues = null;
            return _setAddressValues.Add(addr);
        }

        private bool AddSetAsnValue(uint asn)
        {
            // ASN 0 is never stored, so empty values from answers do not enter the set.
            if (asn == 0)
            {
                return false;
            }

            // The cap check is skipped when the set is created, since a new set is empty; with 8
            // entries, any further ASN is refused.
            if (_setAsnValues == null)
            {
                _setAsnValues = new HashSet<uint>();
            }
            else if (CountSetAsnValues >= MaxAsnValues)
            {
                return false;
            }
            _denormalizedAsnValues = null;
            return _setAsnValues.Add(asn);
        }

        /// <summary>
        /// Walks the ListLevels of a trace and follows the last level's CNAME trace recursively.
        /// The trace's own error code applies to its last level only when that level has no CNAME
        /// trace; other levels get Unknown, so the error lands at the end of the CNAME chain.
        /// </summary>
        private void UpdateServiceDictionary(DnsTraceData dnsTraceData)
        {
            if (dnsTraceData == null)
            {
                return;
            }

            DnsTraceData cName = null;
            List<DnsTraceDataLevel> listLevels = dnsTraceData.ListLevels;
            int countLevels = listLevels?.Count ?? 0;

            for (int i = 0; i < countLevels; i++)
            {
                bool isLast = i == (countLevels - 1);
                DnsTraceDataLevel level = listLevels[i];
                cName = isLast ? level.CNameDnsTrace : null;
                UpdateErrorTypeToServiceDictionary(level,
                    (isLast && cName == null) ? dnsTraceData.ErrorCode : AvailableDnsTraceErrorCode.Unknown,
                ref _dictionaryErrorTypeToInternetServices);
            }

            // cName holds the last level's CNAME trace after the loop, because it is nulled for
            // every earlier level.
            if (cName != null)
            {
                UpdateServiceDictionary(cName);
            }
        }

        /// <summary>
        /// With a chain, every following level gets fresh counts (replacing those from its own
        /// Randomize) and their sum is added to this object; for example, A counts of 3 and 4 add
        /// 7. Without a chain, this object gets its own counts.
        /// </summary>
        private void RandomizeDnsRecordCounts(IDictionary<string, RandomizeParameter> parameters)
        {
            SyntheticNodeDnsTraceRawData raw = _nextLevel;
            if (raw != null)
            {
                do
                {
                    RandomizeDnsRecordCounts(parameters, raw, ref _countRecordsA, ref _countRecordsNs, ref _countRecordsCname, ref _countRecordsAaaa, ref _countRecordsOther);
                    raw = raw._nextLevel;
                } while (raw != null);
            }
            else
            {
                RandomizeDnsRecordCounts(parameters, this);
            }
        }

        /// <summary>
        /// Randomizes one level, then adds its counts to the caller's fields passed by ref.
        /// </summary>
        private void RandomizeDnsRecordCounts(IDictionary<string, RandomizeParameter> parameters, SyntheticNodeDnsTraceRawData dnsTraceRawData, ref short topLevelA, ref short topLevelNs, ref short topLevelCname, ref short topLevelAaaa, ref short topLevelOther)
        {
            RandomizeDnsRecordCounts(parameters, dnsTraceRawData);
            topLevelA += dnsTraceRawData._countRecordsA;
            topLevelNs += dnsTraceRawData._countRecordsNs;
            topLevelCname += dnsTraceRawData._countRecordsCname;
            topLevelAaaa += dnsTraceRawData._countRecordsAaaa;
            topLevelOther += dnsTraceRawData._countRecordsOther;
        }

        /// <summary>
        /// Overwrites all five counts of the given level with values drawn from the ranges declared
        /// above.
        /// </summary>
        private void RandomizeDnsRecordCounts(IDictionary<string, RandomizeParameter> parameters, SyntheticNodeDnsTraceRawData dnsTraceRawData)
        {
            dnsTraceRawData._countRecordsA = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsA);
            dnsTraceRawData._countRecordsNs = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsNs);
            dnsTraceRawData._countRecordsCname = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsCname);
            dnsTraceRawData._countRecordsAaaa = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsAaaa);
            dnsTraceRawData._countRecordsOther = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsOther);
        }
        #endregion
    }
    #endregion
}
