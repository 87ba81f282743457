using Xunit;

namespace HawkNode.Tests;

// snsvctest -monitor=30: a WebSocket transaction script run by the node's job through WebSocketUtility against a local echo peer.
public partial class SnsvctestTests
{
    // RFC 6455 echo peer: answers the handshake, echoes text and binary frames, answers pings, returns the close
    const string EchoPeer = """
        import base64, hashlib, socket, struct, sys, threading
        def recv(c, n):
            b = b''
            while len(b) < n:
                d = c.recv(n - len(b))
                if not d: raise EOFError
                b += d
            return b
        def send(c, op, data):
            n = len(data)
            c.sendall(bytes([0x80 | op]) + (bytes([n]) if n < 126 else bytes([126]) + struct.pack('>H', n)) + data)
        def serve(c):
            req = b''
            while b'\r\n\r\n' not in req: req += c.recv(4096)
            key = [l.split(b':', 1)[1].strip() for l in req.split(b'\r\n') if l.lower().startswith(b'sec-websocket-key')][0]
            accept = base64.b64encode(hashlib.sha1(key + b'258EAFA5-E914-47DA-95CA-C5AB0DC85B11').digest())
            c.sendall(b'HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: ' + accept + b'\r\n\r\n')
            try:
                while True:
                    b0, b1 = recv(c, 2)
                    n = b1 & 0x7f
                    if n == 126: n = struct.unpack('>H', recv(c, 2))[0]
                    mask = recv(c, 4) if b1 & 0x80 else b'\0\0\0\0'
                    data = bytes(x ^ mask[i % 4] for i, x in enumerate(recv(c, n)))
                    op = b0 & 0x0f
                    if op == 8: send(c, 8, data[:2]); break
                    send(c, 10 if op == 9 else op, data)
            except EOFError: pass
            c.close()
        s = socket.socket()
        s.bind(('127.0.0.1', int(sys.argv[1])))
        s.listen()
        while True:
            c, _ = s.accept()
            threading.Thread(target=serve, args=(c,), daemon=True).start()
        """;

    [Fact]
    public void WebSocket_test_opens_sends_and_checks_the_echo_of_a_local_peer()
    {
        int port = FreePort();
        var dir = TempDir("wspeer");
        File.WriteAllText(Path.Combine(dir, "echo.py"), EchoPeer);
        // The peer echoes each frame back, so assertData expects the same text that sendData sent.
        File.WriteAllText(Path.Combine(dir, "script.txt"), $"open ws://127.0.0.1:{port}/\nsendData hello\nassertData hello\nsendPing\n");
        using var peer = new Peer(port, "/usr/bin/python3", $"{Path.Combine(dir, "echo.py")} {port}");

        // -is_enterprise=1: the node's non-browser job, which logs the WebSocket data
        var (code, output) = Run("-monitor=30", $"-post_data_file={Path.Combine(dir, "script.txt")}", "-is_enterprise=1");

        Assert.True(code == 0, output);
        // The close status in the log is whatever code the client sent, because the peer returns
        // the first two bytes of the close payload unchanged. The pattern accepts either a CRLF or
        // an LF line ending after the heading.
        Assert.Matches($@"<< WS >>\r?\n0\.000> name=""ws://127\.0\.0\.1:{port}"", http-ret-code=101, close-status-code=1000, conn=\S+, ssl=\S+, hndshk=\S+, xfr=\S+ \(n=3\)", output);
        // No step of the script may report an error anywhere in the output.
        Assert.DoesNotContain("error=", output);
    }
}
