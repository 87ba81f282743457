using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using Xunit;

namespace BackEnd.Tests;

public class FixedSizeQueueTests
{
    [Fact]
    public void A_copied_run_keeps_its_attempts_and_adds_new_ones()
    {
        var start = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        var run = new SyntheticNodeFeoJobData(7, false, start) { MostRecentAttemptUtc = start };

        var copy = (SyntheticNodeFeoJobData)run.Clone();
        copy.MostRecentAttemptUtc = start.AddMinutes(1);

        // the copy's queue still holds up to 5 attempts: the copied one and the new one
        Assert.Equal(2, copy.MostRecentAttemptDates.Count);
    }
}
