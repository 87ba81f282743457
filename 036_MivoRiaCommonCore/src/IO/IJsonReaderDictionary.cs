/*
 * Declares Read over a dictionary of JsonObject values keyed by string.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
    public interface IJsonReaderDictionary
    {
        void Read(IDictionary<string, JsonObject> reader);
    }
}
