namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Only allow a fixed (maximum) number of items in the queue.
    /// If an item is added and the queue is full, the oldest item is dequeued
    /// </summary>
    /// <typeparam name="T"> Object type bound by equatable, and the binary read/write interfaces </typeparam>
    public class FixedSizeQueue<T> : Queue<T>, IEquatable<FixedSizeQueue<T>>, IBinaryWriter where T : IEquatable<T>, IBinaryWriter, IBinaryReader
    {
        /// <summary>
        /// The number of elements allowed in the queue.
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// Guards only Enqueue. Other inherited Queue members bypass this lock.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Constructor copying the items from, in the order specified, the passed <paramref name="other"/>.
        /// </summary>
        /// <param name="other"> Target item to copy from </param>
        /// <param name="size"> Maximum elements allowed </param>
        public FixedSizeQueue(ICollection<T> other, int size) : base(other)
        {
            Size = size;
        }

        /// <summary>
        /// Constructor to create a queue with the maximum size provided.
        /// </summary>
        /// <param name="size"> Maximum elements allowed </param>
        /// <exception cref="ArgumentOutOfRangeException"> When the size is less than 1 </exception>
        public FixedSizeQueue(int size)
        {
            // The copy constructor takes Size from its size argument.
            if (size < 1) throw new ArgumentOutOfRangeException("size", "must be 1 or greater");
            Size = size;
        }

        /// <summary>
        /// Adds the <param name="obj" /> to this queue.
        /// If the queue is full, the oldest element will be dequeued.
        /// </summary>
        /// <param name="obj"> Object to add to the queue </param>
        public new void Enqueue(T obj)
        {
            // Size is read once before locking, so trimming uses a single limit for the whole
            // call.
            var mySize = Size;
            lock (_syncObject)
            {
                // Adding before trimming keeps the newest item. With Size 3 and items a, b, c,
                // adding d leaves b, c, d.
                base.Enqueue(obj);
                while (Count > mySize) Dequeue();
            }
        }

        /// <summary>
        /// Determines if the contents of the <paramref name="other" /> is equal to this object.
        /// Two objects are equal if the queues are ordered the same, contain the same items, 
        /// as determined by the ability to execute <see cref="IEquatable{T}.Equals(T)" /> on the items.
        /// </summary>
        /// <param name="other"> Object to compare to </param>
        /// <returns> True if the objects are equal, false otherwise </returns>
        public bool Equals(FixedSizeQueue<T> other)
        {
            // The count check skips building the lists when the sizes differ. Size itself is not
            // compared.
            if (other == null || other.Count != Count) return false;
            return ObjectUtility.Equals(this.ToList(), other.ToList());
        }

        /// <summary>
        /// Writes this object to the provided <param name="writer" />.
        /// </summary>
        /// <param name="writer"> Object write to </param>
        public void Write(BinaryWriter writer)
        {
            // Writes items from oldest to newest, the order ToArray returns them in.
            BinaryFileUtility.WriteArray2(writer, ToArray());
        }
    }
}
