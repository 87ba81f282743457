using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HawkNodeService.Tests;

/// <summary>
/// One run of the Hawk synthetic node service as a user starts it in console mode
/// (<c>dotnet HawkSyntheticNodeService.dll -c</c>, from a copy of its output), with its core-server URLs on
/// the core-servers stand-in (stubs/CoreServers) on a free 127.0.0.1 port, its files under a temporary
/// RootDirectory, and the local peers its tests measure: an HTTP server and a TCP port.
/// </summary>
public sealed class NodeRun : IDisposable
{
    public readonly string Tmp = Directory.CreateTempSubdirectory("hawknode-").FullName;
    public string Data => Path.Combine(Tmp, "data");
    public string Store => Path.Combine(Tmp, "store");
    public int StandInPort { get; } = FreePort();
    public int MonitorPort { get; }
    public int HttpPeerPort { get; } = FreePort();
    public int TcpPeerPort { get; } = FreePort();
    private readonly List<Process> _processes = new();
    private readonly Process _node;
    private readonly StringBuilder _output = new();
    private readonly HttpListener _httpPeer = new();
    private readonly TcpListener _tcpPeer;

    /// <summary>The CommEng gateway's HTTP port (0: no CommEng).</summary>
    public int CommEngPort { get; }

    /// <param name="config">settings written into the node's HawkSyntheticNodeService.dll.config (those its code reads from the file only)</param>
    /// <param name="nodeArgs">more settings of the node's command line; "{tmp}" stands for the run's folder</param>
    /// <param name="chromeTests">the configuration also has a browser (heavy) monitor set with this many Chrome tests (104, 105, ...) of the peer's page</param>
    public NodeRun(bool startStandIn = true, int? monitorPort = null, bool viaCommEng = false, Dictionary<string, string>? config = null, int chromeTests = 0, params string[] nodeArgs)
    {
        MonitorPort = monitorPort ?? FreePort();
        Directory.CreateDirectory(Data);
        var chromeSet = chromeTests == 0 ? "" : """, { "group": 2, "jobsPerCore": 1, "heavy": true, "monitorTypes": [ "SyntheticNodeBrowserChrome" ] }""";
        var chromeTestDefinition = string.Concat(Enumerable.Range(104, chromeTests).Select(id =>
            $$""", { "id": {{id}}, "group": 2, "monitorType": "SyntheticNodeBrowserChrome", "url": "http://127.0.0.1:{{HttpPeerPort}}/", "everySec": 60 }"""));
        File.WriteAllText(Path.Combine(Data, "node.json"), $$"""
            { "coresPerMachine": 2,
              "monitorSets": [ { "group": 1, "jobsPerCore": 2,
                                 "monitorTypes": [ "SyntheticNodeSingleObject", "SyntheticNodePing", "SyntheticNodePortTcp" ] }
                               {{chromeSet}} ],
              "tests": [ { "id": 101, "group": 1, "monitorType": "SyntheticNodeSingleObject", "url": "http://127.0.0.1:{{HttpPeerPort}}/", "everySec": 60 },
                         { "id": 102, "group": 1, "monitorType": "SyntheticNodePing", "url": "127.0.0.1", "everySec": 60 },
                         { "id": 103, "group": 1, "monitorType": "SyntheticNodePortTcp", "url": "127.0.0.1:{{TcpPeerPort}}", "everySec": 60 }
                         {{chromeTestDefinition}} ] }
            """);

        _httpPeer.Prefixes.Add($"http://127.0.0.1:{HttpPeerPort}/");
        _httpPeer.Start();
        _ = Task.Run(async () =>
        {
            while (_httpPeer.IsListening)
            {
                var context = await _httpPeer.GetContextAsync();
                // the page and its one object, a style sheet (no favicon request: the icon is inline)
                var css = context.Request.Url!.AbsolutePath == "/s.css";
                context.Response.ContentType = css ? "text/css" : "text/html";
                context.Response.OutputStream.Write(css ? "body { color: red; }"u8
                    : "<html><head><link rel=\"icon\" href=\"data:,\"><link rel=\"stylesheet\" href=\"s.css\"></head><body>hawk node peer</body></html>"u8);
                context.Response.Close();
            }
        });
        _tcpPeer = new TcpListener(IPAddress.Loopback, TcpPeerPort);
        _tcpPeer.Start();
        _ = Task.Run(async () => { while (true) (await _tcpPeer.AcceptTcpClientAsync()).Dispose(); });

        if (startStandIn)
            StartStandIn();
        Dictionary<string, string>? gateway = null;
        if (viaCommEng)
        {
            CommEngPort = FreePort();
            StartCommEng();
            // read from the environment, the config file or the registry only
            gateway = new() { ["CommonGatewayServerBaseUrl"] = $"http://127.0.0.1:{CommEngPort}" };
        }

        var dir = Path.Combine(Tmp, "bin");
        CopyDirectory(BinDir("HawkSyntheticNodeService"), dir);
        var configFile = Path.Combine(dir, "HawkSyntheticNodeService.dll.config");
        File.WriteAllText(configFile, File.ReadAllText(configFile).Replace("</appSettings>",
            string.Concat((config ?? new()).Select(kv => $"<add key=\"{kv.Key}\" value=\"{kv.Value}\" />")) + "</appSettings>"));
        // the newer test types (port TCP) run through the monitor plug-ins, loaded from <its folder>/Plugins
        Directory.CreateSymbolicLink(Path.Combine(dir, "Plugins"), Path.Combine(RepoRoot, "bin", "Plugins"));
        var server = $"http://127.0.0.1:{StandInPort}";
        _node = Start(Path.Combine(dir, "HawkSyntheticNodeService.dll"), gateway, ["-c", $"-RootDirectory={Path.Combine(Tmp, "node")}",
            $"-WebMonitorServicePort={MonitorPort}", $"-ScheduleServerUrl={server}/hawkscheduleserver/sn.ashx",
            $"-LogServerUrl={server}/hawklogserver/sn.ashx", $"-CaptureServerUrl={server}/hawkcaptureserver/up.ashx", .. nodeArgs.Select(a => a.Replace("{tmp}", Tmp))]);
    }

