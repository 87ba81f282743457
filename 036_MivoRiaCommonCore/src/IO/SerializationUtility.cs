using System.IO;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Helpers called by the generated (de)serialization code of the Serializers (see JsonSerializerBinary/Bool).
    /// </summary>
    public static class SerializationUtility
    {
        /// <summary>
        /// A MessagePack binary value; longer than maxLength or a null that is not allowed is a SerializationException.
        /// </summary>
        public static byte[] DeserializeBinary(BinaryReader reader, SerializationContext context, bool isNullable, int? maxLength)
        {
            // A value longer than maxLength becomes an exception rather than a shortened array.
            var (value, wasTruncated) = JsonObject.ReadMessagePackBinary(reader, maxLength, isNullable);
            if (wasTruncated)
            {
                throw new JsonObjectException(string.Format("Binary value longer than {0} bytes.", maxLength));
            }
            return value;
        }

        public static byte[] GetBinaryFromJson(JsonObject json, SerializationContext context, bool isNullable, int? maxLength)
        {
            if (null == json || json.IsNullOrUnknown)
            {
                return isNullable ? null : throw new JsonObjectException("Binary value must not be null.");
            }
            // A JSON string is read as Base64. A null string gives an empty array, and text that
            // is not Base64 throws FormatException.
            byte[] value = json.IsBinary ? json.BinaryObject : System.Convert.FromBase64String(json.StringObject ?? string.Empty);
            // With no maxLength, any length is accepted.
            if (maxLength.HasValue && value.Length > maxLength.Value)
            {
                throw new JsonObjectException(string.Format("Binary value longer than {0} bytes.", maxLength));
            }
            return value;
        }

        public static bool? GetBoolFromJson(JsonObject json, SerializationContext context, bool isNullable)
        {
            if (null == json || json.IsNullOrUnknown)
            {
                return isNullable ? (bool?)null : throw new JsonObjectException("Boolean value must not be null.");
            }
            // The strings "true" and "false" are accepted in any case. Any other string falls
            // through to BooleanObject.
            if (json.IsString && bool.TryParse(json.StringObject, out bool parsed))
            {
                return parsed;
            }
            return json.BooleanObject;
        }
    }
}
