/*
 * Serializes enums and nullable enums through the integer serializer it derives from. It adds an
 * enum-only type test, the enum's own name as schema type and a value range taken from the enum's
 * defined members. When reading, it clamps the value and converts it with Enum.ToObject.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerEnum<T> : JsonSerializerInteger<T>
    {
        /// <summary>
        /// The nullability of manager.Type must match _isNullable: the nullable variant accepts
        /// only Nullable&lt;enum&gt;, the plain one only non-nullable enums.
        /// </summary>
        public override bool CanHandle(SerializationManager manager)
        {
            Type type = manager.Type;
            Type nonNullableType = Nullable.GetUnderlyingType(type);
            if (_isNullable)
            {
                return nonNullableType != null && nonNullableType.IsEnum;
            }
            return nonNullableType == null && type.IsEnum;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return manager.Type.Name;
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            // Clamps before converting: with Min 0 and Max 3, a JSON 9 becomes 3 and then the enum
            // member with value 3.
            object newValue = Math.Max(manager.Min, Math.Min((long)manager.Max, json.IntegerObject));
            return Enum.ToObject(manager.Type, newValue);
        }

        /// <summary>
        /// min is the smallest defined value. max is the bitwise OR of all values for a [Flags]
        /// enum, otherwise the largest value. Flags {A=1,B=2,C=4} give "1" and "7"; plain
        /// {X=-1,Y=3} gives "-1" and "3". An enum with no members leaves min at long.MaxValue.
        /// </summary>
        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            long min = long.MaxValue;
            long max;
            Type enumType = manager.Type;
            if (_isNullable)
            {
                enumType = Nullable.GetUnderlyingType(enumType);
            }
            bool isBitwise = System.Attribute.GetCustomAttribute(enumType, typeof(FlagsAttribute)) != null;
            max = isBitwise ? 0 : long.MinValue;
            foreach (var enumValue in Enum.GetValues(enumType))
            {
                long value = Convert.ToInt64(enumValue);
                if(value < min)
                {
                    min = value;
                }
                if (isBitwise)
                {
                    max |= value;
                }
                else if (value > max)
                {
                    max = value;
                }
            }
            minString = min.ToString();
            maxString = max.ToString();
        }
    }

    public class JsonSerializerEnum : JsonSerializerEnum<long>
    {
    }

    public class JsonSerializerEnumNullable : JsonSerializerEnum<long?>
    {
        /// <summary>
        /// The Name of Nullable&lt;E&gt; is "Nullable`1", so the underlying enum's name is used
        /// instead.
        /// </summary>
        protected override string GetDefinitionType(SerializationManager manager)
        {
            return Nullable.GetUnderlyingType(manager.Type).Name;
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            object newValue = Math.Max(manager.Min, Math.Min((long)manager.Max, json.IntegerObject));
            // Enum.ToObject needs the enum type itself, not Nullable<E>.
            return Enum.ToObject(Nullable.GetUnderlyingType(manager.Type), newValue);
        }
    }
}
