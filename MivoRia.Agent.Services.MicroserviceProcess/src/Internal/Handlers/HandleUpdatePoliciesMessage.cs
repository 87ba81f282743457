/*
 * Handles a policy update message by passing its UpdatedPolicies to the controller's
 * DoUpdatePolicies; nothing else from the message is used.
 */
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Handlers
{
    internal class HandleUpdatePoliciesMessage : HandleSystemMessage, IMessageHandler<IUpdatePoliciesMessage>
    {
        public HandleUpdatePoliciesMessage(IMicroserviceController microserviceController) : base(microserviceController)
        {
        }

        public void Execute(IUpdatePoliciesMessage message) => MicroserviceController.DoUpdatePolicies(message.UpdatedPolicies);
    }
}
