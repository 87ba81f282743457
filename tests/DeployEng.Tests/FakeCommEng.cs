using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace DeployEng.Tests;

/// <summary>
/// Stands in for the CommEng at the far end of the DeployEng's sockets: takes what DeployEng sends
/// to CommEng.Operations and sends CommEng's messages to DeployEng.Operations, in the services'
/// wire format (big-endian length, JSON body, then each byte buffer as length and bytes).
/// </summary>
public sealed class FakeCommEng : IDisposable
{
    private readonly string _dir;
    private readonly Socket _listener = new(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
    private readonly BlockingCollection<JsonObject> _received = new();

    public FakeCommEng(string socketDir)
    {
        _dir = socketDir;
        _listener.Bind(new UnixDomainSocketEndPoint(Path.Combine(_dir, "CommEng.Operations.sock")));
        _listener.Listen();
        Task.Run(Accept);
    }

    private async Task Accept()
    {
        try
        {
            while (true)
            {
                using var client = await _listener.AcceptAsync();
                using var data = new MemoryStream();
                await new NetworkStream(client).CopyToAsync(data);
                var bytes = data.ToArray();
                var length = BinaryPrimitives.ReadInt32BigEndian(bytes);
                _received.Add(JsonNode.Parse(Encoding.UTF8.GetString(bytes, 4, length))!.AsObject());
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    /// <summary>The next message DeployEng sent to CommEng of the given type (e.g. "RequestContentMessage").</summary>
    public JsonObject Receive(string messageType, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (_received.TryTake(out var message, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            if (message["TypeId"]!["Value"]!.GetValue<string>() == "CommEng:" + messageType)
                return message;
        throw new TimeoutException($"DeployEng sent no {messageType}");
    }

    public void SendLocatorScript(string fileName, byte[] script) =>
        Send(new JsonObject { ["Filename"] = fileName }, "LocatorScriptAvailableMessage", script);

    /// <summary>A download for the request; a status message (e.g. "404 File not found") tells of a failed one.</summary>
    public void SendContent(string requestId, string fileName, byte[] content, string? statusMessage = null) =>
        Send(new JsonObject { ["Filename"] = fileName, ["SenderId"] = new JsonObject { ["Value"] = requestId }, ["StatusMessage"] = statusMessage }, "ContentAvailableMessage", content);

    private void Send(JsonObject body, string messageType, byte[] content)
    {
        body["Content"] = new JsonObject { ["#buffer-index"] = 0 };
        body["FileTimestamp"] = DateTime.UtcNow.ToString("o");
        body["MessageId"] = new JsonObject { ["Value"] = Guid.NewGuid().ToString() };
        body["TypeId"] = new JsonObject { ["Value"] = "CommEng:" + messageType };
        body["Destination"] = new JsonObject { ["Value"] = "DeployEng" };
        body["Source"] = new JsonObject { ["Value"] = "CommEng" };
        var json = Encoding.UTF8.GetBytes(body.ToJsonString());
        var wire = new byte[8 + json.Length + content.Length];
        BinaryPrimitives.WriteInt32BigEndian(wire, json.Length);
        json.CopyTo(wire, 4);
        BinaryPrimitives.WriteInt32BigEndian(wire.AsSpan(4 + json.Length), content.Length);
        content.CopyTo(wire, 8 + json.Length);

        using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        socket.Connect(new UnixDomainSocketEndPoint(Path.Combine(_dir, "DeployEng.Operations.sock")));
        socket.Send(wire);
    }

    public void Dispose() => _listener.Dispose();
}
