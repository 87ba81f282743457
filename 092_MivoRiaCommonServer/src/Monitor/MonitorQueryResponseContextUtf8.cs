/*
 * Wraps another monitor response context and forwards every call to it unchanged, except
 * SetContentType, which always passes "utf-8" as the charset whatever the caller gives.
 */
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Monitor
{
    internal class MonitorQueryResponseContextUtf8 : IMonitorQueryResponseContext
    {
        private IMonitorQueryResponseContext _responseContext;

        public MonitorQueryResponseContextUtf8(IMonitorQueryResponseContext responseContext)
        {
            _responseContext = responseContext;
        }

        public string RequestHost => _responseContext.RequestHost;

        public void SetHeader(string name, string value)
        {
            _responseContext.SetHeader(name, value);
        }

        public void SetContentType(string mimeType, string charset = "utf-8")
        {
            _responseContext.SetContentType(mimeType, "utf-8");
        }

        public void SetStatusCode(int statusCode)
        {
            _responseContext.SetStatusCode(statusCode);
        }

        public void Redirect(string url)
        {
            _responseContext.Redirect(url);
        }
    }
}
