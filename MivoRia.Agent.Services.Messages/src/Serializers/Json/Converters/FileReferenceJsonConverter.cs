/*
 * Supplies the JSON converter for IFileReference, paired with its FileReference model; the generic
 * base does the work and receives the injected object factory.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Models;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class FileReferenceJsonConverter : MessageEntityJsonConverter<IFileReference, FileReference>
    {
        #region Public Constructor(s)

        public FileReferenceJsonConverter(IObjectFactory factory) : base(factory) { }

        #endregion
    }
}
