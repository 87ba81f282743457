/*
 * Declares a pluggable serializer that a SerializationManager can query with CanHandle.
 * Implementations convert values to and from JsonObject at a given depth, and Serialize also takes
 * a byte-key flag. They describe their data shape, and emit serialization and deserialization
 * source text, either as expressions over named reader, writer or JSON variables or written
 * through a CodeBuilder.
 */
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public interface IJsonSerializer
	{
		bool CanHandle(SerializationManager manager);
		JsonObject GetDataDefinition(SerializationManager manager, bool isSubtype, string description = null);
		JsonObject Serialize(object value, int depth, bool isByteKey, SerializationManager manager);
		object Deserialize(JsonObject value, int depth, SerializationManager manager);
		string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable);
		void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder);
		string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable);
		void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder);
		void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet);
		void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet);
	}
}
