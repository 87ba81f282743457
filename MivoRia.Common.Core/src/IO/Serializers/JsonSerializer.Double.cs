/*
 * Overrides MessagePack read-code generation for a double or float member that has a narrower
 * range than its type. It emits a validating read with the range bounds, and otherwise defers to
 * the base class.
 */
using System;
using System.Globalization;

namespace MivoRia.Common.Core.IO.Serializers
{
	public class JsonSerializerDouble : JsonSerializerDoubleBase<Double>
	{
		public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
		{
			if(manager.Type == typeof(Double))
			{
				// Only a narrowed range needs ValidateDouble; the full range uses the base read
				// code.
				if (manager.MinDouble > Double.MinValue || manager.MaxDouble < Double.MaxValue)
				{
					// The invariant culture keeps the bounds written with a '.' decimal point, so
					// the generated source compiles under any current culture.
					return String.Format(CultureInfo.InvariantCulture, "SerializationUtility.ValidateDouble(JsonObject.ReadMessagePackDouble({0}), context, {1}, {2})", binaryReaderVariable, manager.MinDouble, manager.MaxDouble);
				}
			}
			if(manager.Type == typeof(Single))
			{
				// For a float, the range counts as narrowed only when it is tighter than the
				// Single limits.
				if (manager.MinDouble > Single.MinValue || manager.MaxDouble < Single.MaxValue)
				{
					return String.Format(CultureInfo.InvariantCulture, "SerializationUtility.ValidateFloat(JsonObject.ReadMessagePackSingle({0}), context, {1}, {2})", binaryReaderVariable, manager.MinDouble, manager.MaxDouble);
				}
			}

			return base.GetDeserializationCode(manager, binaryReaderVariable);
		}
	}
}
