/*
 * Exposes an HTTP response through one interface: status, content type, headers, cookies and
 * redirect location. It also offers async writes of text or bytes with a content type, and of a
 * byte range of a file.
 */
using System.IO;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.HttpCompat
{
    public interface IHttpResponseAdapter
    {
        Stream Body { get; }

        string ContentType { get; set; }

        long ContentLength { get; }

        string Location { get; set; }

        int StatusCode { get; set; }

        string[] GetHeaderValues(string headerName);
        
        void SetHeader(string headerName, string value);

        void RemoveHeader(string headerName);

        void AddCookie(HttpCookie cookie);
        
        Task SendFileAsync(string filePath, long offset, long length);

        Task WriteAsync(string content, string contentType);

        Task WriteAsync(byte[] content, string contentType);

        void RedirectTemporary(string redirectLocation);
    }
}
