/*
 * Wraps a single protobuf-net RuntimeTypeModel for the whole process. On first use it loads the
 * entry assembly's references and scans assemblies under NamespacePrefix for ProtoContract and
 * CPDataContract types. It registers each type that has usable members, along with its member
 * types and serialization callbacks, and then links derived classes as subtypes at their key plus
 * 256. The static Serialize and Deserialize methods all go through that instance: with explicit
 * nulls the output is rewritten byte by byte so nullable members travel as wrapper messages, and
 * external input is rewritten in place the other way, with subtype fields moved to the front of
 * their message. As a monitor query it returns an HTML form or, on request, a .proto schema that
 * text passes adjust (enums wrapped in messages, nullable wrapper types, context filtering, a
 * versions enum, XML doc comments) and cache per context, with _dictionaryTypes as the registry
 * all of these read.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Provides a facade for ProtoBuf for simplified serializing of data
    /// </summary>
    public class ProtoBufSerializer : IMonitorQuery
    {
        #region private fields

        /// <summary>
        /// Only assemblies whose full name starts with this prefix are scanned in Initialize; an
        /// assembly whose full name contains the test suffix followed by a comma, that is whose
        /// simple name ends with it, is left out.
        /// </summary>
        private const string NamespacePrefix = "MivoRia";
        private const string NameSpaceTestSuffix = ".Test";
        /// <summary>
        /// Prefixes of .NET XML documentation member IDs, T: for types and P: for properties, which
        /// AddCodeComments joins with full names to find entries.
        /// </summary>
        private const string CodeCommentsMemberNameType = "T";
        private const string CodeCommentsMemberNameProperty = "P";

        /// <summary>
        /// Query-string keys read by GetMonitorResults; the schema and comments flags count as set
        /// only when they parse as a nonzero integer, such as 1.
        /// </summary>
        private const string MonitorParameterContext = "ct";
        private const string MonitorParameterGetSchema = "s";
        private const string MonitorParameterGetComments = "c";

        /// <summary>
        /// Form definition shown when no schema is requested. GetMonitorResults clones it and sets
        /// the default of the entry at index 2, so the context parameter must stay third.
        /// </summary>
        private static readonly List<MonitorParameter> ListMonitorParameters = new List<MonitorParameter>
        {
            new MonitorParameter(
                MonitorParameterGetSchema,
                "Protocol Buffers Contract",
                MonitorParameter.DataType.Bool)
            {
                IsRequired = false
            },
            new MonitorParameter(
                MonitorParameterGetComments,
                "Class and Field Descriptions",
                MonitorParameter.DataType.Bool)
            {
                IsRequired = false
            },
            new MonitorParameter(
                MonitorParameterContext,
                "Context",
                MonitorParameter.DataType.String,
                System.String.Empty)
            {
                IsRequired = false,
                SelectOptions = CreateContextSelectOptions()
            }
        };

        /// <summary>
        /// Field number given to the member with key 0, the Version member of versioned base types.
        /// Subtype fields are written at inheritance key plus ClassKeyOffset, so any key of 1 or
        /// more lands above VersionTag, and both byte walkers treat field numbers above VersionTag
        /// as subtype fields. Example: key 3 gives field 259.
        /// </summary>
        private const int VersionTag = 256;
        private const int ClassKeyOffset = 256;

        /// <summary>
        /// Maps nullable CLR primitives to fully qualified protobuf wrapper message names for the
        /// explicit-null schema. Byte, sbyte, short and ushort share the 32-bit wrappers because
        /// protobuf has no narrower integer type. The byte walkers also use the key set to spot
        /// nullable members, and they exclude string explicitly.
        /// </summary>
        private static readonly Dictionary<Type, string> NullableConversions = new Dictionary<Type, string>
        {
            { typeof(System.Nullable<System.Boolean>), ".google.protobuf.BoolValue" },
            { typeof(System.Nullable<System.Byte>), ".google.protobuf.UInt32Value" },
            { typeof(System.Nullable<System.SByte>), ".google.protobuf.Int32Value" },
            { typeof(System.Nullable<System.Double>), ".google.protobuf.DoubleValue" },
            { typeof(System.Nullable<System.Single>), ".google.protobuf.FloatValue" },
            { typeof(System.Nullable<System.Int32>), ".google.protobuf.Int32Value" },
            { typeof(System.Nullable<System.UInt32>), ".google.protobuf.UInt32Value" },
            { typeof(System.Nullable<System.Int64>), ".google.protobuf.Int64Value" },
            { typeof(System.Nullable<System.UInt64>), ".google.protobuf.UInt64Value" },
            { typeof(System.Nullable<System.Int16>), ".google.protobuf.Int32Value" },
            { typeof(System.Nullable<System.UInt16>), ".google.protobuf.UInt32Value" },
            { typeof(System.String), ".google.protobuf.StringValue" }
        };

        /// <summary>
        /// Rewrites only the type token of a field line: group 1 keeps the indentation and an
        /// optional repeated, group 2 keeps everything after the type. For instance "   int32 Count
        /// = 3;" with the Int32 wrapper name becomes "   .google.protobuf.Int32Value Count = 3;".
        /// </summary>
        private static readonly Regex FieldTypeReplace = new Regex(
            @"^(\s*(?:repeated)?\s*)[\w\._]+(.*)",
            RegexOptions.Compiled);

        /// <summary>
        /// Matches a line holding only a message header such as "message Foo {" and captures the
        /// message name.
        /// </summary>
        private static readonly Regex MessageStartRegex = new Regex(
            @"^\s*message\s+([\w_]+)\s+\{\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// Captures the first two tokens of a line and an optional third word; for "repeated Foo
        /// Items = 2;" the groups are repeated, Foo and Items, and for "Foo Item = 2;" they are
        /// Foo, Item and an empty third group, because = is not a word character.
        /// </summary>
        private static readonly Regex FieldTypeRegex = new Regex(
            @"^\s*([\w\._]+)\s([\w\._]+)(?:\s(\w+))?",
            RegexOptions.Compiled);

        #endregion private fields

        #region public methods and properties

        /// <summary>
        /// Guards only the first creation of the singleton.
        /// </summary>
        static object _lockObjectStatic = new object();

        private static ProtoBufSerializer _instance;

        /// <summary>
        /// Per-type cache for HasNullabes; an entry is written as false before the type's members
        /// are examined, so recursive lookups on a reference cycle stop there.
        /// </summary>
        private readonly Dictionary<Type, bool> _dictionaryHasNullables = new Dictionary<Type, bool>();
        /// <summary>
        /// Every registered CLR type with its MetaType in _model. CreateType adds the entry before
        /// the members, and the byte walkers, AddSubTypes, schema filtering and version listing all
        /// read it.
        /// </summary>
        private readonly Dictionary<Type, MetaType> _dictionaryTypes = new Dictionary<Type, MetaType>();
        /// <summary>
        /// Guards the nullable cache and the two schema caches; the schema text itself is built
        /// outside the lock.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Finished schemas keyed by context string; the next dictionary holds the same schemas
        /// with documentation comments added.
        /// </summary>
        private readonly Dictionary<string, string> _dictionarySchemas = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _dictionarySchemaComments = new Dictionary<string, string>();
        /// <summary>
        /// Each type found by the assembly scan with its inheritance key, zero or more, used by
        /// AddSubTypes to link derived classes.
        /// </summary>
        private Dictionary<Type, int> _dictionaryTypeToKey;
        private RuntimeTypeModel _model;

        /// <summary>
        ///     Gets the singleton instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ProtoBufSerializer Instance
        {
            // Double-checked creation: the constructor runs Initialize, which loads and scans
            // assemblies, so the first access is slow and later ones return the stored instance
            // without locking.
            get
            {
                if (_instance == null)
                {
                    lock (_lockObjectStatic)
                    {
                        if (_instance == null)
                        {
                            _instance = new ProtoBufSerializer();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets a short name for the monitor. It must only contain alpha numberic characters, '-' and '_'
        /// </summary>
        /// <value>The name of the anchor.</value>
        public string MonitorName => "protobuf-serializer";

        /// <summary>
        /// Gets a discriptive line about what this monitor diosplays.
        /// </summary>
        /// <value>The monitor description.</value>
        public string MonitorDescription => "Generates the protobuf contract for this service.";

        #endregion public methods and properties

        #region construction

        /// <summary>
        /// The model is created under the MivoRia name so that generated schemas are not in the
        /// global namespace. AllowParseableTypes lets types with a Parse method and ToString be
        /// serialized as strings.
        /// </summary>
        private ProtoBufSerializer()
        {
            // create in MivoRia namespace instead of in global
            _model = RuntimeTypeModel.Create("MivoRia");
            // Sets protobuf-net's default compatibility level, which applies to every type added
            // to this model unless the type chooses its own.
            _model.DefaultCompatibilityLevel = CompatibilityLevel.Level300;
            _model.AllowParseableTypes = true;
            // Initialize adds types to _model, so it must run after the model options above are
            // set.
            Initialize();
        }

        #endregion construction

        #region public methods

        /// <summary>
        /// ReorderProtobuf - works around a bug in the protobuf serialization (https://github.com/protocolbuffers/protobuf/issues/9079).
        ///
        /// The protobuf data gets passed in. Nullable wrapper messages are rewritten as plain values and
        /// sub type messages are moved in front of the other fields of their message (recursively)
        /// </summary>
        /// <param name="bytes">Serialized protobuf buffer, rewritten in place</param>
        /// <param name="length">On input is length of data, on output is length of cleaned, shorter data</param>
        public void ReorderProtobuf(byte[] bytes, ref int length, Type type, bool convertExplicitNulls)
        {
            // Looks up without creating; for an unregistered type the bytes and length are left as
            // they are.
            var metaType = GetType(type, false);
            var atOffset = 0;
            if (metaType == null)
            {
                return;
            }

            // Scratch array shared by the whole recursion for moving subtype fields;
            // PopulateBuffer grows it on demand.
            byte[] buffer = null;
            // length is passed twice: by value as this level's end, and by reference as the
            // running data length, which the recursion reduces each time it removes bytes, so on
            // return it holds the shortened length.
            ReorderProtobuf(bytes, ref atOffset, length, null, metaType, ref buffer, ref length, convertExplicitNulls);
        }

        /// <summary>
        /// Initializes an instance of the ProtoBuf Serializer
        /// </summary>
        /// <returns>Fully Initialized Instance</returns>
        public static ProtoBufSerializer Init()
        {
            ProtoBufSerializer serializer = ProtoBufSerializer.Instance;
            // Registers the singleton as a monitor query so its schema page can be reached.
            MonitorQuerySingleton.Instance.Add(serializer);
            return serializer;
        }

        /// <summary>
        /// Serializes an object to a provided stream
        /// </summary>
        /// <param name="stream">The stream to write the serialized data to</param>
        /// <param name="item">The data object to serialize</param>
        public static void Serialize(Stream stream, object item, bool useExplicitNulls = false)
        {
            // Explicit nulls need the byte rewrite in SerializeWithExplicitNulls; otherwise the
            // model writes the item directly.
            if (useExplicitNulls)
            {
                SerializeWithExplicitNulls(stream, item);
            }
            else
            {
                Instance._model.Serialize(stream, item);
            }
        }

        /// <summary>
        /// Writes item so that each nullable varint member becomes a wrapper message, as the
        /// explicit-null schema declares. The item is first serialized into a scratch stream (ms if
        /// given, else a pooled stream disposed afterwards), and the bytes from position 0 up to
        /// its Length are rewritten by RewriteWithExplicitNulls, so a supplied ms must start empty.
        /// </summary>
        public static void SerializeWithExplicitNulls(Stream stream, object item, MemoryStream ms = null, bool useLengthPrefix = false, int tagId = 1)
        {
            // HasNullabes looks at the runtime type's fields, nested registered types, generic and
            // array element types and base types; when none is nullable the rewrite would change
            // nothing, and unregistered types also take this path.
            if (!(Instance.HasNullabes(item.GetType(), false)))
            {
                if (useLengthPrefix)
                {
                    // In this branch the requested tagId is used as well.
                    SerializeWithLengthPrefix(stream, item, tagId, false);
                }
                else
                {
                    Serialize(stream, item, false);
                }

                return;
            }

            Stream initStream = ms;
            MemoryStreamPool.BorrowedMemoryStream ms2 = null;
            if (ms == null)
            {
                ms2 = MemoryStreamPoolSingleton.Borrow();
                initStream = ms2;
            }

            try
            {
                if (useLengthPrefix)
                {
                    Instance._model.SerializeWithLengthPrefix(initStream, item, item.GetType(), PrefixStyle.Base128, tagId);
                }
                else
                {
                    Instance._model.Serialize(initStream, item);
                }

                // GetBuffer can return an array longer than the written data, so Length bounds the
                // walk. HasNullabes only returns true for registered types, so the rewrite finds a
                // MetaType here and does not return null.
                byte[] data = Instance.RewriteWithExplicitNulls(ms?.GetBuffer() ?? ms2.GetBuffer(), (ms != null ? ms.Length : ms2.Length), item);

                // Only the rewritten bytes reach the caller's stream; the scratch stream itself is
                // not copied.
                stream.Write(data, 0, data.Length);
            }
            finally
            {
                // Only the pooled stream is disposed; a caller's ms stays open.
                if (ms2 != null)
                {
                    ms2.Dispose();
                }
            }
        }

        /// <summary>
        /// With explicit nulls the prefixed message is written to a pooled scratch stream first and
        /// then rewritten; otherwise the model writes the Base128 prefix with tagId straight to
        /// stream.
        /// </summary>
        public static void SerializeWithLengthPrefix(Stream stream, object item, int tagId = 1, bool useExplicitNulls = false)
        {
            if (useExplicitNulls)
            {
                SerializeWithExplicitNulls(stream, item, null, true, tagId);
                return;
            }

            Instance._model.SerializeWithLengthPrefix(stream, item, item.GetType(), PrefixStyle.Base128, tagId);
        }

        /// <summary>
        /// Serialize an object to a new byte array.
        /// </summary>
        /// <param name="item">The item to serialize.</param>
        /// <returns>A byte array of the serialized object.</returns>
        public static byte[] SerializeToByteArray(object item, MemoryStream ms = null, bool useExplicitNulls = false)
        {
            // A stream is only created, and later disposed, when the caller passes none; ToArray
            // returns everything in ms from its start, so a supplied stream is expected to be
            // empty.
            bool createdStream = ms == null;
            if (createdStream)
            {
                ms = new MemoryStream();
            }

            try
            {
                if (useExplicitNulls)
                {
                    // ms is the output here; SerializeWithExplicitNulls borrows its own scratch
                    // stream.
                    SerializeWithExplicitNulls(ms, item);
                }
                else
                {
                    Serialize(ms, item, false);
                }

                return ms.ToArray();
            }
            finally
            {
                if (createdStream)
                {
                    ms.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads a T from stream. For external data the encoded bytes are first rewritten in place
        /// by ReorderProtobuf, which turns wrapper messages back into plain values and moves
        /// subtype fields first, and the stream length is cut to the shortened size before the
        /// model reads it.
        /// </summary>
        public static T Deserialize<T>(Stream stream, T t = default (T), bool isExternalData = false)
        {
            bool disposeStream = false;
            Stream streamToUse = stream;
            // Copies the rest of stream, from its current position, into a pooled stream, switches
            // streamToUse to it and marks it for disposal in finally; the copy is rewound so it is
            // read from the start.
            MemoryStreamPool.BorrowedMemoryStream BorrowStream()
            {
                var bs = MemoryStreamPoolSingleton.Borrow();
                streamToUse = bs;
                disposeStream = true;
                stream.CopyTo(bs); // only needed in the rare case that the passed in stream is not a MemoryStreamPool.BorrowedMemoryStream or MemoryStream
                bs.Position = 0;
                return bs;
            }

            try
            {
                // https://github.com/protocolbuffers/protobuf/issues/9079#issuecomment-1107028150
                if (isExternalData)
                {
                    // A MemoryStream is edited in its own array when GetBuffer allows it;
                    // GetBuffer throws UnauthorizedAccessException for a MemoryStream built over
                    // an array without exposing it, and the data is then copied to a pooled stream
                    // instead.
                    if (stream is MemoryStream ms)
                    {
                        byte[] buffer;
                        try
                        {
                            buffer = ms.GetBuffer();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            var bms = BorrowStream();
                            buffer = bms.GetBuffer();
                        }
                        // Taken from streamToUse so the length matches whichever buffer was chosen
                        // above.
                        var length = (int)streamToUse.Length;

                        Instance.ReorderProtobuf(buffer, ref length, typeof(T), true);
                        // Trims the stream to the rewritten size; the bytes past it are leftovers
                        // of the shifts.
                        streamToUse.SetLength(length);
                    }
                    else if (stream is MemoryStreamPool.BorrowedMemoryStream bms)
                    {
                        var buffer = bms.GetBuffer();
                        int lengthT = (int)bms.Length;
                        Instance.ReorderProtobuf(buffer, ref lengthT, typeof(T), true);
                        stream.SetLength(lengthT);
                    }
                    else
                    {
                        // Any other stream is copied into a pooled stream, which is rewritten and
                        // read instead; the caller's stream is consumed but its bytes are not
                        // changed.
                        bms = BorrowStream();
                        var buffer = bms.GetBuffer();
                        int lengthT = (int)bms.Length;
                        Instance.ReorderProtobuf(buffer, ref lengthT, typeof(T), true);
                        bms.SetLength(lengthT);
                    }
                }

                return Instance._model.Deserialize<T>(streamToUse, default(T), (object)null);
            }
            finally
            {
                if (disposeStream)
                {
                    streamToUse.Dispose();
                }
            }
        }

        /// <summary>
        /// Wraps the array without copying it and reads at most length bytes from its start; no
        /// rewrite is done because isExternalData is false.
        /// </summary>
        public static T Deserialize<T>(byte[] byteArray, T t = default (T), int? length = null)
        {
            using (var ms = new MemoryStream(byteArray, 0, length ?? byteArray.Length))
            {
                return Deserialize<T>(ms, t, false);
            }
        }

        /// <summary>
        /// Lazily yields items written with a Base128 length prefix and the given field number; the
        /// stream is read as the sequence is enumerated.
        /// </summary>
        public static IEnumerable<T> DeserializeItems<T>(Stream stream, int tagId = 1) =>
            Instance._model.DeserializeItems<T>(stream, PrefixStyle.Base128, tagId);

        /// <summary>
        /// Reads one length-prefixed object; the result is cast with as, so an object of another
        /// type yields null.
        /// </summary>
        public static T DeserializeWithLengthPrefix<T>(Stream stream, T t = null, int tagId = 1)
            where T : class =>
            Instance._model.DeserializeWithLengthPrefix(stream, default, typeof(T), PrefixStyle.Base128, tagId) as T;

        /// <summary>
        /// Reads one length-prefixed message into the existing object t instead of creating a new
        /// one.
        /// </summary>
        public static void MergeWithLengthPrefix(Stream stream, object t, Type type, int tagId = 1)
        {
            Instance._model.DeserializeWithLengthPrefix(stream, t, type, PrefixStyle.Base128, tagId);
        }

        /// <summary>
        /// Adds the type to the serializer, unless it has been added already
        /// </summary>
        /// <param name="type">The type.</param>
        public static void AddType(Type type)
        {
            // Registers type, its members' types and its serialization callbacks; AddSubTypes runs
            // only in Initialize, so a type added here gets no subtype links.
            Instance.GetType(type, true);
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Builds the context choices from the public static string fields of
        /// CPDataContractClassKeys whose names contain Context, using each value as both key and
        /// label, plus None mapped to the empty string, which GetSchema treats as no filter. Two
        /// fields with the same value, or a value equal to None, make ToDictionary or Add throw
        /// during type initialization.
        /// </summary>
        private static Dictionary<string, string> CreateContextSelectOptions()
        {
            Dictionary<string, string> options = typeof(CPDataContractClassKeys)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(System.String) && f.Name.Contains("Context"))
                .Select(f => f.GetValue(null).ToString())
                .ToDictionary(
                    c => c,
                    c => c);
            options.Add("None", "");
            return options;
        }

        /// <summary>
        /// A method can carry several of these attributes, so each flag is ORed over all of its
        /// attributes.
        /// </summary>
        private static (bool onDeserialized, bool onDeserializing, bool onSerializing, bool onSerialized)
            GetSerializationAttributes(MethodInfo methodInfo)
        {
            var isOnDeserialized = false;
            var isOnDeserializing = false;
            var isOnSerializing = false;
            var isOnSerialized = false;
            foreach (var att in methodInfo.GetCustomAttributes())
            {
                isOnDeserialized |= att is OnDeserializedAttribute;
                isOnDeserializing |= att is OnDeserializingAttribute;
                isOnSerializing |= att is OnSerializingAttribute;
                isOnSerialized |= att is OnSerializedAttribute;
            }

            return (isOnDeserialized, isOnDeserializing, isOnSerializing, isOnSerialized);
        }

        //
        // Version->Key mapping is one to one
        // Version can not change unless the key does
        // (key is not required to change when version changes)
        //
        private static int CheckClassAndGetInheritanceKey(Type type)
        {
            // Returns the inheritance key used for subtype tags, or -1 to leave the type out of
            // the scan. Enums are excluded. A ProtoContract type gets the tag of the ProtoInclude
            // on its base class or an interface that names it, or 0 when none does, and differing
            // tags from two bases throw. Other types need a CPDataContract allowing both protobuf
            // and byte-key serialization and use its Key. Example: base A with [ProtoInclude(5,
            // typeof(B))] gives B the key 5.
            if (type.IsEnum)
            {
                return -1;
            }

            if (type.GetCustomAttribute<ProtoContractAttribute>(false) != null)
            {
                var baseType = type.BaseType;
                var key = 0;
                IEnumerable<Type> interfaces = type.GetInterfaces();
                // The base class is searched along with the interfaces; a null base, as interfaces
                // and object have, is filtered out below.
                interfaces = interfaces.Union(new Type[] { baseType });
                foreach (var t in interfaces.Where(i => i != null))
                {
                    foreach (ProtoIncludeAttribute knownType in t.GetCustomAttributes<ProtoIncludeAttribute>())
                    {
                        if (knownType.KnownType == type)
                        {
                            var thisKey = knownType.Tag;
                            if (key != 0 && thisKey != key)
                            {
                                throw new CPDataSerializerException("Type " + type.GetCSharpTypeName(true)
                                    + " is referenced by more than one base class/interface using a different tag. This is currently not supported.");
                            }

                            key = thisKey;
                            // Only the first include naming this type on each base is used.
                            break;
                        }
                    }
                }

                return key;
            }

            CPDataContractAttribute res = type.GetCustomAttribute<CPDataContractAttribute>(false);
            // Both flags must be true; a missing attribute also fails this pattern and excludes
            // the type.
            if (res is not { AllowProtoBufSerialization: true, AllowByteKeySerialization: true })
            {
                return -1;
            }

            return res.Key;
        }

        private static void LoadAllAssemblies()
        {
            // Loads the entry assembly's reference graph so the scan in Initialize also sees
            // assemblies that were not yet loaded; with no entry assembly only what is already
            // loaded is scanned.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            var loadedAssemblies = new HashSet<string>();
            foreach (var name in AppDomain.CurrentDomain.GetAssemblies()?.Select(asm => asm.FullName))
            {
                loadedAssemblies.Add(name);
            }

            if (entryAssembly != null)
            {
                LoadReferencedAssemblies(entryAssembly, loadedAssemblies);
            }
        }

        /// <summary>
        /// Depth-first load of references not yet in loadedAssemblies, keyed by the referenced full
        /// name. A name is recorded only after a successful load, so a reference that fails is
        /// skipped here and tried again when another assembly references it.
        /// </summary>
        private static void LoadReferencedAssemblies(Assembly assembly, HashSet<string> loadedAssemblies)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!loadedAssemblies.Contains(name.FullName))
                {
                    try
                    {
                        var newAssembly = Assembly.Load(name);
                        string newName = name.FullName;
                        loadedAssemblies.Add(newName);
                        LoadReferencedAssemblies(newAssembly, loadedAssemblies);
                    }
                    catch (Exception)
                    {
                        // some dll's had issues... we don't know if this was a test dll, but we don't care about them so we're ignoring any exceptions
                    }
                }
            }
        }

        /// <summary>
        /// Copies length bytes from offset into the start of buffer, replacing buffer only when it
        /// is too short, so one scratch array serves every move in a rewrite.
        /// </summary>
        private static void PopulateBuffer(byte[] bytes, int offset, int length, ref byte[] buffer)
        {
            if ((buffer?.Length ?? 0) < length)
            {
                buffer = new byte[length];
            }

            Array.Copy(bytes, offset, buffer, 0, length);
        }

        // good intro: http://protocolbuffers.rubyforge.org/asn1.html
        private static long ReadVarInt(byte[] bytes, ref int offset)
        {
            // Decodes a base-128 varint: each byte adds its low 7 bits, least significant group
            // first, while a set high bit means more bytes follow. Example: 0xAC 0x02 gives 0x2C +
            // (0x02 << 7) = 300. offset ends after the last byte; reading past the array throws
            // IndexOutOfRangeException, and callers check the bound with CheckOffset afterwards.
            long i = 0;
            byte b;
            int bitshift = 0;
            do
            {
                b = bytes[offset++];
                i |= ((long)(b & 0x7f)) << bitshift;
                bitshift += 7;
            }
            while ((b & 0x80) > 0);

            return i;
        }

        /// <summary>
        /// Encodes x as a base-128 varint into bytes from startIndex and returns the index after
        /// the last byte written, which equals the byte count only when startIndex is 0. A null
        /// array is replaced by a new 9-byte one starting at 0. Example: 300 is written as 0xAC
        /// 0x02 and startIndex + 2 is returned; 0 writes a single 0x00.
        /// </summary>
        private static int WritedVarInt(ulong x, ref byte[] bytes, int startIndex = 0)
        {
            if (bytes == null)
            {
                bytes = new byte[9];
                startIndex = 0;
            }

            do
            {
                byte b = (byte)(x & 0x7F);
                if (x <= 0x7F)
                {
                    bytes[startIndex++] = b;
                    break;
                }

                b |= 0x80;
                x >>= 7;
                bytes[startIndex++] = b;
            }
            while (x > 0);
            return startIndex;
        }

        /// <summary>
        /// Values are the 3-bit protobuf wire types found in the low bits of each field key.
        /// </summary>
        private enum ProtobufType
        {
            Varint = 0,
            I64 = 1,
            Len = 2,
            Sgroup = 3,
            Egroup = 4,
            I32 = 5
        }

        /// <summary>
        /// Decodes a field key: the low 3 bits of the first byte are the wire type, bits 3 to 6
        /// start the field number, and each following byte adds 7 more bits above them. Example:
        /// field 257 with wire type 2 is encoded 0x8A 0x10; 0x8A gives type 2 and number 1, and
        /// 0x10 &lt;&lt; 4 adds 256, giving 257.
        /// </summary>
        private static (ProtobufType type, int fieldNumber) ReadTypeAndFieldNumber(byte[] bytes, ref int offset)
        {
            byte key = bytes[offset++];

            var type = (ProtobufType)(key & 0x07);
            int fieldNumber = ((key & 0x7f) >> 3);
            var bitshift = 4;

            while ((key & 0x80) > 0)
            {
                key = bytes[offset++];
                fieldNumber |= (key << bitshift);
                bitshift += 7;
            }

            return (type, fieldNumber);
        }

        /// <summary>
        /// Serves the monitor page: without the schema flag it returns an HTML form for choosing
        /// schema, comments and context; with it, it returns the schema as plain text.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            string context = "";
            bool getProtocolBuffersContract = false;
            bool addMemberComments = false;
            if (parameters != null)
            {
                _ = parameters.TryGetValue(MonitorParameterContext, out context);
                if (parameters.TryGetValue(MonitorParameterGetSchema, out string value))
                {
                    getProtocolBuffersContract = int.TryParse(value, out int showRaw) && showRaw != 0;
                }

                if (parameters.TryGetValue(MonitorParameterGetComments, out value))
                {
                    addMemberComments = int.TryParse(value, out int showRaw) && showRaw != 0;
                }
            }

            if (getProtocolBuffersContract == false)
            {
                // Works on a clone so setting the default context for this request leaves the
                // shared static list unchanged.
                ObjectUtility.Clone(ListMonitorParameters, out List<MonitorParameter> monitorParameters);
                monitorParameters[2].DefaultValue = context;
                return
                    MonitorQuerySingleton.GetMonitorResultsTitle(MonitorFormat.Html, MonitorQuerySingleton.GetMonitorAnchor(this)) +
                    MonitorParameter.CreateScriptForSearchOnClick(this, true) +
                    MonitorParameter.CreateTableRecordForSearchOnClick(monitorParameters) +
                    HtmlUtility.BodyEndHtmlEnd();
            }

            // Only the exact context Internal gets the schema without wrapper types; the empty
            // None context also uses explicit nulls.
            bool useExplicitNulls = context != "Internal"; // everything else uses explicit nulls (front end, back end, etc.)

            if (responseContext != null)
            {
                responseContext.SetContentType("text/plain", "utf-8");
            }

            return GetSchema(context, addMemberComments, useExplicitNulls);
        }

        /// <summary>
        /// Returns the cached schema for context, or builds it from the whole model in this order:
        /// enum wrapping, optional nullable wrappers, context filtering, then the versions enum.
        /// The cache key is the context alone, so the useExplicitNulls value of the first call for
        /// a context decides what later calls get. Two threads may both build a missing entry; the
        /// last write is kept.
        /// </summary>
        public string GetSchema(string context, bool getSchemaWithComments, bool useExplicitNulls)
        {
            // A null context is stored under the empty key, which means no filtering.
            context ??= string.Empty;
            string schema;
            lock (_lockObject)
            {
                _dictionarySchemas.TryGetValue(context, out schema);
            }

            if (schema == null)
            {
                schema = _model.GetSchema(new SchemaGenerationOptions());
                schema = ModifyProtocolBufferContract(schema, context, useExplicitNulls);
                // Appended after filtering, so the context filter never removes the versions
                // message.
                schema += GetVersionsEnum(context);

                lock (_lockObject)
                {
                    _dictionarySchemas[context] = schema;
                }
            }

            if (getSchemaWithComments)
            {
                string schemaWithComments;
                lock (_lockObject)
                {
                    _dictionarySchemaComments.TryGetValue(context, out schemaWithComments);
                }

                if (schemaWithComments == null)
                {
                    // Comments are added to the already filtered schema and cached separately per
                    // context.
                    schemaWithComments = AddCodeComments(schema, new StringBuilder());

                    lock (_lockObject)
                    {
                        _dictionarySchemaComments[context] = schemaWithComments;
                    }
                }

                schema = schemaWithComments;
            }

            return schema;
        }

        /// <summary>
        /// Order matters: assemblies are loaded first so the scan sees them, every scanned type is
        /// registered along with its member types, and only then are subtypes linked, because
        /// AddSubTypes walks _dictionaryTypes.
        /// </summary>
        private void Initialize()
        {
            LoadAllAssemblies();

            // Get all the types that have a serialization contract
            Assembly[] allAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            // Keeps types with an inheritance key of 0 or more, that is ProtoContract types and
            // CPDataContract types allowing byte-key protobuf.
            _dictionaryTypeToKey = allAssemblies
                .Where(a =>
                    a.FullName.StartsWith(NamespacePrefix)
                        && !a.FullName.Contains(NameSpaceTestSuffix + ",")) // do not load the test assemblies
                .SelectMany(GetTypesTmp)
                .Select(t => (t, key: CheckClassAndGetInheritanceKey(t)))
                .Where(tuple => tuple.key >= 0)
                .ToDictionary(tuple => tuple.t, tuple => tuple.key);

            foreach (Type type in _dictionaryTypeToKey.Keys)
            {
                _ = GetType(type);
            }

            AddSubTypes();
        }

        /// <summary>
        /// An assembly whose types cannot be loaded contributes none instead of stopping the scan.
        /// </summary>
        private IEnumerable<Type> GetTypesTmp(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch
            {
                return Array.Empty<Type>();
            }
        }

        /// <summary>
        /// Returns the cached MetaType, or builds one when createTypeIfNotExists is set; a type
        /// without a usable contract yields null and is not cached, so it is examined again on the
        /// next call.
        /// </summary>
        private MetaType GetType(Type type, bool createTypeIfNotExists = true)
        {
            if (_dictionaryTypes.TryGetValue(type, out MetaType metaType))
            {
                return metaType;
            }

            if (createTypeIfNotExists)
            {
                return CreateType(type);
            }

            return null;
        }

        /// <summary>
        /// Collects the members to serialize. ProtoContract types use public read-write properties
        /// with ProtoMember, and the tag is taken as a byte, so tags must fit in 0 to 255. Other
        /// types go through SerializationManager and keep members flagged for protobuf, with their
        /// defaults. When neither yields members, null is returned and nothing is registered.
        /// </summary>
        private MetaType CreateType(Type type)
        {
            IEnumerable<MemberDescription> memberDescriptions = null;
            var isFromProtoBufAttribute = false;

            ProtoContractAttribute protoContractAttribute = type.GetCustomAttribute<ProtoContractAttribute>(false);
            if (protoContractAttribute != null)
            {
                isFromProtoBufAttribute = true;
                memberDescriptions = type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(
                        p =>
                            (p.GetGetMethod()?.IsPublic ?? false) && (p.GetSetMethod()?.IsPublic ?? false))
                    .Select(p => (p, p.GetCustomAttribute<ProtoMemberAttribute>()))
                    .Where(t => t.Item2 != null)
                    .Select(t => new MemberDescription((byte)t.Item2.Tag, t.Item1.Name, t.Item1.PropertyType, null));

                // Types deriving directly from either versioned base get the Version member with
                // key 0, which the other CreateType overload maps to VersionTag.
                if (type.BaseType == typeof(BaseVersionedData)
                    || type.BaseType == typeof(BaseVersionedDataAutoMember))
                {
                    memberDescriptions = memberDescriptions.Union(new MemberDescription[]
                    {
                        new MemberDescription(
                            0,
                            nameof(BaseVersionedData.Version),
                            typeof(byte),
                            null)
                    });
                }
            } 
            else
            {
                SerializationManager manager = SerializationManager.CreateFromCPContractType(type, false);
                
                memberDescriptions = manager?.ListMemberManagers
                    .Where(m => m.IsProtoBufUsed)
                    .Select(
                        m => new MemberDescription(
                            m.Key,
                            m.Name,
                            m.Type,
                            m.HasDefault ? m.Default : null));
            }

            if (memberDescriptions == null)
            {
                return null;
            }

            return CreateType(type, memberDescriptions, isFromProtoBufAttribute);
        }

        private MetaType CreateType(Type type, IEnumerable<MemberDescription> memberDescriptions, bool isFromProtoBufAttribute)
        {
            // The model entry is created without default members and cached before the members are
            // processed, so a member of the same type, reached through CreateMemberType, finds it
            // instead of recursing forever.
            MetaType metaType = _model.Add(type, false);
            _dictionaryTypes[type] = metaType;

            foreach (MemberDescription memberDescription in memberDescriptions)
            {
                // Members with key 254 are left out unless the type uses protobuf attributes.
                if (isFromProtoBufAttribute || memberDescription.Key != 254)
                {
                    // Member types are registered first so nested contract types and generic
                    // element types exist in the model.
                    CreateMemberType((memberDescription.MemberType));

                    ValueMember valueMember;
                    // Protobuf does not allow field number 0, so key 0 is placed at VersionTag
                    // (256).
                    if (memberDescription.Key == 0)
                    {
                        valueMember = metaType.AddField(VersionTag, memberDescription.MemberName);
                    }
                    else
                    {
                        valueMember = metaType.AddField(memberDescription.Key, memberDescription.MemberName);
                    }

                    // Each field uses protobuf-net's well-known-type format, which affects types
                    // such as DateTime and TimeSpan.
                    valueMember.DataFormat = DataFormat.WellKnown;

                    // Only members with a declared default get one, which protobuf-net compares
                    // values against when writing.
                    if (memberDescription.DefaultValue != null)
                    {
                        valueMember.DefaultValue = memberDescription.DefaultValue;
                    }
                }
            }

            MethodInfo methodOnDeserialized = null;
            MethodInfo methodOnDeserializing = null;
            MethodInfo methodOnSerializing = null;
            MethodInfo methodOnSerialized = null;
            // Callback candidates are public instance void methods declared on this type with no
            // parameter or a single StreamingContext; when several carry the same attribute, the
            // last one found wins.
            foreach (MethodInfo methodInfo in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                if (methodInfo.ReturnType != typeof(void))
                {
                    continue;
                }

                ParameterInfo[] parameters = methodInfo.GetParameters();
                if (parameters.Length > 1 || (parameters.Length == 1 && parameters[0].ParameterType != typeof(StreamingContext)))
                {
                    continue;
                }

                (bool isOnDeserialized, bool isOnDeserializing, bool isOnSerializing, bool isOnSerialized)
                    serializationAttributes = GetSerializationAttributes(methodInfo);
                if (serializationAttributes.isOnDeserialized)
                {
                    methodOnDeserialized = methodInfo;
                }

                if (serializationAttributes.isOnDeserializing)
                {
                    methodOnDeserializing = methodInfo;
                }

                if (serializationAttributes.isOnSerializing)
                {
                    methodOnSerializing = methodInfo;
                }

                if (serializationAttributes.isOnSerialized)
                {
                    methodOnSerialized = methodInfo;
                }
            }

            if (methodOnDeserialized != null
                || methodOnDeserializing != null
                || methodOnSerializing != null
                || methodOnSerialized != null)
            {
                // Callbacks are set only when at least one exists; the argument order is
                // serializing, serialized, deserializing, deserialized.
                metaType.SetCallbacks(methodOnSerializing, methodOnSerialized, methodOnDeserializing, methodOnDeserialized);
            }

            return metaType;
        }

        /// <summary>
        /// Links subtypes in _model. An interface gets each type named by its ProtoInclude
        /// attributes at tag + ClassKeyOffset, and a duplicate KnownType makes ToDictionary throw.
        /// A class gets every scanned type whose direct base is this class, at its inheritance key
        /// + ClassKeyOffset, so deeper levels are linked from their own direct base. Example: key 3
        /// becomes field 259.
        /// </summary>
        private void AddSubTypes()
        {
            foreach (KeyValuePair<Type, MetaType> typeEntry in _dictionaryTypes)
            {
                Type type = typeEntry.Key;
                MetaType metaType = typeEntry.Value;
                if (type.IsInterface)
                {
                    foreach (KeyValuePair<Type, int> include in type
                        .GetCustomAttributes<ProtoIncludeAttribute>()
                        .ToDictionary(a => a.KnownType, a => a.Tag))
                    {
                        metaType.AddSubType(include.Value + ClassKeyOffset, include.Key);
                    }
                }
                else
                {
                    foreach (KeyValuePair<Type, int> known in _dictionaryTypeToKey)
                    {
                        Type knownType = known.Key;
                        if (knownType.BaseType == type)
                        {
                            // Ensures the derived type is registered before it is added as a
                            // subtype.
                            _ = GetType(knownType);
                            metaType.AddSubType(known.Value + ClassKeyOffset, knownType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers MivoRia member types (enums excepted) and, through generic arguments, the
        /// element types of collections and maps. Namespace can be null for some types, which would
        /// throw here.
        /// </summary>
        private void CreateMemberType(Type type)
        {
            // Example: List<Foo> registers its generic argument Foo, and Dictionary<string, Foo?>
            // recurses into Nullable<Foo> and from there into Foo.
            if (type.Namespace.StartsWith("MivoRia.") && !type.IsEnum)
            {
                _ = GetType(type);
            }

            if (type.IsGenericType)
            {
                Type[] types = type.GetGenericArguments();
                foreach (Type genericType in types)
                {
                    CreateMemberType(genericType);
                }
            }
        }

        /// <summary>
        /// Runs the text passes in a fixed order. Enums are wrapped first, so the nullable pass can
        /// refer to the nested .Enum types, and context filtering comes last so it sees the final
        /// set of messages. The builder is cleared between passes.
        /// </summary>
        private string ModifyProtocolBufferContract(string schema, string context, bool useExplicitNulls)
        {
            var builder = new StringBuilder();

            schema = ChangeProtocolBufferContractEnums(schema, builder);

            if (useExplicitNulls)
            {
                builder.Clear();
                schema = ConvertToExplicitNullsInSchema(schema, builder);
            }

            // remove any classes that aren't in the context
            builder.Clear();
            return string.IsNullOrEmpty(context) ? schema : RemoveProtocolBufferContractMessages(schema, context, builder);
        }

        /// <summary>
        /// The first pass wraps each enum block in a message of the same name holding an enum
        /// called Enum; for example "enum Color {", "   Red = 0;", "}" becomes "message Color {", "
        /// enum Enum {", "      Red = 0;", "   }", "}". The second pass rewrites field types that
        /// name a wrapped enum to Name.Enum.
        /// </summary>
        private string ChangeProtocolBufferContractEnums(string schema, StringBuilder builder)
        {
            // Enums are wrapped in a message of the same name
            string enumName = null;
            HashSet<string> namesOfEnums = new HashSet<string>();
            var enumRegex = new Regex(@"^\s*enum\s+(\w+)\s+\{\s*$");
            var line2Regex = new Regex(@"^(.*)\s(\w+)\s+(\w+)\s*=(.*)$");
            string line;
            bool inRemovedMessage = false;
            using (var sr = new StringReader(schema))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    Match match = enumRegex.Match(line);
                    string adjustedLine = line;
                    if (match.Success)
                    {
                        enumName = match.Groups[1].Value;
                        namesOfEnums.Add(enumName);
                        builder.Append("message ").Append(enumName).AppendLine(" {");
                        adjustedLine = "   enum Enum {";
                    }
                    else if (line.Trim() == "}")
                    {
                        // The extra closing brace ends the inner enum before the original brace
                        // closes the wrapping message.
                        if (enumName != null)
                        {
                            enumName = null;
                            builder.AppendLine("   }");
                        }
                    }
                    else if (enumName != null)
                    {
                        // Body lines gain one indentation level for the extra nesting.
                        adjustedLine = "   " + adjustedLine;
                    }

                    builder.AppendLine(adjustedLine);
                }
            }

            // Second pass: lines inside the enum blocks are copied as they are, so value lines
            // such as "Red = 0;" are never read as fields.
            inRemovedMessage = false;
            schema = builder.ToString();
            builder.Clear();
            using (var sr = new StringReader(schema))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    Match match = enumRegex.Match(line);
                    var adjustedLine = line;
                    if (match.Success)
                    {
                        inRemovedMessage = true;
                    }
                    else if (inRemovedMessage && line.Contains("}"))
                    {
                        inRemovedMessage = false;
                    }
                    else
                    {
                        // Group 2 is the word before the field name, so "   Color Shade = 4;"
                        // becomes "   Color.Enum Shade = 4;", and "repeated Color Shades = 5;"
                        // keeps its repeated.
                        match = line2Regex.Match(line);
                        if (match.Success)
                        {
                            string fieldType = match.Groups[2].Value;
                            if (namesOfEnums.Contains(fieldType))
                            {
                                adjustedLine = match.Groups[1].Value + " " + fieldType + ".Enum " + match.Groups[3].Value + " =" + match.Groups[4].Value;
                            }
                        }
                    }

                    builder.AppendLine(adjustedLine);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// An empty context keeps every type, as does a type without CPDataContract; others need
        /// schema generation enabled and the context listed.
        /// </summary>
        private bool IsInContext(Type type, string context)
        {
            if (string.IsNullOrEmpty(context))
            {
                return true;
            }

            CPDataContractAttribute att = type.GetCustomAttribute<CPDataContractAttribute>();
            if (att == null)
            {
                return true;
            }

            return att.AllowSchemaGeneration && att.HasContext(context);
        }

        /// <summary>
        /// Keeps only messages reachable from in-context types. It first maps message names to the
        /// field type names they use and CLR types to proto names, then seeds the set with
        /// in-context registered types, grows it by following field types, and finally copies
        /// header lines and the lines of kept messages.
        /// </summary>
        private string RemoveProtocolBufferContractMessages(string schema, string context, StringBuilder builder)
        {
            var dictionaryMessageContents = new Dictionary<string, HashSet<string>>();
            var dictionaryTypeToProtoName = new Dictionary<Type, string>();
            foreach (ProtoContractLine descriptor in IterateProtoContract(schema))
            {
                if (descriptor.LineType == ProtoContractLine.AvailableLineType.Field && descriptor.Type != null &&
                    descriptor.FieldStringType != null)
                {
                    // A type only gets a proto name here when its message has a field line that
                    // IterateProtoContract could resolve.
                    dictionaryTypeToProtoName[descriptor.Type] = descriptor.StringType;
                    if (descriptor.FieldType != null)
                    {
                        dictionaryTypeToProtoName[descriptor.FieldType] = descriptor.FieldStringType;
                    }

                    if (!dictionaryMessageContents.TryGetValue(descriptor.StringType, out HashSet<string> hashSet))
                    {
                        hashSet = new HashSet<string>();
                        dictionaryMessageContents[descriptor.StringType] = hashSet;
                    }

                    hashSet.Add(descriptor.FieldStringType);
                }
            }

            // keep any matching type that is in the context
            HashSet<string> contextProtoNames = new HashSet<string>(_dictionaryTypes.Keys
                .Where(t => IsInContext(t, context))
                .Select(
                    t =>
                    {
                        dictionaryTypeToProtoName.TryGetValue(t, out string value);
                        return value;
                    })
                .Where(p => p != null));

            // get sub types
            for (var i = 0; i < 10; i++) // we will stop early, but set a safeguard of 10
            {
                // Each round adds the field types of the names known at its start, so one round
                // reaches one more nesting level: with A using B and B using C, round 1 adds B,
                // round 2 adds C, and round 3 adds nothing and stops. Types more than 10 levels
                // deep are not reached.
                var noneAdded = true;
                var newContextProtoNames = new HashSet<string>(contextProtoNames);
                foreach (string protoName in contextProtoNames)
                {
                    if (newContextProtoNames.Add(protoName))
                    {
                        noneAdded = false;
                    }

                    if (dictionaryMessageContents.TryGetValue(protoName, out HashSet<string> hashSet))
                    {
                        foreach (string messageContent in hashSet)
                        {
                            string stringToAdd = messageContent;
                            if (stringToAdd.EndsWith(".Enum"))
                            {
                                stringToAdd = stringToAdd.Substring(0, stringToAdd.Length - ".Enum".Length);
                            }

                            if (newContextProtoNames.Add(stringToAdd))
                            {
                                noneAdded = false;
                            }
                        }
                    }
                }

                contextProtoNames = newContextProtoNames;
                if (noneAdded)
                {
                    break;
                }
            }

            foreach (ProtoContractLine descriptor in IterateProtoContract(schema))
            {
                // Lines before the first message, such as syntax and package, have no message name
                // and are always kept.
                if (descriptor.StringType == null)
                {
                    _ = builder.AppendLine(descriptor.Line);
                }

                // in the context? add it.
                else if (contextProtoNames.Contains(descriptor.StringType))
                {
                    _ = builder.AppendLine(descriptor.Line);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Walks the fields of one message in bytes from offset to length, rewriting in place.
        /// Wrapper messages on nullable members become plain varints; nested messages, map entries
        /// and repeated message elements are processed recursively; and a subtype field that isn't
        /// first is moved to the start of the message. Every removed byte reduces bytesLength, and
        /// enclosing length prefixes are rewritten to match.
        /// </summary>
        private void ReorderProtobuf(byte[] bytes, ref int offset, int length, Func<int, Type> getTypeFunc, MetaType metaType, ref byte[] buffer, ref int bytesLength, bool convertExplicitNulls)
        {
            var isFirstField = true;
            // Start of this message's fields, where moved subtype fields are placed.
            int curroffset = offset;
            while (offset < length)
            {
                var startingOffset = offset;
                var (type, fieldNumber) = ReadTypeAndFieldNumber(bytes, ref offset);
                CheckOffset(offset, length);
                // Position of the length varint for Len fields, rewritten when the payload
                // shrinks.
                var fieldOffset = offset;
                switch (type)
                {
                    case ProtobufType.Varint:
                        _ = ReadVarInt(bytes, ref offset);
                        CheckOffset(offset, length);
                        break;
                    case ProtobufType.I64:
                        offset += 8;
                        CheckOffset(offset, length);
                        break;
                    case ProtobufType.Len:
                        var lengthField = (int)ReadVarInt(bytes, ref offset);
                        CheckOffset(offset, length);
                        // Rejects a length that runs past this message's end instead of reading
                        // into the next field.
                        if (lengthField < 0 || lengthField > length - offset)
                        {
                            throw new IOException("Invalid length " + lengthField + " at offset " + offset);
                        }

                        var lengthFieldEnd = offset;
                        var nextOffset = lengthField + offset;
                        MetaType subMetaType = null;
                        Type memberType = null;

                        // Field numbers above VersionTag are subtype fields; the derived MetaType
                        // is found by field number among the subtypes.
                        if (fieldNumber > VersionTag)
                        {
                            subMetaType = metaType?.GetSubtypes()?.ToList()?.Find(s => s.FieldNumber == fieldNumber)?.DerivedType;
                            memberType = metaType.Type;
                        }
                        else if (metaType != null)
                        {
                            // For a member, the MetaType is walked up to its root base, since an
                            // inherited object's bytes start with the root's fields and nest each
                            // derived part in a subtype field.
                            memberType = metaType[fieldNumber]?.MemberType;
                            if (memberType != null)
                            {
                                subMetaType = GetType(memberType, false);
                                if (subMetaType != null)
                                {
                                    for (MetaType parentType = subMetaType.BaseType; parentType != null; parentType = parentType.BaseType)
                                    {
                                        subMetaType = parentType;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Map entries: getTypeFunc returns the key type for field 1 and the
                            // value type for any other number.
                            memberType = getTypeFunc.Invoke(fieldNumber);
                            if (memberType != null)
                            {
                                subMetaType = GetType(memberType, false);
                            }
                        }

                        memberType ??= subMetaType?.Type;

                        // Nullable primitives from NullableConversions and nullable enums arrive
                        // as wrapper messages.
                        var isNullable =
                            memberType != null
                            && memberType != typeof(string)
                            && (NullableConversions.ContainsKey(memberType) ||
                                (Nullable.GetUnderlyingType(memberType)?.IsEnum ?? false));

                        // An empty wrapper needs no move: with the wire type cleared, the 0x00
                        // length byte reads as the varint 0. Example: field 3 as 0x1A 0x00 becomes
                        // 0x18 0x00.
                        if (isNullable && lengthField == 0)
                        {
                            // sub-serializer is empty, so no need to read it
                            bytes[startingOffset] &= 0xF8; // set wire type length (first 3 bits of the byte which defines the protobuf field) to 0
                        }
                        else
                        {
                            if (memberType != null
                                && memberType != typeof(string)
                                && (NullableConversions.ContainsKey(memberType) ||
                                (Nullable.GetUnderlyingType(memberType)?.IsEnum ?? false)))
                            {
                                // A wrapper holds field 1 as a varint; ReadNullable returns where
                                // the value starts, and the bytes from the old length varint up to
                                // it are removed. Example: field 3 = 5 arrives as 0x1A 0x02 0x08
                                // 0x05; the key becomes 0x18, the two bytes 0x02 0x08 are dropped,
                                // and 0x18 0x05 remains.
                                var bytesStartOfValue = ReadNullable(bytes, ref offset);
                                CheckOffset(offset, nextOffset);
                                bytes[startingOffset] &= 0xF8; // set wire type length (first 3 bits of the byte which defines the protobuf field) to 0

                                // need to update some offsets
                                var bytesRemove = bytesStartOfValue - fieldOffset;
                                ShiftBytesUp(bytes, bytesRemove, bytesStartOfValue, ref length, ref bytesLength, ref nextOffset);
                            }
                            else
                            {
                                // need to sort values that may be further enriched in a sub-serializer
                                var oldbytesLength = bytesLength;
                                // bytesLength before the recursion; the difference afterwards is
                                // how many bytes the nested rewrite removed.
                                if (subMetaType != null)
                                {
                                    ReorderProtobuf(bytes, ref offset, nextOffset, null, subMetaType, ref buffer, ref bytesLength, convertExplicitNulls);
                                }
                                else if (typeof(IDictionary).IsAssignableFrom(memberType))
                                {
                                    // Each map entry is a small message with the key at field 1
                                    // and the value at field 2.
                                    Type[] types = memberType.GetGenericArguments();
                                    Type keyType = types[0];
                                    Type valueType = types[1];

                                    Func<int, Type> getMapTypeFunc = mapFieldNumber => mapFieldNumber == 1 ? keyType : valueType;
                                    ReorderProtobuf(bytes, ref offset, nextOffset, getMapTypeFunc, null, ref buffer, ref bytesLength, convertExplicitNulls);
                                }
                                else if (typeof(ICollection).IsAssignableFrom(memberType))
                                {
                                    // A repeated message field is sent as one Len field per
                                    // element, so the payload is a single element and is walked
                                    // with the element type's MetaType; elements without one are
                                    // left alone.
                                    Type elementType;
                                    if (memberType.IsArray)
                                    {
                                        elementType = memberType.GetElementType();
                                    }
                                    else
                                    {
                                        elementType = memberType.GetGenericArguments()[0];
                                    }

                                    subMetaType = GetType(elementType, false);
                                    if (subMetaType != null)
                                    {
                                        ReorderProtobuf(bytes, ref offset, nextOffset, null, subMetaType, ref buffer, ref bytesLength, convertExplicitNulls);
                                    }
                                }
                                
                                // newLengthField is the number of bytes removed inside the
                                // payload, not a length.
                                var newLengthField = oldbytesLength - bytesLength;
                                if (newLengthField > 0)
                                {
                                    // The new payload length is offset - lengthFieldEnd, because
                                    // the recursion leaves offset at the end of the shortened
                                    // payload. It is written over the old varint, which can only
                                    // get shorter, and any byte freed is closed up. Example: a
                                    // payload of 200 (0xC8 0x01) shrinking to 120 (0x78) frees one
                                    // byte.
                                    var newLengthFieldMessage = offset - lengthFieldEnd;
                                    var bytesNewLengthField = WritedVarInt((ulong)newLengthFieldMessage, ref bytes, fieldOffset);
                                    nextOffset = lengthFieldEnd + newLengthFieldMessage;

                                    // The nested shifts reduced only the nested level's end, so
                                    // this level's end is reduced here.
                                    length -= newLengthField;
                                    ShiftBytesUp(bytes, lengthFieldEnd - bytesNewLengthField, lengthFieldEnd, ref length, ref bytesLength, ref nextOffset);
                                }
                            }
                        }

                        // nextOffset already accounts for every shift, so the walk resumes at the
                        // next field.
                        offset = nextOffset;

                        // move sub type messages in front of the other fields of this message
                        if (!isFirstField && fieldNumber > VersionTag)
                        {
                            // Example: fields A (3 bytes) then subtype S (5 bytes) become S then
                            // A. S is copied to the scratch buffer, A is moved 5 bytes down, and S
                            // is written at the message start. Array.Copy handles the overlapping
                            // move as if through a temporary copy.
                            var finalLength = offset - startingOffset;

                            // copy the whole batch into a buffer (as they are different lengths)
                            PopulateBuffer(bytes, startingOffset, finalLength, ref buffer);

                            // store the actual slice by shifting all data up or down to place it perfectly
                            Array.Copy(bytes, curroffset, bytes, curroffset + finalLength, startingOffset - curroffset);
                            Array.Copy(buffer, 0, bytes, curroffset, finalLength);
                        }

                        break;
                    case ProtobufType.I32:
                        offset += 4;
                        CheckOffset(offset, length);
                        break;
                }

                isFirstField = false;
            }
        }

        /// <summary>
        /// Ending exactly at length is allowed; anything beyond means truncated data.
        /// </summary>
        private static void CheckOffset(int offset, int length)
        {
            if (offset > length)
            {
                throw new IOException("Unexpected end of data at offset " + offset);
            }
        }

        /// <summary>
        /// Moves bytes from startOffset to bytesLength down by shifts, and reduces this level's
        /// end, the total length and the field's end by the same amount. The bytes after the new
        /// total length are left as they were; callers cut them off with SetLength.
        /// </summary>
        private static void ShiftBytesUp(byte[] bytes, int shifts, int startOffset, ref int length, ref int bytesLength, ref int finishedOffset)
        {
            if (shifts > 0)
            {
                for (var index = startOffset; index < bytesLength; index++)
                {
                    bytes[index - shifts] = bytes[index];
                }

                // update offsets
                length -= shifts;
                bytesLength -= shifts;
                finishedOffset -= shifts;
            }
        }

        /// <summary>
        /// Accepts only a wrapper whose first field is field 1 as a varint; any other wire type or
        /// number throws IOException. Returns the offset of the value bytes and leaves offset after
        /// them.
        /// </summary>
        private int ReadNullable(byte[] bytes, ref int offset)
        {
            var (type, fieldNumber) = ReadTypeAndFieldNumber(bytes, ref offset);
            if (type != ProtobufType.Varint)
            {
                throw new IOException("Expected Varint but got " + type);
            }

            if (fieldNumber != 1)
            {
                throw new IOException("Unexpected key " + fieldNumber);
            }

            var startOfNullableValue = offset;
            _ = ReadVarInt(bytes, ref offset);
            return startOfNullableValue;
        }

        /// <summary>
        /// Returns the rewritten copy, or null when item's type isn't registered. listBytes is
        /// always replaced by a new list sized to the input, since the output is at least as long.
        /// </summary>
        private byte[] RewriteWithExplicitNulls(byte[] bytes, long length, object item, List<byte> listBytes = null)
        {
            var metaType = GetType(item.GetType(), false);
            var atOffset = 0;


            if (metaType == null)
            {
                return null;
            }

            byte[] buffer = null;
            listBytes = new List<byte>((int)length);
            RewriteWithExplicitNulls(bytes, ref atOffset, (int) length, null, metaType, listBytes, ref buffer);

            return listBytes?.ToArray();
        }

        /// <summary>
        /// Copies one message field by field into listBytes, inverting ReorderProtobuf: a varint on
        /// a nullable member becomes a wrapper message. Len fields are copied with their header and
        /// recursed into for nested messages and map entries, and their length varint is patched
        /// when the payload grew.
        /// </summary>
        private void RewriteWithExplicitNulls(byte[] bytes, ref int offset, long length, Func<int, Type> getTypeFunc, MetaType metaType,
            List<byte> listBytes, ref byte[] lenBuffer)
        {
            while (offset < length)
            {
                var startingOffset = offset;
                var (type, fieldNumber) = ReadTypeAndFieldNumber(bytes, ref offset);
                var typeOffset = offset;
                switch (type)
                {
                    case ProtobufType.Varint:
                        var vInt = ReadVarInt(bytes, ref offset);
                        // varIntLength counts only the value bytes, not the key.
                        var varIntLength = offset - typeOffset;
                        Type memberType;
                        if (metaType != null)
                        {
                            memberType = metaType[fieldNumber]?.MemberType;
                        }
                        else
                        {
                            memberType = getTypeFunc.Invoke(fieldNumber);
                        }

                        Type underlyingType = memberType != null ? Nullable.GetUnderlyingType(memberType) : null;
                        var isNullable = underlyingType != null;
                        var fieldHeaderLengthBytes = typeOffset - startingOffset;
                        for (var index = 0; index < fieldHeaderLengthBytes; index++)
                        {
                            // The wire type goes from 0 to 2 by setting bit 1 in the first key
                            // byte.
                            listBytes.Add(isNullable && index == 0 ? (byte)(bytes[startingOffset] | 0x02) : bytes[startingOffset + index]);
                        }

                        if (isNullable)
                        {
                            // Example: int? field 3 = 5 (0x18 0x05) becomes 0x1A 0x02 0x08 0x05,
                            // where 2 covers the 0x08 key of wrapper field 1 plus the one value
                            // byte. A value of 0 becomes 0x1A 0x00, an empty wrapper, and its
                            // value byte is dropped.
                            if (vInt != 0)
                            {
                                listBytes.Add((byte)(1 + varIntLength)); // varint length
                                listBytes.Add(8);
                            }
                            else
                            {
                                listBytes.Add(0); // varint length
                                varIntLength = 0;
                            }
                        }

                        for (var b = 0; b < varIntLength; b++)
                        {
                            listBytes.Add(bytes[typeOffset + b]);
                        }

                        break;
                    case ProtobufType.I64:
                        offset += 8;
                        var numLength = offset - startingOffset;
                        for (var index = 0; index < numLength; index++)
                        {
                            listBytes.Add(bytes[startingOffset + index]);
                        }
                        break;
                    case ProtobufType.Len:
                        var lengthField = (int)ReadVarInt(bytes, ref offset);
                        
                        // fieldsLength is the size of the length varint only; fieldsHeaderLength
                        // also counts the key.
                        var fieldsLength = offset - typeOffset;
                        var fieldsHeaderLength = offset - startingOffset;

                        // copy the fields header
                        for (var i = 0; i < fieldsHeaderLength; i++)
                        {
                            listBytes.Add(bytes[startingOffset + i]);
                        }

                        // An empty payload needs nothing beyond its header.
                        if (lengthField > 0)
                        {
                            var nextOffset = lengthField + offset;
                            MetaType subMetaType = null;
                            memberType = null;

                            if (fieldNumber > VersionTag)
                            {
                                subMetaType = metaType?.GetSubtypes()?.ToList()?.Find(s => s.FieldNumber == fieldNumber)?.DerivedType;
                            }
                            else if (metaType != null)
                            {
                                memberType = metaType[fieldNumber]?.MemberType;
                                if (memberType != null)
                                {
                                    subMetaType = GetType(memberType, false);
                                    if (subMetaType != null)
                                    {
                                        for (MetaType parentType = subMetaType.BaseType; parentType != null; parentType = parentType.BaseType)
                                        {
                                            subMetaType = parentType;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                memberType = getTypeFunc.Invoke(fieldNumber);
                                if (memberType != null)
                                {
                                    subMetaType = GetType(memberType, false);
                                }
                            }

                            // Index where this field's payload starts in listBytes, used to
                            // measure the rewritten payload.
                            var listLengthPos = listBytes.Count;
                            if (subMetaType != null)
                            {
                                RewriteWithExplicitNulls(bytes, ref offset, nextOffset, null, subMetaType, listBytes, ref lenBuffer);
                            }
                            else if (typeof(IDictionary).IsAssignableFrom(memberType))
                            {
                                Type[] types = memberType.GetGenericArguments();
                                Type keyType = types[0];
                                Type valueType = types[1];

                                // Map entries as in ReorderProtobuf: key type for field 1, value
                                // type otherwise.
                                Func<int, Type> getMapTypeFunc = mapFieldNumber => mapFieldNumber == 1 ? keyType : valueType;
                                RewriteWithExplicitNulls(bytes, ref offset, nextOffset, getMapTypeFunc, null, listBytes, ref lenBuffer);
                            }
                            else if (typeof(ICollection).IsAssignableFrom(memberType))
                            {
                                Type elementType;
                                if (memberType.IsArray)
                                {
                                    elementType = memberType.GetElementType();
                                }
                                else
                                {
                                    elementType = memberType.GetGenericArguments()[0];
                                }

                                subMetaType = GetType(elementType, false);
                                if (subMetaType != null)
                                {
                                    RewriteWithExplicitNulls(bytes, ref offset, nextOffset, null, subMetaType, listBytes, ref lenBuffer);
                                }
                            }
                            else
                            {
                                // Strings and fields with no known type are copied unchanged.
                                for (var index = 0; index < lengthField; index++)
                                {
                                    listBytes.Add(bytes[offset + index]);
                                }
                            }

                            offset = nextOffset;

                            var newLengthField = listBytes.Count - listLengthPos;
                            // Only growth is patched: the new length is written over the old
                            // varint's bytes, and extra bytes are inserted after them when the new
                            // varint is longer. Example: a payload growing from 127 (0x7F) to 129
                            // (0x81 0x01) overwrites 0x7F with 0x81 and inserts 0x01. Insertions
                            // are counted by the enclosing level, which then patches its own
                            // length in turn.
                            if (newLengthField > lengthField)
                            {
                                var bytesNewLengthField = WritedVarInt((ulong)newLengthField, ref lenBuffer, 0);
                                var newlengthFieldStarted = listLengthPos - fieldsLength;
                                for (var index = 0; index < fieldsLength; index++)
                                {
                                    listBytes[newlengthFieldStarted + index] = lenBuffer[index];
                                }

                                var diffLengthNew = bytesNewLengthField - fieldsLength;
                                if (diffLengthNew > 0)
                                {
                                    for (var index = 0; index < diffLengthNew; index++)
                                    {
                                        listBytes.Insert(listLengthPos + index, lenBuffer[index + fieldsLength]);
                                    }
                                }
                            }

                        }
                        break;
                    case ProtobufType.I32:
                        offset += 4;
                        var numLength32 = offset - startingOffset;
                        for (var index = 0; index < numLength32; index++)
                        {
                            listBytes.Add(bytes[startingOffset + index]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a _Versions message whose enum lists the current version of each in-context
        /// registered type, with allow_alias because several types can share a number. The version
        /// comes from the first public property whose CPMember attribute has a CurrentVersion above
        /// 0. Otherwise it comes from a CurrentVersion property, read from a new instance (which
        /// needs a public parameterless constructor) or, for abstract types, from the static
        /// CurrentVersionValue field. Types with neither are left out; an entry reads like "Foo =
        /// 3;    // maps to Foo.Version".
        /// </summary>
        private string GetVersionsEnum(string context)
        {
            var builder = new StringBuilder();

            builder.AppendLine("message _Versions {")
                .AppendLine("   enum Enum {")
                .AppendLine("      option allow_alias = true;")
                .AppendLine("      None = 0;         // this doesn't map to any class. We only use it to because the first value must be 0: https://protobuf.dev/programming-guides/proto3/#enum ");

            foreach (Type type in _dictionaryTypes.Keys)
            {
                if (!IsInContext(type, context))
                {
                    continue;
                }

                byte version = 0;
                string versionPropertyName = null;
                foreach (PropertyInfo propertyInfo in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    foreach (var attribute in propertyInfo.GetCustomAttributes())
                    {
                        if (attribute is CPMemberAttribute cpMemberAttribute && cpMemberAttribute.CurrentVersion > 0)
                        {
                            version = cpMemberAttribute.CurrentVersion;
                            versionPropertyName = propertyInfo.Name;
                            break;
                        }
                    }

                    // A version found through an attribute ends the property search.
                    if (version > 0)
                    {
                        break;
                    }

                    if (propertyInfo.Name == nameof(BaseVersionedData.CurrentVersion))
                    {
                        if (!type.IsAbstract)
                        {
                            version = Convert.ToByte(propertyInfo.GetValue(Activator.CreateInstance(type)));
                        }
                        else
                        {
                            version = Convert.ToByte(type.GetField(nameof(BaseVersionedData.CurrentVersionValue), BindingFlags.Public | BindingFlags.Static).GetValue(null));
                        }

                        versionPropertyName = nameof(BaseVersionedData.Version);
                    }
                }

                if (versionPropertyName != null)
                {
                    var className = type.GetCSharpTypeName(true);
                    builder.Append("      ").Append(className).Append(" = ").Append(version).Append(";")
                        .Append("    // maps to ").Append(className).Append(".").AppendLine(versionPropertyName);
                }
            }

            builder.AppendLine("   }")
                .AppendLine("}");

            return builder.ToString();
        }

        /// <summary>
        /// Reports whether serializing type can involve a Nullable&lt;T&gt;: a field of nullable
        /// type, a registered member type that has one, an array element or generic argument that
        /// is nullable or has one, a subtype when checkSubTypes is set, and finally the base type.
        /// Results are cached, and unregistered types count as false. Example: a List&lt;int?&gt;
        /// field makes it true through its generic argument.
        /// </summary>
        private bool HasNullabes(Type type, bool checkSubTypes)
        {
            bool hasNullable;
            lock (_lockObject)
            {
                if (_dictionaryHasNullables.TryGetValue(type, out hasNullable))
                {
                    return hasNullable;
                }

                // prevent an infinite loop for circular references
                _dictionaryHasNullables[type] = false;
            }

            MetaType metaType = GetType(type, false);
            if (metaType == null)
            {
                return false;
            }

            hasNullable = metaType.GetFields().Any(
                f =>
                {
                    Type fType = f.MemberType;
                    if (Nullable.GetUnderlyingType(fType) != null)
                    {
                        return true;
                    }

                    return HasNullabes(fType, true)
                        || (fType.IsArray && HasNullabes(fType.GetElementType(), true))
                        || fType.GetGenericArguments().Any(g => Nullable.GetUnderlyingType(g) != null || HasNullabes(g, true));
                });

            if (!hasNullable && checkSubTypes && metaType.HasSubtypes)
            {
                hasNullable = metaType.GetSubtypes().Any(s => HasNullabes(s.DerivedType.Type, true));
            }

            if (!hasNullable && metaType.BaseType != null)
            {
                // The base is checked without subtypes, which would lead back down to this type.
                hasNullable = HasNullabes(metaType.BaseType.Type, false);
            }

            lock (_lockObject)
            {
                // Replaces the placeholder false with the real result.
                _dictionaryHasNullables[type] = hasNullable;
            }

            return hasNullable;
        }

        /// <summary>
        /// Linear search of every loaded assembly for the first type whose GetCSharpTypeName(true)
        /// equals name; assemblies whose types cannot be loaded are skipped, and null is returned
        /// when nothing matches.
        /// </summary>
        private static Type GetTypeByName(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(
                    assembly =>
                    {
                        try
                        {
                            return Array.Find(
                                assembly.GetTypes(),
                                t => t.GetCSharpTypeName(true) == name);
                        }
                        catch (Exception) { }

                        return null;
                    })
                .FirstOrDefault(n => n != null);
        }

        /// <summary>
        /// Lazily yields every schema line with what is known about it: the name and CLR type of
        /// the last message header seen and, for field lines, the field's type name, CLR type and
        /// name. Field lines are recognized only once a message has been seen, so header lines such
        /// as package, which FieldTypeRegex also matches, stay Other.
        /// </summary>
        private IEnumerable<ProtoContractLine> IterateProtoContract(string schema)
        {
            // Registered types by GetCSharpTypeName(false); two types with the same name make
            // ToDictionary throw.
            var dictionaryTypes = _dictionaryTypes.Keys.ToDictionary(t => t.GetCSharpTypeName(false), t => t);

            // Resolves a proto type name from registered types first, then by reflection. A name
            // ending in Value that is still unresolved becomes a Nullable of the value type named
            // by the rest. Example: ColorValue with no type of that name resolves to
            // Nullable<Color>, matching the wrapper messages ConvertToExplicitNullsInSchema adds.
            Type FindType(string protoTypeName, bool findTypeByReflection)
            {
                if (!dictionaryTypes.TryGetValue(protoTypeName, out Type foundType))
                {
                    if (findTypeByReflection)
                    {
                        foundType = GetTypeByName(protoTypeName);
                    }

                    if (foundType == null && protoTypeName.EndsWith("Value"))
                    {
                        protoTypeName = protoTypeName.Substring(0, protoTypeName.Length - "Value".Length);
                        if (!dictionaryTypes.TryGetValue(protoTypeName, out Type valueType))
                        {
                            valueType = GetTypeByName(protoTypeName);
                        }

                        if (valueType?.IsValueType == true && Nullable.GetUnderlyingType(valueType) == null)
                        {
                            foundType = typeof(Nullable<>).MakeGenericType(valueType);
                        }
                    }
                }

                return foundType;
            }

            var depth = 0;
            string lastProtoTypeName = null;
            Type lastType = null;
            using (var sr = new StringReader(schema))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.Contains("{"))
                    {
                        depth++;
                    }
                    else if (line.Contains("}"))
                    {
                        if (depth-- == 0)
                        {
                            lastType = null;
                        }
                    }

                    var line1 = new ProtoContractLine
                    {
                        Line = line,
                        LineType = ProtoContractLine.AvailableLineType.Other,
                        StringType = lastProtoTypeName,
                        Type = lastType
                    };
                    Match match = MessageStartRegex.Match(line);
                    if (match.Success)
                    {
                        lastProtoTypeName = match.Groups[1].Value;
                        lastType = FindType(lastProtoTypeName, true);

                        line1.LineType = ProtoContractLine.AvailableLineType.NewMessage;
                        line1.StringType = lastProtoTypeName;
                        line1.Type = lastType;
                    }
                    else if (!line.Contains("oneof"))
                    {
                        // don't know type to modify, and name not set
                        if (lastType != null || lastProtoTypeName != null)
                        {
                            match = FieldTypeRegex.Match(line);
                            if (match.Success)
                            {
                                line1.LineType = ProtoContractLine.AvailableLineType.Field;
                                string fieldName = match.Groups[1].Value;
                                string name = match.Groups[2].Value;
                                // Nested enum headers such as "enum Enum {" are marked Field but
                                // keep a null FieldName and FieldStringType, so later passes copy
                                // them unchanged.
                                if (fieldName == "enum")
                                {
                                    yield return line1;
                                    continue;
                                }

                                // For repeated fields the type and the name sit one token later.
                                if (fieldName == "repeated")
                                {
                                    fieldName = name;
                                    name = match.Groups[3].Value;
                                    line1.IsRepeatedField = true;
                                }

                                // A reference to a wrapped enum resolves to its wrapping message.
                                if (fieldName.EndsWith(".Enum"))
                                {
                                    fieldName = fieldName.Substring(0, fieldName.Length - ".Enum".Length);
                                }

                                line1.FieldStringType = fieldName;
                                line1.FieldType = FindType(fieldName, true);
                                line1.FieldName = name;
                            }
                        }
                    }

                    yield return line1;
                }
            }
        }

        /// <summary>
        /// Rewrites the schema for explicit nulls. A wrappers.proto import is added after the
        /// header lines, and every field whose CLR member is Nullable&lt;T&gt; gets a wrapper type.
        /// For each nullable enum, a message named after it with Value appended is added at the
        /// end, holding the enum as field 1.
        /// </summary>
        private string ConvertToExplicitNullsInSchema(string schema, StringBuilder stringBuilder)
        {
            var usedEnum = new HashSet<Type>();
            var importedProtoNullable = false;
            var wrappersImportAdded = false;

            foreach (ProtoContractLine descr in IterateProtoContract(schema))
            {
                // The import is emitted once, just before the first line after the header block.
                if (descr.Line.StartsWith("syntax") || descr.Line.StartsWith("package") || descr.Line.StartsWith("import"))
                {
                    importedProtoNullable = !wrappersImportAdded;
                }
                else if (importedProtoNullable)
                {
                    stringBuilder.AppendLine(@"import ""google/protobuf/wrappers.proto"";");
                    importedProtoNullable = false;
                    wrappersImportAdded = true;
                }

                if (descr.LineType != ProtoContractLine.AvailableLineType.Field || descr.Type == null ||
                    descr.FieldName == null)
                {
                    stringBuilder.AppendLine(descr.Line);
                }
                else
                {
                    var line = descr.Line;
                    // The member is looked up by the proto field name, as a property and then as a
                    // field; no match leaves the line unchanged.
                    Type type = descr.Type.GetProperty(descr.FieldName)?.PropertyType
                                ?? descr.Type.GetField(descr.FieldName)?.FieldType;

                    if (type != null)
                    {
                        Type nullableType = Nullable.GetUnderlyingType(type);
                        if (nullableType != null)
                        {
                            if (NullableConversions.TryGetValue(type, out string replaceWith))
                            {
                                line = FieldTypeReplace.Replace(line, "$1" + replaceWith + "$2");
                            }
                            else if (nullableType.IsEnum)
                            {
                                // Nullable enums have no predefined wrapper, so they point at a
                                // generated message: "   Color.Enum Shade = 4;" becomes "
                                // ColorValue Shade = 4;".
                                usedEnum.Add(nullableType);
                                line = FieldTypeReplace.Replace(
                                    line,
                                    "$1" + nullableType.GetCSharpTypeName(false) + "Value$2");
                            }
                        }
                    }

                    stringBuilder.AppendLine(line);
                }
            }

            // One wrapper message per enum, however many fields use it.
            foreach (Type type in usedEnum)
            {
                var name = type.GetCSharpTypeName(false);
                stringBuilder.Append("message ").Append(name).AppendLine("Value {")
                    .Append("    ").Append(name).AppendLine(".Enum value = 1;")
                    .AppendLine("}");
            }

            return stringBuilder.ToString();
        }

        private string AddCodeComments(string schema, StringBuilder stringBuilder)
        {
            var dictionaryXmlDocuments = new Dictionary<string, XmlDocument>();
            XmlDocument currentXmlDocument = null;
            string GetCodeComments(string xmlPath)
            {
                return currentXmlDocument?.SelectSingleNode("//member[@name='" + xmlPath + "']")?.InnerXml;
            }

            foreach (ProtoContractLine descriptor in IterateProtoContract(schema))
            {
                if (descriptor.LineType == ProtoContractLine.AvailableLineType.NewMessage)
                {
                    if (descriptor.Type != null)
                    {
                        var assemblyPath = Assembly.GetAssembly(descriptor.Type).Location;
                        if (!dictionaryXmlDocuments.TryGetValue(assemblyPath, out currentXmlDocument))
                        {
                            currentXmlDocument = null;
                            var index = assemblyPath.LastIndexOf(".");
                            var xmlPath = index > 0 ? assemblyPath.Substring(0, index) : assemblyPath;
                            xmlPath = $"{xmlPath}.XML";
                            if (File.Exists(xmlPath))
                            {
                                currentXmlDocument = new XmlDocument();
                                currentXmlDocument.Load(xmlPath);
                            }

                            dictionaryXmlDocuments[assemblyPath] = currentXmlDocument;
                        }

                        var codeComments = GetCodeComments(CodeCommentsMemberNameType + ":" + descriptor.Type.FullName);
                        if (!string.IsNullOrEmpty(codeComments))
                        {
                            _ = stringBuilder.Append("/* ").Append(codeComments.Replace("*/", "* /")).AppendLine(" */");
                        }
                    }
                    else
                    {
                        // Fields of a message without a CLR type get no comments.
                        currentXmlDocument = null;
                    }
                }
                else if (descriptor.LineType == ProtoContractLine.AvailableLineType.Field && descriptor.Type != null)
                {
                    var codeComments = GetCodeComments(CodeCommentsMemberNameProperty + ":" + descriptor.Type.FullName + "." + descriptor.FieldName);
                    if (!string.IsNullOrEmpty(codeComments))
                    {
                        _ = stringBuilder.Append("/* ").Append(codeComments.Replace("*/", "* /")).AppendLine(" */");
                    }
                }

                _ = stringBuilder.AppendLine(descriptor.Line);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// One schema line with what IterateProtoContract resolved: StringType and Type describe
        /// the enclosing message, and FieldStringType, FieldType and FieldName describe the field
        /// on that line.
        /// </summary>
        private class ProtoContractLine
        {
            public enum AvailableLineType
            {
                NewMessage = 1,
                EndBracket = 2,
                Field = 3,
                Other = 4
            }

            public AvailableLineType LineType { get; set; }

            public bool IsRepeatedField { get; set; }

            public string FieldName { get; set; }

            public string FieldStringType { get; set; }

            public string Line { get; set; }

            public string StringType { get; set; }

            public Type FieldType { get; set; }

            public Type Type { get; set; }
        }

        /// <summary>
        /// One member to add to a MetaType; a Key of 0 marks the Version member, which is placed at
        /// VersionTag.
        /// </summary>
        private struct MemberDescription
        {
            public byte Key { get; }

            public object DefaultValue { get; }

            public string MemberName { get; }

            public Type MemberType { get; }

            public MemberDescription(byte key, string memberName, Type memberType, object defaultValue)
            {
                this.Key = key;
                this.MemberName = memberName;
                this.MemberType = memberType;
                this.DefaultValue = defaultValue;
            }
        }
        #endregion private methods
    }
}
