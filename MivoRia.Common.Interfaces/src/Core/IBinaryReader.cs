/*
 * Lets an object fill itself from a BinaryReader.
 */
using System.IO;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IBinaryReader
    {
        void Read(BinaryReader reader);
    }
}
