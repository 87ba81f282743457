/*
 * Serializes dictionaries as a flat array of alternating keys and values; it applies when the
 * manager has no SerializeDictionaryValues setting. At runtime each key and value goes through the
 * serializer of the key or value sub-manager, and a Dictionary<K,V> is rebuilt through a cached
 * reflected constructor. For generated code, it emits one MessagePack reader and one writer method
 * per dictionary type, registered once through CodeBuilder, plus inline JSON conversion code.
 * Every generated key or value read or write is bracketed by context.IncrementDepth and
 * DecrementDepth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerDictionaryAsList : JsonSerializerBase<IDictionary>
    {
        /// <summary>
        /// Maps each (key type, value type) pair to the Dictionary&lt;K,V&gt;(int capacity)
        /// constructor, so reflection runs once per pair. The cache is shared by all calls on this
        /// instance and only touched under _lockObject.
        /// </summary>
        private IDictionary<Tuple<Type, Type>, ConstructorInfo> _dictionaryConstructors = new Dictionary<Tuple<Type, Type>, ConstructorInfo>();
        private object _lockObject = new object();

        public override bool CanHandle(SerializationManager manager)
        {
            // Any dictionary type is accepted unless SerializeDictionaryValues is set, in which
            // case this serializer declines it.
            return SerializationManager.IsDictionary(manager.Type) && string.IsNullOrEmpty(manager.SerializeDictionaryValues);
        }

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "map";
        }

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            minString = null;
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            var dictionary = (IDictionary)value;
            var count = dictionary.Count;
            var newDepth = depth + 1;

            var subManagerKey = manager.SubTypeKeyManager;
            var subManagerValue = manager.SubTypeValueManager;
            var serializerKey = subManagerKey.Serializer;
            var serializerValue = subManagerValue.Serializer;

            // Capacity count << 1 leaves room for two entries per pair; for example, 3 pairs give
            // a 6-element list ordered key0, value0, key1, value1, key2, value2.
            IList<JsonObject> objects = new List<JsonObject>(count << 1);
            foreach (DictionaryEntry keyValuePair in dictionary)
            {
                // Key and value are both serialized one level deeper than the dictionary, and both
                // receive the caller's isByteKey flag.
                objects.Add(serializerKey.Serialize(keyValuePair.Key, newDepth, isByteKey, subManagerKey));
                objects.Add(serializerValue.Serialize(keyValuePair.Value, newDepth, isByteKey, subManagerValue));
            }

            return new JsonObject(objects);
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            var list = json.ArrayObject;
            IDictionary dictionary = null;
            // A JSON value that holds no array yields null rather than an empty dictionary.
            if (list != null)
            {
                var subManagerKey = manager.SubTypeKeyManager;
                var subManagerValue = manager.SubTypeValueManager;
                var serializerKey = subManagerKey.Serializer;
                var serializerValue = subManagerValue.Serializer;
                var typeKey = subManagerKey.Type;
                var typeValue = subManagerValue.Type;

                ConstructorInfo constructor;
                var newDepth = depth + 1;
                var key = new Tuple<Type, Type>(typeKey, typeValue);
                // Dictionary<,> is not safe for concurrent writes, so the lookup and insert happen
                // together under the lock.
                lock (_lockObject) {
                	if (!_dictionaryConstructors.TryGetValue(key, out constructor))
                	{
                    	var dictionaryType = typeof(Dictionary<,>).MakeGenericType(new Type[] { typeKey, typeValue });
                    	constructor = dictionaryType.GetConstructor(new Type[] { typeof(int) });
                    	// The cache stops growing at short.MaxValue entries; beyond that,
                    	// constructors are still looked up but no longer stored.
                    	if (_dictionaryConstructors.Count < short.MaxValue) 
                    	{
                        	_dictionaryConstructors[key] = constructor;
                    	}
                	}
            	}

                // Limits the number of list elements read to twice MaxCount. The product is
                // computed in long so it cannot overflow, then clamped to int.MaxValue. For
                // example, MaxCount 10 with a 30-element list reads 20 elements, which is 10
                // pairs.
                var count = Math.Min(list.Count, (int)Math.Min(Int32.MaxValue, (long)manager.MaxCount << 1));
                // The capacity passed is the element count plus one, which is at least the number
                // of pairs.
                dictionary = (IDictionary)constructor.Invoke(new object[] { count + 1 });
                for (var i = 0; i < count; i += 2)
                {
                    // Dictionary Add throws on a duplicate key. The generated code behaves
                    // differently: it assigns through the indexer, so a repeated key there
                    // overwrites the earlier value.
                    dictionary.Add(serializerKey.Deserialize(list[i], newDepth, subManagerKey), serializerValue.Deserialize(list[i + 1], newDepth, subManagerValue));
                }
            }
            return dictionary;
        }

        #region Serialization/Deserialization generated code

        private string GetMethodName(Type type, bool serializing)
        {
            // Prefixing the type-specific suffix gives matching, distinct names for the reader and
            // writer of each dictionary type.
            return (serializing ? "SerializeDictionary_" : "DeserializeDictionary_") + GetMethodNameSuffix(type, String.Empty);
        }

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            var code = GetMethodName(manager.Type, false) + "(" + binaryReaderVariable + ", context)";
            // The generated reader returns null when the stream holds no count, so non-nullable
            // members pass its result through EnsureNotNull with the context.
            if (!manager.IsNullable)
            {
                return "SerializationUtility.EnsureNotNull(" + code + ", context)";
            }
            return code;
        }

        public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            var type = manager.Type;
            var methodName = GetMethodName(type, false);
            // TryAddMethod returns false for a name already registered, so each dictionary type's
            // reader is emitted only once, however many members use it.
            if (!codeBuilder.TryAddMethod(methodName))
            {
                return;
            }

            var subManagerKey = manager.SubTypeKeyManager;
            var subManagerValue = manager.SubTypeValueManager;
            var serializerKey = subManagerKey.Serializer;
            var serializerValue = subManagerValue.Serializer;

            var typeKey = subManagerKey.Type;
            var typeValue = subManagerValue.Type;

            var dictionaryCSharpTypeName = ObjectUtility.GetCSharpTypeName(type, true);
            var keyCSharpTypeName = ObjectUtility.GetCSharpTypeName(typeKey, true);
            var valueCSharpTypeName = ObjectUtility.GetCSharpTypeName(typeValue, true);

            // Reader methods for nested key and value types are emitted first, so the calls built
            // below refer to methods present in the generated code.
            serializerKey.CreateDeserializationCode(subManagerKey, codeBuilder);
            serializerValue.CreateDeserializationCode(subManagerValue, codeBuilder);

            var deserializationCodeKey = serializerKey.GetDeserializationCode(subManagerKey, "reader");
            var deserializationCodeValue = serializerValue.GetDeserializationCode(subManagerValue, "reader");
            // A Max outside the range 1 to int.MaxValue - 1 means no cap: no maxItems constant is
            // emitted, and every entry is kept.
            var maxItems = manager.Max > 0 && manager.Max < int.MaxValue ? (int?)manager.Max : null;

            codeBuilder.WriteLine("public static " + dictionaryCSharpTypeName + " " + methodName + "(BinaryReader reader, SerializationContext context)");
            codeBuilder.StartBlock();
            if (maxItems.HasValue)
            {
                codeBuilder.WriteLine(string.Format("const int maxItems = {0};", maxItems));
            }
            codeBuilder.WriteLine(dictionaryCSharpTypeName + " ret = null;");
            codeBuilder.WriteLine("int? nullableCount;");
            // In list form the array length counts keys and values separately, so it is halved; an
            // array of 8 elements gives 4 pairs. Map form already counts pairs.
            codeBuilder.WriteIfThenElse("if (context.WriteDictionariesAsList)", "nullableCount = JsonObject.ReadMessagePackArrayLength(reader) >> 1;",
                "nullableCount = JsonObject.ReadMessagePackMapLength(reader);");
            codeBuilder.WriteLine("if (nullableCount.HasValue)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("int count = nullableCount.Value;");
            if (maxItems.HasValue)
            {
                // Only the first maxItems pairs are stored; the generated finally block handles
                // the rest of the stream.
                codeBuilder.WriteLine("int countToUse = Math.Min(count, maxItems);");
            }
            else
            {
                codeBuilder.WriteLine("int countToUse = count;");
            }
            codeBuilder.WriteLine("ret = new Dictionary<" + keyCSharpTypeName + ", " + valueCSharpTypeName + ">(2 * countToUse + 1);");

            codeBuilder.WriteLine("MessagePackException exHold = null;");
            // readingValue is true only between finishing a key and finishing its value. Its
            // negation is passed to the skipping helper, so the helper knows whether a failure
            // struck in the middle of a pair.
            codeBuilder.WriteLine("bool readingValue = false;");
            codeBuilder.WriteLine("int i = 0;");
            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("for (; i < countToUse; i++)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Key\");");
            codeBuilder.WriteLine(keyCSharpTypeName + " key = " + deserializationCodeKey + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("readingValue = true;");
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
            // Assigning through the indexer means a repeated key overwrites the earlier value
            // instead of throwing.
            codeBuilder.WriteLine("ret[key] = " + deserializationCodeValue + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("readingValue = false;");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("catch (MessagePackException ex)");
            codeBuilder.StartBlock();
            // The failing read happened inside an IncrementDepth that never reached its
            // DecrementDepth, so the generated catch closes that level.
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("exHold = ex;");
            // Without error collection the exception is stored and then rethrown. With collection
            // it is swallowed, and the partly filled dictionary is returned.
            codeBuilder.WriteIfThen("if (!context.IsCollectingDeserializationErrors)", "throw;");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            // Runs on success and on failure alike. count - i is the number of pairs not fully
            // stored: with count 10 and maxItems 4 it is 6, and after a failure at pair 2 it is 8,
            // because i was not incremented for the failed pair.
            codeBuilder.WriteLine("SerializationUtility.ReadRemainingDictionaryItemsFromStream(reader, count - i, context, exHold, !readingValue);");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("return ret;");
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable)
        {
            // Calls the writer method that CreateSerializationCode emits under the same name.
            return GetMethodName(manager.Type, true) + "(" + binaryWriterVariable + ", " + referenceVariable + ", context)";
        }

        public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            var type = manager.Type;
            var methodName = GetMethodName(type, true);
            // As with the reader, each dictionary type's writer is emitted only once.
            if (!codeBuilder.TryAddMethod(methodName))
            {
                return;
            }

            var subManagerKey = manager.SubTypeKeyManager;
            var subManagerValue = manager.SubTypeValueManager;
            var serializerKey = subManagerKey.Serializer;
            var serializerValue = subManagerValue.Serializer;

            var typeKey = subManagerKey.Type;
            var typeValue = subManagerValue.Type;

            var dictionaryCSharpTypeName = ObjectUtility.GetCSharpTypeName(type, true);
            var keyCSharpTypeName = ObjectUtility.GetCSharpTypeName(typeKey, true);
            var valueCSharpTypeName = ObjectUtility.GetCSharpTypeName(typeValue, true);

            // Writer methods for nested key and value types are emitted before this method refers
            // to them.
            serializerKey.CreateSerializationCode(subManagerKey, codeBuilder);
            serializerValue.CreateSerializationCode(subManagerValue, codeBuilder);

            var serializationCodeKey = serializerKey.GetSerializationCode(subManagerKey, "keyValue.Key", "writer");
            var serializationCodeValue = serializerValue.GetSerializationCode(subManagerValue, "keyValue.Value", "writer");

            codeBuilder.WriteLine("public static void " + methodName + "(BinaryWriter writer, " + dictionaryCSharpTypeName + " dictionary, SerializationContext context)");
            codeBuilder.StartBlock();
            // A null dictionary is written as MessagePack nil instead of a length header.
            codeBuilder.WriteLine("if (dictionary == null)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("JsonObject.WriteMessagePackNil(writer);");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();
            // List form writes Count << 1 array elements with keys and values interleaved, which
            // matches the halving in the reader; map form writes Count pairs.
            codeBuilder.WriteIfThenElse("if (context.WriteDictionariesAsList)", "JsonObject.StartWriteMessagePackArray(writer, dictionary.Count << 1);",
                "JsonObject.StartWriteMessagePackMap(writer, dictionary.Count);");
            codeBuilder.WriteLine("foreach (var keyValue in dictionary)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Key\");");
            codeBuilder.WriteLine(serializationCodeKey + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
            codeBuilder.WriteLine(serializationCodeValue + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable,
            string variableToSet)
        {
            // The unique id suffixes every generated local name, so nested dictionaries expanded
            // into the same method do not clash.
            var id = codeBuilder.GetUniqueId();
            var list = "list_" + id;
            var jsonToAdd = "jsonToAdd_" + id;
            var count = "count_" + id;
            var keyValue = "keyValue_" + id;
            var key = "key_" + id;
            var value = "value_" + id;

            // Operator precedence makes this (HasDefault && Default != null) || IsRequired, the
            // same rule the DateTime? serializer uses for its null guard.
            var hasDefault = manager.HasDefault && manager.Default != null || manager.IsRequired;
            // Only in this case does the generated code test for null and write a JSON null
            // string; otherwise it reads .Count on the variable directly.
            if (hasDefault)
            {
                codeBuilder.WriteLine("if (" + variable + " == null)");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine(variableToSet + " = new JsonObject((string)null);");
                codeBuilder.EndBlock();
                codeBuilder.WriteLine("else");
                codeBuilder.StartBlock();
            }
            // The generated JSON code supports only the list form and throws when the context does
            // not request it.
            codeBuilder.WriteIfThen("if (!context.WriteDictionariesAsList)",
                "throw new CPDataSerializerException(\"In order to serialize a dictionary whose key is not a string, the serialization context should be 'SerializationContext.WriteDictionariesAsList'.\");");
            codeBuilder.WriteLine("int " + count + " = " + variable + ".Count;");
            codeBuilder.WriteLine("List<JsonObject> " + list + " = new List<JsonObject>(2 * "+count+");");

            var subManagerKey = manager.SubTypeKeyManager;
            var subManagerValue = manager.SubTypeValueManager;
            var serializerKey = subManagerKey.Serializer;
            var serializerValue = subManagerValue.Serializer;
            var csharpTypeKey = ObjectUtility.GetCSharpTypeName(subManagerKey.Type, true);
            var csharpTypeValue = ObjectUtility.GetCSharpTypeName(subManagerValue.Type, true);
            codeBuilder.WriteLine("foreach (KeyValuePair<" + csharpTypeKey + ", " + csharpTypeValue + "> " + keyValue + " in " + variable + ")");
            codeBuilder.StartBlock();
            // jsonToAdd is reused first for the key and then for the value, and each is added to
            // the list right after it is produced, which keeps the key/value interleaving.
            codeBuilder.WriteLine("JsonObject " + jsonToAdd + ";");
            codeBuilder.WriteLine(csharpTypeKey + " " + key + " = " + keyValue + ".Key;");
            codeBuilder.WriteLine("context.IncrementDepth(\"Key\", \"Key\");");
            subManagerKey.Serializer.WriteJsonSerializationCode(subManagerKey, codeBuilder, key, jsonToAdd);
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine(list + ".Add(" + jsonToAdd + ");");
            codeBuilder.WriteLine(csharpTypeValue + " " + value + " = " + keyValue + ".Value;");
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
            subManagerValue.Serializer.WriteJsonSerializationCode(subManagerValue, codeBuilder, value, jsonToAdd);
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine(list + ".Add(" + jsonToAdd + ");");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + list + ");");
            if (hasDefault)
            {
                codeBuilder.EndBlock();
            }
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable,
            string variableToSet)
        {
            var name = manager.Name;
            var id = codeBuilder.GetUniqueId();
            var list = "list_" + id;
            var newDictionary = "newDictionary_" + id;
            var key = "key_" + id;
            var count = "count_" + id;
            var i =  "i_" + id;

            // Non-array JSON records a WrongType error and falls back to the member's default
            // value instead of failing.
            codeBuilder.WriteLine("if (!" + jsonVariable + ".IsArray)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
            codeBuilder.WriteLine(variableToSet + " = " + GetDefaultValue(manager, true) + ";");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("IList<JsonObject> " + list + " = " + jsonVariable + ".ArrayObject;");
            codeBuilder.WriteLine("int " + count + " = " + list + ".Count;");
            var maxCount = manager.MaxCount;
            // The truncation check is emitted only for a real limit; MaxCount 50 caps the list at
            // 100 elements, which is 50 pairs.
            if (maxCount < int.MaxValue)
            {
                codeBuilder.WriteLine(string.Format("if ({0} > {1})", count, maxCount * 2));
                codeBuilder.StartBlock();
                codeBuilder.WriteLine(string.Format("{0} = {1};", count, maxCount * 2));
                // The truncation is recorded as an error only when errors are being collected;
                // either way, the extra pairs are dropped.
                codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)", "context.AddError(DeserializationError.DeserializationErrorType.TooLongTruncated);");
                codeBuilder.EndBlock();
            }
            var type = manager.Type;
            var csharpTypeName = ObjectUtility.GetCSharpTypeName(type, true);
            // The manager's own dictionary type is constructed here, so the generated code needs
            // that type to have a constructor taking an int capacity.
            codeBuilder.WriteLine(csharpTypeName + " " + newDictionary + " = new " + csharpTypeName + "(" + count + " + 1);");
            codeBuilder.WriteLine("for (int " + i + " = 0; " + i + " < " + count + "; " + i + " += 2)");
            codeBuilder.StartBlock();
            var subManagerKey = manager.SubTypeKeyManager;
            var subManagerValue = manager.SubTypeValueManager;
            var serializerKey = subManagerKey.Serializer;
            var serializerValue = subManagerValue.Serializer;
            codeBuilder.WriteLine(ObjectUtility.GetCSharpTypeName(subManagerKey.Type, true) + " " + key + ";");
            codeBuilder.WriteLine("context.IncrementDepth(\"Key\", \"Key\");");
            // Each key's JSON sits at the even index i, and its value sits at i + 1.
            subManagerKey.Serializer.WriteJsonDeserializationCode(subManagerKey, codeBuilder, list + "[" + i + "]", key);
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
            // The value deserializer assigns straight into newDictionary[key], so a repeated key
            // overwrites the earlier entry.
            subManagerValue.Serializer.WriteJsonDeserializationCode(subManagerValue, codeBuilder, list + "[" + i + " + 1]", newDictionary + "[" + key + "]");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine(variableToSet + " = " + newDictionary + ";");
            codeBuilder.EndBlock();
        }

        #endregion
    }
}
