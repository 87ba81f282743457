using System.Text;
using NativeMessageHost;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tools.Tests;

public class NativeMessageHostTests
{
    private static JObject Exchange(string directory, string request)
    {
        // A request frame is a 4-byte length in the machine's byte order (BitConverter), followed
        // by the UTF-8 JSON body.
        var body = Encoding.UTF8.GetBytes(request);
        var input = new MemoryStream();
        input.Write(BitConverter.GetBytes(body.Length));
        input.Write(body);
        input.Position = 0;
        var output = new MemoryStream();
        var listener = new MessageListener(directory, input, output);
        listener.HandleChromeRequestMessage(listener.Read());
        var bytes = output.ToArray();
        // The reply uses the same framing: its prefix must equal the number of bytes after it.
        Assert.Equal(bytes.Length - 4, BitConverter.ToInt32(bytes, 0));
        return JObject.Parse(Encoding.UTF8.GetString(bytes, 4, bytes.Length - 4));
    }

    [Fact]
    public void CachedFileComesBackBase64Encoded()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        // The cache file is named filename_divisionid, e.g. upload.txt_7 for filename upload.txt
        // and divisionid 7.
        File.WriteAllBytes(Path.Combine(directory, "upload.txt_7"), Encoding.ASCII.GetBytes("hello"));
        var reply = Exchange(directory, "{\"filename\":\"upload.txt\",\"divisionid\":7}");
        Assert.Equal("upload.txt", (string)reply["filename"]);
        // The Base64 of the five bytes "hello".
        Assert.Equal("aGVsbG8=", (string)reply["data"]);
    }

    [Fact]
    public void MissingFileAnswersWithEmptyData()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        var reply = Exchange(directory, "{\"filename\":\"absent.txt\",\"divisionid\":7}");
        // A missing file gives an empty data string, not an error reply.
        Assert.Equal("", (string)reply["data"]);
    }
}
