/*
 * Holds a small set of string key/value pairs and moves them to and from JSON, with clone,
 * equality and random generation support. Every path that stores an entry (Read, Add, Randomize)
 * first passes the key and value through ValidateString. That step trims the text and cuts keys to
 * 32 characters and values to 255. Two keys that become the same after this step share one entry,
 * and the later one wins. Write(out) builds its object through the internal Write(IDictionary),
 * which a containing object can also call to merge these pairs into its own dictionary.
 */
namespace MivoRia.Common.Server.Insight
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;

    public class InsightResponseCustomData : ICloneable, IEquatable<InsightResponseCustomData>, IJsonReaderWriter, IRandomize
    {
		#region Constants

        public const string ClassName = "InsightResponseCustomData";
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightResponseCustomData.Version";
        public const string RandomizeCountKey = "InsightResponseCustomData.Count";
        public const string RandomizeCustomKeyKey = "InsightResponseCustomData.CustomKey";
        public const string RandomizeCustomValueKey = "InsightResponseCustomData.CustomValue";

		#endregion
		#region Private Constants

        /// <summary>
        /// Used by Add as the entry limit, through MaxKeyLength, which has the same value.
        /// </summary>
        private const byte MaxItems = 32;
        private const int MaxKeyLength = MaxItems;
        private const int MaxValueLength = System.Byte.MaxValue;

		#endregion
		#region Public Properties

		public byte Count
		{
			get { return (byte)_dictionaryKeyValues.Count; }
		}
		/// <summary>
		/// Returns null rather than an empty array when there are no entries.
		/// </summary>
		public string[] CustomKeys
		{
            get
            {
                string[] returnKeyValues = null;
                
                if (0 < Count)
                {
                    returnKeyValues = _dictionaryKeyValues.Keys.ToArray();
                }

                return returnKeyValues;
            }
		}

        #endregion
        #region Private Members

        /// <summary>
        /// Uses the default string comparer, so key lookups are ordinal and case-sensitive.
        /// </summary>
        private Dictionary<string, string> _dictionaryKeyValues = new Dictionary<string, string>();

        #endregion
        #region Constructors

        public InsightResponseCustomData()
        {
        }
        /// <summary>
        /// Copies each pair into this instance's own dictionary, so later changes to either object
        /// do not affect the other.
        /// </summary>
        public InsightResponseCustomData(InsightResponseCustomData copyFrom)
        {
            foreach (KeyValuePair<string, string> pair in copyFrom._dictionaryKeyValues)
            {
                _dictionaryKeyValues[pair.Key] = pair.Value;
            }
        }

        #endregion
        #region Static Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion
        #region Private Static Members

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 5);
        /// <summary>
        /// Keys and values are drawn with at least one character, up to the same limits ValidateKey
        /// and ValidateValue apply.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomKey = new EnglishStringRandomizeParameter(RandomizeCustomKeyKey, RandomizeStringCase.Unknown, 1, MaxKeyLength);
        private static readonly RandomizeParameter RandomizeCustomValue = new EnglishStringRandomizeParameter(RandomizeCustomValueKey, RandomizeStringCase.Unknown, 1, MaxValueLength);

        private static string ValidateKey(string key)
        {
            return ValidateString(key, MaxKeyLength);
        }
        private static string ValidateValue(string value)
        {
            return ValidateString(value, MaxValueLength);
        }
        /// <summary>
        /// A null input becomes an empty string, so callers always get a non-null result. For
        /// example, "  abcdef " with maxLength 3 trims to "abcdef" and is then cut to "abc".
        /// </summary>
        private static string ValidateString(string data, int maxLength)
        {
            string returnData = data ?? string.Empty;
            returnData = returnData.Trim();
            if (returnData.Length > maxLength)
            {
                returnData = returnData.Substring(0, maxLength);
            }
            return returnData;
        }

        #endregion
        #region ICloneable Members

        public object Clone()
        {
            return new InsightResponseCustomData(this);
        }

        #endregion
        #region Object Overrides

        public override string ToString()
        {
            JsonObject jsonObject;
            Write(out jsonObject);
            return jsonObject.ToString();
        }

        #endregion
        #region IJsonWriter Members

        /// <summary>
        /// Method: Write
        /// Serializes the InsightResponseCustomData into json
        /// </summary>
        /// <param name="writer">out: json object representing the InsightResponseCustomData</param>
        public void Write(out JsonObject writer)
        {
            // Gathers the pairs first so that an empty set can be written as JsonObject.Null
            // instead of an empty object.
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            Write(dictionary);
            if (0 < dictionary.Count)
            {
                writer = new JsonObject(dictionary);
            }
            else
            {
                writer = JsonObject.Null;
            }
        }

        #endregion
        #region IJsonReader Members

        /// <summary>
        /// Method: Read
        /// Deserializes json into an InsightResponseCustomData object
        /// </summary>
        /// <param name="reader">required: json object to create the InsightResponseCustomData from</param>
        public void Read(JsonObject reader)
        {
            // Clearing first means the result holds only what this JSON supplies, even when the
            // input has no dictionary.
            Clear();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            if (dictionary != null && 0 < dictionary.Count)
            {
                foreach (KeyValuePair<string, JsonObject> pair in dictionary)
                {
                    // Keys " a" and "a" both validate to "a", so only the value read last is kept.
                    string key = ValidateKey(pair.Key);
                    string value = ValidateValue(pair.Value.StringObject);
                    _dictionaryKeyValues[key] = value;
                }
            }
        }

        #endregion
        #region IEquatable<InsightResponseCustomData> Members

        /// <summary>
        /// This compares counts first and then looks up each key, so the order of entries does not
        /// matter. Values are compared ordinally. A null other gives false.
        /// </summary>
        public bool Equals(InsightResponseCustomData other)
        {
            bool returnEquals = other != null && Count.Equals(other.Count);
            if (returnEquals)
            {
                if (0 < Count)
                {
                    string otherValue;
                    foreach (KeyValuePair<string, string> pair in _dictionaryKeyValues)
                    {
                        returnEquals = other._dictionaryKeyValues.TryGetValue(pair.Key, out otherValue) && string.Equals(otherValue, pair.Value, System.StringComparison.Ordinal);
                        if (!returnEquals)
                        {
                            break;
                        }
                    }
                }
            }
            return returnEquals;
        }

        #endregion
        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();

            // The number of pairs comes from RandomizeCount unless parameters supplies another
            // setting. A key drawn twice overwrites itself, so Count can end up lower than count.
            byte count = RandomizeUtility.RandomByte(parameters, RandomizeCount);
            for (byte i = 0; i < count; i++)
            {
                string key = ValidateKey(RandomizeUtility.RandomString(parameters, RandomizeCustomKey));
                string value = ValidateValue(RandomizeUtility.RandomString(parameters, RandomizeCustomValue));
                _dictionaryKeyValues[key] = value;
            }
        }

		#endregion
		#region Public Methods

		/// <summary>
		/// The lookup key is not trimmed, so " a" does not find an entry stored as "a". A null or
		/// empty key, or a missing one, gives null.
		/// </summary>
		public string GetCustomValue(string key)
		{
			string returnValue = null;
			if (!string.IsNullOrEmpty(key))
			{
				_dictionaryKeyValues.TryGetValue(key, out returnValue);
			}
			return returnValue;
		}

		#endregion
		#region Internal Methods

		internal void Clear()
		{
			_dictionaryKeyValues.Clear();
		}
        internal bool Add(string key, string value)
        {
            // A whitespace-only key passes this check and is then stored under the empty key once
            // ValidateKey trims it.
            if (string.IsNullOrEmpty(key)) { throw new ArgumentNullException("key"); }

            key = ValidateKey(key);
            value = ValidateValue(value);

            // New keys are accepted only while there are fewer than 32 entries, but an existing
            // key can always be replaced. With 32 entries, adding "x" returns false unless "x" is
            // already present, in which case its value is updated and true is returned.
            bool returnAdded = _dictionaryKeyValues.Count < MaxKeyLength || _dictionaryKeyValues.ContainsKey(key);
            if (returnAdded)
            {
                _dictionaryKeyValues[key] = value;
            }

            return returnAdded;
        }
        /// <summary>
        /// Writes into the caller's dictionary without clearing it, so an entry already there under
        /// the same key is overwritten by this object's value.
        /// </summary>
        internal  void Write(IDictionary<string, JsonObject> dictionary)
        {
            foreach (KeyValuePair<string, string> pair in _dictionaryKeyValues)
            {
                dictionary[pair.Key] = new JsonObject(pair.Value);
            }
        }

		#endregion
	}
}
