using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeStreamingTestResultsDataTests
{
    [Fact]
    public void A_copy_keeps_every_film_strip_image_past_255()
    {
        // the film strip holds up to 300 images
        var results = new SyntheticNodeStreamingTestResultsData();
        for (ushort i = 0; i < 256; i++)
            Assert.True(results.AddFilmStripImage(new SyntheticNodeSnapshotImageData { Index = i }));

        var copy = new SyntheticNodeStreamingTestResultsData(results);

        Assert.Equal(256, copy.ListFilmStripImages?.Count ?? 0);
    }
}
