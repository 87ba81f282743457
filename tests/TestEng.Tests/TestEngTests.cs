using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using Services.Tests;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// TestEng (020 on the 074 host, wired by TestEng.config.json: 023 model and workflows, 026 results
/// processing, 086 legacy components) run as a user runs it. The test stands in for CommEng: it
/// listens on CommEng.Operations, where TestEng sends its messages.
/// </summary>
public sealed class TestEngTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("testeng-").FullName;

    /// <summary>
    /// The settings a node gets from its configuration: its location, cores, and the tick-based
    /// capacity profile of each monitor set (1 and the child-test set 254).
    /// </summary>
    private Dictionary<string, string> Settings() => new()
    {
        ["SocketTransport_EndpointPathPrefix"] = _dir + "/",
        ["ApplicationDirectories_ServiceDataDirectory"] = Path.Combine(_dir, "var"),
        ["Node_Location"] = "1", ["Node_LocationName"] = "Loopback", ["Node_CoresAllowed"] = "2",
        ["TickBasedCapacityManager_MonitorSetsMaxPercentageTable"] = "1=0.5,254=0.2",
        ["TickBasedCapacityManager_MonitorSetsGuaranteedPercentageTable"] = "1=0.1,254=0.05",
        ["TickBasedCapacityManager_MonitorSetsAverageIntensityTicksPerSecTable"] = "1=10,254=10",
        ["TestEngModel_TestsSubscriptionRefresherInterval"] = "1",
    };

    /// <summary>Collects every message batch posted to CommEng.Operations.</summary>
    private (Socket, StringBuilder) ListenAsCommEng()
    {
        var received = new StringBuilder();
        var server = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        server.Bind(new UnixDomainSocketEndPoint(Path.Combine(_dir, "CommEng.Operations.sock")));
        server.Listen();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await server.AcceptAsync();
                using var stream = new NetworkStream(client);
                var body = new MemoryStream();
                await stream.CopyToAsync(body);
                lock (received) received.Append(Encoding.UTF8.GetString(body.ToArray()));
            }
        });
        return (server, received);
    }

    private string EngTool(params string[] args)
    {
        using var p = new ServiceProcess(Path.Combine(ServiceProcess.BinDir("010_MivoRiaAgentServicesToolsEngTool"), "EngTool.dll"),
            new Dictionary<string, string> { ["SocketTransport_EndpointPathPrefix"] = _dir + "/", ["EngTool_ResponseMessageWaitTimeout"] = "3000" }, args);
        Assert.True(p.WaitForExit(TimeSpan.FromSeconds(60)));
        return p.Output;
    }

    private static bool WaitFor(Func<bool> condition, int seconds)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(200);
        }
        return true;
    }

    [Fact]
    public void Starts_SubscribesToTestsWithItsCapacity_AndStopsOnStopMessage()
    {
        var (server, received) = ListenAsCommEng();
        using var _ = server;
        using var testEng = new ServiceProcess(Path.Combine(ServiceProcess.BinDir("020_MivoRiaAgentServicesTestEng"), "TestEng.dll"), Settings());

        Assert.True(WaitFor(() => { lock (received) return received.ToString().Contains("SubscribeToTestsMessage"); }, 60),
            "no subscription: " + testEng.Output);
        Assert.True(File.Exists(Path.Combine(_dir, "TestEng.Control.sock")));

        Assert.Contains("TestEng:StopMessage posted to TestEng.Control", EngTool("TestEng", "stop"));
        Assert.True(testEng.WaitForExit(TimeSpan.FromSeconds(30)), "TestEng still running: " + testEng.Output);
    }

    public void Dispose()
    {
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
