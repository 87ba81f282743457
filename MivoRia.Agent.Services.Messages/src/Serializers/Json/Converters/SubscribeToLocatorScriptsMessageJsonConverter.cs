/*
 * JSON converter that binds ISubscribeToLocatorScriptsMessage to SubscribeToLocatorScriptsMessage,
 * with the generic base supplying all conversion logic once given the object factory.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters;

internal class SubscribeToLocatorScriptsMessageJsonConverter : MessageEntityJsonConverter<ISubscribeToLocatorScriptsMessage, SubscribeToLocatorScriptsMessage>
{
    public SubscribeToLocatorScriptsMessageJsonConverter(IObjectFactory factory) : base(factory)
    {
    }
}
