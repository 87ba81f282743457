/*
 * Converts lists and arrays to a JSON array and back, handing every element to the serializer of
 * the manager's SubTypeManager at depth + 1. Reading caps the element count at MaxCount. It then
 * builds either a real array of the declared element type or a generic List of the element type.
 * That List's int-capacity constructor is looked up once per element type and cached under
 * _lockObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerArray : JsonSerializerBase<IList>
    {
        /// <summary>
        /// Cached List&lt;subType&gt;(int) constructors, keyed by element type; every read and
        /// write of this map happens inside a lock on _lockObject.
        /// </summary>
        private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();
        private object _lockObject = new object();

        public override bool CanHandle(SerializationManager manager)
        {
            return SerializationManager.IsList(manager.Type);
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "array";
        }

        protected override JsonObject CreateJsonObject(object objectList, int depth, SerializationManager manager)
        {
            IList ilist = (IList)objectList;
            int count = ilist.Count;
            object entry;
            int nextDepth = depth + 1;
            SerializationManager subManager = manager.SubTypeManager;
            IJsonSerializer subSerializer = subManager.Serializer;
            // Each element's serializer result is added as it comes, including a null return, so
            // positions in the JSON array stay matched to positions in the source list.
            IList<JsonObject> ret = new List<JsonObject>(count);
            for (int i = 0; i < count; ++i)
            {
                entry = ilist[i];
                ret.Add(subSerializer.Serialize(entry, nextDepth, subManager));
            }
            return new JsonObject(ret);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            IList<JsonObject> jsonArray = json.ArrayObject;
            object ret = null;
            if (jsonArray != null)
            {
                int min;
                SerializationManager subManager = manager.SubTypeManager;
                IJsonSerializer subSerializer = subManager.Serializer;
                Type subType = subManager.Type;
                Type managerType = manager.Type;
                int nextDepth = depth + 1;
                // JSON entries beyond MaxCount are dropped from the end: 10 entries with MaxCount
                // 4 yield the first 4 elements.
                min = Math.Min(jsonArray.Count, manager.MaxCount);
                // A declared array type gets an array of exactly min slots of its element type;
                // any other list type gets a List<subType>, whatever concrete list type
                // manager.Type names.
                if (managerType.IsArray)
                {
                    Array array = Array.CreateInstance(managerType.GetElementType(), min);
                    for (int i = 0; i < min; ++i)
                    {
                        array.SetValue(subSerializer.Deserialize(jsonArray[i], nextDepth, subManager), i);
                    }
                    ret = array;
                }
                else
                {
                    ConstructorInfo constructor;
                    IList listResult;
                    lock (_lockObject)
                    {
                        if (!_dictionaryConstructors.TryGetValue(subType, out constructor))
                        {
                            Type listType = typeof(List<>).MakeGenericType(subType);
                            constructor = listType.GetConstructor(new Type[] { typeof(int) });
                            // Caching stops once 0x7FFF element types are stored; a type seen
                            // after that still gets its constructor, but it is looked up again on
                            // every call.
                            if (_dictionaryConstructors.Count < 0x7FFF)
                            {
                                _dictionaryConstructors[subType] = constructor;
                            }
                        }
                    }
                    // The constructor is invoked outside the lock, with min as the initial
                    // capacity.
                    listResult = (IList)constructor.Invoke(new object[] { min });
                    for (int i = 0; i < min; ++i)
                    {
                        listResult.Add(subSerializer.Deserialize(jsonArray[i], nextDepth, subManager));
                    }
                    ret = listResult;
                }
            }
            // Null when the JSON value holds no array.
            return ret;
        }
    }
}
