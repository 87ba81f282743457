using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using Xunit;

namespace CommonCore.Tests;

public class LogMonitorJsonTests
{
    [Fact]
    public void JsonObject_reads_back_its_own_escaped_surrogate_pair()
    {
        string text = "smile \U0001F600";
        string json = new JsonObject(new Dictionary<string, JsonObject> { { "s", new JsonObject(text) } }).ToString();

        Assert.Equal(text, JsonObject.ParseJson(json)["s"].StringObject);
    }

    [Fact]
    public void MonitorResultsTitle_with_a_gt_before_a_tag_finishes()
    {
        // Runs on a task with a timeout, so a loop that never ends on the '>' fails the test
        // instead of hanging it.
        var task = Task.Run(() => MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, "cache 5 > 3 <b>items</b>", false, null));

        Assert.True(task.Wait(TimeSpan.FromSeconds(10)));
        Assert.Contains("items", task.Result);
    }

    [Fact]
    public void LogFile_stamp_for_a_15_second_interval_is_the_current_quarter_minute()
    {
        var utcNow = new DateTime(2024, 1, 1, 10, 37, 25, DateTimeKind.Utc);

        Assert.Equal(new DateTime(2024, 1, 1, 10, 37, 15), LogFile.GetLogStampCurrent(utcNow, LogFile.LogInterval.Seconds15));
    }
}
