/*
 * Keeps a snapshot of disk-space statistics for the local machine's fixed drives and renders it
 * for monitoring pages and metrics. Static Init enumerates the fixed drives once into a list
 * shared by every instance, guarded by _lockObject. Each instance's Update then rebuilds its own
 * device list from that shared list, and can report one used-percentage metric per drive. The
 * device list can be written to and read from binary or JSON, deep-cloned, compared regardless of
 * order, randomized, and rendered as HTML. Init must run before Update, because Update enumerates
 * the shared list without a null check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using static MivoRia.Common.Core.Configuration.ConfigParameter;

namespace MivoRia.Common.Server.Monitor
{
    /// <summary>
    /// This is a container class for 'MonitorDriveDeviceData' objects, which store the real-time storage device statistics of the local machine.
    ///
    /// NOTE: This should be serialized/deserialized via 'MivoRia.Common.Core.IO.FileVersionedData' methods, since it has versioning.
    /// </summary>
    public class MonitorDriveData : BaseVersionedData, ICloneable, IEquatable<MonitorDriveData>, IJsonReaderWriter, IRandomize // Don't implement IComparable<MonitorDriveData> since we won't ever use it in sorted collections.
    {
        /// <summary>
        /// Passed as the description of every per-drive metric that Update adds.
        /// </summary>
        public const string
            TimeIntervalMonitorDescription = @"This measures the ""%-Disk used"" of the specified storage drive.<br/>The success count represents the #-of-measurements taken, whereby there should be one every ~5 minutes (failures aren't applicable).";

        #region Randomize Stuff

        /// <summary>
        /// Used by Randomize, one to choose how many random device entries to create and one to
        /// choose the version byte.
        /// </summary>
        private static readonly RandomizeParameter
            RandomizeDeviceCount = new RandomizeParameter(RandomizeDeviceCountKey, 1, 5),
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);

        public const string
            ClassName = "MonitorNetworkData",
            RandomizeDeviceCountKey = "MonitorNetworkData.DeviceCount",
            RandomizeVersionKey = "MonitorNetworkData.Version";

        public const byte CurrentVersionValue = 1;

        #endregion Randomize Stuff

        #region Static Storage

        /// <summary>
        /// Shared by every instance; it is null until Init runs and then holds only drives
        /// reporting DriveType.Fixed.
        /// </summary>
        private static List<DriveInfo> _listFixedDrives;

        /// <summary>
        /// Serializes Init, CountFixedDrives and the enumeration in Update over the shared drive
        /// list.
        /// </summary>
        private static object _lockObject = new object();

        #endregion Static Storage

        public static int CountFixedDrives
        {
            get
            {
                lock (_lockObject)
                {
                    // Returns 0 before Init has created the list.
                    return _listFixedDrives?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// NOTE: For the list to be populated, 'Init' must have been called first.
        /// </summary>
        public static IList<DriveInfo> ListFixedDrives
        {
            get
            {
                // Returns the shared list itself, without the lock, so it is null before Init.
                return _listFixedDrives;
            }
        }

        #region Instance Storage

        /// <summary>
        /// This instance's snapshot: Update clears and refills it, binary Read and Randomize may
        /// replace it, and JSON Read clears and refills it.
        /// </summary>
        private List<MonitorDriveDeviceData> _listDeviceData;

        #endregion Instance Storage

        public int CountDeviceData
        {
            get
            {
                return _listDeviceData?.Count ?? 0;
            }
        }

        public IList<MonitorDriveDeviceData> ListDeviceData
        {
            get
            {
                return _listDeviceData;
            }
        }

        /// <summary>
        /// Get the current version used by this container class.<br />
        /// Each time that this container format is changed, increment this value - and be sure to test reading/writing with 'Read'/'Write' methods properly!
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public MonitorDriveData()
        {
            // Uses at least 1 for the capacity, so a machine with no fixed drives, or a call
            // before Init, still gets a valid list.
            _listDeviceData = new List<MonitorDriveDeviceData>(Math.Max(1, CountFixedDrives));
        }

        /// <summary>
        /// Copy constructor using an existing object, which will deeply copy all internal arrays/list/data.
        /// </summary>
        public MonitorDriveData(MonitorDriveData copyFrom)
            : base(copyFrom)
        {
            // Makes a deep copy: each device is cloned, so later edits to either object never
            // touch the other's entries.
            _listDeviceData = new List<MonitorDriveDeviceData>(1 + copyFrom._listDeviceData.Count);

            foreach (var deviceData in copyFrom._listDeviceData)
            {
                _listDeviceData.Add((MonitorDriveDeviceData)deviceData.Clone());
            }
        }

        /// <summary>
        /// Call this method once, before using any object functionality, to gather the initial drive data.
        /// </summary>
        public static void Init()
        {
            lock (_lockObject)
            {
                // Create the list on the first call only; later calls reuse the same list object.
                if (_listFixedDrives == null)
                    _listFixedDrives = new List<DriveInfo>();

                // Enumerates only while the list is empty, so repeated calls are harmless, and a
                // call that found nothing or failed is retried on the next call.
                if (_listFixedDrives.Count == 0)
                {
                    try
                    {
                        // An exception from GetDrives or from reading a drive's type is logged,
                        // and any drives already added stay in the list.
                        var drives = DriveInfo.GetDrives();
                        foreach (var drive in drives)
                        {
                            // Removable, network, optical and other non-fixed drives are excluded
                            // here, so no other method ever sees them.
                            if (drive.DriveType == DriveType.Fixed)
                                _listFixedDrives.Add(drive);
                        }
                    }
                    catch (Exception exc)
                    {
                        LoggerSingleton.ILog?.Exception(exc);
                    }
                }
            }
        }

        /// <summary>
        /// Create a generic static HTML <i>table</i> of the fixed drive data.
        /// </summary>
        public static string GetStaticMonitorContent(MonitorFormat format)
        {
            var ret = new HtmlWriter();

            ret.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, "status:drive (static)"));

            ret.Table()
               .Tr()
               .Th("Drive")
               .Th("Capacity")
               .Th("Type")
               .TrEnd();

            // Before Init the list is null, and the table then contains only its header row.
            if (_listFixedDrives != null)
            {
                foreach (var drive in _listFixedDrives)
                {
                    WriteDriveHtml(ret, drive);
                }
            }

            ret.TableEnd();

            return ret.ToString();
        }

        public static void WriteDriveHtml(HtmlWriter ret, DriveInfo drive)
        {
            // These defaults are what the row shows when the drive is not ready.
            var totalSize = "NA";
            var driveType = DriveType.Unknown;
            try
            {
                // The row is opened inside the try block and closed in finally, so a drive whose
                // properties throw still produces a complete three-cell row.
                ret.Tr()
                   .Td(MonitorDriveDeviceData.GetDriveNameToDisplay(drive.Name));

                if (drive.IsReady)
                {
                    // Formats with group separators in the invariant culture, for example
                    // 500107862016 becomes "500,107,862,016".
                    totalSize = drive.TotalSize.ToString("n0", CultureInfo.InvariantCulture);
                    driveType = drive.DriveType;
                }
            }
            catch (Exception exc)
            {
                // The exception's type and message replace the size cell, and the type cell keeps
                // DriveType.Unknown.
                totalSize = $"{exc.GetType().Name} - {exc.Message}";
            }
            finally
            {
                ret.Td(totalSize)
                   .Td(driveType)
                   .TrEnd();
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new MonitorDriveData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Binary layout: the base class's versioned fields come first, followed by the device
            // collection.
            BinaryFileUtility.WriteCollection1(writer, _listDeviceData);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Passed by ref because the helper may assign a new list.
            BinaryFileUtility.ReadList1(reader, ref _listDeviceData);
        }

        public void Write(out JsonObject writer)
        {
            var listArray = new List<JsonObject>();
            // The container's JSON form is a bare array of device arrays with no version element
            // of its own, since each device array carries its own version.
            writer = new JsonObject(listArray);

            JsonObject objectWriter;
            foreach (var deviceData in _listDeviceData)
            {
                deviceData.Write(out objectWriter);
                listArray.Add(objectWriter);
            }
        }

        public void Read(JsonObject reader)
        {
            reader.ValidateArray();
            var listArray = reader.ArrayObject;

            // Existing entries are dropped first, so an empty JSON array leaves the list empty, or
            // null if it was null.
            _listDeviceData?.Clear();

            var i = listArray.Count;
            if (0 < i)
            {
                if (_listDeviceData == null)
                    _listDeviceData = new List<MonitorDriveDeviceData>();

                MonitorDriveDeviceData objectReader;
                for (var c = 0; c < i; c++)
                {
                    objectReader = new MonitorDriveDeviceData();
                    objectReader.Read(listArray[c]);

                    _listDeviceData.Add(objectReader);
                }
            }
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var ret = new HtmlWriter(64);
            ret.Th("Disk Space Available");
            return ret.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            // Wraps the output in a table cell, so it fits the single column that GetMonitorHeader
            // declares.
            return GetMonitorContent(format, applyTableCell: true);
        }

        public bool Equals(MonitorDriveData other)
        {
            // Compares counts first, so lists of different sizes return false without any sorting.
            var ret = base.Equals(other)
                      && CountDeviceData.Equals(other.CountDeviceData);

            if (ret && (0 < CountDeviceData))
            {
                // Sorts both lists in place by case-insensitive name through CompareTo, so
                // equality ignores order; both objects keep the new order afterwards.
                _listDeviceData.Sort();
                other._listDeviceData.Sort();

                for (int count = CountDeviceData, c = 0; c < count; c++)
                {
                    // Compares element by element after sorting and stops at the first mismatch.
                    ret = _listDeviceData[c].Equals(other._listDeviceData[c]);
                    if (!ret) break;
                }
            }

            return ret;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Replaces the device list with a randomly sized list of randomized devices.
            RandomizeUtility.RandomizeList(ref _listDeviceData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeDeviceCount));
        }

        public string GetMonitorContent(MonitorFormat format, bool applyTableCell)
        {
            switch (format)
            {
                case MonitorFormat.Html:
                    var html = new HtmlWriter(256);
                    var subMonitorCount = 0;

                    if (applyTableCell)
                        html.Td();

                    foreach (var deviceData in _listDeviceData)
                    {
                        // Adds a line break before each device except the first.
                        if (0 < subMonitorCount++)
                            html.Br();

                        // For example, name "C:\", free 1234567890 and used 42.456 produce "(C)
                        // 1,234,567,890 (42.46%)".
                        html.Nobr(string.Format(CultureInfo.InvariantCulture, "({0}) {1:n0} ({2:f2}%)", deviceData.NameToDisplay, deviceData.TotalFreeSpace, deviceData.UsedPercentage));
                    }

                    if (applyTableCell)
                        html.TdEnd();

                    return html.ToString();

                default:
                    // Only HTML is rendered; every other format yields an empty string.
                    return string.Empty;
            }
        }

        public long GetTotalDiskSpace(bool freeSpace)
        {
            long ret = 0;
            foreach (var data in _listDeviceData)
            {
                // Drives that were not ready when sampled keep sizes of 0, so they add nothing to
                // either total.
                ret += freeSpace ? data.TotalFreeSpace : data.TotalUsedSpace;
            }

            return ret;
        }

        /// <summary>
        /// Call this method to update the current drive statistics (all data is cleared first).
        /// </summary>
        public void Update(TimeIntervalMetricJob metricJob = null, DateTime? utcNow = null)
        {
            // Cleared before the lock is taken; the shared list must already exist, or the foreach
            // below throws.
            _listDeviceData.Clear();

            lock (_lockObject)
            {
                foreach (var drive in _listFixedDrives)
                {
                    try
                    {
                        // The device constructor reads the drive's readiness and sizes, which can
                        // throw; such drives are left out of the snapshot.
                        var deviceData = new MonitorDriveDeviceData(drive);
                        _listDeviceData.Add(deviceData);
                    }
                    catch (Exception) { } // Don't log this, since we don't support all drive types.
                }
            }

            // 1) Metric 'status:drive'.
            if (metricJob != null)
            {
                // A caller can pass utcNow to give all metrics of one update the same fixed
                // timestamp.
                var timeUtc = utcNow ?? DateTime.UtcNow;
                // One metric is added per drive, named from NameToDisplay ("C:\" gives
                // "monitor-drive-C-used-%"); the value is Math.Round of the used percentage, which
                // rounds halves to even, so 42.5 becomes 42.
                foreach (var deviceData in _listDeviceData)
                    metricJob.AddMetric($"monitor-drive-{deviceData.NameToDisplay}-used-%", timeUtc, 0L, boolSuccess: true, (long)Math.Round(deviceData.UsedPercentage), consoleOutput: false, description: TimeIntervalMonitorDescription);
            }
        }
    }
}
