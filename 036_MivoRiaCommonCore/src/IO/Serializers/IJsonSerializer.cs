/*
 * Declares a serializer plug-in that works against a SerializationManager. CanHandle tells whether
 * it applies, Serialize and Deserialize convert between objects and JsonObject at a nesting depth,
 * and GetDataDefinition describes the data. The remaining methods produce source code for binary
 * and JSON reading and writing under given variable names, either returned as strings or written
 * into a CodeBuilder.
 */
using System;

namespace MivoRia.Common.Core.IO.Serializers
{
    public interface IJsonSerializer
    {
        Boolean CanHandle(SerializationManager manager);
        JsonObject GetDataDefinition(SerializationManager manager, bool isSubtype, string description = null);
        JsonObject Serialize(object value, int depth, bool isByteKey, SerializationManager manager);
        object Deserialize(JsonObject value, int depth, SerializationManager manager);
        string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable);
        void CreateDeserializationCode(SerializationManager manager, Utility.CodeBuilder codeBuilder);
        string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable);
        void CreateSerializationCode(SerializationManager manager, Utility.CodeBuilder codeBuilder);
        void WriteJsonSerializationCode(SerializationManager manager, Utility.CodeBuilder codeBuilder, string variable, string variableToSet);
        void WriteJsonDeserializationCode(SerializationManager manager, Utility.CodeBuilder codeBuilder, string jsonVariable, string variableToSet);
    }
}
