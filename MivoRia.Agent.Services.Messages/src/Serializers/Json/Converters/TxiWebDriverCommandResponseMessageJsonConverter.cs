/*
 * Deserializes ITxiWebDriverCommandResponseMessage values into factory-created instances, after
 * construction has verified that TxiWebDriverCommandResponseMessage implements that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TxiWebDriverCommandResponseMessageJsonConverter : MessageEntityJsonConverter<ITxiWebDriverCommandResponseMessage, TxiWebDriverCommandResponseMessage>
    {
        public TxiWebDriverCommandResponseMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
