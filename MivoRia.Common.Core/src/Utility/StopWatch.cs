using System;
using System.Diagnostics;

namespace MivoRia.Common.Core.Utility
{
	public class StopWatch
	{
		private static readonly long _perfFreq = Stopwatch.Frequency;
		private long _perfCounterStart;
		private long _perfCounterCurrent;
		private bool _isRunning;

		public long PerformanceCounterCurrent
		{
			get { return _perfCounterCurrent; }
		}

		public long PerformanceCounterStart
		{
			get { return _perfCounterStart; }
		}

		/// <summary>
		/// Reads a fresh timestamp on each call while running and returns seconds; once stopped or
		/// timed out it returns 0.0, not the last value.
		/// </summary>
		public double Span
		{
			get
			{
				double timeSpan = 0.0;
				if (_isRunning)
				{
					_perfCounterCurrent = Stopwatch.GetTimestamp();
					timeSpan = GetSpan(_perfCounterCurrent);
				}

				return timeSpan;
			}
		}

		/// <summary>
		/// Gets the span, milliseconds.
		/// </summary>
		/// <value>The span, milliseconds.</value>
		public double SpanMSec
		{
			get { return Span * 1000; }
		}

		/// <summary>
		/// Gets or sets the timeout, milliseconds.
		/// </summary>
		/// <value>The timeout, milliseconds.</value>
		public int TimeoutMSec
		{
			get { return _timeoutMSec; }
			private set
			{
				// Zero and negative timeouts throw rather than being clamped.
				if (0 < value)
				{
					_timeoutMSec = value;
				}
				else
				{
					throw new ArgumentException("The 'TimeoutMSec' must be greater than zero.");
				}
			}
		}

		/// <summary>
		/// Defaults to int.MaxValue, so a watch built without a timeout never times out in
		/// practice.
		/// </summary>
		private int _timeoutMSec = int.MaxValue;

		public StopWatch()
		{
		}

		public StopWatch(bool start) : this()
		{
			if (start)
			{
				Start();
			}
		}

		public StopWatch(int timeoutMSec) : this(timeoutMSec, false)
		{
		}

		public StopWatch(int timeoutMSec, bool start) : this()
		{
			TimeoutMSec = timeoutMSec;
			if (start)
			{
				Start();
			}
		}

		/// <summary>
		/// Determines if the StopWatch is running and has not over-run its timeout.
		/// </summary>
		/// <returns><c>true</c>, if running is, <c>false</c> otherwise.</returns>
		public bool IsRunning()
		{
			if (_isRunning)
			{
				// The cast truncates, so 1000.9 ms against a 1000 ms timeout still counts as
				// running.
				var spanMSec = (int) SpanMSec;
				// Once over the timeout the watch stays stopped until Start is called again.
				_isRunning = spanMSec <= _timeoutMSec;
			}

			return _isRunning;
		}

		/// <summary>
		/// Gets the span.
		/// </summary>
		/// <returns>The span.</returns>
		/// <param name="perfCounterCurrent">Perf counter current.</param>
		public double GetSpan(long perfCounterCurrent)
		{
			return GetSpan(perfCounterCurrent, _perfCounterStart);
		}

		/// <summary>
		/// Gets the span.
		/// </summary>
		/// <returns>The span.</returns>
		/// <param name="perfCounterCurrent">Perf counter current.</param>
		/// <param name="perfCounterStart">Perf counter start.</param>
		public static double GetSpan(long perfCounterCurrent, long perfCounterStart)
		{
			// Divides the tick difference by the tick frequency, e.g. 5,000,000 ticks at
			// 10,000,000 per second gives 0.5 s.
			return (perfCounterCurrent - perfCounterStart)/(double) _perfFreq;
		}

		/// <summary>
		/// Gets the span, milliseconds.
		/// </summary>
		/// <returns>The span, milliseconds.</returns>
		/// <param name="perfCounterCurrent">Perf counter current.</param>
		public double GetSpanMSec(long perfCounterCurrent)
		{
			return GetSpan(perfCounterCurrent, _perfCounterStart)*1000;
		}

		/// <summary>
		/// Gets the span, milliseconds.
		/// </summary>
		/// <returns>The span, milliseconds.</returns>
		/// <param name="perfCounterCurrent">Perf counter current.</param>
		/// <param name="perfCounterStart">Perf counter start.</param>
		public static double GetSpanMSec(long perfCounterCurrent, long perfCounterStart)
		{
			return GetSpan(perfCounterCurrent, perfCounterStart)*1000;
		}

		/// <summary>
		/// Gets the performance counter frequency.
		/// </summary>
		public static bool QueryPerformanceFrequency(ref long frequency)
		{
			frequency = _perfFreq;
			return true;
		}

		/// <summary>
		/// Gets the performance counter.
		/// </summary>
		public static bool QueryPerformanceCounter(ref long counter)
		{
			counter = Stopwatch.GetTimestamp();
			return true;
		}

		/// <summary>
		/// Starts the StopWatch.
		/// </summary>
		public void Start()
		{
			_perfCounterStart = Stopwatch.GetTimestamp();
			_perfCounterCurrent = _perfCounterStart;
			_isRunning = true;
		}

		public void Start(int timeoutMSec)
		{
			TimeoutMSec = timeoutMSec;
			Start();
		}

		/// <summary>
		/// Stops the StopWatch.
		/// </summary>
		public double Stop(bool returnMSec = false)
		{
			// The span is read before clearing the running flag, because Span returns 0.0 once the
			// flag is false.
			double interval = returnMSec ? SpanMSec : Span;

			if (_isRunning)
			{
				_isRunning = false;
			}

			return interval;
		}
	}
}
