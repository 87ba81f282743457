/*
 * Wraps a FeederContentZoneRuleFlyweight so that its five fields can be written to and read from a
 * byte-keyed JSON dictionary and compared for equality. Each public property forwards straight to
 * the wrapped _data object, so the contract holds no state of its own. DoWrite puts every field
 * under its byte key, and DoRead takes each one back by the same key; the two enum fields travel
 * as long values. Randomize and both Equals overloads also work only on _data.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
	[CPDataContract(18)]
    public class FeederContentZoneRuleDataContract : DataContractAdapter<FeederContentZoneRuleFlyweight>,
                                                     IRandomize,
                                                     IEquatable<FeederContentZoneRuleDataContract>,
                                                     IEquatable<FeederContentZoneRuleFlyweight>
	{
		/// <summary>
		/// These are the wire keys used by the CPMember attributes, DoRead and DoWrite. DoRead
		/// finds a field only by its key, so if a value here changes, entries written under the old
		/// key no longer match.
		/// </summary>
		private const byte ByteKeyId = 1;
		private const byte ByteKeyContentZoneRuleType = 2;
		private const byte ByteKeyRegexFlags = 3;
		private const byte ByteKeyRegexPattern = 4;
		private const byte ByteKeyRuleFlags = 5;

		[CPMember(ByteKeyId)]
		public int Id
		{
			get { return _data.Id; }
			set { _data.Id = value; }
		}

		[CPMember(ByteKeyContentZoneRuleType)]
		public AvailableContentZoneRuleType ContentZoneRuleType
		{
			get { return _data.ContentZoneRuleType; }
			set { _data.ContentZoneRuleType = value; }
		}

		/// <summary>
		/// The value is held as a nullable int, while the attribute names
		/// RegularExpressionUtility's nullable RegexFlags type as its TypeOverride.
		/// </summary>
		[CPMember(ByteKeyRegexFlags, TypeOverride = typeof(RegularExpressionUtility.RegexFlags?))]
		public int? RegexFlags
		{
			get { return _data.RegexFlags; }
			set { _data.RegexFlags = value; }
		}

		[CPMember(ByteKeyRegexPattern, Max = 1024)]
		public string RegexPattern
		{
			get { return _data.RegexPattern; }
			set { _data.RegexPattern = value; }
		}

		[CPMember(ByteKeyRuleFlags)]
		public AvailableContentZoneRuleFlags RuleFlags
		{
			get { return _data.RuleFlags; }
			set { _data.RuleFlags = value; }
		}

		public override int DictionaryCapacity
		{
			get { return 11; }
		}

		public FeederContentZoneRuleDataContract(FeederContentZoneRuleFlyweight data) : base(data)
		{
		}
		public FeederContentZoneRuleDataContract() : base(new FeederContentZoneRuleFlyweight())
		{
		}

		public bool Equals(FeederContentZoneRuleDataContract other)
		{
			// This compares the wrapped objects. Its other._data is read without a null check, so
			// other must not be null.
			return Equals(other._data);
		}

		public bool Equals(FeederContentZoneRuleFlyweight other)
		{
			// Fields are matched one by one. String == compares content, and the nullable
			// RegexFlags matches only when both sides are null or both hold the same number, so
			// null against 0 is unequal.
			var ok = _data.Id == other.Id &&
			         _data.ContentZoneRuleType == other.ContentZoneRuleType &&
			         _data.RegexPattern == other.RegexPattern &&
			         _data.RegexFlags == other.RegexFlags &&
			         _data.RuleFlags == other.RuleFlags;
			return ok;
		}
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var deserializer = new JsonByteDeserializer(reader);
            // Reads go by key, so their order need not follow DoWrite. Enum values come back
            // through GetLong and a cast, which mirrors the (long) casts in DoWrite: a stored 2
            // becomes the enum member whose value is 2.
            _data.ContentZoneRuleType = (AvailableContentZoneRuleType)deserializer.GetLong(ByteKeyContentZoneRuleType,
                                                                                           default(long));
            _data.Id = deserializer.GetInt(ByteKeyId,
                                           default(int));
            _data.RegexFlags = deserializer.GetIntNullable(ByteKeyRegexFlags,
                                                           default(int?));
            _data.RegexPattern = deserializer.GetString(ByteKeyRegexPattern,
                                                        default(string));
            _data.RuleFlags = (AvailableContentZoneRuleFlags)deserializer.GetLong(ByteKeyRuleFlags,
                                                                                  default(long));
        }
        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var builder = new JsonSerializationByteBuilder(writer);
            builder.AddEntry(ByteKeyId,
                             _data.Id)
                .AddEntry(ByteKeyContentZoneRuleType,
                          (long)_data.ContentZoneRuleType)
                .AddEntry(ByteKeyRegexFlags,
                          _data.RegexFlags)
                .AddEntry(ByteKeyRegexPattern,
                          _data.RegexPattern)
                .AddEntry(ByteKeyRuleFlags,
                          (long)_data.RuleFlags);
        }
	}
}
