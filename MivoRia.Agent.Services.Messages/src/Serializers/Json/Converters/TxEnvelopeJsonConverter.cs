/*
 * Deserializes ITxEnvelope values into factory-created instances, with TxEnvelope checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces.TxEng;
using MivoRia.Agent.Services.Messages.Models.TxEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class TxEnvelopeJsonConverter : MessageEntityJsonConverter<ITxEnvelope, TxEnvelope>
    {
        public TxEnvelopeJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
