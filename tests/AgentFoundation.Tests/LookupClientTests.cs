using System.Net;
using System.Net.Sockets;
using Autofac;
using MivoRia.Agent.Monitor.Hosting.DnsResolver.Interfaces;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class LookupClientTests
{
    [Fact]
    public void DnsServerParsedAsLoopback_IsRefusedBeforeAnyQuery()
    {
        using var dir = new TempDir();
        Container.Initialize(dir.File("App.config.json", "{}")).DoLifetime(scope =>
        {
            var client = scope.Resolve<ILookupClient>();
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                client.GetHostAddresses(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 53), "agent.test", AddressFamily.InterNetwork, CancellationToken.None));
        });
    }
}
