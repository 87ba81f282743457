/*
 * Serializes objects by dispatching to serializers generated per runtime type. For each type it
 * closes the generic SerializationLinker over that type, picks its static SerializeByteKeys and
 * SerializeJson overloads by exact parameter list, and compiles expression-tree delegates that
 * cast the object argument and call them with the trailing flag set to true. The delegate pair is
 * cached per type in a concurrent dictionary, so reflection and compilation happen on a type's
 * first call and later calls reuse the cache. Separately it locates and caches a code-gen assembly
 * and exposes a pool of binary writers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
    public static class SerializationLinker
    {
        #region constants

        public const string SerializerClassPrefix = "Serializer_";
        public const string MethodNameSerializeByteKey = "SerializeByteKey";
        public const string MethodNameDeserializeByteKey = "DeserializeByteKey";
        public const string MethodNameDeserializeJson = "DeserializeJson";
        public const string MethodNameSerializeJson = "SerializeJsonDictionary";

        #endregion

        #region code gen static

        private const string CodeGenAssemblyName = "MivoRia.Hawk.Common.CodeGen";
        /// <summary>
        /// Null means not loaded yet; a failed search leaves it null, so the next call searches
        /// again.
        /// </summary>
        private static Assembly codeGenAssembly = null;
        /// <summary>
        /// Tries to load the assembly by name first; only a FileNotFoundException triggers the
        /// fallback search on disk, and any other load error propagates.
        /// </summary>
        internal static Assembly GetCodeGenAssembly()
        {
            if (codeGenAssembly == null)
            {
                try
                {
                    codeGenAssembly = Assembly.Load(CodeGenAssemblyName);
                }
                catch (FileNotFoundException)
                {
                    // look for CodeGen .NetCore version
                    string currentdirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Example: with the executing assembly in /app/bin/Debug, the directory is
                    // /app/bin/Debug and the search root becomes /app.
                    DirectoryInfo grandParent = Directory.GetParent(currentdirectory).Parent;
                    string searchPattern = "MivoRia.Hawk.Common.CodeGen.NetCore.dll";
                    var codegen = Directory.EnumerateFiles(grandParent.FullName, searchPattern, SearchOption.AllDirectories);
                    // The whole tree under that root is searched and the first file enumerated is
                    // loaded; if none exists the method returns null.
                    foreach (var file in codegen)
                    {
                        codeGenAssembly = Assembly.LoadFile(file);
                        break;
                    }
                }
            }

            return codeGenAssembly;
        }

        # endregion



        #region serializing

        public static readonly StreamingContext DefaultStreamingContext = new StreamingContext(0);

        /// <summary>
        /// One writer per processor, each over a memory stream with 10,000,000 bytes of initial
        /// capacity; the last argument truncates the stream to zero length, dropping old contents
        /// while keeping the allocated buffer.
        /// </summary>
        public static ConcurrentStackObjectPool<BinaryWriter> ConcurrentMemoryStreamWriterPool { get; } = new ConcurrentStackObjectPool<BinaryWriter>(Environment.ProcessorCount, () => new BinaryWriter(new MemoryStream(10000000)), writer => writer.BaseStream.SetLength(0));

        /// <summary>
        /// Holds the two compiled delegates for one runtime type, both taking the instance as
        /// object.
        /// </summary>
        private class SerializationActions
        {
            public Action<BinaryWriter, object, SerializationContext> SerializeByteKeys;
            public Func<object, Dictionary<string, JsonObject>, SerializationContext, JsonObject> SerializeJson;
        }

        /// <summary>
        /// Keyed by the instance's runtime type, not the declared type of the caller's variable.
        /// </summary>
        static ConcurrentDictionary<Type, SerializationActions> _dictionary = new ConcurrentDictionary<Type, SerializationActions>();

        /// <summary>
        /// serialize an object to binary using CodeGen classes
        /// </summary>
        public static void SerializeByteKeys(BinaryWriter writer, object instance, SerializationContext context = null)
        {
            // The instance must not be null, since its GetType call keys the cache.
            SerializationActions lambdas = _dictionary.GetOrAdd(instance.GetType(), CreateActions);
            lambdas.SerializeByteKeys(writer, instance, context);
        }

        /// <summary>
        /// serialize an object to json using CodeGen classes
        /// </summary>
        public static JsonObject SerializeJson(this object instance, Dictionary<string, JsonObject> dictionary = null, SerializationContext context = null)
        {
            // A null instance never reaches the cache and yields a JsonObject holding a null
            // string.
            if (instance == null)
                return new JsonObject((string)null);

            // Because the key is the runtime type, a derived instance passed as its base type uses
            // the derived type's serializer.
            var lambdas = _dictionary.GetOrAdd(instance.GetType(), CreateActions);
            return lambdas.SerializeJson(instance, dictionary, context);
        }

        private static SerializationActions CreateActions(Type type)
        {
            // Turns SerializationLinker<object> into the open generic definition and closes it
            // over the target type, e.g. an instance of Foo gives SerializationLinker<Foo>.
            var serializerType = typeof(SerializationLinker<object>).GetGenericTypeDefinition().MakeGenericType(type);
            var methods = serializerType.GetMethods(BindingFlags.Static | BindingFlags.Public);

            // FindMethod requires exact parameter types; if no overload matches it returns null
            // and Expression.Call below throws, so creation fails for that type.
            var serializeByteKeyMethod = FindMethod(methods, "SerializeByteKeys", typeof(BinaryWriter), type, typeof(SerializationContext), typeof(bool));
            // The method expects IDictionary while the delegate takes Dictionary; Expression.Call
            // accepts this because Dictionary is assignable to IDictionary.
            var serializeJsonMethod = FindMethod(methods, "SerializeJson", type, typeof(IDictionary<string, JsonObject>), typeof(SerializationContext), typeof(bool));

            var instanceExpression = Expression.Parameter(typeof(object), "instance");
            var contextExpression = Expression.Parameter(typeof(SerializationContext), "context");
            var dictionaryExpression = Expression.Parameter(typeof(Dictionary<string, JsonObject>), "dictionary");
            var writerExpression = Expression.Parameter(typeof(BinaryWriter), "writer");
            // Passed as the last argument to both generated calls; callers of the delegates cannot
            // change it.
            var derivedClasses = Expression.Constant(true);

            var serializationActions = new SerializationActions();
            // Builds writer, instance cast to the target type (unboxed for value types), context
            // and true into one call, compiled once per cached type.
            serializationActions.SerializeByteKeys = Expression.Lambda<Action<BinaryWriter, object, SerializationContext>>(
                                                                      Expression.Call(serializeByteKeyMethod,
                                                                                      writerExpression,
                                                                                      Expression.Convert(instanceExpression, type),                                                                                      
                                                                                      contextExpression,
                                                                                      derivedClasses),
                                                                      writerExpression,
                                                                      instanceExpression,
                                                                      contextExpression
                                                                     ).Compile();

            // Same shape as the binary delegate, but returns the JsonObject produced by the
            // generic method.
            serializationActions.SerializeJson = Expression.Lambda<Func<object, Dictionary<string, JsonObject>, SerializationContext, JsonObject>>(
                                                                      Expression.Call(serializeJsonMethod,
                                                                                      Expression.Convert(instanceExpression, type),
                                                                                      dictionaryExpression,
                                                                                      contextExpression,
                                                                                      derivedClasses),
                                                                      instanceExpression,
                                                                      dictionaryExpression,
                                                                      contextExpression).Compile();


            return serializationActions;
        }

        /// <summary>
        /// Returns the first method whose name, parameter count and every parameter type in order
        /// match, or null when none does; e.g. a three-parameter SerializeJson overload is skipped
        /// when four types are requested.
        /// </summary>
        private static MethodInfo FindMethod(MethodInfo[] methods, string name, params Type[] parametersToMatch)
        {
            foreach (var method in methods)
            {
                if (method.Name != name)
                    continue;

                var parameters = method.GetParameters();
                if (parameters.Length != parametersToMatch.Length)
                    continue;

                bool match = true;

                for (int i = 0; i < parameters.Length; i++)
                {
                    // Types are compared for equality, not assignability, so a parameter declared
                    // as Dictionary would not match a requested IDictionary.
                    if (parameters[i].ParameterType != parametersToMatch[i])
                    {
                        match = false;
                        break;
                    }                     
                }

                if (match)
                    return method;
                
            }
            return null;
        }
        #endregion

    }
}
