/*
 * Validates one command, sends it to a local control endpoint as a single LF-terminated line, and
 * reads the whole reply until the peer closes. The endpoint is a named pipe on Windows, a Unix
 * domain socket elsewhere, or a stream from a caller-supplied factory. One five-second token
 * covers connecting, writing and reading. A JSON object reply with an "error" property is reported
 * on standard error; any other valid JSON is echoed to standard output. Exit code 0 means success,
 * 2 means bad usage or a rejected request, and 1 means any other failure.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace MivoRia.Agent.Services.Tools.AgentCtl;

internal static class Program
{
    /// <summary>
    /// Passes the console writers in so tests can supply their own writers and connection.
    /// </summary>
    private static async Task<int> Main(string[] args)
        => await AgentCtlApplication.RunAsync(args, Console.Out, Console.Error);
}

/// <summary>
/// Sends a simple control command to the running MivoRia Communication Engine.
/// Protocol: one ASCII command terminated by LF, one JSON response read until the connection closes.
/// </summary>
public static class AgentCtlApplication
{
    public const string DefaultUnixSocketPath = "/run/mivoria/commeng-ctl.sock";
    public const string DefaultWindowsPipeName = "commeng-ctl";

    /// <summary>
    /// Together with the printable-ASCII check, each character encodes to exactly one request byte.
    /// </summary>
    private const int MaximumCommandLength = 64;
    /// <summary>
    /// 4 MiB limit, checked before each chunk is appended to the response buffer.
    /// </summary>
    private const int MaximumResponseLength = 4 * 1024 * 1024;
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// When connectAsync is null, ConnectAsync picks the platform endpoint, with args[1] as the
    /// pipe name or socket path. The returned stream is disposed here either way.
    /// </summary>
    public static async Task<int> RunAsync(
        string[] args,
        TextWriter standardOutput,
        TextWriter standardError,
        Func<CancellationToken, Task<Stream>>? connectAsync = null)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(standardOutput);
        ArgumentNullException.ThrowIfNull(standardError);

        // For example, "status" passes, but "stat us" fails because space is outside the allowed
        // range, which gives exit code 2.
        if (args.Length is < 1 or > 2 || !IsValidCommand(args[0]))
        {
            await standardError.WriteLineAsync("Usage: AgentCtl <command> [socket-path]");
            return 2;
        }

        var command = args[0];
        var endpoint = args.Length == 2 ? args[1] : null;

        try
        {
            using var timeout = new CancellationTokenSource(RequestTimeout);
            await using var stream = await (connectAsync?.Invoke(timeout.Token)
                ?? ConnectAsync(endpoint, timeout.Token));

            var request = Encoding.ASCII.GetBytes(command + "\n");
            await stream.WriteAsync(request, timeout.Token);
            await stream.FlushAsync(timeout.Token);

            var response = await ReadResponseAsync(stream, timeout.Token);
            // A reply that is valid JSON but not an object, such as an array, is treated as
            // success.
            using var document = JsonDocument.Parse(response);
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("error", out var errorElement))
            {
                var error = errorElement.GetString();
                await standardError.WriteLineAsync("CommEng request failed: " + (error ?? "unknown_error"));
                // These two error codes map to 2 like a usage error; any other error string maps
                // to 1.
                return error is "unknown_command" or "bad_request" ? 2 : 1;
            }

            // The raw reply text is written unchanged, with no trailing newline added.
            await standardOutput.WriteAsync(response);
            return 0;
        }
        catch (OperationCanceledException)
        {
            // This is reached when the timeout token expires during connect, write or read.
            await standardError.WriteLineAsync("CommEng request timed out.");
            return 1;
        }
        catch (UnauthorizedAccessException ex)
        {
            await standardError.WriteLineAsync("CommEng request failed: " + ex.Message);
            return 1;
        }
        catch (SocketException ex)
        {
            await standardError.WriteLineAsync("CommEng request failed: " + ex.Message);
            return 1;
        }
        catch (IOException ex)
        {
            await standardError.WriteLineAsync("CommEng request failed: " + ex.Message);
            return 1;
        }
        catch (JsonException ex)
        {
            await standardError.WriteLineAsync("CommEng returned invalid JSON: " + ex.Message);
            return 1;
        }
    }

    private static bool IsValidCommand(string command)
    {
        if (string.IsNullOrEmpty(command) || command.Length > MaximumCommandLength)
        {
            return false;
        }

        foreach (var c in command)
        {
            // The allowed range is '!' through '~', which is printable ASCII without space, so no
            // whitespace or LF can split the line protocol.
            if (c is < '!' or > '~')
            {
                return false;
            }
        }
        return true;
    }

    private static async Task<Stream> ConnectAsync(string? endpoint, CancellationToken cancellationToken)
    {
        if (OperatingSystem.IsWindows())
        {
            var pipeName = endpoint ?? DefaultWindowsPipeName;
            // "." addresses the local machine.
            var pipe = new NamedPipeClientStream(
                ".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                await pipe.ConnectAsync(cancellationToken);
                return pipe;
            }
            catch
            {
                // The pipe is disposed on failure so the handle does not leak; on success the
                // caller owns it.
                await pipe.DisposeAsync();
                throw;
            }
        }

        var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
        try
        {
            await socket.ConnectAsync(new UnixDomainSocketEndPoint(
                endpoint ?? DefaultUnixSocketPath), cancellationToken);
            // With ownsSocket set to true, disposing the stream also closes the socket.
            return new NetworkStream(socket, ownsSocket: true);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }

    private static async Task<string> ReadResponseAsync(
        Stream stream,
        CancellationToken cancellationToken)
    {
        using var response = new MemoryStream();
        var buffer = new byte[8192];

        while (true)
        {
            var read = await stream.ReadAsync(buffer, cancellationToken);
            if (read == 0)
            {
                break;
            }

            // Exactly 4 MiB is accepted; one more byte throws an IOException, which RunAsync
            // reports with exit code 1.
            if (response.Length + read > MaximumResponseLength)
            {
                throw new IOException("CommEng response exceeded the maximum allowed size.");
            }

            await response.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
        }

        // This covers a peer that closes without sending anything.
        if (response.Length == 0)
        {
            throw new IOException("CommEng returned an empty response.");
        }

        // GetBuffer avoids a copy, but only the first Length bytes are valid because capacity can
        // exceed length.
        return Encoding.UTF8.GetString(response.GetBuffer(), 0, checked((int)response.Length));
    }
}
