using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Foundation.IPC;

/// <summary>
/// Serves local-domain-socket control requests from processes on the same Unix host.
/// </summary>
public sealed class LocalDomainSocketServer : LocalDomainSocketServerBase
{
    private const int Backlog = 16;
    private readonly string _unixSocketPath;

    /// <summary>
    /// Initializes a new instance of the <see cref="LocalDomainSocketServer"/> class.
    /// </summary>
    /// <param name="handlers">The command handlers this server can route.</param>
    /// <param name="endpoint">The well-known endpoint that identifies the socket path.</param>
    public LocalDomainSocketServer(
        IEnumerable<ILocalDomainSocketRequestHandler> handlers,
        LocalDomainSocketEndpoint endpoint)
        : base(handlers)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        _unixSocketPath = string.IsNullOrWhiteSpace(endpoint.Name)
            ? throw new ArgumentException("A Unix socket path is required.", nameof(endpoint))
            : endpoint.Name;
    }

    /// <summary>
    /// Binds the local-domain socket and serves accepted control connections until cancellation.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that completes when the listener stops.</returns>
    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        // The directory must exist and must not be writable by others before anything is deleted
        // or bound in it.
        ValidateSocketDirectory(_unixSocketPath);
        // Binding fails if the path already exists, so a socket left by an earlier run is removed.
        // A missing file is not an error.
        File.Delete(_unixSocketPath);

        try
        {
            using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            listener.Bind(new UnixDomainSocketEndPoint(_unixSocketPath));
            // Limits the socket to the owning user. This runs before Listen, so no connection is
            // accepted under the default mode.
            File.SetUnixFileMode(_unixSocketPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            listener.Listen(Backlog);

            while (!cancellationToken.IsCancellationRequested)
            {
                // Cancellation makes AcceptAsync throw, which ends the loop through the finally
                // block.
                var connection = await listener.AcceptAsync(cancellationToken);
                // The stream owns the socket, so disposing the stream in the connection handler
                // closes the connection.
                TrackConnection(new NetworkStream(connection, ownsSocket: true));
            }
        }
        finally
        {
            // In-flight connections, each bounded by the request timeout, finish before the socket
            // file is removed.
            await AwaitConnectionsAsync();
            File.Delete(_unixSocketPath);
        }
    }

    private static void ValidateSocketDirectory(string socketPath)
    {
        var directoryPath = Path.GetDirectoryName(socketPath);
        if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
        {
            throw new DirectoryNotFoundException($"The socket directory '{directoryPath}' does not exist.");
        }

        var directoryMode = File.GetUnixFileMode(directoryPath);
        if ((directoryMode & UnixFileMode.OtherWrite) != 0)
        {
            throw new UnauthorizedAccessException($"The socket directory '{directoryPath}' is world-writable.");
        }
    }
}
