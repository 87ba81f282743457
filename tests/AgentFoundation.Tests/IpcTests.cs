using System.Net.Sockets;
using System.Text;
using MivoRia.Agent.Foundation.IPC;
using Xunit;

namespace AgentFoundation.Tests;

public class IpcTests
{
    /// <summary>
    /// Replies with fixed JSON. The exact-match asserts below show the server adds nothing to a
    /// handler's reply.
    /// </summary>
    private sealed class StatusHandler : ILocalDomainSocketRequestHandler
    {
        public string Command => "status";
        public Task HandleAsync(Stream stream, CancellationToken cancellationToken) =>
            stream.WriteAsync(Encoding.UTF8.GetBytes("""{"state":"running"}"""), cancellationToken).AsTask();
    }

    private static async Task<string> AskAsync(string socketPath, string request)
    {
        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        await socket.ConnectAsync(new UnixDomainSocketEndPoint(socketPath));
        // ownsSocket false: the socket is disposed by its own using, after the stream.
        await using var stream = new NetworkStream(socket, ownsSocket: false);
        await stream.WriteAsync(Encoding.ASCII.GetBytes(request));
        // ReadToEnd returns only when the server closes, so each request gets one reply followed
        // by a close.
        return await new StreamReader(stream).ReadToEndAsync();
    }

    [Fact]
    public async Task Server_AnswersHandlerJson_UnknownCommand_AndBadRequest()
    {
        using var dir = new TempDir();
        var socketPath = Path.Combine(dir.Path, "svc-ctl.sock");
        var server = new LocalDomainSocketServer(new[] { new StatusHandler() }, new LocalDomainSocketEndpoint(socketPath));
        using var cts = new CancellationTokenSource();
        var serving = server.StartAsync(cts.Token);
        // The socket file appears only once the server is listening, so wait before connecting.
        Assert.True(Wait.Until(() => File.Exists(socketPath)));
        // The socket file must be owner read/write only.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(socketPath));

        Assert.Equal("""{"state":"running"}""", await AskAsync(socketPath, "status\n"));
        Assert.Equal("""{"error":"unknown_command"}""", await AskAsync(socketPath, "reboot\n"));
        // A line with anything after the command is bad_request, not unknown_command.
        Assert.Equal("""{"error":"bad_request"}""", await AskAsync(socketPath, "status now\n"));

        cts.Cancel();
        // Cancelling may end the serve task with OperationCanceledException. The socket file must
        // be removed either way.
        try { await serving; } catch (OperationCanceledException) { }
        Assert.False(File.Exists(socketPath));
    }

    [Fact]
    public async Task Server_RefusesWorldWritableSocketDirectory()
    {
        using var dir = new TempDir();
        // 0x1FF gives read, write and execute to everyone on the directory.
        File.SetUnixFileMode(dir.Path, (UnixFileMode)0x1FF);
        var server = new LocalDomainSocketServer(new[] { new StatusHandler() }, new LocalDomainSocketEndpoint(Path.Combine(dir.Path, "x.sock")));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => server.StartAsync(CancellationToken.None));
    }
}
