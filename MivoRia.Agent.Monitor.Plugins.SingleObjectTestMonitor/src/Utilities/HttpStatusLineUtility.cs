/*
 * Parses an HTTP response status line into an HttpResponseStatus made of protocol version, status
 * code and reason text. When the line cannot be parsed, it logs the problem and returns null
 * instead of throwing. GetVersion normalises the version token before mapping it to
 * HttpProtocolVersion.
 */
using System.Text.RegularExpressions;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.DataTypes;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class HttpStatusLineUtility : IHttpStatusLineUtility, IDisposable
    {
        public const string Http2 = "Http2";
        public const string Http3 = "Http3";
        private readonly ILog _log;

        public HttpStatusLineUtility(ILoggerServices loggerServices)
        {
            ILog log = loggerServices?.GetLogger(GetType());
            if (log == null)
            {
                throw new ArgumentNullException(nameof(loggerServices));
            }
            _log = log;
        }

        public HttpResponseStatus SafeParseResponseStatusLine(string statusLine)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(statusLine))
                {
                    return null;
                }

                // Example: "HTTP/1.1 200 OK\r\n" trims to "HTTP/1.1 200 OK", giving version
                // "HTTP/1.1", code 200 and text "OK". "HTTP/2 204" has no second space, so the
                // code is the rest of the line and the text is empty.
                statusLine = statusLine.TrimEnd();
                // A line with no space makes this -1, so Substring throws and the catch returns
                // null.
                int statusCodeStartIndex = statusLine.IndexOf(' ');
                string version = statusLine.Substring(0, statusCodeStartIndex);

                statusLine = statusLine.Remove(0, statusCodeStartIndex).Trim();
                statusCodeStartIndex = statusLine.IndexOf(' ');
                string statusCodeString = statusCodeStartIndex == -1
                    ? statusLine : statusLine.Substring(0, statusCodeStartIndex);

                // A non-numeric code throws here and is also turned into null by the catch.
                int statusCode = int.Parse(statusCodeString);
                string statusTextString = statusCodeStartIndex == -1
                    ? string.Empty : statusLine.Remove(0, statusCodeStartIndex).Trim();

                return HttpResponseStatus.Create(GetVersion(version), statusCode, statusTextString);
            }
            catch (Exception exception)
            {
                _log.Error($"{nameof(HttpStatusLineUtility)}.{nameof(SafeParseResponseStatusLine)} - " +
                    $"Could not successfully parse the response status line {statusLine}{Environment.NewLine}{exception}");
                return null;
            }
        }

        private static HttpProtocolVersion GetVersion(string version)
        {
            var result = HttpProtocolVersion.Http1;
            // Removes every non-word character, so "HTTP/2" becomes "HTTP2" and matches Http2
            // without regard to case.
            version = Regex.Replace(version, @"[^\w\d]", string.Empty);
            if (version.Equals(Http3, StringComparison.InvariantCultureIgnoreCase))
            {
                return HttpProtocolVersion.Http3;
            }

            if (version.Equals(Http2, StringComparison.InvariantCultureIgnoreCase))
            {
                return HttpProtocolVersion.Http2;
            }

            // Other versions map only if the stripped text names an HttpProtocolVersion member;
            // anything else stays Http1.
            if (Enum.TryParse(version, ignoreCase: true, out HttpProtocolVersion parsedVal))
            {
                result = parsedVal;
            }

            return result;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
