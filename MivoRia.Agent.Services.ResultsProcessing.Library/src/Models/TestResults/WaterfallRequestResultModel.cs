/*
 * Describes one request in a browser step's waterfall. It covers phase timings in milliseconds,
 * connection and caching details, method, status, HTTP version flags, headers, content and
 * cookies. Most fields are nullable so unmeasured values stay null; the two cookie lists start
 * empty.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class WaterfallRequestResultModel
{
    /// <summary>
    /// The initiator and parent indexes below share this ushort type, so they can hold another
    /// entry's WaterfallIndex value.
    /// </summary>
    public ushort WaterfallIndex { get; internal set; }
    public string Name { get; internal set; }
    public System.DateTime? StartedDateTime { get; internal set; }
    public int? StartTimeMSec { get; internal set; }
    /// <summary>
    /// Each phase (blocked, DNS, connect, SSL, send, wait, receive) is its own nullable int, so a
    /// phase with no measurement can be null instead of zero.
    /// </summary>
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
    public ushort? WaterfallIndexInitiator { get; internal set; }
    public ushort? WaterfallIndexParent { get; internal set; }
    public byte? RedirectLevel { get; internal set; }
    public HttpMethod MethodType { get; internal set; }
    /// <summary>
    /// Not nullable, unlike most fields here, so an unset status reads as the enum's default of 0.
    /// </summary>
    public HttpStatusCode ReturnCode { get; internal set; }
    /// <summary>
    /// The HTTP version is held as three separate nullable flags, one per version.
    /// </summary>
    public bool? IsHttpVersion1Point1 { get; internal set; }
    public bool? IsHttpVersion2 { get; internal set; }
    public bool? IsHttpVersion3 { get; internal set; }
    public ushort? ErrorCode { get; internal set; }
    public string BrowserErrorString { get; internal set; }
    public string HttpRequestHeaders { get; internal set; }
    public byte[] PostData { get; internal set; }
    public string HttpResponseHeaders { get; internal set; }
    public short? HeaderBytes { get; internal set; }
    public string ContentType { get; internal set; }
    /// <summary>
    /// Content is kept as text here and as raw bytes in HttpResponseContentBinary, with two
    /// separate byte counts below.
    /// </summary>
    public string HttpResponseContent { get; internal set; }
    public byte[] HttpResponseContentBinary { get; internal set; }
    public int? ContentBytes { get; internal set; }
    public int? ContentBytesDecompressed { get; internal set; }
    public bool? IsGzipped { get; internal set; }
    public bool? IsDeflated { get; internal set; }
    public bool? IsKeepAlive { get; internal set; }
    public IReadOnlyList<string> CookieDictionary { get; internal set; }
    public IReadOnlyList<string> CookieDictionaryRequest { get; internal set; }
    public string SslCertificateData { get; internal set; }

    public WaterfallRequestResultModel()
    {
        this.CookieDictionary = [];
        this.CookieDictionaryRequest = [];
    }
}
