/*
 * Passes a subscribe-to-tests message to the model given at construction, sending only the sender
 * and its monitor-set subscription.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    using MivoRia.Agent.Services.CommEng.Library.Interfaces;
    using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
    using MivoRia.Agent.Services.MicroserviceProcess;

    internal class HandleSubscribeToTestsMessage : HandleCommEngMessage, IMessageHandler<ISubscribeToTestsMessage>
    {
        public HandleSubscribeToTestsMessage(ICommEngModel model)
            : base(model)
        {
        }

        public void Execute(ISubscribeToTestsMessage message)
        {
            // There is no null check, so a null message throws before the model is called.
            Model.DoSubscribeToTests(message.Source, message.MonitorSetsSubscription);
        }
    }
}
