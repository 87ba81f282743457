/*
 * Builds and caches, by reflection, a tree of descriptors for data-contract types, then uses them
 * to serialize and deserialize JSON, describe schemas and emit serialization code. The public
 * entry points call CreateFromType, which sends any type carrying CPDataContractAttribute through
 * CreateFromCPContractType. That method caches one manager per type, gathers concrete subtypes
 * from "MivoRia." assemblies and fills the member list through UpdateSerializationManagers, which
 * builds a child manager for each attributed property or field. Lists and dictionaries get
 * element, key and value managers from CreateSubManagerForGenerics. Each constructor takes the
 * first serializer in Serializers whose CanHandle accepts it, and ends in FinalizeMembers. The
 * three static caches share one lock, and Clear empties them together.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.IO.Serializers;

namespace MivoRia.Common.Core.IO
{
   public class SerializationManager
   {
      /// <summary>
      /// Public keys and type labels for the JSON data definitions; within this class,
      /// GetDataDefinitionForEnum and GetDataDefinitionForCpContract read the class-level and enum
      /// keys as dictionary keys of the emitted objects.
      /// </summary>
      public const string DefinitionFieldAlternateNames = "alternateNames";
      public const string DefinitionFieldByteKey = "byteKey";
      public const string DefinitionFieldDefault = "default";
      public const string DefinitionFieldDescription = "description";
      public const string DefinitiionFieldsIsFlags = "isFlags";
      public const string DefinitionFieldIsInheriting = "isInheriting";
      public const string DefinitionFieldIsNullable = "isNullable";
      public const string DefinitionFieldIsRequired = "isRequired";
      public const string DefinitionFieldMax = "max";
      public const string DefinitionFieldMin = "min";
      public const string DefinitionFieldsOneOf = "oneof";
      public const string DefinitionFieldStringKey = "stringKey";
      public const string DefinitionFieldSubType = "subType";
      public const string DefinitionFieldSubTypeKey = "subTypeKey";
      public const string DefinitionFieldSubTypeValue = "subTypeValue";
      public const string DefinitionFieldType = "type";

      public const string DefinitionTypeArray = "array";
      public const string DefinitionTypeBool = "bool";
      public const string DefinitionTypeBinary = "binary";
      public const string DefinitionTypeDateTime = "datetime";
      public const string DefinitionTypeDictionary = "map";
      public const string DefinitionTypeFloat = "float";
      public const string DefinitionTypeInteger = "integer";
      public const string DefinitionTypeIPAddress = "ip address";
      public const string DefinitionTypeJsonObject = "json";
      public const string DefinitionTypeString = "string";
      public const string DefinitionTypeTimeSpan = "timespan";

      public const string DefintionAlternateClassName = "ClassName";

      /// <summary>
      /// Names of numeric bounds as they are written in definitions, for example "int.max" for the
      /// upper limit of a 32-bit member.
      /// </summary>
      public const string DefinitionMinByte = "byte.min";
      public const string DefinitionMinShort = "short.min";
      public const string DefinitionMinInt = "int.min";
      public const string DefinitionMinLong = "long.min";

      public const string DefinitionMaxByte = "byte.max";
      public const string DefinitionMaxShort = "short.max";
      public const string DefinitionMaxUShort = "ushort.max";
      public const string DefinitionMaxInt = "int.max";
      public const string DefinitionMaxUInt = "uint.max";
      public const string DefinitionMaxLong = "long.max";
      public const string DefinitionMaxULong = "ulong.max";

      public const string DefinitionMinDouble = "double.min";
      public const string DefinitionMaxDouble = "double.max";

      public const string DefinitionMinFloat = "float.min";
      public const string DefinitionMaxFloat = "float.max";

      public const string DefinitionClassAllowByteKey = "allowByteKeySerialization";
      public const string DefinitionClassBaseClass = "baseClass";
      public const string DefinitionClassDescription = "description";
      public const string DefinitionClassKey = "key";
      public const string DefinitionClassListInterfaces = "interfaces";
      public const string DefinitionClassName = "name";
      public const string DefinitionClassMembers = "members";
      public const string DefinitionEnumValues = "values";
      public const string DefinitionEnumIsFlags = "isFlags";
      public const string DefinitionEnumStorageType = "subtype";
      public const string DefinitionClassVersion = "version";

      /// <summary>
      /// Order is part of the behaviour: the constructor scans this array from the start and keeps
      /// the first serializer whose CanHandle accepts the manager, so a specific serializer must
      /// come before a broader one that would also accept the same type.
      /// </summary>
      private static readonly IJsonSerializer[] Serializers = new IJsonSerializer[] {
            new JsonSerializerBool(),
            new JsonSerializerBoolNullable(),
            new JsonSerializerInteger(),
            new JsonSerializerIntegerNullable(),
            new JsonSerializerDouble(),
            new JsonSerializerDoubleNullable(),
            new JsonSerializerDateTime(),
            new JsonSerializerDateTimeNullable(),
            new JsonSerializerIPAddress(),
            new JsonSerializerJsonObject(),
            new JsonSerializerString(),
            new JsonSerializerTimeSpan(),
            new JsonSerializerTimeSpanNullable(),
            new JsonSerializerEnum(),
            new JsonSerializerEnumNullable(),
            new JsonSerializerBinary(),
            new JsonSerializerCPContract(),
            new JsonSerializerDictionaryWithStringKey(),
            new JsonSerializerDictionaryAsList(),
            new JsonSerializerArray()
        };

      /// <summary>
      /// Attribute of the synthetic member that carries a base contract's data inside a derived
      /// contract; GetDataDefinitionForCpContract recognises that member by key 254 or JSON key
      /// "SUPER" and gives it no code comment.
      /// </summary>
      private static readonly CPMemberAttribute BaseTypeAttribute = new CPMemberAttribute { Key = 254, JsonKey = "SUPER", IsRequired = true, IsNullable = false };
      /// <summary>
      /// Used only by CreateFromEnum, so enum managers are required and take every other setting
      /// from the attribute's own defaults.
      /// </summary>
      private static readonly CPMemberAttribute EnumAttribute = new CPMemberAttribute { IsRequired = true };
      /// <summary>
      /// Widest ranges for the manager of a contract type itself, so the attribute adds no limit of
      /// its own before FinalizeMembers runs.
      /// </summary>
      private static readonly CPMemberAttribute TypeAttribute = new CPMemberAttribute { Min = long.MinValue, Max = long.MaxValue, MinDouble = double.MinValue, MaxDouble = double.MaxValue };
      /// <summary>
      /// Fallback for list elements and dictionary keys and values when the member attribute has no
      /// SubTypeKey or SubTypeValue; such entries are then non-nullable and required.
      /// </summary>
      private static readonly CPMemberAttribute GenericTypeAttribute = new CPMemberAttribute { IsNullable = false, IsRequired = true };

      /// <summary>
      /// Filled only while it holds fewer than short.MaxValue entries; past that, contract managers
      /// are rebuilt on every request instead of being cached.
      /// </summary>
      private static IDictionary<Type, SerializationManager> _dictionaryManager = new Dictionary<Type, SerializationManager>();
      /// <summary>
      /// Holds the same managers keyed by the contract's class key; a later type with an equal key
      /// replaces the earlier entry.
      /// </summary>
      private static IDictionary<ushort, SerializationManager> _dictionaryManagerByKey = new Dictionary<ushort, SerializationManager>();
      /// <summary>
      /// Caches null results too, so a type without the contract attribute is inspected by
      /// reflection only once.
      /// </summary>
      private static IDictionary<Type, CPDataContractAttribute> _dictionaryHasCPContract = new Dictionary<Type, CPDataContractAttribute>();
      /// <summary>
      /// One lock guards all three caches; CreateFromCPContractType recurses while holding it,
      /// which works because a C# lock can be reentered by the thread that owns it.
      /// </summary>
      private static object _lockObject = new object();

      /// <summary>
      /// Name of the public static field that GetVersion reads on versioned contracts to override
      /// the Version member's version.
      /// </summary>
      private const string VersionFieldName = "CurrentVersionValue";

      public bool AllowByteKeySerialization { get; set; }

      public bool AllowSchemaGeneration { get; set; }

      public ushort ClassKey => _classKey;

      /// <summary>
      /// Zero when no member list was set, as for plain value or element managers.
      /// </summary>
      public int CountMemberManagers => ListMemberManagers?.Count ?? 0;

      public byte CurrentVersion { get; }

      public object Default => _default;

      public bool HasDefault => _hasDefault;

      /// <summary>
      /// ListSubclasses stays null when no concrete subtype with a contract was found; the lifted
      /// comparison then gives false.
      /// </summary>
      public bool HasDataContractSubclasses => ListSubclasses?.Count > 0;
      public bool IsFlags => _isFlags;

      public bool IsNullable => _isNullable;

      /// <summary>
      /// False for managers not bound to a member, such as type-level or element managers, since
      /// only CreateFromMemberInfo sets _memberInfo.
      /// </summary>
      public bool IsProperty => _memberInfo != null && _memberInfo is PropertyInfo;

      public bool IsRequired => _isRequired;
      /// <summary>
      /// DoNotSpecify enables every format; otherwise each format needs its own flag, so a member
      /// marked only Json has IsByteKeyUsed and IsProtoBufUsed false.
      /// </summary>
      public bool IsByteKeyUsed => UsageFlags == CPMemberAttribute.Usage.DoNotSpecify || UsageFlags.HasFlag(CPMemberAttribute.Usage.ByteKey);
      public bool IsJsonUsed => UsageFlags == CPMemberAttribute.Usage.DoNotSpecify || UsageFlags.HasFlag(CPMemberAttribute.Usage.Json);
      public bool IsProtoBufUsed => UsageFlags == CPMemberAttribute.Usage.DoNotSpecify || UsageFlags.HasFlag(CPMemberAttribute.Usage.ProtoBuf);

      public string JsonKey { get; private set; }
      public byte Key => _key;
      public DateTimeUtility.Format? JsonDateFormat { get; private set; }
      public List<SerializationManager> ListMemberManagers { get; private set; }
      public List<SerializationManager> ListSubclasses { get; private set; }
      public ulong Max => _max;
      /// <summary>
      /// Clamps the unsigned upper bound for use as a count; the default ulong.MaxValue gives
      /// 2147483647.
      /// </summary>
      public int MaxCount => (int)Math.Min(_max, int.MaxValue);
      public double MaxDouble => _maxDouble;
      public long Min => _min;
      public double MinDouble => _minDouble;
      public string Name => _name;
      public Type NonNullableType => _nonNullableType;
      /// <summary>
      /// Name of a public property on the dictionary value type; the constructor checks that it
      /// exists and has exactly the key's type.
      /// </summary>
      public string SerializeDictionaryValues { get; }
      public IJsonSerializer Serializer => _serializer;
      public SerializationManager SubTypeManager => _subManager;
      public SerializationManager SubTypeKeyManager => _subKeyManager;
      public SerializationManager SubTypeValueManager => _subValueManager;
      public Type Type => _type;
      public CPMemberAttribute.Usage UsageFlags { get; }

      //fields
      private Action<object, object> _propertySetter;

      /// <summary>
      /// The fields below start from attribute values in the constructor and are then narrowed by
      /// FinalizeMembers to what the resolved type can hold.
      /// </summary>
      private bool _hasDefault;
      private bool _isFlags;
      private bool _isNullable;
      private bool _isRequired;

      private long _min = long.MinValue;
      private ulong _max = ulong.MaxValue;

      private double _minDouble = double.MinValue;
      private double _maxDouble = double.MaxValue;

      /// <summary>
      /// Set by FinalizeMembers for object types that are neither collections nor default-built
      /// structs; null when the type has no public parameterless constructor.
      /// </summary>
      private ConstructorInfo _constructor;

      /// <summary>
      /// Built on first use by GetValue, and the setter likewise by SetValue, so reflection
      /// accessors are created once per manager.
      /// </summary>
      private Func<object, object> _propertyGetter;
      private MemberInfo _memberInfo;

      private object _default;
      private IJsonSerializer _serializer;
      private SerializationManager _subManager;
      private SerializationManager _subKeyManager;
      private SerializationManager _subValueManager;
      /// <summary>
      /// Starts as the attribute key and is replaced by the copied manager's class key or by the
      /// initializer in CreateFromCPContractType.
      /// </summary>
      private ushort _classKey;

      private byte _key;
      private string _name;
      private Type _nonNullableType;
      private Type _type;

      //ctor
      private SerializationManager(
          string name,
          Type type,
          CPMemberAttribute attr,
          SerializationManager subManager = null,
          SerializationManager subKeyManager = null,
          SerializationManager subValueManager = null,
          List<SerializationManager> listMemberManagers = null,
          List<SerializationManager> listSubClasses = null,
          SerializationManager copyFrom = null,
          Type declaringType = null,
          byte currentVersionOverride = 0,
          bool isSerializedRequired = true
      )
      {
         // Fills state in a fixed order: attribute values first, then values copied from a cached
         // contract manager, then explicit sub-managers and lists, which override the copied ones.
         // Only then is the serializer chosen, because CanHandle inspects this state, and
         // FinalizeMembers runs last.
         _name = name;
         _type = type;
         // For int? this gives int; a non-nullable type maps to itself, so later checks can
         // compare the two to detect nullability.
         _nonNullableType = (Nullable.GetUnderlyingType(_type) ?? _type);

         _key = attr.Key;
         _hasDefault = attr.HasDefaultValue;
         _default = attr.DefaultValue;
         _isNullable = attr.IsNullable;
         // Flags come either from the attribute's type override or from a FlagsAttribute on the
         // enum type, nullable enums included.
         _isFlags = attr.IsTypeOverrideFlags || (_nonNullableType.IsEnum && Attribute.GetCustomAttribute(_nonNullableType, typeof(FlagsAttribute)) != null);
         _isRequired = attr.IsRequired;
         _min = attr.Min;
         _max = attr.Max;
         _minDouble = attr.MinDouble;
         _maxDouble = attr.MaxDouble;
         // A member without a JsonKey is written under its member name, so a property Count with
         // no JsonKey appears as "Count".
         JsonKey = attr.JsonKey ?? name;
         JsonDateFormat = attr.GetJsonDateFormat();
         _classKey = attr.Key;
         SerializeDictionaryValues = attr.SerializeDictionaryValues;
         // A nonzero override, which UpdateSerializationManagers takes from the type's
         // CurrentVersionValue field, replaces the attribute's version.
         CurrentVersion = (currentVersionOverride == 0 ? attr.CurrentVersion : currentVersionOverride);
         UsageFlags = attr.UsageFlags;

         // The lists are shared by reference, not cloned, so every copy made for a member of a
         // contract type sees the cached manager's member list, including members added after the
         // copy.
         if (copyFrom != null)
         {
            AllowByteKeySerialization = copyFrom.AllowByteKeySerialization;
            AllowSchemaGeneration = copyFrom.AllowSchemaGeneration;
            _classKey = copyFrom._classKey;
            ListMemberManagers = copyFrom.ListMemberManagers;
            ListSubclasses = copyFrom.ListSubclasses;
            _subManager = copyFrom._subManager;
            _subKeyManager = copyFrom._subKeyManager;
            _subValueManager = copyFrom._subValueManager;
         }
         if (subManager != null) _subManager = subManager;
         if (subKeyManager != null) _subKeyManager = subKeyManager;
         if (subValueManager != null) _subValueManager = subValueManager;
         if (listMemberManagers != null) ListMemberManagers = listMemberManagers;
         if (listSubClasses != null) ListSubclasses = listSubClasses;

         // A dictionary member may store its values by a property: for Dictionary<int, Item> with
         // SerializeDictionaryValues set to "Id", Item must have a public instance property Id of
         // type int, or construction throws.
         if (!string.IsNullOrEmpty(SerializeDictionaryValues) && IsDictionary(type))
         {
            var propInfo = _subValueManager.Type.GetProperty(SerializeDictionaryValues, BindingFlags.Public | BindingFlags.Instance);
            if (propInfo == null)
            {
               string declaringTypeName = (declaringType != null ? declaringType.GetCSharpTypeName(true) : null) ?? " < unknown > ";
               throw new CPDataSerializerException($"{declaringTypeName}.{name} is using SerializeDictionaryValues but it doesn't point to the dictionary value's public property.");
            }

            if (propInfo.PropertyType != _subKeyManager.Type)
            {
               string declaringTypeName = (declaringType != null ? declaringType.GetCSharpTypeName(true) : null) ?? " < unknown > ";
               throw new CPDataSerializerException($"{declaringTypeName}.{name} is using SerializeDictionaryValues but the property type does not match the key's type.");
            }
         }

         IJsonSerializer serializerCandidate = null;
         // Linear scan in array order; the first serializer that accepts the manager wins and the
         // rest are not asked.
         for (int serializerIndex = 0, l = Serializers.Length; serializerIndex < l; serializerIndex++)
         {
            serializerCandidate = Serializers[serializerIndex];
            if (serializerCandidate.CanHandle(this))
            {
               _serializer = serializerCandidate;
               break;
            }
         }

         // When isSerializedRequired is false, which CreateFromMemberInfo passes for members whose
         // usage is exactly ProtoBuf, a manager without a JSON serializer is accepted and
         // _serializer stays null.
         if (_serializer == null && isSerializedRequired)
         {
            throw new CPDataSerializerException($"Unable to find an appropriate serializer for {type.GetCSharpTypeName(true)} declared in {(declaringType != null ? declaringType.GetCSharpTypeName(true) : null) ?? "<unknown>"}.{name} (key = {_key})");
         }

         // Runs last so ranges and defaults are derived from the resolved non-nullable type after
         // all attribute and copied values are in place.
         FinalizeMembers();
      }

      /// <summary>
      /// Empties every cache under the lock; managers already handed out keep working, and later
      /// requests rebuild and recache them.
      /// </summary>
      public static void Clear()
      {
         lock (_lockObject)
         {
            _dictionaryHasCPContract.Clear();
            _dictionaryManager.Clear();
            _dictionaryManagerByKey.Clear();
         }
      }

      public static string CreateSerializationCode(string namespaceToUse, string assemblyName)
      {
         // Every top-level contract gets the same required attribute, so the emitted code treats
         // the root object as required.
         var memberAttrTemplate = new CPMemberAttribute() { IsRequired = true };
         // Test and production types are kept apart: with a namespace containing ".Test", only
         // types whose namespace contains ".Test" are scanned, otherwise only those whose
         // namespace lacks it.
         var isUnitTest = namespaceToUse.Contains(".Test");

         var codeBuilder = new CodeBuilder();

         var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
         // Assembly.FullName is the full display name with version and culture, so the match needs
         // that exact string; otherwise the name with ".NetCore" appended is loaded, so "Foo"
         // becomes "Foo.NetCore".
         Assembly assembly = currentAssemblies.Where(a => a.FullName.Equals(assemblyName)).FirstOrDefault();
         if (assembly == null) assembly = System.Runtime.Loader.AssemblyLoadContext.Default.LoadFromAssemblyName(new AssemblyName(assemblyName + ".NetCore"));

         // These imports are written at the top of the generated output together with any the
         // serializers add.
         codeBuilder.AddImport("System");
         codeBuilder.AddImport("System.Collections.Generic");
         codeBuilder.AddImport("System.IO");
         codeBuilder.AddImport("System.Linq");
         codeBuilder.AddImport("MivoRia.Common.Core.IO");
         codeBuilder.AddImport("MivoRia.Common.Core.Utility");
         codeBuilder.AddImport("MivoRia.Hawk.Common.CodeGen");
         // A type whose manager or code fails is skipped and the scan goes on with the next one.
         // Code emitted into the builder before a failure is still written out below.
         try
         {
            foreach (var tuple in assembly.GetTypes()
                .Select(x => x)
                .Where(t => (t.Namespace?.StartsWith(namespaceToUse) ?? false) && (t.Namespace.Contains(".Test") == isUnitTest))
                .Select(t => new { t, attribute = Attribute.GetCustomAttribute(t, typeof(CPDataContractAttribute), false) as CPDataContractAttribute })
                .Where(tuple => tuple.attribute != null)
            )
            {
               try
               {
                  // Schema generation is off, so the manager uses the declared types and ignores
                  // any TypeOverride.
                  var manager = SerializationManager.CreateFromType(memberAttrTemplate, tuple.t, generateSchema: false);
                  // For each type, deserialization code is emitted before serialization code, into
                  // blocks that the serializer chooses by key.
                  manager._serializer.CreateDeserializationCode(manager, codeBuilder);
                  manager._serializer.CreateSerializationCode(manager, codeBuilder);
               }
               catch
               {
                  //We try to create serialization code from all classes.. Some might be abstract classes and that's okay.
               }
            }
         }
         catch
         {
            //The types of the assembly could not be listed or read, which ends the scan.
         }
         // The output begins with the using lines in sorted order, followed by each code block.
         StringBuilder code = new StringBuilder(string.Join("\n", codeBuilder.GetUsings().OrderBy(ns => ns).Select(ns => $"using {ns};")));
         foreach (var key in codeBuilder.GetKeys())
         {
            // The text before the last dot of a block key is taken as its namespace, so
            // "A.B.Model" gives "A.B"; a key without a dot is used whole, and blocks outside
            // namespaceToUse are dropped.
            var lastDot = key.LastIndexOf('.');
            string computedNamespace = lastDot > 0 ? key.Substring(0, lastDot) : key;

            if (!computedNamespace.StartsWith(namespaceToUse))
            {
               continue;
            }

            var blockBuilder = codeBuilder.GetCodeBuilder(key);

            // Closes the region and every block left open, so each emitted block is balanced no
            // matter how deep the serializer left it.
            blockBuilder.WriteLine("#endregion");

            while (blockBuilder.Indents > 0) blockBuilder.EndBlock();

            code.AppendLine();
            code.Append(blockBuilder.ToString());
         }


         return code.ToString();
      }

      /// <summary>
      /// The manager is chosen from the runtime type, so value must not be null; contract managers
      /// come from the cache, while other types get a new manager on each call.
      /// </summary>
      public static JsonObject Serialize(object value, bool isByteKey)
      {
         var type = value.GetType();
         var manager = CreateFromType(new CPMemberAttribute() { IsRequired = true }, type);

         return manager._serializer.Serialize(value, 1, isByteKey, manager);
      }

      /// <summary>
      /// The manager comes from T, not from the JSON, and the result is cast to T.
      /// </summary>
      public static T Deserialize<T>(JsonObject json)
      {
         var type = typeof(T);
         var manager = CreateFromType(new CPMemberAttribute() { IsRequired = true }, type);
         object instance = manager._serializer.Deserialize(json, 1, manager);
         return (T)instance;
      }

      /// <summary>
      /// Fills an existing instance only when T is a contract type; for any other type the cast
      /// gives null and value is returned untouched.
      /// </summary>
      public static T Deserialize<T>(T value, JsonObject json)
      {
         var type = typeof(T);
         var manager = CreateFromType(new CPMemberAttribute() { IsRequired = true }, type);

         (manager._serializer as JsonSerializerCPContract)?.Deserialize(json, 1, manager, value);

         return value;
      }

      /// <summary>
      /// Returns null for types without CPDataContractAttribute. Otherwise it returns one cached
      /// manager per type, which also lists every concrete, non-interface type assignable to it
      /// from assemblies whose full name starts with "MivoRia.".
      /// </summary>
      public static SerializationManager CreateFromCPContractType(Type type, bool generateSchema = true, Type declaringType = null)
      {
         var cpContractAttribute = GetCPContractAttribute(type);
         SerializationManager manager = null;
         if (cpContractAttribute != null)
         {
            lock (_lockObject)
            {
               // The cache check and the build happen under the lock, so one thread builds a given
               // type at a time; recursive calls for subtypes and members reenter the same lock.
               if (!_dictionaryManager.TryGetValue(type, out manager))
               {

                  List<SerializationManager> inheritedClasses = null;

                  //find mother type but only for MivoRia types. Get assemblies that are mivoria
                  foreach (Assembly currentAssembly in AppDomain.CurrentDomain.GetAssemblies())
                  {
                     // Only assemblies whose full name starts with "MivoRia." are scanned for
                     // subtypes.
                     if (!currentAssembly.FullName.StartsWith("MivoRia."))
                     {
                        continue;
                     }
                     // Any exception, whether from GetTypes or from building a subtype's manager,
                     // ends the scan of that assembly; subtypes already added stay in the list.
                     try
                     {
                        foreach (Type mivoRiaType in currentAssembly.GetTypes())
                        {

                           // Only distinct, concrete, non-interface types assignable to this type
                           // count; a subtype without a contract returns null below and is left
                           // out.
                           if (type != mivoRiaType && type.IsAssignableFrom(mivoRiaType) && !mivoRiaType.IsAbstract && !mivoRiaType.IsInterface)
                           {
                              SerializationManager subSMClass = CreateFromCPContractType(mivoRiaType, generateSchema);
                              if (subSMClass != null)
                              {
                                 if (inheritedClasses == null) inheritedClasses = new List<SerializationManager>();
                                 inheritedClasses.Add(subSMClass);
                              }
                           }
                        }
                     }
                     catch
                     {
                        //We try to create serialization code from all assemblies... Some might be System.xxx and that's okay.
                     }
                  }
                  var listMemberManagers = new List<SerializationManager>();
                  // The empty member list is handed to the constructor and filled later in place;
                  // the initializer sets the class key and flags after the constructor has chosen
                  // the serializer.
                  manager = new SerializationManager(type.GetCSharpTypeName(true), type, TypeAttribute, null, null, null, listMemberManagers, inheritedClasses, null, declaringType) { AllowByteKeySerialization = cpContractAttribute.AllowByteKeySerialization, AllowSchemaGeneration = cpContractAttribute.AllowSchemaGeneration, _classKey = cpContractAttribute.Key };

                  if (_dictionaryManager.Count < short.MaxValue)
                  {
                     // Caching before UpdateSerializationManagers runs lets a member that refers
                     // back to this type, such as a node holding a child node, get this instance
                     // instead of recursing without end.
                     _dictionaryManager[type] = manager;
                     _dictionaryManagerByKey[cpContractAttribute.Key] = manager;
                  }

                  UpdateSerializationManagers(type, listMemberManagers, generateSchema);
               }
            }
         }
         return manager;
      }

      /// <summary>
      /// Returns a new, uncached manager each time; any type other than an enum gives null.
      /// </summary>
      public static SerializationManager CreateFromEnum(Type type)
      {
         if (type.IsEnum) return new SerializationManager(type.GetCSharpTypeName(true), type, EnumAttribute);
         return null;
      }

      /// <summary>
      /// Merges the CPMember attributes on one member: one main attribute plus special ones whose
      /// Name is a '$' path to a nested key or value. "$Value$Key" splits into "", "Value", "Key",
      /// so it lands on main.SubTypeValue.SubTypeKey, which for a dictionary of dictionaries is the
      /// inner key. Returns null when the member has no such attribute, and the caller then skips
      /// the member.
      /// </summary>
      private static CPMemberAttribute GetCPMemberAttribute(Type type, MemberInfo memberInfo)
      {
         CPMemberAttribute[] arrayAttributes = Attribute.GetCustomAttributes(memberInfo).Select(a => a as CPMemberAttribute).Where(a => a != null).ToArray();
         if (arrayAttributes.Length == 0) return null;

         // An attributed property must be both readable and writable, and an attributed field must
         // be public, or the whole contract fails to build.
         if (memberInfo is PropertyInfo property)
         {
            if (!property.CanRead)
            {
               throw new CPDataSerializerException($"The {type.Name}.{property.Name} has the CPMember attribute but it cannot be read.");
            }

            if (!property.CanWrite)
            {
               throw new CPDataSerializerException($"The {type.Name}.{property.Name} has the CPMember attribute but it cannot be written to.");
            }
         }
         else if (memberInfo is FieldInfo field)
         {
            if (!field.IsPublic)
            {
               throw new CPDataSerializerException($"The {type.Name}.{field.Name} has the CPMember attribute but it is not public.");
            }
         }

         // The main attribute is the first one that is not special; special attributes alone are
         // rejected.
         CPMemberAttribute memberAttribute = Array.Find(arrayAttributes, a => a.IsSpecialAttribute == false);

         if (memberAttribute == null)
         {
            throw new CPDataSerializerException($"The {type.Name}.{memberInfo.Name} property has special attributes but not a main CPMemberAttribute.");
         }

         int numAttributes = arrayAttributes.Length;

         if (numAttributes == 1)
         {
            return memberAttribute;
         }
         // Tracks names so that two main attributes (empty name) or two specials with the same
         // path are rejected.
         HashSet<string> cacheLookup = new HashSet<string>();

         for (int attributeIndex = 0; attributeIndex < numAttributes; attributeIndex++)
         {
            var currentAttribute = arrayAttributes[attributeIndex];
            var attributeName = currentAttribute.Name;
            if (cacheLookup.Add(attributeName) != true)
            {
               if (string.IsNullOrEmpty(attributeName))
               {
                  throw new CPDataSerializerException($"The {type.Name}.{memberInfo.Name} property has more than one main CPMemberAttribute.");
               }
               throw new CPDataSerializerException($"The {type.Name}.{memberInfo.Name} property has more than one special CPMemberAttribute for {attributeName}.");
            }
            if (string.IsNullOrEmpty(attributeName))
            {
               continue;
            }

            //Get/create special attributes
            if (attributeName[0] != '$')
            {
               throw new CPDataSerializerException($"The {type.Name}.{memberInfo.Name} property has the an unknown special CPMemberAttribute with name={attributeName}.");
            }

            // Because the name starts with '$', element 0 of the split is always empty; the middle
            // elements are walked and the last one decides where the attribute is attached.
            string[] arrayNames = attributeName.Split('$');
            int numNames = arrayNames.Length;

            CPMemberAttribute parentAttribute = memberAttribute;
            string parentName = string.Empty;
            // Middle segments walk down the chain and create placeholder attributes where a level
            // is still missing, so a deeper special can be processed before the one for its
            // parent.
            for (int i = 1; i < numNames - 1; i++)
            {
               string currentName = arrayNames[i];
               CPMemberAttribute tempAttribute;
               if (currentName == "Key")
               {
                  tempAttribute = parentAttribute.SubTypeKey;
                  if (tempAttribute == null)
                  {
                     tempAttribute = new CPMemberAttribute { Name = parentName + "$Key" };
                     parentAttribute.SubTypeKey = tempAttribute;
                  }
               }
               else if (currentName == "Value")
               {
                  tempAttribute = parentAttribute.SubTypeValue;
                  if (tempAttribute == null)
                  {
                     tempAttribute = new CPMemberAttribute { Name = parentName + "$Value" };
                     parentAttribute.SubTypeValue = tempAttribute;
                  }
               }
               else
               {
                  throw new CPDataSerializerException($"The {type.Name}.{memberInfo.Name} property has the an unknown special CPMemberAttribute with name={attributeName}.");
               }

               parentAttribute = tempAttribute;
            }
            // If a placeholder already sits at the target, its nested key and value move onto the
            // real attribute before it takes that place, so "$Value$Key" read before "$Value" is
            // still kept.
            if (arrayNames[numNames - 1] == "Key")
            {
               var tempAttribute = parentAttribute.SubTypeKey;
               if (tempAttribute != null)
               {
                  currentAttribute.SubTypeKey = tempAttribute.SubTypeKey;
                  currentAttribute.SubTypeValue = tempAttribute.SubTypeValue;
               }
               parentAttribute.SubTypeKey = currentAttribute;
            }
            else if (arrayNames[numNames - 1] == "Value")
            {
               var tempAttribute = parentAttribute.SubTypeValue;
               if (tempAttribute != null)
               {
                  currentAttribute.SubTypeKey = tempAttribute.SubTypeKey;
                  currentAttribute.SubTypeValue = tempAttribute.SubTypeValue;
               }
               parentAttribute.SubTypeValue = currentAttribute;
            }
            else
            {
               throw new CPDataSerializerException($"The {type.Name}.{memberInfo.Name} property has the an unknown special CPMemberAttribute with name={attributeName}.");
            }
         }

         return memberAttribute;
      }

      /// <summary>
      /// Arrays other than byte[] count as lists, since byte arrays are handled as binary, as do
      /// generic types that pass the IList&lt;&gt; or List&lt;&gt; definition check.
      /// </summary>
      internal static bool IsList(Type type)
      {
         return (type.IsArray && type.GetElementType() != typeof(byte))
             || (type.IsGenericType && (typeof(IList<>).IsAssignableFrom(type.GetGenericTypeDefinition())
             || typeof(List<>).IsAssignableFrom(type.GetGenericTypeDefinition())));
      }


      /// <summary>
      /// Based on the non-generic IDictionary, so Dictionary&lt;,&gt; qualifies;
      /// CreateSubManagerForGenerics then reads its two generic arguments.
      /// </summary>
      internal static bool IsDictionary(Type type) => typeof(System.Collections.IDictionary).IsAssignableFrom(type);

      /// <summary>
      /// The byte argument is widened to the ushort key, so only contracts with a class key from 0
      /// to 255 can be found; an unknown key gives null.
      /// </summary>
      internal static SerializationManager GetByClassKey(byte classKey)
      {
         SerializationManager manager;
         lock (_lockObject)
         {
            if (!_dictionaryManagerByKey.TryGetValue(classKey, out manager)) manager = null;
         }
         return manager;
      }

      /// <summary>
      /// Looks only at attributes declared on the type itself, not inherited ones, and caches the
      /// result, null included, while the cache holds fewer than short.MaxValue entries.
      /// </summary>
      internal static CPDataContractAttribute GetCPContractAttribute(Type type)
      {
         CPDataContractAttribute attribute;
         lock (_lockObject)
         {
            if (!_dictionaryHasCPContract.TryGetValue(type, out attribute))
            {
               attribute = Attribute.GetCustomAttribute(type, typeof(CPDataContractAttribute), false) as CPDataContractAttribute;
               if (_dictionaryHasCPContract.Count < short.MaxValue) _dictionaryHasCPContract[type] = attribute;
            }
         }
         return attribute;
      }


      /// <summary>
      /// The member type comes from the property or field; the manager may lack a serializer only
      /// when the member is used solely for ProtoBuf. _memberInfo is set after construction, so
      /// only managers made here support GetValue and SetValue.
      /// </summary>
      private static SerializationManager CreateFromMemberInfo(CPMemberAttribute attribute, MemberInfo member, bool generateSchema, byte currentVersionOverride = 0)
      {
         Type type;
         if (member is PropertyInfo property) type = property.PropertyType;
         else type = ((FieldInfo)member).FieldType;

         var manager = CreateFromType(attribute, type, member.Name, generateSchema, member.DeclaringType, currentVersionOverride, attribute.UsageFlags != CPMemberAttribute.Usage.ProtoBuf);
         manager._memberInfo = member;
         return manager;
      }

      /// <summary>
      /// A contract type gets a new manager built from this member's attribute, so its key, JsonKey
      /// and nullability are its own, while member lists and sub-managers are copied from the
      /// cached manager. Other types build their element, key or value managers first; TypeOverride
      /// replaces the declared type only when a schema is being generated.
      /// </summary>
      private static SerializationManager CreateFromType(CPMemberAttribute attribute, Type type, string name = null, bool generateSchema = false, Type declaringType = null, byte currentVersionOverride = 0, bool isSerializedRequired = true)
      {
         name = name ?? type.Name;
         SerializationManager subManager, subKeyManager, subValueManager;

         var cpContractManager = CreateFromCPContractType(type, generateSchema, declaringType);

         if (cpContractManager != null) return new SerializationManager(name, type, attribute, copyFrom: cpContractManager);

         CreateSubManagerForGenerics(type, out subManager, out subKeyManager, out subValueManager, attribute, generateSchema, declaringType, isSerializedRequired);


         return new SerializationManager(
             name,
             (!generateSchema ? type : attribute.TypeOverride ?? type),
             attribute,
             subManager: subManager,
             subKeyManager: subKeyManager,
             subValueManager: subValueManager,
             declaringType: declaringType,
             currentVersionOverride: currentVersionOverride,
             isSerializedRequired: isSerializedRequired);
      }

      /// <summary>
      /// Lists get one element manager configured by SubTypeValue; dictionaries get key and value
      /// managers from SubTypeKey and SubTypeValue, with GenericTypeAttribute as the fallback.
      /// </summary>
      private static void CreateSubManagerForGenerics(Type type, out SerializationManager subManager, out SerializationManager subKeyManager, out SerializationManager subValueManager, CPMemberAttribute attribute, bool generateSchema, Type declaringType, bool isSerializerRequired)
      {
         subManager = null;
         subKeyManager = null;
         subValueManager = null;

         if (IsList(type))
         {
            Type subType;
            if (type.IsArray) subType = type.GetElementType(); else subType = type.GetGenericArguments()[0];
            // A generic list has no element type, so this test only skips bool[], which gets no
            // element manager; List<bool> still gets one.
            if (type.GetElementType() != typeof(bool) || !type.IsArray) //ignore array of bool as it is serialized as string
            {
               subManager = CreateSubManager(subType, attribute.SubTypeValue ?? GenericTypeAttribute, generateSchema, declaringType, isSerializerRequired);
            }
         }
         else if (IsDictionary(type))
         {
            Type[] arrayTypes = type.GetGenericArguments();
            subKeyManager = CreateSubManager(arrayTypes[0], attribute.SubTypeKey ?? GenericTypeAttribute, generateSchema, declaringType, isSerializerRequired);
            subValueManager = CreateSubManager(arrayTypes[1], attribute.SubTypeValue ?? GenericTypeAttribute, generateSchema, declaringType, isSerializerRequired);
         }
      }

      /// <summary>
      /// Unlike CreateFromType, a contract element is returned as the cached manager itself rather
      /// than a copy, and any other element is marked required whatever its attribute says.
      /// </summary>
      private static SerializationManager CreateSubManager(Type type, CPMemberAttribute attribute, bool generateSchema, Type declaringType, bool isSerializerRequired)
      {
         SerializationManager subManager, subKeyManager, subValueManager;

         var cpContractManager = CreateFromCPContractType(type, generateSchema, declaringType);
         if (cpContractManager != null) return cpContractManager;

         CreateSubManagerForGenerics(type, out subManager, out subKeyManager, out subValueManager, attribute, generateSchema, declaringType, isSerializerRequired);

         return new SerializationManager(type.GetCSharpTypeName(true), type, attribute, subManager: subManager, subKeyManager: subKeyManager, subValueManager: subValueManager, isSerializedRequired: isSerializerRequired)
         {
            _isRequired = true
         };
      }

      /// <summary>
      /// Rebuilds the member list in place, so managers that already share this list see the new
      /// members. DeclaredOnly keeps inherited members out; they arrive instead through a single
      /// base-class member.
      /// </summary>
      private static void UpdateSerializationManagers(Type type, List<SerializationManager> listManagers, bool generateSchema)
      {
         CPMemberAttribute attribute;

         listManagers.Clear();

         //we are going to iterate the CPMemberAttribute of SM object
         var cpContract = Attribute.GetCustomAttribute(type, typeof(CPDataContractAttribute), false) as CPDataContractAttribute;

         if (cpContract != null)
         {
            foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
               attribute = GetCPMemberAttribute(type, prop);

               if (attribute != null)
                  listManagers.Add(CreateFromMemberInfo(attribute, prop, generateSchema));
            }

            //we are going to iterate the CPMemberAttribute of SM object
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
               attribute = GetCPMemberAttribute(type, field);

               if (attribute != null)
                  listManagers.Add(CreateFromMemberInfo(attribute, field, generateSchema));
            }

            // A base other than object adds either the Version member of a versioned base or one
            // member carrying the base contract's data.
            Type baseType = type.BaseType;
            if (baseType != null && baseType != typeof(object))
            {
               //if the data contract has a CurrentVersionValue we have to check the field version if exists
               if (baseType == typeof(BaseVersionedData) || baseType == typeof(BaseVersionedDataAutoMember))
               {
                  System.Reflection.PropertyInfo field = type.GetProperty("Version", BindingFlags.Instance | BindingFlags.Public);

                  attribute = GetCPMemberAttribute(type, field);

                  if (attribute != null)
                     listManagers.Add(CreateFromMemberInfo(attribute, field, generateSchema, GetVersion(type, VersionFieldName).GetValueOrDefault()));
               }
               else
               {
                  // A base contract becomes one member named "_Base" with key 254 and JSON key
                  // "SUPER" that copies the base manager; a base without a contract adds nothing.
                  SerializationManager smClass = CreateFromCPContractType(baseType, generateSchema);
                  if (smClass != null) listManagers.Add(new SerializationManager(BaseTypeMemberName, baseType, BaseTypeAttribute, copyFrom: smClass));
               }
            }
            // Byte-key contracts sort members by Key, which puts the base member with key 254 near
            // the end. Otherwise the member with JsonKey "V" comes first and the rest follow
            // culture-sensitive string order, so "V", "SUPER", "Age", "name" becomes "V", "Age",
            // "name", "SUPER".
            if (cpContract.AllowByteKeySerialization)
            {
               listManagers.Sort((s1, s2) => s1.Key.CompareTo(s2.Key));
            }
            else
            {
               listManagers.Sort((s1, s2) =>
               {
                  var s1IsVersion = s1.JsonKey == "V";
                  var s2IsVersion = s2.JsonKey == "V";
                  if (s1IsVersion && !s2IsVersion)
                     return -1;
                  if (s2IsVersion && !s1IsVersion)
                     return 1;
                  return s1.JsonKey.CompareTo(s2.JsonKey);
               });
            }
         }
      }

      /// <summary>
      /// Prefixes of member IDs in XML documentation files: T for types, F for fields, P for
      /// properties.
      /// </summary>
      private const string CodeCommentsMemberNameType = "T";
      private const string CodeCommentsMemberNameField = "F";
      private const string CodeCommentsMemberNameProperty = "P";
      private const string BaseTypeMemberName = "_Base";

      /// <summary>
      /// Looks beside the assembly for a file with the extension replaced by ".XML", so
      /// "bin/Lib.dll" gives "bin/Lib.XML"; returns null when no such file exists, and reloads the
      /// file on each call.
      /// </summary>
      private static XmlDocument LoadCodeComments(Type type)
      {
         var assemblyLocation = Assembly.GetAssembly(type).Location;

         int extensionLocation = assemblyLocation.LastIndexOf(".");

         string xmlPath =$"{(extensionLocation > 0 ? assemblyLocation.Substring(0, extensionLocation) : assemblyLocation)}.XML";

         XmlDocument xmlDocument = null;
         if (File.Exists(xmlPath))
         {
            xmlDocument = new XmlDocument();
            xmlDocument.Load(xmlPath);
         }

         return xmlDocument;
      }
      /// <summary>
      /// Reads a public field by name with a null target, so a static field is expected; returns
      /// null when the field or its value is missing, and Convert.ToByte throws for values above
      /// 255.
      /// </summary>
      private static byte? GetVersion(Type type, string versionName = "CurrentVersionValue")
      {
         byte? currentVersion = null;
         FieldInfo fieldInfo = type.GetField(versionName);

         if (fieldInfo != null)
         {
            object version = fieldInfo.GetValue(null);
            if (version != null) currentVersion = Convert.ToByte(version);
         }

         return currentVersion;

      }
      /// <summary>
      /// Manage an object that was cast to Enum/Enum? to be pure integer depending on its number of bytes in memory.
      /// </summary>
      /// <param name="type">The type to use.</param>
      /// <returns>Object either still boxed in the enum or converted in int.</returns>
      private static object ConvertToIntegerType(Type type, object value)
      {

         // SetValue calls this when the manager's type differs from the member's declared type, as
         // with a TypeOverride; Type.GetTypeCode gives an enum's underlying code, so a value for a
         // short-backed enum becomes a boxed short.
         Type nonNullableType = Nullable.GetUnderlyingType(type);
         bool isNullableType = nonNullableType != null;
         if (value == null)
         {
            return isNullableType ? (byte?)null : (byte)0;
         }
         if (!isNullableType) nonNullableType = type;
         switch (Type.GetTypeCode(nonNullableType))
         {
            case TypeCode.Byte: return Convert.ToByte(value);
            case TypeCode.SByte: return Convert.ToSByte(value);
            case TypeCode.Char: return Convert.ToChar(value);
            case TypeCode.Int16: return Convert.ToInt16(value);
            case TypeCode.UInt16: return Convert.ToUInt16(value);
            case TypeCode.Int32: return Convert.ToInt32(value);
            case TypeCode.UInt32: return Convert.ToUInt32(value);
            case TypeCode.Int64: return Convert.ToInt64(value);
            case TypeCode.UInt64: return Convert.ToUInt64(value);
            default:
               throw new NotImplementedException("Type overriding is only implemented for integer types.");
         }
      }

      //before calling this method make sure the interface IJsonSerializer recommends the serializer
      public JsonObject GetDataDefinition(bool useList = false)
      {
         if (_nonNullableType.IsEnum)
            return GetDataDefinitionForEnum();

         return GetDataDefinitionForCpContract(useList);
      }

      /// <summary>
      /// Needs a manager made by CreateFromMemberInfo, since the accessor is built from _memberInfo
      /// on the first call and reused afterwards.
      /// </summary>
      public object GetValue(object instance)
      {
         if (_propertyGetter == null)
         {
            if (_memberInfo is PropertyInfo property) _propertyGetter = new ReflectionMemberInfo(property).GetValue;
            else _propertyGetter = new ReflectionMemberInfo((FieldInfo)_memberInfo).GetValue;
         }

         return _propertyGetter(instance);
      }

      public void SetValue(object instance, object value)
      {
         if (_propertySetter == null)
         {
            if (_memberInfo is PropertyInfo property) _propertySetter = new ReflectionMemberInfo(property).SetValue;
            else _propertySetter = new ReflectionMemberInfo((FieldInfo)_memberInfo).SetValue;
         }

         // When the manager's type differs from the declared property or field type, the value is
         // converted to that declared integer type before it is stored.
         if (_memberInfo is PropertyInfo propInfo)
         {
            Type propType = propInfo.PropertyType;
            if (propType != _type)
               value = ConvertToIntegerType(propType, value);
         }
         else
         {
            FieldInfo fieldInfo = (FieldInfo)_memberInfo;
            Type fieldType = fieldInfo.FieldType;
            if (fieldInfo.FieldType != _type) value = ConvertToIntegerType(fieldType, value);
         }


         _propertySetter(instance, value);
      }

      /// <summary>
      /// Writes the enum as name, a map from each member name to its value as a long, the storage
      /// type as the lowercased underlying type name such as "int32", and the flags marker.
      /// </summary>
      private JsonObject GetDataDefinitionForEnum()
      {
         XmlDocument xmlDocument = LoadCodeComments(_nonNullableType);

         string typeAsString = Enum.GetUnderlyingType(_nonNullableType).Name;
         string[] arrayNames = Enum.GetNames(_nonNullableType);
         int numNames = arrayNames.Length;
         var listValues = new Dictionary<string, JsonObject>(2 * numNames + 1);

         typeAsString = typeAsString.Replace("System.", "").ToLower();

         foreach (string name in arrayNames)
         {
            object value = Enum.Parse(_nonNullableType, name);

            listValues[name] = new JsonObject(Convert.ToInt64(value));
         }

         string description;
         IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>
         {
            { DefinitionClassName, new JsonObject(_nonNullableType.Name) },
            { DefinitionEnumValues, new JsonObject(listValues) },
            { DefinitionEnumStorageType, new JsonObject(typeAsString) },
            { DefinitiionFieldsIsFlags, new JsonObject(Attribute.GetCustomAttribute(_nonNullableType, typeof(FlagsAttribute)) != null) }
         };
         description = GetCodeComments(xmlDocument, true);
         if (!string.IsNullOrEmpty(description)) dictionary["description"] = new JsonObject(description);

         return new JsonObject(dictionary);
      }

      /// <summary>
      /// Returns null unless schema generation is allowed and either the list form is requested or
      /// byte keys are allowed. Members go either into a list in sorted order or into a map keyed
      /// by byte Key, where two members with the same Key make Dictionary.Add throw.
      /// </summary>
      private JsonObject GetDataDefinitionForCpContract(bool useList)
      {
         if (!(useList || AllowByteKeySerialization) || !AllowSchemaGeneration)
            return null;

         int numMembers = CountMemberManagers;
         XmlDocument xmlDocument = LoadCodeComments(_nonNullableType);

         string description;
         IDictionary<string, JsonObject> mainDictionary = new Dictionary<string, JsonObject>
         {
            { DefinitionClassAllowByteKey, new JsonObject(AllowByteKeySerialization) },
            { DefinitionClassName, new JsonObject(_nonNullableType.Name) },
            { DefinitionClassKey, new JsonObject((long)_classKey) },
         };
         // The base class and interfaces are named only when they carry the contract attribute
         // themselves.
         var baseClass = _type.BaseType;
         if (baseClass != null && GetCPContractAttribute(baseClass) != null) mainDictionary[DefinitionClassBaseClass] = new JsonObject(baseClass.GetCSharpTypeName(true));

         var interfaces = _type.GetInterfaces().Where(t => GetCPContractAttribute(t) != null).Select(t => new JsonObject(t.GetCSharpTypeName(true))).ToList();
         if (interfaces.Count > 0) mainDictionary[DefinitionClassListInterfaces] = new JsonObject((IList<JsonObject>)interfaces);

         List<JsonObject> memberList = null;
         IDictionary<byte, JsonObject> memberDictionary = null;
         if (useList)
         {
            memberList = new List<JsonObject>(numMembers);
            mainDictionary[DefinitionClassMembers] = new JsonObject((IList<JsonObject>)memberList);
         }
         else
         {
            memberDictionary = new Dictionary<byte, JsonObject>(numMembers);
            mainDictionary[DefinitionClassMembers] = new JsonObject(memberDictionary);
         }

         description = GetCodeComments(xmlDocument, true);
         if (!string.IsNullOrEmpty(description)) mainDictionary["description"] = new JsonObject(description);

         SerializationManager smMember;
         byte version = 0;
         for (int memberIndex = 0; memberIndex < numMembers; memberIndex++)
         {
            smMember = ListMemberManagers[memberIndex];

            // Members that are used only for ProtoBuf are left out of the definition.
            if (!smMember.IsByteKeyUsed && !smMember.IsJsonUsed)
               continue;

            // The base member has no entry of its own in the documentation file, so it gets an
            // empty description.
            if (smMember.Key != BaseTypeAttribute.Key && smMember.JsonKey != "SUPER") description = smMember.GetCodeComments(xmlDocument, false);
            else description = string.Empty;

            JsonObject memberDefinition = smMember.Serializer.GetDataDefinition(smMember, false, description);

            memberDictionary?.Add(smMember.Key, memberDefinition);
            memberList?.Add(memberDefinition);

            // The class version comes from a member with key 0 or JSON key "V" and a nonzero
            // version; if several match, the last in member order wins.
            if ((smMember.Key == 0 || smMember.JsonKey == "V") && smMember.CurrentVersion > 0) version = smMember.CurrentVersion;
         }

         if (version > 0) mainDictionary[DefinitionClassVersion] = new JsonObject((long)version);

         return new JsonObject(mainDictionary);
      }

      /// <summary>
      /// Narrows the attribute ranges to what the type can hold and sets a default when none was
      /// given; a byte member with Min -5 and Max 1000 ends up with 0 to 255 and default (byte)0.
      /// Enums use their underlying type.
      /// </summary>
      private void FinalizeMembers()
      {
         bool isNullable = !_type.Equals(_nonNullableType);
         var typeCode = Type.GetTypeCode(_nonNullableType.IsEnum ? Enum.GetUnderlyingType(_nonNullableType) : _nonNullableType);

         switch (typeCode)
         {
            case TypeCode.Boolean:
               if (!_hasDefault) _default = false;

               break;
            case TypeCode.Byte:

               _min = Math.Max(_min, 0);
               _max = Math.Min(_max, byte.MaxValue);
               if (!_hasDefault) _default = (byte)0;

               break;
            case TypeCode.SByte:

               _min = Math.Max(_min, sbyte.MinValue);
               _max = Math.Min(_max, (ulong)sbyte.MaxValue);
               if (!_hasDefault) _default = (sbyte)0;

               break;
            case TypeCode.Int16:

               _min = Math.Max(_min, short.MinValue);
               _max = Math.Min(_max, (ulong)short.MaxValue);
               if (!_hasDefault) _default = (short)0;

               break;
            case TypeCode.UInt16:

               _min = Math.Max(_min, ushort.MinValue);
               _max = Math.Min(_max, ushort.MaxValue);
               if (!_hasDefault) _default = (ushort)0;

               break;
            case TypeCode.Int32:

               _min = Math.Max(_min, int.MinValue);
               _max = Math.Min(_max, int.MaxValue);
               if (!_hasDefault) _default = 0;

               break;
            case TypeCode.UInt32:

               _min = Math.Max(_min, uint.MinValue);
               _max = Math.Min(_max, uint.MaxValue);
               if (!_hasDefault) _default = 0U;

               break;
            case TypeCode.Int64:

               _min = Math.Max(_min, long.MinValue);
               _max = Math.Min(_max, long.MaxValue);
               if (!_hasDefault) _default = 0L;

               break;
            case TypeCode.UInt64:

               // Only the lower bound is raised to 0; the upper bound keeps the attribute's value,
               // up to ulong.MaxValue.
               _min = Math.Max(_min, 0);
               if (!_hasDefault) _default = 0UL;

               break;
            case TypeCode.Single:

               _minDouble = Math.Max(_minDouble, float.MinValue);
               _maxDouble = Math.Min(_maxDouble, float.MaxValue);
               if (!_hasDefault) _default = (float)0;

               break;
            case TypeCode.Double:
               _minDouble = Math.Max(_minDouble, double.MinValue);
               _maxDouble = Math.Min(_maxDouble, double.MaxValue);
               if (!_hasDefault) _default = (double)0;

               break;

            case TypeCode.DateTime:

               if (!_hasDefault) _default = new DateTime();

               break;
            case TypeCode.String:

               if (!_hasDefault)
               {
                  if (_isNullable) _default = null;
                  else _default = string.Empty;
               }

               break;
            // Non-nullable structs without a default get a default-constructed instance; a struct
            // that has a default falls through to the later branches. Collections get a lower
            // bound of at least 0, and any other type looks up its parameterless constructor.
            case TypeCode.Object:
               if (!_hasDefault && _type.IsValueType && _nonNullableType == _type)
               {
                  _default = Activator.CreateInstance(_nonNullableType);
               }
               else if (IsList(_type) || IsDictionary(_type))
               {
                  _min = Math.Max(_min, 0L);
               }
               else
               {
                  _constructor = _type.GetConstructor(Type.EmptyTypes);
               }
               break;
            default:
               throw new NotImplementedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "TypeCode {0} is currently not implemented.", typeCode));
         }

         // For value types, nullability follows the declared type rather than the attribute, and a
         // nullable type without a default gets null; strings and objects keep the attribute's
         // setting.
         if (typeCode != TypeCode.String && typeCode != TypeCode.Object)
         {
            _isNullable = isNullable;
            if (isNullable && !_hasDefault) _default = null;
         }
      }

      /// <summary>
      /// Builds a documentation ID such as "P:Ns.Person.Name" and returns the matching member's
      /// InnerXml, tags such as summary included; returns null when there is no document or no
      /// matching entry.
      /// </summary>
      private string GetCodeComments(XmlDocument xmlDocument, bool classLevel)
      {
         string description = null;
         if (xmlDocument != null)
         {
            string memberName;
            if (classLevel) memberName = CodeCommentsMemberNameType + ":" + _type.FullName;
            else if (IsProperty) memberName = $"{CodeCommentsMemberNameProperty}:{_memberInfo.DeclaringType.FullName}.{_memberInfo.Name}";
            else memberName = $"{CodeCommentsMemberNameField}:{_memberInfo.DeclaringType.FullName}.{_memberInfo.Name}";

            XmlNode node = xmlDocument.SelectSingleNode("//member[@name='" + memberName + "']");

            if (node != null) description = node.InnerXml;

         }
         return description;
      }
   }
}
