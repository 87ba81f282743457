// Nested dictionaries and arrays, constants and small helpers of the partial class JsonObject
// that the Hawk back-end data objects (022/084) call.
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Common.Core.IO
{
    public partial class JsonObject
    {
        public static readonly JsonObject One = new JsonObject(1L);
        public static readonly JsonObject Json_true = new JsonObject(true);
        public static readonly JsonObject Json_false = new JsonObject(false);

        /// <summary>A number, or Null when the value is missing.</summary>
        public JsonObject(long? value)
        {
            _object = value;
            _objectType = value.HasValue ? ObjectType.Integer : ObjectType.Null;
        }

        public JsonObject(float? value)
        {
            _object = value;
            _objectType = value.HasValue ? ObjectType.Float : ObjectType.Null;
        }

        public JsonObject(double? value)
        {
            _object = value;
            _objectType = value.HasValue ? ObjectType.Float : ObjectType.Null;
        }

        public bool IsStringAndHasLength => IsString && !string.IsNullOrEmpty(StringObject);

        /// <summary>The address written as 4 or 16 bytes; null when the value is not binary.</summary>
        public System.Net.IPAddress IPAddressObject => BinaryObject is byte[] bytes && (bytes.Length == 4 || bytes.Length == 16) ? new System.Net.IPAddress(bytes) : null;

        public MivoRia.Common.Core.Web.IPAddressStruct IPAddressStruct => BinaryObject is byte[] bytes ? new MivoRia.Common.Core.Web.IPAddressStruct(bytes) : default;

        /// <summary>A JSON array of the numbers; an empty or null input gives a Null JsonObject, as for lists.</summary>
        public static JsonObject ConvertArrayToJsonObject(int[] array) => 0 < (array?.Length ?? 0) ? new JsonObject(System.Array.ConvertAll(array, v => new JsonObject((long)v))) : new JsonObject();

        public static JsonObject ConvertArrayToJsonObject(double[] array) => 0 < (array?.Length ?? 0) ? new JsonObject(System.Array.ConvertAll(array, v => new JsonObject(v))) : new JsonObject();

        /// <summary>Like ParseSafe, handing the format error to the caller (null when the text parsed).</summary>
        public int ParseSafe(string data, out System.Exception exception)
        {
            exception = null;
            try { return Parse(data, StringType.Any, true); }
            catch (System.Exception e) when (e is JsonObjectException || e is System.FormatException || e is System.OverflowException || e is System.ArgumentException)
            {
                exception = e;
                SetNullObjectType();
                return -1;
            }
        }

        /// <summary>Reads each entry into a new TValue stored under the value's own Key, merged into the given dictionary (not cleared).</summary>
        public static void ConvertJsonObjectToDictionary<TKey, TValue>(JsonObject json, IDictionary<TKey, TValue> dictionary) where TValue : class, IJsonReader, MivoRia.Common.Interfaces.Core.IKey, new()
        {
            if (json?.DictionaryObject == null || dictionary == null) return;
            foreach (var kvp in json.DictionaryObject)
            {
                var value = new TValue();
                value.Read(kvp.Value);
                dictionary[(TKey)value.Key] = value;
            }
        }

        /// <summary>Adds a new dictionary under the key and returns it for filling.</summary>
        public static IDictionary<string, JsonObject> GetJsonDictionaryForWriting(IDictionary<string, JsonObject> parent, string key)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            parent[key] = new JsonObject(dictionary);
            return dictionary;
        }

        /// <summary>The dictionary under the key, or null when there is none.</summary>
        public static IDictionary<string, JsonObject> GetJsonDictionaryForReading(IDictionary<string, JsonObject> parent, string key)
        {
            return parent != null && parent.TryGetValue(key, out var value) ? value?.DictionaryObject : null;
        }

        public static IList<JsonObject> GetJsonArrayForWriting(IDictionary<string, JsonObject> parent, string key)
        {
            var list = new List<JsonObject>();
            parent[key] = new JsonObject(list);
            return list;
        }

        public static IList<JsonObject> GetJsonArrayForReading(IDictionary<string, JsonObject> parent, string key)
        {
            return parent != null && parent.TryGetValue(key, out var value) ? value?.ArrayObject : null;
        }

        public IList<JsonObject> GetJsonArrayForWriting(string key) => GetJsonArrayForWriting(DictionaryObject, key);

        public IList<JsonObject> GetJsonArrayForReading(string key) => GetJsonArrayForReading(DictionaryObject, key);

        /// <summary>Empties a dictionary or array value; other values are left as they are.</summary>
        public void Clear()
        {
            if (IsDictionary) DictionaryObject?.Clear();
            else if (IsByteDictionary) ByteDictionaryObject?.Clear();
            else if (IsArray) ArrayObject?.Clear();
        }

        public static IDictionary<string, JsonObject> ToJsonDictionary(IJsonWriterDictionary item)
        {
            var dictionary = new Dictionary<string, JsonObject>();
            item.Write(dictionary);
            return dictionary;
        }

        /// <summary>How a record's keys are written (WriteBson with a key option).</summary>
        public enum KeyOption { Required, AlwaysWrite }

        public static void WriteBson<T>(T data, System.IO.BinaryWriter writer, bool writeVersion, KeyOption keyOption) where T : IJsonWriterDictionary
        {
            WriteBson(data, writer, writeVersion);
        }

        /// <summary>The byte-keyed dictionary a record writes, as one JsonObject.</summary>
        public static JsonObject ToJsonByteDictionary(IJsonWriterByteDictionary item)
        {
            var dictionary = new Dictionary<byte, JsonObject>(item.DictionaryCapacity);
            item.Write(dictionary);
            return new JsonObject(dictionary);
        }

        /// <summary>The MessagePack bytes of the value (the binary form; asMessagePack is kept for callers).</summary>
        public byte[] ToByteArray(bool asMessagePack = true)
        {
            using var stream = new System.IO.MemoryStream();
            using (var writer = new System.IO.BinaryWriter(stream))
            {
                WriteMessagePack(writer);
            }
            return stream.ToArray();
        }

        /// <summary>The records of a JSON array text, each read by its dictionary (or JsonObject) reader.</summary>
        public static List<T> FromJsonArray<T>(string json) where T : class, new()
        {
            var jsonArray = new JsonObject();
            jsonArray.Parse(json);
            var list = new List<T>();
            foreach (JsonObject item in jsonArray.ArrayObject ?? new List<JsonObject>())
            {
                var t = new T();
                if (t is IJsonReaderDictionary reader) reader.Read(item.DictionaryObject ?? new Dictionary<string, JsonObject>());
                else if (t is IJsonReader jsonReader) jsonReader.Read(item);
                list.Add(t);
            }
            return list;
        }

        /// <summary>Drops the white space outside string literals of a JSON text.</summary>
        public static string RemoveWhiteSpacesInJson(string json)
        {
            if (string.IsNullOrEmpty(json)) return json;
            var output = new StringBuilder(json.Length);
            bool inString = false, escaped = false;
            foreach (var c in json)
            {
                if (inString)
                {
                    output.Append(c);
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                }
                else if (c == '"')
                {
                    inString = true;
                    output.Append(c);
                }
                else if (!char.IsWhiteSpace(c))
                {
                    output.Append(c);
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// With asJson the JSON text; without it a string value is given bare (no quotes or
        /// escapes) and any other value as its JSON text.
        /// </summary>
        public string ToString(bool asJson)
        {
            return !asJson && IsString ? StringObject : ToString();
        }

        /// <summary>Each item as a dictionary with upper- or lower-case keys (its WriteWithKeyCasing).</summary>
        public static JsonObject ConvertListToJsonObject<T>(IList<T> list, bool upperCase) where T : BaseVersionedData
        {
            if (null == list || 0 == list.Count) return new JsonObject();
            var jsonList = new List<JsonObject>(list.Count);
            foreach (T item in list)
            {
                var dictionary = new Dictionary<string, JsonObject>();
                item.WriteWithKeyCasing(dictionary, upperCase);
                jsonList.Add(new JsonObject(dictionary));
            }
            return new JsonObject(jsonList);
        }

        /// <summary>The reverse of ConvertListToJsonObject(list, upperCase); an existing list is cleared first.</summary>
        public static void ConvertJsonObjectToList<T>(JsonObject json, ref List<T> list, bool upperCase) where T : BaseVersionedData, new()
        {
            list?.Clear();
            IList<JsonObject> jsonList = json?.ArrayObject;
            if (null == jsonList || 0 == jsonList.Count) return;
            list ??= new List<T>(jsonList.Count);
            foreach (JsonObject item in jsonList)
            {
                var t = new T();
                t.ReadWithKeyCasing(item.DictionaryObject ?? new Dictionary<string, JsonObject>(), upperCase);
                list.Add(t);
            }
        }
    }

    /// <summary>The nested-dictionary helpers of JsonObject called on a dictionary.</summary>
    public static class JsonDictionaryExtensions
    {
        public static IDictionary<string, JsonObject> GetJsonDictionaryForWriting(this IDictionary<string, JsonObject> parent, string key) => JsonObject.GetJsonDictionaryForWriting(parent, key);

        public static IDictionary<string, JsonObject> GetJsonDictionaryForReading(this IDictionary<string, JsonObject> parent, string key) => JsonObject.GetJsonDictionaryForReading(parent, key);

        public static IList<JsonObject> GetJsonArrayForWriting(this IDictionary<string, JsonObject> parent, string key) => JsonObject.GetJsonArrayForWriting(parent, key);

        public static IList<JsonObject> GetJsonArrayForReading(this IDictionary<string, JsonObject> parent, string key) => JsonObject.GetJsonArrayForReading(parent, key);

        /// <summary>The record's generated (SerializationLinker) JSON written into / read from the dictionary.</summary>
        public static void SerializeJson<T>(this IDictionary<string, JsonObject> writer, T instance) => SerializationLinker<T>.SerializeJson(instance, writer);

        public static T DeserializeJson<T>(this IDictionary<string, JsonObject> reader, ref T instance) => SerializationLinker<T>.DeserializeJson(reader, ref instance);
    }

    /// <summary>The MessagePack record helpers of JsonObject called on the record or on the stream.</summary>
    public static class JsonRecordExtensions
    {
        public static void WriteBson<T>(this T data, System.IO.BinaryWriter writer, bool writeVersion = false, int capacityHint = 0) where T : IJsonWriterDictionary => JsonObject.WriteBson(data, writer, writeVersion, capacityHint);

        public static void ReadBson<T>(this T data, System.IO.BinaryReader reader, bool readVersion = false) where T : IJsonReaderDictionary => JsonObject.ReadBson(data, reader, readVersion);

        public static void WriteByteBson<T>(this T data, System.IO.BinaryWriter writer, bool writeVersion = false, int capacityHint = 0) where T : IJsonWriterByteDictionary => JsonObject.WriteByteBson(data, writer, writeVersion, capacityHint);

        public static void ReadByteBson<T>(this T data, System.IO.BinaryReader reader, bool readVersion = false) where T : IJsonReaderByteDictionary => JsonObject.ReadByteBson(data, reader, readVersion);

        public static void WriteBson<T>(this System.IO.BinaryWriter writer, T data) where T : IJsonWriterDictionary => JsonObject.WriteBson(data, writer);

        public static void ReadBson<T>(this System.IO.BinaryReader reader, T data) where T : IJsonReaderDictionary => JsonObject.ReadBson(data, reader);

        public static void ConvertJsonObjectToList<T>(this JsonObject json, ref List<T> list) where T : class, IJsonReader, new() => JsonObject.ConvertJsonObjectToList(json, ref list);

        public static void ConvertJsonObjectToList<T>(this JsonObject json, ref List<T> list, bool upperCase) where T : BaseVersionedData, new() => JsonObject.ConvertJsonObjectToList(json, ref list, upperCase);
    }
}
