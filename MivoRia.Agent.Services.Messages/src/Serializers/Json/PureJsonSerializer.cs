/*
 * Turns a list of messages into the bytes of one JSON array in the policy's text encoding, and
 * turns such bytes back into messages. Serialize writes the whole list with JsonConvert and the
 * shared settings. Deserialize decodes the bytes and parses a JArray. For each object element it
 * reads TypeId.Value, maps that to a message type through one keyed table and the type to an
 * interface through a second, and then builds the interface with the injected converters. Type
 * names are never written, so reading depends entirely on the TypeId field and the two tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac.Features.AttributeFilters;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters;
using MivoRia.Agent.Services.Messages.Serializers.Json.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    /// <summary>
    ///     Provides serialization and deserialization of message lists as an encoded JSON array using Newtonsoft.Json.
    /// </summary>
    internal class PureJsonSerializer : BaseJsonSerializer<IMessage>,
                                        IMessageJsonSerializer
    {
        #region KeyedServices

        /// <summary>
        /// These keys select, through Autofac KeyFilter on the constructor parameters, which
        /// registered dictionaries are injected as the two lookup tables.
        /// </summary>
        private const string MessageTypeToInterfaceTypeTableName = "MessageTypeToInterfaceTypeTable";
        private const string MessageTypeIdToTypeTableName = "MessageTypeIdToTypeTable";

        #endregion

        #region Public Constructor(s)

        public PureJsonSerializer(IList<JsonConverter> converters,
                                  IMessageJsonSerializerPolicy policy,
                                  [KeyFilter(MessageTypeToInterfaceTypeTableName)]
                                  IReadOnlyDictionary<Type, Type> messageTypeToInterfaceTypeTable,
                                  [KeyFilter(MessageTypeIdToTypeTableName)]
                                  IReadOnlyDictionary<string, Type> messageTypeIdToTypeTable) : base(policy.MessageEncoding)
        {
            // The injected list must also implement IReadOnlyList, as List<T> and arrays do, or
            // this cast throws; the same list object is later handed to Settings.
            Converters = (IReadOnlyList<JsonConverter>)converters;
            MessageTypeToInterfaceTypeTable = messageTypeToInterfaceTypeTable;
            MessageTypeIdToTypeTable = messageTypeIdToTypeTable;

            // Settings are built once here and shared by every Serialize and Deserialize call.
            Settings = CreateSerializerSettings(Converters);
        }

        #endregion

        #region Explicit IMessageJsonSerializer Interface Conformance

        IReadOnlyList<IMessage> IMessageJsonSerializer.Deserialize(IReadOnlyList<byte> messageBytes) => Deserialize(messageBytes);

        IReadOnlyList<byte> IMessageJsonSerializer.Serialize(IReadOnlyList<IMessage> messages) => Serialize(messages);

        #endregion

        #region Protected Properties

        protected IReadOnlyList<JsonConverter> Converters { get; }

        protected IReadOnlyDictionary<Type, Type> MessageTypeToInterfaceTypeTable { get; }

        protected IReadOnlyDictionary<string, Type> MessageTypeIdToTypeTable { get; }

        protected JsonSerializerSettings Settings { get; }

        #endregion

        #region Protected Methods

        protected override IMessage ConvertToObject(JsonSerializer serializer, JObject jBodyObject)
        {
            // Each element must carry TypeId.Value, because it is the only type information in the
            // payload.
            var messageTypeId = jBodyObject["TypeId"]["Value"].ToString();
            if (MessageTypeIdToTypeTable.TryGetValue(messageTypeId, out var messageType))
            {
                // Every type in the id table needs an entry in the interface table, or this
                // indexer throws KeyNotFoundException instead of the InvalidDataException below.
                var interfaceType = MessageTypeToInterfaceTypeTable[messageType];
                // The interface is requested, not a concrete class, so the configured converters
                // must be able to build it.
                return JsonObjectToObject(serializer, jBodyObject, interfaceType);
            }

            throw new InvalidDataException($"{messageTypeId} is an unknown message type");
        }

        protected override IReadOnlyList<IMessage> Deserialize(IReadOnlyList<byte> messageBytes)
        {
            if (messageBytes == null)
                throw new ArgumentNullException(nameof(messageBytes));

            if (messageBytes.Count == 0)
                throw new ArgumentException($"{nameof(messageBytes)} cannot be empty");

            var serializer = JsonSerializer.Create(Settings);
            var messages = new List<IMessage>();

            var messageBytesArray = messageBytes.ToArray();
            var jsonBody = EncodingGetString(messageBytesArray);
            var jBody = ParseJsonJArray(jsonBody);

            // Children<JObject> skips array elements that are not objects, and an empty array
            // yields an empty list; the result keeps the array order.
            foreach (var jBodyObject in jBody.Children<JObject>())
            {
                var message = ConvertToObject(serializer, jBodyObject);
                messages.Add(message);
            }

            return messages;
        }

        protected override IReadOnlyList<byte> Serialize(IReadOnlyList<IMessage> messages)
        {
            if (messages == null)
                throw new ArgumentNullException(nameof(messages));

            // Empty lists are rejected, so the output always holds at least one element.
            if (!messages.Any())
                throw new ArgumentException("Must not be an empty collection", nameof(messages));

            var jsonBody = SerializeObjectToJson(messages);

            var messageBytes = EncodingGetBytes(jsonBody);

            return messageBytes;
        }

        protected virtual JsonSerializerSettings CreateSerializerSettings(IReadOnlyList<JsonConverter> converters)
        {
            // TypeNameHandling.None keeps type names out of the JSON, and NullValueHandling.Ignore
            // leaves null properties out of the output instead of writing them as null.
            var settings = new JsonSerializerSettings
            {
                Converters = (IList<JsonConverter>)converters,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore
            };

            return settings;
        }

        protected virtual JArray ParseJsonJArray(string jsonBody)
        {
            try
            {
                var token = ParseJson(jsonBody);
                // A body whose top-level token is not an array, such as a single object, fails
                // this cast and is reported as InvalidOperationException.
                return (JArray)token;
            }
            catch (InvalidCastException ex)
            {
                throw new InvalidOperationException("An error occurred while parsing the JToken to JArray. " + "See the inner exception for details.", ex);
            }
        }

        protected virtual string SerializeObjectToJson(IReadOnlyList<IMessage> messages)
        {
            try
            {
                var jsonBody = JsonConvert.SerializeObject(messages, Settings);
                return jsonBody;
            }
            catch (JsonSerializationException ex)
            {
                throw new InvalidOperationException("Unable to serialize list of message objects to JSON array. " + $"See inner exception for details.{ex}");
            }
        }

        #endregion
    }
}
