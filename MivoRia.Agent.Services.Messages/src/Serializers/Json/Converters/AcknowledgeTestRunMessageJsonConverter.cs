/*
 * Supplies the Newtonsoft JSON converter for IAcknowledgeTestRunMessage, paired with its
 * AcknowledgeTestRunMessage model; the generic base does the work and receives the injected object
 * factory.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class AcknowledgeTestRunMessageJsonConverter : MessageEntityJsonConverter<IAcknowledgeTestRunMessage, AcknowledgeTestRunMessage>
    {
        #region Public Constructor(s)

        public AcknowledgeTestRunMessageJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
