using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseTestResultsDataTests
{
    [Fact]
    public void A_match_item_without_a_record_reads_back_from_binary()
    {
        var read = BinaryFileUtility.ConvertFromByteArray<GlimpseTestResultsData>(
            BinaryFileUtility.ConvertToByteArray(new GlimpseTestResultsData(GlimpseRecordType.Match), 64));

        Assert.Equal(GlimpseRecordType.Match, read.RecordTypeValue);
    }

    [Fact]
    public void An_instance_reused_for_binary_reads_keeps_only_the_record_it_read_last()
    {
        var reused = new GlimpseTestResultsData();
        reused.Read(new BinaryReader(new MemoryStream(BinaryFileUtility.ConvertToByteArray(new GlimpseTestResultsData(7, new GlimpseDetailsRecord()), 64))));
        reused.Read(new BinaryReader(new MemoryStream(BinaryFileUtility.ConvertToByteArray(new GlimpseTestResultsData(7, new GlimpseMatchRecord()), 64))));

        Assert.Null(reused.DetailsRecord);
        Assert.NotNull(reused.MatchRecord);
    }
}
