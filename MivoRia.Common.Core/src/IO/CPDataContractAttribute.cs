using System;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Attribute for data contract classes:
    ///     Structs and Classes that define object serializations.
    /// </summary>
    /// <remarks>
    /// Class decorations specify what key value will be used when encoding a serialized class instance.
    ///     Field or member decorations specify the key values of class members to use when encoding.
    /// </remarks>
    public class CPDataContractAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form is key 0, so the class key is 0 unless one is given.
        /// </summary>
        public CPDataContractAttribute() : this(0)
        {

        }

        /// <summary>
        /// The key is a ushort on the class, while members use a byte key.
        /// </summary>
        public CPDataContractAttribute(ushort key)
        {
            // Key has a public setter, so a named argument in the attribute usage can overwrite
            // the value passed here.
            Key = key;
        }

        public ushort Key { get; set; }

        /// <summary>
        /// Indicates the structure can be serialized/deserialized as a MsgPack stream of bytes
        /// </summary>
        public bool AllowByteKeySerialization { get; set; } = true;

        /// <summary>
        /// Indicates the structure can generate a schema.
        /// </summary>
        public bool AllowSchemaGeneration { get; set; } = true;

        /// <summary>
        /// Indicates whether protocol buffers serialization and deserialization can be used on this class.
        /// </summary>
        public bool AllowProtoBufSerialization { get; set; } = true;

        /// <summary>
        /// Adds the option to specify multiple serializers to generate code for.
        /// </summary>
        /// <value>A comma seperated list or a keyword.</value>
        /// <seealso cref="ProtocolBufferAllContexts"/>
        public string ProtoContractContext { get; set; } = ProtocolBufferAllContexts;

        /// <summary>
        /// This allows you to individually specify what contexts each request cares about. 
        /// </summary>
        /// <value>All contexts are what protobuf applies to be default. When specifying another you can give a comma seperated list of contexts the attribute applies to.</value>
        public bool HasContext(string context)
        {
            // The exact keyword "ALL" matches every context; the comparison is case-sensitive, so
            // "all" is treated as an ordinary context name.
            if (ProtoContractContext == ProtocolBufferAllContexts)
            {
                return true;
            }
            // Entries are not trimmed, so "A, B" yields " B" and only matches a context passed
            // with the leading space.
            var contexts = ProtoContractContext.Split(',');
            // An empty context list entry, as in "A,,B", matches an empty string context.
            return contexts.Any(c => c == context);
        }

        /// <summary>
        /// A byte value indicating the version of the serialized class.
        /// Used for backwards compatiblity.
        /// </summary>
        public const byte ByteKeyVersion = 0x00;

        /// <summary>
        /// Key value used to serialized the super-class.
        /// </summary>
        public const byte ByteKeySuperclass = 0xFE;

        /// <summary>
        /// Key for dictionary end when dictionary members are serialized with a byte key/object value combination.
        /// </summary>
        public const byte ByteKeyDictionaryEnd = 0xFF;

        /// <summary>
        /// Reserved Key for class/structure version number
        /// </summary>
        public const string JsonKeyVersion = "V";

        /// <summary>
        /// Reserved Key for super-class object serialization
        /// </summary>
        public const string JsonKeySuperclass = "SUPER";

        /// <summary>
        /// Keyword stored in ProtoContractContext that makes HasContext return true for any
        /// context.
        /// </summary>
        public const string ProtocolBufferAllContexts = "ALL";

    }

    /// <summary>
    /// Attribute for data contract class members or properties.
    /// Specifies the serialization settings of a member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class CPMemberAttribute : AutoMemberAttribute
    {
        #region Instance Variables

        /// <summary>
        /// Name prefix used for serializing class member for interface description
        /// </summary>
        public const string SpecialNamePrefix = @"$";

        /// <summary>
        /// Kept apart from _defaultValue so that an explicit default of null can be told from no
        /// default at all.
        /// </summary>
        private bool _hasDefaultValue;
        private object _defaultValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Default class member attribute.
        /// </summary>
        public CPMemberAttribute() : this(0, false, true) { }

        /// <summary>
        /// Member attribute.  Indicates that the member should be serialized
        /// when <see cref="Usage.MsgPack"/> (Byte key) serialization is used.
        /// </summary>
        /// <param name="key">Key used to serialize the member as 
        /// <see cref="Usage.MsgPack"/> (default)</param>
        public CPMemberAttribute(byte key) : this(key, false, true) { }

        /// <summary>
        /// Member attribute. When used in a class flags that it should be serialized with the given key
        /// when ByteKey serialization is used.
        /// </summary>
        /// <param name="key">Key used to serialized the member as 
        /// <see cref="Usage.MsgPack"/> (default)</param>
        /// <param name="isRequired">Indicates this member must exist when serialized to or from JSON or ByteKey encoding.</param>
        public CPMemberAttribute(byte key, bool isRequired) : this(key, isRequired, true) { }

        /// <summary>
        /// Member attribute. When used in a class flags that it should be serialized with the given key
        /// when ByteKey serialization is used.
        /// </summary>
        /// <param name="key">Key used to serialized the member as 
        /// <see cref="Usage.MsgPack"/> (default)</param>
        /// <param name="isRequired">Indicates this member must exist when serialized to or from JSON or ByteKey encoding.</param>
        /// <param name="isNullable">Indicates members can be set to null.</param>
        public CPMemberAttribute(byte key, bool isRequired, bool isNullable)
        {
            // Key, IsRequired and IsNullable can also be changed later through their setters as
            // named attribute arguments.
            Key = key;
            IsRequired = isRequired;
            IsNullable = isNullable;

            // The integer range spans signed and unsigned types: Min is long so negatives fit, Max
            // is ulong so ulong.MaxValue fits.
            Min = long.MinValue;
            Max = ulong.MaxValue;
            // double.MinValue is the most negative double, not the smallest positive one, so the
            // default range covers all finite values.
            MinDouble = double.MinValue;
            MaxDouble = double.MaxValue;
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Version of serialized class required to serialize this member.
        /// </summary>
        /// <value>The current version.</value>
        public byte CurrentVersion { get; set; }

        /// <summary>
        /// Serializer used when serializing dictionary entries.
        /// </summary>
        /// <value>The serialize dictionary values.</value>
        public string SerializeDictionaryValues { get; set; }

        #endregion

        #region Member Properties


        /// <summary>
        /// Member default value
        /// </summary>
        /// <value>The default value.</value>
        public object DefaultValue
        {
            get => _defaultValue;
            set
            {
                // Any assignment, null included, sets the flag; nothing resets it.
                _defaultValue = value;
                _hasDefaultValue = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a default value.
        /// </summary>
        /// <value><c>true</c> if this instance has default value; otherwise, <c>false</c>.</value>
        public bool HasDefaultValue => _hasDefaultValue;

        /// <summary>
        /// Member is nullable.
        /// </summary>
        /// <value><c>true</c> if this instance is nullable; otherwise, <c>false</c>.</value>
        public bool IsNullable { get; set; }

        /// <summary>
        /// Member must be present in serialized data.
        /// </summary>
        /// <value><c>true</c> if this instance is required; otherwise, <c>false</c>.</value>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Member is a type override flags property.  Used to indicate the type of instance being serialized.
        /// </summary>
        /// <value><c>true</c> if this instance is type override flags; otherwise, <c>false</c>.</value>
        public bool IsTypeOverrideFlags { get; set; }

        /// <summary>
        /// Member name starts with the special name prefix "$".
        /// </summary>
        /// <value><c>true</c> if this instance is special attribute; otherwise, <c>false</c>.</value>
        public bool IsSpecialAttribute => Name?.StartsWith(SpecialNamePrefix) ?? false;

        /// <summary>
        /// Attribute data for the key type of a member; only settable inside this assembly.
        /// </summary>
        internal CPMemberAttribute SubTypeKey { get; set; }

        /// <summary>
        /// Attribute data for the value type of a member; only settable inside this assembly.
        /// </summary>
        internal CPMemberAttribute SubTypeValue { get; set; }
        #endregion

        /// <summary>
        /// One shared instance, so it can be compared by reference to spot members without a custom
        /// attribute.
        /// </summary>
        private static readonly CPMemberAttribute _defaultAttribute = new CPMemberAttribute();

        /// <summary>
        /// Gets the default CPMemberAttribute.
        /// Used to distinguish custom <see cref="CPMemberAttribute"/>
        /// from the default.
        /// </summary>
        public static CPMemberAttribute DefaultAttribute => _defaultAttribute;

        #region Range Settings

        /// <summary>
        /// Minimum value of an integer type.  Default value is <see cref="long.MinValue"/>
        /// </summary>
        /// <value>The minimum value.</value>
        public long Min { get; set; }

        /// <summary>
        /// Maximum value of an integer type.  Default value is <see cref="ulong.MaxValue"/>
        /// </summary>
        /// <value>The maximum value.</value>
        public ulong Max { get; set; }

        /// <summary>
        /// Minimum value of a fractional or floating-point value.  Default value is <see cref="double.MinValue"/>
        /// </summary>
        /// <value>The minimum double.</value>
        public double MinDouble { get; set; }

        /// <summary>
        /// Maximum value of a fractional or floating-point value.  Default value is <see cref="double.MaxValue"/>
        /// </summary>
        /// <value>The maximum double.</value>
        public double MaxDouble { get; set; }
        #endregion

        #region Generated name, key and types used to encode the member

        /// <summary>
        /// Name of the member as generated in a strongly named class.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        #region Keys and Names used for Encoding
        /// <summary>
        /// Gets the JSON key used to encode the member when serializing to JSON with a map/dictionary
        /// </summary>
        /// <value>The key.</value>
        public string JsonKey { get; set; }

        /// <summary>
        /// The byte key used to serialize the member
        /// </summary>
        /// <value>The key.</value>
        public byte Key { get; set; }

        /// <summary>
        /// Type used in place of the member's declared type.
        /// </summary>
        /// <value>The type override.</value>
        public Type TypeOverride { get; set; }
        #endregion

        #region Member Usage Types
        /// <summary>
        /// Indicates the type(s) of serialization the member can be used to serialize and deserialize
        /// a structure
        /// </summary>
        [Flags]
        public enum Usage
        {
            /// <summary>
            /// Flag values are bits and may be combined; MsgPackAndJson is MsgPack | Json.
            /// </summary>
            MsgPack = 0x01,
            Json = 0x02,
            /// <summary>
            /// Equals 0x01 | 0x02, so a flag test for either MsgPack or Json also succeeds on it.
            /// </summary>
            MsgPackAndJson = 0x03,
            ProtoBuf = 0x04
        }

        /// <summary>
        /// Enumeration of Usage Flags
        /// </summary>
        /// <value>The usage flags.</value>
        public Usage UsageFlags { get; set; }
        #endregion
        #endregion


        #region Date formatting
        /// <summary>
        /// -1 is no defined Format, so it means unset; GetJsonDateFormat turns it into null.
        /// </summary>
        public DateTimeUtility.Format JsonDateFormat { get; set; } = (DateTimeUtility.Format)(-1);

        /// <summary>
        /// Returns null for any value not defined in the enum, so out of range numbers are treated
        /// like unset.
        /// </summary>
        public DateTimeUtility.Format? GetJsonDateFormat()
        {
            if (!Enum.IsDefined(typeof(DateTimeUtility.Format), JsonDateFormat))
                return null;
            return this.JsonDateFormat;

        }
        #endregion

    }
}
