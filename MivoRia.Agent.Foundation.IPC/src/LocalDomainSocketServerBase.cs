/*
 * Turns each accepted stream into a tracked task that reads one command line, finds a handler by
 * exact ordinal match and writes either the handler's output or a fixed JSON error. A derived
 * server passes every accepted stream to TrackConnection and calls AwaitConnectionsAsync when it
 * stops, so requests in progress can finish. The shared state is a concurrent map of connection
 * tasks keyed by an incrementing id, and a continuation removes each entry when its task
 * completes. One five-second timeout covers each request from the first byte read to the final
 * flush.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Foundation.IPC;

/// <summary>
/// Accepts local-domain-socket control connections and routes each to a command handler.
/// </summary>
/// <remarks>
/// <para>
/// Each accepted connection reads a single command line of at most 64 bytes, terminated by <c>LF</c> and
/// restricted to printable 7-bit ASCII, and dispatches it to its handler.
/// </para>
/// </remarks>
public abstract class LocalDomainSocketServerBase : ILocalDomainSocketServer
{
    private const int MaximumCommandLength = 64;
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);
    private static readonly byte[] BadRequestResponse = Encoding.UTF8.GetBytes(@"{""error"":""bad_request""}");
    private static readonly byte[] InternalErrorResponse = Encoding.UTF8.GetBytes(@"{""error"":""internal_error""}");
    private static readonly byte[] UnknownCommandResponse = Encoding.UTF8.GetBytes(@"{""error"":""unknown_command""}");

    /// <summary>
    /// Ids come from Interlocked.Increment, so connections tracked at the same time never share a
    /// key.
    /// </summary>
    private readonly ConcurrentDictionary<int, Task> _connections = new();
    private readonly IReadOnlyDictionary<string, ILocalDomainSocketRequestHandler> _handlers;
    private int _nextConnectionId;

    /// <summary>
    /// Initializes a new instance of the <see cref="LocalDomainSocketServerBase"/> class.
    /// </summary>
    /// <param name="handlers">The command handlers this server can route.</param>
    protected LocalDomainSocketServerBase(
        IEnumerable<ILocalDomainSocketRequestHandler> handlers)
    {
        ArgumentNullException.ThrowIfNull(handlers);
        // ToDictionary throws on duplicate Command values, so two handlers for the same command
        // fail here, at construction.
        _handlers = handlers.ToDictionary(
            handler => handler.Command,
            StringComparer.Ordinal);
    }

    /// <inheritdoc />
    public abstract Task StartAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Tracks a connection handled by this server.
    /// </summary>
    /// <param name="stream">The stream supplied by the concrete server.</param>
    protected void TrackConnection(Stream stream)
    {
        // The task is stored before its removal continuation is attached. If it has already
        // finished, ContinueWith runs the removal at once, after the entry exists, so the entry is
        // not left behind.
        var connection = HandleConnectionAsync(stream);
        var connectionId = Interlocked.Increment(ref _nextConnectionId);
        _connections[connectionId] = connection;
        connection.ContinueWith(
            _ => _connections.TryRemove(connectionId, out _),
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// Waits for connections accepted by <see cref="TrackConnection"/>.
    /// </summary>
    /// <returns>A task that completes when accepted connections have completed.</returns>
    protected async Task AwaitConnectionsAsync()
    {
        // Only a snapshot is awaited, so a connection tracked after this call is not waited for.
        var connections = _connections.Values.ToArray();
        if (connections.Length != 0)
        {
            await Task.WhenAll(connections);
        }
    }

    private async Task HandleConnectionAsync(Stream stream)
    {
        try
        {
            // The handler shares this token, so its time counts against the same five seconds as
            // reading the command line.
            using var timeout = new CancellationTokenSource(RequestTimeout);
            try
            {
                var command = await ReadCommandAsync(stream, timeout.Token);
                if (command is null)
                {
                    await WriteResponseAsync(stream, BadRequestResponse, timeout.Token);
                }
                else if (_handlers.TryGetValue(command, out var handler))
                {
                    await handler.HandleAsync(stream, timeout.Token);
                    await stream.FlushAsync(timeout.Token);
                }
                else
                {
                    await WriteResponseAsync(stream, UnknownCommandResponse, timeout.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation here comes from the expired timeout and is reported as a bad
                // request. The write uses no token because the timeout token has already fired.
                await TryWriteResponseAsync(stream, BadRequestResponse);
            }
            catch (Exception)
            {
                // Any other failure, including one thrown by a handler, becomes internal_error.
                await TryWriteResponseAsync(stream, InternalErrorResponse);
            }
        }
        finally
        {
            if (stream != null)
            {
                await stream.DisposeAsync();
            }
        }
    }

    private static async Task<string?> ReadCommandAsync(Stream stream, CancellationToken cancellationToken)
    {
        // Reading one byte at a time stops right after the LF, so the request body stays unread
        // for the handler. For "status\n" the LF lands at index 6 and "status" is returned. 64
        // characters then an LF are accepted, while 65 characters without an LF end the loop and
        // give null.
        var command = new byte[MaximumCommandLength + 1];
        var length = 0;
        while (length <= MaximumCommandLength)
        {
            var bytesRead = await stream.ReadAsync(command.AsMemory(length, 1), cancellationToken);
            if (bytesRead == 0)
            {
                return null;
            }

            if (command[length] == '\n')
            {
                if (length == 0)
                {
                    return null;
                }

                for (var index = 0; index < length; index++)
                {
                    // Bytes from 0x21 to 0x7E exclude spaces and control characters, so a CR
                    // before the LF makes the line invalid.
                    if (command[index] is < 0x21 or > 0x7E)
                    {
                        return null;
                    }
                }

                return Encoding.ASCII.GetString(command, 0, length);
            }

            length++;
        }

        return null;
    }

    private static async Task WriteResponseAsync(Stream stream, byte[] response, CancellationToken cancellationToken)
    {
        await stream.WriteAsync(response, cancellationToken);
        await stream.FlushAsync(cancellationToken);
    }

    private static async Task TryWriteResponseAsync(Stream stream, byte[] response)
    {
        // Only I/O and disposal errors are swallowed here, which covers a client that has already
        // gone.
        try
        {
            await WriteResponseAsync(stream, response, CancellationToken.None);
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
