/*
 * String-keyed counterpart: Write fills a dictionary and DictionaryCapacity is exposed too.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
    public interface IJsonWriterDictionary
    {
        int DictionaryCapacity { get; }
        void Write(IDictionary<string, JsonObject> writer);
    }
}
