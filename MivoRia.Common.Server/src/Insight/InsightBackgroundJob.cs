/*
 * Periodically samples machine, process and drive monitors, turns each sample into response
 * snapshots, and swaps those snapshots in under a lock so that Assign can copy them out to
 * requests on other threads. Each DoWork run first retries any one-time monitor initialisation
 * that has not yet succeeded, then updates process data before machine data, builds the snapshots
 * and, if enabled, hands a throttled copy to InsightFlexPublishJob. Machine data is only refreshed
 * in a run where process data was refreshed, because the machine update reads the process monitor.
 * Init must be called exactly once to create the singleton; a second call throws.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Monitor;
using System;

namespace MivoRia.Common.Server.Insight
{
	public class InsightBackgroundJob : Job
	{
		/// <summary>
		/// Set only by Init, so Instance returns null until Init has run.
		/// </summary>
		private static InsightBackgroundJob _instance;

		private static object _lockObject = new object();

		private MonitorMachineData _monitorMachineData = new MonitorMachineData();
		private MonitorProcessData _monitorProcessData = new MonitorProcessData();
		private MonitorDriveData _monitorDriveData = new MonitorDriveData();

		/// <summary>
		/// The "Initialized" flags latch to true once a monitor's static Init succeeds and are
		/// never reset, while the "Updated" flags are cleared at the start of each update method,
		/// so they describe only the current run.
		/// </summary>
		private bool _hasDriveDataBeenInitialized;
		private bool _hasDriveDataBeenUpdated;
		private bool _hasMachineDataBeenInitialized;
		private bool _hasMachineDataBeenUpdated;
		private bool _hasProcessDataBeenInitialized;
		private bool _hasProcessDataUserNameBeenDetected;
		private bool _hasProcessDataBeenUpdated;

		/// <summary>
		/// Holds DateTime.MinValue until the first publish, which PublishData treats as "publish
		/// now".
		/// </summary>
		private DateTime _lastFlexPublishTimestamp;

		/// <summary>
		/// Guards the five _current* fields, which UpdateCurrentData writes on the job thread and
		/// Assign reads from request threads.
		/// </summary>
		private object _lockCurrentData = new object();

		private InsightResponseDriveData _currentDriveData;
		private InsightResponseMachineData _currentMachineData;
		private InsightResponseProcessData _currentProcessData;

		/// <summary>
		/// Built once when process or machine initialisation succeeds; the matching _current* field
		/// receives a fresh copy of it on every run.
		/// </summary>
		private InsightResponseMachineDataStatic _machineDataStatic;
		private InsightResponseMachineDataStatic _currentMachineDataStatic;

		private InsightResponseProcessDataStatic _processDataStatic;
		private InsightResponseProcessDataStatic _currentProcessDataStatic;

		public static InsightBackgroundJob Instance { get => _instance; }

		private InsightBackgroundJob()
		{
			RunFrequencySec = InsightUtility.BackgroundJobRunFreqSec;
		}

		/// <summary>
		/// The lock makes the null check and the creation one step, so two concurrent callers
		/// cannot both create an instance; the losing caller gets InvalidOperationException.
		/// </summary>
		internal static InsightBackgroundJob Init()
		{
			lock (_lockObject)
			{
				if (null == _instance)
					_instance = new InsightBackgroundJob();
				else
					throw new InvalidOperationException($"The '{nameof(InsightBackgroundJob)}' has already been instantiated.");
			}
			return _instance;
		}

		/// <summary>
		/// Always returns true. While BackgroundJobActive is false nothing is sampled, and the
		/// _current* snapshots keep whatever the last active run left in them.
		/// </summary>
		public override bool DoWork()
		{
			if(InsightUtility.BackgroundJobActive)
			{
				// Static steps run first so that a monitor initialised in this run is also updated
				// in this run, and UpdateProcessData must precede UpdateMachineData, which needs
				// this run's process update.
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

		internal void Assign(InsightResponseData data, InsightRequestFlags requestFlags)
		{
			lock (_lockCurrentData)
			{
				// Each test is a nonzero bitwise AND, so any one flag in a mask is enough; for
				// example, requesting only RequestMachineMemory still copies machine data. A
				// snapshot that is null is skipped and leaves the matching property of data
				// untouched. Dynamic data gets a newly constructed object per request, while the
				// static snapshots are handed over as the same reference.
				if ((null != _currentMachineData) && (0 < (requestFlags & (InsightRequestFlags.RequestMachineCpu | InsightRequestFlags.RequestMachineMemory))))
				{
					data.MachineData = new InsightResponseMachineData(_currentMachineData);
				}
				if ((null != _currentMachineDataStatic) && (0 < (requestFlags & InsightRequestFlags.AllMachineStatic)))
				{
					data.MachineDataStatic = _currentMachineDataStatic;
				}
				if ((null != _currentProcessData) && (0 < (requestFlags & (InsightRequestFlags.RequestProcessCpu | InsightRequestFlags.RequestProcessMemory))))
				{
					data.ProcessData = new InsightResponseProcessData(_currentProcessData);
				}
				if ((null != _currentProcessDataStatic) && (0 < (requestFlags & InsightRequestFlags.AllProcessStatic)))
				{
					data.ProcessDataStatic = _currentProcessDataStatic;
				}
				if ((null != _currentDriveData) && (0 < (requestFlags & InsightRequestFlags.RequestDriveData)))
				{
					data.DriveData = new InsightResponseDriveData(_currentDriveData);
				}
			}
		}

		/// <summary>
		/// Exceptions are swallowed and the flag stays false, so initialisation is attempted again
		/// on the next run.
		/// </summary>
		private void UpdateMachineDataStatic()
		{
			if(!_hasMachineDataBeenInitialized)
			{
				try
				{
					MonitorMachineData.Init(false);
					_machineDataStatic = new InsightResponseMachineDataStatic(true);
					_hasMachineDataBeenInitialized = true;
				}
				catch (Exception)
				{
				}
			}
		}

		private void UpdateMachineData()
		{
			// Cleared first so that an early return or an exception leaves this run marked as not
			// updated.
			_hasMachineDataBeenUpdated = false;
			if ((!_hasMachineDataBeenInitialized) || (!_hasProcessDataBeenUpdated))
				return;
			try
			{
				_monitorMachineData.Update(_monitorProcessData, null, null);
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
					_processDataStatic = new InsightResponseProcessDataStatic(true);
					_hasProcessDataBeenInitialized = true;
				}
				catch (Exception)
				{
				}
				// Stops here when initialisation failed, because _processDataStatic is still unset
				// and the user-name check below reads it.
				if (!_hasProcessDataBeenInitialized)
					return;
			}
			if(!_hasProcessDataUserNameBeenDetected)
			{
				// Once the static snapshot holds a non-empty user name this check stops. While it
				// is empty, the monitor's name is copied in, and the next run then sees it and
				// sets the flag.
				_hasProcessDataUserNameBeenDetected = !string.IsNullOrEmpty(_processDataStatic.UserName);
				if (!_hasProcessDataUserNameBeenDetected)
					_processDataStatic.UserName = MonitorProcessData.UserName;
			}
		}

		private void UpdateProcessData()
		{
			_hasProcessDataBeenUpdated = false;
			if (!_hasProcessDataBeenInitialized)
				return;
			try
			{
				_monitorProcessData.Update(null);
				_hasProcessDataBeenUpdated = true;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Drive data has no static snapshot; only the flag records that initialisation succeeded.
		/// </summary>
		private void UpdateDriveDataStatic()
		{
			if(!_hasDriveDataBeenInitialized)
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
				return;
			try
			{
				_monitorDriveData.Update(null, null);
				_hasDriveDataBeenUpdated = true;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Snapshots are built outside the lock so the lock is held only for the reference swap.
		/// Any source that was not initialised or updated in this run yields null, so Assign omits
		/// it instead of serving stale data. Drive data listing zero drives is also replaced by
		/// null.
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
					machineData = new InsightResponseMachineData(_monitorMachineData);
			}
			if (_hasProcessDataBeenInitialized)
			{
				processDataStatic = new InsightResponseProcessDataStatic(_processDataStatic, true);
				if (_hasProcessDataBeenUpdated)
					processData = new InsightResponseProcessData(_monitorProcessData);
			}
			if (_hasDriveDataBeenUpdated)
			{
				driveData = new InsightResponseDriveData(_monitorDriveData);
				if(0 == driveData.CountDictionaryDiskDrives)
					driveData = null;
			}
			lock(_lockCurrentData)
			{
				_currentDriveData = driveData;
				_currentMachineData = machineData;
				_currentMachineDataStatic = machineDataStatic;
				_currentProcessData = processData;
				_currentProcessDataStatic = processDataStatic;
			}
		}

		/// <summary>
		/// Throttled by the time since the last publish rather than by a fixed schedule. For
		/// example, with a 10 s job frequency and a 60 s publish interval, the first active run
		/// publishes, and the next publish happens on the first run at least 60 s after that.
		/// </summary>
		private void PublishData()
		{
			if(InsightUtility.FlexPublishJobActive)
			{
				var timestampNow = DateTime.UtcNow;
				if (_lastFlexPublishTimestamp.Equals(DateTime.MinValue) || ((timestampNow - _lastFlexPublishTimestamp).TotalSeconds >= InsightUtility.BackgroundJobRunFreqSecFlexPublish))
				{
					_lastFlexPublishTimestamp = timestampNow;
					var insightResponseData = new InsightResponseData();
					// Reuses Assign with DefaultRequestFlags, so the published content matches a
					// request made with those flags. InsightFlexPublishJob.Init must have run
					// before FlexPublishJobActive is set, because Instance is dereferenced here.
					Assign(insightResponseData, InsightUtility.DefaultRequestFlags);
					insightResponseData.Write(out var jsonObject);
					InsightFlexPublishJob.Instance.EnqueueJson(jsonObject);
				}
			}
		}
	}
}
