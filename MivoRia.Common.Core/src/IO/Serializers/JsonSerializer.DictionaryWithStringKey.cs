/*
 * Converts dictionaries with string keys between objects, JSON trees and MessagePack, and emits C#
 * source that does the same work without reflection. At run time, CreateJsonObject and
 * GetValueFromJsonObject hand each value to the value serializer of manager.SubTypeValueManager,
 * one depth level down. The Create*Code methods each write one named static method once per
 * CodeBuilder, and the Get*Code methods return a call to that method. The caller must run the
 * Create method before the generated call is compiled. The Write*Code methods instead inline JSON
 * conversion code into the caller's block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
// ReSharper disable RedundantUsingDirective
using System.Linq;
using System.Reflection;
// ReSharper restore RedundantUsingDirective
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
	public class JsonSerializerDictionaryWithStringKey : JsonSerializerBase<IDictionary>
	{
		#region Members

		/// <summary>
		/// Caches the Dictionary&lt;string, TValue&gt;(int) constructor for each value type, so
		/// MakeGenericType and GetConstructor run once per type. It is shared by every call on this
		/// instance and guarded by _lockObject.
		/// </summary>
		private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();
		private Object _lockObject = new Object();

		#endregion

		#region CanHandle

		/// <summary>
		/// Claims a dictionary only when its key type is string and SerializeDictionaryValues is
		/// null or empty. Other key types or value-serialization modes fall to other serializers.
		/// </summary>
		public override Boolean CanHandle(SerializationManager manager)
		{
			return SerializationManager.IsDictionary(manager.Type) &&
				manager.SubTypeKeyManager != null &&
				typeof(String).IsAssignableFrom(manager.SubTypeKeyManager.Type) &&
				String.IsNullOrEmpty(manager.SerializeDictionaryValues);
		}

		#endregion

		#region Serialization

		protected override String GetDefinitionType(SerializationManager manager)
		{
			return "map";
		}

		protected override void GetMinAndMaxString(SerializationManager manager, out String minString, out String maxString)
		{
			minString = null;
			// No lower bound is reported; the upper bound comes from manager.Max.
			maxString = JsonSerializerBase<IDictionary>.GetMaxString(manager.Max, UInt64.MaxValue);
		}

		protected override JsonObject CreateJsonObject(Object value, int depth, Boolean isByteKey, SerializationManager manager)
		{
			// Each key is cast to String, which CanHandle guarantees by requiring a string key
			// type.
			IDictionary dictionary = (IDictionary)value;
			Int32 count = dictionary.Count;
			// Values sit one level below the dictionary, so their depth is depth + 1.
			Int32 newDepth = depth + 1;
			var subManagerValue = manager.SubTypeValueManager;
			var serializerValue = subManagerValue.Serializer;
			IDictionary<String, JsonObject> dictionaryObject = new Dictionary<String, JsonObject>(count);
			foreach (DictionaryEntry entry in dictionary)
			{
				String stringValue = (String)entry.Key;
				dictionaryObject[stringValue] = serializerValue.Serialize(entry.Value, newDepth, isByteKey, subManagerValue);
			}
			return new JsonObject(dictionaryObject);
		}

		#endregion

		#region Deserialization

		/// <summary>
		/// Accepts either a JSON object or a flat array of alternating key and value items, and
		/// returns null for any other JSON. Both branches stop after manager.MaxCount entries.
		/// </summary>
		protected override Object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
		{
			var dictionary = json.DictionaryObject;
			var array = json.ArrayObject;
			IDictionary ret = null;

			if (dictionary != null || array != null)
			{
				var subManagerValue = manager.SubTypeValueManager;
				var serializerValue = subManagerValue.Serializer;
				Type typeValue = subManagerValue.Type;
				ConstructorInfo ctor;
				Int32 newDepth = depth + 1;
				// The lock keeps concurrent deserializations from reading and writing the shared
				// constructor cache at the same time.
				lock (_lockObject)
				{
					if (!_dictionaryConstructors.TryGetValue(typeValue, out ctor))
					{
						// The result is always a Dictionary<string, TValue> built from the value
						// type, whatever concrete dictionary type was declared.
						Type concreteType = typeof(Dictionary<,>).MakeGenericType(typeof(String), typeValue);
						ctor = concreteType.GetConstructor(new Type[] { typeof(Int32) });
						// We don't want to save so many constructor infos that we clog up the memory
						if (_dictionaryConstructors.Count < Int16.MaxValue)
							_dictionaryConstructors[typeValue] = ctor;
					}
				}
				if (dictionary != null)
				{
					Int32 countToUse = Math.Min(dictionary.Count, manager.MaxCount);
					// Capacity is twice the capped count plus one; for example, 4 entries give 9.
					ret = (IDictionary)ctor.Invoke(new object[] { 2 * countToUse + 1 }); 
					Int32 count = 0;
					foreach (var kvp in dictionary)
					{
						ret[kvp.Key] = serializerValue.Deserialize(kvp.Value, newDepth, subManagerValue);
						++count;
						// The count is checked after each insert, so at most countToUse entries
						// are kept and the rest of the JSON object is ignored.
						if (count >= countToUse)
							break;
					}
				}
				else
				{
					// Array items come in pairs, so the cap is twice MaxCount; the Int64 cast
					// keeps 2 * Int32.MaxValue from overflowing. For example, MaxCount 3 and 10
					// items give countToUse 6, so the pairs at 0/1, 2/3 and 4/5 are read.
					Int32 countToUse = (Int32)Math.Min(array.Count, ((Int64)manager.MaxCount) * 2);
					ret = (IDictionary)ctor.Invoke(new object[] { countToUse + 1 });
					for (Int32 i = 0; i < countToUse; i += 2)
					{
						// The even item is the key, read as a string, and the odd item after it is
						// the value.
						ret[array[i].StringObject] = serializerValue.Deserialize(array[i + 1], newDepth, subManagerValue);
					}
				}
			}

			return ret;
		}
		/// <summary>
		/// Builds the shared name of the generated method from the dictionary type. The Get*Code
		/// and Create*Code methods must agree on it.
		/// </summary>
		private String GetMethodName(Type type, Boolean serializing)
		{
			if (serializing)
				return "SerializeDictionary_" + JsonSerializerBase<IDictionary>.GetMethodNameSuffix(type, String.Empty);
			else
				return "DeserializeDictionary_" + JsonSerializerBase<IDictionary>.GetMethodNameSuffix(type, String.Empty);
		}

		public override String GetDeserializationCode(SerializationManager manager, String binaryReaderVariable)
		{
			// Non-nullable members are wrapped in EnsureNotNull, so a nil map read from the stream
			// goes through that check instead of being stored as null directly.
			String ret = GetMethodName(manager.Type, false) + "(" + binaryReaderVariable + ", context)";
			if (manager.IsNullable)
				return ret;
			else
				return "SerializationUtility.EnsureNotNull(" + ret + ", context)";
		}
		public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
		{
			Type type = manager.Type;
			String methodName = GetMethodName(type, false);
			// TryAddMethod returning false means this method was already emitted for the type, so
			// nothing is written twice.
			if (!codeBuilder.TryAddMethod(methodName))
				return;
			SerializationManager managerKey = manager.SubTypeKeyManager;
			SerializationManager managerValue = manager.SubTypeValueManager;
			IJsonSerializer serializerValue = managerValue.Serializer;
			Type typeValue = managerValue.Type;
			String typeName = ObjectUtility.GetCSharpTypeName(type, true);
			String typeValueName = ObjectUtility.GetCSharpTypeName(typeValue, true);

			// A Max of zero or less, or Int32.MaxValue and above, means no entry limit, so no
			// maxItems constant is emitted.
			Int32? maxEntries = (manager.Max <= 0 || manager.Max >= Int32.MaxValue) ? null : (Int32?)manager.Max;
			// The value type's own helper methods are emitted first, so the call in the loop body
			// below refers to a method that exists.
			serializerValue.CreateDeserializationCode(managerValue, codeBuilder);
			codeBuilder.WriteLine("public static " + typeName + " " + methodName + "(BinaryReader reader, SerializationContext context)");
			codeBuilder.StartBlock();
			if (maxEntries.HasValue)
				codeBuilder.WriteLine(String.Format("const int maxItems = {0};", maxEntries));
			codeBuilder.WriteLine(typeName + " ret = null;");
			// A null length means the map was written as nil, so ret stays null.
			codeBuilder.WriteLine("int? nullableCount = JsonObject.ReadMessagePackMapLength(reader);");
			codeBuilder.WriteLine("if (nullableCount.HasValue)");
			codeBuilder.StartBlock(); // if nullableCount
			codeBuilder.WriteLine("int count = nullableCount.Value;");
			if (maxEntries.HasValue)
				codeBuilder.WriteLine("int countToUse = Math.Min(count, maxItems);");
			else
				codeBuilder.WriteLine("int countToUse = count;");
			codeBuilder.WriteLine("ret = new Dictionary<string, " + typeValueName + ">(2 * countToUse + 1);");
			codeBuilder.WriteLine("MessagePackException exHold = null;");
			// readingValue records whether a failure happened while reading a value rather than a
			// key. The finally block passes its inverse to the helper.
			codeBuilder.WriteLine("bool readingValue = false;");
			codeBuilder.WriteLine("int i = 0;");
			codeBuilder.WriteLine("try");
			codeBuilder.StartBlock(); // try
			codeBuilder.WriteLine("for (; i < countToUse; i++)");
			codeBuilder.StartBlock(); // for
			codeBuilder.WriteLine("context.IncrementDepth(0, \"Key\");");
			// Keys are read with the key manager's nullability and, when it is in range, its Max
			// as a length limit; otherwise null is passed.
			codeBuilder.WriteLine("string key = SerializationUtility.DeserializeString(reader, context, "+managerKey.IsNullable.ToString().ToLower()+", "+(managerKey.Max > 0 && managerKey.Max < Int32.MaxValue ? managerKey.Max.ToString() : "null")+");");
			codeBuilder.WriteLine("context.DecrementDepth();");
			codeBuilder.WriteLine("readingValue = true;");
			codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
			codeBuilder.WriteLine("ret[key] = " + serializerValue.GetDeserializationCode(managerValue, "reader") + ";");
			codeBuilder.WriteLine("context.DecrementDepth();");
			codeBuilder.WriteLine("readingValue = false;");
			codeBuilder.EndBlock(); // for
			codeBuilder.EndBlock(); // try
			codeBuilder.WriteLine("catch (MessagePackException ex)");
			codeBuilder.StartBlock(); // catch
			// The failing key or value left its IncrementDepth unmatched, so the catch removes
			// that level.
			codeBuilder.WriteLine("context.DecrementDepth();");
			codeBuilder.WriteLine("exHold = ex;");
			// When errors are being collected, the exception is kept in exHold and reading
			// continues in finally; otherwise it propagates.
			codeBuilder.WriteIfThen("if (!context.IsCollectingDeserializationErrors)", "throw;");
			codeBuilder.EndBlock(); // catch
			codeBuilder.WriteLine("finally");
			codeBuilder.StartBlock(); // finally
			// Runs on success too: entries beyond the cap still have to be read from the stream.
			// For example, a count of 10 with maxItems 4 reads 4 entries in the loop and passes 6
			// here.
			codeBuilder.WriteLine("SerializationUtility.ReadRemainingDictionaryItemsFromStream(reader, count - i, context, exHold, !readingValue);");
			codeBuilder.EndBlock(); // finally
			codeBuilder.EndBlock(); // if nullableCount

			codeBuilder.WriteLine("return ret;");
			codeBuilder.EndBlock(); // method
			codeBuilder.NewLine();
		}
		#endregion

		#region Code Generation

		public override String GetSerializationCode(SerializationManager manager, String referenceVariable, String binaryWriterVariable)
		{
			return GetMethodName(manager.Type, true) + "(" + binaryWriterVariable + ", " + referenceVariable + ", context)";
		}

		/// <summary>
		/// Emits a writer that writes a null dictionary as MessagePack nil. Any other dictionary
		/// gets a map header with its Count, then each key as a string followed by its value, one
		/// depth level in.
		/// </summary>
		public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
		{
			var type = manager.Type;
			String methodName = GetMethodName(type, true);
			if (!codeBuilder.TryAddMethod(methodName))
				return;
			var managerValue = manager.SubTypeValueManager;
			var serializerValue = managerValue.Serializer;
			var typeValue = managerValue.Type;
			String typeName = ObjectUtility.GetCSharpTypeName(type, true);
			String typeValueName = ObjectUtility.GetCSharpTypeName(typeValue, true);
			// The value helper methods are emitted before this method so its loop body can call
			// them.
			serializerValue.CreateSerializationCode(managerValue, codeBuilder);

			String serializationCodeForValue = serializerValue.GetSerializationCode(managerValue, "keyValue.Value", "writer");
			codeBuilder.WriteLine("public static void " + methodName + "(BinaryWriter writer, " + typeName + " dictionary, SerializationContext context)");
			codeBuilder.StartBlock(); // method

			codeBuilder.WriteLine("if (dictionary == null)");
			codeBuilder.StartBlock(); // if
			codeBuilder.WriteLine("JsonObject.WriteMessagePackNil(writer);");
			codeBuilder.EndBlock(); // if
			codeBuilder.WriteLine("else");
			codeBuilder.StartBlock(); // else
			codeBuilder.WriteLine("JsonObject.StartWriteMessagePackMap(writer, dictionary.Count);");
			codeBuilder.WriteLine("foreach (var keyValue in dictionary)");
			codeBuilder.StartBlock(); // foreach
			codeBuilder.WriteLine("JsonObject.WriteMessagePack(writer, keyValue.Key);");
			codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
			codeBuilder.WriteLine(serializationCodeForValue + ";");
			codeBuilder.WriteLine("context.DecrementDepth();");
			codeBuilder.EndBlock(); // foreach
			codeBuilder.EndBlock(); // else

			codeBuilder.EndBlock(); // method
			codeBuilder.NewLine();
		}

		/// <summary>
		/// Inlines code that builds a JsonObject dictionary from variable. The unique id suffixes
		/// keep the locals of nested dictionaries from colliding in the same generated method.
		/// </summary>
		public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder,
			String variable, String variableToSet)
		{
			var id = codeBuilder.GetUniqueId();
			var dict_Var = "dictionary_" + id;
			var kv_Var = "keyValue_" + id;
			var count_Var = "count_" + id;
			var value_Var = "value_" + id;
			var json_Var = "json_" + id;

			// The null branch is emitted only for required members or members with a non-null
			// default. Otherwise the generated code reads .Count directly from the variable.
			var isNullable = (manager.HasDefault && manager.Default != null) || manager.IsRequired;
			if (isNullable)
			{
				codeBuilder.WriteLine("if (" + variable + " == null)");
				codeBuilder.StartBlock(); // if
				codeBuilder.WriteLine(variableToSet + " = new JsonObject((string)null);");
				codeBuilder.EndBlock(); // if
				codeBuilder.WriteLine("else");
				codeBuilder.StartBlock(); // else
			}

			codeBuilder.WriteLine("int " + count_Var + " = " + variable + ".Count;");
			codeBuilder.WriteLine("Dictionary<string, JsonObject> " + dict_Var + " = new Dictionary<string, JsonObject>(2*" + count_Var + "+1);");

			// Get the value data
			var valueManager = manager.SubTypeValueManager;
			var valueSerializer = valueManager.Serializer;
			var valueTypeName = ObjectUtility.GetCSharpTypeName(valueManager.Type, true);

			codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
			codeBuilder.WriteLine("foreach (KeyValuePair<string, " + valueTypeName + "> " + kv_Var + " in " + variable + ")");
			codeBuilder.StartBlock(); // foreach
			codeBuilder.WriteLine("JsonObject " + json_Var + ";");
			codeBuilder.WriteLine(valueTypeName + " " + value_Var + " = " + kv_Var + ".Value;");
			// The value serializer writes its own conversion code, which sets json_Var from
			// value_Var.
			valueSerializer.WriteJsonSerializationCode(valueManager, codeBuilder, value_Var, json_Var);
			codeBuilder.WriteLine(dict_Var + "[" + kv_Var + ".Key] = " + json_Var + ";");
			codeBuilder.EndBlock(); // foreach
			codeBuilder.WriteLine("context.DecrementDepth();");
			codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + dict_Var + ");");

			if (isNullable)
				codeBuilder.EndBlock(); // else
		}

		/// <summary>
		/// Inlines code that turns a JSON object into the declared dictionary type. Any other JSON
		/// shape records WrongType and yields null.
		/// </summary>
		public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
			String jsonVariable, String variableToSet)
		{
			var id = codeBuilder.GetUniqueId();
			var dict_Var = "dictionary_" + id;
			var newDict_Var = "newDictionary_" + id;
			var kv_Var = "keyValue_" + id;
			var count_Var = "count_" + id;
			var i_Var = "i_" + id;

			codeBuilder.WriteLine("if (!" + jsonVariable + ".IsDictionary)");
			codeBuilder.StartBlock(); // if
			codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
			codeBuilder.WriteLine(variableToSet + " = null;");
			codeBuilder.EndBlock(); // if
			codeBuilder.WriteLine("else");
			codeBuilder.StartBlock(); // else

			codeBuilder.WriteLine("IDictionary<string, JsonObject> " + dict_Var + " = " + jsonVariable + ".DictionaryObject;");
			codeBuilder.WriteLine("int " + count_Var + " = " + dict_Var + ".Count;");
			Int32? maxIterations = manager.MaxCount;
			// A cap is emitted only when MaxCount is below Int32.MaxValue. Past the cap the count
			// is lowered, TooLongTruncated is recorded when errors are collected, and i_Var counts
			// entries so the loop can break.
			if (maxIterations < Int32.MaxValue)
			{
				codeBuilder.WriteLine(String.Format("if ({0} > {1})", count_Var, maxIterations));
				codeBuilder.StartBlock();
				codeBuilder.WriteLine(String.Format("{0} = {1};", count_Var, maxIterations));
				codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)",
					"context.AddError(DeserializationError.DeserializationErrorType.TooLongTruncated);");
				codeBuilder.EndBlock();
				codeBuilder.WriteLine("int " + i_Var + " = 0;");
			}
			else
			{
				maxIterations = null;
			}

			var typeName = ObjectUtility.GetCSharpTypeName(manager.Type, true);

			// Get the value data
			var valueManager = manager.SubTypeValueManager;
			var valueSerializer = valueManager.Serializer;

			codeBuilder.WriteLine(typeName + " " + newDict_Var + " = new " + typeName + "(2*" + count_Var + "+1);");
			codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
			codeBuilder.WriteLine("try");
			codeBuilder.StartBlock(); // try
			codeBuilder.WriteLine("foreach (KeyValuePair<string, JsonObject> " + kv_Var + " in " + dict_Var + ")");
			codeBuilder.StartBlock(); // foreach
			// Each value is deserialized straight into the new dictionary under its key.
			valueSerializer.WriteJsonDeserializationCode(valueManager, codeBuilder, kv_Var + ".Value", newDict_Var + "[" + kv_Var + ".Key]");
			if (maxIterations.HasValue)
			{
				codeBuilder.WriteIfThen("if (++" + i_Var + " >= " + count_Var + ")", "break;");
			}
			codeBuilder.EndBlock(); // foreach
			codeBuilder.EndBlock(); // try
			codeBuilder.WriteLine("finally");
			// The finally block restores the depth and assigns the partly or fully built
			// dictionary even if a value conversion throws.
			codeBuilder.StartBlock();
			codeBuilder.WriteLine("context.DecrementDepth();");
			codeBuilder.WriteLine(variableToSet + " = " + newDict_Var + ";");
			codeBuilder.EndBlock();

			codeBuilder.EndBlock(); // else
		}

		#endregion
	}
}
