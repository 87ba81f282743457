using System.IO;
using System.Threading.Tasks;

namespace MivoRia.Common.Core.IO
{
    public static class StreamUtility
    {
        /// <param name="maxSize">The maximum number of bytes to read from the stream.</param>
        /// <param name="bufferSize">4096 (4 KiB) is a common buffer size.</param>
        /// <returns>If no data was read, the return value is an array of 0 bytes.</returns>
        public static byte[] ReadStreamData(Stream stream, int maxSize, int bufferSize = 4096)
        {
            byte[] data = null;
            byte[] buffer = new byte[bufferSize];
            int bytesRead;
            int bytesWrite;
            int bytesWriteRemaining = maxSize;

            // Be sure the Dispose() method is always called on the MemoryStream object.
            //
            MemoryStream memoryStream = new MemoryStream(maxSize);

            try
            {
                // Reads until maxSize bytes are kept or the source reports end of stream; a
                // maxSize of 0 skips reading and yields an empty array.
                while (0 < bytesWriteRemaining)
                {
                    bytesRead = stream.Read(buffer, 0, bufferSize);

                    if (0 < bytesRead)
                    {
                        // The last chunk is clipped so the result never exceeds maxSize. With
                        // maxSize 5000 and 4096-byte reads, the second read keeps only 904 bytes.
                        bytesWrite = bytesRead <= bytesWriteRemaining ? bytesRead : bytesWriteRemaining;
                        memoryStream.Write(buffer, 0, bytesWrite);
                        bytesWriteRemaining -= bytesWrite;
                    }
                    else
                    {
                        // A zero-byte read means end of stream, so a short stream returns fewer
                        // than maxSize bytes.
                        break;
                    }
                }

                data = memoryStream.ToArray();
            }
            finally
            {
                memoryStream?.Dispose();
            }

            return data;
        }

        /// <param name="maxSize">The maximum number of bytes to read from the stream.</param>
        /// <param name="bufferSize">4096 (4 KiB) is a common buffer size.</param>
        /// <returns>If no data was read, the return value is an array of 0 bytes.</returns>
        public static async Task<byte[]> ReadStreamDataAsync(Stream stream, int maxSize, int bufferSize = 4096)
        {
            byte[] buffer = new byte[bufferSize];
            int bytesWriteRemaining = maxSize;
            byte[] ret;

            using (MemoryStream memoryStream = new MemoryStream(maxSize))
            {
                while (0 < bytesWriteRemaining)
                {
                    // Reads past the limit are not pushed back, so up to bufferSize bytes beyond
                    // maxSize may be consumed from the source and dropped.
                    int bytesRead = await stream.ReadAsync(buffer, 0, bufferSize);

                    if (0 < bytesRead)
                    {
                        // Same clipping as the synchronous version: only the bytes still allowed
                        // under maxSize are written.
                        int bytesWrite = bytesRead <= bytesWriteRemaining ? bytesRead : bytesWriteRemaining;
                        await memoryStream.WriteAsync(buffer, 0, bytesWrite);
                        bytesWriteRemaining -= bytesWrite;
                    }
                    else
                    {
                        break;
                    }
                }

                ret = memoryStream.ToArray();
            }

            return ret;
        }
    }
}
