/*
 * Serializes one synthetic node configuration object to and from MessagePack. Decoding reads a
 * single int-keyed map with the contractless resolver and hands it to the injected mapper.
 * Encoding maps the entity first and then writes the result. The generic interface members throw
 * NotSupportedException, so callers must use the typed overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Serializer.Interfaces;
using Mivoria.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper;
using MessagePack;
using MessagePack.Resolvers;

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack
{
    internal class SyntheticNodeConfigurationDataSerializer : ISyntheticNodeConfigurationDataSerializer
    {
        /// <summary>
        /// Converts in both directions between the configuration entity and its dictionary form. It
        /// is supplied through the constructor.
        /// </summary>
        protected ISyntheticNodeConfigurationDataMapper Mapper { get; }

        public SyntheticNodeConfigurationDataSerializer(ISyntheticNodeConfigurationDataMapper mapper)
        {
            Mapper = mapper;
        }

        public T Deserialize<T>(IReadOnlyList<byte> payload)
        {
            // Only the typed Deserialize below is supported. Calling this generic form always
            // throws.
            throw new NotSupportedException();
        }

        public ISyntheticNodeConfigurationData Deserialize(IReadOnlyList<byte> payload)
        {
            if(payload == null)
                throw new ArgumentNullException(nameof(payload));
            // An empty payload is rejected here with ArgumentOutOfRangeException before
            // MessagePack ever sees it.
            if(payload.Count == 0)
                throw new ArgumentOutOfRangeException(nameof(payload));

            // Unlike HawkSerializer, the payload is expected to be one map, not an array of maps.
            var testDictionaries = MessagePackSerializer.Deserialize<IReadOnlyDictionary<int, object>>(payload.ToArray(), ContractlessStandardResolver.Instance);

            return Mapper.MapData(testDictionaries);
        }

        public byte[] Serialize(IEnumerable<IReadOnlyDictionary<int, object>> entityDictionaries)
        {
            throw new NotSupportedException();
        }

        public byte[] Serialize(ISyntheticNodeConfigurationData entity)
        {
            if(entity == null)
                throw new ArgumentNullException(nameof(entity));
            
            // The entity is first turned into its mapped form by the mapper overload that takes an
            // entity. That result, rather than the entity itself, is what gets serialized.
            return MessagePackSerializer.Serialize(Mapper.MapData(entity), ContractlessStandardResolver.Instance);
        }
    }
}
