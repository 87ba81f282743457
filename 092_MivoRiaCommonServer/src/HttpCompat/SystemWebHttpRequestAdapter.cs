using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Primitives;
using System.Web;
using System.Linq;
using HttpRequest = System.Web.HttpRequest;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Encapsulates the .Net Framework Classic HttpRequest class making it testable, specifically for agent ModuleJoin server logic.
    /// </summary>
    public struct SystemWebHttpRequestAdapter : IHttpRequestAdapter
    {
        /// <summary>
        /// The HttpRequest instance to wrap.
        /// </summary>
        private HttpRequest _httpRequest;

        /// <summary>
        /// Wrapper for cookies collection
        /// </summary>
        private SystemWebCookieCollection _cookieCollection;

        ///<inheritdoc />
        public string AbsoluteUrl
        {
            // Url can throw InvalidOperationException when no usable URL can be built; that case
            // yields null.
            get
            {
                try
                {
                    return _httpRequest.Url.AbsoluteUri;
                }
                catch (InvalidOperationException)
                {
                }

                return null;
            }
            // The setters in this struct are no-ops because the underlying System.Web request is
            // read-only for these values.
            set { }
        }

        ///<inheritdoc />
        public string RelativePath { get { return _httpRequest.Url.LocalPath; } }

        ///<inheritdoc />
        public long ContentLength { get { return _httpRequest.ContentLength; } set { } }

        ///<inheritdoc />
        public string ContentType { get { return _httpRequest.ContentType; } set { } }

        ///<inheritdoc />
        public bool IsSecureConnection { get { return _httpRequest.IsSecureConnection; } set { } }

        ///<inheritdoc />
        public string Referrer
        {
            get
            {
                try
                {
                    // UrlReferrer throws UriFormatException for a malformed Referer header; such a
                    // referrer is reported as null.
                    return _httpRequest.UrlReferrer?.ToString();
                }
                catch (UriFormatException)
                {
                }

                return null;
            }
            set { }
        }

        ///<inheritdoc />
        public string RemoteIpAddress { get { return _httpRequest.UserHostAddress; } set { } }

        ///<inheritdoc />
        public string UserAgent { get { return _httpRequest.UserAgent; } set { } }

        ///<inheritdoc />
        public Stream InputStream { get { return _httpRequest.InputStream; } set { } }

        ///<inheritdoc />
        public string UserHostAddress { get { return _httpRequest.UserHostAddress; } set { } }

        ///<summary>
        /// Gets the Url.
        ///</summary>
        public Uri Url { get { return _httpRequest.Url; } set { } }

        ///<inheritdoc/>
        public string HttpMethod { get { return _httpRequest.HttpMethod; } set { } }

        ///<inheritdoc />
        public IDictionary<string, StringValues> Headers
        {
            get
            {
                // A fresh dictionary is built on every read, so changes made to it never reach the
                // request.
                var hdrsNvc = _httpRequest.Headers;
                var retVal = new Dictionary<string, StringValues>(capacity: hdrsNvc.Count);
                foreach(string key in hdrsNvc.Keys)
                {
                    // GetValues keeps multiple values, which become a single multi-valued
                    // StringValues.
                    retVal[key] = hdrsNvc.GetValues(key);
                }

                return retVal;
            }
        }

        ///<inheritdoc/>
        public ICookieCollection Cookies { get { return _cookieCollection; } }


        /// <summary>
        /// Initializes a new instance of the class HttpRequestWrapper, wrapping a System.Web.HttpRequest object.
        /// </summary>
        /// <param name="systemWebHttpRequest">The HTTP request.</param>
        public SystemWebHttpRequestAdapter(HttpRequest systemWebHttpRequest)
        {
            _httpRequest = systemWebHttpRequest;
            // The cookie wrapper is created once per adapter over the live request cookie
            // collection.
            _cookieCollection = new SystemWebCookieCollection(systemWebHttpRequest.Cookies);
        }

        ///<inheritdoc />
        public string[] GetHeaderValues(string headerName)
        {
            // For a missing header NameValueCollection.GetValues returns null, as the mock adapter
            // does.
            return _httpRequest.Headers.GetValues(headerName);
        }

        ///<inheritdoc />
        public string[] GetQueryParameterValues(string parameterName)
        {
            return _httpRequest.QueryString.GetValues(parameterName);
        }

        /// <inheritdoc />
        public ICollection<string> GetQueryParameterKeys()
        {
            return _httpRequest.QueryString.AllKeys;
        }

        ///<inheritdoc />
        public void SetHeader(string headerName, string value)
        {
            // Writing to System.Web request headers throws PlatformNotSupportedException unless
            // running in the IIS integrated pipeline.
            _httpRequest.Headers[headerName] = value;
        }
    }
}
