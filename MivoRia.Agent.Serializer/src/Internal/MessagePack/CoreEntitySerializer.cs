using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using MessagePack.Resolvers;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack
{

    /// <summary>
    /// Turns a MessagePack payload holding an array of maps into one int-keyed dictionary per
    /// entity, and back again.
    /// </summary>
    internal class CoreEntitySerializer : ISerializer
    {

        /// <summary>
        /// Converts serialized data into a collection of <see cref="IReadOnlyDictionary{TKey,TValue}"/> instances,
        /// indexed by the entity data member index (MessagePack key).
        /// </summary>
        /// <param name="payload">
        /// The data payload to deserialize. This should be from the synthetic node configuration object data.
        /// </param>
        /// 
        /// <returns>
        /// A collection of <see cref="IReadOnlyDictionary{TKey,TValue}" /> data members indexed by the data member key (int).
        /// </returns>
        public IList<IReadOnlyDictionary<int, object>> Deserialize(IReadOnlyList<byte> payload)
        {
            // MessagePack reads from a ReadOnlySequence, so the list is copied into an array
            // first; an empty payload is not rejected here.
            ReadOnlySequence<byte> sequence = new ReadOnlySequence<byte>(payload.ToArray());
            Dictionary<int, object>[] data = null;

            try
            {
                // The contractless resolver decodes untyped values, so nested maps and arrays come
                // back as object-typed containers that Normalize then reshapes.
                data = MessagePackSerializer.Deserialize<Dictionary<int, object>[]>(sequence, ContractlessStandardResolver.Options);
            }
            catch (MessagePackSerializationException exc)
            {
                // Only format errors are wrapped; the inner exception keeps the decoder's detail.
                throw new InvalidOperationException("The input serialized data (payload is not in proper MessagePack format. " +
                                                    "See inner exception for details.", exc);
            }

            // Each top-level map is normalized on its own, and the result keeps the payload's
            // order.
            return data.Select(data_ => Normalize(data_)).ToList();
        }

        /// <summary>
        /// Serializes a list of <see cref="IReadOnlyDictionary{TKey,TValue}" /> objects for storage,
        /// indexed by the entity data member index (MessagePack key).
        /// </summary>
        /// <param name="entityDictionaries">
        /// The list of configuration object data members.
        /// </param>
        /// <returns>
        /// A serialized payload for storage.
        /// </returns>
        public byte[] Serialize(IEnumerable<IReadOnlyDictionary<int, object>> entityDictionaries)
        {
            return MessagePackSerializer.Serialize(
                entityDictionaries, ContractlessStandardResolver.Options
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
            // The cast holds because a non-empty int-keyed map comes back from NormalizeHelper as
            // a Dictionary<int, object>, and an empty one is returned as it came in.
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
            // Empty dictionaries skip this branch and fall through to the later checks, so they
            // are returned as they are.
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
                    // Only the first key is inspected, so a map is treated as int-keyed when its
                    // first key is a small integral type; Convert.ToInt32 then throws if a later
                    // key cannot be converted.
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
                    // Arrays of object match IList<object>, so nested arrays are rewritten in
                    // place rather than copied.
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
        /// These types cover integer keys up to the int range; long, uint and ulong keys are not
        /// accepted here, so such maps keep their object keys.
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
