/*
 * Holds one nProbe sample with jitter, packet drop and loss percentages, R-factor, its 25th
 * percentile and a UTC timestamp, and hands these to report aggregation by metric type.
 * AggregateMeasurement and GetMetricValue map the five metric types listed in RegisteredMetrics
 * onto these fields, and GetDimensionKey defers to DetailsRecord. The record writes flat JSON keys
 * and a binary layout whose jitter encoding depends on Version: version 1 stores a plain uint, and
 * later versions store a nullable value. Randomize keeps version 1 records consistent with that
 * layout by giving them a jitter value when they have none.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using Monitor = MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable, DataContract]
    public class GlimpseEndpointNprobeRFactorRecord :
        BaseVersionedDataAutoMember,
        IGlimpseEndpointRecord,
        IComparable<GlimpseEndpointNprobeRFactorRecord>,
        IEquatable<GlimpseEndpointNprobeRFactorRecord>
    {
        #region Constants

        /// <summary>
        /// Version 2 selects the nullable jitter encoding in binary Write and Read. Records whose
        /// Version is 1 use the plain uint encoding.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "GlimpseEndpointNprobeRFactorRecord";

        /// <summary>
        /// These keys are written directly into the caller's dictionary beside the base entries, so
        /// they must stay distinct from each other and from whatever keys the base class writes.
        /// </summary>
        public const string JsonKeyErrorCodeValue = "errcd";
        public const string JsonKeyJitter = "j";
        public const string JsonKeyPacketDrop = "pd";
        public const string JsonKeyPacketLoss = "pl";
        public const string JsonKeyRFactor = "rf";
        public const string JsonKeyRFactor25Percentile = "rfq";
        public const string JsonKeyTimestamp = "t";

        private const int JsonDictionaryInitialSize = 14;

        internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new[]
        {
            (long)CurrentVersionValue
        });

        internal const string RandomizeVersionKey = ClassName + ".Version";
        #endregion

        #region Properties
        /// <summary>
        /// Nullable here, but the version 1 binary form writes null as 0, so it reads back as 0.
        /// </summary>
        [AutoMemberAttribute]
        public uint? Jitter { get; set; }

        /// <summary>
        /// The percentage and R-factor fields are bytes, so each holds only values from 0 to 255.
        /// </summary>
        [AutoMemberAttribute]
        public byte PacketDropPct { get; set; }

        [AutoMemberAttribute]
        public byte PacketLossPct { get; set; }

        [AutoMemberAttribute]
        public byte RFactor { get; set; }

        [AutoMemberAttribute]
        public byte RFactor25Percentile { get; set; }

        [AutoMemberAttribute]
        public DateTime TimestampUtc { get; set; }
        #endregion

        #region Interface Properties
        /// <summary>
        /// The address, host and URL members return null or zero and carry no data for this record.
        /// </summary>
        public IPAddressStruct? Address => null;
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        public GlimpseDetailsRecord DetailsRecord { get; set; }
        public int ErrorCodeValue { get; set; }
        public AvailableSyntheticErrorType ErrorType => AvailableSyntheticErrorType.None;
        public IPAddressStruct? FinalAddress => null;
        public bool HasInvalidInput { get; set; }
        public string Host => null;
        public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;
        public string InvalidDataLabel { get; set; }
        public object Key => DetailsRecord?.Key;
        /// <summary>
        /// This prefix differs from the container's "nprobec".
        /// </summary>
        public string LabelPrefix => "nprobe";

        public AvailableMonitorType MonitorType
        {
            get
            {
                return AvailableMonitorType.NProbeTest;
            }
        }

        /// <summary>
        /// Built fresh and empty on every get.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>();

        /// <summary>
        /// Built fresh on every get. It lists exactly the five cases handled by
        /// AggregateMeasurement and GetMetricValue, so a new metric needs a case in both switches
        /// as well as an entry here.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>
        {
            AvailablePartitionTestReportMetricType.NProbeRFactorAverage,
            AvailablePartitionTestReportMetricType.NProbeJitterAverage,
            AvailablePartitionTestReportMetricType.NProbeRFactor25th,
            AvailablePartitionTestReportMetricType.NProbeDropPercentageAverage,
            AvailablePartitionTestReportMetricType.NProbeLossPercentageAverage
        };
        public ulong UrlHashDJB2 => 0;
        public string Url => null;
        public string WebUrl => null;
        #endregion

        #region Constructors & Destructor
        /// <summary>
        /// When no details record is set, creates one and links it back to this record.
        /// </summary>
        public GlimpseEndpointNprobeRFactorRecord()
        {
            if (DetailsRecord == null)
            {
                DetailsRecord = new GlimpseDetailsRecord();
                DetailsRecord.EndpointRecord = this;
            }
        }

        /// <summary>
        /// Stores detailsRecord as given, even null, and does not set its EndpointRecord the way
        /// the other constructors do. A null value leaves InstantaneousId at 0 and Key and
        /// GetDimensionKey at null.
        /// </summary>
        public GlimpseEndpointNprobeRFactorRecord(GlimpseDetailsRecord detailsRecord)
        {
            DetailsRecord = detailsRecord;
        }

        /// <summary>
        /// The measured fields and ErrorCodeValue are copied. HasInvalidInput and
        /// InvalidDataLabel start at their defaults in the new copy.
        /// </summary>
        public GlimpseEndpointNprobeRFactorRecord(GlimpseDetailsRecord detailsRecord, GlimpseEndpointNprobeRFactorRecord copyFrom)
        {
            // copyFrom must not be null. A details record passed in keeps its existing
            // EndpointRecord, and only a newly created one is linked to this copy.
            DetailsRecord = detailsRecord;
            if (DetailsRecord == null)
            {
                DetailsRecord = new GlimpseDetailsRecord();
                DetailsRecord.EndpointRecord = this;
            }
            ErrorCodeValue = copyFrom.ErrorCodeValue;
            Jitter = copyFrom.Jitter;
            PacketDropPct = copyFrom.PacketDropPct;
            PacketLossPct = copyFrom.PacketLossPct;
            RFactor = copyFrom.RFactor;
            RFactor25Percentile = copyFrom.RFactor25Percentile;
            TimestampUtc = copyFrom.TimestampUtc;
        }
        #endregion

        #region Public Static Methods
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the field chosen by metricType to GlimpseDetailsRecord.AggregateMeasurement and
        /// returns its result. Jitter is passed as uint? and the other fields as byte. A metric
        /// type outside RegisteredMetrics returns false without touching the measurement.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool retVal = false;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.NProbeRFactorAverage:
                    retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, RFactor, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.NProbeJitterAverage:
                    retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, Jitter, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.NProbeRFactor25th:
                    retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, RFactor25Percentile, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.NProbeDropPercentageAverage:
                    retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, PacketDropPct, helperData);
                    break;
                case AvailablePartitionTestReportMetricType.NProbeLossPercentageAverage:
                    retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, PacketLossPct, helperData);
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Returns null when DetailsRecord is null.
        /// </summary>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            return DetailsRecord?.GetDimensionKey(filter, delGenerateObject);
        }

        /// <summary>
        /// Widens the chosen field to double?. For example, RFactor 82 gives 82.0, a null Jitter
        /// gives null, and any metric type outside RegisteredMetrics gives null.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? retVal = null;
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.NProbeRFactorAverage:
                    retVal = RFactor;
                    break;
                case AvailablePartitionTestReportMetricType.NProbeJitterAverage:
                    retVal = Jitter;
                    break;
                case AvailablePartitionTestReportMetricType.NProbeRFactor25th:
                    retVal = RFactor25Percentile;
                    break;
                case AvailablePartitionTestReportMetricType.NProbeDropPercentageAverage:
                    retVal = PacketDropPct;
                    break;
                case AvailablePartitionTestReportMetricType.NProbeLossPercentageAverage:
                    retVal = PacketLossPct;
                    break;
            }
            return retVal;
        }
        public void PrepareForCache()
        {

        }
        /// <summary>
        /// Calls Clear first when doClear is set, then reads all fields from the flat dictionary.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
            {
                Clear();
            }
            Read(reader);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// After base randomization, a version 1 record with null Jitter gets 0. This matches the
        /// version 1 binary layout, which has no null marker for jitter.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            if (Version == 1)
            {
                if (!Jitter.HasValue)
                {
                    Jitter = 0;
                }
            }
        }
        #endregion

        #region Read & Write
        /// <summary>
        /// Reads from the same dictionary the base just used, because Write puts these keys beside
        /// the base entries rather than in a nested object as the container does.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            var deserializer = new JsonDeserializer(reader);
            ErrorCodeValue = deserializer.GetInt(JsonKeyErrorCodeValue);
            // Jitter uses the nullable getter to match its nullable property, while the other
            // fields use byte and int getters that fit their types.
            Jitter = deserializer.GetUIntNullable(JsonKeyJitter);
            PacketDropPct = deserializer.GetByte(JsonKeyPacketDrop);
            PacketLossPct = deserializer.GetByte(JsonKeyPacketLoss);
            RFactor = deserializer.GetByte(JsonKeyRFactor);
            RFactor25Percentile = deserializer.GetByte(JsonKeyRFactor25Percentile);
            TimestampUtc = deserializer.GetDateTime(JsonKeyTimestamp);
        }

        /// <summary>
        /// Adds these keys after the base entries in the caller's dictionary, under the same names
        /// Read expects.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            var jsonSerializationUtility = new JsonSerializationBuilder(writer);
            jsonSerializationUtility
                .AddEntry(JsonKeyErrorCodeValue, ErrorCodeValue)
                .AddEntry(JsonKeyJitter, Jitter)
                .AddEntry(JsonKeyPacketDrop, PacketDropPct)
                .AddEntry(JsonKeyPacketLoss, PacketLossPct)
                .AddEntry(JsonKeyRFactor, RFactor)
                .AddEntry(JsonKeyRFactor25Percentile, RFactor25Percentile)
                .AddEntry(JsonKeyTimestamp, TimestampUtc);
        }

        /// <summary>
        /// Binary layout: the base header, an Int32 error code, the jitter, four single bytes
        /// (drop, loss, R-factor, 25th percentile), Int64 timestamp ticks, and an end marker. Read
        /// must consume the fields in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(ErrorCodeValue);
            // Read checks the same Version after base.Read, so writer and reader pick the same
            // jitter encoding. For example, a version 1 record with null Jitter writes a 4-byte 0.
            if (Version == 1)
                writer.Write(Jitter ?? 0);
            else
                BinaryFileUtility.WriteNullable(writer, Jitter);
            writer.Write(PacketDropPct);
            writer.Write(PacketLossPct);
            writer.Write(RFactor);
            writer.Write(RFactor25Percentile);
            // Only the ticks are stored, not the DateTimeKind.
            writer.Write(TimestampUtc.Ticks);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            #region Read Begin Of Record Validation
            base.Read(reader);
            #endregion

            // Each read matches the width written: four bytes for the error code, then jitter in
            // the encoding chosen by Version.
            ErrorCodeValue = reader.ReadInt32();
            if (Version == 1)
                Jitter = reader.ReadUInt32();
            else
            {
                BinaryFileUtility.ReadNullable(reader, out uint? jitter);
                Jitter = jitter;
            }

            PacketDropPct = reader.ReadByte();
            PacketLossPct = reader.ReadByte();
            RFactor = reader.ReadByte();
            RFactor25Percentile = reader.ReadByte();
            // new DateTime(long) gives DateTimeKind.Unspecified, so the UTC kind is not restored
            // even though the ticks are.
            TimestampUtc = new DateTime(reader.ReadInt64());

            #region Read End Of Record Validation
            BinaryFileUtility.ReadEndOfRecord(reader);
            #endregion
        }
        #endregion
        #region IComparable
        /// <summary>
        /// Any object that is not a record, null included, returns -1, whereas the container
        /// returns 1 in the same case.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is GlimpseEndpointNprobeRFactorRecord record))
            {
                return -1;
            }
            return CompareTo(record);
        }
        public int CompareTo(GlimpseEndpointNprobeRFactorRecord other)
        {
            if (this == null && other == null)
            {
                return 1;
            }
            // Records are ordered by TimestampUtc alone. A null other leaves the result at 0, so
            // it compares as equal.
            int compareToResult = 0;
            if (this != null && other != null)
            {
                compareToResult = TimestampUtc.CompareTo(other.TimestampUtc);
            }
            return compareToResult;
        }
        #endregion

        #region IEquatable
        public bool Equals(IGlimpseEndpointRecord other)
        {
            return other is GlimpseEndpointNprobeRFactorRecord objectGlimpseEndpointNprobeRFactorRecord
                   && Equals(objectGlimpseEndpointNprobeRFactorRecord);
        }

        public bool Equals(GlimpseEndpointNprobeRFactorRecord other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// The copy shares this instance's DetailsRecord, and that record's EndpointRecord stays on
        /// the original.
        /// </summary>
        public override object Clone()
        {
            return new GlimpseEndpointNprobeRFactorRecord(DetailsRecord, this);
        }
        #endregion
    }
}
