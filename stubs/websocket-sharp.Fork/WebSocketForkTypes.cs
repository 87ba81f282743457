// Replaces the public types of the in-house websocket-sharp fork that stock WebSocketSharp-netstandard 1.0.1
// lacks: Opcode (internal in the stock library, same values) and the ConnectEventArgs of the fork's
// OnConnect event (the handshake's timings, status and headers, and the redirect that followed).
using System;
using System.Collections.Specialized;

namespace WebSocketSharp
{
    /// <summary>WebSocket frame types (RFC 6455).</summary>
    public enum Opcode : byte
    {
        Cont = 0x0,
        Text = 0x1,
        Binary = 0x2,
        Close = 0x8,
        Ping = 0x9,
        Pong = 0xa,
    }

    /// <summary>
    /// One opening handshake, measured on the connection (see WebSocketForkExtensions). Times are in milliseconds.
    /// The stock library follows redirects itself and OnConnect is raised for each response, so _redirection stays
    /// null.
    /// </summary>
    public class ConnectEventArgs : EventArgs
    {
        public int _tcpConnectTimeMS;
        public int _sslTimeMS;
        public int _wsHandshakeTimeMS;
        public ushort _returnCode;
        public NameValueCollection _requestHeaders;
        public NameValueCollection _responseHeaders;
        public ConnectEventArgs _redirection;
    }
}
