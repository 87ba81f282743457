using MivoRia.Common.Core.IO;
using Xunit;

namespace CommonCore.Tests;

public class TextFileTests
{
    private static TextFile OpenLineMode(string text)
    {
        string path = Path.Combine(Path.GetTempPath(), "textfile-d-" + Guid.NewGuid().ToString("N") + ".csv");
        File.WriteAllText(path, text);
        // UseReadLine reads whole lines, and fields are then split from each line.
        var file = new TextFile(path) { UseReadLine = true };
        file.OpenRead();
        return file;
    }

    [Fact]
    public void Line_mode_reads_the_fields_after_an_empty_first_field()
    {
        using var file = OpenLineMode(",b,c\r\n");

        // ReadNextField takes the field index and the number of fields per record; index 0 after a
        // record's last field moves to the next line.
        Assert.Equal("", file.ReadNextField(0, 3));
        Assert.Equal("b", file.ReadNextField(1, 3));
        Assert.Equal("c", file.ReadNextField(2, 3));
    }

    [Fact]
    public void Line_mode_keeps_a_last_record_without_a_record_separator()
    {
        using var file = OpenLineMode("a,b\r\nc,d");

        Assert.Equal("a", file.ReadNextField(0, 2));
        Assert.Equal("b", file.ReadNextField(1, 2));
        Assert.Equal("c", file.ReadNextField(0, 2));
        Assert.Equal("d", file.ReadNextField(1, 2));
    }
}
