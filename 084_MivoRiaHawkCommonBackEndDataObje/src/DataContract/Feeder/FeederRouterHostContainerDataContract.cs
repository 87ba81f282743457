/*
 * Wraps the feeder router host domain objects (the container, a host, an IP range index and a host
 * pattern) in data contracts that read and write a dictionary of JSON objects keyed by byte. Each
 * contract keeps its domain object in the base class's _data and exposes its fields as properties
 * marked with the same byte keys that DoRead and DoWrite use. The container turns its nested
 * domain lists into lists of child contracts when a property is read, and unwraps them back into
 * _data when a property is set. Equality compares field by field, and nested sequences are
 * compared through the child contracts' own Equals. Randomize only forwards to the domain object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
	[CPDataContract((ushort)22)]
	public class FeederRouterHostContainerDataContract : DataContractAdapter<FeederRouterHostContainer>, IRandomize,
		IEquatable<FeederRouterHostContainerDataContract>, IEquatable<FeederRouterHostContainer>
	{
		/// <summary>
		/// These keys appear in both the CPMember attributes and the DoRead/DoWrite calls. Changing
		/// a value here changes both places, and entries written under the old key are then no
		/// longer read.
		/// </summary>
		private const byte ByteKeyMaxChangeDate = 1;
		private const byte ByteKeyHostMappings = 2;
		private const byte ByteKeyIpRangeMappings = 3;
		private const byte ByteKeyRouterHostPatterns = 4;
		private const byte ByteKeyRouterHosts = 5;
		
		[CPMember(ByteKeyMaxChangeDate)]
		public DateTime MaxChangeDate
		{
			get { return _data.MaxChangeDate; }
			set { _data.MaxChangeDate = value; }
		}

		[CPMember(ByteKeyHostMappings)]
		public Dictionary<string, int> DictionaryHostToRouterHostId
		{
			get { return _data.DictionaryHostToRouterHostId; }
			set { _data.DictionaryHostToRouterHostId = value; }
		}

		[CPMember(ByteKeyIpRangeMappings)]
		public List<FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract> ListRouterHostIpRanges
		{
			// Every read builds a new list of new wrapper contracts. Adding or removing items in
			// the returned list leaves _data unchanged. The result is null when _data holds no
			// list.
			get { return ConvertListRouterHostIpRanges(_data)?.ToList(); }
			set
			{
				// Stores the unwrapped Data of each contract. Assigning null stores null, not an
				// empty list.
				_data.ListRouterHostIpRanges =
					value?.Select((h => h.Data))
						.ToList();
			}
		}
		
		[CPMember(ByteKeyRouterHostPatterns)]
		public List<FeederRouterHostPatternDataContract> ListRouterHostPatterns
		{
			get { return ConvertListRouterHostPatterns(_data)?.ToList(); }
			set
			{
				_data.ListRouterHostPatterns =
					value?.Select((p => p.Data))
						.ToList();
			}
		}

		[CPMember(ByteKeyRouterHosts)]
		public List<FeederRouterHostDataContract> ListRouterHosts
		{
			// Yields the dictionary's Values in the dictionary's enumeration order. The dictionary
			// keys are not carried in the list.
			get { return ConvertListRouterHosts(_data)?.ToList(); }
			set
			{
				// Rebuilds the dictionary keyed by each host's Id. If two hosts share an Id, for
				// example two with Id 7, ToDictionary throws ArgumentException. Assigning null
				// stores null.
				_data.DictionaryRouterHosts =
					value?.ToDictionary((h => h.Data.Id), (h => h.Data));
			}
		}

		public override int DictionaryCapacity
		{
			get { return 11; }
		}

		public FeederRouterHostContainerDataContract(FeederRouterHostContainer data) : base(data)
		{
		}

		public FeederRouterHostContainerDataContract() : base(new FeederRouterHostContainer())
		{
		}

		private static IEnumerable<FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract>
			ConvertListRouterHostIpRanges(FeederRouterHostContainer data) =>
			data.ListRouterHostIpRanges?.Select((r =>
				new FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract(r)));

		private static IEnumerable<FeederRouterHostPatternDataContract>
			ConvertListRouterHostPatterns(FeederRouterHostContainer data) =>
			data.ListRouterHostPatterns?.Select((p => new FeederRouterHostPatternDataContract(p)));

		/// <summary>
		/// Yields null when no host dictionary is set; Equals treats null as equal only to null.
		/// </summary>
		private static IEnumerable<FeederRouterHostDataContract> ConvertListRouterHosts(FeederRouterHostContainer data) =>
			data.DictionaryRouterHosts?.Values.Select((h => new FeederRouterHostDataContract(h)));

		/// <summary>
		/// other must not be null, because its _data is read directly. The actual comparison is
		/// done by the overload that takes the domain object.
		/// </summary>
		public bool Equals(FeederRouterHostContainerDataContract other) => Equals(other._data);

		/// <summary>
		/// DateTime == compares ticks only, so two dates with equal ticks but different Kind count
		/// as equal. The host-name dictionary is compared as key/value pairs in enumeration order,
		/// so the same entries inserted in a different order may compare unequal. The other
		/// sequences are compared through the child contracts' IEquatable implementations.
		/// &amp;&amp; stops at the first mismatch.
		/// </summary>
		public bool Equals(FeederRouterHostContainer other) =>
			_data.MaxChangeDate == other.MaxChangeDate &&
			SequenceEqualOrBothNull(_data.DictionaryHostToRouterHostId, other.DictionaryHostToRouterHostId) &&
			SequenceEqualOrBothNull(ConvertListRouterHostIpRanges(_data),
				ConvertListRouterHostIpRanges(other)) &&
			SequenceEqualOrBothNull(ConvertListRouterHostPatterns(_data),
				ConvertListRouterHostPatterns(other)) &&
			SequenceEqualOrBothNull(ConvertListRouterHosts(_data),
				ConvertListRouterHosts(other));

		/// <summary>
		/// Two nulls are equal, and null against an empty sequence is not. Example: (null, null)
		/// gives true, (null, []) gives false, and ([a], [a]) falls through to SequenceEqual.
		/// </summary>
		private static bool SequenceEqualOrBothNull<T>(IEnumerable<T> first, IEnumerable<T> second) =>
			first == null ? second == null : second != null && first.SequenceEqual(second);

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			_data.Randomize(parameters);
		}

		/// <summary>
		/// Lists come back as contracts and are assigned through the property setters, so they are
		/// unwrapped into _data. The hosts list is rebuilt into a dictionary by Id, and the same
		/// duplicate-Id rule applies as in the ListRouterHosts setter.
		/// </summary>
		protected override void DoRead(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_data.MaxChangeDate = deserializer.GetDateTime(ByteKeyMaxChangeDate);
			deserializer.GetDictionary<int>(ByteKeyHostMappings, out Dictionary<string, int> hostMappings);
			_data.DictionaryHostToRouterHostId = hostMappings;
			deserializer.GetListWithObjects(ByteKeyIpRangeMappings,
				out List<FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract> ipRangeMappings);
			ListRouterHostIpRanges = ipRangeMappings;
			deserializer.GetListWithObjects(ByteKeyRouterHostPatterns,
				out List<FeederRouterHostPatternDataContract> routerHostPatterns);
			ListRouterHostPatterns = routerHostPatterns;
			deserializer.GetListWithObjects(ByteKeyRouterHosts,
				out List<FeederRouterHostDataContract> routerHosts);
			ListRouterHosts = routerHosts;
		}

		/// <summary>
		/// Lists are written as the contracts built by the property getters, the same shape DoRead
		/// expects back. The host mappings dictionary is written as it stands.
		/// </summary>
		protected override void DoWrite(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder.AddEntry(ByteKeyMaxChangeDate, _data.MaxChangeDate)
				.AddEntry(ByteKeyHostMappings, _data.DictionaryHostToRouterHostId)
				.AddEntry(ByteKeyIpRangeMappings, ListRouterHostIpRanges)
				.AddEntry(ByteKeyRouterHostPatterns, ListRouterHostPatterns)
				.AddEntry(ByteKeyRouterHosts, ListRouterHosts);
		}
	}

	[CPDataContract((ushort)23)]
	public class FeederRouterHostDataContract : DataContractAdapter<FeederRouterHost>, IRandomize,
		IEquatable<FeederRouterHostDataContract>, IEquatable<FeederRouterHost>
	{
		/// <summary>
		/// Must match the CPMember keys below and the keys used in DoRead and DoWrite.
		/// </summary>
		private const byte ByteKeyCityId = 1;
		private const byte ByteKeyCountryId = 2;
		private const byte ByteKeyId = 3;
		private const byte ByteKeyStateId = 4;

		[CPMember(ByteKeyCityId)]
		public int? CityId
		{
			get { return _data.CityId; }
			set { _data.CityId = value; }
		}

		[CPMember(ByteKeyCountryId)]
		public byte CountryId
		{
			get { return _data.CountryId; }
			set { _data.CountryId = value; }
		}

		[CPMember(ByteKeyId)]
		public int Id
		{
			get { return _data.Id; }
			set { _data.Id = value; }
		}

		[CPMember(ByteKeyStateId)]
		public short? StateId
		{
			get { return _data.StateId; }
			set { _data.StateId = value; }
		}

		public override int DictionaryCapacity
		{
			get { return 11; }
		}
		public FeederRouterHostDataContract(FeederRouterHost data) : base(data)
		{
		}

		public FeederRouterHostDataContract() : base(new FeederRouterHost())
		{
		}
		public bool Equals(FeederRouterHostDataContract other) => Equals(other._data);

		/// <summary>
		/// The nullable fields use lifted ==: null equals null, and null against any value is
		/// false. All four fields must match.
		/// </summary>
		public bool Equals(FeederRouterHost other) => _data.CityId == other.CityId &&
													  _data.CountryId == other.CountryId && _data.Id == other.Id &&
													  _data.StateId == other.StateId;

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			_data.Randomize(parameters);
		}

		/// <summary>
		/// Reads each field by its key into _data. CityId and StateId are read with the nullable
		/// getters, so they can come back null.
		/// </summary>
		protected override void DoRead(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_data.CityId = deserializer.GetIntNullable(ByteKeyCityId);
			_data.CountryId = deserializer.GetByte(ByteKeyCountryId);
			_data.Id = deserializer.GetInt(ByteKeyId);
			_data.StateId = deserializer.GetShortNullable(ByteKeyStateId);
		}

		protected override void DoWrite(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder.AddEntry(ByteKeyCityId, _data.CityId)
				.AddEntry(ByteKeyCountryId, _data.CountryId)
				.AddEntry(ByteKeyId, _data.Id)
				.AddEntry(ByteKeyStateId, _data.StateId);
		}

		/// <summary>
		/// Holds one Start/End pair of long values together with the Id of the router host it
		/// points to. The container's ListRouterHostIpRanges wraps each domain entry in one of
		/// these.
		/// </summary>
		[CPDataContract((ushort)24)]
		public class IpRangeRouterHostIndexDataContract :
			DataContractAdapter<FeederRouterHost.IpRangeRouterHostIndex>, IRandomize,
			IEquatable<IpRangeRouterHostIndexDataContract>, IEquatable<FeederRouterHost.IpRangeRouterHostIndex>
		{
			private const byte ByteKeyStart = 1;
			private const byte ByteKeyEnd = 2;
			private const byte ByteKeyRouterHostId = 3;

			[CPMember(ByteKeyStart)]
			public long Start
			{
				get { return _data.Start; }
				set { _data.Start = value; }
			}

			[CPMember(ByteKeyEnd)]
			public long End
			{
				get { return _data.End; }
				set { _data.End = value; }
			}

			[CPMember(ByteKeyRouterHostId)]
			public int RouterHostId
			{
				get { return _data.RouterHostId; }
				set { _data.RouterHostId = value; }
			}

			public override int DictionaryCapacity
			{
				get { return 7; }
			}

			public IpRangeRouterHostIndexDataContract(FeederRouterHost.IpRangeRouterHostIndex data) : base(data)
			{
			}

			public IpRangeRouterHostIndexDataContract() : base(new FeederRouterHost.IpRangeRouterHostIndex())
			{
			}

			public bool Equals(IpRangeRouterHostIndexDataContract other) => Equals(other._data);

			/// <summary>
			/// Compares all three fields exactly, with no ordering or overlap logic between ranges.
			/// </summary>
			public bool Equals(FeederRouterHost.IpRangeRouterHostIndex other) => _data.Start == other.Start &&
				_data.End == other.End && _data.RouterHostId == other.RouterHostId;

			public void Randomize(IDictionary<string, RandomizeParameter> parameters)
			{
				_data.Randomize(parameters);
			}

			protected override void DoRead(IDictionary<byte, JsonObject> reader)
			{
				JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
				// Start and End are read as stored. Nothing here checks that Start is no greater
				// than End.
				_data.Start = deserializer.GetLong(ByteKeyStart);
				_data.End = deserializer.GetLong(ByteKeyEnd);
				_data.RouterHostId = deserializer.GetInt(ByteKeyRouterHostId);
			}

			protected override void DoWrite(IDictionary<byte, JsonObject> writer)
			{
				JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
				builder.AddEntry(ByteKeyStart, _data.Start)
					.AddEntry(ByteKeyEnd, _data.End)
					.AddEntry(ByteKeyRouterHostId, _data.RouterHostId);
			}
		}
	}

	[CPDataContract((ushort)25)]
	public class FeederRouterHostPatternDataContract : DataContractAdapter<FeederRouterHostPattern>, IRandomize,
		IEquatable<FeederRouterHostPatternDataContract>, IEquatable<FeederRouterHostPattern>
	{
		/// <summary>
		/// Must match the CPMember keys below and the keys used in DoRead and DoWrite.
		/// </summary>
		private const byte ByteKeyIsCaseInsensitive = 1;
		private const byte ByteKeyPattern = 2;
		
		[CPMember(ByteKeyIsCaseInsensitive)]
		public bool IsCaseInsensitive
		{
			get { return _data.IsCaseInsensitive; }
			set { _data.IsCaseInsensitive = value; }
		}

		/// <summary>
		/// The Max limit is carried only by this attribute. DoRead and DoWrite here don't check the
		/// length.
		/// </summary>
		[CPMember(ByteKeyPattern, Max = 255)]
		public string Pattern
		{
			get { return _data.Pattern; }
			set { _data.Pattern = value; }
		}
		
		public override int DictionaryCapacity
		{
			get { return 5; }
		}

		public FeederRouterHostPatternDataContract(FeederRouterHostPattern data) : base(data)
		{
		}

		public FeederRouterHostPatternDataContract() : base(new FeederRouterHostPattern())
		{
		}
		
		public bool Equals(FeederRouterHostPatternDataContract other) => Equals(other._data);

		/// <summary>
		/// String == is ordinal and case-sensitive whatever IsCaseInsensitive holds. So "A" and "a"
		/// are unequal even when both patterns have IsCaseInsensitive set to true.
		/// </summary>
		public bool Equals(FeederRouterHostPattern other) =>
			_data.IsCaseInsensitive == other.IsCaseInsensitive && _data.Pattern == other.Pattern;

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			_data.Randomize(parameters);
		}
		
		protected override void DoRead(IDictionary<byte, JsonObject> reader)
		{
			JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
			_data.IsCaseInsensitive = deserializer.GetBool(ByteKeyIsCaseInsensitive);
			// The pattern string is stored exactly as read. IsCaseInsensitive is only a stored
			// flag and has no effect on how this string is handled here.
			_data.Pattern = deserializer.GetString(ByteKeyPattern);
		}

		protected override void DoWrite(IDictionary<byte, JsonObject> writer)
		{
			JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);
			builder.AddEntry(ByteKeyIsCaseInsensitive, _data.IsCaseInsensitive)
				.AddEntry(ByteKeyPattern, _data.Pattern);
		}
	}
}
