/*
 * Holds one NTP probe result for a synthetic monitoring node. It keeps DNS and response times as
 * whole milliseconds and four NTP timings (local clock offset, root delay, round-trip delay, root
 * dispersion) as nullable doubles in seconds. The binary format stores the raw doubles, while the
 * JSON and XML timing sections store integer milliseconds, so a text round trip rounds each timing
 * to the millisecond. Update fills the fields from a test result and Randomize fills them for
 * tests. GetMetricValue, AggregateMeasurement, HandleMacros and the monitor HTML methods read them
 * back, and the serialization, Clear and Randomize overrides run the base class first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Equality here depends on how the objects were loaded, because binary keeps full precision
    /// and JSON or XML keep only whole milliseconds; see Equals(SyntheticNodeNtpRawData).
    /// </summary>
    public class SyntheticNodeNtpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeNtpRawData>
    {
        /// <summary>
        /// NTP-specific format version, separate from the inherited Version; it is written as a
        /// byte right after the base fields and is also what JsonVersion reports.
        /// </summary>
        public const byte CurrentVersionValueNtp = 1;

        public const string ClassName = "SyntheticNodeNtpRawData";

        /// <summary>
        /// Each randomize key is prefixed with ClassName so that entries for this class stay
        /// distinct in a dictionary shared with the base class and other raw data types.
        /// </summary>
        public const string RandomizeVersionNtpKey = ClassName + ".Version";

        public const string RandomizeDnsTimeMSecKey = ClassName + ".DnsTimeMSec";

        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";

        public const string RandomizeLocalClockOffsetSecKey = ClassName + ".LocalClockOffsetSec";

        public const string RandomizeResponseTimeMSecKey = ClassName + ".ResponseTimeMSec";

        public const string RandomizeRootDelaySecKey = ClassName + ".RootDelaySec";

        public const string RandomizeRootDispersionKey = ClassName + ".RootDispersion";

        public const string RandomizeRoundTripDelaySecKey = ClassName + ".RoundTripDelaySec";

        /// <summary>
        /// Default randomization settings, one per key above; Randomize hands each one to
        /// RandomizeUtility together with the caller's dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionNtp = new RandomizeParameter(RandomizeVersionNtpKey, CurrentVersionValueNtp);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(RandomizeDnsTimeMSecKey, 0, 3000);

        /// <summary>
        /// The value drawn from this parameter is narrowed to a byte and cast to
        /// AvailableNtpErrorCode in Randomize, where it decides whether the NTP timings get filled.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, (long)AvailableNtpErrorCode.Ntp_SocketExceptionError, (long)AvailableNtpErrorCode.Ntp_SocketFailedError, (long)AvailableNtpErrorCode.Ntp_GenericBugError, (long)AvailableNtpErrorCode.Ntp_Success);

        private static readonly RandomizeParameter RandomizeLocalClockOffsetSec = new RandomizeParameter(RandomizeLocalClockOffsetSecKey, -1, 5);

        private static readonly RandomizeParameter RandomizeResponseTimeMSec = new RandomizeParameter(RandomizeResponseTimeMSecKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeRootDelaySec = new RandomizeParameter(RandomizeRootDelaySecKey, 1, 5);

        private static readonly RandomizeParameter RandomizeRootDispersion = new RandomizeParameter(RandomizeRootDispersionKey, 0, 10);

        private static readonly RandomizeParameter RandomizeRoundTripDelaySec = new RandomizeParameter(RandomizeRoundTripDelaySecKey, 1, 5);

        /// <summary>
        /// Names of the entries inside the timings section, used by both the JSON and the XML code;
        /// their values are integer milliseconds even though the fields hold seconds.
        /// </summary>
        internal const string JsonSubKeyLocalClockOffsetMSec = "LocalClockOffset";

        internal const string JsonSubKeyRootDelayMSec = "RootDelay";

        internal const string JsonSubKeyRootDispersionMSec = "RootDispersion";

        internal const string JsonSubKeyRoundTripDelayMSec = "RoundTripDelay";

        /// <summary>
        /// Starts at the current version; ReadNoEndOfRecord and Randomize replace it through the
        /// VersionNtp setter.
        /// </summary>
        private byte _versionNtp = CurrentVersionValueNtp;

        /// <summary>
        /// The four NTP values are held in seconds; _rootDispersion has no unit suffix but is
        /// converted from milliseconds the same way as the others when read from JSON or XML.
        /// </summary>
        private double? _localClockOffsetSec;

        private double? _rootDelaySec;

        private double? _rootDispersion;

        private double? _roundTripDelaySec;

        /// <summary>
        /// DNS and response times are whole milliseconds already and are stored and written without
        /// conversion.
        /// </summary>
        private int? _dnsTimeMSec;

        private int? _responseTimeMSec;

        public byte VersionNtp
        {
            get
            {
                return _versionNtp;
            }
            // Private, so the version is only set from the binary stream or from Randomize, and
            // both pass through the validation below.
            private set
            {
                _versionNtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueNtp);
            }
        }

        public int? DnsTimeMSec
        {
            get
            {
                return _dnsTimeMSec;
            }
            set
            {
                _dnsTimeMSec = value;
            }
        }

        /// <summary>
        /// Rounds seconds to the nearest millisecond with Convert.ToInt32, which sends midpoints to
        /// the even neighbour and throws OverflowException past int range. Unlike the other three
        /// it keeps the sign: -0.0034 s gives -3.4 and then -3 ms.
        /// </summary>
        public int? LocalClockOffsetMSec
        {
            get
            {
                return _localClockOffsetSec != null ? (int?)Convert.ToInt32(_localClockOffsetSec.Value * 1000d) : null;
            }
        }

        public double? LocalClockOffsetSec
        {
            get
            {
                return _localClockOffsetSec;
            }
            set
            {
                _localClockOffsetSec = value;
            }
        }

        public int? ResponseTimeMSec
        {
            get
            {
                return _responseTimeMSec;
            }
            set
            {
                _responseTimeMSec = value;
            }
        }

        /// <summary>
        /// Negative values are clamped to 0 before scaling, so -0.2 s reports 0 ms while 1.2346 s
        /// reports 1234.6 and then 1235 ms.
        /// </summary>
        public int? RootDelayMSec
        {
            get
            {
                return _rootDelaySec != null ? (int?)Convert.ToInt32(Math.Max(0, _rootDelaySec.Value) * 1000d) : null;
            }
        }

        public double? RootDelaySec
        {
            get
            {
                return _rootDelaySec;
            }
            set
            {
                _rootDelaySec = value;
            }
        }

        /// <summary>
        /// Same clamping and rounding as RootDelayMSec, treating the stored value as seconds.
        /// </summary>
        public int? RootDispersionMSec
        {
            get
            {
                return _rootDispersion != null ? (int?)Convert.ToInt32(Math.Max(0, _rootDispersion.Value) * 1000d) : null;
            }
        }

        public double? RootDispersion
        {
            get
            {
                return _rootDispersion;
            }
            set
            {
                _rootDispersion = value;
            }
        }

        /// <summary>
        /// Same clamping and rounding as RootDelayMSec.
        /// </summary>
        public int? RoundTripDelayMSec
        {
            get
            {
                return _roundTripDelaySec != null ? (int?)Convert.ToInt32(Math.Max(0, _roundTripDelaySec.Value) * 1000d) : null;
            }
        }

        public double? RoundTripDelaySec
        {
            get
            {
                return _roundTripDelaySec;
            }
            set
            {
                _roundTripDelaySec = value;
            }
        }

        /// <summary>
        /// Returns the class constant rather than the stored _versionNtp, so an object read from an
        /// older binary record still reports the current version for JSON.
        /// </summary>
        public override byte JsonVersion
        {
            get
            {
                return CurrentVersionValueNtp;
            }
        }

        /// <summary>
        /// A new list is built on every call, with the seven NTP metrics first and the inherited
        /// ones after them. GetMetricValue and AggregateMeasurement handle exactly these seven and
        /// pass every other metric to the base.
        /// </summary>
        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                List<AvailablePartitionTestReportMetricType> list = new List<AvailablePartitionTestReportMetricType>();
                list.Add(AvailablePartitionTestReportMetricType.Dns);
                list.Add(AvailablePartitionTestReportMetricType.LocalClockOffsetPositive);
                list.Add(AvailablePartitionTestReportMetricType.LocalClockOffsetNegative);
                list.Add(AvailablePartitionTestReportMetricType.Response);
                list.Add(AvailablePartitionTestReportMetricType.RoundTripDelay);
                list.Add(AvailablePartitionTestReportMetricType.RootDelay);
                list.Add(AvailablePartitionTestReportMetricType.RootDispersion);
                list.AddRange(base.RegisteredMetrics);
                return list;
            }
        }

        public SyntheticNodeNtpRawData()
            : base()
        {
        }

        /// <summary>
        /// The fields copied here are nullable value types or a byte, so the copy shares nothing
        /// with copyFrom through them afterwards.
        /// </summary>
        public SyntheticNodeNtpRawData(SyntheticNodeNtpRawData copyFrom)
            : base(copyFrom)
        {
            _versionNtp = copyFrom._versionNtp;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _localClockOffsetSec = copyFrom._localClockOffsetSec;
            _responseTimeMSec = copyFrom._responseTimeMSec;
            _rootDelaySec = copyFrom._rootDelaySec;
            _rootDispersion = copyFrom._rootDispersion;
            _roundTripDelaySec = copyFrom._roundTripDelaySec;
        }

        /// <summary>
        /// Builds randomize settings for one NTP version. The base class parameters are first
        /// derived with a fixed version argument of 4, then RandomizeUtility applies the requested
        /// version under RandomizeVersionNtpKey to that result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> versionParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueNtp, RandomizeVersionNtpKey);
        }

        /// <summary>
        /// Used by the JSON and XML readers; dividing by 1000d keeps the fraction, so 1235 becomes
        /// 1.235 rather than 1.
        /// </summary>
        private static double FromMillisecondsToSeconds(int value)
        {
            return value / 1000d;
        }

        /// <summary>
        /// Goes through the copy constructor, so the new object starts with the same NTP values and
        /// version byte.
        /// </summary>
        public override object Clone()
        {
            return new SyntheticNodeNtpRawData(this);
        }

        /// <summary>
        /// Returns a new, empty instance; virtual so a derived type can supply its own type
        /// instead.
        /// </summary>
        protected virtual SyntheticNodeNtpRawData CreateNextStepRawData()
        {
            return new SyntheticNodeNtpRawData();
        }

        /// <summary>
        /// Binary layout after the base fields: the version byte, then DNS, response, local clock
        /// offset, root delay, round-trip delay and root dispersion, each written as a nullable.
        /// This order differs from the property order and must match ReadNoEndOfRecord exactly, or
        /// every field after the first mismatch is read from the wrong bytes.
        /// </summary>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The field is passed by ref, so the helper may change the stored version before it is
            // written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionNtp, CurrentVersionValueNtp));
            BinaryFileUtility.WriteNullable(writer, _dnsTimeMSec);
            BinaryFileUtility.WriteNullable(writer, _responseTimeMSec);
            // The doubles are written unrounded, which is why Equals can compare binary-loaded
            // objects on their exact second values.
            BinaryFileUtility.WriteNullable(writer, _localClockOffsetSec);
            BinaryFileUtility.WriteNullable(writer, _rootDelaySec);
            BinaryFileUtility.WriteNullable(writer, _roundTripDelaySec);
            BinaryFileUtility.WriteNullable(writer, _rootDispersion);
        }

        /// <summary>
        /// This mirrors WriteNoEndOfRecord field for field. The version byte is checked through
        /// the VersionNtp setter.
        /// </summary>
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            // Base fields come first because the writer put them first in the stream.
            base.ReadNoEndOfRecord(reader);
            VersionNtp = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _dnsTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _responseTimeMSec);
            BinaryFileUtility.ReadNullable(reader, out _localClockOffsetSec);
            BinaryFileUtility.ReadNullable(reader, out _rootDelaySec);
            BinaryFileUtility.ReadNullable(reader, out _roundTripDelaySec);
            BinaryFileUtility.ReadNullable(reader, out _rootDispersion);
        }

        /// <summary>
        /// Writes integer millisecond values into the shared timings section, and a null field gets
        /// no entry at all. The response time is stored under the key Load.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            if (_dnsTimeMSec.HasValue) timings["Dns"] = new JsonObject((long)_dnsTimeMSec.Value);
            if (_responseTimeMSec.HasValue) timings["Load"] = new JsonObject((long)_responseTimeMSec.Value);
            // The millisecond properties round here, so 0.0004 s becomes 0 and is still written,
            // because only null values are skipped.
            if (LocalClockOffsetMSec.HasValue) timings[JsonSubKeyLocalClockOffsetMSec] = new JsonObject((long)LocalClockOffsetMSec.Value);
            if (RoundTripDelayMSec.HasValue) timings[JsonSubKeyRoundTripDelayMSec] = new JsonObject((long)RoundTripDelayMSec.Value);
            if (RootDelayMSec.HasValue) timings[JsonSubKeyRootDelayMSec] = new JsonObject((long)RootDelayMSec.Value);
            if (RootDispersionMSec.HasValue) timings[JsonSubKeyRootDispersionMSec] = new JsonObject((long)RootDispersionMSec.Value);
        }

        /// <summary>
        /// Only integer entries are taken; a missing key or a non-integer value leaves the field as
        /// it was, so reading into a populated object keeps its earlier values for those fields.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            JsonObject objectValue;
            IDictionary<string, JsonObject> timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            if (timings != null)
            {
                if (timings.TryGetValue("Dns", out objectValue) && objectValue.IsInteger) _dnsTimeMSec = MathUtility.ValidateInt(objectValue.IntegerObject);
                if (timings.TryGetValue("Load", out objectValue) && objectValue.IsInteger) _responseTimeMSec = MathUtility.ValidateInt(objectValue.IntegerObject);
                // Millisecond integers go back to seconds, so a written 1235 reads as 1.235 and
                // any sub-millisecond part of the original value is gone.
                if (timings.TryGetValue(JsonSubKeyLocalClockOffsetMSec, out objectValue) && objectValue.IsInteger) _localClockOffsetSec = FromMillisecondsToSeconds(MathUtility.ValidateInt(objectValue.IntegerObject));
                if (timings.TryGetValue(JsonSubKeyRoundTripDelayMSec, out objectValue) && objectValue.IsInteger) _roundTripDelaySec = FromMillisecondsToSeconds(MathUtility.ValidateInt(objectValue.IntegerObject));
                if (timings.TryGetValue(JsonSubKeyRootDelayMSec, out objectValue) && objectValue.IsInteger) _rootDelaySec = FromMillisecondsToSeconds(MathUtility.ValidateInt(objectValue.IntegerObject));
                if (timings.TryGetValue(JsonSubKeyRootDispersionMSec, out objectValue) && objectValue.IsInteger) _rootDispersion = FromMillisecondsToSeconds(MathUtility.ValidateInt(objectValue.IntegerObject));
            }
        }

        /// <summary>
        /// Uses the same node names and the same rounding and clamping as the JSON writer, so both
        /// text forms carry identical values.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            XmlNode timings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (_dnsTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, "Dns", _dnsTimeMSec.Value);
            if (_responseTimeMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, "Load", _responseTimeMSec.Value);
            if (LocalClockOffsetMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyLocalClockOffsetMSec, LocalClockOffsetMSec.Value);
            if (RoundTripDelayMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyRoundTripDelayMSec, RoundTripDelayMSec.Value);
            if (RootDelayMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyRootDelayMSec, RootDelayMSec.Value);
            if (RootDispersionMSec.HasValue) XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyRootDispersionMSec, RootDispersionMSec.Value);
        }

        /// <summary>
        /// Same field mapping as the JSON reader; an absent timings node or child node leaves the
        /// matching field as it was.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            base.Read(parent);
            XmlNode node;
            XmlNode timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (timings != null)
            {
                node = XmlUtility.GetXmlNodeForReading(timings, "Dns");
                if (node != null) _dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, "Load");
                if (node != null) _responseTimeMSec = XmlUtility.GetXmlNodeInt(node);
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyLocalClockOffsetMSec);
                if (node != null) _localClockOffsetSec = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyRoundTripDelayMSec);
                if (node != null) _roundTripDelaySec = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyRootDelayMSec);
                if (node != null) _rootDelaySec = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
                node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyRootDispersionMSec);
                if (node != null) _rootDispersion = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
            }
        }

        /// <summary>
        /// Returns false when other is null or is not an NTP record, and otherwise defers to the
        /// typed overload.
        /// </summary>
        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            SyntheticNodeNtpRawData observed = other as SyntheticNodeNtpRawData;
            return observed != null && Equals(observed);
        }

        /// <summary>
        /// If either side came from binary, the version bytes and the raw second values must match
        /// exactly. Otherwise the version is ignored, since JSON and XML do not carry it, and the
        /// four NTP values are compared as rounded milliseconds. For example, 1.2346 s and 1.235 s
        /// are then equal, both being 1235 ms. DNS and response times are always compared directly.
        /// </summary>
        public bool Equals(SyntheticNodeNtpRawData other)
        {
            bool isReadFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            return base.Equals(other) && (!isReadFromBinary || _versionNtp.Equals(other._versionNtp)) && ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec) && ObjectUtility.Equals(_responseTimeMSec, other._responseTimeMSec) &&
                (isReadFromBinary ? ObjectUtility.Equals(_localClockOffsetSec, other._localClockOffsetSec) && ObjectUtility.Equals(_rootDelaySec, other._rootDelaySec) && ObjectUtility.Equals(_roundTripDelaySec, other._roundTripDelaySec) && ObjectUtility.Equals(_rootDispersion, other._rootDispersion) :
                ObjectUtility.Equals(LocalClockOffsetMSec, other.LocalClockOffsetMSec) && ObjectUtility.Equals(RootDelayMSec, other.RootDelayMSec) && ObjectUtility.Equals(RoundTripDelayMSec, other.RoundTripDelayMSec) && ObjectUtility.Equals(RootDispersionMSec, other.RootDispersionMSec));
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The version is drawn first and goes through the validating setter. The error code is
            // drawn as a ushort and narrowed to a byte before the enum cast.
            VersionNtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionNtp);
            AvailableNtpErrorCode error = (AvailableNtpErrorCode)(byte)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            // ErrorCode is set only when the inherited Version is above 1, but the drawn error
            // still decides below which timings are filled.
            if (Version > 1) ErrorCode = (int)error;
            // DNS time is drawn for every error code, so even a DNS error outcome gets a DNS time.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            // When the drawn code counts as a DNS error, the response and NTP timings are not
            // assigned here and keep whatever values they had.
            if (!NtpData.IsErrorDns((int)error))
            {
                _responseTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeResponseTimeMSec);
                _localClockOffsetSec = RandomizeUtility.RandomDouble(parameters, RandomizeLocalClockOffsetSec);
                _rootDelaySec = RandomizeUtility.RandomDouble(parameters, RandomizeRootDelaySec);
                _roundTripDelaySec = RandomizeUtility.RandomDouble(parameters, RandomizeRoundTripDelaySec);
                _rootDispersion = RandomizeUtility.RandomDouble(parameters, RandomizeRootDispersion);
            }
        }

        public override void Clear()
        {
            // Resets every measured value to null but leaves _versionNtp unchanged.
            base.Clear();
            _dnsTimeMSec = null;
            _localClockOffsetSec = null;
            _responseTimeMSec = null;
            _rootDelaySec = null;
            _rootDispersion = null;
            _roundTripDelaySec = null;
        }

        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            SyntheticNodeNtpTestResultsData syntheticNodeNtpTestResultsData = data as SyntheticNodeNtpTestResultsData;
            // Data of any other type returns before the base update runs, so such a call changes
            // nothing.
            if (syntheticNodeNtpTestResultsData == null) return;
            base.Update(data, useTransactionValue);
            NtpData ntpData = syntheticNodeNtpTestResultsData.Ntp;
            // DNS and response times use the normalized values from NtpData, while the NTP timings
            // are copied in seconds as they are.
            _dnsTimeMSec = ntpData.DnsTimeMSecNormalized;
            _responseTimeMSec = ntpData.ResponseTimeMSecNormalized;
            _localClockOffsetSec = ntpData.LocalClockOffsetSec;
            _rootDelaySec = ntpData.RootDelaySec;
            _rootDispersion = ntpData.RootDispersion;
            _roundTripDelaySec = ntpData.RoundTripDelaySec;
        }

        /// <summary>
        /// Returns milliseconds for every NTP metric. The local clock offset is split by sign: 0 or
        /// more feeds LocalClockOffsetPositive, and a negative offset feeds
        /// LocalClockOffsetNegative with the sign flipped, so -0.0034 s yields 3 there and null for
        /// the positive metric.
        /// </summary>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? value = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Dns:
                    value = _dnsTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.LocalClockOffsetPositive:
                    if (_localClockOffsetSec.HasValue && _localClockOffsetSec.Value >= 0) value = LocalClockOffsetMSec;
                    break;
                case AvailablePartitionTestReportMetricType.LocalClockOffsetNegative:
                    // The sign test uses the raw seconds, so -0.0004 s still lands here and
                    // reports 0 after rounding.
                    if (_localClockOffsetSec.HasValue && _localClockOffsetSec.Value < 0) value = -LocalClockOffsetMSec;
                    break;
                case AvailablePartitionTestReportMetricType.Response:
                    value = _responseTimeMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RoundTripDelay:
                    value = RoundTripDelayMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RootDelay:
                    value = RootDelayMSec;
                    break;
                case AvailablePartitionTestReportMetricType.RootDispersion:
                    value = RootDispersionMSec;
                    break;
                default:
                    value = base.GetMetricValue(metricType, helperData);
                    break;
            }
            return value;
        }

        /// <summary>
        /// Uses the same metric mapping, rounding and sign split as GetMetricValue, so the two must
        /// change together; a null value is handed to the inherited AggregateMeasurement helper,
        /// whose result becomes the return value.
        /// </summary>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool hasAggregation = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.Dns:
                    hasAggregation = AggregateMeasurement(measurement, _dnsTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.LocalClockOffsetPositive:
                    if (_localClockOffsetSec.HasValue && _localClockOffsetSec.Value >= 0) hasAggregation = AggregateMeasurement(measurement, LocalClockOffsetMSec);
                    break;
                case AvailablePartitionTestReportMetricType.LocalClockOffsetNegative:
                    if (_localClockOffsetSec.HasValue && _localClockOffsetSec.Value < 0) hasAggregation = AggregateMeasurement(measurement, -LocalClockOffsetMSec);
                    break;
                case AvailablePartitionTestReportMetricType.Response:
                    hasAggregation = AggregateMeasurement(measurement, _responseTimeMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RoundTripDelay:
                    hasAggregation = AggregateMeasurement(measurement, RoundTripDelayMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RootDelay:
                    hasAggregation = AggregateMeasurement(measurement, RootDelayMSec);
                    break;
                case AvailablePartitionTestReportMetricType.RootDispersion:
                    hasAggregation = AggregateMeasurement(measurement, RootDispersionMSec);
                    break;
                default:
                    hasAggregation = base.AggregateMeasurement(measurement, metricType, helperData);
                    break;
            }
            return hasAggregation;
        }

        /// <summary>
        /// The keyword is lowered before matching, and the lowered form is also what reaches the
        /// base handler. A missing value yields an empty string rather than null, so a known
        /// keyword without data still returns true; the method returns false only when the base
        /// handler leaves result null.
        /// </summary>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "timingdns":
                    result = _dnsTimeMSec.HasValue ? ((int)_dnsTimeMSec).ToString() : string.Empty;
                    break;
                case "timingload":
                    result = _responseTimeMSec.HasValue ? ((int)_responseTimeMSec).ToString() : string.Empty;
                    break;
                case "timinglocalclockoffset":
                    // The null test is on the raw seconds field while the printed value is the
                    // rounded, signed millisecond property, so 1.2346 s prints 1235.
                    result = _localClockOffsetSec.HasValue ? ((int)LocalClockOffsetMSec).ToString() : string.Empty;
                    break;
                case "timingrootdelay":
                    // Root delay, root dispersion and round-trip delay print their clamped
                    // millisecond values, so a negative stored value prints 0.
                    result = _rootDelaySec.HasValue ? ((int)RootDelayMSec).ToString() : string.Empty;
                    break;
                case "timingrootdispersion":
                    result = _rootDispersion.HasValue ? ((int)RootDispersionMSec).ToString() : string.Empty;
                    break;
                case "timingroundtripdelay":
                    result = _roundTripDelaySec.HasValue ? ((int)RoundTripDelayMSec).ToString() : string.Empty;
                    break;
                default:
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }
            return result != null;
        }

        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));
            // Six header cells follow the base headers, and their order must match the cells
            // written in GetMonitorContentAdditional.
            writer.Th("DNS<br/>Time").Th("Response<br/>Time").Th("Local-Clock-Offset").Th("Root-Delay").Th("Round-Trip-Delay").Th("RoootDispersion");
            return writer.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format));
            // Millisecond fields use n0, so 1234 shows as 1,234, and second fields use f3, so 0.25
            // shows as 0.250. The invariant culture keeps the separators fixed, and a null value
            // becomes &nbsp; so the row keeps one cell per header. Unlike the JSON and XML forms,
            // this view shows the NTP values in seconds, unrounded and unclamped.
            writer.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_responseTimeMSec.HasValue ? _responseTimeMSec.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_localClockOffsetSec.HasValue ? _localClockOffsetSec.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_rootDelaySec.HasValue ? _rootDelaySec.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_roundTripDelaySec.HasValue ? _roundTripDelaySec.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;", "right").
                Td(_rootDispersion.HasValue ? _rootDispersion.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;", "right");
            return writer.ToString();
        }
    }
}
