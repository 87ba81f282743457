/*
 * Base of the message classes: each instance draws a fresh unique ID and defaults its source to
 * the local address. The protected constructors stamp a type ID and a destination after rejecting
 * invalid addresses. Derived classes use the one-address form when the type owner is also the
 * recipient, and the two-address form when the two differ.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Messages.Models;

internal class Message : IMessage
{
    public UniqueMessageId MessageId { get; set; } = UniqueMessageId.NewUniqueMessageId();
    public MessageTypeId TypeId { get; set; }
    public MicroserviceAddress Destination { get; set; }
    public MicroserviceAddress Source { get; set; } = MicroserviceAddress.Self;

    /// <summary>
    /// Leaves TypeId and Destination at their default values; MessageId and Source still get their
    /// initialisers.
    /// </summary>
    protected Message() { }

    protected Message(Type messageType, MicroserviceAddress receiverOwner)
    {
        if (messageType == null) throw new ArgumentNullException(nameof(messageType));
        if (receiverOwner == MicroserviceAddress.Invalid) throw new ArgumentException("Message receiver cannot be an invalid address", nameof(receiverOwner));

        TypeId = new MessageTypeId(receiverOwner, messageType);
        Destination = receiverOwner;
    }

    protected Message(Type messageType, MicroserviceAddress messageTypeOwner, MicroserviceAddress destination)
    {
        if (messageType == null) throw new ArgumentNullException(nameof(messageType));
        if (messageTypeOwner == MicroserviceAddress.Invalid) throw new ArgumentException("Message type owner cannot be an invalid address", nameof(messageTypeOwner));
        if (destination == MicroserviceAddress.Invalid) throw new ArgumentException("Message destination cannot be an invalid address", nameof(destination));

        TypeId = new MessageTypeId(messageTypeOwner, messageType);
        Destination = destination;
    }
}
