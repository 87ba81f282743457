/*
 * Deserializes ITxiExecuteTxScriptMessage values into factory-created instances, after
 * construction has verified that TxiExecuteTxScriptMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TxiExecuteTxScriptMessageJsonConverter : MessageEntityJsonConverter<ITxiExecuteTxScriptMessage, TxiExecuteTxScriptMessage>
    {
        public TxiExecuteTxScriptMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
