/*
 * Shared base for double and float serializers, both nullable and non-nullable. Values are carried
 * as Double in JSON and converted back to the member's own type when read.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public abstract class JsonSerializerDoubleBase<T> : JsonSerializerBase<T>
	{
		#region CanHandle

		/// <summary>
		/// Both Double and Single type codes are handled here, so float members use these
		/// serializers too.
		/// </summary>
		protected override Boolean CanHandleTypeCode(TypeCode typeCode)
		{
			return typeCode == TypeCode.Double || typeCode == TypeCode.Single;
		}

		#endregion

		#region Serialize

		protected override String GetDefinitionType(SerializationManager manager)
		{
			return "float";
		}

		protected override void GetMinAndMaxString(SerializationManager manager, out String minString, out String maxString)
		{
			minString = JsonSerializerBase<T>.GetMinDoubleString(manager.MinDouble);
			maxString = JsonSerializerBase<T>.GetMaxDoubleString(manager.MaxDouble);
		}

		protected override JsonObject CreateJsonObject(Object value, Int32 depth, Boolean isByteKey, SerializationManager manager)
		{
			// Any numeric input is widened to Double before being stored.
			return new JsonObject(Convert.ToDouble(value));
		}

		#endregion

		#region Deserialize

		protected override Object GetValueFromJsonObject(JsonObject json, Int32 depth, SerializationManager manager)
		{
			// The JSON number is clamped into [MinDouble, MaxDouble]; for example, a range of 0 to
			// 10 and a JSON value of 12.5 give 10.
			Double doubleValue = Math.Max(manager.MinDouble, Math.Min(manager.MaxDouble, json.FloatObject));
			Type type = manager.Type;
			if (_isNullable)
				type = Nullable.GetUnderlyingType(type) ?? type;
			Object ret = System.Convert.ChangeType(doubleValue, type);
			return ret;
		}

		protected override Boolean IsEqual(Object value, Object defaultValue)
		{
			// Values are compared as doubles, so a float 1.5f equals a double default of 1.5.
			return Convert.ToDouble(value) == Convert.ToDouble(defaultValue);
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Returns the C# keyword for float and double, and the plain type name for anything else.
		/// </summary>
		protected static String GetFloatTypeName(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Single:
					return "float";
				case TypeCode.Double:
					return "double";
				default:
					return type.Name;
			}
		}

		#endregion

		#region Code Generation

		/// <summary>
		/// Always passes the full limits of double or float here, not the manager's range. A float
		/// needs a cast from the returned double, and a non-nullable member takes .Value, for
		/// example "x = (float)SerializationUtility.GetDoubleFromJson(json, context, false,
		/// float.MinValue, float.MaxValue).Value;".
		/// </summary>
		public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
			String jsonVariable, String variableToSet)
		{
			String castString;
			String minString;
			String maxString;
			if (manager.NonNullableType == typeof(Double))
			{
				castString = String.Empty;
				minString = "double.MinValue";
				maxString = "double.MaxValue";
			}
			else
			{
				castString = manager.IsNullable ? "(float?)" : "(float)";
				minString = "float.MinValue";
				maxString = "float.MaxValue";
			}
			String isNullableString = manager.IsNullable.ToString().ToLower();

			codeBuilder.WriteLine(variableToSet + " = " + castString +
				"SerializationUtility.GetDoubleFromJson(" + jsonVariable + ", context, " + isNullableString + ", " + minString + ", " + maxString + ")" +
				(manager.IsNullable ? String.Empty : ".Value") + ";");
		}
		#endregion
	}
}
