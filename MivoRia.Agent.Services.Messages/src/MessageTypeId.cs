using System;

namespace MivoRia.Agent.Services.Messages
{
    /// <summary>
    ///     Represents a globally unique string Id for all instances of Message objects
    /// </summary>
    public struct MessageTypeId
    {
        public string Value { get; private set; }

        public static readonly MessageTypeId Invalid;

        public const string Separator = ":";

        /// <summary>
        ///     Assumes the Message Type belongs to the calling Microservice. Use the overloaded version to explicitly specify the
        ///     owning Microservices.
        /// </summary>
        public MessageTypeId(Type messageType)
            : this(MicroserviceAddress.Self, messageType)
        {
        }

        public MessageTypeId(MicroserviceAddress owningMicroservice, Type messageType)
        {
            if (messageType == null) throw new ArgumentNullException(nameof(messageType));

            Value = $"{owningMicroservice}{Separator}{messageType.Name}";
        }

        public MessageTypeId(string messageTypeString)
        {
            if (messageTypeString == null) throw new ArgumentNullException(nameof(messageTypeString));
            if (string.IsNullOrWhiteSpace(messageTypeString))
                throw new ArgumentException("argument cannot be an empty or all-whitespace string", nameof(messageTypeString));

            Value = messageTypeString;
        }

        public override bool Equals(object obj) =>
            obj is MessageTypeId id && id == this;

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;

        public override string ToString() => Value ?? "<Invalid>";

        public static bool operator ==(MessageTypeId msgId1, MessageTypeId msgId2)
        {
            return string.Compare(msgId1.Value, msgId2.Value) == 0;
        }

        public static bool operator !=(MessageTypeId msgId1, MessageTypeId msgId2) =>
            !(msgId1 == msgId2);
    }
}
