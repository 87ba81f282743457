/*
 * Wraps a response adapter so handlers set status, headers and body without knowing whether
 * ASP.NET Core or the mock sits underneath. Apart from the two body readers, every method forwards
 * to the adapter unchanged. Both readers rewind Body to the start, so they need a seekable stream,
 * which the mock's memory stream provides.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MivoRia.Common.Server.HttpCompat;

namespace MivoRia.Common.Server.HttpCompat
{
	public struct HttpResponse<T>
		where T : IHttpResponseAdapter
	{
		private T _responseAdapter;

		public T ResponseAdapter { get { return _responseAdapter; } }
		public Stream Body { get { return _responseAdapter.Body; } }
		public long ContentLength { get { return _responseAdapter.ContentLength; } }
		public string ContentType { get { return _responseAdapter.ContentType; } set { _responseAdapter.ContentType = value; } }
		public string Location { get { return _responseAdapter.Location; } set { _responseAdapter.Location = value; } }
		public int StatusCode { get { return _responseAdapter.StatusCode; } set { _responseAdapter.StatusCode = value; } }

		public HttpResponse(T responseAdapter)
		{
			_responseAdapter = responseAdapter;
		}

		public byte [] GetBodyBytes()
		{
			using (var responseMemoryStream = new System.IO.MemoryStream())
			{
				var responseBodyStream = _responseAdapter.Body;

				// Saving and restoring Position lets later writes continue where they left off
				// after the whole body from byte 0 has been copied out.
				var originalStreamOffset = responseBodyStream.Position;

				responseBodyStream.Seek(0, System.IO.SeekOrigin.Begin);

				responseBodyStream.CopyTo(responseMemoryStream);

				responseBodyStream.Position = originalStreamOffset;

				return responseMemoryStream.ToArray();
			}
		}

		public string GetBodyString()
		{
			return GetBodyString(Encoding.UTF8);
		}

		/// <summary>
		/// Rewinds but does not restore the position, so after this call Body sits at its end.
		/// </summary>
		public string GetBodyString (Encoding encoding)
		{
			var responseBodyStream = _responseAdapter.Body;

			responseBodyStream.Seek(0, System.IO.SeekOrigin.Begin);

			// Byte order mark detection is on, so a body starting with a BOM is decoded by that
			// mark rather than by encoding. leaveOpen true keeps Body usable after the reader is
			// disposed.
			using (System.IO.StreamReader reader = new System.IO.StreamReader(responseBodyStream, encoding, true, 1024, true))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Gives the first value, or null when the header is absent.
		/// </summary>
		public string GetHeaderValue(string headerName)
		{
			return _responseAdapter.GetHeaderValues(headerName)?.FirstOrDefault();
		}

		public string[] GetHeaderValues (string headerName)
		{
			return _responseAdapter.GetHeaderValues(headerName);
		}

		public void SetHeader (string headerName, string value)
		{
			_responseAdapter.SetHeader(headerName, value);
		}

		public void RemoveHeader (string headerName)
		{
			_responseAdapter.RemoveHeader(headerName);
		}

		public void AddCookie (HttpCookie cookie)
		{
			_responseAdapter.AddCookie(cookie);
		}

		public async Task SendFileAsync(string filePath, long offset, long length)
		{
			await _responseAdapter.SendFileAsync(filePath, offset, length);
		}

		public async Task WriteAsync(string content, string contentType)
		{
			await _responseAdapter.WriteAsync(content, contentType);
		}

		public async Task WriteAsync(byte[] content, string contentType)
		{
			await _responseAdapter.WriteAsync(content, contentType);
		}

		public void RedirectTemporary(string redirectUrl)
		{
			_responseAdapter.RedirectTemporary(redirectUrl);
		}
	}
}
