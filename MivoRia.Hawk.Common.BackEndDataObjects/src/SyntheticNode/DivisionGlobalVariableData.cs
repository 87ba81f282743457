using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Represents division global variable data <br /><br />
    /// <strong>IMPORTANT: Most operations are _not_ thread-safe</strong>.
    /// Lock _lockObject if implementing your own thread-safe methods.
    /// </summary>
    [Serializable]
    public class DivisionGlobalVariableData : BaseVersionedData, ICloneable, IComparable<DivisionGlobalVariableData>, IDataContractBackingType, IEquatable<DivisionGlobalVariableData>, IJsonReaderWriter, IJsonReader, IJsonWriter, IKey, IRandomize
    {
        /// <summary>version vales</summary>
        private const int JsonSizeV1 = 3;
        /// <summary>version vales</summary>
        private const int JsonSizeV2 = 4;

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        public DivisionGlobalVariableData()
        {
            _dictionaryData = new Dictionary<string, GlobalVariableData>(DefaultDictionarySize);
        }

        /// <summary>
        /// Constructs a new instance of this class
        /// </summary>
        /// <param name="id">Id of the object</param>
        public DivisionGlobalVariableData(int id)
        {
            _divisionId = id;
            _dictionaryData = new Dictionary<string, GlobalVariableData>(DefaultDictionarySize);
        }

        /// <summary>
        /// Constructor for copy and clone.<br />
        /// If target machine is being filter out, must be performed in a thread-safe environment.
        /// </summary>
        /// <param name="copyFrom">Instance to copy from</param>
        /// <param name="copyLight">If true to apply light copies of keys</param>
        /// <param name="excludeMachineId">If has value, exlude any data records of this target machine</param>
        public DivisionGlobalVariableData(DivisionGlobalVariableData copyFrom, bool copyLight = false, int? excludeMachineId = null)
            : base(copyFrom)
        {
			lock (copyFrom._lockObject)
			{
                _changeDateUtc = copyFrom.ChangeDateUtc;
                _divisionId = copyFrom._divisionId;
                // Capacity is twice the source count plus one, so a copy of an empty source still
                // gets a capacity of 1. For example, 40 entries give a capacity of 81.
                _dictionaryData = new System.Collections.Generic.Dictionary<string, GlobalVariableData>(1 + (copyFrom._dictionaryData.Count * 2));
                GlobalVariableData instance;
                foreach (System.Collections.Generic.KeyValuePair<string, GlobalVariableData> kvp in copyFrom._dictionaryData)
                {
                    instance = kvp.Value;
                    // An entry with no MachineId is always kept, even when excludeMachineId has a
                    // value. Only entries whose MachineId equals excludeMachineId are skipped.
                    if (excludeMachineId.HasValue && instance.MachineId.HasValue && excludeMachineId.Value.Equals(instance.MachineId.Value)) { continue; }
                    _dictionaryData[kvp.Key] = new GlobalVariableData(instance, copyLight);
                }
            }
        }

        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, DivisionGlobalVariableData.CurrentVersionValue);
        static readonly RandomizeParameter RandomizeChangeDateUtc = new RandomizeParameter(RandomizeChangeDateUtcKey, 1, 100);
        static readonly RandomizeParameter RandomizeCountData = new RandomizeParameter(RandomizeCountDataKey, 1, 100);
        static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 100, 999);

        /// <summary>
        /// Returns the default parameter settings for the randomization process
        /// <para>Merges in optional set emanates from other classes</para>
        /// </summary>
        /// <param name="version">Version number to use</param>
        /// <param name="parameters">Other specified parameters to merge in</param>
        /// <returns>Returns dictionary of all parameters</returns>
        public static System.Collections.Generic.IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, System.Collections.Generic.IDictionary<string, RandomizeParameter> parameters)
        {
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

        /// <summary>
        /// Clones off a deep copy of the object
        /// </summary>
        /// <returns>Cloned copy of this object</returns>
        new public object Clone()
        {
            return new DivisionGlobalVariableData(this);
        }

        /// <summary>
        /// Compares two objects with each other
        /// </summary>
        /// <param name="other">Other instance to compare with this instance</param>
        /// <returns>Returns relative value of the two instances</returns>
        public int CompareTo(DivisionGlobalVariableData other)
        {
            return _divisionId.CompareTo(other._divisionId);
        }

        /// <summary>
        /// Creates a faster copy of this object that is thread safe. Use this function for serialization
        /// or other operations that take a long time to complete. Note that this function will take its
        /// own lock. Only use for special cases. <br />
        /// If target machine is being filter out, must be performed in a thread-safe environment.
        /// </summary>
        /// <param name="copyLight">If true to apply light copies of keys</param>
        /// <param name="excludeMachineId">If has value, exlude any data records of this target machine</param>
        /// <returns>Returns deep copy of this object</returns>
        public DivisionGlobalVariableData CloneThreadSafe(bool copyLight = true, int? excludeMachineId = null)
        {
            // The copy constructor also locks this instance's _lockObject. Lock is re-entrant on
            // the same thread, so the nested lock does not deadlock.
            lock (_lockObject)
            {
                return new DivisionGlobalVariableData(this, copyLight, excludeMachineId);
            }
        }

		/// <summary>
		/// Write object to writer
		/// </summary>
		/// <param name="writer">Writer to write the data</param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Version comes from the base record written just above. It decides whether the change
            // date is written, so it must match what Read sees after base.Read.
            byte version = Version;
            writer.Write(_divisionId);
            // Only the dictionary is written under the lock. _divisionId and _changeDateUtc are
            // read outside it, so another thread can change them during the write.
            lock (_lockObject)
            {
                BinaryFileUtility.WriteDictionary2<string,GlobalVariableData>(writer, _dictionaryData);
            }
            // Version 1 records stop after the dictionary. The change date exists only from
            // version 2 on, and Read must use the same test or the stream falls out of step.
            if (2 <= version)
            {
                BinaryFileUtility.WriteDateTime(writer, _changeDateUtc);
            }
            // The end-of-record marker comes after every field of every version. Read checks it
            // last, so any field added later must go before this line in both Write and Read.
            BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Read object to reader
		/// </summary>
		/// <param name="reader">Reader to read the data</param>
		public override void Read(BinaryReader reader)
        {
			base.Read(reader);
			// The version must be read from the base record before the fields that depend on it.
			// The field order here must mirror Write exactly.
			byte version = Version;
            _divisionId = reader.ReadInt32();
            lock (_lockObject)
            {
                // The dictionary is passed by ref, so the read may swap the instance held in
                // _dictionaryData. The lock guards that swap against the other locked members.
                BinaryFileUtility.ReadDictionary2<string,GlobalVariableData>(reader, ref _dictionaryData, 0);
            }
            if (2 <= version)
            {
                BinaryFileUtility.ReadDateTime(reader, ref _changeDateUtc);
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Gets the size of the JSON keys for this instance
        /// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize { get { return Version <= 1 ? JsonSizeV1 : JsonSizeV2; } }

        /// <summary>
        /// Same as Write except output to JSON format
        /// </summary>
        /// <param name="writer">Writer interface to output</param>
        public void Write(out JsonObject writer)
        {
            // List capacity is JsonSize: 3 slots for version 1 (version, division, data) and 4
            // from version 2 on (adding the change date).
            List<JsonObject> list = new List<JsonObject>(JsonSize);
            byte version = Version;
            // The version is the first array element. Read takes it from there before it checks
            // the full array length.
            list.Add(new JsonObject((long)version));
            list.Add(new JsonObject((long)_divisionId));
            lock (_lockObject)
            {
                list.Add(JsonObject.ConvertDictionaryToJsonObject(_dictionaryData));
            }
            if (2 <= version)
            {
                list.Add(new JsonObject(_changeDateUtc));
            }
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Same as Read except reads objects back from a TagList array object
        /// </summary>
        /// <param name="reader">Reader interface to input</param>
        public void Read(JsonObject reader)
        {
            // First it checks against the smallest layout of 3 elements, so list[0] can be read to
            // learn the version. After Version is set, JsonSize gives the real length for that
            // version, which is checked below.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int i=0;
            // Setting Version here changes JsonSize. This is why the second length check has to
            // come after this line.
            Version = (byte)list[i++].IntegerObject;
            byte version = Version;
            reader.ValidateArray(JsonSize);
            _divisionId = (int)list[i++].IntegerObject;
            lock (_lockObject)
            {
                JsonObject.ConvertJsonObjectToDictionary<GlobalVariableData>(list[i++], ref _dictionaryData);
            }
            if (2 <= version)
            {
                _changeDateUtc = list[i++].DateTimeObject;
            }
        }

        /// <summary>
        /// Gets the monitor header for the current instance
        /// </summary>
        /// <param name="format">HTML or plain text</param>
        /// <returns>Returns a string representing the monitor header</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html.Table()
                .Tr()
                    .Th("Division-ID")
                    .Th("Change-Date (UTC)")
                    .Th("Data").TrEnd()
                ;
            return html.ToString();
        }

        /// <summary>
        /// Gets the monitor contents for the current instance
        /// </summary>
        /// <param name="format">HTML or plain text</param>
        /// <returns>Returns a string representing the monitor info</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // DateTime.MinValue means no change date was ever set, for example after Clear or in a
            // version 1 record. In that case the cell is rendered as a blank (&nbsp;) instead of a
            // date.
            html.Tr()
                .Td(_divisionId)
                .Td(_changeDateUtc.Equals(DateTime.MinValue) ? "&nbsp;" : DateTimeUtility.GetString(_changeDateUtc, DateTimeUtility.Format.DateTimeUsWithSeconds))
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryData))
                .TrEnd();
            return html.ToString();
        }

        /// <summary>
        /// Performs an equality check on an instance of this object
        /// </summary>
        /// <param name="other">Object to compare against this instance</param>
        /// <returns>Returns true if objects are the same</returns>
        public bool Equals(DivisionGlobalVariableData other)
        {
            bool test;
            // When either side came from a data contract, the base comparison is skipped, so
            // version and other base fields do not affect equality. Division, change date and
            // entry count must still match.
            test = (_wasSerializedViaDataContract || other._wasSerializedViaDataContract ||
                    base.Equals(other))
                   &&
                   (_divisionId.Equals(other._divisionId) &&
                    _changeDateUtc.Equals(other._changeDateUtc) &&
                    CountData.Equals(other.CountData)
                   );
            int count = CountData;
            // The key-by-key loop runs only when the counts are equal. With equal counts, finding
            // every key of this instance in the other one means both hold the same key set. When
            // both are empty, the counts alone decide equality.
            if (test && 0 < count)
            {
                GlobalVariableData otherAlignMaster;
                foreach (KeyValuePair<string, GlobalVariableData> kvp in _dictionaryData)
                {
                    test = other._dictionaryData.TryGetValue(kvp.Key, out otherAlignMaster) && otherAlignMaster.Equals(kvp.Value);
                    if (!test)
                    {
                        break;
                    }
                }
            }
            return test;
        }

        /// <summary>
        /// Current highest version of this object and its derivatives
        /// </summary>
        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        /// <summary>
        /// Current highest version of this object and its derivatives
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Name of this class
        /// </summary>
        public const string ClassName = "DivisionGlobalVariableData";
        /// <summary>
        /// Used for randomization of file
        /// </summary>
        public const string RandomizeVersionKey = "DivisionGlobalVariableData.Version";
        /// <summary>
        /// Used for randomization of file
        /// </summary>
        public const string RandomizeChangeDateUtcKey = "DivisionGlobalVariableData.ChangeDateUtc";
        /// <summary>
        /// Used for randomization of file
        /// </summary>
        public const string RandomizeCountDataKey = "DivisionGlobalVariableData.CountData";
        /// <summary>
        /// Used for randomization of file
        /// </summary>
        public const string RandomizeDivisionIdKey = "DivisionGlobalVariableData.DivisionId";

        /// <summary>
        /// Implements a simple randomize parameter
        /// </summary>
        /// <param name="parameters">Parameters to use for the randomization</param>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear resets all fields first, so no values from before survive. For example, in
            // version 1 the change date stays at DateTime.MinValue because the version 2 step
            // below is skipped.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _divisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            // The entry count is drawn from the count parameter, 1 to 100 by default. The
            // dictionary is then filled with that many random entries.
            RandomizeUtility.RandomizeDictionary(ref _dictionaryData, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountData));
			if (2 <= version)
            {
                _changeDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDateUtc);
            }
        }

        /// <summary>
        /// Looks up a keyname and returns its associated value
        /// </summary>
        /// <param name="keyName">Name of key to lookup</param>
        /// <param name="value">Value associated with this key</param>
        /// <returns>True if found, otherwise false</returns>
        public bool Lookup(string keyName, out string value)
        {
            bool test = false;
            // When the method returns false, value is String.Empty rather than null. A null or
            // empty key is treated as not found and the lock is never taken.
            value = String.Empty;
            if (!string.IsNullOrEmpty(keyName))
            {
                lock (_lockObject)
                {
                    GlobalVariableData instance;
                    if (_dictionaryData.TryGetValue(keyName, out instance))
                    {
                        test = true;
                        value = instance.Value;
                    }
                }
            }

            return test;
        }

        /// <summary>
        /// Determines if this object has data from a machine other than the specified target machine Id
        /// </summary>
        /// <param name="excludeMachineId">Machine ID to exclude when searching for additional GlobalVariableData</param>
        /// <returns>Returns true if a machine other than the target machine ID has data records</returns>
        public bool HasDataFromOtherMachine(int excludeMachineId)
        {
            bool result = false;
            lock (_lockObject)
            {
                GlobalVariableData gvd;
                foreach (System.Collections.Generic.KeyValuePair<string, GlobalVariableData> kvp in _dictionaryData)
                {
                    gvd = kvp.Value;
                    // Entries with no MachineId never count as coming from another machine. The
                    // method returns true only when an entry has a MachineId that differs from
                    // excludeMachineId.
                    if (gvd.MachineId.HasValue && !gvd.MachineId.Equals(excludeMachineId))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Clears out information in this instance
        /// </summary>
        public void Clear()
        {
            // The change date and division ID are reset outside the lock. Only the dictionary
            // clear is done under _lockObject.
            _changeDateUtc = DateTime.MinValue;
            _divisionId = 0;
            lock (_lockObject)
            {
                _dictionaryData.Clear();
            }
        }

        /// <summary>
        /// Updates the key-value pair in the dictionary
        /// </summary>
        /// <param name="data">Data to use</param>
        /// <param name="utcNow">Represents the current time in UTC format</param>
        /// <param name="isInstantaneous">If true indicates to not save an old history value (overwrite old value)</param>
        /// <param name="id">Specifies the ID of this data</param>
        /// <param name="machineId">Specifies the machine ID of origin, if available</param>
        /// <param name="syntheticPopulationId">Specifies the synthetic population ID of origin, if available</param>
        public bool Update(GlobalVariableData data, DateTime utcNow, bool isInstantaneous = false, long id = 0, int? machineId = null, short? syntheticPopulationId = null)
        {
            return Update(data.KeyName, data.Value, utcNow, isInstantaneous, id, machineId, syntheticPopulationId);
        }

        /// <summary>
        /// Updates the key-value pair in the dictionary
        /// </summary>
        /// <param name="key">Key to use for the update. Note, only updates a key already existing in the dictionary.</param>
        /// <param name="value">Value to update into the key, as described by the key</param>
        /// <param name="utcNow">Represents the current time in UTC format</param>
        /// <param name="isInstantaneous">If true indicates to not save an old history value (overwrite old value)</param>
        /// <param name="id">Specifies the ID of this data</param>
        /// <param name="machineId">Specifies the machine ID of origin, if available</param>
        /// <param name="syntheticPopulationId">Specifies the synthetic population ID of origin, if available</param>
        public bool Update(string key, string value, DateTime utcNow, bool isInstantaneous = false, long id = 0, int? machineId = null, short? syntheticPopulationId = null)
        {
            // A null or empty key or value is rejected before the lock is taken, and nothing
            // changes.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return false;
            }

            bool success = true;

            GlobalVariableData cloneNew, otherClone;
            lock (_lockObject)
            {
                if (_dictionaryData.TryGetValue(key, out otherClone))
                {
                    // An existing key keeps its original creation date. The new record becomes the
                    // head of the chain and links the old record as NextData, so earlier values
                    // stay as history. RemoveOldestData then trims that chain.
                    cloneNew = new GlobalVariableData(key, value, otherClone.CreateDateUtc, isInstantaneous, id, machineId, syntheticPopulationId);
                    cloneNew.Value = value;
                    cloneNew.ChangeDateUtc = utcNow;
                    cloneNew.NextData = otherClone;
                    cloneNew.RemoveOldestData();
                    _dictionaryData[key] = cloneNew;
                    _changeDateUtc = utcNow;
                }
                else if (_dictionaryData.Count < DivisionGlobalVariableDataCacheJob.MaxPerDivision)
                {
                    cloneNew = new GlobalVariableData(key, value, utcNow, isInstantaneous, id, machineId, syntheticPopulationId);
                    _dictionaryData[key] = cloneNew;
                    _changeDateUtc = utcNow;
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Performs a cleanup on records relative to the target dates passed in and removes those records
        /// outside of this date range from the collection of data.
        /// </summary>
        /// <param name="minAgeToDeleteUtc">Lowest date allowed, before records are deleted</param>
        /// <returns>Returns total number of records deleted</returns>
        public int CleanupOldData(DateTime minAgeToDeleteUtc)
        {
            int count = 0;
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            LinkedList<string> oldData = new LinkedList<string>();
            lock (_lockObject)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, GlobalVariableData> kvp in _dictionaryData)
                {
                    // The comparison is inclusive, so a record whose change date equals
                    // minAgeToDeleteUtc is also removed. Only the head record's date is checked,
                    // not its history.
                    if (kvp.Value.ChangeDateUtc <= minAgeToDeleteUtc)
                    {
                        oldData.AddLast(kvp.Key);
                    }
                }
                count = oldData.Count;
                if (0 < count)
                {
                    foreach (string key in oldData)
                    {
                        _dictionaryData.Remove(key);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Clears a specific key within the dictionary of key-value pairs
        /// </summary>
        /// <param name="key">Name of key to clear</param>
        /// <returns>Returns true if key was found and data was erased</returns>
        public bool ClearSpecificGlobalVariable(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            lock (_lockObject)
            {
                return _dictionaryData.Remove(key);
            }
        }

        public DateTime ChangeDateUtc
        {
            get
            {
                lock (_lockObject)
                {
                    return _changeDateUtc;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _changeDateUtc = value;
                }
            }
        }

        /// <summary>
        /// Read-only value representing how many globalvariabledata key-values are in this class instance
        /// </summary>
        public int CountData
        {
            get
            {
                lock (_lockObject)
                {
                    return _dictionaryData.Count;
                }
            }
        }

        /// <summary>
        /// The getter returns the live dictionary, not a copy. The lock protects only the moment
        /// the reference is read, so callers that change or enumerate it must take _lockObject
        /// themselves.
        /// </summary>
        public Dictionary<string, GlobalVariableData> Data
        {
            get
            {
                lock (_lockObject)
                {
                    return _dictionaryData;
                }
            }
            set
            {
                lock (_lockObject)
                {
                    _dictionaryData = value;
                }
 			}
        }

        /// <summary>
        /// Whether this object was read from a deserialized source or not
        /// </summary>
        public bool WasReadViaDataContract { get { return _wasSerializedViaDataContract; } set { _wasSerializedViaDataContract = value; } }
        private bool _wasSerializedViaDataContract;

        public int DivisionId
        {
            get
            {
                return _divisionId;
            }
            set
            {
                _divisionId = value;
            }
        }

        private DateTime _changeDateUtc;
        private Dictionary<string, GlobalVariableData> _dictionaryData;
        private int _divisionId;
        public object _lockObject = new object();
        private const int DefaultDictionarySize=101;

        /// <summary>
        /// Updates the division with a new key-value pair. <br /><br />
        /// <strong>IMPORTANT: Also update the counts data object outside of this function.</strong>
        /// </summary>
        /// <param name="divisionData">Other division global variable data to synchronize from</param>
        /// <param name="countDuplicates">Out. Updates how many duplicate entries were found in the data.</param>
        /// <param name="machineId">Destination machine ID</param>
        /// <param name="isFromOtherSyntheticPopulation">True if synchronizing with a new data feeding synthetic population. Requires synthetic population filter.</param>
        /// <param name="expireTime">Expire time in UTC of when instant missing data should expire</param>
        /// <returns>How many new data key-value pairs were written</returns>
        public int Synchronize(DivisionGlobalVariableData divisionData, ref int countDuplicates, int machineId, bool isFromOtherSyntheticPopulation, DateTime expireTime)
        {
            int countNew = 0;
            lock (_lockObject)
            {
                string key;
                GlobalVariableData gvdNew;
                GlobalVariableData gvdOld;
                foreach (System.Collections.Generic.KeyValuePair<string, GlobalVariableData> kvp in divisionData._dictionaryData)
                {
                    gvdNew = kvp.Value;
                    // Records that came from the destination machine are skipped and counted as
                    // duplicates. A record with no MachineId is treated as machine 0 here.
                    if (!gvdNew.MachineId.GetValueOrDefault().Equals(machineId))
                    {
                        key = kvp.Key;
                        if (_dictionaryData.TryGetValue(key, out gvdOld))
                        {
                            // replace as needed only if date is older than new source
                            if (gvdOld.ChangeDateUtc < gvdNew.ChangeDateUtc)
                            {
                                _dictionaryData[key] = gvdNew;
                                countNew++;
                            }
                            else
                            {
                                ++countDuplicates;
                            }
                        }
                        else if (expireTime < gvdNew.ChangeDateUtc)
                        {
                            _dictionaryData.Add(key, gvdNew);
                            countNew++;
                        }
                    }
                    else
                    {
                        ++countDuplicates;
                    }
                }
                if (0 < countNew)
                {
                    // The change date only moves forward. It is updated only when at least one
                    // record was taken in.
                    if (_changeDateUtc < divisionData._changeDateUtc)
                    {
                        _changeDateUtc = divisionData._changeDateUtc;
                    }
                    if (isFromOtherSyntheticPopulation)
                    {
                        // This rewrites the MachineId of every record in this instance, including
                        // records that were already here before the merge. The records just added
                        // are the same objects as in divisionData, so their MachineId changes
                        // there too.
                        UpdateMachineId(machineId);
                    }
                }
            }
            return countNew;
        }

        /// <summary>
        /// Update all machine IDs in this instance to a new value.
        /// </summary>
        /// <param name="machineId">New value of machine ID</param>
        public void UpdateMachineId(int machineId)
        {
            lock (_lockObject)
            {
                GlobalVariableData gvd;
                foreach (System.Collections.Generic.KeyValuePair<string, GlobalVariableData> kvp in _dictionaryData)
                {
                    gvd = kvp.Value;
                    gvd.MachineId = machineId;
                }
            }
        }

        /// <summary>
        /// Key for this global variable data
        /// </summary>
        public object Key { get { return _divisionId; } }
    }
}
