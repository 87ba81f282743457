/*
 * Maps enum members, plain and nullable, to integers in JSON and MessagePack, and generates C#
 * that reads, validates and writes them. The generic base decides which types it claims by
 * nullability and reports a range computed from the enum's declared values. It also clamps
 * incoming JSON integers to manager.Min and manager.Max before turning them into the enum. The two
 * subclasses each write one private read helper per enum type, named from its full type name, and
 * return a call to it. The name built when writing the helper and the name built for the call must
 * stay identical. Writes use an integer cast chosen from the enum's underlying type.
 */
using System;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
   public abstract class JsonSerializerEnumBase<T> : JsonSerializerIntegerBase<T>
   {
      public override bool CanHandle(SerializationManager manager)
      {
         var type = manager.Type;
         Type nonNullableType = Nullable.GetUnderlyingType(type);
         // GetUnderlyingType returns null for anything that is not Nullable<T>, so with
         // _isNullable set only Nullable<E> matches, and otherwise only a bare enum E.
         if (_isNullable)
            return (nonNullableType != null && nonNullableType.IsEnum);
         else
            return (nonNullableType == null && type.IsEnum);
      }

      protected override string GetDefinitionType(SerializationManager manager)
      {
         return manager.Type.Name;
      }

      protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
      {
         // An out-of-range JSON number becomes the nearest bound rather than an error, and
         // Enum.ToObject accepts values that name no member.
         var value = Math.Max(manager.Min, Math.Min((long)manager.Max, json.IntegerObject));
         return Enum.ToObject(manager.Type, value);
      }

      protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
      {
         Type enumType = manager.Type;
         if (_isNullable)
            enumType = Nullable.GetUnderlyingType(enumType);
         // For nullable members the attribute is looked up on the enum itself, after the Nullable
         // wrapper is removed.
         bool isFlags = (Attribute.GetCustomAttribute(enumType,
            typeof(FlagsAttribute)) != null);

         // Flags enums start the range at zero and build the maximum by OR-ing every member; plain
         // enums start at the opposite extremes so the first member sets both. Flags members 1, 2
         // and 4 report 0 to 7; plain members -1, 3 and 5 report -1 to 5.
         long min = isFlags ? 0 : long.MaxValue, max = isFlags ? 0 : long.MinValue;

         foreach (var value in Enum.GetValues(enumType))
         {
            long convertedValue = Convert.ToInt64(value);
            if (convertedValue < min)
               min = convertedValue;
            if (isFlags)
               max |= convertedValue;
            else if (convertedValue > max)
               max = convertedValue;
         }

         minString = min.ToString();
         maxString = max.ToString();
      }

      public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
      {
         var nullable = manager.IsNullable.ToString().ToLower();
         var isFlags = manager.IsFlags.ToString().ToLower();
         var fullTypeName = ObjectUtility.GetCSharpTypeName(manager.Type, true);
         var nonNullableFullTypeName = ObjectUtility.GetCSharpTypeName(manager.NonNullableType, true);

         // For a non-nullable enum type E, json j and target t this emits t =
         // (E)SerializationUtility.GetEnumFromJson<E>(j, context, false, false).Value; with the
         // flags argument taken from manager.IsFlags.
         codeBuilder.WriteLine($"{variableToSet} = ({fullTypeName})SerializationUtility.GetEnumFromJson<{nonNullableFullTypeName}>({jsonVariable}, " +
               $"context, {nullable}, {isFlags}){(manager.IsNullable ? string.Empty : ".Value")};");
      }
   }

   public class JsonSerializerEnum : JsonSerializerEnumBase<long>
   {
      public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
      {
         var type = manager.Type;
         var fullTypeName = ObjectUtility.GetCSharpTypeName(type, true);
         // Dots become underscores to form an identifier, so A.B.Color gives
         // DeserializeEnum_A_B_Color; GetDeserializationCode must build the same name.
         var deserializeMethodName = "DeserializeEnum_" + fullTypeName.Replace('.', '_');

         if (!codeBuilder.TryAddMethod(deserializeMethodName))
            return;

         codeBuilder.WriteLine($"private static {fullTypeName} {deserializeMethodName}(BinaryReader reader, SerializationContext context)");
         codeBuilder.StartBlock();
         // The integer is read as 64 bits and cast to the enum. Validation runs only when the
         // context collects errors; otherwise undeclared values pass through unchanged.
         codeBuilder.WriteLine(fullTypeName + " x = (" + fullTypeName + ") JsonObject.ReadMessagePackInt64(reader);");
         codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)", "SerializationUtility.ValidateEnum(x, context, " + manager.IsFlags.ToString().ToLower() +
               ");");
         codeBuilder.WriteLine("return x;");
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("");
      }

      public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) =>
            $"DeserializeEnum_{ObjectUtility.GetCSharpTypeName(manager.Type, true).Replace('.', '_')}({binaryReaderVariable}, context)";

      public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable) =>
            $"JsonObject.WriteMessagePack({binaryWriterVariable}, {GetValueToSerialize(manager, referenceVariable)})";

      public override string GetValueToSerialize(SerializationManager manager, string referenceVariable)
      {
         // A byte-based enum gives (byte)x, an sbyte- or short-based one gives (short)x, and
         // uint-, long- and ulong-based enums fall through to (long)x.
         var underlyingType = Enum.GetUnderlyingType(manager.Type);
         TypeCode underlyingTypeCode = Type.GetTypeCode(underlyingType);
         switch (underlyingTypeCode)
         {
            case TypeCode.Byte:
               return "(byte)" + referenceVariable;
            case TypeCode.SByte:
            case TypeCode.Int16:
               return "(short)" + referenceVariable;
            case TypeCode.UInt16:
            case TypeCode.Int32:
               return "(int)" + referenceVariable;
            default:
               return "(long)" + referenceVariable;
         }
      }

      public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable,
            string variableToSet)
      {
         // JSON always stores the enum as a long, whatever its underlying type.
         codeBuilder.WriteLine(variableToSet + " = new JsonObject((long)" + variable + ");");
      }
   }

   public class JsonSerializerEnumNullable : JsonSerializerEnumBase<long?>
   {
      public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
      {
         // The helper is named and typed from the enum itself, with ? added to the return type.
         var type = manager.NonNullableType;
         var fullTypeName = ObjectUtility.GetCSharpTypeName(type, true);
         var deserializeMethodName = "DeserializeNullableEnum_" + fullTypeName.Replace('.', '_');

         if (!codeBuilder.TryAddMethod(deserializeMethodName))
            return;

         codeBuilder.WriteLine($"private static {fullTypeName}? {deserializeMethodName}(BinaryReader reader, SerializationContext context)");
         codeBuilder.StartBlock();
         // The nullable read can yield null, and validation is skipped for null values.
         codeBuilder.WriteLine(fullTypeName + "? x = (" + fullTypeName + "?) JsonObject.ReadMessagePackNullableInt64(reader);");
         codeBuilder.WriteIfThen("if (x.HasValue && context.IsCollectingDeserializationErrors)", "SerializationUtility.ValidateEnum(x.Value, context, " + manager.IsFlags.ToString().ToLower() +
               ");");
         codeBuilder.WriteLine("return x;");
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("");
      }

      protected override string GetDefinitionType(SerializationManager manager)
      {
         var type = manager.Type;
         var underlyingType = Nullable.GetUnderlyingType(type);
         // Returns the enum's own name rather than the Nullable wrapper's.
         return underlyingType.Name;
      }

      protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
      {
         var value = Math.Max(manager.Min, Math.Min((long)manager.Max, json.IntegerObject));
         // Enum.ToObject needs the enum type itself, so the Nullable wrapper is removed first.
         return Enum.ToObject(Nullable.GetUnderlyingType(manager.Type), value);
      }

      public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable) =>
            $"DeserializeNullableEnum_{ObjectUtility.GetCSharpTypeName(manager.NonNullableType, true).Replace('.', '_')}({binaryReaderVariable}, context)";

      public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable) =>
            $"JsonObject.WriteMessagePack({binaryWriterVariable}, {GetValueToSerialize(manager, referenceVariable)})";

      public override string GetValueToSerialize(SerializationManager manager, string referenceVariable)
      {
         var underlyingType = Enum.GetUnderlyingType(Nullable.GetUnderlyingType(manager.Type));
         TypeCode underlyingTypeCode = Type.GetTypeCode(underlyingType);
         // Without a default, .Value unwraps before the cast; with a default the cast keeps
         // nullability. An int-based enum gives (int)x.Value in the first case and (int?)x in the
         // second.
         string valueCode = (manager.Default == null ? referenceVariable + ".Value" : referenceVariable);
         string caster = (manager.Default == null ? string.Empty : "?");
         switch (underlyingTypeCode)
         {
            case TypeCode.Byte:
               return "(byte" + caster + ")" + valueCode;
            case TypeCode.SByte:
            case TypeCode.Int16:
               return "(short" + caster + ")" + valueCode;
            case TypeCode.UInt16:
            case TypeCode.Int32:
               return "(int" + caster + ")" + valueCode;
            default:
               return "(long" + caster + ")" + valueCode;
         }
      }

      public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable,
            string variableToSet)
      {
         // Required members or members with a non-null default get a null check that writes a JSON
         // null; otherwise .Value is read directly.
         if ((manager.HasDefault && manager.Default != null) ||
               manager.IsRequired)
            codeBuilder.WriteLine($"{variableToSet} = {variable}.HasValue ? new JsonObject((long){variable}.Value) : new JsonObject((string)null);");
         else
            codeBuilder.WriteLine(variableToSet + " = new JsonObject((long)" + variable + ".Value);");
      }
   }
}
