/*
 * Holds one request row of a browser step's waterfall. It records the row's index, URL, timing
 * phases and address, plus its connection and HTTP details, headers, bodies, sizes, compression
 * flags, cookies and certificate text. Every value-type field except WaterfallIndex and ReturnCode
 * is nullable, so unset values stay null rather than 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace MivoRia.Agent.Domain.Models.Results
{
    public class WaterfallRequestResultModel
    {
        public ushort WaterfallIndex { get; internal set; }

        public Uri Name { get; internal set; }

        public DateTime? StartedDateTime { get; internal set; }

        /// <summary>
        /// Each phase time is a separate nullable int in milliseconds; nothing here sums them or
        /// checks them against StartTimeMSec.
        /// </summary>
        public int? StartTimeMSec { get; internal set; }

        public int? BlockedTimeMSec { get; internal set; }

        public int? DnsTimeMSec { get; internal set; }

        public int? ConnectTimeMSec { get; internal set; }

        public int? SslTimeMSec { get; internal set; }

        public int? SendTimeMSec { get; internal set; }

        public int? WaitTimeMSec { get; internal set; }

        public int? ReceiveTimeMSec { get; internal set; }

        public IPAddress Address { get; internal set; }

        public short? ConnectionIndex { get; internal set; }

        public bool? IsCached { get; internal set; }

        /// <summary>
        /// Nullable indexes that use the same ushort type as WaterfallIndex.
        /// </summary>
        public ushort? WaterfallIndexInitiator { get; internal set; }

        public ushort? WaterfallIndexParent { get; internal set; }

        public byte? RedirectLevel { get; internal set; }

        public HttpMethod MethodType { get; internal set; }

        /// <summary>
        /// Not nullable, so an unset code reads as HttpStatusCode 0, which has no named member.
        /// </summary>
        public HttpStatusCode ReturnCode { get; internal set; }

        /// <summary>
        /// Three separate flags; the type does not stop more than one of them from being true.
        /// </summary>
        public bool? IsHttpVersion1Point1 { get; internal set; }

        public bool? IsHttpVersion2 { get; internal set; }

        public bool? IsHttpVersion3 { get; internal set; }

        public int? ErrorCode { get; internal set; }

        public string BrowserErrorString { get; internal set; }

        public string HttpRequestHeaders { get; internal set; }

        public byte[] PostData { get; internal set; }

        public string HttpResponseHeaders { get; internal set; }

        /// <summary>
        /// Because this is a short, the value is capped at 32,767 bytes.
        /// </summary>
        public short? HeaderBytes { get; internal set; }

        public string ContentType { get; internal set; }

        public string HttpResponseContent { get; internal set; }

        /// <summary>
        /// The body is kept both as text and as bytes, and both default to null, as PostData does.
        /// </summary>
        public byte[] HttpResponseContentBinary { get; internal set; }

        public int? ContentBytes { get; internal set; }

        public int? ContentBytesDecompressed { get; internal set; }

        public bool? IsBrotli { get; internal set; }

        public bool? IsGzipped { get; internal set; }

        public bool? IsDeflated { get; internal set; }

        public bool? IsKeepAlive { get; internal set; }

        /// <summary>
        /// The cookie lists default to empty arrays, unlike the byte arrays above.
        /// </summary>
        public IReadOnlyList<string> CookieDictionary { get; internal set; } = Array.Empty<string>();

        public IReadOnlyList<string> CookieDictionaryRequest { get; internal set; } = Array.Empty<string>();

        public string SslCertificateData { get; internal set; }
    }
}
