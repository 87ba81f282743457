/*
 * Builds message objects from a JSON body string and a header object. It merges the header's
 * serialized properties into the body, wraps the result as a JSON array with one element, and
 * encodes the text with the policy's encoding. The bytes then go to the message JSON serializer.
 * The encoding is resolved once in the constructor, so an unsupported encoding name fails when the
 * builder is created rather than on each message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Serializers.Json;
using Newtonsoft.Json;
using System.Text;
using Autofac;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    internal class JsonBuilder : Interfaces.IJsonBuilder
    {
        protected IMessageJsonSerializerPolicy MessageJsonSerializerPolicy { get; }
        protected IMessageJsonSerializer MessageJsonSerializer { get; }
        protected Interfaces.IJsonConvertUtilities JsonConvertUtilities { get; }
        protected Encoding Encoding { get; }

        public JsonBuilder(IMessageJsonSerializerPolicy messageJsonSerializerPolicy, IMessageJsonSerializer messageJsonSerializer, Interfaces.IJsonConvertUtilities jsonConvertUtilities)
        {
            MessageJsonSerializer = messageJsonSerializer;
            MessageJsonSerializerPolicy = messageJsonSerializerPolicy;
            JsonConvertUtilities = jsonConvertUtilities;
            // This must follow the assignment of MessageJsonSerializerPolicy, because GetEncoding
            // reads the name from it; the virtual call also runs before any subclass constructor
            // body.
            Encoding = GetEncoding(MessageJsonSerializerPolicy.MessageEncoding);
        }

        public IReadOnlyList<IMessage> BuildMessages(string jsonMessageBody, IMessage messageHeader)
        {
            JObject tmpJsonMessageHeader = JsonConvertUtilities.ConvertObjectToJObject(messageHeader);
            JObject tmpJsonMessageBody = JsonConvertUtilities.ParseStringToJObject(jsonMessageBody);

            // Add the 'message header' JSON properties to the message body.
            foreach (var token in tmpJsonMessageHeader.Children())
            {
                // JObject.Add throws ArgumentException when the body already has a property with
                // the same name as a header property, so a body must not repeat header fields.
                tmpJsonMessageBody.Add(token);
            }

            // Enclose the message entry JSON with collection receiver.
            StringBuilder stringBuilder = new StringBuilder();
            // The brackets turn the single object into a one-element array, for example {"a":1}
            // becomes [{"a":1}], which matches the list that Deserialize returns.
            stringBuilder.Append("[");
            stringBuilder.Append(tmpJsonMessageBody.ToString());
            stringBuilder.Append("]");

            var serializedBody = EncodingGetBytes(stringBuilder.ToString());
            return MessageJsonSerializer.Deserialize(serializedBody);
        }

        /// <summary>
        /// Only encodings set up with an exception fallback raise EncoderFallbackException; it is
        /// rethrown as InvalidDataException with the original kept as the inner exception.
        /// </summary>
        protected virtual byte[] EncodingGetBytes(string jsonBody)
        {
            try
            {
                return Encoding.GetBytes(jsonBody);
            }
            catch (EncoderFallbackException exception)
            {
                throw new InvalidDataException(
                    "Unable to encode the serialized JSON body string to binary format. See the inner exception for details."
                    , exception);
            }
        }

        /// <summary>
        /// Inside this method, Encoding.GetEncoding binds to the static System.Text method rather
        /// than the instance property, which is still null here. A null or unknown name raises
        /// ArgumentException, or its subclass ArgumentNullException, and both become
        /// NotSupportedException naming the value.
        /// </summary>
        protected virtual Encoding GetEncoding(string jsonBodyEncoding)
        {
            try
            {
                // Check to see if this is a valid encoding type
                return Encoding.GetEncoding(jsonBodyEncoding);
            }
            catch (ArgumentException exc)
            {
                throw new NotSupportedException(
                    $"INTERNAL INTEGRITY FAILURE!{Environment.NewLine}" +
                    $"A {nameof(jsonBodyEncoding)} with value '{jsonBodyEncoding}' is incompatible with the call to " +
                    $"Encoding.GetEncoding(). The {nameof(jsonBodyEncoding)} must contain a compatible encoding."
                    , exc);
            }
        }
    }
}
