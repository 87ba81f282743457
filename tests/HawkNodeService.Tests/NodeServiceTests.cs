namespace HawkNodeService.Tests;

/// <summary>
/// The Hawk synthetic node service (HawkSyntheticNodeService on MivoRia.Hawk.Synthetic.Library and the
/// MivoRia.Common.Server service host) in console mode against the core-servers stand-in; one run per test, in sequence
/// (the monitor-page test uses the shipped port 50120).
/// </summary>
[Collection("node service")]
public class NodeServiceTests
{
    [Fact]
    public void Starts_FetchesConfiguration_RunsHttpPingAndPortTests_AndPostsTheirResults()
    {
        NodeRun.InstallTraceRouteUdp();
        using var run = new NodeRun();
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sncfg.ashx")), run.Output);
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sn.ashx?a=q")), run.Output + run.RequestsLog);
        Assert.True(NodeRun.WaitFor(() => new[] { "test=101", "test=102", "test=103" }.All(run.StoredResults.Contains), 120),
            run.Output + run.RequestsLog + run.StoredResults);
        var lines = run.StoredResults.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in lines)
            Assert.Matches(@"error=0 total-ms=\d+", line);
        // the measured values: the page's status, bytes and content type; the port's host and times
        Assert.Contains(" 200 ", lines.First(l => l.StartsWith("test=101")));
        Assert.Contains("text/html", lines.First(l => l.StartsWith("test=101")));
        Assert.Matches($@"Span \(msec\) 127\.0\.0\.1:{run.TcpPeerPort} \d+", lines.First(l => l.StartsWith("test=103")));
    }

    [Fact]
    public void WithCommEngAsGateway_WaitsForItsStatus_AndSendsTheCoreServerTrafficThroughIt()
    {
        using var run = new NodeRun(viaCommEng: true);
        Assert.True(NodeRun.WaitFor(() => run.NodeLog.Contains("CommEng startup confirmed")), run.Output);
        // the core-server URLs now point at CommEng, which forwards to the stand-in: the test requests and results arrive there
        Assert.True(NodeRun.WaitFor(() => run.NodeLog.Contains($"rewritten to 'http://127.0.0.1:{run.CommEngPort}/hawkscheduleserver/sn.ashx'")), run.NodeLog);
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sn.ashx?a=q") && run.StoredResults.Contains("test=101"), 120),
            run.Output + run.RequestsLog);
    }

    [Fact]
    public void BrowserMonitorSet_StartsTheChromeManager_AndEachScheduledChromeTestOfTheLocalPageIsPostedWhole()
    {
        // apt: chromium (Debian's, at /usr/bin/chromium). Six runs: a page loaded before Chrome had
        // turned on its network events came back without its objects (about one run in three).
        using var run = new NodeRun(chromeTests: 6);
        Assert.True(NodeRun.WaitFor(() => run.NodeLog.Contains("initialized SNB-CHROME jobs")), run.Output + run.NodeLog);
        var ids = Enumerable.Range(104, 6).Select(id => $"test={id} ").ToArray();
        Assert.True(NodeRun.WaitFor(() => ids.All(run.StoredResults.Contains), 180), run.NodeLog + run.RequestsLog + run.StoredResults);
        foreach (var result in run.StoredResults.Split('\n').Where(l => ids.Any(l.StartsWith)))
        {
            // the page's waterfall: the page and its style sheet, each with status, bytes and content type
            Assert.Matches(@"monitor=\S+ error=0 total-ms=\d+", result);
            Assert.Matches($@"127\.0\.0\.1:{run.HttpPeerPort} 0 0 200 \d+ \d+ text/html", result);
            Assert.Matches(@"s\.css \d+ 1 200 \d+ 20 text/css", result);
        }
    }

    [Fact]
    public void InConsoleMode_SigtermStopsTheNodeThroughItsOwnStopPath()
    {
        using var run = new NodeRun();
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sn.ashx?a=q")), run.Output + run.RequestsLog);
        Assert.True(run.SignalAndWaitForExit("TERM", 60), run.Output);
        Assert.Contains("Stopping \"cpsns", run.NodeLog);
    }

    [Fact]
    public void MonitorPages_OnTheShippedPort_ShowTheSettingsAndTheNodeConfiguration()
    {
        using var run = new NodeRun(monitorPort: 50120);
        string page = "";
        Assert.True(NodeRun.WaitFor(() => (page = run.MonitorPage("configuration")).Contains("ScheduleServerUrl")), run.Output);
        Assert.Contains($"http://127.0.0.1:{run.StandInPort}/hawklogserver/sn.ashx", page);
        Assert.True(NodeRun.WaitFor(() => (page = run.MonitorPage("synthetic-node-configuration")).Contains("stand-in")), run.Output);
        // the monitor set's types as configured
        Assert.Contains("0x8104 (SyntheticNodeSingleObject, SyntheticNodePing, SyntheticNodePortTcp)", page);
    }

    [Fact]
    public void ScheduleServerUnreachable_ServiceCarriesOn_AndFetchesItsConfigurationOnceTheServerIsUp()
    {
        using var run = new NodeRun(startStandIn: false);
        Assert.True(NodeRun.WaitFor(() => run.MonitorPage("configuration").Contains("ScheduleServerUrl")), $"exited: {run.NodeExited}\n{run.Output}{run.NodeLog}");
        Assert.False(run.NodeExited, run.Output);

        run.StartStandIn();
        Assert.True(NodeRun.WaitFor(() => run.RequestsLog.Contains("/hawkscheduleserver/sncfg.ashx"), 180), run.Output + run.RequestsLog);
        Assert.False(run.NodeExited, run.Output);
    }
}
