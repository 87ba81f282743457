/*
 * Describes one metric of a data view, such as its metric type, an associated id or key, optional
 * numeric filter bounds and flag bits, and moves it between storage formats. It can be built from
 * the database entity, copied, or randomized, and it is written and read as short-keyed JSON, as
 * BSON for versions above 2, or as a fixed binary layout for versions 1 and 2. Setting
 * AssociatedKey also rebuilds a JsonPath, so every load path goes through that setter. IsFiltered
 * uses the filter bounds and the FilterExclude flag to test a value; the monitor methods render
 * the fields as HTML tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder used to send and receive DataViewMetric table.
    /// </summary>
    [DataContract]
    public class FeederDataViewMetric : BaseVersionedData, ICloneable, IComparable<FeederDataViewMetric>, IDataValidator, IEquatable<FeederDataViewMetric>, IKey, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public bool IsSessionTermination
        {
            get
            {
                // True only for the ten status-style metric types listed below; any other type,
                // including an unset type of 0, gives false.
                switch (_metricType)
                {
                    case AvailablePartitionTestReportMetricType.HttpInitiatorStatus:
                    case AvailablePartitionTestReportMetricType.HttpInitiatorStatusCategory:
                    case AvailablePartitionTestReportMetricType.HttpInitiatorStatusStep:
                    case AvailablePartitionTestReportMetricType.HttpInitiatorStatusGroup:
                    case AvailablePartitionTestReportMetricType.HttpInitiatorStatusVersion:
                    case AvailablePartitionTestReportMetricType.HttpStatus:
                    case AvailablePartitionTestReportMetricType.HttpStatusGroup:
                    case AvailablePartitionTestReportMetricType.McastStatus:
                    case AvailablePartitionTestReportMetricType.MediaStatus:
                    case AvailablePartitionTestReportMetricType.ProbeAgentStatus:
                        return true;
                }

                return false;
            }
        }

        #region Constructors

        public FeederDataViewMetric()
        { }

        public FeederDataViewMetric(Int64 id)
        {
            Id = id;
        }

        /// <summary>
        /// Builds the object from the database entity. A null MetricFlags becomes 0 (no flags), and
        /// AssociatedKey goes through its setter so the JsonPath is built too.
        /// </summary>
        public FeederDataViewMetric(DataViewMetric data)
        {
            AssociatedId = data.AssociatedId;
            AssociatedKey = data.AssociatedKey;
            ChangeDate = data.ChangeDate;
            FilterMax = data.FilterMax;
            FilterMin = data.FilterMin;
            Id = data.Id;
            MetricFlags = (AvailableDataViewMetricFlags)data.MetricFlags.GetValueOrDefault();
            MetricType = (AvailablePartitionTestReportMetricType)data.MetricTypeId;
        }

        /// <summary>
        /// Fields are assigned directly, except AssociatedKey, which goes through the setter so
        /// this instance builds its own JsonPath from the key.
        /// </summary>
        public FeederDataViewMetric(FeederDataViewMetric copyFrom) : base(copyFrom)
        {
            _associatedId = copyFrom._associatedId;
            AssociatedKey = copyFrom._associatedKey;
            _changeDate = copyFrom._changeDate;
            _filterMax = copyFrom._filterMax;
            _filterMin = copyFrom._filterMin;
            _id = copyFrom._id;
            _metricFlags = copyFrom._metricFlags;
            _metricType = copyFrom._metricType;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Used to hold methodology specific result.
        /// </summary>
        public IMeasurement MeasurementObject { get; set; }

        /// <summary>
        /// Used to hold methodology specific result type.
        /// </summary>
        public MeasurementType MeasurementTypeValue { get; set; }

        [DataMember]
        public int? AssociatedId
        {
            get { return _associatedId; }
            set { _associatedId = value; }
        }

        [DataMember]
        public string AssociatedKey
        {
            get { return _associatedKey; }
            set
            {
                // The key is stored through ConfigParameter.SetMember with a limit of 32 and the
                // randomize key. The JsonPath is then rebuilt from the value that was actually
                // stored, so _jsonPath always matches _associatedKey. Assigning _associatedKey
                // directly anywhere else would leave the path stale.
                ConfigParameter.SetMember(ref _associatedKey, value, 32, RandomizeAssociatedKeyKey); 
                _jsonPath = JsonPath.Create(_associatedKey);
            }
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMember]
        public float? FilterMax
        {
            get { return _filterMax; }
            set { _filterMax = value; }
        }

        [DataMember]
        public float? FilterMin
        {
            get { return _filterMin; }
            set { _filterMin = value; }
        }

        public bool HasFilter
        {
            // A filter counts as present if either bound is set; a missing bound is left open in
            // IsFiltered.
            get { return _filterMin.HasValue || _filterMax.HasValue; }
        }

        [DataMember]
        public Int64 Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Not serialized on its own, because it only reads and writes a bit of MetricFlags, which
        /// is serialized.
        /// </summary>
        [IgnoreDataMember]
        public bool IsFilterExclude
        {
            get
            {
                return GetFlag(AvailableDataViewMetricFlags.FilterExclude);
            }
            set
            {
                SetFlag(AvailableDataViewMetricFlags.FilterExclude, value);
            }
        }

        [IgnoreDataMember]
        public bool IsFilterOnly
        {
            get
            {
                return GetFlag(AvailableDataViewMetricFlags.FilterOnly);
            }
            set
            {
                SetFlag(AvailableDataViewMetricFlags.FilterOnly, value);
            }
        }

        public JsonPath JsonPathObject
        {
            get { return _jsonPath; }
        }


        [DataMember]
        public AvailableDataViewMetricFlags MetricFlags
        {
            get { return _metricFlags; }
            set { _metricFlags = value; }
        }

        [DataMember]
        public AvailablePartitionTestReportMetricType MetricType
        {
            get { return _metricType; }
            set { _metricType = value; }
        }

        /// <summary>
        /// Selects the storage layout: version 1 is the binary layout without AssociatedKey,
        /// version 2 adds the key, and versions above 2 use BSON.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity
        {
            get { return 17; }
        }

        public object Key
        {
            // Identity is the Id alone, boxed as a long.
            get { return _id; }
        }

        #endregion


        #region Methods

        public const string ClassName = "FeederDataViewMetric";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAssociatedIdKey = ClassName + ".AssociatedId";
        public const string RandomizeAssociatedKeyKey = ClassName + ".AssociatedKey";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeFilterMaxKey = ClassName + ".FilterMax";
        public const string RandomizeFilterMinKey = ClassName + ".FilterMin";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeMetricFlagsKey = ClassName + ".MetricFlags";
        public const string RandomizeMetricTypeIdKey = ClassName + ".MetricTypeId";

        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
        static readonly RandomizeParameter RandomizeAssociatedId = new RandomizeParameter(RandomizeAssociatedIdKey, 1, 100);
        static readonly RandomizeParameter RandomizeAssociatedKey = new EnglishStringRandomizeParameter(RandomizeAssociatedKeyKey, RandomizeStringCase.MixedCase, 3, 8);
        static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        /// <summary>
        /// Zero entries stand for "no bound", because Randomize turns a 0 into null.
        /// </summary>
        static readonly RandomizeParameter RandomizeFilterMax = new RandomizeParameter(RandomizeFilterMaxKey, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 1000L, 5000L, 10000L);
        static readonly RandomizeParameter RandomizeFilterMin = new RandomizeParameter(RandomizeFilterMinKey, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 100L, 250L, 500L);
        static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);
        /// <summary>
        /// Three zeros and a 1 as the flag candidates.
        /// </summary>
        static readonly RandomizeParameter RandomizeMetricFlags = new RandomizeParameter(RandomizeMetricFlagsKey, 0L, 0L, 0L, 1L);
        static readonly RandomizeParameter RandomizeMetricTypeId = new RandomizeParameter(RandomizeMetricTypeIdKey, 1, 10);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Hands the version key and the current version to RandomizeUtility, so parameter sets
            // can be fitted to an older version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetMetricKey(AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportMetricDataType dataType, int? associatedId = null, string associatedKey = null, bool isSampled = false, AvailableLightCustomReportNonDateKey? dimensionType = null)
        {
            // Joins six fields with '|'. The associated id appears only when it is positive,
            // otherwise the field is empty; a null key is also empty; sampled is 1 or 0; a missing
            // dimension is 0. For example, type 5, data type 2, id 0, key "abc", sampled and no
            // dimension give "5|2||abc|1|0".
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}|{4}|{5}", (int)metricType, (int)dataType, (associatedId.HasValue && (0 < associatedId.Value)) ? associatedId.Value.ToString(CultureInfo.InvariantCulture) : null, associatedKey, (isSampled ? 1 : 0), dimensionType.HasValue ? (int)dimensionType.Value : 0);
        }

        /// <summary>
        /// Check if data is valid.
        /// </summary>
        public bool IsDataValid()
        {
            // Valid when the Id is positive and ChangeDate has been set. In addition, at least one
            // identifying value must be present: a positive metric type, a positive associated id,
            // or a non-empty associated key. A record with type 0 and no associated id or key
            // fails.
            return ((0 < _id)
                && ((0 < (int)_metricType) || ((0 < (_associatedId ?? 0)) || (!String.IsNullOrEmpty(_associatedKey)))) && (!_changeDate.Equals(DateTime.MinValue)));
        }

        /// <summary>
        /// Create a copy.
        /// </summary>
        public object Clone()
        {
            return new FeederDataViewMetric(this);
        }

        /// <summary>
        /// Derived from _associatedKey by the AssociatedKey setter; it is never set anywhere else.
        /// </summary>
        private JsonPath _jsonPath;

        /// <summary>
        /// Read and Write share these names, so data written under one name is found again only
        /// under the same name.
        /// </summary>
        private const string JsonKeyAssociatedId = "AI";
        private const string JsonKeyAssociatedKey = "AK";
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyFilterMax = "FM";
        private const string JsonKeyFilterMin = "F";
        private const string JsonKeyId = "ID";
        private const string JsonKeyMetricFlags = "MF";
        private const string JsonKeyMetricType = "MT";
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder boa = new JsonSerializationBuilder(writer);
            // Each value is passed together with its default. Flags and metric type are widened to
            // long for writing; Read narrows them again.
            boa
                .AddEntry(JsonKeyAssociatedId, _associatedId, null)
                .AddEntry(JsonKeyAssociatedKey, _associatedKey, null)
                .AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
                .AddEntry(JsonKeyFilterMax, _filterMax, null)
                .AddEntry(JsonKeyFilterMin, _filterMin, null)
                .AddEntry(JsonKeyId, _id, 0L)
                .AddEntry(JsonKeyMetricFlags, (long)_metricFlags, 0L)
                .AddEntry(JsonKeyMetricType, (long)_metricType, 0L);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer boa = new JsonDeserializer(reader);
            // AssociatedKey is assigned through the property so the JsonPath follows the key that
            // was read; the other fields are set directly. The metric type is read as a short and
            // the flags as an int.
            _associatedId = boa.GetIntNullable(JsonKeyAssociatedId, null);
            AssociatedKey = boa.GetString(JsonKeyAssociatedKey, null);
            _changeDate = boa.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _filterMax = boa.GetFloatNullable(JsonKeyFilterMax, null);
            _filterMin = boa.GetFloatNullable(JsonKeyFilterMin, null);
            _id = boa.GetLong(JsonKeyId, 0L);
            _metricFlags = (AvailableDataViewMetricFlags)boa.GetInt(JsonKeyMetricFlags, 0);
            _metricType = (AvailablePartitionTestReportMetricType)boa.GetShort(JsonKeyMetricType, 0);
        }

        public int CompareTo(FeederDataViewMetric other)
        {
            // Orders by metric type only, so two metrics of the same type compare as equal even
            // when their Ids differ.
            return _metricType.CompareTo(other._metricType);
        }

        /// <summary>
        /// Serialize data member(s) into binary writer.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // The base data is written first; the Version it holds then decides the layout of the
            // rest.
            base.Write(writer);
            var version = Version;
            if (version > 2)
            {
                JsonObject.WriteBson(this, writer, true, CurrentVersion);
            }
            else
            {
                // Legacy layout: the field order here must match Read exactly. The metric type is
                // cut to one byte, and FilterMin comes before FilterMax.
                writer.Write(_id);
                writer.Write((byte)_metricType);
                BinaryFileUtility.WriteNullable(writer, _associatedId);
                writer.Write((int)_metricFlags);
                BinaryFileUtility.WriteNullable(writer, _filterMin);
                BinaryFileUtility.WriteNullable(writer, _filterMax);
                BinaryFileUtility.WriteDateTime(writer, _changeDate);
                if (version > 1)
                {
                    // Only version 2 records carry the key; version 1 records end after the date.
                    BinaryFileUtility.WriteVarString1(writer, _associatedKey);
                }
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        /// Create data member(s) from binary reader.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // Base data is read first, so Version reflects the stored record before the layout is
            // chosen.
            base.Read(reader);
            var version = Version;
            if (version > 2)
            {
                JsonObject.ReadBson(this, reader, true);
            }
            else
            {
                // Mirrors the legacy order in Write; a change on one side without the other
                // misaligns every later field.
                _id = reader.ReadInt64();
                _metricType = (AvailablePartitionTestReportMetricType)reader.ReadByte();
                BinaryFileUtility.ReadNullable(reader, out _associatedId);
                _metricFlags = (AvailableDataViewMetricFlags)reader.ReadInt32();
                BinaryFileUtility.ReadNullable(reader, out _filterMin);
                BinaryFileUtility.ReadNullable(reader, out _filterMax);
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
                string associatedKey = null;
                if (version > 1)
                {
                    BinaryFileUtility.ReadVarString1(reader, ref associatedKey);
                }
                // Assigned through the property even when it is null (version 1), so the JsonPath
                // is reset rather than kept from earlier contents.
                AssociatedKey = associatedKey;
                BinaryFileUtility.ReadEndOfRecord(reader);
            }
        }

        /// <summary>
        /// Write monitor header into an html.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter wrt = new HtmlWriter();

            // Opens the table and writes only the header row. Rows from GetMonitorContentPivoted
            // follow in the same column order, so the two methods must change together.
            wrt
                .Table()
                .Tr()
                .Th("Version")
                .Th(JsonKeyId)
                .Th("Metric-Type")
                .Th("Associated-ID")
                .Th("Associated-Key")
                .Th("Metric-Flags")
                .Th("Filter-Min")
                .Th("Filter-Max")
                .Th("Change-Date (UTC)")
                .TrEnd();

            return wrt.ToString();
        }

        /// <summary>
        /// Write monitor content into an html.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter wrt = new HtmlWriter();

            wrt
                .TableKeyValueRecord("Version", Version)
                .TableKeyValueRecord(JsonKeyId, _id)
                .TableKeyValueRecord("Metric-Type", _metricType)
                .TableKeyValueRecord("Associated-ID", _associatedId)
                .TableKeyValueRecord("Associated-Key", _associatedKey)
                .TableKeyValueRecord("Metric-Flags", EnumerationUtility.GetBitFlagsString<AvailableDataViewMetricFlags>((long)_metricFlags, false, true))
                .TableKeyValueRecord("Filter-Min", _filterMin)
                .TableKeyValueRecord("Filter-Max", _filterMax)
                .TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.DateTime))
                ;

            return wrt.ToString();
        }

        /// <summary>
        /// Write monitor content into a pivoted html.
        /// </summary>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter wrt = new HtmlWriter();

            // One table row per metric, in the column order of GetMonitorHeaderPivoted.
            wrt
                .Tr()
                .Td(Version, HtmlWriter.TdAlign.Center)
                .Td(_id, HtmlWriter.TdAlign.Right)
                .Td(_metricType)
                .Td(_associatedId, HtmlWriter.TdAlign.Right)
                .Td(_associatedKey)
                .Td(EnumerationUtility.GetBitFlagsString<AvailableDataViewMetricFlags>((long)_metricFlags, false, true))
                .Td(_filterMin)
                .Td(_filterMax)
                .Td(_changeDate.GetString(DateTimeUtility.Format.DateTime))
                .TrEnd();

            return wrt.ToString();
        }

        public bool Equals(FeederDataViewMetric other)
        {
            // Compares the base data and every stored field. The filter bounds are compared
            // through ObjectUtility.Equals, which handles their nullable values; the Clone test
            // relies on these values coming out equal.
            var equals = base.Equals(other)
                && _id.Equals(other._id)
                && _metricType.Equals(other._metricType)
                && _associatedId.Equals(other._associatedId)
                && String.Equals(_associatedKey, other._associatedKey)
                && _metricFlags.Equals(other._metricFlags)
                && ObjectUtility.Equals(_filterMin, other._filterMin)
                && ObjectUtility.Equals(_filterMax, other._filterMax)
                && _changeDate.Equals(other._changeDate);

            return equals;
        }

        /// <summary>
        /// Randomize object.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is chosen first because later steps depend on it: the metric type width
            // and whether a key is generated.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;

            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);

            _metricType = (AvailablePartitionTestReportMetricType)RandomizeUtility.RandomShort(parameters, RandomizeMetricTypeId);
            if (version < 4)
            {
                // Below version 4 the type is cut to a byte, for example 300 becomes 44, matching
                // the legacy one-byte type field.
                _metricType = (AvailablePartitionTestReportMetricType)(byte)_metricType;
            }

            _associatedId = null;
            // An associated id or key is generated only when the metric type is 0; this keeps such
            // records able to pass IsDataValid. A drawn id of 0 becomes null.
            if (0 == (int)_metricType)
            {
                _associatedId = RandomizeUtility.RandomInt(parameters, RandomizeAssociatedId);
                if (0 == _associatedId.Value)
                {
                    _associatedId = null;
                }
            }

            _metricFlags = (AvailableDataViewMetricFlags)RandomizeUtility.RandomInt(parameters, RandomizeMetricFlags);

            _filterMax = RandomizeUtility.RandomInt(parameters, RandomizeFilterMax);
            // A drawn 0 means no bound, for example seven of the ten FilterMax candidates.
            if (0f == _filterMax.Value)
            {
                _filterMax = null;
            }
            _filterMin = RandomizeUtility.RandomInt(parameters, RandomizeFilterMin);
            if (0f == _filterMin.Value)
            {
                _filterMin = null;
            }
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            string associatedKey = null;
            // Version 1 has no key in its binary layout, so no key is generated for it.
            if ((version > 1) && (0 == (int)_metricType))
            {
                associatedKey = RandomizeUtility.RandomString(parameters, RandomizeAssociatedKey);
            }
            // Set through the property so the JsonPath matches the key.
            AssociatedKey = associatedKey;
        }

        public bool IsFiltered(double value)
        {
            // Both bounds are inclusive and a missing bound is open. The float bounds widen to
            // double for the comparison. For example, with min 100 and max 500, the values 100 and
            // 500 pass and 50 fails.
            var result = ((!_filterMin.HasValue || (_filterMin.Value <= value)) && (_filterMax.HasValue ? (_filterMax.Value >= value) : true));
            // FilterExclude turns the test around: with the same bounds, 50 now passes and 500
            // fails.
            if (IsFilterExclude)
            {
                result = !result;
            }
            return result;
        }

        private AvailableDataViewMetricFlags _metricFlags;

        private AvailablePartitionTestReportMetricType _metricType;

        private float? _filterMax;

        private float? _filterMin;

        private int? _associatedId;


        private long _id;

        private DateTime _changeDate;

        private string _associatedKey;


        public bool GetFlag(AvailableDataViewMetricFlags flags)
        {
            // True if any of the given bits is set, not only if all of them are.
            return 0 < (_metricFlags & flags);
        }

        public void SetFlag(AvailableDataViewMetricFlags flags, bool add)
        {
            if (add)
            {
                _metricFlags |= flags;
            }
            else
            {
                // Subtracting only the bits that are actually set clears exactly those bits. For
                // example, flags 101 cleared with 100 gives 101 − 100 = 001; bits that were not
                // set are left as they are.
                _metricFlags -= (_metricFlags & flags);
            }
        }
        #endregion
    }
}
