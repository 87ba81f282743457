/*
 * Runs as a periodic job that gathers machine, process and drive metrics and keeps the latest
 * results as a snapshot that Assign copies into responses. Each DoWork pass first retries any
 * one-time Init step that has not yet succeeded. It then refreshes process data before machine
 * data, because the machine update reads the process monitor and is skipped unless that refresh
 * succeeded. UpdateCurrentData swaps the new snapshot into the _current fields under
 * _lockCurrentData, and PublishData hands a serialized copy to InsightFlexPublishJob on its own
 * slower schedule. An exception in any step is swallowed and only leaves that category empty for
 * the pass.
 */
using MivoRia.Api.Insight.Core;
using MivoRia.Api.Insight.Server;
using System;

namespace MivoRia.Api.Insight.Main
{
    public class InsightBackgroundJob : Job
    {
        /// <summary>
        /// Set once by Init; Instance stays null until then, and a second Init call throws.
        /// </summary>
        private static InsightBackgroundJob _instance;
        private static object _lockObject = new object();

        private MonitorMachineData      _monitorMachineData     = new MonitorMachineData();
        private MonitorProcessData      _monitorProcessData     = new MonitorProcessData();
        private MonitorDriveData        _monitorDriveData       = new MonitorDriveData();
        /// <summary>
        /// Guards the five _current fields, which UpdateCurrentData replaces together and Assign
        /// reads together, so a reader never mixes two passes.
        /// </summary>
        private object                  _lockCurrentData        = new object();

        /// <summary>
        /// The Initialized flags stay false after a failed Init, so that step is retried on the
        /// next pass; the Updated flags are reset at the start of every pass, so they only describe
        /// the current one.
        /// </summary>
        private bool                    _hasDriveDataBeenInitialized;
        private bool                    _hasDriveDataBeenUpdated;
        private bool                    _hasMachineDataBeenInitialized;
        private bool                    _hasMachineDataBeenUpdated;
        private bool                    _hasProcessDataBeenInitialized;
        private bool                    _hasProcessDataUserNameBeenDetected;
        private bool                    _hasProcessDataBeenUpdated;
        /// <summary>
        /// DateTime.MinValue until the first publish, which PublishData treats as due at once.
        /// </summary>
        private DateTime                _lastFlexPublishTimestamp;

        private InsightResponseDriveData             _currentDriveData;
        private InsightResponseMachineData           _currentMachineData;
        private InsightResponseProcessData           _currentProcessData;
        /// <summary>
        /// _machineDataStatic and _processDataStatic are built once at initialization; the _current
        /// pair hold the per-pass copies that Assign hands out.
        /// </summary>
        private InsightResponseMachineDataStatic     _machineDataStatic;
        private InsightResponseMachineDataStatic     _currentMachineDataStatic;
        private InsightResponseProcessDataStatic     _processDataStatic;
        private InsightResponseProcessDataStatic     _currentProcessDataStatic;

        public static InsightBackgroundJob Instance             => _instance;

        private InsightBackgroundJob()
        {
            RunFrequencySec = InsightUtility.BackgroundJobRunFreqSec;
        }

        internal static InsightBackgroundJob Init()
        {
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    throw new InvalidOperationException("The 'InsightBackgroundJob' has already been instantiated.");
                }

                _instance = new InsightBackgroundJob();
            }

