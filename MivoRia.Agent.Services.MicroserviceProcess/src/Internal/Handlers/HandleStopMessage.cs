/*
 * Handles a stop message by calling DoStop on the controller held by the base class; the message's
 * contents are not read.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Handlers
{
    internal class HandleStopMessage : HandleSystemMessage, IMessageHandler<IStopMessage>
    {
        public void Execute(IStopMessage message) => MicroserviceController.DoStop();

        /// <inheritdoc />
        public HandleStopMessage(IMicroserviceController microserviceController) : base(microserviceController)
        {
        }
    }
}
