/*
 * Stands in for an HTTP response in tests. Headers are kept in a dictionary of value lists, and
 * the body is an in-memory stream that callers can read back through Body. Writes and file sends
 * start at position 0 of that stream. A redirect only records the Location header and the status,
 * and cookies are not recorded. Dispose releases the body stream; writing to it afterwards throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

// The old way of protecting the library was using IDisposable's Dispose Pattern and asking folks to use Using() with that construct.
// the newer way is using member access modifiers, so:
#pragma warning disable CA1063
#pragma warning disable CA1816

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// A testable adapter around HttpResponse
    /// </summary>
    public class MockHttpResponseAdapter : IDisposable, IHttpResponseAdapter
    {
        /// <summary>
        /// Header names are matched with the default case-sensitive comparer, and each name maps to
        /// its values in the order they were added.
        /// </summary>
        Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>();
        /// <summary>
        /// The 4096-byte initial capacity only presizes the buffer; the stream grows as needed.
        /// </summary>
        MemoryStream _bodyStream = new MemoryStream(4096);
        bool _isDisposed;

        ///<inheritdoc />
        public Stream Body { get { return _bodyStream; } }

        ///<inheritdoc />
        public long ContentLength { get { return _bodyStream.Length; } }

        ///<inheritdoc />
        public string ContentType { get; set; }

        ///<inheritdoc />
        public string Location
        {
            // A missing or empty Location entry reads as an empty string, whereas GetHeaderValues
            // returns null for a missing name.
            get { return _headers.TryGetValue("Location", out var value) && value.Count > 0 ? value[0] : string.Empty; }
            // Replaces any earlier Location values with this single value.
            set { _headers["Location"] = new List<string> { value }; }
        }

        ///<inheritdoc />
        public int StatusCode { get; set; }

        ///<inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ///<inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the body stream is disposed only once.
            if (_isDisposed) return;

            if (disposing)
            {
                _bodyStream.Dispose();
            }

            _isDisposed = true;
        }

        ///<inheritdoc />
        public string[] GetHeaderValues(string headerName)
        {
            // A new array is returned, so callers cannot change the stored list through it.
            if (_headers.TryGetValue(headerName, out var value))
                return value.ToArray();
            return null;
        }

        ///<inheritdoc />
        public void RemoveHeader(string headerName)
        {
            _headers.Remove(headerName);
        }

        ///<inheritdoc />
        public Task SendFileAsync(string filePath, long offset, long length)
        {
            if (!File.Exists(filePath)) throw new FileNotFoundException("Could not find file to transmit.", filePath);

            var buffer = new byte[8192];

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The body is overwritten from position 0 rather than appended. Only the range
                // starting at offset is copied; a negative length copies to the end of the file.
                _bodyStream.Seek(0, SeekOrigin.Begin);
                fileStream.Seek(offset, SeekOrigin.Begin);
                long remaining = length < 0 ? long.MaxValue : length;
                int bytesRead;
                // Each read asks for at most the buffer size or the bytes still wanted, so the
                // cast to int cannot overflow. For example, a length of 10000 reads 8192 bytes and
                // then 1808. The loop also stops early when the file ends.
                while (remaining > 0 && (bytesRead = fileStream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
                {
                    _bodyStream.Write(buffer, 0, bytesRead);
                    remaining -= bytesRead;
                }
            }

            return Task.CompletedTask;
        }

        ///<inheritdoc />
        public void SetHeader(string headerName, string value)
        {
            // This appends rather than replaces. Calling it twice with the same name keeps both
            // values, and GetHeaderValues returns them in that order.
            if (!_headers.TryGetValue(headerName, out var values))
                _headers[headerName] = values = new List<string>();
            values.Add(value);
        }

        ///<inheritdoc />
        public Task WriteAsync(string content, string contentType)
        {
            // leaveOpen keeps the body stream usable after the writer is disposed, and
            // Write(byte[]) emits the raw bytes with no length prefix.
            using (var bodyWriter = new BinaryWriter(_bodyStream, Encoding.UTF8, leaveOpen: true))
            {
                _bodyStream.Seek(0, SeekOrigin.Begin);
                bodyWriter.Write(Encoding.UTF8.GetBytes(content));
            }

            ContentType = contentType;
            return Task.CompletedTask;
        }

        ///<inheritdoc />
        public Task WriteAsync(byte[] content, string contentType)
        {
            // Null or empty content leaves the body untouched, but the content type below is still
            // set.
            var contentLength = content?.Length ?? 0;
            if (contentLength > 0)
            {
                using (var bodyWriter = new BinaryWriter(_bodyStream, Encoding.UTF8, leaveOpen: true))
                {
                    _bodyStream.Seek(0, SeekOrigin.Begin);
                    bodyWriter.Write(content, 0, contentLength);
                }
            }

            ContentType = contentType;
            return Task.CompletedTask;
        }

        ///<inheritdoc />
        public void RedirectTemporary(string redirectLocation)
        {
            Location = redirectLocation;
            // Only the header and status are recorded; nothing is written to the body.
            StatusCode = 307;
        }

        ///<inheritdoc />
        public void AddCookie(HttpCookie cookie)
        {

        }
    }
}
