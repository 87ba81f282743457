/*
 * Supplies the JSON converter for IAlertGroupItem, paired with its AlertGroupItem model; the
 * generic base does the work and receives the injected object factory.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class AlertGroupItemJsonConverter : MessageEntityJsonConverter<IAlertGroupItem, AlertGroupItem>
    {
        #region Public Constructor(s)

        public AlertGroupItemJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
