/*
 * Holds one custom test data element (an id, a data type, a source type, bit flags, a format
 * string and an insight-module type) and uses its format to pull dimension values or metric
 * numbers out of text or JSON. Setting DataFormat compiles the format into a cached Regex, based
 * on the insight type, flags and source type current at that moment, so each constructor and
 * reader assigns those fields first and DataFormat last. The element is written and read as
 * string-keyed and byte-keyed dictionaries, a versioned binary record and a JSON array, and it
 * also renders HTML monitor rows and fills itself with random values. Version 1 layouts lack the
 * insight type, version 2 adds it, and version 3 binary records use BSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    /// Versioned data element that also compiles its format; its identity for ordering and keying
    /// is the id alone, while Equals compares every stored field.
    /// </summary>
    [CPDataContract(5)]
    [DataContract]
    public class FeederCustomTestDataElementFlyweight :
        BaseVersionedData, IBinaryReaderNoEndOfRecord, ICloneable, IComparable<FeederCustomTestDataElementFlyweight>,
        IDataValidator, IEquatable<FeederCustomTestDataElementFlyweight>, IJsonReaderWriter,
        IFeederSyntheticNodeTestDictionaryReaderWriter, IFeederSyntheticNodeTestByteDictionaryReaderWriter,
        IKey, IMonitorHeaderContentFooterPivoted, IRandomize { 
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "FeederCustomTestDataElementFlyweight";

        public FeederCustomTestDataElementFlyweight() {}

        /// <summary>
        /// Sets only the id, leaving enums at their zero values, flags at 0 and no format or regex.
        /// </summary>
        public FeederCustomTestDataElementFlyweight(int id) {
            _id = id;
        }

        /// <summary>
        /// Maps a database entity; missing flags and a missing insight type become 0. The insight
        /// type is assigned before DataFormat because the setter uses it to decide whether to build
        /// a regex.
        /// </summary>
        public FeederCustomTestDataElementFlyweight(CustomTestDataElement data) {
            _id = data.Id;
            _dataType = (AvailableCustomTestDataType)data.CustomTestDataTypeId;
            _sourceType = (AvailableCustomTestDataSourceType)data.CustomTestDataSourceId;
            _dataBitFlags = data.CustomTestDataBitFlags ?? 0;
            _insightModuleDataType = (AvailableInsightModuleDataType)(data.InsightModuleDataTypeId ?? 0);
            DataFormat = data.DataFormat;
        }

        /// <summary>
        /// Copies the stored fields and rebuilds the regex through the DataFormat setter rather
        /// than sharing the other instance's Regex.
        /// </summary>
        public FeederCustomTestDataElementFlyweight(FeederCustomTestDataElementFlyweight copyFrom)
            : base(copyFrom) {
            _id = copyFrom._id;
            _dataType = copyFrom._dataType;
            _sourceType = copyFrom._sourceType;
            _dataBitFlags = copyFrom._dataBitFlags;
            _insightModuleDataType = copyFrom._insightModuleDataType;
            DataFormat = copyFrom._dataFormat;
        }

        #region Randomize

        /// <summary>
        /// Each key is the class name plus a member name, for example
        /// "FeederCustomTestDataElementFlyweight.Id", so keys for different members never collide.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + "." + "Version";

        public const string RandomizeDataBitFlagsKey = ClassName + "." + "DataBitFlags";
        public const string RandomizeDataFormatKey = ClassName + "." + "DataFormat";
        public const string RandomizeDataTypeKey = ClassName + "." + "DataType";
        public const string RandomizeIdKey = ClassName + "." + "Id";
        public const string RandomizeInsightModuleDataTypeKey = ClassName + "." + "InsightModuleDataType";
        public const string RandomizeHasInsightModuleDataTypeKey = ClassName + "." + "HasInsightModuleDataType";
        public const string RandomizeSourceTypeKey = ClassName + "." + "SourceType";
        /// <summary>
        /// The version parameter's value is CurrentVersionValue, 3.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeDataFormat = new EnglishStringRandomizeParameter(RandomizeDataFormatKey,
            RandomizeStringCase.Mixed, 16, 32);
        private static readonly RandomizeParameter RandomizeDataBitFlags = new RandomizeParameter(RandomizeDataBitFlagsKey,
            0, 1, 2, 3, 4, 5, 6, 7);
        private static readonly RandomizeParameter RandomizeDataType = new RandomizeParameter(RandomizeDataTypeKey, 0, 1);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeHasInsightModuleDataType = new RandomizeParameter(RandomizeHasInsightModuleDataTypeKey,
            0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeInsightModuleDataType = new RandomizeParameter(RandomizeInsightModuleDataTypeKey,
            1, 16);
        private static readonly RandomizeParameter RandomizeSourceType = new RandomizeParameter(RandomizeSourceTypeKey, 0, 2);

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                    IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        /// <summary>
        /// The stored int is interpreted bit by bit through GetDataBitFlag and SetDataBitFlag, not
        /// as a plain enum value.
        /// </summary>
        [CPMember(1, TypeOverride = typeof(AvailableCustomTestDataFlags), IsTypeOverrideFlags = true)]
        [DataMember]
        public int DataBitFlags {
            get { return _dataBitFlags; }
            set { _dataBitFlags = value; }
        }
        
        [CPMember(2)]
        [DataMember]
        public string DataFormat {
            get { return _dataFormat; }
            set {
                // Stores the value through ConfigParameter with a limit of 255 and the randomize
                // key, then rebuilds or clears the cached regex from the stored value.
                ConfigParameter.SetMember(ref _dataFormat, value, 255, RandomizeDataFormatKey);
                // A regex is built only for a non-empty format on an element with no
                // insight-module type; otherwise the else branch clears it, so HasRegexDataFormat
                // is false.
                if ((_insightModuleDataType == AvailableInsightModuleDataType.None) &&
                    ! string.IsNullOrEmpty(_dataFormat)) {
                    _regexDataFormat = null;
                    // JSON-path formats are kept as text and never compiled, so the regex stays
                    // null for them.
                    if (! IsFormatJsonPath) {
                        try {
                            if (IsFormatHttpHeaderKey) {
                                // Header-key formats become a pattern over one header line: format
                                // "X-Trace" gives "^X-Trace:\s*(\S.*)", which on "X-Trace:  abc"
                                // captures "abc" in group 1.
                                _regexDataFormat = new Regex(@"^" + _dataFormat + @":\s*(\S.*)");
                            } else {
                                // Other formats are treated as a regular expression, passed
                                // through OptimizeRegularExpression and given the insight match
                                // timeout.
                                _regexDataFormat = RegexUtility.ApplyMatchTimeout(
                                    StringUtility.OptimizeRegularExpression(_dataFormat, RegexOptions.None, false),
                                    SyntheticNodeUtility.RegexTimeoutMSecInsight);
                            }
                        } catch (Exception) {
                            // A format that fails to compile leaves no regex, so the match methods
                            // return false instead of throwing.
                            _regexDataFormat = null;
                        }
                    }
                } else {
                    _regexDataFormat = null;
                }
            }
        }

        [CPMember(3)]
        [IgnoreDataMember]
        public AvailableCustomTestDataType DataType {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// Byte form of DataType used for data-contract serialization, while the enum property
        /// itself is ignored by it.
        /// </summary>
        [DataMember]
        public byte DataTypeValue {
            get { return (byte) _dataType; }
            set { _dataType = (AvailableCustomTestDataType) value; }
        }
        
        /// <summary>
        /// True only when the last DataFormat assignment produced a compiled regex.
        /// </summary>
        public bool HasRegexDataFormat {
            get { return _regexDataFormat != null; }
        }

        [CPMember(4, IsRequired = true)]
        [DataMember]
        public int Id {
            get { return _id; }
            set { _id = value; }
        }

        [CPMember(5)]
        [IgnoreDataMember]
        public AvailableInsightModuleDataType InsightModuleDataType {
            get { return _insightModuleDataType; }
            set { _insightModuleDataType = value; }
        }

        [DataMember]
        public byte InsightModuleDataTypeValue {
            get { return (byte) _insightModuleDataType; }
            set { _insightModuleDataType = (AvailableInsightModuleDataType) value; }
        }

        /// <summary>
        /// Empty means no format text and no insight-module type; flags, id and types are not
        /// considered.
        /// </summary>
        public bool IsEmpty {
            get { 
                return (string.IsNullOrEmpty(_dataFormat) &&
                            (_insightModuleDataType == AvailableInsightModuleDataType.None));
            }
        }

        // DataBitFlags checks

        [IgnoreDataMember]
        public bool AreChildrenChecked {
            // Like the other flag properties, reading and writing go through the bit helpers with
            // one flag ordinal.
            get { return GetDataBitFlag(_dataBitFlags, AvailableCustomTestDataFlags.ApplyInsightDimensionsToChildren); }
            set { SetDataBitFlag(ref _dataBitFlags, AvailableCustomTestDataFlags.ApplyInsightDimensionsToChildren, value); }
        }

        [IgnoreDataMember]
        public bool IsFormatHttpHeaderKey {
            // The getter also requires the Default source type, while the setter changes the bit
            // regardless, so setting it true can still read back false.
            get { return ((_sourceType == AvailableCustomTestDataSourceType.Default) 
                            &&
                          GetDataBitFlag(_dataBitFlags, AvailableCustomTestDataFlags.DataFormatHTTPHeaderKey)); }
            set { SetDataBitFlag(ref _dataBitFlags, AvailableCustomTestDataFlags.DataFormatHTTPHeaderKey, value); }
        }

        [IgnoreDataMember]
        public bool IsMetricCounter {
            // Each metric getter also requires DataType Metric; for other data types these read
            // false whatever the bits hold.
            get { return ((_dataType == AvailableCustomTestDataType.Metric) &&
                            GetDataBitFlag(_dataBitFlags, AvailableCustomTestDataFlags.MetricIsCounter)); }
            set { SetDataBitFlag(ref _dataBitFlags, AvailableCustomTestDataFlags.MetricIsCounter, value); }
        }

        [IgnoreDataMember]
        public bool IsMetricTimingMicroSeconds {
            get { return ((_dataType == AvailableCustomTestDataType.Metric) &&
                            GetDataBitFlag(_dataBitFlags, AvailableCustomTestDataFlags.MetricIsMicroSeconds)); }
            set { SetDataBitFlag(ref _dataBitFlags, AvailableCustomTestDataFlags.MetricIsMicroSeconds, value); }
        }

        [IgnoreDataMember]
        public bool IsMetricTimingSeconds {
            get { return ((_dataType == AvailableCustomTestDataType.Metric) &&
                            GetDataBitFlag(_dataBitFlags, AvailableCustomTestDataFlags.MetricIsSeconds)); }
            set { SetDataBitFlag(ref _dataBitFlags, AvailableCustomTestDataFlags.MetricIsSeconds, value); }
        }

        [IgnoreDataMember]
        public bool IsFormatJsonPath {
            // Checked by the DataFormat setter and by the display methods, which show the raw
            // format text when this is set and the regex pattern otherwise.
            get { return GetDataBitFlag(_dataBitFlags, AvailableCustomTestDataFlags.DataFormatUsePathJSON); }
            set { SetDataBitFlag(ref _dataBitFlags, AvailableCustomTestDataFlags.DataFormatUsePathJSON, value); }
        }

        internal int JsonSize {
            // Expected JSON array length: 6 items for version 1, 7 once the insight type is added
            // in later versions.
            get { return ((Version > 1) ? JsonSizeV2 : JsonSizeV1); }
        }

        /// <summary>
        /// Exposes the cached regex to subclasses; it is null whenever HasRegexDataFormat is false.
        /// </summary>
        protected Regex RegexDataFormat {
            get { return _regexDataFormat; }
        }

        [CPMember(6)]
        [IgnoreDataMember]
        public AvailableCustomTestDataSourceType SourceType {
            get { return _sourceType; }
            set { _sourceType = value; }
        }

        [DataMember]
        public byte SourceTypeValue {
            get { return (byte) _sourceType; }
            set { _sourceType = (AvailableCustomTestDataSourceType) value; }
        }

        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity {
            get { return 13; }
        }

        #region Fields

        private const int JsonSizeV1 = 6;
        private const int JsonSizeV2 = 7;
        
        /// <summary>
        /// Short keys are the current string-dictionary names, while the Old keys below are written
        /// alongside them and read as a fallback.
        /// </summary>
        private const string JsonKeyDataBitFlags = "DB";
        private const string JsonKeyDataFormat = "DF";
        private const string JsonKeyDataType = "DT";
        private const string JsonKeyId = "ID";
        private const string JsonKeyInsightModuleDataType = "IM";
        private const string JsonKeySourceType = "ST";

        /// <summary>
        /// Keys for the byte-keyed dictionary; ByteKeyId is also the key passed to WriteBson for
        /// version 3 binary records.
        /// </summary>
        private const byte ByteKeyDataBitFlags = 1;
        private const byte ByteKeyDataFormat = 2;
        private const byte ByteKeyDataType = 3;
        private const byte ByteKeyId = 4;
        private const byte ByteKeyInsightModuleDataType = 5;
        private const byte ByteKeySourceType = 6;

        private const string JsonKeyIdOld = "Id";
        private const string JsonKeyDataTypeOld = "DatType";
        private const string JsonKeySourceTypeOld = "SrcType";
        private const string JsonKeyDataBitFlagsOld = "DatFlags";
        private const string JsonKeyDataFormatOld = "DatFmt";
        private const string JsonKeyInsightModuleDataTypeOld = "InsightDatType";
        private AvailableCustomTestDataType _dataType;
        private AvailableCustomTestDataSourceType _sourceType;
        private AvailableInsightModuleDataType _insightModuleDataType;
        private int _dataBitFlags;
        private int _id;
        private string _dataFormat;
        /// <summary>
        /// Derived from _dataFormat by the DataFormat setter; it is never serialized and is rebuilt
        /// whenever an element is read or copied.
        /// </summary>
        private Regex _regexDataFormat;

        #endregion

        #region Methods

        /// <summary>
        /// A flag's byte value is a 1-based bit ordinal: ordinal 3 tests mask 1 &lt;&lt; 2 = 4, so
        /// flags 5 (binary 101) give true and flags 3 give false. Ordinal 0 always yields false.
        /// </summary>
        public static bool GetDataBitFlag(int dataBitFlags, AvailableCustomTestDataFlags flag) {
            byte bitOrdinal = (byte) flag;
            return ((0 < bitOrdinal) && 
                    (0 < (dataBitFlags & ((1 << (bitOrdinal - 1))))));
        }

        /// <summary>
        /// Uses the same 1-based ordinal to set or clear a single bit, leaving the others
        /// untouched; ordinal 0 changes nothing.
        /// </summary>
        private static void SetDataBitFlag(ref int dataBitFlags, AvailableCustomTestDataFlags flag, bool value) {
            byte bitOrdinal = (byte) flag;
            if (0 < bitOrdinal) {
                int flagValue = 1 << (bitOrdinal - 1);
                if (value) {
                    dataBitFlags |= flagValue;
                } else {
                    dataBitFlags &= ~flagValue;
                }
            }
        }

        /// <summary>
        /// Valid means only that the id is positive; the format, flags and types are not checked.
        /// </summary>
        public virtual bool IsDataValid() {
            return (0 < _id);
        }

        #endregion

    #region IJsonReader and IJsonWriter, JSON Dictionary Reader and Writer

        /// <summary>
        /// Writes every field twice, under the short keys and under the Old keys, so readers of
        /// either naming find the values.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer) {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyDataBitFlags, _dataBitFlags)
                .AddEntry(JsonKeyDataFormat, _dataFormat)
                .AddEntry(JsonKeyDataType, (long)_dataType)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyInsightModuleDataType, (long)_insightModuleDataType)
                .AddEntry(JsonKeySourceType, (long)_sourceType)

                .AddEntry(JsonKeyDataBitFlagsOld, _dataBitFlags)
                .AddEntry(JsonKeyDataFormatOld, _dataFormat)
                .AddEntry(JsonKeyDataTypeOld, (long)_dataType)
                .AddEntry(JsonKeyIdOld, _id)
                .AddEntry(JsonKeyInsightModuleDataTypeOld, (long)_insightModuleDataType)
                .AddEntry(JsonKeySourceTypeOld, (long)_sourceType);
        }

        public void Write(IDictionary<byte, JsonObject> writer) {
            JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
            builder.AddEntry(ByteKeyDataBitFlags, _dataBitFlags)
                .AddEntry(ByteKeyDataFormat, _dataFormat)
                .AddEntry(ByteKeyDataType, (long)_dataType)
                .AddEntry(ByteKeyId, _id)
                .AddEntry(ByteKeyInsightModuleDataType, (long)_insightModuleDataType)
                .AddEntry(ByteKeySourceType, (long)_sourceType);
        }

        /// <summary>
        /// A positive id under the short key marks a dictionary with current keys; otherwise every
        /// field is taken from the Old keys.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader) {
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _id = deserializer.GetInt(JsonKeyId);
            string dataFormat;
            if (0 < _id) {
                _dataBitFlags = deserializer.GetInt(JsonKeyDataBitFlags);
                dataFormat = deserializer.GetString(JsonKeyDataFormat);
                _dataType = (AvailableCustomTestDataType) deserializer.GetByte(JsonKeyDataType);
                _insightModuleDataType = (AvailableInsightModuleDataType) deserializer.GetByte(JsonKeyInsightModuleDataType);
                _sourceType = (AvailableCustomTestDataSourceType) deserializer.GetByte(JsonKeySourceType);
            } else {
                _id = deserializer.GetInt(JsonKeyIdOld);
                dataFormat = deserializer.GetString(JsonKeyDataFormatOld);
                _dataType = (AvailableCustomTestDataType) deserializer.GetByte(JsonKeyDataTypeOld);
                _dataBitFlags = deserializer.GetInt(JsonKeyDataBitFlagsOld);
                _insightModuleDataType = (AvailableInsightModuleDataType) deserializer.GetByte(JsonKeyInsightModuleDataTypeOld);
            }
            // Assigned last, once the insight type, flags and source type are in place, so the
            // regex is built against the values just read.
            DataFormat = dataFormat;
        }

        /// <summary>
        /// Byte-keyed counterpart with a single key set and no fallback; DataFormat is again
        /// assigned last.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader) {
            JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
            _id = deserializer.GetInt(ByteKeyId);
            _dataBitFlags = deserializer.GetInt(ByteKeyDataBitFlags);
            string dataFormat = deserializer.GetString(ByteKeyDataFormat);
            _dataType = (AvailableCustomTestDataType) deserializer.GetByte(ByteKeyDataType);
            _insightModuleDataType = (AvailableInsightModuleDataType) deserializer.GetByte(ByteKeyInsightModuleDataType);
            _sourceType = (AvailableCustomTestDataSourceType) deserializer.GetByte(ByteKeySourceType);
            DataFormat = dataFormat;
        }

        /// <summary>
        /// Example output: id=4, data_type=..., source_type=..., flags=0x5, format="...". The
        /// insight part appears only when the type is not None, and the format part is dropped when
        /// there is neither JSON-path text nor a compiled regex.
        /// </summary>
        public override string ToString() {
            // For regex formats this shows the compiled pattern, which may differ from the stored
            // text after optimization or header wrapping.
            string dataFormat = (IsFormatJsonPath ? _dataFormat : _regexDataFormat?.ToString());
            return string.Format(CultureInfo.InvariantCulture, "id={0}, data_type={1}, source_type={2}, {3}flags=0x{4:x}{5}",
                _id, _dataType, _sourceType,
                (_insightModuleDataType != AvailableInsightModuleDataType.None) ?
                    string.Format(CultureInfo.InvariantCulture, "insight_type={0}, ", _insightModuleDataType) :
                    string.Empty, 
                _dataBitFlags,
                (dataFormat != null) ? string.Format(CultureInfo.InvariantCulture, @", format=""{0}""", dataFormat) : string.Empty
                );
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// The clone goes through the copy constructor, so it gets its own regex built from the
        /// copied format.
        /// </summary>
        public object Clone() {
            return new FeederCustomTestDataElementFlyweight(this);
        }

        /// <summary>
        /// Orders by id only; elements that differ only in format or flags compare as 0.
        /// </summary>
        public int CompareTo(FeederCustomTestDataElementFlyweight other) {
            return _id.CompareTo(other._id);
        }

        #endregion

        #region IBinaryReader Members

        /// <summary>
        /// Wraps the body in an end-of-record marker; ReadNoEndOfRecord followed by ReadEndOfRecord
        /// is the matching sequence in Read.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader) {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Base data, which includes the version, is written first; the version then selects BSON
        /// for versions above 2 or a fixed field layout otherwise.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer) {
            base.Write(writer);
            byte version = Version;
            if (version > 2) {
                JsonObject.WriteBson(this, writer, false, ByteKeyId);
            } else {
                // Fixed layout: int32 id, byte data type, byte source type, int32 flags, a
                // length-prefixed string, then for version 2 a byte insight type.
                writer.Write(_id);
                writer.Write((byte) _dataType);
                writer.Write((byte) _sourceType);
                writer.Write(_dataBitFlags);
                BinaryFileUtility.WriteVarString1(writer, _dataFormat);
                if (version > 1) {
                    writer.Write((byte) _insightModuleDataType);
                }
            }
        }

        /// <summary>
        /// Reads base data first so that Version is known before the body layout is chosen,
        /// mirroring WriteNoEndOfRecord.
        /// </summary>
        public virtual void ReadNoEndOfRecord(BinaryReader reader) {
            base.Read(reader);
            byte version = Version;
            if (version > 2) {
                JsonObject.ReadBson(this, reader, false);
            } else {
                _id = reader.ReadInt32();
                _dataType = (AvailableCustomTestDataType) reader.ReadByte();
                _sourceType = (AvailableCustomTestDataSourceType) reader.ReadByte();
                _dataBitFlags = reader.ReadInt32();
                string dataFormat = null;
                BinaryFileUtility.ReadVarString1(reader, ref dataFormat);
                // Reset to None so a version 1 record does not keep an insight type left over from
                // earlier use of this instance.
                _insightModuleDataType = AvailableInsightModuleDataType.None;
                if (version > 1) {
                    _insightModuleDataType = (AvailableInsightModuleDataType) reader.ReadByte();
                }
                // Set after the insight type so the regex decision sees the value just read.
                DataFormat = dataFormat;
            }
        }

        /// <summary>
        /// Always uses the version 2 field layout with the insight byte and ends with an
        /// end-of-record marker, whatever versionTest holds and without writing base data.
        /// </summary>
        public void WriteForSyntheticNodeTest(BinaryWriter writer, byte versionTest) {
            writer.Write(_id);
            writer.Write((byte) _dataType);
            writer.Write((byte) _sourceType);
            writer.Write(_dataBitFlags);
            BinaryFileUtility.WriteVarString1(writer, _dataFormat);
            writer.Write((byte) _insightModuleDataType);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>Should be called when the stream  is NOT to be prepositioned at the beginning of the record</summary>
        public void ReadForSyntheticNodeTest(BinaryReader reader, byte versionTest) {
            // Reads the same fixed layout that WriteForSyntheticNodeTest writes, assigning
            // DataFormat before consuming the end-of-record marker.
            _id = reader.ReadInt32();
            _dataType = (AvailableCustomTestDataType) reader.ReadByte();
            _sourceType = (AvailableCustomTestDataSourceType) reader.ReadByte();
            _dataBitFlags = reader.ReadInt32();
            string dataFormat = null;
            BinaryFileUtility.ReadVarString1(reader, ref dataFormat);
            _insightModuleDataType = (AvailableInsightModuleDataType) reader.ReadByte();
            DataFormat = dataFormat;
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The synthetic-node dictionary methods simply forward to the plain dictionary Write and
        /// Read, ignoring versionTest.
        /// </summary>
        public void WriteForSyntheticNodeTest(IDictionary<string, JsonObject> writer) {
            Write(writer);
        }

        /// <summary>Should be called when reader is prefilled</summary>
        public void ReadForSyntheticNodeTest(IDictionary<string, JsonObject> reader, byte versionTest) {
            Read(reader);
        }

        public void WriteForSyntheticNodeTest(IDictionary<byte, JsonObject> writer) {
            Write(writer);
        }

        /// <summary>Should be called when reader is prefilled</summary>
        public void ReadForSyntheticNodeTest(IDictionary<byte, JsonObject> reader, byte versionTest) {
            Read(reader);
        }

        #endregion

        #region IJsonReaderWriter Members

        /// <summary>
        /// Array order: version, id, data type, source type, flags, format, and the insight type
        /// only when the version is above 1, which gives the JsonSize length.
        /// </summary>
        public void Write(out JsonObject writer) {
            List<JsonObject> list = new List<JsonObject>(JsonSize);
            byte version = Version;
            list.Add(new JsonObject(version));
            list.Add(new JsonObject(_id));
            list.Add(new JsonObject((int) _dataType));
            list.Add(new JsonObject((int) _sourceType));
            list.Add(new JsonObject(_dataBitFlags));
            list.Add(new JsonObject(_dataFormat));
            if (1 < version) {
                list.Add(new JsonObject((int) _insightModuleDataType));
            }
            writer = new JsonObject(list);
        }

        public void Read(JsonObject reader) {
            // Checks for at least the version 1 length before indexing, because the version in
            // item 0 is needed before JsonSize, which depends on Version, can be checked.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;
            Version = (byte) list[index++].IntegerObject;
            // Checked again now that Version is set, so a version 2 array with only 6 items is
            // rejected.
            reader.ValidateArray(JsonSize);
            _id =  (int) list[index++].IntegerObject;
            _dataType = (AvailableCustomTestDataType) (int) list[index++].IntegerObject;
            _sourceType = (AvailableCustomTestDataSourceType) (int) list[index++].IntegerObject;
            _dataBitFlags = (int) list[index++].IntegerObject;
            string dataFormat = list[index++].StringObject;
            _insightModuleDataType = AvailableInsightModuleDataType.None;
            byte version = Version;
            if (version > 1) {
                _insightModuleDataType = (AvailableInsightModuleDataType) (int) list[index++].IntegerObject;
            }
            // Set last so the regex reflects the insight type read, which is None for version 1
            // arrays.
            DataFormat = dataFormat;
        }
        #endregion

        #region IMonitorHeaderContentFooterPivoted Members

        /// <summary>
        /// Header columns follow the same order as the cells written by GetMonitorContentPivoted.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr().Th(JsonKeyId).Th("Data-Type").Th("Source-Type").Th("Data-Bit-Flags").Th("Insight-Module-Data-Type").Th("Data-Format").TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Lists the fields as key/value rows, shows flags as named bits, and uses a non-breaking
        /// space when there is no format to display.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Version", Version)
                  .TableKeyValueRecord(JsonKeyId, _id)
                  .TableKeyValueRecord("Data-Type", _dataType)
                  .TableKeyValueRecord("Source-Type", _sourceType)
                  .TableKeyValueRecord("Data-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableCustomTestDataFlags>(_dataBitFlags))
                  .TableKeyValueRecord("Insight-Module-Data-Type", _insightModuleDataType);
            string dataFormat = (IsFormatJsonPath ? _dataFormat : _regexDataFormat?.ToString());
            // The format is HTML-encoded because regex patterns can contain characters such as <
            // or &.
            writer.TableKeyValueRecord("Data-Format", (dataFormat != null) ? HttpUtility.HtmlEncode(dataFormat) : "&nbsp;");
            return writer.ToString();
        }

        /// <summary>
        /// One table row per element, matching the pivoted header columns.
        /// </summary>
        public virtual string GetMonitorContentPivoted(MonitorFormat format) {
            string dataFormat = (IsFormatJsonPath ? _dataFormat : _regexDataFormat?.ToString());
            HtmlWriter writer = new HtmlWriter();
            writer.Tr().Td(_id).Td(_dataType).Td(_sourceType).Td(EnumerationUtility.GetBitFlagsString<AvailableCustomTestDataFlags>(_dataBitFlags))
                        .Td(_insightModuleDataType)
                        .Td((dataFormat != null) ? HttpUtility.HtmlEncode(dataFormat) : "&nbsp;").TrEnd();
            return writer.ToString();
        }

        #endregion

        #region IKey Members

        /// <summary>
        /// The id serves as the key, in line with CompareTo.
        /// </summary>
        public object Key {
            get { return _id; }
        }

        #endregion

        #region IDataEquality Members

        /// <summary>
        /// Compares base data and every stored field; the cached regex is left out because it is
        /// derived from those fields.
        /// </summary>
        public bool Equals(FeederCustomTestDataElementFlyweight other) {
            bool rc = base.Equals(other) &&
                        _dataBitFlags.Equals(other._dataBitFlags) &&
                        string.Equals(_dataFormat, other._dataFormat) &&
                        _dataType.Equals(other._dataType) &&
                        _id.Equals(other._id) &&
                        _sourceType.Equals(other._sourceType) &&
                        _insightModuleDataType.Equals(other._insightModuleDataType);
            return rc;
        }

        #endregion

    #region IRandomize Members

        /// <summary>
        /// Draws each field from the given parameters or the static defaults; the insight type is
        /// drawn only for versions above 1 and only when the has-insight draw is true, otherwise it
        /// stays None.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _dataBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeDataBitFlags);
            string dataFormat = RandomizeUtility.RandomString(parameters, RandomizeDataFormat);
            _dataType = (AvailableCustomTestDataType) RandomizeUtility.RandomByte(parameters, RandomizeDataType);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _sourceType = (AvailableCustomTestDataSourceType) RandomizeUtility.RandomByte(parameters, RandomizeSourceType);
            _insightModuleDataType = AvailableInsightModuleDataType.None;
            byte version = Version;
            if ((version > 1) && 
                    RandomizeUtility.RandomBoolean(parameters, RandomizeHasInsightModuleDataType)) {
                _insightModuleDataType = (AvailableInsightModuleDataType) RandomizeUtility.RandomByte(parameters, RandomizeInsightModuleDataType);
            }
            // The random format is kept only for None and the two WebBuilder insight types, and is
            // cleared for every other insight type. DataFormat is set after the insight type so
            // the regex matches the final state.
            switch (_insightModuleDataType) {
                case AvailableInsightModuleDataType.None:
                case AvailableInsightModuleDataType.WebBuilderElement:
                case AvailableInsightModuleDataType.WebBuilderVariable:
                    DataFormat = dataFormat;
                    break;
                default:
                    DataFormat = null;
                    break;
            }
        }
    #endregion

        /// <summary>
        /// Needs a compiled regex with at least one capture group; group 1, trimmed, becomes the
        /// value. With the header pattern for "X-Trace", the text "X-Trace: abc " yields "abc".
        /// </summary>
        public bool IsDimensionMatch(string data, out string value) {
            value = null;
            if (_regexDataFormat == null) {
                return false;
            }
            bool rc = false;
            Match m = _regexDataFormat.Match(data);
            if (m.Success) {
                if (1 < m.Groups.Count) {
                    value = m.Groups[1].ToString().Trim();
                    rc = true;
                }
            }
            return rc;
        }

        /// <summary>
        /// A counter succeeds on any match, without needing a group; other metrics need group 1 to
        /// parse as a double in invariant culture. The result is then scaled or replaced by
        /// GetMetricMatchValue.
        /// </summary>
        public bool IsMetricMatch(string data, out double value) {
            value = 0;
            if (_regexDataFormat == null) {
                return false;
            }
            bool rc = false;
            Match m = _regexDataFormat.Match(data);
            if (m.Success) {
                rc = (IsMetricCounter ||
                        ((1 < m.Groups.Count) && 
                         double.TryParse(m.Groups[1].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)));
                if (rc) {
                    value = GetMetricMatchValue(value);
                }
            }
            return rc;
        }

        /// <summary>
        /// Null or unknown JSON fails. Counters and numeric values always succeed, while strings
        /// must parse as doubles.
        /// </summary>
        public bool IsMetricMatch(JsonObject json, out double value) {
            value = 0;
            if (json?.IsNullOrUnknown ?? true) {
                return false;
            }
            bool isString = json.IsString, 
                    rc = (IsMetricCounter || 
                            json.IsFloat ||
                            json.IsInteger ||
                            (isString && double.TryParse(json.StringObject, NumberStyles.Any, CultureInfo.InvariantCulture, out value)));
                if (rc) {
                    // Numeric JSON takes its value from FloatObject; a string's value comes from
                    // the TryParse above, and a counter's is replaced by 1 in the next step.
                    if (! isString) {
                        value = json.FloatObject;
                    }
                    if (rc) {
                        value = GetMetricMatchValue(value);
                    }
                }
            return rc;
        }

    #region Methods

        /// <summary>
        /// Converts to milliseconds: the seconds flag turns 1.5 into 1500 and the microseconds flag
        /// turns 2500 into 2.5. The seconds flag is checked first if both are set, and a counter
        /// always returns 1, so each match counts once.
        /// </summary>
        public double GetMetricMatchValue(double value) {
            double rc = value;
            if (! IsMetricCounter) {
                if (IsMetricTimingSeconds) {
                    rc *= 1000;
                } else if (IsMetricTimingMicroSeconds) {
                    rc /= 1000;
                }
            } else {
                rc = 1;
            }
            return rc;
        }
        #endregion
    }
}
