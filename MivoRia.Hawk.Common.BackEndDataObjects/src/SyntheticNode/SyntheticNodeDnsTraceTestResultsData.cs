/*
 * Holds one DNS trace synthetic test result and checks alert rules against it. The wrapped
 * DnsTraceData supplies the host, address, error code and per-level timings, while the ping and
 * trace-route properties fall back to the trace's last level when their own fields are unset.
 * Write and Read use a version byte that decides which trailing fields exist, and Randomize
 * follows the same version gating. The alert checks share GetLevelByStepFilter, which picks a
 * trace level by filter type, step index or server address, and then read that level's first group
 * stats or response records. Address and record alerts can be turned into custom error codes on
 * the trace data instead of being reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Supports data-contract serialization and the binary Write/Read pair; only the binary layout
    /// is governed by VersionDnsTrace.
    /// </summary>
    [DataContract] [Serializable]
    public class SyntheticNodeDnsTraceTestResultsData : PrimaryBaseSyntheticNodeTestResultsData, IPingData, IDnsTraceData, ITraceRouteData, IEquatable<SyntheticNodeDnsTraceTestResultsData>
    {
        /// <summary>
        /// Highest binary layout this class writes. Versions 2 and 3 each add fields in Write and
        /// Read, so raising it means extending Write, Read and Randomize together.
        /// </summary>
        public const byte CurrentVersionValueDnsTrace = 3;

        private byte _versionDnsTrace = CurrentVersionValueDnsTrace;

        public byte VersionDnsTrace
        {
            get { return _versionDnsTrace; }
            // Values set through this setter, as Randomize does, pass through
            // BaseVersionedData.ValidateVersionForReading against the current version.
            private set { _versionDnsTrace = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueDnsTrace); }
        }

        /// <summary>
        /// Uses the same field as VersionDnsTrace but does not check the value, so a test can set
        /// any version byte, including one above CurrentVersionValueDnsTrace.
        /// </summary>
        public byte VersionDnsTraceForUnitTest
        {
            get { return _versionDnsTrace; }
            set { _versionDnsTrace = value; }
        }

        public const string ClassName = "SyntheticNodeDnsTraceTestResultsData";

        /// <summary>
        /// Randomize draws the version byte from this parameter. GetVersionParameters refers to the
        /// same key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionDnsTrace = new RandomizeParameter(RandomizeVersionDnsTraceKey, CurrentVersionValueDnsTrace);

        public const string RandomizeVersionDnsTraceKey = ClassName + ".Version";

        /// <summary>
        /// Starts as an empty trace, and the DnsTrace setter ignores null, so most members
        /// dereference it without a check. The constructor that takes a DnsTraceData uses its
        /// argument here instead.
        /// </summary>
        private DnsTraceData _dnsTraceData = new DnsTraceData();

        #region Members

        /// <summary>
        /// Written and read only from version 2 on. The constructor that takes a DnsTraceData sets
        /// it to true.
        /// </summary>
        private bool _isDebugOnErrorData;
        /// <summary>
        /// Own ping and trace-route results, written only from version 3 on. When they are null,
        /// the Ping and TraceRoute getters use the trace's last level instead.
        /// </summary>
        private PingData _pingData;
        private TraceRouteData _traceRouteData;

        /// <summary>
        /// The public key constant below holds the same string as this parameter's key, so callers
        /// can override the draw by that key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPing = new BooleanRandomizeParameter(ClassName + ".HasPing", 25);
        public const string RandomizeHasPingKey = ClassName + ".HasPing";

        private static readonly RandomizeParameter RandomizeHasTraceRoute = new BooleanRandomizeParameter(ClassName + ".HasTraceRoute", 25);
        public const string RandomizeHasTraceRouteKey = ClassName + ".HasTraceRoute";

        private static readonly RandomizeParameter RandomizeIsDebugOnErrorData = new BooleanRandomizeParameter(ClassName + ".IsDebugOnErrorData", 25);
        public const string RandomizeIsDebugOnErrorDataKey = ClassName + ".IsDebugOnErrorData";

        #endregion Members

        #region Properties

        [DataMember]
        public bool IsDebugOnErrorData
        {
            get { return _isDebugOnErrorData; }
            set { _isDebugOnErrorData = value; }
        }

        /// <summary>
        /// Gets the address of the last level of the trace returned by GetFinalDnsTrace, or null
        /// when that trace has no last level.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public override IPAddress Address
        {
            get
            {
                IPAddress address = null;
                DnsTraceData dnsTraceDataFinal = _dnsTraceData.GetFinalDnsTrace();
                DnsTraceDataLevel dnsTraceDataLevel = dnsTraceDataFinal.LastLevel;
                if (dnsTraceDataLevel != null)
                {
                    address = dnsTraceDataLevel.Address;
                }
                return address;
            }
        }

        /// <summary>
        /// A null assignment is dropped and the current trace is kept, so the field stays non-null.
        /// </summary>
        [DataMember]
        public DnsTraceData DnsTrace
        {
            get
            {
                return _dnsTraceData;
            }
            set
            {
                if (value != null)
                {
                    _dnsTraceData = value;
                }
            }
        }

        /// <summary>
        /// Exposes the trace's DNSSEC data as the generic content object.
        /// </summary>
        public override object ContentData
        {
            get
            {
                return _dnsTraceData.DnssecData;
            }
        }

        /// <summary>
        /// The trace's ErrorCodeAny as an int. The Has...Failure properties below and GetErrorType
        /// classify this same number through the DnsTraceData predicates.
        /// </summary>
        public override int ErrorCode
        {
            get
            {
                return (int)_dnsTraceData.ErrorCodeAny;
            }
        }

        public override string Host
        {
            get
            {
                return _dnsTraceData.Host;
            }
        }

        /// <summary>
        /// True when a trace route is available, either this object's own or the trace's last
        /// level's. Otherwise it is true only when the effective ping is marked as coming from a
        /// debug run on failure.
        /// </summary>
        public override bool HasDebugOnError
        {
            get
            {
                bool hasDebugOnError = TraceRoute != null;
                if (!hasDebugOnError)
                {
                    PingData ping = Ping;
                    hasDebugOnError = ping != null && ping.IsFromDebugOnFailure;
                }
                return hasDebugOnError;
            }
        }

        public override bool HasDnsFailure
        {
            get
            {
                return DnsTraceData.IsErrorDns(ErrorCode);
            }
        }

        public override bool HasObjectContentSystemFailure
        {
            get
            {
                return DnsTraceData.IsErrorObjectContentSystem(ErrorCode);
            }
        }

        public override bool HasPageContentFailure
        {
            get
            {
                return DnsTraceData.IsErrorPageContent(ErrorCode);
            }
        }

        public override bool HasSslFailure
        {
            get
            {
                return DnsTraceData.IsErrorSsl(ErrorCode);
            }
        }

        /// <summary>
        /// Uses the trace's any-level error flag, while the failure-type properties classify
        /// ErrorCode.
        /// </summary>
        public override bool HasError
        {
            get
            {
                return _dnsTraceData.HasErrorAny;
            }
        }

        public override bool HasTimeoutFailure
        {
            get
            {
                return DnsTraceData.IsErrorTimeout(ErrorCode);
            }
        }

        /// <summary>
        /// Name and Host both return the trace's host.
        /// </summary>
        public override string Name
        {
            get
            {
                return _dnsTraceData.Host;
            }
        }

        /// <summary>
        /// The getter falls back to the trace's last-level ping. Write, Equals, the copy
        /// constructor and GetMonitorContent use only the own field, so a fallback value is not
        /// stored with this object.
        /// </summary>
        [DataMember]
        public PingData Ping
        {
            get
            {
                return _pingData ?? _dnsTraceData.LastLevelPing;
            }
            set
            {
                _pingData = value;
            }
        }

        /// <summary>
        /// Same fallback as Ping: the getter uses the last-level trace route, but persistence,
        /// copying and equality see only the own field.
        /// </summary>
        [DataMember]
        public TraceRouteData TraceRoute
        {
            get
            {
                return _traceRouteData ?? _dnsTraceData.LastLevelTraceRoute;
            }
            set
            {
                _traceRouteData = value;
            }
        }

        #endregion Properties

        #region Constructors

        public SyntheticNodeDnsTraceTestResultsData()
        {
        }

        public SyntheticNodeDnsTraceTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
        }

        /// <summary>
        /// Copies the trace, ping and trace route into new instances through their copy
        /// constructors. A null ping or trace route stays null.
        /// </summary>
        public SyntheticNodeDnsTraceTestResultsData(SyntheticNodeDnsTraceTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionDnsTrace = copyFrom._versionDnsTrace;
            _isDebugOnErrorData = copyFrom._isDebugOnErrorData;
            _dnsTraceData = new DnsTraceData(copyFrom._dnsTraceData);
            if (copyFrom._pingData != null)
            {
                _pingData = new PingData(copyFrom._pingData);
            }

            if (copyFrom._traceRouteData != null)
            {
                _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
            }
        }

        /// <summary>
        /// Builds a result around one trace taken from another result. dnsTraceData is used as is,
        /// not copied, and must be non-null because its SpanMSec becomes the total time; the result
        /// is marked as debug-on-error data.
        /// </summary>
        public SyntheticNodeDnsTraceTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, DnsTraceData dnsTraceData)
            : base(copyFrom, true, true)
        {
            TotalTimeMSec = dnsTraceData.SpanMSec;
            _dnsTraceData = dnsTraceData;
            _isDebugOnErrorData = true;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Gets the base class parameters at a fixed base version, then adds this class's version
        /// entry under RandomizeVersionDnsTraceKey for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> parametersResult = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters);
            return RandomizeUtility.GetVersionParameters(version, parametersResult, CurrentVersionValueDnsTrace, RandomizeVersionDnsTraceKey);
        }

        #endregion Public Methods

        #region Public Override Methods

        /// <summary>
        /// Decides whether answer records satisfy an alert item. In all-records mode the result
        /// starts true, and the first record that fails a filter or value test ends the loop with
        /// false. In any-record mode the result starts false, records failing the type, TTL or name
        /// filter are skipped, and the first matching value ends the loop with true. A null or
        /// empty list gives false in both modes.
        /// </summary>
        private static bool IsMatch(FeederAlertGroupItem alertGroupItem, List<DnsTraceResponseRecordAnswer> listRecords)
        {
            bool doMatchAllRecords = alertGroupItem.DoMatchAllRecords;
            bool doMatchAsn = alertGroupItem.DoMatchByAsn;
            bool isMatch = false;
            int recordsCount = listRecords == null ? 0 : listRecords.Count;
            if (0 < recordsCount)
            {
                isMatch = doMatchAllRecords;

                DnsTraceResponseRecordAnswer record;
                long dnsRecordTypeBitFlags = alertGroupItem.DnsRecordTypeBitFlags;
                long? dnsTtl = alertGroupItem.DnsTtl;
                // A configured TTL of zero or less is treated as no TTL filter.
                if (dnsTtl != null && dnsTtl.Value <= 0)
                {
                    dnsTtl = null;
                }
                // A zero or negative mask turns the record-type filter off.
                bool checkRecordType = 0 < dnsRecordTypeBitFlags;
                for (int i = 0; i < recordsCount; i++)
                {
                    record = listRecords[i];

                    if (checkRecordType)
                    {
                        // Bit positions are one below the DNS type number, so type 1 tests bit 0
                        // and type 28 tests bit 27. The shift is on a 64-bit long, so type
                        // numbers up to 64 each test their own bit of the mask.
                        if ((dnsRecordTypeBitFlags & (1L << ((int)record.DnsType - 1))) == 0)
                        {
                            // In all-records mode a filtered-out record fails the whole match; in
                            // any-record mode it is only skipped.
                            if (doMatchAllRecords) { isMatch = false; break; }
                            continue;
                        }
                    }

                    if (dnsTtl != null)
                    {
                        // The record TTL must equal the configured value exactly. For example, a
                        // TTL of 300 against a configured 3600 fails this filter.
                        if ((long)record.TTL != dnsTtl.Value)
                        {
                            if (doMatchAllRecords) { isMatch = false; break; }
                            continue;
                        }
                    }

                    if (!alertGroupItem.IsMatchDnsName(record.Name))
                    {
                        if (doMatchAllRecords) { isMatch = false; break; }
                        continue;
                    }

                    // Address-based records are compared by ASN or by parsed IP address; other
                    // record types are compared by their Info text.
                    bool isAddressBased = record.IsDnsTypeAddressBased;
                    if (doMatchAsn)
                    {
                        // Records that are not address based, or that have no ASN values, leave
                        // isMatch at its previous value, so in all-records mode they count as
                        // passing.
                        if (isAddressBased)
                        {
                            List<uint> listAsnValues = record.ListAsnValues;
                            int countAsnValues = listAsnValues == null ? 0 : listAsnValues.Count;
                            // Each ASN is compared as decimal text, and the first exact trigger
                            // ends the scan.
                            for (int j = 0; j < countAsnValues; j++)
                            {
                                isMatch = alertGroupItem.IsExactValueTriggered(listAsnValues[j].ToString(), false);
                                if (isMatch) { break; }
                            }
                        }
                    }
                    else
                    {
                        string type = record.Info ?? string.Empty;

                        if (isAddressBased)
                        {
                            IPAddress addr;
                            // Info text that does not parse as an IP address leaves isMatch
                            // unchanged.
                            if (IPAddress.TryParse(type, out addr))
                            {
                                isMatch = alertGroupItem.IsMatch(addr);
                            }
                        }
                        else
                        {
                            isMatch = alertGroupItem.IsMatch(type);
                        }
                    }

                    // Stops once the outcome is decided: false in all-records mode or true in
                    // any-record mode. For two A records where only the first matches, any-record
                    // mode stops at the first with true, while all-records mode continues and ends
                    // false at the second.
                    if (isMatch != doMatchAllRecords)
                    {
                        break;
                    }
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Returns a copy built by the copy constructor.
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeDnsTraceTestResultsData(this);
        }

        /// <summary>
        /// Writes the base fields, then the validated version byte, then the trace. Version 2 adds
        /// the debug flag and version 3 adds the own ping and trace route. Read must consume the
        /// same fields in the same order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionDnsTrace, CurrentVersionValueDnsTrace));

            _dnsTraceData.Write(writer);

            if (_versionDnsTrace > 1)
            {
                writer.Write(_isDebugOnErrorData);

                if (_versionDnsTrace > 2)
                {
                    BinaryFileUtility.WriteObject(writer, _pingData);
                    BinaryFileUtility.WriteObject(writer, _traceRouteData);
                }
            }
        }

        /// <summary>
        /// Mirrors Write: the version byte read here decides whether the debug flag follows, and
        /// then the ping and trace route. A version 1 or 2 stream leaves the later fields at their
        /// current values, so read into a new or cleared object.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Assigned to the field directly, not through the VersionDnsTrace setter.
            _versionDnsTrace = reader.ReadByte();
            _dnsTraceData.Read(reader);

            if (_versionDnsTrace > 1)
            {
                _isDebugOnErrorData = reader.ReadBoolean();

                if (_versionDnsTrace > 2)
                {
                    BinaryFileUtility.ReadObject(reader, ref _pingData, false);
                    BinaryFileUtility.ReadObject(reader, ref _traceRouteData, false);
                }
            }
        }

        /// <summary>
        /// Empties the trace in place instead of replacing it, so the field stays non-null.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _dnsTraceData.Clear();
            _isDebugOnErrorData = false;
            _pingData = null;
            _traceRouteData = null;
        }

        /// <summary>
        /// A result of any other type is never equal to this one.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            SyntheticNodeDnsTraceTestResultsData newOther = other as SyntheticNodeDnsTraceTestResultsData;
            if (newOther == null)
            {
                return false;
            }
            return Equals(newOther);
        }

        /// <summary>
        /// Compares the base fields, then the version, debug flag and trace. Only the own ping and
        /// trace-route fields take part, through ObjectUtility.Equals, not the getters' fallbacks.
        /// </summary>
        public bool Equals(SyntheticNodeDnsTraceTestResultsData other)
        {
            bool isEqual = base.Equals(other)
                && _versionDnsTrace.Equals(other._versionDnsTrace)
                && _isDebugOnErrorData.Equals(other._isDebugOnErrorData)
                && _dnsTraceData.Equals(other._dnsTraceData)
                && ObjectUtility.Equals(_pingData, other._pingData)
                && ObjectUtility.Equals(_traceRouteData, other._traceRouteData);
            return isEqual;
        }

        /// <summary>
        /// Draws values with the same version gating that Write and Read use: the debug flag exists
        /// only from version 2 on, and the ping and trace route only from version 3 on.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            // Dns Trace
            VersionDnsTrace = RandomizeUtility.RandomByte(parameters, RandomizeVersionDnsTrace);
            _dnsTraceData.Randomize(parameters);

            // Reset first so that versions below 2 end with false, as a default object has.
            _isDebugOnErrorData = false;
            if (_versionDnsTrace > 1)
            {
                _isDebugOnErrorData = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDebugOnErrorData);

                if (_versionDnsTrace > 2)
                {
                    // The ping and trace route are each drawn by their own Boolean parameter. When
                    // one is not drawn, its existing field is left as it is.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPing))
                    {
                        _pingData = RandomizeUtility.RandomizeObject<PingData>(parameters);
                    }

                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTraceRoute))
                    {
                        _traceRouteData = RandomizeUtility.RandomizeObject<TraceRouteData>(parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the raw-data counterpart for this result type.
        /// </summary>
        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeDnsTraceRawData();
        }

        /// <summary>
        /// Returns null when the result has an error or when CheckAlertResponseAllowed rejects the
        /// item. Without a filter, the whole trace's times are used. With a filter, a single level
        /// is chosen, or under the Any filter each level is tried in order until one triggers the
        /// alert.
        /// </summary>
        public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            int? responseTime = null;
            if (HasError)
            {
                return responseTime;
            }

            if (!CheckAlertResponseAllowed(alertGroupItem))
            {
                return responseTime;
            }

            if (!alertGroupItem.HasFilterTypeMatch)
            {
                // A missing metric id becomes 0. Any metric other than the two DNS ones is left to
                // the base class.
                AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)(alertGroupItem.MetricTypeId ?? 0);
                switch (metricType)
                {
                    case AvailablePartitionTestReportMetricType.DnsSecTime:
                        responseTime = _dnsTraceData.TotalDnssecTimeMSecNormalized;
                        break;

                    case AvailablePartitionTestReportMetricType.ResponseTime:
                        // Lookup time minus DNSSEC time, floored at zero. Lookup 120 with DNSSEC
                        // 30 gives 90, while lookup 120 with DNSSEC 150 gives 0.
                        responseTime = Math.Max(0, _dnsTraceData.TotalLookupTimeMSecNormalized - _dnsTraceData.TotalDnssecTimeMSecNormalized);
                        break;

                    default:
                        responseTime = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                        break;
                }
            }
            else
            {
                byte transactionStepIndex = 0;
                IPAddress ipAddress = null;

                DnsTraceDataLevel level;
                bool isLastLevel;
                // A non-Any filter resolves to at most one level. If no level is found, the result
                // stays null.
                if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Any)
                {
                    level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, ref transactionStepIndex, out isLastLevel);
                    if (level != null)
                    {
                        responseTime = GetAlertResponseTimeMetric(alertGroupItem, level);
                    }
                }
                else
                {
                    List<DnsTraceDataLevel> listLevelsAll = _dnsTraceData.ListLevelsAll;
                    // The level count is capped at 255 because the step index is a byte.
                    byte count = (byte)Math.Min(byte.MaxValue, listLevelsAll == null ? 0 : listLevelsAll.Count);
                    // Levels are numbered from 1. When no level triggers, the value from the last
                    // level found is returned, so a non-null result does not mean the alert fired.
                    for (byte i = 1; i <= count; i++)
                    {
                        transactionStepIndex = i;
                        level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, transactionStepIndex: ref transactionStepIndex, isLastLevel: out isLastLevel, useTransactionStepIndex: true);
                        if (level != null)
                        {
                            responseTime = GetAlertResponseTimeMetric(alertGroupItem, level);
                            // GetAlertResponseTimeMetric returns a value on every path, so reading
                            // Value here does not fail.
                            if (alertGroupItem.IsValueTriggered(responseTime.Value))
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return responseTime;
        }

        /// <summary>
        /// Accepts the DNS trace round-trip subtype together with these metric types.
        /// GetAlertResponseTime returns null for any item this rejects.
        /// </summary>
        public override bool CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem)
        {
            return alertGroupItem.IsAlertSubtypeMatch(AvailableAlertSubtype.DnsTraceRoundTrip
                , AvailablePartitionTestReportMetricType.DnsSecTime
                , AvailablePartitionTestReportMetricType.ResponseTime
                , AvailablePartitionTestReportMetricType.TimeInSystemNetwork
                , AvailablePartitionTestReportMetricType.TimeInUserNetwork
                , AvailablePartitionTestReportMetricType.TimeToFirstByte
                );
        }

        /// <summary>
        /// The per-level form of the metric switch. It returns DNSSEC time, or lookup minus DNSSEC
        /// floored at zero, or the full lookup time for any other metric, including a missing id.
        /// </summary>
        private static int? GetAlertResponseTimeMetric(FeederAlertGroupItem alertGroupItem, DnsTraceDataLevel level)
        {
            AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)(alertGroupItem.MetricTypeId ?? 0);
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.DnsSecTime: return level.TotalDnssecTimeMSecNormalized;
                case AvailablePartitionTestReportMetricType.ResponseTime: return Math.Max(0, level.TotalLookupTimeMSecNormalized - level.TotalDnssecTimeMSecNormalized);
            }

            return level.TotalLookupTimeMSecNormalized;
        }

        /// <summary>
        /// Without a step filter (Any not counted), the base class decides. With one, only the
        /// chosen level counts: it is available when it is not the last level or when the level or
        /// its data is absent. The last level is unavailable when its data has an error, unless
        /// system errors are ignored and the error is an object content system failure.
        /// </summary>
        public override bool GetAlertAvailability(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            bool isAvailable = true;
            if (!alertGroupItem.HasFilterTypeMatchExcludingAny)
            {
                isAvailable = base.GetAlertAvailability(alertGroupItem, forceTransactionValue);
            }
            else
            {
                byte transactionStepIndex = 0;
                IPAddress ipAddress = null;
                bool isLastLevel;
                DnsTraceDataLevel level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, ref transactionStepIndex, out isLastLevel);
                if (level != null)
                {
                    DnsTraceData levelData = level.DnsTrace;
                    if (levelData != null)
                    {
                        isAvailable = !isLastLevel || !levelData.HasError ||
                            (alertGroupItem.IgnoreSystemErrors && levelData.HasObjectContentSystemFailure);
                    }
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// The checks run in this order, and the first predicate that accepts the code wins. Zero
        /// maps to NoError, and a non-zero code that no predicate accepts maps to NoResponse.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType retValue = AvailableSyntheticErrorType.NoError;
            if (errorCode != 0)
            {
                if (DnsTraceData.IsErrorTimeout(errorCode))
                {
                    retValue = AvailableSyntheticErrorType.Timeout;
                }
                else if (DnsTraceData.IsErrorObjectContentSystem(errorCode))
                {
                    retValue = AvailableSyntheticErrorType.ObjectContentSystem;
                }
                else if (DnsTraceData.IsErrorSsl(errorCode))
                {
                    retValue = AvailableSyntheticErrorType.Ssl;
                }
                else if (DnsTraceData.IsErrorPageContent(errorCode))
                {
                    retValue = AvailableSyntheticErrorType.PageContent;
                }
                else
                {
                    retValue = AvailableSyntheticErrorType.NoResponse;
                }
            }

            return retValue;
        }

        /// <summary>
        /// After the base check, validates the version byte against the current version, then lets
        /// the trace validate its own versions.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateVersion(this, "VersionDnsTrace", VersionDnsTrace, CurrentVersionValueDnsTrace);
            if (_dnsTraceData != null) _dnsTraceData.ValidateVersion();
        }

        /// <summary>
        /// Delegates to the trace for the given address.
        /// </summary>
        public override IEnumerable<int> GetStackMapServicesForAdditionalMonitor(IPAddress address)
        {
            return _dnsTraceData.GetStackMapServicesForAdditionalMonitor(address);
        }

        #endregion Public Override Methods

        #region Protected Override Methods

        /// <summary>
        /// Rows for ping and trace route appear only for the own fields, not for the fallbacks the
        /// properties return.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            const MonitorFormat monitorFormat = MonitorFormat.Default;
            base.GetMonitorContent(writer);

            writer.TableKeyValueRecord("Is-Debug-on-Error?", _isDebugOnErrorData);
            writer.TableKeyValueRecord("Dns-Trace"
                , MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _dnsTraceData));
            if (_pingData != null)
            {
                writer.TableKeyValueRecord("Ping"
                    , MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _pingData));
            }
            if (_traceRouteData != null)
            {
                writer.TableKeyValueRecord("Trace-Route"
                    , MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _traceRouteData));
            }
        }

        /// <summary>
        /// Without a step filter (Any not counted), the whole result is checked, and errorValue
        /// takes the server input address from the first stats of the last group of the final
        /// trace's last level, where each exists. With a step filter, only an error on the chosen
        /// level counts, and only when that level is the last one; errorValue then comes from that
        /// level's first group.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            bool isError = false;
            if (!alertGroupItem.HasFilterTypeMatchExcludingAny)
            {
                // An error can still be excused by IsErrorIgnorable for this alert item.
                isError = HasError && !IsErrorIgnorable(alertGroupItem);
                if (isError)
                {
                    // The int error code is narrowed to ushort for the alert output.
                    errorCode = (ushort)ErrorCode;
                    DnsTraceData finalDnsTraceData = _dnsTraceData.GetFinalDnsTrace();
                    DnsTraceDataLevel lastLevel = finalDnsTraceData.LastLevel;
                    if (lastLevel != null)
                    {
                        DnsTraceDataLevelGroup lastGroup = lastLevel.LastGroup;
                        if (lastGroup != null)
                        {
                            DnsTraceDataLevelGroupStats firstStats = lastGroup.FirstStats;
                            if (firstStats != null)
                            {
                                errorValue = firstStats.ServerAddressInput;
                            }
                        }
                    }
                }
            }
            else
            {
                IPAddress ipAddress = null;
                bool isLastLevel;
                DnsTraceDataLevel level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, ref transactionStepIndex, out isLastLevel);
                DnsTraceData levelData = level == null ? null : level.DnsTrace;
                isError = levelData != null && isLastLevel && levelData.HasError;
                if (isError)
                {
                    errorCode = (ushort)levelData.ErrorCode;
                    if (0 < level.CountGroups)
                    {
                        DnsTraceDataLevelGroupStats firstStats = level.ListGroups[0].FirstStats;
                        if (firstStats != null)
                        {
                            errorValue = firstStats.ServerAddressInput;
                        }
                    }
                }
            }

            return isError;
        }

        /// <summary>
        /// Runs only for results without an error. Without a step filter the base check decides.
        /// With one, only the DnsTraceServerIp subtype is checked, against the chosen level's first
        /// server input address, or under Any against each level's address until one alerts; other
        /// subtypes do not alert here.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
        {
            bool isAlerting = false;
            if (!HasError)
            {
                if (!alertGroupItem.HasFilterTypeMatchExcludingAny)
                {
                    isAlerting = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
                }
                else if (alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.DnsTraceServerIp)
                {
                    IPAddress ipAddress = null;
                    bool isLastLevel;
                    DnsTraceDataLevelGroupStats firstStats;
                    DnsTraceDataLevel level;
                    if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Any)
                    {
                        level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, ref transactionStepIndex, out isLastLevel);
                        if (level != null && 0 < level.CountGroups)
                        {
                            firstStats = level.ListGroups[0].FirstStats;
                            if (firstStats != null)
                            {
                                isAlerting = CheckAlertAddress(alertGroupItem, ipAddress, firstStats.ServerAddressInput, ref errorKey, ref errorValue);
                            }
                        }
                    }
                    else
                    {
                        List<DnsTraceDataLevel> listLevelsAll = _dnsTraceData.ListLevelsAll;
                        byte count = (byte)Math.Min(byte.MaxValue, listLevelsAll == null ? 0 : listLevelsAll.Count);
                        for (byte i = 1; i <= count; i++)
                        {
                            transactionStepIndex = i;
                            level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, transactionStepIndex: ref transactionStepIndex, isLastLevel: out isLastLevel, useTransactionStepIndex: true);
                            if (level != null && 0 < level.CountGroups)
                            {
                                firstStats = level.ListGroups[0].FirstStats;
                                if (firstStats != null)
                                {
                                    isAlerting = CheckAlertAddress(alertGroupItem, ipAddress, firstStats.ServerAddressInput, ref errorKey, ref errorValue);
                                    if (isAlerting) break;
                                }
                            }
                        }
                    }
                }
            }

            // For DnsTraceServerIp, the alert becomes the custom server-address error code on the
            // trace and the method returns false. Other subtypes keep alerting.
            if (isAlerting && alertGroupItem.DoTreatAsPageFailure)
            {
                isAlerting = false;
                AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                switch (alertSubtype)
                {
                    case AvailableAlertSubtype.DnsTraceServerIp: _dnsTraceData.ErrorCode = AvailableDnsTraceErrorCode.CustomDnsTraceServerAddress; break;
                    default: isAlerting = true; break;
                }
            }

            return isAlerting;
        }

        /// <summary>
        /// Checks the DNS response records of the chosen level, or under the Any filter of each
        /// level in order until one alerts. transactionStepIndex is left at the last level checked,
        /// and a result with an error never alerts.
        /// </summary>
        public bool CheckAlertDns(FeederAlertGroupItem alertGroupItem, ref byte transactionStepIndex)
        {
            bool isAlerting = false;
            if (!HasError)
            {
                IPAddress ipAddress = null;
                bool isLastLevel;
                DnsTraceDataLevel level;
                if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Any)
                {
                    level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, ref transactionStepIndex, out isLastLevel);
                    isAlerting = CheckAlertDnsLevel(level, alertGroupItem);
                }
                else
                {
                    List<DnsTraceDataLevel> listLevelsAll = _dnsTraceData.ListLevelsAll;
                    byte count = (byte)Math.Min(byte.MaxValue, listLevelsAll == null ? 0 : listLevelsAll.Count);
                    for (byte i = 1; i <= count; i++)
                    {
                        transactionStepIndex = i;
                        level = GetLevelByStepFilter(alertGroupItem, ref ipAddress, transactionStepIndex: ref transactionStepIndex, isLastLevel: out isLastLevel, useTransactionStepIndex: true);
                        isAlerting = CheckAlertDnsLevel(level, alertGroupItem);
                        if (isAlerting) break;
                    }
                }
            }

            // Treat-as-page-failure replaces the alert with the custom server-record error code on
            // the trace and returns false.
            if (isAlerting && alertGroupItem.DoTreatAsPageFailure)
            {
                isAlerting = false;
                _dnsTraceData.ErrorCode = AvailableDnsTraceErrorCode.CustomServerRecord;
            }

            return isAlerting;
        }

        /// <summary>
        /// Matches records from the response of the level's first group. The DnsTraceServerA4
        /// subtype tries the A4, AAAA and A6 record lists in turn and stops at the first match;
        /// other subtypes use their own record list.
        /// </summary>
        private bool CheckAlertDnsLevel(DnsTraceDataLevel level, FeederAlertGroupItem alertGroupItem)
        {
            bool isAlerting = false;
            if (level != null)
            {
                if (0 < level.CountGroups)
                {
                    DnsTraceDataLevelGroup listGroup = level.ListGroups[0];
                    DnsTraceResponseData responseData = listGroup.ResponseData;
                    if (responseData != null)
                    {
                        AvailableAlertSubtype alertSubtype = (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId;
                        if (alertSubtype == AvailableAlertSubtype.DnsTraceServerA4)
                        {
                            isAlerting = IsMatch(alertGroupItem, responseData.GetRecords(AvailableAlertSubtype.DnsTraceA4));
                            if (!isAlerting)
                            {
                                isAlerting = IsMatch(alertGroupItem, responseData.GetRecords(AvailableAlertSubtype.DnsTraceAaaa));
                                if (!isAlerting)
                                {
                                    isAlerting = IsMatch(alertGroupItem, responseData.GetRecords(AvailableAlertSubtype.DnsTraceA6));
                                }
                            }
                        }
                        else isAlerting = IsMatch(alertGroupItem, responseData.GetRecords(alertSubtype));
                    }
                }
            }

            // Not-equals inverts the outcome even when the level, its groups or its response are
            // absent, so an absent level alerts under that operator.
            if (alertGroupItem.IsOperatorTypeNotEquals) isAlerting = !isAlerting;
            return isAlerting;
        }

        /// <summary>
        /// Picks the trace level an alert item applies to and reports whether it is the final
        /// level. Without a filter match it returns the last level. Last and Any go by step index,
        /// while other filter types scan from level 1 and take the first whose first server stats
        /// pass IsFilterMatch. addr receives any server address parsed along the way, and
        /// transactionStepIndex receives the 1-based index chosen.
        /// </summary>
        private DnsTraceDataLevel GetLevelByStepFilter(FeederAlertGroupItem alertGroupItem, ref IPAddress addr, ref byte transactionStepIndex, out bool isLastLevel, bool useTransactionStepIndex = false)
        {
            List<DnsTraceDataLevel> listLevelsAll = _dnsTraceData.ListLevelsAll;
            DnsTraceDataLevel level = null;
            byte count = (byte)Math.Min(byte.MaxValue, listLevelsAll == null ? 0 : listLevelsAll.Count);
            isLastLevel = false;
            if (alertGroupItem.HasFilterTypeMatch)
            {
                AvailableAlertGroupItemFilterType filterType = alertGroupItem.FilterType;
                switch (filterType)
                {
                    case AvailableAlertGroupItemFilterType.Last:
                    case AvailableAlertGroupItemFilterType.Any:
                        DnsTraceDataLevel dnsTraceDataLevel = GetLevelByTransactionStepIndex(alertGroupItem, listLevelsAll, count, ref transactionStepIndex, useTransactionStepIndex);
                        if (dnsTraceDataLevel != null)
                        {
                            level = dnsTraceDataLevel;
                            // A level is the last one when its 1-based index equals the capped
                            // count; for example, index 3 of 3 levels.
                            isLastLevel = (transactionStepIndex == count);
                            DnsTraceDataLevelGroupStats firstStats;

                            if (0 < dnsTraceDataLevel.CountGroups)
                            {
                                firstStats = dnsTraceDataLevel.ListGroups[0].FirstStats;
                                if (firstStats != null && firstStats.ServerAddress != null)
                                {
                                    // TryParse sets addr to null when the text is not an IP
                                    // address.
                                    IPAddress.TryParse(firstStats.ServerAddress, out addr);
                                }
                            }
                        }
                        break;

                    default:
                        // The first level from index 1 that passes the filter wins. Levels with no
                        // groups or no first stats are skipped.
                        for (byte i = 1; i <= count; i++)
                        {
                            dnsTraceDataLevel = listLevelsAll[i - 1];
                            if (0 < dnsTraceDataLevel.CountGroups)
                            {
                                DnsTraceDataLevelGroupStats firstStats = dnsTraceDataLevel.ListGroups[0].FirstStats;
                                if (firstStats != null)
                                {
                                    // Cleared for each level so one level's address is not used in
                                    // the next level's filter test.
                                    addr = null;
                                    if (firstStats.ServerAddress != null)
                                    {
                                        IPAddress.TryParse(firstStats.ServerAddress, out addr);
                                    }
                                    if (alertGroupItem.IsFilterMatch(firstStats.ServerAddressInput, addr, i, i == count))
                                    {
                                        transactionStepIndex = i;
                                        level = dnsTraceDataLevel;
                                        isLastLevel = (transactionStepIndex == count);
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            else if (0 < count)
            {
                // The unfiltered default is the final level, reported as last. addr and
                // transactionStepIndex are left unchanged.
                level = listLevelsAll[count - 1];
                isLastLevel = true;
            }

            return level;
        }

        /// <summary>
        /// With useTransactionStepIndex set, the caller's index is used. Otherwise it uses the
        /// item's configured index, or the last level when no index is configured; an index of 0 or
        /// above count yields null. With 4 levels, a configured 2 gives the second level, 5 gives
        /// null, and no index gives level 4 and sets the index to 4.
        /// </summary>
        private DnsTraceDataLevel GetLevelByTransactionStepIndex(FeederAlertGroupItem alertGroupItem
            , List<DnsTraceDataLevel> listLevelsAll
            , byte count
            , ref byte transactionStepIndex
            , bool useTransactionStepIndex = false)
        {
            DnsTraceDataLevel level = null;
            if (alertGroupItem.TransactionStepIndex != null || useTransactionStepIndex)
            {
                if (!useTransactionStepIndex) transactionStepIndex = (byte)(alertGroupItem.TransactionStepIndex ?? 0);
                if (0 < transactionStepIndex && transactionStepIndex <= count)
                {
                    level = listLevelsAll[transactionStepIndex - 1];
                }
            }
            else if (0 < count)
            {
                transactionStepIndex = count;
                level = listLevelsAll[transactionStepIndex - 1];
            }

            return level;
        }

        #endregion Protected Override Methods
    }
}
