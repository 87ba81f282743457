using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Autofac;
using MivoRia.Agent.Foundation.Proxy;
using MivoRia.Agent.Foundation.Tasks.Interfaces;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class ServiceTests
{
    private static string EmptyConfig(TempDir dir) => dir.File("App.config.json", "{}");

    [Fact]
    public void RepeatingTask_RunsPeriodicallyUntilCancelled()
    {
        using var dir = new TempDir();
        Container.Initialize(EmptyConfig(dir)).DoLifetime(scope =>
        {
            var task = scope.Resolve<IRepeatingTask>();
            // An interval of 0 ms is rejected with ArgumentOutOfRangeException.
            Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => task.StartAsync(_ => Task.CompletedTask, 0, CancellationToken.None)).GetAwaiter().GetResult();

            var calls = 0;
            using var cts = new CancellationTokenSource();
            // The returned task is not awaited; only cancelling cts stops the run.
            task.StartAsync(_ => { Interlocked.Increment(ref calls); return Task.CompletedTask; }, 20, cts.Token);
            Assert.True(Wait.Until(() => Volatile.Read(ref calls) >= 3));
            Assert.Equal(20, task.IntervalTimeMsec);
            cts.Cancel();
            // The first sleep lets a call already under way finish. After that the count must stay
            // fixed for 200 ms.
            Thread.Sleep(100);
            var stopped = Volatile.Read(ref calls);
            Thread.Sleep(200);
            Assert.Equal(stopped, Volatile.Read(ref calls));
        });
    }

    [Fact]
    public void DnsResolver_ResolvesAgainstLocalDnsmasq()
    {
        // Binding port 0 lets the system pick a free port; the probe releases it for dnsmasq.
        var port = FreeUdpPort();
        using var dnsmasq = Process.Start(new ProcessStartInfo("dnsmasq",
            $"--keep-in-foreground --conf-file=/dev/null --no-resolv --no-hosts --user=root --bind-interfaces " +
            $"--listen-address=127.0.0.2 --port={port} --address=/agent.test/10.1.2.3 --address=/agent.test/fd00::7")
            { RedirectStandardError = true })!;
        try
        {
            using var dir = new TempDir();
            var server = new IPEndPoint(IPAddress.Parse("127.0.0.2"), port);
            Container.Initialize(EmptyConfig(dir)).DoLifetime(scope =>
            {
                var client = scope.Resolve<ILookupClient>();
                IPAddress[] v4 = null;
                // dnsmasq needs time to start. A SocketException while it is not yet listening is
                // retried.
                Assert.True(Wait.Until(() =>
                {
                    try { v4 = client.GetHostAddresses(server, "www.agent.test", AddressFamily.InterNetwork, CancellationToken.None); }
                    catch (SocketException) { }
                    return v4 != null;
                }), "dnsmasq did not answer");
                Assert.Equal(new[] { IPAddress.Parse("10.1.2.3") }, v4);
                Assert.Equal(new[] { IPAddress.Parse("fd00::7") },
                    client.GetHostAddresses(server, "agent.test", AddressFamily.InterNetworkV6, CancellationToken.None));
                Assert.Throws<ArgumentOutOfRangeException>(() =>
                    client.GetHostAddresses(new IPEndPoint(IPAddress.Parse("127.0.0.1"), port), "agent.test", AddressFamily.InterNetwork, CancellationToken.None));
            });
        }
        finally
        {
            dnsmasq.Kill();
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)] // the reply in two parts is read whole
    public void PacProcessor_AsksHelperOverUnixSocketAndParsesProxy(bool replyInTwoParts)
    {
        using var dir = new TempDir();
        var socketPath = Path.Combine(dir.Path, "PacProcessor.sock");
        using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(socketPath));
        listener.Listen(1);
        string request = null;
        var helper = Task.Run(() =>
        {
            using var connection = listener.Accept();
            var buffer = new byte[4096];
            request = Encoding.ASCII.GetString(buffer, 0, connection.Receive(buffer));
            // The headers end with a blank line. The body lists a proxy, then DIRECT, and the
            // first entry is the one returned.
            const string head = "HTTP/1.1 200 OK\nContent-Type: text/plain\n\n", body = "PROXY proxy.local:3128; DIRECT";
            if (replyInTwoParts)
            {
                connection.Send(Encoding.ASCII.GetBytes(head));
                // The pause makes the body arrive as a separate read, which GetProxy must still
                // join to the headers.
                Thread.Sleep(300);
                connection.Send(Encoding.ASCII.GetBytes(body));
            }
            else
                connection.Send(Encoding.ASCII.GetBytes(head + body));
        });
        using var env = new EnvVars(("PacProcessorSocketTransport_ProcessorSocketPath", socketPath));

        var proxy = Container.Initialize(EmptyConfig(dir)).DoLifetime(scope =>
            scope.Resolve<IPacProcessor>().GetProxy(new Uri("http://site.test/page"), new Uri("http://config.test/proxy.pac")));

        // Waiting for the helper makes its write to request visible before the check.
        helper.Wait(TimeSpan.FromSeconds(5));
        Assert.Equal(new Uri("http://proxy.local:3128"), proxy);
        // Both URLs appear in the query unescaped.
        Assert.StartsWith("GET /pacprocessor?location=http://config.test/proxy.pac&url=http://site.test/page", request);
    }

    /// <summary>
    /// Binds an ephemeral loopback UDP port, reads its number, then releases it.
    /// </summary>
    private static int FreeUdpPort()
    {
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
    }
}
