/*
 * Declares Read, which takes a JsonObject as the source to read from.
 */
namespace MivoRia.Common.Core.IO
{
    public interface IJsonReader
    {
        void Read(JsonObject reader);
    }
}
