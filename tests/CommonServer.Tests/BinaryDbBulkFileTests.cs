using MivoRia.Common.Data;
using Xunit;

namespace CommonServer.Tests;

public class BinaryDbBulkFileTests
{
    [Fact]
    public void Opening_again_after_a_close_keeps_the_finalized_data_file()
    {
        string dir = Path.Combine(Path.GetTempPath(), "dbbulk-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var file = new ReadingBulkFile(dir);
        Assert.True(file.OpenWrite(true));
        for (int i = 1; i <= 3; i++) file.WriteData(new ReadingRecord { Id = i, Value = i });
        file.IsOK = true;
        Assert.True(file.Close(true, out string controlFile));

        Assert.True(file.OpenWrite(true));
        file.WriteData(new ReadingRecord { Id = 4, Value = 4 });
        file.IsOK = true;
        Assert.True(file.Close(true, out _));

        var reader = new ReadingBulkFile(dir) { Name = DbBulk.Deserialize(controlFile).DataFile };
        reader.OpenRead();
        var ids = new List<int>();
        for (var record = new ReadingRecord(); reader.ReadData(record); record = new ReadingRecord()) ids.Add(record.Id);
        reader.Close(true);
        Assert.Equal(new[] { 1, 2, 3 }, ids);
    }
}
