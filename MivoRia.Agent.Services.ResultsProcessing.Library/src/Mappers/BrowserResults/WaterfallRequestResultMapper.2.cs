using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Mapping.Helpers;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.DataTypes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.BrowserResults;

/// <summary>
/// Maps <see cref="IMetricItem"/> to <see cref="WaterfallRequestResultModel"/> for waterfall results.
/// </summary>
internal class WaterfallRequestResultMapper : IMapper<IMetricItem, WaterfallRequestResultModel>
{
    private const string CrLf = "\r\n";
    /// <summary>
    /// Indexed by the numeric value of HttpProtocolVersion in CreateMessageLine, so this order must
    /// match that enum.
    /// </summary>
    private static readonly string[] HttpVersions = new[] { "HTTP/1.0", "HTTP/1.1", "HTTP/2", "HTTP/3" };

    private readonly IValueConverter<EncodedDataBuffer, string> _encodedDataBufferTextConverter;

    /// <summary>
    /// Initializes a new instance of the <see cref="WaterfallRequestResultMapper"/> class.
    /// </summary>
    /// <param name="encodedDataBufferTextConverter">Converts encoded data to text encoding.</param>
    public WaterfallRequestResultMapper(IValueConverter<EncodedDataBuffer, string> encodedDataBufferTextConverter)
    {
        ArgumentNullException.ThrowIfNull(encodedDataBufferTextConverter);

        _encodedDataBufferTextConverter = encodedDataBufferTextConverter;
    }

    /// <inheritdoc/>
    public WaterfallRequestResultModel Map(IMetricItem source)
    {
        ValidateMetricItem(source);
        var destination = new WaterfallRequestResultModel();
        MapInto(source, destination);

        return destination;
    }

    /// <inheritdoc/>
    public void MapInto(IMetricItem source, WaterfallRequestResultModel destination)
    {
        ValidateMetricItem(source);
        ArgumentNullException.ThrowIfNull(destination);

        IReadOnlyDictionary<string, object> metricData = source.MetricData;
        if (!MappingValueExtractor.TryGet(metricData, "common.results.waterfall.url", out Uri? uri))
        {
            // A waterfall entry must have a URI because it becomes the entry's Name and the
            // request line's path.
            throw new ArgumentException("A waterfall metric item must include a URI.", nameof(source));
        }

        // A missing or null method defaults to GET, so the synthesized request line always has a
        // method.
        HttpMethod methodType = MappingValueExtractor.TryGet(metricData, "common.results.waterfall.protocol.http-method", out HttpMethod method) && method != null ? method : HttpMethod.Get;
        HttpProtocolVersion protocolVersion = MappingValueExtractor.Get<HttpProtocolVersion>(metricData, "common.results.waterfall.protocol.http-version");
        HttpStatusCode statusCode = MappingValueExtractor.Get<HttpStatusCode>(metricData, "common.results.waterfall.protocol.http-status-code");
        string statusText = MappingValueExtractor.Get<string>(metricData, "common.results.waterfall.protocol.status-text");

        string requestHeaders = ResolveHeaders(metricData, "common.results.waterfall.request.headers.encoded-data", new HeaderContext(isRequest: true, method: methodType, protocolVersion: protocolVersion, statusCode: statusCode, statusText: statusText, uri: uri));
        // Response headers need no method or URI, so GET and a null URI are passed only to fill
        // the context.
        string responseHeaders = ResolveHeaders(metricData, "common.results.waterfall.response.headers.encoded-data", new HeaderContext(isRequest: false, method: HttpMethod.Get, protocolVersion: protocolVersion, statusCode: statusCode, statusText: statusText, uri: null));

        ResolveResponseBody(metricData, out string? responseContent, out byte[]? responseBinary, out int? contentBytes, out int? contentBytesDecompressed);

        destination.Name = uri;
        destination.Address = MappingValueExtractor.Get<IPAddress>(metricData, "common.results.host.address");
        destination.BlockedTimeMSec = MappingValueExtractor.Get<int?>(metricData, "web.results.waterfall.blocked.ms");
        destination.BrowserErrorString = MappingValueExtractor.Get<string>(metricData, "common.results.waterfall.error-details");
        destination.ConnectTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.connect.ms");
        // The connection id is cast to short, so a value outside the short range will not keep its
        // number.
        destination.ConnectionIndex = (short)MappingValueExtractor.Get<ConnectionId>(metricData, "common.results.waterfall.connection-id");
        destination.ContentBytes = contentBytes;
        destination.ContentBytesDecompressed = contentBytesDecompressed;
        destination.ContentType = MappingValueExtractor.Get<string>(metricData, "common.results.waterfall.content-type");
        destination.DnsTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.dns.ms");
        destination.ErrorCode = MappingValueExtractor.Get<int?>(metricData, "common.results.waterfall.error-code");
        destination.HttpRequestHeaders = requestHeaders;
        destination.HttpResponseContent = responseContent;
        destination.HttpResponseContentBinary = responseBinary;
        destination.HttpResponseHeaders = responseHeaders;
        // Header bytes are worked out from the formatted response headers, so that string must be
        // resolved first.
        destination.HeaderBytes = ResolveHeaderBytes(metricData, responseHeaders);
        destination.IsCached = MappingValueExtractor.Get<bool?>(metricData, "common.results.waterfall.flag.content-is-cached.boolean");
        // Each version flag is true or null, never false, so at most one of the three is set.
        destination.IsHttpVersion1Point1 = (protocolVersion == HttpProtocolVersion.V1) ? true : null;
        destination.IsHttpVersion2 = (protocolVersion == HttpProtocolVersion.V2) ? true : null;
        destination.IsHttpVersion3 = (protocolVersion == HttpProtocolVersion.V3) ? true : null;
        destination.MethodType = methodType;
        destination.ReceiveTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.receive.ms");
        destination.ReturnCode = statusCode;
        destination.SendTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.send.ms");
        destination.SslTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.ssl.ms");
        destination.StartTimeMSec = MappingValueExtractor.Get<int?>(metricData, "web.results.waterfall.start.ms");
        destination.WaitTimeMSec = MappingValueExtractor.Get<int?>(metricData, "common.results.metrics.wait.ms");
        destination.WaterfallIndexInitiator = MappingValueExtractor.Get<ushort?>(metricData, "common.results.waterfall.initiator-index.number");
        destination.WaterfallIndexParent = MappingValueExtractor.Get<ushort?>(metricData, "common.results.waterfall.parent-index.number");
    }

