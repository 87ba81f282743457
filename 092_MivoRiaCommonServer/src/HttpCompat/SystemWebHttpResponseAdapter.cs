/*
 * Adapts a System.Web HttpResponse to IHttpResponseAdapter by forwarding headers, status, content
 * type and body writes to the wrapped response. Most methods run synchronously and return already
 * completed tasks. The exception is the byte write, which returns the output stream's own
 * WriteAsync task. RedirectTemporary ends the response, so it has to be the last call made on it.
 */
using System.Threading.Tasks;
using System.IO;
using System;
using HttpResponse = System.Web.HttpResponse;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Encapsulates the .Net Framework Classic HttpResponse class making it testable, specifically for agent ModuleJoin server logic.
    /// </summary>
    public struct SystemWebHttpResponseAdapter : IHttpResponseAdapter
    {
        /// <summary>
        /// The HttpResponse instance to wrap.
        /// </summary>
        private readonly HttpResponse _httpResponse;

        ///<inheritdoc />
        public Stream Body { get { return _httpResponse.OutputStream; } }

        ///<inheritdoc />
        public long ContentLength { get { long length; return long.TryParse(_httpResponse.Headers["Content-Length"], out length) ? length : 0; } }

        ///<inheritdoc />
        public string ContentType { get { return _httpResponse.ContentType; } set { _httpResponse.ContentType = value; } }

        ///<inheritdoc />
        public string Location { get { return _httpResponse.RedirectLocation; } set { _httpResponse.RedirectLocation = value; } }

        ///<inheritdoc />
        public int StatusCode { get { return _httpResponse.StatusCode; } set { _httpResponse.StatusCode = value; } }

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        /// <param name="systemWebHttpResponse">The System.Web (.NET Framework Classic) HTTP response object.</param>
        public SystemWebHttpResponseAdapter(HttpResponse systemWebHttpResponse)
        {
            _httpResponse = systemWebHttpResponse;
        }

        ///<inheritdoc />
        public string[] GetHeaderValues(string headerName)
        {
            // NameValueCollection.GetValues returns null when the header is absent, and that null
            // reaches callers unchanged.
            return _httpResponse.Headers.GetValues(headerName);
        }

        ///<inheritdoc />
        public Task SendFileAsync(string filePath, long offset, long length)
        {
            // TransmitFile runs synchronously here, so its exceptions come from this call rather
            // than from awaiting the returned task, which is already complete.
            _httpResponse.TransmitFile(filePath, offset, length);

            return Task.CompletedTask;
        }

        ///<inheritdoc />
        public void SetHeader(string headerName, string value)
        {
            _httpResponse.Headers[headerName] = value;
        }

        /// <inheritdoc />
        public void AddCookie(HttpCookie cookie)
        {
            throw new NotImplementedException("Functionality not implemented for Agent.");
        }

        ///<inheritdoc />
        public Task WriteAsync(string content, string contentType)
        {
            _httpResponse.ContentType = contentType;
            _httpResponse.Write(content);

            return Task.CompletedTask;
        }

        ///<inheritdoc />
        public Task WriteAsync(byte[] content, string contentType)
        {
            _httpResponse.ContentType = contentType;
            var contentLength = content?.Length ?? 0;

            // Null or empty content skips the stream write, yet the content type has already been
            // changed above.
            if (contentLength == 0)
                return Task.CompletedTask;

            return _httpResponse.OutputStream.WriteAsync(content, 0, content.Length);
        }

        ///<inheritdoc />
        public void RemoveHeader(string headerName)
        {
            _httpResponse.Headers.Remove(headerName);
        }

        ///<inheritdoc />
        public void RedirectTemporary(string redirectLocation)
        {
            // The status and RedirectLocation are set before End, because End stops further
            // processing of the request and nothing after it runs.
            _httpResponse.StatusCode = 307;
            _httpResponse.RedirectLocation = redirectLocation;
            _httpResponse.End();
        }
    }
}
