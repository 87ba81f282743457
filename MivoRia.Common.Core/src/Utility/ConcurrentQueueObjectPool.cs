/*
 * Pools up to MaxItems instances of T in a concurrent queue. Borrow hands out the oldest pooled
 * item, or calls the factory when the queue is empty. Return runs the optional reset action, keeps
 * the item only while the tracked count is below MaxItems, and clears the caller's reference. The
 * counters are read and changed through Interlocked and feed PercentReuse and ToString.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MivoRia.Common.Core.Utility
{
	public class ConcurrentQueueObjectPool<T> : IDisposable
	{
		private ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

		private Action<T> _resetAction;
		private Func<T> _createFunction;

		private int _count;
		private long _maxItems;

		private int _totalCreates;
		private int _totalReuses;

		/// <summary>
		/// Adding 0 through Interlocked serves as an atomic read of the counter.
		/// </summary>
		public int Count => Interlocked.Add(ref _count, 0);

		public int MaxItems
		{
			get
			{
				return (int)Interlocked.Read(ref _maxItems);
			}
			// Only raises the limit. The loop ends at once when value is not larger, and otherwise
			// retries CompareExchange until the swap lands: with 10 stored, setting 5 changes
			// nothing and setting 20 stores 20.
			set
			{
				int origMaxItems;
				bool isSwapping;
				do
				{
					origMaxItems = MaxItems;
					isSwapping = value > origMaxItems;
				}
				while (isSwapping && Interlocked.CompareExchange(ref _maxItems, value, origMaxItems) != origMaxItems);
			}
		}

		public double PercentUtilized => MathUtility.GetPercentage(Count, MaxItems);

		public double PercentReuse
		{
			get
			{
				var totalReuses = TotalReuses;
				return MathUtility.GetPercentage(totalReuses, totalReuses + TotalCreates);
			}
		}

		public int TotalCreates => Interlocked.Add(ref _totalCreates, 0);

		public int TotalReuses => Interlocked.Add(ref _totalReuses, 0);

		public ConcurrentQueueObjectPool(int maxItems, Func<T> createFunction, Action<T> resetAction = null)
		{
			_maxItems = maxItems;
			_createFunction = createFunction;
			_resetAction = resetAction;
		}

		public override string ToString()
		{
			var totalCreates = TotalCreates;
			var totalReuses = TotalReuses;
			var count = Count;
			var percentReuse = MathUtility.GetPercentage(totalReuses, totalReuses + totalCreates);
			return $"{percentReuse:n2}% (count: {count:n0}; reuses: {totalReuses:n0}; creates: {totalCreates:n0})";
		}

		public void Dispose()
		{
			while (true)
			{
				if (_queue.TryDequeue(out var item) == false)
				{
					break;
				}
				if (item is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
		}

		public T Borrow()
		{
			T retVal;
			if (_queue.TryDequeue(out retVal))
			{
				Interlocked.Increment(ref _totalReuses);
				Interlocked.Decrement(ref _count);
			}
			else
			{
				Interlocked.Increment(ref _totalCreates);
				// Newly created items are not counted in _count; they enter it only when returned.
				retVal = _createFunction();
			}

			return retVal;
		}

		public void Return(ref T item)
		{
			_resetAction?.Invoke(item);

			var count = Count;
			if (count < MaxItems)
			{
				// An item returned while the pool is full is dropped without being disposed.
				Interlocked.Increment(ref _count);
				_queue.Enqueue(item);
			}

			item = default(T);
		}

		public T[] ToArray()
		{
			return _queue.ToArray();
		}
	}
}
