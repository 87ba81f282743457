/*
 * Turns dictionaries with string keys into JSON maps and back, and generates C# source that reads
 * and writes them as MessagePack maps or converts them to and from JsonObject. Every path hands
 * each value to the serializer of the value sub-type manager, so nested values recurse through
 * their own serializers one level deeper. Runtime deserialization builds a Dictionary<string, V>
 * through a reflected constructor, cached per value type under a lock. The binary generators
 * register each helper name with the code builder before writing anything, so each helper is
 * written once per dictionary type. They write the value type's helpers ahead of their own, so the
 * calls they emit have a target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using MivoRia.Common.Core.Utility;
using System.IO;
using System.Reflection;

namespace MivoRia.Common.Core.IO.Serializers
{
   /// <summary>
   /// Keys never pass through a serializer: they are cast to string on the way out and used
   /// directly as map names on the way in.
   /// </summary>
   public class JsonSerializerDictionaryWithStringKey : JsonSerializerBase<IDictionary>
   {
      public override bool CanHandle(SerializationManager manager)
      {
         // Because string is sealed, the assignability check passes only when the key type is
         // string itself; a non-empty SerializeDictionaryValues rules this serializer out.
         return SerializationManager.IsDictionary(manager.Type) && manager.SubTypeKeyManager != null
            && typeof(string).IsAssignableFrom(manager.SubTypeKeyManager.Type) && string.IsNullOrEmpty(manager.SerializeDictionaryValues);
      }

      protected override string GetDefinitionType(SerializationManager manager)
      {
         return "map";
      }

      protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
      {
         // A map reports no lower bound here; only the upper bound is derived, from manager.Max.
         minString = null;
         maxString = GetMaxString(manager.Max, ulong.MaxValue);
      }

      protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
      {
         // The string cast on each key relies on CanHandle having required a string key type.
         var dictionary = (IDictionary)value;
         int count = dictionary.Count;
         int newDepth = depth + 1;
         var subTypeManager = manager.SubTypeValueManager;
         var serializer = subTypeManager.Serializer;
         var jsonDictionary = new Dictionary<string, JsonObject>(count);
         foreach (DictionaryEntry keyValue in dictionary)
         {
            var key = (string)(keyValue.Key);
            // Each value recurses one level deeper through the value serializer, with isByteKey
            // passed down unchanged.
            jsonDictionary[key] = serializer.Serialize(keyValue.Value, newDepth, isByteKey, subTypeManager);
         }
         return new JsonObject(jsonDictionary);
      }

      protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
      {
         // Two JSON shapes are accepted, an object or a flat array of alternating keys and values;
         // anything else returns null.
         var jsonDictionary = json.DictionaryObject;
         var jsonArray = json.ArrayObject;
         IDictionary dictionary = null;

         if (jsonDictionary != null || jsonArray != null)
         {
            var subTypeManager = manager.SubTypeValueManager;
            var serializer = subTypeManager.Serializer;
            var subType = subTypeManager.Type;
            ConstructorInfo constructorInfo;
            int newDepth = depth + 1;

            // The constructor cache is a plain Dictionary shared by every call on this instance,
            // so both the lookup and the insert happen under _lockObject, with reflection run
            // inside the lock on a miss.
            lock (_lockObject)
            {
               if (!_dictionaryConstructors.TryGetValue(subType, out constructorInfo))
               {
                  // For a value type of int this builds Dictionary<string, int> and takes its
                  // constructor with an int capacity.
                  var genericDictionaryType = typeof(Dictionary<,>).MakeGenericType(typeof(string), subType);
                  constructorInfo = genericDictionaryType.GetConstructor(new Type[] { typeof(int) });
                  // Caching stops at 32767 value types; past that the constructor is still
                  // resolved and used, just looked up again on every call.
                  if (_dictionaryConstructors.Count < 32767)
                     _dictionaryConstructors[subType] = constructorInfo;
               }
            }

            if (jsonDictionary != null)
            {
               // Entries beyond manager.MaxCount are dropped. For 10 JSON entries and MaxCount 5,
               // countToUse is 5 and the dictionary is created with capacity 11.
               int countToUse = Math.Min(jsonDictionary.Count, manager.MaxCount);
               dictionary = (IDictionary)(constructorInfo.Invoke(new object[] { (countToUse << 1) + 1 }));
               int index = 0;
               foreach (var keyValue in jsonDictionary)
               {
                  dictionary[keyValue.Key] = serializer.Deserialize(keyValue.Value, newDepth, subTypeManager);
                  // The pre-increment counts the entry just stored, so with countToUse 5 the loop
                  // leaves right after the fifth entry.
                  if (++index >= countToUse)
                     break;
               }
            }
            else
            {
               // Keys and values take alternating slots, so the item limit is twice MaxCount. The
               // long shift keeps that doubling from overflowing, and the cast back is in range
               // because the result never exceeds the array's int count. With 6 items and MaxCount
               // 2, countToUse is 4, so the pairs at 0–1 and 2–3 are read.
               int countToUse = (int)Math.Min(jsonArray.Count, ((long)manager.MaxCount) << 1);
               dictionary = (IDictionary)(constructorInfo.Invoke(new object[] { countToUse + 1 }));
               for (int index = 0; index < countToUse; index += 2)
                  dictionary[jsonArray[index].StringObject] = serializer.Deserialize(jsonArray[index + 1], newDepth, subTypeManager);
            }
         }

         return dictionary;
      }

      /// <summary>
      /// Both names share the suffix built from the dictionary type. This keeps the call strings
      /// from GetDeserializationCode and GetSerializationCode matching the methods written by the
      /// Create methods.
      /// </summary>
      private string GetMethodName(Type type, bool serializing)
      {
         if (serializing)
            return "SerializeDictionary_" + GetMethodNameSuffix(type, string.Empty);
         else
            return "DeserializeDictionary_" + GetMethodNameSuffix(type, string.Empty);
      }

      public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
      {
         // For non-nullable members the call is wrapped in SerializationUtility.EnsureNotNull
         // together with the context.
         var code = GetMethodName(manager.Type, false) + "(" + binaryReaderVariable + ", context)";
         if (manager.IsNullable)
            return code;
         else
            return "SerializationUtility.EnsureNotNull(" + code + ", context)";
      }

      public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
      {
         var type = manager.Type;
         var methodName = GetMethodName(type, false);

         // False means a method of this name is already in the builder, so nothing is written
         // twice.
         if (!codeBuilder.TryAddMethod(methodName))
            return;

         var keyManager = manager.SubTypeKeyManager;
         var valueManager = manager.SubTypeValueManager;
         var valueSerializer = valueManager.Serializer;
         var valueType = valueManager.Type;

         var csharpType = ObjectUtility.GetCSharpTypeName(type, true);
         var csharpValueType = ObjectUtility.GetCSharpTypeName(valueType, true);

         // Only a positive limit below int.MaxValue is written into the generated code as
         // maxItems; otherwise the generated loop reads every entry the stream announces.
         int? maxCount = manager.Max > 0 && manager.Max < Int32.MaxValue ? (int?)manager.Max : null;

         // The value type's helper is written first so that the call expression from
         // GetDeserializationCode further down refers to an existing method.
         valueSerializer.CreateDeserializationCode(valueManager, codeBuilder);

         codeBuilder.WriteLine($"public static {csharpType} {methodName}(BinaryReader reader, SerializationContext context)");
         codeBuilder.StartBlock();
         if (maxCount != null)
            codeBuilder.WriteLine($"const int maxItems = {maxCount};");
         codeBuilder.WriteLine(csharpType + " ret = null;");
         // When the map length comes back null, the generated method skips the block and returns
         // null.
         codeBuilder.WriteLine("int? nullableCount = JsonObject.ReadMessagePackMapLength(reader);");
         codeBuilder.WriteLine("if (nullableCount.HasValue)");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("int count = nullableCount.Value;");
         if (maxCount != null)
            codeBuilder.WriteLine($"int countToUse = Math.Min(count, {maxCount.Value});");
         else
            codeBuilder.WriteLine("int countToUse = count;");
         codeBuilder.WriteLine("ret = new Dictionary<string, " + csharpValueType + ">(2 * countToUse + 1);");
         // exHold, readingValue and i are declared before the try so the finally block can see how
         // far reading got and whether it failed.
         codeBuilder.WriteLine("MessagePackException exHold = null;");
         codeBuilder.WriteLine("bool readingValue = false;");
         codeBuilder.WriteLine("int i = 0;");
         codeBuilder.WriteLine("try");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("for (; i < countToUse; i++)");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("context.IncrementDepth(0, \"Key\");");
         // Key nullability follows keyManager.IsNullable, and the key length limit is
         // keyManager.Max written as a literal when it is positive and below int.MaxValue,
         // otherwise null.
         codeBuilder.WriteLine("string key = SerializationUtility.DeserializeString(reader, context, " + keyManager.IsNullable.ToString().ToLower() + ", " + 
               (keyManager.Max > 0 && keyManager.Max < Int32.MaxValue ? keyManager.Max.ToString() : "null") + ");");
         codeBuilder.WriteLine("context.DecrementDepth();");
         codeBuilder.WriteLine("readingValue = true;");
         codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
         codeBuilder.WriteLine("ret[key] = " + valueSerializer.GetDeserializationCode(valueManager, "reader") + ";");
         codeBuilder.WriteLine("context.DecrementDepth();");
         codeBuilder.WriteLine("readingValue = false;");
         codeBuilder.EndBlock();
         codeBuilder.EndBlock();
         // A MessagePackException leaves the depth raised, so the catch lowers it and keeps the
         // exception in exHold. It rethrows unless the context is collecting errors, in which case
         // the partly filled dictionary is returned.
         codeBuilder.WriteLine("catch (MessagePackException ex)");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("context.DecrementDepth();");
         codeBuilder.WriteLine("exHold = ex;");
         codeBuilder.WriteIfThen("if (!context.IsCollectingDeserializationErrors)", "throw;");
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("finally");
         codeBuilder.StartBlock();
         // This runs after success or failure and passes count - i, the entries not yet consumed,
         // plus whether the stop came before a value was being read. For a 10-entry map with
         // maxItems 4, the loop ends with i at 4 and 6 entries are handed over.
         codeBuilder.WriteLine("SerializationUtility.ReadRemainingDictionaryItemsFromStream(reader, count - i, context, exHold, !readingValue);");
         codeBuilder.EndBlock();
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("return ret;");
         codeBuilder.EndBlock();
         codeBuilder.NewLine();
      }

      public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable)
      {
         return GetMethodName(manager.Type, true) + "(" + binaryWriterVariable + ", " + referenceVariable + ", context)";
      }

      public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
      {
         var type = manager.Type;
         var methodName = GetMethodName(type, true);

         if (!codeBuilder.TryAddMethod(methodName))
            return;

         var valueManager = manager.SubTypeValueManager;
         var valueSerializer = valueManager.Serializer;
         var valueType = valueManager.Type;

         var csharpType = ObjectUtility.GetCSharpTypeName(type, true);
         var csharpValueType = ObjectUtility.GetCSharpTypeName(valueType, true);

         // The value serializer's helpers are written first. Its call expression is built against
         // keyValue.Value and writer, the loop variable and parameter names that the generated
         // method below uses.
         valueSerializer.CreateSerializationCode(valueManager, codeBuilder);
         var valueCode = valueSerializer.GetSerializationCode(valueManager, "keyValue.Value", "writer");

         codeBuilder.WriteLine($"public static void {methodName}(BinaryWriter writer, {csharpType} dictionary, SerializationContext context)");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("if (dictionary == null)");
         codeBuilder.StartBlock();
         // A null dictionary is written as a MessagePack nil instead of a map header.
         codeBuilder.WriteLine("JsonObject.WriteMessagePackNil(writer);");
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("else");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("JsonObject.StartWriteMessagePackMap(writer, dictionary.Count);");
         codeBuilder.WriteLine("foreach (var keyValue in dictionary)");
         codeBuilder.StartBlock();
         // Keys are written directly with no depth change; only values are tracked under Value in
         // the context.
         codeBuilder.WriteLine("JsonObject.WriteMessagePack(writer, keyValue.Key);");
         codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
         codeBuilder.WriteLine(valueCode + ";");
         codeBuilder.WriteLine("context.DecrementDepth();");
         codeBuilder.EndBlock();
         codeBuilder.EndBlock();
         codeBuilder.EndBlock();
         codeBuilder.NewLine();
      }

      public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable,
            string variableToSet)
      {
         // The unique id suffixes every local so dictionaries nested in the same generated method
         // don't clash; with id 7 the locals are dictionary_7, count_7, keyValue_7 and so on.
         int counter = codeBuilder.GetUniqueId();
         string dictionary = "dictionary_" + counter.ToString();
         string keyValue = "keyValue_" + counter.ToString();
         string count = "count_" + counter.ToString();
         string value = "value_" + counter.ToString();
         string json = "json_" + counter.ToString();
         // The null check writing a JSON null is emitted only for required members or members with
         // a non-null default; otherwise the generated code reads Count on the variable directly.
         bool notNull = manager.IsRequired || (manager.HasDefault && manager.Default != null);

         if (notNull)
         {
            codeBuilder.WriteLine("if (" + variable + " == null)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine(variableToSet + " = new JsonObject((string)null);");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();
         }

         codeBuilder.WriteLine($"int {count} = {variable}.Count;");
         codeBuilder.WriteLine($"Dictionary<string, JsonObject> {dictionary} = new Dictionary<string, JsonObject>(2*{count}+1);");
         var valueManager = manager.SubTypeValueManager;
         var valueSerializer = valueManager.Serializer;
         string csharpValueType = ObjectUtility.GetCSharpTypeName(valueManager.Type, true);

         // Depth is raised once around the whole loop rather than once per entry.
         codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
         codeBuilder.WriteLine($"foreach (KeyValuePair<string, {csharpValueType}> {keyValue} in {variable})");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("JsonObject " + json + ";");
         codeBuilder.WriteLine($"{csharpValueType} {value} = {keyValue}.Value;");
         // The value serializer writes its own code that assigns into the per-entry json local,
         // which is then stored under the key.
         valueSerializer.WriteJsonSerializationCode(valueManager, codeBuilder, value, json);
         codeBuilder.WriteLine($"{dictionary}[{keyValue}.Key] = {json};");
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("context.DecrementDepth();");
         codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + dictionary + ");");

         // Closes the else block opened by the null check.
         if (notNull)
            codeBuilder.EndBlock();
      }

      public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
      {
         int counter = codeBuilder.GetUniqueId();
         string dictionary = "dictionary_" + counter.ToString();
         string newDictionary = "newDictionary_" + counter.ToString();
         string keyValue = "keyValue_" + counter.ToString();
         string count = "count_" + counter.ToString();
         string index = "i_" + counter.ToString();

         // Input that is not a JSON object records a WrongType error and yields null instead of
         // throwing.
         codeBuilder.WriteLine("if (!" + jsonVariable + ".IsDictionary)");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
         codeBuilder.WriteLine(variableToSet + " = null;");
         codeBuilder.EndBlock();
         codeBuilder.WriteLine("else");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine($"IDictionary<string, JsonObject> {dictionary} = {jsonVariable}.DictionaryObject;");
         codeBuilder.WriteLine($"int {count} = {dictionary}.Count;");
         int? max = manager.MaxCount;
         // A limit is written only when MaxCount is set and below int.MaxValue. Otherwise max is
         // cleared so neither the counter declared here nor the break further down is generated,
         // and the two always appear together.
         if (max != null && max < int.MaxValue)
         {
            codeBuilder.WriteLine($"if ({count} > {max})");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine($"{count} = {max};");
            // The count is always truncated; the TooLongTruncated error is recorded only when the
            // context collects errors.
            codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)", "context.AddError(DeserializationError.DeserializationErrorType.TooLongTruncated);");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("int " + index + " = 0;");
         }
         else
            max = null;
         var type = manager.Type;
         string csharpType = ObjectUtility.GetCSharpTypeName(type, true);
         var valueManager = manager.SubTypeValueManager;
         var valueSerializer = valueManager.Serializer;
         // The declared dictionary type is constructed with an int capacity argument, sized from
         // the possibly truncated count.
         codeBuilder.WriteLine($"{csharpType} {newDictionary} = new {csharpType}(2*{count}+1);");
         codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
         codeBuilder.WriteLine("try");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine($"foreach (KeyValuePair<string, JsonObject> {keyValue} in {dictionary})");
         codeBuilder.StartBlock();
         // Each value is deserialized straight into newDictionary[key] by code the value
         // serializer writes.
         valueSerializer.WriteJsonDeserializationCode(valueManager, codeBuilder, keyValue + ".Value", newDictionary + "[" + keyValue + ".Key]");
         if (max != null)
            codeBuilder.WriteIfThen($"if (++{index} >= {count})", "break;");
         codeBuilder.EndBlock();
         codeBuilder.EndBlock();
         // The finally lowers the depth and assigns whatever was built, even when a value's code
         // throws partway.
         codeBuilder.WriteLine("finally");
         codeBuilder.StartBlock();
         codeBuilder.WriteLine("context.DecrementDepth();");
         codeBuilder.WriteLine(variableToSet + " = " + newDictionary + ";");
         codeBuilder.EndBlock();
         codeBuilder.EndBlock();
      }

      /// <summary>
      /// Maps each value type to the int-capacity constructor of Dictionary&lt;string, value
      /// type&gt;, guarded by _lockObject.
      /// </summary>
      private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();
      private object _lockObject = new object();
   }
}
