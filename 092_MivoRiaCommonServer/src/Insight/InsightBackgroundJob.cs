/*
 * Collects machine, process and drive readings on a timer and keeps the latest snapshot for
 * request handlers to read. Each run that the background setting allows first initializes any
 * monitor whose setup has not yet succeeded, then refreshes the readings, then rebuilds the
 * snapshot. Process data is refreshed before machine data because the machine update takes the
 * process monitor as its input. The snapshot is swapped in under a lock, and Assign copies from it
 * only the groups a request's flags select. When the publish setting is on, the snapshot is also
 * serialized at a throttled interval and queued on the publish job.
 */
using System;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Monitor;

namespace MivoRia.Common.Server.Insight
{
    public class InsightBackgroundJob : Job
    {
        /// <summary>
        /// Guards only the creation of _instance in Init.
        /// </summary>
        private static object _lockObject = new object();
        private static InsightBackgroundJob _instance;
        public static InsightBackgroundJob Instance { get { return _instance; } }

        /// <summary>
        /// Each monitor has an "initialized" flag, which is set once its Init succeeds and is never
        /// cleared. It also has an "updated" flag, which is cleared at the start of every run and
        /// set only when that run's Update succeeds.
        /// </summary>
        private MonitorMachineData _monitorMachineData = new MonitorMachineData();
        private bool _hasMachineDataBeenInitialized;
        private bool _hasMachineDataBeenUpdated;

        private MonitorProcessData _monitorProcessData = new MonitorProcessData();
        private bool _hasProcessDataBeenInitialized;
        private bool _hasProcessDataUserNameBeenDetected;
        private bool _hasProcessDataBeenUpdated;

        private MonitorDriveData _monitorDriveData = new MonitorDriveData();
        private bool _hasDriveDataBeenInitialized;
        private bool _hasDriveDataBeenUpdated;

        /// <summary>
        /// MinValue means nothing has been published yet, so the first run that is allowed to
        /// publish does so at once.
        /// </summary>
        private DateTime _lastFlexPublishTimestamp = DateTime.MinValue;

        /// <summary>
        /// Guards the five _current fields. UpdateCurrentData writes them together and Assign reads
        /// them together, so a reader never mixes values from two runs.
        /// </summary>
        private object _lockCurrentData = new object();
        private InsightResponseDriveData _currentDriveData;
        private InsightResponseMachineData _currentMachineData;
        private InsightResponseProcessData _currentProcessData;
        /// <summary>
        /// _machineDataStatic and _processDataStatic are built once and then kept as working
        /// copies; the process one gets its user name filled in later. The _current copies are
        /// rebuilt from them on every run for readers.
        /// </summary>
        private InsightResponseMachineDataStatic _machineDataStatic;
        private InsightResponseMachineDataStatic _currentMachineDataStatic;
        private InsightResponseProcessDataStatic _processDataStatic;
        private InsightResponseProcessDataStatic _currentProcessDataStatic;

        private InsightBackgroundJob()
            : base()
        {
            RunFrequencySec = InsightUtility.BackgroundJobRunFreqSec;
        }

        /// <summary>
        /// Throws if called a second time. InsightModule.Init checks Instance before calling it.
        /// </summary>
        internal static InsightBackgroundJob Init()
        {
            lock (_lockObject)
            {
                if (null == _instance)
                {
                    _instance = new InsightBackgroundJob();
                }
                else
                    throw new InvalidOperationException("The 'InsightBackgroundJob' has already been instantiated.");
            }

            return _instance;
        }

