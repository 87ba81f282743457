/*
 * Shared base for nullable and non-nullable enum serializers. It picks types by nullability,
 * reports a value range taken from the enum's members, clamps JSON integers into the manager's
 * range, and emits JSON read code built on GetEnumFromJson.
 */
using System;
using System.Reflection;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public abstract class JsonSerializerEnumBase<T> : JsonSerializerIntegerBase<T>
	{
		#region CanHandle

		public override Boolean CanHandle(SerializationManager manager)
		{
			Type type = manager.Type;
			Type nullableUnderlyingType = Nullable.GetUnderlyingType(type);

			// The nullable variant accepts only Nullable<enum>, and the non-nullable variant only
			// a plain enum, so the two never claim the same type.
			if (_isNullable)
			{
				if (nullableUnderlyingType == null)
					return false;
				return nullableUnderlyingType.IsEnum;
			}
			else
			{
				return (nullableUnderlyingType == null && type.IsEnum);
			}
		}

		#endregion

		#region Serialize

		protected override String GetDefinitionType(SerializationManager manager)
		{
			return manager.Type.Name;
		}

		#endregion

		#region Deserialize

		protected override Object GetValueFromJsonObject(JsonObject json, Int32 depth, SerializationManager manager)
		{
			// The JSON integer is clamped to [Min, Max] before conversion, so a value outside the
			// range becomes the nearest bound.
			Object objectValue = Math.Max(manager.Min, Math.Min((Int64)manager.Max, json.IntegerObject));
			return Enum.ToObject(manager.Type, objectValue);
		}

		protected override void GetMinAndMaxString(SerializationManager manager, out String minString, out String maxString)
		{
			Type enumType = manager.Type;
			if (_isNullable)
				enumType = Nullable.GetUnderlyingType(enumType);
			Boolean isFlags = Attribute.GetCustomAttribute(enumType, typeof(FlagsAttribute)) != null;
			// A flags enum starts at 0 for both bounds: min only drops for a negative member, and
			// max is the OR of all members. For example, flags 1, 2 and 8 give a min of 0 and a
			// max of 11. A plain enum takes its lowest and highest members; for example, -1, 3 and
			// 7 give -1 and 7.
			Int64 min = isFlags ? 0L : Int64.MaxValue;
			Int64 max = isFlags ? 0L : Int64.MinValue;
			foreach (Object obj in Enum.GetValues(enumType))
			{
				Int64 curValue = Convert.ToInt64(obj);
				if (curValue < min)
					min = curValue;
				if (isFlags)
					max |= curValue;
				else if (curValue > max)
					max = curValue;
			}
			minString = min.ToString();
			// With no members, these stay at 0 or Int64.MaxValue and 0 or Int64.MinValue.
			maxString = max.ToString();
		}
		#endregion

		#region Code Generation

		/// <summary>
		/// The generic argument is the non-nullable enum type. The nullable flag chooses between
		/// keeping the nullable result and taking .Value.
		/// </summary>
		public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
			String jsonVariable, String variableToSet)
		{
			String isNullableString = manager.IsNullable.ToString().ToLower();
			String isFlagsString = manager.IsFlags.ToString().ToLower();
			String typeName = ObjectUtility.GetCSharpTypeName(manager.Type, true);
			String primitiveTypeName = ObjectUtility.GetCSharpTypeName(manager.NonNullableType, true);

			codeBuilder.WriteLine(variableToSet + " = (" + typeName + ")SerializationUtility.GetEnumFromJson<" + primitiveTypeName +
				">(" + jsonVariable + ", context, " + isNullableString + ", " + isFlagsString + ")" +
				(manager.IsNullable ? String.Empty : ".Value") + ";");
		}
		#endregion
	}
}
