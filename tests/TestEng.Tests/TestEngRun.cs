using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Serializer.Interfaces;
using Services.Tests;
using Xunit;

namespace TestEng.Tests;

/// <summary>
/// TestEng and TxEng run as a user runs them (dotnet TestEng.dll / TxEng.dll, settings as environment
/// variables, sockets in a temporary directory, plug-ins from bin/Plugins). The test plays CommEng: it
/// listens on CommEng.Operations and hands test lists to TestEng.Operations as CommEng does.
/// </summary>
public sealed class TestEngRun : IDisposable
{
    public string Dir { get; } = Directory.CreateTempSubdirectory("testeng-").FullName;
    private readonly List<byte[]> _received = new();
    private readonly Socket _commEng;
    private readonly List<ServiceProcess> _services = new();
    public ServiceProcess TestEng { get; private set; }

    /// <param name="playCommEng">false when a real CommEng runs (StartCommEngAndCoreServers)</param>
    public TestEngRun(bool playCommEng = true)
    {
        if (!playCommEng) return;
        _commEng = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        _commEng.Bind(new UnixDomainSocketEndPoint(Path.Combine(Dir, "CommEng.Operations.sock")));
        _commEng.Listen();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await _commEng.AcceptAsync();
                using var stream = new NetworkStream(client);
                var body = new MemoryStream();
                await stream.CopyToAsync(body);
                lock (_received) _received.Add(body.ToArray());
            }
        });
    }

    /// <summary>The settings a node gets from its configuration: location, cores, capacity profile of sets 1 and 254.</summary>
    public Dictionary<string, string> Settings(params (string Key, string Value)[] extra)
    {
        var settings = new Dictionary<string, string>
        {
            ["SocketTransport_EndpointPathPrefix"] = Dir + "/",
            ["ApplicationDirectories_ServiceDataDirectory"] = Path.Combine(Dir, "var"),
            // the legacy components' root (job pool caches), default /var/MivoRia/Agent/Services/TestEng/Legacy
            ["Legacy_RootDirectory"] = Path.Combine(Dir, "legacy"),
            ["Node_Location"] = "1", ["Node_LocationName"] = "Loopback", ["Node_CoresAllowed"] = "2",
            ["TickBasedCapacityManager_MonitorSetsMaxPercentageTable"] = "1=0.5,254=0.2",
            ["TickBasedCapacityManager_MonitorSetsGuaranteedPercentageTable"] = "1=0.1,254=0.05",
            ["TickBasedCapacityManager_MonitorSetsAverageIntensityTicksPerSecTable"] = "1=10,254=10",
            ["TestEngModel_TestsSubscriptionRefresherInterval"] = "1",
            // monitor set 1 of this node: 2 tests per core (the default capacity manager's table)
            ["TestMonitors_MonitorSetsObjectTable"] = "1={ChangeDate=2026-01-01T00:00:00.0000000Z, Flags=None, SetId=1, IsActive=True, " +
                "JobsPerCore=2, MonitorsList=[SyntheticNodePortTcp,SyntheticNodeSmtp], Name=Loopback}",
            ["TestMonitorHosting_PluginsRootDirectoryLinux"] = Path.Combine(ServiceProcess.RepoRoot, "bin", "Plugins"),
        };
        foreach (var (key, value) in extra) settings[key] = value;
        return settings;
    }

    /// <summary>Starts TestEng and waits for its first test subscription.</summary>
    public void StartTestEng(params (string Key, string Value)[] extra)
    {
        TestEng = Start("TestEng", "TestEng.dll", Settings(extra));
        if (_commEng != null)
            Assert.True(WaitFor(() => Received().Any(m => m.Contains("SubscribeToTestsMessage")), 60), "no subscription: " + TestEng.Output);
    }

    /// <summary>Starts TxEng with its interpreter (node TxInterp.js), which runs the tests TestEng dispatches.</summary>
    public void StartTxEng()
    {
        var bin = ServiceProcess.BinDir("TxEng");
        var txEng = Start("TxEng", "TxEng.dll", Settings(("TxTestContext_InterpreterPathLinux", Path.Combine(bin, "TxInterp"))));
        Assert.True(WaitFor(() => File.Exists(Path.Combine(Dir, "TxEng.Operations.sock")), 60), "TxEng did not start: " + txEng.Output);
    }

    /// <summary>
    /// The core servers stand-in (stubs/CoreServers) handing out the test list (written with the Core
    /// entity serializer) and keeping what it receives in Dir/store, and CommEng pointed at it (from a
    /// copy of its output whose config puts the control socket in Dir).
    /// </summary>
    public ServiceProcess StartCommEngAndCoreServers(params Dictionary<int, object>[] tests)
    {
        var data = Directory.CreateDirectory(Path.Combine(Dir, "data")).FullName;
        File.WriteAllBytes(Path.Combine(data, "tests"), Serialize(tests));
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        _services.Add(new ServiceProcess(Path.Combine(ServiceProcess.BinDir("stubs/CoreServers"), "CoreServers.dll"), new Dictionary<string, string>(),
            port.ToString(), data, Path.Combine(Dir, "store")));

        var bin = Path.Combine(Dir, "commeng");
        foreach (var f in Directory.GetFiles(ServiceProcess.BinDir("CommEng"), "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(bin, Path.GetRelativePath(ServiceProcess.BinDir("CommEng"), f));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(f, to);
        }
        var config = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(bin, "CommEng.config.json")))!;
        config["modules"]!.AsArray().Add(new System.Text.Json.Nodes.JsonObject
        {
            ["type"] = "MivoRia.Agent.Foundation.IPC.Internal.IpcAutoModule, MivoRia.Agent.Foundation.IPC",
            ["parameters"] = new System.Text.Json.Nodes.JsonObject { ["endpointName"] = Path.Combine(Dir, "commeng-ctl.sock") },
        });
        File.WriteAllText(Path.Combine(bin, "CommEng.config.json"), config.ToJsonString());
        // TestEng's legacy results post goes to the Hawk default http://localhost/hawklogserver/sn.ashx; CommEng's
        // forwarder on localhost:80 hands it on to the current log server (the stand-in)
        var settings = Settings(("KestrelWebHost_HttpsListenPort", "0"), ("KestrelWebHost_HttpListenPort", "80"), ("KestrelWebHost_ListenLocalHostOnly", "true"));
        foreach (var family in new[] { "Schedule", "Log", "Capture", "DataCenterCapture" })
        {
            settings[$"CoreServersLists_{family}ServersList"] = $"http://127.0.0.1:{port}";
            settings[$"CoreServersLists_Current{family}Server"] = $"http://127.0.0.1:{port}";
        }
        var commEng = new ServiceProcess(Path.Combine(bin, "CommEng.dll"), settings);
        _services.Add(commEng);
        return commEng;
    }

    private ServiceProcess Start(string folder, string dll, Dictionary<string, string> settings)
    {
        var service = new ServiceProcess(Path.Combine(ServiceProcess.BinDir(folder), dll), settings);
        _services.Add(service);
        return service;
    }

    /// <summary>Every message batch posted to CommEng.Operations, as text and as sent.</summary>
    public List<string> Received() => ReceivedBytes().Select(Encoding.UTF8.GetString).ToList();

    public List<byte[]> ReceivedBytes() { lock (_received) return _received.ToList(); }

    /// <summary>
    /// One Hawk test as the core servers list it: a SyntheticNodeTest entity by its MessagePack keys
    /// (MivoRia.Agent.Serializer SyntheticNodeTestConverter), in monitor set 1.
    /// </summary>
    public static Dictionary<int, object> HawkTest(long testId, AvailableMonitorTypeFlags monitorType, string url, AvailableTestFlag flags = 0) => new()
    {
        [79] = testId, [59] = "test " + testId, [60] = (int)AvailableTestType.SingleUrl, [62] = url,
        [43] = (long)monitorType, [57] = (long)flags, [28] = (byte)1, [20] = 7, [56] = (short)1,
        [52] = 5, [25] = DateTime.UtcNow, [49] = DateTime.UtcNow, [40] = 1000000,
    };

    /// <summary>
    /// Posts CommEng's ITestsAvailableMessage to TestEng.Operations; the test list is serialized by the
    /// project's own Core entity serializer (MivoRia.Agent.Serializer), as CommEng hands on the core server's list.
    /// </summary>
    public void PostTestsAvailable(params Dictionary<int, object>[] tests)
    {
        var message = new Dictionary<string, object>
        {
            ["TypeId"] = new { Value = "CommEng:TestsAvailableMessage" }, ["MessageId"] = new { Value = Guid.NewGuid() },
            ["Destination"] = new { Value = "TestEng" }, ["Source"] = new { Value = "CommEng" },
            ["Context"] = new Dictionary<string, string>(), ["MonitorSet"] = "1",
            ["RawTestsData"] = Serialize(tests),
        };
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        socket.Connect(new UnixDomainSocketEndPoint(Path.Combine(Dir, "TestEng.Operations.sock")));
        socket.Send(JsonSerializer.SerializeToUtf8Bytes(new[] { message }));
    }

    private static byte[] Serialize(Dictionary<int, object>[] tests)
    {
        var serializer = (ISerializer)Activator.CreateInstance(
            typeof(ISerializer).Assembly.GetType("MivoRia.Agent.Serializer.Internal.MessagePack.CoreEntitySerializer")!, true)!;
        return serializer.Serialize(tests.Select(t => (IReadOnlyDictionary<int, object>)t));
    }

    public static bool WaitFor(Func<bool> condition, int seconds)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(200);
        }
        return true;
    }

    public void Dispose()
    {
        foreach (var service in _services) service.Dispose();
        _commEng?.Dispose();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
