using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Threading
{
    /// <summary>
    /// Runs a set of jobs (each on its own thread) and, on a thread of its own, calls DoWork every
    /// RunFrequencySec until stopped. Jobs added to the pool know it through Job.Pool.
    /// </summary>
    public class JobPool : IDisposable
    {
        private readonly List<Job> _jobs = new List<Job>();
        private readonly List<JobPool> _jobPoolPrerequisites = new List<JobPool>();
        private readonly object _lockObject = new object();
        private readonly ManualResetEvent _eventStop = new ManualResetEvent(false);
        private readonly ManualResetEvent _eventExit = new ManualResetEvent(false);
        private readonly AutoResetEvent _eventWork = new AutoResetEvent(false);
        private bool _isPaused;
        private bool _isDisposed;

        public JobPool() : this(null) { }

        public JobPool(string name) : this(name, 1) { }

        public JobPool(string name, int maxParallelJobs) : this(name, maxParallelJobs, null) { }

        public JobPool(string name, int maxParallelJobs, string connectionString)
            : this(name, maxParallelJobs, connectionString, DatabaseKind.SqlServer) { }

        public JobPool(string name, int maxParallelJobs, string connectionString, DatabaseKind databaseKind)
        {
            Name = name ?? GetType().Name;
            MaxParallelJobs = Math.Max(1, maxParallelJobs);
            ConnectionString = connectionString;
            DatabaseKind = databaseKind;
        }

        public string Name { get; protected set; }
        public int MaxParallelJobs { get; set; }
        public string ConnectionString { get; set; }
        public DatabaseKind DatabaseKind { get; protected set; }
        public ILogger Log { get; set; }
        public int RunFrequencySec { get; set; } = 10;
        public bool IsInitialized { get; private set; }
        public bool IsPaused { get { lock (_lockObject) { return _isPaused; } } }
        public bool HasStopped => _eventStop.WaitOne(0);
        public int CountJobs { get { lock (_lockObject) { return _jobs.Count; } } }

        /// <summary>Limits (default, min, max) of the number of jobs a pool runs at the same time.</summary>
        public static readonly ConfigParameterIntegerLimits ParallelJobLimits = new ConfigParameterIntegerLimits(4, 1, 256);

        public const string ParameterJobPoolMaxParallelJobs = "JobPoolMaxParallelJobs";

        /// <summary>Default number of parallel jobs for pools that take theirs from the configuration.</summary>
        public static int DefaultMaxParallelJobs { get; private set; } = ParallelJobLimits.DefaultInt;

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            if (null == parameters || null != parameters[ParameterJobPoolMaxParallelJobs])
            {
                return;
            }
            parameters.Add(new IntConfigParameter(ParameterJobPoolMaxParallelJobs, "Default number of jobs a job pool runs at the same time.",
                ParallelJobLimits, value => DefaultMaxParallelJobs = value));
        }

        /// <summary>Calls action for each job (on a copy of the list, so the action may add or remove jobs).</summary>
        public void DoActionForEachJob(Action<Job> action)
        {
            Job[] jobs;
            lock (_lockObject) { jobs = _jobs.ToArray(); }
            foreach (Job job in jobs) { action(job); }
        }

        public Job GetJobByIndex(int index)
        {
            lock (_lockObject) { return _jobs[index]; }
        }

        public virtual void Add(Job job)
        {
            AddProtected(job);
        }

        /// <summary>
        /// Adds a job; once the pool runs, the job starts at once.
        /// </summary>
        /// <summary>
        /// A pool that must run while this one runs (a queue its jobs feed): started before this
        /// pool's jobs and stopped with it. It does not count in CountJobs.
        /// </summary>
        public void AddJobPoolPreRequisite(JobPool jobPool)
        {
            if (null == jobPool) { throw new ArgumentNullException(nameof(jobPool)); }
            lock (_lockObject) { _jobPoolPrerequisites.Add(jobPool); }
        }

        protected void AddProtected(Job job)
        {
            int index;
            lock (_lockObject)
            {
                job.Pool = this;
                if (null == job.Log) { job.Log = Log; }
                _jobs.Add(job);
                index = _jobs.Count - 1;
            }
            if (IsInitialized) { DoStartJob(index); }
        }

        protected virtual void Initialize() { }

        protected virtual void DoWork() { }

        protected virtual void Terminate() { }

        protected virtual void DoStartJob(int index, WaitHandle[] waitHandlesTmpJobs = null)
        {
            GetJobByIndex(index).Start();
            if (null != waitHandlesTmpJobs) { (waitHandlesTmpJobs[index] as EventWaitHandle)?.Set(); }
        }

        public virtual void Start()
        {
            lock (_lockObject)
            {
                if (IsInitialized)
                {
                    throw new InvalidOperationException("The 'JobPool.Start' method can only be called once.");
                }
                Initialize();
                IsInitialized = true;
            }
            foreach (var jobPool in _jobPoolPrerequisites) { if (!jobPool.IsInitialized) { jobPool.Start(Log); } }
            for (int index = 0; index < CountJobs; index++)
            {
                DoStartJob(index);
            }
            var thread = new Thread(Run)
            {
                Name = string.Format(CultureInfo.InvariantCulture, "{0}-Pool", Name),
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Starts the pool; a logger given here becomes the pool's Log.
        /// </summary>
        public void Start(ILogger log)
        {
            if (null != log) { Log = log; }
            Start();
        }

        public virtual void Pause()
        {
            lock (_lockObject) { _isPaused = true; }
            ForEachStartedJob(job => job.Pause());
        }

        /// <summary>
        /// Wakes the jobs (and the pool's own loop) so that queued work is handled now.
        /// </summary>
        public virtual void Resume()
        {
            lock (_lockObject) { _isPaused = false; }
            ForEachStartedJob(job => job.Resume());
            _eventWork.Set();
        }

        public void Stop()
        {
            Stop(0);
        }

        public virtual void Stop(int timeoutMSec)
        {
            if (!IsInitialized || _eventStop.WaitOne(0)) { return; }
            _eventStop.Set();
            ForEachStartedJob(job => job.Stop(timeoutMSec));
            foreach (var jobPool in _jobPoolPrerequisites) { jobPool.Stop(timeoutMSec); }
            if (0 != timeoutMSec) { _eventExit.WaitOne(timeoutMSec); }
        }

        public void WaitForExit(int timeoutMSec = -1)
        {
            _eventExit.WaitOne(timeoutMSec);
        }

        private void ForEachStartedJob(Action<Job> action)
        {
            if (!IsInitialized) { return; }
            Job[] jobs;
            lock (_lockObject) { jobs = _jobs.ToArray(); }
            foreach (Job job in jobs)
            {
                try { action(job); }
                catch (InvalidOperationException) { /* job not started (yet) */ }
            }
        }

        private void Run()
        {
            try
            {
                var handles = new WaitHandle[] { _eventStop, _eventWork };
                do
                {
                    if (IsPaused) { continue; }
                    try { DoWork(); }
                    catch (Exception e) { Log?.Exception(e); }
                }
                while (0 != WaitHandle.WaitAny(handles, Math.Max(1, RunFrequencySec) * 1000));
            }
            finally
            {
                try { Terminate(); }
                catch (Exception e) { Log?.Exception(e); }
                _eventExit.Set();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) { return; }
            _isDisposed = true;
            if (disposing)
            {
                Stop(5000);
                Job[] jobs;
                lock (_lockObject) { jobs = _jobs.ToArray(); }
                foreach (Job job in jobs) { job.Dispose(); }
            }
        }
    }
}
