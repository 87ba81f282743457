/*
 * Holds the outcome of one HTTP call to a core server (transport success, status code, headers,
 * final endpoint, status text and any transport exception) and derives a core status from "CPS"
 * response headers. The constructor computes CoreResponseStatus and CpsStatusCode from the
 * response headers, so CoreResponseSucceeded needs both transport success and a Normal core
 * status.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal sealed class CoreServerResponse
{
    private const string CpsHeaderName = "CPS";

    public bool Succeeded { get; }

    public CoreResponseStatus CoreResponseStatus { get; }

    public bool CoreResponseSucceeded =>
        Succeeded && CoreResponseStatus == CoreResponseStatus.Normal;

    public HttpStatusCode? HttpStatusCode { get; }

    public Uri FinalEndpoint { get; }

    public string Status { get; }

    public Exception TransportException { get; }

    public IReadOnlyList<KeyValuePair<string, string>> HttpRequestHeaders { get; }

    public IReadOnlyList<KeyValuePair<string, string>> HttpResponseHeaders { get; }

    public int? CpsStatusCode { get; }

    public CoreServerResponse(
        bool succeeded,
        HttpStatusCode? httpStatusCode,
        IReadOnlyList<KeyValuePair<string, string>> httpRequestHeaders,
        IReadOnlyList<KeyValuePair<string, string>> httpResponseHeaders,
        Uri finalEndpoint,
        string status,
        Exception transportException = null)
    {
        Succeeded = succeeded;
        HttpStatusCode = httpStatusCode;
        HttpRequestHeaders = httpRequestHeaders;
        HttpResponseHeaders = httpResponseHeaders;
        FinalEndpoint = finalEndpoint;
        Status = status;
        TransportException = transportException;
        (CoreResponseStatus, CpsStatusCode) = ExtractCoreResponseStatus(httpResponseHeaders);
    }

    /// <summary>
    /// Null headers leave the status Normal with no code. Each header named CPS, matched
    /// case-insensitively, is checked: "0" changes nothing, an unparsable value sets Warning
    /// without a code, and any other integer sets Warning while only the first such code is kept.
    /// For example CPS values "0", "17", "5" give Warning with code 17.
    /// </summary>
    private static (CoreResponseStatus CoreResponseStatus, int? CpsStatusCode) ExtractCoreResponseStatus(
        IReadOnlyList<KeyValuePair<string, string>> httpResponseHeaders)
    {
        var coreResponseStatus = CoreResponseStatus.Normal;
        int? cpsStatusCode = null;

        if (httpResponseHeaders == null)
            return (coreResponseStatus, cpsStatusCode);

        foreach (var header in httpResponseHeaders)
        {
            if (!string.Equals(header.Key, CpsHeaderName, StringComparison.OrdinalIgnoreCase))
                continue;

            if (!int.TryParse(header.Value?.Trim(), out var statusCode))
            {
                coreResponseStatus = CoreResponseStatus.Warning;
            }
            else if (statusCode != 0)
            {
                coreResponseStatus = CoreResponseStatus.Warning;
                cpsStatusCode ??= statusCode;
            }
        }

        return (coreResponseStatus, cpsStatusCode);
    }
}
