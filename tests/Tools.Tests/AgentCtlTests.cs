using System.Net.Sockets;
using System.Text;
using MivoRia.Agent.Services.Tools.AgentCtl;
using Xunit;

namespace Tools.Tests;

public class AgentCtlTests
{
    private static async Task<(int Code, string Out, string Err)> RunAgainst(string reply)
    {
        // Each run gets its own socket path in the temp directory, so tests running in parallel
        // never share a socket.
        var path = Path.Combine(Path.GetTempPath(), "agentctl-" + Guid.NewGuid().ToString("N") + ".sock");
        using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
        listener.Bind(new UnixDomainSocketEndPoint(path));
        listener.Listen(1);
        var server = Task.Run(async () =>
        {
            using var peer = await listener.AcceptAsync();
            // A single receive of up to 128 bytes expects the whole command to arrive in one read.
            var buffer = new byte[128];
            var read = await peer.ReceiveAsync(buffer);
            // The client sends the command name followed by a newline, in ASCII.
            Assert.Equal("server_status\n", Encoding.ASCII.GetString(buffer, 0, read));
            await peer.SendAsync(Encoding.UTF8.GetBytes(reply));
            // Shutting the socket down ends the reply, so the client's read sees the end of the
            // stream.
            peer.Shutdown(SocketShutdown.Both);
        });
        var stdout = new StringWriter();
        var stderr = new StringWriter();
        var code = await AgentCtlApplication.RunAsync(new[] { "server_status", path }, stdout, stderr);
        // Awaiting the server task brings its assertion failures into the test.
        await server;
        File.Delete(path);
        return (code, stdout.ToString(), stderr.ToString());
    }

    [Fact]
    public async Task PrintsTheServiceReply()
    {
        var result = await RunAgainst("{\"status\":\"connected\"}");
        Assert.Equal(0, result.Code);
        // The reply is printed exactly as received, with no newline added.
        Assert.Equal("{\"status\":\"connected\"}", result.Out);
    }

    [Fact]
    public async Task UnknownCommandErrorGivesUsageExitCode()
    {
        var result = await RunAgainst("{\"error\":\"unknown_command\"}");
        // An unknown_command error in the reply gives exit code 2 and is written to stderr.
        Assert.Equal(2, result.Code);
        Assert.Contains("unknown_command", result.Err);
    }

    [Fact]
    public async Task NoServerGivesExitCodeOne()
    {
        var stderr = new StringWriter();
        // Nothing listens at this path, so the connection fails and the exit code is 1.
        var code = await AgentCtlApplication.RunAsync(
            new[] { "server_status", Path.Combine(Path.GetTempPath(), "absent-" + Guid.NewGuid().ToString("N")) },
            new StringWriter(), stderr);
        Assert.Equal(1, code);
    }
}
