/*
 * Gives typed JSON serializers their shared behaviour. The constructor records whether T is a
 * Nullable<> and what its underlying type is. CanHandle matches a manager's type against that
 * record, and Serialize and Deserialize drop default or null values before calling the abstract
 * CreateJsonObject and GetValueFromJsonObject. GetDataDefinition builds a schema-like JsonObject
 * from the manager's settings and asks the element, key and value managers' own serializers for
 * their nested definitions. The static helpers and the code-generation members produce C# source
 * text: symbolic names for numeric limits, literal expressions for defaults, and calls to
 * JsonObject or SerializationUtility read and write helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public abstract class JsonSerializerBase<T> : IJsonSerializer
	{
		#region Static Methods
		/// <summary>
		/// Maps a lower bound to a symbolic name when it equals a signed type's minimum, testing
		/// the smallest type first, so -32768 gives "short.min". Any other value falls back to
		/// ToString in the current culture.
		/// </summary>
		protected static string GetMinString(Int64 min = Int64.MinValue)
		{
			if (min == Int16.MinValue)
				return "short.min";
			else if (min == Int32.MinValue)
				return "int.min";
			else if (min == Int64.MinValue)
				return "long.min";
			else
				return min.ToString();
		}

		/// <summary>
		/// Single.MinValue is widened to double and compared exactly, so only that exact bound
		/// yields "float.min".
		/// </summary>
		protected static string GetMinDoubleString(double min = double.MinValue)
		{
			if (min == Single.MinValue)
				return "float.min";
			else if (min == double.MinValue)
				return "double.min";
			else
				return min.ToString();
		}

		/// <summary>
		/// Returns null when max equals defaultValue, which lets callers leave out a limit that is
		/// just the no-limit default. Otherwise the checks run in ascending order, so 255 gives
		/// "byte.max", 32767 gives "short.max" and 65535 gives "ushort.max".
		/// </summary>
		protected static string GetMaxString(UInt64 max, UInt64? defaultValue = null)
		{
			if (!defaultValue.HasValue || max != defaultValue.Value)
			{
				if (max == Byte.MaxValue)
					return "byte.max";
				else if (max == (UInt64)Int16.MaxValue)
					return "short.max";
				else if (max == UInt16.MaxValue)
					return "ushort.max";
				else if (max == Int32.MaxValue)
					return "int.max";
				else if (max == UInt32.MaxValue)
					return "uint.max";
				else if (max == Int64.MaxValue)
					return "long.max";
				else if (max == UInt64.MaxValue)
					return "ulong.max";
				else
					return max.ToString();
			}
			else
			{
				return null;
			}
		}

		protected static string GetMaxDoubleString(double max)
		{
			if (max == Single.MaxValue)
				return "float.max";
			else if (max == double.MaxValue)
				return "double.max";
			else
				return max.ToString();
		}

		/// <summary>
		/// Builds a suffix from the generic arguments, or from an array's element type. Each
		/// position is labelled with a letter prefixed by its parent's label, and the method
		/// recurses into nested generics. For List&lt;Dictionary&lt;int,string&gt;&gt; the result
		/// is "_A_Dictionary_AA_Int32_AB_String". For int[] it is "_A_Int32", and for a plain
		/// non-generic type it is empty.
		/// </summary>
		protected static string GetMethodNameSuffix(Type type, string genericTypePrefix = null)
		{
			var arguments = type.GenericTypeArguments;

			if (arguments.Length == 0)
			{
				// See if it's an array
				if (type.IsArray)
					arguments = new Type[] { type.GetElementType() };
				else
					return String.Empty;
			}

			char current = 'A';
			var suffix = "";

			for (int i = 0; i < arguments.Length; i++)
			{
				var genericArgument = arguments[i];
				var argName = genericArgument.Name;

				// Need to remove the ` from names with generic parameters
				var tickIndex = argName.IndexOf("`");
				// Strips the arity marker, so "Dictionary`2" becomes "Dictionary".
				if (tickIndex > 0)
					argName = argName.Substring(0, tickIndex);

				var argumentType = $"{genericTypePrefix}{(char)(current + i)}";
				suffix += "_" + argumentType + "_" + argName + GetMethodNameSuffix(genericArgument, argumentType);
			}

			return suffix;
		}

		/// <summary>
		/// Returns a C# expression for the manager's default. With no default it returns "null" for
		/// nullable members or when allowNonNull is false. Otherwise it returns an empty string or
		/// array, default(T), or null for abstract types, interfaces and subclassed types that are
		/// not in their own subclass list. Any other type gets a new instance.
		/// </summary>
		protected static string GetDefaultValue(SerializationManager manager, bool allowNonNull = true)
		{
			var defaultValue = manager.Default;
			var type = manager.Type;

			if (defaultValue == null)
			{
				if (manager.IsNullable || !allowNonNull)
					return "null";
				else if (type == typeof(String))
					return "string.Empty";
				else if (type.IsArray)
					return "Array.Empty<" + type.GetElementType().GetCSharpTypeName(true) + ">()";
				else if (type.IsValueType)
					return "default(" + type.GetCSharpTypeName(true) + ")";
				else if (type.IsAbstract || type.IsInterface || (manager.HasDataContractSubclasses && !manager.ListSubclasses.Any(s => s.Type == type)))
					return "null";
				else
					return "new " + type.GetCSharpTypeName(true) + "()";
			}
			else
			{
				// Backslashes are doubled before quotes are escaped, so the backslashes added for
				// quotes are not doubled again; a"b becomes "a\"b".
				if (defaultValue is String str)
				{
					if (str == String.Empty)
						return "string.Empty";
					else
						return "\"" + str.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
				}
				else if (defaultValue is DateTime dt)
				{
					// Non-default dates are rebuilt from Ticks so the generated value matches to
					// the tick.
					if (dt == default(DateTime))
						return "default(DateTime)";
					else
						return $"new DateTime({dt.Ticks})";
				}
				else if (defaultValue is TimeSpan ts)
				{
					if (ts == default(TimeSpan))
						return "default(TimeSpan)";
					else
						return $"new TimeSpan({ts.Ticks})";
				}
				else if (defaultValue is bool)
				{
					// bool.ToString gives "True" or "False", and lowering the case turns it into a
					// C# literal.
					return defaultValue.ToString().ToLower();
				}
				else if (defaultValue is Enum e)
					return "((" + e.GetType().GetCSharpTypeName(true) + ")(" + e.ToString("D") + "))";
				else if (defaultValue is float f)
					return f.ToString("R", CultureInfo.InvariantCulture) + "f";
				else if (defaultValue is double d)
					return d.ToString("R", CultureInfo.InvariantCulture) + "d";
				else if (defaultValue is decimal m)
					return m.ToString(CultureInfo.InvariantCulture) + "m";
				else
				{
					// Remaining types, such as integers, use the invariant culture. The enum,
					// float, double and decimal branches above add a cast or literal suffix so the
					// generated expression keeps its type, and "R" keeps floating values
					// round-trippable.
					return Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
				}
			}
		}

		/// <summary>
		/// Null always counts as a default. A value type is compared with its zero value, and any
		/// non-null reference-type value is not a default.
		/// </summary>
		protected static bool IsDefaultForType(object defaultValue, Type type)
		{
			if (defaultValue == null)
				return true;
			else if (type.IsValueType)
			{
				// Enums are compared against boxed int 0 and against the enum's own zero value,
				// since an enum value boxes as the enum type.
				object valueType = type.IsEnum ? 0 : Activator.CreateInstance(type);

				return defaultValue.Equals(valueType) || type.IsEnum && defaultValue.Equals(Activator.CreateInstance(type));
			}
			else
			{
				return false;
			}
		}
		#endregion


		#region Variables
		/// <summary>
		/// Set once in the constructor from T; CanHandle and GetDeserializationCode read it.
		/// </summary>
		protected bool _isNullable;
		protected Type _nonNullableType;
		#endregion

		#region Constructors
		/// <summary>
		/// For T = int?, _nonNullableType becomes int and _isNullable becomes true. For T = int or
		/// byte[], GetUnderlyingType returns null, so the type is T itself.
		/// </summary>
		protected JsonSerializerBase()
		{
			Type currentType = typeof(T);

			_nonNullableType = Nullable.GetUnderlyingType(currentType);
			_isNullable = _nonNullableType != null;

			if (!_isNullable)
				_nonNullableType = currentType;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Nullability has to match exactly, so an int? manager is refused by a serializer built
		/// for int. After that check, the manager's type is accepted by type code (when a subclass
		/// opts in) or when it is assignable from this serializer's type.
		/// </summary>
		public virtual bool CanHandle(SerializationManager manager)
		{
			Type currentType = manager.Type;

			Type type = Nullable.GetUnderlyingType(currentType);
			bool isNullable = type != null;

			if (!isNullable)
				type = manager.Type;

			if (isNullable != _isNullable)
				return false;
			else
				return CanHandleTypeCode(Type.GetTypeCode(type)) || type.IsAssignableFrom(_nonNullableType);
		}

		/// <summary>
		/// Sub-type definitions (isSubtype true) leave out member-level fields such as the default,
		/// keys and the required flag. A Key of 254 is reported as isInheriting and suppresses the
		/// oneof list. The default is written through ToString, so a null default becomes a null
		/// string.
		/// </summary>
		public virtual JsonObject GetDataDefinition(SerializationManager manager, bool isSubtype, string description = null)
		{
			IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

			dictionary["type"] = new JsonObject(GetDefinitionType(manager));

			GetMinAndMaxString(manager, out String minString, out String maxString);

			if (minString != null)
				dictionary["min"] = new JsonObject(minString);

			if (maxString != null)
				dictionary["max"] = new JsonObject(maxString);

			if (!String.IsNullOrEmpty(description))
				dictionary["description"] = new JsonObject(description);

			dictionary["isNullable"] = new JsonObject(manager.IsNullable);

			if (manager.IsFlags)
				dictionary["isFlags"] = new JsonObject(true);

			if (manager.HasDataContractSubclasses && manager.Key != 254)
			{
				// Place the data contract types
				dictionary["oneof"] = new JsonObject(manager.ListSubclasses.ToDictionary(s => (byte)s.ClassKey, s => new JsonObject(s.Type.GetCSharpTypeName(true))));
			}

			if (!isSubtype)
			{
				// Include the default value
				if (manager.HasDefault)
					dictionary["default"] = new JsonObject(manager.Default?.ToString());

				if (manager.Name != null)
					dictionary["alternateNames"] = new JsonObject(manager.Name);

				dictionary["byteKey"] = new JsonObject((long)manager.Key);

				if (manager.JsonKey != null)
					dictionary["stringKey"] = new JsonObject(manager.JsonKey);

				if (manager.IsRequired)
					dictionary["isRequired"] = new JsonObject(true);

				if (manager.Key == 254)
					dictionary["isInheriting"] = new JsonObject(true);
			}

			AddSubTypeManagersToDataDefinition(manager, dictionary);

			return new JsonObject(dictionary);
		}

		/// <summary>
		/// Each nested manager is described by its own serializer with isSubtype true, so the
		/// nested definitions carry no key or default fields.
		/// </summary>
		protected virtual void AddSubTypeManagersToDataDefinition(SerializationManager manager, IDictionary<String, JsonObject> dictionary)
		{
			// Collections will have subTypes
			if (manager.SubTypeManager != null)
				dictionary["subType"] = manager.SubTypeManager.Serializer.GetDataDefinition(manager.SubTypeManager, true);

			// Dictionaries will have a subTypeKey and a subTypeValue
			if (manager.SubTypeKeyManager != null)
				dictionary["subTypeKey"] = manager.SubTypeKeyManager.Serializer.GetDataDefinition(manager.SubTypeKeyManager, true);

			if (manager.SubTypeValueManager != null)
				dictionary["subTypeValue"] = manager.SubTypeValueManager.Serializer.GetDataDefinition(manager.SubTypeValueManager, true);
		}

		/// <summary>
		/// For a non-required member, a value equal to its default returns null, so the member is
		/// left out. The default is manager.Default if one is set, otherwise default(T). Example: a
		/// non-required int of 0 with no default matches boxed 0 and is omitted, and a null is
		/// omitted whenever the default is also null.
		/// </summary>
		public virtual JsonObject Serialize(object value, Int32 depth, bool isByteKey, SerializationManager manager)
		{
			if (!manager.IsRequired)
			{
				object defaultValue = manager.HasDefault ? manager.Default : default(T);

				if (value == null && defaultValue == null || value != null && defaultValue != null && IsEqual(value, defaultValue))
					return null;
			}

			// In general, serializers do not serialize null values.  Exceptions are either for known default serializers (such as List<...>) or for a complex serialized object
			if (value == null)
				return new JsonObject((String)null);

			// Only reached with a non-null value, so subclasses never receive null here.
			return CreateJsonObject(value, depth, isByteKey, manager);
		}

		/// <summary>
		/// A null reference or a JSON null returns null without calling the subclass.
		/// </summary>
		public virtual Object Deserialize(JsonObject value, Int32 depth, SerializationManager manager)
		{
			if (value?.IsNull ?? true)
				return null;

			return GetValueFromJsonObject(value, depth, manager);
		}
		#endregion

		#region Protected Methods
		protected abstract JsonObject CreateJsonObject(object value, Int32 depth, bool isByteKey, SerializationManager manager);
		protected abstract Object GetValueFromJsonObject(JsonObject json, Int32 depth, SerializationManager manager);

		protected abstract String GetDefinitionType(SerializationManager manager);

		/// <summary>
		/// False by default, so unless a subclass overrides this, matching relies on type
		/// assignability alone.
		/// </summary>
		protected virtual bool CanHandleTypeCode(TypeCode typeCode)
		{
			return false;
		}

		/// <summary>
		/// Serialize calls this only when both arguments are non-null.
		/// </summary>
		protected virtual bool IsEqual(object value, object defaultValue)
		{
			return value.Equals(defaultValue);
		}

		/// <summary>
		/// Null means no limit, and GetDataDefinition then leaves out the "min" or "max" entry.
		/// </summary>
		protected virtual void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
		{
			minString = null;
			maxString = null;
		}
		#endregion

		#region IMessagePackSerializationCode
		/// <summary>
		/// Builds the reader call name from the non-nullable type name with its first letter
		/// upper-cased; Int32 gives ReadMessagePackInt32, or ReadMessagePackNullableInt32 when T is
		/// nullable.
		/// </summary>
		public virtual string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
		{
			var typeName = manager.NonNullableType.Name;

			var first = typeName[0];
			var capital = Char.ToUpper(first);
			if (capital != first)
				typeName = capital.ToString() + typeName.Substring(1);

			if (_isNullable)
				return $"{nameof(JsonObject)}.ReadMessagePackNullable{typeName}({binaryReaderVariable})";
			else
				return $"{nameof(JsonObject)}.ReadMessagePack{typeName}({binaryReaderVariable})";
		}

		/// <summary>
		/// Empty by default, so no helper code is emitted.
		/// </summary>
		public virtual void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
		{
		}

		public virtual string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable)
		{
			return $"{nameof(JsonObject)}.WriteMessagePack({binaryWriterVariable}, {referenceVariable})";
		}

		/// <summary>
		/// By default the reference itself is the value to serialize, with no conversion.
		/// </summary>
		public virtual string GetValueToSerialize(SerializationManager manager, string referenceVariable) => referenceVariable;

		public virtual void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
		{
		}
		#endregion

		#region IJsonSerializationCode Members
		public abstract void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, String jsonVariable, String variableToSet);
		
		/// <summary>
		/// A non-nullable type is wrapped directly. A nullable one with a non-null default, or a
		/// required one, gets a HasValue test that emits a JSON null when the value is absent. Any
		/// other case reads .Value with no check.
		/// </summary>
		public virtual void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, String variable, String variableToSet)
		{
			if (manager.NonNullableType == manager.Type)
				codeBuilder.WriteLine(variableToSet + " = new " + nameof(JsonObject) + "(" + variable + ");");
			else if (manager.HasDefault && manager.Default != null || manager.IsRequired)
				codeBuilder.WriteLine($"{variableToSet} = {variable}.HasValue ? new {nameof(JsonObject)}({variable}.Value) : new {nameof(JsonObject)}((string)null);");
			else
				codeBuilder.WriteLine(variableToSet + " = new " + nameof(JsonObject) + "(" + variable + ".Value);");
		}
		#endregion
	}
}
