/*
 * Lets an object write itself out through a BinaryWriter.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IBinaryWriter
    {
        void Write(System.IO.BinaryWriter writer);
    }
}
