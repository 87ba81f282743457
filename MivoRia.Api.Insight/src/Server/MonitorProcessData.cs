/*
 * Samples the current process. Update measures its CPU share since the previous sample from total
 * processor time, reads private memory in bytes and as a share of machine memory, counts threads,
 * and computes its age since start. On its first call Update also looks up the owning user name
 * through WMI. The static properties read live values from the current process on each access.
 * Init seeds the start time, taking MonitorMachineData's start time when that has been set, and
 * the processor-time baseline; these previous-sample statics are shared by every instance.
 */
using System;
using System.Diagnostics;

using MivoRia.Api.Insight.Core;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Api.Insight.Server
{
    using ICloneable = System.ICloneable;

    public class MonitorProcessData : ICloneable
    {
        /// <summary>
        /// Used to turn elapsed wall time into available CPU seconds.
        /// </summary>
        private static readonly int _processorCount = Environment.ProcessorCount;
        
        private static readonly object _lockUserName = new object();
       
        /// <summary>
        /// Total processor time of this process at the previous Update.
        /// </summary>
        private static TimeSpan _prevTotalProcessorTime = TimeSpan.Zero;
        
        private static DateTime _prevSnapshotUtc;
        
        private static DateTime _startupTimeUtc;
       
        private static string _userName;

        /// <summary>
        /// Set after the first lookup attempt even if it failed, so later Updates skip the WMI
        /// query.
        /// </summary>
        private static bool _hasQueriedUserName;




        private float _cpuPercentage;

        private float _memoryBytesPercentage;
        
        private int _threadCount;
        
        private long _memoryBytes;
        
        private TimeSpan _age;




        public TimeSpan Age
        {
            get { return _age; }
            set { _age = value; }
        }

        /// <summary>
        /// Each static process property opens a Process for the current process, reads one value
        /// and disposes it.
        /// </summary>
        public static int BasePriority
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.BasePriority;
                }
            }
        }

        public float CpuPercentage
        {
            get { return _cpuPercentage; }
            set { _cpuPercentage = value; }
        }

        public static int Id
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.Id;
                }
            }
        }

        public static string Name
        {
            get { return ProcessUtility.ApplicationName; }
        }

        public static ProcessPriorityClass PriorityClass
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.PriorityClass;
                }
            }
        }

        public static long PrivateMemorySize64
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.PrivateMemorySize64;
                }
            }
        }

        public static TimeSpan TotalProcessorTime
        {
            get
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.TotalProcessorTime;
                }
            }
        }

        public long MemoryBytes
        {
            get { return _memoryBytes; }
            set { _memoryBytes = value; }
        }

        public float MemoryBytesPercentage
        {
            get { return _memoryBytesPercentage; }
            set { _memoryBytesPercentage = value; }
        }

        public static DateTime StartTime
        {
            get { return _startupTimeUtc; }
        }

        public static string UserName
        {
            get
            {
                lock (_lockUserName)
                {
                    return _userName;
                }
            }
        }

        public static string ApplicationVersion
        {
            get { return ProcessUtility.ApplicationVersion; }
        }

        public int ThreadCount
        {
            get { return _threadCount; }
            set { _threadCount = value; }
        }


        public MonitorProcessData()
        {
        }

        public MonitorProcessData(MonitorProcessData copyFrom)
        {
            _age = copyFrom._age;
            _cpuPercentage = copyFrom._cpuPercentage;
            _memoryBytes = copyFrom._memoryBytes;
            _memoryBytesPercentage = copyFrom._memoryBytesPercentage;
            _threadCount = copyFrom._threadCount;
        }

        public static void Init()
        {
            var utcNow = MonitorMachineData.StartupTimeUtc;
            // DateTime.MinValue means MonitorMachineData.Init has not set a start time, so the
            // current time is used instead.
            _startupTimeUtc = !utcNow.Equals(DateTime.MinValue) ? utcNow : DateTime.UtcNow;
            _prevSnapshotUtc = _startupTimeUtc;
            // Baseline so the first Update measures from Init rather than from the start of the
            // process.
            _prevTotalProcessorTime = TotalProcessorTime;
        }

        private static void QueryUserName()
        {
            // The lock is held only for the check and for the final write. Two first calls running
            // at once can therefore both query, and the last one to finish sets the name.
            lock (_lockUserName)
            {
                if (_hasQueriedUserName)
                {
                    return;
                }
            }

            var logger = LoggerSingleton.Log;
            string userName = null;
            try
            {
                int applicationProcessID = Id;
                var _mObjUtil = new ManagementObjectUtility();
                // A fresh utility and a null lock are used, so no searcher is shared with
                // MonitorMachineData.
                var values = _mObjUtil.GetValues(new[] {ManagementObjectUtility.GetOwner},
                                                 applicationProcessID.ToString(), null);
                // After a successful query the key is present, but its value is null when no
                // matching process was found.
                if (values.ContainsKey(ManagementObjectUtility.GetOwner))
                {
                    userName = (string)values[ManagementObjectUtility.GetOwner];
                }
            }
            catch (Exception exc)
            {
                // Failures are logged as warnings, and the name is then stored as null.
                if (logger != null)
                    logger.Exception(exc, LoggerOptions.None, LoggerLevel.Warning);
            }

            lock (_lockUserName)
            {
                _hasQueriedUserName = true;
                _userName = userName;
            }
        }

        public object Clone()
        {
            return new MonitorProcessData(this);
        }

        public void Update()
        {
            QueryUserName();

            var currTime = DateTime.UtcNow;
            var currTimeDelta = currTime - _prevSnapshotUtc;

            var procProcessorTime = TotalProcessorTime;
            var procProcessorTimeDelta = procProcessorTime - _prevTotalProcessorTime;
            // For example, 1 s elapsed on 2 processors gives 2 CPU seconds, so 0.5 s of process
            // time is 25%.
            var currTimeSpan = currTimeDelta.TotalSeconds * _processorCount;
            var procDeltaSpan = procProcessorTimeDelta.TotalSeconds;

            // The baselines are updated before the clamp, so the next sample starts from this
            // moment.
            _prevSnapshotUtc = currTime;
            _prevTotalProcessorTime = procProcessorTime;

            // Clamped so the reported share never exceeds 100%.
            if (procDeltaSpan > currTimeSpan)
            {
                procDeltaSpan = currTimeSpan;
            }

            _age = currTime - _startupTimeUtc;
            _cpuPercentage = (float)MathUtility.GetPercentage(procDeltaSpan, currTimeSpan, 2);
            _memoryBytes = PrivateMemorySize64;
            // Measured against the capacity that MonitorMachineData.Init read.
            _memoryBytesPercentage = (float)MathUtility.GetPercentage(_memoryBytes, MonitorMachineData.MemoryCapacityBytes, 3);

            using (var proc = Process.GetCurrentProcess())
            {
                // Thread count comes from a fresh Process handle that is disposed right away.
                _threadCount = proc.Threads.Count;
            }
        }
    }
}
