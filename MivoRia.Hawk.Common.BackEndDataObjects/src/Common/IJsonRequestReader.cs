/*
 * Contract for objects that fill themselves from a JsonObject request; the attribute suppresses
 * code-analysis naming rule CA1704 for this type.
 */
using MivoRia.Common.Core.IO;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public interface IJsonRequestReader
    {
        void ReadRequest(JsonObject reader);
    }
}
