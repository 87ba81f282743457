/*
 * Deserializes IMultiTestType values into factory-created instances, with MultiTestType checked at
 * construction to implement that interface.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class MultiTestJsonConverter : MessageEntityJsonConverter<IMultiTestType, MultiTestType>
    {
        public MultiTestJsonConverter(IObjectFactory factory)
            : base(factory) { }
    }
}
