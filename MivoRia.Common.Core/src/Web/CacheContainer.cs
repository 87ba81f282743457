/*
 * Keeps objects in a lock-guarded in-memory dictionary, with optional absolute or sliding
 * expiration and links from parent items to dependent child items. Expiration is checked only when
 * an item is retrieved, and an expired item is removed at that point. Removing or expiring an item
 * also removes, recursively, every item registered as depending on it. Removal callbacks run
 * inside the lock with the reason Expired, Removed or DependencyChanged.
 */
using System;
using System.Collections.Generic;
using System.Web.Caching;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Web
{
  public class CacheContainer : ICacheContainer
  {
    class CachedItem
    {
      public CachedItem(object data)
      {
        this.Data = data;
        // DateTime.MinValue marks an item that never expires.
        this.Expiration = DateTime.MinValue;
        this.SlidingExpiration = TimeSpan.Zero;
      }

      public object Data { get; set; }

      public DateTime Expiration { get; set; }

      public TimeSpan SlidingExpiration { get; set; }

      public CacheItemRemovedCallback OnRemoveCallback { get; set; }

      /// <summary>
      /// Keys of items inserted with this item as a dependency; they are removed along with it.
      /// </summary>
      public List<string> ChildKeys { get; set; }
    }

    private ILogger _log;

    private object _objectLock = new object();
    private IDictionary<string, CachedItem> _inMemoryCache = new Dictionary<string, CachedItem>();

    public CacheContainer(ILogger defaultLogger)
    {
      _log = defaultLogger;
    }

    #region ICacheContainer methods

    public object this[string key]
    {
      get { return this.Retrieve(key, false); }
      set { this.Insert(key, value, null); }
    }

    public object Retrieve(string key, bool remove)
    {
      lock (_objectLock)
      {
        // A missing key and a stored null value both return null.
        if (!_inMemoryCache.ContainsKey(key))
        {
          _log.Info("CacheContainer - key '" + key + "' not found.");
          return null;
        }

        CachedItem item = _inMemoryCache[key];
        if (item.Expiration != DateTime.MinValue)
        {
          // Compared against UtcNow, so absolute expirations must be given in UTC.
          if (item.Expiration < DateTime.UtcNow)
          {
            RemoveChild(item);

            _inMemoryCache.Remove(key);
            if (item.OnRemoveCallback != null)
            {
              item.OnRemoveCallback(key, item.Data, CacheItemRemovedReason.Expired);
            }

            _log.Info("CacheContainer - key '" + key + "' expiered.");

            return null;
          }

          if (item.SlidingExpiration != TimeSpan.Zero)
          {
            // A sliding item inserted with 10 minutes and read 4 minutes later now expires 10
            // minutes after that read.
            item.Expiration = DateTime.UtcNow.Add(item.SlidingExpiration);
            _log.Info("CacheContainer - key '" + key + "' updated Expiration.");
          }
        }

        // Expiry is checked first, so removing an expired key reports Expired rather than Removed.
        if (remove)
        {
          RemoveChild(item);

          _inMemoryCache.Remove(key);
          if (item.OnRemoveCallback != null)
          {
            item.OnRemoveCallback(key, item.Data, CacheItemRemovedReason.Removed);
          }

          _log.Info("CacheContainer - key '" + key + "' removed.");
        }

        return item.Data;
      }
    }

    /// <summary>
    /// Removes descendants depth-first, each with its callback; child keys no longer cached are
    /// skipped.
    /// </summary>
    private void RemoveChild(CachedItem item)
    {
      if (item.ChildKeys == null || item.ChildKeys.Count == 0)
      {
        return;
      }

      foreach (string childKey in item.ChildKeys)
      {
        if (_inMemoryCache.ContainsKey(childKey))
        {
          CachedItem childItem = _inMemoryCache[childKey];
          RemoveChild(childItem);

          _inMemoryCache.Remove(childKey);
          if (childItem.OnRemoveCallback != null)
          {
            childItem.OnRemoveCallback(childKey, childItem.Data, CacheItemRemovedReason.DependencyChanged);
          }

          _log.Info("CacheContainer - key '" + childKey + "' DependencyChanged.");
        }
      }
    }

    public void Insert(string key, object value, string[] dependencyCachekeys)
    {
      lock (_objectLock)
      {
        // Dependency keys not currently cached are ignored. Replacing a key gives it a new item
        // without child keys, so its earlier dependents are no longer removed with it.
        AddChildKey(key, dependencyCachekeys);

        _inMemoryCache[key] = new CachedItem(value);
      }

      _log.Info("CacheContainer - key '" + key + "' added.");
    }

    public void Insert(string key, object value,
        string[] dependencyCachekeys, DateTime absoluteExpiration, TimeSpan slidingExpiration)
    {
      this.Insert(key, value, dependencyCachekeys, absoluteExpiration,
        slidingExpiration, CacheItemPriority.Normal, null);
    }

    public void Insert(string key, object value, string[] dependencyCachekeys, DateTime absoluteExpiration,
        TimeSpan slidingExpiration, CacheItemPriority priority, CacheItemRemovedCallback onRemoveCallback)
    {
      // The priority argument is accepted but not stored.
      CachedItem cachedItem = new CachedItem(value);
      cachedItem.OnRemoveCallback = onRemoveCallback;

      // An absolute expiration takes precedence and the sliding value is ignored. Otherwise a zero
      // sliding value makes the item expire at once, because Expiration is set to the insertion
      // time.
      if(absoluteExpiration != DateTime.MinValue)
      {
        cachedItem.Expiration = absoluteExpiration;
        cachedItem.SlidingExpiration = TimeSpan.Zero;
      }
      else
      {
        cachedItem.Expiration = DateTime.UtcNow.Add(slidingExpiration);
        cachedItem.SlidingExpiration = slidingExpiration;
      }

      lock (_objectLock)
      {
        AddChildKey(key, dependencyCachekeys);

        _inMemoryCache[key] = cachedItem;
      }

      _log.Info(
        string.Format(
          "CacheContainer - key '{0}' added with expiration {1} and slipage {2}(mn).",
          key, cachedItem.Expiration, cachedItem.SlidingExpiration.TotalMinutes));
    }

    private void AddChildKey(string key, string[] dependencyCachekeys)
    {
      if (dependencyCachekeys == null)
      {
        return;
      }

      foreach (string depndencyKey in dependencyCachekeys)
      {
        if (_inMemoryCache.ContainsKey(depndencyKey))
        {
          CachedItem depndencyItem = _inMemoryCache[depndencyKey];
          if (depndencyItem.ChildKeys == null)
          {
            depndencyItem.ChildKeys = new List<string>();
          }

          depndencyItem.ChildKeys.Add(key);
        }
      }
    }

    public object Remove(string key)
    {
      return Retrieve(key, true);
    }

    /// <summary>
    /// Drops every item without calling any removal callback.
    /// </summary>
    public void Clear()
    {
      lock (_objectLock)
      {
        _inMemoryCache.Clear();
      }
    }

    #endregion
  }
}
