/*
 * Holds one DNS trace synthetic-test record and moves it between binary, JSON, XML, report-metric
 * and HTML-monitor forms. Update fills it from test results: it tallies DNS answer records by
 * type, collects up to 16 answer addresses and 8 ASN values, takes ping statistics and groups
 * internet-service ids by error type. Randomize builds test instances instead. Levels of a trace
 * form a singly linked chain through _nextLevel, which copying, equality, step lookups and step
 * counts walk. The binary format is versioned: WriteNoEndOfRecord and ReadNoEndOfRecord gate each
 * field group on the same nested version checks, so both must keep the same field order.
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
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Each instance is one level. Further levels hang off NextLevelRawData, and a top-level
    /// instance built by Randomize carries the summed record counts of its chain.
    /// </summary>
    public class SyntheticNodeDnsTraceRawData : BaseSyntheticNodeRawData, IEquatable<SyntheticNodeDnsTraceRawData>, IRandomize
    {
        /// <summary>
        /// Binary layout version. Each step from 2 to 10 adds one group of fields, and a group is
        /// read or written only when the stored version is above that group's threshold.
        /// </summary>
        public const byte CurrentVersionValueDnsTrace = 10;
        public const string ClassName = nameof(SyntheticNodeDnsTraceRawData);

        /// <summary>
        /// Keys for the parameter dictionary passed to Randomize, built from the class name, e.g.
        /// the A-record count key is SyntheticNodeDnsTraceRawData.CountRecordsA.
        /// </summary>
        public const string RandomizeVersionDnsTraceKey = ClassName + ".Version";
        public const string RandomizeAsnValueKey = ClassName + ".AsnValue";
        public const string RandomizeCountRecordsAKey = ClassName + "." + nameof(CountRecordsA);
        public const string RandomizeCountRecordsAaaaKey = ClassName + "." + nameof(CountRecordsAaaa);
        public const string RandomizeCountRecordsCnameKey = ClassName + "." + nameof(CountRecordsCname);
        public const string RandomizeCountRecordsNsKey = ClassName + "." + nameof(CountRecordsNs);
        public const string RandomizeCountRecordsOtherKey = ClassName + "." + nameof(CountRecordsOther);
        public const string RandomizeCountSetAddressValuesKey = ClassName + "." + nameof(CountSetAddressValues);
        public const string RandomizeCountSetAsnValuesKey = ClassName + "." + nameof(CountSetAsnValues);
        public const string RandomizeDnssecTimeMSecKey = ClassName + "." + nameof(DnssecTimeMSec);
        public const string RandomizeHasDnssecTimeKey = ClassName + ".HasDnssecTime";
        public const string RandomizeHasNameServerIdKey = ClassName + ".HasNameServerId";
        public const string RandomizeHasNextLevelKey = ClassName + ".HasNextLevel";
        public const string RandomizeHasPingDataKey = ClassName + ".HasPingData";
        public const string RandomizeNameServerIdKey = ClassName + "." + nameof(NameServerId);
        public const string RandomizePingPacketLossPctKey = ClassName + "." + nameof(PingPacketLossPct);
        public const string RandomizePingPacketsSentKey = ClassName + "." + nameof(PingPacketsSent);
        public const string RandomizePingPacketsSuccessKey = ClassName + "." + nameof(PingPacketsSuccess);
        public const string RandomizePingRoundTripTimeMSecAvgKey = ClassName + ".PingRoundTripTimeMSecAvg";
        public const string RandomizeCountStackMapServicesKey = ClassName + ".CountStackMapServices";

        /// <summary>
        /// Each parameter pairs its key with bounds or a candidate list. The version parameter
        /// lists only CurrentVersionValueDnsTrace as a candidate.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionDnsTrace = new RandomizeParameter(RandomizeVersionDnsTraceKey, new long[] { CurrentVersionValueDnsTrace });
        private static readonly RandomizeParameter RandomizeAsnValue = new RandomizeParameter(RandomizeAsnValueKey, 1000, 9999);
        private static readonly RandomizeParameter RandomizeCountRecordsA = new RandomizeParameter(RandomizeCountRecordsAKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountRecordsAaaa = new RandomizeParameter(RandomizeCountRecordsAaaaKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountRecordsCname = new RandomizeParameter(RandomizeCountRecordsCnameKey, 0, 1);
        private static readonly RandomizeParameter RandomizeCountRecordsNs = new RandomizeParameter(RandomizeCountRecordsNsKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountRecordsOther = new RandomizeParameter(RandomizeCountRecordsOtherKey, 0, 10);
        private static readonly RandomizeParameter RandomizeCountSetAddressValues = new RandomizeParameter(RandomizeCountSetAddressValuesKey, 0, 2);
        private static readonly RandomizeParameter RandomizeCountSetAsnValues = new RandomizeParameter(RandomizeCountSetAsnValuesKey, 0, 2);
        private static readonly RandomizeParameter RandomizeDnssecTimeMSec = new RandomizeParameter(RandomizeDnssecTimeMSecKey, 10, 1000);
        private static readonly RandomizeParameter RandomizeHasDnssecTime = new BooleanRandomizeParameter(RandomizeHasDnssecTimeKey, 20);
        private static readonly RandomizeParameter RandomizeHasNameServerId = new BooleanRandomizeParameter(RandomizeHasNameServerIdKey, 25);
        private static readonly RandomizeParameter RandomizeHasNextLevel = new BooleanRandomizeParameter(RandomizeHasNextLevelKey);
        /// <summary>
        /// Candidate list of four zeros and one one, read through RandomBoolean in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPingData = new RandomizeParameter(RandomizeHasPingDataKey, new long[] { 0, 0, 0, 0, 1 });
        private static readonly RandomizeParameter RandomizeNameServerId = new EnglishStringRandomizeParameter(RandomizeNameServerIdKey, 8, 16);
        private static readonly RandomizeParameter RandomizePingPacketLossPct = new RandomizeParameter(RandomizePingPacketLossPctKey, 0, 100);
        private static readonly RandomizeParameter RandomizePingPacketsSent = new RandomizeParameter(RandomizePingPacketsSentKey, new long[] { 3, 5, 10 });
        private static readonly RandomizeParameter RandomizePingPacketsSuccess = new RandomizeParameter(RandomizePingPacketsSuccessKey, 0, 10);
        private static readonly RandomizeParameter RandomizePingRoundTripTimeMSecAvg = new RandomizeParameter(RandomizePingRoundTripTimeMSecAvgKey, 1, 500);
        private static readonly RandomizeParameter RandomizeCountStackMapServices = new RandomizeParameter(RandomizeCountStackMapServicesKey, 1, 5);

        /// <summary>
        /// Starts at the current version, so new instances use the full layout. A binary read
        /// overwrites it with the stored version, which then gates the groups read and, after
        /// ValidateVersionForWriting, the groups written.
        /// </summary>
        private byte _versionDnsTrace = CurrentVersionValueDnsTrace;
        private float? _pingPacketLossPct;
        private HashSet<IPAddressStruct> _setAddressValues;
        private HashSet<uint> _setAsnValues;
        private int? _pingRoundTripTimeMSecAvg;

        /// <summary>
        /// Next level of the trace. Levels form a singly linked chain that the copy constructor,
        /// binary I/O, equality and transaction-step lookups follow.
        /// </summary>
        private SyntheticNodeDnsTraceRawData _nextLevel;
        private short _countRecordsA;
        private short _countRecordsNs;
        private short _countRecordsCname;
        private short _countRecordsAaaa;
        private short _countRecordsOther;
        private string _nameServerId;
        /// <summary>
        /// Maps an error type to the internet-service ids seen under it. UpdateServiceDictionary
        /// fills it, and copies share it by reference.
        /// </summary>
        private Dictionary<AvailableSyntheticErrorType, HashSet<short>> _dictionaryErrorTypeToInternetServices;

        private const string JsonKeyCountRecordsA = "CountDnsRecordsA";
        private const string JsonKeyCountRecordsNs = "CountDnsRecordsNs";
        private const string JsonKeyCountRecordsCname = "CountDnsRecordsCname";
        private const string JsonKeyCountRecordsAaaa = "CountDnsRecordsAaaa";
        private const string JsonKeyCountRecordsOther = "CountDnsRecordsOther";
        private const string JsonKeyNameServerId = "NameServerId";

        /// <summary>
        /// Caps applied by the set setters and by AddSetAddressValue/AddSetAsnValue. Binary reads
        /// take the stored byte count as is, up to 255.
        /// </summary>
        private const int MaxAddressValues = 16;
        private const int MaxAsnValues = 8;
        private const string DenormalizedValueSeparator = ",";

        /// <summary>
        /// Lazy caches for the Denormalized getters. The setters, the Add helpers, Clear and binary
        /// reads reset them to null.
        /// </summary>
        private string _denormalizedAddressValues;
        private string _denormalizedAsnValues;

        public short CountRecordsA
        {
            get { return _countRecordsA; }
            set { _countRecordsA = value; }
        }

        public short CountRecordsAaaa
        {
            get { return _countRecordsAaaa; }
            set { _countRecordsAaaa = value; }
        }

        public short CountRecordsCname
        {
            get { return _countRecordsCname; }
            set { _countRecordsCname = value; }
        }

        public short CountRecordsNs
        {
            get { return _countRecordsNs; }
            set { _countRecordsNs = value; }
        }

        public short CountRecordsOther
        {
            get { return _countRecordsOther; }
            set { _countRecordsOther = value; }
        }

        /// <summary>
        /// Set sizes as bytes, zero when a set is null. The binary writer writes these same values
        /// as its count bytes.
        /// </summary>
        public byte CountSetAddressValues => (byte)(_setAddressValues?.Count ?? 0);
        public byte CountSetAsnValues => (byte)(_setAsnValues?.Count ?? 0);

        public Dictionary<AvailableSyntheticErrorType, HashSet<short>> DictionaryErrorTypeToInternetServices
        {
            get { return _dictionaryErrorTypeToInternetServices; }
            set { _dictionaryErrorTypeToInternetServices = value; }
        }

        public string DenormalizedAddressValues
        {
            get
            {
                // The cache is built only on first demand while values exist: the set is copied,
                // sorted by IPAddressStruct's ordering and comma-joined. With no values the getter
                // returns the cached field, which is null after Clear, a setter call or a read.
                if (0 < CountSetAddressValues && string.IsNullOrEmpty(_denormalizedAddressValues))
                {
                    List<IPAddressStruct> listAddresses = new List<IPAddressStruct>(_setAddressValues);
                    if (1 < listAddresses.Count) listAddresses.Sort();
                    _denormalizedAddressValues = string.Join(DenormalizedValueSeparator, listAddresses);
                }

                return _denormalizedAddressValues;
            }
        }

        public string DenormalizedAsnValues
        {
            get
            {
                // Same lazy cache for ASN values. A set holding 300 and 20 yields 20,300, because
                // the values are sorted numerically before joining.
                if (0 < CountSetAsnValues && string.IsNullOrEmpty(_denormalizedAsnValues))
                {
                    List<uint> listAsnValues = new List<uint>(_setAsnValues);
                    if (1 < listAsnValues.Count) listAsnValues.Sort();
                    _denormalizedAsnValues = string.Join(DenormalizedValueSeparator, listAsnValues);
                }

                return _denormalizedAsnValues;
            }
        }

        /// <summary>
        /// Raw DNSSEC time. UpdateDnsRecordCounts adds each level's value to it, and Randomize caps
        /// it at TotalTimeMSec.
        /// </summary>
        public int DnssecTimeMSec { get; set; }

        public int DnssecTimeMsecNormalized => BaseWaterfallMetric.GetNormalizedMSec(DnssecTimeMSec);
        /// <summary>
        /// DNS time is the total minus the normalized DNSSEC time, floored at zero. A total of 120
        /// and a normalized DNSSEC time of 30 give 90, while a DNSSEC time of 150 gives 0 instead
        /// of -30.
        /// </summary>
        public int DnsTimeMSecNormalized => Math.Max(0, TotalTimeMSec - DnssecTimeMsecNormalized);

        public SyntheticNodeDnsTraceRawData LastLevelRawData
        {
            get
            {
                // Walks the chain to its last link. With no next level, the instance itself is
                // returned.
                SyntheticNodeDnsTraceRawData result = this;
                while (null != result._nextLevel) result = result._nextLevel;
                return result;
            }
        }

        public string NameServerId
        {
            get { return _nameServerId; }
            set
            {
                // The stored value goes through ConfigParameter.SetMember with 64 and the
                // randomize key. Randomize and UpdateDnsRecordCounts use this setter, while the
                // binary, JSON and XML readers and the copy constructor write the field directly.
                ConfigParameter.SetMember(
                    ref _nameServerId,
                    value,
                    64,
                    RandomizeNameServerIdKey);
            }
        }

        public SyntheticNodeDnsTraceRawData NextLevelRawData
        {
            get { return _nextLevel; }
            set { _nextLevel = value; }
        }

        public HashSet<IPAddressStruct> SetAddressValues
        {
            get { return _setAddressValues; }
            set
            {
                // Any replacement first invalidates the cached joined string. A non-null input is
                // copied into a new set, skipping duplicates without stopping, and copying stops
                // once MaxAddressValues entries are held: 20 distinct addresses keep the first 16
                // in the input's enumeration order. Null clears the set.
                _denormalizedAddressValues = null;
                if (null != value)
                {
                    _setAddressValues = new HashSet<IPAddressStruct>();

                    foreach (IPAddressStruct addr in value)
                    {
                        if (_setAddressValues.Add(addr) == false) continue;
                        if (MaxAddressValues > _setAddressValues.Count) continue;
                        break;
                    }
                }
                else
                {
                    _setAddressValues = null;
                }
            }
        }

        public HashSet<uint> SetAsnValues
        {
            get { return _setAsnValues; }
            set
            {
                // Same rules as the address setter, capped at MaxAsnValues: a 10-value input keeps
                // its first 8 distinct values.
                _denormalizedAsnValues = null;
                if (null != value)
                {
                    _setAsnValues = new HashSet<uint>();

                    foreach (uint asnValue in value)
                    {
                        if (_setAsnValues.Add(asnValue) == false) continue;
                        if (MaxAsnValues > _setAsnValues.Count) continue;
                        break;
                    }
                }
                else
                {
                    _setAsnValues = null;
                }
            }
        }

        /// <summary>
        /// Update fills this with at most 32 entries. It stays null when nothing was aggregated,
        /// read or drawn.
        /// </summary>
        public StackMapServiceData[] StackMapDataCollection { get; set; }

        public byte TransactionStepIndex { get; private set; }

        public byte VersionDnsTrace
        {
            get { return _versionDnsTrace; }
            // Stored versions pass through ValidateVersionForReading against the current version
            // before any gate uses them.
            private set { _versionDnsTrace = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueDnsTrace); }
        }

        public override byte JsonVersion
        {
            // JSON layout version, fixed at 1 and independent of the binary version.
            get { return 1; }
        }
        /// <summary>
        /// Both flags need a nonzero TransactionStepIndex. Reachability asks the last link of the
        /// chain whether its page is available.
        /// </summary>
        public override bool IsLastRecord => TransactionStepIndex > 0 && _nextLevel == null;
        public override bool IsLastRecordReachable => TransactionStepIndex > 0 && LastLevelRawData.IsPageAvailable;

        /// <summary>
        /// Exposes the chain to step walking in the base class.
        /// </summary>
        public override BaseSyntheticNodeRawData NextStepObject => _nextLevel;

        public override float? PingPacketLossPct
        {
            get { return _pingPacketLossPct; }
            set { _pingPacketLossPct = value; }
        }

        public override ushort PingPacketsSent { get; set; }

        public override ushort PingPacketsSuccess { get; set; }

        public override int? PingRoundTripMSecAvg
        {
            get { return _pingRoundTripTimeMSecAvg; }
            set { _pingRoundTripTimeMSecAvg = value; }
        }

        public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                // This type's dimensions come first, followed by the base class's. A new list is
                // built on every access.
                List<AvailableLightCustomReportNonDateKey> result = new List<AvailableLightCustomReportNonDateKey>
                {
                    AvailableLightCustomReportNonDateKey.SetAddressValues,
                    AvailableLightCustomReportNonDateKey.SetAsnValues,
                    AvailableLightCustomReportNonDateKey.NameServerId,
                    AvailableLightCustomReportNonDateKey.DnsTraceLevel,
                    AvailableLightCustomReportNonDateKey.InternetService,
                    AvailableLightCustomReportNonDateKey.TransactionStepIndex
                };
                result.AddRange(base.RegisteredDimensions);
                return result;
            }
        }

        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // DnssecTime and DnsTime are served by GetMetricValue and AggregateMeasurement
                // below. The base metrics follow the ones listed here in a new list on every
                // access.
                List<AvailablePartitionTestReportMetricType> result = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.PingPacketLoss,
                    AvailablePartitionTestReportMetricType.Exceptions,
                    AvailablePartitionTestReportMetricType.PingPacketsSent,
                    AvailablePartitionTestReportMetricType.PingPacketsSuccess,
                    AvailablePartitionTestReportMetricType.PingRoundTripTime,
                    AvailablePartitionTestReportMetricType.DnsCountRecordsA,
                    AvailablePartitionTestReportMetricType.DnsCountRecordsNs,
                    AvailablePartitionTestReportMetricType.DnsCountRecordsCname,
                    AvailablePartitionTestReportMetricType.DnsCountRecordsAAAA,
                    AvailablePartitionTestReportMetricType.DnsCountRecordsOther,
                    AvailablePartitionTestReportMetricType.DnssecTime,
                    AvailablePartitionTestReportMetricType.DnsTime
                };
                result.AddRange(base.RegisteredMetrics);
                return result;
            }
        }

        public SyntheticNodeDnsTraceRawData()
        {
        }

        /// <summary>
        /// Copies the level chain deeply by recursing into this constructor, and copies both sets
        /// into new sets. The error-type dictionary is assigned by reference, and
        /// StackMapDataCollection gets a new array holding the same element objects. The
        /// denormalized caches stay null and are rebuilt on demand.
        /// </summary>
        public SyntheticNodeDnsTraceRawData(SyntheticNodeDnsTraceRawData copyFrom)
            : base(copyFrom)
        {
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

            if (null != copyFrom._nextLevel) _nextLevel = new SyntheticNodeDnsTraceRawData(copyFrom._nextLevel);
            if (null != copyFrom._setAddressValues) _setAddressValues = new HashSet<IPAddressStruct>(copyFrom._setAddressValues);
            if (null != copyFrom._setAsnValues) _setAsnValues = new HashSet<uint>(copyFrom._setAsnValues);
            _dictionaryErrorTypeToInternetServices = copyFrom._dictionaryErrorTypeToInternetServices;

            // An empty or null source array leaves StackMapDataCollection null.
            int count = copyFrom.StackMapDataCollection?.Length ?? 0;
            if (0 < count)
            {
                StackMapDataCollection = new StackMapServiceData[count];
                Array.Copy(copyFrom.StackMapDataCollection, StackMapDataCollection, count);
            }
        }

        /// <summary>
        /// Applies the base version rules first, with MaxAddressValues as the argument. It then
        /// applies the rules for this class's version key against the current version and returns
        /// that second result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> newParameters = BaseSyntheticNodeRawData.GetVersionParameters(MaxAddressValues, parameters);
            return RandomizeUtility.GetVersionParameters(version, newParameters, CurrentVersionValueDnsTrace, RandomizeVersionDnsTraceKey);
        }

        /// <summary>
        /// Merges the internet-service ids of every stats entry in every group of a level into the
        /// set for one error type: a positive errorCode files them under DnsTraceError, anything
        /// else under None. The dictionary and its sets are created lazily. Example: stats with
        /// {1,2} and {2,5} under a zero code leave None mapped to {1,2,5}.
        /// </summary>
        public static void UpdateErrorTypeToServiceDictionary(
            DnsTraceDataLevel level,
            AvailableDnsTraceErrorCode errorCode,
            ref Dictionary<AvailableSyntheticErrorType, HashSet<short>> dictionaryErrorTypeToInternetServices)
        {
            // Levels and groups with no entries add nothing, and stats whose set has a SafeCount
            // of zero are skipped.
            if (0 >= level.CountGroups) return;

            foreach (DnsTraceDataLevelGroup group in level.ListGroups)
            {
                if (0 >= group.CountStats) continue;

                foreach (DnsTraceDataLevelGroupStats stats in group.ListStats)
                {
                    HashSet<short> setInternetServicesUsed = stats.SetInternetServicesUsed;
                    if (0 == setInternetServicesUsed.SafeCount()) continue;

                    AvailableSyntheticErrorType errorType = errorCode > 0
                        ? AvailableSyntheticErrorType.DnsTraceError
                        : AvailableSyntheticErrorType.None;

                    HashSet<short> setInternetServices = null;
                    // TryGetValue runs only when the dictionary exists. A missing dictionary or
                    // key leads to a new set stored under the error type, which is then united
                    // with the ids.
                    if (null == dictionaryErrorTypeToInternetServices || false ==
                        dictionaryErrorTypeToInternetServices.TryGetValue(errorType, out setInternetServices))
                    {
                        if (null == dictionaryErrorTypeToInternetServices)
                            dictionaryErrorTypeToInternetServices =
                                new Dictionary<AvailableSyntheticErrorType, HashSet<short>>();
                        setInternetServices = new HashSet<short>();
                        dictionaryErrorTypeToInternetServices[errorType] = setInternetServices;
                    }

                    setInternetServices.UnionWith(setInternetServicesUsed);
                }
            }
        }

        public override object Clone()
        {
            // Uses the copying constructor, so the clone's chain and sets are new objects.
            return new SyntheticNodeDnsTraceRawData(this);
        }

        /// <summary>
        /// Writes the base fields, then the version byte, then each group gated on the version.
        /// Gates nest, so a group is written only when all earlier groups are. At version 5 the
        /// record holds ping loss, round-trip time, the next level, the five record counts and the
        /// name server id. A new field needs a new innermost gate here and in ReadNoEndOfRecord,
        /// together with a higher CurrentVersionValueDnsTrace.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter w)
        {
            base.WriteNoEndOfRecord(w);

            // The validated version is written and also stored back through ref before the gates
            // below read it.
            w.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionDnsTrace, CurrentVersionValueDnsTrace));

            if (1 < _versionDnsTrace)
            {
                w.WriteNullable(_pingPacketLossPct);
                w.WriteNullable(_pingRoundTripTimeMSecAvg);

                if (2 < _versionDnsTrace)
                {
                    // Each level writes its own _nextLevel here, so the chain is nested level
                    // inside level.
                    w.WriteObject(_nextLevel);

                    if (3 < _versionDnsTrace)
                    {
                        w.Write(_countRecordsA);
                        w.Write(_countRecordsNs);
                        w.Write(_countRecordsCname);
                        w.Write(_countRecordsAaaa);
                        w.Write(_countRecordsOther);

                        if (4 < _versionDnsTrace)
                        {
                            w.WriteVarString1(_nameServerId);

                            if (5 < _versionDnsTrace)
                            {
                                w.Write(DnssecTimeMSec);

                                if (6 < _versionDnsTrace)
                                {
                                    // Each count goes out as a single byte followed by that many
                                    // entries, and the set caps keep the count within a byte.
                                    byte count = CountSetAddressValues;
                                    w.Write(count);

                                    if (0 < count)
                                    {
                                        foreach (IPAddressStruct addr in _setAddressValues) w.WriteIPAddress(addr);
                                    }

                                    count = CountSetAsnValues;
                                    w.Write(count);

                                    if (0 < count)
                                    {
                                        foreach (uint asnValue in _setAsnValues) w.Write(asnValue);
                                    }

                                    if (7 < _versionDnsTrace)
                                    {
                                        // The dictionary count is cast to a byte. Each entry then
                                        // writes its error type as one byte and its set through
                                        // WriteShortCollection1.
                                        count = (byte)_dictionaryErrorTypeToInternetServices.SafeCount();
                                        w.Write(count);
                                        if (count > 0)
                                        {
                                            foreach (var item in _dictionaryErrorTypeToInternetServices)
                                            {
                                                w.Write((byte)item.Key);
                                                w.WriteShortCollection1(item.Value);
                                            }
                                        }

                                        if (8 < _versionDnsTrace)
                                        {
                                            w.Write(PingPacketsSent);
                                            w.Write(PingPacketsSuccess);
                                            
                                            if (9 < _versionDnsTrace)
                                            {
                                                w.WriteCollection1(StackMapDataCollection);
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
        /// Mirrors WriteNoEndOfRecord gate for gate and field for field. A change in order here
        /// shifts every later field of the record.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader r)
        {
            base.ReadNoEndOfRecord(r);

            VersionDnsTrace = r.ReadByte();

            // Every version-gated field is reset first, so a reused instance read from an older
            // record cannot keep values from a previous read.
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

            // Groups are read in the written order. A field whose gate is not passed keeps the
            // reset value set above.
            if (1 < _versionDnsTrace)
            {
                r.ReadNullable(out _pingPacketLossPct);
                r.ReadNullable(out _pingRoundTripTimeMSecAvg);

                if (2 < _versionDnsTrace)
                {
                    r.ReadObject(ref _nextLevel);

                    if (3 < _versionDnsTrace)
                    {
                        _countRecordsA = r.ReadInt16();
                        _countRecordsNs = r.ReadInt16();
                        _countRecordsCname = r.ReadInt16();
                        _countRecordsAaaa = r.ReadInt16();
                        _countRecordsOther = r.ReadInt16();

                        if (4 < _versionDnsTrace)
                        {
                            r.ReadVarString1(ref _nameServerId);

                            if (5 < _versionDnsTrace)
                            {
                                DnssecTimeMSec = r.ReadInt32();

                                if (6 < _versionDnsTrace)
                                {
                                    // A byte index runs against a byte count, so at most 255
                                    // entries are read. Duplicates collapse in the set, so the
                                    // resulting count can be lower than the stored one.
                                    byte count = r.ReadByte();
                                    if (0 < count)
                                    {
                                        _setAddressValues = new HashSet<IPAddressStruct>();

                                        for (byte i = 0; i < count; i++)
                                        {
                                            IPAddressStruct addr = new IPAddressStruct();
                                            addr.Read(r);
                                            _setAddressValues.Add(addr);
                                        }
                                    }

                                    count = r.ReadByte();
                                    if (0 < count)
                                    {
                                        _setAsnValues = new HashSet<uint>();

                                        for (byte i = 0; i < count; i++)
                                        {
                                            uint asnValue = r.ReadUInt32();
                                            _setAsnValues.Add(asnValue);
                                        }
                                    }

                                    if (7 < _versionDnsTrace)
                                    {
                                        count = r.ReadByte();
                                        if (count > 0)
                                        {
                                            // Entries whose set reads back as null are dropped,
                                            // and each kept set is copied. Any stored count above
                                            // zero produces a dictionary, even if it ends up
                                            // empty.
                                            var dictionary = new Dictionary<AvailableSyntheticErrorType, HashSet<short>>(count);
                                            for (int i=0;i<count;i++)
                                            {
                                                byte errorType = r.ReadByte();
                                                HashSet<short> hashSetInternetServices = r.ReadShortHashSet1();
                                                if(null != hashSetInternetServices)
                                                    dictionary[(AvailableSyntheticErrorType)errorType] = new HashSet<short>(hashSetInternetServices);
                                            }

                                            _dictionaryErrorTypeToInternetServices = dictionary;
                                        }

                                        if (8 < _versionDnsTrace)
                                        {
                                            PingPacketsSent = r.ReadUInt16();
                                            PingPacketsSuccess = r.ReadUInt16();

                                            if (9 < _versionDnsTrace)
                                            {
                                                // ReadArray1 fills a local that is then assigned to
                                                // the property, because an auto-property cannot be
                                                // passed by ref.
                                                StackMapServiceData[] stackMapDataCollection = null;
                                                r.ReadArray1(ref stackMapDataCollection);
                                                StackMapDataCollection = stackMapDataCollection;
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
        /// JSON carries only the ping values, the name server id and the five record counts. Sets,
        /// DNSSEC time, the chain, the error dictionary and stack map data are not written.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);

            SyntheticNodePingRawData.WritePing(dictionary, _pingPacketLossPct, _pingRoundTripTimeMSecAvg);

            var builder = new JsonSerializationBuilder(dictionary);
            builder.AddEntry(JsonKeyNameServerId, _nameServerId);
            builder.AddEntry(JsonKeyCountRecordsA, _countRecordsA);
            builder.AddEntry(JsonKeyCountRecordsNs, _countRecordsNs);
            builder.AddEntry(JsonKeyCountRecordsCname, _countRecordsCname);
            builder.AddEntry(JsonKeyCountRecordsAaaa, _countRecordsAaaa);
            builder.AddEntry(JsonKeyCountRecordsOther, _countRecordsOther);
        }

        /// <summary>
        /// Every key is read unconditionally, so each field takes whatever JsonDeserializer returns
        /// for its key.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);

            SyntheticNodePingRawData.ReadPing(dictionary, out _pingPacketLossPct, out _pingRoundTripTimeMSecAvg);

            var deserializer = new JsonDeserializer(dictionary);
            _nameServerId = deserializer.GetString(JsonKeyNameServerId);
            _countRecordsA = deserializer.GetShort(JsonKeyCountRecordsA);
            _countRecordsNs = deserializer.GetShort(JsonKeyCountRecordsNs);
            _countRecordsCname = deserializer.GetShort(JsonKeyCountRecordsCname);
            _countRecordsAaaa = deserializer.GetShort(JsonKeyCountRecordsAaaa);
            _countRecordsOther = deserializer.GetShort(JsonKeyCountRecordsOther);
        }

        /// <summary>
        /// XML omits an empty name server id and any count that is zero or negative.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);

            SyntheticNodePingRawData.WritePing(parent, document, _pingPacketLossPct, _pingRoundTripTimeMSecAvg);

            if (!string.IsNullOrEmpty(_nameServerId)) parent.GetXmlNodeForWritingValue(document, JsonKeyNameServerId, _nameServerId);

            if (0 < _countRecordsA) parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsA, _countRecordsA);
            if (0 < _countRecordsNs) parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsNs, _countRecordsNs);
            if (0 < _countRecordsCname) parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsCname, _countRecordsCname);
            if (0 < _countRecordsAaaa) parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsAaaa, _countRecordsAaaa);
            if (0 < _countRecordsOther) parent.GetXmlNodeForWritingValue(document, JsonKeyCountRecordsOther, _countRecordsOther);
        }

        /// <summary>
        /// Each field is assigned only when its node exists, so a missing node leaves the current
        /// value in place. Zero counts are never written, so reading into a used instance keeps
        /// earlier counts unless Clear runs first.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);

            SyntheticNodePingRawData.ReadPing(parent, out _pingPacketLossPct, out _pingRoundTripTimeMSecAvg);

            XmlNode node;
            if (default != (node = parent.GetXmlNodeForReading(JsonKeyNameServerId))) _nameServerId = node.GetXmlNodeString();
            if (default != (node = parent.GetXmlNodeForReading(JsonKeyCountRecordsA))) _countRecordsA = node.GetXmlNodeShort();
            if (default != (node = parent.GetXmlNodeForReading(JsonKeyCountRecordsNs))) _countRecordsNs = node.GetXmlNodeShort();
            if (default != (node = parent.GetXmlNodeForReading(JsonKeyCountRecordsCname))) _countRecordsCname = node.GetXmlNodeShort();
            if (default != (node = parent.GetXmlNodeForReading(JsonKeyCountRecordsAaaa))) _countRecordsAaaa = node.GetXmlNodeShort();
            if (default != (node = parent.GetXmlNodeForReading(JsonKeyCountRecordsOther))) _countRecordsOther = node.GetXmlNodeShort();
        }

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // Returns false when other is null or of another type. Otherwise it defers to the
            // typed overload.
            return (other as SyntheticNodeDnsTraceRawData) is { } otherAsThis && Equals(otherAsThis);
        }

        /// <summary>
        /// Fields that only the binary format carries are compared only when either side came from
        /// a binary read: version, DNSSEC time, sets, next level, error dictionary, packet counts
        /// and stack map data. A JSON or XML round trip can therefore still compare equal. Null
        /// ping values compare equal to zero, and packet counts are skipped when this instance's
        /// version is below 9.
        /// </summary>
        public bool Equals(SyntheticNodeDnsTraceRawData other)
        {
            bool wasReadFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            bool result = base.Equals(other) &&
                          (!wasReadFromBinary || _versionDnsTrace.Equals(other._versionDnsTrace)) &&
                          string.Equals(_nameServerId, other._nameServerId) &&
                          (!wasReadFromBinary || DnssecTimeMSec.Equals(other.DnssecTimeMSec)) &&
                          _pingPacketLossPct.GetValueOrDefault().Equals(other._pingPacketLossPct.GetValueOrDefault()) &&
                          _pingRoundTripTimeMSecAvg.GetValueOrDefault().Equals(other._pingRoundTripTimeMSecAvg.GetValueOrDefault()) &&
                          _countRecordsA == other._countRecordsA &&
                          _countRecordsNs == other._countRecordsNs &&
                          _countRecordsCname == other._countRecordsCname &&
                          _countRecordsAaaa == other._countRecordsAaaa &&
                          _countRecordsOther == other._countRecordsOther &&
                          (!wasReadFromBinary || (
                          CountSetAddressValues.Equals(other.CountSetAddressValues) &&
                          (0 == CountSetAddressValues || _setAddressValues.SequenceEqual(other._setAddressValues)) &&
                          CountSetAsnValues.Equals(other.CountSetAsnValues) &&
                          (0 == CountSetAsnValues || _setAsnValues.SequenceEqual(other._setAsnValues)) && ObjectUtility.Equals(_nextLevel, other._nextLevel))) &&
                          (!wasReadFromBinary || AreErrorTypeDictionariesEqual(_dictionaryErrorTypeToInternetServices, other._dictionaryErrorTypeToInternetServices)) &&
                          (!wasReadFromBinary || _versionDnsTrace < 9 || (
                          PingPacketsSent.Equals(other.PingPacketsSent)
                          && PingPacketsSuccess.Equals(other.PingPacketsSuccess))) &&
                          (!wasReadFromBinary || ObjectUtility.SafeSequenceEqual(StackMapDataCollection, other.StackMapDataCollection))
                          ;

            return result;
        }

        /// <summary>
        /// Follows the same version gates as the binary writer, so a randomized instance fills only
        /// the fields its drawn version can store. Ping loss is rounded to one decimal, and a
        /// round-trip time is drawn only when the loss is below 100.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionDnsTrace = RandomizeUtility.RandomByte(parameters, RandomizeVersionDnsTrace);

            if (1 < _versionDnsTrace)
            {
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPingData))
                {
                    _pingPacketLossPct = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizePingPacketLossPct), 1);
                    if (100 > _pingPacketLossPct.Value)
                        _pingRoundTripTimeMSecAvg = RandomizeUtility.RandomInt(parameters, RandomizePingRoundTripTimeMSecAvg);
                }

                if (2 < _versionDnsTrace)
                {
                    // A next level is a fully randomized instance that may have its own next
                    // level, so chains of random depth appear.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextLevel))
                        _nextLevel = RandomizeUtility.RandomizeObject<SyntheticNodeDnsTraceRawData>(parameters);

                    if (3 < _versionDnsTrace)
                    {
                        // Record counts are drawn after the chain exists, because the top level
                        // adds up its levels' counts.
                        RandomizeDnsRecordCounts(parameters);

                        if (4 < _versionDnsTrace)
                        {
                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNameServerId))
                                NameServerId = RandomizeUtility.RandomString(parameters, RandomizeNameServerId);

                            if (5 < _versionDnsTrace)
                            {
                                // The drawn DNSSEC time is capped at the current TotalTimeMSec: a
                                // draw of 800 against a total of 300 stores 300.
                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDnssecTime))
                                    DnssecTimeMSec = Math.Min(TotalTimeMSec, RandomizeUtility.RandomInt(parameters, RandomizeDnssecTimeMSec));

                                if (6 < _versionDnsTrace)
                                {
                                    // Drawn counts are upper bounds on set size, because equal
                                    // random values collapse in the HashSet.
                                    byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountSetAddressValues);
                                    if (0 < count)
                                    {
                                        _setAddressValues = new HashSet<IPAddressStruct>();

                                        for (byte i = 0; i < count; i++)
                                        {
                                            IPAddressStruct addr = new IPAddressStruct();
                                            addr.Randomize(parameters);
                                            _setAddressValues.Add(addr);
                                        }
                                    }

                                    count = RandomizeUtility.RandomByte(parameters, RandomizeCountSetAsnValues);
                                    if (0 < count)
                                    {
                                        _setAsnValues = new HashSet<uint>();

                                        for (byte i = 0; i < count; i++)
                                        {
                                            uint asnValue = RandomizeUtility.RandomUInt(parameters, RandomizeAsnValue);
                                            _setAsnValues.Add(asnValue);
                                        }
                                    }

                                    if (7 < _versionDnsTrace)
                                    {
                                        // The error dictionary gets one entry, keyed by the base
                                        // ErrorType, that holds the base's internet-service set
                                        // itself rather than a copy.
                                        var hashSet = SetInternetServicesUsed;
                                        if (hashSet != null)
                                        {
                                            _dictionaryErrorTypeToInternetServices =
                                                new Dictionary<AvailableSyntheticErrorType, HashSet<short>>
                                                {
                                                    [ErrorType] = hashSet
                                                };
                                        }

                                        if (9 < _versionDnsTrace)
                                        {
                                            if (RandomizeUtility.RandomBoolean(parameters,
                                                    RandomizeHasStackMapServices))
                                            {
                                                // Stack map data is drawn only above version 9. The
                                                // array length is a random byte count, and each
                                                // element is a randomized object.
                                                StackMapDataCollection = Enumerable
                                                    .Range(0,
                                                        RandomizeUtility.RandomByte(parameters,
                                                            RandomizeCountStackMapServices))
                                                    .Select(i =>
                                                        RandomizeUtility.RandomizeObject<StackMapServiceData>(
                                                            parameters)).ToArray();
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
        /// Resets this class's values after the base clears its own, including the denormalized
        /// caches along with their sets.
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
        /// Fills the record from a DNS trace test result; any other result type returns before the
        /// base is updated. Ping values come from the ping or the last trace-route hop. Record
        /// counts are added over all levels, the error dictionary is built, and stack map services
        /// are aggregated. Counters and DNSSEC time accumulate across calls, and Clear resets them.
        /// </summary>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            if (!(data is SyntheticNodeDnsTraceTestResultsData updateFrom)) return;

            base.Update(data, useTransactionValue);

            IsDebugOnErrorData = updateFrom.IsDebugOnErrorData;

            PingData ping = data.GetPingOrTraceRouteLastHopData();
            if (null != ping)
            {
                _pingPacketLossPct = (float?)ping.PacketLossPctNullable;
                // A round-trip average is kept only when at least one packet succeeded. With zero
                // successes it is null, not zero.
                _pingRoundTripTimeMSecAvg = 0 < ping.PacketsSentSuccess ? ping.RoundTripTimeMSecAvg : null;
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

            Dictionary<int, StackMapServiceData> dictionaryStackMapServices = null;

            List<DnsTraceDataLevel> listLevels = updateFrom.DnsTrace?.ListLevelsAll;
            int countLevels = listLevels?.Count ?? 0;

            // Only the final level passes applySetData, so answer addresses and ASNs come from the
            // last level while record counts cover every level in ListLevelsAll.
            for (int i = 0; i < countLevels; i++) UpdateDnsRecordCounts(listLevels[i], i == countLevels - 1);

            UpdateServiceDictionary(updateFrom.DnsTrace);

            _setInternetServicesUsed = null;
            // The aggregation creates and fills the local dictionary through ref, starting from
            // null.
            StackMapServiceData.AggregateFromDnsTraceWaterfall(ref dictionaryStackMapServices, updateFrom.DnsTrace);

            SetStackMapServicesUsed = null;
            // With 40 aggregated services, the 32 with the highest CountRecords are kept in
            // descending order. With 32 or fewer, all are kept in dictionary order. With none, the
            // collection is left unchanged.
            if (dictionaryStackMapServices?.Count > 0)
            {
                // Top 32 -- more is really too much and no one will be looking at it
                if (dictionaryStackMapServices.Count <= 32) StackMapDataCollection = dictionaryStackMapServices.Values.ToArray();
                else StackMapDataCollection = dictionaryStackMapServices.Values.OrderByDescending(c=>c.CountRecords).Take(32).ToArray();

                dictionaryStackMapServices = null;
            }
        }

        /// <summary>
        /// Fills one level record from a trace level. It takes the total time, error flags from the
        /// parent trace, the address, and the URL and ping from the first stats of the last group,
        /// then counts records with address and ASN collection on. A null level leaves the instance
        /// untouched.
        /// </summary>
        public void Update(DnsTraceDataLevel level, DnsTraceData levelParent)
        {
            if (null == level) return;

            TotalTimeMSec = level.TotalLookupTimeMSecNormalized;

            if (null != levelParent) UpdateErrorFlags(levelParent);

            DnsTraceDataLevelGroup group = level.LastGroup;
            DnsTraceDataLevelGroupStats stats = group?.FirstStats;

            // Debug-on-error starts true when the stats carry a trace route. UpdatePingStats can
            // also raise it but never lowers it.
            bool hasDebugOnError = null != stats?.TraceRoute;

            PingData ping = stats?.Ping;

            AddressStruct = IPAddressStruct.FromIPAddress(level.Address);
            Url = stats?.ServerAddressInputHost;

            UpdatePingStats(ping, ref hasDebugOnError);

            HasDebugOnError = hasDebugOnError;
            UpdateDnsRecordCounts(level, true);
        }

        public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            // Dimension keys are the raw values. Both internet-service filters return the same
            // base set.
            switch (filter.FilterType)
            {
                case AvailableLightCustomReportNonDateKey.SetAddressValues: return SetAddressValues;
                case AvailableLightCustomReportNonDateKey.SetAsnValues: return SetAsnValues;
                case AvailableLightCustomReportNonDateKey.NameServerId: return NameServerId;
                case AvailableLightCustomReportNonDateKey.TransactionStepIndex: return TransactionStepIndex;
                case AvailableLightCustomReportNonDateKey.SetInternetServicesUsed:
                case AvailableLightCustomReportNonDateKey.ErrorTypeInternetServices: return SetInternetServicesUsed;
            }

            return base.GetDimensionKey(filter, delGenerateObject);
        }

        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.DnsCountRecordsA: return _countRecordsA;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsAAAA: return _countRecordsAaaa;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsCname: return _countRecordsCname;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsNs: return _countRecordsNs;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsOther: return _countRecordsOther;
                // DNSSEC time returns null when zero, and the normalized value otherwise. DNS time
                // always yields a value.
                case AvailablePartitionTestReportMetricType.DnssecTime: return 0 != DnssecTimeMSec ? DnssecTimeMsecNormalized : (double?)null;
                case AvailablePartitionTestReportMetricType.DnsTime: return DnsTimeMSecNormalized;
                default: return base.GetMetricValue(metricType, helperData);
            }
        }

        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool result = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.DnsCountRecordsA: result = AggregateMeasurement(measurement, _countRecordsA); break;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsAAAA: result = AggregateMeasurement(measurement, _countRecordsAaaa); break;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsCname: result = AggregateMeasurement(measurement, _countRecordsCname); break;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsNs: result = AggregateMeasurement(measurement, _countRecordsNs); break;
                case AvailablePartitionTestReportMetricType.DnsCountRecordsOther: result = AggregateMeasurement(measurement, _countRecordsOther); break;
                // As in GetMetricValue, a zero DNSSEC time adds no measurement and the method
                // returns false.
                case AvailablePartitionTestReportMetricType.DnssecTime: if (0 != DnssecTimeMSec) result = AggregateMeasurement(measurement, DnssecTimeMsecNormalized); break;
                case AvailablePartitionTestReportMetricType.DnsTime: result = AggregateMeasurement(measurement, DnsTimeMSecNormalized); break;
                default: result = base.AggregateMeasurement(measurement, metricType, helperData); break;
            }

            return result;
        }

        /// <summary>
        /// Step 0 is this instance. With a chain, step n walks n links and yields null past the
        /// end: for this, L1, L2, step 2 gives L2 and step 3 gives null. Without a chain, step 1 is
        /// also this instance and any higher step is null.
        /// </summary>
        public override BaseSyntheticNodeRawData GetTransactionStepRawData(
            ushort transactionStepIndex,
            BaseSyntheticNodeRawData prevData = null)
        {
            SyntheticNodeDnsTraceRawData result = this;

            if (0 < transactionStepIndex)
            {
                if (null != _nextLevel)
                {
                    while (null != result && 0 < transactionStepIndex)
                    {
                        result = result._nextLevel;
                        --transactionStepIndex;
                    }
                }
                else if (1 < transactionStepIndex)
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Keywords are matched case-insensitively. A known keyword with a zero or missing value
        /// yields an empty string, which still counts as handled because only a null result returns
        /// false. Unknown keywords go to the base in lowercase.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "countaddress":
                    result = CountSetAddressValues is byte valueB and >0
                        ? $"{valueB}"
                    : string.Empty;
                    break;
                case "countasn":
                    result = CountSetAsnValues is byte valueB2 and >0
                        ? $"{valueB2}"
                        : string.Empty;
                    break;
                case "countarecords":
                    result = _countRecordsA > 0 ? _countRecordsA.ToString() : string.Empty;
                    break;
                case "countnsrecords":
                    result = _countRecordsNs > 0 ? _countRecordsNs.ToString() : string.Empty;
                    break;
                case "countcnamerecords":
                    result = _countRecordsCname > 0 ? _countRecordsCname.ToString() : string.Empty;
                    break;
                case "countaaaarecords":
                    result = _countRecordsAaaa > 0 ? _countRecordsAaaa.ToString() : string.Empty;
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

            return null != result;
        }

        /// <summary>
        /// Counts the links after this instance: this, L1, L2 gives 2. A lone level counts as one
        /// step, and every step is reported as a success.
        /// </summary>
        public override byte GetTransactionStepsCount(out byte successes)
        {
            byte totalNumberOfSteps = 0;
            if (null != _nextLevel)
            {
                SyntheticNodeDnsTraceRawData node = _nextLevel;
                do { ++totalNumberOfSteps; node = node._nextLevel; } while (null != node);
            }
            else { totalNumberOfSteps = 1; }
            successes = totalNumberOfSteps;
            return totalNumberOfSteps;
        }
        /// <summary>
        /// Uses this record's dictionary when it has entries, otherwise the base's pairs.
        /// </summary>
        public override IEnumerable<string> GetErrorTypeToInternetServicesPairs()
        {
            if (_dictionaryErrorTypeToInternetServices.SafeCount() > 0)
                return GetErrorTypeToInternetServicesPairs(_dictionaryErrorTypeToInternetServices);

            return base.GetErrorTypeToInternetServicesPairs();
        }

        /// <summary>
        /// Before the array is returned, each element is pointed back at this record. When the
        /// additional monitor data lists the element's service id, the element is also pointed at
        /// that data. Copies that share the elements see these changes. The result is null when
        /// there is no collection.
        /// </summary>
        public override IEnumerable<StackMapServiceData> GetStackMapServiceData()
        {
            if (null != StackMapDataCollection)
            {
                foreach (StackMapServiceData data in StackMapDataCollection)
                {
                    if (AdditionalMonitorRawData?.SetStackMapServicesUsed?.Contains(data.StackMapServiceId) == true)
                        data.AdditionalMonitorRawData = AdditionalMonitorRawData;

                    data.RawData = this;
                }
            }

           return StackMapDataCollection; 
        }
        
        /// <summary>
        /// Nine header cells, whose order must match the cells written by
        /// GetMonitorContentAdditional.
        /// </summary>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer
                .Th("Ping-Packet-Loss [%]")
                .Th("Ping-Round-Trip-Time [msec]")
                .Th("Count-DNS-A")
                .Th("Count-DNS-NS")
                .Th("Count-DNS-CNAME")
                .Th("Count-DNS-AAAA")
                .Th("Count-DNS-OTHER")
                .Th("Count-Address")
                .Th("Count-ASN");
            return writer.ToString();
        }

        /// <summary>
        /// Missing or zero values render as a non-breaking space, so the row keeps its columns.
        /// Numbers use the invariant culture.
        /// </summary>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            byte countAddressValues = CountSetAddressValues;
            byte countAsnValues = CountSetAsnValues;

            writer
                .Td(_pingPacketLossPct.HasValue ? _pingPacketLossPct.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_pingRoundTripTimeMSecAvg.HasValue ? _pingRoundTripTimeMSecAvg.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_countRecordsA > 0 ? _countRecordsA.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_countRecordsNs > 0 ? _countRecordsNs.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_countRecordsCname > 0 ? _countRecordsCname.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_countRecordsAaaa > 0 ? _countRecordsAaaa.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_countRecordsOther > 0 ? _countRecordsOther.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(0 < countAddressValues ? $"{countAddressValues}" : "&nbsp;")
                .Td(0 < countAsnValues ? $"{countAsnValues}" : "&nbsp;");

            return writer.ToString();
        }
        
        /// <summary>
        /// ErrorCode and the detail flags are set only when the trace has an error. Otherwise they
        /// keep their earlier values, and only HasErrorAny is written.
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
        /// The debug flag is only raised here, never lowered, so the caller's earlier value
        /// survives a normal ping. A null ping clears all ping fields.
        /// </summary>
        private void UpdatePingStats(PingData ping, ref bool hasDebugOnError)
        {
            if (null != ping)
            {
                if (ping.IsFromDebugOnFailure) hasDebugOnError = true;

                _pingPacketLossPct = (float?)ping.PacketLossPctNullable;
                _pingRoundTripTimeMSecAvg = 0 < ping.PacketsSentSuccess ? ping.RoundTripTimeMSecAvg : null;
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
        /// Reads the last group of a level. Its first stats add DNSSEC time and set the name server
        /// id. Authority records are then counted without address collection, and answers are
        /// counted with collection as applySetData says. Calling this per level sums counts and
        /// DNSSEC time, and the name server id ends up as that of the last level with stats.
        /// </summary>
        private void UpdateDnsRecordCounts(DnsTraceDataLevel level, bool applySetData)
        {
            DnsTraceDataLevelGroup group = level.LastGroup;
            if (null == group) return;

            DnsTraceDataLevelGroupStats stats = group.FirstStats;
            if (null != stats)
            {
                DnssecTimeMSec += stats.DnssecTimeMSec;
                NameServerId = stats.NameServerId;
            }

            DnsTraceResponseData data = group.ResponseData;

            UpdateDnsRecordCounts(data.ListAuthorities, false);
            UpdateDnsRecordCounts(data.ListAnswers, applySetData);
        }

        /// <summary>
        /// Tallies one record per answer by type, and only A and AAAA answers can feed the address
        /// and ASN sets. Any type other than A, NS, CNAME or AAAA goes to the other count: answers
        /// A, A, CNAME and one of another type add 2, 1 and 1.
        /// </summary>
        private void UpdateDnsRecordCounts(List<DnsTraceResponseRecordAnswer> answers, bool applySetData)
        {
            int count = answers?.Count ?? 0;

            for (int i = 0; i < count; i++)
            {
                DnsTraceResponseRecordAnswer dnsAnswer = answers[i];
                switch (dnsAnswer.DnsType)
                {
                    case AvailableDnsTraceType.A:
                        _countRecordsA++;
                        if (applySetData) ApplySetData(dnsAnswer);
                        break;
                    case AvailableDnsTraceType.NS:
                        _countRecordsNs++;
                        break;
                    case AvailableDnsTraceType.CNAME:
                        _countRecordsCname++;
                        break;
                    case AvailableDnsTraceType.AAAA:
                        _countRecordsAaaa++;
                        if (applySetData) ApplySetData(dnsAnswer);
                        break;
                    default:
                        _countRecordsOther++;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the answer's ASN values and, when its Info text parses as an address, that address.
        /// Both adds stop quietly at their caps.
        /// </summary>
        private void ApplySetData(DnsTraceResponseRecordAnswer answer)
        {
            List<uint> asnValues = answer.ListAsnValues;
            int count = asnValues?.Count ?? 0;

            if (0 < count)
            {
                foreach (uint asnValue in asnValues) AddSetAsnValue(asnValue);
            }

            string value = answer.Info;
            if (!string.IsNullOrEmpty(value) && IPAddressStruct.TryParse(value, out IPAddressStruct ip)) AddSetAddressValue(ip);
        }

        /// <summary>
        /// Creates the set on first use and refuses new entries once it holds MaxAddressValues.
        /// Returns false when the set is full or the address is a duplicate. The cache is dropped
        /// on every attempt that reaches the add.
        /// </summary>
        private bool AddSetAddressValue(IPAddressStruct addr)
        {
            if (null == _setAddressValues)
                _setAddressValues = new HashSet<IPAddressStruct>();
            else if (CountSetAddressValues >= MaxAddressValues)
                return false;

            _denormalizedAddressValues = null;
            return _setAddressValues.Add(addr);
        }

        /// <summary>
        /// Same rules as AddSetAddressValue, capped at MaxAsnValues, except that ASN 0 is rejected
        /// before anything else.
        /// </summary>
        private bool AddSetAsnValue(uint asn)
        {
            if (0 == asn) return false;

            if (null == _setAsnValues)
                _setAsnValues = new HashSet<uint>();
            else if (CountSetAsnValues >= MaxAsnValues)
                return false;

            _denormalizedAsnValues = null;
            return _setAsnValues.Add(asn);
        }

        /// <summary>
        /// Only the last level of a trace is filed under the trace's own error code, and only when
        /// it has no CNAME follow-up trace; other levels pass Successful. When the last level has a
        /// CNAME trace, that trace is processed the same way, so the code lands on the last level
        /// of the final trace. Example: three levels followed by a two-level CNAME trace merge five
        /// levels, with only the fifth under the CNAME trace's code.
        /// </summary>
        private void UpdateServiceDictionary(DnsTraceData dnsTraceData)
        {
            if (null == dnsTraceData) return;

            DnsTraceData cNameDnsTrace = null;

            List<DnsTraceDataLevel> listLevels = dnsTraceData.ListLevels;
            int countLevels = listLevels?.Count ?? 0;

            for (int i = 0; i < countLevels; i++)
            {
                bool lastLevel = i == countLevels - 1;
                DnsTraceDataLevel level = listLevels[i];

                // Reset on every pass, so after the loop it holds only the last level's CNAME
                // trace.
                cNameDnsTrace = lastLevel ? level.CNameDnsTrace : null;
                UpdateErrorTypeToServiceDictionary(
                    level,
                    lastLevel && null == cNameDnsTrace ? dnsTraceData.ErrorCode : AvailableDnsTraceErrorCode.Successful,
                    ref _dictionaryErrorTypeToInternetServices);
            }

            if (null != cNameDnsTrace)
                UpdateServiceDictionary(cNameDnsTrace);
        }

        /// <summary>
        /// With a chain, each linked level gets freshly drawn counts and this instance's counts
        /// rise by their sum: levels drawing A counts of 3 and 4 add 7 to this instance's A count.
        /// The top level's own counts are not redrawn first. Without a chain, this instance draws
        /// its own counts.
        /// </summary>
        private void RandomizeDnsRecordCounts(IDictionary<string, RandomizeParameter> parameters)
        {
            SyntheticNodeDnsTraceRawData level = _nextLevel;
            if (null != level)
            {
                do
                {
                    RandomizeDnsRecordCounts(parameters, level, ref _countRecordsA, ref _countRecordsNs, ref _countRecordsCname, ref _countRecordsAaaa, ref _countRecordsOther);
                    level = level._nextLevel;
                } while (null != level);
            }
            else
            {
                RandomizeDnsRecordCounts(parameters, this);
            }
        }

        /// <summary>
        /// Draws counts into one level, then adds them to the ref counters, which are the top
        /// level's fields.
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
        /// Each count is drawn as a short with its own parameter and overwrites the level's value
        /// rather than adding to it.
        /// </summary>
        private void RandomizeDnsRecordCounts(IDictionary<string, RandomizeParameter> parameters, SyntheticNodeDnsTraceRawData dnsTraceRawData)
        {
            dnsTraceRawData._countRecordsA = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsA);
            dnsTraceRawData._countRecordsNs = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsNs);
            dnsTraceRawData._countRecordsCname = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsCname);
            dnsTraceRawData._countRecordsAaaa = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsAaaa);
            dnsTraceRawData._countRecordsOther = RandomizeUtility.RandomShort(parameters, RandomizeCountRecordsOther);
        }
    }
}
