/*
 * Deserializes ITransactionResultAvailableMessage values into factory-created instances, after
 * construction has verified that TransactionResultAvailableMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TransactionResultAvailableMessageJsonConverter : MessageEntityJsonConverter<ITransactionResultAvailableMessage, TransactionResultAvailableMessage>
    {
        public TransactionResultAvailableMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
