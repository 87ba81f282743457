using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.MicroserviceProcess.Messaging;
using MivoRia.Agent.Services.Messages;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Handlers
{
    // DynamicallyRouted vs. not Dynamically Routed differ in one major way only.  Message source location TestEng versus other.
    // Processing for all other aspects are identical.
    internal class HandleContentAvailableDynamicallyRoutedMessage : 
        IMessageHandler<IContentAvailableMessage>
    {
        // ReSharper disable InconsistentNaming
        // ...  avoid conflict with message
        private IDynamicResponseMessageRouter _MessageRouter { get; }
        // ReSharper restore InconsistentNaming

        public void Execute(IContentAvailableMessage message)
        {
            // The message goes back unchanged as its own response, routed by its SenderId.
            _MessageRouter.RouteMessage(message, msg_ => msg_.SenderId, msg_ => msg_);
        }

        /// <summary>
        /// No null check is made here, unlike the HandleTestEngMessage handlers.
        /// </summary>
        public HandleContentAvailableDynamicallyRoutedMessage(IDynamicResponseMessageRouter messageRouter)
        {
            _MessageRouter = messageRouter;
        }
    }
}