    /// <summary>
    /// Resolves header text from raw metric data.
    /// </summary>
    /// <param name="metricData">Metric data dictionary.</param>
    /// <param name="key">Data id key.</param>
    /// <param name="context">Header formatting context.</param>
    /// <returns>Formatted header string or null.</returns>
    private string? ResolveHeaders(IReadOnlyDictionary<string, object> metricData, string key, HeaderContext context)
    {
        if (!metricData.TryGetValue(key, out object? value))
        {
            return null;
        }

        if (value is EncodedDataBuffer buffer)
        {
            return _encodedDataBufferTextConverter.Convert(buffer);
        }

        if (value is IList<KeyValuePair<string, string>> headers)
        {
            return FormatHeaders(headers, context);
        }

        return null;
    }

    /// <summary>
    /// Resolves response body content with compression metadata.
    /// </summary>
    /// <param name="metricData">Metric data dictionary.</param>
    /// <param name="content">Response body content (if textual).</param>
    /// <param name="binaryContent">Response body content (if binary).</param>
    /// <param name="contentBytes">Response byte count.</param>
    /// <param name="contentBytesDecompressed">Decompressed byte count.</param>
    private void ResolveResponseBody(
        IReadOnlyDictionary<string, object> metricData,
        out string? content,
        out byte[]? binaryContent,
        out int? contentBytes,
        out int? contentBytesDecompressed)
    {
        bool hasOriginalLength = MappingValueExtractor.TryGet(metricData, "common.results.waterfall.content-byte-len-uncompressed.number", out int originalLength);
        bool hasCompressedLength = MappingValueExtractor.TryGet(metricData, "common.results.waterfall.content-byte-len-compressed.number", out int compressedLength);
        // An inline body is looked for first, and the file-path key is read only when it is
        // missing.
        bool hasDecodedBuffer = metricData.TryGetValue("common.results.waterfall.response.body.encoded-data", out object decodedBuffer)
                || metricData.TryGetValue("common.results.waterfall.response.body.encoded-data-filepath", out decodedBuffer);

        content = null;
        binaryContent = null;
        contentBytes = null;
        contentBytesDecompressed = null;

        if (hasDecodedBuffer)
        {
            // The decoded length stays unknown for a file-path entry, so its byte counts then come
            // from the uncompressed length when one is given.
            int? decodedLength = null;
            if (decodedBuffer is EncodedDataBuffer buffer)
            {
                content = _encodedDataBufferTextConverter.Convert(buffer);
                // The length is the count of decoded characters, not bytes, so multi-byte text
                // gives a lower count than its bytes.
                decodedLength = content?.Length ?? 0;
            }
            else if (TryGetBytes(decodedBuffer, out byte[] bytes))
            {
                binaryContent = bytes;
                decodedLength = bytes.Length;
            }

            contentBytes = decodedLength ?? (hasOriginalLength ? originalLength : null);
            contentBytesDecompressed = contentBytes;
        }
        else if (hasOriginalLength)
        {
            contentBytes = originalLength;
            contentBytesDecompressed = originalLength;
        }

        // A compressed length always overrides ContentBytes and leaves the decompressed count as
        // it was; for example, an uncompressed 5000 and compressed 1200 give 1200 and 5000.
        if (hasCompressedLength)
        {
            contentBytes = compressedLength;
        }
    }

