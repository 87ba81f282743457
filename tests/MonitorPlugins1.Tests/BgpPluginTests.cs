using MivoRia.Agent.Monitor.Domain.Entities;
using Xunit;

namespace MonitorPlugins1.Tests;

/// <summary>
/// The BGP plug-in (MivoRia.Agent.Monitor.Plugins.BgpTestMonitor) asks a route-query server (policy
/// BgpQueryEndpointBaseUrl) about a prefix.
/// Here two bird2 daemons hold a real BGP session on 127.0.0.1 (AS 65001 announces 10.20.0.0/24 to
/// AS 65002), and a small route-query server answers from AS 65002's routing table through birdc.
/// Needs the Debian packages bird2 and python3.
/// </summary>
public class BgpPluginTests
{
    private const string Announcer = """
        router id 10.0.0.1;
        protocol device {{ }}
        protocol static {{ ipv4; route 10.20.0.0/24 blackhole; }}
        protocol bgp peer_b {{
          local 127.0.0.1 port {0} as 65001;
          neighbor 127.0.0.1 port {1} as 65002;
          multihop;
          ipv4 {{ import none; export all; next hop address 10.255.0.1; }};
        }}
        """;

    private const string Listener = """
        router id 10.0.0.2;
        protocol device {{ }}
        protocol static {{ ipv4; route 10.255.0.0/24 blackhole; }}
        protocol bgp peer_a {{
          local 127.0.0.1 port {1} as 65002;
          neighbor 127.0.0.1 port {0} as 65001;
          multihop;
          ipv4 {{ import all; export none; }};
        }}
        """;

    // Request: "monitor <prefix> <test id> <max subnets> <max events> <verbosity>\0"; answer: JSON + "\0".
    private const string QueryServer = """
        import json, re, socketserver, subprocess, sys
        port, ctl = int(sys.argv[1]), sys.argv[2]
        def birdc(*args):
            return subprocess.run(['birdc', '-s', ctl] + list(args), capture_output=True, text=True).stdout
        class Handler(socketserver.BaseRequestHandler):
            def handle(self):
                request = b''
                while not request.endswith(b'\0'):
                    chunk = self.request.recv(4096)
                    if not chunk:
                        return
                    request += chunk
                prefix = request.decode().split()[1]
                route = birdc('show', 'route', 'for', prefix, 'all')
                stats = re.search(r'Import updates:\s+(\d+).*?Import withdraws:\s+(\d+)', birdc('show', 'protocols', 'all', 'peer_a'), re.S)
                path = re.search(r'BGP.as_path: (.*)', route)
                if path is None:
                    peers = [{'S': 'No path', 'X': prefix}]
                else:
                    peers = [{'P': re.search(r'from (\S+)\]', route).group(1), 'X': prefix,
                              'H': re.search(r'BGP.next_hop: (\S+)', route).group(1), 'A': path.group(1).strip(),
                              'O': re.search(r'BGP.origin: (\w)', route).group(1).lower(), 'N': stats.group(1), 'W': stats.group(2)}]
                self.request.sendall(json.dumps({'Bgps': {'P': peers}}).encode() + b'\0')
        socketserver.ThreadingTCPServer(('127.0.0.1', port), Handler).serve_forever()
        """;

    [Fact]
    public void RoutesOfTheBgpSession_AreReportedPerPeer()
    {
        using var peers = StartPeers(out var queryPort);
        // The policy value is host and port without a scheme.
        using var director = PluginHost.Director("BgpTestMonitor", new Dictionary<string, string> { ["BgpQueryEndpointBaseUrl"] = $"127.0.0.1:{queryPort}" });

        var data = PluginHost.Metric(PluginHost.RunSession(director, new Uri("cp-bgp://10.20.0.0/24"), PluginHost.Caps()));

        Assert.Equal("10.20.0.0/24", data["cp-bgp.results.prefix"]);
        Assert.Equal("127.0.0.1", data["cp-bgp.results.peer"].ToString());
        Assert.Equal("10.255.0.1", data["cp-bgp.results.next-hop"].ToString());
        Assert.Equal("65001", data["cp-bgp.results.as-path"]);
        Assert.Equal((byte)0, data["cp-bgp.results.origin"]);
        // At least one import update is required; the count may be higher.
        Assert.True((ushort)data["cp-bgp.results.announcements"] >= 1);
        Assert.False(data.ContainsKey("common.results.error-code"));
    }

    [Fact]
    public void PrefixNobodyAnnounces_GivesNoPathFailure()
    {
        using var peers = StartPeers(out var queryPort);
        using var director = PluginHost.Director("BgpTestMonitor", new Dictionary<string, string> { ["BgpQueryEndpointBaseUrl"] = $"127.0.0.1:{queryPort}" });

        var data = PluginHost.Metric(PluginHost.RunSession(director, new Uri("cp-bgp://10.99.0.0/24"), PluginHost.Caps()));

        // The server answers "No path" when birdc shows no AS path for the prefix.
        Assert.Equal("cp-bgp.results.error.no-path-failure", data["common.results.error-code"]);
    }

    private static Peers StartPeers(out int queryPort)
    {
        var dir = PluginHost.TempDir();
        int portA = PluginHost.FreePort(), portB = PluginHost.FreePort();
        queryPort = PluginHost.FreePort();
        // Both configs get the ports in the same order, so each daemon's local port is the other's
        // neighbor port.
        File.WriteAllText(Path.Combine(dir, "a.conf"), string.Format(Announcer, portA, portB));
        File.WriteAllText(Path.Combine(dir, "b.conf"), string.Format(Listener, portA, portB));
        File.WriteAllText(Path.Combine(dir, "query.py"), QueryServer);
        var peers = new Peers
        {
            new Peer("bird", $"-f -c {dir}/a.conf -s {dir}/a.ctl -P {dir}/a.pid"),
            new Peer("bird", $"-f -c {dir}/b.conf -s {dir}/b.ctl -P {dir}/b.pid"),
            new Peer("/usr/bin/python3", $"{dir}/query.py {queryPort} {dir}/b.ctl", queryPort),
        };
        // The session comes up after bird's connect delay; wait until AS 65002 holds the route.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // If the route never appears within 30 s, the peers are returned anyway and the route
        // assertions fail.
        while (!Birdc(dir, "show route for 10.20.0.0/24").Contains("65001") && DateTime.UtcNow < deadline)
            Thread.Sleep(250);
        return peers;
    }

    private static string Birdc(string dir, string command)
    {
        // Queries AS 65002's daemon through its control socket b.ctl.
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("birdc", $"-s {dir}/b.ctl {command}") { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>
    /// Disposing the list disposes every peer in it.
    /// </summary>
    private sealed class Peers : List<Peer>, IDisposable
    {
        public void Dispose() => ForEach(peer => peer.Dispose());
    }
}
