/*
 * Variant of the double serializer for Nullable<Double> and Nullable<Single> members. When the
 * member's range is narrower than its type, it emits a nullable-aware validating MessagePack read;
 * otherwise it uses the base read code.
 */
using System;
using System.Globalization;

namespace MivoRia.Common.Core.IO.Serializers
{
	public class JsonSerializerDoubleNullable : JsonSerializerDoubleBase<Nullable<Double>>
	{
		public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
		{
			if (manager.Type == typeof(Double) || manager.Type == typeof(Double?))
			{
				if (manager.MinDouble > Double.MinValue || manager.MaxDouble < Double.MaxValue)
				{
					// The bounds use the invariant culture for the same reason as the float branch
					// below.
					return String.Format(CultureInfo.InvariantCulture, "SerializationUtility.ValidateNullabelDouble(JsonObject.ReadMessagePackNullableDouble({0}), context, {1}, {2})", binaryReaderVariable, manager.MinDouble, manager.MaxDouble);
				}
			}
			if (manager.Type == typeof(Single) || manager.Type == typeof(Single?))
			{
				// The bounds are formatted into the generated code with the invariant culture.
				if (manager.MinDouble > Single.MinValue || manager.MaxDouble < Single.MaxValue)
				{
					return String.Format(CultureInfo.InvariantCulture, "SerializationUtility.ValidateNullableFloat(JsonObject.ReadMessagePackNullableSingle({0}), context, {1}, {2})", binaryReaderVariable, manager.MinDouble, manager.MaxDouble);
				}
			}

			return base.GetDeserializationCode(manager, binaryReaderVariable);
		}
	}
}
