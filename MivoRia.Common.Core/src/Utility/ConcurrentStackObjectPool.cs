/*
 * Works like ConcurrentQueueObjectPool but keeps items in a ConcurrentStack, so Borrow hands back
 * the most recently returned item first. Borrow pops an item or calls the factory. Return resets
 * the item, pushes it while the count is below MaxItems, and clears the caller's reference.
 * Dispose pops everything and disposes items that implement IDisposable, while Interlocked
 * counters track pooled items, creates and reuses.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MivoRia.Common.Core.Utility
{
	public class ConcurrentStackObjectPool<T> : IDisposable
	{
		private ConcurrentStack<T> _stack = new ConcurrentStack<T>();

		private Action<T> _resetAction;
		private Func<T> _createFunction;

		private int _count;
		private long _maxItems;

		private int _totalCreates;
		private int _totalReuses;

		public int Count => Interlocked.Add(ref _count, 0);

		public int MaxItems
		{
			get
			{
				return (int)Interlocked.Read(ref _maxItems);
			}
			// This compare-and-swap loop only ever increases the limit; a smaller or equal value
			// leaves it unchanged.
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

		public ConcurrentStackObjectPool(int maxItems, Func<T> createFunction, Action<T> resetAction = null)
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
				if (_stack.TryPop(out var item) == false)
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
			if (_stack.TryPop(out retVal))
			{
				Interlocked.Increment(ref _totalReuses);
				// _count mirrors the number of items in the stack: it drops on each reuse and
				// rises on each pooled return.
				Interlocked.Decrement(ref _count);
			}
			else
			{
				Interlocked.Increment(ref _totalCreates);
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
				Interlocked.Increment(ref _count);
				_stack.Push(item);
			}

			// The caller's variable is reset to default even when the item was not kept, so the
			// reference can't be used after returning.
			item = default(T);
		}
	}
}
