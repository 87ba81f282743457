using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.Messages.Models.CommEng;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    /// <summary>
    /// Binds the content-available message interface to its concrete model when reading JSON.
    /// </summary>
    internal class ContentAvailableMessageJsonConverter : MessageEntityJsonConverter<IContentAvailableMessage, ContentAvailableMessage>
    {
        #region Public Constructor(s)

        public ContentAvailableMessageJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
