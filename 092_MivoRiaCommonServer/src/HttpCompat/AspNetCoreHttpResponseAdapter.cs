using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Encapsulates the .NET Core HttpResponse class making it testable.
    /// </summary>
    public struct AspNetCoreHttpResponseAdapter : IHttpResponseAdapter
    {
        /// <summary>
        /// The HttpResponse instance to wrap.
        /// </summary>
        private readonly HttpResponse _httpResponse;

        ///<inheritdoc />
        public Stream Body { get { return _httpResponse.Body; } }

        ///<inheritdoc />
        public long ContentLength { get { return _httpResponse.ContentLength ?? 0; } }

        ///<inheritdoc />
        public string ContentType { get { return _httpResponse.ContentType; } set { _httpResponse.ContentType = value; } }

        ///<inheritdoc />
        public string Location { get { return _httpResponse.Headers["Location"]; } set { SetHeader("Location", value); } }

        ///<inheritdoc />
        public int StatusCode { get { return _httpResponse.StatusCode; } set { _httpResponse.StatusCode = value; } }

        /// <summary>
        /// Instantiates a new instance.
        /// </summary>
        /// <param name="aspNetCoreHttpResponse">The Microsoft .Net Core or .Net Standard 2.0 HTTP response object.</param>
        public AspNetCoreHttpResponseAdapter(HttpResponse aspNetCoreHttpResponse)
        {
            // The response is held, not copied, so every getter and setter reads and writes the
            // live ASP.NET Core response.
            _httpResponse = aspNetCoreHttpResponse;
        }

        ///<inheritdoc />
        public string[] GetHeaderValues(string headerName)
        {
            // StringValues converts implicitly to string[]; a missing header yields an empty
            // StringValues, which converts to null rather than an empty array.
            return _httpResponse.Headers[headerName];
        }

        ///<inheritdoc />
        public Task SendFileAsync(string filePath, long offset, long length)
        {
            return _httpResponse.SendFileAsync(filePath, offset, length);
        }

        ///<inheritdoc />
        public void SetHeader(string headerName, string value)
        {
            // Assigning through the indexer replaces every existing value for the header with this
            // single one.
            _httpResponse.Headers[headerName] = value;
        }

        /// <inheritdoc />
        public void AddCookie(HttpCookie cookie)
        {
            // The cookie's DateTime is converted to a DateTimeOffset here, and an unset one gives a
            // session cookie; Path, Domain and HttpOnly keep their CookieOptions defaults.
            var options = new CookieOptions {
                    Expires = cookie.Expires == default ? (DateTimeOffset?)null : cookie.Expires,
                    Secure = cookie.Secure
            };

            // The local SameSiteMode enum is mapped member by member. Any other value falls
            // through, leaving the ASP.NET Core default in place.
            switch (cookie.SameSite)
            {
                case SameSiteMode.None:
                    options.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.None;
                    break;
                case SameSiteMode.Lax:
                    options.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
                    break;
                case SameSiteMode.Strict:
                    options.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Strict;
                    break;
            }

            _httpResponse.Cookies.Append(cookie.Name, cookie.Value, options);
        }

        ///<inheritdoc />
        public Task WriteAsync(string content, string contentType)
        {
            // The content type must be set before the write starts the response, because headers
            // cannot change once the body has begun.
            _httpResponse.ContentType = contentType;
            return _httpResponse.WriteAsync(content);
        }

        ///<inheritdoc />
        public Task WriteAsync(byte[] content, string contentType)
        {
            _httpResponse.ContentType = contentType;
            // A null or empty array writes nothing, but the content type is still set.
            var contentLength = content?.Length ?? 0;
            if (contentLength == 0) return Task.CompletedTask;
            return _httpResponse.Body.WriteAsync(content, 0, content.Length);
        }

        ///<inheritdoc />
        public void RemoveHeader(string headerName)
        {
            _httpResponse.Headers.Remove(headerName);
        }

        ///<inheritdoc />
        public void RedirectTemporary(string redirectLocation)
        {
            // Redirect stamps its own status code and the Location header, so the 307 is set
            // after it.
            _httpResponse.Redirect(redirectLocation);
            _httpResponse.StatusCode = 307;
        }
    }
}
