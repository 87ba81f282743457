/*
 * Presents a System.Web HttpCookieCollection through ICookieCollection as name-to-value string
 * pairs. A null collection, including the one in a default-constructed struct, behaves as empty:
 * every lookup yields null or false and enumeration yields nothing.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MivoRia.Common.Core.Utility;

#endregion

namespace MivoRia.Common.Server.HttpCompat
{
    public struct SystemWebCookieCollection : ICookieCollection
    {
        private HttpCookieCollection _cookieCollection;

        /// <summary>
        /// Returns the cookie's Value, or null when the collection or the cookie is missing.
        /// </summary>
        public string this[string key] => _cookieCollection?[key]?.Value;
        public int Count => _cookieCollection?.Count ?? 0;
        public IEnumerable<string> Keys => _cookieCollection?.AllKeys ?? Enumerable.Empty<string>();

        public SystemWebCookieCollection(HttpCookieCollection cookieCollection)
        {
            _cookieCollection = cookieCollection;
        }


        public bool ContainsKey(string key)
        {
            return _cookieCollection?[key] != null;
        }


        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return EnumerateKeyValues().GetEnumerator();
        }


        /// <summary>
        /// Unlike ContainsKey, this returns false for a cookie that exists but has an empty value,
        /// while value is still set to "".
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            value = _cookieCollection?[key]?.Value;
            return !string.IsNullOrEmpty(value);
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


        /// <summary>
        /// The indexer here needs no null check because Keys is empty whenever _cookieCollection is
        /// null, so the loop body never runs.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> EnumerateKeyValues()
        {
            foreach (string key in Keys)
            {
                yield return new KeyValuePair<string, string>(key, _cookieCollection[key].Value);
            }
        }
    }
}
