/*
 * Serializes non-nullable DateTime by emitting C# source. When the manager sets JsonDateFormat,
 * the generated code writes the date as a string through DateTimeUtility in that format; otherwise
 * it wraps the DateTime itself in a JsonObject. Reading back unwraps GetDateTimeFromJson with
 * .Value.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerDateTime : JsonSerializerDateTimeBase<DateTime>
    {
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable,
            string variableToSet)
        {
            if (manager.JsonDateFormat.HasValue)
            {
                // The format enum value is substituted by its member name, producing a reference
                // such as DateTimeUtility.Format.<name> in the generated code.
                codeBuilder.WriteLine(string.Format("{0} = new JsonObject(DateTimeUtility.GetString({1}, DateTimeUtility.Format.{2}));", variableToSet,
                    variable, manager.JsonDateFormat.Value));
            }
            else
            {
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + ");");
            }
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
        {
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetDateTimeFromJson(" + jsonVariable
                                  + ", context, false).Value;");
        }
    }
}
