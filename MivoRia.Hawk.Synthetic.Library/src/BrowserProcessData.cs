/*
 * Tracks one browser process for a manager that samples it at intervals. The constructor records
 * the Process and its baseline processor time. Each Update call turns the processor time used
 * since the previous sample into a CPU percentage, keeps counts of consecutive idle and
 * consecutive max-CPU intervals, swaps in the newer Process object and refreshes memory use.
 * Callers set flags such as IsConfirmed, ShouldRetry and a shutdown time to steer the process
 * through its life. CompareTo orders instances by live private memory and then CPU, largest first,
 * and disposing releases the held Process and drops the test reference.
 */
#region using directives

using System;
using System.Diagnostics;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

#endregion using directives

namespace MivoRia.Hawk.Synthetic.Library {
    #region BrowserProcessData class

    /// <summary>
    /// BrowserProcessData.
    /// </summary>
    public class BrowserProcessData : IComparable<BrowserProcessData>, IDisposable {
        /// <summary>
        /// Marks the absence of a cache instance. The two- and three-argument constructors also
        /// compare it with applicationIndex to decide IsConfirmed.
        /// </summary>
        public const int InvalidCacheInstanceId = -1;
        private bool _isConfirmed;
        private bool _isNew = true;
        private DateTime _shutdownTimeUtc;
        private float _latestCpuUsagePercentageInstance;
        private int _applicationIndex;
        private int _cacheInstanceId;
        private int _consecutiveMaxCpuIntervals;
        private int _consecutiveInactiveIntervals;
        private int _consecutiveUnknownApplicationIndex;
        private int _processId;
        private long _latestMemoryUsage;
        private Process _process;
        private string _userDataDirectory;
        private string _version;
        /// <summary>
        /// Read once for the whole type. LatestCpuUsagePercentageTotal divides the per-instance
        /// figure by it so that figure is relative to the whole machine.
        /// </summary>
        private static int _processorCount = Environment.ProcessorCount;
        /// <summary>
        /// Cumulative processor time at the previous sample. Update subtracts it from the current
        /// total to get the CPU time used during the interval.
        /// </summary>
        private TimeSpan _prevTotalProcessorTime;

        public int ApplicationIndex {
            get { return (_applicationIndex); }
            set { _applicationIndex = value; }
        }

        public int CacheInstanceId {
            get { return (_cacheInstanceId); }
            set { _cacheInstanceId = value; }
        }

        public int ConsecutiveMaxCpuIntervals {
            get { return (_consecutiveMaxCpuIntervals); }
            set { _consecutiveMaxCpuIntervals = value; }
        }

        public int ConsecutiveInactiveIntervals {
            get { return (_consecutiveInactiveIntervals); }
            set { _consecutiveInactiveIntervals = value; }
        }

        public int ConsecutiveUnknownApplicationIndex {
            get { return (_consecutiveUnknownApplicationIndex); }
            set { _consecutiveUnknownApplicationIndex = value; }
        }

        public bool HasShutdownRequest {
            // DateTime.MinValue is the unset default, so any other assigned shutdown time counts
            // as a pending request.
            get { return (!_shutdownTimeUtc.Equals(DateTime.MinValue)); }
        }

        public bool IsConfirmed {
            get { return (_isConfirmed); }
            set { _isConfirmed = value; }
        }

        public bool IsNew {
            get { return (_isNew); }
            set { _isNew = value; }
        }

        public float LatestCpuUsagePercentageInstance {
            get { return (_latestCpuUsagePercentageInstance); }
            set { _latestCpuUsagePercentageInstance = value; }
        }

        public float LatestCpuUsagePercentageTotal {
            // Example: an instance reading of 100 on a machine with 4 logical processors gives 25.
            get { return (_latestCpuUsagePercentageInstance / _processorCount); }
        }

        /// <summary>
        /// LatestMemoryUsage (in bytes).
        /// </summary>
        public long LatestMemoryUsage {
            get { return (_latestMemoryUsage); }
        }

        public bool LaunchAcknowledged {
            get; set;
        }

        public int ProcessId {
            get { return (_processId); }
            set { _processId = value; }
        }

        public Process ProcessObject {
            get { return (_process); }
        }

        public DateTime ShutdownTimeUtc {
            get { return (_shutdownTimeUtc); }
            set { _shutdownTimeUtc = value; }
        }

        public DateTime StartupTimeUtc {
            // Read live from the held Process on every call rather than cached, and converted from
            // local time to UTC.
            get { return (_process.StartTime.ToUniversalTime()); }
        }

        public string UserDataDirectory {
            get { return (_userDataDirectory); }
            set { _userDataDirectory = value; }
        }

        public string TestKey {
            get { return (Test?.TestKey); }
        }

        public string Version {
            get { return (_version); }
            set { _version = value; }
        }

        public bool ShouldRetry {
            get; set;
        }

        public SyntheticNodeTest Test {
            get; set;
        }

        #region IDisposable Members

        private bool IsDisposed {
            // Disposal state is tied to the process reference. An instance built with the
            // parameterless constructor therefore already counts as disposed, and Dispose does
            // nothing for it.
            get { return (_process == null); }
        }

        #endregion IDisposable Members

        #region Ctor/Dtor

        /// <summary>
        /// BrowserProcessData.
        /// </summary>
        public BrowserProcessData() {
        }

