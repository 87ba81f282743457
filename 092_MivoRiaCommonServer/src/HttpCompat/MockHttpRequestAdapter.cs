using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using System.Linq;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// An HttpRequest simulator that provides the same interface offered by IHttpRequestAdapter for unit testing. All header and 
    /// querystring parameter access is case-insensitive and properties can be set after creation.
    /// </summary>
    public class MockHttpRequestAdapter : IHttpRequestAdapter
    {
        /// <summary>
        /// The query parameters.
        /// </summary>
        private IDictionary<string, StringValues> _queryParams;

        ///<inheritdoc/>
        public string AbsoluteUrl { get; set; }

        ///<inheritdoc/>
        /// <remarks>Automatically derived from the AbsoluteUrl.</remarks>
        public string RelativePath { get { return new System.Uri(AbsoluteUrl, System.UriKind.Absolute).LocalPath; } }

        ///<inheritdoc/>
        /// <remarks>Uses the "Content-Length" header if provided otherwise returns 0.</remarks>
        public long ContentLength
        {
            get
            {
                // Header values are parsed as int, so a length above int.MaxValue or a non-numeric
                // header throws. With no header the result is 0.
                return int.Parse(GetHeaderValues("Content-Length")?.FirstOrDefault() ?? "0");
            }

            set
            {
                // The value is stored as text in the header dictionary, so the header and this
                // property always agree.
                SetHeader("Content-Length", value.ToString());
            }
        }

        ///<inheritdoc/>
        /// <remarks>Uses the "Content-Type" header if provided otherwise returns null.</remarks>
        public string ContentType
        {
            // This returns null when the header is absent.
            get { return GetHeaderValues("Content-Type")?.FirstOrDefault(); }
            set { SetHeader("Content-Type", value); }
        }

        /// <summary>
        /// Gets and sets the "Referer" header.
        /// </summary>
        public string Referrer
        {
            // The header name keeps the HTTP spelling "Referer", while the property uses
            // "Referrer".
            get { return GetHeaderValues("Referer")?.FirstOrDefault(); }
            set { SetHeader("Referer", value); }
        }

        ///<inheritdoc />
        public string RemoteIpAddress
        {
            // This is an alias, so setting either RemoteIpAddress or UserHostAddress changes both.
            get { return UserHostAddress; }
            set { UserHostAddress = value; }
        }

        ///<inheritdoc/>
        /// <remarks>Uses the "User-Agent" header if provided otherwise returns null.</remarks>
        public string UserAgent
        {
            get { return GetHeaderValues("User-Agent")?.FirstOrDefault(); }
            set { SetHeader("User-Agent", value); }
        }

        ///<inheritdoc/>
        /// <remarks>Set to true and it will look like it came from https because it will respond in 
        /// the same way that any other IHttpRequestAdapter would, so it is faithful to the target platforms.</remarks>
        public bool IsSecureConnection { get; set; }

        ///<inheritdoc/>
        public Stream InputStream { get; set; }

        ///<inheritdoc/>
        public string UserHostAddress { get; set; } = "127.0.0.1";

        ///<inheritdoc/>
        public string HttpMethod { get; set; }

        ///<inheritdoc/>
        public IDictionary<string, StringValues> Headers => _headers;
        /// <summary>
        /// This uses a case-insensitive comparer, matching the class summary; "content-type" will
        /// find "Content-Type".
        /// </summary>
        IDictionary<string, StringValues> _headers = new Dictionary<string, StringValues>(System.StringComparer.OrdinalIgnoreCase);

        ///<inheritdoc/>
        public ICookieCollection Cookies => _cookieCollection;
        private MockCookieCollection _cookieCollection = new MockCookieCollection();

        /// <summary>
        /// Initializes a new instance of the class MockHttpRequestAdapter.
        /// </summary>
        /// <param name="requestUrl">Sets the AbsoluteUrl.</param>
        /// <param name="inputStream">Optional request body stream.</param>
        internal MockHttpRequestAdapter(string requestUrl, Stream inputStream = null)
        {
            // Everything after the first '?' is the query. A second '?' would split again, so only
            // the text between the first and second '?' is parsed.
            var urlQueryStringSplit = requestUrl.Split(separator: '?');
            if (urlQueryStringSplit.Length > 1)
                _queryParams = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(urlQueryStringSplit[1]);
            else
                _queryParams = new Dictionary<string, StringValues>();

            AbsoluteUrl = requestUrl;
            if (inputStream != null)
                InputStream = inputStream;
        }

        ///<inheritdoc/>
        public string[] GetHeaderValues(string headerName)
        {
            string[] retVal = null;
            StringValues vals = default(StringValues);

            // Implicit StringValues to string[] conversion.
            if (_headers?.TryGetValue(headerName, out vals) ?? false)
                retVal = vals;

            return retVal;
        }

        ///<inheritdoc/>
        public string[] GetQueryParameterValues(string parameterName)
        {
            string[] retVal = null;
            StringValues vals = default(StringValues);

            // Keys from ParseQuery use a case-insensitive comparer; the empty dictionary created
            // in the constructor does not.
            if (_queryParams?.TryGetValue(parameterName, out vals) ?? false)
                retVal = vals;

            return retVal;
        }

        ///<inheritdoc/>
        public void SetHeader(string headerName, string value)
        {
            // Assigning here replaces all earlier values for the header.
            _headers[headerName] = value;
        }

        /// <summary>
        /// Gets a list of all query parameters included in an HTTP request.
        /// </summary>
        /// <returns>A list of query parameters, if any.</returns>
        public ICollection<string> GetQueryParameterKeys()
        {
            return _queryParams.Keys;
        }

        /// <summary>
        /// Set a cookie name and value.
        /// </summary>
        public void SetCookie(string name, string value)
        {
            // A later call with the same name overwrites the earlier value.
            _cookieCollection[name] = value;
        }

        private class MockCookieCollection : ICookieCollection
        {
            private Dictionary<string, string> _cookieDict = new Dictionary<string, string>();

            public string this[string key]
            {
                get
                {
                    // A missing cookie returns null instead of throwing, matching the other cookie
                    // collections.
                    return _cookieDict.TryGetValue(key, out var v)
                        ? v
                        : null;
                }
                set
                {
                    _cookieDict[key] = value;
                }
            }

            public int Count { get { return _cookieDict.Count; } }
            public IEnumerable<string> Keys { get { return _cookieDict.Keys; } }

            public bool ContainsKey(string key)
            {
                return _cookieDict.ContainsKey(key);
            }

            public bool TryGetValue(string key, out string value)
            {
                return _cookieDict.TryGetValue(key, out value);
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return _cookieDict.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
