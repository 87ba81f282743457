/*
 * Handles byte arrays. It matches any manager whose type is byte[] and reports "binary" in
 * definitions, with a max taken from manager.Max that is left out when it equals UInt64.MaxValue.
 * Arrays pass straight into and out of JsonObject, and generated code hands nullability and an
 * optional length limit to SerializationUtility's binary helpers.
 */
using System;

using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public class JsonSerializerBinary : JsonSerializerBase<Byte[]>
	{
		/// <summary>
		/// Overrides the base nullability check, since an array type is never a Nullable&lt;&gt;
		/// and only the element type matters.
		/// </summary>
		public override bool CanHandle(SerializationManager manager)
		{
			Type type = manager.Type;

			if (type.IsArray)
			{
				Type arrayType = type.GetElementType();

				return arrayType != null && arrayType == typeof(byte);
			}
			else
			{
				return false;
			}
		}

		protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
		{
			minString = null;
			maxString = GetMaxString(manager.Max, UInt64.MaxValue);
		}

		protected override String GetDefinitionType(SerializationManager manager)
		{
			return "binary";
		}

		protected override JsonObject CreateJsonObject(object value, Int32 depth, bool isByteKey, SerializationManager manager)
		{
			return new JsonObject((Byte[])value);
		}

		protected override Object GetValueFromJsonObject(JsonObject json, Int32 depth, SerializationManager manager)
		{
			return json.BinaryObject;
		}

		#region IMessagePackSerializationCode
		/// <summary>
		/// A limit is passed only when Max lies strictly between 0 and Int32.MaxValue; a Max of 0
		/// or UInt64.MaxValue emits "null".
		/// </summary>
		public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) => $"{nameof(SerializationUtility)}.DeserializeBinary({binaryReaderVariable}, context, {manager.IsNullable.ToString().ToLower()}, {(manager.Max > 0 && manager.Max < Int32.MaxValue ? manager.Max.ToString() : "null")})";
		#endregion

		#region IJsonSerializationCode Members
		public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, String jsonVariable, String variableToSet)
		{
			// The JSON path uses MaxCount rather than Max, and treats Int32.MaxValue as no limit.
			int max = manager.MaxCount;

			codeBuilder.WriteLine($"{variableToSet} = {nameof(SerializationUtility)}.GetBinaryFromJson({jsonVariable}, context, {manager.IsNullable.ToString().ToLower()}, {(max == Int32.MaxValue ? "null" : max.ToString())});");
		}
		#endregion
	}
}
