/*
 * A queue that drops its oldest items whenever an Enqueue pushes the count past Size. It compares
 * element by element in queue order and writes its contents as an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class FixedSizeQueue<T> : Queue<T>, IEquatable<FixedSizeQueue<T>>, IBinaryWriter where T : IEquatable<T>, IBinaryWriter, IBinaryReader
    {
        private readonly object _syncObject = new object();
        public int Size { get; private set; }

        /// <summary>
        /// Neither validates size nor trims the copied items; an oversized start is cut back to
        /// Size on the next Enqueue.
        /// </summary>
        public FixedSizeQueue(ICollection<T> other, int size)
          : base(other)
        {
            Size = size;
        }

        public FixedSizeQueue(int size)
            : base()
        {
            if (size < 1) throw new ArgumentOutOfRangeException(nameof(size), "must be 1 or greater");

            Size = size;
        }
        /// <summary>
        /// Hides Queue&lt;T&gt;.Enqueue with new, so calls made through a plain Queue&lt;T&gt;
        /// reference skip the size cap. For example, with Size 5 and five items held, adding a
        /// sixth dequeues the oldest, leaving five.
        /// </summary>
        public new void Enqueue(T obj)
        {

            int localSize = Size;
            lock (_syncObject)
            {
                base.Enqueue(obj);

                while (base.Count > localSize)
                    base.Dequeue();
            }
        }
        public bool Equals(FixedSizeQueue<T> other)
        {
            // The count check lets unequal lengths fail before any list is built.
            if (other == null || other.Count != Count) return false;

            return ObjectUtility.Equals(this.ToList(), other.ToList(), false);
        }

        public void Write(System.IO.BinaryWriter writer)
        {
            BinaryFileUtility.WriteArray2<T>(writer, ToArray());
        }
    }
}
