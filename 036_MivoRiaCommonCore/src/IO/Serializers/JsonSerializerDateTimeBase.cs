using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Base class for the JsonSerializerDateTime and JsonSerializerDateTimeNullable json serializers.
    /// </summary>
    public abstract class JsonSerializerDateTimeBase<T> : JsonSerializerBase<T>
    {
        /// <summary>
        /// When overriden, returns whether the code builder is able to handle the type code given.
        /// This does not check specifically for the type of the object handled but for the kind of value.
        /// Every code builder implementation should check the type in this method.
        /// </summary>
        /// <param name="typeCode">The type code to test.</param>
        /// <returns>True if the type code is handled by the implementation, false otherwise.</returns>
        protected override bool CanHandleTypeCode(TypeCode typeCode)
        {
            // Both the plain and the nullable serializer match on TypeCode.DateTime, so the
            // nullable wrapper is told apart by the generic type, not here.
            return typeCode == TypeCode.DateTime;
        }

        /// <summary>
        /// Get the definition of the type(used to match the schema's simple types) associated
        /// to this serializer and the given manager.
        /// </summary>
        /// <param name="manager">The serialization manager concerned.</param>
        /// <returns>Return the definition of the type.</returns>
        protected override string GetDefinitionType(SerializationManager manager)
        {
            // This name is matched against the schema's simple types and is shared by both date
            // serializers.
            return "datetime";
        }

        /// <summary>
        /// Creates a JsonObject from a correct value(not null).
        /// </summary>
        /// <param name="value">The value used to create the JsonObject.</param>
        /// <param name="depth">The depth of the value.</param>
        /// <param name="isByteKey">If true, allow the key to be set to a byte value instead of the real key (its alias),
        /// if such a key exists.</param>
        /// <param name="manager">The manager used to serialize the value.</param>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            // Convert.ToDateTime accepts a boxed DateTime or a boxed nullable that holds a value;
            // callers pass only non-null values.
            return new JsonObject(Convert.ToDateTime(value));
        }

        /// <summary>
        /// Gets the value associated to this json object.
        /// </summary>
        /// <param name="json">The json object.</param>
        /// <param name="depth">The depth of the object.</param>
        /// <param name="manager">The manager used to deserialize the json object.</param>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            // Returns the stored date object, which may be null when the JSON held no date.
            return json.DateTimeObject;
        }

        /// <summary>
        /// Check if the value is equal to the default value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>True if they are equals, false otherwise.</returns>
        protected override bool IsEqual(object value, object defaultValue)
        {
            // Both sides go through Convert.ToDateTime, so the comparison is by DateTime value and
            // Kind is ignored.
            return Convert.ToDateTime(value) == Convert.ToDateTime(defaultValue);
        }
    }
}
