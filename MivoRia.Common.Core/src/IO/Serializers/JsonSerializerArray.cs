/*
 * Converts list, array and value-mode dictionary members in three ways: to and from JsonObject
 * trees at runtime by reflection, and as C# source text written into a CodeBuilder for both the
 * MessagePack binary path and the JSON path. Every path picks one sub-manager and hands each
 * element to that manager's serializer one depth level deeper. A dictionary uses
 * SubTypeValueManager and any other collection uses SubTypeManager. Dictionaries are written as
 * arrays of their values only. On read, each value's key is taken from the property named by
 * SerializeDictionaryValues. The emit methods let the element serializer emit its own helpers
 * first, then write one named static method, and TryAddMethod keeps that method from being written
 * twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Derives from JsonSerializerBase&lt;IList&gt;, so the base treats this serializer as not
    /// nullable and uses default(IList), which is null, as the default value that Serialize omits
    /// for non-required members.
    /// </summary>
    public class JsonSerializerArray : JsonSerializerBase<IList>
    {
        #region IJsonSerializer Implementation

        /// <summary>
        /// Can this serializer handle this type of object?
        /// </summary>
        /// <param name="manager"></param>
        /// <returns></returns>
        public override bool CanHandle(SerializationManager manager)
        {
            // A dictionary qualifies only in value-array mode, when SerializeDictionaryValues
            // names a key property; any other dictionary returns false here.
            return SerializationManager.IsList(manager.Type) || 
                (!string.IsNullOrEmpty(manager.SerializeDictionaryValues) && SerializationManager.IsDictionary(manager.Type));
        }

        #endregion
        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "array";
        }

        protected override void AddSubTypeManagersToDataDefinition(SerializationManager manager,
            IDictionary<string, JsonObject> dictionary)
        {
            // Unlike the base version, only one subType entry is written, with no subTypeKey or
            // subTypeValue entries. A value-mode dictionary reports its value manager and anything
            // else reports its element manager.
            if (!string.IsNullOrEmpty(manager.SerializeDictionaryValues) && SerializationManager.IsDictionary(manager.Type) && manager.SubTypeValueManager != null)
            {
                dictionary["subType"] = manager.SubTypeValueManager.Serializer.GetDataDefinition(manager.SubTypeValueManager, true);
            }
            else
            {
                if (manager.SubTypeManager != null)
                {
                    dictionary["subType"] = manager.SubTypeManager.Serializer.GetDataDefinition(manager.SubTypeManager, true);
                }
            }
        }

        protected override JsonObject CreateJsonObject(object value, int depth,bool isByteKey, SerializationManager manager)
        {
            bool isDictionary = SerializationManager.IsDictionary(manager.Type);
            // For dictionaries only the Values are written; keys are rebuilt on read from each
            // value's key property.
            ICollection collection = isDictionary ? (value as IDictionary)?.Values : value as ICollection;

            //Serialize arrays
            int length    = collection.Count;
            int newDepth = depth + 1;
            // The element manager chosen here must match the one GetValueFromJsonObject chooses,
            // or a written array would be read back with a different element serializer.
            SerializationManager subManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            IJsonSerializer serializer = subManager.Serializer;

            //Create array of ChildData items to  populate                   
            IList<JsonObject> messages = new List<JsonObject>(length);

            //We only use the type manager for the array type
            foreach (object item in collection)
            {
                // Serialize returns null for a non-required item equal to its default, so such an
                // item becomes a null entry and every item keeps its position in the list.
                messages.Add(serializer.Serialize(item, newDepth, isByteKey, subManager));
            }


            //Return a ChildData object that encapsulates our array
            return new JsonObject(messages);
        }

        /// <summary>
        /// Rebuilds an array, a List or a dictionary from the JSON array, reading each child
        /// through the element serializer one depth level deeper. JSON with no array object yields
        /// null.
        /// </summary>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            //Get the array items from the array wrapper object
            IList<JsonObject> children = json.ArrayObject;

            object result = null;

            //If array is null, make sure we return null
            if (children != null)
            {
                bool isDictionary = SerializationManager.IsDictionary(manager.Type);

                SerializationManager subManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
                IJsonSerializer serializer = subManager.Serializer;
                Type subType = subManager.Type;
                Type type = manager.Type;

                int newDepth = depth + 1;

                // At most MaxCount children are read. For example, 10 children with MaxCount 3
                // give a 3-element result, and the other 7 are ignored.
                int length;
                //Create an instance of our dynamically-typed array to populate and return
                length = Math.Min(children.Count, manager.MaxCount);

                //If we need an array return an array
                if (type.IsArray)
                {
                    // Array.CreateInstance with the declared element type gives a correctly typed
                    // array, so a string[] member gets a string[] and not an object[].
                    Array array = Array.CreateInstance(type.GetElementType(), length);
                    for (int i = 0; i < length; i++)
                    {
                        array.SetValue(serializer.Deserialize(children[i], newDepth, subManager), i);
                    }
                    result = array;
                }
                else //If its not an array just create a generic collection
                {
                    //We need to make the dictionary a list
                    ConstructorInfo info;
                    // The constructor cache is shared by every call on this instance, so reads and
                    // writes happen under _lockObject. It is keyed by element type and holds the
                    // List<subType>(int capacity) constructor. Once it holds short.MaxValue
                    // entries, new constructors are still found but are no longer stored.
                    lock (_lockObject)
                    {
                        if (!_dictionaryConstructors.TryGetValue(subType, out info))
                        {
                            Type instance = typeof(List<>).MakeGenericType(subType);
                            info = instance.GetConstructor(new[] { typeof(int) });
                            if (_dictionaryConstructors.Count < short.MaxValue)
                            {
                                _dictionaryConstructors[subType] = info;
                            }
                        }
                    }


                    if (isDictionary)
                    {
                        // The declared dictionary type is created directly; an interface type gets
                        // a concrete Dictionary<,> instead.
                        IDictionary dictionary = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(manager.SubTypeKeyManager.Type, subType) : type);
                        PropertyInfo property = subManager.Type.GetProperty(manager.SerializeDictionaryValues, BindingFlags.Public | BindingFlags.Instance);
                        if (property == null)
                            throw new CPDataSerializerException("Unable to find key property \"" + manager.SerializeDictionaryValues + "\" specified by " + type.Name + ".");

                        for (int i = 0; i < length; i++)
                        {
                            object childObject = serializer.Deserialize(children[i], newDepth, subManager);
                            // Children that don't come back as an IKey, nulls included, are not
                            // added. A repeated key overwrites, so the last child with that key
                            // wins.
                            IKey key = childObject as IKey;
                            if (key != null)
                            {
                                dictionary[property.GetValue(key)] = key;
                            }
                        }
                        result = dictionary;
                    }
                    else
                    {
                        // Any non-array, non-dictionary target is built as List<subType> from the
                        // cached constructor with capacity length, whatever concrete collection
                        // type manager.Type names.
                        IList list = !isDictionary ? (IList)info.Invoke(new object[] { length }) : null;

                        for (int i = 0; i < length; i++)
                        {
                            list.Add(serializer.Deserialize( children[i], newDepth, subManager));
                        }
                        result = list;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Method names come from the element types through GetMethodNameSuffix, so List&lt;int&gt;
        /// gives SerializeList__A_Int32 and DeserializeList__A_Int32.
        /// </summary>
        private string GetMethodName(Type subType, bool serialize)
        {
            if (serialize)
            {
                return "SerializeList_" + GetMethodNameSuffix(subType, "");
            }
            else
            {
                return "DeserializeList_" + GetMethodNameSuffix(subType, "");
            }
        }

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // The emitted call passes the reader and a variable named context, matching the
            // parameters of the method that CreateDeserializationCode writes.
            string value = GetMethodName(manager.Type, false) + "(" + binaryReaderVariable + ", context)";

            if (manager.IsNullable)
                return value;

            // A non-nullable member has the call wrapped in SerializationUtility.EnsureNotNull; a
            // nullable member gets the raw result, which is null for a nil array.
            return "SerializationUtility.EnsureNotNull(" + value + ", context)";
        }

        public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type type = manager.Type;
            string methodName = GetMethodName(type, false);
            // When TryAddMethod reports false for this name, nothing is emitted, so each name is
            // written once per CodeBuilder.
            if (!codeBuilder.TryAddMethod(methodName))
                return;

            //Serialize arrays
            bool isDictionary = SerializationManager.IsDictionary(type);
            // Detection is by name, so any non-array type whose name contains "List" is built with
            // new and filled with Add. All other non-dictionary types are treated as arrays.
            bool isGenericList = !type.IsArray && type.Name.Contains("List");

            SerializationManager subManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            IJsonSerializer serializer = subManager.Serializer;
            Type subType = subManager.Type;

            string genericTypeFullName = ObjectUtility.GetCSharpTypeName(type, true);
            string genericTypeValueFullName = ObjectUtility.GetCSharpTypeName(subType, true);

            // Max becomes a constant cap only when it is positive and below int.MaxValue. For
            // example, Max 50 emits maxItems = 50 and countToUse = Math.Min(count, 50), while Max
            // 0 makes countToUse the full count.
            int? limitLength = null;
            if (manager.Max > 0 && manager.Max < int.MaxValue)
            {
                limitLength = (int)manager.Max;
            }

            // Element helpers are emitted before this method's header so their text is not written
            // inside this method's body. The element read expression is then built against the
            // variable named reader.
            serializer.CreateDeserializationCode(subManager, codeBuilder);
            string deserializeCode = serializer.GetDeserializationCode(subManager, "reader");
            codeBuilder.WriteLine("private static " + genericTypeFullName + " " + methodName + "(BinaryReader reader, SerializationContext context)");
            codeBuilder.StartBlock();

            if (limitLength.HasValue)
            {
                codeBuilder.WriteLine("const int maxItems = " + limitLength + ";");
            }
            codeBuilder.WriteLine(genericTypeFullName + " ret = null;");
            // When the length read gives no value, ret stays null and the method returns it
            // without reading items.
            codeBuilder.WriteLine("int? nullableCount = JsonObject.ReadMessagePackArrayLength(reader);");
            codeBuilder.WriteLine("if (nullableCount.HasValue)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("int count = nullableCount.Value;");

            if (limitLength.HasValue)
            {
                codeBuilder.WriteLine("int countToUse = Math.Min(count, maxItems);");
            }
            else
            {
                codeBuilder.WriteLine("int countToUse = count;");
            }

            if (isDictionary || isGenericList)
            {
                string typeName = genericTypeFullName;
                if (type.IsInterface)
                {
                    if (isDictionary)
                        typeName = "Dictionary<" + ObjectUtility.GetCSharpTypeName(manager.SubTypeKeyManager.Type, true) + ", " + genericTypeValueFullName + ">";
                    else
                        typeName = "List<" + genericTypeValueFullName + ">";
                }

                // Capacity is passed only when the declared type has a public constructor taking
                // one int. An interface has no constructors, so an IList<T> or IDictionary<K,V>
                // member becomes new List<T>() or new Dictionary<K,V>() with no capacity.
                bool hasCountParameter = type.GetConstructors().Any(c =>
                {
                    ParameterInfo[] parameters = c.GetParameters();
                    return parameters.Length == 1 && parameters[0].ParameterType == typeof(int);
                });

                if (hasCountParameter)
                {
                    codeBuilder.WriteLine("ret = new " + typeName + "(countToUse);");
                }
                else
                {
                    codeBuilder.WriteLine("ret = new " + typeName + "();");
                }
            }
            else
            {
                // In the array branch the [] is stripped from the type name, so int[] emits new
                // int[countToUse].
                codeBuilder.WriteLine("ret = new " + genericTypeFullName.Replace("[]", string.Empty) + "[countToUse];");
            }

            codeBuilder.WriteLine("MessagePackException exHold = null;");
            // i is declared outside the loop so the finally block can see how many items were read
            // before a stop or an exception.
            codeBuilder.WriteLine("int i = 0;");
            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");//Don't really know array depth so we pass in 0 which says "use current depth"

            codeBuilder.WriteLine("for (; i < countToUse; i++)");
            codeBuilder.StartBlock();

            if (isDictionary)
            {
                codeBuilder.WriteLine("var x = " + deserializeCode + ";");
                // For a reference-type value, a null item records ExpectedNonNull and is skipped,
                // because its key property can't be read.
                if (subManager.Type.IsClass)
                {
                    codeBuilder.WriteLine("if (x == null)");
                    codeBuilder.StartBlock();
                    codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.ExpectedNonNull);");
                    codeBuilder.WriteLine("continue;");
                    codeBuilder.EndBlock();
                }
                // Each value is stored under its own key property, so a repeated key keeps the
                // later value.
                codeBuilder.WriteLine("ret[x." + manager.SerializeDictionaryValues + "] = x;");
            }
            else if (isGenericList)
            {
                codeBuilder.WriteLine("ret.Add(" + deserializeCode + ");");
            }
            else
            {
                codeBuilder.WriteLine("ret[i] = " + deserializeCode + ";");
            }

            codeBuilder.EndBlock();

            codeBuilder.EndBlock();
            codeBuilder.WriteLine("catch (MessagePackException ex)");
            codeBuilder.StartBlock();
            // The exception is kept in exHold and rethrown unless the context is collecting
            // deserialization errors.
            codeBuilder.WriteLine("exHold = ex;");
            codeBuilder.WriteIfThen("if (!context.IsCollectingDeserializationErrors)", "throw;");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            // This runs on success and failure alike. count - i is the number of items not yet
            // read: count 10 with maxItems 3 passes 7, and an exception at i = 2 with count 10
            // passes 8, along with exHold.
            codeBuilder.WriteLine("SerializationUtility.ReadRemainingArrayItemsFromStream(reader, count - i, context, exHold);");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("return ret;");
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        public override string GetSerializationCode(SerializationManager manager, string referenceVariable,string binaryWriterVariable)
        {
            // Matches the signature written by CreateSerializationCode: writer first, then the
            // collection, then the context.
            return GetMethodName(manager.Type, true) + "(" + binaryWriterVariable + ", " + referenceVariable + ", context)";
        }

        /// <summary>
        /// Emits a public static writer. It writes null as nil, and any other collection as an
        /// array header with the element count followed by each element.
        /// </summary>
        public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type type = manager.Type;
            string methodName = GetMethodName(type, true);
            if (!codeBuilder.TryAddMethod(methodName))
                return;

            bool isDictionary = SerializationManager.IsDictionary(type);
            bool isGenericList = !type.IsArray && type.Name.Contains("List");

            SerializationManager subManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            IJsonSerializer serializer = subManager.Serializer;
            Type subType = subManager.Type;

            string genericTypeFullName = ObjectUtility.GetCSharpTypeName(type,true);
            string genericTypeValueFullName = ObjectUtility.GetCSharpTypeName(subType, true);

            // Element helpers are emitted before this method's header for the same reason as on
            // the read side.
            serializer.CreateSerializationCode(subManager, codeBuilder);

            string listVariable = isDictionary ? "dictionary" : "list";
            codeBuilder.WriteLine("public static void " + methodName + "(BinaryWriter writer, " + genericTypeFullName + " " + listVariable + ", SerializationContext context)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("if (" + listVariable + " == null)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("JsonObject.WriteMessagePackNil(writer);");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();
            // The count comes from Count for dictionaries and List-named types. Any other
            // non-dictionary type is emitted with .Length, the same split used when reading.
            if (isDictionary)
            {
                codeBuilder.WriteLine("int count = dictionary.Count;");
            }
            else if (isGenericList)
            {
                codeBuilder.WriteLine("int count = list.Count;");
            }
            else
            {
                codeBuilder.WriteLine("int count = list.Length;");
            }
            codeBuilder.WriteLine("JsonObject.StartWriteMessagePackArray(writer, count);");
            codeBuilder.WriteLine("context.IncrementDepth(0, \"Value\");");//Don't really know array depth so we pass in 0 which says "use current depth"
            if (isDictionary)
            {
                // Only dictionary values are written, in the dictionary's enumeration order; keys
                // never go on the wire.
                codeBuilder.WriteLine("foreach(" + genericTypeValueFullName + " item in dictionary.Values)");
            }
            else
            {
                codeBuilder.WriteLine("for (int i = 0; i < count; i++)");
            }
            codeBuilder.StartBlock();
            codeBuilder.WriteLine((isDictionary ? serializer.GetSerializationCode(subManager, "item","writer") : serializer.GetSerializationCode(subManager, "list[i]","writer")) + ";");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        /// <summary>
        /// Variable names carry a unique id, so a nested collection emitted inside this loop gets
        /// its own list_, item_ and count_ names and doesn't clash with the outer ones.
        /// </summary>
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet)
        {
            int uniqueId = codeBuilder.GetUniqueId();
            string listVariable = "list_" + uniqueId;
            string childDataVariable = "jsonToAdd_" + uniqueId;
            string itemVariable = "item_" + uniqueId;
            string countVariable = "count_" + uniqueId;
            string iteratorVariable = "i_" + uniqueId;

            // The null check is emitted only when the member is required or has a non-null
            // default, and in that case a null collection becomes a JSON null.
            bool isNullable = (manager.HasDefault && manager.Default != null) || manager.IsRequired;
            if (isNullable)
            {
                codeBuilder.WriteLine("if (" + variable + " == null)");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine(variableToSet + " = new JsonObject((string)null);");
                codeBuilder.EndBlock();
                codeBuilder.WriteLine("else");
                codeBuilder.StartBlock();
            }

            Type type = manager.Type;
            bool isDictionary = SerializationManager.IsDictionary(type);
            SerializationManager subManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            IJsonSerializer serializer = subManager.Serializer;

            // Only real arrays use .Length; dictionaries and every other collection use .Count.
            if (isDictionary || !type.IsArray)
            {
                codeBuilder.WriteLine("int " + countVariable + " = " + variable + ".Count;");
            }
            else
            {
                codeBuilder.WriteLine("int " + countVariable + " = " + variable + ".Length;");
            }

            codeBuilder.WriteLine("List<JsonObject> " + listVariable + " = new List<JsonObject>(" + countVariable + ");");
            // The depth goes up before the elements are written and comes back down after the loop
            // ends.
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");

            // The foreach variable has the element's own C# type, so the element serializer can
            // emit code for a typed variable; dictionaries iterate .Values.
            codeBuilder.WriteLine("foreach(" + ObjectUtility.GetCSharpTypeName(subManager.Type, true) + " " + itemVariable + " in " + variable + (isDictionary ? ".Values" : "") + ")");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("JsonObject " + childDataVariable + ";");
            subManager.Serializer.WriteJsonSerializationCode(subManager, codeBuilder, itemVariable, childDataVariable);
            codeBuilder.WriteLine(listVariable + ".Add(" + childDataVariable + ");");                   
            codeBuilder.EndBlock();

            codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + listVariable + ");");
            codeBuilder.WriteLine("context.DecrementDepth();");

            if (isNullable)
            {
                codeBuilder.EndBlock();
            }
        }

        /// <summary>
        /// Emits code that turns a JSON array into the member's collection type. A JSON value that
        /// isn't an array records WrongType and sets the target to null.
        /// </summary>
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            string variable = manager.Name;
            int uniqueId = codeBuilder.GetUniqueId();
            string listVariable = "list_" + uniqueId;
            string listItemVariable = "listItem_" + uniqueId;
            string newListVariable = "newList_" + uniqueId;
            string newListItemVariable = "newItem_" + uniqueId;
            string countVariable = "count_" + uniqueId;
            string iteratorVariable = "i_" + uniqueId;

            codeBuilder.WriteLine("if (!" + jsonVariable + ".IsArray)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
            codeBuilder.WriteLine(variableToSet + " = null;");
            codeBuilder.EndBlock();

            codeBuilder.WriteLine("else");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine("IList<JsonObject> " + listVariable + " = " + jsonVariable + ".ArrayObject;");
            codeBuilder.WriteLine("int " + countVariable + " = " + listVariable + ".Count;");
            int maxCount = manager.MaxCount;
            // Truncation is emitted only for a finite MaxCount. For example, MaxCount 5 with 8
            // JSON items reads 5, and TooLongTruncated is recorded only while errors are being
            // collected.
            if (maxCount < int.MaxValue)
            {
                codeBuilder.WriteLine("if (" + countVariable + " > " + maxCount + ")");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine(countVariable + " = " + maxCount + ";");
                codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)", "context.AddError(DeserializationError.DeserializationErrorType.TooLongTruncated);");
                codeBuilder.EndBlock();
            }

            Type type = manager.Type;
            bool isDictionary = SerializationManager.IsDictionary(type);
            SerializationManager subManager = isDictionary ? manager.SubTypeValueManager : manager.SubTypeManager;
            IJsonSerializer serializer = subManager.Serializer;
            string genericTypeFullName = ObjectUtility.GetCSharpTypeName(type, true);
            // Unlike the binary path, List detection here uses the generated C# name, so a non-array
            // type whose written name contains "List" takes the Add path.
            bool isGenericList = !type.IsArray && genericTypeFullName.Contains("List");

            string genericTypeValueFullName = ObjectUtility.GetCSharpTypeName(subManager.Type, true);

            if (isGenericList || isDictionary)
            {
                string typeName = genericTypeFullName;
                if (type.IsInterface)
                {
                    if (isDictionary)
                        typeName = "Dictionary<" + ObjectUtility.GetCSharpTypeName(manager.SubTypeKeyManager.Type, true) + ", " + genericTypeValueFullName + ">";
                    else
                        typeName = "List<" + genericTypeValueFullName + ">";
                }

                // The same capacity rule as the binary path applies: an interface type, which has
                // no constructors, gets the parameterless form.
                bool hasCountParameter = type.GetConstructors().Any(c =>
                {
                    ParameterInfo[] parameters = c.GetParameters();
                    return parameters.Length == 1 && parameters[0].ParameterType == typeof(int);
                });

                if (hasCountParameter)
                {
                    codeBuilder.WriteLine(genericTypeFullName + " " + newListVariable + " = new " + typeName + "(" + countVariable + ");");
                }
                else
                {
                    codeBuilder.WriteLine(genericTypeFullName + " " + newListVariable + " = new " + typeName + "();");
                }
            }
            else
            {
                // In the array branch the [] is stripped from the type name, so a string[] member
                // emits new string[count_N].
                codeBuilder.WriteLine(genericTypeFullName + " " + newListVariable + " = new " + genericTypeFullName.Replace("[]", "") + "[" + countVariable + "];");
            }
            codeBuilder.WriteLine("context.IncrementDepth(\"Value\", \"Value\");");
            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();

            codeBuilder.WriteLine("for (int " + iteratorVariable + " = 0; " + iteratorVariable + " < " + countVariable + "; " + iteratorVariable + "++)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("JsonObject " + listItemVariable + " = " + listVariable + "[" + iteratorVariable + "];");

            codeBuilder.WriteLine(genericTypeValueFullName + " " + newListItemVariable + ";");
            serializer.WriteJsonDeserializationCode(subManager, codeBuilder, listItemVariable, newListItemVariable);
            if (isDictionary)
            {
                if (subManager.Type.IsClass)
                {
                    // A null reference-type value is skipped because its key property can't be
                    // read; a value-type item is always stored.
                    codeBuilder.WriteIfThen("if (" + newListItemVariable + " != null)", newListVariable + "[" + newListItemVariable + "." + manager.SerializeDictionaryValues + "] = " + newListItemVariable + ";");
                }
                else
                {
                    codeBuilder.WriteLine(newListVariable + "[" + newListItemVariable + "." + manager.SerializeDictionaryValues + "] = " + newListItemVariable + ";");
                }
            }
            else if (isGenericList)
            {
                codeBuilder.WriteLine(newListVariable + ".Add(" + newListItemVariable + ");");
            }
            else
            {
                codeBuilder.WriteLine(newListVariable + "[" + iteratorVariable + "] = " + newListItemVariable + ";");
            }

            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            // The assignment sits in finally, so the target receives the partly filled collection
            // even when an element throws, and the depth is restored either way.
            codeBuilder.WriteLine(variableToSet  + " = " + newListVariable + ";");

            codeBuilder.EndBlock();

            codeBuilder.EndBlock();
        }

        /// <summary>
        /// Caches List&lt;elementType&gt;(int) constructors keyed by element type, for use by
        /// GetValueFromJsonObject under _lockObject.
        /// </summary>
        private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();

        private object _lockObject = new object();
    }
}
