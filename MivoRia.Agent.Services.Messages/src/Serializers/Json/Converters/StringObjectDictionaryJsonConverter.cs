/*
 * Round-trips a string-to-object dictionary whose values have arbitrary runtime types. WriteJson
 * wraps each non-null value as {"#type": typeName, "#value": json}. ReadJson resolves that type
 * name again, checks it against an allow list, and deserializes #value into the resolved type. The
 * allow list covers the core library assembly, a few listed framework types and the listed domain
 * assemblies. Nested objects without #type become Dictionary<string, object>, arrays become
 * object[], strings stay strings and JSON null becomes null. Other bare token types, such as
 * numbers or booleans, are rejected.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal class StringObjectDictionaryJsonConverter : JsonConverter<IReadOnlyDictionary<string, object>>
    {
        /// <summary>
        /// Reserved names for the tagged wrapper. A value that is a JSON object containing a #type
        /// key is always read as tagged.
        /// </summary>
        private const string TypeJsonKey = "#type";
        private const string ValueJsonKey = "#value";
        /// <summary>
        /// Decides both the short type names used when writing and the assembly allowed wholesale
        /// when reading.
        /// </summary>
        private static readonly Assembly CoreDotNetAssembly = typeof(object).Assembly;

        /// <summary>
        /// Types allowed individually, outside the assemblies that are allowed wholesale.
        /// </summary>
        private static readonly Type[] FrameworkValueTypes = new Type[]
        {
            typeof(HttpMethod), typeof(HttpStatusCode), typeof(IPAddress), typeof(Uri)
        };

        /// <summary>
        /// Every type defined in these assemblies is allowed when reading.
        /// </summary>
        private static readonly Assembly[] DomainAssemblies = new Assembly[]
        {
            typeof(StringObjectDictionaryJsonConverter).Assembly,
            typeof(MivoRia.Agent.Domain.ValueTypes.General.Bytes).Assembly,
            typeof(MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags).Assembly,
            typeof(MivoRia.Agent.Monitor.Domain.DataTypes.EncodedDataBuffer).Assembly,
            typeof(MivoRia.Agent.Monitor.Sdk.DataTypes.HttpProtocolVersion).Assembly
        };

        /// <summary>
        /// Maps the untagged token types that ReadJson accepts to their readers. A type missing
        /// here, such as Integer or Boolean, is rejected.
        /// </summary>
        private static readonly Dictionary<JTokenType, Func<JToken, JsonSerializer, object?>> JTokenReadJsonFunctorTable = new Dictionary<JTokenType, Func<JToken, JsonSerializer, object?>>
        {
            { JTokenType.Array, (token, serializer) => ReadArray(token, serializer) },
            { JTokenType.Null, (_, __) => null },
            { JTokenType.String, (token, serializer) => token.ToString() },
        };

        /// <summary>
        /// Elements are deserialized as object by the serializer, not through this converter's
        /// #type handling.
        /// </summary>
        protected static object? ReadArray(JToken token, JsonSerializer serializer)
        {
            JArray arr = (JArray)token;
            return arr.ToObject<object[]>(serializer);
        }

        /// <summary>
        /// Used for nested objects that have no #type key. The result is a mutable
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        protected static object? ReadObject(JToken token, JsonSerializer serializer)
        {
            JObject obj = (JObject)token;
            return obj.ToObject<Dictionary<string, object>>(serializer);
        }

        public override IReadOnlyDictionary<string, object>? ReadJson(JsonReader reader, System.Type objectType, IReadOnlyDictionary<string, object>? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            JToken token = JToken.ReadFrom(reader);
            // A JSON null gives a null dictionary, not an empty one. Any other non-object token
            // makes the cast below throw InvalidCastException.
            if (token.Type == JTokenType.Null) return null;

            foreach (KeyValuePair<string, JToken?> kv in (JObject)token)
            {
                object? value = null;
                if (kv.Value!.Type == JTokenType.Object)
                {
                    JObject obj = (JObject)kv.Value;
                    if (obj.TryGetValue(TypeJsonKey, out JToken? resolveTypeToken))
                    {
                        string typeName = resolveTypeToken.ToString();
                        Type? resolveType = SafeGetType(typeName);
                        // An unresolvable name and a disallowed type fail with the same error, so
                        // no instance is created for either.
                        if (resolveType == null || !IsAllowedType(resolveType))
                            throw new JsonSerializationException($"Unable to resolve type \"{typeName}\" for dictionary key \"{kv.Key}\"");
                        // The wrapper must also carry #value. ToObject goes through the
                        // serializer, so its registered converters apply to the value.
                        value = obj[ValueJsonKey]!.ToObject(resolveType, serializer);
                    }
                    else
                    {
                        value = ReadObject(kv.Value, serializer);
                    }
                }
                else
                {
                    if (JTokenReadJsonFunctorTable.TryGetValue(kv.Value.Type, out Func<JToken, JsonSerializer, object?>? readFunction))
                        value = readFunction(kv.Value, serializer);
                    else
                        throw new JsonSerializationException($"Unable to find method to resolve type \"{kv.Value.Type.ToString()}\" for dictionary key \"{kv.Key}\"");
                }

                // value can be null here; the ! only silences the nullable warning, and the entry
                // is stored as null.
                dictionary.Add(kv.Key, value!);
            }

            return dictionary;
        }

        /// <summary>
        /// Expects a non-null dictionary. Unlike ReadJson, this path has no case that writes JSON
        /// null for the whole dictionary.
        /// </summary>
        public override void WriteJson(JsonWriter writer, IReadOnlyDictionary<string, object>? value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, object> kv in value!)
            {
                writer.WritePropertyName(kv.Key);

                // Null values are written bare, and ReadJson maps them back to null through the
                // table.
                if (kv.Value is null)
                {
                    writer.WriteNull();
                    continue;
                }

                Type valueType = kv.Value.GetType();
                // Core assembly types use FullName, for example System.Int32, which Type.GetType
                // resolves without an assembly name. Other types need the assembly-qualified name
                // to be found.
                string? resolveTypeName = valueType.Assembly == CoreDotNetAssembly ? valueType.FullName : valueType.AssemblyQualifiedName;
                // Serializing with the same serializer applies its converters and settings to the
                // wrapped value.
                JToken valueJToken = JToken.FromObject(kv.Value, serializer);
                JObject o = new JObject
                {
                    { TypeJsonKey, resolveTypeName },
                    { ValueJsonKey, valueJToken }
                };
                o.WriteTo(writer);
            }

            writer.WriteEndObject();
        }

        private static bool IsAllowedType(Type type)
        {
            // Arrays and other element-bearing types are judged by their element type, so Foo[][]
            // is allowed exactly when Foo is.
            if (type.HasElementType)
                return IsAllowedType(type.GetElementType()!);
            // A type passes if it is in the core assembly, is listed in FrameworkValueTypes, or is
            // in one of DomainAssemblies. For example, List<int> passes because both List<> and
            // int are in the core assembly.
            if (type.Assembly != CoreDotNetAssembly && Array.IndexOf(FrameworkValueTypes, type) < 0 && Array.IndexOf(DomainAssemblies, type.Assembly) < 0)
                return false;
            // Generic arguments are checked recursively, so Dictionary<string, X> fails whenever X
            // fails.
            foreach (Type argument in type.GetGenericArguments())
            {
                if (!IsAllowedType(argument))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Type.GetType can throw for a malformed name or a load failure. Every exception is
        /// swallowed, so the caller sees null and reports the name the same way as a missing type.
        /// </summary>
        private Type? SafeGetType(string typeName)
        {
            System.Type? namedType = null;
            try
            {
                namedType = System.Type.GetType(typeName);
            }
            catch (Exception)
            {
            }

            return namedType;
        }
    }
}
