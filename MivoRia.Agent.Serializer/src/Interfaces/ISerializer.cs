namespace MivoRia.Agent.Serializer.Interfaces;

/// <summary>
///     The contract for object serializer to serializer an object to binary format our deserializer a binary to an object
/// </summary>
public interface ISerializer
{
    /// <summary>
    ///     Serializes the specified entity dictionaries.
    /// </summary>
    /// <param name="entityDictionaries">The entity dictionaries.</param>
    /// <returns>The serialized binary result</returns>
    byte[] Serialize(IEnumerable<IReadOnlyDictionary<int, object>> entityDictionaries);

    /// <summary>
    ///     Deserializes the specified payload.
    /// </summary>
    /// <param name="payload">The payload.</param>
    /// <returns>The list of map of element</returns>
    IList<IReadOnlyDictionary<int, object>> Deserialize(
        IReadOnlyList<byte> payload);
}
