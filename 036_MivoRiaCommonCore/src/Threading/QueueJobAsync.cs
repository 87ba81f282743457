using System;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using Logger = MivoRia.Common.Core.Log.Logger;

using System.Collections.Generic;

namespace MivoRia.Common.Core.Threading
{
	/// <summary>
	/// A worker that drains its queue through ProcessData whenever new data is signaled, and sets
	/// the done event so that a client in WaitForIsDone can go on.
	/// </summary>
	public abstract class QueueJobAsync<T> : Job
	{
		#region Constructor, Destructor, Initialization & Termination

		protected QueueJobAsync() : this(CapacityLimits.DefaultInt) { }
		protected QueueJobAsync(int capacity)
		{
			Capacity = CapacityLimits.Validate(capacity);
			_queueData = new Queue<T>(_capacity);

			// Index 0 must be the waiting-for-done event, because DoWork treats a WaitAny result
			// of 0 as the client asking it to finish.
			_waitHandles[0] = _eventWaitingForIsDone;
			_waitHandles[1] = _eventNewData;
		}

		#endregion

		#region Public Members

		public int Capacity
		{
			get
			{
				return _capacity;
			}
			set
			{
				_capacity = CapacityLimits.Validate(value);
			}
		}

		protected int _capacity;

		public Exception ExceptionObject
		{
			get
			{
				lock (_lockException)
					return _exception;
			}
			protected set
			{
				lock (_lockException)
					_exception = value;
			}
		}

		public bool HasStoppedUnexpectedly
		{
			get
			{
				lock (_lockStopUnexpectedly)
					return _hasStoppedUnexpectedly;
			}
			protected set
			{
				lock (_lockStopUnexpectedly)
					_hasStoppedUnexpectedly = value;
			}
		}

		public bool IsInUse
		{
			get
			{
				lock (_lockInUse)
					return _isInUse;
			}
			set
			{
				lock (_lockInUse)
					_isInUse = value;
			}
		}

		public int WaitForIsDoneMSec
		{
			get
			{
				return _waitForIsDoneMSec;
			}
			protected set
			{
				_waitForIsDoneMSec = value;
			}
		}

		protected Queue<T> _queueData;

		public override bool DoWork()
		{
			// A job that is not marked in use does no work and reports false.
			if (!IsInUse)
				return false;

			// 'result' will remain 'false' so that we won't resume this Job until requested.
			bool result = false;
			bool waitAgainForIsDone;

			do
			{
				// Blocks until a client waits for completion or new data arrives; both are
				// auto-reset events, so each signal wakes exactly one wait.
				bool signaledIsDone = (WaitHandle.WaitAny(_waitHandles) == 0);

				try
				{
					// We must be half-processing-the-queue when JobManager requests for us to Pause our work.
					// Break loop for now, and wait again next time for the Resume signal.
					while (true)
					{
						T data;
						lock (_lockQueue)
						{
							if (0 < _queueData.Count)
								data = _queueData.Dequeue();
							else
								break;
						}

						// Try to process this data.
						// It will return false if we are supposed to stop Doing Work and wait 
						// for a new batch of data.
						if (!ProcessData(data))
						{
							HasStoppedUnexpectedly = true;
							// true here marks a stop, either a ProcessData refusal or an
							// exception, and ends the loop even without a done request.
							result = true;
							break;
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionObject = ex;
					HasStoppedUnexpectedly = true;
					result = true;
				}

				// New data alone drains the queue and loops back to wait; the loop ends only on a
				// done request or a stop.
				waitAgainForIsDone = !signaledIsDone && !result;

				// Repeat if our JobManager is requesting to pause us.
			} while (waitAgainForIsDone);

			// Releases a client blocked in WaitForIsDone after the queue has been drained or
			// processing stopped.
			_eventIsDone.Set();

			return true;
		}




		public override void Resume()
		{

			// Resets all signals and clears the queue so that nothing from an earlier run carries
			// over.
			_eventIsDone.Reset();
			_eventWaitingForIsDone.Reset();
			_eventNewData.Reset();
			ExceptionObject = null;
			HasStoppedUnexpectedly = false;

			lock (_lockQueue)
				_queueData.Clear();

			base.Resume();
		}


		/// <summary>
		/// Enforce a wait for the ProcessData function to finish executing.
		/// </summary>
		/// <returns>False if the Job wasn't actually running.  This value can be ignored.</returns>
		public virtual bool WaitForIsDone(int? waitMSecOverride = null)
		{
			bool rval;

			int waitMSec = waitMSecOverride ?? _waitForIsDoneMSec;

			// Set before waiting so that DoWork wakes on index 0 and finishes its pass.
			_eventWaitingForIsDone.Set();

			if (0 < waitMSec)
			{
				rval = _eventIsDone.WaitOne(waitMSec);
			}
			else
			{
				int errorCount = 0;

				while (true)
				{
					// With no positive timeout, waits in slices of the run frequency and resumes
					// the worker after each timeout, so this can loop for as long as the worker
					// never signals done.
					rval = _eventIsDone.WaitOne(RunFrequencySec * 1000);

					// Successfully wait for isDone.
					if (rval)
						break;

					if (Log is Logger log)
						log.Warn("{0}.WaitForIsDone - Timeout expiration after {1} sec, hence resuming thread and setting the 'WaitingForIsDone' event again (attempt #{2})",
							log.OptionsError, GetType().Name, RunFrequencySec, ++errorCount);

					// The Worker Thread has probably manage to terminate/stop its own execution
					// so we don't want it to be waiting for us in our call to WaitForIsDone().
					// If that's the case, resume its execution and repeat our own wait.
					IsInUse = true;
					base.Resume();
					_eventWaitingForIsDone.Set();
				}
			}

			// Remove frenetically-added from a previous data-driver production batch.
			// Important! Do so only AFTER we have waited OR the Job has relinquished control.
			lock (_lockQueue)
				_queueData.Clear();

			return rval;
		}

		public bool Enqueue(T data)
		{
			bool result = EnqueueData(data);

			// The worker is woken only when EnqueueData accepted the item, so an override can
			// reject data without waking it.
			if (result)
				_eventNewData.Set();

			return result;
		}

		#endregion

		#region Non-Public Members

		/// <summary>
		/// Default 10,000, allowed range 1,000 to 10,000,000; used as the initial queue capacity,
		/// not as a limit on its size.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits CapacityLimits = new ConfigParameterIntegerLimits(10000, 1000, 10000000);

		private Exception _exception;

		private bool _hasStoppedUnexpectedly;

		private bool _isInUse;

		protected abstract bool ProcessData(T data);

		protected virtual bool EnqueueData(T data)
		{
			lock (_lockQueue)
				_queueData.Enqueue(data);
			return true;
		}

		private AutoResetEvent _eventNewData = new AutoResetEvent(false);
		private AutoResetEvent _eventIsDone = new AutoResetEvent(false);

		/// <summary>
		/// Signaled by client consuming this Job processing.
		/// It is up to it to request a wait for the processed data to complete, and allow the data in question to be used
		/// safely by multiple threads.
		/// </summary>
		private AutoResetEvent _eventWaitingForIsDone = new AutoResetEvent(false);

		private object _lockException = new object();
		private object _lockInUse = new object();
		protected object _lockQueue = new object();
		private object _lockStopUnexpectedly = new object();

		private WaitHandle[] _waitHandles = new WaitHandle[2];
		private int _waitForIsDoneMSec;

		#endregion
	}
}
