/*
 * Handles content-available messages by passing each one to the dynamic response message router
 * instead of to the CommEng model.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MicroserviceProcess = MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    internal class HandleContentAvailableDynamicallyRoutedMessage : MicroserviceProcess.IMessageHandler<IContentAvailableMessage>
    {
        private IDynamicResponseMessageRouter _MessageRouter { get; }

        public void Execute(IContentAvailableMessage message)
        {
            // The first lambda gives the router the message's sender id, and the second hands back
            // the message itself unchanged.
            _MessageRouter.RouteMessage
                         (
                             message,

                             msg_ => msg_.SenderId,
                             msg_ => msg_
                         );
        }

        public HandleContentAvailableDynamicallyRoutedMessage(IDynamicResponseMessageRouter messageRouter)
        {
            _MessageRouter = messageRouter;
        }
    }
}
