using Xunit;
using System.Text;
using MivoRia.Common.Data;

namespace CommonServer.Tests;

public class StringDataTests
{
    [Fact]
    public void Fixed_length_non_ascii_text_keeps_the_next_field_in_step()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream, Encoding.UTF8);
        // "ééé" is 6 bytes in UTF-8. The fixed length 4 keeps 4 bytes, which is "éé", as the read
        // below shows.
        new StringData(4, "ééé", true).WriteBinary(writer);
        writer.Write(42);

        stream.Position = 0;
        var reader = new BinaryReader(stream, Encoding.UTF8);
        var read = new StringData(4, true);
        read.ReadBinary(reader);

        Assert.Equal("éé", read.Value);
        // Reading 42 here shows the field took exactly its fixed width.
        Assert.Equal(42, reader.ReadInt32());
    }
}
