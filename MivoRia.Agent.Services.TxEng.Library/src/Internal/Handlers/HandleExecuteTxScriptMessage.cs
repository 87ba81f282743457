/*
 * Handles an ITransactionExecuteScriptMessage by rejecting null with ArgumentNullException.
 * Otherwise it passes the message unchanged to DoExecuteTxScriptMessage on the model held by the
 * HandleTxEngMessage base.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using System;

namespace MivoRia.Agent.Services.TxEng.Library.Internal.Handlers
{
    internal class HandleExecuteTxScriptMessage :
        HandleTxEngMessage,
        IMessageHandler<ITransactionExecuteScriptMessage>
    {
        public HandleExecuteTxScriptMessage(ITxEngModel txEngModel) : base(txEngModel)
        {
        }

        public void Execute(ITransactionExecuteScriptMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Model.DoExecuteTxScriptMessage(message);
        }
    }
}
