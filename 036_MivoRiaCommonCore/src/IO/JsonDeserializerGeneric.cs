/*
 * Wraps a keyed collection of JsonObject values and offers typed lookups by key. The collection
 * comes from a dictionary, from a parsed JsonObject, or from bytes read into one. The scalar
 * getters go through GetInternal or GetInternalNullable, which pass a per-type static delegate
 * that pulls the value out and fall back to the caller's default when the key is missing. The
 * collection getters first call PrepareDictionary, PrepareList or PrepareArray, which either
 * settle the result outright and return true, or allocate an empty target and return false so the
 * caller fills it. Nested objects go through DeserializeObject and struct elements through
 * DeserializeStruct.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Key is the lookup key type of the underlying dictionary; InitializeFromJson only handles
    /// string-like or byte keys when wrapping.
    /// </summary>
    public class JsonDeserializerGeneric<Key>
    {
        #region Constants

        /// <summary>
        /// Key under which the whole JsonObject is stored when a string-keyed instance is built
        /// with wrapInDictionary set.
        /// </summary>
        public const string WrappedDictionary = "object";
        /// <summary>
        /// Key used instead of WrappedDictionary when the instance is not string-keyed and
        /// wrapInDictionary is set.
        /// </summary>
        public const byte WrappedByteDictionary = 0;

        #endregion

        #region Static

        /// <summary>
        /// A string value is first read as hex text; any exception from that conversion makes it
        /// fall back to the object's BinaryObject, as non-string values do directly.
        /// </summary>
        private static JsonValueGetter<byte[]> BinaryJsonValueGetter = (JsonObject j) =>
        {
            byte[] binary;

            // Only string values are tried as hex, so a value already held as binary skips the
            // conversion attempt.
            if (j.IsString)
            {
                try
                {
                    binary = StringUtility.ConvertHexStringToByteArray(j.StringObject);
                }
                catch (Exception)
                {
                    // Catching every exception means malformed hex never escapes; the raw
                    // BinaryObject is returned instead.
                    binary = j.BinaryObject;
                }
            }
            else
            {
                binary = j.BinaryObject;
            }

            return binary;
        };

        private static JsonValueGetter<bool> BoolJsonValueGetter = (JsonObject j) => j.BooleanObject;

        private static JsonValueGetter<DateTime> DateTimeJsonValueGetter = (JsonObject j) => j.DateTimeObject;

        private static JsonValueGetter<long> IntJsonValueGetter = (JsonObject j) => j.IntegerObject;

        private static JsonValueGetter<ulong> UIntJsonValueGetter = (JsonObject j) => j.UnsignedIntegerObject;

        private static JsonValueGetter<double> FloatJsonValueGetter = (JsonObject j) => j.FloatObject;

        private static JsonValueGetter<string> StringJsonValueGetter = (JsonObject j) => j.StringObject;

        private static JsonValueGetter<TimeSpan> TimeSpanJsonValueGetter = (JsonObject j) => j.TimeSpanObject;

        /// <summary>
        /// Yields null for non-string values and for strings that IPAddress.TryParse rejects, since
        /// TryParse leaves the out value null on failure.
        /// </summary>
        private static JsonValueGetter<IPAddress?> IPAddressJsonValueGetter = (JsonObject j) =>
        {
            IPAddress? ipAddress = null;
            if (j.IsString)
            {
                IPAddress.TryParse(j.StringObject, out ipAddress);
            }
            return ipAddress;
        };

        private static JsonValueGetter<IPAddressStruct?> IPAddressStructJsonValueGetter = (JsonObject j) =>
        {
            IPAddressStruct? ipAddress = null;

            if (j.IsString)
            {
                IPAddressStruct.TryParse(j.StringObject, out ipAddress);
            }

            return ipAddress;
        };

        private static JsonValueGetter<IPAddressStruct?> IPAddressStructJsonValueGetterWithWhitespaceCheck = (JsonObject j) =>
        {
            IPAddressStruct? ipAddress = null;

            if (j.IsString)
            {
                var stringValue = j.StringObject.Trim();
                if (!string.IsNullOrEmpty(stringValue))
                {
                    var whitespaceIndex = stringValue.IndexOf(' ');
                    // The index is greater than zero only when a space follows some text; after
                    // Trim a leading space cannot occur, so -1 (no space) leaves the string whole.
                    if (0 < whitespaceIndex)
                    {
                        stringValue = stringValue.Substring(0, whitespaceIndex);
                    }

                    IPAddressStruct.TryParse(stringValue, out ipAddress);
                }
            }

            return ipAddress;
        };

        #endregion

        #region Fields and Properties

        /// <summary>
        /// Every lookup reads this field. It can be the same object as the parsed JsonObject's own
        /// dictionary, because InitializeFromJson casts rather than copies.
        /// </summary>
        private IDictionary<Key, JsonObject> _dictionary;
        public IDictionary<Key, JsonObject> Dictionary
        {
            get
            {
                return _dictionary;
            }
            set
            {
                // A null assignment becomes an empty dictionary, so later TryGetValue calls never
                // run on null when set through this property.
                _dictionary = value ?? new Dictionary<Key, JsonObject>();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Goes through the Dictionary setter, so passing null yields an empty, usable instance.
        /// </summary>
        public JsonDeserializerGeneric(IDictionary<Key, JsonObject> dictionary)
        {
            Dictionary = dictionary;
        }

        /// <summary>
        /// Parses a binary-encoded JsonObject from the byte array and then treats it like the
        /// JsonObject constructor does.
        /// </summary>
        public JsonDeserializerGeneric(byte[] bytes, bool wrapInDictionary = false)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                JsonObject json = new JsonObject();
                BinaryReader reader = new BinaryReader(stream);
                // The reader is not disposed here; disposing the MemoryStream at the end of the
                // using block ends its use.
                json.Read(reader);
                InitializeFromJson(json, wrapInDictionary);
            }
        }

        public JsonDeserializerGeneric(JsonObject json, bool wrapInDictionary = false)
        {
            InitializeFromJson(json, wrapInDictionary);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Missing keys and JSON null both return defaultValue; any other value goes through the
        /// JsonObject's BooleanObject.
        /// </summary>
        public bool GetBool(Key key, bool defaultValue = false)
        {
            return GetInternal(key, BoolJsonValueGetter, defaultValue);
        }

        /// <summary>
        /// Unlike GetBool, a key that is present with a JSON null value returns null rather than
        /// defaultValue; see GetInternalNullable.
        /// </summary>
        public bool? GetBoolNullable(Key key, bool? defaultValue = null)
        {
            return GetInternalNullable(key, BoolJsonValueGetter, defaultValue);
        }

        /// <summary>
        /// The value is read as a long and passed to MathUtility.ValidateByte with the byte bounds
        /// before being returned as a byte. The same pattern holds for the other narrow integer
        /// getters below.
        /// </summary>
        public byte GetByte(Key key, byte defaultValue = 0)
        {
            return MathUtility.ValidateByte(GetInternal(key, IntJsonValueGetter, defaultValue), byte.MaxValue, byte.MinValue);
        }

        public byte? GetByteNullable(Key key, byte? defaultValue = null)
        {
            return (byte?)GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        public sbyte GetSByte(Key key, sbyte defaultValue = 0)
        {
            return MathUtility.ValidateSByte(GetInternal(key, IntJsonValueGetter, defaultValue), sbyte.MaxValue, sbyte.MinValue);
        }

        public sbyte? GetSByteNullable(Key key, sbyte? defaultValue = null)
        {
            return (sbyte?)GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        public short GetShort(Key key, short defaultValue = 0)
        {
            return MathUtility.ValidateShort(GetInternal(key, IntJsonValueGetter, defaultValue), short.MaxValue, short.MinValue);
        }

        public short? GetShortNullable(Key key, short? defaultValue = null)
        {
            return (short?)GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        public ushort GetUShort(Key key, ushort defaultValue = 0)
        {
            return MathUtility.ValidateUShort(GetInternal(key, IntJsonValueGetter, defaultValue), ushort.MaxValue, ushort.MinValue);
        }

        public ushort? GetUShortNullable(Key key, ushort? defaultValue = null)
        {
            return (ushort?)GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        public int GetInt(Key key, int defaultValue = 0)
        {
            return MathUtility.ValidateInt(GetInternal(key, IntJsonValueGetter, defaultValue), int.MaxValue, int.MinValue);
        }

        public int? GetIntNullable(Key key, int? defaultValue = null)
        {
            return (int?)GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        public uint GetUInt(Key key, uint defaultValue = 0)
        {
            return MathUtility.ValidateUInt(GetInternal(key, IntJsonValueGetter, defaultValue), uint.MaxValue, uint.MinValue);
        }

        public uint? GetUIntNullable(Key key, uint? defaultValue = null)
        {
            return (uint?)GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        public long GetLong(Key key, long defaultValue = 0)
        {
            return GetInternal(key, IntJsonValueGetter, defaultValue);
        }

        public long? GetLongNullable(Key key, long? defaultValue = null)
        {
            return GetInternalNullable(key, IntJsonValueGetter, defaultValue);
        }

        /// <summary>
        /// Reads through UnsignedIntegerObject rather than IntegerObject, so it does not share the
        /// signed path the smaller integer getters use.
        /// </summary>
        public ulong GetULong(Key key, ulong defaultValue = 0)
        {
            return GetInternal(key, UIntJsonValueGetter, defaultValue);
        }

        public ulong? GetULongNullable(Key key, ulong? defaultValue = null)
        {
            return GetInternalNullable(key, UIntJsonValueGetter, defaultValue);
        }

        /// <summary>
        /// The default argument is the zero DateTime, returned for a missing key or a JSON null
        /// value.
        /// </summary>
        public DateTime GetDateTime(Key key, DateTime defaultValue = new DateTime())
        {
            return GetInternal(key, DateTimeJsonValueGetter, defaultValue);
        }

        public DateTime? GetDateTimeNullable(Key key, DateTime? defaultValue = null)
        {
            return GetInternalNullable(key, DateTimeJsonValueGetter, defaultValue);
        }

        public TimeSpan GetTimeSpan(Key key, TimeSpan defaultValue = new TimeSpan())
        {
            return GetInternal(key, TimeSpanJsonValueGetter, defaultValue);
        }

        public TimeSpan? GetTimeSpanNullable(Key key, TimeSpan? defaultValue = null)
        {
            return GetInternalNullable(key, TimeSpanJsonValueGetter, defaultValue);
        }

        /// <summary>
        /// Returns defaultValue for a missing key or JSON null, and null for a present string that
        /// does not parse.
        /// </summary>
        public IPAddress GetIPAddress(Key key, IPAddress? defaultValue = null)
        {
            return GetInternal(key, IPAddressJsonValueGetter, defaultValue, true);
        }

        /// <summary>
        /// doWhitespaceCheck selects the getter that trims and drops everything after the first
        /// space before parsing.
        /// </summary>
        public IPAddressStruct? GetIPAddressStructNullable(Key key, IPAddressStruct? defaultValue = null, bool doWhitespaceCheck = false)
        {
            return GetInternal(key, doWhitespaceCheck ? IPAddressStructJsonValueGetterWithWhitespaceCheck : IPAddressStructJsonValueGetter, defaultValue, true);
        }

        /// <summary>
        /// Reads the value as a double through FloatObject and passes it to
        /// MathUtility.ValidateFloat with the float bounds.
        /// </summary>
        public float GetFloat(Key key, float defaultValue = 0)
        {
            return MathUtility.ValidateFloat(GetInternal(key, FloatJsonValueGetter, defaultValue), float.MaxValue, float.MinValue);
        }

        public float? GetFloatNullable(Key key, float? defaultValue = null)
        {
            return (float?)GetInternalNullable(key, FloatJsonValueGetter, defaultValue);
        }

        public double GetDouble(Key key, double defaultValue = 0)
        {
            return GetInternal(key, FloatJsonValueGetter, defaultValue);
        }

        public double? GetDoubleNullable(Key key, double? defaultValue = null)
        {
            return GetInternalNullable(key, FloatJsonValueGetter, defaultValue);
        }

        /// <summary>
        /// See BinaryJsonValueGetter: strings are tried as hex first.
        /// </summary>
        public byte[] GetBinary(Key key, byte[] defaultValue = null)
        {
            return GetInternal(key, BinaryJsonValueGetter, defaultValue, true);
        }

        public string GetString(Key key, string defaultValue = null)
        {
            return GetInternal(key, StringJsonValueGetter, defaultValue, true);
        }

        /// <summary>
        /// Returns the stored JsonObject as is, including one that represents JSON null; only a
        /// missing key yields defaultValue.
        /// </summary>
        public JsonObject GetJsonObject(Key key, JsonObject defaultValue = null)
        {
            JsonObject jsonObject;
            if (_dictionary.TryGetValue(key, out jsonObject))
            {
                return jsonObject;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Deserializes only values that are non-null and hold a string-keyed or byte-keyed
        /// dictionary; any other present value returns defaultValue instead of throwing.
        /// </summary>
        public T GetObject<T>(Key key, T defaultValue = null) where T : class, IJsonReaderDictionary, new()
        {
            JsonObject json;
            if (_dictionary.TryGetValue(key, out json))
            {
                return !json.IsNull && (json.IsDictionary || json.IsByteDictionary) ? DeserializeObject<T>(json) : defaultValue;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A true result from PrepareDictionary means the out dictionary is already final, either
        /// the default, null or an empty one, so nothing is filled.
        /// </summary>
        public void GetDictionaryWithObjects<Value>(Key key, out Dictionary<string, Value> dictionary, Dictionary<string, Value> defaultValue = null, bool useNullDictionaryIfEmpty = true) where Value : class, new()
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if (PrepareDictionary<Value>(key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty))
            {
                return;
            }

            // Dictionary.Add throws on a duplicate key, although keys from a source string
            // dictionary are already distinct.
            foreach (var item in jsonDictionary)
            {
                dictionary.Add(item.Key, DeserializeObject<Value>(item.Value));
            }
        }

        /// <summary>
        /// The result key is taken from each deserialized value's Key property, not from the JSON
        /// key. The (TKey)(object) cast throws InvalidCastException when that property's runtime
        /// type is not TKey. Two values with the same Key make Add throw.
        /// </summary>
        public void GetDictionaryWithObjects<TKey, TValue>(Key name, out Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> defaultValue = null, bool useNullDictionaryIfEmpty = true) where TValue : class, IKey, IJsonReaderDictionary, new()
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if (PrepareDictionary(name, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty))
            {
                return;
            }

            foreach (var item in jsonDictionary)
            {
                var value = DeserializeObject<TValue>(item.Value);
                dictionary.Add((TKey)(object)value.Key, value);
            }
        }

        /// <summary>
        /// The JSON value is a flat list of alternating key and value entries. For example, [3,
        /// {…}, 7, {…}] gives two entries, keyed 3 and 7. A missing or empty list leaves the out
        /// dictionary null, or empty when useNullDictionaryIfEmpty is false.
        /// </summary>
        public void GetDictionaryWithObjects<Value>(Key key, out Dictionary<byte, Value> dictionary, bool useNullDictionaryIfEmpty = true) where Value : class, new()
        {
            var list = GetDictionaryAsList(key, out dictionary, useNullDictionaryIfEmpty);

            int count = list?.Count ?? 0;
            // count is zero when GetDictionaryAsList returned no list, so the loop is skipped and
            // the null or empty dictionary is left as is.
            for (int i = 0; i < count; i += 2)
            {
                // The stored long is narrowed with an unchecked cast, so a key of 300 becomes 44
                // as a byte.
                dictionary.Add((byte)list[i].IntegerObject, DeserializeObject<Value>(list[i + 1]));
            }
        }

        /// <summary>
        /// Same pairwise layout as the byte-keyed overload. The extra count check only repeats what
        /// the loop condition already ensures.
        /// </summary>
        public void GetDictionaryWithObjects<Value>(Key key, out Dictionary<short, Value> dictionary, bool useNullDictionaryIfEmpty = true) where Value : class, new()
        {
            var list = GetDictionaryAsList(key, out dictionary, useNullDictionaryIfEmpty);

            int count = list?.Count ?? 0;
            if (0 < count)
            {
                for (int i = 0; i < count; i += 2)
                {
                    dictionary.Add((short)list[i].IntegerObject, DeserializeObject<Value>(list[i + 1]));
                }
            }
        }

        public void GetDictionaryWithObjects<Value>(Key key, out Dictionary<int, Value> dictionary, bool useNullDictionaryIfEmpty = true) where Value : class, new()
        {
            var list = GetDictionaryAsList(key, out dictionary, useNullDictionaryIfEmpty);

            int count = list?.Count ?? 0;
            for (int i = 0; i < count; i += 2)
            {
                dictionary.Add((int)list[i].IntegerObject, DeserializeObject<Value>(list[i + 1]));
            }
        }

        public void GetDictionaryWithObjects<Value>(Key key, out Dictionary<long, Value> dictionary, bool useNullDictionaryIfEmpty = true) where Value : class, new()
        {
            var list = GetDictionaryAsList(key, out dictionary, useNullDictionaryIfEmpty);

            int count = list?.Count ?? 0;
            for (int i = 0; i < count; i += 2)
            {
                dictionary.Add(list[i].IntegerObject, DeserializeObject<Value>(list[i + 1]));
            }
        }

        /// <summary>
        /// Values are taken through StringObject with no type check, so non-string JSON values
        /// depend on how JsonObject converts them.
        /// </summary>
        public void GetDictionary(Key key, out Dictionary<string, string> dictionary, Dictionary<string, string> defaultValue = null, bool useNullDictionaryIfEmpty = true)
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if (PrepareDictionary<string>(key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty))
            {
                return;
            }

            foreach (var item in jsonDictionary)
            {
                dictionary.Add(item.Key, item.Value.StringObject);
            }
        }

        /// <summary>
        /// The TypeCode is worked out once outside the loop, and every value is converted with
        /// Convert.ChangeType to that primitive type.
        /// </summary>
        public void GetDictionary<Value>(Key key, out Dictionary<string, Value> dictionary, Dictionary<string, Value> defaultValue = null, bool useNullDictionaryIfEmpty = true) where Value : struct
        {
            IDictionary<string, JsonObject> jsonDictionary;

            if (PrepareDictionary<Value>(key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty))
            {
                return;
            }

            var type = typeof(Value);
            var typeCode = Type.GetTypeCode(type);

            foreach (var item in jsonDictionary)
            {
                dictionary.Add(item.Key, (Value)DeserializeStruct(item.Value, typeCode, type.Name));
            }
        }

        /// <summary>
        /// Same alternating key and value list as GetDictionaryWithObjects, but values are
        /// converted as primitives through DeserializeStruct. Repeated keys overwrite rather than
        /// throw, because the fill uses the indexer.
        /// </summary>
        public void GetDictionaryFromList<Value>(Key key, out Dictionary<byte, Value> dictionary) where Value : struct
        {
            PopulateDictionaryFromList(key, out dictionary, (JsonObject json) => (byte)json.IntegerObject);
        }

        public void GetDictionaryFromList<Value>(Key key, out Dictionary<short, Value> dictionary) where Value : struct
        {
            PopulateDictionaryFromList(key, out dictionary, (JsonObject json) => (short)json.IntegerObject);
        }

        public void GetDictionaryFromList<Value>(Key key, out Dictionary<int, Value> dictionary) where Value : struct
        {
            PopulateDictionaryFromList(key, out dictionary, (JsonObject json) => (int)json.IntegerObject);
        }

        public void GetDictionaryFromList<Value>(Key key, out Dictionary<long, Value> dictionary) where Value : struct
        {
            PopulateDictionaryFromList(key, out dictionary, (JsonObject json) => json.IntegerObject);
        }

        /// <summary>
        /// Reads a string-keyed JSON dictionary and parses each key with short.Parse. A key that is
        /// not numeric throws FormatException, and one that is out of range throws
        /// OverflowException.
        /// </summary>
        public void GetDictionary(Key key, out Dictionary<short, string> dictionary)
        {
            PopulateDictionaryFromDictionary(key, out dictionary, (string jsonKey) => short.Parse(jsonKey), (JsonObject jsonValue) => jsonValue.StringObject);
        }

        public void GetDictionary(Key key, out Dictionary<int, string> dictionary)
        {
            PopulateDictionaryFromDictionary(key, out dictionary, (string jsonKey) => int.Parse(jsonKey), (JsonObject jsonValue) => jsonValue.StringObject);
        }

        public void GetDictionary(Key key, out Dictionary<long, string> dictionary)
        {
            PopulateDictionaryFromDictionary(key, out dictionary, (string jsonKey) => long.Parse(jsonKey), (JsonObject jsonValue) => jsonValue.StringObject);
        }

        /// <summary>Reads the list of objects under the key; false when the key held no list (the default was taken).</summary>
        public bool GetListWithObjects<Value>(Key key, out List<Value> list, List<Value> defaultValue = null, int? maxCount = null, bool useNullListIfEmpty = true) where Value : class, new()
        {
            IList<JsonObject> jsonList;
            if (PrepareList(key, out list, defaultValue, out jsonList, useNullListIfEmpty))
            {
                return false;
            }

            int count = jsonList.Count;
            // maxCount trims the result only when it is positive and smaller than the list. For
            // example, maxCount 3 on five items keeps the first three, while 0 or a negative value
            // keeps all five.
            if (maxCount.HasValue && count > maxCount.Value && maxCount.Value > 0)
            {
                count = maxCount.Value;
            }
            for (int i = 0; i < count; i++)
            {
                list.Add(DeserializeObject<Value>(jsonList[i]));
            }
            return true;
        }

        /// <summary>
        /// Same flow and maxCount rule as GetListWithObjects, with each element read through
        /// StringObject.
        /// </summary>
        public void GetStringList(Key key, out List<string> list, List<string> defaultValue = null, int? maxCount = null, bool useNullListIfEmpty = true)
        {
            IList<JsonObject> jsonList;
            if (PrepareList(key, out list, defaultValue, out jsonList, useNullListIfEmpty))
            {
                return;
            }

            int count = jsonList.Count;
            if (maxCount.HasValue && count > maxCount.Value && maxCount.Value > 0)
            {
                count = maxCount.Value;
            }
            for (int i = 0; i < count; i++)
            {
                list.Add(jsonList[i].StringObject);
            }
        }

        /// <summary>
        /// An empty JSON array gives null unless useNullListIfEmpty is false; see PrepareList.
        /// </summary>
        public void GetList<Value>(Key key, out List<Value> list, List<Value> defaultValue = null, bool useNullListIfEmpty = true) where Value : struct
        {
            IList<JsonObject> jsonList;
            if (PrepareList(key, out list, defaultValue, out jsonList, useNullListIfEmpty))
            {
                return;
            }

            var type = typeof(Value);
            var typeCode = Type.GetTypeCode(type);
            foreach (var jsonObject in jsonList)
            {
                list.Add((Value)DeserializeStruct(jsonObject, typeCode, type.Name));
            }
        }

        /// <summary>
        /// Unlike GetList, there is no flag for empty input: PrepareArray returns null for an empty
        /// JSON array and defaultValue only when the key is missing.
        /// </summary>
        public void GetArray<Value>(Key key, out Value[] array, Value[] defaultValue = null) where Value : struct
        {
            IList<JsonObject> jsonList;
            if (PrepareArray(key, out array, defaultValue, out jsonList))
            {
                return;
            }

            var type = typeof(Value);
            var typeCode = Type.GetTypeCode(type);
            int count = jsonList.Count;
            for (int i = 0; i < count; i++)
            {
                // array already has exactly jsonList.Count slots from PrepareArray, so indexes 0
                // to Count-1 fill it completely.
                array[i] = (Value)DeserializeStruct(jsonList[i], typeCode, type.Name);
            }
        }

        /// <summary>
        /// Elements that are JSON null become null entries, since DeserializeObject returns null
        /// for them.
        /// </summary>
        public void GetArrayWithObjects<Value>(Key key, out Value[] array, Value[] defaultValue = null) where Value : class, new()
        {
            IList<JsonObject> jsonList;
            if (PrepareArray(key, out array, defaultValue, out jsonList))
            {
                return;
            }

            int count = jsonList.Count;
            for (int i = 0; i < count; i++)
            {
                array[i] = DeserializeObject<Value>(jsonList[i]);
            }
        }

        /// <summary>
        /// Unlike GetObject, no shape check is made. A JSON null value returns null rather than
        /// defaultValue, and unsupported types throw from DeserializeObject.
        /// </summary>
        public T Get<T>(Key key, T defaultValue = null) where T : class, new()
        {
            JsonObject jsonObject;
            if (_dictionary.TryGetValue(key, out jsonObject))
            {
                return DeserializeObject<T>(jsonObject);
            }

            return defaultValue;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// JsonValueGetter extracts a typed value from one JsonObject; JsonKeyGetter turns a JSON
        /// dictionary key string into a typed key.
        /// </summary>
        private delegate T JsonValueGetter<T>(JsonObject jsonObject);
        private delegate T JsonKeyGetter<T>(string jsonKey);

        /// <summary>
        /// Chooses the backing dictionary: a new one holding the whole json under a fixed key, or
        /// the json's own string-keyed or byte-keyed dictionary. Anything else throws.
        /// </summary>
        private void InitializeFromJson(JsonObject json, bool wrapInDictionary)
        {
            if (wrapInDictionary)
            {
                _dictionary = new Dictionary<Key, JsonObject>();
                // The check is true for string keys, but also for object, since string is
                // assignable to object. Every other Key type takes the byte branch.
                if (typeof(Key).IsAssignableFrom(typeof(string)))
                {
                    ((IDictionary<string, JsonObject>)_dictionary).Add(WrappedDictionary, json);
                }
                else
                {
                    ((IDictionary<byte, JsonObject>)_dictionary).Add(WrappedByteDictionary, json);
                }
            }
            else if (json.IsDictionary)
            {
                // The cast throws InvalidCastException when the JSON's dictionary key type does
                // not match Key.
                _dictionary = (IDictionary<Key, JsonObject>)json.DictionaryObject;
            }
            else if (json.IsByteDictionary)
            {
                _dictionary = (IDictionary<Key, JsonObject>)json.ByteDictionaryObject;
            }
            else
            {
                throw new JsonDeserializerException("Unable to deserialize JSON because it is not a dictionary.");
            }
        }

        /// <summary>
        /// allowNull has no effect on the result here. Missing keys and JSON nulls both yield
        /// defaultValue, and other values go through the getter.
        /// </summary>
        private T GetInternal<T>(Key key, JsonValueGetter<T> getter, T defaultValue, bool allowNull = false)
        {
            JsonObject jsonObject;
            if (_dictionary.TryGetValue(key, out jsonObject))
            {
                if (jsonObject.IsNull)
                {
                    return defaultValue;
                }
                return getter(jsonObject);
            }
            return defaultValue;
        }

        /// <summary>
        /// A present JSON null maps to null, while a missing key maps to defaultValue. Callers can
        /// thereby tell "explicitly null" from "absent" when they pass a non-null default.
        /// </summary>
        private T? GetInternalNullable<T>(Key key, JsonValueGetter<T> getter, T? defaultValue) where T : struct
        {
            JsonObject jsonObject;
            if (_dictionary.TryGetValue(key, out jsonObject))
            {
                if (jsonObject.IsNull)
                {
                    return null;
                }
                return getter(jsonObject);
            }
            return defaultValue;
        }

        /// <summary>
        /// String-keyed shortcut that forwards to the two-type overload.
        /// </summary>
        private bool PrepareDictionary<Value>(Key key, out Dictionary<string, Value> dictionary, Dictionary<string, Value> defaultValue, out IDictionary<string, JsonObject> jsonDictionary, bool useNullDictionaryIfEmpty = true)
        {
            return PrepareDictionary<string, Value>(key, out dictionary, defaultValue, out jsonDictionary, useNullDictionaryIfEmpty);
        }

        /// <summary>
        /// Returns true when the out dictionary is final: a missing key, a null entry, or
        /// JsonObject values reused as is. It returns false with a new empty dictionary when the
        /// caller must convert each entry. Values that are not dictionaries throw.
        /// </summary>
        private bool PrepareDictionary<TKey, TValue>(Key key, out Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> defaultValue, out IDictionary<string, JsonObject> jsonDictionary, bool useNullDictionaryIfEmpty = true)
        {
            jsonDictionary = null;

            JsonObject json;
            // For a missing key, useNullDictionaryIfEmpty decides whether a null defaultValue
            // stays null or becomes an empty dictionary.
            if (!_dictionary.TryGetValue(key, out json))
            {
                if (useNullDictionaryIfEmpty)
                {
                    dictionary = defaultValue;
                }
                else
                {
                    dictionary = defaultValue ?? new Dictionary<TKey, TValue>();
                }

                return true;
            }
            else if (json == null)
            {
                // This branch is taken only for a stored C# null reference. A JsonObject that
                // represents JSON null is not caught here and falls to the throw below, unless it
                // reports IsDictionary.
                dictionary = useNullDictionaryIfEmpty ? null : new Dictionary<TKey, TValue>();

                return true;
            }
            else if (json.IsDictionary)
            {
                jsonDictionary = json.DictionaryObject as IDictionary<string, JsonObject>;

                // When the caller asks for JsonObject values, the source dictionary is returned
                // through an as cast rather than copied. That cast gives null if the runtime types
                // differ.
                if (typeof(TValue) == typeof(JsonObject))
                {
                    dictionary = jsonDictionary as Dictionary<TKey, TValue>;
                    return true;
                }
                else
                {
                    dictionary = new Dictionary<TKey, TValue>();
                    return false;
                }
            }
            throw new JsonDeserializerException(string.Format(CultureInfo.InvariantCulture, "Failed to convert item \"{0}\" to a dictionary.", key));
        }

        /// <summary>
        /// Same contract as PrepareDictionary for lists, with one addition: a present but empty
        /// array is settled here as null or empty, according to useNullListIfEmpty.
        /// </summary>
        private bool PrepareList<Value>(Key key, out List<Value> list, List<Value> defaultValue, out IList<JsonObject> jsonList, bool useNullListIfEmpty = true)
        {
            jsonList = null;

            JsonObject json;
            if (!_dictionary.TryGetValue(key, out json))
            {
                if (useNullListIfEmpty)
                {
                    list = defaultValue;
                }
                else
                {
                    list = defaultValue ?? new List<Value>();
                }
                return true;
            }
            else if (json == null)
            {
                list = useNullListIfEmpty ? null : new List<Value>();
                return true;
            }
            else if (json.IsArray)
            {
                jsonList = json.ArrayObject;
                int count = jsonList.Count;
                if (0 < count)
                {
                    if (typeof(Value) == typeof(JsonObject))
                    {
                        list = jsonList as List<Value>;
                        return true;
                    }
                    else
                    {
                        // The capacity is set to the source count so that adding every element
                        // never grows the list.
                        list = new List<Value>(jsonList.Count);
                        return false;
                    }
                }
                else
                {
                    list = useNullListIfEmpty ? null : new List<Value>();
                    return true;
                }

            }
            throw new JsonDeserializerException(string.Format(CultureInfo.InvariantCulture, "Failed to convert item \"{0}\" to a list.", key));
        }

        /// <summary>
        /// Array form of PrepareList without the empty flag. A null entry and an empty array both
        /// give a null array, and a missing key gives defaultValue.
        /// </summary>
        private bool PrepareArray<Value>(Key key, out Value[] array, Value[] defaultValue, out IList<JsonObject> jsonList)
        {
            jsonList = null;

            JsonObject json;
            if (!_dictionary.TryGetValue(key, out json))
            {
                array = defaultValue;
                return true;
            }
            else if (json == null)
            {
                array = null;
                return true;
            }
            else if (json.IsArray)
            {
                jsonList = json.ArrayObject;
                int count = jsonList.Count;
                if (0 < count)
                {
                    if (typeof(Value) == typeof(JsonObject))
                    {
                        var list = jsonList as List<Value>;
                        // When Value is JsonObject, the elements are copied straight into a new
                        // array with no conversion.
                        array = list.ToArray();
                        return true;
                    }
                    else
                    {
                        array = new Value[jsonList.Count];
                        return false;
                    }
                }
                else
                {
                    array = null;
                    return true;
                }
            }
            throw new JsonDeserializerException(string.Format(CultureInfo.InvariantCulture, "Failed to convert item \"{0}\" to an array.", key));
        }

        /// <summary>
        /// JSON null, or a null argument, returns null before any instance is created. Otherwise
        /// one new T is created and filled by the first matching reader interface.
        /// </summary>
        public T DeserializeObject<T>(JsonObject value) where T : class, new()
        {
            if (value?.IsNull ?? true)
            {
                return null;
            }
            T retVal = new T();
            IJsonReaderByteDictionary byteDictionary;
            IJsonReaderDictionary dictionary;
            IJsonReader standard;

            // The byte-dictionary reader is preferred only when the JSON actually holds a byte
            // dictionary. Otherwise the next interface is tried.
            if ((byteDictionary = retVal as IJsonReaderByteDictionary) != null && value.IsByteDictionary)
            {
                byteDictionary.Read(value.ByteDictionaryObject);
            }
            else if ((dictionary = retVal as IJsonReaderDictionary) != null && value.IsDictionary)
            {
                dictionary.Read(value.DictionaryObject);
            }
            else if ((standard = retVal as IJsonReader) != null)
            {
                // IJsonReader is the fallback for any JSON shape and receives the whole JsonObject
                // rather than an inner dictionary.
                standard.Read(value);
            }
            else
            {
                throw new JsonDeserializerException(string.Format(CultureInfo.InvariantCulture, "Unable to deserialize class {0}. It does not implement IJsonReaderByteDictionary, IJsonReaderDictionary, or IJsonReader.", typeof(T).Name));
            }
            return retVal;
        }

        /// <summary>
        /// Converts the JsonObject's raw Value to the primitive type given by typeCode.
        /// Convert.ChangeType throws when the value cannot be converted, for example a non-numeric
        /// string to Int32.
        /// </summary>
        private object DeserializeStruct(JsonObject jsonObject, TypeCode typeCode, String typeName)
        {
            if (jsonObject == null)
            {
                throw new JsonDeserializerException(string.Format(CultureInfo.InvariantCulture, "Unable to deserialize struct {0}. Encountered a null JsonObject when expecting a numeric value or boolean.", typeName));
            }

            var innerValue = jsonObject.Value;
            return Convert.ChangeType(innerValue, typeCode);
        }

        /// <summary>
        /// Reads the value under key as a flat list of alternating key and value entries. The out
        /// dictionary is set up for the caller, and the list is returned for pairing, or null when
        /// PrepareList settled the result.
        /// </summary>
        private IList<JsonObject> GetDictionaryAsList<Tkey, TValue>(Key key, out Dictionary<Tkey, TValue> dictionary, bool useNullDictionaryIfEmpty = true)
        {
            List<object> list;
            IList<JsonObject> jsonList;

            // Requesting List<object> means PrepareList never takes its JsonObject shortcut, so a
            // non-empty array always returns false with jsonList set.
            if (PrepareList(key, out list, null, out jsonList))
            {
                dictionary = useNullDictionaryIfEmpty ? null : new Dictionary<Tkey, TValue>();
            }
            else
            {
                // The capacity is one more than the list length, which exceeds the number of
                // pairs, so filling the dictionary never resizes it.
                dictionary = new Dictionary<Tkey, TValue>(jsonList.Count + 1);
            }

            return jsonList;
        }

        /// <summary>
        /// Builds the value converter once from TValue's TypeCode and hands it to the general
        /// overload.
        /// </summary>
        private void PopulateDictionaryFromList<TKey, TValue>(Key key, out Dictionary<TKey, TValue> dictionary, JsonValueGetter<TKey> getKey) where TValue : struct
        {
            var type = typeof(TValue);
            var typeCode = Type.GetTypeCode(type);

            PopulateDictionaryFromList(key, out dictionary, getKey, (JsonObject json) => (TValue)DeserializeStruct(json, typeCode, type.Name));
        }

        /// <summary>
        /// Reads entries pairwise: index i holds the key and i+1 the value. For example, a list [1,
        /// 10, 2, 20] gives {1: 10, 2: 20}.
        /// </summary>
        private void PopulateDictionaryFromList<TKey, TValue>(Key key, out Dictionary<TKey, TValue> dictionary, JsonValueGetter<TKey> getKey, JsonValueGetter<TValue> getValue, bool useNullDictionaryIfEmpty = true)
        {
            var list = GetDictionaryAsList(key, out dictionary, useNullDictionaryIfEmpty);
            if (dictionary != null)
            {
                int count = list?.Count ?? 0;
                for (int i = 0; i < count; i += 2)
                {
                    // The indexer is used instead of Add, so a repeated key keeps its last value
                    // instead of throwing.
                    dictionary[getKey(list[i])] = getValue(list[i + 1]);
                }
            }
        }

        /// <summary>
        /// Converts each string key with getKey and each value with getValue. PrepareDictionary
        /// settles a missing key or a null entry first, with no default dictionary.
        /// </summary>
        private void PopulateDictionaryFromDictionary<TKey, TValue>(Key key, out Dictionary<TKey, TValue> dictionary, JsonKeyGetter<TKey> getKey, JsonValueGetter<TValue> getValue, bool useNullDictionaryIsEmpty = true)
        {
            IDictionary<string, JsonObject> jsonDictionary;
            if (PrepareDictionary<TKey, TValue>(key, out dictionary, null, out jsonDictionary, useNullDictionaryIsEmpty))
            {
                return;
            }

            foreach (var item in jsonDictionary)
            {
                // Two JSON keys that parse to the same number, such as "1" and "01", collapse to
                // one entry; the later one in enumeration order wins.
                dictionary[getKey(item.Key)] = getValue(item.Value);
            }
        }

        #endregion
    }
}
