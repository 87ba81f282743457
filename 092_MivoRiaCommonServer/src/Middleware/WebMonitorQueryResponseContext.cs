/*
 * Adapts IMonitorQueryResponseContext onto an ASP.NET Core HttpResponse, applying every call
 * directly to that response.
 */
using MivoRia.Common.Interfaces.Core;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.Middleware
{
    internal class WebMonitorQueryResponseContext : IMonitorQueryResponseContext
    {
        private HttpResponse _httpResponse;
        public WebMonitorQueryResponseContext(HttpResponse httpResponse)
        {
            _httpResponse = httpResponse;
        }

        public string RequestHost
        {
            get
            {
                // Host.Host excludes the port, e.g. "name:8080" yields "name".
                return _httpResponse.HttpContext?.Request?.Host.Host;
            }
        }

        public void SetHeader(string name, string value)
        {
            // Replaces any existing value for that header.
            _httpResponse.Headers[name] = value;
        }

        public void SetContentType(string mimeType, string charset = "utf-8")
        {
            // SetContentType("application/json") produces "application/json;charset=utf-8",
            // overwriting any earlier type.
            _httpResponse.ContentType = $"{mimeType};charset={charset}";
        }

        public void SetStatusCode(int statusCode)
        {
            _httpResponse.StatusCode = statusCode;
        }

        public void Redirect(string url)
        {
            // Sets status 302 and the Location header.
            _httpResponse.Redirect(url);
        }
    }
}
