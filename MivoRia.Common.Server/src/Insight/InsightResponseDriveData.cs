namespace MivoRia.Common.Server.Insight
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Core;
    using Core.IO;
    using Core.Randomize;
    using Monitor;

    #endregion

    /// <summary>
    /// represents the data for the drive
    /// </summary>
    public class InsightResponseDriveData : ICloneable, IEquatable<InsightResponseDriveData>, IJsonReaderWriter, IRandomize
    {
        #region Public/Internal Fields/Properties/Indexers/Events/Delegates

        /// <summary>
        /// main class name that the derived classes are associated with.
        /// </summary>
        public const string ClassName = "InsightResponseDriveData";

        /// <summary>
        /// the current version supported.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// represents the "version" Randomize parameter key.
        /// </summary>
        public const string RandomizeVersionKey = "InsightResponseDriveData.Version";

        /// <summary>
        /// represents the "diskCount" Randomize parameter key.
        /// </summary>
        public const string RandomizeDiskCountKey = "InsightResponseDriveData.DiskCount";

        /// <summary>
        /// the maximum drives supported.
        /// </summary>
        internal const byte MaxDriveDevices = 20;

        /// <summary>
        /// gets the count of the disk drives.
        /// </summary>
        public byte CountDictionaryDiskDrives { get { return null != _dictionaryDiskDrives ? (byte) _dictionaryDiskDrives.Count : (byte) 0; } }

        /// <summary>
        /// gets the names of the <see cref="InsightResponseDriveDeviceData"/> disk drives.
        /// </summary>
        public string[] DiskDriveNames
        {
            get
            {
                String[] names = null;
                if (null != _dictionaryDiskDrives)
                    names = System.Linq.Enumerable.ToArray(_dictionaryDiskDrives.Keys);
                return names;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// initializes a new instance of the <see cref="InsightResponseDriveData"/> class.
        /// </summary>
        public InsightResponseDriveData() { }

        /// <summary>
        /// initializes a new instance of the <see cref="InsightResponseDriveData"/> class.
        /// </summary>
        /// <param name="monitorDriveData">monitor drive data</param>
        public InsightResponseDriveData( MonitorDriveData monitorDriveData )
        {
            var listData = monitorDriveData.ListDeviceData;
            // At most MaxDriveDevices (20) drives are taken from the monitor list; the rest are
            // dropped.
            var count = Math.Min(listData.Count, MaxDriveDevices);

            InsightResponseDriveDeviceData driveData;
            MonitorDriveDeviceData monitorDriveDeviceData;
            for (var i = 0; i < count; ++i) {
                monitorDriveDeviceData = listData[i];
                
                driveData = new InsightResponseDriveDeviceData()
                            {
                                Name = monitorDriveDeviceData.Name,
                                DiskUsagePercentage = (byte) Math.Round(monitorDriveDeviceData.UsedPercentage)
                            };

                AddDevice(driveData);
            }
        }

        /// <summary>
        /// initializes a new instance of the <see cref="InsightResponseDriveData"/> class.
        /// </summary>
        /// <param name="copyFrom">copy from</param>
        public InsightResponseDriveData( InsightResponseDriveData copyFrom )
        {
            if (0 < copyFrom.CountDictionaryDiskDrives) {
                // Capacity is one above the count, e.g. 3 drives get a dictionary sized 4.
                _dictionaryDiskDrives = new Dictionary<string, InsightResponseDriveDeviceData>(1 + copyFrom.CountDictionaryDiskDrives);
                foreach (var kvp in copyFrom._dictionaryDiskDrives)
                    _dictionaryDiskDrives.Add(kvp.Key, new InsightResponseDriveDeviceData(kvp.Value));
            }            
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// gets the version parameter randomizer(s) associated with the specific version.
        /// </summary>
        /// <param name="version">version to get parameters for</param>
        /// <param name="parameters">existing parameters to merge with. if null, a parameter dictionary will be created.</param>
        /// <returns>the version parameter randomizer(s) associated with the specific version</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version,
                                                                                    IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #region ICloneable Methods

        /// <summary>
        /// returns a copy of this object.
        /// </summary>
        /// <returns>a copy of this object as object</returns>
        public object Clone()
        {
            return new InsightResponseDriveData(this);
        }

        #endregion

        #region IJson Methods

        /// <summary>
        /// returns the json string representation of the object.
        /// </summary>
        /// <returns>the json string representation of the object</returns>
        public override string ToString()
        {
            Write(out var writer);
            return writer.ToString();
        }

        /// <summary>
        /// writes the json value for the object.
        /// </summary>
        /// <param name="writer">writes the json value for the object</param>
        public void Write( out JsonObject writer )
        {
            // An empty or missing drive dictionary writes JSON null, which the parent then leaves
            // out of its output.
            if (0 < CountDictionaryDiskDrives) {
                var elementValues = new Dictionary<string, JsonObject>();
                Write(elementValues);
                writer = new JsonObject(elementValues);
            }
            else {
                // Null is returned so the parent skips the "d" key instead of writing an empty
                // object.
                writer = JsonObject.Null;
            }
        }

        /// <summary>
        /// reads the json data.
        /// </summary>
        /// <param name="reader">data to read</param>
        public void Read( JsonObject reader )
        {
            Clear();

            var mainObject = reader.DictionaryObject;
            if (null != mainObject  &&
                0 < mainObject.Count) {
                _dictionaryDiskDrives = new Dictionary<string, InsightResponseDriveDeviceData>(1 + mainObject.Count);
                InsightResponseDriveDeviceData data;
                foreach (var kvp in mainObject) {
                    data = new InsightResponseDriveDeviceData();
                    data.ReadKeyValues(kvp.Key, kvp.Value);
                    // Entries are keyed by the name read from the entry, so two JSON entries that
                    // yield the same name collapse into one, the later one winning.
                    _dictionaryDiskDrives[data.Name] = data;
                }
            }
        }

        #endregion

        #region IEquatable Methods

        /// <summary>
        /// gets a value indicating whether this instance is equal to a specific object.
        /// </summary>
        /// <param name="other">object to compare against</param>
        /// <returns>true if the corresponding <paramref name="other"/> instance is equal to this object, else false</returns>
        public bool Equals( InsightResponseDriveData other )
        {
            // check counts
            var returned = CountDictionaryDiskDrives.Equals(other.CountDictionaryDiskDrives);

            var count = CountDictionaryDiskDrives;
            // With equal counts and every key found, the key sets match, so there is no need to
            // walk the other dictionary as well.
            if (returned && 0 < count)
            {
                // compare to

                String name;
                InsightResponseDriveDeviceData otherData;
                foreach (var kvp in _dictionaryDiskDrives)
                {
                    name = kvp.Key;
                    returned = other._dictionaryDiskDrives.TryGetValue(name, out otherData) && otherData.Equals(kvp.Value);
                    if (!returned)
                        break;
                }
            }

            return returned;
        }

        #endregion

        #region IRandomize Methods

        /// <summary>
        /// randomize the parameters.
        /// </summary>
        /// <param name="parameters">parameters to use when randomizing</param>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            var version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Drive count defaults to 1 to 5 devices unless the parameters override it.
            RandomizeUtility.RandomizeDictionary(ref _dictionaryDiskDrives, RandomizeUtility.RandomByte(parameters, RandomizeDiskCount));
        }

        #endregion

        /// <summary>
        /// gets the drive device data.
        /// </summary>
        /// <param name="driveName">drive name of drive device data to get</param>
        /// <returns>the <see cref="InsightResponseDriveDeviceData"/> else null if not exist</returns>
        public InsightResponseDriveDeviceData GetDriveDevice( string driveName )
        {
            InsightResponseDriveDeviceData data = null;
            if (null != _dictionaryDiskDrives
                && !string.IsNullOrEmpty(driveName)) {
                // Like the device Name property, which gives the stored keys, the name is cut at
                // its first colon and upper-cased before lookup, so "c:\" finds "C".
                int index = driveName.IndexOf(':');
                var lookupName = (0 < index) ? driveName.Substring(0, index) : driveName;
                _dictionaryDiskDrives.TryGetValue(lookupName.ToUpperInvariant(), out data);
            }
            return data;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The dictionary is emptied, not dropped, so CountDictionaryDiskDrives reads 0 afterwards
        /// and Write yields null.
        /// </summary>
        internal void Clear() { _dictionaryDiskDrives?.Clear(); }

        /// <summary>
        /// adds the <paramref name="data"/> to the disk drives.
        /// </summary>
        /// <param name="data">data to add</param>
        internal bool AddDevice( InsightResponseDriveDeviceData data)
        {
            if(null == data)
                throw new ArgumentNullException("data");

            if(null == _dictionaryDiskDrives)
                _dictionaryDiskDrives = new Dictionary<string, InsightResponseDriveDeviceData>();

            // When 20 drives are already held, the new device is refused and false is returned,
            // even if its name would replace an existing entry.
            var returned = _dictionaryDiskDrives.Count < MaxDriveDevices;
            if (returned)
            {
                _dictionaryDiskDrives[data.Name] = data;
            }
            return returned;
        }

        internal void Write( IDictionary<string, JsonObject> dictionary )
        {
            // Throws if the dictionary was never created; callers in this class only reach this
            // when the count is above zero.
            foreach (var kvp in _dictionaryDiskDrives) {
                kvp.Value.Write( dictionary );
            }
        }

        #endregion

        // randomizer parameters
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (byte) CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeDiskCount = new RandomizeParameter(RandomizeDiskCountKey, 1, 5); // 1-5 disks

        private Dictionary<string, InsightResponseDriveDeviceData> _dictionaryDiskDrives;
    }
}
