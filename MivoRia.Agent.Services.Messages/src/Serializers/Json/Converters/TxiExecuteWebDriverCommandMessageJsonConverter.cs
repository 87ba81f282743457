/*
 * Deserializes ITxiExecuteWebDriverCommandMessage values into factory-created instances, after
 * construction has verified that TxiExecuteWebDriverCommandMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TxiExecuteWebDriverCommandMessageJsonConverter : MessageEntityJsonConverter<ITxiExecuteWebDriverCommandMessage, TxiExecuteWebDriverCommandMessage>
    {
        public TxiExecuteWebDriverCommandMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
