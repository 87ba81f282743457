/*
 * Deserializes IWebHookPublishSettings values into factory-created instances, with
 * WebHookPublishSettings checked at construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class WebHookPublishSettingsConverter : MessageEntityJsonConverter<IWebHookPublishSettings, WebHookPublishSettings>
    {
        public WebHookPublishSettingsConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
