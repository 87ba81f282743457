/*
 * Serializes float, double and their nullable forms as JSON floats. Values read back are clamped
 * to the manager's MinDouble..MaxDouble range and converted to the declared type.
 */
using System;

namespace MivoRia.Common.Core.IO
{
    public class JsonSerializerDouble<T> : JsonSerializerBase<T>
    {
        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            return typeCode == TypeCode.Double || typeCode == TypeCode.Single;
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "float";
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            // Exact float or double bounds are written as symbolic names, other limits as their
            // text.
            minString = GetMinDoubleString(manager.MinDouble);
            maxString = GetMaxDoubleString(manager.MaxDouble);
        }


        protected override JsonObject CreateJsonObject(object value, int depth, SerializationManager manager)
        {
            return new JsonObject(Convert.ToDouble(value));
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            // Clamps into range: with MinDouble 0 and MaxDouble 10, a JSON 12.5 becomes 10 and -3
            // becomes 0.
            object newValue = Math.Max(manager.MinDouble, Math.Min(manager.MaxDouble, json.FloatObject));
            Type returnType = manager.Type;
            if (_isNullable)
            {
                // Convert.ChangeType cannot target Nullable<>, so the underlying float or double
                // is used; a float field gets the double narrowed.
                returnType = Nullable.GetUnderlyingType(returnType) ?? returnType;
            }
            return Convert.ChangeType(newValue, returnType);
        }

        protected override bool IsEqual(object value, object defaultValue)
        {
            // Both sides become double, so a boxed float value and a boxed double default compare
            // by number.
            return Convert.ToDouble(value) == Convert.ToDouble(defaultValue);
        }
    }

    public class JsonSerializerDouble : JsonSerializerDouble<double>
    {
    }

    public class JsonSerializerDoubleNullable : JsonSerializerDouble<double?>
    {
    }
}
