using Services.Tests;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// TestEng (on the MivoRia.Agent.Services.MicroserviceProcess host, wired by TestEng.config.json:
/// MivoRia.Agent.Services.TestEng.Library model and workflows, MivoRia.Agent.Services.ResultsProcessing.Library results
/// processing, MivoRia.Agent.Services.TestEng.Legacy legacy components) run as a user runs it; the test plays CommEng
/// (TestEngRun).
/// </summary>
public sealed class TestEngTests
{
    private static string EngTool(string dir, params string[] args)
    {
        using var p = new ServiceProcess(Path.Combine(ServiceProcess.BinDir("EngTool"), "EngTool.dll"),
            new Dictionary<string, string> { ["SocketTransport_EndpointPathPrefix"] = dir + "/", ["EngTool_ResponseMessageWaitTimeout"] = "3000" }, args);
        Assert.True(p.WaitForExit(TimeSpan.FromSeconds(60)));
        return p.Output;
    }

    [Fact]
    public void Starts_SubscribesToTestsWithItsCapacity_AndStopsOnStopMessage()
    {
        using var run = new TestEngRun();
        run.StartTestEng(); // waits for CommEng:SubscribeToTestsMessage
        Assert.Contains(run.Received(), m => m.Contains("\"MonitorSetsSubscription\":{\"1\":4}")); // 2 cores x 2 jobs per core
        Assert.True(File.Exists(Path.Combine(run.Dir, "TestEng.Control.sock")));

        Assert.Contains("TestEng:StopMessage posted to TestEng.Control", EngTool(run.Dir, "TestEng", "stop"));
        Assert.True(run.TestEng.WaitForExit(TimeSpan.FromSeconds(30)), "TestEng still running: " + run.TestEng.Output);
    }
}
