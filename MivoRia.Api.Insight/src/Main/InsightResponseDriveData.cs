/*
 * Holds per-drive disk usage entries, keyed by each entry's Name, and converts them to and from a
 * JsonObject whose member names are the drive names. Entries come from a server drive monitor
 * (first 20 devices, usage rounded to a whole percent), from JSON through Read, from the copy
 * constructor, which copies each entry, or from Randomize. The dictionary is created lazily, so a
 * null dictionary and an empty one both count as zero drives, and Write then produces
 * JsonObject.Null. Each entry writes itself into one shared dictionary, so the per-drive JSON
 * shape is set by InsightResponseDriveDeviceData.Write and ReadKeyValues.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Api.Insight.Core;

using DriveMonitor = MivoRia.Api.Insight.Server.MonitorDriveData;
using DriveDeviceMonitor = MivoRia.Api.Insight.Server.MonitorDriveDeviceData;

#endregion

namespace MivoRia.Api.Insight.Main
{
    // InsightResponseDriveData

    public class InsightResponseDriveData : ICloneable, IEquatable<InsightResponseDriveData>, IJsonReaderWriter, IRandomize
    {
        #region Consts

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "InsightResponseDriveData.Version";
        public const string RandomizeDiskCountKey = "InsightResponseDriveData.DiskCount";

        /// <summary>
        /// Cap on stored drives, applied by AddDevice and by the monitor constructor.
        /// </summary>
        internal const byte MaxDriveDevices = 20;

        #endregion

        #region Members

        /// <summary>
        /// Stays null until the first AddDevice or a non-empty Read; every member treats null the
        /// same as empty.
        /// </summary>
        private Dictionary<string, InsightResponseDriveDeviceData> _dictionaryDiskDrives = null;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Randomize draws a drive count between 1 and 5.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDiskCount = new RandomizeParameter(RandomizeDiskCountKey, 1/*min*/, 5/*max*/);

        #endregion

        #region Properties

        public byte CountDictionaryDiskDrives
        {
            // Gives 0 when the dictionary was never created.
            get => null != _dictionaryDiskDrives ? (byte)_dictionaryDiskDrives.Count : default /*0*/;
        }

        public string[] DiskDriveNames
        {
            get
            {
                string[] result = null;

                if (null != _dictionaryDiskDrives)
                {
                    // Returns a fresh array, so callers cannot change the keys through it; it is
                    // null when the dictionary was never created, but an empty array after Clear,
                    // because Clear keeps the instance.
                    result = _dictionaryDiskDrives.Keys.ToArray();
                }

                return result;
            }
        }

        #endregion

        #region Construction

        public InsightResponseDriveData()
        {
            return;
        }

        public InsightResponseDriveData(DriveMonitor monitorDriveData)
        {
            IList<DriveDeviceMonitor> driveDeviceMonitorList = monitorDriveData.ListDeviceData;
            // Only the first MaxDriveDevices devices are used; for example, with 25 monitored
            // devices, indexes 0 to 19 are taken and the rest are dropped.
            int countDriveDeviceMonitor = Math.Min(driveDeviceMonitorList.Count, MaxDriveDevices);

            for (int counterDriveDevice = 0; counterDriveDevice < countDriveDeviceMonitor; ++counterDriveDevice)
            {
                DriveDeviceMonitor driveDeviceMonitor = driveDeviceMonitorList[counterDriveDevice];

                // The Name setter cuts text after a colon and upper-cases it, so "c:\" becomes
                // "C"; Math.Round rounds halves to even, so 47.5 becomes 48 and 46.5 becomes 46.
                InsightResponseDriveDeviceData driveDeviceData = new InsightResponseDriveDeviceData
                {
                    Name = driveDeviceMonitor.Name,
                    DiskUsagePercentage = (byte)Math.Round(driveDeviceMonitor.UsedPercentage)
                };

                // The result is ignored; two devices whose names normalize to the same key leave
                // only the later one.
                _ = AddDevice(driveDeviceData);
            }

            return;
        }

        public InsightResponseDriveData(InsightResponseDriveData copyFrom)
        {
            // A source with no drives leaves this copy's dictionary null.
            if (0 < copyFrom.CountDictionaryDiskDrives)
            {
                _dictionaryDiskDrives = new Dictionary<string, InsightResponseDriveDeviceData>(1 + copyFrom.CountDictionaryDiskDrives);

                foreach (KeyValuePair<string, InsightResponseDriveDeviceData> keyValuePairDiskDrive in copyFrom._dictionaryDiskDrives)
                {
                    // Each entry is copied, so changing a clone's entries does not touch the
                    // source.
                    InsightResponseDriveDeviceData driveDeviceData = new InsightResponseDriveDeviceData(keyValuePairDiskDrive.Value);
                    _dictionaryDiskDrives.Add(keyValuePairDiskDrive.Key, driveDeviceData);
                }
            }

            return;
        }

        #endregion

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result =
                RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

            return result;
        }

        public object Clone()
        {
            object result = new InsightResponseDriveData(this);
            return result;
        }

        public override string ToString()
        {
            // (Do not call the generic method on the interface)

            Write(out JsonObject jsonObject);
            string result = jsonObject.ToString();

            return result;
        }

        /// <summary>
        /// No drives produces JsonObject.Null rather than an empty object.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // (Do not call the generic method on the interface)

            if (0 < CountDictionaryDiskDrives)
            {
                Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
                Write(dictionary);
                writer = new JsonObject(dictionary);
            }
            else
            {
                writer = JsonObject.Null;
            }

            return;
        }

        /// <summary>
        /// Clear empties the existing dictionary; it is replaced only when the reader holds
        /// members, and otherwise it stays empty. Keys come from the normalized Name, so members
        /// "c" and "C" collapse into one entry and the later one wins.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // (Do not call the generic method on the interface)

            Clear();

            IDictionary<string, JsonObject> readerDictionaryObject = reader.DictionaryObject;
            if (null != readerDictionaryObject && 0 < readerDictionaryObject.Count)
            {
                _dictionaryDiskDrives = new Dictionary<string, InsightResponseDriveDeviceData>(1 + readerDictionaryObject.Count);
                foreach (KeyValuePair<string, JsonObject> keyValuePairReader in readerDictionaryObject)
                {
                    InsightResponseDriveDeviceData driveDeviceData = new InsightResponseDriveDeviceData();
                    driveDeviceData.ReadKeyValues(keyValuePairReader.Key, keyValuePairReader.Value);

                    _dictionaryDiskDrives[driveDeviceData.Name] = driveDeviceData;
                }
            }

            return;
        }

        public bool Equals(InsightResponseDriveData other)
        {
            // Counts are compared first; with equal counts and unique keys, finding every key in
            // the other instance with an equal entry means both hold the same set. Null and empty
            // dictionaries compare equal.
            bool result =
                CountDictionaryDiskDrives.Equals(other.CountDictionaryDiskDrives);

            byte countDictionaryDiskDrives = CountDictionaryDiskDrives;
            if (result && 0 < countDictionaryDiskDrives)
            {
                foreach (KeyValuePair<string, InsightResponseDriveDeviceData> keyValuePairDictionaryDiskDrives in _dictionaryDiskDrives)
                {
                    result = other._dictionaryDiskDrives.TryGetValue(keyValuePairDictionaryDiskDrives.Key, out InsightResponseDriveDeviceData other2) &&
                    other2.Equals(keyValuePairDictionaryDiskDrives.Value);

                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version value is drawn and discarded; only the drive count and the entries shape
            // the result.
            _ = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            int diskDriveCount = RandomizeUtility.RandomByte(parameters, RandomizeDiskCount);
            RandomizeUtility.RandomizeDictionary(ref _dictionaryDiskDrives, diskDriveCount);

            return;
        }

        public InsightResponseDriveDeviceData GetDriveDevice(string driveName)
        {
            InsightResponseDriveDeviceData result = null;

            if (null != _dictionaryDiskDrives && !string.IsNullOrEmpty(driveName))
            {
                // Upper-casing matches the Name setter, so "c" finds "C"; the colon is not cut
                // here, so "c:" looks up "C:" rather than "C".
                _ = _dictionaryDiskDrives.TryGetValue(driveName.ToUpperInvariant(), out result);
            }

            return result;
        }

        #endregion

        #region Methods - Internal

        internal void Clear()
        {
            // Keeps the dictionary instance and only empties it.
            _dictionaryDiskDrives?.Clear();
            return;
        }

        internal bool AddDevice(InsightResponseDriveDeviceData data)
        {
            bool result;

            if (null == data)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (null == _dictionaryDiskDrives)
            {
                _dictionaryDiskDrives = new Dictionary<string, InsightResponseDriveDeviceData>();
            }

            // Returns false once MaxDriveDevices entries exist; at that point even an entry with a
            // name already present is refused rather than replaced.
            result = _dictionaryDiskDrives.Count < MaxDriveDevices;
            if (result)
            {
                _dictionaryDiskDrives[data.Name] = data;
            }

            return result;
        }

        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            // Needs a non-null dictionary; the public Write calls this only after checking that
            // the count is above zero. Each entry adds one member named after its drive.
            foreach (KeyValuePair<string, InsightResponseDriveDeviceData> keyValuePairDiskDrive in _dictionaryDiskDrives)
            {
                keyValuePairDiskDrive.Value.Write(dictionary);
            }

            return;
        }

        #endregion
    }
}
