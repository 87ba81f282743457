/*
 * Routes a web driver command message to the test context registered under the message's sender
 * ID, looked up through the _MessageMapper inherited from the base handler.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    internal class HandleExecuteWebDriverCommandMessage: HandleInterpreterResponseMessage, IMessageHandler<ITxiExecuteWebDriverCommandMessage>
    {

        public void Execute(ITxiExecuteWebDriverCommandMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // A sender ID with no registered context throws, so the message is never passed on or
            // silently dropped.
            if (_MessageMapper.TryGetValue(message.SenderId, out var instance))
                instance.HandleInterpreterMessage(message);
            else
                throw new InvalidOperationException($"Message received for unknown sender ID: {message.SenderId}");
        }
    }
}
