using System;
using System.IO;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Handlers
{
    /// <summary>
    /// An installer the CommEng downloaded for a request of the install_agent action; SenderId is
    /// the id of that request.
    /// </summary>
    internal class HandleContentAvailableMessage : IMessageHandler<IContentAvailableMessage>
    {
        private IDeployEngModel _Model { get; }

        public HandleContentAvailableMessage(IDeployEngModel model)
        {
            _Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        public void Execute(IContentAvailableMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            // without a Content-Disposition name the file is named as the requested URL names it
            var filename = message.Filename ?? Path.GetFileName(message.RequestedEndpoint?.AbsolutePath);
            // a status message tells of a failed request: its content is the server's error page, not the installer
            if (message.StatusMessage != null || message.Content == null || message.Content.Length == 0 || string.IsNullOrEmpty(filename))
            {
                Console.WriteLine($"DeployEng: download {filename} failed: {message.StatusMessage}");
                return;
            }
            Console.WriteLine($"DeployEng: download {filename} arrived ({message.Content.Length} bytes)");
            _Model.DoDownloadAvailableMessage(message.SenderId, filename, message.FileTimestamp, message.Content);
        }
    }
}
