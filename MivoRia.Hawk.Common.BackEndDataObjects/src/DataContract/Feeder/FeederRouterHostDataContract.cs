/*
 * Exposes a FeederRouterHost and its nested IpRangeRouterHostIndex as data contracts. Their
 * properties pass straight through to the wrapped object, and DoWrite and DoRead move the fields
 * into and out of a byte-keyed dictionary of JsonObject values. The key numbers are private to
 * each class, so the nested class reuses 1 to 3 for its own fields. The container contract
 * serializes lists of both wrapper types.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
    [CPDataContract(23)]
    public class FeederRouterHostDataContract : DataContractAdapter<FeederRouterHost>, IRandomize,
        IEquatable<FeederRouterHostDataContract>, IEquatable<FeederRouterHost>
    {
        private const byte ByteKeyCityId = 1;
        private const byte ByteKeyCountryId = 2;
        private const byte ByteKeyId = 3;
        private const byte ByteKeyStateId = 4;

        /// <summary>
        /// CityId and StateId are nullable. DoRead reads them with GetIntNullable and
        /// GetShortNullable, which match these types.
        /// </summary>
        [CPMember(ByteKeyCityId)]
        public int? CityId
        {
            get { return _data.CityId; }
            set { _data.CityId = value; }
        }

        /// <summary>
        /// CountryId is a byte, so it holds values from 0 to 255, and DoRead reads it with GetByte
        /// to match.
        /// </summary>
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

        public FeederRouterHostDataContract(FeederRouterHost data)
            : base(data)
        {
        }

        public FeederRouterHostDataContract()
            : base(new FeederRouterHost())
        {
        }

        public bool Equals(FeederRouterHostDataContract other)
        {
            return Equals(other._data);
        }

        public bool Equals(FeederRouterHost other)
        {
            // The nullable fields compare equal when both are null or both hold the same value. A
            // CityId of null against a CityId of 5 makes the hosts unequal.
            return _data.CityId == other.CityId && _data.CountryId == other.CountryId && _data.Id == other.Id &&
                   _data.StateId == other.StateId;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var jsonDeserializer = new JsonByteDeserializer(reader);

            _data.CityId = jsonDeserializer.GetIntNullable(ByteKeyCityId);
            _data.CountryId = jsonDeserializer.GetByte(ByteKeyCountryId);
            _data.Id = jsonDeserializer.GetInt(ByteKeyId);
            _data.StateId = jsonDeserializer.GetShortNullable(ByteKeyStateId);
        }

        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var jsonSerializer = new JsonSerializationByteBuilder(writer);

            jsonSerializer
                .AddEntry(ByteKeyCityId, _data.CityId)
                .AddEntry(ByteKeyCountryId, _data.CountryId)
                .AddEntry(ByteKeyId, _data.Id)
                .AddEntry(ByteKeyStateId, _data.StateId)
                ;
        }

        /// <summary>
        /// Pairs a Start and End value with a RouterHostId. The container contract serializes a
        /// list of these wrappers under its own key.
        /// </summary>
        [CPDataContract(24)]
        public class IpRangeRouterHostIndexDataContract : DataContractAdapter<FeederRouterHost.IpRangeRouterHostIndex>, IRandomize,
            IEquatable<IpRangeRouterHostIndexDataContract>, IEquatable<FeederRouterHost.IpRangeRouterHostIndex>
        {
            private const byte ByteKeyStart = 1;
            private const byte ByteKeyEnd = 2;
            private const byte ByteKeyRouterHostId = 3;

            [CPMember(ByteKeyStart)]
            public long Start { get { return _data.Start; } set { _data.Start = value; } }

            [CPMember(ByteKeyEnd)]
            public long End { get { return _data.End; } set { _data.End = value; } }

            [CPMember(ByteKeyRouterHostId)]
            public int RouterHostId { get { return _data.RouterHostId; } set { _data.RouterHostId = value; } }

            public override int DictionaryCapacity { get { return 7; } }

            public IpRangeRouterHostIndexDataContract(FeederRouterHost.IpRangeRouterHostIndex data) : base(data)
            {
            }

            public IpRangeRouterHostIndexDataContract() : base(new FeederRouterHost.IpRangeRouterHostIndex())
            {
            }

            public bool Equals(IpRangeRouterHostIndexDataContract other)
            {
                return Equals(other._data);
            }

            public bool Equals(FeederRouterHost.IpRangeRouterHostIndex other)
            {

                // With Start 10, End 20 and RouterHostId 3 on both sides the result is true. A
                // change in any one of the three fields makes it false.
                return _data.Start == other.Start && _data.End == other.End && _data.RouterHostId == other.RouterHostId;
            }

            public void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
                _data.Randomize(parameters);
            }

            protected override void DoRead(IDictionary<byte, JsonObject> reader)
            {
                var jsonDeserializer = new JsonByteDeserializer(reader);

                // The keys read here are the ones DoWrite uses in this nested class, not the outer
                // class's keys of the same number.
                _data.Start = jsonDeserializer.GetLong(ByteKeyStart);
                _data.End = jsonDeserializer.GetLong(ByteKeyEnd);
                _data.RouterHostId = jsonDeserializer.GetInt(ByteKeyRouterHostId);
            }

            protected override void DoWrite(IDictionary<byte, JsonObject> writer)
            {
                var jsonSerializer = new JsonSerializationByteBuilder(writer);

                // The three entries use this class's own keys 1 to 3, matching the reads in DoRead
                // above.
                jsonSerializer
                    .AddEntry(ByteKeyStart, _data.Start)
                    .AddEntry(ByteKeyEnd, _data.End)
                    .AddEntry(ByteKeyRouterHostId, _data.RouterHostId)
                    ;
            }
        }
    }
}
