/*
 * Holds per-drive usage figures, keyed by drive name, for the "d" part of the Insight response
 * header. Entries come from monitor data (first 20 devices, usage rounded to whole percent), from
 * parsed JSON, or from Randomize. Each device writes its own entries into one flat JSON
 * dictionary, and Read turns each entry back into a device. An empty list serialises as JSON null,
 * so the containing response leaves the part out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Api.Insight.Core;
using MivoRia.Api.Insight.Server;

namespace MivoRia.Api.Insight.Main
{
    /// <summary>
    /// The dictionary stays null until the first device is added, so every member must handle both
    /// the null dictionary and the empty dictionary.
    /// </summary>
    public class InsightResponseDriveData: ICloneable, IEquatable <InsightResponseDriveData>, IJsonReaderWriter, IRandomize
    {
        #region Public Fields

        public const byte   CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightResponseDriveData.Version";

        public const string RandomizeDiskCountKey           = "InsightResponseDriveData.DiskCount";

        #endregion

        #region Internal Fields

        /// <summary>
        /// AddDevice stops accepting devices at this size, and the monitor-data constructor copies
        /// at most this many.
        /// </summary>
        internal const byte MaxDriveDevices = 20;

        #endregion

        #region Private Fields

        private Dictionary <string, InsightResponseDriveDeviceData>  _dictionaryDiskDrives;

        #endregion

        #region Public Properties

        /// <summary>
        /// This returns 0 while the dictionary is still null, so the null case needs no separate
        /// check.
        /// </summary>
        public byte         CountDictionaryDiskDrives           { get { return (byte) (_dictionaryDiskDrives != null ? _dictionaryDiskDrives.Count : 0); } }

        /// <summary>
        /// This returns null while the dictionary was never created, and an empty array after
        /// Clear, because Clear keeps the instance.
        /// </summary>
        public string []    DiskDriveNames                      { get { return (_dictionaryDiskDrives != null ? _dictionaryDiskDrives.Keys.ToArray() : null); } }
        #endregion

        #region Constructors

        public InsightResponseDriveData()
        {
        }

        /// <summary>
        /// Devices past the twentieth are ignored. Usage is rounded with Math.Round's default
        /// to-even rule, so 66.5 becomes 66, 67.5 becomes 68, and 67.4 becomes 67.
        /// </summary>
        public InsightResponseDriveData(MonitorDriveData monitorDriveData)
        {
            IList <MonitorDriveDeviceData>  listDeviceData = monitorDriveData.ListDeviceData;

            int count = Math.Min(listDeviceData.Count, MaxDriveDevices);
            for (int i = 0; i < count; ++i)
            {
                MonitorDriveDeviceData      data = listDeviceData [i];

                InsightResponseDriveDeviceData  driveDeviceData = new InsightResponseDriveDeviceData();

                driveDeviceData.Name = data.Name;
                driveDeviceData.DiskUsagePercentage = (byte) Math.Round(data.UsedPercentage);

                this.AddDevice(driveDeviceData);
            }
        }

        /// <summary>
        /// With no devices in the source, the dictionary stays null. Otherwise each device is
        /// deep-copied, and the capacity is one more than the count.
        /// </summary>
        public InsightResponseDriveData(InsightResponseDriveData copyFrom)
        {
            // only if there is data ... 
            if (copyFrom.CountDictionaryDiskDrives > 0)
            {
                _dictionaryDiskDrives = new Dictionary <string, InsightResponseDriveDeviceData> (1 + copyFrom.CountDictionaryDiskDrives);

                foreach (KeyValuePair <string, InsightResponseDriveDeviceData> kvp in copyFrom._dictionaryDiskDrives)
                {
                    _dictionaryDiskDrives.Add(kvp.Key, new InsightResponseDriveDeviceData(kvp.Value));
                }
            }
        }
        #endregion

        #region Public Static Methods

        public static IDictionary <string, RandomizeParameter> GetVersionParameters(byte version, IDictionary <string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region ICloneable Implementation

        public object Clone()
        {
            return new InsightResponseDriveData(this);
        }

        #endregion

        #region Overriden Methods

        public override string ToString()
        {
            JsonObject      jsonObject;
            this.Write(out jsonObject);

            return jsonObject.ToString();
        }

        #endregion

        #region IJsonWriter Implementation

        /// <summary>
        /// JSON null for an empty list lets InsightResponseData skip the "d" key altogether.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            if (this.CountDictionaryDiskDrives > 0)
            {
                Dictionary <string, JsonObject> dictionary = new Dictionary <string, JsonObject>();

                this.Write(dictionary);

                writer = new JsonObject(dictionary);
            }
            else
            {
                writer = JsonObject.Null;
            }
        }
        #endregion

        #region IJsonReader Implementation

        /// <summary>
        /// Each JSON entry becomes one device. ReadKeyValues sets its fields, and the device is
        /// stored under the Name it ends up with, so two entries that give the same name leave only
        /// the later one.
        /// </summary>
        public void Read(JsonObject reader)
        {
            this.Clear();

            IDictionary <string, JsonObject>        jsonDictionary = reader.DictionaryObject;
            if (jsonDictionary == null || jsonDictionary.Count <= 0)
            {
                return ;
            }

            _dictionaryDiskDrives = new Dictionary <string, InsightResponseDriveDeviceData>(1 + jsonDictionary.Count);

            InsightResponseDriveDeviceData  driveDeviceData;
            foreach (KeyValuePair <string, JsonObject> kvp in jsonDictionary)
            {
                driveDeviceData = new InsightResponseDriveDeviceData();
                driveDeviceData.ReadKeyValues(kvp.Key, kvp.Value);

                _dictionaryDiskDrives[driveDeviceData.Name] = driveDeviceData;
            }
        }

        #endregion

        #region IEquatable <InsightResponseDriveData> Implementation

        /// <summary>
        /// Counts are compared first, and then every key is looked up in other with a value
        /// comparison. Two empty instances are equal without either dictionary being touched, even
        /// when one is null.
        /// </summary>
        public bool Equals(InsightResponseDriveData other)
        {
            bool        equals = (CountDictionaryDiskDrives.Equals(other.CountDictionaryDiskDrives));

            byte        count = CountDictionaryDiskDrives;
            if (equals && count > 0)
            {
                InsightResponseDriveDeviceData  driveDeviceData;

                foreach (KeyValuePair <string, InsightResponseDriveDeviceData> kvp in _dictionaryDiskDrives)
                {
                    equals = other._dictionaryDiskDrives.TryGetValue(kvp.Key, out driveDeviceData) && driveDeviceData.Equals(kvp.Value);
                    if (!equals)
                    {
                        break;
                    }
                }
            }

            return equals;
        }

        #endregion

        #region IRandomize Implementation

        private static readonly RandomizeParameter      RandomizeVersion        = new RandomizeParameter(RandomizeVersionKey, (long) CurrentVersionValue);

        /// <summary>
        /// The number of randomized drives is taken from this parameter, declared as 1 to 5.
        /// </summary>
        private static readonly RandomizeParameter      RandomizeDiskCount      = new RandomizeParameter(RandomizeDiskCountKey, 1, 5);

        public void Randomize(IDictionary <string, RandomizeParameter> parameters)
        {
            byte            version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);            // never used for anything, call is just to keep random in sync !

            // The count is drawn after the version, matching the draw order InsightResponseData
            // uses for its own parameters.
            RandomizeUtility.RandomizeDictionary <string, InsightResponseDriveDeviceData>(ref _dictionaryDiskDrives, (int) RandomizeUtility.RandomByte(parameters, RandomizeDiskCount));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The name is uppercased with invariant rules before lookup, so "c:" finds an entry stored
        /// as "C:", but an entry stored in lower case is never found.
        /// </summary>
        public InsightResponseDriveDeviceData GetDriveDevice(string driveName)
        {
            InsightResponseDriveDeviceData  result = null;

            if (_dictionaryDiskDrives != null && !String.IsNullOrEmpty(driveName))
            {
                _dictionaryDiskDrives.TryGetValue(driveName.ToUpperInvariant(), out result);
            }

            return result;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// This empties the existing dictionary rather than setting it to null.
        /// </summary>
        internal void Clear()
        {
            if (_dictionaryDiskDrives != null)
            {
                _dictionaryDiskDrives.Clear();
            }
        }

        /// <summary>
        /// The device is stored under its Name, so a repeated name replaces the earlier entry. Once
        /// 20 devices are held, this returns false and stores nothing, even for a name already
        /// present.
        /// </summary>
        internal bool AddDevice(InsightResponseDriveDeviceData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (_dictionaryDiskDrives == null)
            {
                _dictionaryDiskDrives = new Dictionary <string, InsightResponseDriveDeviceData>();
            }

            bool            added = (_dictionaryDiskDrives.Count < MaxDriveDevices);
            if (added)
            {
                _dictionaryDiskDrives [data.Name] = data;
            }

            return added;
        }

        /// <summary>
        /// Each device adds its own entries to the shared dictionary. The public Write calls this
        /// only when there is at least one device, so the dictionary is never null here.
        /// </summary>
        internal void Write(IDictionary <string, JsonObject> dictionary)
        {
            foreach (KeyValuePair <string, InsightResponseDriveDeviceData> kvp in _dictionaryDiskDrives)
            {
                kvp.Value.Write(dictionary);
            }
        }
        #endregion
    }
}
