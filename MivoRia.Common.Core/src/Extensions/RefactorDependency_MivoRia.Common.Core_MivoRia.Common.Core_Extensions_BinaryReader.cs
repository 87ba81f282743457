/*
 * Calls Read until countBytes bytes fill buffer from index or Read returns 0 at end of stream,
 * returning the bytes actually read, which can be fewer.
 */
using System.IO;

namespace MivoRia.Common.Core.Extensions
{
    public static class BinaryReaderEx
    {
        public static int ReadCompat(this BinaryReader reader, byte[] buffer, int index, int countBytes)
        {
            int amountRead = 0;
            do
            {
                var read = reader.Read(buffer, amountRead + index, countBytes - amountRead);
                if (0 == read)
                    break;
                amountRead += read;
            } while (amountRead < countBytes);

            return amountRead;
        }
    }
}
