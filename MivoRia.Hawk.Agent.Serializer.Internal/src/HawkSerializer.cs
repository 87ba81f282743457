/*
 * Reads and writes MessagePack arrays of int-keyed dictionaries for synthetic node tests.
 * Deserialize decodes each dictionary with the contractless resolver and builds one test per
 * dictionary through the injected mapper. Depending on T, it returns just the tests or the tests
 * paired with their source dictionaries. Serialize writes dictionaries straight to MessagePack
 * with no mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Parser;
using MivoRia.Hawk.Agent.Serializer.Interfaces;
using MessagePack;
using MessagePack.Resolvers;
using System.Collections.Concurrent;
using MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack
{
    internal class HawkSerializer : ISerializer
    {
        /// <summary>
        /// Builds each test object from a single dictionary. It is supplied through the
        /// constructor.
        /// </summary>
        protected ISyntheticNodeTestMapper TestMapper { get; }

        public HawkSerializer(ISyntheticNodeTestMapper testMapper)
        {
            TestMapper = testMapper;
        }

        public T Deserialize<T>(IReadOnlyList<byte> payload)
        {
            // T must match exactly. A List or IEnumerable of the same tuple type is not accepted.
            var isEnumerableTuple = typeof(T) == typeof(ICollection<(ISyntheticNodeTest Test, IReadOnlyDictionary<int, object> TestDictionary)>);
            
            // Any other T is rejected before decoding, so only the two collection types listed
            // here ever reach the decoding code.
            if(typeof(T) != typeof(ICollection<ISyntheticNodeTest>) && ! isEnumerableTuple)
                throw new InvalidOperationException("This serializer is specific to ICollection");

            // The payload must be a MessagePack array of maps. ToArray copies the read-only list
            // into the byte[] that MessagePackSerializer takes.
            var testDictionaries = MessagePackSerializer.Deserialize<IReadOnlyDictionary<int,object>[]>(payload.ToArray(), ContractlessStandardResolver.Instance);
            var tests = new List<ISyntheticNodeTest>();

            // Tests are added in payload order, so index i of tests belongs to index i of
            // testDictionaries.
            foreach (var testDictionary in testDictionaries)
                tests.Add(TestMapper.MapData(testDictionary));

            if (isEnumerableTuple)
                return (T)(object)tests.Zip(testDictionaries, (test_, testDictionary_) => (Test: test_, TestDictionary: testDictionary_)).ToList();

            return (T)(object)tests;
        }

        public byte[] Serialize(IEnumerable<IReadOnlyDictionary<int, object>> entityDictionaries)
        {
            return MessagePackSerializer.Serialize(entityDictionaries, ContractlessStandardResolver.Instance);
        }
    }
}
