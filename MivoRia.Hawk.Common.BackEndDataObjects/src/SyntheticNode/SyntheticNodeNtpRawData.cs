using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using MivoRia.Common.Core;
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
    /// Record for one time-server check. Offsets and delays are held in seconds as doubles, but
    /// JSON, XML, macros and report metrics use whole milliseconds derived from them.
    /// </summary>
    public class SyntheticNodeNtpRawData : BaseSyntheticNodeCustomRawData, IEquatable<SyntheticNodeNtpRawData>
    {
        /// <summary>
        /// Written as the version byte after the base record in binary output. Also returned as
        /// JsonVersion.
        /// </summary>
        public const byte CurrentVersionValueNtp = 1;

        public const string ClassName = "SyntheticNodeNtpRawData";

        public const string RandomizeVersionNtpKey = "SyntheticNodeNtpRawData.Version";
        public const string RandomizeDnsTimeMSecKey = "SyntheticNodeNtpRawData.DnsTimeMSec";
        public const string RandomizeErrorCodeKey = "SyntheticNodeNtpRawData.ErrorCode";
        public const string RandomizeLocalClockOffsetSecKey = "SyntheticNodeNtpRawData.LocalClockOffsetSec";
        public const string RandomizeResponseTimeMSecKey = "SyntheticNodeNtpRawData.ResponseTimeMSec";
        public const string RandomizeRootDelaySecKey = "SyntheticNodeNtpRawData.RootDelaySec";
        public const string RandomizeRootDispersionKey = "SyntheticNodeNtpRawData.RootDispersion";
        public const string RandomizeRoundTripDelaySecKey = "SyntheticNodeNtpRawData.RoundTripDelaySec";

        #region Construction

        private static readonly RandomizeParameter RandomizeVersionNtp =
            new RandomizeParameter(RandomizeVersionNtpKey, new[] { 1L });

        private static readonly RandomizeParameter RandomizeDnsTimeMSec =
            new RandomizeParameter(RandomizeDnsTimeMSecKey, 0L, 3000L);

        /// <summary>
        /// Five of the nine entries are zero, so an evenly picked entry means success five times in
        /// nine. The rest are the error codes Randomize can produce.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey,
            new[]
            {
                // Success
                0L, 0L, 0L, 0L, 0L,
                // Errors
                (long)AvailableNtpErrorCode.DNSFailure, (long)AvailableNtpErrorCode.DNSTimeout,
                (long)AvailableNtpErrorCode.SocketError,
                (long)AvailableNtpErrorCode.General,
            });

        /// <summary>
        /// This is the only randomized figure whose range goes below zero. It lets Randomize
        /// produce offsets for both the local and the node clock-offset metrics.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLocalClockOffsetSec =
            new RandomizeParameter(RandomizeLocalClockOffsetSecKey, -1L, 5L);

        private static readonly RandomizeParameter RandomizeResponseTimeMSec =
            new RandomizeParameter(RandomizeResponseTimeMSecKey, 1L, 1000L);

        private static readonly RandomizeParameter RandomizeRootDelaySec =
            new RandomizeParameter(RandomizeRootDelaySecKey, 1L, 5L);

        private static readonly RandomizeParameter RandomizeRootDispersion =
            new RandomizeParameter(RandomizeRootDispersionKey, 0L, 10L);

        private static readonly RandomizeParameter RandomizeRoundTripDelaySec =
            new RandomizeParameter(RandomizeRoundTripDelaySecKey, 1L, 5L);

        private byte _versionNtp = CurrentVersionValueNtp;

        private double? _localClockOffsetSec;
        private double? _rootDelaySec;
        private double? _rootDispersion;
        private double? _roundTripDelaySec;
        private int? _dnsTimeMSec;
        private int? _responseTimeMSec;

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public byte VersionNtp
        {
            get => _versionNtp;
            // Reading accepts only a version that BaseVersionedData allows for
            // CurrentVersionValueNtp. Randomize assigns through this setter, so a randomized
            // version is checked the same way.
            private set => _versionNtp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueNtp);
        }

        /// <summary>
        /// DNS query response time.
        /// </summary>
        public int? DnsTimeMSec
        {
            get => _dnsTimeMSec;
            set => _dnsTimeMSec = value;
        }

        /// <summary>
        /// The difference between the NTP client and the NTP server clock in milliseconds (the client clock is usually based on the
        /// local computers clock).
        /// A positive value means that the client clock is in the future relative to the NTP server clock; a negative
        /// value means the client clock is in the past relative to the NTP server clock.
        /// </summary>
        public int? LocalClockOffsetMSec
        {
            get
            {
                if (!_localClockOffsetSec.HasValue)
                {
                    return null;
                }

                // The sign is kept, unlike the delay properties below. Convert.ToInt32 rounds to
                // the nearest integer, and an exact half goes to the even neighbour, so a product
                // of exactly 12.5 gives 12. A product beyond the Int32 range throws
                // OverflowException.
                return Convert.ToInt32(_localClockOffsetSec.Value * 1000);
            }
        }

        /// <summary>
        /// The difference between the NTP client and the NTP server clock in seconds (the client clock is usually based on the
        /// local computers clock).
        /// A positive value means that the client clock is in the future relative to the NTP server clock; a negative
        /// value means the client clock is in the past relative to the NTP server clock.
        /// </summary>
        /// <remarks>It's a property to overcome XmlSerializer issue with no-namespace classes in WebService interface.</remarks>
        public double? LocalClockOffsetSec { get => _localClockOffsetSec; set => _localClockOffsetSec = value; }

        /// <summary>
        /// Response time (how long the server took to send response).
        /// </summary>
        public int? ResponseTimeMSec { get => _responseTimeMSec; set => _responseTimeMSec = value; }

        /// <summary>
        /// Total roundtrip delay to the primary reference source, in milliseconds.
        /// </summary>
        public int? RootDelayMSec
        {
            get
            {
                if (!_rootDelaySec.HasValue)
                {
                    return null;
                }

                // Negative values are clamped to 0 before scaling. For example, -0.2 s gives 0 and
                // 0.25 s gives 250. The same rounding and overflow rules as LocalClockOffsetMSec
                // apply.
                return Convert.ToInt32((Math.Max(0, _rootDelaySec.Value)) * 1000);
            }
        }

        /// <summary>
        /// Total roundtrip delay to the primary reference source, in seconds.
        /// </summary>
        /// <remarks>It's a property to overcome XmlSerializer issue with no-namespace classes in WebService interface.</remarks>
        public double? RootDelaySec { get => _rootDelaySec; set => _rootDelaySec = value; }

        /// <summary>
        /// Total dispersion to the primary reference source, in milliseconds
        /// </summary>
        public int? RootDispersionMSec
        {
            get
            {
                if (!_rootDispersion.HasValue)
                {
                    return null;
                }

                // Clamped and rounded like RootDelayMSec. The backing field is in seconds even
                // though its name has no unit.
                return Convert.ToInt32((Math.Max(0, _rootDispersion.Value)) * 1000);
            }
        }

        /// <summary>
        /// Total dispersion to the primary reference source, in seconds
        /// </summary>
        /// <remarks>It's a property to overcome XmlSerializer issue with no-namespace classes in WebService interface.</remarks>
        public double? RootDispersion { get => _rootDispersion; set => _rootDispersion = value; }

        /// <summary>
        /// Total roundtrip delay to the primary reference source, accounting for the dispersion on the path, in milliseconds.
        /// </summary>
        public int? RoundTripDelayMSec
        {
            get
            {
                if (!_roundTripDelaySec.HasValue)
                {
                    return null;
                }

                // Clamped and rounded like RootDelayMSec. Negative seconds therefore become 0 ms
                // wherever this form is used.
                return Convert.ToInt32((Math.Max(0, _roundTripDelaySec.Value)) * 1000);
            }
        }

        /// <summary>
        /// Total roundtrip delay to the primary reference source, accounting for the dispersion on the path, in seconds.
        /// </summary>
        /// <remarks>It's a property to overcome XmlSerializer issue with no-namespace classes in WebService interface.</remarks>
        public double? RoundTripDelaySec { get => _roundTripDelaySec; set => _roundTripDelaySec = value; }
        #endregion

        #region BaseSyntheticNodeCustomRawData Overrides

        public override byte JsonVersion
        {
            get { return CurrentVersionValueNtp; }
        }

        public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // These NTP metrics come first, followed by those the base class registers. A new
                // list is built on every get, so callers may change it freely.
                var metrics = new List<AvailablePartitionTestReportMetricType>
                              {
                                  AvailablePartitionTestReportMetricType.DnsTime,
                                  AvailablePartitionTestReportMetricType.NtpLocalClockOffset,
                                  AvailablePartitionTestReportMetricType.NtpNodeClockOffset,
                                  AvailablePartitionTestReportMetricType.ResponseTime,
                                  AvailablePartitionTestReportMetricType.NtpRoundTripDelay,
                                  AvailablePartitionTestReportMetricType.NtpRootDelay,
                                  AvailablePartitionTestReportMetricType.NtpRootDispersion
                              };

                metrics.AddRange(base.RegisteredMetrics);
                return metrics;
            }
        }

        #endregion

        public SyntheticNodeNtpRawData()
        {
        }

         /// <summary>
        /// Creates a clone of the provided object.
        /// </summary>
        /// <param name="copyFrom">Object to clone</param>
        public SyntheticNodeNtpRawData([NotNull]SyntheticNodeNtpRawData copyFrom)
            : base(copyFrom)
        {
            // These assignments copy every field. Any new field must be added here, and to Equals,
            // Clear and both binary methods, or copies and comparisons will miss it.
            _versionNtp = copyFrom._versionNtp;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _localClockOffsetSec = copyFrom._localClockOffsetSec;
            _responseTimeMSec = copyFrom._responseTimeMSec;
            _rootDelaySec = copyFrom._rootDelaySec;
            _rootDispersion = copyFrom._rootDispersion;
            _roundTripDelaySec = copyFrom._roundTripDelaySec;
        }

        /// <summary>
        /// Given the version value and the parameters usually used in Randomize(), give the set of parameters for this version
        /// </summary>
        /// <param name="version">Version requested (must be between 1 and 1)</param>
        /// <param name="parameters">Input set of parameters</param>
        /// <returns>Set of dictionary key-value pairs with parameters to call Randomize()</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            // Base parameters are always requested for version 4, whatever NTP version is asked
            // for. Only the NTP version key is then chosen by the requested version.
            var versionParameters = BaseSyntheticNodeCustomRawData.GetVersionParameters(4, parameters);
            return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueNtp,
                RandomizeVersionNtpKey);
        }

        public override object Clone()
        {
            return new SyntheticNodeNtpRawData(this);
        }

        protected virtual SyntheticNodeNtpRawData CreateNextStepRawData()
        {
            // Derived types override this to create their own type.
            return new SyntheticNodeNtpRawData();
        }

        #region Data Read / Write

        public override void WriteNoEndOfRecord([NotNull] BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // The field order here must match ReadNoEndOfRecord exactly. Binary has no keys, so
            // reordering or inserting a field breaks existing data. The base record comes first
            // and then the version byte, which may be adjusted through the ref before it is
            // written.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionNtp, CurrentVersionValueNtp));
            writer.WriteNullable(_dnsTimeMSec);
            writer.WriteNullable(_responseTimeMSec);
            writer.WriteNullable(_localClockOffsetSec);
            writer.WriteNullable(_rootDelaySec);
            writer.WriteNullable(_roundTripDelaySec);
            writer.WriteNullable(_rootDispersion);
        }

        public override void ReadNoEndOfRecord([NotNull] BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            // The byte goes through the check in the VersionNtp setter.
            VersionNtp = reader.ReadByte();
            reader.ReadNullable(out _dnsTimeMSec);
            reader.ReadNullable(out _responseTimeMSec);
            // Seconds are stored as full doubles here. Only binary keeps sub-millisecond precision
            // and negative delays, and Equals depends on that.
            reader.ReadNullable(out _localClockOffsetSec);
            reader.ReadNullable(out _rootDelaySec);
            reader.ReadNullable(out _roundTripDelaySec);
            reader.ReadNullable(out _rootDispersion);
        }

        /// <summary>
        /// Writes the raw data values into the JSON dictionary.
        /// </summary>
        /// <param name="dictionary">The JSON dictionary</param>
        public override void Write([NotNull] IDictionary<string, JsonObject> dictionary)
        {
            base.Write(dictionary);
            // Timings are written as whole milliseconds through the rounding and clamping
            // properties. Reading back divides by 1000, so 0.0123456 s returns as 0.012 s, and a
            // negative delay returns as 0.
            var timings = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyTimings);
            // A missing value writes no key at all, so Read leaves the matching field unchanged.
            if (_dnsTimeMSec.HasValue)
            {
                timings["Dns"] = new JsonObject(_dnsTimeMSec.Value);
            }

            if (_responseTimeMSec.HasValue)
            {
                timings["Load"] = new JsonObject(_responseTimeMSec.Value);
            }

            if (LocalClockOffsetMSec.HasValue)
            {
                timings[JsonSubKeyLocalClockOffsetMSec] = new JsonObject(LocalClockOffsetMSec.Value);
            }

            if (RoundTripDelayMSec.HasValue)
            {
                timings[JsonSubKeyRoundTripDelayMSec] = new JsonObject(RoundTripDelayMSec.Value);
            }

            if (RootDelayMSec.HasValue)
            {
                timings[JsonSubKeyRootDelayMSec] = new JsonObject(RootDelayMSec.Value);
            }

            if (RootDispersionMSec.HasValue)
            {
                timings[JsonSubKeyRootDispersionMSec] = new JsonObject(RootDispersionMSec.Value);
            }
        }

        /// <summary>
        /// These keys are shared by the JSON and XML forms and are also visible to other types in
        /// the assembly.
        /// </summary>
        internal const string JsonSubKeyLocalClockOffsetMSec = "LocalClockOffset";
        internal const string JsonSubKeyRootDelayMSec = "RootDelay";
        internal const string JsonSubKeyRootDispersionMSec = "RootDispersion";
        internal const string JsonSubKeyRoundTripDelayMSec = "RoundTripDelay";

        /// <summary>
        /// Reads and initializes the raw data with its values serialized in JSON.
        /// </summary>
        /// <param name="dictionary">The JSON dictionary</param>
        public override void Read([NotNull] IDictionary<string, JsonObject> dictionary)
        {
            base.Read(dictionary);
            JsonObject jsonObject;
            var timings = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyTimings);
            // With no timings object every field keeps its previous value. Nothing is reset here.
            if (timings is null)
            {
                return;
            }

            // Entries that are not integers are skipped without an error, which leaves the field
            // as it was.
            if (timings.TryGetValue("Dns", out jsonObject) && jsonObject.IsInteger)
            {
                _dnsTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
            }

            if (timings.TryGetValue("Load", out jsonObject) && jsonObject.IsInteger)
            {
                _responseTimeMSec = MathUtility.ValidateInt(jsonObject.IntegerObject);
            }

            if (timings.TryGetValue(JsonSubKeyLocalClockOffsetMSec, out jsonObject) && jsonObject.IsInteger)
            {
                // JSON holds milliseconds and the field holds seconds. For example, 1500 becomes
                // 1.5.
                _localClockOffsetSec = FromMillisecondsToSeconds(MathUtility.ValidateInt(jsonObject.IntegerObject));
            }

            if (timings.TryGetValue(JsonSubKeyRoundTripDelayMSec, out jsonObject) && jsonObject.IsInteger)
            {
                _roundTripDelaySec = FromMillisecondsToSeconds(MathUtility.ValidateInt(jsonObject.IntegerObject));
            }

            if (timings.TryGetValue(JsonSubKeyRootDelayMSec, out jsonObject) && jsonObject.IsInteger)
            {
                _rootDelaySec = FromMillisecondsToSeconds(MathUtility.ValidateInt(jsonObject.IntegerObject));
            }

            if (timings.TryGetValue(JsonSubKeyRootDispersionMSec, out jsonObject) && jsonObject.IsInteger)
            {
                _rootDispersion = FromMillisecondsToSeconds(MathUtility.ValidateInt(jsonObject.IntegerObject));
            }
        }

        public override void Write([NotNull] XmlNode parent, [NotNull] XmlDocument document)
        {
            base.Write(parent, document);
            // XML uses the same node names and millisecond units as JSON, so the two forms hold
            // the same values.
            var timings = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTimings);
            if (_dnsTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, "Dns", _dnsTimeMSec.Value);
            }

            if (_responseTimeMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, "Load", _responseTimeMSec.Value);
            }

            if (LocalClockOffsetMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyLocalClockOffsetMSec, LocalClockOffsetMSec.Value);
            }

            if (RoundTripDelayMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyRoundTripDelayMSec, RoundTripDelayMSec.Value);
            }

            if (RootDelayMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyRootDelayMSec, RootDelayMSec.Value);
            }

            if (RootDispersionMSec.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(timings, document, JsonSubKeyRootDispersionMSec, RootDispersionMSec.Value);
            }
        }

        public override void Read([NotNull] XmlNode parent)
        {
            base.Read(parent);
            var timings = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTimings);
            if (timings is null)
            {
                return;
            }

            // Only nodes that are present overwrite a field. Absent nodes leave the current value
            // in place.
            XmlNode node = XmlUtility.GetXmlNodeForReading(timings, "Dns");
            if (node is not null)
            {
                _dnsTimeMSec = XmlUtility.GetXmlNodeInt(node);
            }

            node = XmlUtility.GetXmlNodeForReading(timings, "Load");
            if (node is not null)
            {
                _responseTimeMSec = XmlUtility.GetXmlNodeInt(node);
            }

            node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyLocalClockOffsetMSec);
            if (node is not null)
            {
                // The value is converted from milliseconds to seconds, as in the JSON reader.
                _localClockOffsetSec = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
            }

            node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyRoundTripDelayMSec);
            if (node is not null)
            {
                _roundTripDelaySec = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
            }

            node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyRootDelayMSec);
            if (node is not null)
            {
                _rootDelaySec = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
            }

            node = XmlUtility.GetXmlNodeForReading(timings, JsonSubKeyRootDispersionMSec);
            if (node is not null)
            {
                _rootDispersion = FromMillisecondsToSeconds(XmlUtility.GetXmlNodeInt(node));
            }
        }

        public override bool Equals(BaseSyntheticNodeRawData other)
        {
            // Any other derived type compares as not equal, even if the base data matches.
            if (other is not SyntheticNodeNtpRawData test)
            {
                return false;
            }

            return Equals(test);
        }

        public bool Equals(SyntheticNodeNtpRawData other)
        {
            if (other is null)
            {
                return false;
            }

            // If either side came from binary, raw seconds and the version are compared, because
            // both were stored exactly. Otherwise the values are compared in their rounded
            // millisecond form, which is all that survives JSON and XML. For example, 0.0121 s and
            // 0.0119 s both become 12 ms and count as equal. Two negative delays also count as
            // equal, since both clamp to 0.
            bool isReadSerializedOrFromBinary = IsReadFromBinary || other.IsReadFromBinary;
            return base.Equals(other)
                && ((isReadSerializedOrFromBinary && _versionNtp.Equals(other._versionNtp)) || !isReadSerializedOrFromBinary)
                && _dnsTimeMSec.Equals(other._dnsTimeMSec)
                && _responseTimeMSec.Equals(other._responseTimeMSec)
                && ((isReadSerializedOrFromBinary && _localClockOffsetSec.Equals(other._localClockOffsetSec)) || !isReadSerializedOrFromBinary
                    && LocalClockOffsetMSec.Equals(other.LocalClockOffsetMSec))
                && ((isReadSerializedOrFromBinary && _rootDelaySec.Equals(other._rootDelaySec)) || !isReadSerializedOrFromBinary
                    && RootDelayMSec.Equals(other.RootDelayMSec))
                && ((isReadSerializedOrFromBinary && _roundTripDelaySec.Equals(other._roundTripDelaySec)) || !isReadSerializedOrFromBinary
                    && RoundTripDelayMSec.Equals(other.RoundTripDelayMSec))
                && ((isReadSerializedOrFromBinary && _rootDispersion.Equals(other._rootDispersion)) || !isReadSerializedOrFromBinary
                    && RootDispersionMSec.Equals(other.RootDispersionMSec));
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The assignment goes through the VersionNtp setter, so the randomized byte is
            // checked.
            VersionNtp = RandomizeUtility.RandomByte(parameters, RandomizeVersionNtp);
            // An error code is always drawn, but it is stored in ErrorCode only when the base
            // Version is above 1. With older versions the draw only decides whether the timings
            // below are filled in.
            var errorNtp = (AvailableNtpErrorCode)RandomizeUtility.RandomUShort(parameters, RandomizeErrorCode);
            if (Version > 1)
            {
                ErrorCode = (int)errorNtp;
            }

            // The DNS time is set even for DNS failures. A lookup that failed still took time.
            _dnsTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);
            // After a DNS error the remaining timings are not randomized and keep their earlier
            // values.
            if (NtpData.IsErrorDns((int)errorNtp))
            {
                return;
            }

            _responseTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeResponseTimeMSec);
            _localClockOffsetSec = RandomizeUtility.RandomDouble(parameters, RandomizeLocalClockOffsetSec);
            _rootDelaySec = RandomizeUtility.RandomDouble(parameters, RandomizeRootDelaySec);
            _roundTripDelaySec = RandomizeUtility.RandomDouble(parameters, RandomizeRoundTripDelaySec);
            _rootDispersion = RandomizeUtility.RandomDouble(parameters, RandomizeRootDispersion);
        }

        public override void Clear()
        {
            // The version is not reset here. Only measurement values are cleared back to null.
            base.Clear();
            _dnsTimeMSec = null;
            _localClockOffsetSec = null;
            _responseTimeMSec = null;
            _rootDelaySec = null;
            _rootDispersion = null;
            _roundTripDelaySec = null;
        }

        #endregion  // Data Read / Write

        #region Data Extraction Methods

        /// <summary>
        /// Update to new data values for a step.
        /// </summary>
        /// <param name="data">New data values for a step</param>
        /// <param name="useTransactionValue">Should use transaction (if applicable) value instead of external value</param>
        public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
        {
            // Results of any other type are ignored completely, and the base is not updated
            // either.
            if (data is not SyntheticNodeNtpTestResultsData testHttp)
            {
                return; // NO OP
            }

            base.Update(data, useTransactionValue);
            var ntpData = testHttp.Ntp;
            // DNS and response times take the normalized values. The clock figures are copied in
            // seconds exactly as reported.
            _dnsTimeMSec = ntpData.DnsTimeMSecNormalized;
            _responseTimeMSec = ntpData.ResponseTimeMSecNormalized;
            _localClockOffsetSec = ntpData.LocalClockOffsetSec;
            _rootDelaySec = ntpData.RootDelaySec;
            _rootDispersion = ntpData.RootDispersion;
            _roundTripDelaySec = ntpData.RoundTripDelaySec;
        }

        /// <summary>
        /// Gets a metric from this raw data
        /// </summary>
        /// <param name="metricType">Requested metric</param>
        /// <param name="helperData">The aggregator data to help calculate values that use aggregator data - i.e. startRange/endRange values</param>
        /// <returns>Requested value - if the metric from raw data or NULL if the requested value is not from raw data.</returns>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            switch (metricType)
            {
                // DNS metrics - from the raw data
                case AvailablePartitionTestReportMetricType.DnsTime:
                    return _dnsTimeMSec;
                // NTP clock offset metrics
                case AvailablePartitionTestReportMetricType.NtpLocalClockOffset:
                    // The offset is split by sign across two metrics. Zero and positive offsets
                    // (client ahead) are reported here. Negative offsets are reported under
                    // NtpNodeClockOffset as a positive number, for example -0.25 s gives 250. Each
                    // sample feeds exactly one of the two.
                    return (_localClockOffsetSec.HasValue && 0 <= _localClockOffsetSec.Value)
                        ? (double?)LocalClockOffsetMSec
                        : null;
                case AvailablePartitionTestReportMetricType.NtpNodeClockOffset:
                    // The value is negated so that this metric is never negative.
                    return (_localClockOffsetSec.HasValue && 0 > _localClockOffsetSec.Value)
                        ? -(double?)LocalClockOffsetMSec
                        : null;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    return _responseTimeMSec;
                case AvailablePartitionTestReportMetricType.NtpRoundTripDelay:
                    return RoundTripDelayMSec;
                case AvailablePartitionTestReportMetricType.NtpRootDelay:
                    return RootDelayMSec;
                case AvailablePartitionTestReportMetricType.NtpRootDispersion:
                    return RootDispersionMSec;
                default:
                    return base.GetMetricValue(metricType, helperData);
            }
        }

        /// <summary>
        /// Aggregates a measurement into this raw data object
        /// </summary>
        /// <param name="measurement">Measurement to aggregate</param>
        /// <param name="metricType">Metric to produce</param>
        /// <param name="helperData">The aggregator data to help calculate values that use aggregator data - i.e. startRange/endRange values</param>
        /// <returns>true if measurement was aggregated properly with requested metric.</returns>
        public override bool AggregateMeasurement(IMeasurement measurement,
            AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Only the two clock-offset cases break out of the switch. They return false when the
            // offset's sign belongs to the other metric or the offset is null.
            bool result = false;
            switch (metricType)
            {
                // DNS metrics - from the raw data
                case AvailablePartitionTestReportMetricType.DnsTime:
                    return AggregateMeasurement(measurement, _dnsTimeMSec);
                // NTP clock offset metrics
                case AvailablePartitionTestReportMetricType.NtpLocalClockOffset:
                    // This uses the same sign split as GetMetricValue, so aggregated and single
                    // values agree.
                    if (_localClockOffsetSec.HasValue && 0 <= _localClockOffsetSec.Value)
                    {
                        return AggregateMeasurement(measurement, LocalClockOffsetMSec);
                    }

                    break;
                case AvailablePartitionTestReportMetricType.NtpNodeClockOffset:
                    if (_localClockOffsetSec.HasValue && 0 > _localClockOffsetSec.Value)
                    {
                        return AggregateMeasurement(measurement, -LocalClockOffsetMSec);
                    }

                    break;
                case AvailablePartitionTestReportMetricType.ResponseTime:
                    return AggregateMeasurement(measurement, _responseTimeMSec);
                case AvailablePartitionTestReportMetricType.NtpRoundTripDelay:
                    return AggregateMeasurement(measurement, RoundTripDelayMSec);
                case AvailablePartitionTestReportMetricType.NtpRootDelay:
                    return AggregateMeasurement(measurement, RootDelayMSec);
                case AvailablePartitionTestReportMetricType.NtpRootDispersion:
                    return AggregateMeasurement(measurement, RootDispersionMSec);
                default:
                    return base.AggregateMeasurement(measurement, metricType, helperData);
            }

            return result;
        }

        #endregion   // Data Extraction Methods

        #region Data Utilities

        private static double FromMillisecondsToSeconds(int value)
        {
            // This divides by 1000.0 in floating point, so 1500 gives 1.5 rather than 1.
            return ((double)value) / 1000.0;
        }

        #endregion  // Data Utilities

        #region Transaction Macro Support

        /// <summary>
        /// Handle master substitution: %%TIMING...%%
        /// </summary>
        /// <param name="keyword">Keyword to substitute, in lowercase and invariant mode</param>
        /// <param name="parameters">required parameters, if any appended to the end of the macro: like %%TIMING.JQUERY.1%%,
        /// would pass two parameters "jQuery" and "1" respectively (parameter keyword included into
        /// the name of the substitution - as is done with "jQuery" in that particular case)</param>
        /// <param name="result">String that should be placed instead of the macro</param>
        /// <returns>true if substitution was correct, false otherwise.</returns>
        public override bool HandleMacros(string keyword, string[] parameters, out string result)
        {
            result = null;
            // The keyword is lowercased here again, so callers that pass mixed case still match.
            keyword = keyword.ToLowerInvariant();
            switch (keyword)
            {
                case "timingdns":
                    // A missing value yields an empty string rather than null. The method then
                    // returns true, meaning the macro was recognized but had no value.
                    result = _dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timingload":
                    result = _responseTimeMSec.HasValue ? _responseTimeMSec.Value.ToString() : string.Empty;
                    break;
                case "timinglocalclockoffset":
                    // The null check is on the seconds field, which guarantees the millisecond
                    // property has a value. The output is rounded milliseconds, not seconds.
                    result = _localClockOffsetSec.HasValue ? LocalClockOffsetMSec.Value.ToString() : string.Empty;
                    break;
                case "timingrootdelay":
                    result = _rootDelaySec.HasValue ? RootDelayMSec.Value.ToString() : string.Empty;
                    break;
                case "timingrootdispersion":
                    result = _rootDispersion.HasValue ? RootDispersionMSec.Value.ToString() : string.Empty;
                    break;
                case "timingroundtripdelay":
                    result = _roundTripDelaySec.HasValue ? RoundTripDelayMSec.Value.ToString() : string.Empty;
                    break;
                default:
                    // Unknown keywords are passed to the base with the lowercased keyword. The
                    // return value depends only on whether the base set result.
                    base.HandleMacros(keyword, parameters, out result);
                    break;
            }

            return result is not null;
        }
        #endregion  // Transaction Macro Support

        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Append(base.GetMonitorHeaderAdditional(format));
            // The header cells must stay in the same order as the cells written in
            // GetMonitorContentAdditional.
            writer.Th("DNS<br/>Time").Th("Response<br/>Time").Th("Local-Clock-Offset")
               .Th("Root-Delay").Th("Round-Trip-Delay").Th("RoootDispersion");
            return writer.ToString();
        }

        protected override string GetMonitorContentAdditional(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Append(base.GetMonitorContentAdditional(format));
            // Each empty value writes a non-breaking space so the row keeps its column count.
            // Times are shown as whole milliseconds with group separators. The clock figures are
            // shown in seconds with three decimals, not in the milliseconds used by JSON. The
            // invariant culture keeps the output the same on every server.
            writer.Td(_dnsTimeMSec.HasValue ? _dnsTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_responseTimeMSec.HasValue ? _responseTimeMSec.Value.ToString("n0", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_localClockOffsetSec.HasValue ? _localClockOffsetSec.Value.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_rootDelaySec.HasValue ? _rootDelaySec.Value.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_roundTripDelaySec.HasValue ? _roundTripDelaySec.Value.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right")
                .Td(_rootDispersion.HasValue ? _rootDispersion.Value.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;", "right");
            return writer.ToString();
        }
    }
}
