namespace MivoRia.Agent.Foundation.Serialization.Interfaces;

/// <summary> Serializes <typeparamref name="TInput"/> to and from a JSON string. </summary>
/// <typeparam name="TInput"> The type of the object to serialize and deserialize. </typeparam>
public interface IJsonSerializer<TInput> : ISerializer<TInput, string>
{
}
