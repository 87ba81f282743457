/*
 * Describes the result of one HTTP request. Beyond IWebResponse it holds per-phase timings as
 * Milliseconds and the send and receive windows as TimeFrame. It also holds the status, headers,
 * body, redirect target and the authentication methods the server asked for.
 */
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    internal interface IHttpResponse : IWebResponse
    {
        Milliseconds PreResolveTime { get; set; }

        Milliseconds DnsTime { get; set; }

        Milliseconds ConnectTime { get; set; }

        Milliseconds SslTime { get; set; }

        Milliseconds FirstSendTime { get; set; }

        Milliseconds PreTransferTime { get; set; }

        Milliseconds RedirectTime { get; set; }

        Milliseconds StartTransferTime { get; set; }

        Milliseconds PostTransferTime { get; set; }

        Milliseconds TotalTime { get; set; }

        TimeFrame SendTime { get; set; }

        TimeFrame ReceiveTime { get; set; }

        /// <summary>
        /// Kept as a raw int rather than an enum, the same type the curl handle uses for
        /// HttpAuthAvail and ProxyAuthAvail.
        /// </summary>
        int ServerRequestedHttpAuthenticationMethod { get; set; }

        int HeaderSize { get; set; }

        int ServerRequestedProxyAuthenticationMethod { get; set; }

        string RedirectUrl { get; set; }

        int ResponseCode { get; set; }

        /// <summary>
        /// The response body and headers stay as raw bytes, while the request headers and body
        /// below are strings.
        /// </summary>
        byte[] ResponseData { get; set; }

        byte[] ResponseHeaders { get; set; }

        string ErrorCode { get; set; }

        string RequestHeaders { get; set; }

        string RequestBody { get; set; }

        HttpResponseStatus ResponseStatus { get; set; }
    }
}
