using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using Xunit;

namespace BackEnd.Tests;

public class HistogramDataTests
{
    [Fact]
    public void Merge_adds_the_counts_of_a_histogram_with_the_same_layout()
    {
        var histogram = new HistogramData(10, false, 100, 1000);
        var other = new HistogramData(10, false, 100, 1000);
        histogram.AddOptimized(150);
        other.AddOptimized(250);
        other.AddOptimized(350);

        Assert.True(histogram.Merge(other));
        Assert.Equal(3, histogram.Counter);
    }
}
