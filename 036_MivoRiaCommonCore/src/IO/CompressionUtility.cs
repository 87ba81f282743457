using System.IO;
using System.IO.Compression;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// GZip compression of byte arrays and files.
    /// </summary>
    public static class CompressionUtility
    {
        public const string GZipExtension = ".gz";

        public static byte[] Compress(byte[] data)
        {
            if (null == data)
            {
                return null;
            }
            using var output = new MemoryStream();
            // leaveOpen is true so output survives disposal of the GZipStream. The GZip footer is
            // written only when that stream is disposed, so ToArray must run after this block
            // closes.
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
            {
                gzip.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            if (null == data)
            {
                return null;
            }
            using var input = new MemoryStream(data);
            // Data that is not GZip throws InvalidDataException here; only a null array gives
            // null.
            using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var output = new MemoryStream();
            gzip.CopyTo(output);
            return output.ToArray();
        }

        /// <summary>
        /// Writes the GZip form of sourceFileName to sourceFileName + ".gz" (the source stays).
        /// </summary>
        public static string CompressFile(string sourceFileName)
        {
            string destination = sourceFileName + GZipExtension;
            CompressFile(sourceFileName, destination, null);
            return destination;
        }

        public static void CompressFile(string sourceFileName, string destinationFileName, ILogger logger)
        {
            using (var input = File.OpenRead(sourceFileName))
            using (var output = File.Create(destinationFileName))
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                // The GZipStream is disposed first, as the innermost using, so its final block
                // reaches the file before the file is closed.
                input.CopyTo(gzip);
            }
            logger?.Debug("CompressionUtility.CompressFile: {0} -> {1}", sourceFileName, destinationFileName);
        }

        public static void DecompressFile(string sourceFileName, string destinationFileName)
        {
            using var input = File.OpenRead(sourceFileName);
            using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var output = File.Create(destinationFileName);
            gzip.CopyTo(output);
        }
    }
}
