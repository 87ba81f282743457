/*
 * Tests binary file helpers. A main file cut short inside its last record must be read from its
 * backup alone, with none of the main file's readable records mixed in. A byte list written with a
 * one-byte count must read back exactly.
 */
using MivoRia.Common.Core.IO;
using Xunit;

namespace CommonCore.Tests;

public class BinaryFileTests
{
    /// <summary>
    /// Builds one position record per batch id, with a file position of ten times the id, so every
    /// record differs.
    /// </summary>
    private static List<FilePositionRecord> Records(params long[] batchIds) =>
        batchIds.Select(id => new FilePositionRecord { BatchId = id, CountRecords = 1, FilePosition = id * 10 }).ToList();

    [Fact]
    public void A_main_file_cut_short_is_replaced_by_its_backup_without_mixing_records()
    {
        string path = Path.Combine(Path.GetTempPath(), "binaryfile-d-" + Guid.NewGuid().ToString("N") + ".dat");
        // The backup sits at the main path plus the backup extension and holds other batch ids, so
        // the result shows which file was read.
        BinaryFile.ReadWrite(false, 1, path + BaseFile.ExtensionBak, Records(7, 8), false, false, null, null);
        BinaryFile.ReadWrite(false, 1, path, Records(1, 2, 3), false, false, null, null);
        // Cut the main file inside its last record, so the read fails after two records.
        using (var stream = new FileStream(path, FileMode.Open))
            stream.SetLength(stream.Length - 5);

        var read = new List<FilePositionRecord>();
        // allowReadFromBackup lets the read turn to the backup file when reading the main file
        // fails.
        BinaryFile.ReadWrite(true, 1, path, read, false, false, null, null, allowReadFromBackup: true);

        // Only 7 and 8 come back, so records 1 and 2, read before the failure, were discarded.
        Assert.Equal(new long[] { 7, 8 }, read.Select(r => r.BatchId));
    }

    [Fact]
    public void A_byte_collection_written_with_a_one_byte_count_reads_back_as_the_same_bytes()
    {
        using var stream = new MemoryStream();
        new BinaryWriter(stream).WriteByteCollection1(new List<byte> { 1, 2, 3 });
        stream.Position = 0;

        Assert.Equal(new byte[] { 1, 2, 3 }, new BinaryReader(stream).ReadByteList1());
        // Position equal to length shows that the reader took the count byte and all three values,
        // no more and no fewer.
        Assert.Equal(stream.Length, stream.Position);
    }
}
