/*
 * Routes a script-complete message to the test context registered under its sender ID in the
 * inherited mapper, so the context must be registered first.
 */
using System;
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TxEng.Library.Interfaces;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    internal class HandleTxScriptCompleteMessage : HandleInterpreterResponseMessage, 
        IMessageHandler<ITxiScriptCompleteMessage>
    {
        public void Execute(ITxiScriptCompleteMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            ITxTestContext testInstance = null;
            if(_MessageMapper.TryGetValue(message.SenderId, out testInstance))
            {
                testInstance.HandleInterpreterMessage(message);
            }
            else
            {
                // An unregistered sender, including one removed by UnregisterInstance, throws
                // rather than being ignored.
                throw new InvalidOperationException($"Message received for unknown sender ID: {message.SenderId}");
            }
        }
    }
}
