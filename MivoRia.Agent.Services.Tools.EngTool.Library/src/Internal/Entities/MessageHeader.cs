using System;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;

/// <summary>
/// MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities namespace.
/// </summary>
namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal.Entities
{
    /// <summary>
    /// Represents a message header.
    /// </summary>
    internal class MessageHeader : IMessage
    {
        #region Public properties

        /// <summary>
        /// Gets the message type ID.
        /// </summary>
        public MessageTypeId TypeId { get; set; }

        /// <summary>
        /// Gets the message destination address.
        /// </summary>
        public MicroserviceAddress Destination { get; set; }

        /// <summary>
        /// Gets the message ID.
        /// </summary>
        public UniqueMessageId MessageId { get; set; } = UniqueMessageId.NewUniqueMessageId();

        /// <summary>
        /// Gets the message source.
        /// </summary>
        public MicroserviceAddress Source { get; set; } = MicroserviceAddress.Self;

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHeader"/> type.
        /// </summary>
        /// <param name="messageType">The type of messages that the header belongs to.</param>
        /// <param name="receiverOwner">Receiver microservice address.</param>
        public MessageHeader(Type messageType, MicroserviceAddress receiverOwner)
        {
            // A null type would leave TypeId without a message type.
            if (messageType == null) throw new ArgumentNullException(nameof(messageType));
            // Only the Invalid address is rejected. Any other destination is accepted.
            if (receiverOwner == MicroserviceAddress.Invalid) throw new ArgumentException("Message receiver cannot be an invalid address", nameof(receiverOwner));

            // The type ID joins the receiver and the message type, and Destination is set to the
            // same address.
            TypeId = new MessageTypeId(receiverOwner, messageType);
            Destination = receiverOwner;
        }

        #endregion Constructor
    }
}
