/*
 * Write fills a byte-keyed JsonObject dictionary; DictionaryCapacity is exposed alongside it.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
    public interface IJsonWriterByteDictionary
    {
        int DictionaryCapacity { get; }
        void Write(IDictionary<byte, JsonObject> writer);
    }
}
