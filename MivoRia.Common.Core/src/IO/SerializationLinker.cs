/*
 * Gives each type T fast access to its generated byte-key and JSON serializer methods. The static
 * constructor runs once per T. It finds the generated class in the code-gen assembly, looks up six
 * public static methods by name and parameter count, and compiles a delegate for each with
 * expression trees. Any method that is not found is replaced by a stub that throws
 * CPDataSerializerException, so the failure shows only when that path is used. The public methods
 * fill in a fresh default SerializationContext when none is given, then call the cached delegates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
    public static class SerializationLinker<T>
    {
        /// <summary>
        /// Custom delegate types are needed because Func and Action cannot declare ref parameters.
        /// The ref parameter passes the caller's instance through to the generated method, which
        /// can assign to it.
        /// </summary>
        private delegate T DeserializeWithReuseDelegate(BinaryReader reader, SerializationContext context, ref T instance, bool allowSubclasses = true);

        /// <summary>
        /// These delegate fields are set in the static constructor and shared by every caller for
        /// this T.
        /// </summary>
        private static readonly Func<BinaryReader, SerializationContext, bool, T> _deserialize;
        private static readonly DeserializeWithReuseDelegate _deserializeWithReuse;
        private static readonly Action<BinaryWriter, T, SerializationContext, bool> _serialize;

        private delegate T DeserializeJsonWithReuseDelegate(IDictionary<string, JsonObject> dictionary, SerializationContext context, ref T instance, bool allowSubclasses = true);

        private static readonly Func<IDictionary<string, JsonObject>, SerializationContext, bool, T> _deserializeJson;
        private static readonly DeserializeJsonWithReuseDelegate _deserializeJsonWithReuse;
        private static readonly Func<T, IDictionary<string, JsonObject>, SerializationContext, bool, JsonObject> _serializeJson;

        static SerializationLinker()
        {
            // For object, the constructor returns before any lookup, so none of the delegate
            // fields are set for SerializationLinker<object>.
            var type = typeof(T);

            if (type == typeof(object))
            {
                return;
            }

            var assembly = SerializationLinker.GetCodeGenAssembly();
            var module = assembly.GetModules()[0];
            // The generated class name is "Serializer." plus T's namespace plus ".Serializer_"
            // plus ObjectUtility.GetCSharpTypeName(type, true) with every '.' replaced by '_'. For
            // example, if that name were "Outer.Inner", the suffix would be
            // "Serializer_Outer_Inner".
            var serializerType = module.GetType("Serializer." + type.Namespace + ".Serializer_" +
                                                ObjectUtility.GetCSharpTypeName(type, true).Replace('.', '_'));

            // Parameters
            var instanceParameter = Expression.Parameter(type, "instance");
            // These parameter expressions are reused across the lambdas below, and each lambda
            // lists them again as its own parameters.
            var contextParameter = Expression.Parameter(typeof(SerializationContext), "context");
            var allowSubclassesParameter = Expression.Parameter(typeof(bool), "allowSubclasses");

            ParameterExpression readerParameter, refInstanceParameter, dictionaryParameter, writerParameter;
            MethodInfo method;

            // Byte key serialize
            method = serializerType.GetMethod("SerializeByteKey", BindingFlags.Public | BindingFlags.Static); // generated method
            // The compiled lambda calls the generated method directly rather than going through
            // MethodInfo.Invoke on each call.
            if (method != null)
            {
                writerParameter = Expression.Parameter(typeof(BinaryWriter), "writer");
                _serialize = Expression.Lambda<Action<BinaryWriter, T, SerializationContext, bool>>(
                    Expression.Call(method, writerParameter, instanceParameter, contextParameter,
                        allowSubclassesParameter),
                    writerParameter, instanceParameter,
                    contextParameter, allowSubclassesParameter).Compile();
            }
            else
            {
                // This fallback keeps the field non-null; invoking it throws
                // CPDataSerializerException naming T.
                _serialize = (_, __, ___, ____) => ByteKeyNotDefined();
            }

            // Byte key deserialize
            method = Array.Find(serializerType.GetMethods(BindingFlags.Public | BindingFlags.Static),
                mi => mi.Name == "DeserializeByteKey" && mi.GetParameters().Length == 3); // generated method
            // DeserializeByteKey has two overloads, told apart by parameter count. Three is for
            // (reader, context, allowSubclasses); four is for the form that also takes the ref
            // instance.
            if (method != null)
            {
                readerParameter = Expression.Parameter(typeof(BinaryReader), "reader");
                _deserialize = Expression.Lambda<Func<BinaryReader, SerializationContext, bool, T>>(
                    Expression.Call(method, readerParameter, contextParameter,
                        allowSubclassesParameter),
                    readerParameter, contextParameter,
                    allowSubclassesParameter).Compile();
            }
            else
            {
                _deserialize = (_, __, ___) => ByteKeyNotDefined();
            }

            // Byte key deserialize with reuse
            method = Array.Find(serializerType.GetMethods(BindingFlags.Public | BindingFlags.Static),
                mi => mi.Name == "DeserializeByteKey" && mi.GetParameters().Length == 4); // generated method
            if (method != null)
            {
                readerParameter = Expression.Parameter(typeof(BinaryReader), "reader");
                // MakeByRefType produces T&, so this parameter matches the ref T in
                // DeserializeWithReuseDelegate.
                refInstanceParameter = Expression.Parameter(type.MakeByRefType(), "refInstance");
                _deserializeWithReuse = Expression.Lambda<DeserializeWithReuseDelegate>(
                    Expression.Call(method, readerParameter, contextParameter, refInstanceParameter,
                        allowSubclassesParameter),
                    readerParameter, contextParameter, refInstanceParameter,
                    allowSubclassesParameter).Compile();
            }
            else
            {
                // This method group conversion works because the four-parameter ByteKeyNotDefined
                // overload matches the delegate signature, ref included.
                _deserializeWithReuse = ByteKeyNotDefined;
            }

            // Json serialize
            method = serializerType.GetMethod("SerializeJsonDictionary", BindingFlags.Public | BindingFlags.Static); // generated method
            if (method != null)
            {
                dictionaryParameter = Expression.Parameter(typeof(IDictionary<string, JsonObject>), "dictionary");
                _serializeJson = Expression
                    .Lambda<Func<T, IDictionary<string, JsonObject>, SerializationContext, bool, JsonObject>>(
                        Expression.Call(method, instanceParameter, dictionaryParameter, contextParameter,
                            allowSubclassesParameter),
                        instanceParameter, dictionaryParameter, contextParameter,
                        allowSubclassesParameter).Compile();
            }
            else
            {
                // StringKeyNotDefined returns JsonObject, which matches the result type of this
                // Func.
                _serializeJson = (_1, _2, _3, _4) => StringKeyNotDefined();
            }

            // Json deserialize
            method = Array.Find(serializerType.GetMethods(BindingFlags.Public | BindingFlags.Static),
                mi => mi.Name == "DeserializeJson" && mi.GetParameters().Length == 3); // generated method
            // This uses the same three- and four-parameter split as DeserializeByteKey.
            if (method != null)
            {
                dictionaryParameter = Expression.Parameter(typeof(IDictionary<string, JsonObject>), "dictionary");
                _deserializeJson = Expression.Lambda<Func<IDictionary<string, JsonObject>, SerializationContext, bool, T>>(
                    Expression.Call(method, dictionaryParameter, contextParameter,
                        allowSubclassesParameter),
                    dictionaryParameter, contextParameter,
                    allowSubclassesParameter).Compile();
            }
            else
            {
                // StringKeyNotDefined returns JsonObject rather than T, so the lambda adds a
                // return of default(T) to fit the Func; the call throws before that return is
                // reached.
                _deserializeJson = (_, __, ___) =>
                {
                    StringKeyNotDefined();
                    return default(T);
                };
            }

            // Json deserialize with reuse
            method = Array.Find(serializerType.GetMethods(BindingFlags.Public | BindingFlags.Static),
                mi => mi.Name == "DeserializeJson" && mi.GetParameters().Length == 4); // generated method
            if (method != null)
            {
                dictionaryParameter = Expression.Parameter(typeof(IDictionary<string, JsonObject>), "dictionary");
                refInstanceParameter = Expression.Parameter(type.MakeByRefType(), "refInstance");
                _deserializeJsonWithReuse = Expression.Lambda<DeserializeJsonWithReuseDelegate>(
                    Expression.Call(method, dictionaryParameter, contextParameter, refInstanceParameter,
                        allowSubclassesParameter),
                    dictionaryParameter, contextParameter, refInstanceParameter,
                    allowSubclassesParameter).Compile();
            }
            else
            {
                // This uses the ref overload of StringKeyNotDefined, whose signature matches
                // DeserializeJsonWithReuseDelegate.
                _deserializeJsonWithReuse = StringKeyNotDefined;
            }
        }

        /// <summary>
        /// This is the shared throwing body for the byte-key fallbacks. It is typed as T so it fits
        /// both the serialize and the deserialize lambdas.
        /// </summary>
        private static T ByteKeyNotDefined()
        {
            throw new CPDataSerializerException("Byte key serialization has not been defined for type: '" +
                                      ObjectUtility.GetCSharpTypeName(typeof(T), true) + "'");
        }

        private static JsonObject StringKeyNotDefined()
        {
            throw new CPDataSerializerException("String key serialization has not been defined for type: '" +
                                      ObjectUtility.GetCSharpTypeName(typeof(T), true) + "'");
        }

        private static T ByteKeyNotDefined(BinaryReader reader, SerializationContext context, ref T instance,
            bool allowSubclasses = true)
        {
            return ByteKeyNotDefined();
        }

        private static T StringKeyNotDefined(IDictionary<string, JsonObject> dictionary, SerializationContext context, ref T instance,
            bool allowSubclasses = true)
        {
            throw new CPDataSerializerException("String key serialization has not been defined for type: '" +
                                      ObjectUtility.GetCSharpTypeName(typeof(T), true) + "'");
        }

        /// <summary>
        /// A null context is replaced with a new default context on each call, so error lists and
        /// depth counters do not carry over between calls that omit it. allowSubclasses defaults to
        /// false here, unlike in the private delegate types.
        /// </summary>
        public static void SerializeByteKeys(BinaryWriter writer, T instance,
            SerializationContext context = null, bool allowSubclasses = false)
        {
            _serialize(writer, instance, context ?? SerializationContext.CreateDefaultContext(), allowSubclasses);
        }

        public static T DeserializeByteKeys(BinaryReader reader, SerializationContext context = null, bool allowSubclasses = false)
        {
            return _deserialize(reader, context ?? SerializationContext.CreateDefaultContext(), allowSubclasses);
        }

        /// <summary>
        /// The ref instance is forwarded to the generated four-parameter DeserializeByteKey.
        /// Without that method, this throws CPDataSerializerException.
        /// </summary>
        public static T DeserializeByteKeys(BinaryReader reader, ref T instance, SerializationContext context = null,
            bool allowSubclasses = false)
        {
            return _deserializeWithReuse(reader, context ?? SerializationContext.CreateDefaultContext(), ref instance,
                allowSubclasses);
        }

        /// <summary>
        /// The dictionary argument, which may be null, is passed straight to the generated
        /// SerializeJsonDictionary.
        /// </summary>
        public static JsonObject SerializeJson(T instance, IDictionary<string, JsonObject> dictionary = null,
            SerializationContext context = null, bool allowSubclasses = false)
        {
            return _serializeJson(instance, dictionary, context ?? SerializationContext.CreateDefaultContext(), allowSubclasses);
        }

        public static void SerializeJson(BinaryWriter writer, T instance,
            SerializationContext context = null, bool allowSubclasses = false)
        {
            // Builds the JsonObject with a null dictionary, then writes it with JsonObject.Write.
            SerializeJson(instance, null, context, allowSubclasses).Write(writer);
        }

        public static T DeserializeJson(
            JsonObject json, SerializationContext context = null, bool allowSubclasses = false)
        {
            // A JsonObject that is not a dictionary yields default(T), which is null for reference
            // types, without recording any error in the context.
            if (!json.IsDictionary)
            {
                return default(T);
            }
            return DeserializeJson(json.DictionaryObject, context, allowSubclasses);
        }

        public static T DeserializeJson(
            IDictionary<string, JsonObject> dictionary, SerializationContext context = null, bool allowSubclasses = false)
        {
            // Goes straight to the generated three-parameter DeserializeJson; the dictionary
            // itself is not checked here.
            return _deserializeJson(dictionary, context ?? SerializationContext.CreateDefaultContext(), allowSubclasses);
        }

        public static T DeserializeJson(
            BinaryReader reader, SerializationContext context = null, bool allowSubclasses = false)
        {
            var json = new JsonObject();
            // Reads one JSON value from the reader before dispatching, so a non-dictionary value
            // ends up as default(T) through the JsonObject overload.
            json.Read(reader);
            return DeserializeJson(json, context ?? SerializationContext.CreateDefaultContext(), allowSubclasses);
        }

        public static T DeserializeJson(
            IDictionary<string, JsonObject> dictionary, ref T instance, SerializationContext context = null,
            bool allowSubclasses = false)
        {
            return _deserializeJsonWithReuse(dictionary, context ?? SerializationContext.CreateDefaultContext(), ref instance,
                allowSubclasses);
        }

        public static T DeserializeJson(
            BinaryReader reader, ref T instance, SerializationContext context = null,
            bool allowSubclasses = false)
        {
            var json = new JsonObject();
            json.Read(reader);
            // A non-dictionary value returns default(T) here, and the caller's instance is left as
            // it was.
            return json.IsDictionary ? DeserializeJson(json.DictionaryObject, ref instance, context ?? SerializationContext.CreateDefaultContext(), allowSubclasses) : default(T);
        }
    }
}
