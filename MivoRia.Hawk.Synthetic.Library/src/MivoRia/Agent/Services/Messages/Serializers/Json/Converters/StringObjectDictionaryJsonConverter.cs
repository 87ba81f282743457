/*
 * Serializes a read-only string-to-object dictionary so that each non-null value keeps its runtime
 * type: the entry is written as an object holding a '#type' name and the '#value' payload. Reading
 * resolves the '#type' string through SafeGetType. That method tries Type.GetType directly, then
 * normalizes the name with GetFullTypeName and retries against the runtime, a small mapping table
 * and a fixed list of domain assemblies. A resolved type must pass IsSupportedValueType and must
 * not have an ISerializable contract before its value is materialized. Non-object entries go
 * through JTokenReadJsonFunctorTable, which covers only arrays, nulls and strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    /// <summary>
    /// Json.NET converter that serializes a value of type 
    /// <see cref="IReadOnlyDictionary{TKey,TValue}"/> where TKey is string
    /// and TValue is object
    /// </summary>
    internal class StringObjectDictionaryJsonConverter : JsonConverter<IReadOnlyDictionary<string, object>>
    {
        /// <summary>
        /// Open generic definitions whose namespace-qualified names are used below to recognize
        /// dictionary, list and key-value pair type names.
        /// </summary>
        private static readonly Type GenericDictionaryType = typeof(Dictionary<,>);
        private static readonly Type GenericListType = typeof(List<>);
        private static readonly Type GenericKeyValuePairType = typeof(KeyValuePair<,>);

        /// <summary>
        /// Property names of the wrapper object that each non-null entry is written as, e.g.
        /// {"#type":"System.Int32","#value":5}.
        /// </summary>
        private const string TypeJsonKey = "#type";
        private const string ValueJsonKey = "#value";

        /// <summary>
        /// Full names of the assemblies whose types count as supported in addition to the core
        /// library, and against which unqualified names are retried.
        /// </summary>
        private static readonly string[] DomainAssemblyNames = new string[]
        {
            typeof(MivoRia.Agent.Domain.ValueTypes.General.Bytes).Assembly.FullName,
            typeof(Monitor.Domain.DataTypes.EncodedDataBuffer).Assembly.FullName,
            typeof(Monitor.Sdk.DataTypes.HttpProtocolVersion).Assembly.FullName
        };

        /// <summary>
        /// Yields e.g. System.Collections.Generic.Dictionary`2, the namespace plus the
        /// arity-suffixed Name, which prefixes the FullName of every closed form of the type.
        /// </summary>
        private static readonly string SimpleGenericDictionaryTypeName = $"{GenericDictionaryType.Namespace}.{GenericDictionaryType.Name}";
        private static readonly string SimpleGenericListTypeName =  $"{GenericListType.Namespace}.{GenericListType.Name}";
        private static readonly string SimpleGenericKeyValuePairTypeName = $"{GenericKeyValuePairType.Namespace}.{GenericKeyValuePairType.Name}";

        /// <summary>
        /// Types outside the core assembly that are accepted by name; keys are each type's
        /// FullName, so a name whose assembly part has been stripped finds its Type here.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Type> TypeMappingTable = new Dictionary<string, Type>
        {
            { typeof(HttpMethod).FullName, typeof(HttpMethod) },
            { typeof(HttpStatusCode).FullName, typeof(HttpStatusCode) },
            { typeof(IPAddress).FullName, typeof(IPAddress) },
            { typeof(Uri).FullName, typeof(Uri) }
        };

        /// <summary>
        /// The assembly that defines System.Object; any non-array, non-generic type from it passes
        /// IsSupportedValueType and is written by FullName only.
        /// </summary>
        private static readonly Assembly CoreDotNetAssembly = typeof(object).Assembly;

        /// <summary>
        /// Normalizes a type name by trying the dictionary form first, then the list form, and
        /// finally just stripping the assembly part; the first non-null result wins.
        /// </summary>
        private static string GetFullTypeName(string typeName)
        {
            // Try dictionary first
            string fullTypeName = TryGetSimplifiedFullDictionaryTypeName(typeName);
            if(fullTypeName == null)
            {
                // Then list
                fullTypeName = TryGetSimplifiedFullListTypeName(typeName);
            }
            // Try simple type next
            if (fullTypeName == null)
            {
                fullTypeName = GetSimpleTypeFullTypeName(typeName);
            }
            return fullTypeName;
        }

        private static string GetSimpleTypeFullTypeName(string typeName)
        {
            // A comma at index 0 is not treated as a separator, and a name with no comma is
            // returned unchanged; e.g. "System.Int32, SomeAssembly" becomes "System.Int32".
            int asmFullOrPartialIndex = typeName.IndexOf(',');
            string fullTypeName = asmFullOrPartialIndex > 0 ? typeName.Substring(0, asmFullOrPartialIndex) : typeName;
            return fullTypeName;
        }

        private static string TryGetSimplifiedFullDictionaryTypeName(string typeName)
        {
            string fullTypeName = null;
            // Splitting on brackets with empty entries removed leaves the key type at index 1 and
            // the value type at index 3, which holds only for non-generic arguments. E.g.
            // Dictionary`2[[System.String, A],[System.Int32, A]] splits into the prefix,
            // "System.String, A", "," and "System.Int32, A", and yields
            // Dictionary`2[System.String,System.Int32].
            if (typeName.StartsWith(SimpleGenericDictionaryTypeName, StringComparison.Ordinal))
            {
                // "System.Collections.Dictionary[[System.String,],[MivoRia.Agent.Someassembly,...]]"
                var genericTypeNames = typeName.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                var keyTypeFullName = GetSimpleTypeFullTypeName(genericTypeNames[1]);
                var valueTypeFullName = GetSimpleTypeFullTypeName(genericTypeNames[3]);
                
                fullTypeName = $"{SimpleGenericDictionaryTypeName}[{keyTypeFullName},{valueTypeFullName}]";
            }
            return fullTypeName;
        }

        private static string TryGetSimplifiedFullListTypeName(string typeName)
        {
            string fullTypeName = null;
            if (typeName.StartsWith(SimpleGenericListTypeName, StringComparison.Ordinal))
            {
                // "System.Collections.List[[System.KeyValuePair`2[System.String,System.Object]]]"
                int typeStartIndex = typeName.IndexOf('[');
                // The item type is everything after the first '[', with the outer brackets
                // trimmed; e.g. List`1[[System.String, A]] gives "System.String, A".
                string listItemTypeName = typeName.Substring(typeStartIndex + 1).Trim(new char[] { '[',']' });
                // A remaining '[' means the item type is itself generic. Only KeyValuePair items
                // are handled; other generic items leave the result null, so GetFullTypeName falls
                // back to stripping at the first comma of the whole name.
                if (listItemTypeName.IndexOf('[') >= 0)
                {
                    // Is list of KeyValuePair
                    if (listItemTypeName.StartsWith(SimpleGenericKeyValuePairTypeName))
                    {
                        // The trim has already removed the trailing brackets, so this split again
                        // places the key type at index 1 and the value type at index 3.
                        var genericTypeNames = listItemTypeName.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                        var keyTypeFullName = GetSimpleTypeFullTypeName(genericTypeNames[1]);
                        var valueTypeFullName = GetSimpleTypeFullTypeName(genericTypeNames[3]);

                        if(TypeMappingTable.ContainsKey(keyTypeFullName))
                        {
                            keyTypeFullName = TypeMappingTable[keyTypeFullName].FullName;
                        }

                        if (TypeMappingTable.ContainsKey(valueTypeFullName))
                        {
                            valueTypeFullName = TypeMappingTable[valueTypeFullName].FullName;
                        }

                        // Produces e.g. List`1[KeyValuePair`2[System.String,System.Object]], with
                        // the assembly parts removed from both arguments.
                        fullTypeName = $"{SimpleGenericListTypeName}[{SimpleGenericKeyValuePairTypeName}[{keyTypeFullName},{valueTypeFullName}]]";
                    }
                }
                else
                {
                    // A non-generic item such as "System.Int32, A" is stripped, giving e.g.
                    // System.Collections.Generic.List`1[System.Int32].
                    listItemTypeName = GetSimpleTypeFullTypeName(listItemTypeName);
                    fullTypeName = $"{SimpleGenericListTypeName}[{listItemTypeName}]";
                }
            }
            return fullTypeName;
        }

        /// <summary>
        /// Appends each domain assembly's full name in turn and returns the first type that
        /// Type.GetType finds, or null when none of them match.
        /// </summary>
        private static Type TryGetTypeFromDomainAssemblies(string typeName)
        {
            Type type = null;
            foreach (var asmName in DomainAssemblyNames)
            {
                // Try to get the type from the domain assembly, if one of
                // the assemblies in the pattern below matches, retrieve the
                // Type object for it
                var typeNameQualified = typeName + ", " + asmName;
                // This overload returns null when the type is not found, so the loop moves on to
                // the next assembly.
                type = Type.GetType(typeNameQualified);
                if (type != null)
                {
                    break;
                }
            }
            return type;
        }

        /// <summary>
        /// Decides recursively whether a type may be materialized. Arrays are judged by their
        /// element type, and constructed generics by their definition and every type argument.
        /// Anything else must come from the core assembly, the mapping table or a domain assembly.
        /// E.g. Dictionary&lt;string, Bytes&gt; is checked as Dictionary`2, then String, then
        /// Bytes.
        /// </summary>
        private static bool IsSupportedValueType(Type type)
        {
            if (type.IsArray)
            {
                return IsSupportedValueType(type.GetElementType());
            }
            if (type.IsConstructedGenericType)
            {
                return IsSupportedValueType(type.GetGenericTypeDefinition()) &&
                    type.GetGenericArguments().All(IsSupportedValueType);
            }
            return type.Assembly == CoreDotNetAssembly
                || TypeMappingTable.Values.Contains(type)
                || DomainAssemblyNames.Contains(type.Assembly.FullName);
        }

        private static Type TryGetTypeFromMappingTable(string typeName)
        {
            Type type = null;

            TypeMappingTable.TryGetValue(typeName, out type);

            return type;
        }

        /// <summary>
        /// Deserializes every array element as object with the given serializer, so its settings
        /// and converters apply.
        /// </summary>
        protected static object ReadArray(JToken token, JsonSerializer serializer)
        {
            JArray jArray = (JArray)token;
            return jArray.ToObject<object[]>(serializer);
        }

        /// <summary>
        /// Used for object values that carry no '#type' key; they are materialized as a plain
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        protected static object ReadObject(JToken token, JsonSerializer serializer)
        {
            // Token is an object, read it as a dictionary
            JObject jObject = (JObject)token;
            return jObject.ToObject<Dictionary<string, object>>(serializer);
        }

        public override IReadOnlyDictionary<string, object> ReadJson(JsonReader reader, Type objectType, IReadOnlyDictionary<string, object> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var dictionary = new Dictionary<string, object>();
            // Reading a whole token first lets a JSON null map to a null dictionary; any other
            // non-object token fails the cast in the loop.
            var jObject = JToken.ReadFrom(reader);
            if(jObject.Type == JTokenType.Null)
            {
                return null;
            }

            foreach (KeyValuePair<string, JToken> entry in (JObject)jObject)
            {
                object dictValue = null;
                // Objects written by WriteJson carry '#type'; objects without it are read as plain
                // dictionaries.
                if (entry.Value.Type == JTokenType.Object)
                {
                    JObject valueObject = (JObject)entry.Value;
                    if (valueObject.TryGetValue(TypeJsonKey, out JToken dictTypeToken))
                    {
                        string dictValueTypeToConvertTo = dictTypeToken.ToString();
                        // SafeGetType accepts the assembly-qualified names that WriteJson emits,
                        // as well as bare names and names it has to normalize.
                        Type type = SafeGetType(dictValueTypeToConvertTo);
                        if (type == null)
                        {
                            throw new JsonSerializationException("Unable to resolve type \"" +
                                dictValueTypeToConvertTo + "\" for dictionary key \"" +
                                entry.Key + "\"");
                        }
                        // Both checks run before any value is created from the '#type' string.
                        // Only types from the core assembly, the mapping table or the domain
                        // assemblies are instantiated, and only if they do not resolve to an
                        // ISerializable contract.
                        if (!IsSupportedValueType(type) ||
                            serializer.ContractResolver.ResolveContract(type) is JsonISerializableContract)
                        {
                            throw new JsonSerializationException("Type \"" +
                                dictValueTypeToConvertTo + "\" is not supported for dictionary key \"" +
                                entry.Key + "\"");
                        }
                        // A missing '#value' key makes the indexer return null, and this call then
                        // throws.
                        dictValue = valueObject[ValueJsonKey].ToObject(type, serializer);
                    }
                    else
                    {
                        // Generic deserialization otherwise
                        dictValue = ReadObject(entry.Value, serializer);
                    }
                }
                else
                {
                    // Numbers, booleans and other primitive tokens are not in the table, so an
                    // untagged one fails the read; WriteJson only ever emits tagged objects or
                    // bare nulls.
                    if (JTokenReadJsonFunctorTable.TryGetValue(entry.Value.Type, out Func<JToken, JsonSerializer, object> converterFunc))
                    {
                        dictValue = converterFunc(entry.Value, serializer);
                    }
                    else
                    {
                        throw new JsonSerializationException("Unable to find method to resolve type \"" +
                            entry.Value.Type.ToString() + "\" for dictionary key \"" +
                            entry.Key + "\"");
                    }
                }

                dictionary.Add(entry.Key, dictValue);
            }
            return dictionary;
        }

        public override void WriteJson(JsonWriter writer, IReadOnlyDictionary<string, object> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            foreach (KeyValuePair<string, object> kvp in value)
            {
                writer.WritePropertyName(kvp.Key);

                // A null value is written bare, and ReadJson maps it back through the Null entry
                // of the table.
                if (kvp.Value == null)
                {
                    writer.WriteNull();
                }
                else 
                {
                    // A core-assembly type gets only its FullName, e.g. System.String; any other
                    // type gets its assembly-qualified name so that Type.GetType can load it on
                    // read. A List<Bytes> is core-defined, so its FullName is used, but that name
                    // still embeds the bracketed assembly-qualified name of Bytes, which is the
                    // form GetFullTypeName later unpacks.
                    var valueObjectType = kvp.Value.GetType();
                    // Use FullName for types that commonly do not require
                    // assembly qualified names when deserializing -- e.g. not
                    // custom/3rd party serializable types
                    // If it is a simple type, use the full name.
                    // If it a custom, assembly-specific type...
                    var typeName = valueObjectType.Assembly == CoreDotNetAssembly 
                        ? valueObjectType.FullName : valueObjectType.AssemblyQualifiedName; // Use assembly-qualified name instead
                    // The value goes through the same serializer, so any converters registered on
                    // it also shape the '#value' payload.
                    JToken valueObject = JToken.FromObject(kvp.Value, serializer);
                    JObject jsonDictEntry = new JObject
                    {
                        { TypeJsonKey, typeName },
                        { ValueJsonKey, valueObject } };
                    jsonDictEntry.WriteTo(writer);
                }
            }
            writer.WriteEndObject();
        }
        
        /// <summary>
        /// This is a static initializer, so it runs before any instance exists even though it is
        /// declared after the methods. It reads untagged tokens: arrays become object[], null stays
        /// null, and strings stay strings.
        /// </summary>
        private static readonly Dictionary<JTokenType, Func<JToken, JsonSerializer, object>> JTokenReadJsonFunctorTable = new Dictionary<JTokenType, Func<JToken, JsonSerializer, object>>() {
            { JTokenType.Array, (token, serializer) => ReadArray(token, serializer) },
            { JTokenType.Null, (token, serializer) => null },
            { JTokenType.String, (token, serializer) => token.ToString() }
        };
         
        /// <summary>
        /// Retries resolution on the normalized name. The runtime lookup comes first, then the
        /// mapping table, which covers names like System.Net.IPAddress that an unqualified lookup
        /// only finds in the calling assembly or the core library. Each domain assembly is tried
        /// last.
        /// </summary>
        private void InternalGetType(string typeName, ref Type type)
        {
            var fullTypeName = GetFullTypeName(typeName);
            // The input it seems is not assembly-qualified, as GetType() may fail
            // To resolve this, iterate over all filename  qualified version of the assembly
            type = Type.GetType(fullTypeName);
            if (type == null)
            {
                type = TryGetTypeFromMappingTable(fullTypeName);
            }

            if (type == null)
            {
                type = TryGetTypeFromDomainAssemblies(fullTypeName);
            }
        }

        /// <summary>
        /// Tries the name exactly as given first; any exception from that lookup is swallowed and
        /// treated as not found before falling back to InternalGetType.
        /// </summary>
        private Type SafeGetType(string typeName)
        {
            Type type = null;
            try
            {
                type = Type.GetType(typeName);
            }
            catch(Exception)
            {
                // If type retrieval fails, attempt to resolve it using old
                // efforts with full type names
            }

            if (type == null)
            {
                InternalGetType(typeName, ref type);
            }

            return type;
        }
    }
}
