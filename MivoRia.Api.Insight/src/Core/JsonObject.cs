/*
 * Models one JSON value as a tagged union: _objectType names the kind and _object holds a string,
 * long, double, bool, or a list or dictionary of child JsonObject instances. Parse fills an
 * instance by recursive descent. UpdateIndexes locates the next token, the first token fixes the
 * kind, containers parse each child into a new JsonObject, and FindItemEnd consumes the comma or
 * closing bracket after it. ToString writes the tree back, escaping strings through
 * ConvertStringToJson, while ConvertObjectToJson writes arbitrary .NET objects by reflection under
 * a depth limit passed by reference. Generic helpers link JsonObject with IJsonWriter and
 * IJsonReader types, and the Validate methods throw JsonObjectException on a wrong kind or range.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using MivoRia.Common.Interfaces.Core;
using System.IO;

namespace MivoRia.Api.Insight.Core
{
    /// <summary>
    /// The ConvertListToJsonObject, ConvertArrayToJsonObject, ConvertDictionaryToJsonObject and
    /// ConvertObjectToJsonObject helpers call Write once per item. They store the JsonObject it
    /// hands back through the out parameter as it is, with no copy and no check.
    /// </summary>
    public interface IJsonWriter
    {
        void Write(out JsonObject json);
    }

    /// <summary>
    /// The reader helpers create each instance through its parameterless constructor before calling
    /// Read on it. ParseJsonObjectToObject calls Read once with the whole parsed tree, so an
    /// implementation gets the root JsonObject and walks its children itself.
    /// </summary>
    public interface IJsonReader
    {
        void Read(JsonObject json);
    }

    /// <summary>
    /// Required by the keyed dictionary helpers. When writing, the JSON key still comes from the
    /// source dictionary's key. When reading without a converter, the target key is taken from this
    /// property after Read has run.
    /// </summary>
    public interface IKey
    {
        /// <summary>
        /// The reader helpers without a key converter cast this value to TKey after Read returns
        /// and use it as the dictionary key. A Read that leaves it null or of another type makes
        /// that cast or the dictionary indexer throw.
        /// </summary>
        object Key { get; set; }
    }

    public class JsonObject
    {
        /// <summary>
        /// One member per token kind that ParseOld reacts to. The numeric values are also slot
        /// indexes in the nine-entry array used by UpdateIndexesOld. Max must stay equal to the
        /// last member, because arrays are sized FindType.Max + 1 to hold one slot per kind.
        /// </summary>
        internal enum FindType
        {
            Integer = 0,
            DoubleQuote,
            CurlyBracketStart,
            CurlyBracketEnd,
            SquareBracketStart,
            SquareBracketEnd,
            Null,
            True,
            False,
            Max = False
        }

        /// <summary>
        /// Groups the token kinds into three searches so that UpdateIndexes runs three scans per
        /// step instead of nine. Each value is a slot index in the three-entry array that Parse
        /// allocates, and UpdateIndexes maps the winning group back to a FindType afterwards.
        /// </summary>
        internal enum IndexFindType
        {
            Integer = 0,
            DoubleQuoteOrBracket,
            TrueFalseOrNull,
            Max = TrueFalseOrNull,
        }

        /// <summary>
        /// Unknown marks an array element during parsing that has not yet found a token. Null is
        /// what a new instance reports, because _objectType starts as Null. The remaining members
        /// each match one runtime type of the stored value.
        /// </summary>
        public enum ObjectType
        {
            Unknown = 0,
            Null,
            String,
            Integer,
            Float,
            Array,
            Dictionary,
            Boolean,
        }

        /// <summary>
        /// Written without quotes in place of any value nested deeper than the allowed level, and
        /// for streams and ILogger instances. The output then holds a bare word rather than a JSON
        /// string.
        /// </summary>
        public const string NotAvailableString = "NA";
        public const string NullString = "null";
        public const string TrueString = "true";
        public const string FalseString = "false";

        /// <summary>
        /// Used by the keyed dictionary readers to turn each JSON key string into the target key.
        /// Its result is cast to TKey, so it must return an object of exactly that type or one
        /// convertible by a plain cast.
        /// </summary>
        public delegate object ConvertStringToObjectDelegate(string key);
        /// <summary>
        /// Used by the keyed dictionary writers to produce the JSON key string instead of calling
        /// ToString on the key. Two keys that map to the same string overwrite each other in the
        /// output.
        /// </summary>
        public delegate string ConvertObjectToStringDelegate(object key);

        /// <summary>
        /// Default depth limit for ConvertObjectToJson and ConvertCollectionToJson. The top-level
        /// value is level 1 and each nested property or element adds one, so anything at the
        /// eleventh level is written as NA.
        /// </summary>
        private const int MaxLevelDefault = 10;
        /// <summary>
        /// Message template for every parse error. The placeholder receives the index where the
        /// failing step began. For FindItemEnd that is the start of the searched range rather than
        /// the offending character, so the reported position can be a few characters early.
        /// </summary>
        private const string InvalidFormat = "Invalid format, found at character position {0}.";

        /// <summary>
        /// Backing store for FloatFormat. A null value means ToString uses the default
        /// invariant-culture format for Float values.
        /// </summary>
        private static string _floatFormat;

        //
        // RegexTrueFalseOrNull
        //
        /// <summary>
        ///   Allow for optimizations.
        /// </summary>
        private static readonly Regex RegexTrueFalseOrNull = new Regex(
            @"^(.*?)(true|false|null)", RegexOptions.Compiled | RegexOptions.Singleline);

        //
        // RegexCheckFromJson
        //
        /// <summary>
        ///   Allow for optimizations.
        /// </summary>
        private static readonly Regex RegexCheckFromJson = new Regex(
            @"^(.*?)\\([""\\\/nrtbf]|u[0-9A-Fa-f]{4})(.*)$", RegexOptions.Compiled);

        //
        // RegexCheckToJson
        //
        /// <summary>
        ///   Allow for optimization.
        /// </summary>
        private static readonly Regex RegexCheckToJson = new Regex(
            @"^(.*?)([""\\\/\r\t\u0008\u000C\u0100-\uFFFF])(.*)$", RegexOptions.Compiled);

        /// <summary>
        ///   Regular expression.
        /// </summary>
        private static readonly Regex RegexIntegerFloatItem = new Regex(
            @"^(-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?)", RegexOptions.Compiled);

        /// <summary>
        /// Matches only an optional minus sign followed by digits over the whole text. Parse
        /// applies it to the token that RegexIntegerFloatItem found to choose between long and
        /// double. For example "12" becomes Integer, while "12.0" or "1e3" become Float.
        /// </summary>
        private static readonly Regex RegexIntegerItem = new Regex(
            @"^(-?\d+)$", RegexOptions.Compiled);

        /// <summary>
        ///   Stored Integer related find chars to allow for optimizations.
        /// </summary>
        private static readonly char[] IntegerChars = new char[] {
            '-', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};

        /// <summary>
        ///   Stored item end chars to allow for optimizations.
        /// </summary>
        private static readonly char[] ItemEndChars = new char[] { ',', ']', '}' };

        /// <summary>
        ///   Stored DoubleQuote related find chars to allow for optimizations.
        /// </summary>
        private static readonly char[] DoubleQuoteOrBracketChars = new char[] { '"', '{', '}', '[', ']'};

        /// <summary>
        /// Parse, SetValue and the Value setter all assign to the instance they are called on.
        /// Calling them on this shared field therefore changes the value seen by every other reader
        /// of JsonObject.Null.
        /// </summary>
        public static readonly JsonObject Null = new JsonObject();

        /// <summary>
        /// Holds the payload that _objectType describes: a string, long, double, bool, a list or
        /// dictionary of child JsonObject instances, or null for Null and Unknown.
        /// </summary>
        private object _object;
        /// <summary>
        /// Starts as Null, so a new instance, and one whose Parse found no token, both report
        /// IsNull until something assigns a kind.
        /// </summary>
        private ObjectType _objectType = ObjectType.Null;

        /// <summary>
        /// Accepts any .NET numeric format string, applied in ToString to Float values with the
        /// invariant culture. For example, with "F2" the value 3.14159 is written as 3.14. Setting
        /// it back to null restores the default double output.
        /// </summary>
        public static string FloatFormat
        {
            get { return _floatFormat; }
            set { _floatFormat = value; }
        }

        /// <summary>
        /// Returns null for every kind other than Array. It also returns null when an Array
        /// instance holds a null list, which the IList constructor allows.
        /// </summary>
        public IList<JsonObject> ArrayObject
        {
            get { return IsArray ? _object as IList<JsonObject> : null; }
        }

        public bool BooleanObject
        {
            // An Integer of exactly 1 reads as true; other integers and all other types read as
            // false.
            get { return IsBoolean ? (bool) _object : IsInteger ? 1 == IntegerObject : false; }
        }

        /// <summary>
        /// Only containers report a size. Scalars, Null and Unknown all give 0, so a Count of 0
        /// alone does not tell an empty array or dictionary from a value that is not a container.
        /// </summary>
        public int Count
        {
            get { return IsDictionary ? DictionaryObject.Count : IsArray ? ArrayObject.Count : 0; }
        }

        /// <summary>
        /// A value that is not Integer reads as 0 ticks through IntegerObject, which is the minimum
        /// DateTime value, rather than throwing.
        /// </summary>
        public System.DateTime DateTimeObject
        {
            // The integer is taken as ticks and always marked UTC, matching the DateTime
            // constructor, which stores Ticks.
            get { return new System.DateTime(IntegerObject, System.DateTimeKind.Utc); }
        }

        /// <summary>
        /// Returns null for any other kind. The instance ValidateDictionary overloads pass this
        /// value on, so a wrong kind surfaces there as ExpectedDictionaryObject.
        /// </summary>
        public IDictionary<string, JsonObject> DictionaryObject
        {
            get { return IsDictionary ? _object as IDictionary<string, JsonObject> : null; }
        }

        /// <summary>
        /// Integers widen to double. Every other kind reads as 0.0 through IntegerObject's default,
        /// so a String holding "3.5" gives 0.0 here rather than 3.5.
        /// </summary>
        public double FloatObject
        {
            get { return IsFloat ? (double) _object : (double) IntegerObject; }
        }

        /// <summary>
        /// Only Integer values are returned. A Float is not truncated but gives 0, so a parsed 2.7
        /// reads as 0 here, while FloatObject would give 2.7.
        /// </summary>
        public long IntegerObject
        {
            get { return IsInteger ? (long) _object : 0L; }
        }

        public bool IsArray
        {
            get { return _objectType == ObjectType.Array; }
        }

        public bool IsBoolean
        {
            get { return _objectType == ObjectType.Boolean; }
        }

        public bool IsDictionary
        {
            get { return _objectType == ObjectType.Dictionary; }
        }

        public bool IsFloat
        {
            get { return _objectType == ObjectType.Float; }
        }

        public bool IsInteger
        {
            get { return _objectType == ObjectType.Integer; }
        }

        public bool IsNull
        {
            get { return _objectType == ObjectType.Null; }
        }

        /// <summary>
        /// Parse treats both states as "no value yet": the first token found while either holds
        /// decides the kind. ConvertJsonObjectToObject also uses this check to decide whether to
        /// null the target.
        /// </summary>
        public bool IsNullOrUnknown
        {
            get { return IsNull || IsUnknown; }
        }

        public bool IsString
        {
            get { return _objectType == ObjectType.String; }
        }

        public bool IsUnknown
        {
            get { return _objectType == ObjectType.Unknown; }
        }

        public ObjectType JsonObjectType
        {
            get { return _objectType; }
        }

        /// <summary>
        /// Returns null for non-strings rather than converting them. A parsed number 5 therefore
        /// gives null here, not "5"; ToString gives the JSON text of any kind.
        /// </summary>
        public string StringObject
        {
            get { return IsString ? (string) _object : null; }
        }

        /// <summary>
        /// Like DateTimeObject, the Integer value is taken as ticks. Any other kind gives 0 ticks,
        /// which is TimeSpan.Zero.
        /// </summary>
        public System.TimeSpan TimeSpanObject
        {
            get { return new System.TimeSpan(IntegerObject); }
        }

        /// <summary>
        /// The setter accepts only the exact runtime types stored by the parser. Note that
        /// List&lt;JsonObject&gt; and Dictionary&lt;string, JsonObject&gt; are needed; other IList
        /// or IDictionary implementations throw.
        /// </summary>
        public object Value
        {
            get { return _object; }
            // Null resets the instance to the Null kind, and each accepted runtime type maps to
            // exactly one ObjectType. Unlike SetValue, an unsupported type throws before either
            // field is changed, so a failed assignment leaves the instance as it was.
            set
            {
                if (null != value)
                {
                    if (value is string)
                    {
                        _object = value;
                        _objectType = ObjectType.String;
                    }
                    else if (value is long)
                    {
                        _object = value;
                        _objectType = ObjectType.Integer;
                    }
                    else if (value is double)
                    {
                        _object = value;
                        _objectType = ObjectType.Float;
                    }
                    else if (value is List<JsonObject>)
                    {
                        _object = value;
                        _objectType = ObjectType.Array;
                    }
                    else if (value is Dictionary<string, JsonObject>)
                    {
                        _object = value;
                        _objectType = ObjectType.Dictionary;
                    }
                    else if (value is bool)
                    {
                        _object = value;
                        _objectType = ObjectType.Boolean;
                    }
                    else
                    {
                        // Only long and double count as numbers here. Assigning an int 5 throws,
                        // while 5L is stored as Integer. A float or a decimal throws the same way.
                        throw new JsonObjectException(
                            string.Format(CultureInfo.InvariantCulture,
                                          "Invalid object assignment due to using type '{0}'.", value.GetType().Name));
                    }
                }
                else
                {
                    _object = null;
                    _objectType = ObjectType.Null;
                }
            }
        }

        /// <summary>
        /// Both indexers return null when this is not the matching container. A missing key also
        /// returns null, but an index out of range throws.
        /// </summary>
        public JsonObject this[int index]
        {
            get
            {
                JsonObject json = null;
                if (IsArray)
                {
                    // The cast is to the IList interface, so any list implementation given to the
                    // constructor works for reading by index.
                    json = (_object as IList<JsonObject>)[index];
                }
                return json;
            }
        }

        public JsonObject this[string key]
        {
            get
            {
                JsonObject json = null;
                // TryGetValue throws ArgumentNullException for a null key, so a null key throws
                // here on a Dictionary instead of returning null.
                if (IsDictionary)
                {
                    (_object as Dictionary<string, JsonObject>).TryGetValue(key, out json);
                }
                return json;
            }
        }

        /// <summary>
        /// Creates a Null value. Parse, SetValue or the Value setter then give it content, and each
        /// of them replaces any earlier state.
        /// </summary>
        public JsonObject()
        {
        }

        /// <summary>
        /// Copies arrays and dictionaries deeply and scalars by reference. A container type holding
        /// null becomes Null.
        /// </summary>
        public JsonObject(JsonObject copyFrom)
        {
            // The kind is copied first, and the container branches below reset it to Null when the
            // source holds a null list or dictionary.
            _objectType = copyFrom._objectType;
            switch (_objectType)
            {
                case ObjectType.Array:
                    if (null != copyFrom._object)
                    {
                        IList<JsonObject> list = copyFrom.ArrayObject;
                        int count = list.Count;
                        // Each element is copied through this same constructor, so nested
                        // containers are copied to full depth. Math.Max keeps the starting
                        // capacity at 1 or more for an empty source list.
                        List<JsonObject> thisList = new List<JsonObject>(System.Math.Max(1, count));
                        _object = thisList;
                        for (int index = 0; index < count; index++)
                        {
                            thisList.Add(new JsonObject(list[index]));
                        }
                    }
                    else
                    {
                        _object = null;
                        _objectType = ObjectType.Null;
                    }
                    break;
                case ObjectType.Dictionary:
                    if (null != copyFrom._object)
                    {
                        IDictionary<string, JsonObject> dictionary = copyFrom.DictionaryObject;
                        int count = dictionary.Count;
                        // The capacity is about double the count, plus one so that it is never
                        // zero.
                        Dictionary<string, JsonObject> thisDictionary = new Dictionary<string, JsonObject>(1 + (2 * count));
                        _object = thisDictionary;
                        foreach (KeyValuePair<string, JsonObject> kvp in dictionary)
                        {
                            // Source keys come from a dictionary and are already unique, so
                            // writing through the indexer stores every entry once. Each value is
                            // copied recursively, like the list elements above.
                            thisDictionary[kvp.Key] = new JsonObject(kvp.Value);
                        }
                    }
                    else
                    {
                        _object = null;
                        _objectType = ObjectType.Null;
                    }
                    break;
                default:
                    // Scalars and Null share the source reference. Strings are immutable, and the
                    // setters in this class replace _object rather than changing the boxed value,
                    // so sharing the reference does not link the two instances.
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
        /// With treatAsInteger, true is stored as 1 and false as 0. BooleanObject reads these back
        /// as true and false, but ValidateBoolean rejects them because the kind is Integer.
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
        /// Only Ticks is stored, so the Kind of the given value is dropped. A local time reads back
        /// through DateTimeObject with the same clock reading but a different Kind.
        /// </summary>
        public JsonObject(System.DateTime value)
        {
            _object = value.Ticks;
            _objectType = ObjectType.Integer;
        }

        /// <summary>
        /// A negative span gives negative ticks, which the parameterless ValidateInteger rejects
        /// because its lower bound is 0.
        /// </summary>
        public JsonObject(System.TimeSpan value)
        {
            _object = value.Ticks;
            _objectType = ObjectType.Integer;
        }

        /// <summary>
        /// Passing null gives a Null value rather than a String that holds null, so StringObject
        /// and IsString stay consistent for this constructor.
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

        public JsonObject(double value)
        {
            _object = value;
            _objectType = ObjectType.Float;
        }

        /// <summary>
        /// A null list still gives the type Array, unlike the string and dictionary constructors,
        /// which fall back to Null.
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

        /// <summary>
        /// Lets the parser create array elements in the Unknown state through SetValue, which
        /// accepts Unknown only together with a null value.
        /// </summary>
        private JsonObject(ObjectType objectType, object value)
        {
            SetValue(objectType, value);
        }

        /// <summary>
        /// This escapes a .NET string for use inside JSON quotes but does not add the quotes. null
        /// returns null and an empty string returns an empty string. The input is split on '\n' and
        /// "\n" is written between the pieces, so every newline is escaped.
        /// </summary>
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
            // RegexCheckToJson has no newline in its character class, so newlines are handled only
            // by this split. In "a", CR, LF, "b" the carriage return stays at the end of the first
            // piece and is escaped by the loop, and the result is the escaped text a\r\nb.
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

                // Each pass copies the text before the next special character, writes a backslash
                // and the escape letter or code, then continues with the rest. The loop ends when
                // no special character remains or the rest is empty.
                while (0 < lineString.Length)
                {
                    // The class covers the quote, backslash, slash, carriage return, tab,
                    // backspace, form feed and every character from U+0100 upward. Characters
                    // outside it, apart from the newline handled by the split, are copied as they
                    // are.
                    matchThis = RegexCheckToJson.Match(lineString);
                    if (matchThis.Success)
                    {
                        // Group 1 is the text before the special character. It is written first,
                        // followed by the backslash that starts the escape sequence, and the
                        // switch below then appends the rest of the sequence.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\\", matchThis.Groups[1]);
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

        /// <summary>
        /// Reverses the JSON escapes written by ConvertStringToJson and by other writers. A
        /// backslash followed by a character the regex does not accept is left in place as written,
        /// because the lazy first group simply grows past it. null input returns null.
        /// </summary>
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
                // Each successful match consumes one escape. Group 1 is copied as it is, group 2
                // names the escape, and group 3 becomes the input for the next pass, so the loop
                // ends once no recognised escape is left.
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
                        c = (char) int.Parse(substring.Substring(1), System.Globalization.NumberStyles.HexNumber);
                        sb.Append(c);
                        break;
                }
            }

            // Whatever follows the last recognised escape is appended unchanged. For input with no
            // escapes at all, this is the whole input.
            sb.Append(input);
            return sb.ToString();
        }

        /// <summary>
        /// Starts a new depth counter at 0 with the default limit, so the collection itself counts
        /// as level 1.
        /// </summary>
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
            // Every return path below undoes this increment, so on return level equals the value
            // the caller passed in, and sibling elements all start from the same depth.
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
                // A dictionary is written as an array of its values only, and the keys are
                // dropped. A map of "a" to 1 and "b" to 2 therefore becomes [1,2], in the
                // dictionary's enumeration order.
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
                    // Each element goes through ConvertObjectToJson with the same level reference.
                    // An element counts one level deeper than this collection, and a nested
                    // collection inside it counts one more.
                    sb.Append(ConvertObjectToJson(obj, ref level, maxLevel));
                }
                sb.Append("]");
            }
            else
            {
                // A null collection writes null, not NA and not an empty array, while still taking
                // part in the depth count.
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
                    // Each pair is written as key:value with no spaces. A null value writes null,
                    // and a nested collection or object is expanded through the reflection writer.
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

        /// <summary>
        /// Each top-level call gets its own depth counter starting at 0 and the default limit of
        /// 10.
        /// </summary>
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
            // As in the collection writer, this increment is paired with a decrement on every
            // return path. Siblings at the same depth therefore see the same level, and only
            // nesting raises it.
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
                // IsPrimitive covers bool, the integer types, char, IntPtr, UIntPtr, float and
                // double, but not decimal, string or DateTime, which take the later branches.
                if (type.IsPrimitive)
                {
                    if (value is bool)
                    {
                        // bool.ToString gives "True" or "False", so the text is lowered to match
                        // the JSON literals true and false.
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
                        // The integer types and char use ToString with no format. A char is
                        // therefore written without quotes, so 'a' becomes the bare letter a.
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
                    // The DateTime text comes from DateTimeUtility.GetString with the chosen
                    // format. No quotes are added here around its result.
                    sb.Append(DateTimeUtility.GetString((System.DateTime) value, DateTimeUtility.Format.YYYYMMDDHHMISSMSC));
                }
                else if (value is byte[])
                {
                    // Byte arrays are checked before ICollection because an array is also a
                    // collection, and would otherwise be written element by element as numbers.
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"",
                        StringUtility.ConvertByteArrayToHexString((byte[]) value));
                }
                else if (value is ICollection)
                {
                    // The same level reference is passed on, so collection nesting counts against
                    // maxLevel just like nested objects.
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
                    // Streams and ILogger instances are written as NA, and none of their
                    // properties are read.
                    sb.Append(NotAvailableString);
                }
                else
                {
                    PropertyInfo propertyInfo = null;
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
                    if (value is mivoria.nodewebapi.Models.Job)
                    {
                        // We care about the job instance portion of Job, for update
                        flags |= BindingFlags.DeclaredOnly;
                    }
                    // GetProperties returns public instance properties, including inherited ones
                    // unless DeclaredOnly is added. Reflection does not promise any order, so the
                    // order of keys in the output can vary.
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
                            // The property name is written in quotes but without escaping. Its
                            // value is read with GetValue and converted one level deeper, and an
                            // exception thrown by a getter propagates out of the whole conversion.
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
                // A null value writes null at any depth within the limit.
                sb.Append(NullString);
            }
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
                    // Write hands back its JsonObject through the out parameter, and that object
                    // is added to the list as given, without copying.
                    list[index].Write(out jsonTmp);
                    jsonList.Add(jsonTmp);
                }
                json = new JsonObject(jsonList);
            }
            else
            {
                // Zero items give Null, which serializes as null. Reading that back with
                // ConvertJsonObjectToList leaves a null target list null and clears an existing
                // one.
                json = new JsonObject();
            }
            return json;
        }

        /// <summary>
        /// Works like ConvertListToJsonObject but takes an array. A null or empty array gives a
        /// Null value, and each element is serialized by its own Write in index order.
        /// </summary>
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
            // ArrayObject is null for anything but an Array, so a dictionary, scalar or Null gives
            // a count of 0 and only the clearing step below takes effect.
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
                    // Each element gets a new instance from the parameterless constructor, which
                    // Read then fills from the matching JSON element, so the list keeps the array
                    // order.
                    t = new T();
                    t.Read(jsonTmp);
                    list.Add(t);
                }
            }
        }

        /// <summary>
        /// String-keyed form: each dictionary key becomes the JSON key unchanged, and each value is
        /// serialized through its own Write. A null or empty dictionary gives Null.
        /// </summary>
        public static JsonObject ConvertDictionaryToJsonObject<T>(IDictionary<string, T> dictionary)
            where T : IJsonWriter
        {
            JsonObject json = null;
            int count = (null != dictionary) ? dictionary.Count : 0;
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

        /// <summary>
        /// Passes no key converter, so each JSON key is produced by calling ToString on the
        /// dictionary key.
        /// </summary>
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
                    // Without a converter, ToString on the key gives the JSON key. Two keys with
                    // the same ToString text collide, and the later one in enumeration order wins
                    // because the indexer overwrites.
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
            // A value that is not a Dictionary gives null here and so a count of 0. The target
            // then ends up cleared if it existed, or left null if it did not.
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

        /// <summary>
        /// Passes no converter, so each key comes from the value's own Key property after Read has
        /// filled it.
        /// </summary>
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
                    // The indexer overwrites, so two JSON entries whose keys map to the same TKey
                    // leave only the later one in the dictionary.
                    dictionary[key] = t;
                }
            }
        }

        /// <summary>
        /// A null obj gives a Null value. Otherwise the result is whatever Write sets through its
        /// out parameter.
        /// </summary>
        public static JsonObject ConvertObjectToJsonObject<T>(T obj) where T : IJsonWriter
        {
            JsonObject json = null;
            if (null != obj)
            {
                obj.Write(out json);
            }
            else
            {
                json = new JsonObject();
            }
            return json;
        }

        /// <summary>
        /// Uses the three-argument form with the flag off, so obj is created if missing and Read
        /// runs even when the JSON is null.
        /// </summary>
        public static void ConvertJsonObjectToObject<T>(JsonObject json, ref T obj)
            where T : class, IJsonReader, new()
        {
            ConvertJsonObjectToObject<T>(json, ref obj, false);
        }

        public static void ConvertJsonObjectToObject<T>(JsonObject json, ref T obj, bool setObjectToNullIfJsonObjectIsNull)
            where T : class, IJsonReader, new()
        {
            // A JSON Null or Unknown leaves obj null only when the flag is set; otherwise Read is
            // called anyway, creating the object first if it is missing.
            if (!(setObjectToNullIfJsonObjectIsNull && json.IsNullOrUnknown))
            {
                if (null == obj)
                {
                    obj = new T();
                }
                obj.Read(json);
            }
            else
            {
                obj = default(T);
            }
        }

        /// <summary>
        /// The end index that Parse returns is not used, so characters after the first complete
        /// value raise no error. With null input the JsonObject stays Null and Read still runs on
        /// it.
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
        /// Throws ExpectedArrayObject for a null list and InvalidArraySize when Count falls outside
        /// the inclusive range. For example, a Count of 3 passes for 1 to 3 and fails for 4 to 10.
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

        /// <summary>
        /// Uses the same inclusive bounds as ValidateArray, with the dictionary error codes:
        /// ExpectedDictionaryObject for null and InvalidDictionarySize for a size out of range.
        /// </summary>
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

        /// <summary>
        /// Both bounds are inclusive. For example, with 0.0 to 1.0 the values 0.0 and 1.0 pass,
        /// while 1.0001 throws InvalidFloatObject.
        /// </summary>
        public static void ValidateFloat(double value, double minValidValue, double maxValidValue)
        {
            if ((value < minValidValue) || (value > maxValidValue))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidFloatObject);
            }
        }

        /// <summary>
        /// Both bounds are inclusive. With 0 to 100, the values 0 and 100 pass, while -1 and 101
        /// throw InvalidIntegerObject.
        /// </summary>
        public static void ValidateInteger(long value, long minValidValue, long maxValidValue)
        {
            if ((value < minValidValue) || (value > maxValidValue))
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.InvalidIntegerObject);
            }
        }

        /// <summary>
        /// Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
        /// counts as 2 toward the size bounds.
        /// </summary>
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
        /// This is the nine-way form of UpdateIndexes. It keeps one search result per FindType and
        /// returns the earliest position found, setting findType to match it.
        /// </summary>
        internal static int UpdateIndexesOld(string data, int indexStart, int indexEnd, int[] indexFind, bool forceUpdate, ref FindType findType)
        {
            int indexOfFind = -1;
            int indexNextTry = -1;
            int indexMinimum = int.MaxValue;
            // This is the inclusive size of the range. For indexStart 5 and indexEnd 9 it is 5, so
            // each search covers positions 5 through 9.
            int lengthMaximum = indexEnd-indexStart+1;

            // After the first call, a kind already stored as -1 is not searched again. indexStart
            // only moves forward while indexEnd stays fixed, so a kind absent from the larger
            // range cannot appear in the smaller one.
            if (!forceUpdate)
            {
                if (-1 != indexFind[(int)FindType.CurlyBracketStart])
                {
                    indexFind[(int)FindType.CurlyBracketStart] = data.IndexOf('{', indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)FindType.CurlyBracketEnd])
                {
                    indexFind[(int)FindType.CurlyBracketEnd] = data.IndexOf('}', indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)FindType.DoubleQuote])
                {
                    indexFind[(int)FindType.DoubleQuote] = data.IndexOf('"', indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)FindType.Integer])
                {
                    indexFind[(int)FindType.Integer] = data.IndexOfAny(IntegerChars, indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)FindType.SquareBracketStart])
                {
                    indexFind[(int)FindType.SquareBracketStart] = data.IndexOf('[', indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)FindType.SquareBracketEnd])
                {
                    indexFind[(int)FindType.SquareBracketEnd] = data.IndexOf(']', indexStart, lengthMaximum);
                }
                if (-1 != indexFind[(int)FindType.Null])
                {
                    indexFind[(int)FindType.Null] = data.IndexOf(NullString, indexStart, lengthMaximum, StringComparison.InvariantCulture);
                }
                if (-1 != indexFind[(int)FindType.True])
                {
                    indexFind[(int)FindType.True] = data.IndexOf(TrueString, indexStart, lengthMaximum, StringComparison.InvariantCulture);
                }
                if (-1 != indexFind[(int)FindType.False])
                {
                    indexFind[(int)FindType.False] = data.IndexOf(FalseString, indexStart, lengthMaximum, StringComparison.InvariantCulture);
                }
            }
            else
            {
                indexFind[(int)FindType.CurlyBracketStart] = data.IndexOf('{', indexStart, lengthMaximum);
                indexFind[(int)FindType.CurlyBracketEnd] = data.IndexOf('}', indexStart, lengthMaximum);
                indexFind[(int)FindType.DoubleQuote] = data.IndexOf('"', indexStart, lengthMaximum);
                indexFind[(int)FindType.Integer] = data.IndexOfAny(IntegerChars, indexStart, lengthMaximum);
                indexFind[(int)FindType.SquareBracketStart] = data.IndexOf('[', indexStart, lengthMaximum);
                indexFind[(int)FindType.SquareBracketEnd] = data.IndexOf(']', indexStart, lengthMaximum);
                indexFind[(int)FindType.Null] = data.IndexOf(NullString, indexStart, lengthMaximum, StringComparison.InvariantCulture);
                indexFind[(int)FindType.True] = data.IndexOf(TrueString, indexStart, lengthMaximum, StringComparison.InvariantCulture);
                indexFind[(int)FindType.False] = data.IndexOf(FalseString, indexStart, lengthMaximum, StringComparison.InvariantCulture);
            }

            // The earliest non-negative position across all nine slots wins, and findType is set
            // to that slot's kind. When every slot is -1, the method returns -1 and leaves
            // findType unchanged.
            for (int index = 0; index < indexFind.Length; index++)
            {
                indexNextTry = indexFind[index];
                if ((-1 != indexNextTry) &&
                    (indexNextTry < indexMinimum))
                {
                    indexMinimum = indexNextTry;
                    indexOfFind = indexMinimum;
                    findType = (FindType) index;
                }
            }

            return indexOfFind;            
        }

        /// <summary>
        /// The character-by-character form of FindItemEnd. It skips whitespace and takes the first
        /// non-whitespace character; that character must be ',' or the expected closing bracket.
        /// </summary>
        internal static int FindItemEndOld(string data, int indexStart, int indexEnd, char closingBracket, ref bool stop)
        {
            int indexFind = -1;
            char c = '\0';

            // Only whitespace may be skipped. The first other character decides the result: a
            // comma ends the item, the expected bracket ends the container, and anything else
            // throws.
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
                    // This break leaves the while loop after the first non-whitespace character,
                    // whichever switch case handled it.
                    break;
                }
                indexStart++;
            }

            // Reaching the end of the range with only whitespace also throws, so every item needs
            // a delimiter inside the range.
            if (-1 == indexFind)
            {
                throw new JsonObjectException(
                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }
            return indexFind;
        }

        /// <summary>
        /// Returns the position of the next token at or after indexStart within the range and sets
        /// findType to its kind, or returns -1 when no token is left. indexFind holds per-frame
        /// state across calls from one Parse loop and must have IndexFindType.Max + 1 slots.
        /// </summary>
        internal static int UpdateIndexes(string data, int indexStart, int indexEnd, int[] indexFind, bool forceUpdate, ref FindType findType)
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
                    // The integer group takes the first '-' or digit anywhere in the range, and
                    // the keyword regex can match inside text. Inside a string, the opening quote
                    // comes earlier and wins, and FindDoubleQuoteEnd then consumes the whole
                    // string, so such digits and words are not read as tokens.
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
                // This branch searches every group unconditionally. On the first call the array
                // still holds zeros, which are not -1, so the other branch would search every
                // group as well.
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
                        // IndexOfAny stops at the first of the five characters, so the character
                        // at the winning position tells which of the quote or bracket kinds was
                        // found.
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
        /// Returns the index of the quote that closes a string whose content starts at indexStart.
        /// Quotes escaped by an odd run of backslashes are skipped, and -1 is returned when no
        /// closing quote exists.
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
                    indexCheck = indexPos - 2;
                    // The backslash count stops at indexStart, so backslashes before the string's
                    // content do not affect whether a quote inside it is escaped.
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
        internal static int FindItemEnd(string data, int indexStart, int indexEnd, char closingBracket, ref bool stop)
        {
            int indexFind = -1;
            char c;
            string substring = null;
            int indexMaximumLength = indexEnd - indexStart + 1;                    
            // IndexOfAny finds the first ',', ']' or '}', even a closing bracket of the wrong
            // kind. A wrong bracket is rejected below rather than skipped over.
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
                            // A closing bracket of the other kind leaves indexFind at -1 and
                            // throws below. An example is a '}' found where an array item should
                            // end.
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
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            JsonObject jsonObject = null;
            int length = 0;
            int index = 0;
            IList<JsonObject> listObject = null;
            Dictionary<string, JsonObject> dictionary = null;

            switch (_objectType)
            {
                case ObjectType.Array:
                    sb.Append('[');
                    // Each element writes itself through its own ToString, so the output recurses
                    // to full depth with no level limit, unlike ConvertObjectToJson.
                    listObject = (_object as IList<JsonObject>);
                    length = listObject.Count;
                    for (; index < length; index++)
                    {
                        jsonObject = listObject[index];
                        if (0 < index)
                        {
                            sb.Append(',');
                        }
                        sb.Append(jsonObject.ToString());
                    }
                    sb.Append(']');
                    break;
                case ObjectType.Dictionary:
                    sb.Append('{');
                    dictionary = _object as Dictionary<string, JsonObject>;
                    length = dictionary.Count;
                    foreach (KeyValuePair<string, JsonObject> kvp in dictionary)
                    {
                        if (0 < index++)
                        {
                            sb.Append(',');
                        }
                        // Keys are escaped with the same routine as string values, so a key
                        // containing a quote is written with a backslash before that quote.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\":{1}",
                            ConvertStringToJson(kvp.Key), kvp.Value.ToString());
                    }
                    sb.Append('}');
                    break;
                case ObjectType.Float:
                    // FloatFormat is static, so setting it changes float output for every
                    // instance.
                    if (_floatFormat == null)
                    {
                        // With no format set, the invariant culture always writes a period as the
                        // decimal separator, so 0.5 is written as 0.5 whatever the current culture
                        // is.
                        sb.Append(((double) _object).ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sb.Append(((double) _object).ToString(_floatFormat, CultureInfo.InvariantCulture));
                    }
                    break;
                case ObjectType.Integer:
                    sb.Append(((long) _object).ToString(CultureInfo.InvariantCulture));
                    break;
                case ObjectType.Null:
                    sb.Append(NullString);
                    break;
                case ObjectType.String:
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"",
                        ConvertStringToJson((string) _object));
                    break;
                case ObjectType.Boolean:
                    sb.Append((bool) _object ? TrueString : FalseString);
                    break;
                default:
                    // Unknown also writes null, so an element that was never given a value still
                    // produces valid output.
                    sb.Append(NullString);
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any size passes, so this only checks that the value is a non-null Array.
        /// </summary>
        public void ValidateArray()
        {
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

        /// <summary>
        /// The kind must be Boolean. An Integer 0 or 1 fails here, even though BooleanObject reads
        /// it as a boolean.
        /// </summary>
        public void ValidateBoolean()
        {
            if (!IsBoolean)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedBooleanObject);
            }
        }

        /// <summary>
        /// Any Dictionary passes, including an empty one. Other kinds throw
        /// ExpectedDictionaryObject.
        /// </summary>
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

        /// <summary>
        /// The kind is checked first, so an Integer value fails with ExpectedFloatObject even
        /// though FloatObject would widen it to a double.
        /// </summary>
        public void ValidateFloat(double minValidSize, double maxValidSize)
        {
            if (!IsFloat)
            {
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

        /// <summary>
        /// A Float value such as 3.0 fails here with ExpectedIntegerObject, even though it has no
        /// fractional part.
        /// </summary>
        public void ValidateInteger(long minValidSize, long maxValidSize)
        {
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

        /// <summary>
        /// An empty string passes these defaults because the lower bound is 0. A non-String kind
        /// throws ExpectedStringObject.
        /// </summary>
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
            if (!IsString)
            {
                throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedStringObject);
            }
            ValidateString(StringObject, minValidSize, maxValidSize);
        }

        /// <summary>
        /// The type is assigned before the value is checked. If an exception is thrown, _objectType
        /// has already changed while _object keeps its old value.
        /// </summary>
        public void SetValue(ObjectType objectType, object value)
        {
            _objectType = objectType;
            switch (_objectType)
            {
                case ObjectType.Array:
                    // Array and Dictionary accept any IList or IDictionary implementation here,
                    // unlike the Value setter. A null value passes without changing _object.
                    if (value is IList<JsonObject>)
                    {
                        _object = value;
                    }
                    else if (null != value)
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedArrayObject);
                    }
                    break;
                case ObjectType.Boolean:
                    if (value is bool)
                    {
                        _object = value;
                    }
                    else
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedBooleanObject);
                    }
                    break;
                case ObjectType.Dictionary:
                    if (value is IDictionary<string, JsonObject>)
                    {
                        _object = value;
                    }
                    else if (null != value)
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedDictionaryObject);
                    }
                    break;
                case ObjectType.Float:
                    if (value is double)
                    {
                        _object = value;
                    }
                    else
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedFloatObject);
                    }
                    break;
                case ObjectType.Integer:
                    if (value is long)
                    {
                        _object = value;
                    }
                    else if (value is System.DateTime)
                    {
                        // DateTime and TimeSpan are stored as their Ticks, the same form the
                        // matching constructors use, so DateTimeObject and TimeSpanObject read
                        // them back.
                        _object = ((System.DateTime) value).Ticks;
                    }
                    else if (value is System.TimeSpan)
                    {
                        _object = ((System.TimeSpan) value).Ticks;
                    }
                    else
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedIntegerObject);
                    }
                    break;
                case ObjectType.Null:
                case ObjectType.Unknown:
                    // On a new instance _object is already null. This is how the private
                    // constructor creates the Unknown array elements that Parse uses.
                    if (null != value)
                    {
                        throw new JsonObjectException(JsonObjectException.ErrorType.ExpectedNull);
                    }
                    break;
                case ObjectType.String:
                    // A null value leaves _object as it was while the type is already String.
                    if (null != value)
                    {
                        // Any non-null value is converted with ToString, so a long 5 is stored as
                        // the String "5".
                        _object = value.ToString();
                    }
                    break;
            }
        }

        /// <summary>
        /// Resets the instance to Null, then parses the whole string with ParseOld. Null input
        /// leaves it Null and returns -1.
        /// </summary>
        public int ParseOld(string data)
        {
            _object = null;
            _objectType = ObjectType.Null;
            if (null == data)
            {
                return -1;
            }
            return ParseOld(data, 0, data.Length - 1);
        }

        /// <summary>
        /// If parsing throws, the instance keeps whatever kind and entries were set before the
        /// error. For a top-level "42" this returns 2, the index just past the last digit.
        /// </summary>
        public int Parse(string data)
        {
            _object = null;
            _objectType = ObjectType.Null;
            if (null == data)
            {
                return -1;
            }
            return Parse(data, 0, data.Length - 1);
        }

        /// <summary>
        /// Works like Parse, but it uses the nine-way UpdateIndexesOld search and FindItemEndOld,
        /// which scans character by character.
        /// </summary>
        private int ParseOld(string data, int indexStart, int indexEnd)
        {
            if (indexStart > indexEnd)
            {
                return -1;
            }

            // The same stack check as in Parse turns deep nesting into a format error instead of
            // an uncatchable overflow.
            if (!RuntimeHelpers.TryEnsureSufficientExecutionStack())
            {
                throw new JsonObjectException(
                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }

            int indexFind = -1;
            int indexNext = 0;
            // Nine slots, one per FindType, so UpdateIndexesOld tracks each token kind on its own.
            int[] indexFindArray = new int[(int)FindType.Max + 1];
            FindType findType = FindType.Integer;
            Match matchThis;
            Dictionary<string, JsonObject> dictionary = null;
            List<JsonObject> listArray = null;
            JsonObject jsonItem;
            string itemKey;
            bool stop = false;
            int indexFindCount = 0;

            while ((!stop) && (indexStart <= indexEnd))
            {
                indexStart = UpdateIndexesOld(data, indexStart, indexEnd, indexFindArray, (0 == indexFindCount++), ref findType);
                if (-1 == indexStart)
                {
                    break;
                }

                if (IsNullOrUnknown)
                {
                    switch (findType)
                    {
                        case FindType.Integer:
                            matchThis = RegexIntegerFloatItem.Match(data.Substring(indexStart));
                            if (matchThis.Success)
                            {
                                itemKey = matchThis.Groups[1].ToString();
                                if (RegexIntegerItem.Match(itemKey).Success)
                                {
                                    _objectType = JsonObject.ObjectType.Integer;
                                    _object = long.Parse(itemKey, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    _objectType = JsonObject.ObjectType.Float;
                                    _object =  double.Parse(itemKey, CultureInfo.InvariantCulture);
                                }
                                indexFind = indexStart + itemKey.Length;
                                stop = true;
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                            break;
                        case FindType.DoubleQuote:
                            indexNext = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                            if (-1 < indexNext)
                            {
                                _objectType = ObjectType.String;
                                _object = ConvertStringFromJson(data.Substring(indexStart, indexNext - indexStart));
                                indexFind = indexNext + 1;
                                stop = true;
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                            break;
                        case FindType.CurlyBracketStart:
                            dictionary = new Dictionary<string, JsonObject>();
                            _objectType = ObjectType.Dictionary;
                            _object = dictionary;
                            indexStart++;
                            break;
                        case FindType.CurlyBracketEnd:
                            indexFind = indexStart;
                            stop = true;
                            break;
                        case FindType.SquareBracketStart:
                            listArray = new List<JsonObject>();
                            _objectType = ObjectType.Array;
                            _object = listArray;
                            indexStart++;
                            break;
                        case FindType.SquareBracketEnd:
                            indexFind = indexStart;
                            stop = true;
                            break;
                        case FindType.Null:
                            indexFind = indexStart + 4;
                            _objectType = ObjectType.Null;
                            _object = null;
                            stop = true;
                            break;
                        case FindType.True:
                            indexFind = indexStart + 4;
                            _objectType = ObjectType.Boolean;
                            _object = true;
                            stop = true;
                            break;
                        case FindType.False:
                            indexFind = indexStart + 5;
                            _objectType = ObjectType.Boolean;
                            _object = false;
                            stop = true;
                            break;
                    }
                }
                else if (IsDictionary)
                {
                    if (findType == FindType.DoubleQuote)
                    {
                        indexNext = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                        if ((-1 < indexNext) && (indexNext > indexStart))
                        {
                            itemKey = ConvertStringFromJson(data.Substring(indexStart, indexNext - indexStart));
                            indexStart = indexNext + 1;
                            indexNext = data.IndexOf(':', indexStart);
                            if ((-1 < indexNext) && (indexNext <= indexEnd))
                            {
                                jsonItem = new JsonObject();
                                indexStart = ++indexNext;
                                indexStart = jsonItem.ParseOld(data, indexStart, indexEnd);
                                // FindItemEndOld accepts only whitespace before the delimiter, so
                                // the child's end index must land on whitespace, a comma or the
                                // closing brace.
                                indexStart = FindItemEndOld(data, indexStart, indexEnd, '}', ref stop);
                                dictionary.Add(itemKey, jsonItem);
                                if (stop)
                                {
                                    indexFind = indexStart;
                                }
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        }
                        else
                        {
                            throw new JsonObjectException(
                                string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                    }
                    else if (findType == FindType.CurlyBracketEnd)
                    {
                        indexFind = indexStart + 1;
                        stop = true;
                    }
                    else
                    {
                        throw new JsonObjectException(
                            string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                    }
                }
                else if (IsArray)
                {
                    // As in Parse, an element that found no token stays Unknown and is not added
                    // to the list.
                    jsonItem = new JsonObject(JsonObject.ObjectType.Unknown, null);
                    indexStart = jsonItem.ParseOld(data, indexStart, indexEnd);
                    indexStart = FindItemEndOld(data, indexStart, indexEnd, ']', ref stop);
                    if (ObjectType.Unknown != jsonItem.JsonObjectType)
                    {
                        listArray.Add(jsonItem);
                    }
                    if (stop)
                    {
                        indexFind = indexStart;
                    }
                }
            }

            return indexFind;
        }
        /// <summary>
        /// This is a recursive descent over the range from indexStart to indexEnd. It returns the
        /// index just past the parsed value, or -1 when no token was found in the range. Objects
        /// and arrays call Parse again for each child, so nesting depth is limited only by the
        /// stack check below.
        /// </summary>
        private int Parse(string data, int indexStart, int indexEnd)
        {
            if (indexStart > indexEnd)
            {
                return -1;
            }

            // Deeply nested input would otherwise overflow the stack, which cannot be caught. Here
            // it becomes a format exception instead.
            if (!RuntimeHelpers.TryEnsureSufficientExecutionStack())
            {
                throw new JsonObjectException(
                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
            }

            int indexFind = -1;
            int indexNext = 0;
            // Three slots, one per IndexFindType. The array is local to this frame, so each
            // nesting level keeps its own search state.
            int[] indexFindArray = new int[(int)IndexFindType.Max + 1];
            // findType is read only after UpdateIndexes has returned a position, which sets it to
            // the kind found.
            FindType findType = FindType.Integer;
            Match matchThis;
            Dictionary<string, JsonObject> dictionary = null;
            List<JsonObject> listArray = null;
            JsonObject jsonItem;
            string itemKey;
            bool stop = false;
            int indexFindCount = 0;

            while ((!stop) && (indexStart <= indexEnd))
            {
                // indexFindCount is 0 only on the first pass, so the first search in each frame
                // refreshes every token kind.
                indexStart = UpdateIndexes(data, indexStart, indexEnd, indexFindArray, (0 == indexFindCount++), ref findType);
                // When no further token exists, the loop breaks and the frame returns -1. For
                // example, "[" alone leaves an empty Array and returns -1.
                if (-1 == indexStart)
                {
                    break;
                }

                // While this object is still Null or Unknown, the first token found sets its kind.
                // Scalars finish the frame right away, while '{' and '[' switch it to a container
                // and keep looping.
                if (IsNullOrUnknown)
                {
                    switch (findType)
                    {
                        case FindType.Integer:
                            // The number regex is anchored at the found character, so a lone '-'
                            // or a minus sign not followed by a digit fails and throws. Text with
                            // no fraction or exponent becomes a long; anything else becomes a
                            // double.
                            matchThis = RegexIntegerFloatItem.Match(data.Substring(indexStart));
                            if (matchThis.Success)
                            {
                                itemKey = matchThis.Groups[1].ToString();
                                if (RegexIntegerItem.Match(itemKey).Success)
                                {
                                    _objectType = JsonObject.ObjectType.Integer;
                                    // long.Parse throws an overflow error when the digits do not
                                    // fit in 64 bits, for example 9223372036854775808.
                                    _object = long.Parse(itemKey, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    _objectType = JsonObject.ObjectType.Float;
                                    _object = double.Parse(itemKey, CultureInfo.InvariantCulture);
                                }
                                // For "-12.5e3" the match covers seven characters, so the value is
                                // stored as a Float and the frame ends just past the final digit.
                                indexFind = indexStart + itemKey.Length;
                                stop = true;
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                            break;
                        case FindType.DoubleQuote:
                            // The pre-increment skips the opening quote. For "\"ab\"" at index 0,
                            // the content is taken from 1 to 2 as ab, and indexFind becomes 4,
                            // just past the closing quote.
                            indexNext = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                            if (-1 < indexNext)
                            {
                                _objectType = ObjectType.String;
                                _object = ConvertStringFromJson(data.Substring(indexStart, indexNext - indexStart));
                                indexFind = indexNext + 1;
                                stop = true;
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                            break;
                        case FindType.CurlyBracketStart:
                            dictionary = new Dictionary<string, JsonObject>();
                            _objectType = ObjectType.Dictionary;
                            _object = dictionary;
                            // Moving past '{' stops the next search from finding this brace again.
                            // The loop then continues in the Dictionary branch, looking for a key.
                            indexStart++;
                            break;
                        // A closing bracket found before any value means an empty container or the
                        // end of a list. The bracket's own index is returned so that FindItemEnd
                        // in the caller can consume it.
                        case FindType.CurlyBracketEnd:
                            indexFind = indexStart;
                            stop = true;
                            break;
                        case FindType.SquareBracketStart:
                            listArray = new List<JsonObject>();
                            _objectType = ObjectType.Array;
                            _object = listArray;
                            // Moving past '[' lets the next pass parse the first element from just
                            // after the bracket.
                            indexStart++;
                            break;
                        case FindType.SquareBracketEnd:
                            indexFind = indexStart;
                            stop = true;
                            break;
                        // The offsets are the lengths of "null" and "true" (4) and of "false" (5).
                        case FindType.Null:
                            indexFind = indexStart + 4;
                            _objectType = ObjectType.Null;
                            _object = null;
                            stop = true;
                            break;
                        case FindType.True:
                            indexFind = indexStart + 4;
                            _objectType = ObjectType.Boolean;
                            _object = true;
                            stop = true;
                            break;
                        case FindType.False:
                            indexFind = indexStart + 5;
                            _objectType = ObjectType.Boolean;
                            _object = false;
                            stop = true;
                            break;
                    }
                }
                else if (IsDictionary)
                {
                    if (findType == FindType.DoubleQuote)
                    {
                        // Keys must be non-empty quoted strings, so a key written as "" throws
                        // here.
                        indexNext = FindDoubleQuoteEnd(data, ++indexStart, indexEnd);
                        if ((-1 < indexNext) && (indexNext > indexStart))
                        {
                            itemKey = ConvertStringFromJson(data.Substring(indexStart, indexNext - indexStart));
                            indexStart = indexNext + 1;
                            // The ':' search is not limited to whitespace, so any characters
                            // between the key and the colon are skipped silently.
                            indexNext = data.IndexOf(':', indexStart);
                            if ((-1 < indexNext) && (indexNext <= indexEnd))
                            {
                                jsonItem = new JsonObject();
                                indexStart = ++indexNext;
                                // The child begins just after the colon and returns where its
                                // value ends. FindItemEnd then allows only whitespace before a ','
                                // or the closing '}'.
                                indexStart = jsonItem.Parse(data, indexStart, indexEnd);
                                indexStart = FindItemEnd(data, indexStart, indexEnd, '}', ref stop);
                                // Dictionary.Add throws when a key appears twice, so duplicate
                                // keys are rejected rather than overwritten.
                                dictionary.Add(itemKey, jsonItem);
                                if (stop)
                                {
                                    indexFind = indexStart;
                                }
                            }
                            else
                            {
                                throw new JsonObjectException(
                                    string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                            }
                        }
                        else
                        {
                            throw new JsonObjectException(
                                string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                        }
                    }
                    else if (findType == FindType.CurlyBracketEnd)
                    {
                        // A '}' found where a key is expected closes the dictionary. For "{}", the
                        // brace at 1 gives an end index of 2.
                        indexFind = indexStart + 1;
                        stop = true;
                    }
                    else
                    {
                        // Any other token where a key belongs, such as a number, a keyword or '[',
                        // throws with the current position.
                        throw new JsonObjectException(
                            string.Format(CultureInfo.InvariantCulture, InvalidFormat, indexStart));
                    }
                }
                else if (IsArray)
                {
                    // Each element starts as Unknown, so an element that yields no token is left
                    // out of the list instead of being stored as null. This is how "[]" becomes an
                    // empty list.
                    jsonItem = new JsonObject(JsonObject.ObjectType.Unknown, null);
                    // Each element is parsed from the current position. FindItemEnd then consumes
                    // the ',' that separates elements, or the ']' that sets stop.
                    indexStart = jsonItem.Parse(data, indexStart, indexEnd);
                    indexStart = FindItemEnd(data, indexStart, indexEnd, ']', ref stop);
                    if (ObjectType.Unknown != jsonItem.JsonObjectType)
                    {
                        listArray.Add(jsonItem);
                    }
                    if (stop)
                    {
                        // indexFind is set just past ']', and the calling frame takes that as the
                        // end of this array value.
                        indexFind = indexStart;
                    }
                }
            }

            return indexFind;
        }
    }
}
