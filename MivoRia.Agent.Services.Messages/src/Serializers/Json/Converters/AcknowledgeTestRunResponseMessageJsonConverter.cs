/*
 * Supplies the JSON converter for IAcknowledgeTestRunResponseMessage, paired with its
 * AcknowledgeTestRunResponseMessage model; all behaviour comes from the generic base, which
 * receives the injected object factory.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class AcknowledgeTestRunResponseMessageJsonConverter : MessageEntityJsonConverter<IAcknowledgeTestRunResponseMessage, AcknowledgeTestRunResponseMessage>
    {
        #region Public Constructor(s)

        public AcknowledgeTestRunResponseMessageJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
