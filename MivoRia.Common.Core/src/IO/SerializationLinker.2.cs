using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// A class to link the "SerializationLinker" type in this assembly to a CodeGen assembly.
    /// </summary>
    public static class SerializationLinker
    {
        /// <summary>
        /// A prefix to indicate that a class is a code generated serializer.
        /// </summary>
        public const string SerializerClassPrefix = "Serializer_";

        /// <summary>
        /// The name of the method to invoke on a code generated serializer to perform serialization.
        /// </summary>
        public const string MethodNameSerializeByteKey = "SerializeByteKey";

        /// <summary>
        /// The name of the method to invoke on a code generated serializer to perform deserialization.
        /// </summary>
        public const string MethodNameDeserializeByteKey = "DeserializeByteKey";

        /// <summary>
        /// The name of the method to invoke on a code generated serializer to perform JSON deserialization.
        /// </summary>
        public const string MethodNameDeserializeJson = "DeserializeJson";

        /// <summary>
        /// The name of the method to invoke on a code generated serializer to perform JSON serialization.
        /// </summary>
        public const string MethodNameSerializeJson = "SerializeJsonDictionary";

        /// <summary>
        /// The default streaming context for the serializer.
        /// </summary>
        public static readonly StreamingContext DefaultStreamingContext = new StreamingContext();

        /// <summary>
        /// The name of the codegen assembly.
        /// </summary>
        private const string CodeGenAssemblyName = "MivoRia.Hawk.Common.CodeGen";

        private static System.Reflection.Assembly codeGenAssembly;
        internal static System.Reflection.Assembly GetCodeGenAssembly()
        {
            // The check and assignment are not locked, so concurrent first calls may each load the
            // assembly; whichever assignment lands last is kept.
            if (codeGenAssembly == null)
            {
                try
                {
                    // Loads by simple name first, through the normal probing rules.
                    codeGenAssembly = System.Reflection.Assembly.Load(CodeGenAssemblyName);
                }
                catch (System.IO.FileNotFoundException)
                {
                    //
                    // Try to find the assembly as a launcher/probing plugin module.
                    //
                    var currentDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // Searches from two levels above the folder of this assembly, recursively, to
                    // reach sibling plugin folders.
                    var rootFolderWhereToSearch = System.IO.Directory.GetParent(currentDirectory).Parent;
                    var fileToSearch = $"{CodeGenAssemblyName}.dll";
                    foreach (var dllFile in System.IO.Directory.EnumerateFiles(rootFolderWhereToSearch.FullName, fileToSearch, System.IO.SearchOption.AllDirectories))
                    {
                        // The first file found is used; enumeration order decides which copy wins
                        // when several exist.
                        codeGenAssembly = System.Reflection.Assembly.LoadFile(dllFile);
                        break;
                    }
                }
            }
            // Stays null when the file is not found anywhere, and a later call then tries loading
            // again.
            return codeGenAssembly;
        }

        /// <summary>
        /// A concurrent stack pool to reuse binary writers on serialization.
        /// </summary>
        public static ConcurrentStackObjectPool<BinaryWriter> ConcurrentMemoryStreamWriterPool { get; } = new ConcurrentStackObjectPool<BinaryWriter>(
            poolSize: System.Environment.ProcessorCount,
            constructor: () => new BinaryWriter(new MemoryStream(1_000_0000)),
            writer => writer.BaseStream.SetLength(0L));

        private class SerializationActions
        {
            public Action<BinaryWriter, object, SerializationContext> SerializeByteKeys;

            public Func<object, Dictionary<string, JsonObject>, SerializationContext, JsonObject> SerializeJson;
        }

        /// <summary>
        /// Caches one pair of compiled delegates per concrete type, so reflection and expression
        /// compilation happen once per type. Under contention GetOrAdd may run CreateActions more
        /// than once for a type, but only one result is stored.
        /// </summary>
        private static ConcurrentDictionary<Type, SerializationActions> _dictionary = new ConcurrentDictionary<Type, SerializationActions>();

        /// <summary>
        /// Serializes an object into a byte array using a binary writer instance.
        /// </summary>
        /// <param name="writer">The binary writer to use.</param>
        /// <param name="instance">The object instance to serialize.</param>
        public static void SerializeByteKeys(BinaryWriter writer, object instance, SerializationContext context = null)
            => _dictionary.GetOrAdd(instance.GetType(), CreateActions).SerializeByteKeys(writer, instance, context);

        /// <summary>
        /// Serializes an object into a JsonObject instance.
        /// </summary>
        /// <param name="instance">The object instance to serialize.</param>
        /// <param name="context">The serialization context.</param>
        /// <returns>THe resulting JSON object.</returns>
        public static JsonObject SerializeJson(object instance, Dictionary<string, JsonObject> dictionary = null, SerializationContext context = null)
        {
            // A null instance yields a JsonObject wrapping null instead of reaching the cache,
            // which is keyed by the runtime type.
            if (instance == null)
                return new JsonObject(null);

            return _dictionary.GetOrAdd(instance.GetType(), CreateActions).SerializeJson(instance, dictionary, context);
        }

        private static SerializationActions CreateActions(Type type)
        {
            // The open generic SerializationLinker<> is closed over the runtime type of the
            // instance, so each concrete type gets its own static serializer methods; the static
            // methods there are looked up by exact signature below.
            Type serializerType = typeof(SerializationLinker<object>).GetGenericTypeDefinition().MakeGenericType(type);

            MethodInfo[] methods = serializerType.GetMethods(BindingFlags.Static | BindingFlags.Public);


            MethodInfo serializerByteKeysMethodInfo = FindMethod(methods, "SerializeByteKeys", typeof(BinaryWriter), type, typeof(SerializationContext), typeof(bool));
            // The lookup matches IDictionary<string, JsonObject> exactly, while the delegate takes
            // a Dictionary<string, JsonObject>, which is assignable to that parameter.
            MethodInfo serializerJsonMethoInfo = FindMethod(methods, "SerializeJson", type, typeof(IDictionary<string, JsonObject>), typeof(SerializationContext), typeof(bool));

            ParameterExpression instanceExpression = Expression.Parameter(typeof(object), "instance");
            ParameterExpression contextExpression = Expression.Parameter(typeof(SerializationContext), "context");
            ParameterExpression dictionaryExpression = Expression.Parameter(typeof(Dictionary<string, JsonObject>), "dictionary");
            ParameterExpression writerExpression = Expression.Parameter(typeof(BinaryWriter), "writer");
            ConstantExpression constant = Expression.Constant(true);

            return new SerializationActions
            {
                SerializeByteKeys = Expression.Lambda<Action<BinaryWriter, object, SerializationContext>>(
                  Expression.Call(serializerByteKeysMethodInfo, writerExpression, Expression.Convert(instanceExpression, type), contextExpression, constant),
                  writerExpression, instanceExpression, contextExpression)
                .Compile(),

                SerializeJson = Expression.Lambda<Func<object, Dictionary<string, JsonObject>, SerializationContext, JsonObject>>(
                  Expression.Call(serializerJsonMethoInfo, Expression.Convert(instanceExpression, type), dictionaryExpression, contextExpression, constant),
                   instanceExpression, dictionaryExpression, contextExpression)
                .Compile()
            };
        }

        /// <summary>
        /// Returns the first public static method whose name matches and whose parameter types
        /// equal the given ones exactly, in order; assignable or derived types do not count as a
        /// match. Returns null when nothing matches, and then building the call expression in
        /// CreateActions fails.
        /// </summary>
        private static MethodInfo FindMethod(MethodInfo[] methods, string name, params Type[] parametersToMatch)
        {
            foreach (var method in methods)
            {
                if (method.Name != name)
                    continue;

                ParameterInfo[] pi = method.GetParameters();
                if (pi.Length != parametersToMatch.Length)
                    continue;

                bool parametersMached = true;
                for (int i = 0; i < pi.Length; i++)
                {
                    if (pi[i].ParameterType != parametersToMatch[i])
                    {
                        parametersMached = false;
                        break;
                    }
                }

                if (parametersMached)
                {
                    return method;
                }
            }

            return null;
        }
    }
}