    /// <summary>
    /// CommEng as tests/CommEng.Tests starts it, its core servers the stand-in, its forwarder on plain
    /// HTTP at 127.0.0.1:CommEngPort, its control socket in the run's folder.
    /// </summary>
    private void StartCommEng()
    {
        var dir = Path.Combine(Tmp, "commeng");
        CopyDirectory(BinDir("CommEng"), dir);
        var configFile = Path.Combine(dir, "CommEng.config.json");
        var config = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(configFile))!;
        config["modules"]!.AsArray().Add(new System.Text.Json.Nodes.JsonObject
        {
            ["type"] = "MivoRia.Agent.Foundation.IPC.Internal.IpcAutoModule, MivoRia.Agent.Foundation.IPC",
            ["parameters"] = new System.Text.Json.Nodes.JsonObject { ["endpointName"] = Path.Combine(Tmp, "commeng-ctl.sock") },
        });
        File.WriteAllText(configFile, config.ToJsonString());
        var env = new Dictionary<string, string>
        {
            ["SocketTransport_EndpointPathPrefix"] = Tmp + "/",
            ["KestrelWebHost_HttpsListenPort"] = "0",
            ["KestrelWebHost_HttpListenPort"] = CommEngPort.ToString(),
            ["KestrelWebHost_ListenLocalHostOnly"] = "true",
            ["ApplicationDirectories_ServiceDataDirectory"] = Path.Combine(Tmp, "commeng-var"),
        };
        foreach (var family in new[] { "Schedule", "Log", "Capture", "DataCenterCapture" })
        {
            env[$"CoreServersLists_{family}ServersList"] = $"http://127.0.0.1:{StandInPort}";
            env[$"CoreServersLists_Current{family}Server"] = $"http://127.0.0.1:{StandInPort}";
        }
        Start(Path.Combine(dir, "CommEng.dll"), env);
    }

    public string Output { get { lock (_output) return _output.ToString(); } }

    public string RequestsLog => File.Exists(Path.Combine(Store, "requests.log")) ? File.ReadAllText(Path.Combine(Store, "requests.log")) : "";

    /// <summary>The readable copies of the results the node posted to the log server.</summary>
    public string StoredResults => Directory.Exists(Store)
        ? string.Concat(Directory.GetFiles(Store, "*-hawklogserver-sn.txt").Select(File.ReadAllText))
        : "";

    public bool NodeExited => _node.HasExited;

    /// <summary>Sends the node a signal as systemd (TERM) or Ctrl+C (INT) do; true when it then exits with code 0 in time.</summary>
    public bool SignalAndWaitForExit(string signal, int seconds)
    {
        Process.Start("kill", $"-{signal} {_node.Id}")!.WaitForExit();
        return _node.WaitForExit(seconds * 1000) && _node.ExitCode == 0;
    }

    /// <summary>The node's own log files (under RootDirectory/log; the node lower-cases its data paths).</summary>
    public string NodeLog => Directory.Exists(Path.Combine(Tmp.ToLowerInvariant(), "node", "log"))
        ? string.Concat(Directory.GetFiles(Path.Combine(Tmp.ToLowerInvariant(), "node", "log"), "*.log").Select(f => { using var r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)); return r.ReadToEnd(); }))
        : "";

    public void StartStandIn() =>
        _ = Start(Path.Combine(BinDir("stubs/CoreServers"), "CoreServers.dll"), null, StandInPort.ToString(), Data, Store);

    public string MonitorPage(string name)
    {
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        return client.GetStringAsync($"http://127.0.0.1:{MonitorPort}/monitorservice/web/query?name={name}&parameters=").Result;
    }

    public static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MivoRia.sln"))) dir = dir.Parent;
            return dir!.FullName;
        }
    }

    public static string BinDir(string projectFolder)
    {
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        return Path.Combine(RepoRoot, projectFolder, "bin", configuration, "net10.0");
    }

    /// <summary>The node pings through /opt/mivoria/bin/TraceRouteUdp: the stand-in built in stubs/TraceRouteUdp.</summary>
    public static void InstallTraceRouteUdp()
    {
        const string tool = "/opt/mivoria/bin/TraceRouteUdp";
        string target = Path.Combine(BinDir("stubs/TraceRouteUdp"), "TraceRouteUdp");
        var link = new FileInfo(tool);
        if (link.LinkTarget == target || (link.Exists && link.LinkTarget == null)) return;   // ours, or an installed tool
        Directory.CreateDirectory(link.DirectoryName!);
        if (link.LinkTarget != null) link.Delete();
        File.CreateSymbolicLink(tool, target);
    }

    public static bool WaitFor(Func<bool> condition, int seconds = 90)
    {
        var sw = Stopwatch.StartNew();
        while (sw.Elapsed.TotalSeconds < seconds)
        {
            try { if (condition()) return true; } catch (Exception) { }
            Thread.Sleep(500);
        }
        try { return condition(); } catch (Exception) { return false; }
    }

    private static readonly HashSet<int> _givenPorts = new();

    /// <summary>A free port not handed out before in this test run (the kernel may hand a just-freed port out again).</summary>
    public static int FreePort()
    {
        while (true)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            lock (_givenPorts)
                if (_givenPorts.Add(port))
                    return port;
        }
    }

    private Process Start(string dll, Dictionary<string, string>? env, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(dll)! };
        psi.ArgumentList.Add(dll);
        foreach (var a in args) psi.ArgumentList.Add(a);
        foreach (var kv in env ?? new()) psi.Environment[kv.Key] = kv.Value;
        var p = new Process { StartInfo = psi };
        p.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        p.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        p.Start();
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        _processes.Add(p);
        return p;
    }

    private static void CopyDirectory(string from, string to)
    {
        foreach (var d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(d.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(f, f.Replace(from, to), true);
    }

    public void Dispose()
    {
        foreach (var p in _processes) { if (!p.HasExited) p.Kill(true); p.Dispose(); }
        _httpPeer.Close();
        _tcpPeer.Stop();
        foreach (var dir in new[] { Tmp, Tmp.ToLowerInvariant() })
            try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}
