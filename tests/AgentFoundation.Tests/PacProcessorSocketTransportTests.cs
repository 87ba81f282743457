using System.Net.Sockets;
using System.Text;
using Autofac;
using MivoRia.Agent.Foundation.Proxy;
using Xunit;
using Container = MivoRia.Agent.Foundation.Container.Container;

namespace AgentFoundation.Tests;

public class PacProcessorSocketTransportTests
{
    [Fact]
    public void ReplySentInTwoParts_IsReadWhole()
    {
        using var dir = new TempDir();
        var socketPath = Path.Combine(dir.Path, "PacProcessor.sock");
        using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(socketPath));
        listener.Listen(1);
        var helper = Task.Run(() =>
        {
            using var connection = listener.Accept();
            connection.Receive(new byte[4096]);
            connection.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\nContent-Type: text/plain\n\n"));
            Thread.Sleep(300);
            connection.Send(Encoding.ASCII.GetBytes("PROXY proxy.local:3128; DIRECT"));
        });
        using var env = new EnvVars(("PacProcessorSocketTransport_ProcessorSocketPath", socketPath));

        var proxy = Container.Initialize(dir.File("App.config.json", "{}")).DoLifetime(scope =>
            scope.Resolve<IPacProcessor>().GetProxy(new Uri("http://site.test/page"), new Uri("http://config.test/proxy.pac")));

        helper.Wait(TimeSpan.FromSeconds(5));
        Assert.Equal(new Uri("http://proxy.local:3128"), proxy);
    }
}
