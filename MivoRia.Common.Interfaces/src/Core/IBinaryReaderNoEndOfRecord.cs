/*
 * Adds a second entry point, ReadNoEndOfRecord, beside the inherited Read.
 */
using System.IO;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IBinaryReaderNoEndOfRecord : IBinaryReader
    {
        void ReadNoEndOfRecord(BinaryReader reader);
    }
}
