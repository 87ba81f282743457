// Replaces the members the in-house websocket-sharp fork added to WebSocket, MessageEventArgs and
// WebSocketException, as extension members over stock WebSocketSharp-netstandard 1.0.1:
// - MessageEventArgs.Type/IsSend/HeaderBytes/PayloadBytes/SpanMSec/IsSendOrPingSuccess: the stock library raises
//   OnMessage for received frames only (IsSend is false, SpanMSec 0, the header size follows from the payload).
// - WebSocket.MaxRedirects (stock EnableRedirection), OnConnect (raised from the stock OnOpen, timed from the moment
//   the handler is added, which callers do right before Connect), HeaderOverrides ("Name: value" lines; the stock
//   handshake takes Origin and Cookie, other lines are dropped), Ping(int? waitMSec) (stock Ping; the wait is the
//   WaitTime set before connecting, stock allows no change while open).
// - WebSocketException.IsTooManyRedirects (from the stock message).
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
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
            public bool IsOpenHooked;
            public Stopwatch SinceConnectHandler;
        }

        private static readonly ConditionalWeakTable<WebSocket, ForkState> States = new ConditionalWeakTable<WebSocket, ForkState>();

        extension(MessageEventArgs e)
        {
            public Opcode Type => e.IsText ? Opcode.Text : e.IsBinary ? Opcode.Binary : e.IsPing ? Opcode.Ping : Opcode.Pong;

            public bool IsSend => false;

            public long PayloadBytes => e.RawData?.LongLength ?? 0;

            /// <summary>Header size of an unmasked (server) frame of this payload: 2, 4 or 10 bytes.</summary>
            public long HeaderBytes => 126 > e.PayloadBytes ? 2 : 0x10000 > e.PayloadBytes ? 4 : 10;

            public int SpanMSec => 0;

            /// <summary>A received ping was delivered.</summary>
            public bool IsSendOrPingSuccess => true;
        }

        extension(WebSocketException ex)
        {
            public bool IsTooManyRedirects => 0 <= (ex.Message ?? string.Empty).IndexOf("redirect", StringComparison.OrdinalIgnoreCase);
        }

        extension(WebSocket ws)
        {
            public int MaxRedirects
            {
                get => States.GetOrCreateValue(ws).MaxRedirects;
                set
                {
                    States.GetOrCreateValue(ws).MaxRedirects = value;
                    ws.EnableRedirection = 0 < value;
                }
            }

            public string[] HeaderOverrides
            {
                get => States.GetOrCreateValue(ws).HeaderOverrides;
                set
                {
                    States.GetOrCreateValue(ws).HeaderOverrides = value;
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
                get => States.GetOrCreateValue(ws).OnConnect;
                set
                {
                    ForkState state = States.GetOrCreateValue(ws);
                    state.OnConnect = value;
                    state.SinceConnectHandler = Stopwatch.StartNew();
                    if (!state.IsOpenHooked)
                    {
                        state.IsOpenHooked = true;
                        ws.OnOpen += (sender, _) => state.OnConnect?.Invoke(sender, new ConnectEventArgs
                        {
                            _wsHandshakeTimeMS = (int)(state.SinceConnectHandler?.ElapsedMilliseconds ?? 0),
                            _returnCode = (ushort)HttpStatusCode.SwitchingProtocols,
                            _requestHeaders = ToCollection(state.HeaderOverrides),
                        });
                    }
                }
            }

            /// <summary>Sends a ping and waits for the pong (up to WaitTime); false when none came.</summary>
            public bool Ping(int? waitMSec)
            {
                if (null != waitMSec && WebSocketState.Open != ws.ReadyState)
                {
                    ws.WaitTime = TimeSpan.FromMilliseconds(waitMSec.Value);
                }
                return ws.Ping();
            }
        }

        private static NameValueCollection ToCollection(string[] lines)
        {
            var headers = new NameValueCollection();
            foreach (string line in lines ?? Array.Empty<string>())
            {
                int colon = line.IndexOf(':');
                if (0 < colon)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            return headers;
        }
    }
}
