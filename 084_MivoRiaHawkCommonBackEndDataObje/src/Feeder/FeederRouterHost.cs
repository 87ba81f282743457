/*
 * Holds a router host record: an id, a country id, optional state and city ids, a comma-separated
 * list of host names or IPv4 ranges, and a change date. The record can be serialized several ways:
 * string-keyed and byte-keyed JSON dictionaries, a versioned binary stream whose layout is chosen
 * by Version, and a four-element positional JSON array used for import/export. Flags set along
 * these paths later decide which fields Equals and IsDataValid take into account.
 * AddToHostOrIpRangeContainer splits the host list into a host-name dictionary and a list of
 * nested IpRangeRouterHostIndex entries, each pointing back to this record's id. Randomize fills
 * instances with generated values, driven by keyed RandomizeParameter settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

using System.Net;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[Serializable]
	[DataContract]
	public class FeederRouterHost : BaseVersionedData, System.IComparable<FeederRouterHost>, IDataValidator, System.IEquatable<FeederRouterHost>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IDataContractBackingType, IKey, IName, IRandomize
	{
		/// <summary>
		/// Binary Write and Read use the byte-dictionary BSON layout for every Version other than
		/// 0, 1 or 2, so this version and any higher one share that layout.
		/// </summary>
		public const byte CurrentVersionValue = 3;
		public const string ClassName = "FeederRouterHost";
		public const string RandomizeVersionKey = "FeederRouterHost.Version";
		public const string RandomizeChangeDateKey = "FeederRouterHost.ChangeDate";
		public const string RandomizeCityIdKey = "FeederRouterHost.CityId";
		public const string RandomizeCountDenormalizedDataKey = "FeederRouterHost.CountDenormalizedData";
		public const string RandomizeCountryIdKey = "FeederRouterHost.CountryId";
		public const string RandomizeDenormalizedHostsOrIpRangesKey = "FeederRouterHost.DenormalizedHostsOrIpRanges";
		public const string RandomizeHasCityIdKey = "FeederRouterHost.HasCityId";
		public const string RandomizeHasStateIdKey = "FeederRouterHost.HasStateId";
		public const string RandomizeIdKey = "FeederRouterHost.Id";
		public const string RandomizeIsIpRangeKey = "FeederRouterHost.IsIpRange";
		public const string RandomizeStateIdKey = "FeederRouterHost.StateId";
		/// <summary>
		/// Element count of the positional array written by Write(out JsonObject) and checked by
		/// Read(JsonObject); it also feeds DictionaryCapacity, which gives 4 + 7 = 11.
		/// </summary>
		private const int JsonSize = 4;
		/// <summary>
		/// Both JSON Read and Write look up these exact keys, so if a key is renamed, data written
		/// under the old key is not found and the field falls back to its default.
		/// </summary>
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyCityId = "CI";
		private const string JsonKeyCountryId = "C";
		private const string JsonKeyDenormalizedHostsOrIpRanges = "DH";
		private const string JsonKeyId = "ID";
		private const string JsonKeyStateId = "SI";
		/// <summary>
		/// Field numbers for the byte-keyed dictionary form; Read(IDictionary&lt;byte,
		/// JsonObject&gt;) uses the same numbers, and a missing number yields the default value.
		/// </summary>
		private const byte ByteKeyChangeDate = 1;
		private const byte ByteKeyCityId = 2;
		private const byte ByteKeyCountryId = 3;
		private const byte ByteKeyDenormalizedHostsOrIpRanges = 4;
		private const byte ByteKeyId = 5;
		private const byte ByteKeyStateId = 6;
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 3);
		private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
		private static readonly RandomizeParameter RandomizeCityId = new RandomizeParameter(RandomizeCityIdKey, 1, 10000);
		private static readonly RandomizeParameter RandomizeCountDenormalizedData = new RandomizeParameter(RandomizeCountDenormalizedDataKey, 1, 10);
		private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 250);
		private static readonly RandomizeParameter RandomizeDenormalizedHostsOrIpRanges = new EnglishStringRandomizeParameter(RandomizeDenormalizedHostsOrIpRangesKey, RandomizeStringCase.Lowercase, 3, 8);
		private static readonly RandomizeParameter RandomizeHasCityId = new BooleanRandomizeParameter(RandomizeHasCityIdKey);
		private static readonly RandomizeParameter RandomizeHasStateId = new BooleanRandomizeParameter(RandomizeHasStateIdKey);
		private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10000);
		private static readonly RandomizeParameter RandomizeIsIpRange = new RandomizeParameter(RandomizeIsIpRangeKey, 0, 0, 0, 1);
		private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 1, 1000);
		/// <summary>
		/// Matches a whole entry of two dotted quads joined by a hyphen, with no inner spaces;
		/// groups 1 and 2 capture start and end. Each octet may have up to three digits, so a value
		/// such as 999 still matches and is left to IPAddress.TryParse to accept or refuse.
		/// </summary>
		private static readonly Regex RegexIpRange = new Regex(@"^(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})-(\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})$", RegexOptions.Compiled);
		private byte _countryId;
		private DateTime _changeDate;
		private int _id;
		private int? _cityId;
		private short? _stateId;
		private string _denormalizedHostsOrIpRanges;
		/// <summary>
		/// Set to true by Read(BinaryReader) and to false by Read(JsonObject); when true,
		/// IsDataValid requires a change date, and Equals also compares the change date and the
		/// host list.
		/// </summary>
		private bool _isBinarySerialization;
		/// <summary>
		/// Set by Write(IDictionary&lt;byte, JsonObject&gt;) and by the WasReadViaDataContract
		/// setter; when either side of Equals has it set, the base comparison is skipped.
		/// </summary>
		private bool _isReadFromByteDictionary;

		[DataMember]
		public DateTime ChangeDate { get { return _changeDate; } set { _changeDate = value; } }

		[DataMember]
		public int? CityId { get { return _cityId; } set { _cityId = value; } }

		[DataMember]
		public byte CountryId { get { return _countryId; } set { _countryId = value; } }

		[DataMember]
		public string DenormalizedHostsOrIpRanges
		{
			get { return _denormalizedHostsOrIpRanges; }
			set
			{
				// Assignment goes through ConfigParameter.SetMember with a length argument of
				// 65535 and the Remove and Lowercase options. The constructor and Randomize use
				// this setter, while every Read method assigns the field directly and so bypasses
				// it.
				ConfigParameter.SetMember(ref _denormalizedHostsOrIpRanges, value, 65535, RandomizeDenormalizedHostsOrIpRangesKey, ConfigParameter.SetMemberOptions.Remove | ConfigParameter.SetMemberOptions.Lowercase);
			}
		}

		public override byte CurrentVersion { get { return CurrentVersionValue; } }
		public override int DictionaryCapacity { get { return JsonSize + 7; } }

		[DataMember]
		public int Id { get { return _id; } set { _id = value; } }

		/// <summary>
		/// The key is the boxed id, so anything keyed by Key distinguishes records only by Id.
		/// </summary>
		public object Key { get { return _id; } }

		/// <summary>
		/// Returns the raw host/range list, which is null when nothing has been read or assigned.
		/// </summary>
		public string Name { get { return _denormalizedHostsOrIpRanges; } }

		[DataMember]
		public short? StateId { get { return _stateId; } set { _stateId = value; } }

		public bool WasReadViaDataContract { get { return _isReadFromByteDictionary; } set { _isReadFromByteDictionary = value; } }

		public FeederRouterHost() { }

		//from object to backend object used only in transform
		public FeederRouterHost(RouterHost data, byte countryId, short? stateId, int? cityId)
		{
			// The geography ids come from the arguments rather than from the RouterHost; only the
			// host list is assigned through its property, so the setter's processing applies to
			// it.
			_changeDate = data.ChangeDate;
			_cityId = cityId;
			_countryId = countryId;
			DenormalizedHostsOrIpRanges = data.DenormalizedHostsOrIpRanges;
			_id = data.Id;
			_stateId = stateId;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		public int CompareTo(FeederRouterHost other)
		{
			// Orders by Id alone; other must not be null, because its field is read directly.
			return _id.CompareTo(other._id);
		}

		public bool IsDataValid()
		{
			// Id must be positive; after a binary read the change date must also be set. For
			// example, Id 5 with ChangeDate MinValue is valid after a JSON array read but invalid
			// after Read(BinaryReader).
			return 0 < _id && (!_isBinarySerialization || !_changeDate.Equals(System.DateTime.MinValue));
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			new JsonSerializationBuilder(writer)
				.AddEntry(JsonKeyChangeDate, _changeDate)
				.AddEntry(JsonKeyCityId, _cityId)
				.AddEntry(JsonKeyCountryId, _countryId)
				.AddEntry(JsonKeyDenormalizedHostsOrIpRanges, _denormalizedHostsOrIpRanges)
				.AddEntry(JsonKeyId, _id)
				.AddEntry(JsonKeyStateId, _stateId);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			_changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(DateTime));
			_cityId = deserializer.GetIntNullable(JsonKeyCityId, default(int?));
			_countryId = deserializer.GetByte(JsonKeyCountryId, 0);
			_denormalizedHostsOrIpRanges = deserializer.GetString(JsonKeyDenormalizedHostsOrIpRanges, null);
			_id = deserializer.GetInt(JsonKeyId, 0);
			_stateId = deserializer.GetShortNullable(JsonKeyStateId, default(short?));
		}

		public void Write(IDictionary<byte, JsonObject> writer)
		{
			// Marking the instance while writing means a later Equals against any record ignores
			// the base-class comparison.
			_isReadFromByteDictionary = true;
			new JsonSerializationByteBuilder(writer)
				.AddEntry(ByteKeyChangeDate, _changeDate)
				.AddEntry(ByteKeyCityId, _cityId)
				.AddEntry(ByteKeyCountryId, _countryId)
				.AddEntry(ByteKeyDenormalizedHostsOrIpRanges, _denormalizedHostsOrIpRanges)
				.AddEntry(ByteKeyId, _id)
				.AddEntry(ByteKeyStateId, _stateId);
		}

		public void Read(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_changeDate = deserializer.GetDateTime(ByteKeyChangeDate, default(DateTime));
			_cityId = deserializer.GetIntNullable(ByteKeyCityId, default(int?));
			_countryId = deserializer.GetByte(ByteKeyCountryId, 0);
			_denormalizedHostsOrIpRanges = deserializer.GetString(ByteKeyDenormalizedHostsOrIpRanges, null);
			_id = deserializer.GetInt(ByteKeyId, 0);
			_stateId = deserializer.GetShortNullable(ByteKeyStateId, default(short?));
		}

		public override void Write(System.IO.BinaryWriter writer)
		{
			// The base header goes first because Read calls base.Read first and then switches on
			// the Version it restored; both methods must branch on the same version values.
			base.Write(writer);

			switch (Version)
			{
				default:
					// Version 3 and above write all six fields as a byte-keyed BSON document.
					JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, true, ByteKeyDenormalizedHostsOrIpRanges);
					break;
				case 2:
					JsonObject.WriteBson(this, writer, true, ByteKeyDenormalizedHostsOrIpRanges);
					break;
				case 1:
				// Versions 0 and 1 use a fixed field order: id, country, state, city, host list,
				// change date, end marker. The case in Read must consume exactly this order.
				case 0:
					writer.Write(_id);
					writer.Write(_countryId);
					writer.WriteNullable(_stateId);
					writer.WriteNullable(_cityId);
					writer.WriteVarString2(_denormalizedHostsOrIpRanges);
					writer.WriteDateTime(_changeDate);
					writer.WriteEndOfRecord();
					break;
			}
		}

		//used in import/export
		public void Write(out JsonObject writer)
		{
			// Positional order is id, country, state, city, and Read(JsonObject) depends on it. A
			// missing state or city is written as 0. The change date and the host list are not
			// included in this form.
			writer = new JsonObject(new List<JsonObject>(JsonSize)
				{
					new JsonObject(_id),
					new JsonObject(_countryId),
					new JsonObject(_stateId.GetValueOrDefault()),
					new JsonObject(_cityId.GetValueOrDefault()),
				});
		}

		public override void Read(BinaryReader reader)
		{
			// The flag is set before base.Read so that it is already set even if the base or body
			// read fails partway.
			_isBinarySerialization = true;

			base.Read(reader);

			switch (Version)
			{
				default:
					// Version 3 and above: fields are restored through the byte-keyed Read, and
					// missing keys take their defaults.
					JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, reader, true);
					break;
				case 2:
					JsonObject.ReadBson(this, reader, true);
					break;
				case 1:
				case 0:
					// Legacy layout, read in the same order as the matching Write case.
					_id = reader.ReadInt32();
					_countryId = reader.ReadByte();
					reader.ReadNullable(out _stateId);
					reader.ReadNullable(out _cityId);
					reader.ReadVarString2(ref _denormalizedHostsOrIpRanges);
					reader.ReadDateTime(ref _changeDate);
					reader.ReadEndOfRecord();
					break;
			}
		}

		//used in import/export
		public void Read(JsonObject reader)
		{
			// Clearing the flag makes IsDataValid and Equals ignore the change date and host list,
			// which this array form does not carry.
			_isBinarySerialization = false;

			// The array must have JsonSize elements, read positionally as id, country, state,
			// city.
			reader.ValidateArray(JsonSize);

			IList<JsonObject> dataContractList = reader.ArrayObject;
			int key = 0;

			_id = (int)dataContractList[key++].IntegerObject;
			_countryId = (byte)dataContractList[key++].IntegerObject;

			// Zero or a negative value becomes null; for example, a null state written as 0 by
			// Write(out JsonObject) reads back as null, so the round trip keeps the value absent.
			_stateId = (short)dataContractList[key++].IntegerObject;
			if (0 >= _stateId)
				_stateId = null;

			_cityId = (int)dataContractList[key++].IntegerObject;
			if (0 >= _cityId)
				_cityId = null;
		}

		#region monitor

		public override string GetMonitorContent(MonitorFormat format)
		{
			// Builds HTML key/value rows; the country, state and city ids are shown as monitor
			// links to their feeder jobs.
			HtmlWriter htmlWriter = new HtmlWriter();

			htmlWriter.TableKeyValueRecord("Version", Version);
			htmlWriter.TableKeyValueRecord(JsonKeyId, _id);
			htmlWriter.TableKeyValueRecord("Country-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, _countryId));

			// A missing state or city gets a non-breaking-space cell so the row is still drawn.
			htmlWriter.TableKeyValueRecord("State-ID", _stateId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, _stateId.Value) : "&nbsp;");
			htmlWriter.TableKeyValueRecord("City-ID", _cityId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, _cityId.Value) : "&nbsp;");

			if (!string.IsNullOrEmpty(_denormalizedHostsOrIpRanges))
				htmlWriter.TableKeyValueRecord("DenormalizedHostsOrIpRanges", _denormalizedHostsOrIpRanges);

			// MinValue means no change date was set, so the row is left out.
			if (!_changeDate.Equals(System.DateTime.MinValue))
				htmlWriter.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.MonthDayYearHourMinuteSecond));

			return htmlWriter.ToString();
		}

		#endregion monitor

		#region IEquatable<FeederRouterHost> Members

		public bool Equals(FeederRouterHost other)
		{
			// A binary read on either side means both objects carry the full field set, so the
			// change date and host list can be compared.
			bool isDataContract = _isBinarySerialization || other._isBinarySerialization;

			bool isByteDictionary = _isReadFromByteDictionary || other._isReadFromByteDictionary;

			// The base comparison is skipped when either side went through the byte dictionary.
			// Null and 0 compare equal for state and city, matching how the positional array maps
			// 0 to null. For example, a null StateId equals a StateId of 0.
			return
				(isByteDictionary || base.Equals(other)) &&
				_id.Equals(other._id) &&
				_countryId.Equals(other._countryId) &&
				_stateId.GetValueOrDefault().Equals(other._stateId.GetValueOrDefault()) &&
				_cityId.GetValueOrDefault().Equals(other._cityId.GetValueOrDefault()) &&
				(!isDataContract || (
					_changeDate.Equals(other._changeDate) &&
					string.Equals(_denormalizedHostsOrIpRanges, other._denormalizedHostsOrIpRanges)));
		}

		#endregion IEquatable<FeederRouterHost> Members

		#region IRandomize Members

		public void Randomize(System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
		{
			// Version is drawn first so the generated instance can be serialized with any
			// supported layout.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

			_id = RandomizeUtility.RandomInt(parameters, RandomizeId);
			_countryId = RandomizeUtility.RandomByte(parameters, RandomizeCountryId);
			// Reset before the optional draws, so values from an earlier call do not survive when
			// a Has flag comes out false.
			_stateId = null;
			_cityId = null;

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStateId))
				_stateId = RandomizeUtility.RandomShort(parameters, RandomizeStateId);

			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasCityId))
				_cityId = RandomizeUtility.RandomInt(parameters, RandomizeCityId);

			StringBuilder stringBuilder = new StringBuilder();
			// The number of entries to generate; with a count of 3 the loop produces two commas.
			int count = RandomizeUtility.RandomByte(parameters, RandomizeCountDenormalizedData);
			// Drawn once per call, so every entry in one list is either an IP range or a plain
			// string, never a mix.
			bool isIpRange = RandomizeUtility.RandomBoolean(parameters, RandomizeIsIpRange);

			for (int index = 0; index < count; index++)
			{
				if (0 < index)
					// always add ',' even if the denormalized data might be empty etc
					stringBuilder.Append(',');

				if (isIpRange)
				{
					// The first octet of each address starts at 1 and the others at 0. Start and
					// end are drawn independently and may be out of order; the
					// IpRangeRouterHostIndex constructor swaps them when the list is indexed.
					stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}-{4}.{5}.{6}.{7}",
						RandomizeUtility.RandomInt(1, 255, true),
						RandomizeUtility.RandomInt(0, 255, true),
						RandomizeUtility.RandomInt(0, 255, true),
						RandomizeUtility.RandomInt(0, 255, true),
						RandomizeUtility.RandomInt(1, 255, true),
						RandomizeUtility.RandomInt(0, 255, true),
						RandomizeUtility.RandomInt(0, 255, true),
						RandomizeUtility.RandomInt(0, 255, true));
				}
				else
				{
					stringBuilder.Append(RandomizeUtility.RandomString(parameters, RandomizeDenormalizedHostsOrIpRanges));
				}
			}

			// Assigned through the property, so the setter's processing applies to the generated
			// list.
			DenormalizedHostsOrIpRanges = stringBuilder.ToString();
			_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
		}

		#endregion IRandomize Members

		#region IpRangeRouterHostIndex base class

		//store search key number, value is the router host id
		public void AddToHostOrIpRangeContainer(Dictionary<string, int> dictionaryHosts, List<IpRangeRouterHostIndex> listIpRanges)
		{
			// A null or empty list adds nothing to either container.
			if (string.IsNullOrEmpty(_denormalizedHostsOrIpRanges))
				return;

			// Entries are comma-separated; empty pieces between commas are kept and handled like
			// any other entry.
			string[] hostOrIpRanges = _denormalizedHostsOrIpRanges.Split(',');

			int count = hostOrIpRanges.Length;
			for (int index = 0; index < count; index++)
			{
				// Trimming and lowercasing before matching means " Example.COM " and "example.com"
				// share one dictionary key.
				string hostOrIpRange = hostOrIpRanges[index].Trim().ToLowerInvariant();

				Match regexMatch = RegexIpRange.Match(hostOrIpRange);
				if (regexMatch.Success)
				{
					// IP Range
					IPAddress startIPAddress;
					IPAddress endIPAddress;
					// Both ends must parse as IP addresses; if either fails, the range entry is
					// dropped without error.
					if (IPAddress.TryParse(regexMatch.Groups[1].Value, out startIPAddress) &&
						IPAddress.TryParse(regexMatch.Groups[2].Value, out endIPAddress))
					{
						// Both addresses are turned into numbers so that later lookups compare
						// numeric values; the index stores this record's id as the target.
						listIpRanges.Add(new IpRangeRouterHostIndex(FeederGeographyIpRangeJob.ConvertIPAddressToNumber(startIPAddress), FeederGeographyIpRangeJob.ConvertIPAddressToNumber(endIPAddress), _id));
					}
				}
				else
				{
					// Host
					// 	if duplicate data being added it will overwrite and eliminate them, favors the last one added over the prior one
					dictionaryHosts[hostOrIpRange] = _id;
				}
			}
		}

		/// <summary>
		/// A numeric address range mapped to a router host id, ordered by start and then end, with
		/// inclusive membership testing in IsMatch.
		/// </summary>
		public class IpRangeRouterHostIndex : IBinaryReaderWriter, System.IComparable<IpRangeRouterHostIndex>, System.IEquatable<IpRangeRouterHostIndex>, IJsonReaderWriter, IJsonReaderWriterDictionary, IJsonReaderWriterByteDictionary, IDataContractBackingType, IRandomize
		{
			public const string ClassName = "IpRangeRouterHostIndex";
			public const string RandomizeEndKey = "IpRangeRouterHostIndex.End";
			public const string RandomizeRouterHostIdKey = "IpRangeRouterHostIndex.RouterHostId";
			public const string RandomizeStartKey = "IpRangeRouterHostIndex.Start";
			private const int JsonSize = 3;
			private const string JsonKeyStart = "S";
			private const string JsonKeyEnd = "E";
			private const string JsonKeyRouterHostId = "RH";
			private const byte ByteKeyStart = 1;
			private const byte ByteKeyEnd = 2;
			private const byte ByteKeyRouterHostId = 3;
			private static readonly RandomizeParameter RandomizeEnd = new RandomizeParameter(RandomizeEndKey, 500000, 1000000);
			private static readonly RandomizeParameter RandomizeRouterHostId = new RandomizeParameter(RandomizeRouterHostIdKey, 0, 1000);
			private static readonly RandomizeParameter RandomizeStart = new RandomizeParameter(RandomizeStartKey, 100000, 500000);
			/// <summary>
			/// The constructor and Randomize keep _start at or below _end; the setters and the Read
			/// methods do not enforce this.
			/// </summary>
			private long _start;
			private long _end;
			private int _routerHostId;

			bool _wasReadViaDataContract;
			public bool WasReadViaDataContract { get { return _wasReadViaDataContract; } set { _wasReadViaDataContract = value; } }

			public long End { get { return _end; } set { _end = value; } }
			public int DictionaryCapacity { get { return JsonSize + 4; } }
			public int RouterHostId { get { return _routerHostId; } set { _routerHostId = value; } }

			public long Start { get { return _start; } set { _start = value; } }

			public IpRangeRouterHostIndex() { }

			public IpRangeRouterHostIndex(long start, long end, int routerHostId)
			{
				_start = start;
				_end = end;

				//just for sane settings, binary search will enforce order:
				if (_start > _end)
				{
					long temp = _start;
					_start = _end;
					_end = temp;
				}

				_routerHostId = routerHostId;
			}

			#region IComparable<IpRangeRouterHostData> Members

			public int CompareTo(IpRangeRouterHostIndex other)
			{
				// Sorts by start, breaking ties by end; RouterHostId is ignored, so two ranges
				// with the same bounds but different hosts compare as 0 even though Equals returns
				// false.
				int retVal = _start.CompareTo(other._start);
				if (0 == retVal)
					retVal = _end.CompareTo(other._end);

				return retVal;
			}

			#endregion IComparable<IpRangeRouterHostData> Members

			public void Write(IDictionary<string, JsonObject> writer)
			{
				new JsonSerializationBuilder(writer)
					.AddEntry(JsonKeyStart, _start)
					.AddEntry(JsonKeyEnd, _end)
					.AddEntry(JsonKeyRouterHostId, _routerHostId);
			}

			public void Read(IDictionary<string, JsonObject> reader)
			{
				JsonDeserializer deserializer = new JsonDeserializer(reader);
				_start = deserializer.GetLong(JsonKeyStart, 0L);
				_end = deserializer.GetLong(JsonKeyEnd, 0L);
				_routerHostId = deserializer.GetInt(JsonKeyRouterHostId, 0);
			}

			public void Write(IDictionary<byte, JsonObject> writer)
			{
				new JsonSerializationByteBuilder(writer)
					.AddEntry(ByteKeyStart, _start)
					.AddEntry(ByteKeyEnd, _end)
					.AddEntry(ByteKeyRouterHostId, _routerHostId);
			}

			public void Read(IDictionary<byte, JsonObject> reader)
			{
				JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
				_start = deserializer.GetLong(ByteKeyStart, 0L);
				_end = deserializer.GetLong(ByteKeyEnd, 0L);
				_routerHostId = deserializer.GetInt(ByteKeyRouterHostId, 0);
			}

			#region IEquatable<IpRangeRouterHostData> Members

			public bool Equals(IpRangeRouterHostIndex other)
			{
				// All three fields must match; other must not be null.
				bool retVal =
					_start.Equals(other._start) &&
					_end.Equals(other._end) &&
					_routerHostId.Equals(other._routerHostId);

				return retVal;
			}

			#endregion IEquatable<IpRangeRouterHostData> Members

			#region IBinaryReaderWriter Members

			public void Write(System.IO.BinaryWriter writer)
			{
				// Fixed order of start, end, host id, then an end marker; Read(BinaryReader)
				// consumes the same order.
				writer.Write(_start);
				writer.Write(_end);
				writer.Write(_routerHostId);
				writer.WriteEndOfRecord();
			}

			//used in import/export
			public void Write(out JsonObject writer)
			{
				// Positional array of start, end, host id, read back in that order by
				// Read(JsonObject).
				writer = new JsonObject(new List<JsonObject>(JsonSize)
				{ 
					new JsonObject(_start), 
					new JsonObject(_end), 
					new JsonObject(_routerHostId)
				});
			}

			public void Read(System.IO.BinaryReader reader)
			{
				_start = reader.ReadInt64();
				_end = reader.ReadInt64();
				_routerHostId = reader.ReadInt32();
				reader.ReadEndOfRecord();
			}

			//used in import/export
			public void Read(JsonObject reader)
			{
				// Exactly JsonSize (3) elements are expected.
				reader.ValidateArray(JsonSize);

				IList<JsonObject> dataContractList = reader.ArrayObject;
				int key = 0;

				_start = dataContractList[key++].IntegerObject;
				_end = dataContractList[key++].IntegerObject;
				// The host id is narrowed from the stored integer to int.
				_routerHostId = (int)dataContractList[key++].IntegerObject;
			}

			#endregion IBinaryReaderWriter Members

			#region IRandomize Members

			public void Randomize(IDictionary<string, RandomizeParameter> parameters)
			{
				_start = RandomizeUtility.RandomLong(parameters, RandomizeStart);
				// Start and end come from separate parameter ranges, and parameters can override
				// them, so a swap may be needed.
				_end = RandomizeUtility.RandomLong(parameters, RandomizeEnd);

				//just for sane settings, binary search will enforce order
				if (_start > _end)
				{
					long temp = _start;
					_start = _end;
					_end = temp;
				}

				// The host id is drawn on its own, so it need not refer to any generated
				// FeederRouterHost.
				_routerHostId = RandomizeUtility.RandomInt(parameters, RandomizeRouterHostId);
			}

			#endregion IRandomize Members

			public bool IsMatch(long addr)
			{
				// Both bounds are inclusive: for start 100 and end 200, addresses 100 and 200
				// match, and 99 and 201 do not.
				return !(_start > addr || addr > _end);
			}
		}

		#endregion IpRangeRouterHostIndex base class
	}
}
