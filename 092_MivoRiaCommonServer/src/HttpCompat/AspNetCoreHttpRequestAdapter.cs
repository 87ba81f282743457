using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Wraps an ASP.NET Core <see cref="HttpRequest"/>.
    /// </summary>
    public struct AspNetCoreHttpRequestAdapter : IHttpRequestAdapter
    {
        private HttpRequest _httpRequest;

        private ICookieCollection _cookieCollection;

        /// <summary>
        /// The absolute URL of the request.
        /// Can have query string (parameters), can have escape characters.
        /// </summary>
        public string AbsoluteUrl
        {
            // The URL is rebuilt from the request's parts in encoded form, so the value may differ
            // from the raw text the client sent.
            get { return _httpRequest.GetEncodedUrl() ; }
            // This adapter is read-only apart from headers, so setters like this one do nothing.
            set { } /* ignored */
        }

        /// <summary>
        /// The path to a resource, without the query string.
        /// Can have escape characters.
        /// </summary>
        /// <remarks>
        /// The relative path is the LocalPath minus the DnsSafeHost.
        /// It is the URI's string representation minus ".Query" and leading "http(s)://Domain.Extension".
        /// For example, the relative path for "http://localhost:43776/folder/page.aspx?query=123" is "/folder/page.aspx".
        /// </remarks>
        public string RelativePath
        {
            get { return _httpRequest.Path; }
        }

        /// <summary>
        /// Total length of the HTTP request message body in bytes. Unfortunately - Name is off.
        /// ASP.NET Core - This property is not a required part of HTTP. It is included if the client knows ahead of time how much data it will be sending to the server. -1 means chunked.
        /// ASP.NET 3.5 -  This property may be -1 if the actual length is unknown. -1 will be returned for a chunked request.
        /// </summary>
        /// <remarks>
        /// The total length includes HTTP headers and request body.
        /// </remarks>
        public long ContentLength
        {
            // A missing Content-Length gives 0 here, not -1, so a chunked request cannot be told
            // apart from an empty one.
            get { return _httpRequest.ContentLength ?? 0; }
            set { } /* ignored */
        }

        /// <summary>
        /// The MIME type of the request message body.
        /// </summary>
        public string ContentType
        {
            get { return _httpRequest.ContentType; }
            set { } /* ignored */
        }

        /// <summary>
        /// Information about the URL of the client's previous request that linked to the current URL.
        /// Can have query string (parameters), can have escape characters.
        /// </summary>
        public string Referrer
        {
            // HTTP spells the header "Referer"; a missing header converts to null.
            get { return _httpRequest.Headers["Referer"]; }
            set { } /* ignored */
        }

        /// <summary>
        /// String that contains the IP address of the client.
        /// Can have port number appended.
        /// </summary>
        public string RemoteIpAddress
        {
            // This throws when the connection has no remote address. The value never includes a
            // port.
            get { return _httpRequest.HttpContext.Connection.RemoteIpAddress.ToString(); }
            set { } /* ignored */
        }
        
        /// <summary>
        /// String that contains the IP address of the client.
        /// Can have port number appended.
        /// </summary>
        public string UserHostAddress
        {
            get { return RemoteIpAddress; }
            set { } /* ignored */
        }

        /// <summary>
        /// User agent of the client browser. String can be empty. 
        /// </summary>
        public string UserAgent
        {
            get { return _httpRequest.Headers["User-Agent"]; }
            set
            {
                // Headers.Add throws if a User-Agent header already exists; SetHeader replaces it
                // instead.
                SetHeader("User-Agent", value);
            }
        }

        /// <summary>
        /// Gets a Boolean indicating whether the connection uses HTTPS.
        /// </summary>
        public bool IsSecureConnection
        {
            get { return _httpRequest.IsHttps; }
            set { } /* ignored */
        }

        /// <summary>
        /// Stream of bytes that pertains to the specified client request.
        /// Contains message body data excluding HTTP headers.
        /// </summary>
        public Stream InputStream
        {
            get { return _httpRequest.Body; }
            set { } /* ignored */
        }

        /// <summary>
        /// Request method. GET, POST, etc.
        /// </summary>
        public string HttpMethod
        {
            get { return _httpRequest.Method; }
            set { } /* ignored */
        }

        /// <summary>
        /// Collection of all request headers.
        /// Don't use a field name of "Headers" as it is a struct already defined in ASP.NET.
        /// </summary>
        public IDictionary<string, StringValues> Headers
        {
            get { return _httpRequest.Headers; }
        }

        /// <summary>
        /// Collection of cookies received from the client.
        /// </summary>
        public ICookieCollection Cookies
        {
            get { return _cookieCollection; }
        }

        /// <summary>
        /// Constructor that sets the wrapped HTTP Request
        /// </summary>
        /// <param name="aspNetCoreHttpRequest"></param>
        public AspNetCoreHttpRequestAdapter(HttpRequest aspNetCoreHttpRequest)
        {
            _httpRequest = aspNetCoreHttpRequest;
            // The cookie wrapper is created once here, so a default-constructed struct has null
            // for both fields.
            _cookieCollection = new AspNetCoreCookieCollection(aspNetCoreHttpRequest.Cookies); 
        }

        /// <summary>
        /// Retrieves the value in the specified header field.
        /// Multiple header values are returned in an array.
        /// </summary>
        /// <param name="headerName">Header whom value will be returned</param>
        /// <returns>Header value array or an empty array</returns>
        public string[] GetHeaderValues(string headerName)
        {
            // A missing header gives an empty array here.
            return _httpRequest.Headers[headerName].ToArray();
        }

        /// <summary>
        /// Gets all query string variables.
        /// </summary>
        /// <param name="parameterName">Parameter name to get the values of</param>
        /// <returns>An array of values corrsponding to the 'parameterName' parameter</returns>
        public string[] GetQueryParameterValues(string parameterName)
        {
            return _httpRequest.Query[parameterName].ToArray();
        }

        /// <summary>
        /// Gets all query string variable keys.
        /// </summary>
        public ICollection<string> GetQueryParameterKeys()
        {
            return _httpRequest.Query.Keys;
        }

        /// <summary>
        /// Adds or sets an HTTP header to be sent with the request to the contents specified by name and value.
        /// </summary>
        /// <param name="headerName">Name of the header to add or set. Must not be null.</param>
        /// <param name="value">Content of the HTTP header. Must not be null.</param>
        public void SetHeader(string headerName, string value)
        {
            // see http://msdn.microsoft.com/en-us/library/system.net.webrequest.headers.aspx
            _httpRequest.Headers[headerName] = value;
        }
        
        public void AddHeader(string headerName, string value)
        {
            _httpRequest.Headers.Add(headerName, value);
        }
    } // class AspNetCoreHttpRequestAdapter
} // namespace MivoRia.Common.Server.HttpCompat