    /// <summary>
    /// Resolves header byte counts from metric data or computed headers.
    /// </summary>
    /// <param name="metricData">Metric data dictionary.</param>
    /// <param name="responseHeaders">Formatted response headers.</param>
    /// <returns>Header byte count.</returns>
    private static short? ResolveHeaderBytes(IReadOnlyDictionary<string, object> metricData, string? responseHeaders)
    {
        // An explicit header length wins over any measured one.
        if (MappingValueExtractor.TryGet(metricData, "common.results.waterfall.response.headers.length.number", out long headerLength))
        {
            return ClampToShort(headerLength);
        }

        if (metricData.TryGetValue("common.results.waterfall.response.headers.encoded-data", out object rawHeaders))
        {
            if (rawHeaders is EncodedDataBuffer buffer)
            {
                // For raw buffers the encoded byte count is used, not the converted text length.
                return ClampToShort(buffer.Data.Count);
            }

            // For header pairs the UTF-8 byte count of the formatted text is used, which includes
            // the synthesized status line and the trailing blank line.
            if (rawHeaders is IList<KeyValuePair<string, string>>
                && responseHeaders is not null)
            {
                return ClampToShort(Encoding.UTF8.GetByteCount(responseHeaders));
            }
        }

        return null;
    }

    /// <summary>
    /// Formats headers into a CRLF-delimited string with a synthesized request/response line if needed.
    /// </summary>
    /// <param name="headers">Header pairs.</param>
    /// <param name="context">Header formatting context.</param>
    /// <returns>Formatted header string.</returns>
    private static string FormatHeaders(IList<KeyValuePair<string, string>> headers, HeaderContext context)
    {
        // Empty header lists give an empty string rather than a bare status line.
        if (headers is null || headers.Count == 0)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        // An empty first key marks a pre-built first line held in the value, written as given
        // and ended with CRLF.
        bool isComplete = headers[0].Key == string.Empty;
        if (isComplete)
        {
            builder.Append($"{headers[0].Value}{CrLf}");
        }
        else
        {
            string? line = CreateMessageLine(headers[0], context);
            if (!string.IsNullOrEmpty(line))
            {
                builder.Append($"{line}{CrLf}");
            }
        }

        // When no pre-built line exists, the first pair is also written as a normal header even
        // after a line was synthesized from it.
        IEnumerable<KeyValuePair<string, string>> remaining = isComplete ? headers.Skip(1) : headers;
        foreach (KeyValuePair<string, string> header in remaining)
        {
            builder.Append($"{header.Key}: {header.Value}{CrLf}");
        }

        // The final extra CRLF ends the header block with a blank line, as HTTP framing needs.
        return builder.Length > 0 ? builder.Append(CrLf).ToString() : string.Empty;
    }

