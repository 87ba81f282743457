/*
 * Models a label key (numeric id and keyword-style name) that owns an ordered list of label
 * values, each with its own id and name. Both classes serialize to a byte-keyed dictionary inside
 * a binary BSON stream and to a string-keyed JSON dictionary, writing the base versioned state
 * before their own fields. A "light" JSON and XML form carries only names, and a matching light
 * equality compares only names, while full equality also checks base state and ids. Randomize
 * fills instances from parameter ranges, the monitor methods emit HTML table rows, and ToString
 * yields an escaped "key:value;" encoding of every value.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// Label key whose Values list is capped at MaxLabelValues by AddValue; the Values setter and
	/// the Read methods assign a list as is.
	/// </summary>
	[DataContract]
	[CPDataContract(26)]
	public class FeederLabel : BaseVersionedData, IEquatable<FeederLabel>, IRandomize, IMonitorHeaderContentFooterPivoted, IJsonReaderWriterByteDictionary, ICloneable
	{
		/// <summary>
		/// Hides the base constant; CurrentVersion returns it, and the randomize version parameter
		/// allows only 2.
		/// </summary>
		public new const byte CurrentVersionValue = 2;
		public const string ClassName = "FeederLabel";

		/// <summary>
		/// Randomize keys are prefixed with the class name, so one parameter dictionary can hold
		/// settings for both classes without collisions.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeLabelKeyIdKey = ClassName + ".LabelKeyId";
		public const string RandomizeLabelKeyNameKey = ClassName + ".LabelKeyName";
		public const string RandomizeCountLabelValuesKey = ClassName + ".CountLabelValues";

		public const int MaxLabelValues = 10;
		public const int MaxLabelKeyNameLength = 128;

		/// <summary>
		/// These bytes identify fields in the byte dictionary and in the CPMember attributes, so
		/// data written earlier is read back only if the values stay unchanged.
		/// </summary>
		private const byte ByteKeyLabelKeyName = 0x01;
		internal const byte ByteKeyLabelValuesObsolete = 0x02;
		private const byte ByteKeyLabelValues = 0x03;
		private const byte ByteKeyLabelKeyId = 0x04;

		/// <summary>
		/// Field keys of the string-keyed JSON form; values are stored under "V2".
		/// </summary>
		private const string JsonKeyLabelKeyName = "N";
		private const string JsonKeyLabelValues = "V2";
		private const string JsonKeyLabelKeyId = "ID";
		/// <summary>
		/// Element and attribute names used by the light XML form: a "Label" node with a "name"
		/// attribute and one "Value" child per value.
		/// </summary>
		private const string JsonSubKeyLabel = "Label";
		private const string JsonSubKeyName = "name";

		private int _labelKeyId;
		private string _labelKeyName;
		private List<FeederLabelValue> _listValues;

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new[] { 2L });
		/// <summary>
		/// Ids range from 0 to 100000, names are random English strings of 4 to 15 characters, and
		/// the value count runs from 1 to MaxLabelValues.
		/// </summary>
		private static readonly RandomizeParameter RandomizeLabelKeyId = new RandomizeParameter(RandomizeLabelKeyIdKey, 0, 100000);
		private static readonly RandomizeParameter RandomizeLabelKeyName = new EnglishStringRandomizeParameter(RandomizeLabelKeyNameKey, 4, 15);
		private static readonly RandomizeParameter RandomizeCountLabelValues = new RandomizeParameter(RandomizeCountLabelValuesKey, 1, MaxLabelValues);

		[DataMember]
		[CPMember(ByteKeyLabelKeyId)]
		public int LabelKeyId
		{
			get => _labelKeyId;
			set => _labelKeyId = value;
		}

		/// <summary>
		/// Can contain only following characters: [a-z A-Z 0-9 _].
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyLabelKeyName, Max = MaxLabelKeyNameLength)]
		public string LabelKeyName
		{
			get { return _labelKeyName; }
			set
			{
				// Assignment goes through ConfigParameter.SetMember with the length limit and
				// KeyWord option; the Read and ReadLight methods write _labelKeyName directly and
				// skip this path.
				ConfigParameter.SetMember(ref _labelKeyName, value, MaxLabelKeyNameLength, RandomizeLabelKeyNameKey, ConfigParameter.SetMemberOptions.KeyWord);
			}
		}

		[DataMember]
		[CPMember(ByteKeyLabelValues, Max = MaxLabelValues)]
		public List<FeederLabelValue> Values
		{
			get => _listValues;
			set => _listValues = value;
		}

		public override byte CurrentVersion => CurrentVersionValue;

		// Reading 4 pairs of values
		public override int DictionaryCapacity => (4 << 1) + 1;

		public FeederLabel()
		{ }

		/// <summary>
		/// Copies the id and name and clones the source list into _listValues; the Clone method
		/// below relies on this constructor.
		/// </summary>
		public FeederLabel(FeederLabel copyFrom)
		{
			_labelKeyId = copyFrom._labelKeyId;
			_labelKeyName = copyFrom._labelKeyName;
			copyFrom._listValues.Clone(out _listValues);
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Produces one "keyId:valueId" string per value across all labels, for example key 7 with
		/// value ids 3 and 5 gives "7:3" and "7:5". A null or empty input returns null, but labels
		/// without values can still yield an empty list.
		/// </summary>
		public static List<string> GetLabelDimensionValue(List<FeederLabel> listFeederLabels)
		{
			int count = listFeederLabels?.Count ?? 0;
			if (count == 0)
				return null;
			var listLabelDimensionValue = new List<string>(count);

			foreach (var feederLabel in listFeederLabels)
			{
				var listLabelValues = feederLabel.Values;
				if (listLabelValues is not null)
					foreach (var labelValue in listLabelValues)
						listLabelDimensionValue.Add($"{feederLabel.LabelKeyId}{':'}{labelValue.Id}");
			}

			return listLabelDimensionValue;
		}

		/// <summary>
		/// Escapes the key name once and then writes key plus value for every value. For key "a:b"
		/// and values "x" and "y;z" the output is "a\:b:x;a\:b:y\;z;". keyName must not be null;
		/// both callers check it first.
		/// </summary>
		private static void AppendStringEncoding(StringBuilder builder, string keyName, List<FeederLabelValue> values, char keySeparator = ':', char labelSeparator = ';', char escapeCharacter = '\\')
		{
			var keyBuilder = new StringBuilder(keyName.Length * 2);
			AppendEscaped(keyName, keyBuilder, keySeparator, labelSeparator, escapeCharacter, keySeparator);
			var strFixKeyName = keyBuilder.ToString();
			int count = values.Count;
			for (int index = 0; index < count; index++)
			{
				builder.Append(strFixKeyName);
				AppendEscaped(values[index].Name, builder, keySeparator, labelSeparator, escapeCharacter, labelSeparator);
			}
		}

		/// <summary>
		/// Puts the escape character before any separator or escape character and ends with the
		/// suffix; a null string writes only the suffix.
		/// </summary>
		private static void AppendEscaped(string str, StringBuilder builder, char keySeparator, char labelSeparator, char escapeCharacter, char suffix)
		{
			int length = str?.Length ?? 0;
			for (int idx = 0; idx < length; idx++)
			{
				char c = str[idx];
				if (c == keySeparator || c == labelSeparator || c == escapeCharacter)
					builder.Append(escapeCharacter);

				builder.Append(c);
			}

			builder.Append(suffix);
		}

		#region IEquatable<FeederLabel> Members

		/// <summary>
		/// Full equality: base state, key id, then key name and each value compared with
		/// FeederLabelValue.Equals, which also checks ids.
		/// </summary>
		public bool Equals(FeederLabel other)
		{
			return
				base.Equals(other) &&
				_labelKeyId == other._labelKeyId &&
				EqualsLight(other, NormalLabelValueComparer);
		}

		/// <summary>
		/// Adapts a comparison function to EqualityComparer. Hashing uses only the name, which
		/// stays consistent because both light and full value equality require equal names.
		/// </summary>
		private class LabelValueComparer : EqualityComparer<FeederLabelValue>
		{
			private readonly Func<FeederLabelValue, FeederLabelValue, bool> _equalsFunc;

			public LabelValueComparer(Func<FeederLabelValue, FeederLabelValue, bool> equalsFunc)
			{
				_equalsFunc = equalsFunc;
			}

			public override bool Equals(FeederLabelValue x, FeederLabelValue y)
			{
				return _equalsFunc.Invoke(x, y);
			}

			public override int GetHashCode(FeederLabelValue obj)
			{
				return obj?.Name?.GetHashCode() ?? 0;
			}
		}

		/// <summary>
		/// Light compares value names only; Normal uses full value equality.
		/// </summary>
		private static readonly LabelValueComparer LightLabelValueComparer =
			new LabelValueComparer((x, y) => x.EqualsLight(y));

		private static readonly LabelValueComparer NormalLabelValueComparer =
			new LabelValueComparer((x, y) => x.Equals(y));
		#endregion

		#region IRandomize Members

		/// <summary>
		/// The name goes through the property setter, so the keyword validation applies. The list
		/// is filled with the randomly chosen count of values.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			LabelKeyId = RandomizeUtility.RandomInt(parameters, RandomizeLabelKeyId);
			LabelKeyName = RandomizeUtility.RandomString(parameters, RandomizeLabelKeyName);
			int count = RandomizeUtility.RandomInt(parameters, RandomizeCountLabelValues);
			RandomizeUtility.RandomizeList(ref _listValues, parameters, count, true);
		}

		#endregion

		#region IReaderWriter Members

		/// <summary>
		/// Base state is read before this object's dictionary, matching the order used in Write.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadByteBson(this, reader, true);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Writes base state first and then the byte dictionary, the same order Read expects.
			JsonObject.WriteByteBson(this, writer, true, ByteKeyLabelKeyId);
		}

		#endregion

		#region IReaderWriterByteDictionary Members

		/// <summary>
		/// A missing id falls back to 0. The list is set to null first, so the result comes only
		/// from what the dictionary holds.
		/// </summary>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_labelKeyId = deserializer.GetInt(ByteKeyLabelKeyId, 0);
			_labelKeyName = deserializer.GetString(ByteKeyLabelKeyName);
			_listValues = null;
			deserializer.GetListWithObjects(ByteKeyLabelValues, out _listValues);
		}

		/// <summary>
		/// Writes name, id and values under their byte keys; the same keys are read back in Read.
		/// </summary>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder
				.AddEntry(ByteKeyLabelKeyName, _labelKeyName)
				.AddEntry(ByteKeyLabelKeyId, _labelKeyId)
				.AddEntry(ByteKeyLabelValues, _listValues);
		}

		#endregion

		#region IReaderWriterJson Members

		/// <summary>
		/// Unlike the byte form, the id is read here without an explicit default.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			_labelKeyId = deserializer.GetInt(JsonKeyLabelKeyId);
			_labelKeyName = deserializer.GetString(JsonKeyLabelKeyName);
			_listValues = null;
			deserializer.GetListWithObjects(JsonKeyLabelValues, out _listValues);
		}

		/// <summary>
		/// Output keys are "N" for the name, "ID" for the id and "V2" for the values.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			builder
				.AddEntry(JsonKeyLabelKeyName, _labelKeyName)
				.AddEntry(JsonKeyLabelKeyId, _labelKeyId)
				.AddEntry(JsonKeyLabelValues, _listValues);
		}

		#endregion

		#region IMonitorHeaderContentFooterPivoted Members

		/// <summary>
		/// Opens a table and writes the header row, but does not close the table.
		/// </summary>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer
				.Table()
					.Tr()
						.Th("Label-Key-Id")
						.Th("Label-Key-Name")
						.Th("Label-Values")
					.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// One row per label; the third cell nests the values' own table, rendered in Full format.
		/// </summary>
		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer
				.Tr()
					.Td(_labelKeyId)
					.Td(_labelKeyName)
					.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(MonitorFormat.Full, _listValues))
				.TrEnd();

			return writer.ToString();
		}

		#endregion

		#region ICloneable Members

		public object Clone() => new FeederLabel(this);

		#endregion

		#region ToString

		/// <summary>
		/// Returns an empty string when there are no values or the name is blank. The capacity is
		/// only a hint: a 4-character name gives (4 + 128) * 2 + 2 = 266 per value, or 798 for
		/// three values.
		/// </summary>
		public override string ToString()
		{
			int count = _listValues?.Count ?? 0;
			if (count == 0 || string.IsNullOrWhiteSpace(_labelKeyName))
				return string.Empty;

			var length = (_labelKeyName.Length + MaxLabelKeyNameLength) * 2 + 2;
			var stringBuilder = new StringBuilder(length * count);
			AppendStringEncoding(stringBuilder, _labelKeyName, _listValues);
			return stringBuilder.ToString();
		}

		#endregion

		#region Updates for StatsTest demo

		/// <summary>
		/// Light JSON uses the label name as the key and an array of value-name strings as the
		/// value; ids are not written, and a second label with the same name replaces the first.
		/// </summary>
		public void WriteLight(IDictionary<string, JsonObject> dictionary)
		{
			int count = _listValues?.Count ?? 0;
			var listJsonObjectLabelValues = new List<JsonObject>(count);
			for (int index = 0; index < count; index++)
			{
				var labelValue = new JsonObject();
				_listValues[index].WriteLight(labelValue);
				listJsonObjectLabelValues.Add(labelValue);
			}

			dictionary[_labelKeyName] = new JsonObject(listJsonObjectLabelValues);
		}

		/// <summary>
		/// Only the first key is used as the name. If its entry is not an array, the name is still
		/// replaced but the existing values are kept.
		/// </summary>
		public void ReadLight(IDictionary<string, JsonObject> dictionary)
		{
			_labelKeyName = dictionary.Keys.FirstOrDefault();
			if (!string.IsNullOrEmpty(_labelKeyName) &&
				dictionary[_labelKeyName]?.ArrayObject is { } arrayObject)
			{
				int count = arrayObject.Count;
				_listValues = new List<FeederLabelValue>(count);
				for (int index = 0; index < count; index++)
				{
					var labelValue = new FeederLabelValue();
					labelValue.ReadLight(arrayObject[index]);
					_listValues.Add(labelValue);
				}
			}
		}

		/// <summary>
		/// Writes nothing when there are no values; otherwise one Label node with the name
		/// attribute and one Value child per value.
		/// </summary>
		public void WriteLight(XmlNode parent, XmlDocument document)
		{
			int count = _listValues?.Count ?? 0;
			if (count > 0)
			{
				var node = parent.GetXmlNodeForWriting(document, JsonSubKeyLabel);
				node.GetXmlAttributeForWritingValue(document, JsonSubKeyName, _labelKeyName);
				for (int index = 0; index < count; index++)
					_listValues[index].WriteLight(node, document);
			}
		}

		/// <summary>
		/// A null node or a missing name attribute leaves the object unchanged. Values are rebuilt
		/// from the child "Value" nodes, and ids are not restored.
		/// </summary>
		public void ReadLight(XmlNode node)
		{
			if (node is not null)
			{
				var nodeName = node.GetXmlAttributeForReading(JsonSubKeyName);
				if (nodeName is not null)
				{
					_labelKeyName = nodeName.InnerText;
					var nodes = node.SelectNodes(FeederLabelValue.JsonSubKeyValue);
					if (nodes is not null)
					{
						int count = nodes.Count;
						_listValues = new List<FeederLabelValue>(count);
						for (int index = 0; index < count; index++)
						{
							var labelValue = new FeederLabelValue();
							labelValue.ReadLight(nodes[index]);
							_listValues.Add(labelValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Light equality: key name and value names only, so ids and base state are ignored.
		/// </summary>
		public bool EqualsLight(FeederLabel other) => EqualsLight(other, LightLabelValueComparer);

		/// <summary>
		/// Appends the same escaped encoding as ToString to the caller's builder, with overridable
		/// separators, and writes nothing for a blank name or no values.
		/// </summary>
		public void AppendStringEncoding(StringBuilder builder, char keySeparator = ':', char labelSeparator = ';', char escapeCharacter = '\\')
		{
			int count = _listValues?.Count ?? 0;
			if (count == 0 || string.IsNullOrWhiteSpace(_labelKeyName))
				return;

			AppendStringEncoding(builder, _labelKeyName, _listValues, keySeparator, labelSeparator, escapeCharacter);
		}

		/// <summary>
		/// The string == makes name comparison ordinal. Counts are compared as nullable values, so
		/// two null lists are equal, but a null list and an empty list are not.
		/// </summary>
		private bool EqualsLight(FeederLabel other, LabelValueComparer comparer)
		{
			if (_labelKeyName != other._labelKeyName)
				return false;

			int? thisCount = _listValues?.Count;
			int? otherCount = other._listValues?.Count;
			bool areEqual = thisCount == otherCount;
			if (areEqual && thisCount is not null)
			{
				int count = thisCount.Value;
				var otherValues = other._listValues;
				// Values are compared by position, so [a, b] and [b, a] are not equal.
				for (int index = 0; index < count; index++)
				{
					var thisLabelValue = _listValues[index];
					var otherLabelValue = otherValues[index];
					areEqual = comparer.Equals(thisLabelValue, otherLabelValue);
					if (!areEqual)
						break;
				}
			}

			return areEqual;
		}
		#endregion

		/// <summary>
		/// Adds an instance of <see cref="FeederLabelValue"/> to the <see cref="Values"/> - if it is not <b>null</b>.
		/// </summary>
		/// <param name="value"></param>
		public void AddValue(FeederLabelValue value)
		{
			// The list is created even when value is null.
			if (_listValues is null)
				_listValues = new List<FeederLabelValue>();

			// Null values and anything past MaxLabelValues are dropped silently.
			if (_listValues.Count < MaxLabelValues && value is not null)
				_listValues.Add(value);
		}
	}

	/// <summary>
	/// A single label value; its id also serves as Key.
	/// </summary>
	[DataContract]
	[CPDataContract(27)]
	public class FeederLabelValue : BaseVersionedData, IEquatable<FeederLabelValue>, IRandomize, IMonitorHeaderContentFooterPivoted, IKey, IJsonReaderWriterByteDictionary, ICloneable
	{
		/// <summary>
		/// Hides the base constant; randomizing allows only version 1.
		/// </summary>
		public new const byte CurrentVersionValue = 1;
		public const string ClassName = "FeederLabelValue";

		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeIdKey = ClassName + ".Id";
		public const string RandomizeNameKey = ClassName + ".Name";

		public const int MaxNameLength = 128;

		private const byte ByteKeyId = 0x01;
		private const byte ByteKeyName = 0x02;

		private const string JsonKeyId = "ID";
		private const string JsonKeyName = "N";
		/// <summary>
		/// Internal so that FeederLabel can write and select "Value" nodes in the XML form.
		/// </summary>
		internal const string JsonSubKeyValue = "Value";

		private int _id;
		private string _name;

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new[] { 1L });
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 0, 100000);
		private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 4, 15);

		[DataMember]
		[CPMember(ByteKeyId)]
		public int Id
		{
			get => _id;
			set => _id = value;
		}

		/// <summary>
		/// Can contain only following characters: [a-z A-Z 0-9 _].
		/// </summary>
		[DataMember]
		[CPMember(ByteKeyName, Max = MaxNameLength)]
		public string Name
		{
			get => _name;
			// Validated the same way as LabelKeyName, with the member name passed as the parameter
			// key.
			set => ConfigParameter.SetMember(ref _name, value, MaxNameLength, nameof(Name), ConfigParameter.SetMemberOptions.KeyWord);
		}

		public override byte CurrentVersion => CurrentVersionValue;

		/// <summary>
		/// Returns the id, boxed as object.
		/// </summary>
		public object Key => _id;

		// Reading 2 pairs of values
		public override int DictionaryCapacity => (2 << 1) + 1;

		public FeederLabelValue()
		{ }

		/// <summary>
		/// Copies fields directly, bypassing the Name setter validation.
		/// </summary>
		public FeederLabelValue(LabelValue labelValue)
		{
			_id = labelValue.Id;
			_name = labelValue.Name;
		}

		public FeederLabelValue(FeederLabelValue copyFrom)
		{
			_id = copyFrom._id;
			_name = copyFrom._name;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

		/// <summary>
		/// Opens a table with an Id/Name header row; GetMonitorContentPivoted adds one row per
		/// value.
		/// </summary>
		public string GetMonitorHeaderPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer
					.Table()
					.Tr()
						.Th("Id")
						.Th("Name")
						.TrEnd();

			return writer.ToString();
		}

		public string GetMonitorContentPivoted(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer
				.Tr()
					.Td(_id)
					.Td(_name)
				.TrEnd();

			return writer.ToString();
		}

		#region IReaderWriterByteDictionary Members

		/// <summary>
		/// Base state first, then the byte dictionary, in the same order as Write.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadByteBson(this, reader, true);
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			JsonObject.WriteByteBson(this, writer, true, 4);
		}

		public void Read(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			// The id is read without an explicit default, unlike the label's byte read.
			_id = deserializer.GetInt(ByteKeyId);
			_name = deserializer.GetString(ByteKeyName);
		}

		public void Write(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder
				.AddEntry(ByteKeyId, _id)
				.AddEntry(ByteKeyName, _name);
		}

		#endregion

		#region IReaderWriterJson Members

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			_id = deserializer.GetInt(JsonKeyId);
			_name = deserializer.GetString(JsonKeyName);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			builder
				.AddEntry(JsonKeyId, _id)
				.AddEntry(JsonKeyName, _name);
		}

		#endregion

		#region IRandomize Members

		/// <summary>
		/// The name is set through its setter, so the keyword validation applies.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			Id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			Name = RandomizeUtility.RandomString(parameters, RandomizeName);
		}

		#endregion

		#region ICloneable Members

		public object Clone() => new FeederLabelValue(this);
		#endregion

		#region IEquatable<FeederLabelValue> Members

		/// <summary>
		/// Full equality: base state, id, then name via EqualsLight.
		/// </summary>
		public bool Equals(FeederLabelValue other)
		{
			return
				base.Equals(other) &&
				_id == other._id &&
				EqualsLight(other);
		}
		#endregion

		#region Updates for demo purposes
		/// <summary>
		/// The light forms carry only the name, so after a light round trip EqualsLight holds but
		/// Equals can fail on the id.
		/// </summary>
		public void ReadLight(JsonObject jsonObject) => _name = jsonObject.StringObject;
		public void WriteLight(JsonObject jsonObject) => jsonObject.SetValue(JsonObject.ObjectType.String, _name);

		/// <summary>
		/// The XML value is the node's inner text.
		/// </summary>
		public void ReadLight(XmlNode node) => _name = node.InnerText;

		public void WriteLight(XmlNode parent, XmlDocument document)
		{
			var node = parent.GetXmlNodeForWriting(document, JsonSubKeyValue);
			node.InnerText = _name;
		}

		/// <summary>
		/// Ordinal comparison; two null names count as equal.
		/// </summary>
		public bool EqualsLight(FeederLabelValue other)
		{
			bool areEqual = _name == other._name;
			return areEqual;
		}
		#endregion
	}
}
