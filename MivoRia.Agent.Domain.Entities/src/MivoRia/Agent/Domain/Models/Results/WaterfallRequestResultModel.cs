/*
 * One network request in a browser step's waterfall: its URL, timing phases, connection and
 * protocol details, headers, body and compression flags. WaterfallIndex identifies the request,
 * while WaterfallIndexInitiator and WaterfallIndexParent hold the indexes of other entries, so
 * related requests can be linked across the list.
 */
using System.Net;
using System.Net.Http;

namespace MivoRia.Agent.Domain.Models.Results;

public class WaterfallRequestResultModel
{
    public ushort WaterfallIndex { get; internal set; }
    /// <summary>
    /// Name holds the request URL as a Uri. It starts as null and must be set.
    /// </summary>
    public Uri Name { get; internal set; } = null!;
    public DateTime? StartedDateTime { get; internal set; }
    /// <summary>
    /// The phases mirror the HAR timing layout (blocked, dns, connect, ssl, send, wait, receive).
    /// Each is nullable, so an unmeasured phase is null rather than zero.
    /// </summary>
    public int? StartTimeMSec { get; internal set; }
    public int? BlockedTimeMSec { get; internal set; }
    public int? DnsTimeMSec { get; internal set; }
    public int? ConnectTimeMSec { get; internal set; }
    public int? SslTimeMSec { get; internal set; }
    public int? SendTimeMSec { get; internal set; }
    public int? WaitTimeMSec { get; internal set; }
    public int? ReceiveTimeMSec { get; internal set; }
    public IPAddress? Address { get; internal set; }
    public short? ConnectionIndex { get; internal set; }
    public bool? IsCached { get; internal set; }
    public ushort? WaterfallIndexInitiator { get; internal set; }
    public ushort? WaterfallIndexParent { get; internal set; }
    public byte? RedirectLevel { get; internal set; }
    /// <summary>
    /// MethodType starts as null, so it must be assigned like Name.
    /// </summary>
    public HttpMethod MethodType { get; internal set; } = null!;
    public HttpStatusCode ReturnCode { get; internal set; }
    /// <summary>
    /// The HTTP version is spread over three separate nullable flags rather than one value, so an
    /// unknown version can leave all three null.
    /// </summary>
    public bool? IsHttpVersion1Point1 { get; internal set; }
    public bool? IsHttpVersion2 { get; internal set; }
    public bool? IsHttpVersion3 { get; internal set; }
    public int? ErrorCode { get; internal set; }
    public string? BrowserErrorString { get; internal set; }
    public string? HttpRequestHeaders { get; internal set; }
    public byte[]? PostData { get; internal set; }
    public string? HttpResponseHeaders { get; internal set; }
    public short? HeaderBytes { get; internal set; }
    public string? ContentType { get; internal set; }
    /// <summary>
    /// The body can be kept as text in HttpResponseContent or as raw bytes in
    /// HttpResponseContentBinary.
    /// </summary>
    public string? HttpResponseContent { get; internal set; }
    public byte[]? HttpResponseContentBinary { get; internal set; }
    public int? ContentBytes { get; internal set; }
    public int? ContentBytesDecompressed { get; internal set; }
    public bool? IsBrotli { get; internal set; }
    public bool? IsGzipped { get; internal set; }
    public bool? IsDeflated { get; internal set; }
    public bool? IsKeepAlive { get; internal set; }
    /// <summary>
    /// CookieDictionaryRequest holds the request-side cookie strings and CookieDictionary the other
    /// set. Both start as empty lists.
    /// </summary>
    public IReadOnlyList<string> CookieDictionary { get; internal set; } = Array.Empty<string>();
    public IReadOnlyList<string> CookieDictionaryRequest{ get;internal set; } = Array.Empty<string>();
    public string? SslCertificateData { get; internal set; }
}
