using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using MessagePack.Resolvers;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack
{

    /// <summary>
    /// Restores one ISyntheticNodeConfigurationData from a single MessagePack map, and writes one
    /// back, by way of the mapper.
    /// </summary>
    internal class SyntheticNodeConfigurationDataSerializer : ISyntheticNodeConfigurationDataSerializer
    {
        /// <summary>
        /// The mapper used to convert between entities and their data members.
        /// </summary>
        protected ISyntheticNodeConfigurationDataMapper Mapper { get; }
        
        /// <summary>
        /// Initializes a new <see cref="SyntheticNodeConfigurationDataSerializer" /> instance.
        /// </summary>
        ///
        /// <param name="mapper">
        /// The mapper to use for the serializer.
        /// </param>
        public SyntheticNodeConfigurationDataSerializer(MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper.ISyntheticNodeConfigurationDataMapper mapper)
        {
            // The mapper does all entity conversion; this class only handles the bytes and
            // normalization.
            Mapper = mapper;
        }
        
        /// <summary>
        /// Deserializes an entity of the given type from the payload. Not supported.
        /// </summary>
        /// <param name="payload">
        /// The serialized entity data.
        /// </param>
        /// <typeparam name="T">
        /// The type of entity being restored.
        /// </typeparam>
        /// <returns>
        /// The object instance currently being deserialized.
        /// </returns>
        public T Deserialize<T> (IReadOnlyList<byte> payload)
        {
            // Only the ISyntheticNodeConfigurationData overload below does real work; calling the
            // generic form always throws.
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Deserializes <see cref="ISyntheticNodeConfigurationData" /> from the payload.
        /// </summary>
        /// <param name="payload">
        /// The serialized entity data.
        /// </param>
        /// <returns>
        /// The object instance currently being deserialized.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if payload is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if payload is empty.
        /// </exception>
        public ISyntheticNodeConfigurationData Deserialize (IReadOnlyList<byte> payload)
        {
            // Parameter validation.
            if (payload == null)
                throw new ArgumentNullException("payload");
            // An empty payload is rejected up front, before the decoder is reached.
            if(payload.Count() == 0)
                throw new ArgumentOutOfRangeException("payload");
            

            // We need to convert the singular list of bytes into a ReadOnlySequence<byte>.
            ReadOnlySequence<byte> sequence = new ReadOnlySequence<byte>(payload.ToArray());
            // The root must be a single map rather than an array of maps as in
            // CoreEntitySerializer, so the two payload shapes are not interchangeable.
            Dictionary<int, object> data = null;

            try
            {
                // Integer keys of the root map are read directly as int; nested values stay as
                // untyped objects until Normalize runs.
                data = MessagePackSerializer.Deserialize<Dictionary<int, object>>(sequence, ContractlessStandardResolver.Options);
            }
            catch (MessagePackSerializationException exc)
            {
                // Format errors become InvalidOperationException so callers see one kind of
                // failure for a bad payload.
                throw new InvalidOperationException("The input serialized data (payload is not in proper MessagePack format. " +
                                                    "See inner exception for details.", exc);
            }

            // Fix up the object and convert to proper typing upon reintroduction.
            IReadOnlyDictionary<int, object> coreData = Normalize(data);
            
            // Handoff to mapper to bulk convert into object.
            return Mapper.MapData(coreData);
        }
        
        /// <summary>
        /// Serializes a list of data member dictionaries. Not supported.
        /// </summary>
        /// <param name="entityDictionaries">
        /// The data entities to store.
        /// </param>
        /// <returns>
        /// A serialized payload.
        /// </returns>
        public byte[] Serialize(IEnumerable<IReadOnlyDictionary<int, object>> entityDictionaries) =>
            throw new NotImplementedException();
        
        /// <summary>
        /// Serializes <see cref="ISyntheticNodeConfigurationData" /> to a singular byte payload.
        /// </summary>
        /// <param name="entity">
        /// The data entity to store.
        /// </param>
        /// <returns>
        /// A serialized payload.
        /// </returns>
        public byte[] Serialize(ISyntheticNodeConfigurationData entity)
        {
            // Parameter validation.
            if (entity == null)
                throw new ArgumentNullException("entity");
                
            // The dictionary produced by the mapper is written as it is, so its int keys become
            // the MessagePack keys that Deserialize reads back.
            IReadOnlyDictionary<int, object> data = Mapper.MapData(entity);
            
            return MessagePackSerializer.Serialize(
                data, ContractlessStandardResolver.Options
            );
        }

        /// <summary>
        /// Normalizes the dictionary returned from MsgPack to convert values into proper types.
        /// </summary>
        /// <param name="data">
        /// The dictionary to normalize.
        /// </param>
        /// <returns>
        /// The normalized dictionary instance.
        /// </returns>
        private IReadOnlyDictionary<int, object> Normalize (Dictionary<int, object> data)
        {
            // An empty root dictionary skips normalization and is passed to the mapper unchanged.
            return (IReadOnlyDictionary<int, object>) (NormalizeHelper(data));
        }

        /// <summary>
        /// Recursively normalize the dictionary into the proper types.
        /// </summary>
        /// <param name="data">
        /// The data to process.
        /// </param>
        /// <returns>
        /// The normalized data.
        /// </returns>
        private object NormalizeHelper(object data)
        {
            // Nested int-keyed maps are rebuilt so that their values are normalized too; empty
            // maps are passed through as they are.
            IDictionary<int, object> typedData = data as IDictionary<int, object>;
            if (typedData != null && typedData.Count() > 0)
            {
                // Run the dictionary against recursion for the values.
                data = typedData.ToDictionary(
                    kvp => kvp.Key,
                    kvp => NormalizeHelper(kvp.Value)
                );
            }
            else
            {
                IDictionary<object, object> originalData = data as IDictionary<object, object>;
                if (originalData != null && originalData.Count() > 0)
                {
                    // The key type is decided from the first entry only, so every key in a map
                    // must share one integral kind for the conversion to succeed.
                    if (IsExpectedDataKeyType(originalData.First().Key))
                        data = originalData.ToDictionary(
                            kvp => Convert.ToInt32(kvp.Key),
                            kvp => NormalizeHelper(kvp.Value)
                        );
                    else
                        data = originalData.ToDictionary(
                            kvp => kvp.Key,
                            kvp => NormalizeHelper(kvp.Value)
                        );
                }
                else
                {
                    // Object arrays implement IList<object>, so their elements are normalized and
                    // written back into the same array.
                    IList<object> collValues = data as IList<object>;
                    if (collValues != null)
                    {
                        for (int idx = 0; idx < collValues.Count(); idx++)
                        {
                            collValues[idx] = NormalizeHelper(collValues[idx]);
                        }

                        return collValues;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Decoded integer keys arrive as the smallest type that fits the value, so each of these
        /// small types is accepted as an int index.
        /// </summary>
        private bool IsExpectedDataKeyType (object value)
        {
            return (
                (
                    (value is byte)
                    || (value is int)
                    || (value is sbyte)
                    || (value is short)
                )
                || (value is ushort)
            );
        }
    }
}
