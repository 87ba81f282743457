/*
 * Converts TimeSpan and TimeSpan? through JsonObject's TimeSpan form. The shared base does both
 * directions at run time, and the two subclasses emit the generated read code. The nullable
 * subclass checks IsNull in that code before it reads TimeSpanObject.
 */
using MivoRia.Common.Core.Utility;
using System;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerTimeSpanBase<T> : JsonSerializerBase<T>
    {
        protected override string GetDefinitionType(SerializationManager manager) => "timespan";

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager) => new JsonObject((TimeSpan) value);

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager) => json.TimeSpanObject;
    }
    
    public class JsonSerializerTimeSpan : JsonSerializerTimeSpanBase<TimeSpan>
    {
        /// <summary>
        /// The plain type reads TimeSpanObject with no null check.
        /// </summary>
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet) => 
            codeBuilder.WriteLine(variableToSet + " = " + jsonVariable + ".TimeSpanObject;");
    }

    public class JsonSerializerTimeSpanNullable : JsonSerializerTimeSpanBase<TimeSpan?>
    {
        /// <summary>
        /// Unwraps with .Value, so a null value reaching this method throws
        /// InvalidOperationException.
        /// </summary>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager) => new JsonObject(((TimeSpan?)value).Value);
        
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet) =>
            codeBuilder.WriteLine($"{variableToSet} = {jsonVariable}.IsNull ? (TimeSpan?)null : {jsonVariable}.TimeSpanObject;");
    }
}
