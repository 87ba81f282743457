/*
 * Contract each per-type JSON converter meets: a type test, a schema description, and
 * depth-counted conversion to and from JsonObject.
 */
namespace MivoRia.Common.Core.IO
{
    public interface IJsonSerializer
    {
        bool CanHandle(SerializationManager manager);
        JsonObject GetDataDefinition(SerializationManager manager, bool isSubtype, string description = null);
        JsonObject Serialize(object value, int depth, SerializationManager manager);
        object Deserialize(JsonObject value, int depth, SerializationManager manager);
    }
}
