namespace MivoRia.Agent.Foundation.Serialization.Interfaces;

/// <summary> Defines a contract for serializing and deserializing objects of type <typeparamref name="TInput"/> to and from <typeparamref name="TOutput"/>. </summary>
/// <typeparam name="TInput"> The type of the object to serialize and deserialize. </typeparam>
/// <typeparam name="TOutput"> The serialized representation type. </typeparam>
public interface ISerializer<TInput, TOutput>
{
    /// <summary> Serializes an object of type <typeparamref name="TInput"/> to <typeparamref name="TOutput"/>. </summary>
    /// <param name="input"> The object to serialize. </param>
    /// <returns> The serialized representation of the object. </returns>
    TOutput Serialize(TInput input);

    /// <summary> Deserializes a <typeparamref name="TOutput"/> to an object of type <typeparamref name="TInput"/>. </summary>
    /// <param name="output"> The serialized representation to deserialize. </param>
    /// <returns> The deserialized object. </returns>
    TInput Deserialize(TOutput output);
}
