using System.Collections.Generic;

using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    /// <summary>
    /// Response of one request made over the curl binding, with its timings, raw header and body
    /// bytes, and TLS details.
    /// </summary>
    interface IHttpResponse : IWebResponse
    {
        /// <summary>
        /// Redeclares the base timing members with setters so the request code can fill them in
        /// after the transfer ends.
        /// </summary>
        new Milliseconds DnsTime { get; set; }
        new Milliseconds ConnectTime { get; set; }
        new Milliseconds SslTime { get; set; }
        new Milliseconds StartTransferTime { get; set; }
        new Milliseconds TotalTime { get; set; }
        new long ContentLength { get; set; }
        new string ContentType { get; set; }
        /// <summary>
        /// Send and receive are kept as time frames rather than durations, so each keeps its start
        /// point as well as its length.
        /// </summary>
        TimeFrame SendTime { get; set; }
        TimeFrame ReceiveTime { get; set; }

        int HeaderSize { get; set; }
        string RedirectUrl { get; set; }
        string PrimaryIpAddress { get; set; }
        int ProxyPort { get; set; }
        int ResponseCode { get; set; }
        int LocalPort { get; set; }
        IReadOnlyList<byte> ResponseData { get; set; }
        /// <summary>
        /// Byte count of the body as received, kept apart from ResponseData so the real size is
        /// still known if fewer bytes are stored.
        /// </summary>
        long ResponseDataActualSize { get; set; }
        IReadOnlyList<byte> ResponseHeaders { get; set; }
        string ErrorCode { get; set; }
        IReadOnlyList<byte> RequestHeaders { get; set; }
        IReadOnlyList<byte> RequestBody { get; set; }

        /// <summary>
        /// Gets or sets the http response status (e.g. "HTTP/1.1 200 OK" status).
        /// </summary>
        HttpResponseStatus ResponseStatus { get; set; }

        /// <summary>
        /// Gets or sets the SSL certificate chain associated with this response.
        /// </summary>
        IReadOnlyList<string> SslCertificateChain { get; set; }

        /// <summary>
        /// Gets or sets certificate information etc.
        /// Main purpose is for storing raw data of "SSL Connection" section of CURL output.
        /// </summary>
        string SslHandshakeData { get; set; }

        /// <summary>
        /// Time frame of the whole curl call, held apart from TotalTime, which is a duration only.
        /// </summary>
        TimeFrame TotalCurlTime { get; set; }
    }
}
