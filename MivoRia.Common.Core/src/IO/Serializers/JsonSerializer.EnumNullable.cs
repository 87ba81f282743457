/*
 * Handles Nullable<enum> members. It emits a reader that reads a nullable Int64 and validates only
 * present values, and writes values through casts that keep or drop the null depending on whether
 * the member has a default.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public class JsonSerializerEnumNullable : JsonSerializerEnumBase<Nullable<Int64>>
	{
		public override void CreateDeserializationCode(SerializationManager manager, MivoRia.Common.Core.Utility.CodeBuilder codeBuilder)
		{
			// Method names come from the non-nullable enum type, so Nullable<E> and E get
			// different helpers, with the prefixes DeserializeNullableEnum_ and DeserializeEnum_.
			Type type = manager.NonNullableType;
			String typeName = MivoRia.Common.Core.Utility.ObjectUtility.GetCSharpTypeName(type, true);
			String deserializeMethodName = "DeserializeNullableEnum_" + typeName.Replace('.', '_');
			if (!codeBuilder.TryAddMethod(deserializeMethodName))
				return;
			codeBuilder.WriteLine("private static " + typeName + "? " + deserializeMethodName + "(BinaryReader reader, SerializationContext context)");
			codeBuilder.StartBlock();
			codeBuilder.WriteLine(typeName + "? x = (" + typeName + "?) JsonObject.ReadMessagePackNullableInt64(reader);");
			// A missing value is returned as null without validation. Present values are validated
			// only while errors are being collected.
			codeBuilder.WriteIfThen("if (x.HasValue && context.IsCollectingDeserializationErrors)",
				"SerializationUtility.ValidateEnum(x.Value, context, " + manager.IsFlags.ToString().ToLower() + ");");
			codeBuilder.WriteLine("return x;");
			codeBuilder.EndBlock();
			codeBuilder.WriteLine("");
		}

		protected override String GetDefinitionType(SerializationManager manager)
		{
			return Nullable.GetUnderlyingType(manager.Type).Name;
		}
		/// <summary>
		/// Same clamping as the base class, but the value is converted to the enum type under the
		/// Nullable wrapper, because Enum.ToObject needs an enum type.
		/// </summary>
		protected override Object GetValueFromJsonObject(JsonObject json, Int32 depth, SerializationManager manager)
		{
			Object objectValue = Math.Max(manager.Min, Math.Min((Int64)manager.Max, json.IntegerObject));
			return Enum.ToObject(Nullable.GetUnderlyingType(manager.Type), objectValue);
		}

		public override String GetDeserializationCode(SerializationManager manager, String binaryReaderVariable)
		{
			return "DeserializeNullableEnum_" + MivoRia.Common.Core.Utility.ObjectUtility.GetCSharpTypeName(manager.NonNullableType, true).Replace('.', '_') + "(" + binaryReaderVariable + ", context)";
		}

		public override String GetSerializationCode(SerializationManager manager, String referenceVariable, String binaryWriterVariable)
		{
			return "JsonObject.WriteMessagePack(" + binaryWriterVariable + ", " + GetValueToSerialize(manager, referenceVariable) + ")";
		}

		/// <summary>
		/// With a null default, the value is unwrapped with .Value and cast to a non-nullable
		/// integer; otherwise the cast keeps the null. For example, a byte-backed enum gives
		/// "(byte)v.Value" and "(byte?)v" in those two cases. The integer widths follow the
		/// non-nullable enum serializer.
		/// </summary>
		public override String GetValueToSerialize(SerializationManager manager, String referenceVariable)
		{
			Type underlyingType = Enum.GetUnderlyingType(Nullable.GetUnderlyingType(manager.Type));
			TypeCode typeCode = Type.GetTypeCode(underlyingType);
			String webString = (manager.Default == null) ? (referenceVariable + ".Value") : referenceVariable;
			String forceNullableString = (manager.Default == null) ? String.Empty : "?";
			switch (typeCode)
			{
				case TypeCode.Byte:
					return "(byte" + forceNullableString + ")" + webString;

				case TypeCode.SByte:
				case TypeCode.Int16:
					return "(short" + forceNullableString + ")" + webString;

				case TypeCode.UInt16:
				case TypeCode.Int32:
					return "(int" + forceNullableString + ")" + webString;
			
				default:
					return "(long" + forceNullableString + ")" + webString;
			}
		}

		public override void WriteJsonSerializationCode(SerializationManager manager, MivoRia.Common.Core.Utility.CodeBuilder codeBuilder,
			String variable, String variableToSet)
		{
			// Required members and members with a non-null default get a HasValue check that turns
			// a missing value into a null JsonObject. Otherwise the emitted code reads .Value
			// directly.
			Boolean isNullable = (manager.HasDefault && manager.Default != null) || manager.IsRequired;
			if (isNullable)
			{
				codeBuilder.WriteLine(variableToSet + " = " + variable + ".HasValue ? new JsonObject((long)" + variable + ".Value) : new JsonObject((string)null);");
			}
			else
			{
				codeBuilder.WriteLine(variableToSet + " = new JsonObject((long)" + variable + ".Value);");
			}
		}
	}
}
