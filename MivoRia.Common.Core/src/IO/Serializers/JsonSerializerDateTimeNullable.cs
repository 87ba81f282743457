/*
 * Emits C# code for DateTime? members. First it builds the expression for a present value, either
 * a formatted string or the raw DateTime reached through .Value. It then decides whether the
 * generated line guards against null before using that expression. Reading back keeps the nullable
 * result from GetDateTimeFromJson.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerDateTimeNullable : JsonSerializerDateTimeBase<DateTime?>
    {
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable,
            string variableToSet)
        {
            string code;
            if (manager.JsonDateFormat.HasValue)
            {
                code = string.Format("new JsonObject(DateTimeUtility.GetString({0}.Value, DateTimeUtility.Format.{1}))",
                    variable, manager.JsonDateFormat.Value);
            }
            else
            {
                code = "new JsonObject(" + variable + ".Value)";
            }
            // The HasValue guard, which writes a JSON null string for a missing value, is emitted
            // only when a non-null default exists or the member is required. Otherwise the
            // generated line reads .Value without a guard.
            if ((manager.HasDefault && manager.Default != null) || manager.IsRequired)
            {
                codeBuilder.WriteLine(variableToSet + " = " + variable + ".HasValue ? " + code + " : new JsonObject((string)null);");
            }
            else
            {
                codeBuilder.WriteLine(variableToSet + " = " + code + ";");
            }
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
        {
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetDateTimeFromJson(" + jsonVariable
                                  + ", context, true);");
        }
    }
}
