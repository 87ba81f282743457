/*
 * Holds the outcome of one DNS trace synthetic test: a DnsTraceData with its ordered levels, an
 * optional own ping and trace-route result, and a debug-on-error flag, all on top of the shared
 * synthetic node result base. The generic result members (Address, Host, ErrorCode, HasError and
 * the failure classifiers) are all derived from the trace data. Ping and TraceRoute fall back to
 * the trace's last level when no own copy is set. Write and Read must stay in the same order: base
 * fields, version byte, trace data, then fields gated by version. The alert methods pick a trace
 * level through GetLevelByStepFilter using 1-based step indexes, then evaluate response time,
 * availability, page failure, address or DNS record matches against that level.
 */
using System;
using System.Collections.Generic;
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
    [Serializable]
    [DataContract]
    public class SyntheticNodeDnsTraceTestResultsData: PrimaryBaseSyntheticNodeTestResultsData, IDebugOnErrorTestResultsData, IPingData,
                                                       IDnsTraceData, ITraceRouteData, IEquatable<SyntheticNodeDnsTraceTestResultsData>
    {
        // Constants
        //
        public const byte CurrentVersionValueDnsTrace = 3;
        public const String ClassName = "SyntheticNodeDnsTraceTestResultsData";

        /// <summary>
        /// Randomize parameter key for Version.
        /// </summary>
        public const String RandomizeVersionDnsTraceKey = "SyntheticNodeDnsTraceTestResultsData.Version";
        /// <summary>
        /// Holds the current version 3 as its value; Randomize draws VersionDnsTrace through this
        /// parameter before drawing any version-gated field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionDnsTrace = new RandomizeParameter(RandomizeVersionDnsTraceKey,
                                                                                                     CurrentVersionValueDnsTrace);

        public const String RandomizeHasPingKey = "SyntheticNodeDnsTraceTestResultsData.HasPing";
        /// <summary>
        /// Drawn by Randomize only when the randomized version is above 2; when the draw is true,
        /// an own PingData is randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasPing = new BooleanRandomizeParameter(RandomizeHasPingKey, 25);

        public const String RandomizeHasTraceRouteKey = "SyntheticNodeDnsTraceTestResultsData.HasTraceRoute";
        /// <summary>
        /// Drawn by Randomize only when the randomized version is above 2; when the draw is true,
        /// an own TraceRouteData is randomized.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasTraceRoute = new BooleanRandomizeParameter(RandomizeHasTraceRouteKey,
                                                                                                          25);

        public const String RandomizeIsDebugOnErrorDataKey = "SyntheticNodeDnsTraceTestResultsData.IsDebugOnErrorData";
        /// <summary>
        /// Drawn by Randomize only when the randomized version is above 1; otherwise the
        /// debug-on-error flag stays false.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsDebugOnErrorData =
            new BooleanRandomizeParameter(RandomizeIsDebugOnErrorDataKey, 25);


        // Variables
        //
        private byte            _versionDnsTrace     = CurrentVersionValueDnsTrace;
        /// <summary>
        /// Serialized only from version 2 on. It is set to true by the constructor that wraps an
        /// existing trace in a copy of another result.
        /// </summary>
        private bool            _isDebugOnErrorData;
        /// <summary>
        /// Starts as an empty instance, and the DnsTrace setter ignores null, so most members below
        /// dereference it without a null check.
        /// </summary>
        private DnsTraceData    _dnsTraceData        = new DnsTraceData();
        /// <summary>
        /// Own ping result. When it is null, the Ping property returns the trace's last-level ping
        /// instead. It is serialized only from version 3 on.
        /// </summary>
        private PingData        _pingData;
        /// <summary>
        /// Own trace-route result. When it is null, the TraceRoute property returns the trace's
        /// last-level trace route. It is serialized only from version 3 on.
        /// </summary>
        private TraceRouteData  _traceRouteData;


        // Properties and Indexers
        //
        /// <summary>
        /// Gets and sets the DNS Trace version.
        /// </summary>
        public Byte VersionDnsTrace {
            get => _versionDnsTrace;

            // The value passes through BaseVersionedData.ValidateVersionForReading against
            // CurrentVersionValueDnsTrace before it is stored; Randomize assigns the drawn version
            // through this setter.
            private set => _versionDnsTrace = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueDnsTrace);
        }

        /// <summary>
        /// Gets and sets DnsTrace version value only for use in unit test.
        /// </summary>
        public Byte VersionDnsTraceForUnitTest {
            // Reads the same backing field as VersionDnsTrace.
            get => _versionDnsTrace;

            // Stores the value directly, bypassing the validation that the VersionDnsTrace setter
            // applies.
            set => _versionDnsTrace = value;
        }

        [DataMember]
        public bool IsDebugOnErrorData {
            get => _isDebugOnErrorData;

            set => _isDebugOnErrorData = value;
        }

        public override System.Net.IPAddress Address {
            get {
                // Stays null when the final trace has no last level.
                System.Net.IPAddress result     = null;

                // The address comes from the final trace returned by GetFinalDnsTrace, not from
                // the outer trace object itself.
                var                  dnsTrace   = _dnsTraceData.GetFinalDnsTrace();
                DnsTraceDataLevel    lastLevel  = dnsTrace.LastLevel;
                if (lastLevel != null) {
                    result = lastLevel.Address;
                }

                return result;
            }
        }

        [DataMember]
        public DnsTraceData DnsTrace {
            get => _dnsTraceData;

            // Assigning null keeps the current trace instance, so readers of _dnsTraceData never
            // see the setter replace it with null.
            set {
                if (value != null) {
                    _dnsTraceData = value;
                }
            }
        }

        /// <summary>
        /// Exposes the trace's DNSSEC data as the generic content of this result.
        /// </summary>
        public override Object ContentData => _dnsTraceData.DnssecData;

        /// <summary>
        /// All Has*Failure properties below classify this single integer through DnsTraceData's
        /// static helpers.
        /// </summary>
        public override Int32 ErrorCode => (Int32) _dnsTraceData.ErrorCodeAny;

        public override String Host => _dnsTraceData.Host;

        /// <summary>
        /// True whenever any trace route is available, either own or from the last level. Otherwise
        /// it reflects the ping's IsFromDebugOnFailure, and it is false when there is neither a
        /// trace route nor a ping.
        /// </summary>
        public override Boolean HasDebugOnError {
            get {
                Boolean result = TraceRoute != null;
                if (result == false) {
                    PingData ping = Ping;
                    if (ping != null) {
                        result = ping.IsFromDebugOnFailure;
                    }
                }
                return result;
            }
        }

        public override Boolean HasDnsFailure => DnsTraceData.IsErrorDns(ErrorCode);

        public override Boolean HasObjectContentSystemFailure => DnsTraceData.IsErrorObjectContentSystem(ErrorCode);

        public override Boolean HasPageContentFailure => DnsTraceData.IsErrorPageContent(ErrorCode);

        public override Boolean HasSslFailure => DnsTraceData.IsErrorSsl(ErrorCode);

        /// <summary>
        /// Uses the trace's HasErrorAny directly rather than testing ErrorCode against zero.
        /// </summary>
        public override Boolean HasError => _dnsTraceData.HasErrorAny;

        public override Boolean HasTimeoutFailure => DnsTraceData.IsErrorTimeout(ErrorCode);

        /// <summary>
        /// Name and Host both return the trace's host.
        /// </summary>
        public override String Name => _dnsTraceData.Host;

        [DataMember]
        public PingData Ping {
            // Setting null clears only the own copy, which makes the getter fall back to the
            // trace's last-level ping again.
            get => _pingData ?? _dnsTraceData.LastLevelPing;

            set => _pingData = value;
        }

        [DataMember]
        public TraceRouteData TraceRoute {
            // The same fallback rule as Ping applies: the own copy wins, otherwise the value comes
            // from the trace's last level.
            get => _traceRouteData ?? _dnsTraceData.LastLevelTraceRoute;

            set => _traceRouteData = value;
        }


        // Construction
        //
        public SyntheticNodeDnsTraceTestResultsData() {}

        /// <summary>
        /// Passes the machine-name flag straight through to the base constructor.
        /// </summary>
        public SyntheticNodeDnsTraceTestResultsData(Boolean applySyntheticNodeMachineName):base(applySyntheticNodeMachineName) {}

        /// <summary>
        /// Makes a deep copy of the trace data. Ping and trace route are cloned only when the
        /// source has own copies, so a copy whose source relied on the last-level fallback keeps
        /// relying on it.
        /// </summary>
        public SyntheticNodeDnsTraceTestResultsData(SyntheticNodeDnsTraceTestResultsData copyFrom):base(copyFrom) {
            _versionDnsTrace    = copyFrom._versionDnsTrace;
            _isDebugOnErrorData = copyFrom._isDebugOnErrorData;
            _dnsTraceData       = new DnsTraceData(copyFrom._dnsTraceData);
            if (copyFrom._pingData != null)
                _pingData       = new PingData(copyFrom._pingData);
            if (copyFrom._traceRouteData != null)
                _traceRouteData = new TraceRouteData(copyFrom._traceRouteData);
        }

        /// <summary>
        /// Wraps the given trace in a copy of another result's base fields. The trace instance is
        /// stored by reference, not copied. The total time is taken from the trace's SpanMSec, and
        /// the result is flagged as debug-on-error data.
        /// </summary>
        public SyntheticNodeDnsTraceTestResultsData(PrimaryBaseSyntheticNodeTestResultsData copyFrom, DnsTraceData dnsTraceData):base(copyFrom, true, true)
        {
            TotalTimeMSec         = dnsTraceData.SpanMSec;
            _dnsTraceData         = dnsTraceData;
            _isDebugOnErrorData   = true;
        }


        // Operations
        //
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters) {
            // The base parameters are always requested for a fixed base version, whatever version
            // is passed in; only this class's own version parameter follows the version argument.
            IDictionary<String, RandomizeParameter> result     = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17,
                                                                                                                              parameters);
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueDnsTrace, RandomizeVersionDnsTraceKey);
        }

        /// <summary>
        /// Evaluates DNS records against the alert item in one of two modes. When DoMatchAllRecords
        /// is set, every record must pass, and the first failing record returns false. Otherwise
        /// the first passing record returns true, and records that fail a filter are skipped. A
        /// null or empty list always returns false. Each record must pass the type, TTL and name
        /// filters before its value is matched, either by ASN or by its Info text.
        /// </summary>
        private static Boolean IsMatch(FeederAlertGroupItem alertGroupItem, List<DnsTraceResponseRecordAnswer> listRecords) {
            Boolean result          = alertGroupItem.DoMatchAllRecords;
            Boolean doMatchByAsn    = alertGroupItem.DoMatchByAsn;
            Boolean isMatch         = false;
            // With count 0 the loop is skipped and isMatch stays false in both modes.
            Int32   count           = listRecords?.Count ?? 0;
            if (0 < count) {
                // In all-records mode the result starts true and is pulled down by the first
                // non-matching record; in any-record mode it starts false.
                isMatch = result;
                Int64? ttl = alertGroupItem.DnsTtl;
                // A TTL of zero or less disables the TTL filter.
                if (ttl.HasValue && 0 >= ttl.Value) ttl = null;
                Int64 dnsRecordTypeBitFlags = alertGroupItem.DnsRecordTypeBitFlags;
                // A flag value of zero or less disables the record-type filter.
                Boolean dnsRecordTypeBitFlagsHasValue = 0 < dnsRecordTypeBitFlags;
                for (Int32  i = 0; i < count; i++) {
                    DnsTraceResponseRecordAnswer answer = listRecords[i];
                    // Bit (DnsType - 1) selects the type. For example, flags 5 (binary 101) accept
                    // DnsType 1 and 3, and reject DnsType 2.
                    if ((dnsRecordTypeBitFlagsHasValue) && (((dnsRecordTypeBitFlags & (1L << ((Int32) answer.DnsType-1))) == 0))) {
                        if (result) {
                            isMatch = false;
                            break;
                        }
                        continue;
                    }
                    if ((ttl.HasValue) && ((Int64) answer.TTL != ttl.Value)) {
                        if (result) {
                            isMatch = false;
                            break;
                        }
                        continue;
                    }
                    if (!alertGroupItem.IsMatchDnsName(answer.Name)) {
                        if (result) {
                            isMatch = false;
                            break;
                        }
                        continue;
                    }
                    Boolean isAddress = answer.IsDnsTypeAddressBased;
                    // In ASN mode only address-based records are compared. Each ASN value is
                    // tested as an exact string, and the first value that triggers sets isMatch to
                    // true.
                    if (doMatchByAsn == true) {
                        if (isAddress) {
                            var listAsnValues = answer.ListAsnValues;
                            for (Int32 j = 0, jMax = listAsnValues?.Count ?? 0; j<jMax; ++j) {
                                isMatch = alertGroupItem.IsExactValueTriggered(listAsnValues[j].ToString());
                                if (isMatch) {
                                    break;
                                }
                            }
                        }
                    }
                    else {
                        // In value mode, address-based records are compared as parsed IP addresses
                        // and all other records as text; a null Info is treated as an empty
                        // string.
                        String stringToMonitor = answer.Info ?? String.Empty;
                        if (isAddress) {
                            if (System.Net.IPAddress.TryParse(stringToMonitor, out var addr)) {
                                isMatch = alertGroupItem.IsMatch(addr);
                            }
                        }
                        else {
                            isMatch = alertGroupItem.IsMatch(stringToMonitor);
                        }
                    }
                    // Stops as soon as the outcome departs from the mode's starting value. In
                    // all-records mode that means the first false; in any-record mode it means the
                    // first true.
                    if (isMatch != result) {
                        break;
                    }
                }
            }
            return isMatch;
        }

        /// <summary>
        /// Make a deep copy.
        /// </summary>
        /// <returns>Return a cloned copy.</returns>
        public override Object Clone() => new SyntheticNodeDnsTraceTestResultsData(this);

        /// <summary>
        /// Write test results data content to the writer.
        /// </summary>
        /// <param name="writer"> Writer. </param>
        public override void Write(System.IO.BinaryWriter writer) {
            // The field order here defines the binary layout and must match Read exactly.
            base.Write(writer);
            // The version byte is validated by reference before it is written, and the branches
            // below test the field after that validation.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionDnsTrace, CurrentVersionValueDnsTrace)); // _versionDnsTrace

            _dnsTraceData.Write(writer);

            // Version 1 stops after the trace data, version 2 adds the flag, and version 3 adds
            // the own ping and trace route. Only own copies are written, never the last-level
            // fallbacks.
            if (_versionDnsTrace > 1) {
                writer.Write(_isDebugOnErrorData);

                if (_versionDnsTrace > 2) {
                    BinaryFileUtility.WriteObject(writer, _pingData);
                    BinaryFileUtility.WriteObject(writer, _traceRouteData);
                }
            }
        }

        /// <summary>
        /// Populate the object content from the reader.
        /// </summary>
        /// <param name="reader"> Reader. </param>
        public override void Read(System.IO.BinaryReader reader) {
            base.Read(reader);
            // The version byte is stored raw here, without the setter's validation.
            // ValidateVersion checks it separately.
            _versionDnsTrace = reader.ReadByte();

            // Reads into the existing trace instance rather than creating a new one.
            _dnsTraceData.Read(reader);

            // These version checks mirror Write; reading fields that an older writer never wrote
            // would misalign everything that follows.
            if (_versionDnsTrace > 1) {
                _isDebugOnErrorData = reader.ReadBoolean();

                if (_versionDnsTrace > 2) {
                    // Passed by reference, so the helper can set or replace the own ping and
                    // trace-route fields.
                    BinaryFileUtility.ReadObject(reader, ref _pingData);
                    BinaryFileUtility.ReadObject(reader, ref _traceRouteData);
                }
            }
        }

        /// <summary>
        /// Initialize the object.
        /// </summary>
        public override void Clear() {
            // Clears the trace in place and drops the own ping and trace route, so the properties
            // fall back to the now-cleared trace. The version field is not reset.
            base.Clear();
            _dnsTraceData.Clear();
            _isDebugOnErrorData = false;
            _pingData           = null;
            _traceRouteData     = null;
        }

        /// <summary>
        /// Compare the equality of the objects.
        /// </summary>
        /// <param name="other"> Compare to another object. </param>
        public override Boolean Equals(PrimaryBaseSyntheticNodeTestResultsData other) => (other is SyntheticNodeDnsTraceTestResultsData compare) ? Equals(compare) : false;

        public Boolean Equals(SyntheticNodeDnsTraceTestResultsData other) {
            // Compares the own ping and trace-route fields rather than the Ping and TraceRoute
            // properties, so fallback values do not affect equality.
            Boolean result = base.Equals(other)
                             && _versionDnsTrace.Equals(other._versionDnsTrace)
                             && _isDebugOnErrorData.Equals(other._isDebugOnErrorData)
                             && _dnsTraceData.Equals(other._dnsTraceData)
                             && ObjectUtility.Equals(_pingData, other._pingData)
                             && ObjectUtility.Equals(_traceRouteData, other._traceRouteData);

            return result;
        }

        /// <summary>
        /// A dictionary of parameters to use in randomization.
        /// </summary>
        /// <param name="parameters">A dictionary of the randomize parameters to configure the random object.</param>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters) {
            // The version is drawn first because the drawn value decides which later fields are
            // randomized.
            base.Randomize(parameters);
            VersionDnsTrace = RandomizeUtility.RandomByte(parameters, RandomizeVersionDnsTrace);             

            _dnsTraceData.Randomize(parameters);
            // Reset first so that a drawn version of 1 always leaves the flag false.
            _isDebugOnErrorData = false;
            if (_versionDnsTrace > 1) {
                _isDebugOnErrorData = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDebugOnErrorData);

                if (_versionDnsTrace > 2) {
                    // When a draw is false, the field keeps whatever value it already held.
                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasPing)) {
                        _pingData = RandomizeUtility.RandomizeObject<PingData>(parameters);
                    }

                    if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTraceRoute)) {
                        _traceRouteData = RandomizeUtility.RandomizeObject<TraceRouteData>(parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Create the object as new object of derived class.
        /// </summary>
        /// <returns> Return the result instance. </returns>
        public override BaseSyntheticNodeRawData CreateRawData() => new SyntheticNodeDnsTraceRawData();

        /// <summary>
        /// Returns null when the result has an error or when the metric is not allowed for this
        /// alert. Without a step filter, whole-trace totals are used. With a specific filter, one
        /// chosen level is used. With the Any filter, levels are scanned in order until one
        /// triggers.
        /// </summary>
        public override Int32? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, Boolean? forceTransactionValue)
        {
            Int32? result = null;
            if (HasError) return result;
            if (CheckAlertResponseAllowed(alertGroupItem) == false) return result;
            if (alertGroupItem.HasFilterTypeMatch == false) {
                // Only the two DNS trace metrics are computed here; every other allowed metric is
                // delegated to the base.
                switch ((AvailablePartitionTestReportMetricType?) alertGroupItem.MetricTypeId) {
                    case AvailablePartitionTestReportMetricType.DnsTraceEnabledDnssecLookupTimeMsec:
                        result = _dnsTraceData.TotalDnssecTimeMSecNormalized;
                        break;

                    case AvailablePartitionTestReportMetricType.DnsTraceLookupTimeMsec:
                        // Lookup time excludes DNSSEC time and is clamped at zero. For example,
                        // 120 ms lookup and 30 ms DNSSEC give 90, while 20 and 30 give 0.
                        result = Math.Max(0, _dnsTraceData.TotalLookupTimeMSecNormalized - _dnsTraceData.TotalDnssecTimeMSecNormalized);
                        break;

                    default:
                        result = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                        break;
                }
            } else {
                Byte                 transactionStepIndex = 0;
                System.Net.IPAddress addr                 = null;
                DnsTraceDataLevel    level;
                if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Any) {
                    level                                 = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out _);
                    if (level != null) {
                        result = GetAlertResponseTimeMetric(alertGroupItem, level);
                    }
                }
                else {
                    var levelsAll = _dnsTraceData.ListLevelsAll;
                    var countLevels = (Byte) Math.Min(Byte.MaxValue, levelsAll?.Count ?? 0);
                    // Step indexes are 1-based and the level count is capped at 255. When no level
                    // triggers, result holds the metric of the last level that was found.
                    for (Byte   i = 1; i <= countLevels; i++) {
                        transactionStepIndex = i;
                        // Passes true so the loop's own index is used instead of the alert item's
                        // TransactionStepIndex.
                        level                = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out _, true);
                        if (level != null) {
                            result = GetAlertResponseTimeMetric(alertGroupItem, level);
                            if (alertGroupItem.IsValueTriggered((Double) result!.Value)) {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Check if DNS Trace is allowed for the alert rule.
        /// </summary>
        /// <returns>result</returns>
        public override Boolean CheckAlertResponseAllowed(FeederAlertGroupItem alertGroupItem) => alertGroupItem.IsAlertSubtypeMatch(AvailableAlertSubtype.Any,
                                                                                                                                   AvailablePartitionTestReportMetricType.DnsTraceEnabledDnssecLookupTimeMsec,
                                                                                                                                   AvailablePartitionTestReportMetricType.DnsTraceLookupTimeMsec,
                                                                                                                                   AvailablePartitionTestReportMetricType.AppAvailabilityPercentage,
                                                                                                                                   AvailablePartitionTestReportMetricType.AppHealthIndex,
                                                                                                                                   AvailablePartitionTestReportMetricType.ResponseTime);
        /// <summary>
        /// Computes the metric for a single level. Unlike the whole-trace path, the default case
        /// uses the level's total lookup time, which includes DNSSEC time, instead of deferring to
        /// the base.
        /// </summary>
        private static Int32? GetAlertResponseTimeMetric(FeederAlertGroupItem alertGroupItem, DnsTraceDataLevel level)
        {
            Int32? result = null;
            switch ((AvailablePartitionTestReportMetricType?)alertGroupItem.MetricTypeId)
            {
                case AvailablePartitionTestReportMetricType.DnsTraceEnabledDnssecLookupTimeMsec:
                    result = level.TotalDnssecTimeMSecNormalized;
                    break;

                case AvailablePartitionTestReportMetricType.DnsTraceLookupTimeMsec:
                    result = Math.Max(0, level.TotalLookupTimeMSecNormalized - level.TotalDnssecTimeMSecNormalized);
                    break;

                default:
                    result = level.TotalLookupTimeMSecNormalized;
                    break;
            }
            return result;
        }

        /// <summary>
        /// A filter type of Any counts as no filter here and defers to the base. With a specific
        /// filter, the result is unavailable only when the chosen level is the last one and its
        /// trace has an error, unless system errors are ignored and the error is a system failure.
        /// A missing level counts as available.
        /// </summary>
        public override bool GetAlertAvailability(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue) {
            bool result = true;
            if (alertGroupItem.HasFilterTypeMatchExcludingAny == false) {
                result = base.GetAlertAvailability(alertGroupItem, forceTransactionValue);
            } else {
                byte transactionStepIndex = 0;
                System.Net.IPAddress addr = null;
                DnsTraceDataLevel level = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out bool isLastStep);
                if ((level != null) && (level.DnsTrace != null)) {
                    result = (isLastStep == false) || (level.DnsTrace.HasError == false) || ((alertGroupItem.IgnoreSystemErrors == true) && (level.DnsTrace.HasObjectContentSystemFailure == true));
                }
            }
            return result;
        }

        public override AvailableSyntheticErrorType GetErrorType(Int32 errorCode) {
            // An error code of 0 maps to 0.
            AvailableSyntheticErrorType result = 0;
            if (errorCode != 0) {
                // The order of checks decides the category: a code that satisfies more than one
                // helper gets the first match, starting with Timeout. Codes matching none become
                // GenericFailure.
                if (DnsTraceData.IsErrorTimeout(errorCode)) result = AvailableSyntheticErrorType.Timeout;
                else if (DnsTraceData.IsErrorObjectContentSystem(errorCode)) result = AvailableSyntheticErrorType.ObjectContentSystem;
                else if (DnsTraceData.IsErrorSsl(errorCode)) result = AvailableSyntheticErrorType.Ssl;
                else if (DnsTraceData.IsErrorPageContent(errorCode)) result = AvailableSyntheticErrorType.PageContent;
                else result = AvailableSyntheticErrorType.GenericFailure;
            }
            return result;
        }

        public override void ValidateVersion() {
            base.ValidateVersion();
            // Checks the version read from the stream, which Read stored without validation.
            BinaryFileUtility.ValidateVersion(this, nameof(VersionDnsTrace), VersionDnsTrace, CurrentVersionValueDnsTrace);
            _dnsTraceData?.ValidateVersion();
        }

        /// <summary>
        /// Delegates entirely to the trace data.
        /// </summary>
        public override IEnumerable<Int32> GetStackMapServicesForAdditionalMonitor(System.Net.IPAddress address) => _dnsTraceData.GetStackMapServicesForAdditionalMonitor(address);

        /// <summary>
        /// Renders the base content, then the flag and trace. Ping and trace-route sections appear
        /// only for own copies, never for the last-level fallbacks.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer) {
            MonitorFormat format = MonitorFormat.None;
            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("Is-Debug-on-Error?", _isDebugOnErrorData);
            writer.TableKeyValueRecord("Dns-Trace", MonitorQuerySingleton.GetMonitorHeaderContentFooter<DnsTraceData>(format, _dnsTraceData));
            if (_pingData != null)
                writer.TableKeyValueRecord("Ping", MonitorQuerySingleton.GetMonitorHeaderContentFooter<PingData>(format, _pingData));
            if (_traceRouteData != null)
                writer.TableKeyValueRecord("Trace-Route", MonitorQuerySingleton.GetMonitorHeaderContentFooter<TraceRouteData>(format, _traceRouteData));
        }

        /// <summary>
        /// Two paths. Without a specific filter, any non-ignorable error fails the page, and
        /// errorValue is taken from the first stats of the last group of the final trace's last
        /// level. With a filter, the chosen level must be the last level and its own trace must
        /// have an error, and errorValue comes from the level's first group instead.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref UInt16 errorCode, ref String errorValue, ref byte transactionStepIndex, ref String transactionStepName) {
            bool result = false;
            if (alertGroupItem.HasFilterTypeMatchExcludingAny == false)
            {
                result = HasError && (IsErrorIgnorable(alertGroupItem) == false);
                if (result) {
                    errorCode                    = (UInt16) ErrorCode;
                    DnsTraceData    dnsTrace     = _dnsTraceData.GetFinalDnsTrace();
                    DnsTraceDataLevel level      = dnsTrace.LastLevel;
                    if (level != null) {
                        DnsTraceDataLevelGroup group = level.LastGroup;
                        if (group != null) {
                            DnsTraceDataLevelGroupStats stats = group.FirstStats;
                            if (stats != null)
                                errorValue = stats.ServerAddressInput;
                        }
                    }
                }
            } else {
                System.Net.IPAddress addr = null;
                DnsTraceDataLevel level = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out bool isLastLevel);
                DnsTraceDataLevelGroupStats stats;
                DnsTraceData dnsTrace = level?.DnsTrace;
                result = (dnsTrace != null) && isLastLevel && dnsTrace.HasError;
                if (result) {
                    // The enum is converted through Int32 to fit the UInt16 out parameter.
                    errorCode = (UInt16) (Int32) dnsTrace.ErrorCode;
                    if (0 < level.CountGroups) {
                        stats = level.ListGroups[0].FirstStats;
                        if (stats != null)
                            errorValue = stats.ServerAddressInput;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false whenever the result already has an error. Without a specific filter the
        /// base check runs. Otherwise only the DnsTraceAddress subtype is evaluated, comparing each
        /// chosen level's parsed server address and input text.
        /// </summary>
        protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref String errorKey, ref String errorValue, ref byte transactionStepIndex) {
            bool result = false;
            if (HasError) return result;

            if (alertGroupItem.HasFilterTypeMatchExcludingAny == false) {
                result = base.CheckAlertAddress(alertGroupItem, ref errorKey, ref errorValue, ref transactionStepIndex);
            } else {
                if (alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.DnsTraceAddress) {
                    System.Net.IPAddress addr = null;
                    DnsTraceDataLevelGroupStats stats;
                    DnsTraceDataLevel level;
                    if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Any) {
                        level = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out _);
                        if ((level != null) && (0 < level.CountGroups)) {
                            stats = level.ListGroups[0].FirstStats;
                            if (stats != null)
                                result = CheckAlertAddress(alertGroupItem, addr, stats.ServerAddressInput, ref errorKey, ref errorValue);
                        }
                    }
                    else {
                        // With the Any filter, levels 1 up to 255 are tried in order, and the
                        // first level whose address check passes wins; transactionStepIndex is
                        // left at that level.
                        var levelsAll = _dnsTraceData.ListLevelsAll;
                        var countLevels = (Byte) Math.Min(Byte.MaxValue, levelsAll?.Count ?? 0);
                        for (Byte   i = 1; i <= countLevels; i++) {
                            transactionStepIndex = i;
                            level                = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out _, true);
                            if ((level != null) && (0 < level.CountGroups)) {
                                stats = level.ListGroups[0].FirstStats;
                                if (stats != null) {
                                    result = CheckAlertAddress(alertGroupItem, addr, stats.ServerAddressInput, ref errorKey, ref errorValue);
                                    if (result) {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // A hit that must be treated as a page failure is recorded as the trace's
                // AddressMatch error code, and the method then returns false.
                if (result && alertGroupItem.DoTreatAsPageFailure) {
                    result = false;
                    switch ((AvailableAlertSubtype?) alertGroupItem.AlertSubtypeId) {
                        case AvailableAlertSubtype.DnsTraceAddress:
                            _dnsTraceData.ErrorCode = AvailableDnsTraceErrorCode.AddressMatch;
                            break;

                        default:
                            result = true; // Ignored
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false when the result already has an error. A specific filter checks one level,
        /// and Any tries levels in order until one matches. A match that must be treated as a page
        /// failure sets the DnsMatch error code and returns false.
        /// </summary>
        public bool CheckAlertDns(FeederAlertGroupItem alertGroupItem, ref byte transactionStepIndex) {
            bool result = false;
            if (HasError) return result;

            System.Net.IPAddress addr = null;
            DnsTraceDataLevel level;
            if (alertGroupItem.FilterType != AvailableAlertGroupItemFilterType.Any) {
                level = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out _);
                result = CheckAlertDnsLevel(level, alertGroupItem);
            } else {
                var levelsAll = _dnsTraceData.ListLevelsAll;
                var countLevels = (Byte) Math.Min(Byte.MaxValue, levelsAll?.Count ?? 0);
                for (Byte i = 1; i <= countLevels; i++) {
                    transactionStepIndex = i;
                    level = GetLevelByStepFilter(alertGroupItem, ref addr, ref transactionStepIndex, out _, true);
                    result = CheckAlertDnsLevel(level, alertGroupItem);
                    if (result) {
                        break;
                    }
                }
            }
            if (result && alertGroupItem.DoTreatAsPageFailure) {
                result = false;
                _dnsTraceData.ErrorCode = AvailableDnsTraceErrorCode.DnsMatch;
            }
            return result;
        }

        /// <summary>
        /// Only the first group's response of the level is examined. For the name-server subtype,
        /// the standard, root-hint and other record sets are tried in that order until one matches.
        /// Any other subtype selects its records by the subtype itself.
        /// </summary>
        private bool CheckAlertDnsLevel(DnsTraceDataLevel level, FeederAlertGroupItem alertGroupItem) {
            bool result = false;
            if ((level != null) && (0 < level.CountGroups)) {
                DnsTraceDataLevelGroup group = level.ListGroups[0];
                DnsTraceResponseData   response = group.ResponseData;
                if (response != null) {
                    switch (alertGroupItem.AlertSubtypeId) {
                        case (int) AvailableAlertSubtype.DnsTraceDnsNameServer:
                            result = IsMatch(alertGroupItem, response.GetRecords(AvailableAlertSubtype.DnsTraceDnsNameServerStandard));
                            if (result == false) {
                                result = IsMatch(alertGroupItem, response.GetRecords(AvailableAlertSubtype.DnsTraceDnsNameServerRootHint));
                                if (result == false) result = IsMatch(alertGroupItem, response.GetRecords(AvailableAlertSubtype.DnsTraceDnsNameServerOther));
                            }
                            break;

                        default:
                            result = IsMatch(alertGroupItem, response.GetRecords((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId));
                            break;
                    }
                }
            }
            // The inversion also applies when the level or response is missing, so under a
            // not-equals operator a missing level yields true.
            if (alertGroupItem.IsOperatorTypeNotEquals)
                result = !result;
            return result;
        }

        /// <summary>
        /// Returns the level chosen by the alert's filter, using 1-based step indexes with the
        /// count capped at 255. isLastLevel is true only when the chosen index equals that count.
        /// addr receives the parsed server address of the level's first stats; IPAddress.TryParse
        /// sets it to null when the text does not parse.
        /// </summary>
        private DnsTraceDataLevel GetLevelByStepFilter(FeederAlertGroupItem alertGroupItem, ref System.Net.IPAddress addr, ref Byte transactionStepIndex, out bool isLastLevel, bool useTransactionStepIndex = false) {
            var listLevelsAll = _dnsTraceData.ListLevelsAll;
            DnsTraceDataLevel result = null;
            DnsTraceDataLevel level;
            DnsTraceDataLevelGroupStats stats;
            var count = (Byte) Math.Min(Byte.MaxValue, listLevelsAll?.Count ?? 0);
            isLastLevel = false;
            if (alertGroupItem.HasFilterTypeMatch) {
                switch (alertGroupItem.FilterType) {
                    case AvailableAlertGroupItemFilterType.Numeric:
                    case AvailableAlertGroupItemFilterType.Any:
                        // Numeric and Any filters select by index, while other filter types search
                        // the levels with the alert's match rule.
                        level = GetLevelByTransactionStepIndex(alertGroupItem, listLevelsAll, count, ref transactionStepIndex, useTransactionStepIndex);
                        if (level != null) {
                            result = level;
                            isLastLevel = transactionStepIndex == count;
                            if (0 < level.CountGroups) {
                                stats = level.ListGroups[0].FirstStats;
                                if ((stats != null) && (stats.ServerAddress != null))
                                    System.Net.IPAddress.TryParse(stats.ServerAddress, out addr);
                            }
                        }
                        break;

                    default:
                        // Levels are tried in order, and the first whose server input, parsed
                        // address, index and last-level flag pass IsFilterMatch is chosen. Levels
                        // with no groups or no first stats are skipped.
                        for (Byte i = 1; i <= count; i++) {
                            level = listLevelsAll[i - 1];
                            if (0 < level.CountGroups) {
                                stats = level.ListGroups[0].FirstStats;
                                if (stats != null) {
                                    addr = null;
                                    if (stats.ServerAddress != null)
                                        System.Net.IPAddress.TryParse(stats.ServerAddress, out addr);
                                    if (alertGroupItem.IsFilterMatch(stats.ServerAddressInput, addr, i, i == count)) {
                                        transactionStepIndex = i;
                                        result = level;
                                        isLastLevel = transactionStepIndex == count;
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                }
            } else {
                // Without a filter match, the last level is used, so for example a four-level
                // trace gives index 3 of the list with isLastLevel true.
                if (0 < count) {
                    result = listLevelsAll[count - 1];
                    isLastLevel = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the index from the caller when useTransactionStepIndex is set, otherwise from the
        /// alert item. An index outside 1..count returns null but is still written back. With no
        /// index at all, the last level is chosen and the index becomes count. For example, with 4
        /// levels an index of 2 returns listLevelsAll[1], while an index of 0 or 5 returns null.
        /// </summary>
        private DnsTraceDataLevel GetLevelByTransactionStepIndex(FeederAlertGroupItem alertGroupItem, List<DnsTraceDataLevel> listLevelsAll, byte count, ref byte transactionStepIndex, bool useTransactionStepIndex = false) {
            DnsTraceDataLevel result = null;
            if (((alertGroupItem.TransactionStepIndex.HasValue) | useTransactionStepIndex)) {
                if (!useTransactionStepIndex) 
                    transactionStepIndex = alertGroupItem.TransactionStepIndex.GetValueOrDefault();
                if ((0 < transactionStepIndex) && (transactionStepIndex <= count))
                    result = listLevelsAll[transactionStepIndex - 1];
            } else {
                if (0 < count) {
                    transactionStepIndex = count;
                    result = listLevelsAll[transactionStepIndex - 1];
                }
            }
            return result;
        }
    }
}
