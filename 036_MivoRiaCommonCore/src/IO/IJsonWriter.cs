/*
 * Declares Write, which hands back a JsonObject through an out parameter.
 */
namespace MivoRia.Common.Core.IO
{
    public interface IJsonWriter
    {
        void Write(out JsonObject writer);
    }
}
