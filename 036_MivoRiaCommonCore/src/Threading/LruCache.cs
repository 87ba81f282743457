using System;
using System.Collections.Generic;
using System.Threading;

namespace MivoRia.Common.Core.Threading
{
	/// <summary>
	/// A fixed-size cache. Each slot in _lruArray records a key and the counter value of its last
	/// use, and the dictionary maps each key to its slot index and value.
	/// </summary>
	public class LruCache<T, S>
	{

		private readonly object _lock = new object();

		//backing array as soon as it is full
		private readonly (T key, uint lru)[] _lruArray;

		private readonly Dictionary<T, (int lruIndex, S value)> _cache;
		private readonly int _capacity;
		/// <summary>
		/// 0 in the constructor means scan every slot, giving exact LRU; a smaller number samples
		/// that many random slots and evicts the oldest among them.
		/// </summary>
		private readonly int _maxItemsForEviction; //1= random, _capacity = LRU

		//the current value of the LRU counter
		private uint _currentLru;

		public int CacheHits => _cacheHits;

		public int CacheMisses => _cacheMisses;

		public int CacheEvictions => _cacheEvictions;

		private int _cacheHits;
		private int _cacheMisses;
		private int _cacheEvictions;
		//randomness..
		private readonly Random _random = new Random();

		private float _minCacheHitRatio;
		private long _bypassMode;

		public LruCache(int capacity, int maxItemsForEviction = 0, int minCacheHitRatioPct = 30)
		{
			_capacity = capacity;
			_maxItemsForEviction = maxItemsForEviction == 0 ? _capacity : Math.Min(_capacity, maxItemsForEviction);
			_cache = new Dictionary<T, (int lruIndex, S value)>(capacity);
			_lruArray = new (T key, uint lru)[capacity];
			// Example: 30 becomes 0.3, so once the cache is full, a hit ratio below 30% switches
			// to bypass mode.
			_minCacheHitRatio = minCacheHitRatioPct / 100f;
		}

		public bool IsBypass => Interlocked.Read(ref _bypassMode) == 1; //forces all loads, no cache GET-ADD will be performed

		public S GetOrAdd(T item, Func<T, S> convert)
		{
			if (IsBypass)
				return convert(item);
			
			lock (_lock)
			{
				//test the cached value
				if (_cache.TryGetValue(item, out var value))
				{
					Interlocked.Increment(ref _cacheHits);
					// Refreshes the slot's counter so this key becomes the most recently used.
					_lruArray[value.lruIndex] = (item, ++_currentLru);
					return value.value;
				}

				//not found, increment count
				Interlocked.Increment(ref _cacheMisses);

				// convert runs before any eviction or slot claim, so a throwing convert leaves the
				// cache as it was.
				var i = convert(item);

				//buid a new value
				var valueIndex = _cache.Count;
				// While the cache is not full, the next free slot is the current count, because
				// slots are filled in order and removed only when replaced.
				if (valueIndex < _capacity)
				{
					//not yet full, no need for eviction, fill all the way
				}
				else //find the evict candidate
				{
					if (_minCacheHitRatio > 0)
					{
						// Checked only when an eviction is needed. Once set, bypass stays on and
						// every call just converts, until Clear resets it.
						if (_cacheHits < _minCacheHitRatio * (_cacheHits + _cacheMisses))
						{
							_bypassMode = 1;
							return i;
						}
					}

					valueIndex = Evict();
				}

				_lruArray[valueIndex] = (item, ++_currentLru);
				_cache[item] = (valueIndex, i);
				return i;
			}
		}

		public bool ContainsKey(T item)
		{
			return _cache.ContainsKey(item);
		}

		// clear all
		public void Clear()
		{
			lock (_lock)
			{
				_bypassMode = 0;
				_cache.Clear();
				// _lruArray is not cleared, but its slots are only read for eviction, which first
				// refills slots from index 0 because the dictionary count restarts at 0.
				_currentLru = 0;
				_cacheHits = 0;
				_cacheMisses = 0;
				_cacheEvictions = 0;
			}
		}

		//evict the candidate item by removing it from the cache only
		private int Evict()
		{
			Interlocked.Increment(ref _cacheEvictions);

			T candidateKey = default;
			uint oldestLru = uint.MaxValue;
			var oldestLruIndex = 0;

			if (_maxItemsForEviction < _capacity)
			{
				for (var i = 0; i < _maxItemsForEviction; i++)
				{
					// Sampling is with replacement, so the same slot can be picked more than once.
					var index = _random.Next(_capacity);
					var (key, lru) = _lruArray[index];
					if (lru < oldestLru)
					{
						oldestLruIndex = index;
						oldestLru = lru;
						candidateKey = key;
					}
				}
			}
			else
			{
				//all of them
				for (var i = 0; i < _capacity; i++)
				{
					//while we are in this loop, _lruArray is constant
					var (key, lru) = _lruArray[i];
					if (lru < oldestLru)
					{
						oldestLruIndex = i;
						oldestLru = lru;
						candidateKey = key;
					}
				} //for

			}
			// Only the dictionary entry is removed; the caller reuses the returned slot for the
			// new key.
			_cache.Remove(candidateKey);
			return oldestLruIndex;
		}
	}
}
