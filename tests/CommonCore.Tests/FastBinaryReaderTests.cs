using System.Text;
using MivoRia.Common.Core.IO;
using Xunit;

namespace CommonCore.Tests;

public class FastBinaryReaderTests
{
    [Fact]
    public void Utf16_string_after_an_odd_number_of_bytes_reads_its_own_chars()
    {
        // The leading 0x2A byte puts the UTF-16 text at an odd offset; ReadString(10) is 5 chars
        // of 2 bytes each.
        byte[] bytes = new byte[] { 0x2A }.Concat(Encoding.Unicode.GetBytes("hello")).ToArray();
        using var reader = new FastBinaryReader(new MemoryStream(bytes), false, encoding: Encoding.Unicode);

        Assert.Equal(0x2A, reader.ReadByte());
        Assert.Equal("hello", reader.ReadString(10));
    }
}
