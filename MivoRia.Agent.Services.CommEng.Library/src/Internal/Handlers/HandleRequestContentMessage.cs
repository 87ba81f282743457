/*
 * Turns a request-content message into a call to the model's DoRequestContent with its source,
 * message id, provider endpoints, endpoint headers and endpoint send data; a null message throws
 * ArgumentNullException before the model is called.
 */
using System;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MicroserviceProcess = MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Handlers
{
    internal class HandleRequestContentMessage : HandleCommEngMessage, MicroserviceProcess.IMessageHandler<IRequestContentMessage>
    {
        public void Execute(IRequestContentMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            Model.DoRequestContent(message.Source, message.MessageId, message.ProviderEndpoints, message.ProviderEndpointHeaders, message.ProviderEndpointSendData);
        }

        public HandleRequestContentMessage(ICommEngModel model) : base(model)
        {
        }
    }
}
