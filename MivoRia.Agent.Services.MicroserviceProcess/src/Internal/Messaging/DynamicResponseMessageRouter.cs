/*
 * Keeps a one-shot table from message ids to response callbacks: a sender registers a handler
 * under an id, and when a response arrives, caller-supplied selectors extract the target id and
 * the handler's argument. The entry is then removed and the handler invoked. Responses with an
 * invalid or unregistered target go to SendMessageToInvalidChannel instead. A concurrent
 * dictionary lets registration and routing happen on different threads.
 */
using System;
using System.Collections.Concurrent;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Messaging
{
    /// <inheritdoc />
    internal class DynamicResponseMessageRouter : IDynamicResponseMessageRouter
    {
        /// <summary>
        /// Values are stored as MulticastDelegate so handlers of different argument types share one
        /// table, which is why routing invokes them dynamically.
        /// </summary>
        private ConcurrentDictionary<UniqueMessageId, MulticastDelegate> RoutingTable { get; } =
            new ConcurrentDictionary<UniqueMessageId, MulticastDelegate>();

        /// <inheritdoc />
        public void AddRoutingEntry<TResponseMessageArg>(UniqueMessageId targetId, Action<TResponseMessageArg> responseHandlerFn)
        {
            if (targetId == UniqueMessageId.Invalid)
                throw new ArgumentException("Must be a valid message id", nameof(targetId));

            if (responseHandlerFn == null)
                throw new ArgumentNullException(nameof(responseHandlerFn));

            // Registering an id that already has a handler replaces it, so only the last handler
            // for that id runs.
            RoutingTable.AddOrUpdate(targetId, _ => responseHandlerFn,
                (key_, handlerFn_) => responseHandlerFn);
        }

        /// <inheritdoc />
        public void RouteMessage<TMessage, TResponseMessageArg>(TMessage responseMessage, 
            Func<TMessage, UniqueMessageId> targetIdSelector, 
            Func<TMessage, TResponseMessageArg> responseMessageArgSelector)
                where TMessage : IMessage
        {
            if (responseMessage == null)
                throw new ArgumentNullException(nameof(responseMessage));

            if (targetIdSelector == null)
                throw new ArgumentNullException(nameof(targetIdSelector));

            if (responseMessageArgSelector == null)
                throw new ArgumentNullException(nameof(responseMessageArgSelector));

            UniqueMessageId targetId = targetIdSelector(responseMessage);
            if (targetId == UniqueMessageId.Invalid)
            {
                SendMessageToInvalidChannel(responseMessage);
                return;
            }

            // TryRemove makes each handler run at most once; a second response with the same
            // target id finds no entry and is treated as unmatched.
            if (RoutingTable.TryRemove(targetId, out MulticastDelegate responseHandlerFn) == false)
            {
                SendMessageToInvalidChannel(responseMessage);
                return;
            }

            TResponseMessageArg responseMessageArg = responseMessageArgSelector(responseMessage);
            // DynamicInvoke checks the argument at run time, so an argument type that does not fit
            // the registered handler's type causes an exception here rather than at compile time.
            responseHandlerFn.DynamicInvoke(responseMessageArg);
        }

        private void SendMessageToInvalidChannel(IMessage message)
        {
        }
    }
}
