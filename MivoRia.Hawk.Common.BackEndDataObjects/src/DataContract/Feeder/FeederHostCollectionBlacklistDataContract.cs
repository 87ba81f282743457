/*
 * Exposes a FeederHostCollectionBlacklist as a serializable data contract. Every property reads
 * and writes the wrapped _data object directly, so the contract holds no copy of its own. DoWrite
 * puts the six fields into a byte-keyed dictionary of JsonObject values, and DoRead takes them
 * back out. Each byte constant serves as the key in the CPMember attribute, in DoWrite and in
 * DoRead. Equality and Randomize are both handed to the wrapped object's fields.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
    [CPDataContract(21)]
    public class FeederHostCollectionBlacklistDataContract : DataContractAdapter<FeederHostCollectionBlacklist>, IRandomize, IEquatable<FeederHostCollectionBlacklistDataContract>, IEquatable<FeederHostCollectionBlacklist>
    {
        /// <summary>
        /// Keys must be unique within this contract and identical in DoWrite and DoRead.
        /// Renumbering one changes the serialized form, so data written under the old key would no
        /// longer be read into the same field.
        /// </summary>
        private const byte ByteKeyChangeDate = 1;
        private const byte ByteKeyId = 2;
        private const byte ByteKeyName = 3;
        private const byte ByteKeyRegexFlags = 4;
        private const byte ByteKeyRegexPattern = 5;
        private const byte ByteKeySubstituteName = 6;

        [CPMember(ByteKeyChangeDate)]
        public DateTime ChangeDate
        {
            get { return _data.ChangeDate; }
            set { _data.ChangeDate = value; }
        }

        [CPMember(ByteKeyId)]
        public int Id
        {
            get { return _data.Id; }
            set { _data.Id = value; }
        }

        /// <summary>
        /// The Max values on the attributes are the only length limits in this class; the setters
        /// themselves accept any string, including null.
        /// </summary>
        [CPMember(ByteKeyName, Max = 128)]
        public string Name
        {
            get { return _data.Name; }
            set { _data.Name = value; }
        }

        /// <summary>
        /// The property holds a plain nullable int, but TypeOverride declares it to the contract as
        /// RegularExpressionUtility's nullable RegexFlags type.
        /// </summary>
        [CPMember(ByteKeyRegexFlags, TypeOverride = typeof(RegularExpressionUtility.RegexFlags?))]
        public int? RegexFlags
        {
            get { return _data.RegexFlags; }
            set { _data.RegexFlags = value; }
        }

        [CPMember(ByteKeyRegexPattern, Max = 64)]
        public string RegexPattern
        {
            get { return _data.RegexPattern; }
            set { _data.RegexPattern = value; }
        }

        [CPMember(ByteKeySubstituteName, Max = 64)]
        public string SubstituteName
        {
            get { return _data.SubstituteName; }
            set { _data.SubstituteName = value; }
        }

        public override int DictionaryCapacity
        {
            get { return 13; }
        }

        public FeederHostCollectionBlacklistDataContract(FeederHostCollectionBlacklist data)
            : base(data)
        {
        }

        /// <summary>
        /// Wrapping a new FeederHostCollectionBlacklist means the properties and DoRead have a
        /// non-null _data to write into right after construction.
        /// </summary>
        public FeederHostCollectionBlacklistDataContract()
            : base(new FeederHostCollectionBlacklist())
        {
        }

        /// <summary>
        /// Equality is judged on the wrapped data, so two contract objects wrapping different
        /// instances with equal field values compare equal.
        /// </summary>
        public bool Equals(FeederHostCollectionBlacklistDataContract other)
        {
            return Equals(other._data);
        }

        public bool Equals(FeederHostCollectionBlacklist other)
        {
            // The string fields use ==, which compares values ordinally, so "Abc" and "abc"
            // differ. The nullable RegexFlags equals null only when both sides are null.
            return _data.ChangeDate == other.ChangeDate && _data.Id == other.Id && _data.RegexFlags == other.RegexFlags && _data.RegexPattern == other.RegexPattern && _data.SubstituteName == other.SubstituteName;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var jsonDeserializer = new JsonByteDeserializer(reader);

            // Each value is looked up under the same key DoWrite used, so a contract written by
            // DoWrite and passed to DoRead gets the same field values back.
            _data.ChangeDate = jsonDeserializer.GetDateTime(ByteKeyChangeDate);
            _data.Id = jsonDeserializer.GetInt(ByteKeyId);
            _data.Name = jsonDeserializer.GetString(ByteKeyName);
            _data.RegexFlags = jsonDeserializer.GetIntNullable(ByteKeyRegexFlags);
            _data.RegexPattern = jsonDeserializer.GetString(ByteKeyRegexPattern);
            _data.SubstituteName = jsonDeserializer.GetString(ByteKeySubstituteName);
        }

        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var jsonSerializer = new JsonSerializationByteBuilder(writer);

            // The entries use the same keys that DoRead looks up; adding a field means adding a
            // key here, in DoRead and in a CPMember attribute.
            jsonSerializer
                .AddEntry(ByteKeyChangeDate, _data.ChangeDate)
                .AddEntry(ByteKeyId, _data.Id)
                .AddEntry(ByteKeyName, _data.Name)
                .AddEntry(ByteKeyRegexFlags, _data.RegexFlags)
                .AddEntry(ByteKeyRegexPattern, _data.RegexPattern)
                .AddEntry(ByteKeySubstituteName, _data.SubstituteName)
                ;
        }
    }
}
