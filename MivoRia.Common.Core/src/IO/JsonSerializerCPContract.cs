/*
 * Serializes classes carrying a CP contract attribute as a JSON dictionary keyed by each member's
 * byte key, with each value written by that member's own serializer. Key 0 holds the class key: on
 * write, the member with key 0 takes manager.ClassKey instead of a field value. On read, that key
 * switches to the manager of the concrete class before any object is built. Objects come from a
 * cached parameterless constructor, or an existing instance can be filled through the public
 * four-argument Deserialize.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerCPContract : JsonSerializerBase<object>
    {
        /// <summary>
        /// Static lock that guards the per-instance constructor cache below.
        /// </summary>
        static private object _lockObject = new object();
        private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();

        /// <summary>
        /// A separate overload, not an override of the base Deserialize. A missing JSON value
        /// yields null. An explicit JSON null is read as an empty dictionary, so every member gets
        /// its Default, either on a new object or on the given value.
        /// </summary>
        public object Deserialize(JsonObject json, int depth, SerializationManager manager, object value)
        {
            if (json == null)
            {
                return null;
            }
            if (json.IsNull)
            {
                return GetValueFromJsonObject(new JsonObject(new Dictionary<string, JsonObject>()), depth, manager, value);
            }
            return GetValueFromJsonObject(json, depth, manager, value);
        }

        public override bool CanHandle(SerializationManager manager)
        {
            return SerializationManager.GetCPContractAttribute(manager.Type) != null;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return manager.Type.Name;
        }

        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            IDictionary<byte, JsonObject> byteDictionaryObject;
            IList<SerializationManager> listMemberManagers = manager.ListMemberManagers;
            int count = listMemberManagers.Count;
            int nextDepth = depth + 1;
            // Capacity 2 * count + 1 for the member entries.
            byteDictionaryObject = new Dictionary<byte, JsonObject>(2 * count + 1);
            {
                object memberValue;
                JsonObject json;
                SerializationManager member;
                byte key;
                for (int index = 0; index < count; ++index)
                {
                    member = listMemberManagers[index];
                    key = member.Key;
                    // Key 0 carries the class key rather than a field value, letting the reader
                    // pick the concrete class.
                    if (key == (byte)0)
                    {
                        memberValue = manager.ClassKey;
                    }
                    else
                    {
                        memberValue = member.GetValue(value);
                    }
                    json = member.Serializer.Serialize(memberValue, nextDepth, member);
                    // Members whose serializer returns null, such as optional members equal to
                    // their default, are left out of the dictionary.
                    if (json != null)
                    {
                        byteDictionaryObject[member.Key] = json;
                    }
                }
            }
            return new JsonObject(byteDictionaryObject);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return GetValueFromJsonObject(json, depth, manager, null);
        }

        private object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager, object ret)
        {
            // When the JSON holds no byte dictionary, ret comes back unchanged: null, or the
            // caller's instance.
            IDictionary<byte, JsonObject> attributes = json.ByteDictionaryObject;
            if (attributes != null)
            {
                SerializationManager member;
                ConstructorInfo constructor;
                IList<SerializationManager> listMemberManagers;
                int count;
                int nextDepth = depth + 1;
                JsonObject secondaryJson;
                object memberValue;
                JsonObject classKeyJson;
                // When a class key is present, the manager is replaced by the one registered for
                // that key, so that class's type and member list are used. An unknown key throws
                // CPDataSerializerException.
                if (attributes.TryGetValue((byte)0, out classKeyJson))
                {
                    manager = SerializationManager.GetByClassKey((byte)classKeyJson.IntegerObject);
                    if (manager == null)
                    {
                        throw new CPDataSerializerException(string.Format("Unable to deserialize class with key {0}.", classKeyJson.IntegerObject));
                    }
                }
                byte key;
                Type type = manager.Type;
                listMemberManagers = manager.ListMemberManagers;
                count = listMemberManagers.Count;
                // A new object is built only when no instance was supplied; constructors are
                // cached per type, with the same 0x7FFF cap as the other serializers.
                if (ret == null)
                {
                    lock (_lockObject)
                    {
                        if (!_dictionaryConstructors.TryGetValue(type, out constructor))
                        {
                            constructor = type.GetConstructor(Type.EmptyTypes);
                            if (_dictionaryConstructors.Count < 0x7FFF)
                            {
                                _dictionaryConstructors[type] = constructor;
                            }
                        }
                    }
                    // Requires a public parameterless constructor on the type; without one
                    // GetConstructor yields null and this call cannot succeed.
                    ret = constructor.Invoke(null);
                }
                for (int index = 0; index < count; ++index)
                {
                    member = listMemberManagers[index];
                    key = member.Key;
                    // Key 0 is skipped on read, since it only selected the manager.
                    if (key != (byte)0)
                    {
                        if (attributes.TryGetValue(key, out secondaryJson))
                        {
                            memberValue = member.Serializer.Deserialize(secondaryJson, nextDepth, member);
                        }
                        else
                        {
                            // A member absent from the JSON is set to member.Default rather than
                            // left untouched, so a supplied instance keeps no earlier value for
                            // it.
                            memberValue = member.Default;
                        }
                        member.SetValue(ret, memberValue);
                    }
                }
            }
            return ret;
        }

    }
}
