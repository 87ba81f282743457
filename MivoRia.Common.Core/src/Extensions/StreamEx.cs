/*
 * Reads from a Stream until countBytes bytes fill buffer from index or Read returns 0 at end of
 * stream; the result is the bytes read, possibly fewer.
 */
using System.IO;

namespace MivoRia.Common.Core.Extensions
{
    public static class StreamEx
    {
        public static int ReadCompat(this Stream reader, byte[] buffer, int index, int countBytes)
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
