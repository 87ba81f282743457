/*
 * Exposes the model's entry point for handling a transaction execute script message.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;


namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal interface ITxEngModel
    {


        void DoExecuteTxScriptMessage(ITransactionExecuteScriptMessage message);




    }
}
