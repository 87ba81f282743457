using MivoRia.Common.Interfaces.Core;
using System;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MivoRia.Api.Insight.Core {
  public abstract class Job : IDisposable {

    protected const string FormatInvalidOperationMethod = "The '{0}' method can only be called prior to initialization.";
    protected const string FormatInvalidOperationProperty = "The '{0}' property can only be set prior to initialization.";

    public static readonly ConfigParameterIntegerLimits RequisiteSleepSecLimits = new ConfigParameterIntegerLimits(15, 5, 60);
    public static readonly ConfigParameterIntegerLimits RunFrequencySecLimits = new ConfigParameterIntegerLimits(300, 0, int.MaxValue);

    private ApartmentState _apartmentState = ApartmentState.MTA;
    private AutoResetEvent _eventStart;
    private bool _allowNextJobToRunEvenIfItHasFailed;
    private bool _doPostRequisiteChecksBeforeRunningNextJob = true;
    private bool _runOnlyOnce;
    private bool _hasFailed;
    private bool _isDisposed;
    private bool _isInitialized;
    private bool _signalWorkIsFinishedEventEvenIfItHasFailed;
    private int _requisiteSleepSec = RequisiteSleepSecLimits.DefaultInt;
    private int _runFrequencySec = RunFrequencySecLimits.DefaultInt;
    private int _runFrequencySecPrev = RunFrequencySecLimits.DefaultInt;
    private Job _jobNext;
    private Job _jobPrevious;
    private List<Job> _listJobPostRequisites;
    private List<Job> _listJobPrerequisites;
    private ILogger _log;
    private ManualResetEvent _eventExit;
    private ManualResetEvent _eventPause;
    private ManualResetEvent _eventResume;
    private ManualResetEvent _eventStop;
    private ManualResetEvent _eventWorkHasCompleted = new ManualResetEvent(false);
    private object _controller;
    private object _lockObject = new object();
    private String _name;
    private ThreadPriority _priority = ThreadPriority.Normal;
    private WaitHandle[] _waitHandlesAfterPause;
    private WaitHandle[] _waitHandlesDefault;
    private WaitHandle[] _waitHandlesPostRequisites;
    private WaitHandle[] _waitHandlesPrerequisites;

    //
    // Properties
    //
    [XmlIgnore]
    public bool AllowNextJobToRunEvenIfItHasFailed {
      get { return _allowNextJobToRunEvenIfItHasFailed; }
      set { _allowNextJobToRunEvenIfItHasFailed = value; }
    }
    [XmlIgnore]
    public ApartmentState Apartment {
      get { return _apartmentState;                   }
      set {
        if (!_isInitialized)  _apartmentState = value;
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.Apartment"));
      }
    }
    public bool DoesRunFrequencySecMatchPrevious {
      // Previous follows RunFrequencySec only before initialization. After that it changes only
      // when set directly, so an update after Start makes this false until Previous is set.
      get { return RunFrequencySec.Equals(RunFrequencySecPrevious); }
    }
    [XmlIgnore]
    public object Controller {
      get { return _controller;     }
      set {
        if (!_isInitialized)  _controller = value;
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.Controller"));
      }
    }
    [XmlIgnore]
    public bool DoPostRequisiteChecksBeforeRunningNextJob {
      get { return _doPostRequisiteChecksBeforeRunningNextJob; }
      set { _doPostRequisiteChecksBeforeRunningNextJob = value; }
    }
    public bool HasExited {
      // Before Start the event is null, so this and the other Has checks report true.
      get { return (_eventExit == null) || _eventExit.WaitOne(0, false); }
    }
    public bool HasFailed {
      get { return _hasFailed; }
    }
    public bool HasPaused {
      get { return (_eventPause == null) || _eventPause.WaitOne(0, false); }
    }
    public bool HasPausedOrStopped {
      get { return (HasPaused || HasStopped); }
    }
    public bool HasStopped {
      get { return (_eventStop == null) || _eventStop.WaitOne(0, false); }
    }
    protected bool IsDisposed {
      get { return _isDisposed; }
    }
    public virtual bool IsInitialized {
      get { return _isInitialized; }
    }
    [XmlIgnore]
    public Job JobNext {
      get { return _jobNext; }
      set {
        if (!_isInitialized) {
          _jobNext = value;
          if (_jobNext != null) {
            // The back-link makes the next job a chained job: it runs once per cycle on this job's
            // thread and uses this job's logger when it has none.
            _jobNext._jobPrevious = this;
          }
        }
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.JobNext"));
      }
    }
    public Job JobPrevious {
      get { return _jobPrevious; }
    }
    [XmlIgnore]
    public ILogger Log {
      get {
        // With no logger set, a chained job uses its predecessor's, up to the head, and then
        // LoggerSingleton.
        if (_log == null) {
          if (_jobPrevious == null)   return LoggerSingleton.Log;
          else                        return _jobPrevious.Log;
        }
        else return _log;
      }
      set { _log = value; }
    }
    public string Name {
      get { return _name;   }
      set {
        if (!_isInitialized)  _name = value;
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.Name"));
      }
    }
    [XmlIgnore]
    public ThreadPriority Priority {
      get { return _priority; }
      set {
        if (!_isInitialized)  _priority = value;
        else                  throw new InvalidOperationException("The 'Job.Priority' property can only be set prior to initialization.");
      }
    }
    [XmlIgnore]
    public int RequisiteSleepSec {
      get { return _requisiteSleepSec; }
      set {
        if (!_isInitialized)  _requisiteSleepSec = RequisiteSleepSecLimits.Validate(value);
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.RequisiteSleepSec"));
      }
    }
    [XmlIgnore]
    public int RunFrequencySec {
      // Adding zero is an atomic read, since the worker reads this value while other threads may
      // set it after start.
      get { return Interlocked.Add(ref _runFrequencySec, 0); }
      set {
        int validatedRunFrequencySec = RunFrequencySecLimits.Validate(value);
        Interlocked.Exchange(ref _runFrequencySec, validatedRunFrequencySec);
        if (!IsInitialized) RunFrequencySecPrevious = validatedRunFrequencySec;
      }
    }
    [XmlIgnore]
    public int RunFrequencySecPrevious {
      get { return Interlocked.Add(ref _runFrequencySecPrev, 0); }
      set { Interlocked.Exchange(ref _runFrequencySecPrev, RunFrequencySecLimits.Validate(value)); }
    }
    [XmlIgnore]
    public bool RunOnlyOnce {
      get { return _runOnlyOnce; }
      set {
        if (!_isInitialized)  _runOnlyOnce = value;
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, FormatInvalidOperationProperty, "Job.RunOnlyOnce"));
      }
    }
    [XmlIgnore]
    public bool SignalWorkIsFinishedEventEvenIfItHasFailed {
      get { return _signalWorkIsFinishedEventEvenIfItHasFailed; }
      set {
        _signalWorkIsFinishedEventEvenIfItHasFailed = value;
      }
    }

    internal ManualResetEvent EventExit {
      get { return _eventExit; }
    }
    internal ManualResetEvent EventWorkHasCompleted {
      get { return _eventWorkHasCompleted; }
    }

    //
    // Constructors
    //
    protected Job() : this(ThreadPriority.Normal) {      return;      }

    protected Job(ThreadPriority priority) {
      Priority = priority;
      return;
    }

    //
    // Destructor
    //
    ~Job() {
      Dispose(false);
      return;
    }

    //
    // Methods
    //
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
      return;
    }

    //
    // Protected Methods
    //
    public abstract bool DoWork();

    protected virtual void Initialize() {
      ILogger l = Log;
      if (null != l)      l.Debug("Job.Initialize(BEGIN):  {0}", GetType().Name);

      int count = 0;
      int wh = 0;   // default wait handle index
      int wha = 0;  // after pause wait handle index
      int lenwh = 3;
      int lenwha = 2;

      _eventStart   = new AutoResetEvent (false);
      _eventExit    = new ManualResetEvent(false);
      _eventPause   = new ManualResetEvent(false);
      _eventResume  = new ManualResetEvent(false);
      _eventStop    = new ManualResetEvent(false);

      // Clears a completion signal left by an earlier start, so waiters don't treat the old run as
      // done.
      _eventWorkHasCompleted.Reset();

      // Order matters: DoDefaultChecks reads index 0 as pause, 1 as resume and 2 as stop.
      _waitHandlesDefault     = new WaitHandle[lenwh];
      _waitHandlesDefault[wh++] = _eventPause;
      _waitHandlesDefault[wh++] = _eventResume;
      _waitHandlesDefault[wh++] = _eventStop;

      // Index 0 is resume and 1 is stop; any result other than 0 after a pause ends the job.
      _waitHandlesAfterPause                  = new WaitHandle[lenwha];
      _waitHandlesAfterPause[wha++] = _eventResume;
      _waitHandlesAfterPause[wha++] = _eventStop;

      // Handles are captured once here; prerequisites can't be added after initialization, so the
      // array matches the list.
      if ((_listJobPrerequisites != null) && (0 < _listJobPrerequisites.Count)) {
        count = 0;
        _waitHandlesPrerequisites = new WaitHandle[_listJobPrerequisites.Count];
        foreach (Job j in _listJobPrerequisites) {
          _waitHandlesPrerequisites[count++] = j.EventWorkHasCompleted;
        }
      }

      if ((_listJobPostRequisites != null) && (0 < _listJobPostRequisites.Count)) {
        count = 0;
        _waitHandlesPostRequisites = new WaitHandle[_listJobPostRequisites.Count];
        foreach (Job j in _listJobPostRequisites) {
          _waitHandlesPostRequisites[count++] = j.EventWorkHasCompleted;
        }
      }

      if (null != l)      l.Debug("Job.Initialize(END):    {0}", GetType().Name);

      // The chain is initialized from the head. This job is marked initialized only after its
      // successors, so an exception further down leaves it uninitialized too.
      if (_jobNext != null) {
        _jobNext.Initialize();
      }

      _isInitialized = true;

      return;
    }

    protected virtual void Terminate() {
      if (_jobNext != null) {
        _jobNext.Terminate();
      }
      _isInitialized = false;
      // Exit is signalled after IsInitialized is cleared, so a waiter released by WaitForExit or
      // Stop(timeout) sees the settings unlocked.
      _eventExit.Set();
      return;
    }

    //
    // Public Methods
    //
    public void AddPrerequisite(Job job) {
      if (!_isInitialized) {
        if (job != this) {
          if (_listJobPrerequisites == null) {
            _listJobPrerequisites = new List<Job>();
          }
          // Both sides are linked: this job waits for the given job before working, and that job
          // waits for this one afterwards as a post-requisite.
          _listJobPrerequisites.Add(job);
          if (job._listJobPostRequisites == null) {
            job._listJobPostRequisites = new List<Job>();
          }
          job._listJobPostRequisites.Add(this);
          return;
        }
        else                  throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The 'Job.AddPreRequiste' method does not accept making itself a pre-requisite."));
      }
      else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The 'Job.AddPrerequisite' method can only called prior to initialization."));
    }

    public virtual void Start() {
      // Monitor locks are re-entrant, so the nested locks in InitializeJob and StartJob don't
      // block. The lock is held until the worker signals it is running, so Pause, Resume and Stop
      // from other threads wait for that.
      lock (_lockObject) {
        if (!_isInitialized) {
          InitializeJob();
          StartJob();
        }
        else                  throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The 'Job.Start' method can only be called prior to initialization."));
      }
      return;
    }

    public virtual void Pause() {
      lock (_lockObject) {
        if (_eventPause == null) throw new InvalidOperationException("The 'Job.Pause' method can only be called after having called 'Job.Start' first.");
        // Resume is cleared before pause is set so that a leftover resume can't release the pause
        // wait at once.
        _eventResume.Reset();
        _eventPause.Set();
      }
      return;
    }

    public virtual void Resume() {
      lock (_lockObject) {
        if (_eventResume == null) throw new InvalidOperationException("The 'Job.Resume' method can only be called after having called 'Job.Start' first.");
        // Pause is cleared before resume is set so that the worker doesn't pause again on waking.
        _eventPause.Reset();
        _eventResume.Set();
      }
      return;
    }

    public void Stop() {
      // Zero means signal only; the caller doesn't wait for the thread to exit.
      Stop(0);
      return;
    }

    public virtual void Stop(int timeoutMSec) {
      lock (_lockObject) {
        if (_eventStop == null) throw new InvalidOperationException("The 'Job.Stop' method can only be called after having called 'Job.Start' first.");
        _eventStop.Set();
      }
      // Wait outside the lock otherwise proper and orderly termination of the control thread cannot occur.
      if (timeoutMSec != 0) _eventExit.WaitOne(timeoutMSec, false);
      return;
    }

    public void WaitForExit() {
      // -1 waits with no time limit.
      WaitForExit(-1, false);
      return;
    }

    public virtual void WaitForExit(int timeoutMSec, bool exitContext) {
      lock (_lockObject) if (_eventExit == null) throw new InvalidOperationException("The 'Job.WaitForExit' method can only be called after having called 'Job.Start' first.");
      _eventExit.WaitOne(timeoutMSec, exitContext);
      return;
    }

    internal void InitializeJob() {
      Exception ex = null;
      ILogger l;
      l = Log;
      if (null != l)      l.Debug("Job.InitializeJob(BEGIN):  {0}", GetType().Name);

      // The 'lock' keeps more than one thread from simultaneously trying to do initialization; other threads will have to wait.
      lock (_lockObject) {
        if (!_isInitialized) {
          try {
            Initialize();
          }
          catch (Exception exThatOccurred) {
            // Failures are logged and then raised to the caller, so StartJob does not run.
            ex = exThatOccurred;
          }
        }
      }

      if (null != l) {
        if (null != ex) {
          l.Exception(ex);
        }
        l.Debug("Job.InitializeJob(END):    {0}", GetType().Name);
      }
      if (null != ex) throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The '{0}' job failed to initialize.", GetType().Name), ex);
      return;
    }

    internal void StartJob() {
      if (!_isInitialized) {
        InitializeJob();
      }

      ILogger l;
      l = Log;
      String eventName = GetType().Name;
      if (null != l)      l.Debug("Job.StartJob(BEGIN):  {0}", eventName);

      lock (_lockObject) {
        // A background thread doesn't keep the process alive once the foreground threads end.
        Thread controlThread = new Thread(Run);
        controlThread.Name = string.Format(CultureInfo.InvariantCulture, "{0}-Thread", eventName);
        controlThread.IsBackground = true;
        controlThread.Priority = _priority;
        controlThread.Start();
      }

      if (null != l)      l.Debug("Job.StartJob(END):    {0}", eventName);

      // Blocks until Run signals that the worker thread is running.
      _eventStart.WaitOne();

      return;
    }

    //
    // Protected Methods
    //
    protected virtual void Dispose(bool disposing) {
      if (!_isDisposed) {
        if (disposing) {
          // Handles are closed only on an explicit Dispose of a started job; the finalizer path
          // only marks it disposed.
          if (_isInitialized) {
            Stop(Timeout.Infinite);
            _eventStart.Close();
            _eventExit.Close();
            _eventPause.Close();
            _eventResume.Close();
            _eventStop.Close();
            _eventWorkHasCompleted.Close();
          }
        }
        _isDisposed = true;
      }
      return;
    }

    //
    // Private Methods
    //
    private void Run() {
      // 'sleepTime' should be set every time after having successfully done work.  This 'default' value is set here just so there is always some 'default' value.
      int sleepTime = 0;

      // This 'do' statement should be seen as an "infinite" loop, and it will run on its own thread until a shutdown or pause command is given.
      _eventStart.Set();
      // The start event is set before the first pass, so StartJob returns as soon as this thread
      // is running, not after the first run.
      do {
        DateTime runStart = DateTime.UtcNow;
        // If the pre-requisites get interrupted, do *not* do any more work, and do *not* run any other jobs, instead just exit this job completely.
        if (!DoPrerequisiteChecks()) break;
        if (!DoDefaultChecks(0))     break;

        // Try to do the work no matter what; however, if the 'work' fails log it and continue.
        try {
          // Cleared before the work begins so jobs waiting on this one block while it runs. DoWork
          // returning false counts as a failure, the same as an exception.
          _eventWorkHasCompleted.Reset();
          _hasFailed = !DoWork();
        }
        catch (Exception ex) {
          _hasFailed = true;
          if (Log != null) Log.Exception(ex);
        }
        finally {
          // A failed run leaves the event clear unless the flag is set, which keeps dependent jobs
          // and post-requisite waits blocked.
          if (!_hasFailed || _signalWorkIsFinishedEventEvenIfItHasFailed) {
            _eventWorkHasCompleted.Set();
          }
        }

        // If the job was to be interrupted let's go ahead and close it.
        if (_doPostRequisiteChecksBeforeRunningNextJob && (!DoPostRequisiteChecks())) {
          break;
        }
        else if (!_doPostRequisiteChecksBeforeRunningNextJob && (!DoDefaultChecks(0))) {
          break;
        }

        if (_jobNext != null) {
          if (!_hasFailed || _allowNextJobToRunEvenIfItHasFailed) {
            // The next job's Run executes on this same thread, so a chain runs its jobs one after
            // another within one cycle. Because the next job has a previous job, it makes a single
            // pass and then returns here instead of looping or terminating.
            _jobNext.Run();
          }
        }
        if (!_doPostRequisiteChecksBeforeRunningNextJob && (!DoPostRequisiteChecks())) {
          break;
        }

        // Exit immediately if there is job set to run before this one, and/or if I wish to only run this job once.
        if (_jobPrevious != null || _runOnlyOnce)  break;

        TimeSpan ts = (DateTime.UtcNow - runStart);

        // Take whatever value is larger between 1000 ms (1 second) and the run frequency with the time taken to do the work subtracted.
        sleepTime = Math.Max(1000, (RunFrequencySec - ((int)ts.TotalSeconds)) * 1000);
      }
      while (DoDefaultChecks(sleepTime));

      // If this is the first job in the chain, then terminate the chain of jobs.
      if (_jobPrevious == null) {
        // Terminate walks the chain and sets each exit event; chained jobs never call it
        // themselves.
        Terminate();
      }
      return;
    }

    /// <summary>
    /// This routine only checks for pre-requisites, and does not check any other conditions.
    /// </summary>
    /// <returns>
    /// If all the pre-requisites are done, then return true.  If not return false.
    /// </returns>
    private bool DoPrerequisiteChecks() {
      bool complete = true;

      // Waits in slices of RequisiteSleepSec so that a pause or stop is noticed between them; at
      // 15 s, a stop can take up to 15 s to be seen. WaitAll accepts at most 64 handles.
      if (_waitHandlesPrerequisites != null) {
        // First, figure out if the 'this' thread is to be interrupted while waiting for the pre-requistes.
        complete = DoDefaultChecks(0);

        // Now, either the 'this' job is to terminate, or pause and only the resume event will wake-up the 'this' thread, 
        // or there is no job pause activities to do, just check for Pre-Requisites.
        while (complete && !WaitHandle.WaitAll(_waitHandlesPrerequisites, _requisiteSleepSec * 1000)) {
          complete = DoDefaultChecks(0);
        }

        // Aquire the pre-requistes so that the reaquiste 'this' job if it repeats.
        if (complete) {
          // Consuming the signals means each prerequisite must complete again before this job's
          // next run. Any other job waiting on the same prerequisite sees it cleared too. The cast
          // holds because every entry came from EventWorkHasCompleted.
          foreach (ManualResetEvent waitHandle in _waitHandlesPrerequisites) {
            waitHandle.Reset();
          }
        }
      }
      return complete;
    }

    /// <summary>
    /// This routine determines if the job should be interrupted or paused.
    /// </summary>
    /// <param name="timeout">
    /// 'timeout' is the amount of time to sleep before encountering a host pause.
    /// </param>
    /// <returns>
    /// If the job is either to be interupted or paused, this routine will return false; otherwise, it will return true.
    /// </returns>
    private bool DoDefaultChecks(int timeout) {
      bool complete = true;
      int count = 0;

      // Wait until the host has either paused or stopped the job; otherwise, continue with execution.
      count = WaitHandle.WaitAny(_waitHandlesDefault, timeout);

      // WaitAny reports the lowest signalled index, so a set pause is handled before a set stop.
      switch (count) {
        // If the job was to pause, then block until a host resume or stop command is sent.
        // If the host stops the job return false to disable any future thread from executing work.
        case WaitHandle.WaitTimeout:  break;
        case 0:
          // Blocks with no timeout until Resume or Stop is called; a Stop while paused ends the
          // job.
          count = WaitHandle.WaitAny(_waitHandlesAfterPause);
          if (count != 0) complete = false;
          if (!complete)  break;

          // Clearing both after a resume keeps the next check from pausing again or treating the
          // resume as a wake-up from sleep.
          lock (_lockObject) {
            _eventPause.Reset();
            _eventResume.Reset();
          }
          break;

        // With a zero timeout the resume stays set, so the next sleep ends at once and clears it
        // there. During a sleep it is cleared here and the next run starts early.
        case 1:
          // If the job has any remaining sleep time reset the 'resume' event.
          if (0 >= timeout)   break;
          lock (_lockObject) {
            _eventResume.Reset();
          }
          break;

        case 2:
          complete = false;
          break;

        default:
          complete = false;
          break;
      }
      return complete;
    }

    private bool DoPostRequisiteChecks() {
      bool complete = true;

      // Post-requisites are the jobs that named this one as a prerequisite. Their signals are
      // waited on but not cleared here; each of them clears its own when its work starts.
      if (_waitHandlesPostRequisites != null) {
        // First, figure out if the 'this' thread is to be interrupted while waiting for the post-requistes.
        complete = DoDefaultChecks(0);

        // Now, either the 'this' job is to terminate, or pause and only the resume event will wake-up the 'this' thread, 
        // or there is no job pause activities to do, just check for Post-Requisites.
        while (complete && !WaitHandle.WaitAll(_waitHandlesPostRequisites, _requisiteSleepSec * 1000)) {
          complete = DoDefaultChecks(0);
        }
      }
      else {
        complete = DoDefaultChecks(0);
      }
      return complete;
    }

  }
}
