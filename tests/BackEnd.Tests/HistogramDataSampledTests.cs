using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using Xunit;

namespace BackEnd.Tests;

public class HistogramDataSampledTests
{
    [Fact]
    public void A_weighted_sample_counts_its_weight_in_the_total_and_average()
    {
        var histogram = new HistogramDataSampled(10, false, 100, 1000);
        histogram.AddOptimized(100, 3);
        histogram.AddOptimized(400, 1);

        // (3 * 100 + 400) / 4
        Assert.Equal(700d, histogram.Total);
        Assert.Equal(175d, histogram.Average);
    }

    [Fact]
    public void A_range_wider_than_the_bucket_limit_still_counts_a_value()
    {
        // Size 1 over 0..5000 needs 5000 buckets, more than the 1000 kept.
        var histogram = new HistogramDataSampled(0, false, 1, 5000);
        histogram.AddOptimized(3000);

        Assert.Equal(1, histogram.Counter);
    }
}
