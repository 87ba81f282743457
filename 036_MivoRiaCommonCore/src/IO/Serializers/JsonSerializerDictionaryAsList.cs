using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// A serializer which serialize Dictionaries as list(key, value, key2, value2, ...).
    /// </summary>
    public class JsonSerializerDictionaryAsList : JsonSerializerBase<IDictionary>
    {
        /// <summary>
        /// Check if the serializer can handle the type given.
        /// Only used in json serialization.
        /// This does not check specifically for the type of the object handled but for the kind of value.
        /// Every serializer implementation should check the type in this method.
        /// </summary>
        /// <param name="manager">The manager concerned.</param>
        /// <returns>True if the manager's type is handled by the implementation, false otherwise.</returns>
        public override bool CanHandle(SerializationManager manager)
        {
            // Applies only when no dictionary-values option is set, so another serializer can take
            // dictionaries that use that option.
            return SerializationManager.IsDictionary(manager.Type) && string.IsNullOrEmpty(manager.SerializeDictionaryValues);
        }

        /// <summary>
        /// Get the definition of the type(used to match the schema's simple types) associated
        /// to this serializer and the given manager.
        /// </summary>
        /// <param name="manager">The serialization manager concerned.</param>
        /// <returns>Return the definition of the type.</returns>
        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "map";
        }

        /// <summary>
        /// Get the string representation of the min and max associated to this serializer etc.
        /// </summary>
        /// <param name="manager">Manager which contains the data to get the strings for(optional).</param>
        /// <param name="minString">The string representation of the minimal value(can be null).</param>
        /// <param name="maxString">The string representation of the maximal value(can be null).</param>
        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            // A map has no lower bound; only the item count is capped, with ulong.MaxValue as the
            // fallback maximum.
            minString = null;
            maxString = GetMaxString(manager.Max, ulong.MaxValue);
        }

        /// <summary>
        /// Creates a JsonObject from a correct value(not null).
        /// </summary>
        /// <param name="value">The value used to create the JsonObject.</param>
        /// <param name="depth">The depth of the value.</param>
        /// <param name="isByteKey">If true, allow the key to be set to a byte value instead of the real key (its alias),
        /// if such a key exists.</param>
        /// <param name="manager">The manager used to serialize the value.</param>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            IDictionary dictionary = (IDictionary)value;
            int count = dictionary.Count;
            int nextDepth = depth + 1;

            SerializationManager keyManager = manager.SubTypeKeyManager;
            SerializationManager valueManager = manager.SubTypeValueManager;
            IJsonSerializer keySerializer = keyManager.Serializer;
            IJsonSerializer valueSerializer = valueManager.Serializer;

            // Each entry gives two list items, key then value, so the capacity is twice the count;
            // for example 5 entries give 10 slots.
            IList<JsonObject> list = new List<JsonObject>(count << 1);
            foreach (DictionaryEntry item in dictionary)
            {
                list.Add(keySerializer.Serialize(item.Key, nextDepth, isByteKey, keyManager));
                list.Add(valueSerializer.Serialize(item.Value, nextDepth, isByteKey, valueManager));
            }

            return new JsonObject(list);
        }

        /// <summary>
        /// Constructors are cached per key/value type pair, and access goes through _lockObject
        /// because the same serializer can be used from several threads.
        /// </summary>
        private IDictionary<Tuple<Type, Type>, ConstructorInfo> _dictionaryConstructors = new Dictionary<Tuple<Type, Type>, ConstructorInfo>();
        private object _lockObject = new object();

        /// <summary>
        /// Gets the value associated to this json object.
        /// </summary>
        /// <param name="json">The json object.</param>
        /// <param name="depth">The depth of the object.</param>
        /// <param name="manager">The manager used to deserialize the json object.</param>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            IList<JsonObject> list = json.ArrayObject;
            IDictionary dictionary = null;
            if (list != null)
            {
                SerializationManager keyManager = manager.SubTypeKeyManager;
                SerializationManager valueManager = manager.SubTypeValueManager;
                IJsonSerializer keySerializer = keyManager.Serializer;
                IJsonSerializer valueSerializer = valueManager.Serializer;

                Type keyType = keyManager.Type;
                Type valueType = valueManager.Type;

                ConstructorInfo ctor;
                var key = new Tuple<Type, Type>(keyType, valueType);

                lock (_lockObject)
                {
                    if (!_dictionaryConstructors.TryGetValue(key, out ctor))
                    {
                        Type type = typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
                        ctor = type.GetConstructor(new Type[] { typeof(int) });
						// Caching stops at 32767 entries, which keeps the cache bounded;
						// constructors beyond that are looked up again on each call.
						if(_dictionaryConstructors.Count < 32767)
                        	_dictionaryConstructors[key] = ctor;
                    }
                }
		
                int nextDepth = depth + 1;
                // The list holds two items per entry, so MaxCount is doubled in long arithmetic
                // and clamped to int.MaxValue to avoid overflow; for example MaxCount 10 allows at
                // most 20 list items.
                int count = Math.Min(list.Count, (int)Math.Min(int.MaxValue, ((long)manager.MaxCount) << 1));
                // The capacity is list items plus one, which is about twice the entry count; zero
                // items still give a valid capacity of 1.
                dictionary = (IDictionary)ctor.Invoke(new object[] { count + 1 });
                // Reading goes by pairs; with an odd count the final list[i + 1] is read past the
                // kept range.
                for (int i = 0; i < count; i += 2)
                {
                    // Dictionary.Add throws on a duplicate key, so repeated keys in the input fail
                    // here instead of overwriting.
                    dictionary.Add(keySerializer.Deserialize(list[i], nextDepth, keyManager),
                                   valueSerializer.Deserialize(list[i + 1], nextDepth, valueManager));
                }
            }
            // A JSON value that is not an array gives null.
            return dictionary;
        }

        /// <summary>
        /// Get the method's maximal name using the associated serializer.
        /// </summary>
        /// <param name="type">The type of the object to serialize/deserialize.</param>
        /// <param name="serializing">True if serializing, false if deserializing.</param>
        /// <returns>Return the method's maximal name.</returns>
        private string GetMethodName(Type type, bool serializing)
        {
            // The suffix comes from the type alone, so every member of the same dictionary type
            // shares one generated method.
            if (serializing)
                return "SerializeDictionary_" + GetMethodNameSuffix(type, string.Empty);
            else return "DeserializeDictionary_" + GetMethodNameSuffix(type, string.Empty);
        }

        /// <summary>
        /// Get the code used to deserialize using the associated serializer.
        /// </summary>
        /// <param name="manager">The serialization manager concerned.</param>
        /// <param name="binaryReaderVariable">The name of the variable representing the binary reader.</param>
        /// <returns>Return the code to serialize, for example 'cache.Deserialize(reader)'</returns>
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            string s = GetMethodName(manager.Type, false) + "(" + binaryReaderVariable + ", context)";
            // Non-nullable members wrap the call so that a nil read from the stream is reported
            // through the context.
            if (manager.IsNullable) return s;
            else return "SerializationUtility.EnsureNotNull(" + s + ", context)";
        }

        /// <summary>
        /// Create the method body used to deserialize an instance given using this serializer.
        /// </summary>
        /// <param name="manager">The serialization manager concerned.</param>
        /// <param name="codeBuilder">The code builder to use to add the deserialization method.</param>
        public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type type = manager.Type;
            string methodName = GetMethodName(type, false);
            // TryAddMethod fails when the method already exists, so each dictionary type gets one
            // body however many members use it.
            if (!codeBuilder.TryAddMethod(methodName))
                return;

            SerializationManager keyManager = manager.SubTypeKeyManager;
            SerializationManager valueManager = manager.SubTypeValueManager;
            IJsonSerializer keySerializer = keyManager.Serializer;
            IJsonSerializer valueSerializer = valueManager.Serializer;
            Type keyType = keyManager.Type;
            Type valueType = valueManager.Type;

            string typeString = ObjectUtility.GetCSharpTypeName(type, true);
            string keyTypeString = ObjectUtility.GetCSharpTypeName(keyType, true);
            string valueTypeString = ObjectUtility.GetCSharpTypeName(valueType, true);

            // Key and value helper methods are emitted before this method, so their names already
            // exist when the call code is built.
            keySerializer.CreateDeserializationCode(keyManager, codeBuilder);
            valueSerializer.CreateDeserializationCode(valueManager, codeBuilder);
            string keyDeserializer = keySerializer.GetDeserializationCode(keyManager, "reader");
            string valueDeserializer = valueSerializer.GetDeserializationCode(valueManager, "reader");
            // Only a positive bound below int.MaxValue becomes a constant; zero or an unbounded
            // Max reads every item.
            int? maxItems =
                manager.Max > 0 && manager.Max < int.MaxValue
                    ? (int?)manager.Max
                    : null;

            codeBuilder.WriteLine(string.Format("public static {0} {1}(BinaryReader reader, SerializationContext context)", typeString, methodName));
            codeBuilder.StartBlock();
            if (maxItems.HasValue)
                codeBuilder.WriteLine("const int maxItems = " + maxItems + ";");
            codeBuilder.WriteLine(typeString + " ret = null;");
            codeBuilder.WriteLine("int? nullableCount;");
            // In list form the stream holds an array of key, value, ..., so its length is halved;
            // for example 6 items give 3 entries.
            codeBuilder.WriteIfThenElse("if (context.WriteDictionariesAsList)",
                "nullableCount = JsonObject.ReadMessagePackArrayLength(reader) >> 1;",
                "nullableCount = JsonObject.ReadMessagePackMapLength(reader);");
            codeBuilder.WriteLine("if (nullableCount.HasValue)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("int count = nullableCount.Value;");
            if (maxItems.HasValue)
                codeBuilder.WriteLine("int countToUse = Math.Min(count, maxItems);");
            else
                codeBuilder.WriteLine("int countToUse = count;");
            codeBuilder.WriteLine("ret = new " + "Dictionary<" + keyTypeString + ", " + valueTypeString + ">" +
                                  "(2 * countToUse + 1);");
            codeBuilder.WriteLine("MessagePackException exHold = null;");
            codeBuilder.WriteLine("bool readingValue = false;");
            codeBuilder.WriteLine("int i = 0;");
            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("for (; i < countToUse; i++)");
            codeBuilder.StartBlock();
            // Depth is raised around each key and value so that any error records which side
            // failed.
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Key\");");
            codeBuilder.WriteLine(keyTypeString + " key = " + keyDeserializer + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            // The flag shows whether a failure hit the key or the value, so the skip step knows
            // whether that entry's value still has to be read.
            codeBuilder.WriteLine("readingValue = true;");
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
            // The indexer is used, so a repeated key overwrites the earlier value instead of
            // throwing.
            codeBuilder.WriteLine("ret[key] = " + valueDeserializer + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("readingValue = false;");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("catch (MessagePackException ex)");
            codeBuilder.StartBlock();
            // The failed read left its depth raised, so it is lowered once here to keep the
            // context balanced.
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("exHold = ex;");
            // With error collecting on, the exception is kept and the partial dictionary is
            // returned.
            codeBuilder.WriteIfThen("if (!context.IsCollectingDeserializationErrors)", "throw;");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            // Runs on success and on failure and skips count - i entries, covering truncated items
            // and whatever follows an error, so the stream ends after this map.
            codeBuilder.WriteLine("SerializationUtility.ReadRemainingDictionaryItemsFromStream(reader, count - i, context, exHold, !readingValue);");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("return ret;");
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        /// <summary>
        /// Get the code used to serialize using the associated serializer.
        /// </summary>
        /// <param name="manager">The serialization manager concerned.</param>
        /// <param name="referenceVariable">The name of the variable of the object to serialize.</param>
        /// <param name="binaryWriterVariable">The name of the variable representing the binary writer.</param>
        /// <returns>Return the string to serialize, for example 'cache.Serialize(writer)'</returns>
        public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable)
        {
            return GetMethodName(manager.Type, true) + "(" + binaryWriterVariable + ", " + referenceVariable + ", context)";
        }

        /// <summary>
        /// Create the method body used to serialize an instance given using this serializer.
        /// </summary>
        /// <param name="manager">The serialization manager concerned.</param>
        /// <param name="codeBuilder">The code builder to use to add the serialization method.</param>
        public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type type = manager.Type;
            string methodName = GetMethodName(type, true);
            if (!codeBuilder.TryAddMethod(methodName))
                return;

            SerializationManager keyManager = manager.SubTypeKeyManager;
            SerializationManager valueManager = manager.SubTypeValueManager;
            IJsonSerializer keySerializer = keyManager.Serializer;
            IJsonSerializer valueSerializer = valueManager.Serializer;
            Type keyType = keyManager.Type;
            Type valueType = valueManager.Type;

            string typeString = ObjectUtility.GetCSharpTypeName(type, true);
            string keyTypeString = ObjectUtility.GetCSharpTypeName(keyType, true);
            string valueTypeString = ObjectUtility.GetCSharpTypeName(valueType, true);

            keySerializer.CreateSerializationCode(keyManager, codeBuilder);
            valueSerializer.CreateSerializationCode(valueManager, codeBuilder);

            string keySerializer2 = keySerializer.GetSerializationCode(keyManager, "keyValue.Key", "writer");
            string valueSerializer2 = valueSerializer.GetSerializationCode(valueManager, "keyValue.Value", "writer");
            codeBuilder.WriteLine(string.Format("public static void {0}(BinaryWriter writer, {1} dictionary, SerializationContext context)", methodName, typeString));
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("if (dictionary == null)");
            codeBuilder.StartBlock();
            // A null dictionary becomes MessagePack nil, which the deserializer reads back as a
            // null count.
            codeBuilder.WriteLine("JsonObject.WriteMessagePackNil(writer);");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();
            // The header count has to match what the loop writes: twice the entries for list form,
            // the entry count for map form.
            codeBuilder.WriteIfThenElse("if (context.WriteDictionariesAsList)",
                "JsonObject.StartWriteMessagePackArray(writer, dictionary.Count << 1);",
                "JsonObject.StartWriteMessagePackMap(writer, dictionary.Count);");
            codeBuilder.WriteLine("foreach (var keyValue in dictionary)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Key\");");
            codeBuilder.WriteLine(keySerializer2 + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
            codeBuilder.WriteLine(valueSerializer2 + ";");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        /// <summary>
        /// Write the C# code used to serialize the value in json format for this serializer.
        /// </summary>
        /// <param name="manager">The manager concerned.</param>
        /// <param name="codeBuilder">The code builder to which we add the serialization code.</param>
        /// <param name="variable">The variable to serialize.</param>
        /// <param name="variableToSet">The variable to set with the serialized value.</param>
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder,
            string variable, string variableToSet)
        {
            // A unique suffix keeps variable names apart when several dictionaries, or nested
            // ones, are emitted into the same method.
            int uniqueId = codeBuilder.GetUniqueId();
            string list = "list_" + uniqueId;
            string jsonToAdd = "jsonToAdd_" + uniqueId;
            string count = "count_" + uniqueId;
            string keyValue = "keyValue_" + uniqueId;
            string key = "key_" + uniqueId;
            string value = "value_" + uniqueId;

            // Only with a non-null default or a required member does a null dictionary turn into
            // an explicit JSON null; otherwise the emitted code reads .Count unguarded.
            bool hasDefault = manager.HasDefault && manager.Default != null || manager.IsRequired;
            if (hasDefault)
            {
                codeBuilder.WriteLine("if (" + variable + " == null)");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine(variableToSet + " = new JsonObject((string)null);");
                codeBuilder.EndBlock();
                codeBuilder.WriteLine("else");
                codeBuilder.StartBlock();
            }

            // JSON objects need string keys, so this serializer can only write the key/value list
            // form and refuses any other context.
            codeBuilder.WriteIfThen("if (!context.WriteDictionariesAsList)",
                "throw new CPDataSerializerException(\"In order to serialize a dictionary whose key is not a string, " +
                "the serialization context should be 'SerializationContext.WriteDictionariesAsList'.\");");

            codeBuilder.WriteLine("int " + count + " = " + variable + ".Count;");
            codeBuilder.WriteLine("List<JsonObject> " + list + " = new List<JsonObject>(2 * " + count + ");");

            SerializationManager keyManager = manager.SubTypeKeyManager;
            SerializationManager valueManager = manager.SubTypeValueManager;
            IJsonSerializer keySerializer = keyManager.Serializer;
            IJsonSerializer valueSerializer = valueManager.Serializer;
            string keyType = ObjectUtility.GetCSharpTypeName(keyManager.Type, true);
            string valueType = ObjectUtility.GetCSharpTypeName(valueManager.Type, true);

            codeBuilder.WriteLine("foreach (KeyValuePair<" + keyType + ", " + valueType + "> " + keyValue + " in " + variable + ")");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("JsonObject " + jsonToAdd + ";");
            codeBuilder.WriteLine(keyType + " " + key + " = " + keyValue + ".Key;");
            codeBuilder.WriteLine("context.IncrementDepth(\"Key\", \"Key\");");
            // One jsonToAdd variable is used for both key and value, so it has to be added to the
            // list before the value code overwrites it.
            keyManager.Serializer.WriteJsonSerializationCode(keyManager, codeBuilder, key, jsonToAdd);
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine(list + ".Add(" + jsonToAdd + ");");
            codeBuilder.WriteLine(valueType + " " + value + " = " + keyValue + ".Value;");
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
            valueManager.Serializer.WriteJsonSerializationCode(valueManager, codeBuilder, value, jsonToAdd);
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine(list + ".Add(" + jsonToAdd + ");");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + list + ");");

            if (hasDefault)
                codeBuilder.EndBlock();
        }

        /// <summary>
        /// Write the C# code used to deserialize the value in json format for this serializer.
        /// </summary>
        /// <param name="manager">The manager concerned.</param>
        /// <param name="codeBuilder">The code builder to which we add the deserialization code.</param>
        /// <param name="jsonVariable">The json object which will be deserialized.</param>
        /// <param name="variableToSet">The variable to set with the deserialized value.</param>
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            string name = manager.Name;
            int uniqueId = codeBuilder.GetUniqueId();
            string list = "list_" + uniqueId;
            string newDictionary = "newDictionary_" + uniqueId;
            string key = "key_" + uniqueId;
            string count = "count_" + uniqueId;
            string i = "i_" + uniqueId;

            // Input that is not an array records WrongType and falls back to the default instead
            // of throwing.
            codeBuilder.WriteLine("if (!" + jsonVariable + ".IsArray)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
            codeBuilder.WriteLine(variableToSet + " = " + GetDefaultValue(manager, true) + ";");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine("IList<JsonObject> " + list + " = " + jsonVariable + ".ArrayObject;");
            codeBuilder.WriteLine("int " + count + " = " + list + ".Count;");
            int max = manager.MaxCount;
            if (max < int.MaxValue)
            {
                // The limit is in list items, so it is twice MaxCount; for example MaxCount 50
                // keeps at most 100 items.
                codeBuilder.WriteLine("if (" + count + " > " + 2 * max + ")");
                codeBuilder.StartBlock();
                // The cut is recorded as an error only when errors are being collected; otherwise
                // it happens silently.
                codeBuilder.WriteLine(count + " = " + (2 * max) + ";");
                codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)",
                                        "context.AddError(DeserializationError.DeserializationErrorType.TooLongTruncated);");
                codeBuilder.EndBlock();
            }

            Type type = manager.Type;
            string typeString = ObjectUtility.GetCSharpTypeName(type, true);
            codeBuilder.WriteLine(typeString + " " + newDictionary + " = new " + typeString + "(" + count + " + 1);");
            // Steps by two over key/value pairs; an odd count leaves a final key with no value,
            // which is then read past the end.
            codeBuilder.WriteLine("for (int " + i + " = 0; " + i + " < " + count + "; " + i + " += 2)");
            codeBuilder.StartBlock();
            SerializationManager keyManager = manager.SubTypeKeyManager;
            SerializationManager valueManager = manager.SubTypeValueManager;
            IJsonSerializer keySerializer = keyManager.Serializer;
            IJsonSerializer valueSerializer = valueManager.Serializer;
            codeBuilder.WriteLine(ObjectUtility.GetCSharpTypeName(keyManager.Type, true) + " " + key + ";");
            codeBuilder.WriteLine("context.IncrementDepth(\"Key\", \"Key\");");
            keySerializer.WriteJsonDeserializationCode(keyManager, codeBuilder, list + "[" + i + "]", key);
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
            // The value is assigned through the indexer, so a duplicate key keeps the last value.
            valueSerializer.WriteJsonDeserializationCode(valueManager, codeBuilder, list + "[" + i + " + 1]", newDictionary + "[" + key + "]");
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine(variableToSet + " = " + newDictionary + ";");

            codeBuilder.EndBlock();
        }
    }
}
