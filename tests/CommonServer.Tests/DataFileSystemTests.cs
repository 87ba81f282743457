/*
 * xUnit checks of JsonPath queries, LogicNode expressions, binary output from
 * ReflectionDataReader, a local CopyDirectory, and binary bulk files with their control files. The
 * record and bulk-file classes near the end exist to feed these checks. The bulk-file checks write
 * records, close to get a control file, deserialize it with DbBulk, and read the named data file
 * back through a fresh ReadingBulkFile. Every check that touches disk works under a new GUID-named
 * directory or file in the temp path.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Data;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using Xunit;

namespace CommonServer.Tests;

public class DataTests
{
    [Fact]
    public void JsonPath_selects_values_and_filters_with_a_logic_node()
    {
        var json = new JsonObject();
        json.Parse("{\"store\":{\"items\":[{\"name\":\"pen\",\"price\":2},{\"name\":\"book\",\"price\":12},{\"name\":\"lamp\",\"price\":30}]}}");

        // Index 1 is the second item, so the name is "book".
        Assert.Equal("book", new JsonPath("$.store.items[1].name").ReadSingle(json).StringObject);
        // The filter drops pen (price 2) and keeps book (12) and lamp (30), in array order.
        var expensive = new JsonPath("$.store.items[?(@.price > 10)].name").Read(json);
        Assert.Equal(new[] { "book", "lamp" }, expensive.Select(j => j.StringObject));
    }

    [Fact]
    public void JsonPath_slice_without_an_end_selects_the_tail()
    {
        var json = new JsonObject();
        json.Parse("{\"items\":[\"a\",\"b\",\"c\"]}");

        // With no end given, the slice runs to the array's length, so from index 1 it selects
        // indexes 1 and 2.
        var tail = new JsonPath("$.items[1:]").Read(json);

        Assert.Equal(new[] { "b", "c" }, tail.Select(j => j.StringObject));
    }

    [Fact]
    public void JsonPath_ReadSingle_below_an_array_wildcard_returns_the_first_deep_match()
    {
        var json = new JsonObject();
        json.Parse("{\"groups\":[{\"x\":{\"name\":\"first\"}},{\"x\":{\"name\":\"second\"}}]}");

        // The wildcard visits each group and ".." searches below it at any depth. ReadSingle gives
        // the first match, which is the first group's name.
        Assert.Equal("first", new JsonPath("$.groups[*]..name").ReadSingle(json).StringObject);
    }

    [Fact]
    public void Binary_output_writes_a_null_string_property_as_an_empty_string()
    {
        string input = Path.Combine(Path.GetTempPath(), "nullname-" + Guid.NewGuid().ToString("N"));
        File.WriteAllBytes(input, new byte[] { 1 });
        // The input file holds one byte, and NamedRecord.Read consumes exactly one byte, so it
        // yields one record whose Name is null.
        var reader = new ReflectionDataReader(typeof(NamedRecord).FullName, null, typeof(NamedRecord).Assembly, null, 1)
            { IsBinary = true, OutputFormat = BaseDataFormatter.OutputFormat.Binary };
        // Only Name is written to the output, so the output bytes come from that one null string
        // alone.
        reader.AddSelectedProperty("Name");

        reader.ReadFile(input);

        Assert.Equal(new byte[] { 0, 0, 0, 0, 10 }, File.ReadAllBytes(input + ".out"));
    }

    [Fact]
    public void LogicNode_evaluates_expressions()
    {
        // The parenthesised comparisons combine with && to true. In the next line, 5 < 3 and 2 > 4
        // are both false, so || gives false.
        Assert.True(LogicNode.Parse("3 > 2").IsTrue());
        Assert.True(LogicNode.Parse("(3 > 2) && (1 == 1)").IsTrue());
        Assert.False(LogicNode.Parse("5 < 3 || 2 > 4").IsTrue());
    }
}

public class FileSystemTests
{
    [Fact]
    public void CopyDirectory_copies_a_local_tree()
    {
        string root = Path.Combine(Path.GetTempPath(), "fscopy-" + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(root, "src"), target = Path.Combine(root, "dst");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");

        // A "*" pattern still copies sub/b.txt, so the copy goes down into subdirectories. Local
        // paths under localhost let the target be checked straight from disk.
        var parameters = new DirectoryCopyParameters
        {
            MachineName = "localhost",
            ConnectionState = FileSystemConnectionState.NetBios,
            DirectoryPathLocal = source,
            DirectoryPathRemote = target,
            FileSearchPatterns = new[] { "*" },
        };
        var response = FileSystemUtility.CopyDirectory(parameters, null);

        Assert.NotNull(response);
        Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
        Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
    }
}

/// <summary>A one-byte record whose Name is never set.</summary>
public class NamedRecord : IBinaryReaderWriter
{
    /// <summary>
    /// Never assigned, so binary output always sees null here.
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Write and Read each move exactly one byte, which keeps them in step with the one-byte input
    /// file.
    /// </summary>
    public void Write(BinaryWriter writer) => writer.Write((byte)1);
    public void Read(BinaryReader reader) => reader.ReadByte();
}

/// <summary>A bulk record: id and value.</summary>
public class ReadingRecord : BaseVersionedData
{
    public int Id { get; set; }
    public double Value { get; set; }
    /// <summary>
    /// Base fields come first, then Id, then Value. Read must consume them in the same order or the
    /// fields shift.
    /// </summary>
    public override void Write(BinaryWriter writer) { base.Write(writer); writer.Write(Id); writer.Write(Value); }
    public override void Read(BinaryReader reader) { base.Read(reader); Id = reader.ReadInt32(); Value = reader.ReadDouble(); }
}

/// <summary>
/// Supplies only the table name, an insert operation and the output directory. Prepare adds nothing
/// to the DbBulk.
/// </summary>
public class ReadingBulkFile : BinaryDbBulkFile<ReadingRecord>
{
    private readonly string _dir;
    public ReadingBulkFile(string dir) { _dir = dir; }
    public override string TableName => "Readings";
    public override DbBulk.OperationType Operation => DbBulk.OperationType.Insert;
    protected override string DirectoryOutput => _dir;
    protected override void Prepare(DbBulk dbBulk) { }
}

public class DbBulkFileTests
{
    [Fact]
    public void BinaryDbBulkFile_writes_records_and_a_control_file_and_reads_them_back()
    {
        string dir = NewDirectory();
        var file = new ReadingBulkFile(dir);
        Assert.True(file.OpenWrite(DateTime.UtcNow));
        for (int i = 1; i <= 3; i++) file.WriteData(new ReadingRecord { Id = i, Value = i * 1.5 });
        file.IsOK = true;
        // On success the out parameter holds the control file's path. Its DataFile entry is the
        // name this object wrote to.
        Assert.True(file.Close(true, out string controlFile));
        Assert.True(File.Exists(controlFile));

        var bulk = DbBulk.Deserialize(controlFile);
        Assert.Equal("Readings", bulk.Table);
        Assert.Equal(file.Name, bulk.DataFile);

        // The data file named by the control file reads back through the same bulk-file class.
        Assert.Equal(new[] { 1.5, 3.0, 4.5 }, ReadBack(dir, bulk.DataFile).Select(r => r.Value));
    }

    [Fact]
    public void Opening_again_after_a_close_keeps_the_finalized_data_file()
    {
        string dir = NewDirectory();
        var file = new ReadingBulkFile(dir);
        Assert.True(file.OpenWrite(true));
        for (int i = 1; i <= 3; i++) file.WriteData(new ReadingRecord { Id = i, Value = i });
        file.IsOK = true;
        Assert.True(file.Close(true, out string controlFile));

        // Reopening the same object and closing it again must not overwrite the data file named by
        // the first control file. That file still reads back as ids 1 to 3, without 4.
        Assert.True(file.OpenWrite(true));
        file.WriteData(new ReadingRecord { Id = 4, Value = 4 });
        file.IsOK = true;
        Assert.True(file.Close(true, out _));

        Assert.Equal(new[] { 1, 2, 3 }, ReadBack(dir, DbBulk.Deserialize(controlFile).DataFile).Select(r => r.Id));
    }

    private static string NewDirectory()
    {
        string dir = Path.Combine(Path.GetTempPath(), "dbbulk-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static List<ReadingRecord> ReadBack(string dir, string dataFile)
    {
        // A separate instance is pointed at the existing data file by Name and opened for reading
        // only.
        var reader = new ReadingBulkFile(dir) { Name = dataFile };
        reader.OpenRead();
        var records = new List<ReadingRecord>();
        // A new record is made for each read so every list entry is its own object. The loop ends
        // when ReadData returns false.
        for (var record = new ReadingRecord(); reader.ReadData(record); record = new ReadingRecord()) records.Add(record);
        reader.Close(true);
        return records;
    }
}
