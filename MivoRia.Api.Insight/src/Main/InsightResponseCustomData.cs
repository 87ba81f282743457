using MivoRia.Api.Insight.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Api.Insight.Main
{   /// <summary>
    /// Custom data to be sent from the Server to the Client
    /// </summary>
    public class InsightResponseCustomData : ICloneable, IEquatable<InsightResponseCustomData>, IJsonReaderWriter, IRandomize
    {   /// <summary>
        /// Current version of this object
        /// </summary>
        public const byte CurrentVersionValue = 0x01;

        /// <summary>
        /// Key for the randomization version
        /// </summary>
        public const string RandomizeVersionKey = "InsightResponseCustomData.Version";
 
        /// <summary>
        /// Key for the randomization of the count
        /// </summary>
        public const string RandomizeCountKey = "InsightResponseCustomData.Count";
       
        /// <summary>
        /// Key for the randomization of the custom key name
        /// </summary>
        public const string RandomizeCustomKeyKey = "InsightResponseCustomData.CustomKey";
 
        /// <summary>
        /// Key for the randomization of the custom key value
        /// </summary>
        public const string RandomizeCustomValueKey = "InsightResponseCustomData.CustomValue";

        /// <summary>
        /// Maximum items
        /// </summary>
        private const byte MaxItems = 32;
       
        /// <summary>
        /// Maximum key length
        /// </summary>
        private const int MaxKeyLength = 32;

        /// <summary>
        /// Maximum value length
        /// </summary>
        private const int MaxValueLength = 255;

        /// <summary>
        /// Randomization parameter for the Version
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        
        /// <summary>
        /// Randomization parameter for the custom key data count
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 5);
       
        /// <summary>
        /// Randomization paramter for the custom key
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomKey = new EnglishStringRandomizeParameter(RandomizeCustomKeyKey, RandomizeStringCase.Any, 1, MaxKeyLength);
       
        /// <summary>
        /// Randomization paramter for the custom key value
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomValue = new EnglishStringRandomizeParameter(RandomizeCustomValueKey, RandomizeStringCase.Any, 1, MaxValueLength);

        /// <summary>
        /// Custom Data
        /// </summary>
        private Dictionary<string, string> _dictionaryKeyValues = new Dictionary<string, string>();

        /// <summary>
        /// Number of custom key value
        /// </summary>
        public byte Count
        {
            get
            {
                // Truncates to byte. Add caps new keys at 32, so in that path the count stays well
                // under 256.
                return (byte)_dictionaryKeyValues.Count;
            }
        }

        /// <summary>
        /// All custom keys
        /// </summary>
        public string[] CustomKeys
        {
            get
            {
                // Returns null rather than an empty array when there are no entries, so callers
                // must check for null.
                string[] customKeys = null;
                if (Count > 0)
                {
                    customKeys = _dictionaryKeyValues.Keys.ToArray();
                }
                return customKeys;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public InsightResponseCustomData()
            : base()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public InsightResponseCustomData(InsightResponseCustomData copyFrom)
            : this()
        {   foreach (KeyValuePair<string, string> pair in copyFrom._dictionaryKeyValues)
            {   _dictionaryKeyValues[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Return the relevant parameters for this version
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        
        /// <summary>
        /// Validate a key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string ValidateKey(string key)
        {   return ValidateString(key, MaxKeyLength);
        }
        
        /// <summary>
        /// Validate a value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ValidateValue(string value)
        {   return ValidateString(value, MaxValueLength);
        }
        
        /// <summary>
        /// Clean up the string data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        private static string ValidateString(string data, int maxLength)
        {   string validate = data ?? string.Empty;
            // Trims before truncating, so surrounding whitespace does not use up the length
            // budget. With a limit of 32, "  abc  " becomes "abc", and a 40-character key keeps
            // its first 32 characters.
            validate = validate.Trim();
            // Different raw keys can become the same key after trimming or truncation. The later
            // one then overwrites the earlier one in the dictionary.
            if (validate.Length > maxLength)
            {   validate = validate.Substring(0, maxLength);
            }
            return validate;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {   return new InsightResponseCustomData(this);
        }

        /// <summary>
        /// To Json String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {   JsonObject writer;
            // With no entries this produces the text of JsonObject.Null, not an empty object.
            Write(out writer);
            return writer.ToString();
        }

        /// <summary>
        /// Write to the writer
        /// </summary>
        /// <param name="writer"></param>
        public void Write(out JsonObject writer)
        {   IDictionary<string, JsonObject> dictionaryWriter = new Dictionary<string, JsonObject>();
            Write(dictionaryWriter);
            // An empty set is written as Null. InsightResponseData checks IsNull and then leaves
            // the "c" key out of the header.
            if (dictionaryWriter.Count > 0)
            {   writer = new JsonObject(dictionaryWriter);
            }
            else
            {   writer = JsonObject.Null;
            }
        }

        /// <summary>
        /// Read from the reader
        /// </summary>
        /// <param name="reader"></param>
        public void Read(JsonObject reader)
        {   Clear();
            // Read clears first, so entries from earlier reads never survive into the parsed
            // result.
            IDictionary<string, JsonObject> dictionaryReader = reader.DictionaryObject;
            if (dictionaryReader != null && dictionaryReader.Count > 0)
            {   foreach (KeyValuePair<string, JsonObject> pair in dictionaryReader)
                {   string key = ValidateKey(pair.Key);
                    // Each value is read as a string and passes through the same trim and length
                    // rules as Add. A 300-character value keeps 255 characters.
                    string value = ValidateValue(pair.Value.StringObject);
                    _dictionaryKeyValues[key] = value;
                }
            }
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(InsightResponseCustomData other)
        {   bool equals = other != null && Count.Equals(other.Count);
            // Keys are unique, so equal counts plus every key matching is enough to prove both
            // sets are identical. Values are compared ordinally and case-sensitively.
            if (equals && Count > 0)
            {   foreach (KeyValuePair<string, string> pair in _dictionaryKeyValues)
                {   string otherValue;
                    equals = (other._dictionaryKeyValues.TryGetValue(pair.Key, out otherValue) && String.Equals(otherValue, pair.Value, StringComparison.Ordinal));
                    if (!equals)
                    {   break;
                    }
                }
            }           
            return equals;
        }
        
        /// <summary>
        /// Randomize
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {   Clear();
            RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The default range is 1 to 5. Keys can collide after validation, so Count may end up
            // below the number drawn.
            byte count = RandomizeUtility.RandomByte(parameters, RandomizeCount);
            for (byte index = 0; index < count; ++index)
            {   string key = ValidateKey(RandomizeUtility.RandomString(parameters, RandomizeCustomKey));
                string value = ValidateValue(RandomizeUtility.RandomString(parameters, RandomizeCustomValue));
                _dictionaryKeyValues[key] = value;
            }
        }

        /// <summary>
        /// Get a Custom Value
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetCustomValue(string key)
        {   string value = null;
            // A null or empty key returns null without a lookup. A missing key also returns null.
            if (!String.IsNullOrEmpty(key))
            {   _dictionaryKeyValues.TryGetValue(key, out value);
            }
            return value;
        }

        /// <summary>
        /// Clear out all data
        /// </summary>
        internal void Clear()
        {   _dictionaryKeyValues.Clear();
        }

        /// <summary>
        /// Add a custom value
        /// Internal to the library, not to be used directly by the user
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        internal bool Add(string key, string value)
        {   if (String.IsNullOrEmpty(key))
            {   throw new ArgumentNullException("key");
            }
            // The empty check runs before trimming, so only null and "" are rejected here.
            key = ValidateKey(key);
            value = ValidateValue(value);
            // A key that is already present is always replaced, even when the set is full. A new
            // key is accepted only while fewer than 32 entries exist. Otherwise nothing is stored
            // and false is returned.
            bool valid = _dictionaryKeyValues.Count < MaxKeyLength || _dictionaryKeyValues.ContainsKey(key);
            if (valid)
            {   _dictionaryKeyValues[key] = value;
            }
            return valid;
        }

        /// <summary>
        /// Write the data into the dictionary for Container classes to handle
        /// Internal to the library, not to be used directly by the user
        /// </summary>
        /// <param name="dictionary"></param>
        internal void Write(IDictionary<string, JsonObject> dictionary)
        {   foreach (KeyValuePair<string, string> pair in _dictionaryKeyValues)
            {   dictionary[pair.Key] = new JsonObject(pair.Value);
            }
        }
    }
}
