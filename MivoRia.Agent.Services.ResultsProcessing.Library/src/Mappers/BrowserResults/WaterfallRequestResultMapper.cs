/*
 * Converts one waterfall metric item, a key-value bag describing a single request, into a
 * WaterfallRequestResultModel. MapInto reads a required URL and optional method, protocol version,
 * status and timings by fixed keys. It rebuilds request and response header text, either from
 * encoded buffers or from header pair lists via FormatHeaders. It then derives cookies, header
 * size and body sizes from that text and the raw values. Map only creates a fresh model and
 * delegates to MapInto.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

internal class WaterfallRequestResultMapper : IMapper<IMetricItem, WaterfallRequestResultModel>
{
    /// <summary>
    /// Holds the values needed to synthesize an HTTP start line when a header list lacks one.
    /// IsRequest selects a request line (method, path, version) or a status line (version, code,
    /// text).
    /// </summary>
    private readonly struct HeaderContext(bool isRequest,
        HttpMethod method,
        HttpProtocolVersion protocolVersion,
        HttpStatusCode statusCode,
        string? statusText,
        System.Uri? uri)
    {
        public bool IsRequest { get; } = isRequest;
        public HttpMethod Method { get; } = method;
        public HttpProtocolVersion ProtocolVersion { get; } = protocolVersion;
        public HttpStatusCode StatusCode { get; } = statusCode;
        public string? StatusText { get; } = statusText;
        public System.Uri? Uri { get; } = uri;
    }

    private const string CrLf = "\r\n";
    /// <summary>
    /// This array is indexed by the numeric value of HttpProtocolVersion. It supplies the version
    /// token for a synthesized start line and for spotting an existing one. A value outside 0 to 6
    /// throws IndexOutOfRangeException.
    /// </summary>
    private static readonly string[] HttpVersions = ["HTTP/1.0", "HTTP/1.0", "HTTP/1.1", "HTTP/2", "HTTP/1.1", "HTTP/2", "HTTP/3"];
    /// <summary>
    /// Multiline makes ^ and $ anchor at each header line. Because . also matches the \r of a CRLF
    /// ending, captured values carry a trailing \r, which ExtractCookies removes with Trim.
    /// </summary>
    private static readonly Regex ResponseCookieHeader = new("^Set-Cookie:\\s*(.+)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    private static readonly Regex RequestCookieHeader = new("^Cookie:\\s*(.+)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    private readonly IValueConverter<EncodedDataBuffer, string> _encodedDataBufferTextConverter;

    public WaterfallRequestResultMapper(IValueConverter<EncodedDataBuffer, string> encodedDataBufferTextConverter)
    {
        System.ArgumentNullException.ThrowIfNull(encodedDataBufferTextConverter);
        _encodedDataBufferTextConverter = encodedDataBufferTextConverter;
    }

    public WaterfallRequestResultModel Map(IMetricItem source)
    {
        ValidateMetricItem(source);

        WaterfallRequestResultModel destination = new();
        MapInto(source, destination);
        return destination;
    }

    public void MapInto(IMetricItem source,
        WaterfallRequestResultModel destination)
    {
        ValidateMetricItem(source);
        System.ArgumentNullException.ThrowIfNull(destination);

        IReadOnlyDictionary<string, object> metricData = source.MetricData;
        // The URL is the only required value; it becomes the model's Name and the path of a
        // synthesized request line.
        if (!MappingValueExtractor.TryGet(metricData, "common.results.waterfall.url", out System.Uri? url))
        {
            throw new System.ArgumentException("A waterfall metric item must include a URI.", nameof(source));
        }

        // A method that is absent or stored as null falls back to GET.
        HttpMethod method = MappingValueExtractor.TryGet(metricData, "common.results.waterfall.protocol.http-method", out HttpMethod? parsedMethod) &&
                            parsedMethod is not null
                ? parsedMethod
                : HttpMethod.Get;
        HttpProtocolVersion protocolVersion = MappingValueExtractor.Get<HttpProtocolVersion>(metricData, "common.results.waterfall.protocol.http-version");
        HttpStatusCode returnCode = MappingValueExtractor.Get<HttpStatusCode>(metricData, "common.results.waterfall.protocol.http-status-code");
        string? statusText = MappingValueExtractor.Get<string>(metricData, "common.results.waterfall.protocol.status-text");
        // Request and response headers share the version, status and status text. Only the request
        // context carries the real method and URL, because only a request line uses them.
        string? requestHeaders = ResolveHeaders(metricData, "common.results.waterfall.request.headers.encoded-data", new HeaderContext(
            isRequest: true,
            method: method,
            protocolVersion: protocolVersion,
            statusCode: returnCode,
            statusText: statusText,
            uri: url));
        string? responseHeaders = ResolveHeaders(metricData, "common.results.waterfall.response.headers.encoded-data", new HeaderContext(
            isRequest: false,
            method: HttpMethod.Get,
            protocolVersion: protocolVersion,
            statusCode: returnCode,
            statusText: statusText,
            uri: null));
        ResolveResponseBody(metricData,
            out string? httpResponseContent,
            out byte[]? binaryContent,
            out int? contentBytes,
            out int? contentBytesDecompressed);

        destination.Name = url;
        destination.Address = MappingValueExtractor.Get<IPAddress>(metricData, "common.results.host.address");
        destination.BlockedTimeMSec = MappingValueExtractor.Get<int?>(metricData, "web.results.waterfall.blocked.ms");
        destination.BrowserErrorString = MappingValueExtractor.Get<string>(metricData, "common.results.waterfall.error-details");
        destination.ConnectTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.connect.ms");
        destination.ConnectionIndex = (short?)MappingValueExtractor.Get<ConnectionId>(metricData, "common.results.waterfall.connection-id");
        destination.ContentBytes = contentBytes;
        destination.ContentBytesDecompressed = contentBytesDecompressed;
        destination.ContentType = MappingValueExtractor.Get<string>(metricData, "common.results.waterfall.content-type");
        // Cookies are read from the rebuilt header text, so none are found when that text is null
        // or empty. Request cookies come from Cookie lines and response cookies from Set-Cookie
        // lines.
        destination.CookieDictionary = ExtractCookies(responseHeaders, ResponseCookieHeader);
        destination.CookieDictionaryRequest = ExtractCookies(requestHeaders, RequestCookieHeader);
        destination.DnsTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.dns.ms");
        destination.ErrorCode = MappingValueExtractor.Get<int?>(metricData, "common.results.waterfall.error-code");
        destination.HttpRequestHeaders = requestHeaders;
        destination.HttpResponseContent = httpResponseContent;
        destination.HttpResponseContentBinary = binaryContent;
        destination.HttpResponseHeaders = responseHeaders;
        // This runs after the response headers are rebuilt, because its fallback counts the UTF-8
        // bytes of that text.
        destination.HeaderBytes = ResolveHeaderBytes(metricData, responseHeaders);
        destination.IsCached = MappingValueExtractor.Get<bool?>(metricData, "common.results.waterfall.flag.content-is-cached.boolean");
        // Each version flag is either true or null, never false, so at most one of the three is
        // set.
        destination.IsHttpVersion1Point1 = protocolVersion == HttpProtocolVersion.Http1 ? true : null;
        destination.IsHttpVersion2 = protocolVersion == HttpProtocolVersion.Http2 ? true : null;
        destination.IsHttpVersion3 = protocolVersion == HttpProtocolVersion.Http3 ? true : null;
        destination.MethodType = method;
        destination.ReceiveTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.receive.ms");
        destination.ReturnCode = returnCode;
        destination.SendTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.send.ms");
        destination.SslTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.ssl.ms");
        destination.StartTimeMSec = MappingValueExtractor.Get<int?>(metricData, "web.results.waterfall.start.ms");
        destination.WaitTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.wait.ms");
        destination.WaterfallIndexInitiator = MappingValueExtractor.Get<ushort?>(metricData, "common.results.waterfall.initiator-index.number");
        destination.WaterfallIndexParent = MappingValueExtractor.Get<ushort?>(metricData, "common.results.waterfall.parent-index.number");
    }

    /// <summary>
    /// Returns null when the key is missing or holds an unrecognized type. An EncodedDataBuffer
    /// gives the converter's text, and a list of name-value pairs gives FormatHeaders output, which
    /// is an empty string for an empty list.
    /// </summary>
    private string? ResolveHeaders(IReadOnlyDictionary<string, object> metricData,
        string key,
        HeaderContext context)
    {
        if (!metricData.TryGetValue(key, out object? value))
        {
            return null;
        }

        if (value is EncodedDataBuffer buffer)
        {
            return _encodedDataBufferTextConverter.Convert(buffer);
        }

        return value is IList<KeyValuePair<string, string>> headers ? FormatHeaders(headers, context) : null;
    }

    /// <summary>
    /// Size precedence: a body sets both sizes to the decoded text length in chars or its byte
    /// count; a file-path body, or no body, takes the uncompressed size. A compressed size, when
    /// present, always replaces ContentBytes. Example: no body, uncompressed 5000 and compressed
    /// 1200 give ContentBytes 1200 and ContentBytesDecompressed 5000.
    /// </summary>
    private void ResolveResponseBody(IReadOnlyDictionary<string, object> metricData,
        out string? content,
        out byte[]? binaryContent,
        out int? contentBytes,
        out int? contentBytesDecompressed)
    {
        bool hasUncompressedSize = MappingValueExtractor.TryGet(metricData, "common.results.waterfall.content-byte-len-uncompressed.number", out int contentByteLength);
        bool hasCompressedSize = MappingValueExtractor.TryGet(metricData, "common.results.waterfall.content-byte-len-compressed.number", out int contentByteLengthCompressed);
        // The encoded-data key is tried first, and the file-path key only when it is absent. A
        // value that is neither a buffer nor bytes leaves the decoded size null.
        bool hasBody = metricData.TryGetValue("common.results.waterfall.response.body.encoded-data", out object? bodyValue)
                       || metricData.TryGetValue("common.results.waterfall.response.body.encoded-data-filepath", out bodyValue);

        content = null;
        binaryContent = null;
        contentBytes = null;
        contentBytesDecompressed = null;

        if (hasBody)
        {
            int? decodedContentBytes = null;
            if (bodyValue is EncodedDataBuffer encodedBuffer)
            {
                content = _encodedDataBufferTextConverter.Convert(encodedBuffer);
                // A null conversion result counts as zero length rather than falling back to the
                // reported uncompressed size.
                decodedContentBytes = content?.Length ?? 0;
            }
            else if (TryGetBytes(bodyValue, out byte[]? bytes))
            {
                binaryContent = bytes;
                decodedContentBytes = bytes!.Length;
            }

            // If a body key exists but its value is neither form and no uncompressed size is
            // present, both sizes stay null unless a compressed size follows.
            contentBytes = decodedContentBytes ?? (hasUncompressedSize ? contentByteLength : null);
            contentBytesDecompressed = contentBytes;
        }
        else if (hasUncompressedSize)
        {
            contentBytes = contentByteLength;
            contentBytesDecompressed = contentByteLength;
        }

        if (hasCompressedSize)
        {
            contentBytes = contentByteLengthCompressed;
        }
    }

    /// <summary>
    /// Takes an explicit header length value first, then the raw byte count of an encoded buffer,
    /// then the UTF-8 byte count of the formatted header text. That text includes any synthesized
    /// start line and the closing blank line. Each result is clamped to the short range, so 40000
    /// becomes 32767.
    /// </summary>
    private static short? ResolveHeaderBytes(IReadOnlyDictionary<string, object> metricData,
        string? responseHeaders)
    {
        if (MappingValueExtractor.TryGet(metricData, "common.results.waterfall.response.headers.length.number", out long headerLength))
        {
            return ClampToShort(headerLength);
        }

        if (metricData.TryGetValue("common.results.waterfall.response.headers.encoded-data", out object? value))
        {
            if (value is EncodedDataBuffer buffer)
            {
                return ClampToShort(buffer.Data.Count);
            }

            if (value is IList<KeyValuePair<string, string>> && responseHeaders is not null)
            {
                return ClampToShort(Encoding.UTF8.GetByteCount(responseHeaders));
            }
        }

        return null;
    }

    /// <summary>
    /// Builds CRLF-separated header text ending with an extra blank line. A first pair with an
    /// empty key is a raw start line and is written as its value alone. Otherwise a start line is
    /// synthesized ahead of all pairs, each written as "Key: Value". Example: a response list
    /// [("Content-Type", "text/html")] with status 404 and text "Not Found" yields the version
    /// token followed by "404 NOT FOUND", then "Content-Type: text/html", then a blank line.
    /// </summary>
    private static string FormatHeaders(IList<KeyValuePair<string, string>> headers,
        HeaderContext context)
    {
        if (headers is null || headers.Count == 0)
        {
            return string.Empty;
        }

        StringBuilder sb = new();
        bool firstHeaderIsRaw = headers[0].Key == string.Empty;
        if (firstHeaderIsRaw)
        {
            sb.Append($"{headers[0].Value}{CrLf}");
        }
        else
        {
            string? headerLine = CreateMessageLine(headers[0], context!);
            // CreateMessageLine returns null when the first pair already starts with the method or
            // version token, and then no start line is added. The pair itself is still written
            // below as a normal header.
            if (!string.IsNullOrEmpty(headerLine))
            {
                sb.Append($"{headerLine}{CrLf}");
            }
        }

        IEnumerable<KeyValuePair<string, string>> remainingHeaders = firstHeaderIsRaw ? headers.Skip(1) : headers;
        foreach (KeyValuePair<string, string> header in remainingHeaders)
        {
            sb.Append($"{header.Key}: {header.Value}{CrLf}");
        }

        return sb.Length > 0 ? sb.Append(CrLf).ToString() : string.Empty;
    }

    private static string? CreateMessageLine(KeyValuePair<string, string> firstHeader,
        HeaderContext context)
    {
        string protocolVersion = HttpVersions[(int)context.ProtocolVersion];
        if (context.IsRequest)
        {
            string method = context.Method!.Method.ToUpperInvariant();
            if (StartsWithToken(firstHeader, method))
            {
                return null;
            }

            // Uri.AbsolutePath excludes the host and query string, so neither appears in the
            // synthesized request line.
            return $"{method} /{context.Uri?.AbsolutePath} {protocolVersion}";
        }

        if (StartsWithToken(firstHeader, protocolVersion))
        {
            return null;
        }

        // The status text is upper-cased and may be missing, which leaves a trailing space after
        // the numeric code.
        return $"{protocolVersion} {(int)context.StatusCode!} {context.StatusText?.ToUpperInvariant()}";
    }

    /// <summary>
    /// Checks both the key and the value of the pair, ignoring leading whitespace and case under
    /// the current culture. So "get /x" stored in either part matches the token GET.
    /// </summary>
    private static bool StartsWithToken(KeyValuePair<string, string> header,
        string token)
    {
        return header.Key.TrimStart().StartsWith(token, System.StringComparison.CurrentCultureIgnoreCase) ||
               header.Value.TrimStart().StartsWith(token, System.StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// A byte array is returned as the same instance, while any other read-only byte list is copied
    /// into a new array. The array test comes first, so an array is never copied.
    /// </summary>
    private static bool TryGetBytes(object? value,
        out byte[]? bytes)
    {
        if (value is byte[] rawBytes)
        {
            bytes = rawBytes;
            return true;
        }

        if (value is IReadOnlyList<byte> byteList)
        {
            bytes = [.. byteList];
            return true;
        }

        bytes = null;
        return false;
    }

    /// <summary>
    /// Clamps before casting, so out-of-range lengths saturate instead of wrapping; -70000 becomes
    /// -32768.
    /// </summary>
    private static short ClampToShort(long value) => (short)System.Math.Clamp(value, short.MinValue, short.MaxValue);

    /// <summary>
    /// Returns one entry per matching header line, with the captured value trimmed. Null or empty
    /// text gives an empty list, and duplicate cookies are kept in order.
    /// </summary>
    private static IReadOnlyList<string> ExtractCookies(string? headers,
        Regex cookieHeader)
    {
        if (string.IsNullOrEmpty(headers))
        {
            return [];
        }

        return [.. cookieHeader.Matches(headers).Select(match => match.Groups[1].Value.Trim())];
    }

    /// <summary>
    /// Map and MapInto both call this, so a null item or a null MetricData dictionary fails with
    /// ArgumentNullException before any key is read.
    /// </summary>
    private static void ValidateMetricItem(IMetricItem? metricItem)
    {
        System.ArgumentNullException.ThrowIfNull(metricItem);
        System.ArgumentNullException.ThrowIfNull(metricItem.MetricData, nameof(IMetricItem.MetricData));
    }
}
