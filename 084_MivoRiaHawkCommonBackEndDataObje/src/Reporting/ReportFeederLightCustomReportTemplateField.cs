using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// [ReportFeederLightCustomReportTemplateField].
    /// </summary>
    /// <seealso cref="BaseVersionedData"/>
    /// <seealso cref="ICloneable"/>
    /// <seealso cref="IComparable{T}"/>
    /// <seealso cref="IEquatable{T}"/>
    /// <seealso cref="IKey"/>
    /// <seealso cref="IMonitorHeaderContentFooterPivoted"/>
    /// <seealso cref="IRandomize"/>
    [DataContract, Serializable()]
    public class ReportFeederLightCustomReportTemplateField :
        BaseVersionedData,
        ICloneable,
        IComparable<ReportFeederLightCustomReportTemplateField>,
        IEquatable<ReportFeederLightCustomReportTemplateField>,
        IKey,
        IMonitorHeaderContentFooterPivoted,
        IRandomize
    {
        #region Fields

        private long _id;
        private long _monitorTypeBitFlags;
        private AvailablePartitionTestReportMetricType _metricType;
        private AvailablePartitionTestReportMetricDataType _dataType;
        private int _customTestDataElementId;
        private bool _isAdditionalSummary;
        private byte _orderNumber;
        private DateTime _changeDate;
        private float _dataTypeModifier;
        private AvailablePartitionTestReportMetricDerivativeType _derivativeType;
        private AvailablePartitionTestReportMetricHistogramDataType _histogramDataType;
        private int? _flags;
        private string _customTestDataElementKey;

        #endregion

        #region Properties

        /// <summary>
        ///   ChangeDate.
        /// </summary>
        [DataMember]
        public DateTime ChangeDate
        {
            get
            {
                return _changeDate;
            }

            set
            {
                _changeDate = value;
            }
        }

        /// <summary>
        ///   Get or set <see cref="CustomTestDataElementId"/> (0 based value, i.e. 0 for Custom Test Data 10 element).
        /// </summary>
        [DataMember]
        public int CustomTestDataElementId
        {
            get
            {
                return _customTestDataElementId;
            }

            set
            {
                // Negative values are clamped to 0; for example -3 is stored as 0. Constructors
                // and deserialization assign the field directly and do not apply this clamp.
                _customTestDataElementId = 0 < value ? value : 0;
            }
        }

        /// <summary>
        ///   CustomTestDataElementKey.
        /// </summary>
        [DataMember]
        public string CustomTestDataElementKey
        {
            get
            {
                return _customTestDataElementKey;
            }

            set
            {
                // The value is passed on with a limit of 32 and the randomize key for this member.
                ConfigParameter.SetMember(ref _customTestDataElementKey, value, 32, RandomizeCustomTestDataElementKeyKey);
            }
        }

        /// <summary>
        ///   DataType.
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricDataType DataType
        {
            get
            {
                return _dataType;
            }

            set
            {
                _dataType = value;
            }
        }

        /// <summary>
        ///   Data type modifier.
        /// </summary>
        /// <remarks>
        ///   Currently used for percentile.
        /// </remarks>
        [DataMember]
        public float DataTypeModifier
        {
            get
            {
                return _dataTypeModifier;
            }

            set
            {
                _dataTypeModifier = value;
            }
        }

        /// <summary>
        ///   DerivativeType.
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricDerivativeType DerivativeType
        {
            get
            {
                return _derivativeType;
            }

            set
            {
                _derivativeType = value;
            }
        }

        /// <summary>
        ///   Field bit flags.
        /// </summary>
        [DataMember]
        public int? Flags
        {
            get
            {
                return _flags;
            }

            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// Whether this field is sorted as ascending in the pivot chart for the partition aggregate report type LightCustomGraphPivot and LightCustomPieChartPivot.
        /// </summary>
        [IgnoreDataMember]
        public bool HasFlagSortByAscending
        {
            get
            {
                return HasFlag(AvailableLightCustomTemplateFieldFlagsBitWise.LightCustomReportTemplateFieldIsSortByAscending);
            }

            set
            {
                SetFlag(AvailableLightCustomTemplateFieldFlagsBitWise.LightCustomReportTemplateFieldIsSortByAscending, value);
            }
        }

        /// <summary>
        /// Whether this field is sorted as descending in the pivot chart for the partition aggregate report type LightCustomGraphPivot and LightCustomPieChartPivot.
        /// </summary>
        [IgnoreDataMember]
        public bool HasFlagSortByDescending
        {
            get
            {
                return HasFlag(AvailableLightCustomTemplateFieldFlagsBitWise.LightCustomReportTemplateFieldIsSortByDescending);
            }

            set
            {
                SetFlag(AvailableLightCustomTemplateFieldFlagsBitWise.LightCustomReportTemplateFieldIsSortByDescending, value);
            }
        }

        /// <summary>
        ///   Identity.
        /// </summary>
        [DataMember]
        public long Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        /// <summary>
        ///   Determines if it is part of the additional summary tab to display on the report.
        /// </summary>
        [DataMember]
        public bool IsAdditionalSummary
        {
            get
            {
                return _isAdditionalSummary;
            }

            set
            {
                _isAdditionalSummary = value;
            }
        }

        /// <summary>
        ///   MetricType.
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricType MetricType
        {
            get
            {
                return _metricType;
            }

            set
            {
                _metricType = value;
            }
        }

        /// <summary>
        ///   Order number (specified by the user, it can be multiple field with the same order number).
        /// </summary>
        [DataMember]
        public byte OrderNumber
        {
            get
            {
                return _orderNumber;
            }

            set
            {
                _orderNumber = value;
            }
        }

        /// <summary>
        /// Monitor type bit flags.
        /// </summary>
        [DataMember]
        public long MonitorTypeBitFlags
        {
            get
            {
                return _monitorTypeBitFlags;
            }

            set
            {
                _monitorTypeBitFlags = value;
            }
        }

        /// <summary>
        /// Identifies the data type of the histogram graphs.
        /// </summary>
        [DataMember]
        public AvailablePartitionTestReportMetricHistogramDataType HistogramDataType
        {
            get
            {
                return _histogramDataType;
            }

            set
            {
                _histogramDataType = value;
            }
        }
        #endregion

        #region BaseVersioned Overridables

        public override byte CurrentVersion
        {
            get
            {
                // Derivative type
                // Data type modifier
                // Field bit flags
                // Histogram data type
                return 10;
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 23;
            }
        }

        #endregion
        #region IKey Members

        public object Key
        {
            get
            {
                return _id;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="ReportFeederLightCustomReportTemplateField" />
        ///   class.
        /// </summary>
        public ReportFeederLightCustomReportTemplateField()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="ReportFeederLightCustomReportTemplateField" />
        ///   class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="monitorTypeBitFlags">The monitor type bit flags.</param>
        /// <param name="metricType">The metric type.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="derivativeType">The derivative type.</param>
        /// <param name="customTestDataElementId">The custom test data element identifier.</param>
        /// <param name="dataTypeModifier">The data type modifier.</param>
        /// <param name="isAdditionalSummary">if set to <c>true</c> [is additional summary].</param>
        /// <param name="flags">Field bit flags.</param>
        /// <param name="histogramDataType">Type of the histogram data.</param>
        public ReportFeederLightCustomReportTemplateField(
            long id,
            long monitorTypeBitFlags,
            AvailablePartitionTestReportMetricType metricType,
            AvailablePartitionTestReportMetricDataType dataType,
            AvailablePartitionTestReportMetricDerivativeType derivativeType,
            int customTestDataElementId,
            float dataTypeModifier,
            bool isAdditionalSummary,
            int? flags = null,
            AvailablePartitionTestReportMetricHistogramDataType histogramDataType = AvailablePartitionTestReportMetricHistogramDataType.None,
            string customTestDataElementKey = null)
        {
            _id = id;
            _monitorTypeBitFlags = monitorTypeBitFlags;
            _metricType = metricType;
            _dataType = dataType;
            _derivativeType = derivativeType;
            _customTestDataElementId = customTestDataElementId;
            _isAdditionalSummary = isAdditionalSummary;
            _dataTypeModifier = dataTypeModifier;
            _flags = flags;
            _histogramDataType = histogramDataType;
            // The key is assigned through the property so the setter's rules apply; every other
            // argument is stored exactly as passed, and the order number and change date keep
            // their defaults.
            CustomTestDataElementKey = customTestDataElementKey;
        }

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="ReportFeederLightCustomReportTemplateField" />
        ///   class.
        /// </summary>
        /// <param name="data">The data.</param>
        public ReportFeederLightCustomReportTemplateField(Common.DataObjectsEF.LightCustomReportTemplateField data)
        {
            _changeDate = data.ChangeDate;
            // Null database columns turn into 0 for the element id, derivative, metric, modifier
            // and histogram fields; flags keep their null.
            _customTestDataElementId = data.CustomTestDataElementId.GetValueOrDefault();
            // The key goes through the property setter, so it gets the same handling as any other
            // assigned key.
            CustomTestDataElementKey = data.CustomTestDataElementKey;
            // Enum values are cast straight from the stored ids, so an id with no matching enum
            // member is kept as a bare number.
            _dataType = (AvailablePartitionTestReportMetricDataType)data.DataTypeId;
            _derivativeType = (AvailablePartitionTestReportMetricDerivativeType)data.DerivativeTypeId.GetValueOrDefault();
            _id = data.Id;
            _isAdditionalSummary = data.IsAdditionalSummary;
            _metricType = (AvailablePartitionTestReportMetricType)data.MetricTypeId.GetValueOrDefault();
            _orderNumber = data.OrderNumber;
            _monitorTypeBitFlags = data.MonitorTypeBitFlags;
            _dataTypeModifier = data.DataTypeModifier.GetValueOrDefault();
            _flags = data.FieldBitFlags;
            _histogramDataType = (AvailablePartitionTestReportMetricHistogramDataType)data.HistogramDataTypeId.GetValueOrDefault();
        }

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="ReportFeederLightCustomReportTemplateField" />
        ///   class.
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        public ReportFeederLightCustomReportTemplateField(ReportFeederLightCustomReportTemplateField copyFrom) : base(copyFrom)
        {
            // Every field is copied, including the base data handled by the base constructor, so
            // the copy is equal to the source under Equals.
            _changeDate = copyFrom._changeDate;
            _customTestDataElementId = copyFrom._customTestDataElementId;
            _customTestDataElementKey = copyFrom._customTestDataElementKey;
            _dataType = copyFrom._dataType;
            _derivativeType = copyFrom._derivativeType;
            _id = copyFrom._id;
            _isAdditionalSummary = copyFrom._isAdditionalSummary;
            _metricType = copyFrom._metricType;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _orderNumber = copyFrom._orderNumber;
            _dataTypeModifier = copyFrom._dataTypeModifier;
            _flags = copyFrom._flags;
            _histogramDataType = copyFrom._histogramDataType;
        }
        #endregion
        #region Randomize Integration

        /// <summary>
        /// Gets the version parameters for randomize for the startup file in a semicolon comma format.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters currently set.</param>
        /// <returns>The parameters with the defaulted version parameters set.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The version default of 10 must stay equal to CurrentVersion so generated data uses
            // the newest layout unless a version is given.
            return RandomizeUtility.GetVersionParameters(version, parameters, 10, RandomizeVersionKey);
        }

        #endregion
        #region Interface ICloneable

        /// <summary>
        ///   Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        ///   A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The clone is built by the copy constructor, so any new field must be added there to
            // be cloned.
            return new ReportFeederLightCustomReportTemplateField(this);
        }
        #endregion
        #region BaseVersioned Serialization

        /// <summary>
        ///   JSON based serialization.
        /// </summary>
        /// <param name="writer"> JSON field data. </param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // These keys are the stored layout for version 8 and later, because binary Write sends
            // this same dictionary as BSON; renaming a key makes older stored data unreadable.
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyCustomTestDataElementId, _customTestDataElementId)
                .AddEntry(JsonKeyCustomTestDataElementKey, _customTestDataElementKey)
                .AddEntry(JsonKeyDataType, (long)_dataType)
                .AddEntry(JsonKeyDataTypeModifier, _dataTypeModifier)
                .AddEntry(JsonKeyDerivativeType, (long)_derivativeType)
                .AddEntry(JsonKeyFlags, _flags)
                .AddEntry(JsonKeyHistogramDataType, (long)_histogramDataType)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsAdditionalSummary, _isAdditionalSummary)
                .AddEntry(JsonKeyMetricType, (long)_metricType)
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
                .AddEntry(JsonKeyOrderNumber, _orderNumber);
        }

        /// <summary>
        ///   JSON based deserialization.
        /// </summary>
        /// <param name="reader"> JSON field data. </param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Every key written by the JSON Write is read back here; the key names have to stay
            // identical on both sides.
            JsonDeserializer d = new JsonDeserializer(reader);
            _changeDate = d.GetDateTime(JsonKeyChangeDate);
            _customTestDataElementId = d.GetInt(JsonKeyCustomTestDataElementId);
            _customTestDataElementKey = d.GetString(JsonKeyCustomTestDataElementKey);
            _dataType = (AvailablePartitionTestReportMetricDataType)d.GetByte(JsonKeyDataType);
            _dataTypeModifier = d.GetFloat(JsonKeyDataTypeModifier);
            _derivativeType = (AvailablePartitionTestReportMetricDerivativeType)d.GetByte(JsonKeyDerivativeType);
            _flags = d.GetIntNullable(JsonKeyFlags);
            _histogramDataType = (AvailablePartitionTestReportMetricHistogramDataType)d.GetByte(JsonKeyHistogramDataType);
            _id = d.GetLong(JsonKeyId);
            _isAdditionalSummary = d.GetBool(JsonKeyIsAdditionalSummary);
            // Metric type is read as a short while the other enum values are read as bytes, so
            // metric type values above 255 survive a JSON round trip.
            _metricType = (AvailablePartitionTestReportMetricType)d.GetShort(JsonKeyMetricType);
            _monitorTypeBitFlags = d.GetLong(JsonKeyMonitorTypeBitFlags);
            _orderNumber = d.GetByte(JsonKeyOrderNumber);
        }
        #endregion

        #region IComparable Member

        /// <summary>
        ///   Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        ///   A 32-bit signed integer that indicates the relative order of the objects being compared. The return value can be one of the following: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.
        /// </returns>
        public int CompareTo(ReportFeederLightCustomReportTemplateField other)
        {
            // Sort order: fields not in the additional summary come before those in it, because
            // false sorts before true; then order number, then id. Because order numbers may
            // repeat, id is the final tie-breaker, so two distinct ids never compare equal; for
            // example (false, 3, 7) sorts before (false, 3, 9), which sorts before (true, 0, 1).
            int result = _isAdditionalSummary.CompareTo(other._isAdditionalSummary);
            if (result == 0)
            {
                result = _orderNumber.CompareTo(other._orderNumber);
                if (result == 0)
                    result = _id.CompareTo(other._id);
            }

            return result;
        }
        #endregion

        #region BaseVersioned BinaryFile Serialization

        /// <summary>
        ///   Binary serialization - write.
        /// </summary>
        /// <param name="writer">Binary writer.</param>
        /// <remarks>
        ///   Should all Nullable saves check the null drive convention, or is this something those
        ///   should do explicitly
        /// </remarks>
        public override void Write(BinaryWriter writer)
        {
            // The base record is written first so the reader knows this record's version before
            // any field bytes follow; every branch below depends on that version.
            base.Write(writer);
            byte version = Version;
            // From version 8 on, the whole object goes out as BSON through the JSON Write method,
            // so the JSON keys decide the stored layout and the fixed binary layout below applies
            // only to versions 1 to 7.
            if (7 < version)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }
            else
            {
                // The legacy layout is positional: the field order here must match Read exactly,
                // and a field may only be added at the end behind a new version check.
                writer.Write(_id);
                if (6 < version)
                    writer.Write(_monitorTypeBitFlags);
                else
                    writer.Write((int)_monitorTypeBitFlags);
                writer.Write((byte)_metricType);
                writer.Write((byte)_dataType);
                writer.Write(_customTestDataElementId);
                writer.Write(_isAdditionalSummary);
                writer.Write(_orderNumber);
                BinaryFileUtility.WriteDateTime(writer, _changeDate);
                if (1 < version)
                {
                    if (5 < version)
                        writer.Write(_dataTypeModifier);
                    else
                        writer.Write((byte)_dataTypeModifier);
                    if (2 < version)
                    {
                        writer.Write((byte)_derivativeType);
                        if (3 < version)
                        {
                            // Flags may be null; the nullable writer records that, so null and
                            // zero stay apart in the stream.
                            BinaryFileUtility.WriteNullable(writer, Flags);
                            if (4 < version)
                            {
                                writer.Write((byte)_histogramDataType);
                            }
                        }
                    }
                }

                // The end-of-record marker has to follow the last field of every legacy version,
                // and Read checks for it in the same place.
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        ///   Binary serialization - read.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        /// <remarks>
        ///   Should all Nullable saves check the null drive convention, or is this something those
        ///   should do explicitly
        /// </remarks>
        public override void Read(BinaryReader reader)
        {
            // The version read by the base class chooses between the BSON body and the legacy
            // positional layout, mirroring Write.
            base.Read(reader);
            byte version = Version;
            if (7 < version)
            {
                JsonObject.ReadBson(this, reader, true);
            }
            else
            {
                _id = reader.ReadInt64();
                if (6 < version)
                    _monitorTypeBitFlags = reader.ReadInt64();
                else
                    _monitorTypeBitFlags = reader.ReadInt32();
                _metricType = (AvailablePartitionTestReportMetricType)reader.ReadByte();
                _dataType = (AvailablePartitionTestReportMetricDataType)reader.ReadByte();
                _customTestDataElementId = reader.ReadInt32();
                _isAdditionalSummary = reader.ReadBoolean();
                _orderNumber = reader.ReadByte();
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
                // Fields missing from older versions are reset to their defaults first, so reading
                // into a reused instance never leaves values from an earlier record behind.
                _dataTypeModifier = 0;
                _derivativeType = (AvailablePartitionTestReportMetricDerivativeType)0;
                _flags = null;
                _histogramDataType = 0;

                if (1 < version)
                {
                    if (5 < version)
                        _dataTypeModifier = reader.ReadSingle();
                    else
                        _dataTypeModifier = reader.ReadByte();
                    if (2 < version)
                    {
                        _derivativeType = (AvailablePartitionTestReportMetricDerivativeType)reader.ReadByte();
                        if (3 < version)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _flags);
                            if (4 < version)
                            {
                                _histogramDataType = (AvailablePartitionTestReportMetricHistogramDataType)reader.ReadByte();
                            }
                        }
                    }
                }

                // The end-of-record marker must be read even when every optional field was
                // present, or the next record in the stream starts at the wrong position.
                BinaryFileUtility.ReadEndOfRecord(reader);
            }
        }
        #endregion
        #region IMonitor HeaderContentFooter Member

        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            // The header columns must stay in the same order as the cells written by
            // GetMonitorContentPivoted.
            result
                .Table().Tr()
                .Th("Version").Th(JsonKeyId).Th("Monitor-Type-Bit-Flags").Th("Metric-Type").Th("Data-Type").Th("Custom-Test-Data-Element-ID").Th("Custom-Test-Data-Element-Key").Th("Data-Type-Modifier")
                .Th("Is-Additional-Summary").Th("Order-Number").Th("Derivative-Type").Th("Field-Bit-Flags").Th("Histogram-Data-Type").Th("Change-Date UTC")
                .TrEnd();
            return result.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            result.TableKeyValueRecord("Version", Version);
            result.TableKeyValueRecord(JsonKeyId, _id);
            result.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
            result.TableKeyValueRecord("Metric-Type", _metricType);
            result.TableKeyValueRecord("Data-Type", _dataType);
            result.TableKeyValueRecord("Custom-Test-Data-Element-ID", _customTestDataElementId);
            result.TableKeyValueRecord("Custom-Test-Data-Element-Key", _customTestDataElementKey);
            // The modifier is shown with three decimals in the invariant culture, so 95.5 shows as
            // 95.500 whatever the server culture; other data types show an empty cell.
            result.TableKeyValueRecord("Data-Type-Modifier", _dataType == AvailablePartitionTestReportMetricDataType.Percentile ? _dataTypeModifier.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;");
            result.TableKeyValueRecord("Is-Additional-Summary", _isAdditionalSummary);
            result.TableKeyValueRecord("Order-Number", _orderNumber);
            result.TableKeyValueRecord("Derivative-Type", _derivativeType);
            // A non-breaking space fills the cell when there is no value, so the table keeps its
            // shape.
            result.TableKeyValueRecord("Field-Bit-Flags", _flags.HasValue ? EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportTemplateFlagsBitWise>(_flags.Value) : "&nbsp;");
            // The histogram data type is only shown for the two histogram data types.
            result.TableKeyValueRecord("Histogram-Data-Type", (_dataType == AvailablePartitionTestReportMetricDataType.HistogramRelativeCount || DataType == AvailablePartitionTestReportMetricDataType.HistogramCount) ? _histogramDataType.ToString() : "&nbsp;");
            result.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate));
            return result.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter result = new HtmlWriter();
            // The cells must stay in the same order as the header columns in
            // GetMonitorHeaderPivoted.
            result
                .Tr()
                .Td(Version).Td(_id).Td(SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags)).Td(_metricType).Td(_dataType).Td(_customTestDataElementId).Td(_customTestDataElementKey).Td(_dataType == AvailablePartitionTestReportMetricDataType.Percentile ? _dataTypeModifier.ToString("f3", System.Globalization.CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_isAdditionalSummary, "center").Td(_orderNumber).Td(_derivativeType).Td(_flags.HasValue ? EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportTemplateFlagsBitWise>(_flags.Value) : "&nbsp;").Td((_dataType == AvailablePartitionTestReportMetricDataType.HistogramRelativeCount || DataType == AvailablePartitionTestReportMetricDataType.HistogramCount) ? _histogramDataType.ToString() : "&nbsp;")
                .Td(HtmlUtility.Nobr(DateTimeUtility.GetString(_changeDate)))
                .TrEnd();
            return result.ToString();
        }
        #endregion

        #region IEquatable

        /// <summary>
        ///   Indicates whether the current instance is equal to another instance.
        /// </summary>
        public bool Equals(ReportFeederLightCustomReportTemplateField other)
        {
            // Flags are compared through GetValueOrDefault, so a null flags value and a value of 0
            // count as equal; every other field, including the base data, must match exactly.
            return base.Equals(other) && _id.Equals(other._id) && _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags) && _metricType.Equals(other._metricType) && _dataType.Equals(other._dataType) && _customTestDataElementId.Equals(other._customTestDataElementId) && string.Equals(_customTestDataElementKey, other._customTestDataElementKey) && _isAdditionalSummary.Equals(other._isAdditionalSummary) && _orderNumber.Equals(other._orderNumber) && _changeDate.Equals(other._changeDate) && _dataTypeModifier.Equals(other._dataTypeModifier) && _derivativeType.Equals(other._derivativeType) && _flags.GetValueOrDefault().Equals(other._flags.GetValueOrDefault()) && _histogramDataType.Equals(other._histogramDataType);
        }
        #endregion
        #region Randomize Support

        /// <summary>
        ///   Randomize support.
        /// </summary>
        /// <param name="parameters">Version specific static data.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because it decides which fields exist and how wide they
            // are, so the generated object matches what that version can store.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            if (6 < version)
                _monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
            else
                _monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
            _metricType = (AvailablePartitionTestReportMetricType)RandomizeUtility.RandomShort(parameters, RandomizeMetricType);
            // Below version 10 the metric type is cut to its low byte, since the legacy binary
            // layout stores it as a byte; for example 300 becomes 44.
            if (version < 10)
                _metricType = (AvailablePartitionTestReportMetricType)(byte)_metricType;

            _dataType = (AvailablePartitionTestReportMetricDataType)RandomizeUtility.RandomByte(parameters, RandomizeDataType);
            // The element id and key are cleared first and only filled for the custom test data
            // element metric type, so other metric types always end up with 0 and null.
            _customTestDataElementId = 0;
            _customTestDataElementKey = null;
            if (_metricType == AvailablePartitionTestReportMetricType.PartitionTemplateCustomTestDataElement)
            {
                _customTestDataElementId = RandomizeUtility.RandomInt(parameters, RandomizeCustomTestDataElementId);
                if (version > 8)
                    CustomTestDataElementKey = RandomizeUtility.RandomString(parameters, RandomizeCustomTestDataElementKey);
            }

            _isAdditionalSummary = RandomizeUtility.RandomBoolean(parameters, RandomizeIsAdditionalSummary);
            _orderNumber = RandomizeUtility.RandomByte(parameters, RandomizeOrderNumber);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

            // Optional fields start at their defaults so fields that a version lacks, or that do
            // not apply to the data type, stay empty.
            _dataTypeModifier = 0;
            _derivativeType = 0;
            _flags = null;
            _histogramDataType = 0;

            if (1 < version)
            {
                // A modifier is only generated for percentile data, matching the monitor output,
                // which shows the modifier for percentile only.
                if (_dataType == AvailablePartitionTestReportMetricDataType.Percentile)
                {
                    if (5 < version)
                        _dataTypeModifier = RandomizeUtility.RandomFloat(parameters, RandomizeDataTypeModifier);
                    else
                        _dataTypeModifier = RandomizeUtility.RandomByte(parameters, RandomizeDataTypeModifier);
                }
                if (2 < version)
                {
                    _derivativeType = (AvailablePartitionTestReportMetricDerivativeType)RandomizeUtility.RandomByte(parameters, RandomizeDerivativeType);
                    if (3 < version)
                    {
                        _flags = RandomizeUtility.RandomInt(parameters, RandomizeFlags);
                        // A zero draw becomes null, so generated flags are either null or
                        // non-zero.
                        if (0 == _flags)
                            _flags = null;
                        if (4 < version)
                        {
                            // A histogram data type is only generated for the two histogram data
                            // types, matching the monitor output that hides it for others.
                            if (_dataType == AvailablePartitionTestReportMetricDataType.HistogramRelativeCount || DataType == AvailablePartitionTestReportMetricDataType.HistogramCount)
                                _histogramDataType = (AvailablePartitionTestReportMetricHistogramDataType)RandomizeUtility.RandomByte(parameters, RandomizehistogramDataType);
                        }
                    }
                }
            }
        }
        #endregion
        #region private

        /// <summary>
        /// The version default of 10 matches CurrentVersion.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 10);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        private static readonly RandomizeParameter RandomizeCustomTestDataElementId = new RandomizeParameter(RandomizeCustomTestDataElementIdKey, 1000, 9999);
        /// <summary>
        /// Keys are English strings of 1 to 8 characters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomTestDataElementKey = new EnglishStringRandomizeParameter(RandomizeCustomTestDataElementKeyKey, 1, 8);
        private static readonly RandomizeParameter RandomizeDataType = new RandomizeParameter(RandomizeDataTypeKey, 0, 26);
        /// <summary>
        /// The modifier is drawn between 0 and 100.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDataTypeModifier = new RandomizeParameter(RandomizeDataTypeModifierKey, 0, 100);
        private static readonly RandomizeParameter RandomizeDerivativeType = new RandomizeParameter(RandomizeDerivativeTypeKey, 0, 4);
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 0, 0, 0, 1, 2);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 100000, 999999);
        /// <summary>
        /// This list of values is used when drawing the additional summary flag.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsAdditionalSummary = new RandomizeParameter(RandomizeIsAdditionalSummaryKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeMetricType = new RandomizeParameter(RandomizeMetricTypeKey, 0, 55);
        /// <summary>
        /// Monitor type bit flags are drawn between 0 and 15, which fits within 32 bits, so older
        /// versions that store an int lose nothing.
        /// </summary>
        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0, 15);
        private static readonly RandomizeParameter RandomizeOrderNumber = new RandomizeParameter(RandomizeOrderNumberKey, 0, 100);
        private static readonly RandomizeParameter RandomizehistogramDataType = new RandomizeParameter(RandomizehistogramDataTypeKey, 0, 2);

        /// <summary>
        /// Has flag.
        /// </summary>
        /// <param name="flag">Flag.</param>
        private bool HasFlag(AvailableLightCustomTemplateFieldFlagsBitWise flag)
        {
            // A null flags value means no flag is set.
            return _flags != null && 0 < ((int)_flags.Value & (int)flag);
        }

        /// <summary>
        /// Set flag.
        /// </summary>
        /// <param name="flag">Flag.</param>
        /// <param name="value">Value.</param>
        private void SetFlag(AvailableLightCustomTemplateFieldFlagsBitWise flag, bool value)
        {
            // Setting a flag on null flags starts from 0, so null with the ascending flag set
            // becomes just that bit; clearing a flag on null flags leaves them null rather than
            // storing 0.
            if (value)
                _flags = _flags.GetValueOrDefault() | (int)flag;
            else if (_flags != null)
                _flags = (int)_flags.Value & ~(int)flag;
        }
        #endregion
        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyCustomTestDataElementId = "CT";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyCustomTestDataElementKey = "CK";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyDataType = "DT";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyDataTypeModifier = "D";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyDerivativeType = "DET";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyFlags = "F";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyHistogramDataType = "HD";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyId = "ID";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyIsAdditionalSummary = "IA";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyMetricType = "MT";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyMonitorTypeBitFlags = "M";

        /// <summary>
        ///   JSON key names.
        /// </summary>
        private const string JsonKeyOrderNumber = "ON";

        /// <summary>
        ///   Default custom test data element identifier.
        /// </summary>
        private const Int16 DefaultCustomTestDataElementId = 10;

        /// <summary>
        ///   Current version value.
        /// </summary>
        public const byte CurrentVersionValue = 10;

        /// <summary>
        ///   [ReportFeederLightCustomReportTemplateField] class name.
        /// </summary>
        public const string ClassName = "ReportFeederLightCustomReportTemplateField";

        /// <summary>
        ///   Randomize version key.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        ///   ChangeDate randomize key.
        /// </summary>
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";

        /// <summary>
        ///   Randomize CustomTestDataElementId key.
        /// </summary>
        public const string RandomizeCustomTestDataElementIdKey = ClassName + ".CustomTestDataElementId";

        /// <summary>
        ///   Randomize CustomTestDataElementKey key.
        /// </summary>
        public const string RandomizeCustomTestDataElementKeyKey = ClassName + ".CustomTestDataElementKey";

        /// <summary>
        ///   Randomize DataType key.
        /// </summary>
        public const string RandomizeDataTypeKey = ClassName + ".DataType";

        /// <summary>
        ///   Randomize DataTypeModifier key.
        /// </summary>
        public const string RandomizeDataTypeModifierKey = ClassName + ".DataTypeModifier";

        /// <summary>
        ///   Randomize DerivativeType key.
        /// </summary>
        public const string RandomizeDerivativeTypeKey = ClassName + ".DerivativeType";

        /// <summary>
        ///   Randomize Flags key.
        /// </summary>
        public const string RandomizeFlagsKey = ClassName + ".Flags";

        /// <summary>
        ///   Randomize Id key.
        /// </summary>
        public const string RandomizeIdKey = ClassName + ".Id";

        /// <summary>
        ///   Randomize IsAdditionalSummary key.
        /// </summary>
        public const string RandomizeIsAdditionalSummaryKey = ClassName + ".IsAdditionalSummary";

        /// <summary>
        ///   Randomize MetricType key.
        /// </summary>
        public const string RandomizeMetricTypeKey = ClassName + ".MetricType";

        /// <summary>
        /// Randomize MonitorTypeBitFlags key.
        /// </summary>
        public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";

        /// <summary>
        ///   Randomize OrderNumber key.
        /// </summary>
        public const string RandomizeOrderNumberKey = ClassName + ".OrderNumber";

        /// <summary>
        ///   Randomize histogramDataType key.
        /// </summary>
        public const string RandomizehistogramDataTypeKey = ClassName + ".histogramDataType";
    }
}
