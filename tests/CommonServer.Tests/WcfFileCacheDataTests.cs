using MivoRia.Common.FileSystem;
using Xunit;

namespace CommonServer.Tests;

public class WcfFileCacheDataTests
{
    [Fact]
    public void Read_of_an_empty_file_is_the_last_chunk()
    {
        string file = Path.Combine(Path.GetTempPath(), "fscache-" + Guid.NewGuid().ToString("N") + ".txt");
        // A zero-byte file, so there is nothing to read from the first request on.
        File.WriteAllBytes(file, []);
        try
        {
            var request = new ReadFileChunkRequest(file, 0, 1000, false);
            var cache = new WcfFileCacheData(DateTime.UtcNow, request);
            var response = new ReadFileChunkResponse();
            cache.Read(request, response);
            cache.Close();
            // The first read already reports the end, so a caller reading until IsLastChunk stops
            // after one call.
            Assert.True(response.IsLastChunk);
        }
        finally { File.Delete(file); }
    }
}
