using System;
using System.Text;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Json Serializer for the DateTime structure.
    /// </summary>
    public class JsonSerializerDateTime : JsonSerializerDateTimeBase<DateTime>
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
            // A configured format writes the date as a formatted string; without one the
            // JsonObject keeps the DateTime itself.
            if (manager.JsonDateFormat != null)
                codeBuilder.WriteLine(string.Format("{0} = new JsonObject(DateTimeUtility.GetString({1}, DateTimeUtility.Format.{2}));",
                                      variableToSet, variable, manager.JsonDateFormat.Value));
            else codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + ");");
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
            // Passing false marks the date as not nullable, and the emitted .Value assumes the
            // helper never returns null in that mode.
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility.GetDateTimeFromJson(" + jsonVariable +
                                  ", context, false).Value;");
        }
    }
}