        /// <summary>
        /// BrowserProcessData.
        /// </summary>
        public BrowserProcessData(Process process)
            : this(process, 0, InvalidCacheInstanceId, true, null, null, null) {
        }

        /// <summary>
        /// BrowserProcessData.
        /// </summary>
        public BrowserProcessData(Process process, int applicationIndex)
            : this(process, applicationIndex, InvalidCacheInstanceId, ((InvalidCacheInstanceId != applicationIndex) ? true : false), null, null, null) {
        }

        /// <summary>
        /// BrowserProcessData.
        /// </summary>
        public BrowserProcessData(Process process, int applicationIndex, string version)
            : this(process, applicationIndex, InvalidCacheInstanceId, ((InvalidCacheInstanceId != applicationIndex) ? true : false), version, null, null) {
        }

        /// <summary>
        /// BrowserProcessData.
        /// </summary>
        public BrowserProcessData(Process process, int applicationIndex, int cacheInstanceId, bool isConfirmed,
            string version, string userDataDirectory, SyntheticNodeTest test) {
            // The process must be non-null, because its Id is read below and a
            // NullReferenceException there is not caught.
            _process = process;
            _applicationIndex = applicationIndex;
            _cacheInstanceId = cacheInstanceId;
            _isConfirmed = isConfirmed;
            // An unconfirmed instance starts its unknown-application-index counter at 1 instead of
            // 0. Example: the two-argument constructor with applicationIndex -1 passes isConfirmed
            // false, so the counter begins at 1.
            if (!_isConfirmed) {
                _consecutiveUnknownApplicationIndex = 1;
            }
            _version = version;
            _userDataDirectory = userDataDirectory;
            Test = test;
            // Process.Id and TotalProcessorTime throw InvalidOperationException when no running
            // process is associated, for example after it has exited. That exception is swallowed,
            // so any of the fields below that were not yet read keep their defaults.
            try {
                _processId = _process.Id;
                _prevTotalProcessorTime = _process.TotalProcessorTime;
                _latestMemoryUsage = _process.PrivateMemorySize64;
                _latestMemoryUsage = 0;
            } catch (InvalidOperationException) {
            }
        }

        #endregion Ctor/Dtor

        public int CompareTo(BrowserProcessData other) {
            // Compares other against this instance, so a sort puts the largest private memory
            // first. Memory is read live from both processes, and ties fall back to the latest CPU
            // percentage, also largest first.
            int rc = other._process.PrivateMemorySize64.CompareTo(_process.PrivateMemorySize64);
            if (0 == rc) {
                rc = other._latestCpuUsagePercentageInstance.CompareTo(_latestCpuUsagePercentageInstance);
            }
            return (rc);
        }

        public void Update(Process proc, TimeSpan spanInterval) {
            // CPU time used since the last sample. Example: a baseline of 10 s and a current total
            // of 11.5 s give 1.5 s, and with a 3 s interval GetPercentage receives 1.5 and 3. A
            // null proc makes the current total zero.
            TimeSpan currProcessorTime = ((null != proc) ? proc.TotalProcessorTime : new TimeSpan(0)) - _prevTotalProcessorTime;
            double currSeconds = currProcessorTime.TotalSeconds;
            double spanSeconds = spanInterval.TotalSeconds;
            _latestCpuUsagePercentageInstance = (float)MathUtility.GetPercentage(currSeconds, spanSeconds, 2);
            // Detect and count inactivity
            if (_latestCpuUsagePercentageInstance <= CommonConfiguration.CpuInactivityTrigger) {
                // Counts only unbroken runs: a sample at or below the inactivity trigger extends
                // the run, and any busier sample resets it to zero.
                ++_consecutiveInactiveIntervals;
            } else {
                _consecutiveInactiveIntervals = 0;
            }
            // Detect and count max CPU usage
            if (_latestCpuUsagePercentageInstance >= CommonConfiguration.MaxCpuUsageInstance) {
                // Uses the same run counting for samples at or above the per-instance maximum, so
                // the value is the length of the current run of consecutive high samples.
                ++_consecutiveMaxCpuIntervals;
            } else {
                _consecutiveMaxCpuIntervals = 0;
            }
            // Set only after the percentage is computed, so the next Update measures from this
            // sample. A null proc resets the baseline to zero.
            _prevTotalProcessorTime = ((null != proc) ? proc.TotalProcessorTime : new TimeSpan(0));
            if (null != proc) {
                // The previously held Process is disposed before the newer object replaces it.
                // With a null proc the old one is kept.
                ObjectUtility.SafeDispose(ref _process);
                _process = proc;
            }
            // Memory comes from whichever Process is now held, which is the new one when proc was
            // given.
            _latestMemoryUsage = _process.PrivateMemorySize64;
            // IsNew stays true only until the first Update.
            if (_isNew) {
                _isNew = false;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <paramref name="disposing"></paramref>
        protected virtual void Dispose(bool disposing) {
            // Runs only while a process is still held. On the disposing path the test reference is
            // cleared together with the process.
            if (!IsDisposed) {
                if (disposing) {
                    // Dispose of owned objects.
                    ObjectUtility.SafeDispose(ref _process);
                    Test = null;
                }
            }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose() {
            // The class declares no finalizer, so this public call is what releases the process.
            Dispose(true);
        }

        #endregion IDisposable Members
    }

    #endregion BrowserProcessData class
}
