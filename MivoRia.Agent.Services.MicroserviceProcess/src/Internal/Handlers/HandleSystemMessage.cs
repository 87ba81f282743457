/*
 * Base for system message handlers, holding the controller that each derived handler forwards its
 * message to.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Handlers
{
    internal abstract class HandleSystemMessage
    {
        protected IMicroserviceController MicroserviceController { get; private set; }

        protected HandleSystemMessage(IMicroserviceController microserviceController)
        {
            MicroserviceController = microserviceController;
        }
    }
}
