namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Runtime.Serialization;

    using MivoRia.Common.Core.DateTimeUtility;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Data;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Server;
    using MivoRia.Common.StringFormat;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.BackEndDataObjects.RealUser.PerformanceMetrics;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// End Point result of an RUM data
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlimpseEndpointNprobeRFactorRecord : BaseVersionedDataAutoMember, IGlimpseEndpointRecord, IComparable<GlimpseEndpointNprobeRFactorRecord>, IEquatable<GlimpseEndpointNprobeRFactorRecord>
    {
        #region FIELDS

        /// <summary>
        /// Version 2 stores Jitter as nullable in binary. Version 1 stores a plain uint. Binary
        /// Read and Write branch on this.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "GlimpseEndpointNprobeRFactorRecord";

        /// <summary>
        /// Short JSON keys, written at the same level as the base class fields. They must not
        /// collide with base class keys.
        /// </summary>
        public const string JsonKeyErrorCodeValue = "errcd";
        public const string JsonKeyJitter = "j";
        public const string JsonKeyPacketDrop = "pd";
        public const string JsonKeyPacketLoss = "pl";
        public const string JsonKeyRFactor = "rf";
        public const string JsonKeyRFactor25Percentile = "rfq";
        public const string JsonKeyTimestamp = "t";

        private const int JsonDictionaryInitialSize = 14;

        internal const string RandomizeVersionKey = "GlimpseEndpointNprobeRFactorRecord.Version";
        /// <summary>
        /// Randomization uses the current version only unless the caller's parameters select
        /// version 1.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        #endregion FIELDS

        #region PROPERTIES

        /// <summary>
        /// Gets or sets the jitter.
        /// </summary>
        /// <value></value>
        [AutoMember()]
        public uint? Jitter { get; set; }

        /// <summary>
        /// Gets or sets the packet drop percentage.
        /// </summary>
        [AutoMember()]
        public byte PacketDropPct { get; set; }

        /// <summary>
        /// Gets or sets the packet loss percentage.
        /// </summary>
        [AutoMember()]
        public byte PacketLossPct { get; set; }

        /// <summary>
        /// Gets or sets the R-factor.
        /// </summary>
        [AutoMember()]
        public byte RFactor { get; set; }

        /// <summary>
        /// Gets or sets the 25th percentile of the R-factor.
        /// </summary>
        [AutoMember()]
        public byte RFactor25Percentile { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        [AutoMember()]
        public DateTime TimestampUtc { get; set; }
        #endregion

        #region INTERFACE PROPERTIES

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public IPAddressStruct? Address => null;

        /// <summary>
        /// Gets or sets the version of the data structure
        /// </summary>
        public override byte CurrentVersion
        {
            get { return GlimpseEndpointNprobeRFactorRecord.CurrentVersionValue; }
        }

        /// <summary>
        /// Gets or sets the details record.
        /// </summary>
        /// <value>
        /// The details record.
        /// </value>
        public GlimpseDetailsRecord DetailsRecord { get; set; }

        /// <summary>
        /// Gets the type of error.
        /// </summary>
        /// <value>The type of the error.</value>
        public AvailableSyntheticErrorType ErrorType => AvailableSyntheticErrorType.None;

        /// <summary>
        /// Gets or sets the final address.
        /// </summary>
        /// <value>
        /// The final address.
        /// </value>
        public IPAddressStruct? FinalAddress => null;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IInvalidInput" /> has invalid input.
        /// </summary>
        /// <value><c>true</c> if this instance has invalid input; otherwise, <c>false</c>.</value>
        public bool HasInvalidInput { get; set; }

        /// <summary>
        /// Gets or sets the IP address hostname.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        public string Host => null;

        /// <summary>
        /// Gets the instantaneous (unique) id
        /// </summary>
        public long InstantaneousId => this.DetailsRecord?.InstantaenousId ?? 0;

        /// <summary>
        /// Gets or sets the invalid data label.
        /// </summary>
        /// <value>The invalid data label.</value>
        public string InvalidDataLabel { get; set; }

        /// <summary>
        /// Gets the record key used to cache this record
        /// </summary>
        public object Key => this.DetailsRecord?.Key;

        /// <summary>
        /// Gets the label prefix for this object.
        /// </summary>
        public string LabelPrefix => "nprobe";

        /// <summary>
        /// Gets the type of the monitor.
        /// </summary>
        /// <value>The type of the monitor.</value>
        public AvailableMonitorType MonitorType => AvailableMonitorType.GlimpseEndpointNProbeRFactor;

        /// <summary>
        /// Gets the registered dimensions
        /// </summary>
        /// <value>
        /// The registered dimensions.
        /// </value>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                var registeredDimensions = new List<AvailableLightCustomReportNonDateKey>
                {
                };

                return registeredDimensions;
            }
        }

        /// <summary>
        /// Gets the registered metrics.
        /// </summary>
        /// <value>The registered metrics.</value>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var registeredMetrics = new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_RFactor,
                    AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_Jitter,
                    AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_RFactor25Percentile,
                    AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_PacketDropPct,
                    AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_PacketLossPct,
                };
                return registeredMetrics;
            }
        }

        /// <summary>
        /// Gets the URL hash DJB2.
        /// </summary>
        /// <value>
        /// The URL hash DJB2.
        /// </value>
        public ulong UrlHashDJB2 => 0;

        /// <summary>
        /// Gets the base Url if any
        /// </summary>
        /// <value></value>
        public string Url => null;

        /// <summary>
        /// Gets or sets the web URL.
        /// </summary>
        /// <value>
        /// The web URL.
        /// </value>
        public string WebUrl => null;

        /// <summary>
        /// Gets or sets the label or tag or reason of the error (based on the Error value)
        /// </summary>
        public int ErrorCodeValue { get; set; } = 0;
        #endregion INTERFACE PROPERTIES

        #region CONSTRUCTORS and DESTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="GlimpseEndpointNprobeRFactorRecord"/> class.
        /// </summary>
        public GlimpseEndpointNprobeRFactorRecord()
        {
            // The DetailsRecord auto-property is always null at this point, so every record built
            // this way gets its own linked details record.
            if (DetailsRecord == null)
            {
                DetailsRecord = new GlimpseDetailsRecord();
                DetailsRecord.EndpointRecord = this;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlimpseEndpointNprobeRFactorRecord" /> class.
        /// </summary>
        /// <param name="detailsRecord">The details record.</param>
        public GlimpseEndpointNprobeRFactorRecord(GlimpseDetailsRecord detailsRecord)
        {
            // The argument is stored as is, even when null, and its EndpointRecord is not pointed
            // at this instance. The result can be an unlinked or null details record.
            DetailsRecord = detailsRecord;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlimpseEndpointNprobeRFactorRecord"/> class.
        /// </summary>
        /// <param name="detailsRecord">The details record.</param>
        /// <param name="copyFrom">The copy from.</param>
        public GlimpseEndpointNprobeRFactorRecord(GlimpseDetailsRecord detailsRecord, GlimpseEndpointNprobeRFactorRecord copyFrom)
        {
            DetailsRecord = detailsRecord;
            if (DetailsRecord == null)
            {
                // Only a freshly created details record is back-linked here; a details record
                // passed in is left pointing where it did.
                DetailsRecord = new GlimpseDetailsRecord();
                DetailsRecord.EndpointRecord = this;
            }

            // HasInvalidInput and InvalidDataLabel are not copied, so a clone
            // starts with their defaults.
            ErrorCodeValue = copyFrom.ErrorCodeValue;
            Jitter = copyFrom.Jitter;
            PacketDropPct = copyFrom.PacketDropPct;
            PacketLossPct = copyFrom.PacketLossPct;
            RFactor = copyFrom.RFactor;
            RFactor25Percentile = copyFrom.RFactor25Percentile;
            TimestampUtc = copyFrom.TimestampUtc;
        }
        #endregion CONSTRUCTORS and DESTRUCTORS

        #region STATIC METHODS

        /// <summary>
        /// Gets the version parameters as in the input or in the lates version values if the input is empty or doesn't exists
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, GlimpseEndpointNprobeRFactorRecord.CurrentVersionValue, GlimpseEndpointNprobeRFactorRecord.RandomizeVersionKey);
        }
        #endregion STATIC METHODS

        #region METHODS

        /// <summary>
        /// Adds a measurement to the streaming aggregation
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="metricType">Type of the metric.</param>
        /// <param name="helperData">The helper data.</param>
        /// <returns></returns>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            bool retVal = false;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_RFactor:
                    {
                        // Byte metrics are widened to int, so the aggregation sees whole values
                        // from 0 to 255.
                        retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)this.RFactor, helperData);
                    }

                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_Jitter:
                    {
                        // Jitter stays nullable, so a missing jitter is passed on as null instead
                        // of 0.
                        retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (double?)this.Jitter, helperData);
                    }

                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_RFactor25Percentile:
                    {
                        retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)this.RFactor25Percentile, helperData);
                    }

                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_PacketDropPct:
                    {
                        retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)this.PacketDropPct, helperData);
                    }

                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_PacketLossPct:
                    {
                        retVal = GlimpseDetailsRecord.AggregateMeasurement(measurement, (int)this.PacketLossPct, helperData);
                    }

                    break;
            }

            // Any metric type outside the five registered ones returns false, with nothing
            // aggregated.
            return retVal;
        }

        /// <summary>
        /// Gets the dimension key.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="delGenerateObject">The delegate generate object.</param>
        /// <returns></returns>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject) => this.DetailsRecord?.GetDimensionKey(filter, delGenerateObject, false);

        /// <summary>
        /// Gets the value of a metric
        /// </summary>
        /// <param name="metricType">Type of the metric.</param>
        /// <param name="helperData">The helper data.</param>
        /// <returns></returns>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            double? retVal = null;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_RFactor:
                    {
                        retVal = this.RFactor;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_Jitter:
                    {
                        retVal = this.Jitter;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_RFactor25Percentile:
                    {
                        retVal = this.RFactor25Percentile;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_PacketDropPct:
                    {
                        retVal = this.PacketDropPct;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.GlimpseEndpointNProbeRFactor_PacketLossPct:
                    {
                        retVal = this.PacketLossPct;
                    }
                    break;
            }

            // Any unregistered metric type returns null. Jitter can also be null when no value was
            // read.
            return retVal;
        }

        /// <summary>
        /// Prepares for cache.
        /// </summary>
        public void PrepareForCache()
        { }
        #endregion METHODS

        #region READERWRITER METHODS

        #region JSON IO
        /// <summary>
        /// Reads the input dictionary and fills in the Json data
        /// </summary>
        /// <param name="reader">The dictionary.</param>
        /// <param name="doClear">if set to <c>true</c> [do clear].</param>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Clearing first resets fields, so keys missing from the input do not keep old values.
            if (doClear)
                this.Clear();

            this.Read(reader);
        }

        /// <summary>
        /// Reads the input dictionary and fills in the Json data
        /// </summary>
        /// <param name="reader">The dictionary.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            JsonDeserializer deserializer = new JsonDeserializer(reader);

            // Missing keys fall back to defaults: 0 for the byte and int fields, null for jitter,
            // default(DateTime) for the timestamp.
            this.ErrorCodeValue = deserializer.GetInt(GlimpseEndpointNprobeRFactorRecord.JsonKeyErrorCodeValue, 0);
            this.Jitter = deserializer.GetUIntNullable(GlimpseEndpointNprobeRFactorRecord.JsonKeyJitter, null);
            this.PacketDropPct = deserializer.GetByte(GlimpseEndpointNprobeRFactorRecord.JsonKeyPacketDrop, 0);
            this.PacketLossPct = deserializer.GetByte(GlimpseEndpointNprobeRFactorRecord.JsonKeyPacketLoss, 0);
            this.RFactor = deserializer.GetByte(GlimpseEndpointNprobeRFactorRecord.JsonKeyRFactor, 0);
            this.RFactor25Percentile = deserializer.GetByte(GlimpseEndpointNprobeRFactorRecord.JsonKeyRFactor25Percentile, 0);
            this.TimestampUtc = deserializer.GetDateTime(GlimpseEndpointNprobeRFactorRecord.JsonKeyTimestamp, default(DateTime));
        }

        /// <summary>
        /// Randomizes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The base class fills the AutoMember properties and the version. The step below then
            // adjusts Jitter to match that version.
            base.Randomize(parameters);

            // defaulting when it's version 1
            if (this.Version == 1 && !this.Jitter.HasValue)
                this.Jitter = 0;
        }

        /// <summary>
        /// Writes the data to a dictionary to facilitate serializing into the json
        /// </summary>
        /// <param name="writer">The dictionary.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            JsonSerializationBuilder serializer = new JsonSerializationBuilder(writer);
            serializer
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyErrorCodeValue, this.ErrorCodeValue)
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyJitter, this.Jitter)
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyPacketDrop, this.PacketDropPct)
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyPacketLoss, this.PacketLossPct)
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyRFactor, this.RFactor)
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyRFactor25Percentile, this.RFactor25Percentile)
                .AddEntry(GlimpseEndpointNprobeRFactorRecord.JsonKeyTimestamp, this.TimestampUtc);
        }
        #endregion

        #region BINARY IO METHODS

        /// <summary>
        /// Writes the data to the binary writer
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);

            // Field order is the binary layout. Read must consume the fields in exactly this
            // sequence.
            writer.Write(this.ErrorCodeValue);

            if (this.Version == 1)
                writer.Write(this.Jitter ?? 0);
            else
                BinaryFileUtility.WriteNullable(writer, this.Jitter);

            writer.Write(this.PacketDropPct);
            writer.Write(this.PacketLossPct);
            writer.Write(this.RFactor);
            writer.Write(this.RFactor25Percentile);
            // Stores only the ticks. DateTimeKind is dropped, and the value reads back as
            // Unspecified.
            writer.Write(this.TimestampUtc.Ticks);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads Data from binary reader
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);

            // The branch on Version relies on base.Read having already set Version from the
            // stream.
            this.ErrorCodeValue = reader.ReadInt32();

            if (this.Version == 1)
                this.Jitter = reader.ReadUInt32();
            else
            {
                uint? value;
                BinaryFileUtility.ReadNullable(reader, out value);
                this.Jitter = value;
            }

            this.PacketDropPct = reader.ReadByte();
            this.PacketLossPct = reader.ReadByte();
            this.RFactor = reader.ReadByte();
            this.RFactor25Percentile = reader.ReadByte();
            // Rebuilt from the ticks alone, with Kind Unspecified, although the property name
            // implies UTC.
            this.TimestampUtc = new DateTime(reader.ReadInt64());

            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion

        #region COMPARERS AND COLAPSERS

        /// <summary>
        /// Compare To object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>-1 if this instance precedes the <paramref name="obj"/> parameter in the sort order or the object is not a record of this type; zero if this instance occurs in the same position in the sort order as the <paramref name="obj"/> parameter.</returns>
        public int CompareTo(object obj)
        {
            GlimpseEndpointNprobeRFactorRecord otherNProbeRFactor = obj as GlimpseEndpointNprobeRFactorRecord;

            // A null or foreign object returns -1, so this instance sorts before it. The
            // container's CompareTo returns 1 in the same case.
            return (otherNProbeRFactor != null) ? this.CompareTo(otherNProbeRFactor) : -1;
        }

        /// <summary>
        /// Compares to the specified other NProbe.
        /// </summary>
        /// <param name="other">The other NProbe.</param>
        /// <returns>-1 if this instance precedes the <paramref name="other"/> parameter in the sort order; zero if this instance occurs in the same position in the sort order as the <paramref name="other"/> parameter.</returns>
        public int CompareTo(GlimpseEndpointNprobeRFactorRecord other)
        {
            // Inside an instance method, this is never null.
            if (this == null && other == null)
                return 1;

            int retVal = 0;

            if (this != null && other != null)
            {
                // Orders records by timestamp only. A null other compares as equal, returning 0.
                retVal = this.TimestampUtc.CompareTo(other.TimestampUtc);
            }

            return retVal;
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(IGlimpseEndpointRecord other)
        {
            GlimpseEndpointNprobeRFactorRecord otherRecord = other as GlimpseEndpointNprobeRFactorRecord;

            return (otherRecord != null) && this.Equals(otherRecord);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(GlimpseEndpointNprobeRFactorRecord other)
        {
            // Compares AutoMember members only: the readings and the timestamp. The error code and
            // details record are ignored.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        #endregion COMPARERS AND COLAPSERS
        #endregion

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // The clone shares this record's details record instance, not a copy of it.
            return new GlimpseEndpointNprobeRFactorRecord(this.DetailsRecord, this);
        }
    }
}
