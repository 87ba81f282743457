using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Division-specific instance of GlobalVariableData for Easy Customization
    /// </summary>
    [Serializable]
    public class DivisionGlobalVariableData : BaseVersionedData,
        ICloneable, IComparable<DivisionGlobalVariableData>, IDataContractBackingType, IEquatable<DivisionGlobalVariableData>,
        IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize
    {
        /// <summary>
        /// Current version
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Consistent value used for various attributes
        /// </summary>
        public const string ClassName = "DivisionGlobalVariableData";
        /// <summary>
        /// Randomize key for the version value
        /// </summary>
        public const string RandomizeVersionKey = "DivisionGlobalVariableData.Version";
        /// <summary>
        /// Randomize key for the change UTC date/time
        /// </summary>
        public const string RandomizeChangeDateUtcKey = "DivisionGlobalVariableData.ChangeDateUtc";
        /// <summary>
        /// Randomize key for _countData
        /// </summary>
        public const string RandomizeCountDataKey = "DivisionGlobalVariableData.CountData";
        /// <summary>
        /// Randomize key for _divisionId
        /// </summary>
        public const string RandomizeDivisionIdKey = "DivisionGlobalVariableData.DivisionId";

        /// <summary>
        /// A version 1 JSON array holds version, division ID and the data dictionary; version 2
        /// adds the change date as a fourth element.
        /// </summary>
        private const int JsonSizeV1 = 3;
        private const int JsonSizeV2 = 4;
        /// <summary>
        /// Starting capacity for new instances, so the first additions do not make the dictionary
        /// resize.
        /// </summary>
        private const int DefaultDictionarySize = 101;

        private DateTime _changeDateUtc;
        private Dictionary<string, GlobalVariableData> _dictionaryData;
        private int _divisionId;

        /// <summary>
        /// When set on either side of a comparison, Equals skips the base class comparison and
        /// checks only this class's fields.
        /// </summary>
        private bool _wasSerializedViaDataContract;
        /// <summary>
        /// Whether this instance was originally populated via a datacontract read.
        /// </summary>
        public bool WasReadViaDataContract
        {
            get { return _wasSerializedViaDataContract; }
            set { _wasSerializedViaDataContract = value; }
        }


        /// <summary>
        /// UTC date/time of the last change
        /// </summary>
        public DateTime ChangeDateUtc
        {
            get
            {
                lock (_lockObject)
                    return _changeDateUtc;
            }
            set
            {
                lock (_lockObject)
                    _changeDateUtc = value;
            }
        }
        /// <summary>
        /// Count of elements discovered in the Data property
        /// </summary>
        public int CountData
        {
            get
            {
                lock (_lockObject)
                    return _dictionaryData.Count;
            }
        }
        /// <summary>
        /// The key/value pairs for Division-specific Global Variable data
        /// </summary>
        public Dictionary<string, GlobalVariableData> Data
        {
            get
            {
                lock (_lockObject)
                    return _dictionaryData;
            }
            set
            {
                lock (_lockObject)
                    _dictionaryData = value;
            }
        }
        /// <summary>
        /// The ID for the Division
        /// </summary>
        public int DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }
        /// <summary>
        /// CurrentVersion
        /// </summary>
        /// <returns></returns>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }
        /// <summary>
        /// JsonSize
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                byte version = Version;
                // Any version above 1 uses the four-element layout, so version 2 gives 4 and
                // version 1 gives 3.
                return (1 < version) ? JsonSizeV2 : JsonSizeV1;
            }
        }
        /// <inheritdoc />
        public object Key
        {
            // The division ID is the key, so two instances for the same division share a key
            // whatever their data holds.
            get { return _divisionId; }
        }

        /// <summary>
        /// Lock guarding the instance data
        /// </summary>
        public object _lockObject = new object();

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DivisionGlobalVariableData()
        {
            _dictionaryData = new Dictionary<string, GlobalVariableData>(DefaultDictionarySize);
        }
        /// <summary>
        /// ID Constructor
        /// </summary>
        /// <param name="id"></param>
        public DivisionGlobalVariableData(int id)
        {
            _divisionId = id;
            _dictionaryData = new Dictionary<string, GlobalVariableData>(DefaultDictionarySize);
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">Copy from this instance</param>
        /// <param name="copyLight">Copy just versions and ID's and not metrics</param>
        /// <param name="excludeMachineId"></param>
        public DivisionGlobalVariableData(DivisionGlobalVariableData copyFrom, bool copyLight = false, int? excludeMachineId = null)
            : base(copyFrom)
        {
            lock (copyFrom._lockObject)
            {
                _changeDateUtc = copyFrom.ChangeDateUtc;
                _divisionId = copyFrom._divisionId;
                // Sized at twice the source count plus one, e.g. 10 entries gives capacity 21, so
                // the copy does not resize while it is filled.
                _dictionaryData = new Dictionary<string, GlobalVariableData>(1 + 2 * copyFrom._dictionaryData.Count);
                GlobalVariableData currGlobalVariableData;
                foreach (KeyValuePair<string, GlobalVariableData> kv in copyFrom._dictionaryData)
                {
                    currGlobalVariableData = kv.Value;
                    // An entry is copied when no machine is excluded, when the entry has no
                    // machine ID, or when its machine ID differs from the excluded one. Entries
                    // without a machine ID are therefore always kept.
                    if (!excludeMachineId.HasValue || !currGlobalVariableData.MachineId.HasValue
                        || !excludeMachineId.Value.Equals(currGlobalVariableData.MachineId.Value))
                        _dictionaryData[kv.Key] = new GlobalVariableData(currGlobalVariableData, copyLight);
                }
            }
        }

        /// <inheritdoc />
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters,
                CurrentVersionValue, RandomizeVersionKey);
        }
        /// <inheritdoc />
        public object Clone()
        {
            return new DivisionGlobalVariableData(this);
        }
        /// <inheritdoc />
        public int CompareTo(DivisionGlobalVariableData other)
        {
            // Orders by division ID only; two instances with different data but the same division
            // compare as equal here.
            return _divisionId.CompareTo(other._divisionId);
        }
        /// <summary>
        /// Allocate a new thread-safe instance with a deep-copy for the entire instance.
        /// </summary>
        /// <param name="copyLight">Copy just versions and ID's and not metrics</param>
        /// <param name="excludeMachineId"></param>
        /// <returns></returns>
        public DivisionGlobalVariableData CloneThreadSafe(bool copyLight = true, int? excludeMachineId = null)
        {
            lock (_lockObject)
                return new DivisionGlobalVariableData(this, copyLight, excludeMachineId);
        }
        /// <summary>
        /// Write this data to a BinaryWriter instance
        /// </summary>
        /// <param name="writer">An instance of BinaryWriter to write data</param>
        public override void Write(BinaryWriter writer)
        {
            // The base record goes first, and Read consumes fields in this same order. The fields
            // written below depend on the version held by the base class.
            base.Write(writer);

            byte version = Version;

            writer.Write(_divisionId);

            lock (_lockObject)
                BinaryFileUtility.WriteDictionary2<string, GlobalVariableData>(writer, _dictionaryData);

            // The change date is written only for versions above 1, so a version 1 record ends
            // right after the dictionary.
            if (1 < version)
            {
                BinaryFileUtility.WriteDateTime(writer, _changeDateUtc);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        /// <summary>
        /// Read this data from a BinaryReader instance.
        /// </summary>
        /// <param name="reader">An instance of BinaryReader to read data</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;

            _divisionId = reader.ReadInt32();
            lock (_lockObject)
                BinaryFileUtility.ReadDictionary2<string, GlobalVariableData>(reader, ref _dictionaryData);

            // Must match Write: the change date is present only for versions above 1. For version
            // 1 it keeps whatever value it had before.
            if (1 < version)
            {
                BinaryFileUtility.ReadDateTime(reader, ref _changeDateUtc);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Write from the current JSON instance to the JSON writer
        /// </summary>
        /// <param name="writer">The output instance of JsonObject</param>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> jsonObject = new List<JsonObject>(JsonSize);

            byte version = Version;
            jsonObject.Add(new JsonObject(version));
            jsonObject.Add(new JsonObject(_divisionId));
            lock (_lockObject)
                jsonObject.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryData));

            if (1 < version)
                jsonObject.Add(new JsonObject(_changeDateUtc));

            writer = new JsonObject(jsonObject);
        }
        /// <summary>
        /// Read from the JSON reader into the current instance.
        /// </summary>
        /// <param name="reader">The input instance of JsonObject</param>
        public void Read(JsonObject reader)
        {
            // The version is not known until the first element is read, so only the minimum
            // version 1 size can be checked here.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> array = reader.ArrayObject;

            int index = 0;
            Version = (byte)array[index++].IntegerObject;

            byte version = Version;

            // Now that the version is set, the array is checked again against the size that
            // version needs.
            reader.ValidateArray(JsonSize);
            _divisionId = (int)array[index++].IntegerObject;

            lock (_lockObject)
                JsonObject.ConvertJsonObjectToDictionary(array[index++], ref _dictionaryData);

            // For version 1 the change date is not in the array, and the field keeps its previous
            // value.
            if (1 < version)
                _changeDateUtc = array[index++].DateTimeObject;
        }

        /// <inheritdoc />
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table()
                .Tr()
                .Th("Division-ID")
                .Th("Change-Date (UTC)")
                .Th("Data")
                .TrEnd();
            return writer.ToString();
        }
        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr()
                .Td(_divisionId)
                .Td(!_changeDateUtc.Equals(DateTime.MinValue)
                        ? _changeDateUtc.GetString(DateTimeUtility.Format.SynthesisShort)
                        : "&nbsp;")
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryData))
                .TrEnd();
            return writer.ToString();
        }
        /// <summary>
        /// Compare for equality
        /// </summary>
        /// <param name="other">Compare this instance to an existing instance</param>
        /// <returns>TRUE if the instances are the same</returns>
        public bool Equals(DivisionGlobalVariableData other)
        {
            // Versions are compared only when neither instance came from a data contract read.
            // Counts are compared first, so the key loop below only has to check one direction.
            bool result = (_wasSerializedViaDataContract || other._wasSerializedViaDataContract
                || base.Equals(other))
                && _divisionId.Equals(other._divisionId)
                && _changeDateUtc.Equals(other._changeDateUtc)
                && CountData.Equals(other.CountData);
            int count = CountData;
            if (result && 0 < count)
            {
                GlobalVariableData currGlobalVariableData;
                foreach (KeyValuePair<string, GlobalVariableData> kv in _dictionaryData)
                {
                    // Each key must exist in the other instance with an equal entry. The first
                    // mismatch stops the loop.
                    result = other._dictionaryData.TryGetValue(kv.Key, out currGlobalVariableData)
                        && currGlobalVariableData.Equals(kv.Value);
                    if (!result)
                        break;
                }
            }
            return result;
        }
        /// <inheritdoc />
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear first so no entries from earlier data survive. The version is drawn from a
            // list that holds only the current version.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            RandomizeUtility.RandomizeDictionary(ref _dictionaryData, parameters,
                RandomizeUtility.RandomInt(parameters, RandomizeCountData));
            // As with serialization, a change date is produced only for versions above 1.
            if (1 < version)
                _changeDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDateUtc);
        }


        /// <summary>
        /// Lookup a value given a key name
        /// </summary>
        /// <param name="keyName">The key name</param>
        /// <param name="value">Output parameter for the value that was found, or empty if not found</param>
        /// <returns>Returns TRUE if found</returns>
        public bool Lookup(string keyName, out string value)
        {
            bool result = false;
            // On a miss, or for a null or empty key, value is String.Empty and the result is
            // false.
            value = String.Empty;
            if (!string.IsNullOrEmpty(keyName))
            {
                lock (_lockObject)
                {
                    GlobalVariableData data;
                    if (_dictionaryData.TryGetValue(keyName, out data))
                    {
                        result = true;
                        value = data.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True if the data is marked with a machine identifier that is different than the specified
        /// identifier.  This indicates this data came from another synthetic population.
        /// </summary>
        /// <param name="excludeMachineId">The machine identifier to exclude</param>
        /// <returns>True if there is any data from another machine</returns>
        public bool HasDataFromOtherMachine(int excludeMachineId)
        {
            bool result = false;
            lock (_lockObject)
            {
                GlobalVariableData currGlobalVariableData;
                foreach (KeyValuePair<string, GlobalVariableData> kv in _dictionaryData)
                {
                    currGlobalVariableData = kv.Value;
                    // Entries without a machine ID are not counted as coming from another machine.
                    if (currGlobalVariableData.MachineId.HasValue
                        && !currGlobalVariableData.MachineId.Equals(excludeMachineId))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clear division-specific global variable info
        /// </summary>
        public void Clear()
        {
            _changeDateUtc = DateTime.MinValue;
            // Clear also resets the division ID to 0, not just the stored values.
            _divisionId = 0;
            lock (_lockObject)
                _dictionaryData.Clear();
        }



        /// <summary>
        /// Update the GlobalVariableData object
        /// </summary>
        /// <param name="data">The Global Variable data supplying the name and the new value</param>
        /// <param name="utcNow"></param>
        /// <param name="isInstantaneous">True if the data should represent only instantaneous
        /// data (not maintain any history) for the named global variable</param>
        /// <param name="id">The database ID of this row, or 0 if unknown</param>
        /// <param name="machineId">The machine ID of the throughput engine, or null if not available (most likely
        /// in synthetic-only testing environments)</param>
        /// <param name="syntheticPopulationId">The ID of the synthetic population, or null if this data was not collected
        /// via throughput</param>
        /// <returns>True if updated or added, false if add was unsuccessful because too many values are loaded</returns>
        public bool Update(GlobalVariableData data, DateTime utcNow, bool isInstantaneous = false,
            long id = 0, int? machineId = null, short? syntheticPopulationId = null)
        {
            return Update(data.KeyName, data.Value, utcNow, isInstantaneous, id, machineId, syntheticPopulationId);
        }

        /// <summary>
        /// Update the GlobalVariableData object
        /// </summary>
        /// <param name="key">The Global Variable name</param>
        /// <param name="value">The new value</param>
        /// <param name="utcNow"></param>
        /// <param name="isInstantaneous">True if the data should represent only instantaneous
        /// data (not maintain any history) for the named global variable</param>
        /// <param name="id">The database ID of this row, or 0 if unknown</param>
        /// <param name="machineId">The machine ID of the throughput engine, or null if not available (most likely
        /// in synthetic-only testing environments)</param>
        /// <param name="syntheticPopulationId">The ID of the synthetic population, or null if this data was not collected
        /// via throughput</param>
        /// <returns>True if updated or added, false if add was unsuccessful because too many values are loaded</returns>
        public bool Update(string key, string value, DateTime utcNow, bool isInstantaneous = false,
            long id = 0, int? machineId = null, short? syntheticPopulationId = null)
        {
            // A null or empty key or value is rejected with no change, and the result is false
            // just as when the limit is reached.
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(value))
                return false;

            bool result = true;
            GlobalVariableData data, prevData;
            lock (_lockObject)
            {
                if (_dictionaryData.TryGetValue(key, out prevData))
                {
                    // A replacement keeps the original creation date from the earlier entry, and
                    // only the change date moves to utcNow.
                    data = new GlobalVariableData(key, value, prevData.CreateDateUtc,
                        isInstantaneous, id, machineId, syntheticPopulationId);
                    data.Value = value;
                    data.ChangeDateUtc = utcNow;
                    // remember prev data ranges
                    data.NextData = prevData;
                    // delete old data per configuration
                    data.RemoveOldestData();
                    // replace data with new line
                    _dictionaryData[key] = data;
                    // keep most recent change date
                    _changeDateUtc = utcNow;
                }
                else if (_dictionaryData.Count < DivisionGlobalVariableDataCacheJob.MaxPerDivision)
                {
                    // new key
                    data = new GlobalVariableData(key, value, utcNow, isInstantaneous, id,
                        machineId, syntheticPopulationId);
                    _dictionaryData[key] = data;
                    // keep most recent change date
                    _changeDateUtc = utcNow;
                }
                else
                {
                    result = false; // did not add to list!
                }
            }
            return result;
        }



        /// <summary>
        /// Clear past changes per configuration settings
        /// </summary>
        /// <param name="minAgeToDeleteUtc">The minimum age the datetime must represent to be deleted</param>
        /// <returns>The count of removed objects</returns>
        public int CleanupOldData(DateTime minAgeToDeleteUtc)
        {
            int result = 0;
            // Keys are gathered first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws.
            LinkedList<string> listToDelete = new LinkedList<string>();

            lock (_lockObject)
            {
                // find data to delete
                foreach (KeyValuePair<string, GlobalVariableData> kv in _dictionaryData)
                    if (kv.Value.ChangeDateUtc <= minAgeToDeleteUtc)
                        listToDelete.AddLast(kv.Key);

                result = listToDelete.Count;

                // delete them now
                if (0 < result)
                {
                    foreach (string lineKey in listToDelete)
                        _dictionaryData.Remove(lineKey);
                }
            }

            return result;
        }
        /// <summary>
        /// Remove a key from the division-specific global variable data
        /// </summary>
        /// <param name="key">The key value (case-sensitive)</param>
        /// <returns>True if the key was removed, false otherwise</returns>
        public bool ClearSpecificGlobalVariable(string key)
        {
            // Null or empty keys return false without taking the lock.
            if (String.IsNullOrEmpty(key))
                return false;

            lock (_lockObject)
                return _dictionaryData.Remove(key);
        }



        /// <summary>
        /// Synchronize this instance with the specified divisionData.  Does not synchronize
        /// any DivisionGlobalVariable data that was recorded from the same machine ID as the machineId.
        /// </summary>
        /// <param name="divisionData">The divisionData instance to synchronize with</param>
        /// <param name="countDuplicates">Out parameter that counts total duplicates</param>
        /// <param name="machineId">The machine ID of this service</param>
        /// <param name="isFromOtherSyntheticPopulation">True if the divisionData instance disovered was from an external
        /// synthetic population (thus its machine ID should be updated appropriately)</param>
        /// <param name="expireTime">UTC date/time at which expired content should not be added, but existing content should be removed</param>
        /// <returns>The number of changes synchronized in to this instance</returns>
        public int Synchronize(DivisionGlobalVariableData divisionData, ref int countDuplicates,
            int machineId, bool isFromOtherSyntheticPopulation, DateTime expireTime)
        {
            int countChanges = 0;
            lock (_lockObject)
            {
                string key;
                GlobalVariableData remoteData;
                GlobalVariableData localData;
                foreach (KeyValuePair<string, GlobalVariableData> kv in divisionData._dictionaryData)
                {
                    remoteData = kv.Value;
                    // Due to the flaw of this synchronization mechanism-setting a minimum datetime means
                    // more data transmitted than necessary, but better than less
                    if (!remoteData.MachineId.GetValueOrDefault().Equals(machineId))
                    {
                        key = kv.Key;
                        // remote and local need to be synchronized
                        if (_dictionaryData.TryGetValue(key, out localData))
                        {
                            // Only save if remote is more recent
                            if (localData.ChangeDateUtc < remoteData.ChangeDateUtc)
                            {
                                // The remote entry object itself is stored here, not a copy, so
                                // this instance and divisionData hold the same object.
                                _dictionaryData[key] = remoteData;
                                ++countChanges;
                            }
                            else
                            {
                                ++countDuplicates;
                            }
                        }
                        else if (remoteData.ChangeDateUtc > expireTime)
                        {
                            // just add this as is, if not too old
                            _dictionaryData.Add(key, remoteData);
                            ++countChanges;
                        }

                        // if local.CreateDate > remote.CreateDate ignore remote.
                        // if remote.CreateDate > local.CreateDate then the value is really different,
                        // but this should be unlikely so ignore this as well, and let sync eventually
                        // purge the older value it with a more recent one.
                    }
                    else
                    {
                        ++countDuplicates;
                    }
                }
                // new change date is the max of the two.
                if (0 < countChanges)
                {
                    if (divisionData._changeDateUtc > _changeDateUtc)
                        _changeDateUtc = divisionData._changeDateUtc;

                    // UpdateMachineId retags every entry in this instance, including entries that
                    // were already here. Entries taken from divisionData are the same objects, so
                    // they are retagged there too.
                    if (isFromOtherSyntheticPopulation)
                        UpdateMachineId(machineId);
                }
            }
            return countChanges;
        }



        /// <summary>
        /// Set all values to the specified machine ID.
        /// This is because this data is not tagged with a machine ID until it is saved to the cache file
        /// </summary>
        /// <param name="machineId">The machine ID</param>
        public void UpdateMachineId(int machineId)
        {
            lock (_lockObject)
            {
                GlobalVariableData currGlobalVariableData;
                foreach (KeyValuePair<string, GlobalVariableData> kv in _dictionaryData)
                {
                    currGlobalVariableData = kv.Value;
                    // This changes the stored entry objects in place, so every holder of the same
                    // object sees the new machine ID.
                    currGlobalVariableData.MachineId = machineId;
                }

            }
        }

        /// <summary>
        /// The version can only come out as the current version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeChangeDateUtc =
            new RandomizeParameter(RandomizeChangeDateUtcKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeCountData =
            new RandomizeParameter(RandomizeCountDataKey, 1L, 100L);
        /// <summary>
        /// Random division IDs fall between 100 and 999.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDivisionId =
            new RandomizeParameter(RandomizeDivisionIdKey, 100L, 999L);
    }
}
