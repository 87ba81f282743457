/*
 * Extends IJsonReader with a Read overload that passes an index by reference.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public interface IJsonReaderInherited : IJsonReader
    {
        void Read(JsonObject reader, ref Int32 index);
    }
}
