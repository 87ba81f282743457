/*
 * Groups a list of nProbe R-factor sample records under one shared details record and stores them
 * as one nested JSON object or a versioned binary list. The copy constructor, which Clone uses,
 * clones the list and sets TimestampUtc to the earliest sample's time, and CompareTo then orders
 * containers by that time. The container reports no metrics or dimensions of its own: its
 * aggregation members are fixed returns, and the values live in the records inside
 * NProbeRFactorRecords. Every constructor links DetailsRecord back to this instance through
 * EndpointRecord.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Monitor = MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using ProtoBuf;
#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable, DataContract]
    public class GlimpseEndpointNprobeRFactorContainerRecord :
        BaseVersionedDataAutoMember,
        IGlimpseEndpointRecord,
        IEquatable<GlimpseEndpointNprobeRFactorContainerRecord>
    {

        #region Constants

        /// <summary>
        /// Returned as CurrentVersion and used as the only allowed value in RandomizeVersion.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "GlimpseEndpointNprobeRFactorContainerRecord";

        /// <summary>
        /// Read and Write place every container field under this one top-level key, and the two
        /// sub-keys below sit inside that nested dictionary.
        /// </summary>
        public const string JsonKeyNprobeContainerObject = "nprobec";
        public const string JsonSubKeyNProbeRFactorRecords = "r";
        public const string JsonSubKeyErrorCodeValue = "err";

        private const int JsonDictionaryInitialSize = 14;

        /// <summary>
        /// RandomizeVersionKey is a const, so its value is ready here even though it is declared
        /// further down.
        /// </summary>
        internal static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new[]
        {
            (long)CurrentVersionValue
        });

        internal const string RandomizeVersionKey = ClassName + ".Version";

        #endregion

        #region Private Fields
        /// <summary>
        /// Every constructor sets this list, either to a new empty list or to a clone of the
        /// source, and the JSON and binary reads replace it through out or ref.
        /// </summary>
        private List<GlimpseEndpointNprobeRFactorRecord> _nProbeRFactorRecords;
        #endregion
        #region Properties
        [AutoMemberAttribute(DoRandomize = true, RndHasValuePercentage = 100)]
        [AutoMemberAttribute(RndName = "$Value", RndHasValuePercentage = 100)]
        public List<GlimpseEndpointNprobeRFactorRecord> NProbeRFactorRecords
        {
            get { return _nProbeRFactorRecords; }
            set { _nProbeRFactorRecords = value; }
        }

        #endregion
        #region Interface Properties
        /// <summary>
        /// Address, FinalAddress, Host and the URL members return null or zero, so a container
        /// never exposes a network target.
        /// </summary>
        public IPAddressStruct? Address => null;
        public override byte CurrentVersion => CurrentVersionValue;
        public GlimpseDetailsRecord DetailsRecord { get; set; }
        public int ErrorCodeValue { get; set; }
        public AvailableSyntheticErrorType ErrorType => AvailableSyntheticErrorType.None;
        public IPAddressStruct? FinalAddress => null;
        public bool HasInvalidInput { get; set; }
        public string Host => null;
        /// <summary>
        /// Falls back to 0 when DetailsRecord is null.
        /// </summary>
        public long InstantaneousId => DetailsRecord?.InstantaenousId ?? 0;

        public string InvalidDataLabel { get; set; }
        /// <summary>
        /// Null when DetailsRecord is null.
        /// </summary>
        public object Key => DetailsRecord?.Key;
        public string LabelPrefix => JsonKeyNprobeContainerObject;

        public AvailableMonitorType MonitorType
        {
            get
            {
                return AvailableMonitorType.NProbeTest;
            }
        }

        /// <summary>
        /// Both lists are built fresh and empty on every get, so adding to them changes nothing
        /// stored.
        /// </summary>
        public List<Monitor.AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<Monitor.AvailablePartitionTestReportMetricType>();
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>();
        /// <summary>
        /// The Read and Write methods in this class never touch this value; it stays
        /// DateTime.MinValue unless the copy constructor derives it from the records.
        /// </summary>
        public DateTime TimestampUtc { get; set; }
        public ulong UrlHashDJB2 => 0;
        public string Url => null;
        public string WebUrl => null;
        #endregion

        #region Constructors & Destructor
        public GlimpseEndpointNprobeRFactorContainerRecord()
        {
            DetailsRecord = new GlimpseDetailsRecord();
            // The back-link lets the details record reach the endpoint record that owns it.
            DetailsRecord.EndpointRecord = this;
            _nProbeRFactorRecords = new List<GlimpseEndpointNprobeRFactorRecord>();
            TimestampUtc = DateTime.MinValue;
        }

        public GlimpseEndpointNprobeRFactorContainerRecord(GlimpseDetailsRecord detailsRecord)
        {
            // A null argument is replaced by a new details record, so DetailsRecord is never null
            // right after construction.
            DetailsRecord = detailsRecord ?? new GlimpseDetailsRecord();
            DetailsRecord.EndpointRecord = this;
            _nProbeRFactorRecords = new List<GlimpseEndpointNprobeRFactorRecord>();
            TimestampUtc = DateTime.MinValue;
        }

        public GlimpseEndpointNprobeRFactorContainerRecord(GlimpseDetailsRecord detailsRecord, GlimpseEndpointNprobeRFactorContainerRecord copyFrom)
        {
            DetailsRecord = detailsRecord ?? new GlimpseDetailsRecord();
            // When Clone passes this instance's own DetailsRecord, that shared record's
            // EndpointRecord is moved to point at the new copy.
            DetailsRecord.EndpointRecord = this;
            // copyFrom must not be null; its list goes through the Clone extension into the new
            // backing field.
            copyFrom._nProbeRFactorRecords.Clone(out _nProbeRFactorRecords);
            ErrorCodeValue = copyFrom.ErrorCodeValue;
            HasInvalidInput = copyFrom.HasInvalidInput;
            InvalidDataLabel = copyFrom.InvalidDataLabel;
            // The Count check is needed because LINQ Min throws on an empty sequence. For example,
            // records stamped 10:05 and 10:02 give 10:02, and an empty list gives
            // DateTime.MinValue.
            TimestampUtc = NProbeRFactorRecords.Count > 0 ?
                NProbeRFactorRecords.Min(nFactorRecord =>
                {
                    return nFactorRecord.TimestampUtc;
                }) :
                DateTime.MinValue;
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
        public void PrepareForCache()
        {

        }

        /// <summary>
        /// Returns true for every metric type without reading the measurement.
        /// </summary>
        public bool AggregateMeasurement(
            IMeasurement measurement,
            AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            return true;
        }

        /// <summary>
        /// Returns null for every metric type.
        /// </summary>
        public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
        {
            return null;
        }

        public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            return null;
        }
        /// <summary>
        /// If the nested key is missing, Read changes nothing in this class, so doClear decides
        /// whether earlier values survive.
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

        #region Read & Write
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            // The nested value is used only when the key exists and holds a dictionary; otherwise
            // the error code and list keep their current values.
            if (reader.TryGetValue(JsonKeyNprobeContainerObject, out var jsonMeasurementResponse) &&
                jsonMeasurementResponse.IsDictionary)
            {
                var deserializer = new JsonDeserializer(jsonMeasurementResponse.DictionaryObject);
                ErrorCodeValue = deserializer.GetInt(JsonSubKeyErrorCodeValue);
                // The out parameter replaces the list reference, so any list a caller held earlier
                // is no longer the one in use.
                deserializer.GetListWithObjects(JsonSubKeyNProbeRFactorRecords, out _nProbeRFactorRecords);
            }
        }

        /// <summary>
        /// The list and error code go under the same two sub-keys that Read looks for inside the
        /// nested object.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var rfactorsAggregationFields = new Dictionary<string, JsonObject>();
            writer[JsonKeyNprobeContainerObject] = new JsonObject(rfactorsAggregationFields);
            var jsonSerializationUtility = new JsonSerializationBuilder(rfactorsAggregationFields);
            jsonSerializationUtility
                .AddEntry(JsonSubKeyNProbeRFactorRecords, _nProbeRFactorRecords)
                .AddEntry(JsonSubKeyErrorCodeValue, ErrorCodeValue);
        }

        /// <summary>
        /// Binary layout: the base header, then the record list, then an end marker. Read consumes
        /// them in the same order, and ErrorCodeValue is not part of it.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteList1(writer, _nProbeRFactorRecords);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            #region Read Begin Of Record Validation
            base.Read(reader);
            #endregion

            BinaryFileUtility.ReadList1(reader, ref _nProbeRFactorRecords);

            #region Read End Of Record Validation
            BinaryFileUtility.ReadEndOfRecord(reader);
            #endregion
        }
        #endregion
        #region IComparable
        /// <summary>
        /// Any object that is not a container, null included, returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is GlimpseEndpointNprobeRFactorContainerRecord record))
            {
                return 1;
            }
            return CompareTo(record);
        }
        /// <summary>
        /// Orders by TimestampUtc alone, so containers with the same earliest time compare as 0.
        /// </summary>
        private int CompareTo(GlimpseEndpointNprobeRFactorContainerRecord otherNprobeRecordContainer)
        {
            return TimestampUtc.CompareTo(otherNprobeRecordContainer.TimestampUtc);
        }
        #endregion

        #region IEquatable
        public bool Equals(IGlimpseEndpointRecord other)
        {
            return other is GlimpseEndpointNprobeRFactorContainerRecord recordToCompareTo
                   && Equals(recordToCompareTo);
        }

        public bool Equals(GlimpseEndpointNprobeRFactorContainerRecord other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// The copy shares this instance's DetailsRecord.
        /// </summary>
        public override object Clone()
        {
            return new GlimpseEndpointNprobeRFactorContainerRecord(DetailsRecord, this);
        }
        #endregion
    }
}
