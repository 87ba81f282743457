/*
 * Deserializes ILabel values into factory-created instances, with Label checked at construction to
 * implement ILabel.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class LabelConverter : MessageEntityJsonConverter<ILabel, Label>
    {
        public LabelConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
