/*
 * Gives handlers one request type that reads and writes every field through an adapter held in a
 * single field, so the same code runs against ASP.NET Core or the mock adapter. Most members pass
 * straight through, while the single-value helpers take the first element of the adapter's arrays.
 * Because this is a struct, copies share one adapter object only when T is a reference type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Server.HttpCompat;
using Microsoft.Extensions.Primitives;

namespace MivoRia.Common.Server.HttpCompat
{
	public struct HttpRequest<T>
		where T : IHttpRequestAdapter
	{
		private T _requestAdapter;

		public string AbsoluteUrl { get { return _requestAdapter.AbsoluteUrl; } }
		public string RelativePath { get { return _requestAdapter.RelativePath; } }
		public long ContentLength { get { return _requestAdapter.ContentLength; } }
		public string ContentType { get { return _requestAdapter.ContentType; } }
		public bool IsSecureConnection { get { return _requestAdapter.IsSecureConnection; } }
		public string Referrer { get { return _requestAdapter.Referrer; } }
		/// <summary>
		/// Setters write straight into the adapter. With the mock adapter, RemoteIpAddress and
		/// UserHostAddress are one value, so setting either changes both.
		/// </summary>
		public string RemoteIpAddress { get { return _requestAdapter.RemoteIpAddress; } set { _requestAdapter.RemoteIpAddress = value; } }
		public T RequestAdapter { get { return _requestAdapter; } }
		public string UserAgent { get { return _requestAdapter.UserAgent; } set { _requestAdapter.UserAgent = value; } }
		public Stream InputStream { get { return _requestAdapter.InputStream; } set { _requestAdapter.InputStream = value; } }
		public string UserHostAddress { get { return _requestAdapter.UserHostAddress; } set { _requestAdapter.UserHostAddress = value; } }
		public string HttpMethod { get { return _requestAdapter.HttpMethod; } set { _requestAdapter.HttpMethod = value; } }
		
		public IDictionary<string, StringValues> Headers { get { return _requestAdapter.Headers; } }

        public ICookieCollection Cookies { get { return _requestAdapter.Cookies; } }

	    public HttpRequest(T requestAdapter)
		{
			_requestAdapter = requestAdapter;
		}

		public void SetHeader (string headerName, string value) { _requestAdapter.SetHeader(headerName, value); }
		/// <summary>
		/// Returns null both when the header is missing, because the adapter gives null and ?.
		/// stops there, and when it has no values, because FirstOrDefault on an empty array yields
		/// null.
		/// </summary>
		public string GetHeaderValue (string headerName) { return _requestAdapter.GetHeaderValues(headerName)?.FirstOrDefault(); }
		public string[] GetHeaderValues (string headerName) { return _requestAdapter.GetHeaderValues(headerName); }

		public string GetQueryParameterValue (string parameterName) { return _requestAdapter.GetQueryParameterValues(parameterName)?.FirstOrDefault(); }
		public ICollection<string> GetQueryParameterKeys () { return _requestAdapter.GetQueryParameterKeys(); }
		public string [] GetQueryParameterValues (string parameterName) { return _requestAdapter.GetQueryParameterValues(parameterName); }
	}
}
