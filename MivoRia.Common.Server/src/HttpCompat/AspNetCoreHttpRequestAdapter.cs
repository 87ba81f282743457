/*
 * Exposes an ASP.NET Core HttpRequest through IHttpRequestAdapter, reading each value live from
 * the request on every get. Most setters have empty bodies, so assigning AbsoluteUrl,
 * ContentLength, ContentType and the like changes nothing. UserAgent is the one setter that
 * writes, through AddHeader. The cookie wrapper is built once in the constructor from the
 * request's cookies and handed out unchanged by Cookies.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Primitives;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.ServiceModel;

namespace MivoRia.Common.Server.HttpCompat
{
	public struct AspNetCoreHttpRequestAdapter : IHttpRequestAdapter
	{
		private HttpRequest _httpRequest;
		private ICookieCollection _cookieCollection;

		public string AbsoluteUrl
		{
			get => _httpRequest.GetEncodedUrl();
			set { }
		}
		public string RelativePath
		{
			get => _httpRequest.Path;
		}
		public long ContentLength
		{
			// A missing Content-Length reads as 0, the same as an empty body, so a 0 here does not
			// tell the two apart.
			get => _httpRequest.ContentLength ?? 0;
			set { }
		}
		public string ContentType
		{
			get => _httpRequest.ContentType;
			set { }
		}
		public string Referrer
		{
			get => _httpRequest.Headers["Referer"];
			set { }
		}
		public string RemoteIpAddress
		{
			get => _httpRequest.HttpContext.Connection.RemoteIpAddress.ToString();
			set { }
		}

		public string UserAgent
		{
			get => _httpRequest.Headers["User-Agent"];
			set => AddHeader("User-Agent", value);
		}
		public bool IsSecureConnection
		{
			get => _httpRequest.IsHttps;
			set { }
		}
		public Stream InputStream
		{
			get => _httpRequest.Body;
			set { }
		}
		public string UserHostAddress
		{
			// Gives the same value as RemoteIpAddress: the connection's remote address, not any
			// header.
			get => RemoteIpAddress;
			set { }
		}
		public string HttpMethod
		{
			get => _httpRequest.Method;
			set { }
		}
		public IDictionary<string, StringValues> Headers
		{
			get => _httpRequest.Headers;
		}
		public ICookieCollection Cookies
		{
			get => _cookieCollection;
		}

		public AspNetCoreHttpRequestAdapter(HttpRequest aspNetCoreHttpRequest)
		{
			_httpRequest = aspNetCoreHttpRequest;
			_cookieCollection = new AspNetCoreCookieCollection(aspNetCoreHttpRequest.Cookies);
		}

		public string[] GetHeaderValues(string headerName) => _httpRequest.Headers[headerName];
		public string[] GetQueryParameterValues(string parameterName) => _httpRequest.Query[parameterName].ToArray();
		public ICollection<string> GetQueryParameterKeys() => _httpRequest.Query.Keys;
		/// <summary>
		/// SetHeader and AddHeader behave the same way. Both assign through the indexer, which
		/// replaces any existing values for that name rather than appending. So AddHeader("X", "b")
		/// after "a" leaves only "b".
		/// </summary>
		public void SetHeader(string headerName, string value) => _httpRequest.Headers[headerName] = value;
		public void AddHeader(string headerName, string value) => _httpRequest.Headers[headerName] = value;
	}
}
