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

    public NodeRun(bool startStandIn = true, int? monitorPort = null)
    {
        MonitorPort = monitorPort ?? FreePort();
        Directory.CreateDirectory(Data);
        File.WriteAllText(Path.Combine(Data, "node.json"), $$"""
            { "coresPerMachine": 2,
              "monitorSets": [ { "group": 1, "jobsPerCore": 2,
                                 "monitorTypes": [ "SyntheticNodeSingleObject", "SyntheticNodePing", "SyntheticNodePortTcp" ] } ],
              "tests": [ { "id": 101, "group": 1, "monitorType": "SyntheticNodeSingleObject", "url": "http://127.0.0.1:{{HttpPeerPort}}/", "everySec": 60 },
                         { "id": 102, "group": 1, "monitorType": "SyntheticNodePing", "url": "127.0.0.1", "everySec": 60 },
                         { "id": 103, "group": 1, "monitorType": "SyntheticNodePortTcp", "url": "127.0.0.1:{{TcpPeerPort}}", "everySec": 60 } ] }
            """);

        _httpPeer.Prefixes.Add($"http://127.0.0.1:{HttpPeerPort}/");
        _httpPeer.Start();
        _ = Task.Run(async () =>
        {
            while (_httpPeer.IsListening)
            {
                var context = await _httpPeer.GetContextAsync();
                context.Response.OutputStream.Write("<html><body>hawk node peer</body></html>"u8);
                context.Response.Close();
            }
        });
        _tcpPeer = new TcpListener(IPAddress.Loopback, TcpPeerPort);
        _tcpPeer.Start();
        _ = Task.Run(async () => { while (true) (await _tcpPeer.AcceptTcpClientAsync()).Dispose(); });

        if (startStandIn)
            StartStandIn();

        var dir = Path.Combine(Tmp, "bin");
        CopyDirectory(BinDir("099_MivoRiaHawkSyntheticService"), dir);
        var server = $"http://127.0.0.1:{StandInPort}";
        _node = Start(Path.Combine(dir, "HawkSyntheticNodeService.dll"), "-c", $"-RootDirectory={Path.Combine(Tmp, "node")}",
            $"-WebMonitorServicePort={MonitorPort}", $"-ScheduleServerUrl={server}/hawkscheduleserver/sn.ashx",
            $"-LogServerUrl={server}/hawklogserver/sn.ashx", $"-CaptureServerUrl={server}/hawkcaptureserver/up.ashx");
    }

    public string Output { get { lock (_output) return _output.ToString(); } }

    public string RequestsLog => File.Exists(Path.Combine(Store, "requests.log")) ? File.ReadAllText(Path.Combine(Store, "requests.log")) : "";

    /// <summary>The readable copies of the results the node posted to the log server.</summary>
    public string StoredResults => Directory.Exists(Store)
        ? string.Concat(Directory.GetFiles(Store, "*-hawklogserver-sn.txt").Select(File.ReadAllText))
        : "";

    public bool NodeExited => _node.HasExited;

    public void StartStandIn() =>
        _ = Start(Path.Combine(BinDir("stubs/CoreServers"), "CoreServers.dll"), StandInPort.ToString(), Data, Store);

    public string MonitorPage(string name)
    {
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        return client.GetStringAsync($"http://127.0.0.1:{MonitorPort}/monitorservice/web/query?name={name}&parameters=").Result;
    }

    public static string BinDir(string projectFolder)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "MivoRia.sln"))) dir = dir.Parent;
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        return Path.Combine(dir!.FullName, projectFolder, "bin", configuration, "net10.0");
    }

    public static bool WaitFor(Func<bool> condition, int seconds = 90)
    {
        var sw = Stopwatch.StartNew();
        while (sw.Elapsed.TotalSeconds < seconds)
        {
            try { if (condition()) return true; } catch (Exception) { }
            Thread.Sleep(500);
        }
        return condition();
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        var port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private Process Start(string dll, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(dll)! };
        psi.ArgumentList.Add(dll);
        foreach (var a in args) psi.ArgumentList.Add(a);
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
        try { Directory.Delete(Tmp, true); } catch (IOException) { }
    }
}
