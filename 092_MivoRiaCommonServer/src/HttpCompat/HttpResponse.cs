using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// A standard adapter around the "HttpResponse" class. Each class has it's own method and attribute 
    /// signatures that don't necessarily match and this wrapper provides consistency for all. (from System.Web.HttpResponse or Microsoft.AspNetCore.Http.HttpResponse)
    /// </summary>
    /// <typeparam name="T">Any IHttpResponseAdapter that can provide the missing pieces to the classes it's proxying for.</typeparam>
    public struct HttpResponse<T> where T : IHttpResponseAdapter
    {
        /// <summary>
        /// The response adapter.
        /// </summary>
        private T _responseAdapter;

        /// <summary>
        /// Simplifies the interface to the HTTP response but sometimes there is some underlying capability we need.
        /// </summary>
        public T ResponseAdapter
        {
            get { return _responseAdapter; }
        }

        ///<inheritdoc />
        public Stream Body { get { return _responseAdapter.Body; } }

        ///<inheritdoc />
        public long ContentLength { get { return _responseAdapter.ContentLength; } }

        ///<inheritdoc />
        public string ContentType { get { return _responseAdapter.ContentType; } set { _responseAdapter.ContentType = value; } }

        ///<inheritdoc />
        public string Location { get { return _responseAdapter.Location; } set { _responseAdapter.Location = value; } }

        ///<inheritdoc />
        public int StatusCode { get { return _responseAdapter.StatusCode; } set { _responseAdapter.StatusCode = value; } }

        /// <summary>
        /// Initializes a new instance of the HttpResponse class.
        /// </summary>
        /// <param name="responseAdapter">Any concrete type of IHttpResponseAdapter.</param>
        public HttpResponse(T responseAdapter)
        {
            _responseAdapter = responseAdapter;
        }

        /// <summary>
        /// Returns a copy of the HTTP output stream to get the contents of 
        /// it without affecting the current stream's position.
        /// </summary>
        public byte[] GetBodyBytes()
        {
            // The buffer copy is returned so callers never hold the live body stream.
            using (var stream = new MemoryStream())
            {
                Stream outputStream = _responseAdapter.Body;
                // The write position is saved and restored so later writes continue where they
                // left off. This needs a seekable body; ASP.NET Core's default body stream is not
                // seekable.
                long currentPosition = outputStream.Position;
                outputStream.Seek(0, SeekOrigin.Begin);
                outputStream.CopyTo(stream);
                outputStream.Position = currentPosition;

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns the HTTP output stream converted to a string using UTF8.
        /// </summary>
        public string GetBodyString()
        {
            return GetBodyString(Encoding.UTF8);
        }

        /// <summary>
        /// Returns the HTTP output stream converted to a string using the specified encoding.
        /// </summary>
        public string GetBodyString(Encoding encoding)
        {
            // Unlike GetBodyBytes, this leaves the stream positioned at its end after reading.
            Stream outputStream = _responseAdapter.Body;
            outputStream.Seek(0, SeekOrigin.Begin);
            // leaveOpen is true, so disposing the reader does not close the response body;
            // detectEncodingFromByteOrderMarks lets a BOM override the given encoding.
            using (var stream = new StreamReader(outputStream, encoding, true, 1024, true))
            {
                return stream.ReadToEnd();
            }
        }

        /// <summary>
        /// Gets the first value of the specified header.
        /// </summary>
        /// <param name="headerName">HTTP header field name.</param>
        /// <returns>First value of the specified http header.</returns>
        public string GetHeaderValue(string headerName)
        {
            string[] strValues = _responseAdapter.GetHeaderValues(headerName);
            if (strValues == null)
                return null;

            return System.Linq.Enumerable.FirstOrDefault<string>((IEnumerable<string>)strValues);
        }

        /// <summary>
        /// Gets the value(s) for specified HTTP header field.
        /// </summary>
        /// <param name="headerName">HTTP header field name.</param>
        /// <returns>Header value(s) as an array.</returns>
        public string[] GetHeaderValues(string headerName)
        {
            return _responseAdapter.GetHeaderValues(headerName);
        }

        /// <summary>
        /// Sets a singular header value and discards any other values associated with the same header name.
        /// </summary>
        /// <param name="headerName">Name of the header.</param>
        /// <param name="value">Value of the header.</param>
        public void SetHeader(string headerName, string value)
        {
            _responseAdapter.SetHeader(headerName, value);
        }

        /// <summary>
        /// Removes the header with the specified name from the output stream headers
        /// </summary>
        /// <param name="headerName">Name of the header to be removed from the response.</param>
        public void RemoveHeader(string headerName)
        {
            _responseAdapter.RemoveHeader(headerName);
        }

        /// <summary>
        /// Passes a cookie through to the response
        /// </summary>
        /// <param name="cookie">Cookie.</param>
        public void AddCookie(HttpCookie cookie)
        {
            _responseAdapter.AddCookie(cookie);
        }

        /// <summary>
        /// Sends the contents of the file specified directly to the client.
        /// </summary>
        /// <param name="filePath">The path to the file.</param>
        /// <param name="offset">The position in the file to start reading.</param>
        /// <param name="length">The number of bytes to transmit.</param>
        public async Task SendFileAsync(string filePath, long offset, long length)
        {
            // The adapter's task is awaited here, so exceptions surface at this call rather than
            // being lost.
            await _responseAdapter.SendFileAsync(filePath, offset, length);
        }

        /// <summary>
        /// Writes a string directly to the output stream and sets the content-type. Characters are encoded using the
        /// Adapter's encoding.
        /// </summary>
        /// <param name="content">The actual content to write as a string.</param>
        /// <param name="contentType">The type of content provided (such as: display/plain, application/html).</param>
        /// <returns>Task, if not cast to void can be awaited.</returns>
        public async Task WriteAsync(string content, string contentType)
        {
            await _responseAdapter.WriteAsync(content, contentType);
        }

        /// <summary>
        /// Writes a a stream of bytes directly to the output stream, setting the output as the content-type
        /// specified.
        /// </summary>
        /// <param name="content">The actual content to write in a byte stream.</param>
        /// <param name="contentType">The type of content provided (such as: display/plain, application/html).</param>
        /// <returns>Task, if not cast to void can be awaited.</returns>
        public async Task WriteAsync(byte[] content, string contentType)
        {
            await _responseAdapter.WriteAsync(content, contentType);
        }

        /// <summary>
        /// Executes an immediate response to the client using a 307 (temporary redirect).
        /// </summary>
        /// <param name="redirectUrl">The URL to execute the temporary redirect to.</param>
        public void RedirectTemporary(string redirectUrl)
        {
            _responseAdapter.RedirectTemporary(redirectUrl);
        }
    }
}
