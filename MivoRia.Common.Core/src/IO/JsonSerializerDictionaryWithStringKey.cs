/*
 * Handles dictionaries whose key type is string by mapping them onto a JSON object. Keys become
 * property names directly, and only values go through the value sub-manager's serializer. Reading
 * takes entries in the JSON dictionary's enumeration order, up to MaxCount, into a
 * Dictionary<string, valueType>. That dictionary's constructor is cached per value type under
 * _lockObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerDictionaryWithStringKey : JsonSerializerBase<IDictionary>
    {
        private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();
        private object _lockObject = new object();

        public override bool CanHandle(SerializationManager manager)
        {
            // && short-circuits, so SubTypeKeyManager is consulted only for dictionary types; the
            // assignability test passes only when the key type is string.
            return SerializationManager.IsDictionary(manager.Type) && typeof(string).IsAssignableFrom(manager.SubTypeKeyManager.Type);
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "map";
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override JsonObject CreateJsonObject(object objectDictionary, int depth, SerializationManager manager)
        {
            IDictionary dictionary = (IDictionary)objectDictionary;
            int count = dictionary.Count;
            int nextDepth = depth + 1;
            SerializationManager subValueManager = manager.SubTypeValueManager;
            IJsonSerializer valueSerializer = subValueManager.Serializer;
            IDictionary<string, JsonObject> stringDictionary = new Dictionary<string, JsonObject>(count);
            string key;
            foreach (DictionaryEntry entry in dictionary)
            {
                // The cast relies on CanHandle having admitted only string-keyed dictionaries.
                key = (string)entry.Key;
                // A null returned for a value is stored as a null under its key, so the key itself
                // is still written.
                stringDictionary[key] = valueSerializer.Serialize(entry.Value, nextDepth, subValueManager);
            }
            return new JsonObject(stringDictionary);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            IDictionary<string, JsonObject> jsonDictionary = json.DictionaryObject;
            IDictionary ret = null;
            if (jsonDictionary != null)
            {
                int min, index;
                SerializationManager valueManager = manager.SubTypeValueManager;
                IJsonSerializer valueSerializer = valueManager.Serializer;
                Type valueType = valueManager.Type;
                ConstructorInfo constructor;
                int nextDepth = depth + 1;
                lock (_lockObject)
                {
                    if (!_dictionaryConstructors.TryGetValue(valueType, out constructor))
                    {
                        Type type = typeof(Dictionary<,>).MakeGenericType(typeof(string), valueType);
                        constructor = type.GetConstructor(new Type[] { typeof(int) });
                        if (_dictionaryConstructors.Count < 0x7FFF)
                        {
                            _dictionaryConstructors[valueType] = constructor;
                        }
                    }
                }
                min = Math.Min(jsonDictionary.Count, manager.MaxCount);
                ret = (IDictionary)constructor.Invoke(new object[] { min >> 1});
                index = 0;
                foreach (KeyValuePair<string, JsonObject> pair in jsonDictionary)
                {
                    // The indexer stores each entry, overwriting rather than throwing if a key
                    // were seen twice.
                    ret[pair.Key] = valueSerializer.Deserialize(pair.Value, nextDepth, valueManager);
                    ++index;
                    // The counter is checked after each insert: with MaxCount 2 and 5 entries,
                    // reading stops after the second.
                    if (index >= min)
                    {
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
