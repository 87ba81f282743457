using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    /// <summary>
    /// A DeployEng subscription: the locator worker takes the subscriber with the version and
    /// timestamp it has, and polls the AutoInstallPublisher for newer locator scripts.
    /// </summary>
    internal class HandleSubscribeToLocatorScriptsMessage : IMessageHandler<ISubscribeToLocatorScriptsMessage>
    {
        private IAipLocatorSubscriptionWorker Worker { get; }

        public HandleSubscribeToLocatorScriptsMessage(IAipLocatorSubscriptionWorker worker)
        {
            Worker = worker ?? throw new ArgumentNullException(nameof(worker));
        }

        public void Execute(ISubscribeToLocatorScriptsMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            Worker.UpdateState(message.Source, message.CurrentLocatorVersionString, message.CurrentLocatorFileTimestamp);
            Worker.Start();
        }
    }
}
