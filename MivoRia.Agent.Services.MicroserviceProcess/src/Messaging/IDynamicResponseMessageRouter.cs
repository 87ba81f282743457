using System;
using System.Linq;

using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Messaging
{
    /// <summary>
    /// Holds the responsibility for incoming message routers that support the ability
    /// to create forwarding entries for responses to message delivery where the response handler
    /// is fully dynamic and extemporaneous on a per-delivery basis, meaning that it has no
    /// relationship at the assembly layer to the message being delivered and is provided by the caller.
    /// </summary>
    public interface IDynamicResponseMessageRouter
    {
        /// <summary>
        /// A new dynamic response message routing entry in the incoming message router that will be associated
        /// with the given delivery/response message identifier provided. When a response matching the delivery
        /// is received, the response handler will be invoked in a synchronous fashion.
        /// </summary>
        /// <typeparam name="TResponseMessageArg">The argument type of the response message to be received.</typeparam>
        /// <param name="targetId">The unique identifier of the delivery message instance the routing will track.</param>
        /// <param name="responseHandlerFn">The response message handler implementation provided by the caller.</param>
        void AddRoutingEntry<TResponseMessageArg>(UniqueMessageId targetId, Action<TResponseMessageArg> responseHandlerFn);

        /// <summary>
        /// Route (forward) the response message for a delivery/response
        /// message instance identified by the unique message identifier derived from the response message instance by invoking the provided delegate on the received response.
        /// The routing entry will be evaluated and then, when found, the response handler provided by the caller will be invoked in a synchronous fashion.
        /// (Note that the routing entry is deleted when the message is routed.)
        /// </summary>
        /// <typeparam name="TMessage">The type of the response message received.</typeparam>
        /// <typeparam name="TResponseMessageArg">The argument type of the response message to be received.</typeparam>
        /// <param name="responseMessage">The message received as the response to the delivery.</param>
        /// <param name="targetIdSelector">The delegate used to exract the targeted message from the given response message.</param>
        /// <param name="responseMessageArgSelector">The delegate used to exract the response message's target message argument from the given response message.</param>
        void RouteMessage<TMessage, TResponseMessageArg>(TMessage responseMessage, Func<TMessage, UniqueMessageId> targetIdSelector, Func<TMessage, TResponseMessageArg> responseMessageArgSelector) where TMessage : IMessage;
    }
}
