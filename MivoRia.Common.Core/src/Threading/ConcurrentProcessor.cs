/*
 * Adapts the two-parameter processor for subclasses that need no per-worker context, supplying a
 * null context and routing work to an item-only overload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Common.Core.Threading
{
    public abstract class ConcurrentProcessor<T> : ConcurrentProcessor<T, object>
    {
        protected ConcurrentProcessor(int degreeOfParallelism, int capacity = -1, Action<Exception> errorAction = null)
            : base(degreeOfParallelism, capacity, errorAction)
        {
        }

        protected sealed override object CreateProcessingContext()
        {
            return null;
        }

        protected abstract Task ProcessItemAsync(T item, CancellationToken cancellationToken);

        /// <summary>
        /// Sealed so subclasses implement only the item-only overload; the null context is
        /// discarded here.
        /// </summary>
        protected sealed override Task ProcessItemAsync(object context, T item, CancellationToken cancellationToken)
        {
            return ProcessItemAsync(item, cancellationToken);
        }
    }
}
