/*
 * Routes each serialize and deserialize call to one of two serializers. On input, data whose first
 * two bytes equal the encoded signature ("[{" by default, the start of a JSON array of objects)
 * goes to the pure JSON serializer; all other data goes to the inner framed serializer. On output,
 * the first message's Destination decides the route: a destination listed in the microservice
 * directory goes to the inner serializer, any other goes to pure JSON. The signature bytes and the
 * address set are built once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    class MessageJsonSerializerDecorator : IMessageJsonSerializer
    {
        protected IMessageJsonSerializer InnerSerializer { get; }
        protected IMessageJsonSerializerPolicy MessageJsonSerializerPolicy { get; }
        protected IMessageJsonSerializerDecoratorPolicy Policy { get; }
        protected IMessageJsonSerializer PureJsonSerializer { get; }
        protected IMicroserviceDirectory MicroserviceDirectory { get; }
        protected HashSet<MicroserviceAddress> MicroserviceAddressesSet { get; }
        protected ArraySegment<byte> PreEncodedPureJsonSignature { get; }
        protected Encoding Encoding { get; }

        public MessageJsonSerializerDecorator(
            IMessageJsonSerializer innerSerializer,
            IMessageJsonSerializer pureJsonSerializer,
            IMessageJsonSerializerPolicy messageJsonSerializerPolicy,
            IMessageJsonSerializerDecoratorPolicy messageJsonSerializerDecoratorPolicy,
            IMicroserviceDirectory microserviceDirectory)
        {
            InnerSerializer = innerSerializer;
            PureJsonSerializer = pureJsonSerializer;
            MessageJsonSerializerPolicy = messageJsonSerializerPolicy;
            Policy = messageJsonSerializerDecoratorPolicy;
            MicroserviceDirectory = microserviceDirectory;
            // Must be set before the next line, because EncodingGetBytes encodes with this
            // property.
            Encoding = GetEncoding(MessageJsonSerializerPolicy.MessageEncoding);
            PreEncodedPureJsonSignature = EncodingGetBytes(Policy.PureJsonSignature);
            MicroserviceAddressesSet = GetPropertiesNames(MicroserviceDirectory);
        }

        public IReadOnlyList<IMessage> Deserialize(IReadOnlyList<byte> messageBytes)
        {
            var serializer = CheckIfMessageIsJson(messageBytes) ? PureJsonSerializer : InnerSerializer;
            return serializer.Deserialize(messageBytes);
        }

        public IReadOnlyList<byte> Serialize(IReadOnlyList<IMessage> messages)
        {
            var serializer = UsePureJsonSerializer(messages) ? PureJsonSerializer : InnerSerializer;
            return serializer.Serialize(messages);
        }

        protected virtual bool CheckIfMessageIsJson(IReadOnlyList<byte> messageBytes)
        {
            // Copies the whole input just to read two bytes; input shorter than 2 bytes makes
            // ArraySegment throw ArgumentException.
            var firstTwoCharacterBytes = new ArraySegment<byte>(messageBytes.ToArray(), 0, 2);
            // Only a signature that encodes to exactly two bytes can match; "[{" in UTF-8 is 0x5B
            // 0x7B.
            return firstTwoCharacterBytes.SequenceEqual(PreEncodedPureJsonSignature);
        }

        /// <summary>
        /// Only the first message is checked, so the whole batch follows its route; an empty list
        /// makes First throw InvalidOperationException before either serializer runs.
        /// </summary>
        protected virtual bool UsePureJsonSerializer(IReadOnlyList<IMessage> messages) =>
            !MicroserviceAddressesSet.Contains(messages.First().Destination);

        protected virtual HashSet<MicroserviceAddress> GetPropertiesNames(object type)
        {
            var typeX = type.GetType();
            PropertyInfo[] properties = typeX.GetProperties();
            var collection = new HashSet<MicroserviceAddress>();
            foreach (var p in properties)
            {
                // Every public property of the object must hold a MicroserviceAddress, or the cast
                // throws InvalidCastException; properties with the same address collapse into one
                // set entry.
                var microserviceAddress = (MicroserviceAddress)p.GetValue(type, null);
                collection.Add(microserviceAddress);
            }

            return collection;
        }

        protected virtual Encoding GetEncoding(string jsonBodyEncoding)
        {
            try
            {
                // Looks the encoding up by name, such as "utf-8"; an unknown name is rethrown as
                // NotSupportedException with the original exception inside.
                return Encoding.GetEncoding(jsonBodyEncoding);
            }
            catch (ArgumentException exc_)
            {
                throw new NotSupportedException(
                    $"INTERNAL INTEGRITY FAILURE!{System.Environment.NewLine}" +
                    $"A {nameof(jsonBodyEncoding)} with value '{jsonBodyEncoding}' is incompatible with the call to " +
                    $"Encoding.GetEncoding(). The {nameof(jsonBodyEncoding)} must contain a compatible encoding.",
                    exc_);
            }
        }

        protected virtual ArraySegment<byte> EncodingGetBytes(string jsonBody)
        {
            try
            {
                // The byte[] converts implicitly into an ArraySegment that covers the whole array.
                return Encoding.GetBytes(jsonBody);
            }
            catch (EncoderFallbackException exc_)
            {
                throw new InvalidDataException(
                    "Unable to encode the serialized JSON body string to binary format. " +
                    "See the inner exception for details.",
                    exc_);
            }
        }
    }
}
