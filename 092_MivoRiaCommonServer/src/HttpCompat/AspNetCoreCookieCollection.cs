/*
 * Adapts the ASP.NET Core request cookie collection to ICookieCollection by forwarding every
 * member to the wrapped IRequestCookieCollection. Request adapters and test doubles can then
 * expose cookies through one read-only interface. The struct keeps no state beyond that one
 * reference.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Collections;
using System.Collections.Generic;

namespace MivoRia.Common.Server.HttpCompat
{
    /// <summary>
    /// Wraps Core.Server cookie collection with interface applicable to test implementations.
    /// </summary>
    public struct AspNetCoreCookieCollection : ICookieCollection
    {
        /// <summary>
        /// Only the constructor assigns this field, and every member reads the cookies through it.
        /// </summary>
        private IRequestCookieCollection _requestCookieCollection;

        ///<inheritdoc/>
        public string this[string key] 
        {
            get
            {
                // The bool result is ignored because, for a missing key, the out variable comes
                // back null, so the indexer returns null instead of throwing.
                _requestCookieCollection.TryGetValue(key, out var retVal);

                return retVal;
            }
        }

        ///<inheritdoc/>
        public int Count { get { return _requestCookieCollection.Count; } }

        ///<inheritdoc/>
        public IEnumerable<string> Keys { get { return _requestCookieCollection.Keys; } }

        /// <summary>
        /// Creates a new instance of AspNetCoreCookieCollection.
        /// </summary>
        /// <param name="requestCookieCollection">Request cookie collection.</param>
        public AspNetCoreCookieCollection(IRequestCookieCollection requestCookieCollection)
        {
            _requestCookieCollection = requestCookieCollection;
        }

        ///<inheritdoc/>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // The wrapped collection already enumerates name/value string pairs, so its enumerator
            // is returned unchanged.
            return _requestCookieCollection.GetEnumerator();
        }

        ///<inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ///<inheritdoc/>
        public bool ContainsKey(string key)
        {
            return _requestCookieCollection.ContainsKey(key);
        }

        ///<inheritdoc/>
        public bool TryGetValue(string key, out string value)
        {
            return _requestCookieCollection.TryGetValue(key, out value);
        }
    }
}
