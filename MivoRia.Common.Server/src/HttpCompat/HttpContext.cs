/*
 * Bundles a request wrapper and a response wrapper over matching adapter types, and builds them
 * over either a live ASP.NET Core context or in-memory mock adapters. Both factories are static
 * members of the generic struct, so they are called through some pair of type arguments. Their
 * return type fixes the adapter pair no matter which arguments were used.
 */
using System.IO;
using MivoRia.Common.Server.HttpCompat;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace MivoRia.Common.Server.HttpCompat
{
	public struct HttpContext<TReq, TResp>
		where TReq : IHttpRequestAdapter
		where TResp : IHttpResponseAdapter
	{
		public HttpRequest<TReq> Request { get; private set; }
		public HttpResponse<TResp> Response { get; private set; }

        /// <summary>
        /// The properties have private setters, so they are filled here through an object
        /// initializer inside the struct.
        /// </summary>
        public static HttpContext<AspNetCoreHttpRequestAdapter, AspNetCoreHttpResponseAdapter> CreateFromAspNetCoreHttpContext(Microsoft.AspNetCore.Http.HttpContext aspNetCoreHttpContext)
		{
			var requestAdapter = new AspNetCoreHttpRequestAdapter(aspNetCoreHttpContext.Request);
			var responseAdapter = new AspNetCoreHttpResponseAdapter(aspNetCoreHttpContext.Response);

			return new HttpContext<AspNetCoreHttpRequestAdapter, AspNetCoreHttpResponseAdapter>()
			{
				Request = new HttpRequest<AspNetCoreHttpRequestAdapter>(requestAdapter),
				Response = new HttpResponse<AspNetCoreHttpResponseAdapter>(responseAdapter)
			};
		}

		/// <summary>
		/// A null inputStream leaves the mock request's InputStream unset.
		/// </summary>
		public static HttpContext<MockHttpRequestAdapter, MockHttpResponseAdapter> CreateMockHttpContext(string requestUrl, Stream inputStream = null)
		{
			var requestAdapter = new MockHttpRequestAdapter(requestUrl, inputStream);
			var responseAdapter = new MockHttpResponseAdapter();
			return new HttpContext<MockHttpRequestAdapter, MockHttpResponseAdapter>()
			{
				Request = new HttpRequest<MockHttpRequestAdapter>(requestAdapter),
				Response = new HttpResponse<MockHttpResponseAdapter>(responseAdapter)
			};
		}
    }
}
