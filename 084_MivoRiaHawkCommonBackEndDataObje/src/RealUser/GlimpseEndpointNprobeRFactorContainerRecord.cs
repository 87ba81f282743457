namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using MivoRia.Common.Core.DateTimeUtility;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Data;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
    using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
    using MivoRia.Hawk.Common.BackEndDataObjects.RealUser.PerformanceMetrics;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// Container record for the nprobe R-factor end-point data
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlimpseEndpointNprobeRFactorContainerRecord : BaseVersionedDataAutoMember, IGlimpseEndpointRecord, IEquatable<GlimpseEndpointNprobeRFactorContainerRecord>
    {
        #region INSTANCE VARIABLES

        /// <summary>
        /// Owned list of per-probe readings. Every constructor sets it to a new or cloned list, so
        /// it starts non-null, but JSON and binary reads overwrite it with whatever the
        /// deserializer yields.
        /// </summary>
        private List<GlimpseEndpointNprobeRFactorRecord> _nProbeRFactorRecords;
        /// <summary>
        /// Details record shared with this container. Every constructor points its EndpointRecord
        /// back at this instance, so the link runs both ways.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;

        #endregion

        #region FIELDS

        /// <summary>
        /// Container layout version. Raise it when the binary or JSON layout changes, so older
        /// payloads can still be told apart.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "GlimpseEndpointNprobeRFactorContainerRecord";

        /// <summary>
        /// Outer JSON key. Every container field is written inside a nested dictionary under this
        /// key, not at the top level of the record.
        /// </summary>
        public const string JsonKeyNprobeContainerObject = "nprobec";
        public const string JsonSubKeyNProbeRFactorRecords = "r";
        public const string JsonSubKeyErrorCodeValue = "err";

        private const int JsonDictionaryInitialSize = 14;

        internal const string RandomizeVersionKey = "GlimpseEndpointNprobeRFactorContainerRecord.Version";
        /// <summary>
        /// Randomization pins the version to the current value, so generated test records always
        /// use the newest layout.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Randomization always fills the list, and the "$Value" entry also makes every element
        /// present, so a random container never has a null list or null items.
        /// </summary>
        [AutoMember(DoRandomize = true, RndHasValuePercentage = 100)]
        [AutoMember(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<GlimpseEndpointNprobeRFactorRecord> NProbeRFactorRecords
        {
            get { return this._nProbeRFactorRecords; }
            set { this._nProbeRFactorRecords = value; }
        }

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
            get { return GlimpseEndpointNprobeRFactorContainerRecord.CurrentVersionValue; }
        }

        /// <summary>
        /// Gets the details record for this instance.
        /// </summary>
        /// <value>The details record.</value>
        public GlimpseDetailsRecord DetailsRecord
        {
            get { return this._detailsRecord; }
            set { this._detailsRecord = value; }
        }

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
        public object Key => this._detailsRecord?.Key;

        /// <summary>
        /// Gets the label prefix for this object.
        /// </summary>
        public string LabelPrefix
        {
            // The label prefix matches the outer JSON key, "nprobec". Each child record uses
            // "nprobe" instead.
            get { return GlimpseEndpointNprobeRFactorContainerRecord.JsonKeyNprobeContainerObject; }
        }

        /// <summary>
        /// Gets the type of the monitor.
        /// </summary>
        /// <value>The type of the monitor.</value>
        public AvailableMonitorType MonitorType
        {
            get { return AvailableMonitorType.GlimpseEndpointNProbeRFactor; }
        }

        /// <summary>
        /// Gets the registered metrics.
        /// </summary>
        /// <value>The registered metrics.</value>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // A new empty list on every call. The container registers no metrics of its own;
                // reports take metrics from the child records.
                List<AvailablePartitionTestReportMetricType> registeredMetrics = new List<AvailablePartitionTestReportMetricType>();
                return registeredMetrics;
            }
        }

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
                // A new empty list on every call, so callers can change the result without
                // affecting this instance.
                List<AvailableLightCustomReportNonDateKey> registereDimensions = new List<AvailableLightCustomReportNonDateKey>();
                return registereDimensions;
            }
        }

        /// <summary>
        /// Sets the timestamp for this instance
        /// </summary>
        /// <value></value>
        public DateTime TimestampUtc { get; set; }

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

        #endregion

        #region CONSTRUCTORS and DESTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="GlimpseEndpointNprobeRFactorContainerRecord"/> class.
        /// </summary>
        public GlimpseEndpointNprobeRFactorContainerRecord()
        {
            // Every container gets a details record, so Key and InstantaneousId can resolve
            // through it without a null details record.
            this._detailsRecord = new GlimpseDetailsRecord();
            // Back-link from details to endpoint. It must be set here, because the details record
            // has no other way to reach this container.
            this._detailsRecord.EndpointRecord = this;
            this._nProbeRFactorRecords = new List<GlimpseEndpointNprobeRFactorRecord>();
            // MinValue marks a container with no readings. It sorts before any real timestamp in
            // CompareTo.
            this.TimestampUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlimpseEndpointNprobeRFactorContainerRecord" /> class.
        /// </summary>
        /// <param name="detailsRecord">The details record.</param>
        public GlimpseEndpointNprobeRFactorContainerRecord(GlimpseDetailsRecord detailsRecord)
        {
            // A null argument is replaced with a fresh details record, so DetailsRecord is never
            // null after construction.
            this._detailsRecord = (detailsRecord != null) ? detailsRecord : new GlimpseDetailsRecord();
            // A details record passed in has its EndpointRecord reassigned to this instance.
            // Whatever container it pointed to before is unlinked.
            this._detailsRecord.EndpointRecord = this;
            this._nProbeRFactorRecords = new List<GlimpseEndpointNprobeRFactorRecord>();
            this.TimestampUtc = DateTime.MinValue;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="GlimpseEndpointNprobeRFactorContainerRecord" /> class.
        /// </summary>
        /// <param name="detailsRecord">The details record.</param>
        /// <param name="copyFrom">The copy from.</param>
        public GlimpseEndpointNprobeRFactorContainerRecord(GlimpseDetailsRecord detailsRecord, GlimpseEndpointNprobeRFactorContainerRecord copyFrom)
        {
            this._detailsRecord = (detailsRecord != null) ? detailsRecord : new GlimpseDetailsRecord();
            this._detailsRecord.EndpointRecord = this;

            // The child list is cloned rather than shared, so later edits to the copy's list leave
            // the source untouched. copyFrom must not be null.
            ObjectUtility.Clone(copyFrom._nProbeRFactorRecords, out this._nProbeRFactorRecords);
            this.ErrorCodeValue = copyFrom.ErrorCodeValue;
            this.HasInvalidInput = copyFrom.HasInvalidInput;
            this.InvalidDataLabel = copyFrom.InvalidDataLabel;
            // The container timestamp is the earliest child timestamp. For example, children at
            // 10:05 and 10:01 give 10:01; an empty list gives MinValue. The source container's own
            // TimestampUtc is not copied.
            this.TimestampUtc = (this.NProbeRFactorRecords.Count > 0) ? this.NProbeRFactorRecords.Min(nFactorRecord => nFactorRecord.TimestampUtc) : DateTime.MinValue;
        }

        #endregion CONSTRUCTORS and DESTRUCTORS

        #region GETTER METHODS

        /// <summary>
        /// Gets the version parameters as in the input or in the lates version values if the input is empty or doesn't exists
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Returns the caller's parameters when they carry a version; otherwise it falls back
            // to this type's current version under its own key.
            return RandomizeUtility.GetVersionParameters(version, parameters, GlimpseEndpointNprobeRFactorContainerRecord.CurrentVersionValue, GlimpseEndpointNprobeRFactorContainerRecord.RandomizeVersionKey);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Prepares for cache.
        /// </summary>
        public void PrepareForCache()
        { }

        /// <summary>
        /// Adds a measurement to the streaming aggregation
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="metricType">Type of the metric.</param>
        /// <param name="helperData">The helper data.</param>
        /// <returns></returns>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Always reports success without aggregating anything, because the container registers
            // no metrics.
            return true;
        }

        /// <summary>
        /// Gets the value of a metric
        /// </summary>
        /// <param name="metricType">Type of the metric.</param>
        /// <param name="helperData">The helper data.</param>
        /// <returns></returns>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            // Always null. The container exposes no metric values; the child records do.
            return null;
        }

        /// <summary>
        /// Gets the dimension key.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="delGenerateObject">The delegate generate object.</param>
        /// <returns></returns>
        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            return null;
        }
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
            // Clearing first gives a fresh read. Without it, fields absent from the input keep
            // their earlier values.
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

            JsonObject nProbeContainerObject;

            // If the outer key is missing, or is not a dictionary, the error code and the list
            // keep their current values.
            if (reader.TryGetValue(GlimpseEndpointNprobeRFactorContainerRecord.JsonKeyNprobeContainerObject, out nProbeContainerObject))
            {
                if (nProbeContainerObject.IsDictionary)
                {
                    JsonDeserializer deserializer = new JsonDeserializer(nProbeContainerObject.DictionaryObject);
                    // A missing "err" entry becomes 0.
                    this.ErrorCodeValue = deserializer.GetInt(GlimpseEndpointNprobeRFactorContainerRecord.JsonSubKeyErrorCodeValue, 0);
                    // Reads each child record from its own JSON dictionary and replaces the list
                    // reference.
                    deserializer.GetListWithObjects(GlimpseEndpointNprobeRFactorContainerRecord.JsonSubKeyNProbeRFactorRecords, out this._nProbeRFactorRecords, null, null, true);
                }
            }
        }

        /// <summary>
        /// Writes the data to a dictionary to facilitate serializing into the json
        /// </summary>
        /// <param name="writer">The dictionary.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            Dictionary<string, JsonObject> containerWriter = new Dictionary<string, JsonObject>();
            // The nested dictionary is attached to the writer before it is filled. Later entries
            // land in it because the reference is shared.
            writer[GlimpseEndpointNprobeRFactorContainerRecord.JsonKeyNprobeContainerObject] = new JsonObject(containerWriter);

            JsonSerializationBuilder serializer = new JsonSerializationBuilder(containerWriter);
            // Records go under "r", which must match the key Read uses.
            serializer.AddEntry(GlimpseEndpointNprobeRFactorContainerRecord.JsonSubKeyNProbeRFactorRecords, this._nProbeRFactorRecords)
                .AddEntry(GlimpseEndpointNprobeRFactorContainerRecord.JsonSubKeyErrorCodeValue, this.ErrorCodeValue);
        }



        #endregion

        #region BINARY IO METHODS

        /// <summary>
        /// Writes Data to the binary writer
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);

            // ErrorCodeValue and TimestampUtc are not part of the binary layout. After a binary
            // round trip they keep whatever the instance already held.
            BinaryFileUtility.WriteList1(writer, this._nProbeRFactorRecords);
            // The end-of-record marker must match ReadEndOfRecord in Read, so both sides stay
            // aligned.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads Data from binary reader
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);

            // The read order must mirror Write exactly: base fields, the list, then the end
            // marker.
            BinaryFileUtility.ReadList1(reader, ref this._nProbeRFactorRecords);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion

        #region COMPARERS AND COLAPSERS

        /// <summary>
        /// Compare To object.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>-1 if this is less than other, zero if they are equal, 1 if this is greater</returns>
        public int CompareTo(object obj)
        {
            // A null or non-container object counts as smaller, so this instance sorts after it.
            int retVal = 1;

            GlimpseEndpointNprobeRFactorContainerRecord otherNprobeRecordContainer = obj as GlimpseEndpointNprobeRFactorContainerRecord;

            if (otherNprobeRecordContainer != null)
                retVal = this.CompareTo(otherNprobeRecordContainer);

            return retVal;
        }

        /// <summary>
        /// Compares to the specified other nprobe record container by timestamp.
        /// </summary>
        /// <param name="otherNprobeRecordContainer">The other nprobe record container.</param>
        /// <returns></returns>
        private int CompareTo(GlimpseEndpointNprobeRFactorContainerRecord otherNprobeRecordContainer)
        {
            // Orders containers by timestamp only. Two containers with the same earliest time
            // compare as equal even if their contents differ.
            return this.TimestampUtc.CompareTo(otherNprobeRecordContainer.TimestampUtc);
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
            // A record of any other endpoint type is never equal to this one.
            GlimpseEndpointNprobeRFactorContainerRecord otherRecord = other as GlimpseEndpointNprobeRFactorContainerRecord;

            return (otherRecord != null) && this.Equals(otherRecord);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(GlimpseEndpointNprobeRFactorContainerRecord other)
        {
            // Equality covers AutoMember-marked members only. The details record, error code and
            // timestamp of the container are not compared.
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
            // The copy shares the same details record, and the constructor re-points that record's
            // EndpointRecord at the copy, taking the link away from the original.
            return new GlimpseEndpointNprobeRFactorContainerRecord(this._detailsRecord, this);
        }
    }
}
