using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    /// <summary>
    /// Binds the custom data element interface to its concrete model when reading JSON.
    /// </summary>
    internal class CustomDataElementJsonConverter : MessageEntityJsonConverter<ICustomDataElement, CustomDataElement>
    {
        #region Public Constructor(s)

        public CustomDataElementJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
