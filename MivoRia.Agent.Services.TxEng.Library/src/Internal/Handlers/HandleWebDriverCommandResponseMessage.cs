/*
 * Handles web driver command responses by rejecting a null message; it does nothing further with
 * the message or with the model.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    internal class HandleWebDriverCommandResponseMessage : HandleTxEngMessage, IMessageHandler<ITxiWebDriverCommandResponseMessage>
    {
        public HandleWebDriverCommandResponseMessage(ITxEngModel txEngModel) : base(txEngModel)
        {

        }

        public void Execute(ITxiWebDriverCommandResponseMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
        }
    }
}
