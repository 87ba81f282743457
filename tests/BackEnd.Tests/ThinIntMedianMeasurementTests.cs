using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using Xunit;

namespace BackEnd.Tests;

public class ThinIntMedianMeasurementTests
{
    [Fact]
    public void The_median_counts_samples_added_after_an_earlier_median()
    {
        var measurement = new ThinIntMedianMeasurement();
        measurement.Aggregate(10L);
        measurement.Aggregate(20L);
        measurement.Aggregate(30L);
        measurement.UpdateMedian();
        measurement.Aggregate(1L);
        measurement.Aggregate(2L);
        measurement.UpdateMedian();

        // 1, 2, 10, 20, 30
        Assert.Equal(10d, measurement.MedianNullable);
    }
}
