using System.Threading;

namespace MivoRia.Common.Core.Utility
{
    public class RateThrottle
    {
        private int _count;
        private int _interval;
        private Semaphore _semaphore;

        /// <summary>
        /// Creates a new RateThrottle that can be used to throttle an operation so it runs only X times in Y ms.
        /// The idea is you call Acquire() before each operation, which will throttle things as needed.
        /// </summary>
        /// <param name="count">The number of times to allow the operation during the interval</param>
        /// <param name="interval">The interval in ms over which the operation should run only <paramref name="count"/> times. Normally
        /// this would be 1000 (a second) or 60000 (a minute)</param>
        [System.Obsolete("No longer needed in Agent 2.0")]
        public RateThrottle(int count, int interval)
        {
            _count = count;
            _interval = interval;
            if (count > 0)
                _semaphore = new Semaphore(count, count);
        }

        public void Acquire()
        {

            // A count or interval of zero or below disables throttling.
            if (_count > 0 && _interval > 0)
            {
                // Each slot returns only when its own timer fires _interval ms later; with 5 per
                // 1000 ms, the sixth call blocks.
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
}
