/*
 * Sends a message and arranges for its reply to reach a callback, by registering the callback with
 * the router under the message's own id and then handing the message to the dispatcher.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Messaging
{
    /// <inheritdoc />
    internal class DynamicResponseMessagingGateway : IDynamicResponseMessagingGateway
    {
        private IDynamicResponseMessageRouter _DynamicRouter { get; }

        private IMessageDispatcher _MessagingGateway { get; }

        /// <inheritdoc />
        public void DeliverMessage<TResponseMessageArg>(IMessage message, Action<TResponseMessageArg> responseHandlerFn)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            if (responseHandlerFn == null)
                throw new ArgumentNullException(nameof(responseHandlerFn));

            // The response's target id selector must yield this outgoing message id for the
            // handler to be found; registering before delivery lets even an immediate response
            // find its entry, and an invalid id makes registration throw before anything is sent.
            _DynamicRouter.AddRoutingEntry(message.MessageId, responseHandlerFn);
            _MessagingGateway.DeliverMessage(message);
        }

        /// <inheritdoc />
        public DynamicResponseMessagingGateway(IMessageDispatcher messagingGateway, 
            IDynamicResponseMessageRouter dynamicRouter)
        {
            _MessagingGateway = messagingGateway;
            _DynamicRouter = dynamicRouter;
        }
    }
}