            return _instance;
        }

        public override bool DoWork()
        {
            // When the job is inactive nothing is refreshed, so the _current snapshot keeps
            // whatever the last active pass left.
            if (InsightUtility.BackgroundJobActive)
            {
                UpdateMachineDataStatic();
                UpdateProcessDataStatic();
                UpdateDriveDataStatic();
                // Process data must be updated before machine data: UpdateMachineData passes
                // _monitorProcessData in and returns early unless this pass set
                // _hasProcessDataBeenUpdated.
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

        internal void Assign(InsightResponseData data, InsightRequestFlags requestFlags)
        {
            lock (_lockCurrentData)
            {
                // A category is filled only if the snapshot has it and any of its flags is
                // requested; flags holding only MachineMetrics still yield MachineData but no
                // MachineDataStatic. Dynamic data goes through its copy constructor, while the
                // static objects are handed out as the same instance, which UpdateCurrentData
                // replaces with a new one each pass.
                if ((_currentMachineData != null) && (0 < (requestFlags & (InsightRequestFlags.MachineDynamic | InsightRequestFlags.MachineMetrics))))
                {
                    data.MachineData = new InsightResponseMachineData(_currentMachineData);
                }
                if ((_currentMachineDataStatic != null) && (0 < (requestFlags & (InsightRequestFlags.MachineStatic))))
                {
                    data.MachineDataStatic = _currentMachineDataStatic;
                }
                if ((_currentProcessData != null) && (0 < (requestFlags & (InsightRequestFlags.ProcessMetrics))))
                {
                    data.ProcessData = new InsightResponseProcessData(_currentProcessData);
                }
                if ((_currentProcessDataStatic != null) && (0 < (requestFlags & (InsightRequestFlags.ProcessStatic))))
                {
                    data.ProcessDataStatic = _currentProcessDataStatic;
                }
                if ((_currentDriveData != null) && (0 < (requestFlags & (InsightRequestFlags.Drive))))
                {
                    data.DriveData = new InsightResponseDriveData(_currentDriveData);
                }
            }
        }

        private void UpdateMachineDataStatic()
        {
            if (!_hasMachineDataBeenInitialized)
            {
                // Init and the cached static response are retried on every pass until both
                // succeed; an exception leaves the flag false.
                try
                {
                    MonitorMachineData.Init();
                    _machineDataStatic = new InsightResponseMachineDataStatic(requestIfAvailableToBeCached: true);
                    _hasMachineDataBeenInitialized = true;
                }
                catch (Exception)
                {
                }
            }
        }

        private void UpdateMachineData()
        {
            // Cleared first so a skipped or failed update leaves machineData null in the next
            // snapshot instead of reporting stale values.
            _hasMachineDataBeenUpdated = false;
            if (!_hasMachineDataBeenInitialized || !_hasProcessDataBeenUpdated)
            {
                return;
            }

            try
            {
                _monitorMachineData.Update(_monitorProcessData);
                _hasMachineDataBeenUpdated = true;
            }
            catch (Exception)
            {
            }
        }

        private void UpdateProcessDataStatic()
        {
            if (!_hasProcessDataBeenInitialized)
            {
                try
                {
                    MonitorProcessData.Init();
                    _processDataStatic = new InsightResponseProcessDataStatic(requestIfAvailableToBeCached: true);
                    _hasProcessDataBeenInitialized = true;
                }
                catch (Exception)
                {
                }
                if (!_hasProcessDataBeenInitialized)
                {
                    return;
                }
            }
            // Checked on each pass until a name is found. If the static data lacks a user name,
            // MonitorProcessData.UserName is copied in, and the flag becomes true only on a later
            // pass when this check sees a non-empty name. If that source is empty too, the check
            // repeats every pass.
            if (!_hasProcessDataUserNameBeenDetected)
            {
                _hasProcessDataUserNameBeenDetected = !string.IsNullOrEmpty(_processDataStatic.UserName);
                if (!_hasProcessDataUserNameBeenDetected)
                {
                    _processDataStatic.UserName = MonitorProcessData.UserName;
                }
            }
        }

        private void UpdateProcessData()
        {
            _hasProcessDataBeenUpdated = false;
            if (!_hasProcessDataBeenInitialized)
            {
                return;
            }

            try
            {
                _monitorProcessData.Update();
                _hasProcessDataBeenUpdated = true;
            }
            catch (Exception)
            {
            }
        }

        private void UpdateDriveDataStatic()
        {
            if (!_hasDriveDataBeenInitialized)
            {
                try
                {
                    MonitorDriveData.Init();
                    _hasDriveDataBeenInitialized = true;
                }
                catch (Exception)
                {
                }
            }
        }

        private void UpdateDriveData()
        {
            _hasDriveDataBeenUpdated = false;
            if (!_hasDriveDataBeenInitialized)
            {
                return;
            }

            try
            {
                _monitorDriveData.Update();
                _hasDriveDataBeenUpdated = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the new snapshot outside the lock and only swaps references inside it, keeping
        /// the lock short. A category whose initialization has not succeeded stays null; once
        /// initialized, its static data is present even when that pass's dynamic update failed.
        /// </summary>
        private void UpdateCurrentData()
        {
            InsightResponseDriveData            driveData           = null;
            InsightResponseMachineData          machineData         = null;
            InsightResponseMachineDataStatic    machineDataStatic   = null;
            InsightResponseProcessData          processData         = null;
            InsightResponseProcessDataStatic    processDataStatic   = null;

            if (_hasMachineDataBeenInitialized)
            {
                // A new static object is built from the cached one on each pass with
                // forceCurrentTimestamp: true.
                machineDataStatic = new InsightResponseMachineDataStatic(_machineDataStatic, forceCurrentTimestamp: true);
                if (_hasMachineDataBeenUpdated)
                {
                    machineData = new InsightResponseMachineData(_monitorMachineData);
                }
            }

            if (_hasProcessDataBeenInitialized)
            {
                processDataStatic = new InsightResponseProcessDataStatic(_processDataStatic, forceCurrentTimestamp: true);
                if (_hasProcessDataBeenUpdated)
                {
                    processData = new InsightResponseProcessData(_monitorProcessData);
                }
            }

            // Drive data depends only on its own update flag. A result with zero disk drives is
            // dropped, so Assign leaves DriveData unset rather than sending an empty set.
            if (_hasDriveDataBeenUpdated)
            {
                driveData = new InsightResponseDriveData(_monitorDriveData);
                if (driveData.CountDictionaryDiskDrives == 0)
                {
                    driveData = null;
                }
            }

            lock (_lockCurrentData)
            {
                _currentDriveData           = driveData;
                _currentMachineData         = machineData;
                _currentMachineDataStatic   = machineDataStatic;
                _currentProcessData         = processData;
                _currentProcessDataStatic   = processDataStatic;
            }
        }

        private void PublishData()
        {
            if (InsightUtility.FlexPublishJobActive)
            {
                DateTime timestampEnd = DateTime.UtcNow;
                // Throttles publishing separately from RunFrequencySec: with a 60-second publish
                // interval and 10-second runs, about every sixth pass publishes.
                if (_lastFlexPublishTimestamp.Equals(DateTime.MinValue) || ((timestampEnd - _lastFlexPublishTimestamp).TotalSeconds >= InsightUtility.BackgroundJobRunFreqSecFlexPublish))
                {
                    _lastFlexPublishTimestamp = timestampEnd;

                    InsightResponseData data = new InsightResponseData();
                    // Uses DefaultRequestFlags, so the published content is whatever those flags
                    // select from the snapshot just stored. InsightFlexPublishJob.Init must have
                    // run before this point, since Instance is used directly.
                    Assign(data, InsightUtility.DefaultRequestFlags);
                    data.Write(out JsonObject writer);
                    InsightFlexPublishJob.Instance.EnqueueJson(writer);
                }
            }
        }
    }
}
