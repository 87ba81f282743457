/*
 * Measures elapsed seconds or milliseconds since Start from System.Diagnostics.Stopwatch
 * timestamps, with an optional timeout after which IsRunning reports false. Start records the
 * first tick, and Span reads a new tick each time it is called and divides the difference by the
 * tick frequency. Static helpers convert any pair of raw timestamps the same way.
 */
using System;


namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// High res timer (microsecons/nanosecs)
    /// https://technet.microsoft.com/en-us/library/dn553408.aspx
    /// https://docs.microsoft.com/en-us/windows/desktop/sysinfo/acquiring-high-resolution-time-stamps
    /// "Use the following code sample to handle the data from QueryPerformanceCounter correctly on a system running Windows XP or later that has multicore processors and might have multiple processors:"
    /// </summary>
    public class StopWatch
    {
        /// <summary>
        /// Ticks per second of the timestamp source.
        /// </summary>
        private readonly static long _perfFreq = System.Diagnostics.Stopwatch.Frequency; // don't query this each time, it doesn't change at runtime
        long _perfCounterStart = 0;
        long _perfCounterCurrent = 0;
        public long PerformanceCounterCurrent { get { return _perfCounterCurrent; } }
        public long PerformanceCounterStart { get { return _perfCounterStart; } }
        bool _isRunning = false;
        /// <summary>
        /// Returns 0 whenever the watch is not running, including after Stop or a timeout, so the
        /// elapsed time has to be taken from Stop's return value; each read also updates
        /// PerformanceCounterCurrent.
        /// </summary>
        public double Span
        {
            get
            {
                var r = 0.0;
                if (_isRunning)
                {
                    _perfCounterCurrent = System.Diagnostics.Stopwatch.GetTimestamp();
                    r = GetSpan(_perfCounterCurrent);
                }
                return r;

            }
        }

        public double SpanMSec
        {
            get
            {
                return Span * 1000;
            }
        }
        /// <summary>
        /// Int32.MaxValue ms, about 24.8 days, which acts as no timeout.
        /// </summary>
        int _timeoutMSec = Int32.MaxValue;
        public int TimeoutMSec
        {
            get
            {
                return _timeoutMSec;
            }
            private set
            {
                // Zero or a negative value throws; the constructors and Start(int) both go through
                // this check.
                if (0 < value)
                    _timeoutMSec = value;
                else
                    throw new System.ArgumentException("The 'TimeoutMSec' must be greater than zero.");
            }
        }

        public StopWatch()
        {
        }

        public StopWatch(bool start)
            : this()
        {
            if (start)
                Start();
        }

        public StopWatch(int timeoutMSec)
            : this(timeoutMSec, false)
        {
        }

        public StopWatch(int timeoutMSec, bool start)
        : this()
        {
            TimeoutMSec = timeoutMSec;
            if (start)
                Start();
        }

        /// <summary>
        /// Stops the watch lazily once the timeout is passed: with a 1000 ms timeout, 1000.9 ms
        /// truncates to 1000 and still counts as running, while 1001.2 ms stops it, after which
        /// Span returns 0.
        /// </summary>
        public bool IsRunning()
        {
            if (_isRunning)
            {
                // Check timeout
                var spanMSec = (int)this.SpanMSec;
                _isRunning = (spanMSec <= _timeoutMSec);
            }
            return _isRunning;
        }

        public double GetSpan(long perfCounterCurrent) { return GetSpan(perfCounterCurrent, _perfCounterStart); }
        public static double GetSpan(long perfCounterCurrent, long perfCounterStart)
        {
            // Tick difference divided by frequency, e.g. 25,000,000 ticks at 10,000,000 per second
            // gives 2.5 s.
            return (perfCounterCurrent - perfCounterStart) / (double)_perfFreq;
        }

        public double GetSpanMSec(long perfCounterCurrent) { return GetSpan(perfCounterCurrent, _perfCounterStart) * 1000.0; }
        public static double GetSpanMSec(long perfCounterCurrent, long perfCounterStart)
        {
            return GetSpan(perfCounterCurrent, perfCounterStart) * 1000.0;
        }
        /// <summary>
        /// Always succeeds; the frequency comes from the value cached at startup.
        /// </summary>
        public static bool QueryPerformanceFrequency(ref long frequency)
        {
            frequency = _perfFreq;
            return true;
        }
        public static bool QueryPerformanceCounter(ref long counter)
        {
            counter = System.Diagnostics.Stopwatch.GetTimestamp();
            return true;
        }

        public void Start()
        {
            // Calling Start again restarts the measurement from now.
            _perfCounterStart = System.Diagnostics.Stopwatch.GetTimestamp();
            _perfCounterCurrent = _perfCounterStart;
            _isRunning = true;
        }

        public void Start(int timeoutMSec)
        {
            TimeoutMSec = timeoutMSec;
            Start();
        }

        public double Stop(bool returnMSec = false)
        {
            // The span is read before the flag is cleared, because Span returns 0 once the watch
            // is stopped; calling Stop on a watch that is already stopped returns 0.
            double retD = (returnMSec) ? SpanMSec : Span;
            if (_isRunning)
                _isRunning = false;
            return retD;
        }
    }
}
