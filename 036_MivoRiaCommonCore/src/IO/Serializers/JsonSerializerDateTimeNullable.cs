using System;
using System.Text;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Json Serializer for the nullable DateTime structure.
    /// </summary>
    public class JsonSerializerDateTimeNullable : JsonSerializerDateTimeBase<DateTime?>
    {
        /// <summary>
        /// Write the C# code used to serialize the value in json format for this serializer.
        /// </summary>
        /// <param name="manager">The manager concerned.</param>
        /// <param name="codeBuilder">The code builder to which we add the serialization code.</param>
        /// <param name="variable">The variable to serialize.</param>
        /// <param name="variableToSet">The variable to set with the serialized value.</param>
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder,
            string variable, string variableToSet)
        {
            // The generated expression reads .Value, so it is only safe where the emitted code has
            // already ensured the nullable has a value.
            string jsonCreationstring;
            if (manager.JsonDateFormat != null)
                jsonCreationstring =
                    string.Format(
                        "new JsonObject(DateTimeUtility.GetString({0}.Value, DateTimeUtility.Format.{1}))",
                        variable, manager.JsonDateFormat.Value);
            else jsonCreationstring = "new JsonObject(" + variable + ".Value)";

            // With a non-null default or a required member, a null value is written explicitly as
            // a JSON null string object; otherwise the emitted line reads .Value unguarded.
            if (manager.HasDefault && manager.Default != null || manager.IsRequired)
            {
                codeBuilder.WriteLine(string.Format("{0} = {1}.HasValue ? {2} : new JsonObject((string)null);", variableToSet,
                                      variable, jsonCreationstring));
            }
            else
                codeBuilder.WriteLine(variableToSet + " = " + jsonCreationstring + ";");
        }

        /// <summary>
        /// Write the C# code used to deserialize the value in json format for this serializer.
        /// </summary>
        /// <param name="manager">The manager concerned.</param>
        /// <param name="codeBuilder">The code builder to which we add the deserialization code.</param>
        /// <param name="jsonVariable">The json object which will be deserialized.</param>
        /// <param name="variableToSet">The variable to set with the deserialized value.</param>
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            // Passing true lets the helper return null for a missing or null date, which suits the
            // nullable target.
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetDateTimeFromJson(" + jsonVariable +
                                  ", context, true);");
        }
    }
}
