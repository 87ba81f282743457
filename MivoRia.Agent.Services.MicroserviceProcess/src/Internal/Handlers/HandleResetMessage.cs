/*
 * Handles a reset message by calling DoReset on the controller held by the base class; the
 * message's contents are not read.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Handlers
{
    internal class HandleResetMessage : HandleSystemMessage, IMessageHandler<IResetMessage>
    {
        public void Execute(IResetMessage message) => MicroserviceController.DoReset();

        /// <inheritdoc />
        public HandleResetMessage(IMicroserviceController microserviceController) : base(microserviceController)
        {
        }
    }
}
