/*
 * Exposes an ASP.NET Core HttpResponse through IHttpResponseAdapter, passing status, headers, body
 * writes and file sends straight to the wrapped response. AddCookie translates the adapter's
 * cookie type into CookieOptions, and RedirectTemporary turns the framework's redirect into a 307.
 * Every call acts on the live response, so header and content-type changes have to happen before
 * the body starts being sent.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace MivoRia.Common.Server.HttpCompat
{
	public struct AspNetCoreHttpResponseAdapter : IHttpResponseAdapter
	{
		private readonly HttpResponse _httpResponse;

		public Stream Body
		{
			get => _httpResponse.Body;
		}
		public long ContentLength
		{
			get => _httpResponse.ContentLength ?? 0;
		}
		public string ContentType
		{
			get => _httpResponse.ContentType;
			set => _httpResponse.ContentType = value;
		}
		public string Location
		{
			get => _httpResponse.Headers["Location"];
			set => SetHeader("Location", value);
		}
		public int StatusCode
		{
			get => _httpResponse.StatusCode;
			set => _httpResponse.StatusCode = value;
		}
		public AspNetCoreHttpResponseAdapter(HttpResponse aspNetCoreHttpResponse)
		{
			_httpResponse = aspNetCoreHttpResponse;
		}
		public string[] GetHeaderValues(string headerName) => _httpResponse.Headers[headerName];
		public Task SendFileAsync(string filePath, long offset, long length) => _httpResponse.SendFileAsync(filePath, offset, length);
		public void SetHeader(string headerName, string value) => _httpResponse.Headers[headerName] = value;
		public void AddCookie(HttpCookie cookie)
		{
			// Only Expires, Secure and SameSite are carried over. A default Expires becomes null,
			// so no expiry is sent and the browser keeps it as a session cookie.
			var aspNetCoreCookieOptions = new CookieOptions()
			{
				Expires = cookie.Expires == default ? (DateTimeOffset?)null : cookie.Expires,
				Secure = cookie.Secure,
			};
			// A SameSite value other than these three leaves CookieOptions.SameSite at its own
			// default.
			switch (cookie.SameSite)
			{
				case SameSiteMode.None:
					aspNetCoreCookieOptions.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.None;
					break;
				case SameSiteMode.Lax:
					aspNetCoreCookieOptions.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
					break;
				case SameSiteMode.Strict:
					aspNetCoreCookieOptions.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Strict;
					break;
			}
			_httpResponse.Cookies.Append(cookie.Name, cookie.Value, aspNetCoreCookieOptions);
		}
		public Task WriteAsync(string content, string contentType)
		{
			// The content type is set before writing because response headers can no longer change
			// once the body has started.
			_httpResponse.ContentType = contentType;
			return _httpResponse.WriteAsync(content);
		}
		public Task WriteAsync(byte[] content, string contentType)
		{
			_httpResponse.ContentType = contentType;
			// A null or empty array writes nothing and returns a completed task, but the content
			// type is still set.
			var length = (null != content ? content.Length : 0);
			return 0 < length ? _httpResponse.Body.WriteAsync(content, 0, content.Length) : Task.CompletedTask;
		}

		public void RemoveHeader(string headerName)
		{
			_httpResponse.Headers.Remove(headerName);
		}

		public void RedirectTemporary(string redirectLocation)
		{
			_httpResponse.Redirect(redirectLocation);
			// Redirect sets 302 and the Location header. Overriding the status afterwards makes it
			// 307, which tells the client to repeat the same method and body at the new location.
			// Swapping these two lines would leave a 302.
			_httpResponse.StatusCode = (int)HttpStatusCode.TemporaryRedirect;
		}
	}
}
