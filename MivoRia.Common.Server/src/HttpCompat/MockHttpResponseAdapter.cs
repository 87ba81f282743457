/*
 * Captures what a handler sends, in memory, for tests. Headers go to a list per name, the body to
 * a growable memory stream, and status and content type to plain properties. Each body write seeks
 * the body to 0 first, except the byte overload with empty content, so writes start over at the
 * beginning instead of appending. The async methods finish synchronously and return completed
 * tasks. Disposing releases the body stream, after which Body can no longer be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;

namespace MivoRia.Common.Server.HttpCompat
{
	public class MockHttpResponseAdapter : IDisposable, IHttpResponseAdapter
	{
		/// <summary>
		/// Uses the default comparer, so header names here are case-sensitive, unlike the mock
		/// request.
		/// </summary>
		Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>();
		MemoryStream _bodyStream = new MemoryStream(4096);
		bool _isDisposed;

		public Stream Body { get { return _bodyStream; } }
		public long ContentLength { get { return _bodyStream.Length; } }
		public string ContentType { get; set; }
		/// <summary>
		/// Location lives in the header dictionary, so GetHeaderValues("Location") sees it. The
		/// setter replaces any earlier values, and a missing header reads as an empty string, not
		/// null.
		/// </summary>
		public string Location { get { if (_headers.TryGetValue("Location", out var values) && values.Count > 0) return values[0]; else return String.Empty; } set { _headers["Location"] = new List<string>(1) { value }; } }
		public int StatusCode { get; set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_isDisposed) return;
			if (disposing) _bodyStream.Dispose();
			_isDisposed = true;
		}

		public string [] GetHeaderValues (string headerName)
		{
			if (_headers.TryGetValue(headerName, out var values)) return values.ToArray(); else return null;
		}

		public void RemoveHeader (string headerName)
		{
			_headers.Remove(headerName);
		}

		public Task SendFileAsync(string filePath, long offset, long length)
		{
			if (!File.Exists(filePath)) throw new FileNotFoundException("Could not find file to transmit.", filePath);

			var fileBuffer = new byte[8192];

			using (var sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				// Writing starts at offset 0 and overwrites earlier content, but a longer earlier
				// body keeps its tail. Only the range starting at offset is written; a negative
				// length writes to the end of the file.
				_bodyStream.Seek(0, SeekOrigin.Begin);
				sourceStream.Seek(offset, SeekOrigin.Begin);
				var remaining = length < 0 ? long.MaxValue : length;

				while(remaining > 0)
				{
					// The cast is safe because the count never exceeds 8192. With offset 100 and
					// length 20000 the reads are 8192, 8192 and 3616 bytes, and a shorter file
					// ends the loop early.
					var bytesRead = sourceStream.Read(fileBuffer, 0, (int)Math.Min(8192, remaining));

					if (bytesRead > 0) { _bodyStream.Write(fileBuffer, 0, bytesRead); remaining -= bytesRead; }
					else break;
				}
			}

			return Task.CompletedTask;
		}

		public void SetHeader (string headerName, string value) 
		{
			if (!_headers.TryGetValue(headerName, out var values)) _headers[headerName] = values = new List<string>();
			values.Add(value); 
		}

		public Task WriteAsync(string content, string contentType)
		{
			// leaveOpen true keeps _bodyStream open after the writer is disposed. Write(byte[])
			// emits the raw bytes with no length prefix, and null content makes GetBytes throw.
			using (var binaryWriter = new BinaryWriter(_bodyStream, Encoding.UTF8, true))
			{
                _bodyStream.Seek(0, SeekOrigin.Begin);
				binaryWriter.Write(Encoding.UTF8.GetBytes(content));
			}

			this.ContentType = contentType;

			return Task.CompletedTask;
		}

		public Task WriteAsync(byte[] content, string contentType)
		{
			var contentLength = content?.Length ?? 0;

			if (contentLength > 0)
			{
				using (var binaryWriter = new BinaryWriter(_bodyStream, Encoding.UTF8, true))
				{
                    _bodyStream.Seek(0, SeekOrigin.Begin);
                    binaryWriter.Write(content, 0, contentLength);
				}
			}

			this.ContentType = contentType;

			return Task.CompletedTask;
		}

		public void RedirectTemporary(string redirectLocation)
		{
			this.Location = redirectLocation;
			this.StatusCode = (int)Microsoft.AspNetCore.Http.StatusCodes.Status307TemporaryRedirect;
		}

		public void AddCookie(HttpCookie cookie)
		{
		}
	}
}
