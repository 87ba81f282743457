using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Serializer.Interfaces;

/// <summary>
///     The contract for object serializer to serializer an object to binary format our deserializer a binary to an object
///     for entity <see cref="ISyntheticNodeConfigurationData" />
/// </summary>
public interface ISyntheticNodeConfigurationDataSerializer
{
    /// <summary>
    ///     Serializes the specified entity dictionaries.
    /// </summary>
    /// <param name="entity">The entity dictionaries.</param>
    /// <returns>The serialized binary result</returns>
    byte[] Serialize(ISyntheticNodeConfigurationData entity);

    /// <summary>
    ///     Deserializes the specified payload.
    /// </summary>
    /// <param name="payload">The payload.</param>
    /// <returns>The list of map of element</returns>
    ISyntheticNodeConfigurationData Deserialize(IReadOnlyList<byte> payload);
}
