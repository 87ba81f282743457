// The data half of the partial class JsonObject (fields, constructors, typed accessors, Convert*/Validate*,
// text parsing entry points, byte-keyed "Bson" form). Joined from the MivoRia.Api.Insight copy
// (038 src/Core/JsonObject.cs) and extended with the Binary, ByteDictionary and unsigned parts the
// MessagePack halves (JsonObject.cs, .MessagePackWrite, .MessagePackRead, .MessagePackReadHelpersAndTypes) use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    public partial class JsonObject
    {
        /// <summary>
        /// This is written unquoted wherever ConvertObjectToJson or ConvertCollectionToJson passes
        /// its depth limit, or meets a Stream or ILogger.
        /// </summary>
        public const string NotAvailableString = "NA";
        public const string NullString = "null";
        public const string TrueString = "true";
        public const string FalseString = "false";

        /// <summary>
        /// level starts at 0 and rises before the check, so ten nested levels are written and the
        /// eleventh becomes "NA".
        /// </summary>
        private const int MaxLevelDefault = 10;
        /// <summary>
        /// Each format takes the character position where parsing failed.
        /// </summary>
        private const string InvalidFormat = "Invalid format, found at character position {0}.";
        private const string InvalidFormatAfter = "Invalid format, found after character position {0}.";
        private const string InvalidInteger = "Invalid integer, found at character position {0}.";
        private const string InvalidByte = "Invalid byte key (0..255 expected), found at character position {0}.";
        private const string ExpectedByteKey = "Expected a byte key, found a string key at character position {0}.";
        private const string ExpectedStringKey = "Expected a string key, found a byte key at character position {0}.";
        private const string InvalidAsciiString = "Invalid ASCII string, found at character position {0}.";

        /// <summary>
        /// Nesting limit of MessagePack reading and skipping (corrupt data guard).
        /// </summary>
        private const int MaxReadMessagePackDepth = 256;

        /// <summary>
        /// Size of the per-thread scratch buffer; strings up to a third of it (3 UTF-8 bytes a char) are encoded there.
        /// </summary>
        private const int BufferSize = 4096;
        /// <summary>
        /// Integer division gives 4096 / 3 = 1365, and 1365 chars at 3 bytes each need 4095 bytes,
        /// which fit.
        /// </summary>
        internal const int MaxStringSizeToUseBuffer = BufferSize / 3;

        /// <summary>
        /// Characters at or above this code share the last (Unknown) entry of FindTypeArray; it is also the first fixmap code.
        /// </summary>
        private static readonly int FindTypeArraySize = 0x80;

        /// <summary>
        /// This is static, so setting FloatFormat changes the text of every Float on every thread.
        /// Null means the round-trip "R" format.
        /// </summary>
        private static string _floatFormat;

        /// <summary>
        /// Group 1 is the text before the first escape, group 2 the escape code (one letter, or "u"
        /// and four hex digits), and group 3 the rest. For the text a, backslash, n, b the groups
        /// are "a", "n" and "b". Singleline lets the groups cross newlines.
        /// </summary>
        private static readonly Regex RegexCheckFromJson = new Regex(
            @"^(.*?)\\([""\\\/nrtbf]|u[0-9A-Fa-f]{4})(.*)$", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches the first character that needs escaping. '\n' is not in the class because
        /// ConvertStringToJson splits on it. Characters 0x7F to 0xFF pass through unchanged, and
        /// everything from U+0100 up is escaped.
        /// </summary>
        private static readonly Regex RegexCheckToJson = new Regex(
            @"^(.*?)([""\\\/\r\t\u0008\u000C\u0000-\u0007\u000B\u000E-\u001F\u0100-\uFFFF])(.*)$", RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex RegexTrueFalseOrNull = new Regex(
            @"^(.*?)(true|false|null)", RegexOptions.Compiled | RegexOptions.Singleline);
        // \G anchors the match at the start index given to Match(data, index).
        private static readonly Regex RegexIntegerFloatItem = new Regex(
            @"\G(-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?)", RegexOptions.Compiled);
        private static readonly Regex RegexIntegerFloatItemOld = new Regex(
            @"^(-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?)", RegexOptions.Compiled);
        /// <summary>
        /// The whole text must be an optional minus followed by digits: "12" matches, while "12.0"
        /// and "+12" do not.
        /// </summary>
        private static readonly Regex RegexIntegerItem = new Regex(
            @"^(-?\d+)$", RegexOptions.Compiled);
        /// <summary>
        /// Any '.', 'e' or 'E' marks a number as Float, so "1e3" is a Float even though it is
        /// whole.
        /// </summary>
        private static readonly Regex RegexFloatItem = new Regex(
            @"[.eE]", RegexOptions.Compiled);

        /// <summary>
        /// These are the characters a JSON number can start with.
        /// </summary>
        private static readonly char[] IntegerChars = new char[] { '-', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        private static readonly char[] ItemEndChars = new char[] { ',', ']', '}' };
        private static readonly char[] DoubleQuoteOrBracketChars = new char[] { '"', '{', '}', '[', ']' };

        /// <summary>
        /// Static field initializers run in text order, so IntegerChars, which CreateFindTypeArray
        /// reads, must stay declared above this line or it is still null here.
        /// </summary>
        private static readonly FindType[] FindTypeArray = CreateFindTypeArray();
        /// <summary>
        /// There is one read delegate for each possible MessagePack lead byte, and the static
        /// constructor fills them.
        /// </summary>
        private static readonly ReadDelegate[] ArrayReadMessagePackDelegates = new ReadDelegate[256];
        /// <summary>
        /// There is one writer per ObjectType, indexed by the enum value, so ObjectType.MaxValue
        /// must cover every type written.
        /// </summary>
        private static readonly WriteDelegate[] ArrayWriteMessagePackDelegates = new WriteDelegate[(int)ObjectType.MaxValue + 1];

        /// <summary>
        /// Each thread has its own buffer, so concurrent calls never share it. It is null on each
        /// thread until that thread assigns it.
        /// </summary>
        [ThreadStatic]
        private static byte[] Buffer;
        /// <summary>
        /// Each thread has its own count, so nested reads on one thread are measured against
        /// MaxReadMessagePackDepth (256) without touching other threads.
        /// </summary>
        [ThreadStatic]
        private static int _readMessagePackDepth;

        /// <summary>
        /// These are shared instances. AppendJson also prints Null in place of a null item.
        /// </summary>
        public static readonly JsonObject Null = new JsonObject();
        public static readonly JsonObject True = new JsonObject(true);

        private object _object;
        private ObjectType _objectType = ObjectType.Null;
        /// <summary>
        /// Every setter and Randomize reset this to None.
        /// </summary>
        private BinaryObjectType _binaryObjectType = BinaryObjectType.None;
        /// <summary>
        /// This is 0 for plain binary. 0xff (type -1) makes DateTimeObject decode the bytes as a
        /// MessagePack timestamp.
        /// </summary>
        private byte _extensionType;
        private byte _code;

        /// <summary>
        /// C# runs this once, after the field initializers above and before the class is first
        /// used, so both delegate tables are filled by then.
        /// </summary>
        static JsonObject()
        {
            PrepareWriteMessagePackDelegates();
            PrepareReadMessagePackDelegates();
        }

        /// <summary>
        /// Everything starts as Unknown, and only the listed ASCII characters get their own kind.
        /// 'n', 't' and 'f' tag only the first letter of a keyword.
        /// </summary>
        private static FindType[] CreateFindTypeArray()
        {
            // The array has FindTypeArraySize + 1 = 129 entries, and index 128 is the shared
            // Unknown slot.
            var findTypes = new FindType[FindTypeArraySize + 1];
            for (int index = 0; index < findTypes.Length; index++)
            {
                findTypes[index] = FindType.Unknown;
            }
            // Only these four characters count as white space here; other Unicode spaces are
            // Unknown.
            findTypes[' '] = findTypes['\t'] = findTypes['\r'] = findTypes['\n'] = FindType.WhiteSpace;
            findTypes['"'] = FindType.DoubleQuote;
            findTypes['{'] = FindType.CurlyBracketStart;
            findTypes['}'] = FindType.CurlyBracketEnd;
            findTypes['['] = FindType.SquareBracketStart;
            findTypes[']'] = FindType.SquareBracketEnd;
            findTypes['n'] = FindType.Null;
            findTypes['t'] = FindType.True;
            findTypes['f'] = FindType.False;
            foreach (char c in IntegerChars)
            {
                findTypes[c] = FindType.Integer;
            }
            return findTypes;
        }

        #region Properties

        public static string FloatFormat
        {
            get { return _floatFormat; }
            set { _floatFormat = value; }
        }

        /// <summary>
        /// MessagePack maps read into this object become arrays of alternating keys and values.
        /// </summary>
        public bool DeserializeDictionaryAsList { get; set; }

        public IList<JsonObject> ArrayObject
        {
            // Gives null when the value is not an array, including when it was set from a null
            // list.
            get { return IsArray ? _object as IList<JsonObject> : null; }
        }

        public byte[] BinaryObject
        {
            get { return IsBinary ? _object as byte[] : null; }
        }

        public bool BooleanObject
        {
            // An Integer counts as true only when it is 1, so 2 gives false. Float, String and
            // other types give false.
            get { return IsBoolean ? (bool)_object : IsInteger ? 1 == IntegerObject : false; }
        }

        /// <summary>
        /// Scalars and Null count 0, as does a container holding null.
        /// </summary>
        public int Count
        {
            get
            {
                switch (_objectType)
                {
                    case ObjectType.Dictionary: return DictionaryObject?.Count ?? 0;
                    case ObjectType.ByteDictionary: return ByteDictionaryObject?.Count ?? 0;
                    case ObjectType.Array: return ArrayObject?.Count ?? 0;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// Integers are taken as ticks and marked UTC, whatever kind the original DateTime had. Any
        /// type other than Binary or Integer gives tick 0.
        /// </summary>
        public DateTime DateTimeObject
        {
            // ticks, or the MessagePack timestamp extension (type -1) that the agent's entity serializer (071) writes
            get { return IsBinary && _extensionType == 0xff ? ReadMessagePackTimestamp(BinaryObject) : new DateTime(IntegerObject, DateTimeKind.Utc); }
        }

        /// <summary>
        /// Ticks are 100 ns, so nanoseconds are divided by 100 and the remainder is dropped. In the
        /// 8-byte form, v = (500 &lt;&lt; 34) | 10 gives 10 seconds and 500 ns, which is
        /// 100,000,005 ticks after the Unix epoch.
        /// </summary>
        private static DateTime ReadMessagePackTimestamp(byte[] b)
        {
            // 4 bytes: seconds; 8 bytes: nanoseconds (30 bits) and seconds (34 bits); 12 bytes: nanoseconds, then seconds
            ulong v = b.Length == 8 ? System.Buffers.Binary.BinaryPrimitives.ReadUInt64BigEndian(b) : 0;
            // Only the 12-byte form has signed seconds, so only it can reach before the epoch. A
            // length other than 4 or 8 reads seconds from offset 4 and throws when the buffer is
            // shorter than 12 bytes.
            long seconds = b.Length == 4 ? System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(b)
                : b.Length == 8 ? (long)(v & 0x3FFFFFFFFUL) : System.Buffers.Binary.BinaryPrimitives.ReadInt64BigEndian(b.AsSpan(4));
            long nanoseconds = b.Length == 8 ? (long)(v >> 34) : b.Length == 12 ? System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(b) : 0;
            return DateTime.UnixEpoch.AddTicks(seconds * TimeSpan.TicksPerSecond + nanoseconds / 100);
        }

        public IDictionary<string, JsonObject> DictionaryObject
        {
            get { return IsDictionary ? _object as IDictionary<string, JsonObject> : null; }
        }

        public IDictionary<byte, JsonObject> ByteDictionaryObject
        {
            get { return IsByteDictionary ? _object as IDictionary<byte, JsonObject> : null; }
        }

        public double FloatObject
        {
            // A ulong above long.MaxValue converts straight to double, so 2^63 gives about 9.22e18
            // rather than a negative number. Non-numbers give 0.
            get { return IsFloat ? Convert.ToDouble(_object, CultureInfo.InvariantCulture) : (_object is ulong u ? u : (double)IntegerObject); }
        }

        public long IntegerObject
        {
            get
            {
                if (!IsInteger)
                {
                    return 0L;
                }
                // A ulong above long.MaxValue wraps, so 18446744073709551615 reads as -1.
                // Non-integers give 0.
                return _object is ulong u ? unchecked((long)u) : Convert.ToInt64(_object, CultureInfo.InvariantCulture);
            }
        }

        public ulong UnsignedIntegerObject
        {
            get
            {
                if (!IsInteger)
                {
                    return 0UL;
                }
                // A negative long wraps the other way: -1 reads as 18446744073709551615.
                return _object is ulong u ? u : unchecked((ulong)Convert.ToInt64(_object, CultureInfo.InvariantCulture));
            }
        }

        public bool IsArray => _objectType == ObjectType.Array;
        public bool IsBinary => _objectType == ObjectType.Binary;
        public bool IsBoolean => _objectType == ObjectType.Boolean;
        public bool IsByteDictionary => _objectType == ObjectType.ByteDictionary;
        public bool IsDictionary => _objectType == ObjectType.Dictionary;
        public bool IsFloat => _objectType == ObjectType.Float;
        public bool IsInteger => _objectType == ObjectType.Integer;
        public bool IsNull => _objectType == ObjectType.Null;
        public bool IsNullOrUnknown => IsNull || IsUnknown;
        public bool IsString => _objectType == ObjectType.String;
        public bool IsUnknown => _objectType == ObjectType.Unknown;

        public ObjectType JsonObjectType
        {
            get { return _objectType; }
        }

        public string StringObject
        {
            get { return IsString ? (string)_object : null; }
        }

        public TimeSpan TimeSpanObject
        {
            get { return new TimeSpan(IntegerObject); }
        }

        /// <summary>
        /// The raw value. Setting it picks the type from the value's runtime type.
        /// </summary>
        public object Value
        {
            get { return _object; }
            set
            {
                // All integer types become long (ulong only above long.MaxValue), float and
                // decimal become double, and DateTime and TimeSpan become ticks. So the kind is
                // lost, decimal precision is lost, and a float does not stay a float as it does in
                // the float constructor. char and any other type throw, after _binaryObjectType
                // has already been reset.
                _binaryObjectType = BinaryObjectType.None;
                switch (value)
                {
                    case null: SetNullObjectType(); break;
                    case string s: _object = s; _objectType = ObjectType.String; break;
                    case long or int or short or sbyte or uint or ushort or byte:
                        _object = Convert.ToInt64(value, CultureInfo.InvariantCulture); _objectType = ObjectType.Integer; break;
                    // This is the same split as the ulong constructor, so Equals sees values from
                    // both paths alike.
                    case ulong u: _object = u <= long.MaxValue ? (object)(long)u : u; _objectType = ObjectType.Integer; break;
                    case double or float or decimal:
                        _object = Convert.ToDouble(value, CultureInfo.InvariantCulture); _objectType = ObjectType.Float; break;
                    case bool b: _object = b; _objectType = ObjectType.Boolean; break;
                    case DateTime dt: _object = dt.Ticks; _objectType = ObjectType.Integer; break;
                    case TimeSpan ts: _object = ts.Ticks; _objectType = ObjectType.Integer; break;
                    case byte[] bytes: _object = bytes; _objectType = ObjectType.Binary; break;
                    case IList<JsonObject> list: _object = list; _objectType = ObjectType.Array; break;
                    case IDictionary<string, JsonObject> dictionary: _object = dictionary; _objectType = ObjectType.Dictionary; break;
                    case IDictionary<byte, JsonObject> byteDictionary: _object = byteDictionary; _objectType = ObjectType.ByteDictionary; break;
                    default:
                        throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture,
                            "Invalid object assignment due to using type '{0}'.", value.GetType().Name));
                }
            }
        }

        public JsonObject this[int index]
        {
            // An index outside the list throws from the list; a non-array gives null.
            get { return IsArray ? ArrayObject[index] : null; }
        }

        /// <summary>
        /// A missing key or a non-dictionary gives null, and the byte indexer below does the same.
        /// </summary>
        public JsonObject this[string key]
        {
            get
            {
                JsonObject json = null;
                if (IsDictionary)
                {
                    DictionaryObject.TryGetValue(key, out json);
                }
                return json;
            }
        }

        public JsonObject this[byte key]
        {
            get
            {
                JsonObject json = null;
                if (IsByteDictionary)
                {
                    ByteDictionaryObject.TryGetValue(key, out json);
                }
                return json;
            }
        }

        #endregion

        #region Constructors

        public JsonObject()
        {
        }

        /// <summary>
        /// Copies arrays and dictionaries deeply and scalars by reference. A container holding null becomes Null.
        /// </summary>
        public JsonObject(JsonObject copyFrom)
        {
            _objectType = copyFrom._objectType;
            _extensionType = copyFrom._extensionType;
            switch (_objectType)
            {
                case ObjectType.Array:
                    if (null != copyFrom._object)
                    {
                        IList<JsonObject> list = copyFrom.ArrayObject;
                        var thisList = new List<JsonObject>(Math.Max(1, list.Count));
                        foreach (JsonObject item in list)
                        {
                            thisList.Add(new JsonObject(item));
                        }
                        _object = thisList;
                    }
                    else
                    {
                        SetNullObjectType();
                    }
                    break;
                case ObjectType.Dictionary:
                    if (null != copyFrom._object)
                    {
                        // Capacity is twice the entries plus one, so 4 entries give 9. The
                        // byte-keyed copy below uses count plus one.
                        var thisDictionary = new Dictionary<string, JsonObject>(1 + (2 * copyFrom.DictionaryObject.Count));
                        foreach (KeyValuePair<string, JsonObject> kvp in copyFrom.DictionaryObject)
                        {
                            thisDictionary[kvp.Key] = new JsonObject(kvp.Value);
                        }
                        _object = thisDictionary;
                    }
                    else
                    {
                        SetNullObjectType();
                    }
                    break;
                case ObjectType.ByteDictionary:
                    if (null != copyFrom._object)
                    {
                        var thisDictionary = new Dictionary<byte, JsonObject>(1 + copyFrom.ByteDictionaryObject.Count);
                        foreach (KeyValuePair<byte, JsonObject> kvp in copyFrom.ByteDictionaryObject)
                        {
                            thisDictionary[kvp.Key] = new JsonObject(kvp.Value);
                        }
                        _object = thisDictionary;
                    }
                    else
                    {
                        SetNullObjectType();
                    }
                    break;
                case ObjectType.Binary:
                    // The bytes are cloned so the copy can change without touching the source.
                    // Strings and boxed numbers are immutable and are shared.
                    _object = (copyFrom._object as byte[])?.Clone();
                    break;
                default:
                    _object = copyFrom._object;
                    break;
            }
        }

        public JsonObject(bool value)
        {
            _object = value;
            _objectType = ObjectType.Boolean;
        }

        /// <summary>
        /// With treatAsInteger, true is stored as 1 and false as 0, which BooleanObject maps back.
        /// </summary>
        public JsonObject(bool value, bool treatAsInteger)
        {
            if (treatAsInteger)
            {
                _object = value ? 1L : 0L;
                _objectType = ObjectType.Integer;
            }
            else
            {
                _object = value;
                _objectType = ObjectType.Boolean;
            }
        }

        /// <summary>
        /// Only the ticks are kept, so DateTimeObject reads the value back with UTC kind.
        /// </summary>
        public JsonObject(DateTime value)
        {
            _object = value.Ticks;
            _objectType = ObjectType.Integer;
        }

        public JsonObject(TimeSpan value)
        {
            _object = value.Ticks;
            _objectType = ObjectType.Integer;
        }

        /// <summary>
        /// null gives a Null value, not a String.
        /// </summary>
        public JsonObject(string value)
        {
            _object = value;
            _objectType = (null == value) ? ObjectType.Null : ObjectType.String;
        }

        public JsonObject(long value)
        {
            _object = value;
            _objectType = ObjectType.Integer;
        }

        /// <summary>
        /// Values above long.MaxValue are kept as ulong, the rest as long (as the parser does).
        /// </summary>
        public JsonObject(ulong value)
        {
            _object = value <= long.MaxValue ? (object)(long)value : value;
            _objectType = ObjectType.Integer;
        }

        public JsonObject(double value)
        {
            _object = value;
            _objectType = ObjectType.Float;
        }

        /// <summary>
        /// A float stays a float so that MessagePack writes it in 4 bytes.
        /// </summary>
        public JsonObject(float value)
        {
            _object = value;
            _objectType = ObjectType.Float;
        }

        /// <summary>
        /// null gives Null rather than Binary.
        /// </summary>
        public JsonObject(byte[] value)
        {
            _object = value;
            _objectType = (null == value) ? ObjectType.Null : ObjectType.Binary;
        }

        /// <summary>
        /// A MessagePack extension value: the bytes and their extension type code.
        /// </summary>
        public JsonObject(byte[] value, byte extensionType)
            : this(value)
        {
            // This is set after this(value), so a null value becomes Null but still keeps the
            // extension type.
            _extensionType = extensionType;
        }

        /// <summary>
        /// An IP address as its text, which JsonDeserializer's GetIPAddress (and the MessagePack reader) read back.
        /// </summary>
        public JsonObject(System.Net.IPAddress value)
            : this(value?.ToString())
        {
        }

        public JsonObject(MivoRia.Common.Core.Web.IPAddressStruct value)
            : this(value.ToString())
        {
        }

        /// <summary>
        /// Unlike the dictionary constructors, a null list keeps the Array type. Count is then 0
        /// and ToString writes "[]".
        /// </summary>
        public JsonObject(IList<JsonObject> value)
        {
            _object = value;
            _objectType = ObjectType.Array;
        }

        public JsonObject(IDictionary<string, JsonObject> value)
        {
            _object = value;
            _objectType = (null == value) ? ObjectType.Null : ObjectType.Dictionary;
        }

        public JsonObject(IDictionary<byte, JsonObject> value)
        {
            _object = value;
            _objectType = (null == value) ? ObjectType.Null : ObjectType.ByteDictionary;
        }

        private JsonObject(ObjectType objectType, object value)
        {
            SetValue(objectType, value);
        }

        #endregion

        #region Parsing entry points

        /// <summary>
        /// Spaces are allowed and invalid text throws.
        /// </summary>
        public int Parse(string data)
        {
            return Parse(data, StringType.Any, true);
        }

        /// <summary>
        /// Parses data into this object and returns the index just past the value, or -1 when nothing was found.
        /// Without throwExceptionOnInvalidJson, invalid text returns -1 as in ParseSafe. The object holds no link
        /// to a parent, so keepParent changes nothing.
        /// </summary>
        public int Parse(string data, StringType stringType, bool allowSpaces = true, bool throwExceptionOnInvalidJson = true, bool keepParent = true)
        {
            // ParseSafe calls back with throwExceptionOnInvalidJson at its default of true, so the
            // two never loop. allowSpaces is not passed on and is true there.
            if (!throwExceptionOnInvalidJson)
            {
                return ParseSafe(data, stringType);
            }
            // The object is reset first, so null data leaves a Null value and returns -1.
            SetNullObjectType();
            _binaryObjectType = BinaryObjectType.None;
            if (null == data)
            {
                return -1;
            }
            // The last index is passed, so an empty string passes -1.
            return Parse(data, 0, data.Length - 1, stringType, allowSpaces);
        }

        /// <summary>
        /// Like Parse, but a format error is logged (when a logger is given) and returns -1 instead of throwing.
        /// The text is Unicode-normalized first when normalizeUnicode is set (form C unless normalizeType says otherwise).
        /// </summary>
        public int ParseSafe(string data, StringType stringType = StringType.Any, bool normalizeUnicode = false, ILogger log = null, NormalizationForm? normalizeType = null)
        {
            try
            {
                if (normalizeUnicode && null != data)
                {
                    data = data.Normalize(normalizeType ?? NormalizationForm.FormC);
                }
                return Parse(data, stringType, true);
            }
            catch (Exception e) when (e is JsonObjectException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                log?.Warn("JsonObject.ParseSafe: {0}", e.Message);
                // Parsing may have changed the object before it failed, so it is reset to Null.
                SetNullObjectType();
                return -1;
            }
        }

        public static JsonObject ParseJson(string data)
        {
            var json = new JsonObject();
            // Invalid text throws here; only ParseSafe returns -1.
            json.Parse(data);
            return json;
        }

        /// <summary>
        /// The object is reset to Null first, and null data returns -1.
        /// </summary>
        private int ParseOld(string data)
        {
            SetNullObjectType();
            return (null != data) ? ParseOld(data, 0, data.Length - 1) : -1;
        }

        /// <summary>
        /// Skips white space from indexStart and returns the index of the next token (its kind in findType), or -1.
        /// </summary>
        private static int UpdateIndexesOld(string data, int indexStart, int indexEnd, ref FindType findType)
        {
            // Returns -1 both at the end of the range and at the first Unknown character.
            while (indexStart <= indexEnd)
            {
                // Any char at or above 0x80 lands on the shared Unknown slot; 'é' (0xE9) maps to
                // index 128.
                findType = FindTypeArray[Math.Min(FindTypeArraySize, data[indexStart])];
                if (FindType.WhiteSpace != findType)
                {
                    return FindType.Unknown == findType ? -1 : indexStart;
                }
                indexStart++;
            }
            return -1;
        }

        /// <summary>
        /// Moves index past the separator that follows an item: ',' continues, the closing bracket ends the container (stop).
        /// </summary>
        private static void FindItemEnd(string data, ref int index, char closingBracket, ref bool stop, bool allowSpaces)
        {
            // The scan is bounded by the end of the string, not by an end index. White space is
            // skipped only with allowSpaces, and char.IsWhiteSpace accepts more than the four
            // characters in FindTypeArray.
            while (index < data.Length)
            {
                char c = data[index];
                if (',' == c)
                {
                    index++;
                    return;
                }
                if (c == closingBracket)
                {
                    index++;
                    stop = true;
                    return;
                }
                // Any other character, or running out of text, reaches the throw below with the
                // position reached.
                if (!(allowSpaces && char.IsWhiteSpace(c)))
                {
                    break;
                }
                index++;
            }
            throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidFormat, index));
        }

        private static int FindDoubleQuoteEndOld(string data, int indexStart, int indexEnd)
        {
            return FindDoubleQuoteEnd(data, indexStart, indexEnd);
        }

        /// <summary>
        /// Decodes the JSON string content data[index..index+length) and checks it against stringType.
        /// </summary>
        private static string ConvertStringFromJson(string data, int index, int length, StringType stringType)
        {
            string value = data.Substring(index, length);
            if (StringType.Any != stringType)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    if (c > 0x7e || c < 0x20 || (StringType.AsciiNoEscaped == stringType && '\\' == c))
                    {
                        throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, InvalidAsciiString, index + i));
                    }
                }
            }
            // The regex decoder runs only when a backslash is present.
            return value.IndexOf('\\') < 0 ? value : ConvertStringFromJson(value);
        }

        /// <summary>
        /// Unescapes JSON string content, checked against stringType.
        /// </summary>
        public static string ConvertStringFromJson(string input, StringType stringType)
        {
            return null == input ? null : ConvertStringFromJson(input, 0, input.Length, stringType);
        }

        private static string ConvertStringFromJsonOld(string input)
        {
            return ConvertStringFromJson(input);
        }

        #endregion

        #region Text, equality, randomize

        /// <summary>
        /// The JSON text indented for reading (two spaces per level).
        /// </summary>
        public string ToStringFormatted()
        {
            // The text goes through Newtonsoft.Json, so it must be text that library can parse.
            return Newtonsoft.Json.Linq.JToken.Parse(ToString()).ToString(Newtonsoft.Json.Formatting.Indented);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            AppendJson(sb);
            return sb.ToString();
        }

        private void AppendJson(StringBuilder sb)
        {
            int index = 0;
            switch (_objectType)
            {
                case ObjectType.Array:
                    sb.Append('[');
                    foreach (JsonObject item in ArrayObject ?? Array.Empty<JsonObject>())
                    {
                        if (0 < index++)
                        {
                            sb.Append(',');
                        }
                        (item ?? Null).AppendJson(sb);
                    }
                    sb.Append(']');
                    break;
                case ObjectType.Dictionary:
                    sb.Append('{');
                    foreach (KeyValuePair<string, JsonObject> kvp in DictionaryObject ?? new Dictionary<string, JsonObject>())
                    {
                        if (0 < index++)
                        {
                            sb.Append(',');
                        }
                        sb.Append('"').Append(ConvertStringToJson(kvp.Key)).Append("\":");
                        (kvp.Value ?? Null).AppendJson(sb);
                    }
                    sb.Append('}');
                    break;
                case ObjectType.ByteDictionary:
                    sb.Append('{');
                    foreach (KeyValuePair<byte, JsonObject> kvp in ByteDictionaryObject ?? new Dictionary<byte, JsonObject>())
                    {
                        if (0 < index++)
                        {
                            sb.Append(',');
                        }
                        // Byte keys are written as bare numbers, e.g. {3:"x"}.
                        sb.Append(kvp.Key.ToString(CultureInfo.InvariantCulture)).Append(':');
                        (kvp.Value ?? Null).AppendJson(sb);
                    }
                    sb.Append('}');
                    break;
                case ObjectType.Float:
                    double d = FloatObject;
                    // Without FloatFormat, "R" gives text that reads back to the same double; 0.1
                    // gives "0.1".
                    sb.Append(null == _floatFormat ? d.ToString("R", CultureInfo.InvariantCulture) : d.ToString(_floatFormat, CultureInfo.InvariantCulture));
                    break;
                case ObjectType.Integer:
                    // A ulong above long.MaxValue prints unsigned, e.g. 18446744073709551615.
                    sb.Append(Convert.ToString(_object, CultureInfo.InvariantCulture));
                    break;
                case ObjectType.String:
                    sb.Append('"').Append(ConvertStringToJson((string)_object)).Append('"');
                    break;
                case ObjectType.Boolean:
                    sb.Append((bool)_object ? TrueString : FalseString);
                    break;
                case ObjectType.Binary:
                    // Written as Base64 in quotes. The extension type is not in the text, so a
                    // timestamp prints as its raw bytes.
                    sb.Append('"').Append(Convert.ToBase64String(BinaryObject ?? Array.Empty<byte>())).Append('"');
                    break;
                default:
                    // Null and Unknown both print null.
                    sb.Append(NullString);
                    break;
            }
        }

        public bool Equals(JsonObject other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The types must match, so Integer 1 and Float 1.0 are not equal.
            if (null == other || _objectType != other._objectType)
            {
                return false;
            }
            switch (_objectType)
            {
                case ObjectType.Array:
                    IList<JsonObject> a = ArrayObject, b = other.ArrayObject;
                    if (null == a || null == b || a.Count != b.Count)
                    {
                        // Two null lists are equal. A null and a non-null list, or lists of
                        // different sizes, are not.
                        return a == b;
                    }
                    for (int index = 0; index < a.Count; index++)
                    {
                        if (!Equals(a[index], b[index]))
                        {
                            return false;
                        }
                    }
                    return true;
                case ObjectType.Dictionary:
                    return DictionaryEquals(DictionaryObject, other.DictionaryObject);
                case ObjectType.ByteDictionary:
                    return DictionaryEquals(ByteDictionaryObject, other.ByteDictionaryObject);
                case ObjectType.Binary:
                    // The extension type counts, so the same bytes with types 0 and 0xff differ.
                    return _extensionType == other._extensionType && ((ReadOnlySpan<byte>)BinaryObject).SequenceEqual(other.BinaryObject);
                case ObjectType.Integer:
                    // Both the bits and the storage count: long -1 and ulong 18446744073709551615
                    // share bits but are not equal.
                    return UnsignedIntegerObject == other.UnsignedIntegerObject && (_object is ulong) == (other._object is ulong);
                case ObjectType.Float:
                    // Uses double.Equals, so NaN equals NaN and 0.0 equals -0.0.
                    return FloatObject.Equals(other.FloatObject);
                default:
                    // Boolean and String compare by value. Null and Unknown hold null, so two
                    // values of the same one of these types are equal.
                    return Equals(_object, other._object);
            }
        }

        private static bool DictionaryEquals<TKey>(IDictionary<TKey, JsonObject> a, IDictionary<TKey, JsonObject> b)
        {
            if (null == a || null == b || a.Count != b.Count)
            {
                return a == b;
            }
            foreach (KeyValuePair<TKey, JsonObject> kvp in a)
            {
                if (!b.TryGetValue(kvp.Key, out JsonObject value) || !Equals(kvp.Value, value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Equals(JsonObject a, JsonObject b)
        {
            return null == a ? null == b : a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JsonObject);
        }

        public override int GetHashCode()
        {
            // Only String, Integer and Boolean mix in their value; containers, floats and binary
            // hash by type alone, so equal values always hash equal. Integers qualify because
            // Equals also demands the same storage, so equal integers box the same value.
            return HashCode.Combine(_objectType, IsString || IsInteger || IsBoolean ? _object : null);
        }

        /// <summary>
        /// Fills this value with random data of its current type (containers: each item); Null/Unknown become a random string.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            var random = Random.Shared;
            switch (_objectType)
            {
                case ObjectType.Array:
                    foreach (JsonObject item in ArrayObject ?? Array.Empty<JsonObject>())
                    {
                        item?.Randomize(parameters);
                    }
                    break;
                case ObjectType.Dictionary:
                    foreach (JsonObject item in DictionaryObject?.Values ?? (ICollection<JsonObject>)Array.Empty<JsonObject>())
                    {
                        item?.Randomize(parameters);
                    }
                    break;
                case ObjectType.ByteDictionary:
                    foreach (JsonObject item in ByteDictionaryObject?.Values ?? (ICollection<JsonObject>)Array.Empty<JsonObject>())
                    {
                        item?.Randomize(parameters);
                    }
                    break;
                case ObjectType.Integer:
                    // NextInt64 returns 0 up to long.MaxValue - 1, so randomized integers are
                    // never negative.
                    _object = random.NextInt64();
                    break;
                case ObjectType.Float:
                    // The result is from 0 up to, but not including, 1,000,000.
                    _object = random.NextDouble() * 1000000.0;
                    break;
                case ObjectType.Boolean:
                    _object = 0 == random.Next(2);
                    break;
                case ObjectType.Binary:
                    // The upper bound is exclusive, giving 1 to 63 bytes. The extension type is
                    // kept.
                    var bytes = new byte[random.Next(1, 64)];
                    random.NextBytes(bytes);
                    _object = bytes;
                    break;
                default:
                    const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                    var sb = new StringBuilder();
                    // The upper bound is exclusive, giving 1 to 31 characters.
                    for (int length = random.Next(1, 32); 0 < length; length--)
                    {
                        sb.Append(chars[random.Next(chars.Length)]);
                    }
                    _object = sb.ToString();
                    // A Null or Unknown value becomes a String.
                    _objectType = ObjectType.String;
                    break;
            }
            _binaryObjectType = BinaryObjectType.None;
        }

        #endregion

        #region Binary (MessagePack) form of the object and of byte-keyed records

        public override void Write(BinaryWriter writer)
        {
            WriteMessagePack(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ReadMessagePack(reader);
        }

        /// <summary>Writes the MessagePack form; with writeVersion a leading version number 0 goes first, which Read(reader, true) skips.</summary>
        public void Write(BinaryWriter writer, bool writeVersion)
        {
            // The version goes out as its own MessagePack integer ahead of the value.
            if (writeVersion)
            {
                WriteMessagePack(writer, (byte)0);
            }
            WriteMessagePack(writer);
        }

        /// <summary>Reads the MessagePack form; with readVersion a leading version number (as ReadBson reads it) comes first.</summary>
        public void Read(BinaryReader reader, bool readVersion)
        {
            if (readVersion)
            {
                // the version is optional: the agent's entity lists (071, e.g. a legacy test's payload from TestEng) start with the array
                int code = reader.BaseStream.ReadByte();
                // Puts the peeked byte back, so the stream must be seekable.
                reader.BaseStream.Position--;
                // A positive fixint (below 0x80) or a uint8 (0xcc) is taken as the version. Map
                // and array headers such as 0x80 to 0x9f or 0xdc are left for ReadMessagePack,
                // which reads from that byte.
                if (code < 0x80 || code == 0xcc)
                    ReadMessagePackByte(reader);
            }
            ReadMessagePack(reader);
        }

        /// <summary>
        /// Writes a byte-keyed record as a MessagePack map. With writeVersion the record's Version goes first
        /// (as a MessagePack integer) so that ReadByteBson can restore it; capacityHint sizes the dictionary.
        /// </summary>
        public static void WriteByteBson<T>(T data, BinaryWriter writer, bool writeVersion = false, int capacityHint = 0)
            where T : IJsonWriterByteDictionary
        {
            // The dictionary is sized by the larger of the hint and the record's
            // DictionaryCapacity.
            var dictionary = new Dictionary<byte, JsonObject>(Math.Max(capacityHint, data.DictionaryCapacity));
            data.Write(dictionary);
            if (writeVersion)
            {
                // The version comes before the map, and a record that is not BaseVersionedData
                // writes 0.
                WriteMessagePack(writer, (data as BaseVersionedData)?.Version ?? 0);
            }
            new JsonObject(dictionary).WriteMessagePack(writer);
        }

        /// <summary>
        /// Writes a record's string-keyed dictionary (its Write(IDictionary)) as a MessagePack map; with writeVersion the
        /// record's Version goes first so that ReadBson can restore it.
        /// </summary>
        public static void WriteBson<T>(T data, BinaryWriter writer, bool writeVersion = false, int capacityHint = 0)
            where T : IJsonWriterDictionary
        {
            var dictionary = new Dictionary<string, JsonObject>(Math.Max(capacityHint, data.DictionaryCapacity));
            data.Write(dictionary);
            if (writeVersion)
            {
                WriteMessagePack(writer, (data as BaseVersionedData)?.Version ?? 0);
            }
            new JsonObject(dictionary).WriteMessagePack(writer);
        }

        public static void ReadBson<T>(T data, BinaryReader reader, bool readVersion = false)
            where T : IJsonReaderDictionary
        {
            if (readVersion)
            {
                // The version is read as one byte and stored only on a BaseVersionedData record;
                // other records drop it.
                byte version = ReadMessagePackByte(reader);
                if (data is BaseVersionedData versioned) versioned.Version = version;
            }
            var json = new JsonObject();
            json.ReadMessagePack(reader);
            // A payload that is not a string-keyed map hands Read an empty dictionary rather than
            // null.
            data.Read(json.DictionaryObject ?? new Dictionary<string, JsonObject>());
        }

        public static void ReadByteBson<T>(T data, BinaryReader reader, bool readVersion = false)
            where T : IJsonReaderByteDictionary
        {
            if (readVersion)
            {
                byte version = ReadMessagePackByte(reader);
                if (data is BaseVersionedData versioned) versioned.Version = version;
            }
            var json = new JsonObject();
            json.ReadMessagePack(reader);
            // Likewise, a payload that is not a byte-keyed map gives an empty dictionary.
            data.Read(json.ByteDictionaryObject ?? new Dictionary<byte, JsonObject>());
        }

        #endregion

        #region JSON text of objects

        /// <summary>
        /// JSON text of an object: its own writer (IJsonWriterDictionary / IJsonWriter) when it has one, else its public properties.
        /// </summary>
        public static string ToJson(object item)
        {
            // A type with no writer, or a writer that yields null, falls back to reflection
            // through ConvertObjectToJson. null prints "null".
            return ToJsonObject(item)?.ToString() ?? ConvertObjectToJson(item);
        }

        /// <summary>
        /// JSON array of the first count items (all when count is negative); converter overrides the default conversion.
        /// </summary>
        public static string ToJson<T>(IEnumerable<T> items, Func<T, JsonObject> converter, int count = -1)
        {
            var sb = new StringBuilder("[");
            int index = 0;
            if (null != items)
            {
                foreach (T item in items)
                {
                    // A negative count means all items, and 0 gives "[]".
                    if (0 <= count && index >= count)
                    {
                        break;
                    }
                    if (0 < index++)
                    {
                        sb.Append(',');
                    }
                    // A converter that returns null falls back to the default conversion for that
                    // item.
                    JsonObject json = null != converter ? converter(item) : ToJsonObject(item);
                    sb.Append(null != json ? json.ToString() : ConvertObjectToJson(item));
                }
            }
            return sb.Append(']').ToString();
        }

        /// <summary>
        /// JSON text of one item; converter overrides the default conversion, formatted indents the text for reading.
        /// </summary>
        public static string ToJson<T>(T item, Func<T, JsonObject> converter, bool formatted)
        {
            JsonObject json = null != converter ? converter(item) : ToJsonObject(item);
            string jsonText = null != json ? json.ToString() : ConvertObjectToJson(item);
            return formatted ? Newtonsoft.Json.Linq.JToken.Parse(jsonText).ToString(Newtonsoft.Json.Formatting.Indented) : jsonText;
        }

        private static JsonObject ToJsonObject(object item)
        {
            // null becomes a Null object rather than null, and a JsonObject is returned itself,
            // not copied. IJsonWriterDictionary is tried before IJsonWriter, so a type with both
            // uses its dictionary form here; ConvertObjectToJsonObject tries them the other way
            // round.
            switch (item)
            {
                case null:
                    return new JsonObject();
                case JsonObject json:
                    return json;
                case IJsonWriterDictionary writerDictionary:
                    var dictionary = new Dictionary<string, JsonObject>(writerDictionary.DictionaryCapacity);
                    writerDictionary.Write(dictionary);
                    return new JsonObject(dictionary);
                case IJsonWriter writer:
                    // The writer may hand back null, which callers treat as having no writer.
                    writer.Write(out JsonObject result);
                    return result;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets type and value together; the value must suit the type.
        /// </summary>
        public void SetValue(ObjectType objectType, object value)
        {
            _binaryObjectType = BinaryObjectType.None;
            switch (objectType)
            {
                // Null and Unknown accept only a null value.
                case ObjectType.Null:
                case ObjectType.Unknown:
                    if (null != value)
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedNull);
                    }
                    _object = null;
                    _objectType = objectType;
                    return;
                case ObjectType.String:
                    // Any non-null value is stored as its ToString text, so 5 becomes "5". A null
                    // value gives Null.
                    _object = value?.ToString();
                    _objectType = null == value ? ObjectType.Null : ObjectType.String;
                    return;
            }
            // The object is already changed when the mismatch below throws:
            // SetValue(ObjectType.Float, 5) stores Integer 5 and then throws. A null value leaves
            // Null without throwing, whatever objectType was asked for.
            Value = value;
            if (null != value && _objectType != objectType)
            {
                throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture,
                    "Value of type '{0}' does not fit JSON type {1}.", value.GetType().Name, objectType));
            }
        }

        #endregion


        /// <summary>
        /// This escapes a .NET string for use inside JSON quotes but does not add the quotes. null
        /// returns null and an empty string returns an empty string. The input is split on '\n' and
        /// "\n" is written between the pieces, so every newline is escaped.
        /// </summary>
        /// <summary>
        /// As ConvertStringToJson(input); the escaped text is also appended to appendTo when given.
        /// </summary>
        public static string ConvertStringToJson(string input, StringBuilder appendTo)
        {
            // A null input returns null and appends nothing.
            string json = ConvertStringToJson(input);
            appendTo?.Append(json);
            return json;
        }

        public static string ConvertStringToJson(string input)
        {
            if (null == input)
            {
                return null;
            }

            if (0 == input.Length)
            {
                return string.Empty;
            }

            const string scQuote = "\"";
            const string scBackslash = "\\";
            const string scForwardSlash = "/";
            const char scBackSpace = '\x0008';
            // Splitting on '\n' writes each newline as the two characters \n between the pieces,
            // so the regex never needs to match it.
            string[] arrayString = input.Split('\n');
            int length = arrayString.Length;
            string lineString = null;
            Match matchThis = null;
            StringBuilder sb = new StringBuilder(input.Length);
            char c;

            for (int lineStringIndex = 0; lineStringIndex < length; lineStringIndex++)
            {
                if (0 < lineStringIndex)
                {
                    sb.Append(@"\n");
                }
                lineString = arrayString[lineStringIndex];

                while (0 < lineString.Length)
                {
                    matchThis = RegexCheckToJson.Match(lineString);
                    if (matchThis.Success)
                    {
                        // Group 1 is copied as it is; the backslash is then followed by the escape
                        // letter chosen below.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\\", matchThis.Groups[1]);
                        // Group 3 becomes the new remainder, so the loop walks the line one
                        // escapable character at a time.
                        c = matchThis.Groups[2].ToString()[0];
                        lineString = matchThis.Groups[3].ToString();

                        switch (c)
                        {
                            case '"':
                                sb.Append(scQuote);
                                break;
                            case '\\':
                                sb.Append(scBackslash);
                                break;
                            case '/':
                                sb.Append(scForwardSlash);
                                break;
                            case '\r':
                                sb.Append(@"r");
                                break;
                            case '\t':
                                sb.Append(@"t");
                                break;
                            case scBackSpace:
                                sb.Append(@"b");
                                break;
                            case '\x000C':
                                sb.Append(@"f");
                                break;
                            default:
                                sb.AppendFormat(CultureInfo.InvariantCulture, "u{0:X4}", (int) c);
                                break;
                        }
                    }
                    else
                    {
                        sb.Append(lineString);
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        public static string ConvertStringFromJson(string input)
        {
            if (null == input)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(input.Length);
            Match matchThis = null;
            char c;
            string substring = null;

            while (true)
            {
                // The lazy group 1 stops at the first valid escape. So backslash, backslash, n
                // yields a backslash followed by n, not a newline.
                matchThis = RegexCheckFromJson.Match(input);
                if (!matchThis.Success)
                {
                    break;
                }

                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", matchThis.Groups[1]);
                substring = matchThis.Groups[2].ToString();
                c = substring[0];
                input = matchThis.Groups[3].ToString();

                switch (c)
                {
                    case '"':
                        sb.Append('"');
                        break;
                    case 'n':
                        sb.Append('\n');
                        break;
                    case '\\':
                        sb.Append('\\');
                        break;
                    case 'r':
                        sb.Append('\r');
                        break;
                    case 't':
                        sb.Append('\t');
                        break;
                    case '/':
                        sb.Append('/');
                        break;
                    case 'b':
                        sb.Append('\x0008');
                        break;
                    case 'f':
                        sb.Append('\x000C');
                        break;
                    default:
                        // Parses the four hex digits after 'u', so "u00e9" gives 'é'.
                        c = (char) int.Parse(substring.Substring(1), System.Globalization.NumberStyles.HexNumber);
                        sb.Append(c);
                        break;
                }
            }

            // The text after the last escape is appended unchanged.
            sb.Append(input);
            return sb.ToString();
        }

        public static string ConvertCollectionToJson(ICollection collection)
        {
            int level = 0;
            return ConvertCollectionToJson(collection, ref level, MaxLevelDefault);
        }

        /// <summary>
        /// level is shared by reference across the recursive calls, so the depth counts every
        /// nested collection and object. Past maxLevel, "NA" is written in place of the value, with
        /// no surrounding quotes.
        /// </summary>
        public static string ConvertCollectionToJson(ICollection collection, ref int level, int maxLevel)
        {
            // level rises before the check and falls on every exit, so it equals the current depth
            // only while this call runs.
            ++level;
            if (level > maxLevel)
            {
                --level;
                return NotAvailableString;
            }

            int count = 0;
            StringBuilder sb = new StringBuilder();
            if (null != collection)
            {
                // A dictionary is written as an array of its values, and its keys are dropped:
                // {a:1, b:2} gives [1,2].
                IDictionary dictionary = collection as IDictionary;
                if (null != dictionary)
                {
                    collection = dictionary.Values;
                }
            
                sb.Append("[");
                foreach (object obj in collection)
                {
                    if (0 < count++)
                    {
                        sb.Append(",");
                    }
                    sb.Append(ConvertObjectToJson(obj, ref level, maxLevel));
                }
                sb.Append("]");
            }
            else
            {
                // A null collection is written as null.
                sb.Append(NullString);
            }
            --level;

            return sb.ToString();
        }

        /// <summary>
        /// Keys go through ConvertObjectToJson, so only string keys come out quoted. Nesting depth
        /// is not tracked here; each value starts again at level 0.
        /// </summary>
        public static string ConvertDictionaryToJson(IDictionary dictionary)
        {
            int count = 0;
            StringBuilder sb = new StringBuilder();

            if (null != dictionary)
            {
                sb.Append("{");
                foreach (object key in dictionary.Keys)
                {
                    if (0 < count++)
                    {
                        sb.Append(",");
                    }
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}:{1}",
                                    ConvertObjectToJson(key),
                                    ConvertObjectToJson(dictionary[key]));
                }
                sb.Append("}");
            }
            else
            {
                sb.Append(NullString);
            }

            return sb.ToString();
        }

        public static string ConvertObjectToJson(object value)
        {
            int level = 0;
            return ConvertObjectToJson(value, ref level, MaxLevelDefault);
        }

        /// <summary>
        /// This serializes any object by reflection. Primitives are written directly, strings are
        /// escaped and quoted, byte arrays become quoted hex, collections become arrays, and other
        /// objects become public instance properties. Depth beyond maxLevel yields "NA".
        /// </summary>
        public static string ConvertObjectToJson(object value, ref int level, int maxLevel)
        {
            ++level;
            if (level > maxLevel)
            {
                --level;
                return NotAvailableString;
            }

            StringBuilder sb = new StringBuilder();
            Type type = null;

            if (null != value)
            {
                type = value.GetType();
                // IsPrimitive also covers char, which ToString writes unquoted: 'a' gives a.
                if (type.IsPrimitive)
                {
                    if (value is bool)
                    {
                        // "True" and "False" are lowered to true and false.
                        sb.Append(value.ToString().ToLowerInvariant());
                    }
                    else if ((value is float) || (value is double))
                    {
                        // Float and double are always written with three decimals, regardless of
                        // FloatFormat. For example, 1.23456 becomes "1.235".
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:f3}", value);
                    }
                    else
                    {
                        sb.Append(value.ToString());
                    }
                }
                else if (value is string)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"",
                        ConvertStringToJson(value.ToString()));
                }
                else if (value is System.DateTime)
                {
                    // Written unquoted, in the DateTimeUtility format.
                    sb.Append(DateTimeUtility.GetString((System.DateTime) value, DateTimeUtility.Format.YYYYMMDDHHMISSMSC));
                }
                else if (value is byte[])
                {
                    // This is checked before ICollection because a byte[] is also an ICollection.
                    // The bytes are written as a quoted hex string rather than an array of
                    // numbers.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"",
                        StringUtility.ConvertByteArrayToHexString((byte[]) value));
                }
                else if (value is ICollection)
                {
                    // level is passed on, so the collection's items count against the same limit.
                    sb.Append(ConvertCollectionToJson((ICollection) value, ref level, maxLevel));
                }
                else if (type.IsEnum)
                {
                    // Enums are written with their ToString() form, unquoted, so the output is not
                    // valid JSON for named values.
                    sb.Append(value);
                }
                else if (value is System.IO.Stream || value is ILogger)
                {
                    // Streams and loggers are not walked; they become "NA".
                    sb.Append(NotAvailableString);
                }
                else
                {
                    PropertyInfo propertyInfo = null;
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
                    PropertyInfo[] propertyInfoArray = type.GetProperties(flags);

                    int length = propertyInfoArray.Length;
                    int index = 0;
                    int count = 0;
                    sb.Append("{");

                    string propertyName;
                    for (; index < length; index++)
                    {
                        propertyInfo = propertyInfoArray[index];
                        propertyName = propertyInfo.ToString();
                        // Indexer properties have a signature ending in ']', so they are skipped
                        // because they cannot be read without arguments.
                        if (!propertyName[propertyName.Length - 1].Equals(']'))
                        {
                            if (0 < count++)
                            {
                                sb.Append(",");
                            }
                            // A getter that throws propagates, wrapped by reflection, and ends the
                            // whole conversion. A cycle between objects stops at maxLevel with
                            // "NA" instead of recursing without end.
                            sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1}",
                                            propertyInfo.Name,
                                            ConvertObjectToJson(propertyInfo.GetValue(value, null), ref level, maxLevel));                            
                        }
                    }

                    sb.Append("}");
                }
            }
            else
            {
                sb.Append(NullString);
            }
            // level is restored on the way out, so sibling values start at the same depth.
            --level;

            return sb.ToString();
        }

        /// <summary>
        /// An empty or null input gives a Null JsonObject, not an empty array.
        /// </summary>
        public static JsonObject ConvertListToJsonObject<T>(IList<T> list) where T : IJsonWriter
        {
            JsonObject json = null;
            int count = (null != list) ? list.Count : 0;
            if (0 < count)
            {
                JsonObject jsonTmp = null;
                List<JsonObject> jsonList = new List<JsonObject>(count);
                for (int index = 0; index < count; index++)
                {
                    // Each item writes its own JsonObject, and a null result is kept in the list.
                    list[index].Write(out jsonTmp);
                    jsonList.Add(jsonTmp);
                }
                json = new JsonObject(jsonList);
            }
            else
            {
                json = new JsonObject();
            }
            return json;
        }

        public static JsonObject ConvertArrayToJsonObject<T>(T[] array) where T : IJsonWriter
        {
            JsonObject json = null;
            int count = (null != array) ? array.Length : 0;
            if (0 < count)
            {
                JsonObject jsonTmp = null;
                List<JsonObject> jsonList = new List<JsonObject>(count);
                for (int index = 0; index < count; index++)
                {
                    array[index].Write(out jsonTmp);
                    jsonList.Add(jsonTmp);
                }
                json = new JsonObject(jsonList);
            }
            else
            {
                json = new JsonObject();
            }
            return json;
        }

        /// <summary>
        /// An existing list is cleared even when the JSON is not an array. A null list is created
        /// only when there is at least one item.
        /// </summary>
        public static void ConvertJsonObjectToList<T>(JsonObject json, ref List<T> list) where T : class, IJsonReader, new()
        {
            // json itself must not be null; only its ArrayObject may be.
            IList<JsonObject> jsonList = json.ArrayObject;
            int count = (null != jsonList) ? jsonList.Count : 0;
            T t = null;
            if (null != list)
            {
                list.Clear();
            }
            if (0 < count)
            {
                if (null == list)
                {
                    list = new List<T>(count);
                }
                foreach (JsonObject jsonTmp in jsonList)
                {
                    t = new T();
                    t.Read(jsonTmp);
                    list.Add(t);
                }
            }
        }

        public static JsonObject ConvertDictionaryToJsonObject<T>(IDictionary<string, T> dictionary)
            where T : IJsonWriter
        {
            JsonObject json = null;
            int count = (null != dictionary) ? dictionary.Count : 0;
            // An empty or null dictionary gives a Null object, not {}.
            if (0 < count)
            {
                JsonObject jsonTmp = null;
                Dictionary<string, JsonObject> jsonDictionary = new Dictionary<string, JsonObject>(1 + count);
                foreach (KeyValuePair<string, T> kvp in dictionary)
                {
                    kvp.Value.Write(out jsonTmp);
                    jsonDictionary[kvp.Key] = jsonTmp;
                }
                json = new JsonObject(jsonDictionary);
            }
            else
            {
                json = new JsonObject();
            }
            return json;
        }

        public static JsonObject ConvertDictionaryToJsonObject<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
            where TValue : IJsonWriter, IKey
        {
            return ConvertDictionaryToJsonObject<TKey, TValue>(dictionary, null);
        }

        public static JsonObject ConvertDictionaryToJsonObject<TKey, TValue>(IDictionary<TKey, TValue> dictionary, ConvertObjectToStringDelegate delKeyToString)
            where TValue : IJsonWriter, IKey
        {
            JsonObject json = null;
            int count = (null != dictionary) ? dictionary.Count : 0;
            string key = null;
            if (0 < count)
            {
                JsonObject jsonTmp = null;
                Dictionary<string, JsonObject> jsonDictionary = new Dictionary<string, JsonObject>(1 + count);
                foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
                {
                    kvp.Value.Write(out jsonTmp);
                    // Keys come from ToString or the delegate, and two keys with the same text
                    // keep the later value.
                    key = (null == delKeyToString) ? kvp.Key.ToString() : delKeyToString(kvp.Key);
                    jsonDictionary[key] =jsonTmp;
                }
                json = new JsonObject(jsonDictionary);
            }
            else
            {
                json = new JsonObject();
            }
            return json;
        }

        /// <summary>
        /// An existing dictionary is cleared first. Later entries with the same key overwrite
        /// earlier ones rather than throwing.
        /// </summary>
        public static void ConvertJsonObjectToDictionary<T>(JsonObject json, ref Dictionary<string, T> dictionary)
            where T : class, IJsonReader, new()
        {
            IDictionary<string, JsonObject> jsonDictionary = json.DictionaryObject;
            int count = (null != jsonDictionary) ? jsonDictionary.Count : 0;
            T t = null;
            if (null != dictionary)
            {
                dictionary.Clear();
            }
            if (0 < count)
            {
                if (null == dictionary)
                {
                    dictionary = new Dictionary<string, T>(1 + count);
                }
                foreach (KeyValuePair<string, JsonObject> kvp in jsonDictionary)
                {
                    t = new T();
                    t.Read(kvp.Value);
                    dictionary[kvp.Key] = t;
                }
            }
        }

        public static void ConvertJsonObjectToDictionary<TKey, TValue>(JsonObject json, ref Dictionary<TKey, TValue> dictionary) where TValue : class, IJsonReader, IKey, new()
        {
            ConvertJsonObjectToDictionary<TKey, TValue>(json, ref dictionary, null);
        }

        public static void ConvertJsonObjectToDictionary<TKey, TValue>(JsonObject json, ref Dictionary<TKey, TValue> dictionary, ConvertStringToObjectDelegate delStringToKey) where TValue : class, IJsonReader, IKey, new()
        {
            IDictionary<string, JsonObject> jsonDictionary = json.DictionaryObject;
            int count = (null != jsonDictionary) ? jsonDictionary.Count : 0;
            TValue t = null;
            TKey key = default(TKey);
            if (null != dictionary)
            {
                dictionary.Clear();
            }
            if (0 < count)
            {
                if (null == dictionary)
                {
                    dictionary = new Dictionary<TKey, TValue>(1 + count);
                }
                foreach (KeyValuePair<string, JsonObject> kvp in jsonDictionary)
                {
                    t = new TValue();
                    t.Read(kvp.Value);
                    // Without a converter, the key comes from the value's own Key after Read, and
                    // the JSON key is ignored. The cast throws when the types do not match.
                    key = (TKey)((null == delStringToKey) ? t.Key : delStringToKey(kvp.Key));
                    dictionary[key] = t;
                }
            }
        }

        /// <summary>
        /// The JSON form of obj through its IJsonWriter (the form its IJsonReader reads), else its
        /// IJsonWriterDictionary (an empty object for null).
        /// </summary>
        public static JsonObject ConvertObjectToJsonObject<T>(T obj)
        {
            // IJsonWriter is tried first, so a type with both forms uses it here. A null obj
            // reaches ToJsonObject and returns Null without throwing.
            if (obj is IJsonWriter writer)
            {
                writer.Write(out JsonObject json);
                return json;
            }
            return ToJsonObject(obj) ?? throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture,
                "Type '{0}' has no JSON writer.", obj.GetType().Name));
        }

        public static void ConvertJsonObjectToObject<T>(JsonObject json, ref T obj)
            where T : class, new()
        {
            ConvertJsonObjectToObject<T>(json, ref obj, false);
        }

        public static void ConvertJsonObjectToObject<T>(JsonObject json, ref T obj, bool setObjectToNullIfJsonObjectIsNull)
            where T : class, new()
        {
            // A JSON Null or Unknown leaves obj null only when the flag is set; otherwise Read is
            // called anyway, creating the object first if it is missing.
            if (!(setObjectToNullIfJsonObjectIsNull && json.IsNullOrUnknown))
            {
                if (null == obj)
                {
                    obj = new T();
                }
                // The reader interfaces are tried in this order. A non-dictionary JSON value gives
                // the dictionary readers an empty dictionary.
                switch (obj)
                {
                    case IJsonReader reader: reader.Read(json); break;
                    case IJsonReaderDictionary readerDictionary: readerDictionary.Read(json.DictionaryObject ?? new Dictionary<string, JsonObject>()); break;
                    case IJsonReaderByteDictionary readerByteDictionary: readerByteDictionary.Read(json.ByteDictionaryObject ?? new Dictionary<byte, JsonObject>()); break;
                    default: throw new JsonObjectException(string.Format(CultureInfo.InvariantCulture, "Type '{0}' has no JSON reader.", typeof(T).Name));
                }
            }
            else
            {
                obj = default(T);
            }
        }

        /// <summary>
        /// Invalid text throws from Parse before obj is read.
        /// </summary>
        public static T ParseJsonObjectToObject<T>(string jsonData) where T : IJsonReader, new()
        {
            T obj = new T();
            JsonObject json = new JsonObject();
            json.Parse(jsonData);
            obj.Read(json);
            return obj;
        }

        /// <summary>
        /// Both bounds are inclusive, so min 1 and max 3 accept 1 to 3 items. A null list throws
        /// ExpectedArrayObject.
        /// </summary>
        public static void ValidateArray(IList<JsonObject> list, int minValidSize, int maxValidSize)
        {
            if (null == list)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedArrayObject);
            }
            else if ((list.Count < minValidSize) || (list.Count > maxValidSize))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidArraySize);
            }
        }

        public static void ValidateDictionary(IDictionary<string, JsonObject> dictionary, int minValidSize, int maxValidSize)
        {
            if (null == dictionary)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedDictionaryObject);
            }
            else if ((dictionary.Count < minValidSize) || (dictionary.Count > maxValidSize))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidDictionarySize);
            }
        }

        public static void ValidateFloat(double value, double minValidValue, double maxValidValue)
        {
            if ((value < minValidValue) || (value > maxValidValue))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidFloatObject);
            }
        }

        public static void ValidateInteger(long value, long minValidValue, long maxValidValue)
        {
            if ((value < minValidValue) || (value > maxValidValue))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidIntegerObject);
            }
        }

        public static void ValidateString(string value, int minValidSize, int maxValidSize)
        {
            if (null == value)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedStringObject);
            }
            else if ((value.Length < minValidSize) || (value.Length > maxValidSize))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidStringObject);
            }
        }

        /// <summary>
        /// The character-by-character form of FindItemEnd. It skips whitespace and takes the first
        /// non-whitespace character; that character must be ',' or the expected closing bracket.
        /// </summary>
        internal static int FindItemEndOld(string data, int indexStart, int indexEnd, char closingBracket, ref bool stop)
        {
            int indexFind = -1;
            char c = '\0';

            while (indexStart <= indexEnd)
            {
                c = data[indexStart];
                if (!char.IsWhiteSpace(c))
                {
                    switch (c)
                    {
                        case ',':
                            indexFind = indexStart + 1;
                            break;
                        case '}':
                        case ']':
                            if (c.Equals(closingBracket))
                            {
                                indexFind = indexStart + 1;
                                stop = true;
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                            break;
                        default:
                            throw new JsonObjectException(
                                string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                    }
                    break;
                }
                indexStart++;
            }

            if (-1 == indexFind)
            {
                throw new JsonObjectException(
                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }
            return indexFind;
        }

        /// <summary>
        /// Finds the next token from indexStart by taking the earliest of three searches, each kept
        /// per kind in indexFind. Without forceUpdate, a kind already at -1 is not searched again:
        /// with the same indexEnd, a kind missing from an earlier start is missing from any later
        /// one.
        /// </summary>
        internal static int UpdateIndexesOlder(string data, int indexStart, int indexEnd, int[] indexFind, bool forceUpdate, ref FindType findType)
        {
            int indexOfFind = -1;
            int indexFindTypeFound = -1;
            int indexNextTry;
            int indexMinimum = int.MaxValue;
            int lengthMaximum = indexEnd - indexStart + 1;
            int index;
            Match match = null;

            // The order of assignments impacts the parsing algorithm. Minimizing the number of finds and therefore the complexity
            // in the while(..) loop of Parse(). Greatly improves performance.
            if (!forceUpdate)
            {
                if (-1 != indexFind[(int)IndexFindType.DoubleQuoteOrBracket])
                {
                    indexFind[(int)IndexFindType.DoubleQuoteOrBracket] = data.IndexOfAny(
                        DoubleQuoteOrBracketChars, indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)IndexFindType.Integer])
                {
                    // Digits inside strings are found too. The earliest index wins, so the quote
                    // before such a string comes first.
                    indexFind[(int)IndexFindType.Integer] = data.IndexOfAny(
                        IntegerChars, indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)IndexFindType.TrueFalseOrNull])
                {
                    // The lazy first group counts the characters skipped before the keyword, so
                    // the keyword's position is indexStart plus that group's length. For example,
                    // with ", true" starting at index 10, group 1 has length 2 and the keyword is
                    // at 12.
                    match = RegexTrueFalseOrNull.Match(data, indexStart, lengthMaximum);
                    indexFind[(int)IndexFindType.TrueFalseOrNull] = match.Success ? indexStart + match.Groups[1].ToString().Length : -1;
                }
            }
            else
            {
                indexFind[(int) IndexFindType.DoubleQuoteOrBracket] = data.IndexOfAny(
                    DoubleQuoteOrBracketChars, indexStart, lengthMaximum);
                indexFind[(int)IndexFindType.Integer] = data.IndexOfAny(
                    IntegerChars, indexStart, lengthMaximum);
                match = RegexTrueFalseOrNull.Match(data, indexStart, lengthMaximum);
                indexFind[(int) IndexFindType.TrueFalseOrNull] = match.Success ? indexStart + match.Groups[1].ToString().Length : -1;
            }

            // The smallest non-negative index wins, which picks whichever token kind comes first.
            // On a tie the lower enum value is kept because the comparison is strict.
            for (index = 0; index < indexFind.Length; index++)
            {
                indexNextTry = indexFind[index];
                if ((-1 != indexNextTry) &&
                    (indexNextTry < indexMinimum))
                {
                    indexMinimum = indexNextTry;
                    indexOfFind = indexMinimum;
                    indexFindTypeFound = index;
                }
            }
            // The winning group is mapped back to a FindType. For the bracket group the actual
            // character decides which one it is, and for the keyword group the second regex group
            // decides. The match variable is only set when the keyword search ran during this
            // call; otherwise it holds null.
            if (0 <= indexOfFind)
            {
                switch ((IndexFindType)indexFindTypeFound)
                {
                    case IndexFindType.Integer:
                        findType = FindType.Integer;
                        break;
                    case IndexFindType.DoubleQuoteOrBracket:
                        switch (data[indexOfFind])
                        {
                            case '"':
                                findType = FindType.DoubleQuote;
                                break;
                            case '{':
                                findType = FindType.CurlyBracketStart;
                                break;
                            case '}':
                                findType = FindType.CurlyBracketEnd;
                                break;
                            case '[':
                                findType = FindType.SquareBracketStart;
                                break;
                            case ']':
                                findType = FindType.SquareBracketEnd;
                                break;
                            default:
                                indexOfFind = -1;
                                break;
                        }
                        break;
                    case IndexFindType.TrueFalseOrNull:
                        switch (match.Groups[2].ToString())
                        {
                            case TrueString:
                                findType = FindType.True;
                                break;
                            case FalseString:
                                findType = FindType.False;
                                break;
                            case NullString:
                                findType = FindType.Null;
                                break;
                            default:
                                indexOfFind = -1;
                                break;
                        }
                        break;
                }
            }
            return indexOfFind;
        }

        /// <summary>
        /// Returns the index of the first unescaped quote at or after indexStart, or -1 when there
        /// is none.
        /// </summary>
        internal static int FindDoubleQuoteEnd(string data, int indexStart, int indexEnd)
        {
            int indexFind = -1;
            int indexPos = -1;
            bool characterIsEscaped;
            int indexCheck;

            while (indexStart <= indexEnd)
            {
                // The search is not bounded by indexEnd, so a closing quote past the end of the
                // range can still be returned.
                indexPos = data.IndexOf('"', indexStart);
                if (-1 >= indexPos)
                {
                    break;
                }

                // A quote counts as closing when it is the first character searched or is not
                // preceded by a backslash; otherwise the run of backslashes before it decides
                // whether it is escaped.
                if ((indexPos == indexStart) || (!(data[indexPos-1].Equals('\\'))))
                {
                    indexFind = indexPos;
                    break;
                }
                else
                {
                    // The flag starts false because the backslash just before the quote has
                    // already been seen; each further backslash flips it, so it ends true when the
                    // total run length is even. For example, a quote after "\\" has a run of two
                    // and closes the string, while one after "\\\" has a run of three and is
                    // escaped.
                    characterIsEscaped = false;
                    // Starts two characters before the quote, since the one right before it is the
                    // backslash already seen.
                    indexCheck = indexPos - 2;
                    // Backslashes before indexStart are not counted.
                    while (indexCheck >= indexStart)
                    {
                        if (!(data[indexCheck--].Equals('\\')))
                        {
                            break;
                        }
                        characterIsEscaped = !characterIsEscaped;
                    }
                    if (characterIsEscaped)
                    {
                        indexFind = indexPos;
                        break;
                    }
                }
                // The quote was escaped, so the search resumes just past it.
                indexStart = indexPos + 1;
            }

            return indexFind;
        }

        /// <summary>
        /// This returns the index just past the next ',' or the matching closing bracket, and sets
        /// stop when the container has closed. Anything other than whitespace before that
        /// character, or a closing bracket of the wrong kind, throws with the start position.

        /// </summary>
        internal static int FindItemEndOlder(string data, int indexStart, int indexEnd, char closingBracket, ref bool stop)
        {
            int indexFind = -1;
            char c;
            string substring = null;
            int indexMaximumLength = indexEnd - indexStart + 1;                    
            int indexTemp = data.IndexOfAny(ItemEndChars, indexStart, indexMaximumLength);
            // The length becomes the gap before the delimiter, or -1 when none was found in range.
            // A gap of 0 means the delimiter comes right away.
            indexMaximumLength = (indexTemp >= indexStart) ? indexTemp - indexStart : -1;

            if (0 <= indexMaximumLength)
            {
                // After trimming, the text before the delimiter must be empty, so stray characters
                // after a value are rejected.
                substring = (0 < indexMaximumLength) ? data.Substring(indexStart, indexMaximumLength).Trim() : string.Empty;
                if (0 == substring.Length)
                {
                    c = data[indexTemp];
                    switch (c)
                    {
                        case ',':
                            indexFind = indexTemp + 1;
                            break;
                        case ']':
                        case '}':
                            // A closing bracket of the other kind leaves indexFind at -1, so the
                            // call throws below.
                            if (c.Equals(closingBracket))
                            {
                                indexFind = indexTemp + 1;
                                stop = true;
                            }
                            break;
                    }
                }
            }

            if (-1 == indexFind)
            {
                throw new JsonObjectException(
                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }

            return indexFind;
        }

        /// <summary>
        /// Arrays and dictionaries are cast to the concrete List and Dictionary types. A container
        /// set through SetValue or a constructor with another IList or IDictionary implementation
        /// will fail here.

        public void ValidateArray()
        {
            // With bounds 0 and int.MaxValue only the type is checked. A non-array gives a null
            // list and throws ExpectedArrayObject.
            ValidateArray(ArrayObject, 0, int.MaxValue);
        }

        public void ValidateArray(int minValidSize)
        {
            ValidateArray(ArrayObject, minValidSize, int.MaxValue);
        }

        public void ValidateArray(int minValidSize, int maxValidSize)
        {
            ValidateArray(ArrayObject, minValidSize, maxValidSize);
        }

        public void ValidateBoolean()
        {
            if (!IsBoolean)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedBooleanObject);
            }
        }

        public void ValidateDictionary()
        {
            ValidateDictionary(DictionaryObject, 0, int.MaxValue);
        }

        public void ValidateDictionary(int minValidSize)
        {
            ValidateDictionary(DictionaryObject, minValidSize, int.MaxValue);
        }

        public void ValidateDictionary(int minValidSize, int maxValidSize)
        {
            ValidateDictionary(DictionaryObject, minValidSize, maxValidSize);
        }

        /// <summary>
        /// The defaults set the lower bound to 0, so negative values fail these parameterless
        /// checks.
        /// </summary>
        public void ValidateFloat()
        {
            ValidateFloat(0, double.MaxValue);
        }

        public void ValidateFloat(double maxValidSize)
        {
            ValidateFloat(0, maxValidSize);
        }

        public void ValidateFloat(double minValidSize, double maxValidSize)
        {
            if (!IsFloat)
            {
                // An Integer does not pass as a Float, so 5 stored as Integer throws
                // ExpectedFloatObject.
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedFloatObject);
            }
            ValidateFloat(FloatObject, minValidSize, maxValidSize);
        }

        public void ValidateInteger()
        {
            ValidateInteger(0, long.MaxValue);
        }

        public void ValidateInteger(long maxValidSize)
        {
            ValidateInteger(0, maxValidSize);
        }

        public void ValidateInteger(long minValidSize, long maxValidSize)
        {
            // Likewise, a Float never passes as an Integer.
            if (!IsInteger)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedIntegerObject);
            }
            ValidateInteger(IntegerObject, minValidSize, maxValidSize);
        }

        public void ValidateNull()
        {
            if (!IsNull)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedNull);
            }
        }

        public void ValidateString()
        {
            ValidateString(0, int.MaxValue);
        }

        public void ValidateString(int maxValidSize)
        {
            ValidateString(0, maxValidSize);
        }

        public void ValidateString(int minValidSize, int maxValidSize)
        {
            // Null also throws ExpectedStringObject, since it is not a String.
            if (!IsString)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedStringObject);
            }
            ValidateString(StringObject, minValidSize, maxValidSize);
        }
    }
}
