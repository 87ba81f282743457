using System;
using System.Collections.Concurrent;

using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Messaging
{
    /// <summary>
    /// Holds the responsibility for messaging gateways that support the
    /// creation of "delivery and response messaging handlers" where the
    /// response handler is fully dynamic and extemporaneous on a per-delivery
    /// basis, meaning that it has no relationship at the assembly layer to
    /// the message being delivered and is provided by the caller.
    /// </summary>
    public interface IDynamicResponseMessagingGateway
    {
        /// <summary>
        /// Deliver a message over the gateway and then call
        /// the response message handler when any repsonse message is returned
        /// for the delivery.
        /// </summary>
        /// <typeparam name="TResponseMessageArg">The argument type of the response message to receive.</typeparam>
        /// <param name="message">The message to deliver to the service at the other end of the gateway.</param>
        /// <param name="responseHandlerFn">The response message handler implementation provided by the caller.</param>
        void DeliverMessage<TResponseMessageArg>(IMessage message, Action<TResponseMessageArg> responseHandlerFn);
    }
}
