using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Used for serializing objects that implement <see cref="CPDataContractAttribute"/>.
    /// </summary>
    public class JsonSerializerCPContract : JsonSerializerBase<object>
    {
        /// <summary>
        /// This dictionary stores the constructor for each type encountered. This avoids having to do reflection on type.GetConstructors().
        /// </summary>
        private IDictionary<Type, ConstructorInfo> _dictionaryConstructors = new Dictionary<Type, ConstructorInfo>();

        private static object _lockObject = new object();

        /// <summary>
        /// This is a template for the serialize method when the class will not allow subclasses. That is, if a subclass of ${ClassType} is passed into the method, it will only serialize the members of ${ClassType}.
        /// </summary>
        private const string MethodWriteByteKeyNoSubclass = @"/// <summary>
/// This method is used to write a byte-key message pack dictionary that will not allow subclasses. That is, if value is a subclass of ${ClassType}, only members of ${ClassType}
/// are serialized.
/// </summary>
public static void SerializeByteKey${SuffixNoSubclass}(BinaryWriter writer, ${ClassType} value, SerializationContext context, bool allowSubclasses)
{
    if (context.IsDecoupling)
    {
        Stream baseStream = writer.BaseStream;
        if (baseStream is MemoryStream ms)
        {
            long startPosition = ms.Position;
            JsonObject.StartWriteMessagePackMap(writer, 0, ${WriteMessagePackMapAsByte});
            int count = SerializeByteKeyPrivate(writer, value, context);
            long endPosition = ms.Position;
            ms.Seek(startPosition, SeekOrigin.Begin);
            JsonObject.StartWriteMessagePackMap(writer, count, ${WriteMessagePackMapAsByte});
            ms.Seek(endPosition, SeekOrigin.Begin);
        }
        else
        {
            BinaryWriter msWriter = SerializationLinker.ConcurrentMemoryStreamWriterPool.Borrow();
            ms = msWriter.BaseStream as MemoryStream;

            int count = SerializeByteKeyPrivate(msWriter, value, context);
            JsonObject.StartWriteMessagePackMap(writer, count, ${WriteMessagePackMapAsByte});
            ms.WriteTo(baseStream);
            SerializationLinker.ConcurrentMemoryStreamWriterPool.Return(ref msWriter);
        }
    }
    else
    {
        JsonObject.StartWriteMessagePackMap(writer, ${Count});
        SerializeByteKeyPrivate(writer, value, context);
        JsonObject.WriteMessagePack(writer, CPDataContractAttribute.ByteKeyDictionaryEnd);
    }
}";

        /// <summary>
        /// This is a template for the serialize method when the class is defined as an interface. In these cases, subclass information is always written.
        /// </summary>
        private const string MethodWriteByteKeyOnlySubclass = @"/// <summary>
/// This method is used to write a byte-key message pack dictionary. Since ${ClassType} is an interface, subclass information is always written.
/// </summary>
public static void SerializeByteKey${SuffixOnlySubclass}(BinaryWriter writer, ${ClassType} value, SerializationContext context, bool allowSubclasses)
{
    if (!DictionaryTypeToClassKey.TryGetValue(value.GetType(), out ushort classKey))
        throw new CPDataSerializerException(""Type "" + value.GetType().GetCSharpTypeName() + "" does not implement CPDataContract and cannot be serialized."");

    JsonObject.StartWriteMessagePackMap(writer, 1);
    JsonObject.WriteMessagePack(writer, classKey);
    SerializeSubclassByteKey(writer, value, context, classKey);
}";

        /// <summary>
        /// This is a template for the serialize method when the class allows subclasses. This method first calls one of the two previous methods depending on the type of the value.
        /// </summary>
        private const string MethodWriteByteKeySubclassOrBaseClass = @"/// <summary>
/// This method is used to write a byte-key message pack dictinary. Subclass information will be written depending on allowSubclasses.
/// </summary>
public static void SerializeByteKey(BinaryWriter writer, ${ClassType} value, SerializationContext context, bool allowSubclasses)
{
    if (!allowSubclasses)
        SerializeByteKey${SuffixNoSubclass}(writer, value, context, false);
    else if (value.GetType() == typeof(${ClassType}))
    {
        JsonObject.StartWriteMessagePackMap(writer, 1);
        JsonObject.WriteMessagePack(writer, BaseClassKey);
        SerializeByteKey${SuffixNoSubclass}(writer, value, context, false);
    }
    else
        SerializeByteKey${SuffixOnlySubclass}(writer, value, context, true);
}";

        /// <summary>
        /// This is a template for the method that deserializes into a new instance of the class.
        /// </summary>
        private const string MethodRead = @"/// <summary>
/// This method deserializes ${ClassType} into a new instance of ${ClassType} and returns that instance.
/// </summary>
public static ${ClassType} DeserializeByteKey(BinaryReader reader, SerializationContext context, bool allowSubclasses)
{
    ${ClassType} x = null;
    return DeserializeByteKey(reader, context, ref x, allowSubclasses);
}";

        /// <summary>
        /// This is a template for the derialize method when a value is passed in and the class will not allow subclasses. When value is non-null, its members are populated by the deserialization. If value
        /// is null, a new object is instantiated.
        /// </summary>
        private const string MethodReadWithReuseNoSubclass = @"/// <summary>
/// This method deserializes ${ClassType} into value. If value is null, a new instance will be created.
/// </summary>
public static ${ClassType} DeserializeByteKey${SuffixNoSubclass}(BinaryReader reader, SerializationContext context, ref ${ClassType} value, bool allowSubclasses)
{
    int? count = JsonObject.ReadMessagePackMapLength(reader);
    if (count.HasValue)
    {
        bool skipSettingDefaults = false;
        if (value == null)
        {
            skipSettingDefaults = true;
            ${InstantiateNew(value)};
        }
        DeserializeByteKeyPrivate(reader, value, skipSettingDefaults, count.Value, context);
    }
    else
    {
        value = null;
    }
    return value;
}";

        /// <summary>
        /// This is a template for the derialize method when a value is passed in and the class only allows subclasses. In this instances, count is expected to be 1, and the update value is passed into the subclass derialize method.
        /// </summary>
        private const string MethodReadWithReuseOnlySubclass = @"/// <summary>
/// This method deserializes ${ClassType} into value. If value is null, a new instance will be created.
/// </summary>
public static ${ClassType} DeserializeByteKey${SuffixOnlySubclass}(BinaryReader reader, SerializationContext context, ref ${ClassType} value, bool allowSubclasses)
{
    int? count = JsonObject.ReadMessagePackMapLength(reader);
    if (count == 1)
    {
        ushort classKey = (ushort)JsonObject.ReadMessagePackInt16(reader);
        value = DeserializeSubclassByteKey(reader, value, context, classKey);
    }
    else
    {
        value = null;
    }
    return value;
}";

        /// <summary>
        /// This is a template for the derialize method when a value is passed in and the class allows subclasses. In this instances, count is expected to be 1 or 2, and the update value is passed into the subclass derialize method when the class we are deserializing allows subclasses.
        /// </summary>
        private const string MethodReadWithReuseSubclassAndBaseClass = @"/// <summary>
/// This method deserializes ${ClassType} into value. If value is null, a new instance will be created.
/// </summary>
public static ${ClassType} DeserializeByteKey(BinaryReader reader, SerializationContext context, ref ${ClassType} value, bool allowSubclasses)
{
    if (allowSubclasses)
    {
        int? count = JsonObject.ReadMessagePackMapLength(reader);
        if (count == 1)
        {
            ushort classKey = (ushort)JsonObject.ReadMessagePackInt16(reader);
            if (classKey == BaseClassKey)
                DeserializeByteKey${SuffixNoSubclass}(reader, context, ref value, false);
            else
                value = DeserializeSubclassByteKey(reader, value, context, classKey);
        }
        else
        {
            value = null;
        }
    }
    else
    {
        DeserializeByteKey${SuffixNoSubclass}(reader, context, ref value, allowSubclasses);
    }
    return value;
}";
        #region JSON methods
        /// <summary>
        /// This is a template for the method that serializes a json object dictionary that will not allow subclasses. That is, if the class is an interface no subclass information is provided. If the class
        /// is not an interface, even if the object has a subclass value (and thus would be serialized in the base class method), no subclass information is provided. Only serializes the members of ${ClassType}.
        /// </summary>
        private const string MethodJsonObjectWriteNoSubclass = @"/// <summary>
/// This method is used to write a JSON string-key dictionary that will not allow subclasses. That is, if value is a subclass of ${ClassType}, only members of ${ClassType}
/// are serialized.
/// </summary>
public static JsonObject SerializeJsonDictionary${SuffixNoSubclass}(${ClassType} value, IDictionary<string, JsonObject> dictionary, SerializationContext context, bool allowSubclasses)
{
    if (dictionary == null)
        dictionary = new Dictionary<string, JsonObject>(${Count});
    SerializeJsonDictionaryPrivate(value, dictionary, context);
    return new JsonObject(dictionary);
}";

        /// <summary>
        /// This is a template for the method used to serialize a Json dictionary for a class that is defined as an interface. In these case, the information about subclass is always written.
        /// </summary>
        private const string MethodJsonObjectWriteOnlySubclass = @"/// <summary>
/// This method is used to write a JSON string-key dictionary. Since ${ClassType} is an interface, subclass information is always written.
/// </summary>
public static JsonObject SerializeJsonDictionary${SuffixOnlySubclass}(${ClassType} value, IDictionary<string, JsonObject> dictionary, SerializationContext context, bool allowSubclasses)
{
    if (!DictionaryTypeToClassKey.TryGetValue(value.GetType(), out ushort classKey))
        throw new CPDataSerializerException(""Type "" + value.GetType().GetCSharpTypeName() + "" does not implement CPDataContract and cannot be serialized."");
    if (dictionary == null)
        dictionary = new Dictionary<string, JsonObject>(1);
    else
        dictionary.Clear();
    dictionary[classKey.ToString()] = SerializeSubclassJson(value, classKey, context);
    return new JsonObject(dictionary);
}";

        /// <summary>
        /// This is a template for the method that serializes a json object dictionary that can optionally serialize subclass information.
        /// </summary>
        private const string MethodJsonObjectWriteSubclassorBaseClass = @"/// <summary>
/// This method is used to write a JSON string-key dictinary. Subclass information will be written depending on allowSubclasses.
/// </summary>
public static JsonObject SerializeJsonDictionary(${ClassType} value, IDictionary<string, JsonObject> dictionary, SerializationContext context, bool allowSubclasses)
{
    if (!allowSubclasses)
        return SerializeJsonDictionaryNoSubclass(value, dictionary, context, false);
    else if (value.GetType() == typeof(${ClassType}))
    {
        JsonObject inner = SerializeJsonDictionaryNoSubclass(value, null, context, false);
        if (dictionary == null)
            dictionary = new Dictionary<string, JsonObject>(1);
        else
            dictionary.Clear();
        dictionary[BaseClassKey.ToString()] = inner;
        return new JsonObject(dictionary);
    }
    else 
        return SerializeJsonDictionaryOnlySubclass(value, dictionary, context, true);
}";

        /// <summary>
        /// This is a template for the method that deserializes a json dictionary into a new instance of the class.
        /// </summary>
        private const string MethodJsonObjectRead = @"/// <summary>
/// This method deserializes ${ClassType} into a new instance of ${ClassType} and returns that instance.
/// </summary>
public static ${ClassType} DeserializeJson(IDictionary<string, JsonObject> dictionary, SerializationContext context, bool allowSubclass)
{
    ${ClassType} x = null;
    return DeserializeJson(dictionary, context, ref x, allowSubclass);
}";

        /// <summary>
        /// This is a template for the method that deserializes a json dictionary when a value is passed in (a null value is needed even if the value doesn't allow subclasses due to the interface
        /// used for deserialization. ). Since the class will not allow subclasses, properties belonging to the subclass are ignored during deserialization.
        /// </summary>
        private const string MethodJsonObjectReadWithReuseNoSubclass = @"/// <summary> 
/// This method deserializes ${ClassType} into a new instance of ${ClassType} and returns that instance.
/// </summary>
public static ${ClassType} DeserializeJson${SuffixNoSubclass}(IDictionary<string, JsonObject> dictionary, SerializationContext context, ref ${ClassType} value, bool allowSubclass)
{
    if (value == null)
        ${InstantiateNew(value)};
    DeserializeJsonDictionaryPrivate(dictionary, value, context);
    return value;
}";


        /// <summary>
        /// This is a template for the method that derializes a json dictionary when a value is passed in and the class is an interface. The dictionary is expected to be a single JsonObject. The key
        /// is the subclass key, and the JsonObject its properties.
        /// </summary>
        private const string MethodJsonObjectReadWithReuseOnlySubclass = @"/// <summary> 
/// This method deserializes ${ClassType} into a new instance of ${ClassType} and returns that instance.
/// </summary>
public static ${ClassType} DeserializeJson${SuffixOnlySubclass}(IDictionary<string, JsonObject> dictionary, SerializationContext context, ref ${ClassType} value, bool allowSubclass)
{
    if (dictionary.Count == 1)
    {
        KeyValuePair<string, JsonObject> keyValue = dictionary.First();
        JsonObject json = keyValue.Value;
        if (json.IsDictionary && ushort.TryParse(keyValue.Key, out ushort classKey))
            return DeserializeSubClassJsonObject(json.DictionaryObject, value, context, classKey); 
    }
    return null;
}";

        /// <summary>
        /// This is a template for the method that correctly deserializes when the class can allow subclasses and a value is sent into the function. When the dictionary is 1 and ushort.TryParse passes,
        /// we either call the subclass derialize method or deserialize to this type of class. We do NOT check the allowSubclasses flag because we are doing custom json dictionary deserialization
        /// in any case.
        /// </summary>
        private const string MethodJsonObjectReadWithReuseSubclassAndBaseClass = @"/// <summary> 
/// This method deserializes ${ClassType} into a new instance of ${ClassType} and returns that instance.
/// </summary>
public static ${ClassType} DeserializeJson(IDictionary<string, JsonObject> dictionary, SerializationContext context, ref ${ClassType} value, bool allowSubclass)
{
    if (allowSubclass)
    {
        if (dictionary.Count == 1)
        {
            KeyValuePair<string, JsonObject> keyValue = dictionary.First();
            JsonObject json = keyValue.Value;
            if (json.IsDictionary && ushort.TryParse(keyValue.Key, out ushort classKey))
            {
                if (classKey == BaseClassKey)
                    return DeserializeJson${SuffixNoSubclass}(json.DictionaryObject, context, ref value, false);
                else
                    return DeserializeSubClassJsonObject(json.DictionaryObject, value, context, classKey); 
            }
        }
        return null;
    }
    else
    {
        return DeserializeJson${SuffixNoSubclass}(dictionary, context, ref value, false);
    }
}";

        #endregion JSON methods
        #region Overridden Serialization Methods

        /// <summary>
        /// Deserialization method for a class known at serialization time.
        /// </summary>
        /// <param name="json">The json to deserialize.</param>
        /// <param name="depth">The depth of the current serialization. Used to track serialize depth.</param>
        /// <param name="manager">The serializer manager for this type.</param>
        /// <param name="value">
        /// If null, a new instance of the value type
        /// is to be created and returned. If non-null, the values of the properties are to be updated and
        /// the value is returned. This also indicates if the properties need to be defaulted in case they are
        /// missing from the byte array. If errors occur during deserialization, error information is stored in the
        /// context and null is returned.
        /// </param>
        /// <returns>
        /// The object represented by the serialized bytes. If errors occur during serialization,
        /// error information is stored in the context and null is returned.
        /// </returns>
        public object Deserialize(JsonObject json, int depth, SerializationManager manager, object value)
        {
            // A JSON null is read as an empty dictionary, not as null. The result is an instance
            // with every member at its default, or the given value with its members reset.
            if (json == null) return null; //Json can be null when we are checking for collection types such as List<Object>.
            else if (json.IsNull) return this.GetValueFromJsonObject(new JsonObject(new Dictionary<string, JsonObject>()), depth, manager, value);
            else return this.GetValueFromJsonObject(json, depth, manager, value);
        }

        /// <summary>
        /// Determines if the serializer can handle the described type.
        /// </summary>
        /// <param name="manager">The manager that describes the type to be serialized.</param>
        /// <returns>True if the serializer can handle the specified type, otherwise false.</returns>
        public override bool CanHandle(SerializationManager manager)
        {
            return SerializationManager.GetCPContractAttribute(manager.Type) != null;
        }

        /// <summary>
        /// Returns the definition that corresponds to this type.
        /// </summary>
        /// <param name="manager">The manager that describes the type to be serialized.</param>
        /// <returns>The type name.</returns>
        protected override string GetDefinitionType(SerializationManager manager)
        {
            return manager.Type.Name;
        }

        /// <summary>
        /// Creates a JsonObject from the value. This will iterate over all properties and serialize them into jsonObject.
        /// </summary>
        /// <param name="value">The value to serialize.</param>
        /// <param name="depth">The depth of the current serialization. Used to track serialize depth.</param>
        /// <param name="isByteKey">True if should create a byte key dictionary. If true, only saves the byteKeyObject.</param>
        /// <param name="manager">The serializer manager for this type.</param>
        /// <returns>The serialized JsonObject.</returns>
        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            Dictionary<byte, JsonObject> byteKeyObject = null;
            Dictionary<string, JsonObject> jsonObject = null;
            // Capacity is 2*count+1 to leave headroom and avoid rehashing while members are added.
            IList<SerializationManager> managers = manager.ListMemberManagers.Where(m => m.IsJsonUsed).ToList();
            int count = managers.Count;
            int newDepth = depth + 1;
            if (isByteKey) byteKeyObject = new Dictionary<byte, JsonObject>(2 * count + 1); else jsonObject = new Dictionary<string, JsonObject>(2 * count + 1);
            object val;
            JsonObject jsonValue;
            SerializationManager subManager;
            byte byteKey;
            for (int i = 0; i < count; i++)
            {
                subManager = managers[i];
                byteKey = subManager.Key;
                // The base-class entry serializes the whole value with the base manager, not a
                // single property.
                bool isDataContract = subManager.Key == CPDataContractAttribute.ByteKeyInnerDataContract;
                // A member with listed subclasses is wrapped as a one-entry map, class key to
                // payload, so the reader can choose the concrete type. A runtime type that is not
                // listed is dropped silently.
                bool isRegularDictionary = !isDataContract && ((subManager.ListSubclasses?.Count ?? 0) > 0);
                if (!isDataContract && !isRegularDictionary)
                {
                    val = subManager.GetValue(value);
                    jsonValue = subManager.Serializer.Serialize(val, newDepth, isByteKey, subManager); 
                }
                else if (isRegularDictionary)
                {
                    val = subManager.GetValue(value);
                    if (val == null)
                    {
                        // A null required member is written as an explicit JSON null, so it counts
                        // as present. A null optional member is omitted.
                        jsonValue = subManager.IsRequired ? new JsonObject((string)null) : null;
                    }
                    else
                    {
                        Type type = val.GetType();
                        SerializationManager subclassManager = subManager.ListSubclasses.Find(s => s.Type == type);
                        if (subclassManager != null)
                        {
                            if (isByteKey)
                                jsonValue = new JsonObject(new Dictionary<byte, JsonObject>() { { (byte)subclassManager.ClassKey, subclassManager.Serializer.Serialize(val, newDepth, isByteKey, subclassManager) } });
                            else
                                jsonValue = new JsonObject(new Dictionary<string, JsonObject>() { { subclassManager.ClassKey.ToString(), subclassManager.Serializer.Serialize(val, newDepth, isByteKey, subclassManager) } });
                        }
                        else
                        {
                            jsonValue = null;
                        }
                    }
                }
                else
                {
                    jsonValue = subManager.Serializer.Serialize(value, newDepth, isByteKey, subManager);
                }
                if (jsonValue != null)
                {
                    if (isByteKey)
                        byteKeyObject[byteKey] = jsonValue;
                    else
                        jsonObject[subManager.JsonKey] = jsonValue;
                }
            }
            return isByteKey ? new JsonObject(byteKeyObject) : new JsonObject(jsonObject);
        }

        /// <summary>
        /// Deserialize the given jsonObject based on the serialization manager. The serialization manager will be used to traverse all the properties on the value (either byte[] or object), and for each one
        /// check if its in the jsonObject. If so, deserailize it, otherwise use the default value for that serialization manager. If value is null, a new instance is created. Otherwise the value that is passed in is
        /// rehydrated based on the json object.
        /// </summary>
        /// <param name="json">The json to deserialize.</param>
        /// <param name="depth">The depth of the current serialization. Used to track serialize depth.</param>
        /// <param name="manager">The serializer manager for this type.</param>
        /// <returns>The deserialized value.</returns>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            return GetValueFromJsonObject(json, depth, manager, null);
        }

        #endregion Overridden Serialization Methods
        #region Abstract Methods From IContractSerializer

        /// <summary>
        /// Returns a string representing the C# code inside the function that deserializes the fields passed to the
        /// function CreateDeserializationCode.
        /// </summary>
        /// <param name="manager">The serializer manager for the type that needs to be deserialized.</param>
        /// <param name="binaryReaderVariable">A variable representing the binary reader.</param>
        /// <returns>The C# code that deserializes the parameter variable.</returns>
        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // A non-nullable member is wrapped so that a null result is turned into a context
            // error.
            if (manager.IsNullable) return "SerializationLinker<" + manager.Type.GetCSharpTypeName(true) + ">.DeserializeByteKeys(" + binaryReaderVariable + ", context)";
            else return "SerializationUtility.EnsureNotNull(SerializationLinker<" + manager.Type.GetCSharpTypeName(true) + ">.DeserializeByteKeys(" + binaryReaderVariable + ", context), context)";
        }

        /// <summary>
        /// This method creates a method for writing the BinaryStreamCPBase. It is created in a fashion that will prevent enum conflicts.
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        public override void CreateDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            string methodName = typeName + ".DeserializeByteKey";
            // Both serialization and deserialization push the same builder, keyed by the type's
            // full name. Whichever runs first writes the namespace and class header, and the other
            // continues inside it.
            if (codeBuilder.PushCodeBuilder(type.FullName))
                InitializeNewCodeBuilder(manager, codeBuilder);
            else
                codeBuilder.NewLine();
            // TryAddMethod guards against generating the same method twice, which recursive or
            // shared member types would otherwise cause. Every push must still be matched by a pop
            // on this early return.
            if (!codeBuilder.TryAddMethod(methodName))
            {
                codeBuilder.PopCodeBuilder(type.FullName); //We aren't generating this method. Pop the codeBuilder that should be nested at this level.
                return;
            }
            // Code for member types is generated first, so the nested readers this class calls
            // exist in the output.
            List<SerializationManager> managers = manager.ListMemberManagers.Where(m => m.IsByteKeyUsed).ToList();
            foreach (SerializationManager subManager in managers)
                subManager.Serializer.CreateDeserializationCode(subManager, codeBuilder);
            bool hasSubclasses = manager.HasDataContractSubclasses;
            bool isInterface = type.IsInterface;
            StringUtility.MacroDelegate macroDelegate = GetMacroDelegate(managers, type, typeName, isInterface, hasSubclasses);

            #region Byte Key Methods.

            if (manager.AllowByteKeySerialization)
            {
                #region DeserializationMethod

                codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodRead, macroDelegate));
                codeBuilder.NewLine();
                // An interface can only be read through a class key, so it gets no base-class
                // reader and no DeserializeByteKeyPrivate.
                if (!isInterface)
                {
                    codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodReadWithReuseNoSubclass, macroDelegate));
                    if (hasSubclasses)
                    {
                        codeBuilder.NewLine();
                        codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodReadWithReuseSubclassAndBaseClass, macroDelegate));
                    }
                }
                else
                {
                    codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodReadWithReuseOnlySubclass, macroDelegate));
                }
                codeBuilder.NewLine();
                if (hasSubclasses)
                {
                    CreateDeserializationSubclassCode(manager, codeBuilder, true);
                    codeBuilder.NewLine();
                }
                if (!isInterface)
                {
                    CreateDeserializationCodeBaseClass(manager, codeBuilder, true);
                    codeBuilder.NewLine();
                }
                #endregion DeserializationMethod
            }

            #endregion Byte Key Methods.
            #region Json Object Methods.

            {
                #region DeserializationMethod

                codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectRead, macroDelegate));
                codeBuilder.NewLine();
                if (!isInterface)
                {
                    codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectReadWithReuseNoSubclass, macroDelegate));
                    if (hasSubclasses)
                    {
                        codeBuilder.NewLine();
                        codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectReadWithReuseSubclassAndBaseClass, macroDelegate));
                    }
                }
                else
                {
                    codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectReadWithReuseOnlySubclass, macroDelegate));
                }
                codeBuilder.NewLine();
                if (hasSubclasses)
                {
                    CreateDeserializationSubclassCode(manager, codeBuilder, false);
                    codeBuilder.NewLine();
                }
                if (!isInterface)
                    CreateDeserializationCodeBaseClass(manager, codeBuilder, false);
                #endregion DeserializationMethod
            }

            #endregion Json Object Methods.

            codeBuilder.PopCodeBuilder(type.FullName);
        }

        /// <summary>
        /// This method creates a method to serialize derived sublclasses.
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        /// <param name="isByteKey">True if the method being written is for a byte key method version, false if for json.</param>
        private void CreateDeserializationSubclassCode(SerializationManager manager, CodeBuilder codeBuilder, bool isByteKey)
        {
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            if (isByteKey)
                codeBuilder.WriteLine("private static " + typeName + " DeserializeSubclassByteKey(BinaryReader reader, " + typeName + " reuseValue, SerializationContext context, ushort classKey)");
            else
                codeBuilder.WriteLine("private static " + typeName + " DeserializeSubClassJsonObject(IDictionary<string, JsonObject> dictionary, " + typeName + " reuseValue, SerializationContext context, ushort classKey)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine(typeName + " ret = default(" + typeName + ");");
            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("switch(classKey)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("default:");
            codeBuilder.IncrementIndent();
            codeBuilder.WriteLine("string errorMessage = $\"The class key provided is not currently implemented. ClassKey={classKey}.\";");
            codeBuilder.WriteLine("context.IncrementDepth(classKey, \"Unknown\");");
            codeBuilder.WriteLine("DeserializationError error = new DeserializationError(new SerializationContext.SerializationTrace(classKey, \"" + typeName + "\"), DeserializationError.DeserializationErrorType.InvalidClassKey, errorMessage);");
            codeBuilder.WriteLine("context.AddError(error);");
            codeBuilder.WriteLine("break;");
            codeBuilder.DecrementIndent();
            foreach (SerializationManager subManager in manager.ListSubclasses)
            {
                Type subType = subManager.Type;
                string subTypeName = subType.GetCSharpTypeName(true);
                codeBuilder.NewLine();
                codeBuilder.WriteLine("case " + subManager.ClassKey + ":");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine("context.IncrementDepth(classKey, \"" + subTypeName + "\");");
                // The reuse value is passed on only when it already has the matching runtime type.
                // Otherwise x is null and the sub-type reader builds a new instance.
                codeBuilder.WriteLine(subTypeName + " x = reuseValue as " + subTypeName + ";");
                if (isByteKey)
                    codeBuilder.WriteLine("ret = SerializationLinker<" + subTypeName + ">.DeserializeByteKeys(reader, ref x, context, false);");
                else
                    codeBuilder.WriteLine("ret = SerializationLinker<" + subTypeName + ">.DeserializeJson(dictionary, ref x, context);");
                codeBuilder.WriteLine("break;");
                codeBuilder.EndBlock();
            }
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("return ret;");
            codeBuilder.EndBlock();
        }

        /// <summary>
        /// This method creates a method that calls the appropriate deserialize method depending on whether the object allows subclasses, and whether it is an interface.
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        /// <param name="isByteKey">True if the method being written is for a byte key method version, false if for json.</param>
        private void CreateDeserializationCodeBaseClass(SerializationManager manager, CodeBuilder codeBuilder, bool isByteKey)
        {
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            string onCompleted = null;
            string onDeserializing = null;
            // Only public instance methods declared on this type are searched. A callback
            // inherited from a base type runs through the base type's own generated code instead.
            // If several methods carry the same attribute, the last one found is used.
            foreach (MethodInfo info in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance))
            {
                if (info.ReturnType != typeof(void))
                    continue;
                ParameterInfo[] parameters = info.GetParameters();
                if (parameters.Length != 1)
                    continue;
                if (parameters[0].ParameterType != typeof(StreamingContext))
                    continue;
                if (info.GetCustomAttribute(typeof(OnDeserializedAttribute)) != null)
                    onCompleted = info.Name;
                if (info.GetCustomAttribute(typeof(OnDeserializingAttribute)) != null)
                    onDeserializing = info.Name;
            }
            if (isByteKey)
            {
                WriteByteKeyDeserialization(manager, codeBuilder, onDeserializing, onCompleted);
            }
            else
            {
                WriteJsonKeyDeserialization(manager, codeBuilder, onDeserializing, onCompleted);
            }
        }

        /// <summary>
        /// Returns a string representing the C# code to get the serialization bytes corresponding to a
        /// particular object.
        /// </summary>
        /// <param name="manager">The serializer manager for the type that needs to be serialized.</param>
        /// <param name="referenceVariable">The variable referencing the value that needs to be serialized.</param>
        /// <param name="binaryWriterVariable">A variable representing the binary writer.</param>
        /// <returns>The C# code responsible for getting the serialization bytes.</returns>
        public override string GetSerializationCode(SerializationManager manager, string referenceVariable, string binaryWriterVariable)
        {
            return "SerializationLinker<" + manager.Type.GetCSharpTypeName(true) + ">.SerializeByteKeys(" + binaryWriterVariable + ", " + referenceVariable + ", context)";
        }

        /// <summary>
        /// This method creates a method for serializing the BinaryStreamCPBase. It is created in a fashion that doesn't lead to conflicting enums (i.e. 255)
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        public override void CreateSerializationCode(SerializationManager manager, CodeBuilder codeBuilder)
        {
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            if (codeBuilder.PushCodeBuilder(type.FullName))
                InitializeNewCodeBuilder(manager, codeBuilder);
            else
                codeBuilder.NewLine();
            if (!codeBuilder.TryAddMethod(typeName + ".SerializeByteKey"))
            {
                codeBuilder.PopCodeBuilder(type.FullName); //We aren't generating this method. Pop the codeBuilder that should be nested at this level.
                return;
            }
            string onSerializedMhd = null;
            string onSerializingMhd = null;
            foreach (MethodInfo info in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance))
            {
                if (info.ReturnType != typeof(void))
                    continue;
                ParameterInfo[] parameters = info.GetParameters();
                if (parameters.Length != 1)
                    continue;
                if (parameters[0].ParameterType != typeof(StreamingContext))
                    continue;
                if (info.GetCustomAttribute(typeof(OnSerializedAttribute)) != null)
                    onSerializedMhd = info.Name;
                if (info.GetCustomAttribute(typeof(OnSerializingAttribute)) != null)
                    onSerializingMhd = info.Name;
            }
            var uintToByteKeyDictionary = GetByteKeyDictionary(type);
            List<SerializationManager> managers = manager.ListMemberManagers.Where(m => m.IsByteKeyUsed).ToList();
            foreach (SerializationManager subManager in managers)
                subManager.Serializer.CreateSerializationCode(subManager, codeBuilder);
            bool hasSubclasses = manager.HasDataContractSubclasses;
            bool isInterface = type.IsInterface;
            StringUtility.MacroDelegate macroDelegate = GetMacroDelegate(managers, type, typeName, isInterface, hasSubclasses);
            int counter = 0;

            #region Byte Key Methods.

            if (manager.AllowByteKeySerialization)
            {
                #region SerializationMethod

                {
                    if (!isInterface)
                    {
                        codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodWriteByteKeyNoSubclass, macroDelegate));
                        if (hasSubclasses)
                        {
                            codeBuilder.NewLine();
                            codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodWriteByteKeyOnlySubclass, macroDelegate));
                            codeBuilder.NewLine();
                            codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodWriteByteKeySubclassOrBaseClass, macroDelegate));
                        }
                    }
                    else
                    {
                        codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodWriteByteKeyOnlySubclass, macroDelegate));
                    }
                    if (manager.HasDataContractSubclasses)
                    {
                        codeBuilder.NewLine();
                        CreateSerializationSubclassCode(manager, codeBuilder, true);
                    }
                    codeBuilder.NewLine();
                    codeBuilder.WriteLine("private static int SerializeByteKeyPrivate(BinaryWriter writer, " + typeName + " value, SerializationContext context)");
                    codeBuilder.StartBlock();

                    if (onSerializingMhd != null)
                        codeBuilder.WriteLine("value." + onSerializingMhd + "(SerializationLinker.DefaultStreamingContext);");
                    codeBuilder.WriteLine("int count = 0;");
                    foreach (SerializationManager subManager in managers)
                    {
                        // The base-class entry has no property to read. Instead it serializes the
                        // same value through the base type's writer, and it is never skipped as a
                        // default.
                        bool isDataContract = subManager.Key == CPDataContractAttribute.ByteKeyInnerDataContract;
                        string tempVar = "temp" + ++counter;
                        if (!isDataContract)
                        {
                            codeBuilder.WriteLine("var " + tempVar + " = value." + subManager.Name + ";");
                            // Optional members equal to their default are not written at all. The
                            // reader restores them from the same default, so the writer and reader
                            // defaults must agree.
                            if (!subManager.IsRequired)
                                codeBuilder.WriteLine(CheckIfDefault(subManager, tempVar));
                        }
                        codeBuilder.StartBlock();
                        // A member whose key has a matching ByteKey constant is emitted by that
                        // constant's name, so the generated code follows the constant. Otherwise
                        // the raw numeric key is written.
                        if (!uintToByteKeyDictionary.TryGetValue(subManager.Key, out string byteKeyToName))
                            byteKeyToName = subManager.Key.ToString();
                        codeBuilder.WriteLine("context.IncrementDepth(" + byteKeyToName + ", \"" + (isDataContract ? subManager.Type.GetCSharpTypeName(true) : subManager.Name) + "\");");
                        codeBuilder.WriteLine("JsonObject.WriteMessagePack(writer, " + byteKeyToName + ");");
                        if (!isDataContract)
                            codeBuilder.WriteLine(subManager.Serializer.GetSerializationCode(subManager, tempVar, "writer") + ";");
                        else
                            codeBuilder.WriteLine("SerializationLinker<" + subManager.Type.GetCSharpTypeName(true) + ">.SerializeByteKeys(writer, value, context);");
                        codeBuilder.WriteLine("context.DecrementDepth();");
                        codeBuilder.WriteLine("count++;");
                        codeBuilder.EndBlock();
                    }
                    if (onSerializedMhd != null)
                        codeBuilder.WriteLine("value." + onSerializedMhd + "(SerializationLinker.DefaultStreamingContext);");
                    codeBuilder.WriteLine("return count;");
                    codeBuilder.EndBlock();
                    codeBuilder.NewLine();
                }
                #endregion SerializationMethod
            }

            #endregion Byte Key Methods.
            #region Json Object Methods.

            {
                #region SerializationMethod

                {
                    if (!isInterface)
                    {
                        codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectWriteNoSubclass, macroDelegate));
                        if (hasSubclasses)
                        {
                            codeBuilder.NewLine();
                            codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectWriteOnlySubclass, macroDelegate));
                            codeBuilder.NewLine();
                            codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectWriteSubclassorBaseClass, macroDelegate));
                        }
                    }
                    else
                    {
                        codeBuilder.WriteLines(StringUtility.ComposeMacroData(MethodJsonObjectWriteOnlySubclass, macroDelegate));
                    }
                    if (manager.HasDataContractSubclasses)
                    {
                        codeBuilder.NewLine();
                        CreateSerializationSubclassCode(manager, codeBuilder, false);
                    }
                    // JSON uses its own member filter. Members marked only for byte-key use are
                    // left out of the dictionary, and the reverse also holds.
                    managers = manager.ListMemberManagers.Where(m => m.IsJsonUsed).ToList();
                    codeBuilder.NewLine();
                    codeBuilder.WriteLine("public static void SerializeJsonDictionaryPrivate(" + typeName + " value, IDictionary<string, JsonObject> dictionary, SerializationContext context)");
                    codeBuilder.StartBlock();
                    if (onSerializingMhd != null)
                        codeBuilder.WriteLine("value." + onSerializingMhd + "(SerializationLinker.DefaultStreamingContext);");
                    counter = 0;
                    foreach (SerializationManager subManager in managers)
                    {
                        // "SUPER" is the JSON key for the embedded base-class entry, the
                        // counterpart of ByteKeyInnerDataContract in the byte-key form. It must
                        // match the check in WriteJsonKeyDeserialization and
                        // GetValueFromJsonObject.
                        bool isDataContract = subManager.JsonKey == "SUPER";
                        string tempVar = "temp" + ++counter;
                        if (!isDataContract)
                        {
                            codeBuilder.WriteLine("var " + tempVar + " = value." + subManager.Name + ";");
                            if (!subManager.IsRequired)
                                codeBuilder.WriteLine(CheckIfDefault(subManager, tempVar));
                        }
                        codeBuilder.StartBlock();
                        if (!isDataContract)
                            subManager.Serializer.WriteJsonSerializationCode(subManager, codeBuilder, tempVar, "dictionary[\"" + subManager.JsonKey + "\"]");
                        else
                        {
                            codeBuilder.WriteLine("dictionary[\"" + subManager.JsonKey + "\"] = SerializationLinker<" + subManager.Type.GetCSharpTypeName(true) + ">.SerializeJson(value, null, context);");
                        }
                        codeBuilder.EndBlock();
                    }
                    if (onSerializedMhd != null)
                        codeBuilder.WriteLine("value." + onSerializedMhd + "(SerializationLinker.DefaultStreamingContext);");
                    codeBuilder.EndBlock();
                    #endregion SerializationMethod
                    // This pop balances the push at the start of the method, so it must stay the
                    // last step after both the byte-key and JSON sections.
                    codeBuilder.PopCodeBuilder(type.FullName);
                }
            }

            #endregion Json Object Methods.
        }

        #endregion Abstract Methods From IContractSerializer
        #region Private and Helper Methods

        /// <summary>
        /// Creates the code to deserialize ByteKey members from a particular Data Contract class.
        /// </summary>
        /// <param name="manager">The serializer manager for the type that represents the class we need to write code for.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        /// <param name="onDeserializing">The name of the method that is run on deserializtion (can be null).</param>
        /// <param name="onDeserialized">The name of the method that is called on serialization (can be null).</param>
        private void WriteByteKeyDeserialization(SerializationManager manager, CodeBuilder codeBuilder, string onDeserializing, string onDeserialized)
        {
            List<SerializationManager> managers = manager.ListMemberManagers.Where(m => m.IsByteKeyUsed).ToList();
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            var uintToByteKeyDictionary = GetByteKeyDictionary(type);
            codeBuilder.WriteLine("private static void DeserializeByteKeyPrivate(BinaryReader reader, " + typeName + " value, bool skipSettingDefaults, int count, SerializationContext context)");
            codeBuilder.StartBlock();
            //Set the non-default values for the properties we already know about.
            foreach (SerializationManager subManager in managers)
            {
                // A member whose default differs from its type's default is assigned before
                // anything else, even on a freshly constructed instance. This way the declared
                // default wins over whatever the constructor set.
                if (!IsDefaultForType(subManager.Default, subManager.Type))
                    codeBuilder.WriteLine("value." + subManager.Name + " = " + GetDefaultValue(subManager, true) + ";");
            }

            foreach (SerializationManager subManager in managers)
            {
                if (IsDeferredInitialization(subManager))
                    codeBuilder.WriteLine($"bool initialized{subManager.Key} = skipSettingDefaults && (value.{subManager.Name} != null);");
            }
            // skipSettingDefaults is true only for an instance that was just constructed. Reused
            // instances must have type-default members reset, or values left from the previous
            // object would survive when absent from the stream.
            codeBuilder.WriteLine("if (!skipSettingDefaults)");
            codeBuilder.StartBlock();
            foreach (SerializationManager subManager in managers)
            {
                // The base-class entry is skipped here because its members are defaulted by the
                // base type's own DeserializeByteKeyPrivate when that entry is read.
                if (IsDefaultForType(subManager.Default, subManager.Type) && subManager.Key != CPDataContractAttribute.ByteKeyInnerDataContract && !IsDeferredInitialization(subManager))
                    codeBuilder.WriteLine("value." + subManager.Name + " = " + GetDefaultValue(subManager, true) + ";");
            }
            codeBuilder.EndBlock();
            bool hasRequired = false;

            foreach (SerializationManager subManager in managers)
            {
                if (subManager.IsRequired)
                {
                    hasRequired = true;
                    codeBuilder.WriteLine("bool required" + subManager.Key + " = false;");
                }
            }

            // The OnDeserializing callback runs after the defaults are applied, so the callback
            // can override them before stream values arrive.
            if (onDeserializing != null)
                codeBuilder.WriteLine("value." + onDeserializing + "(SerializationLinker.DefaultStreamingContext);");
            codeBuilder.NewLine();
            codeBuilder.WriteLine("for (int i = 0; i < count; i++)");
            codeBuilder.StartBlock();
            // Keys are read as single bytes, so every member key and the end marker must fit in a
            // byte.
            codeBuilder.WriteLine("byte key = JsonObject.ReadMessagePackByte(reader);");
            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("switch(key)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("default:");
            codeBuilder.IncrementIndent();
            codeBuilder.WriteIfThen("if (context.IsCollectingDeserializationErrors)", "context.AddError(DeserializationError.DeserializationErrorType.UnknownByteKey, \"Unknown byte key \" + key.ToString(\"x2\") + \" while deserializing \\\"" + type.GetCSharpTypeName(true) + "\\\".\");");
            // An unknown key's value is skipped rather than aborting the read, so data written by
            // a type with extra members can still be read.
            codeBuilder.WriteLine("JsonObject.ReadMessagePackSkip(reader);");
            codeBuilder.WriteLine("break;");
            codeBuilder.DecrementIndent();
            codeBuilder.NewLine();
            codeBuilder.WriteLine("case CPDataContractAttribute.ByteKeyDictionaryEnd:");
            codeBuilder.IncrementIndent();
            // The writer declares Count entries up front, but default-valued members are skipped,
            // so fewer real entries may follow. The end marker closes the loop early instead of
            // reading past the map into the next value.
            codeBuilder.WriteLine("i = count;");
            codeBuilder.WriteLine("break;");
            codeBuilder.DecrementIndent();
            codeBuilder.NewLine();

            foreach (SerializationManager subManager in managers)
            {
                if (!uintToByteKeyDictionary.TryGetValue(subManager.Key, out string byteKeyToName))
                    byteKeyToName = subManager.Key.ToString();
                codeBuilder.WriteLine("case " + byteKeyToName + ":");
                codeBuilder.IncrementIndent();
                if (subManager.IsRequired)
                    codeBuilder.WriteLine("required" + subManager.Key + " = true;");
                bool isDataContract = subManager.Key == CPDataContractAttribute.ByteKeyInnerDataContract;
                codeBuilder.WriteLine("context.IncrementDepth(" + byteKeyToName + ", \"" + (isDataContract ? subManager.Type.GetCSharpTypeName(true) : subManager.Name) + "\");");
                if (!isDataContract)
                {
                    codeBuilder.WriteLine("value." + subManager.Name + " = " + subManager.Serializer.GetDeserializationCode(subManager, "reader") + ";");
                    if (IsDeferredInitialization(subManager))
                        codeBuilder.WriteLine($"initialized{subManager.Key} = true;");
                }
                else
                {
                    // The same instance is passed to the base type's reader by reference, so the
                    // base members are filled into this object rather than into a new one.
                    codeBuilder.WriteLine(subManager.Type.GetCSharpTypeName(true) + " baseClassValue = value;");
                    codeBuilder.WriteLine("SerializationLinker<" + subManager.Type.GetCSharpTypeName(true) + ">.DeserializeByteKeys(reader, ref baseClassValue, context);");
                }
                codeBuilder.WriteLine("context.DecrementDepth();");
                codeBuilder.WriteLine("break;");
                codeBuilder.DecrementIndent();
                codeBuilder.NewLine();
            }
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            // The try/catch is inside the loop, so a failing member records its error and reading
            // continues with the next key. The remaining required-field checks and the
            // OnDeserialized callback still run after such a failure.
            codeBuilder.WriteLine("catch(Exception ex)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.AddError(ex);");
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            foreach (SerializationManager subManager in managers)
            {
                if (IsDeferredInitialization(subManager))
                    codeBuilder.WriteIfThen($"if (!initialized{subManager.Key})", $"value.{subManager.Name} = {GetDefaultValue(subManager, true)};");
            }
            // The required flags are checked only after the loop, so a required key may appear
            // anywhere in the map.
            if (hasRequired)
            {
                foreach (SerializationManager subManager in managers)
                    if (subManager.IsRequired)
                    {
                        codeBuilder.WriteLine("if (!required" + subManager.Key + ")");
                        codeBuilder.StartBlock();
                        codeBuilder.WriteLine("context.AddError(" + subManager.Key + ", \"" + subManager.Name + "\", DeserializationError.DeserializationErrorType.RequiredFieldMissing);");
                        codeBuilder.EndBlock();
                    }
            }
            if (onDeserialized != null)
                codeBuilder.WriteLine("value." + onDeserialized + "(SerializationLinker.DefaultStreamingContext);");
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        /// <summary>
        /// Creates the code to deserialize JSON members from a particular Data Contract class.
        /// </summary>
        /// <param name="manager">The serializer manager for the type that represents the class we need to write code for.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        /// <param name="onDeserializing">The name of the method that is run on deserializtion (can be null).</param>
        /// <param name="onDeserialized">The name of the method that is called on serialization (can be null).</param>
        private void WriteJsonKeyDeserialization(SerializationManager manager, CodeBuilder codeBuilder, string onDeserializing, string onDeserialized)
        {
            List<SerializationManager> managers = manager.ListMemberManagers.Where(m => m.IsJsonUsed).ToList();
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            codeBuilder.WriteLine("public static void DeserializeJsonDictionaryPrivate(IDictionary<string, JsonObject> dictionary, " + typeName + " value, SerializationContext context)");
            codeBuilder.StartBlock();
            if (onDeserializing != null)
                codeBuilder.WriteLine("value." + onDeserializing + "(SerializationLinker.DefaultStreamingContext);");
            codeBuilder.WriteLine("JsonObject jsonProperty;");
            foreach (SerializationManager subManager in managers)
            {
                bool isDataContract = subManager.JsonKey == "SUPER";
                codeBuilder.WriteLine("if (dictionary.TryGetValue(\"" + subManager.JsonKey + "\", out jsonProperty))");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine("context.IncrementDepth(\"" + subManager.JsonKey + "\", \"" + (isDataContract ? subManager.Type.GetCSharpTypeName(true) : subManager.Name) + "\");");
                codeBuilder.WriteLine("try");
                codeBuilder.StartBlock();
                if (!isDataContract)
                {
                    subManager.Serializer.WriteJsonDeserializationCode(subManager, codeBuilder, "jsonProperty", "value." + subManager.Name);
                }
                else
                {
                    codeBuilder.WriteLine("if (jsonProperty.IsDictionary)");
                    codeBuilder.StartBlock();
                    ///We can send value through here because we update the default values before checking in superclasses
                    ///to deserialize.
                    codeBuilder.WriteLine(subManager.Type.GetCSharpTypeName(true) + " baseClassValue = value;");
                    codeBuilder.WriteLine("SerializationLinker<" + subManager.Type.GetCSharpTypeName(true) + ">.DeserializeJson(jsonProperty.DictionaryObject, ref baseClassValue, context);");
                    codeBuilder.EndBlock();
                    codeBuilder.WriteLine("else");
                    codeBuilder.StartBlock();
                    codeBuilder.WriteLine("context.AddError(DeserializationError.DeserializationErrorType.WrongType);");
                    codeBuilder.EndBlock();
                }
                codeBuilder.EndBlock();
                codeBuilder.WriteLine("catch (Exception ex)");
                codeBuilder.StartBlock();
                codeBuilder.WriteLine("context.AddError(ex);");
                codeBuilder.EndBlock();
                codeBuilder.WriteLine("context.DecrementDepth();");
                codeBuilder.EndBlock();
                codeBuilder.WriteLine("else");
                codeBuilder.StartBlock();
                if (subManager.IsRequired)
                    codeBuilder.WriteLine("context.AddError(\"" + subManager.JsonKey + "\", \"" + subManager.Name + "\", DeserializationError.DeserializationErrorType.RequiredFieldMissing);");
                // The base-class entry gets no default here. Assigning value to itself as a base
                // would be meaningless, so its members keep whatever they had.
                if (!isDataContract)
                    codeBuilder.WriteLine("value." + subManager.Name + " = " + GetDefaultValue(subManager, true) + ";");
                codeBuilder.EndBlock();
            }
            if (onDeserialized != null)
                codeBuilder.WriteLine("value." + onDeserialized + "(SerializationLinker.DefaultStreamingContext);");
            codeBuilder.EndBlock();
            codeBuilder.NewLine();
        }

        /// <summary>
        /// This method creates a method to serialize derived sublclasses.
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="codeBuilder">The <see cref="CodeBuilder"/>.</param>
        /// <param name="isByteKey">True if the method being written is for a byte key method version, false if for json.</param>
        private void CreateSerializationSubclassCode(SerializationManager manager, CodeBuilder codeBuilder, bool isByteKey)
        {
            Type type = manager.Type;
            string typeName = type.GetCSharpTypeName(true);
            codeBuilder.WriteLine(isByteKey ? 
                                  "private static void SerializeSubclassByteKey(BinaryWriter writer, " + typeName + " value, SerializationContext context, ushort classKey)" :
                                  "private static JsonObject SerializeSubclassJson(" + typeName + " value, ushort classKey, SerializationContext context)");
            codeBuilder.StartBlock();
            if (!isByteKey)
                codeBuilder.WriteLine("JsonObject ret = null;");

            codeBuilder.WriteLine("try");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("switch(classKey)");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("default:");
            // On the write side an unknown class key is a hard error that throws. On the read side
            // the default branch only records an error and returns null.
            codeBuilder.WriteLine("throw new SerializationException(new DeserializationError(new SerializationContext.SerializationTrace(classKey, \"" + typeName + "\"), DeserializationError.DeserializationErrorType.InvalidClassKey, $\"The class key provided is not currently implemented. ClassKey={classKey}.\"));");
            foreach (SerializationManager subManager in manager.ListSubclasses)
            {
                Type subType = subManager.Type;
                string subTypeName = subType.GetCSharpTypeName(true);
                codeBuilder.NewLine();
                codeBuilder.WriteLine("case " + subManager.ClassKey + ":");             
                codeBuilder.WriteLine("    context.IncrementDepth(classKey, \"" + subTypeName + "\");");
                if (isByteKey)
                    codeBuilder.WriteLine("    SerializationLinker<" + subTypeName + ">.SerializeByteKeys(writer, (" + subTypeName + ")value, context);");
                else
                    codeBuilder.WriteLine("    ret = SerializationLinker<" + subTypeName + ">.SerializeJson((" + subTypeName + ")value, null, context);");
                codeBuilder.WriteLine("    break;");
            }
            codeBuilder.EndBlock();
            codeBuilder.EndBlock();
            codeBuilder.WriteLine("finally");
            codeBuilder.StartBlock();
            codeBuilder.WriteLine("context.DecrementDepth();");
            codeBuilder.EndBlock();
            if (!isByteKey)
                codeBuilder.WriteLine("return ret;");
            codeBuilder.EndBlock();
        }

        /// <summary>
        /// Returns a string representing the C# code to get the JSON code corresponding to a particular object.
        /// </summary>
        /// <param name="manager">The serializer manager for the type that needs to be serialized.</param>
        /// <param name="codeBuilder">The code builder that should receive the code.</param>
        /// <param name="variable">The variable referencing the object to be serialized into a JSON object.</param>
        /// <param name="variableToSet">The variable that needs to be set.</param>
        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet)
        {
            codeBuilder.WriteLine(variableToSet + " = SerializationLinker<" + manager.Type.GetCSharpTypeName(true) + ">.SerializeJson(" + variable + ", null, context);");
        }

        /// <summary>
        /// Writes the deserialization code of a JSON object corresponding to a JSON string.
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="codeBuilder">The code builder that should receive the code.</param>
        /// <param name="jsonVariable">The variable representing a <see cref="JsonObject"/>.</param>
        /// <param name="variableToSet">The variable that should receive the deserialized value.</param>
        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            // ValidateJsonDictionary gets the member's nullability, so a JSON null may be accepted
            // for nullable members and reported for the others.
            string validateDictionary = "SerializationUtility.ValidateJsonDictionary(" + jsonVariable + ", context, " + manager.IsNullable.ToString().ToLower() + ")";
            string deserialize = "SerializationLinker<" + manager.Type.GetCSharpTypeName(true) + ">.DeserializeJson(" + validateDictionary + ", context)";
            codeBuilder.WriteLine(variableToSet + " = " + deserialize + ";");
        }

        /// <summary>
        /// Static function to initialize the codebuilder and start all serialization methods for a class.
        /// </summary>
        /// <param name="manager">The serializer manager for the type <see cref="ISerializationManager.Type"/>.</param>
        /// <param name="builder">The code builder that is currently sitting at a namespace.</param>
        private static void InitializeNewCodeBuilder(SerializationManager manager, CodeBuilder builder)
        {
            Type type = manager.Type;
            builder.AddImport(type);
            builder.WriteLine("namespace Serializer." + type.Namespace);
            builder.StartBlock();
            builder.WriteLine("public static class Serializer_" + type.GetCSharpTypeName(true).Replace('.', '_'));
            builder.StartBlock();
            builder.WriteLine("#region Non-Public Static Members");
            // DictionaryTypeToClassKey exists only for types with subclasses, and the generated
            // OnlySubclass writers depend on it. A runtime type missing from the list throws
            // instead of being written.
            if (manager.HasDataContractSubclasses)
            {
                // Add the type-to-class-key dictionary if there are subclasses.
                builder.WriteLine("private static readonly Dictionary<Type, ushort> DictionaryTypeToClassKey = new Dictionary<Type, ushort>()");
                builder.StartBlock();
                foreach (SerializationManager subManager in manager.ListSubclasses)
                    builder.WriteLine("{ typeof(" + subManager.Type.GetCSharpTypeName(true) + "), " + subManager.ClassKey + "},");
                builder.DecrementIndent();
                builder.WriteLine("};");
                builder.NewLine();

                if (!(type.IsInterface))   
                {
                    // Sub-type readers compare an incoming class key against this constant to
                    // decide whether the payload is this base type itself. Interfaces have no
                    // instances of their own, so they get no base key.
                    builder.WriteLine("private const ushort BaseClassKey = " + manager.ClassKey + ";");
                    builder.NewLine();
                }
            }
            if (manager.AllowByteKeySerialization)
            {
                // Only keys of used members that have a named constant get a local const
                // declaration. These declarations let the generated case labels and writes refer
                // to names like ByteKeyX. They are sorted by name so the output order is stable.
                var ByteKeyToNameDictionary = GetByteKeyDictionary(type);
                IEnumerable<string> byteKeyDeclarations = manager.ListMemberManagers.Where(m => m.IsByteKeyUsed)
                    .Select(subManager =>
                    {
                        ByteKeyToNameDictionary.TryGetValue(subManager.Key, out string name);
                        return (Key: subManager.Key, Name: name);
                    })
                    .Where(tuple => tuple.Name != null).OrderBy(tuple => tuple.Name)
                    .Select(tuple => $"private const byte {tuple.Name} = {tuple.Key};");
                foreach (string ByteKeyDeclaration in byteKeyDeclarations)
                {
                    builder.WriteLine(ByteKeyDeclaration);
                }
            }
            builder.WriteLine("#endregion");
            builder.NewLine();
            builder.WriteLine("#region Static Methods");
        }

        /// <summary>
        /// Returns a string that indicates if the passed in variable should be serialized. Either null, or not equal to the default for numeric values.
        /// </summary>
        /// <param name="manager">The serializer manager for the subManager we are examining.</param>
        /// <param name="variable">The variable we will be encoding.</param>
        /// <returns>A string that indicates if the passed in variable should be serialized.</returns>
        private static string CheckIfDefault(SerializationManager manager, string variable)
        {
            // A null Default means the value is omitted only when it is null. Enums are compared
            // to zero through long, so any enum whose zero value is the default gets omitted.
            // Other defaults are compared with Equals against the literal that GetDefaultValue
            // produces.
            if (manager.Default == null)
                return "if (" + variable + " != null)";
            else if (manager.Type.IsEnum)
                return "if (!(" + Convert.ToInt64(manager.Default).ToString(System.Globalization.CultureInfo.InvariantCulture) + "L).Equals((long)" + variable + "))";
            else
                return "if (!" + GetDefaultValue(manager, false) + ".Equals(" + variable + "))";
        }

        /// <summary>
        /// This function returns a dictionary of our Fields on the class to their byteKey compile time constant values.
        /// </summary>
        /// <param name="type">The type to get the fields from.</param>
        /// <returns>A dictionary of our Fields on the class to their byteKey compile time constant values.</returns>
        private static Dictionary<byte, string> GetByteKeyDictionary(Type type)
        {
            var ret = new Dictionary<byte, string>();
            var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            foreach (FieldInfo fieldInfo in fields)
            {
                string name = fieldInfo.Name;
                // Only const fields starting with "ByteKey" count. FlattenHierarchy includes
                // inherited constants. Values that do not convert to a byte are ignored. If two
                // constants share a value, the last one enumerated wins.
                if (name.StartsWith("ByteKey") && fieldInfo.IsLiteral && !fieldInfo.IsInitOnly)
                {
                    byte key;
                    try { key = Convert.ToByte(fieldInfo.GetValue(null)); }
                    catch { continue; }
                    ret[key] = name;
                }
            }
            return ret;
        }

        /// <summary>
        /// This method returns true if type has a parameterless constructor.
        /// </summary>
        /// <param name="type">The type to check for a parameterless constructor.</param>
        /// <returns>True if type has a parameterless constructor.</returns>
        private static bool HasParameterlessConstructor(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                return false;
            // Only public parameterless constructors count. A type without one can be deserialized
            // only into an instance that already exists.
            return type.GetConstructors().Any(c => c.IsPublic && c.GetParameters().Length == 0);
        }

        /// <summary>
        /// This returns true if this subManager meets the criterion for deferred derialization, which is that it's a reference type that is not abstract and doesn't have null as a default.
        /// </summary>
        /// <param name="subManager">The subManager to check if it meets the criterion for deferred initialization.</param>
        /// <returns>True if this subManager meets the criterion for deferred derialization.</returns>
        private static bool IsDeferredInitialization(SerializationManager subManager)
        {
            Type subType = subManager.Type;
            // Deferral applies only to non-null reference types that the generated code can
            // instantiate as a default. The base-class entry and nullable members are excluded. A
            // type with data-contract subclasses qualifies only if the type itself is one of its
            // listed subclasses.
            return !subManager.IsNullable && !subType.IsValueType && !subType.IsInterface && !subType.IsAbstract && subManager.Key != CPDataContractAttribute.ByteKeyInnerDataContract &&
                (!subManager.HasDataContractSubclasses || subManager.ListSubclasses.Any(s => s.Type == subType));
        }

        /// <summary>
        /// Gets a value from the jsonObject. If ret is null, a new instance of the type is created. Runs assuming we have tested that jsonObject and manager aren't null.
        /// </summary>
        /// <param name="json">The <see cref="JsonObject"/> to use to serialize the value.</param>
        /// <param name="depth">The depth of the current serialization. Used to track serialize depth.</param>
        /// <param name="manager">The serializer manager for this type.</param>
        /// <param name="ret">The instance to update. If null, a new instance is created and returned.</param>
        private object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager, object ret)
        {
            var jsonByteDictionaryObject = json.ByteDictionaryObject;
            IDictionary<string, JsonObject> jsonDictionaryObject = null;

            if (jsonByteDictionaryObject == null)
            {
                jsonDictionaryObject = json.DictionaryObject;
                if (jsonDictionaryObject == null)
                    return null;
            }

            List<SerializationManager> managers = manager.ListMemberManagers.Where(m => m.IsJsonUsed).ToList();
            int managerLen = managers.Count;
            int newDepth = depth + 1;
            JsonObject jsonValue;
            object val;
            byte jsonByte;
            Type type = manager.Type;

            if (ret == null)
            {
                ConstructorInfo constructor;
                // The lock is needed because the constructor cache is an ordinary Dictionary
                // shared across calls, and _lockObject is static. The cache stops growing at
                // short.MaxValue types. After that, lookups still work but new types are found by
                // reflection every time.
                lock (_lockObject)
                {
                    //The constructor is a really slow part of the serialization process, so keep track of once run.
                    if (!this._dictionaryConstructors.TryGetValue(type, out constructor))
                    {
                        constructor = type.GetConstructor(Type.EmptyTypes);
                        // Null constructors are cached too, so a type that cannot be built is not
                        // searched for again.
                        if(this._dictionaryConstructors.Count < short.MaxValue)
                            this._dictionaryConstructors[type] = constructor;
                    }
                }
                // This throws when the type has no public parameterless constructor, because
                // GetConstructor returns null and constructor.Invoke is then called on null.
                ret = constructor.Invoke(null);
            }

            for (int i = 0; i < managerLen; i++)
            {
                SerializationManager subManager = managers[i];
                bool existsInJsonObject;
                bool isDataContract;

                if (jsonByteDictionaryObject != null) ///byteKey if
                {
                    jsonByte = subManager.Key;
                    existsInJsonObject = jsonByteDictionaryObject.TryGetValue(jsonByte, out jsonValue);
                    isDataContract = jsonByte == CPDataContractAttribute.ByteKeyInnerDataContract;
                }
                else ///end byteKey if.
                {
                    string jsonKey = subManager.JsonKey;
                    existsInJsonObject = jsonDictionaryObject.TryGetValue(jsonKey, out jsonValue);
                    isDataContract = jsonKey == "SUPER";
                }

                if (existsInJsonObject)
                {
                    if (isDataContract)
                    {
                        // The base-class entry fills the same instance, ret, so its result is not
                        // assigned back through SetValue.
                        val = (subManager.Serializer as JsonSerializerCPContract)?.GetValueFromJsonObject(jsonValue, newDepth, subManager, ret);
                    }
                    else if (subManager.ListSubclasses?.Count > 0)
                    {
                        val = null;
                        // A subclass wrapper is recognized either as a string key that parses as a
                        // ushort or as a single byte key. Any other shape leaves val null.
                        ushort classKey = 0;
                        JsonObject subClassJson = null;
                        IDictionary<string, JsonObject> dictionaryObject = jsonValue.DictionaryObject;
                        if (dictionaryObject?.Count == 1)
                        {
                            KeyValuePair<string, JsonObject> keyValue = dictionaryObject.First();
                            if (ushort.TryParse(keyValue.Key, out classKey))
                                subClassJson = keyValue.Value;
                        }
                        else
                        {
                            IDictionary<byte, JsonObject> byteDictionaryObject = jsonValue.ByteDictionaryObject;
                            if (byteDictionaryObject?.Count == 1)
                            {
                                KeyValuePair<byte, JsonObject> keyValue = byteDictionaryObject.First();
                                classKey = keyValue.Key;
                                subClassJson = keyValue.Value;
                            }
                        }
                        if (subClassJson != null)
                        {
                            SerializationManager definedSubManager = subManager.ListSubclasses.Find(s => s.ClassKey == classKey);
                            if (definedSubManager != null)
                                val = definedSubManager.Serializer.Deserialize(subClassJson, newDepth, definedSubManager);
                        }
                    }
                    else
                    {
                        val = subManager.Serializer.Deserialize(jsonValue, newDepth, subManager);
                    }
                }
                else
                {
                    // Absent members are set to the manager's Default. Unlike the generated code,
                    // there is no required-field error here.
                    val = subManager.Default;
                }
                if (!isDataContract)
                    subManager.SetValue(ret, val);
            }

            return ret;
        }

        /// <summary>
        /// Populates a <see cref="StringUtility.MacroDelegate"/>.
        /// </summary>
        /// <param name="listMemberManagers">The list of serialization managers for this type.</param>
        /// <param name="type">The type being serialized.</param>
        /// <param name="typeName">The C# name of the type being serialized.</param>
        /// <param name="isInterface">True if the type is an interface, else false.</param>
        /// <param name="hasSubclasses">True if the type has subclasses, else false.</param>
        /// <returns>The macro delegate that fills in the code templates.</returns>
        private StringUtility.MacroDelegate GetMacroDelegate(List<SerializationManager> listMemberManagers, Type type, string typeName, bool isInterface, bool hasSubclasses)
        {
            return ((string keyword, string[] parameters, out string result) =>
            {
                switch (keyword)
                {
                    case "ClassType":
                        result = typeName;
                        return true;
                    case "Count":
                        // This is one more than the member count because the non-decoupled
                        // byte-key writer appends a ByteKeyDictionaryEnd entry after the members.
                        // For example, three members give a header count of 4. The generated
                        // reader stops at that end marker by setting i to count, so a map holding
                        // fewer fields than its header says still ends cleanly.
                        result = (listMemberManagers.Count + 1).ToString();
                        return true;
                    case "InstantiateNew":
                        bool hasConstructor = HasParameterlessConstructor(type);
                        if (hasConstructor)
                            result = parameters[0] + " = new " + typeName + "()";
                        else
                            result = "throw new CPDataSerializerException(\"Unable to deserialize type " + typeName + " because it can't be instantiated. Either set value to a non-null reference or create a parameterless constructor.\")";
                        return true;
                    case "SuffixOnlySubclass":
                        // A non-interface type gets the "OnlySubclass" suffix, so its
                        // subclass-only entry point does not clash with the dispatching
                        // SerializeByteKey/DeserializeByteKey. An interface has no base-class
                        // variant, so its subclass-only method takes the plain name.
                        result = (!isInterface) ? "OnlySubclass" : string.Empty;
                        return true;
                    case "SuffixNoSubclass":
                        // Without subclasses the no-subclass method is the only entry point, so it
                        // takes the plain name that callers use.
                        result = hasSubclasses ? "NoSubclass" : string.Empty;
                        return true;
                    case "WriteMessagePackMapAsByte":
                        // A map header can be written in its one-byte short form only while the
                        // entry count fits in four bits, so fifteen members is the limit. When
                        // decoupling, the header is written once as a placeholder and again with
                        // the real count at the same position, so both writes must use the same
                        // form and the same size. Otherwise the second write would overrun the
                        // first field written by SerializeByteKeyPrivate.
                        result = (listMemberManagers.Count <= 15).ToString().ToLower();
                        return true;
                    default:
                        result = string.Empty;
                        return false;
                }
            });
        }

        #endregion Private and Helper Methods
    }
}
