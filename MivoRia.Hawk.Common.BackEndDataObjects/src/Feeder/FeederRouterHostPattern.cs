/*
 * Holds one proxy routing rule made of a host regular expression, a case flag, an id, an order
 * number and a change date, and keeps a compiled regex built from them. IsMatch runs that regex
 * against a host name and joins the captured groups into a dotted string. The rule can be stored
 * as a versioned binary stream, as string-keyed or byte-keyed JSON dictionaries, or as a compact
 * three-element JSON array. Each read path records how the rule arrived, and Equals and
 * IsDataValid use those flags to decide which fields count. The dictionary, array and legacy
 * binary read paths, the data-contract post-read hook and the constructor all rebuild the compiled
 * regex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	// Defines a web-proxy router for accessing certain hosts (as regular-expression patterns).
	[Serializable]
	[DataContract]
	public class FeederRouterHostPattern : BaseVersionedData, IComparable<FeederRouterHostPattern>, IDataValidator, IEquatable<FeederRouterHostPattern>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IDataContractBackingTypePostRead, IDataContractBackingType, IKey, IName, IRandomize
	{
		public const byte CurrentVersionValue = 3;

		public const string ClassName = "FeederRouterHostPattern";
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
		public const string RandomizeIdKey = ClassName + ".Id";
		public const string RandomizeIsCaseInsensitiveKey = ClassName + ".IsCaseInsensitive";
		public const string RandomizeOrderNumberKey = ClassName + ".OrderNumber";
		public const string RandomizePatternKey = ClassName + ".Pattern";

		public const int MaxPatternLength = 255;

		/// <summary>
		/// Length of the compact array used by Write(out JsonObject) and Read(JsonObject): version,
		/// pattern and case flag.
		/// </summary>
		private const int JsonSize = 3;
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyId = "ID";
		private const string JsonKeyIsCaseInsensitive = "IC";
		private const string JsonKeyOrderNumber = "ON";
		private const string JsonKeyPattern = "P";

		/// <summary>
		/// These byte keys are used by the byte-dictionary Read and Write and must stay stable,
		/// because stored version-3 records are looked up by them.
		/// </summary>
		protected const byte ByteKeyIsCaseInsensitive = 1;
		protected const byte ByteKeyPattern = 2;
		private const byte ByteKeyChangeDate = 3;
		private const byte ByteKeyId = 4;
		private const byte ByteKeyOrderNumber = 5;

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10000);
		private static readonly RandomizeParameter RandomizeIsCaseInsensitive = new BooleanRandomizeParameter(RandomizeIsCaseInsensitiveKey);
		private static readonly RandomizeParameter RandomizeOrderNumber = new RandomizeParameter(RandomizeOrderNumberKey, 1, 10);
		private static readonly RandomizeParameter RandomizePattern = new EnglishStringRandomizeParameter(RandomizePatternKey, RandomizeStringCase.TitleCase, 8, 16);
		private bool _isCaseInsensitive;
		private DateTime _changeDate;
		private int _id;
		private int _orderNumber;
		private string _pattern;

		/// <summary>
		/// Set by Read(BinaryReader) and cleared by Read(JsonObject); when set, validation and
		/// equality also check the id, the order number and the change date.
		/// </summary>
		private bool _isBinarySerialization;
		private bool _isReadFromByteDictionary;
		/// <summary>
		/// Cache built from _pattern and _isCaseInsensitive. The property setters do not refresh
		/// it, so call UpdateRegexPattern after changing either one or IsMatch keeps using the old
		/// expression.
		/// </summary>
		private Regex _regexPattern;
		public bool WasReadViaDataContract
		{
			get => _isReadFromByteDictionary;
		    set => _isReadFromByteDictionary = value;
		}
		[DataMember]
		public DateTime ChangeDate
		{
			get => _changeDate;
		    set => _changeDate = value;
		}

		[DataMember]
		public int Id
		{
			get => _id;
		    set => _id = value;
		}

		[DataMember]
		public string Pattern
		{
			get => _pattern;
		    // Goes through ConfigParameter.SetMember with the 255-character limit and the trim and
		    // null-if-empty options.
		    set => ConfigParameter.SetMember(ref _pattern, value, MaxPatternLength, RandomizePatternKey, ConfigParameter.SetMemberOptions.TrimString | ConfigParameter.SetMemberOptions.SetNullIfEmptyString);
		}

		[DataMember]
		public bool IsCaseInsensitive
		{
			get => _isCaseInsensitive;
		    set => _isCaseInsensitive = value;
		}

		[DataMember]
		public int OrderNumber
		{
			get => _orderNumber;
		    set => _orderNumber = value;
		}
		public override byte CurrentVersion => CurrentVersionValue;

		public override int DictionaryCapacity => 11;

		public object Key => _id;

		public string Name => _pattern;

		public FeederRouterHostPattern()
		{

		}
		/// <summary>
		/// Copies a RouterHostPattern's fields, routing the pattern through the Pattern setter,
		/// then compiles the regex so the new instance can match at once.
		/// </summary>
		public FeederRouterHostPattern(RouterHostPattern data)
		{
			Pattern = data.Pattern;
			_isCaseInsensitive = data.IsCaseInsensitive;
			_id = data.Id;
			_orderNumber = data.OrderNumber;
			_changeDate = data.ChangeDate;
			UpdateRegexPattern();
		}
		
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

			/// <summary>
			/// A pattern is always required. A positive id and a change date other than
			/// DateTime.MinValue are required only for rules read from a binary stream, because the
			/// compact array format carries neither.
			/// </summary>
			public bool IsDataValid()
		{
			return (!_isBinarySerialization ||
					(0 < _id &&
					 !_changeDate.Equals(DateTime.MinValue))) &&
				   !string.IsNullOrEmpty(_pattern);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

			builder.AddEntry(JsonKeyChangeDate, _changeDate)
			       .AddEntry(JsonKeyId, _id)
			       .AddEntry(JsonKeyIsCaseInsensitive, _isCaseInsensitive)
			       .AddEntry(JsonKeyOrderNumber, _orderNumber)
			       .AddEntry(JsonKeyPattern, _pattern);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);

			_changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
			_id = deserializer.GetInt(JsonKeyId);
			_isCaseInsensitive = deserializer.GetBool(JsonKeyIsCaseInsensitive);
			_orderNumber = deserializer.GetInt(JsonKeyOrderNumber);
			_pattern = deserializer.GetString(JsonKeyPattern);

			UpdateRegexPattern();
		}

		public void OnPostDataContractRead() => UpdateRegexPattern();
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			_isReadFromByteDictionary = true;
			var deserializer = new JsonByteDeserializer(reader);

			_changeDate = deserializer.GetDateTime(ByteKeyChangeDate);
			_id = deserializer.GetInt(ByteKeyId);
			_isCaseInsensitive = deserializer.GetBool(ByteKeyIsCaseInsensitive);
			_orderNumber = deserializer.GetInt(ByteKeyOrderNumber);
			_pattern = deserializer.GetString(ByteKeyPattern);

			UpdateRegexPattern();
		}

		public void Write(IDictionary<byte, JsonObject> writer)
		{
			var builder = new JsonSerializationByteBuilder(writer);

			builder.AddEntry(ByteKeyIsCaseInsensitive, _isCaseInsensitive)
				   .AddEntry(ByteKeyPattern, _pattern)
				   .AddEntry(ByteKeyChangeDate, _changeDate)
				   .AddEntry(ByteKeyId, _id)
				   .AddEntry(ByteKeyOrderNumber, _orderNumber);
		}

		/// <summary>
		/// Sorts by order number, then by id as a tie-breaker. For example, order 2 with id 5 comes
		/// before order 2 with id 9, and both come before order 3.
		/// </summary>
		public int CompareTo(FeederRouterHostPattern other)
		{
			int ret = _orderNumber.CompareTo(other._orderNumber);

			if (ret == 0)
			{
				ret = _id.CompareTo(other._id);
			}

			return ret;
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// The version that base.Write has just written picks the layout, and
			// Read(BinaryReader) switches on the same value. Version 3 and above write byte-keyed
			// BSON, version 2 writes string-keyed BSON, and older versions write fixed fields.
			byte version = Version;

			if (2 < version)
			{
				JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, true, ByteKeyId);
			}
			else if (1 < version)
			{
				JsonObject.WriteBson(this, writer, true, ByteKeyId);
			}
			else
			{
				// The legacy field order is id, pattern, order number, case flag, date, end
				// marker, and Read(BinaryReader) consumes the fields in this exact order.
				writer.Write(_id);
				BinaryFileUtility.WriteVarString1(writer, _pattern);
				writer.Write(_orderNumber);
				writer.Write(_isCaseInsensitive);
				BinaryFileUtility.WriteDateTime(writer, _changeDate);
				BinaryFileUtility.WriteEndOfRecord(writer);
			}
		}


		/// <summary>
		/// Writes only the version, the pattern and the case flag as 1 or 0. The id, order number
		/// and change date are not written.
		/// </summary>
		public void Write(out JsonObject writer)
		{
			List<JsonObject> entries = new List<JsonObject>(JsonSize);

			entries.Add(new JsonObject((long)Version));
			entries.Add(new JsonObject(_pattern));
			entries.Add(new JsonObject(_isCaseInsensitive ? 1L : 0L));
			writer = new JsonObject((IList<JsonObject>)entries);
		}

		public override void Read(BinaryReader reader)
		{
			// Set before base.Read so that equality and validation treat this instance as
			// binary-loaded whichever branch follows.
			_isBinarySerialization = true;
			base.Read(reader);

			byte version = Version;

			if (2 < version)
			{
				JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, reader, true);
			}
			else if (1 < version)
			{
				JsonObject.ReadBson(this, reader, true);
			}
			else
			{
				_id = reader.ReadInt32();
				BinaryFileUtility.ReadVarString1(reader, ref _pattern);
				_orderNumber = reader.ReadInt32();
				_isCaseInsensitive = reader.ReadBoolean();
				BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
				BinaryFileUtility.ReadEndOfRecord(reader);

				UpdateRegexPattern();
			}
		}
		public void Read(JsonObject reader)
		{
			// The compact array has no id, order number or date, so clearing the flag keeps
			// IsDataValid and Equals from checking those fields.
			_isBinarySerialization = false;
			reader.ValidateArray(JsonSize);
			IList<JsonObject> array = reader.ArrayObject;
			int index = 0;
			Version = (byte) array[index++].IntegerObject;
			Pattern = array[index++].StringObject;
			// Any value other than 1 reads as case-sensitive.
			_isCaseInsensitive = 1 == array[index++].IntegerObject;
			UpdateRegexPattern();
		}
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();

			writer.TableKeyValueRecord(nameof(Version), Version);
			writer.TableKeyValueRecord(JsonKeyId, _id);
			writer.TableKeyValueRecord(nameof(Pattern), _pattern);
			// The optimized row appears only when the compiled expression text differs from the
			// stored pattern.
			if (_regexPattern != null && !string.Equals(_pattern, _regexPattern.ToString()))
			{
				// The optimized text is HTML-encoded here, while the raw pattern row above is not.
				writer.TableKeyValueRecord("Pattern (optimized)", HttpUtility.HtmlEncode(_regexPattern.ToString()));
			}
			writer.TableKeyValueRecord("Is-Case-Sensitive?", _isCaseInsensitive);
			writer.TableKeyValueRecord("Order-Number", _orderNumber);
				writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.Standard));
			return writer.ToString();
		}

		public bool Equals(FeederRouterHostPattern other)
		{
			// If either side came from a binary stream, id, order number and change date must also
			// match. If either side came from a byte dictionary, base.Equals is skipped.
			bool isBinSerialization = _isBinarySerialization || other._isBinarySerialization;
			bool isByteDictionaryBinSer = _isReadFromByteDictionary || other._isReadFromByteDictionary;

			bool ret = (isByteDictionaryBinSer || base.Equals(other)) &&
			           _isCaseInsensitive.Equals(other._isCaseInsensitive) &&
			           (!isBinSerialization || _id.Equals(other._id)) &&
			           (!isBinSerialization || _orderNumber.Equals(other._orderNumber)) &&
			           (!isBinSerialization || _changeDate.Equals(other._changeDate)) &&
			           string.Equals(_pattern, other._pattern);

			return ret;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is randomized together with the fields, so serialization round-trips can be
			// tested for every version.
			Version = parameters.RandomByte(RandomizeVersion);
			_isCaseInsensitive = parameters.RandomBoolean(RandomizeIsCaseInsensitive);
			_id = parameters.RandomInt(RandomizeId);
			_orderNumber = parameters.RandomInt(RandomizeOrderNumber);
			Pattern = parameters.RandomString(RandomizePattern);
			_changeDate = parameters.RandomDateTime(RandomizeChangeDate);
		}

		/// <summary>
		/// Returns true only when the regex matches and has at least one capture group.
		/// groupedMatch is changed only in that case. For example, the pattern ^(\w+)\.(\w+)\.net$
		/// against host a.b.net sets groupedMatch to "a.b". A matching pattern with no groups
		/// returns false.
		/// </summary>
		public bool IsMatch(string host, ref string groupedMatch)
		{
			bool ret = false;

			if (_regexPattern != null)
			{
				Match match = _regexPattern.Match(host);

				if (match.Success)
				{
					int count = match.Groups.Count;
					
					if (1 < count)
					{
						ret = true;
						StringBuilder builder = new StringBuilder();
						for (int i = 1; i < count; ++i)
						{
							// A separator is added only once the builder has text, so an empty
							// leading group does not produce a leading dot.
							if (0 < builder.Length)
							{
								builder.Append('.');
							}
							builder.Append(match.Groups[i].Value);
						}
						groupedMatch = builder.ToString();
					}
				}
			}
			return ret;
		}

		public void UpdateRegexPattern()
		{
			// When _pattern is null or empty, whatever OptimizeRegularExpression returns decides
			// whether IsMatch can match at all, because IsMatch returns false when the compiled
			// regex is null.
			_regexPattern = StringUtility.OptimizeRegularExpression(_pattern, _isCaseInsensitive ? RegexOptions.IgnoreCase : RegexOptions.None);
		}
	}
}
