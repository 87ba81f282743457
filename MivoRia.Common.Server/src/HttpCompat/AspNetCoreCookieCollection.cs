/*
 * Presents an ASP.NET Core request's cookies through ICookieCollection by forwarding every member
 * to the wrapped IRequestCookieCollection. The struct holds only that reference, so copies of it
 * read the same cookies.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;

namespace MivoRia.Common.Server.HttpCompat
{
	public struct AspNetCoreCookieCollection : ICookieCollection
	{
		private IRequestCookieCollection _requestCookieCollection;

		public string this[string key]
		{
			get
			{
				// The result of TryGetValue is ignored: for a missing key the out value comes back
				// null, so the indexer returns null instead of throwing.
				_requestCookieCollection.TryGetValue(key, out var value);
				return value;
			}
		}

		public int Count => _requestCookieCollection.Count;

		public IEnumerable<string> Keys => _requestCookieCollection.Keys;

		public AspNetCoreCookieCollection(IRequestCookieCollection requestCookieCollection)
		{
			this._requestCookieCollection = requestCookieCollection;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _requestCookieCollection.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool ContainsKey(string key) => _requestCookieCollection.ContainsKey(key);

		public bool TryGetValue(string key, out string value) => _requestCookieCollection.TryGetValue(key, out value);
	}
}
