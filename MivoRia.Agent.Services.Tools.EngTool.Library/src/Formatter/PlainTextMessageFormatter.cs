/*
 * Writes message descriptions, property descriptions and message bodies to the injected writer as
 * plain text. The MessageData and MessagePropertyData overloads produce the same layout as those
 * types' ToString, and the MessageData one adds a leading blank line. The IMessage overload
 * serializes the message into a JObject with settings from the serializer factory. It then drops
 * every top-level property whose name matches a public property of MessageHeader, so only body
 * fields are printed, as indented JSON.
 */
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;
using MivoRia.Agent.Services.Messages.Interfaces;
using Newtonsoft.Json.Linq;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal;
using Newtonsoft.Json.Serialization;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using MivoRia.Agent.Services.Messages.Serializers.Json;
using Autofac;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Formatter
{
    internal class PlainTextMessageFormatter : PlainTextFormatter, IMessageFormatter
    {
        private IReflectionUtilities ReflectionUtilities { get; }
        private IJsonConvertUtilities JsonConvertUtilities { get; }
        private IJsonSerializerFactory JsonSerializerFactory { get; }

        public PlainTextMessageFormatter(IWriter writer, IReflectionUtilities reflectionUtilities, IJsonConvertUtilities jsonConvertUtilities, IJsonSerializerFactory jsonSerializerFactory)
            : base(writer)
        {
            ReflectionUtilities = reflectionUtilities;
            JsonConvertUtilities = jsonConvertUtilities;
            JsonSerializerFactory = jsonSerializerFactory;
        }

        public void Format(MessageData obj)
        {
            // The empty line comes first, so each message entry starts after a blank line and its
            // properties follow directly beneath.
            WriteLine(string.Empty);
            WriteLine(obj.Name + " - " + obj.Description);
        }

        public void Format(MessagePropertyData obj)
        {
            WriteLine("  " + obj.Name);
            WriteLine("    Type: " + obj.Type);
            WriteLine("    Description: " + obj.Description);
        }

        public void Format(IMessage message)
        {
            // Create a JsonSerializerSettings object with option.
            JsonSerializerSettings settings = JsonSerializerFactory.CreateSerializerSettings();
            JsonSerializer jsonSerializer = JsonSerializerFactory.CreateJsonSerializer(settings);
            JObject jsonMessage = JsonConvertUtilities.ConvertObjectToJObject(message, jsonSerializer);

            // Matching is by exact, case-sensitive name, because the set uses the default string
            // comparer; a header field serialized under different casing would stay in the printed
            // body.
            ISet<string> unifiedTypePropertiesNames = ReflectionUtilities.GetPropertiesNames(typeof(MessageHeader));

            JObject jsonMessageBody = new JObject();
            foreach (var item in jsonMessage.Children())
            {
                // Every child of a JObject is a property token, and the conversion exposes its
                // Name for the header filter.
                JProperty jsonProperty = JsonConvertUtilities.ConvertJTokenToJProperty(item);

                if (!unifiedTypePropertiesNames.Contains(jsonProperty.Name))
                {
                    jsonMessageBody.Add(item);
                }
            }
            WriteLine(jsonMessageBody.ToString());
        }
    }
}
