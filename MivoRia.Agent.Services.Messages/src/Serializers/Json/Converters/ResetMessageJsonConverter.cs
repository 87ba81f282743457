/*
 * Deserializes IResetMessage values into factory-created instances, with ResetMessage checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class ResetMessageJsonConverter : MessageEntityJsonConverter<IResetMessage, ResetMessage>
    {
        public ResetMessageJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
