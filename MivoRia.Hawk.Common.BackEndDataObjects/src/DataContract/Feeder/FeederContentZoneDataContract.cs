/*
 * Exposes a FeederContentZone through a byte-keyed dictionary format. Each public property reads
 * and writes straight through to the wrapped object, and DoRead and DoWrite move the same six
 * fields in and out of the dictionary under the key constants below. The rule list differs: the
 * inner object holds plain rule objects, while the contract exposes and serializes them as
 * FeederContentZoneRuleDataContract wrappers that ConvertListRules builds. Equality compares the
 * scalar fields first and then the rule lists element by element through those wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
	/// <summary>
	/// A feeder content zone with its ordered list of matching rules; key numbers 1 to 6 are the
	/// stored format.
	/// </summary>
	[CPDataContract(17)]
    public class FeederContentZoneDataContract : DataContractAdapter<FeederContentZone>, IRandomize,
                                                 IEquatable<FeederContentZoneDataContract>,
                                                 IEquatable<FeederContentZone>
	{
		/// <summary>
		/// These numbers must agree with the CPMember attributes and with the keys used in DoRead
		/// and DoWrite, because changing any of them stops existing stored data from being read
		/// back under the same field.
		/// </summary>
		private const byte ByteKeyId = 1;
		private const byte ByteKeyChangeDate = 2;
		private const byte ByteKeyListRules = 3;
		private const byte ByteKeyName = 4;
		private const byte ByteKeyObjectId = 5;
		private const byte ByteKeyObjectType = 6;

		[CPMember(ByteKeyId)]
		public Int32 Id
		{
			get { return _data.Id; }
			set { _data.Id = value; }
		}

		[CPMember(ByteKeyChangeDate)]
		public DateTime ChangeDate
		{
			get { return _data.ChangeDate; }
			set { _data.ChangeDate = value; }
		}

		[CPMember(ByteKeyListRules)]
		public List<FeederContentZoneRuleDataContract> ListRules
		{
			// Each get builds a new list of new wrappers, so adding or removing entries in the
			// returned list leaves the zone unchanged unless the list is assigned back; a null
			// inner list gives null.
			get { return ConvertListRules(_data)?.ToList(); }
			set
			{
				// Keeps only the inner rule objects, so the wrappers passed in are not held; a
				// null list stores null.
				_data.ListRules = value?.Select(r => r.Data).ToList();
			}
		}

		/// <summary>
		/// The result is deferred, so the wrappers are created only when a caller enumerates it,
		/// and each enumeration creates new ones.
		/// </summary>
		private IEnumerable<FeederContentZoneRuleDataContract> ConvertListRules(FeederContentZone data)
		{
			var rules = data.ListRules;
			return rules?.Select(r => new FeederContentZoneRuleDataContract(r));
		}

		[CPMember(ByteKeyName, Max = 64)]
		public String Name
		{
			get { return _data.Name; }
			set { _data.Name = value; }
		}

		[CPMember(ByteKeyObjectId)]
		public Int32 ObjectId
		{
			get { return _data.ObjectId; }
			set { _data.ObjectId = value; }
		}

		[CPMember(ByteKeyObjectType)]
		public AvailableObjectType ObjectType
		{
			get { return _data.ObjectType; }
			set { _data.ObjectType = value; }
		}

		public override int DictionaryCapacity
		{
			get { return 13; }
		}

		public FeederContentZoneDataContract(FeederContentZone data) : base(data)
		{
		}
		/// <summary>
		/// Starts from a new empty FeederContentZone, giving DoRead an object to fill.
		/// </summary>
		public FeederContentZoneDataContract() : base(new FeederContentZone())
		{
		}

		public bool Equals(FeederContentZoneDataContract other)
		{
			// Throws on a null other, because other._data is read. Two wrappers are equal when
			// their inner fields match, even if the inner objects differ.
			return Equals(other._data);
		}

		public bool Equals(FeederContentZone other)
		{
			// Throws on a null other, as its fields are read directly.
			var ok = _data.Id == other.Id &&
					 _data.ChangeDate == other.ChangeDate &&
					 _data.Name == other.Name &&
					 _data.ObjectId == other.ObjectId &&
					 _data.ObjectType == other.ObjectType &&
					 (_data.ListRules == null ? other.ListRules == null :
					  other.ListRules != null && ConvertListRules(_data).SequenceEqual(ConvertListRules(other)));
			// Null rule lists equal only each other: two empty lists pass SequenceEqual, but null
			// against an empty list is false.
			return ok;
		}
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Randomizing is handed entirely to the inner object.
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            // A missing key gives the default passed in, for example 0 for Id and
            // DateTime.MinValue for ChangeDate.
            _data.Id = deserializer.GetInt(ByteKeyId,
                                           default(int));
            _data.ChangeDate = deserializer.GetDateTime(ByteKeyChangeDate,
                                                        default(System.DateTime));
            // The out variable named ListRules hides the property inside this method, so the
            // assignment below needs this. to reach the setter.
            deserializer.GetListWithObjects(ByteKeyListRules,
                                            out List<FeederContentZoneRuleDataContract> ListRules,
                                            default(List<FeederContentZoneRuleDataContract>),
                                            null,
                                            true);
            // Goes through the setter so the wrapper list is unwrapped into the inner rule list.
            this.ListRules = ListRules;
            _data.Name = deserializer.GetString(ByteKeyName,
                                                default(string));
            _data.ObjectId = deserializer.GetInt(ByteKeyObjectId,
                                                 default(int));
            // The object type travels as one byte; a missing key gives the enum's zero value, and
            // any enum value above 255 would not round-trip.
            _data.ObjectType =(AvailableObjectType)deserializer.GetByte(ByteKeyObjectType,
                                                                        default(byte));
        }
        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            // The rules are written through the ListRules getter, so wrappers are serialized and
            // not the plain rule objects. The object type is cast to a byte to match the GetByte
            // read in DoRead.
            builder.AddEntry(ByteKeyId,
                             _data.Id)
                .AddEntry(ByteKeyChangeDate,
                          _data.ChangeDate)
                .AddEntry(ByteKeyListRules,
                          this.ListRules)
                .AddEntry(ByteKeyName,
                          _data.Name)
                .AddEntry(ByteKeyObjectId,
                          _data.ObjectId)
                .AddEntry(ByteKeyObjectType,
                          (byte)_data.ObjectType);
        }

	}
}
