using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseTestResultsDataTests
{
    static MemoryStream Written(GlimpseTestResultsData data)
    {
        var ms = new MemoryStream();
        data.Write(new BinaryWriter(ms));
        ms.Position = 0;
        return ms;
    }

    [Fact]
    public void A_match_item_without_a_record_reads_back_from_binary()
    {
        var read = new GlimpseTestResultsData();
        read.Read(new BinaryReader(Written(new GlimpseTestResultsData(GlimpseRecordType.Match))));

        Assert.Equal(GlimpseRecordType.Match, read.RecordTypeValue);
    }

    [Fact]
    public void An_instance_reused_for_binary_reads_keeps_only_the_record_it_read_last()
    {
        var reused = new GlimpseTestResultsData();
        reused.Read(new BinaryReader(Written(new GlimpseTestResultsData(7, new GlimpseDetailsRecord()))));
        reused.Read(new BinaryReader(Written(new GlimpseTestResultsData(7, new GlimpseMatchRecord()))));

        Assert.Null(reused.DetailsRecord);
        Assert.NotNull(reused.MatchRecord);
    }
}
