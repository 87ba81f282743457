using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using Xunit;

namespace CommonCore.Tests;

public class CommonCoreFMendTests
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
        var task = Task.Run(() => MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, "cache 5 > 3 <b>items</b>", false, null));

        Assert.True(task.Wait(TimeSpan.FromSeconds(10)));
        Assert.Contains("items", task.Result);
    }
}
