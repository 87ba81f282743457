/*
 * Deserializes IUpdatePoliciesMessage values into factory-created instances, with
 * UpdatePoliciesMessage checked at construction to implement that interface.
 */
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Messages.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class UpdatePoliciesJsonConverter : MessageEntityJsonConverter<IUpdatePoliciesMessage, UpdatePoliciesMessage>
    {
        public UpdatePoliciesJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
