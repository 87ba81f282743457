using System.IO;
using System.Web;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// A container for HTTP request and response, which can be strongly typed. This struct serves as a base for 
    /// both ASP.NET Core and .NET Framework ASMX (HttpContext/HttpRequest/HttpResponse) and the workflow core (HttpContext) just has the request and response in those types.
    /// </summary>
    /// <typeparam name="TReq">The HTTP Request type. Must be an implementation of IHttpRequestAdapter.</typeparam>
    /// <typeparam name="TResp">The HTTP Response type. Must be an implementation of IHttpResponseAdapter.</typeparam>
    public struct HttpContext<TReq, TResp>
        where TReq : IHttpRequestAdapter
        where TResp : IHttpResponseAdapter
    {
        /// <summary>
        /// The HTTP request object.
        /// </summary>
        public HttpRequest<TReq> Request { get; private set; }

        /// <summary>
        /// The HTTP response object.
        /// </summary>
        public HttpResponse<TResp> Response { get; private set; }

        /// <summary>
        /// Factory method for creating an instance from a classic non-core HttpContext.
        /// </summary>
        /// <param name="systemWebHttpContext">HttpContext from ASP.NET Framework ASMX.</param>
        public static HttpContext<SystemWebHttpRequestAdapter, SystemWebHttpResponseAdapter>
            CreateFromSystemWebHttpContext(System.Web.HttpContext systemWebHttpContext)
        {
            // Both adapters wrap the same live System.Web context, so changes made through them
            // reach the real request and response.
            var requestAdapter = new SystemWebHttpRequestAdapter(systemWebHttpContext.Request);
            var responseAdapter = new SystemWebHttpResponseAdapter(systemWebHttpContext.Response);

            // The object initializer is required because the property setters are private to this
            // struct.
            return new HttpContext<SystemWebHttpRequestAdapter, SystemWebHttpResponseAdapter>
            {
                Request = new HttpRequest<SystemWebHttpRequestAdapter>(requestAdapter),
                Response = new HttpResponse<SystemWebHttpResponseAdapter>(responseAdapter)
            };
        }

        /// <summary>
        /// Factory method for creating an instance from an ASP.NET Core HttpContext object.
        /// </summary>
        /// <param name="aspNetCoreHttpContext">ASP.NET Core HttpContext object.</param>
        public static HttpContext<AspNetCoreHttpRequestAdapter, AspNetCoreHttpResponseAdapter>
            CreateFromAspNetCoreHttpContext(Microsoft.AspNetCore.Http.HttpContext aspNetCoreHttpContext)
        {
            // Both adapters wrap the request and response of one ASP.NET Core context; nothing is
            // copied.
            var requestAdapter = new AspNetCoreHttpRequestAdapter(aspNetCoreHttpContext.Request);
            var responseAdapter = new AspNetCoreHttpResponseAdapter(aspNetCoreHttpContext.Response);

            return new HttpContext<AspNetCoreHttpRequestAdapter, AspNetCoreHttpResponseAdapter>
            {
                Request = new HttpRequest<AspNetCoreHttpRequestAdapter>(requestAdapter),
                Response = new HttpResponse<AspNetCoreHttpResponseAdapter>(responseAdapter)
            };
        }

        /// <summary>
        /// Factory method for creating an "HTTP Context" from test-provided data.
        /// </summary>
        /// <param name="requestUrl">The URL.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <returns>An initialized context with mock request and response adapters.</returns>
        public static HttpContext<MockHttpRequestAdapter, MockHttpResponseAdapter>
            CreateMockHttpContext(string requestUrl, Stream inputStream = null)
        {
            // The URL must be absolute or RelativePath will throw; the query string is parsed from
            // it immediately.
            var requestAdapter = new MockHttpRequestAdapter(requestUrl, inputStream);
            var responseAdapter = new MockHttpResponseAdapter();

            // The mock response owns a MemoryStream and is IDisposable; this context never
            // disposes it, so the test that created it must.
            return new HttpContext<MockHttpRequestAdapter, MockHttpResponseAdapter>
            {
                Request = new HttpRequest<MockHttpRequestAdapter>(requestAdapter),
                Response = new HttpResponse<MockHttpResponseAdapter>(responseAdapter)
            };
        }
    }
}
