/*
 * Converts float and double members between runtime objects and JsonObject, and generates C# that
 * reads them from JSON or MessagePack with range handling. The generic base holds the shared
 * behaviour: values are stored as double, clamped to manager.MinDouble and manager.MaxDouble when
 * read back, and converted to the declared type. JsonSerializerDouble and
 * JsonSerializerDoubleNullable differ only in the MessagePack read expression they produce. They
 * choose a validating wrapper when a narrower range is configured and defer to the base otherwise.
 */
using System;
using System.Globalization;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
   /// <summary>
   /// Accepts both the Single and Double type codes, so one pair of subclasses covers float and
   /// double members.
   /// </summary>
   public abstract class JsonSerializerDoubleBase<T> : JsonSerializerBase<T>
   {
      protected override bool CanHandleTypeCode(TypeCode typeCode)
      {
         return (typeCode == TypeCode.Double || typeCode == TypeCode.Single);
      }

      protected override string GetDefinitionType(SerializationManager manager)
      {
         return "float";
      }

      protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
      {
         minString = GetMinDoubleString(manager.MinDouble);
         maxString = GetMaxDoubleString(manager.MaxDouble);
      }

      protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
      {
         return new JsonObject(Convert.ToDouble(value));
      }

      protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
      {
         // Out-of-range values are clamped rather than rejected: with MinDouble 0 and MaxDouble 1,
         // a JSON value of 1.5 becomes 1 and -2 becomes 0.
         object result = Math.Max(manager.MinDouble, Math.Min(manager.MaxDouble,
            json.FloatObject));
         var nonNullableType = manager.Type;
         // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used; the ??
         // keeps the type when it is not nullable at all.
         if (_isNullable)
            nonNullableType = Nullable.GetUnderlyingType(nonNullableType) ?? nonNullableType;
         return Convert.ChangeType(result, nonNullableType);
      }

      protected override bool IsEqual(object value, object defaultValue)
      {
         // Both sides are widened to double before comparing, so a float value and a double
         // default compare by number rather than by boxed type.
         return (Convert.ToDouble(value) == Convert.ToDouble(defaultValue));
      }

      /// <summary>
      /// Gives the C# keyword for float and double and the CLR type name for anything else.
      /// </summary>
      protected static string GetFloatTypeName(Type type)
      {
         TypeCode typeCode = Type.GetTypeCode(type);
         switch (typeCode)
         {
            case TypeCode.Single:
               return "float";
            case TypeCode.Double:
               return "double";
         }
         return type.Name;
      }

      public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
      {
         string cast, nonNullableMinValue, nonNullableMaxValue;
         // Double members need no cast. Everything else, float included, casts the double helper's
         // result, using float? for nullable members.
         if (manager.NonNullableType == typeof(double))
         {
            cast = string.Empty;
            nonNullableMinValue = "double.MinValue";
            nonNullableMaxValue = "double.MaxValue";
         }
         else
         {
            cast = manager.IsNullable ? "(float?)" : "(float)";
            nonNullableMinValue = "float.MinValue";
            nonNullableMaxValue = "float.MaxValue";
         }
         string nullable = manager.IsNullable.ToString().ToLower();

         // The bounds passed are the type's full range, not MinDouble and MaxDouble. For a
         // non-nullable float, json j and target t this emits t =
         // (float)SerializationUtility.GetDoubleFromJson(j, context, false, float.MinValue,
         // float.MaxValue).Value;
         codeBuilder.WriteLine($"{variableToSet} = {cast}SerializationUtility.GetDoubleFromJson({jsonVariable}, context, {nullable}, {nonNullableMinValue}, {nonNullableMaxValue}){(manager.IsNullable ? string.Empty : ".Value")};");
      }
   }

   public class JsonSerializerDouble : JsonSerializerDoubleBase<Double>
   {
      public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
      {
         // Validation code is emitted only when a range narrower than the type's own is
         // configured; otherwise the plain reader is used. The limits are written into the source
         // with invariant-culture number formatting.
         if (manager.Type == typeof(Double) &&
               (manager.MinDouble > Double.MinValue || manager.MaxDouble < Double.MaxValue))
            return "SerializationUtility.ValidateDouble(" + "JsonObject.ReadMessagePackDouble(" + binaryReaderVariable + "), context, " + manager.MinDouble.ToString("R", CultureInfo.InvariantCulture) +
               ", " + manager.MaxDouble.ToString("R", CultureInfo.InvariantCulture) + ")";
         else if (manager.Type == typeof(Single) &&
               (manager.MinDouble > Single.MinValue || manager.MaxDouble < Single.MaxValue))
            return "SerializationUtility.ValidateFloat(" + "JsonObject.ReadMessagePackSingle(" + binaryReaderVariable + "), context, " + manager.MinDouble.ToString("R", CultureInfo.InvariantCulture) +
               ", " + manager.MaxDouble.ToString("R", CultureInfo.InvariantCulture) + ")";
         else
            return base.GetDeserializationCode(manager, binaryReaderVariable);
      }
   }

   public class JsonSerializerDoubleNullable : JsonSerializerDoubleBase<Double?>
   {
      public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
      {
         // Makes the same choice as the non-nullable serializer but tests NonNullableType and uses
         // the nullable read and validate helpers.
         if (manager.NonNullableType == typeof(Double) &&
               (manager.MinDouble > Double.MinValue || manager.MaxDouble < Double.MaxValue))
            return "SerializationUtility.ValidateNullabelDouble(" + "JsonObject.ReadMessagePackNullableDouble(" + binaryReaderVariable + "), context, " + manager.MinDouble.ToString("R", CultureInfo.InvariantCulture) +
               ", " + manager.MaxDouble.ToString("R", CultureInfo.InvariantCulture) + ")";
         else if (manager.NonNullableType == typeof(Single) &&
               (manager.MinDouble > Single.MinValue || manager.MaxDouble < Single.MaxValue))
            return "SerializationUtility.ValidateNullableFloat(" + "JsonObject.ReadMessagePackNullableSingle(" + binaryReaderVariable + "), context, " + manager.MinDouble.ToString("R", CultureInfo.InvariantCulture) +
               ", " + manager.MaxDouble.ToString("R", CultureInfo.InvariantCulture) + ")";
         else
            return base.GetDeserializationCode(manager, binaryReaderVariable);
      }
   }
}
