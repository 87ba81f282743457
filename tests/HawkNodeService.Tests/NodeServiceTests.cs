namespace HawkNodeService.Tests;

/// <summary>
/// The Hawk synthetic node service (099 on the 009 library and the 021 service host) in console mode
/// against the core-servers stand-in; one run per test, in sequence (the monitor-page test uses the shipped
/// port 50120).
/// </summary>
[Collection("node service")]
public class NodeServiceTests
{
    [Fact]
    public void Starts_FetchesConfiguration_RunsHttpPingAndPortTests_AndPostsTheirResults()
    {
        using var run = new NodeRun();
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sncfg.ashx")), run.Output);
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sn.ashx?a=q")), run.Output + run.RequestsLog);
        Assert.True(NodeRun.WaitFor(() => new[] { "test=101", "test=102", "test=103" }.All(run.StoredResults.Contains), 120),
            run.Output + run.RequestsLog + run.StoredResults);
        // the ping (102) is posted, but measured by the traceroute helper exe (PingUtility), not built here: its error is not asserted
        foreach (var line in run.StoredResults.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("test=102")))
            Assert.Matches(@"error=0 total-ms=\d+", line);
    }

    [Fact]
    public void MonitorPages_OnTheShippedPort_ShowTheSettingsAndTheNodeConfiguration()
    {
        using var run = new NodeRun(monitorPort: 50120);
        string page = "";
        Assert.True(NodeRun.WaitFor(() => (page = run.MonitorPage("configuration")).Contains("ScheduleServerUrl")), run.Output);
        Assert.Contains($"http://127.0.0.1:{run.StandInPort}/hawklogserver/sn.ashx", page);
        Assert.True(NodeRun.WaitFor(() => run.MonitorPage("synthetic-node-configuration").Contains("stand-in")), run.Output);
    }

    [Fact]
    public void ScheduleServerUnreachable_ServiceCarriesOn_AndFetchesItsConfigurationOnceTheServerIsUp()
    {
        using var run = new NodeRun(startStandIn: false);
        Assert.True(NodeRun.WaitFor(() => run.MonitorPage("configuration").Contains("ScheduleServerUrl")), run.Output);
        Assert.False(run.NodeExited, run.Output);

        run.StartStandIn();
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sncfg.ashx"), 180), run.Output + run.RequestsLog);
        Assert.False(run.NodeExited, run.Output);
    }
}
