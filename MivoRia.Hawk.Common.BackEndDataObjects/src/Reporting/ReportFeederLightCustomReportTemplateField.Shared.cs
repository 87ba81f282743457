/*
 * Holds one field of a light custom report template: its metric and data type, derivative and
 * histogram kinds, custom test data element reference, sort order, summary marker and optional bit
 * flags. An instance is filled from the LightCustomReportTemplateField entity, copied, or
 * randomized for tests. It is persisted either to a JSON-style dictionary under short keys or to a
 * binary stream whose layout depends on Version. Versions up to 7 use a fixed field order that
 * grows with each version, and later versions go through JsonObject BSON helpers. The same values
 * are also rendered as HTML monitor rows, either as a key-value table or as one pivoted row under
 * a matching header.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using AvailablePartitionTestReportMetricType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType;
using AvailablePartitionTestReportMetricDataType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricDataType;
using AvailablePartitionTestReportMetricDerivativeType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricDerivativeType;
using AvailableLightCustomTemplateFieldFlagsBitWise = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomTemplateFieldFlagsBitWise;
using AvailableLightCustomReportTemplateFlagsBitWise = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportTemplateFlagsBitWise;
using AvailablePartitionTestReportMetricHistogramDataType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricHistogramDataType;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
	[Serializable]
	[DataContract]
	[SuppressMessage("Microsoft.Design", "CA1036")]
	public class ReportFeederLightCustomReportTemplateField : BaseVersionedData, ICloneable, IComparable<ReportFeederLightCustomReportTemplateField>, IEquatable<ReportFeederLightCustomReportTemplateField>, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IRandomize
	{
		/// <summary>
		/// Format version given to new data; Randomize and GetVersionParameters compare against it,
		/// and the binary Write and Read pick a layout from the instance's Version.
		/// </summary>
		public const byte CurrentVersionValue = 10;
		public const string ClassName = "ReportFeederLightCustomReportTemplateField";
		/// <summary>
		/// Built with the current version as its only value, so by default Randomize produces
		/// records in the newest layout unless a caller supplies other parameters under
		/// RandomizeVersionKey.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
		public const string RandomizeVersionKey = "ReportFeederLightCustomReportTemplateField.Version";
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
		public const string RandomizeChangeDateKey = "ReportFeederLightCustomReportTemplateField.ChangeDate";
		private static readonly RandomizeParameter RandomizeCustomTestDataElementId = new RandomizeParameter(RandomizeCustomTestDataElementIdKey, 1000, 9999);
		public const string RandomizeCustomTestDataElementIdKey = "ReportFeederLightCustomReportTemplateField.CustomTestDataElementId";
		private static readonly RandomizeParameter RandomizeCustomTestDataElementKey = new EnglishStringRandomizeParameter(RandomizeCustomTestDataElementKeyKey, 1, 8);
		public const string RandomizeCustomTestDataElementKeyKey = "ReportFeederLightCustomReportTemplateField.CustomTestDataElementKey";
		private static readonly RandomizeParameter RandomizeDataType = new RandomizeParameter(RandomizeDataTypeKey, 0, 26);
		public const string RandomizeDataTypeKey = "ReportFeederLightCustomReportTemplateField.DataType";
		private static readonly RandomizeParameter RandomizeDataTypeModifier = new RandomizeParameter(RandomizeDataTypeModifierKey, 0, 100);
		public const string RandomizeDataTypeModifierKey = "ReportFeederLightCustomReportTemplateField.DataTypeModifier";
		private static readonly RandomizeParameter RandomizeDerivativeType = new RandomizeParameter(RandomizeDerivativeTypeKey, 0, 4);
		public const string RandomizeDerivativeTypeKey = "ReportFeederLightCustomReportTemplateField.DerivativeType";
		/// <summary>
		/// Zero appears four times in the listed values; Randomize turns a drawn zero into null, so
		/// many random fields carry no flags at all.
		/// </summary>
		private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 0, 0, 0, 1, 2);
		[SuppressMessage("Microsoft.Naming", "CA1726")]
		public const string RandomizeFlagsKey = "ReportFeederLightCustomReportTemplateField.Flags";
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 100000, 999999);
		public const string RandomizeIdKey = "ReportFeederLightCustomReportTemplateField.Id";
		private static readonly RandomizeParameter RandomizeIsAdditionalSummary = new RandomizeParameter(RandomizeIsAdditionalSummaryKey, 0, 0, 0, 0, 1);
		public const string RandomizeIsAdditionalSummaryKey = "ReportFeederLightCustomReportTemplateField.IsAdditionalSummary";
		private static readonly RandomizeParameter RandomizeMetricType = new RandomizeParameter(RandomizeMetricTypeKey, 0, 55);
		public const string RandomizeMetricTypeKey = "ReportFeederLightCustomReportTemplateField.MetricType";
		/// <summary>
		/// The upper bound 1 + 2 + 4 + 8 = 15 is every combination of the four lowest monitor type
		/// bits.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0, 1 + 2 + 4 + 8);
		[SuppressMessage("Microsoft.Naming", "CA1726")]
		public const string RandomizeMonitorTypeBitFlagsKey = "ReportFeederLightCustomReportTemplateField.MonitorTypeBitFlags";
		private static readonly RandomizeParameter RandomizeOrderNumber = new RandomizeParameter(RandomizeOrderNumberKey, 0, 100);
		public const string RandomizeOrderNumberKey = "ReportFeederLightCustomReportTemplateField.OrderNumber";
		private const short DefaultCustomTestDataElementId = 10;
		private static readonly RandomizeParameter RandomizehistogramDataType = new RandomizeParameter(RandomizehistogramDataTypeKey, 0, 2);
		public const string RandomizehistogramDataTypeKey = "ReportFeederLightCustomReportTemplateField.histogramDataType";

		/// <summary>
		/// Short keys used by the dictionary Write and Read; renaming any of them makes stored data
		/// under the old key read back as the default.
		/// </summary>
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyCustomTestDataElementId = "CT";
		private const string JsonKeyCustomTestDataElementKey = "CK";
		private const string JsonKeyDataType = "DT";
		private const string JsonKeyDataTypeModifier = "D";
		private const string JsonKeyDerivativeType = "DET";
		private const string JsonKeyFlags = "F";
		private const string JsonKeyHistogramDataType = "HD";
		private const string JsonKeyId = "ID";
		private const string JsonKeyIsAdditionalSummary = "IA";
		private const string JsonKeyMetricType = "MT";
		private const string JsonKeyMonitorTypeBitFlags = "M";
		private const string JsonKeyOrderNumber = "ON";

		private long _id;
		/// <summary>
		/// Held as a long, but binary layouts of version 6 and below store only an int, so bits
		/// above 31 are lost in those versions.
		/// </summary>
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
		/// <summary>
		/// Null means no flags were set; Equals treats null and zero as the same, while the binary
		/// and JSON forms keep them apart.
		/// </summary>
		private int? _flags;
		private string _customTestDataElementKey;

		[DataMember]
		public DateTime ChangeDate { get { return (_changeDate); } set { _changeDate = value; } }
		[DataMember]
		public int CustomTestDataElementId { get { return (_customTestDataElementId); } set { _customTestDataElementId = 0 < value ? value : 0; } }
		[DataMember]
		public string CustomTestDataElementKey { get { return (_customTestDataElementKey); } set { ConfigParameter.SetMember(ref _customTestDataElementKey, value, 32, RandomizeCustomTestDataElementKeyKey); } }
		[DataMember]
		public AvailablePartitionTestReportMetricDataType DataType { get { return (_dataType); } set { _dataType = value; } }
		[DataMember]
		public float DataTypeModifier { get { return (_dataTypeModifier); } set { _dataTypeModifier = value; } }
		[DataMember]
		public AvailablePartitionTestReportMetricDerivativeType DerivativeType { get { return (_derivativeType); } set { _derivativeType = value; } }
		[DataMember]
		public int? Flags { get { return (_flags); } set { _flags = value; } }
		/// <summary>
		/// Not a data member because its state lives in Flags; reading it on null Flags gives
		/// false.
		/// </summary>
		[IgnoreDataMember]
		[SuppressMessage("Microsoft.Naming", "CA1726")]
		public bool HasFlagSortByAscending { get { return HasFlag(AvailableLightCustomTemplateFieldFlagsBitWise.SortByAscending); } set { SetFlag(AvailableLightCustomTemplateFieldFlagsBitWise.SortByAscending, value); } }
		[IgnoreDataMember]
		[SuppressMessage("Microsoft.Naming", "CA1726")]
		public bool HasFlagSortByDescending { get { return HasFlag(AvailableLightCustomTemplateFieldFlagsBitWise.SortByDescending); } set { SetFlag(AvailableLightCustomTemplateFieldFlagsBitWise.SortByDescending, value); } }
		[DataMember]
		public long Id { get { return (_id); } set { _id = value; } }
		[DataMember]
		public bool IsAdditionalSummary { get { return (_isAdditionalSummary); } set { _isAdditionalSummary = value; } }
		[DataMember]
		public AvailablePartitionTestReportMetricType MetricType { get { return (_metricType); } set { _metricType = value; } }
		[DataMember]
		public byte OrderNumber { get { return (_orderNumber); } set { _orderNumber = value; } }
		[DataMember]
		[SuppressMessage("Microsoft.Naming", "CA1726")]
		public long MonitorTypeBitFlags { get { return (_monitorTypeBitFlags); } set { _monitorTypeBitFlags = value; } }
		[DataMember]
		public AvailablePartitionTestReportMetricHistogramDataType HistogramDataType { get { return (_histogramDataType); } set { _histogramDataType = value; } }

		public override byte CurrentVersion { get { return (CurrentVersionValue); } }
		public override int DictionaryCapacity { get { return (23); } }
		/// <summary>
		/// Exposes the Id as the lookup key, boxed as a long.
		/// </summary>
		public object Key { get { return (_id); } }

		public ReportFeederLightCustomReportTemplateField()
		{
		}

		/// <summary>
		/// OrderNumber and ChangeDate are not parameters here and stay at their defaults until set
		/// afterwards.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1726")]
		public ReportFeederLightCustomReportTemplateField(long id, long monitorTypeBitFlags, AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportMetricDataType dataType, AvailablePartitionTestReportMetricDerivativeType derivativeType, int customTestDataElementId, float dataTypeModifier, bool isAdditionalSummary, int? flags = default(int?), AvailablePartitionTestReportMetricHistogramDataType histogramDataType = AvailablePartitionTestReportMetricHistogramDataType.NaN, string customTestDataElementKey = null)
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
			CustomTestDataElementKey = customTestDataElementKey;
		}

		/// <summary>
		/// Nullable entity columns collapse to zero through GetValueOrDefault, so a missing metric,
		/// derivative or histogram type becomes the enum's zero value and a missing modifier
		/// becomes 0.0.
		/// </summary>
		public ReportFeederLightCustomReportTemplateField(LightCustomReportTemplateField data)
		{
			_changeDate = data.ChangeDate;
			_customTestDataElementId = data.CustomTestDataElementId.GetValueOrDefault();
			CustomTestDataElementKey = data.CustomTestDataElementKey;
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
		/// Copies the base state through the base constructor and every field directly; Clone
		/// relies on this, and the key is copied without passing through its setter.
		/// </summary>
		public ReportFeederLightCustomReportTemplateField(ReportFeederLightCustomReportTemplateField copyFrom)
			: base(copyFrom)
		{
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

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key, so the
		/// parameter set can be tuned for an older layout.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
		}

		public object Clone()
		{
			return (new ReportFeederLightCustomReportTemplateField(this));
		}

		/// <summary>
		/// Enum values are widened to long for writing, but Read takes them back with narrower
		/// getters, so the stored numbers must stay within byte, or short for the metric type.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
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
				.AddEntry(JsonKeyOrderNumber, _orderNumber)
				;
		}

		/// <summary>
		/// Every field is overwritten, including ones a given record might lack, in which case the
		/// deserializer's result for that key is used.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var deserializer = new JsonDeserializer(reader);
			_changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
			_customTestDataElementId = deserializer.GetInt(JsonKeyCustomTestDataElementId);
			_customTestDataElementKey = deserializer.GetString(JsonKeyCustomTestDataElementKey);
			_dataType = (AvailablePartitionTestReportMetricDataType)deserializer.GetByte(JsonKeyDataType);
			_dataTypeModifier = deserializer.GetFloat(JsonKeyDataTypeModifier);
			_derivativeType = (AvailablePartitionTestReportMetricDerivativeType)deserializer.GetByte(JsonKeyDerivativeType);
			_flags = deserializer.GetIntNullable(JsonKeyFlags);
			_histogramDataType = (AvailablePartitionTestReportMetricHistogramDataType)deserializer.GetByte(JsonKeyHistogramDataType);
			_id = deserializer.GetLong(JsonKeyId);
			_isAdditionalSummary = deserializer.GetBool(JsonKeyIsAdditionalSummary);
			_metricType = (AvailablePartitionTestReportMetricType)deserializer.GetShort(JsonKeyMetricType);
			_monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags);
			_orderNumber = deserializer.GetByte(JsonKeyOrderNumber);
		}

		/// <summary>
		/// Orders non-summary fields before summary ones, since false sorts before true, then by
		/// OrderNumber and finally by Id; two non-summary fields with order numbers 3 and 5 sort 3
		/// first whatever their ids. The other value must not be null.
		/// </summary>
		public int CompareTo(ReportFeederLightCustomReportTemplateField other)
		{
			var rc = (_isAdditionalSummary.CompareTo(other._isAdditionalSummary));
			if (rc == 0)
				{
				rc = _orderNumber.CompareTo(other._orderNumber);
				if (rc == 0)
					rc = _id.CompareTo(other._id);
				}
			return (rc);
		}

		public override void Write(BinaryWriter writer)
		{
			// The base record is written first, and only then is Version read, because the rest of
			// the layout depends on it.
			base.Write(writer);
			var version = Version;
			if (7 < version)
			{
				// From version 8 the whole object goes out through the BSON helper and none of the
				// positional fields below are written.
				JsonObject.WriteBson(this, writer, true, 4);
				return;
			}
			// Positional layout: every field up to the change date is present from version 1, and
			// each nested check below appends what a later version added, so Read must test the
			// same thresholds in the same order.
			writer.Write(_id);
			if (6 < version)
				writer.Write(_monitorTypeBitFlags);
			else
				writer.Write((int)_monitorTypeBitFlags);
			// Metric and data types are stored as single bytes in this layout, which is why
			// Randomize narrows the metric type to a byte for versions before 10.
			writer.Write((byte)_metricType);
			writer.Write((byte)_dataType);
			writer.Write(_customTestDataElementId);
			writer.Write(_isAdditionalSummary);
			writer.Write(_orderNumber);
			BinaryFileUtility.WriteDateTime(writer, _changeDate);
			// Version 2 adds the modifier, stored as a whole byte until version 6 switches it to a
			// full float, so a modifier of 2.75 written under version 5 reads back as 2.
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
						BinaryFileUtility.WriteNullable(writer, _flags);
						if (4 < version)
						{
							writer.Write((byte)_histogramDataType);
						}
					}
				}
			}
			// Closes the record with the marker that Read checks for at the same point.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		public override void Read(BinaryReader reader)
		{
			// Must mirror Write: base first, then Version decides whether the BSON path or the
			// positional layout follows.
			base.Read(reader);
			var version = Version;
			if (7 < version)
			{
				JsonObject.ReadBson(this, reader, true);
				return;
			}
			// Version 6 and below store the monitor flags as an int, which is widened back to long
			// here.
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
			// Resets the later-version fields before the version checks so an older record, or a
			// reused instance, does not keep stale values; a version 3 record ends with its
			// derivative type, leaving Flags null and the histogram type at default.
			_dataTypeModifier = default(float);
			_derivativeType = default(AvailablePartitionTestReportMetricDerivativeType);
			_flags = default(int?);
			_histogramDataType = default(AvailablePartitionTestReportMetricHistogramDataType);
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
			// Fails the read here if the stream is not positioned at the end-of-record marker
			// Write placed.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Opens the table with one header row whose column order must match the cells written by
		/// GetMonitorContentPivoted.
		/// </summary>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			var rc = new HtmlWriter();
			rc
				.Table()
				.Tr()
				.Th("Version")
				.Th(JsonKeyId)
				.Th("Monitor-Type-Bit-Flags")
				.Th("Metric-Type")
				.Th("Data-Type")
				.Th("Custom-Test-Data-Element-ID")
				.Th("Custom-Test-Data-Element-Key")
				.Th("Data-Type-Modifier")
				.Th("Is-Additional-Summary")
				.Th("Order-Number")
				.Th("Derivative-Type")
				.Th("Field-Bit-Flags")
				.Th("Histogram-Data-Type")
				.Th("Change-Date UTC")
				.TrEnd();
			return (rc.ToString());
		}

		/// <summary>
		/// Renders one key-value table; several values are shown only where they mean something for
		/// the data type, and other cells hold a non-breaking space.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			var rc = new HtmlWriter();
			rc.TableKeyValueRecord("Version", Version);
			rc.TableKeyValueRecord(JsonKeyId, _id);
			rc.TableKeyValueRecord("Monitor-Type-Bit-Flags", _monitorTypeBitFlags.GetMonitorTypeBitFlagsString());
			rc.TableKeyValueRecord("Metric-Type", _metricType);
			rc.TableKeyValueRecord("Data-Type", _dataType);
			rc.TableKeyValueRecord("Custom-Test-Data-Element-ID", _customTestDataElementId);
			rc.TableKeyValueRecord("Custom-Test-Data-Element-Key", _customTestDataElementKey);
			// The modifier appears only for FixedDecimal data, with three decimals in invariant
			// culture, so 2.5 shows as "2.500".
			rc.TableKeyValueRecord("Data-Type-Modifier", _dataType == AvailablePartitionTestReportMetricDataType.FixedDecimal ?
					_dataTypeModifier.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;");
			rc.TableKeyValueRecord("Is-Additional-Summary", _isAdditionalSummary);
			rc.TableKeyValueRecord("Order-Number", _orderNumber);
			rc.TableKeyValueRecord("Derivative-Type", _derivativeType);
			// Flags are shown as names of set bits only when a value exists; null shows as a blank
			// cell.
			rc.TableKeyValueRecord("Field-Bit-Flags", _flags.HasValue ? EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportTemplateFlagsBitWise>(_flags.Value, false, true) : "&nbsp;");
			// The histogram kind is shown only for the two response time histogram data types.
			rc.TableKeyValueRecord("Histogram-Data-Type", _dataType == AvailablePartitionTestReportMetricDataType.ResponseTimeHistogram ||
					(DataType == AvailablePartitionTestReportMetricDataType.WebPageResponseTimeHistogram) ? _histogramDataType.ToString() : "&nbsp;");
			rc.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.IsoWithMilliseconds));
			return (rc.ToString());
		}

		/// <summary>
		/// Produces one row per field in the same column order as GetMonitorHeaderPivoted, applying
		/// the same rules for blank cells as GetMonitorContent.
		/// </summary>
		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			var rc = new HtmlWriter();
			rc
				.Tr()
				.Td(Version)
				.Td(_id)
				.Td(_monitorTypeBitFlags.GetMonitorTypeBitFlagsString())
				.Td(_metricType)
				.Td(_dataType)
				.Td(_customTestDataElementId)
				.Td(_customTestDataElementKey)
				.Td(_dataType == AvailablePartitionTestReportMetricDataType.FixedDecimal ?
					_dataTypeModifier.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_isAdditionalSummary, "center")
				.Td(_orderNumber)
				.Td(_derivativeType)
				.Td(_flags.HasValue ? EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportTemplateFlagsBitWise>(_flags.Value, false, true) : "&nbsp;")
				.Td(_dataType == AvailablePartitionTestReportMetricDataType.ResponseTimeHistogram ||
					(DataType == AvailablePartitionTestReportMetricDataType.WebPageResponseTimeHistogram) ? _histogramDataType.ToString() : "&nbsp;")
				.Td(HtmlUtility.Nobr(_changeDate.GetString(DateTimeUtility.Format.IsoWithMilliseconds)))
				.TrEnd();
			return (rc.ToString());
		}

		/// <summary>
		/// Compares the base state and every field; Flags are compared through GetValueOrDefault,
		/// so null equals zero. The other value must not be null.
		/// </summary>
		public bool Equals(ReportFeederLightCustomReportTemplateField other)
		{
			return base.Equals(other)
				&& _id.Equals(other._id)
				&& _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
				&& _metricType.Equals(other._metricType)
				&& _dataType.Equals(other._dataType)
				&& _customTestDataElementId.Equals(other._customTestDataElementId)
				&& String.Equals(_customTestDataElementKey, other._customTestDataElementKey)
				&& _isAdditionalSummary.Equals(other._isAdditionalSummary)
				&& _orderNumber.Equals(other._orderNumber)
				&& _changeDate.Equals(other._changeDate)
				&& _dataTypeModifier.Equals(other._dataTypeModifier)
				&& _derivativeType.Equals(other._derivativeType)
				&& _flags.GetValueOrDefault().Equals(other._flags.GetValueOrDefault())
				&& _histogramDataType.Equals(other._histogramDataType)
				;
		}

		/// <summary>
		/// Version is drawn first because every later choice depends on it, and fields that the
		/// chosen layout cannot carry are left at their defaults so a Write and Read round trip
		/// gives an equal object.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = parameters.RandomByte(RandomizeVersion);
			var version = Version;
			_id = parameters.RandomLong(RandomizeId);
			if (6 < version)
				_monitorTypeBitFlags = parameters.RandomLong(RandomizeMonitorTypeBitFlags);
			else
				_monitorTypeBitFlags = parameters.RandomInt(RandomizeMonitorTypeBitFlags);
			_metricType = (AvailablePartitionTestReportMetricType)parameters.RandomShort(RandomizeMetricType);
			// Keeps only the low byte for versions before 10, matching the byte width the
			// positional layout stores.
			if (version < 10)
				_metricType = (AvailablePartitionTestReportMetricType)(byte)_metricType;
			_dataType = (AvailablePartitionTestReportMetricDataType)parameters.RandomByte(RandomizeDataType);
			_customTestDataElementId = 0;
			_customTestDataElementKey = null;
			// Only the custom test data element metric gets an element id, and only versions from
			// 9 also get a key.
			if (_metricType == AvailablePartitionTestReportMetricType.MonitoringPointCustomTestDataElementValue)
			{
				_customTestDataElementId = parameters.RandomInt(RandomizeCustomTestDataElementId);
				if (8 < version)
					CustomTestDataElementKey = parameters.RandomString(RandomizeCustomTestDataElementKey);
			}
			_isAdditionalSummary = parameters.RandomBoolean(RandomizeIsAdditionalSummary);
			_orderNumber = parameters.RandomByte(RandomizeOrderNumber);
			_changeDate = parameters.RandomDateTime(RandomizeChangeDate);
			_dataTypeModifier = default(float);
			_derivativeType = default(AvailablePartitionTestReportMetricDerivativeType);
			_flags = default(int?);
			_histogramDataType = default(AvailablePartitionTestReportMetricHistogramDataType);
			if (1 < version)
			{
				// The modifier is drawn only for FixedDecimal data, as a whole byte before version
				// 6 to match what that layout can store.
				if (_dataType == AvailablePartitionTestReportMetricDataType.FixedDecimal)
				{
					if (5 < version)
						_dataTypeModifier = parameters.RandomFloat(RandomizeDataTypeModifier);
					else
						_dataTypeModifier = parameters.RandomByte(RandomizeDataTypeModifier);
				}
				if (2 < version)
				{
					_derivativeType = (AvailablePartitionTestReportMetricDerivativeType)parameters.RandomByte(RandomizeDerivativeType);
					if (3 < version)
					{
						_flags = parameters.RandomInt(RandomizeFlags);
						// A drawn zero becomes null.
						if (0 == _flags)
							_flags = default(int?);
						if (4 < version)
						{
							// A histogram kind is drawn only for the two histogram data types and
							// only from version 5, when the layout first stores it.
							if (_dataType == AvailablePartitionTestReportMetricDataType.ResponseTimeHistogram ||
								(DataType == AvailablePartitionTestReportMetricDataType.WebPageResponseTimeHistogram))
							{
								_histogramDataType = (AvailablePartitionTestReportMetricHistogramDataType)parameters.RandomByte(RandomizehistogramDataType);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Null Flags count as having no bits set; otherwise the flag's bits are masked out of the
		/// value.
		/// </summary>
		private bool HasFlag(AvailableLightCustomTemplateFieldFlagsBitWise flag)
		{
			return _flags.HasValue && 0 < (_flags.Value & (int)flag);
		}

		/// <summary>
		/// Setting a flag on null Flags creates a value holding only that flag, and clearing a flag
		/// on null leaves it null; clearing the last set bit leaves zero rather than null.
		/// </summary>
		private void SetFlag(AvailableLightCustomTemplateFieldFlagsBitWise flag, bool value)
		{
			if (value)
				_flags = _flags.GetValueOrDefault() | (int)flag;
			else if (_flags.HasValue)
				_flags = _flags.Value & ~(int)flag;
		}
	}
}
