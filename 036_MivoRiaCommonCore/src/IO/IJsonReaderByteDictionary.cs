/*
 * Read counterpart that takes JsonObject values keyed by byte instead of string.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
    public interface IJsonReaderByteDictionary
    {
        void Read(IDictionary<byte, JsonObject> reader);
    }
}
