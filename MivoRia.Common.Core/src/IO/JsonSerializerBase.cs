/*
 * Holds the parts shared by the per-type serializers: subclasses fix the handled type through T
 * and supply the JSON conversion in CreateJsonObject and GetValueFromJsonObject. They may also
 * override a TypeCode test, an equality rule and min/max strings. Serialize and Deserialize deal
 * with nulls and defaults here before calling the subclass, so the conversion methods only ever
 * get non-null input. GetDataDefinition builds a schema object of type name, limits, nullability,
 * default and nested sub-type definitions. It recurses into the sub-managers' own serializers with
 * isSubtype set.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Core.IO
{
    public abstract class JsonSerializerBase<T> : IJsonSerializer
    {
        /// <summary>
        /// True when T is Nullable&lt;X&gt;; for example T = bool? gives true, T = string gives
        /// false.
        /// </summary>
        protected bool _isNullable;
        /// <summary>
        /// X when T is Nullable&lt;X&gt;, otherwise T itself: bool? gives bool, string gives
        /// string.
        /// </summary>
        protected Type _nonNullableType;

        public JsonSerializerBase()
        {
            Type type = typeof(T);
            _nonNullableType = Nullable.GetUnderlyingType(type);
            _isNullable = _nonNullableType != null;
            if (!_isNullable)
            {
                _nonNullableType = type;
            }
        }

        /// <summary>
        /// A type matches only if its nullability equals T's; after that, the subclass must accept
        /// its TypeCode or the type must be assignable from T's underlying type. Example for
        /// JsonSerializerBool: bool? fails the nullability test, while bool passes through
        /// TypeCode.Boolean.
        /// </summary>
        public virtual bool CanHandle(SerializationManager manager)
        {
            Type type = manager.Type;
            Type nonNullableType = Nullable.GetUnderlyingType(type);
            bool isNullable = nonNullableType != null;
            if (!isNullable)
            {
                nonNullableType = manager.Type;
            }
            if (isNullable != _isNullable)
            {
                return false;
            }
            return (CanHandleTypeCode(Type.GetTypeCode(nonNullableType)) || nonNullableType.IsAssignableFrom(_nonNullableType));
        }

        public virtual JsonObject GetDataDefinition(SerializationManager manager, bool isSubtype, string description = null)
        {
            object managerDefault = manager.Default;
            string defaultValue = managerDefault == null ? null : managerDefault.ToString();
            string min;
            string max;
            GetMinAndMaxString(manager, out min, out max);
            // For value-type T the nullability flag comes from T itself; for reference types it
            // comes from manager.IsNullable.
            return GetDataDefinitionFields(isSubtype,
                GetDefinitionType(manager),
                manager.HasDefault,
                defaultValue,
                manager.IsRequired,
                manager.Name,
                typeof(T).IsValueType ? _isNullable : manager.IsNullable,
                min,
                max,
                manager.SubTypeManager,
                manager.SubTypeKeyManager,
                manager.SubTypeValueManager,
                description,
                manager.IsFlags);
        }
        
        /// <summary>
        /// An optional member is omitted, by returning null, when its value equals the default.
        /// That default is manager.Default when one is set, else default(T): null for reference and
        /// Nullable types, zero or false for plain value types. Required members always produce
        /// output.
        /// </summary>
        public virtual JsonObject Serialize(object value, int depth, SerializationManager manager)
        {
            if (!manager.IsRequired)
            {
                object defaultValue;
                if (manager.HasDefault)
                {
                    defaultValue = manager.Default;
                }
                else
                {
                    defaultValue = default(T);
                }
                // A non-null value with no default to compare against falls through the empty
                // branch below and is always written.
                if (value == null)
                {
                    if (defaultValue == null)
                    {
                        return null;
                    }
                }
                else if (defaultValue == null)
                {
                }
                else
                {
                    if (IsEqual(value, defaultValue))
                    {
                        return null;
                    }
                }
            }
            // Reached by required members, by values that differ from the default, and by a null
            // whose default is non-null; a null here becomes an explicit JSON null instead of
            // being left out.
            if (value == null)
            {
                return new JsonObject((string)null);
            }
            return CreateJsonObject(value, depth, manager);
        }

        public virtual object Deserialize(JsonObject value, int depth, SerializationManager manager)
        {
            // A missing entry and an explicit JSON null both read back as null.
            if (value == null || value.IsNull)
            {
                return null;
            }
            return GetValueFromJsonObject(value, depth, manager);
        }

        protected abstract JsonObject CreateJsonObject(object value, int depth, SerializationManager manager);
        protected abstract object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager);
        protected abstract string GetDefinitionType(SerializationManager manager);

        protected virtual bool CanHandleTypeCode(TypeCode typeCode)
        {
            return false;
        }

        /// <summary>
        /// Compares the boxed objects with Equals; subclasses convert both sides first so that, for
        /// example, a boxed float value and a boxed double default compare by number.
        /// </summary>
        protected virtual bool IsEqual(object value, object defaultValue)
        {
            return value.Equals(defaultValue);
        }

        /// <summary>
        /// By default no "min" or "max" entry is written.
        /// </summary>
        protected virtual void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            maxString = null;
        }

        /// <summary>
        /// "type" and "isNullable" are always written. "default", "alternateNames" and "isRequired"
        /// are written only when isSubType is false. Sub-type definitions come from each
        /// sub-manager's own serializer, called with isSubtype true and no description.
        /// </summary>
        static private JsonObject GetDataDefinitionFields(bool isSubType, string defintionType, bool hasDefault, string defaultValue, bool isRequired, string alternateName,
                                                   bool isNullable = false, string min = null, string max = null, SerializationManager subManager = null,
                                                   SerializationManager subKeyManager = null, SerializationManager subValueManager = null, string description = null, bool isFlags = false)
        {
            IDictionary<string, JsonObject> type1 = new Dictionary<string, JsonObject>();
            type1["type"] = new JsonObject(defintionType);
            if (min != null)
            {
                type1["min"] = new JsonObject(min);
            }
            if (max != null)
            {
                type1["max"] = new JsonObject(max);
            }
            if (!string.IsNullOrEmpty(description))
            {
                type1["description"] = new JsonObject(description);
            }
            if (isNullable)
            {
                type1["isNullable"] = new JsonObject(true);
            }
            else
            {
                type1["isNullable"] = new JsonObject(false);
            }
            if (isFlags)
            {
                type1["isFlags"] = new JsonObject(true);
            }
            if (!isSubType)
            {
                if (hasDefault)
                {
                    // The default is stored as its ToString text, or as a JSON null string when
                    // HasDefault is set but Default is null.
                    type1["default"] = new JsonObject(defaultValue);
                }
                if (alternateName != null)
                {
                    type1["alternateNames"] = new JsonObject(alternateName);
                }
                if (isRequired)
                {
                    type1["isRequired"] = new JsonObject(true);
                }
            }
            if (subManager != null)
            {
                type1["subType"] = subManager.Serializer.GetDataDefinition(subManager, true);
            }
            if (subKeyManager != null)
            {
                type1["subTypeKey"] = subKeyManager.Serializer.GetDataDefinition(subKeyManager, true);
            }
            if (subValueManager != null)
            {
                type1["subTypeValue"] = subValueManager.Serializer.GetDataDefinition(subValueManager, true);
            }
            return new JsonObject(type1);
        }
        
        /// <summary>
        /// Known integer bounds become symbolic names, other values their decimal text: -32768
        /// gives "short.min", -5 gives "-5".
        /// </summary>
        protected static string GetMinString(long min = long.MinValue)
        {
            if (min == (long)short.MinValue)
            {
                return "short.min";
            }
            if (min == int.MinValue)
            {
                return "int.min";
            }
            if (min == long.MinValue)
            {
                return "long.min";
            }
            return min.ToString();
        }
        /// <summary>
        /// float.MinValue is widened to double before the exact comparison, so only that exact
        /// bound gets "float.min".
        /// </summary>
        protected static string GetMinDoubleString(double min = double.MinValue)
        {
            if (min == float.MinValue)
            {
                return "float.min";
            }
            if (min == double.MinValue)
            {
                return "double.min";
            }
            return min.ToString();
        }

        /// <summary>
        /// Returns null, meaning no "max" entry, when max equals the caller's default. With default
        /// ulong.MaxValue, a max of ulong.MaxValue gives null, 255 gives "byte.max" and 1000 gives
        /// "1000". Without a default, some text is always returned.
        /// </summary>
        protected static string GetMaxString (ulong max, ulong? defaultValue = null)
        {
            if (!defaultValue.HasValue || max != defaultValue.Value)
            {
                if (max == 0xFF)
                {
                    return "byte.max";
                }
                if (max == 0x7FFF)
                {
                    return "short.max";
                }
                if (max == 0xFFFF)
                {
                    return "ushort.max";
                }
                if (max == 0x7FFFFFFF)
                {
                    return "int.max";
                }
                if (max == 0xFFFFFFFF)
                {
                    return "uint.max";
                }
                if (max == 0x7FFFFFFFFFFFFFFF)
                {
                    return "long.max";
                }
                if (max == 0xFFFFFFFFFFFFFFFF)
                {
                    return "ulong.max";
                }
                return max.ToString();
            }
            return null;
        }

        /// <summary>
        /// Same mapping as the min variant: only the exact float or double bound becomes a name.
        /// </summary>
        protected static string GetMaxDoubleString(double max)
        {
            if (max == float.MaxValue)
            {
                return "float.max";
            }
            if (max == double.MaxValue)
            {
                return "double.max";
            }
            return max.ToString();
        }
    }
}
