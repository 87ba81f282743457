/*
 * Adds WriteNoEndOfRecord beside the inherited Write, on the same BinaryWriter.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IBinaryWriterNoEndOfRecord : IBinaryWriter
    {
        void WriteNoEndOfRecord(System.IO.BinaryWriter writer);
    }
}
