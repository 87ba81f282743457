/*
 * Wraps another monitor query response context and forwards each member to it unchanged, except
 * that the content type always goes out with a utf-8 charset.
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
        public string RequestHost { get => _responseContext.RequestHost; }

        public void SetHeader(string name, string value) => _responseContext.SetHeader(name, value);

        /// <summary>
        /// The charset argument is ignored, so SetContentType("text/plain", "latin1") reaches the
        /// wrapped context as ("text/plain", "utf-8").
        /// </summary>
        public void SetContentType(string mimeType, string charset = "utf-8") => _responseContext.SetContentType(mimeType, "utf-8");

        public void SetStatusCode(int statusCode) => _responseContext.SetStatusCode(statusCode);

        public void Redirect(string url) => _responseContext.Redirect(url);
    }
}
