using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using Xunit;

namespace BackEnd.Tests;

public class TestQueueRecencyBalanceDataTests
{
    [Fact]
    public void Runs_from_the_same_minute_an_hour_ago_are_not_counted()
    {
        var data = new TestQueueRecencyBalanceData("m1", new DateTime(2024, 1, 1, 10, 5, 0, DateTimeKind.Utc), 3);

        // 11:05 reuses the 10:05 slot; the 3 older runs have left the one-hour window
        data.Increment(new DateTime(2024, 1, 1, 11, 5, 0, DateTimeKind.Utc), 2);

        Assert.Equal(2u, data.TotalRecentTestRuns);
    }
}
