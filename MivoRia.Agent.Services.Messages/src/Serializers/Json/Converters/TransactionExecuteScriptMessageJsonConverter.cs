/*
 * Deserializes ITransactionExecuteScriptMessage values into factory-created instances, after
 * construction has verified that TransactionExecuteScriptMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TransactionExecuteScriptMessageJsonConverter : MessageEntityJsonConverter<ITransactionExecuteScriptMessage, TransactionExecuteScriptMessage>
    {
        public TransactionExecuteScriptMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
