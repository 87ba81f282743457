/*
 * Declares one entry point that accepts a transaction execute-script message and returns nothing.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
	internal interface ITxEngModel
	{
		void DoExecuteTxScriptMessage(ITransactionExecuteScriptMessage message);
	}
}
