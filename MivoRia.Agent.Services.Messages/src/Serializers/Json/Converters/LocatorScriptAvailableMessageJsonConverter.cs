/*
 * JSON converter that binds ILocatorScriptAvailableMessage to its concrete model, with all of its
 * behaviour coming from the generic base.
 */
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters;

internal class LocatorScriptAvailableMessageJsonConverter : MessageEntityJsonConverter<ILocatorScriptAvailableMessage, LocatorScriptAvailableMessage>
{
    /// <summary>
    /// The object factory is passed straight to the base.
    /// </summary>
    public LocatorScriptAvailableMessageJsonConverter(IObjectFactory factory) : base(factory)
    {
    }
}
