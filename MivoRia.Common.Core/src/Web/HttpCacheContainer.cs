/*
 * Exposes an HttpContext's ASP.NET Cache through ICacheContainer: reads, writes and removals pass
 * straight to that Cache. The Insert overloads turn a list of other cache keys into a
 * CacheDependency, so removing any of those keys also evicts the new entry.
 */
using System;
using System.Web;
using System.Web.Caching;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
    public class HttpCacheContainer : ICacheContainer
    {
        private Cache _HttpCache;

        public HttpCacheContainer(HttpContext context)
        {
            _HttpCache = context.Cache;
        }

        public object this[string key]
        {
            get
            {
                return _HttpCache[key];
            }
            set
            {
                _HttpCache[key] = value;
            }
        }

        public object Remove(string key)
        {
            return _HttpCache.Remove(key);
        }

        public void Insert(string key, object value, string[] dependencyCachekeys)
        {
            // A null key array inserts with no dependency; the other two overloads do the same and
            // add expiration, priority and a removal callback.
            _HttpCache.Insert(key, value, dependencyCachekeys == null ? null : new CacheDependency(null, dependencyCachekeys));
        }

        public void Insert(string key, object value, string[] dependencyCachekeys, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            _HttpCache.Insert(key, value, dependencyCachekeys == null ? null : new CacheDependency(null, dependencyCachekeys), absoluteExpiration, slidingExpiration);
        }

        public void Insert(string key, object value, string[] dependencyCachekeys, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemPriority priority, CacheItemRemovedCallback onRemoveCallback)
        {
            _HttpCache.Insert(key, value, dependencyCachekeys == null ? null : new CacheDependency(null, dependencyCachekeys), absoluteExpiration, slidingExpiration, priority, onRemoveCallback);
        }

        public void Clear()
        {
            // Clearing is not supported, and this always throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
