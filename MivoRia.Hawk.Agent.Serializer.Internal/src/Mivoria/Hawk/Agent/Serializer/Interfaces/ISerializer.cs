/*
 * Declares serializer contracts: a generic one that reads typed values from byte payloads and
 * writes integer-keyed dictionaries to bytes, and a narrower one for synthetic node configuration
 * data.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Serializer.Interfaces
{
    public interface ISerializer
    {
        T Deserialize<T>(IReadOnlyList<byte> payload);
        byte[] Serialize(IEnumerable<IReadOnlyDictionary<int, object>> entityDictionaries);
    }

    public interface ISyntheticNodeConfigurationDataSerializer : ISerializer
    {
        /// <summary>
        /// Implementers must also provide the generic Deserialize&lt;T&gt; and dictionary-based
        /// Serialize inherited from ISerializer.
        /// </summary>
        ISyntheticNodeConfigurationData Deserialize(IReadOnlyList<byte> payload);
        byte[] Serialize(ISyntheticNodeConfigurationData entity);
    }
}
