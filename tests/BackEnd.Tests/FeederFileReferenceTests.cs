/*
 * Checks that a file reference built with an id, division and names but no file data survives a
 * write to positional JSON, a print to text, a parse and a read.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederFileReferenceTests
{
    [Fact]
    public void Deleted_reference_without_file_data_round_trips_through_positional_json()
    {
        // a delta feed sends a deleted reference as an id-only record: inactive, no file data
        var deleted = new FeederFileReference(12) { DivisionId = 3, ReferenceName = "logo", FileName = "logo.png" };

        deleted.Write(out JsonObject json);
        var text = new JsonObject();
        // Parsing the printed text, rather than reading the written object directly, also covers
        // the textual form.
        text.Parse(json.ToString());
        var read = new FeederFileReference();
        read.Read(text);

        Assert.Equal(12, read.Id);
        Assert.Equal("logo.png", read.FileName);
        // The id and file name carry over, while the active flag and file data are expected to be
        // absent after the round trip.
        Assert.False(read.IsActive);
        Assert.Null(read.FileData);
    }
}
