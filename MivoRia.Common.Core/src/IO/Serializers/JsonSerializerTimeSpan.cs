/*
 * Serializes TimeSpan and nullable TimeSpan as JSON "timespan" values, with run-time conversion
 * shared in a generic base and the two concrete classes differing in the deserialization code they
 * generate. The non-nullable form reads TimeSpanObject directly, while the nullable form tests
 * IsNull first and yields null.
 */
using System;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerTimeSpanBase<T> : JsonSerializerBase<T>
    {
        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "timespan";
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
            SerializationManager manager)
        {
            // A non-null TimeSpan? is boxed as a plain TimeSpan, so this unbox works for it too.
            return new JsonObject((TimeSpan)value);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return json.TimeSpanObject;
        }
    }

    public class JsonSerializerTimeSpan : JsonSerializerTimeSpanBase<TimeSpan>
    {
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            codeBuilder.WriteLine(variableToSet + " = " + jsonVariable + ".TimeSpanObject;");
        }
    }

    public class JsonSerializerTimeSpanNullable : JsonSerializerTimeSpanBase<TimeSpan?>
    {
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
            SerializationManager manager)
        {
            // The nullable is unwrapped with .Value before the JsonObject is built.
            return new JsonObject(((TimeSpan?)value).Value);
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            // The emitted conditional turns a JSON null into (TimeSpan?)null instead of reading
            // TimeSpanObject.
            codeBuilder.WriteLine(variableToSet + " = " + jsonVariable + ".IsNull ? (TimeSpan?)null : " + jsonVariable + ".TimeSpanObject;");
        }
    }
}
