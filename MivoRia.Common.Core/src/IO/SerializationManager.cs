using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO.Serializers;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Manages the serialization and deserialization for a particular type.
    /// </summary>
    public class SerializationManager
    {
        #region Constants

        /// <summary>
        /// The definition uses this field for names that can be used in place of the regular class/member name.
        /// </summary>
        public const string DefinitionFieldAlternateNames = "alternateNames";

        /// <summary>
        /// The definition uses this field for byte keys.
        /// </summary>
        public const string DefinitionFieldByteKey = "byteKey";

        /// <summary>
        /// The definition uses this field for default values.
        /// </summary>
        public const string DefinitionFieldDefault = "default";

        /// <summary>
        /// The definition uses this field for descriptions.
        /// </summary>
        public const string DefinitionFieldDescription = "description";

        /// <summary>
        /// The definition uses this field for enum isFlags.
        /// </summary>
        public const string DefinitiionFieldsIsFlags = "isFlags";

        /// <summary>
        /// The definition uses this field for inheriting.
        /// </summary>
        public const string DefinitionFieldIsInheriting = "isInheriting";

        /// <summary>
        /// The definition uses this field for checking if the value is nullable.
        /// </summary>
        public const string DefinitionFieldIsNullable = "isNullable";

        /// <summary>
        /// The definition uses this field for checking if the value is required.
        /// </summary>
        public const string DefinitionFieldIsRequired = "isRequired";

        /// <summary>
        /// The definition uses this field for defining the max value.
        /// </summary>
        public const string DefinitionFieldMax = "max";

        /// <summary>
        /// The definition uses this field for defining the min value.
        /// </summary>
        public const string DefinitionFieldMin = "min";

        /// <summary>
        /// The definition uses this field for providing a list of json objects, where at most one of them can be present in the object.
        /// </summary>
        public const string DefinitionFieldsOneOf = "oneof";

        /// <summary>
        /// The definition uses this field for string keys.
        /// </summary>
        public const string DefinitionFieldStringKey = "stringKey";

        /// <summary>
        /// The definition uses this field for sub types.
        /// </summary>
        public const string DefinitionFieldSubType = "subType";

        /// <summary>
        /// The definition uses this field for sub type keys.
        /// </summary>
        public const string DefinitionFieldSubTypeKey = "subTypeKey";

        /// <summary>
        /// The definition uses this field for sub type values.
        /// </summary>
        public const string DefinitionFieldSubTypeValue = "subTypeValue";

        /// <summary>
        /// The definition uses this field for types.
        /// </summary>
        public const string DefinitionFieldType = "type";

        /// <summary>
        /// The definition type array.
        /// </summary>
        public const string DefinitionTypeArray = "array";

        /// <summary>
        /// The definition type bool.
        /// </summary>
        public const string DefinitionTypeBool = "bool";

        /// <summary>
        /// The definition type binary.
        /// </summary>
        public const string DefinitionTypeBinary = "binary";

        /// <summary>
        /// The definition type datetime.
        /// </summary>
        public const string DefinitionTypeDateTime = "datetime";

        /// <summary>
        /// The definition type dictionay.
        /// </summary>
        public const string DefinitionTypeDictionary = "map";

        /// <summary>
        /// The definition type float.
        /// </summary>
        public const string DefinitionTypeFloat = "float";

        /// <summary>
        /// The definition type int.
        /// </summary>
        public const string DefinitionTypeInteger = "integer";

        /// <summary>
        /// The definition IPAddress type.
        /// </summary>
        public const string DefinitionTypeIPAddress = "ip address";

        /// <summary>
        /// The definition type JsonObject.
        /// </summary>
        public const string DefinitionTypeJsonObject = "json";

        /// <summary>
        /// The definition type string.
        /// </summary>
        public const string DefinitionTypeString = "string";

        /// <summary>
        /// The definition type timespan.
        /// </summary>
        public const string DefinitionTypeTimeSpan = "timespan";

        /// <summary>
        /// The definition alternate class name value.
        /// </summary>
        public const string DefintionAlternateClassName = "ClassName";

        /// <summary>
        /// The minimum value for a byte.
        /// </summary>
        public const string DefinitionMinByte = "byte.min";

        /// <summary>
        /// The minimum value for a short.
        /// </summary>
        public const string DefinitionMinShort = "short.min";

        /// <summary>
        /// The minimum value for an int.
        /// </summary>
        public const string DefinitionMinInt = "int.min";

        /// <summary>
        /// The minimum value for a long.
        /// </summary>
        public const string DefinitionMinLong = "long.min";

        /// <summary>
        /// The maximum value for a byte.
        /// </summary>
        public const string DefinitionMaxByte = "byte.max";

        /// <summary>
        /// The maximum value for a short.
        /// </summary>
        public const string DefinitionMaxShort = "short.max";

        /// <summary>
        /// The maximum value for a ushort.
        /// </summary>
        public const string DefinitionMaxUShort = "ushort.max";

        /// <summary>
        /// The maximum value for an int.
        /// </summary>
        public const string DefinitionMaxInt = "int.max";

        /// <summary>
        /// The maximum value for a uint.
        /// </summary>
        public const string DefinitionMaxUInt = "uint.max";

        /// <summary>
        /// The maximum value for a long.
        /// </summary>
        public const string DefinitionMaxLong = "long.max";

        /// <summary>
        /// The maximum value for a ulong.
        /// </summary>
        public const string DefinitionMaxULong = "ulong.max";

        /// <summary>
        /// The smallest value for a double.
        /// </summary>
        public const string DefinitionMinDouble = "double.min";

        /// <summary>
        /// The largest value for a double.
        /// </summary>
        public const string DefinitionMaxDouble = "double.max";

        /// <summary>
        /// The smallest value for a float.
        /// </summary>
        public const string DefinitionMinFloat = "float.min";

        /// <summary>
        /// The largest value for a float.
        /// </summary>
        public const string DefinitionMaxFloat = "float.max";

        /// <summary>
        /// The definition class allow byte key serialization value.
        /// </summary>
        public const string DefinitionClassAllowByteKey = "allowByteKeySerialization";

        /// <summary>
        /// The definition class base class value.
        /// </summary>
        public const string DefinitionClassBaseClass = "baseClass";

        /// <summary>
        /// The definition class description value.
        /// </summary>
        public const string DefinitionClassDescription = "description";

        /// <summary>
        /// The definition class key.
        /// </summary>
        public const string DefinitionClassKey = "key";

        /// <summary>
        /// The definition class list interfaces value.
        /// </summary>
        public const string DefinitionClassListInterfaces = "interfaces";

        /// <summary>
        /// The definition class name.
        /// </summary>
        public const string DefinitionClassName = "name";

        /// <summary>
        /// The definition class member value.
        /// </summary>
        public const string DefinitionClassMembers = "members";

        /// <summary>
        /// The definition enum values.
        /// </summary>
        public const string DefinitionEnumValues = "values";

        /// <summary>
        /// The definition enum flags.
        /// </summary>
        public const string DefinitionEnumIsFlags = "isFlags";

        /// <summary>
        /// The definition enum storage type
        /// </summary>
        public const string DefinitionEnumStorageType = "subtype";

        /// <summary>
        /// The definition class version.
        /// </summary>
        public const string DefinitionClassVersion = "version";

        private const string VersionFieldName = "CurrentVersionValue";

        private const string CodeCommentsMemberNameType = "T";

        private const string CodeCommentsMemberNameField = "F";

        private const string CodeCommentsMemberNameProperty = "P";

        private const string BaseTypeMemberName = "_Base";

        /// <summary>
        /// The first serializer that can handle a manager is used, so the order in this array is
        /// significant.
        /// </summary>
        private static readonly IJsonSerializer[] Serializers =
        {
            new JsonSerializerBool(), new JsonSerializerBoolNullable(),
            new JsonSerializerInteger(), new JsonSerializerIntegerNullable(),
            new JsonSerializerDouble(), new JsonSerializerDoubleNullable(),
            new JsonSerializerDateTime(), new JsonSerializerDateTimeNullable(),
            new JsonSerializerIPAddress(),
            new JsonSerializerJsonObject(),
            new JsonSerializerString(),
            new JsonSerializerTimeSpan(), new JsonSerializerTimeSpanNullable(),
            new JsonSerializerEnum(), new JsonSerializerEnumNullable(),
            new JsonSerializerBinary(),
            new JsonSerializerCPContract(),
            new JsonSerializerDictionaryWithStringKey(),
            new JsonSerializerDictionaryAsList(),
            new JsonSerializerArray()
        };

        /// <summary>
        /// The pseudo-member that stands for a CP contract base class. It uses byte key 0xfe and
        /// JSON key "SUPER", and schema generation skips comments for it.
        /// </summary>
        private static readonly CPMemberAttribute BaseTypeAttribute = new CPMemberAttribute { Key = 0xfe, JsonKey = "SUPER", IsRequired = true, IsNullable = false, };

        private static readonly CPMemberAttribute EnumAttribute = new CPMemberAttribute { IsRequired = true, };

        /// <summary>
        /// The starting range for contract types. Max is limited to long.MaxValue so that the
        /// signed and unsigned bounds are symmetric.
        /// </summary>
        private static readonly CPMemberAttribute TypeAttribute = new CPMemberAttribute
        {
            Min = long.MinValue,
            Max = (ulong)long.MaxValue,
            MinDouble = double.MinValue,
            MaxDouble = double.MaxValue,
        };

        /// <summary>
        /// Applied to list elements and dictionary keys and values that have no special $Key or
        /// $Value attribute.
        /// </summary>
        private static readonly CPMemberAttribute GenericTypeAttribute = new CPMemberAttribute
            { IsNullable = false, IsRequired = true, };

        /// <summary>
        /// These caches are shared across threads and guarded by _lockObject. Each one stops
        /// growing at short.MaxValue entries, and after that lookups rebuild the value every time.
        /// </summary>
        private static IDictionary<Type, SerializationManager> _dictionaryManager = new Dictionary<Type, SerializationManager>();

        private static IDictionary<ushort, SerializationManager> _dictionaryManagerByKey = new Dictionary<ushort, SerializationManager>();

        private static IDictionary<Type, CPDataContractAttribute> _dictionaryHasCPContract = new Dictionary<Type, CPDataContractAttribute>();

        private static object _lockObject = new object();

        #endregion

        #region Fields

        private Action<object, object> _propertySetter;

        private bool _hasDefault;

        private bool _isFlags;

        private bool _isNullable;

        private bool _isRequired;

        private ConstructorInfo _constructor;

        private Func<object, object> _propertyGetter;

        private MemberInfo _memberInfo;

        private object _default;

        private long _min = long.MinValue;

        private ulong _max = ulong.MaxValue;

        private double _minDouble = double.MinValue;

        private double _maxDouble = double.MaxValue;

        private IJsonSerializer _serializer;

        private SerializationManager _subManager;

        private SerializationManager _subKeyManager;

        private SerializationManager _subValueManager;

        private ushort _classKey;

        private byte _key;

        private string _name;

        private Type _nonNullableType;

        private Type _type;

        #endregion

        #region Constructors and Disposer

        /// <summary>
        /// Builds a manager for one type or member. It copies the attribute's settings, takes
        /// shared structure from copyFrom, lets the explicit sub and member managers override it,
        /// validates SerializeDictionaryValues, picks the first serializer that accepts it, and
        /// then finalizes ranges and defaults.
        /// </summary>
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
            bool isSerializedRequired = true)
        {
            _name = name;
            _type = type;
            // For Nullable<T> this holds T. For every other type it is the type itself.
            _nonNullableType = Nullable.GetUnderlyingType(_type) ?? _type;
            _key = attr.Key;
            _hasDefault = attr.HasDefaultValue;
            _default = attr.DefaultValue;
            _isNullable = attr.IsNullable;
            // IsTypeOverrideFlags forces flags behaviour. Otherwise the enum's own FlagsAttribute
            // decides.
            _isFlags = attr.IsTypeOverrideFlags || (_nonNullableType.IsEnum && Attribute.GetCustomAttribute(_nonNullableType, typeof(FlagsAttribute)) != null);
            _isRequired = attr.IsRequired;
            _min = attr.Min;
            _max = attr.Max;
            _minDouble = attr.MinDouble;
            _maxDouble = attr.MaxDouble;
            // When no JsonKey is given, the JSON key falls back to the member or type name.
            JsonKey = attr.JsonKey ?? name;
            JsonDateFormat = attr.GetJsonDateFormat();
            // The class key starts as the attribute key. copyFrom or an object initializer may
            // replace it later.
            _classKey = attr.Key;
            SerializeDictionaryValues = attr.SerializeDictionaryValues;
            // A nonzero override, such as the versioned-data Version member, takes precedence over
            // the attribute's version.
            CurrentVersion = currentVersionOverride == 0 ? attr.CurrentVersion : currentVersionOverride;
            UsageFlags = attr.UsageFlags;

            // copyFrom must be applied before the explicit arguments, so that a non-null explicit
            // sub manager or member list overrides the copied one.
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

            if (subManager != null)
            {
                _subManager = subManager;
            }

            if (subKeyManager != null)
            {
                _subKeyManager = subKeyManager;
            }

            if (subValueManager != null)
            {
                _subValueManager = subValueManager;
            }

            if (listMemberManagers != null)
            {
                ListMemberManagers = listMemberManagers;
            }

            if (listSubClasses != null)
            {
                ListSubclasses = listSubClasses;
            }

            var declaringTypeName = declaringType != null ? ObjectUtility.GetCSharpTypeName(declaringType, true) : null;

            // When SerializeDictionaryValues is set, the named public property on the value type
            // must exist and must have exactly the key's type. The dictionary's key and value sub
            // managers must already be set by this point.
            if (!string.IsNullOrEmpty(SerializeDictionaryValues) && IsDictionary(type))
            {
                var valueProperty = _subValueManager.Type.GetProperty(SerializeDictionaryValues, BindingFlags.Instance | BindingFlags.Public);

                if (valueProperty == null)
                {
                    throw new CPDataSerializerException((declaringTypeName ?? " < unknown > ") + "." + name + " is using SerializeDictionaryValues but it doesn't point to the dictionary value's public property.");
                }

                if (valueProperty.PropertyType != _subKeyManager.Type)
                {
                    throw new CPDataSerializerException((declaringTypeName ?? " < unknown > ") + "." + name + " is using SerializeDictionaryValues but the property type does not match the key's type.");
                }
            }

            // The order of Serializers matters. The first serializer whose CanHandle accepts this
            // manager wins, so a more specific serializer must come before a broader one.
            foreach (var serializer in Serializers)
            {
                if (serializer.CanHandle(this))
                {
                    _serializer = serializer;
                    break;
                }
            }

            // Members used only for protobuf pass isSerializedRequired = false, so they may end up
            // with no JSON serializer instead of throwing.
            if (_serializer == null && isSerializedRequired)
            {
                throw new CPDataSerializerException(string.Format(
                    "Unable to find an appropriate serializer for {0} declared in {1}.{2} (key = {3})",
                    ObjectUtility.GetCSharpTypeName(type, true),
                    declaringTypeName ?? "<unknown>",
                    name,
                    _key));
            }

            // This runs last because it reads _type, _hasDefault and _isNullable, which are set
            // above.
            FinalizeMembers();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether we should use byte key serialization for this type.
        /// </summary>
        public bool AllowByteKeySerialization { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to allow schema generation for this type.
        /// </summary>
        public bool AllowSchemaGeneration { get; set; }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public ushort ClassKey { get { return _classKey; } }

        /// <summary>
        /// Gets the number of member managers.
        /// </summary>
        public int CountMemberManagers { get { return ListMemberManagers?.Count ?? 0; } }

        /// <summary>
        /// Gets the current version of the serialized structure.
        /// </summary>
        public byte CurrentVersion { get; }

        /// <summary>
        /// Gets the default.
        /// </summary>
        public object Default { get { return _default; } }

        /// <summary>
        /// Gets a value indicating whether a default value was provided.
        /// </summary>
        public bool HasDefault { get { return _hasDefault; } }

        /// <summary>
        /// Gets a value indicating whether this type has data contract subclasses, and they are being used.
        /// </summary>
        public bool HasDataContractSubclasses { get { return ListSubclasses?.Count > 0; } }

        /// <summary>
        /// Gets a value indicating whether this is a flags enum.
        /// </summary>
        public bool IsFlags { get { return _isFlags; } }

        /// <summary>
        /// Gets a value indicating whether this type is nullable.
        /// </summary>
        public bool IsNullable { get { return _isNullable; } }

        /// <summary>
        /// Gets a value indicating whether the property represents the serialization manager.
        /// </summary>
        public bool IsProperty
        {
            get
            {
                // True only when the member is a property. Fields and type-level managers return
                // false.
                return _memberInfo != null && _memberInfo is PropertyInfo;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a value is required.
        /// </summary>
        public bool IsRequired { get { return _isRequired; } }

        /// <summary>
        /// Gets a value indicating whether the byte key is being used.
        /// </summary>
        public bool IsByteKeyUsed
        {
            get
            {
                // Usage.Always passes the check on its own. Otherwise the ByteKey bit must be set.
                return UsageFlags == CPMemberAttribute.Usage.Always || (UsageFlags & CPMemberAttribute.Usage.ByteKey) > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether json is being used.
        /// </summary>
        public bool IsJsonUsed
        {
            get
            {
                return UsageFlags == CPMemberAttribute.Usage.Always || (UsageFlags & CPMemberAttribute.Usage.Json) > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether protobuf is being used.
        /// </summary>
        public bool IsProtoBufUsed
        {
            get
            {
                return UsageFlags == CPMemberAttribute.Usage.Always || (UsageFlags & CPMemberAttribute.Usage.ProtoBuf) > 0;
            }
        }

        /// <summary>
        /// Gets the json key.
        /// </summary>
        public string JsonKey { get; private set; }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public byte Key { get { return _key; } }

        /// <summary>
        /// Gets the json date format
        /// </summary>
        public DateTimeUtility.Format? JsonDateFormat { get; private set; }

        /// <summary>
        /// Gets a list of member serialization managers.
        /// </summary>
        public List<SerializationManager> ListMemberManagers { get; private set; }

        /// <summary>
        /// Gets list of subclasses that can be serialized
        /// </summary>
        public List<SerializationManager> ListSubclasses { get; private set; }

        /// <summary>
        /// Gets the max value of the number. For doubles and floats, this is rounded up to the nearest long.
        /// </summary>
        public ulong Max { get { return _max; } }

        /// <summary>
        /// Gets the max as an int.
        /// </summary>
        public int MaxCount { get { return (int)Math.Min(_max, int.MaxValue); } }

        /// <summary>
        /// Gets the max double.
        /// </summary>
        public double MaxDouble { get { return _maxDouble; } }

        /// <summary>
        /// Gets the min value of the number. For doubles and floats, this is rounded down to the nearest long.
        /// </summary>
        public long Min { get { return _min; } }

        /// <summary>
        /// Gets the min double.
        /// </summary>
        public double MinDouble { get { return _minDouble; } }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Gets the underlying nonnullable type.
        /// </summary>
        public Type NonNullableType { get { return _nonNullableType; } }

        /// <summary>
        /// Gets the serialize dictionary values property name.
        /// </summary>
        public string SerializeDictionaryValues { get; }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        public IJsonSerializer Serializer { get { return _serializer; } }

        /// <summary>
        /// Gets the sub type serialization manager.
        /// </summary>
        public SerializationManager SubTypeManager { get { return _subManager; } }

        /// <summary>
        /// Gets the sub type key serialization manager.
        /// </summary>
        public SerializationManager SubTypeKeyManager { get { return _subKeyManager; } }

        /// <summary>
        /// Gets the sub type value serialization manager.
        /// </summary>
        public SerializationManager SubTypeValueManager { get { return _subValueManager; } }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public Type Type { get { return _type; } }

        /// <summary>
        /// Gets the usage order.
        /// </summary>
        public CPMemberAttribute.Usage UsageFlags { get; }

        #endregion

        #region Public methods

        /// <summary><para>Clears caches.</para></summary>
        public static void Clear()
        {
            // All three caches are cleared together under the lock, so a contract lookup never
            // outlives the managers built from it.
            lock (_lockObject)
            {
                _dictionaryHasCPContract.Clear();
                _dictionaryManager.Clear();
                _dictionaryManagerByKey.Clear();
            }
        }

        /// <summary><para>Creates sample code out of the using content.</para></summary>
        /// <param name="namespaceToUse">Name space to include.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <returns><para>sample code</para></returns>
        public static string CreateSerializationCode(string namespaceToUse, string assemblyName)
        {
            var attribute = new CPMemberAttribute{ IsRequired = true };
            var isUnitTest = namespaceToUse.Contains(".Test");
            var generator = new CodeBuilder();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // Matches only the simple assembly name, which is the part before the first comma of
            // FullName. If no assembly matches, the lookup throws below and the exception is
            // swallowed, so only the usings are returned.
            var assembly = Array.Find(assemblies, x =>
            {
                var name = x.FullName;
                var indexComma = name.IndexOf(',');
                return 0 < indexComma && name.Substring(0, indexComma).Equals(assemblyName);
            });

            generator.AddImport("System");
            generator.AddImport("System.Collections.Generic");
            generator.AddImport("System.IO");
            generator.AddImport("System.Linq");
            generator.AddImport("MivoRia.Common.Core.IO");
            generator.AddImport("MivoRia.Common.Core.Utility");
            generator.AddImport("MivoRia.Hawk.Common.CodeGen");

            try
            {
                var typePairs = assembly.GetTypes()
                    .Select(x => x)
                    .Where(t => (t.Namespace?.StartsWith(namespaceToUse) ?? false) && t.Namespace.Contains(".Test") == isUnitTest)
                    .Select(t => (t, Attribute.GetCustomAttribute(t, typeof(CPDataContractAttribute), false) as CPDataContractAttribute))
                    .Where(tuple => tuple.Item2 != null);

                // A type whose manager or code fails is skipped and the scan goes on with the next one.
                foreach (var tuple in typePairs)
                {
                    try
                    {
                        var manager = SerializationManager.CreateFromType(attribute, tuple.Item1);
                        manager._serializer.CreateDeserializationCode(manager, generator);
                        manager._serializer.CreateSerializationCode(manager, generator);
                    }
                    catch
                    { }
                }
            }
            catch
            { }

            var ret = new StringBuilder(string.Join("\n", generator.GetUsings().OrderBy(ns => ns).Select(ns => $"using {ns};")));

            foreach (var key in generator.GetKeys())
            {
                var index = key.LastIndexOf('.');
                var name = index > 0 ? key.Substring(0, index) : key;

                // Only code builders whose key, with the last dotted segment removed, lies in the
                // requested namespace are emitted.
                if (name.StartsWith(namespaceToUse))
                {
                    var codeStream = generator.GetCodeBuilder(key);
                    codeStream.WriteLine("#endregion");

                    // Each open block is closed, so that every emitted fragment has balanced
                    // braces.
                    while (codeStream.Indents > 0)
                    {
                        codeStream.EndBlock();
                    }

                    ret.AppendLine();
                    ret.Append(codeStream);
                }
            }

            return ret.ToString();
        }

        /// <summary>
        /// Serializes the given object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isByteKey">if set to <c>true</c> [is byte key].</param>
        /// <returns>
        /// serialized data encoded as a json object.
        /// </returns>
        public static JsonObject Serialize(object value, bool isByteKey)
        {
            var type = value.GetType();
            var attributeContract = new CPMemberAttribute { IsRequired = true };
            var manager = CreateFromType(attributeContract, type);
            return manager._serializer.Serialize(value, 1, isByteKey, manager);
        }

        /// <summary>
        /// Deserializes the json into an object.
        /// </summary>
        /// <typeparam name="T">type</typeparam>
        /// <param name="json">The json.</param>
        /// <returns>
        /// The deserialized object.
        /// </returns>
        public static T Deserialize<T>(JsonObject json)
        {
            var type = typeof(T);
            var attributeContract = new CPMemberAttribute { IsRequired = true };
            var manager = CreateFromType(attributeContract, type);
            var ret = manager._serializer.Deserialize(json, 1,  manager);
            return (T)ret;
        }

        /// <summary>
        /// Deserializes the json into an object.
        /// </summary>
        /// <typeparam name="T">type</typeparam>
        /// <param name="value">object to fill in</param>
        /// <param name="json">The json.</param>
        /// <returns>
        /// The deserialized object.
        /// </returns>
        public static T Deserialize<T>(T value, JsonObject json)
        {
            var type = typeof(T);
            var attributeContract = new CPMemberAttribute { IsRequired = true };
            // Fills the existing instance in place. When T is not a CP contract, the cast gives
            // null, nothing is deserialized and value is returned unchanged.
            var manager = CreateFromType(attributeContract, type);
            (manager._serializer as JsonSerializerCPContract)?.Deserialize(json, 1, manager, value);
            return value;
        }

        /// <summary>
        /// Creates a new serialization manager from the type.
        /// </summary>
        /// <param name="type">type</param>
        /// <param name="generateSchema">true to generate schema</param>
        /// <param name="declaringType">optional member type that is requesting the manager, set to null to leave at default</param>
        /// <returns>manager</returns>
        public static SerializationManager CreateFromCPContractType(Type type, bool generateSchema, Type declaringType = null)
        {
            // Returns null for any type without CPDataContractAttribute. Contract managers are
            // built once and cached per type and per class key.
            var attrContract = GetCPContractAttribute(type);
            SerializationManager ret = null;

            if (attrContract != null)
            {
                lock (_lockObject)
                {
                    // The whole build runs under the lock. Recursive calls for subclasses and
                    // members re-enter it on the same thread, which a Monitor allows.
                    if (!_dictionaryManager.TryGetValue(type, out ret))
                    {
                        // assemblies that only live on their own AppDomain will FileNotFoundException if we try to load them, so make sure it's a mivoria assembly
                        List<SerializationManager> listSubclasses = null;
                        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            // Only assemblies whose name starts with "MivoRia." are scanned. Per
                            // the existing comment, this avoids the FileNotFoundException raised
                            // by assemblies that live only on their own AppDomain. A type load
                            // failure in one assembly skips the rest of that assembly.
                            if (assembly.FullName.StartsWith("MivoRia."))
                            {
                                try
                                {
                                    foreach (var t in assembly.GetTypes())
                                    {
                                        // Every concrete type assignable to this one that is
                                        // itself a contract becomes a subclass manager. A
                                        // non-contract subclass yields null and is skipped.
                                        if (type != t && type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                                        {
                                            var subMan = CreateFromCPContractType(t, generateSchema, null);

                                            if (subMan != null)
                                            {
                                                if (listSubclasses == null)
                                                {
                                                    listSubclasses = new List<SerializationManager>();
                                                }
                                                listSubclasses.Add(subMan);
                                            }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                        }

                        List<SerializationManager> managerMembers = new List<SerializationManager>();

                        // The manager is created with an empty member list and cached before its
                        // members are filled in. A self-referencing or mutually referencing
                        // contract then finds this instance in the cache instead of recursing
                        // without end.
                        ret = new SerializationManager(
                            ObjectUtility.GetCSharpTypeName(type, true),
                            type,
                            TypeAttribute,
                            listMemberManagers: managerMembers,
                            listSubClasses: listSubclasses,
                            declaringType: declaringType,
                            currentVersionOverride: 0)
                        {
                            AllowByteKeySerialization = attrContract.AllowByteKeySerialization,
                            AllowSchemaGeneration = attrContract.AllowSchemaGeneration,
                            _classKey = attrContract.Key,
                        };

                        if (_dictionaryManager.Count < short.MaxValue)
                        {
                            // cache limitation in place
                            _dictionaryManager[type] = ret;
                            // Class keys are stored as ushort here, but GetByClassKey takes a
                            // byte, so only keys 0..255 can be found through it. A later type with
                            // the same key replaces the earlier entry.
                            _dictionaryManagerByKey[attrContract.Key] = ret;
                        }

                        // Fills managerMembers in place. The cached manager shares this list, so
                        // it sees the members once this returns.
                        UpdateSerializationManagers(type, managerMembers, generateSchema);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Creates a new serialization manager from the type.
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>manager</returns>
        public static SerializationManager CreateFromEnum(Type type)
        {
            if (type.IsEnum)
            {
                return new SerializationManager(
                    ObjectUtility.GetCSharpTypeName(type, true),
                    type,
                    EnumAttribute);
            }

            return null;
        }

        /// <summary>
        /// Returns the main CPMemberAttribute for a member, or null when there is none. Special
        /// attributes, named "$Key", "$Value" or paths like "$Value$Key", are attached to the main
        /// attribute as sub type key and value settings. Example: "$Value$Key" sets
        /// main.SubTypeValue.SubTypeKey.
        /// </summary>
        private static CPMemberAttribute GetCPMemberAttribute(Type type, MemberInfo memberInfo)
        {
            var attributes = memberInfo.GetCustomAttributes().Select(a => a as CPMemberAttribute).Where(a => a != null).ToArray();
            if (attributes.Length == 0)
            {
                // no attrib
                return null;
            }

            if (memberInfo is PropertyInfo property)
            {
                // A property needs both a getter and a setter. A field must be public.
                if (!property.CanRead)
                {
                    throw new CPDataSerializerException("The " + type.Name + "." + property.Name + " has the CPMember attribute but it cannot be read.");
                }
                if (!property.CanWrite)
                {
                    throw new CPDataSerializerException("The " + type.Name + "." + property.Name + " has the CPMember attribute but it cannot be written to.");
                }
            }
            else if (memberInfo is FieldInfo field)
            {
                if (!field.IsPublic)
                {
                    throw new CPDataSerializerException("The " + type.Name + "." + field.Name + " has the CPMember attribute but it is not public.");
                }
            }

            // The main attribute is the one that is not special. If the member has only special
            // attributes, it is rejected.
            var corePropertyAttribute = Array.Find(attributes, a => !a.IsSpecialAttribute);
            if (corePropertyAttribute == null)
            {
                throw new CPDataSerializerException("The " + type.Name + "." + memberInfo.Name + " property has special attributes but not a main CPMemberAttribute.");
            }

            var attribCount = attributes.Length;

            if (attribCount == 1)
            {
                return corePropertyAttribute;
            }

            var nameSet = new HashSet<string>();

            for (var i = 0; i < attribCount; ++i)
            {
                var attrib = attributes[i];
                var name = attrib.Name;
                // Names must be unique. A second unnamed attribute means two main attributes.
                if (!nameSet.Add(name))
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        throw new CPDataSerializerException("The " + type.Name + "." + memberInfo.Name + " property has more than one main CPMemberAttribute.");
                    }
                    else
                    {
                        throw new CPDataSerializerException("The " + type.Name + "." + memberInfo.Name + " property has more than one special CPMemberAttribute for " + name + ".");
                    }
                }

                if (!string.IsNullOrEmpty(name))
                {
                    if (name[0] != '$')
                    {
                        throw new CPDataSerializerException("The " + type.Name + "." + memberInfo.Name + " property has the an unknown special CPMemberAttribute with name=" + name + ".");
                    }

                    var parts = name.Split('$');
                    var partsCount = parts.Length;
                    var parentAttribute = corePropertyAttribute;

                    // The middle path segments walk or create intermediate sub attributes.
                    // Splitting "$Value$Key" gives an empty part, then "Value", then "Key", so
                    // only "Value" is walked here.
                    for (var j = 1; j < partsCount - 1; ++j)
                    {
                        var currentName = parts[j];
                        CPMemberAttribute createdSubAttribute;

                        if (currentName == "Key")
                        {
                            var currentSubAttribute = parentAttribute.SubTypeKey;
                            if (currentSubAttribute == null)
                            {
                                createdSubAttribute = new CPMemberAttribute { Name = "$Key" };
                                parentAttribute.SubTypeKey = createdSubAttribute;
                            }
                            else
                            {
                                createdSubAttribute = currentSubAttribute;
                            }
                        }
                        else if (currentName == "Value")
                        {
                            var currentSubAttribute = parentAttribute.SubTypeValue;
                            if (currentSubAttribute == null)
                            {
                                createdSubAttribute = new CPMemberAttribute { Name = "$Value" };
                                parentAttribute.SubTypeValue = createdSubAttribute;
                            }
                            else
                            {
                                createdSubAttribute = currentSubAttribute;
                            }
                        }
                        else
                        {
                            throw new CPDataSerializerException("The " + type.Name + "." + memberInfo.Name + " property has the an unknown special CPMemberAttribute with name=" + name + ".");
                        }

                        parentAttribute = createdSubAttribute;
                    }

                    // The final segment replaces any placeholder created earlier. Its nested
                    // SubTypeKey and SubTypeValue move over, so the order in which the attributes
                    // are declared does not matter.
                    if (parts[partsCount - 1] == "Key")
                    {
                        // make the CPMemberAttribute into the sub type key, preserve any existing sub types by moving them first
                        var subAttrib = parentAttribute.SubTypeKey;
                        if (subAttrib != null)
                        {
                            attrib.SubTypeKey = subAttrib.SubTypeKey;
                            attrib.SubTypeValue = subAttrib.SubTypeValue;
                        }
                        parentAttribute.SubTypeKey = attrib;
                    }
                    else if (parts[partsCount - 1] == "Value")
                    {
                        // make the CPMemberAttribute into the sub type value, preserve any existing sub types by moving them first
                        var subAttrib = parentAttribute.SubTypeValue;
                        if (subAttrib != null)
                        {
                            attrib.SubTypeKey = subAttrib.SubTypeKey;
                            attrib.SubTypeValue = subAttrib.SubTypeValue;
                        }
                        parentAttribute.SubTypeValue = attrib;
                    }
                    else
                    {
                        throw new CPDataSerializerException("The " + type.Name + "." + memberInfo.Name + " property has the an unknown special CPMemberAttribute with name=" + name + ".");
                    }
                }
            }

            return corePropertyAttribute;
        }

        /// <summary>
        /// List?
        /// </summary>
        /// <param name="type">type to check</param>
        /// <returns>true if it's a list, false if not</returns>
        internal static bool IsList(Type type)
        {
            // Byte arrays are excluded because they are handled as binary, not as lists. Only
            // List<> and IList<> generic definitions count as lists. Other generic collections do
            // not.
            return (type.IsArray && type.GetElementType() != typeof(byte)) ||
                (type.IsGenericType && (typeof(List<>).IsAssignableFrom(type.GetGenericTypeDefinition()) ||
                typeof(IList<>).IsAssignableFrom(type.GetGenericTypeDefinition())));
        }

        /// <summary>
        /// Dictionary?
        /// </summary>
        /// <param name="type">type to query</param>
        /// <returns>true if dictionary, false if not</returns>
        internal static bool IsDictionary(Type type)
        {
            // Only non-generic IDictionary counts. A type implementing just IDictionary<,> is not
            // treated as a dictionary.
            return typeof(IDictionary).IsAssignableFrom(type);
        }

        internal static SerializationManager GetByClassKey(byte classKey)
        {
            SerializationManager manager;
            lock (_lockObject)
            {
                if (!_dictionaryManagerByKey.TryGetValue(classKey, out manager))
                {
                    manager = null;
                }
            }
            return manager;
        }

        /// <summary>
        /// Gets a CPDataContractAttribute for the specified type.
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>
        /// attribute, if the type has one, null otherwise.
        /// </returns>
        internal static CPDataContractAttribute GetCPContractAttribute(Type type)
        {
            CPDataContractAttribute ret;
            lock (_lockObject)
            {
                if (!_dictionaryHasCPContract.TryGetValue(type, out ret))
                {
                    // The attribute is not inherited, so a subclass must declare its own. A null
                    // result is cached as well, to skip later reflection.
                    ret = Attribute.GetCustomAttribute(type, typeof(CPDataContractAttribute), false) as CPDataContractAttribute;
                    if (_dictionaryHasCPContract.Count < short.MaxValue)
                    {
                        _dictionaryHasCPContract[type] = ret;
                    }
                }
            }
            return ret;
        }

        private static SerializationManager CreateFromMemberInfo(CPMemberAttribute attribute, MemberInfo member, bool generateSchema, byte currentVersionOverride = 0)
        {
            Type type;
            if (member is PropertyInfo property)
            {
                type = property.PropertyType;
            }
            else
            {
                type = ((FieldInfo)member).FieldType;
            }

            // Members marked for protobuf only do not require a JSON serializer.
            var ret = CreateFromType(attribute, type, member.Name, generateSchema, member.DeclaringType, currentVersionOverride, attribute.UsageFlags != CPMemberAttribute.Usage.ProtoBuf);
            ret._memberInfo = member;
            return ret;
        }

        private static SerializationManager CreateFromType(CPMemberAttribute attribute, Type type, string name = null, bool generateSchema = false, Type declaringType = null, byte currentVersionOverride = 0, bool isSerializedRequired = true)
        {
            if (name == null)
            {
                name = type.Name;
            }

            // A contract type reuses the cached structure through copyFrom, while taking this
            // member's own attribute, name and key.
            var cpContractMan = CreateFromCPContractType(type, generateSchema, declaringType);
            
            if (cpContractMan != null)
            {
                return new SerializationManager(
                    name,
                    type,
                    attribute,
                    copyFrom: cpContractMan);
            }

            CreateSubManagerForGenerics(type, out var subManager, out var subKeyManager, out var subValueManager, attribute, generateSchema, declaringType, isSerializedRequired);

            return new SerializationManager(
                name,
                generateSchema ? (attribute.TypeOverride ?? type) : type,
                attribute,
                subManager: subManager,
                subKeyManager: subKeyManager,
                subValueManager: subValueManager,
                declaringType: declaringType,
                currentVersionOverride: currentVersionOverride,
                isSerializedRequired: isSerializedRequired);
        }

        private static void CreateSubManagerForGenerics(Type type, out SerializationManager subManager, out SerializationManager subKeyManager, out SerializationManager subValueManager, CPMemberAttribute attribute, bool generateSchema, Type declaringType, bool isSerializerRequired)
        {
            subManager = null;
            subKeyManager = null;
            subValueManager = null;

            if (IsList(type))
            {
                Type subType;
                if (type.IsArray)
                {
                    subType = type.GetElementType();
                }
                else
                {
                    subType = type.GetGenericArguments()[0];
                }

                // Sub managers are built for every list except bool[]. For a List<bool>,
                // GetElementType is null, so it still gets one.
                if (type.GetElementType() != typeof(bool) || !type.IsArray)
                {
                    subManager = CreateSubManager(subType, attribute.SubTypeValue ?? GenericTypeAttribute, generateSchema, declaringType, isSerializerRequired);
                }
            }
            else if (IsDictionary(type))
            {
                var types = type.GetGenericArguments();
                subKeyManager = CreateSubManager(types[0], attribute.SubTypeKey ?? GenericTypeAttribute, generateSchema, declaringType, isSerializerRequired);
                subValueManager = CreateSubManager(types[1], attribute.SubTypeValue ?? GenericTypeAttribute, generateSchema, declaringType, isSerializerRequired);
            }
        }

        private static SerializationManager CreateSubManager(Type type, CPMemberAttribute attribute, bool generateSchema, Type declaringType, bool isSerializerRequired)
        {
            // A contract element type returns the shared cached manager itself, not a copy, so its
            // settings must not be changed per use.
            var cpContractMan = CreateFromCPContractType(type, generateSchema, declaringType);

            if (cpContractMan != null)
            {
                return cpContractMan;
            }

            CreateSubManagerForGenerics(type, out var subManager, out var subKeyManager, out var subValueManager, attribute, generateSchema, declaringType, isSerializerRequired);

            return new SerializationManager(
                ObjectUtility.GetCSharpTypeName(type, true),
                type,
                attribute,
                subManager: subManager,
                subKeyManager: subKeyManager,
                subValueManager: subValueManager,
                isSerializedRequired: isSerializerRequired)
            {
                _isRequired = true
            };
        }

        /// <summary>
        /// Rebuilds the member list of a contract type. Declared public properties come first, then
        /// fields, then the version member or the base-class "SUPER" member, and the list is then
        /// sorted.
        /// </summary>
        private static void UpdateSerializationManagers(Type type, List<SerializationManager> listManagers, bool generateSchema)
        {
            listManagers.Clear();
            CPMemberAttribute attribute;

            // add sub classes and interfaces
            if (Attribute.GetCustomAttribute(type, typeof(CPDataContractAttribute), false) is CPDataContractAttribute attrContract)
            {
                foreach (var property in type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
                {
                    attribute = GetCPMemberAttribute(type, property);
                    if (attribute != null)
                    {
                        listManagers.Add(CreateFromMemberInfo(attribute, property, generateSchema));
                    }
                }

                foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
                {
                    attribute = GetCPMemberAttribute(type, field);
                    if (attribute != null)
                    {
                        listManagers.Add(CreateFromMemberInfo(attribute, field, generateSchema));
                    }
                }

                var classBaseType = type.BaseType;

                if (classBaseType != null && classBaseType != typeof(object))
                {
                    // Only the Version property of a direct versioned-data base is taken. Its
                    // version comes from the type's public static CurrentVersionValue field, or 0
                    // when there is none.
                    if (classBaseType == typeof(BaseVersionedData) || classBaseType == typeof(BaseVersionedDataAutoMember))
                    {
                        // if base class is a versioned data class, we grab the version as a member
                        var versionProperty = type.GetProperty(nameof(BaseVersionedData.Version), BindingFlags.Instance | BindingFlags.Public);
                        attribute = GetCPMemberAttribute(type, versionProperty);
                        if (attribute != null)
                        {
                            listManagers.Add(CreateFromMemberInfo(attribute, versionProperty, generateSchema, GetVersion(type, VersionFieldName) ?? 0));
                        }
                    }
                    else
                    {
                        // if base class is another CPDataContractAttribute class, we just add the base class as a member named SUPER
                        var manBase = CreateFromCPContractType(classBaseType, generateSchema);

                        if (manBase != null)
                        {
                            listManagers.Add(new SerializationManager(
                                BaseTypeMemberName, classBaseType, BaseTypeAttribute, copyFrom: manBase));
                        }
                    }
                }

                if (attrContract.AllowByteKeySerialization)
                {
                    // In byte-key mode, members are ordered by byte key, which puts key 0 first.
                    listManagers.Sort((s1, s2) => s1.Key.CompareTo(s2.Key));
                }
                else
                {
                    // sort by key so that "V" gets deserialized first
                    listManagers.Sort((s1, s2) =>
                    {
                        var flag1 = s1.JsonKey == "V";
                        var flag2 = s2.JsonKey == "V";
                        if (flag1 && !flag2)
                        {
                            return -1;
                        }
                        if (flag2 && !flag1)
                        {
                            return 1;
                        }
                        return s1.JsonKey.CompareTo(s2.JsonKey);
                    });
                }
            }
        }

        private static XmlDocument LoadCodeComments(Type type)
        {
            // get the assembly path and trim off the .dll or .exe
            var assemblyPath = Assembly.GetAssembly(type).Location;
            // The comments file sits next to the assembly with the extension replaced, for example
            // Foo.dll becomes Foo.XML. The name is case sensitive on case-sensitive file systems.
            var last = assemblyPath.LastIndexOf(".");
            var codeCommentsPath = $"{(last > 0 ? assemblyPath.Substring(0, last) : assemblyPath)}.XML";
            XmlDocument xmlDocument = null;

            if (File.Exists(codeCommentsPath))
            {
                xmlDocument = new XmlDocument();
                // With no resolver, external entities and DTDs are not fetched while the file
                // loads.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(codeCommentsPath);
            }

            return xmlDocument;
        }

        private static byte? GetVersion(Type type, string versionName = "CurrentVersionValue")
        {
            byte? ret = null;
            var property = type.GetField(versionName);

            if (property != null)
            {
                var value = property.GetValue(null);
                if (value != null)
                {
                    // Convert.ToByte throws OverflowException if the version constant is outside
                    // 0..255.
                    ret = Convert.ToByte(value);
                }
            }

            return ret;
        }

        /// <summary>
        /// Converts a value to a member's integer CLR type, used when the manager's type is a
        /// TypeOverride. A null value becomes null for a nullable target and (byte)0 otherwise.
        /// </summary>
        private static object ConvertToIntegerType(Type type, object value)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            var isNullable = underlyingType != null;

            if (value == null)
            {
                // Note that the non-null fallback is a byte. The setter receives (byte)0 even for
                // an int target.
                return isNullable ? null : (object)(byte)0;
            }
            if (!isNullable)
            {
                underlyingType = type;
            }

            switch (Type.GetTypeCode(underlyingType))
            {
                case TypeCode.Byte:
                    return Convert.ToByte(value);

                case TypeCode.SByte:
                    return Convert.ToSByte(value);

                case TypeCode.Char:
                    return Convert.ToChar(value);

                case TypeCode.Int16:
                    return Convert.ToInt16(value);

                case TypeCode.UInt16:
                    return Convert.ToUInt16(value);

                case TypeCode.Int32:
                    return Convert.ToInt32(value);

                case TypeCode.UInt32:
                    return Convert.ToUInt32(value);

                case TypeCode.Int64:
                    return Convert.ToInt64(value);

                case TypeCode.UInt64:
                    return Convert.ToUInt64(value);

                default:
                    // Only integer types can be overridden. Any other target type throws.
                    throw new NotImplementedException("Type overriding is only implemented for integer types.");
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Gets the data definition for this serialization object.
        /// </summary>
        /// <param name="useList">set to true to use a list, false to use a map with byte key (no definition is produced for a map if AllowByteKeySerialization is false)</param>
        /// <returns>json definition</returns>
        public JsonObject GetDataDefinition(bool useList)
        {
            if (_nonNullableType.IsEnum)
            {
                return GetDataDefinitionForEnum();
            }
            else
            {
                return GetDataDefinitionForCpContract(useList);
            }
        }

        /// <summary>
        /// Gets the value of the instance.
        /// </summary>
        /// <param name="instance">instance</param>
        /// <returns>value</returns>
        public object GetValue(object instance)
        {
            if (_propertyGetter == null)
            {
                if (_memberInfo is PropertyInfo property)
                {
                    // The accessor is built lazily on first use and cached. This manager must have
                    // been created from a member, or _memberInfo is null.
                    _propertyGetter = new ReflectionMemberInfo(property).GetValue;
                }
                else
                {
                    _propertyGetter = new ReflectionMemberInfo((FieldInfo)_memberInfo).GetValue;
                }
            }
            return _propertyGetter.Invoke(instance);
        }

        /// <summary>
        /// Sets the value of the instance.
        /// </summary>
        /// <param name="instance">instance</param>
        /// <param name="value">value</param>
        public void SetValue(object instance, object value)
        {
            if (_propertySetter == null)
            {
                if (_memberInfo is PropertyInfo property)
                {
                    _propertySetter = new ReflectionMemberInfo(property).SetValue;
                }
                else
                {
                    _propertySetter = new ReflectionMemberInfo((FieldInfo)_memberInfo).SetValue;
                }
            }
            if (_memberInfo is PropertyInfo property1)
            {
                var propertyType = property1.PropertyType;
                // A mismatch between the declared and managed type means the schema used a
                // TypeOverride, so the value is converted back to the declared integer type.
                if (propertyType != _type)
                {
                    value = ConvertToIntegerType(propertyType, value);
                }
            }
            else
            {
                var field = (FieldInfo)_memberInfo;
                var fieldType = field.FieldType;
                if (field.FieldType != _type)
                {
                    value = ConvertToIntegerType(fieldType, value);
                }
            }
            _propertySetter.Invoke(instance, value);
        }

        #endregion

        #region Private methods

        private JsonObject GetDataDefinitionForEnum()
        {
            var codeComments = LoadCodeComments(_nonNullableType);
            var storageType = Enum.GetUnderlyingType(_nonNullableType).Name;
            var names = Enum.GetNames(_nonNullableType);
            var namesLength = names.Length;
            // Sized for all names with room to spare, so adding entries never forces a resize.
            var dictionaryStringToJson = new Dictionary<string, JsonObject>(2 * namesLength + 1);

            // WEBPERF-29939 - need to strip off "System." from the storageType
            storageType = storageType.Replace("System.", "").ToLower();

            foreach (var name in names)
            {
                var value = Enum.Parse(_nonNullableType, name);
                // Every enum value is written as a long. A ulong-based value above long.MaxValue
                // makes Convert.ToInt64 throw OverflowException.
                dictionaryStringToJson[name] = new JsonObject(Convert.ToInt64(value));
            }

            IDictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>
            {
                { DefinitionClassName, new JsonObject(_nonNullableType.Name) },
                { DefinitionEnumValues, new JsonObject(dictionaryStringToJson) },
                { DefinitionEnumStorageType, new JsonObject(storageType) },
                { DefinitiionFieldsIsFlags, new JsonObject(Attribute.GetCustomAttribute(_nonNullableType, typeof(FlagsAttribute)) != null) },
            };

            var description = GetCodeComments(codeComments, true);
            if (!string.IsNullOrEmpty(description))
            {
                dictionary[DefinitionFieldDescription] = new JsonObject(description);
            }

            return new JsonObject(dictionary);
        }

        private JsonObject GetDataDefinitionForCpContract(bool useList)
        {
            // A map definition needs byte keys, and any definition needs AllowSchemaGeneration.
            // Otherwise null is returned.
            if ((!useList && !AllowByteKeySerialization) || !AllowSchemaGeneration)
            {
                // not supported
                return null;
            }

            var memberCount = CountMemberManagers;
            var codeComments = LoadCodeComments(_nonNullableType);
            string comment;

            IDictionary<string, JsonObject> dictionaryMain = new Dictionary<string, JsonObject>
            {
                { DefinitionClassAllowByteKey, new JsonObject(AllowByteKeySerialization) },
                { DefinitionClassName, new JsonObject(_nonNullableType.Name) },
                { DefinitionClassKey, new JsonObject(_classKey) },
            };

            var baseClass = _type.BaseType;
            // A base class is listed only when it is itself a contract.
            if (baseClass != null && GetCPContractAttribute(baseClass) != null)
            {
                dictionaryMain[DefinitionClassBaseClass] = new JsonObject(ObjectUtility.GetCSharpTypeName(baseClass, true));
            }

            var listInterfaces = _type.GetInterfaces().Where(t => GetCPContractAttribute(t) != null).Select(t => new JsonObject(ObjectUtility.GetCSharpTypeName(t, true))).ToList();

            if (listInterfaces.Count > 0)
            {
                dictionaryMain[DefinitionClassListInterfaces] = new JsonObject(listInterfaces);
            }

            List<JsonObject> listMembers = null;
            IDictionary<byte, JsonObject> dictionaryMembers = null;
            
            if (useList)
            {
                listMembers = new List<JsonObject>(memberCount);
                dictionaryMain[DefinitionClassMembers] = new JsonObject(listMembers);
            }
            else
            {
                dictionaryMembers = new Dictionary<byte, JsonObject>(memberCount);
                dictionaryMain[DefinitionClassMembers] = new JsonObject(dictionaryMembers);
            }

            comment = GetCodeComments(codeComments, true);
            if (!string.IsNullOrEmpty(comment))
            {
                dictionaryMain[DefinitionFieldDescription] = new JsonObject(comment);
            }

            byte currentMemberVersion = 0;

            for (var i = 0; i < memberCount; ++i)
            {
                var member = ListMemberManagers[i];

                // Members used only for protobuf are left out of the definition.
                if (!member.IsByteKeyUsed && !member.IsJsonUsed)
                {
                    continue;
                }

                // The base-class SUPER member has no comment of its own and gets an empty
                // description.
                if (member.Key != 0xfe && member.JsonKey != "SUPER")
                {
                    comment = member.GetCodeComments(codeComments, false);
                }
                else
                {
                    comment = string.Empty;
                }

                var memberDef = member._serializer.GetDataDefinition(member, false, comment);
                // Only one of these two collections exists, chosen by useList. A duplicate byte
                // key makes Dictionary.Add throw.
                dictionaryMembers?.Add(member.Key, memberDef);
                listMembers?.Add(memberDef);

                // The class version is taken from the version member, which is byte key 0 or JSON
                // key "V". The last such member with a nonzero version wins.
                if (member.Key == 0 || member.JsonKey == "V")
                {
                    if (member.CurrentVersion > 0)
                    {
                        currentMemberVersion = member.CurrentVersion;
                    }
                }
            }

            if (currentMemberVersion > 0)
            {
                dictionaryMain[DefinitionClassVersion] = new JsonObject(currentMemberVersion);
            }

            return new JsonObject(dictionaryMain);
        }

        /// <summary>
        /// Derives per-type value ranges and defaults from the type code. The attribute's range is
        /// intersected with the type's own range, so a narrower attribute range is kept and a wider
        /// one is clamped. Example: an int member with Min = long.MinValue and Max = ulong.MaxValue
        /// ends with Min = -2147483648 and Max = 2147483647.
        /// </summary>
        private void FinalizeMembers()
        {
            var nullable = _type != _nonNullableType;
            var typeToCheck = _nonNullableType;

            // Enums are ranged by their storage type, so an enum stored as byte gets 0..255 and a
            // default of (byte)0 unless a default was given.
            if (typeToCheck.IsEnum)
            {
                typeToCheck = Enum.GetUnderlyingType(typeToCheck);
            }

            var code = Type.GetTypeCode(typeToCheck);

            switch (code)
            {
                case TypeCode.Boolean:
                {
                    if (!_hasDefault)
                    {
                        _default = false;
                    }
                    break;
                }

                case TypeCode.Byte:
                {
                    _min = Math.Max(_min, 0L);
                    _max = Math.Min(_max, byte.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = (byte)0;
                    }
                    break;
                }

                case TypeCode.SByte:
                {
                    _min = Math.Max(_min, sbyte.MinValue);
                    _max = Math.Min(_max, (ulong)sbyte.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = (sbyte)0;
                    }
                    break;
                }

                case TypeCode.Int16:
                {
                    _min = Math.Max(_min, short.MinValue);
                    _max = Math.Min(_max, (ulong)short.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = (short)0;
                    }
                    break;
                }

                case TypeCode.UInt16:
                {
                    _min = Math.Max(_min, 0L);
                    _max = Math.Min(_max, ushort.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = (ushort)0;
                    }
                    break;
                }

                case TypeCode.Int32:
                {
                    _min = Math.Max(_min, int.MinValue);
                    _max = Math.Min(_max, int.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = 0;
                    }
                    break;
                }

                case TypeCode.UInt32:
                {
                    _min = Math.Max(_min, 0L);
                    _max = Math.Min(_max, uint.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = (uint)0;
                    }
                    break;
                }

                case TypeCode.Int64:
                {
                    _min = Math.Max(_min, long.MinValue);
                    _max = Math.Min(_max, long.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = 0L;
                    }
                    break;
                }

                // No upper clamp is needed for ulong, because _max is already a ulong.
                case TypeCode.UInt64:
                {
                    _min = Math.Max(_min, 0L);
                    if (!_hasDefault)
                    {
                        _default = (ulong)0;
                    }
                    break;
                }

                // Single members are held to float range even though the bounds are stored as
                // doubles.
                case TypeCode.Single:
                {
                    _minDouble = Math.Max(_minDouble, float.MinValue);
                    _maxDouble = Math.Min(_maxDouble, float.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = 0f;
                    }
                    break;
                }

                case TypeCode.Double:
                {
                    _minDouble = Math.Max(_minDouble, double.MinValue);
                    _maxDouble = Math.Min(_maxDouble, double.MaxValue);
                    if (!_hasDefault)
                    {
                        _default = 0d;
                    }
                    break;
                }

                case TypeCode.DateTime:
                {
                    if (!_hasDefault)
                    {
                        _default = default(DateTime);
                    }
                    break;
                }

                // Without an explicit default, a nullable string defaults to null and a
                // non-nullable string defaults to the empty string.
                case TypeCode.String:
                    {
                        if (!_hasDefault)
                        {
                            if (_isNullable)
                            {
                                _default = null;
                            }
                            else
                            {
                                _default = string.Empty;
                            }
                        }
                        break;
                    }

                case TypeCode.Object:
                {
                    // Only a non-nullable struct gets a default instance. A nullable struct, a
                    // list, a dictionary or a class never gets one here.
                    if (!_hasDefault && (_type.IsValueType) && _nonNullableType == _type)
                    {
                        _default = Activator.CreateInstance(typeToCheck);
                    }
                    else if (IsList(_type) || IsDictionary(_type))
                    {
                        // Collections cannot have a negative count, so the lower bound is clamped
                        // to zero. Max is read as a count through MaxCount.
                        _min = Math.Max(_min, 0L);
                    }
                    else
                    {
                        // A parameterless constructor is looked up for reference types. The result
                        // is null when the type has none.
                        _constructor = _type.GetConstructor(Type.EmptyTypes);
                    }
                    break;
                }

                // Any other type code, such as Decimal or DBNull, is rejected when the manager is
                // built, so an unsupported member type fails early rather than during
                // serialization.
                default:
                {
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "TypeCode {0} is currently not implemented.", code));
                }
            }

            // For value types the nullability comes from the CLR type, not the attribute, so int?
            // is always nullable and int never is. Strings and objects keep the attribute's
            // IsNullable.
            if (code != TypeCode.String && code != TypeCode.Object)
            {
                _isNullable = nullable;
                // A Nullable<T> member without an explicit default defaults to null, which
                // replaces the zero default assigned in the switch above.
                if (nullable && !_hasDefault)
                {
                    _default = null;
                }
            }
        }

        private string GetCodeComments(XmlDocument xmlDocument, bool classLevel)
        {
            string ret = null;

            if (xmlDocument != null)
            {
                string memberName;

                // Builds documentation IDs such as "T:Ns.Type" or "P:Ns.Type.Member". Nested and
                // generic types use FullName, which can differ from the ID format the compiler
                // writes, so lookup for them may find nothing.
                if (classLevel)
                {
                    memberName = CodeCommentsMemberNameType + ":" + _type.FullName;
                }
                else if (IsProperty)
                {
                    memberName = CodeCommentsMemberNameProperty + ":" + _memberInfo.DeclaringType.FullName + "." + _memberInfo.Name;
                }
                else
                {
                    memberName = CodeCommentsMemberNameField + ":" + _memberInfo.DeclaringType.FullName + "." + _memberInfo.Name;
                }

                // memberName is inserted into the XPath as is. A quote character in it would break
                // the query.
                var node = xmlDocument.SelectSingleNode("//member[@name='" + memberName + "']");
                if (node != null)
                {
                    // InnerXml keeps the child tags, such as summary and para, in the returned
                    // text.
                    ret = node.InnerXml;
                }
            }

            return ret;
        }

        #endregion
    }
}