    /// <summary>
    /// Creates the request/response line based on the first header entry.
    /// </summary>
    /// <param name="firstHeader">First header pair.</param>
    /// <param name="context">Header formatting context.</param>
    /// <returns>Request or response line, or null if already present.</returns>
    private static string? CreateMessageLine(KeyValuePair<string, string> firstHeader, HeaderContext context)
    {
        // Throws IndexOutOfRangeException when the version's numeric value is not a valid position
        // in HttpVersions.
        string httpVersion = HttpVersions[(int)context.ProtocolVersion];

        if (context.IsRequest)
        {
            string methodStr = context.Method.Method.ToUpper(CultureInfo.InvariantCulture);
            // When the first header already starts with the method, no request line is
            // synthesized.
            if (StartsWithToken(firstHeader, methodStr))
            {
                return null;
            }

            return $"{methodStr} {context.Uri?.AbsolutePath} {httpVersion}";
        }

        if (StartsWithToken(firstHeader, httpVersion))
        {
            return null;
        }

        // For example, version 1.1 with status 404 and text "Not Found" gives "HTTP/1.1 404 NOT
        // FOUND".
        return $"{httpVersion} {(int)context.StatusCode} {context.StatusText?.ToUpper(CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Determines whether a header pair begins with the specified token.
    /// </summary>
    /// <param name="header">Header pair.</param>
    /// <param name="token">Token to test.</param>
    /// <returns>True when the value starts with the token.</returns>
    private static bool StartsWithToken(KeyValuePair<string, string> header, string token)
    {
        // Either the key or the value can hold the line, because senders split it differently; the
        // match ignores case under the current culture.
        return header.Key.TrimStart().StartsWith(token, StringComparison.CurrentCultureIgnoreCase)
               || header.Value.TrimStart().StartsWith(token, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Attempts to extract a byte array from a generic object.
    /// </summary>
    /// <param name="value">Source value.</param>
    /// <param name="bytes">Resulting bytes.</param>
    /// <returns>True when bytes were extracted.</returns>
    private static bool TryGetBytes(object value, out byte[] bytes)
    {
        if (value is byte[] directBytes)
        {
            bytes = directBytes;
            return true;
        }

        if (value is IReadOnlyList<byte> byteList)
        {
            // Read-only byte lists are copied into a new array.
            bytes = byteList.ToArray();
            return true;
        }

        bytes = null;
        return false;
    }

    /// <summary>
    /// Clamps a long value into the signed short range.
    /// </summary>
    /// <param name="value">Value to clamp.</param>
    /// <returns>Clamped short value.</returns>
    private static short ClampToShort(long value) => (short)Math.Clamp(value, short.MinValue, short.MaxValue);

    /// <summary>
    /// Validates the metric item and throws an exception if invalid.
    /// </summary>
    /// <param name="metricItem">The metric item to validate.</param>
    private static void ValidateMetricItem(IMetricItem metricItem)
    {
        ArgumentNullException.ThrowIfNull(metricItem);
        ArgumentNullException.ThrowIfNull(metricItem.MetricData);
    }

    /// <summary>
    /// Contains parameters used for constructing query methods and header request/response lines across HTTP versions.
    /// </summary>
    private readonly struct HeaderContext
    {
        public HeaderContext(bool isRequest, HttpMethod method, HttpProtocolVersion protocolVersion, HttpStatusCode statusCode, string? statusText, Uri? uri)
        {
            IsRequest = isRequest;
            Method = method;
            ProtocolVersion = protocolVersion;
            StatusCode = statusCode;
            StatusText = statusText;
            Uri = uri;
        }

        /// <summary>
        /// Gets a value indicating whether the headers are request headers rather than response headers.
        /// </summary>
        public bool IsRequest { get; }

        /// <summary>
        /// Gets the HTTP method, used on version 1.1 requests.
        /// </summary>
        public HttpMethod Method { get; }

        /// <summary>
        /// Gets the HTTP version in use for this connection.
        /// </summary>
        public HttpProtocolVersion ProtocolVersion { get; }

        /// <summary>
        /// Gets the status code, used on version 1.1 and 2 responses.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets the status text, used on version 1.1 and 2 responses.
        /// </summary>
        public string? StatusText { get; }

        /// <summary>
        /// Gets the URI of the <see cref="Method"/>, used on version 1.1 requests.
        /// </summary>
        public Uri? Uri { get; }
    }
}
