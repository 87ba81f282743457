using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Pool of reusable MemoryStreams. Borrow hands out a BorrowedMemoryStream; disposing it empties it and
    /// returns it to the pool (up to MaxItems pooled streams).
    /// </summary>
    public class MemoryStreamPool
    {
        private readonly ConcurrentBag<BorrowedMemoryStream> _items = new ConcurrentBag<BorrowedMemoryStream>();
        private int _totalCreates;
        private int _totalReuses;
        private int _countBorrowed;

        public MemoryStreamPool(int maxItems, int memoryStreamInitialSize)
        {
            MaxItems = maxItems;
            MemoryStreamInitialSize = memoryStreamInitialSize;
        }

        public int MaxItems { get; set; }
        public int MemoryStreamInitialSize { get; set; }

        /// <summary>Streams waiting in the pool.</summary>
        public int Count => _items.Count;
        public int TotalCreates => _totalCreates;
        public int TotalReuses => _totalReuses;

        /// <summary>Streams in use as a percentage of MaxItems.</summary>
        public double PercentUtilized => 0 < MaxItems ? 100.0 * Volatile.Read(ref _countBorrowed) / MaxItems : 0.0;

        /// <summary>Borrows served from the pool as a percentage of all borrows.</summary>
        public double PercentReuse
        {
            get
            {
                int total = _totalCreates + _totalReuses;
                return 0 < total ? 100.0 * _totalReuses / total : 0.0;
            }
        }

        public BorrowedMemoryStream Borrow()
        {
            Interlocked.Increment(ref _countBorrowed);
            if (_items.TryTake(out BorrowedMemoryStream stream))
            {
                Interlocked.Increment(ref _totalReuses);
                stream.IsReturned = false;
                return stream;
            }
            Interlocked.Increment(ref _totalCreates);
            return new BorrowedMemoryStream(this, MemoryStreamInitialSize);
        }

        private void Return(BorrowedMemoryStream stream)
        {
            Interlocked.Decrement(ref _countBorrowed);
            stream.SetLength(0);
            if (_items.Count < MaxItems)
            {
                _items.Add(stream);
            }
            else
            {
                stream.Release();
            }
        }

        /// <summary>
        /// A MemoryStream that goes back to its pool when disposed.
        /// </summary>
        public class BorrowedMemoryStream : MemoryStream
        {
            private readonly MemoryStreamPool _pool;

            internal BorrowedMemoryStream(MemoryStreamPool pool, int capacity)
                : base(capacity)
            {
                _pool = pool;
            }

            internal bool IsReturned { get; set; }

            internal void Release()
            {
                base.Dispose(true);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !IsReturned)
                {
                    IsReturned = true;
                    _pool.Return(this);
                }
            }
        }
    }
}
