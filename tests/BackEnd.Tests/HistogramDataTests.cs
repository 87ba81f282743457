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

    [Fact]
    public void A_value_at_the_data_max_lands_in_the_last_bucket_when_the_step_is_rounded()
    {
        // 100 over 3 intervals gives the rounded step 33.333, so 100 / 33.333 is just above 3.
        var histogram = new HistogramData(3, false, 0, 100);
        histogram.AddOptimized(100);

        Assert.Equal(1, histogram.Counter);
        Assert.Equal(1, histogram.ListIntervalCount[2]);
    }
}
