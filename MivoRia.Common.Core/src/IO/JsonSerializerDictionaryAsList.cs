/*
 * Writes any dictionary as a flat JSON array of alternating key and value entries, each converted
 * by the key or value sub-manager's serializer, so keys of any type can be stored. Reading pairs
 * the entries back up in order and caps the number of pairs at MaxCount. It builds a Dictionary of
 * the key and value sub-types through an int-capacity constructor cached per type pair under
 * _lockObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerDictionaryAsList : JsonSerializerBase<IDictionary>
    {
        IDictionary<Tuple<Type, Type>, ConstructorInfo> _dictionaryConstructors = new Dictionary<Tuple<Type, Type>, ConstructorInfo>();
        object _lockObject = new object();

        public override bool CanHandle(SerializationManager manager)
        {
            return SerializationManager.IsDictionary(manager.Type);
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
            SerializationManager subKeyManager = manager.SubTypeKeyManager;
            SerializationManager subValueManager = manager.SubTypeValueManager;
            IJsonSerializer keySerializer = subKeyManager.Serializer;
            IJsonSerializer valueSerializer = subValueManager.Serializer;
            // Two entries per pair: a dictionary {"a":1,"b":2} becomes ["a",1,"b",2].
            IList<JsonObject> list = new List<JsonObject>(count << 1);
            foreach (DictionaryEntry entry in dictionary)
            {
                list.Add(keySerializer.Serialize(entry.Key, nextDepth, subKeyManager));
                list.Add(valueSerializer.Serialize(entry.Value, nextDepth, subValueManager));
            }
            return new JsonObject(list);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            IList<JsonObject> jsonArray = json.ArrayObject;
            IDictionary ret = null;
            if (jsonArray != null)
            {
                int count;
                SerializationManager keyManager = manager.SubTypeKeyManager;
                SerializationManager valueManager = manager.SubTypeValueManager;
                IJsonSerializer keySerialzier = keyManager.Serializer;
                IJsonSerializer valueSerializer = valueManager.Serializer;
                Type keyType = keyManager.Type;
                Type valueType = valueManager.Type;
                ConstructorInfo constructor;
                int nextDepth = depth + 1;
                // Tuple compares its components, so the same key and value types hit the same
                // cache entry.
                Tuple<Type, Type> typeTuple = new Tuple<Type, Type>(keyType, valueType);
                lock (_lockObject)
                {
                    if (!_dictionaryConstructors.TryGetValue(typeTuple, out constructor))
                    {
                        Type type = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
                        constructor = type.GetConstructor(new Type[] { typeof(int) });
                        if (_dictionaryConstructors.Count < 0x7FFF)
                        {
                            _dictionaryConstructors[typeTuple] = constructor;
                        }
                    }
                }
                // The limit is twice MaxCount entries, widened to long before the shift so a large
                // MaxCount cannot overflow int, then clamped to int.MaxValue. Example: MaxCount 3
                // with 10 JSON entries gives count 6, that is three pairs.
                count = Math.Min(jsonArray.Count, (int)Math.Min(int.MaxValue, (long)manager.MaxCount << 1));
                ret = (IDictionary)constructor.Invoke(new object[] { count + 1 });
                // Steps by 2: entry i is a key and entry i + 1 is its value.
                for (int i = 0; i < count; i += 2)
                {
                    // Dictionary.Add throws on a key that is already present, so a repeated key in
                    // the JSON stops the read with an exception.
                    ret.Add(keySerialzier.Deserialize(jsonArray[i], nextDepth, keyManager), valueSerializer.Deserialize(jsonArray[i + 1], nextDepth, valueManager));
                }
            }
            return ret;
        }
    }
}
