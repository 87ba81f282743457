using System;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Handlers
{
    /// <summary>
    /// A locator script sent on by the CommEng goes to the model, which stores, parses and runs it.
    /// A script the parser rejects is reported with the parser's error.
    /// </summary>
    internal class HandleLocatorScriptAvailableMessage : IMessageHandler<ILocatorScriptAvailableMessage>
    {
        private IDeployEngModel _Model { get; }

        public HandleLocatorScriptAvailableMessage(IDeployEngModel model)
        {
            _Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        public void Execute(ILocatorScriptAvailableMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            Console.WriteLine($"DeployEng: locator script {message.Filename} arrived");
            try
            {
                _Model.DoLocatorScriptAvailableMessage(message.Filename, message.FileTimestamp, message.Content);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"DeployEng: locator script {message.Filename} rejected: {ex.Message} {ex.InnerException?.Message}");
                throw;
            }
        }
    }
}
