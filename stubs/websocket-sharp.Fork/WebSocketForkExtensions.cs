// Replaces the members the in-house websocket-sharp fork added to WebSocket, MessageEventArgs and
// WebSocketException, as extension members over stock WebSocketSharp-netstandard 1.0.1, measured on the real
// connection. The stock library has no hooks for these, so the first fork member used on a socket (callers set
// MaxRedirects right after creating it) hooks it:
// - its Logger at Debug level: the library logs each handshake request and response it sends and reads; the
//   response's status line and headers and the request's headers are taken from there, and OnConnect is raised
//   per response (a redirect raises it again). TCP connect time runs from setting OnConnect (callers do it right
//   before Connect) to the start of the TLS handshake (wss: the client-certificate selection, which SslStream calls
//   before its first message) or else to the request; TLS time from there to the request; handshake time from the
//   request to the response. Log lines below the logger's own level are not passed on.
// - its stream, once open: every data frame written is raised as OnMessage with IsSend (its span is the write
//   time, IsSendOrPingSuccess whether the write went through); for received messages the span runs from the first
//   read of the message to its OnMessage.
// - OnMessage is subscribed first, to give each received message its span before the callers' handlers run.
// Further members: MaxRedirects (stock EnableRedirection), HeaderOverrides ("Name: value" lines; the stock
// handshake takes Origin and Cookie, other lines are dropped), Ping(int? waitMSec) (stock Ping, raised as a sent
// Ping whose IsSendOrPingSuccess is whether the pong came; the wait is the WaitTime set before connecting, stock
// allows no change while open), WebSocketException.IsTooManyRedirects (from the stock message).
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WebSocketSharp
{
    public static class WebSocketForkExtensions
    {
        private sealed class ForkState
        {
            public int MaxRedirects;
            public string[] HeaderOverrides;
            public EventHandler<ConnectEventArgs> OnConnect;
            public readonly Stopwatch Clock = Stopwatch.StartNew();
            public long HopStartMs, TlsStartMs = -1, RequestMs = -1, ReceiveStartMs = -1;
            public NameValueCollection RequestHeaders;
            // the data message being sent, over its frames
            public MemoryStream SendPayload = new MemoryStream();
            public byte SendOpcode;
            public long SendHeaderBytes, SendStartMs;
            public bool SendOk = true;
        }

        /// <summary>What the fork told of one frame: its direction, header size, span and outcome.</summary>
        private sealed class FrameInfo
        {
            public bool IsSend;
            public long HeaderBytes;
            public int SpanMSec;
            public bool Success;
        }

        private static readonly ConditionalWeakTable<WebSocket, ForkState> States = new ConditionalWeakTable<WebSocket, ForkState>();
        private static readonly ConditionalWeakTable<MessageEventArgs, FrameInfo> Frames = new ConditionalWeakTable<MessageEventArgs, FrameInfo>();

        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        private static readonly FieldInfo StreamField = typeof(WebSocket).GetField("_stream", Private);
        private static readonly FieldInfo OnMessageField = typeof(WebSocket).GetField("OnMessage", Private);
        private static readonly Type StockOpcode = typeof(WebSocket).Assembly.GetType("WebSocketSharp.Opcode");
        private static readonly ConstructorInfo MessageConstructor = typeof(MessageEventArgs).GetConstructor(Private, null, new[] { StockOpcode, typeof(byte[]) }, null);

        private static ForkState State(WebSocket ws) => States.GetValue(ws, Hook);

        extension(MessageEventArgs e)
        {
            public Opcode Type => e.IsText ? Opcode.Text : e.IsBinary ? Opcode.Binary : e.IsPing ? Opcode.Ping : Opcode.Pong;

            public bool IsSend => Frames.TryGetValue(e, out FrameInfo info) && info.IsSend;

            public long PayloadBytes => e.RawData?.LongLength ?? 0;

            public long HeaderBytes => Frames.TryGetValue(e, out FrameInfo info) ? info.HeaderBytes : HeaderSize(e.PayloadBytes, false);

            public int SpanMSec => Frames.TryGetValue(e, out FrameInfo info) ? info.SpanMSec : 0;

            /// <summary>A sent frame went out, a sent ping got its pong, a received frame arrived.</summary>
            public bool IsSendOrPingSuccess => !Frames.TryGetValue(e, out FrameInfo info) || info.Success;
        }

        extension(WebSocketException ex)
        {
            public bool IsTooManyRedirects => 0 <= (ex.Message ?? string.Empty).IndexOf("redirect", StringComparison.OrdinalIgnoreCase);
        }

        extension(WebSocket ws)
        {
            public int MaxRedirects
            {
                get => State(ws).MaxRedirects;
                set
                {
                    State(ws).MaxRedirects = value;
                    ws.EnableRedirection = 0 < value;
                }
            }

            public string[] HeaderOverrides
            {
                get => State(ws).HeaderOverrides;
                set
                {
                    State(ws).HeaderOverrides = value;
                    foreach (string line in value ?? Array.Empty<string>())
                    {
                        int colon = line.IndexOf(':');
                        if (0 >= colon)
                        {
                            continue;
                        }
                        string name = line.Substring(0, colon).Trim(), headerValue = line.Substring(colon + 1).Trim();
                        if (name.Equals("Origin", StringComparison.OrdinalIgnoreCase))
                        {
                            ws.Origin = headerValue;
                        }
                        else if (name.Equals("Cookie", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (string pair in headerValue.Split(';', StringSplitOptions.RemoveEmptyEntries))
                            {
                                int equals = pair.IndexOf('=');
                                if (0 < equals)
                                {
                                    ws.SetCookie(new WebSocketSharp.Net.Cookie(pair.Substring(0, equals).Trim(), pair.Substring(equals + 1).Trim()));
                                }
                            }
                        }
                    }
                }
            }

            public EventHandler<ConnectEventArgs> OnConnect
            {
                get => State(ws).OnConnect;
                set
                {
                    ForkState state = State(ws);
                    state.OnConnect = value;
                    state.Clock.Restart();
                    state.HopStartMs = 0;
                }
            }

            /// <summary>Sends a ping and waits for the pong (up to WaitTime); false when none came.</summary>
            public bool Ping(int? waitMSec)
            {
                if (null != waitMSec && WebSocketState.Open != ws.ReadyState)
                {
                    ws.WaitTime = TimeSpan.FromMilliseconds(waitMSec.Value);
                }
                Stopwatch clock = Stopwatch.StartNew();
                bool pong = ws.Ping();
                Raise(ws, Opcode.Ping, Array.Empty<byte>(), new FrameInfo { IsSend = true, HeaderBytes = HeaderSize(0, true), SpanMSec = (int)clock.ElapsedMilliseconds, Success = pong });
                return pong;
            }
        }

        private static ForkState Hook(WebSocket ws)
        {
            var state = new ForkState();
            ws.OnMessage += (sender, e) =>
            {
                if (!Frames.TryGetValue(e, out _))
                {
                    long start = state.ReceiveStartMs;
                    Frames.AddOrUpdate(e, new FrameInfo { HeaderBytes = HeaderSize(e.PayloadBytes, false), SpanMSec = 0 > start ? 0 : (int)(state.Clock.ElapsedMilliseconds - start), Success = true });
                }
                state.ReceiveStartMs = -1;
            };
            ws.OnOpen += (sender, e) => StreamField.SetValue(ws, new ObservedStream((Stream)StreamField.GetValue(ws), ws, state));
            Action<LogData, string> output = ws.Log.Output;
            LogLevel level = ws.Log.Level;
            ws.Log.Output = (data, file) =>
            {
                OnLog(ws, state, data.Message ?? string.Empty);
                if (data.Level >= level)
                {
                    output(data, file);
                }
            };
            ws.Log.Level = LogLevel.Debug;
            if (ws.IsSecure)
            {
                LocalCertificateSelectionCallback select = ws.SslConfiguration.ClientCertificateSelectionCallback;
                ws.SslConfiguration.ClientCertificateSelectionCallback = (sender, host, local, remote, issuers) =>
                {
                    if (0 > state.TlsStartMs)
                    {
                        state.TlsStartMs = state.Clock.ElapsedMilliseconds;
                    }
                    return select?.Invoke(sender, host, local, remote, issuers);
                };
            }
            return state;
        }

        private static void OnLog(WebSocket ws, ForkState state, string message)
        {
            const string Request = "A request to the server:", Response = "A response to this request:";
            long now = state.Clock.ElapsedMilliseconds;
            if (message.StartsWith(Request, StringComparison.Ordinal))
            {
                state.RequestMs = now;
                state.RequestHeaders = Headers(message, out _);
            }
            else if (message.StartsWith(Response, StringComparison.Ordinal) && 0 <= state.RequestMs)
            {
                NameValueCollection responseHeaders = Headers(message, out string statusLine);
                string[] status = statusLine.Split(' ');
                long tlsStart = 0 > state.TlsStartMs ? state.RequestMs : state.TlsStartMs;
                var args = new ConnectEventArgs
                {
                    _tcpConnectTimeMS = (int)(tlsStart - state.HopStartMs),
                    _sslTimeMS = (int)(state.RequestMs - tlsStart),
                    _wsHandshakeTimeMS = (int)(now - state.RequestMs),
                    _returnCode = 1 < status.Length && ushort.TryParse(status[1], out ushort code) ? code : (ushort)0,
                    _requestHeaders = state.RequestHeaders,
                    _responseHeaders = responseHeaders,
                };
                state.HopStartMs = now;
                state.TlsStartMs = state.RequestMs = -1;
                state.OnConnect?.Invoke(ws, args);
            }
        }

        /// <summary>The header lines of a logged HTTP message (after its first line, up to the empty line).</summary>
        private static NameValueCollection Headers(string message, out string startLine)
        {
            string[] lines = message.Split('\n');
            startLine = 1 < lines.Length ? lines[1].Trim() : string.Empty;
            var headers = new NameValueCollection();
            for (int i = 2; i < lines.Length && 0 < lines[i].Trim().Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (0 < colon)
                {
                    headers.Add(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim());
                }
            }
            return headers;
        }

        /// <summary>Header size of a frame of this payload: 2, 4 or 10 bytes, and 4 more for a masked (client) frame.</summary>
        private static long HeaderSize(long payloadBytes, bool masked) => (126 > payloadBytes ? 2 : 0x10000 > payloadBytes ? 4 : 10) + (masked ? 4 : 0);

        private static void Raise(WebSocket ws, Opcode opcode, byte[] payload, FrameInfo info)
        {
            var e = (MessageEventArgs)MessageConstructor.Invoke(new object[] { Enum.ToObject(StockOpcode, (byte)opcode), payload });
            Frames.AddOrUpdate(e, info);
            ((EventHandler<MessageEventArgs>)OnMessageField.GetValue(ws))?.Invoke(ws, e);
        }

        /// <summary>A data frame the library wrote (one frame per write): collected until its last fragment.</summary>
        private static void OnWrite(WebSocket ws, ForkState state, byte[] frame, int offset, int count, long startMs, bool ok)
        {
            var opcode = (Opcode)(frame[offset] & 0x0f);
            if (2 > count || (Opcode.Cont != opcode && Opcode.Text != opcode && Opcode.Binary != opcode))
            {
                return;
            }
            int length = frame[offset + 1] & 0x7f, header = 2 + (126 == length ? 2 : 127 == length ? 8 : 0), mask = header;
            header += 0 != (frame[offset + 1] & 0x80) ? 4 : 0;
            if (Opcode.Cont != opcode)
            {
                state.SendOpcode = (byte)opcode;
                state.SendStartMs = startMs;
            }
            for (int i = header; i < count; i++)
            {
                state.SendPayload.WriteByte((byte)(frame[offset + i] ^ (header > mask ? frame[offset + mask + (i - header) % 4] : 0)));
            }
            state.SendHeaderBytes += header;
            state.SendOk &= ok;
            if (0 != (frame[offset] & 0x80))
            {
                var info = new FrameInfo { IsSend = true, HeaderBytes = state.SendHeaderBytes, SpanMSec = (int)(state.Clock.ElapsedMilliseconds - state.SendStartMs), Success = state.SendOk };
                byte[] payload = state.SendPayload.ToArray();
                state.SendPayload = new MemoryStream();
                state.SendHeaderBytes = 0;
                state.SendOk = true;
                Raise(ws, (Opcode)state.SendOpcode, payload, info);
            }
        }

        /// <summary>The open connection's stream: passes everything on, and tells of each write and of the first read of a message.</summary>
        private sealed class ObservedStream : Stream
        {
            private readonly Stream _inner;
            private readonly WebSocket _ws;
            private readonly ForkState _state;

            public ObservedStream(Stream inner, WebSocket ws, ForkState state)
            {
                _inner = inner;
                _ws = ws;
                _state = state;
            }

            public override bool CanRead => _inner.CanRead;
            public override bool CanSeek => _inner.CanSeek;
            public override bool CanWrite => _inner.CanWrite;
            public override long Length => _inner.Length;
            public override long Position { get => _inner.Position; set => _inner.Position = value; }
            public override void Flush() => _inner.Flush();
            public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
            public override void SetLength(long value) => _inner.SetLength(value);

            public override int Read(byte[] buffer, int offset, int count) => Received(_inner.Read(buffer, offset, count));
            public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state) => _inner.BeginRead(buffer, offset, count, callback, state);
            public override int EndRead(IAsyncResult asyncResult) => Received(_inner.EndRead(asyncResult));

            public override void Write(byte[] buffer, int offset, int count)
            {
                long start = _state.Clock.ElapsedMilliseconds;
                bool ok = false;
                try
                {
                    _inner.Write(buffer, offset, count);
                    ok = true;
                }
                finally
                {
                    OnWrite(_ws, _state, buffer, offset, count, start, ok);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                }
                base.Dispose(disposing);
            }

            private int Received(int count)
            {
                if (0 < count && 0 > _state.ReceiveStartMs)
                {
                    _state.ReceiveStartMs = _state.Clock.ElapsedMilliseconds;
                }
                return count;
            }
        }
    }
}
