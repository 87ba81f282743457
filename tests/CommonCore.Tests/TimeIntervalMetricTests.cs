using MivoRia.Common.Core.Threading;
using Xunit;

namespace CommonCore.Tests;

public class TimeIntervalMetricTests
{
    [Fact]
    public void Copy_adds_to_the_current_buckets_instead_of_opening_new_ones()
    {
        var utc = new DateTime(2024, 3, 15, 10, 20, 0, DateTimeKind.Utc);
        var list = new TimeIntervalMetricContainerList(1);
        list.AddMetric(utc, 7, true);

        // The copy must keep the current month, day and hour buckets, so a value five minutes
        // later lands in the same one of each.
        var copy = new TimeIntervalMetricContainerList(list);
        copy.AddMetric(utc.AddMinutes(5), 7, true);

        Assert.Equal(1, copy.CountMetricCollectionsByMonth);
        Assert.Equal(1, copy.CountMetricCollectionsByDay);
        Assert.Equal(1, copy.CountMetricCollectionsByHour);
    }
}
