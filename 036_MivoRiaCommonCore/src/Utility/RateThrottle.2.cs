/*
 * Limits Acquire to count entries per interval milliseconds: each call takes a semaphore slot and
 * a one-shot timer returns it later, so with count 2 and interval 1000 a third call within a
 * second blocks.
 */
using System;
using System.Threading;

namespace MivoRia.Common.Core.Utility
{
    public class RateThrottle
    {
        private int _count;

        private int _interval;

        private Semaphore _semaphore;

        [Obsolete("No longer needed in Agent 2.0", false)]
        public RateThrottle(int count, int interval)
        {
            _count = count;
            _interval = interval;
            if (count > 0)
                _semaphore = new Semaphore(count, count);
        }

        public void Acquire()
        {
            // A non-positive count or interval disables throttling, which also keeps the unset
            // semaphore from being touched.
            if(_count <= 0 || !(_interval > 0))
            {
                return;
            }
            _semaphore.WaitOne();
            Timer tm = null;
            tm = new Timer((_) =>
            {
                _semaphore.Release();
                tm.Dispose();
            }, null, _interval, Timeout.Infinite);
        }
    }
}
