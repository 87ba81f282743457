/*
 * Stands in for an incoming request in tests, holding headers, query parameters and cookies in
 * in-memory dictionaries filled by the constructor and by setters. Several typed properties are
 * views over the header dictionary rather than fields, so setting ContentType and reading
 * Headers["Content-Type"] see the same value. The query string is parsed once, at construction, so
 * changing AbsoluteUrl later does not change the query parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace MivoRia.Common.Server.HttpCompat
{
	public class MockHttpRequestAdapter : IHttpRequestAdapter
	{
		IDictionary<string, StringValues> _headers = new Dictionary<string, StringValues>(StringComparer.OrdinalIgnoreCase);
		private MockCookieCollection _cookieCollection = new MockCookieCollection();
		IDictionary<string, StringValues> _queryParams;

		public string AbsoluteUrl { get; set; }
		public string RelativePath { get { return new Uri(AbsoluteUrl, UriKind.Absolute).LocalPath; } }
		/// <summary>
		/// A missing header reads as "0", giving 0. The setter stores the number as text, so 42
		/// becomes "42".
		/// </summary>
		public long ContentLength { get { return int.Parse(GetHeaderValues("Content-Length")?.FirstOrDefault() ?? "0"); } set { SetHeader("Content-Length", value.ToString()); } }
		public string ContentType { get { return GetHeaderValues("Content-Type")?.FirstOrDefault(); } set { SetHeader("Content-Type", value); } }
		public string Referrer { get { return GetHeaderValues("Referer")?.FirstOrDefault(); } set { SetHeader("Referer", value); } }
		public string RemoteIpAddress { get { return UserHostAddress; } set { UserHostAddress = value; } }
		public string UserAgent { get { return GetHeaderValues("User-Agent")?.FirstOrDefault(); } set { SetHeader("User-Agent", value); } }

		public bool IsSecureConnection { get; set; }
		public Stream InputStream { get; set; }
		public string UserHostAddress { get; set; } = "127.0.0.1";
		public string HttpMethod { get; set; }

		public IDictionary<string, StringValues> Headers { get => _headers; }

		public ICookieCollection Cookies { get => _cookieCollection; }

		internal MockHttpRequestAdapter(string requestUrl, Stream inputStream = null)
		{
			var urlBits = requestUrl.Split('?');

			if (urlBits.Length > 1)
				_queryParams = QueryHelpers.ParseQuery(urlBits[1]);
			else
				_queryParams = new Dictionary<string, StringValues>();

			this.AbsoluteUrl = requestUrl;

			if (inputStream != null)
				this.InputStream = inputStream;
		}

		public string[] GetHeaderValues(string headerName)
		{
			string[] retValue = null;

			// Header names are matched case-insensitively, since the dictionary uses an
			// ignore-case comparer.
			if(_headers?.TryGetValue(headerName, out var value) ?? false)
            {
				// StringValues converts to an array holding each stored value, so a value set by
				// SetHeader gives a one-element array.
				retValue = (string[])value;
            }

			return retValue;
		}

        public string[] GetQueryParameterValues(string parameterName)
        {
            string[] retValue = null;

            if (_queryParams?.TryGetValue(parameterName, out var value) ?? false)
            {
                retValue = (string[])value;
            }

            return retValue;
        }

        /// <summary>
        /// Replaces any earlier values for the name instead of appending, unlike the mock
        /// response's SetHeader.
        /// </summary>
        public void SetHeader(string headerName, string value) { _headers[headerName] = value; }

		public ICollection<string> GetQueryParameterKeys()
		{
			// Returns the dictionary's live key collection rather than a snapshot.
			return _queryParams.Keys;
		}

		public void SetCookie(string name, string value)
		{
			_cookieCollection[name] = value;
		}

		class MockCookieCollection : ICookieCollection
        {
            Dictionary<string, string> _cookieDict = new Dictionary<string, string>();
            public string this[string key]
            {
                get
                {
                    // A missing cookie reads as null instead of throwing.
                    if (_cookieDict.TryGetValue(key, out var value))
                        return value;
                    return null;
                }
                set
                {
                    _cookieDict[key] = value;
                }
            }

            public int Count => _cookieDict.Count;

            public IEnumerable<string> Keys => _cookieDict.Keys;

            public bool ContainsKey(string key) => _cookieDict.ContainsKey(key);

            public bool TryGetValue(string key, out string value) => _cookieDict.TryGetValue(key, out value);
            public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _cookieDict.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
	}
}
