/*
 * Collects machine-wide figures. Static Init records the start time, machine name and processor
 * count, reads operating system details and memory capacity through WMI, and tries to open
 * performance counters for total CPU and available memory. Each instance's Update samples CPU and
 * memory use. When a counter could not be created, Update instead sums per-process processor time
 * since the previous sample, or asks WMI for free physical memory. Update also raises both figures
 * to at least the values in the given process snapshot. Because the statics are shared, Init must
 * run before Update, and Clone copies only the three per-instance samples.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

using MivoRia.Api.Insight.Core;

namespace MivoRia.Api.Insight.Server
{
    using ICloneable = System.ICloneable;

    public class MonitorMachineData : ICloneable
    {
        /// <summary>
        /// Boot time in UTC, built in Init from the WMI datetime string.
        /// </summary>
        private static DateTime _lastBootupTimeUtc;
        
        /// <summary>
        /// Guards the per-process processor-time dictionary that the CPU fallback uses.
        /// </summary>
        private static object _lockDictionaryProcessIdToProcessorTime = new object();
        
        /// <summary>
        /// Passed as the lock to every WMI query here, so the shared utility and its cached
        /// searcher are used by one thread at a time.
        /// </summary>
        private static object _lockSearcherOperatingSystem = new object();
       
        /// <summary>
        /// Time of the last fallback CPU sample; Init seeds it with the start time.
        /// </summary>
        private static DateTime _prevSnapshotUtc;
        
        private static DateTime _startupTimeUtc;


        /// <summary>
        /// Processor time per process id as of the last sample; it is filled only when the CPU
        /// counter is unavailable.
        /// </summary>
        private static Dictionary<int, TimeSpan> _dictionaryProcessIdToProcessorTime;
        
        private static int _processorCount;
        
        /// <summary>
        /// Total visible memory in bytes, converted from the kilobytes that WMI reports.
        /// </summary>
        private static long _memoryCapacityBytes;
        
        private static long _maxProcessMemorySize;
        
        /// <summary>
        /// A single shared instance, so that the operating-system searcher created in Init is
        /// reused by the memory fallback in Update.
        /// </summary>
        private static ManagementObjectUtility _mObjUtil;
        
        /// <summary>
        /// Null when creation failed; a null counter selects the process-snapshot fallback in
        /// Update.
        /// </summary>
        private static PerformanceCounter _perfCounterProcessorCpu;
        
        /// <summary>
        /// Null when creation failed; a null counter selects the WMI free-memory fallback in
        /// Update.
        /// </summary>
        private static PerformanceCounter _perfCounterMemoryAvailableBytes;

        private static short _servicePackMajorVersion;
        
        private static short _servicePackMinorVersion;

        private static string _machineName;

        private static string _osBuildNumber;

        private static string _osCaption;

        private static string _osVersion;


        private float _cpuPercentage;
        
        private long _memoryBytes;
        
        private float _memoryBytesPercentage;




        public static DateTime LastBootupTimeUtc
        {
            get { return _lastBootupTimeUtc; }
        }

        public static string MachineName
        {
            get { return _machineName; }
        }

        public static long MaxProcessMemorySize
        {
            get { return _maxProcessMemorySize; }
        }

        public static long MemoryCapacityBytes
        {
            get { return _memoryCapacityBytes; }
        }

        public static string OSBuildNumber
        {
            get { return _osBuildNumber; }
        }

        public static string OSCaption
        {
            get { return _osCaption; }
        }

        public static string OSName
        {
            get
            {
                // Caption C, version V, build B and service pack 1.0 give "C V Build B,
                // Service-Pack 1.0".
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                     "{0} {1} Build {2}, Service-Pack {3}.{4}",
                                     _osCaption, _osVersion, _osBuildNumber, _servicePackMajorVersion,
                                     _servicePackMinorVersion);
            }
        }

        public static string OSVersion
        {
            get { return _osVersion; }
        }

        public static int ProcessorCount
        {
            get { return _processorCount; }
        }

        public static short ServicePackMajorVersion
        {
            get { return _servicePackMajorVersion; }
        }

        public static short ServicePackMinorVersion
        {
            get { return _servicePackMinorVersion; }
        }

        public static DateTime StartupTimeUtc
        {
            get { return _startupTimeUtc; }
        }


        public float CpuPercentage
        {
            get { return _cpuPercentage; }
            set { _cpuPercentage = value; }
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


        public MonitorMachineData()
        {
        }

        /// <summary>
        /// Copies only the per-instance samples; every static value is shared anyway.
        /// </summary>
        public MonitorMachineData(MonitorMachineData copyFrom)
        {
            _cpuPercentage = copyFrom._cpuPercentage;
            _memoryBytes = copyFrom._memoryBytes;
            _memoryBytesPercentage = copyFrom._memoryBytesPercentage;
        }

        public static void Init()
        {
            // Start time and previous snapshot begin equal, so the first fallback sample measures
            // from Init.
            _startupTimeUtc = DateTime.UtcNow;
            _prevSnapshotUtc = _startupTimeUtc;

            _machineName = Environment.MachineName;
            _processorCount = Environment.ProcessorCount;
#pragma warning disable CA1416 // Validate platform compatibility
            var scope = new ManagementScope();
            var query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
#pragma warning restore CA1416 // Validate platform compatibility
            _mObjUtil = new ManagementObjectUtility();

            var keys = new[]
                       {
                           "LastBootUpTime", "TotalVisibleMemorySize", "MaxProcessMemorySize", "BuildNumber",
                           "Caption", "Version", "ServicePackMajorVersion", "ServicePackMinorVersion"
                       };

            // A null pid selects the Win32_OperatingSystem query, and every key is read from the
            // returned object.
            var values = _mObjUtil.GetValues(keys, null, _lockSearcherOperatingSystem);

            string tmp;
            tmp = values["LastBootUpTime"].ToString();
            // The value uses the CIM datetime layout: its first 14 characters hold the date and
            // time to the second, a dot follows, then the fractional digits, and the last four
            // characters are a signed UTC offset in minutes.
            _lastBootupTimeUtc = DateTimeUtility.ConvertStringToDateTimeUtc(tmp.Substring(0, 14));
            // Characters 15 to 17 are the first three fractional digits, so a fraction of 123456
            // adds 123 ms.
            _lastBootupTimeUtc = _lastBootupTimeUtc.AddMilliseconds(double.Parse(tmp.Substring(15, 3), System.Globalization.CultureInfo.InvariantCulture));
            // The offset is subtracted: "+060" moves the time back 60 minutes, and "-300" moves it
            // forward 300 minutes.
            _lastBootupTimeUtc = _lastBootupTimeUtc.AddMinutes(-double.Parse(tmp.Substring(tmp.Length - 4), System.Globalization.CultureInfo.InvariantCulture));
            // WMI gives kilobytes, so 16777216 becomes 17179869184 bytes; the multiplication is
            // done in long.
            _memoryCapacityBytes = 1024 * long.Parse(values["TotalVisibleMemorySize"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            _maxProcessMemorySize = 1024 * long.Parse(values["MaxProcessMemorySize"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            _osBuildNumber = values["BuildNumber"].ToString();
            _osCaption = values["Caption"].ToString();
            _osVersion = values["Version"].ToString();
            _servicePackMajorVersion = short.Parse(values["ServicePackMajorVersion"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            _servicePackMinorVersion = short.Parse(values["ServicePackMinorVersion"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

            // The "_Total" instance covers all processors combined.
            _perfCounterProcessorCpu = CreatePerformanceCounterSafe("Processor", "% Processor Time", "_Total");
            _perfCounterMemoryAvailableBytes = CreatePerformanceCounterSafe("Memory", "Available Bytes");

            // Without a CPU counter, every process's processor time is recorded now, so the first
            // Update measures a delta rather than each process's whole lifetime.
            if (_perfCounterProcessorCpu == null)
            {
                using (new Process())
                {
                    var snapData = Process.GetProcesses();

                    var snapLen = snapData.Length;
                    Process snapEntry;
                    TimeSpan procProcessorTime;
                    var snapIndex = 0;
                    var procPID = 0;

                    lock (_lockDictionaryProcessIdToProcessorTime)
                    {
                        _dictionaryProcessIdToProcessorTime = new Dictionary<int, TimeSpan>(1 + 2 * snapLen);

                        for (; snapIndex < snapLen; ++snapIndex)
                        {
                            snapEntry = snapData[snapIndex];
                            procPID = snapEntry.Id;

                            // Processes whose processor time cannot be read are skipped, and so is
                            // a repeated id, which would make Add throw.
                            try
                            {
                                procProcessorTime = snapEntry.TotalProcessorTime;
                                _dictionaryProcessIdToProcessorTime.Add(procPID, procProcessorTime);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Disposes the Process objects returned by the snapshot.
                    ObjectUtility.SafeDisposeAndUnrootArray(ref snapData);
                }
            }
        }

        /// <summary>
        /// Returns null on any exception and leaves the fallback choice to the caller; the final
        /// true opens the counter read-only.
        /// </summary>
        private static PerformanceCounter CreatePerformanceCounterSafe(string categoryName, string counterName, string instanceName = null)
        {
            PerformanceCounter result = null;

            try
            {
                result = new PerformanceCounter(categoryName, counterName, instanceName, true);
            }
            catch (Exception)
            {
            }

            return result;
        }

        public object Clone()
        {
            return new MonitorMachineData(this);
        }

        public void Update(MonitorProcessData monitorProcessData)
        {
            if (_perfCounterProcessorCpu != null)
            {
                // For a rate counter like this one, the first NextValue call returns 0 because
                // there is no earlier sample to compare against.
                _cpuPercentage = _perfCounterProcessorCpu.NextValue();
            }
            else
            {
                using (new Process())
                {
                    var snapData = Process.GetProcesses();

                    Process snapEntry;
                    var snapLen = snapData.Length;
                    var snapIndex = 0;
                    var procPID = 0;
                    TimeSpan procProcessorTimeStored;
                    TimeSpan procProcessorTimeCurr;
                    var procProcessorTimeDelta = TimeSpan.Zero;
                    TimeSpan procProcessorTime;
                    var currTimeDelta = 0.0;
                    var procTimeDelta = 0.0;

                    // Ids seen in this snapshot, used below to prune entries for processes that
                    // have gone.
                    var processesFoundByPID = new Dictionary<int, bool>(snapData.Length);
                    var processesNotFoundByPID = new List<int>();
                    lock (_lockDictionaryProcessIdToProcessorTime)
                    {
                        if (_dictionaryProcessIdToProcessorTime == null)
                        {
                            _dictionaryProcessIdToProcessorTime = new Dictionary<int, TimeSpan>(1 + 2 * snapLen);
                        }

                        for (; snapIndex < snapLen; ++snapIndex)
                        {
                            snapEntry = snapData[snapIndex];
                            procPID = snapEntry.Id;

                            try
                            {
                                // We need to know which processes are no longer around ...
                                processesFoundByPID[procPID] = true;

                                // The id is marked as found before this read, so a process whose
                                // time now throws keeps its stored entry rather than being pruned.
                                procProcessorTimeCurr = snapEntry.TotalProcessorTime;

                                if (_dictionaryProcessIdToProcessorTime.TryGetValue(procPID, out procProcessorTimeStored))
                                {
                                    // A known process adds only a positive delta; for example, a
                                    // stored 2 s and a current 3.5 s add 1.5 s.
                                    procProcessorTime = procProcessorTimeCurr - procProcessorTimeStored;
                                    if (0.0 < procProcessorTime.TotalMilliseconds)
                                    {
                                        procProcessorTimeDelta = procProcessorTimeDelta.Add(procProcessorTime);
                                    }
                                }
                                else
                                {
                                    // A process missing from the previous snapshot contributes its
                                    // whole accumulated processor time.
                                    procProcessorTimeDelta = procProcessorTimeDelta.Add(procProcessorTimeCurr);
                                }

                                // Stored as the baseline for the next Update.
                                _dictionaryProcessIdToProcessorTime[procPID] = procProcessorTimeCurr;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Now iterate through the dicitionary in order to create a list of those PIDs
                        // that are no longer present. We can't do this in the first loop, because deleteing
                        // entries from the dictionary while enumerating won't work ...
                        foreach (var kvp in _dictionaryProcessIdToProcessorTime)
                        {
                            procPID = kvp.Key;

                            if (!processesFoundByPID.TryGetValue(procPID, out bool unused))
                            {
                                processesNotFoundByPID.Add(procPID);
                            }
                        }

                        // Delete all those PIDs that are not in the snapshot anymore, so the dictionary doesn't keep
                        // growing without bounds ...
                        snapLen = processesNotFoundByPID.Count;
                        if (0 < snapLen)
                        {
                            snapIndex = 0;
                            for (; snapIndex < snapLen; ++snapIndex)
                            {
                                procPID = processesNotFoundByPID[snapIndex];
                                _dictionaryProcessIdToProcessorTime.Remove(procPID);
                            }
                        }
                    }

                    var currTime = DateTime.UtcNow;

                    // Elapsed wall time multiplied by the processor count gives the CPU seconds
                    // available. For example, 2 s on 4 processors is 8 s, so 2 s of process time
                    // gives 25%.
                    currTimeDelta = (currTime - _prevSnapshotUtc).TotalSeconds * _processorCount;
                    procTimeDelta = procProcessorTimeDelta.TotalSeconds;

                    _prevSnapshotUtc = currTime;

                    // The process time is clamped so the result never exceeds 100%.
                    if (procTimeDelta > currTimeDelta)
                    {
                        procTimeDelta = currTimeDelta;
                    }

                    _cpuPercentage = (float)MathUtility.GetPercentage(procTimeDelta, currTimeDelta, 2);
                    ObjectUtility.SafeDisposeAndUnrootArray(ref snapData);
                }
            }

            if (_perfCounterMemoryAvailableBytes != null)
            {
                // Used memory is the capacity read in Init minus the bytes the counter reports as
                // available.
                _memoryBytes = _memoryCapacityBytes - (long)_perfCounterMemoryAvailableBytes.NextValue();
            }
            else
            {
                try
                {
                    // Reset first so that a failed query leaves 0 rather than the previous sample;
                    // the process value below can still raise it.
                    _memoryBytes = 0;

                    var values = _mObjUtil.GetValues(new[] {"FreePhysicalMemory"}, null, _lockSearcherOperatingSystem);
                    // FreePhysicalMemory is in kilobytes, like TotalVisibleMemorySize.
                    _memoryBytes = _memoryCapacityBytes - 1024 *
                                   long.Parse(values["FreePhysicalMemory"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }

            // Machine figures are never reported below the process's own, and a null snapshot
            // counts as 0; a machine value of 3% with a process value of 5% gives 5%.
            _cpuPercentage = Math.Max(_cpuPercentage, monitorProcessData == null ? 0 : monitorProcessData.CpuPercentage);
            _memoryBytes = Math.Max(_memoryBytes, monitorProcessData == null ? 0 : monitorProcessData.MemoryBytes);

            // Memory use as a percentage of the capacity read in Init.
            _memoryBytesPercentage = (float)MathUtility.GetPercentage(_memoryBytes, _memoryCapacityBytes, 3);
        }
    }
}
