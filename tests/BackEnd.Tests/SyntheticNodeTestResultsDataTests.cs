using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeTestResultsDataTests
{
    [Fact]
    public void A_copy_keeps_all_film_strip_images_past_255()
    {
        var results = new SyntheticNodeTestResultsData();
        for (int i = 0; i < 256; i++)
            Assert.True(results.AddFilmStripImage(new SyntheticNodeSnapshotImageData()));

        var copy = new SyntheticNodeTestResultsData(results);

        Assert.Equal(256, copy.ListFilmStripImages?.Count ?? 0);
    }
}
