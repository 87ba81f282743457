/*
 * Shares bool handling between bool and bool?: both match the Boolean type code, convert with
 * Convert.ToBoolean and compare defaults by boolean value. The two concrete classes differ only in
 * the MessagePack reader they name and in whether GetBoolFromJson is told that the value may be
 * null.
 */
using System;

using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public abstract class JsonSerializerBoolBase<T> : JsonSerializerBase<T>
	{
		protected override bool CanHandleTypeCode(TypeCode typeCode)
		{
			return typeCode == TypeCode.Boolean;
		}

		protected override String GetDefinitionType(SerializationManager manager)
		{
			return "bool";
		}

		protected override JsonObject CreateJsonObject(object value, Int32 depth, bool isByteKey, SerializationManager manager)
		{
			return new JsonObject(Convert.ToBoolean(value));
		}

		protected override Object GetValueFromJsonObject(JsonObject json, Int32 depth, SerializationManager manager)
		{
			return json.BooleanObject;
		}

		/// <summary>
		/// Converting both sides compares boxed values by boolean value rather than by object
		/// equality.
		/// </summary>
		protected override bool IsEqual(object value, object defaultValue)
		{
			return Convert.ToBoolean(value) == Convert.ToBoolean(defaultValue);
		}
	}

	public class JsonSerializerBool : JsonSerializerBoolBase<Boolean>
	{
		#region IMessagePackSerializationCode
		public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) => $"{nameof(JsonObject)}.ReadMessagePackBool({binaryReaderVariable})";
		#endregion

		#region IJsonSerializationCode Members
		/// <summary>
		/// Passes false for nullable and unwraps the result with .Value to assign a plain bool.
		/// </summary>
		public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, String jsonVariable, String variableToSet) => codeBuilder.WriteLine($"{variableToSet} = {nameof(SerializationUtility)}.GetBoolFromJson({jsonVariable}, context, false).Value;");
		#endregion
	}

	public class JsonSerializerBoolNullable : JsonSerializerBoolBase<Boolean?>
	{
		#region IMessagePackSerializationCode
		public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) => $"{nameof(JsonObject)}.ReadMessagePackNullableBool({binaryReaderVariable})";
		#endregion

		#region IJsonSerializationCode Members
		/// <summary>
		/// Passes true for nullable and keeps the bool? result, so a JSON null can stay null.
		/// </summary>
		public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, String jsonVariable, String variableToSet) => codeBuilder.WriteLine($"{variableToSet} = {nameof(SerializationUtility)}.GetBoolFromJson({jsonVariable}, context, true);");
		#endregion
	}
}
