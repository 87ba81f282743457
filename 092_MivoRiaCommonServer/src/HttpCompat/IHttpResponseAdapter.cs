/*
 * Abstracts an outgoing HTTP response: status, headers, cookies and redirects are set on it, and
 * the body is written asynchronously as a string, bytes or part of a file.
 */
using System.IO;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.HttpCompat
{
    public interface IHttpResponseAdapter
    {
        Stream Body { get; }
        string ContentType { get; set; }
        /// <summary>
        /// ContentLength has no setter here, unlike on the request adapter.
        /// </summary>
        long ContentLength { get; }
        string Location { get; set; }
        int StatusCode { get; set; }

        string[] GetHeaderValues(string headerName);
        void SetHeader(string headerName, string value);
        void RemoveHeader(string headerName);

        void AddCookie(HttpCookie cookie);

        /// <summary>
        /// Sends length bytes of the file starting at offset.
        /// </summary>
        Task SendFileAsync(string filePath, long offset, long length);

        Task WriteAsync(string content, string contentType);

        Task WriteAsync(byte[] content, string contentType);
        void RedirectTemporary(string redirectLocation);
    }
}
