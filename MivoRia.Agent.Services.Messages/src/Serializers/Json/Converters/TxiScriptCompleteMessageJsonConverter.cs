/*
 * Deserializes ITxiScriptCompleteMessage values into factory-created instances, after construction
 * has verified that TxiScriptCompleteMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TxiScriptCompleteMessageJsonConverter : MessageEntityJsonConverter<ITxiScriptCompleteMessage, TxiScriptCompleteMessage>
    {
        public TxiScriptCompleteMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
