using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Primitives;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// A standard wrapper around the "HttpRequestAdapter" who's job it is to provide a consistent
    /// interface no matter which ".NET Framework(HttpRequest)" or ".NET Core(HttpRequest)" or
    /// "DotNetCore.Net.Standard(HttpRequest)" it has to contend with.
    /// </summary>
    /// <typeparam name="T">IHttpRequestAdapter.</typeparam>
    public struct HttpRequest<T> where T : IHttpRequestAdapter
    {
        /// <summary>
        /// The request adapter object.
        /// </summary>
        private T _requestAdapter;

        ///<inheritdoc />
        public string AbsoluteUrl { get { return _requestAdapter.AbsoluteUrl; } }

        ///<inheritdoc />
        public string RelativePath { get { return _requestAdapter.RelativePath; } }

        ///<inheritdoc />
        public long ContentLength { get { return _requestAdapter.ContentLength; } }

        ///<inheritdoc />
        public string ContentType { get { return _requestAdapter.ContentType; } }

        ///<inheritdoc />
        public bool IsSecureConnection { get { return _requestAdapter.IsSecureConnection; } }

        ///<inheritdoc />
        public string Referrer { get { return _requestAdapter.Referrer; } }

        ///<inheritdoc />
        public string RemoteIpAddress { get { return _requestAdapter.RemoteIpAddress; } set { _requestAdapter.RemoteIpAddress = value; } }

        ///<summary>
        /// The Request Adapter simplifies the interface to the request when exposing it to business logic, but 
        /// it is sometimes necessary to be able to access the underpinning request at a lower level.
        ///</summary>
        public T RequestAdapter { get { return _requestAdapter; } }

        ///<inheritdoc />
        public string UserAgent { get { return _requestAdapter.UserAgent; } set { _requestAdapter.UserAgent = value; } }

        ///<inheritdoc />
        public Stream InputStream { get { return _requestAdapter.InputStream; } set { _requestAdapter.InputStream = value; } }

        ///<inheritdoc />
        public string UserHostAddress { get { return _requestAdapter.UserHostAddress; } set { _requestAdapter.UserHostAddress = value; } }

        ///<inheritdoc />
        public string HttpMethod { get { return _requestAdapter.HttpMethod; } set { _requestAdapter.HttpMethod = value; } }

        ///<inheritdoc/>
        public IDictionary<string, StringValues> Headers { get { return _requestAdapter.Headers; } }

        ///<inheritdoc/>
        public ICookieCollection Cookies { get { return _requestAdapter.Cookies; } }

        /// <summary>
        /// Constructor, initializes the RequestAdapter.
        /// </summary>
        /// <param name="requestAdapter">Must be an IHttpRequestAdapter type (depending on the parent class)</param>
        public HttpRequest(T requestAdapter)
        {
            // HttpRequest is a struct over T. When T is a struct, each copy of HttpRequest carries
            // its own adapter copy, so setter changes made through one copy are not guaranteed to
            // appear in another.
            _requestAdapter = requestAdapter;
        }

        /// <summary>
        /// Sets a singular header value and discards any other values associated with the same header name.
        /// </summary>
        /// <param name="headerName">Name of the header.</param>
        /// <param name="value">Value of the header.</param>
        public void SetHeader(string headerName, string value)
        {
            _requestAdapter.SetHeader(headerName, value);
        }

        /// <summary>
        /// Returns the first value of the specified HTTP Request header.
        /// </summary>
        /// <param name="headerName">HTTP header field name.</param>
        /// <returns>First value of the specified http header.</returns>
        public string GetHeaderValue(string headerName)
        {
            // The System.Web and mock adapters return null for a missing header (the ASP.NET Core
            // one an empty array); null is passed straight through instead
            // of being treated as an empty sequence.
            var strArray = _requestAdapter.GetHeaderValues(headerName);
            if (strArray == null)
                return (string)null;
            // FirstOrDefault also gives null when the array is empty.
            return System.Linq.Enumerable.FirstOrDefault<string>((IEnumerable<string>)strArray);
        }

        /// <summary>
        /// Returns the value(s) of the HTTP Request header specified.
        /// </summary>
        /// <param name="headerName">HTTP header field name.</param>
        /// <returns>Header value(s) as an array.</returns>
        public string[] GetHeaderValues(string headerName)
        {
            return _requestAdapter.GetHeaderValues(headerName);
        }

        /// <summary>
        /// Returns the first value of the query-string parameter specified.
        /// </summary>
        /// <param name="parameterName">Query parameter name.</param>
        /// <returns>First value of the query parameter requested.</returns>
        public string GetQueryParameterValue(string parameterName)
        {
            // A missing parameter yields null. A present parameter with an empty value, as in
            // "?a=", yields an empty string rather than null.
            string[] parameterValues = _requestAdapter.GetQueryParameterValues(parameterName);
            if (parameterValues == null)
                return (string)null;
            return System.Linq.Enumerable.FirstOrDefault<string>((IEnumerable<string>)parameterValues);
        }

        /// <summary>
        /// Gets a list of all query parameters included in an HTTP request.
        /// </summary>
        /// <returns>A list of query parameters, if any.</returns>
        public ICollection<string> GetQueryParameterKeys()
        {
            // The returned keys are those of the underlying adapter; for the mock they form a live
            // dictionary view.
            return _requestAdapter.GetQueryParameterKeys();
        }

        /// <summary>
        /// Returns the value(s) of the query-sting parameter specified.
        /// </summary>
        /// <param name="parameterName">Query parameter name.</param>
        /// <returns>Query parameter's value(s) as an array.</returns>
        public string[] GetQueryParameterValues(string parameterName)
        {
            return _requestAdapter.GetQueryParameterValues(parameterName);
        }
    }
}
