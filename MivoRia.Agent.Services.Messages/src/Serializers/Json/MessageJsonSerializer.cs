/*
 * Serializes batches of IMessage to bytes and back through the binary-stream JSON base class. It
 * supplies the base class with big-endian 32-bit integers, the policy's text encoding and an
 * optional message terminator. Incoming bytes are checked for size and a trailing terminator
 * before the base class parses them. Each parsed JSON body is turned into its message interface
 * type through two injected tables: TypeId string to implementation type, then implementation type
 * to interface type.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autofac.Features.AttributeFilters;

using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Serializers.Json.Converters.Specialized;
using MivoRia.Agent.Services.Messages.Serializers.Json.Specialized;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json
{
    class MessageJsonSerializer : BinaryStreamsJsonSerializer<IMessage>, IMessageJsonSerializer
    {
        private const string MessageTypeToInterfaceTypeTableName = "MessageTypeToInterfaceTypeTable";
        private const string MessageTypeIdToTypeTableName = "MessageTypeIdToTypeTable";

        protected IMessageJsonSerializerPolicy Policy { get; }
        protected IReadOnlyDictionary<Type, Type> MessageTypeToInterfaceTypeTable { get; }
        protected IReadOnlyDictionary<string, Type> MessageTypeIdToTypeTable { get; }

        private byte[] _MessageTerminatorBytes { get; }

        public MessageJsonSerializer(
            IList<JsonConverter> converters,
            IMessageJsonSerializerPolicy policy,
            IBinaryStreamsJsonConverterFactory binaryStreamsJsonConverterFactory,
            [KeyFilter(MessageTypeToInterfaceTypeTableName)]
            IReadOnlyDictionary<Type, Type> messageTypeToInterfaceTypeTable,
            [KeyFilter(MessageTypeIdToTypeTableName)]
            IReadOnlyDictionary<string, Type> messageTypeIdToTypeTable)
            : base(binaryStreamsJsonConverterFactory, converters, policy.MessageEncoding)
        {
            Policy = policy;
            MessageTypeToInterfaceTypeTable = messageTypeToInterfaceTypeTable;
            MessageTypeIdToTypeTable = messageTypeIdToTypeTable;

            // Encoded once with the policy encoding, so every terminator comparison and write
            // below uses the same bytes.
            _MessageTerminatorBytes = Encoding.GetBytes(Policy.MessageTerminator);
        }

        /// <summary>
        /// This is an explicit interface implementation: a call made through a
        /// MessageJsonSerializer reference reaches base.Deserialize directly and skips these
        /// checks.
        /// </summary>
        IReadOnlyList<IMessage> IMessageJsonSerializer.Deserialize(IReadOnlyList<byte> messageBytes)
        {
            if (messageBytes == null) throw new ArgumentNullException(nameof(messageBytes));
            if (messageBytes.Count == 0) throw new ArgumentException($"{nameof(messageBytes)} cannot be empty");
            // With the default empty terminator this reduces to Count <= 0, already rejected
            // above; with a one-byte terminator such as "\n" in UTF-8, at least 2 bytes are
            // required.
            if (messageBytes.Count <= _MessageTerminatorBytes.Length) throw new InvalidDataException($"{nameof(messageBytes)} is too small to contain serialized data.");

            // With an empty terminator TakeLast(0) yields nothing, and an empty sequence equals
            // the empty terminator, so the check always passes.
            var lastBytes = messageBytes.TakeLast(_MessageTerminatorBytes.Length).ToArray();
            if (!lastBytes.SequenceEqual(_MessageTerminatorBytes)) throw new InvalidDataException($"{nameof(messageBytes)} must end with a message terminator");

            var messages = base.Deserialize(messageBytes);
            return messages;
        }

        IReadOnlyList<byte> IMessageJsonSerializer.Serialize(IReadOnlyList<IMessage> messages)
        {
            if (messages == null) throw new ArgumentNullException(nameof(messages));
            // Rejects empty batches here, before the base class writes anything.
            if (!messages.Any()) throw new ArgumentException("Messages collection cannot be empty", nameof(messages));

            var serializedMsgs = base.Serialize(messages);
            return serializedMsgs;
        }

        protected override IMessage ConvertToObject(JsonSerializer serializer, JObject jBodyObject)
        {
            // Expects the body to hold "TypeId": {"Value": "..."}; if TypeId is missing, the
            // JObject indexer returns null and indexing it throws NullReferenceException.
            var typeIdStr = jBodyObject["TypeId"]["Value"].ToString();
            if (MessageTypeIdToTypeTable.TryGetValue(typeIdStr, out var implementationType))
            {
                // A type found in the id table must also be in the interface table, or this
                // indexer throws KeyNotFoundException.
                var interfaceType = MessageTypeToInterfaceTypeTable[implementationType];
                return JsonObjectToObject(serializer, jBodyObject, interfaceType);
            }
            throw new InvalidDataException($"{typeIdStr} is an unknown message type");
        }

        /// <summary>
        /// Big-endian order: the value 258 is written as 00 00 01 02, and the buffer needs at least
        /// 4 bytes.
        /// </summary>
        protected override void ConvertFromInt32(int value, byte[] buffer)
        {
            BinaryPrimitives.WriteInt32BigEndian(buffer, value);
        }

        protected override int ConvertToInt32(byte[] valueBytes)
        {
            var value = BinaryPrimitives.ReadInt32BigEndian(valueBytes);
            return value;
        }

        protected override bool ReadTerminator(Stream dataStream)
        {
            // With no terminator (the default) a message runs to the end of the data, byte buffers included.
            if (_MessageTerminatorBytes.Length == 0) return base.ReadTerminator(dataStream);
            var terminatorBytes = new byte[_MessageTerminatorBytes.Length];
            // Reading consumes the candidate terminator; when it does not match, the Seek below
            // puts those bytes back for the next message, so the stream must be seekable.
            dataStream.Read(terminatorBytes);
            if (terminatorBytes.SequenceEqual(_MessageTerminatorBytes))
                return true;
            dataStream.Seek(-terminatorBytes.Length, SeekOrigin.Current);
            return false;
        }

        protected override void WriteTerminator(List<byte> outputBuffer)
        {
            // With the default empty terminator nothing is appended.
            outputBuffer.AddRange(_MessageTerminatorBytes);
        }
    }
}
