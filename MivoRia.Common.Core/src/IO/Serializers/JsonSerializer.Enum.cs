/*
 * Handles non-nullable enums. It emits a per-type MessagePack reader that reads an Int64 and casts
 * it to the enum, and writes each value as the smallest signed integer type that holds every value
 * of its underlying type.
 */
using System;

namespace MivoRia.Common.Core.IO.Serializers
{
	public class JsonSerializerEnum : JsonSerializerEnumBase<Int64>
	{
		public override void CreateDeserializationCode(SerializationManager manager, MivoRia.Common.Core.Utility.CodeBuilder codeBuilder)
		{
			Type type = manager.Type;
			String typeName = MivoRia.Common.Core.Utility.ObjectUtility.GetCSharpTypeName(type, true);
			// Dots in the type name become underscores to make a valid method name.
			// GetDeserializationCode builds the same name for its call.
			String deserializeMethodName = "DeserializeEnum_" + typeName.Replace('.', '_');
			if (!codeBuilder.TryAddMethod(deserializeMethodName))
				return;
			codeBuilder.WriteLine("private static " + typeName + " " + deserializeMethodName + "(BinaryReader reader, SerializationContext context)");
			codeBuilder.StartBlock();
			codeBuilder.WriteLine(typeName + " x = (" + typeName + ") JsonObject.ReadMessagePackInt64(reader);");
			// Values are checked against the enum only when deserialization errors are being
			// collected; otherwise the cast value is returned unchecked.
			codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)",
				"SerializationUtility.ValidateEnum(x, context, " + manager.IsFlags.ToString().ToLower() + ");");
				codeBuilder.WriteLine("return x;");
			codeBuilder.EndBlock();
			codeBuilder.WriteLine("");
		}

		public override String GetDeserializationCode(SerializationManager manager, String binaryReaderVariable)
		{
			return "DeserializeEnum_" + MivoRia.Common.Core.Utility.ObjectUtility.GetCSharpTypeName(manager.Type, true).Replace('.', '_') + "(" + binaryReaderVariable + ", context)";
		}

		public override String GetSerializationCode(SerializationManager manager, String referenceVariable, String binaryWriterVariable)
		{
			return "JsonObject.WriteMessagePack(" + binaryWriterVariable + ", " + GetValueToSerialize(manager, referenceVariable) + ")";
		}

		/// <summary>
		/// Picks the cast from the enum's underlying type. byte stays byte, sbyte and short become
		/// short, and ushort and int become int; for example, an enum backed by ushort gives
		/// "(int)x". Every other underlying type becomes long.
		/// </summary>
		public override String GetValueToSerialize(SerializationManager manager, String referenceVariable)
		{
			Type underlyingType = Enum.GetUnderlyingType(manager.Type);
			switch(Type.GetTypeCode(underlyingType))
			{
				case TypeCode.Byte:
					return "(byte)" + referenceVariable;

				case TypeCode.SByte:
				case TypeCode.Int16:
					return "(short)" + referenceVariable;

				case TypeCode.UInt16:
				case TypeCode.Int32:
					return "(int)" + referenceVariable;
			}
			return "(long)" + referenceVariable;
		}

		public override void WriteJsonSerializationCode(SerializationManager manager, MivoRia.Common.Core.Utility.CodeBuilder codeBuilder,
			String variable, String variableToSet)
		{
			// Inlined JSON code always stores the enum as a long, whatever its underlying type.
			codeBuilder.WriteLine(variableToSet + " = new JsonObject((long)" + variable + ");");
		}
	}
}
