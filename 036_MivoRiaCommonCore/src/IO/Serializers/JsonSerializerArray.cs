/*
 * Reads and writes lists, arrays and dictionaries as arrays of element values, in JSON and in
 * MessagePack binary form. Work on each element goes to the serializer of the element manager:
 * SubTypeValueManager for dictionaries and SubTypeManager for everything else. CreateJsonObject
 * and GetValueFromJsonObject do the work at runtime through reflection. The remaining overrides
 * emit C# source through CodeBuilder: named binary methods, each emitted once per builder, and
 * inline JSON blocks. A dictionary stores only its values, and on reading each key is rebuilt from
 * the element property named by SerializeDictionaryValues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MivoRia.Common.Core.Utility;
using System.Reflection;
using System.Linq;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerArray : JsonSerializerBase<IList>
    {
        /// <summary>
        /// Maps an element type to the capacity constructor of List&lt;T&gt; and is shared by all
        /// calls on this instance. Once it holds short.MaxValue (32767) types, new entries are no
        /// longer cached and the constructor is looked up on every call.
        /// </summary>
        private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();
        /// <summary>
        /// Guards every read and write of _dictionaryConstructors, because Dictionary&lt;,&gt; does
        /// not support concurrent writers.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Takes any list type. It takes a dictionary type only when SerializeDictionaryValues
        /// names a key property; otherwise a dictionary is not accepted here.
        /// </summary>
        public override bool CanHandle(SerializationManager manager)
        {
            return SerializationManager.IsList(manager.Type) ||
                    (!string.IsNullOrEmpty(manager.SerializeDictionaryValues) && SerializationManager.IsDictionary(manager.Type));
        }

        protected override string GetDefinitionType(SerializationManager manager) => "array";

        /// <summary>
        /// The element definition is stored under "subType". A keyed dictionary describes its value
        /// type, and anything else describes the list element type. When neither applicable manager
        /// is set, no entry is added.
        /// </summary>
        protected override void AddSubTypeManagersToDataDefinition(SerializationManager manager, IDictionary<string, JsonObject> dictionary)
        {
            if (!string.IsNullOrEmpty(manager.SerializeDictionaryValues) && SerializationManager.IsDictionary(manager.Type) && manager.SubTypeValueManager!=null)
                dictionary["subType"] = manager.SubTypeValueManager.Serializer.GetDataDefinition(manager.SubTypeValueManager, true, null);
            else
            if (manager.SubTypeManager != null)
                dictionary["subType"] = manager.SubTypeManager.Serializer.GetDataDefinition(manager.SubTypeManager, true, null);
        }

#region Serialization
        /// <summary>
        /// Serializes each element with the element manager at depth + 1 and wraps the results in
        /// one JSON array. For a dictionary only Values are written, in its enumeration order, so
        /// the keys are not stored.
        /// </summary>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            var isDictionary = SerializationManager.IsDictionary(manager.Type);
            var col = isDictionary ? (value as IDictionary)?.Values : (value as ICollection);
            int count = col.Count;
            int subDepth = depth + 1;
            var subTypeManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            IJsonSerializer serializer = subTypeManager.Serializer;
            IList<JsonObject> json = new List<JsonObject>(count);
            foreach (var id in col)
                json.Add(serializer.Serialize(id, subDepth, isByteKey, subTypeManager));
            return new JsonObject(json);
        }
        #endregion Serialization

#region Deserialization
        /// <summary>
        /// Returns null when the JSON value is not an array (ArrayObject is null). At most MaxCount
        /// items are read, and the extra items are dropped without an error.
        /// </summary>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            var arrayObject = json.ArrayObject;
            object retVal = null;
            if (arrayObject != null)
            {
                int count;
                var dictionary = SerializationManager.IsDictionary(manager.Type);
                var subTypeManager = dictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
                var serializer = subTypeManager.Serializer;
                var subType = subTypeManager.Type;
                var type = manager.Type;
                int subDepth = depth + 1;
                // For example, a 150-item array with MaxCount 100 yields a collection of 100
                // elements.
                count = Math.Min(arrayObject.Count, manager.MaxCount);

                if (type.IsArray)
                {
                    // An array target gets its exact length from Array.CreateInstance and is
                    // filled by index.
                    var a = Array.CreateInstance(type.GetElementType(), count);
                    for (int i = 0; i < count; i++)
                        a.SetValue(serializer.Deserialize(arrayObject[i], subDepth, subTypeManager), i);
                    retVal = a;
                }
                else
                {
                    ConstructorInfo ci;
                    // The cache is checked and filled under the lock, so two threads cannot write
                    // the dictionary at once.
                    lock (_lockObject)
                    {
                        if (!_dictionaryConstructors.TryGetValue(subType, out ci))
                        {
                            var genType = typeof(List<>).MakeGenericType(new Type[] { subType });
                            ci = genType.GetConstructor(new Type[] { typeof(int) });

                            //Here if we should test from memory management perspective to see if we want to cap the number of values stored
                            if (_dictionaryConstructors.Count < short.MaxValue)
                                _dictionaryConstructors[subType] = ci;
                        }
                    }

                    if (dictionary)
                    {
                        // A dictionary target is built from its own type, or from Dictionary<,> when
                        // it is an interface. The argument is 2*count+1, for example 201 for count 100.
                        var dictType = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(manager.SubTypeKeyManager.Type, subType) : type;
                        var temp = (IDictionary)(dictType.GetConstructor(new Type[] { typeof(int) }) != null ? Activator.CreateInstance(dictType, 2 * count + 1) : Activator.CreateInstance(dictType)); //have to use 2x+1 to get to an array bigger than count but prime :-)
                        // Only a public instance property of the element type is found. If it is
                        // missing, the exception is thrown before any element is read.
                        var prop = subTypeManager.Type.GetProperty(manager.SerializeDictionaryValues, BindingFlags.Public | BindingFlags.Instance);

                        if (prop == null)
                            throw new CPDataSerializerException($"Unable to find key property \"{manager.SerializeDictionaryValues}\" specified by {type.Name}.");

                        for (int i = 0; i < count; i++)
                        {
                            // An element that does not deserialize to an IKey, including null, is
                            // skipped. Assigning through the indexer means a duplicate key
                            // overwrites the earlier element.
                            var val = serializer.Deserialize(arrayObject[i], subDepth, subTypeManager) as IKey;
                            if (val == null)
                                continue;
                            temp[prop.GetValue(val)] = val;
                        }
                        retVal = temp;
                    }
                    else
                    {
                        // Whatever the declared list type, the result here is a List<subType>
                        // created with capacity count.
                        var temp = !dictionary ? (IList)ci.Invoke(new object[] { count }) : null;
                        for (int i = 0; i < count; i++)
                            temp.Add(serializer.Deserialize(arrayObject[i], subDepth, subTypeManager));
                        retVal = temp;
                    }
                }
            }
            return retVal;
        }
#endregion Deserialization

#region Bytecode

        /// <summary>
        /// The method name is built from a fixed prefix and a suffix derived from the type. Each
        /// collection type therefore maps to one generated method, and TryAddMethod relies on that
        /// name.
        /// </summary>
        private string GetMethodName(Type subType, bool serialize)
        {
            if (serialize)
                return "SerializeList_" + GetMethodNameSuffix(subType);
            else
                return "DeserializeList_" + GetMethodNameSuffix(subType);
        }

        /// <summary>
        /// The expression calls the generated reader method with the given reader variable and a
        /// variable named context, which must exist at the call site. A member that is not nullable
        /// has the call wrapped in EnsureNotNull.
        /// </summary>
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            string methodCall = $"{GetMethodName(manager.Type, false)}({binaryReaderVariable}, context)";

            if (manager.IsNullable)
                return methodCall;

            return $"SerializationUtility.EnsureNotNull({methodCall}, context)";
        }

        /// <summary>
        /// Emits a static method that reads the MessagePack array header and returns null when the
        /// value is nil. It reads up to maxItems elements. In its finally block it skips the items
        /// left unread, so the stream stays positioned after the array.
        /// </summary>
        public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            var t = manager.Type;
            string methodName = GetMethodName(t, false);

            // Returns early when the method was already emitted. Because this check comes before
            // the element code is generated, it also ends the recursion for a type that contains
            // itself.
            if (!codeBuilder.TryAddMethod(methodName))
                return;

            var dictionary = SerializationManager.IsDictionary(t);
            // List detection is by type name, so any non-array type with "List" in its name takes
            // the Add() path and every other non-dictionary type is treated as an array.
            bool isListType = !t.IsArray && t.Name.Contains("List");

            var subTypeManager = dictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            var serializer = subTypeManager.Serializer;
            var subType = subTypeManager.Type;

            var tName = t.GetCSharpTypeName();
            var subTypeName = subType.GetCSharpTypeName();
            // A cap applies only for a Max from 1 to int.MaxValue - 1. For example, Max 50 emits
            // maxItems = 50, while 0 or int.MaxValue leaves countToUse equal to count.
            int? max = manager.Max > 0 && manager.Max < int.MaxValue ? ((int)manager.Max) : (int?)null;

            // The element method is emitted first so that subCode calls a method that exists. The
            // "reader" argument matches the parameter name of the generated method.
            serializer.CreateDeserializationCode(subTypeManager, codeBuilder);
            string subCode = serializer.GetDeserializationCode(subTypeManager, "reader");

            codeBuilder.WriteLine($@"private static {tName} {methodName}(BinaryReader reader, SerializationContext context)");
            codeBuilder.StartBlock();

            if (max.HasValue)
                codeBuilder.WriteLine($@"const int maxItems = {max};");
            codeBuilder.WriteLine(tName + @" ret = null;");

            codeBuilder.WriteLine(@"int? nullableCount = JsonObject.ReadMessagePackArrayLength(reader);");
            codeBuilder.WriteLine(@"if (nullableCount.HasValue)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine(@"int count = nullableCount.Value;");

            if (max.HasValue)
                codeBuilder.WriteLine("int countToUse = Math.Min(count, maxItems);");
            else
                codeBuilder.WriteLine("int countToUse = count;");

            if (dictionary || isListType)
            {
                //Check to see if we have a constructor for list
                string useType = tName;
                // An interface type is replaced by a concrete Dictionary<,> or List<>. The
                // capacity check looks at t, and an interface has no constructors, so that case
                // always uses the parameterless constructor.
                if (t.IsInterface)
                    useType = dictionary ? $"Dictionary<{manager.SubTypeKeyManager.Type.GetCSharpTypeName()}, {subTypeName}>" : "List<" + subTypeName + ">";
                bool useCount = t.GetConstructors().Any(c =>
                {
                    var pars = c.GetParameters();
                    return pars.Length == 1 && pars[0].ParameterType == typeof(int);
                });
                if (useCount)
                    codeBuilder.WriteLine("ret = new " + useType + "(countToUse);");
                else
                    codeBuilder.WriteLine("ret = new " + useType + "();");
            }
            else
            {
                // The element type name comes from removing "[]", so "int[]" becomes "ret = new
                // int[countToUse];".
                codeBuilder.WriteLine("ret = new " + tName.Replace("[]", string.Empty) + "[countToUse];");
            }

            codeBuilder.WriteLine("MessagePackException exHold = null;");
            // i is declared outside the try so that the finally block knows how many items were
            // consumed.
            codeBuilder.WriteLine("int i = 0;"); //BTW this is option B for under size lists.
            codeBuilder.WriteLine(@"try");
            codeBuilder.StartBlock();
            // Depth goes up inside the try and comes back down in the finally, whatever happens.
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");
            codeBuilder.WriteLine(@"for (; i < countToUse; i++)");
            codeBuilder.StartBlock();

            if (dictionary)
            {
                codeBuilder.WriteLine("var x = " + subCode + @";");
                // For a class element, a null records ExpectedNonNull and is skipped, because no
                // key can be read from it.
                if (subTypeManager.Type.IsClass) //If it is a struct MessagePack should handle that
                {
                    codeBuilder.WriteLine(@"if (x == null)");
                    codeBuilder.StartBlock();
                    codeBuilder.WriteLine($"context.AddError(DeserializationError.DeserializationErrorType.ExpectedNonNull);");
                    codeBuilder.WriteLine(@"continue;");
                    codeBuilder.EndBlock();
                }
                // Indexer assignment means that a later element with the same key replaces the
                // earlier one.
                codeBuilder.WriteLine("ret[x." + manager.SerializeDictionaryValues + @"] = x;");
            }
            else if (isListType)
            {
                codeBuilder.WriteLine("ret.Add(" + subCode + @");");
            }
            else
            {
                codeBuilder.WriteLine("ret[i] = " + subCode + @";");
            }

            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            // When errors are being collected, the exception is kept and the method returns the
            // partly filled collection. Otherwise it is rethrown.
            codeBuilder.WriteLine("catch (MessagePackException ex)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("exHold = ex;");
            codeBuilder.WriteIfThen("if (!context.IsCollectingDeserializationErrors)", "throw;");
            codeBuilder.EndBlock();
            
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            // For example, with count 10 and maxItems 4 the loop stops at i = 4, and the 6
            // remaining items are skipped. If an exception interrupted the loop, count - i also
            // covers the items it did not reach.
            codeBuilder.WriteLine("SerializationUtility.ReadRemainingArrayItemsFromStream(reader, count - i, context, exHold);");
            
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine(@"return ret;");
            codeBuilder.EndBlock();

            codeBuilder.NewLine();
        }

        public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable)
        {
            var methodName = GetMethodName(manager.Type, true);
            return $"{methodName}({binaryWriterVariable}, {referenceVariable}, context)";
        }

        /// <summary>
        /// Emits a static method that writes nil for a null collection. Otherwise it writes the
        /// array header with the full count, with no cap, followed by each element through the
        /// element's generated call.
        /// </summary>
        public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type t = manager.Type;
            string methodName = GetMethodName(t, true);

            if (!codeBuilder.TryAddMethod(methodName))
                return;

            var dictionary = SerializationManager.IsDictionary(t);
            // This is the same name-based detection that the reader side uses, so both sides agree
            // on Count versus Length.
            bool isListType = !t.IsArray && t.Name.Contains("List");

            var subTypeManager = dictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            var serializer = subTypeManager.Serializer;
            var subType = subTypeManager.Type;
            var subTypeName = subType.GetCSharpTypeName();
            var tName = t.GetCSharpTypeName();
            serializer.CreateSerializationCode(subTypeManager, codeBuilder);

            string paramName = dictionary ? "dictionary" : "list";
            codeBuilder.WriteLine($@"public static void {methodName}(BinaryWriter writer, {tName} {paramName}, SerializationContext context)");

            codeBuilder.StartBlock();
            codeBuilder.WriteLine($@"if ({paramName} == null)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine(@"JsonObject.WriteMessagePackNil(writer);");
            codeBuilder.EndBlock();

            codeBuilder.WriteLine($@"else");
            codeBuilder.StartBlock();

            if (dictionary)
                codeBuilder.WriteLine($@"int count = dictionary.Count;");
            else if (isListType)
                codeBuilder.WriteLine($@"int count = list.Count;");
            else
                codeBuilder.WriteLine($@"int count = list.Length;");
            

            codeBuilder.WriteLine($@"JsonObject.StartWriteMessagePackArray(writer, count);");
            codeBuilder.WriteLine($"context.IncrementDepth(0, \"Value\");");
            // A dictionary is enumerated through Values. Lists and arrays are indexed from 0 to
            // count - 1.
            if (dictionary)
                codeBuilder.WriteLine($@"foreach({subTypeName} item in dictionary.Values)");
            else
                codeBuilder.WriteLine($@"for (int i = 0; i < count; i++)");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine((dictionary ? serializer.GetSerializationCode(subTypeManager, "item", "writer") : serializer.GetSerializationCode(subTypeManager, "list[i]", "writer")) + ";");

            codeBuilder.EndBlock();
            codeBuilder.WriteLine($"context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();

            codeBuilder.NewLine();
        }
#endregion Bytecode

        #region Json Bytecode

        /// <summary>
        /// Emits inline statements that turn a collection variable into a JSON array assigned to
        /// variableToSet. The unique id suffix keeps the local names apart when blocks are nested
        /// in the same scope.
        /// </summary>
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet)
        {
            int id = codeBuilder.GetUniqueId();
            string listVar = "list_" + id;
            string jsonToAdd = "jsonToAdd_" + id;
            string itemVar = "item_" + id;
            string countVar = "count_" + id;
            string iVar = "i_" + id;
            // A null check is emitted only for a required member or one with a non-null default.
            // In that case a null value becomes a JsonObject holding a null string; otherwise no
            // check is emitted.
            bool allowNulls = (manager.HasDefault && manager.Default != null) || manager.IsRequired;

            if (allowNulls)
            {
                codeBuilder.WriteLine($@"if ({variable} == null)");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine($@"{variableToSet} = new JsonObject((string)null);");
                codeBuilder.EndBlock();
                codeBuilder.WriteLine($@"else");
                codeBuilder.StartBlock();
            }

            Type t = manager.Type;
            var dictionary = SerializationManager.IsDictionary(t);
            var subTypeManager = dictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            var serializer = subTypeManager.Serializer;

            //Write size of the list
            if (!dictionary && t.IsArray)
                codeBuilder.WriteLine($@"int {countVar} = {variable}.Length;");
            else
                codeBuilder.WriteLine($@"int {countVar} = {variable}.Count;");

            codeBuilder.WriteLine($@"List<JsonObject> {listVar} = new List<JsonObject>({countVar});");
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");

            //for each item, write the sub serialized item out
            codeBuilder.WriteLine($@"foreach({subTypeManager.Type.GetCSharpTypeName()} {itemVar} in {variable}{(dictionary ? ".Values" : "")})");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("JsonObject " + jsonToAdd + ";");
            // The element serializer emits its own statements, which assign the element's JSON to
            // jsonToAdd.
            subTypeManager.Serializer.WriteJsonSerializationCode(subTypeManager, codeBuilder, itemVar, jsonToAdd);
            codeBuilder.WriteLine(listVar + ".Add(" + jsonToAdd + ");");
            codeBuilder.EndBlock();

            //Get the final JsonObject
            codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + listVar + ");");
            codeBuilder.WriteLine("context.DecrementDepth();");
            if (allowNulls)
                codeBuilder.EndBlock();
        }

        /// <summary>
        /// Emits inline statements that fill variableToSet from a JSON array. A value that is not
        /// an array records WrongType and sets the target to null.
        /// </summary>
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            string typeName = manager.Name;
            int id = codeBuilder.GetUniqueId();

            string jsonListVariable = "list_" + id;
            string jsonVariable2 = "listItem_" + id;
            string listVariable = "newList_" + id;
            string itemVariable = "newItem_" + id;
            string countVariable = "count_" + id;
            string loopVariable = "i_" + id;

            codeBuilder.WriteLine($@"if (!{jsonVariable}.IsArray)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
            codeBuilder.WriteLine(variableToSet + " = null;");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine($@"IList<JsonObject> {jsonListVariable} = {jsonVariable}.ArrayObject;");
            codeBuilder.WriteLine($@"int {countVariable} = {jsonListVariable}.Count;");
            int max = manager.MaxCount;
            // The cap is emitted only when MaxCount is below int.MaxValue. For example, MaxCount
            // 20 with 35 items keeps 20, and TooLongTruncated is recorded only while errors are
            // being collected.
            if (max < int.MaxValue)
            {
                codeBuilder.WriteLine($@"if ({countVariable} > {max})");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine($@"{countVariable} = {max};");
                codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)", "context.AddError(DeserializationError.DeserializationErrorType.TooLongTruncated);");
                codeBuilder.EndBlock();
            }

            Type t = manager.Type;
            var dictionary = SerializationManager.IsDictionary(t);
            var subTypeManager = dictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            var serializer = subTypeManager.Serializer;
            var tName = t.GetCSharpTypeName();
            // Here list detection tests the name from GetCSharpTypeName, while the binary methods
            // test t.Name.
            bool isListType = !t.IsArray && tName.Contains("List");
            var subTypeName = subTypeManager.Type.GetCSharpTypeName();
            if (isListType || dictionary)
            {
                string useType = tName;
                if (t.IsInterface)
                    useType = dictionary ? $"Dictionary<{manager.SubTypeKeyManager.Type.GetCSharpTypeName()}, {subTypeName}>" : "List<" + subTypeName + ">";
                bool useCount = t.GetConstructors().Any(c =>
                {
                    var pars = c.GetParameters();
                    return pars.Length == 1 && pars[0].ParameterType == typeof(int);
                });
                if (useCount)
                    codeBuilder.WriteLine($@"{tName} {listVariable} = new {useType}({countVariable});");
                else
                    codeBuilder.WriteLine($@"{tName} {listVariable} = new {useType}();");
            }
            else
            {
                codeBuilder.WriteLine($@"{tName} {listVariable} = new {tName.Replace("[]", "")}[{countVariable}];");
            }

            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
            codeBuilder.WriteLine($@"try");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine($@"for (int {loopVariable} = 0; {loopVariable} < {countVariable}; {loopVariable}++)");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine($@"JsonObject {jsonVariable2} = {jsonListVariable}[{loopVariable}];");
            codeBuilder.WriteLine(subTypeName + " " + itemVariable + ";");
            serializer.WriteJsonDeserializationCode(subTypeManager, codeBuilder, jsonVariable2, itemVariable);

            if (dictionary)
            {
                // Null class elements are skipped here without recording an error, unlike the
                // binary path, which records ExpectedNonNull.
                if (subTypeManager.Type.IsClass) //If it is a struct MessagePack should handle it.
                    codeBuilder.WriteIfThen("if (" + itemVariable + " != null)", $"{listVariable}[{itemVariable}.{manager.SerializeDictionaryValues}] = {itemVariable};");
                else
                    codeBuilder.WriteLine($"{listVariable}[{itemVariable}.{manager.SerializeDictionaryValues}] = {itemVariable};");
            }
            else if (isListType)
            {
                codeBuilder.WriteLine(listVariable + ".Add(" + itemVariable + ");");
            }
            else
            {
                codeBuilder.WriteLine($@"{listVariable}[{loopVariable}] = {itemVariable};");
            }
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            // The finally block restores the depth and assigns the collection even if reading an
            // element throws, so the target holds whatever was read before the exception
            // propagates.
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.WriteLine(variableToSet + " = " + listVariable + ";");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
        }
#endregion Json Bytecode
    }
}
