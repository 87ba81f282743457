using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using TestEng.Tests;

namespace HawkNodeService.Tests;

/// <summary>
/// TestEng's legacy dispatch (MivoRia.Agent.Services.TestEng.Library's WfDispatchLegacyMonoTest in "SubmitTest") hands
/// a test that MivoRia.Agent.Dto's legacy filter selects to the running node service (free-standing Harmony mode),
/// which runs it and posts its result.
/// </summary>
[Collection("node service")]
public class LegacyDispatchTests
{
    [Fact]
    public void ALegacyTestFromCommEng_IsDispatchedByTestEngToTheNode_WhichRunsItAndPostsItsResult()
    {
        using var testEng = new TestEngRun();
        // both ends of the direct-test socket in TestEng's socket folder: <prefix>directlegacytest.sock
        using var node = new NodeRun(config: new() { ["FreeStandingHarmonyEnabled"] = "1" }, nodeArgs: $"-LegacySocket_EndpointPathPrefix={testEng.Dir}/");
        Assert.True(NodeRun.WaitFor(() => node.NodeLog.Contains("Starting Harmony test listener")), node.Output);
        // the sign that a legacy agent listens (its process file; default /var/run/mivoria/cpsns.pid)
        File.WriteAllText(Path.Combine(testEng.Dir, "cpsns.pid"), "");
        testEng.StartTestEng(("LegacyMonoTestFilter_LegacyMonitorsTable", "SyntheticNodeSingleObject"),
            ("WfDispatchLegacyMonoTest_LegacyProcessFileDirectory", testEng.Dir),
            ("TestMonitors_MonitorSetsObjectTable", "1={ChangeDate=2026-01-01T00:00:00.0000000Z, Flags=None, SetId=1, IsActive=True, " +
                "JobsPerCore=2, MonitorsList=[SyntheticNodeSingleObject], Name=Loopback}"));

        testEng.PostTestsAvailable(TestEngRun.HawkTest(101, AvailableMonitorTypeFlags.SyntheticNodeSingleObject, $"http://127.0.0.1:{node.HttpPeerPort}/"));
        Assert.True(NodeRun.WaitFor(() => node.StoredResults.Contains("test=101"), 90), testEng.TestEng.Output + node.NodeLog);
        Assert.Matches(@"test=101 \S+ error=0 total-ms=\d+", node.StoredResults);
        Assert.Contains("NOTIFY HARMONY - release test workflow: id=S101", node.NodeLog);
    }
}
