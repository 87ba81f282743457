/*
 * Forwards each IMutex call to a wrapped System.Threading.Mutex, so callers depend on the
 * interface rather than the OS primitive.
 */
using System;
using System.Threading;
using Hawk.Synthetic.Agent.Foundation.Tasks.Interfaces;

namespace Hawk.Synthetic.Agent.Foundation.Tasks.Internal
{
    internal class MutexWrapper : IMutex
    {
        public MutexWrapper(Mutex mutex)
        {
            // A null mutex is rejected here, so the later calls never hit a null reference.
            _mutex = mutex ?? throw new ArgumentNullException(nameof(mutex));
        }
        public bool WaitOne() => _mutex.WaitOne();

        public void ReleaseMutex() => _mutex.ReleaseMutex();

        public void Dispose() => _mutex.Dispose();

        private readonly Mutex _mutex;
    }
}
