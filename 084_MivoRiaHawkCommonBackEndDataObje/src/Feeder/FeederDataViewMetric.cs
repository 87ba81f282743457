/*
 * Holds one metric entry of a data view: an id, a metric type, an optional associated id and key,
 * flag bits, optional min/max filter bounds and a change date. An instance is filled from a
 * DataViewMetric entity, copied from another instance, read back from a JSON dictionary or a
 * binary stream, or randomized. The binary form uses a fixed field layout for versions 0 to 2 and
 * hands later versions to JsonObject's BSON routines. Every path that sets the associated key goes
 * through the AssociatedKey property, which also rebuilds the cached JsonPath. IsFiltered tests a
 * value against the bounds and the FilterExclude flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.ConfigParameters;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

[DataContract]
public class FeederDataViewMetric: BaseVersionedData, ICloneable, IComparable<FeederDataViewMetric>, IDataValidator, IEquatable<FeederDataViewMetric>, IKey, IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IRandomize {
	/// <summary>
	/// Neither this nor MeasurementTypeValue is copied by the copy constructor, compared in Equals
	/// or written by any Write method, so both exist only in memory.
	/// </summary>
	public IMeasurement MeasurementObject { get; set; }
	public MeasurementType MeasurementTypeValue { get; set; }
	/// <summary>
	/// True only for the listed error and response-code metric types, e.g. ApiResponseCode gives
	/// true and any type not listed gives false.
	/// </summary>
	public bool IsSessionTermination => _metricType switch {
		AvailablePartitionTestReportMetricType.BrowserLoadError 			or
		AvailablePartitionTestReportMetricType.ScriptTransactionPageLoadError 	or
		AvailablePartitionTestReportMetricType.LoadResponseCode 			or
		AvailablePartitionTestReportMetricType.TransactionResponseCodeRegExNot122 or
		AvailablePartitionTestReportMetricType.ScriptErrorActionRam or
		AvailablePartitionTestReportMetricType.TraceRouteErrorCode or
		AvailablePartitionTestReportMetricType.AppDSnapRequestStatus or
		AvailablePartitionTestReportMetricType.AppDResource or
		AvailablePartitionTestReportMetricType.ApiErrorCode or
		AvailablePartitionTestReportMetricType.ApiResponseCode => true,
		_ => false
	};
	[DataMember]
	public int?				AssociatedId			 { get => _associatedId; set => _associatedId = value; }
	[DataMember]
	public string? 			AssociatedKey			 { get => _associatedKey; set {
		// SetMember stores the value with a limit of 32 and the randomize key; the path below is
		// then built from the stored field rather than from the raw value.
		ConfigParameter.SetMember(ref _associatedKey, value, 32, RandomizeAssociatedKeyKey);
		_jsonPath = JsonPath.Create(_associatedKey);
	}}
	[DataMember]
	public DateTime			ChangeDate				 { get => _changeDate; set => _changeDate = value; }
	[DataMember]
	public float?			FilterMax				 { get => _filterMax; set => _filterMax = value; }
	[DataMember]
	public float?			FilterMin				 { get => _filterMin; set => _filterMin = value; }
	/// <summary>
	/// Either bound alone counts, so an object with only FilterMin set reports a filter.
	/// </summary>
	public bool				HasFilter				 => _filterMin.HasValue || _filterMax.HasValue;
	[DataMember]
	public long				Id						 { get => _id; set => _id = value; }

	/// <summary>
	/// Version decides the binary layout: 0 to 2 use the fixed fields in Write/Read, 3 and above
	/// use BSON. Randomize also truncates the metric type to a byte below 4.
	/// </summary>
	public const byte		CurrentVersionValue		 = 4;
							public override byte
	CurrentVersion			 			 => CurrentVersionValue;
	public const string		ClassName				 = "FeederDataViewMetric";

	public const string		RandomizeVersionKey		 = $"{ClassName}.Version";

	public const string		RandomizeAssociatedIdKey = $"{ClassName}.AssociatedId";
	public const string		RandomizeAssociatedKeyKey = $"{ClassName}.AssociatedKey";
	public const string		RandomizeChangeDateKey	 = $"{ClassName}.ChangeDate";
	public const string		RandomizeFilterMaxKey	 = $"{ClassName}.FilterMax";
	public const string		RandomizeFilterMinKey	 = $"{ClassName}.FilterMin";
	public const string		RandomizeIdKey			 = $"{ClassName}.Id";
	public const string		RandomizeMetricFlagsKey	 = $"{ClassName}.MetricFlags";
	public const string		RandomizeMetricTypeIdKey = $"{ClassName}.MetricTypeId";

	/// <summary>
	/// Read looks entries up by these same short keys, so renaming one stops earlier written JSON
	/// from being read back.
	/// </summary>
	private const string	JsonKeyAssociatedId		 = "AI";
	private const string	JsonKeyAssociatedKey 	 = "AK";
	private const string	JsonKeyChangeDate	 	 = "CD";
	private const string	JsonKeyFilterMax	 	 = "FM";
	private const string	JsonKeyFilterMin	 	 = "F";
	private const string	JsonKeyId			 	 = "ID";
	private const string	JsonKeyMetricFlags	 	 = "MF";
	private const string	JsonKeyMetricType 	 	 = "MT";

	private static readonly RandomizeParameter RandomizeVersion				= new(RandomizeVersionKey,	CurrentVersionValue);
	private static readonly RandomizeParameter RandomizeAssociatedId		= new(RandomizeAssociatedIdKey,	1, 100);
	private static readonly RandomizeParameter RandomizeAssociatedKey		= new EnglishStringRandomizeParameter(RandomizeAssociatedKeyKey, RandomizeStringCase.Lower, 3, 8);
	private static readonly RandomizeParameter RandomizeChangeDate			= new(RandomizeChangeDateKey, 1, 100);
	/// <summary>
	/// Randomize turns a zero drawn from these lists into null, so the zero entries produce objects
	/// without that filter bound.
	/// </summary>
	private static readonly RandomizeParameter RandomizeFilterMax			= new(RandomizeFilterMaxKey,	0, 0, 0, 0, 0, 0, 0, 1000, 5000, 10000);
	private static readonly RandomizeParameter RandomizeFilterMin			= new(RandomizeFilterMinKey,	0, 0, 0, 0, 0, 0, 0, 100, 250, 500);
	private static readonly RandomizeParameter RandomizeId					= new(RandomizeIdKey,			1, 1000);
	private static readonly RandomizeParameter RandomizeMetricFlags			= new(RandomizeMetricFlagsKey,	0, 0, 0, 1);
	private static readonly RandomizeParameter RandomizeMetricTypeId		= new(RandomizeMetricTypeIdKey, 1, 10);

	private AvailableDataViewMetricFlags	_metricFlags;
	private AvailablePartitionTestReportMetricType _metricType;

	private float?			_filterMax;
	private float?			_filterMin;
	private int?			_associatedId;
	private long			_id;
	private DateTime		_changeDate;
	private string? 		_associatedKey;
	/// <summary>
	/// Derived from _associatedKey by the property setter; it is not serialized and not part of
	/// Equals.
	/// </summary>
	private JsonPath?		_jsonPath;

	public FeederDataViewMetric() { }

	public FeederDataViewMetric(long id) => _id = id;

	/// <summary>
	/// A null MetricFlags becomes 0 (no flags), and MetricTypeId is cast straight to the enum
	/// without a range check.
	/// </summary>
	public FeederDataViewMetric(DataViewMetric data)
	{
		_associatedId		= data.AssociatedId;
		// Assigned through the property, not the field, so the JsonPath cache is built as well.
		AssociatedKey		= data.AssociatedKey;
		_changeDate			= data.ChangeDate;
		_filterMax			= data.FilterMax;
		_filterMin			= data.FilterMin;
		_id					= data.Id;
		_metricFlags		= (AvailableDataViewMetricFlags)(data.MetricFlags ?? 0);
		_metricType			= (AvailablePartitionTestReportMetricType)data.MetricTypeId;
	}

	/// <summary>
	/// Base state is copied by the base constructor; AssociatedKey again goes through the property
	/// so the copy gets its own rebuilt path.
	/// </summary>
	public FeederDataViewMetric(FeederDataViewMetric copyFrom): base(copyFrom)	{
		_associatedId		= copyFrom._associatedId;
		AssociatedKey		= copyFrom._associatedKey;
		_changeDate			= copyFrom._changeDate;
		_filterMax			= copyFrom._filterMax;
		_filterMin			= copyFrom._filterMin;
		_id					= copyFrom._id;
		_metricFlags		= copyFrom._metricFlags;
		_metricType			= copyFrom._metricType;
	}

	public override int DictionaryCapacity => 17;

	/// <summary>
	/// The id boxed as a long, so two objects with equal ids share a key.
	/// </summary>
	public object Key => _id;

	public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

	/// <summary>
	/// Joins six fields with '|'. For example type 5, data type 2, associatedId 0, key "abc",
	/// sampled, no dimension gives "5|2||abc|1|0": an id that is null or not positive, and a null
	/// key, both leave an empty slot.
	/// </summary>
	public static string GetMetricKey(AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportMetricDataType dataType, int? associatedId = null, string? associatedKey = null, bool isSampled = false, AvailableLightCustomReportNonDateKey? dimensionType = null)
	=> string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}|{4}|{5}",
		(int)metricType,
		(int)dataType,
		(associatedId == null || (associatedId.Value <= 0)) ? null : associatedId.Value.ToString(CultureInfo.InvariantCulture),
		associatedKey,
		isSampled ? 1 : 0,
		dimensionType.HasValue ? (int) dimensionType.Value : 0);

	/// <summary>
	/// Needs a positive id, a date other than DateTime.MinValue, and at least one of a positive
	/// metric type, a positive associated id or a non-empty key; a null associated id fails its
	/// comparison.
	/// </summary>
	public bool				IsDataValid() => (0L < _id)
	&& (0 < (short)(_metricType)
	|| (0 < _associatedId)
	|| (!string.IsNullOrEmpty(_associatedKey)))
	&& !_changeDate.Equals(DateTime.MinValue);

	public object Clone() => new FeederDataViewMetric(this);

	/// <summary>
	/// Flags and type are widened to long here, while Read takes them back as int and short.
	/// </summary>
	public override void Write(IDictionary<string, JsonObject> writer) => new JsonSerializationBuilder(writer)
	.AddEntry(JsonKeyAssociatedId,		_associatedId,		null)
	.AddEntry(JsonKeyAssociatedKey,		_associatedKey,		null)
	.AddEntry(JsonKeyChangeDate,		_changeDate,		default(DateTime))
	.AddEntry(JsonKeyFilterMax,			_filterMax,			null)
	.AddEntry(JsonKeyFilterMin,			_filterMin,			null)
	.AddEntry(JsonKeyId,				_id,				0)
	.AddEntry(JsonKeyMetricFlags,		(long)_metricFlags,	0)
	.AddEntry(JsonKeyMetricType,		(long)_metricType,	0);


	/// <summary>
	/// Missing entries fall back to the given defaults, e.g. a missing ID leaves 0, which makes
	/// IsDataValid false.
	/// </summary>
	public override void Read(IDictionary<string, JsonObject> reader)
	{
		var deserializer	= new JsonDeserializer(reader);
		_associatedId		= deserializer.GetIntNullable(JsonKeyAssociatedId,		null);
		// Goes through the property so the JsonPath matches the key just read.
		AssociatedKey		= deserializer.GetString(JsonKeyAssociatedKey,			null);
		_changeDate			= deserializer.GetDateTime(JsonKeyChangeDate,			default);
		_filterMax			= deserializer.GetFloatNullable(JsonKeyFilterMax,		null);
		_filterMin			= deserializer.GetFloatNullable(JsonKeyFilterMin,		null);
		_id					= deserializer.GetLong(JsonKeyId,						0L);
		_metricFlags		= (AvailableDataViewMetricFlags)deserializer.GetInt(JsonKeyMetricFlags, 0);
		_metricType			= (AvailablePartitionTestReportMetricType)deserializer.GetShort(JsonKeyMetricType, 0);
	}

	/// <summary>
	/// Orders by metric type only, so objects that differ in any other field still compare as 0.
	/// </summary>
	public int				CompareTo(FeederDataViewMetric other) => _metricType.CompareTo(other._metricType);

	public override void	Write(BinaryWriter writer)
	{
		// The base writes first, and its Version chooses the layout below.
		base.Write(writer);
		switch (Version)
		{
		case 0: case 1: case 2:
			writer.Write(_id);
			// In this layout the metric type takes a single byte, and Read takes it back the same
			// way.
			writer.Write((byte)_metricType);
			writer.WriteNullable(_associatedId);
			writer.Write((int)_metricFlags);
			writer.WriteNullable(_filterMin);
			writer.WriteNullable(_filterMax);
			writer.WriteDateTime(_changeDate);
			// Only version 2 carries the key; versions 0 and 1 end right after the date.
			if (1 < Version)
				writer.WriteVarString1(_associatedKey);
			writer.WriteEndOfRecord();
			break;
		default:
			JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
			break;
		}
	}

	public override void	Read(BinaryReader reader)
	{
		// Must mirror Write exactly: the base read sets Version, which picks the layout.
		base.Read(reader);
		switch (Version)
		{
		case 0: case 1: case 2: {
			_id = reader.ReadInt64();
			_metricType = (AvailablePartitionTestReportMetricType)reader.ReadByte();
			reader.ReadNullable(out _associatedId);
			_metricFlags = (AvailableDataViewMetricFlags)reader.ReadInt32();
			reader.ReadNullable(out _filterMin);
			reader.ReadNullable(out _filterMax);
			reader.ReadDateTime(ref _changeDate);
			// Read into a local and assigned through the property, so the path is rebuilt and
			// versions 0 and 1 end with a null key.
			string? associatedKey	= null;
			if (1 < Version)
				reader.ReadVarString1(ref associatedKey);
			AssociatedKey = associatedKey;
			reader.ReadEndOfRecord();
			break; }
		default:
			JsonObject.ReadBson(this, reader, true);
			break;
		}
	}

	/// <summary>
	/// Column order matches the cells in GetMonitorContentPivoted, so header and rows line up.
	/// </summary>
	public string	GetMonitorHeaderPivoted(MonitorFormat format) => new HtmlWriter()
	.Table()
		.Tr().Th("Version").Th("ID")
		.Th("Metric-Type")
		.Th("Associated-ID")
		.Th("Associated-Key")
		.Th("Metric-Flags")
		.Th("Filter-Min")
		.Th("Filter-Max")
		.Th("Change-Date (UTC)")
		.TrEnd()
	.ToString();

	public override string	GetMonitorContent(MonitorFormat format)
	{
		var writer = new HtmlWriter();
		writer.TableKeyValueRecord("Version",				Version);
		writer.TableKeyValueRecord("ID",					_id);
		writer.TableKeyValueRecord("Metric-Type",			_metricType);
		writer.TableKeyValueRecord("Associated-ID",			_associatedId);
		writer.TableKeyValueRecord("Associated-Key",		_associatedKey);
		// Flags are shown as their names rather than the raw number.
		writer.TableKeyValueRecord("Metric-Flags",			EnumerationUtility.GetBitFlagsString<AvailableDataViewMetricFlags>((long)_metricFlags, false, true));
		writer.TableKeyValueRecord("Filter-Min",			_filterMin);
		writer.TableKeyValueRecord("Filter-Max",			_filterMax);
		writer.TableKeyValueRecord("Change-Date (UTC)",		DateTimeUtility.GetString(_changeDate));
		return writer.ToString();
	}

	public string GetMonitorContentPivoted(MonitorFormat format) => new HtmlWriter()
	.Tr()
		.Td(Version,			HtmlAlign.Center)
		.Td(_id,				HtmlAlign.Right)
		.Td(_metricType)
		.Td(_associatedId,		HtmlAlign.Right)
		.Td(_associatedKey)
		.Td(EnumerationUtility.GetBitFlagsString<AvailableDataViewMetricFlags>((long)_metricFlags, false, true))
		.Td(_filterMin)
		.Td(_filterMax)
		.Td(DateTimeUtility.GetString(_changeDate))
	.TrEnd()
	.ToString();

	/// <summary>
	/// Compares the base state and every serialized field; the cached JsonPath is left out because
	/// it follows from the key.
	/// </summary>
	public bool				Equals(FeederDataViewMetric? other) 	=> null != other
	&& base.Equals(other)
	&& _id.Equals(other._id)
	&& _metricType.Equals(other._metricType)
	&& _associatedId.Equals(other._associatedId)
	&& Equals(_associatedKey, other._associatedKey)
	&& _metricFlags.Equals(other._metricFlags)
	&& _filterMin.Equals(other._filterMin)
	&& _filterMax.Equals(other._filterMax)
	&& _changeDate.Equals(other._changeDate);

	public void				Randomize(IDictionary<string, RandomizeParameter> parameters)
	{
		// Version is drawn first because the type width and the presence of the key depend on it.
		Version				= RandomizeUtility.RandomByte(parameters, RandomizeVersion);
		byte version		= Version;
		_id					= RandomizeUtility.RandomLong(parameters, RandomizeId);
		_metricType			= (AvailablePartitionTestReportMetricType)RandomizeUtility.RandomShort(parameters, RandomizeMetricTypeId);
		// Keeps only the low byte, e.g. 300 becomes 44.
		if (version < 4)
			_metricType = (AvailablePartitionTestReportMetricType)((byte)_metricType);
		_associatedId = null;
		// An associated id is generated only for metric type 0, and a drawn 0 is stored as null.
		if (_metricType == 0) {
			_associatedId = RandomizeUtility.RandomInt(parameters, RandomizeAssociatedId);
			if (_associatedId.Value == 0) _associatedId = null;
		}
		_metricFlags = (AvailableDataViewMetricFlags)RandomizeUtility.RandomInt(parameters, RandomizeMetricFlags);
		_filterMax = RandomizeUtility.RandomInt(parameters, RandomizeFilterMax);
		if (0f == _filterMax) _filterMax = null;
		_filterMin = RandomizeUtility.RandomInt(parameters, RandomizeFilterMin);
		if (0f == _filterMin) _filterMin = null;
		_changeDate			= RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
		string? associatedKey = null;
		// A key is generated only from version 2 upward and only for type 0, matching the binary
		// layout, which stores a key only from version 2.
		if (1 < version)
			if (_metricType == 0)
				associatedKey	= RandomizeUtility.RandomString(parameters, RandomizeAssociatedKey);
		AssociatedKey		= associatedKey;
	}
	/// <summary>
	/// Get whether the value was filtered
	/// </summary>
	/// <param name="value">Value to test</param>
	/// <returns>True if the value actually was filtered</returns>
	public bool		IsFiltered(double value)
	{
		// Bounds are inclusive and a missing bound does not restrict. With min 100 and max 500,
		// 250 gives true and 600 false; with FilterExclude set, 600 gives true.
		bool result 	= (!_filterMin.HasValue    || _filterMin.Value <= value)
		               && (!_filterMax.      HasValue || (_filterMax.Value    >= value));
		if (IsFilterExclude)
			result = !result;
		return result;
	}

	/// <summary>
	/// True if any of the given bits is set when several are passed.
	/// </summary>
	public bool		GetFlag(AvailableDataViewMetricFlags flags)	=> 0 < (_metricFlags & flags);
	public void		SetFlag(AvailableDataViewMetricFlags flags, bool add)
	{
		if (add)
			 _metricFlags |= flags;
		else _metricFlags -= (_metricFlags & flags);
	}
	/// <summary>
	/// Not serialized on its own because it lives inside MetricFlags, which is.
	/// </summary>
	[IgnoreDataMember]
	public bool IsFilterExclude
	{
		get => GetFlag(AvailableDataViewMetricFlags.FilterExclude);
		set => SetFlag(AvailableDataViewMetricFlags.FilterExclude, value);
	}
	[IgnoreDataMember]
	public bool IsFilterOnly
	{
		get => GetFlag(AvailableDataViewMetricFlags.FilterOnly);
		set => SetFlag(AvailableDataViewMetricFlags.FilterOnly, value);
	}

	public JsonPath? JsonPathObject => _jsonPath;

	[DataMember]
	public AvailableDataViewMetricFlags	MetricFlags	{ get => _metricFlags; set => _metricFlags = value; }

	/// <summary>
	/// Assigns the field directly with no range check, unlike the constructors' casts from stored
	/// numbers.
	/// </summary>
	[DataMember]
	public AvailablePartitionTestReportMetricType MetricType { get => _metricType; set => _metricType = value; }
}