        /// <summary>
        /// The static steps run first, so a monitor initialized in this run is already refreshed in
        /// the same run. Always returns true, even when the job is inactive.
        /// </summary>
        public override bool DoWork()
        {
            if (InsightUtility.BackgroundJobActive)
            {
                UpdateMachineDataStatic();
                UpdateProcessDataStatic();
                UpdateDriveDataStatic();
                UpdateProcessData();
                UpdateMachineData();
                UpdateDriveData();
                UpdateCurrentData();
                PublishData();
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each group is filled only if its snapshot exists and at least one of its flags is
        /// requested. Groups that are not selected leave the matching field of data untouched. For
        /// example, flags that hold only MachineCpu set MachineData and nothing else.
        /// </summary>
        internal void Assign(InsightResponseData data, InsightRequestFlags requestFlags)
        {
            lock (_lockCurrentData)
            {
                if ((null != _currentMachineData) && (0 < (requestFlags & (InsightRequestFlags.MachineCpu |
                                                                           InsightRequestFlags.MachineMemory))))
                {
                    // Dynamic groups are handed out through copy constructors. Static groups are
                    // assigned directly, which is acceptable because UpdateCurrentData replaces
                    // those objects on each run instead of changing them.
                    data.MachineData = new InsightResponseMachineData(_currentMachineData);
                }
                if ((null != _currentMachineDataStatic) && (0 < (requestFlags & (InsightRequestFlags.MachineCountCpu |
                                                                                 InsightRequestFlags.MachineCpuCacheSizeKb |
                                                                                 InsightRequestFlags.MachineCpuClockSpeedMhz |
                                                                                 InsightRequestFlags.MachineCpuManufacturerName |
                                                                                 InsightRequestFlags.MachineCpuModelName |
                                                                                 InsightRequestFlags.MachineTotalMemoryMb))))
                {
                    data.MachineDataStatic = _currentMachineDataStatic;
                }
                if ((null != _currentProcessData) && (0 < (requestFlags & (InsightRequestFlags.ProcessContextSwitchesPerSec |
                                                                           InsightRequestFlags.ProcessCpu))))
                {
                    data.ProcessData = new InsightResponseProcessData(_currentProcessData);
                }
                if ((null != _currentProcessDataStatic) && (0 < (requestFlags & (InsightRequestFlags.ProcessCountCpu |
                                                                                 InsightRequestFlags.ProcessId |
                                                                                 InsightRequestFlags.ProcessPrivateBytesMb |
                                                                                 InsightRequestFlags.ProcessThreadCount |
                                                                                 InsightRequestFlags.ProcessUserName))))
                {
                    data.ProcessDataStatic = _currentProcessDataStatic;
                }
                if ((null != _currentDriveData) && (0 < (requestFlags & InsightRequestFlags.DriveTotalFreeMemoryPercent)))
                {
                    data.DriveData = new InsightResponseDriveData(_currentDriveData);
                }
            }
        }

        private void UpdateMachineDataStatic()
        {
            // A failed Init is swallowed and tried again on the next run. Until it succeeds, no
            // machine data is produced.
            if (!_hasMachineDataBeenInitialized)
            {
                try
                {
                    MonitorMachineData.Init(false);
                    _machineDataStatic = new InsightResponseMachineDataStatic(true);
                    _hasMachineDataBeenInitialized = true;
                }
                catch (Exception) { }
            }
        }

        private void UpdateMachineData()
        {
            _hasMachineDataBeenUpdated = false;
            // Needs process data that was refreshed in this same run, because the machine update
            // reads from the process monitor.
            if (_hasMachineDataBeenInitialized && _hasProcessDataBeenUpdated)
            {
                try
                {
                    _monitorMachineData.Update(_monitorProcessData);
                    _hasMachineDataBeenUpdated = true;
                }
                catch (Exception) { }
            }
        }

        private void UpdateProcessDataStatic()
        {
            if (!_hasProcessDataBeenInitialized)
            {
                try
                {
                    MonitorProcessData.Init();
                    _processDataStatic = new InsightResponseProcessDataStatic(true);
                    _hasProcessDataBeenInitialized = true;
                }
                catch (Exception) { }
                // If Init failed, _processDataStatic is still null, so user-name detection has to
                // be skipped.
                if (!_hasProcessDataBeenInitialized)
                {
                    return;
                }
            }

            // The name counts as detected only once the stored value is non-empty. An empty value
            // is replaced from MonitorProcessData.UserName and checked again on the next run.
            if (!_hasProcessDataUserNameBeenDetected)
            {
                _hasProcessDataUserNameBeenDetected = !String.IsNullOrEmpty(_processDataStatic.UserName);
                if (!_hasProcessDataUserNameBeenDetected)
                {
                    _processDataStatic.UserName = MonitorProcessData.UserName;
                }
            }
        }

        private void UpdateProcessData()
        {
            // Cleared first, so a failed update makes UpdateCurrentData drop this run's process
            // snapshot and, through UpdateMachineData, the machine snapshot too.
            _hasProcessDataBeenUpdated = false;
            if (_hasProcessDataBeenInitialized)
            {
                try
                {
                    _monitorProcessData.Update();
                    _hasProcessDataBeenUpdated = true;
                }
                catch (Exception) { }
            }
        }

        private void UpdateDriveDataStatic()
        {
            // Drives keep no static response object; only the monitor has to be initialized.
            if (!_hasDriveDataBeenInitialized)
            {
                try
                {
                    MonitorDriveData.Init();
                    _hasDriveDataBeenInitialized = true;
                }
                catch (Exception) { }
            }
        }

        private void UpdateDriveData()
        {
            _hasDriveDataBeenUpdated = false;
            if (_hasDriveDataBeenInitialized)
            {
                try
                {
                    _monitorDriveData.Update();
                    _hasDriveDataBeenUpdated = true;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Builds the new snapshot outside the lock and swaps it in at the end. A static group
        /// appears whenever its monitor is initialized, even if this run's update failed. A dynamic
        /// group appears only if it was updated this run, and is otherwise null, so Assign leaves
        /// it out.
        /// </summary>
        private void UpdateCurrentData()
        {
            InsightResponseDriveData driveData = null;
            InsightResponseMachineData machineData = null;
            InsightResponseMachineDataStatic machineDataStatic = null;
            InsightResponseProcessData processData = null;
            InsightResponseProcessDataStatic processDataStatic = null;

            if (_hasMachineDataBeenInitialized)
            {
                machineDataStatic = new InsightResponseMachineDataStatic(_machineDataStatic, true);
                if (_hasMachineDataBeenUpdated)
                {
                    machineData = new InsightResponseMachineData(_monitorMachineData);
                }
            }
            if (_hasProcessDataBeenInitialized)
            {
                processDataStatic = new InsightResponseProcessDataStatic(_processDataStatic, true);
                if (_hasProcessDataBeenUpdated)
                {
                    processData = new InsightResponseProcessData(_monitorProcessData);
                }
            }
            if (_hasDriveDataBeenUpdated)
            {
                driveData = new InsightResponseDriveData(_monitorDriveData);
                if (0 == driveData.CountDictionaryDiskDrives) // nothing new to send to a client
                {
                    driveData = null;
                }
            }

            // All five fields are replaced at once, including with nulls, so stale dynamic data
            // from an earlier run is not served.
            lock (_lockCurrentData)
            {
                _currentDriveData = driveData;
                _currentMachineData = machineData;
                _currentMachineDataStatic = machineDataStatic;
                _currentProcessData = processData;
                _currentProcessDataStatic = processDataStatic;
            }
        }

        private void PublishData()
        {
            if (InsightUtility.FlexPublishJobActive)
            {
                DateTime now = DateTime.UtcNow;

                // Throttles publishing. With a publish interval of 60 s and a last publish at
                // t=100 s, a run at t=145 s is skipped and a run at t=165 s publishes and resets
                // the timestamp.
                if (_lastFlexPublishTimestamp.Equals(DateTime.MinValue) ||
                    ((now - _lastFlexPublishTimestamp).TotalSeconds >= InsightUtility.BackgroundJobRunFreqSecFlexPublish))
                {
                    _lastFlexPublishTimestamp = now;

                    InsightResponseData data = new InsightResponseData();
                    // Uses the configured default flags, so the published content does not depend
                    // on any client request.
                    Assign(data, InsightUtility.DefaultRequestFlags);
                    JsonObject json;
                    data.Write(out json);
                    // The publish job stores the JSON as a queue file; it is posted on a later run
                    // of that job.
                    InsightFlexPublishJob.Instance.EnqueueJson(json);
                }
            }
        }
    }
}
