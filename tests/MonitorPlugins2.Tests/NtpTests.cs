using System.Net.Sockets;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using Xunit;

namespace MonitorPlugins2.Tests;

/// <summary>NTP plug-in (cp-ntp) against chrony serving NTP on a high UDP port from its local clock.</summary>
public class NtpTests
{
    /// <summary>
    /// These capabilities are shared by both tests; the 2000 ms send/receive timeout limits how
    /// long the no-server case waits.
    /// </summary>
    private static readonly Dictionary<string, object> Caps = new()
    {
        ["common.test.max-step-time"] = new Seconds(10),
        ["common.test.network-send-recv-timeout"] = new Milliseconds(2000),
        ["common.test.test-id"] = new TestId(4711, 0),
    };

    [Fact]
    public void Query_GivesOffsetDelayAndTimings()
    {
        var dir = Peer.NewDir();
        // A UDP port, because NTP runs over UDP.
        var port = Peer.FreePort(SocketType.Dgram);
        // With "local stratum 8", chrony serves time from its own clock without an upstream
        // server. "cmdport 0" turns off its command port, and the pid file goes to the temporary
        // folder.
        File.WriteAllText(Path.Combine(dir, "chrony.conf"),
            $"port {port}\nbindaddress 127.0.0.1\nallow 127.0.0.1\nlocal stratum 8\ncmdport 0\npidfile {dir}/chronyd.pid\n");
        // -d keeps chronyd in the foreground and -x leaves the system clock alone, so the test
        // never changes the host time.
        using var chrony = Peer.Start(dir, port, "/usr/sbin/chronyd", $"-d -x -u root -f {dir}/chrony.conf", udp: true);

        var metric = Hosting.Metric(Hosting.Run("NtpTestMonitor", $"cp-ntp://127.0.0.1:{port}", Caps));

        Assert.False(metric.ContainsKey("common.results.error-code"), metric.GetValueOrDefault("common.results.error-code") as string);
        Hosting.AssertPhases(metric, "common.results.metrics.timeframe.receive");
        var offset = (TimeMetric)metric["cp-ntp.results.metrics.time.local-clock-offset"];
        var delay = (TimeMetric)metric["cp-ntp.results.metrics.time.round-trip-delay"];
        // Server and client read the same host clock, so the offset should be close to zero; ±1 s
        // leaves room.
        Assert.InRange(offset.ToSeconds().Value, -1, 1);
        // The small negative lower bound allows a delay that comes out just below zero.
        Assert.InRange(delay.ToSeconds().Value, -0.01, 1);
        // The port is reported as a ushort, so it is cast before comparing.
        Assert.Equal((ushort)port, metric["common.results.host.address.port"]);
    }

    [Fact]
    public void NoServer_IsSocketFailure()
    {
        // Nothing listens on this UDP port.
        var port = Peer.FreePort(SocketType.Dgram);
        var metric = Hosting.Metric(Hosting.Run("NtpTestMonitor", $"cp-ntp://127.0.0.1:{port}", Caps));

        Assert.Equal("cp-ntp.results.error.other-socket-failure", metric["common.results.error-code"]);
        Assert.False(metric.ContainsKey("cp-ntp.results.metrics.time.local-clock-offset"));
    }
}
