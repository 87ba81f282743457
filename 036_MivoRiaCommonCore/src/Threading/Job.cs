using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Threading
{
	#region Job

	/// <summary>
	/// Base class for fine-grained execution of logic in its own thread.
	/// </summary>
	public abstract class Job : IDisposable
	{
		#region Fields

		/// <summary>
		/// The arguments are the default, minimum and maximum in seconds, which the setters enforce
		/// through Validate.
		/// </summary>
		public static readonly ConfigParameterIntegerLimits RequisiteSleepSecLimits = new ConfigParameterIntegerLimits(15, 5, 60);
		public static readonly ConfigParameterIntegerLimits RunFrequencySecLimits = new ConfigParameterIntegerLimits(300, 0, int.MaxValue);

		protected const   string            FormatInvalidOperationMethod    = "The '{0}' method can only be called prior to initialization.";
		protected const   string            FormatInvalidOperationProperty  = "The '{0}' property can only be set prior to initialization.";

		private           AutoResetEvent    _eventStart                     = null;

		private           ApartmentState    _apartmentState                 = ApartmentState.MTA;
		private           bool              _allowNextJobToRunEvenIfItHasFailed = false;
		private           bool              _doPostRequisiteChecksBeforeRunningNextJob = true;
		private           bool              _runOnlyOnce                    = false;
		private           bool              _hasFailed                      = false;
		private           bool              _isDisposed                     = false;
		private           bool              _isInitialized                  = false;
		private           bool              _signalWorkIsFinishedEventEvenIfItHasFailed = false;
		private           int               _requisiteSleepSec              = RequisiteSleepSecLimits.DefaultInt;
		private           int               _runFrequencySec                = RunFrequencySecLimits.DefaultInt;
		private           int               _runFrequencySecPrev            = RunFrequencySecLimits.DefaultInt;
		private           Job               _jobNext                        = null;
		private           Job               _jobPrevious                    = null;

		private           List<Job>         _listJobPostRequisites          = null;
		private           List<Job>         _listJobPrerequisites           = null;

		private           ILogger           _log                            = null;

		private           ManualResetEvent  _eventExit                      = null;
		private           ManualResetEvent  _eventPause                     = null;
		private           ManualResetEvent  _eventResume                    = null;
		private           ManualResetEvent  _eventStop                      = null;
		private           ManualResetEvent  _eventWorkHasCompleted          = new ManualResetEvent(false);

		private           object            _controller                     = null;
		private           object            _lockObject                     = new object();
		private           string            _name                           = null;
		private           ThreadPriority    _priority                       = ThreadPriority.Normal;

		private           WaitHandle[]      _waitHandlesAfterPause          = null;
		private           WaitHandle[]      _waitHandlesDefault             = null;
		private           WaitHandle[]      _waitHandlesPostRequisites      = null;
		private           WaitHandle[]      _waitHandlesPrerequisites       = null;


		#endregion Fields


		#region Methods

		/// <summary>
		/// Does the work. Note depending on the value of "AllowNextJobToRunEvenIfItHasFailed" then the "_jobNext.DoWork()" method 
		/// might or might not not be invoked if this method fails with a 'false'  return value.
		/// </summary>
		/// <returns></returns>
		public          abstract    bool            DoWork();

		#endregion Methods



		#region Properties

		/// <summary>
		/// Indicates whether to allow the next Job in the chain to run regardless of whether this one has failed.
		/// Defaults to not allowing it, i.e. to abort processing.
		/// </summary>
		[XmlIgnore]
		public  bool                              AllowNextJobToRunEvenIfItHasFailed
		{
			get { return _allowNextJobToRunEvenIfItHasFailed; }
			set { _allowNextJobToRunEvenIfItHasFailed = value; }
		}

		/// <summary>
		/// Gets or sets the thread apartment state for the job. The default is <see cref="ApartmentState.MTA"/>. This property must be 
		/// set prior to base <see cref="Initialize"/> method being called, which means prior to invoking any the
		/// methods <see cref="Job.Start"/>, <see cref="Job.InitializeJob"/> and <see cref="Job.StartJob"/>.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if this property gets set after initialization already has occurred.</exception>
		[XmlIgnore]
		public  ApartmentState                    Apartment
		{
			get { return _apartmentState; }
			set
			{
				if (!_isInitialized)
				{ _apartmentState = value; }
				else
				{ throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.Apartment")); }
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="Job.RunFrequencySec"/> value matches the
		/// <see cref="Job.RunFrequencySecPrevious"/> value.
		/// </summary>
		public  bool                              DoesRunFrequencySecMatchPrevious
		{
			get { return RunFrequencySec.Equals(RunFrequencySecPrevious); }
		}

		[XmlIgnore]
		public  object                            Controller
		{
			get { return _controller; }
			set
			{
				if (!_isInitialized)
				{ _controller = value; }
				else
				{ throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.Controller")); }
			}
		}

		[XmlIgnore]
		public  bool                              DoPostRequisiteChecksBeforeRunningNextJob
		{
			get { return _doPostRequisiteChecksBeforeRunningNextJob; }
			set { _doPostRequisiteChecksBeforeRunningNextJob = value; }
		}

		public	bool                              HasExited
		{
			// Before Start the events are null, so a job that was never started reports itself as
			// exited, paused and stopped.
			get { return ((null == _eventExit) || _eventExit.WaitOne(0, false)); }
		}
		
		public	bool                              HasFailed
		{
			get { return _hasFailed; }
		}

		public	bool                              HasPaused
		{
			get { return ((null == _eventPause) || _eventPause.WaitOne(0, false)); }
		}
		
		public  bool                              HasPausedOrStopped
		{
			get { return (HasPaused || HasStopped); }
		}
		
		public  bool                              HasStopped
		{
			get { return ((null == _eventStop) || _eventStop.WaitOne(0, false)); }
		}
		
		protected   bool                          IsDisposed
		{
			get { return _isDisposed; }
		}
		
		public  virtual bool                      IsInitialized
		{
			get { return _isInitialized; }
		}

		[XmlIgnore]
		public  Job                               JobNext
		{
			get { return _jobNext; }
			set
			{
				if (!_isInitialized)
				{
					_jobNext = value;
					// This back-link gives the next job a non-null JobPrevious. Run uses that to
					// make the job execute once per call, and Log uses it to inherit this job's
					// logger.
					if (null != _jobNext)
					{ _jobNext._jobPrevious = this; }
				}
				else
				{ throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.JobNext")); }
			}
		}
		
		public  Job                               JobPrevious
		{
			get { return _jobPrevious; }
		}

		[XmlIgnore]
		public  ILogger                           Log
		{
			// Falls back to the previous job's logger, then to the shared singleton, so a whole
			// chain can be logged through one logger set on its head.
			get { return ((null == _log) ? ((null == _jobPrevious) ? (LoggerSingleton.Log) : (_jobPrevious.Log)) : _log); }
			set { _log = value; }
		}
		
		public  string                            Name
		{
			get { return _name; }
			set
			{
				if (!_isInitialized)
				{ _name = value; }
				else
				{ throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.Name")); }
			}
		}
		
		/// <summary>
		/// Gets or sets the scheduling priority of the job's thread. This property must be set prior to base <see cref="Initialize"/>
		/// method being called, which means prior to invoking any the methods <see cref="Job.Start"/>, <see cref="Job.InitializeJob"/>
		/// and <see cref="Job.StartJob"/>.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if this property gets set after initialization already has occurred.</exception>
		[XmlIgnore]
		public  ThreadPriority                    Priority
		{
			get { return _priority; }
			set
			{
				if (!_isInitialized)
				{ _priority = value; }
				else
				{ throw new InvalidOperationException("The 'Job.Priority' property can only be set prior to initialization."); }
			}
		}

		/// <summary>
		/// Number of seconds the thread should sleep between retrying to wait for its pre-requisites or post-requisites.
		/// </summary>
		[XmlIgnore]
		public  int                               RequisiteSleepSec
		{
			get { return _requisiteSleepSec; }
			set
			{
				if (!_isInitialized)
				{ _requisiteSleepSec = RequisiteSleepSecLimits.Validate(value); }
				else
				{ throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.RequisiteSleepSec")); }
			}
		}
		
		[XmlIgnore]
		public  int                               RunFrequencySec
		{
			// Adding zero with Interlocked gives an atomic read, because the value is written from
			// other threads while the job thread reads it.
			get { return Interlocked.Add(ref _runFrequencySec, 0); }
			set
			{
				var val = RunFrequencySecLimits.Validate(value);
				Interlocked.Exchange(ref _runFrequencySec, val);
				// Before initialization both values are set together, so
				// DoesRunFrequencySecMatchPrevious is true. After initialization only the current
				// value changes, which lets callers notice a changed interval.
				if (false == IsInitialized) { RunFrequencySecPrevious = (int)val; }
			}
		}

		/// <summary>False for jobs that set their own RunFrequencySec, which pool settings must not override.</summary>
		[XmlIgnore]
		public  bool                              AllowJobPoolControlOverRunFrequencySec { get; set; } = true;

		[XmlIgnore]
		public  int                               RunFrequencySecPrevious
		{
			get { return Interlocked.Add(ref _runFrequencySecPrev, 0); }
			set { Interlocked.Exchange(ref _runFrequencySecPrev, RunFrequencySecLimits.Validate(value)); }
		}

		[XmlIgnore]
		public  bool                              RunOnlyOnce
		{
			get { return _runOnlyOnce; }
			set
			{
				if (!_isInitialized)
				{ _runOnlyOnce = value; }
				else
				{ throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.RunOnlyOnce")); }
			}
		}

		[XmlIgnore]
		public bool SignalWorkIsFinishedEventEvenIfItHasFailed
		{
			get { return _signalWorkIsFinishedEventEvenIfItHasFailed; }
			set { _signalWorkIsFinishedEventEvenIfItHasFailed = value; }
		}

		internal ManualResetEvent                 EventExit
		{
			get { return _eventExit; }
		}

		internal ManualResetEvent                 EventWorkHasCompleted
		{
			get { return _eventWorkHasCompleted; }
		}

		#endregion Properties



		#region Constructors and Destructor

		protected Job() : this(ThreadPriority.Normal) { }
		
		protected Job(ThreadPriority priority)
		{
			Priority = priority;
		}

		/// <summary>
		/// A job that works on a database connection (see <see cref="UseConnection"/>).
		/// </summary>
		protected Job(bool useConnection) : this(ThreadPriority.Normal)
		{
			UseConnection = useConnection;
		}

		protected Job(bool useConnection, ThreadPriority priority) : this(priority)
		{
			UseConnection = useConnection;
		}

		~Job()
		{
			Dispose(false);
		}
		#endregion Constructors and Destructor



		#region Public Interface
		/// <summary>
		/// Dispose the current instance of this <see cref="MivoRia.Api.Insight.Core.Job"/>.
		/// </summary>
		public  void                              Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Initializes the job.
		/// </summary>
		protected virtual   void                  Initialize()
		{
			var log = Log;
			if (null != log)
			{ log.Debug("Job.Initialize(BEGIN):  {0}", GetType().Name); }

			var         count       = 0;
			var         i           = 0;
			var         ii          = 0;
			var         dim1        = 3;
			var         dim2        = 2;

			// Create events used to manipulate the Job state.
			_eventStart             = new AutoResetEvent(false);
			_eventExit              = new ManualResetEvent(false);
			_eventPause             = new ManualResetEvent(false);
			_eventResume            = new ManualResetEvent(false);
			_eventStop              = new ManualResetEvent(false);
			_eventWorkHasCompleted.Reset();

			// Create static WaitHandle arrays.
			_waitHandlesDefault = new WaitHandle[dim1];
			// These index positions are relied on by the switch in DoDefaultChecks.
			_waitHandlesDefault[i++] = _eventPause;
			_waitHandlesDefault[i++] = _eventResume;
			_waitHandlesDefault[i++] = _eventStop;
			_waitHandlesAfterPause = new WaitHandle[dim2];
			_waitHandlesAfterPause[ii++] = _eventResume;
			_waitHandlesAfterPause[ii++] = _eventStop;
				
			if ((null != _listJobPrerequisites) && (0 < _listJobPrerequisites.Count))
			{
				i = 0;
				// The handles are captured once here. Prerequisites can only be added before
				// initialization, so these arrays always match the lists.
				_waitHandlesPrerequisites = new WaitHandle[_listJobPrerequisites.Count];
				foreach (Job job in _listJobPrerequisites)
				{ _waitHandlesPrerequisites[i++] = job.EventWorkHasCompleted; }
			}

			if ((null != _listJobPostRequisites) && (0 < _listJobPostRequisites.Count))
			{
				i = 0;
				_waitHandlesPostRequisites = new WaitHandle[_listJobPostRequisites.Count];
				foreach (Job job in _listJobPostRequisites)
				{ _waitHandlesPostRequisites[i++] = job.EventWorkHasCompleted; }
			}

			// A connection job without a connection opens one from its pool's connection string.
			if (UseConnection && null == Connection && !string.IsNullOrEmpty(Pool?.ConnectionString))
			{
				var connection = new System.Data.SqlClient.SqlConnection(Pool.ConnectionString);
				connection.Open();
				Connection = connection;
				_ownsConnection = true;
			}

			if (null != log)
			{ log.Debug("Job.Initialize(END):    {0}", GetType().Name); }

			// The next job is initialized before this one is marked initialized, so the whole
			// chain becomes initialized in one call.
			if (null != _jobNext)
			{ _jobNext.Initialize(); }

			// This flag is set last. If Initialize throws part way through, the job stays
			// uninitialized and its setters still work.
			_isInitialized = true;
		}

		/// <summary>
		/// Terminates the job.
		/// </summary>
		protected virtual   void                  Terminate()
		{
			// Only the first job calls Terminate (see the end of Run). It cascades down the chain
			// and sets each job's exit event.
			if (null != _jobNext)
			{ _jobNext.Terminate(); }

			if (_ownsConnection)
			{
				(Connection as IDisposable)?.Dispose();
				Connection = null;
				_ownsConnection = false;
			}

			// Mark the job as terminated.
			_isInitialized = false;
			// Setting the exit event last releases Stop(timeout) and WaitForExit only after the
			// whole chain has terminated.
			_eventExit.Set();
		}

		public			void                      AddPrerequisite(Job job)
		{
			if (!_isInitialized)
			{
				if (job != this)
				{
					if (null == _listJobPrerequisites)
					{ _listJobPrerequisites = new List<Job>(); }

					_listJobPrerequisites.Add(job);

					if (null == job._listJobPostRequisites)
					{ job._listJobPostRequisites = new List<Job>(); }

					// The two lists are kept symmetric. This job waits for the given job before
					// running, and the given job can wait for this one afterwards.
					job._listJobPostRequisites.Add(this);
				}
				else
				{
					throw new ArgumentException("The 'Job.AddPreRequiste' method does not accept making itself a pre-requisite.");
				}
			}
			else
			{
				throw new InvalidOperationException("The 'Job.AddPrerequisite' method can only called prior to initialization.");
			}
		}

		/// <summary>
		/// Starts the job.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the Job has already been previously started.</exception>
		/// <remarks>NOTE: when overriding please remember to invoke this method to ensure the initialization and start-up code is executed.</remarks>
		public	virtual		void                	  Start()
		{
			lock (_lockObject)
			{
				if (_isInitialized)
				{ throw new InvalidOperationException("The 'Job.Start' method can only be called prior to initialization."); }

				InitializeJob();
				StartJob();
			}
		}

		/// <summary>
		/// Pauses the job.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the job has not been started.</exception>
		public	virtual		void                	  Pause()
		{
			lock (_lockObject)
			{
				if (null == _eventPause)
				{ throw new InvalidOperationException("The 'Job.Pause' method can only be called after having called 'Job.Start' first."); }

				// Signal the Job to pause the next time it checks the pause event.
				_eventResume.Reset();
				_eventPause.Set();
			}
		}

		/// <summary>
		/// Resumes the job.
		/// </summary>
		public	virtual		void                	  Resume()
		{
			lock (_lockObject)
			{
				if (null == _eventResume)
				{ throw new InvalidOperationException("The 'Job.Resume' method can only be called after having called 'Job.Start' first."); }

				// Signal the Job to resume the next time it checks the resume event.
				_eventPause.Reset();
				_eventResume.Set();
			}
		}

		/// <summary>
		/// Stops the job.
		/// </summary>
		public	void                      Stop()
		{
			Stop(0);
		}

		public	virtual		void                      Stop(int timeoutMSec)
		{
			lock (_lockObject)
			{
				if (null == _eventStop)
				{ throw new InvalidOperationException("The 'Job.Stop' method can only be called after having called 'Job.Start' first."); }

				// Signal the Job to stop the next time it checks the stop event.
				_eventStop.Set();
			}

			// Wait until the job has exited gracefully.
			if (0 != timeoutMSec) { _eventExit.WaitOne(timeoutMSec, false); }
		}

		public	void                      WaitForExit()
		{
			WaitForExit(-1, false);
		}

		public	virtual		void                      WaitForExit(int timeoutMSec, bool exitContext)
		{
			lock (_lockObject)
			{
				if (null == _eventExit)
				{ throw new InvalidOperationException("The 'Job.WaitForExit' method can only be called after having called 'Job.Start' first."); }
			}

			// Wait until the job has exited gracefully.
			_eventExit.WaitOne(timeoutMSec, exitContext);
		}
		#endregion Public Interface



		#region Internal Interface

		/// <summary>
		/// Initializes the job and waits for it to be completely initialized.
		/// </summary>
		internal    void                      InitializeJob()
		{
			Exception   exLocal = null;
			var         log     = Log;

			if (null != log)
			{ log.Debug("Job.InitializeJob(BEGIN):  {0}", GetType().Name); }

			// Call the main initialize for this job (once).
			lock (_lockObject)
			{
				if (!_isInitialized)
				{
					// A failure here is logged but not rethrown. StartJob will still create the
					// thread, even though the events may be null.
					try { Initialize(); }
					catch (Exception x)
					{ exLocal = x; }
				}
			}

			if (null != log)
			{
				if (null != exLocal) { log.Exception(exLocal); }
				log.Debug("Job.InitializeJob(END):    {0}", GetType().Name);
			}
		}

		/// <summary>
		/// Starts running the job and waits for it to actually start executing.
		/// </summary>
		internal	void                      StartJob()
		{
			// If not all pipes are initialized, then call the main initialize method.
			if (!_isInitialized) { InitializeJob(); }

			var log     = Log;
			var jobName = GetType().Name;
			if (null != log)
			{ log.Debug("Job.StartJob(BEGIN):  {0}", jobName); }

			// Create the thread to do the work.
			lock (_lockObject)
			{
				var thread = new Thread(new ThreadStart(this.Run))
				{
					Name         = string.Format(CultureInfo.InvariantCulture, "{0}-Thread", jobName),
					IsBackground = true,
					Priority     = _priority
				};

				// Make sure that certain threads apartment state is STA to guarantee compatability with OLE.
				if (OperatingSystem.IsWindows()) { thread.SetApartmentState(_apartmentState); } // COM apartments exist on Windows only

				// Start the thread.
				thread.Start();
			}

			if (null != log)
			{ log.Debug("Job.StartJob(END):    {0}", jobName); }

			// Wait until the Job thread has actually started.
			_eventStart.WaitOne();
		}

		protected   virtual void                  Dispose(bool disposing)
		{
			// If not already disposed, then continue with the dispose operation.
			if (!_isDisposed)
			{
				// If releasing managed and unmanaged resources, then continue.
				if (disposing && _isInitialized)
				{
					// Resources are released only if the job was initialized. A job that was never
					// started has no events to close apart from _eventWorkHasCompleted.
					Stop(Timeout.Infinite);

					_eventStart.Close();
					_eventExit.Close();
					_eventPause.Close();
					_eventResume.Close();
					_eventStop.Close();
					_eventWorkHasCompleted.Close();
				}

				_isDisposed = true;
			}
		}
		#endregion Internal Interface


		/// <summary>
		/// The pool this job was added to (null when it runs alone).
		/// </summary>
		public JobPool Pool { get; internal set; }

		/// <summary>
		/// Set by unit tests: jobs then work only on the data the test gave them.
		/// </summary>
		public bool IsInUnitTestMode { get; set; }

		/// <summary>
		/// True when the job works on a database connection (<see cref="Connection"/>).
		/// </summary>
		public bool UseConnection { get; }

		/// <summary>
		/// The job's database connection: given by the caller, or opened on
		/// Initialize from the pool's connection string and closed on Terminate.
		/// </summary>
		public System.Data.IDbConnection Connection { get; set; }

		private bool _ownsConnection;

		/// <summary>
		/// Runs the job's loop on the thread pool instead of its own thread (TplJobPool).
		/// </summary>
		public System.Threading.Tasks.Task RunAsync()
		{
			return System.Threading.Tasks.Task.Run(() =>
			{
				InitializeJob();
				Run();
			});
		}

		#region Private Helpers

		/// <summary>
		/// Runs the job's entry point.
		/// </summary>
		private void Run()
		{
			// The first pass uses a zero timeout, so the loop condition only polls. Later passes
			// wait up to the remaining run interval, and any pause, resume or stop cuts the wait
			// short.
			var timeout = 0;

			// Signal to any waiter that we have started our execution.
			_eventStart.Set();

			// The loop repeats only for the first job of a chain. A chained job is driven by its
			// predecessor's thread through _jobNext.Run() and breaks out after one pass.
			do
			{
				DateTime    dtBegin;
				TimeSpan    span;

				// Record the start of execution.
				dtBegin = DateTime.UtcNow;

				// Check pre-requisites and default checks (e.g. Stop, Pause) for this job before executing it.
				// This has to be done no matter what the value 'DoPostRequisiteChecksBeforeRunningNextJob',
				// which means it is done twice (or even three times if both sides of the if-statement
				// evaulates to being 'true') if 'DoPostRequisiteChecksBeforeRunningNextJob' is 'true'.
				if (!DoPrerequisiteChecks() || !DoDefaultChecks(0)) { break; }
				try
				{
					// Resetting before DoWork keeps dependants blocked while the work is in
					// progress. Setting it in the finally block means a thrown exception is
					// handled like a false return.
					_eventWorkHasCompleted.Reset();
					_hasFailed = (false == DoWork());
				}
				catch (Exception ex)
				{
					_hasFailed = true;
					if (null != Log) { Log.Exception(ex); }
				}
				finally
				{
					// If the work succeeded, or if we marked that we want to trigger a signal regardless of failures,
					// then trigger signalling.
					if (!_hasFailed || _signalWorkIsFinishedEventEvenIfItHasFailed) { _eventWorkHasCompleted.Set(); }
				}

				// With post-requisite checks first, the next job waits until every job that
				// depends on this one has finished its work. Otherwise only stop and pause are
				// checked here, and post-requisites are waited on after the next job has run.
				if ((_doPostRequisiteChecksBeforeRunningNextJob && (!DoPostRequisiteChecks())) ||
					(!_doPostRequisiteChecksBeforeRunningNextJob && (!DoDefaultChecks(0)))) { break; }


				// If this Job has a next Job to run, then run it after the current Job it done, unless the
				// current Job has failed in which case we will not run the next Job unless 'AllowNextJobToRunEvenIfItHasFailed'
				// is set (false by default)..
				if (null != _jobNext && (!_hasFailed || _allowNextJobToRunEvenIfItHasFailed))
				{ _jobNext.Run(); }


				// Check post-requisites if they were not checked before running the next Job, and stop looping
				// if this Job is part of a chain or runs only once.
				if ((!_doPostRequisiteChecksBeforeRunningNextJob && (!DoPostRequisiteChecks())) ||
					(null != _jobPrevious || _runOnlyOnce)) { break; }

				// If there is a wait frequency defined for the job, then calcuate the remaining time to sleep.
				// The sleep lasts at least one second to avoid spinning.
				span    = DateTime.UtcNow - dtBegin;
				// RunFrequencySec is read on every pass, so a change made while running takes
				// effect at the next sleep. Example: frequency 300 and work took 40 s gives
				// (300-40)*1000 = 260000 ms; work taking 400 s gives a negative value, clamped to
				// 1000 ms.
				timeout = Math.Max(1000, ((int)RunFrequencySec - (int)span.TotalSeconds) * 1000);
			}
			while (DoDefaultChecks(timeout));

			// Start termination only if this is the first Job in the chain.
			if (null == _jobPrevious) { Terminate(); }
		}

		private	bool            DoPrerequisiteChecks()
		{
			var result = true;

			if (null != _waitHandlesPrerequisites)
			{
				result = DoDefaultChecks(0);
				// Waiting in slices of RequisiteSleepSec seconds (5 to 60, default 15) lets stop
				// or pause be noticed between slices. An unfinished prerequisite would otherwise
				// block forever.
				while (result && (!WaitHandle.WaitAll(_waitHandlesPrerequisites, _requisiteSleepSec * 1000, false)))
				{ result = DoDefaultChecks(0); }

				if (result)
				{
					// Prerequisite completion events are manual-reset, so they are cleared once
					// consumed. The next pass then waits for fresh completions instead of seeing
					// the old signal. Other jobs that wait on the same prerequisite can miss the
					// signal after it is cleared.
					foreach (var waitHandle in _waitHandlesPrerequisites)
					{ ((ManualResetEvent)waitHandle).Reset(); }
				}
			}

			return result;
		}

		private	bool            DoDefaultChecks(int timeout)
		{
			var result = true;
			int index;

			// Prohibit other threads from changing the state of the job while it is in the middle of testing the wait handles.
			switch (index = WaitHandle.WaitAny(_waitHandlesDefault, timeout, false))
			{
				// Check PAUSE event.
				case 0:
					// This blocks with no timeout until resume or stop. Index 0 of
					// _waitHandlesAfterPause is resume, and anything else is stop, which ends the
					// job.
					index = WaitHandle.WaitAny(_waitHandlesAfterPause);

					// Job is going to shutdown.
					if (0 != index) { result = false; }

					if (result)
					{
						lock (_lockObject)
						{
							_eventPause.Reset();
							_eventResume.Reset();
						}
					}
					break;

				// Check RESUME event.
				case 1:
					// A resume is cleared only when seen during a timed sleep. During zero-timeout
					// polling it stays set, so every later poll returns straight away at this
					// case.
					if (0 < timeout)
					{
						lock (_lockObject) { _eventResume.Reset(); }
					}
					break;

				// Check STOP event.
				case 2:
					result = false;
					break;
			}

			return result;
		}

		private	bool            DoPostRequisiteChecks()
		{
			var result = true;

			if (null != _waitHandlesPostRequisites)
			{
				result = DoDefaultChecks(0);
				while (result && (!WaitHandle.WaitAll(_waitHandlesPostRequisites, _requisiteSleepSec * 1000, false)))
				{ result = DoDefaultChecks(0); }
			}
			else
			{ result = DoDefaultChecks(0); }

			return result;
		}

		#endregion
	}
	#endregion


	#region JobException

	/// <summary>
	/// Exception for MivoRia job.
	/// </summary>
	[Serializable]
	public class JobException : Exception
	{
		#region Constructors

		public JobException() { }
		public JobException(string msg) : base(msg) { }
		public JobException(string msg, Exception innerEx) : base(msg, innerEx) { }
		protected JobException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion Constructors
	}
	#endregion JobException
}
