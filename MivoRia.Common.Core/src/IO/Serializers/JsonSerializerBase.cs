/*
 * Shared base for typed JSON serializers. It records whether T is Nullable<> and which underlying
 * type it has, and runs the common runtime flow. Serialize drops non-required values equal to
 * their default, turns null into a JSON null, and otherwise calls CreateJsonObject. Deserialize
 * returns null for missing or null JSON and otherwise calls GetValueFromJsonObject.
 * GetDataDefinition builds a descriptive JsonObject from the manager and calls
 * AddSubTypeManagersToDataDefinition for nested entries. Static helpers turn limits and defaults
 * into text, and the code-generation members give plain MessagePack read and write calls that
 * subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public abstract class JsonSerializerBase<T>: IJsonSerializer
    {
        #region Members

        /// <summary>
        /// Set once from T in the constructor and read by CanHandle and GetDeserializationCode.
        /// </summary>
        protected bool _isNullable;
        protected Type _nonNullableType;

        #endregion

        #region Abstract Protected Methods

        protected abstract JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
                                                       SerializationManager manager);

        protected abstract object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager);
        protected abstract string GetDefinitionType(SerializationManager manager);

        #endregion

        #region Abstract Public Methods

        public abstract void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet);

        #endregion

        #region Constructor

        protected JsonSerializerBase()
        {
            // For example, T = int? gives _nonNullableType int with _isNullable true, while T =
            // string gives string with false.
            Type type = typeof(T);
            _nonNullableType = Nullable.GetUnderlyingType(type);
            _isNullable = _nonNullableType != null;
            if (!_isNullable)
            {
                _nonNullableType = type;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Generates the minimum string for the serializer
        /// </summary>
        /// <param name="min"></param>
        /// <returns></returns>
        protected static string GetMinString(long min = long.MinValue)
        {
            //Normal minimum bytes
            if (min == short.MinValue)
                return "short.min";

            // The checks run from the narrowest type up, so -32768 gives short.min, int.MinValue
            // gives int.min, and any other value, such as -5, gives its digits.
            if (min == int.MinValue)
                return "int.min";

            if (min == long.MinValue)
                return "long.min";

            return min.ToString();
        }

        protected static string GetMinDoubleString(double min = double.MinValue)
        {
            if (min == float.MinValue)
                return "float.min";

            if (min == double.MinValue)
                return "double.min";

            // Values other than the two limits use min.ToString() with the current culture, unlike
            // GetDefaultValue, which uses invariant culture.
            return min.ToString();
        }

        /// <summary>
        /// Generates the maximum string for the serializer
        /// </summary>
        /// <param name="max"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected static string GetMaxString(ulong max, ulong? defaultValue = null)
        {
            // A max equal to the supplied defaultValue gives null. Otherwise named limits are
            // matched from byte upwards: 255 gives byte.max, 32767 gives short.max, and 1000 gives
            // 1000.
            if ((defaultValue == null) || (max != defaultValue))
            {
                if (max == byte.MaxValue)
                    return "byte.max";

                if (max == (ulong)short.MaxValue)
                    return "short.max";

                if (max == ushort.MaxValue)
                    return "ushort.max";

                if (max == int.MaxValue)
                    return "int.max";

                if (max == uint.MaxValue)
                    return "uint.max";

                if (max == long.MaxValue)
                    return "long.max";

                if (max == ulong.MaxValue)
                    return "ulong.max";

                return max.ToString();
            }

            return null;
        }

        protected static string GetMaxDoubleString(double max)
        {
            if (max == float.MaxValue)
                return "float.max";

            if (max == double.MaxValue)
                return "double.max";

            return max.ToString();
        }

        /// <summary>
        /// Builds a name fragment from the generic arguments, or from an array's element type,
        /// recursing into each argument and adding one letter to the prefix per level. For example,
        /// Dictionary&lt;string, List&lt;int&gt;&gt; gives _A_String_B_List_BA_Int32. The backtick
        /// arity is cut from generic names, and a plain type contributes an empty string.
        /// </summary>
        protected static string GetMethodNameSuffix(Type type, string genericTypePrefix)
        {
            Type[] types = type.GenericTypeArguments;
            if (types.Length == 0)
            {
                if (type.IsArray)
                {
                    types = new[] { type.GetElementType() };
                }
                else
                {
                    return string.Empty;
                }
            }

            char genericTypeStart = 'A';
            string result = "";
            for (int i = 0; i < types.Length; i++)
            {
                Type genericType = types[i];
                string genericTypeName = genericType.Name;
                int tickLocation = genericTypeName.IndexOf("`");
                if (tickLocation > 0)
                {
                    genericTypeName = genericTypeName.Substring(0, tickLocation);
                }
                string prefixToUse = genericTypePrefix + (char)(genericTypeStart + i);
                result += "_" + prefixToUse + "_" + genericTypeName + GetMethodNameSuffix(genericType, prefixToUse);
            }

            return result;
        }

        /// <summary>
        /// Returns C# source text for the member's default. With no default it gives null for
        /// nullable members or when allowNonNull is false. Otherwise it gives string.Empty,
        /// Array.Empty&lt;T&gt;() or default(T). It gives null for abstract types, interfaces and
        /// types missing from ListSubclasses when subclasses exist, and new T() for the rest.
        /// </summary>
        protected static string GetDefaultValue(SerializationManager manager, bool allowNonNull = true)
        {
            object defaultValue = manager.Default;
            Type type = manager.Type;
            if (defaultValue == null)
            {
                if (manager.IsNullable || !allowNonNull)
                    return "null";

                if (type == typeof(string))
                {
                    return "string.Empty";
                }

                if (type.IsArray)
                {
                    return "Array.Empty<" + ObjectUtility.GetCSharpTypeName(type.GetElementType(), true) + ">()";
                }

                if (type.IsValueType)
                {
                    return "default(" + ObjectUtility.GetCSharpTypeName(type, true) + ")";
                }

                if (type.IsAbstract || type.IsInterface ||
                    (manager.HasDataContractSubclasses &&
                     !manager.ListSubclasses.Any(s => s.Type == type)))
                {
                    return "null";
                }

                return "new " + ObjectUtility.GetCSharpTypeName(type, true) + "()";
            }

            string stringValue = defaultValue as string;
            if (stringValue != null)
            {
                if (stringValue == string.Empty)
                {
                    return  "string.Empty";
                }
                // Backslashes are doubled first and quotes escaped second, so a default of a"b
                // becomes the literal "a\"b".
                return "\"" + stringValue.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }

            if (defaultValue is DateTime)
            {
                var defaultDateTime = Convert.ToDateTime(defaultValue);
                if (defaultDateTime == default(DateTime))
                {
                    return "default(DateTime)";
                }
                // A non-default DateTime is rebuilt from its tick count, so the emitted text
                // doesn't depend on culture or date format.
                return "new DateTime(" + defaultDateTime.Ticks + ")";
            }

            if (defaultValue is TimeSpan)
            {
                var defaultTimeSpan = ((TimeSpan)defaultValue);
                if (defaultTimeSpan == default(TimeSpan))
                {
                    return "default(TimeSpan)";
                }
                return "new TimeSpan(" + defaultTimeSpan.Ticks + ")";
            }

            if (defaultValue is bool)
            {
                return defaultValue.ToString().ToLower();
            }

            if (defaultValue is Enum)
            {
                // An enum is written as a cast of its numeric value, such as ((Color)(2)), so the
                // text doesn't rely on member names.
                return "((" + ObjectUtility.GetCSharpTypeName(defaultValue.GetType(), true) + ")(" + ((Enum)defaultValue).ToString("D") + "))";
            }

            if (defaultValue is float)
            {
                // The "R" format with invariant culture keeps the exact value, so 0.1f is emitted
                // as 0.1f.
                return ((float)defaultValue).ToString("R", CultureInfo.InvariantCulture) + "f";
            }

            if (defaultValue is double)
            {
                return ((double)defaultValue).ToString("R", CultureInfo.InvariantCulture) + "d";
            }

            if (defaultValue is decimal)
            {
                return ((decimal)defaultValue).ToString(CultureInfo.InvariantCulture) + "m";
            }

            // Other values use invariant-culture text, so a number like 1.5 always comes out as
            // "1.5".
            return Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null counts as the default for any type. A non-null reference-type value never does, and
        /// a value type is compared with its zero instance.
        /// </summary>
        protected static bool IsDefaultForType(object defaultValue, Type type)
        {
            if (defaultValue == null)
                return true;

            if (type.IsValueType)
            {
                // For an enum, the default is compared against a boxed int 0 and against the
                // enum's own zero value, since an enum value boxes as the enum type.
                object v = type.IsEnum ? 0 : Activator.CreateInstance(type);

                return defaultValue.Equals(v) || type.IsEnum && defaultValue.Equals(Activator.CreateInstance(type));
            }

            return false;
        }

        #endregion

        #region IJsonSerializer Implementation

        /// <summary>
        /// Can this serializer handle this type of object?
        /// </summary>
        /// <param name="manager"></param>
        /// <returns></returns>
        public virtual bool CanHandle(SerializationManager manager)
        {
            Type type = manager.Type;
            Type nonNullableType = Nullable.GetUnderlyingType(type);

            bool foundIsNullable = nonNullableType != null;
            if (!foundIsNullable)
            {
                nonNullableType = manager.Type;
            }

            // The manager's type must match T in nullability, so a serializer built for int?
            // rejects an int member and vice versa.
            if (foundIsNullable != _isNullable)
            {
                return false;
            }

            //Get the type code
            var genericTypeCode = Type.GetTypeCode(nonNullableType);

            // A manager type is accepted when CanHandleTypeCode claims its type code, which the
            // base never does, or when it is assignable from T's underlying type; object, for
            // example, is accepted when T is string.
            return CanHandleTypeCode(genericTypeCode) || nonNullableType.IsAssignableFrom(_nonNullableType);
         }

        /// <summary>
        /// Gets the definition of the type
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public virtual JsonObject GetDataDefinition(SerializationManager manager, bool isSubtype,string description = null)
        {
            // Common entries go in first. byteKey, stringKey, default, alternateNames, isRequired
            // and isInheriting are added only for a top-level member, never for a nested element
            // definition.
            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>
            {
                { "type", new JsonObject(this.GetDefinitionType(manager)) }
            };
            string minString;
            string maxString;

            GetMinAndMaxString(manager, out minString, out maxString);

            if (minString != null)
            {
                dictionary["min"] = new JsonObject(minString);
            }
            if (maxString != null)
            {
                dictionary["max"] = new JsonObject(maxString);
            }

            if (!String.IsNullOrEmpty(description))
            {
                dictionary["description"] = new JsonObject(description);
            }

            dictionary["isNullable"] = new JsonObject(manager.IsNullable);

            if (manager.IsFlags)
            {
                dictionary["isFlags"] = new JsonObject(true);
            }

            // When subclasses exist, oneof maps each subclass's ClassKey, cast to byte, to its C#
            // type name; it is left out when Key is 254, the value that also sets isInheriting
            // below.
            if (manager.HasDataContractSubclasses && manager.Key != 254)
            {
                dictionary["oneof"] = new JsonObject(manager.ListSubclasses.Select(s=> { return new { key = (byte)s.ClassKey, value = new JsonObject(ObjectUtility.GetCSharpTypeName(s.Type, true)) }; }).ToDictionary(s=> s.key, s=> s.value));
            }
            if (!isSubtype)
            {
                if (manager.HasDefault)
                {
                    dictionary["default"] = new JsonObject(manager.Default?.ToString());
                }

                if (manager.Name != null)
                {
                    dictionary["alternateNames"] = new JsonObject(manager.Name);
                }

                dictionary["byteKey"] = new JsonObject((long)manager.Key);
                if (manager.JsonKey != null)
                {
                    dictionary["stringKey"] = new JsonObject(manager.JsonKey);
                }
                if (manager.IsRequired)
                {
                    dictionary["isRequired"] = new JsonObject(true);
                }

                if (manager.Key == 254)
                {
                    dictionary["isInheriting"] = new JsonObject(true);
                }
            }

            // Nested definitions are added last, through a virtual method that subclasses can
            // replace.
            this.AddSubTypeManagersToDataDefinition(manager, dictionary);

            return new JsonObject(dictionary);
        }

        protected virtual void AddSubTypeManagersToDataDefinition(SerializationManager manager, IDictionary<string, JsonObject> dictionary)
        {
            if (manager.SubTypeManager != null)
            {
                dictionary["subType"] = manager.SubTypeManager.Serializer.GetDataDefinition(manager.SubTypeManager, true);
            }

            if (manager.SubTypeKeyManager != null)
            {
                dictionary["subTypeKey"] = manager.SubTypeKeyManager.Serializer.GetDataDefinition(manager.SubTypeKeyManager, true);
            }

            if (manager.SubTypeValueManager != null)
            {
                dictionary["subTypeValue"] = manager.SubTypeValueManager.Serializer.GetDataDefinition(manager.SubTypeValueManager, true);
            }
        }

        /// <summary>
        /// Serialize some data
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual JsonObject Serialize(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            // For a non-required member, a value equal to the default gives null, meaning the
            // member is omitted. For example, with T = int and no default, 0 is dropped. Required
            // members always reach the null check and CreateJsonObject.
            if (!manager.IsRequired)
            {
                object defaultValue;
                if (manager.HasDefault)
                {
                    defaultValue = manager.Default;
                }
                else
                {
                    // For a reference-type T, default(T) is null, so a null value is what gets
                    // omitted.
                    defaultValue = default(T);
                }

                //Value Comparision
                if ((value == null && defaultValue == null) ||
                    (value != null && defaultValue != null && this.IsEqual(value, defaultValue)))
                {
                    //Equals the default
                    return null;
                }
            }

            if (value == null)
            {
                return new JsonObject((string)null);
            }

            return this.CreateJsonObject(value, depth, isByteKey, manager);

        }

        /// <summary>
        /// Deserializes a JSON object into a real object.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual object Deserialize(JsonObject value, int depth, SerializationManager manager)
        {
            // A missing JsonObject and an explicit JSON null both give null before the subclass is
            // called.
            if (value?.IsNull ?? true)
            {
                return null;
            }

            return this.GetValueFromJsonObject(value, depth, manager);
        }

        #endregion

        #region Protected Virtual Methods

        protected virtual bool CanHandleTypeCode(TypeCode typeCode)
        {
            return false;
        }

        protected virtual bool IsEqual(object value, object defaultValue)
        {
            // Virtual, so a subclass can change how Serialize matches a value against its default.
            return value.Equals(defaultValue);
        }

        protected virtual void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            maxString = null;
        }

        #endregion

        #region Code Generation

        /// <summary>
        /// Gets a string that represents that wraps the binaryReaderVariable with the actual method call to deserialize it.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="binaryReaderVariable"></param>
        /// <returns></returns>
        public virtual string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // The read helper's name comes from the manager's non-nullable type name with its
            // first letter capitalized. The Nullable variant is chosen by T, not by the manager:
            // Int32 with T = int? gives JsonObject.ReadMessagePackNullableInt32(reader).
            string nameToUse = manager.NonNullableType.Name;
            char firstLetter = nameToUse[0];
            char firstLetterUpper = char.ToUpper(firstLetter);
            if (firstLetterUpper != firstLetter)
            {
                nameToUse = firstLetterUpper + nameToUse.Substring(1);
            }
            if (_isNullable)
            {
                return "JsonObject.ReadMessagePackNullable" + nameToUse + "(" + binaryReaderVariable + ")";
            }
            return "JsonObject.ReadMessagePack" + nameToUse + "(" + binaryReaderVariable + ")";
        }
        public virtual void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
        }
        public virtual string GetSerializationCode(SerializationManager manager, string referenceVariable,string binaryWriterVariable)
        {
            return "JsonObject.WriteMessagePack(" + binaryWriterVariable + ", " + referenceVariable + ")";
        }
        public virtual string GetValueToSerialize(SerializationManager manager, string referenceVariable)
        {
            return referenceVariable;
        }
        public virtual void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {

        }

        public virtual void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet)
        {
            // A non-nullable type is wrapped directly. A nullable member that is required or has a
            // non-null default gets a HasValue test that yields a JSON null when empty. Otherwise
            // .Value is read straight away.
            if (manager.NonNullableType == manager.Type)
            {
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + ");");
            }
            else if ((manager.HasDefault && manager.Default != null) || manager.IsRequired)
            {
                codeBuilder.WriteLine(variableToSet + " = " + variable + ".HasValue ? new JsonObject(" + variable + ".Value) : new JsonObject((string)null);");
            }
            else
            {
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + ".Value);");
            }
        }
        #endregion
    }
}
