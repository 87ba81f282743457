/*
 * Wraps a FeederRouterHostContainer so it can be written to and read from a byte-keyed dictionary
 * of JsonObject values. The max change date and the host-to-id dictionary pass through unchanged.
 * The three collections are exposed as lists of contract wrappers: getters wrap each underlying
 * item on demand, and setters unwrap each wrapper's Data back into the container. DoWrite
 * serializes through the wrapping getters and DoRead assigns through the unwrapping setters, so
 * both directions share one conversion path. Equality reuses the same conversion helpers to
 * compare the collections item by item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder
{
    [CPDataContract(22)]
    public class FeederRouterHostContainerDataContract : DataContractAdapter<FeederRouterHostContainer>, IRandomize,
        IEquatable<FeederRouterHostContainerDataContract>, IEquatable<FeederRouterHostContainer>
    {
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
            // Each get builds a new list of new wrappers, so adding to or removing from the
            // returned list leaves the container unchanged until the list is assigned back through
            // the setter. A null underlying list gives null, not an empty list.
            get { return ConvertListRouterHostIpRanges(_data)?.ToList(); }
            set { _data.ListRouterHostIpRanges = value?.Select(h => h.Data).ToList(); }
        }

        [CPMember(ByteKeyRouterHostPatterns)]
        public List<FeederRouterHostPatternDataContract> ListRouterHostPatterns
        {
            get { return ConvertListRouterHostPatterns(_data)?.ToList(); }
            set { _data.ListRouterHostPatterns = value?.Select(p => p.Data).ToList(); }
        }

        [CPMember(ByteKeyRouterHosts)]
        public List<FeederRouterHostDataContract> ListRouterHosts
        {
            get { return ConvertListRouterHosts(_data)?.ToList(); }
            // Router hosts are stored in a dictionary keyed by each host's Id. A list holding two
            // hosts with the same Id makes ToDictionary throw ArgumentException. The getter
            // returns hosts in the dictionary's enumeration order, not necessarily the order in
            // which they were set.
            set { _data.DictionaryRouterHosts = value?.ToDictionary(h => h.Data.Id, h => h.Data); }
        }

        public override int DictionaryCapacity
        {
            get { return 11; }
        }

        public FeederRouterHostContainerDataContract(FeederRouterHostContainer data)
            : base(data)
        {
        }

        public FeederRouterHostContainerDataContract()
            : base(new FeederRouterHostContainer())
        {
        }

        /// <summary>
        /// These helpers return deferred Select queries, so wrappers are created only when the
        /// result is enumerated. A null source gives null, which the getters and Equals pass
        /// through.
        /// </summary>
        private static IEnumerable<FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract> ConvertListRouterHostIpRanges(FeederRouterHostContainer data)
        {
            return data.ListRouterHostIpRanges?.Select(r => new FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract(r));
        }

        private static IEnumerable<FeederRouterHostPatternDataContract> ConvertListRouterHostPatterns(FeederRouterHostContainer data)
        {
            return data.ListRouterHostPatterns?.Select(p => new FeederRouterHostPatternDataContract(p));
        }

        private static IEnumerable<FeederRouterHostDataContract> ConvertListRouterHosts(FeederRouterHostContainer data)
        {
            // Only the dictionary's values are wrapped; the Id keys are dropped here and rebuilt
            // from each host's Id when the list is set again.
            return data.DictionaryRouterHosts?.Values.Select(h => new FeederRouterHostDataContract(h));
        }

        public bool Equals(FeederRouterHostContainerDataContract other)
        {
            return Equals(other._data);
        }

        /// <summary>
        /// A null collection equals only a null collection on the other side.
        /// The dictionaries are compared in enumeration order, so equal contents added in a
        /// different order can compare unequal. The element comparisons rely on the wrapper types'
        /// Equals.
        /// </summary>
        public bool Equals(FeederRouterHostContainer other)
        {
            return _data.MaxChangeDate == other.MaxChangeDate && 
                   SequenceEqualOrBothNull(_data.DictionaryHostToRouterHostId, other.DictionaryHostToRouterHostId) && 
                   SequenceEqualOrBothNull(ConvertListRouterHostIpRanges(_data), ConvertListRouterHostIpRanges(other)) && 
                   SequenceEqualOrBothNull(ConvertListRouterHostPatterns(_data), ConvertListRouterHostPatterns(other)) && 
                   SequenceEqualOrBothNull(ConvertListRouterHosts(_data), ConvertListRouterHosts(other));
        }

        private static bool SequenceEqualOrBothNull<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            // Traced: null and null give true; null and an empty sequence give false; two
            // sequences give true only if they have the same length and every pair at the same
            // position is equal.
            return first == null ? second == null : second != null && first.SequenceEqual(second);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _data.Randomize(parameters);
        }

        protected override void DoRead(IDictionary<byte, JsonObject> reader)
        {
            var jsonDeserializer = new JsonByteDeserializer(reader);

            _data.MaxChangeDate = jsonDeserializer.GetDateTime(ByteKeyMaxChangeDate);

            Dictionary<string, int> hostMappings;
            // The dictionary returned through the out parameter is assigned to the container as
            // the same reference, without building a new one.
            jsonDeserializer.GetDictionary<int>(ByteKeyHostMappings, out hostMappings);
            _data.DictionaryHostToRouterHostId = hostMappings;

            List<FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract> ipRanges;
            jsonDeserializer.GetListWithObjects<FeederRouterHostDataContract.IpRangeRouterHostIndexDataContract>(ByteKeyIpRangeMappings, out ipRanges);
            // Assigning through the property rather than to _data unwraps each contract into the
            // container's own item type. For router hosts, the setter also rebuilds the Id-keyed
            // dictionary.
            ListRouterHostIpRanges = ipRanges;

            List<FeederRouterHostPatternDataContract> patterns;
            jsonDeserializer.GetListWithObjects<FeederRouterHostPatternDataContract>(ByteKeyRouterHostPatterns, out patterns);
            ListRouterHostPatterns = patterns;

            List<FeederRouterHostDataContract> routerHosts;
            jsonDeserializer.GetListWithObjects<FeederRouterHostDataContract>(ByteKeyRouterHosts, out routerHosts);
            ListRouterHosts = routerHosts;
        }

        protected override void DoWrite(IDictionary<byte, JsonObject> writer)
        {
            var jsonSerializer = new JsonSerializationByteBuilder(writer);

            // The collections are taken from the public getters, so the per-item wrapper contracts
            // are what get serialized. The host mapping dictionary is written as stored.
            jsonSerializer
                .AddEntry(ByteKeyMaxChangeDate, _data.MaxChangeDate)
                .AddEntry(ByteKeyHostMappings, _data.DictionaryHostToRouterHostId)
                .AddEntry(ByteKeyIpRangeMappings, ListRouterHostIpRanges)
                .AddEntry(ByteKeyRouterHostPatterns, ListRouterHostPatterns)
                .AddEntry(ByteKeyRouterHosts, ListRouterHosts)
                ;
        }
    }
}
