/*
 * Keeps one process-wide list of fixed drives, filled by Init under a static lock, and per
 * instance a list of per-drive size snapshots. Update rebuilds that snapshot list from the shared
 * drive list. GetTotalDiskSpace sums free or used bytes over the snapshots, and Clone deep-copies
 * them. Init has to run before Update, since Update enumerates the static list without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Api.Insight.Core;

namespace MivoRia.Api.Insight.Server
{
    using ICloneable = System.ICloneable;


    public class MonitorDriveData : ICloneable
    {
        /// <summary>
        /// Fixed drives shared by all instances; it stays null until Init runs.
        /// </summary>
        private static List<DriveInfo> _listFixedDrives;

        /// <summary>
        /// Guards the creation and filling of the shared drive list and its enumeration in Update.
        /// </summary>
        private static object _lockObject = new object();


        private List<MonitorDriveDeviceData> _listDeviceData;


        public static int CountFixedDrives
        {
            get
            {
                lock (_lockObject)
                {
                    return _listFixedDrives == null ? 0 : _listFixedDrives.Count;
                }
            }
        }

        public static IList<DriveInfo> ListFixedDrives
        {
            get { return _listFixedDrives; }
        }


        public int CountDeviceData
        {
            get { return _listDeviceData == null ? 0 : _listDeviceData.Count; }
        }

        public IList<MonitorDriveDeviceData> ListDeviceData
        {
            get { return _listDeviceData; }
        }


        public MonitorDriveData()
        {
            // Capacity is at least 1, so with no drives found the list still starts with room for
            // one entry.
            _listDeviceData = new List<MonitorDriveDeviceData>(Math.Max(1, CountFixedDrives));
        }

        public MonitorDriveData(MonitorDriveData copyFrom)
        {
            // Each entry is cloned, so the copy and the source never share snapshot objects.
            _listDeviceData = new List<MonitorDriveDeviceData>(1 + copyFrom._listDeviceData.Count);
            foreach (var data in copyFrom._listDeviceData)
            {
                _listDeviceData.Add((MonitorDriveDeviceData)data.Clone());
            }
        }


        public static void Init()
        {
            lock (_lockObject)
            {
                if (_listFixedDrives == null)
                {
                    _listFixedDrives = new List<DriveInfo>();
                }

                // The count check stops repeated Init calls from adding drives twice. If the
                // earlier enumeration found nothing or failed, the next call tries again.
                if (_listFixedDrives.Count == 0)
                {
                    var logger = LoggerSingleton.Log;
                    try
                    {
                        var drives = DriveInfo.GetDrives();
                        foreach (var drive in drives)
                        {
                            if (drive.DriveType == DriveType.Fixed)
                            {
                                _listFixedDrives.Add(drive);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any drives added before the exception stay in the list, and the
                        // exception is logged only when a logger exists.
                        if (logger != null)
                            logger.Exception(exc);
                    }
                }
            }
        }


        public object Clone()
        {
            return new MonitorDriveData(this);
        }

        public long GetTotalDiskSpace(bool freeSpace)
        {
            var sizeBytes = 0L;
            foreach (var deviceData in _listDeviceData)
            {
                // For example, drives with 10 GB and 20 GB free give 30 GB when freeSpace is true.
                sizeBytes += freeSpace ? deviceData.TotalFreeSpace : deviceData.TotalUsedSpace;
            }

            return sizeBytes;
        }


        public void Update()
        {
            // The clear happens outside the lock because this list belongs to the instance alone.
            _listDeviceData.Clear();

            lock (_lockObject)
            {
                MonitorDriveDeviceData deviceData;
                foreach (var drive in _listFixedDrives)
                {
                    try
                    {
                        // A drive whose snapshot throws is skipped, so one failing drive does not
                        // drop the rest. A drive that is not ready is still added, with whatever
                        // sizes the new snapshot holds.
                        deviceData = new MonitorDriveDeviceData(drive);
                        _listDeviceData.Add(deviceData);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
