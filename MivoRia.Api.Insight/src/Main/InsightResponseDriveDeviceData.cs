/*
 * Holds one drive's name and optional disk usage percentage, and writes them as a single JSON
 * member whose name is the drive name and whose value is an object with the usage under "du". The
 * Name setter drops everything after a colon found past the first character, upper-cases the rest
 * and stores it through ConfigParameter.SetMember. Usage above 100 set through the property is
 * stored as 0. Read uses only the first member of a JSON object, while the drive collection calls
 * ReadKeyValues for each of its members.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using MivoRia.Api.Insight.Core;

using static System.String;

#endregion

namespace MivoRia.Api.Insight.Main
{
    // InsightResponseDriveDeviceData

    public class InsightResponseDriveDeviceData : ICloneable, IEquatable<InsightResponseDriveDeviceData>, IJsonReaderWriter, IKey, IRandomize
    {
        #region Consts

        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "InsightResponseDriveDeviceData.Version";
        public const string RandomizeNameKey = "InsightResponseDriveDeviceData.Name";
        public const string RandomizeDiskUsagePercentageKey = "InsightResponseDriveDeviceData.DiskUsagePercentage";

        /// <summary>
        /// Member name for usage inside the per-drive object.
        /// </summary>
        private const string JsonKeyDiskUsagePercentage = "du";

        #endregion

        #region Members

        private string _name = null;
        private byte? _diskUsagePercentage = null;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Random names are one character between 'c' and 'z'.
        /// </summary>
        private static readonly RandomizeParameter RandomizeName = new RandomizeParameter(RandomizeNameKey, 'c' /*min*/, 'z' /*max*/, 1 /*size*/);
        private static readonly RandomizeParameter RandomizeDiskUsagePercentage = new RandomizeParameter(RandomizeDiskUsagePercentageKey, 0, 100);

        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            set
            {
                string valueNotNull = value ?? Empty;

                int indexOfColon = valueNotNull.IndexOf(':');
                // A colon at index 0 is not treated as a separator, so ":x" stays ":X"; "d:\data"
                // becomes "d" and then "D".
                if (0 < indexOfColon)
                {
                    // (Discard anything after the colon)

                    valueNotNull = valueNotNull.Substring(0, indexOfColon);
                }

                // (Make sure always upper)
                valueNotNull = valueNotNull.ToUpperInvariant();
                ConfigParameter.SetMember(
                    ref _name,
                    valueNotNull,
                    8,
                    RandomizeNameKey,
                    ConfigParameter.SetMemberOptions.None);

                return;
            }
        }

        public byte? DiskUsagePercentage
        {
            get { return _diskUsagePercentage; }
            set
            {
                // Out-of-range values become 0, not 100: 150 is stored as 0 and 100 is kept.
                if (value.HasValue)
                {
                    // (Make sure valid)
                    _diskUsagePercentage = 100 < value.Value ? System.Convert.ToByte(0) : value;
                }
                else
                {
                    _diskUsagePercentage = null;
                }

                return;
            }
        }

        /// <summary>
        /// Returns the same stored name as Name.
        /// </summary>
        public object Key
        {
            get { return _name; }
        }

        #endregion

        #region Construction

        public InsightResponseDriveDeviceData()
        {
            return;
        }

        public InsightResponseDriveDeviceData(string name, byte diskUsagePercentage)
        {
            Name = name;
            DiskUsagePercentage = diskUsagePercentage;

            return;
        }

        public InsightResponseDriveDeviceData(InsightResponseDriveDeviceData copyFrom)
        {
            // Fields are copied directly, bypassing the setters, so the values are not normalized
            // again.
            _name = copyFrom._name;
            _diskUsagePercentage = copyFrom._diskUsagePercentage;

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
            object result = new InsightResponseDriveDeviceData(this);
            return result;
        }

        public override string ToString()
        {
            // (Do not call the generic method on the interface)

            Write(out JsonObject jsonObject);
            string result = jsonObject.ToString();

            return result;
        }

        public void Write(out JsonObject writer)
        {
            // (Do not call the generic method on the interface)

            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);

            writer = new JsonObject(dictionary);
            return;
        }

        public void Read(JsonObject reader)
        {
            // (Do not call the generic method on the interface)

            Clear();

            IDictionary<string, JsonObject> readerDictionaryObject = reader.DictionaryObject;
            if (null != readerDictionaryObject && 0 < readerDictionaryObject.Count)
            {
                // (Just grab the first one, because we need to know the key!)
                foreach (KeyValuePair<string, JsonObject> kvpReader in readerDictionaryObject)
                {
                    // Any further members are ignored; a reader that is not an object or has no
                    // members leaves the entry cleared.
                    ReadKeyValues(kvpReader.Key, kvpReader.Value);
                    break;
                }
            }

            return;
        }

        public bool Equals(InsightResponseDriveDeviceData other)
        {
            // Names compare ordinally, so case matters, and a null usage counts as 0, so null
            // equals 0.
            bool result =
                string.Equals(_name, other._name, StringComparison.Ordinal) &&
                _diskUsagePercentage.GetValueOrDefault().Equals(other._diskUsagePercentage.GetValueOrDefault());

            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _ = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Goes through the setters, so the random name is upper-cased like any other.
            Name =
                RandomizeUtility.RandomString(parameters, RandomizeName);

            DiskUsagePercentage =
                RandomizeUtility.RandomByte(parameters, RandomizeDiskUsagePercentage);

            return;
        }

        public void Clear()
        {
            _name = null;
            _diskUsagePercentage = null;

            return;
        }

        #endregion

        #region Methods - Internal

        internal void Write(IDictionary<string, JsonObject> dictionary)
        {
            Dictionary<string, JsonObject> dictionaryData = new Dictionary<string, JsonObject>();

            // A null usage is omitted, leaving an empty object under the drive name.
            if (_diskUsagePercentage.HasValue)
            {
                dictionaryData[JsonKeyDiskUsagePercentage] = new JsonObject((long)_diskUsagePercentage.Value);
            }

            // The indexer overwrites, so a second entry with the same name replaces the first in
            // the shared dictionary.
            dictionary[_name] = new JsonObject(dictionaryData);
            return;
        }

        internal void ReadKeyValues(string name, JsonObject reader)
        {
            // The setter normalizes the JSON member name, so "c" is stored as "C".
            Name = name;
            _diskUsagePercentage = null;

            IDictionary<string, JsonObject> readerDictionaryObject = reader.DictionaryObject;
            if (null != readerDictionaryObject && 0 < readerDictionaryObject.Count)
            {
                if (readerDictionaryObject.TryGetValue(JsonKeyDiskUsagePercentage, out JsonObject jsonObjectDiskUsagePercentage))
                {
                    // Assigns the field directly, so the setter's over-100 rule is not applied to
                    // read values.
                    _diskUsagePercentage = (byte)jsonObjectDiskUsagePercentage.IntegerObject;
                }
            }

            return;
        }

        #endregion
    }
}
