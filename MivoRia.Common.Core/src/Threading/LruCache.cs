using System;
using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Common.Core.Threading
{
    /// <summary>
    /// Approximate LRU cache: recency is a serial per slot, and eviction picks the lowest serial
    /// among a sample. Once full, it switches to bypass for good when the hit ratio is too low.
    /// </summary>
    public class LruCache<T, S>
    {
        /// <summary>
        /// The actual cache storage (contains also the index of the item in the eviction lookup)
        /// </summary>
        private readonly Dictionary<T, (int index, S value)> _cache;

        /// <summary>
        /// Necessary for randomizing in eviction
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// Thread Synchronization
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Eviction lookup
        /// </summary>
        private readonly (T item, uint serial)[] _lruArray;

        /// <summary>
        /// The actual cache capacity
        /// </summary>
        private readonly int _capacity;

        /// <summary>
        /// The # of items to evaluate during eviction to detect the LRU
        /// </summary>
        /// <remarks>
        /// The lower this number the faster the eviction itself
        /// BUT the risk of evicting a recently used item is higher
        /// </remarks>
        private readonly int _maxItemsForEviction;

        /// <summary>
        /// keeps the last used number to detect the least recently used
        /// </summary>
        private uint _currentLru;

        /// <summary>
        /// cache hit counter
        /// </summary>
        private int _cacheHits;
		
        /// <summary>
        /// cache miss counter
        /// </summary>
        private int _cacheMisses;

        /// <summary>
        /// cache evictions counter
        /// </summary>
        private int _cacheEvictions;

        private float _minCacheHitRatio;
        private long _bypassMode;

        public int CacheHits => _cacheHits;

        public int CacheMisses => _cacheMisses;

        public int CacheEvictions => _cacheEvictions;

        public bool IsBypass => Interlocked.Read(ref _bypassMode) == 1;

        public LruCache(int capacity, int maxItemsForEviction = 0, int minCacheHitRatioPct = 30)
        {
            _capacity = capacity;
            // Zero means scan every slot; larger values are capped at capacity. For example,
            // capacity 100 with 10 samples 10 random slots per eviction.
            _maxItemsForEviction = maxItemsForEviction == 0 ? _capacity : Math.Min(_capacity, maxItemsForEviction);
            _cache = new Dictionary<T, (int, S)>(capacity);
            _lruArray = new (T, uint)[capacity];
            // Percent to fraction: 30 becomes 0.3. Zero disables the bypass check.
            _minCacheHitRatio = minCacheHitRatioPct / 100f;
        }

        public S GetOrAdd(T item, Func<T, S> convert)
        {
            // Bypass skips the lock and the cache entirely until Clear resets it.
            if (IsBypass)
                return convert(item);

            lock (_lock)
            {
                if (_cache.TryGetValue(item, out var cacheItem))
                {
                    // exists -> update
                    Interlocked.Increment(ref _cacheHits);
                    // A fresh serial marks the slot as most recently used; a lower serial means
                    // older.
                    _lruArray[cacheItem.index] = (item, ++_currentLru); // update LRU
                    return cacheItem.value;
                }

                // does not exist -> add

                Interlocked.Increment(ref _cacheMisses);

                // convert runs inside the lock, so slow conversions block every other caller. It runs
                // before any eviction or slot claim, so a throwing convert leaves the cache as it was.
                var value = convert(item);

                // check availability
                var cacheCount = _cache.Count;
                int index;
                // Slots fill in order 0..capacity-1 while the dictionary has room, so the
                // dictionary count equals the next free slot.
                if(cacheCount < _capacity)
                {
                    // capacity is left
                    index = cacheCount;
                }
                else
                {
                    // no capacity left -> limit cache hit ratio check cache hit ratio and go to bypass if needed
                    if (_minCacheHitRatio > 0)
                    {
                        // Checked only when full. For example, with ratio 0.3, 20 hits and 80
                        // misses gives 20 < 30, so caching stops and this item is not stored.
                        if(_cacheHits < _minCacheHitRatio * (_cacheHits + _cacheMisses))
                        {
                            _bypassMode = 1;
                            return value;
                        }
                    }

                    // no capacity left -> evict item and replace it
                    index = Evict();
                }

                _lruArray[index] = (item, ++_currentLru);
                _cache[item] = (index, value);
                return value;
            }
        }

        /// <summary>
        /// Reads the dictionary without taking the lock.
        /// </summary>
        public bool ContainsKey(T item) => _cache.ContainsKey(item);

        public void Clear()
        {
            lock (_lock)
            {
                _bypassMode = 0;
                _cache.Clear();
                // Serials restart at 0. The slot array is not cleared, and the dictionary count sends
                // new items back to slot 0 onward.
                _currentLru = 0;
                _cacheHits = 0;
                _cacheMisses = 0;
                _cacheEvictions = 0;
            }
            
        }

        /// <summary>
        /// evict the least recently used by evaluating multiple random items
        /// </summary>
        /// <returns></returns>
        private int Evict()
        {
            Interlocked.Increment(ref _cacheEvictions);

            var leastRecentlyUsedItem = default(T);
            // Starting at MaxValue means any real serial wins the comparison.
            var leastRecentlyUsedSerial = uint.MaxValue;
            var leastIndex = 0;

            if (_maxItemsForEviction < _capacity)
            {
                // use only some cache items for evaluation (faster)

                for (var i = 0; i < _maxItemsForEviction; i++)
                {
                    // Sampling with replacement can pick the same slot twice, so the oldest item
                    // may be missed.
                    var index = _random.Next(_capacity);
                    var (item, serial) = _lruArray[index];
                    if (serial < leastRecentlyUsedSerial)
                    {
                        leastIndex = index;
                        leastRecentlyUsedSerial = serial;
                        leastRecentlyUsedItem = item;
                    }
                }
            }
            else
            {
                // use all cache items for evaluation (slower)

                for (var i = 0; i < _capacity; i++)
                {
                    var (item, serial) = _lruArray[i];
                    if (serial < leastRecentlyUsedSerial)
                    {
                        leastIndex = i;
                        leastRecentlyUsedSerial = serial;
                        leastRecentlyUsedItem = item;
                    }
                }
            }

            // Removes the chosen key; its slot index is returned for reuse by the new item.
            _cache.Remove(leastRecentlyUsedItem);

            return leastIndex;
        }
    }
}
