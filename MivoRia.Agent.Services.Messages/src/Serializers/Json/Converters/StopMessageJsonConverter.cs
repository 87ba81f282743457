/*
 * Deserializes IStopMessage values into factory-created instances, with StopMessage checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class StopMessageJsonConverter : MessageEntityJsonConverter<IStopMessage, StopMessage>
    {
        public StopMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
