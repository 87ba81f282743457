namespace MivoRia.Agent.Foundation.Serialization.Interfaces;

/// <summary> Marks a Newtonsoft JsonConverter that the JSON serializer picks up from the loaded assemblies. </summary>
public interface IJsonConverter
{
}
